/*
 * Wraps one SQLite database file and a separate clip monitor store behind a single lock. It gives
 * the rest of the program typed reads and writes for computers, batteries, accounts, remote
 * commands, alarms, licenses, SMTP settings and battery statistics. InitialDB must run first: it
 * opens or creates the file, builds one table object per data source on a shared SQLiteDatabase,
 * loads the property row and runs a DBValidate that is handed this instance. Most write methods
 * open a fresh connection, do all their work in one transaction, commit, and only then update the
 * clip monitor. Most methods serialize on _accessKey, while a few readers and UpgradeDB take no
 * lock themselves.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using valderen.Dravonix.DB.Alarm2;
using System.Data.Common;

namespace valderen.Dravonix.DB
{
    /// <summary>
    /// Every table object here shares one SQLiteDatabase, so any method that reaches a table before
    /// InitialDB has run meets null fields.
    /// </summary>
    public class DBAccess
    {
        /// <summary>
        /// Lock object taken by nearly every public method. C# lock is reentrant on the same
        /// thread, so a method holding it can call another locking method of this class without
        /// deadlocking.
        /// </summary>
        private readonly object _accessKey = new object();
        #region database table        
        /// <summary>
        /// Set by InitialDB before any table is generated, because GenerateTable copies this
        /// reference into each table. Methods that call GetConnection before InitialDB throw
        /// NullReferenceException.
        /// </summary>
        SQLiteDatabase m_sqliteDB;
        /// <summary>
        /// Created on the first InitialDB and reused by later calls on the same instance.
        /// QueryDatabaseInfo reads the version and creation time from it.
        /// </summary>
        DBValidate m_dbUpgradeChecker;

        /// <summary>
        /// Each table field stays null until InitialDB fills it through GenerateTable.
        /// </summary>
        ComputerInfoTable m_computerInfoTable;
        BatteryInfoTable m_batteryInfoTable;
        BatteryCycleTable m_batCycleTable;
        AccountInfoTable m_accountInfoTable;
        AccountHistoryTable m_accHistoryTable;
        ComputerRelationTable m_relationTable;
        PropertyTable m_propertyTable;
        Command.CommandTaskTable m_commandTaskTable;
        Command.CommandItemTable m_commandItemTable;
        Command.ClientCommandTable m_clientCommandTable;

        Alarm2EventTable m_alarm2EventTable;
        Alarm2MonitorTable m_alarm2MonitorTable;
        Alarm2CompareTable m_alarm2CompareTable;
        License.LicenseUnitTable m_signLicenseTable; 
        License.LicenseActivateTable m_activateTable; 
        Alarm2SmtpTable m_alarm2SmtpTable; //3.4  

        Statistic.BatteryStatisticTable m_statisticTable;
        Statistic.BatteryWarningTable m_warningTable;
        #endregion
        /// <summary>
        /// Every table made by GenerateTable, in the order it was made. On a new file, InitialDB
        /// creates the tables in this order.
        /// </summary>
        List<DBTable> m_vAllTable = new List<DBTable>();
        /// <summary>
        /// Keeps the monitor samples apart from the main file. It gets the data folder in InitialDB
        /// and is updated after the main transactions commit. Its size is added to the main file's
        /// in QueryDatabaseInfo.
        /// </summary>
        Monitor.DBClipMonitor m_clipMonitor = new Monitor.DBClipMonitor();

        #region instructure
        /// <summary>
        /// Does no work. InitialDB must be called before any other member is used.
        /// </summary>
        public DBAccess()
        { 
        }

        /// <summary>
        /// Opens or creates Dravonix.db for the server scope or DravonixClient.db for the client scope.
        /// It then loads properties, starts the clip monitor and runs the version check. Holding
        /// the lock throughout keeps other calls from seeing half-built tables.
        /// </summary>
        public void InitialDB(string DBPath, FunctionScope source = FunctionScope.ServerAP, bool bCheckUpgrade = true)
        {
            lock (_accessKey)
            {
                // CreateDirectory also builds any missing parent folders, so a nested DBPath works
                // on a first run.
                if (!Directory.Exists(DBPath))
                {
                    Directory.CreateDirectory(DBPath);
                }
                // Stored so UpgradeDB can pick the scope-dependent value in its version 3 step.
                m_dbScope = source;
                string strFileName = "Dravonix.db"; 
                if (m_dbScope == FunctionScope.ClientAP)
                {
                    strFileName = "DravonixClient.db";
                }
                // The path is joined with a backslash, so a DBPath of C:\data gives
                // C:\data\Dravonix.db for the server scope.
                string DBFilePath = DBPath + @"\" + strFileName;
                m_sqliteDB = new SQLiteDatabase(DBFilePath);

                // Cleared so that calling InitialDB again on the same instance does not leave
                // table objects bound to the previous SQLiteDatabase in the list.
                m_vAllTable.Clear();
                // The ComputerGroup source is not generated here, so a new file never gets that
                // table. Only UpgradeDB builds it, in its version 5 step.
                m_computerInfoTable = (ComputerInfoTable)GenerateTable(DataTableSource.ComputerInfo);
                m_batteryInfoTable = (BatteryInfoTable)GenerateTable(DataTableSource.BatteryInfo);
                m_batCycleTable = (BatteryCycleTable)GenerateTable(DataTableSource.BatteryCycle);
                m_accountInfoTable = (AccountInfoTable)GenerateTable(DataTableSource.AccountInfo);
                m_accHistoryTable = (AccountHistoryTable)GenerateTable(DataTableSource.AccountHistory);
                m_relationTable = (ComputerRelationTable)GenerateTable(DataTableSource.ComputerRelation);

                m_propertyTable = (PropertyTable)GenerateTable(DataTableSource.DBProperty);
                m_commandTaskTable = (Command.CommandTaskTable)GenerateTable(DataTableSource.CommandTask);
                m_commandItemTable = (Command.CommandItemTable)GenerateTable(DataTableSource.CommandItem);
                m_clientCommandTable = (Command.ClientCommandTable)GenerateTable(DataTableSource.ClientCommand);

                m_alarm2EventTable = (Alarm2EventTable)GenerateTable(DataTableSource.Alarm2Event);
                m_alarm2MonitorTable = (Alarm2MonitorTable)GenerateTable(DataTableSource.Alarm2Monitor);
                m_alarm2CompareTable = (Alarm2CompareTable)GenerateTable(DataTableSource.Alarm2Compare);
                m_signLicenseTable = (License.LicenseUnitTable)GenerateTable(DataTableSource.SignLicense);
                m_activateTable = (License.LicenseActivateTable)GenerateTable(DataTableSource.ActivateLicense);
                m_alarm2SmtpTable = (Alarm2SmtpTable)GenerateTable(DataTableSource.Alarm2Smtp); 
                m_statisticTable = (Statistic.BatteryStatisticTable)GenerateTable(DataTableSource.BatteryStatistic);
                m_warningTable = (Statistic.BatteryWarningTable)GenerateTable(DataTableSource.BatteryWarning);
                
                bool bCreateNew = false;
                // The file test comes after the table objects exist, so the create loop below can
                // walk m_vAllTable.
                if (!File.Exists(DBFilePath))
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, "Start create new database file.");
                    DateTime t1 = DateTime.UtcNow;
                    using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                    {
                        connection.Open();
                        // All tables are created in one transaction. If any Create throws, the
                        // transaction is disposed without Commit, which rolls it back, and
                        // bCreateNew stays false.
                        using (SQLiteTransaction transaction = connection.BeginTransaction())
                        {
                            foreach (var item in m_vAllTable)
                            {
                                item.Create(connection);
                            }
                            transaction.Commit();
                        }
                    }
                    // Tells the version check that the schema was just built, not found on disk.
                    bCreateNew = true;
                    RuntimeLog.Instance.Log(LogStatus.Success,
                        string.Format("Finish create new database file, time:{0} second", (DateTime.UtcNow - t1).TotalSeconds.ToString()));
                }
                // Loads the property row into memory. It must follow table creation, because a new
                // file has no property table before the loop above.
                m_propertyTable.Query();

                // The monitor gets the folder and scope, not the file path, and works out its own
                // storage from them.
                m_clipMonitor.InitialDB(DBPath, m_dbScope);

                if (m_dbUpgradeChecker == null)
                {
                    m_dbUpgradeChecker = new DBValidate(this);
                }
                if (m_dbUpgradeChecker != null)
                {
                    // bCreateNew and bCheckUpgrade both go to the checker. The checker gets this
                    // instance, so it can reach its public members.
                    m_dbUpgradeChecker.Check(bCreateNew, bCheckUpgrade);
                }
                // The flag is set by UpgradeDB's version 3 step. VACUUM runs here, outside any
                // transaction, because SQLite refuses VACUUM inside an open transaction.
                if (m_bCleanDataAfterUpgrade)
                {
                    SQLiteCommand cmd = m_sqliteDB.GetCommand("vacuum;");
                    m_sqliteDB.ExecuteNonQuery(cmd);
                }

                // Starts the clock for the weekly VACUUM in InsertMonitor, so the first VACUUM
                // comes more than seven days after start-up.
                m_lastDBReorgTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Returns 0 when the folder or the file is missing. It returns 1 when bCheckFileOnly is
        /// set and the file exists. Otherwise it returns the version DBValidate reads from the
        /// file.
        /// </summary>
        public int CheckDBVersion(string DBPath, FunctionScope source = FunctionScope.ServerAP, bool bCheckFileOnly = false)
        {
            lock (_accessKey)
            {
                int nDBVersion = 0;
                if (!Directory.Exists(DBPath))
                {
                    return nDBVersion;
                }
                string strFileName = "Dravonix.db";
                if (source == FunctionScope.ClientAP)
                {
                    strFileName = "DravonixClient.db";
                }
                string DBFilePath = DBPath + @"\" + strFileName;
                if (File.Exists(DBFilePath))
                {
                    if (bCheckFileOnly)
                    {
                        nDBVersion = 1;
                    }
                    else
                    {
                        // A separate SQLiteDatabase that does not touch m_sqliteDB or the table
                        // fields, so this works before InitialDB. Any exception from CheckVersion
                        // reaches the caller, and the lock is released on the way out.
                        SQLiteDatabase sqliteDB = new SQLiteDatabase(DBFilePath);
                        using (SQLiteConnection connection = sqliteDB.GetConnection())
                        {
                            connection.Open();
                            // A throwaway checker, not m_dbUpgradeChecker, so probing another
                            // folder leaves the open database's version info unchanged.
                            DBValidate upgradeChecker = new DBValidate(this);
                            upgradeChecker.CheckVersion(connection); // 旧版本没有版本表，直接报错
                            nDBVersion = upgradeChecker.DBVersion;
                        }
                    }
                }
                return nDBVersion;
            }
        }

        /// <summary>
        /// Same file lookup as CheckDBVersion, but it returns CheckVersion's result as a bool. It
        /// returns false when the folder or file is missing, and true on file existence alone when
        /// bCheckFileOnly is set.
        /// </summary>
        public bool CheckDBValid(string DBPath, FunctionScope source = FunctionScope.ServerAP, bool bCheckFileOnly = false)
        {
            lock (_accessKey)
            {
                bool bValid = false;
                if (!Directory.Exists(DBPath))
                {
                    return bValid;
                }
                string strFileName = "Dravonix.db";
                if (source == FunctionScope.ClientAP)
                {
                    strFileName = "DravonixClient.db";
                }
                string DBFilePath = DBPath + @"\" + strFileName;
                if (File.Exists(DBFilePath))
                {
                    if (bCheckFileOnly)
                    {
                        return true;
                    }
                    // Opened separately from m_sqliteDB, as in CheckDBVersion. An exception from
                    // CheckVersion is not caught here.
                    SQLiteDatabase sqliteDB = new SQLiteDatabase(DBFilePath);
                    using (SQLiteConnection connection = sqliteDB.GetConnection())
                    {
                        connection.Open();
                        DBValidate upgradeChecker = new DBValidate(this);
                        bValid = upgradeChecker.CheckVersion(connection); // 旧版本没有版本表，直接报错
                    }
                }
                return bValid;
            }
        }

        /// <summary>
        /// Makes a new table object for the source, binds it to the current m_sqliteDB and appends
        /// it to m_vAllTable. Each call appends, so calling it twice for one source lists two
        /// objects.
        /// </summary>
        DBTable GenerateTable(DataTableSource source)
        {
            DBTable table = null;
            switch (source)
            {
                case DataTableSource.ComputerInfo:
                    table = new ComputerInfoTable();
                    break;
                case DataTableSource.BatteryInfo:
                    table = new BatteryInfoTable();
                    break;
                case DataTableSource.BatteryCycle:
                    table = new BatteryCycleTable();
                    break;
                case DataTableSource.AccountInfo:
                    table = new AccountInfoTable();
                    break;
                case DataTableSource.AccountHistory:
                    table = new AccountHistoryTable();
                    break;
                case DataTableSource.ComputerGroup:
                    table = new ComputerGroupTable();
                    break;
                case DataTableSource.ComputerRelation:
                    table = new ComputerRelationTable();
                    break;
                case DataTableSource.DBProperty:
                    table = new PropertyTable();
                    break;
                case DataTableSource.CommandTask:
                    table = new Command.CommandTaskTable();
                    break;
                case DataTableSource.CommandItem:
                    table = new Command.CommandItemTable();
                    break;
                case DataTableSource.ClientCommand:
                    table = new Command.ClientCommandTable();
                    break;
                case DataTableSource.Alarm2Event:
                    table = new Alarm2EventTable();
                    break;
                case DataTableSource.Alarm2Monitor:
                    table = new Alarm2MonitorTable();
                    break;
                case DataTableSource.Alarm2Compare:
                    table = new Alarm2CompareTable();
                    break;
                //3.0
                case DataTableSource.SignLicense:
                    table = new License.LicenseUnitTable();
                    break;
                case DataTableSource.ActivateLicense:
                    table = new License.LicenseActivateTable();
                    break;
                case DataTableSource.Alarm2Smtp:
                    table = new Alarm2SmtpTable();
                    break;
                case DataTableSource.BatteryStatistic:
                    table = new Statistic.BatteryStatisticTable();
                    break;
                case DataTableSource.BatteryWarning:
                    table = new Statistic.BatteryWarningTable();
                    break;
                // An unknown source leaves table null, adds nothing to the list and returns null.
                // The callers' casts then yield null fields.
                default:
                    break;
            }
            if (table != null)
            {
                // m_sqliteDB must already be set. A table generated before InitialDB assigns it
                // would hold null.
                table.DB = m_sqliteDB;
                m_vAllTable.Add(table);
            }
            return table;
        }

        #endregion operation with SQLite 
        #region database process 
        /// <summary>
        /// The DatabaseInfo object is built outside the lock. Only the reads that depend on shared
        /// state happen inside it.
        /// </summary>
        public DatabaseInfo QueryDatabaseInfo()
        {
            DatabaseInfo info = new DatabaseInfo();
            lock (_accessKey)
            {
                // Before InitialDB has run, version and creation time keep their defaults.
                if (m_dbUpgradeChecker != null)
                {
                    info.DBVersion = m_dbUpgradeChecker.DBVersion;
                    info.CreateTime = m_dbUpgradeChecker.CreateTime;
                }
                // Requires InitialDB, since m_sqliteDB is dereferenced here.
                FileInfo infoF = new FileInfo(m_sqliteDB.DBFilePath);
                if (infoF.Exists)
                {
                    // DBSize is the main file's length plus the clip monitor's size, for example
                    // 40 MB plus 260 MB reported as 300 MB. If the main file is missing, DBSize
                    // keeps its default.
                    info.DBSize = infoF.Length + m_clipMonitor.GetDBSize();
                }
            }
            return info;
        }

        /// <summary>
        /// Writes Dravonix.zip under Stream\download in the data folder, replacing any earlier file of
        /// that name. The main database goes at the zip root and the Clips folder under "Clips".
        /// Errors are logged, not thrown.
        /// </summary>
        public void CompressDatabaseFile()
        {
            lock (_accessKey)
            {
                string strDownloadPath = string.Empty;
                string dataFolder = CollectUtil.GetDataFolder();
                strDownloadPath = Path.Combine(dataFolder, @"Stream\download");
                // The download folder is created even when the database file turns out to be
                // missing below.
                if (!Directory.Exists(strDownloadPath))
                {
                    Directory.CreateDirectory(strDownloadPath);
                }
                FileInfo fileDB = new FileInfo(m_sqliteDB.DBFilePath);
                // Without a main database file nothing is zipped and no error is logged.
                if (!fileDB.Exists)
                {
                    return;
                }
                try
                {
                    DateTime t1 = DateTime.UtcNow;
                    // Path.Combine keeps the trailing separator, giving
                    // data\Stream\download\Dravonix.zip.
                    String outputFile = Path.Combine(strDownloadPath + "\\", "Dravonix.zip");
                    var clipFolder = dataFolder + @"\Clips";
                    // The zip is built and saved while _accessKey is held, so no write through
                    // this class can change the file mid-archive. A failure in AddFile,
                    // AddDirectory or Save goes to the catch below.
                    using (ZipFile zip = new ZipFile())
                    {
                        // Zip options come from CollectUtil before any entry is added, so they
                        // apply to both entries.
                        CollectUtil.SetupZipOption(zip);
                        zip.AddFile(m_sqliteDB.DBFilePath, ".");
                        zip.AddDirectory(clipFolder, "Clips");
                        zip.Save(outputFile);
                    }
                    RuntimeLog.Instance.Log(LogStatus.Success, "Finish database compress, time: " + (DateTime.UtcNow - t1).ToString());
                }
                catch (Exception ex)
                {
                    RuntimeLog.Instance.Exception("Compress database file error,", ex);
                }
            }
        }

        #endregion

        #region computer info
        /// <summary>
        /// The single-row computer-info calls below pass straight to the table under the lock. They
        /// use the table's own connection handling rather than a transaction opened here.
        /// </summary>
        public List<ComputerInfo> QueryAllComputerInfo()
        {
            lock (_accessKey)
            {
                return m_computerInfoTable.QueryAll();
            }
        }

        public ComputerInfo QueryComputerInfo(string computerSN)
        {
            lock (_accessKey)
            {
                return m_computerInfoTable.Query(computerSN);
            }
        }

        public void InsertComputerInfo(ComputerInfo computer)
        {
            lock (_accessKey)
            {
                m_computerInfoTable.Insert(computer);
            }
        }

        #endregion
        #region device register 
        /// <summary>
        /// Registers new devices and moves the stored ID counters forward in one transaction, so
        /// rows and counters commit together or not at all. Null lists throw NullReferenceException
        /// on Count before any insert.
        /// </summary>
        public void InserDeviceRegister(List<ComputerInfo> vComputer, List<BatteryInfo> vBattery)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        // An empty list skips that insert, but the property row is still updated.
                        if (vComputer.Count > 0)
                        {
                            m_computerInfoTable.Insert(connection, vComputer);
                        }
                        if (vBattery.Count > 0)
                        {
                            m_batteryInfoTable.Insert(connection, vBattery);
                        }
                        // The counters come from DataManager's cache, not from the inserted rows.
                        // They are copied into the in-memory property before Update writes it on
                        // this connection.
                        DBProperty property = DataManager.Instance.QueryLastCacheID();
                        m_propertyTable.Property.LastComputerID = property.LastComputerID;
                        m_propertyTable.Property.LastBatteryID = property.LastBatteryID;
                        m_propertyTable.Update(connection);
                        transaction.Commit();
                    }
                }
                // The clip monitor hears of the devices only after the commit. If the transaction
                // throws, this line is not reached.
                m_clipMonitor.InserNewDevice(vComputer, vBattery);
            }
        }
        #endregion
        #region edit info and relation
        /// <summary>
        /// The whole list is updated in one transaction, so a failure leaves every row as it was.
        /// </summary>
        public void UpdateAllComputer(List<ComputerInfo> vList)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_computerInfoTable.Update(connection, vList);
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a computer set and everything tied to it in one transaction. vMonitors holds the
        /// alarm monitor IDs to delete alongside, passed separately from the computers.
        /// </summary>
        public void DeleteComputer(List<ComputerInfo> vList, List<Int32> vMonitors)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        // Dependent rows go first: battery cycles are reset, then client commands,
                        // alarm monitors, compare rules and events are deleted. The computer rows
                        // themselves go last.
                        m_batCycleTable.ResetComputer(connection, vList);
                        m_clientCommandTable.Delete(connection, vList);
                        m_alarm2MonitorTable.Delete(connection, vMonitors);
                        m_alarm2CompareTable.Delete(connection, vMonitors);
                        m_alarm2EventTable.Delete(connection, vList);
                        m_computerInfoTable.Delete(connection, vList);
                        transaction.Commit();
                    }
                }
                // The clip monitor drops these computers only after the main transaction has
                // committed.
                m_clipMonitor.DeleteComputer(vList);
            }
        }

        /// <summary>
        /// Calls Clean on the computer table and then inserts the one given computer. Both share
        /// one transaction, so a failed insert also undoes the Clean.
        /// </summary>
        public void ReplaceComputer(ComputerInfo computer)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_computerInfoTable.Clean(connection);
                        List<ComputerInfo> vList = new List<ComputerInfo>();
                        vList.Add(computer);
                        m_computerInfoTable.Insert(connection, vList);
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Updates every given relation in one transaction.
        /// </summary>
        public void UpdateAllRelation(List<ComputerRelation> vList)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_relationTable.Update(connection, vList);
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Computers are detached from the relations first, then the listed alarm monitors and
        /// compare rules go. The relation rows are deleted last, all in one transaction.
        /// </summary>
        public void DeleteRelation(List<ComputerRelation> vRelations, List<Int32> vMonitors)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_computerInfoTable.ResetRelation(connection, vRelations);
                        m_alarm2MonitorTable.Delete(connection, vMonitors);
                        m_alarm2CompareTable.Delete(connection, vMonitors);
                        m_relationTable.Delete(connection, vRelations);
                        transaction.Commit();
                    }
                }
            }
        }

        #endregion
        #region monitor collection
        /// <summary>
        /// Stores a batch of samples. It refreshes computer and battery info, prunes alarm events
        /// and old clip data, appends the new samples, and at most once a week runs VACUUM in a
        /// night window.
        /// </summary>
        public void InsertMonitor(List<ComputerMonitor> vMonitor, List<BatteryMonitor> vBatMonitor, 
            List<ComputerInfo> vCompInfo, List<BatteryInfo> vBatInfo)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        // Empty info lists skip their update. Null lists throw on Count before
                        // anything is written.
                        if (vCompInfo.Count > 0)
                        {
                            m_computerInfoTable.Update(connection, vCompInfo);
                        }
                        if (vBatInfo.Count > 0)
                        {
                            m_batteryInfoTable.Update(connection, vBatInfo);
                        }
                        // Each call deletes alarm events older than 30 days, measured from the
                        // current UTC time. CleanHistoryEvent uses the same cutoff.
                        m_alarm2EventTable.Delete(connection, DateTime.UtcNow - new TimeSpan(30, 0, 0, 0));
                        transaction.Commit();
                    }
                }

                if (!Config.Instance.Data.StopCleanData)
                {
                    // Clip retention is 30 days per month unit. It is one unit unless the license
                    // is activated, in which case ReserveMonth is used. With ReserveMonth 6 the
                    // cutoff is now minus 180 days.
                    int nMonth = 1;
                    if (Dravonix.License.LicenseProtector.Instance.CheckActivated())
                    {
                        nMonth = Config.Instance.Data.ReserveMonth;
                    }
                    DateTime earlyDate = DateTime.UtcNow - new TimeSpan(nMonth * 30, 0, 0, 0);
                    // The pruning happens before the insert, so the new batch is never removed by
                    // this cutoff.
                    m_clipMonitor.Clear(earlyDate);
                }                
                m_clipMonitor.InsertMonitor(vMonitor, vBatMonitor, true);
                
                // The night window uses local time, while the seven-day interval is measured in
                // UTC against m_lastDBReorgTime.
                DateTime now = System.DateTime.Now;
                DateTime utcnow = now.ToUniversalTime(); 
                //DO NOT execute db reorg at the beginning
                if (!Config.Instance.Data.StopCleanData && now.Hour >= 1 && now.Hour <= 3)
                {
                    if ((utcnow - m_lastDBReorgTime).TotalDays > 7)
                    {
                        // VACUUM runs outside the transaction above, since SQLite rejects it
                        // inside an open one.
                        SQLiteCommand cmd = m_sqliteDB.GetCommand("vacuum;");
                        m_sqliteDB.ExecuteNonQuery(cmd);
                        RuntimeLog.Instance.Log(LogStatus.Success, 
                            string.Format("Finish database indexing, time:{0} second", (DateTime.UtcNow - utcnow).TotalSeconds.ToString()));
                        // The UTC time taken before VACUUM is stored, so the next interval counts
                        // from its start.
                        m_lastDBReorgTime = utcnow;
                    }
                }
            }
        }

        /// <summary>
        /// Same info update and monitor insert as InsertMonitor. It does no alarm event pruning and
        /// no VACUUM, and it takes the clip cutoff from the caller.
        /// </summary>
        public void InsertSimulateMonitor(List<ComputerMonitor> vMonitor, List<BatteryMonitor> vBatMonitor,
            List<ComputerInfo> vCompInfo, List<BatteryInfo> vBatInfo, DateTime clearTime)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        if (vCompInfo.Count > 0)
                        {
                            m_computerInfoTable.Update(connection, vCompInfo);
                        }
                        if (vBatInfo.Count > 0)
                        {
                            m_batteryInfoTable.Update(connection, vBatInfo);
                        }
                        transaction.Commit();
                    }
                }
                // A default DateTime has zero Ticks, so passing default(DateTime) skips clip
                // pruning.
                if (clearTime.Ticks > 0)
                {
                    m_clipMonitor.Clear(clearTime);
                }
                m_clipMonitor.InsertMonitor(vMonitor, vBatMonitor, true);
            }
        }

        /// <summary>
        /// The monitor queries below read only from the clip monitor under the lock. They log their
        /// duration only when ShowAdvanceMode is on.
        /// </summary>
        public List<ComputerMonitor> QueryMonitor(int computerID)
        {
            lock (_accessKey)
            {
                DateTime t1 = DateTime.UtcNow;
                List<ComputerMonitor> vMonitor = m_clipMonitor.QueryMonitor(computerID);
                if (Config.Instance.Data.ShowAdvanceMode)
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, "Query Monitor duration: " + (DateTime.UtcNow - t1).ToString());
                }
                return vMonitor;
            }
        }
        public List<ComputerMonitor> QueryMonitorByTime(int ID, DateTime start, DateTime end, QueryTimeLevel level, int limit)
        {
            lock (_accessKey)
            {
                DateTime t1 = DateTime.UtcNow;
                // The last argument is the negation of EnergySaveMode, so turning energy saving on
                // passes false.
                List<ComputerMonitor> vMonitor =
                    m_clipMonitor.QueryMonitorByTime(ID, start, end, level, limit, !Config.Instance.Data.EnergySaveMode);
                if (Config.Instance.Data.ShowAdvanceMode)
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, "Query Monitor by time duration: " + (DateTime.UtcNow - t1).ToString());
                }
                return vMonitor;
            }
        }

        public List<BatteryMonitor> QueryBatMonitor(int ID, DateTime start, DateTime end, int limit)
        {
            lock (_accessKey)
            {
                DateTime t1 = DateTime.UtcNow;
                List<BatteryMonitor> vMonitor = m_clipMonitor.QueryBatMonitor(ID, start, end, limit);
                if (Config.Instance.Data.ShowAdvanceMode)
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, "Query Battery Monitor duration: " + (DateTime.UtcNow - t1).ToString());
                }
                return vMonitor;
            }
        }

        public List<BatteryMonitor> QueryBatActiveMonitor(DateTime start, DateTime end)
        {
            lock (_accessKey)
            {
                DateTime t1 = DateTime.UtcNow;
                List<BatteryMonitor> vMonitor = m_clipMonitor.QueryBatActiveMonitor(start, end);
                if (Config.Instance.Data.ShowAdvanceMode)
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, "Query Active Battery Monitor duration: " + (DateTime.UtcNow - t1).ToString());
                }
                return vMonitor;
            }
        }

        public List<BatteryMonitor> QueryBatMonitorAbnormal(float voltage, float temperature, DateTime start, DateTime end)
        {
            lock (_accessKey)
            {
                DateTime t1 = DateTime.UtcNow;
                // voltage and temperature are passed on unchanged. How they select rows is decided
                // inside the clip monitor.
                List<BatteryMonitor> vMonitor = m_clipMonitor.QueryBatMonitorAbnormal(voltage, temperature, start, end);
                if (Config.Instance.Data.ShowAdvanceMode)
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, "Query Battery Monitor Low Voltage by time duration: " + (DateTime.UtcNow - t1).ToString());
                }
                return vMonitor;
            }
        }

        public List<BatteryMonitor> QueryBatMonitorByTime(int ID, DateTime start, DateTime end, QueryTimeLevel level, int limit)
        {
            lock (_accessKey)
            {
                DateTime t1 = DateTime.UtcNow;
                // Like QueryMonitorByTime, this passes the negated EnergySaveMode flag.
                List<BatteryMonitor> vMonitor = 
                    m_clipMonitor.QueryBatMonitorByTime(ID, start, end, level, limit, !Config.Instance.Data.EnergySaveMode);
                if (Config.Instance.Data.ShowAdvanceMode)
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, "Query Battery Monitor by time duration: " + (DateTime.UtcNow - t1).ToString());
                }
                return vMonitor;
            }
        }

        #endregion

        /// <summary>
        /// Runs without taking _accessKey. The clip monitor fills the given lists from its own
        /// data.
        /// </summary>
        public void LoadLatestMonitor(List<ComputerInfo> vComputerInfo, List<BatteryInfo> vBatteryInfo)
        {
            m_clipMonitor.LoadLatestMonitor(vComputerInfo, vBatteryInfo);
        }

        /// <summary>
        /// Reads the clip time range without taking _accessKey. QueryLatestBatWarning calls this
        /// path too, but while holding the lock.
        /// </summary>
        public Monitor.DBCopyRange GetClipTimeRange()
        {
            return m_clipMonitor.GetClipTimeRange();
        }
        #region battery info
        /// <summary>
        /// The single-row battery calls below pass straight to the table under the lock.
        /// </summary>
        public List<BatteryInfo> QueryAllBatteryInfo()
        {
            lock (_accessKey)
            {
                return m_batteryInfoTable.QueryAll();
            }
        }

        public BatteryInfo QueryBatteryInfo(string SN)
        {
            lock (_accessKey)
            {
                return m_batteryInfoTable.Query(SN);
            }
        }

        public void InsertBatteryInfo(BatteryInfo battery)
        {
            lock (_accessKey)
            {
                m_batteryInfoTable.Insert(battery);
            }
        }

        /// <summary>
        /// Updates the whole list in one transaction.
        /// </summary>
        public void UpdateAllBattery(List<BatteryInfo> vList)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_batteryInfoTable.Update(connection, vList);
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Battery cycles and alarm events for these batteries are deleted before the battery rows,
        /// in one transaction. The clip monitor is updated after the commit.
        /// </summary>
        public void DeleteBattery(List<BatteryInfo> vList)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_batCycleTable.Delete(connection, vList);
                        m_alarm2EventTable.Delete(connection, vList);
                        m_batteryInfoTable.Delete(connection, vList);
                        transaction.Commit();
                    }
                }
                m_clipMonitor.DeleteBattery(vList);
            }
        }
        #endregion
        /// <summary>
        /// Opens its own connection and reads the highest battery ID without taking _accessKey.
        /// </summary>
        public Int32 QueryLastBatteryID()
        {
            using (SQLiteConnection connection = m_sqliteDB.GetConnection())
            {
                connection.Open();
                return m_batteryInfoTable.QueryLastID(connection);
            }
        }
        #region SMTP alarm mail
        /// <summary>
        /// The SMTP calls below reach the table under the lock. Only the update opens a connection
        /// and transaction here.
        /// </summary>
        public List<Alarm2SmtpInfoItem> QueryAllSmtpInfo()
        {
            lock (_accessKey)
            {
                return m_alarm2SmtpTable.QueryAll();
            }
        }

        /// <summary>
        /// Looks up one SMTP record by the same key that DeleteSMTPInfo takes.
        /// </summary>
        public Alarm2SmtpInfoItem QuerySMTPUser(string userkey) //find smtp userdata based on user id 
        {
            lock (_accessKey)
            {
                return m_alarm2SmtpTable.Query(userkey);
            }
        }

        public void InsertAlarm2SmtpInfo(Alarm2SmtpInfoItem smtp)
        {
            lock (_accessKey)
            {
                m_alarm2SmtpTable.Insert(smtp);
            }
        }

        /// <summary>
        /// Writes one SMTP record inside its own transaction.
        /// </summary>
        public void UpdateAlarm2SmtpInfo(Alarm2SmtpInfoItem settingupdate)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_alarm2SmtpTable.UpdateSmtp(connection, settingupdate);
                        transaction.Commit();
                    }
                }
            }
        }

        public void DeleteSMTPInfo(string UserKey)
        {
            lock (_accessKey)
            {
                m_alarm2SmtpTable.Delete(UserKey);
            }
        }

        #endregion

        #region BatteryCycle 
        /// <summary>
        /// An empty list still opens a connection and commits an empty transaction. A null list
        /// throws on Count.
        /// </summary>
        public void InsertBatteryCycle(List<BatteryCycle> vList)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        if (vList.Count > 0)
                        {
                            m_batCycleTable.Insert(connection, vList);
                        }
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cycles for one ID. QueryAllBatteryCycle below passes no ID.
        /// </summary>
        public List<BatteryCycle> QueryBatteryCycle(Int32 ID)
        {
            lock (_accessKey)
            {
                return m_batCycleTable.QueryAll(ID);
            }
        }

        public List<BatteryCycle> QueryAllBatteryCycle()
        {
            lock (_accessKey)
            {
                return m_batCycleTable.QueryAll();
            }
        }

        #endregion

        #region  account info
        /// <summary>
        /// Passes true to the table's QueryAll, while QueryAllAccountInfo passes false. Otherwise
        /// the two reads are the same.
        /// </summary>
        public List<AccountInfo> QueryAllAccountPassword()
        {
            lock (_accessKey)
            {
                return m_accountInfoTable.QueryAll(true);
            }
        }

        public List<AccountInfo> QueryAllAccountInfo()
        {
            lock (_accessKey)
            {
                return m_accountInfoTable.QueryAll(false);
            }
        }

        public AccountInfo QueryAccountInfo(string csUserKey)
        {
            lock (_accessKey)
            {
                return m_accountInfoTable.Query(csUserKey);
            }
        }

        public void InsertAccountInfo(AccountInfo account)
        {
            lock (_accessKey)
            {
                m_accountInfoTable.Insert(account);
            }
        }

        /// <summary>
        /// Applies the permission update for all given accounts in one transaction.
        /// </summary>
        public void UpdateAccountPermission(List<AccountInfo> vAccount)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_accountInfoTable.UpdatePermission(connection, vAccount);
                        transaction.Commit();
                    }
                }
            }
        }

        public void DeleteAccount(AccountInfo account)
        {
            lock (_accessKey)
            {
                m_accountInfoTable.Delete(account);
            }
        }

        /// <summary>
        /// The password, login and session updates below each write one account through the table's
        /// own call under the lock.
        /// </summary>
        public void UpdateAccountPassword(AccountInfo account)
        {
            lock (_accessKey)
            {
                m_accountInfoTable.UpdatePassword(account);
            }
        }

        public void UpdateLoginInfo(AccountInfo account)
        {
            lock (_accessKey)
            {
                m_accountInfoTable.UpdateLogin(account);
            }
        }

        public void UpdateSessionExpired(AccountInfo account)
        {
            lock (_accessKey)
            {
                m_accountInfoTable.UpdateSessionExpired(account);
            }
        }
        #endregion

        #region account history 

        public void InsertAccountHistory(AccountHistory account)
        {
            lock (_accessKey)
            {
                m_accHistoryTable.Insert(account);
            }
        }

        /// <summary>
        /// Passes c_nClearAccHistory, which is 150, to the table's QueryAll.
        /// </summary>
        public List<AccountHistory> QueryAllHistory()
        {
            lock (_accessKey)
            {
                return m_accHistoryTable.QueryAll(c_nClearAccHistory);
            }
        }
        #endregion

        #region account registry
        /// <summary>
        /// The upload-key read and write use the account table, not a separate registry table.
        /// </summary>
        public string QueryAccountRegUploadKey(string csUserKey)
        {
            lock (_accessKey)
            {
                return m_accountInfoTable.QueryUploadKey(csUserKey);
            }
        }

        public void UpdateAccountRegUploadKey(AccountInfo account)
        {
            lock (_accessKey)
            {
                m_accountInfoTable.UpdateUploadKey(account);
            }
        }
        #endregion

        #region computer relation

        /// <summary>
        /// The relation calls below pass straight to the relation table under the lock.
        /// </summary>
        public List<ComputerRelation> QueryAllComputerRelation()
        {
            lock (_accessKey)
            {
                return m_relationTable.QueryAll();
            }
        }

        public ComputerRelation QueryComputerRelation(Int32 ID)
        {
            lock (_accessKey)
            {
                return m_relationTable.Query(ID);
            }
        }

        public void InsertComputerRelation(ComputerRelation relation)
        {
            lock (_accessKey)
            {
                m_relationTable.Insert(relation);
            }
        }
        #endregion

        /// <summary>
        /// Empties the clip monitor store, then runs VACUUM on the main file outside any
        /// transaction.
        /// </summary>
        public void ClearMonitorTable()
        {
            lock (_accessKey)
            {
                m_clipMonitor.ResetMonitorDB();
                SQLiteCommand cmd = m_sqliteDB.GetCommand("vacuum;");
                m_sqliteDB.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Drops and recreates the computer, battery and battery-cycle tables in one transaction.
        /// The clip monitor is then reset and VACUUM runs after the commit, since SQLite cannot run
        /// VACUUM inside a transaction.
        /// </summary>
        public void ClearDeviceTable()
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        // Each Drop is followed by its Create, so a failure part way is rolled
                        // back and leaves the old tables intact.
                        m_computerInfoTable.Drop(connection);
                        m_computerInfoTable.Create(connection);
                        m_batteryInfoTable.Drop(connection);
                        m_batteryInfoTable.Create(connection);
                        m_batCycleTable.Drop(connection);
                        m_batCycleTable.Create(connection);
                        transaction.Commit();
                    }
                }
                m_clipMonitor.ResetMonitorDB();
                SQLiteCommand cmd = m_sqliteDB.GetCommand("vacuum;");
                m_sqliteDB.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Both account tables are dropped before either is recreated, in one transaction. VACUUM
        /// then runs after the commit.
        /// </summary>
        public void ClearAccountTable()
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_accountInfoTable.Drop(connection);
                        m_accHistoryTable.Drop(connection);
                        m_accountInfoTable.Create(connection);
                        m_accHistoryTable.Create(connection);
                        transaction.Commit();
                    }
                }
                SQLiteCommand cmd = m_sqliteDB.GetCommand("vacuum;");
                m_sqliteDB.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Runs the task on a fresh connection inside one transaction and commits only if Run
        /// returns without throwing. bLock chooses whether the work runs under _accessKey.
        /// </summary>
        public void RunTask(DBTask task, bool bLock)
        {
            if (bLock)
            {
                lock (_accessKey)
                {
                    using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                    {
                        connection.Open();
                        using (SQLiteTransaction transaction = connection.BeginTransaction())
                        {
                            task.Run(connection);
                            transaction.Commit();
                        }
                    }
                }
            }
            else
            {
                // Same work as the locked branch, but other callers of this class can run at the
                // same time.
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        task.Run(connection);
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Applies the schema change for one version number on the caller's connection. It takes no
        /// lock itself and sets DBStatus to Upgrading without setting it back. A version outside 1
        /// to 9 changes nothing but is still logged.
        /// </summary>
        public void UpgradeDB(SQLiteConnection connection, Int32 version)
        {
            DataManager.Instance.DBStatus = ServerDBStatus.Upgrading;
            //如果下一个表会在clear scope下进行创建，那么这个表的clear scope变动不需要处理
            switch (version)
            {
                case 1:
                    // The account table is dropped and recreated, so its rows are not kept by this
                    // step.
                    m_accountInfoTable.Drop(connection);
                    m_accountInfoTable.Create(connection);
                    break;
                case 2:
                    m_computerInfoTable.Upgrade(connection, version);
                    break;
                case 3:
                    // The value is seeded only when it is still 0, with 1 for the client scope and
                    // 14 otherwise. It is passed to ImportOldDB below and reset to 0 afterwards.
                    if (Config.Instance.Data.DBUpgrade == 0)
                    {
                        if (m_dbScope == FunctionScope.ClientAP)
                        {
                            Config.Instance.Data.DBUpgrade = 1;
                        }
                        else
                        {
                            Config.Instance.Data.DBUpgrade = 14;
                        }
                    }
                    m_batCycleTable.Upgrade(connection, version);
                    //init property table
                    m_propertyTable.Create(connection);
                    // The counters are taken from the highest stored IDs, so new rows continue
                    // after existing ones.
                    m_propertyTable.Property.LastComputerID = m_computerInfoTable.QueryLastID(connection);
                    m_propertyTable.Property.LastBatteryID = m_batteryInfoTable.QueryLastID(connection);
                    m_propertyTable.Update(connection);

                    // The clip store is reset before the devices are registered in it and the old
                    // monitor data is imported.
                    m_clipMonitor.ResetMonitorDB();
                    List<ComputerInfo> vComputer = m_computerInfoTable.QueryAll();
                    List<BatteryInfo> vBattery = m_batteryInfoTable.QueryAll();
                    m_clipMonitor.InserNewDevice(vComputer, vBattery);
                    m_clipMonitor.ImportOldDB(connection, Config.Instance.Data.DBUpgrade, vComputer, vBattery);
                    // Makes InitialDB run VACUUM once the version check returns.
                    m_bCleanDataAfterUpgrade = true;
                    // The config is saved only after the import. If the import throws, the seeded
                    // value stays in memory unsaved.
                    Config.Instance.Data.DBUpgrade = 0;
                    Config.Instance.Save();
                    break;
                case 4:
                    m_propertyTable.Upgrade(connection, version);
                    m_computerInfoTable.Upgrade(connection, version);
                    // Version 4 adds the command, alarm, license and SMTP tables with Create on
                    // the caller's connection.
                    m_commandTaskTable.Create(connection);
                    m_commandItemTable.Create(connection);
                    m_clientCommandTable.Create(connection);

                    m_alarm2EventTable.Create(connection);
                    m_alarm2MonitorTable.Create(connection);
                    m_alarm2CompareTable.Create(connection);
                    //add permisson in 3.0.0 account table, dont upgrade 

                    m_signLicenseTable.Create(connection);
                    m_activateTable.Create(connection);
                    m_alarm2SmtpTable.Create(connection);
                    break;
                case 5:
                    m_computerInfoTable.Upgrade(connection, version);
                    m_commandTaskTable.Upgrade(connection, version);
                    m_relationTable.Create(connection);
                    // GenerateTable also appends this group table to m_vAllTable and binds it to
                    // m_sqliteDB. Its rows are then copied into the new relation table on the
                    // caller's connection.
                    ComputerGroupTable groupTable = (ComputerGroupTable)GenerateTable(DataTableSource.ComputerGroup);
                    List<ComputerGroup> vOldGroup = groupTable.QueryAll();
                    m_relationTable.Insert(connection, vOldGroup);
                    break;
                case 6:
                    // Only the clip monitor is upgraded for version 6. The connection is not
                    // passed to it.
                    m_clipMonitor.Upgrade(version);
                    break;
                case 7:
                    m_alarm2CompareTable.Upgrade(connection, version);
                    m_alarm2MonitorTable.Upgrade(connection, version); 
                    break;
                case 8: 
                    m_accountInfoTable.Upgrade(connection, version);
                    break;
                case 9:
                    m_propertyTable.Upgrade(connection, version); 
                    // Version 9 upgrades the property table and adds the statistic and warning
                    // tables.
                    m_statisticTable.Create(connection);  //3.4
                    m_warningTable.Create(connection);
                    break;
            }
            RuntimeLog.Instance.Log(LogStatus.Success, "Upgrade database to version: " + version.ToString());
        }
        #region remote command
        /// <summary>
        /// The task row, its Pack items and the per-client items are written together.
        /// LastCommandID is taken from CommandManager and saved in the same transaction, so the
        /// counter and rows commit together.
        /// </summary>
        public void InserRemoteCommand(Remote.CommandTask task, List<Remote.ClientCommandItem> vClientItem)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_commandTaskTable.Insert(connection, task);
                        m_commandItemTable.Insert(connection, task.Pack);
                        m_clientCommandTable.Insert(connection, vClientItem);

                        //update property
                        m_propertyTable.Property.LastCommandID = Remote.CommandManager.Instance.GetLastCmdId();
                        m_propertyTable.Update(connection);

                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Either list may be empty, and that update is then skipped. Both updates share one
        /// transaction.
        /// </summary>
        public void UpdateCommandTask(List<Remote.CommandTask> vList, List<Remote.ClientCommandItem> vClientItem)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        if (vList.Count > 0)
                        {
                            m_commandTaskTable.Update(connection, vList);
                        }
                        if (vClientItem.Count > 0)
                        {
                            m_clientCommandTable.Update(connection, vClientItem);
                        }
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Reads without taking _accessKey. Each task gets the items whose CommandID matches it,
        /// appended to its existing Pack. The client command list is read whether or not any tasks
        /// exist.
        /// </summary>
        public void LoadCommands(out List<Remote.CommandTask> vCommands, out List<Remote.ClientCommandItem> vClientCommands)
        {
            vCommands = m_commandTaskTable.QueryAll();
            if (vCommands.Count > 0)
            {
                Dictionary<Int32, Remote.CommandTask> dicTask = new Dictionary<int, Remote.CommandTask>();
                List<Remote.CommandItem> vItem = m_commandItemTable.QueryAll();
                foreach (var item in vCommands)
                {
                    // If two tasks share a CommandID, only the first one listed receives items.
                    if (!dicTask.ContainsKey(item.CommandID))
                    {
                        dicTask.Add(item.CommandID, item);
                    }
                }
                foreach (var item in vItem)
                {
                    // Items with no matching task are dropped. With tasks 5 and 7 and items for 5,
                    // 7 and 9, task 5 and task 7 get one item each and the item for 9 is ignored.
                    if (dicTask.ContainsKey(item.CommandID))
                    {
                        dicTask[item.CommandID].Pack.Add(item);
                    }
                }
                dicTask.Clear();
                dicTask = null;
            }
            vClientCommands = m_clientCommandTable.QueryAll();
        }

        /// <summary>
        /// The same ID list is deleted from the task, item and client command tables. An empty list
        /// commits an empty transaction.
        /// </summary>
        public void DeleteCommandTask(List<Int32> vList)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        if (vList.Count > 0)
                        {
                            m_commandTaskTable.Delete(connection, vList);
                            m_commandItemTable.Delete(connection, vList);
                            m_clientCommandTable.Delete(connection, vList);
                        }
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Wipes all three command tables by drop and recreate. It stores the given server ID as
        /// the property GUID in the same transaction.
        /// </summary>
        public void ResetClientCommand(String csServerID)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_commandTaskTable.Drop(connection);
                        m_commandTaskTable.Create(connection);
                        m_commandItemTable.Drop(connection);
                        m_commandItemTable.Create(connection);
                        m_clientCommandTable.Drop(connection);
                        m_clientCommandTable.Create(connection);

                        // The in-memory GUID is set before UpdateGUID writes it.
                        m_propertyTable.Property.GUID = csServerID;
                        m_propertyTable.UpdateGUID(connection);
                        transaction.Commit();
                    }
                }
            }
        }
        #endregion

        #region Alarm2
        /// <summary>
        /// Reads without taking _accessKey. It hands each compare rule to the monitor with the same
        /// MonitorID through LoadRule. With duplicate MonitorIDs, only the first monitor receives
        /// rules, and rules without a matching monitor are dropped.
        /// </summary>
        public List<Remote.Alarm2Monitor> QueryAllAlarmMonitor()
        {
            List<Remote.Alarm2Monitor> vMonitor = m_alarm2MonitorTable.QueryAll();
            if (vMonitor.Count > 0)
            {
                Dictionary<Int32, Remote.Alarm2Monitor> dic = new Dictionary<int, Remote.Alarm2Monitor>();
                List<Remote.Alarm2Compare> vCompare = m_alarm2CompareTable.QueryAll();
                foreach (var item in vMonitor)
                {
                    if (!dic.ContainsKey(item.MonitorID))
                    {
                        dic.Add(item.MonitorID, item);
                    }
                }
                foreach (var item in vCompare)
                {
                    if (dic.ContainsKey(item.MonitorID))
                    {
                        dic[item.MonitorID].LoadRule(item);
                    }
                }
                dic.Clear();
                dic = null;
            }
            return vMonitor;
        }

        /// <summary>
        /// The three event reads below take no lock and go straight to the event table.
        /// </summary>
        public List<Alarm2EventItem> QueryRunningEvent()
        {
            return m_alarm2EventTable.QueryMonitor();
        }

        public List<Alarm2EventItem> QueryNotReportEvent()
        {
            return m_alarm2EventTable.QueryNotReportEvent();
        }
        public List<Alarm2EventItem> QueryHistoryEvent(DateTime time)
        {
            return m_alarm2EventTable.QueryHistory(time);
        }

        /// <summary>
        /// Opens its own connection and reads the highest event ID without taking _accessKey.
        /// </summary>
        public int QueryLastEventID()
        {
            using (SQLiteConnection connection = m_sqliteDB.GetConnection())
            {
                connection.Open();
                return m_alarm2EventTable.QueryLastID(connection);
            }
        }

        /// <summary>
        /// New monitors are inserted before changed ones are updated, in one transaction. An empty
        /// list skips its step.
        /// </summary>
        public void SaveAlarm2Monitor(List<Remote.Alarm2Monitor> vAddList, List<Remote.Alarm2Monitor> vModifyList)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        if (vAddList.Count > 0)
                        {
                            m_alarm2MonitorTable.Insert(connection, vAddList);
                        }
                        if (vModifyList.Count > 0)
                        {
                            m_alarm2MonitorTable.Update(connection, vModifyList);
                        }
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Same add-then-modify order as SaveAlarm2Monitor, applied to compare rules.
        /// </summary>
        public void SaveAlarm2Compare(List<Remote.Alarm2Compare> vAddList, List<Remote.Alarm2Compare> vModifyList)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        if (vAddList.Count > 0)
                        {
                            m_alarm2CompareTable.Insert(connection, vAddList);
                        }
                        if (vModifyList.Count > 0)
                        {
                            m_alarm2CompareTable.Update(connection, vModifyList);
                        }
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Same add-then-modify order, applied to alarm events.
        /// </summary>
        public void SaveAlarm2Event(List<Alarm2EventItem> vAddList, List<Alarm2EventItem> vModifyList)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        if (vAddList.Count > 0)
                        {
                            m_alarm2EventTable.Insert(connection, vAddList);
                        }
                        if (vModifyList.Count > 0)
                        {
                            m_alarm2EventTable.Update(connection, vModifyList);
                        }
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Applies IgnoreEvent to the whole list in one transaction.
        /// </summary>
        public void SaveIgnoreEvent(List<Alarm2EventItem> vList)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_alarm2EventTable.IgnoreEvent(connection, vList);
                        transaction.Commit();
                    }
                }
            }
        }
        /// <summary>
        /// Deletes events older than 30 days from now in UTC, the same cutoff InsertMonitor applies
        /// on each batch.
        /// </summary>
        public void CleanHistoryEvent()
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_alarm2EventTable.Delete(connection, DateTime.UtcNow - new TimeSpan(30, 0, 0, 0));
                        transaction.Commit();
                    }
                }
            }
        }
        #endregion

        #region license
        public List<Dravonix.License.LicenseUnit> QueryAllSignLicense()
        {
            lock (_accessKey)
            {
                return m_signLicenseTable.QueryAll();
            }
        }

        /// <summary>
        /// Inserts a single license unit in its own transaction.
        /// </summary>
        public void InsertLicense(Dravonix.License.LicenseUnit unit)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_signLicenseTable.Insert(connection, unit);
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// The unit is wrapped in a one-item list because the table's Update takes a list.
        /// </summary>
        public void UpdateLicense(Dravonix.License.LicenseUnit unit)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        List<Dravonix.License.LicenseUnit> vList = new List<Dravonix.License.LicenseUnit>();
                        vList.Add(unit);
                        m_signLicenseTable.Update(connection, vList);
                        transaction.Commit();
                    }
                }
            }
        }

        public List<Dravonix.License.LicenseActivate> QueryAllActivateLicense()
        {
            lock (_accessKey)
            {
                return m_activateTable.QueryAll();
            }
        }

        /// <summary>
        /// Returns the table's QueryLast result under the lock.
        /// </summary>
        public Dravonix.License.LicenseActivate QueryLastActivateLicense()
        {
            lock (_accessKey)
            {
                return m_activateTable.QueryLast();
            }
        }

        public void InsertActivateLicense(Dravonix.License.LicenseActivate license)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_activateTable.Insert(connection, license);
                        transaction.Commit();
                    }
                }
            }
        }
        #endregion
        #region Statistic battery 
        /// <summary>
        /// The save type is passed to the table's QueryAll, which decides which rows match.
        /// </summary>
        public List<Export.BatteryStatisticItem> QueryAllStatistic(Export.BatterySaveType type)
        {
            lock (_accessKey)
            {
                return m_statisticTable.QueryAll(type);
            }
        }

        /// <summary>
        /// Insert and update below each run the whole list in one transaction.
        /// </summary>
        public void InsertStatistic(List<Export.BatteryStatisticItem> vList)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_statisticTable.Insert(connection, vList);
                        transaction.Commit();
                    }
                }
            }
        }

        public void UpdateStatistic(List<Export.BatteryStatisticItem> vList)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_statisticTable.Update(connection, vList);
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Logs the count of warnings read, so a null result from the table would throw here.
        /// </summary>
        public List<Export.BatteryWarningItem> QueryAllBatWarning()
        {
            lock (_accessKey)
            {
                List<Export.BatteryWarningItem> vWarningList = m_warningTable.QueryAll();
                RuntimeLog.Instance.Log(LogStatus.Success, "Query all battery warning for export, count: " + vWarningList.Count);
                return vWarningList;
            }
        }

        public List<Export.BatteryWarningItem> QueryLatestBatWarning()
        {
            lock (_accessKey)
            {
                // Until the clip range reports IsReadyBatteryTrack, an empty list is returned
                // without touching the warning table.
                Monitor.DBCopyRange range = m_clipMonitor.GetClipTimeRange();
                if (!range.IsReadyBatteryTrack())
                {
                    return new List<Export.BatteryWarningItem>();
                }
                // The cutoff is the end of the stored clip range minus 30 days, not the current
                // time. So after a gap in collection it still covers the last 30 days of data.
                return m_warningTable.QueryAll(range.End - new TimeSpan(30, 0, 0, 0));
            }
        }
        public List<Export.BatteryWarningItem> QueryBatWarning(int BatteryID)
        {
            lock (_accessKey)
            {
                // Returns the warnings for one battery ID.
                return m_warningTable.QueryAll(BatteryID);
            }
        }

        /// <summary>
        /// The count is logged only after the commit, so a failed insert logs nothing.
        /// </summary>
        public void InsertWarning(List<Export.BatteryWarningItem> vList)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_warningTable.Insert(connection, vList);
                        transaction.Commit();
                    }
                }
                RuntimeLog.Instance.Log(LogStatus.Success, "Insert new battery warning, count: " + vList.Count);
            }
        }

        public void UpdateLearnBatTime(DateTime time)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        // The in-memory property is set before the write, so it already holds the
                        // new time if UpdateLearnBatTime throws.
                        m_propertyTable.Property.LearnBatTime = time;
                        m_propertyTable.UpdateLearnBatTime(connection);
                        transaction.Commit();
                    }
                }
            }
        }

        public void UpdateScanBatTime(DateTime time)
        {
            lock (_accessKey)
            {
                using (SQLiteConnection connection = m_sqliteDB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        // Same order as UpdateLearnBatTime: memory first, then the single-column
                        // write in a transaction.
                        m_propertyTable.Property.ScanBatTime = time;
                        m_propertyTable.UpdateScanBatTime(connection);
                        transaction.Commit();
                    }
                }
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Passed to the account history table's QueryAll by QueryAllHistory.
        /// </summary>
        const Int32 c_nClearAccHistory = 150;
        /// <summary>
        /// UTC time of the last VACUUM or of the last InitialDB, compared against a seven-day
        /// interval in InsertMonitor.
        /// </summary>
        DateTime m_lastDBReorgTime;
        /// <summary>
        /// Set only by the version 3 upgrade step and read by InitialDB. It is not cleared, so
        /// later InitialDB calls on the same instance also vacuum.
        /// </summary>
        Boolean m_bCleanDataAfterUpgrade;
        /// <summary>
        /// Set by InitialDB and read by UpgradeDB's version 3 step.
        /// </summary>
        FunctionScope m_dbScope;

        /// <summary>
        /// Before InitialDB creates the property table, this returns a new default DBProperty.
        /// Afterwards it returns the table's Property under the lock.
        /// </summary>
        public DBProperty Property
        {
            get
            {
                lock (_accessKey)
                {
                    if (m_propertyTable != null)
                    {
                        return m_propertyTable.Property;
                    }
                    return new DBProperty();
                }
            }
        }
        #endregion
    }
}
