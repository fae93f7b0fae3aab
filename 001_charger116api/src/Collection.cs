/*
 * Keeps the list of connected chargers and rescans it when asked, or, with automatic detection on,
 * when Windows reports a matching Plug and Play change. Every rescan calls Dev.Installation under
 * the static _devicesKey lock. Dev.Installation returns and refills one static list that every
 * Collection points at, and the devices property hands callers a copy of it.
 */
using System;
using System.Management;
using System.Collections.Generic;

namespace charger_116_api
{
    public class Collection
    {
        ManagementEventWatcher watcher;
        libraries winapi;
        bool AutoTrigger;

        private List<Dev> _devices;
        // Guards the static device list, which every Collection shares and refills.
        static readonly object _devicesKey = new object();
        public Collection(bool AutoDetection)
        {
            winapi = new libraries();
            AutoTrigger = AutoDetection;
            lock (_devicesKey)
            {
                _devices = charger_116_api.Dev.Installation(winapi);
            }

            try
            {
                if (AutoTrigger)
                {
                    
                    // WMI checks every 2 seconds for Win32_PnPEntity creation, deletion and
                    // modification. If starting the watcher throws, it is stopped, and the
                    // Collection works without automatic rescans.
                    WqlEventQuery query = new WqlEventQuery("SELECT * FROM __InstanceOperationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'");
                    watcher = new ManagementEventWatcher(query);
                    watcher.EventArrived += new EventArrivedEventHandler(USB_Change);
                    watcher.Start();
                }
               
            }
            catch (Exception )
            {
                if (watcher != null)
                {
                    watcher.Stop();
                }
            }
           
        }

        /// <summary>
        /// Runs on a WMI thread; the refill holds the device lock, and callers hold copies.
        /// </summary>
        public void USB_Change(object sender, EventArrivedEventArgs e)
        {
            try
            {
                ManagementBaseObject obj = (ManagementBaseObject)e.NewEvent["TargetInstance"];

                String[] usbPNPDeviceIDs = (String[])obj["HardwareID"];
                // The second HardwareID entry is parsed. For HID\VID_0483&PID_0024&Col01, the
                // middle part gives VID 0x0483 and PID 0x0024, and collection 1 read as decimal.
                // Dev.Match compares that collection number with Dev.Usage. Entries with fewer
                // parts throw, and the catch ignores them.
                String hwid = usbPNPDeviceIDs[1];

                String temp;
                ushort tempVID, tempPID, tempUsage;

                //HID\VID_04D8&PID_00D9&Col01
                temp = hwid.Split('\\')[1];

                tempVID = Convert.ToUInt16(temp.Split('&')[0].Split('_')[1], 16);
                tempPID = Convert.ToUInt16(temp.Split('&')[1].Split('_')[1], 16);
                tempUsage = Convert.ToUInt16(temp.Split('&')[2].Replace("Col", ""), 10);

                if (Dev.Match(tempVID, tempPID, tempUsage))
                {
                    lock (_devicesKey)
                    {
                        if (_devices != null)
                        {
                            // Dev objects dropped by the rescan close their HID handles only when
                            // their finalizers run.
                            _devices.Clear();
                            _devices = charger_116_api.Dev.Installation(winapi);
                        }
                    }
                }

            }
            catch (Exception)
            {
                
            }
           
        }
        ~Collection()
        {
            if (watcher != null)
            {
                watcher.Stop();
            }
        }

        /// <summary>
        /// Does nothing when automatic detection is on, which leaves rescans to USB_Change.
        /// </summary>
        public void ResetDevice()
        {
            if (!AutoTrigger)
            {
                lock (_devicesKey)
                {
                    if (_devices != null)
                    {
                        _devices.Clear();
                        _devices = charger_116_api.Dev.Installation(winapi);
                    }
                }
            }
        }



        /// <summary>
        /// A copy of the static list shared by every Collection, which any rescan refills in place.
        /// </summary>
        public List<Dev> devices
        {
            get
            {
                lock (_devicesKey)
                {
                    return new List<Dev>(_devices);
                }
            }

        }

    }//Collection

}//namespace
