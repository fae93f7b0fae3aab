using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    /// <summary>
    /// How many known clients already run the build of the current upgrade file.
    /// </summary>
    [DataContract]
    public class SyncClientStatus
    {
        [DataMember]
        public int ClientCount { get; set; }

        [DataMember]
        public int SyncCount { get; set; }
    }
}
