/*
 * Hands out the battery threshold objects, one per threshold type, and uses them to decide whether
 * a battery alarm event should be kept. Filter maps the event's alert type to a threshold type,
 * and Limitation gets the bounds for that type, the adaptor power state and the battery spec taken
 * from the serial number. An event whose reading lies inside those bounds is dropped and logged.
 * The shared instance is created under a lock on first access.
 */
using System;
using System.Collections.Generic;

namespace valderen.Dravonix.Remote
{
    class BatterySpecManager
    {

        private Dictionary<BatteryThresholdType, BatteryThreshold> m_mapAllThreshold = new Dictionary<BatteryThresholdType, BatteryThreshold>();

        private static BatterySpecManager instance = null;
        private static readonly object _accessKey = new object();

        private BatterySpecManager()
        {

        }

        public static BatterySpecManager Instance
        {
            get
            {
                // The lock makes sure only one instance is ever created when several threads reach
                // this first access at the same time.
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new BatterySpecManager();
                    }
                    return instance;
                }
            }
        }
        /// <summary>
        /// 為每個異常事件類型所使用的閥值，取得專屬的評估類別，並於第一次使用時實例化該類別
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public BatteryThreshold Get(BatteryThresholdType type)
        {
            // Thresholds are created on first request and then reused.
            if (!m_mapAllThreshold.ContainsKey(type))
            {
                BatteryThreshold temp = null;
                switch (type)
                {
                    case BatteryThresholdType.Temperature:
                        temp = new BatTemperatureThreshold();
                        break;
                    case BatteryThresholdType.Current:
                        temp = new BatCurrentThreshold();
                        break;
                    case BatteryThresholdType.Voltage:
                        temp = new BatVoltageThreshold();
                        break;
                }
                
                // A type with no case, such as Default, is stored with a null value, so the lookup
                // below returns null for it.
                m_mapAllThreshold.Add(type, temp);
            }
            if (m_mapAllThreshold.ContainsKey(type))
            {
                return m_mapAllThreshold[type];
            }
            return null;
        }
        public BatteryLimitation Limitation(BatteryThresholdType type, AdaptorStatus power ,BatterySpecType specType)
        {
            BatteryLimitation rtn = null;
            BatteryThreshold temp = Get(type);
            if (temp != null)
            {
                // Temperature and current limits depend on whether the battery is charging, while
                // voltage limits depend only on the spec.
                switch (type)
                {
                    case BatteryThresholdType.Temperature://溫度
                    case BatteryThresholdType.Current://電流
                        rtn = temp.GetThreshold(power, specType);
                        break;
                    case BatteryThresholdType.Voltage://電壓
                        rtn = temp.GetThreshold(specType);
                        break;
                }
              
            }
            return rtn;
        }
        public bool Filter(Alarm2EventItem item, AdaptorStatus power)
        {
            bool ret = true;
            // The reading to check comes from the event's remark.
            float value = item.ParseFloatRemarkValue();
            BatteryThresholdType type = BatteryThresholdType.Default;
            BatterySpecType spec;
            BatteryLimitation temp;
            switch (item.AlertType)
            {
                case AlertMessageType.HighTemperature:
                    type = BatteryThresholdType.Temperature;
                    break;
                case AlertMessageType.CurrentError:
                    type = BatteryThresholdType.Current;
                    // Current is compared by size only; for example, -4200 becomes 4200 before the
                    // check.
                    value = Math.Abs(value);
                    break;
                case AlertMessageType.VoltageError:
                    type = BatteryThresholdType.Voltage;
                    break;
            }

            // The spec is derived from the event's device serial number.
            spec = CollectUtil.ConvertBatterySpec(item.DeviceSN);
            temp = Limitation(type, power, spec);
            // The event is kept unless a bounded limit exists and the value lies inside it. For
            // example, a HighTemperature event on a charging Venus battery has bounds 60 and 0:
            // the value 45 is dropped, while 62 is kept. Alert types outside the three above have
            // no threshold and are always kept.
            if (temp != null && temp.HasBound && !temp.CheckOutBound(value))
            {
                // 不符合數值範圍時不新增事件
                ret = false;
                RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Drop alarm event, sn: {0}, type: {1}, value: {2}", item.DeviceSN, item.AlertType.ToString(), item.Remark));
            }
            return ret;
        }

    }
}
