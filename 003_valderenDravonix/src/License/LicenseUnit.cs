using System;
using System.Runtime.Serialization;

namespace valderen.Dravonix.License
{
    /// <summary>
    /// One issued licence: a .lic file is this object written by XmlSerializer. Verify holds the
    /// issuer's signature over LicenseHelper.EncodeVerifyKey.
    /// </summary>
    [DataContract]
    public class LicenseUnit
    {
        [DataMember]
        public int LicenseID { get; set; }
        [DataMember]
        public string GUID { get; set; }
        [DataMember]
        public string PoNumber { get; set; }
        [DataMember]
        public string User { get; set; }
        [DataMember]
        public DateTime CreateTime { get; set; }
        [DataMember]
        public int Count { get; set; }
        [DataMember]
        public string Product { get; set; }
        [DataMember]
        public string Note { get; set; }
        [DataMember]
        public string Verify { get; set; }

        public LicenseUnit()
        {
            GUID = string.Empty;
            PoNumber = string.Empty;
            User = string.Empty;
            Product = string.Empty;
            Note = string.Empty;
            Verify = string.Empty;
        }
    }
}
