/*
 * A WPF control that shows one computer's details table and a chart with three series: capacity,
 * CPU usage and WLAN signal. SetupComputer queues a query for recent samples, and its callback
 * plots them and starts a timer. On each tick, the timer queries the latest sample and appends it
 * only if it is newer than the last one plotted. History mode stops the timer and queries the
 * samples in a window set by a time level and a date, which Prev and Next move by one window span.
 * All three point collections are appended and trimmed together, so they keep equal length and
 * shared axis labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using valderen.Dravonix;
using valderen.Dravonix.Task;


using ShareUILibrary;
using LanguagePack;

using Visifire.Charts;

using Xceed.Wpf.Toolkit;

namespace ManagerAP.View
{
	/// <summary>
	/// Interaction logic for ComputerDetailView.xaml
	/// </summary>
	public partial class ComputerDetailView : UserControl
	{
		/// <summary>
		/// Set by SetupComputer; the timer tick and RefreshHistoryChart read its ComputerID, so it
		/// must be assigned before either runs.
		/// </summary>
		ComputerInfo m_info;

		/// <summary>
		/// Set to null by Release, which is why the other uses check it for null first.
		/// </summary>
		DispatcherTimer m_PowerTime = new DispatcherTimer();
		/// <summary>
		/// Log time of the newest plotted sample; a live update is plotted only when its sample is
		/// strictly later than this.
		/// </summary>
		System.DateTime m_lastLogTime;

		/// <summary>
		/// Bound to the level combo box as its items; OnChangeLanguage fills in each entry's Name.
		/// </summary>
		private List<ManagerAP.Task.HistoryChartLevel> m_vAllQueryLevel = new List<ManagerAP.Task.HistoryChartLevel>();
		private QueryTimeLevel m_timeLevel = QueryTimeLevel.Hour;
		private DateTime m_currentTime = DateTime.Now;
		/// <summary>
		/// Indexed by the numeric value of the current QueryTimeLevel, so its order must match that
		/// enum's values.
		/// </summary>
		private List<TimeSpan> m_vAllTimeRange = new List<TimeSpan>();
		/// <summary>
		/// Each value is used as an index into CapacityChart.Series, so the order here must match
		/// the order of the series in the chart.
		/// </summary>
		private enum ChartSource
		{
			Capacity,
			CpuUsage,
			WLanSignal,
		}

		public ComputerDetailView()
		{
			InitializeComponent();

			CapacityDataSource = new DataPointCollection();
			CapacityChart.Series[(int)ChartSource.Capacity].DataPoints = CapacityDataSource;

			CpuUsageDataSource = new DataPointCollection();
			CapacityChart.Series[(int)ChartSource.CpuUsage].DataPoints = CpuUsageDataSource;

			WLanSignalDataSource = new DataPointCollection();
			CapacityChart.Series[(int)ChartSource.WLanSignal].DataPoints = WLanSignalDataSource;


			m_PowerTime.Tick += new EventHandler(power_check_Tick);
			// TimeSpan(0, 0, n) is n seconds, so a QueryInterval of 5 polls every 5 seconds.
			m_PowerTime.Interval = new TimeSpan(0, 0, Config.Instance.Data.QueryInterval);


			m_vAllQueryLevel.Add(new ManagerAP.Task.HistoryChartLevel()
			{
				Name = "",
				Level = QueryTimeLevel.Minute,
			});

			m_vAllQueryLevel.Add(new ManagerAP.Task.HistoryChartLevel()
			{
				Name = "",
				Level = QueryTimeLevel.Hour,
			});

			m_vAllQueryLevel.Add(new ManagerAP.Task.HistoryChartLevel()
			{
				Name = "",
				Level = QueryTimeLevel.Day,
			});

			// A level that maps to this zero-length entry gets a zero window, so Prev and Next
			// leave m_currentTime unchanged.
			m_vAllTimeRange.Add(new TimeSpan());
			m_vAllTimeRange.Add(new TimeSpan(2, 0, 0));
			m_vAllTimeRange.Add(new TimeSpan(6, 0, 0));
			// TimeSpan(2, 12, 0, 0) is 2 days and 12 hours, which is 60 hours.
			m_vAllTimeRange.Add(new TimeSpan(2, 12, 0, 0));

			LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
		}

		public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
		{

			CapacityChart.Series[(int)ChartSource.Capacity].Name = ChangeEvent.Link.LS("IDS_TABLE_CAPACITY"); ;
			CapacityChart.Series[(int)ChartSource.CpuUsage].Name = ChangeEvent.Link.LS("IDS_TABLE_CPUUSAGE");
			CapacityChart.Series[(int)ChartSource.WLanSignal].Name = ChangeEvent.Link.LS("IDS_TABLE_WIFI_SIGNAL");
			CapacityChart.Legends.Clear();
			Legend legend = new Legend();
			legend.ShadowEnabled = false;

			CapacityChart.Legends.Add(legend);

			// m_info is null until SetupComputer runs, so the details table is only refreshed once
			// a computer is set.
			if (m_info != null)
			{
				ComputerTable.RefreshComputer(m_info, FunctionScope.ManagerAP);
			}

			tbChartOption.Text = ChangeEvent.Link.LS("IDS_CHART_OPTION");
			ChkCapacity.Content = ChangeEvent.Link.LS("IDS_TABLE_CAPACITY");
			ChkCpuUsage.Content = ChangeEvent.Link.LS("IDS_TABLE_CPUUSAGE");
			ChkWLanSignal.Content = ChangeEvent.Link.LS("IDS_TABLE_WIFI_SIGNAL");

			rbLatest.Content = ChangeEvent.Link.LS("IDS_BUTTON_LATEST");
			rbHistory.Content = ChangeEvent.Link.LS("IDS_BUTTON_HISTORY");



			//---pick time ---
			foreach (ManagerAP.Task.HistoryChartLevel item in m_vAllQueryLevel)
			{
				// The level names are replaced on the same objects the combo box is bound to.
				switch (item.Level)
				{
					case QueryTimeLevel.Minute:
						item.Name = ChangeEvent.Link.LS("IDS_REMAIN_MINUTE"); ;
						break;
					case QueryTimeLevel.Hour:
						item.Name = ChangeEvent.Link.LS("IDS_REMAIN_HOUR"); ;
						break;
					case QueryTimeLevel.Day:
						item.Name = ChangeEvent.Link.LS("IDS_DURATION_DAY"); ;
						break;

				}
			}

			BtnPickNewDateOK.Content = ChangeEvent.Link.LS("IDS_BUTTON_OK");
			BtnPickNewDateCancel.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE"); ;
		}


		#region chart

		private DataPointCollection CapacityDataSource { get; set; }
		private DataPointCollection CpuUsageDataSource { get; set; }
		private DataPointCollection WLanSignalDataSource { get; set; }

		#endregion

		/// <summary>
		/// This is also called when switching back to Latest mode; its callback restarts the live
		/// timer.
		/// </summary>
		public void SetupComputer(ComputerInfo info)
		{
			m_info = info;

			ComputerTable.RefreshComputer(info, FunctionScope.ManagerAP);

			// setting up default time level
			DateTime lastMTime = m_info.LastReportTime.ToLocalTime();
			// Rounds the last report time down to the hour, for example 14:37:52 becomes 14:00:00.
			// This becomes the default target time for history.
			m_currentTime = new DateTime(lastMTime.Year, lastMTime.Month, lastMTime.Day, lastMTime.Hour, 0, 0);

			QueryComputerInfoTask task = new QueryComputerInfoTask();
			task.ComputerID = m_info.ComputerID;
			task.QueryRecent = true;
			task.TaskNotify = AfterSetupComputer;
			TaskAgent.Instance.Add(task);

		}

		/// <summary>
		/// Plots each recent sample in list order, then starts polling. If no samples arrive,
		/// m_lastLogTime keeps its previous value, which before any samples is the default
		/// DateTime, so the first polled sample will be accepted.
		/// </summary>
		private void AfterSetupComputer(OTask task)
		{
			QueryComputerInfoTask queryTask = task as QueryComputerInfoTask;
			if (queryTask == null)
			{
				return;
			}
			if (queryTask.vRecentMonitor != null && queryTask.vRecentMonitor.Count > 0)
			{
				foreach (ComputerMonitor item in queryTask.vRecentMonitor)
				{
					UpdateCapacityData(item);
				}
				// The final entry's LogTime becomes the mark that later polled samples must
				// exceed.
				ComputerMonitor last = queryTask.vRecentMonitor.Last();
				m_lastLogTime = last.LogTime;
			}

			// After Release the timer is null, so a late callback does not restart it.
			if (m_PowerTime != null)
			{
				m_PowerTime.Start();
			}
		}

		/// <summary>
		/// Each tick queues a query for only the latest sample and the computer info, not the
		/// recent list.
		/// </summary>
		private void power_check_Tick(object sender, EventArgs e)
		{
			QueryComputerInfoTask queryTask = new QueryComputerInfoTask();
			queryTask.ComputerID = m_info.ComputerID;
			queryTask.QueryRecent = false;
			queryTask.TaskNotify = AfterQueryMonitor;
			TaskAgent.Instance.Add(queryTask);
		}

		private void AfterQueryMonitor(OTask task)
		{
			//if watch history, will not update
			if (rbHistory.IsChecked == true)
			{
				return;
			}

			QueryComputerInfoTask queryTask = task as QueryComputerInfoTask;
			if (queryTask == null)
			{
				return;
			}

			// The strictly-later check keeps the same sample from being added twice when
			// consecutive ticks return it.
			if (queryTask.LastMonitor != null && queryTask.LastMonitor.LogTime > m_lastLogTime)
			{
				UpdateCapacityData(queryTask.LastMonitor);
				// The table is refreshed only for a registered computer, after the new sample is
				// attached to its info.
				if (queryTask.Info != null && queryTask.Info.IsRegistered())
				{
					queryTask.Info.LastMonitor = queryTask.LastMonitor;
					ComputerTable.RefreshComputer(queryTask.Info, FunctionScope.ManagerAP);

				}
				m_lastLogTime = queryTask.LastMonitor.LogTime;
			}


		}


		/// <summary>
		/// Appends one point to each series with a shared time label. When the count already
		/// exceeds Limit, one oldest point is removed first. With Limit 200 and 201 points, removal
		/// leaves 200 and the add brings it back to 201, so the count holds at Limit + 1.
		/// </summary>
		private void UpdateCapacityData(ComputerMonitor monitor, int Limit = 200)
		{
			if (CapacityDataSource.Count > Limit)
			{
				CapacityDataSource.RemoveAt(0);
				CpuUsageDataSource.RemoveAt(0);
				WLanSignalDataSource.RemoveAt(0);
			}

			// Integer division sets the label spacing: 55 points give an interval of 5 and 120
			// give 12. At 50 points or fewer the interval is fixed at 8.
			if (CapacityDataSource.Count > 50)
			{
				CapacityChart.AxesX[0].Interval = CapacityDataSource.Count / 10;
			}
			else
			{
				CapacityChart.AxesX[0].Interval = 8;
			}
			DateTime myTime = monitor.LogTime.ToLocalTime();
			// The parts are not zero-padded, so 09:05:03 becomes "9:5:3".
			String myX = myTime.Hour.ToString() + ":" + myTime.Minute.ToString() + ":" + myTime.Second.ToString();
			CapacityDataSource.Add(new DataPoint()
			{
				AxisXLabel = myX,
				YValue = monitor.Capacity,
			});

			CpuUsageDataSource.Add(new DataPoint()
			{
				AxisXLabel = myX,
				YValue = monitor.CpuUsage,
			});
			WLanSignalDataSource.Add(new DataPoint()
			{
				AxisXLabel = myX,
				YValue = monitor.WLanSignal,
			});
		}


		/// <summary>
		/// Toggles the series tied to the clicked box, but re-checks the box when unchecking it
		/// would leave every series hidden.
		/// </summary>
		private void ChkChartOption_Click(object sender, RoutedEventArgs e)
		{
			CheckBox chkItem = sender as CheckBox;
			if (chkItem == null)
			{
				return;
			}

			if (chkItem.IsChecked == false)
			{
				//if all unchecked,make it checked
				int iUnchecked = 0;
				int iTotal = 0;
				// Only CheckBox children of the grid are counted; other children are skipped.
				foreach (Object item in ChartOptionGrid.Children)
				{
					CheckBox chkBox = item as CheckBox;
					if (chkBox != null)
					{
						iTotal++;
						if (chkBox.IsChecked == false)
						{
							iUnchecked++;
						}
					}
				}
				if (iUnchecked == iTotal)
				{
					chkItem.IsChecked = true;
					return;
				}

			}

			int iSerial = -1;
			if (chkItem == ChkCapacity)
			{
				iSerial = (int)ChartSource.Capacity;
			}
			else if (chkItem == ChkCpuUsage)
			{
				iSerial = (int)ChartSource.CpuUsage;
			}
			else if (chkItem == ChkWLanSignal)
			{
				iSerial = (int)ChartSource.WLanSignal;
			}

			if (iSerial >= 0)
			{
				CapacityChart.Series[iSerial].Enabled = (chkItem.IsChecked == true);
			}

		}


		/// <summary>
		/// Stops the timer and drops it, so later null checks skip starting it again, then empties
		/// the chart data.
		/// </summary>
		public void Release()
		{
			ComputerTable.Release();

			//Stop the power timer
			m_PowerTime.Stop();

			m_PowerTime = null;

			CapacityDataSource.Clear();
			CpuUsageDataSource.Clear();
			WLanSignalDataSource.Clear();

		}

		#region button event
		private void BtnSetting_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Each mode switch hides the panels and empties the chart before loading new data.
		/// </summary>
		private void rbChangeMode_Click(object sender, RoutedEventArgs e)
		{
			BtnSetting.Visibility = Visibility.Hidden;
			ChangeHistoryPanel.Visibility = Visibility.Hidden;
			PickDateGrid.Visibility = Visibility.Hidden;
			ClearDataSource();
			if (rbLatest.IsChecked == true)
			{
				// This also resets m_currentTime to the hour of the last report, so history mode
				// starts from that hour again.
				SetupComputer(m_info);
			}
			else if (rbHistory.IsChecked == true)
			{
				ChangeHistoryPanel.Visibility = Visibility.Visible;
				PickDateGrid.Visibility = Visibility.Hidden;

				//stop the power timer
				if (m_PowerTime != null)
				{
					m_PowerTime.Stop();
				}
				RefreshHistoryChart();
			}
		}

		private void ClearDataSource()
		{
			CapacityDataSource.Clear();
			CpuUsageDataSource.Clear();
			WLanSignalDataSource.Clear();
		}

		/// <summary>
		/// History results are plotted with a limit of 500 points instead of the default 200.
		/// </summary>
		private void AfterQueryHistory(OTask task)
		{
			ManagerAP.Task.QueryComputerHistoryTask queryTask = task as ManagerAP.Task.QueryComputerHistoryTask;
			if (queryTask == null)
			{
				return;
			}

			if (queryTask.vRecentMonitor != null && queryTask.vRecentMonitor.Count > 0)
			{
				foreach (ComputerMonitor item in queryTask.vRecentMonitor)
				{
					UpdateCapacityData(item, 500);
				}
			}

		}


		private void BtnPickNewDateOK_Click(object sender, RoutedEventArgs e)
		{
			ClearDataSource();
			// If the picker has no date, the previous target time is kept.
			m_currentTime = MyDatePicker.Value ?? m_currentTime;
			// SelectedValue holds a Level because BtnChangeTime_Click sets SelectedValuePath to
			// "Level".
			m_timeLevel = (QueryTimeLevel)cbSelectHistoryLevel.SelectedValue;
			RefreshHistoryChart();

			PickDateGrid.Visibility = Visibility.Hidden;
		}

		private void BtnPickNewDateCancel_Click(object sender, RoutedEventArgs e)
		{
			PickDateGrid.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Queries the window for the current level, at the current target time, and shows that
		/// time on the button.
		/// </summary>
		private void RefreshHistoryChart()
		{
			BtnChangeTime.Content = m_currentTime.ToString();
			ManagerAP.Task.QueryComputerHistoryTask task = new ManagerAP.Task.QueryComputerHistoryTask();
			task.ComputerID = m_info.ComputerID;
			task.TaskNotify = AfterQueryHistory;
			task.TargetDate = m_currentTime;
			task.Level = m_timeLevel;
			task.Range = m_vAllTimeRange[(int)m_timeLevel];
			TaskAgent.Instance.Add(task);

		}
		private void BtnPrevPage_Click(object sender, RoutedEventArgs e)
		{
			ClearDataSource();
			// Moves back one window span; with a 2-hour span, 14:00 becomes 12:00.
			TimeSpan TimeDuration = new TimeSpan(m_vAllTimeRange[(int)m_timeLevel].Ticks);
			m_currentTime -= TimeDuration;
			RefreshHistoryChart();
		}

		private void BtnNextPage_Click(object sender, RoutedEventArgs e)
		{
			ClearDataSource();
			TimeSpan TimeDuration = new TimeSpan(m_vAllTimeRange[(int)m_timeLevel].Ticks);
			m_currentTime += TimeDuration;
			RefreshHistoryChart();
		}

		/// <summary>
		/// Fills the level list and date picker with the current choices before showing the picker
		/// panel.
		/// </summary>
		private void BtnChangeTime_Click(object sender, RoutedEventArgs e)
		{
			cbSelectHistoryLevel.ItemsSource = m_vAllQueryLevel;
			cbSelectHistoryLevel.SelectedValuePath = "Level";
			cbSelectHistoryLevel.SelectedValue = m_timeLevel;
			MyDatePicker.Value = m_currentTime;

			PickDateGrid.Visibility = Visibility.Visible;
		}
		#endregion
	}
}
