/*
 * Shows alarm events in a WPF DataGrid that the user can sort, search, mark and delete.
 * AlarmEventTable wraps each incoming Alarm2EventItem in an AlarmEventItem and keeps them in an
 * observable collection. The grid binds to a CollectionViewSource view over that collection, so
 * sorting and filtering change only what is shown and every item stays in the collection. One
 * search model is shared by every row so that highlighting follows the search box. The owner fills
 * the table through SetupAlarmTable and is called back through OnClickEvent when a row is selected
 * and through OnChangeEventRange when the range changes or a delete succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Automation.Peers;

#region 統一語系設定
using LanguagePack;
using ShareUILibrary;
#endregion

using valderen;
using valderen.Dravonix;
using valderen.Dravonix.Task;

using ManagerAP.Model;
using ManagerAP.View;
using ShareUILibrary.Model;

namespace ManagerAP.Alarm
{
    public partial class AlarmEventTable : UserControl
    {
        /// <summary>
        /// Every row built in SetupAlarmTable holds this same instance, so one Refresh after
        /// changing its text or flag reaches all rows at once.
        /// </summary>
        private ManagerAP.Monitor.SearchHightModel m_searchModel = new ManagerAP.Monitor.SearchHightModel();
        public AlarmEventTable()
        {
            InitializeComponent();

            // This must run before UpdateSelectRecords, which walks AlarmCollection; passing 0
            // disables the delete button before any rows exist.
            InitialViewSource();
            UpdateSelectRecords(0);

            #region 統一語系設定
            // The column headings and the event range choices are filled only in OnChangeLanguage,
            // so the range combo box has no items until that handler has run.
            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
            #endregion
        }

        /// <summary>
        /// The grid is bound to this source's View, not to AlarmCollection, so the sort
        /// descriptions and filter set on it decide the visible rows and their order.
        /// </summary>
        public CollectionViewSource ViewSource { get; set; }
        public ObservableCollection<AlarmEventItem> AlarmCollection { get; set; }


        private void InitialViewSource()
        {
            AlarmCollection = new ObservableCollection<AlarmEventItem>();

            ViewSource = new CollectionViewSource();
            ViewSource.Source = AlarmCollection;
            // Newest events come first by default; DisplayTimeOrder is the local-time tick count,
            // so it orders rows the same way DisplayTime reads.
            ViewSource.SortDescriptions.Add(new SortDescription("DisplayTimeOrder", ListSortDirection.Descending));
            this.MyDataGrid.ItemsSource = ViewSource.View;
        }

        /// <summary>
        /// Replaces every sort description, including the default time sort, with a single one for
        /// the clicked column; columns without a SortMemberPath are left to the grid.
        /// </summary>
        private void MyDataGrid_Sorting(object sender, System.Windows.Controls.DataGridSortingEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Column.SortMemberPath))
            {
                // A column that is unsorted or descending turns ascending, and an ascending one
                // turns descending, so the first click gives ascending and the second gives
                // descending.
                ListSortDirection direction = (e.Column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
                ViewSource.SortDescriptions.Clear();
                ViewSource.SortDescriptions.Add(new SortDescription(e.Column.SortMemberPath, direction));

                // Running the search again while text is present reapplies the filter predicate,
                // refreshes the highlight model and updates the match count.
                if (!String.IsNullOrEmpty(this.FilterInputBox.Text))
                {
                    this.BtnSearch_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Select all records
        /// </summary>
        private void SelectRecords_Click(object sender, RoutedEventArgs e)
        {
            // Handler for the header check box: it marks or unmarks every row in AlarmCollection,
            // including rows hidden by the current filter.
            ToggleButton tggBtn = sender as ToggleButton;
            if (tggBtn == null)
            {
                return;
            }

            if (tggBtn.IsChecked == true)
            {
                // With an empty collection, checking the header leaves the delete button as it is.
                if (AlarmCollection.Count > 0)
                {
                    foreach (var y in AlarmCollection)
                    {
                        y.Selected = true;
                    }

                    // Passing 1 skips the recount, because UpdateSelectRecords only tests whether
                    // its total is above zero.
                    UpdateSelectRecords(1);
                }
            }
            else
            {
                foreach (var y in AlarmCollection)
                {
                    y.Selected = false;
                }

                UpdateSelectRecords(0);
            }
        }

        /// <summary>
        /// Select one record
        /// </summary>
        private void SelectOneRecord_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton tggBtn = sender as ToggleButton;
            if (tggBtn == null)
            {
                return;
            }

            // The grid's current item is taken as the row whose check box was clicked.
            AlarmEventItem item = this.MyDataGrid.CurrentItem as AlarmEventItem;
            if (item == null)
            {
                return;
            }

            // When several grid rows are highlighted and the clicked row is one of them, its new
            // check state is copied to every highlighted row, so a block of rows can be marked
            // with one click. Otherwise this handler changes no Selected value and only recounts.
            if (this.MyDataGrid.SelectedItems.Count > 1)
            {
                bool bFound = false;
                foreach (var y in this.MyDataGrid.SelectedItems)
                {
                    if (y == item)
                    {
                        bFound = true;
                        break;
                    }
                }

                if (bFound == true)
                {
                    bool bSelect = (tggBtn.IsChecked == true) ? true : false;

                    foreach (var y in this.MyDataGrid.SelectedItems)
                    {
                        AlarmEventItem z = y as AlarmEventItem;
                        if (z == null)
                        {
                            continue;
                        }

                        z.Selected = bSelect;
                    }
                }
            }

            // The default argument makes UpdateSelectRecords count the marked rows itself.
            this.UpdateSelectRecords();
        }

        /// <summary>
        /// A count of zero or more is used as given; the default of -1 means count the rows whose
        /// Selected flag is set. Delete is enabled only while that total is above zero.
        /// </summary>
        private void UpdateSelectRecords(int count = -1)
        {
            int total = count;
            if (total < 0)
            {
                total = 0;
                foreach (var y in AlarmCollection)
                {
                    if (y.Selected)
                    {
                        total++;
                    }
                }
            }

            if (total > 0)
            {
                BtnDelete.IsEnabled = true;
            }
            else
            {
                BtnDelete.IsEnabled = false;
            }
        }

        /// <summary>
        /// Each item drops its cached group, location and region names and raises change
        /// notifications, and the view refresh then re-sorts and re-filters, since the order keys
        /// it reads may have changed.
        /// </summary>
        public void RefreshRelation()
        {
            foreach (var y in AlarmCollection)
            {
                y.RefreshRelation();
            }
            ViewSource.View.Refresh();
        }

        #region 統一語系設定

        /// <summary>
        /// Called through the language manager whenever the language changes; it rewrites the
        /// headings, every row's translated text and the range choices.
        /// </summary>
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            tbColTime.Text = ChangeEvent.Link.LS("IDS_ALARM_TABLE_TIME");
            tbColName.Text = ChangeEvent.Link.LS("IDS_TABLE_NAME");
            tbColComputerName.Text = ChangeEvent.Link.LS("IDS_BUTTON_MONITOR_COMPUTER");
            tbColGroupName.Text = ChangeEvent.Link.LS("IDS_BUTTON_GROUP");
            tbColLocationName.Text = ChangeEvent.Link.LS("IDS_BUTTON_LOCATION");
            tbColRegionName.Text = ChangeEvent.Link.LS("IDS_BUTTON_REGION");
            tbColEvent.Text = ChangeEvent.Link.LS("IDS_ALARM_EVENT");
            tbColRemark.Text = ChangeEvent.Link.LS("IDS_TABLE_ALARM_REMARK");
            tbBtnDelete.Text = ChangeEvent.Link.LS("IDS_BUTTON_DELETE");

            // RefreshLanguage also recomputes each row's remark sort key, and RefreshRelation
            // clears its cached relation names.
            foreach (var alert in AlarmCollection)
            {
                alert.RefreshLanguage();
                alert.RefreshRelation();
            }

            // The match count text comes from a localized format string, so it must be rebuilt as
            // well.
            UpdateFilterCount();

            // Range choices carry the values 0, 1, 7 and 30; value 0 is the Active choice, which
            // ShowActive treats differently from the others.
            List<ConfigTimeItem> lstTimeConfig = new List<ConfigTimeItem>();
            lstTimeConfig.Add(new ConfigTimeItem(ChangeEvent.Link.LS("IDS_DLG_ACTIVE"), 0));
            lstTimeConfig.Add(new ConfigTimeItem(ChangeEvent.Link.LS("IDS_DLG_TODAY"), 1));
            lstTimeConfig.Add(new ConfigTimeItem(ChangeEvent.Link.LS("IDS_DLG_WEEK"), 7));
            lstTimeConfig.Add(new ConfigTimeItem(ChangeEvent.Link.LS("IDS_DLG_MONTH"), 30));

            this.cbEventRange.ItemsSource = lstTimeConfig;
            this.cbEventRange.SelectedValuePath = "TimeConfig";
            // Every language change resets the range to Active; any resulting selection change
            // raises OnChangeEventRange through cbEventRange_SelectionChanged.
            this.cbEventRange.SelectedValue = 0;
        }
        #endregion

        /// <summary>
        /// Clears and rebuilds the rows from vAlerts, which must not be null. The current range is
        /// read once and copied into each item, so later range changes reach existing rows only
        /// when the table is filled again.
        /// </summary>
        public void SetupAlarmTable(List<Alarm2EventItem> vAlerts)
        {
            AlarmCollection.Clear();
            if (vAlerts.Count > 0)
            {
                int iRange = this.EventRange;
                foreach (var alert in vAlerts)
                {
                    AlarmEventItem newItem = new AlarmEventItem(alert);
                    newItem.SearchModel = this.m_searchModel;
                    newItem.EventRange = iRange;
                    AlarmCollection.Add(newItem);
                }

                // Selecting index 0 picks the first row of the sorted view, which raises
                // SelectionChanged and thus OnClickEvent for that row; an empty list leaves
                // nothing selected and no callback is made.
                this.MyDataGrid.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Double-clicking a row queues a background query for that object's details;
        /// AfterQueryInfo receives the result through TaskNotify.
        /// </summary>
        private void Row_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.DataGridRow row = sender as System.Windows.Controls.DataGridRow;
            if (row == null)
            {
                return;
            }

            AlarmEventItem item = row.Item as AlarmEventItem;
            if (item == null)
            {
                return;
            }

            QuerySingleInfoTask task = new QuerySingleInfoTask();
            task.ObjectID = item.Info.ObjectID;
            task.TaskNotify = AfterQueryInfo;

            // Only computer and battery rows set the task type; other device types leave it at its
            // default, and AfterQueryInfo opens nothing for them.
            if (item.Info.Type == DeviceType.Computer)
            {
                task.Type = DeviceType.Computer;
            }
            else if (item.Info.Type == DeviceType.Battery)
            {
                task.Type = DeviceType.Battery;
            }
            TaskAgent.Instance.Add(task);
        }

        /// <summary>
        /// Opens the chart popup that matches the queried type, and only when the query returned
        /// details for it.
        /// </summary>
        private void AfterQueryInfo(OTask task)
        {
            QuerySingleInfoTask q_task = task as QuerySingleInfoTask;
            if (q_task == null)
            {
                return;
            }

            switch (q_task.Type)
            {
                case DeviceType.Computer:
                    if (q_task.Computer_Info != null)
                    {
                        PopupCreator.Instance.CreatePopupNoLimit(PopupViewType.ComputerChart, q_task.Computer_Info);
                    }
                    break;
                case DeviceType.Battery:
                    if (q_task.Battery_Info != null)
                    {
                        PopupCreator.Instance.CreatePopupNoLimit(PopupViewType.BatteryChart, q_task.Battery_Info);
                    }
                    break;
            }
        }

        /// <summary>
        /// Only marked rows that pass the current filter are collected, because the loop walks the
        /// view; marked rows hidden by a search are not sent.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            List<Alarm2EventItem> lstDelEvent = new List<Alarm2EventItem>();
            foreach (AlarmEventItem y in ViewSource.View)
            {
                if (y.Selected)
                {
                    lstDelEvent.Add(y.Info);
                }
            }

            if (lstDelEvent.Count < 1)
            {
                return;
            }

            // Confirmation, client validity and login are checked in this order, and any failure
            // returns before anything is submitted.
            if (MessageBox.Show(LangManager.Instance.LS("IDS_MSG_ASK_DELETE_EVENT"), "DRAVONIX", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
            {
                return;
            }

            if (!OClient.Instance.CheckValid())
            {
                return;
            }

            if (!PopupCreator.Instance.CheckAccountLogin())
            {
                return;
            }

            try
            {
                AccountSession session = PopupCreator.Instance.GetAccountSession();
                SystemCmdStatus status = OClient.Instance.Info.SubmitIgnoreEvent(session, lstDelEvent);
                if (status == SystemCmdStatus.Success)
                {
                    // After a successful delete the header box is unchecked and the range handler
                    // is called directly, so the owner reloads the events through
                    // OnChangeEventRange.
                    ManagerWnd.Instance.GetWindow().ShowMessage(false, PopupCreator.Instance.GetAccountStatusMsg(SystemCmdStatus.Success));
                    this.SelectRecords.IsChecked = false;
                    cbEventRange_SelectionChanged(null, null);
                    RuntimeLog.Instance.Log(LogStatus.Success, "Delete event, count: " + lstDelEvent.Count.ToString());
                }
                else if (status == SystemCmdStatus.SessionNull)
                {
                    // A missing session prompts for login instead of showing an error message.
                    PopupCreator.Instance.ShowAccountLogin();
                }
                else
                {
                    string sWarning = PopupCreator.Instance.GetAccountStatusMsg(status);
                    ManagerWnd.Instance.GetWindow().ShowMessage(true, sWarning);
                    RuntimeLog.Instance.Log(LogStatus.Warning, "Delete event error, msg: " + sWarning);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the submit are logged and then handed to the client object to
                // deal with.
                RuntimeLog.Instance.Exception("Delete event error,", ex);
                OClient.Instance.TakeExecption(ex);
            }
        }

        #region Filter Method

        /// <summary>
        /// Filter predicate for the view: it compares lowercased text, so "lab" matches a computer
        /// named "Lab-01", and a row passes if any of the name, computer, group, location or region
        /// columns contains the input.
        /// </summary>
        private bool AlarmFilter(object obj)
        {
            bool bRet = false;
            AlarmEventItem item = obj as AlarmEventItem;
            if (item == null)
            {
                return bRet;
            }

            string sInput = FilterInputBox.Text.ToLower();
            if (String.IsNullOrEmpty(sInput))
            {
                ViewSource.View.Filter = null;
                return true;
            }

            if (item.Name.ToLower().Contains(sInput) || item.ComputerName.ToLower().Contains(sInput) || item.GroupName.ToLower().Contains(sInput) || item.LocationName.ToLower().Contains(sInput) || item.RegionName.ToLower().Contains(sInput))
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Empty text does nothing here; clearing a search goes through BtnStopSearch_Click.
        /// </summary>
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(FilterInputBox.Text))
            {
                return;
            }

            // Installing the predicate and then refreshing makes the view re-evaluate every row
            // against the current text.
            ViewSource.View.Filter = new Predicate<object>(AlarmFilter);
            ViewSource.View.Refresh();

            BtnStopSearch.Visibility = Visibility.Visible;
            BtnSearch.Visibility = Visibility.Collapsed;

            // The shared model carries the search text and highlight flag that every row reads
            // through its SearchText and IsHighLight properties.
            m_searchModel.IsHightLight = true;
            m_searchModel.SearchText = this.FilterInputBox.Text;
            m_searchModel.Refresh();

            UpdateFilterCount();
        }

        /// <summary>
        /// Undoes the search: it clears the text and filter, swaps the buttons back and turns off
        /// highlighting in the shared model.
        /// </summary>
        private void BtnStopSearch_Click(object sender, RoutedEventArgs e)
        {
            FilterInputBox.Text = String.Empty;
            ViewSource.View.Filter = null;

            BtnStopSearch.Visibility = Visibility.Collapsed;
            BtnSearch.Visibility = Visibility.Visible;

            m_searchModel.IsHightLight = false;
            m_searchModel.SearchText = String.Empty;
            m_searchModel.Refresh();

            UpdateFilterCount();
        }

        /// <summary>
        /// Pressing Enter with an empty box ends the search; with text it runs the search.
        /// </summary>
        private void FilterInputBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (String.IsNullOrEmpty(FilterInputBox.Text))
                {
                    BtnStopSearch_Click(null, null);
                }
                else
                {
                    BtnSearch_Click(null, null);
                }
            }
        }

        /// <summary>
        /// The count is shown only while a filter is installed and the box holds text; the grid's
        /// item count is then the number of rows that passed the filter.
        /// </summary>
        private void UpdateFilterCount()
        {
            if (ViewSource.View.Filter != null && !String.IsNullOrEmpty(FilterInputBox.Text))
            {
                this.tbSearchCount.Text = String.Format(LangManager.Instance.LS("IDS_MSG_SEARCH_COUNT"), this.MyDataGrid.Items.Count);
                this.tbSearchCount.Visibility = Visibility.Visible;
            }
            else
            {
                this.tbSearchCount.Text = String.Empty;
                this.tbSearchCount.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        /// <summary>
        /// Owner callback that receives the underlying event of the selected row.
        /// </summary>
        public delegate void UpdateCurrentEvent(Alarm2EventItem info);
        public UpdateCurrentEvent OnClickEvent { get; set; }
        /// <summary>
        /// Clearing the selection does not call OnClickEvent, because the handler returns when no
        /// AlarmEventItem is selected.
        /// </summary>
        private void AlertDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AlarmEventItem item = MyDataGrid.SelectedItem as AlarmEventItem;
            if (item == null)
            {
                return;
            }

            if (OnClickEvent != null)
            {
                OnClickEvent(item.Info);
            }
        }

        /// <summary>
        /// Owner callback that receives the chosen range value, also raised after a successful
        /// delete.
        /// </summary>
        public delegate void ChangeEventRange(int Range);
        public ChangeEventRange OnChangeEventRange { get; set; }

        /// <summary>
        /// Returns the value of the chosen range item, or 0 (Active) when nothing is selected.
        /// </summary>
        public int EventRange
        {
            get
            {
                if (this.cbEventRange.SelectedValue != null)
                {
                    return (int)cbEventRange.SelectedValue;
                }
                return 0;
            }
        }
        /// <summary>
        /// Also called directly with null arguments after a delete, so it must not use sender or e.
        /// </summary>
        private void cbEventRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OnChangeEventRange != null)
            {
                OnChangeEventRange(this.EventRange);
            }
        }
    }

    /// <summary>
    /// Wraps one Alarm2EventItem for grid binding. It gives display strings and numeric sort keys,
    /// and caches the relation names until RefreshRelation clears them.
    /// </summary>
    public class AlarmEventItem : NotifyBase
    {
        private Alarm2EventItem m_alert;
        
        // "Remark Field" column value (using on sorting)
        private double m_remarkValue = 0;

        /// <summary>
        /// Delete mark shown by the row check box; this is separate from the grid's own row
        /// selection.
        /// </summary>
        private bool m_bSelected = false;

        /// <summary>
        /// An empty string means the name has not been looked up; a lookup that returns empty is
        /// repeated on each read.
        /// </summary>
        private string m_groupName = String.Empty;
        private string m_locationName = String.Empty;
        private string m_regionName = String.Empty;

        /// <summary>
        /// Builds the translated title and the remark sort key right away, so AlarmRemarkOrder is
        /// ready before the first sort.
        /// </summary>
        public AlarmEventItem(Alarm2EventItem alert)
        {
            m_alert = alert;
            UpdateTranslateValue();
        }
        private void UpdateTranslateValue()
        {
            // Writes the translated title into EventText on the wrapped event, and Message reads
            // it from there.
            m_alert.EventText = TranslateUtil.GetAlarmTitle(m_alert.AlertType);

            // Chooses the remark sort key by alert type; types not listed keep their previous key,
            // which starts at 0.
            switch (m_alert.AlertType)
            {
                case AlertMessageType.LostConnection:
                    // LostConnection remarks sort by the time elapsed since the event, measured when
                    // the item is built or its language is refreshed. The type offset is not added
                    // here.
                    TimeSpan span = DateTime.UtcNow - m_alert.LogTime;
                    m_remarkValue = span.Ticks;
                    break;
                case AlertMessageType.BatteryHealth:
                    m_remarkValue = ReadFloatRemarkValue();
                    break;
                case AlertMessageType.BatteryDamaged:
                    m_remarkValue = ReadFloatRemarkValue();
                    break;
                case AlertMessageType.BatteryAttenuation:
                    m_remarkValue = ReadFloatRemarkValue();
                    break;

                case AlertMessageType.ChargingError:
                    m_remarkValue = ReadIntRemarkValue();
                    break;

                case AlertMessageType.HighChargeCycle:
                    m_remarkValue = ReadFloatRemarkValue();
                    break;
                case AlertMessageType.LowCapacity:
                case AlertMessageType.LowDiskCapacity:
                    m_remarkValue = ReadFloatRemarkValue();
                    break;

                case AlertMessageType.LowDiskLifespan:
                    m_remarkValue = ReadIntRemarkValue();
                    break;

                case AlertMessageType.HighTemperature:
                    m_remarkValue = ReadFloatRemarkValue();
                    break;
                case AlertMessageType.CurrentError:
                    m_remarkValue = ReadFloatRemarkValue();
                    break;

                case AlertMessageType.VoltageError:
                case AlertMessageType.CriticalPower:
                    m_remarkValue = ReadIntRemarkValue();
                    break;

                case AlertMessageType.Performance:
                    m_remarkValue = ReadIntRemarkValue();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Sort key built from the type's status order times 10000 plus the parsed integer remark;
        /// for example, order 3 with remark 25 gives 30025.
        /// </summary>
        private int ReadIntRemarkValue()
        {
            return (TranslateUtil.GetAlarmStatusOrder(m_alert.AlertType) * 10000) + m_alert.ParseIntRemarkValue();
        }

        /// <summary>
        /// Same scheme with a float remark: order 2 with remark 41.5 gives 20041.5. While remarks
        /// lie between 0 and 10000, a lower type order always sorts first.
        /// </summary>
        private float ReadFloatRemarkValue()
        {
            return (TranslateUtil.GetAlarmStatusOrder(m_alert.AlertType) * 10000) + m_alert.ParseFloatRemarkValue();
        }


        public Alarm2EventItem Info
        {
            get
            {
                return m_alert;
            }
        }
        public string Name
        {
            get
            {
                return CollectUtil.BindTableString(m_alert.Name, false);
            }
        }

        /// <summary>
        /// Only battery rows show a computer name, looked up from the parent ID; other rows pass an
        /// empty string to the formatter.
        /// </summary>
        public string ComputerName
        {
            get
            {
                string sName = String.Empty;
                if (m_alert.Type == DeviceType.Battery)
                {
                    sName = RelationTracker.Instance.DeviceMap.TranslateName(m_alert.ParentID);
                }
                return CollectUtil.BindTableString(sName, false);
            }
        }

        public string GroupName
        {
            get
            {
                if (String.IsNullOrEmpty(m_groupName))
                {
                    m_groupName = ConvertRelation(ComputerRelationType.Group);
                }
                return CollectUtil.BindTableString(m_groupName, false);
            }
        }

        /// <summary>
        /// Group sort key, queried on every read and not cached; battery rows use their parent
        /// computer's ID.
        /// </summary>
        public int GroupOrder
        {
            get
            {
                int idx = m_alert.ObjectID;
                if (m_alert.Type == DeviceType.Battery)
                {
                    idx = m_alert.ParentID;
                }
                return RelationTracker.Instance.DeviceMap.QueryRelationOrder(ComputerRelationType.Group, idx);
            }
        }

        public string LocationName
        {
            get
            {
                if (String.IsNullOrEmpty(m_locationName))
                {
                    m_locationName = ConvertRelation(ComputerRelationType.Location);
                }
                return CollectUtil.BindTableString(m_locationName, false);
            }
        }

        public int LocationOrder
        {
            get
            {
                int idx = m_alert.ObjectID;
                if (m_alert.Type == DeviceType.Battery)
                {
                    idx = m_alert.ParentID;
                }
                return RelationTracker.Instance.DeviceMap.QueryRelationOrder(ComputerRelationType.Location, idx);
            }
        }
        public string RegionName
        {
            get
            {
                if (String.IsNullOrEmpty(m_regionName))
                {
                    m_regionName = ConvertRelation(ComputerRelationType.Location);
                }
                return CollectUtil.BindTableString(m_regionName, false);
            }
        }

        /// <summary>
        /// Battery rows take their relations from their parent computer, so the lookup uses
        /// ParentID for them and ObjectID for every other type.
        /// </summary>
        private string ConvertRelation(ComputerRelationType type)
        {
            int idx = m_alert.ObjectID;
            if (m_alert.Type == DeviceType.Battery)
            {
                idx = m_alert.ParentID;
            }
            return RelationTracker.Instance.DeviceMap.QueryRelationName(type, idx);
        }

        public int RegionOrder
        {
            get
            {
                int idx = m_alert.ObjectID;
                if (m_alert.Type == DeviceType.Battery)
                {
                    idx = m_alert.ParentID;
                }
                return RelationTracker.Instance.DeviceMap.QueryRelationOrder(ComputerRelationType.Location, idx);
            }
        }

        /// <summary>
        /// Clearing the caches forces new lookups, and the notifications make bound cells read the
        /// names and order keys again.
        /// </summary>
        public void RefreshRelation()
        {
            m_groupName = String.Empty;
            m_locationName = String.Empty;
            m_regionName = String.Empty;

            OnPropertyChanged("ComputerName");
            OnPropertyChanged("GroupName");
            OnPropertyChanged("GroupOrder");
            OnPropertyChanged("LocationName");
            OnPropertyChanged("LocationOrder");
            OnPropertyChanged("RegionName");
            OnPropertyChanged("RegionOrder");
        }

        public string Message
        {
            get
            {
                return CollectUtil.BindTableString(m_alert.EventText, false);
            }
        }

        /// <summary>
        /// Converts LogTime to local time and formats it with the current culture's default date
        /// and time pattern.
        /// </summary>
        public string DisplayTime
        {
            get
            {
                DateTime objDt = m_alert.LogTime;
                objDt = objDt.ToLocalTime();
                return objDt.ToString();
            }
        }
        /// <summary>
        /// Range value copied from the table when the row was built; ShowActive reads it.
        /// </summary>
        public int EventRange { get; set; }
        public Visibility ShowActive
        {
            get
            {
                // The red dot marks events still in status Open, but only for the day, week and
                // month ranges. The range value 0 is the Active choice, where every row would
                // qualify.
                if (EventRange > 0 && m_alert.Status == AlarmEventStatus.Open)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Icon looked up by alert type from the shared resource manager.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage AlarmIcon
        {
            get
            {
                return ResourceManager.Instance.GetImage(m_alert.AlertType);
            }
        }

        public void RefreshLanguage()
        {
            // Recomputes the event title and the remark sort key. The LostConnection key is also
            // re-measured from the current time.
            UpdateTranslateValue();
            OnPropertyChanged("Message");
            OnPropertyChanged("RemarkMessage");
            OnPropertyChanged("DisplayTime");
        }

        public string RemarkMessage
        {
            get
            {
                return CollectUtil.BindTableString(m_alert.DisplayRemark, false);
            }
        }

        /// <summary>
        /// The per-type order that also forms the high part of the remark sort key.
        /// </summary>
        public int AlarmStatusOrder
        {
            get
            {
                return TranslateUtil.GetAlarmStatusOrder(m_alert.AlertType);
            }
        }

        public Int64 DisplayTimeOrder
        {
            get
            {
                DateTime objDt = m_alert.LogTime;
                objDt = objDt.ToLocalTime();
                return objDt.Ticks;
            }
        }

        /// <summary>
        /// Returns the cached key; it changes only when UpdateTranslateValue runs, at construction
        /// or in RefreshLanguage.
        /// </summary>
        public double AlarmRemarkOrder
        {
            get
            {
                return m_remarkValue;
            }
        }

        /// <summary>
        /// Shared search model; without one the properties below return an empty string, null or
        /// false.
        /// </summary>
        public ManagerAP.Monitor.SearchHightModel SearchModel { get; set; }

        public string SearchText
        {
            get
            {
                if (SearchModel != null)
                {
                    return SearchModel.SearchText;
                }
                return String.Empty;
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
                return SearchModel != null && SearchModel.IsHightLight;
            }
        }

        public bool IsMatchCase
        {
            get
            {
                return SearchModel != null && SearchModel.IsMatchCase;
            }
        }

        /// <summary>
        /// Raising the change notification lets a row's check box follow values set in code, such
        /// as by the header toggle.
        /// </summary>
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
    }
}
