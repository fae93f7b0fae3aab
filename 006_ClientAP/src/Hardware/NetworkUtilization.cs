/*
 * Turns cumulative byte counters into per-second rates. Measure.Action measures the interval since
 * its last call, lets a subclass refresh currentInBytes and currentOutBytes, then divides their
 * growth by that interval and keeps the new counters as the baseline. NetworkMeasure fills the
 * counters by summing bytes over Ethernet and wireless interfaces that are up.
 */
using System;
using System.Net.NetworkInformation;
using valderen.Dravonix;

namespace ClientAP.Hardware
{
    abstract class Measure
    {
        protected ulong currentInBytes = 0;
        protected ulong currentOutBytes = 0;

        protected ulong lastInBytes = 0;
        protected ulong lastOutBytes = 0;

        protected DateTime lastTime;
        protected double distance;

        public uint InBytesPerSecond = 0;
        public uint OutBytesPerSecond = 0;

        protected abstract void DoAlgorithm();
      
        public Measure()
        {
            lastOutBytes = lastInBytes = currentInBytes = currentOutBytes = 0;
            lastTime = System.DateTime.Now;
            distance = 0;
            InBytesPerSecond = OutBytesPerSecond = 0;
        }

        void DistanceTime()
        {
            DateTime nowTime = System.DateTime.Now;
            distance = (nowTime - lastTime).TotalSeconds;
            lastTime = nowTime;
        }

        public void Action()
        {
            // The interval must be taken before the counters are read, and DoMeasure needs both.
            DistanceTime();
            DoAlgorithm();
            DoMeasure();
        }

        private void DoMeasure()
        {
            // The first sample only sets the baseline, because last is 0, and a counter that went
            // down keeps the previous rate. Example: last 1,000,000, current 1,500,000 and
            // distance 2 s give 250,000 bytes per second.
            if (lastInBytes != 0 && lastInBytes <= currentInBytes)
            {
                InBytesPerSecond = (uint)((currentInBytes - lastInBytes) / distance);
            }
            if (lastOutBytes != 0 && lastOutBytes <= currentOutBytes)
            {
                OutBytesPerSecond = (uint)((currentOutBytes - lastOutBytes) / distance);
            }

            lastInBytes = currentInBytes;
            lastOutBytes = currentOutBytes;
        }

        public void feedbackData(out uint inbytes, out uint outoutbytes)
        {
            inbytes = InBytesPerSecond;
            outoutbytes = OutBytesPerSecond;
        }
    }

    class NetworkMeasure : Measure
    {
        protected override void DoAlgorithm()
        {
            // The counters are reset because they hold totals, not increments. A failure midway
            // leaves a partial sum, which DoMeasure sees as lower than last and skips.
            currentInBytes = 0;
            currentOutBytes = 0;

            try
            {
                foreach (var oInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (oInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                    || oInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        if (oInterface.OperationalStatus == OperationalStatus.Up)
                        {
                            var oStatistics = oInterface.GetIPv4Statistics();
                            currentInBytes += (ulong)oStatistics.BytesReceived;
                            currentOutBytes += (ulong)oStatistics.BytesSent;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                RuntimeLog.Instance.Exception("NetworkMeasure DoAlgorithm error,", exc);
            }
        }
    }
}
