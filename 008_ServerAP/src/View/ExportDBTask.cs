/*
 * Export task whose progress comes from the zip archive being written: PrepareProgress subscribes
 * SaveProgress to the keeper's ZipCore events, and SaveProgress logs the start and end of
 * compression while passing each finished entry to MoveNextEntity and each bytes-read event to
 * UpdateProgress of the base task.
 */
using Ionic.Zip;
using ServerAP.Task;

namespace ServerAP.View
{
    public class ExportDBTask : DataKeeperTask
    {
        public ExportDBTask()
        {
            Name = "ExportDBTask";
        }

        /// <summary>
        /// Without a Keeper no handler is attached and the task reports no progress.
        /// </summary>
        protected override void PrepareProgress()
        {
            if (Keeper != null)
            {
                Keeper.ZipCore.SaveProgress += SaveProgress;
            }
        }

        public void SaveProgress(object sender, SaveProgressEventArgs e)
        {
            if (e.EventType == ZipProgressEventType.Saving_Started)
            {
                valderen.Dravonix.RuntimeLog.Instance.Log(valderen.Dravonix.LogStatus.Default, "Start compress database, name: " + e.ArchiveName);
            }
            else if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
            {
                MoveNextEntity(e);
            }
            else if (e.EventType == ZipProgressEventType.Saving_EntryBytesRead)
            {
                UpdateProgress(e);
            }
            else if (e.EventType == ZipProgressEventType.Saving_Completed)
            {
                valderen.Dravonix.RuntimeLog.Instance.Log(valderen.Dravonix.LogStatus.Default, "Complete compress database, name: " + e.ArchiveName);
            }
        }
    }
}
