using System;
using System.Runtime.Serialization;

namespace valderen.Dravonix.Export
{
    /// <summary>
    /// One battery warning with the reading it was raised on. For the ranking export the same
    /// class sums the warnings of one battery through Compare.
    /// </summary>
    [DataContract]
    public class BatteryWarningItem
    {
        [DataMember]
        public int BatteryID { get; set; }
        [DataMember]
        public DateTime LogTime { get; set; }
        [DataMember]
        public int Cycle { get; set; }
        [DataMember]
        public int FCC { get; set; }
        [DataMember]
        public int Capacity { get; set; }
        [DataMember]
        public int RemainCapacityInmAh { get; set; }
        [DataMember]
        public float Temperature { get; set; }
        [DataMember]
        public float Current { get; set; }
        [DataMember]
        public float Voltage { get; set; }
        [DataMember]
        public float Cell1Voltage { get; set; }
        [DataMember]
        public float Cell2Voltage { get; set; }
        [DataMember]
        public float Cell3Voltage { get; set; }
        [DataMember]
        public float Cell4Voltage { get; set; }
        [DataMember]
        public int BatteryFlag { get; set; }
        [DataMember]
        public int ComputerID { get; set; }
        [DataMember]
        public int SlotID { get; set; }
        [DataMember]
        public BatteryWarningReason Reason { get; set; }
        [DataMember]
        public int ErrorCounter { get; set; }

        /// <summary>
        /// Set for a warning not yet in the database; BatteryWarningTable.Insert clears it.
        /// </summary>
        public bool NeedSave { get; set; }

        // Ranking of one battery
        public int Severity { get; set; }
        public int Weighting { get; set; }
        public int Counter { get; set; }
        public BatteryWarningStatus Status { get; set; }

        public BatteryWarningItem()
        {
            Status = BatteryWarningStatus.Normal;
        }

        /// <summary>
        /// A warning raised on a monitor reading of the battery.
        /// </summary>
        public BatteryWarningItem(BatteryMonitor monitor, BatteryInfo info, BatteryWarningReason reason)
            : this()
        {
            BatteryID = monitor.BatteryID;
            LogTime = monitor.LogTime;
            Cycle = info.Cycle;
            FCC = info.FullChargeCapacityInmAh;
            Capacity = monitor.Capacity;
            RemainCapacityInmAh = monitor.RemainCapacityInmAh;
            Temperature = monitor.Temperature;
            Current = monitor.Current;
            Voltage = monitor.Voltage;
            ComputerID = monitor.ComputerID;
            SlotID = monitor.SlotID;
            Reason = reason;
            NeedSave = true;
        }

        /// <summary>
        /// Folds one warning of this battery in: Counter counts them, Weighting sums their
        /// severity and Severity keeps the highest. A severity of 3 makes the battery Abnormal,
        /// a lower nonzero one Track.
        /// </summary>
        public void Compare(BatteryWarningItem item)
        {
            int severity = GetSeverity(item.Reason);
            if (severity <= 0)
            {
                return;
            }

            Counter++;
            Weighting += severity;
            LogTime = item.LogTime;
            if (severity > Severity)
            {
                Severity = severity;
            }

            if (Severity >= 3)
            {
                Status = BatteryWarningStatus.Abnormal;
            }
            else if (Status < BatteryWarningStatus.Track)
            {
                Status = BatteryWarningStatus.Track;
            }
        }

        /// <summary>
        /// Stable and invalid-data results weigh nothing; the drift results rise with their
        /// order in BatteryWarningReason.
        /// </summary>
        public static int GetSeverity(BatteryWarningReason reason)
        {
            switch (reason)
            {
                case BatteryWarningReason.VoltageDrift_ShortUnstable:
                case BatteryWarningReason.VoltageDrift_SingleSurge:
                    return 1;
                case BatteryWarningReason.Voltage3DivRange:
                case BatteryWarningReason.VoltageDrift_Unstable:
                case BatteryWarningReason.VoltageDrift_ShortOscillating:
                    return 2;
                case BatteryWarningReason.EC_Write_Flag:
                case BatteryWarningReason.VoltageDrift_Oscillating:
                case BatteryWarningReason.VoltageDrift_TemperatureAnomaly:
                    return 3;
                default:
                    return 0;
            }
        }
    }
}
