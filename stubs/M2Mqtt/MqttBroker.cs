// Stand-in for the M2Mqtt library (uPLibrary.Networking.M2Mqtt), written from its callers.
// A small MQTT 3.1.1 broker over plain TCP (no TLS): CONNECT/CONNACK, PUBLISH QoS 0/1 with PUBACK,
// SUBSCRIBE/SUBACK with '+'/'#' filters, retained messages, PINGREQ/PINGRESP, DISCONNECT.
// Deliveries use the lower of the published and granted QoS (at most 1); nothing is resent.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Communication;

namespace uPLibrary.Networking.M2Mqtt
{
    public class MqttBroker
    {
        private MqttTcpCommunicationLayer m_commLayer;
        private readonly List<Session> m_vSession = new List<Session>();
        private readonly Dictionary<string, byte[]> m_vRetained = new Dictionary<string, byte[]>();

        public MqttBroker(MqttTcpCommunicationLayer commLayer, MqttSettings settings)
        {
            m_commLayer = commLayer;
        }

        public void Start()
        {
            m_commLayer.Start(OnClientConnected);
        }

        // Closes the listener and every client connection.
        public void Stop()
        {
            m_commLayer.Stop();
            lock (m_vSession)
            {
                foreach (Session session in m_vSession)
                {
                    session.Close();
                }
                m_vSession.Clear();
            }
        }

        private void OnClientConnected(TcpClient client)
        {
            Session session = new Session(client);
            lock (m_vSession)
            {
                m_vSession.Add(session);
            }
            Thread thread = new Thread(() => Serve(session));
            thread.IsBackground = true;
            thread.Start();
        }

        //-----One thread per client connection----
        private void Serve(Session session)
        {
            try
            {
                byte header;
                byte[] body;
                while (MqttPacket.Read(session.Stream, out header, out body))
                {
                    int pos = 0;
                    switch (header & 0xF0)
                    {
                        case MqttPacket.CONNECT:
                            MqttPacket.ReadString(body, ref pos); // protocol name
                            pos += 4; // level, flags, keep alive
                            session.ClientId = MqttPacket.ReadString(body, ref pos);
                            lock (m_vSession)
                            {
                                // A new connection with the same client id takes over the old one (an empty id is always new).
                                Predicate<Session> old = s => s != session && s.ClientId == session.ClientId && s.ClientId.Length > 0;
                                m_vSession.FindAll(old).ForEach(s => s.Close());
                                m_vSession.RemoveAll(old);
                            }
                            session.Send(MqttPacket.CONNACK, new byte[] { 0, 0 });
                            break;

                        case MqttPacket.PUBLISH:
                            string topic = MqttPacket.ReadString(body, ref pos);
                            int qos = Math.Min((header >> 1) & 3, 1);
                            if (qos > 0)
                            {
                                session.Send(MqttPacket.PUBACK, MqttPacket.UShort(MqttPacket.ReadUShort(body, ref pos)));
                            }
                            byte[] message = new byte[body.Length - pos];
                            Array.Copy(body, pos, message, 0, message.Length);
                            if ((header & 1) != 0)
                            {
                                lock (m_vRetained)
                                {
                                    if (message.Length == 0)
                                    {
                                        m_vRetained.Remove(topic);
                                    }
                                    else
                                    {
                                        m_vRetained[topic] = message;
                                    }
                                }
                            }
                            Route(topic, message, qos);
                            break;

                        case MqttPacket.SUBSCRIBE & 0xF0:
                            int id = MqttPacket.ReadUShort(body, ref pos);
                            List<string> vFilter = new List<string>();
                            List<byte> vGranted = new List<byte>();
                            while (pos < body.Length)
                            {
                                string filter = MqttPacket.ReadString(body, ref pos);
                                byte granted = Math.Min(body[pos++], (byte)1);
                                session.Subscribe(filter, granted);
                                vFilter.Add(filter);
                                vGranted.Add(granted);
                            }
                            session.Send(MqttPacket.SUBACK, MqttPacket.Join(MqttPacket.UShort(id), vGranted.ToArray()));
                            lock (m_vRetained)
                            {
                                foreach (KeyValuePair<string, byte[]> retained in m_vRetained)
                                {
                                    int grantedQos = session.GrantedQos(retained.Key, vFilter);
                                    if (grantedQos >= 0)
                                    {
                                        session.Publish(retained.Key, retained.Value, (byte)grantedQos, true);
                                    }
                                }
                            }
                            break;

                        case MqttPacket.PINGREQ:
                            session.Send(MqttPacket.PINGRESP, new byte[0]);
                            break;

                        case MqttPacket.DISCONNECT:
                            return;
                    }
                }
            }
            catch (Exception)
            {
                // connection closed
            }
            finally
            {
                lock (m_vSession)
                {
                    m_vSession.Remove(session);
                }
                session.Close();
            }
        }

        private void Route(string topic, byte[] message, int qos)
        {
            List<Session> vSession;
            lock (m_vSession)
            {
                vSession = new List<Session>(m_vSession);
            }
            foreach (Session session in vSession)
            {
                int granted = session.GrantedQos(topic, null);
                if (session.ClientId != null && granted >= 0)
                {
                    try
                    {
                        session.Publish(topic, message, (byte)Math.Min(qos, granted), false);
                    }
                    catch (Exception)
                    {
                        session.Close();
                    }
                }
            }
        }

        //-----A connected client----
        private class Session
        {
            private readonly TcpClient m_tcpClient;
            private readonly object m_writeKey = new object();
            private readonly Dictionary<string, byte> m_vFilter = new Dictionary<string, byte>();
            private int m_messageId = 0;

            public Session(TcpClient client)
            {
                m_tcpClient = client;
                Stream = client.GetStream();
            }

            public NetworkStream Stream { get; private set; }
            public string ClientId { get; set; }

            public void Send(byte header, byte[] body)
            {
                lock (m_writeKey)
                {
                    MqttPacket.Write(Stream, header, body);
                }
            }

            public void Publish(string topic, byte[] message, byte qos, bool retain)
            {
                lock (m_writeKey)
                {
                    m_messageId = m_messageId % 65535 + 1;
                    MqttPacket.WritePublish(Stream, topic, message, qos, retain, m_messageId);
                }
            }

            public void Subscribe(string filter, byte qos)
            {
                lock (m_vFilter)
                {
                    m_vFilter[filter] = qos;
                }
            }

            // Highest QoS granted by the matching filters (only those in vOnly when given), -1 when none match.
            public int GrantedQos(string topic, List<string> vOnly)
            {
                int granted = -1;
                lock (m_vFilter)
                {
                    foreach (KeyValuePair<string, byte> filter in m_vFilter)
                    {
                        if ((vOnly == null || vOnly.Contains(filter.Key)) && MqttPacket.Match(filter.Key, topic))
                        {
                            granted = Math.Max(granted, filter.Value);
                        }
                    }
                }
                return granted;
            }

            public void Close()
            {
                m_tcpClient.Close();
            }
        }
    }
}
