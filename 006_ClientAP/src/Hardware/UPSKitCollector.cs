/*
 * Collects UPS kit device and battery readings on a thread-pool worker and publishes them through
 * a cache. ScanSDK starts a UPSKitCollectorDevice, waits briefly, then either copies the fresh
 * result into m_entityCache or falls back to cached data; both paths apply data with
 * m_entityCache.Recovery. A worker still running after the wait stays in m_currentDevice, so later
 * scans skip until it finishes. The worker fills properties per index with Add, scaling raw
 * battery fields and reducing the gauge status to at most one alarm.
 */
using System;
using System.Threading;
using valderen.Dravonix;
using valderen.Dravonix.Model;
using p09Capi;

namespace ClientAP.Hardware
{
    public class UPSKitCollector : PowerDeviceWarp
    {
        /// <summary>
        /// Passed to every worker. ResumeFromSuspend swaps in a new instance, which only workers
        /// started afterwards receive.
        /// </summary>
        private Collection m_upskit_device = new Collection(false);
        UPowerCollectorCache m_entityCache = new UPowerCollectorCache();
        String m_csFirmwareVersion = String.Empty;

        /// <summary>
        /// After ScanSDK returns, this is non-null only while a worker's status is still below
        /// Finished.
        /// </summary>
        UPSKitCollectorDevice m_currentDevice = null;

        protected override void ScanSDK()
        {
            //Previous worker thread has not finished yet. Don't disturb it.
            if (m_currentDevice != null && m_currentDevice.SyncStatus < DeviceSync.Finished)
            {
                RuntimeLog.Instance.Log(LogStatus.Warning, "Previous UPSKit background sync is running");
                return;
            }
            try
            {
                m_currentDevice = new UPSKitCollectorDevice();
                m_currentDevice.StartCollect(m_upskit_device);
                // The worker runs on the thread pool, so these 300 ms are all the time it gets
                // before SyncStatus is checked. A slower device falls through to the cached
                // branch.
                Thread.Sleep(300);

                if (m_currentDevice.SyncStatus != DeviceSync.Finished)
                {
                    // When CheckRaiseException returns true, Recovery is skipped and the collector
                    // keeps whatever it already held.
                    if (!m_entityCache.CheckRaiseException())
                    {
                        if (Config.Instance.Data.ShowAdvanceMode)
                        {
                            RuntimeLog.Instance.Log(LogStatus.Warning, "UPSKit scan procedure not responsed, use previous cache data.");
                        }
                        // This call passes true, while the fresh-result path passes false, so
                        // Recovery can tell the two apart.
                        m_entityCache.Recovery(this, true);
                    }
                }
                else
                {
                    m_currentDevice.CopyResult(m_entityCache);
                    m_entityCache.Recovery(this, false);
                }
            }
            catch (Exception exc)
            {
                RuntimeLog.Instance.Exception("UPSKit Scan SDK error,", exc);
            }
            finally
            {
                // Runs after every path, including an exception. The version is set by the worker
                // while reading the charger, so a worker that has not got that far reports an
                // empty string.
                if (string.CompareOrdinal(m_csFirmwareVersion, m_currentDevice.FirmwareVersion) != 0)
                {
                    m_csFirmwareVersion = m_currentDevice.FirmwareVersion;
                    RuntimeLog.Instance.Log(LogStatus.Default, "UPSKit firmware version: " + m_csFirmwareVersion);
                }
                // A worker still running is kept, so the next scan waits for it.
                if (m_currentDevice.SyncStatus >= DeviceSync.Finished)
                {
                    m_currentDevice.Release();
                    m_currentDevice = null;
                }
            }
        }

        /// <summary>
        /// Only the collection handle is replaced; the cache and any in-flight worker are left as
        /// they are.
        /// </summary>
        public override void ResumeFromSuspend()
        {
            try
            {
                m_upskit_device = new Collection(false);
                RuntimeLog.Instance.Log(LogStatus.Default, "Finish UPSKit resume procedure");
            }
            catch (Exception exc)
            {
                RuntimeLog.Instance.Exception("UPSKit resume from suspend error,", exc);
            }
        }
    }

