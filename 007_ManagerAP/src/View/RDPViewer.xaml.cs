/*
 * Lets the user open a remote desktop session to one computer. Initial loads that computer's name
 * and network address into the form and enables it. The connect button hands the typed address and
 * credentials to a new RemoteDesktopWindow. A registered language handler relabels the fields
 * whenever the language changes.
 */
namespace ManagerAP.View
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// RDPViewer.xaml 的互動邏輯
    /// </summary>
    public partial class RDPViewer : UserControl
    {
        /// <summary>
        /// Host name taken from the computer passed to Initial and handed to the remote window; the
        /// address used to connect comes from the address field instead.
        /// </summary>
        private string m_csHostName = string.Empty;
        private string m_csAddress = string.Empty;

        public RDPViewer()
        {
            this.InitializeComponent();

            LanguagePack.LangManager.Instance.AddLanguageEvent(new LanguagePack.LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }
        
        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            tbAddress.Text = ChangeEvent.Link.LS("IDS_DLG_SERVER_URL");
            tbUsername.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_USERNAME");
            tbPassword.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_PASSWORD");
            BtnConnect.Content = ChangeEvent.Link.LS("IDS_BUTTON_CONNECT");
        }

        public void Initial(valderen.Dravonix.ComputerInfo info)
        {
            m_csHostName = info.Name;
            RDPRootGrid.IsEnabled = true;
            txAddress.Text = info.NetworkIP;
            // Credentials are cleared on each Initial so a previous computer's login is not
            // carried over.
            txUsername.Text = string.Empty;
            txPassword.Password = string.Empty;
        }

        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            var rdpclient = new RemoteDesktopWindow();
            // Uses the current field text, so edits made after Initial are what the remote window
            // receives.
            rdpclient.Setup(m_csHostName, txAddress.Text, txUsername.Text, txPassword.Password);
            rdpclient.Show();
            // Disabling the root grid stops a second connect from this view; Initial turns it
            // back on.
            RDPRootGrid.IsEnabled = false;
        }
    }
}
