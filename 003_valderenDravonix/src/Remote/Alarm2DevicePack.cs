/*
 * Gathers the computers and batteries of one report and hands them out one at a time through two
 * forward-only cursors. Computers are deduplicated by ComputerID and kept both in a lookup map and
 * in an ordered list. Batteries are kept in arrival order, and the map lets each battery be
 * matched to its owning computer. Callers add everything first, then drain the computers with
 * IsComputerValid and GetComputer, and the batteries with IsBatteryValid and GetBattery. Each Get
 * call fills the passport it is given. Nothing in the class rewinds the cursors, so a pack can be
 * drained only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valderen.Dravonix.Remote
{
    /// <summary>
    /// 因為支援電池的健康資料，一張包裹中可能有多台監控設備及多個電池。
    /// 多個設備檢查時本包裹藉由順序逐一取出每個設備進行檢查。
    /// </summary>
    public class Alarm2DevicePack
    {
        /// <summary>
        /// 目前下一個監控設備檢查的索引
        /// </summary>
        private int m_computerIndex;
        /// <summary>
        /// 目前下一個監控設備電池檢查的索引
        /// </summary>
        private int m_batteryIndex;
        /// <summary>
        /// 設備包含監控設備的數量
        /// </summary>
        public int ComputerCount
        {
            get
            {
                return m_vComputer.Count;
            }
        }
        /// <summary>
        /// 包裹內含電池的數量
        /// </summary>
        public int BatteryCount
        {
            get
            {
                return m_vBattery.Count;
            }
        }
        /// <summary>
        /// 表示還有下一個監控設備
        /// </summary>
        public bool IsComputerValid
        {
            get
            {
                // True while the cursor still points inside the list; for example, with 2
                // computers it is true for indices 0 and 1 and false once GetComputer has advanced
                // the index to 2.
                return m_computerIndex < m_vComputer.Count;
            }
        }
        /// <summary>
        /// 表示還有下一個電池
        /// </summary>
        public bool IsBatteryValid
        {
            get
            {
                return m_batteryIndex < m_vBattery.Count;
            }
        }
        /// <summary>
        /// 依MAP索引的包裹監控設備
        /// </summary>
        private Dictionary<int, ComputerInfo> m_mapComputer = new Dictionary<int, ComputerInfo>();
        /// <summary>
        /// 依陣列順序儲存的監控設備
        /// </summary>
        private List<ComputerInfo> m_vComputer = new List<ComputerInfo>();
        /// <summary>
        /// 依陣列順序儲存包裹中電池
        /// </summary>
        private List<BatteryInfo> m_vBattery = new List<BatteryInfo>();

        public Alarm2DevicePack()
        {
        }
        /// <summary>
        /// 紀錄監控設備
        /// </summary>
        /// <param name="computer">監控設備資料</param>
        public void AddComputer(ComputerInfo computer)
        {
            // The first computer with a given ComputerID wins; later duplicates are ignored and
            // never reach the ordered list.
            if (!m_mapComputer.ContainsKey(computer.ComputerID))
            {
                m_mapComputer.Add(computer.ComputerID, computer);
                m_vComputer.Add(computer);
            }
        }
        /// <summary>
        /// 紀錄監控設備的電池
        /// </summary>
        /// <param name="computer">監控設備資料</param>
        /// <param name="battery">監控設備的電池資料</param>
        public void AddBattery(ComputerInfo computer, BatteryInfo battery)
        {
            int computerid = battery.LastMonitor.ComputerID;
            // The battery's owner is put only in the map, not in m_vComputer, so ComputerCount and
            // GetComputer never see it. Example: AddBattery(computer 7, battery whose
            // LastMonitor.ComputerID is 7) leaves ComputerCount at 0, but GetBattery can still
            // resolve computer 7. An id of 0 or less, or one that differs from
            // computer.ComputerID, registers nothing.
            if (computerid > 0 && computerid == computer.ComputerID && !m_mapComputer.ContainsKey(computerid))
            {
                m_mapComputer.Add(computer.ComputerID, computer);
            }

            // The battery is appended even when its owner could not be registered, so BatteryCount
            // counts every call.
            m_vBattery.Add(battery);
        }
        /// <summary>
        /// 取出下一個監控設備並填入檢查對象
        /// </summary>
        /// <param name="device">要填入資料的檢查對象</param>
        /// <returns>下一個包裹出去的設備</returns>
        public Alarm2Passport GetComputer(Alarm2Passport device)
        {
            // Returns null once all computers have been handed out; the passport is not touched in
            // that case.
            if (m_computerIndex >= m_vComputer.Count)
            {
                return null;
            }
            ComputerInfo temp = m_vComputer[m_computerIndex];
            device.TargetType = DeviceType.Computer;
            device.ComputerID = temp.ComputerID;
            device.DeviceSN = temp.ComputerSN;
            device.ComputerInfo = temp;
            // The cursor advances only after the passport is filled, so each computer is handed
            // out exactly once.
            m_computerIndex++;
            return device;
        }
        /// <summary>
        /// 取出下一個電池並填入檢查對象
        /// </summary>
        /// <param name="device">要填入資料的檢查對象</param>
        /// <returns>回傳下一出去的設備物件</returns>
        public Alarm2Passport GetBattery(Alarm2Passport device)
        {
            if (m_batteryIndex >= m_vBattery.Count)
            {
                return null;
            }
            // 判斷電池是否有電腦，因為只有電腦上傳的電池才會有關聯的監控電腦
            BatteryInfo temp = m_vBattery[m_batteryIndex];
            int computerid = temp.LastMonitor.ComputerID;
            // The passport is filled only when the battery's LastMonitor.ComputerID is positive
            // and known in the map.
            if (computerid > 0 && m_mapComputer.ContainsKey(computerid))
            {
                device.TargetType = DeviceType.Battery;
                device.ComputerID = computerid;
                device.DeviceSN = temp.BatterySN;
                device.BatteryInfo = temp;
                device.ComputerInfo = m_mapComputer[computerid];
            }
            // The cursor advances whether or not a matching computer was found.
            m_batteryIndex++;

            // When no computer matched, the same passport comes back non-null with the fields it
            // already held, so a non-null result does not by itself mean the passport now
            // describes this battery.
            return device;
        }
    }
}
