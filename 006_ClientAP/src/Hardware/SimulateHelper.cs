using System;
using System.Net.NetworkInformation;
using valderen.Dravonix;

namespace ClientAP.Hardware
{
    /// <summary>
    /// Names a computer from the machine itself when its hardware gives none, and the power status
    /// of simulated data. Index 0 is the host; other indexes name simulated clients beside it.
    /// </summary>
    public static class SimulateHelper
    {
        /// <summary>
        /// The MAC address of the first network adapter that is up, e.g. "0A1B2C3D4E5F"; the
        /// machine name where there is none. Simulated clients add their index, e.g. "...-003".
        /// </summary>
        public static string GetComputerSN(int index)
        {
            string csSN = string.Empty;
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus == OperationalStatus.Up &&
                        nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        string csMac = nic.GetPhysicalAddress().ToString();
                        if (!string.IsNullOrEmpty(csMac))
                        {
                            csSN = csMac;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Query network adapter error,", e);
            }

            if (string.IsNullOrEmpty(csSN))
            {
                csSN = Environment.MachineName;
            }

            if (index > 0)
            {
                csSN = string.Format("{0}-{1:D3}", csSN, index);
            }
            return csSN;
        }

        public static string GetHostName(int index)
        {
            string csName = Environment.MachineName;
            if (index > 0)
            {
                csName = string.Format("{0}-{1:D3}", csName, index);
            }
            return csName;
        }

        /// <summary>
        /// A rising simulator means the adaptor charges, full at its upper limit; otherwise the
        /// batteries discharge.
        /// </summary>
        public static AdaptorStatus CheckAdaptorStatus(int capacity, DataSimulator power)
        {
            AdaptorStatus status = AdaptorStatus.Discharging;
            if (power.IsIncrease())
            {
                status = AdaptorStatus.Charging;
                if (capacity >= power.MaxLimit)
                {
                    status = AdaptorStatus.FullCharge;
                }
            }
            return status;
        }
    }
}
