/*
 * Builds and refreshes the battery banner grid: a list of groups, each holding devices and each
 * device holding its battery slots. SetupDevice clears the current tree and sorts the devices by
 * name. It then walks the groups from the relation tracker and turns each matching device into a
 * DeviceBatteryItem through ProcSlotConnect, which also fills m_mapBatteryInfo keyed by battery
 * id. CheckBattery queues a check task that is given that map. If the task reports a change,
 * ReloadBatteryInfo chains two queries, devices then batteries, and the grid is rebuilt once both
 * results are in; otherwise only the updated items refresh their bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Input;
using valderen.Dravonix;

namespace ManagerAP.Monitor
{
    //Battery Banner grid
    //grid include Many groups(ex:Tester Group, Dock2.0 Group, Docker1.0 Group ...)
    public partial class AllBatteryView : UserControl
    {
        /// <summary>
        /// Holds the device list from the first query until the battery query answers; both fields
        /// are nulled again after SetupDevice has used them.
        /// </summary>
        List<ComputerInfo>    m_vAllComputer;
        List<BatteryInfo> m_vAllBattery;        

        public ObservableCollection<GroupBatteryViewItem> BatteryGridCollection // source of datagrid
        {
            get { return (ObservableCollection<GroupBatteryViewItem>)this.GetValue(CustomListProperty); }
            set { this.SetValue(CustomListProperty, value); }
        }
        /// <summary>
        /// 最後更新時間
        /// </summary>
        public DateTime LastUpdateTime { get; set; }

        /// <summary>
        /// PropertyMetadata keeps one default collection that every instance would share, which is
        /// why the constructor assigns a fresh collection to each control.
        /// </summary>
        public static readonly DependencyProperty CustomListProperty =
            DependencyProperty.Register("BatteryGridCollection",
            typeof(ObservableCollection<GroupBatteryViewItem>), typeof(AllBatteryView),
            new PropertyMetadata(new ObservableCollection<GroupBatteryViewItem>()));//summary of all view

        /// <summary>
        /// Maps BatteryID to the item built for it, for online and offline batteries of every
        /// listed device; CheckBattery hands this map to the check task.
        /// </summary>
        Dictionary<int, BatteryMonitorItem> m_mapBatteryInfo = new Dictionary<int,BatteryMonitorItem>();
        public AllBatteryView() {
            this.BatteryGridCollection = new ObservableCollection<GroupBatteryViewItem>();
            this.InitializeComponent();
        }
        public void SetupDevice(List<ComputerInfo> vCompList, List<BatteryInfo> vBatList)
        {
            //Clear
            foreach (GroupBatteryViewItem groupItem in this.BatteryGridCollection)
            {
                // Collections are emptied from the innermost level outwards: slot lists first,
                // then device lists, then the group list, then the id map. Nothing from the
                // previous build is left behind.
                foreach (DeviceBatteryItem device in groupItem.DeviceCollection) 
                { 
                    device.BatteryCollection.Clear();
                }    
                groupItem.DeviceCollection.Clear();
            }
            this.BatteryGridCollection.Clear();
            // This clear is required because ProcSlotConnect uses Dictionary.Add, which throws on
            // a key that is already present.
            m_mapBatteryInfo.Clear();

            //1. Sort
            SortDefaultOrder(vCompList);

            //2. Run DB battery
            foreach (ComputerRelation groupInfo in Model.RelationTracker.Instance.Relation.GetRelation(ComputerRelationType.Group, true))
            {
                GroupBatteryViewItem groupViewItem = new GroupBatteryViewItem(groupInfo.RelationID, groupInfo.Name);

                // Inside each group, devices keep the name order set by SortDefaultOrder. A device
                // whose GroupID matches no group returned by GetRelation is not shown.
                foreach (ComputerInfo info in vCompList)
                {
                    if (info.GroupID == groupInfo.RelationID)
                    {
                        DeviceBatteryItem newItem = ProcSlotConnect(info, vBatList);
                        groupViewItem.DeviceCollection.Add(newItem);
                    }
                }

                // Group 0 is kept only if it has devices, while every other group is kept even
                // when empty. For example, an empty group 0 is skipped, but an empty group 3 still
                // gets a header.
                if (groupInfo.RelationID != 0 || groupViewItem.DeviceCollection.Count != 0)
                {
                    BatteryGridCollection.Add(groupViewItem);
                }
            }

            LastUpdateTime = DateTime.Now;
        }
        /// <summary>
        /// Builds one device row. Every battery whose latest monitor record names this computer
        /// becomes a BatteryMonitorItem and is put in the map, but only online batteries become
        /// slots.
        /// </summary>
        private DeviceBatteryItem ProcSlotConnect(ComputerInfo info, List<BatteryInfo> vBatList)
        {
            DeviceBatteryItem devItem = new DeviceBatteryItem(info);

            //online only
            List<BatteryMonitorItem> vDevBattery = new List<BatteryMonitorItem>();

            // Highest slot id among online batteries. It stays 0 when none is online, which sends
            // the device down the two-slot branch.
            int slotIDMax = 0;

            foreach (BatteryInfo battery in vBatList)
            {
                if (battery.LastMonitor.ComputerID == info.ComputerID)
                {
                    BatteryMonitorItem batteryItem = new BatteryMonitorItem(battery);
                    // False makes RefreshUI raise the grid-side notices (slot icons and
                    // SlotEnable) rather than the list columns.
                    batteryItem.IsListView = false;
                    if (battery.LastMonitor.RunStatus == OperateStatus.Online)
                    {
                        if (battery.LastMonitor.SlotID > slotIDMax) slotIDMax = battery.LastMonitor.SlotID;
                        vDevBattery.Add(batteryItem);
                    }

                    // Offline batteries are mapped too. A BatteryID that appears twice in vBatList
                    // makes Add throw.
                    m_mapBatteryInfo.Add(battery.BatteryID, batteryItem);
                }
            }

            // Example: online batteries in slots 0 and 1 give a maximum of 1, so the device shows
            // exactly a left and a right cell. Slots 0 to 3 give a maximum of 3, so all online
            // batteries are listed in slot order.
            if (slotIDMax < 2)//max only 2 is left+right(device1.0 include AC)
            {
                BatteryMonitorItem left = null;
                BatteryMonitorItem right = null;
                
                // If several online batteries report the same side, the last one in list order
                // wins.
                foreach (BatteryMonitorItem item in vDevBattery)
                {
                    if (item.Info.IsLeft())
                    {
                        left = item;
                    }
                    else
                    { 
                        right = item;
                    }
                }

                // A missing side gets an empty record marked Offline, so the row always has two
                // cells and SlotEnable hides the empty one. These placeholders are not added to
                // the map.
                if (left == null)//fill 1.0 logic
                {
                    left = new BatteryMonitorItem(new BatteryInfo());
                    left.Info.LastMonitor.RunStatus = OperateStatus.Offline;
                }

                if (right == null)//fill 1.0 logic
                {
                    right = new BatteryMonitorItem(new BatteryInfo());
                    right.Info.LastMonitor.RunStatus =  OperateStatus.Offline;
                }

                devItem.BatteryCollection.Add(left);
                devItem.BatteryCollection.Add(right);
            }
            else//do normal sort
            { 
                // List.Sort is not stable, so batteries that share a slot id may come out in any
                // order.
                vDevBattery.Sort(delegate(BatteryMonitorItem x, BatteryMonitorItem y)
                {
                    return x.SlotOrder.CompareTo(y.SlotOrder);
                }
                );

                foreach (BatteryMonitorItem batteryItem in vDevBattery)//add slot pictures
                {
                    devItem.BatteryCollection.Add(batteryItem);
                }
            }
            return devItem;
        }
        private void SortDefaultOrder(List<ComputerInfo> vList) 
        {
            // Sorts the caller's list in place, so the list passed to SetupDevice comes back
            // reordered by name.
            vList.Sort(delegate(ComputerInfo x, ComputerInfo y)//先order by name
            {
                return x.Name.CompareTo(y.Name);
            }
            );
        }
        public void Release()
        {
            BatteryGridCollection.Clear();
            m_mapBatteryInfo.Clear();
        }

        /// <summary>
        /// The task receives this control's dictionary object itself, not a copy of it.
        /// </summary>
        public void CheckBattery()
        {
            Task.CheckBatteryTask checkTask = new Task.CheckBatteryTask();

            checkTask.vOldInfo = this.m_mapBatteryInfo;
            checkTask.TaskNotify = new valderen.Dravonix.Task.OTask.FinishHandler(this.AfterCheck);

            valderen.Dravonix.Task.TaskAgent.Instance.Add(checkTask);            
        }

        private void AfterCheck(valderen.Dravonix.Task.OTask task)
        {
            Task.CheckBatteryTask myTask = task as Task.CheckBatteryTask;

            if (myTask == null) return;

            // A reported change triggers a full re-query and rebuild. Otherwise only the items the
            // task lists re-raise their bindings.
            if (myTask.IsModify)
            {
                ReloadBatteryInfo();
            }
            else
            {
                if (myTask.vUpdateInfo.Count == 0) return;//nothing to update, for empty userControl, ex : history view

                foreach (BatteryMonitorItem item in myTask.vUpdateInfo)
                {
                    item.RefreshUI();
                }
            }

            // The zero-update path returns before this line and leaves the time unchanged. On the
            // reload path the time is set again once SetupDevice runs.
            LastUpdateTime = DateTime.Now;
        }

        public void ReloadBatteryInfo()
        {
            // Without a valid client nothing is queued and the grid stays as it is.
            if (valderen.Dravonix.Task.OClient.Instance.CheckValid())
            {
                Task.ComputerControlTask task = Task.ComputerControlTask.GenTask(Task.ComputerCommandType.QueryInfo);
                if (task != null)
                {
                    task.TaskNotify = this.AfterQueryComputerInfo;
                    valderen.Dravonix.Task.TaskAgent.Instance.Add(task);
                }
            }
        }

        /// <summary>
        /// 取得Devices資料後接著取得Battery
        /// </summary>
        /// <param name="task"></param>
        private void AfterQueryComputerInfo(valderen.Dravonix.Task.OTask task)
        {
            Task.ComputerControlTask myTask = task as Task.ComputerControlTask;

            if (myTask == null) return;
            if (myTask.vComputerInfo == null) return;

            // The device list is kept only until the battery reply arrives; the battery query is
            // queued only after this reply.
            m_vAllComputer = myTask.vComputerInfo; //devices info  완료하면 battery info

            Task.BatteryControlTask batteryTask = Task.BatteryControlTask.GenTask(Task.BatteryCommandType.QueryInfo);
            if (batteryTask != null)
            {
                batteryTask.TaskNotify = this.AfterQueryBatteryInfo;
                valderen.Dravonix.Task.TaskAgent.Instance.Add(batteryTask);
            }            
        }

        /// <summary>
        /// 取得devices battery 資料後更新畫面
        /// </summary>
        /// <param name="task"></param>
        private void AfterQueryBatteryInfo(valderen.Dravonix.Task.OTask task)
        {
            Task.BatteryControlTask myTask = task as Task.BatteryControlTask;

            if (myTask == null) return;
            if (myTask.vBatteryInfo == null) return;

            m_vAllBattery = myTask.vBatteryInfo; //battery info
            // Both lists must be present. Afterwards both fields are cleared, so the next reload
            // starts from an empty pair.
            if (m_vAllComputer != null && m_vAllBattery != null)
            {
                //battery update
                this.SetupDevice(m_vAllComputer, m_vAllBattery);
                m_vAllComputer = null;
                m_vAllBattery = null;
            }
        }

        private void RootGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            //Header Click Expand Event
            Grid targetGrid= sender as Grid;
            // Only a Grid whose Tag holds a group item is toggled; any other sender or tag is
            // ignored.
            if (targetGrid == null) return;
            GroupBatteryViewItem curSelectGroup = targetGrid.Tag as GroupBatteryViewItem;
            if (curSelectGroup == null) return;

            curSelectGroup.OpenFolder = !curSelectGroup.OpenFolder;
        }

    }
}
