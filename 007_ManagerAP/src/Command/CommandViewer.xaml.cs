/*
 * A WPF control that shows a command table and a client table and keeps them current by queuing
 * background check tasks. A timer tick asks DownloadCommand for a refresh. DownloadCommand queues
 * a CheckCommandTask on TaskAgent with the selected command id and both tables' current
 * collections. When the task finishes, AfterCheck refreshes both tables and stamps the download
 * time that the next tick compares against. The cancel and delete buttons mark the selected
 * commands, send the change to the server, and download again on success. A license check switches
 * the whole view between usable and locked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;

using valderen.Dravonix;
using valderen.Dravonix.Task;
using valderen.Dravonix.Remote;
using ManagerAP.Task;

namespace ManagerAP.Command
{
    /// <summary>
    /// CommandViewer.xaml 的互動邏輯
    /// </summary>
    public partial class CommandViewer : UserControl
    {
		/// <summary>
		/// Starts at DateTime.MinValue, so the first tick on a visible control always downloads. It
		/// is set only in AfterCheck, so until a result arrives every tick queues another download.
		/// </summary>
		private DateTime m_lastDownload;
		private DispatcherTimer m_CheckTimer = new DispatcherTimer();  // Call query timer
		/// <summary>
		/// Holds the selected command id that each CheckCommandTask carries. It starts at -2 and
		/// Release sets it back to -2.
		/// </summary>
		private int m_activeCommandID = -2;

        public CommandViewer()
        {
            InitializeComponent();

			m_CheckTimer.Tick += new EventHandler(check_tick);
			// The interval is in seconds. The tick only checks, and ReportInterval sets how often
			// downloads happen. With QueryInterval 5 and ReportInterval 30, ticks come every 5 s,
			// and a download follows about 30 s after the last completed one.
			m_CheckTimer.Interval = new TimeSpan(0, 0, Config.Instance.Data.QueryInterval);	// Update default period
			m_CheckTimer.Start();

			//step 1: 指定回傳呼叫時的方法，is step 2 hooker.                        
			this.AllCommandTable.OnSelectionChangeEvent = new CommandTable.UpdateSelection(UpdateCommandSelected);

             LanguagePack.LangManager.Instance.AddLanguageEvent(new LanguagePack.LangManager.ChangeLanguageHandler(OnChangeLanguage));

        }

        /// <summary>
        /// 1.抓棍定事件
        /// 2.抓參数值
        /// </summary>
        /// <param name="ChangeEvent"></param>
        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            //step 2: 回呼時所做的轉換, is step 1 to delegate.  //不管是否訂閱了 OClient.Instance.OnChangeLanguage .
            //鎖定特定UI指件換語系
            tbBtnCommand.Text = ChangeEvent.Link.LS("IDS_SETTING_REMOTECONFIG");
            tbBtnDelete.Text = ChangeEvent.Link.LS("IDS_BUTTON_DELETE");
            tbBtnCancel.Text = ChangeEvent.Link.LS("IDS_BUTTON_CANCEL");
            NeedLicenseTitle.Text = ChangeEvent.Link.LS("IDS_MSG_LICENSE_EXPIRED");
        }

		/// <summary>
		/// A CommandID of 0 keeps the current m_activeCommandID, and any other value replaces it.
		/// The id is stored before the visibility check, so it is remembered even while the control
		/// is hidden.
		/// </summary>
		public void DownloadCommand(int CommandID = 0)
        {
            if (CommandID != 0)
            {
                m_activeCommandID = CommandID;
            }

			// Any state other than Visible returns here, including Collapsed. check_tick returns
			// only for Hidden, so a collapsed control still reaches this call and stops here.
			if (Visibility != System.Windows.Visibility.Visible)
			{
				return;
			}

            CheckCommandTask Task = new CheckCommandTask();
            Task.TaskNotify = AfterCheck;
            Task.SelectedCommandID = m_activeCommandID;

            // The task gets the tables' current collections so it can work with what is shown now.
            Task.vOldCommands = AllCommandTable.MapCollection;
			Task.vOldClientCommands = AllClientTable.MapCollection;
			TaskAgent.Instance.Add(Task);
            return ;
        }

        void check_tick(object sender, EventArgs e)
        {
			if(Visibility == System.Windows.Visibility.Hidden)
			{
				return;
			}
			if ((DateTime.UtcNow - m_lastDownload).TotalSeconds >= Config.Instance.Data.ReportInterval)
			{
				DownloadCommand();
			}
        }

        /// <summary>
        /// Runs as the task's TaskNotify callback. A task of any other type is ignored, and the
        /// download time is stamped only after both tables refresh.
        /// </summary>
        void AfterCheck(OTask task)
        {
            CheckCommandTask Task = task as CheckCommandTask;
            if (Task == null) return;

            AllCommandTable.Refresh(Task);
			AllClientTable.Refresh(Task);
			m_lastDownload = DateTime.UtcNow;
        }

		/// <summary>
		/// Clears both tables and forgets the selected command id.
		/// </summary>
		public void Release()
		{
			AllClientTable.Release();
			AllCommandTable.Release();
			m_activeCommandID = -2;
		}

        private void BtnShowCommand_Click(object sender, RoutedEventArgs e)
        {
			View.PopupCreator.Instance.CreatePopup(View.PopupViewType.Alarm, null);
			View.PopupCreator.Instance.ValidateAccount();
		}

		/// <summary>
		/// Used as the command table's selection callback, so the cancel and delete buttons are
		/// always enabled or disabled together.
		/// </summary>
		public void UpdateCommandSelected(bool bSelected)
        {
            if (bSelected)
            {
                this.BtnCancel.IsEnabled = true;
                this.BtnDelete.IsEnabled = true;
            }
            else
            {
                this.BtnCancel.IsEnabled = false;
                this.BtnDelete.IsEnabled = false;
            }
        }

        /// <summary>
        /// Answering No leaves everything unchanged, and Yes marks the selected commands
        /// WaitCancel.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(LanguagePack.LangManager.Instance.LS("IDS_MSG_ASK_CANCEL_COMMAND"), "DRAVONIX", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                return;

            UpdateCommandStatus(AllCommandTable.GetSelectedCommand(), CommandTaskStatus.WaitCancel);
        }

        /// <summary>
        /// Answering No leaves everything unchanged, and Yes marks the selected commands
        /// WaitDelete.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(LanguagePack.LangManager.Instance.LS("IDS_MSG_ASK_DELETE_COMMAND"), "DRAVONIX", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                return;

            UpdateCommandStatus(AllCommandTable.GetSelectedCommand(), CommandTaskStatus.WaitDelete);
        }

        void UpdateCommandStatus(List<CommandTask> vList, CommandTaskStatus newStatus)
        {
            // The selection is cleared before the login check, so it is cleared even when the
            // change stops here.
            AllCommandTable.ClearSelectedCommand();

            if (View.PopupCreator.Instance.CheckAccountLogin() == false)
                return;

            try
            {
                // The local tasks take the new status before the server call. If the call fails,
                // they keep it until the next download replaces the table data.
                foreach (CommandTask vTask in vList)
                {
                    vTask.Status = newStatus;
                }

                AccountSession Account = View.PopupCreator.Instance.GetAccountSession();
                SystemCmdStatus result = SystemCmdStatus.Default;
                result = valderen.Dravonix.Task.OClient.Instance.Info.ChangeCommandStatus(Account, vList, newStatus);
                if (result == SystemCmdStatus.Success)
                {
                    // With no argument, the download keeps the current selected id.
                    DownloadCommand();
                    ManagerWnd.Instance.GetWindow().ShowMessage(false, View.PopupCreator.Instance.GetAccountStatusMsg(SystemCmdStatus.Success));
                    RuntimeLog.Instance.Log(LogStatus.Default, "Change command status successed");
                }
                else if (result == SystemCmdStatus.SessionNull)
                {
                    // SessionNull opens the login prompt instead of showing an error message. The
                    // change is not retried.
                    View.PopupCreator.Instance.ShowAccountLogin();
                }
                else
                {
                    string Msg = View.PopupCreator.Instance.GetAccountStatusMsg(result);
                    ManagerWnd.Instance.GetWindow().ShowMessage(true, Msg);
                    RuntimeLog.Instance.Log(LogStatus.Critical, "Change command status error, msg: " + Msg);
                }
            }
            catch (Exception vex)
            {
                // Any exception is logged and then passed to OClient.
                RuntimeLog.Instance.Exception("Update command status error,", vex);
                valderen.Dravonix.Task.OClient.Instance.TakeExecption(vex);
            }
        }

        /// <summary>
        /// A valid license hides the license notice and enables the toolbar and main grid.
        /// Otherwise the notice shows and both are disabled.
        /// </summary>
        public void ProtectFeature(valderen.Dravonix.License.LicenseInfo Info)
        {
            if (Info.CheckValid())
            {
                LicenseCheckGrid.Visibility = Visibility.Collapsed;
                CommandToolbar.IsEnabled = true;
                CommandMainGrid.IsEnabled = true;
            }
            else
            {
                LicenseCheckGrid.Visibility = Visibility.Visible;
                CommandToolbar.IsEnabled = false;
                CommandMainGrid.IsEnabled = false;
            }
        }

        /// <summary>
        /// Answered entirely by the command table.
        /// </summary>
        public bool CheckAllCommandDone()
        {
            return AllCommandTable.CheckAllCommandDone();
        }
    }
}
