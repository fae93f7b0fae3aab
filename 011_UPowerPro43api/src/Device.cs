/*
     UPP Device.cs
 */
using System;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Linq;
using System.Management;
using System.Threading;
using Microsoft.Win32;
namespace UPowerPro43_api
{
    /// <summary>
    /// Talks to one USB HID device, found by a fixed vendor and product ID, and keeps the public
    /// charger and battery fields updated from its replies. The constructor opens the device and
    /// starts a background thread that calls GetBoardStatus in a loop. Each pass sends every HidGet
    /// query through GetData and DataTransfer and routes each reply by its byte 1 to a parser.
    /// SetData and the firmware upgrade use the same DataTransfer path, which locks _operateKey.
    /// WMI watchers and power-resume handling reopen the device when USB devices come and go.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Holds the attributes and capabilities that FindTheHid reads; SetData, GetData and
        /// SendUpgradeCommand size their report buffers from _myHid.Capabilities and refuse to run
        /// while the needed report lengths are zero.
        /// </summary>
        private Hid _myHid = new Hid();
        /// <summary>
        /// Stream over the read/write handle that the interrupt transfers read and write through;
        /// FindTheHid creates it only when the device reports a positive input report length.
        /// </summary>
        private FileStream _deviceData;
        /// <summary>
        /// Replaced on every FindTheHid scan: each candidate path is opened with false to read its
        /// attributes, and the matching one is reopened with true.
        /// </summary>
        private SafeFileHandle _hidHandle;
        /// <summary>
        /// Only controls whether the arrival watcher is registered; the removal watcher is
        /// registered either way.
        /// </summary>
        private bool m_HotPlugDetection;
        /// <summary>
        /// Lock object for DataTransfer and for the rescans done from the WMI handlers; it is
        /// static, so every Device instance shares it, and SystemEvents_PowerModeChanged replaces
        /// it with a new object on resume.
        /// </summary>
        private static Object _operateKey = new Object();

        /// <summary>
        /// Latest decoded board state. The three DCOutError entries are created up front because
        /// ErrorStatusParser writes into indexes 0 to 2 without allocating them; the destructor and
        /// DeviceRemoved restore this same default shape.
        /// </summary>
        public ChargerInfo charger = new ChargerInfo() 
        { ErrorStatus = new BoardErrorStatus() { DCOutError = new DCOutErrorStatus[3] { new DCOutErrorStatus(), new DCOutErrorStatus(), new DCOutErrorStatus() } },
            UpgradeFirmware = new UpgradeFirmwareStatus() { Status = UpgradeCommand.UPGRADE_UNKNOWN, InProgress = false }
        };

        /// <summary>
        /// Four battery slots indexed 0 to 3, the range the parsers accept; each starts with
        /// Present 0 and an empty serial so callers see no battery until a valid report arrives.
        /// </summary>
        public BatteryInfo[] battery = new BatteryInfo[4] { new BatteryInfo() { Present = 0, ErrorStatus = new BatteryErrorStatus(), Serialnumber = string.Empty }, 
            new BatteryInfo() { Present = 0, ErrorStatus = new BatteryErrorStatus(), Serialnumber = string.Empty }, 
            new BatteryInfo() { Present = 0, ErrorStatus = new BatteryErrorStatus(), Serialnumber = string.Empty }, 
            new BatteryInfo() { Present = 0, ErrorStatus = new BatteryErrorStatus(), Serialnumber = string.Empty }
        };

        private ManagementEventWatcher _deviceArrivedWatcher;
        private ManagementEventWatcher _deviceRemovedWatcher;
        /// <summary>
        /// A Thread despite its name; it loops over GetBoardStatus for as long as
        /// getStatusTimerEnable stays true.
        /// </summary>
        private Thread getStatusTimer;
        /// <summary>
        /// Checked at the top of each polling iteration, so clearing it stops the loop only after
        /// the current pass finishes.
        /// </summary>
        private bool getStatusTimerEnable;
        /// <summary>
        /// Starts signaled so polling runs at once; UpgradeFirmware resets it to park the polling
        /// thread at WaitOne and sets it again when the upgrade ends.
        /// </summary>
        private ManualResetEvent getStatusTimerWait = new ManualResetEvent(true);

        /// <summary>
        /// Per-slot count of consecutive reports whose status byte is zero while the slot is still
        /// marked present; BatteryInfoParser uses it to ride out a few such reports before marking
        /// the slot empty.
        /// </summary>
        int[] nFakeBatteryDataCount = new int[4] { 0, 0, 0, 0 };

        /// <summary>
        /// True after a polling pass completes with the device open; false when no device is found
        /// or after DeviceRemoved clears it.
        /// </summary>
        public bool _deviceDetected;
        /// <summary>
        /// Set by FindTheHid when a handle with the expected vendor and product ID opens;
        /// DataTransfer and GetBoardStatus do nothing while it is false.
        /// </summary>
        private bool deviceFound;
        /// <summary>
        /// statAck, recover_return_length, recover_written and boardCheckSum are filled by
        /// UpgradeInfoParser from upgrade replies; UpgradeFirmware compares boardCheckSum with its
        /// own checksum.
        /// </summary>
        private byte statAck;
        private byte recover_return_length;
        private UInt16 recover_written;
        private byte boardCheckSum;

        /// <summary>
        /// Opens the device, starts the polling thread, hooks power-mode changes and registers the
        /// WMI watchers, in that order.
        /// </summary>
        public Device(bool HotPlugDetection)
        {
            // The search runs before the polling thread starts, so the first GetBoardStatus pass
            // already sees the result of deviceFound.
            FindtheDevice();
            getStatusTimerEnable = true;
            // Each iteration blocks at WaitOne only while the event is reset, runs one full pass,
            // then sleeps 1 ms before the next pass.
            getStatusTimer = new Thread(() =>
            {
                while (getStatusTimerEnable)
                {
                    getStatusTimerWait.WaitOne();
                    GetBoardStatus();
                    Thread.Sleep(1);
                }
            });
            // A background thread does not keep the process alive after the foreground threads
            // end.
            getStatusTimer.IsBackground = true;
            getStatusTimer.Start();
            // Lets the device be reopened and polling restarted after the system resumes from
            // sleep.
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

            m_HotPlugDetection = HotPlugDetection;
            if (m_HotPlugDetection)
            {
                AddDeviceArrivedHandler();
            }
            // Removal events are always watched so the charger state can be cleared when the
            // device disappears.
            AddDeviceRemovedHandler();
        }

        /// <summary>
        /// Finalizer: stops polling, closes the stream and handle, resets charger to the default
        /// shape, clears both flags and unhooks the power event.
        /// </summary>
        ~Device()
        {
            getStatusTimerEnable = false;
            getStatusTimer.Abort();
            CloseCommunications();
            // A fresh default object, so anyone holding the field no longer sees values from the
            // last poll.
            charger = new ChargerInfo()
                {
                    ErrorStatus = new BoardErrorStatus() { DCOutError = new DCOutErrorStatus[3]{ new DCOutErrorStatus(), new DCOutErrorStatus(), new DCOutErrorStatus() } },
                    UpgradeFirmware = new UpgradeFirmwareStatus() 
                    {
                        Status = UpgradeCommand.UPGRADE_UNKNOWN,
                        InProgress = false
                    }
                };
            deviceFound = false;
            _deviceDetected = false;
            // Removing a newly built delegate works because delegate equality compares target and
            // method, so this matches the one added in the constructor.
            SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
        }

