/*
 * Keeps the client's alarm events in two sets: open events, handed to the base collector, and
 * closed events, held in a local history list. LoadData splits stored events between them.
 * GetModifyEvent moves newly closed events from the per-type collections into the history and
 * trims entries older than seven days. GetAllEvent builds the UI list with open events first and
 * recent history after, each newest first.
 */
using System;
using System.Collections.Generic;
using valderen.Dravonix;
using valderen.Dravonix.Remote;

namespace ClientAP.Alarm
{
    public class Alarm2ClientCollector : Alarm2Collector
    {
        /// <summary>
        /// Ordered newest at the head and oldest at the tail, since GetModifyEvent adds to the
        /// front and prunes from the back.
        /// </summary>
        private LinkedList<Alarm2EventItem> m_vHistoryEvent = new LinkedList<Alarm2EventItem>();
        private TimeSpan m_oneWeekSpan = new TimeSpan(7, 0, 0, 0);

        #region Load
        public override void LoadData(List<Alarm2EventItem> vEvents, int MaxId)
        {
            List<Alarm2EventItem> vStartedEvent = new List<Alarm2EventItem>();
            foreach(Alarm2EventItem item in vEvents)
            {
                // Append device registered event
                if (item.Type != DeviceType.Computer ||
                    string.IsNullOrEmpty(Config.Instance.Data.RegisterSN) ||
                    string.CompareOrdinal(item.DeviceSN, Config.Instance.Data.RegisterSN) == 0)
                {
                    // An event passes the filter above when it is not for a computer, when no
                    // RegisterSN is configured, or when its DeviceSN matches RegisterSN exactly by
                    // ordinal compare; all others are discarded.
                    if (item.Status == AlarmEventStatus.Open)
                    {
                        vStartedEvent.Add(item);
                    }
                    else
                    {
                        m_vHistoryEvent.AddLast(item);
                    }
                }
            }
            base.LoadData(vStartedEvent, MaxId);
        } 
        #endregion

        #region Data for UI
        public override List<Alarm2EventItem> GetAllEvent()
        {
            List<Alarm2EventItem> vList = new List<Alarm2EventItem>();

            foreach (Alarm2EventItem item in m_vAllEvent)
            {
                vList.Add(item);
            }
            vList.Sort((x, y) =>
            {
                return y.LogTime.CompareTo(x.LogTime);
            });

            List<Alarm2EventItem> vHistory = new List<Alarm2EventItem>();
            // Seven days are subtracted from the UTC clock; an event logged exactly at the cut-off
            // fails the strict comparison and is left out.
            DateTime tmOneWeekAgo = DateTime.UtcNow - m_oneWeekSpan;
            for (LinkedListNode<Alarm2EventItem> itemNode = m_vHistoryEvent.First; 
                itemNode != null; 
                itemNode = itemNode.Next)
            {
                if (itemNode.Value.LogTime > tmOneWeekAgo)
                {
                    vHistory.Add(itemNode.Value);
                }
            }
            vHistory.Sort((x, y) =>
            {
                return y.LogTime.CompareTo(x.LogTime);
            });

            foreach (Alarm2EventItem item in vHistory)
            {
                vList.Add(item);
            }
            return vList;
        }

		public override void GetModifyEvent(List<Alarm2EventItem> vAddList, List<Alarm2EventItem> vModifyList)
		{
			List<Alarm2EventItem> vNewHistoryEvent = new List<Alarm2EventItem>();

			foreach (var kv in m_mapAllType)
			{
				kv.Value.GetModifyEvent(vAddList, vModifyList, vNewHistoryEvent);
			}

			foreach (Alarm2EventItem historyEvent in vNewHistoryEvent)
			{
				// Each item is pushed to the front in turn, so the last item of vNewHistoryEvent
				// ends up at the head.
				m_vHistoryEvent.AddFirst(historyEvent);
			}

			DateTime tmOneWeekAgo = DateTime.UtcNow - m_oneWeekSpan;
			LinkedListNode<Alarm2EventItem> prevNode;
			// Walks from the tail, removing entries older than seven days, and stops at the first
			// newer one; this relies on the oldest entries sitting at the tail.
			for (LinkedListNode<Alarm2EventItem> itemNode = m_vHistoryEvent.Last;
				itemNode != null;
				itemNode = prevNode)
			{
				prevNode = itemNode.Previous;
				if (itemNode.Value.LogTime < tmOneWeekAgo)
				{
					m_vHistoryEvent.RemoveLast();
				}
				else
				{
					break;
				}
			}
		} 
        #endregion

        #region Alarm2 Monitor
        /// <summary>
        /// Applies the monitor's rule properties to open and history events alike.
        /// </summary>
        public void UpdateEventProperty(Alarm2Monitor rule)
        {
			foreach (Alarm2EventItem item in m_vAllEvent)
			{
				rule.UpdateEventProperty(item);
			}

			foreach (Alarm2EventItem item in m_vHistoryEvent)
			{
				rule.UpdateEventProperty(item);
			}
        }
        #endregion

        #region Misc.
        public void SetAllReported()
        {
            foreach (var kv in m_mapAllType)
            {
                kv.Value.SetReported();
            }
		} 
		#endregion
    }
}
