/*
 * Feedback form whose send button is enabled only while the text box holds non-whitespace text.
 * Sending first checks the product and then the server connection. A failed check shows an alert
 * banner and stops. Otherwise the text goes out as an IssueReport event through Alarm2Tracker and
 * a success banner appears. Labels are filled on each language change, and Release removes that
 * subscription.
 */
using System.Windows;
using System.Windows.Controls;


namespace ClientAP.View
{
	/// <summary>
	/// IssueReportView.xaml 的互動邏輯
	/// </summary>
	public partial class IssueReportView : UserControl
	{
        /// <summary>
        /// ctor
        /// </summary>
        public IssueReportView()
        {
            InitializeComponent();
            LanguagePack.LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        /// <summary>
        /// 切換語系
        /// </summary>
        /// <param name="ChangeEvent">The change event.</param>
        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            // Strings come from the event's Link rather than LangManager.Instance, so they match
            // the language the event announces.
            tbIssueTitle.Text   = ChangeEvent.Link.LS("IDS_DLG_ISSUE_CONTENT");
            BtnApply.Content    = ChangeEvent.Link.LS("IDS_DLG_SEND_FEEDBACK");
            BtnCancel.Content   = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
        }

        /// <summary>
        /// 資源釋放
        /// </summary>
        public void Release()
        {
            LanguagePack.LangManager.Instance.RemoveEvent(OnChangeLanguage);
        }

        /// <summary>
        /// 按下送出意見
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // The product check comes before the server check; only the first failing check's
            // message is shown.
            if (!ClientAP.Hardware.HardwareSampler.Venus.IsonyxProduct())
            {
                StatusBanner.ShowAlertMessage(LanguagePack.LangManager.Instance.LS("IDS_MSG_NOT_VALDEREN_PRODUCT"));
                return;
            }
            if (!valderen.Dravonix.Task.OClient.Instance.CheckValid())
            {
                StatusBanner.ShowAlertMessage(LanguagePack.LangManager.Instance.LS("IDS_MSG_SERVER_CONNECT_FAIL"));
                return;
            }

            // The success banner directly follows the send call, and the text stays in the box, so
            // pressing again sends the same text again.
            ClientAP.Alarm.Alarm2Tracker.Instance.SendEventToServer(valderen.Dravonix.AlertMessageType.IssueReport, SendMessageBox.Text);
            StatusBanner.ShowSuccessMessage(LanguagePack.LangManager.Instance.LS("IDS_MSG_ACCOUNT_TASK_SUCCESS"));
        }

        /// <summary>
        /// 關閉
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through the main window's popup of type Option rather than this control
            // hiding itself.
            ClientWnd.Instance.Window.ClosePopup(PopupViewType.Option);
        }

        /// <summary>
        /// 如果是空的，不讓按
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SendMessageBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only input counts as empty; for example, "   " disables the button.
            if (string.IsNullOrWhiteSpace(SendMessageBox.Text))
            {
                BtnApply.IsEnabled = false;
                return;
            }
            else 
            {
                BtnApply.IsEnabled = true;
            }

        }
	}
}
