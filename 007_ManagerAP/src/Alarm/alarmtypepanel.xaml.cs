/*
 * Shows one tile per enabled alarm type with its alert count; the saved user settings decide which
 * types appear and in what order. The constructor writes default type columns into the settings
 * when they are empty, builds m_TypeOrder from the enabled ones and builds the right-click menu.
 * SetupAlarmType recounts the alerts per type, creates the AlarmControlItem tiles on the first
 * call and only re-notifies them afterwards. A click runs from mouse-down (mark the tile) to
 * mouse-up (enlarge it and start a 300 ms timer) to the timer tick, which reports the type through
 * OnClickType. Checking or unchecking a menu entry toggles the tile's Visible flag in the settings
 * and saves them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using valderen.Dravonix;
using System.Collections.ObjectModel;
using ShareUILibrary;
using LanguagePack;
using System.Windows.Threading;

namespace ManagerAP.Alarm
{
    /// <summary>
    /// AlarmTypePanel.xaml 的互動邏輯
    /// </summary>
    public partial class AlarmTypePanel : UserControl
    {
        /// <summary>
        /// InitialType must run here, before any SetupAlarmType call, because an empty m_TypeOrder
        /// makes SetupAlarmType return early. The language handler relabels the tiles and rebuilds
        /// the menu.
        /// </summary>
        public AlarmTypePanel()
        {
            MyAlarmTypeCollection = new ObservableCollection<AlarmControlItem>();
            InitializeComponent();
            InitialType();
            m_delayLoadTimer.Tick += new EventHandler(delayload_tick);
            // Fires 300 ms after a click's mouse-up. The tick handler calls OnClickType and then
            // stops the timer, so each click is reported once.
            m_delayLoadTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);

            LangManager.Instance.AddLanguageEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }

        /// <summary>
        /// Counts are left alone; only the titles are re-raised. The menu is rebuilt from scratch
        /// so its headers pick up the new language strings.
        /// </summary>
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            foreach (AlarmControlItem type in MyAlarmTypeCollection)
            {
                type.RefreshUI();
            }

            SetupMenu();
        }

        /// <summary>
        /// Does nothing when no alarm type is enabled in the settings. Otherwise the counts are
        /// recomputed first, and then the shown collection is filled or refreshed.
        /// </summary>
        public void SetupAlarmType(List<Alarm2EventItem> vAlerts)
        {
            if (m_TypeOrder.Count == 0)
            {
                return;
            }

            CheckAlertCount(vAlerts);
            RefreshPanel();
        }

        /// <summary>
        /// Builds m_mapTypeCount once, with one item per enabled type. Later calls set every count
        /// to zero before recounting, so counts never carry over between refreshes. Alerts whose
        /// Folder is not an enabled type are ignored. Example: alerts with folders Battery, Battery
        /// and Disk give Battery 2, Disk 1 and every other type 0.
        /// </summary>
        private void CheckAlertCount(List<Alarm2EventItem> vAlerts)
        {
            if (m_mapTypeCount.Count == 0)
            {
                foreach (AlarmTypeInfo info in m_TypeOrder)
                {
                    m_mapTypeCount.Add(info.AlertType, new AlarmControlItem(info.AlertType));
                }
            }
            else
            {
                foreach (AlarmTypeInfo info in m_TypeOrder)
                {
                    m_mapTypeCount[info.AlertType].Count = 0;
                }
            }

            foreach (Alarm2EventItem info in vAlerts)
            {
                if (m_mapTypeCount.ContainsKey(info.Folder))
                {
                    m_mapTypeCount[info.Folder].Count += 1;
                }
            }
        }

        /// <summary>
        /// On the first call the items are added in m_TypeOrder order. Afterwards the same item
        /// objects stay in the collection and are only notified, since m_TypeOrder is filled only
        /// in the constructor and never changes.
        /// </summary>
        private void RefreshPanel()
        {
            if (MyAlarmTypeCollection.Count == 0)
            {
                foreach (AlarmTypeInfo info in m_TypeOrder)
                {
                    if (m_mapTypeCount.ContainsKey(info.AlertType))
                    {
                        MyAlarmTypeCollection.Add(m_mapTypeCount[info.AlertType]);
                    }
                }
            }
            else
            {
                foreach (AlarmTypeInfo info in m_TypeOrder)
                {
                    m_mapTypeCount[info.AlertType].RefreshCount();
                }
            }
        }

        /// <summary>
        /// Backed by TypeListProperty. The constructor assigns a fresh collection for each panel
        /// instead of relying on the registered default.
        /// </summary>
        public ObservableCollection<AlarmControlItem> MyAlarmTypeCollection
        {
            get { return (ObservableCollection<AlarmControlItem>)GetValue(TypeListProperty); }
            set { SetValue(TypeListProperty, value); }
        }

        /// <summary>
        /// Receives the type the user clicked. While it is null, mouse-up does not start a click at
        /// all.
        /// </summary>
        public delegate void UpdateCurrentType(AlarmGroupType type);
        public UpdateCurrentType OnClickType { get; set; }

        public static readonly DependencyProperty TypeListProperty = DependencyProperty.Register("MyAlarmTypeCollection", typeof(ObservableCollection<AlarmControlItem>),
            typeof(AlarmViewer), new PropertyMetadata(new ObservableCollection<AlarmControlItem>()));

        private List<AlarmTypeInfo> m_TypeOrder = new List<AlarmTypeInfo>();
        private DispatcherTimer m_delayLoadTimer = new DispatcherTimer();
        /// <summary>
        /// Last clicked type. The timer tick reports it, and it is exposed as DisplayedType;
        /// ResetSelection sets it back to Default.
        /// </summary>
        private AlarmGroupType m_lastClickType;
        public AlarmGroupType DisplayedType
        {
            get { return m_lastClickType; }
        }

        private ContextMenu m_selectTypeMenu = new ContextMenu();

        /// <summary>
        /// Marks only the pressed tile as down. If another tile was down before, its setter plays
        /// that tile's shrink animation.
        /// </summary>
        private void RootGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Grid root = sender as Grid;
            if (root == null)
            { return; }

            AlarmControlItem type = root.Tag as AlarmControlItem;
            if (type == null)
            { return; }

            foreach (AlarmControlItem item in MyAlarmTypeCollection)
            {
                if (item == type)
                {
                    item.IsMouseDown = true;
                }
                else
                {
                    item.IsMouseDown = false;
                }
            }
        }

        /// <summary>
        /// A click counts only when this tile got the mouse-down first. The callback fires later
        /// from the delay timer, not here.
        /// </summary>
        private void RootGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Grid root = sender as Grid;
            if (root == null)
            { return; }

            AlarmControlItem type = root.Tag as AlarmControlItem;
            if (type == null)
            { return; }

            if (type.IsMouseDown && OnClickType != null)
            {
                m_lastClickType = type.AlertType;
                type.EnlargeScale();
                m_delayLoadTimer.Start();
            }
        }

        /// <summary>
        /// Clears the pressed state of every tile, which shrinks any tile that was enlarged, and
        /// forgets the last clicked type.
        /// </summary>
        public void ResetSelection()
        {
            foreach (AlarmControlItem item in MyAlarmTypeCollection)
            {
                item.IsMouseDown = false;
            }

            m_lastClickType = AlarmGroupType.Default;
        }

        /// <summary>
        /// Keyed by alarm type. It holds the same AlarmControlItem objects that
        /// MyAlarmTypeCollection shows, so updating a count here updates the shown tile.
        /// </summary>
        Dictionary<AlarmGroupType, AlarmControlItem> m_mapTypeCount = new Dictionary<AlarmGroupType, AlarmControlItem>();

        /// <summary>
        /// Stores each tile's grid on its item so EnlargeScale and ReduceScale can find the
        /// animation resources. Before this runs, those calls do nothing.
        /// </summary>
        private void RootGrid_Loaded(object sender, RoutedEventArgs e)
        {
            Grid root = sender as Grid;
            if (root == null)
            { return; }

            AlarmControlItem type = root.Tag as AlarmControlItem;
            if (type == null)
            { return; }

            type.UILink = root;
        }

        private void delayload_tick(object sender, EventArgs e)
        {
            if (OnClickType != null)
            {
                OnClickType(m_lastClickType);
            }

            m_delayLoadTimer.Stop();
        }


        /// <summary>
        /// On first run, when the saved column list is empty, six default types are written in a
        /// fixed order and saved. The enabled entries of the saved list then make up m_TypeOrder,
        /// so the saved order is the display order.
        /// </summary>
        private void InitialType()
        {
            if (UserSetting.Instance.Data.AlarmTypeColumn.Count == 0)
            {
                List<TableColumnData> vList = UserSetting.Instance.Data.AlarmTypeColumn;

                vList.Add(new TableColumnData()
                {
                    HeaderStringID = "IDS_BUTTON_MONITOR_BATTERY",
                    SortPath = AlarmGroupType.Battery.ToString(),
                    Enable = true
                });

                vList.Add(new TableColumnData()
                {
                    HeaderStringID = "IDS_TABLE_DISK",
                    SortPath = AlarmGroupType.Disk.ToString(),
                    Enable = true
                });

                vList.Add(new TableColumnData()
                {
                    HeaderStringID = "IDS_DLG_REMOTE_CONTROL",
                    SortPath = AlarmGroupType.RemoteControlFailed.ToString(),
                    Enable = true
                });

                vList.Add(new TableColumnData()
                {
                    HeaderStringID = "IDS_DLG_REMOTE_UPDATE",
                    SortPath = AlarmGroupType.RemoteUpdateFailed.ToString(),
                    Enable = true
                });

                vList.Add(new TableColumnData()
                {
                    HeaderStringID = "IDS_ALARM_TYPE_LOSTCONNECT",
                    SortPath = AlarmGroupType.MissedConnection.ToString(),
                    Enable = true
                });

                vList.Add(new TableColumnData()
                {
                    HeaderStringID = "IDS_DLG_ISSUE_REPORT",
                    SortPath = AlarmGroupType.IssueReport.ToString(),
                    Enable = true
                });

                UserSetting.Instance.Save();
            }


            if (UserSetting.Instance.Data.AlarmTypeColumn.Count > 0)
            {
                foreach (TableColumnData data in UserSetting.Instance.Data.AlarmTypeColumn)
                {
                    if (data.Enable)
                    {
                        AlarmTypeInfo info = new AlarmTypeInfo();
                        info.AlertType = ConvertType(data.SortPath);
                        m_TypeOrder.Add(info);
                    }
                }
            }

            SetupMenu();
        }

        private AlarmGroupType ConvertType(string csValue)
        {
            AlarmGroupType eResult = AlarmGroupType.Default;
            // TryParse writes eResult even when it fails, so an unparsable string returns
            // default(AlarmGroupType).
            Enum.TryParse<AlarmGroupType>(csValue, out eResult);
            return eResult;
        }

        /// <summary>
        /// Old items are detached and removed first, so repeated calls on language changes do not
        /// duplicate entries or handlers. Each item's Tag holds the parsed type, and its checked
        /// state mirrors the column's Visible flag.
        /// </summary>
        private void SetupMenu()
        {
            ReleaseMenu();

            foreach (TableColumnData data in UserSetting.Instance.Data.AlarmTypeColumn)
            {
                if (data.Enable)
                {
                    MenuItem Item = new MenuItem();
                    Item.Header = LangManager.Instance.LS(data.HeaderStringID);

                    Item.IsCheckable = true;
                    Item.IsChecked = data.Visible;
                    Item.Tag = ConvertType(data.SortPath);
                    Item.StaysOpenOnClick = true;

                    m_selectTypeMenu.Items.Add(Item);

                    // The handlers are attached only after IsChecked is set, so building the menu
                    // does not fire Checked and save the settings.
                    Item.Checked += new RoutedEventHandler(MenuItem_Checked);
                    Item.Unchecked += new RoutedEventHandler(MenuItem_Unchecked);
                }
            }
        }

        private void ReleaseMenu()
        {
            foreach (Object obj in m_selectTypeMenu.Items)
            {
                MenuItem Item = obj as MenuItem;
                if (Item != null)
                {
                    Item.Checked -= new RoutedEventHandler(MenuItem_Checked);
                    Item.Unchecked -= new RoutedEventHandler(MenuItem_Unchecked);
                }
            }

            m_selectTypeMenu.Items.Clear();
        }

        /// <summary>
        /// Hides the matching tile by clearing its column's Visible flag, then saves the settings.
        /// Nothing happens when the type has no tile yet, as before the first SetupAlarmType call.
        /// </summary>
        private void MenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            MenuItem Item = sender as MenuItem;

            if (Item.Tag == null) { return; }

            if (Item.Tag is AlarmGroupType)
            {
                AlarmGroupType type = (AlarmGroupType)Item.Tag;

                foreach (AlarmControlItem item in MyAlarmTypeCollection)
                {
                    if (item.AlertType == type)
                    {
                        item.UpdateVisible(false);
                        UserSetting.Instance.Save();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors MenuItem_Unchecked and shows the tile again.
        /// </summary>
        private void MenuItem_Checked(object sender, RoutedEventArgs e)
        {
            MenuItem Item = sender as MenuItem;

            if (Item.Tag == null) { return; }

            if (Item.Tag is AlarmGroupType)
            {
                AlarmGroupType type = (AlarmGroupType)Item.Tag;

                foreach (AlarmControlItem item in MyAlarmTypeCollection)
                {
                    if (item.AlertType == type)
                    {
                        item.UpdateVisible(true);
                        UserSetting.Instance.Save();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Attaches the panel's single ContextMenu instance to the scroll viewer; its items change
        /// only through SetupMenu.
        /// </summary>
        private void ItemsControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            AlarmTypeScrollViewer.ContextMenu = m_selectTypeMenu;
        }

    }

    /// <summary>
    /// View data for one tile. The constructor links the first settings column whose SortPath
    /// equals the type's name. Without a match m_colData stays null, so the tile always shows and
    /// UpdateVisible does nothing.
    /// </summary>
    public class AlarmControlItem : NotifyBase
    {
        public AlarmControlItem(AlarmGroupType type)
        {
            m_type = type;
            foreach (TableColumnData col in UserSetting.Instance.Data.AlarmTypeColumn)
            {
                if (col.SortPath == type.ToString())
                {
                    m_colData = col;
                    return;
                }
            }
        }

        public String Title
        {
            get { return TranslateUtil.GetAlarmGroupText(m_type); }
        }

        /// <summary>
        /// Setting Count raises no notification; callers set it and then call RefreshCount to
        /// update the bindings.
        /// </summary>
        public Int32 Count
        {
            get; set;
        }

        public AlarmGroupType AlertType
        {
            get { return m_type; }
        }

        public AlarmControlItem ObjLink
        {
            get { return this; }
        }

        private AlarmGroupType m_type;

        public FrameworkElement UILink
        {
            get; set;
        }

        /// <summary>
        /// Types with no case here, such as Default, request default(DpiImageID) from the resource
        /// manager.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage AlarmIcon
        {
            get
            {
                DpiImageID dpiImg = default(DpiImageID);
                switch (m_type)
                {
                    case AlarmGroupType.Battery:
                        dpiImg = DpiImageID.IMG_AI_ALARM_BATTERY;
                        break;
                    case AlarmGroupType.IssueReport:
                        dpiImg = DpiImageID.IMG_AI_ALARM_ISSUE;
                        break;
                    case AlarmGroupType.MissedConnection:
                        dpiImg = DpiImageID.IMG_AI_ALARM_CONNECTION;
                        break;
                    case AlarmGroupType.Disk:
                        dpiImg = DpiImageID.IMG_AI_ALARM_DISK;
                        break;
                    case AlarmGroupType.RemoteUpdateFailed:
                        dpiImg = DpiImageID.IMG_AI_ALARM_UPDATE;
                        break;
                    case AlarmGroupType.RemoteControlFailed:
                        dpiImg = DpiImageID.IMG_AI_ALARM_CONTROL;
                        break;
                    default:
                        break;
                }

                return ResourceManager.Instance.GetImage(dpiImg);
            }
        }

        private bool m_bMouseDown;
        /// <summary>
        /// The shrink animation plays only on a change from true to false, so clearing a tile that
        /// was never pressed has no visible effect.
        /// </summary>
        public bool IsMouseDown
        {
            get { return m_bMouseDown; }
            set
            {
                bool bResult = value;
                if (m_bMouseDown == true && bResult == false)
                {
                    ReduceScale();
                }

                m_bMouseDown = bResult;
            }
        }

        private void ReduceScale()
        {
            System.Windows.Controls.Grid root = this.UILink as Grid;
            if (root == null)
            {
                return;
            }

            Storyboard story = root.FindResource("AniReduceType") as Storyboard;
            if (story != null)
            {
                story.Begin();
            }
        }

        public void EnlargeScale()
        {
            System.Windows.Controls.Grid root = this.UILink as Grid;
            if (root == null)
            {
                return;
            }

            Storyboard story = root.FindResource("AniEnlargeType") as Storyboard;
            if (story != null)
            {
                story.Begin();
            }
        }

        /// <summary>
        /// Returns Hidden rather than Collapsed, so the count keeps its layout space when it is
        /// zero.
        /// </summary>
        public Visibility ShowAlarmCount
        {
            get
            {
                if (this.Count == 0)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Collapsed when the linked column is hidden or disabled; a tile with no column is always
        /// Visible.
        /// </summary>
        public Visibility ShowType
        {
            get
            {
                if (m_colData != null)
                {
                    if (m_colData.Visible == false || m_colData.Enable == false)
                        return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public void UpdateVisible(bool bVisible)
        {
            if (m_colData == null)
            {
                return;
            }

            // Writes straight into the shared settings object; the callers save the settings
            // afterwards.
            m_colData.Visible = bVisible;
            OnPropertyChanged("ShowType");
        }

        public void RefreshUI()
        {
            OnPropertyChanged("Title");
        }

        /// <summary>
        /// Count does not notify by itself, so this call must follow any change to it.
        /// </summary>
        public void RefreshCount()
        {
            this.OnPropertyChanged("Count");
            this.OnPropertyChanged("ShowAlarmCount");
        }


        private TableColumnData m_colData;
    }
}
