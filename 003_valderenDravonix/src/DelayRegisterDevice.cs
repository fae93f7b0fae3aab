/*
 * Buffers newly reported computers and batteries and writes them to the database in batches from a
 * timer thread. Adds append under one lock and start a periodic timer if none exists; each tick,
 * holding the same lock, passes both lists to the database object. A tick that finds both lists
 * empty disposes the timer and clears the field, so the next add starts a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace valderen.Dravonix
{
	class DelayRegisterDevice
	{
		private Timer m_registerTimer = null;
		System.Collections.Generic.List<ComputerInfo> m_vRegisterComputer = new System.Collections.Generic.List<ComputerInfo>();
		System.Collections.Generic.List<BatteryInfo> m_vRegisterBattery = new System.Collections.Generic.List<BatteryInfo>();
		private valderen.Dravonix.DB.DBAccess m_dbAccess = null;
		private int m_registerInterval = 2;		//two seconds
		private readonly Object _accessKey = new object();

		public DelayRegisterDevice(valderen.Dravonix.DB.DBAccess db)
		{
			m_dbAccess = db;
		}

		public void AddNewComputer(ComputerInfo info)
		{
			lock (_accessKey)
			{
				m_vRegisterComputer.Add(info);
				CheckStartTimer();
			}
		}

		public void AddNewBattery(System.Collections.Generic.List<BatteryInfo> vBattery)
		{
			lock (_accessKey)
			{
				foreach (var x in vBattery)
				{
					m_vRegisterBattery.Add(x);
				}
				CheckStartTimer();
			}
		}

		public bool IsNeedRegister()
		{
			bool bNeed = false;
			lock (_accessKey)
			{
				if (m_vRegisterComputer.Count > 0 || m_vRegisterBattery.Count > 0)
					bNeed = true;
			}
			return bNeed;
		}

		private void CheckStartTimer()
		{
			if (m_registerTimer != null)
				return;
			// Both due time and period are 2 * 1000 = 2000 ms, so the first flush comes two
			// seconds after the add that starts the timer.
			m_registerTimer = new Timer(RegisterNewDeviceTick, null, m_registerInterval * 1000, m_registerInterval * 1000);
		}

		private void RegisterNewDeviceTick(object state)
		{
			lock (_accessKey)
			{
				if (m_vRegisterComputer.Count > 0 || m_vRegisterBattery.Count > 0)
				{
					try
					{
						m_dbAccess.InserDeviceRegister(m_vRegisterComputer, m_vRegisterBattery);
						m_vRegisterComputer.Clear();
						// The lists are cleared only after the insert returns; if it throws, the
						// entries stay and are retried on the next tick.
						m_vRegisterBattery.Clear();
					}
					catch (Exception ex)
					{
						RuntimeLog.Instance.Exception("Register new device error,", ex);
					}
				}
				else
				{
					//kill self
					if (m_registerTimer != null)
					{
						m_registerTimer.Dispose();
						m_registerTimer = null;
					}
				}
			}
		}
	}
}
