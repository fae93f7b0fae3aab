/*
 * Shows every monitored computer in a sortable, searchable WPF DataGrid and lets the user pick
 * columns, edit, delete, export and assign a group, location or region to selected computers. The
 * column layout is kept in UserSetting.Instance.Data.ComputerTableColumn: InitialColumn fills that
 * list with defaults when it is empty, GenTableColumn turns each enabled and visible entry into a
 * template column, and the header menu, reorder and reset handlers write changes back to the list
 * and save it. Computer data enters through SetupComputer into ComputerTableCollection and
 * m_mapComputerInfo, and the grid binds to a CollectionViewSource over that collection, so sorting
 * and the search filter change only the view. Status checks and full server queries are queued on
 * TaskAgent and come back through AfterCheck and AfterQueryComputerInfo. The count kept by
 * UpdateSelectRecords enables or disables the action buttons, and CheckComputer does nothing while
 * BtnModify is checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Windows.Input;
using LanguagePack;
using System.ComponentModel;
using ManagerAP.View;
using System.Windows.Media;
using ManagerAP.Task;
using ManagerAP.Model;
using Microsoft.Win32;
using ShareUILibrary;

namespace ManagerAP.Monitor
{
    public partial class AllComputerTable : UserControl
    {
        /// <summary>
        /// Set to DateTime.Now after SetupComputer loads a non-empty list and after AfterCheck
        /// finishes a pass that found changes; nothing in this class reads it.
        /// </summary>
        public DateTime LastUpdateTime { get; set; }

        /// <summary>
        /// Keyed by ComputerID and filled together with ComputerTableCollection in SetupComputer,
        /// so both hold the same item objects. StartCheck hands this dictionary to
        /// CheckComputerTask as the set of known computers. Dictionary.Add throws on a duplicate
        /// ID.
        /// </summary>
        private Dictionary<int, ComputerMonitorItem> m_mapComputerInfo = new Dictionary<int, ComputerMonitorItem>();
        /// <summary>
        /// A single menu shared by every column header; MyDataGrid_MouseRightButtonUp attaches it
        /// to whichever header was right-clicked, and SetupMenu rebuilds its items.
        /// </summary>
        private ContextMenu m_selectColMenu = new ContextMenu();
        /// <summary>
        /// Source for every generated header: each header TextBlock binds to the property of this
        /// model whose name equals the column's HeaderStringID, and OnChangeLanguage fills those
        /// properties and then calls Refresh.
        /// </summary>
        private ComputerHeaderTitleModel m_headerModel = new ComputerHeaderTitleModel();
        /// <summary>
        /// Shared by every searchable cell and by every ComputerMonitorItem, so setting the search
        /// text and highlight flag once in BtnSearch_Click reaches the whole table at the same
        /// time.
        /// </summary>
        private SearchHightModel m_searchModel = new SearchHightModel();

        public AllComputerTable()
        {
            this.InitializeComponent();
            // The default bCheck of true means an empty settings list is seeded with the full
            // default column set and saved.
            this.InitialColumn();
            this.InitialViewSource();

            // Must come after InitialViewSource: UpdateSelectRecords ends in
            // CheckActivateSelection, which enumerates ComputerTableCollection, and that
            // collection is only created there. Passing 0 skips counting and starts with AddTo,
            // Delete and Export disabled. The column menu is not built in the constructor;
            // SetupMenu runs from OnChangeLanguage and ResetColumn.
            this.UpdateSelectRecords(0);

            //Language change event
            LangManager.Instance.AddLanguageEvent(new LangManager.ChangeLanguageHandler(this.OnChangeLanguage));
        }

        /// <summary>
        /// bCheck chooses which defaults fill an empty settings list: true gives the full list and
        /// saves it, false gives the short list without saving. Any exception while generating or
        /// adding a column is logged and ends the loop, so columns added before it stay in the
        /// grid.
        /// </summary>
        private void InitialColumn(bool bCheck = true)
        {
            try
            {
                if (bCheck == false)
                {
                    this.CheckExpiredColumnData();
                }
                else
                {
                    this.CheckColumnData();
                }

                // Only entries with both Enable and Visible become grid columns, added in list
                // order, each carrying the DisplayIndex stored in its entry. Entries with Enable
                // false are never generated here.
                foreach (TableColumnData tableColumn in UserSetting.Instance.Data.ComputerTableColumn)
                {
                    if (tableColumn.Enable && tableColumn.Visible)
                    {
                        this.MyDataGrid.Columns.Add(this.GenTableColumn(tableColumn));
                    }
                }
            }
            catch (Exception e)
            {
                valderen.Dravonix.RuntimeLog.Instance.Exception("Initial datagrid column error,", e);
            }
        }

        /// <summary>
        /// Returns at once if the list holds any entry, so it only seeds an empty list. Unlike
        /// CheckColumnData it never calls Save, so these five entries exist only in the in-memory
        /// settings until another path saves them.
        /// </summary>
        private void CheckExpiredColumnData()
        {
            if (UserSetting.Instance.Data.ComputerTableColumn.Count > 0)
            {
                return;
            }

            // For support setting expired user. Not for new user
            List<TableColumnData> list = UserSetting.Instance.Data.ComputerTableColumn;
            // Status and computer name are added with Enable false: SetupMenu shows them greyed
            // out, InitialColumn never generates a column for them, and ResetColumn never removes
            // a grid column mapped to them.
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_STATUS", SortPath = "AlarmStatusOrder", MinWidth = 30, Enable = false });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_COMPUTER_NAME", SortPath = "ComputerName", MinWidth = 120, Enable = false, SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_DLG_ACTIVATE_LICENSE", BindingPath = "Activation", SortPath = "ActivationOrder", MinWidth = 70 });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_FIRST_USE", BindingPath = "FirstUseDate", SortPath = "FirstUseDateOrder" });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_PRODUCT", BindingPath = "ProductName", SortPath = "ProductName", SupportSearch = true });
            // DisplayIndex follows list position, counting disabled and hidden entries too; in
            // this short list ProductName gets 4 and the status entry gets 0.
            for (int i = 0; i < list.Count; i++)
            {
                list[i].DisplayIndex = i;
            }
        }

        /// <summary>
        /// Same early return as CheckExpiredColumnData, but this full default list is saved at the
        /// end. Visible is not set on any entry here, so whether a default column shows depends on
        /// the default value TableColumnData itself gives Visible.
        /// </summary>
        private void CheckColumnData()
        {
            if (UserSetting.Instance.Data.ComputerTableColumn.Count > 0)
            {
                return;
            }
            List<TableColumnData> list = UserSetting.Instance.Data.ComputerTableColumn;
            // SortPath doubles as the key for the column: it becomes the grid column's
            // SortMemberPath, the menu item's Tag and the lookup key in FindColumnData, so each
            // SortPath in the list has to be unique for those lookups to reach the right entry.
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_STATUS", SortPath = "AlarmStatusOrder", MinWidth = 30, Enable = false });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_COMPUTER_NAME", SortPath = "ComputerName", MinWidth = 120, Enable = false, SupportSearch = true });
            //Relation
            list.Add(new TableColumnData() { HeaderStringID = "IDS_BUTTON_GROUP", BindingPath = "GroupName", SortPath = "GroupOrder", SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_BUTTON_LOCATION", BindingPath = "LocationName", SortPath = "LocationOrder", SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_BUTTON_REGION", BindingPath = "RegionName", SortPath = "RegionOrder", SupportSearch = true });
            //Status
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_POWER", SortPath = "PowerStatusOrder", TemplateName = "PowerColumn", MinWidth = 50 });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_CONNECTION", SortPath = "RuntimeOrder", TemplateName = "RunTimeColumn", MinWidth = 50 });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_DLG_ACTIVATE_LICENSE", BindingPath = "Activation", SortPath = "ActivationOrder", MinWidth = 70 });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_CAPACITY", SortPath = "CapacityPercent", TemplateName = "CapacityBarColumn", MinWidth = 200 });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_REMAINTIME", BindingPath = "RemainTime", SortPath = "RemainTimeOrder" });
            // AddSepLine makes SetupMenu insert a separator right after this entry's menu item,
            // grouping the menu into sections.
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_CURRENT", BindingPath = "SumCurrent", SortPath = "SumCurrentOrder", AddSepLine = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_CPUUSAGE", BindingPath = "CpuUsage", SortPath = "CpuUsageOrder" });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_ACCOUNT", BindingPath = "AccountName", SortPath = "AccountName", SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_WIFI_SSID", BindingPath = "WifiSSID", SortPath = "WifiSSID", SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_DLG_SERVER_URL", BindingPath = "NetworkIPAddress", SortPath = "NetworkIPAddress", SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_WIFI_SIGNAL", BindingPath = "WifiSignal", SortPath = "WifiSignalOrder" });
            // SupportSearch only picks a highlighting SearchableTextControl cell. ComputerFilter
            // keeps its own field list, which leaves out NetworkUp, NetworkDown, the disk columns
            // and NetworkIPAddress, so text in those cells can be highlighted but does not by
            // itself keep a row in the filtered view.
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_NETWORK_UP", BindingPath = "NetworkUp", SortPath = "NetworkUpOrder", SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_NETWORK_DOWN", BindingPath = "NetworkDown", SortPath = "NetworkDownOrder", SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_HARDDISK_READ", BindingPath = "HarddiskRead", SortPath = "HarddiskReadOrder", SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_HARDDISK_WRITE", BindingPath = "HarddiskWrite", SortPath = "HarddiskWriteOrder", SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_DISK_LIFESPAN", BindingPath = "DiskHealth", SortPath = "DiskHealthOrder", SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_SN", BindingPath = "SNValue", SortPath = "SNValue", SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_FIRST_USE", BindingPath = "FirstUseDate", SortPath = "FirstUseDateOrder" });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_LAST_REPORT", BindingPath = "LastReportDate", SortPath = "LastReportDateOrder" });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_DURATION", BindingPath = "Duration", SortPath = "DurationOrder", AddSepLine = true });
            //Software version
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_PRODUCT", BindingPath = "ProductName", SortPath = "ProductName", SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_EC_VERSION", BindingPath = "ECVersion", SortPath = "ECVersion", SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_SDK_VERSION", BindingPath = "ECSDKVersion", SortPath = "ECSDKVersion", SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_BIOS_VERSION", BindingPath = "BIOSVersion", SortPath = "BIOSVersion", SupportSearch = true });
            list.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_DRAVONIX_VERSION", BindingPath = "DravonixVersion", SortPath = "DravonixVersion", SupportSearch = true });
            
            // The full list has 30 entries, so DisplayIndex runs from 0 for status to 29 for the
            // last version column.
            for (int i = 0; i < list.Count; i++)
            {
                list[i].DisplayIndex = i;
            }

            UserSetting.Instance.Save();
        }

        /// <summary>
        /// Rebuilds the header menu from scratch: one item per settings entry in list order, then a
        /// separator and a reset item. Menu headers are plain strings looked up at build time,
        /// which is why OnChangeLanguage calls this again after a language switch.
        /// </summary>
        private void SetupMenu()
        {
            // Detaches the handlers from the old items first, so replaced items stop reacting
            // before they are dropped.
            this.ReleaseMenu();
 
            foreach (TableColumnData tableColumn in UserSetting.Instance.Data.ComputerTableColumn)
            {
                MenuItem menuItem = new MenuItem();
                menuItem.Header = LangManager.Instance.LS(tableColumn.HeaderStringID);
                if (tableColumn.Enable)
                {
                    menuItem.IsCheckable = true;
                    menuItem.IsChecked = tableColumn.Visible;
                }
                else
                {
                    // Disabled entries still appear in the menu, greyed out, so the user sees them
                    // but cannot toggle them.
                    menuItem.IsEnabled = false;
                }
                // The tag equals the SortMemberPath given to the generated column, which is how
                // the Checked and Unchecked handlers find the column and its settings entry.
                menuItem.Tag = tableColumn.SortPath;
                // Keeps the menu open after a click so several columns can be toggled in one
                // opening.
                menuItem.StaysOpenOnClick = true;
                this.m_selectColMenu.Items.Add(menuItem);

                if (tableColumn.AddSepLine)
                {
                    this.m_selectColMenu.Items.Add(new Separator());
                }

                // The handlers are attached only after IsChecked was set above, so building the
                // menu does not raise Checked and MenuItem_Checked does not add a duplicate column
                // for each visible entry.
                menuItem.Checked += new RoutedEventHandler(this.MenuItem_Checked);
                menuItem.Unchecked += new RoutedEventHandler(this.MenuItem_Unchecked);

            }

            // The reset item is not checkable; its Tag "resetDefault" is the only value
            // MenuItem_Click acts on.
            MenuItem defaultColMenuItem = new MenuItem();
            defaultColMenuItem.Header = LangManager.Instance.LS("IDS_BUTTON_RESET");
            defaultColMenuItem.Tag = "resetDefault";

            this.m_selectColMenu.Items.Add(new Separator());
            this.m_selectColMenu.Items.Add(defaultColMenuItem);
            defaultColMenuItem.Click += new RoutedEventHandler(this.MenuItem_Click);
        }

        /// <summary>
        /// Click is unhooked from every item, although only the reset item had it; removing a
        /// handler that was never added does nothing. Separators fail the MenuItem cast and are
        /// skipped before the list is cleared.
        /// </summary>
        private void ReleaseMenu()
        {
            foreach (object obj in this.m_selectColMenu.Items)
            {
                MenuItem menuItem = obj as MenuItem;
                if (menuItem != null)
                {
                    menuItem.Checked -= new RoutedEventHandler(this.MenuItem_Checked);
                    menuItem.Unchecked -= new RoutedEventHandler(this.MenuItem_Unchecked);
                    menuItem.Click -= new RoutedEventHandler(this.MenuItem_Click);
                }
            }
            this.m_selectColMenu.Items.Clear();
        }

        /// <summary>
        /// Only the reset item reaches ResetColumn, with the default bCheck of true, so it restores
        /// the full default column list.
        /// </summary>
        void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            string tag = (sender as MenuItem).Tag as string;
            if (String.IsNullOrEmpty(tag))
            {
                return;
            }

            if (tag == "resetDefault")
            {
                this.ResetColumn();
            }
        }

        /// <summary>
        /// Removes the grid columns whose settings entry is enabled, empties the settings list,
        /// lets InitialColumn refill it from defaults and rebuild those columns, and rebuilds the
        /// menu. bCheck false restores the short default list instead, without saving it.
        /// </summary>
        public void ResetColumn(bool bCheck = true)
        {
            // Columns are gathered first and removed in a second loop because removing from
            // MyDataGrid.Columns while enumerating it would throw.
            List<System.Windows.Controls.DataGridColumn> checkColumn = new List<System.Windows.Controls.DataGridColumn>();
            foreach (System.Windows.Controls.DataGridColumn column in this.MyDataGrid.Columns)
            {
                if (column == null)
                {
                    continue;
                }

                // FindColumnData never returns null; an unknown SortMemberPath yields a fresh
                // entry, so only that entry's Enable value decides whether the column is removed.
                TableColumnData findData = this.FindColumnData(column.SortMemberPath);
                if (findData != null && findData.Enable)
                {
                    checkColumn.Add(column);
                }
            }

            foreach (System.Windows.Controls.DataGridColumn column in checkColumn)
            {
                this.MyDataGrid.Columns.Remove(column);
            }

            // Emptying the list is what makes CheckColumnData or CheckExpiredColumnData refill it;
            // with entries left they return at once and the old layout would be rebuilt.
            UserSetting.Instance.Data.ComputerTableColumn.Clear();
            this.InitialColumn(bCheck);
            this.SetupMenu();
        }

        /// <summary>
        /// Removes the first grid column whose SortMemberPath equals the menu item's tag, then
        /// marks the matching settings entry hidden and saves, so the next InitialColumn leaves it
        /// out.
        /// </summary>
        void MenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            string tag = (sender as MenuItem).Tag as string;
            if (String.IsNullOrEmpty(tag))
            {
                return;
            }

            //remove column
            int index = 0;
            // index tracks the position in the Columns collection, not display order, because that
            // position is what RemoveAt expects.
            foreach (System.Windows.Controls.DataGridColumn column in this.MyDataGrid.Columns)
            {
                if (column == null)
                {
                    continue;
                }
                if (column.SortMemberPath == tag)
                {
                    this.MyDataGrid.Columns.RemoveAt(index);
                    break;
                }

                index++;
            }
            //update data
            foreach (TableColumnData tableColumn in UserSetting.Instance.Data.ComputerTableColumn)
            {
                if (tableColumn.SortPath == tag)
                {
                    tableColumn.Visible = false;
                    UserSetting.Instance.Save();
                    break;
                }
            }
        }

        /// <summary>
        /// Marks the settings entry visible, works out where it should appear among the shown
        /// columns, adds a newly generated column and saves.
        /// </summary>
        void MenuItem_Checked(object sender, RoutedEventArgs e)
        {
            string tag = (sender as MenuItem).Tag as string;
            if (String.IsNullOrEmpty(tag))
            {
                return;
            }

            // pos counts the entries before the target that are disabled or visible. Example: with
            // status and name disabled, group visible and location hidden, checking region gives
            // pos 3.
            int pos = 0;
            try
            {
                foreach (TableColumnData tableColumn in UserSetting.Instance.Data.ComputerTableColumn)
                {
                    if (tableColumn.SortPath == tag)
                    {
                        tableColumn.Visible = true;
                        // The computed position overwrites the stored DisplayIndex of this entry
                        // only; the DisplayIndex values of other entries are left as they are.
                        tableColumn.DisplayIndex = pos;
                        this.MyDataGrid.Columns.Add(this.GenTableColumn(tableColumn));
                        UserSetting.Instance.Save();
                        break;
                    }
                    else if (tableColumn.Enable == false || tableColumn.Visible)
                    {
                        pos++;
                    }
                }
            }
            catch (Exception ex)
            {
                valderen.Dravonix.RuntimeLog.Instance.Exception("Add datagrid column error,", ex);
            }
        }

        /// <summary>
        /// Chooses a text cell when TemplateName is empty and a resource template otherwise, then
        /// applies the stored DisplayIndex to the new column.
        /// </summary>
        private System.Windows.Controls.DataGridTemplateColumn GenTableColumn(TableColumnData data)
        {
            System.Windows.Controls.DataGridTemplateColumn column = null;
            if (String.IsNullOrEmpty(data.TemplateName))
            {
                column = this.CreateTextBoxColumn(data);
            }
            else
            {
                column = this.CreateTemplateColumn(data);
            }
            column.DisplayIndex = data.DisplayIndex;
            return column;
        }

        private System.Windows.Controls.DataGridTemplateColumn CreateTextBoxColumn(TableColumnData data)
        {
            // FindResource searches this control, its ancestors and application resources, and
            // throws when the key is missing; the as-casts give null only for a resource that is
            // not a Style, in which case this method returns null.
            Style textStyle = FindResource("TitleStyle") as Style;
            if (textStyle == null)
            {
                return null;
            }
            Style searchTextStyle = FindResource("SearchTemplateStyle") as Style;
            if (searchTextStyle == null)
            {
                return null;
            }
            Style titleHeaderStyle = FindResource("HeaderStyle") as Style;
            if (titleHeaderStyle == null)
            {
                return null;
            }

            System.Windows.Controls.DataGridTemplateColumn column = new System.Windows.Controls.DataGridTemplateColumn();
            column.MinWidth = data.MinWidth;
            // The SortMemberPath set here is also the key the menu and the settings list use to
            // find this column.
            column.SortMemberPath = data.SortPath;

            //Header
            FrameworkElementFactory titleFactory = new FrameworkElementFactory(typeof(TextBlock));
            titleFactory.SetValue(StyleProperty, titleHeaderStyle);
            // The binding path is the HeaderStringID itself, so a header with IDS_TABLE_CPUUSAGE
            // reads m_headerModel.IDS_TABLE_CPUUSAGE; OneWay lets the text follow the model when
            // OnChangeLanguage refreshes it.
            titleFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(data.HeaderStringID)
            {
                Source = m_headerModel,
                Mode = BindingMode.OneWay
            });

            column.HeaderTemplate = new DataTemplate();
            column.HeaderTemplate.VisualTree = titleFactory;

            //Cell Template
            DataTemplate template = new DataTemplate();
            FrameworkElementFactory factory = null;
            // Searchable cells bind their search text, highlight colour, highlight flag and
            // match-case flag to the one shared search model, and only their text to the row.
            if (data.SupportSearch)
            {
                factory = new FrameworkElementFactory(typeof(SearchableTextControl));
                factory.SetValue(StyleProperty, searchTextStyle);
                factory.SetValue(SearchableTextControl.SearchTextProperty, new System.Windows.Data.Binding("SearchText")
                {
                    Source = m_searchModel,
                    Mode = BindingMode.OneWay
                });
                factory.SetValue(SearchableTextControl.HighlightForegroundProperty, new System.Windows.Data.Binding("HightLightColor")
                {
                    Source = m_searchModel,
                    Mode = BindingMode.OneWay
                });
                factory.SetValue(SearchableTextControl.IsHighlightProperty, new System.Windows.Data.Binding("IsHightLight")
                {
                    Source = m_searchModel,
                    Mode = BindingMode.OneWay
                });

                factory.SetValue(SearchableTextControl.IsMatchCaseProperty, new System.Windows.Data.Binding("IsMatchCase")
                {
                    Source = m_searchModel,
                    Mode = BindingMode.OneWay
                });

                // The BindingPath resolves against each cell's DataContext, which in a DataGrid is
                // the row's ComputerMonitorItem.
                System.Windows.Data.Binding descpBinding = new System.Windows.Data.Binding(data.BindingPath);
                factory.SetBinding(SearchableTextControl.TextProperty, descpBinding);
            }
            else
            {
                // Non-searchable columns use a plain TextBlock styled with TitleStyle and bound to
                // the same row property.
                factory = new FrameworkElementFactory(typeof(TextBlock));
                factory.SetValue(StyleProperty, textStyle);
                System.Windows.Data.Binding descpBinding = new System.Windows.Data.Binding(data.BindingPath);
                factory.SetBinding(TextBlock.TextProperty, descpBinding);
            }

            template.VisualTree = factory;
            column.CellTemplate = template;
            return column;
        }

        /// <summary>
        /// Builds the same localized header as CreateTextBoxColumn but takes the whole cell
        /// template from a resource named by TemplateName.
        /// </summary>
        private System.Windows.Controls.DataGridTemplateColumn CreateTemplateColumn(TableColumnData data)
        {

            Style titleHeaderStyle = FindResource("HeaderStyle") as Style;
            if (titleHeaderStyle == null)
            {
                return null;
            }

            System.Windows.Controls.DataGridTemplateColumn column = new System.Windows.Controls.DataGridTemplateColumn();
            column.MinWidth = data.MinWidth;
            column.SortMemberPath = data.SortPath;

            //Header
            FrameworkElementFactory titleFactory = new FrameworkElementFactory(typeof(TextBlock));
            titleFactory.SetValue(StyleProperty, titleHeaderStyle);
            titleFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(data.HeaderStringID)
            {
                Source = m_headerModel,
                Mode = BindingMode.OneWay
            });

            column.HeaderTemplate = new DataTemplate();
            column.HeaderTemplate.VisualTree = titleFactory;

            //Cell Template
            DataTemplate template = FindResource(data.TemplateName) as DataTemplate;
            if (template != null)
            {
                column.CellTemplate = template;
            }

            return column;
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to its DataGridColumnHeader; clicks
        /// outside any header reach a null parent and return, so only headers receive the column
        /// menu.
        /// </summary>
        private void MyDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject obj = (DependencyObject)e.OriginalSource;

            while (obj != null && !(obj is System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            if (obj == null)
            {
                return;
            }

            System.Windows.Controls.Primitives.DataGridColumnHeader col = obj as System.Windows.Controls.Primitives.DataGridColumnHeader;
            if (col != null)
            {
                col.ContextMenu = this.m_selectColMenu;
            }
        }

        /// <summary>
        /// Copies the new display position into the settings entry, but saves only while the
        /// license is valid; otherwise the change is kept just in the in-memory settings list.
        /// </summary>
        private void MyDataGrid_ColumnDisplayIndexChanged(object sender, System.Windows.Controls.DataGridColumnEventArgs e)
        {
            TableColumnData findData = this.FindColumnData(e.Column.SortMemberPath);
            if (findData != null)
            {
                findData.DisplayIndex = e.Column.DisplayIndex;
                if (ManagerWnd.Instance.GetWindow().IsLicenseValid())
                {
                    UserSetting.Instance.Save();
                }
            }
        }

        /// <summary>
        /// Linear search by SortPath that returns the first match. With no match it returns a new
        /// TableColumnData that is not in the list, so callers never see null and changes made to
        /// that object are not kept.
        /// </summary>
        private TableColumnData FindColumnData(string key)
        {
            foreach (TableColumnData column in UserSetting.Instance.Data.ComputerTableColumn)
            {
                if (column.SortPath == key)
                {
                    return column;
                }
            }
            return new TableColumnData();
        }

        public CollectionViewSource ViewSource { get; set; }
        public ObservableCollection<ComputerMonitorItem> ComputerTableCollection { get; set; }

        /// <summary>
        /// The grid binds to ViewSource.View, not the collection, so sorting and filtering reorder
        /// and hide rows in the view while ComputerTableCollection keeps every item in load order.
        /// </summary>
        private void InitialViewSource()
        {
            ComputerTableCollection = new ObservableCollection<ComputerMonitorItem>();
            ViewSource = new CollectionViewSource();
            ViewSource.Source = ComputerTableCollection;

            // Initial sort is by Title ascending; the first header click replaces it in
            // MyDataGrid_Sorting.
            ViewSource.SortDescriptions.Add(new SortDescription("Title", ListSortDirection.Ascending));
            MyDataGrid.ItemsSource = ViewSource.View;


            //Setup default value
            BtnAddTo.Tag = valderen.Dravonix.ComputerRelationType.Group;
            AddGroupMenuItem.Tag = valderen.Dravonix.ComputerRelationType.Group;
            AddLocationMenuItem.Tag = valderen.Dravonix.ComputerRelationType.Location;
            AddRegionMenuItem.Tag = valderen.Dravonix.ComputerRelationType.Region;
        }

        /// <summary>
        /// The new direction is the opposite of the column's current SortDirection, so an unsorted
        /// column (null) and a descending column both go ascending. All sort descriptions are
        /// replaced, so only one column sorts at a time. Columns without a SortMemberPath are
        /// ignored.
        /// </summary>
        private void MyDataGrid_Sorting(object sender, System.Windows.Controls.DataGridSortingEventArgs e)
        {
            if (String.IsNullOrEmpty(e.Column.SortMemberPath))
            {
                return;
            }
            System.ComponentModel.ListSortDirection dir = (e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending);

            this.ViewSource.SortDescriptions.Clear();
            this.ViewSource.SortDescriptions.Add(new SortDescription(e.Column.SortMemberPath, dir));

            // With a search active, BtnSearch_Click runs again to reapply the filter, highlight
            // and match count after the sort change.
            if (String.IsNullOrEmpty(this.FilterInputBox.Text) == false) //Refresh search data
            {
                this.BtnSearch_Click(null, null);
            }
        }

        /// <summary>
        /// Leaves edit mode first so every item resets EnterEdit and Selected before being dropped,
        /// then empties both the collection and the map. Passing -1 forces a recount, which on the
        /// empty collection gives 0 and disables the action buttons.
        /// </summary>
        public void Release()
        {
            if (this.BtnModify.IsChecked == true)
            {
                this.BtnModify.IsChecked = false;
                this.EnterEditMode(false);
            }

            this.ComputerTableCollection.Clear();
            this.m_mapComputerInfo.Clear();

            this.UpdateSelectRecords(-1);
        }

        #region Language
        /// <summary>
        /// Runs on LangManager's language event: updates the fixed button texts and relation menu,
        /// writes each localized header string into m_headerModel, rebuilds the column menu with
        /// new headers, asks each item to refresh its own texts, and re-formats the search count.
        /// </summary>
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            this.tbBtnEdit.Text = ChangeEvent.Link.LS("IDS_BUTTON_EDIT");
            this.tbBtnSave.Text = ChangeEvent.Link.LS("IDS_BUTTON_SAVE");
            this.tbBtnDelete.Text = ChangeEvent.Link.LS("IDS_BUTTON_DELETE");
            this.tbBtnExport.Text = ChangeEvent.Link.LS("IDS_BUTTON_EXPORT");
            this.tbColStatus.Text = ChangeEvent.Link.LS("IDS_TABLE_STATUS");
            this.tbColName.Text = ChangeEvent.Link.LS("IDS_TABLE_COMPUTER_NAME");
            this.UpdateRelationLanguage(ChangeEvent);

            //Update column language
            this.m_headerModel.IDS_BUTTON_GROUP = ChangeEvent.Link.LS("IDS_BUTTON_GROUP");
            this.m_headerModel.IDS_BUTTON_LOCATION = ChangeEvent.Link.LS("IDS_BUTTON_LOCATION");
            this.m_headerModel.IDS_BUTTON_REGION = ChangeEvent.Link.LS("IDS_BUTTON_REGION");

            this.m_headerModel.IDS_TABLE_POWER = ChangeEvent.Link.LS("IDS_TABLE_POWER");
            this.m_headerModel.IDS_TABLE_CONNECTION = ChangeEvent.Link.LS("IDS_TABLE_CONNECTION");
            this.m_headerModel.IDS_DLG_ACTIVATE_LICENSE = ChangeEvent.Link.LS("IDS_DLG_ACTIVATE_LICENSE");
            this.m_headerModel.IDS_TABLE_CAPACITY = ChangeEvent.Link.LS("IDS_TABLE_CAPACITY");
            this.m_headerModel.IDS_TABLE_REMAINTIME = ChangeEvent.Link.LS("IDS_TABLE_REMAINTIME");
            this.m_headerModel.IDS_TABLE_CURRENT = ChangeEvent.Link.LS("IDS_TABLE_CURRENT");
            this.m_headerModel.IDS_TABLE_CPUUSAGE = ChangeEvent.Link.LS("IDS_TABLE_CPUUSAGE");
            this.m_headerModel.IDS_TABLE_WIFI_SSID = ChangeEvent.Link.LS("IDS_TABLE_WIFI_SSID");
            this.m_headerModel.IDS_TABLE_WIFI_SIGNAL = ChangeEvent.Link.LS("IDS_TABLE_WIFI_SIGNAL");
            this.m_headerModel.IDS_TABLE_SN = ChangeEvent.Link.LS("IDS_TABLE_SN");
            this.m_headerModel.IDS_TABLE_FIRST_USE = ChangeEvent.Link.LS("IDS_TABLE_FIRST_USE");
            this.m_headerModel.IDS_TABLE_LAST_REPORT = ChangeEvent.Link.LS("IDS_TABLE_LAST_REPORT");
            this.m_headerModel.IDS_TABLE_DURATION = ChangeEvent.Link.LS("IDS_TABLE_DURATION");
            this.m_headerModel.IDS_DLG_SERVER_URL = ChangeEvent.Link.LS("IDS_DLG_SERVER_URL");

            this.m_headerModel.IDS_TABLE_ACCOUNT = ChangeEvent.Link.LS("IDS_TABLE_ACCOUNT");
            this.m_headerModel.IDS_TABLE_PRODUCT = ChangeEvent.Link.LS("IDS_TABLE_PRODUCT");
            this.m_headerModel.IDS_TABLE_EC_VERSION = ChangeEvent.Link.LS("IDS_TABLE_EC_VERSION");
            this.m_headerModel.IDS_TABLE_SDK_VERSION = ChangeEvent.Link.LS("IDS_TABLE_SDK_VERSION");
            this.m_headerModel.IDS_TABLE_BIOS_VERSION = ChangeEvent.Link.LS("IDS_TABLE_BIOS_VERSION");
            this.m_headerModel.IDS_TABLE_DRAVONIX_VERSION = ChangeEvent.Link.LS("IDS_TABLE_DRAVONIX_VERSION");
            this.m_headerModel.IDS_TABLE_NETWORK_UP = ChangeEvent.Link.LS("IDS_TABLE_NETWORK_UP");
            this.m_headerModel.IDS_TABLE_NETWORK_DOWN = ChangeEvent.Link.LS("IDS_TABLE_NETWORK_DOWN");
            this.m_headerModel.IDS_TABLE_HARDDISK_READ = ChangeEvent.Link.LS("IDS_TABLE_HARDDISK_READ");
            this.m_headerModel.IDS_TABLE_HARDDISK_WRITE = ChangeEvent.Link.LS("IDS_TABLE_HARDDISK_WRITE");
            this.m_headerModel.IDS_TABLE_DISK_LIFESPAN = ChangeEvent.Link.LS("IDS_TABLE_DISK_LIFESPAN");


            // Called once after all assignments so the OneWay header bindings pick up the new
            // strings together.
            this.m_headerModel.Refresh();


            //Update menu language
            this.SetupMenu();

            //Update data
            foreach (ComputerMonitorItem item in this.ComputerTableCollection)
            {
                // Each row item refreshes its own localized values, such as status texts shown in
                // cells.
                item.RefreshLanguage();
            }

            //Update search
            this.UpdateFilterCount();
        }

        /// <summary>
        /// Updates the three relation menu headers, then sets the split button title to the text of
        /// the relation stored in BtnAddTo.Tag; a null tag leaves the title unchanged.
        /// </summary>
        private void UpdateRelationLanguage(LanguageChangeEvent ChangeEvent)
        {
            string groupText = ChangeEvent.Link.LS("IDS_BUTTON_GROUP");
            this.AddGroupMenuItem.Header = groupText;
            string locationText = ChangeEvent.Link.LS("IDS_BUTTON_LOCATION");
            this.AddLocationMenuItem.Header = locationText;
            string regionText = ChangeEvent.Link.LS("IDS_BUTTON_REGION");
            this.AddRegionMenuItem.Header = regionText;
            if (this.BtnAddTo.Tag == null)
            {
                return;
            }
            // The tag is unboxed to ComputerRelationType; any value other than the three listed
            // leaves the title as it was.
            switch ((valderen.Dravonix.ComputerRelationType)this.BtnAddTo.Tag)
            {
                case valderen.Dravonix.ComputerRelationType.Group:
                    this.tbBtnAddToTitle.Text = groupText;
                    return;
                case valderen.Dravonix.ComputerRelationType.Location:
                    this.tbBtnAddToTitle.Text = locationText;
                    return;
                case valderen.Dravonix.ComputerRelationType.Region:
                    this.tbBtnAddToTitle.Text = regionText;
                    return;
                default:
                    return;
            }
        }
        #endregion

        /// <summary>
        /// Replaces the whole table: both the collection and the map are cleared, then each
        /// ComputerInfo becomes an item marked IsListView and sharing the search model. A duplicate
        /// ComputerID throws from the map, leaving the table partly filled. An empty list returns
        /// right after clearing, without setting LastUpdateTime or refreshing the view.
        /// </summary>
        public void SetupComputer(List<valderen.Dravonix.ComputerInfo> vList)
        {
            this.ComputerTableCollection.Clear();
            this.m_mapComputerInfo.Clear();
            if (vList.Count == 0)
            {
                return;
            }

            foreach (valderen.Dravonix.ComputerInfo info in vList)
            {
                ComputerMonitorItem toAdd = new ComputerMonitorItem(info);
                toAdd.IsListView = true;
                toAdd.SearchModel = m_searchModel;
                this.ComputerTableCollection.Add(toAdd);
                this.m_mapComputerInfo.Add(info.ComputerID, toAdd);
            }
            this.LastUpdateTime = DateTime.Now;
            // One refresh after all additions reapplies the current sort and filter to the new
            // items.
            this.ViewSource.View.Refresh();
        }

        /// <summary>
        /// Does nothing while BtnModify is checked: an AfterCheck reporting IsModify would rebuild
        /// every item through RefreshAllComputer and SetupComputer, replacing the ComputerInfo
        /// objects that hold unapplied edits.
        /// </summary>
        public void CheckComputer()
        {
            if (this.BtnModify.IsChecked == true)
            {
                return;
            }
            this.StartCheck();
        }

        /// <summary>
        /// Queues a CheckComputerTask on TaskAgent, giving it this control's map object itself as
        /// vOldInfo and AfterCheck as the completion handler.
        /// </summary>
        private void StartCheck()
        {
            CheckComputerTask task = new CheckComputerTask();
            task.vOldInfo = m_mapComputerInfo;
            task.TaskNotify = new valderen.Dravonix.Task.OTask.FinishHandler(AfterCheck);
            valderen.Dravonix.Task.TaskAgent.Instance.Add(task);
        }

        /// <summary>
        /// Either reloads everything when the task reports IsModify, or calls RefreshUI on each
        /// item listed in vUpdateInfo and refreshes the view so sort and filter see new values.
        /// With no updates it returns early, so LastUpdateTime keeps its old value.
        /// </summary>
        private void AfterCheck(valderen.Dravonix.Task.OTask task)
        {
            CheckComputerTask check = task as CheckComputerTask;
            if (check == null)
            {
                return;
            }

            if (check.IsModify)
            {
                // RefreshAllComputer only queues a server query; LastUpdateTime below is set now,
                // before that reply arrives.
                this.RefreshAllComputer(); // to refresh new data, such as booting.
            }
            else
            {
                if (check.vUpdateInfo.Count == 0)
                {
                    return;
                }

                foreach (ComputerMonitorItem toUpdate in check.vUpdateInfo)
                {
                    toUpdate.RefreshUI();
                }

                this.ViewSource.View.Refresh();
            }
            this.LastUpdateTime = DateTime.Now;
        }

        /// <summary>
        /// Reads the collection rather than the view, so rows hidden by a search are included;
        /// returns the items' Info objects in collection order.
        /// </summary>
        public List<valderen.Dravonix.ComputerInfo> GetAllComputerInfo()
        {
            List<valderen.Dravonix.ComputerInfo> allInfoList = new List<valderen.Dravonix.ComputerInfo>();
            foreach (ComputerMonitorItem comp in this.ComputerTableCollection)
            {
                allInfoList.Add(comp.Info);
            }
            return allInfoList;
        }

        /// <summary>
        /// Ignored in edit mode; otherwise opens the chart popup for the double-clicked row's
        /// computer through CreatePopupNoLimit.
        /// </summary>
        private void Row_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.BtnModify.IsChecked == true)
            {
                return;
            }

            System.Windows.Controls.DataGridRow row = sender as System.Windows.Controls.DataGridRow;
            if (row == null)
            {
                return;
            }

            ComputerMonitorItem item = row.Item as ComputerMonitorItem;
            if (item == null)
            {
                return;
            }

            PopupCreator.Instance.CreatePopupNoLimit(PopupViewType.ComputerChart, item.Info);
        }

        /// <summary>
        /// For every item, RelationTracker resolves the relation name of the given type and the
        /// item refreshes; the view is then refreshed so sorting by group, location or region sees
        /// the new names. StartCheck runs directly, so this check happens even in edit mode.
        /// </summary>
        public void RefreshRelation(valderen.Dravonix.ComputerRelationType type)
        {
            foreach (ComputerMonitorItem item in this.ComputerTableCollection)
            {
                RelationTracker.Instance.UpdateRelationName(type, item.Info);
                item.RefreshRelation();
            }
            this.ViewSource.View.Refresh();

            this.StartCheck();
        }

        #region Modify
        /// <summary>
        /// Select-all toggle. It works on the collection, so rows hidden by a search are selected
        /// too, while Delete and Export later take only selected rows that are in the view.
        /// Checking it with an empty table changes nothing.
        /// </summary>
        private void SelectRecords_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton btn = sender as ToggleButton;
            if (btn == null)
            {
                return;
            }
            if (btn.IsChecked == true)
            {
                if (this.ComputerTableCollection.Count > 0)
                {
                    foreach (ComputerMonitorItem item in this.ComputerTableCollection)
                    {
                        item.Selected = true;
                    }

                    // Passing 1 is enough here because UpdateSelectRecords only tests whether the
                    // count is above zero.
                    this.UpdateSelectRecords(1);
                }
            }
            else
            {
                foreach (ComputerMonitorItem item in this.ComputerTableCollection)
                {
                    item.Selected = false;
                }
                this.UpdateSelectRecords(0);
            }
        }

        /// <summary>
        /// Copies the clicked toggle's state to every row selected in the grid, but only when more
        /// than one row is selected and the current row is among them; otherwise nothing is set
        /// here. The selection is recounted either way.
        /// </summary>
        private void SelectOneComputer_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton tButton = sender as ToggleButton;
            if (tButton == null)
            {
                return;
            }

            ComputerMonitorItem current = this.MyDataGrid.CurrentItem as ComputerMonitorItem;
            if (current == null)
            {
                return;
            }

            // Example: with rows A, B and C selected in the grid and the toggle on A checked, all
            // three get Selected true; if the current row is not among the selected rows, no row
            // is changed.
            if (this.MyDataGrid.SelectedItems.Count > 1)
            {
                bool isSelected = false;
                foreach (object item in this.MyDataGrid.SelectedItems)
                {
                    if (item == current)
                    {
                        isSelected = true;
                        break;
                    }
                }

                if (isSelected)
                {
                    bool check = (tButton.IsChecked == true);
                    foreach (object item in this.MyDataGrid.SelectedItems)
                    {
                        ComputerMonitorItem toUpdate = item as ComputerMonitorItem;
                        if (toUpdate != null)
                        {
                            toUpdate.Selected = check;
                        }
                    }
                }
            }
            // No argument means -1, so the Selected items are counted again.
            this.UpdateSelectRecords();
        }

        /// <summary>
        /// A negative count means count the Selected items; zero or more is used as given. Any
        /// count above zero enables AddTo, Delete and Export at full opacity, zero disables them
        /// and dims their panels to half. Every call ends with CheckActivateSelection.
        /// </summary>
        private void UpdateSelectRecords(int count = -1)
        {
            int toCount = count;
            if (toCount < 0)
            {
                toCount = 0;
                foreach (ComputerMonitorItem item in this.ComputerTableCollection)
                {
                    if (item.Selected)
                    {
                        toCount++;
                    }
                }
            }

            if (toCount > 0)
            {
                this.BtnAddTo.IsEnabled = true;
                this.BtnDelete.IsEnabled = true;
                this.BtnExport.IsEnabled = true;
                this.BtnAddtoPanel.Opacity = 1;
                this.BtnDeletePanel.Opacity = 1;
                this.BtnExportPanel.Opacity = 1;
            }
            else
            {
                this.BtnAddTo.IsEnabled = false;
                this.BtnDelete.IsEnabled = false;
                this.BtnExport.IsEnabled = false;
                this.BtnAddtoPanel.Opacity = 0.5;
                this.BtnDeletePanel.Opacity = 0.5;
                this.BtnExportPanel.Opacity = 0.5;
            }

            this.CheckActivateSelection();
        }

        /// <summary>
        /// The current selection is passed to the activation popup only when at least one computer
        /// has an Activated or NoActivation activation result.
        /// </summary>
        private void CheckActivateSelection()
        {
            // The outer loop only decides whether to act: the first qualifying item triggers one
            // pass over all items, the list sent may be empty when nothing is selected, and the
            // loop stops after that single call.
            foreach (ComputerMonitorItem item in this.ComputerTableCollection)
            {
                if (item.Info.ActivationResult == valderen.Dravonix.ComputerActivateResult.Activated ||
                    item.Info.ActivationResult == valderen.Dravonix.ComputerActivateResult.NoActivation)
                {
                    List<valderen.Dravonix.ComputerInfo> selectItem = new List<valderen.Dravonix.ComputerInfo>();
                    foreach (ComputerMonitorItem pickItem in this.ComputerTableCollection)
                    {
                        if (pickItem.Selected)
                        {
                            selectItem.Add(pickItem.Info);
                        }
                    }

                    PopupCreator.Instance.RefreshActivateComputer(selectItem);
                    break;
                }
            }
        }

        /// <summary>
        /// Checking the button validates the account and enters edit mode; unchecking it, or
        /// calling this with null arguments as FinishEdit does, leaves edit mode.
        /// </summary>
        private void BtnModify_Click(object sender, RoutedEventArgs e)
        {
            if (this.BtnModify.IsChecked == true)
            {
                PopupCreator.Instance.ValidateAccount();
                this.EnterEditMode(true);
                return;
            }
            this.EnterEditMode(false);
        }

        /// <summary>
        /// Swaps the action buttons for ModifyPanel; Apply starts disabled and TextBox_TextChanged
        /// enables it. Both directions set EnterEdit on every item and clear every Selected flag,
        /// but the selection count is not recomputed here.
        /// </summary>
        private void EnterEditMode(bool bEdit)
        {
            if (bEdit)
            {
                this.BtnApply.IsEnabled = false;
                this.ModifyPanel.Visibility = Visibility.Visible;
                this.BtnAddTo.Visibility = Visibility.Collapsed;
                this.BtnDelete.Visibility = Visibility.Collapsed;
                this.BtnExport.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.ModifyPanel.Visibility = Visibility.Collapsed;
                this.BtnAddTo.Visibility = Visibility.Visible;
                this.BtnDelete.Visibility = Visibility.Visible;
                this.BtnExport.Visibility = Visibility.Visible;
            }

            foreach (ComputerMonitorItem item in this.ComputerTableCollection)
            {
                item.EnterEdit = bEdit;
                item.Selected = false;
            }
        }

        /// <summary>
        /// Sends only edited computers: it fetches the server's current list, finds the local item
        /// with the same ComputerID for each, and adds the local Info when IsEqual reports a
        /// difference. Computers missing from the server list are ignored, and with no differences
        /// nothing is sent, no message is shown and edit mode stays on.
        /// </summary>
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            if (valderen.Dravonix.Task.OClient.Instance.CheckValid() == false)
            {
                return;
            }

            if (PopupCreator.Instance.CheckAccountLogin() == false)
            {
                return;
            }

            try
            {
                List<valderen.Dravonix.ComputerInfo> compInfo = valderen.Dravonix.Task.OClient.Instance.Info.QueryAllComputerInfo();

                List<valderen.Dravonix.ComputerInfo> applyList = new List<valderen.Dravonix.ComputerInfo>();
                // Example: server IDs 1, 2 and 3, local 1 unchanged, 2 renamed and 3 absent
                // locally; applyList holds only the local copy of 2. The nested loops compare
                // every server entry against the collection.
                foreach (valderen.Dravonix.ComputerInfo info in compInfo)
                {
                    foreach (ComputerMonitorItem comp in this.ComputerTableCollection)
                    {
                        if (comp.Info.ComputerID == info.ComputerID)
                        {
                            if (comp.Info.IsEqual(info))
                            {
                                // no change to apply
                                break;
                            }
                            applyList.Add(comp.Info);
                            break;
                        }
                    }
                }

                if (applyList.Count > 0)
                {
                    valderen.Dravonix.AccountSession session = PopupCreator.Instance.GetAccountSession();
                    valderen.Dravonix.SystemCmdStatus result = valderen.Dravonix.Task.OClient.Instance.Info.UpdateAllComputer(session, applyList);

                    // On success: shows the success message, rebuilds RelationTracker from the
                    // local infos, refreshes computer names in the monitor view, and leaves edit
                    // mode through FinishEdit.
                    if (result == valderen.Dravonix.SystemCmdStatus.Success)
                    {
                        ManagerWnd.Instance.GetWindow().ShowMessage(false, PopupCreator.Instance.GetAccountStatusMsg(valderen.Dravonix.SystemCmdStatus.Success));
                        RelationTracker.Instance.Refresh(this.GetAllComputerInfo());
                        ManagerWnd.Instance.GetWindow().MonitorUI.RefreshComputerName();
                        this.FinishEdit();

                        valderen.Dravonix.RuntimeLog.Instance.Log(valderen.Dravonix.LogStatus.Success, "Apply computer property");
                    }
                    else if (result == valderen.Dravonix.SystemCmdStatus.SessionNull)
                    {
                        // SessionNull opens the login popup; edit mode stays on so the user can
                        // apply again after logging in.
                        PopupCreator.Instance.ShowAccountLogin();
                    }
                    else
                    {
                        // Error message info
                        string msg = PopupCreator.Instance.GetAccountStatusMsg(result);
                        ManagerWnd.Instance.GetWindow().ShowMessage(true, msg);

                        valderen.Dravonix.RuntimeLog.Instance.Log(valderen.Dravonix.LogStatus.Critical, "Apply computer property error, msg: " + msg);

                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the query or the update are logged and handed to OClient's
                // TakeExecption.
                valderen.Dravonix.RuntimeLog.Instance.Exception("Apply computer property error,", ex);
                valderen.Dravonix.Task.OClient.Instance.TakeExecption(ex);
            }
        }

        /// <summary>
        /// Collects selected items from the view, so only selected rows visible under the current
        /// search are deleted. Nothing selected returns silently; the confirmation dialog comes
        /// before the client and login checks.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            List<valderen.Dravonix.ComputerInfo> selectItem = new List<valderen.Dravonix.ComputerInfo>();
            foreach (ComputerMonitorItem item in this.ViewSource.View)
            {
                if (item.Selected)
                {
                    selectItem.Add(item.Info);
                }
            }

            if (selectItem.Count <= 0)
            {
                return;
            }

            // Only No cancels; the YesNo dialog gives Yes or No, and Yes continues to the checks
            // below.
            if (MessageBox.Show(LangManager.Instance.LS("IDS_MSG_ASK_DELETE_COMPUTER"), "DRAVONIX", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
            {
                return;
            }

            if (valderen.Dravonix.Task.OClient.Instance.CheckValid() == false)
            {
                return;
            }

            if (PopupCreator.Instance.CheckAccountLogin() == false)
            {
                return;
            }

            try
            {
                valderen.Dravonix.AccountSession session = PopupCreator.Instance.GetAccountSession();
                valderen.Dravonix.SystemCmdStatus result = valderen.Dravonix.Task.OClient.Instance.Info.DeleteComputer(session, selectItem);

                if (result == valderen.Dravonix.SystemCmdStatus.Success)
                {
                    ManagerWnd.Instance.GetWindow().ShowMessage(false, PopupCreator.Instance.GetAccountStatusMsg(valderen.Dravonix.SystemCmdStatus.Success));
                    // The table is rebuilt from a new server query instead of removing rows
                    // locally, then edit mode ends.
                    this.RefreshAllComputer();
                    this.FinishEdit();

                    valderen.Dravonix.RuntimeLog.Instance.Log(valderen.Dravonix.LogStatus.Success, "Delete computer, count: " + selectItem.Count.ToString());
                }
                else if (result == valderen.Dravonix.SystemCmdStatus.SessionNull)
                {
                    PopupCreator.Instance.ShowAccountLogin();
                }
                else
                {
                    // Error message info
                    string msg = PopupCreator.Instance.GetAccountStatusMsg(result);
                    ManagerWnd.Instance.GetWindow().ShowMessage(true, msg);
                    valderen.Dravonix.RuntimeLog.Instance.Log(valderen.Dravonix.LogStatus.Critical, "Delete computer error, msg: " + msg);

                }
            }
            catch (Exception ex)
            {
                valderen.Dravonix.RuntimeLog.Instance.Exception("Delete computer error,", ex);
                valderen.Dravonix.Task.OClient.Instance.TakeExecption(ex);
            }
        }

        /// <summary>
        /// Unchecks BtnModify and calls its click handler with null arguments, which takes the
        /// EnterEditMode(false) path; then refreshes the client config selection, clears the
        /// select-all toggle and recounts the selection.
        /// </summary>
        private void FinishEdit()
        {
            this.BtnModify.IsChecked = false;
            this.BtnModify_Click(null, null);
            PopupCreator.Instance.RefreshClientConfigSelection();
            this.SelectRecords.IsChecked = false;
            this.UpdateSelectRecords();
        }

        /// <summary>
        /// Returns silently when the client is not valid or GenTask gives null; otherwise queues a
        /// QueryInfo task whose result arrives in AfterQueryComputerInfo.
        /// </summary>
        private void RefreshAllComputer()
        {
            if (valderen.Dravonix.Task.OClient.Instance.CheckValid() == false)
            {
                return;
            }

            ComputerControlTask task = ComputerControlTask.GenTask(ComputerCommandType.QueryInfo);
            if (task == null)
            {
                return;
            }
            task.TaskNotify = new valderen.Dravonix.Task.OTask.FinishHandler(AfterQueryComputerInfo);
            valderen.Dravonix.Task.TaskAgent.Instance.Add(task);
        }

        /// <summary>
        /// A null list keeps the current table; otherwise SetupComputer replaces every item, an
        /// empty list included, and RelationTracker is refreshed from the same list.
        /// </summary>
        private void AfterQueryComputerInfo(valderen.Dravonix.Task.OTask task)
        {
            ComputerControlTask computerTask = task as ComputerControlTask;
            if (computerTask == null)
            {
                return;
            }
            if (computerTask.vComputerInfo == null)
            {
                return;
            }

            this.SetupComputer(computerTask.vComputerInfo);
            RelationTracker.Instance.Refresh(computerTask.vComputerInfo);
        }

        /// <summary>
        /// Used after a relation change: clears every selection and the select-all toggle, recounts
        /// so the action buttons disable, then runs a check to pick up new values.
        /// </summary>
        public void FinishModifyRelation()
        {
            this.SelectRecords.IsChecked = false;
            foreach (ComputerMonitorItem item in this.ComputerTableCollection)
            {
                item.Selected = false;
            }
            this.UpdateSelectRecords();

            this.StartCheck();
        }

        #endregion

        /// <summary>
        /// Any text change while ModifyPanel is visible enables Apply; outside edit mode it has no
        /// effect.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.ModifyPanel.Visibility == Visibility.Visible)
            {
                this.BtnApply.IsEnabled = true;
            }
        }

        #region Filter
        /// <summary>
        /// Filter predicate used by the view: the lowercased search text is matched against the
        /// lowercased Title always and against each other listed field only while that field's
        /// column is visible. Non-item objects are rejected.
        /// </summary>
        private bool ComputerFilter(object obj)
        {
            bool isMatch = false;

            ComputerMonitorItem info = obj as ComputerMonitorItem;
            if (info == null)
            {
                return isMatch;
            }

            string filterText = this.FilterInputBox.Text.ToLower();
            // Empty text removes this predicate from the view and lets the row through, so every
            // row shows again.
            if (String.IsNullOrEmpty(filterText))
            {
                this.ViewSource.View.Filter = null;
                return true;
            }

            // Example: search "Lab" becomes "lab"; a computer titled "PC-9" whose WifiSSID is
            // "Lab-5G" matches only while the WifiSSID column is visible. FindColumnData is
            // searched again for each field of each row.
            if ((info.Title.ToLower().Contains(filterText)) ||
                (this.FindColumnData("WifiSSID").Visible && info.WifiSSID.ToLower().Contains(filterText)) ||
                (this.FindColumnData("SNValue").Visible && info.SNValue.ToLower().Contains(filterText)) ||
                (this.FindColumnData("AccountName").Visible && info.AccountName.ToLower().Contains(filterText)) || 
                (this.FindColumnData("GroupName").Visible && info.GroupName.ToLower().Contains(filterText)) ||
                (this.FindColumnData("LocationName").Visible && info.LocationName.ToLower().Contains(filterText)) ||
                (this.FindColumnData("RegionName").Visible && info.RegionName.ToLower().Contains(filterText)) ||
                (this.FindColumnData("ProductName").Visible && info.ProductName.ToLower().Contains(filterText)) ||
                (this.FindColumnData("ECVersion").Visible && info.ECVersion.ToLower().Contains(filterText)) ||
                (this.FindColumnData("ECSDKVersion").Visible && info.ECSDKVersion.ToLower().Contains(filterText)) ||
                (this.FindColumnData("BIOSVersion").Visible && info.BIOSVersion.ToLower().Contains(filterText)) ||
                (this.FindColumnData("DravonixVersion").Visible && info.DravonixVersion.ToLower().Contains(filterText)))
            {
                isMatch = true;
            }
            return isMatch;
        }

        /// <summary>
        /// Empty text does nothing. Otherwise installs ComputerFilter, refreshes the view, swaps
        /// the search and stop buttons, pushes the text as typed and the highlight flag to the
        /// shared search model, and updates the match count.
        /// </summary>
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(this.FilterInputBox.Text))
            {
                return;
            }

            this.ViewSource.View.Filter = this.ComputerFilter;
            this.ViewSource.View.Refresh();

            this.BtnStopSearch.Visibility = Visibility.Visible;
            this.BtnSearch.Visibility = Visibility.Collapsed;

            m_searchModel.IsHightLight = true;
            m_searchModel.SearchText = this.FilterInputBox.Text;
            m_searchModel.Refresh();

            this.UpdateFilterCount();
        }

        /// <summary>
        /// Undoes BtnSearch_Click: clears the box and the filter, restores the search button, turns
        /// highlighting off and hides the count.
        /// </summary>
        private void BtnStopSearch_Click(object sender, RoutedEventArgs e)
        {
            this.FilterInputBox.Text = String.Empty;
            this.ViewSource.View.Filter = null;

            this.BtnStopSearch.Visibility = Visibility.Collapsed;
            this.BtnSearch.Visibility = Visibility.Visible;

            m_searchModel.IsHightLight = false;
            m_searchModel.SearchText = String.Empty;
            m_searchModel.Refresh();

            this.UpdateFilterCount();
        }

        /// <summary>
        /// Only Enter acts: it runs the search, or stops it when the box is empty, so typing alone
        /// does not filter.
        /// </summary>
        private void FilterInputBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {

                if (String.IsNullOrEmpty(this.FilterInputBox.Text))
                {
                    this.BtnStopSearch_Click(null, null);
                }
                else
                {
                    this.BtnSearch_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Shows the count only while a filter is set and the box has text. MyDataGrid.Items.Count
        /// counts the rows that pass the filter, so 3 matches out of 10 rows formats the
        /// IDS_MSG_SEARCH_COUNT string with 3.
        /// </summary>
        private void UpdateFilterCount()
        {
            if (this.ViewSource.View.Filter != null && !string.IsNullOrEmpty(this.FilterInputBox.Text))
            {
                this.tbSearchCount.Text = string.Format(LangManager.Instance.LS("IDS_MSG_SEARCH_COUNT"), this.MyDataGrid.Items.Count);
                this.tbSearchCount.Visibility = Visibility.Visible;
            }
            else
            {
                this.tbSearchCount.Text = string.Empty;
                this.tbSearchCount.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region Export
        /// <summary>
        /// Walks the view, so the result follows the current sort and leaves out rows hidden by a
        /// search.
        /// </summary>
        private List<ComputerMonitorItem> GetSelectedItem()
        {
            List<ComputerMonitorItem> selectedItem = new List<ComputerMonitorItem>();
            foreach (Object obj in this.ViewSource.View)
            {
                ComputerMonitorItem item = obj as ComputerMonitorItem;
                if (item != null && item.Selected)
                {
                    selectedItem.Add(item);
                }
            }
            return selectedItem;
        }

        /// <summary>
        /// Writes the selected, visible rows to an .xlsx file chosen by the user, one row per
        /// computer with a value for each column's string ID; nothing happens without a selection
        /// or when the dialog is cancelled.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            List<ComputerMonitorItem> selectedItem = this.GetSelectedItem();
            if (selectedItem.Count<= 0)
            {
                return;
            }

            DateTime now = DateTime.Now;
            // Year, month and day are joined without zero padding, so month 3 and day 7 give
            // "-3-7" at the end of the suggested file name.
            string nowTimeString = String.Format("{0}-{1}-{2}", now.Year, now.Month, now.Day);
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = "DravonixComputer-" + nowTimeString;
            saveFileDialog.DefaultExt = ".xlsx";
            saveFileDialog.Filter = "Excel documents (.xlsx)|*.xlsx";

            // ShowDialog returns a nullable bool; cancel or close gives false, so only true
            // continues.
            if (saveFileDialog.ShowDialog() != true)
            {
                return;
            }

            ExcelTableExporter exporter = new ExcelTableExporter();
            exporter.Initial(saveFileDialog.FileName, "ComputerInfo");

            int row = 0;
            foreach (ComputerMonitorItem item in selectedItem)
            {
                exporter.AddData(row, "IDS_TABLE_STATUS", item.AlertStatus);
                exporter.AddData(row, "IDS_TABLE_COMPUTER_NAME", item.ComputerName);
                exporter.AddData(row, "IDS_BUTTON_GROUP", item.GroupName);
                exporter.AddData(row, "IDS_BUTTON_LOCATION", item.LocationName);
                exporter.AddData(row, "IDS_BUTTON_REGION", item.RegionName);
                exporter.AddData(row, "IDS_TABLE_POWER", item.PowerStatus);
                exporter.AddData(row, "IDS_TABLE_CONNECTION", item.ConnectionStatus);
                exporter.AddData(row, "IDS_DLG_ACTIVATE_LICENSE", item.Activation);

                // Numeric values are passed with a unit string as the extra argument, while text
                // columns pass the item's display value directly.
                exporter.AddData(row, "IDS_TABLE_CAPACITY", "%", item.CapacityPercent);
                exporter.AddData(row, "IDS_TABLE_REMAINTIME", item.RemainTimeValue);
                exporter.AddData(row, "IDS_TABLE_CURRENT", " Wh", item.Info.LastMonitor.SumConsumption);
                exporter.AddData(row, "IDS_TABLE_CPUUSAGE", "%", item.Info.LastMonitor.CpuUsage);
                exporter.AddData(row, "IDS_TABLE_ACCOUNT", item.AccountName);
                exporter.AddData(row, "IDS_TABLE_WIFI_SSID", item.WifiSSID);
                exporter.AddData(row, "IDS_DLG_SERVER_URL", item.NetworkIPAddress);
                exporter.AddData(row, "IDS_TABLE_WIFI_SIGNAL", "%", item.Info.LastMonitor.WLanSignal);
                // The speed is multiplied by 8 before being labeled "bps": a stored value of 1250
                // is written as 10000.
                exporter.AddData(row, "IDS_TABLE_NETWORK_UP", "bps", (item.Info.LastMonitor.NetworkUpSpeed * 8));
                exporter.AddData(row, "IDS_TABLE_NETWORK_DOWN", "bps", (item.Info.LastMonitor.NetworkDownSpeed * 8));
                exporter.AddData(row, "IDS_TABLE_HARDDISK_READ", "B/s", (item.Info.LastMonitor.HardDiskReadSpeed));
                exporter.AddData(row, "IDS_TABLE_HARDDISK_WRITE", "B/s", (item.Info.LastMonitor.HardDiskWriteSpeed));
                exporter.AddData(row, "IDS_TABLE_DISK_LIFESPAN", "%", (item.Info.LastMonitor.DiskHealth));
                exporter.AddData(row, "IDS_TABLE_SN", item.SNValue);
                exporter.AddData(row, "IDS_TABLE_FIRST_USE", item.Info.FirstUseDate);
                exporter.AddData(row, "IDS_TABLE_LAST_REPORT", item.Info.LastReportTime);
                exporter.AddData(row, "IDS_TABLE_DURATION", item.Duration);

                exporter.AddData(row, "IDS_TABLE_PRODUCT", item.ProductName);
                exporter.AddData(row, "IDS_TABLE_EC_VERSION", item.ECVersion);
                exporter.AddData(row, "IDS_TABLE_SDK_VERSION", item.ECSDKVersion);
                exporter.AddData(row, "IDS_TABLE_BIOS_VERSION", item.BIOSVersion);
                exporter.AddData(row, "IDS_TABLE_DRAVONIX_VERSION", item.DravonixVersion);

                // The row index advances once per computer, so rows follow the order
                // GetSelectedItem returned.
                row++;
            }
            exporter.Save();
            // The generic success message is reused after saving the file.
            ManagerWnd.Instance.GetWindow().ShowMessage(false, PopupCreator.Instance.GetAccountStatusMsg(valderen.Dravonix.SystemCmdStatus.Success));
        }

        #endregion
        #region Select group/location/region

        /// <summary>
        /// Relation choice from the split button's dropdown: reads the type from the menu item's
        /// Tag and its header as the new button title, closes the dropdown, stores the type on
        /// BtnAddTo and calls BtnAddTo_Click so the picker opens at once. A header that is not a
        /// string returns before anything changes.
        /// </summary>
        private void ComputerClassify_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null)
            {
                return;
            }
            if (item.Tag == null)
            {
                return;
            }

            valderen.Dravonix.ComputerRelationType type = (valderen.Dravonix.ComputerRelationType)item.Tag;
            string header = item.Header as string;
            if (header == null)
            {
                return;
            }
            tbBtnAddToTitle.Text = header;
            BtnAddTo.IsOpen = false;

            this.BtnAddTo.Tag = type;
            this.BtnAddTo_Click(this.BtnAddTo, null);
        }

        /// <summary>
        /// The sender's Tag gives the relation type. Selected items are gathered from the
        /// collection, so rows hidden by a search are included, unlike Delete and Export. The type
        /// maps to a picker popup; any other type leaves Default and no popup opens, and the list
        /// may be empty when nothing is selected.
        /// </summary>
        private void BtnAddTo_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement splitTag = sender as FrameworkElement;
            if (splitTag == null)
            {
                return;
            }
            if (splitTag.Tag == null)
            {
                return;
            }
            List<valderen.Dravonix.ComputerInfo> selectItem = new List<valderen.Dravonix.ComputerInfo>();
            foreach (ComputerMonitorItem item in this.ComputerTableCollection)
            {
                if (item.Selected)
                {
                    selectItem.Add(item.Info);
                }
            }

            valderen.Dravonix.ComputerRelationType type = (valderen.Dravonix.ComputerRelationType)splitTag.Tag;
            PopupViewType viewType = PopupViewType.Default;
            switch (type)
            {
                case valderen.Dravonix.ComputerRelationType.Group:
                    viewType = PopupViewType.PickGroup;
                    break;
                case valderen.Dravonix.ComputerRelationType.Location:
                    viewType = PopupViewType.PickLocation;
                    break;
                case valderen.Dravonix.ComputerRelationType.Region:
                    viewType = PopupViewType.PickRegion;
                    break;
            }
            if (viewType != PopupViewType.Default)
            {
                PopupCreator.Instance.CreatePopup(viewType, selectItem);
            }
        }

        #endregion
    }
}
