/*
 * Builds alarm rule sets and translates alert kinds among three enumerations: AlertMonitorType for
 * rules, AlertMessageType for events and ClientConfigType for client commands. The monitor
 * factories create an Alarm2Monitor and add rules through its LoadRule, which calls CreateRule to
 * build a type-specific Alarm2Compare for each rule. The two ConvertCommandItem overloads move
 * rule settings between CommandItem lists and Alarm2Compare lists. Each overload uses a type
 * mapping and drops any entry whose type maps to Default. The manager first calls
 * IsChangeAlarmCommand to pick the alarm items out of a CommandTask, then converts them into rules
 * for the monitor pool.
 */
using LanguagePack;
using System;
using System.Collections.Generic;

namespace valderen.Dravonix.Remote
{
    public static class Alarm2Creator
    {
        /// <summary>
        /// Assembles ten rules, each of a different type, so LoadRule keeps every one of them.
        /// MonitorID is never set here and stays 0, so every rule is stamped with MonitorID 0 until
        /// SetNewInsert assigns a real ID.
        /// </summary>
        public static Alarm2Monitor CreateDefaultMonitor()
        {
            Alarm2Monitor defmonitor = new Alarm2Monitor();

            // The localized text is read once, at call time, and is shared by the four battery
            // rules below. The monitor therefore carries the message in whatever language was
            // active when it was created.
            string message = LangManager.Instance.LS("IDS_MSG_CHANGE_BATTERY");
            defmonitor.RelationID = -1;
            defmonitor.ModifyTime = DateTime.UtcNow;

            // LoadRule does not store this initializer object. It passes it through CreateRule, so
            // the monitor holds a new type-specific rule with these fields copied in.
            defmonitor.LoadRule(new Alarm2Compare
            {
                Type = AlertMonitorType.BatteryChargingError,
                Value = 500,
                Action = AlertActionType.SendToServer,
                Message = message
            });

            defmonitor.LoadRule(new Alarm2Compare
            {
                Type = AlertMonitorType.HighBatteryTemperature,
                Value = 50,
                Action = AlertActionType.SendToServer,
                Message = message
            });

            defmonitor.LoadRule(new Alarm2Compare
            {
                Type = AlertMonitorType.HightBatteryCurrent,
                Value = 3000,
                Action = AlertActionType.SendToServer,
                Message = message
            });
            
            defmonitor.LoadRule(new Alarm2Compare
            {
                Type = AlertMonitorType.LowBatteryVoltage,
                Value = 8,
                Action = AlertActionType.SendToServer,
                Message = message
            });

            // Unlike the battery rules, this rule gets its own network message instead of the
            // shared battery text.
            defmonitor.LoadRule(new Alarm2Compare
            {
                Type = AlertMonitorType.LostConnection,
                Value = 40,
                Action = AlertActionType.SendToServer,
                Message = LangManager.Instance.LS("IDS_MSG_NETWORK_DOWN")
            });

            // No Message is assigned to this rule or to the next one. Both therefore keep whatever
            // Alarm2Compare gives Message by default, and UpdateEventProperty later copies that
            // value into events.
            defmonitor.LoadRule(new Alarm2Compare
            {
                Type = AlertMonitorType.LowComputerCapacity,
                Value = 20,
                Action = AlertActionType.RemindCharge
            });

            defmonitor.LoadRule(new Alarm2Compare
            {
                Type = AlertMonitorType.CriticalComputerCapacity,
                Value = 5,
                Action = AlertActionType.TrackLocalEvent
            });

            defmonitor.LoadRule(new Alarm2Compare
            {
                Type = AlertMonitorType.LowDiskLifespan,
                Value = 5,
                Action = AlertActionType.SendToServer,
                Message = LangManager.Instance.LS("IDS_MSG_CHECK_DISK_USAGE")
            });

            // This rule and the next set no Value. CreateRule has no case for RemoteUpdate or
            // RemoteControl, so both are stored as input.Clone() rather than as a subclass.
            defmonitor.LoadRule(new Alarm2Compare
            {
                Type = AlertMonitorType.RemoteUpdate,
                Action = AlertActionType.SendToServer,
                Message = LangManager.Instance.LS("IDS_MSG_CHECK_REMOTE_COMPUTER")
            });

            defmonitor.LoadRule(new Alarm2Compare
            {
                Type = AlertMonitorType.RemoteControl,
                Action = AlertActionType.SendToServer,
                Message = LangManager.Instance.LS("IDS_MSG_CHECK_REMOTE_COMPUTER")
            });

            return defmonitor;
        }

