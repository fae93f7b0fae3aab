/*
 * Applies an alert action to an alarm event item. For action types that Alarm2Creator reports as
 * tracked, an Open status hands the item to the shared collector's OpenEvent and a Close status
 * hands it to CloseEvent.
 */
using LanguagePack;
using Newtonsoft.Json;
using System;

namespace valderen.Dravonix.Remote
{
    public class Alarm2Action
    {
        protected Alarm2Collector m_collector;

        public Alarm2Collector Collector
        {
            get
            {
                return m_collector;
            }
        }

        public bool ClientSide
        {
            get;
            set;
        }

        public Alarm2Action(Alarm2Collector collector)
        {
            m_collector = collector;
        }

        public virtual void DoAction(AlarmEventStatus status, AlertActionType type, Alarm2EventItem item)
        {
            if (Alarm2Creator.IsActionTrackEvent(type))
            {
                // Cache or remove event
                if (status == AlarmEventStatus.Open)
                {
                    m_collector.OpenEvent(item);
                }
                else if (status == AlarmEventStatus.Close)
                {
                    m_collector.CloseEvent(item);
                }
            }

            // Stamped for every status and type, including untracked ones, so the item records its
            // action even when the collector is not touched.
            item.Action = type;
        }
    }
}
