using System;
using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    /// <summary>
    /// One alarm event of a computer or battery (table Alarm2Event). Location carries the
    /// computer SN of events reported over MQTT. NewInsert, MarkClosed and NeedSave are the
    /// server's save marks and do not cross the wire.
    /// </summary>
    [DataContract]
    public class Alarm2EventItem
    {
        [DataMember]
        public int EventID { get; set; }

        [DataMember]
        public int ObjectID { get; set; }

        [DataMember]
        public int ParentID { get; set; }

        [DataMember]
        public DeviceType Type { get; set; }

        [DataMember]
        public DateTime LogTime { get; set; }

        [DataMember]
        public DateTime FinishTime { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public AlertMessageType AlertType { get; set; }

        [DataMember]
        public string DeviceSN { get; set; }

        [DataMember]
        public string Remark { get; set; }

        [DataMember]
        public AlertActionType Action { get; set; }

        [DataMember]
        public AlarmGroupType Folder { get; set; }

        [DataMember]
        public AlarmEventStatus Status { get; set; }

        [DataMember]
        public string DisplayRemark { get; set; }

        [DataMember]
        public string NotifyMessage { get; set; }

        [DataMember]
        public string Location { get; set; }

        public string EventText { get; set; }

        public bool NewInsert { get; set; }

        public bool MarkClosed { get; set; }

        public bool NeedSave { get; set; }

        /// <summary>
        /// Same event: same ID, device, type, status and action. Texts are not compared.
        /// </summary>
        public bool IsEqual(Alarm2EventItem item)
        {
            return EventID == item.EventID && ObjectID == item.ObjectID && Type == item.Type
                && AlertType == item.AlertType && DeviceSN == item.DeviceSN
                && Status == item.Status && Action == item.Action;
        }

        /// <summary>
        /// Closes the event now and marks it to be written back.
        /// </summary>
        public void SetClose()
        {
            Status = AlarmEventStatus.Close;
            FinishTime = DateTime.UtcNow;
            MarkClosed = true;
        }

        /// <summary>
        /// The remark holds the measured value as text; 0 when it is not a number.
        /// </summary>
        public float ParseFloatRemarkValue()
        {
            float value = 0;
            float.TryParse(Remark, out value);
            return value;
        }

        public int ParseIntRemarkValue()
        {
            return (int)ParseFloatRemarkValue();
        }
    }
}
