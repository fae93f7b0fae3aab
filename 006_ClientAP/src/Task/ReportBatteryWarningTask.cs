/*
 * Sends one battery warning to the collect service when the client is valid and a service is
 * available. The single WarningItem is wrapped in a list because ReportWarning takes a list. A
 * null WarningItem makes the run do nothing, and any exception from the call is logged and not
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using valderen.Dravonix;
using valderen.Dravonix.Export;
using valderen.Dravonix.Task;

namespace ClientAP.Task
{
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class ReportBatteryWarningTask : OTask
    {
        public ReportBatteryWarningTask()
        {
            Name = "ReportBatteryWarningTask";
        }

        /// <summary>
        /// Set before the task runs; Run reads it once, reports it and logs its BatteryID after the
        /// call returns.
        /// </summary>
        public BatteryWarningItem WarningItem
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
                if (WarningItem != null)
                {
                    List<BatteryWarningItem> vWarningItem = new List<BatteryWarningItem>();
                    vWarningItem.Add(WarningItem);
                    service.ReportWarning(vWarningItem);
                    RuntimeLog.Instance.Log(LogStatus.Default, "Finish send warning event to server, BatID: " + WarningItem.BatteryID);
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Update connect device error,", e);
            }
        }

        protected override void Release()
        {
        }
    };
}
