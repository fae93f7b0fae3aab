/*
 * Keeps one battery's entities cached and refreshes them cheaply. It runs a full sample when the
 * battery appears or disappears, or while its serial number is not yet valid. Otherwise it reads
 * one changing property per Collect, taken in turn from a fixed list of seven.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using valderen.Dravonix;
using valderen.Dravonix.Model;

namespace valderen.Hardware
{
    class USDKRegisterBatteryWMI : USDKRegisterBattery
    {
        bool m_bPrevConnected;
        bool m_bBatterySNValid;
        int m_dynamicIndex;

        /// <summary>
        /// With seven entries, each property is re-read once every seven Collect calls.
        /// </summary>
        List<PowerDeviceProperty> m_vDynamicBatteryProp = new List<PowerDeviceProperty>();

        public USDKRegisterBatteryWMI()
        {
            m_bCacheEntity = true;
            m_vDynamicBatteryProp.Add(PowerDeviceProperty.Cyclecount);
            m_vDynamicBatteryProp.Add(PowerDeviceProperty.FullChargeCapacity);
            m_vDynamicBatteryProp.Add(PowerDeviceProperty.RemainPercent);
            m_vDynamicBatteryProp.Add(PowerDeviceProperty.Current);
            m_vDynamicBatteryProp.Add(PowerDeviceProperty.Voltage);
            m_vDynamicBatteryProp.Add(PowerDeviceProperty.Temperature);
            m_vDynamicBatteryProp.Add(PowerDeviceProperty.RemainingCapacity);
        }

        protected override void CollectBattery()
        {
            bool bConnect = false;
            bool bValue = false;
            USDK4.ValderenBatteryGetEnable(USDK4.FUNCID_BATTERY.FUNCID_BAT_EXIST, m_bBat_SDK_ID, ref bValue);
            if (bValue)
            {
                bConnect = true;
            }

            // wmi not pick up battery sn, so we use m_bBatterySNValid to solve this problem
            if (!m_bBatterySNValid || bConnect != m_bPrevConnected)
            {
                // base.Reset clears only the cached entities, not m_bBatterySNValid or the
                // rotation index. A full resample repeats on each Collect until a valid serial is
                // found, and also while a missing battery stays missing, which leaves the list
                // empty.
                base.Reset();

                if (bConnect)
                {
                    AddEntity(PowerDeviceProperty.BatteryIndex, ObjectIndex);

                    SampleAllProperty();
                    CheckBatterySN();
                }
            }
            else if (bConnect)
            {
                SampleDynamicProperty();
            }

            m_bPrevConnected = bConnect;
        }

        void SampleDynamicProperty()
        {
            PowerDeviceProperty type = m_vDynamicBatteryProp[m_dynamicIndex];
            // Removing first keeps one entity per property; if the new read fails, the property
            // stays absent until its next turn.
            RemoveEntity(type);
            DoBatterySample(type);
            // The index advances after a failed read too, so one failing property does not block
            // the others.
            m_dynamicIndex++;

            if (m_dynamicIndex >= m_vDynamicBatteryProp.Count)
            {
                m_dynamicIndex = 0;
            }
        }

        void CheckBatterySN()
        {
            PowerDeviceEntity des_sn = FindEntity(PowerDeviceProperty.BatterySerialNumber);
            if (des_sn != null && des_sn.Value != null)
            {
                // The flag is set only here and cleared only by Reset, so once a serial passes the
                // check, full resamples stop until the connection state changes.
                if (CollectUtil.IsBatterySNValid(des_sn.Value as string))
                {
                    m_bBatterySNValid = true;
                }

                RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Sample All WMI property, count: {0}, SN valid: {1}.",
                    m_vAllEntity.Count.ToString(), m_bBatterySNValid.ToString()));
            }
        }

        public override void Reset()
        {
            base.Reset();
            m_bBatterySNValid = false;
        }
    }
}
