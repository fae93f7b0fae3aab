namespace ClientAP.Hardware
{
    /// <summary>
    /// Charger device kinds for detection results, with Default as zero.
    /// </summary>
    public enum DetectChargerDevice
    {
        Default = 0,
        VC22_62,
        UPower,
        Mini,
        UPowerPro43,
        UPSKit
    }
}
