/*
 * Tracks remote commands for one computer through a lazily created singleton. Tasks live in a
 * CommandPool, this computer's per-command status lives in a ClientCommandPack, and non-update
 * commands run through CommandExecute. Initial or ResetCommand binds a HardwareSampler and loads
 * stored commands from its database. Server packets then enter through ReceivedListener or
 * PacketVerified, which may fetch one new command, step each command returned by the pack through
 * its status machine in TrackCommand, then persist and report changed items in SaveCommand. Public
 * methods take _trackKey and the private ones assume it is held; failures are staged in
 * m_lastError and sent by FeedbackErrorMessage.
 */
using System;
using System.Linq;
using valderen.Dravonix;
using valderen.Dravonix.DB;
using valderen.Dravonix.Task;
using valderen.Dravonix.Remote;
using System.Collections.Generic;
using LanguagePack;
using valderen.Hardware;
using System.Runtime.Serialization;
using ClientAP.Task;
using ClientAP.Hardware;

namespace ClientAP.Alarm
{
	public class CommandTracker
    {
        /// <summary>
        /// Only the Instance getter assigns this. ResetCommand rebuilds the members inside the
        /// existing instance rather than replacing it.
        /// </summary>
        static CommandTracker instance = null;
        /// <summary>
        /// _accessKey guards creation of the instance and the two update flags, while _trackKey
        /// guards all command state. VerifyPacket reads RemoteUpdating while holding _trackKey, so
        /// the nesting order is _trackKey first, then _accessKey.
        /// </summary>
        private static readonly object _accessKey = new object();
        private static readonly object _trackKey = new object();