        /// <summary>
        /// Holds a single BatteryDamaged rule. Unlike the default monitor, RelationID is never
        /// assigned, so it keeps the int default of 0.
        /// </summary>
        public static Alarm2Monitor CreateSpecialMonitor()
        {
            Alarm2Monitor monitor = new Alarm2Monitor();
            string message = LangManager.Instance.LS("IDS_MSG_CHANGE_BATTERY");
            monitor.ModifyTime = DateTime.UtcNow;

            monitor.LoadRule(new Alarm2Compare
            {
                Type = AlertMonitorType.BatteryDamaged,
                Value = 30,
                Action = AlertActionType.SendToServer,
                Message = message
            });
            return monitor;
        }

        /// <summary>
        /// Same shape as CreateSpecialMonitor, but with one BatteryHealth rule. RelationID is again
        /// left at 0.
        /// </summary>
        public static Alarm2Monitor CreateHealthMonitor()
        {
            Alarm2Monitor monitor = new Alarm2Monitor();
            string message = LangManager.Instance.LS("IDS_MSG_CHANGE_BATTERY");
            monitor.ModifyTime = DateTime.UtcNow;

            monitor.LoadRule(new Alarm2Compare
            {
                Type = AlertMonitorType.BatteryHealth,
                Value = 49,
                Action = AlertActionType.SendToServer,
                Message = message
            });

            return monitor;
        }

        /// <summary>
        /// The switch picks a subclass for the rule type, and Copy then fills that subclass from
        /// input. LowComputerCapacity and CriticalComputerCapacity both become
        /// CompareComputerCapacity, so they share one class and differ only in the copied fields
        /// such as Type, Value and Action.
        /// </summary>
        public static Alarm2Compare CreateRule(Alarm2Compare input)
        {
            Alarm2Compare rule = null;
            switch (input.Type)
            {
                case AlertMonitorType.LostConnection:
                    rule = new CompareLostConnection();
                    break;
                case AlertMonitorType.LowComputerCapacity:
                    rule = new CompareComputerCapacity();
                    break;
                case AlertMonitorType.HighBatteryTemperature:
                    rule = new CompareBatteryTemperature();
                    break;
                case AlertMonitorType.HighChargeCycle:
                    rule = new CompareBatteryChargeCycle();
                    break;
                case AlertMonitorType.BatteryChargingError:
                    rule = new CompareBatteryChargingError();
                    break;
                case AlertMonitorType.LowBatteryAttenuation:
                    rule = new CompareBatteryAttenuation();
                    break;
                case AlertMonitorType.HightBatteryCurrent:
                    rule = new CompareBatteryCurrent();
                    break;
                case AlertMonitorType.LowBatteryVoltage:
                    rule = new CompareBatteryVoltage();
                    break;
                case AlertMonitorType.CriticalComputerCapacity:
                    rule = new CompareComputerCapacity();
                    break;
                case AlertMonitorType.LowDiskCapacity:
                    rule = new CompareDiskCapacity();
                    break;
                case AlertMonitorType.LowDiskLifespan:
                    rule = new CompareDiskLifespan();
                    break;
                case AlertMonitorType.BatteryDamaged:
                    rule = new CompareBatteryDamage();
                    break;
                case AlertMonitorType.BatteryHealth:
                    rule = new CompareBatteryProtection();
                    break;
                default:
                    break;
            }

            // rule is still null only when no case matched: RemoteUpdate, RemoteControl, Default
            // or any other unlisted type. Those fall back to input.Clone().
            if (rule == null)
            {
                rule = input.Clone();
            }
            else
            {
                rule.Copy(input);
            }

            return rule;
        }

