using System;
using valderen.Dravonix;
using valderen.Dravonix.Model;
using p09Capi;

namespace ClientAP.Hardware
{
    /// <summary>
    /// Reads the UPower charger through the vendor API that the UPS kit shares with it (p09Capi),
    /// with UPSKitCollectorDevice doing the reading; a scan that fails is covered from the cache.
    /// </summary>
    public class UPowerCollector : PowerDeviceWarp
    {
        private Collection m_upower_device = new Collection(false);
        private UPowerCollectorCache m_entityCache = new UPowerCollectorCache();

        protected override void ScanSDK()
        {
            UPSKitCollectorDevice device = new UPSKitCollectorDevice();
            try
            {
                device.BackgroundSync(m_upower_device);

                if (device.SyncStatus != DeviceSync.Finished)
                {
                    if (!m_entityCache.CheckRaiseException())
                    {
                        m_entityCache.Recovery(this, true);
                    }
                }
                else
                {
                    device.CopyResult(m_entityCache);
                    m_entityCache.Recovery(this, false);
                }
            }
            catch (Exception exc)
            {
                RuntimeLog.Instance.Exception("UPower Scan SDK error,", exc);
            }
            finally
            {
                device.Release();
            }
        }

        public override void ResumeFromSuspend()
        {
            try
            {
                m_upower_device = new Collection(false);
                RuntimeLog.Instance.Log(LogStatus.Default, "Finish UPower resume procedure");
            }
            catch (Exception exc)
            {
                RuntimeLog.Instance.Exception("UPower resume from suspend error,", exc);
            }
        }
    }
}
