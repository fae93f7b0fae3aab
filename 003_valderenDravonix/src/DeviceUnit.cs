using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    /// <summary>
    /// A device as a client names it: the server checks the ID against the serial number.
    /// </summary>
    [DataContract]
    public class DeviceUnit
    {
        [DataMember]
        public int ObjectID { get; set; }

        [DataMember]
        public string SN { get; set; }

        [DataMember]
        public DeviceType Type { get; set; }
    }
}
