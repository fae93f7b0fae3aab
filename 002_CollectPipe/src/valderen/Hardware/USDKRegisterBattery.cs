/*
 * Reads one battery's properties from the battery SDK and adds each as an entity on every Collect,
 * since this class leaves caching off. Scan maps ObjectIndex to the SDK battery id, CollectBattery
 * checks that the battery exists, and SampleAllProperty runs DoBatterySample for each property,
 * which converts raw SDK numbers into published units. On three Zeus platforms the serial number
 * may be replaced with one derived from the device serial held by BIOSRegister, which must already
 * have been scanned.
 */
using System;
using System.Text;

using valderen.Dravonix;
using valderen.Dravonix.Model;

namespace valderen.Hardware
{
    class USDKRegisterBattery : USDKRegister
    {
        /// <summary>
        /// SDK battery id for this object; Scan sets it before any read.
        /// </summary>
        protected uint m_bBat_SDK_ID;

        public USDKRegisterBIOS BIOSRegister { get; set; }

        protected override void Scan()
        {
            // Object 0 reads SDK battery 1 and object 1 reads SDK battery 0; any other index keeps
            // the last id set, which starts at 0.
            switch (ObjectIndex)
            {
                case 0:
                    m_bBat_SDK_ID = 1;
                    break;
                case 1:
                    m_bBat_SDK_ID = 0;
                    break;
            }
            CollectBattery();
        }

        protected virtual void CollectBattery()
        {
            bool bValue = false;
            USDK4.ValderenBatteryGetEnable(USDK4.FUNCID_BATTERY.FUNCID_BAT_EXIST, m_bBat_SDK_ID, ref bValue);
            // An absent battery adds no entities, not even its index.
            if (bValue)
            {
                AddEntity(PowerDeviceProperty.BatteryIndex, ObjectIndex);
                SampleAllProperty();
            }
        }

        /// <summary>
        /// Reads every property in a fixed order; each read stands alone, so one failure does not
        /// stop the rest.
        /// </summary>
        protected void SampleAllProperty()
        {
            // Serial Number, Design Capacity, Design Voltage, Manufacture Date, Cycle Count
            // Full Charged Capacity, Charge Percentage, current, voltage, temperature, capacity, protection
            DoBatterySample(PowerDeviceProperty.BatterySerialNumber);
            DoBatterySample(PowerDeviceProperty.DesignCapacity);
            DoBatterySample(PowerDeviceProperty.DesignVoltage);
            DoBatterySample(PowerDeviceProperty.ManufactureDate);
            DoBatterySample(PowerDeviceProperty.Cyclecount);
            DoBatterySample(PowerDeviceProperty.FullChargeCapacity);
            DoBatterySample(PowerDeviceProperty.RemainPercent);
            DoBatterySample(PowerDeviceProperty.Current);
            DoBatterySample(PowerDeviceProperty.Voltage);
            DoBatterySample(PowerDeviceProperty.Temperature);
            DoBatterySample(PowerDeviceProperty.RemainingCapacity);
            DoBatterySample(PowerDeviceProperty.HealthFlag);
        }

