/*
 * Shared enumerations for accounts, sessions, alarms and alerts, battery and computer classes,
 * client commands and platform ids. Members without an explicit value number from 0 in declaration
 * order. Several of these types are stored in database columns by that number, so inserting or
 * reordering a member changes how rows already written are read. Only ClientConfigType,
 * SMART_ATTRIBUTES_ID and valderenPlatform set explicit values, and each then counts on from the
 * last one set. Default (0) is also the value any field of these types holds before it is
 * assigned.
 */
namespace valderen.Dravonix
{
    public enum AccountCommand
    {
        Default,
        CreateNew,
        Delete,
        ResetPassword,
        ChangeSelfPassword
    }

    /// <summary>
    /// Stored in the AccountHistory table by number, so members are only added at the end.
    /// </summary>
    public enum AccountEvent
    {
        Default,
        Login,
        OpenManagerAP,
        CreateNewAccount,
        DeleteAccount,
        ResetPassword,
        ChangePermission,
        Logout,
        RemoteControl,
        CancelRemoteControl,
        ApplyAlertSetting,
        AccountNotExist,
        InvalidSession,
        SessionNotMatch,
        AddNewGroup,
        ApplyGroup,
        DeleteGroup,
        ApplyAllComputer,
        DeleteComputer,
        ApplyAllBattery,
        DeleteBattery,
        AddRemoteRule,
        ApplyRemoteRule,
        DeleteRemoteRule,
        AddAlertMonitor,
        ApplyAlertMonitor,
        DeleteAlertMonitor,
        ApplySessionExpired,
        ApplyServerConfig,
        ClientUploadFile,
        DownloadDatabase,
        IgnoreAlarmEvent,
        ApplyLicense,
        ResetLicense,
        UpdateActivation,
        AddSmtpSetting,
        UpdateSmtpSetting,
        DeleteAlert,
        /// <summary>
        /// LicenseAPI is 38, so the next event added here becomes 39.
        /// </summary>
        LicenseAPI
    }

    public enum AccountRight
    {
        /// <summary>
        /// Rights rise in declaration order from NoAccount (0) to Administrator (3).
        /// </summary>
        NoAccount,
        Normal,
        HighPermission,
        Administrator
    }

    /// <summary>
    /// Stored as the PowerStatus column of the monitor tables.
    /// </summary>
    public enum AdaptorStatus
    {
        /// <summary>
        /// Default is 0, what an unassigned field holds; the states run from DisConnect (1) to
        /// InsufficientPower (9), and a stored PowerStatus outside 0 to 9 reads as an unnamed
        /// value.
        /// </summary>
        Default,
        DisConnect,
        Discharging,
        UnDisCharge,
        Charging,
        UnCharge,
        FullCharge,
        NoBattery,
        EnoughPower,
        InsufficientPower
    }

    /// <summary>
    /// Open events are kept by the retention clean-up.
    /// </summary>
    public enum AlarmEventStatus
    {
        Default,
        Open,
        Close,
        /// <summary>
        /// ALARM_REMIND is 3, after Open (1) and Close (2).
        /// </summary>
        ALARM_REMIND
    }

    /// <summary>
    /// Default (0) is the folder of an event not sorted yet.
    /// </summary>
    public enum AlarmGroupType
    {
        Default,
        Battery,
        Disk,
        MissedConnection,
        RemoteUpdateFailed,
        RemoteControlFailed,
        IssueReport,
        Hot,
        /// <summary>
        /// HIDDEN is 8, the highest folder value.
        /// </summary>
        HIDDEN
    }

    /// <summary>
    /// NoAction (0) is the action of an event not reported yet.
    /// </summary>
    public enum AlertActionType
    {
        NoAction,
        SendToServer,
        SendServerFinish,
        IgnoreEvent,
        RemindCharge,
        TrackLocalEvent,
        Brightness,
        Hibernate,
        PlaySound,
        /// <summary>
        /// SendEmail is 9; SendToServer (1) and SendServerFinish (2) are the first actions after
        /// NoAction.
        /// </summary>
        SendEmail
    }

