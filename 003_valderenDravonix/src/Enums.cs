namespace valderen.Dravonix
{
    /// <summary>
    /// These enums cross WCF by member name. Renaming a member breaks clients that still use the
    /// old name.
    /// </summary>
    public enum LogStatus
    {
        Default,
        Success,
        Warning,
        Exception,
        Critical
    }

    public enum MailGreetingsType
    {
        Greetings,
        NoEvent,
        HaveEvent,
        HistoryEvent
    }

    public enum NewFeature
    {
        Default,
        V2,
        SyncRemoteInfo,
        SyncAlarmRule,
        QueryHistoryByDays,
        SyncRelationRules,
        DetectFCCLowBound,
        EnableFCCRange,
        ExportCSV,
        ExportStatistic,
        /// <summary>
        /// LastEnd is declared last. With ExportStatistic at 9, its value is 10, the count of
        /// members before it.
        /// </summary>
        LastEnd
    }

    public enum OperateStatus
    {
        Default,
        Offline,
        Online
    }

    public enum PermissionType
    {
        Default,
        Account,
        RemoteControl,
        AlertSetting
    }

    public enum PrepareDownloadStatus
    {
        Default,
        Ok,
        Exception,
        NeedWait,
        FileNotFound
    }

    public enum ProtocolType
    {
        Default,
        WCF,
        MQTT
    }

    public enum QueryTimeLevel
    {
        Default,
        Minute,
        Hour,
        Day,
        ThreeDay,
        FiveDay
    }

    public enum RegisterStatus
    {
        Default,
        Wait,
        Success,
        Fail
    }

    public enum RemoteCommandType
    {
        Default,
        UpdateInfo,
        Brightness,
        Touch,
        Speaker,
        ReadingLight,
        WirelessLan1,
        WirelessLan2,
        WiredLan,
        BackLight,
        RegisterDevice,
        DownloadUpgrade,
        SendMessage,
        UploadClientLog
    }

    /// <summary>
    /// Values are explicit attribute IDs declared out of numeric order, so each number must stay as
    /// set. There is no zero member, so an unset field holds no named ID.
    /// </summary>
    public enum SMART_ATTRIBUTES_ID
    {
        RAW_READ_ERROR_RATE = 1,
        REALLOCATED_SECTOR_COUNT = 5,
        REALLOCATION_COUNT = 196,
        UDMA_CRC_ERRORRATE = 199,
        AVERAGE_ERASE_COUNT = 167,
        MAX_ERASE_COUNT = 168,
        REMAIN_LIFE = 169
    }

    public enum SendMethodType
    {
        Default,
        Pop3
    }

    public enum ServerDBStatus
    {
        Default,
        Loading,
        WaitUpgradeOption,
        Upgrading,
        TransferData,
        Ready
    }

    public enum StreamLogStatus
    {
        Default,
        Idle,
        QueryLog,
        WaitUpload,
        ReadyDownload,
        ScheduleUpload,
        TransferError
    }

    public enum StreamStatus
    {
        Default,
        Idle,
        WaitConnect,
        Downloading
    }

    /// <summary>
    /// Default (0) is what an unset status holds, so it is distinct from Success (1).
    /// </summary>
    public enum SystemCmdStatus
    {
        Default,
        Success,
        SessionValid,
        SessionTimeout,
        SessionNotMatch,
        SessionNull,
        InvalidAccountName,
        ErrorPassword,
        ProtectLogin,
        EncryptFailed,
        AccountExist,
        AccountNotExist,
        PermissionFailed,
        AdminProtected
    }

    /// <summary>
    /// Empty is 0 and Default is 10. Later members count up from Default, so InvalidProduct is 11
    /// and Zeus_8Series is 12, and inserting a member shifts every later value.
    /// </summary>
    public enum valderenPlatform
    {
        Empty = 0,
        Default = 10,
        InvalidProduct,
        Zeus_8Series,
        Venus_2Series,
        Venus_1Series,
        Venus_3Series,
        MD_101_CherryTrail,
        MD_116_ApolloLake,
        Zeus_8BSeries,
        Zeus_7Series,
        Accel_1Series,
        MD_116i_Series,
        Small_Venus_3Series,
        Accel_2Series,
        Venus_3Series_AMD,
        MD_116_PT,
        BE_182,
        Mate_Series,
        Dorrivex_AIO,
        Dorrivex_BOX,
        Gibbon2,
        Venus_4Series,
        Venus_4PSeries,
        MD_101R,
        MD_116ELK,
        SMA_1233,
        KeyStone,
        Mate2_Series,
        MD_102N,
        VALDEREN_CU4,
        MD_116M,
        FutureProduct
    }
}
