/*
 * Brings the client up once. It waits for the hardware service to report ready, initializes the
 * sampler and takes a first sample, then initializes the command and alarm trackers with that
 * sampler. Finally it logs the elapsed time with version details. Computer must be set before Run,
 * and any exception stops the remaining steps and is logged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using valderen.Hardware;
using valderen.Dravonix;
using ClientAP.Alarm;
using ClientAP.Hardware;
using ShareUILibrary.Task;

namespace ClientAP.Task
{
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    class StartClientTask : ConnectTask
    {
        public StartClientTask()
        {
            this.Name = "StartClientTask";
        }

        public HardwareSampler Computer
        {
            get;
            set;
        }

        protected override void Run()
        {
            try
            {
                DateTime t1 = DateTime.UtcNow;

                // Waiting returns even on timeout, so initialization continues whether or not the
                // hardware reported ready.
                WaitService();
                this.Computer.Initial();
                this.Computer.DoSampler();
                CommandTracker.Instance.Initial(this.Computer);
                Alarm2Tracker.Instance.Initial(this.Computer);

                DateTime t2 = DateTime.UtcNow;
                RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Finish start client, duration: {0}, dravonix: {1}, bios: {2}, ec: {3}, sdk: {4}", (t2 - t1).ToString(), CollectUtil.GetVersion(), this.Computer.Info.BIOSVersion, this.Computer.Info.ECVersion, this.Computer.Info.ECSDKVersion));
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Start client task error,", e);
            }
        }

        /// <summary>
        /// Polls every 2 seconds, up to 30 times, which is about 60 seconds. The logged count is
        /// the number of tries remaining: ready on the third poll logs 28. Only a full timeout
        /// leaves the counter at zero and logs the warning.
        /// </summary>
        private void WaitService()
        {
            try
            {
                int timeout = 30;
                while (timeout > 0)
                {
                    System.Threading.Thread.Sleep(2000);
                    if (HardwareProxy.Instance.CheckValid(false))
                    {
                        if (HardwareProxy.Instance.Channel.IsHardwareReady())
                        {
                            RuntimeLog.Instance.Log(LogStatus.Default, "Service response hardware ready, count: " + timeout);
                            break;
                        }
                    }
                    timeout--;
                }
                if (timeout == 0)
                {
                    RuntimeLog.Instance.Log(LogStatus.Warning, "Failed to wait SDK response");
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Wait client service initialed error,", e);
            }
        }

        protected override void Release()
        {
        }
    }
}
