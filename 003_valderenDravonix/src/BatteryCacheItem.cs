/*
 * Keeps one battery's info together with a capped, oldest-first history of its monitor samples.
 * AddMonitor filters each sample before storing it, and every stored sample also becomes the
 * info's LastMonitor. GetAllMonitor hands out a copy of the history, and IsValid reports whether a
 * usable sample exists.
 */
using System;
using System.Collections.Generic;

namespace valderen.Dravonix
{
    class BatteryCacheItem
    {
        BatteryInfo m_info;
        public BatteryInfo Info
        {
            get { return m_info; }
        }
        /// <summary>
        /// History in arrival order: the first node is the oldest sample and is the one trimmed
        /// when the cap is hit.
        /// </summary>
        LinkedList<BatteryMonitor> m_vMonitor = new LinkedList<BatteryMonitor>();
        public BatteryCacheItem(BatteryInfo info)
        {
            m_info = info;
        }

        public void AddMonitor( BatteryMonitor monitor )
        {
            bool bAdd = true;
            // Only logs, and only in advanced mode once some history exists; it does not decide
            // whether the sample is kept.
            if (Config.Instance.Data.ShowAdvanceMode && !monitor.IsValid() &&
                m_vMonitor.Count > 0)
            {
                RuntimeLog.Instance.Log(LogStatus.Warning,
                    "Battery monitor not valid, SN: " + Info.BatterySN + 
                    ", RunStatus: " + monitor.RunStatus.ToString() +
                    ", PowerStatus: " + monitor.PowerStatus.ToString());
            }
            // An offline sample that fails its own check is not stored. Its run status is still
            // copied onto the current last sample, so the offline state stays visible in Info.
            if (monitor.RunStatus == OperateStatus.Offline &&
                !monitor.IsValid())
            {
                m_info.LastMonitor.RunStatus = monitor.RunStatus;
                bAdd = false;
            }
            if (bAdd)
            {
                // The count is checked before appending, so the history peaks at 201: with 201
                // held, one is dropped and one added; with 200 held, nothing is dropped.
                if (m_vMonitor.Count > 200)
                {
                    m_vMonitor.RemoveFirst();
                }
                m_vMonitor.AddLast(monitor);
                m_info.LastMonitor = monitor;
            }
        }

        public void UpdateInfo( BatteryInfo info )
        {
            // Replaces the info object but keeps the sample history; later AddMonitor calls set
            // LastMonitor on the new object.
            m_info = info;
        }

        public List<BatteryMonitor> GetAllMonitor()
        {
            // Returns a new list, so later additions or trims do not change what the caller holds.
            return new List<BatteryMonitor>(m_vMonitor);
        }

        public Boolean IsValid()
        {
            Boolean bResult = false;
            if (m_vMonitor.Count > 0)
            {
                // Needs a last sample whose LogTime has positive Ticks, so a sample left at the
                // default time does not count.
                if (Info.LastMonitor.LogTime.Ticks > 0)
                {
                    bResult = true;
                }
            }
            return bResult;
        }
    }
}
