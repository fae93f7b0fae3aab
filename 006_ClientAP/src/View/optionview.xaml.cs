/*
 * Hosts four settings panels as tabs in one popup: hardware configuration, server connection,
 * general settings and issue reporting. The constructor builds each panel and places it in its
 * tab's grid. The hardware panel receives the shared HardwareSampler. The server panel reports
 * back through AfterConnectServer, which forwards the connection result to the main client window.
 * SetTabType lets the popup's owner choose which tab is shown, and Release tears the panels down
 * and clears the grids.
 */
using ShareUILibrary;
using ClientAP.Hardware;
using System.Windows;
using System.Windows.Controls;
using LanguagePack;
using valderen.Dravonix;

namespace ClientAP.View
{
    public partial class OptionView : UserControl
    {
        /// <summary>
        /// Sampler passed in by the owner; it is used to build the hardware panel and check its
        /// spec type, and is dropped in Release.
        /// </summary>
        HardwareSampler m_computer;
        ClientConfigView m_configView;
        ServerConnection m_serverView;
        SettingView m_settingView;
        IssueReportView m_issueView;

        public OptionView(HardwareSampler computer)
        {
            this.InitializeComponent();
            m_computer = computer;

            m_configView = new ClientConfigView(m_computer);
            HardwareGrid.Children.Add(m_configView);
            // Hardware settings are shown but disabled for the ValderenAndroid spec type.
            if (m_computer.Info.GetSpecType() == ComputerSpecType.ValderenAndroid)
            {
                m_configView.IsEnabled = false;
            }

            m_serverView = new ServerConnection();
            // The server panel's connect-finished callback and its cancel action both lead back
            // here, so cancelling inside that panel closes the whole Option popup.
            m_serverView.AfterConnect = new ServerConnection.FinishConnectHandler(AfterConnectServer);
            m_serverView.CancelHandler = BtnCancel_Click;
            ServerGrid.Children.Add(m_serverView);

            m_settingView = new SettingView();
            SettingGrid.Children.Add(m_settingView);

            m_issueView = new IssueReportView();
            IssueGrid.Children.Add(m_issueView);

            LangManager.Instance.AddLanguageEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            HardwareTab.Header = ChangeEvent.Link.LS("IDS_SETTING_HARDWARE");
            ServerTab.Header = ChangeEvent.Link.LS("IDS_SETTING_SERVER");
            SettingTab.Header = ChangeEvent.Link.LS("IDS_SETTING");
            IssueTab.Header = ChangeEvent.Link.LS("IDS_DLG_ISSUE_REPORT");
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            ClientWnd.Instance.Window.ClosePopup(PopupViewType.Option);
        }

        /// <summary>
        /// Passes the connection result on to the main window; calls from here always pass true as
        /// the second argument of UpdateConnectStatus.
        /// </summary>
        public void AfterConnectServer(bool bConnect, object param)
        {
            ClientWnd.Instance.Window.UpdateConnectStatus(bConnect, true);
        }

        public void SetTabType(PopupViewType type)
        {
            // Indices follow the tab order Hardware, Server, Settings, Issue. Any other popup type
            // leaves the current selection unchanged.
            switch (type)
            {
                case PopupViewType.Hardware:
                    OptionTabControl.SelectedIndex = 0;
                    break;
                case PopupViewType.Server:
                    OptionTabControl.SelectedIndex = 1;
                    break;
                case PopupViewType.Settings:
                    OptionTabControl.SelectedIndex = 2;
                    break;
                case PopupViewType.Issue:
                    OptionTabControl.SelectedIndex = 3;
                    break;
            }
        }

        public void Release()
        {
            if (m_serverView != null)
            {
                // Removing with a new delegate works because delegates compare equal by target and
                // method. Detaching it first means the released panel no longer holds this view's
                // handler.
                m_serverView.AfterConnect -= new ServerConnection.FinishConnectHandler(AfterConnectServer);
                m_serverView.Release();
                m_serverView = null;
            }

            if (m_configView != null)
            {
                m_configView.Release();
                m_configView = null;
            }

            if (m_settingView != null)
            {
                m_settingView.Release();
                m_settingView = null;
            }

            if (m_issueView != null)
            {
                m_issueView.Release();
                m_issueView = null;
            }

            // The panel fields are already null at this point, so a second call to Release only
            // clears grids that are already empty.
            HardwareGrid.Children.Clear();
            ServerGrid.Children.Clear();
            SettingGrid.Children.Clear();
            IssueGrid.Children.Clear();

            m_computer = null;
        }
    }
}
