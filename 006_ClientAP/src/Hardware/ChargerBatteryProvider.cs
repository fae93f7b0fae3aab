/*
 * Reads one battery slot of a charger box through the ChargerSdk calls. It fills the inherited
 * Info object with static data and the Monitor object with live readings. SetChargerID and SetLeft
 * must be called first, because every SDK call addresses the slot through GetDeviceID. Initial
 * checks whether a battery is present, then reads the serial number and the static fields. Capture
 * refreshes the live readings, and ReadChargeCycle flags a report when the cycle count changes.
 */
using System;
using System.Text;
using valderen.Dravonix;

namespace ClientAP.Hardware
{
    //充電盒上的電池
    public class ChargerBatteryProvider : VenusBatteryProvider
    {
        #region 變數
        /// <summary>
        /// Selects which of the charger box's two slots this provider reads; true adds one to the
        /// device ID.
        /// </summary>
        private bool m_bLeftBattery;
        private byte m_bChargerID;
        private string m_csGenBatSN = string.Empty;
        #endregion

        #region 設定
        public ChargerBatteryProvider()
        {
        }

        public void SetLeft(bool bLeft)
        {
            m_bLeftBattery = bLeft;
        }

        public void SetChargerID(byte ID)
        {
            m_bChargerID = ID;
        }

        public int ChargerID
        {
            get { return m_bChargerID; }
        }

        //每個充電盒有兩個槽位
        private ChargerSdk.DEVICE_ID GetDeviceID()
        {
            // Slots are numbered from 1 in pairs: charger 0 gives 1 (right) and 2 (left), and
            // charger 1 gives 3 and 4.
            return (ChargerSdk.DEVICE_ID)(m_bChargerID * 2 + Convert.ToByte(m_bLeftBattery) + 1);
        }
        #endregion

        #region 覆寫
        public override void Initial()
        {
            try
            {
                // CheckPlugStatus also writes Info.Status, which PostInitial checks, so it must
                // run before PostInitial.
                PlugStatus = CheckPlugStatus();
                if (PlugStatus != BatteryStatus.Present)
                    return;

                PostInitial(QuerySN());
            }
            catch (Exception e)
            {
                // Exceptions from the SDK calls are logged and swallowed, so Info keeps whatever
                // was filled before the failure.
                RuntimeLog.Instance.Exception("Charger battery initial error,", e);
            }
        }

        protected override void PostInitial(string csBatSN)
        {
            if (string.IsNullOrEmpty(csBatSN)) return;
            if (Info.Status != BatteryStatus.Present) return;

            // One scratch value is reused for each SDK read, so each field is copied out before
            // the next call overwrites it.
            ushort value = 0;
            CollectUtil.GetSDKHandle();
            Info.BatterySN = csBatSN;
            Info.Name = string.Empty;

            ChargerSdk.DEVICE_ID deviceID = GetDeviceID();
            ChargerSdk.valderenGetBatDesignCapacity(deviceID, ref value);
            Info.DesignCapacityInmAh = value;
            ChargerSdk.valderenGetBatDesignVoltage(deviceID, ref value);
            // The SDK reports voltage in millivolts, so 12600 becomes 12.6.
            Info.DesignVoltage = value / 1000f;
            ChargerSdk.valderenGetBatManufactureDate(deviceID, ref value);
            Info.ManufactureDate = CollectUtil.ConvertManufactureDate(value);

            ReadChargeCycle();
            Monitor.SlotID = Index;
        }

        protected override void ReadChargeCycle()
        {
            if (Info.Status != BatteryStatus.Present) return;

            // A change is reported only when a nonzero count was already stored, so the first read
            // after start (Cycle still 0) just records the count.
            int oldCycle = Info.Cycle;
            ChargerSdk.DEVICE_ID deviceID = GetDeviceID();
            ushort value = 0;
            ChargerSdk.valderenGetBatCycleCount(deviceID, ref value);
            Info.Cycle = value;

            //充電次數改變時, 更新FCC並回報
            if (oldCycle > 0 && oldCycle != Info.Cycle)
            {
                if (!NeedReport)
                    NeedReport = true;

                ChargerSdk.valderenGetBatFullChargeCapacity(deviceID, ref value);
                Info.CheckFCC(value);
                RuntimeLog.Instance.Log(LogStatus.Default, String.Format("Detect charge count changed, SN: {0}, count: {1}, FCC: {2}.", Info.BatterySN, Info.Cycle.ToString(), Info.FullChargeCapacityInmAh));
            }
        }

        public override void Capture()
        {
            if (Info.Status != BatteryStatus.Present) return;

            ushort value = 0;
            ushort fullWord = 65535;
            CollectUtil.GetSDKHandle();
            ChargerSdk.DEVICE_ID deviceID = GetDeviceID();

            ChargerSdk.valderenGetBatRelativeStateOfCharge(deviceID, ref value);
            Monitor.Capacity = value;

            ChargerSdk.valderenGetBatFullChargeCapacity(deviceID, ref value);
            Info.CheckFCC(value);

            ChargerSdk.valderenGetBatCurrent(deviceID, ref value);
            // The current register is a 16-bit two's-complement value. Values up to 32767 are
            // negated and treated as discharging, so 500 gives -500. Larger values go through
            // 65535 - (value - 1) to give the charging magnitude, so 65436 gives 100.
            if (value <= 32767)
            {
                Monitor.Current = value * -1f;
                Monitor.PowerStatus = AdaptorStatus.Discharging;
            }
            else
            {
                int current = fullWord - (value - 1);
                Monitor.Current = current;
                Monitor.PowerStatus = AdaptorStatus.Charging;
            }

            //電流很小時, 以充電盒的狀態為主
            if (Math.Abs(Monitor.Current) <= 10f)
                Monitor.PowerStatus = HardwareSampler.Venus.ChargerMonitor.PowerStatus;

            ChargerSdk.valderenGetBatVoltage(deviceID, ref value);
            Monitor.Voltage = value / 1000f;

            ChargerSdk.valderenGetBatTemperature(deviceID, ref value);
            // Temperature arrives in tenths of a kelvin, so 2981 gives 24.95 °C; a raw 0 is left
            // as 0 instead of being converted.
            float temperature = 0f;
            if (value > 0)
                temperature = value / 10f - 273.15f;
            Monitor.Temperature = temperature;

            ChargerSdk.valderenGetBatRemainingCapacity(deviceID, ref value);
            Monitor.RemainCapacityInmAh = value;
            Monitor.SlotID = Index;
        }

        protected override BatteryStatus CheckPlugStatus()
        {
            BatteryStatus status = BatteryStatus.Unknown;
            bool bExist = false;
            ChargerSdk.valderenGetBatDetect(GetDeviceID(), ref bExist);
            if (!bExist)
                status = BatteryStatus.Absent;
            else
                status = BatteryStatus.Present;

            // Info.Status is updated on every check, and it gates PostInitial, ReadChargeCycle and
            // Capture.
            Info.Status = status;
            return status;
        }

        protected override string QuerySN()
        {
            // The SDK writes the serial into this 255-capacity buffer; an empty result makes
            // PostInitial and VerifyUpdateInfo stop early.
            StringBuilder sn = new StringBuilder(255);
            ChargerSdk.valderenGetBatSerialNumber(GetDeviceID(), sn);
            return sn.ToString();
        }

        protected override void VerifyUpdateInfo()
        {
            if (string.IsNullOrEmpty(QuerySN())) return;

            ReadChargeCycle();
        }
        #endregion
    }
}
