/*
 * Samples disk byte counters from the hardware proxy, feeding the per-second rate that the Measure
 * base computes after each DoAlgorithm call.
 */
using System;
using valderen.Dravonix;
using valderen.Hardware;


namespace ClientAP.Hardware
{
    class HardDiskMeasure : Measure
    {
        private bool m_bDataException = false;
        protected override void DoAlgorithm()
        {
            // After the first exception, sampling stops for good. The counters then stay fixed, so
            // the rate drops to 0 once a nonzero reading was held.
            if (m_bDataException)
            {
                return;
            }

            try
            {
                if (HardwareProxy.Instance.CheckValid(false))
                {
                    HardwareProxy.Instance.Channel.getDiskSpeed(ref this.currentInBytes, ref this.currentOutBytes);
                }
            }
            catch (Exception exc)
            {
                m_bDataException = true;
                RuntimeLog.Instance.Exception("HardDiskMeasure error, ", exc);
            }
        }
    }
}
