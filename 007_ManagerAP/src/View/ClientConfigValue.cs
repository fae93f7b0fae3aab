using valderen.Dravonix;

namespace ManagerAP.View
{
    /// <summary>
    /// Value sent with an update or restore command; the client reads it as the matching
    /// ClientConfigType (CMD_UPDATE_ALWAYS skips its version check, CMD_UPDATE_ASK_UPDATE asks the
    /// user first).
    /// </summary>
    public enum ClientConfigValue
    {
        Default,
        UPDATE_BIOS_BYAGENT = (int)ClientConfigType.CMD_UPDATE_ALWAYS,
        RESTORE_ASKAGENT = (int)ClientConfigType.CMD_UPDATE_ASK_UPDATE
    }
}
