/*
 * Lets the user save the program's data to a zip file. Where the ExportStatistic feature is
 * supported, a tracker panel first covers the export panel until a polled status reports a
 * finished state. While that panel is shown, a timer queues a CheckBatTrackerTask on the TaskAgent
 * every few seconds. Each task's notification either advances the tracker bar or hides the panel
 * and stops the timer. The export button queues a ProcessExportDataTask with the chosen path and
 * feature and shows a progress panel, which AfterExportTask removes after reporting success or the
 * error. Release must be called when the view is hidden so the timer stops.
 */
using LanguagePack;
using valderen.Dravonix;
using Ionic.Zip;
using valderen.Dravonix.Task;
using valderen.Dravonix.Export;
using ShareUILibrary.Task;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace ManagerAP.View
{
    /// <summary>
    /// Interaction logic for ExportDataView.xaml
    /// </summary>
    public partial class ExportDataView : UserControl
    {
        /// <summary>
        /// Polling timer for the tracker status; it is non-null only between ShowTracker(true) and
        /// _Release.
        /// </summary>
        private Timer m_trackTimer;

        public ExportDataView()
        {
            InitializeComponent();

            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);

            // Only when this feature is enabled does the view open on the tracker panel with the
            // export panel hidden; otherwise the export panel shows at once.
            if (Config.Instance.SupportFeature(NewFeature.ExportStatistic))
            {
                ShowTracker(true);
            }
        }

        /// <summary>
        /// Update language
        /// </summary>
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            tbExportGuide.Text = ChangeEvent.Link.LS("IDS_MSG_MAIL_EXPORTEDFILE");
            tbWaitExport.Text = ChangeEvent.Link.LS("IDS_MSG_WAIT_DB_EXPORT");
            tbWaitTrack.Text = ChangeEvent.Link.LS("IDS_MSG_WAIT_BAT_ANALYSIS");

            BtnOpen.Content = ChangeEvent.Link.LS("IDS_BUTTON_EXPORT");
            BtnCancel.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
        }

        /// <summary>
        /// Select output file path and start export
        /// </summary>
        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            // Stops here, before any dialog opens, when CheckAccountLogin returns false.
            if (!PopupCreator.Instance.CheckAccountLogin())
            {
                return;
            }

            // Select zip output file
            DateTime tNow = System.DateTime.Now;
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // Month and day are not zero-padded, e.g. 5 March 2024 gives DRAVONIXExport-2024-3-5.
            dlg.FileName = string.Format("{0}-{1}-{2}-{3}", "DRAVONIXExport", tNow.Year, tNow.Month, tNow.Day);
            dlg.DefaultExt = ".zip";
            dlg.Filter = "ZIP (.zip)|*.zip";

            // ShowDialog returns a nullable bool, so both a cancelled dialog (false) and a null
            // result stop here.
            if (dlg.ShowDialog() != true) return;

            // Set export task
            ProcessExportDataTask task = new ProcessExportDataTask();
            task.ExportPath = dlg.FileName;
            // Called when the task completes; AfterExportTask reports the result and restores the
            // panels.
            task.TaskNotify = AfterExportTask;

            // Check feature of index of tables,
            // must be the same as export data service.
            if (Config.Instance.SupportFeature(NewFeature.ExportStatistic))
            {
                task.Feature = NewFeature.ExportStatistic;
            }
            else
            {
                task.Feature = NewFeature.ExportCSV;
            }

            // Start export task
            valderen.Dravonix.Task.TaskAgent.Instance.Add(task);
            // The progress panel covers the export panel until AfterExportTask calls
            // ShowProgress(false).
            ShowProgress(true);
        }

        /// <summary>
        /// After finish an export task, will go to this function.
        /// </summary>
        private void AfterExportTask(valderen.Dravonix.Task.OTask task)
        {
            // Notifications from any other task type are ignored.
            ProcessExportDataTask eTask = task as ProcessExportDataTask;
            if (eTask == null)
            {
                return;
            }

            if (eTask.Success)
            {
                StatusBanner.ShowSuccessMessage(LangManager.Instance.LS("IDS_MSG_ACCOUNT_TASK_SUCCESS"));
                // The export button is collapsed after a success, so this panel cannot start
                // another export.
                BtnOpen.Visibility = Visibility.Collapsed;
            }
            else
            {
                string sError = eTask.LastError;
                // An empty or null LastError falls back to the generic failed-command text.
                if (string.IsNullOrEmpty(sError))
                {
                    sError = LangManager.Instance.LS("IDS_CMD_FAILED");
                }
                StatusBanner.ShowAlertMessage(sError);
            }

            // Runs after both success and failure, so the export panel comes back in either case.
            ShowProgress(false);
        }

        /// <summary>
        /// ExportGrid is set to Hidden rather than Collapsed, so it keeps its layout space while
        /// the progress panel is shown.
        /// </summary>
        private void ShowProgress(bool bShow)
        {
            if (bShow)
            {
                ProcessProgress.IsIndeterminate = true;
                ProgressGrid.Visibility = Visibility.Visible;
                ExportGrid.Visibility = Visibility.Hidden;
            }
            else
            {
                ProcessProgress.IsIndeterminate = false;
                ProgressGrid.Visibility = Visibility.Hidden;
                ExportGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Resets the bar and step text, then either shows the tracker panel with an indeterminate
        /// bar and starts polling, or hides it, restores the export panel and stops polling.
        /// </summary>
        private void ShowTracker(bool bShow)
        {
            // Init 
            TrackProgress.Value = 0;
            tbTrackStep.Text = string.Empty;

            if (bShow)
            {
                TrackProgress.IsIndeterminate = true;
                TrackGrid.Visibility = Visibility.Visible;
                // The timer created next first fires after 500 ms and then every 6000 ms, calling
                // check_tick each time.
                ExportGrid.Visibility = Visibility.Hidden;

                // Set timer
                m_trackTimer = new Timer(new TimerCallback(check_tick), null, 500, 6000);
            }
            else
            {
                TrackProgress.IsIndeterminate = false;
                TrackGrid.Visibility = Visibility.Hidden;
                ExportGrid.Visibility = Visibility.Visible;

                // Stop timer
                _Release();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            PopupCreator.Instance.Close(PopupViewType.ExportData);
        }

        /// <summary>
        /// Each tick queues a new check task only while the client is valid; otherwise the tick
        /// does nothing and the next tick tries again.
        /// </summary>
        private void check_tick(object o)
        {
            // Check client
            if (OClient.Instance.CheckValid())
            {
                // Check if we are analyzing battery
                CheckBatTrackerTask task = new CheckBatTrackerTask();
                task.TaskNotify = AfterCheckTrackerTask;

                // Start check task
                valderen.Dravonix.Task.TaskAgent.Instance.Add(task);
            }
        }

        /// <summary>
        /// Learning and ScanWarning update the bar with the reported step, e.g. 42 shows "42 %" on
        /// a 0–100 bar. Ready, WaitCollect (too few readings to track yet) and Default end the wait
        /// and show the export panel. Any other status leaves the display unchanged.
        /// </summary>
        private void AfterCheckTrackerTask(valderen.Dravonix.Task.OTask task)
        {
            CheckBatTrackerTask cTask = task as CheckBatTrackerTask;
            if (cTask == null)
            {
                return;
            }

            // TrackProgress still holds the object from the task's constructor when the query was
            // skipped or threw.
            BatteryTrackProgress progress = cTask.TrackProgress;
            switch (progress.ProgressStatus)
            {
                case BatteryProgressType.Learning:
                case BatteryProgressType.ScanWarning:
                    {
                        // Update process bar
                        TrackProgress.IsIndeterminate = false;
                        TrackProgress.Value = progress.GetStep();
                        tbTrackStep.Text = string.Format("{0} %", progress.GetStep());
                    }
                    break;
                case BatteryProgressType.Ready:
                case BatteryProgressType.WaitCollect:
                case BatteryProgressType.Default:
                    {
                        // Hiding the tracker also disposes the timer, so polling ends at the first
                        // finished status.
                        ShowTracker(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Disposing the timer and nulling the field means any later call does nothing.
        /// </summary>
        private void _Release()
        {
            if (m_trackTimer != null)
            {
                m_trackTimer.Dispose();
                m_trackTimer = null;
            }
        }

        /// <summary>
        /// Which function page is hide, need call this to cancel timer running.
        /// </summary>
        public void Release()
        {
            _Release();
        }
    }

    /// <summary>
    /// Export task run by the TaskAgent; the view sets ExportPath, Feature and TaskNotify before
    /// queuing it, and reads Success and LastError in the notification.
    /// </summary>
    class ProcessExportDataTask : ConnectTask
    {
        public bool Success
        {
            get;
            set;
        }

        public string LastError
        {
            get;
            set;
        }

        public string ExportPath
        {
            get;
            set;
        }

        public NewFeature Feature
        {
            get;
            set;
        }

        public ProcessExportDataTask()
        {
            Name = "ProcessExportDataTask";
        }

        protected override void Run()
        {
            // Force language to be English while exporting,
            // because IDS_LOG_CLOSE_...UseInSecond will be transfer to number.
            // We don't want it.
            LangManager.Instance.ForceCulture("en-US");

            // Prevent on off racing
            DateTime tStart = DateTime.UtcNow;

            // Export data
            ExportData();

            // The request need longer running time than 4 seconds.
            DateTime tEnd = DateTime.UtcNow;
            // Pads the run to at least 4 seconds. An export taking 1.5 s leaves tDiff at 2.5 s,
            // which is slept. One taking 5 s gives a negative tDiff and no sleep.
            TimeSpan tDiff = new TimeSpan(0, 0, 4) - (tEnd - tStart);
            if (tDiff.Ticks > 0)
            {
                System.Threading.Thread.Sleep(tDiff);
            }
        }

        private void ExportData()
        {
            // Feature is passed to ExportCSVControl, and the boolean from StartExport becomes
            // Success.
            ExportCSVControl oExport = new ExportCSVControl(Feature);

            Success = oExport.StartExport(ExportPath);
        }
    }

    /// <summary>
    /// Polling task queued by check_tick; AfterCheckTrackerTask reads its TrackProgress.
    /// </summary>
    class CheckBatTrackerTask : ConnectTask
    {
        public BatteryTrackProgress TrackProgress
        {
            get;
            set;
        }

        public CheckBatTrackerTask()
        {
            Name = "CheckBatTrackerTask";

            // A default object gives TrackProgress a value even when Run skips the query or the
            // query throws.
            TrackProgress = new BatteryTrackProgress();
        }

        protected override void Run()
        {
            try
            {
                if (OClient.Instance.CheckValid() && OClient.Instance.Info != null)
                {
                    TrackProgress = OClient.Instance.Info.QueryBatteryTrackProgress();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, and TrackProgress keeps its earlier
                // value.
                RuntimeLog.Instance.Exception("Check battery tracker error,", ex);
            }
        }
    }
}
