namespace ClientAP.View
{
    /// <summary>
    /// Names the popup view kinds and the full-screen modes for BIOS, EC and UPower updates, each
    /// led by Default.
    /// </summary>
    public enum PopupViewType
    {
        Default,
        Option,
        Settings,
        Hardware,
        Server,
        Chart,
        Detail,
        Log,
        About,
        Issue
    }

    public enum FullScreenType
    {
        Default,
        UpdateBIOS,
        UpdateEC,
        UpdateUPower
    }
}
