namespace ShareUILibrary.Model
{
    /// <summary>
    /// Which option list a settings view builds from ConfigTimeItem values.
    /// </summary>
    public enum ConfigTimeType
    {
        Report,
        Save,
        Connection,
        CleanHistory,
        ProtectionMode
    }
}