    /// <summary>
    /// Stored as the AlertType column of the Alarm2Event table.
    /// </summary>
    public enum AlertMessageType
    {
        /// <summary>
        /// Each member's number is its position from Default (0): LostConnection is 1 and
        /// DEVICE_CAPACITY_REFRESH is 38. Inserting a member before the end would shift the meaning
        /// of every AlertType number already stored after it.
        /// </summary>
        Default,
        LostConnection,
        LowCapacity,
        CriticalPower,
        HighTemperature,
        HighChargeCycle,
        ChargingError,
        BatteryAttenuation,
        CurrentError,
        VoltageError,
        LowDiskCapacity,
        LowDiskLifespan,
        RemoteUpdateFailed,
        RemoteControlFailed,
        BatteryDamaged,
        BatteryHealth,
        IssueReport,
        MultiAlert,
        BatteryEvent,
        DataError,
        Error,
        NewMessage,
        NewUpdate,
        CLIENT_STATUS_CHANGE,
        CMD_COMMAND_ERROR,
        CMD_EXPIRED,
        Wifi,
        Performance_Report,
        Capacity_Report,
        Fcc_Report,
        Wear_Report,
        Battery_SYNERGY,
        Performance,
        Charging,
        Windows_Upgrade,
        BSOD,
        ClientDevice,
        Test,
        DEVICE_CAPACITY_REFRESH
    }

    /// <summary>
    /// Stored as the Command column of the Alarm2Compare table. The version 7 upgrade rewrites
    /// Command 2 (LowComputerCapacity) and Command 10 (CriticalComputerCapacity).
    /// </summary>
    public enum AlertMonitorType
    {
        /// <summary>
        /// By position LowComputerCapacity is 2 and CriticalComputerCapacity is 10. The sixteen
        /// rules from 1 to 16 run in the same order as the ClientConfigType alarm rules from 1001
        /// to 1016.
        /// </summary>
        Default,
        LostConnection,
        LowComputerCapacity,
        LowBatteryCapacity,
        HighBatteryTemperature,
        HighChargeCycle,
        BatteryChargingError,
        LowBatteryAttenuation,
        HightBatteryCurrent,
        LowBatteryVoltage,
        CriticalComputerCapacity,
        LowDiskCapacity,
        LowDiskLifespan,
        RemoteUpdate,
        RemoteControl,
        BatteryDamaged,
        BatteryHealth
    }

    /// <summary>
    /// Bits of the gauge status word, highest first.
    /// </summary>
    public enum BatteryGaugeAlarm
    {
        /// <summary>
        /// Each member is a sequential number, from None (0) through BatteryOvercharged (1) to
        /// BatteryFullyCharged (6), rather than the mask value of its bit.
        /// </summary>
        None,
        BatteryOvercharged,
        BatteryTerminateCharge,
        BatteryTerminateDischarge,
        BatteryLowTime,
        BatteryLowCapacity,
        BatteryFullyCharged
    }

    public enum BatteryHealthFlag
    {
        /// <summary>
        /// Default is 0, UnderFCC 1 and OldSetting 2.
        /// </summary>
        Default,
        UnderFCC,
        OldSetting
    }

    public enum BatteryOwner
    {
        Default,
        PrimaryBBat,
        Upower,
        MQTTDevice
    }

    /// <summary>
    /// Stored as the SNType column of the BatteryStatistic table.
    /// </summary>
    public enum BatterySNType
    {
        /// <summary>
        /// Default is 0, and the four serial types take 1 to 4 in declaration order.
        /// </summary>
        Default,
        SN_9789S191,
        SN_9789BAXL,
        SN_9789BXXL,
        SN_17500969
    }

