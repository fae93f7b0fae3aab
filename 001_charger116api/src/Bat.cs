/*
 * Polls a charger's HID interface for battery reports and keeps the latest decoded values for six
 * bays. StartGetBatteryInfo starts a timer that first fires after 100 ms and then every 300 ms.
 * Each tick takes the static _accessKey lock and runs GetBatteryRawData: GetReportHandle reopens
 * and checks the device, one input report is read, and batteryInfoParser decodes it into the entry
 * for the bay the report names and marks that bay readable. QueryBattery takes the same lock and
 * returns a copy of a bay's values only after a report for that bay has arrived while polling was
 * on. StopGetBatteryInfo disposes the timer and clears every readable flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace charger_116_api
{
    
    public class Bat
    {

      
        /// <summary>
        /// Static, so every Bat instance shares this one lock: the timer callbacks of several
        /// chargers run one at a time, and a query on one charger waits while another charger's
        /// device read is in progress.
        /// </summary>
        protected static readonly Object  _accessKey = new Object();

        private common.HIDDeviceHandle devHandle = new common.HIDDeviceHandle();

        private Hid _myHid = new Hid();
        private readonly DeviceManagement _myDeviceManagement = new DeviceManagement();
        /// <summary>
        /// _hidHandle and _deviceData are reopened by GetReportHandle on every poll.
        /// CloseCommunications closes them at the start of the next poll or after an empty read.
        /// </summary>
        private SafeFileHandle _hidHandle;
        private FileStream _deviceData;
        private String _hidUsage;

        /// <summary>
        /// Indexed by bay number 1 to 6. batteryInfoParser never sets element 0, so it stays false.
        /// The property returns the live array, not a copy.
        /// </summary>
        public bool[] AllowToGetBattery
        {
            get { return _AllowToGetBattery; } 
        }
        private bool[] _AllowToGetBattery = new  bool[7]; 

        /// <summary>
        /// Holds one bay's decoded report fields; batteryInfoParser writes every property from a
        /// fixed offset in the report.
        /// </summary>
        public class Variable
        {
            public byte Present
            {
                get ;
                set ;
            }

            public byte  batIndex
            {
                get;
                set;
            }
            public UInt16 BatteryMode
            {
                get ;
                set ;
            }
            public UInt16 Temperature
            {
                get ;
                set ;
            }
            public UInt16 Voltage
            {
                get ;
                set ;
            }
            public Int16 Current
            {
                get;
                set;
            }
            public Int16 AverageCurrent
            {
                get;
                set;
            }       
            public UInt16 Remainpercent
            {
                get;
                set;
            }
            public UInt16 RemainingCapacity
            {
                get;
                set;
            }
            public UInt16 FullChargeCapacity
            {
                get;
                set;
            }
            public UInt16 AverageTimeToEmpty
            {
                get;
                set;
            }
            public UInt16 AverageTimeToFull
            {
                get;
                set;
            }
            public UInt16 ChargingCurrent
            {
                get;
                set;
            }
            public UInt16 ChargingVoltage
            {
                get;
                set;
            }
            public UInt16 GaugeStatus
            {
                get;
                set;
            }
            public UInt16 Cyclecount
            {
                get;
                set;
            }
            public UInt16 DesignCapacity
            {
                get;
                set;
            }
            public UInt16 DesignVoltage
            {
                get;
                set;
            }
            public UInt16 ManufactureDate
            {
                get;
                set;
            }
            public String Serialnumber
            {
                get;
                set;
            }
            public byte Status
            {
                set;
                get;
            }
            /// <summary>
            /// Copies every property one by one, so the caller holds a snapshot that later timer
            /// writes to the shared entry cannot change.
            /// </summary>
            public Variable Clone()
            {
                
                    Variable copy = new Variable();
                    copy.Present = this.Present;
                    copy.batIndex=this.batIndex;
                    copy.BatteryMode=this.BatteryMode;
                    copy.Temperature = this.Temperature;
                    copy.Voltage = this.Voltage;
                    copy.Current=this.Current;
                    copy.AverageCurrent=this.AverageCurrent;
                    copy.Remainpercent=this.Remainpercent; 
                    copy.RemainingCapacity=this.RemainingCapacity;
                    copy.FullChargeCapacity=this.FullChargeCapacity;
                    copy.AverageTimeToEmpty=this.AverageTimeToEmpty;
                    copy.AverageTimeToFull=this.AverageTimeToFull;
                    copy.ChargingCurrent = this.ChargingCurrent;
                    copy.ChargingVoltage = this.ChargingVoltage;
                    copy.GaugeStatus=this.GaugeStatus;
                    copy.Cyclecount=this.Cyclecount;
                    copy.DesignCapacity=this.DesignCapacity;
                    copy.DesignVoltage=this.DesignVoltage;
                    copy.ManufactureDate=this.ManufactureDate;
                    copy.Serialnumber=this.Serialnumber;
                    copy.Status=this.Status;
                    return copy;           
            }            
            
        }
        /// <summary>
        /// Keys 1 to 6 are the bays. batteryInfoParser maps report index 0..5 to key 1..6 and only
        /// writes existing entries; it never adds or removes keys.
        /// </summary>
        public  Dictionary<int, Variable> battery = 
            new Dictionary<int, Variable>()
            {                
                {1,new Variable(){Present=(byte) 0}},
                {2,new Variable(){Present=(byte) 0}},
                {3,new Variable(){Present=(byte) 0}},
                {4,new Variable(){Present=(byte) 0}},
                {5,new Variable(){Present=(byte) 0}},
                {6,new Variable(){Present=(byte) 0}},
            };

        private System.Threading.Timer timer;
        private int timerTick = 300; // ms
        private bool timerIsOn = false;
        /// <summary>
        /// QueryBattery returns this same instance every time for a bay whose last report showed no
        /// battery. All its numbers are zero and Serialnumber is null.
        /// </summary>
        private Variable m_emptyBattery = new Variable();

        public Bat(common.HIDDeviceHandle devHandle)
        {
            this.devHandle = devHandle;
        }


        /// <summary>
        /// The check and the timer creation both sit under _accessKey, so two concurrent callers
        /// cannot both see timerIsOn as false and each create a timer.
        /// </summary>
        public void StartGetBatteryInfo()
        {
            lock (_accessKey)
            {
                //如果timer已經啟動就不->
                if (timerIsOn)
                    return;

                if (timerIsOn == false)
                {
                    //登記一個是否來令Thread的event供timer來呼叫
                    AutoResetEvent autoEvent = new AutoResetEvent(false);

                    //初始化一個timer
                    TimerCallback timerCallback = new TimerCallback(timerJob);
                    //設定timer先等待100ms後啟動，之後每300ms執行一次
                    timer = new System.Threading.Timer(timerCallback, autoEvent, 100, timerTick);

                    //將timer啟動及將利用Thread控制的旗標做設定
                    timerIsOn = true;
                }
            }
        }

        public void StopGetBatteryInfo()
        {
            lock (_accessKey)
            {
                //如果timer沒有啟動就不->

                if (!timerIsOn)
                    return;

                //如果timer已經啟動就設定將timer關閉並將利用Thread控制的旗標做設定
                if (timerIsOn == true)
                {
                    // Disposing the timer stops further ticks, but a callback may already be
                    // waiting on the lock. The flags are cleared inside the same locked block, and
                    // batteryInfoParser sets a flag only while timerIsOn is true, so such a late
                    // callback leaves every flag false.
                    timer.Dispose();
                    timerIsOn = false;

                    for (int i = 0; i < _AllowToGetBattery.Length; i++)
                    {
                        _AllowToGetBattery[i] = false;
                    }
                }
            }
         
        }

        /// <summary>
        /// Returns null when no report for that bay has arrived since polling started; index 0
        /// always gives null. Returns m_emptyBattery when the last report showed the bay empty, and
        /// otherwise a Clone of the bay's entry. An index outside 0..6 throws
        /// IndexOutOfRangeException from the flag array.
        /// </summary>
        public Variable QueryBattery(int index)
        {
            lock (_accessKey) //主執行緒會問使用者要資料
            {
                if (this._AllowToGetBattery[index])
                {
                    if (battery[index].Present == (byte)1)
                    {
                        return battery[index].Clone();
                    }
                    else
                    {
                        return m_emptyBattery;
                    }



                }
                else
                {
                    return null;  
                }

            }
        }


        /// <summary>
        /// Holding _accessKey for the whole poll stops QueryBattery from seeing an entry that is
        /// only half written.
        /// </summary>
        private void timerJob(object stateInfo)
        {

            lock (_accessKey)
            {
                GetBatteryRawData();
            }

        }

        //查詢電池資訊
        private void GetBatteryRawData()
        {

            byte[] inputReportBuffer = null;

            // Every exception is swallowed here, whether it comes from opening the device,
            // reading, or parsing a short report. A failed poll leaves the earlier values and
            // flags as they were, and the timer keeps running.
            try
            {
                Boolean success = GetReportHandle();

                if (success)
                {
                    // Get a report from the device
                    success = false;

                    // The buffer is sized to the device's InputReportByteLength. A zero-byte read
                    // counts as failure and closes the stream and handle; the next tick reopens
                    // them.
                    if (!(_hidHandle.IsInvalid) && (_myHid.Capabilities.InputReportByteLength > 0))
                    {
                        inputReportBuffer = new byte[_myHid.Capabilities.InputReportByteLength];
                        int NumberOfBytesRead = 0; 
                        NumberOfBytesRead = _myHid.GetInputReportViaInterruptDirect(_deviceData, inputReportBuffer);
                        if (NumberOfBytesRead > 0)
                        {
                            success = true;
                        }
                    }

                    if (!success)
                    {
                        CloseCommunications();
                    }
                    else
                    {
                            // After a successful read the handles stay open until GetReportHandle
                            // closes them at the start of the next tick.
                            batteryInfoParser(inputReportBuffer);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true only when DevPath opens, its attributes can be read, and its VendorID and
        /// ProductID equal Dev.VID and Dev.PID. It first closes whatever the previous poll left
        /// open. It opens the path with false to read attributes and capabilities, closes that
        /// handle, then reopens with true and wraps the new handle in _deviceData. Exceptions are
        /// rethrown to GetBatteryRawData.
        /// </summary>
        private Boolean GetReportHandle()
        {
                Boolean success = false;
                try
                {
                    CloseCommunications();

                    _hidHandle = _myHid.OpenHandle(devHandle.DevPath, false);

                    if (!(_hidHandle.IsInvalid))
                    {
                        _myHid.DeviceAttributes.Size = Marshal.SizeOf(_myHid.DeviceAttributes);
                        //嘗試看是否能跟裝置溝通
                        success = _myHid.GetAttributes(_hidHandle, ref _myHid.DeviceAttributes);
                        if (success)
                        {
                            success = false;
                            // A device at the same path that reports another VendorID or ProductID
                            // has its handle closed, and the poll fails.
                            if (_myHid.DeviceAttributes.VendorID == charger_116_api.Dev.VID && _myHid.DeviceAttributes.ProductID == charger_116_api.Dev.PID)
                            {
                                success = true;
                            }
                            else
                            {
                                _hidHandle.Close();
                            }

                        }
                        else
                        {
                            _hidHandle.Close();
                        }
                    }

                    if (success)
                    {
                        _myHid.Capabilities = _myHid.GetDeviceCapabilities(_hidHandle);
                        _hidUsage = _myHid.GetHidUsage(_myHid.Capabilities);


                        // Get the Input Report buffer size.
                        GetInputReportBufferSize();

                        _hidHandle.Close();

                        // Get a handle to the device for reading Input reports.
                        _hidHandle = _myHid.OpenHandle(devHandle.DevPath, true);

                        if (!(_hidHandle.IsInvalid))
                        {
                            if (_myHid.Capabilities.InputReportByteLength > 0)
                            {
                                Byte[] InputReportBuffer = new Byte[_myHid.Capabilities.InputReportByteLength];
                                // If InputReportByteLength is 0, no new stream is made, and
                                // GetBatteryRawData skips the read because it checks the same
                                // length.
                                _deviceData = new System.IO.FileStream(_hidHandle, System.IO.FileAccess.ReadWrite, InputReportBuffer.Length, false);
                            }

                            _myHid.FlushQueue(_hidHandle);

                        }
                    }
                    return success;
                }
                catch (Exception)
                {
                    throw;
                }
        }

        /// <summary>
        /// Decodes one input report. Byte 2 names the bay as 0 to 5; any other value is ignored and
        /// nothing changes. Words are read with BitConverter in host byte order: for example, bytes
        /// 7 and 8 of 0x10 and 0x27 give Voltage 0x2710 = 10000 on a little-endian host.
        /// </summary>
        private void batteryInfoParser(byte[] batInfo)
        {
            String s = String.Empty;
            byte bBatteryIndex = batInfo[2];

            if (bBatteryIndex >= 0 && bBatteryIndex <= 5)
            {
                // A report with index 2 updates battery[3], and later _AllowToGetBattery[3].
                bBatteryIndex++;
                // Bytes 3 and 4 are also the two bytes of BatteryMode, so a bay counts as empty
                // when both bytes of that word are zero.
                if ((batInfo[3] == 0) && (batInfo[4] == 0))
                {
                    //No battery  present
                    battery[bBatteryIndex].Present = (byte)0;
                }
                else
                {
                    battery[bBatteryIndex].Present = (byte)1;
                }

                // batIndex keeps the raw 0-based value from byte 2, which is one less than the
                // dictionary key.
                battery[bBatteryIndex].batIndex = batInfo[2];
                battery[bBatteryIndex].BatteryMode = BitConverter.ToUInt16(batInfo, 3);
                battery[bBatteryIndex].Temperature = BitConverter.ToUInt16(batInfo, 5);
                battery[bBatteryIndex].Voltage = BitConverter.ToUInt16(batInfo, 7);
                battery[bBatteryIndex].Current = BitConverter.ToInt16(batInfo, 9);
                battery[bBatteryIndex].AverageCurrent = BitConverter.ToInt16(batInfo, 11);
                battery[bBatteryIndex].Remainpercent = BitConverter.ToUInt16(batInfo, 13);
                battery[bBatteryIndex].RemainingCapacity = BitConverter.ToUInt16(batInfo, 15);
                battery[bBatteryIndex].FullChargeCapacity = BitConverter.ToUInt16(batInfo, 17);
                battery[bBatteryIndex].AverageTimeToEmpty = BitConverter.ToUInt16(batInfo, 19);
                battery[bBatteryIndex].AverageTimeToFull = BitConverter.ToUInt16(batInfo, 21);
                battery[bBatteryIndex].ChargingCurrent = BitConverter.ToUInt16(batInfo, 23);
                battery[bBatteryIndex].ChargingVoltage = BitConverter.ToUInt16(batInfo, 25);
                battery[bBatteryIndex].GaugeStatus = BitConverter.ToUInt16(batInfo, 27);
                battery[bBatteryIndex].Cyclecount = BitConverter.ToUInt16(batInfo, 31);
                battery[bBatteryIndex].DesignCapacity = BitConverter.ToUInt16(batInfo, 33);
                battery[bBatteryIndex].DesignVoltage = BitConverter.ToUInt16(batInfo, 35);
                battery[bBatteryIndex].ManufactureDate = BitConverter.ToUInt16(batInfo, 37);
                // Serialnumber is the 19 bytes at offsets 40 to 58 decoded as UTF-8, with any zero
                // bytes kept inside the string. Status is byte 60, so a report shorter than 61
                // bytes throws and the catch in GetBatteryRawData drops it; fields decoded before
                // that point stay written.
                battery[bBatteryIndex].Serialnumber = Encoding.UTF8.GetString(batInfo, 40, 19);               
                battery[bBatteryIndex].Status = batInfo[60];


                // The flag is set whether the bay is present or not, because QueryBattery uses
                // Present to choose between a clone and m_emptyBattery.
                if (timerIsOn)
                    _AllowToGetBattery[bBatteryIndex] = true;
                
            }      
            
        }
         

        /// <summary>
        /// Skips a null stream and a null or invalid handle, so it can run before the first open
        /// and again after an earlier close.
        /// </summary>
        private void CloseCommunications()
        {
            if (_deviceData != null)
            {
                _deviceData.Close();
            }

            if ((_hidHandle != null) && (!(_hidHandle.IsInvalid)))
            {
                _hidHandle.Close();
            }
        }

        /// <summary>
        /// Any exception goes back through GetReportHandle to the catch in GetBatteryRawData.
        /// </summary>
        private void GetInputReportBufferSize()
        {
            Int32 NumberOfInputBuffers = 0;

            try
            {
                // Get the number of input buffers.
                _myHid.GetNumberOfInputBuffers(_hidHandle, ref NumberOfInputBuffers);
            }
            catch (Exception)
            {

                throw;
            }
        }

        private void OnReadTimeout()
        {
            try
            {

                CloseCommunications();
            }

            catch (Exception)
            {

                throw;
            }
        }


    }
}
