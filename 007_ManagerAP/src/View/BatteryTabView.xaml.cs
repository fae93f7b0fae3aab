/*
 * Shows one battery's details and charts its capacity, temperature, voltage and current readings,
 * with a cycle chart as a third view. SetupBattery fills the detail table and queues a query for
 * recent readings; when that finishes, a DispatcherTimer polls for the newest reading and appends
 * it only if it is newer than the last one plotted. History mode stops the polling and instead
 * queries a date range built from the date picker and the chosen level. Every query result comes
 * back through a TaskNotify callback, which fills the shared DataPointCollections and hides the
 * progress overlay. The two charts share zoom, scroll and mouse indicator through paired handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using LanguagePack;
using Visifire.Charts;
using valderen.Dravonix;
using valderen.Dravonix.Task;

using ManagerAP.Model;
using ManagerAP.Task;
using System.Windows.Threading;

namespace ManagerAP.View
{
    /// <summary>
    /// Interaction logic for BatteryTabView.xaml
    /// </summary>
    public partial class BatteryTabView : UserControl
    {
        #region data

        // change level to duration
        private List<HistoryChartLevel> m_vAllQueryLevel = new List<HistoryChartLevel>();
        /// <summary>
        /// Current history level; it is read when querying, paging, labelling dates and setting
        /// axis spacing, and is only changed by RefreshPickTime from the combo box selection.
        /// </summary>
        private QueryTimeLevel m_timeLevel = valderen.Dravonix.QueryTimeLevel.Day ;
        /// <summary>
        /// Paging and query spans, indexed by the integer value of a QueryTimeLevel, so the order
        /// of entries added in the constructor must follow the enum's values.
        /// </summary>
        private List<System.TimeSpan> m_vAllTimeRange = new List<System.TimeSpan>();

        /// <summary>
        /// Log time of the newest reading plotted; polled readings not later than this are ignored,
        /// so the same reading is not appended twice.
        /// </summary>
        private DateTime m_lastLogTime;
        /// <summary>
        /// Battery being shown; it is set by SetupBattery and read by the language refresh, mode
        /// switching, queries and exports, so most of those need SetupBattery to have run first.
        /// </summary>
        private BatteryInfo m_info = null;

        /// <summary>
        /// Date the history view is centred on; it is seeded once, at noon of the battery's last
        /// report day, and later comes from the date picker.
        /// </summary>
        private DateTime m_currentTime;
        /// <summary>
        /// Last picker value that triggered a history query; ResetDatePicker clears it so a later
        /// pick of the same date queries again.
        /// </summary>
        private DateTime m_pickTime;

        /// <summary>
        /// Brush for the date text put on chart points in history mode.
        /// </summary>
        private Brush m_LabelDateColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x1d, 0x8d, 0x2e));

        /// <summary>
        /// Point lists bound to the chart series in the constructor; adding to or clearing them
        /// redraws the charts, and all four are trimmed together so they stay the same length.
        /// </summary>
        private DataPointCollection CapacityDataSource { get; set; }
        private DataPointCollection TempDataSource { get; set; }
        private DataPointCollection CurrentDataSource { get; set; }
        private DataPointCollection VoltageDataSource { get; set; }
        /// <summary>
        /// Series indexes: the first three are positions in CapacityChart, while Current (3) maps
        /// to CurrentChart's only series at index 0 after subtracting 3.
        /// </summary>
        enum ChartSource { Capacity, Temperature, Voltage, Current };

        #endregion data

        #region constructor and initial UI control with external data

        public BatteryTabView()
        {
            InitializeComponent();

            // initial data source
            CapacityDataSource = new DataPointCollection();
            // Binding the collection here means later Add and RemoveAt calls update the series
            // without rebinding.
            CapacityChart.Series[(int)ChartSource.Capacity].DataPoints = CapacityDataSource;

            TempDataSource = new DataPointCollection();
            CapacityChart.Series[(int)ChartSource.Temperature].DataPoints = TempDataSource;

            VoltageDataSource = new DataPointCollection();
            CapacityChart.Series[(int)ChartSource.Voltage].DataPoints = VoltageDataSource;

            CurrentDataSource = new DataPointCollection();
            // Current is 3 in the enum, so 3 minus 3 picks series 0 of the separate current chart.
            CurrentChart.Series[(int)ChartSource.Current-3].DataPoints = CurrentDataSource;

            // sync zoom and scroll
            CapacityChart.AxesX[0].OnZoom += CapacityChart_OnZoom;
            // Each axis's zoom and scroll handlers copy the change to the other chart, so both
            // show the same time window.
            CurrentChart.AxesX[0].OnZoom += CurrentChart_OnZoom;
            CapacityChart.AxesX[0].Scroll += CapacityChart_Scroll;
            CurrentChart.AxesX[0].Scroll += CurrentChart_Scroll;

            // Moving over either plot area shows the indicator on the other chart, and leaving
            // hides it.
            CapacityChart.PlotArea.MouseMove += CapacityArea_MouseMove;
            CapacityChart.PlotArea.MouseLeave += CapacityArea_MouseLeave;
            CurrentChart.PlotArea.MouseMove += CurrentArea_MouseMove;
            CurrentChart.PlotArea.MouseLeave += CurrentArea_MouseLeave;

            // power upate check
            m_PowerTime.Tick += new EventHandler(power_check_Tick);
            // Polling period in whole seconds from config; the timer is not started here, only
            // after the first recent-data query completes.
            m_PowerTime.Interval = new System.TimeSpan(0, 0, Config.Instance.Data.QueryInterval);

            // select history level
            m_vAllQueryLevel.Add(new HistoryChartLevel() { Name = "", Level = QueryTimeLevel.Day });
            // The names stay empty until OnChangeLanguage fills them with the localized day word.
            m_vAllQueryLevel.Add(new HistoryChartLevel() { Name = "", Level = QueryTimeLevel.ThreeDay });
            m_vAllQueryLevel.Add(new HistoryChartLevel() { Name = "", Level = QueryTimeLevel.FiveDay });

            // Entry 0 is a zero span; the rest grow from two hours to five days, each looked up by
            // casting the current level to int.
            m_vAllTimeRange.Add(new TimeSpan());
            m_vAllTimeRange.Add( new TimeSpan(2, 0, 0) );
            m_vAllTimeRange.Add( new TimeSpan(6, 0, 0) );
            m_vAllTimeRange.Add( new TimeSpan(24, 0, 0) );
            m_vAllTimeRange.Add( new TimeSpan(24*3, 0, 0) );
            m_vAllTimeRange.Add( new TimeSpan(24*5, 0, 0) );

            // binding language
            LangManager.Instance.AddLanguageEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));

            // Widths for the detail table's two columns.
            BatteryTable.SetColumnWidth(180, 220);

            MyDatePicker.Format = Xceed.Wpf.Toolkit.DateTimeFormat.Custom;
            // "d" is the short date pattern, so the picker shows only the date and not the time.
            MyDatePicker.FormatString = "d";

            // Without by-day history support the history mode button stays disabled, so only
            // latest and cycle views can be reached.
            if (!Config.Instance.SupportFeature(NewFeature.QueryHistoryByDays))
            {
                rbHistory.IsEnabled = false;
            }
        }

        /// <summary>
        /// Called by LangManager on language change; it relabels series, checkboxes, mode buttons,
        /// tabs and level names, and re-renders the detail table for the current battery.
        /// </summary>
        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            CapacityChart.Series[(int)ChartSource.Capacity].Name = ChangeEvent.Link.LS("IDS_TABLE_CAPACITY");
            CapacityChart.Series[(int)ChartSource.Temperature].Name = ChangeEvent.Link.LS("IDS_TABLE_TEMPERATURE");
            CapacityChart.Series[(int)ChartSource.Voltage].Name = ChangeEvent.Link.LS("IDS_TABLE_VOLTAGE");
            // The legend is replaced with a new one so it picks up the renamed series.
            CapacityChart.Legends.Clear();
            Legend lg = new Legend();
            lg.ShadowEnabled = false;
            CapacityChart.Legends.Add(lg);

            // The table is rebuilt from the cached battery so its localized text is redrawn;
            // before SetupBattery there is nothing to show.
            if (m_info != null)
            {
                List<BatteryInfo> vBattery = new List<BatteryInfo>();
                vBattery.Add(m_info);
                UpdateBatteryDetail(vBattery);
            }

            tbChartOption.Text = ChangeEvent.Link.LS("IDS_CHART_OPTION");
            ChkCapacity.Content = ChangeEvent.Link.LS("IDS_TABLE_CAPACITY");
            ChkTemp.Content = ChangeEvent.Link.LS("IDS_TABLE_TEMPERATURE");
            ChkVoltage.Content = ChangeEvent.Link.LS("IDS_TABLE_VOLTAGE");

            rbLatest.Content = ChangeEvent.Link.LS("IDS_BUTTON_LATEST");
            rbHistory.Content = ChangeEvent.Link.LS("IDS_BUTTON_HISTORY");
            rbCycle.Content = ChangeEvent.Link.LS("IDS_TABLE_CYCLE");

            // history level
            string strDay = ChangeEvent.Link.LS("IDS_DURATION_DAY");
            // Level names are the count plus the localized word, for example "3 " followed by the
            // day string for ThreeDay.
            foreach (HistoryChartLevel level in m_vAllQueryLevel)
            {
                switch (level.Level)
                {
                    case valderen.Dravonix.QueryTimeLevel.Day:
                        level.Name = "1 " + strDay;
                        break;
                    case valderen.Dravonix.QueryTimeLevel.ThreeDay:
                        level.Name = "3 " + strDay;
                        break;
                    case valderen.Dravonix.QueryTimeLevel.FiveDay:
                        level.Name = "5 " + strDay;
                        break;
                }
            }

            DetailTab.Header = ChangeEvent.Link.LS("IDS_SETTING_INFO");
            ChartTab.Header = ChangeEvent.Link.LS("IDS_SETTING_CHART");
            BtnExport.Content = ChangeEvent.Link.LS("IDS_BUTTON_EXPORT");
        }

        /// <summary>
        /// Entry point for showing a battery, also re-run when switching back to latest mode; it
        /// needs a non-null info with a LastMonitor, as UpdateBatteryDetail reads its ComputerID.
        /// </summary>
        public void SetupBattery(BatteryInfo info)
        {
            m_info = info;

            List<BatteryInfo> vBattery = new List<BatteryInfo>();
            vBattery.Add(info);
            UpdateBatteryDetail(vBattery);

            DateTime localTime = m_info.LastReportTime.ToLocalTime();
            // Zero ticks means the field still holds default(DateTime), so the history centre is
            // only seeded on the first call; later calls keep the date the user picked.
            if (m_currentTime.Ticks == 0)
            {
                // A report at 2024-05-03 08:17 local would centre history on 2024-05-03 12:00.
                m_currentTime = new DateTime(localTime.Year, localTime.Month, localTime.Day, 12, 0, 0);
            }

            QueryBatteryInfoTask task = new QueryBatteryInfoTask();
            task.BatteryID = m_info.BatteryID;
            task.QueryRecent = true;
            // AfterSetupBattery runs when the queued task finishes; the progress overlay shown
            // below stays up until then.
            task.TaskNotify = AfterSetupBattery;

            TaskAgent.Instance.Add(task);

            ShowQueryProgress(true);
        }

        /// <summary>
        /// Appends every recent reading with the default 200 point cap, resets axis spacing, then
        /// starts polling.
        /// </summary>
        private void AfterSetupBattery(OTask task)
        {
            QueryBatteryInfoTask the_task = task as QueryBatteryInfoTask;
            if (the_task == null) return;

            if (the_task.vRecentMonitor != null && the_task.vRecentMonitor.Count > 0)
            {
                foreach (BatteryMonitor monitor in the_task.vRecentMonitor)
                {
                    UpdateCapacityData(monitor);
                }

                UpdateAxesInterval();

                // Readings are assumed to be in time order, so the last one's time becomes the
                // cut-off for later polls.
                BatteryMonitor last = the_task.vRecentMonitor.Last();
                m_lastLogTime = last.LogTime;
            }

            // The timer is null after Release, so the check keeps a late callback from touching
            // it.
            if (m_PowerTime != null)
            {
                m_PowerTime.Start();
            }

            ShowQueryProgress(false);
        }

        private DispatcherTimer m_PowerTime = new DispatcherTimer();
        /// <summary>
        /// Each tick queues a query for just the newest reading of the battery; AfterQueryMonitor
        /// decides whether to plot it.
        /// </summary>
        private void power_check_Tick(object sender, EventArgs e)
        {
            QueryBatteryInfoTask task = new QueryBatteryInfoTask();
            task.BatteryID = m_info.BatteryID;
            task.QueryRecent = false;
            task.TaskNotify = AfterQueryMonitor;

            TaskAgent.Instance.Add(task);
        }

        private void AfterQueryMonitor(OTask task)
        {
            QueryBatteryInfoTask the_task = task as QueryBatteryInfoTask;
            if (the_task == null) return;

            // Only a reading later than the last plotted one is added; the same or an older log
            // time is dropped.
            if (the_task.LastMonitor != null && the_task.LastMonitor.LogTime > m_lastLogTime)
            {
                UpdateCapacityData(the_task.LastMonitor);

                UpdateAxesInterval();

                // The detail row is refreshed only for a registered battery, with the new reading
                // attached as its LastMonitor.
                if (the_task.Info != null && the_task.Info.IsRegistered())
                {
                    the_task.Info.LastMonitor = the_task.LastMonitor;

                    List<BatteryInfo> vBattery = new List<BatteryInfo>();
                    vBattery.Add(the_task.Info);
                    UpdateBatteryDetail(vBattery);
                }

                m_lastLogTime = the_task.LastMonitor.LogTime;
            }
        }

        /// <summary>
        /// Fills any empty computer, group, location or region name from the device map using the
        /// computer ID of each battery's last reading, then hands the list to the table.
        /// </summary>
        private void UpdateBatteryDetail(List<BatteryInfo> vBattery)
        {
            foreach (BatteryInfo info in vBattery)
            {
                int ComputerID = info.LastMonitor.ComputerID;
                if (String.IsNullOrEmpty(info.ComputerName))
                {
                    info.ComputerName = RelationTracker.Instance.DeviceMap.TranslateName(ComputerID);
                }

                if (String.IsNullOrEmpty(info.GroupName))
                {
                    info.GroupName = RelationTracker.Instance.DeviceMap.QueryRelationName(ComputerRelationType.Group, ComputerID);
                }

                if (String.IsNullOrEmpty(info.Location))
                {
                    info.Location = RelationTracker.Instance.DeviceMap.QueryRelationName(ComputerRelationType.Location, ComputerID);
                }

                if (String.IsNullOrEmpty(info.RegionName))
                {
                    info.RegionName = RelationTracker.Instance.DeviceMap.QueryRelationName(ComputerRelationType.Region, ComputerID);
                }
            }

            BatteryTable.RefreshBattery(vBattery, FunctionScope.Location);
        }
        #endregion constructorinitial

        #region plot chart

        /// <summary>
        /// Stops polling and empties the charts and child controls; setting the timer to null makes
        /// the null checks in the callbacks and mode switch skip it.
        /// </summary>
        public void Release()
        {
            BatteryTable.Release();

            m_PowerTime.Stop();
            m_PowerTime = null;

            CapacityDataSource.Clear();
            TempDataSource.Clear();
            CurrentDataSource.Clear();
            VoltageDataSource.Clear();

            CurrentChart.Series.Clear();

            MyCycleChart.Release();
        }

        /// <summary>
        /// Appends one reading to all four point lists; when the list is over Limit, one oldest
        /// point is removed from each first, so it holds at most Limit + 1 points, e.g. 201 with
        /// the default 200.
        /// </summary>
        private void UpdateCapacityData(BatteryMonitor monitor, int Limit = 200, bool AddDateLabel = false)
        {
            if (CapacityDataSource.Count > Limit)
            {
                CapacityDataSource.RemoveAt(0);
                TempDataSource.RemoveAt(0);
                CurrentDataSource.RemoveAt(0);
                VoltageDataSource.RemoveAt(0);
            }

            DateTime localTime = monitor.LogTime.ToLocalTime();
            // The axis label is the local time of day only, so points on different days can share
            // a label.
            string strLabel = localTime.ToString("HH:mm");

            bool bAddDateLabel = false;
            if (AddDateLabel)
            {
                // Date labels go on points at local hour 12 whose minute is below the Minutes
                // component of the level's span; if that span is 0:15, points from 12:00 to 12:14
                // qualify, and a span of whole hours labels none.
                TimeSpan levelTimeRange = CollectUtil.ConvertHistoryTimeLevel(m_timeLevel);
                if (localTime.Hour == 12 && localTime.Minute < levelTimeRange.Minutes)
                {
                    bAddDateLabel = true;
                }
            }

            // Only the capacity point carries the date label; the other series get plain points
            // below.
            DataPoint pt_capacity = null;
            if (bAddDateLabel)
            {
                string strDate = localTime.ToString("d");

                pt_capacity = new DataPoint
                {
                    AxisXLabel = strLabel,
                    YValue = (Double)monitor.Capacity,
                    LabelEnabled = true,
                    LabelFontColor = m_LabelDateColor,
                    LabelText = strDate
                };

                DataPoint pt_current = new DataPoint
                {
                    AxisXLabel = strLabel,
                    YValue = (Double)monitor.Current,
                    LabelEnabled = true,
                    LabelFontColor = m_LabelDateColor,
                    LabelText = strDate
                };
            }
            else
            {
                pt_capacity = new DataPoint
                {
                    AxisXLabel = strLabel,
                    YValue = (Double)monitor.Capacity,
                };

                DataPoint pt_current = new DataPoint
                {
                    AxisXLabel = strLabel,
                    YValue = (Double)monitor.Current
                };
            }

            // All four lists get one point per reading, so an index refers to the same reading in
            // each series.
            CapacityDataSource.Add(pt_capacity);

            DataPoint pt_temp = new DataPoint()
            {
                AxisXLabel = strLabel,
                YValue = (Double)monitor.Temperature
            };
            TempDataSource.Add(pt_temp);

            DataPoint pt_Current = new DataPoint()
            {
                AxisXLabel = strLabel,
                YValue = (Double)monitor.Current
            };
            CurrentDataSource.Add(pt_Current);

            DataPoint pt_Voltage = new DataPoint
            {
                AxisXLabel = strLabel,
                YValue = (Double)monitor.Voltage
            };
            VoltageDataSource.Add(pt_Voltage);
        }

        /// <summary>
        /// Sets the spacing of X axis labels on both charts: 8 by default, 40 or 60 in history mode
        /// by level, and in latest mode with over 50 points one tenth of the count, e.g. 201 points
        /// gives 20.
        /// </summary>
        private void UpdateAxesInterval()
        {
            int intervalCount = 8;
            // With no braces this if governs only the switch; the latest mode check below can
            // still override the result.
            if (rbHistory.IsChecked == true)
            switch (m_timeLevel)
            {
                case QueryTimeLevel.Day: intervalCount = 40; break;
                case QueryTimeLevel.ThreeDay: intervalCount = 60; break;
                case QueryTimeLevel.FiveDay: intervalCount = 60; break;
                default: break;
            }

            if (rbLatest.IsChecked==true && CapacityDataSource.Count > 50)
            {
                intervalCount = CapacityDataSource.Count / 10;
            }

            CapacityChart.AxesX[0].Interval = (Double)intervalCount;
            CurrentChart.AxesX[0].Interval = (Double)intervalCount;
        }

        /// <summary>
        /// Shows or hides a series to match its checkbox, but refuses to uncheck the last checked
        /// box in the option grid.
        /// </summary>
        private void ChkChartOption_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chkObj = sender as CheckBox;
            if (chkObj == null) return;

            if (chkObj.IsChecked == false)
            {
                // The clicked box is already unchecked here, so if every box is now unchecked the
                // click removed the last visible series.
                int uncheckedCount = 0;
                int totalCount = 0;
                foreach (Object obj in ChartOptionGrid.Children)
                {
                    CheckBox  chk = obj as CheckBox;
                    if (chk != null)
                    {
                        totalCount++;
                        if (chk.IsChecked == false) uncheckedCount++;
                    }
                }

                // restore check flag
                if (uncheckedCount == totalCount)
                {
                    chkObj.IsChecked = true;
                    return;
                }
            }

            // Maps the clicked box to a series index in CapacityChart through the ChartSource
            // values; an unknown box leaves -1 and nothing changes.
            int chartIndex = -1;
            if (chkObj == ChkCapacity)
            {
                chartIndex = (int)ChartSource.Capacity;
            }
            else if (chkObj == ChkTemp)
            {
                chartIndex = (int)ChartSource.Temperature;
            }
            else if (chkObj == ChkCurrent)
            {
                chartIndex = (int)ChartSource.Current;
            }
            else if (chkObj == ChkVoltage)
            {
                chartIndex = (int)ChartSource.Voltage;
            }

            if (chartIndex >= 0) 
            {
                CapacityChart.Series[chartIndex].Enabled = chkObj.IsChecked == true;
            }
        }

        /// <summary>
        /// The four scroll and zoom handlers mirror one axis onto the other; zoom copies the new
        /// range first, then the scroll offset.
        /// </summary>
        private void CapacityChart_Scroll(object sender, AxisScrollEventArgs e)
        {
            Axis axis = sender as Axis;
            CurrentChart.AxesX[0].ScrollBarOffset = axis.ScrollBarOffset;
        }

        private void CurrentChart_Scroll(object sender, AxisScrollEventArgs e)
        {
            Axis axis = sender as Axis;
            CapacityChart.AxesX[0].ScrollBarOffset = axis.ScrollBarOffset;
        }

        private void CapacityChart_OnZoom(object sender, AxisZoomEventArgs e)
        {
            Axis axis = sender as Axis;
            CurrentChart.AxesX[0].Zoom(e.MinValue, e.MaxValue);
            CurrentChart.AxesX[0].ScrollBarOffset = axis.ScrollBarOffset;
        }

        private void CurrentChart_OnZoom(object sender, AxisZoomEventArgs e)
        {
            Axis axis = sender as Axis;
            CapacityChart.AxesX[0].Zoom(e.MinValue, e.MaxValue);
            CapacityChart.AxesX[0].ScrollBarOffset = axis.ScrollBarOffset;
        }

        /// <summary>
        /// The indicator on the other chart uses the same X and Y values from this plot area.
        /// </summary>
        private void CurrentArea_MouseMove(object sender, PlotAreaMouseEventArgs e)
        {
            CapacityChart.ShowIndicator(e.XValue, e.YValue);
        }

        private void CurrentArea_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CapacityChart.HideIndicator();
        }

        private void CapacityArea_MouseMove(object sender, PlotAreaMouseEventArgs e)
        {
            CurrentChart.ShowIndicator(e.XValue, e.YValue);
        }

        private void CapacityArea_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CurrentChart.HideIndicator();
        }
        #endregion plot chart

        #region change mode

        /// <summary>
        /// Handles all three mode buttons: the date picker and export are hidden first, then only
        /// history mode shows them again.
        /// </summary>
        private void rbChangeMode_Click(object sender, RoutedEventArgs e)
        {
            PickDateGrid.Visibility = Visibility.Hidden;
            BtnExport.Visibility = Visibility.Collapsed;

            if (rbCycle.IsChecked == true)
            {
                CapacityGrid.Visibility = Visibility.Hidden;
                MyCycleChart.Visibility = Visibility.Visible;

                if (m_info != null)
                {
                    MyCycleChart.SetupBattery(m_info.BatteryID);
                }
            }
            else
            {
                CapacityGrid.Visibility = Visibility.Visible;
                MyCycleChart.Visibility = Visibility.Hidden;

                // Chart data is cleared before the latest or history path refills it, so old and
                // new readings are never mixed.
                ClearDataSource();

                if (rbLatest.IsChecked == true)
                {
                    ResetDatePicker();
                    // Re-runs the full setup so the recent readings are reloaded and polling
                    // restarts when they arrive.
                    SetupBattery(m_info);
                }
                else if (rbHistory.IsChecked == true)
                {
                    ShowHistoryLevel();
                    PickDateGrid.Visibility = Visibility.Visible;
                    // Export is only offered with a valid license; BtnExport_Click checks this
                    // again.
                    if (ManagerWnd.Instance.GetWindow().IsLicenseValid() == true)
                    {
                        BtnExport.Visibility = Visibility.Visible;
                    }

                    if (m_PowerTime != null)
                    {
                        // Polling is stopped so live readings are not appended to a history chart.
                        m_PowerTime.Stop();
                    }
                }
            }
        }

        private void ClearDataSource()
        {
            CapacityDataSource.Clear();
            TempDataSource.Clear();
            CurrentDataSource.Clear();
            VoltageDataSource.Clear();
        }

        #endregion change mode

        #region query history data

        /// <summary>
        /// Plots the history readings with a 1000 point cap, adding date labels only for levels at
        /// or above ThreeDay by integer comparison, so this relies on the enum's order.
        /// </summary>
        private void AfterQueryHistory(OTask task)
        {
            QueryBatteryHistoryTask the_task = task as QueryBatteryHistoryTask;
            if (the_task == null) return;

            if (the_task.vRecentMonitor != null && the_task.vRecentMonitor.Count > 0)
            {
                bool bAddDateLabel = (rbHistory.IsChecked == true) && ((int)m_timeLevel >= (int)QueryTimeLevel.ThreeDay);

                foreach (BatteryMonitor monitor in the_task.vRecentMonitor)
                {
                    UpdateCapacityData(monitor, 1000, bAddDateLabel);
                }
                UpdateAxesInterval();
            }

            ShowQueryProgress(false);
        }

        /// <summary>
        /// Queues a history query centred on m_currentTime for the current level, using that
        /// level's entry in m_vAllTimeRange as the span.
        /// </summary>
        private void RefreshHistoryChart()
        {
            QueryBatteryHistoryTask task = new QueryBatteryHistoryTask();
            task.BatteryID = m_info.BatteryID;
            task.TaskNotify = AfterQueryHistory;
            task.TargetDate = m_currentTime;
            task.Level = m_timeLevel;
            task.Range = m_vAllTimeRange[(int)m_timeLevel];

            TaskAgent.Instance.Add(task);
            ShowQueryProgress(true);
        }

        /// <summary>
        /// The overlay and indeterminate bar are turned on and off together; each query path calls
        /// this with true when queuing and false in its callback.
        /// </summary>
        private void ShowQueryProgress(bool bShow)
        {
            if (bShow)
            {
                QueryProgressGrid.Visibility = Visibility.Visible;
                QueryProgressBar.IsIndeterminate = true;
            }
            else
            {
                QueryProgressGrid.Visibility = Visibility.Hidden;
                QueryProgressBar.IsIndeterminate = false;
            }
        }
        #endregion query history data

        #region picker control

        /// <summary>
        /// Paging only sets the picker; its ValueChanged handler runs the query, e.g. noon on one
        /// day with a 24 hour span goes to noon on the day before.
        /// </summary>
        private void BtnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            MyDatePicker.Value = m_currentTime - m_vAllTimeRange[(int)m_timeLevel];
        }

        private void BtnNextPage_Click(object sender, RoutedEventArgs e)
        {
            MyDatePicker.Value =  m_currentTime + m_vAllTimeRange[(int)m_timeLevel];
        }

        /// <summary>
        /// Binds the level list to the combo box by its Level property and selects the current
        /// level before setting the picker date, so RefreshPickTime finds a selection.
        /// </summary>
        private void ShowHistoryLevel()
        {
            cbSelectHistoryLevel.ItemsSource = m_vAllQueryLevel;
            cbSelectHistoryLevel.SelectedValuePath = "Level";
            cbSelectHistoryLevel.SelectedValue = m_timeLevel;
            MyDatePicker.Value = m_currentTime;

            PickDateGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Both charts take the full width; after 20 units are reserved, the height is split 5/17
        /// and 12/17, e.g. 360 gives 340, then 100 for current and 240 for capacity.
        /// </summary>
        private void CapacityGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CurrentChart.Width = e.NewSize.Width;
            CapacityChart.Width = e.NewSize.Width;

            double avail_height = Math.Max(0, e.NewSize.Height - 20);
            CurrentChart.Height = avail_height  * 0.294117647058824;
            CapacityChart.Height = avail_height * 0.705882352941176;
        }

        #endregion picker control

        #region refresh time and controller

        /// <summary>
        /// Does nothing while the picker is empty; otherwise it takes the date and the level from
        /// the controls and runs a new history query on cleared data.
        /// </summary>
        private void RefreshPickTime()
        {
            if (MyDatePicker.Value.HasValue)
            {
                ClearDataSource();

                m_currentTime = MyDatePicker.Value.Value;
                // SelectedValue is unboxed to QueryTimeLevel, so the combo box must have a
                // selection when this runs.
                m_timeLevel = (QueryTimeLevel)cbSelectHistoryLevel.SelectedValue;

                RefreshHistoryChart();
            }
        }

        private void ResetDatePicker()
        {
            // Setting the picker to null raises ValueChanged, which returns at once because the
            // value is empty.
            MyDatePicker.Value = null;
            m_pickTime = new DateTime();
        }

        private void MyDatePicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!MyDatePicker.Value.HasValue) return;

            // Setting the same value again does not re-query; after a query m_pickTime holds the
            // date used, so only a different date triggers another one.
            if (m_pickTime != MyDatePicker.Value.Value)
            {
                RefreshPickTime();
                m_pickTime = m_currentTime;
            }
        }

        /// <summary>
        /// A level change re-queries with the picker's current date.
        /// </summary>
        private void cbSelectHistoryLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshPickTime();
        }

        /// <summary>
        /// Exports the battery's readings to an Excel file: with CSV export support a dump task
        /// fetches the history, otherwise a minute-level query for the current span, capped at
        /// 10000 rows, is used.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            if (ManagerWnd.Instance.GetWindow().IsLicenseValid() == false)
            {
                return;
            }

            if (Config.Instance.SupportFeature(NewFeature.ExportCSV))
            {
                DumpBatteryHistoryTask task = new DumpBatteryHistoryTask();
                task.BatteryID = m_info.BatteryID;
                task.TaskNotify = AfterDumpHistory;
                TaskAgent.Instance.Add(task);
            }
            else
            {
                QueryBatteryHistoryTask task = new QueryBatteryHistoryTask();
                task.BatteryID = m_info.BatteryID;
                task.TaskNotify = AfterDownloadExportHistory;
                task.TargetDate = m_currentTime;
                task.Level = QueryTimeLevel.Minute;
                task.Range = m_vAllTimeRange[(int)m_timeLevel];
                task.Limit = 10000;
                TaskAgent.Instance.Add(task);
            }

            ShowQueryProgress(true);
        }

        /// <summary>
        /// Asks for a file name after the data arrives; cancelling hides the progress overlay and
        /// writes nothing.
        /// </summary>
        private void AfterDownloadExportHistory(OTask task)
        {
            QueryBatteryHistoryTask the_task = task as QueryBatteryHistoryTask;
            if (the_task == null) return;

            DateTime now = DateTime.Now;

            // export to excel, choose file name
            Microsoft.Win32.SaveFileDialog dia = new Microsoft.Win32.SaveFileDialog();
            dia.FileName = m_info.BatterySN;
            dia.DefaultExt = ".xlsx";
            dia.Filter = "Excel documents (.xlsx)|*.xlsx";

            if (dia.ShowDialog() != true)
            {
                ShowQueryProgress(false);
                return;
            }

            ExcelTableExporter exporter = new ExcelTableExporter();
            exporter.Initial(dia.FileName, "BatteryMonitor");

            if (the_task.vRecentMonitor != null && the_task.vRecentMonitor.Count > 0)
            {
                // Each reading becomes one row from 0, with columns keyed by string IDs and given
                // a unit, and the log time converted to local time.
                int rowIndex = 0;
                foreach (BatteryMonitor monitor in the_task.vRecentMonitor)
                {
                    exporter.AddData(rowIndex, "IDS_TABLE_LAST_REPORT", monitor.LogTime.ToLocalTime());
                    exporter.AddData(rowIndex, "IDS_TABLE_REMAIN_CAPACITY", "mA", monitor.RemainCapacityInmAh);
                    exporter.AddData(rowIndex, "IDS_TABLE_CAPACITY", "%", monitor.Capacity);
                    exporter.AddData(rowIndex, "IDS_TABLE_VOLTAGE", "V", monitor.Voltage);
                    exporter.AddData(rowIndex, "IDS_TABLE_CURRENT", "mA", monitor.Current);
                    exporter.AddData(rowIndex, "IDS_TABLE_TEMPERATURE", "℃", monitor.Temperature);

                    rowIndex++;
                }
            }
            // The file is saved even when no readings came back, so the result can be a sheet with
            // no data rows.
            exporter.Save();

            ShowQueryProgress(false);
        }

        /// <summary>
        /// Same save flow as AfterDownloadExportHistory, but it reads the dump task's
        /// vHistoryMonitor list.
        /// </summary>
        private void AfterDumpHistory(OTask task)
        {
            DumpBatteryHistoryTask the_task = task as DumpBatteryHistoryTask;
            if (the_task == null) return;

            DateTime now = DateTime.Now;

            // export to excel, choose file name
            Microsoft.Win32.SaveFileDialog dia = new Microsoft.Win32.SaveFileDialog();
            dia.FileName = m_info.BatterySN;
            dia.DefaultExt = ".xlsx";
            dia.Filter = "Excel documents (.xlsx)|*.xlsx";

            if (dia.ShowDialog() != true)
            {
                ShowQueryProgress(false);
                return;
            }

            ExcelTableExporter exporter = new ExcelTableExporter();
            exporter.Initial(dia.FileName, "BatteryMonitor");

            if (the_task.vHistoryMonitor != null && the_task.vHistoryMonitor.Count > 0)
            {
                int rowIndex = 0;
                foreach (BatteryMonitor monitor in the_task.vHistoryMonitor)
                {
                    exporter.AddData(rowIndex, "IDS_TABLE_LAST_REPORT", monitor.LogTime.ToLocalTime());
                    exporter.AddData(rowIndex, "IDS_TABLE_REMAIN_CAPACITY", "mAh", monitor.RemainCapacityInmAh);
                    exporter.AddData(rowIndex, "IDS_TABLE_CAPACITY", "%", monitor.Capacity);
                    exporter.AddData(rowIndex, "IDS_TABLE_VOLTAGE", "V", monitor.Voltage );
                    exporter.AddData(rowIndex, "IDS_TABLE_CURRENT", "mA", monitor.Current);
                    exporter.AddData(rowIndex, "IDS_TABLE_TEMPERATURE", "℃", monitor.Temperature);

                    rowIndex++;
                }
            }
            // As in the other export, the file is written even with no rows, and the overlay is
            // hidden after saving.
            exporter.Save();

            ShowQueryProgress(false);
        }
        #endregion refresh time and controller

    }
}
