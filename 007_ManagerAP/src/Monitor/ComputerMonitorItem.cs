/*
 * Wraps one ComputerInfo as a bindable row or tile for the monitor views. Display strings, icons
 * and visibility values are built from m_info and its LastMonitor snapshot each time they are
 * read. The matching *Order properties give raw numbers for sorting, with fixed values for unknown
 * readings. No getter announces its own changes. After UpdateData swaps the record, callers use
 * RefreshUI, RefreshRelation or RefreshLanguage, and IsListView decides whether only the tile
 * subset or all list columns are re-announced. Search highlighting reads through a
 * SearchHightModel that several items can share.
 */
using System;
using LanguagePack;
using System.Windows.Media.Imaging;
using ShareUILibrary;
using System.Windows;
using valderen.Dravonix;
using ManagerAP.Model;

namespace ManagerAP.Monitor
{
    public class ComputerMonitorItem : NotifyBase
    {
        /// <summary>
        /// Every getter reads this record. UpdateData replaces it.
        /// </summary>
        private ComputerInfo        m_info;

        /// <summary>
        /// Backing fields for IsMouseDown, Selected and EnterEdit.
        /// </summary>
        private bool                m_bMouseDown;
        private bool                m_bSelected;
        private bool                m_bEnterEdit;
        
        public ComputerMonitorItem(ComputerInfo info)
        {
            m_info = info;
        }

        #region Element

        /// <summary>
        /// When false, as in the grid view, the refresh methods raise only the tile properties and
        /// skip the list columns.
        /// </summary>
        public bool IsListView { get; set; }

