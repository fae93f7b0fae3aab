/*
 * Shows one computer's downloaded log in a grid, with a waiting panel while the download runs and
 * an offline message when it fails. SetupComputer must be called first; StartDownloadLog queues
 * the first CheckClientLogTask once, and later CheckDownloadLog calls queue it again until a
 * download succeeds or fails for good. AfterCheckClientLog reads the finished task's flags and, on
 * success, loads the file through ShowLog. Language changes retranslate the labels and reload the
 * log, and Release unhooks the language event and clears the computer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using valderen.Dravonix;
using valderen.Dravonix.Task;
using LanguagePack;
using ManagerAP;
using Microsoft.Win32;
using ClosedXML.Excel;

namespace ManagerAP.View
{
  public partial class ComputerLogView : UserControl
  {
    /// <summary>
    /// Set once the first check task is queued; it stops StartDownloadLog from running twice and
    /// enables retries in CheckDownloadLog.
    /// </summary>
    private bool m_bFirstLoaded = false;
    /// <summary>
    /// Set on success or on a final failure, which ends all further retries.
    /// </summary>
    private bool m_bDownloadFinished = false;
    private List<RuntimeLogItem> m_vClientLog = null;
    private string m_csLogPath = string.Empty;
    private ComputerInfo m_info = null;
    /// <summary>
    /// Set only by DownloadError; once true, CheckDownloadLog never queues another task.
    /// </summary>
    private bool m_bOffline = false;

    public ComputerLogView()
    {
      InitializeComponent();
      LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
    }

    public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
    {
      //translate log view
      this.tbColTime.Text = ChangeEvent.Link.LS("IDS_ALARM_TABLE_TIME");
      this.tbColStatus.Text = ChangeEvent.Link.LS("IDS_TABLE_STATUS");
      this.tbColMessage.Text = ChangeEvent.Link.LS("IDS_TABLE_MESSAGE");
      this.BtnExportExcel.Content = ChangeEvent.Link.LS("IDS_BUTTON_EXPORT");

      //download process
      this.tbDownloading.Text = ChangeEvent.Link.LS("IDS_DLG_WAITDOWNLOAD");
      this.tbOffline.Text = ChangeEvent.Link.LS("IDS_MSG_NULL_REMOTE_INFO");

      // ShowLog only fills the grid once a log path is known, so before a download finishes this
      // call leaves the grid empty.
      ShowLog();
    }

    public void StartDownloadLog()
    {
      if (m_info == null) return;
      if (m_bFirstLoaded)
      {
        return;
      }

      this.tbOffline.Visibility = Visibility.Collapsed;
      this.tbDownloading.Visibility = Visibility.Visible;
      this.DownloadProgress.IsIndeterminate = true;

      RunCheckTask();
      // Later attempts go through CheckDownloadLog, which checks this flag before queueing.
      m_bFirstLoaded = true;
    }

    private void DownloadError()
    {
      m_bOffline = true;
      this.tbOffline.Visibility = Visibility.Visible;
      this.tbDownloading.Visibility = Visibility.Collapsed;
      this.DownloadProgress.Visibility = Visibility.Collapsed;
      this.ReportGrid.Visibility = Visibility.Hidden;
    }

    public void SetupComputer(ComputerInfo info)
    {
      m_info = info;
    }

    public void Release()
    {
      LangManager.Instance.RemoveEvent(OnChangeLanguage);
      m_info = null;
    }

    public void CheckDownloadLog()
    {
      if (m_info == null) return;
      if (m_bOffline) return;
      if (m_bDownloadFinished) return;
      if (m_bFirstLoaded)
      {
        RunCheckTask();
      }
    }

    private void RunCheckTask()
    {
      if (m_info == null) return;
      var task = new CheckClientLogTask();
      task.ComputerID = m_info.ComputerID;
      // The task agent calls AfterCheckClientLog with this task when it ends.
      task.TaskNotify = AfterCheckClientLog;
      TaskAgent.Instance.Add(task);
    }

    public void AfterCheckClientLog(OTask task)
    {
      var checkTask = task as CheckClientLogTask;
      if (checkTask == null) return;
      // An unfinished result is final only on an exception or TransferError; any other status
      // leaves the view waiting so the next CheckDownloadLog call retries.
      if (!checkTask.DownloadFinish)
      {
        if (checkTask.DownloadException ||
          checkTask.LogStatus == StreamLogStatus.TransferError)
        {
          m_bDownloadFinished = true;
          DownloadError();
        }

        // Every unfinished attempt is logged, whether or not it was final.
        RuntimeLog.Instance.Log(LogStatus.Default, string.Format("After download client log, computer id: {0}, status: {1}", checkTask.ComputerID, checkTask.LogStatus.ToString()));
        return;
      }

      m_bDownloadFinished = true;
      this.DownloadProgress.IsIndeterminate = false;
      this.DownloadGrid.Visibility = Visibility.Hidden;
      this.OperationGrid.Visibility = Visibility.Visible;
      m_csLogPath = checkTask.LogPath;
      ShowLog();
    }

    private void ShowLog()
    {
      // A new list is built on each call and becomes the grid's ItemsSource only when a log path
      // exists.
      if (m_vClientLog != null)
      {
        m_vClientLog.Clear();
        m_vClientLog = null;
      }

      if (m_vClientLog == null)
        m_vClientLog = new List<RuntimeLogItem>();

      if (!string.IsNullOrEmpty(m_csLogPath))
      {
        RuntimeLog.Instance.LoadLogFile(m_csLogPath, m_vClientLog);

        this.LogDataGrid.ItemsSource = m_vClientLog;
        if (m_vClientLog.Count > 0)
        {
          // Scrolls to the last entry read from the file.
          this.LogDataGrid.ScrollIntoView(m_vClientLog.Last());
        }
      }
    }

    private void BtnExportExcel_Click(object sender, RoutedEventArgs e)
    {
      // Export works once ShowLog has created the list; an empty list exports only the header row.
      if (m_vClientLog == null) return;
      SaveFileDialog SaveData = new SaveFileDialog();
      SaveData.FileName = "DravonixManagerAp_Log";
      SaveData.DefaultExt = ".xlsx";
      SaveData.Filter = "Excel documents (.xlsx)|*.xlsx";

      if (SaveData.ShowDialog() == true)
      {
        string csExportFile = SaveData.FileName;
        var workbook = new XLWorkbook();
        var worksheet = workbook.Worksheets.Add("Log");

        worksheet.Cell("A1").Value = "Time";
        worksheet.Cell("B1").Value = "Status";
        worksheet.Cell("C1").Value = "Message";
        for (int i = 0; i < m_vClientLog.Count; ++i)
        {
          // Entry i goes to row i + 2 below the header in row 1, so entry 0 fills A2:C2 and entry
          // 5 fills A7:C7.
          var row = i + 2;
          var colA = "A" + row;
          var colB = "B" + row;
          var colC = "C" + row;

          worksheet.Cell(colA).Value = CollectUtil.ReplaceLowOrderASCIICharacters(m_vClientLog[i].Time.ToString());
          worksheet.Cell(colB).Value = CollectUtil.ReplaceLowOrderASCIICharacters(m_vClientLog[i].Status.ToString());
          worksheet.Cell(colC).Value = CollectUtil.ReplaceLowOrderASCIICharacters(m_vClientLog[i].Message);
        }

        try
        {
          // Only saving is guarded; the error box shows the localized message followed by the
          // exception text.
          workbook.SaveAs(csExportFile);
        }
        catch (Exception ex)
        {
          MessageBox.Show(LangManager.Instance.LS("IDS_MSG_CANT_EXPORT_EXCEL") + ex.Message, "DRAVONIX",
            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
        }
      }
    }
  }
}
