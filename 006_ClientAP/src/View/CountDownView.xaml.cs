/*
 * Counts down in a tray-balloon popup before starting an update task, so the user has time to
 * cancel it. Each one-second tick lowers the remaining time and calls CheckCountDown. That method
 * first checks with CommandTracker that the command is still WaitConfirm and that the screen is
 * not locked. It then either redraws the progress bar and mm:ss text or, at zero, queues the task
 * on the TaskAgent and closes. Cancelling or a locked screen closes the popup and records a reason
 * with the command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using H.NotifyIcon;
using LanguagePack;
using valderen.Hardware;
using valderen.Dravonix;
using valderen.Dravonix.Remote;
using valderen.Dravonix.Task;
using ClientAP.Alarm;
using ClientAP.Model;
using ClientAP.Task;

namespace ClientAP.View
{
    public partial class CountDownView : UserControl
    {
        bool isClosing;
        DispatcherTimer m_countDownTime = new DispatcherTimer();
        OTask m_task = null;
        /// <summary>
        /// The full length in seconds, used as the 100 percent mark of the progress bar. It must
        /// match m_countDown's starting value.
        /// </summary>
        int m_maxSeconds = 60;
        TimeSpan m_countDown = new TimeSpan(0, 0, 60);

        public CountDownView()
        {
            this.InitializeComponent();
            // 窗口标题
            tbPopupHeader.Text = "DRAVONIX Client";
            // 气泡交互事件
            TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);

            // 多语言
            BtnCancel.Content = LangManager.Instance.LS("IDS_BUTTON_CANCEL");

            if (Config.Instance.Data.FactoryMode)
            {
                // Factory mode shortens both values together, so the bar still starts full.
                m_maxSeconds = 15;
                m_countDown = new TimeSpan(0, 0, 15);
            }

            m_countDownTime.Tick += new EventHandler(CountDown_Tick);
            m_countDownTime.Interval = new TimeSpan(0, 0, 1);           // 每1秒执行一次
            // Runs before any task is set, so only the starting time is drawn, such as 01:00 or
            // 00:15.
            CheckCountDown();
        }

        public void SetupControlCommand(string csMessage, OTask task)
        {
            tbMessage.Text = csMessage;
            m_task = task;

            if (m_countDownTime != null)
            {
                // Ticking starts only here, so the task is in place before the first check.
                m_countDownTime.Start();
            }
        }

        void CountDown_Tick(object sender, EventArgs e)
        {
            m_countDown -= new TimeSpan(0, 0, 1);
            CheckCountDown();
        }

        private void CheckCountDown()
        {
            if (m_task != null)
            {
                // 确认CommandTracker里的指令是否被终止, 否则取消倒数
                ExecuteUpdateTask exeTask = m_task as ExecuteUpdateTask;
                if (exeTask != null)
                {
                    // 检测Command状态是否被终止
                    ClientCommandStatus status = CommandTracker.Instance.GetCommandStatus(exeTask.cmdId);
                    // Any status other than WaitConfirm closes the popup and ends the tick.
                    if (status != ClientCommandStatus.WaitConfirm)
                    {
                        RuntimeLog.Instance.Log(LogStatus.Success, "Count down update task terminated by server");
                        BtnClosePopup_Click(null, null);                // 取消倒数
                        return;
                    }

                    // 检测是否进入锁屏模式
                    if (CheckLockScreen())
                    {
                        return;
                    }
                }
            }

            if (m_countDown.TotalSeconds > 0)
            {
                // Shows the percentage of time left. With 45 of 60 seconds left, the bar sits at
                // 75.
                CountDownProgress.Position = m_countDown.TotalSeconds * 100 / m_maxSeconds;
                tbCountdownTime.Text = m_countDown.ToString(@"mm\:ss");
            }
            else
            {
                if (m_task != null)
                {
                    // Reached when the remaining time is zero or less, so the text never shows
                    // 00:00. The task starts on the tick that reaches zero, after the status
                    // checks pass.
                    TaskAgent.Instance.Add(m_task);             // 开始Command流程
                }

                BtnClosePopup_Click(null, null);
            }
        }

        private void BtnClosePopup_Click(object sender, RoutedEventArgs e)
        {
            // 弹出窗口消失
            TaskbarIcon parent = TaskbarIcon.GetParentTaskbarIcon(this);
            if (parent != null)
            {
                parent.CloseBalloon();
            }

            m_countDownTime.Stop();
            // A second close would throw on the null timer.
            m_countDownTime = null;
        }

        private void RootGrid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (isClosing) return;

            var taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
            if (taskbarIcon != null) taskbarIcon.ResetBalloonCloseTimer();
        }

        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            isClosing = true;
        }

        private void BtnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SkipUpdateTask(true);
        }

        private void SkipUpdateTask(bool bUserCancel)
        {
            // The popup closes before the command is marked WaitConfirm again.
            BtnClosePopup_Click(null, null);

            // 提前终止当前的更新指令
            if (m_task != null)
            {
                ExecuteUpdateTask exeTask = m_task as ExecuteUpdateTask;
                if (exeTask != null)
                {
                    string csResMessage = string.Empty;
                    // A user cancel and a lock-screen skip differ only in the reason text and the
                    // log line.
                    if (bUserCancel)
                    {
                        csResMessage = LangManager.Instance.LS("IDS_CMD_COUNT_DOWN_CANCELED");
                        RuntimeLog.Instance.Log(LogStatus.Success, "User cancel count down of update task, type: " + exeTask.cfg.Data.Type.ToString());
                    }
                    else
                    {
                        csResMessage = LangManager.Instance.LS("IDS_CMD_UPDATE_SCREEN_LOCK");
                        RuntimeLog.Instance.Log(LogStatus.Success, "Windows enter lock screen mode skip update task, type: " + exeTask.cfg.Data.Type.ToString());
                    }

                    // WaitConfirm is the status the countdown checks against, so the server sees the
                    // reason text with it.
                    CommandTracker.Instance.UpdateCommandStatus(exeTask.cmdId, ClientCommandStatus.WaitConfirm, csResMessage);
                }
            }
        }

        private void RootGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // 阻止电脑进入睡眠模式
            SystemSleepAPI.PreventSleep(true);
        }

        private bool CheckLockScreen()
        {
            try
            {
                var hw = HardwareProxy.Instance;
                // The screen is queried only when the hardware proxy reports valid; otherwise the
                // countdown goes on.
                if (hw.CheckValid(false))
                {
                    // 查询电脑是否进入Lock
                    if (hw.Channel.QueryScreenLocked())
                    {
                        SkipUpdateTask(false);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed query is logged and treated as unlocked, so counting continues.
                RuntimeLog.Instance.Exception("Check lock screen failed:", ex);
            }
            return false;
        }
    }
}