    /// <summary>
    /// One-shot worker. Each scan builds a new instance, fills it on a pool thread, and the owner
    /// copies it into the cache and resets it.
    /// </summary>
    class UPSKitCollectorDevice: PowerDeviceWarp
    {
        String m_csFirmwareVersion = String.Empty;
        public String FirmwareVersion
        {
            get
            {
                return m_csFirmwareVersion;
            }
        }

        public void StartCollect(Collection device)
        {
            ThreadPool.QueueUserWorkItem(BackgroundSync, device);
        }

        public void BackgroundSync(Object upower_api)
        {
            var sDevice = upower_api as Collection;
            if (sDevice == null)
            {
                return;
            }

            SyncStatus = DeviceSync.Start;

            try
            {
                var lsDevice = sDevice.devices;
                // Only the first device is read. With an empty list nothing is added, yet the
                // status still becomes Finished, so the owner copies an empty result.
                if(lsDevice.Count > 0)
                { 
                    CollectDevcie(0, lsDevice[0]);
                }

                SyncStatus = DeviceSync.Finished;
            }
            catch (Exception exc)
            {
                RuntimeLog.Instance.Exception("UPower api error,", exc);
                // The owner copies results only on Finished, so a failed sync leads it to the
                // cached data.
                SyncStatus = DeviceSync.Exception;
            }
        }

        public void CopyResult(UPowerCollectorCache cache)
        {
            cache.Copy(this);
        }

        public void Release()
        {
            this.Reset();
        }

        /// <summary>
        /// Device properties go under the given index (0 from BackgroundSync), and each battery
        /// then goes under its reportID.
        /// </summary>
        private void CollectDevcie(int index, Dev device)
        {
            Add(index, PowerDeviceProperty.DeviceIndex, (Object)index);
            Add(index, PowerDeviceProperty.DeviceSerialNumber, (Object)device.charger.GetSerialNumber());

            if (device.charger.GetACPlugIn())
            {
                Add(index, PowerDeviceProperty.AdaptorStatus, (Object)AdaptorStatus.Charging);
            }
            else
            {
                Add(index, PowerDeviceProperty.AdaptorStatus, (Object)AdaptorStatus.Discharging);
            }

            // The single charger version is kept for the owner's firmware log and reused for three
            // firmware properties.
            String version = device.charger.GetVersion();
            m_csFirmwareVersion = version;
            Add(index, PowerDeviceProperty.EEPROMFirmware, (Object)version);
            Add(index, PowerDeviceProperty.ECVersion, (Object)version);
            Add(index, PowerDeviceProperty.BatteryFirmware, (Object)version);
            Add(index, PowerDeviceProperty.ProductName, (Object)device.charger.GetProductName());

            foreach (var b in device.battery.batteries)
            {
                var oBatInfo = b;
                int reportID = oBatInfo.data.reportID;
                CollectBattery(reportID, oBatInfo);
            }
        }


