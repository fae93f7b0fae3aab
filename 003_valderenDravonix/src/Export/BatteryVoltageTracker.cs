using System;
using System.Collections.Generic;
using System.Text;
using valderen.Dravonix.DB;
using valderen.Dravonix.DB.Monitor;

namespace valderen.Dravonix.Export
{
    /// <summary>
    /// Learns, per battery serial type, the voltage-by-capacity and temperature-by-current grids
    /// from the stored readings, then scans each day's readings for batteries outside the learned
    /// band or with a drifting voltage. Each save tick runs one step of about 20000 readings.
    /// </summary>
    public class BatteryVoltageTracker
    {
        private static readonly BatterySNType[] c_vSNType = { BatterySNType.SN_9789S191, BatterySNType.SN_9789BAXL, BatterySNType.SN_9789BXXL };

        private readonly object _accessKey = new object();

        private DBProperty m_property = new DBProperty();
        private Dictionary<int, BatteryInfo> m_mapBattery = new Dictionary<int, BatteryInfo>();
        private List<ExportStatisticCSV> m_vTable = new List<ExportStatisticCSV>();
        private List<BatteryWarningItem> m_vWarning = new List<BatteryWarningItem>();
        private BatteryTrackProgress m_progress = new BatteryTrackProgress();
        private DBCopyRange m_range;
        private bool m_bStatisticSaved;

        public BatteryVoltageTracker()
        {
        }

        public BatteryTrackProgress Progress
        {
            get
            {
                lock (_accessKey)
                {
                    return new BatteryTrackProgress() { ProgressStatus = m_progress.ProgressStatus, Step = m_progress.Step };
                }
            }
        }

        /// <summary>
        /// Server side: the batteries, the saved grids and the recent warnings.
        /// </summary>
        public void Initial(DBProperty property, List<BatteryInfo> vBattery, List<BatteryStatisticItem> vStatistic, List<BatteryWarningItem> vWarning)
        {
            lock (_accessKey)
            {
                m_property = property;
                m_mapBattery.Clear();
                foreach (BatteryInfo info in vBattery)
                {
                    m_mapBattery[info.BatteryID] = info;
                }
                LoadTable(vStatistic);
                m_bStatisticSaved = vStatistic.Count > 0;
                m_vWarning = vWarning;
                m_progress.ProgressStatus = BatteryProgressType.WaitCollect;
            }
        }

        /// <summary>
        /// Export side: only the grids, for ExportContent.
        /// </summary>
        public void Initial(List<BatteryStatisticItem> vStatistic)
        {
            lock (_accessKey)
            {
                LoadTable(vStatistic);
            }
        }

        /// <summary>
        /// One table per tracked serial type and track type, with StatisticID 1, 2, ... in that
        /// order; a saved grid of the same types is loaded into its table.
        /// </summary>
        private void LoadTable(List<BatteryStatisticItem> vStatistic)
        {
            m_vTable.Clear();
            foreach (BatterySNType snType in c_vSNType)
            {
                foreach (BatteryTrackType trackType in Enum.GetValues(typeof(BatteryTrackType)))
                {
                    if (trackType == BatteryTrackType.Default)
                    {
                        continue;
                    }

                    ExportStatisticCSV table = null;
                    if (trackType == BatteryTrackType.D_Temperature)
                    {
                        table = new ExportTemperatureTableCSV(string.Empty);
                    }
                    else
                    {
                        table = new ExportVoltageTableCSV(string.Empty);
                    }
                    table.SNType = snType;
                    table.TrackType = trackType;
                    table.StatisticID = m_vTable.Count + 1;

                    foreach (BatteryStatisticItem item in vStatistic)
                    {
                        if (item.SNType == snType && item.TrackType == trackType && item.CountArray != null)
                        {
                            table.LoadArray(item);
                            break;
                        }
                    }
                    m_vTable.Add(table);
                }
            }
        }

        public void AddNewBattery(List<BatteryInfo> vList)
        {
            lock (_accessKey)
            {
                foreach (BatteryInfo info in vList)
                {
                    m_mapBattery[info.BatteryID] = info;
                }
            }
        }

