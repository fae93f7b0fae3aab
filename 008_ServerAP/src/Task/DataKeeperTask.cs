/*
 * Runs a DBKeeper archive job as a background ConnectTask and turns Ionic.Zip progress events into
 * a single 0–100 percentage. Run starts the keeper and records Success. Subclasses hook
 * PrepareProgress to attach zip event handlers, and those handlers call MoveNextEntity and
 * UpdateProgress. Cancel and UpdateProgress share a lock, so a cancel request aborts the archive
 * at the next progress event. Release disposes the keeper unless a subclass has taken over that
 * ownership.
 */
using System;

using valderen.Dravonix;
using valderen.Dravonix.DB.Keeper;

using ShareUILibrary;
using ShareUILibrary.Task;

using Ionic.Zip;

namespace ServerAP.Task
{
    public class DataKeeperTask : ConnectTask
    {
        /// <summary>
        /// This lock is static, so every DataKeeperTask and subclass instance shares one lock
        /// object, not just this task.
        /// </summary>
        private static readonly object _operateKey = new object();
        private bool m_bStop = false;
        private int m_saveEntityCount = 0;
        /// <summary>
        /// When true, Release leaves Keeper undisposed, and the code that supplied the keeper must
        /// dispose it.
        /// </summary>
        protected bool m_bStopDispose = false;

        public DataKeeperTask()
        {
            Name = "DataKeeperTask";
        }

        public DBKeeper Keeper { get; set; }
        public bool Success { get; set; }
        public bool Canceled
        {
            get
            {
                return m_bStop;
            }
        }
        public double TotalProgress { get; set; }

        protected virtual void PrepareProgress()
        { 
        }

        /// <summary>
        /// The keeper starts only when it exists, its note type is not Default and the note has
        /// content. In every other case Success stays false. Even a Success result is discarded if
        /// Cancel was called, so a canceled task never reports success.
        /// </summary>
        protected override void Run()
        {
            if (Keeper != null)
            {
                PrepareProgress();
                if (Keeper.Note.Type != KeeperType.Default && Keeper.Note.Length > 0)
                {
                    Keeper.Start();
                    if (m_bStop == false && Keeper.Result == KeeperResult.Success)
                    {
                        Success = true;
                    }
                }
            }
        }

        /// <summary>
        /// Counts each finished .db entry. UpdateProgress uses the count as the number of whole
        /// files already done.
        /// </summary>
        protected void MoveNextEntity(ZipProgressEventArgs e)
        {
            if (Keeper.DBFileCount > 0 && e.CurrentEntry.FileName.Contains(".db"))
            {
                ++m_saveEntityCount;
                RuntimeLog.Instance.Log(LogStatus.Success, "Process keeper entity, name: " + e.CurrentEntry.FileName);
            }
        }

        /// <summary>
        /// Each .db file gets an equal share of 100%. For example, with 4 files the share is 25;
        /// after one file is done and half the bytes of the second are written, progress is 1*25 +
        /// 0.5*25 = 37.5. Entries that are not .db files add nothing to the progress.
        /// </summary>
        protected void UpdateProgress(ZipProgressEventArgs e)
        {
            if (Keeper.DBFileCount > 0 && e.CurrentEntry.FileName.Contains(".db"))
            {
                double fTotalCount = 100.0 / Keeper.DBFileCount;
                TotalProgress = m_saveEntityCount * fTotalCount + (((double)e.BytesTransferred / (double)e.TotalBytesToTransfer) * fTotalCount);
                Progress();
            }
            lock (_operateKey)
            {
                // Checked under the same lock Cancel writes, so a cancel takes effect at the next
                // byte-progress event by stopping the zip operation.
                if (m_bStop)
                {
                    e.Cancel = true;
                }
            }
        }

        protected override void Release()
        {
            if (Keeper != null && m_bStopDispose == false)
                Keeper.Dispose();
        }

        /// <summary>
        /// Both flags are set inside the lock, so UpdateProgress never sees m_bStop set while the
        /// keeper's own flag is still unset.
        /// </summary>
        public void Cancel()
        {
            lock (_operateKey)
            {
                if (Keeper != null)
                    Keeper.Canceled = true;
                m_bStop = true;
            }
        }

    }
}
