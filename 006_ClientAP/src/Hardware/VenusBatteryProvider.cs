using System;
using valderen.Dravonix;
using valderen.Dravonix.Model;
using valderen.Dravonix.Export;
using valderen.Dravonix.Task;
using ClientAP.Task;

namespace ClientAP.Hardware
{
    /// <summary>
    /// One battery read from the collector at its Index: 0 and 1 are the cart's own batteries as
    /// the hardware service reports them. Subclasses that read another source override the
    /// reads.
    /// </summary>
    public class VenusBatteryProvider : BatteryProvider
    {
        public override void Initial()
        {
            try
            {
                PlugStatus = CheckPlugStatus();
                if (PlugStatus != BatteryStatus.Present)
                    return;

                PostInitial(QuerySN());
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Battery initial error,", e);
            }
        }

        /// <summary>
        /// Reads the fixed values of a present battery with a serial number.
        /// </summary>
        protected virtual void PostInitial(string csBatSN)
        {
            if (string.IsNullOrEmpty(csBatSN)) return;
            if (Info.Status != BatteryStatus.Present) return;

            Info.BatterySN = csBatSN;
            Info.Name = string.Empty;
            Info.DesignCapacityInmAh = Convert.ToInt32(Collector.Get(Index, PowerDeviceProperty.DesignCapacity));
            Info.DesignVoltage = Convert.ToSingle(Collector.Get(Index, PowerDeviceProperty.DesignVoltage));
            object date = Collector.Get(Index, PowerDeviceProperty.ManufactureDate);
            if (date is DateTime)
            {
                Info.ManufactureDate = (DateTime)date;
            }

            ReadChargeCycle();
            Monitor.SlotID = Index;
        }

        /// <summary>
        /// A changed charge count (after a first reading) refreshes the FCC and asks for a report.
        /// </summary>
        protected virtual void ReadChargeCycle()
        {
            if (Info.Status != BatteryStatus.Present) return;

            int oldCycle = Info.Cycle;
            Info.Cycle = Convert.ToInt32(Collector.Get(Index, PowerDeviceProperty.Cyclecount));

            if (oldCycle > 0 && oldCycle != Info.Cycle)
            {
                if (!NeedReport)
                    NeedReport = true;

                Info.CheckFCC(Convert.ToInt32(Collector.Get(Index, PowerDeviceProperty.FullChargeCapacity)));
                RuntimeLog.Instance.Log(LogStatus.Default, String.Format("Detect charge count changed, SN: {0}, count: {1}, FCC: {2}.", Info.BatterySN, Info.Cycle.ToString(), Info.FullChargeCapacityInmAh));
            }
        }

        public override void Capture()
        {
            if (Info.Status != BatteryStatus.Present) return;

            Monitor.Capacity = Convert.ToInt32(Collector.Get(Index, PowerDeviceProperty.RemainPercent));
            Info.CheckFCC(Convert.ToInt32(Collector.Get(Index, PowerDeviceProperty.FullChargeCapacity)));

            // The collectors store the current already signed: negative while discharging.
            Monitor.Current = Convert.ToSingle(Collector.Get(Index, PowerDeviceProperty.Current));
            if (Monitor.Current > 0f)
                Monitor.PowerStatus = AdaptorStatus.Charging;
            else
                Monitor.PowerStatus = AdaptorStatus.Discharging;

            Monitor.Voltage = Convert.ToSingle(Collector.Get(Index, PowerDeviceProperty.Voltage));
            Monitor.Temperature = Convert.ToSingle(Collector.Get(Index, PowerDeviceProperty.Temperature));
            Monitor.RemainCapacityInmAh = Convert.ToInt32(Collector.Get(Index, PowerDeviceProperty.RemainingCapacity));
            Monitor.SlotID = Index;

            // The tracker follows the battery's firmware health flag; a flag the firmware turns on
            // goes to the server as a battery warning, with the reading at detection.
            BatteryWarningReason reason = Info.HealthTracker.Monitor(Info, (BatteryHealthFlag)Convert.ToInt32(Collector.Get(Index, PowerDeviceProperty.HealthFlag)), Monitor.Temperature);
            if (reason != BatteryWarningReason.Default)
            {
                ReportBatteryWarningTask warningTask = new ReportBatteryWarningTask();
                warningTask.WarningItem = new BatteryWarningItem
                {
                    BatteryID = Info.BatteryID,
                    LogTime = DateTime.UtcNow,
                    Cycle = Info.Cycle,
                    FCC = Info.FullChargeCapacityInmAh,
                    Capacity = Monitor.Capacity,
                    RemainCapacityInmAh = Monitor.RemainCapacityInmAh,
                    Temperature = Monitor.Temperature,
                    Current = Monitor.Current,
                    Voltage = Monitor.Voltage,
                    ComputerID = Monitor.ComputerID,
                    SlotID = Monitor.SlotID,
                    Reason = reason
                };
                TaskAgent.Instance.Add(warningTask);
            }
        }

        /// <summary>
        /// A battery is present when the collector lists it at this index.
        /// </summary>
        protected virtual BatteryStatus CheckPlugStatus()
        {
            BatteryStatus status = BatteryStatus.Absent;
            if (Collector.Check(Index, PowerDeviceProperty.BatteryIndex))
                status = BatteryStatus.Present;

            Info.Status = status;
            return status;
        }

        protected virtual string QuerySN()
        {
            return Collector.Get(Index, PowerDeviceProperty.BatterySerialNumber) as string;
        }

        /// <summary>
        /// An inserted battery starts a new Info, read in full and handed out as ChangedInfo; a
        /// removed one keeps its Info for the removal report. The sampler consumes the change.
        /// </summary>
        public override bool DetectChange()
        {
            bool bChange = false;
            try
            {
                BatteryStatus previous = Info.Status;
                BatteryStatus current = CheckPlugStatus();
                if (current != previous)
                {
                    if (current == BatteryStatus.Present)
                    {
                        m_batteryInfo = new BatteryInfo();
                        CheckPlugStatus();
                        PostInitial(QuerySN());
                        m_changedInfo = m_batteryInfo;
                        PlugStatus = BatteryStatus.MODIFY_INSERTED;
                    }
                    else if (previous == BatteryStatus.Present)
                    {
                        PlugStatus = BatteryStatus.MODIFY_REMOVED;
                    }
                    bChange = true;
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Detect battery change error,", e);
            }
            return bChange;
        }

        protected override void VerifyUpdateInfo()
        {
            // With no serial number the cycle count is not read.
            if (string.IsNullOrEmpty(QuerySN())) return;

            ReadChargeCycle();
        }

        public override void ResetInfo()
        {
            m_batteryInfo = new BatteryInfo();
            m_changedInfo = new BatteryInfo();
            PlugStatus = BatteryStatus.Unknown;
            NeedReport = false;
        }
    }
}
