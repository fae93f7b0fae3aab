/*
 * Describes the charger by its USB vendor and product IDs and its HID usage page and usage, and
 * builds one Dev for each HID interface that matches all four. Each Dev passes its handle values
 * to a Func and an Upgrade and closes the handles when it is finalized.
 */
using System;
using System.Management;
using System.Collections.Generic;

namespace charger_116_api
{
    public  class Dev
    {
        //Parameter of device 
        public static ushort VID = Convert.ToUInt16("0483",16);
        public static ushort PID = Convert.ToUInt16("0024", 16);
        static ushort UsagePage = Convert.ToUInt16("ffff", 16);
        static ushort Usage = Convert.ToUInt16("0001", 16);

        common.HIDDeviceHandle devHandle;
        public Func func;
        public Upgrade upgrade;

        private static List<Dev> _instances;

        /// <summary>
        /// Returns the same static list on every call, emptied and refilled, so references handed
        /// out earlier see the new contents. Interfaces with the right IDs but another usage page
        /// or usage have their handles closed at once.
        /// </summary>
        public static List<Dev> Installation(libraries winapi)
        {
            if (_instances == null)
            {
                _instances = new List<Dev>();
            }
            else
            {
                _instances.Clear();
            }

            List<common.DetialHIDInfo> results = new List<common.DetialHIDInfo>();
            try
            {
                common.FindOutAllHidDevice(winapi,out results,VID,PID);
            }
            catch (DllNotFoundException)
            {
                // No hid.dll/setupapi.dll (not Windows): no charger is found.
            }

            foreach(common.DetialHIDInfo info in results)
            {
                if (info.usagepage == UsagePage && info.usage == Usage)
                {
                    _instances.Add(new Dev(new common.HIDDeviceHandle { DevPath = info.DevPath, WriteDeviceHandle = info.WriteDeviceHandle, ReadDeviceHandle = info.ReadDeviceHandle, hwid = info.hwid, api = winapi }));

                }
                else
                {
                    common.CloseHidDevice(new common.HIDDeviceHandle { DevPath = info.DevPath, WriteDeviceHandle = info.WriteDeviceHandle, ReadDeviceHandle = info.ReadDeviceHandle, hwid = info.hwid, api = winapi });
                }

            }
            return _instances;
        }


        /// <summary>
        /// Collection.USB_Change passes the collection number from the hardware ID as Usage, not
        /// the HID usage.
        /// </summary>
        public static bool Match(ushort VID, ushort PID, ushort Usage)
        {
            if (Dev.VID == VID && Dev.PID == PID && Usage == Dev.Usage)
            {
                return true; 
            }
            return false;
        }


        public Dev(common.HIDDeviceHandle devHandle)
        {
            this.devHandle = devHandle;
            func = new Func(this.devHandle);
            upgrade = new Upgrade(this.devHandle);
        }

        ~Dev()
        {
            common.CloseHidDevice(devHandle);
        }
    }
}
