/*
 * Enumerations for remote operations: BIOS platforms, battery threshold kinds, per-client command
 * progress, command task states, recovery options and update kinds. ChangeCommandStatus takes
 * CommandTaskStatus as its new status.
 */
namespace valderen.Dravonix.Remote
{
    public enum BIOS_Platform
    {
        Default,
        Venus_v2,
        Venus_v3,
        Venus_v3_1Q00,
        Venus_AMD,
        Zeus_v2,
        Zeus_v2B,
        MD_101,
        MD_Gibbon,
        MD_116,
        Venus_v4,
        Mate_v2,
        Venus_v4P,
        VALDEREN_BIOS
    }

    public enum BatteryThresholdType
    {
        Default,
        Temperature,
        Current,
        Voltage
    }

    public enum ClientCommandStatus
    {
        Default,
        /// <summary>
        /// WaitDownload is 1 and Delete is 14, the last of the per-client states.
        /// </summary>
        WaitDownload,
        Downloading,
        DownloadError,
        DownloadFinish,
        WaitExecute,
        Finished,
        Scheduling,
        ScheduleExpired,
        WaitConfirm,
        Updating,
        Failed,
        StatusChanged,
        Cancel,
        Delete
    }

    public enum CommandTaskStatus
    {
        Default,
        Running,
        Finished,
        FinishWithError,
        /// <summary>
        /// WaitCancel (4) and WaitDelete (6) sit just before Cancel (5) and Delete (7).
        /// </summary>
        WaitCancel,
        Cancel,
        WaitDelete,
        Delete
    }

    public enum RecoveryOption
    {
        Default,
        Backup,
        LatestRecovery,
        OriginalRecovery
    }

    public enum UpdateType
    {
        Default,
        BIOS,
        ClientAP,
        DRIVER,
        EC,
        UPOWER,
        EC_USDK4
    }
}
