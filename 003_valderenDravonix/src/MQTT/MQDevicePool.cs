/*
 * Keeps an in-memory map from serial number to database object ID for computers and batteries
 * reached over MQTT, and turns each parsed report into monitor records. A report whose computer
 * and every battery are mapped is compared with the stored device info. Changed hardware details
 * trigger a save, a battery seen on a different computer triggers a relink, and readings are
 * checked against the previous values. A report with any unmapped device instead looks up or
 * inserts the missing devices and maps them, so its data takes effect from the next report. The
 * class has no lock of its own; MQControl calls it under its lock.
 */
using System;
using System.Collections.Generic;

namespace valderen.Dravonix.MQTT
{
    public class MQDevicePool
    {
        /// <summary>
        /// One dictionary holds both computer and battery serial numbers as keys, and each entry's
        /// Type tells which kind it is.
        /// </summary>
        private Dictionary<string, MQDeviceUnit> m_mapAllDevice = new Dictionary<string, MQDeviceUnit>();

        public MQDevicePool()
        {
        }

        /// <summary>
        /// Returns the checked monitor only when every device in the report is already mapped.
        /// Otherwise registration happens as a side effect and a freshly constructed monitor is
        /// returned.
        /// </summary>
        public DeviceHWMonitor ProcessMonitor(MQParser parser)
        {
            DeviceHWInfo DevMap = null;
            if (CheckMappedDevice(parser, out DevMap))
            {
                return CheckDeviceUpdate(parser, DevMap);
            }
            return new DeviceHWMonitor();
        }

        public void ProcessEvent(Alarm2EventItem item)
        {
            // Location carries the computer serial number. Events from a computer not in the map
            // are dropped.
            string computerSN = item.Location;
            if (string.IsNullOrEmpty(computerSN))
            {
                return;
            }
            if (m_mapAllDevice.ContainsKey(computerSN))
            {
                DeviceUnit computerUnit = new DeviceUnit
                         {
                             ObjectID = m_mapAllDevice[computerSN].ObjectID,
                             Type = DeviceType.Computer,
                             SN = computerSN
                         };


                // The battery must be mapped too. The event is then tied to the battery's ID,
                // parented to the computer, and stamped with the battery's stored name and the
                // current UTC time before it is stored.
                if (m_mapAllDevice.ContainsKey(item.DeviceSN))
                {
                    item.ObjectID = m_mapAllDevice[item.DeviceSN].ObjectID;
                    item.ParentID = computerUnit.ObjectID;

                    BatteryInfo info = DataManager.Instance.GetBattery(item.ObjectID);
                    item.Name = info.Name;
                    item.LogTime = DateTime.UtcNow;

                    List<Alarm2EventItem> vList = new List<Alarm2EventItem>();
                    vList.Add(item);
                    DataManager.Instance.AddAlarm2Event(computerUnit, vList);
                }
            }
        }

        private bool CheckMappedDevice(MQParser parser, out DeviceHWInfo mapInfo)
        {
            bool bStatus = false;
            int computer = 0;
            List<int> batteries = new List<int>();
            // Sets parser.Unit only when the computer is known. CheckDeviceUpdate relies on it and
            // runs only when this method returns true, which requires that mapping.
            if (m_mapAllDevice.ContainsKey(parser.Computer.ComputerSN))
            {
                parser.Unit = m_mapAllDevice[parser.Computer.ComputerSN];
                computer = parser.Unit.ObjectID;
            }
            foreach (BatteryInfo info in parser.vBatteries)
            {
                if (m_mapAllDevice.ContainsKey(info.BatterySN))
                {
                    batteries.Add(m_mapAllDevice[info.BatterySN].ObjectID);
                }
            }
            // Passes only with a mapped computer and a mapping for every reported battery. For
            // example, two batteries reported with one mapped gives 1 != 2, so registration runs;
            // a mapped computer with no batteries gives 0 == 0 and passes.
            if (computer > 0 && batteries.Count == parser.vBatteries.Count)
            {
                mapInfo = DataManager.Instance.GetDeviceInfo(computer, batteries);
                bStatus = true;
            }
            else
            {
                CheckRegisterDevice(parser);
                mapInfo = new DeviceHWInfo();
            }
            return bStatus;
        }

