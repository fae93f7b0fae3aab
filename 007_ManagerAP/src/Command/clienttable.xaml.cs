/*
 * Shows client command records in a WPF grid whose optional columns, their order and their
 * visibility are kept in the user settings. At startup the saved column list is seeded if empty
 * and turned into template columns. A context menu on the column headers lets the user show, hide
 * or reset columns, and each change is saved at once. Rows are ClientControlItem wrappers that
 * compute their display text on read and raise change notices only when Refresh or a language
 * change tells them to. All searchable cells share one SearchHightModel, and all headers share one
 * ClientCommandHeaderTitleModel for their localized text.
 */
using ManagerAP.Command;
using ManagerAP.Model;
using ManagerAP.Monitor;
using System.Windows.Controls.Primitives;
using valderen.Dravonix;
using valderen.Dravonix.Remote;
using ShareUILibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DataGridColumn = System.Windows.Controls.DataGridColumn;
using DataGridTemplateColumn = System.Windows.Controls.DataGridTemplateColumn;
using DataGridColumnEventArgs = System.Windows.Controls.DataGridColumnEventArgs;
using DataGridSortingEventArgs = System.Windows.Controls.DataGridSortingEventArgs;
using DataGridRow = System.Windows.Controls.DataGridRow;

namespace ManagerAP.Command
{
    /// <summary>
    /// Interaction logic for ClientTable.xaml
    /// </summary>
    public partial class ClientTable : UserControl
    {
        /// <summary>
        /// Stamped at the end of Refresh, but only on the paths that reach the view refresh; the
        /// early returns leave it unchanged.
        /// </summary>
        public DateTime LastUpdateTime {
            get; set;
        }
        /// <summary>
        /// Row wrappers keyed by ComputerID and filled alongside ClientCommandTableCollection, so
        /// both must be cleared together.
        /// </summary>
        private Dictionary<int, ClientControlItem> m_mapClientCommand = new Dictionary<int, ClientControlItem>();
        /// <summary>
        /// One menu instance shared by every column header. It is attached to whichever header was
        /// right-clicked.
        /// </summary>
        private ContextMenu m_selectColMenu = new ContextMenu();
        private ClientCommandHeaderTitleModel m_headerModel = new ClientCommandHeaderTitleModel();
        /// <summary>
        /// Shared by every searchable cell and every row item, so one change to the search settings
        /// reaches the whole grid.
        /// </summary>
        private SearchHightModel m_searchModel = new SearchHightModel();

