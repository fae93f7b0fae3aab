/*
 * Shows a full-screen lock while a BIOS, EC or UPower firmware update runs, reporting its
 * progress. SetFullScreenType picks the update kind, which decides both the localized title and
 * the target polled. Window_Loaded starts a one-second timer, and each tick asks the hardware
 * proxy for progress. Each reply updates the bar and texts and is sent to CommandTracker under
 * cmdId. When the update finishes, the command is marked verified or failed and the client window
 * is unlocked. The tick reads m_type and cmdId, so set both before the window loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interop;

using CollectPipe.Model;
using LanguagePack;
using ClientAP.Alarm;
using ClientAP.Model;
using Ionic.Zip;

using valderen.Dravonix;

using valderen.Hardware;
using valderen.Dravonix.Remote;

namespace ClientAP.View
{
    /// <summary>
    /// FullScreenWindow.xaml 的互動邏輯
    /// </summary>
    public partial class FullScreenWindow : Window
    {
        /// <summary>
        /// Set by SetFullScreenType; chooses both the title string and the update target sent on
        /// each tick.
        /// </summary>
        private FullScreenType m_type;
    
        /// <summary>
        /// Id of the tracked command whose response text and failure state this window updates.
        /// </summary>
        public int cmdId { get; set; }

        DispatcherTimer m_CheckTimer = new DispatcherTimer();

        public FullScreenWindow()
        {
            this.InitializeComponent();

            tbMainTitle.Text = String.Empty;
            LockProgressBar.Value = 0;
            tbLockPercent.Text = "0%";
            tbLockMessage.Text = String.Empty;
        }

        /// <summary>
        /// Call this before the window loads so the first tick has a target; the language handler
        /// it registers is removed in Window_Closing.
        /// </summary>
        public void SetFullScreenType(FullScreenType type)
        {
            m_type = type;

            LangManager.Instance.AddLanguageEvent(onLanguageChange);
        }

        /// <summary>
        /// For any other type the title stays empty, as set in the constructor.
        /// </summary>
        public void onLanguageChange(LanguageChangeEvent ChangeEvent)
        {
            switch (m_type)
            {
                case FullScreenType.UpdateBIOS:
                    this.tbMainTitle.Text = ChangeEvent.Link.LS("IDS_MSG_BIOS_WARNING");
                    break;


                case FullScreenType.UpdateEC:
                    this.tbMainTitle.Text = ChangeEvent.Link.LS("IDS_MSG_EC_WARNING");
                    break;


                case FullScreenType.UpdateUPower:
                    this.tbMainTitle.Text = ChangeEvent.Link.LS("IDS_MSG_UPOWER_WARNING");
                    break;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            LangManager.Instance.RemoveEvent(onLanguageChange);
            // Polling ends with the window, however it is closed.
            m_CheckTimer.Stop();
        }

        /// <summary>
        /// Also called from the tick with null arguments after a UPower update finishes. Close
        /// raises Window_Closing, which already stops the timer; the handler is then detached and
        /// the timer released.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // 更新完畢,允許關閉
            this.Close();

            this.m_CheckTimer.Stop();
            this.m_CheckTimer.Tick -= RefreshProgressTick;
            this.m_CheckTimer = null;

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Window Loaded 開始計時
            this.m_CheckTimer.Tick += RefreshProgressTick;
            this.m_CheckTimer.Interval = new TimeSpan(0, 0, 1);
            this.m_CheckTimer.Start();

            // 更新韌體的時候鎖定不休眠
            SystemSleepAPI.PreventSleep(true);
        }

        private void RefreshProgressTick(object sender, EventArgs e)
        {
            try
            {
                // While the proxy is not valid the tick does nothing, but the timer keeps running,
                // so polling resumes on a later tick.
                if (HardwareProxy.Instance.CheckValid(true) == false)
                    return;

                // For a type not listed below, the request keeps the default Target of a new
                // UpdateProgress.
                UpdateProgress request = new UpdateProgress();
                switch (m_type)
                {
                    case FullScreenType.UpdateBIOS:
                        request.Target = UpdateType.BIOS;
                        break;


                    case FullScreenType.UpdateEC:
                        request.Target = UpdateType.EC;
                        break;

                    case FullScreenType.UpdateUPower:
                        request.Target = UpdateType.UPOWER;
                        break;

                }

                UpdateProgress result = HardwareProxy.Instance.Channel.QueryProgress(request);

                // A reply whose Target is Default is ignored, so nothing is shown or sent to the
                // server for that tick.
                if (result.Target != UpdateType.Default)
                {
                    tbLockMessage.Text = result.Message;
                    tbLockPercent.Text = String.Format("{0}%", result.Progress.ToString());
                    LockProgressBar.Value = (double)result.Progress;

                    // For example, Progress 40 and Message "Flashing" give "40% - Flashing", which
                    // replaces the command's response on every tick.
                    string response = String.Format("{0} - {1}", tbLockPercent.Text, tbLockMessage.Text);
                    RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Send update message to the server: {0}", response));
                    CommandTracker.Instance.UpdateCommandResponse(cmdId, response);

                    if (result.Finish == true)
                    {
                        if (result.Success == true)
                        {
                            // 給server發送訊息
                            CommandTracker.Instance.PacketVerified();
                        }
                        else
                        {
                            CommandTracker.Instance.SetCommandFailed(cmdId, result.Message);
                        }

                        // 解除Client 遮罩
                        ClientWnd.Instance.Window.LockForRemoteUpdate(false);
                        // Both this flag and the client window's lock are released whether the
                        // update succeeded or failed.
                        CommandTracker.Instance.RemoteUpdating = false;

                        // 若是 Upower, 底層會強制關機與重啟
                        // Client不需手動操作
                        if (result.Target == UpdateType.UPOWER)
                        {
                            // For UPower the window closes itself; for other targets it stays open
                            // until the close button is used.
                            CommandTracker.Instance.LeaveUpdating = true;
                            BtnClose_Click(null, null);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the timer goes on polling at the next
                // tick.
                RuntimeLog.Instance.Exception("Errors occurred in updating the firmware,", ex);
            }

        }

        /// <summary>
        /// Sets Topmost again whenever the window loses focus, so the lock screen stays above other
        /// windows.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            Window window = (Window)sender;
            window.Topmost = true;
        }

    }
}