        /// <summary>
        /// Maps fifteen monitor types one-to-one onto event types, and any other value gives
        /// AlertMessageType.Default. ConvertMonitorType(AlertMessageType) holds the same fifteen
        /// pairs in reverse. For example, HighBatteryTemperature becomes HighTemperature and
        /// converts back to HighBatteryTemperature.
        /// </summary>
        public static AlertMessageType ConvertEventType(AlertMonitorType type)
        {
            AlertMessageType eventType = AlertMessageType.Default;
            switch (type)
            {
                case AlertMonitorType.LostConnection:
                    eventType = AlertMessageType.LostConnection;
                    break;
                case AlertMonitorType.LowComputerCapacity:
                    eventType = AlertMessageType.LowCapacity;
                    break;
                case AlertMonitorType.HighBatteryTemperature:
                    eventType = AlertMessageType.HighTemperature;
                    break;
                case AlertMonitorType.HighChargeCycle:
                    eventType = AlertMessageType.HighChargeCycle;
                    break;
                case AlertMonitorType.BatteryChargingError:
                    eventType = AlertMessageType.ChargingError;
                    break;
                case AlertMonitorType.LowBatteryAttenuation:
                    eventType = AlertMessageType.BatteryAttenuation;
                    break;
                case AlertMonitorType.HightBatteryCurrent:
                    eventType = AlertMessageType.CurrentError;
                    break;
                case AlertMonitorType.LowBatteryVoltage:
                    eventType = AlertMessageType.VoltageError;
                    break;
                case AlertMonitorType.CriticalComputerCapacity:
                    eventType = AlertMessageType.CriticalPower;
                    break;
                case AlertMonitorType.LowDiskCapacity:
                    eventType = AlertMessageType.LowDiskCapacity;
                    break;
                case AlertMonitorType.LowDiskLifespan:
                    eventType = AlertMessageType.LowDiskLifespan;
                    break;
                case AlertMonitorType.RemoteUpdate:
                    eventType = AlertMessageType.RemoteUpdateFailed;
                    break;
                case AlertMonitorType.RemoteControl:
                    eventType = AlertMessageType.RemoteControlFailed;
                    break;
                case AlertMonitorType.BatteryDamaged:
                    eventType = AlertMessageType.BatteryDamaged;
                    break;
                case AlertMonitorType.BatteryHealth:
                    eventType = AlertMessageType.BatteryHealth;
                    break;

                default:
                    break;
            }

            return eventType;
        }

        /// <summary>
        /// Alarm2Monitor.UpdateEventProperty uses this to find the rule behind a stored event.
        /// Event types outside the fifteen pairs, such as IssueReport, come back as
        /// AlertMonitorType.Default.
        /// </summary>
        public static AlertMonitorType ConvertMonitorType(AlertMessageType type)
        {
            AlertMonitorType monitorType = AlertMonitorType.Default;
            switch (type)
            {
                case AlertMessageType.LostConnection:
                    monitorType = AlertMonitorType.LostConnection;
                    break;
                case AlertMessageType.LowCapacity:
                    monitorType = AlertMonitorType.LowComputerCapacity;
                    break;
                case AlertMessageType.HighTemperature:
                    monitorType = AlertMonitorType.HighBatteryTemperature;
                    break;
                case AlertMessageType.HighChargeCycle:
                    monitorType = AlertMonitorType.HighChargeCycle;
                    break;
                case AlertMessageType.ChargingError:
                    monitorType = AlertMonitorType.BatteryChargingError;
                    break;
                case AlertMessageType.BatteryAttenuation:
                    monitorType = AlertMonitorType.LowBatteryAttenuation;
                    break;
                case AlertMessageType.CurrentError:
                    monitorType = AlertMonitorType.HightBatteryCurrent;
                    break;
                case AlertMessageType.VoltageError:
                    monitorType = AlertMonitorType.LowBatteryVoltage;
                    break;
                case AlertMessageType.CriticalPower:
                    monitorType = AlertMonitorType.CriticalComputerCapacity;
                    break;
                case AlertMessageType.LowDiskCapacity:
                    monitorType = AlertMonitorType.LowDiskCapacity;
                    break;
                case AlertMessageType.LowDiskLifespan:
                    monitorType = AlertMonitorType.LowDiskLifespan;
                    break;
                case AlertMessageType.RemoteUpdateFailed:
                    monitorType = AlertMonitorType.RemoteUpdate;
                    break;
                case AlertMessageType.RemoteControlFailed:
                    monitorType = AlertMonitorType.RemoteControl;
                    break;
                case AlertMessageType.BatteryDamaged:
                    monitorType = AlertMonitorType.BatteryDamaged;
                    break;
                case AlertMessageType.BatteryHealth:
                    monitorType = AlertMonitorType.BatteryHealth;
                    break;
                default:
                    break;
            }

            return monitorType;
        }

        /// <summary>
        /// Only LogTime, AlertType and Folder are set here. The input's Value, Message and Action
        /// are not copied into the event.
        /// </summary>
        public static Alarm2EventItem CreateEvent(Alarm2Compare input)
        {
            Alarm2EventItem eventItem = new Alarm2EventItem
            {
                LogTime = DateTime.UtcNow,
                AlertType = ConvertEventType(input.Type),
            };
            
            // Folder is chosen by rule type. LostConnection goes to MissedConnection, and the two
            // disk types go to Disk. Every other type falls to Battery, including RemoteUpdate,
            // RemoteControl and the computer capacity types.
            AlarmGroupType group = AlarmGroupType.Default;
            if (input.Type == AlertMonitorType.LostConnection)
            {
                group = AlarmGroupType.MissedConnection;
            }
            else if (input.Type == AlertMonitorType.LowDiskCapacity || input.Type == AlertMonitorType.LowDiskLifespan)
            {
                group = AlarmGroupType.Disk;
            }
            else
            {
                group = AlarmGroupType.Battery;
            }
            eventItem.Folder = group;

            return eventItem;
        }

