using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using Ionic.Zip;
using valderen.Dravonix.DB;
using LanguagePack;

namespace valderen.Dravonix
{
    internal class StreamControl
    {
        private DBAccess m_dbAccess;
        /// <summary>
        /// Guards the wait slot, stream status and upgrade info. It is also taken inside
        /// _downloadKey, through ProcessStatus. ReloadUpgradeInfo re-enters it while
        /// CheckV1ClientDownload already holds it, which a C# lock allows on the same thread.
        /// </summary>
        private readonly object _accessKey = new object();
        private readonly object _uploadKey = new object();
        /// <summary>
        /// Held while a download-folder file is opened for reading or overwritten by a verified
        /// upload, so those two steps never overlap.
        /// </summary>
        private readonly object _downloadKey = new object();
        private ClientUpgradeInfo m_upgradeInfo = new ClientUpgradeInfo();
        private RemoteControl m_remoteControl;
        /// <summary>
        /// Set by CheckRemoteControl and cleared by FinishRemoteControl; PrepareClientDownload acts
        /// only while it is non-null with an empty Content list.
        /// </summary>
        private RemotePack m_remotePack;
        private StreamStatus m_streamStatus = StreamStatus.Idle;
        /// <summary>
        /// Computer that owns the download slot, 0 when the slot is free.
        /// </summary>
        private int m_waitComputer;
        /// <summary>
        /// UTC grant time of the slot, used both for the 2-second retry gap and for the 2.5-minute
        /// stale-slot timeout. This field and m_lastDownloadTime start at DateTime's default, far
        /// enough in the past to pass the gap check.
        /// </summary>
        private DateTime m_waitTime;
        private DateTime m_lastDownloadTime;
        private int m_delayDownloadSeconds = 2;

        public StreamStatus ProcessStatus
        { 
            get {
                lock(_accessKey)
                {
                    return m_streamStatus;
                }
            }
            set {
                lock(_accessKey)
                {
                    m_streamStatus = value;
                }
            }
        }

        public RemotePack ControlPack
        {
            get {
                return m_remotePack;
            }
        }

        /// <summary>
        /// Creates both stream folders and loads info from any setup program already present. No
        /// RemoteControl is set yet, so SetupRemote must run before the methods that call
        /// m_remoteControl without a null check.
        /// </summary>
        public StreamControl(DBAccess db)
        {
            m_dbAccess = db;
            GetFolder(true);
            GetFolder(false);
            ReloadUpgradeInfo();
        }

        public void SetupRemote(RemoteControl control)
        {
            m_remoteControl = control;
        }

        /// <summary>
        /// Serves a download-folder file to the slot owner only. Errors come back as text in
        /// Checksum, with an empty MemoryStream and no name or length. On success the FileStream is
        /// returned open and is not closed here.
        /// </summary>
        public RemoteFileInfo DownloadFile(DownloadRequest request)
        {
            lock(_downloadKey)
            {
                var result = new RemoteFileInfo();
                result.FileByteStream = new MemoryStream();

                try {
                    // After DownloadFinish or a timeout the owner is 0, so requests are refused
                    // until PrepareClientDownload grants the slot again.
                    if(request.ComputerID != m_waitComputer)
                    {
                        RuntimeLog.Instance.Log(LogStatus.Warning, "Detect download error with mismatch computer id: " + request.ComputerID);
                        result.Checksum = "File download index not matched!";
                        return result;
                    }
                    ProcessStatus = StreamStatus.Downloading;
                    var path = CombineInFolder(GetFolder(false), request.FileName);
                    if(path == null)
                    {
                        result.Checksum = "File not found!";
                        return result;
                    }
                    var fileInfo = new FileInfo(path);
                    if(!fileInfo.Exists)
                    {
                        result.Checksum = "File not found!";
                        return result;
                    }
                    var checksum = CollectUtil.FileCheckSum(path);
                    var stream = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read);
                    result.FileName = request.FileName;
                    result.Length = fileInfo.Length;
                    result.Version = GetCurrentVersion();
                    result.Checksum = checksum;
                    result.FileByteStream = stream;
                    RuntimeLog.Instance.Log(LogStatus.Success, string.Format("Response client file stream, ID: {0}.", request.ComputerID));
                } catch(Exception exp) {
                    RuntimeLog.Instance.Exception("Download file error,", exp);
                }
                return result;
            }
        }

