/*
 * Represents one remote command job: a pack of CommandItem entries plus scheduling data, status
 * and timestamps, serializable as a data contract. CheckStatus combines the per-client results
 * into the task's overall status. When that status becomes final, CommandFinish stamps the finish
 * time and, for update-file jobs, deletes the package or the extracted folder depending on the
 * side. UpdateStatus sets NeedSave only on a real change, so callers can persist only the tasks
 * that changed. Other methods compare tasks by GUID, rank them and render command, schedule and
 * status text through the language pack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.IO;

namespace valderen.Dravonix.Remote
{
    [DataContract]
    public class CommandTask
    {
        #region Property
        [DataMember]
        public int CommandID { get; set; }
        [DataMember]
        public string GUID { get; set; }
        [DataMember]
        public DateTime SubmitDate { get; set; }
        [DataMember]
        public DateTime FinishedDate { get; set; }
        [DataMember]
        public string AccountName { get; set; }
        [DataMember]
        public bool IsSchedule { get; set; }
        [DataMember]
        public bool IsUpdateFile { get; set; }
        [DataMember]
        public CommandTaskStatus Status { get; set; }

        [DataMember]
        public List<CommandItem> Pack { get; set; }

        [DataMember]
        public DateTime ScheduleDate { get; set; }
        [DataMember]
        public double RepeatedHours { get; set; }
        [DataMember]
        public string Param { get; set; }
        [DataMember]
        public string Target { get; set; }
        [DataMember]
        public int DeviceID { get; set; }

        /// <summary>
        /// Not a DataMember, so it is not sent through the contract. UpdateStatus sets it whenever
        /// Status changes.
        /// </summary>
        public bool NeedSave { get; set; }

        public DateTime LastConfirmTime { get; set; }
        #endregion


        #region Constructor
        /// <summary>
        /// Each new task gets a fresh GUID, which is the identity IsEqual compares, and an empty
        /// Pack.
        /// </summary>
        public CommandTask()
        {
            Pack = new List<CommandItem>();
            AccountName = string.Empty;
            GUID = Guid.NewGuid().ToString();
        }
        #endregion


        #region Function

        public CommandTask Clone()
        {
            // The clone keeps CommandID and GUID, so IsEqual treats it as the same task. It starts
            // with an empty Pack, and Param, Target, DeviceID, NeedSave and LastConfirmTime keep
            // their defaults.
            var task = new CommandTask()
            { 
                CommandID = CommandID,
                GUID = GUID,
                SubmitDate = SubmitDate,
                FinishedDate = FinishedDate,
                AccountName = AccountName,
                IsSchedule = IsSchedule,
                IsUpdateFile = IsUpdateFile,
                Status = Status,
                ScheduleDate = ScheduleDate,
                RepeatedHours = RepeatedHours
            };
            
            return task;
        }
        public bool IsValid()
        {
            // A task is valid only once it has a positive CommandID, for example after ConnectPack
            // assigns one.
            if (CommandID > 0)
            {
                return true;
            }

            return false;
        }

        public bool IsEqual(CommandTask task)
        {
            return IsGUIDEqueal(task.GUID);
        }

        public bool IsGUIDEqueal(string csGUID)
        {
            // The comparison is ordinal and case-sensitive, and two null GUIDs also compare equal.
            if (String.CompareOrdinal(this.GUID, csGUID) == 0)
            {
                return true;
            }

            return false;
        }

        public void Release()
        {
            Pack.Clear();
        }

        public void ConnectPack(int ID)
        {
            CommandID = ID;

            foreach (var item in Pack)
            {
                item.CommandID = ID;
            }
        }

        // 找 update command
        public CommandItem FindDownloadCmd()
        {
            foreach (var item in Pack)
            {
                if (CollectUtil.IsUpdateCommand(item.Command))
                {
                    return item;
                }
            }

            // When no item is an update command, this returns a new empty CommandItem instead of
            // null, and CommandFinish checks its IsValid before using it.
            return new CommandItem();
        }

        public void CheckStatus(List<CommandExchange> vList, bool bClientSide)
        {
            int finishCount = 0;
            int errorCount = 0;
            int cancelCount = 0;
            int deleteCount = 0;
            int otherCount = 0;
            // Failed, ScheduleExpired and DownloadError all count as errors, and any status not
            // listed falls into otherCount.
            foreach (var item in vList)
            {
                switch (item.Status)
                {
                    case ClientCommandStatus.Finished:
                        finishCount++;
                        break;

                    case ClientCommandStatus.Cancel:
                        cancelCount++;
                        break;

                    case ClientCommandStatus.Delete:
                        deleteCount++;
                        break;

                    case ClientCommandStatus.Failed:
                    case ClientCommandStatus.ScheduleExpired:
                    case ClientCommandStatus.DownloadError:
                        errorCount++;
                        break;

                    default:
                        otherCount++;
                        break;
                }     
            }

            if (Status == CommandTaskStatus.WaitCancel)
            {
                // 表示是cancel command 會全部戴上canceled
                if (cancelCount > 0)
                {
                    // Needs at least one Cancel, and every result must be Cancel, Finished or an
                    // error. For example, 2 Cancel, 2 Finished and 1 Failed out of 5 become
                    // Cancel, while 5 Finished leave the status unchanged.
                    if (cancelCount == vList.Count || (cancelCount + finishCount + errorCount) == vList.Count)
                    {
                        UpdateStatus(CommandTaskStatus.Cancel);
                        CommandFinish(bClientSide);
                        return;
                    }
                }
            }
            else if (Status == CommandTaskStatus.WaitDelete)
            {
                // A pending delete completes only when every result is Delete. An empty list also
                // matches, since 0 equals 0.
                if (deleteCount == vList.Count)
                {
                    UpdateStatus(CommandTaskStatus.Delete);
                    CommandFinish(bClientSide);
                    return;
                }
            }
            else
            {
                // For example, 3 Finished give Finished, 2 Finished plus 1 DownloadError give
                // FinishWithError, and any other status keeps the task Running. An empty list
                // counts as all finished.
                if (finishCount == vList.Count)
                {
                    UpdateStatus(CommandTaskStatus.Finished);
                    CommandFinish(bClientSide);
                    return;
                }
                else if ((finishCount + errorCount) == vList.Count)
                {
                    UpdateStatus(CommandTaskStatus.FinishWithError);
                    CommandFinish(bClientSide);
                    return;
                }

                UpdateStatus(CommandTaskStatus.Running);
            }
        }


        /// <summary>
        /// Only a real change sets NeedSave, so repeated CheckStatus calls with the same outcome
        /// add no further save.
        /// </summary>
        public void UpdateStatus(CommandTaskStatus newStatus)
        {
            if (Status != newStatus)
            {
                this.Status = newStatus;
                this.NeedSave = true;
            }
        }
        
        private void CommandFinish(bool bClientSide)
        {
            FinishedDate = DateTime.UtcNow;

            // 清除文件
            if (IsUpdateFile)
            {
                var item = FindDownloadCmd();
                if (item.IsValid())
                {
                    // On the server side, this deletes the package Param.cpk under the data
                    // folder's Stream\download. On the client side, it instead deletes the whole
                    // extracted folder for that Param, together with its contents.
                    if( ! bClientSide )
                    {
                        var removeFile = Path.Combine(Path.Combine(CollectUtil.GetDataFolder(), "Stream\\download"), 
                            item.Param + ".cpk");
                        if (File.Exists(removeFile))
                        {
                            File.Delete(removeFile);
                            return;
                        }
                    }
                    else
                    {
                        var removeFolder = CollectUtil.GetRemoteExtractFolder(item.Param);
                        if (Directory.Exists(removeFolder))
                        {
                            Directory.Delete(removeFolder, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the schedule, submit and finish dates and the status are compared, so changes to
        /// Pack, account or target do not count as modified.
        /// </summary>
        public bool IsModify(CommandTask info)
        {
            bool bResult = false;
            if (ScheduleDate != info.ScheduleDate ||
                SubmitDate != info.SubmitDate ||
                FinishedDate != info.FinishedDate ||
                Status != info.Status)
            {
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Final states and Default need no tracking. Running, WaitCancel, WaitDelete and any other
        /// status return true.
        /// </summary>
        public bool NeedTracking()
        {
            if ((Status == CommandTaskStatus.Finished) ||
                (Status == CommandTaskStatus.FinishWithError) ||
                (Status == CommandTaskStatus.Cancel) ||
                (Status == CommandTaskStatus.Delete) ||
                (Status == CommandTaskStatus.Default))
            {
                return false;
            }

            return true;
        }

        public string TranslateCommand()
        {
            StringBuilder strTrans = new StringBuilder();

            foreach (var item in Pack)
            {
                // Items with an empty translation are skipped, and newlines go only between items.
                // So if the last item translates to empty, the text ends with a newline.
                if (!String.IsNullOrEmpty(item.TranslateCommand()))
                {
                    strTrans.Append(item.TranslateCommand());

                    if (item != Pack.Last())
                    {
                        strTrans.Append(Environment.NewLine);
                    }
                }
            }

            return strTrans.ToString();
        }

        public string TranslateSchedule()
        {
            StringBuilder strTrans = new StringBuilder();

            if (IsSchedule)
            {
                strTrans.Append(TranslateUtil.ConvertDisplayDate(ScheduleDate));

                // 24 hours show as daily, 168 as weekly and 720 as monthly. Any other value, such
                // as 12, is shown as the bare number after the date and a new line. A task that is
                // not scheduled returns an empty string.
                if (this.RepeatedHours > 0)
                {
                    strTrans.Append(Environment.NewLine);

                    string strMode = String.Empty;
                    if (RepeatedHours == 24)
                    {
                        strMode = LanguagePack.LangManager.Instance.LS("IDS_SMTP_DAILY");
                    }
                    else if (RepeatedHours == (24 * 7))
                    {
                        strMode = LanguagePack.LangManager.Instance.LS("IDS_SMTP_WEEKLY");
                    }
                    else if (RepeatedHours == (24 * 30))
                    {
                        strMode = LanguagePack.LangManager.Instance.LS("IDS_SMTP_MONTHLY");
                    }
                    else
                    {
                        strMode = RepeatedHours.ToString();
                    }

                    strTrans.AppendFormat(" / {0}: {1}", LanguagePack.LangManager.Instance.LS("IDS_DLG_SMTP_FREQUENCY"), 
                        strMode);
                }
            }

            return strTrans.ToString();
        }

        public int GetCommandOrder()
        {
            int order = 0;
            foreach (var item in Pack)
            {
                order += (int)(item.Command);
            }

            // Tasks rank mainly by the sum of their command codes, and CommandID breaks ties while
            // it stays below 1,000,000. For example, codes 2 and 3 with CommandID 45 give 5 *
            // 1000000 + 45 = 5000045.
            return order * 1000000 + CommandID;
        }

        public bool IsWaitingStatus(CommandTaskStatus checkStatus = CommandTaskStatus.Default)
        {
            bool bResult = false;
            // With no argument, this is true for either WaitCancel or WaitDelete; otherwise Status
            // must equal checkStatus exactly.
            if (checkStatus == CommandTaskStatus.Default)
            {
                if (Status == CommandTaskStatus.WaitCancel || Status == CommandTaskStatus.WaitDelete)
                {
                    bResult = true;
                }
            }
            else
            {
                if (Status == checkStatus)
                {
                    bResult = true;
                }
            }

            return bResult;
        }

        public string ConvertStatusText()
        {
            string strText = string.Empty;
            switch (Status)
            {
                case CommandTaskStatus.Running:
                    strText = LanguagePack.LangManager.Instance.LS("IDS_CMD_RUNNING");
                    break;

                case CommandTaskStatus.Finished:
                    strText = LanguagePack.LangManager.Instance.LS("IDS_MSG_ACCOUNT_TASK_SUCCESS");
                    break;

                case CommandTaskStatus.FinishWithError:
                    strText = LanguagePack.LangManager.Instance.LS("IDS_CMD_FINISH_ERROR");
                    break;

                case CommandTaskStatus.WaitCancel:
                    strText = LanguagePack.LangManager.Instance.LS("IDS_CMD_WAIT_CANCEL");
                    break;

                case CommandTaskStatus.Cancel:
                    strText = LanguagePack.LangManager.Instance.LS("IDS_BUTTON_CANCEL");
                    break;

                case CommandTaskStatus.WaitDelete:
                    strText = LanguagePack.LangManager.Instance.LS("IDS_CMD_WAIT_DELETE");
                    break;

                case CommandTaskStatus.Delete:
                    strText = LanguagePack.LangManager.Instance.LS("IDS_BUTTON_DELETE");
                    break;

                // Default and any status not listed show the localized N/A text.
                default:
                    strText = LanguagePack.LangManager.Instance.LS("IDS_DATA_NA");
                    break;
            }

            return strText;
        }

        #endregion
    }
}
