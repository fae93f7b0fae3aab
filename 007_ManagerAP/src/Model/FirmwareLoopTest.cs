/*
 * Returns firmware file paths on a timer, alternating between the newest file and the older ones
 * taken in turn. SetupFile sorts the given paths as strings and treats the last as latest.
 * CheckTest is meant to be polled: it returns a path once each interval has passed and an empty
 * string otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valderen.Dravonix;
using System.ServiceModel;

namespace ManagerAP.Model
{
    class FirmwareLoopTest
    { 
        /// <summary>
        /// Time the last path was returned; it starts at DateTime.MinValue, so the first CheckTest
        /// call returns a path at once.
        /// </summary>
        DateTime m_tick;

        bool m_bSwitchLatest = false;
        int m_olderIndex = 0;

        List<string> m_vOlderFile = new List<string>();
        string m_latestFile = String.Empty;

        /// <summary>
        /// Seconds that must pass between two returned paths.
        /// </summary>
        double m_interval = 30;

        public FirmwareLoopTest()
        {
        }

        public void SetupFile(string[] files)
        {
            List<string> vAllFile = new List<string>();

            foreach (string file in files)
            {
                vAllFile.Add(file);
            }

            // String order decides which file counts as latest; for example, fw_2.bin sorts after
            // fw_10.bin.
            vAllFile.Sort(
                delegate(string x, string y)
                {
                    return x.CompareTo(y);
                }
            );

            // Last throws on an empty list, so files must hold at least one path.
            m_latestFile = vAllFile.Last();

            for (int i = 0; i < vAllFile.Count - 1; ++i)
            {
                m_vOlderFile.Add(vAllFile[i]);
            }
        }

        public String CheckTest()
        {
            string ret = String.Empty;

            // Example with sorted files a, b, c: successive due calls return a, c, b, c, a, c.
            // Math.Abs lets a backwards clock change also count as elapsed time.
            if (Math.Abs((DateTime.UtcNow - m_tick).TotalSeconds) > m_interval)
            {
                if (m_bSwitchLatest)
                {
                    ret = m_latestFile;
                }
                else
                {
                    // With a single file m_vOlderFile is empty and the latest file is used on the older turn.
                    ret = m_vOlderFile.Count > 0 ? m_vOlderFile[m_olderIndex] : m_latestFile;

                    ++m_olderIndex;
                    if (m_olderIndex >= m_vOlderFile.Count)
                    {
                        m_olderIndex = 0;
                    }
                }

                m_bSwitchLatest = !m_bSwitchLatest;
                m_tick = DateTime.UtcNow;
            }

            return ret;
        }
    }
}
