using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    [DataContract]
    public class ClientUpgradeInfo
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string Checksum { get; set; }

        [DataMember]
        public int Major { get; set; }

        [DataMember]
        public int Minor { get; set; }

        [DataMember]
        public int Build { get; set; }
    }
}
