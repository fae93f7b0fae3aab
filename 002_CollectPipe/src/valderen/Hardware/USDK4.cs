using System;
using System.Runtime.InteropServices;

namespace valderen.Hardware
{
#pragma warning disable
	/// <summary>
	/// Static P/Invoke surface over valderenUSDK.dll; every entry point uses Cdecl, so a mismatched
	/// calling convention would unbalance the native stack rather than fail cleanly. Each call
	/// returns ValderenApiStatus, which callers must check because ref outputs are left as passed in
	/// when the native side does not write them.
	/// </summary>
	class USDK4
	{
		/// <summary>
		/// Call this before any other entry point here and pair it with ValderenLibUnInitialize; the
		/// shown declarations carry no guard that enforces the order.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenLibInitialize();

		/// <summary>
		/// Counterpart of ValderenLibInitialize; a caller that initialised should reach this on
		/// every exit path, including after another call has returned a failing status.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenLibUnInitialize();

		/// <summary>
		/// The message is written into the StringBuilder's existing buffer. With CharSet.Auto,
		/// strings marshal as UTF-16 on Windows, so the buffer holds Capacity characters plus a
		/// terminator.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenGetLastError(System.Text.StringBuilder output);

		/// <summary>
		/// A C# bool marshals by default as a 4-byte Win32 BOOL, so true crosses as 1 and false as
		/// 0.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenLogFunctionEnable(bool bEnable);

		/// <summary>
		/// Same buffer rule as ValderenGetLastError: size the StringBuilder's Capacity before the call,
		/// since the native side cannot grow it.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenBoardGetString(FUNCID_BOARD uFuncId, System.Text.StringBuilder output);

		/// <summary>
		/// Numeric counterpart of ValderenBoardGetString for the same FUNCID_BOARD IDs; the shown
		/// code does not mark which IDs are numeric, so the status is the only sign that an ID
		/// suits this call.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenBoardGetData(FUNCID_BOARD uFuncId, ref UInt32 pdwValue);

		/// <summary>
		/// ref bool also marshals as a 4-byte BOOL, so any nonzero value written by the native side
		/// reads back as true.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenDeviceGetEnable(FUNCID_DEVICE_ENABLE uFuncId, ref bool pbEnable);

		/// <summary>
		/// bEnable crosses as a 4-byte BOOL, the same way the getter's output does.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenDeviceSetEnable(FUNCID_DEVICE_ENABLE uFuncId, bool bEnable);

		/// <summary>
		/// Device data is one byte in both directions, so a mode or status value outside 0..255
		/// cannot be represented at this interface.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenDeviceGetData(FUNCID_DEVICE_DATA uFuncId, ref Byte pByValue);

		/// <summary>
		/// A wider integer must be cast to Byte before this call; an unchecked cast of 300 sends 44
		/// (300 - 256), with no error from either side of the call.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenDeviceSetData(FUNCID_DEVICE_DATA uFuncId, Byte byValue);

		/// <summary>
		/// uBatNum selects the battery the ID applies to and is passed as a plain 32-bit unsigned
		/// number; the shown code places no range on it.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenBatteryGetEnable(FUNCID_BATTERY uFuncId, UInt32 uBatNum, ref bool pbValue);

		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenBatterySetEnable(FUNCID_BATTERY uFuncId, UInt32 uBatNum, bool bValue);

		/// <summary>
		/// Output is 32 bits, wider than the 16-bit value ValderenBatterySetData accepts for the
		/// same IDs.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenBatteryGetData(FUNCID_BATTERY uFuncId, UInt32 uBatNum, ref UInt32 pdwValue);

		/// <summary>
		/// Unlike ValderenBatteryGetData this setter takes a 16-bit value, so a 32-bit reading cannot
		/// be written back unchanged; values above 65535 must be narrowed by the caller.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenBatterySetData(FUNCID_BATTERY uFuncId, UInt32 uBatNum, UInt16 pwValue);

		/// <summary>
		/// String form of the battery IDs, filled into a caller-sized StringBuilder in the same way
		/// as the board strings.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenBatteryGetString(FUNCID_BATTERY uFuncId, UInt32 uBatNum, System.Text.StringBuilder output);

