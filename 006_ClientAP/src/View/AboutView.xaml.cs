/*
 * Shows the about text and version, refilled from the language manager on each language change,
 * and toggles advanced mode after repeated clicks on the version title. The toggle's result is
 * written to the shared config and saved at once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using LanguagePack;
using valderen.Dravonix;

namespace ClientAP.View
{
    public partial class AboutView : UserControl
    {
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
            // Example: releases one to five raise the counter to 5; the sixth makes it 6, which
            // exceeds 5 and runs the toggle.
            if (m_versionClick > 5)
            {
                if (Config.Instance.Data.ShowAdvanceMode == true)
                {
                    MessageBox.Show("Leave advanced mode.");
                    Config.Instance.Data.ShowAdvanceMode = false;
                    Config.Instance.Save();
                }
                else
                {
                    if (MessageBox.Show("Enter advanced mode?", "DRAVONIX", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        Config.Instance.Data.ShowAdvanceMode = true;
                        Config.Instance.Save();
                    }
                }

                // The counter resets even when the user answers No, so six more clicks are needed
                // to ask again.
                m_versionClick = 0;
            }
        }
    }
}
