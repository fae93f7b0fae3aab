/*
 * Turns alert, monitor, action, power, license and activation enum values into display strings by
 * looking up keys through LangManager.Instance.LS, and formats durations, dates, file sizes and
 * battery health for display. The class has no fields. The localized methods call LS on every
 * call, so their results follow whatever language LangManager holds at that moment. Enum lookups
 * fall back to either an empty string or the not-available text, depending on the method.
 * TranslateRemark builds on ConvertDayTimeSpan to describe how long a device has been
 * disconnected.
 */
using System;
using System.Globalization;
using LanguagePack;
using valderen.Dravonix.License;

namespace valderen.Dravonix
{
    public static class TranslateUtil
    {
        /// <summary>
        /// Builds a duration from the Days, Hours and Minutes components of the span, choosing
        /// which parts appear by the span's size. Spans under one minute give an empty string.
        /// Example: 1 day 2 hours 5 minutes has TotalDays above 1, so it shows all three parts as
        /// "1 &lt;day&gt; 2 &lt;hour&gt; 5 &lt;minute&gt;". A span of 3 hours 0 minutes takes the
        /// hours-only branch.
        /// </summary>
        public static string ConvertTimeSpan(TimeSpan span)
        {
            string value = string.Empty;

            // Returning early means a sub-minute span never reaches string.Format and produces no
            // text at all.
            if (span.TotalMinutes < 1.0)
            {
                return value;
            }
            string format = string.Empty;
            // The "%" prefix makes d, h and m single custom TimeSpan specifiers, since a bare "d"
            // would not be a valid TimeSpan format. Each template is "{0:%x} " followed by the
            // localized unit word, and all three read the same span argument {0}.
            string dateTemplate = "{0:%d} " + LangManager.Instance.LS("IDS_DURATION_DAY");
            string hourTemplate = "{0:%h} " + LangManager.Instance.LS("IDS_REMAIN_HOUR");
            string minuteTemplate = "{0:%m} " + LangManager.Instance.LS("IDS_REMAIN_MINUTE");
            // Branch order matters. The day check comes first, so any span over a day shows all
            // three parts even when they are zero; for example, exactly 2 days gives "2 <day> 0
            // <hour> 0 <minute>". The Minutes == 0 check comes before the TotalHours check, so a
            // whole number of hours drops the minute part.
            if (span.TotalDays > 1.0)
            {
                format = dateTemplate + " " + hourTemplate + " " + minuteTemplate;
            }
            else if (span.Minutes == 0)
            {
                format = hourTemplate;
            }
            else if (span.TotalHours > 1.0)
            {
                format = hourTemplate + " " + minuteTemplate;
            }
            else
            {
                // Reached only for spans under an hour whose minute component is nonzero, e.g. 45
                // minutes gives "45 <minute>".
                format = minuteTemplate;
            }
            if (!string.IsNullOrEmpty(format))
            {
                value = string.Format(format, span);
            }
            return value;
        }

        /// <summary>
        /// Formats only the Days and Hours components and drops minutes and seconds without
        /// rounding; for example, 2 days 5 hours 50 minutes gives "2 &lt;day&gt; 5 &lt;hour&gt;".
        /// Unlike ConvertTimeSpan there is no lower limit, so a span under an hour still gives "0
        /// &lt;day&gt; 0 &lt;hour&gt;".
        /// </summary>
        public static string ConvertDayTimeSpan(TimeSpan span)
        {
            string value = string.Empty;
            string dateTemplate = "{0:%d} " + LangManager.Instance.LS("IDS_DURATION_DAY");
            string hourTemplate = "{0:%h} " + LangManager.Instance.LS("IDS_REMAIN_HOUR");
            return string.Format(dateTemplate + " " + hourTemplate, span);
        }

