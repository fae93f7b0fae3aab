/*
 * Sends outgoing MQTT messages on thread-pool threads. MQPublishHelper creates one MQPublishTask
 * subclass per send and queues its Run. Run calls the subclass's PrepareMessage to fill in topic
 * and payload, then passes the task to MQControl.PublishMQMessage only when both are non-empty. A
 * task whose preparation fails or finds nothing to send is dropped silently.
 */
using System;
using System.Threading;
using valderen.Dravonix.Remote;

namespace valderen.Dravonix.MQTT
{
    class MQPublishHelper
    {
        MQControl m_control;
        public MQPublishHelper(MQControl control)
        {
            m_control = control;
        }

        public void SendCommand(string SN, int ID, string commandKey)
        {
            var cmd = new MQPublishCommand(m_control);
            cmd.HostSN = SN;
            cmd.ComputerID = ID;
            cmd.LastCommandKey = commandKey;
            // Each call builds a new task, so concurrent sends do not share topic or message
            // fields.
            ThreadPool.QueueUserWorkItem(cmd.Run);
        }

        public void SendConfig()
        {
            var cmd = new MQPublishConfig(m_control);
            ThreadPool.QueueUserWorkItem(cmd.Run);
        }

        public void SendAlive()
        {
            var cmd = new MQPublishAlive(m_control);
            ThreadPool.QueueUserWorkItem(cmd.Run);
        }
    }

    public abstract class MQPublishTask
    {
        protected MQControl m_control;
        /// <summary>
        /// The retain flag is read by MQControl through RetainFlag. Only MQPublishConfig sets it.
        /// </summary>
        protected bool m_bRetainFlag = false;
        protected string m_csTopic = string.Empty;
        protected string m_csMessage = string.Empty;

        public MQPublishTask(MQControl control)
        {
            m_control = control;
        }

        public bool RetainFlag { get { return m_bRetainFlag; } }
        public string Topic { get { return m_csTopic; } }
        public string Message { get { return m_csMessage; } }

        /// <summary>
        /// The thread-pool callback; its state argument is ignored. With a null control or an empty
        /// topic or message, nothing is published.
        /// </summary>
        public void Run(object dummy)
        {
            PrepareMessage();

            if (m_control != null && !string.IsNullOrEmpty(Topic) && !string.IsNullOrEmpty(Message))
            {
                Console.WriteLine("Send remote topic: " + Topic);
                m_control.PublishMQMessage(this);
            }
        }

        protected abstract void PrepareMessage();
    }

    public class MQPublishCommand : MQPublishTask
    {
        public string HostSN { get; set; }
        public int ComputerID { get; set; }
        public string LastCommandKey { get; set; }

        public MQPublishCommand(MQControl control) : base(control) { }

        protected override void PrepareMessage()
        {
            try
            {
                // Looks up the command by key and computer ID. If the result is not valid, topic
                // and message stay empty and Run sends nothing.
                var cmd = CommandManager.Instance.GetCommand(new CommandExchange { Message = LastCommandKey, ComputerID = ComputerID });
                if (cmd.IsValid())
                {
                    // Each host gets its own action topic, named after its serial number.
                    m_csTopic = "valderen/dravonix/action/" + HostSN;
                    // Dates are serialized as UTC so devices in any time zone read the same
                    // instant.
                    m_csMessage = Newtonsoft.Json.JsonConvert.SerializeObject(cmd, new Newtonsoft.Json.JsonSerializerSettings { DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc });
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("MQPublishCommand prepare msg error,", ex);
            }
        }
    }

    public class MQPublishConfig : MQPublishTask
    {
        public MQPublishConfig(MQControl control) : base(control)
        {
            // Config is published as retained, so a client that subscribes later still receives
            // the latest options.
            m_bRetainFlag = true;
        }

        protected override void PrepareMessage()
        {
            try
            {
                m_csTopic = "valderen/dravonix/config";
                Newtonsoft.Json.Linq.JObject options = new Newtonsoft.Json.Linq.JObject(
                    new Newtonsoft.Json.Linq.JProperty("fcc_mode", Config.Instance.Data.CheckFCCMode),
                    new Newtonsoft.Json.Linq.JProperty("ui_lang", Config.Instance.Data.UILangPrefer)
                    );
                // The payload is an indented JSON object with just two keys, fcc_mode and ui_lang,
                // read from Config at send time.
                m_csMessage = Newtonsoft.Json.JsonConvert.SerializeObject(options, Newtonsoft.Json.Formatting.Indented);
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("MQPublishConfig prepare msg error,", ex);
            }
        }
    }

    public class MQPublishAlive : MQPublishTask
    {
        public MQPublishAlive(MQControl control) : base(control) { }

        protected override void PrepareMessage()
        {
            try
            {
                m_csTopic = "valderen/dravonix/alive";

                var info = new AccountSession();
                // Each alive message carries the current UTC time and a fixed user key, with the
                // session marked valid.
                info.CheckTime = DateTime.UtcNow;
                info.UserKey = "valderenDRAVONIXServer";
                info.SessionValid = true;
                m_csMessage = Newtonsoft.Json.JsonConvert.SerializeObject(info, new Newtonsoft.Json.JsonSerializerSettings { DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc });
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("MQPublishConfig prepare msg error,", ex);
            }
        }
    }
}