        private void CheckRegisterDevice(MQParser parser)
        {
            ComputerInfo computerInfo = new ComputerInfo();
            List<BatteryInfo> vBattery = new List<BatteryInfo>();
            List<string> vBatterySN = new List<string>();
            foreach (BatteryInfo item in parser.vBatteries)
            {
                vBatterySN.Add(item.BatterySN);
            }
            // Fetches whichever of the computer and batteries already exist in the database,
            // matched by serial number.
            DataManager.Instance.QueryDeviceInfo(parser.Computer.ComputerSN, out computerInfo, vBatterySN, out vBattery);
            if (computerInfo.ComputerID > 0)
            {
                UpdateComputerMap(parser.Computer.ComputerSN, computerInfo.ComputerID);
            }
            else
            {
                // Unknown computers are inserted. If the insert returns no positive ID, nothing is
                // mapped and the next report tries again.
                int targetComputerID = DataManager.Instance.InsertComputerInfo(parser.Computer);
                if (targetComputerID > 0)
                {
                    UpdateComputerMap(parser.Computer.ComputerSN, targetComputerID);
                }
            }

            List<BatteryInfo> vTarget = new List<BatteryInfo>();
            // Batteries found in the database are mapped with their stored ID, and the rest are
            // collected for insertion.
            foreach (BatteryInfo item in parser.vBatteries)
            {
                bool bFind = false;
                foreach (BatteryInfo battery in vBattery)
                {
                    if (string.CompareOrdinal(item.BatterySN, battery.BatterySN) == 0)
                    {
                        bFind = true;
                        UpdateBatteryMap(battery.BatterySN, battery.BatteryID);
                        break;
                    }
                }
                if (!bFind)
                {
                    vTarget.Add(item);
                }
            }
            if (vTarget.Count > 0)
            {
                DataManager.Instance.InsertBatteryInfo(vTarget);
                foreach (BatteryInfo item in vTarget)
                {
                    // Only batteries that have a positive BatteryID after InsertBatteryInfo are
                    // mapped. The others stay unmapped and are retried on the next report.
                    if (item.BatteryID > 0)
                    {
                        UpdateBatteryMap(item.BatterySN, item.BatteryID);
                    }
                }
            }
        }

        /// <summary>
        /// An existing key keeps its entry. New computer entries start with NeedConnect set, so the
        /// first fully mapped report links the computer and its batteries.
        /// </summary>
        private void UpdateComputerMap(string key, int value)
        {
            if (!m_mapAllDevice.ContainsKey(key))
            {
                m_mapAllDevice.Add(key, new MQDeviceUnit { ObjectID = value, Type = DeviceType.Computer, NeedConnect = true });
            }
        }

        /// <summary>
        /// An existing key keeps its entry, so a battery's cached ID is never overwritten here.
        /// </summary>
        private void UpdateBatteryMap(string key, int value)
        {
            if (!m_mapAllDevice.ContainsKey(key))
            {
                m_mapAllDevice.Add(key, new MQDeviceUnit { ObjectID = value, Type = DeviceType.Battery });
            }
        }

