using System.ServiceModel;

namespace valderen.Dravonix
{
    [MessageContract]
    public class CheckLogStatus
    {
        [MessageBodyMember]
        public StreamLogStatus Status { get; set; }
    }
}