		/// <summary>
		/// Has exactly the same parameter types as ValderenBatteryGetData; only the native entry
		/// name tells the two apart, so the compiler cannot catch a call to the wrong one.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenXxlBatteryGetData(FUNCID_BATTERY uFuncId, UInt32 uBatNum, ref UInt32 pdwValue);

		/// <summary>
		/// Takes a full 32-bit value, so 70000 passes unchanged here but would need narrowing
		/// before ValderenBatterySetData.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenXxlBatterySetData(FUNCID_BATTERY uFuncId, UInt32 uBatNum, UInt32 dwValue);

		/// <summary>
		/// Display values are single bytes, so any brightness or other display setting is limited
		/// to 0..255 at this interface.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenDisplayGetData(FUNCID_DISPLAY uFuncId, ref Byte pByValue);

		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenDisplaySetData(FUNCID_DISPLAY uFuncId, Byte ByValue);

		/// <summary>
		/// The source is a bare UInt32 rather than an enum, so no named IDs exist for it and the
		/// compiler cannot check the number passed.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenThermalGetData(UInt32 uSource, ref UInt32 pdwValue);

		/// <summary>
		/// Fan readings and settings both use 32-bit unsigned values and share the FUNCID_FAN IDs.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenFanGetData(FUNCID_FAN uFuncId, ref UInt32 pdwValue);

		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenFanSetData(FUNCID_FAN uFuncId, UInt32 dwValue);

		/// <summary>
		/// Boolean and bool are the same type, so these IR flags marshal as 4-byte BOOLs like the
		/// device flags.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenIRGetEnable(FUNCID_IR uFuncId, ref Boolean pbEnable);

		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenIRSetEnable(FUNCID_IR uFuncId, Boolean bEnable);

		/// <summary>
		/// Uses the same FUNCID_IR enum as the enable calls; that enum mixes existence flags with
		/// times, counts and thresholds, and nothing here stops a flag ID from being passed to this
		/// call.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenIRGetData(FUNCID_IR uFuncId, ref UInt32 pdwValue);

		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenIRSetData(FUNCID_IR uFuncId, UInt32 dwValue);

		/// <summary>
		/// The output is a 16-bit unsigned value, narrower than the 32-bit outputs of most other
		/// getters here.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenGSensorGetData(FUNCID_GSENSOR uFuncId, ref UInt16 pwValue);

		/// <summary>
		/// SendByte and ReceiveByte take no command code, matching the SMBus Send Byte and Receive
		/// Byte transactions; the Write and Read pairs below add a command byte before the data.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenSmbusSendByte(byte byChannel, byte bySlaveAddress, byte byData);

		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenSmbusReceiveByte(byte byChannel, byte bySlaveAddress, ref byte pbyData);

		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenSmbusWriteByte(byte byChannel, byte bySlaveAddress, byte byCommand, byte byData);

		/// <summary>
		/// Reads one byte for the given command code into pbyData, which is left as passed in when
		/// the status reports failure.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenSmbusReadByte(byte byChannel, byte bySlaveAddress, byte byCommand, ref byte pbyData);

		/// <summary>
		/// The word is a signed Int16, so sending 0x8000 needs unchecked((short)0x8000), which is
		/// -32768.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenSmbusWriteWord(byte byChannel, byte bySlaveAddress, byte byCommand, Int16 wData);

		/// <summary>
		/// A raw word of 0xFFFF arrives as -1; cast it to ushort to recover 65535.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenSmbusReadWord(byte byChannel, byte bySlaveAddress, byte byCommand, ref Int16 pwData);

		/// <summary>
		/// Block transfers take an unmanaged pointer, not an array. The caller allocates the memory
		/// (for example with Marshal.AllocHGlobal), keeps it valid for the whole call and frees it
		/// afterwards. nBufferLength should not exceed that allocation, because the native side
		/// sees only the pointer and this length.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenSmbusWriteBlock(byte byChannel, byte bySlaveAddress, byte byCommand, IntPtr pBuffer, int nBufferLength);

		/// <summary>
		/// The native side fills the caller's buffer, and Marshal.Copy moves the bytes into a
		/// managed array before the memory is freed; this signature does not report how many bytes
		/// were actually read.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenSmbusReadBlock(byte byChannel, byte bySlaveAddress, byte byCommand, IntPtr pBuffer, int nBufferLength);

