using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    [DataContract]
    public class ComputerGroup
    {
        [DataMember]
        public int GroupID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int DisplayOrder { get; set; }
    }
}
