/*
 * Enumerations for exported battery and server data: tracking progress, where battery data is
 * saved, statistic kinds, tracking buckets, warning reasons and states, and what an export holds.
 */
namespace valderen.Dravonix.Export
{
    public enum BatteryProgressType
    {
        Default,
        WaitCollect,
        Learning,
        ScanWarning,
        Ready
    }

    public enum BatterySaveType
    {
        Default,
        Monitor,
        Archive
    }

    public enum BatteryStatisticType
    {
        Default,
        Average,
        STD,
        LowBound,
        HighBound
    }

    public enum BatteryTrackType
    {
        Default,
        A_Total,
        B_Cycle_100,
        B_Cycle_300,
        B_Cycle_600,
        C_FCC_70,
        C_FCC_85,
        C_FCC_100,
        D_Temperature
    }

    public enum BatteryWarningReason
    {
        Default = 0,
        EC_Write_Flag = 1,
        Voltage3DivRange = 2,
        VoltageDrift_InvalidData = 3,
        /// <summary>
        /// Voltage drift results other than invalid data take 10 to 16, leaving 4 to 9 unnamed, so
        /// a stored number in that gap matches no member.
        /// </summary>
        VoltageDrift_Stable = 10,
        VoltageDrift_ShortUnstable = 11,
        VoltageDrift_Unstable = 12,
        VoltageDrift_SingleSurge = 13,
        VoltageDrift_ShortOscillating = 14,
        VoltageDrift_Oscillating = 15,
        VoltageDrift_TemperatureAnomaly = 16
    }

    public enum BatteryWarningStatus
    {
        Default,
        NotUse,
        Normal,
        Track,
        Abnormal
    }

    public enum ExportDataType
    {
        Default,
        Computer,
        BatteryInfo,
        BatteryCycle,
        BatteryEvent,
        BatteryCycleSummary,
        BatteryMonitor,
        ServerProperty,
        ServerLog,
        BatteryStatistic,
        BatteryVoltage,
        BatteryRanking
    }
}
