using System.ServiceModel;

namespace valderen.Dravonix
{
    [MessageContract]
    public class DownloadRequest
    {
        [MessageBodyMember]
        public int ComputerID { get; set; }

        [MessageBodyMember]
        public string FileName { get; set; }

        [MessageBodyMember]
        public bool DownloadSuccess { get; set; }
    }
}
