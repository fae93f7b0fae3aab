// Stand-in for the M2Mqtt library (uPLibrary.Networking.M2Mqtt), written from its callers.
// The broker takes the settings singleton; the stand-in has no settings of its own.
namespace uPLibrary.Networking.M2Mqtt
{
    public class MqttSettings
    {
        private static readonly MqttSettings m_instance = new MqttSettings();

        public static MqttSettings Instance { get { return m_instance; } }

        private MqttSettings()
        {
        }
    }
}
