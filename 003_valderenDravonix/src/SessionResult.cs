using System;
using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    [DataContract]
    public class SessionResult
    {
        [DataMember]
        public SystemCmdStatus Status { get; set; }

        [DataMember]
        public TimeSpan ValidCountdown { get; set; }

        [DataMember]
        public string Reason { get; set; }
    }
}
