/*
 * Shows the localized about text and version line, and turns the version title into a hidden
 * switch for advanced mode. Left clicks on the title are counted, and on the sixth one the
 * ShowAdvanceMode setting in Config is flipped and saved.
 */
using LanguagePack;
using valderen.Dravonix;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ManagerAP.View
{
    /// <summary>
    /// AboutView.xaml 的交互逻辑
    /// </summary>
    public partial class AboutView : UserControl
    {
        /// <summary>
        /// Counts clicks on the version title since the last toggle; it goes back to zero after the
        /// sixth click whether or not the mode changed.
        /// </summary>
        private int m_versionClick = 0;

        public AboutView()
        {
            InitializeComponent();

            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            tbAboutDesc.Text = ChangeEvent.Link.LS("IDS_ABOUT_DESC");
            tbVersionTitle.Text = ChangeEvent.Link.LS("IDS_ABOUT_VERSION") + " " + CollectUtil.GetVersion();
        }

        private void tbVersionTitle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_versionClick++;
            // Clicks one to five only count; the sixth, where the counter becomes 6, runs the
            // toggle, and leaving the mode needs no confirmation while entering it asks Yes/No.
            if (m_versionClick > 5)
            {
                if (Config.Instance.Data.ShowAdvanceMode)
                {
                    MessageBox.Show("Leave advanced mode.");
                    Config.Instance.Data.ShowAdvanceMode = false;
                    Config.Instance.Save();
                }
                else 
                {
                    MessageBoxResult result = MessageBox.Show("Enter advanced mode?", "DRAVONIX", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (result == MessageBoxResult.Yes)
                    {
                        Config.Instance.Data.ShowAdvanceMode = true;
                        Config.Instance.Save();
                    }
                }

                m_versionClick = 0;
            }
        }
    }
}
