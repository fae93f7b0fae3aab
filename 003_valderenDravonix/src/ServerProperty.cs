using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    /// <summary>
    /// Build version and database GUID of the server. A default object (version 0.0.0) is what
    /// a server without loaded data returns, and it is not valid.
    /// </summary>
    [DataContract]
    public class ServerProperty
    {
        [DataMember]
        public int Major { get; set; }

        [DataMember]
        public int Minor { get; set; }

        [DataMember]
        public int Build { get; set; }

        [DataMember]
        public string GUID { get; set; }

        public bool IsValid()
        {
            return Major > 0 || Minor > 0 || Build > 0;
        }

        public string GetVersion()
        {
            return string.Format("{0}.{1}.{2}", Major, Minor, Build);
        }
    }
}
