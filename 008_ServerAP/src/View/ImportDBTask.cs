/*
 * Specializes DataKeeperTask to restore a database by extracting a keeper archive. It routes zip
 * extraction events into the base class progress counters and logs the start and end of
 * extraction.
 */
using System;

using valderen.Dravonix;
using valderen.Dravonix.DB.Keeper;
using ServerAP.Task;

using Ionic.Zip;
namespace ServerAP.View
{
    public class ImportDBTask : DataKeeperTask
    {
        public ImportDBTask()
        {
            Name = "ImportDBTask";
            // The import view owns the DBRecovery keeper and disposes it itself, so Release must
            // not dispose it.
            m_bStopDispose = true;
        }
        /// <summary>
        /// Run calls this before Keeper.Start, so the handler is attached before any extraction
        /// event fires.
        /// </summary>
        protected override void PrepareProgress()
        {
            if (Keeper != null)
                Keeper.ZipCore.ExtractProgress += new EventHandler<ExtractProgressEventArgs>(ImportProgress);
        }

        /// <summary>
        /// Finished entries advance the file count, and bytes-written events update the percentage
        /// and check for cancellation. Other event types are ignored.
        /// </summary>
        public void ImportProgress(object sender, ExtractProgressEventArgs e)
        {
            if (e.EventType == ZipProgressEventType.Extracting_BeforeExtractAll)
            {
                RuntimeLog.Instance.Log(LogStatus.Success, "Start extract database, name: " + e.ArchiveName);
                return;
            }
            else if (e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
            {
                MoveNextEntity(e);
                return;
            }
            else if (e.EventType == ZipProgressEventType.Extracting_EntryBytesWritten)
            {
                UpdateProgress(e);
                return;
            }
            else if (e.EventType == ZipProgressEventType.Extracting_AfterExtractAll)
            {
                RuntimeLog.Instance.Log(LogStatus.Success, "Complete extract database, name: " + e.ArchiveName);
            }
        }
    }

}
