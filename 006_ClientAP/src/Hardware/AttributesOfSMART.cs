using System.Runtime.Serialization;

namespace ClientAP.Hardware
{
    /// <summary>
    /// One SMART attribute: its current and worst normalised values and its raw data.
    /// </summary>
    [DataContract]
    public struct AttributesOfSMART
    {
        [DataMember]
        public int current;

        [DataMember]
        public int worst;

        [DataMember]
        public int data;
    }
}
