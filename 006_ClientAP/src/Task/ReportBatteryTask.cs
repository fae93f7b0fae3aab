using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ClientAP.Hardware;

namespace ClientAP.Task
{
    /// <summary>
    /// Sends the last readings of removed batteries, marked Offline, with the computer's reading.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class ReportBatteryTask : OTask
    {
        private HardwareSampler m_computer;
        private List<BatteryMonitor> m_vBatMonitor;

        public ReportBatteryTask(HardwareSampler computer, List<BatteryMonitor> vBatMonitor)
        {
            this.Name = "ReportBatteryTask";
            m_computer = computer;
            m_vBatMonitor = vBatMonitor;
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
                service.UpdateComputerMonitor(m_computer.Monitor, m_vBatMonitor);
                RuntimeLog.Instance.Log(LogStatus.Default, "Finish report removed battery, count: " + m_vBatMonitor.Count.ToString());
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Report removed battery error,", e);
                OClient.Instance.TakeExecption(e);
            }
        }

        protected override void Release()
        {
            m_vBatMonitor = null;
        }
    }
}
