/*
 * Shows two log tables in tabs: one filled from the local runtime log, one from the server. The
 * selected tab's entries can be saved to an Excel workbook. Loading the grid or pressing refresh
 * fills the local table at once and queues a QueryServerLogTask, whose notification fills the
 * server table. Release is passed on to both tables.
 */
using ManagerAP;
using LanguagePack;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using Microsoft.Win32;
using System;
using ClosedXML.Excel;
using ShareUILibrary.Task;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ManagerAP.View
{
    /// <summary>
    /// Interaction logic for LogView.xaml
    /// </summary>
    public partial class LogView : UserControl
    {
        public LogView()
        {
            InitializeComponent();

            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        /// <summary>
        /// Update language
        /// </summary>
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            BtnRefreshLog.Content = ChangeEvent.Link.LS("IDS_BUTTON_REFRESH");
            BtnExportExcel.Content = ChangeEvent.Link.LS("IDS_BUTTON_EXPORT");
            BtnClose.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
        }

        public void Release()
        {
            ManagerTable.Release();
            ServerTable.Release();
        }

        private void BtnRefreshLog_Click(object sender, RoutedEventArgs e)
        {
            ReloadLog();
        }

        private void BtnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            // default file name
            string sFileName = "DravonixManagerAp_Log";
            // If neither tab is selected, this empty list is kept, giving a workbook with only
            // headers under the first default name.
            List<RuntimeLogItem> vExportList = new List<RuntimeLogItem>();
            if (OptionTabControl.SelectedItem == ManagerTab)
            {
                // AllLog returns the table's own list, so the rows written are exactly what the
                // table currently holds.
                vExportList = ManagerTable.AllLog;
            }
            else if (OptionTabControl.SelectedItem == ServerTab)
            {
                sFileName = "DravonixServer_Log";
                vExportList = ServerTable.AllLog;
            }

            // Select file
            SaveFileDialog dlgFile = new SaveFileDialog();
            dlgFile.FileName = sFileName;     // default
            dlgFile.DefaultExt = ".xlsx";    // default file extension
            dlgFile.Filter = "Excel documents (.xlsx)|*.xlsx"; // Filter files by extension 

            // Show save file dialog box
            Nullable<bool> result = dlgFile.ShowDialog();

            // Process save file dialog box results 
            if (result == true)
            {
                // Save document 
                string sFile = dlgFile.FileName;

                // Create excel 
                XLWorkbook oWorkbook = new XLWorkbook();
                // A single sheet is created: row 1 holds the three headers and the entries follow
                // below.
                IXLWorksheet oWorkSheet = oWorkbook.Worksheets.Add("Log");
                oWorkSheet.Cell("A1").Value = "Time";
                oWorkSheet.Cell("B1").Value = "Status";
                oWorkSheet.Cell("C1").Value = "Message";

                for (int i = 0; i < vExportList.Count; i++)
                {
                    // Row 1 is the header, so entry i goes to row i + 2; the first entry (i = 0)
                    // fills A2, B2 and C2.
                    int iIndex = i + 2;
                    string sCellA = "A" + iIndex;
                    string sCellB = "B" + iIndex;
                    string sCellC = "C" + iIndex;

                    // Time and Status are converted to strings, and every value passes through
                    // CollectUtil.ReplaceLowOrderASCIICharacters before it is written.
                    oWorkSheet.Cell(sCellA).Value = CollectUtil.ReplaceLowOrderASCIICharacters(vExportList[i].Time.ToString());
                    oWorkSheet.Cell(sCellB).Value = CollectUtil.ReplaceLowOrderASCIICharacters(vExportList[i].Status.ToString());
                    oWorkSheet.Cell(sCellC).Value = CollectUtil.ReplaceLowOrderASCIICharacters(vExportList[i].Message);
                }

                // Save excel
                try
                {
                    // Only the save is guarded. A failure shows the localized error text followed
                    // by the exception message, and the workbook is not saved elsewhere.
                    oWorkbook.SaveAs(sFile);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(LangManager.Instance.LS("IDS_MSG_CANT_EXPORT_EXCEL") + ex.Message, "DRAVONIX", MessageBoxButton.OK, MessageBoxImage.Error); ;
                }
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            PopupCreator.Instance.Close(PopupViewType.Log);
        }

        /// <summary>
        /// Read log file, and send to list view
        /// </summary>
        private void LogRootGrid_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadLog();
        }

        private void ReloadLog()
        {
            // Read manager log
            List<RuntimeLogItem> vManagerLoged = RuntimeLog.Instance.GetAllLog(0);
            // The local log is read synchronously, so the local table updates before the server
            // query is queued.
            ManagerTable.Refresh(vManagerLoged);

            // Query log from the server
            QueryServerLogTask task = new QueryServerLogTask();
            task.TaskNotify = AfterQueryTask;
            // The server table is filled later, by AfterQueryTask, once the task completes.
            valderen.Dravonix.Task.TaskAgent.Instance.Add(task);
        }

        private void AfterQueryTask(valderen.Dravonix.Task.OTask task)
        {
            QueryServerLogTask lTask = task as QueryServerLogTask;
            if (lTask == null)
            {
                return;
            }

            // Replaces the server table's list with the task's list, which stays empty when the
            // query was skipped or failed.
            ServerTable.Refresh(lTask.AllLog);
        }
    }

    /// <summary>
    /// Background server-log query. AllLog starts as an empty list, so the view gets an empty table
    /// when the client is invalid, Info is null or the query throws.
    /// </summary>
    public class QueryServerLogTask : ConnectTask
    {
        public QueryServerLogTask()
        {
            Name = "QueryServerLogTask";

            AllLog = new List<RuntimeLogItem>();
        }

        public List<RuntimeLogItem> AllLog
        {
            get;
            set;
        }

        protected override void Run()
        {
            if (!OClient.Instance.CheckValid())
            {
                return;
            }

            IonyxInfomation oInfo = OClient.Instance.Info;
            if (oInfo == null)
            {
                return;
            }

            try
            {
                AllLog = oInfo.QueryServerLog();
            }
            catch (System.Exception ex)
            {
                // The exception is logged and not rethrown, so AllLog keeps its earlier empty
                // list.
                RuntimeLog.Instance.Exception("Query server log error,", ex);
            }
        }
    }
}
