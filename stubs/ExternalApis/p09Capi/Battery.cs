// Stand-in for p09Capi.Battery (the batteries of a UPS kit in the vendor API, a device host, not
// served). Only the members ClientAP reads; with no device behind it, the list is empty.
using System;
using System.Collections.Generic;

namespace p09Capi
{
    public class Battery
    {
        public List<info> batteries = new List<info>();

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// One battery as the device reports it.
        /// </summary>
        public class info
        {
            public Data data;
        }

        /// <summary>
        /// Raw battery values: capacities in mAh, voltages in mV, current in mA, temperature in
        /// 0.1 K, the manufacture date in the smart-battery packed form, GaugeStatus its status bits.
        /// </summary>
        public struct Data
        {
            public byte reportID;
            public char[] Serialnumber;
            public UInt16 DesignCapacity;
            public UInt16 DesignVoltage;
            public UInt16 ManufactureDate;
            public UInt16 Cyclecount;
            public UInt16 FullChargeCapacity;
            public UInt16 RemainingCapacity;
            public UInt16 Remainpercent;
            public Int16 Current;
            public UInt16 Voltage;
            public UInt16 Temperature;
            public UInt16 GaugeStatus;
        }
    }
}
