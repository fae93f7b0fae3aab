/*
 * Hosts the monitoring screen: four views (computer grid, computer table, battery table, battery
 * grid) are built once, and the radio buttons pick which one ContentGrid shows. DownloadInfo
 * queues a computer query. Its callback hands the list to both computer views and the relation
 * tracker, then queues a battery query whose callback feeds both battery views. A DispatcherTimer
 * asks only the shown view to recheck its data every QueryInterval seconds. Relation, name and
 * license changes are forwarded to the views that use them, and a test-data region fills the lists
 * with random computers and batteries.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ManagerAP.Task;
using System.Windows.Threading;

namespace ManagerAP.Monitor
{
    /// <summary>
    /// Interaction logic for MonitorViewer.xaml
    /// </summary>
    public partial class MonitorViewer : UserControl
    {
        /// <summary>
        /// View that ShowContent last pushed; RefreshInfo and RefreshRelation branch on it.
        /// </summary>
        MonitorViewMode m_currentViewMode;

        /// <summary>
        /// Seeded from a new GUID's hash, so each instance yields different random test data.
        /// </summary>
        Random m_rnd = new Random(Guid.NewGuid().GetHashCode());

        List<ComputerInfo> m_vAllComputer = new List<ComputerInfo>();
        List<BatteryInfo> m_vAllBattery = new List<BatteryInfo>();
        /// <summary>
        /// Alert types a generated computer may carry; CreateTestData fills it, and RandomAlertType
        /// reads it.
        /// </summary>
        List<AlertMessageType> m_vAllAlertType = new List<AlertMessageType>();
        /// <summary>
        /// Alert types a generated battery may carry; it is filled only by CreateTestData.
        /// </summary>
        List<AlertMessageType> m_vAllBatteryAlertType = new List<AlertMessageType>();

        AllComputerView m_computerGrid = new AllComputerView();
        AllComputerTable m_computerTable = new AllComputerTable();

        AllBatteryTable m_batteryTable = new AllBatteryTable();
        AllBatteryView m_batteryGrid = new AllBatteryView();

        /// <summary>
        /// Polls the shown view; a DispatcherTimer ticks on the UI dispatcher, so its handler can
        /// touch controls directly.
        /// </summary>
        DispatcherTimer m_CheckTimer = new DispatcherTimer();

        public MonitorViewer()
        {
            this.InitializeComponent();

            // Shows the default view without releasing it, before any data has arrived.
            CheckMode(false);

            m_CheckTimer.Tick += new EventHandler(check_tick);
            // QueryInterval is taken as whole seconds and read only here, so later config changes
            // do not alter the running timer.
            m_CheckTimer.Interval = new TimeSpan(0, 0, Config.Instance.Data.QueryInterval);
            m_CheckTimer.Start();

            LanguagePack.LangManager.Instance.AddLanguageEvent(new LanguagePack.LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }

        /// <summary>
        /// Resets the mode button texts and the license notice whenever the language changes.
        /// </summary>
        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            rbShowCart.Content = ChangeEvent.Link.LS("IDS_BUTTON_MONITOR_COMPUTER");
            rbShowBattery.Content = ChangeEvent.Link.LS("IDS_BUTTON_MONITOR_BATTERY");
            rbGridMode.Content = ChangeEvent.Link.LS("IDS_BUTTON_GRID_VIEW");
            rbListMode.Content = ChangeEvent.Link.LS("IDS_BUTTON_LIST_VIEW");
            NeedLicenseTitle.Text = ChangeEvent.Link.LS("IDS_MSG_LICENSE_EXPIRED");
        }

        #region test data

        /// <summary>
        /// Replaces the four views with fresh ones and fills both alert type lists, then generates
        /// computers and batteries. The generated lists are only stored in fields here;
        /// CheckMode(false) shows the selected new view.
        /// </summary>
        public void CreateTestData()
        {
            m_computerGrid = new AllComputerView();
            m_computerTable = new AllComputerTable();
            m_batteryTable = new AllBatteryTable();
            m_batteryGrid = new AllBatteryView();

            // Every alert type except Default becomes a candidate for computers.
            foreach (AlertMessageType type in Enum.GetValues(typeof(AlertMessageType)))
            {
                if (type != AlertMessageType.Default)
                {
                    m_vAllAlertType.Add(type);
                }
            }

            m_vAllBatteryAlertType.Add(AlertMessageType.LostConnection);
            m_vAllBatteryAlertType.Add(AlertMessageType.LowCapacity);
            m_vAllBatteryAlertType.Add(AlertMessageType.CriticalPower);
            m_vAllBatteryAlertType.Add(AlertMessageType.ChargingError);
            m_vAllBatteryAlertType.Add(AlertMessageType.BatteryDamaged);
            m_vAllBatteryAlertType.Add(AlertMessageType.HighTemperature);
            m_vAllBatteryAlertType.Add(AlertMessageType.HighTemperature);
            m_vAllBatteryAlertType.Add(AlertMessageType.HighChargeCycle);

            m_vAllComputer = CreateComputerList();
            m_vAllBattery = CreateBatteryList();

            CheckMode(false);
        }

        /// <summary>
        /// Builds fake computers with random capacity, remaining time, power state, CPU load,
        /// signal, network name, location, group and alert.
        /// </summary>
        List<ComputerInfo> CreateComputerList()
        {
            List<AdaptorStatus> vStatus = new List<AdaptorStatus>();
            vStatus.Add(AdaptorStatus.Charging);
            vStatus.Add(AdaptorStatus.FullCharge);
            vStatus.Add(AdaptorStatus.Discharging);

            List<string> vWLanSSID = new List<string>();
            vWLanSSID.Add("TPLink 01");
            vWLanSSID.Add("TPLink 02");
            vWLanSSID.Add("WLAN 01");
            vWLanSSID.Add("WLAN 02");
            vWLanSSID.Add("WLAN 03");

            List<string> vLocation = new List<string>();
            vLocation.Add("Building1");
            vLocation.Add("Building2");
            vLocation.Add("Building3");
            vLocation.Add("Building4");

            List<string> vGroup = new List<string>();
            vGroup.Add("ICU");
            vGroup.Add("GR");
            vGroup.Add("DR");
            vGroup.Add("OR");

            List<ComputerInfo> vNew = new List<ComputerInfo>();

            // Runtime at full charge. Remaining time scales linearly with capacity; for example,
            // capacity 50 gives 3 h 15 min.
            TimeSpan MaxRunTime = new TimeSpan(6, 30, 0);

            // The bound is drawn anew on every pass. Every draw is at least 30, so at least 30
            // computers are made and at most 59.
            for (int i = 0; i < m_rnd.Next(30, 60); ++i)
            {
                ComputerInfo pInfo = new ComputerInfo();
                // IDs are one-based and match the number in the name.
                pInfo.ComputerID = i + 1;
                pInfo.Name = "Venus Cart " + (i + 1).ToString();
                pInfo.LastMonitor.Capacity = m_rnd.Next(6, 100);
                pInfo.LastMonitor.RemainTime = new TimeSpan((long)(MaxRunTime.Ticks * (pInfo.LastMonitor.Capacity / 100f)));
                pInfo.LastMonitor.PowerStatus = vStatus[m_rnd.Next(0, vStatus.Count - 1)];
                pInfo.LastMonitor.CpuUsage = m_rnd.Next(0, 100);
                // Signal strength ranges from 70 to 99.
                pInfo.LastMonitor.WLanSignal = 70 + m_rnd.Next(0, 30);
                pInfo.LastMonitor.WLanSSID = vWLanSSID[m_rnd.Next(0, vWLanSSID.Count - 1)];
                pInfo.Location = vLocation[m_rnd.Next(0, vLocation.Count - 1)];
                pInfo.GroupName = vGroup[m_rnd.Next(0, vGroup.Count - 1)];
                pInfo.LastMonitor.AlertType = RandomAlertType(true);

                // The first computer is forced to full capacity after its remaining time was
                // already computed from the random value.
                if (i == 0)
                {
                    pInfo.LastMonitor.Capacity = 100;
                }

                vNew.Add(pInfo);
            }

            return vNew;
        }

        /// <summary>
        /// Gives each generated computer a run of batteries: usually 2, and for roughly one
        /// computer in ten a random count from 4 to 7.
        /// </summary>
        List<BatteryInfo> CreateBatteryList()
        {
            List<AdaptorStatus> vStatus = new List<AdaptorStatus>();
            vStatus.Add(AdaptorStatus.Charging);
            vStatus.Add(AdaptorStatus.FullCharge);
            vStatus.Add(AdaptorStatus.Discharging);

            List<BatteryInfo> vNew = new List<BatteryInfo>();

            int iComputerAmount = m_vAllComputer.Count;

            int iComputerID = 1;
            int iSlotID = 0;
            // Batteries for the current computer; it is also the point where iSlotID wraps.
            int iSingleSum = 2;

            // One-based running count across all computers; BatteryID is this value minus 1, while
            // the name uses it as is.
            int iAllBattery = 1;

            for (int i = 0; i < iComputerAmount; ++i)
            {
                // Next(0, 99) yields 0 to 98, so the values 0 to 9 (10 of 99) choose the larger
                // battery count.
                if (m_rnd.Next(0, 99) < 10)
                {
                    iSingleSum = m_rnd.Next(4, 8);
                }
                else
                {
                    iSingleSum = 2;
                }

                for (int j = 0; j < iSingleSum; ++j)
                {
                    BatteryInfo pInfo = new BatteryInfo();
                    pInfo.BatteryID = iAllBattery - 1;
                    pInfo.Name = "Battery " + (iAllBattery).ToString();
                    pInfo.ComputerName = "Venus Cart " + (i + 1).ToString();
                    pInfo.LastMonitor.Capacity = m_rnd.Next(6, 100);

                    if (iAllBattery == 1)
                    {
                        pInfo.LastMonitor.Capacity = 100;
                    }

                    pInfo.LastMonitor.PowerStatus = vStatus[m_rnd.Next(0, vStatus.Count - 1)];
                    pInfo.Cycle = m_rnd.Next(1, 350);
                    // Voltage spans 11.0 to 12.9, current 900 to 1890, temperature 27.0 to 36.8,
                    // and full charge 4600 to 5799 mAh against a 5800 mAh design.
                    pInfo.LastMonitor.Voltage = 11f + m_rnd.Next(0, 20) * 0.1f;
                    pInfo.LastMonitor.Current = 900f + m_rnd.Next(0, 100) * 10;
                    pInfo.LastMonitor.Temperature = 27 + (m_rnd.Next(0, 50) * 0.2f);
                    pInfo.DesignCapacityInmAh = 5800;
                    pInfo.FullChargeCapacityInmAh = 4600 + m_rnd.Next(0, 1200);

                    pInfo.LastMonitor.SlotID = iSlotID;
                    pInfo.LastMonitor.ComputerID = iComputerID;
                    pInfo.LastMonitor.AlertType = RandomAlertType(false);

                    // Slots count from 0 within a computer; after its last slot the index resets
                    // and the computer ID moves on. For example, with 2 batteries each, computer 1
                    // gets slots 0 and 1, then computer 2 gets 0 and 1. ComputerID therefore stays
                    // equal to i + 1.
                    ++iSlotID;
                    if (iSlotID > iSingleSum - 1)
                    {
                        iSlotID = 0;
                        ++iComputerID;
                    }

                    vNew.Add(pInfo);
                    ++iAllBattery;
                }

            }

            return vNew;
        }

        /// <summary>
        /// The list used is chosen by bIsComputer, and both lists must be filled first, as
        /// CreateTestData does before generating.
        /// </summary>
        AlertMessageType RandomAlertType(bool bIsComputer = true)
        {
            AlertMessageType pType = AlertMessageType.Default;
            // iSerial ranges 0 to 8: 0 to 2 give Default (3 in 9), 3 and 4 give BatteryEvent (2
            // in 9), and 5 to 8 pick from a list.
            int iSerial = m_rnd.Next(0, 9);

            if (iSerial < 3)
            {
                pType = AlertMessageType.Default;
            }
            else if (iSerial < 5)
            {
                pType = AlertMessageType.BatteryEvent;
            }
            else
            {
                if (bIsComputer)
                {
                    pType = m_vAllAlertType[m_rnd.Next(0, m_vAllAlertType.Count - 1)];
                }
                else
                {
                    pType = m_vAllBatteryAlertType[m_rnd.Next(0, m_vAllBatteryAlertType.Count - 1)];
                }
            }

            return pType;
        }
        #endregion

        #region Event

        /// <summary>
        /// Shared click handler for the mode buttons. It switches views with a release, then
        /// refreshes the new view at once instead of waiting for the timer.
        /// </summary>
        private void rbChangeMode_Click(object sender, RoutedEventArgs e)
        {
            CheckMode(true);
            RefreshInfo();
        }

        /// <summary>
        /// Picks list or grid by rbListMode and rbGridMode, and computer or battery by rbShowCart
        /// and rbShowBattery. If either pair has nothing checked, it falls back to ComputerGrid.
        /// </summary>
        void CheckMode(bool bFromUser)
        {
            MonitorViewMode mode = MonitorViewMode.ComputerGrid;

            if (rbListMode.IsChecked == true)
            {
                if (rbShowCart.IsChecked == true)
                {
                    mode = MonitorViewMode.ComputerTable;
                }
                else if (rbShowBattery.IsChecked == true)
                {
                    mode = MonitorViewMode.BatteryTable;
                }
            }
            else if (rbGridMode.IsChecked == true)
            {
                if (rbShowCart.IsChecked == true)
                {
                    mode = MonitorViewMode.ComputerGrid;
                }
                else if (rbShowBattery.IsChecked == true)
                {
                    mode = MonitorViewMode.BatteryGrid;
                }
            }

            ShowContent(mode, bFromUser);
        }

        /// <summary>
        /// Records the mode first so the timer targets the new view, then makes that view the only
        /// child of ContentGrid. Release runs only on a user switch; start-up and data callbacks
        /// skip it.
        /// </summary>
        void ShowContent(MonitorViewMode mode, bool bFromUser)
        {
            m_currentViewMode = mode;
            UserControl pNeedPush = null;

            switch (mode)
            {
                case MonitorViewMode.ComputerGrid:
                    if (bFromUser)
                    {
                        m_computerGrid.Release();
                    }
                    pNeedPush = m_computerGrid;
                    break;
                case MonitorViewMode.ComputerTable:
                    if (bFromUser)
                    {
                        m_computerTable.Release();
                    }
                    pNeedPush = m_computerTable;
                    break;
                case MonitorViewMode.BatteryTable:
                    if (bFromUser)
                    {
                        m_batteryTable.Release();
                    }
                    pNeedPush = m_batteryTable;
                    break;
                case MonitorViewMode.BatteryGrid:
                    if (bFromUser)
                    {
                        m_batteryGrid.Release();
                    }
                    pNeedPush = m_batteryGrid;
                    break;
            }

            if (pNeedPush != null)
            {
                // Clearing first keeps exactly one view in the grid.
                ContentGrid.Children.Clear();
                ContentGrid.Children.Add(pNeedPush);
            }
        }

        #endregion

        #region Refresh Data

        /// <summary>
        /// Does nothing unless OClient.Instance.CheckValid returns true; otherwise it queues a
        /// query whose result arrives in AfterQueryComputerInfo.
        /// </summary>
        public void DownloadInfo()
        {
            if (OClient.Instance.CheckValid())
            {
                ComputerControlTask pTask = ComputerControlTask.GenTask(ComputerCommandType.QueryInfo);

                if (pTask != null)
                {
                    pTask.TaskNotify = AfterQueryComputerInfo;
                    TaskAgent.Instance.Add(pTask);
                }
            }
        }

        /// <summary>
        /// A task of the wrong type or with no list is ignored, keeping the previous data.
        /// </summary>
        private void AfterQueryComputerInfo(OTask task)
        {
            ComputerControlTask pTask = task as ComputerControlTask;

            if (pTask == null)
            {
                return;
            }

            if (pTask.vComputerInfo == null)
            {
                return;
            }

            // The battery grid reads this list later to pair batteries with computers.
            m_vAllComputer = pTask.vComputerInfo;

            if (m_computerGrid != null)
            {
                m_computerGrid.SetupComputer(m_vAllComputer);
            }

            if (m_computerTable != null)
            {
                m_computerTable.SetupComputer(m_vAllComputer);
            }

            // Also refreshes the tracker's device map, which clears its mismatch flag.
            ManagerAP.Model.RelationTracker.Instance.Refresh(pTask.vComputerInfo);

            // Also download battery info
            BatteryControlTask pTaskBattery = BatteryControlTask.GenTask(BatteryCommandType.QueryInfo);
            // Battery data is requested only after computers arrive, so m_vAllComputer is current
            // when AfterQueryBatteryInfo runs.
            if (pTaskBattery != null)
            {
                pTaskBattery.TaskNotify = AfterQueryBatteryInfo;
                TaskAgent.Instance.Add(pTaskBattery);
            }

            // Re-shows the selected view without releasing it.
            CheckMode(false);
        }

        /// <summary>
        /// A null task or list leaves the battery views unchanged.
        /// </summary>
        private void AfterQueryBatteryInfo(OTask task)
        {
            BatteryControlTask pTask = task as BatteryControlTask;

            if (pTask == null)
            {
                return;
            }

            if (pTask.vBatteryInfo == null)
            {
                return;
            }

            m_vAllBattery = pTask.vBatteryInfo;

            if (m_batteryTable != null)
            {
                m_batteryTable.SetupBattery(m_vAllBattery);
            }

            if (m_batteryGrid != null)
            {
                m_batteryGrid.SetupDevice(m_vAllComputer, m_vAllBattery);
            }
        }

        /// <summary>
        /// Polling is skipped while the control is Hidden.
        /// </summary>
        void check_tick(object sender, EventArgs e)
        {
            if (this.Visibility == Visibility.Hidden)
            {
                return;
            }

            RefreshInfo();
        }

        /// <summary>
        /// Only the view currently shown is asked to recheck its data.
        /// </summary>
        public void RefreshInfo()
        {
            switch (m_currentViewMode)
            {
                case MonitorViewMode.ComputerGrid:
                    if (m_computerGrid != null)
                    {
                        m_computerGrid.CheckComputer();
                    }
                    break;
                case MonitorViewMode.ComputerTable:
                    if (m_computerTable != null)
                    {
                        m_computerTable.CheckComputer();
                    }
                    break;
                case MonitorViewMode.BatteryTable:
                    if (m_batteryTable != null)
                    {
                        m_batteryTable.CheckBattery();
                    }
                    break;
                case MonitorViewMode.BatteryGrid:
                    if (m_batteryGrid != null)
                    {
                        m_batteryGrid.CheckBattery();
                    }
                    break;
            }
        }

        /// <summary>
        /// Grid modes reload groups in both grids, the computer table handles the relation type
        /// itself, and battery table mode does nothing here.
        /// </summary>
        public void RefreshRelation(ComputerRelationType type)
        {
            switch (m_currentViewMode)
            {
                case MonitorViewMode.ComputerGrid:
                    RefreshGroupInGrid();
                    break;
                case MonitorViewMode.ComputerTable:
                    if (m_computerTable != null)
                    {
                        m_computerTable.RefreshRelation(type);
                    }
                    break;
                case MonitorViewMode.BatteryGrid:
                    RefreshGroupInGrid();
                    break;
            }
        }

        /// <summary>
        /// Refreshes both grids regardless of which one is shown.
        /// </summary>
        void RefreshGroupInGrid()
        {
            if (m_computerGrid != null)
            {
                m_computerGrid.RefreshGroup();
            }

            if (m_batteryGrid != null)
            {
                m_batteryGrid.ReloadBatteryInfo();
            }
        }

        /// <summary>
        /// Forwards computer name changes to the battery table only.
        /// </summary>
        public void RefreshComputerName()
        {
            if (m_batteryTable != null)
            {
                m_batteryTable.RefreshComputer();
            }
        }

        #endregion

        #region Release

        /// <summary>
        /// Lets the computer table finish relation editing, then reloads groups in both grids.
        /// </summary>
        public void FinishModifyRelation()
        {
            if (m_computerTable != null)
            {
                m_computerTable.FinishModifyRelation();
            }

            RefreshGroupInGrid();
        }

        /// <summary>
        /// Releases all four views, whether shown or not.
        /// </summary>
        public void Release()
        {
            if (m_computerTable != null)
            {
                m_computerTable.Release();
            }

            if (m_batteryTable != null)
            {
                m_batteryTable.Release();
            }

            if (m_computerGrid != null)
            {
                m_computerGrid.Release();
            }

            if (m_batteryGrid != null)
            {
                m_batteryGrid.Release();
            }
        }
        #endregion

        /// <summary>
        /// A valid license hides the notice and enables the toolbars and views. An invalid one
        /// shows the notice, resets the table columns with false and disables the same controls.
        /// </summary>
        public void ProtectFeature(valderen.Dravonix.License.LicenseInfo Info, bool bFirstUpload)
        {
            if (Info.CheckValid())
            {
                LicenseCheckGrid.Visibility = System.Windows.Visibility.Collapsed;

                if (bFirstUpload)
                {
                    // First Time Upload, Relation Column cause performance issue
                    m_computerTable.ResetColumn(true);
                }

                m_computerTable.ComputerToolbar.IsEnabled = true;
                m_computerTable.ComputerGrid.IsEnabled = true;
                MonitorToolbar.IsEnabled = true;
                ContentGrid.IsEnabled = true;
            }
            else
            {
                LicenseCheckGrid.Visibility = System.Windows.Visibility.Visible;

                m_computerTable.ResetColumn(false);

                m_computerTable.ComputerToolbar.IsEnabled = false;
                m_computerTable.ComputerGrid.IsEnabled = false;
                MonitorToolbar.IsEnabled = false;
                ContentGrid.IsEnabled = false;
            }
        }
    }
}
