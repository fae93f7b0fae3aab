/*
 * Holds every data set the CSV exporters read, loaded in one pass by Initial from the export
 * client. Computers, batteries and events are sorted by their IDs, and statistics and warnings are
 * loaded only when the statistic feature is enabled. Before events are loaded, battery cycle and
 * capacity values are raised to the latest values in the cycle history. The constructor starts
 * every list empty, so exporters still see empty lists if Initial returns early or is never
 * called.
 */
using System.Collections.Generic;

namespace valderen.Dravonix.Export
{
    using Task;

    public class ExportCSVShare
    {
        public List<ComputerInfo> ComputerList { get; set; }

        public List<BatteryInfo> BatteryInfoList { get; set; }

        public List<BatteryCycle> BatteryCycleList { get; set; }

        public List<Alarm2EventItem> EventList { get; set; }

        public List<BatteryMonitor> AbnormalMonitorList { get; set; }

        public List<RuntimeLogItem> ServerLogs { get; set; }

        public List<BatteryStatisticItem> BatteryStatistics { get; set; }

        public List<BatteryWarningItem> BatteryWarnings { get; set; }

        /// <summary>
        /// Index of the last battery record, set by Initial; it is -1 when no batteries were
        /// returned.
        /// </summary>
        public int LastBatteryPos { get; set; }

        /// <summary>
        /// Index of the last cycle record, -1 when the cycle list is empty.
        /// </summary>
        public int LastCyclePos { get; set; }

        public ExportCSVShare()
        {
            ComputerList = new List<ComputerInfo>();
            BatteryInfoList = new List<BatteryInfo>();
            BatteryCycleList = new List<BatteryCycle>();
            EventList = new List<Alarm2EventItem>();
            AbnormalMonitorList = new List<BatteryMonitor>();
            ServerLogs = new List<RuntimeLogItem>();
            BatteryStatistics = new List<BatteryStatisticItem>();
            BatteryWarnings = new List<BatteryWarningItem>();
        }

        public void Initial()
        {
            IonyxInfomation os = OClient.Instance.CreateExportClient();
            // Without an export client every list keeps its previous contents, which are empty
            // right after construction.
            if (os == null)
            {
                return;
            }

            ComputerList = os.QueryAllComputerInfo();
            ComputerList.Sort(delegate(ComputerInfo x, ComputerInfo y) { return x.ComputerID.CompareTo(y.ComputerID); }); //// sort by id

            BatteryInfoList = os.QueryAllBatteryInfo();
            BatteryInfoList.Sort((x, y) => x.BatteryID.CompareTo(y.BatteryID)); //// sort by id

            LastBatteryPos = BatteryInfoList.Count - 1;
            BatteryCycleList = os.QueryAllBatteryCycle();
            LastCyclePos = BatteryCycleList.Count - 1;

            // Has to follow the loading of both the battery and cycle lists, because it corrects
            // the BatteryInfo records in place.
            CheckCycleWithBatInfo();

            EventList = os.QueryAlarm2Event();
            EventList.Sort(delegate(Alarm2EventItem x, Alarm2EventItem y) { return x.EventID.CompareTo(y.EventID); }); //// sort by  id

            // add for ranking
            if (Config.Instance.SupportFeature(NewFeature.ExportStatistic))
            {
                BatteryStatistics = os.QueryBatteryStatistic();
                foreach (var item in BatteryStatistics)
                {
                    item.ReloadArray();
                }

                BatteryWarnings = os.QueryBatteryWarning();
                // Oldest warnings come first, so the ranking export hands them to each battery's
                // Compare in time order.
                BatteryWarnings.Sort(delegate(BatteryWarningItem x, BatteryWarningItem y) { return x.LogTime.CompareTo(y.LogTime); });
            }

            ServerLogs = os.QueryServerLog();

            os = null;
        }

        private BatteryMonitor CheckBatteryThreshold()
        {
            BatteryMonitor serch = new BatteryMonitor();
            bool hasVenus = false;
            bool hasUPower = false;
            foreach (var battery in BatteryInfoList)
            {
                switch (battery.GetSpecType())
                {
                    case BatterySpecType.Venus:
                        hasVenus = true;
                        break;
                    case BatterySpecType.UPowerLarge:
                    case BatterySpecType.UPowerXXL:
                        hasUPower = true;
                        break;
                }
            }

            if (hasUPower && hasVenus)
            {
                serch.Voltage = 9.0f;
                serch.Temperature = 45.0f;
            }
            else if (hasUPower)
            {
                serch.Voltage = 9.0f;
                serch.Temperature = 50.0f;
            }
            else if (hasVenus)
            {
                serch.Voltage = 8.2f;
                serch.Temperature = 45.0f;
            }
            else
            {
                return null;
            }

            serch.Voltage = serch.Voltage + 0.1f;
            return serch;
        }

        private void CheckCycleWithBatInfo()
        {
            // An empty list on either side leaves nothing to match, and the code below also needs
            // a first cycle entry.
            if (BatteryCycleList.Count == 0 || BatteryInfoList.Count == 0)
            {
                return;
            }

            Dictionary<int, BatteryInfo> batMap = new Dictionary<int, BatteryInfo>();
            foreach (var info in BatteryInfoList)
            {
                // If a BatteryID repeats, the first record wins.
                if (!batMap.ContainsKey(info.BatteryID))
                {
                    batMap.Add(info.BatteryID, info);
                }
            }

            // Each run of consecutive entries with one BatteryID counts as one battery, and the
            // entry just before the ID changes is taken as its latest. Example: entries ID 5 cycle
            // 10, ID 5 cycle 12, ID 7 cycle 3; when ID 7 appears, battery 5's last entry has cycle
            // 12, so a stored cycle of 11 is raised to 12 along with that entry's capacity.
            var lastCycle = BatteryCycleList[0];
            int lastBatteryID = BatteryCycleList[0].BatteryID;
            foreach (var cycle in BatteryCycleList)
            {
                if (cycle.BatteryID != lastBatteryID)
                {
                    if (batMap.ContainsKey(lastBatteryID) && batMap[lastBatteryID].Cycle < lastCycle.Cycle)
                    {
                        RuntimeLog.Instance.Log(LogStatus.Warning, string.Format("Detect battery cycle not match, ID: {0}, SN: {1}, OldCycle: {2}, NewCycle: {3}", new object[] {
                            lastBatteryID, batMap[lastBatteryID].BatterySN, batMap[lastBatteryID].Cycle, lastCycle.Cycle
                        }));

                        // BatteryInfo is a class here, so the update also lands on the object held
                        // in BatteryInfoList.
                        batMap[lastBatteryID].Cycle = lastCycle.Cycle;
                        batMap[lastBatteryID].FullChargeCapacityInmAh = lastCycle.FullChargeCapacityInmAh;
                    }

                    lastBatteryID = cycle.BatteryID;
                }

                lastCycle = cycle;
            }

            // The last run never sees an ID change inside the loop, so it is checked here, without
            // the warning log.
            if (batMap.ContainsKey(lastBatteryID) && batMap[lastBatteryID].Cycle < lastCycle.Cycle)
            {
                batMap[lastBatteryID].Cycle = lastCycle.Cycle;
                batMap[lastBatteryID].FullChargeCapacityInmAh = lastCycle.FullChargeCapacityInmAh;
            }
        }
    }
}