        public void DeleteBattery(List<BatteryInfo> vList)
        {
            lock (_accessKey)
            {
                foreach (BatteryInfo info in vList)
                {
                    m_mapBattery.Remove(info.BatteryID);
                }
            }
        }

        /// <summary>
        /// Warnings reported by clients; they are saved on the next ScanBattery.
        /// </summary>
        public void ReportWarning(List<BatteryWarningItem> vList)
        {
            lock (_accessKey)
            {
                foreach (BatteryWarningItem item in vList)
                {
                    item.NeedSave = true;
                    m_vWarning.Add(item);
                }
            }
        }

        public List<BatteryStatisticItem> GetStatisticItem()
        {
            lock (_accessKey)
            {
                List<BatteryStatisticItem> vList = new List<BatteryStatisticItem>();
                foreach (ExportStatisticCSV table in m_vTable)
                {
                    vList.Add(table.RunStatistic());
                }
                return vList;
            }
        }

        /// <summary>
        /// All grids as CSV text, each under its "SNType-TrackType" title.
        /// </summary>
        public string ExportContent()
        {
            lock (_accessKey)
            {
                StringBuilder sb = new StringBuilder();
                foreach (ExportStatisticCSV table in m_vTable)
                {
                    sb.Append(table.ExportContent());
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Saves pending warnings, then runs one step: learning starts once the database holds
        /// more than 7 days of readings and covers the last 30 days; afterwards the last day is
        /// scanned once a day.
        /// </summary>
        public void ScanBattery(DBAccess db)
        {
            lock (_accessKey)
            {
                SaveWarning(db);

                switch (m_progress.ProgressStatus)
                {
                    case BatteryProgressType.Learning:
                    case BatteryProgressType.ScanWarning:
                        RunStep(db);
                        break;
                    default:
                        if (m_property.LearnBatTime.Ticks == 0)
                        {
                            StartRange(db, 30, BatteryProgressType.Learning);
                        }
                        else if ((DateTime.UtcNow - m_property.ScanBatTime).TotalDays >= 1)
                        {
                            StartRange(db, 1, BatteryProgressType.ScanWarning);
                        }
                        else
                        {
                            m_progress.ProgressStatus = BatteryProgressType.Ready;
                            m_progress.Step = 100;
                        }
                        break;
                }
            }
        }

        private void StartRange(DBAccess db, int days, BatteryProgressType type)
        {
            DBCopyRange range = db.GetClipTimeRange();
            if (!range.IsReadyBatteryTrack())
            {
                m_progress.ProgressStatus = BatteryProgressType.WaitCollect;
                m_progress.Step = 0;
                return;
            }

            range.DivideRange(days);
            m_range = range;
            m_progress.ProgressStatus = type;
            m_progress.Step = 0;
        }

        private void RunStep(DBAccess db)
        {
            bool bScan = (m_progress.ProgressStatus == BatteryProgressType.ScanWarning);
            if (m_range.GetStep())
            {
                Analysis(db.QueryBatActiveMonitor(m_range.StepStart, m_range.StepEnd), bScan);
                m_progress.Step = m_range.GetCopyProgress();
                return;
            }

            SaveStatistic(db);
            if (!bScan)
            {
                db.UpdateLearnBatTime(m_range.End);
            }
            db.UpdateScanBatTime(DateTime.UtcNow);
            RuntimeLog.Instance.Log(LogStatus.Success, "Finish battery track, type: " + m_progress.ProgressStatus.ToString());
            m_progress.ProgressStatus = BatteryProgressType.Ready;
            m_progress.Step = 100;
            m_range = null;
        }

        /// <summary>
        /// Every reading goes into the total, cycle, health and temperature grids of its
        /// battery's serial type. When scanning, readings outside the learned voltage band and
        /// batteries whose voltage drifts give warnings.
        /// </summary>
        private void Analysis(List<BatteryMonitor> vMonitor, bool bScan)
        {
            Dictionary<int, List<BatteryMonitor>> mapMonitor = new Dictionary<int, List<BatteryMonitor>>();
            foreach (BatteryMonitor monitor in vMonitor)
            {
                if (!m_mapBattery.ContainsKey(monitor.BatteryID))
                {
                    continue;
                }
                if (!mapMonitor.ContainsKey(monitor.BatteryID))
                {
                    mapMonitor.Add(monitor.BatteryID, new List<BatteryMonitor>());
                }
                mapMonitor[monitor.BatteryID].Add(monitor);
            }

            foreach (KeyValuePair<int, List<BatteryMonitor>> item in mapMonitor)
            {
                BatteryInfo info = m_mapBattery[item.Key];
                foreach (ExportStatisticCSV table in m_vTable)
                {
                    if (table.SNType == info.GetSNType() && IsTrackMatch(table.TrackType, info))
                    {
                        foreach (BatteryMonitor monitor in item.Value)
                        {
                            table.PushMonitor(monitor);
                        }
                    }
                }
            }

            foreach (ExportStatisticCSV table in m_vTable)
            {
                if (bScan && table.TrackType == BatteryTrackType.A_Total)
                {
                    List<BatteryMonitor> vType = new List<BatteryMonitor>();
                    foreach (KeyValuePair<int, List<BatteryMonitor>> item in mapMonitor)
                    {
                        if (m_mapBattery[item.Key].GetSNType() == table.SNType)
                        {
                            vType.AddRange(item.Value);
                        }
                    }
                    table.RunStatistic();
                    foreach (BatteryMonitor monitor in table.FilterAlarmMonitor(vType))
                    {
                        AddWarning(monitor, BatteryWarningReason.Voltage3DivRange);
                    }
                }
                table.BatchAnalysis();
            }

            if (bScan)
            {
                foreach (KeyValuePair<int, List<BatteryMonitor>> item in mapMonitor)
                {
                    if (m_mapBattery[item.Key].GetSNType() == BatterySNType.Default)
                    {
                        continue;
                    }
                    item.Value.Sort((x, y) => x.LogTime.CompareTo(y.LogTime));
                    BatteryWarningReason reason = new VoltageDetectionModule().QuickStart(item.Key, item.Value);
                    if (BatteryWarningItem.GetSeverity(reason) > 0)
                    {
                        AddWarning(item.Value[item.Value.Count - 1], reason);
                    }
                }
            }
        }

        /// <summary>
        /// Cycle grids split at 100 and 300 cycles, health grids at 70% and 85%.
        /// </summary>
        private bool IsTrackMatch(BatteryTrackType type, BatteryInfo info)
        {
            switch (type)
            {
                case BatteryTrackType.B_Cycle_100:
                    return info.Cycle <= 100;
                case BatteryTrackType.B_Cycle_300:
                    return info.Cycle > 100 && info.Cycle <= 300;
                case BatteryTrackType.B_Cycle_600:
                    return info.Cycle > 300;
                case BatteryTrackType.C_FCC_70:
                    return info.Health <= 70;
                case BatteryTrackType.C_FCC_85:
                    return info.Health > 70 && info.Health <= 85;
                case BatteryTrackType.C_FCC_100:
                    return info.Health > 85;
                default:
                    return true;
            }
        }

        private void AddWarning(BatteryMonitor monitor, BatteryWarningReason reason)
        {
            m_vWarning.Add(new BatteryWarningItem(monitor, m_mapBattery[monitor.BatteryID], reason));
        }

        private void SaveWarning(DBAccess db)
        {
            List<BatteryWarningItem> vSave = new List<BatteryWarningItem>();
            foreach (BatteryWarningItem item in m_vWarning)
            {
                if (item.NeedSave)
                {
                    vSave.Add(item);
                }
            }
            if (vSave.Count > 0)
            {
                db.InsertWarning(vSave);
            }
        }

        private void SaveStatistic(DBAccess db)
        {
            List<BatteryStatisticItem> vList = new List<BatteryStatisticItem>();
            foreach (ExportStatisticCSV table in m_vTable)
            {
                vList.Add(table.RunStatistic());
            }

            if (m_bStatisticSaved)
            {
                db.UpdateStatistic(vList);
            }
            else
            {
                db.InsertStatistic(vList);
                m_bStatisticSaved = true;
            }
        }
    }
}