    /// <summary>
    /// Default (0) means not resolved yet; Unknown means resolved with no match.
    /// </summary>
    public enum BatterySpecType
    {
        /// <summary>
        /// Default is 0, the value a field of this type holds until it is assigned. Unknown is 1,
        /// so a resolved value is never 0.
        /// </summary>
        Default,
        Unknown,
        Venus,
        Zeus_v02,
        Zeus_v03,
        MD_101,
        MD_116,
        MD_102N,
        TITI2,
        UPowerLarge,
        UPowerXXL,
        Legacy,
        Lion,
        OmnicoolLion
    }

    public enum BatteryStatus
    {
        /// <summary>
        /// Unknown is 0, so a status that was never assigned reads as Unknown; MODIFY_INSERTED is 3
        /// and MODIFY_REMOVED 4.
        /// </summary>
        Unknown,
        Absent,
        Present,
        MODIFY_INSERTED,
        MODIFY_REMOVED
    }

    /// <summary>
    /// Stored as the Command column of the CommandItem table. Alarm rules are the values strictly
    /// between 1000 and 2000, updates start at 2001.
    /// </summary>
    public enum ClientConfigType
    {
        /// <summary>
        /// The first block counts up from the explicit Default (0) to CMD_UPDATE_ASK_UPDATE (14).
        /// </summary>
        Default = 0,
        Brightness,
        Touch,
        Speaker,
        ReadingLight,
        BACKLIGHT_ENABLE,
        LAN_ENABLE,
        WIFI1_ENABLE,
        WIFI2_ENABLE,
        SendMessage,
        ExecuteShell,
        ConnectNewServer,
        Recovery,
        CMD_UPDATE_ALWAYS,
        CMD_UPDATE_ASK_UPDATE,

        /// <summary>
        /// The alarm rules run from LostConnection (1001) to BATTERY_CYCLE_COUNT_CONDITION (1019).
        /// The first sixteen equal 1000 plus the AlertMonitorType member in the same place, for
        /// example LowBatteryVoltage 1009 against 9.
        /// </summary>
        LostConnection = 1001,
        LowComputerPower,
        LowBatteryCapacity,
        HighBatteryTemperature,
        HighChargeCycle,
        BatteryChargingError,
        LowBatteryAttenuation,
        HightBatteryCurrent,
        LowBatteryVoltage,
        CriticalComputerPower,
        LowDiskCapacity,
        LowDiskLifespan,
        RemoteUpdate,
        RemoteControl,
        BatteryDamaged,
        BatteryHealth,
        BATTERY_SERIES,
        BATTERY_SPECIFIC_ENERGY,
        BATTERY_CYCLE_COUNT_CONDITION,

        /// <summary>
        /// Updates run from DownloadDravonix (2001) to DownloadDriver (2005), so 1020 to 2000 hold
        /// no member.
        /// </summary>
        DownloadDravonix = 2001,
        DownloadBIOS,
        DownloadEC,
        DownloadUPower,
        DownloadDriver
    }

    public enum CommandStatus
    {
        /// <summary>
        /// Queue (1) to Cancel (4) follow Default in declaration order.
        /// </summary>
        Default,
        Queue,
        Process,
        Success,
        Cancel
    }

    /// <summary>
    /// Stored as the Activation column of the ComputerInfo table.
    /// </summary>
    public enum ComputerActivatePrefer
    {
        /// <summary>
        /// Default (0) is what an unassigned Activation value holds; EnableActivation is 1 and
        /// DisableActivation 2. UpdateActivation in IonyxSystem takes this type.
        /// </summary>
        Default,
        EnableActivation,
        DisableActivation
    }

    public enum ComputerActivateResult
    {
        /// <summary>
        /// NoActivation is 0, the value of an unassigned result; Expired is 3.
        /// </summary>
        NoActivation,
        Trial,
        Activated,
        Expired
    }

