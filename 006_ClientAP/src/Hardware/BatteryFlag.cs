/*
 * Each named battery state except Unknown occupies its own bit, and Unknown has all bits set
 * (0xFF).
 */
namespace ClientAP.Hardware
{
    /// <summary>
    /// Battery State Define
    /// </summary>
    public enum BatteryFlag : byte {
        High = 0x01,
        Low = 0x02,
        Critical = 0x04,
        Charging = 0x08,
        NoSystemBattery = 0x80,
        Unknown = 0xFF
    }
}