        public ClientTable()
        {
            // InitializeComponent must come first: InitialColumn uses MyDataGrid and looks up
            // styles with FindResource, and both come from the loaded XAML.
            InitializeComponent();
            InitialColumn();
            InitialViewSource();
            LanguagePack.LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        #region Header Setting
        /// <summary>
        /// Builds grid columns only for settings that are both Enable and Visible. Entries with
        /// Enable false, such as the computer name entry, are never generated here. Any exception,
        /// including a column rejected by the grid, is logged, and the columns added before it stay
        /// in place.
        /// </summary>
        private void InitialColumn()
        {
            try
            {
                CheckColumnData();
                foreach (TableColumnData data in UserSetting.Instance.Data.ClientCommandTableColumn)
                {
                    if (data.Enable && data.Visible)
                        MyDataGrid.Columns.Add(GenTableColumn(data));
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Initial datagrid column error,", ex);
            }
        }

        /// <summary>
        /// Seeds the default column list only when the saved list is empty. DisplayIndex follows
        /// list order, so the four defaults get 0 to 3, and the list is saved at once.
        /// </summary>
        private void CheckColumnData()
        {
            if (UserSetting.Instance.Data.ClientCommandTableColumn.Count > 0)
                return;

            List<TableColumnData> datas = UserSetting.Instance.Data.ClientCommandTableColumn;
            datas.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_COMPUTER_NAME", SortPath = "ComputerName", MinWidth = 170, Enable = false });
            datas.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_LAST_REPORT", BindingPath = "UpdateDate", SortPath = "UpdateDateOrder" });
            datas.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_STATUS", BindingPath = "StatusText", SortPath = "StatusTextOrder" });
            datas.Add(new TableColumnData() { HeaderStringID = "IDS_TABLE_ALARM_REMARK", BindingPath = "ResponseText", SortPath = "ResponseText" });

            for (int i = 0; i < datas.Count; ++i)
                datas[i].DisplayIndex = i;

            UserSetting.Instance.Save();
        }

        /// <summary>
        /// Rebuilds the header menu from the saved column list in list order. Entries with Enable
        /// false appear greyed out and cannot be toggled. Each item's Tag holds the column's
        /// SortPath, which the handlers use to find both the grid column and its setting.
        /// </summary>
        private void SetupMenu()
        {
            ReleaseMenu();
            foreach (TableColumnData data in UserSetting.Instance.Data.ClientCommandTableColumn)
            {
                MenuItem item = new MenuItem();
                item.Header = LanguagePack.LangManager.Instance.LS(data.HeaderStringID);
                if (data.Enable)
                {
                    item.IsCheckable = true;
                    // IsChecked is set before the Checked and Unchecked handlers are attached, so
                    // building the menu does not itself add or remove columns.
                    item.IsChecked = data.Visible;
                }
                else
                    item.IsEnabled = false;

                item.Tag = data.SortPath;
                // Keeps the menu open so several columns can be toggled in one visit.
                item.StaysOpenOnClick = true;
                m_selectColMenu.Items.Add(item);

                if (data.AddSepLine)
                    m_selectColMenu.Items.Add(new Separator());

                item.Checked += MenuItem_Checked;
                item.Unchecked += MenuItem_Unchecked;
            }

            MenuItem resetItem = new MenuItem();
            resetItem.Header = LanguagePack.LangManager.Instance.LS("IDS_BUTTON_RESET");
            resetItem.Tag = "resetDefault";
            m_selectColMenu.Items.Add(new Separator());
            m_selectColMenu.Items.Add(resetItem);
            resetItem.Click += MenuItem_Click;
        }

        /// <summary>
        /// Detaches the handlers from the old items before clearing, so discarded items no longer
        /// drive the grid.
        /// </summary>
        private void ReleaseMenu()
        {
            foreach (object obj in m_selectColMenu.Items)
            {
                MenuItem item = obj as MenuItem;
                if (item == null)
                    continue;

                item.Checked -= MenuItem_Checked;
                item.Unchecked -= MenuItem_Unchecked;
                item.Click -= MenuItem_Click;
            }

            m_selectColMenu.Items.Clear();
        }

        /// <summary>
        /// Only the reset item has a Click handler. Reset removes the grid columns that match an
        /// enabled setting and clears the saved list. InitialColumn then reseeds the defaults
        /// through CheckColumnData and re-adds them, and the menu is rebuilt so the check marks
        /// match.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            string key = (sender as MenuItem).Tag as string;
            if (string.IsNullOrEmpty(key))
                return;

            if (key == "resetDefault")
            {
                List<DataGridColumn> del = new List<DataGridColumn>();
                foreach (DataGridColumn col in MyDataGrid.Columns)
                {
                    if (col == null)
                        continue;

                    // FindColumnData never returns null. An unmatched column yields a fresh
                    // TableColumnData, so the Enable check is what decides removal.
                    TableColumnData columnData = FindColumnData(col.SortMemberPath);
                    if (columnData != null && columnData.Enable)
                        del.Add(col);
                }

                foreach (DataGridColumn col in del)
                    MyDataGrid.Columns.Remove(col);

                UserSetting.Instance.Data.ClientCommandTableColumn.Clear();
                InitialColumn();
                SetupMenu();
            }
        }

        /// <summary>
        /// Removes the grid column whose SortMemberPath equals the item's Tag, then marks the
        /// matching setting hidden and saves it.
        /// </summary>
        private void MenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            string key = (sender as MenuItem).Tag as string;
            if (string.IsNullOrEmpty(key))
                return;

            int i = 0;
            foreach (DataGridColumn col in MyDataGrid.Columns)
            {
                if (col == null)
                    continue;

                if (col.SortMemberPath == key)
                {
                    MyDataGrid.Columns.RemoveAt(i);
                    break;
                }
                ++i;
            }

            foreach (TableColumnData tableColumn in UserSetting.Instance.Data.ClientCommandTableColumn)
            {
                if (tableColumn.SortPath == key)
                {
                    tableColumn.Visible = false;
                    UserSetting.Instance.Save();
                    return;
                }
            }
        }