        /// <summary>
        /// Each case adds its entity only when the SDK call succeeds, so a failed read leaves that
        /// property out rather than adding a zero.
        /// </summary>
        protected void DoBatterySample(PowerDeviceProperty type)
        {
            uint uiValue = 0;
            bool bOut = false;
            switch (type)
            {
                case PowerDeviceProperty.BatterySerialNumber:
                    StringBuilder sb = new StringBuilder(255);
                    if (ValderenApiStatus.STATUS_SUCCESS == USDK4.ValderenBatteryGetString(USDK4.FUNCID_BATTERY.FUNCID_BAT_SERIAL_NUMBER, m_bBat_SDK_ID, sb))
                    {
                        string strSN = CheckZeusBatterySN(sb.ToString());
                        AddEntity(type, strSN);
                    }
                    break;

                case PowerDeviceProperty.DesignCapacity:
                    if (ValderenApiStatus.STATUS_SUCCESS == USDK4.ValderenBatteryGetData(USDK4.FUNCID_BATTERY.FUNCID_BAT_DESIGN_CAPACITY, m_bBat_SDK_ID, ref uiValue))
                    {
                        // Capacities, counts and percentages are sent as int with no scaling.
                        AddEntity(type, (int)uiValue);
                    }
                    break;

                case PowerDeviceProperty.DesignVoltage:
                    if (ValderenApiStatus.STATUS_SUCCESS == USDK4.ValderenBatteryGetData(USDK4.FUNCID_BATTERY.FUNCID_BAT_DESIGN_VOLTAGE, m_bBat_SDK_ID, ref uiValue))
                    {
                        // Divides by 1000, so a raw 12600 becomes 12.6.
                        AddEntity(type, (float)uiValue / 1000.0f);
                    }
                    break;

                case PowerDeviceProperty.ManufactureDate:
                    if (ValderenApiStatus.STATUS_SUCCESS == USDK4.ValderenBatteryGetData(USDK4.FUNCID_BATTERY.FUNCID_BAT_MANUFACTURE_DATE, m_bBat_SDK_ID, ref uiValue))
                    {
                        // Only the low 16 bits of the raw value reach the date conversion.
                        AddEntity(type, CollectUtil.ConvertManufactureDate((ushort)uiValue));
                    }
                    break;

                case PowerDeviceProperty.Cyclecount:
                    if (ValderenApiStatus.STATUS_SUCCESS == USDK4.ValderenBatteryGetData(USDK4.FUNCID_BATTERY.FUNCID_BAT_CYCLE_COUNT, m_bBat_SDK_ID, ref uiValue))
                    {
                        AddEntity(type, (int)uiValue);
                    }
                    break;

                case PowerDeviceProperty.FullChargeCapacity:
                    if (ValderenApiStatus.STATUS_SUCCESS == USDK4.ValderenBatteryGetData(USDK4.FUNCID_BATTERY.FUNCID_BAT_FULL_CHARGE_CAPACITY, m_bBat_SDK_ID, ref uiValue))
                    {
                        AddEntity(type, (int)uiValue);
                    }
                    break;

                case PowerDeviceProperty.RemainPercent:
                    if (ValderenApiStatus.STATUS_SUCCESS == USDK4.ValderenBatteryGetData(USDK4.FUNCID_BATTERY.FUNCID_BAT_REMAIN_PERCENTAGE, m_bBat_SDK_ID, ref uiValue))
                    {
                        AddEntity(type, (int)uiValue);
                    }
                    break;

                case PowerDeviceProperty.Current:
                    if (ValderenApiStatus.STATUS_SUCCESS == USDK4.ValderenBatteryGetData(USDK4.FUNCID_BATTERY.FUNCID_BAT_CURRENT, m_bBat_SDK_ID, ref uiValue))
                    {
                        // The raw value is a 16-bit signed reading whose sign is flipped on
                        // output. Raw 500 becomes -500.0, while raw 65036 becomes 65535 - 65035 =
                        // 500.0. Values above 65535 lose their upper bits in the ushort cast
                        // first.
                        if (uiValue <= 32767)
                        {
                            AddEntity(type, (float)uiValue * -1.0f);
                        }
                        else
                        {
                            ushort usValue = (ushort)uiValue;
                            int nNew = 65535 - (usValue - 1);
                            AddEntity(type, (float)nNew);
                        }
                    }
                    break;

                case PowerDeviceProperty.Voltage:
                    if (ValderenApiStatus.STATUS_SUCCESS == USDK4.ValderenBatteryGetData(USDK4.FUNCID_BATTERY.FUNCID_BAT_PRESENT_VOLTAGE, m_bBat_SDK_ID, ref uiValue))
                    {
                        AddEntity(type, (float)uiValue / 1000.0f);
                    }
                    break;

                case PowerDeviceProperty.Temperature:
                    if (ValderenApiStatus.STATUS_SUCCESS == USDK4.ValderenBatteryGetData(USDK4.FUNCID_BATTERY.FUNCID_BAT_TEMPERATURE, m_bBat_SDK_ID, ref uiValue))
                    {
                        float fTemp = 0;
                        if (uiValue > 0)
                        {
                            // Converts raw tenths of a kelvin to Celsius: raw 2981 gives 298.1 -
                            // 273.15 = 24.95. A raw zero is published as 0 rather than -273.15.
                            fTemp = ((float)uiValue) / 10.0f - 273.15f;
                        }
                        AddEntity(type, fTemp);
                    }
                    break;

                case PowerDeviceProperty.RemainingCapacity:
                    if (ValderenApiStatus.STATUS_SUCCESS == USDK4.ValderenBatteryGetData(USDK4.FUNCID_BATTERY.FUNCID_BAT_REMAIN_CAPACITY, m_bBat_SDK_ID, ref uiValue))
                    {
                        AddEntity(type, (int)uiValue);
                    }
                    break;

                case PowerDeviceProperty.HealthFlag:
                    if (ValderenApiStatus.STATUS_SUCCESS == USDK4.ValderenBatteryGetEnable(USDK4.FUNCID_BATTERY.FUNCID_BAT_PROTECTIONMODE, m_bBat_SDK_ID, ref bOut))
                    {
                        // Only an enabled protection mode adds the health flag; a disabled one
                        // adds no entity.
                        if (bOut)
                        {
                            AddEntity(type, BatteryHealthFlag.OldSetting);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the SDK serial unchanged unless BIOSRegister is set and reports one of the three
        /// Zeus platforms, and the serial is empty or lacks the prefix checked below. In that case,
        /// if the device serial is known, it returns a serial derived from it. Before the BIOS
        /// register has scanned, Platform is InvalidProduct and DeviceSN is empty, so nothing is
        /// replaced.
        /// </summary>
        string CheckZeusBatterySN(string csBatSN)
        {
            if (BIOSRegister != null)
            {
                if (BIOSRegister.Platform == valderenPlatform.Zeus_8Series ||
                    BIOSRegister.Platform == valderenPlatform.Zeus_8BSeries ||
                    BIOSRegister.Platform == valderenPlatform.Zeus_7Series)
                {
                    if (string.IsNullOrEmpty(csBatSN) || !csBatSN.StartsWith("9789ZEUS02"))
                    {
                        if (!string.IsNullOrEmpty(BIOSRegister.DeviceSN))
                        {
                            // The derived serial is computed once and reused on later calls, even
                            // if DeviceSN changes after a BIOS Reset and rescan.
                            if (string.IsNullOrEmpty(m_zeusBatSN))
                            {
                                m_zeusBatSN = CollectUtil.ConvertUPSBatterySN(BIOSRegister.DeviceSN);
                                RuntimeLog.Instance.Log(LogStatus.Warning, "Create fake battery sn: " + m_zeusBatSN);
                            }
                            csBatSN = m_zeusBatSN;
                        }
                    }
                }
            }
            return csBatSN;
        }

        /// <summary>
        /// Cached derived serial, empty until first needed; the inherited Reset clears only the
        /// entity list, so this value survives it.
        /// </summary>
        string m_zeusBatSN = string.Empty;
    }
}
