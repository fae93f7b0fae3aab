/*
 * Reads a UPower-Pro-43 device and its batteries on the calling thread and publishes them through
 * a cache. ScanSDK creates a UPowerPro43CollectorDevice, hands it the long-lived MiniBoard and
 * runs the collection synchronously, so SyncStatus is final when StartCollect returns. A finished
 * result is copied into m_entityCache and applied; otherwise cached data is applied unless the
 * cache asks to raise an exception. Board identity is read after polling for the device and reused
 * while Board.ReadFirmware stays true.
 */
using System;
using valderen.Dravonix;
using valderen.Dravonix.Model;
using System.Threading;
using System.Management;
using UPowerPro43_api;

namespace ClientAP.Hardware
{
    class UPowerPro43Collector : PowerDeviceWarp
    {
        private Device m_deviceSDK = new Device(true);
        /// <summary>
        /// Shared across scans so the product name, version and serial number read once can be
        /// reused. ResetDevice resets it.
        /// </summary>
        private MiniBoard m_board = new MiniBoard();
        UPowerCollectorCache m_entityCache = new UPowerCollectorCache();

        /// <summary>
        /// The finally block always clears this, so the guard trips only if ScanSDK is entered
        /// again before an earlier call returns.
        /// </summary>
        UPowerPro43CollectorDevice m_currentDevice = null;

        protected override void ScanSDK()
        {
            //Previous worker thread has not finished yet. Don't disturb it.
            if (m_currentDevice != null)
            {
                RuntimeLog.Instance.Log(LogStatus.Warning, "[UPower-Pro-43] Previous background sync is running.");
                return;
            }

            try
            {
                m_currentDevice = new UPowerPro43CollectorDevice();
                m_currentDevice.Board = m_board;
                // Blocks this thread for the whole collection, up to about 3 s while RetryToDetect
                // polls. No wait is needed before the status check.
                m_currentDevice.StartCollect(m_deviceSDK);

                if (m_currentDevice.SyncStatus != DeviceSync.Finished)
                {
                    // When CheckRaiseException returns true, no recovery is made for this scan.
                    if (!m_entityCache.CheckRaiseException())
                    {
                        if (Config.Instance.Data.ShowAdvanceMode)
                        {
                            RuntimeLog.Instance.Log(LogStatus.Warning, "UPower-Pro-43 scan procedure not responsed, use previous cache data.");
                        }
                        m_entityCache.Recovery(this, true);
                    }
                }
                else
                {
                    // The result is copied first so it is applied now and kept as the fallback for
                    // later unfinished scans.
                    m_currentDevice.CopyResult(m_entityCache);
                    m_entityCache.Recovery(this, false);
                }
            }
            catch (Exception exc)
            {
                RuntimeLog.Instance.Exception("[UPower-Pro-43] SDK scanning error,", exc);
            }
            finally
            {
                m_currentDevice.Release();
                m_currentDevice = null;
            }
        }

        public void ResetDevice()
        {
            m_board.Reset();
            RuntimeLog.Instance.Log(LogStatus.Default, "[UPower-Pro-43] Reset SDK.");
        }
    }

    /// <summary>
    /// Per-scan worker. Board must be set before StartCollect, because CollectDevcie uses it.
    /// </summary>
    class UPowerPro43CollectorDevice: PowerDeviceWarp
    {
        public MiniBoard Board { get; set; }

        public UPowerPro43CollectorDevice()
        {
            Board = null;
        }

        public void StartCollect(Device deviceSDK)
        {
            BackgroundSync(deviceSDK);
        }

        private void BackgroundSync(Object deviceInstance)
        {
            var sDevice = deviceInstance as Device;
            if (sDevice == null)
            {
                return;
            }

            SyncStatus = DeviceSync.Start;
            try
            {
                CollectDevcie(0, sDevice);
                SyncStatus = DeviceSync.Finished;
            }
            catch (Exception exc)
            {
                RuntimeLog.Instance.Exception("[UPower-Pro-43] SDK error,", exc);
                SyncStatus = DeviceSync.Exception;
            }
        }

