/*
 * Base for alarm rules: serialisable settings plus a Compare step that tests one device against
 * the rule. Compare skips devices of another type when a support type is set and prepares the
 * device. It then calls CheckEnter if no event of this rule's Type is running, or CheckLeave if
 * one is. On success it runs DoAction and UpdateProperty. The base checks return false, so a plain
 * Alarm2Compare never opens or closes an event.
 */
using System.Runtime.Serialization;
using System;

namespace valderen.Dravonix.Remote
{
	[DataContract]
	public class Alarm2Compare
	{
		/// <summary>
		/// Undefine means no device-type filter; subclasses set a type in their constructors.
		/// </summary>
		protected DeviceType m_supportType = DeviceType.Undefine;

		[DataMember]
		public int MonitorID { get; set; }

		[DataMember]
		public AlertMonitorType Type { get; set; }

		[DataMember]
		public int Value { get; set; }

		[DataMember]
		public string Message { get; set; }

		[DataMember]
		public string Param { get; set; }

		[DataMember]
		public AlertActionType Action { get; set; }

		[DataMember]
		public bool Disable { get; set; }

		public bool NewInsert { get; set; }
		public bool NeedSave { get; set; }

        public bool SkipCompare { get; set; }
        public int AccessCount { get; set; }

		public Alarm2Compare()
		{
			Message = string.Empty;
			Param = string.Empty;
		}

		public Alarm2Compare Clone()
		{
			Alarm2Compare item = new Alarm2Compare();
			item.Copy(this);
			return item;
		}

		/// <summary>
		/// MonitorID and the unserialised flags are not copied, so a Clone starts with MonitorID 0
		/// and every flag false.
		/// </summary>
		public void Copy(Alarm2Compare input)
		{
			Type = input.Type;
			Value = input.Value;
			Message = input.Message;
			Param = input.Param;
			Action = input.Action;
			Disable = input.Disable;
		}

		public void Compare(Alarm2Passport device)
		{
			if (m_supportType != DeviceType.Undefine)
			{
				if (device.TargetType != m_supportType)
					return;
			}
			device.Prepare();

			if (device.IsEventRunning(Type) == false)
			{
				if (CheckEnter(device))
				{
					device.DoAction(AlarmEventStatus.Open, this);
					UpdateProperty(device, true);
				}
			}
			else
			{
				if (CheckLeave(device))
				{
					device.DoAction(AlarmEventStatus.Close, this); 
					UpdateProperty(device, false);
				}
			}
		}

		public void SetSupportType (DeviceType type)
		{
			m_supportType = type;
		}

		protected virtual bool CheckEnter(Alarm2Passport device)
		{
			return false;
		}

		protected virtual bool CheckLeave(Alarm2Passport device)
		{
			return false;
		}

        protected virtual void UpdateProperty(Alarm2Passport device, bool bEventOn)
        { }
	}
}
