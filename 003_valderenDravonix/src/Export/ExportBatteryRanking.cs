/*
 * Builds a battery ranking CSV from the shared export data, ranking only batteries of three
 * serial-number types. Batteries whose last report is more than 30 days older than the newest
 * report among them are marked NotUse, and the rest take in their matching warning records. The
 * list is then sorted by status, and after that by cycle or weighting. Each ranked item becomes
 * one row that joins its warning fields with its battery's details, in the column order the header
 * sets.
 */
using System.Collections.Generic;

using LanguagePack;

namespace valderen.Dravonix.Export
{ 
    internal class ExportBatteryRanking : ExportBatteryCycleCSV
    {
        public ExportBatteryRanking(string path)
            : base(path)
        {
            m_exportType = ExportDataType.BatteryRanking;
        }

        /// <summary>
        /// Fourteen columns whose order must match the pushes in Export; only the final column
        /// passes true as the second argument, as the last value of each data row does.
        /// </summary>
        protected override void InitialHeader()
        {
            PushValue("BatteryID", false, false);
            PushValue(LangManager.Instance.LS("IDS_TABLE_SN"), false, false);
            PushValue(LangManager.Instance.LS("IDS_ALARM_TABLE_TIME"), false, false);
            PushValue("Severity", false, false);
            PushValue("Weighting", false, false);
            PushValue("Counter", false, false);
            PushValue(LangManager.Instance.LS("IDS_TABLE_STATUS"), false, false);
            PushValue(LangManager.Instance.LS("IDS_TABLE_CYCLE"), false, false);
            PushValue(LangManager.Instance.LS("IDS_TABLE_HEALTH") + " %", false, false);
            PushValue(LangManager.Instance.LS("IDS_TABLE_FULL_CHARGE_CAPACITY") + " mA", false, false);
            PushValue(LangManager.Instance.LS("IDS_TABLE_MANUFACTURE"), false, false);
            PushValue(LangManager.Instance.LS("IDS_TABLE_FIRST_USE"), false, false);
            PushValue(LangManager.Instance.LS("IDS_TABLE_LAST_REPORT"), false, false);
            PushValue(LangManager.Instance.LS("IDS_TABLE_DURATION") + " Days", true, false);
        }

        protected override void Export(ExportCSVShare data)
        {
            // With no battery records nothing further is pushed and ProcessRanking is not run.
            if (data.BatteryInfoList.Count == 0)
            {
                return;
            }

            // Fills m_mapAllBattery, which both ProcessRanking and the row lookups below read, so
            // it has to run before either.
            InitialMap(data);

            foreach (BatteryWarningItem item in ProcessRanking(data))
            {
                if (m_mapAllBattery.ContainsKey(item.BatteryID))
                {
                    BatteryInfo battery = m_mapAllBattery[item.BatteryID];

                    PushValue(item.BatteryID, false, false);
                    PushValue(battery.BatterySN, false, false);
                    PushValue(item.LogTime, false, false);
                    PushValue(item.Severity, false, false);
                    PushValue(item.Weighting, false, false);
                    PushValue(item.Counter, false, false);
                    PushValue(item.Status, false, false);
                    PushValue(battery.Cycle, false, false);
                    PushValue(ConvertHealth(battery), false, false);
                    PushValue(battery.FullChargeCapacityInmAh, false, false);
                    PushValue(battery.ManufactureDate, false, false);
                    PushValue(battery.FirstUseDate, false, false);
                    PushValue(battery.LastReportTime, false, false);
                    // The duration is the span from first use to last report; the header labels
                    // this column in days.
                    PushValue(Duration(battery.LastReportTime - battery.FirstUseDate), true, true);
                }
            }
        }

        private List<BatteryWarningItem> ProcessRanking(ExportCSVShare data)
        {
            Dictionary<int, BatteryWarningItem> batteryItems = new Dictionary<int, BatteryWarningItem>();
            // Starts at DateTime's default, the earliest value, so the first kept battery raises
            // it; it ends as the newest LastReportTime among the kept batteries.
            System.DateTime lastLogTime = new System.DateTime();

            foreach (KeyValuePair<int, BatteryInfo> batteryItem in m_mapAllBattery)
            {
                BatteryInfo battery = batteryItem.Value;

                // Only the three listed serial-number types fall through to break; every other
                // type hits continue and is left out of the ranking.
                switch (battery.GetSNType())
                {
                    case BatterySNType.SN_9789S191:
                    case BatterySNType.SN_9789BAXL:
                    case BatterySNType.SN_9789BXXL:
                        break;

                    default:
                        continue;
                }

                // A second battery with the same BatteryID is ignored, both for the item list and
                // for lastLogTime.
                if (!batteryItems.ContainsKey(battery.BatteryID))
                {
                    if (battery.LastReportTime > lastLogTime)
                    {
                        lastLogTime = battery.LastReportTime;
                    }

                    batteryItems.Add(battery.BatteryID, new BatteryWarningItem()
                    {
                        BatteryID = battery.BatteryID,
                        Cycle = battery.Cycle,
                        LogTime = battery.LastReportTime
                    });
                }
            }

            // for not use
            foreach (KeyValuePair<int, BatteryWarningItem> batteryItem in batteryItems)
            {
                // Idleness is measured against the newest report, not the current clock: if the
                // newest report is day 100 and a battery last reported on day 65, the 35-day gap
                // exceeds 30 and it becomes NotUse; a gap of exactly 30 days does not.
                if ((lastLogTime - batteryItem.Value.LogTime).TotalDays > 30)
                {
                    batteryItem.Value.Status = BatteryWarningStatus.NotUse;
                }
            }

            // Warnings for batteries outside the kept set are dropped; the rest are handed to
            // Compare one by one in the list's order.
            foreach (BatteryWarningItem item in data.BatteryWarnings)
            {
                if (batteryItems.ContainsKey(item.BatteryID))
                {
                    if (batteryItems[item.BatteryID].Status != BatteryWarningStatus.NotUse)
                    {
                        // not use battery will be omitted
                        batteryItems[item.BatteryID].Compare(item);
                    }
                }
            }

            // sort
            List<BatteryWarningItem> itemList = new List<BatteryWarningItem>();
            foreach (KeyValuePair<int, BatteryWarningItem> batteryItem in batteryItems)
            {
                itemList.Add(batteryItem.Value);
            }

            // Higher Status enum values come first, because y is compared with x.
            itemList.Sort((x, y) =>
            {
                int result = y.Status.CompareTo(x.Status);
                if (result == 0)
                {
                    // Ties at status value 2 or lower are ordered by Cycle alone, highest first;
                    // higher statuses are ordered by Weighting, highest first, then by Cycle.
                    // Example: two status-3 items with weightings 5 and 7 put the 7 first, and
                    // equal weightings fall back to the larger cycle.
                    if ((int)x.Status <= 2)
                    {
                        result = y.Cycle.CompareTo(x.Cycle);
                    }
                    else
                    {
                        result = y.Weighting.CompareTo(x.Weighting);
                        if (result == 0)
                        {
                            result = y.Cycle.CompareTo(x.Cycle);
                        }
                    }
                }
                return result;
            });

            return itemList;
        }
    }
}
