/*
 * Main window of the manager application: it brings up shared singletons (log, task agent, config,
 * user settings), fills the settings menu, and then either shows the first-use walkthrough or
 * queues a background service-initialization task. Work runs as queued tasks whose finish handlers
 * drive the next step: AfterInitialClient calls AfterConnectChange(true), which queues an alarm
 * check whose handler ShowAlarmView unlocks the screen and starts the 20-second check timer. Each
 * tick queues a session check, and AfterCheck updates the account state, connection indicator and
 * auto-hiding tooltips. The license held in m_license chooses which tab opens and is pushed into
 * the three child views. Losing the connection releases views, locks the screen and stops the
 * timer.
 */
namespace ManagerAP {
    using System;
    using ManagerAP.Alarm;
    using ManagerAP.Monitor;
    using ManagerAP.Task;
    using ManagerAP.View;
    using valderen.Dravonix;
    using valderen.Dravonix.License;
    using valderen.Dravonix.Task;
    using ShareUILibrary;
    using ShareUILibrary.Model;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using LanguagePack;
    using ManagerAP.Command;
    using System.Collections.Generic;

    /// <summary>
    /// Interaction logic for ManagerMainWindow.xaml
    /// </summary>
    public partial class ManagerMainWindow : Window {
        /// <summary>
        /// Drives the periodic session and connection check; its 20-second interval is set in the
        /// constructor, it is started by ShowAlarmView and stopped by AfterConnectChange(false).
        /// </summary>
        private DispatcherTimer m_CheckTimer = new DispatcherTimer();
        /// <summary>
        /// Last connection state shown on the connect button; UpdateConnectStatus only repaints
        /// when a new value differs, so a first report of false while this is still false changes
        /// nothing.
        /// </summary>
        private bool m_bConnected = false;
        /// <summary>
        /// Session status that last popped the account tip, compared in AfterCheck so the tip only
        /// pops again on a change.
        /// </summary>
        private SystemCmdStatus m_sessionStatus = SystemCmdStatus.Default;
        /// <summary>
        /// Latest session result, kept so OnChangeLanguage can rebuild the account tooltip text in
        /// the new language.
        /// </summary>
        private SessionResult m_currSessionResult = null;
        /// <summary>
        /// Starts as an empty LicenseInfo until ProtectFeature replaces it; its CheckValid result
        /// gates the alarm settings popup and picks the tab opened on unlock.
        /// </summary>
        private LicenseInfo m_license = new LicenseInfo();

        #region Component Access
        public MonitorViewer MonitorUI {
            get {
                return this.MyMonitorView;
            }
        }

        public CommandViewer CommandUI {
            get {
                return this.MyCommandView;
            }
        }

        public AlarmViewer AlarmUI {
            get {
                return this.MyAlarmView;
            }
        }
        #endregion

