/*
 * Shows the logged-in account's history in a grid. SetupAccount stores the system client and loads
 * the history at once, and the refresh button reloads it the same way. ShowAllHistory queries the
 * server with the session held by PopupCreator. On success it fills each entry's display time and
 * event label through TranslateEventName, then binds the list to HistoryDataGrid. A failed status
 * raises a banner alert and a warning log; an exception clears the stored client, so later
 * refreshes do nothing until SetupAccount is called again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ManagerAP
{
    /// <summary>
    /// Interaction logic for AccountHistoryWindow.xaml
    /// </summary>
    public partial class AccountHistoryWindow : Window
    {
        /// <summary>
        /// Client used for every history query. It is null until SetupAccount runs and is set back
        /// to null after an exception, which makes ShowAllHistory return without touching the grid.
        /// </summary>
        private valderen.Dravonix.IonyxSystem m_SystemClient;

        public AccountHistoryWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setup Account Window
        /// </summary>
        public void SetupAccount(valderen.Dravonix.IonyxSystem client)
        {
            // The field must be set before loading because ShowAllHistory reads the client only
            // from this field.
            m_SystemClient = client;

            // Passing null here leaves the grid unchanged, since ShowAllHistory returns at its
            // null guard.
            ShowAllHistory();
        }

        private void ShowAllHistory()
        {
            // Guards both the state before SetupAccount and the state after an earlier exception
            // cleared the client.
            if (m_SystemClient == null)
            {
                return;
            }

            try
            {
                // Starts as Default so a status that is never assigned still counts as a
                // failure below.
                valderen.Dravonix.SystemCmdStatus status = valderen.Dravonix.SystemCmdStatus.Default;

                // QueryAllHistory assigns this through its out parameter, so this empty list is
                // replaced by whatever list the call returns.
                List<valderen.Dravonix.AccountHistory> History = new List<valderen.Dravonix.AccountHistory>();

                // The query runs under the session kept by the shared PopupCreator instance, not
                // under one passed into this window.
                valderen.Dravonix.AccountSession LogInSession =  ManagerAP.View.PopupCreator.Instance.GetAccountSession();

                // Query account history from server
                status = m_SystemClient.QueryAllHistory(LogInSession, out History);


                // Times and event names are filled in only on Success; on any other status the
                // returned entries keep empty DisplayTime and EventName.
                if (status == valderen.Dravonix.SystemCmdStatus.Success)
                {
                    // Convert UTC time to local and add event name
                    foreach (var item in History)
                    {
                        // ToString uses the current culture's format. For example, a LogTime of
                        // 08:00 with UTC or unspecified kind shows as 16:00 on a UTC+8 machine; a
                        // value already marked Local is left unchanged.
                        item.DisplayTime = item.LogTime.ToLocalTime().ToString();
                        // An event without a matching case gets an empty label rather than an
                        // exception.
                        item.EventName = TranslateEventName(item.Command);
                    }
                }

                // Bind data to grid
                HistoryDataGrid.ItemsSource = History;
  

                // The grid is bound before this check, so on a failed status it shows the returned
                // list with blank time and event columns.
                if (status != valderen.Dravonix.SystemCmdStatus.Success)
                {
                    // Get status message
                    string msg = ManagerAP.View.PopupCreator.Instance.GetAccountStatusMsg(status);
                    // The banner shows the text PopupCreator maps from the status code, and the
                    // same text goes into the warning log.
                    StatusBanner.ShowAlertMessage(msg);
                    valderen.Dravonix.RuntimeLog.Instance.Log(valderen.Dravonix.LogStatus.Warning, "Show account history error, msg: " + msg);
                }
                else
                {
                    valderen.Dravonix.RuntimeLog.Instance.Log(valderen.Dravonix.LogStatus.Success, "Show account history");
                }

            }
            catch (Exception ex)
            {
                // An exception thrown before the binding leaves the grid showing the items from
                // the last successful load.
                valderen.Dravonix.RuntimeLog.Instance.Exception("Show all account error,", ex);

                // Once cleared, refresh clicks hit the null guard and do nothing until
                // SetupAccount supplies a client again.
                m_SystemClient = null;

            }
        }

        /// <summary>
        /// Maps an AccountEvent to the label shown in the grid. context starts empty and the switch
        /// has no default, so any value without a case returns an empty string.
        /// </summary>
        private string TranslateEventName(valderen.Dravonix.AccountEvent aEvent)
        {
            string context = string.Empty;

            switch (aEvent)
            {
                case valderen.Dravonix.AccountEvent.Login:
                    context = "Login";
                    break;
                case valderen.Dravonix.AccountEvent.OpenManagerAP:
                    context = "Open ManagerAP";
                    break;
                case valderen.Dravonix.AccountEvent.CreateNewAccount:
                    context = "Create new account";
                    break;
                case valderen.Dravonix.AccountEvent.DeleteAccount:
                    context = "Delete account";
                    break;
                case valderen.Dravonix.AccountEvent.ResetPassword:
                    context = "Reset password";
                    break;
                case valderen.Dravonix.AccountEvent.ChangePermission:
                    context = "Change permission";
                    break;
                case valderen.Dravonix.AccountEvent.Logout:
                    context = "Logout";
                    break;
                case valderen.Dravonix.AccountEvent.RemoteControl:
                    context = "Remote control";
                    break;
                case valderen.Dravonix.AccountEvent.CancelRemoteControl:
                    context = "Cancel remote control";
                    break;
                case valderen.Dravonix.AccountEvent.ApplyAlertSetting:
                    context = "Apply alert settings";
                    break;
                case valderen.Dravonix.AccountEvent.AccountNotExist:
                    context = "Account does not exist";
                    break;
                case valderen.Dravonix.AccountEvent.InvalidSession:
                    context = "Invalid session";
                    break;
                case valderen.Dravonix.AccountEvent.SessionNotMatch:
                    context = "Session not match";
                    break;
                case valderen.Dravonix.AccountEvent.AddNewGroup:
                    context = "Add new group";
                    break;
                case valderen.Dravonix.AccountEvent.ApplyGroup:
                    context = "Apply group";
                    break;
                case valderen.Dravonix.AccountEvent.DeleteGroup:
                    context = "Delete group";
                    break;
                case valderen.Dravonix.AccountEvent.ApplyAllComputer:
                    // Computer events are labelled as cart entries for the user, here and in
                    // DeleteComputer.
                    context = "Apply cart infomation";
                    break;
                case valderen.Dravonix.AccountEvent.DeleteComputer:
                    context = "Delete cart";
                    break;
                case valderen.Dravonix.AccountEvent.ApplyAllBattery:
                    context = "Apply battery infomation";
                    break;
                case valderen.Dravonix.AccountEvent.DeleteBattery:
                    context = "Delete battery";
                    break;
                case valderen.Dravonix.AccountEvent.AddRemoteRule:
                    context = "Add remote rule";
                    break;
                case valderen.Dravonix.AccountEvent.ApplyRemoteRule:
                    context = "Apply rules";
                    break;
                case valderen.Dravonix.AccountEvent.DeleteRemoteRule:
                    context = "Delete remote rule";
                    break;
                case valderen.Dravonix.AccountEvent.AddAlertMonitor:
                    context = "Add alert monitor";
                    break;
                case valderen.Dravonix.AccountEvent.ApplyAlertMonitor:
                    context = "Apply alert monitor";
                    break;
                case valderen.Dravonix.AccountEvent.DeleteAlertMonitor:
                    context = "Delete alert monitor";
                    break;
                // The session-expiry setting is shown to the user as the auto-logout option.
                case valderen.Dravonix.AccountEvent.ApplySessionExpired:
                    context = "Apply auto-logout";
                    break;
                case valderen.Dravonix.AccountEvent.ApplyServerConfig:
                    context = "Apply server config";
                    break;
                case valderen.Dravonix.AccountEvent.ClientUploadFile:
                    context = "Upload client";
                    break;
                case valderen.Dravonix.AccountEvent.DownloadDatabase:
                    context = "Download database";
                    break;
                case valderen.Dravonix.AccountEvent.IgnoreAlarmEvent:
                    context = "Ignore alarm event";
                    break;

                case valderen.Dravonix.AccountEvent.ApplyLicense:
                    context = "Apply license";
                    break;
                case valderen.Dravonix.AccountEvent.ResetLicense:
                    context = "Reset license";
                    break;

                case valderen.Dravonix.AccountEvent.UpdateActivation:
                    context = "Update activation";
                    break;

                case valderen.Dravonix.AccountEvent.AddSmtpSetting:
                    context = "Add new smtp mail setting";
                    break;
                case valderen.Dravonix.AccountEvent.UpdateSmtpSetting:
                    context = "Update smtp mail setting";
                    break;
            }

            return context;

        }

        /// <summary>
        /// Reruns the same query and rebinding as the initial load, so it reflects any new server
        /// entries and repeats any error banner.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            ShowAllHistory();
        }
    }
}
