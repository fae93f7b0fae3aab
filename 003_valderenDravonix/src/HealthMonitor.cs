/*
 * Serializable record of one timestamped health sample, holding power capacity, CPU usage and
 * online and offline counts, with no logic beyond an empty constructor.
 */
using System;
using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    [DataContract]
    public class HealthMonitor
    {
        [DataMember]
        public int PowerCapacity { get; set; }
        
        [DataMember]
        public int CPU_Usage { get; set; }

        [DataMember]
        public DateTime LogTime { get; set; }

        [DataMember]
        public int OnlineCount { get; set; }

        [DataMember]
        public int OfflineCount { get; set; }

        public HealthMonitor()
        {
        }
    }
}
