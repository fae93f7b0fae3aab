using System;
using valderen.Dravonix;
using valderen.Dravonix.Model;
using charger_116_api;

namespace ClientAP.Hardware
{
    /// <summary>
    /// Worker that fills its own property table for one UPower-Mini scan: the first charger of the
    /// collection and its six bays; Board must be set before StartCollect.
    /// </summary>
    class MiniCollectorDevice : PowerDeviceWarp
    {
        public MiniBoard Board { get; set; }

        public MiniCollectorDevice()
        {
            Board = null;
        }

        public void StartCollect(Collection device)
        {
            BackgroundSync(device);
        }

        /// <summary>
        /// An empty collection still ends as Finished, with no entries.
        /// </summary>
        private void BackgroundSync(Object deviceInstance)
        {
            var sDevice = deviceInstance as Collection;
            if (sDevice == null)
            {
                return;
            }

            SyncStatus = DeviceSync.Start;
            try
            {
                var lsDevice = sDevice.devices;
                if (lsDevice.Count > 0)
                {
                    CollectDevcie(0, lsDevice[0]);
                }
                SyncStatus = DeviceSync.Finished;
            }
            catch (Exception exc)
            {
                RuntimeLog.Instance.Exception("[UPower-Mini] SDK error,", exc);
                SyncStatus = DeviceSync.Exception;
            }
        }

        private void CollectDevcie(int index, Dev device)
        {
            // The bays are polled by the library's own timer, started by the first scan and
            // stopped by MiniCollector.ResetDevice; a bay reads null until it has reported.
            device.func.bat.StartGetBatteryInfo();

            // The library reports no board identity, so the project name, version and serial
            // stay as the board holds them.
            Add(index, PowerDeviceProperty.DeviceIndex, (Object)index);
            Add(index, PowerDeviceProperty.ProductName, (Object)Board.ProjectName);
            Add(index, PowerDeviceProperty.ECVersion, (Object)Board.Version);
            Add(index, PowerDeviceProperty.DeviceSerialNumber, (Object)Board.SerialNumber);

            // Bays 1 to 6 are stored at 2 to 7, the slot keys the provider uses.
            for (int bay = 1; bay <= 6; bay++)
            {
                Bat.Variable batInfo = device.func.bat.QueryBattery(bay);
                if (batInfo == null)
                {
                    continue;
                }
                if (batInfo.Present == 1)
                {
                    CollectBattery(bay + 1, batInfo);
                }
            }
        }

        private void CollectBattery(int index, Bat.Variable batInfo)
        {
            Add(index, PowerDeviceProperty.BatteryIndex, (Object)index);
            Add(index, PowerDeviceProperty.Owner, (Object)BatteryOwner.PrimaryBBat);

            // The serial is a fixed 19-byte field; unused bytes come as NUL.
            string csSN = (batInfo.Serialnumber ?? string.Empty).Replace("\0", string.Empty);
            if (!CollectUtil.IsBatterySNValid(csSN))
            {
                RuntimeLog.Instance.Log(LogStatus.Warning,
                    string.Format("Collect battery SN error, Index: {0}, SN: {1}.", index, csSN));
            }
            Add(index, PowerDeviceProperty.BatterySerialNumber, (Object)csSN);
            Add(index, PowerDeviceProperty.DesignCapacity, (Object)(int)batInfo.DesignCapacity);
            Add(index, PowerDeviceProperty.DesignVoltage, (Object)((float)batInfo.DesignVoltage / 1000f));
            Add(index, PowerDeviceProperty.ManufactureDate, (Object)CollectUtil.ConvertManufactureDate(batInfo.ManufactureDate));
            Add(index, PowerDeviceProperty.Cyclecount, (Object)(int)batInfo.Cyclecount);
            Add(index, PowerDeviceProperty.FullChargeCapacity, (Object)(int)batInfo.FullChargeCapacity);
            Add(index, PowerDeviceProperty.RemainingCapacity, (Object)(int)batInfo.RemainingCapacity);
            Add(index, PowerDeviceProperty.RemainPercent, (Object)(int)batInfo.Remainpercent);
            Add(index, PowerDeviceProperty.Current, (Object)(((float)batInfo.Current) * -1f));
            Add(index, PowerDeviceProperty.Voltage, (Object)((float)batInfo.Voltage / 1000f));

            float fTemperature = 0f;
            if (batInfo.Temperature > 0)
            {
                fTemperature = ((float)batInfo.Temperature / 10.0f) - 273.15f;
            }
            Add(index, PowerDeviceProperty.Temperature, (Object)(fTemperature));

            BatteryGaugeAlarm alarm = BatteryGaugeAlarm.None;
            UInt16 gaugeStatus = batInfo.GaugeStatus;
            const UInt16 OVER_CHARGED = 0x8000;
            const UInt16 TERMINATE_DISCHARGE = 0x4000;
            const UInt16 TERMINATE_CHARGE = 0x1000;
            const UInt16 REMAIN_TIME_ALARM = 0x800;
            const UInt16 REMAIN_CAP_ALARM = 0x200;
            const UInt16 FULLY_CHARGED = 0x100;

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

        public void CopyResult(UPowerCollectorCache cache)
        {
            cache.Copy(this);
        }

        public void Release()
        {
            this.Reset();
        }
    }
}
