using System;
using System.Collections.Generic;
using valderen.Dravonix;

namespace ClientAP.Hardware
{
    /// <summary>
    /// Simulated computer. The shared power simulator decides whether the batteries charge; the
    /// computer's capacity is the average of its batteries.
    /// </summary>
    public class FakeComputerProvider : ComputerProvider
    {
        private DataSimulator m_powerSimulator;
        private Random m_rnd = new Random(Guid.NewGuid().GetHashCode());

        public int MultiClientID { get; set; }

        /// <summary>
        /// Simulates this host itself, under its own serial number and name.
        /// </summary>
        public bool SimulateLocalhost { get; set; }

        public bool DetectCpuUsage { get; set; }

        public bool DetectUsbDevice { get; set; }

        public DataSimulator Power { set { m_powerSimulator = value; } }

        public override void Initial()
        {
            int index = SimulateLocalhost ? 0 : MultiClientID;
            Info.ComputerSN = SimulateHelper.GetComputerSN(index);
            Info.Name = SimulateHelper.GetHostName(index);
            Info.ProductName = "Simulator";
            QueryAccountName();
            Info.DravonixVersion = QueryClientVersion();
            QueryNetworkIP();
            NeedReport = true;
            RuntimeLog.Instance.Log(LogStatus.Default, "Simulate computer, SN: " + Info.ComputerSN);
        }

        /// <summary>
        /// The power simulator takes one step per capture, before the batteries read it.
        /// </summary>
        public override void Capture()
        {
            m_powerSimulator.DoStep();
            if (DetectCpuUsage)
            {
                QueryCpuUsage();
            }
            if (DetectUsbDevice)
            {
                QueryUSBDevice();
            }
            Monitor.WLanSSID = "Simulator";
            Monitor.WLanSignal = m_rnd.Next(40, 100);
            Monitor.LogTime = DateTime.UtcNow;
        }

        /// <summary>
        /// With no battery the power simulator's value stands for the capacity. The remaining time
        /// counts three minutes per percent, e.g. 50% gives 2 h 30 min.
        /// </summary>
        public override void EstimateTotalPower(List<BatteryProvider> vBattery)
        {
            int sum = 0;
            float current = 0;
            foreach (BatteryProvider bat in vBattery)
            {
                sum += bat.Monitor.Capacity;
                current += bat.Monitor.Current;
            }

            if (vBattery.Count > 0)
            {
                Monitor.Capacity = sum / vBattery.Count;
            }
            else
            {
                Monitor.Capacity = m_powerSimulator.Value;
            }
            Monitor.HostBatteryCount = vBattery.Count;
            Monitor.AvgHostCapacity = Monitor.Capacity;
            Monitor.SumCurrent = Math.Abs(current);
            Monitor.PowerStatus = SimulateHelper.CheckAdaptorStatus(Monitor.Capacity, m_powerSimulator);
            Monitor.RemainTime = TimeSpan.FromMinutes(Monitor.Capacity * 3);
            Monitor.RemainTimeInWatt = Monitor.RemainTime;
        }

        /// <summary>
        /// Locked, the power simulator stays at 0, so the computer reads as out of power.
        /// </summary>
        public void SetLock(bool bLock)
        {
            m_powerSimulator.SetLock(bLock, true);
        }

        protected override void VerifyUpdateInfo()
        {
            ShareVerifyUpdateInfo();
        }
    }
}
