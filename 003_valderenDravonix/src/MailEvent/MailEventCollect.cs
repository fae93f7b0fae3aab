/*
 * Turns a user's mail setting into cached mail content. EnableHistory 0 selects realtime events
 * only, and 1 selects realtime events plus history over a one-day span. The formatted result is
 * built once per choice and kept in a dictionary for the collector's lifetime. Later queries for
 * the same choice return the same object without calling DataManager again.
 */
using System;
using System.Collections.Generic;

namespace valderen.Dravonix.MailEvent
{
    class MailEventCollect
    {
        private Dictionary<EventChooseType, MailEventFormat> m_mapAllEvent = new Dictionary<EventChooseType, MailEventFormat>();

        public MailEventCollect()
        {

        }

        public MailEventFormat QueryEventContent(MailSetting userSetting)
        {
            EventChooseType eChooseType = ConverType(userSetting);

            return FindFormat(eChooseType);
        }

        private EventChooseType ConverType(MailSetting userSetting)
        {
            EventChooseType eChooseType = EventChooseType.Default;
            switch (userSetting.Info.EnableHistory)
            {
                // Any other value stays Default, which FindFormat turns into null.
                case 0:
                    eChooseType = EventChooseType.Realtime;
                    break;
                case 1:
                    eChooseType = EventChooseType.History;
                    break;
            }

            return eChooseType;
        }

        


        private MailEventFormat FindFormat(EventChooseType type)
        {
            MailEventFormat format = null;

            // Realtime events are fetched for both choices because the history mail lists them
            // first. A Default type stores null in the map, so repeated Default lookups also
            // return null.
            if (!m_mapAllEvent.ContainsKey(type))
            {
                List<Alarm2EventItem> vRealtime = QuerryEventInfo(EventChooseType.Realtime);
                if (type == EventChooseType.History)
                {
                    HistoryEvent oHistory = new HistoryEvent();
                    List<Alarm2EventItem> vHistory = QuerryEventInfo(EventChooseType.History);
                    oHistory.ParseEvent(vRealtime, vHistory);
                    format = oHistory;
                }
                else if (type == EventChooseType.Realtime)
                {
                    RealTimeEvent oRealtime = new RealTimeEvent();
                    oRealtime.ParseEvent(vRealtime);
                    format = oRealtime;
                }
                m_mapAllEvent.Add(type, format);
            }
            else
            {
                format = m_mapAllEvent[type];
            }

            return format;
        }



        private List<Alarm2EventItem> QuerryEventInfo(EventChooseType EvChType)
        {
            List<Alarm2EventItem> vEvents = new List<Alarm2EventItem>();
            if (EvChType == EventChooseType.History)
            {
                // A span of one day (1 day, 0 hours, 0 minutes, 0 seconds) is passed to
                // DataManager for the history query.
                TimeSpan oSpan = new TimeSpan(1, 0, 0, 0);
                vEvents = DataManager.Instance.GetHistoryAlarm2Event(oSpan);
            }
            else if (EvChType == EventChooseType.Realtime)
            {
                vEvents = DataManager.Instance.GetAlarm2Event();
            }
            return vEvents;
        }

    }
}
