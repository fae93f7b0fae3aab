/*
 * Shows the client's commands in a sortable grid and keeps it in step with the command tracker.
 * Refresh queues a RefreshCommandTask on the TaskAgent at most once per report interval. The
 * task's Run fills AllCommand, and its finish handler DisplayCommand merges that list into the
 * table. m_mapCommandTask and CommandTableCollection hold the same row objects, so they must
 * always be changed together. Language changes retranslate headers and rows, and Release detaches
 * that handler and empties both stores.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using ClientAP.Alarm;
using LanguagePack;
using ShareUILibrary.Task;
using valderen.Dravonix;
using valderen.Dravonix.Task;

namespace ClientAP.View
{
    public partial class CommandTable : UserControl
    {
        /// <summary>
        /// Maps CommandID to the row object shown in CommandTableCollection. CompareResult uses it
        /// to find existing rows and to spot rows that have disappeared.
        /// </summary>
        Dictionary<int, CommandViewItem> m_mapCommandTask = new Dictionary<int, CommandViewItem>();

        public CommandTable()
        {            
            InitializeComponent();
            InitialViewSource();
            LangManager.Instance.AddLanguageEvent(new LangManager.ChangeLanguageHandler(this.OnChangeLanguage));
        }

        public CollectionViewSource ViewSource
        {
            get; set;
        }

        public ObservableCollection<CommandViewItem> CommandTableCollection
        {
            get; set;
        }

        private void InitialViewSource()
        {
            CommandTableCollection = new ObservableCollection<CommandViewItem>();
            ViewSource = new CollectionViewSource();
            ViewSource.Source = CommandTableCollection;
            ViewSource.SortDescriptions.Add(new SortDescription("IdOrder", ListSortDirection.Descending));
            // The grid binds to the view rather than the collection, so sorting and View.Refresh
            // act on the same items.
            MyDataGrid.ItemsSource = ViewSource.View;
        }

        private void MyDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Column.SortMemberPath)) return;
            // Flips the column's current direction. An unsorted column (null direction) or a
            // descending one becomes Ascending, and an ascending one becomes Descending.
            ListSortDirection dir = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            // Clearing first means only one column sorts at a time, and it replaces the default
            // IdOrder sort.
            ViewSource.SortDescriptions.Clear();
            ViewSource.SortDescriptions.Add(new SortDescription(e.Column.SortMemberPath, dir));
        }

        public void Release()
        {
            LangManager.Instance.RemoveEvent(new LangManager.ChangeLanguageHandler(this.OnChangeLanguage));
            MyDataGrid.ItemsSource = null;
            ViewSource.Source = null;
            m_mapCommandTask.Clear();
            CommandTableCollection.Clear();
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            tbColId.Text = ChangeEvent.Link.LS("IDS_TABLE_ID");
            tbColTitle.Text = ChangeEvent.Link.LS("IDS_ALARM_EVENT");
            tbColSubmitDate.Text = ChangeEvent.Link.LS("IDS_TABLE_START_DATE");
            tbColUpdateDate.Text = ChangeEvent.Link.LS("IDS_TABLE_LAST_REPORT");
            tbColAccount.Text = ChangeEvent.Link.LS("IDS_TABLE_ACCOUNT");
            tbColStatus.Text = ChangeEvent.Link.LS("IDS_TABLE_STATUS");
            tbColSchedule.Text = ChangeEvent.Link.LS("IDS_TABLE_SCHEDULE_DATE");
            tbColResponse.Text = ChangeEvent.Link.LS("IDS_TABLE_ALARM_REMARK");

            // Rows hold their own translated text, so each one is redrawn after the headers
            // change.
            foreach (CommandViewItem item in CommandTableCollection)
            {
                item.RefreshLanguage();
            }
        }

        public void Refresh()
        {
            DateTime nowRefresh = DateTime.UtcNow;
            // Throttles queries to one per ReportInterval seconds. m_lastUpdate starts at
            // DateTime's default, so the first call queues a task. With an interval of 30, a call
            // 10 seconds after the last queued one does nothing. Math.Abs also lets a backwards
            // clock jump larger than the interval trigger a query.
            if (Math.Abs((nowRefresh - m_lastUpdate).TotalSeconds) > Config.Instance.Data.ReportInterval)
            {
                // The timestamp is taken when the task is queued, not when it finishes.
                m_lastUpdate = nowRefresh;
                RefreshCommandTask task = new RefreshCommandTask();
                task.TaskNotify = new OTask.FinishHandler(this.DisplayCommand);
                TaskAgent.Instance.Add(task);
            }
        }

        private DateTime m_lastUpdate;

        private void DisplayCommand(OTask task)
        {
            try
            {
                RefreshCommandTask refreshTask = task as RefreshCommandTask;
                if (refreshTask == null) return;

                // A null result leaves the table unchanged rather than clearing it, so a failed
                // query does not wipe the rows.
                if (refreshTask.AllCommand != null)
                {
                    CompareResult(refreshTask.AllCommand);
                }
            }
            catch (Exception ex)
            {
                // A failure during the merge is logged, and the table keeps whatever state it had
                // reached.
                RuntimeLog.Instance.Exception("Display command table error,", ex);
            }
        }

        /// <summary>
        /// Merges by mark and sweep: every cached row is marked absent, each incoming item marks
        /// its ID present by adding or updating a row, and rows still absent are removed. Example:
        /// cached {1, 2} and incoming {2, 3} keep 2 (updated if IsModify says so), add 3 and remove
        /// 1. A repeated incoming ID is compared against the earlier copy already cached.
        /// </summary>
        private void CompareResult(List<CommandViewItem> vLists)
        {
            foreach (KeyValuePair<int, CommandViewItem> valPair in m_mapCommandTask)
            {
                valPair.Value.CompareExist = false;
            }

            foreach (CommandViewItem item in vLists)
            {
                if (!m_mapCommandTask.ContainsKey(item.CommandID))
                {
                    item.CompareExist = true;
                    m_mapCommandTask.Add(item.CommandID, item);
                    CommandTableCollection.Add(item);
                }
                else
                {
                    CommandViewItem cacheItem = m_mapCommandTask[item.CommandID];
                    cacheItem.CompareExist = true;
                    if (cacheItem.IsModify(item))
                    {
                        cacheItem.UpdateData(item);
                        cacheItem.RefreshUI();
                    }
                }
            }

            // Removals are gathered first because the dictionary cannot be changed while it is
            // being enumerated.
            List<CommandViewItem> removeCommands = new List<CommandViewItem>();
            foreach (KeyValuePair<int, CommandViewItem> valPair in m_mapCommandTask)
            {
                if (!valPair.Value.CompareExist)
                {
                    removeCommands.Add(valPair.Value);
                }
            }

            foreach (CommandViewItem item in removeCommands)
            {
                m_mapCommandTask.Remove(item.CommandID);
                CommandTableCollection.Remove(item);
            }

            // Re-applies the sort so that changed values move to their ordered places.
            ViewSource.View.Refresh();
        }
    }

    public class RefreshCommandTask : ConnectTask
    {
        public RefreshCommandTask()
        {
            Name = "CheckCommandTask";
        }

        public List<CommandViewItem> AllCommand { get; set; }

        protected override void Run()
        {
            try
            {
                // If the query throws, AllCommand stays null and DisplayCommand leaves the table
                // unchanged.
                AllCommand = CommandTracker.Instance.QueryAllCommand();
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Refresh command task error,", e);
            }
        }

        protected override void Release()
        {
            AllCommand = null;
        }
    }
}
