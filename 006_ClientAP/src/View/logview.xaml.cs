/*
 * Shows the runtime log in a grid, reloading it from RuntimeLog when the view is built, when the
 * refresh button is pressed and on every language change. The same entries can be written to an
 * .xlsx workbook at a path chosen in a save dialog. Labels and button texts come from LangManager
 * through OnChangeLanguage, which the constructor registers. Release detaches the grid from its
 * list, and the close button asks the main client window to close the Log popup.
 */
using LanguagePack;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using valderen.Dravonix;
using ClosedXML.Excel;

namespace ClientAP.View
{
    public partial class LogView : UserControl
    {
        public LogView()
        {
            this.InitializeComponent();
            ShowLog();

            LangManager.Instance.AddLanguageEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            BtnRefreshLog.Content = ChangeEvent.Link.LS("IDS_BUTTON_REFRESH");
            tbColTime.Text = ChangeEvent.Link.LS("IDS_ALARM_TABLE_TIME");
            tbColStatus.Text = ChangeEvent.Link.LS("IDS_TABLE_STATUS");
            tbColMessage.Text = ChangeEvent.Link.LS("IDS_TABLE_MESSAGE");
            BtnExportExcel.Content = ChangeEvent.Link.LS("IDS_BUTTON_EXPORT");
            BtnClose.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
            // Reloads the log as well, so a language switch also picks up any entries added since
            // the last load.
            ShowLog();
        }

        public void Release()
        {
            // Empties the bound list and unbinds it. With no ItemsSource set there is nothing to
            // do, and a source of another type is only unbound, not cleared.
            if (LogDataGrid.ItemsSource != null)
            {
                List<RuntimeLogItem> itemsSource = LogDataGrid.ItemsSource as List<RuntimeLogItem>;
                if (itemsSource != null)
                {
                    itemsSource.Clear();
                }
                LogDataGrid.ItemsSource = null;
            }
        }

        private void ShowLog()
        {
            List<RuntimeLogItem> allLog = RuntimeLog.Instance.GetAllLog(0);
            LogDataGrid.ItemsSource = allLog;
            // The guard is needed because Last throws on an empty list; when there are entries,
            // the grid scrolls so the final one is visible.
            if (allLog.Count > 0)
            {
                LogDataGrid.ScrollIntoView(allLog.Last<RuntimeLogItem>());
            }
        }

        private void BtnRefreshLog_Click(object sender, RoutedEventArgs e)
        {
            ShowLog();
        }

        private void BtnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = "DravonixClientAp_Log";
            dialog.DefaultExt = ".xlsx";
            dialog.Filter = "Excel documents (.xlsx)|*.xlsx";
            // ShowDialog returns a nullable bool, and GetValueOrDefault turns a cancelled or unset
            // result into false, so nothing is written.
            if (dialog.ShowDialog().GetValueOrDefault() == true)
            {
                string fileName = dialog.FileName;
                // The export reads the log again instead of using the grid's list, so it can
                // include entries that are newer than those on screen.
                List<RuntimeLogItem> allLog = RuntimeLog.Instance.GetAllLog(0);
                var wb = new XLWorkbook();
                var ws = wb.Worksheets.Add("Log");
                ws.Cell("A1").Value = "Time";
                ws.Cell("B1").Value = "Status";
                ws.Cell("C1").Value = "Message";
                // Row 1 holds the headers, so entry i goes to row i + 2. For example, the first
                // entry (i = 0) fills A2, B2 and C2.
                for (int i = 0; i < allLog.Count; i++)
                {
                    string contA = "A" + (i + 2).ToString();
                    string contB = "B" + (i + 2).ToString();
                    string contC = "C" + (i + 2).ToString();
                    ws.Cell(contA).Value = CollectUtil.ReplaceLowOrderASCIICharacters(allLog[i].Time.ToString());
                    ws.Cell(contB).Value = CollectUtil.ReplaceLowOrderASCIICharacters(allLog[i].Status.ToString());
                    ws.Cell(contC).Value = CollectUtil.ReplaceLowOrderASCIICharacters(allLog[i].Message);
                }

                // Only saving is guarded. On failure, the localized message is shown with the
                // exception text appended directly after it.
                try
                {
                    wb.SaveAs(fileName);

                }
                catch (Exception ex)
                {
                    MessageBox.Show(LangManager.Instance.LS("IDS_MSG_CANT_EXPORT_EXCEL")+ex.Message,"DRAVONIX", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            ClientWnd.Instance.Window.ClosePopup(PopupViewType.Log);
        }
    }
}
