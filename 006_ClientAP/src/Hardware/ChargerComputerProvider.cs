/*
 * Tracks the charger-side computer for the app. Initial fixes its serial number and host name when
 * a normal PC is plugged in. Each Capture reads the power-supply state and, for a normal PC, CPU,
 * WLAN and measure data. EstimateTotalPower sets the computer's capacity either from a power
 * simulator or from the slots reported as Present. VerifyUpdateInfo refreshes version fields and
 * raises NeedReport when the SDK version changes. Assigning a simulator through Power switches
 * both Capture and EstimateTotalPower onto the simulated path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using valderen.Dravonix;
using System.Drawing.Imaging;
using System.Timers;
using System.ServiceModel;
using System.Threading;
using H.NotifyIcon;

namespace ClientAP.Hardware
{
    public class ChargerComputerProvider : VenusComputerProvider
    {
        /// <summary>
        /// Null until Power assigns it; while it is non-null, Capture steps it and
        /// EstimateTotalPower takes the simulated path instead of reading slots.
        /// </summary>
        private DataSimulator m_powerSimulator = null;

        /// <summary>
        /// Gates both the serial and host-name setup in Initial and the CPU, WLAN and measure
        /// queries in Capture.
        /// </summary>
        public bool PlugNormalPC { get; set; }
        /// <summary>
        /// Set to true only by Initial's PlugNormalPC branch; nothing here resets it.
        /// </summary>
        public bool DetectInitial { get; set; }

        /// <summary>
        /// Write-only; assigning null returns both Capture and EstimateTotalPower to the real
        /// hardware path.
        /// </summary>
        public DataSimulator Power { set { m_powerSimulator = value; } }

        #region Override functions
        public override void Initial()
        {
            if (PlugNormalPC)
            {
                // The serial is queried only when config holds none and is saved at once, so later
                // starts load the stored value and the reported serial stays the same across runs.
                if (String.IsNullOrEmpty(Config.Instance.Data.RegisterSN))
                {
                    string sn = SimulateHelper.GetComputerSN(0);

                    Config.Instance.Data.RegisterSN = sn;
                    Config.Instance.Save();

                    RuntimeLog.Instance.Log(LogStatus.Warning, "Query computer sn by app: " + sn);
                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, "Load saved charger sn from config: " + Config.Instance.Data.RegisterSN);
                }

                // Both branches leave the serial in config, so Info always takes it from there.
                this.Info.ComputerSN = Config.Instance.Data.RegisterSN;
                this.Info.Name = SimulateHelper.GetHostName(0);

                DetectInitial = true;
            }
        }

        public override void Capture()
        {
            // Runs on every capture, whatever the value of PlugNormalPC.
            this.Monitor.PowerStatus = DetectPower();

            if (PlugNormalPC)
            {
                QueryCpuUsage();
                QueryWlanSignal();
                QueryMeasure();
            }

            // The simulator advances after this capture's readings, so its new step shows up in
            // the next estimate.
            if (m_powerSimulator != null)
                m_powerSimulator.DoStep();
        }

        private void CalcAvgCapacity()
        {
            // unused now.
        }

        /// <summary>
        /// The Default start value is always overwritten, so the only possible results are
        /// Charging or Discharging.
        /// </summary>
        protected override AdaptorStatus DetectPower()
        {
            AdaptorStatus result = AdaptorStatus.Default;

            bool isPowerSupply = false;
            // The SDK status is ignored. If the call fails, isPowerSupply stays false and the
            // result is reported as Discharging.
            ChargerSdk.valderenGetPowerSupplyDetect(ref isPowerSupply);
            if(isPowerSupply)
                result = AdaptorStatus.Charging;
            else
                result = AdaptorStatus.Discharging;

            return result;
        }

        private void TestPower(List<BatteryProvider> vBattery)
        {
            if (m_powerSimulator.direction() < 0) // charge
            {
                // high_idx starts at 0, so slot 0 is chosen when no connected fake slot is above
                // 0. Only a strictly greater capacity replaces the pick, so capacities 40, 70, 70
                // select index 1.
                int highest = 0;
                int high_idx = 0;
                // Get highest capacity.
                for (int i = 0; i < vBattery.Count; i++)
                {
                    var p = vBattery[i] as FakeBatteryProvider;
                    if ((p != null) && p.Connected)
                    {
                        if (p.Monitor.Capacity > highest)
                        {
                            high_idx = i;
                            highest = vBattery[i].Monitor.Capacity;
                        }
                    }
                    // Adaptor status is refreshed for every fake slot, connected or not.
                    if (p != null)
                        p.UpdateAdaptorStatus();
                }

                // Make highest slot discharge to up its capacity a bit.
                if ((high_idx >= 0) && (high_idx < vBattery.Count))
                {
                    var p = vBattery[high_idx] as FakeBatteryProvider;
                    if (p != null)
                        p.Discharge();
                }
            }


            // The simulator's bound changes only when capacity is under 10 while discharging;
            // after that the status is recomputed from capacity and simulator in every case.
            if ((Monitor.Capacity < 10) && (Monitor.PowerStatus == AdaptorStatus.Discharging))
            {
                m_powerSimulator.RandomUpperBound();
            }
            this.Monitor.PowerStatus = SimulateHelper.CheckAdaptorStatus(Monitor.Capacity, m_powerSimulator);
        }

        /// <summary>
        /// Only Present slots count toward the average. When none are connected, the no-battery
        /// path runs instead.
        /// </summary>
        protected void UpdateChargerAvgCapacity(List<BatteryProvider> vBattery)
        {
            // eff_monitor takes every Present slot, while eff_battery takes only those that are
            // ChargerBatteryProvider. eff_battery is therefore a subset and is empty whenever
            // eff_monitor is.
            List<BatteryMonitor> eff_monitor = new List<BatteryMonitor>(); // the battery that can be calced
            List<ChargerBatteryProvider> eff_battery = new List<ChargerBatteryProvider>();
            foreach (BatteryProvider slot in vBattery)
            {
                if (slot.Info.Status == BatteryStatus.Present)
                {
                    eff_monitor.Add(slot.Monitor);
                    ChargerBatteryProvider act = slot as ChargerBatteryProvider;
                    if (act != null)
                        eff_battery.Add(act);
                }
            }
            // Example: with four slots and two Present, the capacity comes from those two
            // monitors. With none Present, DetectNoBattery handles Monitor and Capacity is not
            // assigned here.
            if (eff_monitor.Count == 0)
            {
                DetectNoBattery(Monitor);
            }
            else
                Monitor.Capacity = CalcAvgCapacity(eff_monitor);

            if (eff_battery.Count > 0)
                ProcChargerSlot(eff_battery);
        }

        public override void EstimateTotalPower(List<BatteryProvider> vBattery)
        {
            // On the simulated path the remain times below are left untouched.
            if (m_powerSimulator != null)
            {
                TestPower(vBattery);
                return; // Computer is simulator, do nothing for power.
            }

            // A failure is only logged, so the remain-time reset below still runs.
            try
            {
                UpdateChargerAvgCapacity(vBattery);
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Estimate charger avg capacity error,", ex);
            }

            // Every non-simulated call ends with both remain times at zero.
            Monitor.RemainTime = TimeSpan.FromHours(0.0);
            Monitor.RemainTimeInWatt = TimeSpan.FromHours(0.0);
        }

        protected override void VerifyUpdateInfo()
        {
            // The SDK handle is acquired before the native call below uses it.
            CollectUtil.GetSDKHandle();
            // A capacity of 255 gives the native call a buffer to write the version string into.
            StringBuilder sb = new StringBuilder(255);

            ChargerSdk.valderenGetSdkVersion(sb);
            string sdk_ver = sb.ToString();
            // NeedReport is raised only when the version differs from the stored one, so an
            // unchanged SDK causes no report.
            if (sdk_ver != this.Info.ECSDKVersion)
            {
                this.Info.ECSDKVersion = sdk_ver;
                if (!NeedReport)
                    NeedReport = true;
                RuntimeLog.Instance.Log(LogStatus.Default, "Detect ECSDKVersion changed, ver: " + sdk_ver);
            }

            // After these three lines, ProductName, ECVersion and BIOSVersion all hold a single
            // space, whatever the hardware is.
            this.Info.ProductName = " ";
            this.Info.ECVersion = Info.ProductName;
            this.Info.BIOSVersion = Info.ProductName;

            // The shared update runs after the charger-specific fields above are set.
            ShareVerifyUpdateInfo();
        }

        #endregion
    }
}
