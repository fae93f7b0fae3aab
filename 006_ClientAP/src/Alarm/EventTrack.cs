/*
 * Debounces alarm events. The controller keeps one EventTrackItem per distinct event, matched
 * through Alarm2EventItem.IsEqual, and each item holds its own EventTrack. The first sighting only
 * creates a record. A later sighting reports an alarm when the track says the event has repeated,
 * after which the record is released and dropped so counting starts again. Release clears all
 * records at once.
 */
using System.Collections.Generic;
using valderen.Dravonix;
using ClientAP.Hardware;

namespace ClientAP.Alarm
{
    class EventTrackItem
    {
        Alarm2EventItem m_event;
        EventTrack m_tracks;
        public EventTrack Tracks { get { return m_tracks; } }
        public Alarm2EventItem Event { get { return m_event; } }

        public EventTrackItem(Alarm2EventItem item)
        {
            m_event = item;
            m_tracks = new EventTrack();

            valderen.Dravonix.ComputerSpecType specType = HardwareSampler.Venus.Info.GetSpecType();
            if (specType == valderen.Dravonix.ComputerSpecType.MD || specType == valderen.Dravonix.ComputerSpecType.MDX)
            {
                if (item.Folder == valderen.Dravonix.AlarmGroupType.Hot)
                {
                    // Only for Hot-folder events on MD or MDX machines. Traced: hourCount = 6*7 =
                    // 42, dayCount = 42*3 = 126, duration = 126/6 = 21, and duringMin = (126 +
                    // 42/2.0)/60 = 147/60 = 2.45. The track therefore gets a max count of 21 and a
                    // time limit of 2.45.
                    int thisMinCount = 6;
                    int hourCount = thisMinCount * 7;
                    int dayCount = hourCount * 3;
                    int duration = dayCount / thisMinCount;
                    double duringMin = (dayCount + hourCount / 2.0) / 60;
                    m_tracks.SetMaxCount(duration);
                    m_tracks.SetTimeLimit(duringMin);
                    RuntimeLog.Instance.Log(LogStatus.Warning, string.Format("Find MD Series, extend event tracking limit, type: {0}, count: {1}, mins: {2}.",
                        item.AlertType.ToString(), duration.ToString(), duringMin.ToString()));
                }
            }
        }

        public bool IsEqual(Alarm2EventItem item)
        {
            bool bEqual = false;
            if (m_event.IsEqual(item))
            {
                bEqual = true;
            }
            return bEqual;
        }
    }

    class EventTrackController
    {
        List<EventTrackItem> m_vAllRecord = new List<EventTrackItem>();

        public EventTrackController()
        {
        }

        /// <summary>
        /// Returns true only when an already-recorded event is found repeated. A first sighting
        /// always returns false.
        /// </summary>
        public bool CheckEvent(Alarm2EventItem item)
        {
            bool bCheck = false;
            EventTrackItem trackItem = Search(item);
            if (trackItem == null)
            {
                // New events are recorded without reporting, so an alarm needs at least a second
                // matching call.
                m_vAllRecord.Add(new EventTrackItem(item));
            }
            else
            {
                if (trackItem.Tracks.IsRepeated())
                {
                    // check alarm
                    bCheck = true;
                    
                    // clear record
                    trackItem.Tracks.Release();
                    // Dropping the record means the next matching event starts over with a new
                    // EventTrack and its default or MD limits.
                    m_vAllRecord.Remove(trackItem);

                    RuntimeLog.Instance.Log(LogStatus.Warning, string.Format("Detect alarm event, type: {0}, duration:{1}.",
                        trackItem.Event.AlertType.ToString(), trackItem.Tracks.Duration.ToString()));
                }
            }
            return bCheck;
        }

        /// <summary>
        /// Linear scan that returns the first record whose event matches, or null if none does.
        /// </summary>
        private EventTrackItem Search(Alarm2EventItem eventItem)
        {
            EventTrackItem trackItem = null;
            foreach (EventTrackItem _item in m_vAllRecord)
            {
                if (_item.IsEqual(eventItem) == true)
                {
                    trackItem = _item;
                    break;
                }
            }
            return trackItem;
        }

        /// <summary>
        /// Releases every track before clearing the list, leaving the controller empty.
        /// </summary>
        public void Release()
        {
            foreach (EventTrackItem item in m_vAllRecord)
            {
                item.Tracks.Release();
            }
            m_vAllRecord.Clear();
        }
    }
}
