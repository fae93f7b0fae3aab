/*
 * Serializable record that pairs a battery, computer and slot with one timestamped cycle count and
 * full-charge capacity reading; it holds data only and has no logic.
 */
using System;
using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    [DataContract]
    public class BatteryCycle
    {
        [DataMember]
        public int BatteryID { get; set; }

        [DataMember]
        public int ComputerID { get; set; }

        [DataMember]
        public int SlotID { get; set; }

        [DataMember]
        public DateTime LogTime { get; set; }

        [DataMember]
        public int Cycle { get; set; }

        [DataMember]
        public int FullChargeCapacityInmAh { get; set; }
    }
}