        /// <summary>
        /// preComputer is the reported data and afterComputer the stored data. The reported objects
        /// receive the stored IDs, then any differences set the unit's NeedUpdate or NeedConnect
        /// flag. Each flag triggers one database call and is then cleared, so a change is written
        /// once.
        /// </summary>
        private DeviceHWMonitor CheckDeviceUpdate(MQParser parser, DeviceHWInfo device)
        {
            DeviceHWMonitor satusDevice = new DeviceHWMonitor();
            ComputerInfo preComputer = parser.Computer;
            ComputerInfo afterComputer = device.Computer;
            preComputer.ComputerID = afterComputer.ComputerID;
            preComputer.LastMonitor.ComputerID = afterComputer.ComputerID;
            // A difference in any of these six text fields, compared ordinally, marks the computer
            // for a save.
            if (string.CompareOrdinal(afterComputer.NetworkIP, preComputer.NetworkIP) != 0
                || string.CompareOrdinal(afterComputer.ECVersion, preComputer.ECVersion) != 0
                || string.CompareOrdinal(afterComputer.DravonixVersion, preComputer.DravonixVersion) != 0
                || string.CompareOrdinal(afterComputer.WinAccountName, preComputer.WinAccountName) != 0
                || string.CompareOrdinal(afterComputer.BIOSVersion, preComputer.BIOSVersion) != 0
                || string.CompareOrdinal(afterComputer.ECSDKVersion, preComputer.ECSDKVersion) != 0)
            {
                parser.Unit.NeedUpdate = true;
            }
            satusDevice.Computer = preComputer.LastMonitor;
            // The alert state comes from the stored record, not the report, and the computer is
            // always marked Online.
            satusDevice.Computer.AlertType = afterComputer.LastMonitor.AlertType;
            satusDevice.Computer.RunStatus = OperateStatus.Online;

            // Only batteries present in both the stored info and the report are added. Stored
            // batteries missing from the report are left out of the result.
            foreach (BatteryInfo info in device.vBattery)
            {
                foreach (BatteryInfo item in parser.vBatteries)
                {
                    if (info.BatterySN.CompareTo(item.BatterySN) == 0)
                    {
                        item.BatteryID = info.BatteryID;
                        item.LastMonitor.BatteryID = info.BatteryID;
                        // A stored battery last seen under a different computer ID has moved, so
                        // the links are rebuilt.
                        if (info.LastMonitor.ComputerID != preComputer.ComputerID)
                        {
                            parser.Unit.NeedConnect = true;
                        }
                        item.LastMonitor.ComputerID = preComputer.ComputerID;
                        // A changed cycle count or full-charge capacity also triggers a save.
                        if (item.Cycle != info.Cycle)
                        {
                            parser.Unit.NeedUpdate = true;
                        }
                        if (item.FullChargeCapacityInmAh != info.FullChargeCapacityInmAh)
                        {
                            parser.Unit.NeedUpdate = true;
                        }
                        CheckBatteryMonitorValue(item.LastMonitor, info.LastMonitor);
                        satusDevice.vBattery.Add(item.LastMonitor);
                        break;
                    }
                }
            }

            if (parser.Unit.NeedUpdate)
            {
                preComputer.LastReportTime = DateTime.UtcNow;
                // Saves the reported computer and all reported batteries, which now carry the
                // stored IDs.
                DataManager.Instance.ReportSaveInfo(preComputer, parser.vBatteries);
                parser.Unit.NeedUpdate = false;
            }

            if (parser.Unit.NeedConnect)
            {
                // Describes the computer as an MQTT device, with one child unit per reported
                // battery, for ConnectDevice2.
                DeviceUnit unit = new DeviceUnit();
                unit.SN = preComputer.ComputerSN;
                unit.ObjectID = preComputer.ComputerID;
                unit.Type = DeviceType.MQTTDevice;
                List<DeviceUnit> vUnit = new List<DeviceUnit>();
                foreach (BatteryInfo item in parser.vBatteries)
                {
                    vUnit.Add(new DeviceUnit { Type = DeviceType.Battery, SN = item.BatterySN, ObjectID = item.BatteryID });
                }
                DataManager.Instance.ConnectDevice2(unit, vUnit);
                parser.Unit.NeedConnect = false;
            }
            return satusDevice;
        }