        /// <summary>
        /// Maps an alert type to its localized title, and any type without an assigning case
        /// returns an empty title. The disk, issue-report, remote and battery-event types reuse
        /// table, dialog or button labels rather than alarm-type keys.
        /// </summary>
        public static string GetAlarmTitle(AlertMessageType type)
        {
            string title = string.Empty; 

            switch (type)
            {
                case AlertMessageType.LostConnection:
                    title = LangManager.Instance.LS("IDS_ALARM_TYPE_LOSTCONNECT");
                    break;
                case AlertMessageType.ChargingError:
                    title = LangManager.Instance.LS("IDS_ALARM_TYPE_CHARGING");
                    break;
                case AlertMessageType.HighTemperature:
                    title = LangManager.Instance.LS("IDS_ALARM_TYPE_TEMPERATURE");
                    break;
                case AlertMessageType.HighChargeCycle:
                    title = LangManager.Instance.LS("IDS_ALARM_TYPE_CYCLE");
                    break;
                case AlertMessageType.CurrentError:
                    title = LangManager.Instance.LS("IDS_ALARM_TYPE_CURRENT");
                    break;
                case AlertMessageType.VoltageError:
                    title = LangManager.Instance.LS("IDS_ALARM_TYPE_VOLTAGE");
                    break;
                case AlertMessageType.BatteryAttenuation:
                    title = LangManager.Instance.LS("IDS_ALARM_TYPE_ATTENUATION");
                    break;
                case AlertMessageType.LowCapacity:
                    title = LangManager.Instance.LS("IDS_ALARM_TYPE_LOW_POWER");
                    break;
                case AlertMessageType.CriticalPower:
                    title = LangManager.Instance.LS("IDS_ALARM_TYPE_CRITICAL_POWER");
                    break;
                case AlertMessageType.NewUpdate:
                    title = LangManager.Instance.LS("IDS_ALARM_TYPE_NEW_UPDATE");
                    break;
                case AlertMessageType.DataError:
                    title = LangManager.Instance.LS("IDS_ALARM_TYPE_DATA_ERROR");
                    break;
                case AlertMessageType.Error:
                    title = LangManager.Instance.LS("IDS_ALARM_TYPE_UNEXPECTED");
                    break;
                case AlertMessageType.Default:
                    title = LangManager.Instance.LS("IDS_MSG_NOT_ANY_EVENT");
                    break;
                case AlertMessageType.MultiAlert:
                    title = LangManager.Instance.LS("IDS_ALARM_TYPE_MULTIPLE");
                    break;
                case AlertMessageType.LowDiskCapacity:
                    title = LangManager.Instance.LS("IDS_TABLE_DISK_CAPACITY");
                    break;
                case AlertMessageType.LowDiskLifespan:
                    title = LangManager.Instance.LS("IDS_TABLE_DISK_LIFESPAN");
                    break;
                case AlertMessageType.IssueReport:
                    title = LangManager.Instance.LS("IDS_DLG_ISSUE_REPORT");
                    break;
                case AlertMessageType.RemoteUpdateFailed:
                    title = LangManager.Instance.LS("IDS_DLG_REMOTE_UPDATE");
                    break;
                case AlertMessageType.RemoteControlFailed:
                    title = LangManager.Instance.LS("IDS_DLG_REMOTE_CONTROL");
                    break;
                case AlertMessageType.BatteryEvent:
                    title = LangManager.Instance.LS("IDS_BUTTON_MONITOR_BATTERY");
                    break;
                case AlertMessageType.BatteryDamaged:
                // BatteryDamaged falls through, so both battery types share one title.
                case AlertMessageType.BatteryHealth:
                    title = LangManager.Instance.LS("IDS_ALARM_TYPE_BATTERYDAMAGED");
                    break;
                // NewMessage is listed but assigns nothing, so it returns the empty string just
                // like an unlisted type.
                case AlertMessageType.NewMessage:
                    break;
            }
            return title;
        }

