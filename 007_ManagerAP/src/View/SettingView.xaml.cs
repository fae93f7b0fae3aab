/*
 * Builds a settings panel that edits the shared configuration, reports the server database size
 * and estimates it, and downloads that database to local disk. Each combo box is filled with value
 * items by GenConfigTimeList and bound through "TimeConfig". Apply copies changed combo values
 * into Config.Instance.Data, sends the settings to the server, and then saves locally. Reset
 * restores defaults, saves, and sends. Three background tasks are queued on TaskAgent and report
 * back through TaskNotify and TaskProgress callbacks: a size query, a database download with zip
 * extraction, and a file upload.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ShareUILibrary.Model;
using LanguagePack;
using valderen.Dravonix;
using System.IO;
using Ionic.Zip;
using ShareUILibrary.Task;
using System;
using System.Threading;
using System.Net.Sockets;
using valderen.Dravonix.Task;
using System.Diagnostics;
using System.Windows.Threading;

namespace ManagerAP.View
{
    /// <summary>
    /// Interaction logic for SettingView.xaml
    /// </summary>
    public partial class SettingView : UserControl
    {
        ClientUpgradeInfo m_currentUpgrade = new ClientUpgradeInfo();   
        /// <summary>
        /// Culture that was last applied. CheckSaveConfig compares the language combo against it,
        /// so a language is applied only once per change.
        /// </summary>
        private string m_previousCulture = string.Empty;
        /// <summary>
        /// Set after the first Loaded event so the size query is queued only once, even if WPF
        /// raises Loaded again when the control is re-attached.
        /// </summary>
        bool m_bLoaded;

        public SettingView()
        {
            InitializeComponent();
           
            // InitialSetting must run before CalcDBSize, because CalcDBSize returns early while
            // the save-interval or clean-month combo has no selected value.
            InitialSetting();
            
            // The handler is removed in Release; a view that is dropped without calling Release
            // stays registered with the LangManager singleton.
            LangManager.Instance.AddLanguageEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));
            CalcDBSize();
        }

        /// <summary>
        /// Re-applies every localized caption from the event's language link. The protection combo
        /// is rebuilt because its item labels are localized text, not plain numbers.
        /// </summary>
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            tbLanguage.Text = ChangeEvent.Link.LS("IDS_DLG_LANGUAGE");
            BtnApply.Content = ChangeEvent.Link.LS("IDS_BUTTON_APPLY");
            BtnReset.Content = ChangeEvent.Link.LS("IDS_BUTTON_RESET");
            BtnCancel.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
            

            tbSaveIntervalUint.Text = ChangeEvent.Link.LS("IDS_DLG_SECOND");
            tbReportIntervalUint.Text = ChangeEvent.Link.LS("IDS_DLG_SECOND");
            tbReportInterval.Text = ChangeEvent.Link.LS("IDS_DLG_REPORT_INTERVAL");
            tbSaveInterval.Text = ChangeEvent.Link.LS("IDS_DLG_SAVE_INTERVAL");
            tbCleanMonth.Text = ChangeEvent.Link.LS("IDS_DLG_CLEAN_MONTH");
            tbCleanMonthUint.Text = ChangeEvent.Link.LS("IDS_DLG_MONTH");
            tbEstimateDBSize.Text = ChangeEvent.Link.LS("IDS_DLG_ESTIMATE_DBSIZE");
            tbClientNumber.Text = ChangeEvent.Link.LS("IDS_BUTTON_MONITOR_COMPUTER") + ": ";
            tbDBSize.Text = ChangeEvent.Link.LS("IDS_DATABASE_SIZE");
            BtnDownloadDB.Content = ChangeEvent.Link.LS("IDS_BUTTON_DOWNLOAD");
            tbProtection.Text = ChangeEvent.Link.LS("IDS_DLG_BAT_PROTECTION");
            // Rebuilding the ItemsSource resets the selection, so UpdateProtectionOption selects
            // the stored CheckFCCMode again.
            UpdateProtectionOption();
        }

        private void InitialSetting()
        {
            //Setup Language 
            cbSelectLanguage.ItemsSource = null;
            // SelectedValuePath "Culture" makes the combo's SelectedValue the culture string of
            // the chosen RegionItem. That string is what CheckSaveConfig passes to ChangeUI.
            List<RegionItem> SelectItems = LangManager.Instance.GetAllRegion();
            cbSelectLanguage.ItemsSource = SelectItems;
            cbSelectLanguage.SelectedValuePath = "Culture";

            // Recording the current culture here means Apply calls ChangeUI only if the user picks
            // a different entry.
            this.m_previousCulture = LangManager.Instance.Region.Culture;
            cbSelectLanguage.SelectedValue = this.m_previousCulture;

            // Setup Server Monitor options
            this.cbReportInterval.ItemsSource = GenConfigTimeList(ConfigTimeType.Report);
            this.cbReportInterval.SelectedValuePath = "TimeConfig";
            // If the stored interval is not one of the listed values, the combo ends up with no
            // selection and SelectedValue is null.
            this.cbReportInterval.SelectedValue = Config.Instance.Data.ReportInterval;

            this.cbSaveInterval.ItemsSource = GenConfigTimeList(ConfigTimeType.Save);
            this.cbSaveInterval.SelectedValuePath = "TimeConfig";
            this.cbSaveInterval.SelectedValue = Config.Instance.Data.SaveInterval;

            this.cbCleanMonth.ItemsSource = GenConfigTimeList(ConfigTimeType.CleanHistory);
            this.cbCleanMonth.SelectedValuePath = "TimeConfig";
            // Without an activated license the retention combo is locked at 1. CheckSaveConfig
            // also forces 1 when IsLicenseValid is false.
            if (ManagerWnd.Instance.GetWindow().IsLicenseActivated())
            {
                this.cbCleanMonth.IsEnabled = true;
                this.cbCleanMonth.SelectedValue = Config.Instance.Data.ReserveMonth;
            }
            else
            {
                this.cbCleanMonth.IsEnabled = false;
                this.cbCleanMonth.SelectedValue = 1;
            }

            UpdateResetButton();

            // The interval rows are only ever made visible here; this method never hides them.
            if (Config.Instance.Data.ShowAdvanceMode)
            {
                this.tbReportInterval.Visibility = Visibility.Visible;
                this.ReportIntervalPanel.Visibility = Visibility.Visible;
                this.tbSaveInterval.Visibility = Visibility.Visible;
                this.SaveIntervalPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Protection mode offers two choices, Enable with value 0 and Disable with value 2. The
        /// selection is matched against CheckFCCMode by value.
        /// </summary>
        private void UpdateProtectionOption()
        {
            this.cbBatteryProtection.ItemsSource = GenConfigTimeList(ConfigTimeType.ProtectionMode);
            this.cbBatteryProtection.SelectedValuePath = "TimeConfig";
            this.cbBatteryProtection.SelectedValue = Config.Instance.Data.CheckFCCMode;
        }

        /// <summary>
        /// Enables Reset only when something differs from the defaults. The current culture is
        /// compared with DefaultCulture, and four fields are compared with a freshly constructed
        /// ConfigData: session time, report interval, save interval and FCC mode. Once one
        /// difference is found, the later comparisons are skipped.
        /// </summary>
        private void UpdateResetButton()
        {
            bool isChange = false;

            if (LangManager.Instance.Region.Culture != LangManager.Instance.DefaultCulture)
                isChange = true;

            ConfigData defaultSetting = new ConfigData();           

            if(!isChange && Config.Instance.Data.AccountSessionTime != defaultSetting.AccountSessionTime)
                isChange = true;

            if(!isChange && Config.Instance.Data.ReportInterval != defaultSetting.ReportInterval)
                isChange = true;

            if (!isChange && Config.Instance.Data.SaveInterval != defaultSetting.SaveInterval)
                isChange = true;

            if (!isChange && Config.Instance.Data.CheckFCCMode != defaultSetting.CheckFCCMode)
                isChange = true;

            this.BtnReset.IsEnabled = isChange;
        }
         
        /// <summary>
        /// Changes require a logged-in account. CheckSaveConfig writes the combo values into
        /// Config.Instance.Data and sends them to the server before the local Save. Nothing is
        /// saved when no field changed.
        /// </summary>
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {           
            if (!PopupCreator.Instance.CheckAccountLogin())
                return;

            if (CheckSaveConfig())
            {
                Config.Instance.Save();
            }

            UpdateResetButton();

        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            if (!PopupCreator.Instance.CheckAccountLogin())
                return;

            // The language is reset first, so the combo can be set to the default culture the
            // LangManager now reports.
            LangManager.Instance.ResetDefault();
            cbSelectLanguage.SelectedValue = LangManager.Instance.Region.Culture;
            // Clearing the remembered culture makes the next Apply treat the selected culture as
            // changed, so ChangeUI runs and UILangPrefer is written again.
            this.m_previousCulture = string.Empty;
            Config.Instance.Data.ResetDefault();

            // The combos are synced to the reset data so that a later Apply does not compare stale
            // selections against the defaults.
            this.cbReportInterval.SelectedValue = Config.Instance.Data.ReportInterval;
            this.cbSaveInterval.SelectedValue = Config.Instance.Data.SaveInterval;
            this.cbCleanMonth.SelectedValue = Config.Instance.Data.ReserveMonth;
            this.cbBatteryProtection.SelectedValue = Config.Instance.Data.CheckFCCMode;

            // Reset always saves and submits, even when the values were already at their defaults.
            Config.Instance.Save();

            this.SubmitConfig();

            UpdateResetButton();
        }

        
      
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_bLoaded)
            {
                return;
            }
            // Completion arrives in AfterQueryDBSize, which fills tbQueryDBSize.
            QueryDBSizeTask task = new QueryDBSizeTask();
            task.TaskNotify = this.AfterQueryDBSize;
            TaskAgent.Instance.Add(task);

            m_bLoaded = true;
        }

        private void AfterQueryDBSize(OTask task)
        {
            // Any other task type passed to this callback is ignored.
            QueryDBSizeTask check = (task as QueryDBSizeTask);
            if (check == null)
                return;
            // Formats the byte count with two decimals. An empty result is shown as "0 KB".
            string strFileSize = TranslateUtil.TranslateFileSize(check.DBSize, 2);
            if (string.IsNullOrEmpty(strFileSize))
                strFileSize = "0 KB";

            tbQueryDBSize.Text = strFileSize;
            tbQueryDBSize.Visibility = Visibility.Visible;
            if (Config.Instance.Data.ShowAdvanceMode)
                BtnDownloadDB.Visibility = Visibility.Visible; 
        }

        /// <summary>
        /// Undoes the registration made in the constructor by passing a new delegate for the same
        /// method on this instance.
        /// </summary>
        public void Release()
        {
            LangManager.Instance.RemoveEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }

        #region Help method
       

        /// <summary>
        /// Returns the selectable values for one setting kind: seconds for the Save, Report and
        /// Connection kinds, and months for CleanHistory. ProtectionMode items carry a localized
        /// label plus the values 0 and 2. A type with no case returns an empty list.
        /// </summary>
        private List<ConfigTimeItem> GenConfigTimeList(ConfigTimeType type)
        {
            List<ConfigTimeItem> all = new List<ConfigTimeItem>();

            switch (type)
            {
                case ConfigTimeType.Save:
                    all.Add(new ConfigTimeItem(15));
                    all.Add(new ConfigTimeItem(30));
                    all.Add(new ConfigTimeItem(60));
                    all.Add(new ConfigTimeItem(120));
                    all.Add(new ConfigTimeItem(240));
                    break;
                case ConfigTimeType.Report:
                    all.Add(new ConfigTimeItem(3));
                    all.Add(new ConfigTimeItem(6));
                    all.Add(new ConfigTimeItem(12));
                    all.Add(new ConfigTimeItem(30));
                    all.Add(new ConfigTimeItem(60));
                    break;
                case ConfigTimeType.Connection:
                    all.Add(new ConfigTimeItem(5));
                    all.Add(new ConfigTimeItem(10));
                    all.Add(new ConfigTimeItem(30));
                    all.Add(new ConfigTimeItem(60));
                    all.Add(new ConfigTimeItem(120));
                    break;
                case ConfigTimeType.CleanHistory:
                    all.Add(new ConfigTimeItem(1));
                    all.Add(new ConfigTimeItem(2));
                    all.Add(new ConfigTimeItem(4));
                    all.Add(new ConfigTimeItem(8));
                    all.Add(new ConfigTimeItem(12));                    
                    break;                
                case ConfigTimeType.ProtectionMode:
                    all.Add(new ConfigTimeItem(LangManager.Instance.LS("IDS_OPTION_ENABLE"),0));
                    all.Add(new ConfigTimeItem(LangManager.Instance.LS("IDS_DLG_DISABLE"),2));
                    break;   
            }
            return all;
        }
        #endregion

        /// <summary>
        /// Copies each combo value that differs into Config.Instance.Data and returns whether any
        /// differed. If so, it also submits the whole config to the server. Every int combo must
        /// have a selection, because unboxing a null SelectedValue to int throws.
        /// </summary>
        private bool CheckSaveConfig()
        {
            bool isChange = false;

            int checkFCCMode = (int)cbBatteryProtection.SelectedValue;
            if (checkFCCMode != Config.Instance.Data.CheckFCCMode)
            {
                Config.Instance.Data.CheckFCCMode = checkFCCMode;
                isChange = true;
            }

            // A culture change is applied to the UI right away through ChangeUI, and stored as
            // UILangPrefer so the preference is saved with the config.
            string strCulture = cbSelectLanguage.SelectedValue as string;
            if (strCulture != this.m_previousCulture)
            {
                this.m_previousCulture = strCulture;
                LangManager.Instance.ChangeUI(strCulture);
                Config.Instance.Data.UILangPrefer = strCulture;
                isChange = true;
            }
            int reportInterval = (int)cbReportInterval.SelectedValue;
            if (reportInterval != Config.Instance.Data.ReportInterval)
            {
                Config.Instance.Data.ReportInterval = reportInterval;
                isChange = true;
            }

            int saveInterval = (int)cbSaveInterval.SelectedValue;
            if (saveInterval != Config.Instance.Data.SaveInterval)
            {
                Config.Instance.Data.SaveInterval = saveInterval;
                isChange = true;
            }


            // When the license is not valid, any changed retention value is stored as 1. For
            // example, picking 8 months without a license saves 1.
            int reserveMonth = (int)cbCleanMonth.SelectedValue;
            if (reserveMonth != Config.Instance.Data.ReserveMonth)
            {
                if (!ManagerWnd.Instance.GetWindow().IsLicenseValid())
                    reserveMonth = 1;

                Config.Instance.Data.ReserveMonth = reserveMonth;
                isChange = true;
            }

            if (isChange)
            {
                this.SubmitConfig();
            }
            return isChange;
        }
         
        /// <summary>
        /// Sends the settings to the server and reports the result. Nothing is sent when CheckValid
        /// fails. On Success it shows a banner and logs. SessionNull opens the login prompt. Any
        /// other status shows an alert with the status message and logs it as critical. Exceptions
        /// are logged and passed to OClient.TakeExecption, not rethrown.
        /// </summary>
        private void SubmitConfig()
        {
            try
            {
                if (!OClient.Instance.CheckValid())
                {
                    return;
                }
               
                AccountSession session = PopupCreator.Instance.GetAccountSession();
                SystemCmdStatus Status = SystemCmdStatus.Default;
               
                // The config is sent as the result of Config.Instance.Clone() together with the
                // current account session.
                Status = OClient.Instance.Info.ApplyConfig(session,Config.Instance.Clone());
                if (Status == SystemCmdStatus.Success)
                {
                    StatusBanner.ShowSuccessMessage(PopupCreator.Instance.GetAccountStatusMsg(Status));
                    RuntimeLog.Instance.Log(LogStatus.Success, "Submit server config");
                }
                else if (Status == SystemCmdStatus.SessionNull)
                {
                    PopupCreator.Instance.ShowAccountLogin();
                }
                else
                {
                    string strMsg = PopupCreator.Instance.GetAccountStatusMsg(Status);
                    StatusBanner.ShowAlertMessage(strMsg);
                    RuntimeLog.Instance.Log(LogStatus.Critical, "Submit server config error, msg: " + strMsg);
                }
               
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Submit server config error,", e);
                OClient.Instance.TakeExecption(e);
            }
            
        }


        /// <summary>
        /// Estimates database size from retention days, save interval and host count. It does
        /// nothing until both combos have a selection.
        /// </summary>
        private void CalcDBSize()
        {
            if (cbSaveInterval == null || cbSaveInterval.SelectedValue == null)
                return;

            if (cbCleanMonth.SelectedValue == null)
                return;

            int hostNumber = 0;
            // Text that is empty or not a number leaves hostNumber at 0, which makes the estimate
            // 0.
            int.TryParse(txHostNumber.Text, out hostNumber);

            int saveInterval = (int)cbSaveInterval.SelectedValue;
            int cleanMonth = (int)cbCleanMonth.SelectedValue;

            // A month counts as 30 days, so 1 month is 2,592,000 seconds.
            TimeSpan daySpan = new TimeSpan(cleanMonth * 30, 0, 0, 0);

            // Samples per host, times hosts, scaled by a fixed constant ratio. For example, 1
            // month with a 60 s interval and 10 hosts gives 2,592,000 / 60 × 10 = 432,000 before
            // the ratio is applied.
            long dbSize = (long)((daySpan.TotalSeconds / saveInterval) * hostNumber / 55162d * 13018112d);


            string strFileSize = TranslateUtil.TranslateFileSize(dbSize, 2);
            if (string.IsNullOrEmpty(strFileSize))
                strFileSize = "0 KB";

            this.tbCalcDBSize.Text = strFileSize;
        }     

        private void txHostNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            CalcDBSize();
        }

        private void cbCleanMonth_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalcDBSize();
        }

        /// <summary>
        /// Closes the Option popup without saving; changed combo values are not copied into the
        /// config.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            PopupCreator.Instance.Close(PopupViewType.Option);
        }

        /// <summary>
        /// Hides the download button and size text and shows a progress bar starting at 0.
        /// AfterDownloadDatabase restores the button and text when the task finishes, whether it
        /// succeeded or failed.
        /// </summary>
        private void BtnDownloadDB_Click(object sender, RoutedEventArgs e)
        {
            if (!PopupCreator.Instance.CheckAccountLogin())
                return;

            this.DownloadProgress.Value = 0;
            this.DownloadProgress.Visibility = Visibility.Visible;
            BtnDownloadDB.Visibility = Visibility.Collapsed;
            tbQueryDBSize.Visibility = Visibility.Collapsed;

            DownloadDatabaseTask task = new DownloadDatabaseTask();
            task.TaskNotify = this.AfterDownloadDatabase;
            task.TaskProgress = this.DownloadDatabaseProgress;
            TaskAgent.Instance.Add(task);
        }

        public void DownloadDatabaseProgress(OTask task)
        {
            DownloadDatabaseTask check = (task as DownloadDatabaseTask);
            if (check == null)
                return;
            // ProgressValue is the percentage computed by DownloadDatabaseTask.CheckProgress.
            this.DownloadProgress.Value = check.ProgressValue;
        }

        private void AfterDownloadDatabase(OTask task)
        {
            DownloadDatabaseTask check = (task as DownloadDatabaseTask);
            if (check == null)            
                return;

            this.DownloadProgress.Visibility = Visibility.Collapsed;
            BtnDownloadDB.Visibility = Visibility.Visible;
            tbQueryDBSize.Visibility = Visibility.Visible;

            if (check.Success == true)
            {
                // This path must match the folder where DownloadDatabaseTask extracts the archive,
                // plus the database file name.
                string strPath = Path.Combine(Path.Combine(CollectUtil.GetDataFolder(), "Stream\\remote_db"), "Dravonix.db");
                FileInfo info = new System.IO.FileInfo(strPath);
                if (info.Exists)
                {
                    string strCommand = info.ToString();
                    // Explorer's "/select," argument opens the containing folder with the file
                    // highlighted. The path is quoted so spaces survive.
                    string strParam = "/select, \"" + strCommand + "\"";
                    System.Diagnostics.Process.Start("explorer.exe", strParam); 
                }
                
            }
            else
            {
                // Every unsuccessful download, whatever the cause, shows the same
                // server-connection message.
                MessageBox.Show(LangManager.Instance.LS("IDS_MSG_SERVER_CONNECT_FAIL"), "DRAVONIX", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
    #region UploadTask
    /// <summary>
    /// Uploads the file at UploadPath through the client stream with its checksum and the account
    /// session, reporting percent progress. FinishUpload is taken from the server's UploadStatus.
    /// It stays false when the client is invalid or has no stream, and is set false on exceptions,
    /// with the message kept in ErrorMessage.
    /// </summary>
    public class UploadClientTask : ShareUILibrary.Task.ConnectTask
    {
        public UploadClientTask()       
            : base()
        {
            base.Name = "UploadClientTask";
            ErrorMessage = string.Empty;
            UploadPath = string.Empty;
        }

        public string UploadPath { set; get; }
    
        public bool FinishUpload { set; get; }

        public string ErrorMessage { set; get; }
          
        protected override void Run()
        {
            if (!OClient.Instance.CheckValid())            
                return;

            if (OClient.Instance.Stream == null)
                return;
            try
            {                
                // The checksum is computed before the file is opened for upload, so it is read
                // twice.
                var checksum = CollectUtil.FileCheckSum(UploadPath);

                FileInfo info = new FileInfo(UploadPath);

                RemoteFileInfo uploadFile = new RemoteFileInfo();

                using (FileStream stream = new FileStream(UploadPath, FileMode.Open, FileAccess.Read))
                {
                    using (StreamWithProgress uploadStreamWithProgress = new StreamWithProgress(stream))
                    {
                        // The stream is wrapped so every read by the upload raises
                        // ProgressChanged, which drives ProgressValue.
                        uploadStreamWithProgress.ProgressChanged += uploadStreamWithProgress_ProgressChanged;

                        uploadFile.FileName = info.Name;
                        uploadFile.Length = info.Length;
                        uploadFile.FileByteStream = uploadStreamWithProgress;
                        uploadFile.Checksum = checksum;
                        uploadFile.session = PopupCreator.Instance.GetAccountSession();
                        UploadStatus ustate = OClient.Instance.Stream.UploadFile(uploadFile);
                        FinishUpload = ustate.Status;                       
                    }
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Upload client task error,", e);
                FinishUpload = false;
                ErrorMessage = e.Message;
            }
        }

        void uploadStreamWithProgress_ProgressChanged(object sender, StreamWithProgress.ProgressChangedEventArgs e)
        {          
            // Percent of bytes read. For example, 250 of 1000 bytes gives 25.
            ProgressValue = (int)(e.BytesRead * 100 / e.Length);
            Progress();
        }

        protected override void Release()
        {
        }   
        

        #endregion
    }

    /// <summary>
    /// Asks the server for its current database size, with a single call on the client stream.
    /// </summary>
    public class QueryDBSizeTask: ShareUILibrary.Task.ConnectTask
    {
        public QueryDBSizeTask()
            : base()
        {
            // The task name is "CheckUpgradeTask", and AfterQueryDBSize handles its completion.
            // If the query throws, DBSize stays 0 and the view shows "0 KB".
            base.Name = "CheckUpgradeTask";
        }

        public long DBSize { set; get; }

        protected override void Run()
        {
            if (!OClient.Instance.CheckValid())
                return;

            // The stream reference is read once, so the null check and the query use the same
            // object.
            IonyxStream stream = OClient.Instance.Stream;

            if (stream == null)
                return;

            try
            {
                DBSize = stream.QueryDatabaseInfo().DBSize;
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Check upgrade task error,", e);
            }
        }
    }

    /// <summary>
    /// Downloads the server database as a zip into Stream\remote_db under the data folder and
    /// reports progress. It then replaces the Clips folder, extracts the archive there, deletes the
    /// zip and tells the server the download is finished.
    /// </summary>
    public class DownloadDatabaseTask : ShareUILibrary.Task.ConnectTask
    {
        public DownloadDatabaseTask()
            : base()
        {
            base.Name = "DownloadDatabaseTask";
        }

        public ClientUpgradeInfo Info { set; get; }

        /// <summary>
        /// True once extraction and zip deletion succeed. It stays false when the client is
        /// invalid, there is no stream, the server returns no byte stream, or an exception occurs.
        /// </summary>
        public bool Success { set; get; }    


        #region internal method

        


        protected override void Run()
        {
            
            if (!OClient.Instance.CheckValid())
                return;

            IonyxStream stream = OClient.Instance.Stream;

            if (stream == null)
                return;

            try
            {
                string strFolder = Path.Combine(CollectUtil.GetDataFolder(), "Stream\\remote_db");
                string strZipFile = Path.Combine(strFolder, "Dravonix.zip");
                                
                DownloadDBRequest arg = new DownloadDBRequest();

                arg.session = PopupCreator.Instance.GetAccountSession();
                
                // A missing FileByteStream ends the task with Success false and nothing written.
                RemoteFileInfo returninfo = stream.DownloadDatabaseFile(arg);
                if (returninfo.FileByteStream == null)
                    return;

                if (!Directory.Exists(strFolder))
                    Directory.CreateDirectory(strFolder);

                long count = 0;

                using (FileStream outfile = new FileStream(strZipFile, FileMode.Create, FileAccess.Write, FileShare.None)) 
                { 
                    // Copies in 6500-byte chunks, updating progress after each write from the
                    // running byte count and the length the server reported.
                    byte[] buffer = new byte[6500]; 
                    int bytesRead = 0; 
                    bytesRead = returninfo.FileByteStream.Read(buffer, 0, buffer.Length); 
                    while (bytesRead > 0) 
                    { 
                        outfile.Write(buffer, 0, bytesRead);
                        count += bytesRead;
                        this.CheckProgress(count, returninfo.Length);

                        // Only bytesRead bytes are written from the buffer, so zeroing it does not
                        // change the file contents.
                        for (int i = 0; i < buffer.Length; i++)
                            buffer[i] = 0;

                        bytesRead = returninfo.FileByteStream.Read(buffer, 0, buffer.Length); 
                    } 
                }

                string strCliptFolder = Path.Combine(strFolder, "Clips");
                // The previous Clips folder is removed recursively before extraction, so no clips
                // from an earlier download remain.
                if (Directory.Exists(strCliptFolder))
                    Directory.Delete(strCliptFolder, true);

                using (ZipFile zip = ZipFile.Read(strZipFile))
                {
                    foreach (ZipEntry e in zip)
                    {
                        // Entries whose resolved path falls outside the target folder, such as
                        // "..\x.db", are logged and skipped rather than extracted.
                        if (!IsInsideFolder(strFolder, e.FileName))
                        {
                            RuntimeLog.Instance.Log(LogStatus.Critical, "Skip database archive entry outside target folder: " + e.FileName);
                            continue;
                        }
                        e.Extract(strFolder, ExtractExistingFileAction.OverwriteSilently);
                    }
                }

                
                File.Delete(strZipFile);
                // Success is set before DownloadDatabaseFinish, so it stays true even if that
                // final server call throws.
                Success = true;

                stream.DownloadDatabaseFinish(arg);
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Download database task error,", e);
            }
        }

        void CheckProgress(long position, long length)           
        {
            // Long arithmetic percentage. For example, 3250 of 13000 bytes gives 25.
            ProgressValue = (int)(position * 100 / length);
            Progress();
        }

        /// <summary>
        /// Resolves the entry against the folder and checks the prefix case-insensitively. The
        /// trailing separator keeps a sibling folder from matching: with base "C:\d\remote_db\", a
        /// path in "C:\d\remote_db2\a" does not start with it.
        /// </summary>
        private static bool IsInsideFolder(string folder, string entryName)
        {
            string baseFull = Path.GetFullPath(folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(baseFull, entryName));
            return target.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
