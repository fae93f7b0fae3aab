/*
 * Battery-health alarm rule layered on CompareBatteryProtection and restricted to battery devices.
 * CheckEnter fires when protection is on and CheckHealth finds the battery needs protecting. The
 * alert type depends on whether the DetectFCCLowBound feature is supported. CheckLeave drives a
 * per-battery counter kept in HealthTracker: -1 marks the battery as recovered, CheckEnter resets
 * it to 0, and each later check increments it. A popup and a critical log entry come on the first
 * count and whenever the tracker asks for a repeat notice.
 */
using System;
using System.Collections.Generic;

using valderen.Hardware;
using valderen.Dravonix;
using valderen.Dravonix.Remote;

namespace ClientAP.Alarm
{
    class CompareBatteryHealth : CompareBatteryProtection
    {
        public CompareBatteryHealth()
        {
            m_supportType = DeviceType.Battery;
        }

        protected override bool CheckEnter(Alarm2Passport device)
        {
            bool bEnter = false;
            if (Config.Instance.Data.IsProtectionOn() == false) return bEnter;

            // check battery
            if (CheckHealth(device.BatteryInfo))
            {
                bEnter = true;
            }

            if (bEnter)
            {
                // Resetting to 0 makes the next CheckLeave raise the count to 1, which triggers
                // the first popup.
                device.BatteryInfo.HealthTracker.HealthCount = 0;
                // With the DetectFCCLowBound feature, the extended alert type is used and the full-charge
                // capacity in mAh goes out as the remark.
                if (Config.Instance.SupportFeature(NewFeature.DetectFCCLowBound))
                {
                    // Only in this branch is the capacity sent as the remark value.
                    device.RemarkValue = device.BatteryInfo.FullChargeCapacityInmAh.ToString();
                    base.Type = AlertMonitorType.BatteryHealth;
                }
                else
                {
                    base.Type = AlertMonitorType.BatteryDamaged;
                }
            }

            return bEnter;
        }

        /// <summary>
        /// When the tracker still holds the OldSetting flag, this logs a warning and switches
        /// protection off for that slot through the hardware channel, provided the proxy is valid.
        /// SDK errors are logged and not rethrown.
        /// </summary>
        private void CheckRevertFlag(BatteryInfo info)
        {
            if (info.HealthTracker.HealthFlag == BatteryHealthFlag.OldSetting)
            {
                RuntimeLog.Instance.Log(LogStatus.Warning, "Detect old battery health flag, revert it");
                try
                {
                    if (HardwareProxy.Instance.CheckValid(false) == true)
                    {
                        HardwareProxy.Instance.Channel.ControlBatteryProtection(info.SlotID, false);
                    }
                }
                catch (Exception err)
                {
                    RuntimeLog.Instance.Exception("SDK command error, ", err);
                }
            }
        }

        /// <summary>
        /// Only Legacy, Lion and OmnicoolLion spec types are examined. Every other type returns
        /// false. The decision comes from the base CheckNeedProtect; advanced mode additionally
        /// logs the cycle count, the FCC range for that cycle and the FCC.
        /// </summary>
        private bool CheckHealth(BatteryInfo info)
        {
            BatterySpecType type = info.GetSpecType();
            if (type == BatterySpecType.Legacy || type == BatterySpecType.Lion || type == BatterySpecType.OmnicoolLion)
            {
                // hard and cycle
                if (base.CheckNeedProtect(info) == true)
                {
                    if (Config.Instance.Data.ShowAdvanceMode == true)
                    {
                        RuntimeLog.Instance.Log(LogStatus.Warning, string.Format("check fcc, cycle: {0}, ratio: {1}, FCC: {2}",
                            info.Cycle, base.FindFCCRange(info.Cycle), info.FullChargeCapacityInmAh));
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true to leave the alarm state and false to stay in it. The order of checks
        /// matters: recovery is tested before the counter and the protection setting.
        /// </summary>
        protected override bool CheckLeave(Alarm2Passport device)
        {
            BatteryInfo info = device.BatteryInfo;

            if (CheckHealth(info) == false)
            {
                // Setting -1 makes later calls leave immediately at the next check until
                // CheckEnter resets the counter to 0.
                info.HealthTracker.HealthCount = -1;
                return true;
            }

            // A negative count means the alarm was not re-entered since the battery was last found
            // healthy.
            if (info.HealthTracker.HealthCount < 0)
            {
                return true;
            }

            if (Config.Instance.Data.IsProtectionOn() == false)
            {
                return true;
            }

            // Traced from CheckEnter: the count goes 0 to 1 on the first call, which pops up. From
            // 2 onward a popup comes only when IsNeedNotifyAgain returns true.
            info.HealthTracker.HealthCount++;

            bool bPopup = false;
            if (info.HealthTracker.HealthCount == 1)
            {
                bPopup = true;
            }
            else if (info.HealthTracker.IsNeedNotifyAgain())
            {
                bPopup = true;
                RuntimeLog.Instance.Log(LogStatus.Warning, "Battery damaged and pluged over 1 day");
            }

            if (bPopup)
            {
                // The notify time is saved whenever a popup is due, even if the window below is
                // not shown.
                info.HealthTracker.SaveNotifyTime();

                // The window is skipped when the last monitor reading came from a charger. The
                // critical log below is written either way.
                if (info.LastMonitor.IsCharger() == false && Config.Instance.Data.IsProtectionOn())
                {
                    List<string> vBattery = new List<string>();
                    vBattery.Add(info.BatterySN);
                    ClientWnd.Instance.Window.ShowBatteryDamaged(vBattery);
                }

                RuntimeLog.Instance.Log(LogStatus.Critical, string.Format("Detect damaged battery, SN: {0}, Slot: {1}, Cycle: {2}, FCC: {3}, Temp: {4}",
                    info.BatterySN, info.LastMonitor.SlotID, info.Cycle, info.FullChargeCapacityInmAh, info.LastMonitor.Temperature));
            }
            // Staying in the alarm state keeps this rule active while the battery remains damaged.
            return false;
        }
    }
}
