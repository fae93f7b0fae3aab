using System;
using valderen.Dravonix;

namespace ClientAP.Hardware
{
    /// <summary>
    /// Simulated battery with its own capacity walk; the shared adaptor simulator decides whether
    /// it charges or discharges.
    /// </summary>
    public class FakeBatteryProvider : BatteryProvider
    {
        private DataSimulator m_capacity = new DataSimulator(0, 100);
        private Random m_rnd = new Random(Guid.NewGuid().GetHashCode());

        public int MultiClientID { get; set; }

        public DataSimulator FakeAdaptor { get; set; }

        public bool Connected { get; set; }

        /// <summary>
        /// The serial is made from the host's serial, the client and the slot, e.g.
        /// "SIM00-123456789001" for slot 1 of the host, so it stays the same across starts.
        /// </summary>
        public override void Initial()
        {
            string csHostSN = SimulateHelper.GetComputerSN(MultiClientID);
            long code = 0;
            foreach (char c in csHostSN)
            {
                code = (code * 31 + c) % 10000000000L;
            }

            Info.BatterySN = string.Format("SIM{0:D2}-{1:D10}{2:D2}", MultiClientID % 100, code, Index);
            Info.DesignCapacityInmAh = 6600;
            Info.FullChargeCapacityInmAh = 6600 * m_rnd.Next(80, 101) / 100;
            Info.DesignVoltage = 11.1f;
            Info.Cycle = m_rnd.Next(1, 300);
            Info.ManufactureDate = new DateTime(2020, 1, 1).AddDays(m_rnd.Next(0, 365));
            Info.Status = BatteryStatus.Present;
            Info.LastMonitor.SlotID = Index;
            Connected = true;
            NeedReport = true;
        }

        public override void Capture()
        {
            m_capacity.DoStep();
            Monitor.SlotID = Index;
            Monitor.Capacity = m_capacity.Value;
            Monitor.RemainCapacityInmAh = Info.FullChargeCapacityInmAh * Monitor.Capacity / 100;
            UpdateAdaptorStatus();
            if (Monitor.PowerStatus == AdaptorStatus.Discharging)
            {
                Monitor.Current = -1500f;
            }
            else
            {
                Monitor.Current = 1500f;
            }
            // 10.8 V when empty up to 12.6 V when full.
            Monitor.Voltage = 10.8f + 1.8f * Monitor.Capacity / 100;
            Monitor.Temperature = 25 + m_rnd.Next(0, 10);
            Monitor.LogTime = DateTime.UtcNow;
        }

        public void UpdateAdaptorStatus()
        {
            Monitor.PowerStatus = SimulateHelper.CheckAdaptorStatus(Monitor.Capacity, FakeAdaptor);
        }

        public void Discharge()
        {
            m_capacity.Decrease(10);
        }

        /// <summary>
        /// Locked, the capacity stays at 0.
        /// </summary>
        public void SetLock(bool bLock)
        {
            m_capacity.SetLock(bLock, true);
        }
    }
}