        /// <summary>
        /// Maps a group type to its label, and a group with no case returns an empty string. The
        /// remote update, remote control, lost connection and issue report groups use the same keys
        /// as the matching GetAlarmTitle cases, so group and alert titles read alike.
        /// </summary>
        public static string GetAlarmGroupText(AlarmGroupType type)
        {
            string txt = string.Empty;
            switch(type)
            {
                case AlarmGroupType.Battery:
                    txt = LangManager.Instance.LS("IDS_BUTTON_MONITOR_BATTERY");
                    break;
                case AlarmGroupType.Disk:
                    txt = LangManager.Instance.LS("IDS_TABLE_DISK");
                    break;
                case AlarmGroupType.RemoteUpdateFailed:
                    txt = LangManager.Instance.LS("IDS_DLG_REMOTE_UPDATE");
                    break;
                case AlarmGroupType.RemoteControlFailed:
                    txt = LangManager.Instance.LS("IDS_DLG_REMOTE_CONTROL");
                    break;
                case AlarmGroupType.MissedConnection:
                    txt = LangManager.Instance.LS("IDS_ALARM_TYPE_LOSTCONNECT");
                    break;
                case AlarmGroupType.IssueReport:
                    txt = LangManager.Instance.LS("IDS_DLG_ISSUE_REPORT");
                    break;

            }
            return txt;
        }

        /// <summary>
        /// Monitor types mostly share keys with the matching alert-message types.
        /// LowComputerCapacity and LowBatteryCapacity map to different keys, while BatteryDamaged
        /// and BatteryHealth share one. Unlisted values give an empty string.
        /// </summary>
        public static string GetAlarmMonitorText(AlertMonitorType type)
        {
            string txt = string.Empty;
            switch (type)
            {
                case AlertMonitorType.LostConnection:
                    txt = LangManager.Instance.LS("IDS_ALARM_TYPE_LOSTCONNECT");
                    break;
                case AlertMonitorType.BatteryChargingError:
                    txt = LangManager.Instance.LS("IDS_ALARM_TYPE_CHARGING");
                    break;
                case AlertMonitorType.HighBatteryTemperature:
                    txt = LangManager.Instance.LS("IDS_ALARM_TYPE_TEMPERATURE");
                    break;
                case AlertMonitorType.HighChargeCycle:
                    txt = LangManager.Instance.LS("IDS_ALARM_TYPE_CYCLE");
                    break;
                case AlertMonitorType.HightBatteryCurrent:
                    txt = LangManager.Instance.LS("IDS_ALARM_TYPE_CURRENT");
                    break;
                case AlertMonitorType.LowBatteryVoltage:
                    txt = LangManager.Instance.LS("IDS_ALARM_TYPE_VOLTAGE");
                    break;
                case AlertMonitorType.LowBatteryAttenuation:
                    txt = LangManager.Instance.LS("IDS_ALARM_TYPE_ATTENUATION");
                    break;
                case AlertMonitorType.LowComputerCapacity:
                    txt = LangManager.Instance.LS("IDS_ALARM_TYPE_LOW_POWER");
                    break;
                case AlertMonitorType.LowBatteryCapacity:
                    txt = LangManager.Instance.LS("IDS_ALARM_TYPE_LOW_BAT_POWER");
                    break;
                case AlertMonitorType.BatteryDamaged:
                case AlertMonitorType.BatteryHealth:
                    txt = LangManager.Instance.LS("IDS_ALARM_TYPE_BATTERYDAMAGED");
                    break;
            }
            return txt;
        }

        /// <summary>
        /// An action with no case, or one without text of its own, returns an empty string.
        /// </summary>
        public static string TranslateActionText(AlertActionType action)
        {
            string txt = string.Empty;
            switch(action)
            {
                case AlertActionType.Brightness:
                    txt = LangManager.Instance.LS("IDS_ACTION_BRIGHTNESS");
                    break;
                case AlertActionType.SendToServer:
                    txt = LangManager.Instance.LS("IDS_ACTION_REPORT_SERVER");
                    break;
                case AlertActionType.SendEmail:
                    txt = LangManager.Instance.LS("IDS_ACTION_SEND_EMAIL");
                    break;
                case AlertActionType.PlaySound:
                    txt = LangManager.Instance.LS("IDS_ACTION_PLAY_SOUND");
                    break;
                case AlertActionType.Hibernate:
                    txt = LangManager.Instance.LS("IDS_ACTION_HIBERNATE");
                    break;
            }
            return txt;
        }

