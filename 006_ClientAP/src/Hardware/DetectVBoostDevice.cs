namespace ClientAP.Hardware
{
    /// <summary>
    /// VBoost device kinds for detection results, with Default as zero.
    /// </summary>
    public enum DetectVBoostDevice
    {
        Default = 0,
        Mini,
        ePower
    }
}
