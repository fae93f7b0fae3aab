using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ClientAP.Hardware
{
    /// <summary>
    /// One physical disk as WMI reports it: model, serial, whether SMART predicts no failure, size
    /// in bytes and the SMART attributes by ID.
    /// </summary>
    [DataContract]
    public class DiskInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string SerialNo { get; set; }

        [DataMember]
        public bool isOK { get; set; }

        [DataMember]
        public long Capacity { get; set; }

        [DataMember]
        public Dictionary<int, AttributesOfSMART> Attributes { get; set; }

        public DiskInfo()
        {
            Name = string.Empty;
            SerialNo = string.Empty;
            Attributes = new Dictionary<int, AttributesOfSMART>();
        }
    }
}
