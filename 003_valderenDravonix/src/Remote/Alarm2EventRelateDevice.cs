/*
 * Remembers the last alert type recorded for each computer id and each battery id, in two separate
 * maps. CheckEventStatus combines that record with the device's online state. For an offline
 * device, a recorded alert type is copied back onto the device's LastMonitor, unless that value is
 * MultiAlert.
 */
using System.Collections.Generic;

namespace valderen.Dravonix.Remote
{
    /// <summary>
    /// 記錄監控設備與電池的監控事件
    /// </summary>
    public class Alarm2EventRelateDevice
    {
        /// <summary>
        /// 電腦的監控事件
        /// </summary>
        private Dictionary<int, AlertMessageType> m_mapComputer = new Dictionary<int, AlertMessageType>();
        /// <summary>
        /// 電池的監控事件
        /// </summary>
        private Dictionary<int, AlertMessageType> m_mapBattery = new Dictionary<int, AlertMessageType>();

        public Alarm2EventRelateDevice()
        {
        }
        /// <summary>
        /// 加入要追蹤的監控設備或電池
        /// </summary>
        /// <param name="type">監控設備或電池</param>
        /// <param name="Id">監控設備或電池的編號</param>
        /// <param name="alarm">監控項目</param>
        public void AddDevice(DeviceType type, int Id, AlertMessageType alarm)
        {
            // Adding an id that is already known replaces its alert type, so each id keeps only
            // the latest value. A DeviceType other than Computer or Battery is ignored.
            if (type == DeviceType.Computer)
            {
                if (!m_mapComputer.ContainsKey(Id))
                {
                    m_mapComputer.Add(Id, alarm);
                }
                else
                {
                    m_mapComputer[Id] = alarm;
                }
            }
            else if (type == DeviceType.Battery)
            {
                if (!m_mapBattery.ContainsKey(Id))
                {
                    m_mapBattery.Add(Id, alarm);
                }
                else
                {
                    m_mapBattery[Id] = alarm;
                }
            }
        }
        /// <summary>
        /// 檢查監控事件是否存在
        /// </summary>
        /// <param name="type">監控設備或電池</param>
        /// <param name="Id">監控設備或電池的編號</param>
        /// <returns>true:監控事件存在。false:監控事件不存在</returns>
        public bool IsEventExist(DeviceType type, int Id)
        {
            bool bExist = false;
            if (type == DeviceType.Computer)
            {
                if (m_mapComputer.ContainsKey(Id))
                {
                    bExist = true;
                }
            }
            else if (type == DeviceType.Battery)
            {
                if (m_mapBattery.ContainsKey(Id))
                {
                    bExist = true;
                }
            }
            return bExist;
        }
        /// <summary>
        /// 檢查監控設備是否有監控事件與在線狀態
        /// </summary>
        /// <param name="cInfo">監控設備資料</param>
        /// <param name="bOnline">表示設備是否在線</param>
        /// <returns>true:監控事件存在或設備不在線。false:監控事件不存在</returns>
        public bool CheckEventStatus(ComputerInfo cInfo, bool bOnline)
        {
            bool bExist = false;
            // Online: the result only reports whether an event is recorded for this ComputerID.
            if (bOnline)
            {
                if (IsEventExist(DeviceType.Computer, cInfo.ComputerID))
                {
                    bExist = true;
                }
            }
            else
            {
                // Offline: if an event is recorded, its alert type is written onto
                // cInfo.LastMonitor, but a MultiAlert value already there is kept.
                if (IsEventExist(DeviceType.Computer, cInfo.ComputerID))
                {
                    if (cInfo.LastMonitor.AlertType != AlertMessageType.MultiAlert)
                    {
                        cInfo.LastMonitor.AlertType = m_mapComputer[cInfo.ComputerID];
                    }
                }
                // Offline always yields true, whether or not an event was recorded.
                bExist = true;
            }
            return bExist;
        }
        /// <summary>
        /// 檢查監控設備的電池是否有監控事件與在線狀態
        /// </summary>
        /// <param name="cInfo">電池資料</param>
        /// <param name="bOnline">表示設備是否在線</param>
        /// <returns>true:監控事件存在或設備不在線。false:監控事件不存在</returns>
        public bool CheckEventStatus(BatteryInfo cInfo, bool bOnline)
        {
            bool bExist = false;
            if (bOnline)
            {
                if (IsEventExist(DeviceType.Battery, cInfo.BatteryID))
                {
                    bExist = true;
                }
            }
            else
            {
                // Same rule as the computer overload, keyed by BatteryID in the battery map;
                // offline always returns true.
                if (IsEventExist(DeviceType.Battery, cInfo.BatteryID))
                {
                    if (cInfo.LastMonitor.AlertType != AlertMessageType.MultiAlert)
                    {
                        cInfo.LastMonitor.AlertType = m_mapBattery[cInfo.BatteryID];
                    }
                }
                bExist = true;
            }
            return bExist;
        }
    }
}
