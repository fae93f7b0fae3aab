/*
 * Fetches one battery's monitor history through the shared client and stores it sorted by log time
 * for later readers. Run returns quietly when the client is not valid or has no Info object.
 * Failures are logged and handed to the client's exception handler. Release empties the list and
 * then drops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valderen.Dravonix;
using ShareUILibrary.Task;

namespace ManagerAP.View
{
    public class DumpBatteryHistoryTask : ConnectTask
    {
        public DumpBatteryHistoryTask()
        {
            this.Name = "DumpBatteryHistoryTask";
            this.vHistoryMonitor = new List<BatteryMonitor>();
            // Default of 30 * 1000 = 30000, passed unchanged as the second argument of
            // DumpBatMonitorHistory.
            this.Limit = 30 * 1000;
        }

        public int BatteryID { get; set; }

        public List<BatteryMonitor> vHistoryMonitor { get; set; }

        public int Limit { get; set; }

        protected override void Run()
        {
            if (!valderen.Dravonix.Task.OClient.Instance.CheckValid())
            {
                return;
            }
            var info = valderen.Dravonix.Task.OClient.Instance.Info;
            if (info == null)
            {
                return;
            }
            try
            {
                // Replaces the constructor's empty list; if this call throws, the earlier list
                // stays in place.
                this.vHistoryMonitor = info.DumpBatMonitorHistory(this.BatteryID, this.Limit);
                
                // Ascending by LogTime, so the earliest entry ends up at index 0.
                this.vHistoryMonitor.Sort((x, y) =>
                    {
                        return x.LogTime.CompareTo(y.LogTime);
                    }
                    );
                
                Console.WriteLine("DumpBatteryHistoryTask, result count: " + this.vHistoryMonitor.Count);
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("DumpBatteryHistoryTask error,", ex);
                valderen.Dravonix.Task.OClient.Instance.TakeExecption(ex);
            }
        }

        protected override void Release()
        {
            if (this.vHistoryMonitor != null)
            {
                this.vHistoryMonitor.Clear();
            }
            // After Release the property is null, so anything reading it afterwards must check for
            // null.
            this.vHistoryMonitor = null;
        }
    }
}
