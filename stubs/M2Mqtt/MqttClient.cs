// Stand-in for the M2Mqtt library (uPLibrary.Networking.M2Mqtt), written from its callers.
// A small MQTT 3.1.1 client over plain TCP: CONNECT, SUBSCRIBE (waits for SUBACK), PUBLISH QoS 0/1,
// PINGREQ keep-alive, DISCONNECT. The TLS parameters are accepted but not used: no TLS is spoken.
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    public class MqttClient
    {
        public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);

        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;

        private const int KEEP_ALIVE_PERIOD = 60; // seconds
        private const int TIMEOUT = 30000; // milliseconds to wait for CONNACK and SUBACK

        private string m_csBrokerHost;
        private int m_brokerPort;
        private TcpClient m_tcpClient = null;
        private NetworkStream m_stream = null;
        private Timer m_keepAliveTimer = null;
        private readonly object m_writeKey = new object();
        private readonly AutoResetEvent m_subAckEvent = new AutoResetEvent(false);
        private int m_messageId = 0;

        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert, X509Certificate clientCert, MqttSslProtocols sslProtocol)
        {
            m_csBrokerHost = brokerHostName;
            m_brokerPort = brokerPort;
        }

        public bool IsConnected { get; private set; }

        // Connects with a clean session; returns the broker's CONNACK return code (0 = accepted).
        public byte Connect(string clientId)
        {
            m_tcpClient = new TcpClient(m_csBrokerHost, m_brokerPort);
            m_stream = m_tcpClient.GetStream();
            m_stream.ReadTimeout = TIMEOUT;
            Send(MqttPacket.CONNECT, MqttPacket.Join(MqttPacket.String("MQTT"), new byte[] { 4, 0x02 },
                MqttPacket.UShort(KEEP_ALIVE_PERIOD), MqttPacket.String(clientId)));

            byte header;
            byte[] body;
            if (!MqttPacket.Read(m_stream, out header, out body) || header != MqttPacket.CONNACK || body.Length < 2)
            {
                Close();
                throw new IOException("No CONNACK from the MQTT broker.");
            }
            if (body[1] != 0)
            {
                Close();
                return body[1];
            }

            m_stream.ReadTimeout = Timeout.Infinite;
            IsConnected = true;
            Thread thread = new Thread(ReceiveThread);
            thread.IsBackground = true;
            thread.Start();
            m_keepAliveTimer = new Timer(KeepAlive, null, KEEP_ALIVE_PERIOD * 1000, KEEP_ALIVE_PERIOD * 1000);
            return 0;
        }

        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            ushort id = NextMessageId();
            byte[] body = MqttPacket.UShort(id);
            for (int i = 0; i < topics.Length; i++)
            {
                body = MqttPacket.Join(body, MqttPacket.String(topics[i]), new byte[] { qosLevels[i] });
            }
            m_subAckEvent.Reset();
            Send(MqttPacket.SUBSCRIBE, body);
            if (!m_subAckEvent.WaitOne(TIMEOUT))
            {
                throw new IOException("No SUBACK from the MQTT broker.");
            }
            return id;
        }

        // QoS 1 is acknowledged by the broker; nothing is resent.
        public ushort Publish(string topic, byte[] message, byte qosLevel = 0, bool retain = false)
        {
            ushort id = qosLevel > 0 ? NextMessageId() : (ushort)0;
            lock (m_writeKey)
            {
                MqttPacket.WritePublish(m_stream, topic, message, qosLevel, retain, id);
            }
            return id;
        }

        public void Disconnect()
        {
            if (IsConnected)
            {
                Send(MqttPacket.DISCONNECT, new byte[0]);
            }
            Close();
        }

        //-----Receive----
        private void ReceiveThread()
        {
            try
            {
                byte header;
                byte[] body;
                while (MqttPacket.Read(m_stream, out header, out body))
                {
                    if ((header & 0xF0) == MqttPacket.PUBLISH)
                    {
                        int pos = 0;
                        string topic = MqttPacket.ReadString(body, ref pos);
                        if (((header >> 1) & 3) > 0)
                        {
                            Send(MqttPacket.PUBACK, MqttPacket.UShort(MqttPacket.ReadUShort(body, ref pos)));
                        }
                        byte[] message = new byte[body.Length - pos];
                        Array.Copy(body, pos, message, 0, message.Length);
                        MqttMsgPublishEventHandler handler = MqttMsgPublishReceived;
                        if (handler != null)
                        {
                            handler(this, new MqttMsgPublishEventArgs(topic, message));
                        }
                    }
                    else if (header == MqttPacket.SUBACK)
                    {
                        m_subAckEvent.Set();
                    }
                    // PUBACK and PINGRESP need nothing.
                }
            }
            catch (Exception)
            {
                // connection closed
            }
            IsConnected = false;
        }

        //-----Helpers----
        private void KeepAlive(object state)
        {
            try
            {
                Send(MqttPacket.PINGREQ, new byte[0]);
            }
            catch (Exception)
            {
                // the receive thread sees the broken connection
            }
        }

        private void Send(byte header, byte[] body)
        {
            lock (m_writeKey)
            {
                MqttPacket.Write(m_stream, header, body);
            }
        }

        private ushort NextMessageId()
        {
            lock (m_writeKey)
            {
                m_messageId = m_messageId % 65535 + 1;
                return (ushort)m_messageId;
            }
        }

        private void Close()
        {
            IsConnected = false;
            if (m_keepAliveTimer != null)
            {
                m_keepAliveTimer.Dispose();
                m_keepAliveTimer = null;
            }
            if (m_tcpClient != null)
            {
                m_tcpClient.Close();
            }
        }
    }
}
