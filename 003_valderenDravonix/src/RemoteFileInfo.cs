using System.IO;
using System.ServiceModel;

namespace valderen.Dravonix
{
    /// <summary>
    /// File transfer message of the Stream service. The binding is streamed, so the file stream
    /// is the only body member and every other value travels in a header.
    /// </summary>
    [MessageContract]
    public class RemoteFileInfo
    {
        [MessageHeader(MustUnderstand = true)]
        public string FileName { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public long Length { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string Checksum { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string Version { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public int ComputerID { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public AccountSession session { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream FileByteStream { get; set; }

        /// <summary>
        /// A file was found and named; error replies carry no file name.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(FileName);
        }
    }
}
