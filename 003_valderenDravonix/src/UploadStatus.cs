using System.ServiceModel;

namespace valderen.Dravonix
{
    [MessageContract]
    public class UploadStatus
    {
        [MessageBodyMember]
        public bool Status { get; set; }
    }
}
