using System.ServiceModel;

namespace valderen.Dravonix
{
    [MessageContract]
    public class DownloadDBRequest
    {
        [MessageBodyMember]
        public AccountSession session { get; set; }
    }
}
