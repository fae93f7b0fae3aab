/*
 * Runs the periodic reporting cycle for one hardware sampler. Each Run either saves readings to
 * the local database at most every 30 seconds and checks offline alarms, or, when the client
 * connection is valid, posts the readings to the collect service. In the online case it handles
 * the remote commands and config timestamp in the returned pack and reports connected devices. The
 * JSON/XML choice, the last online report time, the offline save throttle and the GC timer are
 * kept in fields across runs. ServerRequestRegisterDevice and UpdateUISetting are flags raised
 * here for callers to read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using valderen.Hardware;
using valderen.Dravonix;
using valderen.Dravonix.DB;
using valderen.Dravonix.Export;
using valderen.Dravonix.Remote;
using valderen.Dravonix.Task;
using ClientAP.Alarm;
using ClientAP.Hardware;
using ClientAP.Properties;
using ShareUILibrary.Task;

namespace ClientAP.Task
{
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class ReportTask : ConnectTask
    {
        private HardwareSampler m_computer;
        private InfoChecker m_infoChecker;
        private DBAccess m_database;
        private DateTime m_lastSaveOffline;
        private DateTime m_lastReportOnline;
        private DateTime m_lastGC;
        /// <summary>
        /// Thirty seconds; it throttles both offline saves and the forced garbage collection in
        /// Run.
        /// </summary>
        private TimeSpan m_offlineRange = new TimeSpan(0, 0, 30);
        private ReportChecker m_valueChecker = new ReportChecker();
        /// <summary>
        /// Starts true and switches to false the first time the server rejects the JSON upload;
        /// ResetAfterConnectServer sets it back, so a new server connection tries JSON again.
        /// </summary>
        private bool m_bSupportJson = true;

        public ReportTask(HardwareSampler computer)
        {
            Name = "ReportTask";
            m_computer = computer;
            m_infoChecker = new InfoChecker();
            m_infoChecker.SetupChecker(m_computer);
            m_bAutoRelease = false;
        }

        public void ResetAfterConnectServer()
        {
            m_bSupportJson = true;
        }
        
        /// <summary>
        /// Raised when the server sends a RegisterDevice command; this class only ever sets it to
        /// true.
        /// </summary>
        public bool ServerRequestRegisterDevice
        {
            get;
            set;
        }

        /// <summary>
        /// Raised after a newer server config is downloaded and saved; this class only ever sets it
        /// to true.
        /// </summary>
        public bool UpdateUISetting
        {
            get;
            set;
        }

        protected override void Run()
        {
            if (m_computer == null)
            {
                return;
            }

            // The database handle is fetched lazily here so that SaveOfflineData finds it set.
            CheckDatabase();
            // With a registered local database, readings are stored instead of sent, even when the
            // server is reachable.
            if (m_computer.RegisterLocalDatabase)
            {
                ProcSaveOffline();
                ProcCheckOfflineAlarm();
            }
            else
            {
                if (OClient.Instance.CheckValid())
                {
                    ProcOnlineReport();
                }
                else
                {
                    ProcCheckOfflineAlarm();
                }
            }

            // Simulated samplers stop here and skip the battery keeper save and the forced
            // collection.
            if (m_computer.MulitSimulate)
            {
                return;
            }

            if (m_computer.Info.IsZeusSeries())
            {
                List<BatteryInfo> vBat = new List<BatteryInfo>();
                m_computer.QueryAllBatteryInfo(vBat);
                // Only the first battery returned is kept.
                if (vBat.Count > 0)
                {
                    BatteryKeeper.Instance.Save(vBat[0]);
                }
            }

            // Do GC every 30 seconds
            DateTime tNow = DateTime.Now;
            // m_lastGC starts at its default value, so the first run collects at once; after that,
            // a collection happens once more than 30 seconds have passed.
            if ((tNow - m_lastGC) > m_offlineRange)
            {
                m_lastGC = tNow;

                // Collect, wait for finalizers, then collect again, so objects released by
                // finalizers are reclaimed in the same pass.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        private void ProcOnlineReport()
        {
            try
            {
                IonyxCollect service = OClient.Instance.Collect;
                if (service == null)
                {
                    return;
                }

                List<BatteryMonitor> vBatMonitor = new List<BatteryMonitor>();
                m_computer.CollectResult(vBatMonitor);
                // The checker returns false only when at least one battery reading is invalid and
                // the tracker does not mark that error as repeated. The whole cycle is then
                // skipped without updating the report time.
                if (!m_valueChecker.IsErrorRepeated(vBatMonitor))
                {
                    return;
                }

                // The readings go to the server as online
                m_computer.Monitor.RunStatus = OperateStatus.Online;
                foreach (BatteryMonitor bat in vBatMonitor)
                {
                    bat.RunStatus = OperateStatus.Online;
                }

                if (!m_computer.MulitSimulate)
                {
                    if (!m_computer.IsonyxProduct())
                    {
                        // Reset hardware sensor values first, if report succeed and checker not trigger offline event, will be override by sensor value
                        m_computer.Monitor.Reset();
                    }
                }

                // A null pack means there was no service or the JSON call was rejected; returning
                // here leaves the online report time unchanged.
                RemotePack pack = ReportToServer(m_computer.Monitor, vBatMonitor);
                if (pack == null)
                {
                    return;
                }

                // Commands are handled and acknowledged before the time, alarm, info and config
                // checks that read the same pack.
                ProcessRemoteCommand(pack);
                if (!m_computer.MulitSimulate)
                {
                    ServerTime.Instance.CheckPackTime(pack);
                    CommandTracker.Instance.ReceivedListener(pack);
                    Alarm2Tracker.Instance.DoCheck();
                    m_infoChecker.DoCheck(pack);
                    this.CheckUpdateSettings(pack);
                }

                // Control changes are pushed only when the pack carried no commands. An UpdateInfo
                // command already pushes remote info and clears ControlChange.
                if (m_computer.Controller.ControlChange && (pack.Content.Count == 0))
                {
                    UpdateRemoteInfoToServer(false);
                    RuntimeLog.Instance.Log(LogStatus.Default, "Finish update hardware control result to server.");
                }

                // Report connected device
                List<BatteryInfo> vConnectBat = new List<BatteryInfo>();
                ComputerInfo infoConnect = m_computer.QueryReportInfo(vConnectBat);
                // Devices are sent when the computer is registered or at least one battery is
                // connected.
                if (infoConnect.IsRegistered() || (vConnectBat.Count > 0))
                {
                    service.ReportSaveInfo(infoConnect, vConnectBat);
                }

                // Reached only when the report round trip finished without an exception.
                UpdateReportTime(true);
            }
            catch (Exception e)
            {
                // Any failure in the cycle is logged and handed to the client, and the report time
                // is not stamped.
                RuntimeLog.Instance.Exception("Report client monitor error,", e);
                OClient.Instance.TakeExecption(e);
            }
        }

        /// <summary>
        /// Returns the server's command pack, or null when no service is available or the JSON call
        /// is rejected.
        /// </summary>
        private RemotePack ReportToServer(ComputerMonitor monitor, List<BatteryMonitor> vBatMonitor)
        {
            RemotePack pack = null;
            IonyxCollect service = OClient.Instance.Collect;
            if (service != null)
            {
                if (m_bSupportJson)
                {
                    try
                    {
                        // The computer and battery readings are both converted to strings, and the
                        // reply string is parsed back into a RemotePack.
                        string computermontorstring = CollectUtil.ConvertComputerMonitor(m_computer.Monitor);
                        string batstring = CollectUtil.ConvertBatteryMonitor(vBatMonitor);
                        string remoteString = service.UpdateComputerMonitorLite(computermontorstring, batstring);
                        pack = CollectUtil.ParseRemotePack(remoteString);
                    }
                    catch (ActionNotSupportedException e)
                    {
                        // Only ActionNotSupportedException switches formats. This run returns
                        // null, and the next run uses UpdateComputerMonitor with the objects.
                        // Other exceptions reach the caller.
                        RuntimeLog.Instance.Exception("JSON format not support,", e);
                        m_bSupportJson = false;
                    }
                }
                else
                {
                    pack = service.UpdateComputerMonitor(m_computer.Monitor, vBatMonitor);
                }
            }
            return pack;
        }

        /// <summary>
        /// UpdateInfo with content exactly "valderenSyncAlarm" (ordinal compare) triggers a rule sync,
        /// and any other UpdateInfo pushes control info. The whole pack is then acknowledged as
        /// Success in one call, whatever the command types.
        /// </summary>
        private void ProcessRemoteCommand(RemotePack pack)
        {
            if (pack.Content.Count <= 0)
            {
                return;
            }

            foreach (RemoteCommand command in pack.Content)
            {
                if (command.Command == RemoteCommandType.UpdateInfo)
                {
                    UpdateRemoteInfoToServer(string.CompareOrdinal(command.Content, "valderenSyncAlarm") == 0);
                    m_computer.MarkReport(true);
                }
                else if (command.Command == RemoteCommandType.RegisterDevice)
                {
                    this.ServerRequestRegisterDevice = true;
                }
                else if (command.Command == RemoteCommandType.UploadClientLog)
                {
                    UploadClientLogTask.GenUploadTask(m_computer.Info.ComputerID);
                }

                RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Receive remote command, cmd: {0}.", command.Command.ToString()));
            }

            // Finish remote command
            pack.Status = CommandStatus.Success;
            IonyxCollect service = OClient.Instance.Collect;
            if (service == null)
            {
                return;
            }

            try
            {
                service.FinishRemoteCommand(pack);
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Report report command finish error,", e);
                OClient.Instance.TakeExecption(e);
            }
        }
        
        /// <summary>
        /// Clears ControlChange first, then queues an UpdateRemoteInfoTask on the task agent. A
        /// rule sync builds the task from the whole sampler with SyncAlarm set, which puts it on
        /// the connect-based path; otherwise the task carries only the sampler's control info.
        /// </summary>
        private void UpdateRemoteInfoToServer(bool bSyncRule)
        {
            m_computer.Controller.ControlChange = false;

            if (bSyncRule)
            {
                RuntimeLog.Instance.Log(LogStatus.Default, "Receive sync client alarm rule command.");
                UpdateRemoteInfoTask task = new UpdateRemoteInfoTask(m_computer);
                task.ConnectDevice.SetComputer(m_computer.Info);
                task.SyncAlarm = bSyncRule;
                TaskAgent.Instance.Add(task);
            }
            else
            {
                UpdateRemoteInfoTask task = new UpdateRemoteInfoTask(m_computer.ControlInfo);
                TaskAgent.Instance.Add(task);
            }
        }

        private void CheckDatabase()
        {
            if (m_database == null)
            {
                m_database = m_computer.GetDatabase();
            }
        }

        private void ProcSaveOffline()
        {
            try
            {
                SaveOfflineData();
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Save offline data error,", e);
            }
        }

        /// <summary>
        /// Runs the local command and alarm checks used when readings are not sent to the server.
        /// They are skipped for simulated samplers, and errors are only logged.
        /// </summary>
        private void ProcCheckOfflineAlarm()
        {
            try
            {
                if (!m_computer.MulitSimulate)
                {
                    CommandTracker.Instance.PacketVerified();
                    Alarm2Tracker.Instance.StartCheck();
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Offline client check alarm error,", e);
            }
        }

        /// <summary>
        /// Writes one snapshot of computer and battery readings, plus their infos, to the local
        /// database, at most once per 30 seconds.
        /// </summary>
        private void SaveOfflineData()
        {
            if (m_database == null)
            {
                return;
            }

            if (!m_computer.RegisterLocalDatabase)
            {
                return;
            }

            // The first call only records the time and still saves. For example, with a first save
            // at 0 s, a call at 20 s returns, and a call at 31 s saves and restarts the interval.
            if (m_lastSaveOffline.Ticks == 0)
            {
                m_lastSaveOffline = System.DateTime.Now;
            }
            else
            {
                System.DateTime tNow = System.DateTime.Now;
                if ((tNow - m_lastSaveOffline) < m_offlineRange)
                {
                    return;
                }
                m_lastSaveOffline = tNow;
            }

            // Insert computer monitor information to database
            DateTime now = DateTime.UtcNow;
            List<ComputerMonitor> vComputerData = new List<ComputerMonitor>();
            m_computer.Monitor.LogTime = now;
            vComputerData.Add(m_computer.Monitor);

            // Insert battery monitor information to database
            List<BatteryMonitor> vBatMonitor = new List<BatteryMonitor>();
            m_computer.CollectResult(vBatMonitor);
            foreach (BatteryMonitor bat in vBatMonitor)
            {
                bat.LogTime = now;
            }

            List<ComputerInfo> vData = new List<ComputerInfo>();
            List<BatteryInfo> vBattery = new List<BatteryInfo>();

            ComputerInfo computer = m_computer.Info;
            computer.NeedSave = true;
            // Stored infos carry the latest successful online report time, and an older value
            // never replaces a newer one.
            if (m_lastReportOnline > computer.LastReportTime)
            {
                computer.LastReportTime = m_lastReportOnline;
            }
            vData.Add(computer);

            m_computer.QueryAllBatteryInfo(vBattery);
            foreach (BatteryInfo bat in vBattery)
            {
                bat.NeedSave = true;
                if (m_lastReportOnline > bat.LastReportTime)
                {
                    bat.LastReportTime = m_lastReportOnline;
                }
            }

            m_database.InsertMonitor(vComputerData, vBatMonitor, vData, vBattery);
            UpdateReportTime(false);
        }

        /// <summary>
        /// Marks the computer as reported and stamps the online time only for online reports. Once
        /// any online report has happened, it copies the last online time to the computer and to
        /// every battery info. Offline saves leave that time unchanged.
        /// </summary>
        private void UpdateReportTime(bool bOnline)
        {
            if (!m_computer.Info.Reported)
            {
                m_computer.Info.Reported = true;
            }

            if (bOnline)
            {
                m_lastReportOnline = DateTime.UtcNow;
            }

            if (m_lastReportOnline.Ticks > 0)
            {
                m_computer.Info.LastReportTime = m_lastReportOnline;
                List<BatteryInfo> vBattery = new List<BatteryInfo>();
                m_computer.QueryAllBatteryInfo(vBattery);
                foreach (BatteryInfo bat in vBattery)
                {
                    bat.LastReportTime = m_lastReportOnline;
                }
            }
        }

        /// <summary>
        /// Downloads and saves the server config only when the pack's config time, converted to
        /// local time, is newer than the local config time.
        /// </summary>
        private void CheckUpdateSettings(RemotePack pack)
        {
            if (ServerTime.Instance.ToLocalTime(pack.LastConfigTime) > Config.Instance.ConfigTime)
            {
                IonyxCollect service = OClient.Instance.Collect;
                if (service != null)
                {
                    Config.Instance.Update(service.QueryLastestConfig());
                    RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Download server config, report: {0} seconds, save: {1} seconds.", Config.Instance.Data.ReportInterval, Config.Instance.Data.SaveInterval));
                    this.UpdateUISetting = true;
                    Config.Instance.Save();
                }
            }
        }
    };
}
