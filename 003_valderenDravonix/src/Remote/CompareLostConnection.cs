/*
 * Concrete alarm rules, each overriding the enter and leave tests that Alarm2Compare.Compare calls
 * on a prepared device. Most compare the latest reading in BatteryInfo or ComputerInfo with the
 * configured Value. Temperature, current and voltage instead ask BatterySpecManager for a bound
 * chosen by power status and battery spec type. A passing enter test usually stores the triggering
 * reading in RemarkValue for the event text. The cycle and attenuation rules copy the event state
 * onto a BatteryInfo flag through UpdateProperty.
 */
using System;

namespace valderen.Dravonix.Remote
{
    /// <summary>
    /// No support type is set, so this rule runs for computers and batteries; any other device type
    /// neither enters nor leaves.
    /// </summary>
    public class CompareLostConnection : Alarm2Compare
    {
        protected override bool CheckEnter(Alarm2Passport device)
        {
            bool bReady = false;
            if (device.TargetType == DeviceType.Computer)
            {
                // Zero ticks means no report yet, so nothing fires. Otherwise the event opens once
                // the time since the last report reaches the limit derived from Value.
                if (device.ComputerInfo.LastReportTime.Ticks > 0 && device.CompareTime - device.ComputerInfo.LastReportTime >= CollectUtil.ConvertLostConnection(Value))
                {
                    bReady = true;
                }
            }
            else if (device.TargetType == DeviceType.Battery)
            {
                if (device.BatteryInfo.LastReportTime.Ticks > 0 && device.CompareTime - device.BatteryInfo.LastReportTime >= CollectUtil.ConvertLostConnection(Value))
                {
                    bReady = true;
                }
            }
            return bReady;
        }

        protected override bool CheckLeave(Alarm2Passport device)
        {
            bool bReady = false;
            if (device.TargetType == DeviceType.Computer)
            {
                // Mirror of the enter test, elapsed time below the limit, so a device that never
                // reported can also not leave.
                if (device.ComputerInfo.LastReportTime.Ticks > 0 && device.CompareTime - device.ComputerInfo.LastReportTime < CollectUtil.ConvertLostConnection(Value))
                    bReady = true;
            }
            else if (device.TargetType == DeviceType.Battery)
            {
                if (device.BatteryInfo.LastReportTime.Ticks > 0 && device.CompareTime - device.BatteryInfo.LastReportTime < CollectUtil.ConvertLostConnection(Value))
                    bReady = true;
            }
            return bReady;
        }
    }

    public class CompareBatteryDamage : Alarm2Compare
    {
        public CompareBatteryDamage()
        {
            m_supportType = DeviceType.Battery;
        }
        protected override bool CheckEnter(Alarm2Passport device)
        {
            bool bReady = false;
            // Fixed 30-second limit; Value plays no part in this rule.
            TimeSpan threshold = new TimeSpan(0, 0, 30);

            BatteryInfo info = device.BatteryInfo;
            // Enters only on the client side with LoadFromKeeper set, and only when the report is
            // strictly older than CompareTime by at least 30 s, e.g. 45 s old enters and 20 s old
            // does not.
            if (device.ClientSide && info.LoadFromKeeper)
            {
                if (info.LastReportTime.Ticks > 0 && device.CompareTime > info.LastReportTime && device.CompareTime - info.LastReportTime >= threshold)
                    bReady = true;
            }
            return bReady;
        }

        protected override bool CheckLeave(Alarm2Passport device)
        {
            bool bReady = false;

            BatteryInfo info = device.BatteryInfo;
            // The client side leaves once data no longer comes via LoadFromKeeper, is valid and
            // shows voltage above zero. The server side leaves when RunStatus is Online, although
            // it never enters.
            if (device.ClientSide)
            {
                if (!info.LoadFromKeeper && info.IsValid() && info.LastMonitor.Voltage > 0)
                    bReady = true;
            }
            else
            {
                if (info.LastMonitor.RunStatus == OperateStatus.Online)
                    bReady = true;
            }
            return bReady;
        }
    }

