/*
 * Groups five independent boolean error flags for one battery, held by BatteryInfo through its
 * ErrorStatus property.
 */
namespace UPowerPro43_api
{
    public class BatteryErrorStatus
    {
        public bool NoCharged { get; set; }
        public bool GetInfo { get; set; }
        public bool ErrorFlag { get; set; }
        public bool SlotNoBattery { get; set; }
        public bool UnsupportBattery { get; set; }
    }
}