        private void CollectBattery(int index, p09Capi.Battery.info batInfo)
        {
            int iElementIndex = index;
            Add(index, PowerDeviceProperty.BatteryIndex, (Object)iElementIndex);
            Add(index, PowerDeviceProperty.Owner, (Object)BatteryOwner.PrimaryBBat);

            String strSN = SNConvert(batInfo.data.Serialnumber);
            Add(index, PowerDeviceProperty.BatterySerialNumber, (Object)strSN);
            Add(index, PowerDeviceProperty.DesignCapacity, (Object)(int)batInfo.data.DesignCapacity);
            Add(index, PowerDeviceProperty.DesignVoltage, (Object)((float)batInfo.data.DesignVoltage / 1000f));
            Add(index, PowerDeviceProperty.ManufactureDate, (Object)CollectUtil.ConvertManufactureDate(batInfo.data.ManufactureDate));
            Add(index, PowerDeviceProperty.Cyclecount, (Object)(int)batInfo.data.Cyclecount);
            Add(index, PowerDeviceProperty.FullChargeCapacity, (Object)(int)batInfo.data.FullChargeCapacity);
            Add(index, PowerDeviceProperty.RemainingCapacity, (Object)(int)batInfo.data.RemainingCapacity);
            Add(index, PowerDeviceProperty.RemainPercent, (Object)(int)batInfo.data.Remainpercent);
            Add(index, PowerDeviceProperty.Current, (Object)(((float)batInfo.data.Current) * -1f));
            Add(index, PowerDeviceProperty.Voltage, (Object)((float)batInfo.data.Voltage / 1000f));

            float fTemperature = 0f;
            // Raw temperature is in tenths of a kelvin: 2982 becomes 298.2 - 273.15 = 25.05 °C. A
            // zero or negative reading is stored as 0f.
            if (batInfo.data.Temperature > 0)
            {
                fTemperature = ((float)batInfo.data.Temperature / 10.0f) - 273.15f;
            }
            Add(index, PowerDeviceProperty.Temperature, (Object)(fTemperature));


            BatteryGaugeAlarm alarm = BatteryGaugeAlarm.None;
            UInt16 gaugeStatus = batInfo.data.GaugeStatus;
            const UInt16 OVER_CHARGED = 0x8000;
            const UInt16 TERMINATE_DISCHARGE = 0x4000;
            const UInt16 TERMINATE_CHARGE = 0x1000;
            const UInt16 REMAIN_TIME_ALARM = 0x800;
            const UInt16 REMAIN_CAP_ALARM = 0x200;
            const UInt16 FULLY_CHARGED = 0x100;

            // Bits are tested from highest to lowest and the first set bit wins, so 0x8100 yields
            // BatteryOvercharged and the fully-charged bit is dropped.
            if ((gaugeStatus & OVER_CHARGED) > 0)
            {
                alarm = BatteryGaugeAlarm.BatteryOvercharged;
            }
            else if ((gaugeStatus & TERMINATE_DISCHARGE) > 0)
            {
                alarm = BatteryGaugeAlarm.BatteryTerminateDischarge;
            }
            else if ((gaugeStatus & TERMINATE_CHARGE) > 0)
            {
                alarm = BatteryGaugeAlarm.BatteryTerminateCharge;
            }
            else if ((gaugeStatus & REMAIN_TIME_ALARM) > 0)
            {
                alarm = BatteryGaugeAlarm.BatteryLowTime;
            }
            else if ((gaugeStatus & REMAIN_CAP_ALARM) > 0)
            {
                alarm = BatteryGaugeAlarm.BatteryLowCapacity;
            }
            else if ((gaugeStatus & FULLY_CHARGED) > 0)
            {
                alarm = BatteryGaugeAlarm.BatteryFullyCharged;
            }

            if (alarm != BatteryGaugeAlarm.None)
            {
                Add(index, PowerDeviceProperty.GaugeAlarm, (Object)alarm);
            }
        }

        /// <summary>
        /// Removes every NUL char, keeps at most the first 19 characters, then applies the
        /// spec-type check below.
        /// </summary>
        private String SNConvert(char[] cRawDataSN)
        {
            String csWorkSN = String.Empty;
            csWorkSN = new String(cRawDataSN);
            csWorkSN = csWorkSN.Replace("\0", String.Empty);
            if (csWorkSN.Length > 19)
            {
                csWorkSN = csWorkSN.Substring(0, 19);
            }
            
            return CheckZeusBatterySN(csWorkSN);
        }

        /// <summary>
        /// On these two spec types, an empty serial or one without the expected prefix is replaced
        /// by one derived from the computer's serial. Other types return the input unchanged.
        /// </summary>
        private String CheckZeusBatterySN(String csBatSN)
        {
            var compType = HardwareSampler.Venus.Info.GetSpecType();
            if (compType == ComputerSpecType.Zeus || compType == ComputerSpecType.AtlasPro)
            {
                if (String.IsNullOrEmpty(csBatSN) || !csBatSN.StartsWith("9789ZEUS02"))
                {
                    csBatSN = CollectUtil.ConvertUPSBatterySN(HardwareSampler.Venus.Info.ComputerSN);
                }
            }
            return csBatSN;
        }
    }
}
