/*
 * Lets an operator send commands or alert settings to managed computers, picked one by one or by
 * group, location or region, and optionally ship an update package first. When the user presses
 * Apply, the checked targets and the command pack are read from the controls. If a package is
 * chosen, it is uploaded as a background task, and AfterUploadClient submits the commands once the
 * upload reports back. Otherwise AfterUploadClient is called at once with no task. The fields
 * m_updateConfig, m_csTempFile and m_uploadFileInfo hold the prepared package between file
 * selection, upload and reset. A timer-driven loop test feeds packages through the same upload
 * path one after another.
 */
namespace ManagerAP.View
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Threading;
    using System.Windows.Controls;
    using Microsoft.Win32;
    using LanguagePack;
    using valderen.Dravonix;
    using valderen.Dravonix.Task;
    using valderen.Dravonix.Remote;
    using ManagerAP.Command;
    using ManagerAP.Model;
    using ShareUILibrary;
    using ShareUILibrary.Model;

    /// <summary>
    /// ClientConfigView.xaml 的互動邏輯
    /// </summary>
    public partial class ClientConfigView : UserControl
    {
        /// <summary>
        /// Relation rows of the current m_type plus the ID -1 row, bound to MyGroupPanel;
        /// RefreshRelation rebuilds it from m_vAllRelations, and CollectTarget, CollectTargetName
        /// and CheckSubmitButton read its Selected flags.
        /// </summary>
        private ObservableCollection<ConfigTargetItem> m_vRelationCollection = new ObservableCollection<ConfigTargetItem>();
        /// <summary>
        /// Every relation of every type, fetched by InitialSelection; RefreshRelation filters this
        /// list instead of querying again when the target type changes.
        /// </summary>
        private List<ComputerRelation> m_vAllRelations = new List<ComputerRelation>();
        /// <summary>
        /// One row per computer, sorted by name and bound to MyUnitPanel; used for targets only
        /// while rbShowSelectUnit is checked.
        /// </summary>
        private ObservableCollection<ConfigTargetItem> m_vComputerCollection = new ObservableCollection<ConfigTargetItem>();
        /// <summary>
        /// Path of the temporary copy of the chosen package, named after m_updateConfig.Param; the
        /// upload task reads this copy, and ResetUpdateFile deletes it and empties the path.
        /// </summary>
        private string m_csTempFile = string.Empty;
        /// <summary>
        /// Update command built by PrepareUploadFile from the package's settings entry;
        /// CheckClientControl adds it to the pack only while ckUpdateFile is checked and its
        /// Command is not ClientConfigType.Default.
        /// </summary>
        private CommandItem m_updateConfig = new CommandItem();
        /// <summary>
        /// Relation type shown in the group panel, kept in step with the group, location and region
        /// radio buttons by rbChangeTarget_Click.
        /// </summary>
        private ComputerRelationType m_type = ComputerRelationType.Group; //預設為群組
        /// <summary>
        /// Polls the loop test; BtnLoop_Click wires its Tick handler and starts it with a
        /// six-second interval.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_CheckTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Holds the file list for the loop test; CheckLoopTest_tick asks it for the next path to
        /// upload.
        /// </summary>
        private FirmwareLoopTest m_loopTester = new FirmwareLoopTest();
        /// <summary>
        /// Stays false until Grid_Loaded has run, so slider ValueChanged events raised earlier
        /// return without touching the label text blocks.
        /// </summary>
        private bool m_bInitial;

        /// <summary>
        /// Upload file
        /// </summary>
        FileInfo m_uploadFileInfo = null;
        
        /// <summary>
        /// Constructor of Setting View
        /// </summary>
        public ClientConfigView()
        {
            // Must run first: every following line touches elements that are created from the XAML
            // here.
            InitializeComponent();

            // Starts in remote control mode with the event alert settings hidden, matching what
            // rbChangeMode_Click shows for that mode.
            ClientControlGrid.Visibility = System.Windows.Visibility.Visible;
            EventConfigGrid.Visibility = System.Windows.Visibility.Hidden;

            // The relation panel is shown first, which fits m_type starting as Group.
            SelectUnitGrid.Visibility = System.Windows.Visibility.Hidden;
            SelectGroupGrid.Visibility = System.Windows.Visibility.Visible;
            

            // Registers for language changes; OnChangeLanguage sets every caption and rebuilds the
            // schedule choices, so texts come from that handler, not from here.
            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);

            // Advanced mode swaps the frequency combo box for a free hours text box.
            // AfterUploadClient checks RepeatHourBox.Visibility to decide which of the two to
            // read, so the two must stay mutually visible.
            if (Config.Instance.Data.ShowAdvanceMode)
            {
                AdvanceControlGrid.Visibility = System.Windows.Visibility.Visible;
                RepeatHourBox.Visibility = System.Windows.Visibility.Visible;
                cbCmdFrequency.Visibility = System.Windows.Visibility.Collapsed;
                BtnLoop.Visibility = System.Windows.Visibility.Visible;
            }

            DateTime datetime = DateTime.Now;
            // Rounds the start time down to the whole hour, for example 14:37:12 becomes 14:00:00
            // on the same date.
            MyDatePicker.Value = new DateTime(datetime.Year, datetime.Month, datetime.Day, datetime.Hour, 0, 0);

            //Default connect port
            txMainServerPort.Text = 5647.ToString();
        }

        //語系轉換
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            // Each caption is read again through ChangeEvent.Link on every language change, so
            // labels set elsewhere would be overwritten here.
            BtnSubmit.Content = ChangeEvent.Link.LS("IDS_BUTTON_APPLY");
            BtnCancel.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");

            rbShowClientControl.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_CONTROL");
            rbShowEventConfig.Content = ChangeEvent.Link.LS("IDS_DLG_EVENT_CONFIG");
            rbShowSelectUnit.Content = ChangeEvent.Link.LS("IDS_BUTTON_MONITOR_COMPUTER");
            rbShowSelectGroup.Content = ChangeEvent.Link.LS("IDS_BUTTON_GROUP");
            rbShowSelectLocation.Content = ChangeEvent.Link.LS("IDS_BUTTON_LOCATION");
            rbShowSelectRegion.Content = ChangeEvent.Link.LS("IDS_BUTTON_REGION");

            ckLowPowerPlaySound.Content = ChangeEvent.Link.LS("IDS_DLG_REMIND_LOW_POWER");
            tbHibernateDesc.Text = ChangeEvent.Link.LS("IDS_ACTION_HIBERNATE") + " " + ChangeEvent.Link.LS("IDS_MSG_HIBERNATE_TIP");

            ckBrightness.Content = ChangeEvent.Link.LS("IDS_ACTION_BRIGHTNESS");
            ckReadLight.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_READLIGHT");
            ckSpeaker.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_SPEAKER");
            ckTouch.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_TOUCH");

            ckBacklight.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_BACKLIGHT");
            // Both Wi-Fi boxes share one localized label and are told apart only by the appended
            // number.
            ckWifi1.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_WIFI") + " 1";
            ckWifi2.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_WIFI") + " 2";
            ckLan.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_LAN");

            ckConnectServer.Content = ChangeEvent.Link.LS("IDS_DLG_SERVER_ADDRESS");
            tbMainServerIPTitle.Text = ChangeEvent.Link.LS("IDS_DLG_SERVER_URL");
            tbMainServerPortTitle.Text = ChangeEvent.Link.LS("IDS_DLG_SERVER_PORT");

            ckMessage.Content = ChangeEvent.Link.LS("IDS_TABLE_MESSAGE");

            ckBatteryConfig.Content = ChangeEvent.Link.LS("IDS_BUTTON_MONITOR_BATTERY");
            tbAttenuationTitle.Text = ChangeEvent.Link.LS("IDS_ALARM_TYPE_ATTENUATION");
            tbCycleTitle.Text = ChangeEvent.Link.LS("IDS_ALARM_TYPE_CYCLE");

            ckDiskConfig.Content = ChangeEvent.Link.LS("IDS_TABLE_DISK");
            tbDiskCapacityTitle.Text = ChangeEvent.Link.LS("IDS_TABLE_DISK_CAPACITY");
            tbDiskLifespanTitle.Text = ChangeEvent.Link.LS("IDS_TABLE_DISK_LIFESPAN");

            ckLost.Content = ChangeEvent.Link.LS("IDS_ALARM_TYPE_LOSTCONNECT");

            ckRemoteControl.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_CONTROL");
            ckRemoteUpdate.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_UPDATE");

            ckExecShell.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_COMMANDLINE");
            tbProgram.Text = ChangeEvent.Link.LS("IDS_DLG_REMOTE_PROGRAM");
            tbShellParam.Text = ChangeEvent.Link.LS("IDS_DLG_REMOTE_ARGS");
            ckUpdateFile.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_UPDATE");
            BtnSelectFile.Content = ChangeEvent.Link.LS("IDS_BUTTON_UPLOAD");

            ckRecovery.Content = ChangeEvent.Link.LS("IDS_DLG_RECOVERY");
            rbCoverBackup.Content = ChangeEvent.Link.LS("IDS_DLG_COVER_BACKUP");
            rbCoverLatest.Content = ChangeEvent.Link.LS("IDS_DLG_COVER_LATEST");
            rbCoverOriginal.Content = ChangeEvent.Link.LS("IDS_DLG_COVER_ORIGINAL");

            // The two confirm boxes, one for update version checking and one for recovery, use the
            // same localized caption.
            ckCompareVersion.Content = ChangeEvent.Link.LS("IDS_CMD_NEED_CONFIRM");
            ckAskRecovery.Content = ChangeEvent.Link.LS("IDS_CMD_NEED_CONFIRM");

            //setup start perform time
            SetupSchedule(ChangeEvent);
        }

        /// <summary>
        /// Public entry point for reloading both target lists and then enabling or disabling Apply
        /// to match the new selection.
        /// </summary>
        public void RefreshSelection()
        {
            InitialSelection();
            CheckSubmitButton();
        }

        #region UI事件出發
        /// <summary>
        /// Switches between remote control and event configuration. The schedule grid is shown only
        /// in control mode, and CollectCommand later chooses its builder from the same radio
        /// buttons.
        /// </summary>
        private void rbChangeMode_Click(object sender, RoutedEventArgs e)
        {
            // Comparing with true is needed because IsChecked is a nullable bool.
            if (rbShowClientControl.IsChecked == true)
            {
                ClientControlGrid.Visibility = System.Windows.Visibility.Visible;
                ScheduleGrid.Visibility = System.Windows.Visibility.Visible;
                EventConfigGrid.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (rbShowEventConfig.IsChecked == true)
            {
                ClientControlGrid.Visibility = System.Windows.Visibility.Hidden;
                ScheduleGrid.Visibility = System.Windows.Visibility.Hidden;
                EventConfigGrid.Visibility = System.Windows.Visibility.Visible;
            }

            CheckSubmitButton();
        }

        /// <summary>
        /// Shows the computer list for single-unit targets; otherwise records the chosen relation
        /// type and rebuilds the relation list for it.
        /// </summary>
        private void rbChangeTarget_Click(object sender, RoutedEventArgs e)
        {
            if (rbShowSelectUnit.IsChecked == true)
            {
                SelectUnitGrid.Visibility = System.Windows.Visibility.Visible;
                SelectGroupGrid.Visibility = System.Windows.Visibility.Hidden;                
            }
            else
            {
                // If none of the three relation buttons is checked, m_type keeps its previous
                // value.
                if (rbShowSelectGroup.IsChecked == true)
                    m_type = ComputerRelationType.Group;
                else if (rbShowSelectLocation.IsChecked == true)
                    m_type = ComputerRelationType.Location;
                else if (rbShowSelectRegion.IsChecked == true)
                    m_type = ComputerRelationType.Region;

                // Creates fresh row objects, so any selection made earlier in the relation list is
                // lost on every switch.
                RefreshRelation();

                SelectUnitGrid.Visibility = System.Windows.Visibility.Hidden;
                SelectGroupGrid.Visibility = System.Windows.Visibility.Visible;
            }

            CheckSubmitButton();
        }

        /// <summary>
        /// Filters m_vAllRelations by m_type into new rows marked IsGroup. The row with RelationID
        /// -1 passes whatever the type, which CheckGroup_Click treats as the all entry.
        /// </summary>
        private void RefreshRelation()
        {
            m_vRelationCollection.Clear();

            foreach (ComputerRelation relation in m_vAllRelations)
            {
                // Example: with m_type Location, rows of type Group are skipped, rows of type
                // Location are kept, and the -1 row is always kept.
                if (relation.Type == m_type || relation.RelationID == -1)
                {
                    ConfigTargetItem item = new ConfigTargetItem();
                    item.Name = relation.Name;
                    item.ID = relation.RelationID;
                    item.IsGroup = true;
                    m_vRelationCollection.Add(item);
                }
            }

            // The same collection object is bound again; the clear and refill above already update
            // it in place.
            MyGroupPanel.ItemsSource = m_vRelationCollection;
        }

        /// <summary>
        /// Reloads relations and computers from the client connection; does nothing when the
        /// connection check fails, which leaves both lists as they were.
        /// </summary>
        private void InitialSelection()
        {
            try
            {
                if (!OClient.Instance.CheckValid())
                {
                    return;
                }

                m_vAllRelations.Clear();
                // The list is replaced by the new result, so the Clear above affects only the old
                // list object.
                m_vAllRelations = RelationTracker.Instance.Relation.GetRelation(ComputerRelationType.All, false);
                RefreshRelation();

                m_vComputerCollection.Clear();

                List<ComputerInfo> computerList = OClient.Instance.Info.QueryAllComputerInfo();
                // Orders computers by name with the string comparison of CompareTo, so the list
                // shows alphabetically.
                computerList.Sort(
                    delegate(ComputerInfo x, ComputerInfo y)
                    {
                        return x.Name.CompareTo(y.Name);
                    }
                );

                foreach (ComputerInfo info in computerList)
                {
                    ConfigTargetItem item = new ConfigTargetItem();
                    item.Name = info.Name;
                    item.ID = info.ComputerID;

                    // Computers that fail IsShowActivated are still listed, but their box cannot
                    // be checked, so they can never become targets.
                    if (!info.IsShowActivated())
                    {
                        item.EnableCheck = false;
                    }
                    
                    m_vComputerCollection.Add(item);
                }
                
                MyUnitPanel.ItemsSource = m_vComputerCollection;

            }
            catch (Exception e)
            {
                // Any failure in the queries is logged and handed to the client's exception
                // handler instead of escaping the Loaded event.
                RuntimeLog.Instance.Exception("Show all alert error,", e);
                OClient.Instance.TakeExecption(e);
            }
        }

        //提交設定
        private void onBtnSubmitCommandClick(object sender, RoutedEventArgs e)
        {
            //Check account session
            if (!PopupCreator.Instance.CheckAccountLogin())
            {
                return;
            }

            // Collect target
            List<int> targetList = CollectTarget();
            // Targets and commands are checked here only to stop early. AfterUploadClient collects
            // both again from the controls, because with an upload it runs later, when the task
            // reports back.
            if (targetList.Count == 0)
            {
                return;
            }

            // Collect command
            ClientPack pack = CollectCommand();
            // An empty pack also comes from CheckClientControl clearing it when the server address
            // or port is missing.
            if (pack.Content.Count == 0)
            {
                return;
            }

            //Check upload file
            if (!String.IsNullOrEmpty(tbSelectFilePath.Text) && m_uploadFileInfo != null && m_uploadFileInfo.Exists)
            {
                // The upload path is used only when a path is shown, a FileInfo is held, the file
                // still exists and ckUpdateFile is checked; in any other case control falls
                // through to the direct submit below.
                if (ckUpdateFile.IsChecked == true)
                {
                    // Firmware packages (BIOS, EC, UPower) need an extra yes/no; answering No
                    // discards the prepared package and its temp copy and aborts the submit.
                    if (m_updateConfig.Command == ClientConfigType.DownloadBIOS || m_updateConfig.Command == ClientConfigType.DownloadEC
                        || m_updateConfig.Command == ClientConfigType.DownloadUPower)
                    {
                        if (MessageBox.Show(LangManager.Instance.LS("IDS_MSG_ASK_UPDATE_BIOS"), "DRAVONIX", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                        {
                            ResetUpdateFile();
                            return;
                        }
                    }

                    // Uploads the temp copy, not the file the user picked. TaskNotify calls
                    // AfterUploadClient with this task, and TaskProgress feeds the progress bar.
                    UploadClientTask task = new UploadClientTask();
                    task.UploadPath = m_csTempFile;
                    task.TaskProgress += UploadTaskProgress; 
                    task.TaskNotify += AfterUploadClient;
                    TaskAgent.Instance.Add(task);

                    // The progress bar takes the place of the path text until ResetUpdateFile
                    // swaps them back.
                    UploadFileProgress.Value = 0;
                    tbSelectFilePath.Text = String.Empty;
                    UploadFileProgress.Visibility = System.Windows.Visibility.Visible;
                    tbSelectFilePath.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }
            }

            // No upload is needed, so the commands are submitted at once; the null task means no
            // update file is flagged.
            AfterUploadClient(null);
        }
        #endregion

        /// <summary>
        /// Returns every upload field and control to the no-package state and deletes the temp copy
        /// if it exists on disk.
        /// </summary>
        private void ResetUpdateFile()
        {
            m_uploadFileInfo = null;
            m_updateConfig = new CommandItem();
            UploadFileProgress.Value = 0;
            tbSelectFilePath.Text = String.Empty;
            UploadFileProgress.Visibility = System.Windows.Visibility.Hidden;
            tbSelectFilePath.Visibility = System.Windows.Visibility.Visible;

            // Deletes the temp file only if the path is set and the file is present, and clears
            // the path only when it deletes.
            if (!String.IsNullOrEmpty(m_csTempFile) && File.Exists(m_csTempFile))
            {
                File.Delete(m_csTempFile);
                m_csTempFile = string.Empty;
            }
        }

        /// <summary>
        /// Builds and sends the CommandTask. It is called directly with null, or by an
        /// UploadClientTask when its upload ends, so it reads targets, commands and schedule from
        /// the controls as they are at that moment.
        /// </summary>
        private void AfterUploadClient(OTask responseTask)
        {
            // Collect target
            List<int> targetList = CollectTarget();
            if (targetList.Count == 0)
            {
                return;
            }

            // Collect command
            ClientPack pack = CollectCommand();
            if (pack.Content.Count == 0)
            {
                return;
            }

            try
            {
                //Collect commands
                CommandTask task = new CommandTask();
                // Copies Message, Command, Param, Value and Action of each pack item into a new
                // CommandItem for the task.
                foreach (CommandItem tmp in pack.Content)
                {
                    CommandItem item = new CommandItem();
                    item.Message = tmp.Message;
                    item.Command = tmp.Command;
                    item.Param = tmp.Param;
                    item.Value = tmp.Value;
                    item.Action = tmp.Action;
                    task.Pack.Add(item);
                }

                //Update file
                if (ckUpdateFile.IsChecked == true && CollectUtil.IsUpdateCommand(m_updateConfig.Command))
                {
                    UploadClientTask uploadTask = responseTask as UploadClientTask;
                    if (uploadTask != null)
                    {
                        if (uploadTask.FinishUpload)
                        {
                            task.IsUpdateFile = true;
                            ResetUpdateFile();
                        }
                        else //upload file error
                        {
                            // A failed upload stops the submit, and the package state is kept, so
                            // the user can press Apply again.
                            return;
                        }
                    }
                }

                if (!OClient.Instance.CheckValid())
                {
                    return;
                }

                //Setup schedule
                if (chkUseSchedule.IsChecked == true)
                {
                    // Stays 0 unless a value below replaces it.
                    double repeatedHours = 0;
                    //advance mode
                    if (RepeatHourBox.Visibility == System.Windows.Visibility.Visible)
                    {
                        double tmpHours = 0;
                        // Text that does not parse leaves 0. Parsed hours are ignored for
                        // update-file tasks, so these never repeat; for example "12.5" gives 12.5
                        // only when no file is sent.
                        if (Double.TryParse(RepeatHourBox.Text, out tmpHours))
                        {
                            if (task.IsUpdateFile)
                            {
                                repeatedHours = 0;
                            }
                            else
                            {
                                repeatedHours = tmpHours;
                            }
                        }
                    }
                    else //simple mode
                    {
                        // The combo's SelectedValue is the TimeConfig hour count set in
                        // SetupSchedule: 0, 24, 168 or 720.
                        repeatedHours = (int)cbCmdFrequency.SelectedValue;
                    }

                    task.IsSchedule = true;
                    // The picker is seeded in the constructor, so it normally holds a date; an
                    // empty one would throw here and land in the catch below.
                    task.ScheduleDate = MyDatePicker.Value.Value;
                    task.RepeatedHours = repeatedHours;

                }

                // The account name and session come from the popup helper; the submit calls below
                // use the session.
                task.AccountName = PopupCreator.Instance.GetAccountName();
                AccountSession session = PopupCreator.Instance.GetAccountSession();
                SystemCmdStatus status = SystemCmdStatus.Success;

                if (rbShowSelectUnit.IsChecked == true)
                {
                    // Unit targets use a fixed Target string and the computer submit call.
                    // Relation targets get a comma list of IDs from CollectTargetName and the
                    // group submit call.
                    task.Target = "valderenCommandTargetComputer";
                    status = OClient.Instance.Info.SubmitClientCommand(session, task, targetList);
                }
                else
                {
                    CollectTargetName(task);
                    //Submit command
                    status = OClient.Instance.Info.SubmitGroupCommand(session, task, targetList);
                }

                // Each outcome is shown on the banner and logged; only success refreshes the
                // command viewer.
                switch (status)
                {
                    case SystemCmdStatus.Success:
                        {
                            StatusBanner.ShowSuccessMessage(PopupCreator.Instance.GetAccountStatusMsg(SystemCmdStatus.Success));
                            RuntimeLog.Instance.Log(LogStatus.Success, "Submit client config success.");

                            // The command viewer may be absent, so the refresh call is skipped
                            // when it is null.
                            CommandViewer viewer = ManagerWnd.Instance.GetWindow().CommandUI;
                            if (viewer != null)
                            {
                                viewer.DownloadCommand(-2);
                            }
                        }
                        break;
                    case SystemCmdStatus.SessionTimeout:
                        {
                            // A timeout is shown through the success banner style with its own
                            // message, followed by the login prompt.
                            StatusBanner.ShowSuccessMessage(PopupCreator.Instance.GetAccountStatusMsg(SystemCmdStatus.SessionTimeout));
                            RuntimeLog.Instance.Log(LogStatus.Default, "Submit client config timeout.");
                            PopupCreator.Instance.ShowAccountLogin();
                        }
                        break;
                    default:
                        {
                            // Any other status is turned into an account message and shown as an
                            // alert.
                            string message = PopupCreator.Instance.GetAccountStatusMsg(status);
                            StatusBanner.ShowAlertMessage(message);
                            RuntimeLog.Instance.Log(LogStatus.Default, "Submit client config error occurred: " + message);
                        }
                        break;
                }
            }
            catch (Exception exp)
            {
                // Exceptions from building or submitting are logged and passed to the client's
                // handler.
                RuntimeLog.Instance.Exception("Submit client config error occurred: ", exp);
                OClient.Instance.TakeExecption(exp);
            }            
        }

        #region 顯示進度並且處理使用者進度取消
        #region 更新工作顯示進度
        /// <summary>
        /// Copies the upload task's ProgressValue onto the progress bar; other task types are
        /// ignored.
        /// </summary>
        private void UploadTaskProgress(OTask task)
        {
            UploadClientTask selTask = task as UploadClientTask;
            if (selTask != null)
            {
                UploadFileProgress.Value = selTask.ProgressValue;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Returns the IDs of checked rows from whichever list the target radio selects; the list
        /// is empty when nothing is checked.
        /// </summary>
        private List<int> CollectTarget()
        {
            List<int> tmpList = new List<int>();

            if (rbShowSelectUnit.IsChecked == true)
            {
                foreach (ConfigTargetItem item in m_vComputerCollection)
                {
                    if (item.Selected)
                    {
                        tmpList.Add(item.ID);
                    }
                }
            }
            else
            {
                foreach (ConfigTargetItem item in m_vRelationCollection)
                {
                    if (item.Selected)
                    {
                        tmpList.Add(item.ID);
                    }
                }
            }

            return tmpList;
        }

        /// <summary>
        /// Joins the checked relation IDs with commas and no spaces; for example, checked rows 3, 7
        /// and -1 give "3,7,-1". It is used only for relation targets.
        /// </summary>
        private void CollectTargetName(CommandTask task)
        {
            int index = 0;
            StringBuilder sb = new StringBuilder();
            foreach (ConfigTargetItem item in m_vRelationCollection)
            {
                if (item.Selected)
                {
                    // The first ID goes in bare and later ones are prefixed with a comma, so there
                    // is no leading or trailing separator.
                    if (index == 0)
                    {
                        sb.Append(item.ID);
                    }
                    else
                    {
                        sb.AppendFormat(",{0}", item.ID);
                    }

                    index++;
                }
            }

            task.Target = sb.ToString();
            RuntimeLog.Instance.Log(LogStatus.Success, "Collect command target name: " + task.Target);
        }

        /// <summary>
        /// Returns an empty pack when neither mode radio is checked; callers stop on an empty
        /// Content.
        /// </summary>
        private ClientPack CollectCommand()
        {
            ClientPack pack = new ClientPack();

            if (rbShowClientControl.IsChecked == true)
            {
                CheckClientControl(pack);
            }
            else if (rbShowEventConfig.IsChecked == true)
            {
                CheckEventConfig(pack);
            }

            return pack;
        }

        /// <summary>
        /// Three exclusive branches: a prepared update package wins, then recovery, and only if
        /// neither applies are the individual settings and actions collected.
        /// </summary>
        private void CheckClientControl(ClientPack pack)
        {
            if (ckUpdateFile.IsChecked == true && m_updateConfig.Command != ClientConfigType.Default)
            {
                int value = 0;
                if (m_updateConfig.Command == ClientConfigType.DownloadBIOS || m_updateConfig.Command == ClientConfigType.DownloadEC
                    || m_updateConfig.Command == ClientConfigType.DownloadUPower)
                {
                    // For firmware updates the value is 0 when version confirmation is checked and
                    // UPDATE_BIOS_BYAGENT otherwise; other update types always send 0.
                    value = ckCompareVersion.IsChecked == true ? 0 : (int)ClientConfigValue.UPDATE_BIOS_BYAGENT;
                }

                pack.Content.Add(new CommandItem()
                {
                    Message = m_updateConfig.Message,
                    Command = m_updateConfig.Command,
                    Param = m_updateConfig.Param,
                    Value = value
                });
            }
            else if (ckRecovery.IsChecked == true)
            {
                // The chosen recovery radio is sent as the enum name through ToString in Param.
                RecoveryOption option = RecoveryOption.Default;
                if (rbCoverBackup.IsChecked == true)
                {
                    option = RecoveryOption.Backup;
                }
                else if (rbCoverLatest.IsChecked == true)
                {
                    option = RecoveryOption.LatestRecovery;
                }
                else if (rbCoverOriginal.IsChecked == true)
                {
                    option = RecoveryOption.OriginalRecovery;
                }

                // With recovery checked but no radio chosen, nothing is added, so the pack stays
                // empty and submission stops.
                if (option != RecoveryOption.Default)
                {
                    pack.Content.Add(new CommandItem()
                    {
                        Command = ClientConfigType.Recovery,
                        Param = option.ToString(),
                        Value = (ckAskRecovery.IsChecked == true) ? (int)ClientConfigValue.RESTORE_ASKAGENT : 0
                    });
                }
            }
            else
            {
                // Each checked box adds its own item, so several settings can go out in one pack,
                // in the order below.
                if (ckLowPowerPlaySound.IsChecked == true)
                {
                    // Slider values are cut to int, and the two power items carry different alert
                    // actions.
                    pack.Content.Add(new CommandItem()
                    {
                        Command = ClientConfigType.LowComputerPower,
                        Value = (int)LowPowerSlider.Value,
                        Action = AlertActionType.RemindCharge
                    });
                }

                if (ckHibernate.IsChecked == true)
                {
                    pack.Content.Add(new CommandItem()
                    {
                        Command = ClientConfigType.CriticalComputerPower,
                        Value = (int)HibernateSlider.Value,
                        Action = AlertActionType.Hibernate
                    });
                }

                if (ckBrightness.IsChecked == true)
                {
                    pack.Content.Add(new CommandItem()
                    {
                        Command = ClientConfigType.Brightness,
                        Value = (int)BrightnessSlider.Value
                    });
                }
                
                if (ckReadLight.IsChecked == true)
                {
                    // Each switch-style setting sends 1 when its switch is on and 0 when off.
                    pack.Content.Add(new CommandItem()
                    {
                        Command = ClientConfigType.ReadingLight,
                        Value = (SwitchReadLight.IsChecked == true) ? 1 : 0
                    });
                }

                if (ckSpeaker.IsChecked == true)
                {
                    pack.Content.Add(new CommandItem()
                    {
                        Command = ClientConfigType.Speaker,
                        Value = (SwitchSpeaker.IsChecked == true) ? 1 : 0
                    });
                }

                if (ckTouch.IsChecked == true)
                {
                    pack.Content.Add(new CommandItem()
                    {
                        Command = ClientConfigType.Touch,
                        Value = (SwitchTouch.IsChecked == true) ? 1 : 0
                    });
                }

                if (ckBacklight.IsChecked == true)
                {
                    pack.Content.Add(new CommandItem()
                    {
                        Command = ClientConfigType.BACKLIGHT_ENABLE,
                        Value = (SwitchBacklight.IsChecked == true) ? 1 : 0
                    });
                }

                if (ckWifi1.IsChecked == true)
                {
                    pack.Content.Add(new CommandItem()
                    {
                        Command = ClientConfigType.WIFI1_ENABLE,
                        Value = (SwitchWifi1.IsChecked == true) ? 1 : 0
                    });
                }

                if (ckWifi2.IsChecked == true)
                {
                    pack.Content.Add(new CommandItem()
                    {
                        Command = ClientConfigType.WIFI2_ENABLE,
                        Value = (SwitchWifi2.IsChecked == true) ? 1 : 0
                    });
                }

                if (ckLan.IsChecked == true)
                {
                    pack.Content.Add(new CommandItem()
                    {
                        Command = ClientConfigType.LAN_ENABLE,
                        Value = (SwitchLan.IsChecked == true) ? 1 : 0
                    });
                }

                if (ckMessage.IsChecked == true)
                {
                    // The message text travels in Message, and Param carries the sending account's
                    // name.
                    pack.Content.Add(new CommandItem()
                    {
                        Message = SendMessageBox.Text,
                        Command = ClientConfigType.SendMessage,
                        Param = PopupCreator.Instance.GetAccountName()
                    });
                }

                if (ckExecShell.IsChecked == true)
                {
                    // Program path in Message and its arguments in Param.
                    pack.Content.Add(new CommandItem()
                    {
                        Message = txShellProgram.Text,
                        Command = ClientConfigType.ExecuteShell,
                        Param = ShellCommandBox.Text
                    });
                }

                // A blank server address or port shows an alert and empties the whole pack, so the
                // other settings already added are not sent either.
                if (ckConnectServer.IsChecked == true)
                {
                    bool bEnable = true;
                    if (String.IsNullOrEmpty(txMainServerIP.Text))
                    {
                        StatusBanner.ShowAlertMessage(LangManager.Instance.LS("IDS_MSG_SERVER_URL_ERROR"));
                        bEnable = false;
                    }
                    else if (String.IsNullOrEmpty(txMainServerPort.Text))
                    {
                        StatusBanner.ShowAlertMessage(LangManager.Instance.LS("IDS_MSG_SERVER_PORT_ERROR"));
                        bEnable = false;
                    }

                    if (bEnable)
                    {
                        pack.Content.Add(new CommandItem()
                        {
                            Message = txMainServerIP.Text,
                            Command = ClientConfigType.ConnectNewServer,
                            Param = txMainServerPort.Text
                        });
                    }
                    else
                    {
                        pack.Content.Clear();
                        return;
                    }
                }
            }
        }
        
        /// <summary>
        /// Adds alert rules for each checked category, each with an action text and
        /// AlertActionType.SendToServer.
        /// </summary>
        private void CheckEventConfig(ClientPack pack)
        {
            if (ckBatteryConfig.IsChecked == true)
            {
                // The battery category adds six items sharing one message: two take their values
                // from sliders, and four use the fixed values shown.
                pack.Content.Add(new CommandItem
                {
                    Message = BatteryActionBox.Text,
                    Command = ClientConfigType.LowBatteryAttenuation,
                    Value = (int)AttenuationSlider.Value,
                    Action = AlertActionType.SendToServer                    
                });

                pack.Content.Add(new CommandItem
                {
                    Message = BatteryActionBox.Text,
                    Command = ClientConfigType.HighChargeCycle,
                    Value = (int)BatteryCycleSlider.Value,
                    Action = AlertActionType.SendToServer
                });

                pack.Content.Add(new CommandItem
                {
                    Message = BatteryActionBox.Text,
                    Command = ClientConfigType.BATTERY_SERIES,
                    Value = 500,
                    Action = AlertActionType.SendToServer
                });

                pack.Content.Add(new CommandItem
                {
                    Message = BatteryActionBox.Text,
                    Command = ClientConfigType.BATTERY_SPECIFIC_ENERGY,
                    Value = 50,
                    Action = AlertActionType.SendToServer
                });

                pack.Content.Add(new CommandItem
                {
                    Message = BatteryActionBox.Text,
                    Command = ClientConfigType.LowBatteryCapacity,
                    Value = 3000,
                    Action = AlertActionType.SendToServer
                });

                pack.Content.Add(new CommandItem
                {
                    Message = BatteryActionBox.Text,
                    Command = ClientConfigType.BATTERY_CYCLE_COUNT_CONDITION,
                    Value = 8,
                    Action = AlertActionType.SendToServer
                });
            }

            if (ckDiskConfig.IsChecked == true)
            {
                // Lifespan and capacity thresholds come from the two disk sliders, with one shared
                // message.
                pack.Content.Add(new CommandItem
                {
                    Message = DiskActionBox.Text,
                    Command = ClientConfigType.LowDiskLifespan,
                    Value = (int)DiskLifespanSlider.Value,
                    Action = AlertActionType.SendToServer
                });

                pack.Content.Add(new CommandItem
                {
                    Message = DiskActionBox.Text,
                    Command = ClientConfigType.LowDiskCapacity,
                    Value = (int)DiskCapacitySlider.Value,
                    Action = AlertActionType.SendToServer
                });
            }

            if (ckLost.IsChecked == true)
            {
                // The lost-connection threshold is the raw slider value; the label text for it
                // comes from TranslateUtil.
                pack.Content.Add(new CommandItem
                {
                    Message = LostBox.Text,
                    Command = ClientConfigType.LostConnection,
                    Value = (int)LostSlider.Value,
                    Action = AlertActionType.SendToServer
                });
            }

            if (ckRemoteControl.IsChecked == true)
            {
                // Remote control and remote update alerts carry only a message and no value.
                pack.Content.Add(new CommandItem
                {
                    Message = RemoteControlBox.Text,
                    Command = ClientConfigType.RemoteControl,
                    Action = AlertActionType.SendToServer
                });
            }

            if (ckRemoteUpdate.IsChecked == true)
            {
                pack.Content.Add(new CommandItem
                {
                    Message = RemoteUpdateBox.Text,
                    Command = ClientConfigType.RemoteUpdate,
                    Action = AlertActionType.SendToServer
                });
            }
        }

        /// <summary>
        /// Keeps each slider's label text in step with its value; events before Grid_Loaded has set
        /// m_bInitial are ignored.
        /// </summary>
        private void AlertSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_bInitial == false)
            {
                return;
            }

            Slider target = sender as Slider;
            if (target == null)
            {
                return;
            }

            if (target == LowPowerSlider)
            {
                tbLowPowerText.Text = LowPowerSlider.Value.ToString() + "%";
                // Either power slider moving re-checks that the hibernate level does not exceed
                // the low-power level.
                CheckHibernateLimit();
            }
            else if (target == HibernateSlider)
            {
                tbHibernateText.Text = HibernateSlider.Value.ToString() + "%";
                CheckHibernateLimit();
            }
            else if (target == BrightnessSlider)
            {
                tbBrightnessText.Text = BrightnessSlider.Value.ToString() + "%";
            }
            else if (target == AttenuationSlider)
            {
                tbAttenuation.Text = AttenuationSlider.Value.ToString() + "%";
            }
            else if (target == BatteryCycleSlider)
            {
                tbBatteryCycleText.Text = BatteryCycleSlider.Value.ToString();
            }
            else if (target == DiskCapacitySlider)
            {
                tbDiskCapacity.Text = DiskCapacitySlider.Value.ToString() + "GB";
            }
            else if (target == DiskLifespanSlider)
            {
                tbDiskLifespan.Text = DiskLifespanSlider.Value.ToString() + "%";
            }
            else if (target == LostSlider)
            {
                // The lost duration label is produced by TranslateUtil from the integer slider
                // value, not by adding a unit here.
                tbDuration.Text = TranslateUtil.TranslateLostText((int)LostSlider.Value);
            }
        }

        /// <summary>
        /// Clamps hibernate to the low-power level; for example, low 20 and hibernate 25 set
        /// hibernate to 20. The change raises ValueChanged again, which now finds no excess and
        /// stops.
        /// </summary>
        private void CheckHibernateLimit()
        {
            if (HibernateSlider.Value > LowPowerSlider.Value)
            {
                HibernateSlider.Value = LowPowerSlider.Value;
            }
        }

        //Setting Checkbox click event
        private void CheckControl_Click(object sender, RoutedEventArgs e)
        {
            // Only CheckBox senders are handled.
            CheckBox target = sender as CheckBox;
            if (target == null)
            {
                return;
            }

            // Each box enables its paired control. CheckSubmitButton judges client-control
            // features by those IsEnabled states, not by the boxes.
            if (target == ckLowPowerPlaySound)
            {
                LowPowerSlider.IsEnabled = (ckLowPowerPlaySound.IsChecked == true);
            }
            else if (target == ckHibernate)
            {
                HibernateSlider.IsEnabled = (ckHibernate.IsChecked == true);
            }
            else if (target == ckReadLight)
            {
                SwitchReadLight.IsEnabled = (ckReadLight.IsChecked == true);
            }
            else if (target == ckSpeaker)
            {
                SwitchSpeaker.IsEnabled = (ckSpeaker.IsChecked == true);
            }
            else if (target == ckTouch)
            {
                SwitchTouch.IsEnabled = (ckTouch.IsChecked == true);
            }
            else if (target == ckBacklight)
            {
                SwitchBacklight.IsEnabled = (ckBacklight.IsChecked == true);
            }
            else if (target == ckWifi1)
            {
                SwitchWifi1.IsEnabled = (ckWifi1.IsChecked == true);
            }
            else if (target == ckWifi2)
            {
                SwitchWifi2.IsEnabled = (ckWifi2.IsChecked == true);
            }
            else if (target == ckLan)
            {
                SwitchLan.IsEnabled = (ckLan.IsChecked == true);
            }
            else if (target == ckMessage)
            {
                SendMessageBox.IsEnabled = (ckMessage.IsChecked == true);
            }
            else if (target == ckUpdateFile)
            {
                // Update file and recovery exclude each other: checking one unchecks the other
                // box.
                if (ckUpdateFile.IsChecked == true)
                {
                    BtnSelectFile.IsEnabled = true;
                    ckCompareVersion.IsEnabled = true;
                    ckRecovery.IsChecked = false;
                }
                else
                {
                    BtnSelectFile.IsEnabled = false;
                    ckCompareVersion.IsEnabled = false;
                    // Unchecking drops the file reference and the shown path and hides the
                    // progress bar.
                    m_uploadFileInfo = null;
                    tbSelectFilePath.Text = string.Empty;
                    UploadFileProgress.Visibility = System.Windows.Visibility.Hidden;                    
                }
            }
            else if (target == ckExecShell)
            {
                ShellPanel.IsEnabled = (ckExecShell.IsChecked == true);
            }
            else if (target == ckConnectServer)
            {
                ConnectAddressPanel.IsEnabled = (ckConnectServer.IsChecked == true);
            }
            else if (target == ckBrightness)
            {
                BrightnessSlider.IsEnabled = (ckBrightness.IsChecked == true);
            }
            else if (target == chkUseSchedule)
            {
                // Schedule fields can be edited only while scheduling is checked.
                ScheduleDateGrid.IsEnabled = (chkUseSchedule.IsChecked == true);
            }
            else if (target == ckRecovery)
            {
                if (ckRecovery.IsChecked == true)
                {
                    RecoveryGrid.IsEnabled = true;
                    ckUpdateFile.IsChecked = false;
                }
                else
                {
                    RecoveryGrid.IsEnabled = false;
                }
            }

            CheckSubmitButton();
        }

        /// <summary>
        /// Shows or hides each event category's panel and puts the default localized action text
        /// into its message box if that box is empty.
        /// </summary>
        private void CheckConfig_Click(object sender, RoutedEventArgs e)
        {
            CheckBox target = sender as CheckBox;
            if (target == null)
            {
                return;
            }

            // The default action text is read once per click in the current language.
            string _default_action_ = LangManager.Instance.LS("IDS_MSG_ALARM_ACTION");

            if (target == ckBatteryConfig)
            {
                BatteryConfigPanel.Visibility = (ckBatteryConfig.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
                
                if (String.IsNullOrEmpty(BatteryActionBox.Text))
                    BatteryActionBox.Text = _default_action_;
            }
            else if (target == ckDiskConfig)
            {
                DiskConfigPanel.Visibility = (ckDiskConfig.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;

                if (String.IsNullOrEmpty(DiskActionBox.Text))
                    DiskActionBox.Text = _default_action_;
            }
            else if (target == ckLost)
            {
                LostPanel.Visibility = (ckLost.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;

                if (String.IsNullOrEmpty(LostBox.Text))
                    LostBox.Text = _default_action_;
            }
            else if (target == ckRemoteControl)
            {
                RemoteControlPanel.Visibility = (ckRemoteControl.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;

                if (String.IsNullOrEmpty(RemoteControlBox.Text))
                    RemoteControlBox.Text = _default_action_;
            }
            else if (target == ckRemoteUpdate)
            {
                RemoteUpdatePanel.Visibility = (ckRemoteUpdate.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;

                if (String.IsNullOrEmpty(RemoteUpdateBox.Text))
                    RemoteUpdateBox.Text = _default_action_;
            }

            CheckSubmitButton();
        }

        /// <summary>
        /// Target boxes in both lists only need the submit state re-evaluated.
        /// </summary>
        private void CheckSelection_Click(object sender, RoutedEventArgs e)
        {
            CheckSubmitButton();
        }

        /// <summary>
        /// The clicked box's Tag holds the row name, which is matched against the -1 row to find
        /// out whether the all entry was toggled.
        /// </summary>
        private void CheckGroup_Click(object sender, RoutedEventArgs e)
        {
            CheckBox target = sender as CheckBox;
            if (target != null)
            {
                string name = target.Tag as string;
                if (name != null)
                {
                    bool isAllGroup = false;
                    foreach (ConfigTargetItem item in m_vRelationCollection)
                    {
                        if (item.Name == name && item.IsGroup && item.ID == -1)
                        {
                            isAllGroup = (target.IsChecked == true) ? true : false;
                            break;
                        }
                    }

                    // Checking the all entry clears and locks every other relation row. Any other
                    // click, including unchecking it, unlocks all rows.
                    if (isAllGroup)
                    {
                        foreach (ConfigTargetItem item in m_vRelationCollection)
                        {
                            if (item.ID != -1)
                            {
                                item.Selected = false;
                                item.EnableCheck = false;
                            }
                        }
                    }
                    else
                    {
                        foreach (ConfigTargetItem item in m_vRelationCollection)
                        {
                            item.EnableCheck = true;
                        }
                    }
                }
            }

            CheckSubmitButton();
        }

        //Check submit button
        private void CheckSubmitButton()
        {
            // Apply is enabled only when at least one target row is selected and at least one
            // feature of the current mode is active.
            bool bTargetSelected = false;
            bool bFeatureSelected = false;
            //check selection
            if (rbShowSelectUnit.IsChecked == true)
            {
                foreach (ConfigTargetItem item in m_vComputerCollection)
                {
                    if (item.Selected)
                    {
                        bTargetSelected = true;
                        break;
                    }
                }
            }
            else
            {
                foreach (ConfigTargetItem item in m_vRelationCollection)
                {
                    if (item.Selected)
                    {
                        bTargetSelected = true;
                        break;
                    }
                }
            }
            
            if (!bTargetSelected)
            {
                BtnSubmit.IsEnabled = false;
                return;
            }
            
            //check feature
            if (rbShowClientControl.IsChecked == true)
            {
                // Client-control features count as chosen when their paired control is enabled, a
                // state CheckControl_Click keeps tied to each box.
                if (LowPowerSlider.IsEnabled || HibernateSlider.IsEnabled || SwitchReadLight.IsEnabled || SwitchSpeaker.IsEnabled ||
                    SwitchTouch.IsEnabled || SwitchBacklight.IsEnabled || SwitchWifi1.IsEnabled || SwitchWifi2.IsEnabled || SwitchLan.IsEnabled ||
                    BtnSelectFile.IsEnabled || SendMessageBox.IsEnabled || BrightnessSlider.IsEnabled || ConnectAddressPanel.IsEnabled ||
                    ShellPanel.IsEnabled || RecoveryGrid.IsEnabled)
                {
                    bFeatureSelected = true;
                }
            }
            else if (rbShowEventConfig.IsChecked == true)
            {
                // Event features are read straight from their category checkboxes.
                if (ckBatteryConfig.IsChecked == true || ckLost.IsChecked == true || ckDiskConfig.IsChecked == true ||
                    ckRemoteControl.IsChecked == true || ckRemoteUpdate.IsChecked == true)
                {
                    bFeatureSelected = true;
                }
            }

            BtnSubmit.IsEnabled = bFeatureSelected;
        }

        /// <summary>
        /// Unchecks and disables the power, switch, brightness and recovery options and disables
        /// Apply; upload and event options are left as they are.
        /// </summary>
        private void ResetChoice()
        {
            LowPowerSlider.IsEnabled = false;
            ckLowPowerPlaySound.IsChecked = false;
            HibernateSlider.IsEnabled = false;
            ckHibernate.IsChecked = false;

            SwitchReadLight.IsEnabled = false;
            ckReadLight.IsChecked = false;
            SwitchSpeaker.IsEnabled = false;
            ckSpeaker.IsChecked = false;
            SwitchTouch.IsEnabled = false;
            ckTouch.IsChecked = false;
            SwitchBacklight.IsEnabled = false;
            ckBacklight.IsChecked = false;
            SwitchWifi1.IsEnabled = false;
            ckWifi1.IsChecked = false;
            SwitchWifi2.IsEnabled = false;
            ckWifi2.IsChecked = false;
            SwitchLan.IsEnabled = false;
            ckLan.IsChecked = false;

            BrightnessSlider.IsEnabled = false;
            ckBrightness.IsChecked = false;

            ckRecovery.IsChecked = false;

            BtnSubmit.IsEnabled = false;
        }

        /// <summary>
        /// Loads targets, then sets m_bInitial before assigning the defaults, so each assignment
        /// raises ValueChanged and fills its label.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            InitialSelection();
            m_bInitial = true;

            // The defaults keep hibernate (5) below low power (30), so CheckHibernateLimit leaves
            // them as set.
            LowPowerSlider.Value = 30;
            HibernateSlider.Value = 5;
            BrightnessSlider.Value = 50;

            AttenuationSlider.Value = 60;
            BatteryCycleSlider.Value = 300;

            DiskCapacitySlider.Value = 5;
            DiskLifespanSlider.Value = 10;

            LostSlider.Value = 40;
        }

        /// <summary>
        /// Closes the hosting popup, which is registered under PopupViewType.Alarm.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            PopupCreator.Instance.Close(PopupViewType.Alarm);
        }

        /// <summary>
        /// Needs a valid login before a package can be chosen; a confirmed dialog hands the path to
        /// PrepareUploadFile.
        /// </summary>
        private void onBtnSelectFileClick(object sender, RoutedEventArgs e)
        {
            //Check account session
            if (!PopupCreator.Instance.CheckAccountLogin())
            {
                return;
            }
            
            OpenFileDialog openFileDlg = new OpenFileDialog();
            // Offers .cpk packages first, with an all-files fallback.
            openFileDlg.Filter = "Update|*.cpk" + "|All Files|*.*";

            Nullable<bool> result = openFileDlg.ShowDialog();
            if (result.HasValue && result.Value)
            {
                PrepareUploadFile(openFileDlg.FileName);
            }
        }

        /// <summary>
        /// Opens the package as a zip with Ionic.Zip and reads the first entry whose path contains
        /// the settings file name. The update type comes from words in that entry path, and a
        /// GUID-named temp copy of the file is made for the upload.
        /// </summary>
        private void PrepareUploadFile(string csFilePath)
        {
            m_uploadFileInfo = new FileInfo(csFilePath);
            if (m_uploadFileInfo.Exists)
            {
                try
                {
                    using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(csFilePath))
                    {
                        foreach (Ionic.Zip.ZipEntry e in zip)
                        {
                            string csFileName = e.FileName.ToUpper();
                            // Both sides are upper-cased, so the name match ignores case.
                            if (csFileName.Contains("valderenUpdateSetting.cfg".ToUpper()))
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    e.Extract(ms);
                                    // Extract leaves the stream at its end, so it is rewound
                                    // before reading.
                                    ms.Position = 0;

                                    using (StreamReader sr = new StreamReader(ms))
                                    {
                                        UpdateSetting setting = new UpdateSetting();
                                        setting.LoadFromString(sr.ReadToEnd());

                                        // Checked in order BIOS, EC, UPOWER, OCLIENT on the
                                        // upper-cased entry path; a path holding more than one
                                        // word takes the first match.
                                        if (csFileName.Contains("BIOS"))
                                        {
                                            m_updateConfig.Message = String.Format("{0} / {1}", "BIOS", setting.Data.ContentFileName);
                                            m_updateConfig.Command = ClientConfigType.DownloadBIOS;                                            
                                        }
                                        else if (csFileName.Contains("EC"))
                                        {
                                            m_updateConfig.Message = String.Format("{0} / {1}", "EC", setting.Data.ContentFileName);
                                            m_updateConfig.Command = ClientConfigType.DownloadEC;
                                        }
                                        else if (csFileName.Contains("UPOWER"))
                                        {
                                            m_updateConfig.Message = String.Format("{0} / {1}", "UPOWER", setting.Data.ContentFileName);
                                            m_updateConfig.Command = ClientConfigType.DownloadUPower;
                                        }
                                        else if (csFileName.Contains("OCLIENT"))
                                        {
                                            m_updateConfig.Message = String.Format("{0} / v{1}", "DRAVONIX CLIENT", setting.Data.BuildVersion);
                                            m_updateConfig.Command = ClientConfigType.DownloadDravonix;
                                        }

                                        // Only the first matching settings entry is used.
                                        break;
                                    }
                                }
                            }                            
                        }
                    }

                    // Runs even when no settings entry matched, in which case Command keeps its
                    // previous value. "N" formats the GUID as 32 hex digits with no hyphens, which
                    // also names the temp file.
                    m_updateConfig.Param = Guid.NewGuid().ToString("N");

                    tbSelectFilePath.Text = csFilePath;
                    m_csTempFile = Path.Combine(Path.GetTempPath(), m_updateConfig.Param + ".cpk");
                    // Overwrites any existing file with the same temp name.
                    File.Copy(m_uploadFileInfo.FullName, m_csTempFile, true);
                }
                catch (Exception e)
                {
                    // Any read, parse or copy failure is logged and clears all package state.
                    RuntimeLog.Instance.Exception("Select update file error,", e);
                    ResetUpdateFile();
                }
            }
        }

        /// <summary>
        /// Sets the picker's culture from the language link and rebuilds the frequency choices with
        /// localized names.
        /// </summary>
        private void SetupSchedule(LanguageChangeEvent ChangeEvent)
        {
            MyDatePicker.CultureInfo = ChangeEvent.Link.GetCultureInfo();
            MyDatePicker.TextAlignment = System.Windows.TextAlignment.Left;

            tbFrequency.Text = ChangeEvent.Link.LS("IDS_DLG_SMTP_FREQUENCY");

            List<ConfigTimeItem> _items = new List<ConfigTimeItem>();
            // Values are repeat hours: none 0, daily 24, weekly 168 (7×24) and monthly 720
            // (30×24).
            _items.Add(new ConfigTimeItem(ChangeEvent.Link.LS("IDS_DLG_NOREPEAT"), 0));
            _items.Add(new ConfigTimeItem(ChangeEvent.Link.LS("IDS_SMTP_DAILY"), 24));
            _items.Add(new ConfigTimeItem(ChangeEvent.Link.LS("IDS_SMTP_WEEKLY"), 168));
            _items.Add(new ConfigTimeItem(ChangeEvent.Link.LS("IDS_SMTP_MONTHLY"), 720));

            cbCmdFrequency.ItemsSource = _items;
            cbCmdFrequency.SelectedValuePath = "TimeConfig";
            // Resets the selection to no repeat each time the language changes.
            cbCmdFrequency.SelectedValue = 0;
        }

        /// <summary>
        /// Needs a login, then loads several packages into the loop tester and starts polling.
        /// </summary>
        private void BtnLoop_Click(object sender, RoutedEventArgs e)
        {
            //Check account session
            if (!PopupCreator.Instance.CheckAccountLogin())
            {
                return;
            }

            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Filter = "DRAVONIX Update|*.cpk" + "|All Files|*.*";
            openFileDlg.Multiselect = true;

            Nullable<bool> result = openFileDlg.ShowDialog();
            if (result.HasValue && result.Value)
            {
                foreach (string csPath in openFileDlg.FileNames)
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, "Import loop test file: " + csPath);
                }
                
                m_loopTester.SetupFile(openFileDlg.FileNames);
                // Removing the handler before adding it keeps a single subscription across
                // repeated clicks.
                m_CheckTimer.Tick -= CheckLoopTest_tick;
                m_CheckTimer.Tick += CheckLoopTest_tick;
                m_CheckTimer.Interval = new TimeSpan(0, 0, 6);
                m_CheckTimer.Start();
            }
        }

        /// <summary>
        /// Waits until the command viewer reports all commands done, then takes the next package
        /// path from the loop tester; with no viewer it goes ahead without waiting.
        /// </summary>
        private void CheckLoopTest_tick(object sender, EventArgs e)
        {
            CommandViewer viewer = ManagerWnd.Instance.GetWindow().CommandUI;
            if (viewer != null)
            {
                if (!viewer.CheckAllCommandDone())
                {
                    return;
                }
            }

            string csPath = m_loopTester.CheckTest();
            // An empty path from CheckTest means there is nothing to send on this tick.
            if (!String.IsNullOrEmpty(csPath))
            {
                Console.WriteLine("Loop test: " + csPath);
                // Prepares and uploads the package with no firmware confirmation.
                // AfterUploadClient then reads targets and commands from the current controls and
                // sets IsUpdateFile only if ckUpdateFile is checked.
                PrepareUploadFile(csPath);

                UploadClientTask task = new UploadClientTask();
                task.UploadPath = m_csTempFile;
                task.TaskNotify += AfterUploadClient;
                task.TaskProgress += UploadTaskProgress; 
                TaskAgent.Instance.Add(task);

                UploadFileProgress.Value = 0;
                UploadFileProgress.Visibility = System.Windows.Visibility.Visible;
                tbSelectFilePath.Visibility = System.Windows.Visibility.Hidden;
            }
        }
    }
}
