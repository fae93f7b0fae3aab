/*
 * Per-type event store whose ignore step, unlike the base one, also calls SetClose on the first
 * stored event with the given ID, besides marking it ignored.
 */
using System;

namespace valderen.Dravonix.Remote
{
    public class Alarm2CollectReopenEvent : Alarm2CollectUnit
    {
        public Alarm2CollectReopenEvent(AlertMessageType type): base(type)
        {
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
}
