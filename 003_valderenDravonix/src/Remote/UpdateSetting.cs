/*
 * Reads, checks and writes the XML settings that come with an update package. InitialUpload uses a
 * given file path, while InitialDownload builds the content folder from the download key and
 * update type and loads the file found there. LoadFromString parses the same XML from memory.
 * CheckContent confirms that the named content file exists and matches the recorded checksum, and
 * on the first success it records DownloadFinish and saves. Load failures are logged and replaced
 * by default data, and a static lock shared by all instances guards the loads from a path, Save,
 * the checks and RemoveFolder.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace valderen.Dravonix.Remote
{
    /// <summary>
    /// Contents of the valderenUpdateSetting.cfg file that comes with an update package, stored as XML.
    /// </summary>
    [DataContract]
    public class UpdateSettingData
    {
        [DataMember]
        public int Version { get; set; }
        [DataMember]
        public UpdateType Type { get; set; }
        [DataMember]
        public string ContentFileName { get; set; }
        [DataMember]
        public string ContentChecksum { get; set; }    
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public int BuildVersion { get; set; }
        [DataMember]
        public string BuildKey { get; set; }
        [DataMember]
        public ClientCommandStatus Status { get; set; }  // 記錄是否成功取得檔案
        [DataMember]
        public string Parameter { get; set; }

        public UpdateSettingData()
        {
            // These defaults are also what a failed load falls back to. IsValid rejects them
            // because the type is Default and the file name and checksum are empty.
            Version = 2;
            ContentFileName = String.Empty;
            ContentChecksum = String.Empty;
            Message = String.Empty;
            Type = UpdateType.Default;
            Status = ClientCommandStatus.Default;
            Parameter = string.Empty;
            BuildKey = string.Empty;
        }
    }

    [DataContract]
    public class UpdateSetting
    {
        /// <summary>
        /// The private fields carry DataMember, so the paths, download key and loaded data all
        /// travel through a data contract; the static lock is not part of it.
        /// </summary>
        [DataMember]
        private UpdateSettingData    m_Settings = null;
        [DataMember]
        private string m_csSettingPath = string.Empty;
        [DataMember]
        private string m_csDownloadKey = string.Empty;
        [DataMember]
        private string m_csContentFolder = string.Empty;

        private static readonly object _accessKey = new object();
        
        #region Property

        public string DownloadKey
        {
            get
            {
                return m_csDownloadKey;
            }
        }

        public string ContentFolder
        {
            get
            {
                return m_csContentFolder;
            }
        }

        public UpdateSettingData Data
        {
            get
            {
                // Only reading the reference is locked; changes made through the returned object
                // are not.
                lock (_accessKey)
                {
                    return m_Settings;
                }
            }
        }
        #endregion


        public UpdateSetting()
        {
        }

        #region Load / Save
        // Client
        public void InitialUpload(string csFullPath)
        {
            lock (_accessKey)
            {
                m_csSettingPath = csFullPath;

                LoadData();
            }
        }

        // Server
        public void InitialDownload(UpdateType type, string csKey)
        {
            lock (_accessKey)
            {
                // Maps the update type to a subfolder name, for example EC_USDK4 to "EC-U4". Any
                // type not listed uses "Default".
                string strSettingFolder = "Default";
                switch (type)
                {
                    case UpdateType.BIOS:
                        strSettingFolder = "BIOS";
                        break;

                    case UpdateType.EC:
                        strSettingFolder = "EC";
                        break;   
                        
                    case UpdateType.UPOWER:
                        strSettingFolder = "UPOWER";
                        break;

                    case UpdateType.ClientAP:
                        strSettingFolder = "OCLIENT";
                        break;

                    case UpdateType.EC_USDK4:
                        strSettingFolder = "EC-U4";
                        break;
                }

                m_csDownloadKey = csKey;

                var strFolder = CollectUtil.GetRemoteExtractFolder(m_csDownloadKey);
                // If the extract folder for the key is missing, nothing loads, and ContentFolder
                // and the setting path stay as they were, which is empty on a fresh instance.
                if (Directory.Exists(strFolder))
                {
                    m_csContentFolder = Path.Combine(strFolder, strSettingFolder);
                    m_csSettingPath = Path.Combine(m_csContentFolder, "valderenUpdateSetting.cfg");

                    LoadData();
                }
            }
        }

        private void LoadData()
        {
            try
            {
                // A missing file is not an error: the current data is kept, or default data is
                // used when none was loaded.
                if (File.Exists(m_csSettingPath))
                {
                    StreamReader reader = new StreamReader(m_csSettingPath);
                    String strReader = reader.ReadToEnd();
                    reader.Close();

                    StringReader strReaderForXML = new StringReader(strReader);
                    XmlSerializer xs = new XmlSerializer(typeof(UpdateSettingData));
                    // A parse failure jumps to the catch block, which logs it and leaves
                    // m_Settings unchanged.
                    m_Settings = (UpdateSettingData)xs.Deserialize(strReaderForXML);
                }
            }
            catch (Exception exWrite)
            {
                RuntimeLog.Instance.Exception("Load update setting data error,", exWrite);
            }

            // Makes sure Data is never null after any load, even a failed one.
            if (m_Settings == null)
            {
                m_Settings = new UpdateSettingData();
            }
        }

        /// <summary>
        /// Parses the XML text directly, without a file and without taking the lock. On bad input,
        /// the previous data or the defaults remain.
        /// </summary>
        public void LoadFromString(string csMemory)
        {
            try
            {
                StringReader strReaderForXML = new StringReader(csMemory);
                XmlSerializer xs = new XmlSerializer(typeof(UpdateSettingData));
                m_Settings = (UpdateSettingData)xs.Deserialize(strReaderForXML);
            }
            catch (Exception exWrite)
            {
                RuntimeLog.Instance.Exception("Load update setting data from memory error,", exWrite);
            }

            if (m_Settings == null)
            {
                m_Settings = new UpdateSettingData();
            }
        }

        private void _Save()
        {
            // Callers hold _accessKey. With no data loaded there is nothing to write, so the
            // method returns without touching the file.
            if(m_Settings == null)
            {
                return;
            }

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(UpdateSettingData));
                StringWriter strConf = new StringWriter();
                // Serializing into memory first means a serializer error is caught before the file
                // is opened. The file is then overwritten, not appended to.
                xmlSerializer.Serialize(strConf, m_Settings);

                using (StreamWriter settingFile = new StreamWriter(m_csSettingPath, false))
                {
                    settingFile.Write(strConf.ToString());      // Write to file
                    settingFile.Flush();
                }
            }
            catch (Exception exWrite)
            {
                RuntimeLog.Instance.Exception("Save update setting error,", exWrite);
            }
        }

        public void Save()
        {
            lock (_accessKey)
            {
                _Save();
            }
        }
        #endregion

        #region Check
        public bool CheckContent(UpdateType Type)
        {
            lock (_accessKey)
            {
                bool bCheckResult = false;

                try
                {
                    if (m_Settings == null)
                    {
                        return bCheckResult;
                    }

                    // A package for another update type is rejected before any file is accessed.
                    if (m_Settings.Type != Type)
                    {
                        return bCheckResult;
                    }

                    // Data takes the lock again, which Monitor allows on the thread that already
                    // holds it. With an empty ContentFolder, as after InitialUpload, the file name
                    // resolves against the working directory.
                    var strFullPath = Path.Combine(m_csContentFolder, Data.ContentFileName);
                    if (File.Exists(strFullPath))
                    {
                        var csCheckSum = CollectUtil.FileCheckSum(strFullPath);
                        if (String.CompareOrdinal(csCheckSum, Data.ContentChecksum) == 0)
                        {
                            // Download command 是在 OpDownloadFileBlock 內parsing, 
                            // command 也在那邊更新狀態來保持client/server  status一致
                            // 所以這邊設定則只影響到client端判斷執行command結果
                            if (Data.Status == ClientCommandStatus.Default)
                            {
                                // Only the first successful check writes the file. Later checks
                                // find a status other than Default and just return true.
                                Data.Status = ClientCommandStatus.DownloadFinish;
                                _Save();
                            }
                            bCheckResult = true;
                        }
                        else
                        {
                            // A mismatch is logged with both checksums and the result stays false.
                            // A missing content file also returns false, without any log entry.
                            RuntimeLog.Instance.Log(LogStatus.Critical, "Update file content checksum error, cmd: " + 
                                Data.Type.ToString() + ", checksum: " + csCheckSum + ", setting: " + Data.ContentChecksum + ".");
                        }
                    }

                }
                catch (Exception exCheck)
                {
                    RuntimeLog.Instance.Exception("Check content checksum error,", exCheck);
                }

                return bCheckResult;
            }
        }

        /// <summary>
        /// A fresh default object fails all three conditions: the type is Default and the file name
        /// and checksum are empty.
        /// </summary>
        public bool IsValid()
        {
            lock (_accessKey)
            {
                bool bCheckResult = false;
                if (m_Settings != null)
                {
                    if (m_Settings.Type != UpdateType.Default &&
                        ! String.IsNullOrEmpty(m_Settings.ContentFileName) &&
                        ! String.IsNullOrEmpty(m_Settings.ContentChecksum) )
                    {
                        bCheckResult = true;
                    }
                }

                return bCheckResult;
            }
        }
        #endregion


        /// <summary>
        /// Deletes the whole extract folder for DownloadKey, including every type subfolder. Errors
        /// are logged, not thrown.
        /// </summary>
        public void RemoveFolder()
        {
            lock (_accessKey)
            {
                try
                {
                    var strFolder = CollectUtil.GetRemoteExtractFolder(DownloadKey);
                    if (Directory.Exists(strFolder))
                    {
                        Directory.Delete(strFolder, true);
                    }
                }
                catch (Exception exRemove)
                {
                    RuntimeLog.Instance.Exception("Remove content folder error,", exRemove);
                }
            }
        }
    }
}
