/*
 * Defines a WCF contract for reading server status, health, alarms, computers, batteries,
 * monitors, relations, groups and commands, and for submitting changes to them. Every operation
 * that takes an AccountSession returns a SystemCmdStatus, and any data it returns travels through
 * out parameters. Operations without a session mostly return their data directly, except
 * QueryAllCommand, which returns two out lists.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using valderen.Dravonix.Remote;

namespace valderen.Dravonix
{
    /// <summary>
    /// ServiceContract makes the interface a WCF contract, and each OperationContract method
    /// becomes one operation. Changing a method name, parameter list or return type changes the
    /// messages every client must match.
    /// </summary>
    [ServiceContract]
    public interface IonyxInfomation
    {
        [OperationContract]
        bool CheckDatabase();

        [OperationContract]
        ServerProperty QueryServerProperty();

        /// <summary>
        /// Returns a ServerDBStatus, from Loading (1) to Ready (5).
        /// </summary>
        [OperationContract]
        ServerDBStatus QueryDatabaseStatus();

        [OperationContract]
        int QueryDatabaseTransferProgress();

        [OperationContract]
        List<HealthMonitor> QueryRecentHealth();

        [OperationContract]
        HealthMonitor QueryLastHealth();

        [OperationContract]
        List<AlertInfo> QueryAlertList();

        [OperationContract]
        List<Alarm2EventItem> QueryAlarm2Event();

        /// <summary>
        /// range is a TimeSpan, a length of time rather than a start and end date.
        /// </summary>
        [OperationContract]
        List<Alarm2EventItem> QueryHistoryAlarm2Event(TimeSpan range);

        [OperationContract]
        SystemCmdStatus SubmitIgnoreEvent(AccountSession session, List<Alarm2EventItem> vIDList);

        [OperationContract]
        List<RuntimeLogItem> QueryServerLog();

        /// <summary>
        /// The Export types are written with their full namespace because, among the program's
        /// namespaces, this file imports only Remote.
        /// </summary>
        [OperationContract]
        List<valderen.Dravonix.Export.BatteryStatisticItem> QueryBatteryStatistic();

        [OperationContract]
        List<valderen.Dravonix.Export.BatteryWarningItem> QueryBatteryWarning();

        [OperationContract]
        valderen.Dravonix.Export.BatteryTrackProgress QueryBatteryTrackProgress();

        [OperationContract]
        List<ComputerInfo> QueryAllComputerInfo();

        [OperationContract]
        SystemCmdStatus UpdateAllComputer(AccountSession session, List<ComputerInfo> vList);

        [OperationContract]
        SystemCmdStatus DeleteComputer(AccountSession session, List<ComputerInfo> vList);

        [OperationContract]
        ComputerMonitor QueryComputerMonitor(int computerID);

        [OperationContract]
        List<ComputerMonitor> QueryRecentMonitor(int computerID);

        [OperationContract]
        List<ComputerMonitor> QueryMonitorHistory(int computerID);

        /// <summary>
        /// Parameters run ID, start, end, level, limit, in the same order as QueryBatMonitorByTime;
        /// level takes a QueryTimeLevel from Minute (1) to FiveDay (5).
        /// </summary>
        [OperationContract]
        List<ComputerMonitor> QueryMonitorByTime(int ID, DateTime start, DateTime end, QueryTimeLevel level, int limit);

        [OperationContract]
        ComputerInfo QueryComputerInfo(int ID);

        [OperationContract]
        Alarm2SmtpInfoItem QuerySMTPUser(string userkey);

        [OperationContract]
        SystemCmdStatus SubmitSMTPSetting(AccountSession session, Alarm2SmtpInfoItem setting);

        [OperationContract]
        SystemCmdStatus UpdateSMTPSetting(AccountSession session, Alarm2SmtpInfoItem settingupdate);

        [OperationContract]
        BatteryInfo QueryBatteryInfo(int ID);

        [OperationContract]
        List<BatteryInfo> QueryAllBatteryInfo();

        [OperationContract]
        List<BatteryCycle> QueryBatteryCycle(int ID);

        [OperationContract]
        List<BatteryCycle> QueryAllBatteryCycle();

        [OperationContract]
        SystemCmdStatus UpdateAllBattery(AccountSession session, List<BatteryInfo> vList);

        [OperationContract]
        SystemCmdStatus DeleteBattery(AccountSession session, List<BatteryInfo> vList);

        [OperationContract]
        BatteryMonitor QueryBatteryMonitor(int ID);

        [OperationContract]
        List<BatteryMonitor> QueryRecentBatMonitor(int ID);

        [OperationContract]
        List<BatteryMonitor> QueryBatMonitorHistory(int ID);

        [OperationContract]
        List<BatteryMonitor> DumpBatMonitorHistory(int ID, int limit);

        /// <summary>
        /// Unlike the other battery monitor queries, this one takes no battery ID, only voltage and
        /// temperature values and a start and end time.
        /// </summary>
        [OperationContract]
        List<BatteryMonitor> QueryBatMonitorAbnormal(float voltage, float temperature, DateTime start, DateTime end);

        [OperationContract]
        List<BatteryMonitor> QueryBatMonitorByTime(int ID, DateTime start, DateTime end, QueryTimeLevel level, int limit);

        [OperationContract]
        List<ComputerRelation> QueryAllComputerRelation();

        [OperationContract]
        SystemCmdStatus AddNewComputerRelation(AccountSession session, ComputerRelation relation);

        [OperationContract]
        SystemCmdStatus ApplyComputerRelation(AccountSession session, List<ComputerRelation> vList);

        [OperationContract]
        SystemCmdStatus DeleteComputerRelation(AccountSession session, List<ComputerRelation> vRelations);

        [OperationContract]
        List<ComputerGroup> QueryAllComputerGroup();

        [OperationContract]
        SystemCmdStatus AddNewComputerGroup(AccountSession session, ComputerGroup group);

        [OperationContract]
        SystemCmdStatus ApplyComputerGroup(AccountSession session, List<ComputerGroup> vList);

        [OperationContract]
        SystemCmdStatus DeleteComputerGroup(AccountSession session, List<ComputerGroup> vGroups);

        [OperationContract]
        ConfigData QueryLastestConfig();

        [OperationContract]
        SystemCmdStatus ApplyConfig(AccountSession session, ConfigData data);

        /// <summary>
        /// The int list names computers here and groups in SubmitGroupConfig; both put the list
        /// before the ClientPack.
        /// </summary>
        [OperationContract]
        SystemCmdStatus SubmitClientConfig(AccountSession session, List<int> vComputers, ClientPack pack);

        [OperationContract]
        SystemCmdStatus SubmitGroupConfig(AccountSession session, List<int> vGroups, ClientPack pack);

        /// <summary>
        /// The command operations put the CommandTask before the id list, the reverse of the config
        /// operations above, so each call must keep its own order.
        /// </summary>
        [OperationContract]
        SystemCmdStatus SubmitClientCommand(AccountSession session, CommandTask task, List<int> vComputers);

        [OperationContract]
        SystemCmdStatus SubmitGroupCommand(AccountSession session, CommandTask task, List<int> vGroups);

        /// <summary>
        /// newStatus is the Remote CommandTaskStatus, not the CommandStatus declared in Enums.cs.
        /// </summary>
        [OperationContract]
        SystemCmdStatus ChangeCommandStatus(AccountSession session, List<CommandTask> vTask, CommandTaskStatus newStatus);

        /// <summary>
        /// Returns nothing directly: WCF carries both out lists back in the reply, so a client
        /// reads the CommandTask and ClientCommandItem lists from its out arguments.
        /// </summary>
        [OperationContract]
        void QueryAllCommand(int CommandID, out List<CommandTask> vCommands, out List<ClientCommandItem> vClientCommands);

        /// <summary>
        /// The key comes back through the out string, with the status as the return value.
        /// </summary>
        [OperationContract]
        SystemCmdStatus QueryAccountRegUploadKey(AccountSession session, out string csUserKey);

        [OperationContract]
        SystemCmdStatus UpdateAccountRegUploadKey(AccountSession session, AccountInfo account);
    }
}
