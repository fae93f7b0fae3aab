/*
 * Payload that bundles computers, batteries, cycle records and usage averages for a registration
 * upload.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace valderen.Dravonix.Model
{
    [DataContract()]
    public class RegistrationUploadData
    {
        [DataMember()]
        public string UploadUUID { get; set; }

        [DataMember()]
        public string ServerVersion { get; set; }

        [DataMember()]
        public string ManagerVersion { get; set; }

        [DataMember()]
        public long DBSize { get; set; }

        [DataMember()]
        public DateTime CreateTime { get; set; }

        [DataMember()]
        public List<ComputerInfo> AllComputer { get; set; }

        [DataMember()]
        public List<BatteryInfo> AllBattery { get; set; }

        [DataMember()]
        public List<BatteryCycle> AllBatteryCycle { get; set; }

        [DataMember()]
        public double AvgComputerUseDay { get; set; }

        [DataMember()]
        public double AvgBatteryUseDay { get; set; }

        [DataMember()]
        public double AvgBatteryCycle { get; set; }

        [DataMember()]
        public double AvgBatteryHealth { get; set; }

        public RegistrationUploadData()
        {
            // Each instance gets a fresh random GUID as its upload ID. Version strings start
            // empty, and the computer and battery lists start empty.
            UploadUUID = Guid.NewGuid().ToString();
            ServerVersion = string.Empty;
            ManagerVersion = string.Empty;
            AllComputer = new List<ComputerInfo>();
            AllBattery = new List<BatteryInfo>();
        }
    }
}
