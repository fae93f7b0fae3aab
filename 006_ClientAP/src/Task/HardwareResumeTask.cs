using System;
using System.Diagnostics.CodeAnalysis;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ClientAP.Hardware;

namespace ClientAP.Task
{
    /// <summary>
    /// After the system resumes, the collectors reopen their devices before the next capture.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class HardwareResumeTask : OTask
    {
        private HardwareSampler m_computer;

        public HardwareResumeTask(HardwareSampler computer)
        {
            this.Name = "HardwareResumeTask";
            m_computer = computer;
        }

        protected override void Run()
        {
            try
            {
                m_computer.ResumeFromSuspend();
                RuntimeLog.Instance.Log(LogStatus.Default, "Finish resume hardware collector.");
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Resume hardware collector error,", e);
            }
        }
    }
}