        public static CommandTracker Instance
        {
            get
            {
                // Because every read takes the lock, two first callers cannot each construct a
                // tracker. The constructor, and with it CreateResource, runs under this lock.
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new CommandTracker();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Holds commands as received from the server, looked up by ID or GUID. It is paired with
        /// m_clientPack, which holds this computer's status for the same command IDs.
        /// </summary>
        CommandPool m_commandPool;
        CommandExecute m_execute;
        /// <summary>
        /// Staging slot for the last failure. ExecuteCommand, CheckScheduleCommand or
        /// _SetCommandFailed fill it, and FeedbackErrorMessage sends and clears it.
        /// </summary>
        CommandError m_lastError;
        ClientCommandPack m_clientPack;

        /// <summary>
        /// Set by _UpdateDevice and null until Initial, UpdateDevice or ResetCommand runs. It
        /// supplies the computer ID, the database, firmware versions and battery readings.
        /// </summary>
        HardwareSampler m_computer;

        /// <summary>
        /// Set when an update enters Updating, through ExecuteCommand or UpdateCommandStatus. While
        /// it is set, CheckUpdateProgress reports Updating without inspecting the firmware;
        /// LeaveUpdating exposes the inverse of this flag.
        /// </summary>
        bool m_bEnterUpdating;
        /// <summary>
        /// When true, VerifyPacket skips fetching and tracking commands but still saves.
        /// </summary>
        bool m_bRemoteUpdating;

        /// <summary>
        /// Width in minutes of the window in which a scheduled command may fire. With 1, a run
        /// happens only while the clock is less than one minute from the target.
        /// </summary>
        double m_scheduleRange = 1;
        /// <summary>
        /// These localized texts are filled by OnChangeLanguage and stay empty strings until the
        /// first language event reaches this tracker.
        /// </summary>
        string m_csScheduleCount = string.Empty;
        string m_csRestartClient = string.Empty;
        string m_csUpdating = string.Empty;

        private CommandTracker()
        {
            CreateResource();
        }

        /// <summary>
        /// Builds empty containers. ResetCommand calls this after ReleaseResource, which drops
        /// every command held in memory.
        /// </summary>
        private void CreateResource()
        {
            m_commandPool = new CommandPool();
            m_clientPack = new ClientCommandPack();
            m_execute = new CommandExecute();
            m_lastError = new CommandError();
        }

        private void ReleaseResource()
        {
            m_commandPool = null;
            m_clientPack = null;
            m_execute = null;
            m_lastError = null;
        }

        /// <summary>
        /// Inverted view of m_bEnterUpdating. Setting LeaveUpdating to true clears the flag, so the
        /// next CheckUpdateProgress inspects the installed firmware.
        /// </summary>
        public bool LeaveUpdating
        {
            get
            {
                lock (_accessKey)
                {
                    return !m_bEnterUpdating;
                }
            }
            set
            {
                lock (_accessKey)
                {
                    m_bEnterUpdating = !value;
                }
            }
        }

        public bool RemoteUpdating
        {
            get
            {
                lock (_accessKey)
                {
                    return m_bRemoteUpdating;
                }
            }
            set
            {
                lock (_accessKey)
                {
                    m_bRemoteUpdating = value;
                }
            }
        }

        /// <summary>
        /// Binds the computer, then loads stored commands from its database. VerifyPacket, the
        /// database helpers and the firmware checks read m_computer, which stays null until this or
        /// UpdateDevice runs.
        /// </summary>
        public void Initial(HardwareSampler computer)
        {
            lock (_trackKey)
            {
                _UpdateDevice(computer, false);
                LoadData(computer.GetDatabase());
            }
        }

        /// <summary>
        /// Passing bReset as true resynchronizes server time before rebinding. That changes the
        /// clock CheckScheduleCommand compares against.
        /// </summary>
        public void UpdateDevice(HardwareSampler computer, bool bReset = false)
        {
            lock (_trackKey)
            {
                _UpdateDevice(computer, bReset);
            }
        }

        private void _UpdateDevice(HardwareSampler computer, bool bReset = false)
        {
            if (bReset)
            {
                ServerTime.Instance.SyncServerTime();
            }

            // Both the executor and the client pack are rebound to the new computer. LoadData
            // compares stored items against the pack's computer ID set here.
            m_computer = computer;
            m_execute.SetupComputer(computer);
            m_clientPack.Initial(computer.Info.ComputerID);
        }

        /// <summary>
        /// Discards all in-memory commands and statuses, then reloads them from the database. Any
        /// change that SaveCommand has not yet written is lost.
        /// </summary>
        public void ResetCommand(HardwareSampler computer)
        {
            lock (_trackKey)
            {
                ReleaseResource();
                CreateResource();

                _UpdateDevice(computer, false);
                LoadData(computer.GetDatabase());
            }
        }

        /// <summary>
        /// Subscribes OnChangeLanguage. Until an event arrives, the schedule-count prefix, the
        /// restart text and the updating text are empty strings.
        /// </summary>
        public void ConnectLanguage()
        {
            LanguagePack.LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            // The ': ' suffix makes this a prefix: CheckScheduleCommand appends the run count, so
            // a count of 3 gives the localized label followed by ': 3'.
            m_csScheduleCount = ChangeEvent.Link.LS("IDS_DLG_REPEAT_COUNT") + ": ";
            m_csRestartClient = ChangeEvent.Link.LS("IDS_MSG_START_UPGRADE_CLIENT");
            m_csUpdating = ChangeEvent.Link.LS("IDS_CMD_UPDATING");
        }

        /// <summary>
        /// Fills the pool and the client pack from stored rows. An exception is logged and
        /// swallowed, so rows loaded before it stay loaded and the rest are missing.
        /// </summary>
        void LoadData(DBAccess db)
        {
            try
            {
                List<CommandTask> vTaskList;
                List<ClientCommandItem> vClientList;

                db.LoadCommands(out vTaskList, out vClientList);

                foreach (CommandTask cmd in vTaskList)
                {
                    m_commandPool.LoadCommand(cmd);
                }

                foreach (ClientCommandItem client in vClientList)
                {
                    // A stored item for a different computer ID re-initializes the pack with that
                    // ID before the item is loaded into it.
                    if (client.ComputerID != m_clientPack.ComputerID)
                    {
                        m_clientPack.Initial(client.ComputerID);
                    }
                    
                    m_clientPack.Load(client);
                }
            }
            catch (Exception exp)
            {
                RuntimeLog.Instance.Exception("Load command data error,", exp);
            }
        }

        /// <summary>
        /// Entry point for a packet from the server. It may fetch the command named in the packet
        /// before tracking.
        /// </summary>
        public void ReceivedListener(RemotePack pack)
        {
            VerifyPacket(pack);
        }

        /// <summary>
        /// Entry point without a packet: it only tracks and saves.
        /// </summary>
        public void PacketVerified()
        {
            VerifyPacket();
        }

        private void VerifyPacket(RemotePack pack = null)
        {
            lock (_trackKey)
            {
                // When the client pack reports itself invalid, nothing is tracked or saved in this
                // pass.
                if (!m_clientPack.IsValid())
                {
                    return;
                }

                // While a remote update runs, new server commands are neither fetched nor stepped,
                // but SaveCommand still flushes pending items.
                if (!RemoteUpdating)
                {
                    if (pack != null)
                    {
                        CheckDownloadCommand(pack);
                    }

                    TrackCommand();
                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Warning, "Process remote update command, skip track command from the server.");
                }

                SaveCommand();
            }
        }

        private void CheckDownloadCommand(RemotePack pack)
        {
            // Only a packet carrying a command key triggers a query. The key goes out as the
            // Message of a CommandExchange, together with this computer's ID.
            if (!string.IsNullOrEmpty(pack.LastCommandKey))
            {
				// No server query is attempted when the client connection is invalid or has no
				// Collect channel.
				if (!OClient.Instance.CheckValid ())
				{
					return;
				}

				IonyxCollect collect = OClient.Instance.Collect;
				if (collect == null)
				{
					return;
				}

                try
                {
                    CommandExchange exc = new CommandExchange();
                    exc.ComputerID = m_computer.Info.ComputerID;
                    exc.Message = pack.LastCommandKey;

                    CommandTask cmd = collect.QueryRemoteCommand(exc);
                    // With bFromSync false, a command that already exists is only logged, and a
                    // new update command starts from a plain Add rather than from the package's
                    // stored status.
                    CompareLocalCommand(cmd, false);
                }
                catch (SerializationException e)
                {
                    // A SerializationException is only logged; any other error is also handed to
                    // OClient.TakeExecption.
                    RuntimeLog.Instance.Exception("The client receives known command,", e);
                }
                catch (Exception e)
                {
                    RuntimeLog.Instance.Exception("The client query remote command failed,", e);
					OClient.Instance.TakeExecption(e);
                }
            }
        }

        private void TrackCommand()
        {
            // Each entry carries a command ID and this computer's current status for it. That
            // status chooses the step below and is then overwritten with newStatus.
            List<CommandExchange> vList = m_clientPack.QueryCommand();
            foreach (CommandExchange item in vList)
            {
                CommandTask cmd = m_commandPool.GetCommand(item.CommandID);
                ClientCommandItem cmdItem = m_clientPack.GetCommandItem(item.CommandID);

                // This stays Default wherever no step decides anything, for example a Downloading
                // item or an unfinished download. That Default is then written back below.
                ClientCommandStatus newStatus = ClientCommandStatus.Default;
                
                // Update-file commands move from WaitDownload to Downloading, then, once the
                // download is finished, to execution, WaitConfirm or Updating. The final firmware
                // check happens in CheckUpdateProgress.
                if (cmd.IsUpdateFile)
                {
                    if (item.Status == ClientCommandStatus.WaitDownload)
                    {
                        CommandItem downloadCmd = cmd.FindDownloadCmd();
                        if (downloadCmd.IsValid())
                        {
                            // The download starts only while the server connection is valid;
                            // otherwise newStatus stays Default.
                            if (OClient.Instance.CheckValid())
                            {
                                newStatus = ClientCommandStatus.Downloading;
                                UpgradeHelper.Instance.StartDownload(m_computer.Info.ComputerID, cmd.CommandID, downloadCmd.Param);
                            }
                            else
                            {
                                RuntimeLog.Instance.Log(LogStatus.Warning, "Connect server failed, skip download task, command id: " + cmd.CommandID.ToString());
                            }
                        }
                        else
                        {
                            RuntimeLog.Instance.Log(LogStatus.Warning, "Find download command error, skip download task, command id: " + cmd.CommandID.ToString());
                        }
                    }
                    else if (item.Status == ClientCommandStatus.Downloading)
                    {
						// This only polls the download. Completion arrives through
						// UpdateDownloadProgress, which sets DownloadFinish or DownloadError.
						if (OClient.Instance.CheckValid())
						{
							UpgradeHelper.Instance.CheckDownloading(cmd.CommandID);
						}
                    }
                    else if (item.Status == ClientCommandStatus.Updating)
                    {
                        newStatus = CheckUpdateProgress(cmd, cmdItem);
                    }
                    else if (item.Status == ClientCommandStatus.WaitConfirm)
                    {
                        newStatus = CheckUserConfirm(cmd);
                    }
                    else
                    {
                        // For any other status, the command is executed, directly or through the
                        // schedule check, only once the pack reports its download finished.
                        if (m_clientPack.IsDownloadFinish(item.CommandID))
                        {
                            if (cmd.IsSchedule)
                            {
                                newStatus = CheckScheduleCommand(cmd);
                            }
                            else
                            {
                                newStatus = ExecuteCommand(cmd);
                            }
                        }
                    }
                }
                else
                {
                    // Non-update commands skip the download stages. A pending confirmation is
                    // rechecked, scheduled commands go through the schedule window, and the rest
                    // run at once.
                    if (item.Status == ClientCommandStatus.WaitConfirm)
                    {
                        newStatus = CheckUserConfirm(cmd);
                    }
                    else if (cmd.IsSchedule)
                    {
                        newStatus = CheckScheduleCommand(cmd);
                    }
                    else
                    {
                        newStatus = ExecuteCommand(cmd);
                    }
                }

                // The exchange taken from the pack item is given the new status and handed back to
                // the pack through Update.
                CommandExchange exchange = cmdItem.GetExchange();
                exchange.Status = newStatus;

                m_clientPack.Update(exchange);

				// These outcomes send whatever m_lastError currently holds to the server and then
				// clear it.
				if (newStatus == ClientCommandStatus.Failed ||
					newStatus == ClientCommandStatus.ScheduleExpired || 
					newStatus == ClientCommandStatus.DownloadError)
                {
                    FeedbackErrorMessage();
                }
            }
        }

        private void FeedbackErrorMessage()
        {
            // Resets after sending, so a later failure does not resend this one.
            Alarm2Tracker.Instance.SendEventToServer(m_lastError.CmdType, m_lastError.Response);
            m_lastError.Reset();
        }

        private ClientCommandStatus CheckScheduleCommand(CommandTask cmd)
        {
            // Returns Scheduling while the command should be polled again, the result of
            // ExecuteCommand when a one-shot run fires, or ScheduleExpired / Failed with
            // m_lastError filled for the caller to report.
            ClientCommandStatus status = ClientCommandStatus.Scheduling;
						
			// Schedule times are compared in server time. A zero-tick result leaves the command
			// Scheduling until the next pass.
			DateTime dtNow = ServerTime.Instance.ToServerTime (DateTime.Now);
			if (dtNow.Ticks == 0)
			{
				return status;
			}

			ClientCommandItem cItem = m_clientPack.GetCommandItem(cmd.CommandID);

            // A positive ScheduleDate holds everything back until that date has passed. A
            // ScheduleDate of zero ticks skips this delay.
            if (cmd.ScheduleDate.Ticks > 0)
            {
                //Delay schedule
                if (dtNow <= cmd.ScheduleDate)
                {
                    return status;
                }

                // Update-file commands may be scheduled to run once but not to repeat. The failure
                // text and type are staged for the caller to report.
                if (cmd.IsUpdateFile && cmd.RepeatedHours > 0)
                {
                    m_lastError.Response = "Update function don't support schedule with repeated hours";
                    m_lastError.CmdType = AlertMessageType.CMD_COMMAND_ERROR;
                    return ClientCommandStatus.Failed;
                }
            }

            if (cmd.RepeatedHours == 0)
            {
                //Execute once or expired
                if (cItem.LastExecuteTime.Ticks == 0)
                {
					// A once-only command runs only if it has never run and the clock is within
					// m_scheduleRange minutes of ScheduleDate. Example: target 10:00 and now
					// 10:00:40 gives 0.67 minutes, so it runs; now 10:02 gives 2 minutes, so it
					// expires.
					if (Math.Abs((dtNow - cmd.ScheduleDate).TotalMinutes) < m_scheduleRange)
					{
						cItem.LastExecuteTime = dtNow;

						status = ExecuteCommand(cmd);
						cItem.NeedSave = true;
						RuntimeLog.Instance.Log(LogStatus.Default, "Schedule once command, id: " + cmd.CommandID.ToString());
						return status;
					}
                }
                
                // Reached when the once-only command has already run or its window has passed. A
                // ScheduleDate of zero ticks lands here too, because its distance from now is far
                // larger than the window.
                status = ClientCommandStatus.ScheduleExpired;
                m_lastError.Response = LangManager.Instance.LS("IDS_CMD_EXPIRED");
                m_lastError.CmdType = AlertMessageType.CMD_EXPIRED;
            }
            else if(cmd.RepeatedHours > 0)
            {
                //Execute repeated
                if (cItem.LastExecuteTime.Ticks > 0)
                {
					// Prevents a second run inside the same window: within m_scheduleRange minutes
					// of the last run, nothing happens.
					if (Math.Abs((dtNow - cItem.LastExecuteTime).TotalMinutes) < m_scheduleRange)
					{
						return status;
					}
                }

                // The interval in minutes is raised to at least twice the window. With a window of
                // 1, any interval under 2 minutes becomes 2.
                double totalMins = cmd.RepeatedHours * 60;
                if (totalMins < (m_scheduleRange * 2))
                {
                    totalMins = (m_scheduleRange * 2);
                }

				// IEEERemainder rounds the quotient to the nearest integer, so the result lies
				// between minus and plus half the interval. Example: interval 120 and now 240.5
				// minutes after ScheduleDate gives 0.5, which fires; 239.5 minutes gives -0.5,
				// which does not.
				double div = Math.IEEERemainder(Math.Abs((dtNow - cmd.ScheduleDate).TotalMinutes), totalMins);
                if (div > 0 && div < m_scheduleRange)
                {
                    cItem.LastExecuteTime = dtNow;

                    // The returned status stays Scheduling whatever ExecuteCommand returns, so the
                    // command remains on the schedule path. The run count kept in Value is shown
                    // after the localized prefix.
                    if (ExecuteCommand(cmd) == ClientCommandStatus.Finished)
                    {
                        status = ClientCommandStatus.Scheduling;
                    }

                    cItem.Value += 1;
                    cItem.SetResponse(m_csScheduleCount + cItem.Value.ToString());
                    RuntimeLog.Instance.Log(LogStatus.Default, "Schedule repeated command, id: " + cmd.CommandID.ToString());
                }
            }
            
            return status;
        }

        private ClientCommandStatus CheckUserConfirm(CommandTask cmd)
        {
            // A pending confirmation is retried by executing again once more than 60 minutes have
            // passed since LastConfirmTime. ExecuteCommand sets that time in UTC when it enters
            // WaitConfirm on the update path.
            if ((DateTime.UtcNow - cmd.LastConfirmTime).TotalMinutes > 60)
            {
                return ExecuteCommand(cmd);
            }

            return ClientCommandStatus.WaitConfirm;
        }

        private ClientCommandStatus ExecuteCommand(CommandTask cmd)
        {
            ClientCommandStatus newStatus = ClientCommandStatus.Default;
            // The update path is taken only when the command has a valid download step and the
            // pack reports that download finished. Everything else goes to CommandExecute.
            CommandItem downloadCmd = cmd.FindDownloadCmd();

            if (downloadCmd.IsValid() && m_clientPack.IsDownloadFinish(downloadCmd.CommandID))
            {
                string csResponse = string.Empty;

                // An invalid setting means the download step did not map to a firmware type, or
                // the package failed its content check.
                UpdateSetting upSetting = CheckUpdateSetting(downloadCmd);
                if (upSetting.IsValid())
                {
                    // A platform mismatch returns false after _SetCommandFailed has staged the
                    // reason. newStatus then stays Default and is turned into Failed below.
                    if (CheckUpdatePlatform(upSetting, cmd.CommandID))
                    {
                        RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Pass check update platform, command value: {0}.", downloadCmd.Value));

                        // CMD_UPDATE_ALWAYS forces the update unless the client build already
                        // matches. A false result here records Finished with a same-version note.
                        if (!CheckFirmwareVersionNeedChanged(upSetting, cmd.CommandID, (downloadCmd.Value == (int)ClientConfigType.CMD_UPDATE_ALWAYS)))
                        {
                            //Skip update
                            newStatus = ClientCommandStatus.Finished;
                            csResponse = "The firmware version is the same";
                        }
                        else if (CheckCapacityForUpdate(upSetting))
                        {
                            // CMD_UPDATE_ASK_UPDATE makes firmware types ask the user first, and
                            // other values get a countdown. For the client package the value has
                            // no effect.
                            bool bConfrim = (downloadCmd.Value == (int)ClientConfigType.CMD_UPDATE_ASK_UPDATE);

                            ClientCommandStatus remoteStatus = StartRemoteUpdate(cmd, upSetting, bConfrim);
                            if (remoteStatus == ClientCommandStatus.WaitConfirm)
                            {
                                // Stamping LastConfirmTime starts the 60-minute wait in
                                // CheckUserConfirm before the update is attempted again.
                                cmd.LastConfirmTime = DateTime.UtcNow;

                                newStatus = ClientCommandStatus.WaitConfirm;
                                if (bConfrim)
                                {
                                    csResponse = LangManager.Instance.LS("IDS_CMD_WAIT_CONFIRM");
                                }
                                else
                                {
                                    csResponse = LangManager.Instance.LS("IDS_CMD_WAIT_COUNT_DOWN");
                                }
                            }
                            else if (remoteStatus == ClientCommandStatus.Updating)
                            {
                                newStatus = ClientCommandStatus.Updating;
                                csResponse = m_csUpdating;
                                // Marks the tracker as mid-update, so CheckUpdateProgress returns
                                // Updating until LeaveUpdating is set to true.
                                m_bEnterUpdating = true;
                            }
                        }
                        else
                        {
                            // Low battery is handled like a pending confirmation. The item waits
                            // and CheckUserConfirm re-executes it after an hour, with the average
                            // capacity shown in the response.
                            cmd.LastConfirmTime = DateTime.UtcNow;

                            newStatus = ClientCommandStatus.WaitConfirm;
                            csResponse = string.Format(LangManager.Instance.LS("IDS_CMD_UPDATE_LOW_POWER"), m_computer.Monitor.AvgHostCapacity.ToString());
                        }

                        RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Execute update task, Status: {0}, Response: {1}.", newStatus.ToString(), csResponse));
                    }
                }
                else
                {
                    // The checksum message is staged in m_lastError. newStatus stays Default and
                    // is turned into Failed below.
                    csResponse = "Package content checksum error!";
                    m_lastError.CmdType = AlertMessageType.CMD_COMMAND_ERROR;
                    m_lastError.Response = csResponse;
                }

                if (!string.IsNullOrEmpty(csResponse))
                {
                    _SetCommandItemResponse(cmd.CommandID, csResponse);
                }

                // Any path on the update branch that set no status, such as a platform mismatch or
                // a bad package, ends as Failed so the caller reports it.
                if (newStatus == ClientCommandStatus.Default)
                {
                    newStatus = ClientCommandStatus.Failed;
                }     
            }
            else if (_RunCommand(cmd))
            {
                newStatus = ClientCommandStatus.Finished;
            }
            else
            {
                // CommandExecute reports its own failure. A WaitConfirm from it is not treated as
                // a failure and leaves m_lastError untouched.
                string csError = m_execute.LastError.Response;
           
                if (m_execute.LastError.WaitConfirm)
                {
                    newStatus = ClientCommandStatus.WaitConfirm;
                    csError = LangManager.Instance.LS("IDS_CMD_WAIT_CONFIRM");
                }
                else
                {
                    m_lastError.CmdType = m_execute.LastError.CmdType;
                    m_lastError.Response = m_execute.LastError.Response;
                    csError = m_lastError.Response;
                    newStatus = ClientCommandStatus.Failed;
                }

                if (!string.IsNullOrEmpty(csError))
                {
                    _SetCommandItemResponse(cmd.CommandID, csError);
                }            
            }
            
            return newStatus;
        }

        /// <summary>
        /// Maps the download step's command to a firmware type. Any other command, or an empty
        /// Param, yields a fresh UpdateSetting, which callers reject through IsValid.
        /// </summary>
        private UpdateSetting CheckUpdateSetting(CommandItem downloadCmd)
        {
            UpdateType vType = UpdateType.Default;

            switch (downloadCmd.Command)
            {
                case ClientConfigType.DownloadBIOS:
                    vType = UpdateType.BIOS;
                    break;
                case ClientConfigType.DownloadEC:
                    vType = UpdateType.EC;
                    break;
                case ClientConfigType.DownloadUPower:
                    vType = UpdateType.UPOWER;
                    break;
                case ClientConfigType.DownloadDravonix:
                    vType = UpdateType.ClientAP;
                    break;
            }

            UpdateSetting setting = new UpdateSetting();

            if (!string.IsNullOrEmpty(downloadCmd.Param) && vType != UpdateType.Default)
            {
                setting.InitialDownload(vType, downloadCmd.Param);

                //Check content checksum
                if (!setting.CheckContent(vType))
                {
                    // A package whose content check fails is replaced by a fresh setting, so
                    // callers see it as invalid.
                    setting = new UpdateSetting();
                }
            }

            return setting;
        }

        private bool CheckFirmwareVersionNeedChanged(UpdateSetting cfg, int cmdId, bool bForceUpdate)
        {
            // A forced update skips the version comparison, except that a client package matching
            // the running build fails the command and returns false.
            if (bForceUpdate)
            {
                //Skip when update client version, build version is the same.
                if (cfg.Data.Type == UpdateType.ClientAP)
                {
                    if (cfg.Data.BuildVersion == CollectUtil.GetAPPBuildVersion())
                    {
                        _SetCommandFailed(cmdId, string.Format("Dravonix client version (v{0}) doesn't change.", cfg.Data.BuildVersion.ToString()));
                        return false;
                    }
                }

                //Don't skip bios
                return true;
            }

            bool bNeedChanged = true;
            string csFirmware = string.Empty;

            // Picks the installed version string for the package type. For UPOWER it stays empty.
            switch (cfg.Data.Type)
            {
                case UpdateType.BIOS:
                    csFirmware = m_computer.Info.BIOSVersion;
                    break;
                case UpdateType.EC:
                    csFirmware = m_computer.Info.ECVersion;
                    break;
                case UpdateType.ClientAP:
                    // The running client build is put into the same shape as the firmware strings,
                    // a fixed prefix ending in '.V' followed by the build, before parsing.
                    csFirmware = "205NORN.V" + CollectUtil.GetAPPBuildVersion();
                    break;
                case UpdateType.UPOWER:
                    //Always run update
                    break;
            }

            int val = CollectUtil.ConvertFirmwareVersion(csFirmware);
            // Only a positive parsed value equal to the package's BuildVersion counts as
            // unchanged. Parsed 106 with BuildVersion 106 skips the update, while a parsed value
            // of 0 always leads to an update.
            if (val > 0 && val == cfg.Data.BuildVersion)
            {
                bNeedChanged = false;
            }

            RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Check firmware version need changed, current version: {0}, new version: {1}, result: {2}.",
                val.ToString(), cfg.Data.BuildVersion.ToString(), bNeedChanged.ToString()));
            
