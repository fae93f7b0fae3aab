using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using uPLibrary.Networking.M2Mqtt;
using valderen.Dravonix;
using valderen.Dravonix.MQTT;
using valderen.Dravonix.Remote;
using valderen.Dravonix.Task;
using ClientAP.Alarm;
using ClientAP.Hardware;
using ClientAP.Task;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ClientAP's server-facing classes against the services of CoreServiceFixture, with the
    /// simulator as the data source, as the window's test-data switch selects it. The simulator
    /// runs with MulitSimulate so that no local database is opened.
    /// </summary>
    [Collection("CoreService")]
    public class ClientAPTests
    {
        private static readonly object s_key = new object();
        private readonly CoreServiceFixture m_server;

        public ClientAPTests(CoreServiceFixture server)
        {
            m_server = server;
        }

        private static void Run(OTask task)
        {
            TaskAgent.Instance.Add(task);
            Assert.True(CoreServiceFixture.WaitFor(() => task.Status == OTaskStatus.Finish));
        }

        /// <summary>
        /// Runs the work with OClient connected as ClientAP connects (the Collect channel), then
        /// connects it back as the manager for the other tests of the collection.
        /// </summary>
        private void AsClient(Action work)
        {
            OClient.Instance.InitialData(FunctionScope.ClientAP);
            OClient.Instance.Transfer("127.0.0.1", m_server.Port.ToString());
            try
            {
                Assert.NotNull(OClient.Instance.Collect);
                work();
            }
            finally
            {
                OClient.Instance.InitialData(FunctionScope.ManagerAP);
                OClient.Instance.Transfer("127.0.0.1", m_server.Port.ToString());
            }
        }

        /// <summary>
        /// The simulated computer, sampled and registered with the server. Call it as the client.
        /// </summary>
        private static HardwareSampler Computer()
        {
            lock (s_key)
            {
                if (!(HardwareSampler.Simulate is SimulateSampler))
                {
                    HardwareSampler.Simulate.Close();
                }
                HardwareSampler computer = HardwareSampler.Simulate;
                if (computer.Info.ComputerSN == null || computer.Info.ComputerSN.Length == 0)
                {
                    computer.MulitSimulate = true;
                    computer.Initial();
                    computer.DoSampler();
                }
                if (!computer.IsRegistered())
                {
                    Run(new RegisterDeviceTask(computer));
                }
                return computer;
            }
        }

        [Fact]
        public void ClientRegistersDevicesAndServerReturnsItsReport()
        {
            HardwareSampler computer = null;
            RegisterDeviceTask register = null;
            AsClient(() =>
            {
                computer = Computer();
                register = new RegisterDeviceTask(computer);
                Run(register);
                computer.DoSampler();
                Run(new ReportTask(computer));
            });

            Assert.True(register.IsDeviceReady());
            Assert.False(computer.RegisterLocalDatabase);
            Assert.Equal(computer.Info.ComputerSN, OClient.Instance.Info.QueryComputerInfo(computer.Info.ComputerID).ComputerSN);
            List<BatteryInfo> vBattery = new List<BatteryInfo>();
            computer.QueryAllBatteryInfo(vBattery);
            Assert.Equal(2, vBattery.Count);
            foreach (BatteryInfo battery in vBattery)
            {
                Assert.Equal(battery.BatterySN, OClient.Instance.Info.QueryBatteryInfo(battery.BatteryID).BatterySN);
            }

            ComputerMonitor monitor = OClient.Instance.Info.QueryComputerMonitor(computer.Info.ComputerID);
            Assert.Equal(computer.Monitor.Capacity, monitor.Capacity);
            Assert.Equal(OperateStatus.Online, monitor.RunStatus);
            Assert.Equal(vBattery[0].LastMonitor.Voltage, OClient.Instance.Info.QueryBatteryMonitor(vBattery[0].BatteryID).Voltage);

            // The server's UpdateInfo command marks the reported batteries to be sent again.
            computer.MarkReport(true);
            List<BatteryInfo> vReport = new List<BatteryInfo>();
            computer.QueryReportInfo(vReport);
            Assert.Equal(2, vReport.Count);
        }

        [Fact]
        public void BatteryEventOfModelWithoutLimitsIsKept()
        {
            BatteryInfo battery = null;
            AsClient(() =>
            {
                HardwareSampler computer = Computer();
                computer.DoSampler();
                Run(new ReportTask(computer));
                List<BatteryInfo> vBattery = new List<BatteryInfo>();
                computer.QueryAllBatteryInfo(vBattery);
                battery = vBattery[0];

                // The simulated serial names no model, so the server lists no current limit for it.
                Alarm2ClientAction action = new Alarm2ClientAction(new Alarm2Collector());
                action.SetupDevice(computer.Info);
                Alarm2EventItem item = new Alarm2EventItem { AlertType = AlertMessageType.CurrentError, Status = AlarmEventStatus.Open, Remark = "9000" };
                Alarm2Passport device = new Alarm2Passport(action) { TargetType = DeviceType.Battery, ComputerInfo = computer.Info, BatteryInfo = battery };
                device.SetupEvent(item);
                Assert.True(action.SendEventToServer(new List<Alarm2EventItem> { item }));
            });

            Assert.True(CoreServiceFixture.WaitFor(() => OClient.Instance.Info.QueryAlarm2Event().Any(e => e.ObjectID == battery.BatteryID && e.AlertType == AlertMessageType.CurrentError), 90));
        }

        [Fact]
        public void MqReportReachesBrokerAndServer()
        {
            int port = CoreServiceFixture.FreePort();

            MqttBroker broker = new MqttBroker(new uPLibrary.Networking.M2Mqtt.Communication.MqttTcpCommunicationLayer(port), MqttSettings.Instance);
            broker.Start();
            MQControl control = new MQControl();
            int mqttPort = Config.Instance.Data.MQTTPort;
            try
            {
                control.Initial("127.0.0.1", port);
                Config.Instance.Data.MQTTPort = port;
                AsClient(() =>
                {
                    HardwareSampler computer = Computer();
                    ReportMQTask task = new ReportMQTask(computer);
                    computer.Monitor.WLanSignal = 42;
                    try
                    {
                        Assert.True(CoreServiceFixture.WaitFor(() =>
                        {
                            Run(task);
                            Thread.Sleep(300);
                            return OClient.Instance.Info.QueryComputerMonitor(computer.Info.ComputerID).WLanSignal == 42;
                        }));
                    }
                    finally
                    {
                        task.Stop();
                    }
                });
            }
            finally
            {
                Config.Instance.Data.MQTTPort = mqttPort;
                control.Close();
                broker.Stop();
            }
        }

        [Fact]
        public void ServerTimeIsSynced()
        {
            SyncServerTimeTask task = new SyncServerTimeTask();
            AsClient(() => Run(task));
            Assert.True(Math.Abs((task.ServerTime - DateTime.UtcNow).TotalSeconds) < 60);

            // A pack with commands carries the server's clock; the client keeps its offset.
            RemotePack pack = new RemotePack();
            pack.Content.Add(new RemoteCommand());
            pack.StartTime = DateTime.UtcNow - new TimeSpan(0, 10, 0);
            ServerTime.Instance.CheckPackTime(pack);
            Assert.True(Math.Abs((ServerTime.Instance.ToServerTime(DateTime.Now) - pack.StartTime).TotalSeconds) < 60);
            pack.StartTime = DateTime.UtcNow;
            ServerTime.Instance.CheckPackTime(pack);
        }

        [Fact]
        public void ClientLogIsUploadedThroughStreamService()
        {
            RuntimeLog.Instance.Log(LogStatus.Default, "ClientAPTests upload");
            HardwareSampler computer = null;
            string csLog = null;
            AsClient(() =>
            {
                computer = Computer();
                UploadClientLogTask.GenUploadTask(computer.Info.ComputerID);
                csLog = Path.Combine(CollectUtil.GetDataFolder(), "ClientLog", computer.Info.ComputerID + ".log");
                Assert.True(CoreServiceFixture.WaitFor(() => File.Exists(csLog) && new FileInfo(csLog).Length > 0));
                // The server's data folder is left as it was.
                File.Delete(csLog);
            });
        }

        [Fact]
        public void IssueReportReachesServer()
        {
            string csText = "ClientAPTests issue " + Guid.NewGuid().ToString("N");
            HardwareSampler computer = null;
            AsClient(() =>
            {
                computer = Computer();
                Alarm2Tracker.Instance.UpdateDevice(computer);
                Alarm2Tracker.Instance.SendEventToServer(AlertMessageType.IssueReport, csText);
            });

            // The server lists new events after its next alarm check.
            Alarm2EventItem item = null;
            Assert.True(CoreServiceFixture.WaitFor(() => (item = OClient.Instance.Info.QueryAlarm2Event().FirstOrDefault(e => e.Remark == csText)) != null, 90));
            Assert.Equal(computer.Info.ComputerID, item.ObjectID);
            Assert.Equal(DeviceType.Computer, item.Type);
        }

        [Fact]
        public void QueuedCommandIsFetchedAndExecuted()
        {
            HardwareSampler computer = null;
            AsClient(() => computer = Computer());
            int brightness = computer.ControlInfo.LCDBrightness == 33 ? 34 : 33;

            // Commands reach activated computers only: a new computer enters the trial at the
            // server's next save tick.
            Assert.True(CoreServiceFixture.WaitFor(() => OClient.Instance.Info.QueryComputerInfo(computer.Info.ComputerID).IsShowActivated(), 90));

            CommandTask task = new CommandTask();
            task.Pack.Add(new CommandItem { Command = ClientConfigType.Brightness, Value = brightness });
            Assert.True(CoreServiceFixture.WaitFor(() => OClient.Instance.Info.SubmitClientCommand(m_server.Admin(), task, new List<int> { computer.Info.ComputerID }) == SystemCmdStatus.Success, 10));

            // What ReportTask does with the pack the server answers a report with.
            AsClient(() =>
            {
                CommandTracker.Instance.Initial(computer);
                List<BatteryMonitor> vBatMonitor = new List<BatteryMonitor>();
                computer.CollectResult(vBatMonitor);
                Assert.True(CoreServiceFixture.WaitFor(() =>
                {
                    RemotePack pack = OClient.Instance.Collect.UpdateComputerMonitor(computer.Monitor, vBatMonitor);
                    CommandTracker.Instance.ReceivedListener(pack);
                    return computer.ControlInfo.LCDBrightness == brightness;
                }));
            });

            List<CommandTask> vCommands;
            List<ClientCommandItem> vClients;
            OClient.Instance.Info.QueryAllCommand(-2, out vCommands, out vClients);
            Assert.Contains(vClients, c => c.ComputerID == computer.Info.ComputerID && c.Status == ClientCommandStatus.Finished);
        }
    }
}
