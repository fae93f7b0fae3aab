using System;
using System.Collections.Generic;
using valderen.Dravonix;
using valderen.Dravonix.DB;

namespace ClientAP.Hardware
{
    /// <summary>
    /// Fills a database with simulated readings of the computers and batteries it holds, one
    /// reading each per interval over the chosen range, to try the database with a long history.
    /// </summary>
    public class SimulateGenDatabase
    {
        private DBAccess m_database;
        private int m_batchCount;
        private TimeSpan m_range;
        private TimeSpan m_interval;
        private TimeSpan m_endOffset;
        private TimeSpan m_keepRange;
        private Random m_rnd = new Random(Guid.NewGuid().GetHashCode());

        public SimulateGenDatabase(DBAccess database)
        {
            m_database = database;
        }

        /// <summary>
        /// batchCount readings are written per insert. The range ends endOffset before now. With a
        /// keepRange, readings older than keepRange before now are cleared; zero keeps them all.
        /// </summary>
        public void Initial(int batchCount, TimeSpan range, TimeSpan interval, TimeSpan endOffset, TimeSpan keepRange)
        {
            m_batchCount = batchCount;
            m_range = range;
            m_interval = interval;
            m_endOffset = endOffset;
            m_keepRange = keepRange;
        }

        public void Start()
        {
            try
            {
                DateTime tStart = DateTime.UtcNow;
                List<ComputerInfo> vComputer = m_database.QueryAllComputerInfo();
                List<BatteryInfo> vBattery = m_database.QueryAllBatteryInfo();

                Dictionary<int, DataSimulator> mapPower = new Dictionary<int, DataSimulator>();
                foreach (ComputerInfo computer in vComputer)
                {
                    mapPower[computer.ComputerID] = new DataSimulator(0, 100);
                }

                DateTime clearTime = new DateTime();
                if (m_keepRange.Ticks > 0)
                {
                    clearTime = DateTime.UtcNow - m_keepRange;
                }

                List<ComputerMonitor> vMonitor = new List<ComputerMonitor>();
                List<BatteryMonitor> vBatMonitor = new List<BatteryMonitor>();
                int nTotal = 0;
                DateTime end = DateTime.UtcNow - m_endOffset;
                for (DateTime time = end - m_range; time < end; time += m_interval)
                {
                    foreach (ComputerInfo computer in vComputer)
                    {
                        DataSimulator power = mapPower[computer.ComputerID];
                        power.DoStep();

                        ComputerMonitor monitor = new ComputerMonitor();
                        monitor.ComputerID = computer.ComputerID;
                        monitor.LogTime = time;
                        monitor.Capacity = power.Value;
                        monitor.PowerStatus = SimulateHelper.CheckAdaptorStatus(power.Value, power);
                        monitor.CpuUsage = m_rnd.Next(0, 100);
                        monitor.WLanSignal = m_rnd.Next(40, 100);
                        monitor.RemainTime = TimeSpan.FromMinutes(power.Value * 3);
                        vMonitor.Add(monitor);
                    }

                    foreach (BatteryInfo battery in vBattery)
                    {
                        BatteryMonitor monitor = new BatteryMonitor();
                        monitor.BatteryID = battery.BatteryID;
                        monitor.ComputerID = battery.LastMonitor.ComputerID;
                        monitor.LogTime = time;
                        monitor.Capacity = m_rnd.Next(0, 100);
                        monitor.RemainCapacityInmAh = battery.FullChargeCapacityInmAh * monitor.Capacity / 100;
                        monitor.Voltage = 10.8f + 1.8f * monitor.Capacity / 100;
                        monitor.Temperature = 25 + m_rnd.Next(0, 10);
                        vBatMonitor.Add(monitor);
                    }

                    if (vMonitor.Count + vBatMonitor.Count >= m_batchCount)
                    {
                        nTotal += vMonitor.Count + vBatMonitor.Count;
                        m_database.InsertSimulateMonitor(vMonitor, vBatMonitor, new List<ComputerInfo>(), new List<BatteryInfo>(), clearTime);
                        vMonitor.Clear();
                        vBatMonitor.Clear();
                    }
                }

                if (vMonitor.Count + vBatMonitor.Count > 0)
                {
                    nTotal += vMonitor.Count + vBatMonitor.Count;
                    m_database.InsertSimulateMonitor(vMonitor, vBatMonitor, new List<ComputerInfo>(), new List<BatteryInfo>(), clearTime);
                }

                RuntimeLog.Instance.Log(LogStatus.Success, string.Format("Finish generate simulate database, records: {0}, duration: {1}.", nTotal.ToString(), (DateTime.UtcNow - tStart).ToString()));
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Generate simulate database error,", e);
            }
        }
    }
}
