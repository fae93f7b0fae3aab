namespace UPowerPro43_api
{
    /// <summary>
    /// Setting codes sent in byte 1 of an output report; each value is the hex number in its
    /// name. The underlying type is byte, because Device.DataTransfer tests a raw report byte
    /// with Enum.IsDefined.
    /// </summary>
    public enum HidSet : byte
    {
        CMD_04_SET_SERIAL_NUMBER = 0x04,
        CMD_08_RESET_BOARD = 0x08,
        CMD_0E_SET_CHARGE_MODE = 0x0E,
        CMD_10_UPGRADE = 0x10,
        CMD_13_SET_DCOUT_ALL_VOLTAGE_SETTINGS = 0x13,
        CMD_17_SET_DCOUT_MODE = 0x17,
        CMD_1C_SET_BATTERY_EXTEND = 0x1C,
        CMD_2A_SET_BATTERY_CHARGE_CURRENT = 0x2A,
        CMD_81_SET_WIFI_SETTINGS = 0x81,
        CMD_83_SET_MQTT_SERVER_SETTINGS = 0x83,
        CMD_90_CLEAR_WIFI_CHIP = 0x90
    }
}
