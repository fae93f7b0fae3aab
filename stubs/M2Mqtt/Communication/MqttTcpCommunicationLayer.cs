// Stand-in for the M2Mqtt library (uPLibrary.Networking.M2Mqtt), written from its callers.
// Plain TCP listener of the broker (no TLS): accepts connections on the port and hands them to the broker.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace uPLibrary.Networking.M2Mqtt.Communication
{
    public class MqttTcpCommunicationLayer
    {
        private TcpListener m_listener = null;

        public MqttTcpCommunicationLayer(int port)
        {
            Port = port;
        }

        public int Port { get; private set; }

        internal void Start(Action<TcpClient> clientConnected)
        {
            m_listener = new TcpListener(IPAddress.Any, Port);
            m_listener.Start();
            TcpListener listener = m_listener;
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return; // listener stopped
                    }
                    clientConnected(client);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        internal void Stop()
        {
            if (m_listener != null)
            {
                m_listener.Stop();
                m_listener = null;
            }
        }
    }
}