        public string Title
        {
            get { return CollectUtil.BindTableString(m_info.Name, false); }
        }
        public string Capacity
        {
            // A capacity of 57 gives "57%". It is built even when IsCapacityValid fails, because
            // CapacityNA and ShowCapacityBar handle that case.
            get { return m_info.LastMonitor.Capacity.ToString() + "%"; }
        }
        public string CapacityNA
        {
            // Returns an empty string while the capacity is valid, so it shows nothing next to
            // Capacity.
            get 
            {
                if (IsCapacityValid() == false)
                {
                    return LangManager.Instance.LS("IDS_DATA_NA");
                }
                return String.Empty; 
            }
        }
        /// <summary>
        /// A FullCharge adaptor status shows the AC adaptor caption in place of a time.
        /// </summary>
        public string RemainTime
        {
            get
            {
                if (m_info.LastMonitor.PowerStatus == AdaptorStatus.FullCharge)
                {
                    return LangManager.Instance.LS("IDS_TABLE_ACADAPTOR");
                }
                return CollectUtil.BindTableString(TranslateUtil.ConvertTimeSpan(m_info.LastMonitor.RemainTime), true);
            }
        }
        /// <summary>
        /// Returns an object rather than a string: the localized caption for FullCharge, the N/A
        /// text for a zero TimeSpan, or otherwise the raw TimeSpan for the binding to format.
        /// </summary>
        public object RemainTimeValue
        {
            get
            {
                if (m_info.LastMonitor.PowerStatus == AdaptorStatus.FullCharge)
                {
                    return LangManager.Instance.LS("IDS_TABLE_ACADAPTOR");
                }
                else if (m_info.LastMonitor.RemainTime.Ticks == 0)
                {
                    return LangManager.Instance.LS("IDS_DATA_NA");
                }
                return m_info.LastMonitor.RemainTime;
            }
        }
        public string CpuUsage
        {
            get { return m_info.LastMonitor.CpuUsage.ToString() + "%"; }
        }
        public string WifiSignal
        {
            get 
            {
                // -1 marks a missing reading and shows N/A. A reading of 72 gives "72%".
                if (m_info.LastMonitor.WLanSignal == -1)
                {
                    return LangManager.Instance.LS("IDS_DATA_NA");
                } 
                return m_info.LastMonitor.WLanSignal.ToString() + "%";
            }
        }
        public string WifiSSID
        {
            get { return CollectUtil.BindTableString(m_info.LastMonitor.WLanSSID, true); }
        }
        /// <summary>
        /// Lazy lookup: while GroupName is empty, RelationTracker is asked to fill it into m_info,
        /// so reading this getter can change the shared ComputerInfo. RefreshLanguage empties it to
        /// force this lookup again.
        /// </summary>
        public string GroupName
        {
            get 
            {
                if (String.IsNullOrEmpty(m_info.GroupName))
                {
                    RelationTracker.Instance.UpdateRelationName(ComputerRelationType.Group, m_info);
                }
                return m_info.GroupName; 
            }
        }
        public string LocationName
        {
            get
            {
                if (string.IsNullOrEmpty(m_info.Location))
                {
                    RelationTracker.Instance.UpdateRelationName(ComputerRelationType.Location, m_info);
                }
                return m_info.Location;
            }
        }
        public string RegionName
        {
            get
            {
                if (String.IsNullOrEmpty(m_info.RegionName))
                {
                    RelationTracker.Instance.UpdateRelationName(ComputerRelationType.Region, m_info);
                }
                return m_info.RegionName;
            }
        }
        public string SumCurrent
        {
            get
            {
                string vs = string.Empty;
                // A zero total gives an empty string rather than "0Wh". A total of 12 gives
                // "12Wh".
                if (m_info.LastMonitor.SumConsumption != 0)
                {
                    vs = m_info.LastMonitor.SumConsumption.ToString() + "Wh";
                }
                return CollectUtil.BindTableString(vs, true);
            }
        }
        public string SNValue
        {
            get { return CollectUtil.BindTableString(m_info.ComputerSN, true); }
        }
        public string FirstUseDate
        {
            get
            {
                // FirstUseDate is not raised by RefreshUI, only by RefreshLanguage.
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
                // Subtracts first use from last report. For example, ten days apart passes a
                // ten-day TimeSpan. Unlike DurationOrder, the difference is not clamped at zero.
                return TranslateUtil.ConvertDayTimeSpan(m_info.LastReportTime - m_info.FirstUseDate);
            }
        }
        public string NetworkIPAddress
        {
            get { return CollectUtil.BindTableString(m_info.NetworkIP, true); }
        }
        public string AccountName
        {
            get { return CollectUtil.BindTableString(m_info.WinAccountName, true); }
        }
        public string ProductName
        {
            get { return CollectUtil.BindTableString(m_info.ProductName, true); }
        }
        public string ECVersion
        {
            get { return CollectUtil.BindTableString(m_info.ECVersion, true); }
        }
        public string ECSDKVersion
        {
            get { return CollectUtil.BindTableString(m_info.ECSDKVersion, true); }
        }
        public string BIOSVersion
        {
            get { return CollectUtil.BindTableString(m_info.BIOSVersion, true); }
        }
        public string DravonixVersion
        {
            get { return CollectUtil.BindTableString(m_info.DravonixVersion, true); }
        }

        public double CapacityPercent
        {
            get { return m_info.LastMonitor.Capacity; }
        }

        /// <summary>
        /// Exposes the item itself as a property so a binding path can reach the whole object.
        /// </summary>
        public ComputerMonitorItem ObjLink
        {
            get { return this; }
        }

        public string NetworkUp
        {
            get
            {
                // The speed is multiplied by 8 to express it in bits. 1,000 becomes 8,000 with the
                // unit "bps".
                return TranslateUtil.TranslateMeasureUnit(m_info.LastMonitor.NetworkUpSpeed * 8, ("bps"));
            }
        }

        public string NetworkDown
        {
            get
            {
                return TranslateUtil.TranslateMeasureUnit(m_info.LastMonitor.NetworkDownSpeed * 8, ("bps"));
            }
        }

        public string HarddiskRead
        {
            get
            {
                // Disk speeds are passed unscaled, with the unit "B/s".
                return TranslateUtil.TranslateMeasureUnit(m_info.LastMonitor.HardDiskReadSpeed, ("B/s"));
            }
        }

