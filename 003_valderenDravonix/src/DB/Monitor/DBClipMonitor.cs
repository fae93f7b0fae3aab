/*
 * Acts as the front for monitor storage: it owns the shared table container, the clip series that
 * holds history and the latest-value database, and routes each call to one of them. InitialDB must
 * run first and in its order, because the table container needs both stores before they use it to
 * create tables. Inserts go to the current clip, possibly rolling it over, and then to the latest
 * database. Queries go through the table container, and device changes touch only the latest
 * database. ImportOldDB moves monitor data from an older single database into clips step by step,
 * then drops its old monitor tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Threading;
using System.Xml.Serialization;

namespace valderen.Dravonix.DB.Monitor
{
    class DBClipMonitor
    {
        DBClipContainer m_dbClips = new DBClipContainer();
        ClipTableContainer m_tables = new ClipTableContainer();
        DBClipLatest m_latestData = new DBClipLatest();

        public DBClipMonitor()
        {
        }

        #region Initial
        /// <summary>
        /// The table container receives both stores before they initialize, because their Initial
        /// methods call it to create tables.
        /// </summary>
        public void InitialDB(string DBPath, FunctionScope source)
        {
            m_tables.Initial(m_dbClips, m_latestData);
            m_dbClips.Initial(DBPath, source, m_tables);
            m_latestData.Initial(DBPath, source, m_tables);
        }
        #endregion

        /// <summary>
        /// Treats vMonitor as ordered by LogTime, since its first and last entries give the batch's
        /// time span. An empty computer list returns without writing anything, including the
        /// battery list.
        /// </summary>
        public void InsertMonitor(List<ComputerMonitor> vMonitor, List<BatteryMonitor> vBatMonitor, bool bUpdateLatest = true)
        {
            if (vMonitor.Count <= 0)
            {
                return;
            }

            var start = vMonitor[0].LogTime;
            var end = vMonitor.Last().LogTime;
            // This call may start a new clip, so the target database is fetched only afterwards.
            m_dbClips.PrepareInsert(start);

            var db = m_dbClips.GetLastDB();
            if (db != null)
            {
                using (SQLiteConnection connection = db.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_tables.InsertMonitor(connection, vMonitor, vBatMonitor);
                        transaction.Commit();
                    }
                }
            }

            // Updates the clip's end time and size after the data is committed. The latest
            // database is then refreshed unless the caller opts out.
            m_dbClips.FinishInsert(end);
            if (bUpdateLatest)
            {
                m_latestData.UpdateMonitor(vMonitor, vBatMonitor);
            }
        }

        public void Clear(DateTime clearTime)
        {
            m_dbClips.Clear(clearTime);
        }

        public List<ComputerMonitor> QueryMonitor(int computerID)
        {
            return m_tables.QueryMonitor(computerID);
        }

        public List<ComputerMonitor> QueryMonitorByTime(int ID, DateTime start, DateTime end, QueryTimeLevel level, int limit, bool bAvg)
        {
            return m_tables.QueryMonitorByTime(ID, start, end, level, limit, bAvg);
        }

        public List<BatteryMonitor> QueryBatMonitor(int ID, DateTime start, DateTime end, int limit)
        {
            return m_tables.QueryBatMonitor(ID, start, end, limit);
        }

        public List<BatteryMonitor> QueryBatActiveMonitor(DateTime start, DateTime end)
        {
            return m_tables.QueryBatActiveMonitor(start, end);
        }

        public List<BatteryMonitor> QueryBatMonitorAbnormal(float voltage, float temperature, DateTime start, DateTime end)
        {
            return m_tables.QueryBatMonitorAbnormal(voltage, temperature, start, end);
        }

        public List<BatteryMonitor> QueryBatMonitorByTime(int ID, DateTime start, DateTime end, QueryTimeLevel level, int limit, bool bAvg)
        {
            return m_tables.QueryBatMonitorByTime(ID, start, end, level, limit, bAvg);
        }

        public void LoadLatestMonitor(List<ComputerInfo> vComputerInfo, List<BatteryInfo> vBatteryInfo)
        {
            m_latestData.LoadLatestMonitor(vComputerInfo, vBatteryInfo);
        }

        public void InserNewDevice(List<ComputerInfo> vComputer, List<BatteryInfo> vBattery)
        {
            m_latestData.InserNewDevice(vComputer, vBattery);
        }

        public void DeleteComputer(List<ComputerInfo> vList)
        {
            m_latestData.DeleteComputer(vList);
        }

        public void DeleteBattery(List<BatteryInfo> vList)
        {
            m_latestData.DeleteBattery(vList);
        }

        public void ResetMonitorDB()
        {
            m_dbClips.ResetMonitorDB();
            m_latestData.ResetMonitorDB();
        }

        /// <summary>
        /// Copies old monitor rows into clips in slices of the transfer range and reports progress
        /// through DataManager after each slice. It then drops the old tables from the given
        /// connection. A days value of 0 skips the import and leaves the old tables in place.
        /// </summary>
        public void ImportOldDB(SQLiteConnection connection, int days, List<ComputerInfo> vComputer, List<BatteryInfo> vBattery)
        {
            RuntimeLog.Instance.Log(LogStatus.Success, "Start Import Old Database, option: " + days.ToString());
            if (days == 0)
            {
                return;
            }

            DateTime startTime = DateTime.UtcNow;
            var range = m_tables.QueryTransferRange(connection);
            range.DivideRange(days);

            DataManager.Instance.DBStatus = ServerDBStatus.TransferData;
            while (range.GetStep())
            {
                var computerMonitors = m_tables.ParseV2Monitor(connection, range.StepStart, range.StepEnd);
                var batteryMonitors = m_tables.ParseV2BatMonitor(connection, range.StepStart, range.StepEnd);
                // Each slice goes through the normal insert path, including any clip rollover and
                // the latest-table update.
                InsertMonitor(computerMonitors, batteryMonitors, true);

                RuntimeLog.Instance.Log(LogStatus.Success, 
                    String.Format("Commit range records, step: {0}, Log Time: {1}, elapsed: {2}", 
                        range.StepCount,
                        range.StepEnd,
                        (DateTime.UtcNow - startTime).ToString()));

                DataManager.Instance.DBTransferProgress = range.GetCopyProgress();
            }

            RuntimeLog.Instance.Log(LogStatus.Success, "Finish copy to new database, time: " + (DateTime.UtcNow - startTime).ToString());

            m_tables.DropMonitor(DataTableSource.ComputerMonitor, connection);
            m_tables.DropMonitor(DataTableSource.BatteryMonitor, connection);
            RuntimeLog.Instance.Log(LogStatus.Success, "Finish drop old table, time: " + (DateTime.UtcNow - startTime).ToString());
        }

        public long GetDBSize()
        {
            return m_dbClips.GetDBSize();
        }

        /// <summary>
        /// The latest database is upgraded for every version, but the clips only when version
        /// exceeds 6.
        /// </summary>
        public void Upgrade(int version)
        {
            m_latestData.Upgrade(version);

            if (version > 6)
            {
                m_dbClips.Upgrade(version);
            }
        }

        public DBCopyRange GetClipTimeRange()
        {
            return m_dbClips.GetClipTimeRange();
        }
    }
}
