namespace ClientAP.Hardware
{
    /// <summary>
    /// Power State Define
    /// </summary>
    public enum ACLineStatus : byte {
        Offline = 0x00,
        Online = 0x01,
        Unknown = 0xFF
    }
}
