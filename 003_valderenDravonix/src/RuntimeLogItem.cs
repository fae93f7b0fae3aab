using System;
using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    /// <summary>
    /// One entry of the runtime log. Time, Status and Message travel to the manager through
    /// IonyxInfomation.QueryServerLog.
    /// </summary>
    [DataContract]
    public class RuntimeLogItem
    {
        [DataMember]
        public DateTime Time { get; set; }
        [DataMember]
        public LogStatus Status { get; set; }
        [DataMember]
        public string Message { get; set; }

        public string DisplayTime
        {
            get { return Time.ToString("yyyy/MM/dd HH:mm:ss"); }
        }

        public string DisplayStatus
        {
            get { return Status.ToString(); }
        }

        public RuntimeLogItem()
        {
            Message = string.Empty;
        }
    }
}
