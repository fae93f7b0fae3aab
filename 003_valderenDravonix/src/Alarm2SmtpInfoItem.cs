using System;
using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    /// <summary>
    /// One account's mail settings for alarm mails. UserKey and SendPassword are kept encrypted.
    /// </summary>
    [DataContract]
    public class Alarm2SmtpInfoItem
    {
        [DataMember]
        public int SmtpID { get; set; }

        [DataMember]
        public string UserKey { get; set; }

        [DataMember]
        public int Enable { get; set; }

        [DataMember]
        public string SendAccount { get; set; }

        [DataMember]
        public string SendPassword { get; set; }

        [DataMember]
        public string Server { get; set; }

        [DataMember]
        public int ServerPort { get; set; }

        [DataMember]
        public string Receiver { get; set; }

        [DataMember]
        public int EnableSsl { get; set; }

        [DataMember]
        public int Freq { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public int EnableHistory { get; set; }

        public bool IsIDValid()
        {
            return SmtpID > 0;
        }
    }
}
