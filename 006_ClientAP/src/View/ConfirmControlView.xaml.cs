/*
 * Shows a message in a tray-balloon popup and lets the user start an attached task or dismiss it.
 * SetupControlCommand stores the message and the task and starts a three-minute timer. OK queues
 * the task on the TaskAgent and closes the popup. Close or the timer closes it without queuing the
 * task. Hovering resets the balloon's own close timer until the balloon begins closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using H.NotifyIcon;
using LanguagePack;
using valderen.Dravonix.Task;

namespace ClientAP.View
{
    public partial class ConfirmControlView : UserControl
    {
        bool isClosing;
        /// <summary>
        /// The auto-dismiss timer runs only after SetupControlCommand starts it, and it is set to
        /// null on close.
        /// </summary>
        DispatcherTimer m_closeTime = new DispatcherTimer();
        OTask m_task = null;

        public ConfirmControlView()
        {
            this.InitializeComponent();
            // 窗口标题
            tbPopupHeader.Text = "DRAVONIX Client";
            // 气泡交互事件
            TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);

            // 多语言
            BtnStart.Content = LangManager.Instance.LS("IDS_BUTTON_OK");
            BtnCancel.Content = LangManager.Instance.LS("IDS_BUTTON_CLOSE");

            m_closeTime.Tick += new EventHandler(close_Tick);
            // After three minutes, close_Tick dismisses the popup as if Close were pressed.
            m_closeTime.Interval = new TimeSpan(0, 3, 0);
        }

        public void SetupControlCommand(string csMessage, OTask task)
        {
            tbMessage.Text = csMessage;
            m_task = task;

            if (m_closeTime != null)
            {
                m_closeTime.Start();
            }
        }

        void close_Tick(object sender, EventArgs e)
        {
            BtnClosePopup_Click(null, null);
        }

        private void BtnClosePopup_Click(object sender, RoutedEventArgs e)
        {
            // 弹出窗口消失
            TaskbarIcon parent = TaskbarIcon.GetParentTaskbarIcon(this);
            if (parent != null)
            {
                parent.CloseBalloon();
            }

            m_closeTime.Stop();
            m_closeTime = null;
        }

        private void RootGrid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Once the balloon is closing, its timer is no longer reset.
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
            BtnClosePopup_Click(null, null);
        }

        private void BtnStart_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (m_task != null)
            {
                // The task is queued only here; the timer and Close never queue it.
                TaskAgent.Instance.Add(m_task);             // 开始Command流程
            }

            BtnClosePopup_Click(null, null);
        }
    }
}