        /// <summary>
        /// Maps one of the fixed step values 0, 10, 20 … 70 to a label built from a literal count
        /// and a localized unit word. For example, 30 gives "3 " followed by the day word, and 50
        /// gives "2 " followed by the week word. Any value between or beyond the steps, such as 15
        /// or 80, returns an empty string.
        /// </summary>
        public static string TranslateLostText(int value)
        {
            string txt = string.Empty;
            switch(value)
            {
                case 0:
                    txt = "1 " + LangManager.Instance.LS("IDS_REMAIN_HOUR");
                    break;
                case 10:
                    txt = "8 " + LangManager.Instance.LS("IDS_REMAIN_HOUR");
                    break;
                case 20:
                    txt = "24 " + LangManager.Instance.LS("IDS_REMAIN_HOUR");
                    break;
                case 30:
                    txt = "3 " + LangManager.Instance.LS("IDS_DURATION_DAY");
                    break;
                case 40:
                    txt = "1 " + LangManager.Instance.LS("IDS_DLG_WEEK");
                    break;
                case 50:
                    txt = "2 " + LangManager.Instance.LS("IDS_DLG_WEEK");
                    break;
                case 60:
                    txt = "3 " + LangManager.Instance.LS("IDS_DLG_WEEK");
                    break;
                case 70:
                    txt = "1 " + LangManager.Instance.LS("IDS_DLG_MONTH");
                    break;
            }
            return txt;
        }

        /// <summary>
        /// Unlike most lookups here, an unrecognized adaptor status falls to the default case and
        /// shows the not-available text instead of an empty string.
        /// </summary>
        public static string GetPowerStatus(AdaptorStatus status)
        {
            string txt = string.Empty;
            switch (status)
            {
                case AdaptorStatus.DisConnect:
                    txt = LangManager.Instance.LS("IDS_BATTERY_DISCONNECT");
                    break;
                case AdaptorStatus.Discharging:
                    txt = LangManager.Instance.LS("IDS_BATTERY_DISCHARGING");
                    break;
                case AdaptorStatus.UnDisCharge:
                    txt = LangManager.Instance.LS("IDS_BATTERY_UNDISCHARGING");
                    break;
                case AdaptorStatus.Charging:
                    txt = LangManager.Instance.LS("IDS_BATTERY_CHARGING");
                    break;
                case AdaptorStatus.UnCharge:
                    txt = LangManager.Instance.LS("IDS_BATTERY_UNCHARGING");
                    break;
                case AdaptorStatus.FullCharge:
                    txt = LangManager.Instance.LS("IDS_BATTERY_FULLCHARGING");
                    break;
                default:
                    txt = LangManager.Instance.LS("IDS_DATA_NA");
                    break;
            }
            return txt;
        }

        /// <summary>
        /// Returns a numeric rank for an alert type. ChargingError, BatteryDamaged and
        /// BatteryHealth share rank 1, and LowCapacity with CriticalPower share rank 8. MultiAlert,
        /// both disk types and every type without a case keep the initial 0, so they all tie.
        /// </summary>
        public static int GetAlarmStatusOrder(AlertMessageType type)
        {
            int order = 0;
            switch(type)
            {
                case AlertMessageType.ChargingError:
                case AlertMessageType.BatteryDamaged:
                case AlertMessageType.BatteryHealth:
                    order = 1;
                    break;
                case AlertMessageType.BatteryAttenuation:
                    order = 2;
                    break;
                case AlertMessageType.HighTemperature:
                    order = 3;
                    break;
                case AlertMessageType.HighChargeCycle:
                    order = 4;
                    break;
                case AlertMessageType.CurrentError:
                    order = 5;
                    break;
                case AlertMessageType.VoltageError:
                    order = 6;
                    break;
                case AlertMessageType.LostConnection:
                    order = 7;
                    break;
                case AlertMessageType.LowCapacity:
                case AlertMessageType.CriticalPower:
                    order = 8;
                    break;
                case AlertMessageType.NewUpdate:
                    order = 9;
                    break;
                case AlertMessageType.NewMessage:
                    order = 10;
                    break;
                case AlertMessageType.DataError:
                    order = 11;
                    break;
                case AlertMessageType.Error:
                    order = 12;
                    break;
                case AlertMessageType.MultiAlert:
                    order = 0;
                    break;
                case AlertMessageType.LowDiskCapacity:
                    break;
                case AlertMessageType.LowDiskLifespan:
                    break;
            }

            return order;
        }

