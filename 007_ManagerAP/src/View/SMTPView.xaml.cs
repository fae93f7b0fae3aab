/*
 * A WPF user control for viewing and editing the SMTP alert-mail settings of the logged-in
 * account. CheckUserInfo confirms the client and login, then queues a QuerySmtpInfoTask through
 * TaskAgent; its finish handler either loads the returned record into the form or resets the form.
 * On Apply, the form is copied into m_userSmtpInfo by ConvertUserInfo and sent as an update or a
 * new submission, depending on whether that record has a valid ID. Text-change handlers keep
 * m_bMailAddressValid current for Apply to check, and the language subscription made in the
 * constructor stays until Release is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ShareUILibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ServiceModel;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using LanguagePack;
using ShareUILibrary.Task;
using ShareUILibrary.Model;
using System.Windows.Threading;

namespace ManagerAP.View
{
    public partial class SMTPView : UserControl
    {
        #region Properties
        public List<valderen.Dravonix.Alarm2EventItem> vAlertInfo { get; set; }
        public Boolean IsModify { get; set; }
        public bool InitialDownload { get; set; }
        public int EventRange { get; set; }
        #endregion

        /// <summary>
        /// Record being edited. LoadUserSetting and ResetUserSetting replace it, and
        /// ConvertUserInfo fills it from the form just before Apply sends it.
        /// </summary>
        valderen.Dravonix.Alarm2SmtpInfoItem m_userSmtpInfo = new valderen.Dravonix.Alarm2SmtpInfoItem();
        /// <summary>
        /// Set by whichever of the account or recipient text handlers ran last, so only the most
        /// recently edited field decides its value.
        /// </summary>
        bool m_bMailAddressValid = true;
        /// <summary>
        /// Used when the port box is empty or holds text that does not parse as an integer.
        /// </summary>
        int m_iDefaultSMTPPort = 25;
        public SMTPView()
        {
            InitializeComponent();
            InitialResource();

            // The subscription stays until Release removes it.
            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        public void Release()
        {
            LangManager.Instance.RemoveEvent(OnChangeLanguage);
        }

        /// <summary>
        /// Relabels every text element and rebuilds the frequency list. The stored Freq is the
        /// combo's SelectedIndex (0 to 3), not the 0/1/7/30 value paired with each label.
        /// </summary>
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            string strSmtp = "SMTP ";
            tbAccount.Text = strSmtp + ChangeEvent.Link.LS("IDS_TABLE_ACCOUNT");
            tbPassword.Text = strSmtp + ChangeEvent.Link.LS("IDS_ACCOUNT_PASSWORD");
            tbServer.Text = strSmtp + ChangeEvent.Link.LS("IDS_SETTING_SERVER");
            tbPort.Text = strSmtp + ChangeEvent.Link.LS("IDS_DLG_SERVER_PORT");
            tbRecipient.Text = ChangeEvent.Link.LS("IDS_DLG_SMTP_RECIPIENT"); ;
            tbFrequnce.Text = ChangeEvent.Link.LS("IDS_DLG_SMTP_FREQUENCY"); ;
            tbStartTime.Text = ChangeEvent.Link.LS("IDS_DLG_SMTP_STARTTIME"); ;
            tbDate.Text = ChangeEvent.Link.LS("IDS_DLG_DATE"); ;

            BtnApply.Content = ChangeEvent.Link.LS("IDS_BUTTON_APPLY");
            BtnReset.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLEAR");
            BtnCancel.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");

            CbxHistory.Content = ChangeEvent.Link.LS("IDS_DLG_SMTP_HISTORY");

            List<ConfigTimeItem> items = new List<ConfigTimeItem>();
            items.Add(new ConfigTimeItem(ChangeEvent.Link.LS("IDS_DLG_NOREPEAT"), 0));
            items.Add(new ConfigTimeItem(ChangeEvent.Link.LS("IDS_SMTP_DAILY"), 1));
            items.Add(new ConfigTimeItem(ChangeEvent.Link.LS("IDS_SMTP_WEEKLY"), 7));
            items.Add(new ConfigTimeItem(ChangeEvent.Link.LS("IDS_SMTP_MONTHLY"), 30));
            cbFreq.ItemsSource = items;

            // With false the login check is skipped, so the mail checkbox is always disabled and
            // input locked here until CheckUserInfo runs.
            UpdateUserLoginUI(false);
        }

        /// <summary>
        /// Starts a blank record and form: port 25, today's UTC date, the first frequency entry,
        /// and start-hour index 8, which InitialResource makes "8:00". Input is locked because mail
        /// is unchecked.
        /// </summary>
        private void ResetUserSetting()
        {
            m_userSmtpInfo = new Alarm2SmtpInfoItem();
            CbxMail.IsChecked = false;
            txAccount.Text = "";
            txPassword.Password = "";
            txPort.Text = "25";
            txRecipient.Text = "";
            txServer.Text = "";
            CbxSsl.IsChecked = false;
            MyDatePicker.SelectedDate = DateTime.UtcNow.Date;
            cbFreq.SelectedIndex = 0;
            cbStartTime.SelectedIndex = 8;
            CbxHistory.IsChecked = false;

            LockInputUI(true);
        }

        /// <summary>
        /// Freq is used directly as the frequency combo index and StartTime.Hour as the hour combo
        /// index. This relies on InitialResource having listed hours 0 to 23 in order.
        /// </summary>
        private void LoadUserSetting(valderen.Dravonix.Alarm2SmtpInfoItem item)
        {
            m_userSmtpInfo = item;

            bool bEnableMail = item.Enable == 1;
            CbxMail.IsChecked = bEnableMail;
            LockInputUI(!bEnableMail);

            txAccount.Text = item.SendAccount;
            // The stored password is kept encrypted and is only decrypted for display.
            txPassword.Password = item.SendPassword.Decrypt();
            txPort.Text = item.ServerPort.ToString();
            txRecipient.Text = item.Receiver;
            txServer.Text = item.Server;
            CbxSsl.IsChecked = item.EnableSsl == 1;
            MyDatePicker.SelectedDate = item.StartTime.Date;
            cbFreq.SelectedIndex = item.Freq;
            cbStartTime.SelectedIndex = item.StartTime.Hour;
            CbxHistory.IsChecked = item.EnableHistory == 1;
        }

        /// <summary>
        /// Copies every form field into m_userSmtpInfo, encrypting the user key and password.
        /// MyDatePicker must have a selected date, since .Value is read without a check.
        /// </summary>
        private void ConvertUserInfo()
        {
            m_userSmtpInfo.Enable = CbxMail.IsChecked == true ? 1 : 0;
            m_userSmtpInfo.UserKey = PopupCreator.Instance.GetAccountName().Encrypt();
            m_userSmtpInfo.SendAccount = txAccount.Text;
            m_userSmtpInfo.SendPassword = txPassword.Password.Encrypt();
            m_userSmtpInfo.Server = txServer.Text;
            
            int iPortNumber = m_iDefaultSMTPPort;
            // int.TryParse sets the out value to 0 on failure, so it is restored to the default.
            // Examples: "" stays 25, "587" becomes 587, "abc" becomes 0 and then 25.
            if (!string.IsNullOrEmpty(txPort.Text) && !int.TryParse(txPort.Text, out iPortNumber)) {
                iPortNumber = m_iDefaultSMTPPort;
            }
            m_userSmtpInfo.ServerPort = iPortNumber;
            
            m_userSmtpInfo.Receiver = txRecipient.Text;
            m_userSmtpInfo.EnableSsl = CbxSsl.IsChecked == true ? 1 : 0;
            m_userSmtpInfo.Freq = cbFreq.SelectedIndex;
            // The hour combo index becomes hours added to the chosen date's midnight. For example,
            // index 14 gives 14:00 on that date.
            TimeSpan ts = new TimeSpan(cbStartTime.SelectedIndex,0,0);
            DateTime dt = MyDatePicker.SelectedDate.Value.Add(ts);
            m_userSmtpInfo.StartTime = dt;
            m_userSmtpInfo.EnableHistory = CbxHistory.IsChecked == true ? 1 : 0;
        }

        /// <summary>
        /// The checks run in order: address format, license, login, client validity, then server
        /// version. Any failure stops the save before the form is converted.
        /// </summary>
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // The address format check blocks Apply only when the current record already has a
            // valid ID.
            if( m_userSmtpInfo.IsIDValid() == true && m_bMailAddressValid == false)
            {
                StatusBanner.ShowAlertMessage(LanguagePack.LangManager.Instance.LS("IDS_MSG_MAILADDRESS_ERROR"));
                return;
            }

            if (!ManagerWnd.Instance.GetWindow().IsLicenseValid())
            {
                StatusBanner.ShowAlertMessage(LanguagePack.LangManager.Instance.LS("IDS_MSG_LICENSE_EXPIRED"));
                return;
            }

            if (!PopupCreator.Instance.CheckAccountLogin())
                return;


            try
            {
                if (!OClient.Instance.CheckValid())
                {
                    return;
                }
                IonyxInfomation infomation = OClient.Instance.Info;
                if (infomation == null)
                {
                    return;
                }

                // Major version 1 servers are refused; this is only logged, not shown in the
                // banner.
                if (Config.Instance.Data.ServerProperty.Major == 1)
                {
                    RuntimeLog.Instance.Log(LogStatus.Critical, "SMTP mail only support DRAVONIX v2.0");
                    return;
                }

                ConvertUserInfo();
                AccountSession acctSession = PopupCreator.Instance.GetAccountSession();
                SystemCmdStatus status = SystemCmdStatus.Default;

                // A record with a valid ID, as loaded by LoadUserSetting, is updated. Otherwise it
                // is submitted as new.
                if (m_userSmtpInfo.IsIDValid() == true)
                {
                    // update
                    status = infomation.UpdateSMTPSetting(acctSession, m_userSmtpInfo);
                }
                else
                {
                    status = infomation.SubmitSMTPSetting(acctSession, m_userSmtpInfo);
                }

                if (status == SystemCmdStatus.Success)
                {
                    StatusBanner.ShowSuccessMessage(PopupCreator.Instance.GetAccountStatusMsg(SystemCmdStatus.Success));
                    RuntimeLog.Instance.Log(LogStatus.Success, "Submit smtp mail settings");
                }
                else if (status == SystemCmdStatus.SessionNull)
                {
                    // An expired or missing session leads to the login prompt instead of an error
                    // banner.
                    PopupCreator.Instance.ShowAccountLogin();
                }
                else
                {
                    string strMsg = PopupCreator.Instance.GetAccountStatusMsg(status);
                    StatusBanner.ShowAlertMessage(strMsg);
                    RuntimeLog.Instance.Log(LogStatus.Critical, "Submit smtp mail settings error, msg: " + strMsg);
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Submit smtp mail settings error,", ex);
                // After logging, the exception is also passed to OClient for its own handling.
                OClient.Instance.TakeExecption(ex);
            }
        }

        /// <summary>
        /// Reset requires a logged-in account, like Apply.
        /// </summary>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            if (!PopupCreator.Instance.CheckAccountLogin())
                return;

            ResetUserSetting();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            PopupCreator.Instance.Close(PopupViewType.Option);
        }
        #region helper method

        /// <summary>
        /// Adds 24 entries, "0:00" to "23:00", so each combo index equals its hour.
        /// </summary>
        private void InitialResource()
        {
            for (int i = 0; i < 24; i++)
            {
                cbStartTime.Items.Add(i.ToString() + ":00");
            }
        }

        private void LockInputUI(bool bLock)
        {
            // Disables the whole input grid at once rather than individual fields.
            MainControlGrid.IsEnabled = !bLock;
        }

        /// <summary>
        /// Returns true only when called from a tab change, the client is valid and the account is
        /// logged in. It enables or locks the mail checkbox and grid to match.
        /// </summary>
        private bool UpdateUserLoginUI(bool bFromTabChange)
        {
            bool bCheck = false; // check app is login
            if (bFromTabChange)
            {
                if (OClient.Instance.CheckValid())
                {
                    // Check dravonix is online                    
                    if (PopupCreator.Instance.CheckAccountLogin())
                    {
                        bCheck = true;
                    }
                }
            }

            if (bCheck == false)
            {
                CbxMail.IsEnabled = false;
                CbxMail.Content = LangManager.Instance.LS("IDS_MSG_NEED_LOGIN");
                LockInputUI(true);
            }
            else
            {
                CbxMail.IsEnabled = true;
                CbxMail.Content = LangManager.Instance.LS("IDS_SMTP_ENABLE_EMAIL");
                LockInputUI(false);
            }
            return bCheck;
        }

        /// <summary>
        /// The query key is the account name encrypted the same way ConvertUserInfo encrypts
        /// UserKey, so saved and queried records use one key.
        /// </summary>
        public void CheckUserInfo()
        {
            if(UpdateUserLoginUI(true))
            {
                // Dravonix is online and usee app is login
                QuerySmtpInfoTask task = new QuerySmtpInfoTask();
                task.UserKey = PopupCreator.Instance.GetAccountName().Encrypt();
                task.TaskNotify = new OTask.FinishHandler(AfterQuerySMTPInfo);
                TaskAgent.Instance.Add(task);            
            }
        }

        /// <summary>
        /// Background query for the account's stored SMTP record. SmtpInfo stays null when the
        /// client is invalid, there is no key, no record has a valid ID, or the query throws.
        /// </summary>
        public class QuerySmtpInfoTask : ConnectTask
        {
            public QuerySmtpInfoTask()
            {
                Name = "QuerySmtpInfoTask";
            }

            #region Properties
            public string UserKey { get; set; }
            public valderen.Dravonix.Alarm2SmtpInfoItem SmtpInfo { get; set; }            
            #endregion

            protected override void Run()
            {
                if( valderen.Dravonix.Task.OClient.Instance.CheckValid() == false )
                {
                    return;
                }

                valderen.Dravonix.IonyxInfomation infomation = OClient.Instance.Info;
                if (infomation == null)
                {
                    return;
                }

                try
                {
                    if(!string.IsNullOrEmpty(UserKey))
                    {
                        var revItem = infomation.QuerySMTPUser(UserKey);
                        if( revItem.IsIDValid() )
                        {
                            SmtpInfo = revItem;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    RuntimeLog.Instance.Exception("QuerySmtpInfoTask error,", e);
                }
            }

            protected override void Release()
            {
            }
        }

        /// <summary>
        /// A null SmtpInfo resets the form, so a failed query and a missing record look the same to
        /// the user.
        /// </summary>
        private void AfterQuerySMTPInfo(OTask task)
        {
            QuerySmtpInfoTask smtpTask = task as QuerySmtpInfoTask;
            if (smtpTask == null)
            {
                return;
            }

            if( smtpTask.SmtpInfo != null )
            {
                LoadUserSetting(smtpTask.SmtpInfo );
            }
            else
            {                
                ResetUserSetting();                
            }         
        }

        /// <summary>
        /// Checking or unchecking the mail box unlocks or locks the inputs, and ResetUserSetting
        /// relies on this too.
        /// </summary>
        private void CbxMail_Checked(object sender, RoutedEventArgs e)
        {
            LockInputUI(false);
        }

        private void CbxMail_Unchecked(object sender, RoutedEventArgs e)
        {
            LockInputUI(true);
        }

        /// <summary>
        /// Marking the routed event handled stops this combo's selection change from reaching
        /// handlers further up the tree.
        /// </summary>
        private void SkipComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            e.Handled = true;
            return;
        }

        private void txAccount_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(this.BoolMailTextCheck(txAccount.Text)==true)
            {
                m_bMailAddressValid = true;
            }
            else
            {
                m_bMailAddressValid = false;
            }

        }

        private void txRecipient_TextChanged(object sender, TextChangedEventArgs e)
        {
            string[] vTargetMail = txRecipient.Text.Split(',');

            for(int i=0; i< vTargetMail.Count(); i++)
            {
                if (this.BoolMailTextCheck(vTargetMail[i])==true)
                {
                    m_bMailAddressValid = true;
                }
                else
                {
                    m_bMailAddressValid = false;
                    break;
                }
            }
        }

        private bool BoolMailTextCheck(string mailadress)
        {
            // Format check
            bool bResult = true;
            string strRegex = null;
            strRegex = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";   

            if (System.Text.RegularExpressions.Regex.Match(mailadress, strRegex).Success)
            {
                bResult = true;
            }
            else
            {
                bResult = false;
            }
            return bResult;
        }
        #endregion
    }
}
