using System;
using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    [DataContract]
    public class DatabaseInfo
    {
        [DataMember]
        public int DBVersion { get; set; }

        [DataMember]
        public DateTime CreateTime { get; set; }

        [DataMember]
        public long DBSize { get; set; }
    }
}
