/*
 * Carries firmware upgrade progress and diagnostic text, exposed through ChargerInfo's
 * UpgradeFirmware property.
 */
namespace UPowerPro43_api
{
    public class UpgradeFirmwareStatus
    {
        public bool InProgress { get; set; }
        public UpgradeCommand Status { get; set; }
        public byte Percentage { get; set; }
        public string DebugMessage { get; set; }
    }
}
