/*
 * Localised about panel: when a language change event arrives, it refreshes the description and a
 * version line made of the translated title followed by CollectUtil.GetVersion().
 */
using LanguagePack;
using valderen.Dravonix;
using System.Windows.Controls;


namespace ServerAP.View
{
    public partial class AboutView : UserControl
    {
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
    }
}
