using System.Collections.Generic;
using valderen.Dravonix;
using valderen.Dravonix.Model;

namespace ClientAP.Hardware
{
    /// <summary>
    /// Last complete scan of a charger collector. A scan that does not finish is covered by
    /// replaying it, but only a few times in a row; after that the charger reads as absent until a
    /// scan finishes again.
    /// </summary>
    class UPowerCollectorCache
    {
        private const int m_iMaxRecovery = 5;

        private List<PowerDeviceEntity> m_vAllEntity = new List<PowerDeviceEntity>();
        private int m_iRecoveryCount;

        /// <summary>
        /// Keeps the entities of a finished scan.
        /// </summary>
        public void Copy(PowerDeviceWarp source)
        {
            m_vAllEntity.Clear();
            source.ExportAllEntity(m_vAllEntity);
        }

        /// <summary>
        /// True once the cache has covered m_iMaxRecovery unfinished scans in a row.
        /// </summary>
        public bool CheckRaiseException()
        {
            return m_iRecoveryCount >= m_iMaxRecovery;
        }

        /// <summary>
        /// Puts the kept entities into target, which the collector has just reset. bFromCache is
        /// true when they stand in for a scan that did not finish.
        /// </summary>
        public void Recovery(PowerDeviceWarp target, bool bFromCache)
        {
            if (bFromCache)
            {
                m_iRecoveryCount++;
                if (m_iRecoveryCount == m_iMaxRecovery)
                {
                    RuntimeLog.Instance.Log(LogStatus.Warning, "Charger scan not responsed, stop using cache data.");
                }
            }
            else
            {
                m_iRecoveryCount = 0;
            }

            foreach (PowerDeviceEntity entity in m_vAllEntity)
            {
                target.AddEntity(entity);
            }
        }
    }
}
