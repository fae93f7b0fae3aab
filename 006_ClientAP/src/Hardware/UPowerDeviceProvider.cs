using System;
using System.Collections.Generic;
using System.Threading;
using valderen.Dravonix;
using valderen.Dravonix.Model;

namespace ClientAP.Hardware
{
    /// <summary>
    /// A UPower charger and its slot batteries, read through Collector. In normal PC mode it also
    /// stands for the computer. Subclasses pick the collector (ScanCollector) and the slot range.
    /// </summary>
    public class UPowerDeviceProvider : ComputerProvider
    {
        /// <summary>
        /// Slot batteries by slot ID; kept across removals and read again on the next detection.
        /// </summary>
        protected Dictionary<int, UPowerBatteryProvider> m_mapAllBattery = new Dictionary<int, UPowerBatteryProvider>();
        protected int m_iStartSlotID = 2;
        protected int m_iEndSlotID = 3;
        /// <summary>
        /// Collectors that read on a worker or a polling timer need a pause between the first
        /// scan and the forced one.
        /// </summary>
        protected bool m_bSleepInForceSync = true;

        public bool PlugNormalPC { get; set; }

        public bool Plugged
        {
            get
            {
                return (Collector != null && Collector.Plugged);
            }
        }

        public int Count
        {
            get
            {
                return m_mapAllBattery.Count;
            }
        }

        protected virtual bool ScanCollector()
        {
            if (Collector == null)
            {
                Collector = new UPowerCollector();
            }

            return Collector.Sync();
        }

        /// <summary>
        /// Scans for the charger: the first scan sets up the collector and wakes the device, a
        /// forced one (never the throttled cache, so a removal is seen) decides. Plugged tells the
        /// result.
        /// </summary>
        public void DetectUPower()
        {
            try
            {
                ScanCollector();
                if (m_bSleepInForceSync)
                {
                    Thread.Sleep(1000);
                }
                Collector.ForceSync();
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Detect UPower device error,", e);
            }
        }

        /// <summary>
        /// In normal PC mode the computer's serial is taken once and kept in config. A plugged
        /// charger gets one battery per slot, present or not.
        /// </summary>
        public override void Initial()
        {
            if (PlugNormalPC)
            {
                if (String.IsNullOrEmpty(Config.Instance.Data.RegisterSN))
                {
                    string sn = SimulateHelper.GetComputerSN(0);

                    Config.Instance.Data.RegisterSN = sn;
                    Config.Instance.Save();

                    RuntimeLog.Instance.Log(LogStatus.Warning, "Query computer sn by app: " + sn);
                }

                this.Info.ComputerSN = Config.Instance.Data.RegisterSN;
                this.Info.Name = SimulateHelper.GetHostName(0);
            }

            if (Plugged)
            {
                for (int iSlot = m_iStartSlotID; iSlot <= m_iEndSlotID; iSlot++)
                {
                    UPowerBatteryProvider bt = null;
                    if (!m_mapAllBattery.TryGetValue(iSlot, out bt))
                    {
                        bt = new UPowerBatteryProvider();
                        bt.Index = iSlot;
                        m_mapAllBattery.Add(iSlot, bt);
                    }
                    bt.Collector = Collector;
                    bt.Initial();
                }
            }
        }

        public virtual List<UPowerBatteryProvider> GetAllBattery()
        {
            var lRet = new List<UPowerBatteryProvider>();
            if (Plugged == true)
            {
                for (int iSlot = m_iStartSlotID; iSlot <= m_iEndSlotID; iSlot++)
                {
                    if (m_mapAllBattery.ContainsKey(iSlot))
                    {
                        lRet.Add(m_mapAllBattery[iSlot]);
                    }
                }
            }
            return lRet;
        }

        /// <summary>
        /// Rescans a plugged charger and reports whether its power status changed.
        /// </summary>
        public override bool DetectChange()
        {
            if (Plugged)
            {
                Collector.Sync();
            }
            AdaptorStatus powerStatus = Monitor.PowerStatus;
            AdaptorStatus status = DetectPower();
            if (status != powerStatus)
            {
                Monitor.PowerStatus = status;
                RuntimeLog.Instance.Log(LogStatus.Default, "Detect charger power status: " + status.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// The charger's AC state; Default while no charger is plugged.
        /// </summary>
        protected AdaptorStatus DetectPower()
        {
            AdaptorStatus result = AdaptorStatus.Default;
            if (Plugged)
            {
                result = (AdaptorStatus)Collector.Get(0, PowerDeviceProperty.AdaptorStatus);
            }
            return result;
        }

        public override void Capture()
        {
            this.Monitor.PowerStatus = DetectPower();

            if (PlugNormalPC)
            {
                QueryCpuUsage();
                QueryWlanSignal();
                QueryMeasure();
            }
        }

        /// <summary>
        /// The charger's capacity is the rounded mean of its present batteries; no remaining
        /// time is estimated for a charger.
        /// </summary>
        public override void EstimateTotalPower(List<BatteryProvider> vBattery)
        {
            int iCount = 0;
            float fSum = 0f;
            foreach (BatteryProvider slot in vBattery)
            {
                if (slot is UPowerBatteryProvider && slot.Info.Status == BatteryStatus.Present)
                {
                    fSum += slot.Monitor.Capacity;
                    iCount++;
                }
            }
            Monitor.Capacity = (iCount > 0) ? (int)Math.Round(fSum / iCount, 0, MidpointRounding.AwayFromZero) : 0;

            Monitor.RemainTime = TimeSpan.FromHours(0.0);
            Monitor.RemainTimeInWatt = TimeSpan.FromHours(0.0);
        }

        /// <summary>
        /// Product name and firmware come from the charger; without one they are a single space.
        /// </summary>
        protected override void VerifyUpdateInfo()
        {
            string csProduct = " ";
            string csFirmware = " ";
            if (Plugged)
            {
                csProduct = Collector.Get(0, PowerDeviceProperty.ProductName) as string;
                csFirmware = Collector.Get(0, PowerDeviceProperty.ECVersion) as string;
            }
            this.Info.ProductName = string.IsNullOrEmpty(csProduct) ? " " : csProduct;
            this.Info.ECVersion = string.IsNullOrEmpty(csFirmware) ? " " : csFirmware;
            this.Info.BIOSVersion = " ";

            ShareVerifyUpdateInfo();
        }

        /// <summary>
        /// The device API reaches no UPS switch of the charger, so the request is only logged.
        /// </summary>
        public void ControlUPS(bool bEnable)
        {
            RuntimeLog.Instance.Log(LogStatus.Warning, string.Format("Control UPS not supported by the charger API, enable: {0}, plugged: {1}.", bEnable, Plugged));
        }
    }
}