        #region PreConstructor
        /// <summary>
        /// Singletons and the preferred UI language are set up before the XAML tree is built; the
        /// window-procedure hook is attached in SourceInitialized because the native handle does
        /// not exist until then.
        /// </summary>
        public ManagerMainWindow() {
            InitialDravonix();

            this.InitializeComponent();

            this.SourceInitialized += this.win_SourceInitialized;

            #region Setting Menu
            var items = this.SettingMenuView.MenuItems;

            items.Add(new MyMenuItem {
                StringID = "IDS_MENU_OPTION",
                Tag = PopupViewType.Option
            });

            items.Add(new MyMenuItem {
                StringID = "IDS_SETTING_REMOTECONFIG",
                Tag = PopupViewType.Alarm
            });

            items.Add(new MyMenuItem {
                StringID = "IDS_TABLE_ACCOUNT",
                Tag = PopupViewType.Account
            });      

            items.Add(new MyMenuItem {
                StringID = "IDS_DLG_ACTIVATE_LICENSE",
                Tag = PopupViewType.Activation
            });

            items.Add(new MyMenuItem {
                StringID = "IDS_DLG_REG_TITLE",
                Tag = PopupViewType.Registration
            });

            items.Add(new MyMenuItem {
                StringID = "IDS_BUTTON_EXPORT",
                Tag = PopupViewType.ExportData
            });

            items.Add(new MyMenuItem {
                StringID = "IDS_SETTING_LOG",
                Tag = PopupViewType.Log
            });

            items.Add(new MyMenuItem {
                StringID = "IDS_SETTING_ABOUT",
                Tag = PopupViewType.About
            });

            // The menu items must be added before SetupMenu, since it is called only once here,
            // after all eight are in place.
            this.SettingMenuView.SetupMenu(false);
            this.SettingMenuView.SetPreferHeight(280);
            // Each item's Tag is a PopupViewType, which ClickMenuHandle casts back to decide which
            // popup to open.
            this.SettingMenuView.OnClickItem = new SettingMenu.ClickMenuHandle(this.ClickMenuHandle);
            #endregion

            // The timer is only configured here; it stays stopped until startup finishes in
            // ShowAlarmView.
            m_CheckTimer.Tick += new EventHandler(check_tick);
            m_CheckTimer.Interval = new TimeSpan(0, 0, 20);

            // register language change event.
            LangManager.Instance.AddLanguageEvent(this.OnChangeLanguage);

            FocusTextBox.Register();
        }
        #endregion

        #region Language Change
        /// <summary>
        /// Rebuilds texts the window sets in code rather than through resources; the connect tip
        /// uses the client's current validity and the account tip reuses the cached session result,
        /// which does nothing while no result has arrived yet.
        /// </summary>
        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent) {
            this.tbStartConnect.Text = ChangeEvent.Link.LS("IDS_START_CONNECT");

            this.UpdateConnectTipText(OClient.Instance.CheckValid());
            this.UpdateAccountTipText(m_currSessionResult);
        }
        #endregion

        #region Setting Menu Click Event Handle
        /// <summary>
        /// The cast fails for a tag that is not a PopupViewType, and that exception is caught and
        /// logged below like any popup failure.
        /// </summary>
        public void ClickMenuHandle(object tag) {
            try {
                PopupViewType viewType = (PopupViewType)tag;
                // Without a valid license the alarm settings popup is not opened at all; the
                // window switches to the command tab instead.
                if(viewType == PopupViewType.Alarm && !m_license.CheckValid()) {
                    this.rbSwitchCommand.IsChecked = true;
                    this.ShowMainTab(ManagerMainTab.CommandView);
                    return;
                }
                PopupCreator.Instance.CreatePopup(viewType, null);
                // Only these four popups trigger an account validation after being created; the
                // others open without it.
                if (viewType == PopupViewType.Alarm
                    || viewType == PopupViewType.Option
                    || viewType == PopupViewType.Registration
                    || viewType == PopupViewType.ExportData) {
                    PopupCreator.Instance.ValidateAccount();
                }
            }
            catch (Exception ex) {
                RuntimeLog.Instance.Exception("Open setting window error,", ex);
            }
        }
        #endregion

        #region Main Window Event

        #region Main tab

        private void BtnSetting_Click(object sender, RoutedEventArgs e) {
            SettingMenuView.Visibility = System.Windows.Visibility.Visible;
        }

        private void rbSwitchAlarm_Click(object sender, RoutedEventArgs e) {
            this.ShowMainTab(ManagerMainTab.AlarmView);
        }

        private void rbSwitchMonitor_Click(object sender, RoutedEventArgs e) {
            this.ShowMainTab(ManagerMainTab.MonitorView);
        }

        private void rbSwitchCommand_Click(object sender, RoutedEventArgs e) {
            this.ShowMainTab(ManagerMainTab.CommandView);
        }

