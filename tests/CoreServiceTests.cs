using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using valderen.Dravonix;
using valderen.Dravonix.Remote;
using valderen.Dravonix.Task;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Hosts the four services on 127.0.0.1 the way CollectHostService does, starts the database
    /// in a temp folder through InitialResource, and connects OClient as the manager does.
    /// </summary>
    public class CoreServiceFixture : IDisposable
    {
        private readonly List<ServiceHost> m_hosts = new List<ServiceHost>();
        private readonly ChannelFactory<IonyxCollect> m_collectFactory;
        public string Folder { get; private set; }
        public int Port { get; private set; }
        public IonyxCollect Collect { get; private set; }

        public CoreServiceFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "CoreServiceTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Port = FreePort();

            Open(typeof(valderenCollectService), typeof(IonyxCollect), "CollectService", Binding());
            Open(typeof(valderenSystemService), typeof(IonyxSystem), "SystemService", Binding());
            BasicHttpBinding info = Binding();
            CollectUtil.SetupInformationBinding(info);
            Open(typeof(valderenInfomationService), typeof(IonyxInfomation), "InformationService", info);
            BasicHttpBinding stream = Binding();
            CollectUtil.SetupStreamBinding(stream);
            Open(typeof(valderenStreamService), typeof(IonyxStream), "StreamService", stream);

            IonyxSystem system = new ChannelFactory<IonyxSystem>(Binding()).CreateChannel(new EndpointAddress(Uri("SystemService")));
            DateTime limit = DateTime.UtcNow.AddSeconds(60);
            while (!system.InitialResource(Folder) && DateTime.UtcNow < limit)
            {
                Thread.Sleep(500);
            }
            ((IClientChannel)system).Close();

            // Transfer, the client's move-to-new-server command, connects to the address given; the
            // manager's start-up check finds no network here, since it skips adapters under 10 Mbit/s.
            OClient.Instance.InitialData(FunctionScope.ManagerAP);
            OClient.Instance.Transfer("127.0.0.1", Port.ToString());

            m_collectFactory = new ChannelFactory<IonyxCollect>(Binding());
            Collect = m_collectFactory.CreateChannel(new EndpointAddress(Uri("CollectService")));
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Polls until done or the time is up; returns the last answer.
        /// </summary>
        public static bool WaitFor(Func<bool> done, int seconds = 30)
        {
            DateTime limit = DateTime.UtcNow.AddSeconds(seconds);
            bool bDone;
            while (!(bDone = done()) && DateTime.UtcNow < limit)
            {
                Thread.Sleep(200);
            }
            return bDone;
        }

        private Uri Uri(string service)
        {
            return new UriBuilder("http", "127.0.0.1", Port, "valderen/" + service).Uri;
        }

        private static BasicHttpBinding Binding()
        {
            return new BasicHttpBinding(BasicHttpSecurityMode.None);
        }

        private void Open(Type service, Type contract, string name, BasicHttpBinding binding)
        {
            ServiceHost host = new ServiceHost(service, Uri(name));
            host.AddServiceEndpoint(contract, binding, "");
            host.Open();
            m_hosts.Add(host);
        }

        /// <summary>
        /// Key exchange and login as ManagerAP's AccountView does; the session is empty when the
        /// login is refused.
        /// </summary>
        public AccountSession Login(string csPassword, out AccountLogin response)
        {
            AccountConnect connect = new AccountConnect(true);
            AccountLogin account = new AccountLogin();
            account.UserKey = CollectUtil.Encrypt("admin");
            account.Password = CollectUtil.HashEncrypt(csPassword);
            KeyExchange key = new KeyExchange();
            key.UserKey = account.UserKey;
            key.ClientPublicKey = connect.PublicKey;
            key = OClient.Instance.System.StartAccountConnect(key);
            connect.SetupConnect(key);
            AccountLogin loginInfo = connect.RequestLogin(account);
            loginInfo.Position = "CoreServiceTests";
            response = OClient.Instance.System.AccountLogin(loginInfo);
            if (response.Result != SystemCmdStatus.Success)
            {
                return new AccountSession();
            }
            connect.DecodeAccountResponse(response);
            account.CompleteLogin(response);
            // A session is taken once and must be checked later than the last one, as a user's
            // next click is; at once, the clock may not have moved since the login.
            Thread.Sleep(20);
            return connect.RequestSessionCheck(account);
        }

        /// <summary>
        /// A fresh admin session for one call.
        /// </summary>
        public AccountSession Admin()
        {
            AccountLogin response;
            return Login("dravonix", out response);
        }

        /// <summary>
        /// Registers a computer as ClientAP does, then turns its activation on as the manager
        /// does, which hands it a seat of the trial at once instead of at the next save tick.
        /// </summary>
        public ComputerInfo Register(string csSN)
        {
            ComputerInfo computer = new ComputerInfo();
            computer.ComputerSN = csSN;
            computer.Name = csSN;
            computer.ECVersion = "EVEN0C00";
            computer.DravonixVersion = "2.0.200";
            computer.ComputerID = Collect.RegisterComputerInfo(computer);
            OClient.Instance.System.UpdateActivation(Admin(), new List<ComputerInfo> { computer }, ComputerActivatePrefer.EnableActivation);
            return computer;
        }

        /// <summary>
        /// Reports an open event of the computer as ClientAP's alarm action does.
        /// </summary>
        public void ReportEvent(ComputerInfo computer, AlertMessageType type, string csRemark)
        {
            DeviceUnit unit = new DeviceUnit { Type = DeviceType.Computer, ObjectID = computer.ComputerID, SN = computer.ComputerSN };
            Alarm2EventItem item = new Alarm2EventItem
            {
                Type = DeviceType.Computer,
                ObjectID = computer.ComputerID,
                DeviceSN = computer.ComputerSN,
                Name = computer.Name,
                AlertType = type,
                Remark = csRemark,
                Action = AlertActionType.SendToServer,
                Status = AlarmEventStatus.Open,
                LogTime = DateTime.UtcNow
            };
            Collect.AddAlarm2Event(unit, new List<Alarm2EventItem> { item });
        }

        public RemotePack Report(int computerID, Action<ComputerMonitor> setup = null)
        {
            ComputerMonitor monitor = new ComputerMonitor();
            monitor.ComputerID = computerID;
            monitor.Capacity = 80;
            monitor.DiskHealth = 90;
            monitor.DiskCapacity = 100;
            if (setup != null)
            {
                setup(monitor);
            }
            return Collect.UpdateComputerMonitor(monitor, new List<BatteryMonitor>());
        }

        public void Dispose()
        {
            ((IClientChannel)Collect).Abort();
            OClient.Instance.Stop();
            new valderenSystemService().Close();
            foreach (ServiceHost host in m_hosts)
            {
                host.Abort();
            }
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    [CollectionDefinition("CoreService")]
    public class CoreServiceCollection : ICollectionFixture<CoreServiceFixture>
    {
    }

    [Collection("CoreService")]
    public class CoreServiceTests
    {
        private readonly CoreServiceFixture m_server;

        public CoreServiceTests(CoreServiceFixture server)
        {
            m_server = server;
        }


        [Fact]
        public void DefaultAccountLogsInAndSessionIsValid()
        {
            Assert.True(OClient.Instance.CheckValid());
            AccountLogin response;
            AccountSession session = m_server.Login("dravonix", out response);

            Assert.Equal(SystemCmdStatus.Success, response.Result);
            SessionResult result = OClient.Instance.System.CheckSession(session);
            Assert.Equal(SystemCmdStatus.SessionValid, result.Status);
            Assert.True(result.ValidCountdown > TimeSpan.Zero);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            AccountLogin response;
            AccountSession session = m_server.Login("not-the-password", out response);

            Assert.Equal(SystemCmdStatus.ErrorPassword, response.Result);
            Assert.NotEqual(SystemCmdStatus.SessionValid, OClient.Instance.System.CheckSession(session).Status);
        }

        [Fact]
        public void ReportedMonitorIsReturnedByInformationService()
        {
            ComputerInfo computer = m_server.Register("CT-COLLECT-01");
            Assert.True(computer.ComputerID > 0);

            RemotePack pack = m_server.Report(computer.ComputerID, m => m.Capacity = 42);

            Assert.Equal(computer.ComputerID, pack.ComputerID);
            Assert.Equal(42, OClient.Instance.Info.QueryComputerMonitor(computer.ComputerID).Capacity);
            Assert.Contains(OClient.Instance.Info.QueryAllComputerInfo(), c => c.ComputerSN == "CT-COLLECT-01");
        }

        [Fact]
        public void ReportOfUnknownComputerAsksToRegister()
        {
            RemotePack pack = m_server.Report(987654);

            Assert.Contains(pack.Content, c => c.Command == RemoteCommandType.RegisterDevice);
        }

        [Fact]
        public void ReportedEventIsTrackedOncePerDevice()
        {
            ComputerInfo computer = m_server.Register("CT-ALARM-01");
            m_server.ReportEvent(computer, AlertMessageType.LowDiskLifespan, "2");
            m_server.ReportEvent(computer, AlertMessageType.LowDiskLifespan, "1");

            CoreServiceFixture.WaitFor(() => OClient.Instance.Info.QueryAlarm2Event().Any(e => e.ObjectID == computer.ComputerID));

            Alarm2EventItem item = OClient.Instance.Info.QueryAlarm2Event().Single(e => e.ObjectID == computer.ComputerID);
            Assert.Equal(AlertMessageType.LowDiskLifespan, item.AlertType);
            Assert.Equal(AlarmEventStatus.Open, item.Status);
            Assert.Equal("2", item.Remark);
            Assert.True(item.EventID > 0);
        }

        [Fact]
        public void QueuedCommandIsFetchedByClient()
        {
            ComputerInfo computer = m_server.Register("CT-COMMAND-01");
            CommandTask task = new CommandTask();
            task.Pack.Add(new CommandItem { Command = ClientConfigType.SendMessage, Message = "hello" });

            Assert.Equal(SystemCmdStatus.Success, OClient.Instance.Info.SubmitClientCommand(m_server.Admin(), task, new List<int> { computer.ComputerID }));

            RemotePack pack = m_server.Report(computer.ComputerID);
            Assert.False(string.IsNullOrEmpty(pack.LastCommandKey));
            CommandExchange exchange = new CommandExchange();
            exchange.ComputerID = computer.ComputerID;
            exchange.Message = pack.LastCommandKey;
            CommandTask fetched = m_server.Collect.QueryRemoteCommand(exchange);
            Assert.Equal("hello", fetched.Pack.Single().Message);
        }

        [Fact]
        public void CommandWithoutSessionIsRefused()
        {
            ComputerInfo computer = m_server.Register("CT-COMMAND-02");
            CommandTask task = new CommandTask();
            task.Pack.Add(new CommandItem { Command = ClientConfigType.SendMessage, Message = "hello" });

            Assert.Equal(SystemCmdStatus.SessionNull, OClient.Instance.Info.SubmitClientCommand(new AccountSession(), task, new List<int> { computer.ComputerID }));
            Assert.True(string.IsNullOrEmpty(m_server.Report(computer.ComputerID).LastCommandKey));
        }

        [Fact]
        public void GroupIsAddedAppliedAndCountsItsComputer()
        {
            ComputerRelation group = new ComputerRelation { Type = ComputerRelationType.Group, Name = "Ward A", Description = "" };
            Assert.Equal(SystemCmdStatus.Success, OClient.Instance.Info.AddNewComputerRelation(m_server.Admin(), group));
            ComputerRelation added = OClient.Instance.Info.QueryAllComputerRelation().Single(r => r.Name == "Ward A");

            added.Name = "Ward B";
            Assert.Equal(SystemCmdStatus.Success, OClient.Instance.Info.ApplyComputerRelation(m_server.Admin(), new List<ComputerRelation> { added }));
            ComputerInfo computer = m_server.Register("CT-GROUP-01");
            ComputerInfo stored = OClient.Instance.Info.QueryComputerInfo(computer.ComputerID);
            stored.GroupID = added.RelationID;
            Assert.Equal(SystemCmdStatus.Success, OClient.Instance.Info.UpdateAllComputer(m_server.Admin(), new List<ComputerInfo> { stored }));

            ComputerRelation applied = OClient.Instance.Info.QueryAllComputerRelation().Single(r => r.RelationID == added.RelationID);
            Assert.Equal("Ward B", applied.Name);
            Assert.Equal(1, applied.ClientCount);
        }

        [Fact]
        public void UploadedFileIsDownloadedByCommandedClient()
        {
            string csKey = "ct" + Guid.NewGuid().ToString("N");
            string csSource = Path.Combine(m_server.Folder, csKey + ".cpk");
            File.WriteAllText(csSource, "firmware image");
            UploadStatus upload;
            using (FileStream stream = File.OpenRead(csSource))
            {
                RemoteFileInfo file = new RemoteFileInfo();
                file.FileName = csKey + ".cpk";
                file.Length = stream.Length;
                file.Checksum = CollectUtil.FileCheckSum(csSource);
                file.session = m_server.Admin();
                file.FileByteStream = stream;
                upload = OClient.Instance.Stream.UploadFile(file);
            }
            Assert.True(upload.Status);

            ComputerInfo computer = m_server.Register("CT-STREAM-01");
            CommandTask task = new CommandTask();
            task.IsUpdateFile = true;
            task.Pack.Add(new CommandItem { Command = ClientConfigType.DownloadBIOS, Param = csKey });
            Assert.Equal(SystemCmdStatus.Success, OClient.Instance.Info.SubmitClientCommand(m_server.Admin(), task, new List<int> { computer.ComputerID }));
            // The first report also asks for the client log; the client finishes that pack first.
            RemotePack pack = m_server.Report(computer.ComputerID);
            pack.Status = CommandStatus.Success;
            m_server.Collect.FinishRemoteCommand(pack);
            CoreServiceFixture.WaitFor(() => !string.IsNullOrEmpty(m_server.Report(computer.ComputerID).LastCommandKey), 20);

            DownloadRequest request = new DownloadRequest();
            request.ComputerID = computer.ComputerID;
            request.FileName = csKey + ".cpk";
            RemoteFileInfo download = OClient.Instance.Stream.DownloadFile(request);
            using (StreamReader reader = new StreamReader(download.FileByteStream))
            {
                Assert.Equal("firmware image", reader.ReadToEnd());
            }
            Assert.Equal(CollectUtil.FileCheckSum(csSource), download.Checksum);
        }

        [Fact]
        public void DownloadForComputerNotWaitingIsRefused()
        {
            DownloadRequest request = new DownloadRequest();
            request.ComputerID = 424242;
            request.FileName = "DravonixClientSetup.exe";

            RemoteFileInfo download = OClient.Instance.Stream.DownloadFile(request);

            Assert.Equal("File download index not matched!", download.Checksum);
        }
    }
}