        /// <summary>
        /// Walks the settings in saved order and counts the entries before the target that are
        /// fixed (Enable false) or visible. That count becomes the new column's DisplayIndex. For
        /// example, with ComputerName fixed, LastReport visible and Status hidden, checking Status
        /// gives index 2.
        /// </summary>
        private void MenuItem_Checked(object sender, RoutedEventArgs e)
        {
            string key = (sender as MenuItem).Tag as string;
            if (string.IsNullOrEmpty(key))
                return;

            int columnIndex = 0;
            try
            {
                foreach (TableColumnData tableColumn in UserSetting.Instance.Data.ClientCommandTableColumn)
                {
                    if (tableColumn.SortPath == key)
                    {
                        tableColumn.Visible = true;
                        tableColumn.DisplayIndex = columnIndex;
                        MyDataGrid.Columns.Add(GenTableColumn(tableColumn));
                        UserSetting.Instance.Save();
                        break;
                    }

                    if (!tableColumn.Enable || tableColumn.Visible)
                        ++columnIndex;
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Add datagrid column error,", ex);
            }
        }

        /// <summary>
        /// Columns with no TemplateName get a generated text cell. The rest use a named
        /// DataTemplate resource.
        /// </summary>
        private DataGridTemplateColumn GenTableColumn(TableColumnData data)
        {
            DataGridTemplateColumn column = null;
            if (string.IsNullOrEmpty(data.TemplateName))
                column = CreateTextBoxColumn(data);
            else
                column = CreateTemplateColumn(data);

            column.DisplayIndex = data.DisplayIndex;
            return column;
        }

        private DataGridTemplateColumn CreateTextBoxColumn(TableColumnData data )
        {
            // FindResource throws when a key is missing, so these null checks only catch a
            // resource that exists but is not a Style.
            Style titleStyle = this.FindResource("TitleStyle") as Style;
            if (titleStyle == null)
                return null;

            Style searchStyle = this.FindResource("SearchTemplateStyle") as Style;
            if (searchStyle == null)
                return null;

            Style headerStyle = this.FindResource("HeaderStyle") as Style;
            if (headerStyle == null)
                return null;

            DataGridTemplateColumn column = new DataGridTemplateColumn();
            column.MinWidth = data.MinWidth;
            column.SortMemberPath = data.SortPath;

            FrameworkElementFactory factoryText = new FrameworkElementFactory(typeof(TextBlock));
            factoryText.SetValue(FrameworkElement.StyleProperty, headerStyle);
            // The header text binds to the property of the shared header model whose name equals
            // HeaderStringID. The IDs must therefore match that model's property names, or the
            // header stays blank.
            factoryText.SetBinding(TextBlock.TextProperty, new Binding(data.HeaderStringID) { Source = m_headerModel, Mode = BindingMode.OneWay });

            column.HeaderTemplate = new DataTemplate();
            column.HeaderTemplate.VisualTree = factoryText;

            DataTemplate dataTempalte = new DataTemplate();
            FrameworkElementFactory factory = null;
            // Searchable cells bind their highlight settings one-way to the shared search model,
            // and their text to the row item's BindingPath property.
            if (data.SupportSearch)
            {
                factory = new FrameworkElementFactory(typeof(SearchableTextControl));
                factory.SetValue(FrameworkElement.StyleProperty, searchStyle);
                factory.SetValue(SearchableTextControl.SearchTextProperty, new Binding("SearchText") { Source = m_searchModel, Mode = BindingMode.OneWay });
                factory.SetValue(SearchableTextControl.HighlightForegroundProperty, new Binding("HightLightColor") { Source = m_searchModel, Mode = BindingMode.OneWay });
                factory.SetValue(SearchableTextControl.IsHighlightProperty, new Binding("IsHightLight") { Source = m_searchModel, Mode = BindingMode.OneWay });
                factory.SetValue(SearchableTextControl.IsMatchCaseProperty, new Binding("IsMatchCase") { Source = m_searchModel, Mode = BindingMode.OneWay });

                Binding textBinding = new Binding(data.BindingPath);
                factory.SetBinding(SearchableTextControl.TextProperty, textBinding);
            }
            else
            {
                factory = new FrameworkElementFactory(typeof(TextBlock));
                factory.SetValue(FrameworkElement.StyleProperty, titleStyle);

                Binding textBinding = new Binding(data.BindingPath);
                factory.SetBinding(TextBlock.TextProperty, textBinding);
            }

            dataTempalte.VisualTree = factory;
            column.CellTemplate = dataTempalte;

            return column;
        }

        /// <summary>
        /// Uses the same header binding as text columns, but takes the whole cell template from the
        /// resource named by TemplateName.
        /// </summary>
        private DataGridTemplateColumn CreateTemplateColumn(TableColumnData data)
        {
            Style headerStyle = this.FindResource("HeaderStyle") as Style;
            if (headerStyle == null)
                return null;

            DataGridTemplateColumn column = new DataGridTemplateColumn();
            column.MinWidth = data.MinWidth;
            column.SortMemberPath = data.SortPath;

            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(TextBlock));
            factory.SetValue(FrameworkElement.StyleProperty, headerStyle);
            factory.SetBinding(TextBlock.TextProperty, new Binding(data.HeaderStringID) { Source = m_headerModel, Mode = BindingMode.OneWay });

            column.HeaderTemplate = new DataTemplate();
            column.HeaderTemplate.VisualTree = factory;

            // If the resource exists but is not a DataTemplate, CellTemplate is left unset.
            DataTemplate addTemplate = this.FindResource(data.TemplateName) as DataTemplate;
            if (addTemplate != null)
                column.CellTemplate = addTemplate;

            return column;
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest column header and gives
        /// it the shared menu. Right-clicks that do not land on a header get no menu from here.
        /// </summary>
        private void MyDataGrid_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            while ((dep != null) && !(dep is DataGridColumnHeader))
            {
                dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
            }

            if (dep == null)
                return;

            DataGridColumnHeader columnHeader = dep as DataGridColumnHeader;
            if (columnHeader != null)
            {
                columnHeader.ContextMenu = m_selectColMenu;
            }
        }

