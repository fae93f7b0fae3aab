/*
 * Shows one computer's details, live and historical monitor charts, logs and a remote desktop tab.
 * SetupComputer is the entry point: it fills the detail table and queues a recent-data query, and
 * AfterSetupComputer then plots that data and starts the polling timer. Each timer tick queues a
 * single-sample query, and AfterQueryMonitor appends the sample only if it is newer than the last
 * one plotted. In history mode the timer is stopped, and changing the date picker or the level
 * combo reloads the charts through RefreshPickTime, RefreshHistoryChart and AfterQueryHistory.
 * Release stops the timer and empties every chart series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using valderen.Dravonix;
using Visifire.Charts;
using ManagerAP.Model;
using ManagerAP.Task;
using valderen.Dravonix.Task;

namespace ManagerAP.View
{
    /// <summary>
    /// Interaction logic for ComputerTabView.xaml
    /// </summary>
    public partial class ComputerTabView : UserControl
    {
        /// <summary>
        /// Polling timer for live mode. It is started only after the first recent query completes,
        /// stopped in history mode, and set to null by Release.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_PowerTime = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Each value is used as an index into CapacityChart.Series, so the numbers must match the
        /// order of the series in that chart.
        /// </summary>
        private enum ChartSource
        {
            Capacity = 0,
            CpuUsage = 1,
            WLanSignal = 2
        }        

        /// <summary>
        /// Backing collections for the three CapacityChart series. They are trimmed and appended
        /// together, so they always hold the same number of points.
        /// </summary>
        private DataPointCollection CapacityDataSource { get; set; }
        private DataPointCollection CpuUsageDataSource { get; set; }
        private DataPointCollection WLanSignalDataSource { get; set; }
        /// <summary>
        /// Wraps the four series of SpeedChart. SpeedChart is passed to it by ref on every call.
        /// </summary>
        private SpeedUnitConversion SpeedData { get; set; }

        //History log query
        private List<HistoryChartLevel> m_vAllQueryLevel = new List<HistoryChartLevel>();
        /// <summary>
        /// Current history level. It also indexes m_vAllTimeRange, so its integer value must be a
        /// valid index into that list.
        /// </summary>
        private QueryTimeLevel m_timeLevel = QueryTimeLevel.Day;
        /// <summary>
        /// Paging step for each history level, looked up as m_vAllTimeRange[(int)level] by
        /// RefreshHistoryChart and the previous and next buttons.
        /// </summary>
        private List<TimeSpan> m_vAllTimeRange = new List<TimeSpan>();
        /// <summary>
        /// Last date-picker value that triggered a history load. It stops MyDatePicker_ValueChanged
        /// from reloading the same time twice.
        /// </summary>
        private DateTime m_pickTime;
        /// <summary>
        /// Brush for the date labels drawn on history points around noon.
        /// </summary>
        private System.Windows.Media.Brush m_LabelDateColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(29, 141, 46));

        /// <summary>
        /// Computer being shown. It is null until SetupComputer runs, and OnChangeLanguage checks
        /// for that.
        /// </summary>
        private ComputerInfo m_info;
        /// <summary>
        /// LogTime of the newest plotted sample. Live samples at or before it are dropped.
        /// </summary>
        private DateTime m_lastLogTime;
        /// <summary>
        /// Target time of the history query. A value with zero ticks means it has not been set yet.
        /// </summary>
        private DateTime m_currentTime;
	
		public ComputerTabView()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
            this.CapacityDataSource = new DataPointCollection();
            // Binds each series to its own collection, so later Add and RemoveAt calls on these
            // collections redraw the chart directly.
            this.CapacityChart.Series[(int)ChartSource.Capacity].DataPoints = this.CapacityDataSource;

            this.CpuUsageDataSource = new DataPointCollection();
            this.CapacityChart.Series[(int)ChartSource.CpuUsage].DataPoints = this.CpuUsageDataSource;

            this.WLanSignalDataSource = new DataPointCollection();
            this.CapacityChart.Series[(int)ChartSource.WLanSignal].DataPoints = this.WLanSignalDataSource;

            this.SpeedData = new SpeedUnitConversion();
            // Links the speed helper to SpeedChart before any points are added.
            this.SpeedData.reference(ref this.SpeedChart);

            //Timer Init
            this.m_PowerTime.Tick +=new EventHandler(power_check_Tick);
            // The config value is read as whole seconds: a QueryInterval of 30 gives a tick every
            // 30 seconds.
            this.m_PowerTime.Interval = new TimeSpan(0,0,Config.Instance.Data.QueryInterval);

            //Initial history query duration setting
            this.m_vAllQueryLevel.Add(new HistoryChartLevel { Name = "", Level = QueryTimeLevel.Day });
            this.m_vAllQueryLevel.Add(new HistoryChartLevel { Name = "", Level = QueryTimeLevel.ThreeDay });
            this.m_vAllQueryLevel.Add(new HistoryChartLevel { Name = "", Level = QueryTimeLevel.FiveDay });

            // The entries are ordered so that the integer value of QueryTimeLevel selects the
            // matching paging step.
            this.m_vAllTimeRange.Add(new TimeSpan());
            this.m_vAllTimeRange.Add(new TimeSpan(2, 0, 0));//Hour2
            this.m_vAllTimeRange.Add(new TimeSpan(6, 0, 0));//Hour6
            this.m_vAllTimeRange.Add(new TimeSpan(1, 0, 0, 0));//day1
            this.m_vAllTimeRange.Add(new TimeSpan(3, 0, 0, 0));//day3
            this.m_vAllTimeRange.Add(new TimeSpan(5, 0, 0, 0));//day5

            //Initial connect to LanguageChange Event System
            LanguagePack.LangManager.Instance.AddLanguageEvent(this.OnChangeLanguage);

            // Sets fixed column widths for the detail table.
            this.ComputerTable.SetColumnWidth(180, 220);

            // The "d" format shows only the short date in the picker, although its value still
            // carries a time of day.
            this.MyDatePicker.Format = Xceed.Wpf.Toolkit.DateTimeFormat.Custom;
            this.MyDatePicker.FormatString = "d";

            // History mode cannot be chosen when the config does not support the by-day history
            // query.
            if (!Config.Instance.SupportFeature(NewFeature.QueryHistoryByDays))
            {
                this.rbHistory.IsEnabled = false;
            }

            // The remote desktop tab is made visible only in advanced mode.
            if (Config.Instance.Data.ShowAdvanceMode)
            {
                this.RDPTab.Visibility = Visibility.Visible;
            }
        }

        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            // Series names come from the language pack. The ChartSource indexes tie each name to
            // its series.
            this.CapacityChart.Series[(int)ChartSource.Capacity].Name = ChangeEvent.Link.LS("IDS_TABLE_CAPACITY");
            this.CapacityChart.Series[(int)ChartSource.CpuUsage].Name = ChangeEvent.Link.LS("IDS_TABLE_CPUUSAGE");
            this.CapacityChart.Series[(int)ChartSource.WLanSignal].Name = ChangeEvent.Link.LS("IDS_TABLE_WIFI_SIGNAL");
            this.SpeedData.ChangeLanguage(ref this.SpeedChart, ChangeEvent);

            // Old legends are removed and one shared, shadowless legend is added to both charts.
            this.CapacityChart.Legends.Clear();
            this.SpeedChart.Legends.Clear();
            Legend capacitylegend = new Legend() { ShadowEnabled = false };
            this.CapacityChart.Legends.Add(capacitylegend);
            this.SpeedChart.Legends.Add(capacitylegend);

            // Language events can arrive before SetupComputer has run, so the detail table is
            // refreshed only once a computer is set.
            if (this.m_info != null)
            {
                UpdateComputerDetail(this.m_info);
            }

            //chart option **********************************
            this.tbChartOption.Text = ChangeEvent.Link.LS("IDS_CHART_OPTION");
            this.ChkCapacity.Content = ChangeEvent.Link.LS("IDS_TABLE_CAPACITY");
            this.ChkCpuUsage.Content = ChangeEvent.Link.LS("IDS_TABLE_CPUUSAGE");
            this.ChkWLanSignal.Content = ChangeEvent.Link.LS("IDS_TABLE_WIFI_SIGNAL");

            //mode option************************************
            this.rbLatest.Content = ChangeEvent.Link.LS("IDS_BUTTON_LATEST");
            this.rbHistory.Content = ChangeEvent.Link.LS("IDS_BUTTON_HISTORY");

            this.ChkNetwork.Content = ChangeEvent.Link.LS("IDS_TABLE_NETWORK_SPEED");
            this.ChkHardDisk.Content = ChangeEvent.Link.LS("IDS_TABLE_DISK");

            this.SpeedChart.AxesY[0].Title = ChangeEvent.Link.LS("IDS_TABLE_DISK");
            this.SpeedChart.AxesY[1].Title = ChangeEvent.Link.LS("IDS_TABLE_NETWORK_SPEED");

            //history mode
            string cDay = ChangeEvent.Link.LS("IDS_DURATION_DAY");
            // The level entries are created with empty names. This loop gives them their display
            // text, such as "3 " followed by the localized word for day.
            foreach (HistoryChartLevel item in this.m_vAllQueryLevel)
            {
                switch (item.Level)
                {
                    case QueryTimeLevel.Day:
                        item.Name = "1 " + cDay;
                        break;
                    case QueryTimeLevel.ThreeDay:
                        item.Name = "3 " + cDay;
                        break;
                    case QueryTimeLevel.FiveDay:
                        item.Name = "5 " + cDay;
                        break;
                }
            }

            //Tab Header
            this.DetailTab.Header = ChangeEvent.Link.LS("IDS_SETTING_INFO");
            this.ChartTab.Header = ChangeEvent.Link.LS("IDS_SETTING_CHART");
            this.LogTab.Header = ChangeEvent.Link.LS("IDS_SETTING_LOG");
            this.RDPTab.Header = ChangeEvent.Link.LS("IDS_DLG_REMOTE_DESKTOP");
        }

		/// <summary>
		/// Shows the progress bar and queues a recent-data query, returning the computer name. It
		/// is also called again when switching back to live mode.
		/// </summary>
		public String SetupComputer(ComputerInfo info)
		{
            this.m_info = info;
            this.UpdateComputerDetail(info);

            //----- Query Chart---------
            DateTime localReport = m_info.LastReportTime.ToLocalTime();
            // The history target is set once, to noon local time on the day of the last report. A
            // report at 08:15 gives 12:00 of that same day.
            if (this.m_currentTime.Ticks == 0)
            {
                this.m_currentTime = new DateTime(localReport.Year, localReport.Month, localReport.Day, 12, 0, 0);
            }

            QueryComputerInfoTask task = new QueryComputerInfoTask();
            task.ComputerID = this.m_info.ComputerID;
            task.QueryRecent = true;
            task.TaskNotify = AfterSetupComputer;
            TaskAgent.Instance.Add(task);

            ShowQueryProgress(true);

            //--------Query Log--------
            if (info.GetClientType() == ProtocolType.MQTT)
            {
                // MQTT clients have no log, so the log tab is hidden rather than set up.
                this.LogTab.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Non-MQTT clients hand the computer to the log control.
                LogControl.SetupComputer(info);
            }

            //--------Remote Desktop--------
            RDPClient.Initial(info);
            // Remote desktop is initialised for every client type before the name is returned.
            return m_info.Name;
		}

        /// <summary>
        /// Completion handler for the recent query. It plots every returned sample, then starts the
        /// live polling timer and hides the progress bar.
        /// </summary>
        private void AfterSetupComputer(OTask task)
        {
            QueryComputerInfoTask cResult = task as QueryComputerInfoTask;
            if (cResult == null)
            {
                return;
            }

            // An empty or null result plots nothing and leaves m_lastLogTime unchanged, but
            // polling still starts.
            if (cResult.vRecentMonitor != null && cResult.vRecentMonitor.Count > 0)
            {
                foreach (ComputerMonitor item in cResult.vRecentMonitor)
                {
                    this.UpdateCapacityData(item);
                }

                this.UpdateAxesInterval();

                // The last element of the list is taken as the newest sample, so later live
                // samples are compared against its LogTime.
                ComputerMonitor lastMonitor = cResult.vRecentMonitor.Last();
                this.m_lastLogTime = lastMonitor.LogTime;
            }

            // m_PowerTime is null after Release, so the check keeps a late completion from
            // starting a released timer.
            if (this.m_PowerTime != null)
            {
                this.m_PowerTime.Start();
            }

            ShowQueryProgress(false);
        }

        private void power_check_Tick(object sender, EventArgs e)
        {
            // No query is queued while IsShowActivated returns false. The timer keeps running, so
            // polling resumes when it returns true.
            if (this.m_info.IsShowActivated())
            {
                //--------Query Chart-----
                QueryComputerInfoTask task = new QueryComputerInfoTask();
                // QueryRecent false asks for the latest sample only, which AfterQueryMonitor
                // compares against m_lastLogTime.
                task.ComputerID = this.m_info.ComputerID;
                task.QueryRecent = false;
                task.TaskNotify = AfterQueryMonitor;
                TaskAgent.Instance.Add(task);

                //-------Log-------
                LogControl.CheckDownloadLog();
            }
        }

        private void AfterQueryMonitor(OTask task)
        {
            // History log not refresh 
            if (this.rbHistory.IsChecked == true)
            {
                // Live samples are never appended to a chart that is showing history.
                return;
            }

            QueryComputerInfoTask cResult = task as QueryComputerInfoTask;
            if (cResult == null)
            {
                return;
            }

            // Repeated ticks that return the same sample add nothing, because only a LogTime later
            // than the last plotted one passes.
            if (cResult.LastMonitor != null && cResult.LastMonitor.LogTime > this.m_lastLogTime)
            {
                this.UpdateCapacityData(cResult.LastMonitor);
                this.UpdateAxesInterval();

                // The detail table is refreshed only for registered computers, after storing the
                // new sample on the returned info.
                if (cResult.Info != null && cResult.Info.IsRegistered())
                {
                    cResult.Info.LastMonitor = cResult.LastMonitor;
                    UpdateComputerDetail(cResult.Info);
                }
                m_lastLogTime = cResult.LastMonitor.LogTime;
            }
        }

        /// <summary>
        /// Updates the relation names for the computer, then refreshes its row in the detail table
        /// with the location scope.
        /// </summary>
        private void UpdateComputerDetail(ComputerInfo info)
        {
            RelationTracker.Instance.UpdateRelationName(info);
            this.ComputerTable.RefreshComputer(info,FunctionScope.Location);
        }

        /// <summary>
        /// Appends one sample to all seven series. Limit is 200 for live data and 1000 for history,
        /// and AddDateLabel marks the noon point of each day.
        /// </summary>
        private void UpdateCapacityData(ComputerMonitor monitor,int Limit = 200, bool AddDateLabel = false)
        {
            // At most one point is dropped per call and only when the count exceeds Limit, so with
            // Limit 200 a series holds at most 201 points. Only the capacity count is checked,
            // because the three collections stay the same length.
            if (this.CapacityDataSource.Count > Limit)
            {
                this.CapacityDataSource.RemoveAt(0);
                this.CpuUsageDataSource.RemoveAt(0);
                this.WLanSignalDataSource.RemoveAt(0);
            }

            if (this.SpeedData.Count > Limit)
            {
                this.SpeedData.clearoldest();
            }

            // Log times are converted to local time before labelling, so a sample's X label shows
            // local hours and minutes.
            DateTime cLogTime = monitor.LogTime.ToLocalTime();
            string cLabel = cLogTime.ToString("HH:mm");

            bool bShowDate = false;
            if (AddDateLabel)
            {
                TimeSpan _span = CollectUtil.ConvertHistoryTimeLevel(this.m_timeLevel);
                // Minutes is only the minutes component of the span. With a 10-minute span, a
                // sample at 12:04 gets the date label and one at 12:15 does not.
                if (cLogTime.Hour == 12 && cLogTime.Minute < _span.Minutes)
                {
                    bShowDate = true;
                }
            }

            DataPoint point1 = null, point2 = null;
            if (bShowDate)
            {
                string cDateText = cLogTime.ToString("d");
                // Only the capacity point and the disk-read point carry the date label. The other
                // five points stay plain.
                point1 = new DataPoint() { AxisXLabel = cLabel, YValue = monitor.Capacity, LabelEnabled = true, LabelFontColor = this.m_LabelDateColor, LabelText = cDateText };
                point2 = new DataPoint() { AxisXLabel = cLabel, YValue = monitor.HardDiskReadSpeed, LabelEnabled = true, LabelFontColor = this.m_LabelDateColor, LabelText = cDateText };
            }
            else
            {
                point1 = new DataPoint() { AxisXLabel = cLabel, YValue = monitor.Capacity };
                point2 = new DataPoint() { AxisXLabel = cLabel, YValue = monitor.HardDiskReadSpeed };
            }
            this.CapacityDataSource.Add(point1);
            this.CpuUsageDataSource.Add(new DataPoint() { AxisXLabel = cLabel, YValue = monitor.CpuUsage });
            this.WLanSignalDataSource.Add(new DataPoint() { AxisXLabel = cLabel, YValue = monitor.WLanSignal });

            this.SpeedData.Add(ref this.SpeedChart, ref this.SpeedData.disk_read, point2);
            this.SpeedData.Add(ref this.SpeedChart, ref this.SpeedData.disk_wrt, new DataPoint() { AxisXLabel = cLabel, YValue =  monitor.HardDiskWriteSpeed});
            // Both network speeds are multiplied by 8 before plotting, so a reported 125 is drawn
            // as 1000.
            this.SpeedData.Add(ref this.SpeedChart, ref this.SpeedData.net_up, new DataPoint() { AxisXLabel = cLabel, YValue = monitor.NetworkUpSpeed * 8 });
            this.SpeedData.Add(ref this.SpeedChart, ref this.SpeedData.net_dw, new DataPoint() { AxisXLabel = cLabel, YValue = monitor.NetworkDownSpeed * 8 });  

            // Called after each sample is added, once all four speed points are in place.
            this.SpeedData.SetIntervelOfYValue(ref this.SpeedChart);
            
        }

        /// <summary>
        /// Sets the X-axis label interval of both charts from the mode, the history level and the
        /// number of points.
        /// </summary>
        private void UpdateAxesInterval()
        {    
            int interval = 8;

            //history log
            if (rbHistory.IsChecked == true)
            {
                switch (this.m_timeLevel)
                {
                    case QueryTimeLevel.Day:
                        interval = 40;
                        break;
                    case QueryTimeLevel.ThreeDay:
                    case QueryTimeLevel.FiveDay:
                        interval = 60;
                        break;
                }
            }
            else if (rbLatest.IsChecked == true && this.CapacityDataSource.Count > 50)
            {
                // In live mode the interval grows with the data to keep about ten labels. For
                // example, 120 points give an interval of 12.
                interval = this.CapacityDataSource.Count / 10;
            }
            

            this.CapacityChart.AxesX[0].Interval = interval;
            this.SpeedChart.AxesX[0].Interval = interval;
        }

        /// <summary>
        /// Shows or hides a CapacityChart series, but never lets the user uncheck the last visible
        /// one.
        /// </summary>
        private void ChkChartOption_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cCheck = sender as CheckBox;
            if (cCheck == null)
            {
                return;
            }

            //not allowed to unchecked all
            if (cCheck.IsChecked == false)
            {
                // Click fires after the box has toggled, so the clicked box already counts as
                // unchecked here. If every box in the grid is unchecked, it is checked again and
                // nothing else changes.
                int iTotalCount = 0;
                int iCurrentCount = 0;
                foreach (object cChild in this.ChartOptionGrid.Children)
                {
                    CheckBox cBox = cChild as CheckBox;
                    if (cBox == null)
                    {
                        continue;
                    }

                    iTotalCount++;
                    if (cBox.IsChecked == false)
                    {
                        iCurrentCount++;
                    }
                }
                if (iTotalCount == iCurrentCount)
                {
                    cCheck.IsChecked = true;
                    return;
                }
            }

            int source = -1;
            if (cCheck == this.ChkCapacity)
            {
                source = (int)ChartSource.Capacity;
            }
            else if (cCheck == this.ChkCpuUsage)
            {
                source = (int)ChartSource.CpuUsage;
            }
            else if (cCheck == this.ChkWLanSignal)
            {
                source = (int)ChartSource.WLanSignal;
            }

            // Checkboxes that match no ChartSource leave source at -1 and change no series.
            if (source >= 0)
            {
                this.CapacityChart.Series[source].Enabled = (cCheck.IsChecked == true);
            }
        }

        /// <summary>
        /// Toggles the network series (indexes 2 and 3) or the disk series (indexes 0 and 1) of
        /// SpeedChart as pairs.
        /// </summary>
        private void ChkSpeedCharOption_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cCheck = sender as CheckBox;
            if (cCheck == null)
            {
                return;
            }

            if (cCheck == this.ChkNetwork)
            {
                //net_up, net_dw
                DataSeries net_dw = this.SpeedChart.Series[3];
                // Index 2 is upload and index 3 is download, which matches the order used when
                // points are added.
                DataSeries net_up = this.SpeedChart.Series[2];

                net_up.Enabled = (cCheck.IsChecked == true);
                net_dw.Enabled = (cCheck.IsChecked == true);
            }
            else if (cCheck == this.ChkHardDisk)
            {
                //disk_read , disk_wrt
                DataSeries disk_read = this.SpeedChart.Series[0];
                DataSeries disk_wrt = this.SpeedChart.Series[1];

                disk_wrt.Enabled = (cCheck.IsChecked == true);
                disk_read.Enabled = (cCheck.IsChecked == true);

                // While the disk series are hidden, the network series move to the primary (left)
                // axis and take its title, so that axis shows the network scale. Showing the disk
                // series moves them back to the secondary axis.
                if (cCheck.IsChecked == false)
                {
                    //Left axis
                    this.SpeedChart.Series[2].AxisYType = this.SpeedChart.Series[3].AxisYType = AxisTypes.Primary;
                    this.SpeedChart.AxesY[0].Title = LanguagePack.LangManager.Instance.LS("IDS_TABLE_NETWORK_SPEED");
                }
                else
                {
                    //Right axis
                    this.SpeedChart.Series[2].AxisYType = this.SpeedChart.Series[3].AxisYType = AxisTypes.Secondary;
                    this.SpeedChart.AxesY[0].Title = LanguagePack.LangManager.Instance.LS("IDS_TABLE_DISK");
                }
            }
            // The Y scale is recalculated after any series is shown or hidden.
            this.SpeedData.SetIntervelOfYValue(ref this.SpeedChart);
        }

        /// <summary>
        /// Tears down the view. Afterwards the timer is null, and the null checks in
        /// AfterSetupComputer and rbChangeMode rely on that.
        /// </summary>
        public void Release()
        {
            //computer table
            this.ComputerTable.Release();

            //timer
            this.m_PowerTime.Stop();
            // Setting the timer to null after stopping it is what the null checks elsewhere
            // detect.
            this.m_PowerTime = null;

            //Chart clear
            this.CapacityDataSource.Clear();
            // All chart data is dropped, including the speed series held by SpeedData.
            this.CpuUsageDataSource.Clear();
            this.WLanSignalDataSource.Clear();
            this.SpeedData.clearAll();

            //log
            LogControl.Release();
        }

        private void BtnSetting_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Switches between live and history mode. Both modes start from empty charts.
        /// </summary>
        private void rbChangeMode_Click(object sender, RoutedEventArgs e)
        {
            BtnSetting.Visibility = Visibility.Hidden;
            PickDateGrid.Visibility = System.Windows.Visibility.Hidden;
            ClearDataSource();

            if (this.rbLatest.IsChecked == true)
            {
                // Clearing the picker and m_pickTime ensures the next history entry always counts
                // as a new pick and reloads.
                ResetDatePicker();
                // Re-running SetupComputer queues a fresh recent query, and its completion
                // restarts the timer.
                SetupComputer(m_info);
            }
            else if(this.rbHistory.IsChecked == true)
            {
                // Setting the picker to m_currentTime fires MyDatePicker_ValueChanged, which loads
                // the history for that time.
                ShowHistoryLevel();
                this.PickDateGrid.Visibility = System.Windows.Visibility.Visible;

                //stop real time detect
                if (this.m_PowerTime != null)
                {
                    // The timer is stopped here and restarted only through SetupComputer, when the
                    // user returns to live mode.
                    this.m_PowerTime.Stop();
                }
            }
        }

        /// <summary>
        /// Empties all seven chart series before a new load.
        /// </summary>
        private void ClearDataSource()
        {
            //Chart clear
            this.CapacityDataSource.Clear();
            this.CpuUsageDataSource.Clear();
            this.WLanSignalDataSource.Clear();
            this.SpeedData.clearAll();
        }

        /// <summary>
        /// Completion handler for the history query. It plots up to 1000 points per series, then
        /// hides the progress bar.
        /// </summary>
        private void AfterQueryHistory(OTask task)
        {
            QueryComputerHistoryTask cResult = task as QueryComputerHistoryTask;
            if (cResult == null)
            {
                return;
            }

            if (cResult.vRecentMonitor != null && cResult.vRecentMonitor.Count > 0)
            {
                // Date labels are added only for levels whose integer value is above Day, because
                // those span several days.
                bool bShowDate = this.rbHistory.IsChecked == true &&(int)this.m_timeLevel > (int)QueryTimeLevel.Day;
                foreach (ComputerMonitor item in cResult.vRecentMonitor)
                {
                    this.UpdateCapacityData(item,1000,bShowDate);
                }

                this.UpdateAxesInterval();
            }

            ShowQueryProgress(false);
        }

        /// <summary>
        /// Queues a history query for m_currentTime, using the paging range of the current level,
        /// and shows the progress bar until AfterQueryHistory runs.
        /// </summary>
        private void RefreshHistoryChart()
        {
            QueryComputerHistoryTask task = new QueryComputerHistoryTask();
            task.ComputerID = this.m_info.ComputerID;
            task.TaskNotify = AfterQueryHistory;
            task.TargetDate = this.m_currentTime;
            task.Level = this.m_timeLevel;
            task.Range = this.m_vAllTimeRange[(int)this.m_timeLevel];

            TaskAgent.Instance.Add(task);
            ShowQueryProgress(true);
        }

        #region HistoryMode

        /// <summary>
        /// Shows the indeterminate progress bar while a query runs, and hides it and stops the
        /// animation when it finishes.
        /// </summary>
        private void ShowQueryProgress(bool bShow)
        {
            if (bShow)
            {
                this.QueryProgressGrid.Visibility = System.Windows.Visibility.Visible;
                this.QueryProgressBar.IsIndeterminate = true;
            }
            else
            {
                this.QueryProgressGrid.Visibility = System.Windows.Visibility.Hidden;
                this.QueryProgressBar.IsIndeterminate = false;
            }

        }

        private void BtnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Only the picker value is changed here. Its ValueChanged handler does the reload, so
            // paging and manual picks take the same path. With a 3-day range, this moves the
            // target back three days.
            this.MyDatePicker.Value = this.m_currentTime - this.m_vAllTimeRange[(int)this.m_timeLevel];
        }

        private void BtnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves forward by the same range as the previous button.
            this.MyDatePicker.Value = this.m_currentTime + this.m_vAllTimeRange[(int)this.m_timeLevel];
        }

        /// <summary>
        /// Binds the level combo to the level list and selects the current level. Each item's Level
        /// property is the combo's selected value.
        /// </summary>
        private void ShowHistoryLevel()
        {
            this.cbSelectHistoryLevel.ItemsSource = this.m_vAllQueryLevel;
            this.cbSelectHistoryLevel.SelectedValuePath = "Level";
            this.cbSelectHistoryLevel.SelectedValue = this.m_timeLevel;

            this.MyDatePicker.Value = this.m_currentTime;
            this.PickDateGrid.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion

        /// <summary>
        /// Splits the grid height between the two charts after reserving 60 pixels. A height of 500
        /// gives 220 each, and anything below 60 is clamped to 0.
        /// </summary>
        private void ChartGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.CapacityChart.Width = e.NewSize.Width;
            this.CapacityChart.Height = Math.Max(0, (e.NewSize.Height - 60) / 2);

            this.SpeedChart.Width = e.NewSize.Width;
            this.SpeedChart.Height = Math.Max(0, (e.NewSize.Height - 60) / 2);
        }

        #region Log

        /// <summary>
        /// The log download starts whenever the log tab becomes the selected tab.
        /// </summary>
        private void ChartTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.LogTab != null && this.LogTab.IsSelected)
            {
                this.LogControl.StartDownloadLog();
            }
        }

        #endregion

        /// <summary>
        /// Does nothing while the picker is empty, so combo changes made before a date is picked
        /// load nothing.
        /// </summary>
        private void RefreshPickTime()
        {
            if (!this.MyDatePicker.Value.HasValue)
            {
                return;
            }

            ClearDataSource();
            // The picker value, including its time of day, becomes the history target.
            this.m_currentTime = this.MyDatePicker.Value.Value;
            // The level is read from the combo each time, so a level change and a date change both
            // end in one reload with both values.
            this.m_timeLevel = (QueryTimeLevel)this.cbSelectHistoryLevel.SelectedValue;
            RefreshHistoryChart();
        }

        /// <summary>
        /// Clears the picker and sets m_pickTime back to its default value.
        /// </summary>
        private void ResetDatePicker()
        {
            this.MyDatePicker.Value = null;
            this.m_pickTime = new DateTime();
        }

        private void MyDatePicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!this.MyDatePicker.Value.HasValue)
            {
                return;
            }

            // Reloads only when the picked time differs from the last loaded one. Afterwards
            // m_pickTime holds the time that was just loaded.
            if (this.m_pickTime != this.MyDatePicker.Value.Value)
            {
                this.RefreshPickTime();
                this.m_pickTime = this.m_currentTime;
            }
        }

        /// <summary>
        /// A new level reloads the history for the currently picked date.
        /// </summary>
        private void cbSelectHistoryLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshPickTime();
        }
    }
}
