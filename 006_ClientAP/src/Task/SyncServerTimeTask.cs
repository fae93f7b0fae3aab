/*
 * Fetches the server's current time into ServerTime when the client and collect service are
 * available; query failures are logged and not rethrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ShareUILibrary.Task;

namespace ClientAP.Task
{
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class SyncServerTimeTask : ConnectTask
    {
        public SyncServerTimeTask()
        {
            this.Name = "SyncServerTimeTask";
            // Stays at the default DateTime when the run returns early or the query fails.
            this.ServerTime = new DateTime();
        }

        public DateTime ServerTime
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

            IonyxCollect service = OClient.Instance.Collect;
            if (service == null)
            {
                return;
            }

            try
            {
                this.ServerTime = service.QueryServerTime();
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Sync server time failed:", e);
            }
        }
    }
}
