using System;
using System.Collections.Generic;
using System.Diagnostics;
using LanguagePack;
using valderen.Dravonix;
using valderen.Dravonix.Remote;
using valderen.Dravonix.Task;
using ClientAP.Hardware;
using ClientAP.Task;

namespace ClientAP.Alarm
{
    /// <summary>
    /// Carries out the items of one command that is not an update package: hardware controls,
    /// messages, programs, server change, recovery and alarm rules. A failure is kept in LastError.
    /// </summary>
    public class CommandExecute
    {
        private HardwareSampler m_computer;
        private CommandError m_lastError = new CommandError();

        public CommandExecute()
        {
        }

        public CommandError LastError
        {
            get
            {
                return m_lastError;
            }
        }

        public void SetupComputer(HardwareSampler computer)
        {
            m_computer = computer;
        }

        /// <summary>
        /// Returns true when every item ran. Control items go to the controller together, in the
        /// order given; alarm rule items are handed to the alarm tracker once per command.
        /// </summary>
        public bool Run(CommandTask cmd)
        {
            m_lastError.Reset();

            bool bResult = true;
            bool bAlarmRule = false;
            List<RemoteCommand> vControl = new List<RemoteCommand>();

            foreach (CommandItem item in cmd.Pack)
            {
                if ((int)item.Command > 1000 && (int)item.Command < 2000)
                {
                    bAlarmRule = true;
                    continue;
                }

                switch (item.Command)
                {
                    case ClientConfigType.Brightness:
                        vControl.Add(new RemoteCommand { Command = RemoteCommandType.Brightness, Value = item.Value });
                        break;
                    case ClientConfigType.Touch:
                        vControl.Add(new RemoteCommand { Command = RemoteCommandType.Touch, Value = item.Value });
                        break;
                    case ClientConfigType.Speaker:
                        vControl.Add(new RemoteCommand { Command = RemoteCommandType.Speaker, Value = item.Value });
                        break;
                    case ClientConfigType.ReadingLight:
                        vControl.Add(new RemoteCommand { Command = RemoteCommandType.ReadingLight, Value = item.Value });
                        break;
                    case ClientConfigType.BACKLIGHT_ENABLE:
                        vControl.Add(new RemoteCommand { Command = RemoteCommandType.BackLight, Value = item.Value });
                        break;
                    case ClientConfigType.LAN_ENABLE:
                        vControl.Add(new RemoteCommand { Command = RemoteCommandType.WiredLan, Value = item.Value });
                        break;
                    case ClientConfigType.WIFI1_ENABLE:
                        vControl.Add(new RemoteCommand { Command = RemoteCommandType.WirelessLan1, Value = item.Value });
                        break;
                    case ClientConfigType.WIFI2_ENABLE:
                        vControl.Add(new RemoteCommand { Command = RemoteCommandType.WirelessLan2, Value = item.Value });
                        break;
                    case ClientConfigType.SendMessage:
                        ShowMessage(cmd, item);
                        break;
                    case ClientConfigType.ExecuteShell:
                        bResult = ExecuteShell(item) && bResult;
                        break;
                    case ClientConfigType.ConnectNewServer:
                        bResult = ConnectNewServer(item) && bResult;
                        break;
                    case ClientConfigType.Recovery:
                        bResult = EnterRecovery(cmd, item) && bResult;
                        break;
                }
            }

            if (vControl.Count > 0)
            {
                string csResponse;
                if (!m_computer.Controller.ControlCommand(vControl, out csResponse))
                {
                    SetError(AlertMessageType.CMD_COMMAND_ERROR, csResponse);
                    bResult = false;
                }
            }

            if (bAlarmRule)
            {
                Alarm2Tracker.Instance.ExtractAlarmCommand(cmd);
            }

            RuntimeLog.Instance.Log(LogStatus.Success, string.Format("Execute client command, ID: {0}, result: {1}.", cmd.CommandID.ToString(), bResult.ToString()));
            return bResult;
        }

        private void ShowMessage(CommandTask cmd, CommandItem item)
        {
            ClientWnd.Instance.Window.ShowServerMessage(item.Message, cmd.AccountName);
        }

        private bool ExecuteShell(CommandItem item)
        {
            try
            {
                Process.Start(item.Message, item.Param);
                return true;
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Execute shell command error,", e);
                SetError(AlertMessageType.CMD_COMMAND_ERROR, e.Message);
            }
            return false;
        }

        /// <summary>
        /// The address is in Message and the port in Param. OClient keeps the old server when the
        /// new one does not answer.
        /// </summary>
        private bool ConnectNewServer(CommandItem item)
        {
            if (OClient.Instance.Transfer(item.Message, item.Param))
            {
                return true;
            }

            SetError(AlertMessageType.CMD_COMMAND_ERROR, string.Format("Connect new server failed, {0}:{1}.", item.Message, item.Param));
            return false;
        }

        /// <summary>
        /// A recovery the server marks with a value asks the user first: the task then runs from
        /// the confirm popup and the command waits for the answer.
        /// </summary>
        private bool EnterRecovery(CommandTask cmd, CommandItem item)
        {
            RecoveryOption option = RecoveryOption.Default;
            try
            {
                option = (RecoveryOption)Enum.Parse(typeof(RecoveryOption), item.Param);
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Parse recovery option error,", e);
                SetError(AlertMessageType.CMD_COMMAND_ERROR, "Unknown recovery option: " + item.Param);
                return false;
            }

            SystemRecoveryTask task = new SystemRecoveryTask(option);
            task.CommandID = cmd.CommandID;
            task.IsSchedule = cmd.IsSchedule;
            task.RecoveryMessage = LangManager.Instance.LS("IDS_DLG_RECOVERY");

            if (item.Value != 0)
            {
                task.NeedConfirm = true;
                ClientWnd.Instance.Window.ShowConfirmControlMessage(LangManager.Instance.LS("IDS_DLG_RECOVERY"), task);
                m_lastError.WaitConfirm = true;
                return false;
            }

            TaskAgent.Instance.Add(task);
            return true;
        }

        private void SetError(AlertMessageType type, string csResponse)
        {
            m_lastError.CmdType = type;
            m_lastError.Response = csResponse;
        }
    }
}
