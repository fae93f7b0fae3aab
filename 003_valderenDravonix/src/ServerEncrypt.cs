/*
 * Carries the AES key and IV, RSA-encrypted for the client, as base64 text.
 */
using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    [DataContract]
    public class ServerEncrypt
    {
        [DataMember]
        public string Key { get; set; }
        [DataMember]
        public string IV { get; set; }
    }
}
