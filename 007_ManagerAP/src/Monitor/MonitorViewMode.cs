/*
 * Monitor view modes: grid or table, for computers or batteries.
 */
namespace ManagerAP.Monitor
{
    public enum MonitorViewMode
    {        
        Default,

        ComputerGrid = 1,
        ComputerTable = 2,

        BatteryGrid = 3,
        BatteryTable = 4,
    }
}
