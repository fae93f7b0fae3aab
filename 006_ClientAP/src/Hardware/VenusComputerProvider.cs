/*
 * Gathers host computer data from the power SDK collector at index 0. Initial records identity
 * fields once, Capture and DetectChange refresh the power status, and EstimateTotalPower rolls
 * present batteries up into capacity, current, consumption and charge time. DetectPower reads
 * m_chargerWatt, which EstimateTotalPower rebuilds on each pass, so the power status always uses
 * the previous pass's charger power. StartSampleCurrent opens a sampling window that later
 * EstimateTotalPower passes feed through CheckPowerOutput until the current settles, and
 * FinishPowerOutput then stores the settled value as the charge-time baseline.
 */
namespace ClientAP.Hardware
{
    using valderen.Dravonix;
    using valderen.Dravonix.Model;
    using System;
    using System.Collections.Generic;

    public class VenusComputerProvider : ComputerProvider
    {
        /// <summary>
        /// Summed-current samples taken while PowerOutput is SampleData; cleared when sampling
        /// starts and when it finishes.
        /// </summary>
        private List<float> m_vPowerMonitor = new List<float>();
        /// <summary>
        /// Summed power of present charger-slot batteries, rebuilt from zero by each
        /// EstimateTotalPower pass.
        /// </summary>
        private float m_chargerWatt;
        /// <summary>
        /// Current used to estimate charge time while the power output is not yet stable; Initial
        /// lowers it to 500 for three spec types.
        /// </summary>
        private float m_previousEstimateCurrent = 1900f;

        /// <summary>
        /// Reads identity only while the collector is plugged; otherwise every Info field keeps its
        /// prior value.
        /// </summary>
        public override void Initial()
        {
            if (Collector.Plugged)
            {
                string csSN = Collector.Get(0, PowerDeviceProperty.DeviceSerialNumber) as string;
                // csSN is trimmed only when the SDK returns a string for the serial; otherwise null
                // is passed on.
                VerifyComputerSN((csSN == null) ? null : csSN.Trim());
                Info.Name = SimulateHelper.GetHostName(0);
                string csProductName = Collector.Get(0, PowerDeviceProperty.ProductName) as string;
                // An empty or missing product name falls back to a fixed label, and only a real
                // SDK value is logged.
                if (string.IsNullOrEmpty(csProductName))
                {
                    csProductName = "valderenDevice";
                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, "Query product name by SDK: " + csProductName);
                }
                Info.ProductName = csProductName;
                string csPlatformName = Collector.Get(0, PowerDeviceProperty.PlatformName) as string;
                Info.PlatformName = csPlatformName;
                RuntimeLog.Instance.Log(LogStatus.Default, "Query platform name by SDK: " + csPlatformName);
                // Direct unboxing cast, so the SDK must return exactly a valderenPlatform here or
                // the cast throws.
                valderenPlatform platform = (valderenPlatform) Collector.Get(0, PowerDeviceProperty.PlatformType);
                Info.SDKPlatform = platform;
                RuntimeLog.Instance.Log(LogStatus.Default, "Query platform type: " + platform.ToString());
                Info.BIOSVersion = Collector.Get(0, PowerDeviceProperty.BIOSVersion) as string;
                Info.BIOSBuildDate = Collector.Get(0, PowerDeviceProperty.BIOSBuildDate) as string;
                string csECVersion = Collector.Get(0, PowerDeviceProperty.ECVersion) as string;
                if (!string.IsNullOrEmpty(csECVersion))
                {
                    Info.ECVersion = csECVersion;
                }
                string csSDKVersion = Collector.Get(0, PowerDeviceProperty.SDKVersion) as string;
                if (!string.IsNullOrEmpty(csSDKVersion))
                {
                    Info.ECSDKVersion = csSDKVersion;
                }
                ComputerSpecType specType = Info.GetSpecType();
                // These spec types start from a 500 baseline instead of 1900, which changes the
                // charge time shown before sampling settles.
                if (((specType == ComputerSpecType.Chantilly) || (specType == ComputerSpecType.Spain)) || (specType == ComputerSpecType.Italy))
                {
                    this.m_previousEstimateCurrent = 500f;
                }
            }
        }