		/// <summary>
		/// Raw I2C transfers carry no command byte; buffer ownership follows the same rules as the
		/// SMBus block calls.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenI2CReadRaw(byte byChannel, byte bySlaveAddress, IntPtr pBuffer, int nBufferLength);

		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenI2CWriteRaw(byte byChannel, byte bySlaveAddress, IntPtr pBuffer, int nBufferLength);

		/// <summary>
		/// Combines a command byte with a block-style buffer; the caller still owns the pointer and
		/// supplies its length.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenI2CWriteToRead(byte byChannel, byte bySlaveAddress, byte byCommand, IntPtr pBuffer, int nBufferLength);

		/// <summary>
		/// Takes FUNCID_FWFLASH IDs, which have only these enable and disable calls and no data
		/// getter or setter.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenFWFlashGetEnable(FUNCID_FWFLASH uFuncId, ref Boolean pbEnable);

		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenFWFlashSetEnable(FUNCID_FWFLASH uFuncId, Boolean bEnable);

		/// <summary>
		/// An LED is addressed by index and colour byte together, and its value is a single byte.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenLEDGetData(FUNCID_LED uFuncId, UInt32 nLEDIndex, Byte byColor, ref Byte pByValue);

		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenLEDSetData(FUNCID_LED uFuncId, UInt32 nLEDIndex, Byte byColor, Byte byValue);

		/// <summary>
		/// Power data is a 32-bit unsigned value selected by FUNCID_POWER, whose first ID is zero.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenPowerGetData(FUNCID_POWER uFuncId, ref UInt32 pdwValue);

		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenPowerSetData(FUNCID_POWER uFuncId, UInt32 dwValue);

		/// <summary>
		/// Direction and level are separate 32-bit values per GPIO ID; each has its own getter and
		/// setter.
		/// </summary>
		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenGpioGetDirection(FUNCID_GPIO uFuncId, ref UInt32 pdwValue);

		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenGpioSetDirection(FUNCID_GPIO uFuncId, UInt32 dwValue);

		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenGpioGetLevel(FUNCID_GPIO uFuncId, ref UInt32 pdwValue);

