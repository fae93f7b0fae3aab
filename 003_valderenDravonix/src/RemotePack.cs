using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    /// <summary>
    /// Commands the server hands a client in the reply to its monitor report. It also travels as
    /// JSON (CollectUtil.ConvertRemotePack), which takes the DataMember members only.
    /// </summary>
    [DataContract]
    public class RemotePack
    {
        [DataMember]
        public int ComputerID { get; set; }

        [DataMember]
        public int CommandPackID { get; set; }

        [DataMember]
        public CommandStatus Status { get; set; }

        [DataMember]
        public List<RemoteCommand> Content { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime FinishTime { get; set; }

        [DataMember]
        public string LastCommandKey { get; set; }

        [DataMember]
        public DateTime LastInfoUpdateTime { get; set; }

        [DataMember]
        public DateTime LastConfigTime { get; set; }

        public RemotePack()
        {
            Content = new List<RemoteCommand>();
            LastCommandKey = string.Empty;
        }
    }

    [DataContract]
    public class RemoteCommand
    {
        [DataMember]
        public RemoteCommandType Command { get; set; }

        [DataMember]
        public int Value { get; set; }

        [DataMember]
        public string Content { get; set; }
    }
}
