using System.Collections.Generic;
using System.Runtime.Serialization;
using valderen.Dravonix.Remote;

namespace valderen.Dravonix
{
    [DataContract]
    public class ClientPack
    {
        [DataMember]
        public List<CommandItem> Content { get; set; }

        public ClientPack()
        {
            Content = new List<CommandItem>();
        }
    }
}
