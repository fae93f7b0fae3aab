/*
 * Records board-level faults: per-output DC error flags in a fixed array and three low-battery
 * output flags, held by ChargerInfo as ErrorStatus.
 */
namespace UPowerPro43_api
{
    public class BoardErrorStatus
    {
        /// <summary>
        /// Creating the array makes no DCOutErrorStatus objects, so all three entries start as null
        /// until assigned.
        /// </summary>
        public DCOutErrorStatus[] DCOutError = new DCOutErrorStatus[3];
        public bool LowBatteryOutputSet1 { get; set; }
        public bool LowBatteryOutputSet2 { get; set; }
        public bool LowBatteryOutputTotal { get; set; }
    }

    public class DCOutErrorStatus
    {
        public bool UnderVoltage { get; set; }
        public bool OverVoltage { get; set; }
        public bool OverPower { get; set; }
        public bool OverCurrent { get; set; }
    }
}
