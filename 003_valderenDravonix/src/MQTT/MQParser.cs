/*
 * Turns one status message into a ComputerInfo and its BatteryInfo list. Process sends XML reports
 * through ReportParse, which copies the server's stored records and attaches the new readings.
 * JSON reports go through ComputerParse, then BatteryParse, then EstimateTotalPower, which fills
 * computer totals from the battery readings. Any throw during Process sets Exception instead of
 * escaping. The small converters turn raw strings into numbers, units and enums, and most fall
 * back to 0, an empty string or a default value when input is missing or malformed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;

namespace valderen.Dravonix.MQTT
{
    /// <summary>
    /// Parses one status report (device JSON or ClientAP XML) into a computer and its batteries.
    /// A failure anywhere sets Exception instead of throwing, so callers must check that flag
    /// before using Computer or vBatteries.
    /// </summary>
    public class MQParser
    {
        /// <summary>
        /// Process sets this to true whenever any step throws, and no member of this class sets it
        /// back to false.
        /// </summary>
        public bool Exception { get; set; }
        public MQDeviceUnit Unit { get; set; }
        public ComputerInfo Computer { get; set; }
        public List<BatteryInfo> vBatteries { get; set; }
        public MQParser()
        {
            Unit = new MQDeviceUnit();
        }

        public void Process(string csMessage)
        {
            try
            {
                // ClientAP (ReportMQTask) publishes its DeviceHWMonitor as XML; devices publish
                // JSON.
                if (csMessage.StartsWith("<"))
                {
                    // XML reports return here, so the serial-number checks and EstimateTotalPower
                    // below run only for JSON. A null message throws at StartsWith and ends up in
                    // the catch.
                    ReportParse(csMessage);
                    return;
                }

                JObject MqttMsg = JObject.Parse(csMessage);
                // A missing "Batteries" key gives null, and BatteryParse then throws on Count. A
                // value that is not an array fails this cast. Either way the report is marked as
                // failed.
                JArray Batteries = (JArray)MqttMsg["Batteries"];
                // Assigning Computer before BatteryParse runs matters: PowerStatusConvert reads
                // Computer's status when it maps a battery's "Discharging".
                Computer = ComputerParse(MqttMsg);


                // A report without a serial number is rejected before any battery is parsed.
                if (string.IsNullOrEmpty(Computer.ComputerSN))
                {
                    throw new ArgumentNullException("ComputerSN");
                }
                vBatteries = BatteryParse(Batteries, Computer.ComputerID);
                foreach (var item in vBatteries)
                {
                    if (item.IsValid() == false)
                    {
                        // One battery that fails IsValid rejects the whole report, not just that
                        // battery.
                        throw new ArgumentNullException("BatterySN");
                    }
                }

                EstimateTotalPower(Computer, vBatteries);

            }
            catch (Exception ex)
            {
                // Only the log line depends on advanced mode. The flag is set either way.
                if (Config.Instance.Data.ShowAdvanceMode)
                    RuntimeLog.Instance.Exception("MQ parser read error,", ex);
                Exception = true;
            }
        }
        /// <summary>
        /// The report carries the IDs the server gave at registration and no serial numbers, so
        /// the computer and batteries are copied from the server's records and take the readings.
        /// </summary>
        void ReportParse(string csMessage)
        {
            XmlSerializer xmlSerial = new XmlSerializer(typeof(DeviceHWMonitor));
            // The XML must match the DeviceHWMonitor layout; otherwise Deserialize throws and the
            // report is marked as failed.
            DeviceHWMonitor report = (DeviceHWMonitor)xmlSerial.Deserialize(new StringReader(csMessage));

            List<int> vBatteryID = new List<int>();
            foreach (BatteryMonitor item in report.vBattery)
            {
                vBatteryID.Add(item.BatteryID);
            }
            // The server looks up both the computer and the batteries by the IDs carried in the
            // report.
            DeviceHWInfo info = DataManager.Instance.GetDeviceInfo(report.Computer.ComputerID, vBatteryID);
            // The count check rejects reports that name batteries the server does not know. A
            // returned battery whose ID is not in the report makes IndexOf below return -1, and
            // the indexer then throws.
            if (!info.IsValid() || info.vBattery.Count != report.vBattery.Count)
            {
                throw new ArgumentException("Unknown device of MQTT report");
            }

            // Works on a clone of the server's record, then attaches the reported readings as
            // LastMonitor.
            Computer = info.Computer.Clone();
            Computer.LastMonitor = report.Computer;
            vBatteries = new List<BatteryInfo>();
            foreach (BatteryInfo item in info.vBattery)
            {
                BatteryInfo battery = item.Clone();
                // Readings are paired by BatteryID, not by position, so the report's battery order
                // does not matter.
                battery.LastMonitor = report.vBattery[vBatteryID.IndexOf(item.BatteryID)];
                vBatteries.Add(battery);
            }
        }

        /// <summary>
        /// A missing key reads as an empty string, which leaves text fields empty and numeric
        /// fields 0 (ParseInt and ParseFloat return 0 on failure).
        /// </summary>
        ComputerInfo ComputerParse(JObject MQTTMessage)
        {
            ComputerInfo computerinfo = new ComputerInfo();

            computerinfo.ComputerSN = ReadAttribute(MQTTMessage, "Serial Number");
            computerinfo.ProductName = ReadAttribute(MQTTMessage, "Project Name");
            computerinfo.PlatformName = ReadAttribute(MQTTMessage, "PlatformName");
            computerinfo.LastMonitor.WLanSSID = ReadAttribute(MQTTMessage, "WIFI SSID");

            // Computer still holds the previous parse result here (null on a fresh parser), so
            // "Discharging" becomes UnCharge only if the last report said Charging.
            computerinfo.LastMonitor.PowerStatus = PowerStatusConvert(ReadAttribute(MQTTMessage, "AC"));
            computerinfo.LastMonitor.WLanSignal = ParseInt(ReadAttribute(MQTTMessage, "Signal"));
            computerinfo.ECVersion = ReadAttribute(MQTTMessage, "Version");
            computerinfo.NetworkIP = ReadAttribute(MQTTMessage, "IP");

            // If the build date parses, it goes in front of the raw version; otherwise only the
            // raw version is kept.
            computerinfo.BIOSVersion = ParseBiosVersion(ReadAttribute(MQTTMessage, "BIOSVersion"), ReadAttribute(MQTTMessage, "BIOSBuildDate"));
            computerinfo.LastMonitor.CpuUsage = ParseInt(ReadAttribute(MQTTMessage, "CpuUsage"));
            computerinfo.LastMonitor.NetworkUpSpeed = ParseInt(ReadAttribute(MQTTMessage, "NetworkSend"));
            computerinfo.LastMonitor.NetworkDownSpeed = ParseInt(ReadAttribute(MQTTMessage, "NetworkReceive"));
            computerinfo.LastMonitor.HardDiskReadSpeed = ParseInt(ReadAttribute(MQTTMessage, "DiskRead"));
            computerinfo.LastMonitor.HardDiskWriteSpeed = ParseInt(ReadAttribute(MQTTMessage, "DiskWrite"));
            computerinfo.LastMonitor.DiskHealth = ParseFloat(ReadAttribute(MQTTMessage, "DiskLifespan"));


            string csComputerName = ReadAttribute(MQTTMessage, "HostName");
            if (string.IsNullOrEmpty(csComputerName))
            {
                // With no HostName, the name becomes ProductName + "-" + ComputerSN. An empty
                // product name leaves a leading "-".
                csComputerName = computerinfo.ProductName + "-" + computerinfo.ComputerSN;
            }
            computerinfo.Name = csComputerName;
            computerinfo.ECSDKVersion = ReadAttribute(MQTTMessage, "SDKVersion");
            computerinfo.DravonixVersion = ReadAttribute(MQTTMessage, "DravonixVersion");
            computerinfo.WinAccountName = ReadAttribute(MQTTMessage, "Account");
            computerinfo.SetClientType(ProtocolType.MQTT);

            JToken jtoken = null;
            // Only a present key sets RemainTime. An unparsable value gives 0 hours, which lets
            // EstimateTotalPower compute its own estimate.
            if (MQTTMessage.TryGetValue("RemainHours", out jtoken))
            {
                computerinfo.LastMonitor.RemainTime=TimeSpan.FromHours((double)ParseFloat(jtoken.ToString()));
            }
            return computerinfo;
        }

        /// <summary>
        /// Each JSON element adds one BatteryInfo at the same index j, so the list keeps the
        /// report's order. Any element that is not an object throws at the cast.
        /// </summary>
        List<BatteryInfo> BatteryParse(JArray BatteriesObject,int iComputerID)
        {
            List< BatteryInfo> newlist = new List<BatteryInfo>();
            for (int j=0;j< BatteriesObject.Count;j++)
            {
                newlist.Add(new BatteryInfo());
                JObject Battery = (JObject)BatteriesObject[j];
                newlist[j].LastMonitor.PowerStatus = PowerStatusConvert(ReadAttribute(Battery, "Status"));
                newlist[j].LastMonitor.RemainCapacityInmAh= ParseInt(ReadAttribute(Battery, "RemainingCapacity"));
                // The raw value goes through ParseFloat, then TemperatureConvert. A missing value
                // stays 0, because the converter skips values that are not positive.
                newlist[j].LastMonitor.Temperature = TemperatureConvert(ParseFloat(ReadAttribute(Battery, "Temperature")));

                newlist[j].LastMonitor.Capacity= ParseInt(ReadAttribute(Battery, "Remainpercent"));
                newlist[j].ManufactureDate= ProcManufactureDate(ReadAttribute(Battery, "ManufactureDate"));
                newlist[j].DesignCapacityInmAh = ParseInt(ReadAttribute(Battery, "Designcapacity"));
                newlist[j].FullChargeCapacityInmAh = ParseInt(ReadAttribute(Battery, "FullChargeCapacity"));
                // Millivolts divided by 1000, e.g. 11400 becomes 11.4.
                newlist[j].LastMonitor.Voltage = VoltageConvert(ParseFloat(ReadAttribute(Battery, "Voltage")));
                newlist[j].BatterySN = ReadAttribute(Battery, "Serialnumber");
                newlist[j].LastMonitor.SlotID= ParseInt(ReadAttribute(Battery, "ID"));
                // The sign is flipped, so a reported negative current becomes positive.
                // EstimateTotalPower reads a positive total as draw.
                newlist[j].LastMonitor.Current = CurrentConvert(ReadAttribute(Battery, "Current"));
                newlist[j].Cycle=ParseInt(ReadAttribute(Battery, "Cyclecount"));
                newlist[j].DesignVoltage= VoltageConvert(ParseFloat(ReadAttribute(Battery, "DesignVoltage")));
                newlist[j].LastMonitor.ComputerID = iComputerID;

            }

            return newlist;
        }


        /// <summary>
        /// Sums the batteries into the computer's readings. A failure is logged and swallowed here,
        /// so it never sets Exception.
        /// </summary>
        void EstimateTotalPower(ComputerInfo Computer, List<BatteryInfo> vBatteries)
        {
            try
            {
                int iSize = vBatteries.Count;
                int totalRemainCapicity = 0;
                float totalBatteryPercent = 0;
                float totalCurrent = 0;
                float totalPower = 0;
                for (int i = 0; i < iSize; ++i)
                {
                    totalRemainCapicity += vBatteries[i].LastMonitor.RemainCapacityInmAh;
                    totalBatteryPercent += vBatteries[i].LastMonitor.Capacity;
                    totalCurrent += vBatteries[i].LastMonitor.Current;
                    // Current times voltage times 0.001 per battery, e.g. 1500 × 11.4 × 0.001 =
                    // 17.1, rounded to two decimals below.
                    totalPower += ((vBatteries[i].LastMonitor.Current * vBatteries[i].LastMonitor.Voltage) * 0.001f);
                }
                if (iSize == 0)
                {
                    Computer.LastMonitor.Capacity = 0;
                }
                if (iSize == 1)
                {
                    // One battery's percent is copied as-is. Zero batteries give 0 from the branch
                    // above.
                    Computer.LastMonitor.Capacity = (int)Math.Round(totalBatteryPercent, 0, MidpointRounding.AwayFromZero);
                }
                else if (iSize > 1)
                {
                    // The average is rounded away from zero, e.g. 80 and 65 give 72.5, which
                    // becomes 73.
                    Computer.LastMonitor.Capacity = (int)Math.Round(totalBatteryPercent / (float)iSize, 0, MidpointRounding.AwayFromZero);
                }
                Computer.LastMonitor.SumCurrent = totalCurrent;
                Computer.LastMonitor.SumConsumption = (float)Math.Round(totalPower, 2);

                // An estimate is made only while the net current is positive and no RemainHours
                // value was received (RemainTime still zero).
                if (totalCurrent > 0)
                {
                    var OldTime = Computer.LastMonitor.RemainTime;
                    if (OldTime.Ticks == 0)
                    {
                        // Remaining mAh divided by current gives hours, e.g. 3000 / 1500 = 2
                        // hours. The line below floors this to whole minutes (120).
                        var diff = TimeSpan.FromHours((totalRemainCapicity / totalCurrent));
                        Computer.LastMonitor.RemainTime = TimeSpan.FromMinutes(Math.Floor(diff.TotalMinutes));
                    }
                }
            }
            catch
            {
                RuntimeLog.Instance.Log(LogStatus.Exception, "EstimateTotalPower Error!");
            }
        }
        /// <summary>
        /// An absent key gives an empty string. A present token is returned as its ToString text,
        /// so a nested object comes back as JSON text.
        /// </summary>
        string ReadAttribute(JObject MQTTMessage, string csKeyword)
        {
            string retstr = string.Empty;
            JToken jtoken = null;
            if (MQTTMessage.TryGetValue(csKeyword, out jtoken))
            {
                retstr = jtoken.ToString();
            }
            return retstr;
        }

        /// <summary>
        /// Parses with the current culture's number format. On failure it returns 0, and logs only
        /// in advanced mode.
        /// </summary>
        float ParseFloat(string Msg)
        {
            float fval = 0;
            if (float.TryParse(Msg, out fval) == false)
            {
                if (Config.Instance.Data.ShowAdvanceMode)
                {
                    RuntimeLog.Instance.Log(LogStatus.Exception, Msg + " ParseFloat Fail!");
                }
            }
            return fval;
        }
        int ParseInt(string Msg)
        {
            int ival = 0;
            if (int.TryParse(Msg, out ival) == false)
            {
                if (Config.Instance.Data.ShowAdvanceMode)
                {
                    RuntimeLog.Instance.Log(LogStatus.Exception, Msg + " ParseInt Fail!");
                }
            }
            return ival;
        }

        string CheckIsNullOrEmpty(string Msg)
        {
            string csretstring = string.Empty;

            if (!string.IsNullOrEmpty(Msg))
            {
                csretstring = Msg;
            }

            return csretstring;
        }

        /// <summary>
        /// Maps status words to AdaptorStatus. "Plugin" counts as Charging, "Plugout" as
        /// Discharging, and any unknown word, including an empty one, gives Default.
        /// </summary>
        AdaptorStatus PowerStatusConvert(string strPowerStatus)
        {
            var PowerStatus = AdaptorStatus.Default;

            switch (strPowerStatus)
            {
                case "FullyCharged":
                    PowerStatus = AdaptorStatus.FullCharge;
                    break;
                case "Charging":
                    PowerStatus = AdaptorStatus.Charging;
                    break;
                case "Discharging":
                    if (Computer != null && Computer.LastMonitor.PowerStatus == AdaptorStatus.Charging)
                        PowerStatus = AdaptorStatus.UnCharge;
                    else
                        PowerStatus = AdaptorStatus.Discharging;
                    break;
                case "Plugin":
                    PowerStatus = AdaptorStatus.Charging;
                    break;
                case "Plugout":
                    PowerStatus = AdaptorStatus.Discharging;
                    break;
                default:
                    break;
            }

            return PowerStatus;
        }

        float CurrentConvert(string strCurrent)
        {
            float current = 0;

            if (float.TryParse(strCurrent, out current))
            {
                // An unparsable value returns 0 instead of a flipped number.
                return current * -1;
            }
            return 0;
        }

        /// <summary>
        /// The raw value is in tenths of a kelvin, e.g. 2981 becomes 298.1 − 273.15 = 24.95. Zero
        /// or negative input is returned unchanged.
        /// </summary>
        float TemperatureConvert(float fTemp)
        {
            //Convert Temperature from Kelvin to Celsius
            if (fTemp > 0)
                fTemp = fTemp / 10f - 273.15f;
            return fTemp;
        }

        float VoltageConvert(float fVoltage)
        {
            fVoltage /= 1000f;
            return fVoltage;
        }

        /// <summary>
        /// Unpacks a 16-bit packed date: bits 0–4 are the day, bits 5–8 the month, and bits 9–15
        /// the years after 1980. For example, 20687 gives day 15, month 6 and a year offset of 40.
        /// </summary>
        DateTime ProcManufactureDate(string csDate)
        {
            try
            {
                ushort val = ushort.Parse(csDate);
                int iDay = val & 31;
                int iMonth = (val >> 5) & 15;
                int iYear = ((val >> 9) & 127) + 1980;

                DateTime OutPut = new DateTime(iYear, iMonth, iDay);
                return OutPut;
            }
            catch (Exception ex)
            {
                if (Config.Instance.Data.ShowAdvanceMode)
                    RuntimeLog.Instance.Exception("Battery manufacture read error,", ex);
            }
            // Reached when parsing fails or a field is out of range (day or month 0 makes the
            // DateTime constructor throw). Callers get a default DateTime with zero ticks.
            return new DateTime();

        }

        string ParseBiosVersion(string csRawVersion, string csBuildDate)
        {
            DateTime internalDate = this.ConvertBiosBuildDate(csBuildDate);
            string retVersion = csRawVersion;
            if (internalDate.Ticks > 0)
            {
                // The date is written as year/month/day with no leading zeros, followed by a space
                // and the raw version when one exists.
                retVersion = internalDate.ToString("yyyy/M/d");
                if (!string.IsNullOrEmpty(csRawVersion))
                    retVersion += " " + csRawVersion;
            }
            return retVersion;
        }

        /// <summary>
        /// Accepts only the exact "MM/dd/yyyy" form. Null or any other text falls through to a
        /// default DateTime, which ParseBiosVersion reads as "no date" through its zero ticks.
        /// </summary>
        DateTime ConvertBiosBuildDate(string csDate)
        {
            try
            {
                return DateTime.ParseExact(csDate, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
            }
            return new DateTime();
        }
    }
}
