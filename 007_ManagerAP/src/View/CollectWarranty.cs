/*
 * Gathers computer and battery records from the connected client's info service and removes
 * entries with duplicate serial numbers. It packs them, with the server version, manager version,
 * database size and per-device averages, into one JSON string. QueryDeviceInfo is the entry point.
 * It returns an empty string on failure, and failures inside its try block also leave a localized
 * message in LastError for the caller.
 */
using System.Collections.Generic;
using System.IO;
using System;
using valderen.Dravonix;
using valderen.Dravonix.Model;

using Newtonsoft.Json;

namespace ManagerAP.View
{
    internal class CollectWarranty
    {
        /// <summary>
        /// Holds a user-facing localized text rather than the exception message; it starts empty.
        /// </summary>
        public string LastError { get; set; }

        public CollectWarranty()
        {
            LastError = string.Empty;
        }

        /// <summary>
        /// When the client is invalid or has no info or stream object, this returns an empty string
        /// without setting LastError; only failures inside the try block set it.
        /// </summary>
        public string QueryDeviceInfo()
        {
            string szResponse = string.Empty;
            if (!valderen.Dravonix.Task.OClient.Instance.CheckValid()) return szResponse;
            var info = valderen.Dravonix.Task.OClient.Instance.Info;
            if (info == null) return szResponse;
            var stream = valderen.Dravonix.Task.OClient.Instance.Stream;
            if (stream == null) return szResponse;

            RegistrationUploadData regMsg = new RegistrationUploadData();
            try
            {
                List<ComputerInfo> listCompter = info.QueryAllComputerInfo();
                List<BatteryInfo> listBattery = info.QueryAllBatteryInfo();
                // Both raw lists must be non-empty. That also guarantees each de-duplicated list
                // keeps at least one entry, so the averages below never divide by zero.
                if (listCompter.Count == 0 || listBattery.Count == 0)
                {
                    // This is set before throwing so that the catch block keeps this specific
                    // message instead of the generic connect-failure one.
                    LastError = LanguagePack.LangManager.Instance.LS("IDS_MSG_EMPTY_DEVICE");
                    throw new Exception("Empty computer or battery");
                }
                regMsg.ServerVersion = valderen.Dravonix.Config.Instance.Data.ServerProperty.GetVersion();
                regMsg.ManagerVersion = valderen.Dravonix.CollectUtil.GetVersion();
                regMsg.DBSize = stream.QueryDatabaseInfo().DBSize;
                regMsg.CreateTime = DateTime.UtcNow;
                // Averages are computed over the de-duplicated lists, so a device reported twice
                // counts once.
                regMsg.AllComputer = FilterComputer(listCompter);
                regMsg.AllBattery = FilterBattery(listBattery);
                regMsg.AllBatteryCycle = info.QueryAllBatteryCycle();

                //for average
                double fCount = (double)(regMsg.AllComputer.Count);
                double fDayTotal = 0;
                foreach (ComputerInfo item in regMsg.AllComputer)
                {
                    // Fractional days between first use and last report; for example, a span of 36
                    // hours contributes 1.5.
                    TimeSpan span = item.LastReportTime - item.FirstUseDate;
                    fDayTotal += span.TotalDays;
                }
                // Mean usage days per computer; for example, two computers with 10 and 20 days
                // give 15.
                regMsg.AvgComputerUseDay = fDayTotal / fCount;
                

                fCount = (double)(regMsg.AllBattery.Count);
                fDayTotal = 0;
                double fCycleTotal = 0;
                double fHealthTotal = 0;
                foreach (BatteryInfo item in regMsg.AllBattery)
                {
                    TimeSpan span = item.LastReportTime - item.FirstUseDate;
                    fDayTotal += span.TotalDays;
                    fCycleTotal += item.Cycle;
                    fHealthTotal += item.Health;
                }
                regMsg.AvgBatteryUseDay = fDayTotal / fCount;
                // Plain arithmetic means over unique batteries; for example, cycles of 100 and 300
                // give 200.
                regMsg.AvgBatteryCycle = fCycleTotal / fCount;
                regMsg.AvgBatteryHealth = fHealthTotal / fCount;

                szResponse = JsonConvert.SerializeObject(regMsg);
            }
            catch (Exception ex)
            {
                // Any failure, including the empty-device check, is logged and leaves szResponse
                // empty.
                RuntimeLog.Instance.Exception("Prepare registration data error,", ex);
                if (string.IsNullOrEmpty(LastError))
                {
                    LastError = LanguagePack.LangManager.Instance.LS("IDS_MSG_SERVER_CONNECT_FAIL");
                }
            }
            return szResponse;
        }

        /// <summary>
        /// Keeps the first record for each serial number, compared ordinally and case-sensitively,
        /// and preserves input order; the nested search is quadratic in list size.
        /// </summary>
        private List<ComputerInfo> FilterComputer(List<ComputerInfo> vList)
        {
            List<ComputerInfo> listOutput = new List<ComputerInfo>();
            foreach (ComputerInfo info in vList)
            {
                bool bExist = false;
                foreach (ComputerInfo item in listOutput)
                {
                    if (string.CompareOrdinal(info.ComputerSN, item.ComputerSN) == 0)
                    {
                        bExist = true;
                        break;
                    }
                }
                if (!bExist) listOutput.Add(info);
            }
            return listOutput;
        }

        /// <summary>
        /// Same first-wins ordinal de-duplication as FilterComputer, keyed on the battery serial
        /// number.
        /// </summary>
        private List<BatteryInfo> FilterBattery(List<BatteryInfo> vList)
        {
            List<BatteryInfo> listOutput = new List<BatteryInfo>();
            foreach (BatteryInfo info in vList)
            {
                bool bExist = false;
                foreach (BatteryInfo item in listOutput)
                {
                    if (string.CompareOrdinal(info.BatterySN, item.BatterySN) == 0)
                    {
                        bExist = true;
                        break;
                    }
                }
                if (!bExist) listOutput.Add(info);
            }
            return listOutput;
        }
    }
}
