/*
 * Keeps one collect unit per alert type, routes events to it by AlertType and hands out increasing
 * event IDs. Events come in through LoadData, with stored events and the highest used ID, and
 * through AddAlarm2Event. CollectEvent rebuilds the cached list of open, not-ignored events that
 * GetAllEvent, GetReleateDevice, ConnectDevice2, UpdateEventProperty and ResetDisplayRemark work
 * on. GetModifyEvent drains pending changes for storage. The cache is only rebuilt by
 * CollectEvent, so after OpenEvent, CloseEvent or AddAlarm2Event it lags until CollectEvent runs.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace valderen.Dravonix.Remote
{
    /// <summary>
    /// Unit for types where one device may have many events at once: IsEventRunning always says
    /// false, so each open report becomes a new event.
    /// </summary>
    public class Alarm2CollectMultiEvent : Alarm2CollectUnit
    {
        public Alarm2CollectMultiEvent(AlertMessageType type): base(type)
        {
        }
        public override bool IsEventRunning(string csSN)
        {
            return false;
        }

        public override void SetIgnoreEvent(int EventId)
        {
            foreach (var item in m_allEvent)
            {
                if (item.EventID == EventId)
                {
                    item.Action = AlertActionType.IgnoreEvent;
                    item.SetClose();
                    break;
                }
            }
        }
    }

	public class Alarm2Collector
	{
		/// <summary>
		/// Alert types not added in the constructor have no unit and are skipped by every method
		/// that looks one up.
		/// </summary>
		protected Dictionary<AlertMessageType, Alarm2CollectUnit> m_mapAllType = new Dictionary<AlertMessageType, Alarm2CollectUnit>();
		/// <summary>
		/// Cache filled only by CollectEvent.
		/// </summary>
		protected List<Alarm2EventItem> m_vAllEvent = new List<Alarm2EventItem>();
		/// <summary>
		/// Seeded by LoadData and incremented before each assignment, e.g. MaxId 41 makes the next
		/// opened or saved event 42.
		/// </summary>
		protected int m_MaxEventID = 0;

		public Alarm2Collector()
		{
            AddAlarmType(AlertMessageType.LostConnection);
			AddAlarmType(AlertMessageType.LowCapacity);
			AddAlarmType(AlertMessageType.HighTemperature);
			AddAlarmType(AlertMessageType.HighChargeCycle);
			AddAlarmType(AlertMessageType.ChargingError);
			AddAlarmType(AlertMessageType.BatteryAttenuation);
			AddAlarmType(AlertMessageType.CurrentError);
			AddAlarmType(AlertMessageType.VoltageError);
			AddAlarmType(AlertMessageType.CriticalPower);
			AddAlarmType(AlertMessageType.BatteryDamaged);
            AddAlarmType(AlertMessageType.BatteryHealth);
			AddAlarmType(AlertMessageType.LowDiskLifespan);
			AddAlarmType(AlertMessageType.LowDiskCapacity);
            AddAlarmType(AlertMessageType.RemoteUpdateFailed);
			AddAlarmType(AlertMessageType.RemoteControlFailed);
            AddAlarmType(AlertMessageType.IssueReport);
		}

		/// <summary>
		/// Picks the unit kind by enum order: BatteryHealth gets the reopen unit, types ordered
		/// below IssueReport get the single-event unit, and IssueReport or later the multi-event
		/// unit. A type already present is not replaced.
		/// </summary>
		private void AddAlarmType(AlertMessageType type)
		{
            if (!m_mapAllType.ContainsKey(type))
            {
                if (type == AlertMessageType.BatteryHealth)//for real-time battery health
                {
                    m_mapAllType.Add(type, new Alarm2CollectReopenEvent(type));
                }
                else if (type < AlertMessageType.IssueReport)
                {
                    m_mapAllType.Add(type, new Alarm2CollectUnit(type));
                }
                else
                {
                    m_mapAllType.Add(type, new Alarm2CollectMultiEvent(type));
                }
            }
		}

		/// <summary>
		/// Events whose type has no unit are dropped; the closing CollectEvent makes the cache
		/// match the loaded data.
		/// </summary>
		public virtual void LoadData(List<Alarm2EventItem> vEvents, int MaxId)
		{
			m_MaxEventID = MaxId;
			foreach (Alarm2EventItem item in vEvents)
			{
				if (m_mapAllType.ContainsKey(item.AlertType))
				{
					m_mapAllType[item.AlertType].LoadEvent(item);
				}
			}
			CollectEvent();
		}

		/// <summary>
		/// Types ordered after IssueReport return false at once; IssueReport itself reaches its
		/// multi-event unit, which also returns false.
		/// </summary>
		public bool IsEventRunning(Alarm2Passport device, AlertMonitorType type)
		{
			bool bRunning = false;
			AlertMessageType eventType = Alarm2Creator.ConvertEventType(type);
            if (eventType > AlertMessageType.IssueReport)
                return bRunning;

            if (m_mapAllType.ContainsKey(eventType))
            {
                bRunning = m_mapAllType[eventType].IsEventRunning(device.DeviceSN);
            }
			return bRunning;
		}

		/// <summary>
		/// An ID is used up only for a known type; an item of an unknown type gets no ID and is not
		/// stored.
		/// </summary>
		public void OpenEvent(Alarm2EventItem item)
		{
			if (m_mapAllType.ContainsKey(item.AlertType))
			{
				m_MaxEventID++;
				item.EventID = m_MaxEventID;
				m_mapAllType[item.AlertType].OpenEvent(item);
			}
		}

		public void CloseEvent(Alarm2EventItem item)
		{
			if (m_mapAllType.ContainsKey(item.AlertType))
			{
				m_mapAllType[item.AlertType].CloseEvent(item);
			}
		}

		/// <summary>
		/// Like OpenEvent but keeps the item's own status, so a not-open item is added for a single
		/// write and then dropped by GetModifyEvent.
		/// </summary>
		private void SaveEvent(Alarm2EventItem item)
		{
			if (m_mapAllType.ContainsKey(item.AlertType))
			{
				m_MaxEventID++;
				item.EventID = m_MaxEventID;
				m_mapAllType[item.AlertType].SaveEvent(item);
			}
		}

		/// <summary>
		/// One delete list is shared by all units and discarded afterwards, so callers only see
		/// additions and modifications.
		/// </summary>
		public virtual void GetModifyEvent(List<Alarm2EventItem> vAddList, List<Alarm2EventItem> vModifyList)
		{
            List<Alarm2EventItem> vDeleteList = new List<Alarm2EventItem>();
			foreach (KeyValuePair<AlertMessageType, Alarm2CollectUnit> item in m_mapAllType)
			{
				item.Value.GetModifyEvent(vAddList, vModifyList, vDeleteList);
			}
		}

		/// <summary>
		/// Built from the cache, so it reflects the last CollectEvent.
		/// </summary>
		public Alarm2EventRelateDevice GetReleateDevice()
		{
			Alarm2EventRelateDevice ret = new Alarm2EventRelateDevice();
			foreach (Alarm2EventItem item in m_vAllEvent)
			{
				ret.AddDevice(item.Type, item.ObjectID, item.AlertType);
			}
			return ret;
		}

		/// <summary>
		/// Remarks are translated only when empty, so calling ResetDisplayRemark first makes every
		/// cached event get a fresh translation here.
		/// </summary>
		public void CollectEvent()
		{
			m_vAllEvent.Clear();
			foreach (KeyValuePair<AlertMessageType, Alarm2CollectUnit> item in m_mapAllType)
			{
				item.Value.CollectEvent(m_vAllEvent);
			}
			foreach (Alarm2EventItem item in m_vAllEvent)
			{
				if (string.IsNullOrEmpty(item.DisplayRemark))
				{
					item.DisplayRemark = TranslateUtil.TranslateRemark(item);
				}
			}
		}

		/// <summary>
		/// Returns the cache itself, not a copy; the next CollectEvent clears and refills that same
		/// list.
		/// </summary>
		public virtual List<Alarm2EventItem> GetAllEvent()
		{
			return m_vAllEvent;
		}

		/// <summary>
		/// Moves open battery events to the given computer when the battery is in vBattery and its
		/// ParentID differs; NeedSave makes the next GetModifyEvent report them as modified.
		/// Returns true if any event changed.
		/// </summary>
		public bool ConnectDevice2(DeviceUnit computer, List<DeviceUnit> vBattery)
		{
			bool ret = false;
			foreach (Alarm2EventItem item in m_vAllEvent)
			{
				if (item.Type == DeviceType.Battery && item.Status == AlarmEventStatus.Open)
				{
					foreach (DeviceUnit battery in vBattery)
					{
						if (item.ObjectID == battery.ObjectID && item.ParentID != computer.ObjectID)
                        {
                            ret = true;
                            item.ParentID = computer.ObjectID;
                            item.NeedSave = true;
                            break;
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// An open item is skipped, without an ID, when its device already has a running event of
		/// that type. Every other item, including an open one of an unknown type, goes to
		/// SaveEvent, which drops unknown types.
		/// </summary>
		public void AddAlarm2Event(List<Alarm2EventItem> vList)
		{
			if (vList.Count <= 0)
				return;
			
			foreach (Alarm2EventItem item in vList)
			{
				if (item.Status == AlarmEventStatus.Open && m_mapAllType.ContainsKey(item.AlertType))
				{
					if (m_mapAllType[item.AlertType].IsEventRunning(item.DeviceSN) == false)
					{
						OpenEvent(item);
					}
				}
				else
				{
					SaveEvent(item);
				}
			}
		}

        /// <summary>
        /// For duplicate ComputerID values the first monitor wins. Computer events match on their
        /// ObjectID and battery events on ParentID; other types use -1.
        /// </summary>
        public void UpdateEventProperty(List<Alarm2Monitor> vList)
        {
            if (vList.Count <= 0)
                return;
            Dictionary<int, Alarm2Monitor> map = new Dictionary<int, Alarm2Monitor>();
            foreach (Alarm2Monitor item in vList)
            {
                if (map.ContainsKey(item.ComputerID) == false)
                    map.Add(item.ComputerID, item);
            }

            foreach(Alarm2EventItem item in m_vAllEvent)
            {
                int computerID = -1;
                if (item.Type == DeviceType.Computer)
                    computerID = item.ObjectID;
                else if (item.Type == DeviceType.Battery)
                    computerID = item.ParentID;
                
                if (map.ContainsKey(computerID))
                    map[computerID].UpdateEventProperty(item);
            }
        }

		/// <summary>
		/// Only AlertType and EventID of the passed items are used; rebuilding the cache removes
		/// ignored events from GetAllEvent.
		/// </summary>
		public void IgnoreEvent(List<Alarm2EventItem> vIDList)
		{
			foreach (Alarm2EventItem item in vIDList)
			{
				if(m_mapAllType.ContainsKey(item.AlertType))
				{
					m_mapAllType[item.AlertType].SetIgnoreEvent(item.EventID);
				}
			}
			CollectEvent();
		}

		/// <summary>
		/// Clears only cached events; stored events outside the cache keep their remark.
		/// </summary>
		public void ResetDisplayRemark()
		{
			foreach (Alarm2EventItem item in m_vAllEvent)
			{
				item.DisplayRemark = string.Empty;
			}
		}
	}
}