        /// <summary>
        /// Saves the new position after a column is dragged. When no setting matches,
        /// FindColumnData returns a detached object, so that index is not kept, although Save still
        /// runs.
        /// </summary>
        private void MyDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            TableColumnData columnData = FindColumnData(e.Column.SortMemberPath);
            if (columnData != null)
            {
                columnData.DisplayIndex = e.Column.DisplayIndex;
                UserSetting.Instance.Save();
            }
        }

        /// <summary>
        /// Linear search by SortPath. When nothing matches it returns a new default TableColumnData
        /// rather than null.
        /// </summary>
        private TableColumnData FindColumnData(string key)
        {
            foreach (TableColumnData tableColumn in UserSetting.Instance.Data.ClientCommandTableColumn)
            {
                if (tableColumn.SortPath == key)
                    return tableColumn;
            }

            return new TableColumnData();
        }
        #endregion

        #region Data Source and UI
        public CollectionViewSource ViewSource { get; set; }
        public ObservableCollection<ClientControlItem> ClientCommandTableCollection { get; set; }
        public Dictionary<int, ClientControlItem> MapCollection { get { return m_mapClientCommand; } }

        /// <summary>
        /// The grid shows the sorted view, not the raw collection. Items added to the collection
        /// appear through the view, ordered by ComputerName ascending until the user picks another
        /// column.
        /// </summary>
        private void InitialViewSource()
        {
            ClientCommandTableCollection = new ObservableCollection<ClientControlItem>();
            ViewSource = new CollectionViewSource();
            ViewSource.Source = ClientCommandTableCollection;

            ViewSource.SortDescriptions.Add(new System.ComponentModel.SortDescription("ComputerName", System.ComponentModel.ListSortDirection.Ascending));
            MyDataGrid.ItemsSource = ViewSource.View;
        }

