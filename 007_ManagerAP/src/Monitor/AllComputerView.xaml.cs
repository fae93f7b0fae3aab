/*
 * Shows monitored computers as a grid split into collapsible groups and keeps it current through
 * background tasks. SetupComputer sorts the list by name, groups it by the group relations from
 * RelationTracker, wraps each computer in a ComputerMonitorItem and indexes it by ComputerID in
 * m_mapComputerInfo. CheckComputer and ReloadComputer queue a CheckComputerTask that receives that
 * map, and AfterCheck either re-raises changed items or, when the task reports IsModify, queries
 * the full list again so that AfterQueryComputerInfo rebuilds it through SetupComputer. Language
 * changes are passed on to every indexed item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using valderen.Dravonix;
using ShareUILibrary;
using LanguagePack;
using valderen.Dravonix.Task;
using ManagerAP.Model;
using ManagerAP.Task;

namespace ManagerAP.Monitor
{
    /// <summary>
    /// AllComputerView.xaml 的互動邏輯
    /// </summary>
    public partial class AllComputerView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Every item currently shown, keyed by ComputerID. The same dictionary object is handed to
        /// each CheckComputerTask as vOldInfo, and a duplicate ComputerID in SetupComputer's input
        /// makes Dictionary.Add throw.
        /// </summary>
        Dictionary<int, ComputerMonitorItem> m_mapComputerInfo = new Dictionary<int, ComputerMonitorItem>();

        /// <summary>
        /// Registered under the name ComputerGridCollection. The collection in the default metadata
        /// is a single instance shared by every view that is not given its own value.
        /// </summary>
        public static readonly DependencyProperty CustomListProperty =
            DependencyProperty.Register("ComputerGridCollection", typeof(ObservableCollection<GroupViewItem>), typeof(AllComputerView),
            new PropertyMetadata(new ObservableCollection<GroupViewItem>()));

        public ObservableCollection<GroupViewItem> ComputerGridCollection
        {
            get { return (ObservableCollection<GroupViewItem>)GetValue(CustomListProperty); }
            set { SetValue(CustomListProperty, value); }
        }

        public DateTime LastUpdateTime { get; set; }

        #region constructor

        public AllComputerView()
        {
            // Gives this instance its own collection so views do not add groups to the shared
            // default.
            SetCurrentValue(CustomListProperty, new ObservableCollection<GroupViewItem>());
            this.InitializeComponent();

            // Language changes reach this view only through this handler, which calls
            // RefreshLanguage on each indexed item.
            LangManager.Instance.AddLanguageEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            foreach (var Item in m_mapComputerInfo)
            {
                Item.Value.RefreshLanguage();
            }
        }

        #endregion

        #region public method

        /// <summary>
        /// Rebuilds from scratch: each group's inner collection is emptied, then the group list and
        /// the index. An empty input leaves the view empty and LastUpdateTime unchanged. Computers
        /// whose GroupID matches no returned relation are neither shown nor indexed.
        /// </summary>
        public void SetupComputer(List<ComputerInfo> vList)
        {
            foreach (GroupViewItem component in ComputerGridCollection)
            {
                component.ComputerCollection.Clear();
            }
            ComputerGridCollection.Clear();
            m_mapComputerInfo.Clear();

            if (vList.Count == 0)
            {
                return;
            }

            // Sorts the caller's list in place, so computers appear by name inside each group. For
            // example, A and B in group 1 and C in group 0 show as group 0: C, then group 1: A, B,
            // if the relations come back in that order.
            SortDefaultOrder(vList);

            foreach (ComputerRelation relation in RelationTracker.Instance.Relation.GetRelation(ComputerRelationType.Group, true))
            {
                GroupViewItem item = new GroupViewItem(relation.RelationID, relation.Name);
                foreach (ComputerInfo computer in vList)
                {
                    if (computer.GroupID != relation.RelationID)
                    {
                        continue;
                    }

                    ComputerMonitorItem item2 = new ComputerMonitorItem(computer);
                    item2.IsListView = false;
                    m_mapComputerInfo.Add(computer.ComputerID, item2);
                    item.ComputerCollection.Add(item2);
                }
                // Only the group with RelationID 0 is dropped when it is empty. Any other group is
                // shown even with no computers.
                if ((relation.RelationID == 0) && (item.ComputerCollection.Count == 0))
                {
                    continue;
                }

                ComputerGridCollection.Add(item);
            }

            LastUpdateTime = DateTime.Now;
        }

        private void SortDefaultOrder(List<ComputerInfo> vList)
        {
            vList.Sort(new Comparison<ComputerInfo>((ComputerInfo x, ComputerInfo y) =>
            {
                // String.CompareTo compares by the current culture, and a null Name on the left
                // side throws.
                return x.Name.CompareTo(y.Name);
            }
            ));
        }

        public void Release()
        {
            ComputerGridCollection.Clear();
            m_mapComputerInfo.Clear();
        }

        /// <summary>
        /// Passes the live index to the task. The result comes back through AfterCheck.
        /// </summary>
        public void CheckComputer()
        {
            CheckComputerTask task = new CheckComputerTask();
            task.vOldInfo = m_mapComputerInfo;
            task.TaskNotify = new OTask.FinishHandler(AfterCheck);
            TaskAgent.Instance.Add(task);
        }

        /// <summary>
        /// If IsModify is set, the whole list is queried again. Otherwise only the items in
        /// vUpdateInfo are re-announced. An empty update list returns before LastUpdateTime is set.
        /// </summary>
        private void AfterCheck(OTask task)
        {
            CheckComputerTask ctask = task as CheckComputerTask;
            if (ctask == null)
            {
                return;
            }

            if (ctask.IsModify)
            {
                RefreshAllComputer();
            }
            else
            {
                if (ctask.vUpdateInfo.Count == 0)
                    return;

                foreach (ComputerMonitorItem Item in ctask.vUpdateInfo)
                {
                    Item.RefreshUI();
                }
            }

            LastUpdateTime = DateTime.Now;
        }

        /// <summary>
        /// Same as CheckComputer but also passes vList as vOfflineInfo.
        /// </summary>
        public void ReloadComputer(List<ComputerInfo> vList)
        {
            CheckComputerTask task = new CheckComputerTask();
            task.vOldInfo = m_mapComputerInfo;
            task.vOfflineInfo = vList;
            task.TaskNotify = new OTask.FinishHandler(AfterCheck);
            TaskAgent.Instance.Add(task);
        }

        public List<ComputerInfo> GetAllComputerInfo()
        {
            List<ComputerInfo> vList = new List<ComputerInfo>();
            foreach (var Item in m_mapComputerInfo)
            {
                vList.Add(Item.Value.Info);
            }
            return vList;
        }

        /// <summary>
        /// Nothing is queued when OClient reports the connection as invalid or when GenTask returns
        /// null.
        /// </summary>
        private void RefreshAllComputer()
        {
            if (OClient.Instance.CheckValid() == true)
            {
                ComputerControlTask task = ComputerControlTask.GenTask(ComputerCommandType.QueryInfo);
                if (task != null)
                {
                    task.TaskNotify = new OTask.FinishHandler(AfterQueryComputerInfo);
                    TaskAgent.Instance.Add(task);
                }
            }
        }

        private void AfterQueryComputerInfo(OTask task)
        {
            ComputerControlTask ctask = task as ComputerControlTask;
            if (ctask == null)
            {
                return;
            }

            if (ctask.vComputerInfo == null)
            {
                return;
            }

            // Replaces every group and item with the queried list.
            SetupComputer(ctask.vComputerInfo);
        }
        public void RefreshGroup()
        {
            // Emptying the index first means the queued task receives an empty vOldInfo.
            m_mapComputerInfo.Clear();
            CheckComputer();
        }
        /// <summary>
        /// Clicking a group header toggles whether that group is open. The clicked Grid must carry
        /// its GroupViewItem in Tag, or the click is ignored.
        /// </summary>
        private void RootGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid == null)
            {
                return;
            }

            GroupViewItem item = grid.Tag as GroupViewItem;
            if (item == null)
            {
                return;
            }

            item.OpenFolder = !item.OpenFolder;
        }

        #endregion
    }
}