        /// <summary>
        /// Picks the serial to report and keeps it in config so later runs reuse it.
        /// </summary>
        private void VerifyComputerSN(string csSN)
        {
            // Runs when no serial is saved or the SDK serial differs from the saved one.
            if (string.IsNullOrEmpty(Config.Instance.Data.RegisterSN) || (string.CompareOrdinal(csSN, Config.Instance.Data.RegisterSN) != 0))
            {
                bool bValidSN = false;
                // Only a 9-character SDK serial is accepted; for example, an 8-character or null
                // value falls back to the serial from SimulateHelper.
                if (!string.IsNullOrEmpty(csSN) && (csSN.Length == 9))
                {
                    bValidSN = true;
                }
                if (bValidSN)
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, "Query computer sn by SDK: " + csSN);
                }
                else
                {
                    csSN = SimulateHelper.GetComputerSN(0);
                    RuntimeLog.Instance.Log(LogStatus.Default, "Query computer sn by app: " + csSN);
                }
                Config.Instance.Data.RegisterSN = csSN;
                Config.Instance.Save();
            }
            else if (Config.Instance.Data.RegisterSN.Length > 1)
            {
                csSN = Config.Instance.Data.RegisterSN;
                RuntimeLog.Instance.Log(LogStatus.Default, "Load saved computer sn from config: " + csSN);
            }
            Info.ComputerSN = csSN;
        }

        /// <summary>
        /// Power status is set before the other queries; the EC version is queried again on each
        /// capture until a non-empty value has been stored.
        /// </summary>
        public override void Capture()
        {
            Monitor.PowerStatus = this.DetectPower();
            QueryCpuUsage();
            QueryWlanSignal();
            QueryMeasure();
            QueryDiskInfo();
            if (string.IsNullOrEmpty(Info.ECVersion))
            {
                this.CheckECVersion();
            }
        }

        protected virtual AdaptorStatus DetectPower()
        {
            AdaptorStatus status = AdaptorStatus.Default;
            if (Collector.Plugged)
            {
                status = (AdaptorStatus) Collector.Get(0, PowerDeviceProperty.AdaptorStatus);
            }
            // Discharging with chargers drawing over 2 W is reported as Charging, so the slots count as a
            // charge source. m_chargerWatt comes from the previous EstimateTotalPower pass.
            if (((this.m_chargerWatt != 0f) && (status == AdaptorStatus.Discharging)) && (this.m_chargerWatt > 2f))
            {
                status = AdaptorStatus.Charging;
            }
            return status;
        }

        /// <summary>
        /// Sync refreshes the collector before DetectPower reads it, so a change is seen on this
        /// call; returns true only when the status differs from the stored one.
        /// </summary>
        public override bool DetectChange()
        {
            if (Collector.Plugged)
            {
                Collector.Sync();
            }
            AdaptorStatus powerStatus = Monitor.PowerStatus;
            AdaptorStatus newStatus = this.DetectPower();
            if (newStatus != powerStatus)
            {
                Monitor.PowerStatus = newStatus;
                RuntimeLog.Instance.Log(LogStatus.Default, "Detect power status: " + newStatus.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Zeroes the capacity, current, consumption and remaining time when no battery is present.
        /// </summary>
        protected void DetectNoBattery(ComputerMonitor monitor)
        {
            monitor.Capacity = 0;
            monitor.SumCurrent = 0f;
            monitor.SumConsumption = 0f;
            monitor.RemainTime = TimeSpan.FromHours(0.0);
        }

        /// <summary>
        /// Capacity averages all present batteries, AvgHostCapacity covers only non-charger ones,
        /// and charger slots get per-charger averages.
        /// </summary>
        private void UpdateCapacity(List<BatteryProvider> vBattery)
        {
            List<BatteryMonitor> vList = new List<BatteryMonitor>();
            List<BatteryMonitor> vHostList = new List<BatteryMonitor>();
            List<ChargerBatteryProvider> vChargerSlot = new List<ChargerBatteryProvider>();
            foreach (BatteryProvider provider in vBattery)
            {
                if (provider.Info.Status == BatteryStatus.Present)
                {
                    vList.Add(provider.Monitor);
                    if (!provider.Monitor.IsCharger())
                    {
                        vHostList.Add(provider.Monitor);
                    }
                    else
                    {
                        // A charger monitor whose provider is not a ChargerBatteryProvider still
                        // counts toward Capacity but gets no slot average.
                        ChargerBatteryProvider item = provider as ChargerBatteryProvider;
                        if (item != null)
                        {
                            vChargerSlot.Add(item);
                        }
                    }
                }
            }
            if (vList.Count == 0)
            {
                this.DetectNoBattery(Monitor);
            }
            else
            {
                Monitor.Capacity = this.CalcAvgCapacity(vList);
            }
            Monitor.AvgHostCapacity = this.CalcAvgCapacity(vHostList);
            Monitor.HostBatteryCount = vHostList.Count;
            if (vChargerSlot.Count > 0)
            {
                this.ProcChargerSlot(vChargerSlot);
            }
        }

        /// <summary>
        /// Returns 0 for an empty list. For several values it rounds the mean half away from zero,
        /// so 50 and 51 give 50.5, which becomes 51.
        /// </summary>
        protected int CalcAvgCapacity(List<BatteryMonitor> vList)
        {
            int capacity = 0;
            int count = vList.Count;
            if (count == 1)
            {
                capacity = vList[0].Capacity;
            }
            else if (count > 1)
            {
                float fSum = 0f;
                foreach (BatteryMonitor monitor in vList)
                {
                    fSum += monitor.Capacity;
                }
                capacity = (int) Math.Round((double) (fSum / ((float) count)), 0, MidpointRounding.AwayFromZero);
            }
            return capacity;
        }

        /// <summary>
        /// Groups slots by ChargerID 0, 1 or 2 and gives each provider its group's average; any
        /// other ID is left unchanged.
        /// </summary>
        protected void ProcChargerSlot(List<ChargerBatteryProvider> vChargerSlot)
        {
            int chargerSlotCapacity = 0;
            List<BatteryMonitor> vList = new List<BatteryMonitor>();
            int charger1Capacity = 0;
            List<BatteryMonitor> vCharger1List = new List<BatteryMonitor>();
            int charger2Capacity = 0;
            List<BatteryMonitor> vCharger2List = new List<BatteryMonitor>();
            foreach (ChargerBatteryProvider provider in vChargerSlot)
            {
                if (provider.ChargerID == 0)
                {
                    vList.Add(provider.Monitor);
                    continue;
                }
                if (provider.ChargerID == 1)
                {
                    vCharger1List.Add(provider.Monitor);
                    continue;
                }
                if (provider.ChargerID == 2)
                {
                    vCharger2List.Add(provider.Monitor);
                }
            }
            chargerSlotCapacity = this.CalcAvgCapacity(vList);
            charger1Capacity = this.CalcAvgCapacity(vCharger1List);
            charger2Capacity = this.CalcAvgCapacity(vCharger2List);
            foreach (ChargerBatteryProvider provider in vChargerSlot)
            {
                if (provider.ChargerID == 0)
                {
                    provider.Monitor.AvgChargerSlotCapacity = chargerSlotCapacity;
                    continue;
                }
                if (provider.ChargerID == 1)
                {
                    provider.Monitor.AvgChargerSlotCapacity = charger1Capacity;
                    continue;
                }
                if (provider.ChargerID == 2)
                {
                    provider.Monitor.AvgChargerSlotCapacity = charger2Capacity;
                }
            }
        }

        /// <summary>
        /// UpdateCapacity runs first so the capacities are current. m_chargerWatt restarts at zero
        /// each pass and feeds the next DetectPower call.
        /// </summary>
        public override void EstimateTotalPower(List<BatteryProvider> vBattery)
        {
            this.UpdateCapacity(vBattery);
            this.m_chargerWatt = 0f;
            int iPresentCount = 0;
            float fRemainCapacity = 0f;
            float fDesignCapacity = 0f;
            float fSumCurrent = 0f;
            float fSumPower = 0f;
            float fChargerCurrent = 0f;
            Monitor.RemainTime = TimeSpan.FromHours(0.0);
            Monitor.RemainTimeInWatt = TimeSpan.FromHours(0.0);
            foreach (BatteryProvider provider in vBattery)
            {
                if (provider.Info.Status == BatteryStatus.Present)
                {
                    iPresentCount++;
                    fRemainCapacity += provider.Monitor.RemainCapacityInmAh;
                    fDesignCapacity += provider.Info.DesignCapacityInmAh;
                    fSumCurrent += provider.Monitor.Current;
                    // Per-battery power is current times voltage scaled by 0.001; consumption is
                    // the sum of these over all present batteries, rounded to two decimals.
                    float fPower = (provider.Monitor.Current * provider.Monitor.Voltage) * 0.001f;
                    fSumPower += fPower;
                    if (provider.Monitor.IsCharger())
                    {
                        this.m_chargerWatt += fPower;
                        fChargerCurrent += provider.Monitor.Current;
                    }
                }
            }
            // When charger slots draw more than 100 below zero in total, their current is taken
            // out of the sum; for example, host 1500 with chargers at -300 gives a sum of 1200,
            // restored to 1500.
            if (fChargerCurrent < -100f)
            {
                fSumCurrent -= fChargerCurrent;
            }
            Monitor.SumCurrent = fSumCurrent;
            Monitor.SumConsumption = (float) Math.Round((double) fSumPower, 2);
            // Remaining time is estimated only while charging with at least one battery present;
            // otherwise it stays at the zero set above.
            if ((Monitor.PowerStatus == AdaptorStatus.Charging) && (iPresentCount > 0))
            {
                float fBlockSize = 50f;
                float fEstimateCurrent = 1900f;
                if (base.PowerOutput == PowerOutputStatus.Stable)
                {
                    fEstimateCurrent = CollectUtil.CalcLargeBlock(fSumCurrent, fBlockSize);
                    // The baseline moves only when the live sum is more than one block size (50)
                    // away from it, so small jitter keeps the stored value.
                    if (Math.Abs(this.m_previousEstimateCurrent - fSumCurrent) > fBlockSize)
                    {
                        this.m_previousEstimateCurrent = fSumCurrent;
                    }
                }
                else
                {
                    // Until the output is stable, the stored baseline is used instead of the live
                    // sum, because the live current is still settling.
                    fEstimateCurrent = CollectUtil.CalcLargeBlock(this.m_previousEstimateCurrent, fBlockSize);
                }
                if (fEstimateCurrent > 0f)
                {
                    // Hours are remaining capacity divided by the estimated current, floored to
                    // whole minutes; for example, 3800 / 1900 gives 2 hours, shown as 120 minutes.
                    TimeSpan span = TimeSpan.FromHours((double) (fRemainCapacity / fEstimateCurrent));
                    Monitor.RemainTime = TimeSpan.FromMinutes(Math.Floor(span.TotalMinutes));
                }
            }
            if (base.PowerOutput == PowerOutputStatus.SampleData)
            {
                // Samples are taken only 3 seconds or more after StartSampleCurrent, so early
                // readings just after the power change are skipped.
                if ((DateTime.UtcNow - base.PowerChangeTime).TotalSeconds >= 3.0)
                {
                    this.CheckPowerOutput(fSumCurrent);
                }
            }
        }

        /// <summary>
        /// Sets the change time before switching to SampleData, so the 3-second delay in
        /// EstimateTotalPower counts from this call.
        /// </summary>
        public override void StartSampleCurrent()
        {
            base.PowerChangeTime = DateTime.UtcNow;
            base.PowerOutput = PowerOutputStatus.SampleData;
            this.m_vPowerMonitor.Clear();
        }

        /// <summary>
        /// Finishes when the last 3 samples each lie within 10 of their mean. For example, 1000,
        /// 1005 and 998 average 1001, so sampling finishes; after 30 samples it finishes anyway.
        /// </summary>
        private void CheckPowerOutput(float fSumCurrent)
        {
            if (base.PowerOutput == PowerOutputStatus.SampleData)
            {
                float fAverage = 0f;
                this.m_vPowerMonitor.Add(fSumCurrent);
                int iSampleCount = 3;
                if (this.m_vPowerMonitor.Count >= iSampleCount)
                {
                    int iCount = 0;
                    for (int i = this.m_vPowerMonitor.Count - 1; i >= (this.m_vPowerMonitor.Count - iSampleCount); i--)
                    {
                        fAverage += this.m_vPowerMonitor[i];
                        iCount++;
                    }
                    fAverage /= (float) iCount;
                    bool bStable = true;
                    for (int j = this.m_vPowerMonitor.Count - 1; j >= (this.m_vPowerMonitor.Count - iSampleCount); j--)
                    {
                        if (Math.Abs(this.m_vPowerMonitor[j] - fAverage) > 10f)
                        {
                            bStable = false;
                            break;
                        }
                    }
                    if (bStable)
                    {
                        this.FinishPowerOutput(fAverage);
                    }
                }
                if (this.m_vPowerMonitor.Count >= 30)
                {
                    this.FinishPowerOutput(fAverage);
                }
            }
        }

        /// <summary>
        /// The baseline is replaced only while charging, and the log reports the sample count
        /// before the list is cleared.
        /// </summary>
        private void FinishPowerOutput(float fSumCurrent)
        {
            if (Monitor.PowerStatus == AdaptorStatus.Charging)
            {
                this.m_previousEstimateCurrent = fSumCurrent;
            }
            base.PowerOutput = PowerOutputStatus.Stable;
            RuntimeLog.Instance.Log(LogStatus.Default, string.Format("DC stable , count: {0}, current: {1}mA.", this.m_vPowerMonitor.Count.ToString(), this.m_previousEstimateCurrent.ToString()));
            this.m_vPowerMonitor.Clear();
        }

        /// <summary>
        /// Each changed EC SDK, BIOS or product value sets NeedReport. The BIOS build date is
        /// updated without a report, and platform fields are filled only while empty.
        /// ShareVerifyUpdateInfo runs even when unplugged.
        /// </summary>
        protected override void VerifyUpdateInfo()
        {
            if (Collector.Plugged)
            {
                this.CheckECVersion();
                string csSDKVersion = Collector.Get(0, PowerDeviceProperty.SDKVersion) as string;
                if (csSDKVersion != Info.ECSDKVersion)
                {
                    Info.ECSDKVersion = csSDKVersion;
                    if (!NeedReport)
                    {
                        NeedReport = true;
                    }
                    RuntimeLog.Instance.Log(LogStatus.Default, "Detect ECSDKVersion changed, ver: " + csSDKVersion);
                }
                string csBIOSVersion = Collector.Get(0, PowerDeviceProperty.BIOSVersion) as string;
                if (csBIOSVersion != Info.BIOSVersion)
                {
                    Info.BIOSVersion = csBIOSVersion;
                    if (!NeedReport)
                    {
                        NeedReport = true;
                    }
                    RuntimeLog.Instance.Log(LogStatus.Default, "Detect BIOSVersion changed, ver: " + csBIOSVersion);
                }
                Info.BIOSBuildDate = Collector.Get(0, PowerDeviceProperty.BIOSBuildDate) as string;
                string csProductName = Collector.Get(0, PowerDeviceProperty.ProductName) as string;
                if (csProductName != Info.ProductName)
                {
                    Info.ProductName = csProductName;
                    if (!NeedReport)
                    {
                        NeedReport = true;
                    }
                    RuntimeLog.Instance.Log(LogStatus.Default, "Detect ProductName changed, ver: " + csProductName);
                }
                if (string.IsNullOrEmpty(Info.PlatformName))
                {
                    string csPlatformName = Collector.Get(0, PowerDeviceProperty.PlatformName) as string;
                    Info.PlatformName = csPlatformName;
                }
                if ((Info.SDKPlatform == valderenPlatform.Empty) || (Info.SDKPlatform == valderenPlatform.Default))
                {
                    valderenPlatform platform = (valderenPlatform) Collector.Get(0, PowerDeviceProperty.PlatformType);
                    Info.SDKPlatform = platform;
                }
            }
            ShareVerifyUpdateInfo();
        }

        /// <summary>
        /// An empty SDK result is ignored, so a known EC version is never cleared; a different
        /// non-empty value replaces it and sets NeedReport.
        /// </summary>
        private void CheckECVersion()
        {
            string csECVersion = Collector.Get(0, PowerDeviceProperty.ECVersion) as string;
            if (!string.IsNullOrEmpty(csECVersion) && (csECVersion != Info.ECVersion))
            {
                Info.ECVersion = csECVersion;
                if (!NeedReport)
                {
                    NeedReport = true;
                }
                RuntimeLog.Instance.Log(LogStatus.Default, "Detect ECVersion changed, ver: " + csECVersion);
            }
        }
    }
}
