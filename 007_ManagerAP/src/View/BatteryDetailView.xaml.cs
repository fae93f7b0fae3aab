/*
 * Shows one battery's detail: a table row, live charts (capacity, temperature and voltage on one
 * chart, current on another), history charts and a cycle chart. SetupBattery must be called first:
 * it refreshes the table and queues a recent-data query. AfterSetupBattery then plots that batch
 * and starts a DispatcherTimer, whose ticks queue single-reading queries. AfterQueryMonitor plots
 * a reading only when its LogTime is newer than m_lastLogTime. History mode stops the timer and
 * pages through time windows whose length comes from m_vAllTimeRange at the index of m_timeLevel.
 * The two charts mirror each other's zoom, scroll and hover indicator, and Release stops the timer
 * and sets it to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using valderen;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using Visifire.Charts;

namespace ManagerAP.View
{
    /// <summary>
    /// BatteryDetailView.xaml 的互動邏輯
    /// </summary>
    public partial class BatteryDetailView : UserControl
    {
        /// <summary>
        /// Polls for live readings once SetupBattery's first query has completed; Release sets it
        /// to null, which is why later code checks for null before using it.
        /// </summary>
        DispatcherTimer m_PowerTime = new DispatcherTimer();

        /// <summary>
        /// LogTime of the newest plotted live reading, used as the cutoff below which polled
        /// readings are ignored; it stays unchanged when the recent batch is empty.
        /// </summary>
        DateTime m_lastLogTime;
        /// <summary>
        /// Battery being shown; null until SetupBattery, and the timer and history queries
        /// dereference it.
        /// </summary>
        BatteryInfo m_info = null;

        /// <summary>
        /// Items for the history-level combo box; their Name values stay empty until
        /// OnChangeLanguage fills them.
        /// </summary>
        List<ManagerAP.Task.HistoryChartLevel> m_vAllQueryLevel = new List<ManagerAP.Task.HistoryChartLevel>();
        /// <summary>
        /// History granularity; its integer value indexes m_vAllTimeRange.
        /// </summary>
        QueryTimeLevel m_timeLevel = QueryTimeLevel.Hour;
        /// <summary>
        /// Start of the history window; SetupBattery truncates it to the hour of the last report,
        /// and the date picker or paging buttons replace it.
        /// </summary>
        DateTime m_currentTime = DateTime.Now;

        /// <summary>
        /// Window length for each level, indexed by (int)m_timeLevel, so the entry order must
        /// follow the enum's numeric values: zero, 2 hours, 6 hours, then 2 days 12 hours.
        /// </summary>
        List<TimeSpan> m_vAllTimeRange = new List<TimeSpan>();

        public BatteryDetailView()
        {
            InitializeComponent();

            // Each CapacityChart series is bound by its ChartSource index, so the series order in
            // the markup must match that enum; current values go to CurrentChart's only series
            // instead.
            CapacityDataSource = new DataPointCollection();
            CapacityChart.Series[(int)ChartSource.Capacity].DataPoints = CapacityDataSource;
            TempDataSource = new DataPointCollection();
            CapacityChart.Series[(int)ChartSource.Temperature].DataPoints = TempDataSource;
            VoltageDataSource = new DataPointCollection();
            CapacityChart.Series[(int)ChartSource.Voltage].DataPoints = VoltageDataSource;

            CurrentDataSource = new DataPointCollection();
            CurrentChart.Series[0].DataPoints = CurrentDataSource;

            // Zoom and scroll on either X axis are copied to the other chart so both show the same
            // time range.
            CapacityChart.AxesX[0].OnZoom += CapacityChart_OnZoom;
            CurrentChart.AxesX[0].OnZoom += CurrentChart_OnZoom;
            
            CapacityChart.AxesX[0].Scroll += CapacityChart_Scroll;
            CurrentChart.AxesX[0].Scroll += CurrentChart_Scroll;

            // Hovering over one plot area draws the indicator on the other chart.
            CapacityChart.PlotArea.MouseMove += CapacityArea_MouseMove;
	        CapacityChart.PlotArea.MouseLeave += CapacityArea_MouseLeave;

            CurrentChart.PlotArea.MouseMove += CurrentArea_MouseMove;
            CurrentChart.PlotArea.MouseLeave += CurrentArea_MouseLeave;

            m_PowerTime.Tick += power_check_Tick;
            // The config value is read once, as seconds: a QueryInterval of 5 gives a tick every 5
            // seconds.
            m_PowerTime.Interval = new TimeSpan(0, 0, valderen.Dravonix.Config.Instance.Data.QueryInterval);

            m_vAllQueryLevel.Add(new ManagerAP.Task.HistoryChartLevel { Name = "", Level = QueryTimeLevel.Minute });
            m_vAllQueryLevel.Add(new ManagerAP.Task.HistoryChartLevel { Name = "", Level = QueryTimeLevel.Hour });
            m_vAllQueryLevel.Add(new ManagerAP.Task.HistoryChartLevel { Name = "", Level = QueryTimeLevel.Day });

            m_vAllTimeRange.Add(new TimeSpan());
            m_vAllTimeRange.Add(new TimeSpan(2, 0, 0));
            m_vAllTimeRange.Add(new TimeSpan(6, 0, 0));
            m_vAllTimeRange.Add(new TimeSpan(2, 12, 0, 0));

            // 語系變更事件
            LanguagePack.LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }


        /// <summary>
        /// 變更語系的function，將所有介面語系變更
        /// </summary>
        /// <param name="ChangeEvent"></param>
        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            // Series names come from the language pack, and the legend is then replaced with a new
            // one that has its shadow disabled.
            CapacityChart.Series[(int)ChartSource.Capacity].Name = ChangeEvent.Link.LS("IDS_TABLE_CAPACITY");
            CapacityChart.Series[(int)ChartSource.Temperature].Name = ChangeEvent.Link.LS("IDS_TABLE_TEMPERATURE");
            CapacityChart.Series[(int)ChartSource.Voltage].Name = ChangeEvent.Link.LS("IDS_TABLE_VOLTAGE");

            CapacityChart.Legends.Clear();
            Legend legend = new Visifire.Charts.Legend();
            legend.ShadowEnabled = false;
            CapacityChart.Legends.Add(legend);


            // The table is refreshed only once a battery has been set.
            if (m_info != null)
            {
                List<BatteryInfo> vList = new List<BatteryInfo>();
                vList.Add(m_info);

                BatteryTable.RefreshBattery(vList, FunctionScope.ManagerAP);
            }

            tbChartOption.Text = ChangeEvent.Link.LS("IDS_CHART_OPTION");

            ChkCapacity.Content = ChangeEvent.Link.LS("IDS_TABLE_CAPACITY");
            ChkTemp.Content = ChangeEvent.Link.LS("IDS_TABLE_TEMPERATURE");
            ChkVoltage.Content = ChangeEvent.Link.LS("IDS_TABLE_VOLTAGE");

            rbLatest.Content = ChangeEvent.Link.LS("IDS_BUTTON_LATEST");
            rbHistory.Content = ChangeEvent.Link.LS("IDS_BUTTON_HISTORY");
            rbCycle.Content = ChangeEvent.Link.LS("IDS_TABLE_CYCLE");

            // Combo items are renamed in place; BtnChangeTime_Click binds this same list.
            foreach (ManagerAP.Task.HistoryChartLevel item in m_vAllQueryLevel)
            {
                switch (item.Level)
                {
                    case QueryTimeLevel.Minute:
                        item.Name = ChangeEvent.Link.LS("IDS_REMAIN_MINUTE");
                        break;
                    case QueryTimeLevel.Hour:
                        item.Name = ChangeEvent.Link.LS("IDS_REMAIN_HOUR");
                        break;
                    case QueryTimeLevel.Day:
                        item.Name = ChangeEvent.Link.LS("IDS_DURATION_DAY");
                        break;
                }                
            }

            BtnPickNewDateOK.Content = ChangeEvent.Link.LS("IDS_BUTTON_OK");
            BtnPickNewDateCancel.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");

        }

        /// <summary>
        /// 公開function 讓其他地方可以呼叫進入此頁面
        /// </summary>
        /// <param name="info"></param>
        public void SetupBattery(BatteryInfo info)
        {
            m_info = info;

            // 設定表格上方資訊 並且開啟query relative information timer
            List<BatteryInfo> vBatteries = new List<BatteryInfo>();
            vBatteries.Add(info);
            BatteryTable.RefreshBattery(vBatteries, FunctionScope.ManagerAP);


            // Converted to local time and cut to the hour, so a last report at 14:37:12 local
            // gives a window starting at 14:00:00.
            DateTime  lastTime = m_info.LastReportTime.ToLocalTime();
            m_currentTime = new DateTime(lastTime.Year, lastTime.Month, lastTime.Day, lastTime.Hour, 0, 0);

            // 查詢該時間內最近的資料供顯示
            QueryBatteryInfoTask task = new QueryBatteryInfoTask();
            task.BatteryID = m_info.BatteryID;
            task.QueryRecent = true;
            task.TaskNotify = AfterSetupBattery;
            valderen.Dravonix.Task.TaskAgent.Instance.Add(task);
        }


        private void AfterSetupBattery(OTask task)
        {
            QueryBatteryInfoTask qbiTask = task as QueryBatteryInfoTask;
            if (qbiTask == null) return;

            // Readings are plotted in list order, and the LogTime of the last one becomes the
            // cutoff for live updates.
            if (qbiTask.vRecentMonitor != null
              && qbiTask.vRecentMonitor.Count > 0)
            {
                foreach (BatteryMonitor monitor in qbiTask.vRecentMonitor)
                {
                    UpdateCapacityData(monitor);
                }

                BatteryMonitor last = qbiTask.vRecentMonitor.Last();
                m_lastLogTime = last.LogTime;
            }

            // After Release the timer is null, so a query that finishes later does not restart
            // polling.
            if (m_PowerTime != null)
            {
                m_PowerTime.Start();
            }
        }


        /// <summary>
        /// timer used for query real-time monitor
        /// </summary>
        private void power_check_Tick(object sender, EventArgs e)
        {
            // QueryRecent=false returns only LastMonitor and Info, which AfterQueryMonitor reads.
            QueryBatteryInfoTask task = new QueryBatteryInfoTask();
            task.BatteryID = m_info.BatteryID;
            task.QueryRecent = false;
            task.TaskNotify = AfterQueryMonitor;

            TaskAgent.Instance.Add(task);
        }


        private void AfterQueryMonitor(OTask task)
        {
            QueryBatteryInfoTask qbiTask = task as QueryBatteryInfoTask;
            if (qbiTask == null) return;

            // Only a strictly newer reading is plotted, so repeated polls that return the same
            // reading add nothing.
            if (qbiTask.LastMonitor != null
                && qbiTask.LastMonitor.LogTime > m_lastLogTime)
            {
                UpdateCapacityData(qbiTask.LastMonitor);

                // The table row is refreshed only for a registered battery, after the new reading
                // is copied onto Info so the row shows it.
                if (qbiTask.Info != null
                    && qbiTask.Info.IsRegistered() == true)
                {
                    qbiTask.Info.LastMonitor = qbiTask.LastMonitor;

                    // 只要更新battery的資料就好
                    List<BatteryInfo> vList = new List<BatteryInfo>();
                    vList.Add(qbiTask.Info);
                    BatteryTable.RefreshBattery(vList, FunctionScope.ManagerAP);
                }


                // The cutoff advances whether or not the table was refreshed.
                m_lastLogTime = qbiTask.LastMonitor.LogTime;
            }
        }

        /// <summary>
        /// 當回到總表時，會呼叫此function來釋放變數以及停止timer
        /// timer停止的話，發送query command的動作就會停掉
        /// </summary>
        public void Release()
        {
            BatteryTable.Release();

            // Nulling the timer makes AfterSetupBattery and rbChangeMode_Click skip it from now
            // on.
            m_PowerTime.Stop();
            m_PowerTime = null;

            // 清空資料導致圖表更新到第一格(最左)
            CapacityDataSource.Clear();
            TempDataSource.Clear();
            CurrentDataSource.Clear();
            VoltageDataSource.Clear();
            // This removes CurrentChart's series, which are bound only in the constructor.
            CurrentChart.Series.Clear();

            MyCycleChart.Release();
        }

        #region Update charts

        // 圖表查到資料統一處理function
        // 200筆資料，10個切割
        private void UpdateCapacityData(BatteryMonitor monitor, int Limit = 200)
        {
            // The four collections are always added to together, so they stay the same length and
            // are trimmed together; with Limit 200, a count of 201 drops the oldest point before
            // the add, so the count stays at 201.
            if (CapacityDataSource.Count > Limit)
            {
                CapacityDataSource.RemoveAt(0);
                TempDataSource.RemoveAt(0);
                CurrentDataSource.RemoveAt(0);
                VoltageDataSource.RemoveAt(0);
            }

            // The label interval uses the count from before the add: 120 points gives a label
            // every 12 points, and 50 or fewer uses a fixed 8.
            if (CapacityDataSource.Count > 50)
            {
                CapacityChart.AxesX[0].Interval = CapacityDataSource.Count / 10;
                CurrentChart.AxesX[0].Interval = CurrentDataSource.Count / 10;
            }
            else
            {
                CapacityChart.AxesX[0].Interval = 8;
                CurrentChart.AxesX[0].Interval = 8;
            }

            // 做圖表的時間格式
            DateTime curTime = monitor.LogTime.ToLocalTime();
            // The label has no date and no zero padding, so 09:05:03 shows as "9:5:3".
            string ctime = curTime.Hour.ToString() + ":" +
                                curTime.Minute.ToString() + ":" +
                                curTime.Second.ToString();

            CapacityDataSource.Add(new DataPoint { AxisXLabel = ctime, YValue = monitor.Capacity });
            TempDataSource.Add(new DataPoint { AxisXLabel = ctime, YValue = monitor.Temperature });
            CurrentDataSource.Add(new DataPoint { AxisXLabel = ctime, YValue = monitor.Current });
            VoltageDataSource.Add(new DataPoint { AxisXLabel = ctime, YValue = monitor.Voltage });
        }

        // 控制各項資料顯示與否
        private void ChkChartOption_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            if (chk == null) return;
            // Stops the last visible series from being hidden: the box's state has already
            // flipped, so if 3 boxes exist and all 3 now read unchecked, the clicked one is
            // checked again.
            if (chk.IsChecked == false)
            {
                int iUncheckedCount = 0;
                int iControlCount = 0;

                foreach (object item in ChartOptionGrid.Children)
                {
                    CheckBox chkBox = item as CheckBox;
                    if (chkBox != null)
                    {
                        ++iControlCount;

                        if (chkBox.IsChecked == false)
                        {
                            ++iUncheckedCount;
                        }
                    }
                }

                // 全部都沒選的話，保留目前這個不取消
                if (iUncheckedCount == iControlCount)
                {
                    chk.IsChecked = true;
                    return;
                }
            }

            // Maps the clicked box to its CapacityChart series index; any other sender leaves -1
            // and nothing is toggled.
            int index = -1;
            if (chk == ChkCapacity)
                index = (int)ChartSource.Capacity;
            else if (chk == ChkTemp)
                index = (int)ChartSource.Temperature;
            else if (chk == ChkCurrent)
                index = (int)ChartSource.Current;
            else if (chk == ChkVoltage)
                index = (int)ChartSource.Voltage;

            if (index >= 0)
                CapacityChart.Series[index].Enabled = (chk.IsChecked == true);
        }
                

        /// <summary>
        /// The values are the series indices used on CapacityChart.
        /// </summary>
        private enum ChartSource : int
        {
            Capacity = 0,
            Temperature = 1,
            Voltage = 2,
            Current = 3
        };

        #region Properties

        /// <summary>
        /// Bound to chart series in the constructor; they are cleared rather than replaced so that
        /// binding is kept.
        /// </summary>
        private DataPointCollection CapacityDataSource { get; set; }
        private DataPointCollection TempDataSource { get; set; }
        private DataPointCollection CurrentDataSource { get; set; }
        private DataPointCollection VoltageDataSource { get; set; }

        #endregion

        #endregion


        #region Event handler

        // 即時資料的圖表同時縮放
        private void CapacityChart_Scroll(object sender, AxisScrollEventArgs e)
        {
            // The sender is the chart's X axis, and its scroll offset is copied to the other
            // chart.
            Axis axis = sender as Axis;
            CurrentChart.AxesX[0].ScrollBarOffset = axis.ScrollBarOffset;
        }

        private void CurrentChart_Scroll(object sender, AxisScrollEventArgs e)
        {
            Axis axis = sender as Axis;
            CapacityChart.AxesX[0].ScrollBarOffset = axis.ScrollBarOffset;
        }

        /// <summary>
        /// Copies the zoomed range and the scroll offset so both charts show the same points.
        /// </summary>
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
        /// The indicator is drawn at the same X and Y values on the other chart.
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

        // 切換即時資料、歷史資料或循環圖表
        private void rbChangeMode_Click(object sender, RoutedEventArgs e)
        {
            // Both history panels are hidden first; each mode then shows only what it needs.
            ChangeHistoryPanel.Visibility = Visibility.Hidden;
            PickDateGrid.Visibility = Visibility.Hidden;

            // Cycle mode returns before the timer code below, leaving the timer as it is.
            if (rbCycle.IsChecked == true)
            {
                CapacityGrid.Visibility = Visibility.Hidden;
                MyCycleChart.Visibility = Visibility.Visible;

                if (m_info != null)
                {
                    MyCycleChart.SetupBattery(m_info.BatteryID);
                }

                return;
            }
            else
            {
                CapacityGrid.Visibility = Visibility.Visible;
                MyCycleChart.Visibility = Visibility.Hidden;

                // Clearing here means the new mode starts with empty live/history charts.
                ClearDataSource();                
            }



            // 查詢最近上傳資訊 方便讓使用者知道
            if (rbLatest.IsChecked == true)
            {
                // Reloads the recent batch, resets m_currentTime to the last report hour and, once
                // the query completes, restarts the timer.
                SetupBattery(m_info);
            }
            else if (rbHistory.IsChecked == true)
            {                
                // Polling stops so live readings don't mix into the history chart.
                if (m_PowerTime != null)
                {
                    m_PowerTime.Stop();
                }

                ChangeHistoryPanel.Visibility = Visibility.Visible;
                PickDateGrid.Visibility = Visibility.Hidden;

                RefreshHistoryChart();
            }
            
        }       

        private void ClearDataSource()
        {
            CapacityDataSource.Clear();
            TempDataSource.Clear();
            CurrentDataSource.Clear();
            VoltageDataSource.Clear();
        }

        // Query history monitor
        private void AfterQueryHistory(OTask task)
        {
            // History points are plotted with a 500 limit, so up to 501 points are kept instead of
            // 201.
            ManagerAP.Task.QueryBatteryHistoryTask bhTask = task as ManagerAP.Task.QueryBatteryHistoryTask;
            if (bhTask == null) return;

            if (bhTask.vRecentMonitor != null
              && bhTask.vRecentMonitor.Count > 0)
            {
                foreach (BatteryMonitor monitor in bhTask.vRecentMonitor)
                {
                    UpdateCapacityData(monitor, 500);
                }                
            }
        }

        #endregion  

        #region Pick New date

        #region Handler
        private void BtnPickNewDateOK_Click(object sender, RoutedEventArgs e)
        {
            ClearDataSource();

            // The date is changed only if the picker has a value; the level is read as a
            // QueryTimeLevel because BtnChangeTime_Click set SelectedValuePath to "Level".
            if (MyDatePicker.Value.HasValue)
                m_currentTime = MyDatePicker.Value.Value;
            m_timeLevel = (QueryTimeLevel)cbSelectHistoryLevel.SelectedValue;

            RefreshHistoryChart();

            PickDateGrid.Visibility = Visibility.Hidden;
        }

      
        private void BtnPickNewDateCancel_Click(object sender, RoutedEventArgs e)
        {
            PickDateGrid.Visibility = Visibility.Hidden;
        }

        #endregion

        private void RefreshHistoryChart()
        {
            // The button shows the window start; the task gets the level and its matching span
            // from m_vAllTimeRange.
            BtnChangeTime.Content = m_currentTime.ToString();
            ManagerAP.Task.QueryBatteryHistoryTask task = new ManagerAP.Task.QueryBatteryHistoryTask();
            task.BatteryID = m_info.BatteryID;
            task.TaskNotify = AfterQueryHistory;
            task.TargetDate = m_currentTime;
            task.Level = m_timeLevel;
            task.Range = m_vAllTimeRange[(int)m_timeLevel];

            TaskAgent.Instance.Add(task);

        }

        private void BtnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            ClearDataSource();

            // Moves back by one window length: with a 6-hour span, a window at 14:00 moves to
            // 08:00.
            TimeSpan timeDiff = new TimeSpan(m_vAllTimeRange[(int)m_timeLevel].Ticks);
            m_currentTime -= timeDiff;

            RefreshHistoryChart();            
        }

        private void BtnNextPage_Click(object sender, RoutedEventArgs e)
        {
            ClearDataSource();

            // Moves forward by one window length, the same way BtnPrevPage_Click moves back.
            TimeSpan timeDiff = new TimeSpan(m_vAllTimeRange[(int)m_timeLevel].Ticks);
            m_currentTime += timeDiff;
            RefreshHistoryChart();
        }

        private void BtnChangeTime_Click(object sender, RoutedEventArgs e)
        {
            // The combo box is rebound on each open, so it shows the current translated names and
            // preselects the current level.
            cbSelectHistoryLevel.ItemsSource = m_vAllQueryLevel;
            cbSelectHistoryLevel.SelectedValuePath = "Level";
            cbSelectHistoryLevel.SelectedValue = m_timeLevel;

            MyDatePicker.Value = m_currentTime;

            PickDateGrid.Visibility = Visibility.Visible;
        }

        #endregion

    }
}