		[DllImport("valderenUSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		public static extern ValderenApiStatus ValderenGpioSetLevel(FUNCID_GPIO uFuncId, UInt32 dwValue);

		/// <summary>
		/// Every enum here is int-backed, and its explicit numbers are what the native side
		/// receives, so each value must match the native constant; reordering members changes
		/// nothing, but renumbering one does.
		/// </summary>
		public enum FUNCID_BATTERY
		{
			/// <summary>
			/// These early IDs look like flags used with ValderenBatteryGetEnable/SetEnable, while the
			/// later ones carry data; the enum itself does not stop mixing them up.
			/// </summary>
			FUNCID_BAT_EXIST = 0x0001,
			FUNCID_BAT_PROTECTIONMODE = 0x0002,
			FUNCID_BAT_CHARGE = 0x0003,
			FUNCID_BAT_DISCHARGE = 0x0004,
			FUNCID_BAT_CHARGE_LIMIT_DISABLE = 0x0005,
			FUNCID_BAT_LOCK = 0x0006,

			/// <summary>
			/// IDs run contiguously from 0x0001 to 0x002F, 47 in all; the blank-line groups mean
			/// nothing to the compiler.
			/// </summary>
			FUNCID_BAT_CYCLE_COUNT = 0x0007,
			FUNCID_BAT_CURRENT = 0x0008,
			FUNCID_BAT_DESIGN_CAPACITY = 0x0009,
			FUNCID_BAT_DESIGN_VOLTAGE = 0x000A,
			FUNCID_BAT_FULL_CHARGE_CAPACITY = 0x000B,
			FUNCID_BAT_MANUFACTURE_DATE = 0x000C,
			FUNCID_BAT_PRESENT_VOLTAGE = 0x000D,
			FUNCID_BAT_REMAIN_PERCENTAGE = 0x000E,
			FUNCID_BAT_REMAIN_CAPACITY = 0x000F,
			FUNCID_BAT_REMAINING_USE_TIME = 0x0010,
			FUNCID_BAT_TEMPERATURE = 0x0011,
			FUNCID_BAT_SHIPMODE = 0x0012,

			FUNCID_BAT_CRITICAL_LEVEL = 0x0013,
			FUNCID_BAT_CELL_VOLTAGE1 = 0x0014,
			FUNCID_BAT_CELL_VOLTAGE2 = 0x0015,
			FUNCID_BAT_CELL_VOLTAGE3 = 0x0016,
			FUNCID_BAT_CELL_VOLTAGE4 = 0x0017,
			FUNCID_BAT_STATUS = 0x0018,
			FUNCID_BAT_SAFETY_STATUS = 0x0019,
			FUNCID_BAT_PF_STATUS = 0x001A,
			FUNCID_BAT_PACK_VOLTAGE = 0x001B,
			FUNCID_BAT_OPERATION_STATUS = 0x001C,
			FUNCID_BAT_CHARGE_LIMIT = 0x001D,
			FUNCID_BAT_SERIAL_NUMBER = 0x001E,
			FUNCID_BAT_FULL_CHARGE_CAPACITY_BACKUP = 0x001F,

			FUNCID_BAT_LIFETIME_MAX_PACK_VOLTAGE = 0x0020,
			FUNCID_BAT_LIFETIME_MIN_PACK_VOLTAGE = 0x0021,
			FUNCID_BAT_LIFETIME_MAX_CURRENT = 0x0022,
			FUNCID_BAT_LIFETIME_MIN_CURRENT = 0x0023,
			FUNCID_BAT_FULL_CHARGE_VOLTAGE = 0x0024,
			FUNCID_BAT_FIRST_USE_TIME = 0x0025,
			FUNCID_BAT_DATA_IN_WHICH_CYCLE_COUNT = 0x0026,
			FUNCID_BAT_MODE_IN_CERTAIN_CYCLE_COUNT = 0x0027,
			FUNCID_BAT_FCC_IN_CERTAIN_CYCLE_COUNT = 0x0028,
			FUNCID_BAT_DATE_IN_CERTAIN_CYCLE_COUNT = 0x0029,

			FUNCID_BAT_FULL_CHARGE_CAPACITY_THRESHOLD = 0x002A,
			FUNCID_BAT_CYCLE_COUNT_THRESHOLD = 0x002B,
			FUNCID_BAT_LED_IN_ORANGE = 0x002C,
			FUNCID_BAT_DATE_RECORD = 0x002D,
			FUNCID_BAT_TIME_RECORD = 0x002E,
			FUNCID_BAT_ECO_MODE = 0x002F
		}

		/// <summary>
		/// Used with ValderenBoardGetString for text and ValderenBoardGetData for numeric values; the ID
		/// alone decides which shape the native library returns.
		/// </summary>
		public enum FUNCID_BOARD
		{
			FUNCID_BOARD_ID = 0x0001,
			FUNCID_BIOS_VENDOR = 0x0002,
			FUNCID_BIOS_VERSION = 0x0003,
			FUNCID_BIOS_RELEASE_DATE = 0x0004,
			FUNCID_SYSTEM_MANUFACTURER = 0x0005,
			FUNCID_SYSTEM_PRODUCT_NAME = 0x0006,
			FUNCID_SYSTEM_VERSION = 0x0007,
			FUNCID_SYSTEM_SERIAL_NUMBER = 0x0008,
			FUNCID_BASE_BOARD_MANUFACTURER = 0x0009,
			FUNCID_BASE_BOARD_PRODUCT = 0x000A,
			FUNCID_BASE_BOARD_VERSION = 0x000B,
			FUNCID_BASE_BOARD_SERIAL_NUMBER = 0x000C,
			FUNCID_SDK_VERSION = 0x000D,
			FUNCID_EC_VERSION = 0x000E,
			FUNCID_TOUCH_VERSION = 0x000F,
			FUNCID_IO_INSTALLER_VERSION = 0x0010,
			FUNCID_IO_DRIVER_VERSION = 0x0011
		}

		/// <summary>
		/// These IDs go with the byte-sized ValderenDeviceGetData and ValderenDeviceSetData, so
		/// every mode and status fits in 0..255.
		/// </summary>
		public enum FUNCID_DEVICE_DATA
		{
			FUNCID_DEVICE_SWITCH_BUTTON1_MODE = 0x0001,
			FUNCID_DEVICE_SWITCH_BUTTON2_MODE = 0x0002,
			FUNCID_DEVICE_SWITCH_BUTTON1_STATUS = 0x0003,
			FUNCID_DEVICE_SWITCH_BUTTON2_STATUS = 0x0004,
			FUNCID_DEVICE_WATCHDOG = 0x0005,
			FUNCID_DEVICE_HOME_KEY_MODE = 0x0006,
			FUNCID_DEVICE_TYPEC_MODE = 0x0007
		}

		/// <summary>
		/// There are 26 contiguous IDs, from 0x0001 to 0x001A, each an on/off switch read or set
		/// through the BOOL-marshaled device enable calls.
		/// </summary>
		public enum FUNCID_DEVICE_ENABLE
		{
			FUNCID_DEVICE_AUDIOJACK = 0x0001,
			FUNCID_DEVICE_BACKLIGHT = 0x0002,
			FUNCID_DEVICE_LIGHT_SENSOR = 0x0003,
			FUNCID_DEVICE_FLASH_LIGHT = 0x0004,
			FUNCID_DEVICE_READING_LIGHT = 0x0005,
			FUNCID_DEVICE_SPEAKER = 0x0006,
			FUNCID_DEVICE_GSENSOR = 0x0007,
			FUNCID_DEVICE_TOUCH_PANEL = 0x0008,
			FUNCID_DEVICE_IR = 0x0009,
			FUNCID_DEVICE_LAN1 = 0x000A,
			FUNCID_DEVICE_LAN2 = 0x000B,
			FUNCID_DEVICE_WLAN1 = 0x000C,
			FUNCID_DEVICE_WLAN2 = 0x000D,
			FUNCID_DEVICE_LTE_POWER1 = 0x000E,
			FUNCID_DEVICE_LTE_POWER2 = 0x000F,
			FUNCID_DEVICE_LTE_RADIO1 = 0x0010,
			FUNCID_DEVICE_LTE_RADIO2 = 0x0011,
			FUNCID_DEVICE_DOCK = 0x0012,
			FUNCID_DEVICE_HEADPHONE = 0x0013,
			FUNCID_DEVICE_BLUETOOTH1 = 0x0014,
			FUNCID_DEVICE_BLUETOOTH2 = 0x0015,
			FUNCID_DEVICE_AUTODIM = 0x0016,
			FUNCID_DEVICE_OSDSYNC = 0x0017,
			FUNCID_DEVICE_VOLUME_KEY = 0x0018,
			FUNCID_DEVICE_TEMPERATURE_SENSOR1 = 0x0019,
			FUNCID_DEVICE_TEMPERATURE_SENSOR2 = 0x001A
		}

		/// <summary>
		/// The IDs pair with the single-byte display calls; no member is zero, so
		/// default(FUNCID_DISPLAY) names no setting.
		/// </summary>
		public enum FUNCID_DISPLAY
		{
			FUNCID_BRIGHTNESS = 0x0001,
			FUNCID_DISPLAY_SOURCE = 0x0002,
			FUNCID_DISPLAY_ORIENTATION = 0x0003,
			FUNCID_SCREEN_COLOR_TEMPERATURE = 0x0004,
			FUNCID_BRIGHTNESS_RAWDATA_ENABLE = 0x0005,
			FUNCID_BRIGHTNESS_RAWDATA = 0x0006
		}

		/// <summary>
		/// Speeds, PWM values and validity checks all share the 32-bit fan calls, so only the ID
		/// says how a value should be read.
		/// </summary>
		public enum FUNCID_FAN
		{
			FUNCID_FAN_MODE = 0x0001,
			FUNCID_FAN_TRIGGER_TEMPERATURE = 0x0002,
			FUNCID_FAN_TRIGGER_PWM = 0x0003,
			FUNCID_FAN_SPEED1 = 0x0004,
			FUNCID_FAN_SPEED2 = 0x0005,
			FUNCID_FAN_PWM = 0x0006,
			FUNCID_FAN_PWM_LEVEL = 0x0007,
			FUNCID_FAN_CHECK_VALID1 = 0x0008,
			FUNCID_FAN_CHECK_VALID2 = 0x0009
		}

		/// <summary>
		/// IDs for the ValderenFWFlashGetEnable and ValderenFWFlashSetEnable flags.
		/// </summary>
		public enum FUNCID_FWFLASH
		{
			FUNCID_FWFLASH_EC_IOPORT = 0x0001,
			FUNCID_FWFLASH_EC_FLASH_MODE = 0x0002,
			FUNCID_FWFLASH_EC_IDLE_MODE = 0x0003,
			FUNCID_FWFLASH_EC_FLASH_RESET = 0x0004,
			FUNCID_FWFLASH_EC_AUTO_POWERON = 0x0005
		}

		/// <summary>
		/// Numbering starts at zero, so default(FUNCID_GPIO) is FUNCID_GPIO0; an uninitialised
		/// field of this type targets pin 0 instead of failing.
		/// </summary>
		public enum FUNCID_GPIO
		{
			FUNCID_GPIO0 = 0x00,
			FUNCID_GPIO1 = 0x01,
			FUNCID_GPIO2 = 0x02,
			FUNCID_GPIO3 = 0x03,
			FUNCID_GPIO4 = 0x04,
			FUNCID_GPIO5 = 0x05,
			FUNCID_GPIO6 = 0x06,
			FUNCID_GPIO7 = 0x07
		}

		/// <summary>
		/// The axis readings come back through ValderenGSensorGetData's 16-bit output.
		/// </summary>
		public enum FUNCID_GSENSOR
		{
			FUNCID_GSENSOR_DIRECT = 0x0001,
			FUNCID_GSENSOR_DIRECT_X_DATA = 0x0002,
			FUNCID_GSENSOR_DIRECT_Y_DATA = 0x0003,
			FUNCID_GSENSOR_DIRECT_Z_DATA = 0x0004
		}

		/// <summary>
		/// Shared by the IR enable and data calls; the ID decides whether a flag or a number is
		/// meant.
		/// </summary>
		public enum FUNCID_IR
		{
			FUNCID_IR_SENSOR1_EXIST = 0x0001,
			FUNCID_IR_SENSOR2_EXIST = 0x0002,
			FUNCID_IR_SENSOR = 0x0003,
			FUNCID_IR_LCD = 0x0004,
			FUNCID_IR_SHELTER = 0x0005,
			FUNCID_IR_LCD_ON_TIME = 0x0006,
			FUNCID_IR_LCD_OFF_TIME = 0x0007,
			FUNCID_IR_SHELTER_ON_TIME = 0x0008,
			FUNCID_IR_LCD_ON_COUNT1 = 0x0009,
			FUNCID_IR_LCD_OFF_COUNT1 = 0x000A,
			FUNCID_IR_LCD_ON_COUNT2 = 0x000B,
			FUNCID_IR_LCD_OFF_COUNT2 = 0x000C,
			FUNCID_IR_THRESHOLD1 = 0x000D,
			FUNCID_IR_THRESHOLD2 = 0x000E,
			FUNCID_IR_VALUE1 = 0x000F,
			FUNCID_IR_VALUE2 = 0x0010
		}

		/// <summary>
		/// Used with an LED index and colour byte in ValderenLEDGetData and ValderenLEDSetData.
		/// </summary>
		public enum FUNCID_LED
		{
			FUNCID_LED_MODE = 0x0001,
			FUNCID_LED_DATA = 0x0002,
			FUNCID_LED_OSD_SYNC = 0x0003,
			FUNCID_LED_BAT_ONOFF = 0x0004,
			FUNCID_BAT_LED_TEST = 0x0005
		}

		/// <summary>
		/// This enum also starts at zero, so default(FUNCID_POWER) is FUNCID_POWER_SUPPLY, a real
		/// ID.
		/// </summary>
		public enum FUNCID_POWER
		{
			FUNCID_POWER_SUPPLY = 0x00,
			FUNCID_POWER_CPU_PERFORMANCE = 0x01,
			FUNCID_POWER_DC_OUT_VOLTAGE = 0x02,
			FUNCID_POWER_DC_OUT_VOLTAGE_SELECT = 0x03
		}
	}
#pragma warning restore
}
