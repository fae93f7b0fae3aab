using System;
using System.IO;
using System.Xml.Serialization;
using valderen.Dravonix;

namespace ClientAP.Task
{
    /// <summary>
    /// Keeps the last record of the Zeus battery in a file of the data folder, written again only
    /// when the record changes.
    /// </summary>
    public class BatteryKeeper
    {
        static BatteryKeeper instance = null;
        private static readonly object _accessKey = new object();

        public static BatteryKeeper Instance
        {
            get
            {
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new BatteryKeeper();
                    }
                    return instance;
                }
            }
        }

        private BatteryInfo m_lastSaved;

        private BatteryKeeper()
        {
        }

        public void Save(BatteryInfo info)
        {
            lock (_accessKey)
            {
                if (m_lastSaved != null && !m_lastSaved.IsModify(info))
                {
                    return;
                }

                try
                {
                    XmlSerializer xmlSerial = new XmlSerializer(typeof(BatteryInfo));
                    using (StreamWriter writer = new StreamWriter(Path.Combine(CollectUtil.GetDataFolder(), "battery_keeper.xml"), false))
                    {
                        xmlSerial.Serialize(writer, info);
                    }
                    m_lastSaved = info.Clone();
                }
                catch (Exception e)
                {
                    RuntimeLog.Instance.Exception("Save battery keeper error,", e);
                }
            }
        }
    }
}
