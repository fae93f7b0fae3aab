/*
 * Pulls a device snapshot over the hardware proxy channel when the proxy is valid and the hardware
 * reports ready. The snapshot is imported only when it holds at least one entity, and any
 * exception is logged instead of thrown.
 */
using System;
using valderen.Dravonix;
using valderen.Dravonix.Model;
using valderen.Hardware;


namespace ClientAP.Hardware
{
    public class VenusClientCollector : PowerDeviceWarp
    {
        protected override void ScanSDK()
        {
            try
            {
                if (HardwareProxy.Instance.CheckValid(false) && HardwareProxy.Instance.Channel.IsHardwareReady())
                {
                    PowerDeviceTransfer transfer = HardwareProxy.Instance.Channel.CollectDevice();

                    if (transfer.AllEntity.Count > 0)
                    {
                        Import(transfer);
                    }
                }
            }
            catch (Exception exc)
            {
                RuntimeLog.Instance.Exception("USDK scan device error,", exc);
            }
        }
    }
}
