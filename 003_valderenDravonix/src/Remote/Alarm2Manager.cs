/*
 * Keeps the in-memory alarm state and the database in step. LoadData seeds the monitor pool and
 * the event collector from stored relations, monitors and running events. Later calls pass client
 * changes, relation changes and rule commands into the pool. ScheduleCheck is the periodic path:
 * it hands a device pack to the pool through an Alarm2Passport built on the shared Alarm2Action,
 * has the collector gather events, saves new and changed monitors, rules and events, and refreshes
 * the collector's event properties for changed monitors. Initial must supply the DBAccess before
 * any method that queries or saves is called, because m_dbAccess starts out null.
 */
using valderen.Dravonix.DB;
using System;
using System.Collections.Generic;

namespace valderen.Dravonix.Remote
{
    /// <summary>
    /// Process-wide singleton that coordinates the monitor pool, the event collector and the
    /// database. Every public member takes the same _accessKey lock that guards instance creation;
    /// GetHistoryEvent takes it only after its database query.
    /// </summary>
    class Alarm2Manager
    {
        /// <summary>
        /// Created lazily inside the Instance getter, under _accessKey.
        /// </summary>
        private static Alarm2Manager instance = null;
        private static readonly object _accessKey = new object();

        private Alarm2MonitorPool m_monitorPool;
        private Alarm2Collector m_collector;
        /// <summary>
        /// Built on m_collector, so it works with the same collector instance that ScheduleCheck
        /// later reads events from and saves.
        /// </summary>
        private Alarm2Action m_action;
        /// <summary>
        /// Assigned only by Initial and stays null until then.
        /// </summary>
        private DBAccess m_dbAccess;

        private Alarm2Manager()
        {
            m_monitorPool = new Alarm2MonitorPool();
            m_collector = new Alarm2Collector();
            m_action = new Alarm2Action(m_collector);
        }

