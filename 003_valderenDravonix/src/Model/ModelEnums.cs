namespace valderen.Dravonix.Model
{
    public enum DeviceSync
    {
        Default,
        Start,
        Finished,
        Exception
    }

    /// <summary>
    /// Device properties start at DeviceHead 100 and battery properties at BatteryHead 200. So
    /// DeviceIndex is 101, BatteryIndex is 201, HealthFlag is 215, and the device block ends at
    /// 120.
    /// </summary>
    public enum PowerDeviceProperty
    {
        Default = 0,

        DeviceHead = 100,
        DeviceIndex,
        DeviceSerialNumber,
        ProductName,
        PlatformName,
        PlatformType,
        AdaptorStatus,
        SDKVersion,
        ECVersion,
        BIOSVersion,
        BIOSBuildDate,
        BrightnessValue,
        TouchPanelDetect,
        SpeakerDetect,
        ReadingLightDetect,
        LAN1Detect,
        WLAN1Detect,
        WLAN2Detect,
        BackLightDetect,
        EEPROMFirmware,
        BatteryFirmware,

        BatteryHead = 200,
        BatteryIndex,
        BatterySerialNumber,
        ManufactureDate,
        DesignCapacity,
        DesignVoltage,
        Cyclecount,
        FullChargeCapacity,
        RemainPercent,
        RemainingCapacity,
        Current,
        Voltage,
        Temperature,
        GaugeAlarm,
        Owner,
        HealthFlag
    }
}