        /// <summary>
        /// Computes health as full-charge capacity over design capacity, as a percentage with one
        /// decimal, optionally followed by "%". Example: 4500 over 5000 gives "90.0%". A design
        /// capacity of zero or less skips the division and yields "0.0". Only the upper end is
        /// capped, so 5200 over 5000 shows "100.0%".
        /// </summary>
        public static string GetHealthText(BatteryInfo info, bool appendUnit = true)
        {
            float health = 0f;
            if (info.DesignCapacityInmAh > 0)
            {
                // Casting both operands to float before dividing keeps the fraction; with integer
                // operands, 4500 / 5000 would be 0.
                health = (float)info.FullChargeCapacityInmAh / (float)info.DesignCapacityInmAh * 100;
            }
            if (health > 100)
            {
                health = 100;
            }
            string unit = "%";
            if (!appendUnit)
            {
                unit = string.Empty;
            }
            // The "#0.0" pattern always shows one decimal and at least one integer digit, using
            // the current culture's decimal separator.
            return health.ToString("#0.0") + unit;
        }

        /// <summary>
        /// Scales a byte count to KB, MB or GB using powers of 1024. Below 1 MiB the value is shown
        /// in KB with no decimals, whatever digital is. Otherwise it is rounded to digital places,
        /// half away from zero, and formatted with that many places. Example: 1,536,000 bytes with
        /// digital 2 is 1.46484375 MB, rounded to 1.46 and shown as "1.46 MB" where the culture
        /// uses a dot. Everything from 1 GiB up stays in GB.
        /// </summary>
        public static string TranslateFileSize(long size, int digital)
        {
            string value = string.Empty;
            int unit = 1024;
            int M = 1024 * unit;
            // G is 1,073,741,824, which still fits in an int; comparing it with the long size
            // widens it, so large sizes compare correctly.
            int G = 1024 * M;

            double target = 0;
            string suffix = string.Empty;
            // The "n" specifier adds group separators and uses digital as the number of decimals;
            // the KB branch swaps in n0 instead.
            string template = "{0:n" + digital.ToString() + "} {1}";
            if (size < M)
            {
                // Example: 2048 bytes gives 2.0 and shows as "2 KB". The KB value skips
                // Math.Round, so only the n0 format rounds it.
                target = size / (double)unit;
                suffix = "KB";
                template = "{0:n0} {1}";
            }
            else if(size < G)
            {
                target = Math.Round(size / (double)M, digital, MidpointRounding.AwayFromZero);
                suffix = "MB";
            }
            else
            {
                target = Math.Round(size / (double)G, digital, MidpointRounding.AwayFromZero);
                suffix = "GB";
            }
            return string.Format(CultureInfo.CurrentCulture, template, target, suffix);
        }

        /// <summary>
        /// Counts how many times value can be divided by 1024, using integer division, before it
        /// drops below 1024, adding to lv at each step. Example: 3,000,000 becomes 2929 at level 1
        /// and then 2 at level 2, so the method returns 2. A value below 1024, including zero or a
        /// negative value, returns lv unchanged.
        /// </summary>
        public static int Measure1024Uint(int value, int lv)
        {
            if (value < 1024)
            {
                return lv;
            }
            else
            {
                return Measure1024Uint(value/1024, lv + 1);
            }
        }

