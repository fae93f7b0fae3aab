using System;
using System.ServiceModel;
using valderen.Dravonix;

namespace valderen.Hardware
{
    /// <summary>
    /// ClientAP's link to the local hardware service over a named pipe. While the computer sleeps
    /// and for a short time after it wakes, callers leave the service alone.
    /// </summary>
    public class HardwareProxy
    {
        private static HardwareProxy instance = null;
        private static readonly object _accessKey = new object();

        private const string m_csServiceUri = "net.pipe://localhost/valderen/Hardware";
        // The service re-opens the SDK after a resume; calls wait this long.
        private const double m_dResumeLockSeconds = 30.0;

        private ChannelFactory<IonyxHardware> m_factory;
        private IonyxHardware m_channel;
        private bool m_bSuspend;
        private DateTime m_resumeTime;

        private HardwareProxy()
        {
        }

        public static HardwareProxy Instance
        {
            get
            {
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new HardwareProxy();
                    }
                    return instance;
                }
            }
        }

        public IonyxHardware Channel
        {
            get
            {
                lock (_accessKey)
                {
                    return m_channel;
                }
            }
        }

        public bool IsSuspend
        {
            get
            {
                lock (_accessKey)
                {
                    return m_bSuspend;
                }
            }
        }

        public bool IsResumeLock
        {
            get
            {
                lock (_accessKey)
                {
                    return (DateTime.UtcNow - m_resumeTime).TotalSeconds < m_dResumeLockSeconds;
                }
            }
        }

        /// <summary>
        /// True when a channel to the service is open or could be opened (opening fails while no
        /// service listens); a faulted channel is replaced. False while suspended.
        /// </summary>
        public bool CheckValid(bool bLogError = true)
        {
            lock (_accessKey)
            {
                if (m_bSuspend)
                {
                    return false;
                }

                try
                {
                    if (m_channel != null)
                    {
                        CommunicationState state = ((IClientChannel)m_channel).State;
                        if (state == CommunicationState.Faulted || state == CommunicationState.Closed)
                        {
                            _Release();
                        }
                    }

                    if (m_channel == null)
                    {
                        NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                        m_factory = new ChannelFactory<IonyxHardware>(binding, new EndpointAddress(m_csServiceUri));
                        m_channel = m_factory.CreateChannel();
                        ((IClientChannel)m_channel).Open();
                    }
                }
                catch (Exception e)
                {
                    _Release();
                    if (bLogError)
                    {
                        RuntimeLog.Instance.Exception("Connect hardware service error,", e);
                    }
                }

                return m_channel != null;
            }
        }

        public void OnSuspend()
        {
            lock (_accessKey)
            {
                m_bSuspend = true;
                _Release();
            }
            RuntimeLog.Instance.Log(LogStatus.Default, "Hardware proxy suspend.");
        }

        public void OnResume()
        {
            lock (_accessKey)
            {
                m_bSuspend = false;
                m_resumeTime = DateTime.UtcNow;
            }
            RuntimeLog.Instance.Log(LogStatus.Default, "Hardware proxy resume.");
        }

        public void Release()
        {
            lock (_accessKey)
            {
                _Release();
            }
        }

        /// <summary>
        /// Caller holds _accessKey.
        /// </summary>
        private void _Release()
        {
            try
            {
                if (m_channel != null)
                {
                    IClientChannel client = (IClientChannel)m_channel;
                    if (client.State == CommunicationState.Faulted)
                    {
                        client.Abort();
                    }
                    else if (client.State != CommunicationState.Closed)
                    {
                        client.Close();
                    }
                }
                if (m_factory != null)
                {
                    m_factory.Abort();
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Close hardware service error,", e);
            }
            m_channel = null;
            m_factory = null;
        }
    }
}
