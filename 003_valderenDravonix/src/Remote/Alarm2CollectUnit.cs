/*
 * Holds the alarm events of one alert type in a list and tracks which of them still have to be
 * written back. OpenEvent and SaveEvent add items flagged NewInsert, while LoadEvent adds stored
 * items unflagged. GetModifyEvent sorts every flagged item into add, modify and delete lists,
 * clears the flags and drops the deleted items. CollectEvent hands out the open, not-ignored items
 * for display.
 */
using System.Collections.Generic;

namespace valderen.Dravonix.Remote
{
	public class Alarm2CollectUnit//一个设备 同一种消息类型 对应单个event
	{
		protected AlertMessageType m_type;
		protected List<Alarm2EventItem> m_allEvent = new List<Alarm2EventItem>();

		public Alarm2CollectUnit(AlertMessageType type)
		{
			m_type = type;
		}

		public virtual bool IsEventRunning(string csSN)
		{
			bool bRunning = false;
			Alarm2EventItem item = FindItem(csSN);
			if (item != null && item.Status == AlarmEventStatus.Open)
			{
				bRunning = true;
			}
			return bRunning;
		}
		
		/// <summary>
		/// Returns the first event whose DeviceSN equals sn ordinally; a null or empty sn never
		/// matches, so the result is null.
		/// </summary>
		private Alarm2EventItem FindItem(string sn)
		{
			Alarm2EventItem item = null;
			foreach (Alarm2EventItem it in m_allEvent)
			{
				if (!string.IsNullOrEmpty(sn) && string.CompareOrdinal(it.DeviceSN, sn) == 0)
				{
					item = it;
					break;
				}
			}
			return item;
		}

		/// <summary>
		/// Appends without a duplicate check and sets no flags, so a loaded item is reported by
		/// GetModifyEvent only once NeedSave or MarkClosed is set on it.
		/// </summary>
		public void LoadEvent(Alarm2EventItem item)
		{
			m_allEvent.Add(item);
		}

		public void OpenEvent(Alarm2EventItem item)
		{
			item.NewInsert = true;
			item.Status = AlarmEventStatus.Open;
			LoadEvent(item);
		}

		/// <summary>
		/// Looks up by the item's DeviceSN rather than by the item itself, so it closes the first
		/// stored event of that device.
		/// </summary>
		public virtual void CloseEvent(Alarm2EventItem item)
		{
			Alarm2EventItem it = FindItem(item.DeviceSN);
			if (it != null)
			{
				it.SetClose();
			}
		}

		public void SaveEvent(Alarm2EventItem item)
		{
			item.NewInsert = true;
			LoadEvent(item);
		}

		public void CollectEvent(List<Alarm2EventItem> vList)
		{
			foreach (Alarm2EventItem item in m_allEvent)
			{
				if (item.Status == AlarmEventStatus.Open && item.Action != AlertActionType.IgnoreEvent)
				{
					vList.Add(item);
				}
			}
		}

        /// <summary>
        /// A new item that is already not open goes to both the add and delete lists, so it is
        /// written once and then dropped. A closed item goes to modify and delete. Only NeedSave
        /// items stay in the store after being reported.
        /// </summary>
        public void GetModifyEvent(List<Alarm2EventItem> vAddList, List<Alarm2EventItem> vModifyList, List<Alarm2EventItem> vDeleteList)
		{
			foreach (Alarm2EventItem item in m_allEvent)
			{
				if (item.NewInsert)
				{
					vAddList.Add(item);
					item.NewInsert = false;

					if (item.Status != AlarmEventStatus.Open)
					{
						vDeleteList.Add(item);
					}
				}
				else if (item.MarkClosed)
				{
					vModifyList.Add(item);
					item.MarkClosed = false;
                    vDeleteList.Add(item);
				}
                else if (item.NeedSave)
                {
                    vModifyList.Add(item);
                    item.NeedSave = false;
                }
			}
            // Removal happens after the loop because changing m_allEvent inside its foreach would
            // throw; the delete list may also hold other units' items, which Remove skips.
            foreach (var item in vDeleteList)
            {
                m_allEvent.Remove(item);
            }
		}

		public void Release()
		{
			m_allEvent.Clear();
		}

		/// <summary>
		/// Only items with SendToServer move to SendServerFinish; other actions, including
		/// IgnoreEvent, stay as they are.
		/// </summary>
		public void SetReported()
		{
			foreach (Alarm2EventItem item in m_allEvent)
			{
				if(item.Action == AlertActionType.SendToServer)
                {
                    item.Action = AlertActionType.SendServerFinish;
                }
			}
		}

		/// <summary>
		/// Changes only the first item with this ID; it stays in the store and keeps its status,
		/// but CollectEvent no longer returns it.
		/// </summary>
		public virtual void SetIgnoreEvent(int EventId)
		{
			foreach (Alarm2EventItem item in m_allEvent)
			{
				if (item.EventID == EventId)
				{
					item.Action = AlertActionType.IgnoreEvent;
					break;
				}
			}
		}
	}
}