        /// <summary>
        /// All three views are hidden first so at most one is visible afterwards; a tab value
        /// outside the three cases leaves every view hidden.
        /// </summary>
        public void ShowMainTab(ManagerMainTab tab) {
            this.MyAlarmView.Visibility = Visibility.Hidden;
            this.MyMonitorView.Visibility = Visibility.Hidden;
            this.MyCommandView.Visibility = Visibility.Hidden;

            switch (tab) {
                case ManagerMainTab.AlarmView:
                    this.MyAlarmView.Visibility = System.Windows.Visibility.Visible;
                    break;

                case ManagerMainTab.MonitorView:
                    this.MyMonitorView.Visibility = System.Windows.Visibility.Visible;
                    break;

                case ManagerMainTab.CommandView:
                    this.MyCommandView.Visibility = System.Windows.Visibility.Visible;
                    // The command list is downloaded again each time this tab is shown, not just
                    // the first time.
                    this.MyCommandView.DownloadCommand(0);
                    break;
            }
        }
        #endregion

        private void CaptionBar_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == MouseButton.Left) {
                try {
                    // WPF's DragMove throws when the left button is no longer down by the time it
                    // runs, so the exception is swallowed to keep a quick click from failing.
                    this.DragMove();
                }
                catch (Exception) {
                }
            }
        }

        #region WindowProc

        /// <summary>
        /// Hooks WindowProc into the native message loop so sizing limits and DPI changes can be
        /// handled before WPF sees them.
        /// </summary>
        private void win_SourceInitialized(object sender, EventArgs e) {
            var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            System.Diagnostics.Debug.Assert(source != null);
            source.AddHook(WindowProc);
        }

        /// <summary>
        /// Truncates to the low 16 bits and sign-extends; for example 0x00C00090 gives 0x90 = 144,
        /// and a low word of 0x8000 or more comes out negative.
        /// </summary>
        private static int Low16(IntPtr value) {
            return unchecked((short)value.ToInt64());
        }

        /// <summary>
        /// Shifts the high word down before truncating; for 0x00C00090 the result is 0xC0 = 192.
        /// </summary>
        private static int High16(IntPtr value) {
            return unchecked((short)(value.ToInt64() >> 16));
        }

        /// <summary>
        /// Static, so it touches no window state; the DPI value goes to the shared ResourceManager.
        /// It returns zero for every message.
        /// </summary>
        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            switch (msg) {
                case WM.GETMINMAXINFO:
                    WindowSizeInfo.WmGetMinMaxInfo(hwnd, lParam);
                    // Marking the message handled stops WPF's own processing from overwriting the
                    // limits WindowSizeInfo wrote into lParam.
                    handled = true;
                    break;
                case 0x2e0:    // WM_DPICHANGED
                    // For this message the low word of wParam carries the new DPI. The message is
                    // left unhandled so WPF still does its own rescaling.
                    int newDpi = Low16(wParam);
                    ResourceManager.Instance.DpiPerMonitor = newDpi;
                    Console.WriteLine("DPI changed event, new dpi: " + newDpi.ToString());
                    break;
            }

            return IntPtr.Zero;
        }
        #endregion

        #region Title Button

        private void BtnMinApp_Click(object sender, RoutedEventArgs e) {
            this.WindowState = WindowState.Minimized;
        }

        private void BtnCloseApp_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void BtnRestore_Click(object sender, RoutedEventArgs e) {
            this.WindowState = WindowState.Normal;
        }

        private void BtnMax_Click(object sender, RoutedEventArgs e) {
            this.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Swaps the maximize and restore buttons to match the window state and hides the
        /// background border while maximized.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
            if(WindowState == WindowState.Maximized) {
                this.BtnRestore.Visibility = Visibility.Visible;
                this.BtnMax.Visibility = Visibility.Collapsed;
                this.BKBorder.Visibility = Visibility.Hidden;
            }
            else {
                this.BtnRestore.Visibility = Visibility.Collapsed;
                this.BtnMax.Visibility = Visibility.Visible;
                this.BKBorder.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #endregion

        #region ManagerAP Flow

        /// <summary>
        /// Log, task agent and config are initialized in this order with the manager scope before
        /// user settings; an empty language preference keeps the current UI language.
        /// </summary>
        private void InitialDravonix() {
            ManagerWnd.Instance.SetWindow(this);

            RuntimeLog.Instance.InitialData(FunctionScope.ManagerAP);
            TaskAgent.Instance.InitialData(FunctionScope.ManagerAP);
            Config.Instance.InitialData(FunctionScope.ManagerAP);
            UserSetting.Instance.InitialData();

            if (!string.IsNullOrEmpty(Config.Instance.Data.UILangPrefer)) {
                LanguagePack.LangManager.Instance.ChangeUI(Config.Instance.Data.UILangPrefer);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {

            RuntimeLog.Instance.Log(LogStatus.Default, "Dravonix manager window loaded, ver: " + CollectUtil.GetAPPBuildVersion());

            // OOBE
            if (UserSetting.Instance.Data.FirstUse) {
                ShowOOBE();
                return;
            }

            this.InitialClient();
        }

        private void Window_Closing(object sender, CancelEventArgs e) {
            RuntimeLog.Instance.Log(LogStatus.Default, "Dravonix manager window closing.");
            // Writes the log out on close.
            RuntimeLog.Instance.SaveLog();
        }

        /// <summary>
        /// With bFirstInitial true the discovery overlay and an indeterminate progress bar are
        /// shown; the second pass started from AfterConnectChange passes false and runs without the
        /// overlay.
        /// </summary>
        private void InitialClient(bool bFirstInitial = true) {
            if (bFirstInitial) {
                this.DiscoveryServiceGrid.Visibility = System.Windows.Visibility.Visible;
                this.FindProgressBar.IsIndeterminate = true;
                this.SearchGrid.Visibility = System.Windows.Visibility.Visible;
            }

            InitialServiceTask task = new InitialServiceTask();
            task.FirstInitial = bFirstInitial;
            task.TaskNotify = new OTask.FinishHandler(this.AfterInitialClient);
            TaskAgent.Instance.Add(task);
        }

        /// <summary>
        /// Runs when the initialization task finishes; any other task type is ignored.
        /// </summary>
        private void AfterInitialClient(OTask task) {
            InitialServiceTask clientTask = task as InitialServiceTask;
            if (clientTask == null) {
                return;
            }

            // No client info means the server was not reached: the progress stops, the search area
            // hides and the connect-server popup opens, while the discovery grid stays visible
            // behind it.
            if (OClient.Instance.Info == null) {
                this.FindProgressBar.IsIndeterminate = false;
                this.SearchGrid.Visibility = System.Windows.Visibility.Hidden;
                PopupCreator.Instance.CreatePopup(PopupViewType.ConnectServer, true);
                RuntimeLog.Instance.Log(LogStatus.Default, "Server connect error, show setting window.");
                RuntimeLog.Instance.SaveLog();
                return;
            }

            // Language Check
            if (LangManager.Instance.Region.Culture != Config.Instance.Data.UILangPrefer) {
                LangManager.Instance.ChangeUI(Config.Instance.Data.UILangPrefer);
                Config.Instance.Save();
            }

            // Only the first pass triggers AfterConnectChange(true); that call starts another
            // InitialClient(false) whose result arrives with FirstInitial false, so the two calls
            // do not loop.
            if (clientTask.FirstInitial) {
                this.AfterConnectChange(true);
            }

            if(clientTask.Info != null) {
                // A license returned by the task is pushed to the views before the alarm check
                // finishes.
                this.ProtectFeature(clientTask.Info, false);
            }
        }

        /// <summary>
        /// Finish handler of the alarm check queued in AfterConnectChange; a missing task or alert
        /// list skips the alarm setup, and the rest of startup still runs.
        /// </summary>
        private void ShowAlarmView(OTask task) {
            CheckAlarmTask checkTask = task as CheckAlarmTask;
            if (checkTask != null && checkTask.vAlertInfo != null) {
                AlarmUI.SetupAlarm(checkTask.vAlertInfo);
            }

            bool isVersionNotSupport = false;
            int BuildVersion = CollectUtil.GetAPPBuildVersion();
            if (!Config.Instance.SupportFeature(NewFeature.ExportStatistic)) {
                isVersionNotSupport = true;
            }
            else {
                // The app and the server must map to the same database version. A server without
                // ExportStatistic counts as a mismatch too. The warning is shown and logged, but
                // startup still continues.
                if (Config.Instance.SupportDBVersion(BuildVersion) != Config.Instance.SupportDBVersion(Config.Instance.Data.ServerProperty.Build))
                    isVersionNotSupport = true;
            }            

            if (isVersionNotSupport) {
                MessageBox.Show(Application.Current.MainWindow, LangManager.Instance.LS("IDS_MSG_VERSION_NOTMATCH"), "DRAVONIX", MessageBoxButton.OK, MessageBoxImage.Hand);
                RuntimeLog.Instance.Log(LogStatus.Warning, string.Format("ManagerAP build version not matched, ManagerAP: {0}, Server: {1}.", CollectUtil.GetVersion(), Config.Instance.Data.ServerProperty.GetVersion()));
            }

            // Unlocking selects the alarm tab with a valid license and the monitor tab otherwise,
            // then monitor data is downloaded and the overlay collapsed.
            this.LockMainScreen(false);
            this.MyMonitorView.DownloadInfo();

            this.FindProgressBar.IsIndeterminate = false;
            this.DiscoveryServiceGrid.Visibility = System.Windows.Visibility.Collapsed;
            // Periodic session checks begin only once startup has reached this point.
            this.m_CheckTimer.Start();
            RuntimeLog.Instance.Log(LogStatus.Default, "Finish startup, show alarm view.");
            RuntimeLog.Instance.SaveLog();
        }
        #endregion

        #region Function Handle

        /// <summary>
        /// True routes the text to the banner's alert style, false to its success style.
        /// </summary>
        public void ShowMessage(bool bAlert, string csMessage) {
            if (bAlert) {
                this.StatusBanner.ShowAlertMessage(csMessage);
            }
            else {
                this.StatusBanner.ShowSuccessMessage(csMessage);
            }
        }

        #region Account
        /// <summary>
        /// An expired account goes straight to the login prompt; default, empty and logged-in
        /// states open the account popup, and any other status does nothing.
        /// </summary>
        private void BtnAccount_Click(object sender, RoutedEventArgs e) {
            switch (PopupCreator.Instance.AccountStatus) {
                case AccountLoginStatus.Default:
                case AccountLoginStatus.Empty:
                case AccountLoginStatus.Login:
                    PopupCreator.Instance.CreatePopup(PopupViewType.Account, false);
                    break;

                case AccountLoginStatus.Expire:
                    PopupCreator.Instance.ShowAccountLogin();
                    break;
            }
        }

        /// <summary>
        /// Sets the button content, shared account status and displayed name together so they stay
        /// in step.
        /// </summary>
        public void UpdateAccount(bool bLogin, bool bFromSessionCheck = true) {
            if (bLogin) {
                this.BtnAccount.Content = "BtnAccountLogin";
                PopupCreator.Instance.AccountStatus = AccountLoginStatus.Login;
                this.tbAccountName.Text = PopupCreator.Instance.GetAccountName();
            }
            else {
                this.BtnAccount.Content = "BtnAccount";
                PopupCreator.Instance.AccountStatus = AccountLoginStatus.Empty;
                this.tbAccountName.Text = string.Empty;
            }

            // Calls from the session check pass true and skip this block, so AfterCheck calling
            // this method does not queue another check.
            if (!bFromSessionCheck) {
                // reset check count
                if (bLogin) {
                    // After a user login a check is queued right away instead of waiting up to 20
                    // seconds for the next tick; sender and args are not read.
                    this.check_tick(null, null);
                }
                else {
                    this.tbAccountTooltip.Text = string.Empty;
                }
            }
        }
        #endregion

        #region Check session and connection
        /// <summary>
        /// Each tick queues a new check task carrying the current account session; the result is
        /// handled in AfterCheck.
        /// </summary>
        private void check_tick(object sender, EventArgs e) {
            CheckSessionTask checkTask = new CheckSessionTask();
            checkTask.session = PopupCreator.Instance.GetAccountSession();
            checkTask.TaskNotify = new OTask.FinishHandler(AfterCheck);
            TaskAgent.Instance.Add(checkTask);
        }

        private void AfterCheck(OTask task) {
            CheckSessionTask checkTask = task as CheckSessionTask;
            if (checkTask == null) {
                return;
            }

            // Account status
            if (!checkTask.SessionValid) {
                if (PopupCreator.Instance.AccountStatus == AccountLoginStatus.Login) {
                    // The expiry prompt is shown only while the server is reachable, so a lost
                    // connection does not pop it.
                    if(checkTask.ConnectValid) {
                        //Show Account Expire automatically
                        PopupCreator.Instance.AccountExpired();
                    }
                    this.BtnAccount.Content = "BtnAccount";
                    PopupCreator.Instance.AccountStatus = AccountLoginStatus.Expire;
                    this.tbAccountName.Text = string.Empty;
                }
            }
            else {
                // A valid session re-applies the logged-in state through UpdateAccount with its
                // default bFromSessionCheck of true.
                UpdateAccount(true);
            }

            // Connection status
            UpdateConnectStatus(checkTask.ConnectValid);

            // Session countdown
            if (checkTask.AccountResult == null) {
                // Without a session result the cached result and account tip keep their previous
                // values.
                return;
            }
            this.m_currSessionResult = checkTask.AccountResult;
            this.UpdateAccountTipText(m_currSessionResult);

            // m_sessionStatus starts as Default, so the first session result always pops the
            // account tip. After that, only a status change does.
            if (this.m_sessionStatus != m_currSessionResult.Status) {
                this.m_sessionStatus = m_currSessionResult.Status;
                this.ShowAutoHideTip(TooltipType.Account);
            }
        }

        /// <summary>
        /// Works only on a change; for example, after AfterConnectChange(true) sets true, later
        /// ticks that also report true return at once, and the first false repaints the button and
        /// pops the tip.
        /// </summary>
        private void UpdateConnectStatus(bool bConnect) {
            if (this.m_bConnected != bConnect) {
                this.m_bConnected = bConnect;
            }
            else {
                return;
            }

            if (bConnect) {
                BtnConnect.Content = "BtnConnectOK";
            }
            else {
                BtnConnect.Content = "BtnConnectError";
            }

            UpdateConnectTipText(bConnect);
            this.ShowAutoHideTip(TooltipType.Connection);
        }
        #endregion

        #region UI Status

        /// <summary>
        /// Param, when given, must be a bool, because the cast throws otherwise; true also closes
        /// the option popup.
        /// </summary>
        public void AfterConnectChange(bool bConnect, object param = null) {
            // Change UI state
            if (bConnect) {
                if (param != null && ((bool)param)) {
                    PopupCreator.Instance.Close(PopupViewType.Option);
                }

                // The alarm check starts with an empty old-alert list and InitialDownload set, and
                // its result continues startup in ShowAlarmView.
                CheckAlarmTask checkTask = new CheckAlarmTask();
                checkTask.TaskNotify = new OTask.FinishHandler(this.ShowAlarmView);
                checkTask.InitialDownload = true;
                checkTask.vOldAlertInfo = new List<valderen.Dravonix.Alarm2EventItem>();
                TaskAgent.Instance.Add(checkTask);

                // Runs a second, overlay-free initialization pass alongside the alarm check.
                this.InitialClient(false);
            }
            else {
                //  need to check session
                PopupCreator.Instance.ResetAccountLogin();
                // Only the monitor and command views are released; the alarm view is left as is
                // but hidden by the lock below.
                MyMonitorView.Release();
                MyCommandView.Release();

                this.LockMainScreen(true);
                this.m_CheckTimer.Stop();
            }

            // Runs in both branches so the connect button and tip follow the new state.
            UpdateConnectStatus(bConnect);
        }
        #endregion

        #region Main Function
        /// <summary>
        /// Locking hides all three views and disables the function grid while still checking the
        /// alarm tab button.
        /// </summary>
        private void LockMainScreen(bool bLock) {
            if (bLock) {
                this.rbSwitchAlarm.IsChecked = true;
                MyMonitorView.Visibility = Visibility.Hidden;
                MyAlarmView.Visibility = Visibility.Hidden;
                this.MyCommandView.Visibility = Visibility.Hidden;
                this.MainFuncGrid.IsEnabled = false;
            }
            else {
                MainFuncGrid.IsEnabled = true;
                // With a valid license the alarm tab opens; otherwise the monitor tab opens.
                if (m_license.CheckValid()) {
                    this.rbSwitchAlarm.IsChecked = true;
                    this.ShowMainTab(ManagerMainTab.AlarmView);
                }
                else {
                    this.rbSwitchMonitor.IsChecked = true;
                    this.ShowMainTab(ManagerMainTab.MonitorView);
                }
            }
        }

        private void BtnConnect_Click(object sender, RoutedEventArgs e) {
            PopupCreator.Instance.CreatePopup(PopupViewType.ConnectServer, null);
        }

        public void ShowForeground() {
            this.Activate();
        }

        /// <summary>
        /// Replaces the stored license and passes it to each child view; the upload flag only
        /// matters to the monitor view.
        /// </summary>
        public void ProtectFeature(LicenseInfo Info, bool bAfterUpload) {
            m_license = Info;
            this.MyAlarmView.ProtectFeature(m_license);
            this.MyCommandView.ProtectFeature(m_license);
            this.MyMonitorView.ProtectFeature(m_license, bAfterUpload);
        }

        public bool IsLicenseValid() {
            return m_license.CheckValid();
        }

        public bool IsLicenseActivated() {
            return m_license.CheckActivated();
        }
        #endregion

        #region OOBE
        private void ShowOOBE() {
            OOBEGrid.Visibility = Visibility.Visible;
            OOBE oobe = new OOBE();
            oobe.AfterOOBE = new OOBE.FinishOOBEHandler(this.AfterShowOOBE);
            OOBEGrid.Children.Add(oobe);
        }

        /// <summary>
        /// FirstUse is cleared and saved before initialization starts, so the next launch skips the
        /// walkthrough even if connecting fails.
        /// </summary>
        public void AfterShowOOBE(int PageIndex) {
            OOBEGrid.Children.Clear();
            OOBEGrid.Visibility = Visibility.Hidden;

            UserSetting.Instance.Data.FirstUse = false;
            UserSetting.Instance.Save();

            InitialClient();
        }
        #endregion
        #endregion

        #region Navi Tooltip
        /// <summary>
        /// Default has no case in the tooltip switches, so passing it shows or hides nothing.
        /// </summary>
        private enum TooltipType {
            Default, Connection, Account
        }

        private void BtnConnect_MouseEnter(object sender, MouseEventArgs e) {
            this.ShowNaviTooltip(TooltipType.Connection, true);
        }

        private void BtnConnect_MouseLeave(object sender, MouseEventArgs e) {
            this.ShowNaviTooltip(TooltipType.Connection, false);
        }

        /// <summary>
        /// Each call starts its own 5-second timer, and every timer closes both tips; with two tips
        /// shown close together, the earlier timer closes both.
        /// </summary>
        private void ShowAutoHideTip(TooltipType type) {
            switch(type) {
                case TooltipType.Connection:
                    this.ShowNaviTooltip(TooltipType.Connection, true);
                    break;
                case TooltipType.Account:
                    this.ShowNaviTooltip(TooltipType.Account, true);
                    break;

            }

            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += new EventHandler(CloseTip_tick);
            timer.Interval = new TimeSpan(0, 0, 5);
            timer.Start();
        }

        private void CloseTip_tick(object sender, EventArgs e) {
            DispatcherTimer timer = sender as DispatcherTimer;
            if (timer != null) {
                // Stopping the sender makes each timer fire only once.
                timer.Stop();
            }

            this.ShowNaviTooltip(TooltipType.Connection, false);
            this.ShowNaviTooltip(TooltipType.Account, false);
        }

        /// <summary>
        /// A tip only opens when its text is non-empty, so nothing appears until
        /// UpdateConnectTipText or UpdateAccountTipText has filled it.
        /// </summary>
        private void ShowNaviTooltip(TooltipType type, bool bShow) {
            switch (type) {
                case TooltipType.Connection:
                    if (bShow) {
                        if (!string.IsNullOrEmpty(this.tbConnectTooltip.Text)) {
                            this.ConnectTipPopup.IsOpen = true;
                        }
                    }
                    else {
                        this.ConnectTipPopup.IsOpen = false;
                    }
                    break;

                case TooltipType.Account:
                    if (bShow) {
                        if (!string.IsNullOrEmpty(this.tbAccountTooltip.Text)) {
                            this.AccountTipPopup.IsOpen = true;
                        }
                    }
                    else {
                        this.AccountTipPopup.IsOpen = false;
                    }
                    break;
            }
        }

        private void BtnAccount_MouseEnter(object sender, MouseEventArgs e) {
            this.ShowNaviTooltip(TooltipType.Account, true);
        }

        private void BtnAccount_MouseLeave(object sender, MouseEventArgs e) {
            this.ShowNaviTooltip(TooltipType.Account, false);
        }

        /// <summary>
        /// With no service address yet the previous tip text is kept; otherwise the text shows host
        /// and port joined by a colon, with the connect or stop time in local time.
        /// </summary>
        private void UpdateConnectTipText(bool bConnect) {
            if (OClient.Instance.ServiceUri == null) {
                return;
            }

            if (bConnect) {
                this.tbConnectTooltipTime.Text = OClient.Instance.ConnectTime.ToLocalTime().ToString();
                this.tbConnectTooltip.Text = string.Format(LangManager.Instance.LS("IDS_MSG_CONNECT_STATUS_TIP"), OClient.Instance.ServiceUri.Host + ":" + OClient.Instance.ServiceUri.Port.ToString());
            }
            else {
                this.tbConnectTooltipTime.Text = OClient.Instance.StopTime.ToLocalTime().ToString();
                this.tbConnectTooltip.Text = string.Format(LangManager.Instance.LS("IDS_MSG_DISCONNECT_STATUS_TIP"), OClient.Instance.ServiceUri.Host + ":" + OClient.Instance.ServiceUri.Port.ToString());
            }
        }

        /// <summary>
        /// A null result leaves the tip unchanged, as does any status without a case here.
        /// </summary>
        private void UpdateAccountTipText(SessionResult result) {
            if (result == null) {
                return;
            }

            switch (result.Status) {
                case SystemCmdStatus.SessionValid:
                    this.tbAccountTooltip.Text = string.Format(LangManager.Instance.LS("IDS_MSG_SESSION_EXPIRE_AFTER"), valderen.Dravonix.TranslateUtil.ConvertTimeSpan(result.ValidCountdown));
                    break;

                case SystemCmdStatus.SessionNotMatch:
                    string csMessage = string.Empty;
                    // A mismatch with no reason reuses the null-session message; with a reason the
                    // reason is formatted into the message.
                    if (string.IsNullOrEmpty(result.Reason)) {
                        csMessage = LangManager.Instance.LS("IDS_MSG_SESSION_NULL");
                    }
                    else {
                        csMessage = string.Format(LangManager.Instance.LS("IDS_MSG_SESSION_OTHER_PLACE"), result.Reason);
                    }
                    this.tbAccountTooltip.Text = csMessage;
                    break;

                case SystemCmdStatus.SessionTimeout:
                    this.tbAccountTooltip.Text = LangManager.Instance.LS("IDS_MSG_SESSION_TIMEOUT");
                    break;

                case SystemCmdStatus.SessionNull:
                    this.tbAccountTooltip.Text = LangManager.Instance.LS("IDS_MSG_SESSION_NULL");
                    break;
            }
        }
        #endregion
    }
}
