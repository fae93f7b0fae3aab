/*
 * Wraps one BatteryInfo record as a bindable item used both as a list row and as a grid slot. Most
 * properties are read-only views of the record and its latest monitor sample. They either format
 * values as text, map states to icons through ResourceManager, or expose raw numbers for column
 * sorting. Nothing notifies when the record's data changes: an owner calls RefreshUI, whose
 * notices depend on IsListView, or RefreshLanguage for the date texts. Selection, mouse-down and
 * edit state are kept in private flags whose setters notify the properties derived from them.
 */
using System;
using ShareUILibrary;
using System.Windows.Media.Imaging;
using valderen.Dravonix;
using System.Windows;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Controls;

namespace ManagerAP.Monitor
{
    //聯機監視list/grid item
    public class BatteryMonitorItem : NotifyBase
    {
        private BatteryInfo        m_info;
        private bool          m_bMouseDown;
        private bool          m_bSelected;
        private bool          m_bEnterEdit;
        /// <summary>
        /// Decides which notices RefreshUI and RefreshLanguage raise. AllBatteryView sets it to
        /// false for its grid slots.
        /// </summary>
        private bool          m_bIsListView;
        public bool IsListView {
            get { return m_bIsListView; }
            set { m_bIsListView = value; }
        }

        #region Show Item Property
        /// <summary>
        /// May be null; the search properties then fall back to empty text, a null brush and false.
        /// </summary>
        private SearchHightModel m_searchModel;

        public SearchHightModel SearchModel
        {
            get { return m_searchModel; }
            set { m_searchModel = value; }
        }