        public string HarddiskWrite
        {
            get
            {
                return TranslateUtil.TranslateMeasureUnit(m_info.LastMonitor.HardDiskWriteSpeed, ("B/s"));
            }
        }

        public string DiskHealth
        {
            get
            {
                string vs = string.Empty;
                // A negative health value means no reading and gives an empty string. A value of 0
                // still shows as "0%".
                if (m_info.LastMonitor.DiskHealth >= 0)
                {
                    vs = m_info.LastMonitor.DiskHealth.ToString() + "%";
                }
                return CollectUtil.BindTableString(vs, true);
            }
        }

        public string Activation
        {
            get
            {
                return TranslateUtil.TranslateActivation(m_info.ActivationResult);
            }
        }

        #endregion

        /// <summary>
        /// The setter announces only ShowActive, the one property derived from this flag.
        /// </summary>
        public bool IsMouseDown
        {
            get { return m_bMouseDown; }
            set 
            { 
                m_bMouseDown = value;
                OnPropertyChanged("ShowActive"); 
            }
        }

        public Visibility ShowActive
        {
            get
            {
                if (m_bMouseDown)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        public BitmapImage PowerIcon
        {
            get 
            {
                DpiImageID id = DpiImageID.IconPowerOff;
                // An InsufficientPower status has no icon. Any status other than Charging or
                // InsufficientPower shows the DC icon.
                if (m_info.LastMonitor.PowerStatus == AdaptorStatus.Charging)
                {
                    id = DpiImageID.IconPowerOn;
                }
                else if (m_info.LastMonitor.PowerStatus == AdaptorStatus.InsufficientPower)
                {
                    return null;
                }
                return ResourceManager.Instance.GetImage(id); 
            }
        }
        public string PowerStatus
        {
            get { return CollectUtil.BindTableString(TranslateUtil.GetPowerStatus(m_info.LastMonitor.PowerStatus), false); }
        }


        public BitmapImage RunTimeIcon
        {
            get 
            {
                DpiImageID id = DpiImageID.IconConnectOff;
                // Only Online shows the connect-on icon. Every other RunStatus shows the off icon.
                if (m_info.LastMonitor.RunStatus == OperateStatus.Online)
                {
                    id = DpiImageID.IconConnectOn;
                }
                return ResourceManager.Instance.GetImage(id); 
            }
        }
        public string ConnectionStatus
        {
            // Shows the enum member's name as it is, without localization.
            get { return m_info.LastMonitor.RunStatus.ToString(); }
        }

        public BitmapImage AlarmIcon
        {
            get
            {
                // The alert type itself selects the image.
                return ResourceManager.Instance.GetImage(m_info.LastMonitor.AlertType);
            }
        }
        public string AlertStatus
        {
            get { return CollectUtil.BindTableString(TranslateUtil.GetAlarmTitle(m_info.LastMonitor.AlertType), false); }
        }

        public ComputerInfo Info
        {
            get { return m_info; }
        }

        /// <summary>
        /// Swaps the record without raising anything. Follow it with RefreshUI so the bindings read
        /// the new values.
        /// </summary>
        public void UpdateData(ComputerInfo newInfo)
        {
            m_info = newInfo;
        }

        /// <summary>
        /// Title, Capacity, CapacityPercent, RemainTime and AlarmIcon are raised for every item.
        /// The list-only columns follow when IsListView is set. A new bound property has to be
        /// added here to update after UpdateData.
        /// </summary>
        public void RefreshUI()
        {
            OnPropertyChanged("Title");
            OnPropertyChanged("Capacity");
            OnPropertyChanged("CapacityPercent");
            OnPropertyChanged("RemainTime");
            OnPropertyChanged("AlarmIcon");

            if (IsListView)
            {
                OnPropertyChanged("CpuUsage");
                OnPropertyChanged("WifiSignal");
                OnPropertyChanged("WifiSSID");
                OnPropertyChanged("GroupName");
                OnPropertyChanged("LocationName");
                OnPropertyChanged("RegionName");
                OnPropertyChanged("PowerIcon");
                OnPropertyChanged("RunTimeIcon");
                OnPropertyChanged("SumCurrent");

                OnPropertyChanged("LastReportDate");
                OnPropertyChanged("Duration");
                OnPropertyChanged("NetworkIPAddress");
                OnPropertyChanged("AccountName");
                OnPropertyChanged("ECVersion");
                OnPropertyChanged("ECSDKVersion");
                OnPropertyChanged("BIOSVersion");
                OnPropertyChanged("DravonixVersion");

                OnPropertyChanged("NetworkUp");
                OnPropertyChanged("NetworkDown");
                OnPropertyChanged("HarddiskRead");
                OnPropertyChanged("HarddiskWrite");
                OnPropertyChanged("DiskHealth");
                OnPropertyChanged("Activation");
            }
        }

        /// <summary>
        /// List view only. The group, location and region names and their display orders are
        /// re-announced, but cached names are kept, so a name is looked up again only if it is
        /// empty.
        /// </summary>
        public void RefreshRelation()
        {
            if (IsListView)
            {
                OnPropertyChanged("GroupName");
                OnPropertyChanged("LocationName");
                OnPropertyChanged("RegionName");
                OnPropertyChanged("GroupOrder");
                OnPropertyChanged("LocationOrder");
                OnPropertyChanged("RegionOrder");
            }
        }

        /// <summary>
        /// RemainTime is raised for every item because of its localized AC adaptor caption. In list
        /// view the cached relation names in m_info are emptied, so the next read of GroupName,
        /// LocationName and RegionName calls UpdateRelationName again.
        /// </summary>
        public void RefreshLanguage()
        {
            OnPropertyChanged("RemainTime");

            if (IsListView)
            {
                m_info.GroupName = string.Empty;
                OnPropertyChanged("GroupName");

                m_info.Location = string.Empty;
                OnPropertyChanged("LocationName");

                m_info.RegionName = string.Empty;
                OnPropertyChanged("RegionName");

                OnPropertyChanged("FirstUseDate");
                OnPropertyChanged("LastReportDate");
                OnPropertyChanged("Duration");
                OnPropertyChanged("Activation");
            }
        }
        #region "For sorting" 

        public bool Selected 
        {
            get { return m_bSelected; }
            set
            {
                m_bSelected = value;
                OnPropertyChanged("Selected");
            }
        }

        /// <summary>
        /// Writes the name straight into m_info and announces Title, the property the view
        /// displays.
        /// </summary>
        public string ComputerName 
        {
            get { return m_info.Name; }
            set
            {
                m_info.Name = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// ShowEdit and ShowProperty are always opposites. Both use Hidden, so the hidden element
        /// keeps its layout space.
        /// </summary>
        public bool EnterEdit
        {
            get { return m_bEnterEdit; }
            set
            {
                m_bEnterEdit = value;
                OnPropertyChanged("ShowEdit");
                OnPropertyChanged("ShowProperty");
            }
        }

        public Visibility ShowEdit
        {
            get
            {
                if (m_bEnterEdit)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        public Visibility ShowProperty
        {
            get
            {
                if (m_bEnterEdit)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Only the pairing of Charging with capacity 0 is invalid. Capacity 0 on battery counts
        /// as a real value.
        /// </summary>
        private bool IsCapacityValid()
        {
            if (m_info.LastMonitor.PowerStatus == AdaptorStatus.Charging && 
                m_info.LastMonitor.Capacity == 0)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Hides the capacity bar in the case IsCapacityValid rejects.
        /// </summary>
        public Visibility ShowCapacityBar
        {
            get
            {
                if (IsCapacityValid() == false)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        public int AlarmStatusOrder
        {
            get
            {
                return TranslateUtil.GetAlarmStatusOrder(m_info.LastMonitor.AlertType);
            }
        }

        /// <summary>
        /// Sorts by the enum's integer value, so the order follows the numbering of AdaptorStatus.
        /// </summary>
        public int PowerStatusOrder
        {
            get { return (int)(m_info.LastMonitor.PowerStatus); }
        }

        /// <summary>
        /// An invalid capacity returns -1, which sorts before any zero or positive tick count in
        /// ascending order.
        /// </summary>
        public long RemainTimeOrder
        {
            get
            {
                if (IsCapacityValid() == false)
                {
                    return -1;
                }
                return m_info.LastMonitor.RemainTime.Ticks;
            }
        }

        public float SumCurrentOrder
        {
            get { return m_info.LastMonitor.SumConsumption; }
        }

        public int CpuUsageOrder
        {
            get { return m_info.LastMonitor.CpuUsage; }
        }

        /// <summary>
        /// The -1 missing-signal marker sorts before every real reading in ascending order.
        /// </summary>
        public int WifiSignalOrder
        {
            get { return m_info.LastMonitor.WLanSignal; }
        }

        public long FirstUseDateOrder
        {
            get { return m_info.FirstUseDate.Ticks; }
        }

        public long LastReportDateOrder
        {
            get { return m_info.LastReportTime.Ticks; }
        }

        public int NetworkUpOrder
        {
            get { return m_info.LastMonitor.NetworkUpSpeed; }
        }

        public int NetworkDownOrder
        {
            get { return m_info.LastMonitor.NetworkDownSpeed; }
        }

        public int HarddiskReadOrder
        {
            get { return m_info.LastMonitor.HardDiskReadSpeed; }
        }

        public int HarddiskWriteOrder
        {
            get { return m_info.LastMonitor.HardDiskWriteSpeed; }
        }

        public float DiskHealthOrder
        {
            get
            {
                // A missing health reading returns 1000, so it sorts after lower readings in
                // ascending order.
                if (m_info.LastMonitor.DiskHealth < 0)
                {
                    return 1000;
                }
                return m_info.LastMonitor.DiskHealth;
            }
        }

        /// <summary>
        /// Returns zero unless the last report is later than the first use. Three days apart gives
        /// 2,592,000,000,000 ticks.
        /// </summary>
        public long DurationOrder
        {
            get
            {
                long ticks = 0;
                if (m_info.LastReportTime > m_info.FirstUseDate)
                {
                    ticks = (m_info.LastReportTime - m_info.FirstUseDate).Ticks;
                }
                return ticks;
            }
        }

        /// <summary>
        /// Sorts by the relation's display order from GetDisplayOrder, not by its name. The same
        /// applies to LocationOrder and RegionOrder.
        /// </summary>
        public int GroupOrder
        {
            get { return RelationTracker.Instance.Relation.GetDisplayOrder(m_info.GroupID); }
        }

        public int LocationOrder
        {
            get { return RelationTracker.Instance.Relation.GetDisplayOrder(m_info.LocationID); }
        }

        public int RegionOrder
        {
            get { return RelationTracker.Instance.Relation.GetDisplayOrder(m_info.RegionID); }
        }

        public int RuntimeOrder
        {
            get
            {
                return (int)m_info.LastMonitor.RunStatus;
            }
        }

        public int ActivationOrder
        {
            get
            {
                return (int)m_info.ActivationResult;
            }
        }
        #endregion

        /// <summary>
        /// May be null or shared between many items. The four properties below then fall back to an
        /// empty string, null, false and false. These properties raise no notification when the
        /// model changes.
        /// </summary>
        public SearchHightModel SearchModel
        {
            get;
            set;
        }
        public string SearchText
        {
            get 
            {
                if (SearchModel != null)
                {
                    return SearchModel.SearchText;
                }
                return string.Empty; 
            }
        }
        public System.Windows.Media.SolidColorBrush HighLightColor
        {
            get 
            {
                if (SearchModel != null)
                {
                    return SearchModel.HightLightColor;
                }
                return null; 
            }
        }
        public bool IsHighLight
        {
            get
            {
                if (SearchModel != null)
                {
                    return SearchModel.IsHightLight;
                }
                return false;
            }
        }

        public bool IsMatchCase
        {
            get
            {
                if (SearchModel != null)
                {
                    return SearchModel.IsMatchCase;
                }
                return false;
            }
        }
    }
}