        /// <summary>
        /// Formats size scaled down by the 1024-power level from Measure1024Uint, adds a prefix
        /// from the table and appends the caller's unit. Example: 3,000,000 with unit "B" is level
        /// 2, and 3,000,000 / 1,048,576 ≈ 2.861 shows as "2.86 MB" in a culture whose default is
        /// two decimals.
        /// </summary>
        public static string TranslateMeasureUnit(int size, string unit)
        {
            // Sizes of zero or less skip the count and use level 0. An int tops out near 2.1
            // billion, so the largest reachable level is 3 and s[v] stays inside the four-entry
            // prefix table.
            int v = size > 0 ? Measure1024Uint(size, 0) : 0;
            string[] s = { string.Empty, "K", "M", "G" };
            // "{0:n}" has no precision, so it uses the current culture's default number of
            // decimals and its group separator.
            return string.Format(CultureInfo.CurrentCulture, "{0:n} " + s[v] + unit,
                (double)size / Math.Pow(1024, (double)v));
        }

        /// <summary>
        /// A DateTime with zero ticks, the default value, shows the not-available text instead of a
        /// date. Any other value is converted to local time and joined from the current culture's
        /// short date and short time patterns. ToLocalTime treats a value of Unspecified kind as
        /// UTC.
        /// </summary>
        public static string ConvertDisplayDate(DateTime time)
        {
            string value = string.Empty;
            if (time.Ticks == 0)
            {
                return LangManager.Instance.LS("IDS_DATA_NA");
            }
            else
            {
                DateTime local = time.ToLocalTime();
                value = local.ToShortDateString() + " " + local.ToShortTimeString();
            }
            return value;
        }

        /// <summary>
        /// Statuses other than the four listed show the not-available text.
        /// </summary>
        public static string TranslateActivation(ComputerActivateResult status)
        {
            string msg = string.Empty;
            switch(status)
            {
                case ComputerActivateResult.Trial:
                    msg = LangManager.Instance.LS("IDS_LIC_STATUS_TRIAL");
                    break;
                case ComputerActivateResult.Expired:
                    msg = LangManager.Instance.LS("IDS_LIC_STATUS_EXPIRED");
                    break;
                case ComputerActivateResult.Activated:
                    msg = LangManager.Instance.LS("IDS_LIC_STATUS_ACTIVATED");
                    break;
                case ComputerActivateResult.NoActivation:
                    msg = LangManager.Instance.LS("IDS_LIC_STATUS_NOACTIVATED");
                    break;
                default:
                    msg = LangManager.Instance.LS("IDS_DATA_NA");
                    break;
            }
            return msg;
        }

        /// <summary>
        /// Any result other than the four listed, including Default, falls back to the
        /// verification-error message.
        /// </summary>
        public static string TranslateLicenseResult(ApplyLicenseResult input)
        {
            string title = string.Empty;
            switch(input)
            {
                case ApplyLicenseResult.Success:
                    title = LangManager.Instance.LS("IDS_MSG_LICENSE_ACTIVATED");
                    break;
                case ApplyLicenseResult.Expired:
                    title = LangManager.Instance.LS("IDS_MSG_LICENSE_EXPIRED");
                    break;
                case ApplyLicenseResult.Duplicated:
                    title = LangManager.Instance.LS("IDS_MSG_LICENSE_DUPLICATED");
                    break;
                case ApplyLicenseResult.ProductNotSupport:
                    title = LangManager.Instance.LS("IDS_MSG_LICENSE_NOTSUPPORT");
                    break;
                default:
                    title = LangManager.Instance.LS("IDS_MSG_LICENSE_VERIFY_ERROR");
                    break;
            }
            return title;
        }

