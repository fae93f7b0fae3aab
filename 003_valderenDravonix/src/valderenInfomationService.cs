/*
 * Answers client queries and commands for the server by handing each call to the DataManager
 * singleton. Read-only queries pass straight through. Most changing calls first validate the
 * session through CollectUtil.CheckInputSession, then check a permission through
 * DataManager.CheckPermission, perform the change only when that returns Success, and log an
 * account event carrying the success flag whether or not the change ran. Some list-taking calls
 * return early on an empty list before any session check, and several group and client-config
 * members return a fixed status without touching data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valderen.Dravonix.Remote;

namespace valderen.Dravonix
{
    public class valderenInfomationService : IonyxInfomation
    {
		public bool CheckDatabase()
		{
			// Reports DataManager's ready flag as is; no session is needed for this or the other
			// query members.
			return DataManager.Instance.IsDataReady;
		}

		public ServerProperty QueryServerProperty()
		{
			ServerProperty result = DataManager.Instance.ServerProperty;
			// When DataManager has no server property yet, a default-constructed one is returned
			// instead, so this method never yields null.
			if (result == null)
				result = new ServerProperty();
			return result;
		}

		public ServerDBStatus QueryDatabaseStatus()
		{
			return DataManager.Instance.DBStatus;
		}

		public int QueryDatabaseTransferProgress()
		{
			return DataManager.Instance.DBTransferProgress;
		}

		public List<valderen.Dravonix.Export.BatteryStatisticItem> QueryBatteryStatistic()
		{
			return DataManager.Instance.GetBatteryStatistic();
		}

		public List<valderen.Dravonix.Export.BatteryWarningItem> QueryBatteryWarning()
		{
			return DataManager.Instance.GetBatteryWarning();
		}

		public valderen.Dravonix.Export.BatteryTrackProgress QueryBatteryTrackProgress()
		{
			return DataManager.Instance.GetBatteryTrackProgress();
		}

		public List<HealthMonitor> QueryRecentHealth()
		{
			return DataManager.Instance.GetHealthHistory();
		}

		public HealthMonitor QueryLastHealth()
		{
			return DataManager.Instance.GetLastHealth();
		}

		public List<AlertInfo> QueryAlertList()
		{
			// Returns a new empty list on every call; DataManager is not asked for alerts.
			return new List<AlertInfo>();
		}

		public List<Alarm2EventItem> QueryAlarm2Event()
		{
			return DataManager.Instance.GetAlarm2Event();
		}

		public List<Alarm2EventItem> QueryHistoryAlarm2Event(TimeSpan range)
		{
			// The range is passed through unchanged; how it selects history is decided by
			// DataManager.
			return DataManager.Instance.GetHistoryAlarm2Event(range);
		}
		
		public List<RuntimeLogItem> QueryServerLog()
		{
			return DataManager.Instance.GetServerLog();
		}
		//computer part
		public List<ComputerInfo> QueryAllComputerInfo()
		{
			return DataManager.Instance.GetAllComputerInfo();
		}

		public SystemCmdStatus UpdateAllComputer(AccountSession session, List<ComputerInfo> vList)
		{
			// A failed session check returns SessionNull before the permission check, so nothing
			// is logged for it.
			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			SystemCmdStatus cmdStatus = DataManager.Instance.CheckPermission(session, PermissionType.RemoteControl);
			if (cmdStatus == SystemCmdStatus.Success)
				DataManager.Instance.UpdateAllComputer(vList);

			// The event is logged whether or not permission was granted, and the last argument
			// records which; for example, a denied RemoteControl check logs ApplyAllComputer with
			// false.
			DataManager.Instance.LogAccountEvent(session, AccountEvent.ApplyAllComputer, string.Empty, cmdStatus == SystemCmdStatus.Success);
			return cmdStatus;
		}

		public SystemCmdStatus DeleteComputer(AccountSession session, List<ComputerInfo> vList)
		{
			// An empty list returns Default before the session is checked, which also keeps
			// vList[0] from being read on an empty list below.
			if (vList.Count <= 0)
				return SystemCmdStatus.Default;

			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			SystemCmdStatus cmdStatus = DataManager.Instance.CheckPermission(session, PermissionType.RemoteControl);
			if (cmdStatus == SystemCmdStatus.Success)
				DataManager.Instance.DeleteComputer(vList);

			// Only the first computer's name goes into the log; for example, deleting A and B
			// records A alone.
			DataManager.Instance.LogAccountEvent(session, AccountEvent.DeleteComputer, vList[0].Name, cmdStatus == SystemCmdStatus.Success);
			return cmdStatus;
		}

		public ComputerMonitor QueryComputerMonitor(int computerID)
		{
			// Returns DataManager's last monitor record for the computer; what comes back for an
			// unknown ID is decided there.
			return DataManager.Instance.GetLastMonitorRecord(computerID);
		}

		public List<ComputerMonitor> QueryRecentMonitor(int computerID)
		{
			return DataManager.Instance.GetRecentMonitor(computerID);
		}

		public List<ComputerMonitor> QueryMonitorHistory(int computerID)
		{
			// This is the single-argument overload; QueryMonitorByTime below uses the overload
			// that takes a time window, a level and a limit.
			return DataManager.Instance.GetMonitorHistory(computerID);
		}

		public List<ComputerMonitor> QueryMonitorByTime(int ID, DateTime start, DateTime end, QueryTimeLevel level, int limit)
		{
			return DataManager.Instance.GetMonitorHistory(ID, start, end, level, limit);
		}

		public ComputerInfo QueryComputerInfo(int ID)
		{
			return DataManager.Instance.GetComputerInfo(ID);
		}

		//Battery part
		public BatteryInfo QueryBatteryInfo(int ID)
		{
			return DataManager.Instance.GetBattery(ID);
		}

		public BatteryMonitor QueryBatteryMonitor(int ID)
		{
			return DataManager.Instance.GetLastBatMonitorRecord(ID);
		}

		public List<BatteryMonitor> QueryRecentBatMonitor(int ID)
		{
			return DataManager.Instance.GetRecentBatMonitor(ID);
		}

		public List<BatteryMonitor> QueryBatMonitorHistory(int ID)
		{
			return DataManager.Instance.GetBatMonitorHistory(ID);
		}

		public List<BatteryMonitor> DumpBatMonitorHistory(int ID, int limit)
		{
			return DataManager.Instance.DumpBatMonitorHistory(ID, limit);
		}

		public List<BatteryMonitor> QueryBatMonitorAbnormal(float voltage, float temperature, DateTime start, DateTime end)
		{
			// Voltage, temperature and the time window are passed unchanged to DataManager, which
			// decides what counts as abnormal.
			return DataManager.Instance.GetBatMonitorAbnormal(voltage, temperature, start, end);
		}
		public List<BatteryMonitor> QueryBatMonitorByTime(int ID, DateTime start, DateTime end, QueryTimeLevel level, int limit)
		{
			// This time-window query with a level and a limit mirrors QueryMonitorByTime, but for
			// batteries.
			return DataManager.Instance.GetBatMonitorHistory(ID, start, end, level, limit);
		}
		public List<BatteryInfo> QueryAllBatteryInfo()
		{
			return DataManager.Instance.GetAllBatteryInfo();
		}

		public List<BatteryCycle> QueryBatteryCycle(int ID)
		{
			return DataManager.Instance.GetBatteryCycle(ID);
		}

		public List<BatteryCycle> QueryAllBatteryCycle()
		{
			return DataManager.Instance.GetAllBatteryCycle();
		}

		public SystemCmdStatus UpdateAllBattery(AccountSession session, List<BatteryInfo> vList)
		{
			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			// Battery edits use the same RemoteControl permission as computer edits.
			SystemCmdStatus cmdStatus = DataManager.Instance.CheckPermission(session, PermissionType.RemoteControl);
			if (cmdStatus == SystemCmdStatus.Success)
				DataManager.Instance.UpdateAllBattery(vList);

			DataManager.Instance.LogAccountEvent(session, AccountEvent.ApplyAllBattery, string.Empty, cmdStatus == SystemCmdStatus.Success);
			return cmdStatus;
		}

		public SystemCmdStatus DeleteBattery(AccountSession session, List<BatteryInfo> vList)
		{
			// As with computers, an empty list returns Default before any session check and
			// protects the vList[0] read below.
			if (vList.Count <= 0)
				return SystemCmdStatus.Default;

			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			SystemCmdStatus cmdStatus = DataManager.Instance.CheckPermission(session, PermissionType.RemoteControl);
			// Deletion runs only on Success; a denied check still reaches the log below with
			// false.
			if (cmdStatus == SystemCmdStatus.Success)
				DataManager.Instance.DeleteBattery(vList);

			DataManager.Instance.LogAccountEvent(session, AccountEvent.DeleteBattery, vList[0].Name, cmdStatus == SystemCmdStatus.Success);
			return cmdStatus;
		}

		//grouping
		public List<ComputerRelation> QueryAllComputerRelation()
		{
			return DataManager.Instance.GetAllComputerRelation();
		}
		public SystemCmdStatus AddNewComputerRelation(AccountSession session, ComputerRelation relation)
		{
			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			SystemCmdStatus cmdStatus = DataManager.Instance.CheckPermission(session, PermissionType.RemoteControl);
			if (cmdStatus == SystemCmdStatus.Success)
				DataManager.Instance.InsertComputerRelation(relation);

			// The new relation's name is logged even when permission is denied.
			DataManager.Instance.LogAccountEvent(session, AccountEvent.AddNewGroup, relation.Name, cmdStatus == SystemCmdStatus.Success);
			return cmdStatus;
		}
		public SystemCmdStatus ApplyComputerRelation(AccountSession session, List<ComputerRelation> vList)
		{
			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			SystemCmdStatus cmdStatus = DataManager.Instance.CheckPermission(session, PermissionType.RemoteControl);
			if (cmdStatus == SystemCmdStatus.Success)
				DataManager.Instance.ApplyComputerRelation(vList);

			// Applying relations logs ApplyGroup with an empty detail string.
			DataManager.Instance.LogAccountEvent(session, AccountEvent.ApplyGroup, string.Empty, cmdStatus == SystemCmdStatus.Success);
			return cmdStatus;
		}
		public SystemCmdStatus DeleteComputerRelation(AccountSession session, List<ComputerRelation> vRelations)
		{
			// Here an empty list returns SessionNull, not Default as in the computer and battery
			// deletes, and it is checked before the session.
			if (vRelations.Count == 0)
				return SystemCmdStatus.SessionNull;

			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			SystemCmdStatus cmdStatus = DataManager.Instance.CheckPermission(session, PermissionType.RemoteControl);
			if (cmdStatus == SystemCmdStatus.Success)
				DataManager.Instance.DeleteComputerRelation(vRelations);

			// Only the first relation's name is logged.
			DataManager.Instance.LogAccountEvent(session, AccountEvent.DeleteGroup, vRelations[0].Name, cmdStatus == SystemCmdStatus.Success);
			return cmdStatus;
		}
		//configuration
		public List<ComputerGroup> QueryAllComputerGroup()
		{
			// Returns a new empty list; DataManager is not consulted.
			return new List<ComputerGroup>();
		}
		/// <summary>
		/// This and the next two group members return SessionNull for any input, without checking
		/// the session or changing data.
		/// </summary>
		public SystemCmdStatus AddNewComputerGroup(AccountSession session, ComputerGroup group)
		{
			return SystemCmdStatus.SessionNull;
		}
		public SystemCmdStatus ApplyComputerGroup(AccountSession session, List<ComputerGroup> vList)
		{
			return SystemCmdStatus.SessionNull;
		}
		public SystemCmdStatus DeleteComputerGroup(AccountSession session, List<ComputerGroup> vGroups)
		{
			return SystemCmdStatus.SessionNull;
		}
		public ConfigData QueryLastestConfig()
		{
			return DataManager.Instance.GetCurrentConfig();
		}
		public SystemCmdStatus ApplyConfig(AccountSession session, ConfigData data)
		{
			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			// Server configuration is gated by AlertSetting, not RemoteControl, and is logged as
			// ApplyServerConfig.
			SystemCmdStatus cmdStatus = DataManager.Instance.CheckPermission(session, PermissionType.AlertSetting);
			if (cmdStatus == SystemCmdStatus.Success)
				DataManager.Instance.SetCurrentConfig(data);

			DataManager.Instance.LogAccountEvent(session, AccountEvent.ApplyServerConfig, string.Empty, cmdStatus == SystemCmdStatus.Success);
			return cmdStatus;
		}
		public SystemCmdStatus SubmitClientConfig(AccountSession session, List<int> vComputers, ClientPack pack)
		{
			// SubmitClientConfig and SubmitGroupConfig return SessionNull for any input and send
			// nothing.
			return SystemCmdStatus.SessionNull;
		}
		public SystemCmdStatus SubmitGroupConfig(AccountSession session, List<int> vGroups, ClientPack pack)
		{
			return SystemCmdStatus.SessionNull;
		}
		
		//remote control
		public SystemCmdStatus SubmitClientCommand(AccountSession session, CommandTask task, List<int> vComputers)
		{
			// An empty target list returns SessionNull before the session is checked, so no event
			// is logged.
			if (vComputers.Count == 0)
				return SystemCmdStatus.SessionNull;

			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			// Commands are gated by AlertSetting and logged as ApplyAlertSetting.
			SystemCmdStatus cmdStatus = DataManager.Instance.CheckPermission(session, PermissionType.AlertSetting);
			if (cmdStatus == SystemCmdStatus.Success)
				DataManager.Instance.SendClientCommand(task, vComputers);

			DataManager.Instance.LogAccountEvent(session, AccountEvent.ApplyAlertSetting, string.Empty, cmdStatus == SystemCmdStatus.Success);
			return cmdStatus;
		}
		public SystemCmdStatus SubmitGroupCommand(AccountSession session, CommandTask task, List<int> vGroups)
		{
			if (vGroups.Count == 0)
				return SystemCmdStatus.SessionNull;

			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			SystemCmdStatus cmdStatus = DataManager.Instance.CheckPermission(session, PermissionType.AlertSetting);
			// Group targets go to SendRelationCommand rather than SendClientCommand, and the event
			// is still logged as ApplyAlertSetting.
			if (cmdStatus == SystemCmdStatus.Success)
				DataManager.Instance.SendRelationCommand(task, vGroups);

			DataManager.Instance.LogAccountEvent(session, AccountEvent.ApplyAlertSetting, string.Empty, cmdStatus == SystemCmdStatus.Success);
			return cmdStatus;
		}
		public SystemCmdStatus ChangeCommandStatus(AccountSession session, List<CommandTask> vTask, CommandTaskStatus newStatus)
		{
			// There is no empty-list check here, so an empty vTask still goes through the session,
			// permission and logging steps.
			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			SystemCmdStatus cmdStatus = DataManager.Instance.CheckPermission(session, PermissionType.AlertSetting);
			if (cmdStatus == SystemCmdStatus.Success)
				DataManager.Instance.ChangeCommandStatus(vTask, newStatus);

			// Every status change is logged as DeleteAlert, whatever newStatus is.
			DataManager.Instance.LogAccountEvent(session, AccountEvent.DeleteAlert, string.Empty, cmdStatus == SystemCmdStatus.Success);
			return cmdStatus;
		}
		public void QueryAllCommand(int CommandID, out List<CommandTask> vCommands, out List<ClientCommandItem> vClientCommands)
		{
			// There is no session or permission check; both out lists are filled by DataManager.
			DataManager.Instance.QueryAllCommand(CommandID, out vCommands, out vClientCommands);
		}
		//event
		public SystemCmdStatus SubmitIgnoreEvent(AccountSession session, List<Alarm2EventItem> vIDList)
		{
			// An empty list returns SessionNull before the session check.
			if (vIDList.Count == 0)
				return SystemCmdStatus.SessionNull;

			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			SystemCmdStatus cmdStatus = DataManager.Instance.CheckPermission(session, PermissionType.AlertSetting);
			// Ignored events are passed as the full item list, and the log entry carries no item
			// detail.
			if (cmdStatus == SystemCmdStatus.Success)
				DataManager.Instance.IgnoreEvent(vIDList);

			DataManager.Instance.LogAccountEvent(session, AccountEvent.IgnoreAlarmEvent, string.Empty, cmdStatus == SystemCmdStatus.Success);
			return cmdStatus;
		}
		//account
		public SystemCmdStatus QueryAccountRegUploadKey(AccountSession session, out string csUserKey)
		{
			// The out key must be assigned before the early return, so a rejected session yields
			// an empty key along with SessionNull.
			csUserKey = string.Empty;
			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			// There is no permission check or account event here; DataManager receives the session
			// and decides both the status and the key.
			return DataManager.Instance.QueryAccountRegUploadKey(session, out csUserKey);
		}

		public SystemCmdStatus UpdateAccountRegUploadKey(AccountSession session, AccountInfo account)
		{
			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			// Only the session is checked here, and DataManager returns the status.
			return DataManager.Instance.UpdateAccountRegUploadKey(session, account);
		}

		//SMTP
		public Alarm2SmtpInfoItem QuerySMTPUser(string userkey)
		{
			// Takes no session; the user key is passed straight to DataManager.
			return DataManager.Instance.QuerySMTPUser(userkey);
		}
		public SystemCmdStatus SubmitSMTPSetting(AccountSession session, Alarm2SmtpInfoItem setting)
		{
			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			SystemCmdStatus cmdStatus = DataManager.Instance.CheckPermission(session, PermissionType.AlertSetting);
			if (cmdStatus == SystemCmdStatus.Success)
				DataManager.Instance.SubmitSMTPSetting(setting);

			// This is logged as AddSmtpSetting with an empty detail string, whether or not
			// permission was granted.
			DataManager.Instance.LogAccountEvent(session, AccountEvent.AddSmtpSetting, string.Empty, cmdStatus == SystemCmdStatus.Success);
			return cmdStatus;
		}
		public SystemCmdStatus UpdateSMTPSetting(AccountSession session, Alarm2SmtpInfoItem settingupdate)
		{
			if (!CollectUtil.CheckInputSession(session, true))
				return SystemCmdStatus.SessionNull;

			SystemCmdStatus cmdStatus = DataManager.Instance.CheckPermission(session, PermissionType.AlertSetting);
			// Updating uses the same AlertSetting permission as submitting and is logged as
			// UpdateSmtpSetting.
			if (cmdStatus == SystemCmdStatus.Success)
				DataManager.Instance.UpdateSMTPSetting(settingupdate);

			DataManager.Instance.LogAccountEvent(session, AccountEvent.UpdateSmtpSetting, string.Empty, cmdStatus == SystemCmdStatus.Success);
			return cmdStatus;
		}
    }
}
