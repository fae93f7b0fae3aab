/*
 * Client-side alarm monitor with a fixed MonitorID of 1 whose rules live both in m_mapAllRule,
 * keyed by monitor type, and in AllRule. Load copies a given monitor and then adjusts it for the
 * client: the battery-damaged rule gets client settings and a battery-health rule is appended when
 * missing. CreateDefaultRule builds the default monitor through Load and flags its rules as newly
 * inserted.
 */
using System;
using valderen.Dravonix;
using valderen.Dravonix.Remote;

namespace ClientAP.Alarm
{
    public class Alarm2ClientMonitor : Alarm2Monitor
    {
        public Alarm2ClientMonitor()
        {
            base.MonitorID = 1;
        }

        public void Load(Alarm2Monitor monitor)
        {
            base.Copy(monitor);
			UpdateClientPreferRule();
        }

        public void CreateDefaultRule(bool bAppendSpecial)
        {
            Alarm2Monitor monitor = Alarm2Creator.CreateDefaultMonitor();
            monitor.ComputerID = 1;
            monitor.RelationID = 0; // Fake device SN, use register SN
            monitor.ModifyTime = System.DateTime.UtcNow;
            Load(monitor);

            if (bAppendSpecial == true)
            {
                Alarm2Monitor specialMonitor = Alarm2Creator.CreateSpecialMonitor();
                base.ModifyRule(specialMonitor.AllRule);
                RuntimeLog.Instance.Log(LogStatus.Default, "Finish add Zeus special monitor rule.");
            }

            base.NewInsert = true;
            // Flags the rules as new; the loop below then clears the flag on the BatteryHealth
            // rule only.
            base.SetNewInsert(MonitorID);

            // Avoid to insert twice
            foreach (Alarm2Compare item in base.AllRule)
            {
                // This BatteryHealth rule was appended by UpdateClientPreferRule during Load.
                if (item.Type == AlertMonitorType.BatteryHealth)
                {
                    item.NewInsert = false;
                    break;
                }
            }
        }

        // Update Action in preferred rule for client
		public void UpdateClientPreferRule()
		{
			// Battery alarm: handled by the health service on client side
			AlertMonitorType battInvalidType = AlertMonitorType.BatteryDamaged;
			// With SendServerFinish as action, Alarm2ClientAction.DoAction only sets that action
			// again for such events, without sending anything or playing a sound.
			if (m_mapAllRule.ContainsKey(battInvalidType))
			{
				Alarm2Compare compare = m_mapAllRule[battInvalidType];
				compare.Value = -10;
				compare.Action = AlertActionType.SendServerFinish;
				compare.SetSupportType(DeviceType.Computer);
			}

            // The health rule is appended only when no BatteryHealth entry exists, which keeps
            // AppendHealthRule from adding the same key twice.
            if (m_mapAllRule.ContainsKey(AlertMonitorType.BatteryHealth) == false)
            {
                Alarm2Monitor monitor = Alarm2Creator.CreateHealthMonitor();
                AppendHealthRule(monitor.AllRule[0]);
                RuntimeLog.Instance.Log(LogStatus.Default, "Append battery health monitor rule.");
            }
		}

        public Alarm2Compare QueryRule(AlertMonitorType type)
        {
            Alarm2Compare compare = null;
            if (m_mapAllRule.ContainsKey(type))
            {
                // Returns null when no rule of this type exists; GetRuleAction turns that into an
                // empty string.
                return m_mapAllRule[type];
            }
            return compare;
        }

        public string GetRuleAction(AlertMonitorType type)
        {
            Alarm2Compare compare = QueryRule(type);
            if (compare != null)
            {
                return compare.Message;
            }
            return string.Empty;
        }

        public void AppendHealthRule(Alarm2Compare rule)
        {
            // Stores a CompareBatteryHealth copy carrying this monitor's ID in both the map and
            // AllRule, keyed by the given rule's type.
            Alarm2Compare obj = new CompareBatteryHealth();
            obj.Copy(rule);
            obj.MonitorID = base.MonitorID;
            m_mapAllRule.Add(rule.Type, obj);
            base.AllRule.Add(obj);
        }
    }
}
