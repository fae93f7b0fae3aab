/*
 * Outcome and kind of a keeper operation; both read Default (0) when never assigned.
 */
namespace valderen.Dravonix.DB.Keeper
{
    public enum KeeperResult
    {
        Default,
        Success,
        Exception,
        Canceled
    }

    public enum KeeperType
    {
        Default,
        ServerSettings,
        ServerFullDatabase,
        ClientBackup,
        ManagerExport
    }
}
