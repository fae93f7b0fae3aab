/*
 * Popup content for the taskbar icon that shows the current alarm state. SetupAlarm stores the
 * event and picks the multi-alert, per-type or OK image. It then records the alert type and sets
 * the translated title from that stored type, and a language change reruns only that title lookup.
 * Clicking the content closes the hosting popup and shows the client window, switching it to the
 * alarm view first when an event is stored. Release drops the taskbar icon reference and the
 * language subscription.
 */
using LanguagePack;
using valderen.Dravonix;
using ShareUILibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ClientAP.View
{
    /// <summary>
    /// IconInfoView.xaml 的互動邏輯
    /// </summary>
    public partial class IconInfoView
    {
        private H.NotifyIcon.TaskbarIcon m_taskBarIcon;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="bar"></param>
        public IconInfoView(H.NotifyIcon.TaskbarIcon bar)
            : base()
        {
            InitializeComponent();
            m_taskBarIcon = bar;
            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        /// <summary>
        /// 切換語系
        /// </summary>
        /// <param name="ChangeEvent">The change event.</param>
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            UpdateAlarmType();
        }

        /// <summary>
        /// 資源釋放
        /// </summary>
        public void Release()
        {
            m_taskBarIcon = null;
            LangManager.Instance.RemoveEvent(OnChangeLanguage);
        }

        /// <summary>
        /// A null value means no current alert; it decides whether a click opens the alarm view.
        /// </summary>
        private valderen.Dravonix.Alarm2EventItem m_currentInfo;
        private valderen.Dravonix.AlertMessageType m_currentAlarmType;
        /// <summary>
        /// 設置要顯示的警報種類
        /// </summary>
        /// <param name="info"></param>
        public void SetupAlarm(valderen.Dravonix.Alarm2EventItem info, bool bMultiAlert = false)
        {
            // It is stored even when null, so a later click does not open the alarm view for an
            // earlier event.
            m_currentInfo = info;
            if (info != null)
            {
                if (bMultiAlert)
                {
                    // In multi-alert mode only the image changes; the title still comes from
                    // info.AlertType.
                    IconMessage.Source = (BitmapImage)ResourceManager.Instance.GetImage(DpiImageID.AlarmEventIcon_MultiAlert);
                }
                else 
                {
                    IconMessage.Source = (BitmapImage)ResourceManager.Instance.GetTypeImage(info.AlertType);
                }
                m_currentAlarmType = info.AlertType;
            }
            else
            {
                IconMessage.Source = (BitmapImage)ResourceManager.Instance.GetImage(DpiImageID.AlarmEventIcon_OK);
                // Default keeps the title lookup defined when there is no alert, so the text
                // still follows the language.
                m_currentAlarmType = valderen.Dravonix.AlertMessageType.Default;
            }
            UpdateAlarmType();
        }

        /// <summary>
        /// 更新警報訊息
        /// </summary>
        private void UpdateAlarmType()
        {
            // It reads the stored type rather than the event, so it can rerun on a language change
            // with no event at hand.
            tbMessage.Text = TranslateUtil.GetAlarmTitle(m_currentAlarmType);
        }

        /// <summary>
        /// 滑鼠左鍵放開
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (this.Parent as System.Windows.Controls.Primitives.Popup).IsOpen = false;
            // ShowAlarmView runs before Show, so the window is switched to the alarm view before
            // it appears; with no stored event the window is shown as it is.
            if (m_currentInfo != null)
            {
                ClientWnd.Instance.Window.ShowAlarmView();
            }
            ClientWnd.Instance.Window.Show();
        }

        public bool ShowInBalloon { set; get; }
    }
}
