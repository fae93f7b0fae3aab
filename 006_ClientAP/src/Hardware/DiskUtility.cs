/*
 * Reads disk data through WMI and rates disk health. getInfoOfDisk builds one DiskInfo per drive,
 * then fills in serial numbers, failure-predict flags and raw SMART attribute records from further
 * queries, matching their results to drives only by position. The HealthDisk subclasses turn those
 * attributes into a health percentage, or -1 when the needed data is absent. getDiskSpeedViaWMI
 * reads the raw _Total disk byte counters. A static flag turns getInfoOfDisk into a no-op after
 * its first failure.
 */
using System;
using System.Collections.Generic;
using System.Management;
using valderen.Dravonix;

namespace ClientAP.Hardware
{
    public static class DiskUtility
    {
        /// <summary>
        /// Static and cleared nowhere in this class, so once any getInfoOfDisk call fails, every
        /// later call returns an empty list.
        /// </summary>
        static bool GetDiskInfoException = false;
        public enum DeviceModel
        {
             UNKNOWN = 0,
             SSD = 1,
        }

        /// <summary>
        /// The base implementation returns 0; subclasses override Algorithm with their own formula.
        /// </summary>
        public class HealthDisk
        {
            public virtual float Algorithm(DiskInfo source)
            {
                return 0;
            }
        }

        public class UnknownDisk : HealthDisk
        {   
            public override float Algorithm(DiskInfo source)
            {
                // Only attribute ids 1, 5 and 196 count: their worst values sum into total and
                // their current values into current.
                float health = -1;                
                int total;
                int current;
                total = 0;
                current = 0;
                foreach (KeyValuePair<int, AttributesOfSMART> pair in source.Attributes)
                {
                    int key = pair.Key;
                    switch (key)
                    {
                        case 1:
                        case 5:
                        case 196:
                            total += pair.Value.worst;
                            current += pair.Value.current;
                            break;
                        default:
                            break;
                    }
                }
                // When none of those ids is present, total stays 0 and -1 is returned, which also
                // avoids a division by zero.
                if (total > 0)
                {
                    // Integer division truncates before the float conversion. For example, current
                    // 199 and total 250 give 19900 / 250 = 79, not 79.6.
                    health = (current * 100) / total;
                }
                return health;
            }
        }

        public class TranscendSSD : HealthDisk
        {
            public override float Algorithm(DiskInfo source)
            {
                // Uses only ids 167 and 168, reading their raw data values; -1 stays when either
                // value is missing or zero.
                float health = -1;
                float avg_erase = 0;
                float max_erase = 0;
                foreach (KeyValuePair<int, AttributesOfSMART> pair in source.Attributes)
                {
                    int key = pair.Key;
                    switch (key)
                    {
                        case 167:
                            avg_erase = pair.Value.data;
                            break;
                        case 168:
                            max_erase = pair.Value.data;
                            break;
                    }
                }

                if ((avg_erase > 0) && (max_erase > 0))
                {
                    // Example: avg 300 and max 1000 give (700 * 100) / 1000 = 70. When max is
                    // below avg, the result stays -1.
                    if (max_erase >= avg_erase)
                        health = ((max_erase - avg_erase) * 100) / max_erase;

                    if (Config.Instance.Data.ShowAdvanceMode)
                        RuntimeLog.Instance.Log(LogStatus.Default, String.Format("SSD erase count, avg: {0}, max: {1}.", avg_erase, max_erase));
                }
                return health;
            }
        }

        /// <summary>
        /// Returns SSD for any model name, including null.
        /// </summary>
        public static DeviceModel checkModel(string model_name)
        {
            return DeviceModel.SSD;
        }