        /// <summary>
        /// Only a resume is handled: the lock object is replaced, the old polling thread is
        /// stopped, the device is closed and searched again, and a new polling thread is started.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Resume)
            {
                // Replaced before anything else so the rescan and the new thread use a lock object
                // that no earlier transfer is holding.
                _operateKey = new Object();
                getStatusTimerEnable = false;
                getStatusTimer.Abort();
                CloseCommunications();

                FindtheDevice();

                getStatusTimerEnable = true;
                getStatusTimer = new Thread(() =>
                {
                    while (getStatusTimerEnable)
                    {
                        getStatusTimerWait.WaitOne();
                        GetBoardStatus();
                        Thread.Sleep(1);
                    }
                });
                getStatusTimer.IsBackground = true;
                getStatusTimer.Start();
                // Signals the event in case it was left reset, for example when sleep came during
                // an upgrade, so the new thread does not block at WaitOne.
                getStatusTimerWait.Set();
            }
        }

        /// <summary>
        /// Timer-style handler that only runs a fresh device search.
        /// </summary>
        private void findDeviceTimer_Tick(object source, System.EventArgs e)
        {
            FindtheDevice();
        }

        /// <summary>
        /// Runs the HID search and discards its result; callers read deviceFound instead.
        /// </summary>
        private void FindtheDevice()
        {
            FindTheHid();
        }

        /// <summary>
        /// Closes any open device, asks DeviceManagement for the paths of all HID interfaces,
        /// probes them in order until one has the expected vendor and product ID, then reads its
        /// capabilities, reopens it read/write, wraps it in a stream and flushes its queue. Returns
        /// deviceFound; any exception is swallowed and reported as false.
        /// </summary>
        private bool FindTheHid()
        {
            // FindDeviceFromGuid fills this array by reference; the probe loop stops at its 128th
            // entry at most.
            string[] DevicePath = new string[128];
            string path = string.Empty;

            try
            {
                // Closing first means the stream and handle from an earlier scan are released
                // before the fields are overwritten.
                CloseCommunications();
                deviceFound = false;
                Guid HidGuid = _myHid.GetHidGuid();
                DeviceManagement HidDeviceManagement = new DeviceManagement();
                if (HidDeviceManagement.FindDeviceFromGuid(HidGuid, ref DevicePath))
                {
                    int listIdx = 0;
                    // deviceFound is cleared before the scan and set once a matching handle opens.
                    // The scan never goes past the 128 path slots.
                    do
                    {
                        // Probing handle; the second argument is false here and true when the
                        // matched path is reopened below.
                        _hidHandle = _myHid.OpenHandle(DevicePath[listIdx], false);
                        if (!_hidHandle.IsInvalid)
                        {
                            // The attributes structure's Size field is set to its marshaled size
                            // before the query, as the HID attributes call requires.
                            _myHid.DeviceAttributes.Size = Marshal.SizeOf(_myHid.DeviceAttributes);
                            if (_myHid.GetAttributes(_hidHandle, ref _myHid.DeviceAttributes)) // And it's got the VID and PID we expect..
                            {
                                if (_myHid.DeviceAttributes.VendorID == Constant.myVendorId && _myHid.DeviceAttributes.ProductID == Constant.myProductId)
                                {
                                    // Keeping the path allows the device to be reopened after the
                                    // probe handle is closed; setting the flag ends the loop.
                                    deviceFound = true;
                                    path = DevicePath[listIdx];
                                }
                                else
                                {
                                    deviceFound = false;
                                    // Handles for non-matching devices are closed at once, so at
                                    // most the matched handle stays open after the loop.
                                    _hidHandle.Close();
                                }
                            }
                            else
                            {
                                deviceFound = false;
                                _hidHandle.Close();
                            }
                        }
                        // Advances to the next path; the loop ends on the first match or after the
                        // last array slot.
                        listIdx++;
                    } while (!deviceFound && listIdx != DevicePath.Length);
                }

                if (deviceFound)
                {
                    // Capabilities are read from the probing handle before it is closed; their
                    // report lengths size every buffer used later.
                    _myHid.Capabilities = _myHid.GetDeviceCapabilities(_hidHandle);

                    _myHid.GetHidUsage(_myHid.Capabilities);

                    // The probe handle is replaced by one opened with true, which the stream and
                    // all later transfers use.
                    _hidHandle.Close();
                    _hidHandle = _myHid.OpenHandle(path, true);
                        
                    if (!_hidHandle.IsInvalid)
                    {
                        // The stream is created only if the device has input reports; the buffer
                        // here only supplies that length as the stream buffer size.
                        if (_myHid.Capabilities.InputReportByteLength > 0)
                        {
                            byte[] InputReportBuffer = new byte[_myHid.Capabilities.InputReportByteLength];

                            _deviceData = new FileStream(_hidHandle, FileAccess.ReadWrite, InputReportBuffer.Length, false);
                        }
                        // The new handle's queue is flushed before any command goes out.
                        _myHid.FlushQueue(_hidHandle);
                    }
                }
                return deviceFound;
            }
            catch (Exception)
            {
                return false;
            }     
        }

        /// <summary>
        /// Disposes the stream and then the handle; the null and IsInvalid checks let it run when
        /// nothing was opened or it was already closed. The fields keep pointing at the closed
        /// objects.
        /// </summary>
        private void CloseCommunications()
        {
            if (_deviceData != null)
            {
                _deviceData.Dispose();
                _deviceData.Close();
            }

            if ((_hidHandle != null) && (!_hidHandle.IsInvalid))
            {
                _hidHandle.Dispose();
                _hidHandle.Close();
            }
        }

        /// <summary>
        /// Timer-style handler that runs one polling pass.
        /// </summary>
        private void getStatusTimer_Tick(object source, System.EventArgs e)
        {
            GetBoardStatus();
        }

        /// <summary>
        /// One polling pass: every HidGet value is queried in ascending order of value, and each
        /// reply is routed by its byte 1 rather than by the command sent. A reply with 0xC0 to 0xC3
        /// or 0xC8 to 0xCB goes to BatteryInfoParser, 0xC4 to 0xC7 to BatteryExtendInfoParser, and
        /// any other defined code, for example the fan-speed command, to BoardInfoParser.
        /// </summary>
        private void GetBoardStatus()
        {
            try
            {
                // With no device open the pass reports not detected and sends nothing.
                if (!deviceFound)
                {
                    _deviceDetected = false;
                    return;
                }
                foreach (HidGet hidGet in Enum.GetValues(typeof(HidGet)))
                {
                    // This allocation is replaced by GetData's out argument, which is null when
                    // the query fails or is refused.
                    byte[] buffer = new byte[64];
                    GetData(hidGet, out buffer);
                    // A null buffer (failed or refused query) and a byte 1 that is not a HidGet
                    // value are both skipped without error.
                    if (buffer != null && Enum.IsDefined(typeof(HidGet), (HidGet)buffer[1]))
                    {
                        // 0x00 and 0xFF are rejected even if the enum defines them.
                        if (buffer[1] != 0x00 && buffer[1] != 0xFF)
                        {
                            if ((buffer[1] >= 0xC0 && buffer[1] <= 0xC3) ||
                            (buffer[1] >= 0xC8 && buffer[1] <= 0xCB))
                            {
                                BatteryInfoParser(buffer);
                            }
                            else if (buffer[1] >= 0xC4 && buffer[1] <= 0xC7)
                            {
                                BatteryExtendInfoParser(buffer);
                            }
                            else
                            {
                                BoardInfoParser(buffer);
                            }
                        }
                    }
                }
                // Set once the whole pass finishes, even if some queries returned nothing; an
                // exception skips it and leaves the previous value.
                _deviceDetected = true;

            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Registered as the cancellation callback for writes in DataTransfer.
        /// </summary>
        private void OnWriteTimeout()
        {
            
        }

        /// <summary>
        /// Registered as the cancellation callback for reads in DataTransfer.
        /// </summary>
        private void OnReadTimeout()
        {
            
        }

        /// <summary>
        /// Starts a WMI watcher for creation events on the USB controller-to-device association
        /// class, which calls DeviceAdded on a WMI thread for any USB device that appears. If setup
        /// throws, a watcher that was already built is stopped.
        /// </summary>
        private void AddDeviceArrivedHandler()
        {
            try
            {
                ManagementScope scope = new ManagementScope(@"root\CIMV2");
                scope.Options.EnablePrivileges = true;

                WqlEventQuery weq = new WqlEventQuery();
                weq.EventClassName = "__InstanceCreationEvent";
                // The WITHIN interval: WMI polls for new instances every 1.5 seconds, so arrivals
                // are reported up to that late.
                weq.WithinInterval = new TimeSpan(0, 0, 0, 1, 500);
                weq.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";
                _deviceArrivedWatcher = new ManagementEventWatcher(scope, weq);
                _deviceArrivedWatcher.EventArrived += new EventArrivedEventHandler(DeviceAdded);
                _deviceArrivedWatcher.Start();
            }
            catch
            {
                if (_deviceArrivedWatcher != null)
                {
                    _deviceArrivedWatcher.Stop();
                }
            }
        }

        /// <summary>
        /// Same watcher as AddDeviceArrivedHandler but for deletion events, wired to DeviceRemoved.
        /// </summary>
        private void AddDeviceRemovedHandler()
        {
            try
            {
                ManagementScope scope = new ManagementScope(@"root\CIMV2");
                scope.Options.EnablePrivileges = true;

                WqlEventQuery weq = new WqlEventQuery();
                weq.EventClassName = "__InstanceDeletionEvent";
                weq.WithinInterval = new TimeSpan(0, 0, 0, 1, 500);
                weq.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";
                _deviceRemovedWatcher = new ManagementEventWatcher(scope, weq);
                _deviceRemovedWatcher.EventArrived += new EventArrivedEventHandler(DeviceRemoved);
                _deviceRemovedWatcher.Start();
            }
            catch
            {
                if (_deviceRemovedWatcher != null)
                {
                    _deviceRemovedWatcher.Stop();
                }
            }
        }

        /// <summary>
        /// Runs for every USB arrival, not only this device. The WMI search result is not used; the
        /// HID rescan runs under _operateKey so it does not close the handle in the middle of a
        /// DataTransfer.
        /// </summary>
        private void DeviceAdded(object sender, EventArrivedEventArgs e)
        {
            try
            {
                FindDeviceUsingWmi();

                lock (_operateKey)
                {
                    if (FindTheHid())
                    {
                        deviceFound = true;
                    }
                }
            }
            catch
            {
                
            }
        }
        /// <summary>
        /// Runs for every USB removal. It rescans under the lock, and only when the device is no
        /// longer found does it reset charger and clear both flags; the battery array keeps its
        /// last values.
        /// </summary>
        private void DeviceRemoved(object sender, EventArgs e)
        {
            try
            {
                FindDeviceUsingWmi();

                // The result is captured inside the lock, and the state reset runs after the lock
                // is released.
                bool found;
                lock (_operateKey)
                {
                    found = FindTheHid();
                }
                if (!found)
                {
                    charger = new ChargerInfo()
                    {
                        ErrorStatus = new BoardErrorStatus() { DCOutError = new DCOutErrorStatus[3] { new DCOutErrorStatus(), new DCOutErrorStatus(), new DCOutErrorStatus() } },
                        UpgradeFirmware = new UpgradeFirmwareStatus()
                        {
                            Status = UpgradeCommand.UPGRADE_UNKNOWN,
                            InProgress = false
                        }
                    };
                    deviceFound = false;
                    _deviceDetected = false;
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Looks for the device in the Plug and Play list by matching part of the device ID. The
        /// local deviceFound shadows the field, so the field is not changed here.
        /// </summary>
        private bool FindDeviceUsingWmi()
        {
            bool deviceFound = false;

            // Four-digit uppercase hex: a vendor ID of 0x1234 and a product ID of 0xAB give
            // "USB\VID_1234&PID_00AB", which is matched as a substring of each PNPDeviceID.
            string deviceIdToFind = "USB\\VID_" + Constant.myVendorId.ToString("X4") + "&PID_" + Constant.myProductId.ToString("X4");

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT PNPDeviceID FROM Win32_PnPEntity");

            foreach (ManagementObject currentObject in searcher.Get())
            {
                if (currentObject["PNPDeviceID"].ToString().Contains(deviceIdToFind))
                {
                    deviceFound = true;
                }
            }

            return deviceFound;
        }

        /// <summary>
        /// Battery Information Parser.
        /// </summary>
        /// <param name="batInfo">Battery Information data.</param>
        private void BatteryInfoParser(byte[] batInfo)
        {
            // Byte 2 selects the slot, and only 0 to 3 are accepted; any other value makes the
            // whole report be ignored.
            byte batIndex = batInfo[2];

            try
            {
                if (batIndex >= 0 && batIndex <= 3)
                {
                    // Main battery frame: 16-bit fields at every second offset from 3 to 35, read
                    // by BitConverter in the machine's byte order, which is little-endian on x86
                    // and x64.
                    if (batInfo[1] >= 0xC0 && batInfo[1] <= 0xC3)
                    {
                        battery[batIndex].BatteryIndex = batInfo[2];
                        battery[batIndex].BatteryMode = BitConverter.ToUInt16(batInfo, 3);
                        battery[batIndex].Temperature = BitConverter.ToUInt16(batInfo, 5);
                        battery[batIndex].Voltage = BitConverter.ToUInt16(batInfo, 7);
                        // Current and AverageCurrent are read as signed, so a raw 0xFFF6 becomes
                        // -10; the other fields are unsigned.
                        battery[batIndex].Current = BitConverter.ToInt16(batInfo, 9);
                        battery[batIndex].AverageCurrent = BitConverter.ToInt16(batInfo, 11);
                        battery[batIndex].RemainPercentage = BitConverter.ToUInt16(batInfo, 13);
                        battery[batIndex].RemainingCapacity = BitConverter.ToUInt16(batInfo, 15);
                        battery[batIndex].FullChargeCapacity = BitConverter.ToUInt16(batInfo, 17);
                        battery[batIndex].AverageTimeToEmpty = BitConverter.ToUInt16(batInfo, 19);
                        battery[batIndex].AverageTimeToFull = BitConverter.ToUInt16(batInfo, 21);
                        battery[batIndex].ChargingCurrent = BitConverter.ToUInt16(batInfo, 23);
                        battery[batIndex].ChargingVoltage = BitConverter.ToUInt16(batInfo, 25);
                        battery[batIndex].GaugeStatus = BitConverter.ToUInt16(batInfo, 27);
                        battery[batIndex].Cyclecount = BitConverter.ToUInt16(batInfo, 29);
                        battery[batIndex].DesignCapacity = BitConverter.ToUInt16(batInfo, 31);
                        battery[batIndex].DesignVoltage = BitConverter.ToUInt16(batInfo, 33);
                        battery[batIndex].ManufactureDate = BitConverter.ToUInt16(batInfo, 35);
                        // The serial is a fixed 19-byte slice from offset 38 to 56, decoded
                        // without trimming; it replaces the stored serial only if the whole string
                        // matches CheckSerialNumber, otherwise the previous value stays.
                        string rSerial = System.Text.Encoding.UTF8.GetString(batInfo, 38, 0x13);
                        if (CheckSerialNumber(rSerial))
                        {
                            battery[batIndex].Serialnumber = rSerial;
                        }
                        // Byte 60 is the status byte; it also drives the presence check below.
                        battery[batIndex].Status = batInfo[60];

                        byte batStatus = battery[batIndex].Status;

                        // Bits 0x20, 0x40 and 0x80 only ever set these flags to true; nothing in
                        // this method clears them.
                        if ((batStatus & 0x20) == 0x20)
                        {
                            battery[batIndex].Standard = true;
                        }
                        if ((batStatus & 0x40) == 0x40)
                        {
                            battery[batIndex].XL = true;
                        }
                        if ((batStatus & 0x80) == 0x80)
                        {
                            battery[batIndex].XXL = true;
                        }
                    }
                    else if (batInfo[1] >= 0xC8 && batInfo[1] <= 0xCB)
                    {
                        battery[batIndex].CellVoltage1 = BitConverter.ToUInt16(batInfo, 3);
                        battery[batIndex].CellVoltage2 = BitConverter.ToUInt16(batInfo, 5);
                        battery[batIndex].CellVoltage3 = BitConverter.ToUInt16(batInfo, 7);
                        battery[batIndex].CellVoltage4 = BitConverter.ToUInt16(batInfo, 9);
                    }
                    // Presence check runs for both frame kinds, after their fields are already
                    // stored. For a present slot, the first three zero-status reports only
                    // increase the counter and return; the fourth finds the count at 3, resets it,
                    // and marks the slot empty with no serial. Any nonzero status marks it present
                    // and resets the count.
                    if (batInfo[60] == 0)
                    {
                        if (battery[batIndex].Present == 1 &&
                            nFakeBatteryDataCount[batIndex] < 3)
                        {   // Ignore invalid data
                            nFakeBatteryDataCount[batIndex]++;
                            return;
                        }
                        else if (nFakeBatteryDataCount[batIndex] >= 3)
                        {
                            nFakeBatteryDataCount[batIndex] = 0;
                            battery[batIndex].Present = 0;
                            battery[batIndex].Serialnumber = string.Empty;
                        }
                    }
                    else
                    {
                        battery[batIndex].Present = 1;
                        nFakeBatteryDataCount[batIndex] = 0;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Extended battery frame: byte 2 carries the slot as 0xF0 to 0xF3 (243), shifted down to 0
        /// to 3, so 0xF2 fills battery[2]. Other values are ignored, and exceptions are swallowed.
        /// </summary>
        private void BatteryExtendInfoParser(byte[] batInfo)
        {
            byte batIndex = batInfo[2];

            try
            {
                if (batIndex >= 0xF0 && batIndex <= 243)
                {
                    batIndex = (byte)(batIndex - 0xF0);
                    battery[batIndex].Step = batInfo[3];
                    battery[batIndex].Ready = batInfo[4];
                    battery[batIndex].LogIndex = BitConverter.ToUInt16(batInfo, 5);
                    // Eight raw bytes from offset 7 decoded as UTF-8 without TrimString, so any
                    // padding bytes remain in the string.
                    battery[batIndex].FullyChargeDate = System.Text.Encoding.UTF8.GetString(batInfo, 7, 8);
                    battery[batIndex].FCC_threshol = BitConverter.ToUInt16(batInfo, 15);
                    battery[batIndex].FCC_backup = BitConverter.ToUInt16(batInfo, 17);
                    battery[batIndex].CycleCountThreshold = BitConverter.ToUInt16(batInfo, 19);
                    battery[batIndex].LifetimeMaxPackVoltage = BitConverter.ToUInt16(batInfo, 21);
                    battery[batIndex].LifetimeMinPackVoltage = BitConverter.ToUInt16(batInfo, 23);
                    // The lifetime current limits are signed 16-bit; the other numeric fields are
                    // unsigned.
                    battery[batIndex].LifetimeMaxCurrent = BitConverter.ToInt16(batInfo, 25);
                    battery[batIndex].LifetimeMinCurrent = BitConverter.ToInt16(batInfo, 27);
                    battery[batIndex].smbLEDBlink = BitConverter.ToUInt16(batInfo, 29);
                    battery[batIndex].FullChargeVoltage = BitConverter.ToUInt16(batInfo, 31);
                    battery[batIndex].DateRecord = BitConverter.ToUInt16(batInfo, 33);
                    battery[batIndex].TimerRecord = BitConverter.ToUInt16(batInfo, 35);
                    battery[batIndex].BatteryFrstUseTime = BitConverter.ToUInt16(batInfo, 37);
                    battery[batIndex].PackMode = BitConverter.ToUInt16(batInfo, 39);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Board Information Parser.
        /// </summary>
        /// <param name="boardInfo">Board Information data.</param>
        private void BoardInfoParser(byte[] boardInfo)
        {
            // Byte 1 is the reply type and byte 2 the payload length; text payloads are decoded
            // from offset 3 for that length. Any exception, such as a length past the end of the
            // buffer or an unparsable number, is swallowed, and fields already assigned keep their
            // new values.
            HidGet rType = (HidGet)boardInfo[1];
            int rLength = boardInfo[2];
            try
            {
                switch (rType)
                {
                    case HidGet.CMD_01_GET_PRODUCT_NAME:
                        {
                            // The name, version and serial replies are NUL-cut and trimmed by
                            // TrimString before being stored.
                            charger.ProjectName = TrimString(System.Text.Encoding.UTF8.GetString(boardInfo, 3, rLength));
                            break;
                        }
                    case HidGet.CMD_02_GET_FW_VERSION:
                        {
                            charger.ProjectVersion = TrimString(System.Text.Encoding.UTF8.GetString(boardInfo, 3, rLength));
                            break;
                        }
                    case HidGet.CMD_03_GET_SERIAL_NUMBER:
                        {
                            charger.SerialNumber = TrimString(System.Text.Encoding.UTF8.GetString(boardInfo, 3, rLength));
                            break;
                        }
                    case HidGet.CMD_05_GET_AC_PLUGIN:
                        {
                            charger.ACPluginStatus = boardInfo[3];
                            break;
                        }
                    case HidGet.CMD_0A_GET_BOARD_TEMPERATURE:
                        {
                            // One or two space-separated numbers, parsed with the invariant
                            // culture so '.' is always the decimal point: "35.5 41.0" gives board
                            // 35.5 and MCU 41.0, "35.5" gives board 35.5 and MCU 0, and any other
                            // count changes neither.
                            string rBuffer = TrimString(System.Text.Encoding.UTF8.GetString(boardInfo, 3, rLength));
                            if (rBuffer.Length > 0)
                            {
                                string[] rText = rBuffer.Split(' ');
                                if (rText.Length == 1)
                                {
                                    charger.BoardTemperature = Convert.ToDouble(rText[0], CultureInfo.InvariantCulture);
                                    charger.MCUTemperature = 0;
                                }
                                else if (rText.Length == 2)
                                {
                                    charger.BoardTemperature = Convert.ToDouble(rText[0], CultureInfo.InvariantCulture);
                                    charger.MCUTemperature = Convert.ToDouble(rText[1], CultureInfo.InvariantCulture);
                                }
                            }
                            break;
                        }
                    case HidGet.CMD_0B_GET_FAN_SPEED:
                        {
                            // A nonzero byte 3 means auto fan; the two speeds are 16-bit at 4 and
                            // 6, and their percentages are single bytes at 8 and 9.
                            charger.AutoFan = (boardInfo[3] > 0);
                            charger.FanSpeed1 = BitConverter.ToUInt16(boardInfo, 4);
                            charger.FanSpeed2 = BitConverter.ToUInt16(boardInfo, 6);
                            charger.FanSpeed1Percent = boardInfo[8];
                            charger.FanSpeed2Percent = boardInfo[9];
                            break;
                        }
                    case HidGet.CMD_0D_GET_CHARGE_MODE:
                        {
                            // One byte serves two properties: 0 and 1 set ChargeMode, 2 and 3 set
                            // NormalMode, so each reply updates only one of them and other values
                            // change nothing.
                            byte rData = boardInfo[3];
                            switch (rData)
                            {
                                case 0:
                                    charger.ChargeMode = Constant.ChargeMode.NormalCharge;
                                    break;
                                case 1:
                                    charger.ChargeMode = Constant.ChargeMode.FastCharge;
                                    break;
                                case 2:
                                    charger.NormalMode = Constant.NormalMode.Charger;
                                    break;
                                case 3:
                                    charger.NormalMode = Constant.NormalMode.Discharger;
                                    break;
                            }
                            break;
                        }
                    case HidGet.CMD_11_GET_DCOUT_ALL_CONNECT_STATUS:
                        {
                            charger.Ch1ConnectStatus = (boardInfo[3] > 0);
                            charger.Ch2ConnectStatus = (boardInfo[4] > 0);
                            charger.Ch3ConnectStatus = (boardInfo[5] > 0);
                            break;
                        }
                    case HidGet.CMD_12_GET_DCOUT_ALL_VOLTAGE_SETTINGS:
                        {
                            // Only channels 1 and 2 are read. 0 stays 0 and 1 to 4 are stored as
                            // value + 1 (a byte of 3 stores 4), so the stored values are 0 or 2 to
                            // 5; any other byte leaves the previous setting.
                            byte voltSelect = boardInfo[3];
                            switch (voltSelect)
                            {
                                case 0:
                                    charger.Ch1VoltageSelect = 0;
                                    break;
                                case 1:
                                case 2:
                                case 3:
                                case 4:
                                    charger.Ch1VoltageSelect = (ushort)(boardInfo[3] + 1);
                                    break;
                            }
                            voltSelect = boardInfo[4];
                            switch (voltSelect)
                            {
                                case 0:
                                    charger.Ch2VoltageSelect = 0;
                                    break;
                                case 1:
                                case 2:
                                case 3:
                                case 4:
                                    charger.Ch2VoltageSelect = (ushort)(boardInfo[4] + 1);
                                    break;
                            }
                            break;
                        }
                    case HidGet.CMD_14_GET_DCOUT_ALL_POWER_MONITOR:
                        {
                            // Three colon-separated groups, each "voltage current power" separated
                            // by spaces: "12.0 1.5 18.0:5.0 0.5 2.5:0 0 0" fills channels 1 to 3.
                            // A group without exactly three parts is skipped, and the reply is
                            // ignored unless it has exactly three groups.
                            string rBuffer = TrimString(System.Text.Encoding.UTF8.GetString(boardInfo, 3, rLength));

                            if(rBuffer.Length > 0)
                            {
                                string[] rText = rBuffer.Split(':');
                                if (rText.Length == 3)
                                {
                                    string[] iText = rText[0].Split(' ');
                                    if (iText.Length == 3)
                                    {
                                        charger.Ch1Voltage = Convert.ToDouble(iText[0], CultureInfo.InvariantCulture);
                                        charger.Ch1Current = Convert.ToDouble(iText[1], CultureInfo.InvariantCulture);
                                        charger.Ch1Power = Convert.ToDouble(iText[2], CultureInfo.InvariantCulture);
                                    }
                                    iText = rText[1].Split(' ');
                                    if (iText.Length == 3)
                                    {
                                        charger.Ch2Voltage = Convert.ToDouble(iText[0], CultureInfo.InvariantCulture);
                                        charger.Ch2Current = Convert.ToDouble(iText[1], CultureInfo.InvariantCulture);
                                        charger.Ch2Power = Convert.ToDouble(iText[2], CultureInfo.InvariantCulture);
                                    }
                                    iText = rText[2].Split(' ');
                                    if (iText.Length == 3)
                                    {
                                        charger.Ch3Voltage = Convert.ToDouble(iText[0], CultureInfo.InvariantCulture);
                                        charger.Ch3Current = Convert.ToDouble(iText[1], CultureInfo.InvariantCulture);
                                        charger.Ch3Power = Convert.ToDouble(iText[2], CultureInfo.InvariantCulture);
                                    }
                                }
                            }
                            
                            break;
                        }
                    case HidGet.CMD_15_GET_DCOUT_SHUT_SWITCH_STATUS:
                        {
                            charger.ShuntEnable = ((boardInfo[3] > 0) ? true : false);
                            break;
                        }
                    case HidGet.CMD_16_GET_DCOUT_MODE:
                        {
                            charger.DischargeMode = boardInfo[3];
                            break;
                        }
                    case HidGet.CMD_21_GET_CH3_5V_ON_OFF:
                        {
                            // Channel 3's selection is stored as the raw byte, without the offset
                            // that channels 1 and 2 get.
                            charger.Ch3VoltageSelect = boardInfo[3];
                            break;
                        }
                    case HidGet.CMD_25_GET_AC_PLUGIN_ON_OFF:
                        {
                            charger.ACPluginEnable = ((boardInfo[3] > 0) ? true : false);
                            break;
                        }
                    case HidGet.CMD_27_GET_DCOUT_DUMMY_LOAD:
                        {
                            charger.DummyLoad1 = boardInfo[3];
                            charger.DummyLoad2 = boardInfo[4];
                            break;
                        }
                    case HidGet.CMD_29_GET_CHARGE_IOUT:
                        {
                            // Four space-separated currents, and the total is their sum: "1.0 0.5
                            // 0 2.0" gives a total of 3.5. Any other count leaves all five values
                            // unchanged.
                            string rBuffer = TrimString(System.Text.Encoding.UTF8.GetString(boardInfo, 3, rLength));
                            if (rBuffer.Length > 0)
                            {
                                string[] rText = rBuffer.Split(' ');
                                if (rText.Length == 4)
                                {
                                    charger.ChargeCurrentOut1 = Convert.ToDouble(rText[0], CultureInfo.InvariantCulture);
                                    charger.ChargeCurrentOut2 = Convert.ToDouble(rText[1], CultureInfo.InvariantCulture);
                                    charger.ChargeCurrentOut3 = Convert.ToDouble(rText[2], CultureInfo.InvariantCulture);
                                    charger.ChargeCurrentOut4 = Convert.ToDouble(rText[3], CultureInfo.InvariantCulture);
                                    charger.ChargeCurrentOutTotal = charger.ChargeCurrentOut1 + charger.ChargeCurrentOut2 + charger.ChargeCurrentOut3 + charger.ChargeCurrentOut4;
                                }
                            }
                            break;
                        }
                    case HidGet.CMD_30_GET_OPERATION_MODE:
                        {
                            // Byte 3 equal to 1 means Normal and any other value means Charger;
                            // bytes 4 to 13 are flags, each true when its byte is nonzero.
                            charger.OperationMode = ((boardInfo[3] == 1) ? Constant.OperationMode.Normal : Constant.OperationMode.Charger);
                            charger.WifiReportEnable = BitConverter.ToBoolean(boardInfo, 4);
                            charger.DischargeModeEnable = BitConverter.ToBoolean(boardInfo, 5);
                            charger.ChargeModeEnable = BitConverter.ToBoolean(boardInfo, 6);
                            charger.FastChargeEnable = BitConverter.ToBoolean(boardInfo, 7);
                            charger.ProtectEnable = BitConverter.ToBoolean(boardInfo, 8);
                            charger.BuzzerEnable = BitConverter.ToBoolean(boardInfo, 9);
                            charger.OverPowerEnable = BitConverter.ToBoolean(boardInfo, 10);
                            charger.OverCurrentEnable = BitConverter.ToBoolean(boardInfo, 11);
                            charger.OverUnderVoltageEnable = BitConverter.ToBoolean(boardInfo, 12);
                            charger.BatteryLowPowerEnable = BitConverter.ToBoolean(boardInfo, 13);
                            break;
                        }
                    case HidGet.CMD_80_GET_WIFI_SETTINGS:
                        {
                            string rBuffer = TrimString(System.Text.Encoding.UTF8.GetString(boardInfo, 3, rLength));
                            if (rBuffer.Length > 0)
                            {
                                // Comma-separated fields in the order SSID, password, security
                                // mode and version.
                                string[] rText = rBuffer.Split(',');
                                if (rText.Length >= 3)
                                {
                                    charger.WifiSsid = rText[0];
                                    charger.WifiPassword = rText[1];
                                    charger.WifiSecurityMode = rText[2];
                                    charger.WifiVersion = rText[3];
                                }
                            }
                            break;
                        }
                    case HidGet.CMD_84_GET_WIFI_IP_SIGNAL_STRENGTH:
                        {
                            string rBuffer = TrimString(System.Text.Encoding.UTF8.GetString(boardInfo, 3, rLength));
                            if (rBuffer.Length > 0)
                            {
                                // "ip,signal": the IP is stored only if it parses as an IPAddress,
                                // while the signal text is stored whenever there are exactly two
                                // fields.
                                string[] rText = rBuffer.Split(',');
                                if (rText.Length == 2)
                                {
                                    System.Net.IPAddress parseIP;
                                    if (System.Net.IPAddress.TryParse(rText[0], out parseIP))
                                    {
                                        charger.WifiIP = rText[0];
                                    }
                                    charger.WifiSignal = rText[1];
                                }
                            }
                            break;
                        }
                    case HidGet.CMD_86_GET_WIFI_CONNECT_STATUS:
                        {
                            // Byte 3 holds the mode and byte 4 the connect status.
                            charger.WifiConnectStatus = boardInfo[4];
                            charger.WifiMode = boardInfo[3];
                            break;
                        }
                    case HidGet.CMD_82_GET_MQTT_SETTINGS:
                        {
                            string rBuffer = TrimString(System.Text.Encoding.UTF8.GetString(boardInfo, 3, rLength));
                            if (rBuffer.Length > 0)
                            {
                                // "ip,port,topic" with exactly three fields; the IP is stored only
                                // if it parses, and port and topic are stored as text.
                                string[] rText = rBuffer.Split(',');
                                if (rText.Length == 3)
                                {
                                    System.Net.IPAddress parseIP;
                                    if (System.Net.IPAddress.TryParse(rText[0], out parseIP))
                                    {
                                        charger.MqttServerIP = rText[0];
                                    }
                                    charger.MqttServerPort = rText[1];
                                    charger.MqttTopic = rText[2];
                                }
                            }
                            break;
                        }
                    case HidGet.CMD_85_GET_MQTT_CONNECT_STATUS:
                        {
                            charger.MqttConnectStatus = boardInfo[3];
                            break;
                        }
                    case HidGet.CMD_8C_GET_WIFI_MAC:
                        {
                            // The six bytes are decoded as text with Encoding.Default, not
                            // formatted as hex digits.
                            byte[] sBuffer = new byte[6];
                            Buffer.BlockCopy(boardInfo, 3, sBuffer, 0, 6);
                            charger.WifiMac = System.Text.Encoding.Default.GetString(sBuffer);
                            break;
                        }
                    case HidGet.CMD_F0_GET_ERROR_CODE:
                        {
                            // Error frames are decoded by ErrorStatusParser into charger and
                            // battery error flags.
                            ErrorStatusParser(boardInfo);
                            break;
                        }
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Cuts the string at its first NUL, then trims the listed control characters, including CR
        /// and LF, from both ends. Spaces are kept: 0x02, "V1.0", CR, LF, NUL and padding becomes
        /// "V1.0".
        /// </summary>
        private string TrimString(string strInput)
        {
            char[] chars = new char[] { (char)0x14, (char)0x13, (char)0x03, (char)0x01, (char)0x02, (char)0x0D, (char)0x0A };

            int nullPos = strInput.IndexOf('\0');
            if (nullPos >= 0)
            {
                strInput = strInput.Substring(0, nullPos);
            }
            strInput = strInput.Trim(chars);
            return strInput;
        }

        /// <summary>
        /// Records the state carried by an upgrade reply: byte 1 must be CMD_10_UPGRADE and byte 3
        /// holds the subcommand. START, SET_FW_INFO and ERASE_RECOVER only set Status;
        /// WRITE_RECOVER also stores the ack in byte 2, a length in byte 4 and a 16-bit written
        /// count at 5; GET_FW_INFO stores the ack and the board checksum from byte 6.
        /// </summary>
        private void UpgradeInfoParser(byte[] boardInfo)
        {
            HidSet upgradeType = (HidSet)boardInfo[1];
            UpgradeCommand command = (UpgradeCommand)boardInfo[3];

            if (boardInfo.Length == 0)
            {
                return;
            }
            // A reply of any other type leaves the upgrade status unknown.
            if (upgradeType != HidSet.CMD_10_UPGRADE)
            {
                charger.UpgradeFirmware.Status = UpgradeCommand.UPGRADE_UNKNOWN;
                return;
            }
            switch (command)
            {
                case UpgradeCommand.UPGRADE_START:
                case UpgradeCommand.UPGRADE_SET_FW_INFO:
                case UpgradeCommand.UPGRADE_ERASE_RECOVER:
                    {
                        charger.UpgradeFirmware.Status = command;
                        return;
                    }
                case UpgradeCommand.UPGRADE_WRITE_RECOVER:
                    {
                        charger.UpgradeFirmware.Status = command;
                        statAck = boardInfo[2];
                        recover_return_length = boardInfo[4];
                        recover_written = BitConverter.ToUInt16(boardInfo, 5);
                        break;
                    }
                case UpgradeCommand.UPGRADE_GET_FW_INFO:
                    {
                        charger.UpgradeFirmware.Status = command;
                        statAck = boardInfo[2];
                        boardCheckSum = boardInfo[6];
                        break;
                    }
                // Any other subcommand, including the failure code, clears both status and
                // percentage.
                default:
                    {
                        charger.UpgradeFirmware.Status = UpgradeCommand.UPGRADE_UNKNOWN;
                        charger.UpgradeFirmware.Percentage = 0;
                        return;
                    }
            }
        }

        /// <summary>
        /// Maps the error frame one byte per flag, each true when nonzero: bytes 3 to 5 are the
        /// low-battery flags, 7 to 18 give four flags for each of the three DC outputs, and 19 to
        /// 38 give five flags for each of the four batteries. Byte 6 is not read.
        /// </summary>
        public void ErrorStatusParser(byte[] batInfo)
        {
            if (batInfo == null || charger == null)
            {
                return;
            }

            // All four slots must exist, because every one of them is written below.
            if (battery[0] == null || battery[1] == null || battery[2] == null || battery[3] == null)
            {
                return;
            }
            charger.ErrorStatus.LowBatteryOutputSet1 = BitConverter.ToBoolean(batInfo, 3);
            charger.ErrorStatus.LowBatteryOutputSet2 = BitConverter.ToBoolean(batInfo, 4);
            charger.ErrorStatus.LowBatteryOutputTotal = BitConverter.ToBoolean(batInfo, 5);
            charger.ErrorStatus.DCOutError[0].UnderVoltage = BitConverter.ToBoolean(batInfo, 7);
            charger.ErrorStatus.DCOutError[0].OverVoltage = BitConverter.ToBoolean(batInfo, 8);
            charger.ErrorStatus.DCOutError[0].OverPower = BitConverter.ToBoolean(batInfo, 9);
            charger.ErrorStatus.DCOutError[0].OverCurrent = BitConverter.ToBoolean(batInfo, 10);
            charger.ErrorStatus.DCOutError[1].UnderVoltage = BitConverter.ToBoolean(batInfo, 11);
            charger.ErrorStatus.DCOutError[1].OverVoltage = BitConverter.ToBoolean(batInfo, 12);
            charger.ErrorStatus.DCOutError[1].OverPower = BitConverter.ToBoolean(batInfo, 13);
            charger.ErrorStatus.DCOutError[1].OverCurrent = BitConverter.ToBoolean(batInfo, 14);
            charger.ErrorStatus.DCOutError[2].UnderVoltage = BitConverter.ToBoolean(batInfo, 15);
            charger.ErrorStatus.DCOutError[2].OverVoltage = BitConverter.ToBoolean(batInfo, 16);
            charger.ErrorStatus.DCOutError[2].OverPower = BitConverter.ToBoolean(batInfo, 17);
            charger.ErrorStatus.DCOutError[2].OverCurrent = BitConverter.ToBoolean(batInfo, 18);
            battery[0].ErrorStatus.NoCharged = BitConverter.ToBoolean(batInfo, 19);
            battery[0].ErrorStatus.GetInfo = BitConverter.ToBoolean(batInfo, 20);
            battery[0].ErrorStatus.ErrorFlag = BitConverter.ToBoolean(batInfo, 21);
            battery[0].ErrorStatus.SlotNoBattery = BitConverter.ToBoolean(batInfo, 22);
            battery[0].ErrorStatus.UnsupportBattery = BitConverter.ToBoolean(batInfo, 23);
            battery[1].ErrorStatus.NoCharged = BitConverter.ToBoolean(batInfo, 24);
            battery[1].ErrorStatus.GetInfo = BitConverter.ToBoolean(batInfo, 25);
            battery[1].ErrorStatus.ErrorFlag = BitConverter.ToBoolean(batInfo, 26);
            battery[1].ErrorStatus.SlotNoBattery = BitConverter.ToBoolean(batInfo, 27);
            battery[1].ErrorStatus.UnsupportBattery = BitConverter.ToBoolean(batInfo, 28);
            battery[2].ErrorStatus.NoCharged = BitConverter.ToBoolean(batInfo, 29);
            battery[2].ErrorStatus.GetInfo = BitConverter.ToBoolean(batInfo, 30);
            battery[2].ErrorStatus.ErrorFlag = BitConverter.ToBoolean(batInfo, 31);
            battery[2].ErrorStatus.SlotNoBattery = BitConverter.ToBoolean(batInfo, 32);
            battery[2].ErrorStatus.UnsupportBattery = BitConverter.ToBoolean(batInfo, 33);
            battery[3].ErrorStatus.NoCharged = BitConverter.ToBoolean(batInfo, 34);
            battery[3].ErrorStatus.GetInfo = BitConverter.ToBoolean(batInfo, 35);
            battery[3].ErrorStatus.ErrorFlag = BitConverter.ToBoolean(batInfo, 36);
            battery[3].ErrorStatus.SlotNoBattery = BitConverter.ToBoolean(batInfo, 37);
            battery[3].ErrorStatus.UnsupportBattery = BitConverter.ToBoolean(batInfo, 38);
        }

        /// <summary>
        /// Does one exchange under _operateKey: it writes outputBuffer if the device has output
        /// reports and a buffer was given, pauses according to the command, then reads one input
        /// report into inputBuffer. It returns true once the device branch runs without an
        /// exception and does not look at the reply; callers check byte 1 themselves. Exceptions
        /// cancel the token and return false.
        /// </summary>
        private bool DataTransfer(Constant.CommandType commandType,
           byte[] outputBuffer, byte[] inputBuffer)
        {
            lock (_operateKey)
            {
                bool functionReturn = false;
                CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

                try
                {
                    // Nothing is sent unless a device was found and the handle is not invalid; the
                    // call then returns false.
                    if ((!_hidHandle.IsInvalid) && (deviceFound == true))
                    {
                        if ((_myHid.Capabilities.OutputReportByteLength > 0) &&
                            (outputBuffer != null))
                        {
                            Action onTimeout = () => OnWriteTimeout();
                            cancellationTokenSource.Token.Register(onTimeout);
                            _myHid.SendOutputReportViaInterruptTransfer(_deviceData, _hidHandle, outputBuffer, cancellationTokenSource);
                        }
                        // For set commands the pause depends on byte 1 of the request and falls
                        // between the write and the read: 50 ms for the serial number, 150 or 200
                        // ms for mode, current and voltage settings, 300 ms for Wi-Fi and MQTT,
                        // and 500 ms for the extended battery command. Other set commands and all
                        // get commands have no pause.
                        if (commandType == Constant.CommandType.Send)
                        {
                            if (Enum.IsDefined(typeof(HidSet), outputBuffer[1]))
                            {
                                switch ((HidSet)outputBuffer[1])
                                {
                                    case HidSet.CMD_04_SET_SERIAL_NUMBER:
                                        Thread.Sleep(50);
                                        break;
                                    case HidSet.CMD_0E_SET_CHARGE_MODE:
                                    case HidSet.CMD_17_SET_DCOUT_MODE:
                                    case HidSet.CMD_2A_SET_BATTERY_CHARGE_CURRENT:
                                        Thread.Sleep(150);
                                        break;
                                    case HidSet.CMD_13_SET_DCOUT_ALL_VOLTAGE_SETTINGS:
                                        Thread.Sleep(200);
                                        break;
                                    case HidSet.CMD_81_SET_WIFI_SETTINGS:
                                    case HidSet.CMD_83_SET_MQTT_SERVER_SETTINGS:
                                        Thread.Sleep(300);
                                        break;
                                    case HidSet.CMD_1C_SET_BATTERY_EXTEND:
                                        Thread.Sleep(500);
                                        break;
                                }
                            }
                        }
                        else if (commandType == Constant.CommandType.Update)
                        {
                            // Upgrade exchanges always pause 10 ms before reading.
                            Thread.Sleep(10);
                        }

                        if ((_myHid.Capabilities.InputReportByteLength > 0) &&
                            (inputBuffer != null))
                        {
                            Action onTimeout = () => OnReadTimeout();
                            cancellationTokenSource.Token.Register(onTimeout);
                            _myHid.GetInputReportViaInterruptTransfer(_deviceData, inputBuffer, cancellationTokenSource);
                        }

                        functionReturn = true;
                    }
                    else
                    {
                        functionReturn = false;
                    }
                    cancellationTokenSource.Dispose();
                    return functionReturn;
                }
                catch (Exception)
                {
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends one set command: byte 0 is 0x01, byte 1 the command, byte 2 the payload length,
        /// and the payload starts at 3. It is refused during an upgrade, for an undefined command,
        /// for a null payload, or when the device has no output reports.
        /// </summary>
        public bool SetData(HidSet command, byte[] buffer)
        {
            bool retVal = true;
            byte[] outputBuffer = null;
            byte[] inputBuffer = null;

            if (charger.UpgradeFirmware.InProgress)
            {
                return false;
            }

            if (!Enum.IsDefined(typeof(HidSet), command))
            {
                return false;
            }

            if (buffer == null)
            {
                return false;
            }

            if(_myHid.Capabilities.OutputReportByteLength == 0)
            {
                return false;
            }

            outputBuffer = new byte[_myHid.Capabilities.OutputReportByteLength];
            inputBuffer = new byte[_myHid.Capabilities.InputReportByteLength];

            outputBuffer[0] = 0x01;
            outputBuffer[1] = (byte)command;
            // A payload longer than 255 bytes makes Convert.ToByte throw, and a payload that does
            // not fit after the three header bytes makes Array.Copy throw; neither is caught here.
            outputBuffer[2] = Convert.ToByte(buffer.Length);
            Array.Copy(buffer, 0, outputBuffer, 3, outputBuffer[2]);

            // If the first reply's byte 1 does not echo the command, the request is resent at most
            // twice more. A match on a resend returns true; a third mismatch returns false. A
            // failed first transfer returns false with no resend.
            int resendCount = 0;

            if (DataTransfer(Constant.CommandType.Send, outputBuffer, inputBuffer))
            {
                while (((byte)command) != inputBuffer[1])
                {
                    DataTransfer(Constant.CommandType.Send, outputBuffer, inputBuffer);
                    resendCount++;
                    if ((byte)command == inputBuffer[1])
                    {
                        retVal = true;
                        break;
                    }
                    else if (resendCount >= 2)
                    {   // 'Over three times?
                        retVal = false;
                        break;
                    }
                }

                // Replies to these commands carry 'O' and 'K' in bytes 2 and 3; a matching reply
                // sets the result to true.
                switch (command)
                {
                    case HidSet.CMD_81_SET_WIFI_SETTINGS:
                    case HidSet.CMD_83_SET_MQTT_SERVER_SETTINGS:
                    case HidSet.CMD_04_SET_SERIAL_NUMBER:
                        if(inputBuffer[1] == (byte)command && inputBuffer[2] == (byte)'O' && inputBuffer[3] == (byte)'K')
                        {
                            retVal = true;
                        }
                        break;
                }
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Sends one query, with only 0x01 and the command byte set, and hands back the reply in
        /// buffer. It uses the same three-try echo check as SetData; on refusal or failure buffer
        /// is null, which GetBoardStatus skips.
        /// </summary>
        private bool GetData(HidGet command, out byte[] buffer)
        {
            bool retVal = true;
            byte[] outputBuffer = null;

            // During an upgrade every query is refused, so a polling pass already running when the
            // upgrade starts sends nothing.
            if (charger.UpgradeFirmware.InProgress)
            {
                buffer = null;
                return false;
            }

            if (!Enum.IsDefined(typeof(HidGet), command))
            {
                buffer = null;
                return false;
            }
            if (_myHid.Capabilities.OutputReportByteLength == 0 || _myHid.Capabilities.InputReportByteLength == 0)
            {
                buffer = null;
                return false;
            }

            outputBuffer = new byte[(_myHid.Capabilities.OutputReportByteLength)];
            buffer = new byte[_myHid.Capabilities.InputReportByteLength];

            outputBuffer[0] = 0x01;
            outputBuffer[1] = (byte)command;
            int resendCount = 0;
            try
            {
                if (DataTransfer(Constant.CommandType.Get, outputBuffer, buffer))
                {
                    while (((byte)command) != buffer[1])
                    {
                        DataTransfer(Constant.CommandType.Get, outputBuffer, buffer);
                        resendCount++;
                        if ((byte)command == buffer[1])
                        {
                            retVal = true;
                            break;
                        }
                        else if (resendCount >= 2)
                        {   // 'Over three times?
                            buffer = null;
                            retVal = false;
                            break;
                        }
                    }
                }
                else
                {
                    buffer = null;
                }
            }
            catch (Exception)
            {
                // Returns false without clearing buffer, which then holds whatever the partial
                // exchange left in it.
                return false;
            }
            return retVal;
        }

        /// <summary>
        /// Sends one upgrade subcommand and returns the resulting status. The frame is 0x01,
        /// CMD_10_UPGRADE, the subcommand, the declared length, then the whole buffer from offset
        /// 4; all of buffer is copied whatever bufferLength says. Status is reset to unknown first,
        /// so it stays unknown unless a matching reply or a failure reply arrives.
        /// </summary>
        private UpgradeCommand SendUpgradeCommand(UpgradeCommand command, byte[] buffer, byte bufferLength)
        {
            byte[] outputBuffer = null;
            byte[] inputBuffer = null;
            charger.UpgradeFirmware.Status = UpgradeCommand.UPGRADE_UNKNOWN;
            if (!Enum.IsDefined(typeof(UpgradeCommand), command))
            {
                return UpgradeCommand.UPGRADE_UNKNOWN;
            }

            if (_myHid.Capabilities.OutputReportByteLength == 0 || _myHid.Capabilities.InputReportByteLength == 0)
            {
                return UpgradeCommand.UPGRADE_UNKNOWN;
            }
            outputBuffer = new byte[(_myHid.Capabilities.OutputReportByteLength)];
            inputBuffer = new byte[_myHid.Capabilities.InputReportByteLength];

            outputBuffer[0] = 0x01;
            outputBuffer[1] = (byte)HidSet.CMD_10_UPGRADE;
            outputBuffer[2] = (byte)command;
            outputBuffer[3] = bufferLength;
            Array.Copy(buffer, 0, outputBuffer, 4, buffer.Length);
            
            int resendCount = 0;

            if (DataTransfer(Constant.CommandType.Update, outputBuffer, inputBuffer))
            {
                // An immediate reply that echoes both the upgrade command and this subcommand is
                // parsed and its status returned at once.
                if (((byte)HidSet.CMD_10_UPGRADE) == inputBuffer[1] &&
                    (byte)command == inputBuffer[3])
                {
                    UpgradeInfoParser(inputBuffer);
                    return charger.UpgradeFirmware.Status;
                }
                else if (((byte)HidSet.CMD_10_UPGRADE) == inputBuffer[1] &&
                    inputBuffer[3] == (byte)UpgradeCommand.UPGRADE_ERROR_FAILED)
                {   // Flash Error?
                    charger.UpgradeFirmware.Status = UpgradeCommand.UPGRADE_ERROR_FAILED;
                    return UpgradeCommand.UPGRADE_ERROR_FAILED;
                }

                // The retry loop runs only while byte 1 is not the upgrade command; a reply with
                // the upgrade command but another subcommand ends it with status unknown.
                while (((byte)HidSet.CMD_10_UPGRADE) != inputBuffer[1])
                {
                    // START and ERASE_RECOVER are sent again on each retry, while the other
                    // subcommands only read again, because a null output buffer makes DataTransfer
                    // skip the write.
                    if (command == UpgradeCommand.UPGRADE_ERASE_RECOVER ||
                        command == UpgradeCommand.UPGRADE_START)
                    {
                        DataTransfer(Constant.CommandType.Update, outputBuffer, inputBuffer);
                    }
                    else
                    {
                        DataTransfer(Constant.CommandType.Update, null, inputBuffer);
                    }

                    if (((byte)HidSet.CMD_10_UPGRADE) == inputBuffer[1] &&
                        (byte)command == inputBuffer[3])
                    {
                        UpgradeInfoParser(inputBuffer);
                        break;
                    }
                    else if (((byte)HidSet.CMD_10_UPGRADE) == inputBuffer[1] &&
                        inputBuffer[3] == (byte)UpgradeCommand.UPGRADE_ERROR_FAILED)
                    {   // Flash Error?
                        charger.UpgradeFirmware.Status = UpgradeCommand.UPGRADE_ERROR_FAILED;
                        break;
                    }
                    else if (resendCount >= 30)
                    {
                        inputBuffer = null;
                        charger.UpgradeFirmware.Status = UpgradeCommand.UPGRADE_UNKNOWN;
                        break;
                    }
                    resendCount++;
                }
            }
            return charger.UpgradeFirmware.Status;
        }

        /// <summary>
        /// Flashes a firmware image of 1 to 53248 bytes. It pauses polling and reopens the device,
        /// then runs START, SET_FW_INFO with the size and checksum, ERASE_RECOVER, 60-byte
        /// WRITE_RECOVER chunks and GET_FW_INFO. If the board's checksum matches, it finishes with
        /// the wifi-clear and reset commands, a rescan and a restart of polling. An unknown status
        /// at any checked step goes through ResetUpgrade and returns false.
        /// </summary>
        public bool UpgradeFirmware(byte[] fwData)
        {
            if (fwData == null ||
                fwData.Length > 53248 ||
                fwData.Length == 0)
            {
                return false;
            }

            // Setting InProgress makes SetData and GetData refuse every call until it is cleared
            // again.
            charger.UpgradeFirmware.InProgress = true;
            charger.UpgradeFirmware.Status = UpgradeCommand.UPGRADE_UNKNOWN;
            charger.UpgradeFirmware.Percentage = 0;

            // Parks the polling thread at its next WaitOne; every exit path below sets the event
            // again.
            getStatusTimerWait.Reset();

            FindTheHid();

            try
            {
                int fwLength = fwData.Length;
                int firmwareLen = fwData.Length;
                int idx = 0;
                byte[] Buffer = new byte[60];
                UpgradeCommand retVal = UpgradeCommand.UPGRADE_UNKNOWN;

                charger.UpgradeFirmware.DebugMessage = "Start to upgrade firmware";
                Thread.Sleep(2000);

                // Byte sum with wraparound: bytes 0xF0 and 0x20 add to 0x110, which is stored as
                // 0x10.
                byte checkSum = CalculateChecksum(fwData);
                charger.UpgradeFirmware.DebugMessage = "Initial the upgrade";
                Thread.Sleep(3000);
                // START carries 60 zero bytes with a declared length of 0.
                retVal = SendUpgradeCommand(UpgradeCommand.UPGRADE_START, Buffer, 0);
                if (retVal == UpgradeCommand.UPGRADE_UNKNOWN)
                {
                    ResetUpgrade();
                    return false;
                }
                else if(retVal == UpgradeCommand.UPGRADE_ERROR_FAILED)
                {
                    charger.UpgradeFirmware.DebugMessage = "MCU Status Failed";
                    Thread.Sleep(1000);
                    charger.UpgradeFirmware.InProgress = false;
                    getStatusTimerWait.Set();
                    return false;
                }

                charger.UpgradeFirmware.DebugMessage = "Send firmware size, CheckSum";
                
                //Prepare the firmware size, check sum.
                Buffer[0] = (byte)((fwLength >> 8) & 0xFF);
                // Size is big-endian in bytes 0 and 1: 1000 bytes (0x03E8) gives 0x03 and 0xE8,
                // and the 53248-byte limit (0xD000) still fits in two bytes. Byte 2 is the
                // checksum, and the declared length of 4 includes a zero byte 3.
                Buffer[1] = (byte)(fwLength & 0xFF);
                Buffer[2] = checkSum;
                retVal = SendUpgradeCommand(UpgradeCommand.UPGRADE_SET_FW_INFO, Buffer, 4);
                if (retVal == UpgradeCommand.UPGRADE_UNKNOWN)
                {
                    ResetUpgrade();
                    return false;
                }

                charger.UpgradeFirmware.DebugMessage = "Erase Recover area";
                //erase the firmware page.
                retVal = SendUpgradeCommand(UpgradeCommand.UPGRADE_ERASE_RECOVER, Buffer, 0);
                // Only an unknown status aborts here; a failure status from the erase lets the
                // writes go ahead.
                if (retVal == UpgradeCommand.UPGRADE_UNKNOWN)
                {
                    ResetUpgrade();
                    return false;
                }

                // Writes full 60-byte chunks while at least 60 bytes remain. For 130 bytes this
                // sends offsets 0 and 60 (progress 46% then 92%) and leaves 10 for the tail. The
                // first chunk is always sent, so an image shorter than 60 bytes makes Array.Copy
                // throw and ends in the catch below. Each chunk's status is stored in retVal but
                // not checked.
                do
                {
                    Buffer = new byte[60];
                    Array.Copy(fwData, idx, Buffer, 0, 60);
                    
                    retVal = SendUpgradeCommand(UpgradeCommand.UPGRADE_WRITE_RECOVER, Buffer, 60);
                    fwLength -= 60;
                    idx += 60;

                    // Progress is rounded down to a whole percent of bytes sent; for example 120
                    // of 130 bytes gives 92.
                    var percentComplete = Convert.ToByte(Math.Floor(((double)idx / (double)firmwareLen) * 100));
                    charger.UpgradeFirmware.Percentage = percentComplete;
                    charger.UpgradeFirmware.DebugMessage = "Write Recover area: " + charger.UpgradeFirmware.Percentage.ToString() + "%";
                    Thread.Sleep(1);
                }
                while (fwLength >= 60);

                if (fwLength > 0)
                {
                    // The tail reuses the last chunk's buffer, so the bytes after the tail still
                    // hold earlier data, while the declared length is just the tail size.
                    Array.Copy(fwData, idx, Buffer, 0, fwLength);
                    retVal = SendUpgradeCommand(UpgradeCommand.UPGRADE_WRITE_RECOVER, Buffer, Convert.ToByte(fwLength));

                    idx += fwLength;
                    var percentComplete = Convert.ToByte(Math.Floor(((double)idx / (double)firmwareLen) * 100));
                    charger.UpgradeFirmware.Percentage = percentComplete;
                    charger.UpgradeFirmware.DebugMessage = "Write Recover area: " + charger.UpgradeFirmware.Percentage.ToString() + "%";
                }

                Thread.Sleep(500);
                charger.UpgradeFirmware.DebugMessage = "Check the checksum and size";
                
                //Check CheckSum. If pass to over write code in the application page. otherwise erase the recover area.
                retVal = SendUpgradeCommand(UpgradeCommand.UPGRADE_GET_FW_INFO, Buffer, 0);
                // The GET_FW_INFO reply stores the board's checksum in boardCheckSum through
                // UpgradeInfoParser.
                if (retVal == UpgradeCommand.UPGRADE_UNKNOWN)
                {
                    ResetUpgrade();
                    return false;
                }

                charger.UpgradeFirmware.DebugMessage = "Validate Checksum";

                // A mismatch erases the recover area again and resets the board through
                // ResetUpgrade; this path always returns false.
                if (boardCheckSum == checkSum)
                {
                    charger.UpgradeFirmware.DebugMessage = "Check sum is OK, ready to reset the system...";
                }
                else if (boardCheckSum != checkSum)
                {
                    charger.UpgradeFirmware.DebugMessage = "Check sum is inconsistent!";
                    retVal = SendUpgradeCommand(UpgradeCommand.UPGRADE_ERASE_RECOVER, Buffer, 0);
                    if (retVal == UpgradeCommand.UPGRADE_UNKNOWN)
                    {
                        ResetUpgrade();
                        return false;
                    }
                    ResetUpgrade();
                    return false;
                }

                Thread.Sleep(500);

                byte[] cmdDataBuffer = new byte[2];
                SetData(HidSet.CMD_90_CLEAR_WIFI_CHIP, cmdDataBuffer);

                Thread.Sleep(1000);

                //Reset the controller after write code in the application page completely.
                byte[] patch = new byte[1] { 0x00 };
                SetData(HidSet.CMD_08_RESET_BOARD, patch);
                // Progress is set to 100 and InProgress is cleared only after the reset command
                // has been issued.
                charger.UpgradeFirmware.Percentage = 100;
                charger.UpgradeFirmware.DebugMessage = "Finish upgrading firmware";
                charger.UpgradeFirmware.InProgress = false;
                // Waits 10 seconds before searching for the device again, then lets polling
                // resume.
                Thread.Sleep(10000);
                FindTheHid();

                getStatusTimerWait.Set();
            }
            catch (Exception)
            {
                charger.UpgradeFirmware.InProgress = false;
                getStatusTimerWait.Set();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds every byte into a byte accumulator; C# arithmetic is unchecked by default, so the
        /// sum wraps modulo 256.
        /// </summary>
        private byte CalculateChecksum(byte [] dataToCalculate)
        {
            byte cksum = 0;
            for (int ix = 0; ix < dataToCalculate.Length; ++ix)
            {
                cksum += dataToCalculate[ix];
            }
            return cksum;
        }

        /// <summary>
        /// Clears InProgress first, because SetData refuses every command while it is set, then
        /// sends the reset command with one zero byte, waits 10 seconds, reopens the device and
        /// resumes polling. Status is left as the failing step set it.
        /// </summary>
        private void ResetUpgrade()
        {
            charger.UpgradeFirmware.InProgress = false;
            charger.UpgradeFirmware.Percentage = 0;
            Thread.Sleep(1000);
            byte[] patch = new byte[1];
            SetData(HidSet.CMD_08_RESET_BOARD, patch);
            Thread.Sleep(10000);
            FindTheHid();
            getStatusTimerWait.Set();
            // Polling is started again only if the current thread is no longer running.
            if (!getStatusTimer.IsAlive)
            {
                getStatusTimerEnable = true;
                getStatusTimer.Start();
            }
        }

        /// <summary>
        /// Accepts letters and digits, exactly one hyphen, then letters and digits, and either side
        /// may be empty: "AB12-34CD" and "-" pass, "AB12 34" fails. The battery serial is a fixed
        /// 19-byte slice that is not trimmed, so padding such as NUL makes it fail.
        /// </summary>
        private bool CheckSerialNumber(string serial)
        {
            bool IsMatch = false;
            System.Text.RegularExpressions.Regex r;
            r = new System.Text.RegularExpressions.Regex("^[a-zA-Z0-9]*-[a-zA-Z0-9]*$");

            if (r.IsMatch(serial)) 
            { 
                IsMatch = true; 
            }

            return IsMatch;
        }
    }
}
