/*
 * Serves UPower-Pro-43 batteries from slots 2 to 5. It keeps a typed collector reference so
 * detection can reset the board first.
 */
using System.Collections.Generic;
using valderen.Dravonix;
using valderen.Dravonix.Model;

namespace ClientAP.Hardware
{
    class UPowerPro43DeviceProvider : UPowerDeviceProvider
    {
        private UPowerPro43Collector m_collector;

        public void DetectUPowerPro43Charger()
        {
            if (m_collector != null)
                m_collector.ResetDevice();
            m_iStartSlotID = 2;
            m_iEndSlotID = 5;
            m_bSleepInForceSync = false;
            DetectUPower();
        }

        /// <summary>
        /// Reruns detection every 500 ms, up to nRetry times, and returns true once Plugged is
        /// false. The default of 3 waits about 1.5 s plus detection time.
        /// </summary>
        public bool RetryToRemove(int nRetry = 3)
        {
            for (int retry = 1; retry <= nRetry; retry++)
            {
                System.Threading.Thread.Sleep(500);

                DetectUPowerPro43Charger();
                if (!Plugged)
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, string.Format("[UPower-Pro-43] Device remove, Retry times: {0}", retry));
                    return true;
                }
            }
            return false;
        }

        protected override bool ScanCollector()
        {
            // Created once. m_collector mirrors Collector so that ResetDevice stays callable.
            if (Collector == null)
            {
                m_collector = new UPowerPro43Collector();
                Collector = m_collector;
            }

            return Collector.Sync();
        }

        /// <summary>
        /// Returns the batteries found in slots 2 to 5 in ascending order, or an empty list when
        /// nothing is plugged.
        /// </summary>
        public override List<UPowerBatteryProvider> GetAllBattery()
        {
            var lRet = new List<UPowerBatteryProvider>();
            if (Plugged == true)
            {
                List<int> lKeys = new List<int>();
                lKeys.Add(2);
                lKeys.Add(3);
                lKeys.Add(4);
                lKeys.Add(5);
                    foreach (int ikey in lKeys)
                    {
                        if (m_mapAllBattery.ContainsKey(ikey))
                        {
                            lRet.Add(m_mapAllBattery[ikey]);
                        }
                    }
            }
            return lRet;
        }
    }
}
