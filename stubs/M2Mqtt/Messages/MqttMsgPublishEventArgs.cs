// Stand-in for the M2Mqtt library (uPLibrary.Networking.M2Mqtt), written from its callers.
// What MqttClient.MqttMsgPublishReceived hands to its handlers: the topic and the payload.
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; private set; }
        public byte[] Message { get; private set; }
    }
}