        /// <summary>
        /// Serves Dravonix.zip without any slot check. If the file is missing, the exception is
        /// logged and a result without a stream is returned.
        /// </summary>
        public RemoteFileInfo DownloadDatabaseFile()
        {
            lock(_downloadKey)
            {
                var result = new RemoteFileInfo();

                try {
                    var path = Path.Combine(GetFolder(false), "Dravonix.zip");
                    var fileInfo = new FileInfo(path);
                    if(!fileInfo.Exists)
                    {
                        throw new FileNotFoundException("File not found", "Dravonix.zip");
                    }
                    var stream = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read);
                    result.FileName = fileInfo.Name;
                    result.Length = fileInfo.Length;
                    result.FileByteStream = stream;
                } catch(Exception exp) {
                    RuntimeLog.Instance.Exception("Download database file error,", exp);
                }
                return result;
            }
        }

        /// <summary>
        /// Once the zip is removed, DownloadDatabaseFile fails until a new one is placed in the
        /// download folder.
        /// </summary>
        public void DownloadDatabaseFinish()
        {
            lock(_accessKey)
            {
                try{
                    var path = Path.Combine(GetFolder(false), "Dravonix.zip");
                    var fileInfo = new FileInfo(path);
                    if(fileInfo.Exists)
                    {
                        File.Delete(path);
                    }
                } catch(Exception exp) {
                    RuntimeLog.Instance.Exception("Delete compressed database file error,", exp);
                }
            }
        }

        /// <summary>
        /// Works in two stages: the stream is copied into the upload folder under _uploadKey, then
        /// under _downloadKey the copy is checksum-verified and moved to the download folder.
        /// Status is set true only when both stages succeed. A null stream, a name outside the
        /// upload folder, a copy error or a checksum mismatch each return the default result.
        /// </summary>
        public UploadStatus UploadFile(RemoteFileInfo request)
        {
            const int buffSize = 65000;
            var result = new UploadStatus();
            bool bFinish = false;
            if(request.FileByteStream == null)
            {
                return result;
            }
            string csOriFilePath = CombineInFolder(GetFolder(true), request.FileName);
            if(csOriFilePath == null)
            {
                return result;
            }
            lock(_uploadKey)
            {
                FileStream targetStrem = null;
                Stream sourceStream = request.FileByteStream;
                try {
                    if(new FileInfo(csOriFilePath).Exists)
                    {
                        File.Delete(csOriFilePath);
                        RuntimeLog.Instance.Log(LogStatus.Warning, "Delete previous upload file, path: " + csOriFilePath);
                    }
                    using(targetStrem = new FileStream(csOriFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        var buffer = new Byte[buffSize];
                        int nSize = 0;
                        // Read may return fewer bytes than asked, so a 150000-byte upload can
                        // arrive as 65000, 65000 and 20000; the loop ends when Read returns 0.
                        while((nSize = sourceStream.Read(buffer, 0, buffSize)) > 0)  
                        {  
                            targetStrem.Write(buffer, 0, nSize);   
                        }  
                    }
                    bFinish = true;
                } catch (Exception exp) {
                    RuntimeLog.Instance.Exception("Upload file error,", exp);
                    bFinish = false;
                } finally {
                    if(targetStrem != null)
                    {
                        targetStrem.Close();
                    }
                    // The request stream is closed whether or not the copy worked.
                    sourceStream.Close();
                }
            }
            if(bFinish)
            {
                lock(_downloadKey)
                {
                    if(CheckUploadResult(request, csOriFilePath))
                    {
                        result.Status = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the folder on demand, which is how both folders come back after ResetUpgrade
        /// deletes the whole Stream tree.
        /// </summary>
        private string GetFolder(bool bUpload)
        {
            string csFolder = string.Empty;
            string csRootFolder = CollectUtil.GetDataFolder();

            if(bUpload)
            {
                csFolder = Path.Combine(csRootFolder, "Stream\\upload");
            } else {
                csFolder = Path.Combine(csRootFolder, "Stream\\download");
            }
            if(!Directory.Exists(csFolder))
            {
                Directory.CreateDirectory(csFolder);
            }
            return csFolder;
        }

        /// <summary>
        /// Returns the full path only if it lies inside the folder, else null. The base ends in
        /// exactly one separator, so a sibling such as download2 fails a prefix test meant for
        /// download. A name that resolves to the folder itself, like ".", is also rejected. A
        /// rooted name replaces the folder in Path.Combine and must then point inside it. Case is
        /// ignored in the comparison.
        /// </summary>
        private static string CombineInFolder(string csFolder, string csFileName)
        {
            string csBase = Path.GetFullPath(csFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string csPath = Path.GetFullPath(Path.Combine(csFolder, csFileName));
            if(!csPath.StartsWith(csBase, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return csPath;
        }

        /// <summary>
        /// When the uploaded file's checksum equals the one the client sent, the file overwrites
        /// any same-named file in the download folder and the upload copy is deleted. On a mismatch
        /// the file stays in the upload folder. Mismatches and logged exceptions both return false.
        /// </summary>
        private bool CheckUploadResult(RemoteFileInfo request, String csFilePath)
        {
            bool bStatus = false;
            try {
                if(CollectUtil.FileCheckSum(csFilePath) == request.Checksum)
                {
                    string csTarFilePath = CombineInFolder(GetFolder(false), request.FileName);
                    if(csTarFilePath == null)
                    {
                        return bStatus;
                    }
                    File.Copy(csFilePath, csTarFilePath, true);
                    File.Delete(csFilePath);
                    bStatus = true;
                }
            } catch (Exception exp) {
                RuntimeLog.Instance.Exception("Check upload result error,", exp);
            }
            return bStatus;
        }

        /// <summary>
        /// Runs when m_remoteControl.IsUpgradeForV1Client returns true for the given computers. The
        /// first entry in &lt;key&gt;.cpk whose name contains the setup program name is extracted
        /// with its stored path, which the code expects under OCLIENT. That file is copied to the
        /// download folder root and the extracted folder is deleted before upgrade info is
        /// reloaded. A missing .cpk returns quietly; other failures are logged.
        /// </summary>
        public void CheckV1ClientDownload(string csFileKey, List<int> vComputers)
        {
            lock(_accessKey)
            {
                try{
                    if(!m_remoteControl.IsUpgradeForV1Client(vComputers))
                    {
                        return;
                    }
                    string csFileName = csFileKey + ".cpk";
                    string csRemPath = GetFolder(false);
                    string csDownloadPath = Path.Combine(csRemPath, csFileName);
                    if(!File.Exists(csDownloadPath))
                    {
                        return;
                    }
                    using (ZipFile zip = ZipFile.Read(csDownloadPath)) 
                    {
                        foreach (ZipEntry info in zip) 
                        {
                            if(info.FileName.Contains(@"DravonixClientSetup.exe"))
                            {
                                info.Extract(csRemPath, ExtractExistingFileAction.OverwriteSilently);
                                string csExtractFolder = Path.Combine(csRemPath, "OCLIENT");
                                string csSourceFile = Path.Combine(csExtractFolder, "DravonixClientSetup.exe");
                                if(File.Exists(csSourceFile))
                                {
                                    File.Copy(csSourceFile, Path.Combine(csRemPath, "DravonixClientSetup.exe"), true);
                                }
                                Directory.Delete(csExtractFolder, true);
                                RuntimeLog.Instance.Log(LogStatus.Success, "Finish unpack DRAVONIX Client update file");
                                ReloadUpgradeInfo();
                                break;
                            }
                        }
                    }
                } catch(Exception exp) {
                    RuntimeLog.Instance.Exception("Check v1 client download error,", exp);
                }
            }
        }

        /// <summary>
        /// Without a request it reads DravonixClientSetup.exe from the download folder and computes
        /// its checksum, returning with no change if the file is absent; a request supplies the
        /// name and checksum instead. Major, minor and build come from the file's product version,
        /// so 2, 1 and 345 give version "2.1.345". RemoteControl, if set, is then told to reload.
        /// </summary>
        private void ReloadUpgradeInfo(RemoteFileInfo request = null)
        {
            try{
                string csFileName = "DravonixClientSetup.exe";
                if(request != null)
                {
                    csFileName = request.FileName;
                }
                string csTarFile = Path.Combine(GetFolder(false), csFileName);
                if(request == null)
                {
                    FileInfo fileInfo = new FileInfo(csTarFile);
                    if(!fileInfo.Exists)
                    {
                        return;
                    }
                    request = new RemoteFileInfo();
                    request.FileName = csFileName;
                    request.Checksum = CollectUtil.FileCheckSum(csTarFile);
                }
                if(request != null)
                {
                    lock (_accessKey)
                    {
                        m_upgradeInfo.FileName = request.FileName;
                        m_upgradeInfo.Checksum = request.Checksum;

                        FileVersionInfo info = FileVersionInfo.GetVersionInfo(csTarFile);
                        m_upgradeInfo.Major = info.ProductMajorPart;
                        m_upgradeInfo.Minor = info.ProductMinorPart;
                        m_upgradeInfo.Build = info.ProductBuildPart;
                        if(m_remoteControl != null)
                        {
                            m_remoteControl.ProcInfoReload();
                        }
                        string csMsg = "Reload upgrade file success, version: " + GetCurrentVersion();
                        RuntimeLog.Instance.Log(LogStatus.Success, csMsg);
                    }
                }
            } catch(Exception exp) {
                RuntimeLog.Instance.Exception("Reload upgrade info error,", exp);
            }
        }

        private string GetCurrentVersion()
        {
            return string.Format("{0}.{1}.{2}", m_upgradeInfo.Major, m_upgradeInfo.Minor, m_upgradeInfo.Build);
        }

        public ClientUpgradeInfo QueryCurrentUpgrade()
        {
            lock (_accessKey)
            {
                return m_upgradeInfo;
            }
        }

        /// <summary>
        /// Deletes the Stream tree with both folders and their files, then clears the upgrade info,
        /// sets the status to Idle and lets RemoteControl reload.
        /// </summary>
        public void ResetUpgrade()
        {
            lock (_accessKey)
            {
                try{
                    string csRootFolder = CollectUtil.GetDataFolder();
                    string csClientStream = Path.Combine(csRootFolder, "Stream");
                    if(Directory.Exists(csClientStream))
                    {
                        Directory.Delete(csClientStream, true);
                    }
                    m_upgradeInfo = new ClientUpgradeInfo();
                    m_streamStatus = StreamStatus.Idle;
                    if(m_remoteControl != null)
                    {
                        m_remoteControl.ProcInfoReload();
                    }
                } catch(Exception exp) {
                    RuntimeLog.Instance.Exception("Reset upgrade info error,", exp);
                }
            }
        }

        /// <summary>
        /// Returns NeedWait within 2 seconds of the last finished download or the last grant.
        /// Otherwise it acts only while a remote pack with empty Content is set, picking the setup
        /// program for a V1 upgrade or else &lt;downloadKey&gt;.cpk. If that file exists, it
        /// records the computer, time and WaitConnect status and returns Ok. With no such pack it
        /// returns Default and changes nothing.
        /// </summary>
        public PrepareDownloadStatus PrepareClientDownload(int ComputerID, string downloadKey, bool bUpgradeClient)
        {
            lock(_accessKey)
            {
                PrepareDownloadStatus result = PrepareDownloadStatus.Default;
                try{
                    DateTime current = DateTime.UtcNow;
                    // For example, a download finished at 10:00:00.0 and this call at 10:00:01.5
                    // give 1.5 < 2, so the result is NeedWait. Math.Abs makes a timestamp that
                    // lies ahead of the clock count as recent too.
                    if(Math.Abs((current - m_lastDownloadTime).TotalSeconds) < m_delayDownloadSeconds || Math.Abs((current - m_waitTime).TotalSeconds) < m_delayDownloadSeconds )
                    {
                        if(Config.Instance.Data.ShowAdvanceMode)
                        {
                            RuntimeLog.Instance.Log(LogStatus.Warning, string.Format("Delay wait for download file lock, stream id: {0}, computer id: {1}.", m_waitComputer, ComputerID));
                        }
                        result = PrepareDownloadStatus.NeedWait;
                        return result;
                    }
                    if(m_remotePack != null && m_remotePack.Content.Count == 0)
                    {
                        List<int> vComputers = new List<int>();
                        vComputers.Add(ComputerID);
                        string path = string.Empty;
                        bool bUpgradeV1Client = false;

                        if(bUpgradeClient && m_remoteControl.IsUpgradeForV1Client(vComputers))
                        {
                            bUpgradeV1Client = true;
                            path = Path.Combine(GetFolder(false), "DravonixClientSetup.exe");
                        } else {
                            path = Path.Combine(GetFolder(false), downloadKey + ".cpk");
                        }
                        if(File.Exists(path))
                        {
                            if(bUpgradeV1Client)
                            {
                                // For a V1 upgrade, a download pack is created for this computer
                                // and m_remotePack is refreshed before the slot is granted.
                                m_remoteControl.CreateDownloadPack(ComputerID);
                                CheckRemoteControl(ComputerID);
                            }
                            m_waitComputer = ComputerID;
                            m_streamStatus = StreamStatus.WaitConnect;
                            m_waitTime = current;
                            result = PrepareDownloadStatus.Ok;
                            RuntimeLog.Instance.Log(LogStatus.Success, string.Format("Wait for client download, computer id: {0}.", m_waitComputer));
                        } else {
                            RuntimeLog.Instance.Log(LogStatus.Warning, string.Format("Remote update file not found, skip download, computer id: {0}, path: {1}.", m_waitComputer, path));
                            result = PrepareDownloadStatus.FileNotFound;
                        }
                    }
                } catch (Exception exp) {
                    RuntimeLog.Instance.Exception("Prepare client download error,", exp);
                    result = PrepareDownloadStatus.Exception;
                }
                return result;
            }
        }
        /// <summary>
        /// Returns false once RemoteControl reports 3 or more downloads for the computer: a count
        /// of 2 allows another download, 3 does not. With no RemoteControl it returns true.
        /// </summary>
        public bool CheckDownloadCount(int ComputerID)
        {
            lock(_accessKey)
            {
                bool bResult = true;
                if(m_remoteControl != null)
                {
                    if(m_remoteControl.GetDownloadCount(ComputerID) >= 3)
                    {
                        bResult = false;
                    }
                }
                return bResult;
            }
        }
        /// <summary>
        /// Frees a slot not finished within 2.5 minutes of its grant. Granted at 10:00:00 and
        /// checked at 10:02:31, about 2.52 minutes later, the owner is cleared and the status goes
        /// to Idle; checked at 10:02:29, nothing changes. m_lastDownloadTime is untouched, so the
        /// next grant is not delayed.
        /// </summary>
        public void CheckDownloadLock()
        {
            lock(_accessKey)
            {
                if(m_streamStatus != StreamStatus.Idle)
                {
                    DateTime current = DateTime.UtcNow;
                    if(Math.Abs((current - m_waitTime).TotalMinutes) > 2.5)
                    {
                        RuntimeLog.Instance.Log(LogStatus.Warning, string.Format("Reset stream download lock, previous computer id: {0}.", m_waitComputer));
                        m_waitComputer = 0;
                        m_streamStatus = StreamStatus.Idle;
                    }
                }
            }
        }

        /// <summary>
        /// Only the slot owner's report counts. Upgrade downloads pass the success flag and the
        /// cached build to RemoteControl. Setting m_lastDownloadTime starts the 2-second gap before
        /// the next grant.
        /// </summary>
        public void DownloadFinish(DownloadRequest request, bool bUpgradeClient)
        {
            lock (_accessKey)
            {
                if(request.ComputerID == m_waitComputer)
                {
                    if(m_remoteControl != null & bUpgradeClient)
                    {
                        m_remoteControl.ProcStreamFinish(request.ComputerID, request.DownloadSuccess, m_upgradeInfo.Build);
                    }
                    m_waitComputer = 0;
                    m_lastDownloadTime = DateTime.UtcNow;
                    m_streamStatus = StreamStatus.Idle;
                    RuntimeLog.Instance.Log(LogStatus.Success, string.Format("Download remote file finished, computer id: {0}, success: {1}.", request.ComputerID, request.DownloadSuccess));
                }
            }
        }

        /// <summary>
        /// With no RemoteControl, or on an exception, a new SyncClientStatus is returned.
        /// </summary>
        public SyncClientStatus QuerySyncProgress()
        {
            try{
                lock (_accessKey)
                {
                    if(m_remoteControl != null)
                    {
                        return m_remoteControl.CheckStreamSyncResult(m_upgradeInfo.Build);
                    }
                }
            } catch(Exception exp) {
                RuntimeLog.Instance.Exception("Query sync progress error,", exp);
            }
            return new SyncClientStatus();
        }

        public void CheckRemoteControl(int ComputerID)
        {
            m_remotePack = m_remoteControl.CheckControlCmd(ComputerID);
        }

        /// <summary>
        /// With no pack set, PrepareClientDownload returns Default until CheckRemoteControl sets
        /// one again.
        /// </summary>
        public void FinishRemoteControl()
        {
            m_remotePack = null;
            m_remoteControl.FinishRemoteControl();
        }

        public bool IsV1Client(int ComputerID)
        {
            List<int> vComputers = new List<int>();
            vComputers.Add(ComputerID);
            return m_remoteControl.IsUpgradeForV1Client(vComputers);
        }
    }
}
