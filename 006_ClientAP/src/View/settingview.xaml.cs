/*
 * Lets the user pick the UI language from the regions LangManager knows, apply it, or reset to the
 * default culture. Applying or resetting switches LangManager and stores the choice in the shared
 * Config with a UTC timestamp, saving it at once. The reset button is enabled only while the
 * current culture differs from the default. Release removes the language-change handler registered
 * in the constructor.
 */
using LanguagePack;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using valderen.Dravonix;

namespace ClientAP.View
{
    public partial class SettingView : UserControl
    {
        public SettingView()
        {
            this.InitializeComponent();

            InitialSetting();

            LangManager.Instance.AddLanguageEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            tbLanguage.Text = ChangeEvent.Link.LS("IDS_DLG_LANGUAGE");
            BtnApply.Content = ChangeEvent.Link.LS("IDS_BUTTON_APPLY");
            BtnReset.Content = ChangeEvent.Link.LS("IDS_BUTTON_RESET");
            BtnCancel.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
        }

        private void InitialSetting()
        {
            cbSelectLanguage.ItemsSource = null;
            List<RegionItem> arrayLans = LangManager.Instance.GetAllRegion();
            cbSelectLanguage.ItemsSource = arrayLans;
            // Items are matched by their Culture property, so SelectedValue can be set straight
            // from the current region's culture.
            cbSelectLanguage.SelectedValuePath = "Culture";
            cbSelectLanguage.SelectedValue = LangManager.Instance.Region.Culture;

            UpdateResetButton();
        }

        private void UpdateResetButton()
        {
            if (LangManager.Instance.Region.Culture != LangManager.Instance.DefaultCulture)
            {
                BtnReset.IsEnabled = true;
            }
            else
            {
                BtnReset.IsEnabled = false;
            }
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // SelectedValue holds the Culture of the chosen item; with nothing selected the cast
            // gives null, which is passed on unchanged.
            string lan = cbSelectLanguage.SelectedValue as string;
            LangManager.Instance.ChangeUI(lan);

            valderen.Dravonix.Config.Instance.Data.UILangPrefer = lan;
            valderen.Dravonix.Config.Instance.ConfigTime = System.DateTime.UtcNow;
            valderen.Dravonix.Config.Instance.Save();

            UpdateResetButton();
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            LangManager.Instance.ResetDefault();
            cbSelectLanguage.SelectedValue = LangManager.Instance.Region.Culture;

            // An empty preference is stored instead of the default culture's name, so no explicit
            // language choice is kept.
            valderen.Dravonix.Config.Instance.Data.UILangPrefer = string.Empty;
            valderen.Dravonix.Config.Instance.ConfigTime = System.DateTime.UtcNow;
            valderen.Dravonix.Config.Instance.Save();
            
            UpdateResetButton();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void Release()
        {
            // A new delegate for the same method and target compares equal to the registered one,
            // so this removes it.
            LangManager.Instance.RemoveEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            ClientWnd.Instance.Window.ClosePopup(PopupViewType.Option);
        }
    }
}
