/*
 * Uploads the compressed client log to the server's stream service for one computer ID.
 * GenUploadTask builds the task and hands it to TaskAgent.DirectRun. Run skips the upload when the
 * client is invalid, when no stream service exists, or when the compressed log is null or empty.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ShareUILibrary.Task;

namespace ClientAP.Task
{
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class UploadClientLogTask : ConnectTask
    {
        /// <summary>
        /// The computer ID is copied onto the task, and Run puts it on the uploaded file info.
        /// </summary>
        public static void GenUploadTask(int ComputerID)
        {            
            UploadClientLogTask task = new UploadClientLogTask();
            task.ComputerID = ComputerID;
            TaskAgent.Instance.DirectRun(task);            
        }
        
        public UploadClientLogTask()
        {
            this.Name = "UploadClientLogTask";
        }
        
        public int ComputerID
        {
            get;
            set;
        }

        protected override void Run()
        {
            if (!OClient.Instance.CheckValid())
            {
                return;
            }

            if (OClient.Instance.Stream == null)
            {
                return;
            }

            try
            {
                byte[] logData = RuntimeLog.Instance.CompressLog();
                if ((logData != null) && (logData.Length > 0))
                {
                    // The memory stream wraps the compressed bytes and is disposed once the upload
                    // call returns or throws.
                    using (MemoryStream byteStream = new MemoryStream(logData))
                    {
                        RemoteFileInfo fileInfo = new RemoteFileInfo();
                        fileInfo.FileByteStream = byteStream;
                        fileInfo.ComputerID = ComputerID;
                        System.Threading.Thread.Sleep(1000);
                        OClient.Instance.Stream.UploadClientLog(fileInfo);
                        RuntimeLog.Instance.Log(LogStatus.Default, "Finish upload client log file.");
                    }
                }
            }
            catch (Exception e)
            {
                // Upload errors are only logged; the task does not retry.
                RuntimeLog.Instance.Exception("Upload client log error,", e);
            }
        }
    }
}
