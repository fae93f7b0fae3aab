/*
 * Pushes remote control info to the collect service and, for connect-time reports, syncs commands
 * and alarm rules. The RemoteInfo constructor takes the plain path that calls UpdateRemoteInfo.
 * The HardwareSampler constructor turns on report-by-connect, which first checks the server
 * property and the local database GUID. When the SyncRemoteInfo feature is on, that path calls
 * SyncRemoteData with ConnectDevice, imports the returned commands and may download alarm rules.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using valderen.Dravonix;
using valderen.Dravonix.DB;
using valderen.Dravonix.Remote;
using valderen.Dravonix.Task;
using ClientAP.Alarm;
using ClientAP.Hardware;

namespace ClientAP.Task
{
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class UpdateRemoteInfoTask : OTask
    {
        private RemoteInfo m_remoteInfo;
        private bool m_bReportByConnect = false;
        private List<int> m_vBatteryID = new List<int>();
        private DBAccess m_database;
        private HardwareSampler m_computer;

        public UpdateRemoteInfoTask(RemoteInfo info)
        {
            InitialTask(info);
        }

        /// <summary>
        /// Shared by both constructors; it resets the battery ID list and creates an empty
        /// ConnectDevice.
        /// </summary>
        private void InitialTask(RemoteInfo info)
        {
            this.Name = "UpdateRemoteInfoTask";
            m_remoteInfo = info;
            m_vBatteryID = new List<int>();
            this.ConnectDevice = new ComputerConnectedDevice();
        }

        public UpdateRemoteInfoTask(HardwareSampler computer)
        {
            m_bReportByConnect = true;
            m_computer = computer;
            m_database = computer.GetDatabase();
            // The sampler's control info becomes the info to push.
            InitialTask(computer.ControlInfo);
        }

        /// <summary>
        /// Sent only on the UpdateRemoteInfo path.
        /// </summary>
        public List<int> vBatteryID
        {
            get { return m_vBatteryID; }
            set { m_vBatteryID = value; }
        }

        public ComputerConnectedDevice ConnectDevice
        {
            get;
            set;
        }

        /// <summary>
        /// When set, Run skips the server property and database checks and asks for a rule
        /// download. It also sends FinishSyncRules when SyncRelationRules is supported.
        /// </summary>
        public bool SyncAlarm
        {
            get;
            set;
        }

        protected override void Run()
        {
            if (!OClient.Instance.CheckValid())
            {
                return;
            }

            IonyxCollect service = OClient.Instance.Collect;
            if (service == null)
            {
                return;
            }

            bool bSyncRule = false;
            if (this.SyncAlarm)
            {
                bSyncRule = true;
            }
            else if (m_bReportByConnect)
            {
                if (OClient.Instance.Info != null)
                {
                    OClient.Instance.CheckServerProperty(OClient.Instance.Info);
                }
                // A new server GUID, after a successful command reset, forces a rule download.
                bSyncRule = CheckDatabaseMatched();
            }

            try
            {
                // Update hardware control to server and sync device rules
                if (Config.Instance.SupportFeature(NewFeature.SyncRemoteInfo) && m_bReportByConnect)
                {
                    // Reached only by tasks built from a sampler; tasks built from a RemoteInfo
                    // always use UpdateRemoteInfo below.
                    List<CommandTask> vCommandTask = service.SyncRemoteData(m_remoteInfo, ConnectDevice.Computer, ConnectDevice.vBattery);
                    CommandTracker.Instance.ImportCommand(vCommandTask);

                    // bSyncRule already includes SyncAlarm, so rules are downloaded when SyncAlarm
                    // is set or the server GUID changed.
                    if (Config.Instance.SupportFeature(NewFeature.SyncAlarmRule) && (bSyncRule || this.SyncAlarm))
                    {
                        CommandTask ruleTask = service.QueryComputerRules(ConnectDevice.Computer);
                        Alarm2Tracker.Instance.ExtractAlarmCommand(ruleTask);
                        RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Finish download alarm rule again, rule count: {0}.", ruleTask.Pack.Count.ToString()));

                        if (this.SyncAlarm && Config.Instance.SupportFeature(NewFeature.SyncRelationRules))
                        {
                            service.FinishSyncRules(ConnectDevice.Computer);
                            RuntimeLog.Instance.Log(LogStatus.Default, "Report sync rules finished to server");
                        }
                    }
                }
                else
                {
                    service.UpdateRemoteInfo(m_remoteInfo, m_bReportByConnect, m_vBatteryID);
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Update remote info error,", e);
                OClient.Instance.TakeExecption(e);
            }
        }

        protected override void Release()
        {
            // Only the info reference is dropped; ConnectDevice is left as it is.
            m_remoteInfo = null;
        }

        /// <summary>
        /// Returns true only when the local database GUID differs from the configured server GUID,
        /// compared ordinally and case-sensitively, and the client command reset succeeds. A
        /// matching GUID, a missing sampler or a failed reset gives false.
        /// </summary>
        private bool CheckDatabaseMatched()
        {
            bool bResult = false;
            if (m_computer == null)
            {
                return bResult;
            }

            DBAccess database = m_computer.GetDatabase();
            string strRecordGUID = database.Property.GUID;
            if (string.CompareOrdinal(strRecordGUID, Config.Instance.Data.ServerProperty.GUID) != 0)
            {
                try
                {
                    database.ResetClientCommand(Config.Instance.Data.ServerProperty.GUID);
                    CommandTracker.Instance.ResetCommand(m_computer);
                    RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Detect connect to new server (ID={0}), reset client command.", Config.Instance.Data.ServerProperty.GUID));
                    bResult = true;
                }
                catch (Exception e)
                {
                    RuntimeLog.Instance.Exception("Reset client command db error,", e);
                }
            }
            else
            {
                RuntimeLog.Instance.Log(LogStatus.Default, "Local database GUID matched, GUID: " + strRecordGUID);
            }

            return bResult;
        }
    };
}
