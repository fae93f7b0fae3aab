/*
 * Keeps the user's settings (column layouts for several tables, a first-use flag, the login name
 * and a remember flag) in memory and stores them as XML in manager.usr under the data folder.
 * UserSetting is a lazily created singleton, and InitialData must run before Save, because it sets
 * the file path and then loads the data or falls back to defaults. Save only marks the data as
 * changed and starts a repeating 500 ms timer. The timer callback writes the file while changes
 * are pending and disposes the timer on a tick that finds none. One lock guards the instance, the
 * data reference, the change flag and the timer.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Serialization;
using valderen.Dravonix;

namespace ManagerAP
{
    [DataContractAttribute]
    public class UserSettingData
    {
        [DataMemberAttribute]
        public int Version { get;  set; }
        [DataMemberAttribute]
        public List<TableColumnData> ComputerTableColumn { get; set; }
        [DataMemberAttribute]
        public List<TableColumnData> BatteryTableColumn { get; set; }
        [DataMemberAttribute]
        public List<TableColumnData> AlarmTypeColumn { get; set; }
        [DataMemberAttribute]
        public List<TableColumnData> CommandTableColumn { get; set; }
        [DataMemberAttribute]
        public List<TableColumnData> ClientCommandTableColumn { get; set; }
        [DataMemberAttribute]
        public bool FirstUse { get; set; }
        [DataMemberAttribute]
        public string LoginName { get; set; }
        [DataMemberAttribute]
        public bool RememberLogin { get; set; }
        /// <summary>
        /// XmlSerializer runs this constructor before it reads the stored elements, so a file that
        /// lacks a list or LoginName keeps these defaults. RememberLogin stays false.
        /// </summary>
        public UserSettingData()
        {
            Version = 1;
            ComputerTableColumn = new List<TableColumnData>();
            BatteryTableColumn = new List<TableColumnData>();
            AlarmTypeColumn = new List<TableColumnData>();
            CommandTableColumn = new List<TableColumnData>();
            ClientCommandTableColumn = new List<TableColumnData>();
            FirstUse =  true;
            LoginName = string.Empty;
        }
    }
 
    public class UserSetting
    {
        private UserSetting() { }

        public static UserSetting Instance
        {
            get 
            {
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new UserSetting();
                    }
                    return instance;
                }
            }
        }
        /// <summary>
        /// The lock covers only the reading of the reference. Callers get the same live object that
        /// the timer callback later serializes.
        /// </summary>
        public UserSettingData Data
        {
            get 
            { 
                lock (_accessKey)
                {
                    return m_UserSettingData;
                }
            }
        }

        /// <summary>
        /// The first completed call sets m_bReady, so later calls return at once. If creating the
        /// folder throws, m_bReady stays false and the next call tries again. Data waits on the
        /// same lock, so it cannot return the reference while loading is still in progress.
        /// </summary>
        public void InitialData()
        {
            lock (_accessKey)
            {
                if (m_bReady)
                {
                    return;
                }
                string strFolder = CollectUtil.GetDataFolder();
                if (Directory.Exists(strFolder) == false)
                {
                    Directory.CreateDirectory(strFolder);
                }
                // For a data folder D, the file path becomes D\manager.usr.
                m_UserSettingFilePath = strFolder + "\\manager.usr";
                LoadData();
                m_bReady = true;
            }
        }
        /// <summary>
        /// Runs only from InitialData, inside its lock. A missing file is not an error, and a read
        /// or parse failure is logged and swallowed. In both cases m_UserSettingData is still null,
        /// so a new UserSettingData with default values replaces it.
        /// </summary>
        private void LoadData()
        {
            try
            {
                if (File.Exists(m_UserSettingFilePath) == true)
                {
                    StreamReader TextIn = new StreamReader(m_UserSettingFilePath);
                    string strText = TextIn.ReadToEnd();
                    TextIn.Close();
                    StringReader Reader = new StringReader(strText);
                    XmlSerializer ser = new XmlSerializer(typeof(UserSettingData));
                    m_UserSettingData = (UserSettingData)ser.Deserialize(Reader);
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Load UserSetting data error,", ex);
            }
            if (m_UserSettingData == null)
            {
                m_UserSettingData = new UserSettingData();
            }
            else
            {
                // A deserialized file can still leave AlarmTypeColumn null, so it is replaced with
                // an empty list.
                if (m_UserSettingData.AlarmTypeColumn == null)
                {
                    m_UserSettingData.AlarmTypeColumn = new List<TableColumnData>();
                }
            }
        }

        /// <summary>
        /// Combines many calls into few writes: every call sets the change flag, but only a call
        /// made while no timer exists starts one. Before InitialData has loaded the data, the call
        /// does nothing.
        /// </summary>
        public void Save()
        {
            lock (_accessKey)
            {
                if (m_UserSettingData == null)
                {
                    return;
                }
                m_bModify = true;
                if (m_saveTimer != null)
                {
                    return;
                }
                m_saveTimer = new System.Threading.Timer(new TimerCallback(DelaySaveTick), null,
                    m_saveInterval, m_saveInterval);
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread under the same lock as Save. A tick with pending changes
        /// overwrites the whole file and clears the flag only if the write succeeds, so a failed
        /// write is tried again on the next tick. A tick with no changes stops the timer. For
        /// example, a Save at 0 ms is written at 500 ms, and the timer is disposed at 1000 ms.
        /// </summary>
        void DelaySaveTick(object state)
        {
            lock (_accessKey)
            {
                if (m_bModify)
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(UserSettingData));
                        // Serializing to a string first means the file is opened for overwrite
                        // only after serialization has succeeded, so a serializer error leaves the
                        // previous file as it was.
                        StringWriter writer = new StringWriter();
                        serializer.Serialize(writer, m_UserSettingData);
                        string strText = writer.ToString();
                        StreamWriter Writer = new StreamWriter(m_UserSettingFilePath, false);

                        Writer.Write(strText);

                        Writer.Close();
                        m_bModify = false;
                    }
                    catch (Exception ex)
                    {
                        RuntimeLog.Instance.Exception("Save UserSetting data error,", ex);
                    }
                }
                else
                {
                    if (m_saveTimer != null)
                    {
                        m_saveTimer.Dispose();
                        m_saveTimer = null;
                    }
                }
            }
        }

        private static UserSetting instance = null;
        private static readonly object _accessKey = new object();
        private bool m_bReady = false;
        private string m_UserSettingFilePath = string.Empty;
        UserSettingData m_UserSettingData;
        /// <summary>
        /// Non-null while a save cycle is running. Save checks it so that it never starts a second
        /// timer.
        /// </summary>
        private System.Threading.Timer m_saveTimer = null;
        private bool m_bModify = false;
        /// <summary>
        /// Due time and period of the save timer, in milliseconds.
        /// </summary>
        private int m_saveInterval = 500;
    }
}
