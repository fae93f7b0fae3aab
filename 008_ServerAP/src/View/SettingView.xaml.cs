/*
 * Settings popup for choosing the UI language. The combo box lists every region from LangManager
 * and is keyed by Culture. Apply switches the UI to the chosen culture and saves it as the
 * preferred language in Config. Reset returns to the default culture and clears the saved
 * preference. After each change the Reset button is enabled only when the current culture differs
 * from the default.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

using LanguagePack;
using valderen.Dravonix;

namespace ServerAP.View
{
    /// <summary>
    /// SettingView.xaml 的互動邏輯
    /// </summary>
    public partial class SettingView : UserControl
    {
        public SettingView()
        {
            InitializeComponent();
            InitialSetting();
            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            tbLanguage.Text = ChangeEvent.Link.LS("IDS_DLG_LANGUAGE");
            BtnApply.Content = ChangeEvent.Link.LS("IDS_BUTTON_APPLY");
            BtnReset.Content = ChangeEvent.Link.LS("IDS_BUTTON_RESET");
        }

        private void InitialSetting()
        {
            // Clearing ItemsSource first makes the combo box rebuild from the fresh region list.
            cbSelectLanguage.ItemsSource = null;
            List<RegionItem> regionList = LangManager.Instance.GetAllRegion();
            cbSelectLanguage.ItemsSource = regionList;
            cbSelectLanguage.SelectedValuePath = "Culture";
            cbSelectLanguage.SelectedValue = LangManager.Instance.Region.Culture;
            UpdateResetButton();
        }

        private void UpdateResetButton()
        {
            // For example, if the default culture is active, Reset is disabled because there is
            // nothing to undo.
            if (LangManager.Instance.Region.Culture != LangManager.Instance.DefaultCulture)
                BtnReset.IsEnabled = true;
            else
                BtnReset.IsEnabled = false;
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // Reload comes before the write and Save, so the saved file is the freshly reloaded
            // config with only UILangPrefer changed.
            string csCulture = cbSelectLanguage.SelectedValue as string;
            LangManager.Instance.ChangeUI(csCulture);
            Config.Instance.Reload();
            Config.Instance.Data.UILangPrefer = csCulture;
            Config.Instance.Save();
            UpdateResetButton();
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            LangManager.Instance.ResetDefault();
            cbSelectLanguage.SelectedValue = LangManager.Instance.Region.Culture;
            Config.Instance.Reload();
            // An empty preference is stored in place of a culture name, marking that no language
            // was chosen.
            Config.Instance.Data.UILangPrefer = string.Empty;
            Config.Instance.Save();
            UpdateResetButton();
        }

    }
}
