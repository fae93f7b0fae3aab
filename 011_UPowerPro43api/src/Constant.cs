using System;

namespace UPowerPro43_api
{
    /// <summary>
    /// Shared constants and enums for finding and polling the charger over USB. Values here must
    /// match what the device sends and expects.
    /// </summary>
    public class Constant
    {
        public const int myVendorId = 0x483;
        public const int myProductId = 0x0025;
        public const int MaxBatteryNumber = 4;

        public enum OperationMode
        {
            Charger = 0,
            Normal = 1
        }

        public enum NormalMode
        {
            Charger = 0,
            Discharger = 1
        }
        public enum ChargeMode
        {
            NormalCharge = 0,
            FastCharge = 1
        }

        /// <summary>
        /// Bit flags, so one status byte can hold several states at once. Test them with a mask or
        /// HasFlag, not ==.
        /// </summary>
        [Flags]
        public enum BatteryStatus:byte
        {
            Present = 0x01,         // Removable pack hardware sense signal,  H - present
            Ready = 0x02,           // Removable pack hardware sense signal,  L - Ready
            Charging = 0x04,		// Charging status flag
            Discharging = 0x08,     // Discharging status flag
            FullyCharged = 0x10,    // Fully charged flag
            Standard = 0x20,        // standard removable pack present
            XL = 0x40,              // XL removable pack present
            XXL = 0x80              // XXL removable pack present
        }

        /// <summary>
        /// Each value is a separate bit, so a reported code can combine several errors. For
        /// example, 1 | 16 = 17 means a battery 1 status error plus a charge error.
        /// </summary>
        public enum ErrorCode : ushort
        {
            ERROR_NONE = 0,
            ERROR_BATTERY1_STATUS = 1,
            ERROR_BATTERY2_STATUS = 2,
            ERROR_BATTERY3_STATUS = 4,
            ERROR_BATTERY4_STATUS = 8,
            ERROR_BATTERY_CHARGE = 16,
            ERROR_BATTERY_GET_INFO = 32,
            ERROR_BATTERY_NO_OUTPUT = 64,
            ERROR_OVER_MAX_OUTPUT= 128,
            ERROR_LOW_POWER_OUTPUT= 256
        }

        public enum CommandType
        {
            Send = 0,
            Get = 1,
            Update = 2
        }

        /// <summary>
        /// Polling periods in milliseconds. Device discovery retries every 5 s, and status is read
        /// every 1 s while connected.
        /// </summary>
        public const int findDeviceInterval = 5000;
        public const int getStatusInterval = 1000;

        /// <summary>
        /// USB read and write timeouts in milliseconds. They match the 1 s status interval, so one
        /// stalled read uses up about one polling period.
        /// </summary>
        public const int ReadTimeout = 1000;
        public const int WriteTimeout = 1000;
    }
}
