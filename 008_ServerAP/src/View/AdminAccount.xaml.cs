/*
 * Form for creating the default administrator account and picking the UI language. Saving
 * validates the name and both password boxes, then writes the culture and the processed
 * credentials into the shared Config, clears the form and calls AfterInput with the FirstUse and
 * ClearAllDB flags. The host sets those flags and UIResponse, and calls InitialAccount to decide
 * whether the language picker appears; captions follow language change events.
 */
using ShareUILibrary;
using System.Collections.Generic;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using valderen.Dravonix;



using Navigation = System.Windows.Navigation;
using LanguagePack;

namespace ServerAP.View
{
    public partial class AdminAccount
    {
        public bool FirstUse { get; set; }

        public bool StopService { get; set; }

        public bool ClearAllDB { get; set; }

        public BannerMessage UIResponse { get; set; }

        public AdminAccount()
        {
            InitializeComponent();
            InitialLanguage();
            Reset();
            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            tbCreateAccount.Text = ChangeEvent.Link.LS("IDS_DLG_CREATE_ADMIN");

            tbUserName.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_USERNAME");

            tbPassword.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_PASSWORD");

            tbConfirmPassword.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_PASSWORD_CONFIRM");

            BtnApply.Content = ChangeEvent.Link.LS("IDS_BUTTON_SAVE");

            tbLanguage.Text = ChangeEvent.Link.LS("IDS_DLG_LANGUAGE");
        }

        private void BtnApply_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!CheckCreateNewInputValid())
            {
                return;
            }

            // Shown only after validation passes and before anything is written, so the user is
            // reminded before the account is stored.
            MessageBox.Show(LangManager.Instance.LS("IDS_MSG_KEEP_PASSWORD"), "DRAVONIX", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // The service and ManagerAP write the same file: what they wrote since is kept.
            valderen.Dravonix.Config.Instance.Reload();
            // get settings of display language
            valderen.Dravonix.Config.Instance.Data.UILangPrefer = LangManager.Instance.Region.Culture;

            // create account
            valderen.Dravonix.Config.Instance.Data.DefaultAccountName = CollectUtil.Encrypt(txUsername.Text);
            // Name and password go through different CollectUtil routines; both results replace
            // what Reload read, and nothing reaches disk until Save on the next step.
            valderen.Dravonix.Config.Instance.Data.DefaultAccountPass = CollectUtil.HashEncrypt(txPassword.Password);

            valderen.Dravonix.Config.Instance.Save();

            // Restores the default name and empties both password boxes before the callback, so
            // the entered password is not left in the form.
            Reset();

            // With no handler attached the account is still saved; only the follow-up step is
            // skipped.
            if (AfterInput != null)
            {
                AfterInput(FirstUse, ClearAllDB);
            }
            return;
        }

        /// <summary>
        /// Only the first failing check is reported: blank name, then mismatch, then blank
        /// passwords. Example: passwords "abc" and "abd" give PasswordNotMatch; two empty boxes
        /// match, so they reach the third check and give PasswordError.
        /// </summary>
        private bool CheckCreateNewInputValid()
        {
            bool bValid = false;

            if (string.IsNullOrWhiteSpace(txUsername.Text))
            {
                ShowInputMessage(AccountLoginCheck.UsernameError);
            }
            else if (txPassword.Password != txConfirmPassword.Password)
            {
                ShowInputMessage(AccountLoginCheck.PasswordNotMatch);
            }
            else if (string.IsNullOrWhiteSpace(txPassword.Password) || string.IsNullOrWhiteSpace(txConfirmPassword.Password))
            {
                ShowInputMessage(AccountLoginCheck.PasswordError);
            }
            else
            {
                bValid = true;
            }

            return bValid;
        }

        /// <summary>
        /// When UIResponse is not set the failure shows nothing, though the caller still stops.
        /// </summary>
        private void ShowInputMessage(AccountLoginCheck status)
        {
            if (UIResponse != null)
            {
                UIResponse.ShowAlertMessage(TranslateLoginMessage(status));
            }
        }

        /// <summary>
        /// Any status other than the three handled leaves the result as an empty string.
        /// </summary>
        public string TranslateLoginMessage(AccountLoginCheck status)
        {
            string content = string.Empty;

            switch (status)
            {
                case AccountLoginCheck.UsernameError:
                    content = LangManager.Instance.LS("IDS_MSG_ACCOUNT_USERNAME_ERROR");
                    break;
                case AccountLoginCheck.PasswordError:
                    content = LangManager.Instance.LS("IDS_MSG_ACCOUNT_PASSWORD_ERROR");
                    break;
                case AccountLoginCheck.PasswordNotMatch:
                    content = LangManager.Instance.LS("IDS_MSG_ACCOUNT_PASSWORD_NOT_MATCH");
                    break;
            }

            return content;
        }

        private void Reset()
        {
            txUsername.Text = "admin";
            txPassword.Password = string.Empty;
            txConfirmPassword.Password = string.Empty;
        }

        /// <summary>
        /// SelectedValuePath makes SelectedValue compare against each RegionItem's Culture, so the
        /// current culture string selects the matching entry.
        /// </summary>
        private void InitialLanguage()
        {
            cbSelectLanguage.ItemsSource = null;

            // get current language setting
            List<RegionItem> regions = LangManager.Instance.GetAllRegion();
            cbSelectLanguage.ItemsSource = regions;
            cbSelectLanguage.SelectedValuePath = "Culture";
            cbSelectLanguage.SelectedValue = LangManager.Instance.Region.Culture;
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the space of the label and picker, so the rest of the
        /// form does not shift.
        /// </summary>
        private void ShowLanguageOption(bool bShow)
        {
            if (bShow)
            {
                tbLanguage.Visibility = Visibility.Visible;
                cbSelectLanguage.Visibility = Visibility.Visible;
            }
            else
            {
                tbLanguage.Visibility = Visibility.Hidden;
                cbSelectLanguage.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// SelectedValue is null when nothing is selected or the value is not a string; then the UI
        /// language is left as it is.
        /// </summary>
        private void cbSelectLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string culture = cbSelectLanguage.SelectedValue as string;

            if (culture == null)
            {
                return;
            }

            LangManager.Instance.ChangeUI(culture);
        }

        /// <summary>
        /// Receives the FirstUse and ClearAllDB values as they were when the account was saved.
        /// </summary>
        public delegate void FinishInputHandler(bool firstuse, bool clearall);

        public FinishInputHandler AfterInput { get; set; }

        /// <summary>
        /// Language choice is offered only on first use or after a full database clear; otherwise
        /// the picker is hidden, and saving still records the current UI culture.
        /// </summary>
        public void InitialAccount()
        {
            if (FirstUse || ClearAllDB)
            {
                ShowLanguageOption(true);
            }
            else
            {
                ShowLanguageOption(false);
            }
        }
    }
}
