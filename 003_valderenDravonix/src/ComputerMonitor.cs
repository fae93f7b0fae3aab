/*
 * Snapshot of a computer's live readings, from power and CPU to network and disk, serialized by
 * Json.NET under the short keys C01–C19. Because the class is a [DataContract], RemainTimeInWatt,
 * AvgHostCapacity and HostBatteryCount have no [DataMember] and are not serialized. IsModify
 * decides whether a new snapshot differs, Clone copies it, and Reset clears the measured values
 * while keeping identity and status.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace valderen.Dravonix
{
    [DataContract]
    public class ComputerMonitor
    {
        [DataMember]
        [JsonProperty(PropertyName = "C01")]
        public int ComputerID { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C02")]
        public int Capacity { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C03")]
        public float SumCurrent { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C04")]
        public int CpuUsage { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C05")]
        public string WLanSSID { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C06")]
        public int WLanSignal { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C07")]
        public TimeSpan RemainTime { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C08")]
        public DateTime LogTime { get; set; }
        
        [DataMember]
        [JsonProperty(PropertyName = "C09")]
        public AdaptorStatus PowerStatus { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C10")]
        public AlertMessageType AlertType { get; set; }
        
        [DataMember]
        [JsonProperty(PropertyName = "C11")]
        public OperateStatus RunStatus { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C12")]
        public int Status { get; set; }

        /// <summary>
        /// Not a data member, so it is not serialized, not compared by IsModify and not copied by
        /// Clone.
        /// </summary>
        public TimeSpan RemainTimeInWatt { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C13")]
        public int NetworkUpSpeed { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C14")]
        public int NetworkDownSpeed { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C15")]
        public int HardDiskReadSpeed { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C16")]
        public int HardDiskWriteSpeed { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C17")]
        public float DiskHealth { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C18")]
        public float DiskCapacity { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "C19")]
        public float SumConsumption { get; set; }

        public int AvgHostCapacity { get; set; }
        public int HostBatteryCount { get; set; }

        public ComputerMonitor()
        {
            WLanSSID = String.Empty;
            // RunStatus starts Offline, the only status IsValid accepts.
            RunStatus = OperateStatus.Offline;
        }

        /// <summary>
        /// LogTime, Status, ComputerID, DiskCapacity and SumConsumption are not compared, so a new
        /// timestamp or consumption total alone is not a change. Float fields such as SumCurrent
        /// and DiskHealth are compared exactly.
        /// </summary>
        public bool IsModify(ComputerMonitor info)
        {
            bool bResult = false;
            if (this.Capacity != info.Capacity ||
                this.CpuUsage != info.CpuUsage ||
                this.WLanSSID != info.WLanSSID ||
                this.WLanSignal != info.WLanSignal ||
                this.RemainTime != info.RemainTime ||
                this.PowerStatus != info.PowerStatus ||
                this.AlertType != info.AlertType ||
                this.SumCurrent != info.SumCurrent ||
                this.RunStatus != info.RunStatus ||
                this.NetworkUpSpeed != info.NetworkUpSpeed ||
                this.NetworkDownSpeed != info.NetworkDownSpeed ||
                this.HardDiskReadSpeed != info.HardDiskReadSpeed ||
                this.HardDiskWriteSpeed != info.HardDiskWriteSpeed ||
                this.DiskHealth != info.DiskHealth)
                bResult = true;
            return bResult;
        }

        /// <summary>
        /// Copies every [DataMember] property. RemainTimeInWatt, AvgHostCapacity and
        /// HostBatteryCount keep their defaults on the copy.
        /// </summary>
        public ComputerMonitor Clone()
        {
            ComputerMonitor info = new ComputerMonitor();
            info.ComputerID = ComputerID;
            info.Capacity = Capacity;
            info.SumCurrent = SumCurrent;
            info.CpuUsage = CpuUsage;
            info.WLanSSID = WLanSSID;
            info.WLanSignal = WLanSignal;
            info.RemainTime = RemainTime;
            info.LogTime = LogTime;
            info.PowerStatus = PowerStatus;
            info.AlertType = AlertType;
            info.RunStatus = RunStatus;
            info.Status = Status;
            info.NetworkUpSpeed = NetworkUpSpeed;
            info.NetworkDownSpeed = NetworkDownSpeed;
            info.HardDiskReadSpeed = HardDiskReadSpeed;
            info.HardDiskWriteSpeed = HardDiskWriteSpeed;
            info.DiskHealth = DiskHealth;
            info.DiskCapacity = DiskCapacity;
            info.SumConsumption = SumConsumption;
            return info;
        }

        /// <summary>
        /// Clears the measured values only. ComputerID, LogTime, RemainTime, PowerStatus,
        /// AlertType, RunStatus, Status and SumConsumption keep their values. WLanSignal and
        /// DiskHealth are set to -1 rather than 0, and DiskCapacity is set to 128 rather than
        /// cleared.
        /// </summary>
        public void Reset()
        {
            Capacity = 0;
            SumCurrent = 0;
            CpuUsage = 0;
            WLanSSID = String.Empty;
            WLanSignal = -1;
            NetworkUpSpeed = 0;
            NetworkDownSpeed = 0;
            HardDiskReadSpeed = 0;
            HardDiskWriteSpeed = 0;
            DiskHealth = -1f;
            DiskCapacity = 128f;
        }

        /// <summary>
        /// Passes only with a positive ComputerID and a RunStatus of exactly Offline. Any other
        /// status fails even when the ID is set.
        /// </summary>
        public bool IsValid()
        {
            bool bResult = true;
            if (ComputerID <= 0 || RunStatus != OperateStatus.Offline)
            {
                bResult = false;
            }
            return bResult;
        }
    }
}
