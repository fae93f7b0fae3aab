/*
 * Runs as a Windows service that, on start, exposes four WCF HTTP hosts (system, information,
 * collect and stream) under one server address and port, each on its own path, plus an optional
 * MQTT broker. OnStart waits briefly for the network, fills in a missing server address, and opens
 * the hosts in a fixed order. It then calls the system host as a client over localhost to
 * initialise resources, retrying while that call throws. The host fields and the shared Config
 * singleton are the state OnStart and OnStop share. OnStop first asks the system host to close
 * through the same client path, then closes every host and the broker.
 */
using System;
using System.ServiceProcess;
using System.ServiceModel;
using System.Threading;
using System.Configuration.Install;

using valderen.Dravonix;
using DB = valderen.Dravonix.DB;

namespace CollectHostService
{
    public class CollectHostService : ServiceBase
    {
        /// <summary>
        /// Each host field holds an open ServiceHost from OnStart until OnStop closes it and sets
        /// it back to null; a null field means that host was never opened or is already closed.
        /// </summary>
        private ServiceHost serviceHost = null;
        private ServiceHost systemServiceHost = null;
        private ServiceHost infoServiceHost = null;
        private ServiceHost streamServiceHost = null;

        /// <summary>
        /// Stays null unless UseMQTT was set when the service started, so OnStop stops the broker
        /// only if it was created.
        /// </summary>
        private uPLibrary.Networking.M2Mqtt.MqttBroker m_broker = null;
        // Mono lacks MetadataExporter.PolicyVersion and WS-Discovery, so those lines are skipped there.
        private static readonly bool m_bOnMono = Type.GetType("Mono.Runtime") != null;
        #region "Method"
        public CollectHostService()
        {
            // Name the Windows Service
            ServiceName = "valderenCollectService";

            // Loads the configuration in the constructor, before the service control manager calls
            // OnStart, because every open method reads Config.Instance.Data for address and ports.
            valderen.Dravonix.Config.Instance.InitialData(FunctionScope.CollectService);
        }

        public static void Main()
        {
            // Run blocks while the service control manager drives OnStart and OnStop on this
            // instance.
            ServiceBase.Run(new CollectHostService());
        }

        protected override void OnStart(string[] args)
        {
            // Closes a collect host left over from an earlier start before a new one replaces the
            // field.
            if (serviceHost != null)
            {
                serviceHost.Close();
            }

            // Initialised before the first log call below so network warnings and failures are
            // recorded.
            RuntimeLog.Instance.InitialData(FunctionScope.CollectService);
            try
            {
                // 等待網路設備狀態啟動，開始了網路服務傳輸
                int maxWiatCount = 5;
                // Each failed check logs, waits 2 s and decrements the counter; after the fifth
                // failed check (about 10 s) the loop breaks and startup continues even without a
                // network.
                while (!CollectUtil.CheckNetworkAlive())
                {
                    RuntimeLog.Instance.Log(LogStatus.Warning, "Network not available");
                    Thread.Sleep(2000);
                    maxWiatCount--;
                    if (maxWiatCount <= 0) { break; }
                }

                // All host URIs are built from ServerURL, so an empty value is replaced by the
                // local IP and saved, letting later starts reuse it.
                if (string.IsNullOrEmpty(Config.Instance.Data.ServerURL))
                {
                    Config.Instance.Data.ServerURL = CollectUtil.LocalIPAddress();
                    Config.Instance.Save();
                }

                // The system host opens first; if any open throws, the hosts after it in this
                // sequence are skipped, the exception is logged, and initialisation below still
                // runs.
                SystemService_Open();

                InfomationService_Open();

                ServiceHost_Open();

                if (Config.Instance.Data.UseMQTT)
                {
                    MQTTBroker_Open();
                }

                StreamService_Open();
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Dravonix service start failed,", ex);
            }

            // Retries only on Exception: five exceptions in a row give five calls and five 2 s
            // waits, then the loop gives up; Success or Failed ends it at once.
            var maxInitialWaitCount = 5;
            while (InitialHost() == InitialStatus.Exception)
            {
                maxInitialWaitCount--;
                Thread.Sleep(2000);
                if (maxInitialWaitCount <= 0) { break; }
            }

            // Writes out the log collected during startup.
            RuntimeLog.Instance.SaveLog();
        }

