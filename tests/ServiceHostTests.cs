using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using valderen.Dravonix;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the built service (009) with its README command under mono-service, on 127.0.0.1 and
    /// free ports, calls one operation of each service as the programs do, then stops it.
    /// </summary>
    [Collection("CoreService")]
    public class ServiceHostTests
    {
        private static T Channel<T>(int port, string service, BasicHttpBinding binding)
        {
            Uri uri = new UriBuilder("http", "127.0.0.1", port, "valderen/" + service).Uri;
            return new ChannelFactory<T>(binding).CreateChannel(new EndpointAddress(uri));
        }

        [Fact]
        public void MonoService_OpensFourServicesAndBroker_AndStopClosesThem()
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
            string data = CollectUtil.GetDataFolder();
            string lockFile = Path.Combine(Path.GetTempPath(), "svc_" + Guid.NewGuid().ToString("N") + ".lock");
            int port = CoreServiceFixture.FreePort(), mqtt = CoreServiceFixture.FreePort();
            // This process shares service.cfg and may save it at any time: it holds the same
            // values while the service reads them.
            ConfigData config = Config.Instance.Data;
            int oldPort = config.ServerPort, oldMqtt = config.MQTTPort;
            bool oldUseMqtt = config.UseMQTT;
            string oldName = config.DefaultAccountName, oldPass = config.DefaultAccountPass;
            bool bNewDatabase = !File.Exists(Path.Combine(data, "Dravonix.db"));
            bool bNewClips = !Directory.Exists(Path.Combine(data, "Clips"));
            config.ServerPort = port;
            config.MQTTPort = mqtt;
            config.UseMQTT = true;
            if (bNewDatabase)
            {
                config.DefaultAccountName = CollectUtil.Encrypt("admin");
                config.DefaultAccountPass = CollectUtil.HashEncrypt("dravonix");
            }
            Config.Instance.Save();

            ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(root, "009_CollectHostService", "start-service.sh"));
            start.UseShellExecute = false;
            start.EnvironmentVariables["SERVER_PORT"] = port.ToString();
            start.EnvironmentVariables["MQTT_PORT"] = mqtt.ToString();
            start.EnvironmentVariables["SERVICE_LOCK"] = lockFile;
            Process.Start(start).WaitForExit();
            try
            {
                BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.None);
                IonyxInfomation info = Channel<IonyxInfomation>(port, "InformationService", binding);
                DateTime limit = DateTime.UtcNow.AddSeconds(90);
                ServerDBStatus status = ServerDBStatus.Default;
                while (status != ServerDBStatus.Ready && DateTime.UtcNow < limit)
                {
                    Thread.Sleep(1000);
                    try { status = info.QueryDatabaseStatus(); } catch (CommunicationException) { }
                }
                Assert.Equal(ServerDBStatus.Ready, status);
                Assert.True(File.Exists(Path.Combine(data, "Dravonix.db")));

                Assert.Equal(SystemCmdStatus.Default, Channel<IonyxSystem>(port, "SystemService", binding).CheckSession(new AccountSession()).Status);
                Assert.NotNull(Channel<IonyxCollect>(port, "CollectService", binding).QueryServerProperty());
                BasicHttpBinding stream = new BasicHttpBinding(BasicHttpSecurityMode.None);
                CollectUtil.SetupStreamBinding(stream);
                Assert.NotNull(Channel<IonyxStream>(port, "StreamService", stream).QueryCurrentUpgrade());

                uPLibrary.Networking.M2Mqtt.MqttClient client = new uPLibrary.Networking.M2Mqtt.MqttClient("127.0.0.1", mqtt, false, null, null, uPLibrary.Networking.M2Mqtt.MqttSslProtocols.None);
                Assert.Equal(0, client.Connect("ServiceHostTests"));
                client.Disconnect();
            }
            finally
            {
                Process.Start("bash", "-c \"kill $(cat " + lockFile + ")\"").WaitForExit();
                config.ServerPort = oldPort;
                config.MQTTPort = oldMqtt;
                config.UseMQTT = oldUseMqtt;
                config.DefaultAccountName = oldName;
                config.DefaultAccountPass = oldPass;
                Config.Instance.Save();
            }
            Thread.Sleep(5000);
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
            // The data folder is left as it was: a database the service created is removed.
            if (bNewDatabase)
            {
                File.Delete(Path.Combine(data, "Dravonix.db"));
            }
            if (bNewClips)
            {
                Directory.Delete(Path.Combine(data, "Clips"), true);
            }
        }
    }
}
