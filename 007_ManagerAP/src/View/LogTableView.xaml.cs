/*
 * Shows a list of runtime log items in a data grid with localized column headers, scrolled to the
 * last entry. Refresh swaps in a new list and rebinds; Release empties the list and unhooks the
 * language event.
 */
using LanguagePack;
using valderen.Dravonix;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ManagerAP.View
{
    /// <summary>
    /// Interaction logic for LogTableView.xaml
    /// </summary>
    public partial class LogTableView : UserControl
    {
        public List<valderen.Dravonix.RuntimeLogItem> AllLog 
        {
            get { return m_vAllLog; }
        }

        /// <summary>
        /// Refresh assigns the caller's list reference here, so this field and the caller share one
        /// list object.
        /// </summary>
        private List<valderen.Dravonix.RuntimeLogItem> m_vAllLog = new List<RuntimeLogItem>();

        public LogTableView()
        {
            InitializeComponent();
            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        /// <summary>
        /// Update language
        /// </summary>
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            tbColTime.Text = ChangeEvent.Link.LS("IDS_ALARM_TABLE_TIME");
            tbColStatus.Text = ChangeEvent.Link.LS("IDS_TABLE_STATUS");
            tbColMessage.Text = ChangeEvent.Link.LS("IDS_TABLE_MESSAGE");

            Update();
        }

        public void Refresh(List<valderen.Dravonix.RuntimeLogItem> vList)
        {
            m_vAllLog = vList;

            Update();
        }

        private void Update()
        {
            // Setting the source to null first forces the grid to rebind, even when the same list
            // instance is assigned again.
            LogDataGrid.ItemsSource = null;
            LogDataGrid.ItemsSource = m_vAllLog;

            // Scroll the latest log.
            if (m_vAllLog.Count > 0)
            {
                // Only a non-empty list is scrolled; Last() is the final item in list order.
                LogDataGrid.ScrollIntoView(m_vAllLog.Last());
            }
        }

        public void Release()
        {
            // Clear empties the list object last passed to Refresh, which the caller may still
            // hold.
            m_vAllLog.Clear();
            if (LogDataGrid.ItemsSource != null)
            {
                LogDataGrid.ItemsSource = null;
            }

            LangManager.Instance.RemoveEvent(OnChangeLanguage);
        }
    }
}
