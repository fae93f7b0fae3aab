/*
 * Acts as a process-wide singleton that wires together the device cache, database access, the
 * remote, stream and log controls, account control and several singleton managers, and exposes
 * them to callers as one facade. InitialData starts a one-shot timer whose callback opens the
 * database, fills the cache, loads the managers from the cached computers, marks the status Ready
 * and then starts a repeating background timer. Each background tick runs health checks and, once
 * enough time has passed since the last save, writes cached monitor records to the database. Two
 * locks are shared: _accessKey guards instance creation and the small status properties, while
 * _operateKey serializes initialization, background ticks, deletions, configuration changes and a
 * few queries. Most facade methods delegate straight to the cache, the database or a manager
 * without taking _operateKey.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using valderen.Dravonix.DB;
using valderen.Dravonix.Remote;
using valderen.Dravonix.License;
using valderen.Dravonix.Export;
using valderen.Dravonix.Relation;

namespace valderen.Dravonix
{
    internal class DataManager
    {
        /// <summary>
        /// Guards lazy creation of the singleton and also every read and write of the status
        /// properties below, so status reads stay short and never wait behind the long work done
        /// under _operateKey.
        /// </summary>
        private static readonly object _accessKey = new object();
        /// <summary>
        /// Created on first access to Instance and never replaced afterwards.
        /// </summary>
        private static DataManager instance = null;

        /// <summary>
        /// Serializes the long-running work: database initialization, each background tick,
        /// deletions, relation removal, configuration updates and log queries. Because it is held
        /// for a whole tick, these calls wait until a running tick finishes.
        /// </summary>
        private static readonly object _operateKey = new object();
        /// <summary>
        /// In-memory store of computers, batteries and their recent monitor records. It is filled
        /// from the database in LoadDeviceData, and most query methods read from it instead of the
        /// database.
        /// </summary>
        private DataCache m_dataCache;
        /// <summary>
        /// One database access object is shared by this class and handed to every control and
        /// manager built in the constructor.
        /// </summary>
        private DBAccess m_dbAccess;

        private RemoteControl m_remoteControl;
        private AccountControl m_accountControl;
        private StreamControl m_streamControl;
        private StreamLogControl m_logControl;

        private Timer m_bgCheckTimer;               // health check
        private Timer m_initialDBTimer;             // initial database internal
        /// <summary>
        /// UTC time of the last SaveMonitorTick. BackgroundMonitorTick compares it with the tick
        /// start to decide when the next save is due.
        /// </summary>
        private DateTime m_lastSaveTime;

        /// <summary>
        /// Kept from InitialData so the deferred InitialDatabaseTick knows which database to open.
        /// </summary>
        private string m_dbPath = string.Empty;
        /// <summary>
        /// Read and written through BGStatus. Running marks a tick in progress, Finished marks a
        /// tick that is done, and Delete is set by Close to stop further ticks.
        /// </summary>
        private CommandTaskStatus m_bgTaskStatus;
        /// <summary>
        /// Receives newly inserted computers and batteries after the cache has accepted them.
        /// </summary>
        private DelayRegisterDevice m_registerDevice;
        /// <summary>
        /// With the default of 6, the timer period is 6000 ms, and the save check allows 3 seconds
        /// of slack.
        /// </summary>
        private int m_healthMonitorInterval = 6;              // second interval of health monitor tick
        /// <summary>
        /// Stays at its default value until InitialDatabaseTick succeeds. If initialization throws,
        /// it remains unchanged and IsDataReady keeps returning false.
        /// </summary>
        private ServerDBStatus m_dbStatus;
        /// <summary>
        /// Stored and read only through DBTransferProgress under _accessKey.
        /// </summary>
        private int m_dbTransferProgress;
        /// <summary>
        /// Set once in InitialData and never cleared, as the comment there explains.
        /// </summary>
        private bool m_bInitialDBStarted;
        /// <summary>
        /// Filled from CollectUtil after the database is ready, with the database GUID copied in,
        /// and read through ServerProperty.
        /// </summary>
        private ServerProperty m_serverProperty;

        /// <summary>
        /// Created with the Pop3 send method in the constructor. Its settings are loaded only
        /// during InitialDatabaseTick.
        /// </summary>
        private valderen.Dravonix.MailEvent.MailControl m_mailController;
        /// <summary>
        /// Stays null unless UseMQTT was set when the device data was loaded, so every use below
        /// checks for null first.
        /// </summary>
        private valderen.Dravonix.MQTT.MQControl m_mqController;

        /// <summary>
        /// Run on each health tick, but only when SignLicense is enabled.
        /// </summary>
        private CheckLicenseTask m_checkSupportSite = new CheckLicenseTask();
        /// <summary>
        /// Initialized with battery statistics and warnings at startup. After that it is kept in
        /// step with battery inserts and deletes, and it scans batteries on each save while the
        /// license is valid.
        /// </summary>
        private BatteryVoltageTracker m_batteryTracker = new BatteryVoltageTracker();

        /// <summary>
        /// Only creates objects and links them together. Nothing here opens the database, which
        /// happens later in InitialDatabaseTick. RemoteControl and the log control are created
        /// before they are passed to StreamControl and RemoteControl, and the singleton managers
        /// are given the same DBAccess instance that this class uses.
        /// </summary>
        private DataManager()
        {
            m_dataCache = new DataCache();
            m_dbAccess = new DBAccess();
            m_remoteControl = new RemoteControl();
            m_registerDevice = new DelayRegisterDevice(m_dbAccess);

            m_accountControl = new AccountControl(m_dbAccess);
            m_streamControl = new StreamControl(m_dbAccess);
            m_streamControl.SetupRemote(m_remoteControl);
            m_logControl = new StreamLogControl();
            m_remoteControl.SetupLogStream(m_logControl);

            CommandManager.Instance.Initial(m_streamControl, m_dbAccess);
            Alarm2Manager.Instance.Initial(m_dbAccess);
            LicenseManager.Instance.Initial(m_dbAccess);
            LicenseProtector.Instance.Initial(m_dbAccess);

            m_mailController = new valderen.Dravonix.MailEvent.MailControl(m_dbAccess, SendMethodType.Pop3);
            RelationManager.Instance.Initial(m_dbAccess);
        }

        /// <summary>
        /// Builds the instance on first access under _accessKey, so concurrent first callers still
        /// share a single instance.
        /// </summary>
        public static DataManager Instance
        {
            get
            {
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new DataManager();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Applies the saved UI language, or saves the current region culture as the preference
        /// when none is stored, and then schedules database loading unless it is already Ready or
        /// already started. It returns at once, so callers must check IsDataReady or DBStatus to
        /// learn when loading has finished.
        /// </summary>
        public void InitialData(string DBPath)
        {
            lock (_operateKey)
            {
                if (!String.IsNullOrEmpty(Config.Instance.Data.UILangPrefer))
                {
                    LanguagePack.LangManager.Instance.ChangeUI(Config.Instance.Data.UILangPrefer);
                }
                else
                {
                    Config.Instance.Data.UILangPrefer = LanguagePack.LangManager.Instance.Region.Culture;
                    Config.Instance.Save();
                }

                if (DBStatus == ServerDBStatus.Ready)
                {
                    return;
                }

                // m_bInitialDBStarted keeps repeated calls from starting a second load while the
                // first is still pending. It is never reset, so a load that fails and leaves the
                // status Default is not started again by this method.
                if (DBStatus == ServerDBStatus.Default && !m_bInitialDBStarted)
                {
                    m_dbPath = DBPath;
                    m_bInitialDBStarted = true;
                    // The due time is 500 ms and the period is Infinite, so the callback runs only
                    // once. The timer is kept in a field so that InitialDatabaseTick can dispose
                    // it.
                    m_initialDBTimer = new Timer(new TimerCallback(InitialDatabaseTick),
                            null, 500, System.Threading.Timeout.Infinite);				// start at once
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread under _operateKey. The order matters: the database is
        /// opened first, then LoadDeviceData fills the cache, and LoadControlData reads computers
        /// from that cache. Only after all of that is the status set to Ready and the background
        /// timer started. If any step throws, the error is logged, the status stays as it was and
        /// no background timer is created.
        /// </summary>
        private void InitialDatabaseTick(object state)
        {
            lock (_operateKey)
            {
                DateTime nStart = DateTime.UtcNow;
                try
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, "Start initial database.");
                    // Subscribed before the database work starts, so later unhandled exceptions
                    // anywhere in the AppDomain are also written to the runtime log.
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);

                    if (m_initialDBTimer != null)
                    {
                        // The one-shot timer has already fired, so it is released here inside its
                        // own callback.
                        m_initialDBTimer.Dispose();
                        m_initialDBTimer = null;
                    }

                    LanguagePack.LangManager.Instance.ReconnectWithThread();
                    m_dbAccess.InitialDB(m_dbPath, FunctionScope.ServerAP, true);
                    LoadDeviceData();
                    LoadControlData();
                    m_mailController.LoadSettings();

                    DBStatus = ServerDBStatus.Ready;
                    ServerProperty = CollectUtil.GetAPPProperty();
                    ServerProperty.GUID = m_dbAccess.Property.GUID;

                    m_lastSaveTime = DateTime.UtcNow;
                    // The first tick comes after one full interval and then every interval (6000
                    // ms with the default), so health checks start only after the data is Ready.
                    m_bgCheckTimer = new Timer(new TimerCallback(BackgroundMonitorTick),
                            null, m_healthMonitorInterval * 1000, m_healthMonitorInterval * 1000);		// start after
                    RuntimeLog.Instance.Log(LogStatus.Success, String.Format("Finish start DataManager, time: {0}, Build version: {1}, DB GUID: {2}, DB CreateTime: {3}.",
                        (DateTime.UtcNow - nStart).ToString(), ServerProperty.GetVersion(), ServerProperty.GUID, m_dbAccess.Property.CreateTime.ToLocalTime().ToString()));
                }
                catch(Exception e)
                {
                    RuntimeLog.Instance.Exception("Initial database error,", e);
                }
            }
        }

        /// <summary>
        /// Logs only the exception type and the first line of its message as a critical runtime
        /// entry. It writes the full ToString output to Trace and then flushes the runtime log,
        /// because the process may be about to end. Exception objects that are not Exception are
        /// ignored.
        /// </summary>
        void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                string csErrorType = string.Empty;
                csErrorType = ex.GetType().ToString();

                string csError = string.Empty;
                using (System.IO.StringReader reader = new System.IO.StringReader(ex.Message))
                {
                    csError = reader.ReadLine();
                }
                RuntimeLog.Instance.Log(LogStatus.Critical,
                    string.Format("Unhandle error, type: {0}, message: {1}", csErrorType, csError));

                Trace.TraceError("Unhandle error, type: {0},\r\n exception: {1}", csErrorType, ex.ToString());
                RuntimeLog.Instance.SaveLog();
            }
        }

        /// <summary>
        /// Timer callback for the health and save cycle. The quick status check is made before
        /// taking _operateKey, so a tick that fires while another is still Running, or after Close
        /// set Delete, returns at once instead of queuing on the lock.
        /// </summary>
        private void BackgroundMonitorTick(object state)
        {
            if (BGStatus == CommandTaskStatus.Running
               || BGStatus == CommandTaskStatus.Delete)
            {
                return;
            }

            lock (_operateKey)
            {
                DateTime nStart = DateTime.UtcNow;
                BGStatus = CommandTaskStatus.Running;
                LanguagePack.LangManager.Instance.ReconnectWithThread();

                HealthMonitorTick();
                // A save runs when the elapsed whole seconds exceed SaveInterval minus half a
                // tick. With SaveInterval 60 and a 6 s tick, the threshold is 57: a tick at 54 s
                // skips the save and a tick at 60 s saves. The half-tick slack stops timer jitter
                // from pushing a save back by a whole extra tick. Math.Abs also counts a negative
                // difference as elapsed time.
                if ((int)Math.Abs((nStart - m_lastSaveTime).TotalSeconds) > Config.Instance.Data.SaveInterval - m_healthMonitorInterval * 0.5 )
                {
                    SaveMonitorTick();
                    // The tick start time is stored instead of the save end time, so the time
                    // spent saving does not delay the next save.
                    m_lastSaveTime = nStart;
                }
                BGStatus = CommandTaskStatus.Finished;

                // Only a warning threshold: a slow tick is logged but not stopped. The limit is 60
                // s normally and 15 s in advance mode.
                double nMaxSeconds = 60;            // one minute
                if (Config.Instance.Data.ShowAdvanceMode)
                {
                    nMaxSeconds = 15;
                }

                TimeSpan finishSpan = DateTime.UtcNow - nStart;
                if (finishSpan.TotalSeconds > nMaxSeconds)
                {
                    RuntimeLog.Instance.Log(LogStatus.Warning, "Background save database wait too long: " + finishSpan.ToString());
                }
            }
        }

        /// <summary>
        /// Runs inside InitialDatabaseTick while _operateKey is held. The MQTT controller is only
        /// created here, so turning on UseMQTT later does not create it until restart.
        /// </summary>
        private void LoadDeviceData()
        {
            // Both lists are first given their latest monitor records from the database. The same
            // lists are then passed to the cache, the battery tracker and, when enabled, the MQTT
            // controller, so all of them start from the same objects.
            List<ComputerInfo> computerList = m_dbAccess.QueryAllComputerInfo();
            List<BatteryInfo> batteryList = m_dbAccess.QueryAllBatteryInfo();

            m_dbAccess.LoadLatestMonitor(computerList, batteryList);
            m_dataCache.InitialCache(computerList, batteryList, m_dbAccess.Property);
            m_batteryTracker.Initial(m_dbAccess.Property, batteryList,
                m_dbAccess.QueryAllStatistic(BatterySaveType.Monitor),
                m_dbAccess.QueryLatestBatWarning());

            if (Config.Instance.Data.UseMQTT)
            {
                m_mqController = new valderen.Dravonix.MQTT.MQControl();
                m_mqController.InitialCache(computerList, batteryList);
                m_mqController.Initial(Config.Instance.Data.ServerURL, Config.Instance.Data.MQTTPort);
                RuntimeLog.Instance.Log(LogStatus.Success, String.Format("Connect to mqtt broker, url: {0}, port: {1}.", 
                    Config.Instance.Data.ServerURL, Config.Instance.Data.MQTTPort));
            }
        }

        /// <summary>
        /// Reads the computers back from the cache that LoadDeviceData just filled, then loads each
        /// manager from them. LicenseProtector loads its data before activation is checked.
        /// RemoteControl receives the monitors that need syncing only after Alarm2Manager has
        /// loaded its data.
        /// </summary>
        private void LoadControlData()
        {
            List<ComputerInfo> computerList = m_dataCache.GetAllComputer(false);
            m_remoteControl.CheckRemote(computerList);
            m_accountControl.InitialAccount();
            CommandManager.Instance.LoadData(computerList, m_dbAccess.Property);
            Alarm2Manager.Instance.LoadData(computerList);
            LicenseProtector.Instance.LoadData();
            LicenseProtector.Instance.CheckActivation(computerList);
            RelationManager.Instance.LoadData(computerList);

            m_remoteControl.LoadSyncRelation(Alarm2Manager.Instance.CollectMonitorNeedSync());
            if (Config.Instance.Data.SignLicense)
            {
                LicenseManager.Instance.LoadData();
            }
        }

        public DBProperty QueryLastCacheID()
        {
            return m_dataCache.GetLastID();
        }

        /// <summary>
        /// True only once InitialDatabaseTick has completed. It stays false while loading is
        /// pending or after a failed load.
        /// </summary>
        public bool IsDataReady
        {
            get 
            {
                if (DBStatus == ServerDBStatus.Ready)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Set to Ready by InitialDatabaseTick. Reads and writes take _accessKey, so they never
        /// wait on a running tick.
        /// </summary>
        public ServerDBStatus DBStatus
        {
            get
            {
                lock (_accessKey)
                {
                    return m_dbStatus;
                }
            }
            set
            {
                lock (_accessKey)
                {
                    m_dbStatus = value;
                }
            }
        }

        public ServerProperty ServerProperty
        {
            get
            {
                lock (_accessKey)
                {
                    return m_serverProperty;
                }
            }
            set
            {
                lock (_accessKey)
                {
                    m_serverProperty = value;
                }
            }
        }

        /// <summary>
        /// Only stores and returns a value under _accessKey. Other code sets and reads it.
        /// </summary>
        public int DBTransferProgress
        {
            get
            {
                lock (_accessKey)
                {
                    return m_dbTransferProgress;
                }
            }
            set
            {
                lock (_accessKey)
                {
                    m_dbTransferProgress = value;
                }
            }
        }

        /// <summary>
        /// Written at the start and end of each background tick and by Close. It is read without
        /// _operateKey so that overlapping ticks can exit early.
        /// </summary>
        private CommandTaskStatus BGStatus
        {
            get
            {
                lock (_accessKey)
                {
                    return m_bgTaskStatus;
                }
            }
            set
            {
                lock (_accessKey)
                {
                    m_bgTaskStatus = value;
                }
            }
        }

        /// <summary>
        /// Gets the related devices from Alarm2Manager, gives them to the cache health check, and
        /// passes the resulting pack to Alarm2Manager's schedule check, together with the command
        /// schedule check. Any exception is logged and swallowed, so the calling tick still
        /// finishes and resets BGStatus.
        /// </summary>
        private void HealthMonitorTick()
        {
            try
            {
                Alarm2EventRelateDevice activeDevice = Alarm2Manager.Instance.GetReleateDevice();
                valderen.Dravonix.Remote.Alarm2DevicePack checkPack = m_dataCache.CheckHealth(activeDevice);
                CommandManager.Instance.ScheduleCheck();
                Alarm2Manager.Instance.ScheduleCheck(checkPack);

                if (Config.Instance.Data.UseMQTT && m_mqController != null)
                {
                    // A dead MQTT session is closed and started again with the current URL and
                    // port. On that tick the MQTT event comparison is skipped, and it runs again
                    // on the next tick that finds the session alive.
                    if (!m_mqController.CheckSessionAlive())
                    {
                        m_mqController.Close();
                        m_mqController.Initial(Config.Instance.Data.ServerURL, Config.Instance.Data.MQTTPort);
                        RuntimeLog.Instance.Log(LogStatus.Warning, "Connect MQTT broker again.");
                    }
                    else
                    {
                        this.m_dataCache.CheckMQEvent(Alarm2Manager.Instance.GetTrackingEvent(), m_mqController.GetAllDevice());
                    }
                }

                if (Config.Instance.Data.SignLicense)
                {
                    m_checkSupportSite.Check();
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Health monitor error,", e);
            }
        }

        public HealthMonitor GetLastHealth()
        {
            return m_dataCache.GetLastHealth();
        }

        public List<HealthMonitor> GetHealthHistory()
        {
            return m_dataCache.GetCacheHealth();
        }

        /// <summary>
        /// Takes _operateKey, so it waits for a running background tick. It returns at most 2000
        /// log entries.
        /// </summary>
        public List<RuntimeLogItem> GetServerLog()
        {
            lock (_operateKey)
            {
                return RuntimeLog.Instance.GetAllLog(2000);
            }
        }

        public List<BatteryStatisticItem> GetBatteryStatistic()
        {
            return m_batteryTracker.GetStatisticItem();
        }

        public List<BatteryWarningItem> GetBatteryWarning()
        {
            return m_dbAccess.QueryAllBatWarning();
        }

        public BatteryTrackProgress GetBatteryTrackProgress()
        {
            return m_batteryTracker.Progress;
        }

        /// <summary>
        /// Both lookups run under one hold of _operateKey, so they are not interleaved with a
        /// deletion or a tick. Unknown serial numbers are left out of the battery result.
        /// </summary>
        public void QueryDeviceInfo(string ComputerSN, out ComputerInfo info, List<string> vBatterySN, out List<BatteryInfo> vBatteryResult)
        {
            lock (_operateKey)
            {
                info = GetComputerInfo(ComputerSN);
                vBatteryResult = GetBatteryInfo(vBatterySN);
            }
        }

        /// <summary>
        /// A cached computer whose ComputerID is not positive is replaced by a new empty
        /// ComputerInfo, so callers test validity on the returned object rather than checking for
        /// null.
        /// </summary>
        public ComputerInfo GetComputerInfo(string computerSN)
        {
            ComputerInfo info = m_dataCache.GetOneComputer(computerSN);
            if (info.ComputerID > 0)
            {
                return info;
            }
            else
            {
                return new ComputerInfo();
            }
        }

        /// <summary>
        /// Unlike the serial-number overload, this returns whatever the cache gives, without the ID
        /// check.
        /// </summary>
        public ComputerInfo GetComputerInfo(int id)
        {
            return m_dataCache.GetOneComputer(id);
        }
        
        /// <summary>
        /// Returns 0 for an empty serial number without touching the cache. Otherwise it resets
        /// first-use and report times to now, clears activation and zeroes the group, location and
        /// region IDs before adding the computer to the cache. Only a positive returned ID leads to
        /// the computer being registered with the remote control, the three managers and the
        /// delayed register.
        /// </summary>
        public int InsertComputerInfo(ComputerInfo computer)
        {
            if (String.IsNullOrEmpty(computer.ComputerSN))
            {
                return 0;
            }

            computer.FirstUseDate = DateTime.UtcNow;
            computer.LastReportTime = computer.FirstUseDate;
            computer.Activation = ComputerActivatePrefer.Default;
            computer.GroupID = 0;
            computer.LocationID = 0;
            computer.RegionID = 0;
            int nID = m_dataCache.AddNewComputer(computer);

            if (nID > 0)
            {
                m_remoteControl.CheckRemote(computer);
                CommandManager.Instance.LoadClient(computer);
                Alarm2Manager.Instance.LoadClient(computer);
                RelationManager.Instance.LoadClient(computer);
                m_registerDevice.AddNewComputer(computer);
            }

            return nID;
        }

        public List<ComputerInfo> GetAllComputerInfo()
        {
            return m_dataCache.GetAllComputer(true);
        }

        /// <summary>
        /// The list returned by the cache, not the caller's list, is passed to both managers, the
        /// database and the remote control, so whatever the cache changes or filters out applies to
        /// all of them.
        /// </summary>
        public void UpdateAllComputer(List<ComputerInfo> vList)
        {
            List<ComputerInfo> vNewList = m_dataCache.UpdateAllComputer(vList);
            Alarm2Manager.Instance.UpdateRelationConnect(vNewList);
            RelationManager.Instance.UpdateClient(vNewList);
            m_dbAccess.UpdateAllComputer(vNewList);

            m_remoteControl.ConnectNewRelation(vNewList);
        }

        /// <summary>
        /// Runs under _operateKey so a background save cannot write records for computers that are
        /// being removed. Alarm2Manager returns the IDs of the events it dropped, and these go to
        /// the database delete with the computers, so the related events are removed there as well.
        /// </summary>
        public void DeleteComputer(List<ComputerInfo> vList)
        {
            lock (_operateKey)
            {
                if (m_mqController != null)
                {
                    m_mqController.DeleteComputer(vList);
                }
                m_dataCache.RemoveComputer(vList);
                CommandManager.Instance.DeleteClient(vList);
                List<int> vEventID = Alarm2Manager.Instance.DeleteClient(vList);
                RelationManager.Instance.DeleteClient(vList);
                m_dbAccess.DeleteComputer(vList, vEventID);
            }
        }

        public DeviceHWInfo GetDeviceInfo(int computerId, List<int> batteryId)
        {
            return m_dataCache.GetDeviceInfo(computerId, batteryId);
        }

        /// <summary>
        /// When a report has zero total consumption but nonzero total current, consumption is
        /// rebuilt from the batteries as the sum of Current × Voltage × 0.001, rounded to 2
        /// decimals. For example, batteries at 1500 and 2000 current, both at voltage 12, give 18 +
        /// 24 = 42. A nonzero reported consumption is kept unchanged.
        /// </summary>
        public RemotePack CacheMonitorRecord(ComputerMonitor monitor, List<BatteryMonitor> vBatMonitor)
        {
            if (monitor.SumConsumption == 0
                && monitor.SumCurrent != 0)
            {
                float fConsumption = 0;
                foreach (BatteryMonitor bat in vBatMonitor)
                {
                    fConsumption += bat.Current * bat.Voltage * 0.001f;
                }
                monitor.SumConsumption = (float)Math.Round(fConsumption, 2);
            }

            // assign same log time
            monitor.LogTime = DateTime.UtcNow;
            foreach (BatteryMonitor batMonitor in vBatMonitor)
            {
                batMonitor.LogTime = monitor.LogTime;
            }

            DateTime lastUpdateTime = m_dataCache.UpdateMonitor(monitor, vBatMonitor);
            // A default (zero-tick) time from the cache means the report was not accepted for a
            // known device. The client then gets a pack holding only a RegisterDevice command and
            // none of the normal commands.
            if (lastUpdateTime.Ticks == 0)
            {
                RemotePack reset = new RemotePack();
                reset.ComputerID = monitor.ComputerID;
                RemoteCommand command = new RemoteCommand();
                command.Command = RemoteCommandType.RegisterDevice;
                reset.StartTime = DateTime.UtcNow;
                reset.Content.Add(command);

                return reset;
            }

            RemotePack pack = null;
            // MQTT clients and other clients get their pending commands from different
            // CommandManager queries. In both cases the pack is then stamped with the last
            // info-update time and the config time.
            if (m_dataCache.GetOneComputer(monitor.ComputerID).GetClientType() == ProtocolType.MQTT)
            {
                pack = CommandManager.Instance.CheckMQDeviceCommand(monitor.ComputerID);
            }
            else
            {
                pack = CommandManager.Instance.CheckCommand(monitor.ComputerID);
            }
            
            pack.LastInfoUpdateTime = lastUpdateTime;
            pack.LastConfigTime = Config.Instance.ConfigTime;

            return pack;
        }

        // monitor is JSON string
        public string CacheMonitorRecordLite(string ComputerMonitor, string BatteryMonitors)
        {
            string json = string.Empty;
            try
            {
                var monitor = CollectUtil.ParseComputerMonitor(ComputerMonitor);
                List<BatteryMonitor> vBatMonitor = CollectUtil.ParseBatteryMonitor(BatteryMonitors);
                json = CollectUtil.ConvertRemotePack(CacheMonitorRecord(monitor, vBatMonitor));
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Cache monitor in JSON format error,", e);
            }

            return json;
        }

        public List<ComputerMonitor> GetRecentMonitor(int computerID)
        {
            return m_dataCache.GetCacheMonitor(computerID);
        }

        public ComputerMonitor GetLastMonitorRecord(int computerID)
        {
            return m_dataCache.GetLastMonitor(computerID);
        }

        /// <summary>
        /// The window is the two hours before the computer's last cached monitor time, not before
        /// now, so an offline device still shows its last active period. It is read at minute level
        /// with at most 300 rows.
        /// </summary>
        public List<ComputerMonitor> GetMonitorHistory(int computerID)
        {
            DateTime end = m_dataCache.GetOneComputer(computerID).LastMonitor.LogTime;
            return m_dbAccess.QueryMonitorByTime(computerID, end - new TimeSpan(2, 0, 0),
                end, QueryTimeLevel.Minute, 300);
        }

        public List<ComputerMonitor> GetMonitorHistory(int ID, DateTime start, DateTime end, QueryTimeLevel level, int limit)
        {
            return m_dbAccess.QueryMonitorByTime(ID, start, end, level, limit);
        }

        public List<BatteryMonitor> GetRecentBatMonitor(int ID)
        {
            return m_dataCache.GetCacheBatMonitor(ID);
        }

        public BatteryMonitor GetLastBatMonitorRecord(int ID)
        {
            return m_dataCache.GetLastBatMonitor(ID);
        }

        /// <summary>
        /// Uses the same two-hour, minute-level, 300-row window as the computer history, ending at
        /// the battery's last monitor time. Unknown battery IDs return an empty list.
        /// </summary>
        public List<BatteryMonitor> GetBatMonitorHistory(int ID)
        {
            BatteryInfo battery = m_dataCache.GetOneBattery(ID);
            if (battery.IsIDValid())
            {
                DateTime end = battery.LastMonitor.LogTime;
                return m_dbAccess.QueryBatMonitorByTime(ID, end - new TimeSpan(2, 0, 0),
                    end, QueryTimeLevel.Minute, 300);
            }

            return new List<BatteryMonitor>();
        }

        /// <summary>
        /// Reads up to limit raw records from the 40 days before the battery's last report time.
        /// Unknown IDs return an empty list.
        /// </summary>
        public List<BatteryMonitor> DumpBatMonitorHistory(int ID, int limit)
        {
            BatteryInfo battery = m_dataCache.GetOneBattery(ID);
            if (battery.IsIDValid())
            {
                return m_dbAccess.QueryBatMonitor(ID, battery.LastReportTime - new TimeSpan(40, 0, 0, 0),
                        battery.LastReportTime, limit);
            }

            return new List<BatteryMonitor>();
        }

        public List<BatteryMonitor> GetBatMonitorAbnormal(float voltage, float temperature, DateTime start, DateTime end)
        {
            return m_dbAccess.QueryBatMonitorAbnormal(voltage, temperature, start, end);
        }

        public List<BatteryMonitor> GetBatMonitorHistory(int ID, DateTime start, DateTime end, QueryTimeLevel level, int limit)
        {
            return m_dbAccess.QueryBatMonitorByTime(ID, start, end, level, limit);
        }

        /// <summary>
        /// Called only from BackgroundMonitorTick while _operateKey is held. Activation is checked
        /// again before the cache is searched for records older than SaveInterval, and those
        /// records go to the database in one insert. The mail scan and battery scan run only while
        /// the license is valid; otherwise all command tasks are cancelled. Errors are logged and
        /// not rethrown.
        /// </summary>
        private void SaveMonitorTick()
        {
            List<ComputerMonitor> vComputerMonitor = null;
            List<BatteryMonitor> vBatteryMonitor = null;
            List<ComputerInfo> vSaveComputerInfo = null;
            List<BatteryInfo> vSaveBatteryInfo = null;
            try 
            {
                valderen.Dravonix.License.LicenseProtector.Instance.CheckActivation(m_dataCache.GetAllComputer(false));

                m_dataCache.SearchMonitorNeedSave(Config.Instance.Data.SaveInterval, 
                    out vComputerMonitor, out vBatteryMonitor, 
                    out vSaveComputerInfo, out vSaveBatteryInfo);
                m_dbAccess.InsertMonitor(vComputerMonitor, vBatteryMonitor, vSaveComputerInfo, vSaveBatteryInfo);

                List<BatteryCycle> vBatCycle = null;
                m_dataCache.GetSaveBatteryCycle(out vBatCycle);
                // This expects the cache to always set vBatCycle to a list, possibly an empty one,
                // because an empty list skips the insert.
                if (vBatCycle.Count > 0)
                {
                    m_dbAccess.InsertBatteryCycle(vBatCycle);
                }

                if (valderen.Dravonix.License.LicenseProtector.Instance.CheckValid())
                {
                    m_mailController.ScanEvent();
                    m_batteryTracker.ScanBattery(m_dbAccess);
                }
                else
                {
                    CommandManager.Instance.CancelAllTask();
                }

                // A full collection, a wait for finalizers, and a second collection so that
                // objects released by finalizers are reclaimed in the same save cycle.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Save monitor error,", e);
            }
        }

        public void ReportSaveInfo(ComputerInfo cInfo, List<BatteryInfo> vBatInfo)
        {
            m_dataCache.ReportSaveInfo(cInfo, vBatInfo);
        }

        public BatteryInfo GetBattery(int ID)
        {
            return m_dataCache.GetOneBattery(ID);
        }

        /// <summary>
        /// Serial numbers with no positive BatteryID in the cache are skipped, so the result can be
        /// shorter than the input and positions do not line up with it.
        /// </summary>
        public List<BatteryInfo> GetBatteryInfo(List<string> vBatterySN)
        {
            List<BatteryInfo> vResult = new List<BatteryInfo>();
            foreach (string csSN in vBatterySN)
            {
                BatteryInfo batInfo = m_dataCache.GetOneBattery(csSN);
                if (batInfo.BatteryID > 0)
                {
                    vResult.Add(batInfo);
                }
            }

            return vResult;
        }
        
        /// <summary>
        /// Each battery gets its converted name before validation, so both log messages show the
        /// converted name. Invalid batteries are logged as warnings and dropped. The valid ones
        /// share one first-use and report time, and they reach the delayed register and the battery
        /// tracker only if the cache accepts the batch.
        /// </summary>
        public void InsertBatteryInfo(List<BatteryInfo> vBattery)
        {
            List<BatteryInfo> vNew = new List<BatteryInfo>();
            foreach (BatteryInfo bat in vBattery)
            {
                bat.Name = CollectUtil.ConvertBatName(bat);
                if (bat.IsValid())
                {
                    vNew.Add(bat);
                    RuntimeLog.Instance.Log(LogStatus.Success, String.Format("Insert new battery, Name:{0}, SN:{1}",
                        bat.Name, bat.BatterySN));
                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Warning, String.Format(
                        "Register battery info not valid, Name: {0}, SN: {1}, Capacity: {2}, Date: {3}, Voltage: {4}.",
                        bat.Name, bat.BatterySN, bat.DesignCapacityInmAh.ToString(),
                        bat.ManufactureDate.ToShortDateString(), bat.DesignVoltage.ToString()));
                }
            }

            DateTime nStart = DateTime.UtcNow;
            foreach (BatteryInfo bat in vNew)
            {
                bat.FirstUseDate = nStart;
                bat.LastReportTime = nStart;
            }
            if (m_dataCache.AddNewBattery(vNew))
            {
                m_registerDevice.AddNewBattery(vNew);
                m_batteryTracker.AddNewBattery(vNew);
            }
        }

        public List<BatteryInfo> GetAllBatteryInfo()
        {
            return m_dataCache.GetAllBattery();
        }

        public List<BatteryCycle> GetBatteryCycle(int ID)
        {
            return m_dbAccess.QueryBatteryCycle(ID);
        }

        public List<BatteryCycle> GetAllBatteryCycle()
        {
            return m_dbAccess.QueryAllBatteryCycle();
        }

        /// <summary>
        /// As with computers, the database is updated from the list the cache returns rather than
        /// from the caller's list.
        /// </summary>
        public void UpdateAllBattery(List<BatteryInfo> vList)
        {
            List<BatteryInfo> vNewList = m_dataCache.UpdateAllBattery(vList);
            m_dbAccess.UpdateAllBattery(vNewList);
        }

        /// <summary>
        /// Removes the batteries from the MQTT controller (when present), the cache, the tracker
        /// and then the database, all under _operateKey so no save tick runs between those steps.
        /// </summary>
        public void DeleteBattery(List<BatteryInfo> vList)
        {
            lock (_operateKey)
            {
                if (m_mqController != null)
                {
                    m_mqController.DeleteBattery(vList);
                }
                m_dataCache.DeleteBattery(vList);
                m_batteryTracker.DeleteBattery(vList);
                m_dbAccess.DeleteBattery(vList);
            }
        }

        /// <summary>
        /// Reports without a positive ComputerID are ignored. Accepted ones are stamped with the
        /// current UTC time before being cached.
        /// </summary>
        public void CacheRemoteInfo(RemoteInfo info)
        {
            if (info.ComputerID > 0)
            {
                info.UpdateTime = DateTime.UtcNow;
                m_remoteControl.UpdateRemote(info);
            }
        }

        public void ConnectDevice(int ComputerID, List<int> vBatteryID)
        {
        }

        /// <summary>
        /// The cache verifies the computer and batteries first, and Alarm2Manager then receives the
        /// same objects.
        /// </summary>
        public void ConnectDevice2(DeviceUnit computer, List<DeviceUnit> vBattery)
        {
            m_dataCache.VerifyDevice(computer, vBattery);
            Alarm2Manager.Instance.ConnectDevice2(computer, vBattery);
        }

        public void FinishRemotePack(RemotePack pack)
        {
            pack.FinishTime = DateTime.UtcNow;
            m_remoteControl.FinishCommand(pack);
        }

        /// <summary>
        /// Rules are returned only for a device that passes cache verification and maps to a valid
        /// cached computer. Otherwise the caller gets an empty CommandTask.
        /// </summary>
        public CommandTask GetComputerRules(DeviceUnit computer)
        {
            if (m_dataCache.VerifyDevice(computer))
            {
                ComputerInfo tmpInfo = m_dataCache.GetOneComputer(computer.ObjectID);
                if (tmpInfo.IsValid())
                {
                    return Alarm2Manager.Instance.GetComputerRules(tmpInfo);
                }
            }
            return new CommandTask();
        }

        public void FinishSyncRules(DeviceUnit computer)
        {
            m_remoteControl.FinishSyncRule(computer.ObjectID);
            Alarm2Manager.Instance.FinishSyncRules(computer);
        }

        /// <summary>
        /// This call and the account methods after it pass straight through to AccountControl,
        /// which checks sessions and permissions itself.
        /// </summary>
        public KeyExchange InitialConnection(KeyExchange connect)
        {
            return m_accountControl.InitialConnection(connect);
        }

        public AccountLogin AccountLogin(AccountLogin account)
        {
            return m_accountControl.AccountLogin(account);
        }

        public SessionResult CheckSession(AccountSession session)
        {
            return m_accountControl.CheckSessionValid(session);
        }

        public SystemCmdStatus AccountOperate(AccountExchange exchange)
        {
            return m_accountControl.AccountOperate(exchange);
        }

        public SystemCmdStatus QueryAllAccount(AccountSession session, out List<AccountInfo> vAccount)
        {
            return m_accountControl.GetAllAccount(session, out vAccount);
        }

        public SystemCmdStatus QueryAllHistory(AccountSession session, out List<AccountHistory> vHistory)
        {
            return m_accountControl.GetAllHistory(session, out vHistory);
        }

        public SystemCmdStatus UpdateAccountPermission(AccountSession session, List<AccountInfo> vAccount)
        {
            return m_accountControl.SaveAccountPermission(session, vAccount);
        }

        public SystemCmdStatus AccountLogout(AccountSession session)
        {
            return m_accountControl.AccountLogout(session);
        }

        public SystemCmdStatus SaveAccountSessionExpired(AccountSession session, AccountInfo account)
        {
            return m_accountControl.SaveAccountSessionExpired(session, account);
        }

        public SystemCmdStatus CheckPermission(AccountSession session, PermissionType type)
        {
            return m_accountControl.CheckPermission(session, type);
        }

        public void LogAccountEvent(AccountSession session, AccountEvent cmd, string csValue, bool bSuccess)
        {
            m_accountControl.LogAccountEvent(session, cmd, csValue, bSuccess);
        }

        public string GetAccountName(string UserKey)
        {
            return m_accountControl.GetAccountName(UserKey);
        }

        /// <summary>
        /// After a license is applied, activation is checked again across all cached computers so
        /// their activation state matches the new license before the result is returned.
        /// </summary>
        public ApplyLicenseResult ApplyLicense(LicenseUnit unit)
        {
            ApplyLicenseResult result = LicenseProtector.Instance.ApplyLicense(unit);
            valderen.Dravonix.License.LicenseProtector.Instance.CheckActivation(m_dataCache.GetAllComputer(false));
            return result;
        }

        /// <summary>
        /// The cache is changed first, then activation is checked again for all computers.
        /// </summary>
        public void UpdateActivation(List<ComputerInfo> vList, ComputerActivatePrefer status)
        {
            m_dataCache.UpdateActivation(vList, status);
            valderen.Dravonix.License.LicenseProtector.Instance.CheckActivation(m_dataCache.GetAllComputer(false));
        }

        public SystemCmdStatus QueryAccountRegUploadKey(AccountSession session, out string csUserKey)
        {
            return m_accountControl.QueryAccountRegUploadKey(session, out csUserKey);
        }

        public SystemCmdStatus UpdateAccountRegUploadKey(AccountSession session, AccountInfo account)
        {
            return m_accountControl.UpdateAccountRegUploadKey(session, account);
        }

        public List<ComputerRelation> GetAllComputerRelation()
        {
            return RelationManager.Instance.GetAllRelation();
        }

        public void InsertComputerRelation(ComputerRelation relation)
        {
            // The relation returned by RelationManager, not the caller's input, is loaded into
            // Alarm2Manager.
            ComputerRelation newRelation = RelationManager.Instance.AddRelation(relation);
            Alarm2Manager.Instance.LoadRelation(newRelation);
        }

        public void ApplyComputerRelation(List<ComputerRelation> vList)
        {
            RelationManager.Instance.UpdateRelation(vList);
        }

        /// <summary>
        /// Cache relations are reset first. Alarm2Manager then drops its events for these relations
        /// and returns their IDs, which RelationManager uses when deleting the relations.
        /// </summary>
        public void DeleteComputerRelation(List<ComputerRelation> vRelations)
        {
            lock (_operateKey)
            {
                m_dataCache.ResetRelation(vRelations);
                List<int> vEventID = Alarm2Manager.Instance.DeleteRelation(vRelations);
                RelationManager.Instance.DeleteRelation(vRelations, vEventID);
            }
        }

        public RemoteFileInfo DownloadFile(DownloadRequest request)
        {
            return CommandManager.Instance.StartDownloadFile(request);
        }

        public UploadStatus UploadFile(RemoteFileInfo request)
        {
            return m_streamControl.UploadFile(request);
        }

        public ClientUpgradeInfo QueryCurrentUpgrade()
        {
            return m_streamControl.QueryCurrentUpgrade();
        }

        public void ResetUpgrade()
        {
            m_streamControl.ResetUpgrade();
        }

        public void DownloadFinish(DownloadRequest request)
        {
            CommandManager.Instance.DownloadFinish(request);
        }

        public SyncClientStatus QuerySyncProgress()
        {
            return m_streamControl.QuerySyncProgress();
        }

        public DatabaseInfo QueryDatabaseInfo()
        {
            return m_dbAccess.QueryDatabaseInfo();
        }

        /// <summary>
        /// The database file is compressed before the stream control prepares it for download.
        /// </summary>
        public RemoteFileInfo DownloadDatabaseFile(DownloadDBRequest request)
        {
            m_dbAccess.CompressDatabaseFile();
            return m_streamControl.DownloadDatabaseFile();
        }

        public void DownloadDatabaseFinish(DownloadDBRequest request)
        {
            m_streamControl.DownloadDatabaseFinish();
        }

        /// <summary>
        /// Wraps the log control's status in a CheckLogStatus object.
        /// </summary>
        public CheckLogStatus QueryClientLog(int ComputerID)
        {
            return new CheckLogStatus()
            {
                Status = m_logControl.QueryClientLog(ComputerID)
            };
        }

        public UploadStatus UploadClientLog(RemoteFileInfo request)
        {
            return m_logControl.UploadClientLog(request);
        }

        public RemoteFileInfo DownloadClientLog(DownloadRequest request)
        {
            return m_logControl.DownloadClientLog(request);
        }

        public void DownloadLogFinish(DownloadRequest request)
        {
            m_logControl.DownloadLogFinish(request);
        }

        public ConfigData GetCurrentConfig()
        {
            return Config.Instance.Data;
        }

        /// <summary>
        /// The new config is saved before it is applied. A non-empty language preference switches
        /// the UI language and then resets Alarm2Manager and RelationManager. The MQTT controller
        /// is told about the change only if it was created at startup.
        /// </summary>
        public void SetCurrentConfig(ConfigData data)
        {
            lock (_operateKey)
            {
                Config.Instance.Update(data);
                Config.Instance.Save();

                if (!String.IsNullOrEmpty(Config.Instance.Data.UILangPrefer))
                {
                    LanguagePack.LangManager.Instance.ChangeUI(Config.Instance.Data.UILangPrefer);
                    Alarm2Manager.Instance.ResetByLanguageChange();
                    RelationManager.Instance.ResetByLanguageChange();
                }

                if (m_mqController != null)
                {
                    m_mqController.UpdateConfig();
                }
            }
        }

        /// <summary>
        /// Commands are silently dropped while the license is invalid. Otherwise only activated
        /// computers are kept, and both managers receive the same filtered ID list.
        /// </summary>
        public void SendClientCommand(CommandTask task, List<int> vComputers)
        {
            if (!LicenseProtector.Instance.CheckValid())
            {
                return;
            }

            List<int> vValidID = m_dataCache.FilterActivatedComputer(vComputers);
            CommandManager.Instance.AddClientCommand(task, vValidID);
            Alarm2Manager.Instance.AddClientCommand(task, vValidID);
        }

        public void SendRelationCommand(CommandTask task, List<int> vRelation)
        {
            if (!LicenseProtector.Instance.CheckValid())
            {
                return;
            }

            // single device check
            bool bLocal = false;
            // A list holding only -1 is the local case. The bLocal flag is passed to both the
            // device lookup and Alarm2Manager, and the -1 list itself is passed as well.
            if (vRelation.Count == 1 && vRelation[0] == -1)
            {
                bLocal = true;
            }

            List<int> vComputers = RelationManager.Instance.FindRelateDevice(vRelation, bLocal);
            List<int> vValidComputers= m_dataCache.FilterActivatedComputer(vComputers);

            CommandManager.Instance.AddClientCommand(task, vValidComputers);
            Alarm2Manager.Instance.AddGroupCommand(task, vRelation, bLocal, vValidComputers);
        }

        // client ask server for any command
        public CommandTask QueryRemoteCommand(CommandExchange target)
        {
            return CommandManager.Instance.GetCommand(target);
        }

        public void UpdateCommand(List<CommandExchange> vList)
        {
            CommandManager.Instance.UpdateCommand(vList);
        }

        public List<CommandTask> QueryComputerCommand(int ComputerID)
        {
            return CommandManager.Instance.GetComputerCommand(ComputerID);
        }

        public void QueryAllCommand(int CommandID, out List<CommandTask> vCommands, out List<ClientCommandItem> vClientCommands)
        {
            CommandManager.Instance.QueryAllCommand(CommandID, out vCommands, out vClientCommands);
        }

        public void ChangeCommandStatus(List<CommandTask> vTask, CommandTaskStatus newStatus)
        {
            CommandManager.Instance.ChangeCommandStatus(vTask, newStatus);
        }

        /// <summary>
        /// Looks up the computer by its register serial number under _operateKey and resets its
        /// update status only when the computer is valid. Unknown serial numbers do nothing.
        /// </summary>
        public void ResetClientUpdateStatus(string RegisterSN, string csExtractGUID)
        {
            lock (_operateKey)
            {
                ComputerInfo computer = GetComputerInfo(RegisterSN);
                if (computer.IsValid())
                {
                    LanguagePack.LangManager.Instance.ReconnectWithThread();
                    CommandManager.Instance.ResetClientUpdateStatus(computer.ComputerID, csExtractGUID);
                }
            }
        }

        /// <summary>
        /// Closes and drops the MQTT controller, disposes the background timer and sets BGStatus to
        /// Delete. A tick callback that was already queued then returns at its first check.
        /// DBStatus is not changed.
        /// </summary>
        public void Close()
        {
            lock (_operateKey)
            {
                if (m_mqController != null)
                {
                    m_mqController.Close();
                    m_mqController = null;
                }
                if (m_bgCheckTimer != null)
                {
                    m_bgCheckTimer.Dispose();
                    m_bgCheckTimer = null;
                }
                BGStatus = CommandTaskStatus.Delete;
            }
        }

        public List<Alarm2EventItem> GetAlarm2Event()
        {
            return Alarm2Manager.Instance.GetTrackingEvent();
        }


        /// <summary>
        /// The language pack is reconnected on the calling thread first, as the timer callbacks do,
        /// before history events are read.
        /// </summary>
        public List<Alarm2EventItem> GetHistoryAlarm2Event(TimeSpan range)
        {
            LanguagePack.LangManager.Instance.ReconnectWithThread();
            return Alarm2Manager.Instance.GetHistoryEvent(range);
        }

        /// <summary>
        /// Events are filtered through cache verification of the reporting device, and only the
        /// kept events reach Alarm2Manager.
        /// </summary>
        public void AddAlarm2Event(DeviceUnit computer, List<Alarm2EventItem> vList)
        {
            List<Alarm2EventItem> vFilter = m_dataCache.VerifyAlarm2Event(computer, vList);
            Alarm2Manager.Instance.AddAlarm2Event(vFilter);
        }

        public void IgnoreEvent(List<Alarm2EventItem> vIDList)
        {
            Alarm2Manager.Instance.IgnoreEvent(vIDList);
        }

        public void ReportWarning(List<BatteryWarningItem> vList)
        {
            m_batteryTracker.ReportWarning(vList);
        }

        public Alarm2SmtpInfoItem QuerySMTPUser(string userkey)
        {
            return m_dbAccess.QuerySMTPUser(userkey);
        }
        /// <summary>
        /// Each new setting is stored and then passed at once to DebugSetting. Updates follow the
        /// same pattern, while deletes are not followed by a debug call.
        /// </summary>
        public void SubmitSMTPSetting(Alarm2SmtpInfoItem setting)
        {
            m_mailController.AddNewSMTPSetting(setting);
            m_mailController.DebugSetting(setting);
        }

        public void UpdateSMTPSetting(Alarm2SmtpInfoItem setting)
        {
            m_mailController.UpdateSMTPSetting(setting);
            m_mailController.DebugSetting(setting);
        }

        public void DeleteSMTPSetting(string UserKey)
        {
            m_mailController.DeleteSMTPSetting(UserKey);
        }
    }
}