        private void ServiceHost_Open()
        {
            UriBuilder collectServiceUri = new UriBuilder("http", Config.Instance.Data.ServerURL, Config.Instance.Data.ServerPort, "valderen/CollectService");
            serviceHost = new ServiceHost(typeof(valderenCollectService), new Uri[] { collectServiceUri.Uri });

            // Add discovery and metadata behavior
            if (!m_bOnMono) serviceHost.Description.Behaviors.Add(new System.ServiceModel.Discovery.ServiceDiscoveryBehavior());
            // The UDP discovery endpoint lets clients find this host through WS-Discovery.
            if (!m_bOnMono) serviceHost.AddServiceEndpoint(new System.ServiceModel.Discovery.UdpDiscoveryEndpoint());

            System.ServiceModel.Description.ServiceMetadataBehavior serviceBehavior = new System.ServiceModel.Description.ServiceMetadataBehavior();
            // Lets clients fetch the service metadata with a plain HTTP GET on the base address.
            serviceBehavior.HttpGetEnabled = true;
            // Placing the assignment in a lambda puts the PolicyVersion reference in a separate
            // compiled method that runs only when invoked, which never happens on Mono.
            if (!m_bOnMono) new Action(() => serviceBehavior.MetadataExporter.PolicyVersion = System.ServiceModel.Description.PolicyVersion.Policy15)();
            serviceHost.Description.Behaviors.Add(serviceBehavior);

            // Setup service binding
            System.ServiceModel.BasicHttpBinding basicBinding = new System.ServiceModel.BasicHttpBinding(BasicHttpSecurityMode.None);

            // Add the ServiceEndpoint to the ServiceHost
            serviceHost.AddServiceEndpoint(typeof(IonyxCollect), basicBinding, "");

            // Open the ServiceHost to start listening for messages.
            serviceHost.Open();

            RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Open service, url:{0}", collectServiceUri.Uri.ToString()));
        }

        private void SystemService_Open()
        {
            // Same layout as the collect host, at the SystemService path; InitialHost and
            // CloseHost call this path on localhost, so it must share ServerPort with them.
            UriBuilder collectServiceUri = new UriBuilder("http", Config.Instance.Data.ServerURL, Config.Instance.Data.ServerPort, "valderen/SystemService");
            systemServiceHost = new ServiceHost(typeof(valderenSystemService), new Uri[] { collectServiceUri.Uri });

            // Add discovery and metadata behavior
            if (!m_bOnMono) systemServiceHost.Description.Behaviors.Add(new System.ServiceModel.Discovery.ServiceDiscoveryBehavior());
            if (!m_bOnMono) systemServiceHost.AddServiceEndpoint(new System.ServiceModel.Discovery.UdpDiscoveryEndpoint());

            System.ServiceModel.Description.ServiceMetadataBehavior serviceBehavior = new System.ServiceModel.Description.ServiceMetadataBehavior();
            serviceBehavior.HttpGetEnabled = true;
            if (!m_bOnMono) new Action(() => serviceBehavior.MetadataExporter.PolicyVersion = System.ServiceModel.Description.PolicyVersion.Policy15)();
            systemServiceHost.Description.Behaviors.Add(serviceBehavior);

            // Setup service binding
            System.ServiceModel.BasicHttpBinding basicBinding = new System.ServiceModel.BasicHttpBinding(BasicHttpSecurityMode.None);

            // Add the ServiceEndpoint to the ServiceHost
            systemServiceHost.AddServiceEndpoint(typeof(IonyxSystem), basicBinding, "");

            // Open the ServiceHost to start listening for messages.
            systemServiceHost.Open();

            RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Open service, url:{0}", collectServiceUri.Uri.ToString()));
        }

