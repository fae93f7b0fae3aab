/*
 * Keeps a single Latest.db file in the clip folder that holds the most recent monitor reading for
 * each computer and battery, not their history. Initial opens it and builds the tables only when
 * the file did not exist. Afterwards callers update it, insert default rows for new devices,
 * delete devices, reset it or upgrade it, and each call opens its own connection and commits one
 * transaction. LoadLatestMonitor reads the latest rows back and attaches them to the in-memory
 * device objects; devices with no stored row get a default monitor instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;
using System.Threading;

namespace valderen.Dravonix.DB.Monitor
{
    public class DBClipLatest
    {
        FunctionScope m_scope;
        private string m_dbDataPath = String.Empty;
        private string m_dbClipFolder = String.Empty;

        ClipTableContainer m_tableHolder;
        /// <summary>
        /// Handle for Latest.db, created in Initial. Every write method uses it, so Initial must
        /// run first.
        /// </summary>
        private SQLiteDatabase m_sqliteDB;

        public DBClipLatest()
        {
        }

        public SQLiteDatabase DB
        {
            get
            {
                return m_sqliteDB;
            }
        }

        #region Initial
        /// <summary>
        /// The folder choice matches DBClipContainer, so Latest.db sits beside the clip files of
        /// the same scope.
        /// </summary>
        public void Initial(string DBPath, FunctionScope source, ClipTableContainer tables)
        {
            m_scope = source;
            m_tableHolder = tables;

            m_dbClipFolder = DBPath + @"\Clips";
            if (source == FunctionScope.ClientAP)
            {
                m_dbClipFolder = DBPath + @"\Clips_Client";
            }

            if (!Directory.Exists(m_dbClipFolder))
            {
                Directory.CreateDirectory(m_dbClipFolder);
            }

            m_dbDataPath = m_dbClipFolder + @"\Latest.db";
            m_sqliteDB = new SQLiteDatabase(m_dbDataPath);

            // Existence is checked after the handle is built, and tables are created only for a
            // file that was missing at this point.
            if (!File.Exists(m_dbDataPath))
            {
                CreateDB();
            }
        }

        /// <summary>
        /// Does nothing without a table container.
        /// </summary>
        private void CreateDB()
        {
            if (m_tableHolder == null)
            {
                return;
            }

            using (SQLiteConnection connection = m_sqliteDB.GetConnection())
            {
                connection.Open();
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    m_tableHolder.CreateTable(connection);
                    transaction.Commit();
                }
            }
        }
        #endregion

        /// <summary>
        /// Computers are handled before batteries, and the objects in both lists are updated in
        /// place.
        /// </summary>
        public void LoadLatestMonitor(List<ComputerInfo> vComputerInfo, List<BatteryInfo> vBatteryInfo)
        {
            LoadComputerMonitor(vComputerInfo);
            LoadBatteryMonitor(vBatteryInfo);
        }

        /// <summary>
        /// Indexes the given computers by ID, keeping the first entry for a repeated ID, then
        /// matches each stored latest row to its computer. Computers with no stored row get a
        /// default monitor, and stored rows for unknown IDs are ignored. For example, with
        /// computers 1 and 2 and a stored row only for 1, computer 1 receives that row and computer
        /// 2 a default one.
        /// </summary>
        private void LoadComputerMonitor(List<ComputerInfo> vInfos)
        {
            Dictionary<int, CompareItem> Compare = new Dictionary<int, CompareItem>();
            foreach (var info in vInfos)
            {
                if (!Compare.ContainsKey(info.ComputerID))
                {
                    Compare.Add(info.ComputerID, new CompareItem { Computer = info });
                }
            }

            var monitors = m_tableHolder.QueryLatestComputer();
            foreach (var monitor in monitors)
            {
                if (Compare.ContainsKey(monitor.ComputerID))
                {
                    Compare[monitor.ComputerID].Computer.LastMonitor = monitor;
                    Compare[monitor.ComputerID].IsConnected = true;
                }
            }

            foreach (var c in Compare)
            {
                if (!c.Value.IsConnected)
                {
                    c.Value.Computer.CreateDefaultMonitor();
                }
            }

            Compare.Clear();
        }

        /// <summary>
        /// Same matching as LoadComputerMonitor, keyed by battery ID.
        /// </summary>
        private void LoadBatteryMonitor(List<BatteryInfo> vInfos)
        {
            Dictionary<int, CompareItem> Compare = new Dictionary<int, CompareItem>();
            foreach (var info in vInfos)
            {
                if (!Compare.ContainsKey(info.BatteryID))
                {
                    Compare.Add(info.BatteryID, new CompareItem { Battery = info });
                }
            }

            var monitors = m_tableHolder.QueryLatestBattery();
            foreach (var monitor in monitors)
            {
                if (Compare.ContainsKey(monitor.BatteryID))
                {
                    Compare[monitor.BatteryID].Battery.LastMonitor = monitor;
                    Compare[monitor.BatteryID].IsConnected = true;
                }
            }

            foreach (var c in Compare)
            {
                if (!c.Value.IsConnected)
                {
                    c.Value.Battery.CreateDefaultMonitor();
                }
            }

            Compare.Clear();
        }

        /// <summary>
        /// Gives each new computer and battery a default monitor and inserts all those rows in one
        /// transaction, so the devices appear in the latest table before any reading arrives.
        /// </summary>
        public void InserNewDevice(List<ComputerInfo> vComputer, List<BatteryInfo> vBattery)
        {
            using (SQLiteConnection connection = m_sqliteDB.GetConnection())
            {
                connection.Open();
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    List<ComputerMonitor> vMonitor = new List<ComputerMonitor>();
                    List<BatteryMonitor> vBatMonitor = new List<BatteryMonitor>();
                    foreach (var info in vComputer)
                    {
                        info.CreateDefaultMonitor();
                        vMonitor.Add(info.LastMonitor);
                    }

                    foreach (var info in vBattery)
                    {
                        info.CreateDefaultMonitor();
                        vBatMonitor.Add(info.LastMonitor);
                    }

                    m_tableHolder.InsertMonitor(connection, vMonitor, vBatMonitor);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Removing the computers and resetting the batteries linked to them share one transaction,
        /// so an exception before Commit leaves both untouched.
        /// </summary>
        public void DeleteComputer(List<ComputerInfo> vList)
        {
            using (SQLiteConnection connection = m_sqliteDB.GetConnection())
            {
                connection.Open();
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    m_tableHolder.DeleteComputer(connection, vList);
                    m_tableHolder.ResetBatteryOfComputer(connection, vList);
                    transaction.Commit();
                }
            }
        }

        public void DeleteBattery(List<BatteryInfo> vList)
        {
            using (SQLiteConnection connection = m_sqliteDB.GetConnection())
            {
                connection.Open();
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    m_tableHolder.DeleteBattery(connection, vList);
                    transaction.Commit();
                }
            }
        }

        public void UpdateMonitor(List<ComputerMonitor> vMonitor, List<BatteryMonitor> vBatMonitor)
        {
            using (SQLiteConnection connection = m_sqliteDB.GetConnection())
            {
                connection.Open();
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    m_tableHolder.UpdateMonitor(connection, vMonitor, vBatMonitor);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Drops both monitor tables and recreates the schema in one transaction, leaving the
        /// latest tables empty.
        /// </summary>
        public void ResetMonitorDB()
        {
            using (SQLiteConnection connection = m_sqliteDB.GetConnection())
            {
                connection.Open();
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    m_tableHolder.DropMonitor(DataTableSource.ComputerMonitor, connection);
                    m_tableHolder.DropMonitor(DataTableSource.BatteryMonitor, connection);
                    m_tableHolder.CreateTable(connection);
                    transaction.Commit();
                }
            }
        }

        public void Upgrade(int version)
        {
            using (SQLiteConnection connection = m_sqliteDB.GetConnection())
            {
                connection.Open();
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    m_tableHolder.Upgrade(connection, version);
                    transaction.Commit();
                }
            }
        }
        
        /// <summary>
        /// Pairs a device with a flag that tells whether a stored latest row was found for it. Each
        /// use sets only one of Computer or Battery.
        /// </summary>
        class CompareItem
        {
            public ComputerInfo Computer { get; set; }
            public BatteryInfo Battery { get; set; }
            public bool IsConnected { get; set; }
        }
    }
}
