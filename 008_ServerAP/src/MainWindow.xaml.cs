using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using LanguagePack;
using ServerAP.View;
using valderen.Dravonix;
using valderen.Dravonix.Task;

namespace ServerAP
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private DispatcherTimer m_checkTimer = new DispatcherTimer();
        private ServerStatus m_serverStatus = ServerStatus.Default;
        private StartServiceStatus m_startStatus = StartServiceStatus.Default;
        private PublicAddressStatus m_addressStatus = PublicAddressStatus.Default;

        /// <summary>
        /// The one command line argument, if any; ServerAfterInstall passes "after_install".
        /// </summary>
        public string InputParam { get; set; }

        public MainWindow()
        {
            // Runs before InitializeComponent so the config and the preferred UI language are
            // loaded before any view is built.
            InitialDravonix();

            InitializeComponent();

            m_checkTimer.Tick += new EventHandler(check_tick);
            m_checkTimer.Interval = new TimeSpan(0, 0, 5);

            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        private void InitialDravonix()
        {
            ServerWnd.Instance.SetWindow(this);

            RuntimeLog.Instance.InitialData(FunctionScope.ServerAP);
            TaskAgent.Instance.InitialData(FunctionScope.ServerAP);
            // The console reads and writes the service's own config file (service.cfg).
            Config.Instance.InitialData(FunctionScope.CollectService);

            if (!string.IsNullOrEmpty(Config.Instance.Data.UILangPrefer))
            {
                LangManager.Instance.ChangeUI(Config.Instance.Data.UILangPrefer);
            }
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            tbStatusTitle.Text = ChangeEvent.Link.LS("IDS_TABLE_STATUS");
            BtnStart.Content = ChangeEvent.Link.LS("IDS_BUTTON_START");
            BtnStop.Content = ChangeEvent.Link.LS("IDS_BUTTON_STOP");
            tbAddressTitle.Text = ChangeEvent.Link.LS("IDS_DLG_SERVER_ADDRESS");
            BtnPickAddress.Content = ChangeEvent.Link.LS("IDS_BUTTON_MODIFY");
            tbDatabaseTitle.Text = ChangeEvent.Link.LS("IDS_SERVER_DATABASE");
            BtnExportDB.Content = ChangeEvent.Link.LS("IDS_BUTTON_EXPORT");
            BtnImportDB.Content = ChangeEvent.Link.LS("IDS_BUTTON_IMPORT");
            BtnSetting.Content = ChangeEvent.Link.LS("IDS_SETTING");
            BtnAbout.Content = ChangeEvent.Link.LS("IDS_SETTING_ABOUT");

            UpdateServerStatus(m_serverStatus);
            UpdateAddressText();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RuntimeLog.Instance.Log(LogStatus.Success, "Dravonix server window loaded, param: " + InputParam);

            CheckPublicAddress();
            // Right after install, an address that could not be found is asked for at once.
            if (InputParam == "after_install" && m_addressStatus == PublicAddressStatus.Error)
            {
                PopupCreator.Instance.CreatePopup(PopupViewType.PickIPAddress);
            }

            // The service creates its first administrator from its config when it creates the
            // database, and then clears the account from the config, so the first account is asked
            // for only while no database exists.
            if (!File.Exists(Path.Combine(CollectUtil.GetDataFolder(), "Dravonix.db")))
            {
                ShowAdminAccount();
            }

            CheckServiceStatus();
            m_checkTimer.Start();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            m_checkTimer.Stop();
            RuntimeLog.Instance.SaveLog();
        }

        //-----------------------------------------------------------------
        // Service
        //-----------------------------------------------------------------
        private void check_tick(object sender, EventArgs e)
        {
            // The state is left alone while a start or stop is on its way.
            if (m_startStatus != StartServiceStatus.Running)
            {
                CheckServiceStatus();
            }
        }

        private void CheckServiceStatus()
        {
            ServerStatus status = ServerStatus.Default;
            try
            {
                using (ServiceController sc = new ServiceController(Define.ServiceName))
                {
                    switch (sc.Status)
                    {
                        case ServiceControllerStatus.Running:
                            status = ServerStatus.Health;
                            break;
                        case ServiceControllerStatus.Stopped:
                            status = ServerStatus.Stop;
                            break;
                        default:
                            status = ServerStatus.Checking;
                            break;
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // Thrown when no service of this name is installed.
                status = ServerStatus.NotInstalled;
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Check service status error,", ex);
                status = ServerStatus.Error;
            }
            UpdateServerStatus(status);
        }

        private void UpdateServerStatus(ServerStatus status)
        {
            m_serverStatus = status;

            string csStatus = string.Empty;
            switch (status)
            {
                case ServerStatus.NotInstalled:
                    csStatus = LangManager.Instance.LS("IDS_SERVICE_NOTEXIST");
                    break;
                case ServerStatus.Default:
                case ServerStatus.Checking:
                    csStatus = LangManager.Instance.LS("IDS_CHECKING_SERVICE");
                    break;
                case ServerStatus.Upgrading:
                    csStatus = LangManager.Instance.LS("IDS_WAIT_UPGRADING");
                    break;
                case ServerStatus.Health:
                    csStatus = LangManager.Instance.LS("IDS_SERVICE_RUNNING");
                    break;
                default:
                    csStatus = LangManager.Instance.LS("IDS_SERVICE_CONN_ERROR");
                    break;
            }
            tbServerStatus.Text = csStatus;

            BtnStart.IsEnabled = (status == ServerStatus.Stop);
            BtnStop.IsEnabled = (status == ServerStatus.Health);
        }

        /// <summary>
        /// Stops the service if it runs, then starts it again when bStart is set; runs on the
        /// thread pool and calls afterControl on the UI thread when done, whatever the outcome.
        /// </summary>
        private void ControlService(bool bStart, Action afterControl = null)
        {
            if (m_startStatus == StartServiceStatus.Running)
            {
                return;
            }
            m_startStatus = StartServiceStatus.Running;
            UpdateServerStatus(ServerStatus.Checking);

            ThreadPool.QueueUserWorkItem(delegate (object state)
            {
                try
                {
                    using (ServiceController sc = new ServiceController(Define.ServiceName))
                    {
                        if (sc.Status != ServiceControllerStatus.Stopped)
                        {
                            sc.Stop();
                            sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
                        }
                        if (bStart)
                        {
                            sc.Start();
                            sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                        }
                    }
                }
                catch (Exception ex)
                {
                    RuntimeLog.Instance.Exception("Control service error,", ex);
                }

                Dispatcher.BeginInvoke(new Action(delegate
                {
                    m_startStatus = StartServiceStatus.Finish;
                    CheckServiceStatus();
                    if (afterControl != null)
                    {
                        afterControl();
                    }
                }));
            });
        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            ControlService(true);
        }

        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            ControlService(false);
        }

        //-----------------------------------------------------------------
        // Server address
        //-----------------------------------------------------------------
        private void CheckPublicAddress()
        {
            if (string.IsNullOrEmpty(Config.Instance.Data.ServerURL))
            {
                m_addressStatus = PublicAddressStatus.Error;
            }
            else
            {
                m_addressStatus = PublicAddressStatus.Success;
            }
            UpdateAddressText();
        }

        private void UpdateAddressText()
        {
            if (m_addressStatus == PublicAddressStatus.Error)
            {
                tbServerAddress.Text = LangManager.Instance.LS("IDS_MSG_SERVER_URL_ERROR");
            }
            else
            {
                tbServerAddress.Text = Config.Instance.Data.ServerURL + ":" + Config.Instance.Data.ServerPort;
            }
        }

        /// <summary>
        /// Saves the address picked in PickAddressView to the service's config; a running service
        /// opens its endpoints on it only when it starts, so it is started again.
        /// </summary>
        public void UpdateServerAddress(string csAddress)
        {
            // The file is read afresh, so what the service or ManagerAP wrote since is kept.
            Config.Instance.Reload();
            Config.Instance.Data.ServerURL = csAddress;
            Config.Instance.Save();
            m_addressStatus = PublicAddressStatus.UserPick;
            UpdateAddressText();

            if (m_serverStatus == ServerStatus.Health)
            {
                ControlService(true);
            }
        }

        private void BtnPickAddress_Click(object sender, RoutedEventArgs e)
        {
            PopupCreator.Instance.CreatePopup(PopupViewType.PickIPAddress);
        }

        //-----------------------------------------------------------------
        // Administrator account
        //-----------------------------------------------------------------
        private void ShowAdminAccount()
        {
            AdminView.FirstUse = true;
            AdminView.UIResponse = MessageBanner;
            AdminView.AfterInput = AfterAdminInput;
            AdminView.InitialAccount();

            MainGrid.Visibility = Visibility.Collapsed;
            AdminView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The service reads the administrator only when it starts, so it is started again to
        /// initialize its database with the new account.
        /// </summary>
        private void AfterAdminInput(bool firstuse, bool clearall)
        {
            AdminView.Visibility = Visibility.Collapsed;
            MainGrid.Visibility = Visibility.Visible;

            ControlService(true);
        }

        //-----------------------------------------------------------------
        // Database export / import
        //-----------------------------------------------------------------
        private KeeperInfoPack CreateKeeperInfo(string csKeeperPath)
        {
            string csDBPath = CollectUtil.GetDataFolder();
            FileInfo dbFile = new FileInfo(Path.Combine(csDBPath, "Dravonix.db"));
            long dbLength = 0;
            if (dbFile.Exists)
            {
                dbLength = dbFile.Length;
            }

            return new KeeperInfoPack()
            {
                DBPath = csDBPath,
                KeeperPath = csKeeperPath,
                DBSize = TranslateUtil.TranslateFileSize(dbLength, 2),
                DBLength = dbLength,
            };
        }

        private void BtnExportDB_Click(object sender, RoutedEventArgs e)
        {
            DateTime tNow = DateTime.Now;
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = string.Format("{0}-{1}-{2}-{3}", "DRAVONIXBackup", tNow.Year, tNow.Month, tNow.Day);
            dlg.DefaultExt = ".zip";
            dlg.Filter = "ZIP (.zip)|*.zip";
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            PopupCreator.Instance.CreatePopup(PopupViewType.ExportDB, CreateKeeperInfo(dlg.FileName));
        }

        private void BtnImportDB_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".zip";
            dlg.Filter = "ZIP (.zip)|*.zip";
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            // The import replaces the data folder the service holds open, so the service is
            // stopped first, and started again when the import view closes, however it ends.
            string csKeeperPath = dlg.FileName;
            bool bWasRunning = (m_serverStatus == ServerStatus.Health);
            ControlService(false, delegate
            {
                if (PopupCreator.Instance.CreatePopup(PopupViewType.ImportDB, CreateKeeperInfo(csKeeperPath)) && bWasRunning)
                {
                    foreach (Window wnd in OwnedWindows)
                    {
                        PopupWindow popup = wnd as PopupWindow;
                        if (popup != null && popup.Type == PopupViewType.ImportDB)
                        {
                            popup.Closed += delegate { ControlService(true); };
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Called after a successful import, which also brings back the service's config file.
        /// </summary>
        public void ReloadSetting()
        {
            Config.Instance.Reload();
            if (!string.IsNullOrEmpty(Config.Instance.Data.UILangPrefer))
            {
                LangManager.Instance.ChangeUI(Config.Instance.Data.UILangPrefer);
            }
            CheckPublicAddress();
        }

        //-----------------------------------------------------------------
        // Settings / About
        //-----------------------------------------------------------------
        private void BtnSetting_Click(object sender, RoutedEventArgs e)
        {
            PopupCreator.Instance.CreatePopup(PopupViewType.Settings);
        }

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            PopupCreator.Instance.CreatePopup(PopupViewType.About);
        }
    }
}