    public class CompareBatteryProtection : Alarm2Compare
    {
        public CompareBatteryProtection()
        {
            m_supportType = DeviceType.Battery;
        }
        /// <summary>
        /// Never opens an event, so this rule only closes an event already running for its Type.
        /// </summary>
        protected override bool CheckEnter(Alarm2Passport device)
        {
            return false;
        }
        /// <summary>
        /// Protection is needed when the serial matches a listed series or the full charge capacity
        /// is below a cycle-based share of design capacity. For cycle 150 the share is 0.66, so a
        /// 3000 mAh design gives threshold 1980 and an FCC of 1900 still needs protection. With
        /// cycle 3 or less, or over 500, the share is 0 and only the serial test counts.
        /// </summary>
        protected bool CheckNeedProtect(BatteryInfo info)
        {
            if (CheckFailedProductSN(info))
                return true;

            float fccRange = FindFCCRange(info.Cycle);
            if (fccRange > 0)
            {
                // The cast truncates, e.g. 2999 × 0.7 = 2099.3 becomes 2099.
                int threshold = (int)(info.DesignCapacityInmAh * fccRange);
                if (info.FullChargeCapacityInmAh < threshold)
                    return true;
            }
            return false;
        }

        private bool CheckFailedProductSN(BatteryInfo info)
        {
            // Reads four characters from index 11; serials shorter than 15 characters match no series.
            if (info.BatterySN == null || info.BatterySN.Length < 15)
                return false;
            string series = info.BatterySN.Substring(11, 4);

            // Only the Venus and UPowerLarge spec types have series lists; any other spec type
            // never matches.
            switch (info.GetSpecType())
            {
                case BatterySpecType.Venus:
                    if (series == "1803")
                    {
                        return true;
                    }
                    break;
                case BatterySpecType.UPowerLarge:
                    if(series == "1803" || series == "1804")
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Bands exclude their lower end and include the upper, e.g. cycle 100 gives 0.7 and cycle
        /// 101 gives 0.66.
        /// </summary>
        protected float FindFCCRange(int cycle)
        {
            float fccRange = 0;
            if (cycle > 3 && cycle <= 100)
            {
                fccRange = 0.7f;
            }
            else if (cycle > 100 && cycle <= 200)
            {
                fccRange = 0.66f;
            }
            else if (cycle > 200 && cycle <= 300)
            {
                fccRange = 0.63f;
            }
            else if (cycle > 300 && cycle <= 400)
            {
                fccRange = 0.51f;
            }
            else if (cycle > 400 && cycle <= 500)
            {
                fccRange = 0.24f;
            }
            return fccRange;
        }

        /// <summary>
        /// Closes once protection is no longer needed and logs the closing to the console.
        /// </summary>
        protected override bool CheckLeave(Alarm2Passport device)
        {
            bool bReady = false;
            if (!CheckNeedProtect(device.BatteryInfo))
            {
                bReady = true;
                Console.WriteLine("Close battery fcc event, sn: " + device.BatteryInfo.BatterySN);
            }
            return bReady;
        }
    }

	public class CompareComputerCapacity : Alarm2Compare
	{
		public CompareComputerCapacity()
		{
			m_supportType = DeviceType.Computer;
		}
		protected override bool CheckEnter(Alarm2Passport device)
		{
            bool bReady = false;
            // Enters only while discharging with positive SumCurrent and capacity at or below
            // Value, e.g. Value 20 and capacity 20 enters with remark "20". Leaving needs only
            // capacity above Value, whatever the power status.
            if (device.ComputerInfo.LastMonitor.PowerStatus == AdaptorStatus.Discharging && device.ComputerInfo.LastMonitor.SumCurrent > 0 && device.ComputerInfo.LastMonitor.Capacity <= Value)
            {
                device.RemarkValue = device.ComputerInfo.LastMonitor.Capacity.ToString();
                bReady = true;
            }
            return bReady;
		}

		protected override bool CheckLeave(Alarm2Passport device)
		{
			bool bReady = false;
			if (device.ComputerInfo.LastMonitor.Capacity > Value)
			{
                bReady = true;
			}
			return bReady;
		}
	}

	public class CompareDiskCapacity : Alarm2Compare
	{
		public CompareDiskCapacity()
		{
			m_supportType = DeviceType.Computer;
		}
		protected override bool CheckEnter(Alarm2Passport device)
		{
			bool bReady = false;
			// A DiskCapacity of zero counts as no reading and never enters; leaving needs only
			// capacity above Value.
			if (device.ComputerInfo.LastMonitor.DiskCapacity > 0 && device.ComputerInfo.LastMonitor.DiskCapacity <= Value)
			{
				device.RemarkValue = device.ComputerInfo.LastMonitor.DiskCapacity.ToString();
				bReady = true;
			}
			return bReady;
		}

		protected override bool CheckLeave(Alarm2Passport device)
		{
			bool bReady = false;
			if (device.ComputerInfo.LastMonitor.DiskCapacity > Value)
			{
				bReady = true;
			}
			return bReady;
		}
	}

	public class CompareDiskLifespan : Alarm2Compare
	{
		public CompareDiskLifespan()
		{
			m_supportType = DeviceType.Computer;
		}
		protected override bool CheckEnter(Alarm2Passport device)
		{
			bool bReady = false;
			// Only Zeus or Venus series computers are tested. Enter needs DiskHealth from 0 up to
			// Value inclusive and a disk capacity reading.
			if (device.ComputerInfo.IsZeusSeries() || device.ComputerInfo.IsVenusSeries())
			{
				if ((int)device.ComputerInfo.LastMonitor.DiskHealth <= Value && device.ComputerInfo.LastMonitor.DiskHealth >= 0
					&& device.ComputerInfo.LastMonitor.DiskCapacity > 0)
				{
					device.RemarkValue = device.ComputerInfo.LastMonitor.DiskHealth.ToString();
					bReady = true;
				}
			}
			return bReady;
		}

		protected override bool CheckLeave(Alarm2Passport device)
		{
			bool bReady = false;
			if (device.ComputerInfo.IsZeusSeries() || device.ComputerInfo.IsVenusSeries())
			{
				if ((int)device.ComputerInfo.LastMonitor.DiskHealth > Value)
				{
					bReady = true;
				}
			}
			else
			{
				// Computers outside those series always pass the leave test, so any running event
				// for them closes on the next compare.
				bReady = true;
			}
			return bReady;
		}
	}

	public class CompareBatteryTemperature : Alarm2Compare
	{
		public CompareBatteryTemperature()
		{
			m_supportType = DeviceType.Battery;
		}
		protected override bool CheckEnter(Alarm2Passport device)
		{
			bool bRet = CheckTemperature(device.BatteryInfo, true);
			if (bRet)
				device.RemarkValue = device.BatteryInfo.LastMonitor.Temperature.ToString();
			return bRet;
		}

		protected override bool CheckLeave(Alarm2Passport device)
		{
			return CheckTemperature(device.BatteryInfo, false);
		}

		/// <summary>
		/// The limit depends on the current power status and spec type. With no limit or no bound,
		/// both tests fail and a running event stays open.
		/// </summary>
		private bool CheckTemperature(BatteryInfo info, bool bCheckEnter)
		{
			bool bSatisfy = false;
			BatteryMonitor monitor = info.LastMonitor;
			BatteryLimitation limit = BatterySpecManager.Instance.Limitation(BatteryThresholdType.Temperature, monitor.PowerStatus, info.GetSpecType());
			if (limit != null && limit.HasBound)
			{
				if (bCheckEnter)
				{
					if (limit.CheckOutBound(monitor.Temperature))
						bSatisfy = true;
				}
				else
				{
					if (!limit.CheckOutBound(monitor.Temperature))
						bSatisfy = true;
				}
			}
			return bSatisfy;
		}
	}

	public class CompareBatteryChargeCycle : Alarm2Compare
	{
		public CompareBatteryChargeCycle()
		{
			m_supportType = DeviceType.Battery;
		}
		protected override bool CheckEnter(Alarm2Passport device)
		{
			bool bReady = false;
			// The boundary counts as entering, e.g. Value 500 and cycle 500 opens the event; cycle
			// 499 closes it.
			if (device.BatteryInfo.Cycle >= Value)
			{
				device.RemarkValue = device.BatteryInfo.Cycle.ToString();
				bReady = true;
			}
			return bReady;
		}

		protected override bool CheckLeave(Alarm2Passport device)
		{
			bool bReady = false;
			if (device.BatteryInfo.Cycle < Value)
			{
				bReady = true;
			}
			return bReady;
		}

        /// <summary>
        /// HighCycle follows the event: true when it opens, false when it closes.
        /// </summary>
        protected override void UpdateProperty(Alarm2Passport device, bool bEventOn)
        {
            device.BatteryInfo.HighCycle = bEventOn;
        }
	}

	public class CompareBatteryChargingError : Alarm2Compare
	{
		/// <summary>
		/// Current magnitude at or below this counts as not charging; above it, charging is taken
		/// as resumed.
		/// </summary>
		private const float m_threshold = 50;

		public CompareBatteryChargingError()
		{
			m_supportType = DeviceType.Battery;
		}
		protected override bool CheckEnter(Alarm2Passport device)
		{
			bool bSatisfy = false;
            // Upower batteries are judged by gauge status. Others enter only on the client side or
            // when owned by MQTTDevice, while the leave test runs for every non-Upower battery.
            if (device.BatteryInfo.Owner == BatteryOwner.Upower)
            {
                bSatisfy = CheckUPowerCharging(device.BatteryInfo, true);
            }
            else if(device.ClientSide || device.BatteryInfo.Owner == BatteryOwner.MQTTDevice)
            {
				bSatisfy = CheckCharging(device.BatteryInfo.LastMonitor, device.ComputerInfo.LastMonitor, true);
			}
			if (bSatisfy)
				device.RemarkValue = device.BatteryInfo.LastMonitor.Current.ToString();
			return bSatisfy;
		}

		protected override bool CheckLeave(Alarm2Passport device)
		{
            bool bSatisfy = false;
            if (device.BatteryInfo.Owner == BatteryOwner.Upower)
            {
                bSatisfy = CheckUPowerCharging(device.BatteryInfo, false);
            }
            else   
            {
                bSatisfy = CheckCharging(device.BatteryInfo.LastMonitor, device.ComputerInfo.LastMonitor, false);
            }
            return bSatisfy;
		}

        /// <summary>
        /// Only Charging or UnCharge status is tested. Enter needs a current magnitude of at most
        /// 50 and capacity under 80. Capacity may also be at most one above the host average, or
        /// above the slot average for a charger. E.g. current 20, capacity 60 and host average 59
        /// give 60 ≤ 60, so it enters. Leaving needs current magnitude above 50.
        /// </summary>
        private bool CheckCharging(BatteryMonitor monitor, ComputerMonitor computer, bool bCheckEnter)
		{
			bool bSatisfy = false;
            if (monitor.PowerStatus == AdaptorStatus.Charging || monitor.PowerStatus == AdaptorStatus.UnCharge)
            {
                if (bCheckEnter)
                {
                    if(Math.Abs(monitor.Current) <= m_threshold && monitor.Capacity < 80)
                    {
                        if (!monitor.IsCharger())
                        {
                            if (monitor.Capacity <= computer.AvgHostCapacity + 1)
                                bSatisfy = true;
                        }
                        else
                        {
                            if (monitor.Capacity <= monitor.AvgChargerSlotCapacity + 1)
                                bSatisfy = true;
                        }
                    }
                }
                else
                {
                    if (Math.Abs(monitor.Current) > m_threshold)
                        bSatisfy = true;
                }
            }
            return bSatisfy;
        }

        /// <summary>
        /// Enters when the gauge reports BatteryTerminateCharge below 80 capacity. Leaves when the
        /// gauge is back to None and current magnitude exceeds 50, both only while Charging or
        /// UnCharge.
        /// </summary>
        private bool CheckUPowerCharging(BatteryInfo battery, bool bCheckEnter)
        {
            bool bSatisfy = false;
            if (battery.LastMonitor.PowerStatus == AdaptorStatus.Charging || battery.LastMonitor.PowerStatus == AdaptorStatus.UnCharge)
            {
                if (bCheckEnter)
                {
                    if (battery.GaugeStatus == BatteryGaugeAlarm.BatteryTerminateCharge &&
                        battery.LastMonitor.Capacity < 80)
                    {
                        bSatisfy = true;
                    }
                }
                else
                {
                    if (battery.GaugeStatus == BatteryGaugeAlarm.None &&
                        Math.Abs(battery.LastMonitor.Current) > m_threshold)
                    {
                        bSatisfy = true;
                    }
                }
            }
            return bSatisfy;
        }
	}

    public class CompareBatteryAttenuation : Alarm2Compare
    {
        public CompareBatteryAttenuation()
        {
            m_supportType = DeviceType.Battery;
        }
        protected override bool CheckEnter(Alarm2Passport device)
        {
            bool bReady = false;
            // Health at or below Value opens the event, with the health text from TranslateUtil as
            // its remark.
            if (device.BatteryInfo.Health <= Value)
            {
                device.RemarkValue = TranslateUtil.GetHealthText(device.BatteryInfo, false);
                bReady = true;
            }
            return bReady;
        }

        protected override bool CheckLeave(Alarm2Passport device)
        {
            bool bReady = false;
            if (device.BatteryInfo.Health > Value)
            {
                bReady = true;
            }
            return bReady;
        }

        /// <summary>
        /// LowFCC follows the event state.
        /// </summary>
        protected override void UpdateProperty(Alarm2Passport device, bool bEventOn)
        {
            device.BatteryInfo.LowFCC = bEventOn;
        }
    }


	public class CompareBatteryCurrent : Alarm2Compare
	{
		public CompareBatteryCurrent()
		{
			m_supportType = DeviceType.Battery;
		}
		protected override bool CheckEnter(Alarm2Passport device)
		{
			bool bRet = CheckCurrent(device.BatteryInfo, true);
			if (bRet)
				device.RemarkValue = device.BatteryInfo.LastMonitor.Current.ToString();
			return bRet;
		}

		protected override bool CheckLeave(Alarm2Passport device)
		{
			return CheckCurrent(device.BatteryInfo, false);
		}

		/// <summary>
		/// Tests the current's magnitude, so charging and discharging currents are held to the same
		/// bound. No limit or bound means neither enter nor leave.
		/// </summary>
		private bool CheckCurrent(BatteryInfo info, bool bCheckEnter)
		{
			bool bSatisfy = false;
			BatteryMonitor monitor = info.LastMonitor;
			BatteryLimitation limit = BatterySpecManager.Instance.Limitation(BatteryThresholdType.Current, monitor.PowerStatus, info.GetSpecType());
			if (limit != null && limit.HasBound)
			{
				if (bCheckEnter)
				{
					if (limit.CheckOutBound(Math.Abs(monitor.Current)))
						bSatisfy = true;
				}
				else
				{
					if (!limit.CheckOutBound(Math.Abs(monitor.Current)))
						bSatisfy = true;
				}
			}
			return bSatisfy;
		}
	}

	public class CompareBatteryVoltage : Alarm2Compare
	{
		public CompareBatteryVoltage()
		{
			m_supportType = DeviceType.Battery;
		}
		protected override bool CheckEnter(Alarm2Passport device)
		{
			bool bRet = CheckVoltage(device.BatteryInfo, true);
			if(bRet)
				device.RemarkValue = device.BatteryInfo.LastMonitor.Voltage.ToString();
			return bRet;
		}

		protected override bool CheckLeave(Alarm2Passport device)
		{
			return CheckVoltage(device.BatteryInfo, false);
		}

		/// <summary>
		/// The limit is chosen as for temperature, and a missing limit or bound also leaves a
		/// running event open.
		/// </summary>
		private bool CheckVoltage(BatteryInfo info, bool bCheckEnter)
		{
			bool bSatisfy = false;
			BatteryMonitor monitor = info.LastMonitor;
			BatteryLimitation limit = BatterySpecManager.Instance.Limitation(BatteryThresholdType.Voltage, monitor.PowerStatus, info.GetSpecType());
			if (limit != null && limit.HasBound)
			{
				if (bCheckEnter)
				{
					if (limit.CheckOutBound(monitor.Voltage))
						bSatisfy = true;
				}
				else
				{
					if (!limit.CheckOutBound(monitor.Voltage))
						bSatisfy = true;
				}
			}
			return bSatisfy;
		}
	}
}