        /// <summary>
        /// Each new reading in item is passed to a BatteryVerify check together with the previous
        /// reading in batInfo, and the returned value replaces it.
        /// </summary>
        private void CheckBatteryMonitorValue(BatteryMonitor item, BatteryMonitor batInfo)
        {
            item.ChargeCycle = Model.BatteryVerify.CheckCycle(batInfo.ChargeCycle, item.ChargeCycle);
            item.Capacity = Model.BatteryVerify.CheckCapacity(batInfo.Capacity, item.Capacity);
            item.RemainCapacityInmAh = Model.BatteryVerify.CheckFCC(batInfo.RemainCapacityInmAh, item.RemainCapacityInmAh);
            // The current is checked with the charging rule only while the adaptor reports
            // Charging. Any other status uses the discharge rule.
            if (item.PowerStatus == AdaptorStatus.Charging)
            {
                item.Current = Model.BatteryVerify.CheckCurrentCharge(batInfo.Current, item.Current);
            }
            else
            {
                item.Current = Model.BatteryVerify.CheckCurrentDisCharge(batInfo.Current, item.Current);
            }
            item.Voltage = Model.BatteryVerify.CheckVoltage(batInfo.Voltage, item.Voltage);
            item.Temperature = Model.BatteryVerify.CheckTemperature(batInfo.Temperature, item.Temperature);
            // The alert type is carried over from the previous monitor rather than taken from the
            // report.
            item.AlertType = batInfo.AlertType;
            item.RunStatus = OperateStatus.Online;
        }

        /// <summary>
        /// Unknown serial numbers are skipped. A removed device is registered again by the next
        /// report that contains it.
        /// </summary>
        public void DeleteComputer(List<ComputerInfo> vInfo)
        {
            foreach (ComputerInfo info in vInfo)
            {
                if (m_mapAllDevice.ContainsKey(info.ComputerSN))
                {
                    m_mapAllDevice.Remove(info.ComputerSN);
                }
            }
        }

        public void DeleteBattery(List<BatteryInfo> vInfo)
        {
            foreach (BatteryInfo info in vInfo)
            {
                if (m_mapAllDevice.ContainsKey(info.BatterySN))
                {
                    m_mapAllDevice.Remove(info.BatterySN);
                }
            }
        }

        public List<MQDeviceUnit> GetAllDevice()
        {
            // The list is new, but the MQDeviceUnit objects in it are the same instances the pool
            // holds, so changing their flags affects the pool.
            List<MQDeviceUnit> vUnit = new List<MQDeviceUnit>();
            foreach (KeyValuePair<string, MQDeviceUnit> item in m_mapAllDevice)
            {
                vUnit.Add(item.Value);
            }
            return vUnit;
        }

        public void InitialCache(List<ComputerInfo> vComputer, List<BatteryInfo> vBattery)
        {
            // Does not clear the map, and keys already present keep their entries. Only computers
            // whose client type is MQTT are loaded, and a battery is loaded only when its last
            // monitor belongs to one of them. A duplicate ComputerID in vComputer makes
            // Dictionary.Add throw.
            Dictionary<int, bool> dicComputerID = new Dictionary<int, bool>();
            foreach (var item in vComputer)
            {
                if (item.GetClientType() == ProtocolType.MQTT)
                {
                    UpdateComputerMap(item.ComputerSN, item.ComputerID);
                    dicComputerID.Add(item.ComputerID, true);
                }
            }
            foreach (var item in vBattery)
            {
                if (dicComputerID.ContainsKey(item.LastMonitor.ComputerID))
                {
                    UpdateBatteryMap(item.BatterySN, item.BatteryID);
                }
            }
        }
    }

    /// <summary>
    /// Cached state for each mapped serial number: the database ID plus the two pending-action
    /// flags that CheckDeviceUpdate reads and clears.
    /// </summary>
    public class MQDeviceUnit
    {
        public int ObjectID { get; set; }
        public bool NeedUpdate { get; set; }
        public bool NeedConnect { get; set; }
        public DeviceType Type { get; set; }

        public MQDeviceUnit()
        {
            // Type defaults to MQTTDevice, but the pool sets Computer or Battery explicitly
            // whenever it creates one.
            Type = DeviceType.MQTTDevice;
        }
    }
}
