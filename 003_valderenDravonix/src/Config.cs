/*
 * Defines the application settings record and a process-wide singleton that loads it from and
 * saves it to an XML file in the data folder. InitialData picks the file from the FunctionScope
 * and loads it, falling back to built-in defaults. For the client it then overlays a few fields
 * from client_pref.cfg. Update copies user-editable preferences in and stamps ConfigTime, and Save
 * writes the whole record back. Build-number checks decide which server features and database
 * schema numbers apply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    /// <summary>
    /// The DataMember marks only matter to DataContract serialization. Config reads and writes this
    /// type with XmlSerializer, which ignores them and handles every public read/write property.
    /// </summary>
    [DataContract]
    public class ConfigData // version 1
    {
        [DataMember]
        public int Version { get; set; }
        [DataMember]
        public bool ConnectManually { get; set; }
        [DataMember]
        public string AutoServerURL { get; set; }
        [DataMember]
        public int AutoServerPort { get; set; }
        [DataMember]
        public string ServerURL { get; set; }
        [DataMember]
        public int ServerPort { get; set; }
        [DataMember]
        public string ServerBackupURL { get; set; }
        [DataMember]
        public int ServerBackupPort { get; set; }
        [DataMember]
        public bool UseMQTT { get; set; }
        public int MQTTPort { get; set; }
        [DataMember]
        public string UILangPrefer { get; set; }
        [DataMember]
        public int ReportInterval { get; set; }
        [DataMember]
        public int SaveInterval { get; set; }
        [DataMember]
        public int ReserveMonth { get; set; }
        [DataMember]
        public bool TempCelsius { get; set; }
        [DataMember]
        public int AccountSessionTime { get; set; }
        [DataMember]
        public bool StartMinimize { get; set; }
        [DataMember]
        public bool AutoUpgrade { get; set; }
        [DataMember]
        public bool OpenDataPermission { get; set; }
        public String DefaultAccountName { get; set; }
        public String DefaultAccountPass { get; set; }
        public String RegisterSN { get; set; }
        public bool ShowAdvanceMode { get; set; }
        public bool EnergySaveMode { get; set; }
        public bool StopCleanData { get; set; }
        public bool DisableUpowerSN { get; set; }
        [DataMember]
        public bool DisableHibernate { get; set; }
        public int PreviousVersion { get; set; }
        public bool SilentUpgrade { get; set; }
        public int DBUpgrade { get; set; }
        public ServerProperty ServerProperty { get; set; }
        public bool SignLicense { get; set; }
        public bool AutoOnlineActivation { get; set; }
        public bool DisableOnlineActivation { get; set; }
        public bool EnableMQTT { get; set; }
        public int QueryBufferSize { get; set; }
        public int QueryInterval { get; set; }
        [DataMember]
        public int CheckFCCMode { get; set; }
        public bool FactoryMode { get; set; }

        /// <summary>
        /// XmlSerializer calls this constructor before filling in elements, so any setting absent
        /// from a file keeps these defaults. QueryBufferSize and QueryInterval stay 0 here.
        /// </summary>
        public ConfigData()
        {
            Version = 1;
            AutoServerURL = String.Empty;
            AutoServerPort = 5647;
            ServerURL = String.Empty;
            ServerPort = 5647;
            ServerBackupURL = String.Empty;
            ServerBackupPort = 5647;
            MQTTPort = 5648;
            DefaultAccountName = String.Empty;
            DefaultAccountPass = String.Empty;
            RegisterSN = String.Empty;
            ResetDefault();
        }
        // make a best guess of default
        public void ResetDefault()
        {
            UILangPrefer = String.Empty; //no pref
            ReportInterval = 6;
            SaveInterval = 30;
            AccountSessionTime = 10;
            ReserveMonth = 1;
            TempCelsius = true;
            AutoUpgrade = true;
            OpenDataPermission = true;
            StartMinimize = false;
            CheckFCCMode = 0;
            FactoryMode = false;
        }

        /// <summary>
        /// Copies the same ten preferences that ResetDefault sets, except FactoryMode; connection,
        /// account and mode fields are not copied.
        /// </summary>
        public void Update(ConfigData Data)
        {
            UILangPrefer = Data.UILangPrefer;
            ReportInterval = Data.ReportInterval;
            SaveInterval = Data.SaveInterval;
            AccountSessionTime = Data.AccountSessionTime;
            ReserveMonth = Data.ReserveMonth;
            TempCelsius = Data.TempCelsius;
            StartMinimize = Data.StartMinimize;
            AutoUpgrade = Data.AutoUpgrade;
            OpenDataPermission = Data.OpenDataPermission;
            CheckFCCMode = Data.CheckFCCMode;
        }

        /// <summary>
        /// Applies the four client-preferred fields one by one and logs only those that actually
        /// change. Strings are compared ordinally, so a difference in letter case alone counts as a
        /// change.
        /// </summary>
        public void UpdateClientPrefer(ConfigData Data)
        {
            if (ConnectManually != Data.ConnectManually)
            {
                ConnectManually = Data.ConnectManually;
                RuntimeLog.Instance.Log(LogStatus.Success, String.Format(
                    "Update client prefer {0} to {1}", "ConnectManually", ConnectManually));
            }
            if (string.CompareOrdinal(ServerURL, Data.ServerURL) != 0)
            {
                ServerURL = Data.ServerURL;
                RuntimeLog.Instance.Log(LogStatus.Success, String.Format(
                    "Update client prefer {0} to {1}", "ServerURL", ServerURL));
            }
            if( ServerPort != Data.ServerPort)
            {
                ServerPort = Data.ServerPort;
                RuntimeLog.Instance.Log(LogStatus.Success, String.Format(
                    "Update client prefer {0} to {1}", "ServerPort", ServerPort));
            }
            if (string.CompareOrdinal(UILangPrefer, Data.UILangPrefer) != 0)
            {
                UILangPrefer = Data.UILangPrefer;
                RuntimeLog.Instance.Log(LogStatus.Success, String.Format(
                    "Update client prefer {0} to {1}", "UILangPrefer", UILangPrefer));
            }
        }
        /// <summary>
        /// Parses a port for the main server (bBackup false) or the backup server. Example: "8080"
        /// with false sets ServerPort to 8080, and "abc" with true resets ServerBackupPort to 5647.
        /// </summary>
        public void ConvertPort(bool bBackup, string csPort)
        {
            // TryParse overwrites this value even on failure, so the else branches are what supply
            // 5647.
            int iPort = 5647;
            if (Int32.TryParse(csPort, out iPort))
            {
                if (!bBackup)
                {
                    ServerPort = iPort;
                }
                else
                {
                    ServerBackupPort = iPort;
                }
            }
            else if (!bBackup)
            {
                ServerPort = 5647;
            }
            else
            {
                ServerBackupPort = 5647;
            }
        }
        /// <summary>
        /// Unlike ConvertPort, text that does not parse leaves MQTTPort unchanged.
        /// </summary>
        public void ConvertMQPort(string csPort)
        {
            int iPort = 5648;
            if (Int32.TryParse(csPort, out iPort))
            {
                MQTTPort = iPort;
            }
        }

        /// <summary>
        /// Only the ten fields copied by Update are carried over; everything else in the copy holds
        /// constructor defaults, e.g. ServerURL empty and ServerPort 5647.
        /// </summary>
        public ConfigData Clone()
        {
            ConfigData newData = new ConfigData();
            newData.Update(this);
            return newData;
        }

        /// <summary>
        /// Protection counts as on only when CheckFCCMode is 0, which is its default.
        /// </summary>
        public bool IsProtectionOn()
        {
            if(CheckFCCMode == 0 )
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Holds the live settings for the process. It must be initialised through InitialData before
    /// Data returns anything other than null.
    /// </summary>
    public class Config
    {

        /// <summary>
        /// Makes InitialData run once; Reset clears it so the next InitialData reloads.
        /// </summary>
        bool m_bReady = false;
        ConfigData m_configData;
        String m_configFilePath = String.Empty;
        FunctionScope m_scope;

        #region Singleton

        private static Config instance = null;
        /// <summary>
        /// This one lock guards creating the singleton and every access to the settings below.
        /// </summary>
        private static readonly object _accessKey = new object();
        private Config() 
        {
        }
        public static Config Instance
        {
            get{
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new Config();
                    }
                    return instance;
                }
            }
        }

        #endregion Singleton

        /// <summary>
        /// The lock covers only fetching the reference. The returned object is the shared live
        /// record, so changes to its properties are seen by every caller and written on the next
        /// Save.
        /// </summary>
        public ConfigData Data
        {
            get { 
                lock (_accessKey)
                {
                    return m_configData;
                }
            }
        }
        /// <summary>
        /// Set to UTC now when the collect service initialises and on every Update; other scopes
        /// start at DateTime.MinValue.
        /// </summary>
        public DateTime ConfigTime
        {
            get;
            set;
        }
        public List<Uri> SearchServer
        {
            get;
            set;
        }

        public string ConfigPath
        {
            get
            {
                return m_configFilePath;
            }
        }
        /// <summary>
        /// Creates the data folder if needed, chooses the file for the scope, loads it, stamps
        /// ConfigTime and fills manager query defaults, all under the lock. If the switch matches
        /// no case, the path stays as it was, initially empty; no file is then found and defaults
        /// are used.
        /// </summary>
        public void InitialData(FunctionScope source)
        {
            lock (_accessKey)
            {
                if (m_bReady)
                {
                    // A repeat call is ignored even if it passes a different scope, until Reset is
                    // called.
                    return;
                }
                String dataFolder = CollectUtil.GetDataFolder();
                if (!Directory.Exists(dataFolder))
                {
                    Directory.CreateDirectory(dataFolder);
                }
                m_scope = source;
                switch (m_scope)
                {
                    case FunctionScope.ClientAP:
                        m_configFilePath = Path.Combine(dataFolder, "client.cfg");
                        break;
                    case FunctionScope.ManagerAP:
                        m_configFilePath = Path.Combine(dataFolder, "manager.cfg");
                        break;
                    case FunctionScope.CollectService:
                        m_configFilePath = Path.Combine(dataFolder, "service.cfg");
                        break;
						
					case FunctionScope.ClientECService:
						m_configFilePath = Path.Combine(dataFolder, "ec_service.cfg");
						break;		
                }
                LoadData();

                if (source == FunctionScope.CollectService)
                {
                    ConfigTime = System.DateTime.UtcNow;
                }
                else
                {
                    ConfigTime = DateTime.MinValue;
                }
                if (m_scope == FunctionScope.ManagerAP)
                {
                    // Zero means the value was missing from the file, since the constructor never
                    // sets it. The filled-in defaults live in memory only until Save.
                    if (Data.QueryBufferSize == 0)
                    {
                        Data.QueryBufferSize = 50;
                    }
                    if (Data.QueryInterval == 0)
                    {
                        Data.QueryInterval = 6;
                    }
                }
                m_bReady = true;
            }
        }
        /// <summary>
        /// Clears only the ready flag; the loaded data stays in use until the next InitialData
        /// reloads it.
        /// </summary>
        public void Reset()
        {
            m_bReady = false;
        }

        /// <summary>
        /// Reads the whole file into memory, then deserializes it. Returns null when the file is
        /// absent or when anything fails, logging a warning and the exception.
        /// </summary>
        private ConfigData ParseConfigData(string csFilePath)
        {
            ConfigData res = null;
            try
            {
                if (File.Exists(csFilePath))
                {
                    StreamReader sr = new StreamReader(csFilePath);
                    String strContents = sr.ReadToEnd();
                    sr.Close();
                    StringReader strreader = new StringReader(strContents);
                    XmlSerializer x = new XmlSerializer(typeof(ConfigData));
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // A file containing a DTD makes Deserialize throw, so it is handled like any
                    // other parse failure and yields null.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    res = (ConfigData)x.Deserialize(XmlReader.Create(strreader, settings));
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Log(LogStatus.Warning, String.Format(
                    "Error to parse config data, path: {0}", csFilePath));
                RuntimeLog.Instance.Exception("Parse config data error,", e);
            }
            return res;
        }
        private void LoadData()
        {
            // A missing or unreadable file falls back to a fresh ConfigData, so m_configData is
            // never left null after this.
            m_configData = ParseConfigData(m_configFilePath);
            if (m_configData == null)
            {
                m_configData = new ConfigData();
            }
            if (m_scope == FunctionScope.ClientAP )
            {
                // For the client app, values from the separate preference file override the ones
                // just loaded.
                CompareClientPerfer();
            }
        }

        void CompareClientPerfer()
        {
            try
            {
                // The preference file lives beside the main config and supplies only
                // ConnectManually, ServerURL, ServerPort and UILangPrefer; every other field in it
                // is ignored.
                String prefFilePath = System.IO.Path.Combine(CollectUtil.GetDataFolder(), "client_pref.cfg");
                if (File.Exists(prefFilePath))
                {
                    ConfigData loadData = ParseConfigData(prefFilePath);
                    if (loadData != null)
                    {
                        m_configData.UpdateClientPrefer(loadData);
                    }
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Compare client prefer config error,", e);
            }
        }
        /// <summary>
        /// Serializes to a string first, so if serialization throws the existing file is left
        /// untouched. The file is then fully overwritten, and errors are only logged.
        /// </summary>
        public void Save()
        {
            lock (_accessKey)
            {
                if (m_configData != null)
                {
                    try
                    {
                        XmlSerializer x = new XmlSerializer(typeof(ConfigData));

                        StringWriter stringWriter = new StringWriter();
                        x.Serialize(stringWriter, m_configData);
                        string strVal = stringWriter.ToString();

                        StreamWriter sw = new StreamWriter(m_configFilePath, false);
                        sw.Write(strVal);
                        sw.Close();
                    }
                    catch (Exception e)
                    {
                        RuntimeLog.Instance.Exception("Save config data error,", e);
                    }
                }
            }
        }
        /// <summary>
        /// Copies preferences into the live record but does not save. For the client the preference
        /// file is then reapplied, so its UILangPrefer wins over the value just copied.
        /// </summary>
        public void Update(ConfigData Data)
        {
            lock (_accessKey)
            {
                m_configData.Update(Data);
                if (m_scope == FunctionScope.ClientAP)
                {
                    CompareClientPerfer();
                }
                ConfigTime = System.DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Returns a partial copy under the lock; see ConfigData.Clone for which fields survive.
        /// </summary>
        public ConfigData Clone()
        {
            lock (_accessKey)
            {
                return m_configData.Clone();
            }
        }
        /// <summary>
        /// Clears the stored account name and password, then writes the whole record to disk at
        /// once.
        /// </summary>
        public void ResetPass()
        {
            m_configData.DefaultAccountName = String.Empty;
            m_configData.DefaultAccountPass = String.Empty;
            Save();
        }

        /// <summary>
        /// Rereads the same file chosen by InitialData. It does not redo the manager query defaults
        /// or change ConfigTime.
        /// </summary>
        public void Reload()
        {
            lock (_accessKey)
            {
                m_configData = null;
                LoadData();
            }
        }
        /// <summary>
        /// Answers false until a ServerProperty has been set; otherwise it checks that server's
        /// build number.
        /// </summary>
        public bool SupportFeature(NewFeature query)
        {
            bool bResult = false;
            if (Data != null &&
                Data.ServerProperty != null)
            {
                bResult = SupportFeature(query, Data.ServerProperty.Build);
            }
            return bResult;
        }
        /// <summary>
        /// V2 and SyncRemoteInfo accept build 80 itself; every other feature needs a build strictly
        /// above its number, e.g. SyncAlarmRule needs 81 and ExportStatistic needs 170. Any feature
        /// not listed is reported unsupported.
        /// </summary>
        public bool SupportFeature(NewFeature query, int BuildVersion)
        {
            bool bResult = false;
            switch (query)
            {
                case NewFeature.V2:
                case NewFeature.SyncRemoteInfo:
                    if (BuildVersion >= 80)
                    {
                        bResult = true;
                    }
                    break;
                case NewFeature.SyncAlarmRule:
                    if ( BuildVersion > 80 )
                    {
                        bResult = true;
                    }
                    break;
                case NewFeature.QueryHistoryByDays:
                    if (BuildVersion > 94 )
                    {
                        bResult = true;
                    }
                    break;
                case NewFeature.SyncRelationRules:
                    if (BuildVersion > 104 )
                    {
                        bResult = true;
                    }
                    break;
                case NewFeature.DetectFCCLowBound:
                    if (BuildVersion > 150)
                    {
                        bResult = true;
                    }
                    break;
                case NewFeature.EnableFCCRange:
                    if (BuildVersion > 156)
                    {
                        bResult = true;
                    }
                    break;
                case NewFeature.ExportCSV:
                    if (BuildVersion > 168)
                    {
                        bResult = true;
                    }
                    break;
                case NewFeature.ExportStatistic:
                    if (BuildVersion > 169)
                    {
                        bResult = true;
                    }
                    break;

            }
            return bResult;
        }
        /// <summary>
        /// Maps a build to the highest database schema number it supports by checking thresholds
        /// from newest down. For example, build 117 gives 7, 118 gives 8, and anything below 35
        /// gives 0.
        /// </summary>
        public int SupportDBVersion(int BuildVersion)
        {
            int DB = 0;
            if (BuildVersion >= 170)
            {
                DB = 9;
            }
            else if (BuildVersion >= 118)
            {
                DB = 8;
            }
            else if (BuildVersion >= 113)
            {
                DB = 7;
            }
            else if (BuildVersion >= 100)
            {
                DB = 6;
            }
            else if (BuildVersion >= 95)
            {
                DB = 5;
            }
            else if (BuildVersion >= 54)
            {
                DB = 4;
            }
            else if (BuildVersion >= 37)
            {
                DB = 3;
            }
            else if (BuildVersion >= 35)
            {
                DB = 2;
            }
            return DB;
        }
    }
}
