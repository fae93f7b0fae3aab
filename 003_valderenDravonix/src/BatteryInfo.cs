/*
 * Holds one battery's identity, capacity figures and latest monitor reading, and answers whether
 * the battery is registered, valid, online, changed or a placeholder. Registration depends on two
 * IDs, BatteryID here and BatteryID on LastMonitor; CreateDefaultMonitor syncs them and
 * ResetRegister clears them. The spec type is derived from the serial number and cached, while the
 * SN type is recomputed on each call. Because the class is a [DataContract], only [DataMember]
 * properties are serialized; ComputerName, RegisterStatus and the other plain properties exist
 * only in memory.
 */
using System;
using System.Runtime.Serialization;
using valderen.Dravonix.Model;
using System.Xml.Serialization;

namespace valderen.Dravonix
{
    [DataContract]
    public class BatteryInfo
    {
        [DataMember]
        public int BatteryID { get; set; }
        
        [DataMember]
        public string BatterySN { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Cycle { get; set; }
        [DataMember]
        public int DesignCapacityInmAh { get; set; }
        [DataMember]
        public int FullChargeCapacityInmAh { get; set; }
        [DataMember]
        public float DesignVoltage { get; set; }
        [DataMember]
        public DateTime FirstUseDate { get; set; }
        [DataMember]
        public DateTime LastReportTime { get; set; }
        [DataMember]
        public DateTime ManufactureDate { get; set; }
        [DataMember]
        public BatteryMonitor LastMonitor { get; set; }
        [DataMember]
        public BatteryStatus Status { get; set; }

        [DataMember]
        public bool HighCycle { get; set; }

        [DataMember]
        public bool LowFCC { get; set; }

        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public BatteryOwner Owner { get; set; }

        [DataMember]
        public BatteryGaugeAlarm GaugeStatus { get; set; }

        public bool NeedSave { get; set; }

        /// <summary>
        /// Cached result of GetSpecType; Default means not yet resolved.
        /// </summary>
        private BatterySpecType m_batSpecType;

        /// <summary>
        /// Every string starts empty, and LastMonitor and HealthTracker start non-null, so
        /// GetSNType, SlotID, IsOnline and ResetRegister can dereference them on a fresh instance.
        /// </summary>
        public BatteryInfo()
        {
            LastMonitor = new BatteryMonitor();
            BatterySN = String.Empty;
            Name = String.Empty;
            ComputerName = String.Empty;
            DeviceName = String.Empty;
            Location = String.Empty;
            GroupName = String.Empty;
            RegionName = String.Empty;
            HealthTracker = new BatteryHealthTracker();
        }

        /// <summary>
        /// Copies fields one by one, and clones LastMonitor so the copy's reading can change on its
        /// own. HealthTracker, RegisterStatus, InsertStatus, NeedSave and LoadFromKeeper are not
        /// copied, so the clone keeps constructor defaults for them, including a fresh tracker.
        /// </summary>
        public BatteryInfo Clone()
        {
            BatteryInfo info = new BatteryInfo();
            info.BatteryID = BatteryID;
            info.BatterySN = BatterySN;
            info.Name = Name;
            info.Cycle = Cycle;
            info.DesignCapacityInmAh = DesignCapacityInmAh;
            info.FullChargeCapacityInmAh = FullChargeCapacityInmAh;
            info.LastReportTime = LastReportTime;
            info.DesignVoltage = DesignVoltage;
            info.FirstUseDate = FirstUseDate;
            info.LastReportTime = LastReportTime;
            info.ManufactureDate = ManufactureDate;
            info.LastMonitor = LastMonitor.Clone();
            info.Status = Status;
            info.HighCycle = HighCycle;
            info.LowFCC = LowFCC;
            info.DeviceName = DeviceName;
            info.Location = Location;
            info.Owner = Owner;
            info.GaugeStatus = GaugeStatus;
            info.ComputerName = ComputerName;
            info.GroupName = GroupName;
            info.RegionName = RegionName;
            info.AlarmCount = AlarmCount;
            info.LastAlarmType = LastAlarmType;
            return info;
        }

        public bool IsLeft()
        {
            // SlotID 0 on the last reading counts as left; a fresh instance also returns true,
            // because the monitor's SlotID starts at 0.
            if (LastMonitor.SlotID == 0)
                return true;
            return false;
        }

        public RegisterStatus RegisterStatus { get; set; }
        public BatteryStatus InsertStatus { get; set; }
        /// <summary>
        /// Both IDs must be positive, so a positive BatteryID alone still reads as unregistered
        /// until LastMonitor carries the ID too.
        /// </summary>
        public bool IsRegistered()
        {
            bool bResult = false;
            if (BatteryID > 0 && LastMonitor.BatteryID > 0) 
                bResult = true;
            return bResult;
        }

        public bool IsIDValid()
        {
            bool bResult = false;
            if (BatteryID > 0)
                bResult = true;
            return bResult;
        }

        public int SlotID 
        {
            get
            {
                return LastMonitor.SlotID;
            }
        }

        public string ComputerName { get; set; }
        public string GroupName { get; set; }
        public string RegionName { get; set; }
        public int AlarmCount { get; set; }

        public AlertMessageType LastAlarmType { get; set; }
        public bool LoadFromKeeper { get; set; }

        /// <summary>
        /// Excluded from XML serialization, and without [DataMember] it is also skipped by
        /// DataContract serialization.
        /// </summary>
        [XmlIgnore]
        public BatteryHealthTracker HealthTracker { get; set; }

        /// <summary>
        /// Identity is Name plus serial number only, so a different cycle count or capacity still
        /// compares equal.
        /// </summary>
        public bool IsEqual(BatteryInfo info)
        {
            bool bResult = false;
            if (this.Name == info.Name && this.BatterySN == info.BatterySN)
                bResult = true;
            return bResult;
        }

        /// <summary>
        /// Serial number, design capacity, voltage and location fields are not compared, so a
        /// change in those alone is not reported.
        /// </summary>
        public bool IsModify(BatteryInfo info)
        {
            bool bResult = false;
            if (this.Name != info.Name ||
                this.Cycle != info.Cycle ||
                this.FullChargeCapacityInmAh != info.FullChargeCapacityInmAh ||
                this.Status != info.Status ||
                this.LastReportTime != info.LastReportTime)
                bResult = true;
            return bResult;
        }

        /// <summary>
        /// Zero or negative readings are ignored: a reading of 0 keeps the previous capacity, while
        /// 4200 replaces it.
        /// </summary>
        public void CheckFCC(int newFCC)
        {
            if (newFCC > 0)
                FullChargeCapacityInmAh = newFCC; 
        }

        public bool IsDummy()
        {
            bool bResult = false;
            if (String.IsNullOrEmpty(BatterySN))
                bResult = true;
            return bResult;
        }
        
        /// <summary>
        /// Full-charge capacity as a percentage of design capacity, so 4500 of 5000 mAh gives 90. A
        /// design capacity of 0 or less returns 0 instead of dividing by it.
        /// </summary>
        public float Health
        {
            get
            {
                if (DesignCapacityInmAh > 0)
                    return (float)FullChargeCapacityInmAh / (float)DesignCapacityInmAh * 100;
                return 0;
            }
        }

        /// <summary>
        /// Comes only from the last reading, which BatteryMonitor's constructor sets to Offline.
        /// </summary>
        public bool IsOnline 
        {
            get
            {
                bool bResult = false;
                if (LastMonitor.RunStatus == OperateStatus.Online)
                {
                    bResult = true;
                }
                return bResult;            
            }
        }

        /// <summary>
        /// Copies this battery's ID and report time into LastMonitor, which lets IsRegistered see a
        /// positive monitor BatteryID.
        /// </summary>
        public void CreateDefaultMonitor()
        {
            this.LastMonitor.LogTime = this.LastReportTime;
            this.LastMonitor.BatteryID = this.BatteryID;
        }

        /// <summary>
        /// The serial number check is left to CollectUtil. A default DateTime has zero ticks, so an
        /// unset manufacture date fails.
        /// </summary>
        public bool IsValid()
        {
            bool bResult = true;
            if ( !CollectUtil.IsBatterySNValid(BatterySN) ||
                DesignCapacityInmAh <= 0 || ManufactureDate.Ticks <= 0 || DesignVoltage <= 0)
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Zeroes both IDs that IsRegistered checks, so it returns false afterwards, and passes the
        /// suspend flag to the health tracker.
        /// </summary>
        public void ResetRegister(bool bFromSuspend = false)
        {
            BatteryID = 0;
            LastMonitor.BatteryID = 0;
            RegisterStatus = valderen.Dravonix.RegisterStatus.Default;
            HealthTracker.ResetRegister(bFromSuspend);
        }

        /// <summary>
        /// The cache is refilled only while it holds Default, so a later change to BatterySN does
        /// not update an already resolved type.
        /// </summary>
        public BatterySpecType GetSpecType()
        {
            if (m_batSpecType == BatterySpecType.Default)
            {
                m_batSpecType = CollectUtil.ConvertBatterySpec(BatterySN);
            }
            return m_batSpecType;
        }

        /// <summary>
        /// Prefixes are tested in order and the first match wins. Default means none matched.
        /// BatterySN must not be null.
        /// </summary>
        public BatterySNType GetSNType()
        {
            BatterySNType type = BatterySNType.Default;
            if (BatterySN.StartsWith("9789S191"))
            {
                type = BatterySNType.SN_9789S191;
            }
            else if (BatterySN.StartsWith("9789BAXL"))
            {
                type = BatterySNType.SN_9789BAXL;
            }
            else if (BatterySN.StartsWith("9789BXXL"))
            {
                type = BatterySNType.SN_9789BXXL;
            }
            else if (BatterySN.StartsWith("17500969"))
            {
                type = BatterySNType.SN_17500969;
            }

            return type;
        }
    }
}
