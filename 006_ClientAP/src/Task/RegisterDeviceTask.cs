using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using valderen.Dravonix;
using valderen.Dravonix.DB;
using valderen.Dravonix.Task;
using ClientAP.Hardware;
using ShareUILibrary.Task;

namespace ClientAP.Task
{
    /// <summary>
    /// Gives the computer and its batteries their IDs: from the server when the client is
    /// connected, otherwise from the local database, which then receives the reports.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class RegisterDeviceTask : ConnectTask
    {
        private HardwareSampler m_computer;
        private bool m_bDeviceReady;

        /// <summary>
        /// The computer's own ID in the local database, the one its default alarm rule binds to.
        /// </summary>
        private const int m_localComputerID = 1;

        public RegisterDeviceTask(HardwareSampler computer)
        {
            this.Name = "RegisterDeviceTask";
            m_computer = computer;
            this.Order = RegisterOrder.First;
        }

        public RegisterOrder Order
        {
            get;
            set;
        }

        public bool RegisterAfterReConnect
        {
            get;
            set;
        }

        public bool IsDeviceReady()
        {
            lock (_accessKey)
            {
                return m_bDeviceReady;
            }
        }

        public void Reset()
        {
            lock (_accessKey)
            {
                m_bDeviceReady = false;
            }
        }

        protected override void Run()
        {
            bool bReady = false;
            if (OClient.Instance.CheckValid())
            {
                bReady = RegisterServer();
            }
            else
            {
                bReady = RegisterLocal();
            }

            lock (_accessKey)
            {
                m_bDeviceReady = bReady;
            }
        }

        /// <summary>
        /// An unknown computer is registered first; batteries the server does not know yet are
        /// registered and their IDs read back in the same run.
        /// </summary>
        private bool RegisterServer()
        {
            IonyxCollect service = OClient.Instance.Collect;
            if (service == null)
            {
                return false;
            }

            try
            {
                ComputerInfo info;
                List<BatteryInfo> vBattery;
                if (!QueryDevice(service, out info, out vBattery))
                {
                    return false;
                }

                if (info.ComputerID <= 0)
                {
                    int nID = service.RegisterComputerInfo(m_computer.Info);
                    RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Register computer SN: {0}, ID: {1}.", m_computer.Info.ComputerSN, nID.ToString()));
                    if (!QueryDevice(service, out info, out vBattery))
                    {
                        return false;
                    }
                }
                m_computer.UpdateComputerInfo(info);

                List<BatteryInfo> vWaitRegister = m_computer.UpdateBatteryInfo(vBattery);
                if (vWaitRegister.Count > 0)
                {
                    service.RegisterBatteryInfo(vWaitRegister);
                    if (QueryDevice(service, out info, out vBattery))
                    {
                        m_computer.UpdateBatteryInfo(vBattery);
                    }
                }

                m_computer.RegisterLocalDatabase = false;
                return m_computer.IsRegistered();
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Register device to server error,", e);
                OClient.Instance.TakeExecption(e);
            }
            return false;
        }

        private bool QueryDevice(IonyxCollect service, out ComputerInfo info, out List<BatteryInfo> vBattery)
        {
            List<string> vBatterySN = new List<string>();
            List<BatteryInfo> vLocal = new List<BatteryInfo>();
            m_computer.QueryAllBatteryInfo(vLocal);
            foreach (BatteryInfo bat in vLocal)
            {
                vBatterySN.Add(bat.BatterySN);
            }

            return service.QueryDeviceInfo(m_computer.Info.ComputerSN, out info, vBatterySN, out vBattery);
        }

        /// <summary>
        /// A computer or battery not in the local database yet is added with the next free ID.
        /// </summary>
        private bool RegisterLocal()
        {
            DBAccess db = m_computer.GetDatabase();
            if (db == null)
            {
                return false;
            }

            try
            {
                ComputerInfo info = db.QueryComputerInfo(m_computer.Info.ComputerSN);
                if (info.ComputerID <= 0)
                {
                    info = m_computer.Info.Clone();
                    info.ComputerID = m_localComputerID;
                    db.InsertComputerInfo(info);
                }
                m_computer.UpdateComputerInfo(info);

                List<BatteryInfo> vLocal = new List<BatteryInfo>();
                List<BatteryInfo> vBattery = new List<BatteryInfo>();
                m_computer.QueryAllBatteryInfo(vLocal);
                foreach (BatteryInfo bat in vLocal)
                {
                    BatteryInfo saved = db.QueryBatteryInfo(bat.BatterySN);
                    if (saved.BatteryID > 0)
                    {
                        vBattery.Add(saved);
                    }
                }

                List<BatteryInfo> vWaitRegister = m_computer.UpdateBatteryInfo(vBattery);
                if (vWaitRegister.Count > 0)
                {
                    int nLastID = db.QueryLastBatteryID();
                    List<BatteryInfo> vNew = new List<BatteryInfo>();
                    foreach (BatteryInfo bat in vWaitRegister)
                    {
                        BatteryInfo newBat = bat.Clone();
                        newBat.BatteryID = ++nLastID;
                        db.InsertBatteryInfo(newBat);
                        vNew.Add(newBat);
                    }
                    m_computer.UpdateBatteryInfo(vNew);
                }

                m_computer.RegisterLocalDatabase = true;
                RuntimeLog.Instance.Log(LogStatus.Warning, "Register device to local database, SN: " + m_computer.Info.ComputerSN);
                return m_computer.IsRegistered();
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Register device to local database error,", e);
            }
            return false;
        }
    }
}
