/*
 * Keeps a per-battery history of full-charge capacity (FCC) readings and decides when a change is
 * worth a warning. Monitor adds a record on the first call, and after that whenever FCC moves by
 * more than 50 or 30 minutes have passed since the last record. SaveNotifyTime and
 * IsNeedNotifyAgain limit repeat notifications to at most one per day.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using valderen.Dravonix.Export;


namespace valderen.Dravonix.Model
{
    class BatteryHealthItem
    {
        public DateTime LogTime { get; set; }
        public int FullChargeCapacity { get; set; }
        public float Temperature { get; set; }
    }

    public class BatteryHealthTracker
    {
        private List<BatteryHealthItem> m_vRecords = new List<BatteryHealthItem>();
        private DateTime m_lastNotifyTime;

        public int HealthCount { get; set; }
        public BatteryHealthFlag HealthFlag { get; private set; }

        public BatteryHealthTracker()
        {
            HealthCount = 0;
            HealthFlag = BatteryHealthFlag.Default;
            m_lastNotifyTime = new DateTime();
        }

        public void Reset()
        {
            m_vRecords.Clear();
            m_lastNotifyTime = new DateTime();
        }

        public void ResetRegister(bool bFromSuspend = false)
        {
            if (bFromSuspend)
            {
                // Call too soon to prevent event trigger by restart again after suspend
                // So it will trigger event by +1 count
                HealthCount = -1;
            }
        }

        /// <summary>
        /// The first call only stores the flag and gives no warning, so a battery already flagged
        /// at startup never returns EC_Write_Flag.
        /// </summary>
        public BatteryWarningReason Monitor(BatteryInfo info, BatteryHealthFlag flag, float temperature)
        {
            BatteryWarningReason result = BatteryWarningReason.Default;

            bool bAppend = false;
            if (m_vRecords.Count == 0)
            {
                bAppend = true;
                HealthFlag = flag;
            }
            else
            {
                BatteryHealthItem lastRecord = m_vRecords.Last();
                int iShiftingFCC = Math.Abs(info.FullChargeCapacityInmAh - lastRecord.FullChargeCapacity);
                // Adds a record for an FCC shift over 50 (e.g. 4000 to 3940) or after more than 30
                // minutes, whichever comes first.
                if (iShiftingFCC > 50 || (DateTime.UtcNow - lastRecord.LogTime).TotalMinutes > 30)
                {
                    bAppend = true;
                }

                // Compared with the last stored record, not the last reading. With a design
                // capacity of 5000, only a drop of more than 500 is logged as critical.
                if (iShiftingFCC > (info.DesignCapacityInmAh * 0.1) && info.FullChargeCapacityInmAh < lastRecord.FullChargeCapacity)
                {
                    RuntimeLog.Instance.Log(LogStatus.Critical, string.Format("Detect critical FCC decrease, SN: {0}, Slot: {1}, Cycle: {2}, FCC: {3}, Temp: {4}", info.BatterySN, info.LastMonitor.SlotID, info.Cycle, iShiftingFCC, info.LastMonitor.Temperature));
                }

                // Only a change of flag to UnderFCC returns a warning. A change back just updates
                // HealthFlag.
                if (flag != HealthFlag)
                {
                    HealthFlag = flag;
                    if (HealthFlag == BatteryHealthFlag.UnderFCC)
                    {
                        result = BatteryWarningReason.EC_Write_Flag;
                        RuntimeLog.Instance.Log(LogStatus.Critical, string.Format("Detect battery flag turn on by firmware, SN: {0}, Slot: {1}, Cycle: {2}, FCC: {3}, Temp: {4}", info.BatterySN, info.LastMonitor.SlotID, info.Cycle, info.FullChargeCapacityInmAh, info.LastMonitor.Temperature));
                    }
                }
            }

            if (bAppend)
            {
                m_vRecords.Add(new BatteryHealthItem { FullChargeCapacity = info.FullChargeCapacityInmAh, Temperature = temperature, LogTime = DateTime.UtcNow });
                RuntimeLog.Instance.Log(LogStatus.Success, string.Format("FCC record, SN: {0}, ID: {1}, Cycle: {2}, FCC: {3}, Temp: {4}", info.BatterySN, m_vRecords.Count, info.Cycle, info.FullChargeCapacityInmAh, temperature));
            }

            return result;
        }


        public void SaveNotifyTime()
        {
            m_lastNotifyTime = DateTime.UtcNow;
        }

        public bool IsNeedNotifyAgain()
        {
            // Starts at a default time, so the first check returns true. Abs also counts a stored
            // time more than a day in the future as overdue.
            if (Math.Abs((DateTime.UtcNow - m_lastNotifyTime).TotalDays) > 1)
            {
                return true;
            }
            return false;
        }
    }
}
