/*
 * Builds a simulated sampler from fake providers that all receive the same DataSimulator. Initial
 * picks the number of fake batteries, creates them with the fake computer and control providers,
 * supplies a device wrapper and then runs the base wiring. SwitchLock flips one flag and pushes it
 * to the fake computer and every fake battery.
 */
using System;
using ClientAP.Hardware;
using valderen.Dravonix;

namespace ClientAP.Hardware
{
    public class SimulateSampler : HardwareSampler
    {
        public int MultiClientID
        {
            get;
            set;
        }
        public bool LowerMemory
        {
            get;
            set;
        }
        public bool SimulateLocalhost
        {
            get;
            set;
        }
        private DataSimulator m_powerSimulator = new DataSimulator(0,100);
        private Random m_rnd = new Random(Guid.NewGuid().GetHashCode());
        public override void Initial()
        {
            // Next's upper bound is exclusive, so the default is 1 to 5 batteries. MultiClientID 0
            // or LowerMemory forces 2, and MultiClientID 1 without LowerMemory forces 6;
            // MultiClientID 1 with LowerMemory therefore gets 2.
            int iRnd = m_rnd.Next(1, 6); 
            if (MultiClientID == 0 || LowerMemory)
            {
                iRnd = 2;
            }
            if (MultiClientID == 1 && !LowerMemory)
            {
                iRnd = 6;
            }
            m_powerSimulator.DebugInfo = true;
            // Appends to the existing list, so a second Initial adds more batteries.
            for (int i = 0; i < iRnd; i++)
            {
                FakeBatteryProvider bat = new FakeBatteryProvider();
                bat.MultiClientID = MultiClientID;
                bat.FakeAdaptor = m_powerSimulator;
                bat.Index = i;
                m_vAllBatteryData.Add(bat);
            }

            FakeComputerProvider comp = new FakeComputerProvider();
            comp.MultiClientID = MultiClientID;
            comp.SimulateLocalhost = SimulateLocalhost;
            comp.Power = m_powerSimulator;
            // LowerMemory turns off CPU and USB detection in the fake computer.
            comp.DetectCpuUsage = !LowerMemory;
            comp.DetectUsbDevice = !LowerMemory;
            m_computerData = comp;
            m_control = new FakeControlProvider();
            // Must be set before base.Initial, which assigns Collector to the providers only when
            // a device wrapper exists.
            m_deviceWarp = new valderen.Dravonix.Model.PowerDeviceWarp();
            base.Initial();
        }
        private bool m_bLock;
        public void SwitchLock()
        {
            m_bLock = !m_bLock;
            FakeComputerProvider myComp = m_computerData as FakeComputerProvider;
            if (myComp != null)
            {
                myComp.SetLock(m_bLock);
            }
            foreach (var bat in m_vAllBatteryData)
            {
                FakeBatteryProvider myBat = bat as FakeBatteryProvider;
                if (myBat != null)
                {
                    myBat.SetLock(m_bLock);
                }
            }
        }
    }
}
