using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ClientAP.Alarm;

namespace ClientAP.Task
{
    /// <summary>
    /// Downloads update packages from the server's Stream service, one task per command, and
    /// extracts them where UpdateSetting looks for them.
    /// </summary>
    public class UpgradeHelper
    {
        static UpgradeHelper instance = null;
        private static readonly object _accessKey = new object();

        public static UpgradeHelper Instance
        {
            get
            {
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new UpgradeHelper();
                    }
                    return instance;
                }
            }
        }

        private Dictionary<int, CheckUpgradeStatus> m_mapDownload = new Dictionary<int, CheckUpgradeStatus>();
        private bool m_bDebugDownloadError;

        private UpgradeHelper()
        {
        }

        /// <summary>
        /// The next download is reported as failed, to try the error path from the debug menu.
        /// </summary>
        public void SetDebugDownloadError()
        {
            lock (_accessKey)
            {
                m_bDebugDownloadError = true;
            }
        }

        public void StartDownload(int ComputerID, int CommandID, string csDownloadKey)
        {
            lock (_accessKey)
            {
                if (m_mapDownload.ContainsKey(CommandID) && m_mapDownload[CommandID] == CheckUpgradeStatus.Downloading)
                {
                    return;
                }
                m_mapDownload[CommandID] = CheckUpgradeStatus.Prepare;
            }

            DownloadPackageTask task = new DownloadPackageTask(ComputerID, CommandID, csDownloadKey);
            TaskAgent.Instance.DirectRun(task);
        }

        /// <summary>
        /// A command left downloading with no download of this run behind it (the client was
        /// restarted) is reported as failed, so the server offers the file again.
        /// </summary>
        public void CheckDownloading(int CommandID)
        {
            bool bLost = false;
            lock (_accessKey)
            {
                if (!m_mapDownload.ContainsKey(CommandID))
                {
                    bLost = true;
                }
            }

            if (bLost)
            {
                CommandTracker.Instance.UpdateDownloadProgress(CommandID, false, true, "Download interrupted");
            }
        }

        private void SetStatus(int CommandID, CheckUpgradeStatus status)
        {
            lock (_accessKey)
            {
                m_mapDownload[CommandID] = status;
            }
        }

        private bool TakeDebugError()
        {
            lock (_accessKey)
            {
                bool bError = m_bDebugDownloadError;
                m_bDebugDownloadError = false;
                return bError;
            }
        }

        /// <summary>
        /// The package is the file "key.cpk" of the server's download folder; the server streams it
        /// only to the computer it is waiting for.
        /// </summary>
        class DownloadPackageTask : OTask
        {
            int m_computerID;
            int m_commandID;
            string m_csDownloadKey;

            public DownloadPackageTask(int ComputerID, int CommandID, string csDownloadKey)
            {
                Name = "DownloadPackageTask";
                m_computerID = ComputerID;
                m_commandID = CommandID;
                m_csDownloadKey = csDownloadKey;
            }

            protected override void Run()
            {
                UpgradeHelper.Instance.SetStatus(m_commandID, CheckUpgradeStatus.Downloading);

                bool bSuccess = false;
                string csResponse = string.Empty;
                DownloadRequest request = new DownloadRequest();
                request.ComputerID = m_computerID;
                request.FileName = m_csDownloadKey + ".cpk";

                try
                {
                    IonyxStream stream = OClient.Instance.Stream;
                    if (stream == null)
                    {
                        csResponse = "No stream service";
                    }
                    else
                    {
                        RemoteFileInfo fileInfo = stream.DownloadFile(request);
                        if (fileInfo.IsValid())
                        {
                            string csFolder = Path.Combine(CollectUtil.GetDataFolder(), "Download");
                            if (!Directory.Exists(csFolder))
                            {
                                Directory.CreateDirectory(csFolder);
                            }
                            string csPath = Path.Combine(csFolder, request.FileName);
                            using (FileStream target = new FileStream(csPath, FileMode.Create, FileAccess.Write))
                            {
                                fileInfo.FileByteStream.CopyTo(target);
                            }
                            fileInfo.FileByteStream.Close();

                            if (string.CompareOrdinal(CollectUtil.FileCheckSum(csPath), fileInfo.Checksum) == 0 && !UpgradeHelper.Instance.TakeDebugError())
                            {
                                using (ZipFile zip = ZipFile.Read(csPath))
                                {
                                    zip.ExtractAll(CollectUtil.GetRemoteExtractFolder(m_csDownloadKey), ExtractExistingFileAction.OverwriteSilently);
                                }
                                bSuccess = true;
                            }
                            else
                            {
                                csResponse = "Download file checksum error";
                            }
                            File.Delete(csPath);
                        }
                        else
                        {
                            csResponse = fileInfo.Checksum;
                        }

                        request.DownloadSuccess = bSuccess;
                        stream.DownloadFinish(request);
                    }
                }
                catch (Exception e)
                {
                    RuntimeLog.Instance.Exception("Download update package error,", e);
                    csResponse = e.Message;
                    OClient.Instance.TakeExecption(e);
                }

                RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Finish download update package, command id: {0}, success: {1}.", m_commandID.ToString(), bSuccess.ToString()));
                UpgradeHelper.Instance.SetStatus(m_commandID, bSuccess ? CheckUpgradeStatus.ReadyInstall : CheckUpgradeStatus.DownloadError);
                CommandTracker.Instance.UpdateDownloadProgress(m_commandID, bSuccess, true, csResponse);
            }
        }
    }
}