        /// <summary>
        /// The config enumeration names the power entries LowComputerPower and
        /// CriticalComputerPower, and they map to the capacity monitor types. Unmapped commands
        /// return Default, which the CommandItem-to-rule ConvertCommandItem treats as a signal to
        /// skip the item.
        /// </summary>
        public static AlertMonitorType ConvertMonitorType(ClientConfigType type)
        {
            AlertMonitorType monitorType = AlertMonitorType.Default;
            switch (type)
            {
                case ClientConfigType.LostConnection:
                    monitorType = AlertMonitorType.LostConnection;
                    break;
                case ClientConfigType.LowComputerPower:
                    monitorType = AlertMonitorType.LowComputerCapacity;
                    break;
                case ClientConfigType.CriticalComputerPower:
                    monitorType = AlertMonitorType.CriticalComputerCapacity;
                    break;
                case ClientConfigType.HighBatteryTemperature:
                    monitorType = AlertMonitorType.HighBatteryTemperature;
                    break;
                case ClientConfigType.HighChargeCycle:
                    monitorType = AlertMonitorType.HighChargeCycle;
                    break;
                case ClientConfigType.BatteryChargingError:
                    monitorType = AlertMonitorType.BatteryChargingError;
                    break;
                case ClientConfigType.LowBatteryAttenuation:
                    monitorType = AlertMonitorType.LowBatteryAttenuation;
                    break;
                case ClientConfigType.HightBatteryCurrent:
                    monitorType = AlertMonitorType.HightBatteryCurrent;
                    break;
                case ClientConfigType.LowBatteryVoltage:
                    monitorType = AlertMonitorType.LowBatteryVoltage;
                    break;
                case ClientConfigType.LowDiskCapacity:
                    monitorType = AlertMonitorType.LowDiskCapacity;
                    break;
                case ClientConfigType.LowDiskLifespan:
                    monitorType = AlertMonitorType.LowDiskLifespan;
                    break;
                case ClientConfigType.RemoteUpdate:
                    monitorType = AlertMonitorType.RemoteUpdate;
                    break;
                case ClientConfigType.RemoteControl:
                    monitorType = AlertMonitorType.RemoteControl;
                    break;
                case ClientConfigType.BatteryDamaged:
                    monitorType = AlertMonitorType.BatteryDamaged;
                    break;
                case ClientConfigType.BatteryHealth:
                    monitorType = AlertMonitorType.BatteryHealth;
                    break;
                default:
                    break;
            }

            return monitorType;
        } 

        /// <summary>
        /// Each kept item becomes a plain Alarm2Compare, not a subclass. The subclass is only
        /// created once the rule passes through LoadRule. For example, three items, one of them
        /// with an unmapped command, produce two rules. An empty list produces an empty list, and a
        /// null list throws on the foreach.
        /// </summary>
        public static List<Alarm2Compare> ConvertCommandItem(List<CommandItem> vList)
        {
            List<Alarm2Compare> ret = new List<Alarm2Compare>();
            foreach (CommandItem item in vList)
            {
                // Type is filled in first because its mapped value decides whether the remaining
                // fields are copied and whether the item is kept at all.
                Alarm2Compare compare = new Alarm2Compare();
                compare.Type = ConvertMonitorType(item.Command);
                if (compare.Type != AlertMonitorType.Default)
                {
                    compare.Value = item.Value;
                    compare.Param = item.Param;
                    compare.Message = item.Message;
                    compare.Action = item.Action;
                    ret.Add(compare);
                }
            }
            return ret;
        }

