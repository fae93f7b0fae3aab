/*
 * A WPF control that shows the license state and lets the user upload a license file. On load it
 * queues a QueryActivationTask, and AfterQueryTask passes the result to UpdateLicenseInfo, which
 * shows the trial, activated or failed grid. Uploading checks the account login, asks for a file,
 * deserializes it as XML into a LicenseUnit and verifies it locally. It then queues an
 * UploadActivationTask, whose finish handler branches first on the command status and then on the
 * apply result. The constructor registers a language handler that stays until Release removes it.
 */
using LanguagePack;
using Microsoft.Win32;
using valderen.Dravonix;
using valderen.Dravonix.License;
using valderen.Dravonix.Task;
using ShareUILibrary.Task;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace ManagerAP.View
{
    public partial class ActivationView : UserControl
    {
        public ActivationView()
        {
            InitializeComponent();

            // This registration stays in place until Release is called, so whoever owns the view
            // should call Release when it discards it.
            LangManager.Instance.AddLanguageEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));
            // The user row stays hidden until an activated license with a non-empty user is shown.
            ResetControl();
        }
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            // Titles get a localized string plus ": ", except the failure text on the last line,
            // which is used as is.
            tbTrialTitle.Text = ChangeEvent.Link.LS("IDS_DLG_LIC_TRIALDAYS") + ": ";
            BtnUpload.Content = ChangeEvent.Link.LS("IDS_BUTTON_UPLOAD_LICENSE");
            BtnCancel.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
            tbPoNumberTitle.Text = ChangeEvent.Link.LS("IDS_DLG_LIC_PONUMBER") + ": ";
            tbCreateTimeTitle.Text = ChangeEvent.Link.LS("IDS_TABLE_FIRST_USE") + ": ";
            tbProductTitle.Text = ChangeEvent.Link.LS("IDS_DLG_LIC_PRODUCT") + ": ";
            tbCountTitle.Text = ChangeEvent.Link.LS("IDS_DLG_LIC_COUNT") + ": ";
            tbActivateCountTitle.Text = ChangeEvent.Link.LS("IDS_DLG_LIC_ACTIVAECOUNT") + ": ";
            tbUserTitle.Text = ChangeEvent.Link.LS("IDS_DLG_LIC_ORG") + ": ";
            tbLicenseFailedTitle.Text = ChangeEvent.Link.LS("IDS_MSG_LICENSE_VERIFY_ERROR");
        }
        public void Release()
        {
            // The handler passed here is built from the same method that the constructor added.
            LangManager.Instance.RemoveEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }

        private void RootGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // A fresh query is queued each time RootGrid raises Loaded.
            QueryActivationTask Task = new QueryActivationTask();
            Task.TaskNotify = new OTask.FinishHandler(AfterQueryTask);
            TaskAgent.Instance.Add(Task);
        }
        private void AfterQueryTask(OTask task)
        {
            QueryActivationTask Task = task as QueryActivationTask;
            if (Task == null)
            {
                return;
            }
            UpdateLicenseInfo(Task.Info);
        }
        private void BtnUpload_Click(object sender, RoutedEventArgs e)
        {
            // Without a logged-in account, no file dialog is shown.
            if(!PopupCreator.Instance.CheckAccountLogin())
            {
                return;
            }
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Filter = "DRAVONIX License File|*.lic|All Files|*.*";
            // ShowDialog returns bool?, and only true continues, so false or null ends the click
            // with no message.
            bool? result = openDialog.ShowDialog();
            if (result == true)
            {
                LicenseUnit license = ParseLicenseFile(openDialog.FileName);
                // A null result means the file was missing or could not be parsed; that case ends
                // silently, with only a log entry when an exception occurred.
                if (license != null)
                {
                    if (LicenseHelper.VerfiyLicense(license))
                    {
                        UploadActivationTask Task = new UploadActivationTask();
                        Task.InputLicense = license;
                        // The session is taken when the button is clicked and travels with the
                        // task.
                        Task.session = PopupCreator.Instance.GetAccountSession();
                        Task.TaskNotify = new OTask.FinishHandler(AfterUploadTask);
                        TaskAgent.Instance.Add(Task);
                    }
                    else
                    {
                        StatusBanner.ShowAlertMessage(LangManager.Instance.LS("IDS_MSG_LICENSE_VERIFY_ERROR"));
                    }
                }
            }
        }
        /// <summary>
        /// Reads the whole file as text and deserializes it as a LicenseUnit, returning null when
        /// the file does not exist or any step throws.
        /// </summary>
        private LicenseUnit ParseLicenseFile(string csFileName)
        {
            try
            {
                if (File.Exists(csFileName))
                {
                    StreamReader reader = new StreamReader(csFileName);
                    string license = reader.ReadToEnd();
                    reader.Close();

                    StringReader stringReader = new StringReader(license);
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(LicenseUnit));
                    return (LicenseUnit)xmlSerializer.Deserialize(stringReader);
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Parse license file error,", ex);
            }
            return null;
        }
        private void AfterUploadTask(OTask task)
        {
            UploadActivationTask Task = task as UploadActivationTask;
            if (Task == null)
            {
                return;
            }

            // ActivateResult is checked only when CmdStatus is Success, because the task assigns
            // it only in that case.
            if (Task.CmdStatus == SystemCmdStatus.Success)
            {
                if (Task.ActivateResult == ApplyLicenseResult.Success)
                {
                    UpdateLicenseInfo(Task.Info);
                    // The refreshed Info from the task, not the file's contents, goes to the main
                    // window's ProtectFeature with true.
                    ManagerWnd.Instance.GetWindow().ProtectFeature(Task.Info, true);
                    StatusBanner.ShowSuccessMessage(TranslateUtil.TranslateLicenseResult(Task.ActivateResult));
                    RuntimeLog.Instance.Log(LogStatus.Success, "Upload license file");
                }
                else
                {
                    StatusBanner.ShowAlertMessage(TranslateUtil.TranslateLicenseResult(Task.ActivateResult));
                    RuntimeLog.Instance.Log(LogStatus.Critical, "Upload license error, result: " + Task.ActivateResult.ToString());
                }
            }
            else if (Task.CmdStatus == SystemCmdStatus.SessionNull)
            {
                // A missing session opens the login prompt and logs nothing.
                PopupCreator.Instance.ShowAccountLogin();
            }
            else
            {
                // Any other status is turned into a message by PopupCreator, shown as an alert and
                // logged as a warning.
                string msg = PopupCreator.Instance.GetAccountStatusMsg(Task.CmdStatus);
                StatusBanner.ShowAlertMessage(msg);
                RuntimeLog.Instance.Log(LogStatus.Warning, "Upload license file error, msg: " + msg);
            }
        }

        /// <summary>
        /// Trial shows the trial days, Activated fills the license fields, and any other status
        /// shows only the failure grid.
        /// </summary>
        private void UpdateLicenseInfo(LicenseInfo info)
        {
            if (info.Status == LicenseActivateStatus.Trial)
            {
                TrialGrid.Visibility = Visibility.Visible;
                ActivateGrid.Visibility = Visibility.Hidden;
                LicenseFailedGrid.Visibility = Visibility.Hidden;
                tbTrialDays.Text = info.TrialDays.ToString();
            }
            else if (info.Status == LicenseActivateStatus.Activated)
            {
                TrialGrid.Visibility = Visibility.Hidden;
                ActivateGrid.Visibility = Visibility.Visible;
                LicenseFailedGrid.Visibility = Visibility.Hidden;
                tbPoNumber.Text = info.Content.PoNumber;
                // ActivateTime is converted to local time before the default string formatting.
                tbCreateTime.Text = info.ActivateTime.ToLocalTime().ToString();
                tbProduct.Text = info.Content.Product;
                tbCount.Text = info.Content.Count.ToString();
                tbActivateCount.Text = info.ActivateCount.ToString();

                if (!string.IsNullOrEmpty(info.Content.User))
                {
                    tbUser.Text = info.Content.User;
                    tbUserTitle.Visibility = Visibility.Visible;
                    tbUser.Visibility = Visibility.Visible;
                }
                else
                {
                    // When User is null or empty, the user row is hidden; tbUser.Text keeps
                    // whatever value it had before.
                    ResetControl();
                }
            }
            else
            {
                TrialGrid.Visibility = Visibility.Hidden;
                ActivateGrid.Visibility = Visibility.Hidden;
                LicenseFailedGrid.Visibility = Visibility.Visible;
            }
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The view closes itself through PopupCreator with the Activation popup type.
            PopupCreator.Instance.Close(PopupViewType.Activation);
        }
        private void ResetControl()
        {
            tbUserTitle.Visibility = Visibility.Hidden;
            tbUser.Visibility = Visibility.Hidden;
        }
    }
}
