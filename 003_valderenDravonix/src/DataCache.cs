/*
 * Keeps an in-memory registry of computers and batteries, keyed by numeric ID, along with their
 * latest monitor samples, alert states, pending battery-cycle records and a rolling system-health
 * history. Every public method takes one shared lock, and the private helpers assume that lock is
 * already held. Startup goes through InitialCache, which seeds the ID counters and entries from
 * stored data. After that, registration assigns new IDs from those counters. Agents and the MQTT
 * subscriber push monitors and events that update the cached objects in place. Settings and save
 * routines read those same objects and flag them with NeedSave for persistence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valderen.Dravonix.DB;
using valderen.Dravonix.Remote;
using valderen.Dravonix.MQTT;

namespace valderen.Dravonix
{
    /// <summary>
    /// Thread-safe cache shared by the agent, MQTT, setting and save paths. Returned ComputerInfo
    /// and BatteryInfo objects are the live cached entries, so callers that change them change the
    /// cache.
    /// </summary>
    internal class DataCache
    {
        /// <summary>
        /// Single lock guarding all maps, lists and ID counters below. The private helpers never
        /// lock themselves, so they must only be called from inside a lock on this object.
        /// </summary>
        private readonly object _accessKey = new object();
        private Dictionary<int, ComputerCacheItem> m_mapAllComputer = new Dictionary<int, ComputerCacheItem>();
        private Dictionary<int, BatteryCacheItem> m_mapAllBattery = new Dictionary<int, BatteryCacheItem>();
        private Dictionary<int, TimeSpan> m_mapAllLostTime = new Dictionary<int, TimeSpan>();

        /// <summary>
        /// Rolling system-health history appended by CalcComputerHealth. The oldest entry is
        /// dropped once the count exceeds 200, so it holds at most 201 samples.
        /// </summary>
        private LinkedList<HealthMonitor> m_vHealthMonitor = new LinkedList<HealthMonitor>();
        /// <summary>
        /// Set to UtcNow when InitialCache runs. CheckComputerCache uses it as the modify time for
        /// loaded computers whose LastModifyTime was never set.
        /// </summary>
        private DateTime m_initialTime;

        /// <summary>
        /// Highest computer ID issued or loaded. AddNewComputer increments it to assign the next
        /// ID, and CheckComputerCache raises it to any larger loaded ID.
        /// </summary>
        private int m_lastComputerID;
        /// <summary>
        /// Battery counterpart of m_lastComputerID, advanced by AddNewBattery and raised by
        /// CheckBatteryCache.
        /// </summary>
        private int m_lastBatteryID;

        private List<AlertInfo> m_vSystemAlert = new List<AlertInfo>();

        // Battery cycle track
        private List<BatteryCycle> m_vSaveBatteryCycle = new List<BatteryCycle>();

        /// <summary>
        /// A device counts as online when its last monitor LogTime is less than 30 seconds before
        /// the check time. A sample 10 s old is online; one 45 s old is marked Offline.
        /// </summary>
        private TimeSpan m_tempOfflineDuration = new TimeSpan(0, 0, 30);

        public DataCache()
        {
        }

        /// <summary>
        /// Loads stored computers and batteries through the same CheckComputerCache and
        /// CheckBatteryCache path that registration uses. Entries whose ID already exists are
        /// updated rather than duplicated.
        /// </summary>
        public void InitialCache(List<ComputerInfo> vComputer, List<BatteryInfo> vBattery, DBProperty property)
        {
            lock (_accessKey)
            {
                // Must be set before the loops, because CheckComputerCache copies this value into
                // computers with an unset LastModifyTime.
                m_initialTime = DateTime.UtcNow;
                // The stored counters are applied first. The cache helpers then raise them if any
                // loaded ID is higher, so stored last 8 with loaded IDs 3 and 10 ends at 10.
                m_lastComputerID = property.LastComputerID;
                m_lastBatteryID = property.LastBatteryID;

                foreach (var info in vComputer)
                {
                    CheckComputerCache(info);
                }

                foreach (var info in vBattery)
                {
                    CheckBatteryCache(info);
                }
            }
        }

        /// <summary>
        /// Returns the current counters so they can be persisted and restored into InitialCache on
        /// the next start.
        /// </summary>
        public DBProperty GetLastID()
        {
            lock (_accessKey)
            {
                return new DBProperty{ LastComputerID = m_lastComputerID, LastBatteryID = m_lastBatteryID};
            }
        }

        // For Setting Page
        public Alarm2DevicePack CheckHealth(Alarm2EventRelateDevice device)
        {
            // Each call also appends a health sample and marks stale devices Offline as side
            // effects of CompareDeviceEvent.
            lock (_accessKey)
            {
                Alarm2DevicePack rePack = new Alarm2DevicePack();
                CompareDeviceEvent(rePack, device);
                return rePack;
            }
        }

        /// <summary>
        /// Classifies every cached computer and battery as online or offline against a single check
        /// time, fills the pack with devices the event filter selects, and records a health sample
        /// from the computer split.
        /// </summary>
        private void CompareDeviceEvent(Alarm2DevicePack pack, Alarm2EventRelateDevice device)
        {
            DateTime checkTime = DateTime.UtcNow;

            List<ComputerInfo> vOnline = new List<ComputerInfo>();
            List<ComputerInfo> vOffline = new List<ComputerInfo>();
            
            foreach (var map in m_mapAllComputer)
            {
                var info = map.Value.Info;

                // Only the offline case writes RunStatus. An online result here does not set
                // RunStatus back to Online, so that field changes only when a newer monitor
                // arrives.
                bool online = ((checkTime - info.LastMonitor.LogTime) < m_tempOfflineDuration);
                if (online)
                {
                    vOnline.Add(info);
                }
                else
                {
                    info.LastMonitor.RunStatus = OperateStatus.Offline;
                    vOffline.Add(info);
                }

                // Compare Events
                if (device.CheckEventStatus(info, online))
                {
                    pack.AddComputer(info);
                }
            }

            // Calc System Health
            CalcComputerHealth(checkTime, vOnline, vOffline);

            // Check Battery of computers. Mark computer alert if battery alert.
            foreach (var map in m_mapAllBattery)
            {
                var info = map.Value.Info;
                // The battery is marked Offline before the skip checks below, so even unknown-spec
                // or orphaned batteries get their status updated.
                bool online = (checkTime - info.LastMonitor.LogTime) < m_tempOfflineDuration;
                if (!online)
                {
                    info.LastMonitor.RunStatus = OperateStatus.Offline;
                }

                // Batteries of unknown spec are never offered to the pack.
                if (info.GetSpecType() == BatterySpecType.Unknown)
                {
                    continue;
                }

                // A battery whose LastMonitor.ComputerID is not cached has no parent to attach to
                // in the pack, so it is skipped.
                if (!m_mapAllComputer.ContainsKey(info.LastMonitor.ComputerID))
                {
                    continue;
                }

                // CheckEventStatus is evaluated first for every remaining battery. UPower-owned,
                // MQTT-owned, and batteries whose parent computer uses the MQTT client type are
                // added even when the event check returns false.
                if (device.CheckEventStatus(info, online) || info.Owner == BatteryOwner.Upower || 
                    info.Owner == BatteryOwner.MQTTDevice || m_mapAllComputer[info.LastMonitor.ComputerID].Info.GetClientType() == ProtocolType.MQTT)
                {
                    pack.AddBattery(m_mapAllComputer[info.LastMonitor.ComputerID].Info, info);
                }
            }
        }

        #region Calculate System Capacity
        /// <summary>
        /// Appends one HealthMonitor holding the average capacity of online computers, then stamps
        /// online and offline counts on the newest entry.
        /// </summary>
        private void CalcComputerHealth(DateTime checkTime, List<ComputerInfo> vOnlineComputers, List<ComputerInfo> vOfflineComputers)
        {
            HealthMonitor health = new HealthMonitor();

            int sumCapacity = 0;
            int nOnline = vOnlineComputers.Count;
            int nOffline = vOfflineComputers.Count;

            foreach (var info in vOnlineComputers)
            {
                // Capacity is summed as int, and the average below uses integer division. Online
                // capacities 90, 85 and 70 sum to 245, and 245 / 3 gives 81.
                sumCapacity += info.LastMonitor.Capacity;
            }

            // With no online computers no new sample is appended. The counts below then overwrite
            // the counts of the previous sample, which keeps its old LogTime and capacity.
            if (nOnline > 0)
            {
                // Too many field logic. change sys capacity to all online computer capacity.
                health.PowerCapacity = sumCapacity / nOnline;
                health.LogTime = DateTime.UtcNow;

                // The check runs before AddLast, so a full list of 201 drops to 200 and returns to
                // 201. The list never grows past 201 entries.
                if (m_vHealthMonitor.Count > 200)
                {
                    m_vHealthMonitor.RemoveFirst();
                }

                m_vHealthMonitor.AddLast(health);
            }

            // Seeds the history with a default sample on the first check when nothing is online,
            // so Last() below always has an entry.
            if (m_vHealthMonitor.Count == 0)
            {
                m_vHealthMonitor.AddLast(health);
            }

            // Only update the last monitor number
            if (m_vHealthMonitor.Count > 0)
            {
                m_vHealthMonitor.Last().OnlineCount = nOnline;
                m_vHealthMonitor.Last().OfflineCount = nOffline;
            }
        }

        #endregion

        #region Device Register
        /// <summary>
        /// Resolves the unit against the cache. On success, computer.ObjectID is rewritten to the
        /// cached ID and the client type is set from the unit type.
        /// </summary>
        public bool VerifyDevice(DeviceUnit computer)
        {
            lock (_accessKey)
            {
                return _VerifyComputer(computer);
            }
        }

        /// <summary>
        /// Verifies the computer and then each battery in order. On the first unknown battery it
        /// stops and returns false, but batteries already processed keep their owner changes. A
        /// valid computer with an empty battery list returns true.
        /// </summary>
        public bool VerifyDevice(DeviceUnit computer, List<DeviceUnit> vBattery)
        {
            bool result = true;

            lock (_accessKey)
            {
                if (_VerifyComputer(computer))
                {
                    foreach (var unit in vBattery)
                    {
                        if (!_VerifyBattery(unit))
                        {
                            result = false;
                            break;
                        }

                        // Both indexers rely on the verify calls above having rewritten
                        // computer.ObjectID and unit.ObjectID to cached keys.
                        ConnectOwner(m_mapAllComputer[computer.ObjectID].Info, m_mapAllBattery[unit.ObjectID].Info);
                    }
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// MQTT client type takes precedence over the UPower product-name check. Batteries on any
        /// other computer keep their current Owner.
        /// </summary>
        private void ConnectOwner(ComputerInfo cInfo, BatteryInfo btInfo)
        {
            if (cInfo.GetClientType() == ProtocolType.MQTT)
            {
                btInfo.Owner = BatteryOwner.MQTTDevice;
            }
            else if (cInfo.ProductName.Contains("UPower"))
            {
                btInfo.Owner = BatteryOwner.Upower;
            }
        }

        /// <summary>
        /// Lookup uses ID and SN first. If the ID is missing or its SN differs, the cache is
        /// searched by SN alone. For example, a unit with ID 5 and SN "A", where cached ID 5 holds
        /// SN "B" and SN "A" is at ID 9, resolves to 9.
        /// </summary>
        private bool _VerifyComputer(DeviceUnit computer)
        {
            bool result = false;
            ComputerInfo info = null;

            if (m_mapAllComputer.ContainsKey(computer.ObjectID) &&
                (string.CompareOrdinal(computer.SN, m_mapAllComputer[computer.ObjectID].Info.ComputerSN) == 0))
            {
                info = m_mapAllComputer[computer.ObjectID].Info;
            }

            if (info == null)
            {
                info = FindComputerBySN(computer.SN);
            }

            if (info != null)
            {
                computer.ObjectID = info.ComputerID;

                // Device types other than MQTTDevice and Computer leave the cached client type
                // unchanged while still verifying successfully.
                if (computer.Type == DeviceType.MQTTDevice)
                {
                    info.SetClientType(ProtocolType.MQTT);
                }
                else if (computer.Type == DeviceType.Computer)
                {
                    info.SetClientType(ProtocolType.WCF);
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Battery version of _VerifyComputer, with the same ID-then-SN fallback. On success it
        /// rewrites battery.ObjectID to the cached BatteryID.
        /// </summary>
        private bool _VerifyBattery(DeviceUnit battery)
        {
            bool result = false;
            BatteryInfo info = null;

            if (m_mapAllBattery.ContainsKey(battery.ObjectID) &&
                (string.CompareOrdinal(battery.SN, m_mapAllBattery[battery.ObjectID].Info.BatterySN) == 0))
            {
                info = m_mapAllBattery[battery.ObjectID].Info;
            }

            if (info == null)
            {
                info = FindBatteryBySN(battery.SN);
            }

            if (info != null)
            {
                battery.ObjectID = info.BatteryID;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Linear scan with ordinal SN comparison. It returns the first match in dictionary order,
        /// or null when no computer has that SN.
        /// </summary>
        private ComputerInfo FindComputerBySN(string SN)
        {
            ComputerInfo result = null;
            foreach (var map in m_mapAllComputer)
            {
                if (string.CompareOrdinal(map.Value.Info.ComputerSN, SN) == 0)
                {
                    result = map.Value.Info;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Linear ordinal SN scan over batteries, returning the first match or null.
        /// </summary>
        private BatteryInfo FindBatteryBySN(string SN)
        {
            BatteryInfo result = null;
            foreach (var map in m_mapAllBattery)
            {
                if (string.CompareOrdinal(map.Value.Info.BatterySN, SN) == 0)
                {
                    result = map.Value.Info;
                    break;
                }
            }

            return result;
        }

        #endregion
        #region System Monitor

        // For Homepage
        public List<HealthMonitor> GetCacheHealth()
        {
            lock (_accessKey)
            {
                if (m_vHealthMonitor.Count ==0)
                {
                    return new List<HealthMonitor>();
                }
                else
                {
                    // Returns a new list so callers can enumerate it outside the lock while
                    // CalcComputerHealth keeps appending to and trimming the linked list.
                    return new List<HealthMonitor>(m_vHealthMonitor);
                }
            }
        }

        // For Homepage
        public HealthMonitor GetLastHealth()
        {
            lock (_accessKey)
            {
                if (m_vHealthMonitor.Count <= 0)
                {
                    // Callers get a default HealthMonitor instead of null before any health check
                    // has run.
                    return new HealthMonitor();
                }
                else
                {
                    return m_vHealthMonitor.Last();
                }
            }
        }

        #endregion

        #region Computer Event

        // For Agent
        public List<Alarm2EventItem> VerifyAlarm2Event(DeviceUnit computer, List<Alarm2EventItem> vList)
        {
            // Filters and rewrites agent-reported events against the cache. Events are returned
            // only after the computer, and each battery, resolve to cached IDs; their ObjectID and
            // ParentID are then replaced with those IDs.
            lock (_accessKey)
            {
                List<Alarm2EventItem> rList = new List<Alarm2EventItem>();
                if (!_VerifyComputer(computer))
                {
                    // An unknown computer drops every event in the list.
                    return rList;
                }
                
                foreach(var item in vList)
                {
                    // Events without a device SN cannot be verified by SN fallback, so they are
                    // dropped for both device types.
                    if (string.IsNullOrEmpty(item.DeviceSN))
                    {
                        continue;
                    }

                    if (item.Type == DeviceType.Battery)
                    {
                        DeviceUnit battery = new DeviceUnit{ObjectID = item.ObjectID, SN = item.DeviceSN, Type = DeviceType.Battery};
                        if (_VerifyBattery(battery))
                        {
                            if (m_mapAllBattery.ContainsKey(battery.ObjectID))
                            {
                                var btInfo = m_mapAllBattery[battery.ObjectID].Info;
                                // Only batteries currently Online are filtered. The event is
                                // dropped when the spec manager's Filter returns false for the
                                // battery's present PowerStatus. Offline batteries always keep
                                // their events.
                                bool overrideLIon =  btInfo.LastMonitor.RunStatus == OperateStatus.Online && 
                                                    !BatterySpecManager.Instance.Filter(item, btInfo.LastMonitor.PowerStatus);
                                if (overrideLIon)
                                {
                                    continue;
                                }
                            }

                            // ParentID is the verified computer ID, not whatever the agent sent,
                            // so events always link to the cached parent.
                            item.ParentID = computer.ObjectID;
                            item.ObjectID = battery.ObjectID;
                            rList.Add(item);
                        }
                    }
                    else if (item.Type == DeviceType.Computer)
                    {
                        // Event types other than Battery and Computer fall through both branches
                        // and are not returned.
                        item.ObjectID = computer.ObjectID;
                        rList.Add(item);
                    }
                }

                return rList;
            }
        }

        // For MQTT Subscriber
        public void CheckMQEvent(List<Alarm2EventItem> vEventList, List<MQDeviceUnit> vDeviceList)
        {
            // An empty event list means every listed device is normal, so alerts are cleared.
            // Otherwise each listed online device's alert is recomputed from the events.
            lock (_accessKey)
            {
                if (vEventList.Count == 0)
                {
                    // all device normal
                    ProcEmptyMQEvent(vDeviceList);    
                }
                else
                {
                    ProcCompareMQEvent(vEventList, vDeviceList);
                }
            }
        }

        /// <summary>
        /// Counts alerts per listed online device and then derives each AlertType: zero alerts
        /// gives Default, one alert keeps that event's type, and more than one gives MultiAlert.
        /// Devices not in vDeviceList or not Online are left untouched.
        /// </summary>
        private void ProcCompareMQEvent(List<Alarm2EventItem> vEventList, List<MQDeviceUnit> vDeviceList)
        {
            // Get all related online computer and battery
            Dictionary<int, ComputerInfo> mapOnlineComputer = new Dictionary<int, ComputerInfo>();
            Dictionary<int, BatteryInfo> mapOnlineBattery = new Dictionary<int, BatteryInfo>();
            // Each device ID should appear at most once in vDeviceList, because Dictionary.Add
            // throws ArgumentException on a repeated key.
            foreach (var unit in vDeviceList)
            {
                if (unit.Type == DeviceType.Computer)
                {
                    if (m_mapAllComputer.ContainsKey(unit.ObjectID))
                    {
                        var cInfo = m_mapAllComputer[unit.ObjectID].Info;
                        if (cInfo.LastMonitor.RunStatus == OperateStatus.Online)
                        {
                            // The count is reset before counting, so alerts from earlier MQTT
                            // messages do not accumulate into this message's totals.
                            cInfo.AlarmCount = 0;
                            mapOnlineComputer.Add(cInfo.ComputerID, cInfo);
                        }
                    }
                }
                else if (unit.Type == DeviceType.Battery)
                {
                    if (m_mapAllBattery.ContainsKey(unit.ObjectID))
                    {
                        var bInfo = m_mapAllBattery[unit.ObjectID].Info;
                        if (bInfo.LastMonitor.RunStatus == OperateStatus.Online)
                        {
                            bInfo.AlarmCount = 0;
                            mapOnlineBattery.Add(bInfo.BatteryID, bInfo);
                        }
                    }
                }
            }

            // With no listed online devices there is nothing to update, so all events are ignored.
            if (mapOnlineComputer.Count == 0 && mapOnlineBattery.Count == 0)
            {
                return;
            }

            // Compare Event
            foreach (var e in vEventList)
            {
                // Base on Mqtt protocol guideline, the MQTT event should only contains battery event.
                
                if (e.Type == DeviceType.Battery && e.AlertType != AlertMessageType.Default)
                {
                    if (mapOnlineBattery.ContainsKey(e.ObjectID))
                    {
                        BatteryInfo bt = mapOnlineBattery[e.ObjectID];
                        bt.AlarmCount++;
                        bt.LastMonitor.AlertType = e.AlertType;

                        // The parent computer is only counted when the event's battery is a listed
                        // online battery and the parent is itself listed and online. A computer
                        // with two alerting batteries reaches count 2 and ends as MultiAlert.
                        if (mapOnlineComputer.ContainsKey(e.ParentID))
                        {
                            ComputerInfo cp = mapOnlineComputer[e.ParentID];
                            cp.AlarmCount++;
                            cp.LastMonitor.AlertType = e.AlertType;
                        }
                    }
                }
            }

            // Update Battery alarm status
            foreach (var map in mapOnlineBattery)
            {
                var info = map.Value;
                if (info.AlarmCount == 0)
                {
                    info.LastMonitor.AlertType = AlertMessageType.Default;
                }
                else if (info.AlarmCount > 1)
                {
                    info.LastMonitor.AlertType = AlertMessageType.MultiAlert;
                }
            }

            // Update Computer alarm status
            foreach (var map in mapOnlineComputer)
            {
                var info = map.Value;
                if (info.AlarmCount == 0)
                {
                    info.LastMonitor.AlertType = AlertMessageType.Default;
                }
                else if (info.AlarmCount > 1)
                {
                    info.LastMonitor.AlertType = AlertMessageType.MultiAlert;
                }
            }
        }

        /// <summary>
        /// Clears AlertType to Default for listed devices that are cached and Online. AlarmCount is
        /// not reset on this path.
        /// </summary>
        private void ProcEmptyMQEvent(List<MQDeviceUnit> vDeviceList)
        {
            foreach (var unit in vDeviceList)
            {
                if (unit.Type == DeviceType.Computer)
                {
                    if (m_mapAllComputer.ContainsKey(unit.ObjectID))
                    {
                        var cInfo = m_mapAllComputer[unit.ObjectID].Info;
                        if (cInfo.LastMonitor.RunStatus == OperateStatus.Online)
                        {
                            cInfo.LastMonitor.AlertType = AlertMessageType.Default;
                        }
                    }
                }
                else if (unit.Type == DeviceType.Battery)
                {
                    if (m_mapAllBattery.ContainsKey(unit.ObjectID))
                    {
                        var bInfo = m_mapAllBattery[unit.ObjectID].Info;
                        if (bInfo.LastMonitor.RunStatus == OperateStatus.Online)
                        {
                            bInfo.LastMonitor.AlertType = AlertMessageType.Default;
                        }
                    }
                }
            }
        }

        #endregion

        #region Computer Register
        /// <summary>
        /// Returns the live cached computer with a matching SN, or a new empty ComputerInfo when
        /// none matches, so callers never receive null.
        /// </summary>
        public ComputerInfo GetOneComputer(string computerSN)
        {            
            lock (_accessKey)
            {
                foreach (var map in m_mapAllComputer)
                {
                    if (string.CompareOrdinal(map.Value.Info.ComputerSN, computerSN) == 0)
                    {
                        return GetComputerActivateInfo(map.Key);
                    }
                }

                return new ComputerInfo();
            }
        }

        public ComputerInfo GetOneComputer(int id)
        {
            lock(_accessKey)
            {
                return GetComputerActivateInfo(id);
            }
        }

        /// <summary>
        /// Unknown computer IDs yield an empty ComputerInfo. Unknown battery IDs are silently
        /// skipped, so vBattery may hold fewer entries than batteryId.
        /// </summary>
        public DeviceHWInfo GetDeviceInfo(int computerId, List<int> batteryId)
        {
            lock (_accessKey)
            {
                DeviceHWInfo device = new DeviceHWInfo();
                device.Computer = GetComputerActivateInfo(computerId);

                foreach (int iBatID in batteryId)
                {
                    if (m_mapAllBattery.ContainsKey(iBatID))
                    {
                        device.vBattery.Add(m_mapAllBattery[iBatID].Info);
                    }
                }

                return device;
            }
        }

        // internal use within lock.
        private ComputerInfo GetComputerActivateInfo(int id)
        {
            if (m_mapAllComputer.ContainsKey(id))
            {
                return m_mapAllComputer[id].Info;
            }
            else
            {
                return new ComputerInfo();
            }
        }

        /// <summary>
        /// Returns the newly assigned ID, or 0 when a computer with the same SN is already cached.
        /// Zero is never issued, because IDs are pre-incremented from a non-negative counter.
        /// </summary>
        public int AddNewComputer(ComputerInfo info)
        {
            lock (_accessKey)
            {
                foreach (var m in m_mapAllComputer)
                {
                   // The duplicate check compares with CompareTo rather than CompareOrdinal.
                   if (m.Value.Info.ComputerSN.CompareTo(info.ComputerSN) == 0)
                    {
                        RuntimeLog.Instance.Log(LogStatus.Success, string.Format("Register duplicate computer, ID: {0}, SN: {1}.", info.ComputerID.ToString(), info.ComputerSN));
                        return 0;
                    }
                }

                // IDs come from the counter, not from the caller. With m_lastComputerID at 41,
                // this computer becomes 42, and CheckComputerCache then sees 42 as not exceeding
                // the counter.
                m_lastComputerID++;
                info.ComputerID = m_lastComputerID;
                CheckComputerCache(info);

                RuntimeLog.Instance.Log(LogStatus.Success, string.Format("Register new computer, ID: {0}, SN: {1}.", info.ComputerID.ToString(), info.ComputerSN));
                
                return info.ComputerID;
            }
        }

        /// <summary>
        /// Inserts a new cache item or refreshes an existing one, and keeps m_lastComputerID at or
        /// above every cached ID so later registrations cannot reuse an ID.
        /// </summary>
        private void CheckComputerCache(ComputerInfo info)
        {
            // Zero ticks is the default DateTime. Replacing it gives every computer a real modify
            // time, which UpdateMonitor later returns to agents.
            if (info.LastModifyTime.Ticks == 0L)
            {
                info.LastModifyTime = m_initialTime; // for old data
            }

            if (m_mapAllComputer.ContainsKey(info.ComputerID))
            {
                m_mapAllComputer[info.ComputerID].UpdateInfo(info);
            }
            else
            {
                var item = new ComputerCacheItem(info);

                // Only a valid last monitor seeds the new item's monitor history, so invalid
                // stored samples do not enter the charts.
                if (info.LastMonitor.IsValid())
                {
                    item.AddMonitor(info.LastMonitor);
                }

                m_mapAllComputer.Add(info.ComputerID, item);
            }

            if (info.ComputerID > m_lastComputerID)
            {
                m_lastComputerID = info.ComputerID;
            }
        }

        /// <summary>
        /// Removes by ID only, and IDs not in the cache are ignored. Batteries whose monitors point
        /// at the removed computer stay cached.
        /// </summary>
        public void RemoveComputer(List<ComputerInfo> vInfo)
        {
            lock (_accessKey)
            {
                foreach (var info in vInfo)
                {
                    if (m_mapAllComputer.ContainsKey(info.ComputerID))
                    {
                        m_mapAllComputer.Remove(info.ComputerID);
                    }
                }
            }
        }

        //  For Setting
        public List<ComputerInfo> GetAllComputer(bool bCheckActivated)
        {
            // Returns every cached computer's live object in dictionary order.
            lock (_accessKey)
            {
                List<ComputerInfo> vInfo = new List<ComputerInfo>();
                foreach (var map in m_mapAllComputer)
                {
                    vInfo.Add(GetComputerActivateInfo(map.Key));
                }
                return vInfo;
            }
        }

        // For Setting Page
        public List<ComputerInfo> UpdateAllComputer(List<ComputerInfo> vList)
        {
            // return old info
            lock (_accessKey)
            {
                // Only entries whose cached info differs from the incoming one (by IsEqual) are
                // collected. Unknown IDs and unchanged entries are skipped and do not get
                // NeedSave.
                List<ComputerInfo> vOld = new List<ComputerInfo>();
                List<ComputerInfo> vNew = new List<ComputerInfo>();

                foreach (var info in vList)
                {
                    if (m_mapAllComputer.ContainsKey(info.ComputerID))
                    {
                        var oldInfo = m_mapAllComputer[info.ComputerID].Info;
                        if (!oldInfo.IsEqual(info))
                        {
                            vOld.Add(oldInfo);
                            vNew.Add(info);
                        }
                    }
                }

                _UpdateAllComputer(vNew);

                // The returned list holds the cached entries that differed from the request, for
                // the caller to compare or log.
                return vOld;
            }
        }

        /// <summary>
        /// Applies each update with Update(newInfo, false), flags the entry for saving, and stamps
        /// LastModifyTime. That time is what UpdateMonitor returns to the agent.
        /// </summary>
        private void _UpdateAllComputer(List<ComputerInfo> vList)
        {
            // NOTICE: would not update other tab except Setting/hardware and Power setting.
            DateTime now = DateTime.UtcNow;

            foreach (var newInfo in vList)
            {
                if (m_mapAllComputer.ContainsKey(newInfo.ComputerID))
                {
                    var oldInfo = m_mapAllComputer[newInfo.ComputerID].Info;
                    oldInfo.Update(newInfo, false);
                    oldInfo.NeedSave = true;
                    oldInfo.LastModifyTime = now;
                }
            }
        }

        #endregion

        #region Device Info Monitor

        /// <summary>
        /// Applies save-worthy details reported by an agent. The computer is updated only when it
        /// is registered, cached and valid, and its SN matches the cached SN. Each battery is
        /// updated only when it is cached and valid with a matching SN, and a battery mismatch
        /// skips just that battery.
        /// </summary>
        public void ReportSaveInfo(ComputerInfo cInfo, List<BatteryInfo> vBatInfo)
        {
            lock (_accessKey)
            {
                if (cInfo.IsRegistered())
                {
                    if (m_mapAllComputer.ContainsKey(cInfo.ComputerID))
                    {
                        if (cInfo.IsValid())
                        {
                            ComputerInfo ci = m_mapAllComputer[cInfo.ComputerID].Info;
                            if (ci.ComputerSN == cInfo.ComputerSN)
                            {
                                // The true flag is passed here, while settings updates in
                                // _UpdateAllComputer pass false.
                                ci.Update(cInfo, true);
                                ci.NeedSave = true;
                            }
                            else
                            {
                                RuntimeLog.Instance.Log(LogStatus.Warning, string.Format("Report save info error, Computer ID:{0} not match SN:{1}.", cInfo.ComputerID.ToString(), cInfo.ComputerSN));
                            }
                        }
                    }
                }

                foreach (var info in vBatInfo)
                {
                    if (m_mapAllBattery.ContainsKey(info.BatteryID) && info.IsValid())
                    {
                        bool bCycleChanged = false;
                        BatteryInfo battery = m_mapAllBattery[info.BatteryID].Info;
                        if (battery.BatterySN != info.BatterySN)
                        {
                            RuntimeLog.Instance.Log(LogStatus.Warning, string.Format("Report save info error, Battery ID:{0} not match SN:{1}.", info.BatteryID.ToString(), info.BatterySN));
                            continue;
                        }
                        
                        // Full charge capacity goes through CheckFCC rather than direct
                        // assignment, while Owner and GaugeStatus are copied unconditionally.
                        battery.CheckFCC(info.FullChargeCapacityInmAh);
                        battery.Owner = info.Owner;
                        battery.GaugeStatus = info.GaugeStatus;

                        // Design capacity, design voltage and manufacture date are copied only for
                        // Zeus_v02 spec reports. Other specs keep the cached values.
                        if (info.GetSpecType() == BatterySpecType.Zeus_v02)
                        {
                            // Settings
                            battery.ManufactureDate = info.ManufactureDate;
                            battery.DesignCapacityInmAh = info.DesignCapacityInmAh;
                            battery.DesignVoltage = info.DesignVoltage;                            
                        }

                        if (battery.Cycle != info.Cycle)
                        {
                            battery.Cycle = info.Cycle;
                            bCycleChanged = true;
                        }

                        battery.NeedSave = true;

                        // A cycle record is queued only when the reported cycle count differs from
                        // the cached one, and it is built from the cached battery after the new
                        // cycle is stored.
                        if (bCycleChanged)
                        {
                            AddBatteryCycle(battery);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Caller must hold _accessKey. Queues a snapshot of the battery's cycle, capacity,
        /// computer and slot until GetSaveBatteryCycle drains the queue.
        /// </summary>
        private void AddBatteryCycle(BatteryInfo info)
        {
            // Save cycle num.
            BatteryCycle cycle = new BatteryCycle();
            cycle.BatteryID = info.BatteryID;
            cycle.ComputerID = info.LastMonitor.ComputerID;
            cycle.SlotID = info.LastMonitor.SlotID;
            cycle.Cycle = info.Cycle;
            cycle.FullChargeCapacityInmAh = info.FullChargeCapacityInmAh;
            cycle.LogTime = DateTime.UtcNow;

            m_vSaveBatteryCycle.Add(cycle);
        }

        /// <summary>
        /// Hands over all queued cycle records and clears the queue in the same locked step, so
        /// each record is returned exactly once.
        /// </summary>
        public void GetSaveBatteryCycle(out List<BatteryCycle> vList)
        {
            lock (_accessKey)
            {
                vList = new List<BatteryCycle>();

                foreach (var cycle in m_vSaveBatteryCycle)
                {
                    vList.Add(cycle);
                }

                m_vSaveBatteryCycle.Clear();
            }
        }

        /// <summary>
        /// Keeps the input order and drops IDs that are not cached or not shown as activated.
        /// Repeated IDs in the input stay repeated in the result.
        /// </summary>
        public List<int> FilterActivatedComputer(List<int> vComputers)
        {
            lock (_accessKey)
            {
                List<int> rList = new List<int>();
                foreach (var id in vComputers)
                {
                    if (m_mapAllComputer.ContainsKey(id) && m_mapAllComputer[id].Info.IsShowActivated())
                    {
                        rList.Add(id);
                    }
                }
                return rList;
            }
        }


        /// <summary>
        /// Asks every cached computer to drop each given relation, then marks the computers whose
        /// TryRemoveRelation returned true through _UpdateAllComputer, so they get NeedSave and a
        /// new LastModifyTime.
        /// </summary>
        public void ResetRelation(List<ComputerRelation> vRelations)
        {
            lock (_accessKey)
            {
                List<ComputerInfo> vReset = new List<ComputerInfo>();
                foreach (var r in vRelations)
                {
                    foreach (var map in m_mapAllComputer)
                    {
                        if (map.Value.Info.TryRemoveRelation(r.Type, r.RelationID, 0))
                        {
                            vReset.Add(map.Value.Info);
                        }
                    }
                }

                if (vReset.Count > 0)
                {
                    _UpdateAllComputer(vReset);
                }
            }
        }

        /// <summary>
        /// Activation changes only when both ID and SN match the cached computer, so a stale ID
        /// that now belongs to another SN is ignored.
        /// </summary>
        public void UpdateActivation(List<ComputerInfo> vList, ComputerActivatePrefer status)
        {
            lock (_accessKey)
            {
                foreach (var info in vList)
                {
                    if (m_mapAllComputer.ContainsKey(info.ComputerID))
                    {
                        var comInfo = m_mapAllComputer[info.ComputerID].Info;
                        if (string.CompareOrdinal(info.ComputerSN, comInfo.ComputerSN) == 0)
                        {
                            comInfo.SetActivation(status);
                        }
                    }
                }
            }
        }
        #endregion

        #region Update Dynamic Monitor
        /// <summary>
        /// Adds the computer monitor and each battery monitor to their cache items. Returns the
        /// computer's LastModifyTime when the computer and every battery ID are known. Otherwise it
        /// returns default DateTime, Ticks 0, even though the known devices were still updated.
        /// </summary>
        public DateTime UpdateMonitor(ComputerMonitor monitor, List<BatteryMonitor> vBatMonitor)
        {
            lock (_accessKey)
            {
                bool ok = true;
                DateTime lastUpdateTime = new DateTime();
                if (m_mapAllComputer.ContainsKey(monitor.ComputerID))
                {
                    m_mapAllComputer[monitor.ComputerID].AddMonitor(monitor);
                    // Building a new DateTime from Ticks gives the returned value Unspecified
                    // kind, whatever kind the stored time had.
                    lastUpdateTime = new DateTime(m_mapAllComputer[monitor.ComputerID].Info.LastModifyTime.Ticks);
                }
                else
                {
                    ok = false;
                }

                foreach (var batMonitor in vBatMonitor)
                {
                    if (m_mapAllBattery.ContainsKey(batMonitor.BatteryID))
                    {
                        m_mapAllBattery[batMonitor.BatteryID].AddMonitor(batMonitor);
                    }
                    else
                    {
                        ok = false;
                    }
                }

                if (!ok)
                {
                    // One unknown battery out of three is enough to make the result default, so
                    // callers can treat zero ticks as "something is not registered".
                    lastUpdateTime = new DateTime();
                }

                return lastUpdateTime;
            }
        }

        /// <summary>
        /// Returns the live last monitor, or a new empty ComputerMonitor for an unknown ID.
        /// </summary>
        public ComputerMonitor GetLastMonitor(int computerID)
        {
            lock(_accessKey)
            {
                if (!m_mapAllComputer.ContainsKey(computerID))
                {
                    return new ComputerMonitor();
                }
                else
                {
                    return m_mapAllComputer[computerID].Info.LastMonitor;
                }
            }
        }

        /// <summary>
        /// Battery equivalent of GetLastMonitor, with an empty BatteryMonitor for an unknown ID.
        /// </summary>
        public BatteryMonitor GetLastBatMonitor(int ID)
        {
            lock (_accessKey)
            {
                if (!m_mapAllBattery.ContainsKey(ID))
                {
                    return new BatteryMonitor();
                }
                else
                {
                    return m_mapAllBattery[ID].Info.LastMonitor;
                }
            }
        }

        // For Utility power Chart
        public List<ComputerMonitor> GetCacheMonitor(int computerID)
        {
            lock (_accessKey)
            {
                if (!m_mapAllComputer.ContainsKey(computerID))
                {
                    return new List<ComputerMonitor>();
                }
                else
                {
                    // History comes from the cache item's GetAllMonitor. An unknown ID gives an
                    // empty list rather than null.
                    return m_mapAllComputer[computerID].GetAllMonitor();
                }
            }
        }

        // For Battery Chart
        public List<BatteryMonitor> GetCacheBatMonitor(int ID)
        {
            lock (_accessKey)
            {
                if (!m_mapAllBattery.ContainsKey(ID))
                {
                    return new List<BatteryMonitor>();
                }
                else
                {
                    return m_mapAllBattery[ID].GetAllMonitor();
                }
            }
        }

        /// <summary>
        /// Collects monitors newer than SaveInterval seconds and the info objects that either have
        /// NeedSave set or have such a fresh monitor. NeedSave is not cleared here. With
        /// SaveInterval 60, a monitor logged 45 s ago is collected and one logged 75 s ago is not.
        /// </summary>
        public void SearchMonitorNeedSave(int SaveInterval, 
            out List<ComputerMonitor> vMonitor, out List<BatteryMonitor> vBatMonitor,
            out List<ComputerInfo> vCompInfo, out List<BatteryInfo> vBatInfo)
        {
            // The output lists are created before locking, so they are never null, even when the
            // cache is empty.
            vMonitor = new List<ComputerMonitor>();
            vBatMonitor = new List<BatteryMonitor>();
            vCompInfo = new List<ComputerInfo>();
            vBatInfo = new List<BatteryInfo>();

            lock (_accessKey)
            {
                DateTime now = DateTime.UtcNow;
                foreach (var map in m_mapAllComputer)
                {
                    bool bInSave = false;
                    ComputerInfo cInfo = map.Value.Info;
                    ComputerMonitor monitor = cInfo.LastMonitor;
                    if ((now - monitor.LogTime).TotalSeconds < SaveInterval)
                    {
                        vMonitor.Add(monitor);
                        bInSave = true;
                        // For computers LastReportTime is stamped only when the monitor is fresh,
                        // not when the entry is included only for NeedSave.
                        cInfo.LastReportTime = now;
                    }

                    if (cInfo.NeedSave || bInSave)
                    {
                        vCompInfo.Add(cInfo);
                    }
                }

                foreach (var map in m_mapAllBattery)
                {
                    bool bInSave = false;
                    BatteryInfo bInfo = map.Value.Info;
                    BatteryMonitor monitor = bInfo.LastMonitor;
                    if ((now - monitor.LogTime).TotalSeconds < SaveInterval)
                    {
                        vBatMonitor.Add(monitor);
                        bInSave = true;
                    }

                    if (bInfo.NeedSave || bInSave)
                    {
                        // For batteries LastReportTime is stamped whenever the entry is included,
                        // whether because of NeedSave or a fresh monitor.
                        bInfo.LastReportTime = now;
                        vBatInfo.Add(bInfo);
                    }
                }
            }
        }
        #endregion

        #region Battery Registration

        /// <summary>
        /// Returns the live cached battery, or a new empty BatteryInfo for an unknown ID.
        /// </summary>
        public BatteryInfo GetOneBattery(int ID)
        {
            lock (_accessKey)
            {
                if (!m_mapAllBattery.ContainsKey(ID))
                {
                    return new BatteryInfo();
                }
                else
                {
                    return m_mapAllBattery[ID].Info;
                }
            }
        }

        /// <summary>
        /// CompareTo is culture-sensitive, unlike the
        /// ordinal checks used elsewhere.
        /// </summary>
        public BatteryInfo GetOneBattery(string batterySN)
        {
            lock (_accessKey)
            {
                foreach (var map in m_mapAllBattery)
                {
                    if (map.Value.Info.BatterySN.CompareTo(batterySN) == 0)
                    {
                        return map.Value.Info;
                    }                   
                }

                return new BatteryInfo();
            }
        }

        /// <summary>
        /// All-or-nothing registration. If any incoming SN already exists in the cache, nothing is
        /// added and the result is false. Otherwise each battery gets the next sequential ID, so
        /// with a last ID of 20, three batteries become 21, 22 and 23.
        /// </summary>
        public bool AddNewBattery(List<BatteryInfo> vInfo)
        {
            lock (_accessKey)
            {
                // Verify
                foreach (var info in vInfo)
                {
                    // Incoming SNs are compared only against batteries already cached.
                    foreach (var map in m_mapAllBattery)
                    {
                        if (map.Value.Info.BatterySN.CompareTo(info.BatterySN) == 0)
                        {
                            RuntimeLog.Instance.Log(LogStatus.Success, string.Format("Register duplicate battery, ID: {0}, SN: {1}.", info.BatteryID.ToString(), info.BatterySN));
                            return false;
                        }
                    }
                }

                // Update
                foreach (var info in vInfo)
                {
                    m_lastBatteryID++;
                    info.BatteryID = m_lastBatteryID;
                    CheckBatteryCache(info);
                    // Each new battery queues an initial cycle record, so its starting cycle count
                    // and capacity are saved along with the registration.
                    AddBatteryCycle(info);

                    RuntimeLog.Instance.Log(LogStatus.Success, string.Format("Register new battery, ID: {0}, SN: {1}.", info.BatteryID.ToString(), info.BatterySN));                    
                }

                return true;
            }
        }

        /// <summary>
        /// Inserts or refreshes a battery entry and raises m_lastBatteryID to the largest cached
        /// ID. Unlike the computer version, it does not touch any modify time.
        /// </summary>
        private void CheckBatteryCache(BatteryInfo info)
        {
            if (m_mapAllBattery.ContainsKey(info.BatteryID))
            {
                m_mapAllBattery[info.BatteryID].UpdateInfo(info);
            }
            else
            {
                var item = new BatteryCacheItem(info);
                if (info.LastMonitor.IsValid())
                {
                    item.AddMonitor(info.LastMonitor);
                }

                m_mapAllBattery.Add(info.BatteryID, item);
            }

            if (info.BatteryID > m_lastBatteryID)
            {
                m_lastBatteryID = info.BatteryID;
            }
        }
       
        /// <summary>
        /// Removes by BatteryID only, and IDs that are not cached are ignored.
        /// </summary>
        public void DeleteBattery(List<BatteryInfo> vInfo)
        {
            lock (_accessKey)
            {
                foreach (var info in vInfo)
                {
                    if (m_mapAllBattery.ContainsKey(info.BatteryID))
                    {
                        m_mapAllBattery.Remove(info.BatteryID);
                    }
                }
            }
        }

        // For Setting
        public List<BatteryInfo> GetAllBattery()
        {
            // The result list is created outside the lock and filled inside it with the live
            // cached battery objects.
            List<BatteryInfo> vInfo = new List<BatteryInfo>();
            lock (_accessKey)
            {
                foreach (var cache in m_mapAllBattery.Values)
                {
                    vInfo.Add(cache.Info);
                }
            }
            return vInfo;
        }

        /// <summary>
        /// Only the Name is copied from each differing entry, and NeedSave is set. Other battery
        /// fields in the request are not applied here.
        /// </summary>
        public List<BatteryInfo> UpdateAllBattery(List<BatteryInfo> vList)
        {
            lock (_accessKey)
            {
                // verify whether chane battery name
                List<BatteryInfo> vOld = new List<BatteryInfo>();
                // This must run before the loop below overwrites Name. Afterwards the old and new
                // names would match and the owning computer's modify time would not advance.
                CheckModifyBattery(vList);

                foreach (var info in vList)
                {
                    if (m_mapAllBattery.ContainsKey(info.BatteryID))
                    {
                        BatteryInfo history = m_mapAllBattery[info.BatteryID].Info;
                        if (!history.IsEqual(info))
                        {
                            vOld.Add(history);
                            history.Name = info.Name;
                            history.NeedSave = true;
                        }
                    }
                }

                return vOld;
            }
        }

        /// <summary>
        /// Bumps LastModifyTime on the computer that last reported each renamed battery, so that
        /// computer's next UpdateMonitor returns a newer time. Batteries with ComputerID 0 or an
        /// uncached parent are skipped.
        /// </summary>
        private void CheckModifyBattery(List<BatteryInfo> vList)
        {
            DateTime checkTime = DateTime.UtcNow;
            foreach (var info in vList)
            {
                if (m_mapAllBattery.ContainsKey(info.BatteryID))
                {
                    BatteryInfo history = m_mapAllBattery[info.BatteryID].Info;
                    if (history.Name != info.Name)
                    {
                        int comId = history.LastMonitor.ComputerID;
                        if (comId > 0 && m_mapAllComputer.ContainsKey(comId))
                        {
                            m_mapAllComputer[comId].Info.LastModifyTime = checkTime;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
