namespace CollectPipe
{
    /// <summary>
    /// Releases of the ValderenIO driver installer; the name is the MSI version, V1_25_0702 being
    /// version 1.25.0702.
    /// </summary>
    public enum ValderenIOMsi
    {
        V1_25_0702
    }
}