        /// <summary>
        /// Polls every 500 ms, up to nRetry times, so 6 tries wait at most about 3 s. The sleep
        /// comes first, so even a device already detected costs 500 ms.
        /// </summary>
        private bool RetryToDetect(Device device, int nRetry)
        {
            for (int n = 1; n <= nRetry; n++)
            {
                Thread.Sleep(500);

                if (device._deviceDetected)
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, string.Format("[UPower-Pro-43] Device found, Retry times: {0}", n));
                    return true;
                }
            }
            return false;
        }

        private void CollectDevcie(int index, Device device)
        {
            // While ReadFirmware is true, detection is skipped and the stored Board values are
            // reused.
            if(!Board.ReadFirmware)
            {
                if (!RetryToDetect(device, 6))
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, "[UPower-Pro-43] Device not found.");
                    // Nothing is added here, yet BackgroundSync still sets Finished, so an empty
                    // result is copied into the cache.
                    return;
                }

                Board.ProjectName = device.charger.ProjectName;
                Board.Version = device.charger.ProjectVersion;
                Board.SerialNumber = device.charger.SerialNumber;

                // A failed check is only logged; the values just read are still used below.
                if (Board.CheckFirmware())
                {
                    RuntimeLog.Instance.Log(LogStatus.Default,
                        string.Format("[UPower-Pro-43] Read board success, Product: {0} SN: {1}, Version: {2}",
                        Board.ProjectName, Board.SerialNumber, Board.Version));
                }
                else
                {
                    RuntimeLog.Instance.Log(LogStatus.Warning,
                        string.Format("[UPower-Pro-43] Read board failed, Product: {0} SN: {1}, Version: {2}",
                        Board.ProjectName, Board.SerialNumber, Board.Version));
                }
            }
            
            Add(index, PowerDeviceProperty.DeviceIndex, (Object)index);
            Add(index, PowerDeviceProperty.ProductName, (Object)Board.ProjectName);
            Add(index, PowerDeviceProperty.EEPROMFirmware, (Object)Board.Version);
            Add(index, PowerDeviceProperty.ECVersion, (Object)Board.Version);
            Add(index, PowerDeviceProperty.BatteryFirmware, (Object)Board.Version);
            Add(index, PowerDeviceProperty.DeviceSerialNumber, (Object)Board.SerialNumber);

            // Any positive ACPluginStatus counts as Charging; zero or below counts as Discharging.
            if (device.charger.ACPluginStatus > 0)
            {
                Add(index, PowerDeviceProperty.AdaptorStatus, (Object)AdaptorStatus.Charging);
            }
            else
            {
                Add(index, PowerDeviceProperty.AdaptorStatus, (Object)AdaptorStatus.Discharging);
            }

            foreach(var batInfo in device.battery)
            {
                if(batInfo == null)
                {
                    continue;
                }
                if(batInfo.Present == 1)
                {
                    // Battery indices are shifted by 2: BatteryIndex 0 is stored under 2 and 3
                    // under 5, matching the slots the provider returns.
                    CollectBattery(batInfo.BatteryIndex + 2, batInfo);
                }
            } 
        }

        private void CollectBattery(int index, UPowerPro43_api.BatteryInfo batInfo)
        {
            int iElementIndex = index;
            Add(index, PowerDeviceProperty.BatteryIndex, (Object)iElementIndex);
            Add(index, PowerDeviceProperty.Owner, (Object)BatteryOwner.PrimaryBBat);

            string csSNContainer = batInfo.Serialnumber;
            // An invalid serial is only logged, and the raw value is still stored.
            if (!CollectUtil.IsBatterySNValid(csSNContainer))
            {
                RuntimeLog.Instance.Log(LogStatus.Warning,
                    string.Format("Collect battery SN error, Index: {0}, SN: {1}.", index, csSNContainer));
            }
            Add(index, PowerDeviceProperty.BatterySerialNumber, (Object)batInfo.Serialnumber);
            Add(index, PowerDeviceProperty.DesignCapacity, (Object)(int)batInfo.DesignCapacity);
            // Voltages are divided by 1000, so 7200 becomes 7.2f. Current below has its sign
            // flipped, so 1200 becomes -1200f.
            Add(index, PowerDeviceProperty.DesignVoltage, (Object)((float)batInfo.DesignVoltage / 1000f));
            Add(index, PowerDeviceProperty.ManufactureDate, (Object)CollectUtil.ConvertManufactureDate(batInfo.ManufactureDate));
            Add(index, PowerDeviceProperty.Cyclecount, (Object)(int)batInfo.Cyclecount);
            Add(index, PowerDeviceProperty.FullChargeCapacity, (Object)(int)batInfo.FullChargeCapacity);
            Add(index, PowerDeviceProperty.RemainingCapacity, (Object)(int)batInfo.RemainingCapacity);
            Add(index, PowerDeviceProperty.RemainPercent, (Object)(int)batInfo.RemainPercentage);
            Add(index, PowerDeviceProperty.Current, (Object)(((float)batInfo.Current) * -1f));
            Add(index, PowerDeviceProperty.Voltage, (Object)((float)batInfo.Voltage / 1000f));

            float fTemperature = 0f;
            // Tenths of a kelvin to °C: 3012 becomes 301.2 - 273.15 = 28.05. A zero or negative
            // reading stays 0f.
            if(batInfo.Temperature > 0)
            {
                fTemperature = ((float)batInfo.Temperature / 10.0f) - 273.15f;
            }
            Add(index, PowerDeviceProperty.Temperature, (Object)(fTemperature));

            BatteryGaugeAlarm alarm = BatteryGaugeAlarm.None;
            UInt16 gaugeStatus = batInfo.GaugeStatus;
            const UInt16 OVER_CHARGED   = 0x8000;
            const UInt16 TERMINATE_DISCHARGE    = 0x4000;
            const UInt16 TERMINATE_CHARGE   = 0x1000;
            const UInt16 REMAIN_TIME_ALARM  = 0x800;
            const UInt16 REMAIN_CAP_ALARM   = 0x200;
            const UInt16 FULLY_CHARGED  = 0x100;

            // The first set bit in this order wins. For example, 0x0A00 has both the time and
            // capacity bits and yields BatteryLowTime.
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
            else if((gaugeStatus & FULLY_CHARGED) > 0)
            {
                alarm = BatteryGaugeAlarm.BatteryFullyCharged;
            }

            if(alarm != BatteryGaugeAlarm.None)
            {
                Add(index, PowerDeviceProperty.GaugeAlarm, (Object)alarm);
            }
        }

        public void CopyResult(UPowerCollectorCache cache)
        {
            cache.Copy(this);
        }

        /// <summary>
        /// Resets the collected properties. The owner calls it in its finally block, after any copy
        /// to the cache.
        /// </summary>
        public void Release()
        {
            this.Reset();
        }
    }
}