        /// <summary>
        /// The reverse of ConvertMonitorType(ClientConfigType) over the same fifteen types, with
        /// unmapped types giving ClientConfigType.Default.
        /// </summary>
        public static ClientConfigType ConvertConfigType(AlertMonitorType type)
        {
            ClientConfigType cfgType = ClientConfigType.Default;
            switch (type)
            {
                case AlertMonitorType.LostConnection:
                    cfgType = ClientConfigType.LostConnection;
                    break;
                case AlertMonitorType.LowComputerCapacity:
                    cfgType = ClientConfigType.LowComputerPower;
                    break;
                case AlertMonitorType.CriticalComputerCapacity:
                    cfgType = ClientConfigType.CriticalComputerPower;
                    break;
                case AlertMonitorType.HighBatteryTemperature:
                    cfgType = ClientConfigType.HighBatteryTemperature;
                    break;
                case AlertMonitorType.HighChargeCycle:
                    cfgType = ClientConfigType.HighChargeCycle;
                    break;
                case AlertMonitorType.BatteryChargingError:
                    cfgType = ClientConfigType.BatteryChargingError;
                    break;
                case AlertMonitorType.LowBatteryAttenuation:
                    cfgType = ClientConfigType.LowBatteryAttenuation;
                    break;
                case AlertMonitorType.HightBatteryCurrent:
                    cfgType = ClientConfigType.HightBatteryCurrent;
                    break;
                case AlertMonitorType.LowBatteryVoltage:
                    cfgType = ClientConfigType.LowBatteryVoltage;
                    break;
                case AlertMonitorType.LowDiskCapacity:
                    cfgType = ClientConfigType.LowDiskCapacity;
                    break;
                case AlertMonitorType.LowDiskLifespan:
                    cfgType = ClientConfigType.LowDiskLifespan;
                    break;
                case AlertMonitorType.RemoteUpdate:
                    cfgType = ClientConfigType.RemoteUpdate;
                    break;
                case AlertMonitorType.RemoteControl:
                    cfgType = ClientConfigType.RemoteControl;
                    break;
                case AlertMonitorType.BatteryDamaged:
                    cfgType = ClientConfigType.BatteryDamaged;
                    break;
                case AlertMonitorType.BatteryHealth:
                    cfgType = ClientConfigType.BatteryHealth;
                    break;
                default:
                    break;
            }

            return cfgType;
        }

        /// <summary>
        /// Only Value, Param, Message and Action are carried across, so RunAfterLoading keeps the
        /// CommandItem default. Rules whose type has no config mapping are left out, and
        /// GetComputerRules relies on this when it turns a monitor's AllRule into a command pack.
        /// </summary>
        public static List<CommandItem> ConvertCommandItem(List<Alarm2Compare> vList)
        {
            List<CommandItem> ret = new List<CommandItem>();
            foreach (Alarm2Compare item in vList)
            {
                CommandItem cmdItem = new CommandItem();
                cmdItem.Command = ConvertConfigType(item.Type);
                if (cmdItem.Command != ClientConfigType.Default)
                {
                    cmdItem.Value = item.Value;
                    cmdItem.Param = item.Param;
                    cmdItem.Message = item.Message;
                    cmdItem.Action = item.Action;
                    ret.Add(cmdItem);
                }
            }
            return ret;
        }

        /// <summary>
        /// An item counts as an alarm command when its numeric Command value lies strictly between
        /// 1000 and 2000, meaning 1001 through 1999. Values of exactly 1000 or 2000 are excluded.
        /// vList is always a new list, and it is empty whenever the method returns false.
        /// </summary>
        public static bool IsChangeAlarmCommand(CommandTask task, out List<CommandItem> vList)
        {
            bool bChange = false;
            vList = new List<CommandItem>();

            foreach (CommandItem commandItem in task.Pack)
            {
                if ((int)commandItem.Command > 1000 && (int)commandItem.Command < 2000)
                {
                    bChange = true;
                    vList.Add(commandItem);
                }
            }

            return bChange;
        }

        /// <summary>
        /// Returns true for exactly three actions: SendToServer, RemindCharge and TrackLocalEvent.
        /// Every other action value returns false.
        /// </summary>
        public static bool IsActionTrackEvent(AlertActionType type)
        {
            bool ret = false;

            switch (type)
            {
                case AlertActionType.SendToServer:
                case AlertActionType.RemindCharge:
                case AlertActionType.TrackLocalEvent:
                    ret = true;
                    break;
                default:
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Value and RunAfterLoading are taken as given. For example,
        /// CreatePowerCommand(LowComputerPower, 20, true) yields Action RemindCharge, which matches
        /// the LowComputerCapacity rule in the default monitor.
        /// </summary>
        public static CommandItem CreatePowerCommand(ClientConfigType type, int value,  bool bRunAfterLoading)
        {
            CommandItem item = new CommandItem();
            item.Command = type;
            item.Value = value;
            item.RunAfterLoading = bRunAfterLoading;

            // An Action is chosen only for the two power commands. Any other command keeps the
            // CommandItem default action.
            switch (item.Command)
            {
                case ClientConfigType.LowComputerPower:
                    item.Action = AlertActionType.RemindCharge;
                    break;
                case ClientConfigType.CriticalComputerPower:
                    item.Action = AlertActionType.TrackLocalEvent;
                    break;
                default:
                    break;
            }
            return item;
        }
    }
}
