using System;

namespace UPowerPro43_api
{
    /// <summary>
    /// Data for one battery slot, mostly raw 16-bit smart-battery register values. Scaling is left
    /// to the consumer.
    /// </summary>
    public class BatteryInfo
    {
        public byte Present { get; set; }	            //The slot battery present flag
        public byte BatteryIndex { get; set; }          //The slot battery number
        /// <summary>
        /// The units of the capacity fields depend on BIT7 of this mode word. For example, a
        /// RemainingCapacity of 250 is 2500 mAh when BIT7 = 0 and 250 mAh when BIT7 = 1.
        /// </summary>
        public UInt16 BatteryMode { get; set; }		    //Battery mode,  BIT7 - CAPACITY_MODE   (1 = 1mAh or 10mWh, 0 = 10 mAh or 100 mWh) BIT8 - CHARGE_CONTROLLER ( 1 = present
        //                                                                    BIT9 - PRIMARY_BATTERY (1 = primary battery support high voltage, 0 = normal battery) BIT13 - CONDITION_FLAG (1 = ok; 0 = need maintenance)
        public UInt16 Temperature { get; set; }		    //Battery temperature, register 0x08
        public UInt16 Voltage { get; set; }			    //Battery voltage,  register 0x09
        /// <summary>
        /// Signed, so a negative value can represent current flowing out of the pack.
        /// </summary>
        public Int16 Current { get; set; }			    //Battery current,  register 0x0A
        public Int16 AverageCurrent { get; set; }	    //Battery average current,  register 0x0B
        public UInt16 RemainPercentage { get; set; }	//Battery remain percentage, register 0x0D
        public UInt16 RemainingCapacity { get; set; }	//Battery remain capacity, register 0x0F
        public UInt16 FullChargeCapacity { get; set; }	//Battery full charge capacity, register 0x10
        public UInt16 AverageTimeToEmpty { get; set; }	//Battery, average time to empty, register 0x12
        public UInt16 AverageTimeToFull { get; set; }	//Battery, average time to full, register 0x13
        public UInt16 ChargingCurrent { get; set; }		//Battery, charging current, regsiter 0x14
        public UInt16 ChargingVoltage { get; set; }		//Battery, charging voltage, register 0x15
        public UInt16 GaugeStatus { get; set; }		    //Battery gauge status,  register 0x16
        public UInt16 Cyclecount { get; set; }		    //Battery cycle count,  register 0x17
        public UInt16 DesignCapacity { get; set; }		//Battery design capacity, register 0x18
        public UInt16 DesignVoltage { get; set; }		//Battery design voltage,  register 0x19
        public UInt16 ManufactureDate { get; set; }		//Battery manufacture date,  register 0x1B
        public string Serialnumber { get; set; }		//Battery serial number, register 0x1C
        /// <summary>
        /// Same bit layout as Constant.BatteryStatus. Cast it to test the Present, Charging and
        /// pack-size flags.
        /// </summary>
        public byte Status { get; set; }

        // data flash parameter
        public UInt16 CellVoltage1 { get; set; } // keep past 4 digit as integer //Register 0x3f
        public UInt16 CellVoltage2 { get; set; } // keep past 4 digit as integer	//Register 0x3e
        public UInt16 CellVoltage3 { get; set; } // keep past 4 digit as integer	//Register 0x3d
        public UInt16 CellVoltage4 { get; set; } // keep past 4 digit as integer	//Register 0x3c
        public byte Step { get; set; }						//Register 0x3b BIT0-Underload BIT1-CV BIT2-CC BIT3-Precharge
        public byte Ready { get; set; }                     //Ready flag
        public UInt16 LogIndex { get; set; } //Register 0x3a for install myself
        public string FullyChargeDate { get; set; }			// just for install myself

        // added new flash command
        //0x60
        public UInt16 FCC_threshol { get; set; }
        public UInt16 FCC_backup { get; set; }				//  0x62
        public UInt16 CycleCountThreshold { get; set; }	//64
        public UInt16 LifetimeMaxPackVoltage { get; set; }	//66
        public UInt16 LifetimeMinPackVoltage { get; set; }  // 68
        /// <summary>
        /// Signed, like Current, so lifetime extremes can be negative.
        /// </summary>
        public Int16 LifetimeMaxCurrent { get; set; }
        public Int16 LifetimeMinCurrent { get; set; }
        public UInt16 smbLEDBlink { get; set; }	//0x72
        public UInt16 FullChargeVoltage { get; set; }		//0x75
        public UInt16 DateRecord { get; set; }			//0x7d
        public UInt16 TimerRecord { get; set; }			//0x7f
        public UInt16 BatteryFrstUseTime { get; set; }	//0x81
        public UInt16 PackMode { get; set; }			//0x83
        /// <summary>
        /// These three bools repeat bits 5 to 7 of Status (Standard 0x20, XL 0x40, XXL 0x80). Keep
        /// them in step if either one changes.
        /// </summary>
        public bool Standard { get; set; }				// BIT5 - Standard battery pack present
        public bool XL { get; set; }				// BIT6 - XL battery pack present
        public bool XXL { get; set; }				// BIT7 - XXL battery pack present
        /// <summary>
        /// Not created by this class, so it stays null until it is assigned.
        /// </summary>
        public BatteryErrorStatus ErrorStatus { get; set; }
    }
}
