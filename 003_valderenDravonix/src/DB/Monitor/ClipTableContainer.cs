/*
 * Owns one computer monitor table and one battery monitor table and routes each storage call to
 * the right one. Initial builds both tables, keeps them in m_vAllTable and gives each the same
 * clip container and latest database, so it must run before any other call. InsertMonitor skips a
 * null table, while the other forwarders assume Initial has run. UpdateMonitor and Upgrade handle
 * the computer table first and the battery table second.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace valderen.Dravonix.DB.Monitor {
    public class ClipTableContainer {
        private ClipComputerMonitorTable m_ComputerTable;
        private ClipBatteryMonitorTable m_BatteryTable;
        /// <summary>
        /// Every table in this list is wired to the databases in Initial and created by
        /// CreateTable, so a new table type must be added here to take part in both.
        /// </summary>
        private List<DBClipTable> m_vAllTable = new List<DBClipTable>();

        public ClipTableContainer() {

        }

        /// <summary>
        /// Hands each table the clip container used by the history queries and the latest database
        /// used by the QueryLatest methods.
        /// </summary>
        public void Initial(DBClipContainer clips, DBClipLatest latest) {
            m_ComputerTable = new ClipComputerMonitorTable();
            m_BatteryTable = new ClipBatteryMonitorTable();
            m_vAllTable.Add(m_ComputerTable);
            m_vAllTable.Add(m_BatteryTable);
            foreach (DBClipTable t in m_vAllTable) {
                t.SetDBClips(clips);
                t.SetDBLatest(latest);
            }
        }

        /// <summary>
        /// Creates the tables in list order, computer first, on the connection supplied.
        /// </summary>
        public void CreateTable(SQLiteConnection connection) {
            foreach (DBClipTable t in m_vAllTable) {
                t.Create(connection);
            }
        }

        /// <summary>
        /// Both inserts use the same connection, and a table that was never built is skipped rather
        /// than raising an exception.
        /// </summary>
        public void InsertMonitor(SQLiteConnection connection, List<ComputerMonitor> vMonitor, List<BatteryMonitor> vBatMonitor) {
            if (m_ComputerTable != null) {
                m_ComputerTable.Insert(connection, vMonitor);
            }
            if (m_BatteryTable != null) {
                m_BatteryTable.Insert(connection, vBatMonitor);
            }
        }

        /// <summary>
        /// Uses QueryAll's default limit of 300, so at most the newest 300 samples come back,
        /// oldest first.
        /// </summary>
        public List<ComputerMonitor> QueryMonitor(int computerID) {
            return m_ComputerTable.QueryAll(computerID);
        }

        public List<ComputerMonitor> QueryMonitorByTime(int ID, DateTime start, DateTime end, QueryTimeLevel level, int limit, bool bAvg) {
            return m_ComputerTable.QueryByTime(ID, start, end, level, limit, bAvg);
        }

        public List<ComputerMonitor> QueryLatestComputer() {
            return m_ComputerTable.QueryLatest();
        }

        public List<BatteryMonitor> QueryBatMonitor(int ID, DateTime start, DateTime end, int limit) {
            return m_BatteryTable.QueryAll(ID, start, end, limit);
        }

        public List<BatteryMonitor> QueryBatActiveMonitor(DateTime start, DateTime end) {
            return m_BatteryTable.QueryAllActive(start, end);
        }

        public List<BatteryMonitor> QueryBatMonitorAbnormal(float voltage, float temperature, DateTime start, DateTime end) {
            return m_BatteryTable.QueryAbnormal(voltage, temperature, start, end);
        }

        public List<BatteryMonitor> QueryBatMonitorByTime(int ID, DateTime start, DateTime end, QueryTimeLevel level, int limit, bool bAvg) {
            return m_BatteryTable.QueryByTime(ID, start, end, level, limit, bAvg);
        }

        public List<BatteryMonitor> QueryLatestBattery() {
            return m_BatteryTable.QueryLatest();
        }

        /// <summary>
        /// Any source other than the two monitor kinds drops nothing.
        /// </summary>
        public void DropMonitor(DataTableSource source, SQLiteConnection connection) {
            if (source == DataTableSource.ComputerMonitor) {
                m_ComputerTable.Drop(connection);
            }
            else if (source == DataTableSource.BatteryMonitor) {
                m_BatteryTable.Drop(connection);
            }
        }

        public void DeleteComputer(SQLiteConnection connection, List<ComputerInfo> vList) {
            m_ComputerTable.Delete(connection, vList);
        }

        public void DeleteBattery(SQLiteConnection connection, List<BatteryInfo> vList) {
            m_BatteryTable.Delete(connection, vList);
        }

        public void ResetBatteryOfComputer(SQLiteConnection connection, List<ComputerInfo> vComputers) {
            m_BatteryTable.ResetComputer(connection, vComputers);
        }

        public void UpdateMonitor(SQLiteConnection connection, List<ComputerMonitor> vMonitor, List<BatteryMonitor> vBatMonitor) {
            m_ComputerTable.Update(connection, vMonitor);
            m_BatteryTable.Update(connection, vBatMonitor);
        }

        // Only used for V2.4.6.0, logtime to current period is stored at monitor table
        public List<ComputerMonitor> ParseV2Monitor(SQLiteConnection connection, DateTime start, DateTime end) {
            return m_ComputerTable.ParseV2Monitor(connection, start, end);
        }

        public List<BatteryMonitor> ParseV2BatMonitor(SQLiteConnection connection, DateTime start, DateTime end) {
            return m_BatteryTable.ParseV2Monitor(connection, start, end);
        }

        /// <summary>
        /// Only the computer table is measured; the battery table does not contribute to the
        /// returned range.
        /// </summary>
        public DBCopyRange QueryTransferRange(SQLiteConnection connection) {
            return m_ComputerTable.QueryTransferRange(connection);
        }

        public void Upgrade(SQLiteConnection connection, int version) {
            m_ComputerTable.Upgrade(connection, version);
            m_BatteryTable.Upgrade(connection, version);
        }
    }
}