        private void StreamService_Open()
        {
            UriBuilder collectServiceUri = new UriBuilder("http", Config.Instance.Data.ServerURL, Config.Instance.Data.ServerPort, "valderen/StreamService");
            // The stream host differs from the others only in the binding adjustments made by
            // CollectUtil.SetupStreamBinding.
            streamServiceHost = new ServiceHost(typeof(valderenStreamService), new Uri[] { collectServiceUri.Uri });

            // Add discovery and metadata behavior
            if (!m_bOnMono) streamServiceHost.Description.Behaviors.Add(new System.ServiceModel.Discovery.ServiceDiscoveryBehavior());
            if (!m_bOnMono) streamServiceHost.AddServiceEndpoint(new System.ServiceModel.Discovery.UdpDiscoveryEndpoint());

            System.ServiceModel.Description.ServiceMetadataBehavior serviceBehavior = new System.ServiceModel.Description.ServiceMetadataBehavior();
            serviceBehavior.HttpGetEnabled = true;
            if (!m_bOnMono) new Action(() => serviceBehavior.MetadataExporter.PolicyVersion = System.ServiceModel.Description.PolicyVersion.Policy15)();
            streamServiceHost.Description.Behaviors.Add(serviceBehavior);

            // Setup service binding
            System.ServiceModel.BasicHttpBinding basicBinding = new System.ServiceModel.BasicHttpBinding(BasicHttpSecurityMode.None);
            CollectUtil.SetupStreamBinding(basicBinding);

            // Add the ServiceEndpoint to the ServiceHost
            streamServiceHost.AddServiceEndpoint(typeof(IonyxStream), basicBinding, "");

            // Open the ServiceHost to start listening for messages.
            streamServiceHost.Open();

            RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Open service, url:{0}", collectServiceUri.Uri.ToString()));
        }

        private void InfomationService_Open()
        {
            // Opened before the collect host in OnStart.
            UriBuilder collectServiceUri = new UriBuilder("http", Config.Instance.Data.ServerURL, Config.Instance.Data.ServerPort, "valderen/InformationService");
            infoServiceHost = new ServiceHost(typeof(valderenInfomationService), new Uri[] { collectServiceUri.Uri });

            // Add discovery and metadata behavior
            if (!m_bOnMono) infoServiceHost.Description.Behaviors.Add(new System.ServiceModel.Discovery.ServiceDiscoveryBehavior());
            if (!m_bOnMono) infoServiceHost.AddServiceEndpoint(new System.ServiceModel.Discovery.UdpDiscoveryEndpoint());

            System.ServiceModel.Description.ServiceMetadataBehavior serviceBehavior = new System.ServiceModel.Description.ServiceMetadataBehavior();
            serviceBehavior.HttpGetEnabled = true;
            if (!m_bOnMono) new Action(() => serviceBehavior.MetadataExporter.PolicyVersion = System.ServiceModel.Description.PolicyVersion.Policy15)();
            infoServiceHost.Description.Behaviors.Add(serviceBehavior);

            // Setup service binding
            System.ServiceModel.BasicHttpBinding basicBinding = new System.ServiceModel.BasicHttpBinding(BasicHttpSecurityMode.None);
            // The binding for the information host receives the configured QueryBufferSize.
            CollectUtil.SetupInformationBinding(basicBinding, Config.Instance.Data.QueryBufferSize);

            // Add the ServiceEndpoint to the ServiceHost
            infoServiceHost.AddServiceEndpoint(typeof(IonyxInfomation), basicBinding, "");

            // Open the ServiceHost to start listening for messages.
            infoServiceHost.Open();

            RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Open service, url:{0}", collectServiceUri.Uri.ToString()));
        }

        private void MQTTBroker_Open()
        {
            // The broker listens for TCP on the configured MQTTPort and uses the library's shared
            // MqttSettings instance.
            m_broker = new uPLibrary.Networking.M2Mqtt.MqttBroker(new uPLibrary.Networking.M2Mqtt.Communication.MqttTcpCommunicationLayer(Config.Instance.Data.MQTTPort),
                uPLibrary.Networking.M2Mqtt.MqttSettings.Instance);

            m_broker.Start();

            RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Open MQTT service, port:{0}", Config.Instance.Data.MQTTPort.ToString()));
        }

