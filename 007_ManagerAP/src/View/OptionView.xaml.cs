/*
 * Builds the options popup as a tab control whose tabs host child views for groups, locations,
 * regions, server connection, general settings and SMTP notification. The relation list is fetched
 * from the server once in the constructor, and that one list is handed to all three relation
 * views. The server view reports back through two callbacks: a finished connect is forwarded to
 * the main window and cancel closes the Option popup. Callers can pick the opening tab, ask one
 * relation view to reload and recheck the SMTP login, and Release tears the children down.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LanguagePack;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ShareUILibrary;

namespace ManagerAP.View
{
    /// <summary>
    /// OptionView.xaml 的交互逻辑
    /// </summary>
    public partial class OptionView : UserControl
    {
        /// <summary>
        /// The relation views and the other child views are created in the constructor and set to
        /// null by Release, which is why the later methods check them for null first.
        /// </summary>
        private AllRelationView m_groupView;
        private AllRelationView m_locationView;
        private AllRelationView m_regionView;
        private ServerConnection m_serverView;
        private SettingView m_settingView;
        private SMTPView m_smtpView;

        public OptionView(object param)
        {
            InitializeComponent();

            // May be null when the client is not valid or the query throws; that null is what the
            // relation views receive.
            var lstAllRelations = DownloadAllRelation();

            m_groupView = new AllRelationView(ComputerRelationType.Group, lstAllRelations);
            GroupGrid.Children.Add(m_groupView);

            m_locationView = new AllRelationView(ComputerRelationType.Location, lstAllRelations);
            LocationGrid.Children.Add(m_locationView);

            m_regionView = new AllRelationView(ComputerRelationType.Region, lstAllRelations);
            RegionGrid.Children.Add(m_regionView);

            m_serverView          = new ServerConnection();
            m_serverView.InputParam    = param;
            // Routes the connection result out of the popup to the main window via
            // AfterConnectServer, and the view's cancel action to the same popup close this view
            // uses.
            m_serverView.AfterConnect = AfterConnectServer;
            m_serverView.CancelHandler = BtnCancel_Click;
            ServerGrid.Children.Add(m_serverView);

            m_settingView = new SettingView();
            SettingGrid.Children.Add(m_settingView);

            m_smtpView = new SMTPView();
            SMTPGrid.Children.Add(m_smtpView);

            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        /// <summary>
        /// Returns null rather than throwing: both an invalid client and a failed query end in
        /// null, the latter after logging the exception and passing it to OClient.TakeExecption.
        /// </summary>
        private List<ComputerRelation> DownloadAllRelation()
        {
            if (!OClient.Instance.CheckValid())
            {
                return null;
            }

            try
            {
                return OClient.Instance.Info.QueryAllComputerRelation();
            }
            catch (System.Exception err)
            {
                RuntimeLog.Instance.Exception("Download all relation from option view error,", err);
                OClient.Instance.TakeExecption(err);
            }

            return null;
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            GroupTab.Header     = ChangeEvent.Link.LS("IDS_BUTTON_GROUP");
            LocationTab.Header  = ChangeEvent.Link.LS("IDS_BUTTON_LOCATION");
            RegionTab.Header    = ChangeEvent.Link.LS("IDS_BUTTON_REGION");
            ServerTab.Header    = ChangeEvent.Link.LS("IDS_SETTING_SERVER");
            SettingTab.Header   = ChangeEvent.Link.LS("IDS_SETTING");
            SMTPTab.Header      = ChangeEvent.Link.LS("IDS_BUTTON_NOTIFICATION");
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            PopupCreator.Instance.Close(PopupViewType.Option);
        }

        public void AfterConnectServer(bool bConnect, object param)
        {
            ManagerWnd.Instance.GetWindow().AfterConnectChange(bConnect, param);
        }

        /// <summary>
        /// Only Group, ConnectServer, Settings and SmtpSetting select a tab; any other type leaves
        /// the current selection as it is.
        /// </summary>
        public void SetTabType(PopupViewType type)
        {
            switch (type)
            {
            case PopupViewType.Group:        OptionTabControl.SelectedItem = GroupTab;     break;
            case PopupViewType.ConnectServer:OptionTabControl.SelectedItem = ServerTab;    break;
            case PopupViewType.Settings:     OptionTabControl.SelectedItem = SettingTab;   break;
            case PopupViewType.SmtpSetting:  OptionTabControl.SelectedItem = SMTPTab; break;
            }
        }

        public void RefreshSmtpLogin()
        {
            if (m_smtpView != null)
            {
                m_smtpView.CheckUserInfo();
            }
        }

        /// <summary>
        /// Unhooks the server callback before releasing that view, then releases each child and
        /// nulls its field, so calling Release a second time skips the children.
        /// </summary>
        public void Release()
        {
            if (m_serverView != null)
            {
                m_serverView.AfterConnect -= AfterConnectServer;

                m_serverView.Release();
                m_serverView = null;
            }

            if (m_groupView != null)
            {
                m_groupView.Release();
                m_groupView = null;
            }

            if (m_locationView != null)
            {
                m_locationView.Release();
                m_locationView = null;
            }

            if (m_regionView != null)
            {
                m_regionView.Release();
                m_regionView = null;
            }

            if (m_settingView != null)
            {
                m_settingView.Release();
                m_settingView = null;
            }

            if (m_smtpView != null)
            {
                m_smtpView.Release();
                m_smtpView = null;
            }

            GroupGrid.Children.Clear();
            ServerGrid.Children.Clear();
            SettingGrid.Children.Clear();
            SMTPGrid.Children.Clear();
        }

        /// <summary>
        /// Passes null to RefreshAllRelation on the view matching the type; a type with no case, or
        /// a view already released, does nothing.
        /// </summary>
        public void RefreshRelation(ComputerRelationType type)
        {
            switch (type)
            {
            case ComputerRelationType.Group:
                {
                    if (m_groupView != null)
                    {
                        m_groupView.RefreshAllRelation(null);
                    }
                    break;
                }
            case ComputerRelationType.Location:
                {
                    if (m_locationView != null)
                    {
                        m_locationView.RefreshAllRelation(null);
                    }
                    break;
                }
            case ComputerRelationType.Region:
                {
                    if (m_regionView != null)
                    {
                        m_regionView.RefreshAllRelation(null);
                    }
                    break;
                }
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabItem item = (sender as TabControl).SelectedItem as TabItem;
            if (item == null)
            {
                return;
            }

            // Each switch to the notification tab rechecks the SMTP user info, the same call
            // RefreshSmtpLogin makes on demand.
            if (item == SMTPTab && m_smtpView != null)
            {
                m_smtpView.CheckUserInfo();
            }
        }
    }
}
