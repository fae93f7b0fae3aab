using valderen.Dravonix;

namespace ManagerAP.Alarm
{
    /// <summary>
    /// One enabled alarm category of the type panel, in the order of the user's column settings.
    /// </summary>
    public class AlarmTypeInfo
    {
        public AlarmGroupType AlertType { get; set; }
    }
}
