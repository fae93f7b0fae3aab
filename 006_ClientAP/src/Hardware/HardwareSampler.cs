/*
 * Holds the process-wide sampler that owns the computer provider, the battery providers, an
 * optional plug device and charger, and the control provider. The first use of Simulate or Venus
 * chooses the subclass, and Close clears the instance so the next access builds a new one.
 * SimulateSampler, for example, fills the provider fields and m_deviceWarp before calling Initial,
 * which hands the device wrapper to the providers; DoSampler then captures all of them in a fixed
 * order. Most battery queries consider only batteries whose Info.Status is Present. Initial,
 * Close, DoSampler and ResumeFromSuspend serialize on _operateKey; instance creation and
 * RegisterLocalDatabase use _accessKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valderen.Dravonix;
using valderen.Dravonix.DB;
using valderen.Hardware;
using valderen.Dravonix.Model;

namespace ClientAP.Hardware
{
    public class HardwareSampler
    {
        /// <summary>
        /// When true, GetDatabase creates no database and returns null.
        /// </summary>
        public bool MulitSimulate
        {
            get;
            set;
        }
        /// <summary>
        /// UTC time of the last sampling pass that finished without an exception.
        /// </summary>
        public DateTime LastSampler
        {
            get;
            set;
        }
        protected ComputerProvider m_computerData;
        protected List<BatteryProvider> m_vAllBatteryData = new List<BatteryProvider>();
        protected ComputerProvider m_plugDeviceData;
        /// <summary>
        /// Within this class, m_chargerDevice is only read by ChargerMonitor and PlugChargerDevice
        /// and cleared by Close, while m_plugDeviceData is also initialised, captured and resumed.
        /// </summary>
        protected ComputerProvider m_chargerDevice;
        protected ControlProvider m_control;
        /// <summary>
        /// When this is null, Initial assigns no Collector and only opens the database.
        /// </summary>
        protected valderen.Dravonix.Model.PowerDeviceWarp m_deviceWarp;
        protected bool m_bInitialOK;
        protected DBAccess m_database;
        private bool m_bRegLocalDatabase;
        private string m_csCurrentUsername = System.Environment.UserName;

        protected HardwareSampler()
        {
        }
        protected static HardwareSampler instance = null;
        protected static readonly object _accessKey = new Object();
        protected static readonly object _operateKey = new Object();

        /// <summary>
        /// Whichever of Simulate and Venus runs first fixes the subclass; calling Venus after
        /// Simulate returns the SimulateSampler. The lock keeps racing threads from creating two
        /// instances.
        /// </summary>
        public static HardwareSampler Simulate
        {
            get 
            {
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new SimulateSampler();
                    }
                    return instance;
                }
            }
        }

        public static HardwareSampler Venus
        {
            get
            {
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new VenusSampler();
                    }
                    return instance;
                }
            }
        }
        /// <summary>
        /// Assigns m_deviceWarp as the Collector of the computer, battery and control providers
        /// before their Initial. The plug device is initialised without being given a Collector. An
        /// exception skips the remaining steps, including GetDatabase, and is only logged.
        /// </summary>
        public virtual void Initial()
        {
            lock (_operateKey)
            {
                try
                {
                    if (m_deviceWarp != null)
                    {
                        if (m_computerData != null)
                        {
                            m_computerData.Collector = m_deviceWarp;
                            m_computerData.Initial();
                        }

                        foreach (var data in m_vAllBatteryData)
                        {
                            data.Collector = m_deviceWarp;
                            data.Initial();
                        }
                        if (m_control != null)
                        {
                            m_control.Collector = m_deviceWarp;
                            m_control.Initial();
                        }
                        if (m_plugDeviceData != null)
                        {
                            m_plugDeviceData.Initial();
                        }
                    }
                    GetDatabase();
                }
                catch (Exception ex)
                {
                    RuntimeLog.Instance.Exception("Hardware sampler error,", ex);
                }
            }
        }
        /// <summary>
        /// Drops the providers and the shared instance but leaves m_database and m_deviceWarp. A
        /// caller still holding this object keeps a sampler with null provider fields.
        /// </summary>
        public virtual void Close()
        {
            lock (_operateKey)
            {
                m_computerData = null;
                m_vAllBatteryData.Clear();
                m_control = null;
                instance = null;
                m_plugDeviceData = null;
                m_chargerDevice = null;
            }
        }
        
        /// <summary>
        /// Always returns true; a failed pass is only logged, and LastSampler does not advance.
        /// </summary>
        public bool DoSampler()
        {
            lock (_operateKey)
            {
                _DoSampler();
                return true;
            }
        }
        /// <summary>
        /// CheckPowerChange runs first, then the computer, then every battery, so
        /// EstimateTotalPower sees fresh battery captures, then control and plug device. Each
        /// battery monitor gets the computer's ComputerID. Any exception aborts the rest of the
        /// pass.
        /// </summary>
        protected void _DoSampler()
        {
            try
            {
                CheckPowerChange();
                if (m_computerData != null)
                {
                    m_computerData.Capture();
                }
                foreach (var data in m_vAllBatteryData)
                {
                    data.Capture();
                    data.Monitor.ComputerID = m_computerData.Info.ComputerID;
                }
                if (m_computerData != null)
                {
                    m_computerData.EstimateTotalPower(m_vAllBatteryData);
                }
                if (m_control != null)
                {
                    m_control.Capture();
                }
                if (m_plugDeviceData != null)
                {
                    m_plugDeviceData.Capture();
                }
                LastSampler = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Hardware monitor error,", ex);
            }
        }
        /// <summary>
        /// Like PowerChangeTime, Monitor, DCOutput, ControlInfo and Controller, returns a fresh
        /// default when the backing provider is missing, so anything written to it is discarded.
        /// </summary>
        public ComputerInfo Info
        {
            get
            {
                if (m_computerData == null)
                {
                    return new ComputerInfo();
                }
                return m_computerData.Info;
            }
        }

        public DateTime PowerChangeTime
        {
            get
            {
                if (m_computerData == null)
                {
                    return DateTime.UtcNow;
                }
                return m_computerData.PowerChangeTime;
            }
        }
        /// <summary>
        /// Counts only batteries whose status is Present. Other providers in the list are not counted.
        /// </summary>
        public int BatteryCount
        {
            get
            {
                int iCount = 0;
                foreach (var data in m_vAllBatteryData)
                {
                    if (data.Info.Status == BatteryStatus.Present)
                    {
                        iCount++;
                    }
                }
                return iCount;
            }
        }
        public PowerOutputStatus DCOutput
        {
            get
            {
                if (m_computerData == null)
                {
                    return PowerOutputStatus.Default;
                }
                return m_computerData.PowerOutput;
            }
        }
        /// <summary>
        /// Applies only to info carrying a positive ID and the local ComputerSN; the provider then
        /// adopts that object and the control provider gets its ID. A mismatch is silently ignored.
        /// </summary>
        public void UpdateComputerInfo(ComputerInfo info)
        {
            if (m_computerData != null)
            {
                if (info.ComputerID > 0 &&
                    info.ComputerSN == m_computerData.Info.ComputerSN)
                {
                    m_computerData.UpdateInfo(info);
                    if (m_control != null)
                    {
                        m_control.UpdateInfo(info);
                    }
                }
            }
        }
        public ComputerMonitor Monitor
        {
            get
            {
                if (m_computerData == null)
                {
                    return new ComputerMonitor();
                }
                return m_computerData.Monitor;
            }
        }

        public ComputerMonitor ChargerMonitor
        {
            get
            {
                if (m_plugDeviceData != null)
                {
                    return m_plugDeviceData.Monitor;
                }
                else if(m_chargerDevice != null)
                {
                    return m_chargerDevice.Monitor;
                }
                return new ComputerMonitor();
            }
        }

        public ComputerProvider PlugChargerDevice
        {
            get
            {
                return m_chargerDevice;
            }
        }

        
        /// <summary>
        /// True only when the computer has a positive ID and its monitor carries the same ID;
        /// ComputerProvider.UpdateInfo makes them equal, and ResetRegister sets both to 0.
        /// </summary>
        public bool IsRegistered()
        {
            bool bReg = false;
            if (m_computerData != null)
            {
                if (m_computerData.Info.ComputerID > 0 &&
                    m_computerData.Monitor.ComputerID == m_computerData.Info.ComputerID)
                {
                    bReg = true;
                }
            }
            return bReg;
        }
        /// <summary>
        /// Returns the live list, not a copy, so changes to it affect every other member.
        /// </summary>
        public List<BatteryProvider> GetAllProvider()
        {
            return m_vAllBatteryData;
        }
        /// <summary>
        /// Appends the monitor objects themselves, after copying Cycle into ChargeCycle, for
        /// present batteries that pass IsValid.
        /// </summary>
        public void CollectResult(List<BatteryMonitor> vBattery)
        {
            foreach (var data in m_vAllBatteryData)
            {
                if (data.Info.Status == BatteryStatus.Present &&
                    data.Info.IsValid())
                {
                    data.Monitor.ChargeCycle = data.Info.Cycle;
                    vBattery.Add(data.Monitor);
                }
            }
        }
        public void QueryAllBatteryInfo(List<BatteryInfo> vBatInfo)
        {
            foreach (var data in m_vAllBatteryData)
            {
                if (data.Info.Status == BatteryStatus.Present &&
                    data.Info.IsValid())
                {
                    vBatInfo.Add(data.Info);
                }
            }
        }
        /// <summary>
        /// Indexes 0 and 1 go here and 2 and above go to QueryAllBatteryInfoOnlyCharger; unlike
        /// QueryAllBatteryInfo, neither checks IsValid.
        /// </summary>
        public void QueryAllBatteryInfoNoCharger(List<BatteryInfo> vBatInfo)
        {
            foreach (var data in m_vAllBatteryData)
            {
                if (data.Info.Status == BatteryStatus.Present &&
                    data.Index < 2)
                {
                    vBatInfo.Add(data.Info);
                }
            }
        }

        public void QueryAllBatteryInfoOnlyCharger(List<BatteryInfo> vBatInfo)
        {
            foreach (var data in m_vAllBatteryData)
            {
                if (data.Info.Status == BatteryStatus.Present &&
                    data.Index >= 2)
                {
                    vBatInfo.Add(data.Info);
                }
            }
        }


        /// <summary>
        /// Returns the first present battery with this ID, or null; absent batteries with the same
        /// ID are skipped, and SearchSlotBattery does the same by SlotID.
        /// </summary>
        public BatteryProvider SearchBattery(int ID)
        {
            BatteryProvider bat = null;
            foreach (var data in m_vAllBatteryData)
            {
                if (data.Info.BatteryID == ID && data.Info.Status == BatteryStatus.Present)
                {
                    bat = data;
                    break;
                }
            }
            return bat;
        }


        public BatteryProvider SearchSlotBattery(int slotID) // client to seach battery 
        {
            BatteryProvider bat = null;
            foreach (var data in m_vAllBatteryData)
            {
                if (data.Info.SlotID == slotID && data.Info.Status == BatteryStatus.Present)
                {
                    bat = data;
                    break;
                }
            }
            return bat;
        }
        /// <summary>
        /// Handles present, unregistered batteries. A server record with a positive ID and equal
        /// BatterySN is copied in and marked Success. Without a match but with a non-empty serial,
        /// an invalid serial is marked Success so it is never submitted, and a battery in Default
        /// moves to Wait and is returned for registration. A battery already in Wait is not
        /// returned again.
        /// </summary>
        public List<BatteryInfo> UpdateBatteryInfo(List<BatteryInfo> vBattery)
        {
            List<BatteryInfo> vWaitRegister = new List<BatteryInfo>();
            foreach (var data in m_vAllBatteryData)
            {
                if (data.Info.Status == BatteryStatus.Present &&
                    !data.IsRegistered())
                {
                    bool bFind = false;
                    foreach (var dataInfo in vBattery)
                    {
                        if (dataInfo.BatteryID > 0 &&
                            dataInfo.BatterySN.CompareTo(data.Info.BatterySN) == 0)
                        {//battery exist already registered in db
                            data.UpdateInfo(dataInfo);

                            // Wait is set below when a battery is returned for registration, so a
                            // match here completes that registration; any other state counts as a
                            // download.
                            if (data.Info.RegisterStatus == RegisterStatus.Wait)
                            {
                                RuntimeLog.Instance.Log(LogStatus.Default, "Finish register battery SN: " + data.Info.BatterySN + ", ID: " + data.Info.BatteryID.ToString());
                            }
                            else
                            {
                                RuntimeLog.Instance.Log(LogStatus.Default, "Download battery SN: " + data.Info.BatterySN + ", ID: " + data.Info.BatteryID.ToString());
                                // A downloaded battery whose insert status is Absent is set back to
                                // Present.
                                if (data.Info.InsertStatus == BatteryStatus.Absent)
                                {
                                    data.Info.InsertStatus = BatteryStatus.Present;
                                }
                            }
                            data.Info.RegisterStatus = RegisterStatus.Success;

                            bFind = true;
                            break;
                        }
                    }
                    if (!bFind && !string.IsNullOrEmpty(data.Info.BatterySN))
                    {
                        if (!CollectUtil.IsBatterySNValid(data.Info.BatterySN))
                        {
                            data.Info.RegisterStatus = RegisterStatus.Success;
                            continue;
                        }
                        if (data.Info.RegisterStatus == RegisterStatus.Default)
                        {
                            RuntimeLog.Instance.Log(LogStatus.Default, "Start register battery SN: " + data.Info.BatterySN);
                            data.Info.RegisterStatus = RegisterStatus.Wait;
                            vWaitRegister.Add(data.Info);
                        }
                    }
                }
            }
            return vWaitRegister;
        }
        /// <summary>
        /// Uses the same ID and serial guard as UpdateComputerInfo, but copies only Name, GroupID
        /// and LastModifyTime into the existing info.
        /// </summary>
        public void UpdateComputerProperty(ComputerInfo info)
        {
            if (m_computerData != null)
            {
                if (info.ComputerID > 0 &&
                    info.ComputerSN == m_computerData.Info.ComputerSN)
                {
                    m_computerData.Info.Name = info.Name;
                    m_computerData.Info.GroupID = info.GroupID;
                    m_computerData.Info.LastModifyTime = info.LastModifyTime;
                }
            }
        }
        /// <summary>
        /// Matches by BatteryID regardless of presence and copies only Name; the first provider
        /// with that ID wins, and unmatched records are ignored.
        /// </summary>
        public void UpdateBatteryProperty(List<BatteryInfo> vBattery)
        {
            foreach (var dataInfo in vBattery)
            {
                foreach (var data in m_vAllBatteryData)
                {
                    if (data.Info.BatteryID == dataInfo.BatteryID)
                    {
                        data.Info.Name = dataInfo.Name;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Numbers present batteries 1, 2, 3… in list order in both Info and its monitor; for
        /// example, present, absent, present become 1, unchanged, 2.
        /// </summary>
        public void AutoAssignBattery()
        {
            int id = 1;
            foreach (var data in m_vAllBatteryData)
            {
                if (data.Info.Status == BatteryStatus.Present)
                {
                    data.Info.BatteryID = id;
                    data.Info.LastMonitor.BatteryID = id;
                    id++;
                }
            }
        }
        public RemoteInfo ControlInfo
        {
            get
            {
                if (m_control == null)
                {
                    return new RemoteInfo();
                }
                return m_control.Info;
            }
        }
        public ControlProvider Controller
        {
            get
            {
                if (m_control == null)
                {
                    return new ControlProvider();
                }
                return m_control;
            }
        }
        /// <summary>
        /// Zeroing both IDs makes IsRegistered false; each present battery resets itself, told
        /// whether this follows a suspend.
        /// </summary>
        public void ResetRegister(bool bFromSuspend=false)
        {
            if (m_computerData != null)
            {
                m_computerData.Info.ComputerID = 0;
                m_computerData.Monitor.ComputerID = 0;
            }
            foreach (var data in m_vAllBatteryData)
            {
                if (data.Info.Status == BatteryStatus.Present)
                {
                    data.Info.ResetRegister(bFromSuspend);
                }
            }
        }
        /// <summary>
        /// Returns the computer info only when a report is pending, clearing the flag; otherwise it
        /// returns an empty ComputerInfo. Present batteries with pending reports are appended and
        /// cleared, so each pending change is handed out once until MarkReport(true) sets the flags
        /// again.
        /// </summary>
        public ComputerInfo QueryReportInfo(List<BatteryInfo> vBatInfo)
        {
            ComputerInfo vCompInfo = null;
            if (m_computerData != null)
            {
                if (m_computerData.NeedReport)
                {
                    vCompInfo = m_computerData.Info;
                    m_computerData.NeedReport = false;
                }
            }
            if (vCompInfo==null)
            {
                vCompInfo = new ComputerInfo();
            }
            foreach (var data in m_vAllBatteryData)
            {
                if (data.Info.Status == BatteryStatus.Present &&
                    data.NeedReport)
                {
                    vBatInfo.Add(data.Info);
                    data.NeedReport = false;
                }
            }
            return vCompInfo;
        }

        /// <summary>
        /// Sets the report flag of the computer and of every present battery.
        /// </summary>
        public void MarkReport(bool bReport)
        {
            if (m_computerData != null)
            {
                m_computerData.NeedReport = bReport;
            }
            foreach (var data in m_vAllBatteryData)
            {
                if (data.Info.Status == BatteryStatus.Present)
                {
                    data.NeedReport = bReport;
                }
            }
        }

        /// <summary>
        /// This class returns Default here, from HidConnect, and from ChargerType.
        /// </summary>
        public virtual DetectChargerStatus HidRemove()
        {
            return DetectChargerStatus.Default;
        }

        public virtual DetectChargerStatus HidConnect()
        {
            return DetectChargerStatus.Default;
        }

        protected virtual void CheckPowerChange()
        {
        }
        /// <summary>
        /// Only the computer and plug device collectors are notified; the lock keeps this from
        /// overlapping a sampling pass.
        /// </summary>
        public void ResumeFromSuspend()
        {
            lock (_operateKey)
            {
                if (m_computerData != null && m_computerData.Collector!=null)
                {
                    m_computerData.Collector.ResumeFromSuspend();
                }
                if (m_plugDeviceData!=null && m_plugDeviceData.Collector!=null)
                {
                    m_plugDeviceData.Collector.ResumeFromSuspend();
                }
            }
        }

        public virtual DetectChargerDevice ChargerType
        {
            get
            {
                return DetectChargerDevice.Default;
            }
        }
        public virtual void ControlUPS(bool bEnable)
        {
        }
        /// <summary>
        /// Created lazily once, only for VenusSampler or SimulateSampler with MulitSimulate false;
        /// any other case returns null. A failed InitialDB leaves the field null, so the next call
        /// retries.
        /// </summary>
        public DBAccess GetDatabase()
        {
            if (m_database == null)
            {
                if (this is VenusSampler || this is SimulateSampler)
                {
                    if (!MulitSimulate)
                    {
                        try
                        {
                            m_database = new DBAccess();
                            m_database.InitialDB(CollectUtil.GetDataFolder(), FunctionScope.ClientAP, true);
                        }
                        catch (Exception ex)
                        {
                            RuntimeLog.Instance.Exception("Initial database error,", ex);
                            m_database = null;
                        }
                    }
                }
            }
            return m_database;
        }

        /// <summary>
        /// Shares _accessKey with instance creation.
        /// </summary>
        public bool RegisterLocalDatabase
        {
            get
            {
                lock (_accessKey)
                { return m_bRegLocalDatabase; }
            }
            set
            {
                lock (_accessKey)
                { m_bRegLocalDatabase = value; }
            }
        }
        public virtual bool ECSDKConnected()
        {
            return false;
        }

        public virtual bool IsonyxProduct()
        {
            return false;
        }

        /// <summary>
        /// Sums RemainCapacityInmAh over present batteries; for example, 2000 and 1500 give 3500,
        /// and no present battery gives 0.
        /// </summary>
        public int GetRemainPower()
        {
            int iTotal=0;
            foreach (var data in m_vAllBatteryData)
            {
                if (data.Info.Status == BatteryStatus.Present)
                {
                    iTotal += data.Monitor.RemainCapacityInmAh;
                }
            }
            return iTotal;
        }
    }
}