        public string SearchText
        {
            get
            {
                if (this.SearchModel != null)
                {
                    return this.SearchModel.SearchText;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public System.Windows.Media.SolidColorBrush HighLightColor
        {
            get {
                if (this.SearchModel != null)
                {
                    return this.SearchModel.HightLightColor;
                }
                else
                {
                    return null;
                }
            }
        }

        public bool IsHighLight
        {
            get {
                return this.SearchModel != null && this.SearchModel.IsHightLight;
            }
        }

        public bool IsMatchCase
        {
            get
            {
                return this.SearchModel != null && this.SearchModel.IsMatchCase;
            }
        }

        public string Title//use this for group by
        {
            get
            {
                return CollectUtil.BindTableString(m_info.Name, false);
            }
        }
        public string Capacity
        {
            get
            {
                // The capacity's default ToString is followed by a percent sign, so 85 becomes
                // "85%".
                return string.Format("{0}%",m_info.LastMonitor.Capacity.ToString(), 1);
            
            }
        }
        public string Cycle
        {
            get
            {
                return m_info.Cycle.ToString();            
            }
        }
        public string Current
        {
            get
            {
                // The #0 pattern rounds to a whole number and keeps at least one digit: 1234.6
                // becomes "1235mA" and 0.4 becomes "0mA".
                return string.Format("{0}mA", m_info.LastMonitor.Current.ToString("#0"));                
            }
        }
        public string Voltage
        {
            get
            {
                // Three decimals are always shown, so 12.3456 becomes "12.346V" and 12 becomes
                // "12.000V".
                return string.Format("{0}V", m_info.LastMonitor.Voltage.ToString("#0.000"));
            }
        }
        public string Temperature
        {
            get
            {
                // Two decimals are always shown, so 31.5 becomes "31.50℃".
                return string.Format("{0}℃", m_info.LastMonitor.Temperature.ToString("#0.00"));
            }
        }
        public double CapacityPercent
        {
            get
            {
                return m_info.LastMonitor.Capacity;             
            }
        }
        public string Health
        {
            get
            {
                return TranslateUtil.GetHealthText(m_info, true);
            }
        }
        public string ComputerName
        {
            get 
            {
                // The looked-up name is written back into the record, so later reads skip the
                // lookup. If the computer id is not in the device map, a shared flag on
                // RelationTracker is raised.
                if (string.IsNullOrEmpty(m_info.ComputerName))//不會去read devices, 為了效率
                {
                    m_info.ComputerName = Model.RelationTracker.Instance.DeviceMap.TranslateName(m_info.LastMonitor.ComputerID);
                    if (!Model.RelationTracker.Instance.DeviceMap.IsDeviceExist(m_info.LastMonitor.ComputerID))
                    {
                        Model.RelationTracker.Instance.ComputerNotMatch = true;
                    }
                }

                return CollectUtil.BindTableString(m_info.ComputerName, false); 
            }
        }

        public string DesignCapacity
        {
            get
            {
                return string.Format("{0}mA", m_info.DesignCapacityInmAh.ToString("#0"));
            }
        }

        public string FCC
        {
            get
            {
                return string.Format("{0}mA", m_info.FullChargeCapacityInmAh.ToString("#0"));
            }
        }

        public string DesignVoltage
        {
            get
            {
                return string.Format("{0}V", m_info.DesignVoltage.ToString("#0.0"));
            }
        }

        public string SNValue
        {
            get
            {
                return CollectUtil.BindTableString(m_info.BatterySN, false);
            }
        }

        public string ManufactureDate
        {
            get
            {
                DateTime dt = m_info.ManufactureDate;
                // ToLocalTime leaves a Local-kind value unchanged and treats an Unspecified one as
                // UTC before converting it.
                dt = dt.ToLocalTime();
                return dt.ToShortDateString();
            }
        }

        public string FirstUseDate
        {
            get
            {
                return TranslateUtil.ConvertDisplayDate(m_info.FirstUseDate); 
            }
        }

        public string LastReportDate
        {
            get
            {
                return TranslateUtil.ConvertDisplayDate(m_info.LastReportTime);
            }
        }



        public string Duration
        {
            get 
            {
                // Unlike DurationOrder, this span is not clamped, so a report time earlier than
                // first use passes a negative span to ConvertDayTimeSpan.
                TimeSpan ts = m_info.LastReportTime - m_info.FirstUseDate;

                return TranslateUtil.ConvertDayTimeSpan(ts);
            }
        }


        #endregion

        public BatteryMonitorItem   (BatteryInfo info) 
        {
            // The record is held as given, and Info hands out that same object. This is how
            // ProcSlotConnect can mark a placeholder Offline after construction.
            UpdateData(info);        
        }
        #region Data function
        public string GroupName
        {
            // These relation names and orders are looked up in the shared device map on every
            // read, keyed by the computer id of the latest sample.
            get { return CollectUtil.BindTableString(Model.RelationTracker.Instance.DeviceMap.QueryRelationName(ComputerRelationType.Group, this.Info.LastMonitor.ComputerID), true); }
        }

        public string LocationName
        {
            get { return CollectUtil.BindTableString(Model.RelationTracker.Instance.DeviceMap.QueryRelationName(ComputerRelationType.Location, this.Info.LastMonitor.ComputerID), true); }
        }

        public string RegionName
        {
            get { return CollectUtil.BindTableString(Model.RelationTracker.Instance.DeviceMap.QueryRelationName(ComputerRelationType.Region, this.Info.LastMonitor.ComputerID), true); }
        }

        public int GroupOrder
        {
            get { return Model.RelationTracker.Instance.DeviceMap.QueryRelationOrder(ComputerRelationType.Group, this.Info.LastMonitor.ComputerID); }
        }

        public int LocationOrder
        {
            get { return Model.RelationTracker.Instance.DeviceMap.QueryRelationOrder(ComputerRelationType.Location, this.Info.LastMonitor.ComputerID); }
        }

        public int RegionOrder
        {
            get { return Model.RelationTracker.Instance.DeviceMap.QueryRelationOrder(ComputerRelationType.Region, this.Info.LastMonitor.ComputerID); }
        }

        public BatteryMonitorItem ObjLink
        {
            get { return this; }
        }
        #endregion
        #region UI function
        public bool IsMouseDown
        {
            get
            {
                return m_bMouseDown;
            }
            set
            {
                m_bMouseDown = value;
                // Only ShowActive is notified; IsMouseDown itself raises no notice.
                this.OnPropertyChanged("ShowActive");
            }
        }

        public Visibility ShowActive
        {
            get
            {
                // Hidden rather than Collapsed keeps the element's layout space, so the cell does
                // not change size when pressed.
                return m_bMouseDown ? Visibility.Visible : Visibility.Hidden;
            }
        }
        #endregion
        #region Image
        public BitmapImage PowerIcon
        {
            get
            {
                // Any status other than Charging, FullCharge or Discharging falls through to the
                // error icon. Discharging shows no icon at all.
                DpiImageID imageID = DpiImageID.MONITOR_BATTERY_ERROR;

                if (m_info.LastMonitor.PowerStatus == AdaptorStatus.Charging ||
                     m_info.LastMonitor.PowerStatus == AdaptorStatus.FullCharge)
                {
                    imageID = DpiImageID.MONITOR_AC;
                }
                else
                if (m_info.LastMonitor.PowerStatus == AdaptorStatus.Discharging)
                {
                    return null;
                }

                return ResourceManager.Instance.GetImage(imageID);
            }
        }

        public BitmapImage RunTimeIcon
        {
            get
            {
                // Every run status other than Offline shows the N/A icon.
                DpiImageID imageID = DpiImageID.MONITOR_NA;

                if (m_info.LastMonitor.RunStatus == OperateStatus.Offline)
                {
                    imageID = DpiImageID.MONITOR_OFF_LINE;
                }

                return ResourceManager.Instance.GetImage(imageID);
            }
        }

        public BitmapImage AlarmIcon
        {
            get 
            { 
                // The alert type itself is passed to GetImage as the image key.
                return ResourceManager.Instance.GetImage(m_info.LastMonitor.AlertType);        
            }
        }

        public BitmapImage HealthIcon
        {
            get
            {
                // LowFCC alone chooses between the alert and the normal health icon.
                if (m_info.LowFCC)
                {
                    return ResourceManager.Instance.GetImage(DpiImageID.IconBatteryHealthAlert);                
                }
                else
                {
                    return ResourceManager.Instance.GetImage(DpiImageID.IconBatteryHealth);                
                }
            }
        }

        public BitmapImage CycleIcon
        {
            get
            {
                if (m_info.HighCycle)
                {
                    return ResourceManager.Instance.GetImage(DpiImageID.IconBatteryCycleAlert);
                }
                else
                {
                    return ResourceManager.Instance.GetImage(DpiImageID.IconBatteryCycle);
                }
            }
        }
        #endregion

        public BatteryInfo Info
        {
            get
            {
                return m_info;
            }
        }

        public void UpdateData(BatteryInfo newInfo)
        {
            m_info = newInfo;
        }

        public void RefreshUI()
        {
            OnPropertyChanged("Title");
            OnPropertyChanged("Capacity");
            OnPropertyChanged("CapacityPercent");
            OnPropertyChanged("Cycle");
            OnPropertyChanged("Health");

            // The first five notices apply to both views. List rows also re-read measurements,
            // icons, the computer name and dates, while grid slots re-read only the slot icons and
            // SlotEnable.
            if (m_bIsListView)
            { 
                OnPropertyChanged("Current");
                OnPropertyChanged("Voltage");
                OnPropertyChanged("Temperature");
                OnPropertyChanged("PowerIcon");
                OnPropertyChanged("RunTimeIcon");
                OnPropertyChanged("AlarmIcon");
                OnPropertyChanged("ComputerName");
                OnPropertyChanged("FCC");
                OnPropertyChanged("LastReportDate");
                OnPropertyChanged("Duration");
            }
            else
            {
                OnPropertyChanged("CycleIcon");
                OnPropertyChanged("HealthIcon");
                OnPropertyChanged("SlotEnable");
            }
        }

        public void RefreshLanguage()
        {
            // Grid slots raise nothing here; only list rows re-read their date and duration texts.
            if (m_bIsListView)
            { 
                OnPropertyChanged("ManufactureDate");
                OnPropertyChanged("FirstUseDate");
                OnPropertyChanged("LastReportDate");
                OnPropertyChanged("Duration");
            }
        }

        public Visibility SlotEnable
        {
            get
            {
                // Offline slots, including the placeholders AllBatteryView adds for missing sides,
                // are hidden but keep their space.
                return (m_info.LastMonitor.RunStatus == OperateStatus.Offline) ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public bool Selected
        {
            get
            {
                return m_bSelected;
            }
            set
            {
                m_bSelected = value;
                OnPropertyChanged("Selected");
            }
        }

        public string BatteryName
        {
            get { return m_info.Name; }
            set { 
                m_info.Name = value;
                // The name is written into the shared record and Title is notified; BatteryName
                // itself is not.
                OnPropertyChanged("Title");
            }
        }
        public bool EnterEdit
        {
            get
            {
                return m_bEnterEdit;
            }
            set
            {
                // ShowEdit and ShowProperty are always opposite to each other, so both are
                // notified together.
                m_bEnterEdit = value;
                this.OnPropertyChanged("ShowEdit");
                this.OnPropertyChanged("ShowProperty");
            }
        }
        public Visibility ShowEdit
        {
            get
            {
                return m_bEnterEdit ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public Visibility ShowProperty
        {
            get
            {
                return m_bEnterEdit ? Visibility.Hidden : Visibility.Visible;
            }
        }

        #region embedded Columns Order Sort
        /// <summary>
        /// Raw values for column sorting, so columns order by number and not by formatted text; as
        /// text, "9mA" would sort after "10mA".
        /// </summary>
        public int AlarmStatusOrder { get { return TranslateUtil.GetAlarmStatusOrder(m_info.LastMonitor.AlertType); } }
        public int PowerStatusOrder { get { return (int)m_info.LastMonitor.PowerStatus; } }
        public float HealthOrder { 
            get 
            {
                // Full-charge capacity as a percentage of design capacity, capped at 100, and 0
                // when the design capacity is 0 or less. Example: FCC 4500 with design 5000 gives
                // 90, and FCC 5200 gives 104, which is capped to 100.
                float healthPercent = 0.0f;
                if (m_info.DesignCapacityInmAh > 0) healthPercent = ((float)m_info.FullChargeCapacityInmAh / (float)m_info.DesignCapacityInmAh) * 100;
                if (healthPercent > 100) healthPercent = 100;   
                return healthPercent;
            } 
        }
        public int CycleOrder { get { return m_info.Cycle; } }
        public float CurrentOrder { get { return m_info.LastMonitor.Current; } }
        public float VoltageOrder { get { return m_info.LastMonitor.Voltage; } }
        public float TemperatureOrder { get { return m_info.LastMonitor.Temperature; } }
        public long ManufactureDateOrder { get { return m_info.ManufactureDate.Ticks; } }
        public long FirstUseDateOrder { get { return m_info.FirstUseDate.Ticks; } }
        public long LastReportDateOrder { get { return m_info.LastReportTime.Ticks; } }
        public long DurationOrder { 
            get 
            {
                long durationOrder = 0;
                TimeSpan ts = m_info.LastReportTime - m_info.FirstUseDate;
                // Yields 0 when the last report is not after first use, so such rows sort together
                // with zero-length durations.
                if (m_info.LastReportTime > m_info.FirstUseDate)   durationOrder = ts.Ticks;
                return durationOrder;
            }
        }
        public int DesignCapacityOrder { get { return m_info.DesignCapacityInmAh; } }
        public int FCCOrder { get { return m_info.FullChargeCapacityInmAh; } }
        public float DesignVoltageOrder { get { return m_info.DesignVoltage; } }
        /// <summary>
        /// ProcSlotConnect sorts a device's online batteries by this value.
        /// </summary>
        public int SlotOrder { get { return m_info.LastMonitor.SlotID; } }
        public int RuntimeOrder { get { return (int)m_info.LastMonitor.RunStatus; } }
        #endregion
    }
}
