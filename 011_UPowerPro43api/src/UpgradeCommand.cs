namespace UPowerPro43_api
{
    /// <summary>
    /// Sub-commands of HidSet.CMD_10_UPGRADE, sent in byte 2 and echoed in byte 3 of the reply.
    /// Zero is no valid answer; the board reports 0x0F when flashing fails. The steps are numbered
    /// in the order Device.UpgradeFirmware sends them.
    /// </summary>
    public enum UpgradeCommand : byte
    {
        UPGRADE_UNKNOWN = 0x00,
        UPGRADE_START = 0x01,
        UPGRADE_SET_FW_INFO = 0x02,
        UPGRADE_ERASE_RECOVER = 0x03,
        UPGRADE_WRITE_RECOVER = 0x04,
        UPGRADE_GET_FW_INFO = 0x05,
        UPGRADE_ERROR_FAILED = 0x0F
    }
}