        /// <summary>
        /// Builds a one-line detail for an event item from its Remark, choosing the label, number
        /// format and unit by device type and alert type. Only Computer and Battery items can
        /// produce text, and alert types without a case return an empty string.
        /// </summary>
        public static string TranslateRemark(Alarm2EventItem item)
        {
            string txt = string.Empty;
            // An empty remark ends the call early, except for LostConnection, whose text comes
            // from LogTime rather than from the remark.
            if(string.IsNullOrEmpty(item.Remark) && item.AlertType != AlertMessageType.LostConnection)
            {
                return txt;
            }

            string sperator = ": ";
            if(item.Type == DeviceType.Computer)
            {
                switch(item.AlertType)
                {
                    case AlertMessageType.LostConnection:
                        // Elapsed time is measured against DateTime.UtcNow, and DateTime
                        // subtraction ignores Kind, so the duration is only right when LogTime
                        // holds UTC. ConvertDayTimeSpan turns it into days and hours. The
                        // localized remark string then serves as the format, with that text in
                        // {0}.
                        System.TimeSpan disconn = DateTime.UtcNow - item.LogTime;
                        txt = string.Format(LangManager.Instance.LS("IDS_ALARM_DISCONNECT_REMARK"), TranslateUtil.ConvertDayTimeSpan(disconn));
                        break;
                    case AlertMessageType.LowDiskCapacity:
                        // Disk capacity keeps one decimal with a GB suffix. The lifespan below
                        // uses float's default ToString, so its number of decimals varies with the
                        // value.
                        txt = LangManager.Instance.LS("IDS_TABLE_DISK_CAPACITY") + sperator + item.ParseFloatRemarkValue().ToString("#0.0") + "GB";
                        break;
                    case AlertMessageType.LowDiskLifespan:
                        txt = LangManager.Instance.LS("IDS_TABLE_DISK_LIFESPAN") + sperator + item.ParseFloatRemarkValue().ToString() + "%";
                        break;
                    case AlertMessageType.RemoteUpdateFailed:
                    case AlertMessageType.RemoteControlFailed:
                        // Remote update and remote control failures show the remark verbatim, with
                        // no label.
                        txt = item.Remark;
                        break;
                    default:
                        break;
                }
            }
            else if(item.Type == DeviceType.Battery)
            {
                switch (item.AlertType)
                {
                    // Battery LostConnection builds the same elapsed-time text as the Computer
                    // case.
                    case AlertMessageType.LostConnection:
                        System.TimeSpan disconn = DateTime.UtcNow - item.LogTime;
                        txt = string.Format(LangManager.Instance.LS("IDS_ALARM_DISCONNECT_REMARK"), TranslateUtil.ConvertDayTimeSpan(disconn));
                        break;
                    case AlertMessageType.ChargingError:
                        // ChargingError and CurrentError share the current label and the
                        // whole-number mA format.
                        txt = LangManager.Instance.LS("IDS_TABLE_CURRENT") + sperator + item.ParseFloatRemarkValue().ToString("#0") + "mA";
                        break;
                    case AlertMessageType.BatteryAttenuation:
                        txt = LangManager.Instance.LS("IDS_TABLE_HEALTH") + sperator + item.ParseFloatRemarkValue().ToString() + "%";
                        break;
                    case AlertMessageType.HighTemperature:
                        // Temperature keeps two decimals, while voltage below keeps three.
                        txt = LangManager.Instance.LS("IDS_TABLE_TEMPERATURE") + sperator + item.ParseFloatRemarkValue().ToString("#0.00") + "℃";
                        break;
                    case AlertMessageType.HighChargeCycle:
                        txt = LangManager.Instance.LS("IDS_TABLE_CYCLE") + sperator + item.ParseIntRemarkValue();
                        break;
                    case AlertMessageType.CurrentError:
                        txt = LangManager.Instance.LS("IDS_TABLE_CURRENT") + sperator + item.ParseFloatRemarkValue().ToString("#0") + "mA";
                        break;
                    case AlertMessageType.VoltageError:
                    // BatteryDamaged falls through to the voltage text. BatteryHealth instead
                    // shows the full-charge capacity as an integer.
                    case AlertMessageType.BatteryDamaged:
                        txt = LangManager.Instance.LS("IDS_TABLE_VOLTAGE") + sperator + item.ParseFloatRemarkValue().ToString("#0.000") + "V";
                        break;
                    case AlertMessageType.BatteryHealth:
                        txt = LangManager.Instance.LS("IDS_TABLE_FULL_CHARGE_CAPACITY") + sperator + item.ParseIntRemarkValue();
                        break;
                }
            }
            return txt;
        }
    }
}
