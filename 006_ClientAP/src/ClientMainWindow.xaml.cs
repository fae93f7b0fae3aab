/*
 * Runs the main window of a battery-monitoring client. The constructor loads configuration and
 * language, queues a StartClientTask and starts a thread-pool timer that fires every two seconds.
 * Work runs as TaskAgent tasks: handlers set through TaskNotify chain the flow from startup to
 * InitialClient, and from each capture on to registration and reporting, while TaskFinalize
 * handlers are moved to the UI thread by UpdateUITask and ProcessUIResponse. The static _accessKey
 * lock serializes timer ticks, power-mode events and the remote-update flag. The public Show,
 * Display and Change methods may be called from any thread and post their UI work through
 * ProcessUIResponse. Closing the window only hides it; AppShutdown performs the real teardown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

using H.NotifyIcon;
using Microsoft.Win32;

using valderen.Dravonix;
using valderen.Hardware;

using LanguagePack;

using ClientAP.View;

using ClientAP.Task;

using ClientAP.Hardware;

using ClientAP.Model;
using ClientAP.Alarm;

using ShareUILibrary;
using valderen.Dravonix.Task;

namespace ClientAP
{
    /// <summary>
    /// Interaction logic for ClientMainWindow.xaml
    /// </summary>
    public partial class ClientMainWindow : Window
    {
        #region Constructor & Destructor

        /// <summary>
        /// The order of these steps matters. InitialDravonix sets configuration and the preferred
        /// language before InitializeComponent builds the controls, and ConnectSDK must come after
        /// InitializeComponent because it touches LoadDataProgressBar and LoadDataGrid.
        /// </summary>
        public ClientMainWindow()
        {
            Guid guidData = Guid.NewGuid();
            // A fresh Guid's hash gives each run its own seed. m_rnd is used only by CreateAlert
            // to invent test alerts.
            m_rnd = new Random(guidData.GetHashCode());

            // Both helpers must exist before ConnectSDK starts the timer. Its first tick, 250 ms
            // later, reaches m_ECChecker, and power events and AfterCapture use m_suspendRecorder.
            m_ECChecker = new ECServiceChecker();
            m_suspendRecorder = new SuspendRecorder();

            InitialDravonix();

            InitializeComponent();

            ConnectSDK();

            // Entries tagged with a PopupViewType go to PopupCreator through ClickMenuHandle;
            // entries with string tags take the debug branches there.
            ObservableCollection<MyMenuItem> vItems = SettingMenuView.MenuItems;
            vItems.Add(new MyMenuItem() { StringID = "IDS_MENU_OPTION", Tag = PopupViewType.Option });
            vItems.Add(new MyMenuItem() { StringID = "IDS_SETTING_INFO", Tag = PopupViewType.Detail });
            vItems.Add(new MyMenuItem() { StringID = "IDS_DLG_ISSUE_REPORT", Tag = PopupViewType.Issue });
            vItems.Add(new MyMenuItem() { StringID = "IDS_SETTING_LOG", Tag = PopupViewType.Log });
            vItems.Add(new MyMenuItem() { StringID = "IDS_SETTING_ABOUT", Tag = PopupViewType.About });

            // The debug entries appear only in advance mode, and their string tags select test
            // actions in ClickMenuHandle.
            if (Config.Instance.Data.ShowAdvanceMode)
            {
                vItems.Add(new MyMenuItem() { Name = "Test data", Tag = "testdata" });
                vItems.Add(new MyMenuItem() { Name = "Download error", Tag = "cpkdownloaderror" });
                vItems.Add(new MyMenuItem() { Name = "Test Gen database", Tag = "gendatabase" });
            }
            
            SettingMenuView.SetupMenu(true);
            SettingMenuView.SetPreferHeight(140);
            // Every menu click is routed to ClickMenuHandle, which handles both the popup tags and
            // the debug tags.
            SettingMenuView.OnClickItem = new SettingMenu.ClickMenuHandle(ClickMenuHandle);

            StatusBanner.ClientMode = true;
            StatusBanner.SetMaxWidth(280);

            ShareUILibrary.Model.FocusTextBox.Register();

            // m_usbDetector is created in this handler, and InitialClient later calls
            // m_usbDetector.OnDeviceChange, so SourceInitialized has to run before that call.
            SourceInitialized += new EventHandler(MainWindow_SourceInitialized);

            // Other programs reach the running client through its pipe.
            m_pipeTransfer.Start();
        }        
        #endregion

        #region Properties

        /// <summary>
        /// Set to false by ConnectSDK and to true by CreateTestData when the simulate sampler
        /// replaces the live one.
        /// </summary>
        public bool UseSimulateData { get; set; }

        /// <summary>
        /// Set to true when closing hides the window and to false again whenever the window is
        /// activated.
        /// </summary>
        public bool HideTrayIcon { get; set; }
        #endregion

        #region System Initialize & Clean
        /// <summary>
        /// Registers this window as ClientWnd.Instance.Window, which the countdown debug branch
        /// reaches through. It also sets TaskAgent's ResponseUI to UpdateUITask, so every finished
        /// task with a TaskFinalize handler is run on the UI thread.
        /// </summary>
        private void InitialDravonix()
        {
            ClientWnd.Instance.Window = this;

            RuntimeLog.Instance.InitialData(FunctionScope.ClientAP);
            TaskAgent.Instance.ResponseUI = new TaskAgent.FinishDispatcher(UpdateUITask);
            Config.Instance.InitialData(FunctionScope.ClientAP);

            //update ui language setting
            if (!string.IsNullOrEmpty(Config.Instance.Data.UILangPrefer))
            {
                // An empty preference leaves LangManager on its default language; the same rule is
                // applied again in AfterReport when the server changes UI settings.
                LangManager.Instance.ChangeUI(Config.Instance.Data.UILangPrefer);
            }
        }

        /// <summary>
        /// The timer starts before the SDK connects, but ticks queue no capture until
        /// AfterStartClient sets m_bStartClientReady. The loading overlay shown here is hidden
        /// again by InitialClient.
        /// </summary>
        private void ConnectSDK()
        {
            // The first tick comes after 250 ms and the next ones every 2000 ms on a thread-pool
            // thread, never on the UI thread.
            m_checkClientTimer = new System.Threading.Timer(power_check_Tick, null, 250, 2*1000);
            RuntimeLog.Instance.Log(LogStatus.Default, "Start check timer, interval: 2 seconds");
            
            LoadDataProgressBar.IsIndeterminate = true;
            LoadDataGrid.Visibility = Visibility.Visible;
            
            UseSimulateData = false;
            m_computer = HardwareSampler.Venus;
            StartClientTask task = new StartClientTask();
            task.Computer = m_computer;
            // AfterStartClient runs when the task finishes, whether the SDK connected or not.
            task.TaskNotify = new OTask.FinishHandler(AfterStartClient);
            TaskAgent.Instance.Add(task);
        }

        /// <summary>
        /// Tasks other than StartClientTask are ignored. On a failure the sampler is closed and a
        /// message is shown, but the system events are still hooked and InitialClient still runs,
        /// so the server connection goes ahead without hardware. m_bStartClientReady stays false in
        /// that case, so timer ticks never queue a capture.
        /// </summary>
        void AfterStartClient(OTask task)
        {
            if (!(task is StartClientTask))
            {
                return;
            }

            try
            {
                CommandTracker.Instance.ConnectLanguage();
                MyDashboardViewer.SetupAlarm(null, false);
                // m_ChargerStatus may already have been set by DisplayCharger; the dashboard and
                // the charger panel are both sized from it.
                MyDashboardViewer.UpdateHardware(m_computer, m_ChargerStatus);

                UpdateChargerControl();
                // This flag gates CreateCaptureTask in ProcHardwareReport, and it is set only
                // after the dashboard and charger panel were built without an exception.
                m_bStartClientReady = true;

                RuntimeLog.Instance.Log(LogStatus.Default, "Venus SDK connect success.");
            }
            catch (Exception ex)
            {
                if (m_computer != null)
                {
                    m_computer.Close();
                }                
                MessageBox.Show(LangManager.Instance.LS("IDS_MSG_SDK_FAIL"));
                RuntimeLog.Instance.Exception("Open Venus SDK error,", ex);
            }

            // These handlers are hooked after the startup result is known, whether it succeeded or
            // not, so power and clock events are handled from then on.
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            SystemEvents.TimeChanged += new EventHandler(SystemTime_Changed);

            InitialClient();
        }

        /// <summary>
        /// Replaces the live sampler with the simulate sampler. The trackers are pointed at it and
        /// it is sampled once so the dashboard shows its data at once. RevertRegister then drops
        /// the register and report tasks that still hold the old sampler.
        /// </summary>
        private void CreateTestData()
        {
            if (m_computer != null)
            {
                m_computer.Close();
            }

            m_computer = HardwareSampler.Simulate;
            m_computer.Initial();

            UseSimulateData = true;
            CommandTracker.Instance.UpdateDevice(m_computer ,true);
            Alarm2Tracker.Instance.UpdateDevice(m_computer);
            m_computer.DoSampler();
            MyDashboardViewer.UpdateHardware(m_computer, m_ChargerStatus);
            RevertRegister();
        }

        /// <summary>
        /// A new RegisterDeviceTask is built only if one existed before, and it is bound to the
        /// current m_computer. Report tasks are discarded so CreateReportTask rebuilds them for the
        /// new sampler; the MQ task is stopped before it is dropped.
        /// </summary>
        private void RevertRegister()
        {
            if (m_registerTask != null)
            {
                //revert register to venus
                m_registerTask = null;
                CheckDeviceRegister();
            }

            m_reportTask = null;
            if (m_reportMQTask != null)
            {
                m_reportMQTask.Stop();
                m_reportMQTask = null;
            }
        }

        /// <summary>
        /// Adds one fabricated alert for each of the twelve listed alert types.
        /// </summary>
        private void CreateAlertList(List<AlertInfo> vAlerts)
        {
            CreateAlert(vAlerts, 1, AlertMessageType.Wifi);
            CreateAlert(vAlerts, 1, AlertMessageType.Performance_Report);
            CreateAlert(vAlerts, 1, AlertMessageType.Capacity_Report);
            CreateAlert(vAlerts, 1, AlertMessageType.Fcc_Report);
            CreateAlert(vAlerts, 1, AlertMessageType.Wear_Report);
            CreateAlert(vAlerts, 1, AlertMessageType.Battery_SYNERGY);
            CreateAlert(vAlerts, 1, AlertMessageType.Performance);
            CreateAlert(vAlerts, 1, AlertMessageType.Charging);
            CreateAlert(vAlerts, 1, AlertMessageType.Windows_Upgrade);
            CreateAlert(vAlerts, 1, AlertMessageType.NewMessage);
            CreateAlert(vAlerts, 1, AlertMessageType.BSOD);
            CreateAlert(vAlerts, 1, AlertMessageType.ClientDevice);
        }

        /// <summary>
        /// Each alert takes a name and a location from fixed lists, a title from TranslateUtil and
        /// its action text from TranslateActionText. Its LogTime is set back from now by a random
        /// span of 0 to 6 days, 0 to 23 hours, 0 to 59 minutes and 0 to 59 seconds.
        /// </summary>
        private void CreateAlert(List<AlertInfo> vAlerts, int count, AlertMessageType type)
        {
            List<string> vComputer = new List<string>();
            vComputer.Add("Cart 001");
            vComputer.Add("Cart 002");
            vComputer.Add("Cart 003");
            vComputer.Add("Cart 004");
            vComputer.Add("Cart 005");

            List<string> vLocaion = new List<string>();
            vLocaion.Add("ICU");
            vLocaion.Add("GR");
            vLocaion.Add("DR");
            vLocaion.Add("BU1");
            vLocaion.Add("BU2");

            // The current time is read once, so every alert made in this call is measured from the
            // same moment.
            DateTime now = DateTime.UtcNow;
            for (int i = 0; i < count; ++i)
            {
                AlertInfo info = new AlertInfo();
                info.AlertType = type;

                int computer = m_rnd.Next(0, 4);
                info.Name = vComputer[computer];

                int location = m_rnd.Next(0, 4);
                info.Location = vLocaion[location];

                info.EventText = TranslateUtil.GetAlarmTitle(type);
                info.NotifyMessage = TranslateActionText(type);
                // Worked example: if Next returns 2, 5, 10 and 30, LogTime is now minus 2 days, 5
                // hours, 10 minutes and 30 seconds; the oldest possible value is now minus 6d
                // 23:59:59.
                info.LogTime = now - new TimeSpan(m_rnd.Next(0, 7), m_rnd.Next(0, 24), m_rnd.Next(0, 60), m_rnd.Next(0, 60));

                vAlerts.Add(info);
            }
        }

        /// <summary>
        /// Returns fixed English text that is not localized. Alert types not listed return an empty
        /// string; several report types share the battery-exchange text.
        /// </summary>
        private string TranslateActionText(AlertMessageType type)
        {
            string value = string.Empty;
            switch (type)
            {
            case AlertMessageType.Wifi:
                value = "Check wifi signal";
                break;
            case AlertMessageType.Performance_Report:
                value = "Issued new battery for exchange";
                break;
            case AlertMessageType.Capacity_Report:                
            case AlertMessageType.Fcc_Report:
            case AlertMessageType.Wear_Report:
            case AlertMessageType.Battery_SYNERGY:
            case AlertMessageType.Performance:
                value = "Issued new battery for exchange";
                break;
            case AlertMessageType.Charging:
                value = "Check charging history";
                break;
            case AlertMessageType.Windows_Upgrade:
                value = "Upgrade venus bios";
                break;
            case AlertMessageType.NewMessage:
                value = "New message";
                break;
            case AlertMessageType.BSOD:
            case AlertMessageType.ClientDevice:
                value = "Check device log";
                break;
            }
            return value;
        }
        #endregion        

        #region Small Function

        private void CaptionBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is no longer down by the time it is called. The
            // catch ignores that, so a click on the caption can never bring down the window.
            if (e.ChangedButton == MouseButton.Left)
                try { DragMove(); }
                catch (Exception) { }
        }

        /// <summary>
        /// A string tag runs a debug action and returns. Any other tag is cast to PopupViewType: a
        /// tag of the wrong type or a null tag throws, and the exception is only logged.
        /// BtnConnect_Click also comes through here, using PopupViewType.Server.
        /// </summary>
        public void ClickMenuHandle(object tag)
        {
            string ctag = tag as string;
            
            if (ctag != null)
            {
                if (ctag == "testdata")
                {
                    CreateTestData();
                }
                else if(ctag ==  "lockdata")
                {
                    // This has an effect only when HardwareSampler.Simulate is a SimulateSampler;
                    // otherwise the tag does nothing.
                    SimulateSampler simulate = HardwareSampler.Simulate as SimulateSampler;
                    if (simulate != null)
                    {
                        simulate.SwitchLock();
                    }
                }
                else if (ctag == "cpkdownloaderror")
                {
                    UpgradeHelper.Instance.SetDebugDownloadError();
                }
                else if (ctag == "wifibattery")
                {
                    ChargerDataAnalysis_Test();
                }
                else if (ctag == "gendatabase")
                {
                    // The check timer is disposed so that no capture or report runs alongside the
                    // database generator. It is not created again in this class, so periodic
                    // sampling stops for the rest of the session.
                    if (m_computer != null)
                    {
                        // disable database timer
                        m_checkClientTimer.Dispose();

                        SimulateGenDatabase genDatabase = new SimulateGenDatabase(m_computer.GetDatabase());
                        genDatabase.Initial(3000, new TimeSpan(30, 0, 0, 0), new TimeSpan(0, 0, 30), new TimeSpan(0, 0, 0, 0), new TimeSpan(0, 0, 0, 0));

                        // A new Thread is a foreground thread by default, so the generator can
                        // keep the process alive until Start returns.
                        System.Threading.Thread thrd = new System.Threading.Thread(new System.Threading.ThreadStart(genDatabase.Start));
                        thrd.Start();
                    }
                }
                else if (ctag == "GmailSmtp")
                {
                    try
                    {
                    }
                    catch (Exception ex)
                    {
                        // Test failures are logged instead of being shown to the user.
                        RuntimeLog.Instance.Exception("Gmail smtp test error,", ex);
                    }
                }
                else if (ctag == "countdown")
                {
                    // Builds a sample ExecuteUpdateTask and shows it as a countdown balloon.
                    // Nothing appears unless SetupIconResource has already set the tray icon.
                    ExecuteUpdateTask task = new ExecuteUpdateTask();
                    task.cfg = null;
                    task.cmdId = 1;
                    task.showMessage = "message";
                    task.updateMessage = "Updating";
                    ClientWnd.Instance.Window.ShowCountDownMessage(LangManager.Instance.LS("IDS_MSG_UPDATE_COUNT_DOWN"), task);
                }

                // Every string tag ends here, including tags that match none of the branches, so a
                // string tag is never cast to PopupViewType.
                return;
            }

            try
            {
                PopupViewType type = (PopupViewType)tag;

                if (null == m_popupHelper)
                {
                    // PopupCreator is created on the first popup request and keeps the m_computer
                    // value from that moment. AfterCapture refreshes it only after it exists.
                    m_popupHelper = new PopupCreator(m_computer);
                }

                if (m_popupHelper != null)
                {
                    m_popupHelper.CreatePopup(type);
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Open setting window error,", e);
            }
        }

        /// <summary>
        /// Does nothing if no popup has been opened yet, because m_popupHelper is still null.
        /// </summary>
        public void ClosePopup(PopupViewType type)
        {
            if (m_popupHelper != null)
            {
                m_popupHelper.ClosePopup(type);
            }
        }
        #endregion

        #region Control event
        /// <summary>
        /// Returns early when the dashboard is already visible, so repeated clicks do no work.
        /// </summary>
        private void rbDashboard_Click(object sender, RoutedEventArgs e)
        {
            if (MyDashboardViewer.Visibility == Visibility.Visible)
            {
                return;
            }
            MyDashboardViewer.Visibility = Visibility.Visible;
            MyEventViewer.Visibility = Visibility.Hidden;
        }

        private void rbAlarm_Click(object sender, RoutedEventArgs e)
        {
            ShowAlarmView();
        }

        /// <summary>
        /// Public, so other code can switch to the alarm list. Setting rbAlarm.IsChecked keeps the
        /// radio buttons in step when the switch did not come from a click.
        /// </summary>
        public void ShowAlarmView()
        {
            if (MyEventViewer.Visibility == Visibility.Visible)
            {
                return;
            }

            rbAlarm.IsChecked = true;
            MyDashboardViewer.Visibility = Visibility.Hidden;
            MyEventViewer.Visibility = Visibility.Visible;
        }
        private void BtnShowSetting_Click(object sender, RoutedEventArgs e)
        {
            // Only shows the menu; the choice made in it reaches ClickMenuHandle through
            // OnClickItem.
            SettingMenuView.Visibility = Visibility.Visible;
        }

        private void BtnMinApp_Click(object sender, RoutedEventArgs e)
        {
            // Close is cancelled by Window_Closing, so this only hides the window to the tray.
            this.Close();
        }

        private void BtnCloseApp_Click(object sender, RoutedEventArgs e)
        {
            // Like the minimize button, this ends in Window_Closing, which cancels the close, so
            // the application keeps running.
            Close();
        }

        /// <summary>
        /// Called from the timer thread through ProcHardwareReport, so Application.Shutdown is sent
        /// to the UI thread through ProcessUIResponse.
        /// </summary>
        public void Shutdown()
        {
            Action task =
                delegate()
                {
                    Application.Current.Shutdown();
                };
            ProcessUIResponse(task);
        }
        #endregion

        #region System manager & Device register
        /// <summary>
        /// Holding _accessKey keeps timer ticks from running while the suspend or resume steps are
        /// under way. OClient's resume handling is called only after the lock is released, and only
        /// for Resume; other power modes are ignored.
        /// </summary>
        void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            bool bResume = false;
            lock (_accessKey)
            {
                switch (e.Mode)
                {
                    case PowerModes.Resume:
                        RuntimeLog.Instance.Log(LogStatus.Default, "Receive Windows Resume event");                            
                        m_suspendRecorder.Resume(m_computer);
                        CheckHardwareService(false);
                        bResume = true;
                        break;
                    case PowerModes.Suspend:
                        RuntimeLog.Instance.Log(LogStatus.Default, "Receive Windows Suspend event");
                        m_suspendRecorder.Suspend(m_computer);
                        CheckHardwareService(true);
                        // On suspend the log is written to storage before the system sleeps.
                        RuntimeLog.Instance.SaveLog();
                        break;
                }
            }

            if (bResume)
            {
                OClient.Instance.ResumeFromSuspend();
            }
        }

        /// <summary>
        /// Resume also resets device registration, marked as coming from suspend, and queues a
        /// HardwareResumeTask for the current sampler. Exceptions from the proxy are logged and not
        /// rethrown, so the power handler always completes.
        /// </summary>
        private void CheckHardwareService(bool bSuspend)
        {
            try
            {
                if (bSuspend)
                {
                    HardwareProxy.Instance.OnSuspend();
                }
                else
                {
                    HardwareProxy.Instance.OnResume();
                    ResetDeviceRegister(true, false);
                    TaskAgent.Instance.Add(new HardwareResumeTask(m_computer));
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Check EC hardware service error,", e);
            }
        }

        /// <summary>
        /// Clock changes are ignored while the hardware proxy is suspended or resume-locked.
        /// Otherwise server time is synced again, but only when OClient has a valid connection.
        /// </summary>
        void SystemTime_Changed(object sender, EventArgs e)
        {
            if (HardwareProxy.Instance.IsResumeLock || HardwareProxy.Instance.IsSuspend)
            {
                return;
            }

            RuntimeLog.Instance.Log(LogStatus.Default, "Detect system time changed.");
            
            if (OClient.Instance.CheckValid())
            {
                ServerTime.Instance.SyncServerTime();
            }
        }

        /// <summary>
        /// Queues the server connection task with AfterServerConnected as its UI-thread finalizer.
        /// It then raises one simulated DBT_DEVICEARRIVAL, so charger detection runs without
        /// waiting for a real device event, and hides the loading overlay.
        /// </summary>
        private void InitialClient()
        {
            InitialServiceTask task = new InitialServiceTask();
            task.TaskFinalize = new OTask.FinishHandler(AfterServerConnected);
            TaskAgent.Instance.Add(task);

            m_usbDetector.OnDeviceChange(new IntPtr(Win32.DBT_DEVICEARRIVAL), false);

            LoadDataProgressBar.IsIndeterminate = false;
            LoadDataGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Runs for InitialServiceTask, and also for OClient once FinishDeviceRegister has set
        /// itself as OClient's finalizer. Only an OClient result resets registration with
        /// bConnected set, so the next FinishDeviceRegister sends the full remote info.
        /// </summary>
        private void AfterServerConnected(OTask task)
        {
	        if(task is OClient)
	        {
		        ResetDeviceRegister(false, true);
	        }

            if (OClient.Instance.CheckValid())
            {
                ServerTime.Instance.SyncServerTime();

                if (m_reportTask != null)
                {
                    // The report task may not exist yet; it is reset only when one was built
                    // earlier by CreateReportTask.
                    m_reportTask.ResetAfterConnectServer();
                }
            }
        }

        /// <summary>
        /// Requires a non-null m_computer. The sampler's registration is always reset, but the
        /// register task is changed only if it already exists. bConnected becomes
        /// RegisterAfterReConnect and decides which update FinishDeviceRegister sends.
        /// </summary>
        private void ResetDeviceRegister(bool bFromSuspend, bool bConnected)
        {
            m_computer.ResetRegister(bFromSuspend);
            if (m_registerTask != null)
            {
                m_registerTask.Reset();
                m_registerTask.RegisterAfterReConnect = bConnected;
            }
        }

        /// <summary>
        /// A single RegisterDeviceTask is created lazily and queued again on every call; its
        /// TaskFinalize is set again each time so FinishDeviceRegister always runs afterwards.
        /// </summary>
        private void CheckDeviceRegister()
        {
            if (m_registerTask == null)
            {
                m_registerTask = new RegisterDeviceTask(m_computer);
            }

            if (m_registerTask != null)
            {
                m_registerTask.TaskFinalize = new OTask.FinishHandler(FinishDeviceRegister);
                TaskAgent.Instance.Add(m_registerTask);
            }
        }

        /// <summary>
        /// Runs on the UI thread after each registration. Ignores other task types.
        /// </summary>
        public void FinishDeviceRegister(OTask task)
        {
            RegisterDeviceTask registerTask = task as RegisterDeviceTask;
            if (registerTask == null)
            {
                return;
            }

            // Order stays First until a registration finishes while OClient is valid, so the
            // startup logging and the finalizer hookup repeat until a server is reached.
            if (registerTask.Order == RegisterOrder.First)
            {
                if (OClient.Instance.CheckValid())
                {
                    registerTask.Order = RegisterOrder.Other;
                    RuntimeLog.Instance.Log(LogStatus.Default, "Finish first device register online.");
                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, "Finish startup, can't find any server.");
                }

                // AfterServerConnected is attached to OClient only once, so later server
                // reconnects come back through it.
                if (OClient.Instance.TaskFinalize == null)
                {
                    OClient.Instance.TaskFinalize = new OTask.FinishHandler(AfterServerConnected);
                }

                RuntimeLog.Instance.SaveLog();
            }

            // The flag is cleared before the remote info is sent, so each reset with bConnected
            // set produces one full update.
            if (registerTask.RegisterAfterReConnect)
            {
                registerTask.RegisterAfterReConnect = false;
                UpdateRemoteInfoToServer();
            }
            else if (IsDeviceReady(false) && !m_computer.RegisterLocalDatabase)
            {
                // Sends only the battery list, and only when the device is ready and registered
                // with the server rather than the local database.
                UpdateConnectDeviceToServer();
            }

            // The trackers are handed the current sampler only once registration reports the
            // device ready.
            if (IsDeviceReady(false))
            {
                CommandTracker.Instance.UpdateDevice(m_computer, false);
                Alarm2Tracker.Instance.UpdateDevice(m_computer);
            }
        }

        /// <summary>
        /// Returns false while no register task exists.
        /// </summary>
        private bool IsDeviceReady(bool bCheckNetwork)
        {
            bool deviceReady = false;

            if (m_registerTask != null)
            {
                deviceReady = m_registerTask.IsDeviceReady();
            }

            // When bCheckNetwork is set, a device registered only to the local database while a
            // server is reachable counts as not ready. Example: ready, RegisterLocalDatabase true
            // and OClient valid gives a warning, a reset with bConnected set, and a false result,
            // so AfterCapture calls CheckDeviceRegister to register online.
            if (deviceReady && bCheckNetwork &&
                m_computer.RegisterLocalDatabase && OClient.Instance.CheckValid())
            {
                RuntimeLog.Instance.Log(LogStatus.Warning, "Detect network connected, but device only report to local database.");
                ResetDeviceRegister(false, true);
                deviceReady = false;
            }
            return deviceReady;
        }
        #endregion

        #region control manager
        /// <summary>
        /// Cancelling the close keeps the process and the tray icon alive; the window is only
        /// hidden. Application.Shutdown is the way to exit.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;

            Visibility = Visibility.Hidden;
            HideTrayIcon = true;
        }

        /// <summary>
        /// The window stays topmost only while it is active; Window_Deactivated clears it again so
        /// other windows can cover it.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            HideTrayIcon = false;

            if (!this.Topmost)
            {
                this.Topmost = true;
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (this.Topmost)
            {
                this.Topmost = false;
            }
        }

        /// <summary>
        /// Clearing ResponseUI first stops any TaskFinalize handler from running during teardown,
        /// and disposing the timer stops further ticks. Proxy errors are swallowed so that the
        /// sampler, the server client and the tray icon are still released.
        /// </summary>
        public void AppShutdown()
        {
            RuntimeLog.Instance.Log(LogStatus.Default, "Dravonix client start closing.");
            TaskAgent.Instance.ResponseUI = null;

            m_checkClientTimer.Dispose();

            try
            {
                if (HardwareProxy.Instance.CheckValid(false))
                {
                    HardwareProxy.Instance.Channel.ClientExited();
                    HardwareProxy.Instance.Release();
                    // Pauses for 100 ms after the proxy is released and before the rest of the
                    // teardown continues.
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch (Exception)
            {
            }

            if (m_reportMQTask != null)
            {
                m_reportMQTask.Stop();
            }
            m_computer.Close();
            OClient.Instance.Stop();

            if (m_iconPopup != null)
            {
                m_iconPopup.Release();
            }

            if (m_taskBarIcon != null)
            {
                // The tray popup is detached before the icon is disposed, and m_iconPopup is
                // released just before that.
                m_taskBarIcon.TrayPopup = null;
                m_taskBarIcon.Dispose();
                m_taskBarIcon = null;
            }

            RuntimeLog.Instance.Log(LogStatus.Default, "Dravonix client closed.");
            // Saving the log is the last step, so the closing messages above are written too.
            RuntimeLog.Instance.SaveLog();
        }

        /// <summary>
        /// Clears the sampler's ControlChange flag, then queues one task carrying the computer info
        /// and every battery that QueryAllBatteryInfo returns.
        /// </summary>
        private void UpdateRemoteInfoToServer()
        {
            m_computer.Controller.ControlChange = false;
            UpdateRemoteInfoTask task = new UpdateRemoteInfoTask(m_computer);
            task.ConnectDevice.SetComputer(m_computer.Info);

            List<BatteryInfo> vBatInfo = new List<BatteryInfo>();
            m_computer.QueryAllBatteryInfo(vBatInfo);
            foreach (BatteryInfo item in vBatInfo)
            {
                task.ConnectDevice.AppendBattery(item);
            }

            TaskAgent.Instance.Add(task);
        }

        /// <summary>
        /// Tells the server which batteries this computer holds now, after a registration that
        /// sent no remote info, e.g. once an inserted battery got its ID.
        /// </summary>
        private void UpdateConnectDeviceToServer()
        {
            UpdateConnectDeviceTask task = new UpdateConnectDeviceTask();
            task.ConnectDevice.SetComputer(m_computer.Info);

            List<BatteryInfo> vBatInfo = new List<BatteryInfo>();
            m_computer.QueryAllBatteryInfo(vBatInfo);
            foreach (BatteryInfo item in vBatInfo)
            {
                task.ConnectDevice.AppendBattery(item);
            }

            TaskAgent.Instance.Add(task);
        }

        /// <summary>
        /// Only tasks that have finished and that have a TaskFinalize handler are forwarded. The
        /// handler runs on the UI thread, and its exceptions are logged so they never return to
        /// TaskAgent.
        /// </summary>
        public void UpdateUITask(OTask task)
        {
            if (task.Status == OTaskStatus.Finish &&
                task.TaskFinalize != null)
            {
                Action continousWork =
                delegate()
                {
                    try
                    {
                        task.TaskFinalize(task);
                    }
                    catch (Exception e)
                    {
                        RuntimeLog.Instance.Exception("Update ui task error,", e);
                    }
                };

                ProcessUIResponse(continousWork);
            }
        }

        /// <summary>
        /// On the dispatcher thread the action runs inline. From any other thread Dispatcher.Invoke
        /// is synchronous, so the caller, such as the timer thread, waits until the UI thread has
        /// run it.
        /// </summary>
        private void ProcessUIResponse(Action process)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                process.Invoke();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, process);
            }
        }
        #endregion

        #region Charger Manager

        /// <summary>
        /// Runs once the window has its source. The detector is built with the m_computer that
        /// ConnectSDK chose in the constructor.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            if (m_usbDetector == null)
            {
                m_usbDetector = new ChargerDetector(m_computer);
            }

            if (m_usbDetector != null)
            {
                m_usbDetector.Initial();
            }
        }
        /// <summary>
        /// Stores the status and swaps the panel in ChargerContentGrid. Each panel type is built
        /// once and reused until Remove clears all three caches. Statuses outside these cases are
        /// only recorded. Window height and visibility follow later, when AfterStartClient or
        /// AfterCapture calls UpdateChargerControl.
        /// </summary>
        public void DisplayCharger(DetectChargerStatus status)
        {
            Action task =
                delegate()
                {
                    m_ChargerStatus = status;
                    switch (status)
                    {
                    case DetectChargerStatus.Finish2Slot:
                        if (m_2SlotCharger == null)
                        {
                            m_2SlotCharger = new Charger2Slot();
                        }
                        if (m_2SlotCharger != null)
                        {
                            ChargerContentGrid.Children.Clear();
                            ChargerContentGrid.Children.Add(m_2SlotCharger);
                        }

                        break;
                    case DetectChargerStatus.Finish6Slot:
                    // Both 6-slot variants share one Charger6Slot; SetLayout receives the exact
                    // status to pick its layout.
                    case DetectChargerStatus.Mini6Slot:
                        if (m_6SlotCharger == null)
                        {
                            m_6SlotCharger = new Charger6Slot();
                        }
                        if (m_6SlotCharger != null)
                        {
                            m_6SlotCharger.SetLayout(m_ChargerStatus);
                            ChargerContentGrid.Children.Clear();
                            ChargerContentGrid.Children.Add(m_6SlotCharger);
                        }
                        break;
                    case DetectChargerStatus.Finish4Slot:
                        if (m_4SlotCharger == null)
                        {
                            m_4SlotCharger = new Charger4Slot();
                        }
                        if (m_4SlotCharger != null)
                        {
                            m_4SlotCharger.SetLayout(m_ChargerStatus);
                            ChargerContentGrid.Children.Clear();
                            ChargerContentGrid.Children.Add(m_4SlotCharger);
                        }

                        break;
                    case DetectChargerStatus.Remove:
                        // Release runs only when exactly one child is present and it is a
                        // Charger2Slot or a Charger6Slot.
                        if (ChargerContentGrid.Children.Count == 1)
                        {
                            Charger2Slot cs2 = ChargerContentGrid.Children[0] as Charger2Slot;
                            if (cs2 != null)
                            {
                                cs2.Release();
                            }
                            else
                            {
                                Charger6Slot cs6 = ChargerContentGrid.Children[0] as Charger6Slot;
                                if (cs6 != null)
                                {
                                    cs6.Release();
                                }
                            }
                        }
                        ChargerContentGrid.Children.Clear();
                        m_2SlotCharger = null;
                        m_4SlotCharger = null;
                        m_6SlotCharger = null;
                        break;
                    default:
                        break;
                    }
                };
            ProcessUIResponse(task);
        }

		/// <summary>
		/// Sets the window height to fit the charger panel. With no charger the base height is 330,
		/// or 260 for Valderen-brand devices. The 2-slot and 4-slot panels use 430 with a 90-high
		/// charger row, and the 6-slot panels use 510 with a 170-high row. Values are assigned only
		/// when they change, to avoid needless relayout.
		/// </summary>
		private void UpdateChargerControl()
		{
            // fit window height 
            double new_height = 330.0;
            // Example: Finish6Slot gives a window height of 510 with a 170-high charger row; with
            // no charger and a Valderen-brand device the height is 260 and the row is 0.
            double charger_height = 0.0;
			switch (m_ChargerStatus)
			{
			case DetectChargerStatus.Finish2Slot:
				new_height = 430.0;
                charger_height = 90.0;
                if (m_2SlotCharger != null)
                {
                    m_2SlotCharger.UpdateBatteryControl(m_computer);
                }

				break;
			case DetectChargerStatus.Finish6Slot:
			case DetectChargerStatus.Mini6Slot:
				new_height = 510.0;
                charger_height = 170.0;
                if (m_6SlotCharger != null)
                {
                    m_6SlotCharger.UpdateBatteryControl(m_computer);
                }

				break;
			case DetectChargerStatus.Finish4Slot:
				new_height = 430.0;
                charger_height = 90.0;
                if (m_4SlotCharger != null)
                {
                    m_4SlotCharger.UpdateBatteryControl(m_computer);
                }

				break;
				
			default:
				// The default branch covers Remove and any status without a panel. It reads
				// m_computer.Info, so m_computer must be set.
				if (m_computer.Info.IsValderenBrand())
				{
					new_height = 260;
				}
				else
				{
					new_height = 330;
				}
                charger_height = 0.0;
				break;
			}

            if (Height != new_height)
            {
                Height = new_height;
            }

            if (ChargerGrid.Height != charger_height)
            {
                ChargerGrid.Height = charger_height;
            }

			// Only the four panel states show the charger grid. The icon shows the charging image
			// when ChargerMonitor reports Charging, otherwise the normal image.
			if (m_ChargerStatus == DetectChargerStatus.Finish2Slot ||
				m_ChargerStatus == DetectChargerStatus.Finish6Slot ||
                m_ChargerStatus == DetectChargerStatus.Mini6Slot ||
                m_ChargerStatus == DetectChargerStatus.Finish4Slot)
			{
				ChargerGrid.Visibility = Visibility.Visible;
				imgChargerStatus.Visibility = Visibility.Visible;

				if (m_computer.ChargerMonitor.PowerStatus == AdaptorStatus.Charging)
				{
					imgChargerStatus.Source = ResourceManager.Instance.GetImage(DpiImageID.ChargingSource);
				}
				else
				{
					imgChargerStatus.Source = ResourceManager.Instance.GetImage(DpiImageID.NormalSource);
				}
			}
			else
			{
				ChargerGrid.Visibility = Visibility.Hidden;
				imgChargerStatus.Visibility = Visibility.Collapsed;
			}
		}
        #endregion

        #region Hardware data manager
        /// <summary>
        /// Runs on a thread-pool thread under _accessKey, so it never overlaps a power-mode handler
        /// or LockForRemoteUpdate. While the proxy is suspended or resume-locked the tick does
        /// nothing. During a remote update it skips the service check and capture and only queues a
        /// report.
        /// </summary>
        private void power_check_Tick(Object o)
        {
            lock (_accessKey)
            {
                if (HardwareProxy.Instance.IsResumeLock || HardwareProxy.Instance.IsSuspend)
                {
                    if (Config.Instance.Data.ShowAdvanceMode)
                    {
                        RuntimeLog.Instance.Log(LogStatus.Default, "Waiting for system service.");
                    }
                    return;
                }

                if (m_bRemoteUpdate)
                {
                    CreateReportTask();
                }
                else
                {
                    ProcHardwareReport();
                }
            }
        }

        /// <summary>
        /// The checker is polled on every tick. A shutdown request returns before any capture is
        /// queued, and captures start only after AfterStartClient has marked startup ready.
        /// </summary>
        private void ProcHardwareReport()
        {
            m_ECChecker.CheckReport();
            if (m_ECChecker.ShowProgram)
            {
                ShowClient();
                RuntimeLog.Instance.Log(LogStatus.Default, "Service notify application move to foreground");
            }
            else if (m_ECChecker.ExceptionRepeated || m_ECChecker.NeedShutdown)
            {
                Shutdown();
                return;
            }

            if (m_bStartClientReady)
            {
                CreateCaptureTask();
            }
        }

        /// <summary>
        /// Makes the root grid visible, restores the window state, then activates and shows the
        /// window on the UI thread.
        /// </summary>
        public void ShowClient()
        {
            Action switchView =
                delegate()
                {
                    RootGrid.Visibility = Visibility.Visible;
                    this.WindowState = WindowState.Normal;
                    this.Activate();
                    this.Show();
                };

            ProcessUIResponse(switchView);
        }

        private void CreateCaptureTask()
        {
            DateTime now = DateTime.UtcNow;
            // m_lastReport starts at DateTime.MinValue, so the first tick always captures. The
            // half-second slack lets two-second ticks meet the interval: with ReportInterval 10, a
            // tick 10.0 s later passes because 10 > 9.5, where a strict 10 would wait until 12 s.
            // Math.Abs also treats a clock set back as elapsed time.
            if (Math.Abs((now - m_lastReport).TotalSeconds) > Config.Instance.Data.ReportInterval - 0.5)
            {
                m_lastReport = now;

                HardwareCaptureTask task = new HardwareCaptureTask(m_computer);
                task.TaskNotify = new OTask.FinishHandler(AfterCapture);
                // CreateReport makes AfterCapture queue a report straight after this capture.
                task.CreateReport = true;
                TaskAgent.Instance.Add(task);
            }
        }

        /// <summary>
        /// Refreshes the dashboard and charger panel and records data for suspend tracking. It
        /// re-registers when the device is not ready, checking the network too, then queues the
        /// report and refreshes any open popup.
        /// </summary>
        private void AfterCapture(OTask task)
        {
            HardwareCaptureTask captureTask = task as HardwareCaptureTask;
            if (captureTask == null)
            {
                return;
            }

            MyDashboardViewer.UpdateHardware(m_computer, m_ChargerStatus);
            UpdateChargerControl();

            m_suspendRecorder.CheckRecord(m_computer);

            // Passing true lets a device registered only locally, with a server now reachable, be
            // pushed back into registration.
            if (!IsDeviceReady(true))
            {
                CheckDeviceRegister();
            }

            if (captureTask.CreateReport)
            {
                CreateReportTask();
            }

            if (m_popupHelper != null)
            {
                m_popupHelper.RefreshData();
            }
        }

        /// <summary>
        /// Nothing is reported until registration says the device is ready. One ReportTask is
        /// reused for every report and finishes in AfterReport.
        /// </summary>
        private void CreateReportTask()
        {
            if (IsDeviceReady(false))
            {
                if (m_reportTask == null)
                {
                    m_reportTask = new ReportTask(m_computer);
                    m_reportTask.TaskNotify = new OTask.FinishHandler(AfterReport);
                }

                if (m_reportTask != null)
                {
                    TaskAgent.Instance.Add(m_reportTask);
                }

                // The MQ report goes to the server's broker beside the service report.
                if (Config.Instance.Data.UseMQTT && OClient.Instance.CheckValid())
                {
                    // The service report is already queued, so an error while creating or queuing
                    // the MQ task is logged without affecting it. The MQ task is added only when
                    // UseMQTT is on and OClient is valid.
                    try
                    {
                        if (m_reportMQTask == null)
                        {
                            m_reportMQTask = new ReportMQTask(m_computer);
                        }
                        TaskAgent.Instance.Add(m_reportMQTask);
                    }
                    catch (Exception e)
                    {
                        RuntimeLog.Instance.Exception("Connect MQTT broker error,", e);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the flags the server set on the report, then updates the connect button.
        /// </summary>
        private void AfterReport(OTask task)
        {
            ReportTask reportTask = task as ReportTask;
            if (reportTask == null)
            {
                return;
            }

            if (reportTask.ServerRequestRegisterDevice)
            {
                // A server request for registration resets with bConnected set, so the next
                // registration sends the full remote info; the flag is then cleared.
                ResetDeviceRegister(false, true);
                reportTask.ServerRequestRegisterDevice = false;
            }

            // With a preference set, the language changes only when it differs from the current
            // culture. With an empty preference, a non-default culture is switched back to the
            // default.
            if (reportTask.UpdateUISetting)
            {
                if (!string.IsNullOrEmpty(Config.Instance.Data.UILangPrefer))
                {
                    if (Config.Instance.Data.UILangPrefer != LangManager.Instance.Region.Culture)
                    {
                        ChangeUILanguage(Config.Instance.Data.UILangPrefer);
                    }
                }
                else if (LangManager.Instance.Region.Culture != LangManager.Instance.DefaultCulture)
                {
                    ChangeUILanguage(LangManager.Instance.DefaultCulture);
                }
                reportTask.UpdateUISetting = false;
            }

            bool bConnect = false;
            // Shows connected only when the device is registered online and not just to the local
            // database, and OClient is valid.
            if (!m_computer.RegisterLocalDatabase && OClient.Instance.CheckValid())
            {
                bConnect = true;
            }
            UpdateConnectStatus(bConnect, false);
        }
        #endregion

        #region Popup window 

        /// <summary>
        /// bAlert chooses the alert style over the success style on the status banner.
        /// </summary>
        public void ShowNotifyMessage(bool bAlert, string csMessage)
        {
            Action task =
                delegate()
                {
                    if (bAlert)
                    {
                        StatusBanner.ShowAlertMessage(csMessage);
                    }
                    else
                    {
                        StatusBanner.ShowSuccessMessage(csMessage);
                    }
                };
            ProcessUIResponse(task);
        }

        /// <summary>
        /// Inserted batteries force re-registration without resending remote info. For removed
        /// batteries the last monitor is cloned before being marked Offline, so the stored monitor
        /// keeps its status.
        /// </summary>
        public void DoBatteryChange(List<BatteryInfo> vRemove, List<BatteryInfo> vInsert)
        {
            Action task =
                delegate()
                {
                    if (vInsert.Count > 0)
                    {
                        ResetDeviceRegister(false, false);
                    }

                    if (vRemove.Count > 0)
                    {
                        List<BatteryMonitor> vList = new List<BatteryMonitor>();
                        foreach (var item in vRemove)
                        {
                            BatteryMonitor last = item.LastMonitor.Clone();
                            last.RunStatus = OperateStatus.Offline;
                            vList.Add(last);

                            RuntimeLog.Instance.Log(LogStatus.Default, 
                                "Send remove battery event, capacity: " + last.Capacity + "%, power: " + last.PowerStatus);
                        }

                        // All removed batteries go to the server together in one
                        // ReportBatteryTask.
                        ReportBatteryTask batteryTask = new ReportBatteryTask(m_computer, vList);
                        TaskAgent.Instance.Add(batteryTask);
                    }
                };
            ProcessUIResponse(task);
        }

        /// <summary>
        /// Reads the remaining time from the sampler's monitor on the UI thread.
        /// </summary>
        public void RemainTimeChanged()
        {
            Action task =
                delegate()
                {
                    MyDashboardViewer.UpdateRemainTime(m_computer.Monitor.RemainTime);
                };
            ProcessUIResponse(task);
        }

        /// <summary>
        /// Any iActive of zero or less clears the alarm on the dashboard and the tray popup.
        /// Otherwise vList must have at least one item, and its first item is shown while the badge
        /// shows iActive. The event list always receives the full vList.
        /// </summary>
        public void ShowAlarm2Event(List<Alarm2EventItem> vList, int iActive, bool bMultiAlert)
        {
            Action task =
                delegate()
                {
                    if (iActive <= 0)
                    {
                        MyDashboardViewer.SetupAlarm(null, false);
                        if (m_iconPopup != null)
                        {
                            m_iconPopup.SetupAlarm(null, false);
                        }
                        AlarmNumberGrid.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        MyDashboardViewer.SetupAlarm(vList[0], bMultiAlert);
                        if (m_iconPopup != null)
                        {
                            m_iconPopup.SetupAlarm(vList[0], bMultiAlert);
                        }
                        AlarmNumberGrid.Visibility = Visibility.Visible;
                        tbAlarmCount.Text = iActive.ToString();
                    }

                    MyEventViewer.SetupAlarmEvents(vList);
                };

            ProcessUIResponse(task);
        }
        #endregion

        #region Icon popup view

        /// <summary>
        /// Keeps the tray icon, attaches a new IconInfoView as its popup, and subscribes to
        /// language changes for the menu headers. If anything throws, the error is logged and
        /// m_taskBarIcon may be set while m_iconPopup stays null.
        /// </summary>
        public void SetupIconResource(TaskbarIcon taskbar)
        {
            try
            {
                m_taskBarIcon = taskbar;
                m_iconPopup = new IconInfoView(m_taskBarIcon);
                m_taskBarIcon.TrayPopup = m_iconPopup;

                LangManager.Instance.AddLanguageEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Get system tray icon error,", e);
            }
        }

        /// <summary>
        /// Relabels tray menu items by tag, using the new language from ChangeEvent.Link. The
        /// "show" item keeps a fixed product label; untagged items and unknown tags are left
        /// unchanged.
        /// </summary>
        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            if (m_taskBarIcon == null)
            {
                return;
            }

            if (m_taskBarIcon.ContextMenu.Items.Count <= 0)
            {
                return;
            }

            foreach (object item in m_taskBarIcon.ContextMenu.Items)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem != null)
                {
                    string tag = menuItem.Tag as string;
                    if (!string.IsNullOrEmpty(tag))
                    {
                        if (tag == "show")
                        {
                            menuItem.Header = "DRAVONIX Client";
                        }
                        else if (tag == "detail")
                        {
                            menuItem.Header = ChangeEvent.Link.LS("IDS_SETTING_INFO");
                        }
                        else if (tag == "exit")
                        {
                            menuItem.Header = ChangeEvent.Link.LS("IDS_ICON_MENU_EXIT");
                        }
                        else if (tag == "about")
                        {
                            menuItem.Header = ChangeEvent.Link.LS("IDS_SETTING_ABOUT");
                        }
                    }
                }
            }
        }
        #endregion

        #region Popup Task

        /// <summary>
        /// Each call builds a new balloon; without a tray icon nothing is shown.
        /// </summary>
        public void ShowServerMessage(string csMessage, string account)
        {
            Action task =
                delegate()
                {
                    if (m_taskBarIcon != null)
                    {
                        PopupMessageView popup = new PopupMessageView();
                        popup.DisplayMessage = csMessage;
                        popup.AccountName = account;
                        m_taskBarIcon.ShowCustomBalloon(popup, PopupAnimation.Slide, null);
                    }
                };
            ProcessUIResponse(task);
        }

        /// <summary>
        /// Hands both the message and the OTask to the balloon view; nothing is shown before
        /// SetupIconResource has run.
        /// </summary>
        public void ShowConfirmControlMessage(string csMessage, OTask task)
        {
            Action show =
                delegate()
                {
                    if (m_taskBarIcon != null)
                    {
                        ConfirmControlView confirm = new ConfirmControlView();
                        confirm.SetupControlCommand(csMessage, task);
                        m_taskBarIcon.ShowCustomBalloon(confirm, PopupAnimation.Slide, null);
                    }
                };
            ProcessUIResponse(show);
        }

        /// <summary>
        /// Uses the same balloon path as the confirm message, but with a CountDownView.
        /// </summary>
        public void ShowCountDownMessage(string csMessage, OTask task)
        {
            Action show =
                delegate()
                {
                    if (m_taskBarIcon != null)
                    {
                        CountDownView confirm = new CountDownView();
                        confirm.SetupControlCommand(csMessage, task);
                        m_taskBarIcon.ShowCustomBalloon(confirm, PopupAnimation.Slide, null);
                    }
                };
            ProcessUIResponse(show);
        }

        /// <summary>
        /// One damaged-battery view is cached and reused. The balloon appears only when
        /// SetupDamagedInfo returns 1 for the given serial numbers and the current sampler.
        /// </summary>
        public void ShowBatteryDamaged(List<string> vBatSN)
        {
            Action show =
                delegate()
                {
                    if (m_taskBarIcon != null)
                    {
                        if (m_batDamagedView == null)
                        {
                            m_batDamagedView = new BatteryDamagedView();
                        }

                        if (m_batDamagedView != null)
                        {
                            if (m_batDamagedView.SetupDamagedInfo(vBatSN, m_computer) == 1)
                            {
                                m_taskBarIcon.ShowCustomBalloon(m_batDamagedView, PopupAnimation.Slide, null);
                            }
                        }
                    }
                };
            ProcessUIResponse(show);
        }

        public void ReleaseBatteryDamaged()
        {
            // Drops the cached view, so the next ShowBatteryDamaged builds a new one.
            m_batDamagedView = null;
        }

        /// <summary>
        /// Can be called from any thread. A failed language switch is logged and the current
        /// language stays.
        /// </summary>
        public void ChangeUILanguage(string csCulture)
        {
            Action task =
                delegate()
                {
                    try
                    {
                        LangManager.Instance.ChangeUI(csCulture);
                    }

                    catch (Exception e)
                    {
                        RuntimeLog.Instance.Exception("Change ui language error,", e);
                    }
                };
            ProcessUIResponse(task);
        }
        #endregion

        #region Connect Status
        public void UpdateConnectStatus(bool bConnect, bool bFromSetting)
        {
            // A call from settings reporting a connection changes nothing; the OK state is set
            // only after a report passes the check in AfterReport. For example, (false, true)
            // still sets the error state.
            if(bFromSetting & bConnect)
            {
                return;
            }

            if (bConnect)
            {
                // Content receives a key string, and the button is changed directly, so this
                // method has to be called on the UI thread.
                BtnConnect.Content = "BtnConnectOK";
            }
            else
            {
                BtnConnect.Content = "BtnConnectError";
            }
        }

        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Opens the server settings popup through the same path as the menu items.
            ClickMenuHandle(PopupViewType.Server);
        }
        #endregion

        #region Wifi Battery
        /// <summary>
        /// Reached through the "wifibattery" menu tag. It feeds a fixed byte buffer to
        /// ChargerOwner.LoadData and writes the parsed charger and per-battery fields to the
        /// runtime log.
        /// </summary>
        private void ChargerDataAnalysis_Test()
        {//wifi battery analysis test
            byte[] rowDataSet = new byte[]{
                    0x03,0x11,0x04,0x00,0x83,0x00,0x81,0x01,0x00,0x60,0xF7,0xFF,0xFD,0x2F,0xC4,0x09,0x38,0x31,0xC0,0x00,//20
                    0x03,0x13,0x04,0x00,0x83,0x00,0x81,0x01,0x00,0x60,0x00,0x00,0x3E,0x30,0x00,0x00,0x38,0x31,0xE0,0x00,
                    0x03,0x13,0x04,0x00,0x83,0x00,0x81,0x01,0x00,0x60,0x00,0x00,0x9D,0x30,0x00,0x00,0x38,0x31,0xE0,0x00,
                    0x00,0x00,0x00,0x01,                                                                                 //4
                    0xC5,0xB8,0xE5 ,0x0C,

                    0x4D,0x35,0x4D,0x51,0x20,0x20,0x20,0x52,0x09,0x2A,0x08,0xFF,0x00,0x00,0x00,0x0B,0xFD,0x2F,0xF7 ,0xFF,//20
                    0xF7,0xFF,0x5E,0x00,0x39,0x14,0x9E,0x15,0xD1,0x86,0xFF,0xFF,0xC4,0x09,0x38,0x31,0xC0,0x00,0x02,0x00,//20
                    0xA8,0x16,0x30,0x2A,0x5A,0x47,0x2E,0x00,0x31,0x37,0x35,0x30,0x30,0x39,0x36,0x39,0x31,0x30,0x2D,0x31,//20
                    0x35,0x31,0x30,0x30,0x38,0x38,0x36,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x02,0x00,0x60,0x89,0x0B,//20
                    0xC6,0x24,0x00,0x00,0x00,0x00,0x03,0x00,0xA1,0x00,0x3B,0x16,0xFF,0xFF,0xFF,0xFF,0xC4,0x09,0x38,0x31,//20
                    0xD0,0x02,0x0B,0x00,0xA8,0x16,0x30,0x2A,0x67,0x44,0x83,0x03,0x31,0x37,0x35,0x30,0x30,0x39,0x36,0x39,//20
                    0x31,0x30,0x2D,0x31,0x34,0x30,0x33,0x30,0x31,0x33,0x32,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x03,//20
                    0x00,0x60,0x8E,0x0B,0x3E,0x30,0x00,0x00,0x00,0x00,0x60,0x00,0x3F,0x16,0x2F,0x17,0xFF,0xFF,0xFF,0xFF,//20
                    0x00,0x00,0x38,0x31,0xE0,0x00,0x07,0x00,0x44,0x16,0xC6,0x2A,0x3C,0x44,0x03,0x00,0x30,0x31,0x32,0x33,//20
                    0x34,0x35,0x36,0x37,0x38,0x39,0x41,0x42,0x43,0x44,0x45,0x46,0x30,0x31,0x32,0x33,0x34,0x35,0x36,0x37,//20
                    0x38,0x39,0x41,0x04,0x00,0x60,0x89,0x0B,0xAC,0x30,0x00,0x00,0x00,0x00,0x63,0x00,0x62,0x16,0xA9,0x16,//20
                    0xFF,0xFF,0xFF,0xFF,0x00,0x00,0x38,0x31,0xE0,0x00,0x0C,0x00,0xA8,0x16,0x30,0x2A,0x8B,0x41,0x12,0x09,//20
                    0x54,0x49,0x53,0x42,0x31,0x2D,0x30,0x37,0x31,0x32,0x30,0x30,0x30,0x38,0x32,0x35,0x30,0x34,0x00,0x00,//20
                    0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x05,0x00,0x60,0x80,0x0B,0x9E,0x30,0x00,0x00,0x00,0x00,0x63,0x00,//20
                    0x79,0x16,0xE1,0x16,0xFF,0xFF,0xFF,0xFF,0x00,0x00,0x38,0x31,0xE0,0x00,0x06,0x00,0xA8,0x16,0x30,0x2A,//20
                    0x65,0x43,0xBA,0x02,0x31,0x37,0x35,0x30,0x30,0x39,0x36,0x39,0x31,0x30,0x2D,0x31,0x33,0x31,0x31,0x30,//20
                    0x30,0x36,0x37,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x06,0x00,0x60,0x85,0x0B,0x29,0x2A,0x00,0x00,//20
                    0x00,0x00,0x2E,0x00,0x0B,0x0A,0xFB,0x15,0xFF,0xFF,0xFF,0xFF,0xC4,0x09,0x38,0x31,0xC0,0x00,0x01,0x00,//20
                    0xA8,0x16,0x30,0x2A,0x32,0x47,0x23,0x01,0x31,0x37,0x35,0x30,0x30,0x39,0x36,0x39,0x31,0x30,0x2D,0x31,//20
                    0x35,0x30,0x39,0x30,0x32,0x35,0x34,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x07
                };

            RuntimeLog.Instance.Log(LogStatus.Default, "===ChargerDataAnalysis_Test===");
            ChargerOwner owner = new ChargerOwner();

            owner.LoadData(rowDataSet);
            // AnalysisStatus is compared with the values of the private ChargerStatus enum at the
            // end of this class.
            if (owner.AnalysisStatus == (int)ChargerStatus.Ok)
            {
                RuntimeLog.Instance.Log(LogStatus.Default, "ChargerSerNum: " + owner.ChargerSerNum);
                RuntimeLog.Instance.Log(LogStatus.Default, "PowerSupply: " + owner.PowerSupply.ToString());
                RuntimeLog.Instance.Log(LogStatus.Default, "Batteries Amount: " + owner.BatAmount);
                // Logs every battery slot that ChargerOwner holds, from index 0 to Count minus 1.
                for (int i = 0; i < owner.Count; ++i)
                {
                    BatteryItem battery = owner.GetBattery(i);
                    RuntimeLog.Instance.Log(LogStatus.Default, "Index: " + battery.Index);
                    RuntimeLog.Instance.Log(LogStatus.Default, "DesignCapacity: " + battery.DesignCapacity);
                    RuntimeLog.Instance.Log(LogStatus.Default, "FullChargeCapacity: " + battery.FullChargeCapacity);
                    RuntimeLog.Instance.Log(LogStatus.Default, "RemainCapacity: " + battery.RemainCapacity);
                    RuntimeLog.Instance.Log(LogStatus.Default, "DesignVoltage: " + battery.DesignVoltage);
                    RuntimeLog.Instance.Log(LogStatus.Default, "Voltage: " + battery.Voltage);
                    RuntimeLog.Instance.Log(LogStatus.Default, "ManufactureDate: " + battery.ManufactureDate.ToLongDateString());
                    RuntimeLog.Instance.Log(LogStatus.Default, "CountCycle: " + battery.CountCycle);
                    RuntimeLog.Instance.Log(LogStatus.Default, "Temperature: " + battery.Temperature);
                    RuntimeLog.Instance.Log(LogStatus.Default, "Current: " + battery.Current);
                    RuntimeLog.Instance.Log(LogStatus.Default, "SerNum: " + battery.SerNum);
                    RuntimeLog.Instance.Log(LogStatus.Default, "RemainPercent: " + battery.RemainPercent);
                }            
            }
            else if (owner.AnalysisStatus == (int)ChargerStatus.RowDataSize_Error)
            {
                RuntimeLog.Instance.Log(LogStatus.Critical, "RowDataSize Error");
            }
            else if (owner.AnalysisStatus == null)
            {
                RuntimeLog.Instance.Log(LogStatus.Critical, "no RowData input");
            }
        }

        /// <summary>
        /// Each call opens a new window. BIOS and EC updates are maximized, UPower is normal, and
        /// other types keep the window's own state. Only the latest window is kept for
        /// CloseFullScreen.
        /// </summary>
        public void ShowFullScreen(int cmdId, FullScreenType type)
        {
            Action task =
                delegate()
                {
                    FullScreenWindow full = new FullScreenWindow();
                    full.cmdId = cmdId;
                    full.SetFullScreenType(type);
                    if (type == FullScreenType.UpdateBIOS)
                    {
                        full.WindowState = WindowState.Maximized;
                    }
                    else if (type == FullScreenType.UpdateEC)
                    {
                        full.WindowState = WindowState.Maximized;
                    }
                    else if (type == FullScreenType.UpdateUPower)
                    {
                        full.WindowState = WindowState.Normal;
                    }
                    full.Show();
                    m_fullScreen = full;
                };

            ProcessUIResponse(task);
        }

        /// <summary>
        /// Closes the full-screen view of an update that did not start.
        /// </summary>
        public void CloseFullScreen()
        {
            Action task =
                delegate()
                {
                    if (m_fullScreen != null)
                    {
                        // The reference is cleared after closing, so a second call does nothing.
                        m_fullScreen.Close();
                        m_fullScreen = null;
                    }
                };

            ProcessUIResponse(task);
        }

        /// <summary>
        /// update remote info is doing, must lock report process
        /// </summary>
        /// <param name="bUpdating"></param>
        public void LockForRemoteUpdate(bool bUpdating)
        {
            // Taking _accessKey makes the flag change only between timer ticks. While it is true,
            // ticks skip ProcHardwareReport and only queue a report.
            lock (_accessKey)
            {
                m_bRemoteUpdate = bUpdating;
                RuntimeLog.Instance.Log(LogStatus.Default, "ClientAP set remote updating: " + bUpdating);
            }
        }
        #endregion

        #region Members

        /// <summary>
        /// Used only to fabricate test alerts.
        /// </summary>
        private Random m_rnd;
        /// <summary>
        /// Time of the last queued capture, compared in CreateCaptureTask; it starts at
        /// DateTime.MinValue.
        /// </summary>
        private DateTime m_lastReport;
        /// <summary>
        /// Created in ConnectSDK and disposed by the gendatabase debug action and by AppShutdown.
        /// </summary>
        private System.Threading.Timer m_checkClientTimer;
        /// <summary>
        /// The current sampler. ConnectSDK sets it to Venus, CreateTestData replaces it with
        /// Simulate, and most methods assume it is not null.
        /// </summary>
        private HardwareSampler m_computer;
        /// <summary>
        /// Built lazily by CheckDeviceRegister; set back to null by RevertRegister so it is rebuilt
        /// for the new sampler.
        /// </summary>
        private RegisterDeviceTask m_registerTask;
        /// <summary>
        /// Reused for every report; set back to null by RevertRegister.
        /// </summary>
        private ReportTask m_reportTask;
        private ReportMQTask m_reportMQTask;
        /// <summary>
        /// Started in the constructor so other programs can reach this client.
        /// </summary>
        private PipeTransfer m_pipeTransfer = new PipeTransfer();
        private PopupCreator m_popupHelper;
        private FullScreenWindow m_fullScreen;
        private ChargerDetector m_usbDetector;
        /// <summary>
        /// The last status from DisplayCharger; UpdateChargerControl and the dashboard read it.
        /// </summary>
        private DetectChargerStatus m_ChargerStatus;
        private Charger2Slot m_2SlotCharger;
        private Charger4Slot m_4SlotCharger;
        private Charger6Slot m_6SlotCharger;
        private TaskbarIcon m_taskBarIcon;
        private IconInfoView m_iconPopup;
        private ECServiceChecker m_ECChecker;
        private SuspendRecorder m_suspendRecorder;
        /// <summary>
        /// Set only through LockForRemoteUpdate under _accessKey.
        /// </summary>
        private bool m_bRemoteUpdate;
        /// <summary>
        /// Set to true only after a successful startup; it gates hardware capture.
        /// </summary>
        private bool m_bStartClientReady;
        private BatteryDamagedView m_batDamagedView;

        /// <summary>
        /// A static lock, so every instance and every subclass shares the same one.
        /// </summary>
        protected static readonly object _accessKey = new object();

        /// <summary>
        /// Status codes for ChargerDataAnalysis_Test, compared with ChargerOwner.AnalysisStatus.
        /// </summary>
        private enum ChargerStatus : int
        {
            Ok = 0,
            RowDataSize_Error = 1,
        }
        #endregion
    }
}
