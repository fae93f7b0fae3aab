using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Ionic.Zip;
using uPLibrary.Networking.M2Mqtt;
using valderen.Dravonix;
using valderen.Dravonix.Export;
using valderen.Dravonix.License;
using valderen.Dravonix.MQTT;
using valderen.Dravonix.Task;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Licensing, CSV export, MQTT subscriber and alarm mail of 003, run against the services
    /// hosted by CoreServiceFixture.
    /// </summary>
    [Collection("CoreService")]
    public class CoreLicenseExportTests
    {
        private readonly CoreServiceFixture m_server;

        public CoreLicenseExportTests(CoreServiceFixture server)
        {
            m_server = server;
        }

        /// <summary>
        /// A computer with two registered batteries, as ClientAP registers them.
        /// </summary>
        private DeviceHWInfo RegisterDevice(string csSN, string csBatteryPrefix)
        {
            ComputerInfo computer = m_server.Register(csSN);
            List<BatteryInfo> vBattery = new List<BatteryInfo>();
            for (int i = 1; i <= 2; i++)
            {
                vBattery.Add(new BatteryInfo
                {
                    BatterySN = string.Format("9789S191{0}-2005{1:0000}", csBatteryPrefix, i),
                    DesignCapacityInmAh = 5000,
                    FullChargeCapacityInmAh = 4500,
                    DesignVoltage = 11.1f,
                    ManufactureDate = new DateTime(2020, 5, 1),
                    Cycle = 12
                });
            }
            m_server.Collect.RegisterBatteryInfo(vBattery);

            ComputerInfo info;
            List<BatteryInfo> vResult;
            m_server.Collect.QueryDeviceInfo(csSN, out info, vBattery.Select(b => b.BatterySN).ToList(), out vResult);
            m_server.Collect.ConnectDevice(computer.ComputerID, vResult.Select(b => b.BatteryID).ToList());
            return new DeviceHWInfo { Computer = computer, vBattery = vResult };
        }

        private static List<BatteryMonitor> Monitors(DeviceHWInfo device)
        {
            return device.vBattery.Select(b => new BatteryMonitor
            {
                BatteryID = b.BatteryID,
                ComputerID = device.Computer.ComputerID,
                SlotID = b.BatteryID,
                Capacity = 60,
                RemainCapacityInmAh = 2700,
                Voltage = 11.4f,
                Current = 900,
                Temperature = 31
            }).ToList();
        }

        [Fact]
        public void NewDatabaseRunsTrialWithDaysLeft()
        {
            LicenseInfo info = OClient.Instance.System.QueryLicenseActivateInfo();

            Assert.Equal(LicenseActivateStatus.Trial, info.Status);
            Assert.Equal(89, info.TrialDays);
            Assert.True(info.CheckValid());
            Assert.False(info.CheckActivated());
        }

        [Fact]
        public void InvalidLicenseFileIsRefused()
        {
            string csFile = Path.Combine(m_server.Folder, "forged.lic");
            LicenseUnit forged = new LicenseUnit
            {
                GUID = Guid.NewGuid().ToString(),
                PoNumber = "PO-1",
                Count = 500,
                Product = "DRAVONIX",
                CreateTime = DateTime.UtcNow,
                Verify = Convert.ToBase64String(new byte[128])
            };
            using (StreamWriter writer = new StreamWriter(csFile))
            {
                new XmlSerializer(typeof(LicenseUnit)).Serialize(writer, forged);
            }

            // Read back as ManagerAP's ActivationView does, then sent anyway.
            LicenseUnit unit = (LicenseUnit)new XmlSerializer(typeof(LicenseUnit)).Deserialize(new StringReader(File.ReadAllText(csFile)));
            Assert.False(LicenseHelper.VerfiyLicense(unit));
            ApplyLicenseResult result;
            Assert.Equal(SystemCmdStatus.Success, OClient.Instance.System.ApplyLicense(m_server.Admin(), unit, out result));

            Assert.Equal(ApplyLicenseResult.VerifyFailed, result);
            Assert.Equal(LicenseActivateStatus.Trial, OClient.Instance.System.QueryLicenseActivateInfo().Status);
        }

        [Fact]
        public void BatteryDataIsExportedAsZippedCsv()
        {
            DeviceHWInfo first = RegisterDevice("LE-EXPORT-01", "01");
            DeviceHWInfo second = RegisterDevice("LE-EXPORT-02", "02");
            m_server.Collect.UpdateComputerMonitor(new ComputerMonitor { ComputerID = first.Computer.ComputerID, Capacity = 60 }, Monitors(first));
            m_server.Collect.UpdateComputerMonitor(new ComputerMonitor { ComputerID = second.Computer.ComputerID, Capacity = 60 }, Monitors(second));
            string csZip = Path.Combine(m_server.Folder, "export.zip");

            Assert.True(new ExportCSVControl(NewFeature.ExportStatistic).StartExport(csZip));

            using (ZipFile zip = ZipFile.Read(csZip))
            {
                Func<string, string> read = name =>
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        zip[name].Extract(stream);
                        return Encoding.UTF8.GetString(stream.ToArray());
                    }
                };
                string csComputer = read("Computer.csv");
                Assert.Contains("LE-EXPORT-01", csComputer);
                Assert.Contains("LE-EXPORT-02", csComputer);
                string csBattery = read("BatteryMonitor.csv");
                foreach (BatteryInfo battery in first.vBattery.Concat(second.vBattery))
                {
                    Assert.Contains(battery.BatterySN, csBattery);
                }
                Assert.NotNull(zip["BatteryStatistic.csv"]);
            }

            // The voltage statistic counts a reading on a grid voltage in its own 0.1 V row.
            ExportVoltageTable table = new ExportVoltageTable();
            table.Fill(new List<BatteryMonitor> { new BatteryMonitor { Voltage = 8.2f, Capacity = 50 } });
            Assert.Equal(1, table.GetCounter(6, 10));
        }

        [Fact]
        public void ClientReportPublishedOverMqttBecomesMonitorData()
        {
            DeviceHWInfo device = RegisterDevice("LE-MQTT-01", "03");
            int port = CoreServiceFixture.FreePort();
            MqttBroker broker = new MqttBroker(new uPLibrary.Networking.M2Mqtt.Communication.MqttTcpCommunicationLayer(port), MqttSettings.Instance);
            broker.Start();
            MQControl control = new MQControl();
            MqttClient client = new MqttClient("127.0.0.1", port, false, null, null, MqttSslProtocols.None);
            try
            {
                control.InitialCache(new List<ComputerInfo>(), new List<BatteryInfo>());
                control.Initial("127.0.0.1", port);
                client.Connect("LE-MQTT-01");

                // The payload ClientAP's ReportMQTask publishes.
                DeviceHWMonitor report = new DeviceHWMonitor();
                report.Computer = new ComputerMonitor { ComputerID = device.Computer.ComputerID, Capacity = 77 };
                report.vBattery.AddRange(Monitors(device));
                StringWriter writer = new StringWriter();
                new XmlSerializer(typeof(DeviceHWMonitor)).Serialize(writer, report);

                Assert.True(CoreServiceFixture.WaitFor(() =>
                {
                    client.Publish("valderen/dravonix/venus/LE-MQTT-01", Encoding.UTF8.GetBytes(writer.ToString()));
                    Thread.Sleep(300);
                    return OClient.Instance.Info.QueryComputerMonitor(device.Computer.ComputerID).Capacity == 77;
                }));
            }
            finally
            {
                client.Disconnect();
                control.Close();
                broker.Stop();
            }
        }

        [Fact]
        public void AlarmEventIsMailedToSmtpServer()
        {
            using (SmtpSink sink = new SmtpSink())
            {
                ComputerInfo computer = m_server.Register("LE-MAIL-01");
                m_server.ReportEvent(computer, AlertMessageType.LowDiskLifespan, "2");
                Assert.True(CoreServiceFixture.WaitFor(() => OClient.Instance.Info.QueryAlarm2Event().Any(e => e.ObjectID == computer.ComputerID)));

                Alarm2SmtpInfoItem setting = new Alarm2SmtpInfoItem
                {
                    UserKey = CollectUtil.Encrypt("admin"),
                    Enable = 1,
                    SendAccount = "dravonix@example.test",
                    SendPassword = CollectUtil.Encrypt("secret"),
                    Server = "127.0.0.1",
                    ServerPort = sink.Port,
                    Receiver = "nurse@example.test",
                    StartTime = DateTime.UtcNow,
                    Freq = 1
                };
                Assert.Equal(SystemCmdStatus.Success, OClient.Instance.Info.SubmitSMTPSetting(m_server.Admin(), setting));

                // The hourly scan of the save tick, run once now.
                Type manager = typeof(CollectUtil).Assembly.GetType("valderen.Dravonix.DataManager");
                object mail = manager.GetField("m_mailController", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(manager.GetProperty("Instance").GetValue(null));
                mail.GetType().GetMethod("DebugScan").Invoke(mail, null);

                Assert.True(CoreServiceFixture.WaitFor(() => sink.Mails.Any(m => m.Contains("LE-MAIL-01")), 10));
            }
        }
    }

    /// <summary>
    /// Test helper: a minimal SMTP server on 127.0.0.1 that keeps the DATA of each mail.
    /// </summary>
    public class SmtpSink : IDisposable
    {
        private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<string> m_mails = new List<string>();

        public SmtpSink()
        {
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        public List<string> Mails
        {
            get
            {
                lock (m_mails)
                {
                    return new List<string>(m_mails);
                }
            }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = m_listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                        writer.WriteLine("220 sink");
                        string line;
                        while ((line = reader.ReadLine()) != null && !line.StartsWith("QUIT"))
                        {
                            if (line.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 go on");
                                StringBuilder data = new StringBuilder();
                                while ((line = reader.ReadLine()) != null && line != ".")
                                {
                                    data.AppendLine(line);
                                }
                                lock (m_mails)
                                {
                                    m_mails.Add(data.ToString());
                                }
                            }
                            writer.WriteLine("250 ok");
                        }
                        writer.WriteLine("221 bye");
                    }
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        public void Dispose()
        {
            m_listener.Stop();
        }
    }
}