        /// <summary>
        /// Returns Failed for an empty database with no default account, Success or Failed from the
        /// remote InitialResource call, and Exception for anything thrown; Default is only the
        /// starting value and is never returned.
        /// </summary>
        private InitialStatus InitialHost()
        {
            InitialStatus ret = InitialStatus.Default;
            try
            {
                // 檢查DB是否為空的資料庫，若是且未設定預設帳號則無法初始化
                DB.DBAccess dbService = new DB.DBAccess();
                // A result of 0 is handled as the empty-database case checked below.
                var result = dbService.CheckDBVersion(CollectUtil.GetDataFolder(), FunctionScope.CollectService, true);
                if (result == 0)
                {
                    if (string.IsNullOrEmpty(Config.Instance.Data.DefaultAccountName) || string.IsNullOrEmpty(Config.Instance.Data.DefaultAccountPass))
                    {
                        RuntimeLog.Instance.Log(LogStatus.Warning, "Detect empty database and account config infomation not found.");
                        return InitialStatus.Failed;
                    }
                }

                // The client binding matches the host's BasicHttpBinding with no security, and it
                // targets localhost rather than ServerURL, so the call always reaches this machine
                // on ServerPort.
                ChannelFactory<IonyxSystem> channelFactory = new ChannelFactory<IonyxSystem>(new BasicHttpBinding(BasicHttpSecurityMode.None));
                UriBuilder collectServiceUri = new UriBuilder("http", "localhost", Config.Instance.Data.ServerPort, "valderen/SystemService");
                EndpointAddress endpointAddress = new EndpointAddress(collectServiceUri.Uri);
                var service = channelFactory.CreateChannel(endpointAddress);

                // The system service does the actual resource setup; this method only maps its
                // boolean reply to a status.
                if (service.InitialResource(CollectUtil.GetDataFolder()))
                {
                    ret = InitialStatus.Success;
                }
                else
                {
                    ret = InitialStatus.Failed;
                }
                RuntimeLog.Instance.Log(LogStatus.Default, "Finish send initial event.");
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Dravonix service initial failed,", ex);
                ret = InitialStatus.Exception;
            }
            return ret;
        }

        /// <summary>
        /// Sends Close to the system service through a fresh client channel; errors are logged and
        /// swallowed so OnStop can still close the hosts.
        /// </summary>
        private void CloseHost()
        {
            try
            {
                ChannelFactory<IonyxSystem> channelFactory = new ChannelFactory<IonyxSystem>(new BasicHttpBinding(BasicHttpSecurityMode.None));
                UriBuilder collectServiceUri = new UriBuilder("http", "localhost", Config.Instance.Data.ServerPort, "valderen/SystemService");
                EndpointAddress endpointAddress = new EndpointAddress(collectServiceUri.Uri);
                var service = channelFactory.CreateChannel(endpointAddress);
                service.Close();
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Dravonix service close error,", ex);
            }
        }
        #endregion

        protected override void OnStop()
        {
            try
            {
                // Runs before the hosts are closed, because the system host must still be
                // listening to receive this call.
                CloseHost();

                if (serviceHost != null)
                {
                    // Each close is followed by setting the field to null, so a later start or
                    // stop sees no open host.
                    serviceHost.Close();
                    serviceHost = null;
                }

                if (systemServiceHost != null)
                {
                    systemServiceHost.Close();
                    systemServiceHost = null;
                }

                if (streamServiceHost != null)
                {
                    streamServiceHost.Close();
                    streamServiceHost = null;
                }

                if (infoServiceHost != null)
                {
                    infoServiceHost.Close();
                    infoServiceHost = null;
                }

                if (m_broker != null)
                {
                    // Stopped last, after all WCF hosts are closed.
                    m_broker.Stop();
                    m_broker = null;
                }


                // The log is written only if every close above succeeded, since any exception
                // jumps to the empty catch.
                RuntimeLog.Instance.Log(LogStatus.Default, "Close all service");
                RuntimeLog.Instance.SaveLog();
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// 服務初始化狀態代碼
    /// </summary>
    public enum InitialStatus
    {
        /// <summary>
        /// Initial value of the result in InitialHost, always overwritten before it returns.
        /// </summary>
        Default,

        /// <summary>
        /// 成功
        /// </summary>
        Success,

        /// <summary>
        /// 失敗
        /// </summary>
        Failed,

        /// <summary>
        /// 發生例外
        /// </summary>
        Exception
    }
}
