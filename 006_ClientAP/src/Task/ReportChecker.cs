using System.Collections.Generic;
using valderen.Dravonix;

namespace ClientAP.Task
{
    /// <summary>
    /// Check collect result is error, if the error event is repeated, then report event to server
    /// </summary>
    class ReportChecker
    {
        EventTrack m_reportChecker = new valderen.Dravonix.EventTrack();

        public ReportChecker()
        {

        }

        /// <summary>
        /// Returns false only when some battery reading is invalid and EventTrack reports it as not
        /// repeated. An empty list or all-valid readings return true. With several invalid
        /// readings, IsRepeated is called once each and the last call decides.
        /// </summary>
        public bool IsErrorRepeated(List<BatteryMonitor> vMonitor)
        {
            bool bReport = true;
            foreach (BatteryMonitor monitor in vMonitor)
            {
                if (!monitor.IsValid())
                {
                    if (m_reportChecker.IsRepeated())
                    {
                        bReport = true;
                    }
                    else
                    {
                        bReport = false;
                    }
                }
            }
            return bReport;
        }
    };
}
