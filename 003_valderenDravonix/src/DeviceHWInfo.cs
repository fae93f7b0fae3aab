/*
 * Two containers each pair a computer with its batteries: one holds live monitor snapshots and the
 * other full info records. Each IsValid needs a non-null computer with a positive ComputerID and a
 * positive BatteryID on every battery; an empty battery list passes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    [DataContract]
    public class DeviceHWMonitor
    {
        [DataMember]
        public ComputerMonitor Computer { get; set; }
        [DataMember]
        public List<BatteryMonitor> vBattery { get; set; }

        public DeviceHWMonitor()
        {
            vBattery = new List<BatteryMonitor>();
        }

        public bool IsValid()
        {
            bool bResult = true;
            if (Computer == null || Computer.ComputerID <= 0)
            {
                bResult = false;
            }

            // Runs even after the computer check has failed, and stops at the first battery with
            // an ID of zero or less.
            foreach (BatteryMonitor bat in vBattery)
            {
                if (bat.BatteryID <= 0)
                {
                    bResult = false;
                    break;
                }
            }

            return bResult;
        }
    }

    [DataContract]
    public class DeviceHWInfo
    {
        [DataMember]
        public ComputerInfo Computer { get; set; }
        [DataMember]
        public List<BatteryInfo> vBattery { get; set; }

        public DeviceHWInfo()
        {
            vBattery = new List<BatteryInfo>();
        }

        public bool IsValid()
        {
            bool bResult = true;
            if (Computer == null || Computer.ComputerID <= 0)
            {
                bResult = false;
            }

            // Same rule as DeviceHWMonitor.IsValid, applied to BatteryInfo records.
            foreach (BatteryInfo bat in vBattery)
            {
                if (bat.BatteryID <= 0)
                {
                    bResult = false;
                    break;
                }
            }

            return bResult;
        }
    }
}
