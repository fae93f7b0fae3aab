/*
 * Gathers the host computer's live state into a ComputerInfo and its LastMonitor: CPU load from a
 * performance counter, network and disk throughput from two Measure objects, the connected Wi-Fi
 * network's SSID and signal, disk health and capacity from the hardware proxy, and the account
 * name, client version and IP. Monitor reads m_computerInfo.LastMonitor on every access, so after
 * UpdateInfo swaps in a new ComputerInfo, every later query writes into the new object.
 * ShareVerifyUpdateInfo re-reads the identity values and raises NeedReport when any of them
 * changed. The file also defines USBDeviceInfo, which holds WMI USB hub data, and BatteryProvider,
 * which keeps one battery's info and monitor and merges registration data into them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Diagnostics;
using System.Management;

using valderen.Dravonix;
using NativeWifi;
using valderen.Hardware;

namespace ClientAP.Hardware
{
    /// <summary>
    /// Capture, EstimateTotalPower and StartSampleCurrent are empty here. Inside this class, only
    /// ShareVerifyUpdateInfo calls the Query methods: QueryAccountName, QueryClientVersion,
    /// QueryNetworkIP and QueryDiskInfo.
    /// </summary>
    public class ComputerProvider : DataProvider
    {
        public ComputerInfo Info
        {
            get
            {
                return m_computerInfo;
            }
        }
        /// <summary>
        /// Returns the monitor of whichever ComputerInfo is current. A caller holding an older
        /// ComputerMonitor reference stops seeing updates once UpdateInfo replaces the info.
        /// </summary>
        public ComputerMonitor Monitor
        {
            get 
            {
                return m_computerInfo.LastMonitor;
            }
        }
        public DateTime PowerChangeTime
        {
            get;
            set;
        }
        public PowerOutputStatus PowerOutput
        {
            get;
            set;
        }
        /// <summary>
        /// UpdateInfo replaces this object as a whole instead of copying into it; every Query
        /// method writes through Info or Monitor into it.
        /// </summary>
        protected ComputerInfo m_computerInfo = new ComputerInfo();
        private PerformanceCounter m_cpuUsage;
        private WlanClient m_wLanClient;
        /// <summary>
        /// Set after the first disk health result or skip message is logged, so that message
        /// appears once per provider instance.
        /// </summary>
        private bool m_bFirstQuery;

        /// <summary>
        /// Cleared when a WLAN call fails while HardwareSampler.Venus.ECSDKConnected() returns
        /// false; after that, QueryWlanSignal no longer calls the WLAN API.
        /// </summary>
        private bool m_bSupportWlan = true;

        /// <summary>
        /// Time of the last disk query. DateTime.MinValue makes the next QueryDiskInfo run
        /// regardless of the 30-minute window.
        /// </summary>
        private DateTime m_DiskInfoTimer;
        /// <summary>
        /// Maps the model returned by DiskUtility.checkModel to the object that computes a health
        /// value from a DiskInfo. Only UNKNOWN and SSD have entries; a lookup with any other key
        /// throws KeyNotFoundException inside QueryDiskInfo's try.
        /// </summary>
        private readonly Dictionary<DiskUtility.DeviceModel, DiskUtility.HealthDisk> AllDiskOfVendors = 
            new Dictionary<DiskUtility.DeviceModel, DiskUtility.HealthDisk>()
            {
                    {DiskUtility.DeviceModel.UNKNOWN,new DiskUtility.UnknownDisk()},
                    {DiskUtility.DeviceModel.SSD,new DiskUtility.TranscendSSD()}
            };
        public ComputerProvider()
        {
            m_DiskInfoTimer = DateTime.MinValue;
            try
            {
                // The "_Total" instance covers all processors; the first NextValue of a
                // PerformanceCounter returns 0, so the first CPU reading is 0.
                m_cpuUsage = new PerformanceCounter();
                m_cpuUsage.CategoryName = "Processor Information";
                m_cpuUsage.CounterName = "% Processor Time";
                m_cpuUsage.InstanceName = "_Total";

                // Assigned only if the counter setup above did not throw. The list order is the
                // order in which QueryMeasure runs the measures.
                MeasureObjList = new List<Measure>()
                {
                    new NetworkMeasure(),
                    new HardDiskMeasure(),
                };
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Create PerformanceCounter error,", ex);
            }
            PowerChangeTime = DateTime.UtcNow;
            PowerOutput = PowerOutputStatus.SampleData;
        }
        /// <summary>
        /// Adopts the given object itself, so later Query calls modify the caller's ComputerInfo.
        /// The monitor's ComputerID is synced so HardwareSampler.IsRegistered sees matching IDs.
        /// </summary>
        public void UpdateInfo(ComputerInfo info)
        {
            m_computerInfo = info;
            m_computerInfo.LastMonitor.ComputerID = info.ComputerID;
            VerifyUpdateInfo();
        }
        public virtual void EstimateTotalPower(List<BatteryProvider> vBattery)
        {
        }
        public virtual void StartSampleCurrent()
        {
        }
        public override void Capture()
        {
        }
        public override bool IsRegistered()
        {
            return Info.IsRegistered();
        }
        /// <summary>
        /// Compares four values before and after a fresh read: account name, client version, IP
        /// address and disk health. A change sets NeedReport and logs the new value; this method
        /// never clears NeedReport.
        /// </summary>
        protected void ShareVerifyUpdateInfo()
        {
            //check user name
            string csPreUserName = Info.WinAccountName;
            QueryAccountName();
            if (csPreUserName != Info.WinAccountName)
            {
                if (!NeedReport)
                {
                    NeedReport = true;
                }
                RuntimeLog.Instance.Log(LogStatus.Default, "Detect account name changed: " + Info.WinAccountName);
            }
            // QueryClientVersion returns the value instead of writing Info, so the version is
            // stored only when it differs.
            string csVer = QueryClientVersion();
            if (csVer != Info.DravonixVersion)
            {
                Info.DravonixVersion = csVer;
                if (!NeedReport)
                {
                    NeedReport = true;
                }
                RuntimeLog.Instance.Log(LogStatus.Default, "Detect DravonixVersion changed, ver: " + csVer);
            }
            //check computer IP address
            string csPreIP = Info.NetworkIP;
            QueryNetworkIP();
            if (csPreIP != Info.NetworkIP)
            {
                if (!NeedReport)
                {
                    NeedReport = true;
                }
                RuntimeLog.Instance.Log(LogStatus.Default, "Detect IP changed: " + Info.NetworkIP);
            }
            //check disk health
            float preHealth = Info.LastMonitor.DiskHealth;
            // Resetting the timer bypasses the 30-minute cache. If QueryDiskInfo still returns
            // early (after an earlier failure, while suspended or resume-locked), preHealth equals
            // the unchanged value and no change is reported.
            ResetDiskTimer();
            QueryDiskInfo();
            if (preHealth != Info.LastMonitor.DiskHealth)
            {
                if (!NeedReport)
                {
                    NeedReport = true;
                }
                RuntimeLog.Instance.Log(LogStatus.Default, "Detect Disk health changed: " + Info.LastMonitor.DiskHealth);
            }
        }
        /// <summary>
        /// Runs each Measure in list order: Action takes the sample, then feedbackData returns an
        /// in and out byte rate. The concrete type name picks the target fields: network
        /// download/upload or disk read/write. A failing measure is logged, its fields keep their
        /// previous values, and the loop continues.
        /// </summary>
        public void QueryMeasure()
        {
            for (int i = 0; i < MeasureObjList.Count; i++)
            {
                try
                {
                    uint inBytesPerSec = 0, outBytesPerSec = 0;
                    MeasureObjList[i].Action();
                    MeasureObjList[i].feedbackData(out inBytesPerSec, out outBytesPerSec);
                    if (MeasureObjList[i].GetType().Name == typeof(NetworkMeasure).Name)
                    {
                        // The uint is reinterpreted as int. A rate above int.MaxValue, such as
                        // 3,000,000,000, wraps to a negative number and is stored as 0.
                        Monitor.NetworkDownSpeed = (int)((int)inBytesPerSec < 0 ? 0 : inBytesPerSec);
                        Monitor.NetworkUpSpeed = (int)((int)outBytesPerSec < 0 ? 0 : outBytesPerSec);
                    }
                    else if (MeasureObjList[i].GetType().Name == typeof(HardDiskMeasure).Name)
                    {
                        Monitor.HardDiskReadSpeed = (int)((int)inBytesPerSec < 0 ? 0 : inBytesPerSec);
                        Monitor.HardDiskWriteSpeed = (int)((int)outBytesPerSec < 0 ? 0 : outBytesPerSec);
                    }
                }
                catch (Exception ex)
                {
                    RuntimeLog.Instance.Exception(MeasureObjList[i].GetType().Name + " error", ex);
                }
            }
        }
        public void ResetDiskTimer()
        { m_DiskInfoTimer = DateTime.MinValue; }
        /// <summary>
        /// Fills DiskHealth and DiskCapacity for disk 0. It returns early after an earlier failure,
        /// while suspended or resume-locked, or within 30 minutes of the last query when DiskHealth
        /// is non-zero. A health of 0 therefore triggers a new query on every call.
        /// </summary>
        public void QueryDiskInfo()
        {
            if (m_bDataException)
            {
                return;
            }
            if (HardwareProxy.Instance.IsSuspend)
            {
                return;
            }
            if (HardwareProxy.Instance.IsResumeLock)
            {
                return;
            }
            if ((DateTime.UtcNow - m_DiskInfoTimer).TotalMinutes < 30.0 && Monitor.DiskHealth != 0)
            {
                return; //is queryed
            }
            // Stamped before the query, so a query that finds no usable disk still waits 30
            // minutes, unless DiskHealth is 0.
            m_DiskInfoTimer = DateTime.UtcNow;
            try
            {
                // Only these three platform checks lead to a real health reading; every other
                // platform gets DiskHealth -1 without contacting the proxy.
                if (Info.IsZeusSeries() ||
                    Info.IsVenusSeries() ||
                    Info.IsValderenBrand())
                {
                    List<DiskInfo> vDiskList = null;
                    // If the channel is not valid, vDiskList stays null and the monitor keeps its
                    // previous values.
                    if (HardwareProxy.Instance.CheckValid())
                    {
                        HardwareProxy.Instance.Channel.getInfoOfDisk(out vDiskList);
                    }
                    if (vDiskList != null && vDiskList.Count > 0 && vDiskList[0].isOK) // only get disk 0
                    {
                        DiskUtility.DeviceModel enumDevice = DiskUtility.checkModel(vDiskList[0].Name);

                        // Rounds to two decimals, then caps at 100; for example, 100.456 becomes
                        // 100.46 and then 100.0.
                        Monitor.DiskHealth = (float)Math.Round(AllDiskOfVendors[enumDevice].Algorithm(vDiskList[0]), 2);
                        if (Monitor.DiskHealth > 100.0f)
                        {
                            Monitor.DiskHealth = 100.0f;
                        }

                        // Three divisions by 1024 convert bytes to GiB; for example,
                        // 512,110,190,592 bytes gives about 476.94.
                        double space = vDiskList[0].Capacity / 1024 / (double)1024 / (double)1024;
                        Monitor.DiskCapacity = (float)space;

                        if (!m_bFirstQuery)
                        {
                            RuntimeLog.Instance.Log(LogStatus.Default,
                                string.Format("Disk info model name: {0}, health: {1} %, space: {2}.",
                                vDiskList[0].Name, Monitor.DiskHealth.ToString(), TranslateUtil.TranslateFileSize(vDiskList[0].Capacity, 2)));
                            m_bFirstQuery = true;
                        }
                    }
                }
                else
                {
                    Monitor.DiskHealth = -1;
                    if (!m_bFirstQuery)
                    {
                        RuntimeLog.Instance.Log(LogStatus.Warning, "Unknown disk model skip get disk health, host: " + Info.GetSpecType().ToString());
                        m_bFirstQuery = true;
                    }
                }
                // In advance mode, health and platform are logged on every query that passes the
                // guards, not only the first.
                if (Config.Instance.Data.ShowAdvanceMode)
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Show Dish health: {0} %, platform: {1}.", Monitor.DiskHealth.ToString(), Info.GetSpecType().ToString()));
                }
            }
            catch (Exception ex)
            {
                // Once set, QueryDiskInfo returns immediately on every later call; nothing in this
                // class clears the flag.
                m_bDataException = true;
                RuntimeLog.Instance.Exception("Query Disk info error, ", ex);
            }
            return;
        }
        /// <summary>
        /// Stores NextValue truncated to int. On failure, CpuUsage becomes -1 and the exception is
        /// logged at most once every two hours. Because m_lastCPULog starts at construction time,
        /// failures in the first two hours are not logged.
        /// </summary>
        protected void QueryCpuUsage()
        {
            try
            {
                Monitor.CpuUsage = (int)m_cpuUsage.NextValue();
            }
            catch (Exception ex)
            {
                Monitor.CpuUsage = -1;
                bool bRecord = false;
                DateTime now = DateTime.Now;
                if ((now - m_lastCPULog).TotalHours > 2.0)
                {
                    m_lastCPULog = now;
                    bRecord = true;
                }
                if (bRecord)
                {
                    RuntimeLog.Instance.Exception("Detect cpu usage error,", ex);
                }
            }
        }
        DateTime m_lastwLanLog = DateTime.Now;
        DateTime m_lastCPULog = DateTime.Now;
        /// <summary>
        /// Sets SSID to a single space and signal to -1 first; those values remain when WLAN is
        /// disabled or no match is found. The WlanClient is created lazily and kept. The first
        /// network on any interface whose flags are exactly Connected plus HasProfile wins; a
        /// network carrying any extra flag does not match.
        /// </summary>
        protected void QueryWlanSignal()
        {
            Monitor.WLanSSID = " ";
            Monitor.WLanSignal = -1;
            if (!m_bSupportWlan)
            {
                return;
            }

            try
            {
                if (m_wLanClient == null)
                {
                    m_wLanClient = new WlanClient();
                }
                if (m_wLanClient != null)
                {
                    foreach (WlanClient.WlanInterface wlanIface in m_wLanClient.Interfaces)
                    {
                        foreach (Wlan.WlanAvailableNetwork network in wlanIface.GetAvailableNetworkList(0))
                        {
                            if (network.flags == (Wlan.WlanAvailableNetworkFlags.Connected | Wlan.WlanAvailableNetworkFlags.HasProfile))
                            {
                                Monitor.WLanSSID = GetStringForSSID(network.dot11Ssid);
                                Monitor.WLanSignal = (int)network.wlanSignalQuality;
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {//some chipsets will not open wlan service, and winclient call will throw exception
                bool bRecord = false;
                // HardwareSampler.Venus returns the shared sampler whatever its subclass, creating
                // a VenusSampler only if none exists. Without a true ECSDKConnected result, WLAN
                // is disabled for good and the failure is logged once. Otherwise it is logged at
                // most hourly, counted from construction.
                if (!HardwareSampler.Venus.ECSDKConnected())
                {
                    m_bSupportWlan = false;
                    bRecord = true;
                }
                else
                {
                    DateTime now = DateTime.Now;
                    if ((now - m_lastwLanLog).TotalHours > 1.0)
                    {
                        m_lastwLanLog = now;
                        bRecord = true;
                    }
                }
                if (bRecord)
                {
                    RuntimeLog.Instance.Exception("Detect wifi signal error,", ex);
                }
            }
        }
        /// <summary>
        /// Decodes only the first SSIDLength bytes as ASCII; bytes above 127 become '?'.
        /// </summary>
        string GetStringForSSID(Wlan.Dot11Ssid ssid)
        {
            return Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }
        protected void QueryUSBDevice()
        {
            try
            {
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Query usb device count error,", ex);
                Info.USBDeviceNumber = -1;
            }
        }

        /// <summary>
        /// Queries WMI Win32_USBHub and copies DeviceID, PNPDeviceID and Description of each
        /// result. The searcher is disposed right after Get and the collection after the loop; no
        /// hubs gives an empty list.
        /// </summary>
        protected List<USBDeviceInfo> GetUSBDevices()
        {
            List<USBDeviceInfo> lstDevices = new List<USBDeviceInfo>();

            ManagementObjectCollection collection;
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBHub"))
                collection = searcher.Get();

            foreach (var device in collection)
            {
                lstDevices.Add(new USBDeviceInfo(
                (string)device.GetPropertyValue("DeviceID"),
                (string)device.GetPropertyValue("PNPDeviceID"),
                (string)device.GetPropertyValue("Description"))
                );
            }

            collection.Dispose();
            return lstDevices;
        }

        protected void QueryAccountName()
        {
            Info.WinAccountName = System.Environment.UserName;
        }
        protected string QueryClientVersion()
        {
            return CollectUtil.GetVersion();
        }

        private List<Measure> MeasureObjList;
        protected void QueryNetworkIP()
        {
            Info.NetworkIP = CollectUtil.LocalIPAddress();
        }
    }
    /// <summary>
    /// Properties have private setters, so values are fixed by the constructor.
    /// </summary>
    public class USBDeviceInfo
    {
        public USBDeviceInfo(string deviceID, string pnpDeviceID, string description)
        {
            this.DeviceID = deviceID;
            this.PnpDeviceID = pnpDeviceID;
            this.Description = description;
        }
        public string DeviceID { get; private set; }
        public string PnpDeviceID { get; private set; }
        public string Description { get; private set; }
    }



    /// <summary>
    /// Info holds identity and registration data, Monitor is Info.LastMonitor, and ChangedInfo is a
    /// separate BatteryInfo. Index drives IsLeft and HardwareSampler's split of indexes 0–1 from 2
    /// and above.
    /// </summary>
    public class BatteryProvider : DataProvider
    {
        public BatteryInfo Info
        {
            get
            {
                return m_batteryInfo;
            }
        }
        public BatteryInfo ChangedInfo
        {
            get
            {
                return m_changedInfo;
            }
        }
        public BatteryMonitor Monitor
        {
            get
            {
                return m_batteryInfo.LastMonitor;
            }
        }
        public int Index
        {
            get;
            set;
        }
        public BatteryStatus PlugStatus
        {
            get;
            set;
        }
        protected BatteryInfo m_batteryInfo;
        protected BatteryInfo m_changedInfo;

        public BatteryProvider()
        {
            m_batteryInfo = new BatteryInfo();
            m_changedInfo = new BatteryInfo();
        }
        /// <summary>
        /// Only index 0 counts as left; every other value, including negatives, returns false.
        /// </summary>
        public bool IsLeft()
        {
            if (Index == 0)
            {
                return true;
            }
            return false;
        }
        public override bool IsRegistered()
        {
            return Info.IsRegistered();
        }
        /// <summary>
        /// Copies selected fields into the existing Info instead of replacing it, so references
        /// held elsewhere stay valid. Fields not listed, such as BatterySN, Status and
        /// RegisterStatus, keep their local values. The monitor also receives BatteryID.
        /// </summary>
        public void UpdateInfo(BatteryInfo info)
        {
            Info.BatteryID = info.BatteryID;
            Monitor.BatteryID = info.BatteryID;

            Info.Name = info.Name;
            Info.Cycle = info.Cycle;

            Info.FirstUseDate = info.FirstUseDate;
            Info.LastReportTime = info.LastReportTime;
            Info.FullChargeCapacityInmAh = info.FullChargeCapacityInmAh;
            Info.ManufactureDate = info.ManufactureDate;
            Info.Owner = info.Owner;
            Info.GaugeStatus = info.GaugeStatus;
            VerifyUpdateInfo();
        }
    }
}
