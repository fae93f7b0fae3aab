using System;
using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    /// <summary>
    /// Hardware control state a client reports. RelationID is kept by the server only: it marks
    /// a computer waiting for a rule sync (-5) and is not taken over by Update.
    /// </summary>
    [DataContract]
    public class RemoteInfo
    {
        [DataMember]
        public int ComputerID { get; set; }

        [DataMember]
        public int RelationID { get; set; }

        [DataMember]
        public int BuildVersion { get; set; }

        [DataMember]
        public DateTime UpdateTime { get; set; }

        [DataMember]
        public int LCDBrightness { get; set; }

        [DataMember]
        public bool TouchEnable { get; set; }

        [DataMember]
        public bool SpeakerEnable { get; set; }

        [DataMember]
        public bool ReadingLightEnable { get; set; }

        [DataMember]
        public bool LanEnable { get; set; }

        [DataMember]
        public bool WirelessLan1Enable { get; set; }

        [DataMember]
        public bool WirelessLan2Enable { get; set; }

        [DataMember]
        public bool BacklightEnable { get; set; }

        public void Update(RemoteInfo info)
        {
            BuildVersion = info.BuildVersion;
            UpdateTime = info.UpdateTime;
            LCDBrightness = info.LCDBrightness;
            TouchEnable = info.TouchEnable;
            SpeakerEnable = info.SpeakerEnable;
            ReadingLightEnable = info.ReadingLightEnable;
            LanEnable = info.LanEnable;
            WirelessLan1Enable = info.WirelessLan1Enable;
            WirelessLan2Enable = info.WirelessLan2Enable;
            BacklightEnable = info.BacklightEnable;
        }
    }
}
