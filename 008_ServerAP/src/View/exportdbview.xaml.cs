/*
 * Export dialog that writes the server database to a backup file. Initial must supply a
 * KeeperInfoPack first; export then builds a DBKeeperNote from the chosen option and the note
 * text, wraps a settings-only or full-database keeper in an ExportDBTask and hands it to
 * TaskAgent. The task calls back into ExportDBProgress and AfterExportDB to drive the progress bar
 * and final message, and CheckCancelTask asks before cancelling.
 */
using System;
using System.Windows.Controls;

using valderen.Dravonix.DB.Keeper;

using valderen.Dravonix.Task;
using ServerAP.Task;
using valderen.Dravonix;

namespace ServerAP.View
{
    /// <summary>
    /// Where the database and the backup live, plus its size: DBSize is the text placed in the
    /// note, DBLength the numeric length, which must be above zero for export to run.
    /// </summary>
    public class KeeperInfoPack
    {
        public string DBPath { get; set; }

        public string KeeperPath { get; set; }

        public string DBSize { get; set; }

        public long DBLength { get; set; }
    }

    public partial class ExportDBView : UserControl
    {
        private KeeperInfoPack m_settings;
        private ExportDBTask m_task;

        public ExportDBView()
        {
            InitializeComponent();

            LanguagePack.LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            tbExportPathTitle.Text = LanguagePack.LangManager.Instance.LS("IDS_EXPORT_FILE_PATH");

            tbOptionTitle.Text = ChangeEvent.Link.LS("IDS_MENU_OPTION");

            rbExportSettings.Content = ChangeEvent.Link.LS("IDS_EXPORT_DB_SETTINGS");

            rbExportFull.Content = ChangeEvent.Link.LS("IDS_EXPORT_DB_FULL");

            tbNoteTitle.Text = ChangeEvent.Link.LS("IDS_DLG_GROUP_DESC");

            BtnExport.Content = ChangeEvent.Link.LS("IDS_BUTTON_EXPORT");

            BtnClose.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");

            BtnCancelExport.Content = ChangeEvent.Link.LS("IDS_BUTTON_CANCEL");

            BtnFinish.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
        }


        /// <summary>
        /// Prefills the note with the current date and the configured server URL and port; whatever
        /// the box holds at export time becomes the UserNote of the backup.
        /// </summary>
        public void Initial(KeeperInfoPack settings)
        {
            m_settings = settings;
            tbExportPath.Text = m_settings.KeeperPath;

            NoteBox.Text = LanguagePack.LangManager.Instance.LS("IDS_DLG_DATE") + ": " + DateTime.Now.ToString() + Environment.NewLine +
                               LanguagePack.LangManager.Instance.LS("IDS_DLG_SERVER_URL") + ": " + Config.Instance.Data.ServerURL + ":" + Config.Instance.Data.ServerPort;
        }

        /// <summary>
        /// Export does nothing until Initial has run and the database has a positive length; a
        /// DBLength of 0 returns at once.
        /// </summary>
        private void BtnExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (m_settings == null)
            {
                return;
            }

            if (m_settings.DBLength <= 0)
            {
                return;
            }

            DBKeeper keeper = null;
            // Starts at Default so that, if neither radio is checked, no case matches, keeper stays null
            // and nothing is exported.
            KeeperType type = KeeperType.Default;
            if (rbExportSettings.IsChecked == true)
            {
                type = KeeperType.ServerSettings;
            }
            else if (rbExportFull.IsChecked == true)
            {
                type = KeeperType.ServerFullDatabase;
            }

            DBKeeperNote note = new DBKeeperNote()
            {
                Type = type,
                UserNote = NoteBox.Text,
                DBSize = m_settings.DBSize,
                Length = m_settings.DBLength,              
            };

            switch (type)
            {
                case KeeperType.ServerSettings:
                    keeper = new DBBackupSettings(note, m_settings.DBPath);
                    break;
                case KeeperType.ServerFullDatabase:
                    keeper = new DBBackupFull(note, m_settings.DBPath);
                    break;
            }

            // The keeper is pointed at the target path before the task is built; the task is
            // queued with TaskAgent and the view switches to progress mode right after.
            if (keeper != null)
            {
                keeper.Initial(m_settings.KeeperPath);

                m_task = new ExportDBTask();
                m_task.Keeper = keeper;
                m_task.TaskNotify = AfterExportDB;
                m_task.TaskProgress = ExportDBProgress;

                TaskAgent.Instance.Add(m_task);

                StartExport();
            }

        }

        /// <summary>
        /// Tasks of other types are ignored. TotalProgress feeds the bar and a label with one
        /// decimal, so 42.37 shows as "42.4 %".
        /// </summary>
        public void ExportDBProgress(OTask task)
        {
            ExportDBTask exportTask = task as ExportDBTask;
            if (exportTask == null)
            {
                return;
            }

            KeeperProgressBar.Value = exportTask.TotalProgress;

            tbProgressValue.Text = string.Format("{0:n1} %", exportTask.TotalProgress);
        }

        /// <summary>
        /// Only a failure that was not a cancellation yields a message, the error text plus the
        /// keeper's ResponseMessage; success and cancellation both pass an empty string.
        /// </summary>
        private void AfterExportDB(OTask task)
        {
            ExportDBTask exportTask = task as ExportDBTask;
            if (exportTask == null)
            {
                return;
            }

            string finishMsg = string.Empty;

            if (!exportTask.Success && !exportTask.Canceled)
            {
                finishMsg = LanguagePack.LangManager.Instance.LS("IDS_MSG_EXPORT_DB_ERROR") + exportTask.Keeper.ResponseMessage;
            }

            FinishExport(finishMsg);
        }

        private void BtnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            PopupCreator.Instance.Close(PopupViewType.ExportDB);
        }

        private void BtnCancelExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckCancelTask();
        }

        /// <summary>
        /// Returns false only when the user answers No; with no task, or after asking the task to
        /// cancel, it returns true so the caller may go on.
        /// </summary>
        public bool CheckCancelTask()
        {
            if (m_task != null)
            {
                if (System.Windows.MessageBox.Show(LanguagePack.LangManager.Instance.LS("IDS_MSG_ASK_CANCEL_EXPORT_DB"), "DRAVONIX", 
                                                    System.Windows.MessageBoxButton.YesNo, 
                                                    System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.No)
                {
                    return false;
                }

                m_task.Cancel();
            }

            return true;
        }

        /// <summary>
        /// Shows the progress area and Cancel, and collapses Finish so it cannot be used while the
        /// export runs.
        /// </summary>
        private void StartExport()
        {
            tbExportTitle.Text = LanguagePack.LangManager.Instance.LS("IDS_MSG_WAIT_DB_EXPORT");

            ProgressGrid.Visibility = System.Windows.Visibility.Visible;
            BtnFinish.Visibility = System.Windows.Visibility.Collapsed;

            BtnCancelExport.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// An empty message shows the success text; either way Finish replaces Cancel.
        /// </summary>
        private void FinishExport(string csMessage)
        {
            if (string.IsNullOrEmpty(csMessage))
            {
                tbExportTitle.Text = LanguagePack.LangManager.Instance.LS("IDS_MSG_ACCOUNT_TASK_SUCCESS");
            }
            else
            {
                tbExportTitle.Text = csMessage;
            }

            BtnFinish.Visibility = System.Windows.Visibility.Visible;
            BtnCancelExport.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
