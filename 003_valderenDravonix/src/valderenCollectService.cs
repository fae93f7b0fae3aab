/*
 * Implements the IonyxCollect service contract by forwarding almost every call to the shared
 * DataManager.Instance singleton. Clients use it to register computers and batteries, push monitor
 * readings and remote info, and pull back pending commands, rules and configuration. The class
 * keeps no fields of its own, so all shared state sits in DataManager. A few calls add small
 * guards, such as a default server property or an empty answer while data is not ready.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing.Imaging;
using System.Data.SqlClient;

using valderen.Dravonix.Remote;
using valderen.Dravonix.Export;

namespace valderen.Dravonix
{
    public class valderenCollectService : IonyxCollect
    {
        #region ================= IonyxCollect =================

        public ServerProperty QueryServerProperty()
        {
            var result = DataManager.Instance.ServerProperty;
            // Falls back to a default-constructed ServerProperty when DataManager has none, so
            // callers do not receive null.
            if (result == null)
            {
                result = new ServerProperty();
            }
            return result;
        }

        public bool QueryDeviceInfo(string ComputerSN, out ComputerInfo info, List<string> vBatterySN, out List<BatteryInfo> vBatteryResult)
        {
            // DataManager is queried only once its data is ready; the returned bool tells the
            // caller whether the out values are real results.
            bool result = DataManager.Instance.IsDataReady;
            if (result)
            {
                DataManager.Instance.QueryDeviceInfo(ComputerSN, out info, vBatterySN, out vBatteryResult);
            }
            else
            {
                // Both out parameters must be assigned on every path, so an empty ComputerInfo and
                // an empty list go back alongside false.
                info = new ComputerInfo();
                vBatteryResult = new List<BatteryInfo>();
            }
            return result;
        }

        public int RegisterComputerInfo(ComputerInfo computer)
        {
            return DataManager.Instance.InsertComputerInfo(computer);
        }

        public void RegisterBatteryInfo(List<BatteryInfo> vBattery)
        {
            DataManager.Instance.InsertBatteryInfo(vBattery);
        }

        public RemotePack UpdateComputerMonitor(ComputerMonitor monitor, List<BatteryMonitor> vBatMonitor)
        {
            // Hands the readings to DataManager's cache and returns whatever RemotePack it
            // produces for the client.
            return DataManager.Instance.CacheMonitorRecord(monitor, vBatMonitor);
        }

        /// <summary>
        /// String-based variant of UpdateComputerMonitor: both arguments and the result pass to and
        /// from DataManager as strings, with no parsing here.
        /// </summary>
        public string UpdateComputerMonitorLite(string ComputerMonitor, string BatteryMonitors)
        {
            return DataManager.Instance.CacheMonitorRecordLite(ComputerMonitor, BatteryMonitors);
        }

        public void UpdateRemoteInfo(RemoteInfo info, bool bFirstReport, List<int> vBatteryID)
        {
            DataManager.Instance.CacheRemoteInfo(info);
        }

        /// <summary>
        /// Combines three steps in one round trip: cache the remote info, register the computer and
        /// its batteries, then return the commands held for info.ComputerID.
        /// </summary>
        public List<CommandTask> SyncRemoteData(RemoteInfo info, DeviceUnit computer, List<DeviceUnit> vBattery)
        {
            DataManager.Instance.CacheRemoteInfo(info);
            DataManager.Instance.ConnectDevice2(computer, vBattery);
            return DataManager.Instance.QueryComputerCommand(info.ComputerID);
        }

        public void ConnectDevice(int ComputerID, List<int> vBatteryID)
        {

        }

        public void ConnectDevice2(DeviceUnit computer, List<DeviceUnit> vBattery)
        {
            DataManager.Instance.ConnectDevice2(computer, vBattery);
        }

        public CommandTask QueryComputerRules(DeviceUnit computer)
        {
            return DataManager.Instance.GetComputerRules(computer);
        }

        public void FinishSyncRules(DeviceUnit computer)
        {
            DataManager.Instance.FinishSyncRules(computer);
        }

        public void FinishRemoteCommand(RemotePack pack)
        {
            DataManager.Instance.FinishRemotePack(pack);
        }

        public void AddAlertInfo(List<AlertInfo> vList)
        {

        }

        public void ClearAlertInfo(List<AlertInfo> vList)
        {

        }

        public void AddAlarm2Event(DeviceUnit computer, List<Alarm2EventItem> vList)
        {
            DataManager.Instance.AddAlarm2Event(computer, vList);
        }

        public void ReportSaveInfo(ComputerInfo cInfo, List<BatteryInfo> vBatInfo)
        {
            DataManager.Instance.ReportSaveInfo(cInfo, vBatInfo);
        }

        public ConfigData QueryLastestConfig()
        {
            return DataManager.Instance.GetCurrentConfig();
        }

        public ClientPack QueryClientConfig(int ID)
        {
            ClientPack result = new ClientPack();

            return result;
        }

        public DateTime QueryServerTime()
        {
            // Reports the server clock in UTC so clients can compare it without time-zone
            // conversion.
            return DateTime.UtcNow;
        }

        public CommandTask QueryRemoteCommand(CommandExchange target)
        {
            return DataManager.Instance.QueryRemoteCommand(target);
        }

        public void UpdateCommand(List<CommandExchange> vList)
        {
            DataManager.Instance.UpdateCommand(vList);
        }

        public void ResetClientUpdateStatus(string RegisterSN, string csExtractGUID)
        {
            DataManager.Instance.ResetClientUpdateStatus(RegisterSN, csExtractGUID);
        }

        public void ReportWarning(List<BatteryWarningItem> vList)
        {
            DataManager.Instance.ReportWarning(vList);
        }

        #endregion

    }
}