    /// <summary>
    /// Stored as the Type column of the ComputerRelation table.
    /// </summary>
    public enum ComputerRelationType
    {
        /// <summary>
        /// All is 4, after Group (1), Location (2) and Region (3).
        /// </summary>
        Default,
        Group,
        Location,
        Region,
        All
    }

    /// <summary>
    /// Default (0) means not resolved yet; Unknown means resolved with no match.
    /// </summary>
    public enum ComputerSpecType
    {
        /// <summary>
        /// As with BatterySpecType, Unknown is 1; the last member is 28.
        /// </summary>
        Default,
        Unknown,
        Venus1,
        Venus2,
        Venus3,
        Zeus7,
        Zeus8,
        MD_101,
        MD_116,
        MD_Gibbon,
        BE_182,
        VALDEREN_BRAND,
        UPowerWifi,
        VENUS_8,
        VENUS_8C_MB101,
        VENUS_8C_MB_GIBBON,
        VENUS_9,
        VENUS_11,
        VENUS_11A,
        ZEUS_8B,
        ZEUS_8_S,
        Zeus,
        MD,
        MDX,
        AtlasPro,
        Chantilly,
        Italy,
        Spain,
        ValderenAndroid
    }

    /// <summary>
    /// Stored as the Type column of the Alarm2Event table.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Undefine is 0, Computer 1, Battery 2 and MQTTDevice 3 as stored numbers.
        /// </summary>
        Undefine,
        Computer,
        Battery,
        MQTTDevice
    }

    public enum EventChooseType
    {
        Default,
        Realtime,
        History
    }

    public enum FontColorType
    {
        Black,
        Gray,
        Red
    }

    /// <summary>
    /// The program a library call runs for; Config picks the config file by it.
    /// </summary>
    public enum FunctionScope
    {
        /// <summary>
        /// Location is 6, the last scope; Default (0) is the value of an unassigned scope.
        /// </summary>
        Default,
        ClientAP,
        ManagerAP,
        ServerAP,
        CollectService,
        ClientECService,
        Location
    }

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
        /// <summary>
        /// LastEnd is 10, one past ExportStatistic (9); a feature inserted before LastEnd moves it
        /// up by one.
        /// </summary>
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
        /// <summary>
        /// CheckPermission in IonyxSystem takes one of these kinds: Account is 1, RemoteControl 2
        /// and AlertSetting 3.
        /// </summary>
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
        /// <summary>
        /// WCF is 1 and MQTT 2.
        /// </summary>
        Default,
        WCF,
        MQTT
    }

    public enum QueryTimeLevel
    {
        /// <summary>
        /// The by-time monitor queries take one of these levels, from Minute (1) to FiveDay (5).
        /// </summary>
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

    public enum SMART_ATTRIBUTES_ID
    {
        /// <summary>
        /// Values are the attribute ids themselves, not positions, and are listed out of numeric
        /// order. Casting an id not listed here gives an unnamed value, for which Enum.IsDefined
        /// returns false.
        /// </summary>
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
        /// <summary>
        /// QueryDatabaseStatus returns one of these; Ready is 5.
        /// </summary>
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

    public enum SystemCmdStatus
    {
        /// <summary>
        /// Every contract operation that takes an AccountSession returns this, except CheckSession.
        /// Success is 1, not 0, so a status that was never assigned reads as Default rather than
        /// Success.
        /// </summary>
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

    public enum valderenPlatform
    {
        /// <summary>
        /// Empty is 0 and Default is 10, so 1 to 9 hold no member; the rest count up from
        /// InvalidProduct (11) to FutureProduct (41).
        /// </summary>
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
        FutureProduct,
        // Codenames the BIOS registration compares against; their board ids are not known.
        Simba,
        /// <summary>
        /// These count on from FutureProduct, so Simba is 42 and Hi8 is 45.
        /// </summary>
        wahoo,
        AOSTAYA,
        Hi8
    }
}
