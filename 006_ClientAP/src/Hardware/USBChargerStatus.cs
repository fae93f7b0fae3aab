namespace ClientAP.Hardware
{
    /// <summary>
    /// USB plug-in and removal events and USB charger kinds, each with Default zero.
    /// </summary>
    public enum USBDetectType
    {
        Default = 0,
        PlugIn,
        Remove
    }

    public enum USBChargerDevice
    {
        Default = 0,
        VC22_62,
        UPower
    }
}
