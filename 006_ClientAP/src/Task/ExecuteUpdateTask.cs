using System;
using System.Diagnostics.CodeAnalysis;
using valderen.Hardware;
using valderen.Dravonix;
using valderen.Dravonix.Remote;
using valderen.Dravonix.Task;
using ClientAP.Alarm;
using ClientAP.View;

namespace ClientAP.Task
{
    /// <summary>
    /// Starts a downloaded update package in the local hardware service. Firmware updates lock the
    /// client behind the full-screen progress window until the service reports the end.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class ExecuteUpdateTask : OTask
    {
        public ExecuteUpdateTask()
        {
            this.Name = "ExecuteUpdateTask";
        }

        public UpdateSetting cfg { get; set; }

        public int cmdId { get; set; }

        /// <summary>
        /// Shown before the client itself is replaced by a client update.
        /// </summary>
        public string showMessage { get; set; }

        /// <summary>
        /// The command's response while the update runs.
        /// </summary>
        public string updateMessage { get; set; }

        protected override void Run()
        {
            try
            {
                CommandTracker.Instance.UpdateCommandStatus(cmdId, ClientCommandStatus.Updating, updateMessage);
                CommandTracker.Instance.RemoteUpdating = true;

                switch (cfg.Data.Type)
                {
                    case UpdateType.BIOS:
                        ClientWnd.Instance.Window.LockForRemoteUpdate(true);
                        ClientWnd.Instance.Window.ShowFullScreen(cmdId, FullScreenType.UpdateBIOS);
                        break;
                    case UpdateType.EC:
                        ClientWnd.Instance.Window.LockForRemoteUpdate(true);
                        ClientWnd.Instance.Window.ShowFullScreen(cmdId, FullScreenType.UpdateEC);
                        break;
                    case UpdateType.UPOWER:
                        ClientWnd.Instance.Window.LockForRemoteUpdate(true);
                        ClientWnd.Instance.Window.ShowFullScreen(cmdId, FullScreenType.UpdateUPower);
                        break;
                    case UpdateType.ClientAP:
                        ClientWnd.Instance.Window.ShowServerMessage(showMessage, string.Empty);
                        break;
                }

                if (!HardwareProxy.Instance.CheckValid(false))
                {
                    throw new InvalidOperationException("Hardware service not found.");
                }
                HardwareProxy.Instance.Channel.StartUpdate(cfg);
                RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Start update task, type: {0}, command id: {1}.", cfg.Data.Type.ToString(), cmdId.ToString()));
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Execute update task error,", e);
                CommandTracker.Instance.SetCommandFailed(cmdId, e.Message);
                // The update never started: end it as FullScreenWindow ends a finished one.
                ClientWnd.Instance.Window.LockForRemoteUpdate(false);
                CommandTracker.Instance.RemoteUpdating = false;
                ClientWnd.Instance.Window.CloseFullScreen();
            }
        }
    }
}
