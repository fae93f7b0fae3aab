using System.Diagnostics.CodeAnalysis;
using ClientAP.Hardware;
using ShareUILibrary.Task;

namespace ClientAP.Task
{
    /// <summary>
    /// One sampling pass of the computer and its batteries. The window reads the new values when
    /// the task notifies it.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class HardwareCaptureTask : ConnectTask
    {
        private HardwareSampler m_computer;

        public HardwareCaptureTask(HardwareSampler computer)
        {
            this.Name = "HardwareCaptureTask";
            m_computer = computer;
        }

        /// <summary>
        /// Set when a report to the server should follow this capture.
        /// </summary>
        public bool CreateReport
        {
            get;
            set;
        }

        protected override void Run()
        {
            if (m_computer == null)
            {
                return;
            }

            m_computer.DoSampler();
        }
    }
}
