/*
 * Tracks client log transfers per computer, storing each log as ClientLog\<id>.log under the data
 * folder. StreamLogControl keeps one ClientLogItem per computer ID, created on first use, plus a
 * shared gate that lets only one log upload be pending at a time. Each ClientLogItem steps through
 * states: a query for an online computer with a stale log asks for an upload, and the client's
 * registration moves it to waiting. The upload then leads to ready or error, and a successful
 * download returns it to Idle. A log older than a day is also uploaded on a schedule without a
 * query.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace valderen.Dravonix
{
    internal class StreamLogControl
    {
        private readonly object _accessKey = new object();
        /// <summary>
        /// Items are never removed, so each computer's state lives as long as this object.
        /// </summary>
        private Dictionary<int, ClientLogItem> m_mapClientLog = new Dictionary<int, ClientLogItem>();
        /// <summary>
        /// Shared gate that stays WaitUpload from a successful registration until an upload arrives
        /// or 30 seconds pass.
        /// </summary>
        private StreamLogStatus m_controlStatus = StreamLogStatus.Idle;
        private DateTime m_lastLockTime;

        public StreamLogControl()
        {
            IntitalControl();
        }

        private void IntitalControl()
        {
            string csLogFolder = string.Empty;

            csLogFolder = Path.Combine(CollectUtil.GetDataFolder(), "ClientLog");
            if(!Directory.Exists(csLogFolder))
            {
                Directory.CreateDirectory(csLogFolder);
            }
        }

        private ClientLogItem GetLogItem(int ComputerID)
        {
            lock(_accessKey)
            {
                return _getLogItem(ComputerID);
            }
        }

        /// <summary>
        /// The caller must hold _accessKey; methods that already lock it use this so the lookup and
        /// the item call happen under one lock.
        /// </summary>
        private ClientLogItem _getLogItem(int ComputerID)
        {
            ClientLogItem logItem = null;
            if(m_mapClientLog.ContainsKey(ComputerID))
            {
                logItem = m_mapClientLog[ComputerID];
            } else {
                logItem = new ClientLogItem(ComputerID);
                m_mapClientLog.Add(ComputerID, logItem);
            }
            return logItem;
        }

        public StreamLogStatus QueryClientLog(int ComputerID)
        {
            return GetLogItem(ComputerID).QueryClientLog();
        }

        /// <summary>
        /// Registers only while the gate is Idle. While the gate is WaitUpload, a call more than 30
        /// seconds after the lock reopens it but still returns false. For example, if locked at
        /// 10:00:00, a call at 10:00:31 resets the gate and the next call can register.
        /// </summary>
        public bool CheckRegUploadClientLog(int ComputerID)
        {
            bool bRet = false;
            lock (_accessKey)
            {
                if(m_controlStatus == StreamLogStatus.Idle)
                {
                    bRet = _getLogItem(ComputerID).CheckRegUploadClientLog();
                    if(bRet)
                    {
                        m_controlStatus = StreamLogStatus.WaitUpload;
                        m_lastLockTime = DateTime.UtcNow;
                    }
                } else if(m_controlStatus == StreamLogStatus.WaitUpload) {
                    if(Math.Abs((DateTime.UtcNow - m_lastLockTime).TotalSeconds) > 30)
                    {
                        m_controlStatus = StreamLogStatus.Idle;
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// The gate reopens after every upload attempt, whether it succeeded or not.
        /// </summary>
        public UploadStatus UploadClientLog(RemoteFileInfo request)
        {
            UploadStatus result;
            lock(_accessKey)
            {
                result = _getLogItem(request.ComputerID).UploadClientLog(request);
                m_controlStatus = StreamLogStatus.Idle;
            }
            return result;
        }

        public RemoteFileInfo DownloadClientLog(DownloadRequest request)
        {
            return GetLogItem(request.ComputerID).DownloadClientLog(request);
        }

        public void DownloadLogFinish(DownloadRequest request)
        {
            GetLogItem(request.ComputerID).DownloadLogFinish(request);
        }
    }

    internal class ClientLogItem
    {
        private readonly object _accessKey = new object();
        private int m_computerID;
        private StreamLogStatus m_logStatus = StreamLogStatus.Idle;
        private DateTime m_lastUploadTime;
        private int m_uploadErrorCount;

        /// <summary>
        /// Starting from the file's write time keeps a log's age across restarts. With no file, the
        /// time stays at Ticks 0, which IsNeedUpload treats as never uploaded.
        /// </summary>
        public ClientLogItem(int ID)
        {
            m_computerID = ID;
            var logInfo = new FileInfo(GetLogPath());
            if(logInfo.Exists)
            {
                m_lastUploadTime = logInfo.LastWriteTimeUtc;
            }
        }

        /// <summary>
        /// A query wants a log newer than 2 minutes, while a scheduled check wants one newer than a
        /// day. A log uploaded 3 minutes ago makes a query ask again, but not the schedule.
        /// </summary>
        private bool IsNeedUpload(bool bFromQuery)
        {
            bool bResult = false;
            if(m_lastUploadTime.Ticks == 0 || !IsLogFileValid())
            {
                bResult = true;
            } else if(bFromQuery) {
                if((DateTime.UtcNow - m_lastUploadTime).TotalMinutes > 2)
                {
                    bResult = true;
                }
            } else {
                if((DateTime.UtcNow - m_lastUploadTime).TotalDays > 1)
                {
                    bResult = true;
                }
            }
            return bResult;
        }

        private bool IsClientOnline()
        {
            bool bResult = false;
            if(DataManager.Instance.GetComputerInfo(m_computerID).LastMonitor.RunStatus == OperateStatus.Online)
            {
                bResult = true;
            }
            return bResult;
        }

        private bool IsLogFileValid()
        {
            bool bResult = false;
            string csFile = GetLogPath();
            var dravonixFileInfo = new FileInfo(csFile);
            if(dravonixFileInfo.Exists)
            {
                bResult = true;
            }
            return bResult;
        }

        private string GetLogPath()
        {
            return Path.Combine(CollectUtil.GetDataFolder(), string.Format("ClientLog\\{0}.log", m_computerID));
        }

        /// <summary>
        /// An error is reported once and then cleared to Idle. For an online computer with a stale
        /// log, the state moves from Idle to QueryLog, and any later state is kept. Otherwise an
        /// existing file, even an old one from an offline computer, gives ReadyDownload, and no
        /// file gives TransferError.
        /// </summary>
        public StreamLogStatus QueryClientLog()
        {
            StreamLogStatus result = StreamLogStatus.Idle;
            lock (_accessKey)
            {
                if(m_logStatus == StreamLogStatus.TransferError)
                {
                    ResetControl();
                    return StreamLogStatus.TransferError;
                }
                if(IsClientOnline() && IsNeedUpload(true))
                {
                    if(m_logStatus == StreamLogStatus.Idle)
                    {
                        m_logStatus = StreamLogStatus.QueryLog;
                    }
                } else {
                    if(IsLogFileValid())
                    {
                        m_logStatus = StreamLogStatus.ReadyDownload;
                    } else {
                        m_logStatus = StreamLogStatus.TransferError;
                    }
                }
                result = m_logStatus;
            }
            return result;
        }

        private void ResetControl()
        {
            m_logStatus = StreamLogStatus.Idle;
        }

        /// <summary>
        /// QueryLog becomes WaitUpload; in any other state, a log older than a day makes it
        /// ScheduleUpload. Either case returns true.
        /// </summary>
        public bool CheckRegUploadClientLog()
        {
            bool bResult = false;
            lock (_accessKey)
            {
                if(m_logStatus == StreamLogStatus.QueryLog)
                {
                    bResult = true;
                    m_logStatus = StreamLogStatus.WaitUpload;
                } else {
                    if(IsNeedUpload(false))
                    {
                        bResult = true;
                        m_logStatus = StreamLogStatus.ScheduleUpload;
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// After a requested upload, the state becomes ReadyDownload if the write succeeded and the
        /// file exists, else TransferError. A scheduled upload simply returns to Idle.
        /// </summary>
        public UploadStatus UploadClientLog(RemoteFileInfo request)
        {
            lock (_accessKey)
            {
                var result = _UploadClientLog(request);
                if(m_logStatus == StreamLogStatus.WaitUpload)
                {
                    if(IsLogFileValid() && result.Status)
                    {
                        m_logStatus = StreamLogStatus.ReadyDownload;
                    } else {
                        m_logStatus = StreamLogStatus.TransferError;
                    }
                } else if(m_logStatus == StreamLogStatus.ScheduleUpload) {
                    ResetControl();
                }
                return result;
            }
        }

        /// <summary>
        /// FileMode.Create replaces the old log. The upload time moves only on success, and
        /// m_uploadErrorCount counts consecutive failures, reset to 0 by each success.
        /// </summary>
        private UploadStatus _UploadClientLog(RemoteFileInfo request)
        {
            const int buffSize = 65000;
            var result = new UploadStatus();
            bool bFinish = false;
            if(request.FileByteStream == null)
            {
                return result;
            }
            string csOriFilePath = GetLogPath();
            FileStream targetStrem = null;
            Stream sourceStream = request.FileByteStream;
            try {
                using(targetStrem = new FileStream(csOriFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var buffer = new Byte[buffSize];
                    int nSize = 0;
                    while((nSize = sourceStream.Read(buffer, 0, buffSize)) > 0)  
                    {  
                        targetStrem.Write(buffer, 0, nSize);   
                    }  
                }
                m_lastUploadTime = DateTime.UtcNow;
                bFinish = true;
                m_uploadErrorCount = 0;
            } catch (Exception exp) {
                RuntimeLog.Instance.Exception("Upload client log error,", exp);
                bFinish = false;
                m_uploadErrorCount++;
            } finally {
                if(targetStrem != null)
                {
                    targetStrem.Close();
                }
                sourceStream.Close();
            }
            result.Status = bFinish;
            return result;
        }

        /// <summary>
        /// The whole log is copied into memory under the item lock, so an upload cannot overwrite
        /// it mid-read and no file handle stays open. Setting Position to 0 lets the reader start
        /// at the beginning. A missing file is logged, and a result without a stream or ComputerID
        /// is returned.
        /// </summary>
        public RemoteFileInfo DownloadClientLog(DownloadRequest request)
        {
            var result = new RemoteFileInfo();
            try {
                MemoryStream stream = new MemoryStream();
                lock(_accessKey)
                {
                    var path = GetLogPath();
                    var fileInfo = new FileInfo(path);
                    if(!fileInfo.Exists)
                    {
                        throw new FileNotFoundException("File not found", request.FileName);
                    }
                    using(FileStream reader = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        reader.CopyTo(stream);
                    }
                    stream.Position = 0;
                }
                result.FileByteStream = stream;
                result.ComputerID = m_computerID;
            } catch(Exception exp) {
                RuntimeLog.Instance.Exception("Download client log error,", exp);
            }
            return result;
        }

        /// <summary>
        /// A failed download leaves the state as it is, so the client can fetch the log again.
        /// </summary>
        public void DownloadLogFinish(DownloadRequest request)
        {
            lock(_accessKey)
            {
                if(request.DownloadSuccess)
                {
                    ResetControl();
                }
            }
        }
    }
}