        public static Alarm2Manager Instance
        {
            get
            {
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new Alarm2Manager();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Assigns the database field without taking _accessKey.
        /// </summary>
        public void Initial(DBAccess db)
        {
            m_dbAccess = db;
        }

        public void LoadData(List<ComputerInfo> vInfos)
        {
            lock (_accessKey)
            {
                // Relations and monitors are read first so the pool can be built from them. The
                // collector then gets the running events and the last stored event ID, and finally
                // UpdateEventProperty receives the same monitor list.
                List<ComputerRelation> vRelations = m_dbAccess.QueryAllComputerRelation();
                List<Alarm2Monitor> vMonitors = m_dbAccess.QueryAllAlarmMonitor();
                m_monitorPool.LoadData(vInfos, vRelations, vMonitors);

                List<Alarm2EventItem> vRunningEvent = m_dbAccess.QueryRunningEvent();
                int eventID = m_dbAccess.QueryLastEventID();
                m_collector.LoadData(vRunningEvent, eventID);
                m_collector.UpdateEventProperty(vMonitors);
            }
        }

        public void LoadClient(ComputerInfo computer)
        {
            lock (_accessKey)
            {
                m_monitorPool.LoadClient(computer);
            }
        }

        public List<int> DeleteClient(List<ComputerInfo> vComputer)
        {
            lock (_accessKey)
            {
                return m_monitorPool.DeleteClient(vComputer);
            }
        }

        public void LoadRelation(ComputerRelation relation)
        {
            lock (_accessKey)
            {
                m_monitorPool.LoadRelation(relation);
            }
        }
        public List<int> DeleteRelation(List<ComputerRelation> vRelations)
        {
            lock (_accessKey)
            {
                return m_monitorPool.DeleteRelation(vRelations);
            }
        }

        public void UpdateRelationConnect(List<ComputerInfo> vComputer)
        {
            lock (_accessKey)
            {
                m_monitorPool.UpdateRelationConnect(vComputer);
            }
        }

        /// <summary>
        /// Nothing changes unless the task holds at least one item in the alarm command range.
        /// Matching items are converted to rules and applied to each listed computer.
        /// </summary>
        public void AddClientCommand(CommandTask task, List<int> vComputers)
        {
            lock (_accessKey)
            {
                List<CommandItem> vList;
                if (Alarm2Creator.IsChangeAlarmCommand(task, out vList))
                {
                    List<Alarm2Compare> vRules = Alarm2Creator.ConvertCommandItem(vList);
                    m_monitorPool.UpdateClientRule(vRules, vComputers);
                }
            }
        }

        /// <summary>
        /// The same converted rules go to the listed computers and then to the listed relations,
        /// with bApplyAll passed straight through to the pool.
        /// </summary>
        public void AddGroupCommand(CommandTask task, List<int> vRelation, bool bApplyAll, List<int> vComputers)
        {
            lock (_accessKey)
            {
                List<CommandItem> vList;
                if (Alarm2Creator.IsChangeAlarmCommand(task, out vList))
                {
                    List<Alarm2Compare> vRules = Alarm2Creator.ConvertCommandItem(vList);
                    m_monitorPool.UpdateClientRule(vRules, vComputers);
                    m_monitorPool.UpdateRelationRule(vRules, vRelation, bApplyAll);
                }
            }
        }

        public void ScheduleCheck(Alarm2DevicePack pack)
        {
            lock (_accessKey)
            {
                try
                {
                    // A new passport is built for each check, but all passports share the single
                    // m_action.
                    m_monitorPool.ScheduleCheck(new Alarm2Passport(m_action), pack);
                    m_collector.CollectEvent();

                    // check save monitor
                    List<Alarm2Monitor> vAddMonitorList = new List<Alarm2Monitor>();
                    List<Alarm2Monitor> vModifyMonitorList = new List<Alarm2Monitor>();
                    // The lists start empty, and the database is written only when at least one of
                    // the pair is non-empty. Rules and events below follow the same pattern.
                    m_monitorPool.GetModifyMonitor(vAddMonitorList, vModifyMonitorList);
                    if (vAddMonitorList.Count > 0 || vModifyMonitorList.Count > 0)
                    {
                        m_dbAccess.SaveAlarm2Monitor(vAddMonitorList, vModifyMonitorList);
                    }
                    // check save rule
                    List<Alarm2Compare> vAddRuleList = new List<Alarm2Compare>();
                    List<Alarm2Compare> vModifyRuleList = new List<Alarm2Compare>();
                    m_monitorPool.GetModifyRule(vAddRuleList, vModifyRuleList);
                    if (vAddRuleList.Count > 0 || vModifyRuleList.Count > 0)
                    {
                        m_dbAccess.SaveAlarm2Compare(vAddRuleList, vModifyRuleList);
                    }
                    // check save event item
                    List<Alarm2EventItem> vAddEventList = new List<Alarm2EventItem>();
                    List<Alarm2EventItem> vModifyEventList = new List<Alarm2EventItem>();
                    m_collector.GetModifyEvent(vAddEventList, vModifyEventList);
                    if (vAddEventList.Count > 0 || vModifyEventList.Count > 0)
                    {
                        m_dbAccess.SaveAlarm2Event(vAddEventList, vModifyEventList);
                    }

                    // After saving, the collector is refreshed with the added and modified
                    // monitors together, so event messages follow the rules as they now stand.
                    if (vAddMonitorList.Count > 0 || vModifyMonitorList.Count > 0)
                    {
                        List<Alarm2Monitor> vModified = new List<Alarm2Monitor>();
                        foreach (Alarm2Monitor monitor in vAddMonitorList)
                        {
                            vModified.Add(monitor);
                        }
                        foreach (Alarm2Monitor monitor in vModifyMonitorList)
                        {
                            vModified.Add(monitor);
                        }
                        m_collector.UpdateEventProperty(vModified);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the try block is logged and swallowed. The steps after the
                    // failing one, including the later saves, are skipped for this check.
                    RuntimeLog.Instance.Exception("Save alarm event error,", ex);
                }
            }
        }

        public Alarm2EventRelateDevice GetReleateDevice()
        {
            lock (_accessKey)
            {
                return m_collector.GetReleateDevice();
            }
        }

        public List<Alarm2EventItem> GetTrackingEvent()
        {
            lock (_accessKey)
            {
                return m_collector.GetAllEvent();
            }
        }

        /// <summary>
        /// Queries the database without the lock, then reads the pool under it. For a computer event the monitor is looked up by the event's
        /// ObjectID, and for a battery event by its ParentID. The stored remark is translated only
        /// when empty.
        /// </summary>
        public List<Alarm2EventItem> GetHistoryEvent(TimeSpan range)
        {
            // The time window ends now. For example, a one-day range returns events logged since
            // the current UTC time minus 24 hours.
            List<Alarm2EventItem> vHistory = m_dbAccess.QueryHistoryEvent(DateTime.UtcNow - range);
            lock (_accessKey)
            {
                foreach (Alarm2EventItem item in vHistory)
                {
                    Alarm2Monitor monitor = null;
                    if (item.Type == DeviceType.Computer)
                    {
                        monitor = m_monitorPool.GetMonitor(item.ObjectID);
                    }
                    else if (item.Type == DeviceType.Battery)
                    {
                        monitor = m_monitorPool.GetMonitor(item.ParentID);
                    }
                    // The monitor is used only if one was found and IsValid passes. Otherwise the
                    // event keeps its stored properties.
                    if (monitor != null && monitor.IsValid())
                    {
                        monitor.UpdateEventProperty(item);
                    }
                    if (string.IsNullOrEmpty(item.DisplayRemark))
                    {
                        item.DisplayRemark = TranslateUtil.TranslateRemark(item);
                    }
                }
            }
            return vHistory;
        }

        public void ConnectDevice2(DeviceUnit computer, List<DeviceUnit> vBattery)
        {
            lock (_accessKey)
            {
                // Only when the collector reports true is the computer's monitor looked up and its
                // event properties refreshed.
                if (m_collector.ConnectDevice2(computer, vBattery))
                {
                    List<Alarm2Monitor> vModified = new List<Alarm2Monitor>();
                    vModified.Add(m_monitorPool.GetMonitor(computer.ObjectID));
                    m_collector.UpdateEventProperty(vModified);
                }
            }
        }

        public void AddAlarm2Event(List<Alarm2EventItem> vList)
        {
            lock (_accessKey)
            {
                m_collector.AddAlarm2Event(vList);
            }
        }

        public void IgnoreEvent(List<Alarm2EventItem> vIDList)
        {
            lock (_accessKey)
            {
                // The in-memory collector is updated before the database write, and both happen
                // under the same lock.
                m_collector.IgnoreEvent(vIDList);
                m_dbAccess.SaveIgnoreEvent(vIDList);
            }
        }

        public void ResetByLanguageChange()
        {
            lock (_accessKey)
            {
                // The collector is asked to reset its display remarks. GetHistoryEvent likewise
                // re-translates a remark only when it is empty.
                m_collector.ResetDisplayRemark();
            }
        }

        /// <summary>
        /// The monitor is looked up by computer.ComputerID, whereas FinishSyncRules uses ObjectID.
        /// If the monitor fails IsValid, a new CommandTask is returned with its Pack left
        /// unchanged.
        /// </summary>
        public CommandTask GetComputerRules(ComputerInfo computer)
        {
            lock (_accessKey)
            {
                CommandTask task = new CommandTask();
                Alarm2Monitor monitor = m_monitorPool.GetMonitor(computer.ComputerID);
                if (monitor.IsValid())
                {
                    List<CommandItem> vList = Alarm2Creator.ConvertCommandItem(monitor.AllRule);
                    int nVersion = CollectUtil.ConvertLastBuildVersion(computer.DravonixVersion);
                    // When the client's build version lacks the DetectFCCLowBound feature,
                    // BatteryHealth items are filtered out and every other rule is sent.
                    if (!Config.Instance.SupportFeature(NewFeature.DetectFCCLowBound, nVersion))
                    {
                        List<CommandItem> vSend = new List<CommandItem>();
                        foreach (CommandItem item in vList)
                        {
                            if (item.Command != ClientConfigType.BatteryHealth)
                            {
                                vSend.Add(item);
                            }
                        }
                        task.Pack = vSend;
                    }
                    else
                    {
                        task.Pack = vList;
                    }
                }
                return task;
            }
        }

        public void FinishSyncRules(DeviceUnit computer)
        {
            lock (_accessKey)
            {
                // FinishDownloadRule acts only on a computer monitor whose RelationID marks it as
                // waiting for sync.
                Alarm2Monitor monitor = m_monitorPool.GetMonitor(computer.ObjectID);
                if (monitor.IsValid())
                {
                    monitor.FinishDownloadRule();
                }
            }
        }

        public List<int> CollectMonitorNeedSync()
        {
            lock (_accessKey)
            {
                // A fresh list is created on every call, and the pool appends to it.
                List<int> vList = new List<int>();
                m_monitorPool.CollectSyncRule(vList);
                return vList;
            }
        }
    }
}
