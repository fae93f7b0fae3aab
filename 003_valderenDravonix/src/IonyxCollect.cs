using System;
using System.Collections.Generic;
using System.ServiceModel;

using valderen.Dravonix.Remote;
using valderen.Dravonix.Export;

namespace valderen.Dravonix
{
    /// <summary>
    /// Contract the clients report through: device registration, monitor data, remote commands,
    /// rules and alarm events.
    /// </summary>
    [ServiceContract]
    public interface IonyxCollect
    {
        [OperationContract]
        ServerProperty QueryServerProperty();

        [OperationContract]
        bool QueryDeviceInfo(string ComputerSN, out ComputerInfo info, List<string> vBatterySN, out List<BatteryInfo> vBatteryResult);

        [OperationContract]
        int RegisterComputerInfo(ComputerInfo computer);

        [OperationContract]
        void RegisterBatteryInfo(List<BatteryInfo> vBattery);

        [OperationContract]
        RemotePack UpdateComputerMonitor(ComputerMonitor monitor, List<BatteryMonitor> vBatMonitor);

        [OperationContract]
        string UpdateComputerMonitorLite(string ComputerMonitor, string BatteryMonitors);

        [OperationContract]
        void UpdateRemoteInfo(RemoteInfo info, bool bFirstReport, List<int> vBatteryID);

        [OperationContract]
        List<CommandTask> SyncRemoteData(RemoteInfo info, DeviceUnit computer, List<DeviceUnit> vBattery);

        [OperationContract]
        void ConnectDevice(int ComputerID, List<int> vBatteryID);

        [OperationContract]
        void ConnectDevice2(DeviceUnit computer, List<DeviceUnit> vBattery);

        [OperationContract]
        CommandTask QueryComputerRules(DeviceUnit computer);

        [OperationContract]
        void FinishSyncRules(DeviceUnit computer);

        [OperationContract]
        void FinishRemoteCommand(RemotePack pack);

        [OperationContract]
        void AddAlertInfo(List<AlertInfo> vList);

        [OperationContract]
        void ClearAlertInfo(List<AlertInfo> vList);

        [OperationContract]
        void AddAlarm2Event(DeviceUnit computer, List<Alarm2EventItem> vList);

        [OperationContract]
        void ReportSaveInfo(ComputerInfo cInfo, List<BatteryInfo> vBatInfo);

        [OperationContract]
        ConfigData QueryLastestConfig();

        [OperationContract]
        ClientPack QueryClientConfig(int ID);

        [OperationContract]
        DateTime QueryServerTime();

        [OperationContract]
        CommandTask QueryRemoteCommand(CommandExchange target);

        [OperationContract]
        void UpdateCommand(List<CommandExchange> vList);

        [OperationContract]
        void ResetClientUpdateStatus(string RegisterSN, string csExtractGUID);

        [OperationContract]
        void ReportWarning(List<BatteryWarningItem> vList);
    }
}
