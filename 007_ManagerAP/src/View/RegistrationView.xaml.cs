/*
 * Drives a warranty registration popup that moves between a login panel, a profile panel, an
 * offline export panel and a finish panel. When the view loads with an account login, it queues a
 * CheckServiceTask on TaskAgent. The callback for that task picks the panel to show from whether
 * the service answered and whether a stored key was found. Login, upload and export each queue a
 * background task, and its TaskNotify callback updates the panels and the status banner;
 * ShowProgress hides the form while a task runs. The two task classes do the network and server
 * work: finding the login URL, loading a stored key, logging in and saving the key back.
 */
namespace ManagerAP.View
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using valderen.Dravonix;
    using valderen.Dravonix.Model;
    using valderen.Dravonix.Task;

    /// <summary>
    /// Registration view for warranty
    /// </summary>
    public partial class RegistrationView : UserControl
    {
        /// <summary>
        /// Key of the logged-in warranty user, set by UpdateUI and cleared by ResetProfile; while
        /// it is null, upload does nothing.
        /// </summary>
        private WarrantyUserKey m_userKey;
        /// <summary>
        /// Export task built once a save location is chosen and queued only later, by BtnSave, once
        /// a password is entered; it stays null until the export dialog succeeds.
        /// </summary>
        private ProcessWarrantyTask m_saveTask;
        /// <summary>
        /// Login address found by the service check and handed to each login task; it stays empty
        /// if the service did not answer.
        /// </summary>
        private string m_csLoginUrl = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistrationView" /> class
        /// </summary>
        public RegistrationView()
        {
            this.InitializeComponent();

            // All four panels start hidden, so none shows until Grid_Loaded or the service check
            // picks one.
            this.LoginGrid.Visibility = Visibility.Collapsed;
            this.ProfileGrid.Visibility = Visibility.Collapsed;
            this.OfflineGrid.Visibility = Visibility.Collapsed;
            this.ExportFinishGrid.Visibility = Visibility.Collapsed;

            LanguagePack.LangManager.Instance.AddLanguageEvent(new LanguagePack.LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }

        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            this.tbEmailTitle.Text = ChangeEvent.Link.LS("IDS_DLG_REG_EMAIL")+": ";
            this.tbOrgTitle.Text = ChangeEvent.Link.LS("IDS_DLG_LIC_ORG")+": ";
            this.BtnUpload.Content = ChangeEvent.Link.LS("IDS_BUTTON_UPLOAD");
            this.BtnShowExport.Content = ChangeEvent.Link.LS("IDS_BUTTON_EXPORT");
            this.BtnSave.Content = ChangeEvent.Link.LS("IDS_BUTTON_SAVE");
            this.BtnCancel.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
            this.BtnLogout.Content = ChangeEvent.Link.LS("IDS_BUTTON_LOGOUT");
            this.tbEncPassTitle.Text = ChangeEvent.Link.LS("IDS_DLG_ENC_PASSWORD");
            this.tbExportTitle.Text = ChangeEvent.Link.LS("IDS_MSG_UPLOAD_FILE_SUPPORTSITE");
            this.tbAccountTitle.Text = ChangeEvent.Link.LS("IDS_DLG_REG_EMAIL");
            this.tbUserPasswordTitle.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_PASSWORD");
            this.BtnLogin.Content = ChangeEvent.Link.LS("IDS_BUTTON_LOGIN");
            this.tbLoginTitle.Text = ChangeEvent.Link.LS("IDS_DLG_REG_LOGIN_TITLE");
        }
        
        /// <summary>
        /// Without an account login the view only shows the finish panel with a need-login message;
        /// otherwise progress stays up until AfterServiceCheck runs.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            if (PopupCreator.Instance.CheckAccountLogin())
            {
                ShowProgress(true);
                CheckServiceTask task = new CheckServiceTask();
                task.session = PopupCreator.Instance.GetAccountSession();
                task.TaskNotify = AfterServiceCheck;
                TaskAgent.Instance.Add(task);
            }
            else
            {
                this.tbExportTitle.Text = LanguagePack.LangManager.Instance.LS("IDS_MSG_NEED_LOGIN");
                this.ExportFinishGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Callback for the service check. Online with a stored key shows the profile; online
        /// without one shows the login panel. Offline shows the profile with N/A values and with
        /// upload and logout disabled. In every case the progress view is hidden at the end.
        /// </summary>
        private void AfterServiceCheck(OTask task)
        {
            CheckServiceTask acTask = task as CheckServiceTask;
            if (acTask == null)
            {
                return;
            }

            if (acTask.ServiceOnline)
            {
                m_csLoginUrl = acTask.LoginUrl;
                if (acTask.ProfileLoaded)
                {
                    // Show profile
                    this.ProfileGrid.Visibility = Visibility.Visible;
                    UpdateUI(acTask.UserKey);
                }
                else
                {
                    // Show login
                    this.LoginGrid.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // Show profile, offline mode
                this.ProfileGrid.Visibility = Visibility.Visible;
                ResetProfile();

                this.BtnLogout.IsEnabled = false;
                this.BtnUpload.IsEnabled = false;
            }

            ShowProgress(false);
        }

        private void UpdateUI(WarrantyUserKey key)
        {
            m_userKey = key;
            tbEmail.Text = key.Email;
            tbOrg.Text = key.Org;
        }

        private void ResetProfile()
        {
            m_userKey = null;
            tbEmail.Text = LanguagePack.LangManager.Instance.LS("IDS_DATA_NA");
            // The org field copies the localized N/A text just placed in the email field.
            tbOrg.Text = tbEmail.Text;
        }

        /// <summary>
        /// Does nothing without a loaded key and an account login. The button is disabled after
        /// queuing so a second upload cannot be queued while the first runs.
        /// </summary>
        private void BtnUpload_Click(object sender, RoutedEventArgs e)
        {
            if (m_userKey == null)
            {
                return;
            }

            if (!PopupCreator.Instance.CheckAccountLogin())
            {
                return;
            }

            ProcessWarrantyTask uploadTask = new ProcessWarrantyTask(m_userKey);
            uploadTask.Type = WarrantyTaskType.UploadServer;
            uploadTask.TaskNotify = AfterUploadTask;

            TaskAgent.Instance.Add(uploadTask);
            ShowProgress(true);
            BtnUpload.IsEnabled = false;
        }

        /// <summary>
        /// Shared callback for both upload and export tasks. On success, only the export path swaps
        /// the offline panel for the finish panel. On failure the task's own error text is shown,
        /// or a generic failure message when that text is empty.
        /// </summary>
        private void AfterUploadTask(OTask task)
        {
            ProcessWarrantyTask wtask = task as ProcessWarrantyTask;
            if (wtask == null)
            {
                return;
            }

            if (wtask.Success)
            {
                if (wtask.Type == WarrantyTaskType.ExportFile)
                {
                    this.OfflineGrid.Visibility = Visibility.Collapsed;
                    this.ExportFinishGrid.Visibility = Visibility.Visible;
                }

                StatusBanner.ShowSuccessMessage(LanguagePack.LangManager.Instance.LS("IDS_MSG_ACCOUNT_TASK_SUCCESS"));
            }
            else
            {
                string message = wtask.LastError;
                if (string.IsNullOrEmpty(message))
                {
                    message = LanguagePack.LangManager.Instance.LS("IDS_CMD_FAILED");
                }

                StatusBanner.ShowAlertMessage(message);
            }

            ShowProgress(false);
        }

        /// <summary>
        /// Showing progress hides the display grid and function panel so no button can be pressed
        /// mid-task; hiding progress restores both.
        /// </summary>
        private void ShowProgress(bool bShow)
        {
            if (bShow)
            {
                ProcessProgress.IsIndeterminate = true;
                ProgressGrid.Visibility = Visibility.Visible;
                DisplayGrid.Visibility = Visibility.Collapsed;
                FunctionPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                ProcessProgress.IsIndeterminate = false;
                ProgressGrid.Visibility = Visibility.Collapsed;
                DisplayGrid.Visibility = Visibility.Visible;
                FunctionPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Only chooses a file and prepares the export task; nothing runs until BtnSave supplies a
        /// password. Month and day in the suggested name are not zero-padded, so single-digit
        /// values give one-digit parts.
        /// </summary>
        private void BtnShowExport_Click(object sender, RoutedEventArgs e)
        {
            if (!PopupCreator.Instance.CheckAccountLogin())
            {
                return;
            }

            DateTime dtNow = DateTime.Now;
            Microsoft.Win32.SaveFileDialog exportDlg = new Microsoft.Win32.SaveFileDialog();
            exportDlg.FileName = string.Format("{0}-{1}-{2}-{3}", "Registration", dtNow.Year, dtNow.Month, dtNow.Day);
            exportDlg.DefaultExt = ".json";
            exportDlg.Filter = "JSON (.json)|*.json";

            bool? result = exportDlg.ShowDialog();
            // Both false and null mean no file was chosen, so the panels and m_saveTask stay as
            // they were.
            if (result == false || result == null)
            {
                return;
            }

            this.ProfileGrid.Visibility = Visibility.Collapsed;
            this.OfflineGrid.Visibility = Visibility.Visible;

            // The export task is built with a null key, and its result arrives through
            // AfterUploadTask just like an upload.
            m_saveTask = new ProcessWarrantyTask(null);
            m_saveTask.Type = WarrantyTaskType.ExportFile;
            m_saveTask.ExportPath = exportDlg.FileName;
            m_saveTask.TaskNotify = AfterUploadTask;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!PopupCreator.Instance.CheckAccountLogin())
            {
                return;
            }

            if (string.IsNullOrEmpty(this.ExportPasswordBox.Password))
            {
                StatusBanner.ShowAlertMessage(LanguagePack.LangManager.Instance.LS("IDS_MSG_ACCOUNT_PASSWORD_ERROR"));
                return;
            }

            // m_saveTask is only set after a file was chosen, so without that step the password is
            // checked but nothing is queued.
            if (m_saveTask != null)
            {
                m_saveTask.Password = ExportPasswordBox.Password;
                TaskAgent.Instance.Add(m_saveTask);
                ShowProgress(true);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Close popup
            PopupCreator.Instance.Close(PopupViewType.Registration);
        }

        /// <summary>
        /// Clears the local profile first, then asks the server to store an empty registration key
        /// for the session's user. The early returns come after ResetProfile, so the UI is reset
        /// even when the server call is skipped. Results are only logged and never shown in the
        /// banner.
        /// </summary>
        private void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            if (!PopupCreator.Instance.CheckAccountLogin())
            {
                return;
            }
            try
            {
                ResetProfile();
                BtnUpload.IsEnabled = false;

                if (!OClient.Instance.CheckValid())
                {
                    return;
                }

                IonyxInfomation info = OClient.Instance.Info;
                if (info == null)
                {
                    return;
                }
                AccountSession session = PopupCreator.Instance.GetAccountSession();

                AccountInfo account = new AccountInfo();
                account.UserKey = session.UserKey;
                account.RegUploadKey = string.Empty;

                if (info.UpdateAccountRegUploadKey(session, account) == SystemCmdStatus.Success)
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, "Logout registration user key");
                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Critical, "Logout registration user key failed");
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Registration logout error,", ex);
            }
        }

        /// <summary>
        /// Both fields must be non-empty before a LoginServiceTask is queued with the URL from the
        /// service check.
        /// </summary>
        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            // Check data
            if (string.IsNullOrEmpty(this.tbAccountBox.Text))
            {
                StatusBanner.ShowAlertMessage(LanguagePack.LangManager.Instance.LS("IDS_MSG_ACCOUNT_USERNAME_ERROR"));
                return;
            }

            if (string.IsNullOrEmpty(this.LoginPasswordBox.Password))
            {
                StatusBanner.ShowAlertMessage(LanguagePack.LangManager.Instance.LS("IDS_MSG_ACCOUNT_PASSWORD_ERROR"));
                return;
            }

            // Start login task
            LoginServiceTask loginTask = new LoginServiceTask();
            loginTask.Account = tbAccountBox.Text;
            loginTask.Password = LoginPasswordBox.Password;
            loginTask.session = PopupCreator.Instance.GetAccountSession();
            loginTask.LoginUrl = m_csLoginUrl;

            loginTask.TaskNotify = AfterUserLogin;
            TaskAgent.Instance.Add(loginTask);

            ShowProgress(true);
        }

        /// <summary>
        /// On success the returned key fills the profile and the profile panel replaces the login
        /// panel; on failure the login panel stays and an alert is shown.
        /// </summary>
        private void AfterUserLogin(OTask task)
        {
            LoginServiceTask loginTask = task as LoginServiceTask;
            if (loginTask == null)
            {
                return;
            }

            if (loginTask.LoginSuccess)
            {
                UpdateUI(loginTask.UserKey);
                LoginGrid.Visibility = Visibility.Collapsed;
                ProfileGrid.Visibility = Visibility.Visible;
            }
            else
            {
                StatusBanner.ShowAlertMessage(LanguagePack.LangManager.Instance.LS("IDS_MSG_ACCOUNT_LOGIN_ERROR"));
            }

            ShowProgress(false);
        }
    }

    /// <summary>
    /// Background check run when the view loads. Run first tries to load a stored key from the
    /// server, then asks the warranty service for its login URL, and reports both as flags that
    /// AfterServiceCheck reads. The two results are independent, so ProfileLoaded can be true while
    /// ServiceOnline is false.
    /// </summary>
    class CheckServiceTask : ShareUILibrary.Task.ConnectTask
    {
        public bool ServiceOnline { get; set; }
        public bool ProfileLoaded { get; set; }
        public WarrantyUserKey UserKey { get; set; }
        public string LoginUrl { get; set; }
        /// <summary>
        /// Account session set by the view before queuing; LoadUserProfile uses it to query the
        /// stored key.
        /// </summary>
        public AccountSession session { get; set; }

        public CheckServiceTask()
        {
            this.Name = "CheckServiceTask";
            LoginUrl = string.Empty;
        }

        protected override void Run()
        {
            if (LoadUserProfile())
            {
                this.ProfileLoaded = true;
            }

            if (QueryService())
            {
                this.ServiceOnline = true;
            }
            // Run waits 1.5 seconds after both checks, so the progress view stays up at least that
            // long.
            System.Threading.Thread.Sleep(1500);
        }

        /// <summary>
        /// Posts a JSON string to the service and reads back a JSON string holding Base64 text. The
        /// decoded text is accepted as the login URL only when the status is OK and the text
        /// contains https. Any exception, such as a timeout after 30 seconds or malformed Base64,
        /// is logged and gives false.
        /// </summary>
        private bool QueryService()
        {
            bool bResult = false;
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create("https://warranty-support.example/api/warranty/serivceurl");
                httpWebRequest.ContentType = "application/json; charset=utf-8";
                httpWebRequest.Method = "POST";
                httpWebRequest.Timeout = 30000;

                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject("valderenFindServiceUrl");
                    streamWriter.Write(json);
                    streamWriter.Flush();
                }

                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    string csResult = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(streamReader.ReadToEnd());
                    // Encoding.Unicode is UTF-16 little-endian, so the server's Base64 must encode
                    // two bytes per character.
                    string csDecode = Encoding.Unicode.GetString(System.Convert.FromBase64String(csResult));
                    if (httpResponse.StatusCode == HttpStatusCode.OK && csDecode.Contains("https"))
                    {
                        this.LoginUrl = csDecode;
                        bResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Check service url error,", ex);
            }

            return bResult;
        }

        /// <summary>
        /// Returns true only when the client is valid, its info is present, the server returns a
        /// stored key and WarrantyUserKey.Import accepts that key. Exceptions are logged and passed
        /// to OClient.TakeExecption, and the method then returns false.
        /// </summary>
        private bool LoadUserProfile()
        {
            bool bResult = false;
            if (!OClient.Instance.CheckValid())
            {
                return bResult;
            }

            IonyxInfomation info = OClient.Instance.Info;
            if (info == null)
            {
                return bResult;
            }

            try
            {
                string csRegKey = string.Empty;

                if (info.QueryAccountRegUploadKey(session, out csRegKey) == SystemCmdStatus.Success)
                {
                    WarrantyUserKey key = WarrantyUserKey.Import(csRegKey);

                    if (key != null)
                    {
                        bResult = true;
                        this.UserKey = key;
                        RuntimeLog.Instance.Log(LogStatus.Success, "Import user registration key");
                    }
                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Warning, "User's registration key didn't saved in DRAVONIX Server");
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Query user reg upload key error,", ex);
                OClient.Instance.TakeExecption(ex);
            }

            return bResult;
        }
    }

    /// <summary>
    /// Logs into the warranty service with HTTP Basic authentication and, when a key comes back,
    /// saves it to the account on the server; AfterUserLogin reads LoginSuccess and UserKey.
    /// </summary>
    class LoginServiceTask : ShareUILibrary.Task.ConnectTask
    {
        public WarrantyUserKey UserKey { get; set; }
        public string LoginUrl { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public bool LoginSuccess { get; set; }
        public AccountSession session { get; set; }

        public LoginServiceTask()
        {
            this.Name = "LoginServiceTask";
            this.LoginUrl = string.Empty;
            this.Account = string.Empty;
            this.Password = string.Empty;
        }

        protected override void Run()
        {
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(this.LoginUrl);

                httpWebRequest.ContentType = "application/json; charset=utf-8";
                httpWebRequest.Method = "POST";
                httpWebRequest.Timeout = 30000;

                // Basic authentication header value: Base64 of the ISO-8859-1 bytes of the
                // account, a colon and the password.
                var authInfo = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(Account + ":" + Password));
                httpWebRequest.Headers.Add("Authorization", "Basic " + authInfo);

                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject("valderenUserLogin");
                    streamWriter.Write(json);
                    streamWriter.Flush();
                }

                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    string csResult = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(streamReader.ReadToEnd());
                    string csDecode = Encoding.Unicode.GetString(System.Convert.FromBase64String(csResult));
                    // The decoded text must be non-empty and must import as a key before it is
                    // saved. A failed save still leaves LoginSuccess true, because SaveUserRegKey
                    // only logs the outcome.
                    if (httpResponse.StatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(csDecode))
                    {
                        WarrantyUserKey key = WarrantyUserKey.Import(csDecode);
                        if (key != null)
                        {
                            this.LoginSuccess = true;
                            this.UserKey = key;

                            // Save key to server
                            SaveUserRegKey(csDecode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Login DRAVONIX Support site error,", ex);
            }
            // Waits 1.5 seconds even after an error, as CheckServiceTask does.
            System.Threading.Thread.Sleep(1500);
        }

        /// <summary>
        /// Stores the decoded key text as the account's registration upload key. This is the same
        /// field that BtnLogout clears and that LoadUserProfile reads back on the next load.
        /// </summary>
        private void SaveUserRegKey(string csRegKey)
        {
            if (!OClient.Instance.CheckValid())
            {
                return;
            }

            IonyxInfomation info = OClient.Instance.Info;
            if (info == null)
            {
                return;
            }

            try
            {
                AccountInfo account = new AccountInfo();
                account.UserKey = this.session.UserKey;
                account.RegUploadKey = csRegKey;

                if (info.UpdateAccountRegUploadKey(this.session, account) == SystemCmdStatus.Success)
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, "Save user registration key");
                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Critical, "Save user registration key failed");
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Save user reg upload key error,", ex);
                OClient.Instance.TakeExecption(ex);
            }
        }
    }
}
