using System;
using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    [DataContract]
    public class AlertInfo
    {
        [DataMember]
        public AlertMessageType AlertType { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public string EventText { get; set; }

        [DataMember]
        public string NotifyMessage { get; set; }

        [DataMember]
        public DateTime LogTime { get; set; }
    }
}
