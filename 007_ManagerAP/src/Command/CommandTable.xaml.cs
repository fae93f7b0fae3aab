/*
 * Shows command tasks in a WPF DataGrid and lets the user choose, order and reset its columns,
 * keeping these choices in the user settings. Refresh drives the rows. A reload rebuilds the
 * observable collection and the ID map from the task's command list. An update only re-raises
 * status text on the given items. The grid is bound to a CollectionViewSource, so sorting works on
 * the view, not on the collection. Every column-menu change, drag reorder and reset writes back to
 * UserSetting.Instance.Data.CommandTableColumn and saves it. Row checkboxes report through
 * OnSelectionChangeEvent, and selecting a single row asks the command UI for that command's
 * details unless a reload made the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.ComponentModel;
using valderen.Dravonix.Remote;
using valderen.Dravonix;

using System.Windows.Media;

using ShareUILibrary;

using ManagerAP.Model;

using DataGridColumn = System.Windows.Controls.DataGridColumn;
using DataGridTemplateColumn = System.Windows.Controls.DataGridTemplateColumn;
using DataGridRow = System.Windows.Controls.DataGridRow;
using DataGridColumnEventArgs = System.Windows.Controls.DataGridColumnEventArgs;
using DataGridSortingEventArgs = System.Windows.Controls.DataGridSortingEventArgs;
using DataGridColumnHeader = System.Windows.Controls.Primitives.DataGridColumnHeader;

namespace ManagerAP.Command
{
    /// <summary>
    /// Interaction logic for CommandTable.xaml
    /// </summary>
    public partial class CommandTable : UserControl
    {       
        /// <summary>
        /// Keyed by CommandID and filled in step with CommandTableCollection during a reload.
        /// MapCollection hands out this same instance, and Dictionary.Add throws if a reload
        /// carries the same ID twice.
        /// </summary>
        private Dictionary<int, CommandTaskItem> m_mapCommandTask = new Dictionary<int, CommandTaskItem>();

        /// <summary>
        /// Create a object DateTime for LastUpdateTime
        /// </summary>
        public DateTime LastUpdateTime
        {
            // Stamped with the local time at the end of Refresh; the early returns for an empty
            // reload or an empty update leave it unchanged.
            get;
            set;
        }

        /// <summary>
        /// One menu shared by every column header. SetupMenu fills it and
        /// MyDataGrid_MouseRightButtonUp attaches it to whichever header was right-clicked.
        /// </summary>
        private ContextMenu m_selectColMenu = new ContextMenu();
        /// <summary>
        /// Holds the localized header texts; each header binds to the property whose name equals
        /// the column's HeaderStringID.
        /// </summary>
        private CommandHeaderTitleModel m_headerModel = new CommandHeaderTitleModel();
        /// <summary>
        /// One search model shared by every searchable cell and every row item, so a change to it
        /// reaches all rows at once.
        /// </summary>
        private ManagerAP.Monitor.SearchHightModel m_searchModel = new ManagerAP.Monitor.SearchHightModel();

        public CommandTable()
        { 
            InitializeComponent();  
            //set priority!!! 
            InitialColumn();
            InitialViewSource();
            // Passes 0 to skip the recount, since the collection was just created empty.
            UpdateSelectRecords(0);

            // SetupMenu runs only from this handler and from the reset item, so the header menu
            // gets its items and localized texts through these two paths.
            LanguagePack.LangManager.Instance.AddLanguageEvent(new LanguagePack.LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }

        //------ Datagrid Column Process------
		       
        private void InitialColumn()
        {
            try {
                // Seeds the default column set when the saved list is empty, so the loop below
                // always has entries on a first run or after a reset.
                CheckColumnData();
                foreach (TableColumnData column in UserSetting.Instance.Data.CommandTableColumn)
                {
                    // A disabled entry never gets a grid column; SetupMenu still lists it, but as
                    // a greyed item.
                    if(!column.Enable)
                    {
                        continue;
                    }

                    //only add visible column
                    if (column.Visible)
                    {
                        // GenTableColumn also copies the saved DisplayIndex, so columns come back
                        // in the order the user last left them.
                        MyDataGrid.Columns.Add(GenTableColumn(column));
                    }
                }
            } catch (Exception ext) {
                // An exception stops the loop; columns added before it stay in the grid and the
                // rest are missing until the next build.
                RuntimeLog.Instance.Exception("Initial datagrid column error,", ext);
            }
        }

        //for first version only
        private void CheckColumnData(){
            // Runs only when the list is empty, which covers the first run and the reset path that
            // clears the list before calling InitialColumn.
            if (UserSetting.Instance.Data.CommandTableColumn.Count == 0)
            {
                List<TableColumnData> columnList = UserSetting.Instance.Data.CommandTableColumn;
                // The ID entry has no BindingPath and Enable=false, so it never becomes a column
                // and its menu item is disabled. Its SortPath IdOrder matches the default sort in
                // InitialViewSource.
                columnList.Add(new TableColumnData{ HeaderStringID="IDS_TABLE_ID", SortPath="IdOrder", MinWidth=60, Enable=false });
				columnList.Add(new TableColumnData{ HeaderStringID="IDS_TABLE_START_DATE", BindingPath="SubmitDate", SortPath="SubmitDateOrder"});
				columnList.Add(new TableColumnData{ HeaderStringID="IDS_ALARM_EVENT", BindingPath="CommandContent", SortPath="CommandContentOrder", MinWidth=150});
				columnList.Add(new TableColumnData{ HeaderStringID="IDS_TABLE_ACCOUNT", BindingPath="AccountName", SortPath="AccountName"});
				columnList.Add(new TableColumnData{ HeaderStringID="IDS_TABLE_TARGET", BindingPath="TargetName", SortPath="TargetName"});
				columnList.Add(new TableColumnData{ HeaderStringID="IDS_TABLE_STATUS", BindingPath="StatusText", SortPath="StatusTextOrder"});
				columnList.Add(new TableColumnData{ HeaderStringID="IDS_TABLE_SCHEDULE_DATE", BindingPath="ScheduleDate", SortPath="ScheduleDateOrder"});

                // Gives the seven defaults display positions 0 to 6 in list order.
                for (int i = 0; i < columnList.Count; i++)
                {
                    columnList[i].DisplayIndex = i;
                }

                UserSetting.Instance.Save();
            }
        }

        private void SetupMenu()
        {
            // Clears the old items and detaches their handlers first, so running this again on a
            // language change does not double the items.
            ReleaseMenu();
            
            foreach (TableColumnData column in UserSetting.Instance.Data.CommandTableColumn)
            {
                MenuItem item = new MenuItem();
                // The header text is resolved when the menu is built, which is why
                // OnChangeLanguage rebuilds the whole menu.
                item.Header = LanguagePack.LangManager.Instance.LS(column.HeaderStringID);
                if (column.Enable)
                {
                    item.IsCheckable = true;
                    item.IsChecked = column.Visible;
                }
                else
                {
                    item.IsEnabled = false;
                }
                // SortPath is the single key that links a menu item, the grid column's
                // SortMemberPath and its settings entry.
                item.Tag = column.SortPath;
                // Keeps the menu open so several columns can be toggled in one opening.
                item.StaysOpenOnClick = true;
                m_selectColMenu.Items.Add(item);

                if (column.AddSepLine)
                {
                    m_selectColMenu.Items.Add(new Separator());
                }

                // The handlers are attached after IsChecked is set, so the initial check state
                // does not fire Checked and add a column twice.
                item.Checked += MenuItem_Checked;
                item.Unchecked += MenuItem_Unchecked;
            }

            MenuItem defaultItem = new MenuItem();
            defaultItem.Header = LanguagePack.LangManager.Instance.LS("IDS_BUTTON_RESET");
            // This tag is how MenuItem_Click tells the reset item apart; column items carry a
            // SortPath instead and have no Click handler.
            defaultItem.Tag = "resetDefault";
            m_selectColMenu.Items.Add(new Separator());
            m_selectColMenu.Items.Add(defaultItem);
            defaultItem.Click += MenuItem_Click;
        }

        private void ReleaseMenu()
        {
            // Detaches all three handlers from every MenuItem before Clear; the separators are
            // skipped by the null check.
            foreach (Object obj in m_selectColMenu.Items)
            {
                MenuItem item = obj as MenuItem;
                if (item != null)
                {
                    item.Checked -= MenuItem_Checked;
                    item.Unchecked -= MenuItem_Unchecked;
                    item.Click -= MenuItem_Click;
                }
            }
			
			m_selectColMenu.Items.Clear();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            string tag = (sender as MenuItem).Tag as string;
            if (string.IsNullOrEmpty(tag))
            {
                return;
            }

            if (tag == "resetDefault")
            {
                // Matching columns are gathered first and removed afterwards, because removing
                // from MyDataGrid.Columns inside its own foreach would change the collection while
                // it is being enumerated.
                List<DataGridColumn> list = new List<DataGridColumn>();
                foreach (DataGridColumn column in MyDataGrid.Columns)
                {
                    if (column != null)
                    {
                        // FindColumnData never returns null; a column with no settings entry
                        // yields a new default TableColumnData.
                        TableColumnData data = FindColumnData(column.SortMemberPath);
                        if (data != null && data.Enable)
                        {
                            list.Add(column);
                        }
                    }
                }

                foreach (DataGridColumn column in list)
                {
                    MyDataGrid.Columns.Remove(column);
                }
                // An empty list makes InitialColumn seed the defaults again and add their visible,
                // enabled columns.
                UserSetting.Instance.Data.CommandTableColumn.Clear();
                InitialColumn();
                // The menu is rebuilt so its check marks match the restored defaults.
                SetupMenu();
            }
        }

        private void MenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            string tag = (sender as MenuItem).Tag as string;
            if (string.IsNullOrEmpty(tag))
            {
                return;
            }

            // index counts only non-null columns up to the match, and RemoveAt uses it to take out
            // that same column.
            int index = 0;
            foreach (DataGridColumn column in MyDataGrid.Columns)
            {
                if (column != null)
                {
                    if (column.SortMemberPath == tag)
                    {
                        MyDataGrid.Columns.RemoveAt(index);
                        break;
                    }
                    index++;
                }
            }

            // Only the first settings entry with this SortPath is marked hidden and saved.
            foreach (TableColumnData column in UserSetting.Instance.Data.CommandTableColumn)
            {
                if (column.SortPath == tag)
                {
                    column.Visible = false;
                    UserSetting.Instance.Save();
                    break;
                }
            }
        }
		
		private void MenuItem_Checked(object sender, RoutedEventArgs e)
        {
            string tag = (sender as MenuItem).Tag as string;
            if (string.IsNullOrEmpty(tag))
            {
                return;
            }
			
			// The new column's position is the number of settings entries ahead of it, skipping
			// those that are enabled but hidden. For example, with StartDate visible, Alarm hidden
			// and Account being checked, index ends at 1 and Account goes right after StartDate.
			int index = 0;
			try
			{
				foreach (TableColumnData column in UserSetting.Instance.Data.CommandTableColumn)
				{
					if(column.SortPath == tag)
					{
						column.Visible = true;
						// The position is saved together with Visible, and GenTableColumn applies
						// it to the new column.
						column.DisplayIndex = index;
						MyDataGrid.Columns.Add(GenTableColumn(column));
						UserSetting.Instance.Save();
						break;
					}
					else
					{
						if(column.Enable && !column.Visible)
						{
							continue;
						}
						index++;
					}
				}
			}
			catch (Exception ext)
			{
				 // The error is logged and not rethrown, so the menu click itself does not fail.
				 RuntimeLog.Instance.Exception("Add datagrid column error,", ext);
			}
        }

        /// <summary>
        /// Entries with no TemplateName get a text cell built in code. Entries with one get the
        /// DataTemplate resource of that name.
        /// </summary>
        private DataGridTemplateColumn GenTableColumn(TableColumnData data)
        {
            DataGridTemplateColumn column = null;
            if (string.IsNullOrEmpty(data.TemplateName))
            {
                column = CreateTextBoxColumn(data);
            }
            else
            {
                column = CreateTemplateColumn(data);
            }
            // DisplayIndex comes from the saved settings, so a restored column takes back its
            // saved position.
            column.DisplayIndex = data.DisplayIndex;
            return column;
        }

        private DataGridTemplateColumn CreateTextBoxColumn(TableColumnData data)
        {
            // FindResource throws when a key is not found, so these checks return null only when
            // the resource exists but is not a Style.
            Style backStyle = FindResource("TitleStyle") as Style;
            if (backStyle == null)
            {
                return null;
            }

            Style SearchTemplateStyle = FindResource("SearchTemplateStyle") as Style;
            if (SearchTemplateStyle == null)
            {
                return null;
            }

            Style headerStyle = FindResource("HeaderStyle") as Style;
            if (headerStyle == null)
            {
                return null;
            }

            DataGridTemplateColumn column = new DataGridTemplateColumn();
            column.MinWidth = data.MinWidth;
            // SortMemberPath drives MyDataGrid_Sorting and is also the lookup key for the menu and
            // the settings.
            column.SortMemberPath = data.SortPath;

            FrameworkElementFactory ff = new FrameworkElementFactory(typeof(TextBlock));
            //set header title
            ff.SetValue(TextBlock.StyleProperty, headerStyle);
            // The header text binds by name to m_headerModel, so a language change plus
            // m_headerModel.Refresh relabels every header without rebuilding the columns.
            ff.SetBinding(TextBlock.TextProperty, (new Binding(data.HeaderStringID) { Source = m_headerModel, Mode = BindingMode.OneWay }));

            column.HeaderTemplate = new DataTemplate();
            column.HeaderTemplate.VisualTree = ff;

            //column item template
            DataTemplate template = new DataTemplate();
            FrameworkElementFactory tff;

            // Searchable cells take their search text, highlight colour, highlight switch and case
            // rule from the shared m_searchModel, so one search setting covers every row.
            if (data.SupportSearch)
            {
                tff = new FrameworkElementFactory(typeof(SearchableTextControl));
                                
                tff.SetValue(TextBlock.StyleProperty, SearchTemplateStyle);
                tff.SetValue(SearchableTextControl.SearchTextProperty, (new Binding("SearchText") { Source = m_searchModel, Mode = BindingMode.OneWay }));
                tff.SetValue(SearchableTextControl.HighlightForegroundProperty, (new Binding("HightLightColor") { Source = m_searchModel, Mode = BindingMode.OneWay }));
                tff.SetValue(SearchableTextControl.IsHighlightProperty, (new Binding("IsHightLight") { Source = m_searchModel, Mode = BindingMode.OneWay }));
                tff.SetValue(SearchableTextControl.IsMatchCaseProperty, (new Binding("IsMatchCase") { Source = m_searchModel, Mode = BindingMode.OneWay }));

                // The cell text binds to the row item's property named by BindingPath, for example
                // SubmitDate on CommandTaskItem.
                Binding binding = new Binding(data.BindingPath);
                tff.SetBinding(SearchableTextControl.TextProperty, binding);
            }
            else 
            {
                tff = new FrameworkElementFactory(typeof(TextBlock));                
                tff.SetValue(TextBlock.StyleProperty, backStyle);

                Binding binding = new Binding(data.BindingPath);
                tff.SetBinding(TextBlock.TextProperty, binding);
            }

            

            template.VisualTree = tff;
            column.CellTemplate = template;

            return column;
        }

        private DataGridTemplateColumn CreateTemplateColumn(TableColumnData data)
        {
            // Template columns need only the header style; their cell look comes entirely from the
            // named resource.
            Style headerStyle = FindResource("HeaderStyle") as Style;
            if (headerStyle == null)
            {
                return null;
            }

            DataGridTemplateColumn column = new DataGridTemplateColumn();
            column.MinWidth = data.MinWidth;
            column.SortMemberPath = data.SortPath;

            FrameworkElementFactory ff = new FrameworkElementFactory(typeof(TextBlock));
            //set header title
            ff.SetValue(TextBlock.StyleProperty, headerStyle);
            ff.SetBinding(TextBlock.TextProperty, (new Binding(data.HeaderStringID) { Source = m_headerModel, Mode = BindingMode.OneWay }));

            column.HeaderTemplate = new DataTemplate();
            column.HeaderTemplate.VisualTree = ff;

            //read DataTemplate from global resource
            DataTemplate template = FindResource(data.TemplateName) as DataTemplate;
            if (template != null)
            {
                column.CellTemplate = template;
            }

            return column;
        }
		
		
		private void MyDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Climbs from the clicked element through the visual tree until a column header is
            // found or the root is passed.
            DependencyObject obj = e.OriginalSource as DependencyObject;
            while (obj != null)
            {
                if (obj is DataGridColumnHeader)
                {
                    break;
                }

                obj = VisualTreeHelper.GetParent(obj);
            }

            if (obj == null)
            {
                return;
            }

            DataGridColumnHeader header = obj as DataGridColumnHeader;
            if (header != null)
            {
                // The menu is attached only when the click landed inside a header, so right-clicks
                // on cells never show it.
                header.ContextMenu = m_selectColMenu;
            }
        }
		
		private void MyDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            // Saves the new position after the user drags a column, which InitialColumn then
            // restores on the next build.
            TableColumnData columnData = FindColumnData(e.Column.SortMemberPath);
            if (columnData != null)
            {
                columnData.DisplayIndex = e.Column.DisplayIndex;
                UserSetting.Instance.Save();
            }
        }

        /// <summary>
        /// A linear search by SortPath. A miss returns a new default entry that is not in the
        /// settings list, so changes made to it are not saved.
        /// </summary>
        private TableColumnData FindColumnData(string key)
        {
            foreach (TableColumnData column in UserSetting.Instance.Data.CommandTableColumn)
            {
                if (column.SortPath == key)
                {
                    return column;
                }
            }
            return new TableColumnData();
        }



        //-----Initial Data----
        /// <summary>
        /// Create a object ViewSource
        /// </summary>
        public CollectionViewSource ViewSource
        {
            get;
            set;
        }
        
        /// <summary>
        /// Create a object observableCollection CommandTableCollection
        /// </summary>
        public ObservableCollection<CommandTaskItem> CommandTableCollection
        {
            get;
            set;
        }

        public Dictionary<int, CommandTaskItem> MapCollection
        {
            get 
            {
                return m_mapCommandTask;
            }
        }
        
        private void InitialViewSource()
        {
            // The collection and the view are recreated here, so any rows added earlier are no
            // longer shown.
            CommandTableCollection = new ObservableCollection<CommandTaskItem>();
            ViewSource = new CollectionViewSource();
            ViewSource.Source = CommandTableCollection;
            //order by id
            ViewSource.SortDescriptions.Add(new SortDescription("IdOrder", ListSortDirection.Descending));

            // The grid binds to the view, not the raw collection, so sort descriptions apply. The
            // default IdOrder descending puts the highest command ID first until a header is
            // clicked.
            this.MyDataGrid.ItemsSource = ViewSource.View;


        }
        //-----------------


        /// <summary>
        /// Set Sort columns
        /// </summary>
        private void MyDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Columns without a SortMemberPath keep the grid's default sorting behaviour and never
            // touch the view.
            if (!string.IsNullOrEmpty(e.Column.SortMemberPath))
            {
                // Toggles the direction: unsorted or descending becomes ascending, and ascending
                // becomes descending. For example, a first click on Status sorts StatusTextOrder
                // ascending and a second click sorts it descending.
                ListSortDirection direction = (e.Column.SortDirection != ListSortDirection.Ascending)
                    ? ListSortDirection.Ascending : ListSortDirection.Descending;

                // Clearing first keeps a single sort key; the default IdOrder key is dropped once
                // any header is clicked.
                ViewSource.SortDescriptions.Clear();
                ViewSource.SortDescriptions.Add(new SortDescription(e.Column.SortMemberPath, direction));
            }
        }

        public void Release()
        {
            // Empties both the rows and the ID map together, keeping them in step as Refresh does.
            this.CommandTableCollection.Clear();
            this.m_mapCommandTask.Clear();
        }

        //select checked{true} or unchecked{false}all records
        private void SelectRecords_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton btn = sender as ToggleButton;
            if (btn == null)
            {
                return;
            }

            // IsChecked is a nullable bool, so == true treats the indeterminate state as
            // unchecked.
            if (btn.IsChecked == true)
            {
                // With no rows, checking the header box selects nothing and raises no selection
                // event.
                if (this.CommandTableCollection.Count > 0)
                {
                    foreach (CommandTaskItem item in this.CommandTableCollection)
                    {
                        item.Selected = true;
                    }

                    // Passes 1 because at least one row is now known to be checked, which avoids a
                    // recount.
                    UpdateSelectRecords(1);                
                }
            }
            else
            {
                foreach (CommandTaskItem item in this.CommandTableCollection)
                {
                    item.Selected = false;
                }

                UpdateSelectRecords(0);
            }
        }

        //add current item to selected list
        private void SelectOneComputer_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton btn = sender as ToggleButton;
            if (btn == null)
            {
                return;
            }

            // CurrentItem is the row whose toggle was clicked; the checks below use it to decide
            // whether the click spreads to other rows.
            CommandTaskItem item = this.MyDataGrid.CurrentItem as CommandTaskItem;
            if (item == null)
            {
                return;
            }

            // The click spreads to every highlighted row only when more than one row is
            // highlighted and the clicked row is among them; otherwise only the clicked row's own
            // state applies.
            if (this.MyDataGrid.SelectedItems.Count > 1)
            {
                bool bFound = false;
                foreach (object itemInSelected in this.MyDataGrid.SelectedItems)
                {
                    if (itemInSelected == item)
                    {
                        bFound = true;
                        break;
                    }
                }

                if (bFound)
                {
                    bool bSelected = (btn.IsChecked == true) ? true : false;
                    foreach (object selectedObject in this.MyDataGrid.SelectedItems)
                    {
                        CommandTaskItem itemInSelected = selectedObject as CommandTaskItem;
                        if (itemInSelected != null)
                        {
                            itemInSelected.Selected = bSelected;
                        }
                    }
                }
            }
            
            // No count is passed, so the checked rows are counted again.
            UpdateSelectRecords();
        }

        /// <summary>
        /// A count of -1 means recount from the items. Callers pass 0 or 1 when the answer is
        /// already known.
        /// </summary>
        private void UpdateSelectRecords(int count = (-1))
        {
            int selected = count;
            if (selected < 0)
            {
                selected = 0;
                foreach (CommandTaskItem item in this.CommandTableCollection)
                {
                    if (item.Selected)
                    {
                        selected++;
                    }
                }
            }

            // Subscribers learn only whether any row is checked, not how many.
            if(OnSelectionChangeEvent != null)
            {
                if(selected > 0)
                {
                    OnSelectionChangeEvent(true);
                }
                else
                {
                    OnSelectionChangeEvent(false);
                }
            }
        }

        //for change language
        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            // tbColStatus receives the localized IDS_TABLE_ID text.
            this.tbColStatus.Text = ChangeEvent.Link.LS("IDS_TABLE_ID");
            
            m_headerModel.IDS_TABLE_ID = ChangeEvent.Link.LS("IDS_TABLE_ID");
            m_headerModel.IDS_TABLE_START_DATE = ChangeEvent.Link.LS("IDS_TABLE_START_DATE");
            m_headerModel.IDS_ALARM_EVENT = ChangeEvent.Link.LS("IDS_ALARM_EVENT");
            m_headerModel.IDS_TABLE_ACCOUNT = ChangeEvent.Link.LS("IDS_TABLE_ACCOUNT");
            m_headerModel.IDS_TABLE_TARGET = ChangeEvent.Link.LS("IDS_TABLE_TARGET");
            m_headerModel.IDS_TABLE_STATUS = ChangeEvent.Link.LS("IDS_TABLE_STATUS");
            m_headerModel.IDS_TABLE_SCHEDULE_DATE = ChangeEvent.Link.LS("IDS_TABLE_SCHEDULE_DATE");   
            
            // The header model's setters raise no change notice, so this Refresh is what makes the
            // bound headers show the new texts.
            m_headerModel.Refresh();
            SetupMenu();
            
            // Each row re-raises its localized date and command texts so visible cells relabel.
            foreach (CommandTaskItem item in this.CommandTableCollection)
            {
                item.RefreshLanguage();
            }
        }


        //for Mian Thread to Update Command List 
        public void Refresh(ManagerAP.Task.CheckCommandTask task)
        {
            // IsReload rebuilds every row. Otherwise only the items in vUpdateCommands are told
            // their status changed.
            if (task.IsReload)	//RELOAD: reload all row
            {
                this.CommandTableCollection.Clear();
                this.m_mapCommandTask.Clear();

                // An empty reload leaves the table empty and returns before the view refresh and
                // the timestamp.
                if (task.vCommands.Count == 0)
                {
                    return;
                }

                CommandTaskItem selectedItem = null;
                foreach (CommandTask info in task.vCommands)
                {
                    CommandTaskItem item = new CommandTaskItem(info);
                    // Every row shares the table's search model so its search properties match the
                    // cells.
                    item.SearchModel = m_searchModel;

                    //for push new records
                    this.CommandTableCollection.Add(item);
                    // Dictionary.Add throws ArgumentException on a duplicate CommandID, which ends
                    // the loop with the rows added so far.
                    m_mapCommandTask.Add(info.CommandID, item);
                    if (item.CommandID == task.SelectedCommandID)
                    {
                        // The flag tells MyDataGrid_SelectionChanged that the coming selection
                        // restores the previous row, so it must not download that command again.
                        m_bSelectByRefresh = true;
                        selectedItem = item;
                    }
                }

                //Select the previously chosen row, else the first row
                if (selectedItem != null)
                {
                    // Setting SelectedItem raises SelectionChanged, which consumes the flag set
                    // above.
                    this.MyDataGrid.SelectedItem = selectedItem;
                }
                else
                {
                    // No match leaves the flag false, so selecting the first row of the sorted
                    // view requests that command's details.
                    this.MyDataGrid.SelectedIndex = 0;
                }
            }
            else            //ONLY: Update Columns
            {
                if (task.vUpdateCommands.Count == 0)
                {
                    return;
                }

                // Only StatusText is re-raised, so a changed date or target on these items stays
                // stale in the grid.
                foreach (CommandTaskItem item in task.vUpdateCommands)
                {                
                    item.RefreshUI();
                }
            }

            // Re-applies the current sort so rows whose sort keys changed move into place.
            this.ViewSource.View.Refresh(); //force refresh
            LastUpdateTime = System.DateTime.Now;
        }

        private void Row_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = sender as DataGridRow;
            if (row == null)
            {
                return;
            }

            CommandTaskItem item = row.Item as CommandTaskItem;
            if (item == null)
            {
                return;
            }
        }

        /// <summary>
        /// Set during a reload and cleared by the next single-row selection.
        /// </summary>
        private bool m_bSelectByRefresh = false;        //There has detail with old id, don't show refresh page
        public delegate void UpdateSelection(bool bSelected);
        /// <summary>
        /// A single delegate property; assigning it replaces any earlier handler, and a null value
        /// means no notifications are sent.
        /// </summary>
        public UpdateSelection OnSelectionChangeEvent
        {
            get;
            set;
        }
        private void MyDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //only support 1 select now
            if (this.MyDataGrid.SelectedItems.Count == 1)
            {
                // Only a single selection is handled; multi-row selections request nothing.
                CommandTaskItem item = this.MyDataGrid.SelectedItem as CommandTaskItem;
                if (item != null)
                {
                    if (!m_bSelectByRefresh)
                    {
                        // Requests the selected command's details through the main window's
                        // command UI.
                        ManagerWnd.Instance.GetWindow().CommandUI.DownloadCommand(item.CommandID);
                    }
                    else
                    {
                        // The flag skips exactly one selection change and is then reset.
                        m_bSelectByRefresh = false;
                    }
                }
            }
        }

        /// <summary>
        /// For Cancel all or cancel select
        /// </summary>
        /// <returns></returns>
        public List<CommandTask> GetSelectedCommand()
        {
            List<CommandTask> list = new List<CommandTask>();

            foreach (CommandTaskItem item in this.CommandTableCollection)
            {
                if (item.Selected)
                {
                    // Each checked item's command is passed through Clone, in collection order,
                    // not in the sorted view's order.
                    list.Add(item.Command.Clone());
                }
            }
            return list;
        }

        public void ClearSelectedCommand()
        {
            //no selecteditem after clear all
            this.SelectRecords.IsChecked = false;
            // Unchecks the header toggle first so it matches the rows being cleared.
            foreach (CommandTaskItem item in this.CommandTableCollection)
            {
                item.Selected = false;
            }

            this.UpdateSelectRecords();
        }

        public bool CheckAllCommandDone()
        {
            // An empty table counts as all done and returns true.
            foreach (CommandTaskItem item in this.CommandTableCollection)
            {
                if (item.Command.Status != CommandTaskStatus.Finished)
                {
                    return false;
                }
            }
            return true;
        }
    }


    /// <summary>
    /// Command List CommandTaskItem
    /// </summary>
    public class CommandTaskItem : NotifyBase
    {
        /// <summary>
        /// Wraps one remote command task. It exposes display strings for the cells and numeric
        /// ...Order keys that the columns' SortPath values point to.
        /// </summary>
        private valderen.Dravonix.Remote.CommandTask m_info;
        private bool m_bSelected;
        public CommandTaskItem(valderen.Dravonix.Remote.CommandTask info)
        {
            m_info = info;
        }

        public valderen.Dravonix.Remote.CommandTask Command
        {
            get { return m_info; }
        }

        /// <summary>
        /// Replaces the wrapped task without raising any change notice; bound cells keep the old
        /// text until one is raised.
        /// </summary>
        public void UpdateData(valderen.Dravonix.Remote.CommandTask newInfo)
        {
            m_info = newInfo;
        }

        /// <summary>
        //  Get Command ID
        /// </summary>
        public string Id
        {
            get
            {
                return m_info.CommandID.ToString();
            }
        }


        /// <summary>
        //  Get Command ID for Order
        /// </summary>
        public int IdOrder
        {
            // An integer key sorts IDs numerically; the string Id would put "10" before "9".
            get
            {
                return m_info.CommandID;
            }
        }

        /// <summary>
        //  Get Command ID
        /// </summary>
        public int CommandID
        {
            get
            {
                return m_info.CommandID;
            }
        }
        
        /// <summary>
        //  Get Command SubmitDate
        /// </summary>
        public string SubmitDate
        {
            get
            {
                return TranslateUtil.ConvertDisplayDate(m_info.SubmitDate);
            }
        }

        /// <summary>
        //  Get Command SubmitDate
        /// </summary>
        public long SubmitDateOrder
        {
            get
            {
                // Ticks give a chronological sort key, where the display string would sort as
                // text.
                return m_info.SubmitDate.Ticks;
            }
        }

        /// <summary>
        //  Get Command ScheduleDate
        /// </summary>
        public string ScheduleDate
        {
            get
            {
                return m_info.TranslateSchedule();
            }
        }

        public long ScheduleDateOrder
        {
            get
            {
                // Sorts schedules by their tick value while ScheduleDate shows the translated
                // text.
                return m_info.ScheduleDate.Ticks;
            }
        }

        /// <summary>
        //  Get Command Command
        /// </summary>
        public string CommandContent
        {
            get
            {
                return m_info.TranslateCommand();
            }
        }

        public int CommandContentOrder
        {
            get
            {
                // The command's order value stands in for the translated text as the sort key.
                return m_info.GetCommandOrder();
            }
        }

        /// <summary>
        //  Get Command AccountName
        /// </summary>
        public string AccountName
        {
            get
            {
                return m_info.AccountName;
            }
        }
        
        /// <summary>
        //  Get Command TargetName
        /// </summary>
        public string TargetName
        {
            get
            {
                string target = string.Empty;

                // An empty or null target skips the name lookup and passes an empty string on.
                if (!string.IsNullOrEmpty(m_info.Target))
                {
                    // This fixed target value returns its localized label directly, bypassing
                    // BindTableString.
                    if (m_info.Target == "valderenCommandTargetComputer")
                    {
                        return LanguagePack.LangManager.Instance.LS("IDS_BUTTON_MONITOR_COMPUTER");
                    }
                    else
                    {
                        StringBuilder builder = new StringBuilder();
                        // The target is a comma-separated list of IDs. For example "4,abc,9"
                        // resolves 4 and 9 to names and joins them as "name4, name9".
                        string[] targets = m_info.Target.Split(',');
                        int i = 0;
                        foreach (string t in targets)
                        {
                            int id = 0;
                            // Entries that do not parse are skipped without advancing i, so no
                            // stray separator appears.
                            if (int.TryParse(t, out id))
                            {
                                string name = ManagerAP.Model.RelationTracker.Instance.Relation.TranslateName(id);
                                if (i == 0)
                                {
                                    builder.Append(name);
                                }
                                else
                                {
                                    builder.AppendFormat(", {0}", name);
                                }
                                i++;
                            }
                        }
                        target = builder.ToString();
                    }
                }
                // Both the joined names and the empty string are passed through BindTableString
                // before display.
                return valderen.Dravonix.CollectUtil.BindTableString(target, false);
            }
        }

        /// <summary>
        //  Get Command Status
        /// </summary>
        public string StatusText
        {
            get
            {
                return m_info.ConvertStatusText();
            }
        }

        /// <summary>
        //  Get Command Status
        /// </summary>
        public int StatusTextOrder
        {
            get
            {
                // The status enum's numeric value serves as the sort key for the status column.
                return (int)m_info.Status;
            }
        }

        public void RefreshUI()
        {
            // Only StatusText is re-raised, matching the update path of CommandTable.Refresh.
            OnPropertyChanged("StatusText");
        }

        public void RefreshLanguage()
        {
            // These three properties produce localized or formatted text, so a language change
            // re-raises them.
            OnPropertyChanged("SubmitDate");
            OnPropertyChanged("ScheduleDate");
            OnPropertyChanged("CommandContent");

        }
        /// <summary>
        /// Get or Set Select
        /// </summary>
        public bool Selected
        {
            get
            {
                return m_bSelected;
            }
            set
            {
                // Raises the change notice even when the value is unchanged.
                m_bSelected = value;
                OnPropertyChanged("Selected");
            }
        }


        /// <summary>
        /// Refresh sets this to the table's shared search model for every row.
        /// </summary>
        public ManagerAP.Monitor.SearchHightModel SearchModel { get; set; }

        public string SearchText
        {
            get
            {
                // Each search property falls back to a neutral default when no search model is
                // set.
                if (SearchModel != null)
                {
                    return SearchModel.SearchText;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public SolidColorBrush HighLightColor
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
                return  SearchModel.IsHightLight;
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


    /// <summary>
    /// Its property names equal the header string IDs, so Binding(data.HeaderStringID) resolves
    /// against it. The setters raise nothing, so Refresh must follow any assignment.
    /// </summary>
    public class CommandHeaderTitleModel : NotifyBase
    {      
        public string IDS_TABLE_ID { get; set; }
        public string IDS_TABLE_START_DATE { get; set; }
        public string IDS_ALARM_EVENT { get; set; }
        public string IDS_TABLE_ACCOUNT { get; set; }
        public string IDS_TABLE_TARGET { get; set; }
        public string IDS_TABLE_STATUS { get; set; }
        public string IDS_TABLE_SCHEDULE_DATE { get; set; }

        public void Refresh()
        {
            // Raises a change for every header, so all bound header TextBlocks re-read their text.
            OnPropertyChanged("IDS_TABLE_ID");
            OnPropertyChanged("IDS_TABLE_START_DATE");
            OnPropertyChanged("IDS_ALARM_EVENT");
            OnPropertyChanged("IDS_TABLE_ACCOUNT");
            OnPropertyChanged("IDS_TABLE_TARGET");
            OnPropertyChanged("IDS_TABLE_STATUS");
            OnPropertyChanged("IDS_TABLE_SCHEDULE_DATE");
        }
    }
}
