// Stand-in for the M2Mqtt library (uPLibrary.Networking.M2Mqtt), written from its callers.
// Only plain TCP is spoken; the callers pass None.
namespace uPLibrary.Networking.M2Mqtt
{
    public enum MqttSslProtocols
    {
        None
    }
}
