/*
 * Declares the native charger SDK: device ids, HID states, battery model codes and the exported
 * functions. The functions fall into session calls (open, close, detect, status), charger calls
 * (power supply, serial, firmware) and per-slot battery reads. Battery reads take a DEVICE_ID and
 * write their result through a ref argument or a caller-supplied StringBuilder, so the return
 * value is only a status. Every import uses the Cdecl calling convention and CharSet.Auto, which
 * marshals strings as Unicode on Windows.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace ClientAP.Hardware {
    /// <summary>
    /// Holds only static extern declarations, so it keeps no state; all state lives on the native
    /// side behind Charger_Sdk.dll.
    /// </summary>
    internal class ChargerSdk
    {

        #region const variables
        /// <summary>
        /// Charger is 0 and battery slots are 1 to 6. The enum passes to native code as its
        /// underlying int value.
        /// </summary>
        public enum DEVICE_ID
        {
            /// <summary>
            /// -1 is outside the native id range and serves only as a marker on the managed side.
            /// </summary>
            DEVICE_ID_UNKNOWN = -1,
            DEVICE_ID_CHARGER = 0x00,
            DEVICE_ID_BAT1 = 0x01,
            DEVICE_ID_BAT2 = 0x02,
            DEVICE_ID_BAT3 = 0x03,
            DEVICE_ID_BAT4 = 0x04,
            DEVICE_ID_BAT5 = 0x05,
            DEVICE_ID_BAT6 = 0x06,
        } ;

        /// <summary>
        /// Values returned by valderenGetHidStatus; the numbers have to stay as they are because the
        /// native side returns them as plain integers.
        /// </summary>
        public enum HID_STATUS
        {
            HID_STATUS_UNKNOWN = -1,
            HID_STATUS_CLOSE = 0,
            HID_STATUS_OPEN = 1,
            HID_STATUS_READY = 2,
            HID_STATUS_FAILED = 3,
            HID_STATUS_ENTER_THREAD = 4,
        } ;

        /// <summary>
        /// Battery model codes that valderenGetBatMode writes back. The values are not in order, so
        /// code must compare against the named members and not against ranges.
        /// </summary>
        public enum BATTERY_TYPE {
            TYPE_UNKNOWN = -1,
            TYPE_STANDARD = 0x6000,
            TYPE_XL = 0x6001,
            TYPE_XXL = 0x2000,

        };
        #endregion

        /// <summary>
        /// The caller must size the StringBuilder beforehand; VerifyUpdateInfo uses a capacity of
        /// 255.
        /// </summary>
        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetSdkVersion(System.Text.StringBuilder output);

        /// <summary>
        /// The bool return is marshaled as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern bool valderenHidOpen();

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenHidClose();

        /// <summary>
        /// Like the other ref bool arguments, pbExist is marshaled as a 4-byte BOOL that the native
        /// side writes.
        /// </summary>
        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenHidDetect(ref bool pbExist);

        /// <summary>
        /// Returns an Int32 count directly, unlike the Int64 status returns of most other calls.
        /// </summary>
        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int32 valderenReceiveDeviceNumber();

        /// <summary>
        /// No length is passed, so the caller must allocate and free an unmanaged buffer large
        /// enough for what the native side writes.
        /// </summary>
        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetDeviceRowData(DEVICE_ID DeviceId, System.IntPtr pArr);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern bool valderenChargerConnection();

        /// <summary>
        /// The native integer maps directly onto HID_STATUS, so a value with no named member still
        /// arrives as a plain number.
        /// </summary>
        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern HID_STATUS valderenGetHidStatus();

        //////////////////////////////////////////////////////////////////////////
        // Charge
        //////////////////////////////////////////////////////////////////////////
        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetPowerSupplyDetect(ref bool pbEnable);

        /// <summary>
        /// Serial and firmware strings come back through a caller-sized StringBuilder, as the SDK
        /// version does.
        /// </summary>
        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetChargerSerialNumber(System.Text.StringBuilder output);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetFirmwareVersion(System.Text.StringBuilder output);

        //////////////////////////////////////////////////////////////////////////
        // Battery
        //////////////////////////////////////////////////////////////////////////
        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatDetect(DEVICE_ID BatteryId, ref bool pbExist);

        /// <summary>
        /// Returns the count directly, whereas valderenGetBatDetect reports one slot's presence
        /// through its ref argument.
        /// </summary>
        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int32 valderenGetBatCount();

        /// <summary>
        /// The model code is written into type; see BATTERY_TYPE for why comparisons must use its
        /// named members.
        /// </summary>
        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatMode(DEVICE_ID BatteryId, ref BATTERY_TYPE type);

        /// <summary>
        /// Each reading from here on is written as a 16-bit unsigned value into pwValue, and the
        /// call returns only a status.
        /// </summary>
        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatTemperature(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatVoltage(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatCurrent(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatAverageCurrent(DEVICE_ID BatteryId, ref UInt16 pwValue);

        /// <summary>
        /// The relative and absolute state-of-charge reads are separate calls on the same slot id.
        /// </summary>
        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatRelativeStateOfCharge(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatRemainingCapacity(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatFullChargeCapacity(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatAverageTimeToEmpty(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatAverageTimeToFull(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatChargingCurrent(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatChargingVoltage(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatStatus(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatCycleCount(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatDesignCapacity(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatDesignVoltage(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatManufactureDate(DEVICE_ID BatteryId, ref UInt16 pwValue);

        /// <summary>
        /// This is the only per-slot call that returns text, so the caller must give the
        /// StringBuilder enough capacity.
        /// </summary>
        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatSerialNumber(DEVICE_ID BatteryId, System.Text.StringBuilder output);

        /// <summary>
        /// The three cell-voltage imports are separate entry points for cells 3, 2 and 1, each
        /// filling one UInt16.
        /// </summary>
        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatCellVoltage3(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatCellVoltage2(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatCellVoltage1(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatAbsoluteStateOfCharge(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatMaxCellVoltage(DEVICE_ID BatteryId, ref UInt16 pwValue);

        [DllImport("Charger_Sdk.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern Int64 valderenGetBatMinCellVoltage(DEVICE_ID BatteryId, ref UInt16 pwValue);
    }
}
