/*
 * Holds a snapshot of charger state and settings as plain settable properties: version text,
 * temperatures, fan readings, three output channels, Wi-Fi and MQTT settings, operating modes,
 * enable switches and nested error and firmware upgrade records. No property validates, converts
 * or derives its value, so each one holds whatever a caller last assigned. Until assigned, bools
 * read false, numbers zero and strings null.
 */
using System;

namespace UPowerPro43_api
{
    public class ChargerInfo
    {
        //System Version
        public string ProjectName { get; set; }
        public string ProjectVersion { get; set; }
        public string SerialNumber { get; set; }

        //System Temperature
        public double BoardTemperature { get; set; }
        public double MCUTemperature { get; set; }

        //DC Fan
        public bool AutoFan { get; set; }
        /// <summary>
        /// Raw 16-bit fan speeds are kept apart from the byte percentages below, and nothing here
        /// keeps the two in step.
        /// </summary>
        public UInt16 FanSpeed1 { get; set; }
        public UInt16 FanSpeed2 { get; set; }
        public byte FanSpeed1Percent { get; set; }
        public byte FanSpeed2Percent { get; set; }

        //Status Output1~3
        public bool Ch1ConnectStatus { get; set; }
        public bool Ch2ConnectStatus { get; set; }
        public bool Ch3ConnectStatus { get; set; }
        /// <summary>
        /// Voltage selections are unsigned integer values, while the measured Ch1Voltage to
        /// Ch3Voltage below are doubles.
        /// </summary>
        public UInt16 Ch1VoltageSelect { get; set; }
        public UInt16 Ch2VoltageSelect { get; set; }
        public UInt16 Ch3VoltageSelect { get; set; }
        public double Ch1Voltage { get; set; }
        public double Ch2Voltage { get; set; }
        public double Ch3Voltage { get; set; }
        public double Ch1Current { get; set; }
        public double Ch2Current { get; set; }
        public double Ch3Current { get; set; }
        /// <summary>
        /// Power is its own property, not computed from the voltage and current properties, so all
        /// three must be set separately.
        /// </summary>
        public double Ch1Power { get; set; }
        public double Ch2Power { get; set; }
        public double Ch3Power { get; set; }

        public UInt16 ACPluginStatus { get; set; }
        /// <summary>
        /// Four per-output charge currents plus a total that is stored on its own rather than
        /// summed from the four.
        /// </summary>
        public double ChargeCurrentOut1 { get; set; }
        public double ChargeCurrentOut2 { get; set; }
        public double ChargeCurrentOut3 { get; set; }
        public double ChargeCurrentOut4 { get; set; }
        public double ChargeCurrentOutTotal { get; set; }
        public UInt16 DummyLoad1 { get; set; }
        public UInt16 DummyLoad2 { get; set; }

        public string WifiVersion { get; set; }
        public string WifiSsid { get; set; }
        public string WifiPassword { get; set; }
        public string WifiSecurityMode { get; set; }
        public string WifiIP { get; set; }
        public string WifiSignal { get; set; }
        public byte WifiConnectStatus { get;set;}
        public byte WifiMode { get; set; }
        public string WifiMac { get; set; }

        //Mqtt setting
        public string MqttServerIP { get; set; }
        /// <summary>
        /// The port is held as text, not as a number.
        /// </summary>
        public string MqttServerPort { get; set; }
        public string MqttTopic { get; set; }
        //uPower SCAN flag for  MQTT Client Status,0: uninitialized or in progress 1: success     2: error(Error in MQTT connect)  3: error(Error in MQTT subscribe)  4: error (Unexpected)
        public byte MqttConnectStatus { get; set; }

        /// <summary>
        /// The three mode properties use the Constant enums, where 0 means Charger, Charger and
        /// NormalCharge respectively; DischargeMode is a raw byte with no enum.
        /// </summary>
        public Constant.OperationMode OperationMode { get; set; }
        public Constant.NormalMode NormalMode { get; set; }
        public Constant.ChargeMode ChargeMode { get; set; }
        public byte DischargeMode { get; set; }

        //Setting, DC Emulation
        public bool ACPluginEnable { get; set; }
        public bool ShuntEnable { get; set; }
        public bool WifiReportEnable { get; set; }
        public bool ChargeModeEnable { get; set; }
        public bool DischargeModeEnable { get; set; }
        public bool FastChargeEnable { get; set; }

        public bool ProtectEnable { get; set; }
        public bool BuzzerEnable { get; set; }
        public bool OverPowerEnable { get; set; }
        public bool OverCurrentEnable { get; set; }
        public bool OverUnderVoltageEnable { get; set; }
        public bool BatteryLowPowerEnable { get; set; }

        /// <summary>
        /// Both nested records stay null until assigned, since neither property has an initializer.
        /// </summary>
        public BoardErrorStatus ErrorStatus { get; set; }
        public UpgradeFirmwareStatus UpgradeFirmware { get; set; }
    }
}
