/*
 * Collects data from the UPower-Mini device library for the power-device wrapper. ScanSDK runs one
 * collection pass at a time, using a fresh MiniCollectorDevice tied to the shared board and device
 * collection. A finished pass is copied into the cache and applied; an unfinished pass falls back
 * to the previous cache data. ResetDevice, which also runs on resume from suspend, stops battery
 * polling and replaces the collection, so the next scan starts from a clean library state.
 */
using System;
using valderen.Dravonix;
using valderen.Dravonix.Model;
using H.NotifyIcon;
using System.Timers;
using System.Xml.Serialization;
using System.Windows.Threading;

namespace ClientAP.Hardware
{
    public class MiniCollector : PowerDeviceWarp
    {
        /// <summary>
        /// Replaced by ResetDevice; ScanSDK and QueryBatteryTimer always use the current instance.
        /// </summary>
        private charger_116_api.Collection m_mini_device = new charger_116_api.Collection(false);
        private MiniBoard m_board = new MiniBoard();
        /// <summary>
        /// Non-null only while a scan runs, so ScanSDK uses it as a guard against overlapping
        /// scans.
        /// </summary>
        private MiniCollectorDevice m_currentDevice = null;
        /// <summary>
        /// Keeps the last finished result so that an unfinished scan can reuse it.
        /// </summary>
        private UPowerCollectorCache m_entityCache = new UPowerCollectorCache();

        protected override void ScanSDK()
        {
            // A second scan that starts while one is running logs a warning and returns without
            // touching the cache.
            if (m_currentDevice != null)
            {
                RuntimeLog.Instance.Log(valderen.Dravonix.LogStatus.Warning, "Previous Mini background sync is running");
                return;
            }

            try
            {
                m_currentDevice = new MiniCollectorDevice();
                m_currentDevice.Board = m_board;
                m_currentDevice.StartCollect(m_mini_device);
                
                // Only a pass that reaches Finished refreshes the cache; the false argument marks
                // the data applied as fresh.
                if (m_currentDevice.SyncStatus == DeviceSync.Finished)
                {
                    m_currentDevice.CopyResult(m_entityCache);
                    m_entityCache.Recovery(this, false);
                }
                else
                {
                    // Cached data is reused, with true marking it as previous data, only when
                    // CheckRaiseException returns false.
                    if(!m_entityCache.CheckRaiseException())
                    {
                        if (Config.Instance.Data.ShowAdvanceMode)
                            RuntimeLog.Instance.Log(LogStatus.Warning, "UPower-Mini scan procedure not responsed, use previous cache data.");

                        m_entityCache.Recovery(this, true);
                    }
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Mini Scan SDK error,", e);
            }
            finally
            {
                // The device is released and cleared on every path, so the next ScanSDK call is
                // not blocked.
                m_currentDevice.Release();
                m_currentDevice = null;
            }
        }

        public override void ResumeFromSuspend()
        {
            try
            {
                ResetDevice();
                RuntimeLog.Instance.Log(LogStatus.Default, "Finish Mini resume procedure");
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Mini resume from suspend error,", e);
            }
        }

        private void QueryBatteryTimer(bool bStart)
        {
            charger_116_api.Dev current_device = null;

            // Only the first device is driven; with no devices, the call does nothing.
            if (m_mini_device.devices.Count > 0)
            {
                current_device = m_mini_device.devices[0];
            }
            else
            {
                return;
            }

            if (bStart)
            {
                current_device.func.bat.StartGetBatteryInfo();
                Console.WriteLine("UPower Mini StartGetBatteryInfo");
            }
            else
            {
                current_device.func.bat.StopGetBatteryInfo();
                Console.WriteLine("UPower Mini StopGetBatteryInfo");
            }
        }

        public void ResetDevice()
        {
            RuntimeLog.Instance.Log(LogStatus.Default, "Reset collection of UPower-Mini library");
            
            // Polling is stopped before the collection is replaced, because the stop call goes
            // through the old collection's first device.
            QueryBatteryTimer(false);

            this.m_mini_device = new charger_116_api.Collection(false);
            m_board.Reset();
        }
    }
}
