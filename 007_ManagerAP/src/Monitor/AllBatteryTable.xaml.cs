/*
 * Shows battery records in a WPF data grid and lets the user choose its columns, search it, select
 * rows, edit records, delete them and export them to an Excel workbook. The column layout is a
 * list of TableColumnData kept in UserSetting. Columns are generated from that list at runtime,
 * and every show, hide, reorder or reset is written back to it and saved. Battery rows live in
 * BatteryTableCollection and in m_mapBatteryInfo keyed by BatteryID. The grid sees them only
 * through ViewSource.View, so sorting and the search filter act on the view and never reorder or
 * shrink the collection. CheckBattery and RefreshAllBattery queue tasks on TaskAgent; their
 * callbacks, AfterCheck and AfterQueryBatteryInfo, either refresh changed items or rebuild every
 * row through SetupBattery. m_searchModel is shared by every row item and every searchable cell,
 * and m_headerModel feeds every generated header, so one change to either model reaches the whole
 * grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

using valderen.Dravonix;
using valderen.Dravonix.Task;
using LanguagePack;
using ShareUILibrary;
using ManagerAP.Model;
using ManagerAP.Task;
using ManagerAP.View;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridColumn = System.Windows.Controls.DataGridColumn;
using DataGridRow = System.Windows.Controls.DataGridRow;
using DataGridTemplateColumn = System.Windows.Controls.DataGridTemplateColumn;
using DataGridColumnEventArgs = System.Windows.Controls.DataGridColumnEventArgs;
using DataGridSortingEventArgs = System.Windows.Controls.DataGridSortingEventArgs;
using DataGridColumnHeader = System.Windows.Controls.Primitives.DataGridColumnHeader;

namespace ManagerAP.Monitor
{
    /// <summary>
    /// Interaction logic for AllBatteryTable.xaml
    /// </summary>
    public partial class AllBatteryTable : UserControl
    {
        /// <summary>
        /// Set to DateTime.Now after SetupBattery fills a non-empty list and after AfterCheck
        /// finishes. AfterCheck leaves it unchanged when its task reports nothing to update.
        /// </summary>
        public DateTime LastUpdateTime { get; set; }
        /// <summary>
        /// Maps BatteryID to the row item built by SetupBattery. The same dictionary instance is
        /// handed to CheckBatteryTask as vOldInfo, so it has to stay in step with
        /// BatteryTableCollection.
        /// </summary>
        Dictionary<int, BatteryMonitorItem> m_mapBatteryInfo = new Dictionary<int, BatteryMonitorItem>();
        /// <summary>
        /// One context menu is shared by all column headers. MyDataGrid_MouseRightButtonUp attaches
        /// it to whichever header was right-clicked, and SetupMenu rebuilds its items.
        /// </summary>
        ContextMenu m_selectColMenu = new ContextMenu();
        /// <summary>
        /// Binding source for generated column headers. Each header binds to a property whose path
        /// is the column's HeaderStringID, so the model needs one property per generated column's
        /// string ID.
        /// </summary>
        BatteryHeaderTitleModel m_headerModel = new BatteryHeaderTitleModel();
        /// <summary>
        /// Search state (text, highlight flag, colour, match-case) is bound into every searchable
        /// cell and assigned to every row item, so setting it once and calling Refresh updates all
        /// of them.
        /// </summary>
        SearchHightModel m_searchModel = new SearchHightModel();

        /// <summary>
        /// The order matters. Columns are generated after InitializeComponent because
        /// GenTableColumn looks up XAML resources. The view source must exist before anything
        /// touches ViewSource. Passing 0 to UpdateSelectRecords disables Delete and Export without
        /// counting an empty collection.
        /// </summary>
        public AllBatteryTable()
        {
            InitializeComponent();

            // Seeds default column settings if none are saved, then adds the saved visible columns
            // to MyDataGrid.
            InitialColumn();
            InitialViewSource();
            UpdateSelectRecords(0);
            LangManager.Instance.AddLanguageEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }

        #region Search Column
        /// <summary>
        /// Builds grid columns from the saved settings in list order. Each column's DisplayIndex
        /// comes from its setting, so the saved arrangement is restored. Entries with Enable false,
        /// the status and battery-name columns in the defaults, never reach the grid here. An
        /// exception stops the loop, so columns after the failing entry are not added, and it is
        /// only logged.
        /// </summary>
        private void InitialColumn()
        {
            try
            {
                CheckColumnData();
                foreach (TableColumnData item in UserSetting.Instance.Data.BatteryTableColumn)
                {
                    // Only columns that are enabled and visible are added to the grid.
                    if (item.Enable && item.Visible)
                    {
                        MyDataGrid.Columns.Add(GenTableColumn(item));
                    }
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Initial datagrid column error,", ex);
            }
        }

        /// <summary>
        /// Seeds the default column list only when the saved list is empty. A non-empty saved list
        /// is left exactly as stored. MenuItem_Click clears the list before calling InitialColumn
        /// so that this method reseeds it on reset.
        /// </summary>
        private void CheckColumnData()
        {
            if (UserSetting.Instance.Data.BatteryTableColumn.Count > 0)
            {
                return;
            }

            List<TableColumnData> vList = UserSetting.Instance.Data.BatteryTableColumn;
            // Every entry's SortPath is the key that menus, grid columns and settings use to find
            // each other, so SortPath values must be unique. Entries with Enable false show in the
            // menu greyed out and are never generated as grid columns. Entries with a TemplateName
            // take their cells from a XAML DataTemplate; the others bind text to BindingPath.
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_STATUS", SortPath = "AlarmStatusOrder", MinWidth = 30, Enable = false });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_BATTERY_NAME", SortPath = "BatteryName", MinWidth = 120, Enable = false, SupportSearch = true });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_BUTTON_GROUP", BindingPath = "GroupName", SortPath = "GroupOrder", SupportSearch = true});
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_BUTTON_LOCATION", BindingPath = "LocationName", SortPath = "LocationOrder", SupportSearch = true});
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_BUTTON_REGION", BindingPath = "RegionName", SortPath = "RegionOrder", SupportSearch = true });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_BUTTON_MONITOR_COMPUTER", BindingPath = "ComputerName", SortPath = "ComputerName", SupportSearch = true });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_POWER", SortPath = "PowerStatusOrder", TemplateName = "PowerColumn", MinWidth = 50 });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_CONNECTION", SortPath = "RuntimeOrder", TemplateName = "RunTimeColumn", MinWidth = 50 });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_CAPACITY", SortPath = "CapacityPercent", TemplateName = "CapacityBarColumn", MinWidth = 200 });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_HEALTH", BindingPath = "Health", SortPath = "HealthOrder" });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_CYCLE", BindingPath = "Cycle", SortPath = "CycleOrder" });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_VOLTAGE", BindingPath = "Voltage", SortPath = "VoltageOrder" });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_CURRENT", BindingPath = "Current", SortPath = "CurrentOrder" });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_TEMPERATURE", BindingPath = "Temperature", SortPath = "TemperatureOrder", AddSepLine = true });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_SN", BindingPath = "SNValue", SortPath = "SNValue", SupportSearch = true });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_MANUFACTURE", BindingPath = "ManufactureDate", SortPath = "ManufactureDateOrder" });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_FIRST_USE", BindingPath = "FirstUseDate", SortPath = "FirstUseDateOrder" });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_LAST_REPORT", BindingPath = "LastReportDate", SortPath = "LastReportDateOrder" });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_DURATION", BindingPath = "Duration", SortPath = "DurationOrder" });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_DESIGN_CAPACITY", BindingPath = "DesignCapacity", SortPath = "DesignCapacityOrder" });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_FULL_CHARGE_CAPACITY", BindingPath = "FCC", SortPath = "FCCOrder" });
            vList.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_DESIGN_VOLTAGE", BindingPath = "DesignVoltage", SortPath = "DesignVoltageOrder" });

            // Numbers the 22 defaults 0 to 21 in list order, so a fresh layout shows columns in
            // the order they were added above.
            for (int i = 0; i < vList.Count; i++)
            { vList[i].DisplayIndex = i; }

            // Persists the seeded list at once, so the next start finds a non-empty list and skips
            // seeding.
            UserSetting.Instance.Save();
        }
        #endregion

        #region Column Select Menu
        /// <summary>
        /// Rebuilds the column menu from the current settings. It runs on every language change and
        /// after a reset, so labels follow the current language and check marks follow each entry's
        /// Visible flag. Items are added in settings-list order. Each AddSepLine entry is followed
        /// by a separator, and a separator plus the reset item end the menu.
        /// </summary>
        private void SetupMenu()
        {
            // Old items are unhooked and removed first, so rebuilding never leaves duplicate items
            // or handlers behind.
            ReleaseMenu();
            foreach (TableColumnData item in UserSetting.Instance.Data.BatteryTableColumn)
            {
                MenuItem mItem = new MenuItem();
                mItem.Header = LangManager.Instance.LS(item.HeaderStringID);
                if (item.Enable)
                {
                    mItem.IsCheckable = true;
                    // IsChecked is set before the Checked and Unchecked handlers are attached
                    // below. If the order were reversed, building the menu would fire
                    // MenuItem_Checked and add a duplicate column for every visible entry.
                    mItem.IsChecked = item.Visible;
                }
                else
                {
                    // Some column is disable.
                    mItem.IsEnabled = false;
                }
                // The tag holds the SortPath. The handlers use it to find both the grid column,
                // through SortMemberPath, and the settings entry.
                mItem.Tag = item.SortPath;
                // The menu stays open after a click, so several columns can be toggled in one
                // visit.
                mItem.StaysOpenOnClick = true;
                // Add to menu
                m_selectColMenu.Items.Add(mItem);
                // Add seperate line
                if (item.AddSepLine)
                {
                    m_selectColMenu.Items.Add(new Separator());
                }

                mItem.Checked += MenuItem_Checked;
                mItem.Unchecked += MenuItem_Unchecked;
            }

            {
                MenuItem mItem = new MenuItem();
                mItem.Header = LangManager.Instance.LS("IDS_BUTTON_RESET");
                // "resetDefault" is the only tag that MenuItem_Click acts on; column items never
                // raise Click handling beyond the early checks.
                mItem.Tag = "resetDefault";

                m_selectColMenu.Items.Add(new Separator());
                // Add to menu
                m_selectColMenu.Items.Add(mItem);

                mItem.Click += MenuItem_Click;
            }
        }

        /// <summary>
        /// Detaches all three handlers from every MenuItem before clearing. Separators fail the
        /// as-cast and are skipped.
        /// </summary>
        private void ReleaseMenu()
        {
            foreach (object item in m_selectColMenu.Items)
            {
                MenuItem mItem = item as MenuItem;
                if (mItem != null)
                {
                    mItem.Checked -= MenuItem_Checked;
                    mItem.Unchecked -= MenuItem_Unchecked;
                    mItem.Click -= MenuItem_Click;
                }
            }
            m_selectColMenu.Items.Clear();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Only the reset item is handled here. Column items are toggled through
            // MenuItem_Checked and MenuItem_Unchecked.
            string id = (sender as MenuItem).Tag as string;
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            if (id == "resetDefault")
            {
                // Columns to remove are gathered first and removed in a second loop, because
                // removing from MyDataGrid.Columns while enumerating it would invalidate the
                // enumerator. Grid columns with no settings entry, or whose entry has Enable
                // false, stay in the grid.
                List<DataGridColumn> vList = new List<DataGridColumn>();
                foreach (DataGridColumn item in MyDataGrid.Columns)
                {
                    if (item != null)
                    {
                        TableColumnData data = FindColumnData(item.SortMemberPath);
                        if (data != null)
                        {
                            // 只移除可以選取及顯示的欄位
                            if (data.Enable)
                            {
                                vList.Add(item);
                            }
                        }
                    }
                }
                foreach (DataGridColumn item in vList)
                {
                    MyDataGrid.Columns.Remove(item);
                }

                // Clearing the list makes CheckColumnData reseed the defaults inside
                // InitialColumn. SetupMenu then rebuilds the menu so its check marks match the
                // reseeded Visible values.
                UserSetting.Instance.Data.BatteryTableColumn.Clear();
                InitialColumn();
                SetupMenu();
            }
        }

        // MenuItem UnChecked.
        void MenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            // Removes the grid column whose SortMemberPath equals the menu item's tag, then marks
            // the settings entry hidden and saves it. idx counts only non-null columns, so it
            // equals the column's position in the collection. The break right after RemoveAt
            // leaves the loop before the modified collection is enumerated again.
            string tag = (sender as MenuItem).Tag as string;
            if (string.IsNullOrEmpty(tag))
            {
                return;
            }

            int idx = 0;
            foreach (DataGridColumn item in MyDataGrid.Columns)
            {
                if (item != null)
                {
                    if (item.SortMemberPath == tag)
                    {
                        MyDataGrid.Columns.RemoveAt(idx);
                        break;
                    }
                    idx++;
                }
            }
            foreach (TableColumnData item in UserSetting.Instance.Data.BatteryTableColumn)
            {
                if (item.SortPath == tag)
                {
                    item.Visible = false;
                    UserSetting.Instance.Save();
                    break;
                }
            }
        }

        // MenuItem checked
        void MenuItem_Checked(object sender, RoutedEventArgs e)
        {
            // Shows a column again. Its DisplayIndex is the number of earlier settings entries
            // already in the grid: entries that are disabled or currently visible. For example,
            // with Status and Name (disabled), Group visible and Location hidden, checking Region
            // gives idx 3, so Region is placed after Group. The index follows settings-list order,
            // not any later drag order. Any exception while building or adding the column is
            // logged.
            string tag = (sender as MenuItem).Tag as string;
            if (string.IsNullOrEmpty(tag))
            {
                return;
            }

            int idx = 0;
            try
            {
                foreach (TableColumnData item in UserSetting.Instance.Data.BatteryTableColumn)
                {
                    if (item.SortPath == tag)
                    {
                        item.Visible = true;
                        item.DisplayIndex = idx;
                        MyDataGrid.Columns.Add(GenTableColumn(item));
                        UserSetting.Instance.Save();
                        break;
                    }
                    if (!item.Enable || item.Visible)
                    {
                        idx++;
                    }
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Add datagrid column error,", ex);
            }
        }

        #endregion

        #region DataGrid.Column Generate
        /// <summary>
        /// Picks a text column when no TemplateName is set and a resource template column
        /// otherwise, then applies the saved DisplayIndex so the column lands in its stored
        /// position when added.
        /// </summary>
        private DataGridTemplateColumn GenTableColumn(TableColumnData data)
        {
            DataGridTemplateColumn newColumn = null;
            if (string.IsNullOrEmpty(data.TemplateName))
            {
                newColumn = CreateTextBoxColumn(data);
            }
            else
            {
                newColumn = CreateTemplateColumn(data);
            }

            newColumn.DisplayIndex = data.DisplayIndex;
            return newColumn;
        }

        /// <summary>
        /// Builds a column whose cells show the row property named by BindingPath. All three style
        /// resources must be found; a missing one makes the method return null. Searchable columns
        /// use SearchableTextControl so that the search text can be highlighted inside cell text;
        /// other columns use a plain TextBlock.
        /// </summary>
        private DataGridTemplateColumn CreateTextBoxColumn(TableColumnData data)
        {
            // Title Header
            Style style = this.FindResource("TitleStyle") as Style;
            if (style == null)
            {
                return null;
            }
            Style srhTmpStyle = this.FindResource("SearchTemplateStyle") as Style;
            if (srhTmpStyle == null)
            {
                return null;
            }

            Style cellStyle = this.FindResource("HeaderStyle") as Style;
            if (cellStyle == null)
            {
                return null;
            }

            DataGridTemplateColumn newColumn = new DataGridTemplateColumn();
            newColumn.MinWidth = data.MinWidth;
            // SortMemberPath carries the settings key. Sorting, FindColumnData, the reset and the
            // uncheck handler all locate this column by it.
            newColumn.SortMemberPath = data.SortPath;

            // AddHeader
            FrameworkElementFactory gridRoot = new FrameworkElementFactory(typeof(TextBlock));
            gridRoot.SetValue(TextBlock.StyleProperty, cellStyle);
            // OneWay binding to m_headerModel. After OnChangeLanguage assigns new strings and
            // calls Refresh, headers update without the column being rebuilt.
            gridRoot.SetBinding(TextBlock.TextProperty, new Binding(data.HeaderStringID) { Source = m_headerModel, Mode = BindingMode.OneWay });
            newColumn.HeaderTemplate = new DataTemplate();
            newColumn.HeaderTemplate.VisualTree = gridRoot;

            DataTemplate dataTmpCol = new DataTemplate();
            FrameworkElementFactory gridData = null;
            if (data.SupportSearch)
            {
                gridData = new FrameworkElementFactory(typeof(SearchableTextControl));
                gridData.SetValue(FrameworkElement.StyleProperty, srhTmpStyle);
                // These four values come from the shared m_searchModel. BtnSearch_Click and
                // BtnStopSearch_Click switch highlighting on and off for every searchable cell
                // just by updating that model.
                gridData.SetValue(SearchableTextControl.SearchTextProperty, new Binding("SearchText") { Source = m_searchModel, Mode = BindingMode.OneWay });
                gridData.SetValue(SearchableTextControl.HighlightForegroundProperty, new Binding("HightLightColor") { Source = m_searchModel, Mode = BindingMode.OneWay });
                gridData.SetValue(SearchableTextControl.IsHighlightProperty, new Binding("IsHightLight") { Source = m_searchModel, Mode = BindingMode.OneWay });
                gridData.SetValue(SearchableTextControl.IsMatchCaseProperty, new Binding("IsMatchCase") { Source = m_searchModel, Mode = BindingMode.OneWay });

                // The cell's text comes from the row item through BindingPath. That path has no
                // Source, so it resolves against the row's data context.
                Binding bdText = new Binding(data.BindingPath);
                gridData.SetBinding(SearchableTextControl.TextProperty, bdText);

            }
            else
            {
            gridData = new FrameworkElementFactory(typeof(TextBlock));
            gridData.SetValue(TextBlock.StyleProperty, style);

            Binding bd = new Binding(data.BindingPath); 
            gridData.SetBinding(TextBlock.TextProperty, bd);
            }

            dataTmpCol.VisualTree = gridData;
            newColumn.CellTemplate = dataTmpCol;

            return newColumn;
        }

        /// <summary>
        /// Builds a column whose header is generated like the text columns, but whose cells use the
        /// DataTemplate resource named by TemplateName. If that resource is not found, CellTemplate
        /// is simply left unset. Returns null only when the HeaderStyle resource is missing.
        /// </summary>
        private DataGridTemplateColumn CreateTemplateColumn(TableColumnData data)
        {
            Style style = this.FindResource("HeaderStyle") as Style;
            if (style == null)
            {
                return null;
            }
            DataGridTemplateColumn newColumn = new DataGridTemplateColumn();
            newColumn.MinWidth = data.MinWidth;
            newColumn.SortMemberPath = data.SortPath;

            FrameworkElementFactory gridRoot = new FrameworkElementFactory(typeof(TextBlock));
            gridRoot.SetValue(TextBlock.StyleProperty, style);
            gridRoot.SetBinding(TextBlock.TextProperty, new Binding(data.HeaderStringID) { Source = m_headerModel, Mode = BindingMode.OneWay });
            newColumn.HeaderTemplate = new DataTemplate();
            newColumn.HeaderTemplate.VisualTree = gridRoot;

            DataTemplate cellTemplate = this.FindResource(data.TemplateName) as DataTemplate;
            if (cellTemplate != null)
            {
                newColumn.CellTemplate = cellTemplate;
            }

            return newColumn;
        }
        #endregion

        #region DataGrid Event
        // Column right button up, context menu is select column.
        private void MyDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element until it reaches a
            // DataGridColumnHeader. A right-click on a cell or empty area finds no header, and the
            // method returns without attaching the menu.
            DependencyObject element = (DependencyObject)e.OriginalSource;
            while (element != null && element as DataGridColumnHeader == null)
            {
                element = VisualTreeHelper.GetParent(element);
            }

            if (element == null)
            {
                return;
            }

            DataGridColumnHeader colTitle = element as DataGridColumnHeader;
            if (colTitle != null)
            {
                // The shared menu is assigned to the clicked header, so that header shows it as
                // its context menu.
                colTitle.ContextMenu = m_selectColMenu;
            }
        }

        // Display index have changed.
        private void MyDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            // Stores the column's new position in its settings entry and saves. This runs for user
            // drags and also whenever adding or removing a column shifts other columns' positions.
            // Columns without a matching entry are ignored.
            TableColumnData data = FindColumnData(e.Column.SortMemberPath);
            if (data != null)
            {
                data.DisplayIndex = e.Column.DisplayIndex;
                UserSetting.Instance.Save();
            }
        }

        /// <summary>
        /// Linear search for the first settings entry whose SortPath equals key. Returns null when
        /// nothing matches.
        /// </summary>
        private TableColumnData FindColumnData(string key)
        {
            TableColumnData rtnData = null;
            foreach (TableColumnData item in UserSetting.Instance.Data.BatteryTableColumn)
            {
                if (item.SortPath == key)
                {
                    rtnData = item;
                    break;
                }
            }
            return rtnData;
        }
        #endregion

        #region UserControl Method
        public CollectionViewSource ViewSource { get; set; }
        public ObservableCollection<BatteryMonitorItem> BatteryTableCollection { get; set; }
        /// <summary>
        /// Wraps the collection in a CollectionViewSource with an initial ascending sort on Title.
        /// The grid binds to the view, so sorting and filtering never change the order or content
        /// of BatteryTableCollection.
        /// </summary>
        private void InitialViewSource()
        {
            BatteryTableCollection = new ObservableCollection<BatteryMonitorItem>();
            ViewSource = new CollectionViewSource();
            ViewSource.Source = BatteryTableCollection;
            ViewSource.SortDescriptions.Add(new SortDescription("Title", ListSortDirection.Ascending));
            MyDataGrid.ItemsSource = ViewSource.View;
        }

        private void MyDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Columns without a SortMemberPath are ignored. Otherwise the direction flips:
            // Ascending becomes Descending, and no direction or Descending becomes Ascending.
            // Exactly one sort description remains afterwards, so sorting is always by a single
            // column.
            if (!string.IsNullOrEmpty(e.Column.SortMemberPath))
            {
                ListSortDirection dir;
                if (e.Column.SortDirection == ListSortDirection.Ascending)
                {
                    dir = ListSortDirection.Descending;
                }
                else
                {
                    dir = ListSortDirection.Ascending;
                }

                ViewSource.SortDescriptions.Clear();
                ViewSource.SortDescriptions.Add(new SortDescription(e.Column.SortMemberPath, dir));
                // Refresh Filter again.
                if (!string.IsNullOrEmpty(FilterInputBox.Text))
                {
                    BtnSearch_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Leaves edit mode before clearing data. Unchecking the button in code does not raise
        /// Click, so EnterEditMode is called directly. Passing -1 makes UpdateSelectRecords recount
        /// the now empty collection, which disables Delete and Export.
        /// </summary>
        public void Release()
        {
            if (BtnModify.IsChecked == true)
            {
                BtnModify.IsChecked = false;
                EnterEditMode(false);
            }
            BatteryTableCollection.Clear();
            m_mapBatteryInfo.Clear();
            UpdateSelectRecords(-1);
        }

        /// <summary>
        /// Updates the fixed XAML texts directly, including the status and battery-name headers.
        /// Generated headers get their strings through m_headerModel, and Refresh pushes them to
        /// the bound headers. The menu is rebuilt for the new labels, each row refreshes its own
        /// texts, and the search count is reformatted in the new language.
        /// </summary>
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            tbBtnEdit.Text = ChangeEvent.Link.LS("IDS_BUTTON_EDIT");
            tbBtnSave.Text = ChangeEvent.Link.LS("IDS_BUTTON_SAVE");
            tbBtnDelete.Text = ChangeEvent.Link.LS("IDS_BUTTON_DELETE");
            tbBtnExport.Text = ChangeEvent.Link.LS("IDS_BUTTON_EXPORT");
            tbColStatus.Text = ChangeEvent.Link.LS("IDS_TABLE_STATUS");
            tbColName.Text = ChangeEvent.Link.LS("IDS_TABLE_BATTERY_NAME");

            m_headerModel.IDS_BUTTON_GROUP = ChangeEvent.Link.LS("IDS_BUTTON_GROUP");
            m_headerModel.IDS_BUTTON_LOCATION = ChangeEvent.Link.LS("IDS_BUTTON_LOCATION");
            m_headerModel.IDS_BUTTON_REGION = ChangeEvent.Link.LS("IDS_BUTTON_REGION");
            m_headerModel.IDS_BUTTON_MONITOR_COMPUTER = ChangeEvent.Link.LS("IDS_BUTTON_MONITOR_COMPUTER");
            m_headerModel.IDS_TABLE_POWER = ChangeEvent.Link.LS("IDS_TABLE_POWER");
            m_headerModel.IDS_TABLE_CONNECTION = ChangeEvent.Link.LS("IDS_TABLE_CONNECTION");
            m_headerModel.IDS_TABLE_CAPACITY = ChangeEvent.Link.LS("IDS_TABLE_CAPACITY");
            m_headerModel.IDS_TABLE_HEALTH = ChangeEvent.Link.LS("IDS_TABLE_HEALTH");
            m_headerModel.IDS_TABLE_CYCLE = ChangeEvent.Link.LS("IDS_TABLE_CYCLE");
            m_headerModel.IDS_TABLE_VOLTAGE = ChangeEvent.Link.LS("IDS_TABLE_VOLTAGE");
            m_headerModel.IDS_TABLE_CURRENT = ChangeEvent.Link.LS("IDS_TABLE_CURRENT");
            m_headerModel.IDS_TABLE_TEMPERATURE = ChangeEvent.Link.LS("IDS_TABLE_TEMPERATURE");
            m_headerModel.IDS_TABLE_SN = ChangeEvent.Link.LS("IDS_TABLE_SN");
            m_headerModel.IDS_TABLE_MANUFACTURE = ChangeEvent.Link.LS("IDS_TABLE_MANUFACTURE");
            m_headerModel.IDS_TABLE_FIRST_USE = ChangeEvent.Link.LS("IDS_TABLE_FIRST_USE");
            m_headerModel.IDS_TABLE_LAST_REPORT = ChangeEvent.Link.LS("IDS_TABLE_LAST_REPORT");
            m_headerModel.IDS_TABLE_DURATION = ChangeEvent.Link.LS("IDS_TABLE_DURATION");
            m_headerModel.IDS_TABLE_DESIGN_CAPACITY = ChangeEvent.Link.LS("IDS_TABLE_DESIGN_CAPACITY");
            m_headerModel.IDS_TABLE_FULL_CHARGE_CAPACITY = ChangeEvent.Link.LS("IDS_TABLE_FULL_CHARGE_CAPACITY");
            m_headerModel.IDS_TABLE_DESIGN_VOLTAGE = ChangeEvent.Link.LS("IDS_TABLE_DESIGN_VOLTAGE");
            m_headerModel.Refresh();

            SetupMenu();

            foreach (BatteryMonitorItem item in BatteryTableCollection)
            {
                item.RefreshLanguage();
            }
            UpdateFilterCount();
        }
        #endregion

        #region Battery Info
        /// <summary>
        /// Replaces all rows with one item per BatteryInfo. Each item is marked as list view and
        /// given the shared search model. A duplicate BatteryID in vList makes Dictionary.Add
        /// throw. An empty list leaves the table empty and returns before LastUpdateTime is set and
        /// before the view is refreshed.
        /// </summary>
        public void SetupBattery(List<BatteryInfo> vList)
        {
            BatteryTableCollection.Clear();
            m_mapBatteryInfo.Clear();
            if (vList.Count == 0)
            {
                return;
            }

            foreach (BatteryInfo item in vList)
            {
                BatteryMonitorItem newItem = new BatteryMonitorItem(item);
                newItem.IsListView = true;
                newItem.SearchModel = m_searchModel;
                BatteryTableCollection.Add(newItem);
                m_mapBatteryInfo.Add(item.BatteryID, newItem);
            }
            LastUpdateTime = DateTime.Now;
            // Refreshing the view reapplies the current sort and any active search filter to the
            // new items.
            ViewSource.View.Refresh();
        }

        /// <summary>
        /// Sorts in place by computer name, then online before offline, then slot ID, then name.
        /// Missing computer names are first filled from the device map so that the first key has a
        /// value. Online batteries come first because the comparison takes y against x; for
        /// example, between two batteries on the same computer, the online one sorts ahead of the
        /// offline one.
        /// </summary>
        private void SortDefaultOrder(List<BatteryInfo> vList)
        {
            foreach (BatteryInfo item in vList)
            {
                if (string.IsNullOrEmpty(item.ComputerName))
                {
                    item.ComputerName = RelationTracker.Instance.DeviceMap.TranslateName(item.LastMonitor.ComputerID);
                }
            }
            vList.Sort((x, y) =>
                        {
                            int compare = x.ComputerName.CompareTo(y.ComputerName);
                            if (compare == 0)
                            {
                                compare = y.IsOnline.CompareTo(x.IsOnline);
                                if (compare == 0)
                                {
                                    compare = x.LastMonitor.SlotID.CompareTo(y.LastMonitor.SlotID);
                                    if (compare == 0)
                                    {
                                        compare = x.Name.CompareTo(y.Name);
                                    }
                                }
                            }
                            return compare;
                        });
        }

        /// <summary>
        /// Queues a background comparison against the current map. No check is queued while edit
        /// mode is on, so rows being edited are neither refreshed nor rebuilt. AfterCheck receives
        /// the finished task.
        /// </summary>
        public void CheckBattery()
        {
            if (BtnModify.IsChecked == true)
            {
                return;
            }
            CheckBatteryTask task = new CheckBatteryTask();
            task.vOldInfo = m_mapBatteryInfo;
            task.TaskNotify = AfterCheck;
            valderen.Dravonix.Task.TaskAgent.Instance.Add(task);
        }

        /// <summary>
        /// IsModify from the task triggers a full reload through RefreshAllBattery, which ends in
        /// SetupBattery. Otherwise only the items listed in vUpdateInfo refresh their UI, and the
        /// view is refreshed so sort and filter see the new values. An empty update list returns
        /// before LastUpdateTime is set.
        /// </summary>
        private void AfterCheck(valderen.Dravonix.Task.OTask task)
        {
            CheckBatteryTask tmpTask = task as CheckBatteryTask;
            if (tmpTask == null)
            {
                return;
            }
            if (tmpTask.IsModify)
            {
                RefreshAllBattery();
            }
            else
            {
                if (tmpTask.vUpdateInfo.Count == 0)
                {
                    return;
                }
                foreach (BatteryMonitorItem item in tmpTask.vUpdateInfo)
                {
                    item.RefreshUI();
                }
                ViewSource.View.Refresh();
            }
            LastUpdateTime = DateTime.Now;
        }

        /// <summary>
        /// Outside edit mode, a double-click on a row opens the battery chart popup for that row's
        /// BatteryInfo. In edit mode double-clicks do nothing.
        /// </summary>
        private void Row_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Edit Mode
            if (BtnModify.IsChecked == true)
            {
                return;
            }

            DataGridRow row = sender as DataGridRow;
            if (row == null)
            {
                return;
            }

            BatteryMonitorItem item = row.Item as BatteryMonitorItem;
            if (item == null)
            {
                return;
            }

            PopupCreator.Instance.CreatePopupNoLimit(PopupViewType.BatteryChart, item.Info);
        }

        /// <summary>
        /// Re-translates every row's computer name from its last monitor's ComputerID and refreshes
        /// that row. The view is not refreshed, so sort order and filter are not reapplied here.
        /// </summary>
        public void RefreshComputer()
        {
            foreach (BatteryMonitorItem item in BatteryTableCollection)
            {
                item.Info.ComputerName = RelationTracker.Instance.DeviceMap.TranslateName(item.Info.LastMonitor.ComputerID);
                item.RefreshUI();
            }
        }

        // Select records all
        private void SelectRecords_Click(object sender, RoutedEventArgs e)
        {
            // Select-all toggle. Checking it marks every item in the collection, including rows
            // hidden by the search filter, and passes 1 because any positive count enables the
            // buttons. With an empty collection nothing changes. Unchecking clears every item and
            // passes 0.
            ToggleButton tButton = sender as ToggleButton;
            if (tButton == null)
            {
                return;
            }

            if (tButton.IsChecked == true)
            {
                if (BatteryTableCollection.Count > 0)
                {
                    foreach (BatteryMonitorItem item in BatteryTableCollection)
                    {
                        item.Selected = true;
                    }
                    UpdateSelectRecords(1);
                }
            }
            else
            {
                foreach (BatteryMonitorItem item in BatteryTableCollection)
                {
                    item.Selected = false;
                }
                UpdateSelectRecords(0);
            }
        }

        // Select one battery.
        private void SelectOneBattery_Click(object sender, RoutedEventArgs e)
        {
            // When several rows are highlighted and the row whose toggle was clicked is among
            // them, that toggle's new state is copied to every highlighted row. For example, with
            // three rows highlighted, checking one checks all three. If the clicked row is not in
            // a multi-row selection, no other row changes. Either way the selection count is
            // recalculated.
            ToggleButton tButton = sender as ToggleButton;
            if (tButton == null)
            {
                return;
            }

            BatteryMonitorItem curItem = MyDataGrid.CurrentItem as BatteryMonitorItem;
            if (curItem == null)
            {
                return;
            }

            if (MyDataGrid.SelectedItems.Count > 1)
            {
                bool bContains = false;
                foreach (object item in MyDataGrid.SelectedItems)
                {
                    if (item == curItem)
                    {
                        bContains = true;
                        break;
                    }
                }

                if (bContains)
                {
                    bool bChoose = (tButton.IsChecked == true);
                    foreach (object item in MyDataGrid.SelectedItems)
                    {
                        BatteryMonitorItem tmpItem = item as BatteryMonitorItem;
                        if (tmpItem != null)
                        {
                            tmpItem.Selected = bChoose;
                        }
                    }
                }
            }

            UpdateSelectRecords();
        }

        // Update record
        private void UpdateSelectRecords(int count = -1)
        {
            // A non-negative count is used as given. -1 recounts the Selected items. Any total
            // above zero enables Delete and Export at full opacity; zero disables them and dims
            // their panels to 0.5. For example, -1 with two selected items gives total 2, so both
            // buttons are enabled.
            int total = count;
            if (total < 0)
            {
                total = 0;
                // Update Count again.
                foreach (BatteryMonitorItem item in BatteryTableCollection)
                {
                    if (item.Selected)
                    {
                        total++;
                    }
                }
            }

            if (total > 0)
            {
                BtnDelete.IsEnabled = true;
                BtnDeletePanel.Opacity = 1;
                BtnExport.IsEnabled = true;
                BtnExportPanel.Opacity = 1;
            }
            else
            {
                BtnDelete.IsEnabled = false;
                BtnDeletePanel.Opacity = 0.5;
                BtnExport.IsEnabled = false;
                BtnExportPanel.Opacity = 0.5;
            }
        }

        // Enter edit mode.
        private void BtnModify_Click(object sender, RoutedEventArgs e)
        {
            // Entering edit mode calls ValidateAccount first. Leaving edit mode only restores the
            // normal layout. FinishEdit calls this with null arguments, which works because sender
            // and e are not used.
            if (BtnModify.IsChecked == true)
            {
                PopupCreator.Instance.ValidateAccount();
                EnterEditMode(true);
            }
            else
            {
                EnterEditMode(false);
            }
        }

        /// <summary>
        /// In edit mode Apply starts disabled until TextBox_TextChanged enables it. The modify
        /// panel is shown while the status header, Delete and Export are hidden. Both directions
        /// set EnterEdit on every row and clear every Selected flag, so no earlier selection
        /// survives a mode change.
        /// </summary>
        private void EnterEditMode(bool bEdit)
        {
            if (bEdit)
            {
                BtnApply.IsEnabled = false;
                ModifyPanel.Visibility = Visibility.Visible;
                tbColStatus.Visibility = Visibility.Hidden;
                BtnDelete.Visibility = Visibility.Collapsed;
                BtnExport.Visibility = Visibility.Collapsed;
                
            }
            else
            {
                ModifyPanel.Visibility = Visibility.Collapsed;
                tbColStatus.Visibility = Visibility.Visible;
                BtnDelete.Visibility = Visibility.Visible;
                BtnExport.Visibility = Visibility.Visible;
            }
            foreach (BatteryMonitorItem item in BatteryTableCollection)
            {
                item.EnterEdit = bEdit;
                item.Selected = false;
            }
        }

        // Apply
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // Connection validity and account login are checked before any server call. The
            // handler then fetches all batteries from the server and, for each one, finds the
            // local row with the same BatteryID. A row goes into the update list only when its
            // edited Info differs from the server copy by IsEqual. Server batteries with no local
            // row are ignored.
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
                List<BatteryInfo> vAllInfo = OClient.Instance.Info.QueryAllBatteryInfo();

                List<BatteryInfo> vUpdateInfo = new List<BatteryInfo>();
                // Find info's id is same, and not equal.
                // Update select item.
                foreach (BatteryInfo infoOne in vAllInfo)
                {
                    foreach (BatteryMonitorItem item in BatteryTableCollection)
                    {
                        if (item.Info.BatteryID == infoOne.BatteryID)
                        {
                            if (item.Info.IsEqual(infoOne))
                            {
                                break;
                            }
                            vUpdateInfo.Add(item.Info);
                            break;
                        }
                    }

                }

                // With no differences nothing is sent, no message is shown and edit mode stays on.
                // Success leaves edit mode; SessionNull opens the login prompt; any other status
                // is shown as an error and logged. Exceptions are logged and handed to
                // TakeExecption.
                if (vUpdateInfo.Count > 0)
                {
                    AccountSession session = PopupCreator.Instance.GetAccountSession();
                    SystemCmdStatus status = OClient.Instance.Info.UpdateAllBattery(session, vUpdateInfo);
                    if (status == SystemCmdStatus.Success)
                    {
                        ManagerWnd.Instance.GetWindow().ShowMessage(false, PopupCreator.Instance.GetAccountStatusMsg(status));
                        FinishEdit();
                        RuntimeLog.Instance.Log(LogStatus.Default, "Apply battery property");
                    }
                    else if (status == SystemCmdStatus.SessionNull)
                    {
                        PopupCreator.Instance.ShowAccountLogin();
                    }
                    else
                    {
                        string msg = PopupCreator.Instance.GetAccountStatusMsg(status);
                        ManagerWnd.Instance.GetWindow().ShowMessage(true, msg);
                        RuntimeLog.Instance.Log(LogStatus.Warning, "Apply battery property error, msg: " + msg);
                    }
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Apply battery property error,", ex);
                OClient.Instance.TakeExecption(ex);
            }
        }

        // Delete
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Only selected rows that pass the current search filter are collected, because the
            // loop walks the view rather than the collection. Nothing happens without at least one
            // selected row, or if the user answers No.
            List<BatteryInfo> vAllInfo = new List<BatteryInfo>();
            foreach (BatteryMonitorItem item in ViewSource.View)
            {
                if (item.Selected)
                {
                    vAllInfo.Add(item.Info);
                }
            }
            if (vAllInfo.Count <= 0)
            {
                return;
            }

            if (MessageBox.Show(LangManager.Instance.LS("IDS_MSG_ASK_DELETE_BATTERY"), "DRAVONIX",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Exclamation) == MessageBoxResult.No)
            {
                return;
            }

            // 避免正在刷新狀態時殘留的TimeoutException被回報，因而再次確認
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
                SystemCmdStatus status = OClient.Instance.Info.DeleteBattery(session, vAllInfo);
                if (status == SystemCmdStatus.Success)
                {
                    ManagerWnd.Instance.GetWindow().ShowMessage(false, PopupCreator.Instance.GetAccountStatusMsg(status));
                    // The reload is queued as a task and its result arrives later through
                    // AfterQueryBatteryInfo. FinishEdit runs right away and clears every Selected
                    // flag through EnterEditMode(false).
                    RefreshAllBattery();
                    FinishEdit();
                    RuntimeLog.Instance.Log(LogStatus.Default, "Delete battery, count: " + vAllInfo.Count.ToString());
                }
                else if (status == SystemCmdStatus.SessionNull)
                {
                    PopupCreator.Instance.ShowAccountLogin();
                }
                else
                {
                    string msg = PopupCreator.Instance.GetAccountStatusMsg(status);
                    ManagerWnd.Instance.GetWindow().ShowMessage(true, msg);
                    RuntimeLog.Instance.Log(LogStatus.Warning, "Delete battery error, msg: " + msg);
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Delete battery error,", ex);
                OClient.Instance.TakeExecption(ex);
            }
        }

        /// <summary>
        /// Setting IsChecked in code does not raise Click, so the handler is invoked directly to
        /// leave edit mode.
        /// </summary>
        private void FinishEdit()
        {
            BtnModify.IsChecked = false;
            BtnModify_Click(null, null);
        }

        /// <summary>
        /// Does nothing unless the client connection is valid. GenTask can return null, in which
        /// case no query is queued. On completion AfterQueryBatteryInfo rebuilds the table.
        /// </summary>
        private void RefreshAllBattery()
        {
            if (OClient.Instance.CheckValid())
            {
                BatteryControlTask task = BatteryControlTask.GenTask(ManagerAP.Task.BatteryCommandType.QueryInfo);
                if (task != null)
                {
                    task.TaskNotify = AfterQueryBatteryInfo;
                    valderen.Dravonix.Task.TaskAgent.Instance.Add(task);
                }
            }
        }

        /// <summary>
        /// A null battery list keeps the current rows. Any other list, even an empty one, replaces
        /// all rows through SetupBattery.
        /// </summary>
        private void AfterQueryBatteryInfo(valderen.Dravonix.Task.OTask task)
        {
            BatteryControlTask tmpTask = task as BatteryControlTask;
            if (tmpTask == null)
            {
                return;
            }
            if (tmpTask.vBatteryInfo == null)
            {
                return;
            }

            SetupBattery(tmpTask.vBatteryInfo);
        }
        #endregion

        #region TextBox
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any text edit while the modify panel is visible enables Apply. Outside edit mode
            // edits are ignored.
            if (ModifyPanel.Visibility == Visibility.Visible)
            {
                BtnApply.IsEnabled = true;
            }
        }
        #endregion

        #region Search Filter Event
        /// <summary>
        /// Matching ignores case because both sides are lowered. The title is always searched,
        /// while computer name and serial number are searched only when their columns are visible.
        /// For example, "Lab" matches a title "LAB-01". Empty search text removes the view's filter
        /// and lets the item through.
        /// </summary>
        private bool BatteryFilter(object obj)
        {
            bool bShow = false;
            BatteryMonitorItem item = obj as BatteryMonitorItem;
            if (item == null)
            {
                return bShow;
            }
            string tmpStr = FilterInputBox.Text.ToLower();
            if (string.IsNullOrEmpty(tmpStr))
            {
                ViewSource.View.Filter = null;
                return true;
            }

            if (item.Title.ToLower().Contains(tmpStr)
                || (FindColumnData("ComputerName").Visible && item.ComputerName.ToLower().Contains(tmpStr))
                || (FindColumnData("SNValue").Visible && item.SNValue.ToLower().Contains(tmpStr)))
            {
                bShow = true;
            }
            return bShow;
        }

        /// <summary>
        /// Empty text does nothing. The filter is installed and the view refreshed before
        /// UpdateFilterCount runs, so MyDataGrid.Items.Count is the filtered row count. The button
        /// pair is swapped, and highlighting is switched on with the same text for every searchable
        /// cell. Sorting and the Enter key reuse this handler with null arguments.
        /// </summary>
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(FilterInputBox.Text))
            {
                return;
            }

            ViewSource.View.Filter = BatteryFilter;
            ViewSource.View.Refresh();
            BtnStopSearch.Visibility = Visibility.Visible;
            BtnSearch.Visibility = Visibility.Collapsed;

            // Seaech template.
            m_searchModel.IsHightLight = true;
            m_searchModel.SearchText = FilterInputBox.Text;
            m_searchModel.Refresh();
            UpdateFilterCount();
        }

        private void BtnStopSearch_Click(object sender, RoutedEventArgs e)
        {
            // Clears the text, removes the filter, swaps the buttons back, turns highlighting off
            // and hides the count, so the grid shows every row again.
            FilterInputBox.Text = string.Empty;
            ViewSource.View.Filter = null;
            BtnStopSearch.Visibility = Visibility.Collapsed;
            BtnSearch.Visibility = Visibility.Visible;
            m_searchModel.IsHightLight = false;
            m_searchModel.SearchText = string.Empty;
            m_searchModel.Refresh();
            UpdateFilterCount();
        }

        private void FilterInputBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Enter acts. Empty text stops the search and any other text runs it, so typing
            // alone never filters.
            if (e.Key == Key.Return)
            {
                if (string.IsNullOrEmpty(FilterInputBox.Text))
                {
                    BtnStopSearch_Click(null, null);
                }
                else
                {
                    BtnSearch_Click(null, null);
                }
            }
        }

        private void UpdateFilterCount()
        {
            // The count shows only when a filter is installed and search text is present.
            // IDS_MSG_SEARCH_COUNT is used as a format string with the visible row count as
            // argument {0}.
            if (ViewSource.View.Filter != null)
            {
                if (!string.IsNullOrEmpty(FilterInputBox.Text))
                {
                    tbSearchCount.Text = string.Format(LangManager.Instance.LS("IDS_MSG_SEARCH_COUNT"), MyDataGrid.Items.Count);
                    tbSearchCount.Visibility = Visibility.Visible;
                    return;
                }
            }

            tbSearchCount.Text = string.Empty;
            tbSearchCount.Visibility = Visibility.Collapsed;
        }

        // Get visibility row.
        public IEnumerable<DataGridRow> GetDataGridRows(DataGrid grid)
        {
            // Yields the DataGridRow of each item in the grid's view that currently has a
            // generated row container. Items without a container are skipped, so with row
            // virtualization only realized rows come back.
            var itemsSource = grid.ItemsSource as ICollectionView;
            if (null == itemsSource) yield return null;
            foreach (var item in itemsSource)
                if (grid.ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row)
                    yield return row;
        }

        // Can show at same scroll.
        bool IsUserVisible(FrameworkElement element, FrameworkElement container)
        {
            // Maps the element's bounds into the container's coordinates and counts it as visible
            // when its top-left or bottom-right corner lies inside the container. A partly
            // scrolled-in row therefore counts; for example, a row spanning y 290 to 310 in a
            // 300-high grid qualifies through its top-left corner. An element that is not
            // IsVisible is rejected first.
            if (!element.IsVisible)
                return false;

            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            return rect.Contains(bounds.TopLeft) || rect.Contains(bounds.BottomRight);
        }

        // Find visiable items.
        private void CheckVisibleRecord()
        {
            // Writes the battery names of rows on screen to the console, followed by their count,
            // or a zero message when no realized row is on screen.
            IEnumerable<DataGridRow> vAllRow = GetDataGridRows(MyDataGrid);
            List<string> vName = new List<string>();
            foreach (DataGridRow item in vAllRow)
            {
                if (IsUserVisible(item, MyDataGrid))
                {
                    BatteryMonitorItem infoTmp = item.Item as BatteryMonitorItem;
                    if (infoTmp != null)
                    {
                        vName.Add(infoTmp.BatteryName);
                    }
                }
            }

            if (vName.Count > 0)
            {
                Console.WriteLine("Check battery visible Success");
                foreach (string item in vName)
                {
                    Console.Write(item + " / ");
                }
                Console.WriteLine("Check battery visible count:" + vName.Count);
            }
            else
            {
                Console.WriteLine("Check battery visible zero.");
            }
        }
        #endregion

        #region Export
        /// <summary>
        /// Collects selected items in view order, so rows hidden by the search filter are left out
        /// and the sheet follows the current sort.
        /// </summary>
        private List<BatteryMonitorItem> GetSelectedItem()
        {
            List<BatteryMonitorItem> vItems = new List<BatteryMonitorItem>();
            foreach (object viewItem in ViewSource.View)
            {
                BatteryMonitorItem viewBattery =  viewItem as BatteryMonitorItem;
                if (viewBattery == null)
                {
                    continue;
                }

                if (viewBattery.Selected)
                {
                    vItems.Add(viewBattery);
                }
            }
            return vItems;
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            List<BatteryMonitorItem> vItems = GetSelectedItem();
            if (vItems.Count <= 0)
            {
                return;
            }

            DateTime now = DateTime.Now;
            // Year, month and day are not zero-padded, so single-digit months and days appear as
            // one digit in the default file name.
            string sDateTime = string.Format("{0}-{1}-{2}", now.Year, now.Month, now.Day);
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = "DravonixBattery-" + sDateTime;
            dlg.DefaultExt = ".xlsx"; // Default file extension
            dlg.Filter = "Excel documents (.xlsx)|*.xlsx"; // Filter files by extension

            // Show save file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result != true)
            {
                return;
            }
            // Save document
            ExcelTableExporter exporter = new ExcelTableExporter();
            // Each row index gets one value per string-ID key. Numeric values carry their unit as
            // a separate argument.
            exporter.Initial(dlg.FileName, "BatteryInfo");
            // for export cycle.
            Dictionary<int, string> mapBatteryName = new Dictionary<int, string>();

            int index = 0;
            foreach (BatteryMonitorItem item in vItems)
            {
                BatteryMonitor last = item.Info.LastMonitor;
                exporter.AddData(index, "IDS_TABLE_STATUS", CollectUtil.BindTableString(TranslateUtil.GetAlarmTitle(last.AlertType), false));
                exporter.AddData(index, "IDS_TABLE_BATTERY_NAME", item.BatteryName);
                exporter.AddData(index, "IDS_BUTTON_GROUP", item.GroupName);
                exporter.AddData(index, "IDS_BUTTON_LOCATION", item.LocationName);
                exporter.AddData(index, "IDS_BUTTON_REGION", item.RegionName);
                exporter.AddData(index, "IDS_BUTTON_MONITOR_COMPUTER", item.ComputerName);
                exporter.AddData(index, "IDS_TABLE_POWER", CollectUtil.BindTableString(TranslateUtil.GetPowerStatus(last.PowerStatus), false));
                exporter.AddData(index, "IDS_TABLE_CONNECTION", last.RunStatus.ToString());
                exporter.AddData(index, "IDS_TABLE_CAPACITY", "%", last.Capacity);
                exporter.AddData(index, "IDS_TABLE_HEALTH", "%", item.HealthOrder);
                exporter.AddData(index, "IDS_TABLE_CYCLE", item.Cycle);
                exporter.AddData(index, "IDS_TABLE_VOLTAGE", "V", last.Voltage);
                exporter.AddData(index, "IDS_TABLE_CURRENT", "mA", last.Current);
                exporter.AddData(index, "IDS_TABLE_TEMPERATURE", "℃", last.Temperature);
                exporter.AddData(index, "IDS_TABLE_SN", item.SNValue);
                exporter.AddData(index, "IDS_TABLE_MANUFACTURE", item.Info.ManufactureDate);
                exporter.AddData(index, "IDS_TABLE_FIRST_USE", item.Info.FirstUseDate);
                exporter.AddData(index, "IDS_TABLE_LAST_REPORT", item.Info.LastReportTime);
                exporter.AddData(index, "IDS_TABLE_DURATION", item.Duration);
                exporter.AddData(index, "IDS_TABLE_DESIGN_CAPACITY", "mA", item.Info.DesignCapacityInmAh);
                exporter.AddData(index, "IDS_TABLE_FULL_CHARGE_CAPACITY", "mA", item.Info.FullChargeCapacityInmAh);
                exporter.AddData(index, "IDS_TABLE_DESIGN_VOLTAGE", "V", item.Info.DesignVoltage);

                // The name map keeps each BatteryID once. It serves both as the list of exported
                // batteries and as the name lookup for the cycle sheet.
                if (!mapBatteryName.ContainsKey(item.Info.BatteryID))
                {
                    mapBatteryName.Add(item.Info.BatteryID, item.BatteryName);
                }
                index++;
            }

            // The second sheet is added only when the window reports a valid license. The workbook
            // is saved in both cases, and the success message follows the save.
            if (ManagerWnd.Instance.GetWindow().IsLicenseValid())
            {
                ExportCycle(exporter, mapBatteryName);
            }
            exporter.Save();
            ManagerWnd.Instance.GetWindow().ShowMessage(false, PopupCreator.Instance.GetAccountStatusMsg(SystemCmdStatus.Success));
        }

        /// <summary>
        /// Adds a "Discharge cycle" sheet holding only cycles of batteries exported in the first
        /// sheet. It returns before creating the sheet when the connection is invalid. Errors are
        /// logged and not rethrown, so the caller still saves the battery sheet.
        /// </summary>
        private void ExportCycle(ExcelTableExporter expoter, Dictionary<int, string> mapBatteryName)
        {
            try
            {
                if (!OClient.Instance.CheckValid())
                {
                    return;
                }
                List<BatteryCycle> vCycle = OClient.Instance.Info.QueryAllBatteryCycle();

                expoter.CreateSheet("Discharge cycle");
                int index = 0;
                foreach (BatteryCycle item in vCycle)
                {
                    // Cycle records rejected by CheckCycleData, or belonging to batteries outside
                    // the exported set, are skipped without using a row index, so the written rows
                    // stay contiguous.
                    if (CheckCycleData(item))
                    {
                        if (mapBatteryName.ContainsKey(item.BatteryID))
                        {
                            expoter.AddData(index, "IDS_TABLE_ID", item.BatteryID);
                            expoter.AddData(index, "IDS_TABLE_BATTERY_NAME", CollectUtil.BindTableString(mapBatteryName[item.BatteryID], true));
                            expoter.AddData(index, "IDS_BUTTON_MONITOR_COMPUTER", RelationTracker.Instance.DeviceMap.TranslateName(item.ComputerID));
                            expoter.AddData(index, "IDS_ALARM_TABLE_TIME", item.LogTime);
                            expoter.AddData(index, "IDS_TABLE_CYCLE", item.Cycle);
                            expoter.AddData(index, "IDS_TABLE_FULL_CHARGE_CAPACITY", "mA", item.FullChargeCapacityInmAh);
                            index++;
                        }
                    }                    
                }        
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Export battery cycle error,", ex);
            }
        }

        /// <summary>
        /// Rejects records whose cycle count is above 1000; a count of exactly 1000 is kept.
        /// </summary>
        private bool CheckCycleData(BatteryCycle item)
        {
            if (item.Cycle > 1000)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
