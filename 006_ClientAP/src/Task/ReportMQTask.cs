/*
 * Publishes the sampler's current computer and battery readings over MQTT as an XML document, on a
 * topic keyed by the computer serial number. The constructor opens the broker connection to the
 * service host on the configured MQTT port. Run reconnects when that host changes and then
 * publishes one snapshot. Stop or Release disconnects and drops the sampler, so later runs return
 * early.
 */
using System.Collections.Generic;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ClientAP.Hardware;
using uPLibrary.Networking.M2Mqtt;

namespace ClientAP.Task
{
    public class ReportMQTask : OTask
    {
        private HardwareSampler m_computer = null;
        private MqttClient m_client = null;
        private string m_csServerHost = string.Empty;

        public ReportMQTask(HardwareSampler computer)
        {
            Name = "ReportMQTask";
            m_computer = computer;
            InitialClient();
            // Automatic release is off so the connection survives between runs; Stop turns it on
            // when IsBusy reports a run in progress.
            m_bAutoRelease = false;
        }

        public void Stop()
        {
            if (!IsBusy())
            {
                CloseConnection();
            }
            else
            {
                m_bAutoRelease = true;
            }
        }

        private void CloseConnection()
        {
            if (m_client != null)
            {
                m_client.Disconnect();
                m_client = null;
            }
            // Clearing the sampler makes later calls to Run and InitialClient stop at their null
            // checks, so a closed task does not reconnect.
            m_computer = null;
        }

        private void InitialClient()
        {
            if ((m_client == null) && (m_computer != null))
            {
                m_csServerHost = OClient.Instance.ServiceUri.Host;
                m_client = new MqttClient(m_csServerHost, Config.Instance.Data.MQTTPort, false, null, null, MqttSslProtocols.None);
                // The serial number is used as the MQTT client ID here and, in Run, as the last
                // part of the publish topic.
                m_client.Connect(m_computer.Info.ComputerSN);
            }
        }

        protected override void Run()
        {
            if (!OClient.Instance.CheckValid())
            {
                return;
            }

            if (m_computer == null)
            {
                return;
            }

            // The host is cached at connect time. If the service URI now names a different host,
            // the old connection is dropped and a new one is opened to the new host.
            if ((m_client != null) && (m_csServerHost != OClient.Instance.ServiceUri.Host))
            {
                m_client.Disconnect();
                m_client = null;

                InitialClient();
            }

            if (m_client == null)
            {
                return;
            }

            List<BatteryMonitor> vBatMonitor = new List<BatteryMonitor>();
            m_computer.CollectResult(vBatMonitor);

            DeviceHWMonitor deviceMeaseure = new DeviceHWMonitor();
            deviceMeaseure.Computer = m_computer.Monitor;
            foreach (BatteryMonitor bat in vBatMonitor)
            {
                deviceMeaseure.vBattery.Add(bat);
            }

            System.Xml.Serialization.XmlSerializer xmlSerial = new System.Xml.Serialization.XmlSerializer(typeof(DeviceHWMonitor));
            System.IO.StringWriter writer = new System.IO.StringWriter();
            xmlSerial.Serialize(writer, deviceMeaseure);
            string str = writer.ToString();

            string strTopic = "valderen/dravonix/venus/" + m_computer.Info.ComputerSN;
            m_client.Publish(strTopic, System.Text.Encoding.UTF8.GetBytes(str));
        }

        protected override void Release()
        {
            CloseConnection();
        }
    };
}
