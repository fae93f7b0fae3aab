/*
 * Samples battery and power hardware for the client and detects charger devices attached over HID.
 * Initial first tries to sync a VenusClientCollector; on success the machine is treated as the
 * dedicated device with two built-in batteries, otherwise as a normal PC whose computer and
 * charger data come from a charger provider. HidConnect probes charger types in a fixed order and
 * records the first found in m_chargeType, HidRemove undoes that once the device is gone, and
 * CheckPowerChange polls all providers and pushes battery plug changes to the client window.
 * Initial, HidConnect, HidRemove, ControlUPS and the ChargerType getter serialize on _operateKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valderen.Dravonix;

namespace ClientAP.Hardware
{
    public class VenusSampler : HardwareSampler
    {
        /// <summary>
        /// One provider per supported charger type; each is created once and reused across plug and
        /// unplug cycles.
        /// </summary>
        private ChargerComputerProvider m_usbCharger = new ChargerComputerProvider();
        private UPowerDeviceProvider m_upowerDevice = new UPowerDeviceProvider();
        private MiniDeviceProvider m_miniDevice = new MiniDeviceProvider();
        private UPowerPro43DeviceProvider m_upowerPro43Device = new UPowerPro43DeviceProvider();
        private UPSKitDeviceProvider m_upskitDevice = new UPSKitDeviceProvider();
        private DataSimulator m_powerSimulator = new DataSimulator(0, 100);
        /// <summary>
        /// Set when the Venus collector fails to sync; it decides whether a detected charger
        /// becomes the computer's own data source or only m_plugDeviceData.
        /// </summary>
        private bool m_bPlugNormalPC = false;
        /// <summary>
        /// Default means no charger is attached; HidConnect probes only in that state and HidRemove
        /// acts only outside it.
        /// </summary>
        private DetectChargerDevice m_chargeType = DetectChargerDevice.Default;

        public override DetectChargerDevice ChargerType
        {
            get
            {
                // Read under _operateKey, so it waits for a running probe or removal to finish.
                lock (_operateKey)
                {
                    return this.m_chargeType;
                }
            }
        }

        public override void Initial()
        {
            lock (_operateKey)
            {
                DriverOpenResult retOpen = DriverOpenResult.Success;
                m_deviceWarp = new VenusClientCollector();
                if (m_deviceWarp.Sync() == false)
                {
                    retOpen = DriverOpenResult.Fail;
                }
                RuntimeLog.Instance.Log(LogStatus.Default, "USDK open result: " + retOpen.ToString());
                if (retOpen == DriverOpenResult.Success)
                {
                    // On success two Venus batteries are registered with indexes 0 and 1, ahead of
                    // any charger batteries the probes add later.
                    VenusBatteryProvider battery = new VenusBatteryProvider();
                    battery.Index = 0;
                    m_vAllBatteryData.Add(battery);
                    VenusBatteryProvider batteryRight = new VenusBatteryProvider();
                    batteryRight.Index = 1;
                    m_vAllBatteryData.Add(batteryRight);
                    m_computerData = new VenusComputerProvider();
                    m_control = new VenusControlProvider();
                    this.m_bPlugNormalPC = false;
                    m_bInitialOK = true;
                }
                else if (retOpen == DriverOpenResult.Fail)
                {
                    m_bPlugNormalPC = true;
                }

                // Prepare charger interface
                PrepareChargerInterface();
            }
            // Runs after the lock is released, once the provider fields have been set.
            base.Initial();
        }

        public override void Close()
        {
            base.Close();
        }

        public override bool ECSDKConnected()
        {
            bool ret = false;
            // True only after a successful sync in Initial.
            if ((this.m_bPlugNormalPC == false) && (m_bInitialOK == true))
            {
                ret = true;
            }
            return ret;
        }

        public override bool IsonyxProduct()
        {
            // Also true on a normal PC whenever a charger is currently recorded.
            if (ECSDKConnected() == true ||
                m_chargeType != DetectChargerDevice.Default)
            {
                return true;
            }
            return false;
        }

        private enum DriverOpenResult
        {
            Success = 0,
            Fail = 1,
            ManufacturerFail = 2
        }

        private void PrepareChargerInterface()
        {
            if (this.m_bPlugNormalPC == true)
            {
                // On a normal PC the collector built in Initial is replaced, every charger
                // provider is switched to plain-PC mode, and the UPower provider stands in as
                // computer and charger data until HidConnect finds another device.
                m_deviceWarp = new UPowerCollector();
                m_upowerDevice.PlugNormalPC = true;
                m_usbCharger.PlugNormalPC = true;
                m_miniDevice.PlugNormalPC = true;
                m_upowerPro43Device.PlugNormalPC = true;
                m_upskitDevice.PlugNormalPC = true;

                m_computerData = m_upowerDevice;
                m_chargerDevice = m_upowerDevice;
                m_control = new ChargerControlProvider();
            }
            else
            {
                // On the dedicated device the UPower provider only serves as plug-device data.
                m_plugDeviceData = m_upowerDevice;
            }
        }

        public override DetectChargerStatus HidRemove()
        {
            lock (_operateKey)
            {
                DetectChargerStatus ret = DetectChargerStatus.Default;
                // With no charger recorded the call does nothing and returns Default.
                if (m_chargeType != DetectChargerDevice.Default)
                {
                    // Waits 250 ms before checking whether the device is really gone.
                    System.Threading.Thread.Sleep(250);
                    switch (m_chargeType)
                    {
                        case DetectChargerDevice.VC22_62:
                            ChargerSdk.valderenHidClose();
                            break;
                        case DetectChargerDevice.UPower:
                            m_upowerDevice.DetectUPower();
                            // A charger that still reports plugged is not removed; the call
                            // returns Default and m_chargeType is kept.
                            if (m_upowerDevice.Plugged == true) return ret;
                            break;
                        case DetectChargerDevice.Mini:
                            m_miniDevice.DetectMiniCharger();
                            if (m_miniDevice.Plugged == true) return ret;
                            break;
                        case DetectChargerDevice.UPowerPro43:
                            // RetryToRemove(3) returning false likewise keeps the UPowerPro43
                            // state.
                            if (m_upowerPro43Device.RetryToRemove(3) == false) return ret;
                            break;
                        case DetectChargerDevice.UPSKit:
                            m_upskitDevice.DetectUPower();
                            if (m_upskitDevice.Plugged == true) return ret;
                            break;
                    }

                    // Charger and UPower battery entries are reset and dropped; every other entry,
                    // such as the built-in Venus batteries, is kept in its original order.
                    List<BatteryProvider> updatedBatteries = new List<BatteryProvider>();
                    foreach (BatteryProvider bt in m_vAllBatteryData)
                    {
                        if (bt is ChargerBatteryProvider || bt is UPowerBatteryProvider)
                        {
                            bt.ResetInfo();
                        }
                        else
                        {
                            updatedBatteries.Add(bt);
                        }
                    }
                    m_vAllBatteryData.Clear();
                    if (updatedBatteries.Count > 0)
                    {
                        foreach (BatteryProvider bt in updatedBatteries)
                        {
                            m_vAllBatteryData.Add(bt);
                        }
                    }

                    // Only m_chargeType and the battery list are reset here; the data-source
                    // fields keep the provider they were last given.
                    m_chargeType = DetectChargerDevice.Default;
                    ret = DetectChargerStatus.Remove;
                    RuntimeLog.Instance.Log(LogStatus.Default, "Finish remove battery charger");
                }
                return ret;
            }
        }

        public override DetectChargerStatus HidConnect()
        {
            lock (_operateKey)
            {
                DetectChargerStatus ret = DetectChargerStatus.Default;
                // Probing happens only when no charger is recorded, after a one-second wait.
                if (m_chargeType != DetectChargerDevice.Default) return ret;
                System.Threading.Thread.Sleep(1000);

                // Probes run in the order UPower, UPSKit, Mini, UPowerPro43, then the USB HID
                // charger; the first that returns a status other than Default wins. A probe that
                // finds its device with too many batteries still adds them and sets m_chargeType
                // but returns Default, so probing goes on.
                ret = CheckUPowerDevice();
                if (ret != DetectChargerStatus.Default)
                {
                    // On a normal PC the found provider becomes computer and charger data; on the
                    // dedicated device it only becomes plug-device data. The same pattern repeats
                    // for each type below.
                    if (this.m_bPlugNormalPC == true)
                    {
                        m_computerData = m_upowerDevice;
                        m_chargerDevice = m_upowerDevice;
                    }
                    else
                    {
                        m_plugDeviceData = m_upowerDevice;
                    }
                    return ret;
                }

                ret = CheckUPSKitDevice();
                if (ret != DetectChargerStatus.Default)
                {
                    if (this.m_bPlugNormalPC == true)
                    {
                        m_computerData = m_upskitDevice;
                        m_chargerDevice = m_upskitDevice;
                    }
                    else
                    {
                        m_plugDeviceData = m_upskitDevice;
                    }
                    return ret;
                }

                ret = CheckMiniDevice();
                if (ret != DetectChargerStatus.Default)
                {
                    if (this.m_bPlugNormalPC == true)
                    {
                        m_computerData = m_miniDevice;
                        m_chargerDevice = m_miniDevice;
                    }
                    else
                    {
                        m_plugDeviceData = m_miniDevice;
                    }
                    return ret;
                }

                ret = CheckUPowerPro43Device();
                if (ret != DetectChargerStatus.Default)
                {
                    if (this.m_bPlugNormalPC == true)
                    {
                        m_computerData = m_upowerPro43Device;
                        m_chargerDevice = m_upowerPro43Device;
                    }
                    else
                    {
                        m_plugDeviceData = m_upowerPro43Device;
                    }
                    return ret;
                }

                ret = DetectUSBCharger();
                if (ret != DetectChargerStatus.Default)
                {
                    if (this.m_bPlugNormalPC == true)
                    {
                        // The USB charger provider gets a PowerDeviceWarp collector and is
                        // initialised only once, the first time it becomes the computer's data
                        // source.
                        if (m_usbCharger.DetectInitial == false)
                        {
                            m_usbCharger.Collector = new valderen.Dravonix.Model.PowerDeviceWarp();
                            m_usbCharger.Initial();
                        }
                        m_computerData = m_usbCharger;
                        m_chargerDevice = m_usbCharger;
                    }
                    else
                    {
                        m_plugDeviceData = m_usbCharger;
                    }
                }
                // If nothing is found, Default comes back from DetectUSBCharger and m_chargeType
                // stays Default.
                return ret;
            }
        }

        private DetectChargerStatus CheckUPowerPro43Device()
        {
            DetectChargerStatus ret = DetectChargerStatus.Default;

            m_upowerPro43Device.DetectUPowerPro43Charger();
            if (m_upowerPro43Device.Plugged == true)
            {
                m_upowerPro43Device.Initial();
                RuntimeLog.Instance.Log(LogStatus.Default, "Detect UPower-Pro-43 device plug in.");

                foreach (UPowerBatteryProvider bt in m_upowerPro43Device.GetAllBattery())
                {
                    m_vAllBatteryData.Add(bt);
                }

                // Finish4Slot only when the device reports at most 4 batteries; a count of 5
                // leaves Default while m_chargeType is still set and the batteries stay in the
                // list.
                if (m_upowerPro43Device.Count <= 4)
                {
                    ret = DetectChargerStatus.Finish4Slot;
                    RuntimeLog.Instance.Log(LogStatus.Default,
                        string.Format("Finish detect Upower-Pro-43, Result: {0}, Count: {1}.",
                           ret.ToString(),
                           m_upowerPro43Device.Count.ToString()));
                }
                m_chargeType = DetectChargerDevice.UPowerPro43;
            }
            else
            {
                RuntimeLog.Instance.Log(LogStatus.Default, "Upower-Pro-43 device not found.");
            }
            return ret;
        }

        private DetectChargerStatus CheckUPowerDevice()
        {
            DetectChargerStatus ret = DetectChargerStatus.Default;

            m_upowerDevice.DetectUPower();
            if (m_upowerDevice.Plugged == true)
            {
                m_upowerDevice.Initial();
                RuntimeLog.Instance.Log(LogStatus.Default, "Detect UPower device Plug in");

                foreach (UPowerBatteryProvider bt in m_upowerDevice.GetAllBattery())
                {
                    m_vAllBatteryData.Add(bt);
                }

                // All batteries are already added before the count check; up to 2 yields
                // Finish2Slot.
                if (m_upowerDevice.Count <= 2)
                {
                    ret = DetectChargerStatus.Finish2Slot;
                    RuntimeLog.Instance.Log(LogStatus.Default,
                        string.Format("Finish detect Upower, result: {0}, count: {1}.",
                            ret.ToString(),
                            m_upowerDevice.Count.ToString()));
                }
                m_chargeType = DetectChargerDevice.UPower;
            }
            else
            {
                RuntimeLog.Instance.Log(LogStatus.Default, "UPower device not found");
            }
            return ret;
        }

        private DetectChargerStatus CheckUPSKitDevice()
        {
            DetectChargerStatus ret = DetectChargerStatus.Default;

            m_upskitDevice.DetectUPower();
            if (m_upskitDevice.Plugged == true)
            {
                m_upskitDevice.Initial();
                RuntimeLog.Instance.Log(LogStatus.Default, "Detect UPSKit device Plug in");

                foreach (UPowerBatteryProvider bt in m_upskitDevice.GetAllBattery())
                {
                    m_vAllBatteryData.Add(bt);
                }

                // Same limit of 2 as the UPower probe.
                if (m_upskitDevice.Count <= 2)
                {
                    ret = DetectChargerStatus.Finish2Slot;
                    RuntimeLog.Instance.Log(LogStatus.Default,
                        string.Format("Finish detect UPSKit, result: {0}, count: {1}.",
                            ret.ToString(),
                            m_upskitDevice.Count.ToString()));
                }
                m_chargeType = DetectChargerDevice.UPSKit;
            }
            else
            {
                RuntimeLog.Instance.Log(LogStatus.Default, "UPSKit device not found");
            }
            return ret;
        }

        private DetectChargerStatus CheckMiniDevice()
        {
            DetectChargerStatus ret = DetectChargerStatus.Default;

            m_miniDevice.DetectMiniCharger();
            if (m_miniDevice.Plugged == true)
            {
                m_miniDevice.Initial();
                RuntimeLog.Instance.Log(LogStatus.Default, "Detect UPower-Mini device Plug in");

                foreach (UPowerBatteryProvider bt in m_miniDevice.GetAllBattery())
                {
                    m_vAllBatteryData.Add(bt);
                }

                // The Mini charger allows up to 6 batteries for Mini6Slot.
                if (m_miniDevice.Count <= 6)
                {
                    ret = DetectChargerStatus.Mini6Slot;
                    RuntimeLog.Instance.Log(LogStatus.Default,
                        string.Format("Finish detect Upower, result: {0}, count: {1}.",
                            ret.ToString(),
                            m_miniDevice.Count.ToString()));
                }
                m_chargeType = DetectChargerDevice.Mini;
            }
            else
            {
                RuntimeLog.Instance.Log(LogStatus.Default, "UPower-Mini device not found");
            }
            return ret;
        }

        private DetectChargerStatus DetectUSBCharger()
        {
            DetectChargerStatus ret = DetectChargerStatus.Default;

            // The open result is only logged; whether a charger exists is decided by the detect
            // call alone.
            bool bOpenChk = ChargerSdk.valderenHidOpen();
            RuntimeLog.Instance.Log(LogStatus.Default, "Finish open hid, result: " + bOpenChk.ToString());

            bool bExist = false;
            ChargerSdk.valderenHidDetect(ref bExist);
            RuntimeLog.Instance.Log(LogStatus.Default, "Finish connect hid sdk, exist: " + bExist.ToString());

            if (true == bExist)
            {
                IntPtr handle = CollectUtil.GetSDKHandle();
                bool bLock = false;
                // Retries the charger connection every 500 ms until it succeeds, with no retry
                // limit, while HidConnect holds _operateKey; then waits another 1.5 s before
                // reading the serial number.
                while (false == bLock)
                {
                    bLock = ChargerSdk.valderenChargerConnection();
                    System.Threading.Thread.Sleep(500);
                }

                System.Threading.Thread.Sleep(1500);

                System.Text.StringBuilder strSerNum = new System.Text.StringBuilder(255);
                ChargerSdk.valderenGetChargerSerialNumber(strSerNum);
                string sChargerSN = strSerNum.ToString();
                RuntimeLog.Instance.Log(LogStatus.Default, "Detect ChargerSerNum: " + sChargerSN);

                List<ChargerBatteryProvider> vBattery = new List<ChargerBatteryProvider>();

                // Three charger IDs with a right and a left slot each give battery indexes 2 to 7,
                // after the Venus batteries' 0 and 1.
                vBattery.Add(CheckChargerBattery(handle, 0, false, 2));
                vBattery.Add(CheckChargerBattery(handle, 0, true, 3));
                vBattery.Add(CheckChargerBattery(handle, 1, false, 4));
                vBattery.Add(CheckChargerBattery(handle, 1, true, 5));
                vBattery.Add(CheckChargerBattery(handle, 2, false, 6));
                vBattery.Add(CheckChargerBattery(handle, 2, true, 7));

                // Starts at Finish2Slot and becomes Finish6Slot when a battery with index above 3
                // is present or more than two are present; batteries only at indexes 2 and 3 give
                // Finish2Slot, one at index 4 gives Finish6Slot.
                ret = DetectChargerStatus.Finish2Slot;
                int nCount = 0;
                foreach (ChargerBatteryProvider pvBT in vBattery)
                {
                    if (pvBT != null)
                    {
                        nCount++;
                        if (pvBT.Index > 3)
                        {
                            ret = DetectChargerStatus.Finish6Slot;
                            break;
                        }
                    }
                }
                if (nCount > 2)
                {
                    ret = DetectChargerStatus.Finish6Slot;
                }

                RuntimeLog.Instance.Log(LogStatus.Default, "Finish detect charger, result: " + ret.ToString());
                // Clearing this local list leaves the providers in m_vAllBatteryData, where
                // CheckChargerBattery already added them.
                vBattery.Clear();

                m_chargeType = DetectChargerDevice.VC22_62;
            }
            return ret;
        }

        private ChargerBatteryProvider CheckChargerBattery(IntPtr handle, byte ID, bool left, int index)
        {
            ChargerBatteryProvider ret = null;
            bool pPlugin = false;
            // Device IDs are ID * 2 plus 1 for the left slot plus 1, so charger 1 maps to 4 for
            // its left slot and 3 for its right.
            ChargerSdk.valderenGetBatDetect((ChargerSdk.DEVICE_ID)((ID * 2) + Convert.ToByte(left) + 1), ref pPlugin);

            ChargerBatteryProvider bt = new ChargerBatteryProvider();
            bt.Index = index;
            bt.SetLeft(left);
            bt.SetChargerID(ID);
            bt.Initial();
            // The provider is registered even when no battery is present; only the return value,
            // null when absent, reflects the plug state.
            m_vAllBatteryData.Add(bt);

            if (true == pPlugin)
            {
                ret = bt;
            }
            return ret;
        }

        protected override void CheckPowerChange()
        {
            // Runs without _operateKey; any exception is logged and swallowed, so a failure ends
            // that poll early without notifying the window.
            List<BatteryInfo> vPlugIn = new List<BatteryInfo>();
            List<BatteryInfo> vPlugOut = new List<BatteryInfo>();
            bool isEcChange = false;

            try
            {
                // Check EC change: AC, brightness...
                isEcChange = m_computerData.DetectChange();

                // Check charge change: brightness, power...
                if (ECSDKConnected() == true)
                {
                    // Charger polling here happens only on the dedicated device; on a normal PC
                    // the charger provider is m_computerData itself and was polled just above.
                    if (m_chargeType == DetectChargerDevice.UPower)
                    {
                        m_upowerDevice.DetectChange();
                    }
                    else if (m_chargeType == DetectChargerDevice.Mini)
                    {
                        m_miniDevice.DetectChange();
                    }
                    else if (m_chargeType == DetectChargerDevice.UPowerPro43)
                    {
                        m_upowerPro43Device.DetectChange();
                    }
                    else if (m_chargeType == DetectChargerDevice.UPSKit)
                    {
                        m_upskitDevice.DetectChange();
                    }
                }

                // Detect battery change
                foreach (BatteryProvider bt in m_vAllBatteryData)
                {
                    // Check battery change: virtual-path...
                    bt.DetectChange();
                    // A new battery is reported with ChangedInfo and set Present; a removal is
                    // reported with Info and set Absent only when the battery had a serial number.
                    if (bt.PlugStatus == BatteryStatus.MODIFY_INSERTED)
                    {
                        vPlugIn.Add(bt.ChangedInfo);
                        bt.PlugStatus = BatteryStatus.Present;
                    }
                    else if (bt.PlugStatus == BatteryStatus.MODIFY_REMOVED &&
                            string.IsNullOrEmpty(bt.Info.BatterySN) == false)
                    {
                        vPlugOut.Add(bt.Info);
                        bt.PlugStatus = BatteryStatus.Absent;
                    }
                }

                // Sample current
                bool isAnyChange = false;
                // Any EC change or plug change starts a current sample and a remaining-time
                // refresh; the plug lists go to the window only when it exists.
                if (isEcChange == true ||
                    vPlugIn.Count > 0 ||
                    vPlugOut.Count > 0)
                {
                    isAnyChange = true;
                }
                if (isAnyChange == true)
                {
                    m_computerData.StartSampleCurrent();
                }

                // Update battery in monitor
                if (vPlugIn.Count > 0 || vPlugOut.Count > 0)
                {
                    if (ClientWnd.Instance.Window != null)
                    {
                        ClientWnd.Instance.Window.DoBatteryChange(vPlugOut, vPlugIn);
                    }
                }

                // Update remain time info
                if (isAnyChange == true &&
                    ClientWnd.Instance.Window != null)
                {
                    ClientWnd.Instance.Window.RemainTimeChanged();
                }
            }
            catch (Exception exp)
            {
                RuntimeLog.Instance.Exception("Check power changed error,", exp);
            }
        }

        public override void ControlUPS(bool bEnable)
        {
            lock (_operateKey)
            {
                // Only the UPower charger accepts UPS control; any other type, including none,
                // logs a warning.
                if (m_chargeType == DetectChargerDevice.UPower)
                {
                    m_upowerDevice.ControlUPS(bEnable);
                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Warning, "Control UPS error, charger type: " + m_chargeType.ToString());
                }
            }
        }
    }
}
