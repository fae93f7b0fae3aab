using System;
using System.Collections.Generic;
using valderen.Dravonix;
using valderen.Dravonix.DB;
using valderen.Dravonix.Remote;
using ClientAP.Hardware;

namespace ClientAP.Alarm
{
    /// <summary>
    /// The client side of Alarm2Manager: one rule set for this computer, its events and the
    /// action that opens them and sends them to the server. Everything runs under _trackKey.
    /// </summary>
    public class Alarm2Tracker
    {
        static Alarm2Tracker instance = null;
        private static readonly object _accessKey = new object();
        private static readonly object _trackKey = new object();

        public static Alarm2Tracker Instance
        {
            get
            {
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new Alarm2Tracker();
                    }
                    return instance;
                }
            }
        }

        HardwareSampler m_computer;
        Alarm2ClientMonitor m_monitor;
        Alarm2ClientCollector m_collector;
        Alarm2ClientAction m_action;

        /// <summary>
        /// Events ended more than a week ago are not loaded again.
        /// </summary>
        TimeSpan m_historySpan = new TimeSpan(7, 0, 0, 0);

        private Alarm2Tracker()
        {
            m_monitor = new Alarm2ClientMonitor();
            m_collector = new Alarm2ClientCollector();
            m_action = new Alarm2ClientAction(m_collector);
        }

        public void Initial(HardwareSampler computer)
        {
            lock (_trackKey)
            {
                _UpdateDevice(computer);
                LoadData(computer.GetDatabase());
            }
        }

        public void UpdateDevice(HardwareSampler computer)
        {
            lock (_trackKey)
            {
                _UpdateDevice(computer);
            }
        }

        private void _UpdateDevice(HardwareSampler computer)
        {
            m_computer = computer;
            m_action.SetupDevice(computer.Info);
        }

        /// <summary>
        /// The stored rule set is loaded, or the default one is created and saved on first start.
        /// Open events and the last week's ended ones go to the collector.
        /// </summary>
        void LoadData(DBAccess db)
        {
            try
            {
                List<Alarm2Monitor> vMonitors = db.QueryAllAlarmMonitor();
                if (vMonitors.Count > 0)
                {
                    m_monitor.Load(vMonitors[0]);
                }
                else
                {
                    m_monitor.CreateDefaultRule(m_computer.Info.IsZeusSeries());
                }
                SaveRule(db);

                List<Alarm2EventItem> vEvents = db.QueryRunningEvent();
                foreach (Alarm2EventItem item in db.QueryHistoryEvent(DateTime.UtcNow - m_historySpan))
                {
                    if (item.Status != AlarmEventStatus.Open)
                    {
                        vEvents.Add(item);
                    }
                }
                m_collector.LoadData(vEvents, db.QueryLastEventID());
                m_collector.UpdateEventProperty(m_monitor);
            }
            catch (Exception exp)
            {
                RuntimeLog.Instance.Exception("Load alarm data error,", exp);
            }
        }

        public Alarm2Compare QueryRule(AlertMonitorType type)
        {
            lock (_trackKey)
            {
                return m_monitor.QueryRule(type);
            }
        }

        /// <summary>
        /// Online check: events whose earlier send failed are sent again after the rules ran.
        /// </summary>
        public void DoCheck()
        {
            lock (_trackKey)
            {
                CheckAlarm(true);
            }
        }

        /// <summary>
        /// Offline check: the rules run and events are kept until the server can be reached.
        /// </summary>
        public void StartCheck()
        {
            lock (_trackKey)
            {
                CheckAlarm(false);
            }
        }

        private void CheckAlarm(bool bOnline)
        {
            try
            {
                ComputerInfo info = m_computer.Info;
                Alarm2DevicePack pack = new Alarm2DevicePack();
                pack.AddComputer(info);

                List<BatteryInfo> vBattery = new List<BatteryInfo>();
                m_computer.QueryAllBatteryInfo(vBattery);
                foreach (BatteryInfo battery in vBattery)
                {
                    pack.AddBattery(info, battery);
                }

                Alarm2Passport device = new Alarm2Passport(m_action);
                device.CompareTime = DateTime.UtcNow;
                while (pack.IsComputerValid)
                {
                    Alarm2Passport computerPassport = pack.GetComputer(device);
                    if (computerPassport != null)
                    {
                        m_monitor.Compare(computerPassport);
                    }
                }
                while (pack.IsBatteryValid)
                {
                    Alarm2Passport batteryPassport = pack.GetBattery(device);
                    if (batteryPassport != null && batteryPassport.ComputerID == info.ComputerID)
                    {
                        m_monitor.Compare(batteryPassport);
                    }
                }
                m_collector.CollectEvent();

                if (bOnline)
                {
                    SendWaitingEvent();
                }

                DBAccess db = m_computer.GetDatabase();
                if (db != null)
                {
                    SaveRule(db);

                    List<Alarm2EventItem> vAddEventList = new List<Alarm2EventItem>();
                    List<Alarm2EventItem> vModifyEventList = new List<Alarm2EventItem>();
                    m_collector.GetModifyEvent(vAddEventList, vModifyEventList);
                    if (vAddEventList.Count > 0 || vModifyEventList.Count > 0)
                    {
                        db.SaveAlarm2Event(vAddEventList, vModifyEventList);
                    }
                }

                ShowEvent();
            }
            catch (Exception exp)
            {
                RuntimeLog.Instance.Exception("Check client alarm error,", exp);
            }
        }

        private void SendWaitingEvent()
        {
            List<Alarm2EventItem> vList = new List<Alarm2EventItem>();
            foreach (Alarm2EventItem item in m_collector.GetAllEvent())
            {
                if (item.Action == AlertActionType.SendToServer)
                {
                    vList.Add(item);
                }
            }

            if (vList.Count > 0 && m_action.SendEventToServer(vList))
            {
                m_collector.SetAllReported();
                foreach (Alarm2EventItem item in vList)
                {
                    item.NeedSave = true;
                }
            }
        }

        /// <summary>
        /// The window shows the open events first; more than one open type shows the shared icon.
        /// </summary>
        private void ShowEvent()
        {
            if (ClientWnd.Instance.Window == null)
            {
                return;
            }

            List<Alarm2EventItem> vList = m_collector.GetAllEvent();
            int iActive = 0;
            bool bMultiAlert = false;
            foreach (Alarm2EventItem item in vList)
            {
                if (item.Status == AlarmEventStatus.Open)
                {
                    if (iActive > 0 && item.AlertType != vList[0].AlertType)
                    {
                        bMultiAlert = true;
                    }
                    iActive++;
                }
            }
            ClientWnd.Instance.Window.ShowAlarm2Event(vList, iActive, bMultiAlert);
        }

        /// <summary>
        /// Takes the alarm rules out of a rule command from the server into this computer's rule
        /// set; the client's own preferred actions are applied again afterwards.
        /// </summary>
        public void ExtractAlarmCommand(CommandTask task)
        {
            lock (_trackKey)
            {
                List<CommandItem> vList;
                if (Alarm2Creator.IsChangeAlarmCommand(task, out vList))
                {
                    m_monitor.ModifyRule(Alarm2Creator.ConvertCommandItem(vList));
                    m_monitor.UpdateClientPreferRule();
                    m_collector.UpdateEventProperty(m_monitor);

                    DBAccess db = m_computer.GetDatabase();
                    if (db != null)
                    {
                        try
                        {
                            SaveRule(db);
                        }
                        catch (Exception exp)
                        {
                            RuntimeLog.Instance.Exception("Save alarm rule error,", exp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports a single event of this computer, such as a failed command or an issue report,
        /// with the message as its remark.
        /// </summary>
        public void SendEventToServer(AlertMessageType type, string csMessage)
        {
            lock (_trackKey)
            {
                Alarm2EventItem item = new Alarm2EventItem();
                item.AlertType = type;
                item.Status = AlarmEventStatus.Open;
                item.Remark = csMessage;
                item.NotifyMessage = csMessage;
                item.LogTime = ServerTime.Instance.ToServerTime(DateTime.Now);

                Alarm2Passport device = new Alarm2Passport(m_action);
                device.TargetType = DeviceType.Computer;
                device.ComputerInfo = m_computer.Info;
                device.SetupEvent(item);

                List<Alarm2EventItem> vList = new List<Alarm2EventItem>();
                vList.Add(item);
                m_action.SendEventToServer(vList);
            }
        }

        private void SaveRule(DBAccess db)
        {
            List<Alarm2Monitor> vAddMonitorList = new List<Alarm2Monitor>();
            List<Alarm2Monitor> vModifyMonitorList = new List<Alarm2Monitor>();
            if (m_monitor.NewInsert)
            {
                vAddMonitorList.Add(m_monitor);
                m_monitor.NewInsert = false;
            }
            else if (m_monitor.NeedSave)
            {
                vModifyMonitorList.Add(m_monitor);
                m_monitor.NeedSave = false;
            }
            if (vAddMonitorList.Count > 0 || vModifyMonitorList.Count > 0)
            {
                db.SaveAlarm2Monitor(vAddMonitorList, vModifyMonitorList);
            }

            List<Alarm2Compare> vAddRuleList = new List<Alarm2Compare>();
            List<Alarm2Compare> vModifyRuleList = new List<Alarm2Compare>();
            m_monitor.GetModifyRule(vAddRuleList, vModifyRuleList);
            if (vAddRuleList.Count > 0 || vModifyRuleList.Count > 0)
            {
                db.SaveAlarm2Compare(vAddRuleList, vModifyRuleList);
            }
        }
    }
}
