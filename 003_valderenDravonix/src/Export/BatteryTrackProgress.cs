using System.Runtime.Serialization;

namespace valderen.Dravonix.Export
{
    /// <summary>
    /// Where the battery voltage tracker is, and how far through its current pass in percent.
    /// </summary>
    [DataContract]
    public class BatteryTrackProgress
    {
        [DataMember]
        public BatteryProgressType ProgressStatus { get; set; }
        [DataMember]
        public int Step { get; set; }

        public BatteryTrackProgress()
        {
            ProgressStatus = BatteryProgressType.Default;
        }

        public int GetStep()
        {
            return Step;
        }
    }
}
