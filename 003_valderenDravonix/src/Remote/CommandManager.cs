/*
 * Coordinates remote commands between an in-memory command pool, a per-computer client pool, the
 * database layer and the stream control that serves update files. Apart from Initial, each public
 * method takes the same lock that guards singleton creation, so pool changes and database writes
 * from different calls never interleave. Initial must run first, and LoadData then fills both
 * pools from the database. Clients poll with CheckCommand or CheckMQDeviceCommand, fetch task
 * details with GetCommand, report progress with UpdateCommand and move files through
 * StartDownloadFile and DownloadFinish. ScheduleCheck advances task status and saves changed rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valderen.Dravonix.DB;
using LanguagePack;

namespace valderen.Dravonix.Remote
{
    internal class CommandManager
    {
        #region singleton
        private static CommandManager instance = null;
        /// <summary>
        /// This one object serializes singleton creation and also every pool, stream and database
        /// operation below. Monitor locks are reentrant, so a method holding it can still read
        /// Instance.
        /// </summary>
        private static readonly object _accessKey = new object();

        private CommandManager()
        {
            m_clientPool = new ClientPool();
            m_commandPool = new CommandPool();
        }

        public static CommandManager Instance
        {
            get
            {
                // The lock is taken on every read of Instance, not only on first creation.
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new CommandManager();
                    }
                    return instance;
                }
            }
        }
        #endregion //singleton

        #region Backend Thread

        /// <summary>
        /// This method takes no lock, so it should run before any other call. Every other method
        /// dereferences m_streamControl or m_dbAccess and fails with a null reference until this
        /// has run.
        /// </summary>
        public void Initial(StreamControl control, DBAccess db)
        {
            m_streamControl = control;
            m_dbAccess = db;
        }

        /// <summary>
        /// load data after connect server
        /// </summary>
        /// <param name="vComputer"></param>
        /// <param name="property"></param>
        public void LoadData(List<ComputerInfo> vComputer, DBProperty property)
        {
            lock (_accessKey)
            {
                List<CommandTask> vCommands;
                List<ClientCommandItem> vClientCommand;
                // Tasks and their per-computer rows are read in a single database call and then
                // fed into the two pools.
                m_dbAccess.LoadCommands(out vCommands, out vClientCommand);
                foreach (ComputerInfo one in vComputer)
                {
                    m_clientPool.LoadClient(one);
                }
                // The stored counter is set before tasks are loaded, because LoadCommand raises it
                // to any higher loaded ID. For example, with property 10 and loaded IDs 8 and 12
                // the counter ends at 12, and the next Add issues 13.
                m_commandPool.LastCommandID = property.LastCommandID;
                foreach (CommandTask one in vCommands)
                {
                    m_commandPool.LoadCommand(one);
                }
                foreach (ClientCommandItem one in vClientCommand)
                {
                    m_clientPool.LoadCommand(one);
                }
            }
        }

        public int GetLastCmdId()
        {
            lock (_accessKey)
            {
                return m_commandPool.LastCommandID;
            }
        }

        public void LoadClient(ComputerInfo computer)
        {
            lock (_accessKey)
            {
                m_clientPool.LoadClient(computer);
            }
        }

        public void DeleteClient(List<ComputerInfo> vComputer)
        {
            lock (_accessKey)
            {
                m_clientPool.DeleteClient(vComputer);
            }
        }

        public void AddClientCommand(CommandTask task, List<int> vComputers)
        {
            lock (_accessKey)
            {
                // Add assigns the new CommandID. The client-pool insert and the save below both
                // read task.CommandID, so this step must come first.
                m_commandPool.Add(task);
                m_clientPool.AddClientCommand(task.CommandID, vComputers);
                SaveAddCommand(task);
                // Runs only after the command is saved. It lets v1 clients be told about an Dravonix
                // download.
                ProcClientUpgrade(task, vComputers);
            }
        }

        private void SaveAddCommand(CommandTask task)
        {
            // The per-computer rows are read back from the client pool for the new ID, so the task
            // and its rows are inserted in one database call.
            List<ClientCommandItem> vItems = m_clientPool.CollectCommand(task.CommandID);
            m_dbAccess.InserRemoteCommand(task, vItems);
        }

        private void ProcClientUpgrade(CommandTask task, List<int> vComputers)
        {
            // Only update-file tasks can carry a package download.
            if (!task.IsUpdateFile)
            {
                return;
            }
            CommandItem cmd = task.FindDownloadCmd();
            // FindDownloadCmd can return an empty item, and IsValid rejects it (ID 0 or
            // Default).
            if (!cmd.IsValid()) 
            {
                return;
            }
            // Only a package of type DownloadDravonix is announced to v1 clients. Its Param is
            // passed as the file reference.
            if (cmd.Command != ClientConfigType.DownloadDravonix)
            {
                return;
            }
            m_streamControl.CheckV1ClientDownload(cmd.Param, vComputers);
        }

        public RemotePack CheckCommand(int ComputerID)
        {
            lock (_accessKey)
            {
                // CheckRemoteControl and FinishRemoteControl bracket the lookup. While they do,
                // ControlPack reflects this computer, and the whole sequence runs under the lock.
                m_streamControl.CheckRemoteControl(ComputerID);
                string key = _CheckCommand(ComputerID);
                RemotePack remoteCommand = m_streamControl.ControlPack;
                if (remoteCommand != null)
                {
                    remoteCommand.LastCommandKey = key;
                }
                else
                {
                    // When the stream control has no pack for this computer, an empty RemotePack
                    // is returned instead.
                    remoteCommand = new RemotePack();
                }
                m_streamControl.FinishRemoteControl();
                return remoteCommand;
            }
        }

        public RemotePack CheckMQDeviceCommand(int ComputerID)
        {
            lock (_accessKey)
            {
                // Unlike CheckCommand, this path skips the remote-control step and always returns
                // a new pack holding only the key.
                string key = _CheckCommand(ComputerID);
                RemotePack remoteCommand = new RemotePack();
                remoteCommand.LastCommandKey = key;
                return remoteCommand;
            }
        }

        /// <summary>
        /// for client query
        /// </summary>
        /// <param name="ComputerID"></param>
        /// <returns></returns>
        private string _CheckCommand(int ComputerID)
        {
            // The returned key tells the client which command to act on, and an empty string means
            // nothing to do yet. Some branches also set command.Param on the pooled task as a
            // marker for the client.
            CommandExchange target = m_clientPool.CheckCommand(ComputerID);
            // When the client pool has no pending exchange, its Message is passed back unchanged.
            if (!target.IsValid())
            {
                // no new command
                return target.Message;
            }
            // check upgrade command
            CommandTask command = m_commandPool.GetCommand(target.CommandID);
            // GetCommand returns an empty task for an unknown ID. In that case the status branches
            // are skipped and the exchange Message is returned at the end.
            if (command.IsValid())
            {
                if (command.IsUpdateFile && target.Status == ClientCommandStatus.WaitDownload)
                {
                    string downloadKey = string.Empty;
                    // check downloading file
                    CommandItem setting = command.FindDownloadCmd();
                    // A download starts only when the package is valid, names a file, and the
                    // stream control is idle. Otherwise the key stays empty and the client is
                    // simply polled again later.
                    if (setting.IsValid() && !string.IsNullOrEmpty(setting.Param) 
                        && (m_streamControl.ProcessStatus == StreamStatus.Idle))  // no file is downloading
                    {
                        // first time download, update file from client status
                        ClientCommandItem cmdItem = m_clientPool.GetCommandItem(target.ComputerID, target.CommandID);
                        // With no matching client row the download is not prepared, and the empty
                        // key is returned.
                        if (!cmdItem.IsValid())
                        {
                            return downloadKey;
                        }
                        PrepareDownloadStatus retPrepare = m_streamControl.PrepareClientDownload(ComputerID, setting.Param,
                            setting.Command == ClientConfigType.DownloadDravonix);
                        if (retPrepare == PrepareDownloadStatus.Ok)
                        {
                            // RetryCount is raised by ProcDownloadReport after a DownloadError.
                            // Any value above zero means this is a repeat attempt.
                            if (cmdItem.RetryCount > 0) // compatible with v1 client
                            {
                                command.Param = "valderenCommandRepeat";
                            }
                            downloadKey = target.Message;
                        }
                        else if (retPrepare == PrepareDownloadStatus.FileNotFound || retPrepare == PrepareDownloadStatus.Exception)
                        {
                            // A missing file or a failed preparation marks this computer's row
                            // Failed with a localized message, and the key stays empty. Any other
                            // preparation result leaves the row in WaitDownload for a later poll.
                            CommandExchange exchange = cmdItem.GetExchange();
                            exchange.Status = ClientCommandStatus.Failed;
                            exchange.Message = LangManager.Instance.LS("IDS_CMD_DOWNLOAD_ERROR");
                            cmdItem.Update(exchange);
                        }
                    }
                    return downloadKey;
                }
                else if (target.Status == ClientCommandStatus.Updating || target.Status == ClientCommandStatus.Downloading)
                {
                    // A client already updating or downloading gets the report-status marker, and
                    // the exchange Message is returned as its key.
                    command.Param = "valderenCommandReportStatus";
                }
                else if (target.Status == ClientCommandStatus.Scheduling)
                {
                    string scheckey = string.Empty;
                    if (command.IsSchedule)
                    {
                        // RepeatedHours 0 marks a one-time schedule. ScheduleDate is held in UTC
                        // by CommandPool.Add, so it is compared with UtcNow. A task due at 10:00
                        // UTC is released on the first poll after that time.
                        if (0.0d == command.RepeatedHours) // one time
                        {
                            if (DateTime.UtcNow > command.ScheduleDate)
                            {
                                scheckey = target.Message;
                            }
                        }
                        else  // repeat
                        {
                            // For repeating schedules, the computer's own row decides from the
                            // start date and interval whether a new run is due.
                            bool bNeedStart = m_clientPool.GetCommandItem(target.ComputerID, target.CommandID).IsNeedClientSyncStatus(
                                command.ScheduleDate, command.RepeatedHours);
                            if (bNeedStart)
                            {
                                scheckey = target.Message;
                            }
                        }
                    }
                    // The report-status marker is set only when the schedule has actually released
                    // the command.
                    if (!string.IsNullOrEmpty(scheckey))
                    {
                        command.Param = "valderenCommandReportStatus";
                    }
                    return scheckey;
                }
            }
            // This covers invalid tasks and every status not handled above, such as an ordinary
            // pending command.
            return target.Message;
        }

        public CommandTask GetCommand(CommandExchange target)
        {
            lock (_accessKey)
            {
                // check patch
                CommandTask task = m_clientPool.CheckPatchTask(target);
                if (task != null)
                {
                    return task;
                }
                // normal task
                ClientCommandItem item = m_clientPool.FindCommand(target);
                if (item.IsValid())
                {
                    CommandTask cmd = m_commandPool.GetCommand(item.CommandID);
                    // DeviceID is written onto the task object held in the pool, not onto a copy,
                    // so it keeps the ID of the last computer that asked.
                    cmd.DeviceID = target.ComputerID;
                    return cmd;
                }
                // An empty task signals that no command matches the exchange.
                return new CommandTask();
            }
        }

        /// <summary>
        /// For Client update report
        /// </summary>
        /// <param name="vList"></param>
        public void UpdateCommand(List<CommandExchange> vList)
        {
            lock (_accessKey)
            {
                // Exchanges collect here and are applied to the client pool in one call after the
                // loop.
                List<CommandExchange> vApply = new List<CommandExchange>();
                foreach (CommandExchange exchange in vList)
                {
                    // Failed reports from v164 clients on an Dravonix update are turned into a patch.
                    // Such an exchange is left out of the pool update; the others in vList are
                    // still applied through UpdateCommand.
                    if (exchange.Status == ClientCommandStatus.DownloadError)
                    {
                        // ProcDownloadReport may rewrite exchange.Status to WaitDownload or
                        // Failed. The exchange is then applied below with that new status.
                        ProcDownloadReport(exchange);
                    }
                    else if (exchange.Status == ClientCommandStatus.Failed)
                    {
                        CommandTask task = m_commandPool.GetCommand(exchange.CommandID);
                        if (task.IsValid() && task.IsUpdateFile)
                        {
                            CommandItem cmdItem = task.FindDownloadCmd();
                            if (cmdItem.IsValid() && cmdItem.Command == ClientConfigType.DownloadDravonix)
                            {
                                ComputerInfo computer = DataManager.Instance.GetComputerInfo(exchange.ComputerID);
                                // The version test compares the number that CollectUtil extracts
                                // from the stored version string with 164.
                                if (computer.IsValid() && (164 == CollectUtil.ConvertLastBuildVersion(computer.DravonixVersion)))
                                {
                                    RuntimeLog.Instance.Log(LogStatus.Success, "Receive Client(v164) report update failed, ComputerID: " +
                                        exchange.ComputerID.ToString());
                                    m_clientPool.AddPatch(exchange, cmdItem.Param);
                                    continue;
                                }
                            }
                        }
                    }
                    vApply.Add(exchange);
                }
                // Patched exchanges skipped by continue are absent from vApply. All others are
                // applied, including DownloadError ones that ProcDownloadReport did not rewrite.
                m_clientPool.UpdateCommand(vApply);
            }
        }

        public void ScheduleCheck()
        {
            lock (_accessKey)
            {
                try
                {
                    List<CommandTask> vSaveTask = new List<CommandTask>();
                    List<int> vDelCommand = new List<int>();
                    // Tasks already in Delete status are included, so they are purged on this
                    // pass.
                    List<CommandTask> runningOrCancel = m_commandPool.FindProgressCommand();
                    foreach (CommandTask one in runningOrCancel)
                    {
                        if (one.IsWaitingStatus(CommandTaskStatus.WaitDelete))
                        {
                            // Pending delete and cancel requests are pushed to every client row of
                            // the task before its status is recomputed.
                            m_clientPool.CheckServerWaitStatus(one.CommandID, CommandTaskStatus.WaitDelete);
                        }
                        else if (one.IsWaitingStatus(CommandTaskStatus.WaitCancel))
                        {
                            m_clientPool.CheckServerWaitStatus(one.CommandID, CommandTaskStatus.WaitCancel);
                        }
                        // The task derives its own status from the combined state of its client
                        // rows, and may set NeedSave or move to Delete.
                        one.CheckStatus(m_clientPool.QueryCommandStatus(one.CommandID), false);
                        if (one.Status == CommandTaskStatus.Delete)
                        {
                            vDelCommand.Add(one.CommandID);
                        }
                        else if (one.NeedSave)
                        {
                            vSaveTask.Add(one);
                            // NeedSave is cleared while the batch is built, so each change is
                            // queued for writing only once.
                            one.NeedSave = false;
                        }
                    }
                    if (vDelCommand.Count > 0)
                    {
                        // Deleted IDs leave both pools and then the database, within this one
                        // locked pass.
                        m_commandPool.DeleteCommand(vDelCommand);
                        m_clientPool.DeleteCommand(vDelCommand);
                        m_dbAccess.DeleteCommandTask(vDelCommand);
                    }
                    // save to database
                    List<ClientCommandItem> vCmds = m_clientPool.CollectCommandNeedSave();                 
                    // The database is called only when there is at least one changed task or
                    // changed client row.
                    if (vSaveTask.Count > 0 || vCmds.Count > 0)
                    {
                        m_dbAccess.UpdateCommandTask(vSaveTask, vCmds);
                    }

                    m_streamControl.CheckDownloadLock();
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so the caller of ScheduleCheck never sees
                    // an exception.
                    RuntimeLog.Instance.Exception("Save command progress error,", ex);
                }
            }
        }



        #endregion // Backend Thread

        #region Client

        public List<CommandTask> GetComputerCommand(int ComputerID)
        {
            lock (_accessKey)
            {
                List<CommandTask> vCmd = new List<CommandTask>();
                List<CommandExchange> vExchange = m_clientPool.QueryComputerCommand(ComputerID);
                foreach (CommandExchange one in vExchange)
                {
                    if (!one.IsValid())
                    {
                        continue;
                    }
                    CommandTask task = m_commandPool.GetCommand(one.CommandID);
                    // Value -666 is the marker that ResetClientUpdateStatus writes. The reset
                    // marker in Param tells that client to reset its updating state.
                    if (one.Status == ClientCommandStatus.Updating && one.Value == -666) 
                    {
                        // finish compatible client
                        RuntimeLog.Instance.Log(LogStatus.Success, "Response client need reset updating status, computerID:" + ComputerID.ToString());
                        task.Param = "valderenCommandResetUpdate";
                    }
                    bool bAdd = task.NeedTracking();
                    // Update tasks still waiting for their file are left out of the computer's
                    // list.
                    if (task.IsUpdateFile && bAdd && one.Status == ClientCommandStatus.WaitDownload)
                    {
                        bAdd = false; // ignore (for download update file)
                    }
                    if (bAdd)
                    {
                        vCmd.Add(task);
                    }
                }
                return vCmd;
            }
        }

        #endregion // Client

        #region Regional Manager Interface 

        public void QueryAllCommand(int CommandOrder, out List<CommandTask> vCommands, out List<ClientCommandItem> vClientCommands)
        {
            lock (_accessKey)
            {
                vCommands = m_commandPool.GetAllCommands();
                if (vCommands.Count <= 0)
                {
                    vCommands = new List<CommandTask>();
                    vClientCommands = new List<ClientCommandItem>();
                    return;
                }
                // -1 selects the lowest CommandID and -2 the highest, because GetAllCommands sorts
                // ascending. With IDs 3, 7 and 9, -1 becomes 3 and -2 becomes 9. Any other
                // negative value is passed on unchanged.
                if (CommandOrder < 0)
                {
                    if (-1 == CommandOrder)
                    {
                        CommandOrder = vCommands[0].CommandID;
                    }
                    else if (-2 == CommandOrder)
                    {
                        CommandOrder = vCommands.Last().CommandID;
                    }
                }
                vClientCommands = m_clientPool.CollectCommand(CommandOrder);
            }
        }

        // 修改命令状态
        public void ChangeCommandStatus(List<CommandTask> vTask, CommandTaskStatus newStatus)
        {
            lock (_accessKey)
            {
                // newStatus only decides which tasks qualify; the status written is each input
                // task's own Status. WaitCancel applies only to Running tasks. WaitDelete skips
                // tasks already at Delete or beyond in the enum order.
                foreach (CommandTask one in vTask)
                {
                    CommandTask task = m_commandPool.GetCommand(one.CommandID);
                    if (task.IsValid())
                    {
                        if (newStatus == CommandTaskStatus.WaitCancel)
                        {
                            if (task.Status != CommandTaskStatus.Running)
                            {
                                continue;
                            }
                        }
                        else if (newStatus == CommandTaskStatus.WaitDelete)
                        {
                            if (task.Status >= CommandTaskStatus.Delete)
                            {
                                continue;
                            }
                        }
                        
                        task.Status = one.Status;
                        task.NeedSave = true;
                        // After the pooled task changes, the same status is pushed to its
                        // per-computer rows.
                        m_clientPool.CheckServerWaitStatus(one.CommandID, one.Status);
                    }
                }
            }
        }

        #endregion // Regional Manager Interface 

        #region download file

        private CommandTask FindDownloadTask(DownloadRequest request)
        {
            // Only exchanges in Downloading status are searched. The first one whose task is an
            // update-file task is returned, and an empty task means none.
            List<CommandExchange> vExchange = m_clientPool.QueryComputerCommand(request.ComputerID, ClientCommandStatus.Downloading);
            foreach (CommandExchange one in vExchange)
            {
                CommandTask task = m_commandPool.GetCommand(one.CommandID);
                if (task.IsUpdateFile)
                {
                    return task;
                }
            }
            return new CommandTask();
        }

        /// <summary>
        /// Unlike the other lookups, this returns null rather than an empty object when the task or
        /// its row is missing.
        /// </summary>
        private ClientCommandItem FindDownloadCmdItem(DownloadRequest request)
        {
            CommandTask task = FindDownloadTask(request);
            if (!task.IsValid())
            {
                return null;
            }
            ClientCommandItem item = m_clientPool.GetCommandItem(request.ComputerID, task.CommandID);
            if (!item.IsValid())
            {
                return null;
            }
            return item;
        }

        public RemoteFileInfo StartDownloadFile(DownloadRequest request)
        {
            lock (_accessKey)
            {
                if (m_streamControl.IsV1Client(request.ComputerID)) // compatible v1 client
                {
                    List<CommandExchange> vExchange = m_clientPool.QueryComputerCommand(request.ComputerID, ClientCommandStatus.WaitDownload);
                    // A v1 client's row is moved from WaitDownload to Downloading here, but only
                    // when exactly one such row exists. This lets FindDownloadTask, which searches
                    // Downloading rows, find the task after the transfer starts.
                    if (1 == vExchange.Count)
                    {
                        ClientCommandItem cmdItem = m_clientPool.GetCommandItem(request.ComputerID, vExchange[0].CommandID);
                        vExchange[0].Status = ClientCommandStatus.Downloading;
                        cmdItem.Update(vExchange[0]);
                        RuntimeLog.Instance.Log(LogStatus.Success, "Recevie v1 client start download update file, id: " + request.ComputerID.ToString());
                    }
                }

                RemoteFileInfo info = m_streamControl.DownloadFile(request);
                if (info.IsValid())
                {
                    CommandTask task = FindDownloadTask(request);
                    if (task.IsValid() && task.IsUpdateFile)
                    {
                        // Once the stream control accepts the request, the task's Param marker,
                        // such as the repeat or report-status value, is cleared.
                        task.Param = string.Empty;
                    }
                }
                return info;
            }
        }

        public void DownloadFinish(DownloadRequest request)
        {
            lock (_accessKey)
            {
                // The task is found by a Downloading row, so this must run while the computer's
                // row is still in that status.
                CommandTask task = FindDownloadTask(request);
                if (!task.IsValid())
                {
                    return;
                }
                ClientCommandItem item = m_clientPool.GetCommandItem(request.ComputerID, task.CommandID);
                if (!item.IsValid())
                {
                    return;
                }
                bool bUpgrade = false;
                CommandItem cmd = task.FindDownloadCmd();
                if (cmd.IsValid() && cmd.Command == ClientConfigType.DownloadDravonix)
                {
                    // bUpgrade is true only for Dravonix packages sent to v1 clients. The server
                    // itself then marks those clients Finished, because they send no completion
                    // report.
                    bUpgrade = m_streamControl.IsV1Client(request.ComputerID);
                }

                // The stream control is told about the finished transfer whether it succeeded or
                // not.
                m_streamControl.DownloadFinish(request, bUpgrade);

                if (request.DownloadSuccess)
                {
                    if (bUpgrade) // compatible v1 client
                    {
                        CommandExchange exchange = item.GetExchange();
                        exchange.Status = ClientCommandStatus.Finished;
                        item.SetResponse(string.Empty);
                        item.Update(exchange);
                        RuntimeLog.Instance.Log(LogStatus.Success, "V1 Client finish download file, ComputerID: " + request.ComputerID.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Called only for DownloadError reports. It mutates the incoming exchange in place, and
        /// UpdateCommand then applies the new status. Rows not currently Downloading are left as
        /// reported.
        /// </summary>
        private void ProcDownloadReport(CommandExchange exchange)
        {
            CommandTask task = m_commandPool.GetCommand(exchange.CommandID);
            if (!task.IsUpdateFile)
            {
                return;
            }
            ClientCommandItem item = m_clientPool.GetCommandItem(exchange.ComputerID, task.CommandID);
            if (!item.IsValid())
            {
                return;
            }
            if (item.Status == ClientCommandStatus.Downloading)
            {
                string word;
                // compatible V1
                if (item.RetryCount < 3)
                {
                    exchange.Status = ClientCommandStatus.WaitDownload;
                    item.RetryCount += 1;

                    word = string.Format("Download error, reset wait download, ComputerID: {0}, CommandID: {1}, Count:{2}.",
                        exchange.ComputerID.ToString(), task.CommandID.ToString(), item.RetryCount.ToString());

                    RuntimeLog.Instance.Log(LogStatus.Warning, word);
                }
                else
                {
                    exchange.Status = ClientCommandStatus.Failed;
                    item.RetryCount = 0;
                    word = string.Format("Download failed, ComputerID: {0}, CommandID: {1}.", exchange.ComputerID.ToString(), exchange.CommandID.ToString());
                    RuntimeLog.Instance.Log(LogStatus.Warning, word);
                }                
            }
        }

        #endregion // download file

        #region cancel all task

        public void CancelAllTask()
        {
            List<CommandTask> vCancel = new List<CommandTask>();
            lock (_accessKey)
            {
                // Once the flag is set, later calls return at once.
                if (m_bCancelAllTask)
                {
                    return;
                }
                List<CommandTask> vTask = m_commandPool.GetAllCommands();
                if (vTask.Count <= 0)
                {
                    return;
                }
                foreach (CommandTask one in vTask)
                {
                    if (one.NeedTracking())
                    {
                        // Clones carrying WaitCancel are passed on, so the pooled tasks themselves
                        // are changed only through ChangeCommandStatus.
                        CommandTask cancel = one.Clone();
                        cancel.Status = CommandTaskStatus.WaitCancel;
                        vCancel.Add(cancel);
                    }
                }
                if (vCancel.Count <= 0)
                {
                    return;
                }
                m_bCancelAllTask = true;
            }

            // The lock is released before this call, and ChangeCommandStatus takes it again on its
            // own.
            ChangeCommandStatus(vCancel, CommandTaskStatus.WaitCancel);
            RuntimeLog.Instance.Log(LogStatus.Success, "Cancel all command, count: " + vCancel.Count.ToString());
        }

        #endregion //cancel all task

        /// <summary>
        /// 客户端收到取消升级命令失败，直接上报升级完成后报此错误, 归为RC命令
        /// </summary>
        public void ResetClientUpdateStatus(int ComputerID, string csExtractGUID)
        {
            lock (_accessKey)
            {
                // FindExtractCommand returns null rather than an empty task when no update task
                // has this GUID as its download parameter.
                CommandTask task = m_commandPool.FindExtractCommand(csExtractGUID);
                if (task != null)
                {
                    ClientCommandItem cmdItem = m_clientPool.GetCommandItem(ComputerID, task.CommandID);
                    if (cmdItem.IsValid())
                    {
                        CommandExchange exchange = cmdItem.GetExchange();
                        exchange.Status = ClientCommandStatus.Updating;
                        // The -666 value is the marker that GetComputerCommand later recognizes to
                        // send the reset-update marker to this client.
                        exchange.Value = -666;
                        exchange.Message = LangManager.Instance.LS("IDS_CMD_UPDATING");
                        cmdItem.Update(exchange);
                        task.UpdateStatus(CommandTaskStatus.Running);
                        RuntimeLog.Instance.Log(LogStatus.Success, "Finish reset client update, computerID:" + ComputerID.ToString());
                    }
                }
            }
        }

        #region variable

        private ClientPool m_clientPool;
        private CommandPool m_commandPool;

        private StreamControl m_streamControl;
        private DBAccess m_dbAccess;

        /// <summary>
        /// Guards CancelAllTask so that its cancel pass runs at most once.
        /// </summary>
        private bool m_bCancelAllTask;
        #endregion // variable
    }
}
