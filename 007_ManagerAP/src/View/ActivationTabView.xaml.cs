/*
 * Hosts two child views in tabs: a license view and the computer activation view. Both are created
 * in the constructor and placed into their grids. The activation tab is shown only when the
 * configuration flag DisableOnlineActivation is set. SetupComputer forwards a selection to the
 * computer view. Release releases both children and clears the references, after which
 * SetupComputer does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using LanguagePack;
using valderen.Dravonix;

namespace ManagerAP.View
{
    /// <summary>
    /// ActivationTabView.xaml 的互動邏輯
    /// </summary>
    public partial class ActivationTabView : UserControl
    {
        private ActivationView      m_licenseView = null;
        private ActivateComputerView    m_computerView = null;

        public ActivationTabView()
        {
            InitializeComponent();

            this.m_licenseView = new ActivationView();
            this.LicenseGrid.Children.Add(m_licenseView);

            this.m_computerView = new ActivateComputerView();
            this.ActivateGrid.Children.Add(m_computerView);

            // The flag is read once at construction, so a later configuration change does not
            // affect this instance. Hidden, not Collapsed, keeps the tab's layout space.
            if( Config.Instance.Data.DisableOnlineActivation )
            {
                this.ActivateTab.Visibility = Visibility.Visible;
                this.ActivateGrid.Visibility = Visibility.Visible;
            }
            else
            {
                this.ActivateTab.Visibility = Visibility.Hidden;
                this.ActivateGrid.Visibility = Visibility.Hidden;
            }

            LangManager.Instance.AddLanguageEvent( new LangManager.ChangeLanguageHandler(this.OnChangeLanguage) );
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            this.LicenseTab.Header  = ChangeEvent.Link.LS("IDS_SETTING_SERVER");
            this.ActivateTab.Header = ChangeEvent.Link.LS("IDS_BUTTON_MONITOR_COMPUTER");
        }


        /// <summary>
        /// Clearing each field after releasing it means a second call skips that child.
        /// </summary>
        public void Release()
        {
            if( m_licenseView != null )
            {
                m_licenseView.Release();
                m_licenseView = null;
            }

            if( m_computerView != null )
            {
                m_computerView.Release();
                m_computerView = null;
            }
        }

        public void SetupComputer(Object param)
        {
            // The field is null after Release, so calls made after that are ignored.
            if( m_computerView != null )
                m_computerView.SetupComputer(param);
        }

    }
}