        //get the information of harddisk
        public static void getInfoOfDisk(out List<DiskInfo> report)
        {
            // The out list is assigned before the try, so callers get an empty list, not null, on
            // an early return or a failure.
            report = new List<DiskInfo>();
            try
            {
                if (GetDiskInfoException)
                    return;

                int i = 0;
                using (var searcher = new ManagementObjectSearcher("Select * from Win32_DiskDrive"))
                {
                    foreach (ManagementObject wmi_HD in searcher.Get())
                    {
                        // This first query sets one entry per drive in enumeration order; every
                        // later query writes into report by position only.
                        report.Add(new DiskInfo() { Name = wmi_HD["Model"].ToString().Trim() });
                        i++;
                    }
                }

                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia"))
                {
                    i = 0;

                    foreach (ManagementObject wmi_HD in searcher.Get())
                    {
                        // Media without a serial number are skipped and do not advance i, so
                        // serials fill report entries in order.
                        if (wmi_HD["SerialNumber"] != null)
                        {
                            var info = report[i];
                            info.SerialNo = wmi_HD["SerialNumber"].ToString().Trim();
                            report[i] = info;

                            i++;
                        }
                    }
                }

                using (var searcher = new ManagementObjectSearcher("Select * from Win32_DiskDrive"))
                {
                    // The failure-predict classes live in the root\wmi namespace, so the scope is
                    // switched before the queries are set.
                    searcher.Scope = new ManagementScope(@"\root\wmi");
                    searcher.Query = new ObjectQuery("Select * from MSStorageDriver_FailurePredictStatus");
            
                    i = 0;
                    foreach (ManagementObject mdisks in searcher.Get())
                    {
                        var info = report[i];
                        // isOK is the inverse of PredictFailure.
                        info.isOK = !(bool)mdisks.Properties["PredictFailure"].Value;
                        report[i] = info;

                        i++;
                    }

                    searcher.Query = new ObjectQuery("Select * from MSStorageDriver_FailurePredictData");
            
                    i = 0;

                    foreach (ManagementObject mdisks in searcher.Get())
                    {
                        // Raw attributes are parsed only for drives marked OK, but i advances for
                        // every row so that positions stay aligned.
                        if (report[i].isOK)
                        {

                            byte[] bytes = (byte[])mdisks.Properties["VendorSpecific"].Value;

                            // The code reads 30 records of 12 bytes each, starting at offset 2:
                            // the id sits at +0, current at +3, worst at +4, and a 4-byte data
                            // value at +5. For j = 1, the id is at byte 14, current at 17, worst
                            // at 18, and data at 19 to 22. An id of 0 means an empty record.
                            for (int j = 0; j < 30; j++)
                            {
                                try
                                {
                                    int id = bytes[j * 12 + 2];

                                    if (id > 0)
                                    {
                                        int current = bytes[j * 12 + 5];
                                        int worst = bytes[j * 12 + 6];
                                        // BitConverter reads the four bytes in the machine's byte
                                        // order.
                                        int data = BitConverter.ToInt32(bytes, j * 12 + 7);

                                        report[i].Attributes.Add(id, new AttributesOfSMART() { current = current, worst = worst, data = data });
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A record that throws, such as one the Add call rejects, is
                                    // logged and skipped without stopping the remaining records.
                                    RuntimeLog.Instance.Exception("given key does not exist in attribute collection,", e);
                                }

                            }                            
                        }

                        i++;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure outside the per-record try ends the whole call, leaves report with
                // whatever it held so far, and disables later calls.
                RuntimeLog.Instance.Exception("getInfoOfDisk error", e);
                GetDiskInfoException = true;
            }
        }
        
        /// <summary>
        /// Returns 0 for both values when the query fails or no _Total row exists. The values are
        /// the raw counter data that WMI returns, without conversion.
        /// </summary>
        public static void getDiskSpeedViaWMI(out UInt64 read_bytes, out UInt64 write_bytes)
        {
            UInt64 diskRead = 0;
            UInt64 diskWrite = 0;

            try
            {
                System.Management.ManagementObjectSearcher MOS = new System.Management.ManagementObjectSearcher
                ("SELECT Name, AvgDiskBytesPerRead, AvgDiskBytesPerWrite\r\n" +
                      " FROM Win32_PerfRawData_PerfDisk_PhysicalDisk ");

                foreach (ManagementObject mo in MOS.Get())
                {
                    // Only the _Total row is used, and the loop stops once it is found.
                    if ((mo.Properties["Name"].Value != null) && (mo.Properties["Name"].Value.ToString().CompareTo("_Total") == 0))
                    {
                        diskRead = (UInt64)mo.Properties["AvgDiskBytesPerRead"].Value;
                        diskWrite = (UInt64)mo.Properties["AvgDiskBytesPerWrite"].Value;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("get Disk speed error", e);
            }

            read_bytes = diskRead;
            write_bytes = diskWrite;
        }
    }
}
