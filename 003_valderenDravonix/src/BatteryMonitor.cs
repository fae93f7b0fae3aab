/*
 * Snapshot of one battery's live readings in a computer slot, serialized by Json.NET under the
 * short keys B01–B12. Because the class is a [DataContract], DataContract and Json.NET serialize
 * only the [DataMember] properties, so ChargeCycle and AvgChargerSlotCapacity stay in memory. The
 * methods compare snapshots, copy them and check whether a reading carries usable data.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace valderen.Dravonix
{
    [DataContract]
    public class BatteryMonitor
    {
        [DataMember]
        [JsonProperty(PropertyName = "B01")]
        public int BatteryID { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "B02")]
        public int ComputerID { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "B03")]
        public int SlotID { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "B04")]
        public int Capacity { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "B05")]
        public int RemainCapacityInmAh { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "B06")]
        public float Temperature { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "B07")]
        public float Current { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "B08")]
        public float Voltage { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "B09")]
        public DateTime LogTime { get; set; }

        [DataMember]
        [JsonProperty(PropertyName = "B10")]
        public AdaptorStatus PowerStatus { get; set; }
        [DataMember]
        [JsonProperty(PropertyName = "B11")]
        public AlertMessageType AlertType { get; set; }
        [DataMember]
        [JsonProperty(PropertyName = "B12")]
        public OperateStatus RunStatus { get; set; }

        public int ChargeCycle { get; set; }
        public int AvgChargerSlotCapacity { get; set; }

        /// <summary>
        /// New snapshots start Offline, and BatteryInfo.IsOnline sees that until a reading says
        /// otherwise.
        /// </summary>
        public BatteryMonitor()
        {
            RunStatus = OperateStatus.Offline;
        }

        /// <summary>
        /// BatteryID, SlotID, LogTime and AvgChargerSlotCapacity are not compared, so a new
        /// timestamp alone is not a change. Float readings are compared exactly.
        /// </summary>
        public bool IsModify(BatteryMonitor info)
        {
            bool bResult = false;
            if (this.Capacity != info.Capacity ||
                this.RemainCapacityInmAh != info.RemainCapacityInmAh ||
                this.Temperature != info.Temperature ||
                this.Current != info.Current ||
                this.Voltage != info.Voltage ||
                this.PowerStatus != info.PowerStatus ||
                this.AlertType != info.AlertType ||
                this.ChargeCycle != info.ChargeCycle ||
                this.RunStatus != info.RunStatus ||
                this.ComputerID != info.ComputerID)
                bResult = true;
            return bResult;
        }

        /// <summary>
        /// Slots 2 and above count as charger slots; 0 and 1 do not.
        /// </summary>
        public bool IsCharger()
        {
            bool bResult = false;
            if (SlotID >= 2)
                bResult = true;
            return bResult;
        }

        /// <summary>
        /// Copies every property, including the two that are not serialized.
        /// </summary>
        public BatteryMonitor Clone()
        {
            BatteryMonitor info = new BatteryMonitor();
            info.BatteryID = BatteryID;
            info.ComputerID = ComputerID;
            info.SlotID = SlotID;
            info.Capacity = Capacity;
            info.RemainCapacityInmAh = RemainCapacityInmAh;
            info.Temperature = Temperature;
            info.Current = Current;
            info.Voltage = Voltage;
            info.LogTime = LogTime;
            info.PowerStatus = PowerStatus;
            info.AlertType = AlertType;
            info.RunStatus = RunStatus;
            info.ChargeCycle = ChargeCycle;
            info.AvgChargerSlotCapacity = AvgChargerSlotCapacity;
            return info;
        }

        /// <summary>
        /// Looser than IsDataValid: only a voltage of exactly 0 fails, and no reading beyond the
        /// two IDs is required.
        /// </summary>
        public bool IsValid()
        {
            bool bResult = true;
            if (BatteryID <= 0 || ComputerID <= 0  || Voltage == 0)
            {
                bResult = false;
            }
            return bResult;
        }
        
        /// <summary>
        /// Both IDs and the voltage must be positive, and at least one reading must be nonzero.
        /// With voltage 12.1 and Capacity, RemainCapacityInmAh, Temperature and Current all 0,
        /// IsValid returns true but this returns false.
        /// </summary>
        public bool IsDataValid()
        {
            if (BatteryID > 0 && ComputerID > 0 && Voltage > 0)
            {
                if (Capacity != 0 || RemainCapacityInmAh != 0 || Temperature != 0 || Current != 0)
                    return true;
            }
            return false;
        }
    }
}
