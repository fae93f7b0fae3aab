/*
 * Popup that shows a keeper archive's path, note and database size, then restores it into the
 * configured database path. Initial must run first: it loads the archive's note into a DBRecovery
 * object. The Import button wraps that object in an ImportDBTask queued on TaskAgent, whose
 * progress and completion callbacks drive the progress bar and the final message. On success the
 * main window reloads its settings, and the recovery object is disposed after each attempt or when
 * the popup closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


using valderen.Dravonix;
using valderen.Dravonix.DB.Keeper;
using valderen.Dravonix.Task;
using ShareUILibrary.Task;
using ServerAP.Task;

using LanguagePack;

namespace ServerAP.View
{
    /// <summary>
    /// ImportDBView.xaml 的互動邏輯
    /// </summary>
    public partial class ImportDBView : UserControl
    {
        private KeeperInfoPack m_settings;
        /// <summary>
        /// Created with the view and reused by Initial. It is disposed in AfterImportDB or
        /// BtnClose_Click, not by the task.
        /// </summary>
        private DBRecovery m_import = new DBRecovery();

        private ImportDBTask m_task;
        public ImportDBView()
        {
            InitializeComponent();
            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            tbImportPathTitle.Text = ChangeEvent.Link.LS("IDS_IMPORT_FILE_PATH");
            tbNoteTitle.Text = ChangeEvent.Link.LS("IDS_DLG_GROUP_DESC");
            tbDBSizeTitle.Text = ChangeEvent.Link.LS("IDS_DATABASE_SIZE");
            BtnImport.Content = ChangeEvent.Link.LS("IDS_BUTTON_IMPORT");
            BtnClose.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
            BtnCancelImport.Content = ChangeEvent.Link.LS("IDS_BUTTON_CANCEL");
            BtnFinish.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
        }

        /// <summary>
        /// RecoveryPath is set only when the note is valid, but the size text is shown either way.
        /// </summary>
        public void Initial(KeeperInfoPack settings)
        {
            m_settings = settings;
            tbImportPath.Text = m_settings.KeeperPath;
            m_import.Initial(m_settings.KeeperPath);
            if (m_import.Note.IsValid())
            {
                NoteBox.Text = m_import.Note.UserNote;
                m_import.RecoveryPath = m_settings.DBPath;
            }
            tbDBSize.Text = m_import.Note.DBSize;
        }

        /// <summary>
        /// Nothing happens before Initial has been called, or when the archive note is invalid.
        /// </summary>
        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            if(m_settings == null)
                return;
            if (m_import.Note.IsValid())
            {
                m_task = new ImportDBTask();
                m_task.Keeper = m_import;
                // TaskAgent calls these callbacks: TaskProgress repeatedly while extracting, then
                // TaskNotify once the task ends.
                m_task.TaskNotify = AfterImportDB;
                m_task.TaskProgress = ImportDBProgress;
                TaskAgent.Instance.Add(m_task);

                StartImport();
            }
        }

        /// <summary>
        /// The n1 format shows one decimal, so 37.5 appears as "37.5 %".
        /// </summary>
        public void ImportDBProgress(OTask task)
        {
            ImportDBTask importTask = task as ImportDBTask;
            if (importTask == null)
                return;
            KeeperProgressBar.Value = importTask.TotalProgress;
            tbProgressValue.Text = string.Format("{0:n1} %", importTask.TotalProgress);
        }

        /// <summary>
        /// An empty message means success. A canceled import gets the revert text, and any other
        /// failure gets the error text followed by the keeper's ResponseMessage.
        /// </summary>
        private void AfterImportDB(OTask task)
        {
            ImportDBTask importTask = task as ImportDBTask;
            if (importTask == null)
                return;
            string csMessage = string.Empty;
            if (importTask.Success == false)
            {
                if (importTask.Canceled)
                    csMessage = LangManager.Instance.LS("IDS_MSG_IMPORT_DB_REVERT");
                else
                    csMessage = LangManager.Instance.LS("IDS_MSG_IMPORT_DB_ERROR") + importTask.Keeper.ResponseMessage;
            }
            FinishImport(csMessage);
            if (importTask.Success)
            {
                ServerWnd.Instance.GetWindow().ReloadSetting();
            }
            m_import.Dispose();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            PopupCreator.Instance.Close(PopupViewType.ImportDB);
            m_import.Dispose();
        }

        private void BtnCancelImport_Click(object sender, RoutedEventArgs e)
        {
            CheckCancelTask();
        }

        /// <summary>
        /// Returns false only when the user answers No. With no task, or after requesting a cancel,
        /// it returns true. The cancel only sets flags, and AfterImportDB later reports the result.
        /// </summary>
        public bool CheckCancelTask()
        {
            if (m_task != null)
            {
                if (MessageBox.Show(LangManager.Instance.LS("IDS_MSG_ASK_CANCEL_IMPORT_DB"), "DRAVONIX", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    return false;
                m_task.Cancel();
            }
            return true;
        }

        /// <summary>
        /// Switches the popup into its running state: the progress area is visible, and the Cancel
        /// button replaces the Finish button.
        /// </summary>
        private void StartImport()
        {
            tbImportTitle.Text = LangManager.Instance.LS("IDS_MSG_WAIT_DB_IMPORT");
            ProgressGrid.Visibility = Visibility.Visible;
            BtnFinish.Visibility = Visibility.Collapsed;
            BtnCancelImport.Visibility = Visibility.Visible;
        }

        private void FinishImport(string csMessage)
        {
            if (string.IsNullOrEmpty(csMessage))
            {
                tbImportTitle.Text = LangManager.Instance.LS("IDS_MSG_ACCOUNT_TASK_SUCCESS");
            }
            else
            {
                tbImportTitle.Text = csMessage;
            }
            BtnFinish.Visibility = Visibility.Visible;
            BtnCancelImport.Visibility = Visibility.Collapsed;
        }

    }
}