            return bNeedChanged;
        }

        private bool CheckCapacityForUpdate(UpdateSetting cfg)
        {
            // Starts as allowed, so host types not listed below are never blocked.
            bool bCanUpdate = true;
            ComputerSpecType vHost = m_computer.Info.GetSpecType();

            // Factory mode bypasses every battery check.
            if (Config.Instance.Data.FactoryMode)
            {
                return bCanUpdate;
            }

            switch (vHost)
            {
                case ComputerSpecType.VENUS_8:
                case ComputerSpecType.VENUS_9:
                case ComputerSpecType.VENUS_11:
                case ComputerSpecType.VENUS_8C_MB101:
                case ComputerSpecType.VENUS_8C_MB_GIBBON:
                case ComputerSpecType.VENUS_11A:
                    {
                        // Firmware packages need an average host capacity of at least 30, and the
                        // client package at least 15. At 20, a BIOS update is refused while a
                        // client update goes ahead.
                        int vCapacity = m_computer.Monitor.AvgHostCapacity;

                        if (cfg.Data.Type == UpdateType.BIOS || cfg.Data.Type == UpdateType.UPOWER || cfg.Data.Type == UpdateType.EC)
                        {
                            if (vCapacity < 30)
                            {
                                bCanUpdate = false;
                            }
                        }
                        else
                        {
                            if (vCapacity < 15)
                            {
                                bCanUpdate = false;
                            }
                        }

                        RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Check capacity for updating task, Host: {0}, Type: {1}, Capacity: {2}.",
                            vHost.ToString(), cfg.Data.Type.ToString(), vCapacity.ToString()));
                    }
                    break;
                case ComputerSpecType.ZEUS_8_S:
                case ComputerSpecType.ZEUS_8B:
                    {
                        // These hosts refuse an update while discharging, and also below 85
                        // average capacity when a host battery is present.
                        if (m_computer.Monitor.PowerStatus == AdaptorStatus.Discharging)
                        {
                            bCanUpdate = false;
                        }
                        else if (m_computer.Monitor.HostBatteryCount > 0 && m_computer.Monitor.AvgHostCapacity < 85)
                        {
                            bCanUpdate = false;
                        }
                    }
                    break;
            }
            
            return bCanUpdate;
        }

        private ClientCommandStatus StartRemoteUpdate(CommandTask cmd, UpdateSetting cfg, bool bNeedConfirm)
        {
            ExecuteUpdateTask task = new ExecuteUpdateTask();

            ClientCommandStatus status = ClientCommandStatus.Default;

            // Factory mode turns an ask-first request into the countdown path.
            if (Config.Instance.Data.FactoryMode)
            {
                bNeedConfirm = false;
            }

            task.cfg = cfg;
            task.cmdId = cmd.CommandID;
            task.showMessage = m_csRestartClient;
            task.updateMessage = m_csUpdating;   
         
            // Firmware types are shown to the user as a confirm or countdown message that carries
            // the task, and are reported as WaitConfirm. The client package is queued on TaskAgent
            // at once and reported as Updating.
            if (cfg.Data.Type == UpdateType.BIOS || cfg.Data.Type == UpdateType.EC || cfg.Data.Type == UpdateType.UPOWER)
            {
                if (bNeedConfirm)
                {
                    string csConfirm = string.Empty;

                    switch (cfg.Data.Type)
                    {
                        case UpdateType.BIOS:
                            csConfirm = LangManager.Instance.LS("IDS_MSG_ASK_START_UPDATE_BIOS");
                            break;
                        case UpdateType.EC:
                            csConfirm = LangManager.Instance.LS("IDS_MSG_ASK_START_UPDATE_EC");
                            break;
                        case UpdateType.UPOWER:
                            csConfirm = LangManager.Instance.LS("IDS_MSG_ASK_START_UPDATE_UPOWER");
                            break;
                    }

                    ClientWnd.Instance.Window.ShowConfirmControlMessage(csConfirm, task);
                }
                else if (cfg.Data.Type == UpdateType.UPOWER)
                {
                    //No reboot
                    ClientWnd.Instance.Window.ShowCountDownMessage(LangManager.Instance.LS("IDS_MSG_UPDATE_COUNT_DOWN_NO_REBOOT"), task);
                }
                else
                {
                    ClientWnd.Instance.Window.ShowCountDownMessage(LangManager.Instance.LS("IDS_MSG_UPDATE_COUNT_DOWN"), task);
                }
         
                status = ClientCommandStatus.WaitConfirm;
                       
            }
            else
            {
                TaskAgent.Instance.Add(task); 
                status = ClientCommandStatus.Updating;
            }

            return status;
        }

        private bool CheckUpdatePlatform(UpdateSetting cfg, int cmdId)
        {
            bool bCorrect = true;

            // The host platform is derived once and checked against the package type. Types not
            // listed below pass.
            BIOS_Platform vHost = CollectUtil.ConvertHostPlatform(m_computer.Info);

            switch (cfg.Data.Type)
            {
                case UpdateType.BIOS:
                    bCorrect = CheckUpdateBIOSPlatform(cfg, cmdId, vHost, m_computer.Info.PlatformName);
                    break;
                case UpdateType.EC:
                    bCorrect = CheckUpdateECPlatform(cfg, cmdId, vHost, m_computer.Info.ECVersion);
                    break;
                case UpdateType.UPOWER:
                    bCorrect = CheckUpdateUPowerPlatform(cfg, cmdId, vHost);
                    break;
                case UpdateType.ClientAP:
                    bCorrect = CheckUpdateClientPlatform(cfg, cmdId, vHost);
                    break;
            }

            return bCorrect;
        }

        private bool CheckUpdateBIOSPlatform(UpdateSetting cfg, int cmdId, BIOS_Platform hostPlatform, string csHostPlatformName)
        {
            // The package platform is read from its content file name. Both the package platform
            // and the host platform must be known.
            BIOS_Platform updatePlatform = CollectUtil.ConvertBiosPlatform(cfg.Data.ContentFileName);
            if (updatePlatform == BIOS_Platform.Default)
            {
                _SetCommandFailed(cmdId, "Unknown source bios platform.");
                return false;
            }

            if (hostPlatform == BIOS_Platform.Default)
            {
                _SetCommandFailed(cmdId, "Unknown host bios platform.");
                return false;
            }

            // Each package platform with a branch below requires the same host platform, and
            // several also require a 64-bit OS.
            if (updatePlatform == BIOS_Platform.Venus_v2)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support Venus 2 series only.");
                    return false;
                }

                // Version 6.2.9200 is the Windows 8 release build, so any Windows NT at or above
                // it is rejected for this package.
                Version recentVersion = new Version(6, 2, 9200, 0);
                if (Environment.OSVersion.Platform == PlatformID.Win32NT &&
                    Environment.OSVersion.Version >= recentVersion)
                {
                    _SetCommandFailed(cmdId, "Support windows 7 only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.Venus_v3)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support Venus 3 series only.");
                    return false;
                }

                if (!Environment.Is64BitOperatingSystem)
                {
                    _SetCommandFailed(cmdId, "Support 64 bit windows only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.Venus_v3_1Q00)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support Venus 193 only.");
                    return false;
                }

                if (!Environment.Is64BitOperatingSystem)
                {
                    _SetCommandFailed(cmdId, "Support 64 bit windows only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.Venus_v4)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support Venus 4 series only.");
                    return false;
                }

                if (!Environment.Is64BitOperatingSystem)
                {
                    _SetCommandFailed(cmdId, "Support 64 bit windows only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.Zeus_v2)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support Zeus 8 series only.");
                    return false;
                }

                if (!Environment.Is64BitOperatingSystem)
                {
                    _SetCommandFailed(cmdId, "Support 64 bit windows only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.Zeus_v2B)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support Zeus 8B series only.");
                    return false;
                }

                if (!Environment.Is64BitOperatingSystem)
                {
                    _SetCommandFailed(cmdId, "Support 64 bit windows only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.MD_101)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support MD 101 series only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.MD_Gibbon)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support MD Gibbon series only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.MD_116)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support MD 116 series only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.Mate_v2)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support Mate2-xx12 series only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.VALDEREN_BIOS)
            {
                RuntimeLog.Instance.Log(LogStatus.Default, string.Format("BIOS_Platform.VALDEREN_BIOS: csHostPlatformName:{0}, cfg.Data.Parameter{1}.", csHostPlatformName, cfg.Data.Parameter));
                // For VALDEREN_BIOS the package's Parameter must appear as a substring of the host
                // platform name. This comparison is case-sensitive.
                if(!csHostPlatformName.Contains(cfg.Data.Parameter))
                {
                    _SetCommandFailed(cmdId, "Platform mismatched: Source id:" + cfg.Data.Parameter + ", Target id: " + csHostPlatformName);
                    return false;
                }
            }

            // Platforms without a branch above go straight to the code-name comparison. It
            // compares the host platform name with the package's content file name.
            return CheckCodeName(cmdId, csHostPlatformName, cfg.Data.ContentFileName);
        }

        private string FindCodePart(string csInput)
        {
            // Takes the six characters that start eight before the first '.V', after upper-casing.
            // Example: in 'ABCDEF12.V105', '.V' is at index 8, so off is 0 and the result is
            // 'ABCDEF'; the two characters just before '.V' are left out.
            int digits = 8;
            string csTemp = csInput.ToUpper();
            
            if (csTemp.Contains(".V"))
            {
                int off = csTemp.IndexOf(".V") - digits;
                // A '.V' fewer than eight characters from the start, or a slice that
                // CollectUtil.IsAscII rejects, gives an empty result.
                if (off >= 0)
                {
                    string csCodePart = csTemp.Substring(off, digits - 2);
                    if (CollectUtil.IsAscII(csCodePart))
                    {
                        RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Find code part: {0}, full: {1}.", csCodePart, csInput));
                        return csCodePart;
                    }
                }
            }

            return string.Empty;
        }

        private bool CheckCodeName(int cmdId, string csHostFullName, string csUpdateFullName)
        {
            string csHost = FindCodePart(csHostFullName);
            string csUpdate = FindCodePart(csUpdateFullName);

            // Names are compared only when both yield a code part. If either is empty, the check
            // passes.
            if (!string.IsNullOrEmpty(csHost) && !string.IsNullOrEmpty(csUpdate))
            {
                if (string.CompareOrdinal(csHost, csUpdate) != 0)
                {
                    _SetCommandFailed(cmdId, "Firmware code name is not matched.");
                    RuntimeLog.Instance.Log(LogStatus.Warning, string.Format("Code name is mismatched, host: {0}, update: {1}", csHost, csUpdate));
                    return false;
                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Code name matched, host: {0}, update: {1}", csHost, csUpdate));
                }
            }

            return true;
        }

        private bool CheckUpdateECPlatform(UpdateSetting cfg, int cmdId, BIOS_Platform hostPlatform, string csECCodeName)
        {
            // Every EC package needs a 64-bit OS, and this is checked before its platform.
            if (!Environment.Is64BitOperatingSystem)
            {
                _SetCommandFailed(cmdId, "EC tool only support 64 bit windows.");
                return false;
            }

            BIOS_Platform updatePlatform = CollectUtil.ConvertECPlatform(cfg.Data.ContentFileName);

            if (updatePlatform == BIOS_Platform.MD_101)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support MD 101 series only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.MD_Gibbon)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support MD Gibbon series only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.Venus_v2)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support Venus xx2 only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.Venus_v3)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support Venus xx3 only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.Venus_v4)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support Venus 4 series only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.Venus_v3_1Q00)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support Venus 193 only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.Venus_AMD)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support Venus xx3(A) only.");
                    return false;
                }
            }
            else if (updatePlatform == BIOS_Platform.Zeus_v2)
            {
                // A Zeus_v2 EC package also accepts a Zeus_v2B host, and returns without running
                // the code-name check.
                if (hostPlatform == BIOS_Platform.Zeus_v2 || hostPlatform == BIOS_Platform.Zeus_v2B)
                {
                    return true;
                }

                _SetCommandFailed(cmdId, "Support Zeus xx8 only.");
                return false;
            }
            else if (updatePlatform == BIOS_Platform.MD_116)
            {
                if (hostPlatform != updatePlatform)
                {
                    _SetCommandFailed(cmdId, "Support MD 116 series only.");
                    return false;
                }
            }

            // For EC packages, the host side of the code-name check is the EC version string
            // rather than the platform name.
            return CheckCodeName(cmdId, csECCodeName, cfg.Data.ContentFileName);
        }

        /// <summary>
        /// UPower packages pass without a platform check.
        /// </summary>
        private bool CheckUpdateUPowerPlatform(UpdateSetting cfg, int cmdId, BIOS_Platform hostPlatform)
        {
            return true;
        }

        /// <summary>
        /// Client packages pass without a platform check.
        /// </summary>
        private bool CheckUpdateClientPlatform(UpdateSetting cfg, int cmdId, BIOS_Platform hostPlatform)
        {
            return true;
        }

        private ClientCommandStatus CheckUpdateProgress(CommandTask cmd, ClientCommandItem cmdItem)
        {
            ClientCommandStatus status = ClientCommandStatus.Updating;

            // While the tracker is mid-update, the installed firmware is not inspected yet.
            if (m_bEnterUpdating)
            {
                return status;
            }

            CommandItem downloadCmd = cmd.FindDownloadCmd();
            // A command whose download step is missing or invalid fails here, and no reason is
            // staged in m_lastError.
            if (!downloadCmd.IsValid())
            {
                return ClientCommandStatus.Failed;
            }

            UpdateSetting setting = CheckUpdateSetting(downloadCmd);
            
            // An invalid setting returns Updating unchanged, so the item stays in Updating.
            if (setting.IsValid())
            {
                // The firmware is verified only when the stored status is still update-start;
                // otherwise status stays Updating and is then turned into a failure below.
                if (cmdItem.Status == ClientCommandStatus.Updating)
                {
                    switch (setting.Data.Type)
                    {
                        case UpdateType.BIOS:
                            status = CheckBIOSProgress(downloadCmd, setting);
                            break;
                        case UpdateType.EC:
                            status = CheckECProgress(downloadCmd, setting);
                            break;
                        case UpdateType.UPOWER:
                            status = CheckUPowerProgress(downloadCmd, setting);
                            break;
                        case UpdateType.ClientAP:
                            status = CheckClientProgress(downloadCmd, setting);
                            break;
                    }
                }

                // A finished update clears the response text. Anything else, including a progress
                // check that threw or found no valid hardware proxy, becomes Failed with
                // 'Mismatched version'.
                if (status == ClientCommandStatus.Finished)
                {
                    _SetCommandItemResponse(cmd.CommandID, string.Empty);
                }
                else
                {
                    status = ClientCommandStatus.Failed;
                    _SetCommandFailed(cmd.CommandID, "Mismatched version");
                }
            }
            
            return status;
        }
  
        private ClientCommandStatus CheckBIOSProgress(CommandItem downloadCmd, UpdateSetting setting)
        {
            ClientCommandStatus status = ClientCommandStatus.Updating;

            try
            {
                // Without a valid hardware proxy, the status stays Updating, which
                // CheckUpdateProgress then turns into Failed.
                if (HardwareProxy.Instance.CheckValid(false))
                {
                    UpdateSettingData cfg = setting.Data;
                    if (cfg.Version == 2)
                    {
                        // For a version 2 package marked as rebooting, FinalizeUpdate must report
                        // both finished and success before the build date is compared. Otherwise
                        // Updating is returned.
                        if (string.CompareOrdinal(cfg.Message, "FPT-Rebooting") == 0)
                        {
                            CollectPipe.Model.UpdateProgress import = HardwareProxy.Instance.Channel.FinalizeUpdate(setting);
                            if (import.Finish && import.Success)
                            {
                                RuntimeLog.Instance.Log(LogStatus.Default, "Success import SMBIOS/MAC after reboot");
                            }
                            else
                            {
                                RuntimeLog.Instance.Log(LogStatus.Critical, "Error import BIOS/MAC after reboot");
                                return status;
                            }
                        }

                        // The BIOS build date must equal the package BuildKey exactly once both
                        // are trimmed.
                        if (string.CompareOrdinal(m_computer.Info.BIOSBuildDate.Trim(), cfg.BuildKey.Trim()) == 0)
                        {
                            status = ClientCommandStatus.Finished;
                        }

                        RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Check BIOS progress, build date: {0}, setting key: {1}, result: {2}.",
                            m_computer.Info.BIOSBuildDate.Trim(), cfg.BuildKey.Trim(), status.ToString()));
                    }
                    else if (cfg.Version == 1 && m_computer.Info.BIOSVersion.Length >= 10)
                    {
                        //V1.06 02/19/2012
                        string[] parts = m_computer.Info.BIOSVersion.Split(new char[] { ' ' });
                        // Needs exactly two space-separated parts, the second parsing as an
                        // integer equal to BuildVersion. A BIOS version shorter than 10
                        // characters, or a package version other than 1 or 2, leaves Updating.
                        if (parts.Length == 2)
                        {
                            int val = 0;
                            if (int.TryParse(parts[1], out val))
                            {
                                if (val == cfg.BuildVersion)
                                {
                                    status = ClientCommandStatus.Finished;
                                }

                                RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Check BIOS progress, build version: {0}, setting version: {1}, result: {2}.",
                                    val.ToString(), cfg.BuildVersion.ToString(), status.ToString()));
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                RuntimeLog.Instance.Exception("Check bios update progress error,", exp);
            }

            return status;
        }

        private ClientCommandStatus CheckECProgress(CommandItem downloadCmd, UpdateSetting cfg)
        {
            ClientCommandStatus status = ClientCommandStatus.Updating;

            try
            {
                if (HardwareProxy.Instance.CheckValid(false))
                {
                    if (cfg.Data.Version == 2)
                    {
                        // Only version 2 EC packages are checked: the installed EC version must
                        // contain the trimmed BuildKey. Other versions stay Updating.
                        if (m_computer.Info.ECVersion.Contains(cfg.Data.BuildKey.Trim()))
                        {
                            status = ClientCommandStatus.Finished;
                        }

                        RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Check EC progress, ec version: {0}, setting key: {1}, result: {2}.",
                            m_computer.Info.ECVersion, cfg.Data.BuildKey.Trim(), status.ToString()));
                    }
                }
            }
            catch (Exception exp)
            {
                RuntimeLog.Instance.Exception("Check bios update progress error,", exp);
            }

            return status;
        }

        private ClientCommandStatus CheckUPowerProgress(CommandItem downloadCmd, UpdateSetting cfg)
        {
            // UPower updates are reported finished without any check.
            ClientCommandStatus status = ClientCommandStatus.Finished;

            return status;
        }

        private ClientCommandStatus CheckClientProgress(CommandItem downloadCmd, UpdateSetting cfg)
        {
            ClientCommandStatus status = ClientCommandStatus.Updating;

            // Finished only when the running build equals the package build.
            if (CollectUtil.GetAPPBuildVersion() == cfg.Data.BuildVersion)
            {
                status = ClientCommandStatus.Finished;
            }

            return status;
        }

        private void SaveCommand()
        {
            // Only items the pack marks for saving are collected. With none, nothing is written or
            // sent.
            List<ClientCommandItem> vLists = new List<ClientCommandItem>();

            m_clientPack.CollectSaveItem(vLists);

            if (vLists.Count <= 0)
            {
                return;
            }

            // The database is written before the server is contacted, so local state survives a
            // failed report.
            UpdateCommandToDB(vLists);

            List<CommandExchange> exchList = new List<CommandExchange>();
            foreach(ClientCommandItem item in vLists)
            {
                exchList.Add(item.GetExchange());
            }

			// Returning here also skips CheckRemoveCommand. Delete items are therefore removed
			// only in a pass where the server connection is valid and has a Collect channel.
			if (!OClient.Instance.CheckValid ())
			{
				return;
			}

			IonyxCollect collect = OClient.Instance.Collect;
			if (collect == null)
			{
				return;
			}

            // A failed report is logged and passed to OClient, but removal still runs afterwards.
            try
            {
                collect.UpdateCommand(exchList);
            }
            catch (Exception exp)
            {
                RuntimeLog.Instance.Exception("Client report command status error,", exp);
				OClient.Instance.TakeExecption(exp);
            }

            CheckRemoveCommand(vLists);
        }

        public void UpdateDownloadProgress(int CommandID, bool bSuccess, bool bFinish, string csResponse)
        {
            lock (_trackKey)
            {
                CommandTask cmd = m_commandPool.GetCommand(CommandID);

                ClientCommandItem subCmd = m_clientPack.GetCommandItem(CommandID);
                // Progress is accepted only for update-file commands in Downloading; reports in
                // other states are dropped. bFinish sets the final status, and every accepted
                // report replaces the response.
                if (cmd.IsUpdateFile && subCmd.IsValid())
                {
                    if (subCmd.Status == ClientCommandStatus.Downloading)
                    {
                        if (bFinish)
                        {
                            if (bSuccess)
                            {
                                subCmd.Status = ClientCommandStatus.DownloadFinish;
                            }
                            else
                            {
                                subCmd.Status = ClientCommandStatus.DownloadError;
                            }
                        }

                        subCmd.SetResponse(csResponse);
                    }
                }
            }
        }

        public void UpdateCommandResponse(int CommandID, string csResponse)
        {
            lock (_trackKey)
            {
                _SetCommandItemResponse(CommandID, csResponse);
            }
        }

        private void _SetCommandItemResponse(int CommandID, string csResponse)
        {
            ClientCommandItem ccItem = m_clientPack.GetCommandItem(CommandID);
            // Unknown IDs are ignored.
            if (ccItem.IsValid() == true)
            {
                ccItem.SetResponse(csResponse);
            }
        }

        private void _SetCommandFailed(int CommandID, string csResponse)
        {
            CommandTask cmdItem = m_commandPool.GetCommand(CommandID);
            ClientCommandItem cliItem = m_clientPack.GetCommandItem(CommandID);
            // The ID must be in both the pool and the pack. The reason is staged in m_lastError
            // but not sent; sending is left to the caller.
            if (cmdItem.IsValid() && cliItem.IsValid())
            {
                cliItem.Status = ClientCommandStatus.Failed;
                cliItem.SetResponse(csResponse);
                m_lastError.CmdType = AlertMessageType.CMD_COMMAND_ERROR;
                m_lastError.Response = csResponse;
            }
        }

        public void SetCommandFailed(int CommandID, string csResponse)
        {
            lock (_trackKey)
            {
                _SetCommandFailed(CommandID, csResponse);
                // Sends the error at once. This runs even when the ID is unknown, in which case it
                // sends whatever m_lastError holds at that moment.
                FeedbackErrorMessage();
            }
        }

        public void UpdateCommandStatus(int CommandID, ClientCommandStatus status, string csResponse)
        {
            lock (_trackKey)
            {
                ClientCommandItem cliItem = m_clientPack.GetCommandItem(CommandID);
                if (cliItem.IsValid() == true)
                {
                    cliItem.Status = status;
                    cliItem.SetResponse(csResponse);
                    // Entering Updating from outside also sets m_bEnterUpdating, so the next
                    // CheckUpdateProgress waits instead of inspecting firmware.
                    if (status == ClientCommandStatus.Updating)
                    {
                        m_bEnterUpdating = true;
                    }
                }
            }
        }

        public ClientCommandStatus GetCommandStatus(int CommandID)
        {
            lock (_trackKey)
            {
                ClientCommandItem cliItem = m_clientPack.GetCommandItem(CommandID);
                if (cliItem.IsValid() == true)
                {
                    return cliItem.Status;
                }

                // Unknown IDs report Default.
                return ClientCommandStatus.Default;
            }
        }

        private void CompareLocalCommand(CommandTask task, bool bFromSync)
        {
            // Invalid tasks, whether from the server or from a sync, are ignored.
            if (!task.IsValid())
            {
                return;
            }

            // A task not yet in the pool is added to both the pool and the pack, then written to
            // the database.
            if (!m_commandPool.IsCommandExist(task))
            {
                m_commandPool.LoadCommand(task);
                // Tasks that IsWaitingStatus accepts enter the pack and get their wait status from
                // the server task's status.
                if (task.IsWaitingStatus(CommandTaskStatus.Default))
                {
                    m_clientPack.Add(task.CommandID);
                    m_clientPack.CheckClientWaitStatus(task.CommandID, task.Status);
                }
                else
                {
                    ClientCommandStatus start = ClientCommandStatus.Default;

                    // Only during a sync does an update-file task take its starting status from
                    // the package's stored Status.
                    if (task.IsUpdateFile & bFromSync)
                    {
                        UpdateSetting upSetting = CheckUpdateSetting(task.FindDownloadCmd());
                        if (upSetting.IsValid())
                        {
                            start = upSetting.Data.Status;
                        }
                    }

                    // Sync places the item directly at the package's status instead of a plain
                    // Add.
                    if (start != ClientCommandStatus.Default)
                    {
                        m_clientPack.Sync(task.CommandID, start);
                    }
                    else
                    {
                        m_clientPack.Add(task.CommandID);
                    }
                }

                SaveCommandToDB(task);
                RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Insert command, ID: {0}, Status: {1}.", task.CommandID.ToString(), task.Status.ToString()));
            }
            else
            {
                // For a known task, a waiting status refreshes the pool copy, found by GUID, and
                // the pack's wait status. Otherwise, Param markers from the server reset the item
                // to WaitDownload, reset it to Updating, or ask the pack to re-check its status.
                if (task.IsWaitingStatus(CommandTaskStatus.Default))
                {
                    CommandTask cmd = m_commandPool.GetCommand(task.GUID);
                    if (cmd.IsValid())
                    {
                        cmd.UpdateStatus(task.Status);
                    }

                    m_clientPack.CheckClientWaitStatus(task.CommandID, task.Status);
                }
                else if (task.IsUpdateFile && task.Param == "valderenCommandRepeat")
                {
                    m_clientPack.UpdateClientCommandStatus(task.CommandID, ClientCommandStatus.WaitDownload);
                }
                else if (task.IsUpdateFile && task.Param == "valderenCommandResetUpdate")
                {
                    m_clientPack.UpdateClientCommandStatus(task.CommandID, ClientCommandStatus.Updating);
                    RuntimeLog.Instance.Log(LogStatus.Default, "Receive reset updating status, commandID:" + task.CommandID.ToString());
                }
                else if (task.Param == "valderenCommandReportStatus")
                {
                    m_clientPack.CheckNeedUpdateStatus(task.CommandID);
                }

                // Known tasks arriving through a sync are not logged.
                if (!bFromSync)
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Recevie existed command, ID: {0}, Status: {1}, Param: {2}.", task.CommandID.ToString(),
                        task.Status.ToString(), task.Param));
                }
            }
        }

        public void ImportCommand(List<CommandTask> vList)
        {
            lock (_trackKey)
            {
                // An empty list returns at once. Each task is merged with bFromSync set to true.
                if (vList.Count <= 0)
                {
                    return;
                }

                foreach (CommandTask cmd in vList)
                {
                    CompareLocalCommand(cmd, true);
                }
            }
        }

        private void SaveCommandToDB(CommandTask task)
        {
            try
            {
                List<ClientCommandItem> vListClient = new List<ClientCommandItem>();
                // Writes the task together with its single pack item, which exists after the Add
                // or Sync in CompareLocalCommand.
                vListClient.Add(m_clientPack.GetCommandItem(task.CommandID));

                DBAccess db = m_computer.GetDatabase();
                // Without a database nothing is written; exceptions are only logged.
                if (db != null)
                {
                    db.InserRemoteCommand(task, vListClient);
                }
            }
            catch (Exception exp)
            {
                RuntimeLog.Instance.Exception("Save new command error,", exp);
            }
        }

        private void UpdateCommandToDB(List<ClientCommandItem> vClientList)
        {
            try
            {
                List<CommandTask> vCmdList = new List<CommandTask>();
                foreach (ClientCommandItem item in vClientList)
                {
                    List<CommandExchange> excLst = new List<CommandExchange>();
                    excLst.Add(item.GetExchange());

                    // Each item's exchange is fed back into its task so the task status can
                    // follow. Only tasks flagged NeedSave are written, and the flag is cleared as
                    // each task is queued, before the database write runs.
                    CommandTask cmdItem = m_commandPool.GetCommand(item.CommandID);
                    cmdItem.CheckStatus(excLst, true);

                    if (cmdItem.NeedSave)
                    {
                        vCmdList.Add(cmdItem);
                        cmdItem.NeedSave = false;
                    }
                }

                DBAccess db = m_computer.GetDatabase();
                if (db != null)
                {
                    // Tasks and client items are written in a single call.
                    db.UpdateCommandTask(vCmdList, vClientList);
                }
            }
            catch (Exception exp)
            {
                RuntimeLog.Instance.Exception("Update command status error,", exp);
            }
        }

        private void CheckRemoveCommand(List<ClientCommandItem> vLists)
        {
            // DeleteCommand runs on every save pass, even with an empty ID list.
            List<int> vDelIds = new List<int>();
            foreach (ClientCommandItem item in vLists)
            {
                if (item.Status == ClientCommandStatus.Delete)
                {
                    vDelIds.Add(item.CommandID);
                }
            }

            // Only items reported as Delete are removed, from memory first and then from the
            // database.
            m_commandPool.DeleteCommand(vDelIds);
            m_clientPack.DeleteCommand(vDelIds);

            try
            {
                DBAccess db = m_computer.GetDatabase();
                if (db != null)
                {
                    db.DeleteCommandTask(vDelIds);
                }
            }
            catch (Exception exp)
            {
                RuntimeLog.Instance.Exception("Update command status error,", exp);
            }
        }

        /// <summary>
        /// Pairs each pool task with its pack item for display.
        /// </summary>
        public List<CommandViewItem> QueryAllCommand()
        {
            lock (_trackKey)
            {
                List<CommandViewItem> vView = new List<CommandViewItem>();

                List<CommandTask> vCmd = m_commandPool.GetAllCommands();
                foreach (CommandTask cmd in vCmd)
                {
                    ClientCommandItem cCmd = m_clientPack.GetCommandItem(cmd.CommandID);
                    vView.Add(new CommandViewItem(cmd, cCmd));
                }

                return vView;
            }
        }

        /// <summary>
        /// Runs a command directly, outside the tracking pass, and discards the result.
        /// </summary>
        public void RunCommand(CommandTask cmd)
        {
            lock (_trackKey)
            {
                _RunCommand(cmd);
            }
        }

        /// <summary>
        /// CommandExecute keeps any failure in its LastError, which ExecuteCommand reads right
        /// after a false result.
        /// </summary>
        private bool _RunCommand(CommandTask cmd)
        {
            return m_execute.Run(cmd);
        }
    }
}
