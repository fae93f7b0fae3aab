/*
 * Holds one computer's info with a capped, oldest-first history of monitor samples. Every sample
 * is stored and also becomes the info's LastMonitor.
 */
using System;
using System.Collections.Generic;

namespace valderen.Dravonix
{
    class ComputerCacheItem
    {
        ComputerInfo m_info;
        public ComputerInfo Info
        {
            get { return m_info; }
        }
        LinkedList<ComputerMonitor> m_vMonitor = new LinkedList<ComputerMonitor>();
        public ComputerCacheItem(ComputerInfo info)
        {
            m_info = info;
        }

        public void AddMonitor( ComputerMonitor monitor )
        {
            // Trimming runs before appending, so at most 201 samples are held.
            if ( m_vMonitor.Count > 200 )
            {
                m_vMonitor.RemoveFirst();
            }
            m_vMonitor.AddLast(monitor);
            m_info.LastMonitor = monitor;
        }

        public void UpdateInfo( ComputerInfo info )
        {
            m_info = info;
        }

        public List<ComputerMonitor> GetAllMonitor()
        {
            return new List<ComputerMonitor>(m_vMonitor);
        }
        public Boolean IsValid()
        {
            Boolean bResult = false;
            if (m_vMonitor.Count > 0)
            {
                // History alone is not enough; the newest sample must carry a log time with
                // positive Ticks.
                if (Info.LastMonitor.LogTime.Ticks > 0)
                {
                    bResult = true;
                }
            }
            return bResult;
        }

    }
}
