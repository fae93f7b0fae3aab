using System.Runtime.Serialization;
using valderen.Dravonix.Remote;

namespace CollectPipe.Model
{
    /// <summary>
    /// State of one firmware update as a task reports it and the client window shows it: the text,
    /// the percentage, which kind of update, and whether it has finished and how.
    /// </summary>
    [DataContract]
    public class UpdateProgress
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public int Progress { get; set; }

        [DataMember]
        public UpdateType Target { get; set; }

        [DataMember]
        public bool Finish { get; set; }

        [DataMember]
        public bool Success { get; set; }

        public UpdateProgress()
        {
            Message = string.Empty;
        }

        /// <summary>
        /// A copy the caller may change (e.g. an estimated percentage) without touching the task's
        /// own progress.
        /// </summary>
        public UpdateProgress Clone()
        {
            return (UpdateProgress)MemberwiseClone();
        }
    }
}
