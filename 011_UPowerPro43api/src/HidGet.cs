namespace UPowerPro43_api
{
    /// <summary>
    /// Query codes sent in byte 1 of an output report and echoed in byte 1 of the reply; each
    /// value is the hex number in its name. Device.GetBoardStatus sends every code once per pass,
    /// in this order. 0xC0 to 0xCB are the battery reports for slots 1 to 4: main data,
    /// extended data and cell voltages.
    /// </summary>
    public enum HidGet : byte
    {
        CMD_01_GET_PRODUCT_NAME = 0x01,
        CMD_02_GET_FW_VERSION = 0x02,
        CMD_03_GET_SERIAL_NUMBER = 0x03,
        CMD_05_GET_AC_PLUGIN = 0x05,
        CMD_0A_GET_BOARD_TEMPERATURE = 0x0A,
        CMD_0B_GET_FAN_SPEED = 0x0B,
        CMD_0D_GET_CHARGE_MODE = 0x0D,
        CMD_11_GET_DCOUT_ALL_CONNECT_STATUS = 0x11,
        CMD_12_GET_DCOUT_ALL_VOLTAGE_SETTINGS = 0x12,
        CMD_14_GET_DCOUT_ALL_POWER_MONITOR = 0x14,
        CMD_15_GET_DCOUT_SHUT_SWITCH_STATUS = 0x15,
        CMD_16_GET_DCOUT_MODE = 0x16,
        CMD_21_GET_CH3_5V_ON_OFF = 0x21,
        CMD_25_GET_AC_PLUGIN_ON_OFF = 0x25,
        CMD_27_GET_DCOUT_DUMMY_LOAD = 0x27,
        CMD_29_GET_CHARGE_IOUT = 0x29,
        CMD_30_GET_OPERATION_MODE = 0x30,
        CMD_80_GET_WIFI_SETTINGS = 0x80,
        CMD_82_GET_MQTT_SETTINGS = 0x82,
        CMD_84_GET_WIFI_IP_SIGNAL_STRENGTH = 0x84,
        CMD_85_GET_MQTT_CONNECT_STATUS = 0x85,
        CMD_86_GET_WIFI_CONNECT_STATUS = 0x86,
        CMD_8C_GET_WIFI_MAC = 0x8C,
        CMD_C0_GET_BATTERY1_INFO = 0xC0,
        CMD_C1_GET_BATTERY2_INFO = 0xC1,
        CMD_C2_GET_BATTERY3_INFO = 0xC2,
        CMD_C3_GET_BATTERY4_INFO = 0xC3,
        CMD_C4_GET_BATTERY1_EXTEND = 0xC4,
        CMD_C5_GET_BATTERY2_EXTEND = 0xC5,
        CMD_C6_GET_BATTERY3_EXTEND = 0xC6,
        CMD_C7_GET_BATTERY4_EXTEND = 0xC7,
        CMD_C8_GET_BATTERY1_CELL_VOLTAGE = 0xC8,
        CMD_C9_GET_BATTERY2_CELL_VOLTAGE = 0xC9,
        CMD_CA_GET_BATTERY3_CELL_VOLTAGE = 0xCA,
        CMD_CB_GET_BATTERY4_CELL_VOLTAGE = 0xCB,
        CMD_F0_GET_ERROR_CODE = 0xF0
    }
}
