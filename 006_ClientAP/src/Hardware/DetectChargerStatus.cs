namespace ClientAP.Hardware
{
    /// <summary>
    /// Progress and outcome of detecting an AC charger. The values are not in slot-count order:
    /// Finish4Slot comes last.
    /// </summary>
    public enum DetectChargerStatus
    {
        // Initial state
        Default = 0,
        // Wait system killing process
        Process,
        // Finished detecting and find 2 slot Charger
        Finish2Slot,
        // Finished detecting and find 6 slot Charger
        Finish6Slot,
        // Finished detecting and find Mini 6 slot Charger
        Mini6Slot,
        // Device removed
        Remove,
        // Finished detecting and find 4 slot Charger
        Finish4Slot
    };
}
