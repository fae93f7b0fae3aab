/*
 * Keeps one process-wide set of WCF client channels to the server and rebuilds them when they
 * fail. InitialData, Reload and Transfer lead to CheckClient. CheckClient picks the manual or
 * auto-configured host and probes its information service through CheckServerProperty. On success
 * it builds a stream channel plus a collect or system channel, depending on scope.
 * FinishCheckClient then either marks the connection live or starts a background timer. That timer
 * is also started by TakeExecption (via OException), the address-change handler and
 * ResumeFromSuspend, and it retries at widening intervals until a check succeeds or Stop cancels
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading;
using LanguagePack;
using Newtonsoft.Json;
using System.Net.NetworkInformation;

namespace valderen.Dravonix.Task
{
    public class OClient : OTask
    {
        private static OClient instance = null;
        /// <summary>
        /// _networkEventKey serializes the network-event and resume handlers, so a change is
        /// flagged once while NetworkChanged is set. _reloadKey serializes connection attempts, so
        /// a timer tick and a user Reload cannot run CheckClient together.
        /// </summary>
        private static readonly object _networkEventKey = new Object();
        private static readonly object _reloadKey = new Object();

        private OClientStatus m_status;
        private FunctionScope m_scope;
        /// <summary>
        /// The collect, information and system channels are replaced by CheckInfoClient and
        /// CreateScopeClient and nulled by CloseConnection. The locked properties therefore return
        /// null while disconnected.
        /// </summary>
        private IonyxCollect m_CollectClient;
        private IonyxInfomation m_InfoClient;
        private IonyxSystem m_SysClient;
        private IonyxStream m_StreamClient;

        /// <summary>
        /// Receives every failure passed to TakeExecption; its IsBreak result decides whether the
        /// connection is declared broken.
        /// </summary>
        private OException m_exception = new OException();
        /// <summary>
        /// Set when a background check timer is created; CheckServiceTick measures elapsed time
        /// from it to choose the next retry interval.
        /// </summary>
        private DateTime m_exceptionTime;
        private DateTime m_connectTime;
        /// <summary>
        /// Holds the first moment the connection went down. FinishCheckClient resets it to the
        /// default DateTime on each successful connect, so SaveStopTime keeps only the earliest
        /// stop.
        /// </summary>
        private DateTime m_stopTime;
        private Uri m_serviceUri;

        private Timer m_checkTimer;
        private bool m_tickRunning;
        /// <summary>
        /// Seconds before the first timer tick and between later ticks; BackgroundReload later
        /// changes the period to 30, 60 or 1800 seconds.
        /// </summary>
        private int m_checkInterval = 30;
        /// <summary>
        /// Start of the current connect attempt; CreateScopeClient compares against it to enforce
        /// its minimum connect delay.
        /// </summary>
        private DateTime m_checkStartTime;
        private bool m_bStopByUser;
        private bool m_bNetworkChanged;
        /// <summary>
        /// Local IP recorded at the last successful connect and cleared on failure; the
        /// address-change handler compares the current IP against it.
        /// </summary>
        private String m_csConnectedIP = String.Empty;

        /// <summary>
        /// The constructor is private and reached only through Instance, so these static
        /// NetworkChange handlers are attached once.
        /// </summary>
        private OClient()
        {
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
        }

        // Singleton Object
        public static OClient Instance
        {
            get
            {
                // Uses the static lock inherited from OTask, which also guards task status, so
                // creation is serialized with every other locked member.
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new OClient();
                    }
                    return instance;
                }
            }
        }

        public OClientStatus ServiceStatus
        {
            get
            {
                lock (_accessKey)
                {
                    return m_status;
                }
            }
            set
            {
                lock (_accessKey)
                {
                    m_status = value;
                }
            }
        }

        /// <summary>
        /// Set while CheckServiceTick works, so a timer callback that overlaps a slow reload
        /// returns at once instead of starting a second reload.
        /// </summary>
        public bool TickRunning
        {
            get
            {
                lock (_accessKey)
                {
                    return m_tickRunning;
                }
            }
            set
            {
                lock (_accessKey)
                {
                    m_tickRunning = value;
                }
            }
        }

        /// <summary>
        /// Set by Stop and cleared by Reload. While true, _Reload, the network handlers and
        /// ResumeFromSuspend do nothing; InitialData and Transfer connect without checking it.
        /// </summary>
        public bool StopByUser
        {
            get
            {
                lock (_accessKey)
                {
                    return m_bStopByUser;
                }
            }
            set
            {
                lock (_accessKey)
                {
                    m_bStopByUser = value;
                }
            }
        }

        /// <summary>
        /// Raised by the address-change handler and ResumeFromSuspend and cleared at the end of
        /// every FinishCheckClient. While set, further address events are ignored and the next
        /// timer tick reloads on a 30-second period.
        /// </summary>
        public bool NetworkChanged
        {
            get
            {
                lock (_accessKey)
                {
                    return m_bNetworkChanged;
                }
            }
            set
            {
                lock (_accessKey)
                {
                    m_bNetworkChanged = value;
                }
            }
        }
        
        /// <summary>
        /// Set only for the ClientAP scope, so it stays null for ManagerAP.
        /// </summary>
        public IonyxCollect Collect
        {
            get
            {
                lock (_accessKey)
                {
                    return m_CollectClient;
                }
            }
        }

        public IonyxInfomation Info
        {
            get
            {
                lock (_accessKey)
                {
                    return m_InfoClient;
                }
            }
        }

        public IonyxSystem System
        {
            get
            {
                lock (_accessKey)
                {
                    return m_SysClient;
                }
            }
        }

        public IonyxStream Stream
        {
            get
            {
                lock (_accessKey)
                {
                    return m_StreamClient;
                }
            }
        }

        /// <summary>
        /// For ClientAP this is the collect-service address, for ManagerAP the information-service
        /// address; disconnecting does not clear it.
        /// </summary>
        public Uri ServiceUri
        {
            get
            {
                return m_serviceUri;
            }
        }

        public DateTime ConnectTime
        {
            get
            {
                return m_connectTime;
            }
        }

        public DateTime StopTime
        {
            get
            {
                return m_stopTime;
            }
        }

        /// <summary>
        /// Initial data
        /// </summary>
        public void InitialData(FunctionScope source)
        {
            // The scope must be stored before CheckClient runs, because CheckInfoClient and
            // CreateScopeClient pick binding setup and channels from it.
            lock (_accessKey)
            {
                m_scope = source;
            }

            CheckClient();
        }

        public bool CheckValid()
        {
            bool bRet = false;

            lock (_accessKey)
            {
                if (m_status == OClientStatus.Connected)
                {
                    bRet = true;
                }
            }

            return bRet;
        }

        public void TakeExecption(Exception ex)
        {
            lock (_accessKey)
            {
                m_exception.ReceiveException(ex);

                // IsBreak keeps its last value when a non-qualifying exception arrives. Once true,
                // it causes a break on each later call until a timeout or web error recomputes it.
                if (m_exception.IsBreak)
                {
                    // _Break runs with this lock held and takes it again through BackgroundCheck;
                    // Monitor locks are re-entrant on the same thread, so this does not block.
                    _Break();
                }
            }
        }

        /// <summary>
        /// Marks the connection broken. The retry timer starts only if the network is alive;
        /// otherwise reconnection waits for the address-change handler or ResumeFromSuspend.
        /// </summary>
        private void _Break()
        {
            m_status = OClientStatus.Exception;

            if (CollectUtil.CheckNetworkAlive())
            {
                BackgroundCheck(true);
            }
        }

        /// <summary>
        /// Clears the user stop flag first, because _Reload returns immediately while it is set.
        /// </summary>
        public void Reload()
        {
            StopByUser = false;
            _Reload();
        }

        private void _Reload()
        {
            if (StopByUser)
            {
                return;
            }

            // Channels are closed under the shared lock, but CheckClient runs only under
            // _reloadKey. Property readers are thus not held up for a whole connect, which can
            // include 15-second timeouts and a 3-second sleep.
            lock (_accessKey)
            {
                CloseConnection();
            }

            lock (_reloadKey)
            {
                CheckClient();
            }
        }

        /// <summary>
        /// StopByUser is set before the timer is cancelled, so a tick that reaches _Reload
        /// afterwards returns without reconnecting; the UI is then notified with status Stop.
        /// </summary>
        public void Stop()
        {
            RuntimeLog.Instance.Log(LogStatus.Success, "Stop client connection.");
            StopByUser = true;
            _Stop();
            ResetDeviceRegister();
        }

        /// <summary>
        /// Cancels the retry timer and closes the channels without touching StopByUser, which lets
        /// Transfer drop the current server and still connect to the next one.
        /// </summary>
        private void _Stop()
        {
            BackgroundCheck(false);

            lock (_accessKey)
            {
                m_status = OClientStatus.Stop;
                CloseConnection();
            }
        }

        /// <summary>
        /// The old URL and port are kept so a failed probe can restore them and reconnect to the
        /// previous server. Only a successful switch forces manual mode and saves the config.
        /// FinishCheckClient runs either way, so if neither server answers, the retry timer starts.
        /// The result reports only whether the new server answered.
        /// </summary>
        public bool Transfer(String csUrl, String csPort)
        {
            bool bRet = false;

            _Stop();

            String csOldURL = Config.Instance.Data.ServerURL;
            int iOldPort = Config.Instance.Data.ServerPort;

            Config.Instance.Data.ServerURL = csUrl;
            Config.Instance.Data.ConvertPort(false, csPort);

            if (!UseConfigHost(true))
            {
                Config.Instance.Data.ServerURL = csOldURL;
                Config.Instance.Data.ServerPort = iOldPort;
                // The result of reconnecting to the old server is not checked here;
                // FinishCheckClient reads ServiceStatus to decide.
                UseConfigHost(true);
                RuntimeLog.Instance.Log(LogStatus.Warning, String.Format("Transfer new server error [{0}:{1}], revert to old server address.", csUrl, csPort));
            }
            else
            {
                Config.Instance.Data.ConnectManually = true;
                Config.Instance.Save();
                bRet = true;
                RuntimeLog.Instance.Log(LogStatus.Success, String.Format("Transfer to new server [{0}:{1}].", csUrl, csPort));
            }

            FinishCheckClient();
            return bRet;
        }

        /// <summary>
        /// Runs a UDP WS-Discovery probe for up to 10 seconds and returns the information-service
        /// addresses found. An address whose host equals the local IP is moved to the front; for
        /// example, found [A, L, B] with L local gives [L, A, B]. Failures are logged and the list
        /// gathered so far is returned.
        /// </summary>
        public List<Uri> SearchServiceUri()
        {
            List<Uri> vRet = new List<Uri>();

            try
            {
                // Search ServiceUri in current subnet
                DiscoveryClient discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());
                FindCriteria findCriteria = new FindCriteria(typeof(IonyxInfomation));
                findCriteria.Duration = TimeSpan.FromSeconds(10);
                FindResponse findResponse = discoveryClient.Find(findCriteria);

                String local = CollectUtil.LocalIPAddress();
                Uri localUri = null;

                foreach (EndpointDiscoveryMetadata endpointMeta in findResponse.Endpoints)
                {
                    Uri uri = endpointMeta.Address.Uri;

                    if (uri.Host.ToString() == local)
                    {
                        localUri = uri;
                    }
                    else
                    {
                        vRet.Add(uri);
                    }
                }

                if (localUri != null)
                {
                    vRet.Insert(0, localUri);
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Search service error,", e);
            }

            return vRet;
        }

        /// <summary>
        /// Called with the shared lock held. Closes and nulls the collect, information and system
        /// channels, and records the stop time only if none is recorded yet.
        /// </summary>
        private void CloseConnection()
        {
            if (m_CollectClient != null)
            {
                CloseConnection((IClientChannel)m_CollectClient);
                m_CollectClient = null;
            }

            if (m_InfoClient != null)
            {
                CloseConnection((IClientChannel)m_InfoClient);
                m_InfoClient = null;
            }

            if (m_SysClient != null)
            {
                CloseConnection((IClientChannel)m_SysClient);
                m_SysClient = null;
            }

            SaveStopTime(DateTime.UtcNow);
        }

        /// <summary>
        /// Close on a faulted channel throws, so faulted channels are aborted and other non-closed
        /// ones are closed normally. Errors are logged and swallowed so one failing channel does
        /// not stop the rest from closing.
        /// </summary>
        private void CloseConnection(IClientChannel client)
        {
            try
            {
                if (client.State == CommunicationState.Faulted)
                {
                    client.Abort();
                }
                else if(client.State != CommunicationState.Closed)
                {
                    client.Close();
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Close service connection error,", e);
            }
        }

        /// <summary>
        /// The no-network branch sets NoNetwork and Finish. When neither a manual nor an auto URL
        /// exists, it sets WaitConfig and returns without starting the retry timer. Success is
        /// signalled only by CreateScopeClient setting ServiceStatus to Connected, which
        /// FinishCheckClient then checks.
        /// </summary>
        private void CheckClient()
        {
            Status = OTaskStatus.Running;

            if (CollectUtil.CheckNetworkAlive())
            {
                if (String.IsNullOrEmpty(Config.Instance.Data.AutoServerURL) && 
                    String.IsNullOrEmpty(Config.Instance.Data.ServerURL))
                {
                    ServiceStatus = OClientStatus.WaitConfig;
                    return;
                }

                // With no auto URL, UseSearchUri would have nothing to probe, so manual mode is
                // switched on; the change is made in memory only here.
                if (!Config.Instance.Data.ConnectManually && String.IsNullOrEmpty(Config.Instance.Data.AutoServerURL))
                {
                    Config.Instance.Data.ConnectManually = true;
                }

                m_checkStartTime = DateTime.UtcNow;
                // StartConnect remains if the probe fails, and FinishCheckClient then turns it
                // into NoConnection.
                ServiceStatus = OClientStatus.StartConnect;

                if (Config.Instance.Data.ConnectManually)
                {
                    UseConfigHost(true);
                }
                else
                {
                    UseSearchUri();
                }

                FinishCheckClient();
            }
            else
            {
                ServiceStatus = OClientStatus.NoNetwork;
                Status = OTaskStatus.Finish;
            }
        }

        /// <summary>
        /// On success it cancels the retry timer, stamps the connect time, clears the stop time so
        /// the next drop is recorded, notifies the UI and records the local IP. On failure it sets
        /// NoConnection and starts the timer; that call does nothing if a timer already runs, so a
        /// reload made from a tick keeps the existing timer and its period.
        /// </summary>
        private void FinishCheckClient()
        {
            if (ServiceStatus == OClientStatus.Connected)
            {
                if (m_serviceUri != null)
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, "Check service success, uri: " + m_serviceUri.ToString());
                }
                BackgroundCheck(false);
                m_connectTime = DateTime.UtcNow;
                m_stopTime = new DateTime();
                ResetDeviceRegister();
                m_csConnectedIP = CollectUtil.LocalIPAddress();
            }
            else
            {
                m_csConnectedIP = String.Empty;
                ServiceStatus = OClientStatus.NoConnection;
                BackgroundCheck(true);
            }

            NetworkChanged = false;
        }

        /// <summary>
        /// Calls the UI dispatcher with this client only when both the dispatcher and this task's
        /// TaskFinalize callback are set.
        /// </summary>
        private void ResetDeviceRegister()
        {
            if (TaskAgent.Instance.ResponseUI != null && TaskFinalize != null)
            {
                TaskAgent.Instance.ResponseUI(this);
            }
        }

        /// <summary>
        /// Builds an http URI with path valderen/InformationService from the primary or backup host
        /// and port, then probes it. A missing URL or non-positive port skips the probe and returns
        /// false. Exceptions from building the URI or connecting are swallowed as failure.
        /// </summary>
        private bool UseConfigHost(bool bPrimary)
        {
            bool bRet = false;
            string csURL = string.Empty;
            int iPort = 0;

            if (bPrimary)
            {
                if (!String.IsNullOrEmpty(Config.Instance.Data.ServerURL) && Config.Instance.Data.ServerPort > 0)
                {
                    csURL = Config.Instance.Data.ServerURL;
                    iPort = Config.Instance.Data.ServerPort;
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(Config.Instance.Data.ServerBackupURL) && Config.Instance.Data.ServerBackupPort > 0)
                {
                    csURL = Config.Instance.Data.ServerBackupURL;
                    iPort = Config.Instance.Data.ServerBackupPort;
                }
            }

            try
            {
                if (!String.IsNullOrEmpty(csURL) && iPort > 0)
                {
                    UriBuilder ub = new UriBuilder("http", csURL, iPort, "valderen/InformationService");

                    if (CheckInfoClient(ub.Uri))
                    {
                        bRet = true;
                    }
                }
            }
            catch (Exception)
            { }

            return bRet;
        }

        /// <summary>
        /// Probes the stored AutoServerURL and AutoServerPort the same way UseConfigHost probes the
        /// manual host; no network search happens here.
        /// </summary>
        private bool UseSearchUri()
        {
            bool bRet = false;
            String csURL = string.Empty;
            int iPort = 0;

            if (!String.IsNullOrEmpty(Config.Instance.Data.AutoServerURL) && Config.Instance.Data.AutoServerPort > 0)
            {
                csURL = Config.Instance.Data.AutoServerURL;
                iPort = Config.Instance.Data.AutoServerPort;
            }

            try
            {
                if (!String.IsNullOrEmpty(csURL) && iPort > 0)
                {
                    UriBuilder ub = new UriBuilder("http", csURL, iPort, "valderen/InformationService");
                    
                    if (CheckInfoClient(ub.Uri))
                    {
                        bRet = true;
                    }
                }
            }
            catch (Exception)
            { }

            return bRet;
        }

        /// <summary>
        /// Creates an unsecured HTTP information channel with 15-second send and open timeouts;
        /// ManagerAP also gets the query buffer setup. The channel is kept only if
        /// CheckServerProperty accepts the server, and then CreateScopeClient builds the other
        /// channels on the same host and port.
        /// </summary>
        private bool CheckInfoClient(Uri uri)
        {
            bool bRet = false;

            // Use BasicHttpBinding as transport
            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.None);
            binding.SendTimeout = new TimeSpan(0, 0, 15);
            binding.OpenTimeout = new TimeSpan(0, 0, 15);
            if (m_scope == FunctionScope.ManagerAP)
            {
                CollectUtil.SetupInformationBinding(binding, Config.Instance.Data.QueryBufferSize);
            }

            ChannelFactory<IonyxInfomation> endFactory = new ChannelFactory<IonyxInfomation>(binding);
            EndpointAddress endAddr = new EndpointAddress(uri);
            IonyxInfomation client = endFactory.CreateChannel(endAddr);

            if (CheckServerProperty(client))
            {
                m_InfoClient = client;
                CreateScopeClient(uri);
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Returns true when the queried property is valid, or, for servers lacking that operation,
        /// when the database check passes. Config's ServerProperty is overwritten on every call:
        /// with the queried value, with the fixed fallback version, or with a default
        /// ServerProperty after any other exception.
        /// </summary>
        public bool CheckServerProperty(IonyxInfomation infoClient)
        {
            bool bRet = false;
            ServerProperty srv = new ServerProperty();

            try
            { 
                srv = infoClient.QueryServerProperty();

                if (srv.IsValid())
                {
                    bRet = true;
                    RuntimeLog.Instance.Log(LogStatus.Success, "Query server build version: " + srv.GetVersion());
                }
            }
            catch(ActionNotSupportedException ex)
            {
                // Servers of version 1.0.70 do not support QueryServerProperty,
                // so only the database connection is checked.
                RuntimeLog.Instance.Exception("Query server property not support,", ex);

                if (infoClient.CheckDatabase())
                {
                    bRet = true;
                }

                // Such an old server gets version 1.0.70 as its property,
                // so that functions depending on it are restricted.
                srv.Major = 1;
                srv.Minor = 0;
                srv.Build = 70;
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("CheckServerProperty error,", e);
            }

            Config.Instance.Data.ServerProperty = srv;

            return bRet;
        }

        /// <summary>
        /// Derives sibling service addresses from the information URI's host and port. ClientAP
        /// gets a collect channel and ManagerAP a system channel, and every scope gets a stream
        /// channel. Only after that are task status Finish and ServiceStatus Connected set, and
        /// FinishCheckClient treats that status as the success signal.
        /// </summary>
        private void CreateScopeClient(Uri uri)
        {
            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.None);
            binding.SendTimeout = new TimeSpan(0, 0, 15);
            binding.OpenTimeout = new TimeSpan(0, 0, 15);

            if (m_scope == FunctionScope.ClientAP)
            {
                UriBuilder collectUri = new UriBuilder("http", uri.Host, uri.Port, "valderen/CollectService");
                ChannelFactory<IonyxCollect> collectFactory = new ChannelFactory<IonyxCollect>(binding);
                EndpointAddress collect = new EndpointAddress(collectUri.Uri);
                m_CollectClient = collectFactory.CreateChannel(collect);
                m_serviceUri = collectUri.Uri;
            }
            else if (m_scope == FunctionScope.ManagerAP)
            {
                UriBuilder systemUri = new UriBuilder("http", uri.Host, uri.Port, "valderen/SystemService");
                ChannelFactory<IonyxSystem> systemFactory = new ChannelFactory<IonyxSystem>(binding);
                EndpointAddress system = new EndpointAddress(systemUri.Uri);
                m_SysClient = systemFactory.CreateChannel(system);
                m_serviceUri = uri;
            }

            CollectUtil.SetupStreamBinding(binding);
            UriBuilder streamUri = new UriBuilder("http", uri.Host, uri.Port, "valderen/StreamService");
            ChannelFactory<IonyxStream> streamFactory = new ChannelFactory<IonyxStream>(binding);
            EndpointAddress stream = new EndpointAddress(streamUri.Uri);
            m_StreamClient = streamFactory.CreateChannel(stream);

            // Measured from m_checkStartTime. For example, if the probe answers 1 second after
            // CheckClient started, the full 3 seconds are still slept, so Connected appears about
            // 4 seconds after the start.
            if ((DateTime.UtcNow - m_checkStartTime).TotalSeconds < 3)
            {
                Thread.Sleep(3000); // sleep 3 second, allow thread to connect server
            }

            Status = OTaskStatus.Finish;
            ServiceStatus = OClientStatus.Connected;
        }

        /// <summary>
        /// Discovers information services over UDP for up to 10 seconds, writes the chosen primary
        /// and backup addresses into the config, saves it and probes the primary. Errors are logged
        /// and give false.
        /// </summary>
        private bool SearchService()
        {
            bool bRet = false;

            try
            {
                // Search ServiceUri in current subnet
                DiscoveryClient discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());
                FindCriteria findCriteria = new FindCriteria(typeof(IonyxInfomation));
                findCriteria.Duration = TimeSpan.FromSeconds(10);
                FindResponse findResponse = discoveryClient.Find(findCriteria);
                Uri uri = null;

                if (findResponse.Endpoints.Count == 1)
                {
                    uri = findResponse.Endpoints[0].Address.Uri;
                    UpdateFindResult(uri, true);
                }
                else if (findResponse.Endpoints.Count > 1)
                {
                    // A host equal to the local IP becomes primary and the first other endpoint
                    // the backup. Without a local match, the first two others become primary and
                    // backup. For example, [A, L, B] gives primary L and backup A, while [A, B, C]
                    // gives primary A and backup B.
                    String local = CollectUtil.LocalIPAddress();
                    List<Uri> uris = new List<Uri>();
                    Uri otherBase = null;

                    foreach (EndpointDiscoveryMetadata endpointMeta in findResponse.Endpoints)
                    {
                        Uri endpointUri = endpointMeta.Address.Uri;

                        if (endpointUri.Host.ToString() == local)
                        {
                            uri = endpointUri;
                        }
                        else
                        {
                            uris.Add(endpointUri);
                        }
                    }

                    // Other server
                    if (uris.Count > 0)
                    {
                        if (uri != null)
                        {
                            otherBase = uris[0];
                        }
                        else
                        {
                            uri = uris[0];
                            if (uris.Count > 1)
                            {
                                otherBase = uris[1];
                            }
                        }
                    }

                    if (uri != null)
                    {
                        UpdateFindResult(uri, true);
                    }

                    if (otherBase != null)
                    {
                        UpdateFindResult(otherBase, false);
                    }
                }

                // Save server URL
                Config.Instance.Save();

                // When nothing was found, uri is still null, so the config was saved without
                // changes and the method returns false without probing.
                if (uri != null && CheckInfoClient(uri))
                {
                    bRet = true;
                } 
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Search service error,", e);
            }

            return bRet;
        }

        /// <summary>
        /// A found address that already matches the primary or backup entry is left alone for
        /// ClientAP, so discovery cannot swap the two; ManagerAP always overwrites the requested
        /// slot. For example, with primary A:1 and backup B:2, finding B:2 as primary keeps A:1 for
        /// ClientAP but writes B:2 for ManagerAP.
        /// </summary>
        private void UpdateFindResult(Uri uri, bool bPrimary)
        {
            bool bChanged = true;

            if (Config.Instance.Data.ServerURL == uri.Host && Config.Instance.Data.ServerPort == uri.Port)
            {
                bChanged = false;
            }
            else if (Config.Instance.Data.ServerBackupURL == uri.Host && Config.Instance.Data.ServerBackupPort == uri.Port)
            {
                bChanged = false;
            }

            if (bChanged || m_scope == FunctionScope.ManagerAP)
            {
                if (bPrimary)
                {
                    Config.Instance.Data.ServerURL = uri.Host;
                    Config.Instance.Data.ServerPort = uri.Port;
                }
                else
                {
                    Config.Instance.Data.ServerBackupURL = uri.Host;
                    Config.Instance.Data.ServerBackupPort = uri.Port;
                }
            }
        }

        /// <summary>
        /// Ticks 0 is the default DateTime restored by FinishCheckClient on connect, so only the
        /// first stop after a connect is kept and later failures do not move it.
        /// </summary>
        private void SaveStopTime(DateTime time)
        {
            if (m_stopTime.Ticks == 0)
            {
                m_stopTime = time;
            }
        }

        /// <summary>
        /// Starting returns early if a timer exists, leaving m_exceptionTime untouched so the
        /// offline clock keeps counting from the first failure. A new timer first fires after
        /// m_checkInterval seconds and repeats at that period until BackgroundReload changes it.
        /// Stopping disposes and clears the timer.
        /// </summary>
        private void BackgroundCheck(bool bStart)
        {
            lock (_accessKey)
            {
                if (bStart)
                {
                    if (m_checkTimer != null)
                    {
                        return;
                    }

                    m_exceptionTime = DateTime.UtcNow;
                    SaveStopTime(m_exceptionTime);
                    m_checkTimer = new Timer(new TimerCallback(CheckServiceTick), null,
                                            m_checkInterval * 1000, m_checkInterval * 1000);
                }
                else
                {
                    if (m_checkTimer != null)
                    {
                        m_checkTimer.Dispose();
                        m_checkTimer = null;
                    }
                }
            }
        }

        /// <summary>
        /// After a network change it reloads on a 30-second period. Within 90 seconds, with an
        /// information channel and a live network, it only calls CheckDatabase and on success marks
        /// Connected and stops the timer without rebuilding channels. Up to 6 minutes it reloads
        /// every 60 seconds, and after that every 1800. For example, a failure at 0 s gives quick
        /// checks at 30 and 60 s, a reload near 90 s, then one about every minute.
        /// </summary>
        private void CheckServiceTick(object state)
        {
            if (TickRunning)
            {
                return;
            }
            TickRunning = true;

            TimeSpan duration = DateTime.UtcNow - m_exceptionTime;

            if (NetworkChanged)
            {
                BackgroundReload(30);
            }
            else if (duration.TotalSeconds < 90 && m_InfoClient != null && CollectUtil.CheckNetworkAlive())
            {
                // Check connection with short cut
                try
                {
                    if (m_InfoClient.CheckDatabase())
                    {
                        ServiceStatus = OClientStatus.Connected;
                        BackgroundCheck(false);
                        RuntimeLog.Instance.Log(LogStatus.Success, "Check service success after offline event, second: " + duration.TotalSeconds.ToString());
                    }
                }
                catch (Exception e)
                {
                    RuntimeLog.Instance.Exception("Background check service timer error,", e);
                }
            }
            else if (duration.TotalMinutes < 6)
            {
                BackgroundReload(60);
            }
            else
            {
                BackgroundReload(1800);
            }

            TickRunning = false;
        }

        /// <summary>
        /// Change resets the due time as well, so the next tick is a full period away. If the timer
        /// is already gone, nothing is reloaded. The reload itself runs outside the shared lock and
        /// is skipped by _Reload after a user stop.
        /// </summary>
        private void BackgroundReload(int second)
        {
            lock (_accessKey)
            {
                if (m_checkTimer == null)
                {
                    return;
                }
                m_checkTimer.Change(second * 1000, second * 1000);
            }

            if (ServiceStatus != OClientStatus.NoNetwork)
            {
                RuntimeLog.Instance.Log(LogStatus.Warning, "Service connect error, reload again.");
            }
            _Reload();
        }

        /// <summary>
        /// Valid when the host for the current mode, manual or auto, has a URL and a positive port;
        /// the handlers use this to ignore events before a server is configured.
        /// </summary>
        private bool CheckServerSetting()
        {
            bool bValid = false;

            if (Config.Instance.Data.ConnectManually)
            {
                if (!string.IsNullOrEmpty(Config.Instance.Data.ServerURL) && Config.Instance.Data.ServerPort > 0)
                {
                    bValid = true;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(Config.Instance.Data.AutoServerURL) && Config.Instance.Data.AutoServerPort > 0)
                {
                    bValid = true;
                }
            }

            return bValid;
        }

        /// <summary>
        /// While NetworkChanged is set, further events return early, so one change is handled once.
        /// It triggers when the network is down or the local IP differs from the one recorded at
        /// the last connect; triggering ensures the timer runs, and its next tick reloads.
        /// </summary>
        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            // Not config
            if (!CheckServerSetting())
            {
                return;
            }

            if (StopByUser)
            {
                RuntimeLog.Instance.Log(LogStatus.Warning, "Detect network address changed, but user stop connect.");
                return;
            }

            lock (_networkEventKey)
            {
                try
                {
                    if (NetworkChanged)
                    {
                        return;
                    }

                    bool bTrigger = false;

                    if (!CollectUtil.CheckNetworkAlive())
                    {
                        RuntimeLog.Instance.Log(LogStatus.Warning, "Detect network address changed.");
                        bTrigger = true;
                    }
                    else if (CollectUtil.LocalIPAddress() != m_csConnectedIP)
                    {
                        RuntimeLog.Instance.Log(LogStatus.Warning, "Detect network address changed, IP changed.");
                        bTrigger = true;
                    }

                    if (bTrigger)
                    {
                        NetworkChanged = true;
                        ServiceStatus = OClientStatus.NetworkChanged;
                        BackgroundCheck(true);
                    }
                }
                catch (Exception ex)
                {
                    RuntimeLog.Instance.Exception("Detect network address changed error,", ex);
                }
            }
        }

        /// <summary>
        /// Acts only when availability is lost: it sets NoNetwork and task status Finish, then
        /// notifies the UI outside the lock. Regained availability is not handled here.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // Not config
            if (!CheckServerSetting())
            {
                return;
            }

            if (StopByUser)
            {
                RuntimeLog.Instance.Log(LogStatus.Warning, "Detect network available changed, but user stop connect.");
                return;
            }

            bool bTrigger = false;

            lock (_networkEventKey)
            {
                if (!e.IsAvailable)
                {
                    try
                    {
                        RuntimeLog.Instance.Log(LogStatus.Warning, "Detect network not available.");
                        ServiceStatus = OClientStatus.NoNetwork;
                        Status = OTaskStatus.Finish;
                        bTrigger = true;
                    }
                    catch (Exception ex)
                    {
                        RuntimeLog.Instance.Exception("Detect network not available error,", ex);
                    }
                }
            }

            if (bTrigger)
            {
                ResetDeviceRegister();
            }
        }
        
        /// <summary>
        /// Treats a resume as a network change without checking the address. It sets NoNetwork,
        /// raises NetworkChanged and ensures the timer runs, so a newly started timer reloads on
        /// its first tick 30 seconds later.
        /// </summary>
        public void ResumeFromSuspend()
        {
            // Not config
            if (!CheckServerSetting())
            {
                return;
            }

            if (StopByUser)
            {
                RuntimeLog.Instance.Log(LogStatus.Warning, "Detect resume from suspend, but user stop connect.");
                return;
            }

            lock (_networkEventKey)
            {
                ServiceStatus = OClientStatus.NoNetwork;
                NetworkChanged = true;
                BackgroundCheck(true);
            }
        }

        /// <summary>
        /// A standalone probe for a candidate server. It builds its own information channel, leaves
        /// the stored channels, config and status untouched, and returns true only for a valid
        /// server property. An unparsable port gives false. Unlike CheckServerProperty there is no
        /// database-check fallback, so a server lacking QueryServerProperty ends in the general
        /// catch and gives false.
        /// </summary>
        public bool TryConnectServerURL(String csURL, String csPort)
        {
            bool bRet = false;

            try
            {
                int iPort = 5647;

                if (int.TryParse(csPort, out iPort))
                {
                    UriBuilder ub = new UriBuilder("http", csURL, iPort, "valderen/InformationService");

                    // Use BasicHttpBinding as transport
                    BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.None);
                    binding.SendTimeout = new TimeSpan(0, 0, 15);
                    binding.OpenTimeout = new TimeSpan(0, 0, 15);

                    ChannelFactory<IonyxInfomation> endFactory = new ChannelFactory<IonyxInfomation>(binding);
                    EndpointAddress endAddr = new EndpointAddress(ub.Uri);
                    IonyxInfomation client = endFactory.CreateChannel(endAddr);
                    ServerProperty srv = new ServerProperty();

                    srv = client.QueryServerProperty();

                    if (srv.IsValid())
                    {
                        RuntimeLog.Instance.Log(LogStatus.Success, "Try connect to server, build version: " + srv.GetVersion());
                        bRet = true;
                    }
                }
            }
            catch (Exception e)
            { 
                RuntimeLog.Instance.Exception("TryConnectServerURL error,", e);
            }

            return bRet;
        }

        /// <summary>
        /// ManagerAP only: builds a separate information channel to the configured primary host,
        /// with 2-minute timeouts and the query buffer setup. The channel is returned to the caller
        /// and not stored in this singleton. CheckServerProperty also refreshes Config's
        /// ServerProperty as a side effect. Returns null for other scopes or a rejected server.
        /// </summary>
        public IonyxInfomation CreateExportClient()
        {
            if (m_scope != FunctionScope.ManagerAP)
            {
                return null;
            }

            UriBuilder ub = new UriBuilder("http", Config.Instance.Data.ServerURL, Config.Instance.Data.ServerPort, "valderen/InformationService");

            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.None);
            CollectUtil.SetupInformationBinding(binding, Config.Instance.Data.QueryBufferSize);
            binding.SendTimeout = new TimeSpan(0, 2, 0);
            binding.OpenTimeout = new TimeSpan(0, 2, 0);

            ChannelFactory<IonyxInfomation> endFactory = new ChannelFactory<IonyxInfomation>(binding);
            EndpointAddress endAddr = new EndpointAddress(ub.Uri);
            IonyxInfomation client = endFactory.CreateChannel(endAddr);

            if (CheckServerProperty(client))
            {
                return client;
            }

            return null;
        }
    }

    // If repeated timeout or error events are found, break connection immediately
    internal class OException
    {
        /// <summary>
        /// The tracker's limits are set in the constructor; its IsRepeated result decides whether
        /// qualifying failures come often enough to break the connection.
        /// </summary>
        private EventTrack m_timeoutTracker;
        private bool m_bBreak;

        public bool IsBreak
        {
            get
            {
                return m_bBreak;
            }
        }
        
        public OException()
        {
            m_timeoutTracker = new EventTrack();
            m_timeoutTracker.SetMaxCount(4);
            m_timeoutTracker.SetTimeLimit(1.5);
        }
        
        /// <summary>
        /// Only the inner exception is inspected. A wrapped TimeoutException or WebException counts
        /// toward the tracker, while anything else, including those types passed unwrapped, leaves
        /// IsBreak unchanged.
        /// </summary>
        public void ReceiveException(Exception ex)
        {
            if (ex.InnerException is TimeoutException || ex.InnerException is WebException)
            {
                m_bBreak = m_timeoutTracker.IsRepeated();
            }
        }
    }
}
