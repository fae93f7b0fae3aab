namespace valderen.Dravonix.Remote
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class ClientCommandItem
    {
        private DateTime m_LastCheckTime;

        public ClientCommandItem() { this.Response = string.Empty; this.Passport = string.Empty; }

        public bool IsValid() { return ((this.CommandID > 0) && (this.ComputerID > 0) && !string.IsNullOrEmpty(this.Passport)); }
        public CommandExchange GetExchange() { return new CommandExchange { CommandID = this.CommandID, ComputerID = this.ComputerID, Status = this.Status, Message = this.Response, Value = this.Value }; }
        public CommandExchange GetCmdPassExchange() {
            CommandExchange retItem = this.GetExchange();
            retItem.Message = Passport;
            return retItem;
        }
        public CommandExchange GetUpdateExchange(DateTime current) {
            // Throttle: a non-empty exchange comes back at most about once a minute per item;
            // every other call returns an empty CommandExchange whose IsValid() is false.
            if (Math.Abs((current - m_LastCheckTime).TotalMinutes) > 1) {
                CommandExchange retItem = null;
                if (Status == ClientCommandStatus.Updating) {
                    // An Updating item is only re-sent after its last update is more than two
                    // minutes old, so a command that is still reporting progress is not pushed
                    // again.
                    if (Math.Abs((current - UpdateDate).TotalMinutes) > 2) {
                        retItem = GetCmdPassExchange();
                    }
                } else if (Status == ClientCommandStatus.Scheduling || Status == ClientCommandStatus.Downloading) {
                    retItem = GetCmdPassExchange();
                }
                // The check time advances whenever the throttle window has passed, even when
                // nothing is returned, so an Updating item younger than two minutes waits for the
                // next window.
                m_LastCheckTime = current;
                if (retItem != null) {
                    return retItem;
                }
            }
            return new CommandExchange();
        }
        /// <summary>
        /// Tracked: every status ordered before Finished, plus Scheduling, Updating and
        /// WaitConfirm, which this check treats as still in progress.
        /// </summary>
        public bool NeedTracking() { return ((((Status < ClientCommandStatus.Finished) || (Status == ClientCommandStatus.Scheduling)) || (Status == ClientCommandStatus.Updating)) || (Status == ClientCommandStatus.WaitConfirm)); }
        public bool IsModify(ClientCommandItem info) {
            bool retValue = false;
            if ((((((LastExecuteTime != info.LastExecuteTime) || (UpdateDate != info.UpdateDate)) || (Response != info.Response)) || (Value != info.Value)) || (Status != info.Status)) || (DownloadDate != info.DownloadDate)) {
                retValue = true;
            }
            return retValue;
        }
        public void Update(CommandExchange exchange) {
            bool bModify = false;
            // Default in an exchange means "no status change", so a status-less exchange can still
            // update Value or Response without resetting the state.
            if ((exchange.Status != ClientCommandStatus.Default) && (exchange.Status != Status)) {
                bModify = true;
                Status = exchange.Status;
            }

            if (exchange.Value != Value) {
                bModify = true;
                Value = exchange.Value;
            }

            // Ordinal comparison, so any change in case or content counts as a modification; a
            // null Message differs from the empty default and is stored as null.
            if (string.CompareOrdinal(Response, exchange.Message) != 0) {
                bModify = true;
                Response = exchange.Message;
            }

            // UpdateDate moves only when something actually changed, which keeps the two-minute
            // Updating check and the repeat check in IsNeedClientSyncStatus based on real
            // activity.
            if (bModify) {
                NeedSave = true;
                UpdateDate = DateTime.UtcNow;
            }
        }
        public void SetResponse(string csResponse) { this.UpdateDate = DateTime.UtcNow; this.Response = csResponse; this.NeedSave = true; }
        public string ConvertStatusText() {
            string csText = string.Empty;
            switch (Status) {
                case ClientCommandStatus.WaitDownload:
                    csText = LanguagePack.LangManager.Instance.LS ("IDS_DLG_WAITDOWNLOAD");
                    break;
                case ClientCommandStatus.Downloading:
                    csText = LanguagePack.LangManager.Instance.LS ("IDS_BUTTON_DOWNLOAD");
                    break;
                case ClientCommandStatus.DownloadError:
                    csText = LanguagePack.LangManager.Instance.LS ("IDS_CMD_DOWNLOAD_ERROR");
                    break;
                case ClientCommandStatus.DownloadFinish:
                    csText = LanguagePack.LangManager.Instance.LS ("IDS_CMD_DOWNLOAD_FINISH");
                    break;
                case ClientCommandStatus.WaitExecute:
                    csText = LanguagePack.LangManager.Instance.LS ("IDS_CMD_WAIT_EXECUTE");
                    break;
                case ClientCommandStatus.Finished:
                   csText = LanguagePack.LangManager.Instance.LS ("IDS_MSG_ACCOUNT_TASK_SUCCESS");
                    break;
                case ClientCommandStatus.Scheduling:
                    csText = LanguagePack.LangManager.Instance.LS ("IDS_CMD_SCHEDULING");
                    break;
                case ClientCommandStatus.ScheduleExpired:
                    csText = LanguagePack.LangManager.Instance.LS ("IDS_CMD_EXPIRED");
                    break;
                case ClientCommandStatus.Updating:
                    csText = LanguagePack.LangManager.Instance.LS ("IDS_DLG_REMOTE_UPDATE");
                    break;
                case ClientCommandStatus.Failed:
                    csText = LanguagePack.LangManager.Instance.LS ("IDS_CMD_FAILED");
                    break;
                case ClientCommandStatus.StatusChanged:
                    csText = LanguagePack.LangManager.Instance.LS ("IDS_CMD_MODIFY");
                    break;
                case ClientCommandStatus.Cancel:
                   csText = LanguagePack.LangManager.Instance.LS ("IDS_BUTTON_CANCEL");
                    break;
                case ClientCommandStatus.Delete:
                   csText = LanguagePack.LangManager.Instance.LS ("IDS_BUTTON_DELETE");
                    break;
                case ClientCommandStatus.WaitConfirm:
                    csText = LanguagePack.LangManager.Instance.LS ("IDS_CMD_WAIT_EXECUTE");
                    break;
                default:
                    csText = LanguagePack.LangManager.Instance.LS ("IDS_DATA_NA");
                    break;
            }
            return csText;
        }
        /// <summary>
        /// True when a repeating command was last updated after its start but not after the most
        /// recent whole repeat boundary. For example, with startTime 10:00, repeatHours 2 and now
        /// 15:30, the ratio is 2.75, so the boundary is 14:00. An UpdateDate of 13:00 gives true
        /// and 14:30 gives false.
        /// </summary>
        public bool IsNeedClientSyncStatus(DateTime startTime, double repeatHours) {
            bool retValue = false;
            if (repeatHours > 0) {
                // Ticks of zero means UpdateDate was never set, and then no sync is requested.
                if ((UpdateDate.Ticks > 0) && (UpdateDate > startTime)) {
                    double dbMinutes = repeatHours * 60;
                    double dbRatio = (DateTime.UtcNow - startTime).TotalMinutes / dbMinutes;
                    // Within the first repeat period (ratio of 1 or less) nothing is due yet.
                    if (dbRatio > 1) {
                        int nRatio = (int)dbRatio;
                        // The TimeSpan minutes are built from int values, so a fractional
                        // repeatHours * 60 is truncated and very large products can overflow int.
                        DateTime firstRepeatTime = startTime + new TimeSpan(0, ((int)dbMinutes) * nRatio, 0);
                        if (UpdateDate <= firstRepeatTime) {
                            retValue = true;
                        }
                    }
                }
            }
            return retValue;
        }

        [DataMember]
        public int CommandID { get; set; }
        [DataMember]
        public int ComputerID { get; set; }
        [DataMember]
        public DateTime DownloadDate { get; set; }
        [DataMember]
        public DateTime UpdateDate { get; set; }
        [DataMember]
        public ClientCommandStatus Status { get; set; }
        [DataMember]
        public string Response { get; set; }
        [DataMember]
        public string Passport { get; set; }
        [DataMember]
        public DateTime LastExecuteTime { get; set; }
        [DataMember]
        public int Value { get; set; }

        /// <summary>
        /// NeedSave and RetryCount are not DataMembers, so they stay local and are not serialized.
        /// </summary>
        public bool NeedSave { get; set; }
        public int RetryCount { get; set; }
    }
    [DataContract]
    public class CommandExchange
    {
        public CommandExchange() { this.Message = string.Empty; }

        public bool IsValid() { return ((this.CommandID > 0) && (this.ComputerID > 0)); }
        public CommandExchange Clone() { return new CommandExchange { CommandID = this.CommandID, ComputerID = this.ComputerID, Status = this.Status, Message = this.Message, Value = this.Value }; }

        [DataMember]
        public int CommandID { get; set; }
        [DataMember]
        public int ComputerID { get; set; }
        [DataMember]
        public ClientCommandStatus Status { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public int Value { get; set; }
    }
    /// <summary>
    /// Holds the commands of one computer. Lookups are linear scans over a list, and callers learn
    /// "not found" from an empty ClientCommandItem whose IsValid() is false.
    /// </summary>
    public class ClientExecute
    {
        protected List<ClientCommandItem> m_vAllCommand = new List<ClientCommandItem> ();

        public ClientExecute(int computerID) { this.ComputerID = computerID; }

        public void DeleteCommand() { this.m_vAllCommand.Clear(); }
        /// <summary>
        /// Removes only the first item with each ID. The inner loop breaks right after Remove,
        /// which is what keeps the foreach enumerator from being used on the modified list.
        /// </summary>
        public void DeleteCommand(List<int> vCommands) {
            foreach (int CmdID in vCommands) {
                foreach (ClientCommandItem item in m_vAllCommand) {
                    if (item.CommandID == CmdID) {
                        m_vAllCommand.Remove(item);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Items that are waiting to download or that have changed status come first and are
        /// returned at once. Only when none exist are in-progress items polled, through their
        /// per-item throttle.
        /// </summary>
        public CommandExchange CheckCommand() {
            foreach (ClientCommandItem item in this.m_vAllCommand) {
                if ((item.Status == ClientCommandStatus.WaitDownload) || (item.Status == ClientCommandStatus.StatusChanged)) {
                    return item.GetCmdPassExchange();
                }
            }

            // One timestamp is shared by all items in this pass, so each throttle decision uses
            // the same clock value.
            var currentTimeUtc = DateTime.UtcNow;
            foreach (ClientCommandItem item in m_vAllCommand) {
                if ((item.Status == ClientCommandStatus.Updating) || (item.Status == ClientCommandStatus.Downloading) || (item.Status == ClientCommandStatus.Scheduling)) {
                    CommandExchange status = item.GetUpdateExchange(currentTimeUtc);
                    if(status.IsValid()){
                        return status;
                    }
                }
            }
            return new CommandExchange();
        }
        /// <summary>
        /// Matches on Passport, which a command exchange carries in Message. The first match in
        /// WaitDownload moves the item to Downloading and marks it for saving, so a repeated call
        /// for the same passport returns the item without changing it again.
        /// </summary>
        public ClientCommandItem FindCommand(CommandExchange target) {
            foreach (ClientCommandItem item in this.m_vAllCommand) {
                if (item.Passport == target.Message) {
                    if (item.Status == ClientCommandStatus.WaitDownload) {
                        item.Status = ClientCommandStatus.Downloading;
                        item.DownloadDate = DateTime.UtcNow;
                        item.NeedSave = true;
                        return item;
                    }
                    else if ((item.Status == ClientCommandStatus.StatusChanged) || (item.Status == ClientCommandStatus.Updating) || (item.Status == ClientCommandStatus.Downloading) || (item.Status == ClientCommandStatus.Scheduling)){
                        return item;
                    }
                }
            }
            return new ClientCommandItem();
        }

        public ClientCommandItem GetCommandItem(int CommandID) {
            foreach (ClientCommandItem item in this.m_vAllCommand) {
                if (item.CommandID == CommandID) {
                    return item;
                }
            }
            return new ClientCommandItem();
        }

        public virtual void Add(int CommandID) {
            var info = new ClientCommandItem();
            {
                info.CommandID = CommandID;
                info.ComputerID = ComputerID;
                info.Status = ClientCommandStatus.WaitDownload;
                // Passport is a new GUID without dashes. IsValid requires it to be non-empty, so
                // commands created here always pass that check.
                info.Passport = Guid.NewGuid().ToString ("N");
            }
            m_vAllCommand.Add(info);
        }

        public void Load(ClientCommandItem item) {
            // Items that belong to another computer are ignored silently.
            if (item.ComputerID == ComputerID) {
                this.m_vAllCommand.Add(item);
            }
        }
        public void Update(CommandExchange exchange, bool bFromServer) {
            foreach (ClientCommandItem item in m_vAllCommand) {
                // Items whose status is ordered after Cancel are not changed by any exchange.
                if ((item.CommandID == exchange.CommandID) && (item.ComputerID == exchange.ComputerID) && (item.Status <= ClientCommandStatus.Cancel)) {
                    item.Update(exchange);
                    // A server refresh of a Scheduling command always stamps UpdateDate, even when
                    // nothing else changed, which restarts the two-minute and repeat timing.
                    if (bFromServer && (item.Status == ClientCommandStatus.Scheduling)) {
                        item.UpdateDate = DateTime.UtcNow;
                        item.NeedSave = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clears NeedSave while collecting, so each change is handed out once. Items that fail
        /// IsValid keep their flag and are never collected.
        /// </summary>
        public void CollectSaveItem(List<ClientCommandItem> vSaveItem) {
            foreach (ClientCommandItem item in this.m_vAllCommand) {
                if (item.IsValid() && item.NeedSave) {
                    vSaveItem.Add (item);
                    item.NeedSave = false;
                }
            }
        }

        public List<CommandExchange> GetTrackCommand() {
            var vlist = new List<CommandExchange>();
            foreach (ClientCommandItem item in m_vAllCommand) {
                if (item.NeedTracking()) {
                    vlist.Add(item.GetExchange());
                }
            }
            return vlist;
        }
        public List<CommandExchange> GetTrackCommand(ClientCommandStatus Status) {
            var vlist = new List<CommandExchange>();
            foreach (ClientCommandItem item in m_vAllCommand) {
                if (item.Status == Status) {
                    vlist.Add(item.GetExchange());
                }
            }
            return vlist;
        }
        public ClientCommandStatus ConvertClientWaitStatus(CommandTaskStatus Status) {
            var retStatus = ClientCommandStatus.Default;
            if (Status == CommandTaskStatus.WaitCancel) {
                retStatus = ClientCommandStatus.Cancel;
            }
            else if (Status == CommandTaskStatus.WaitDelete) {
                retStatus = ClientCommandStatus.Delete;
            }
            return retStatus;
        }

        //check and update command status from server task waitting status(cancel or delete)
        public void CheckServerWaitStatus(int CommandID, CommandTaskStatus Status) {
            var info = GetCommandItem(CommandID);
            if(info.IsValid()){
                if (info.Status == ClientCommandStatus.StatusChanged) {
                    return;
                }

                ClientCommandStatus newStatus = ClientCommandStatus.Default;
                // Scheduled or confirmation-waiting commands are not cancelled or deleted here.
                // They are flagged StatusChanged, so CheckCommand offers them to the client first.
                if ((info.Status == ClientCommandStatus.Scheduling) || (info.Status == ClientCommandStatus.WaitConfirm)) {
                    // info.Status is Scheduling or WaitConfirm in this branch, so the inequality
                    // tests against Cancel and Delete always pass.
                    if ((Status == CommandTaskStatus.WaitCancel) && (info.Status != ClientCommandStatus.Cancel)) {
                        newStatus = ClientCommandStatus.StatusChanged;
                    }
                    else if ((Status == CommandTaskStatus.WaitDelete) && (info.Status != ClientCommandStatus.Delete)) {
                        newStatus = ClientCommandStatus.StatusChanged;
                    }
                }
                else {
                    newStatus = ConvertClientWaitStatus (Status);
                }

                // Default means the server status maps to nothing, and the command stays as it is.
                if (newStatus != ClientCommandStatus.Default) {
                    var val = info.GetExchange ();
                    val.Status = newStatus;
                    info.Update (val);
                }
            }
        }
        //update command status from client to server
        public ClientCommandStatus CheckClientWaitStatus(int CommandID, CommandTaskStatus Status) {
            var retStatus = ClientCommandStatus.Default;
            var info = GetCommandItem(CommandID);
            if (info.IsValid()) {
                CommandExchange val = info.GetExchange();
                // Any task status other than WaitCancel or WaitDelete maps to Default, which
                // Update treats as "no status change".
                retStatus = ConvertClientWaitStatus(Status);
                val.Status = retStatus;
                info.Update(val);
            }
            return retStatus;
        }
        public void UpdateClientCommandStatus(int CommandID, ClientCommandStatus Status) {
            var info = GetCommandItem(CommandID);
            if (info.IsValid()) {
                CommandExchange val = info.GetExchange();
                val.Status = Status;
                info.Update(val);
            }
        }
        public void CheckNeedUpdateStatus(int CommandID) {
            ClientCommandItem info = GetCommandItem(CommandID);
            if (info.IsValid()) {
                // For a finished command the response is cleared. NeedSave is set either way, so
                // the item is saved again even without changes.
                if(info.Status == ClientCommandStatus.Finished){
                    info.SetResponse(string.Empty);
                }
                info.NeedSave = true;
            }
        }

        public int ComputerID { get; set; }
    }

    /// <summary>
    /// Groups commands by computer and also keeps one pending update-patch entry per computer,
    /// stored apart from the normal commands.
    /// </summary>
    class ClientPool
    {
        private Dictionary<int, ClientExecute> m_mapAllClient = new Dictionary<int, ClientExecute> ();
        private Dictionary<int, CommandExchange> m_mapPatchClient = new Dictionary<int, CommandExchange> ();

        public ClientPool() {
        }

        public void LoadClient(ComputerInfo computer) {
            // Loading a known computer again keeps its existing commands.
            if (!m_mapAllClient.ContainsKey(computer.ComputerID)) {
                var data = new ClientExecute(computer.ComputerID);
                m_mapAllClient.Add(computer.ComputerID, data);
            }
        }
        public void DeleteClient(List<ComputerInfo> vComputer) {
            foreach (ComputerInfo item in vComputer) {
                if (m_mapAllClient.ContainsKey(item.ComputerID)) {
                    m_mapAllClient[item.ComputerID].DeleteCommand();
                    m_mapAllClient.Remove(item.ComputerID);
                }
            }
        }
        public void DeleteCommand(List<int> vCmds) {
            foreach (var item in m_mapAllClient) {
                item.Value.DeleteCommand(vCmds);
            }
        }
        public void LoadCommand(ClientCommandItem cmdItem) {
            if (m_mapAllClient.ContainsKey(cmdItem.ComputerID)) {
                m_mapAllClient[cmdItem.ComputerID].Load(cmdItem);
            }
        }
        public CommandExchange CheckCommand(int ComputerID) {
            // A pending patch takes priority over every regular command. The reply carries only
            // the extract GUID, with IDs left at zero.
            if (m_mapPatchClient.ContainsKey(ComputerID)) {
                return new CommandExchange { Message = m_mapPatchClient[ComputerID].Message };
            }
            if (m_mapAllClient.ContainsKey(ComputerID)) {
                return m_mapAllClient[ComputerID].CheckCommand();
            }
            return new CommandExchange();
        }
        public ClientCommandItem FindCommand(CommandExchange target) {
            if (m_mapAllClient.ContainsKey(target.ComputerID)) {
                return m_mapAllClient[target.ComputerID].FindCommand(target);
            }
            return new ClientCommandItem();
        }

        public void AddClientCommand(int CommandID, List<int> vComputers) {
            foreach (int ComputerID in vComputers) {
                if (m_mapAllClient.ContainsKey(ComputerID)) {
                    m_mapAllClient[ComputerID].Add(CommandID);
                }
            }
        }
        public void UpdateCommand(List<CommandExchange> vList) {
            foreach (CommandExchange item in vList) {
                if (m_mapAllClient.ContainsKey(item.ComputerID)) {
                    m_mapAllClient[item.ComputerID].Update(item, true);
                }
            }
        }

        public List<CommandExchange> QueryCommandStatus(int CommandID) {
            var vlist = new List<CommandExchange> ();
            foreach (ClientCommandItem item in CollectCommand(CommandID)) {
                vlist.Add (item.GetExchange ());
            }
            return vlist;
        }
        public List<CommandExchange> QueryComputerCommand(int ComputerID) {
            if (m_mapAllClient.ContainsKey(ComputerID)) {
                return m_mapAllClient[ComputerID].GetTrackCommand();
            }
            return new List<CommandExchange>();
        }
        public List<CommandExchange> QueryComputerCommand(int ComputerID, ClientCommandStatus Status) {
            if (m_mapAllClient.ContainsKey(ComputerID)) {
                return m_mapAllClient[ComputerID].GetTrackCommand(Status);
            }
            return new List<CommandExchange>();
        }
        public List<ClientCommandItem> CollectCommand(int CommandID) {
            var vInfo = new List<ClientCommandItem> ();
            foreach (var item in m_mapAllClient) {
                ClientCommandItem info = item.Value.GetCommandItem(CommandID);
                if (info.IsValid()) {
                    vInfo.Add(info);
                }
            }
            return vInfo;
        }
        public List<ClientCommandItem> CollectCommandNeedSave() {
            var vInfo = new List<ClientCommandItem> ();
            foreach (var item in m_mapAllClient) {
                item.Value.CollectSaveItem(vInfo);
            }
            return vInfo;
        }
        public void CheckServerWaitStatus(int CommandID, CommandTaskStatus Status) {
            foreach (var item in m_mapAllClient) {
                item.Value.CheckServerWaitStatus(CommandID, Status);
            }
        }
        public void UpdateClientCommandStatus(int ComputerID, int CommandID, ClientCommandStatus Status) {
            if (m_mapAllClient.ContainsKey(ComputerID)) {
                m_mapAllClient[ComputerID].UpdateClientCommandStatus(CommandID, Status);
            }
        }
        public ClientCommandItem GetCommandItem(int ComputerID, int CommandID) {
            if (m_mapAllClient.ContainsKey(ComputerID)) {
                return m_mapAllClient[ComputerID].GetCommandItem(CommandID);
            }
            return new ClientCommandItem();
        }

        public void AddPatch(CommandExchange item, string csExtractGUID) {
            if (!m_mapPatchClient.ContainsKey(item.ComputerID)) {
                // Only one patch is kept per computer, and a newer patch replaces the ID and GUID
                // of the older one.
                m_mapPatchClient.Add(item.ComputerID, new CommandExchange { ComputerID = item.ComputerID, CommandID = item.CommandID, Message = csExtractGUID });
            }
            else {
                m_mapPatchClient[item.ComputerID].CommandID = item.CommandID;
                m_mapPatchClient[item.ComputerID].Message = csExtractGUID;
            }
        }
        public CommandTask CheckPatchTask(CommandExchange target) {
            // The patch is handed out only when the client returns the exact GUID it was given,
            // compared ordinally.
            if (m_mapPatchClient.ContainsKey(target.ComputerID) && (string.CompareOrdinal(m_mapPatchClient[target.ComputerID].Message, target.Message) == 0)) {
                // The patch task ID is the command ID plus a fixed offset, for example 12 gives
                // 8900. IDs near int.MaxValue would overflow.
                int patchID = m_mapPatchClient[target.ComputerID].CommandID + 8888;
                var guid = m_mapPatchClient[target.ComputerID].Message;
                var patchPath = string.Format("{0}\\OCLIENT\\UpdatePatch164.exe", CollectUtil.GetRemoteExtractFolder(guid));
                var task = new CommandTask()
                {
                    CommandID = patchID,
                    SubmitDate = DateTime.UtcNow,
                    DeviceID = target.ComputerID
                };
                task.Pack.Add (new CommandItem { CommandID = patchID, Command = ClientConfigType.ExecuteShell, Message = patchPath });

                // The entry is removed once the task is built, so each patch task is issued only
                // once. A second request with the same GUID gets null.
                m_mapPatchClient.Remove(target.ComputerID);
                return task;
            }
            return null;
        }
    }
}
