/*
 * Connects to an MQTT broker without TLS, subscribes to the device report, command result, event
 * and alive topics, and routes each received message to the device pool, the data manager or the
 * command manager. Every public method except UpdateConfig, and the receive handler, takes one
 * static lock, so connecting, publishing, cache updates and message processing never overlap, even
 * across instances. Initial must run before publishing or receiving. Close detaches the handler
 * and drops the client, so a later Initial can build a new one. CheckSessionAlive sends an alive
 * ping through the publish helper and reports false once the last alive stamp is more than 30
 * seconds old.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using valderen.Dravonix.Remote;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace valderen.Dravonix.MQTT
{
    public class MQControl
    {
        /// <summary>
        /// Static, so one lock is shared by every MQControl instance. The receive handler takes it
        /// too, which serializes incoming messages with publish, close and cache calls.
        /// </summary>
        private static readonly object _brokerKey = new object();

        private MqttClient m_MQTTClient;
        private MQDevicePool m_devicePool;
        private MQPublishHelper m_publisher;
        private DateTime m_lastAliveTime;//Because of using to compare with UTC Time, so it is a UTC Time.

        public MQControl()
        {
            m_devicePool = new MQDevicePool();
            // The helper gets this instance. Its sends are triggered from UpdateConfig,
            // CheckSessionAlive and the report branch of message handling.
            m_publisher = new MQPublishHelper(this);
        }

        public void Initial(string csServerUrl, int port)
        {
            lock (_brokerKey)
            {
                try
                {
                    // Plain TCP, with no broker or client certificate and no SSL protocol. If
                    // construction or Subscribe fails, the error is only logged. PublishMQMessage
                    // checks IsConnected, so after a failed connect, publishes are skipped without
                    // an error.
                    m_MQTTClient = new MqttClient(csServerUrl, port, false, (X509Certificate)null, (X509Certificate)null, MqttSslProtocols.None);
                    Subscribe();
                    // Starting the alive clock here gives the broker 30 seconds from connect to
                    // deliver its first alive message before CheckSessionAlive returns false.
                    m_lastAliveTime = DateTime.UtcNow;
                }
                catch (Exception ex)
                {
                    RuntimeLog.Instance.Exception("Connect MQTT error,", ex);
                }
            }
        }

        public void InitialCache(List<ComputerInfo> vComputer, List<BatteryInfo> vBattery)
        {
            lock (_brokerKey)
            {
                if (m_devicePool != null)
                {
                    m_devicePool.InitialCache(vComputer, vBattery);
                }
            }
        }

        public List<MQDeviceUnit> GetAllDevice()
        {
            lock (_brokerKey)
            {
                if (m_devicePool != null)
                {
                    return m_devicePool.GetAllDevice();
                }
                else
                {
                    return new List<MQDeviceUnit>();
                }
            }
        }

        public void DeleteComputer(List<ComputerInfo> vInfo)
        {
            lock (_brokerKey)
            {
                if (m_devicePool != null)
                {
                    m_devicePool.DeleteComputer(vInfo);
                }
            }
        }

        public void DeleteBattery(List<BatteryInfo> vInfo)
        {
            lock (_brokerKey)
            {
                if (m_devicePool != null)
                {
                    m_devicePool.DeleteBattery(vInfo);
                }
            }
        }

        public void PublishMQMessage(MQPublishTask task)
        {
            lock (_brokerKey)
            {
                try
                {
                    // Messages are dropped without error when Initial has not run, after Close, or
                    // while the client is disconnected.
                    if (m_MQTTClient != null && m_MQTTClient.IsConnected)
                    {
                        // Sent as UTF-8 at QoS 0 (at most once), with the retain flag taken from
                        // the task.
                        m_MQTTClient.Publish(task.Topic, Encoding.UTF8.GetBytes(task.Message), (byte)0, task.RetainFlag);
                    }
                }
                catch (Exception ex)
                {
                    RuntimeLog.Instance.Exception("Publish Mqtt message error,", ex);
                }
            }
        }

        private void Subscribe()
        {
            try
            {
                if (m_MQTTClient != null)
                {
                    // The handler is attached before Connect and Subscribe, so no message
                    // delivered right after subscribing is missed.
                    m_MQTTClient.MqttMsgPublishReceived += new MqttClient.MqttMsgPublishEventHandler(client_MqttMsgPublishReceived);
                    var clientID = "valderenDRAVONIXServerV21";
                    m_MQTTClient.Connect(clientID);

                    // Each topic filter pairs with the QoS byte at the same index, and all are 0.
                    // '#' matches every subtopic, so any device id under venus/ or report/ is
                    // received.
                    m_MQTTClient.Subscribe(new string[] { "valderen/dravonix/venus/#", "valderen/dravonix/report/#", "valderen/dravonix/result", "valderen/dravonix/event", "valderen/dravonix/alive", "/requset" }, new byte[] { 0, 0, 0, 0, 0, 0 });
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Subscribe MQTT error,", ex);
            }
        }

        void client_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
        {
            lock (_brokerKey)
            {
                try
                {
                    _ProcReceivedMessage(e);
                }
                catch (Exception ex)
                {
                    RuntimeLog.Instance.Exception("Mqtt receive message error,", ex);
                }
            }
        }

        private void _ProcReceivedMessage(MqttMsgPublishEventArgs e)
        {
            string json = Encoding.UTF8.GetString(e.Message);
            // Strips double quotes, spaces and single quotes from both ends, so a payload sent as
            // a quoted JSON string becomes the bare JSON object. A payload that trims to empty is
            // ignored.
            json = json.Trim(new char[] { '"', ' ', '\'' });//Because mmqtt sdk of venus & dravonix has some difference, so here will remove the first '"' & last '"'
            if (!string.IsNullOrEmpty(json))
            {
                // Report topics carry a device id after the prefix. The parser fills the computer
                // and battery data that the pool matches against its serial-number map.
                if (e.Topic.StartsWith("valderen/dravonix/venus/") || e.Topic.StartsWith("valderen/dravonix/report/"))
                {
                    MQParser mqParser = new MQParser();
                    mqParser.Process(json);
                    // Unparsable reports are dropped without a reply.
                    if (mqParser.Exception)
                    {
                        return;
                    }
                    // Unmapped devices are registered inside ProcessMonitor, which then returns a
                    // freshly constructed monitor. So only reports from already-known devices
                    // carry checked readings into the cache and command check.
                    DeviceHWMonitor device = m_devicePool.ProcessMonitor(mqParser);
                    if (device.IsValid())
                    {
                        RemotePack pack = DataManager.Instance.CacheMonitorRecord(device.Computer, device.vBattery);
                        if (!string.IsNullOrEmpty(pack.LastCommandKey))
                        {
                            // Cuts the 18-character prefix valderen/dravonix/ but keeps the
                            // branch. For example, topic valderen/dravonix/venus/ab12 gives
                            // venus/ab12 as the reply target.
                            string pk_id = e.Topic.Substring(18, e.Topic.Length - 18);
                            m_publisher.SendCommand(pk_id, device.Computer.ComputerID, pack.LastCommandKey);
                        }
                    }
                }
                else if (e.Topic == "valderen/dravonix/result")
                {
                    if (!string.IsNullOrEmpty(json))
                    {
                        // Malformed JSON throws here and is logged by the handler's catch. The
                        // result is wrapped in a one-item list because UpdateCommand takes a
                        // batch.
                        CommandExchange cmdResult = JsonConvert.DeserializeObject<CommandExchange>(json);
                        if (cmdResult != null)                                                   
                        {
                            List<CommandExchange> vResult = new List<CommandExchange>();
                            vResult.Add(cmdResult);
                            Console.WriteLine(string.Format("Receive command result, ID: {0}, Computer: {1}, Status: {2}.", cmdResult.CommandID, cmdResult.ComputerID, cmdResult.Status.ToString()));
                            CommandManager.Instance.UpdateCommand(vResult);                           
                        }
                    }
                }
                else if (e.Topic == "valderen/dravonix/event")
                {
                    if (!string.IsNullOrEmpty(json))
                    {
                        Alarm2EventItem item = JsonConvert.DeserializeObject<Alarm2EventItem>(json);
                        if (item != null)
                        {
                            Console.WriteLine(string.Format("Receive event, ComputerSN: {0}, BatSN: {1}, AlertType: {2}.", item.Location, item.DeviceSN, item.AlertType));                            
                            m_devicePool.ProcessEvent(item);
                        }
                    }
                }
                else if (e.Topic == "valderen/dravonix/alive")
                {
                    if (!string.IsNullOrEmpty(json))
                    {
                        AccountSession session = JsonConvert.DeserializeObject<AccountSession>(json);
                        if (session != null)
                        {                           
                            Console.WriteLine(string.Format("Broker alive, time: {0}.", session.CheckTime.ToString()));
                            // Stores the broker's own CheckTime, which the 30-second comparison in
                            // CheckSessionAlive measures against UTC now.
                            m_lastAliveTime = session.CheckTime;
                        }
                    }
                }
            }
        }

        public void Close()
        {
            lock (_brokerKey)
            {
                try
                {
                    if (m_MQTTClient != null)
                    {
                        // A new delegate for the same instance method compares equal, so this
                        // removes the handler attached in Subscribe.
                        m_MQTTClient.MqttMsgPublishReceived -= new MqttClient.MqttMsgPublishEventHandler(client_MqttMsgPublishReceived);
                        m_MQTTClient.Disconnect();
                        // A null client makes PublishMQMessage skip and lets a later Initial
                        // create a fresh one. A second Close does nothing.
                        m_MQTTClient = null;
                        RuntimeLog.Instance.Log(LogStatus.Success, "Finish close mqtt connection.");
                    }
                }
                catch (Exception ex)
                {
                    RuntimeLog.Instance.Exception("Mqtt close error,", ex);
                }
            }
        }

        public void UpdateConfig()
        {
            m_publisher.SendConfig();
        }

        public bool CheckSessionAlive()
        {
            lock (_brokerKey)
            {
                // The ping is sent on every check, whatever the result of the staleness test.
                m_publisher.SendAlive();
                // Ticks is 0 only before Initial sets the clock, and then the session counts as
                // alive. For example, a last alive time of 12:00:00 UTC with now at 12:00:31 gives
                // 31 s > 30, so the method returns false.
                if (m_lastAliveTime.Ticks > 0)
                {
                    if ((DateTime.UtcNow - m_lastAliveTime).TotalSeconds > 30)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
