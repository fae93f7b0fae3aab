/*
 * Names database tables, numbered in declaration order from ComputerInfo (0) to BatteryWarning
 * (20), so inserting a member renumbers every later one.
 */
namespace valderen.Dravonix.DB
{
    public enum DataTableSource
    {
        ComputerInfo,
        ComputerGroup,
        ComputerRelation,
        ComputerMonitor,
        BatteryInfo,
        BatteryMonitor,
        BatteryCycle,
        AccountInfo,
        AccountHistory,
        DBProperty,
        CommandTask,
        CommandItem,
        ClientCommand,
        Alarm2Event,
        Alarm2Monitor,
        Alarm2Compare,
        SignLicense,
        ActivateLicense,
        Alarm2Smtp,
        BatteryStatistic,
        BatteryWarning
    }
}
