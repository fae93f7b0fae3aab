/*
 * Content of a tray balloon notification from H.NotifyIcon, with a fixed header and settable
 * message and account-name text. The close button closes the balloon that hosts it. Hovering
 * restarts the balloon's auto-close timer until the balloon starts closing, which OnBalloonClosing
 * records in a flag.
 */
using H.NotifyIcon;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ClientAP.View
{
    public partial class PopupMessageView : UserControl
    {
        private bool isClosing;
        public PopupMessageView()
        {
            this.InitializeComponent();
            this.tbPopupHeader.Text = "DRAVONIX Client";
            TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);
        }

        public string DisplayMessage
        {
            get { return this.tbMessage.Text; }
            set { this.tbMessage.Text = value; }
        }

        public string AccountName
        {
            get { return this.tbAccountName.Text; }
            set { this.tbAccountName.Text = value; }
        }

        private void BtnClosePopup_Click(object sender, RoutedEventArgs e)
        {
            TaskbarIcon taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
            if (taskbarIcon != null)
            {
                taskbarIcon.CloseBalloon();
            }
        }

        private void RootGrid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Once closing has begun the timer is left alone, so hovering cannot hold open a
            // balloon that is already going away.
            if (isClosing) return;

            TaskbarIcon taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
            if (taskbarIcon != null)
            {
                taskbarIcon.ResetBalloonCloseTimer();
            }
        }

        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            isClosing = true;
        }

    }
}