        /// <summary>
        /// Replaces every sort with one on the clicked column, flipping its direction: Ascending
        /// becomes Descending, and anything else becomes Ascending. Several columns sort by an
        /// *Order member, so dates sort by ticks and statuses by enum value rather than by display
        /// text.
        /// </summary>
        private void MyDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Column.SortMemberPath))
            {
                System.ComponentModel.ListSortDirection direction = (e.Column.SortDirection == System.ComponentModel.ListSortDirection.Ascending) ? System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending;
                ViewSource.SortDescriptions.Clear();
                ViewSource.SortDescriptions.Add(new System.ComponentModel.SortDescription(e.Column.SortMemberPath, direction));
            }
        }
        #endregion

        /// <summary>
        /// Empties both the displayed collection and the ComputerID lookup together.
        /// </summary>
        public void Release()
        {
            ClientCommandTableCollection.Clear();
            m_mapClientCommand.Clear();
        }

        /// <summary>
        /// Sets the computer name header directly through tbColStatus and pushes the other three
        /// header strings into the header model. Because those properties do not notify on set,
        /// Refresh must follow them. The menu is rebuilt so its labels match, and every row rereads
        /// its date text.
        /// </summary>
        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            tbColStatus.Text = ChangeEvent.Link.LS("IDS_TABLE_COMPUTER_NAME");

            m_headerModel.IDS_TABLE_LAST_REPORT = ChangeEvent.Link.LS("IDS_TABLE_LAST_REPORT");
            m_headerModel.IDS_TABLE_STATUS = ChangeEvent.Link.LS("IDS_TABLE_STATUS");
            m_headerModel.IDS_TABLE_ALARM_REMARK = ChangeEvent.Link.LS("IDS_TABLE_ALARM_REMARK");
            m_headerModel.Refresh();

            SetupMenu();

            foreach (ClientControlItem item in ClientCommandTableCollection)
                item.RefreshLanguage();
        }

        /// <summary>
        /// On a reload, the rows and the lookup map are rebuilt from vClientCommands.
        /// Dictionary.Add throws if two commands share a ComputerID. Otherwise only the items in
        /// vUpdateClientCommands raise change notices. Either path ends by refreshing the view so
        /// the current sort is applied to the changed values.
        /// </summary>
        public void Refresh(ManagerAP.Task.CheckCommandTask task)
        {
            if (task.IsClientReload)
            {
                ClientCommandTableCollection.Clear();
                m_mapClientCommand.Clear();

                if (task.vCommands.Count == 0)
                    return;

                foreach (ClientCommandItem clientCommand in task.vClientCommands)
                {
                    ClientControlItem item = new ClientControlItem(clientCommand);
                    item.SearchModel = m_searchModel;
                    ClientCommandTableCollection.Add(item);
                    m_mapClientCommand.Add(clientCommand.ComputerID, item);
                }
            }
            else
            {
                if (task.vUpdateClientCommands.Count == 0)
                    return;

                foreach (ClientControlItem item in task.vUpdateClientCommands)
                    item.RefreshUI();
            }

            ViewSource.View.Refresh();
            LastUpdateTime = DateTime.Now;
        }

        private void Row_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            var row = sender as DataGridRow;
            if (row == null)
                return;
        }
    }

    /// <summary>
    /// Wraps one ClientCommandItem for grid binding. Every display property is computed from the
    /// wrapped item each time it is read, so the grid sees changes only when a Refresh method
    /// raises the matching notices.
    /// </summary>
    public class ClientControlItem : NotifyBase
    {
        private ClientCommandItem m_info;

        public ClientControlItem(ClientCommandItem info)
        {
            m_info = info;
        }

        public ClientCommandItem Item { get { return m_info; } }

        /// <summary>
        /// Swaps the wrapped item without raising any notices. Call RefreshUI or
        /// RefreshComputerName afterwards so bound cells reread it.
        /// </summary>
        public void UpdateData(ClientCommandItem newInfo)
        {
            m_info = newInfo;
        }
        /// <summary>
        /// Resolved through the device map by ComputerID on every read, so renames show up after
        /// RefreshComputerName.
        /// </summary>
        public string ComputerName { get { return RelationTracker.Instance.DeviceMap.TranslateName(m_info.ComputerID); } }

        /// <summary>
        /// Picks the time shown as the last report. If UpdateDate has no ticks, DownloadDate is
        /// used. Otherwise the later of UpdateDate and LastExecuteTime wins, so UpdateDate 10:00
        /// with LastExecuteTime 10:05 gives 10:05.
        /// </summary>
        private DateTime CheckUpdateTime()
        {
            DateTime ti = m_info.UpdateDate;
            if (ti.Ticks <= 0)
                ti = m_info.DownloadDate;

            else if (m_info.LastExecuteTime.Ticks > m_info.UpdateDate.Ticks)
                ti = m_info.LastExecuteTime;

            return ti;
        }

        public string UpdateDate { get { return TranslateUtil.ConvertDisplayDate(CheckUpdateTime()); } }
        /// <summary>
        /// Sort key for the date column. Raw ticks order chronologically where the formatted string
        /// would not.
        /// </summary>
        public long UpdateDateOrder { get { return CheckUpdateTime().Ticks; } }

        public string StatusText { get { return m_info.ConvertStatusText(); } }
        public int StatusTextOrder { get { return (int)m_info.Status; } }

        public string ResponseText { get { return m_info.Response; } }

        public void RefreshComputerName()
        {
            OnPropertyChanged("ComputerName");
        }

        /// <summary>
        /// Leaves ComputerName alone, since RefreshComputerName handles it.
        /// </summary>
        public void RefreshUI()
        {
            OnPropertyChanged("UpdateDate");
            OnPropertyChanged("StatusText");
            OnPropertyChanged("ResponseText");
        }

        public void RefreshLanguage()
        {
            OnPropertyChanged("UpdateDate");
        }

        #region Search
        /// <summary>
        /// Assigned by ClientTable.Refresh to the table's shared model. While it is null, the
        /// members below return empty text, no brush and false.
        /// </summary>
        public SearchHightModel SearchModel { get; set; }

        public string SearchText
        {
            get
            {
                if (SearchModel != null)
                    return SearchModel.SearchText;

                return string.Empty;
            }
        }

        public SolidColorBrush HighLightColor
        {
            get
            {
                if (SearchModel != null)
                    return SearchModel.HightLightColor;

                return null;
            }
        }

        public bool IsHighLight { get { return SearchModel != null && SearchModel.IsHightLight; } }

        public bool IsMatchCase { get { return SearchModel != null && SearchModel.IsMatchCase; } }
        #endregion
    }

    /// <summary>
    /// Holds localized header strings that the generated column headers bind to by property name.
    /// The setters raise no notices, so Refresh must run after assigning them.
    /// </summary>
    public class ClientCommandHeaderTitleModel : NotifyBase
    {
        public string IDS_TABLE_COMPUTER_NAME { get; set; }
        public string IDS_TABLE_LAST_REPORT { get; set; }
        public string IDS_TABLE_STATUS { get; set; }
        public string IDS_TABLE_ALARM_REMARK { get; set; }

        public void Refresh()
        {
            OnPropertyChanged("IDS_TABLE_COMPUTER_NAME");
            OnPropertyChanged("IDS_TABLE_LAST_REPORT");
            OnPropertyChanged("IDS_TABLE_STATUS");
            OnPropertyChanged("IDS_TABLE_ALARM_REMARK");
        }
    }
}
