/*
 * Shows an alert or a success banner, then plays a storyboard from the control's resources. Each
 * show method sets the text and swaps which border and icon are visible before starting the
 * animation. ClientMode picks the storyboard key and the offset the completion handler checks.
 * Completion hides the control only once its transform has passed that offset. The close button
 * hides it and stops the same storyboard.
 */
using System;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows;

namespace ShareUILibrary
{
    public partial class BannerMessage : UserControl
    {
        private bool m_bClientMode;

        public BannerMessage()
        {
            InitializeComponent();
            // Starts hidden and becomes visible only through ShowAnimation.
            this.Visibility = Visibility.Hidden;

        }

        public void ShowAlertMessage(string csMessage)
        {
            tbMessage.Text = csMessage;
            AlertBorder.Visibility = Visibility.Visible;
            SuccessBorder.Visibility = Visibility.Hidden;
            ImgAlert.Visibility = Visibility.Visible;
            ImgSuccess.Visibility = Visibility.Collapsed;

            ShowAnimation();
        }

        public void ShowSuccessMessage(string csMessage)
        {
            tbMessage.Text = csMessage;
            SuccessBorder.Visibility = Visibility.Visible;
            AlertBorder.Visibility = Visibility.Hidden;
            ImgAlert.Visibility = Visibility.Collapsed;
            ImgSuccess.Visibility = Visibility.Visible;

            ShowAnimation();
        }

        private void ShowAnimation()
        {
            this.Visibility = Visibility.Visible;
            
            string key = "AniMoveUpper";
            // The key is chosen on every call, so a ClientMode change applies to the next message
            // shown.
            if (ClientMode)
            {
                key = "ClientAniMoveUpper";
            }
            Storyboard sb = this.FindResource(key) as Storyboard;
            if(sb != null)
            {
                sb.Begin();
            }
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            double yOffSet = -39;
            if (ClientMode)
            {
                yOffSet = -59;
            }
            // The control hides only if the banner moved above the offset; for example, Y = -40
            // hides it in normal mode but not in client mode (-59).
            if (LoginMsgTransform.Y < yOffSet)
            {
                this.Visibility = Visibility.Hidden;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;

            string key = "AniMoveUpper";
            if (ClientMode)
            {
                key = "ClientAniMoveUpper";
            }
            Storyboard sb = this.FindResource(key) as Storyboard;
            if (sb != null)
            {
                sb.Stop();
            }
        }

        public void SetMaxWidth(double width)
        {
            // Keeps 97 units free next to the text; for example, a width of 400 gives a MaxWidth
            // of 303.
            tbMessage.MaxWidth = width - 32 - 45 - 20;
            tbMessage.FontSize = 12;
        }

        public bool ClientMode
        {
            get
            {
                return this.m_bClientMode;
            }
            set
            {
                this.m_bClientMode = value;
            }
        }

        private void MessageGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Narrower layouts leave MaxWidth unchanged; for example, a width of 350 gives 250.
            if(this.RenderSize.Width > 100)
            {
                tbMessage.MaxWidth = this.RenderSize.Width-100;
            }
        }
    }
}
