namespace ClientAP.Hardware
{
    /// <summary>
    /// Power output states numbered 0 to 2, with Default as zero.
    /// </summary>
    public enum PowerOutputStatus
    {
        Default = 0,
        SampleData,
        Stable
    }
}
