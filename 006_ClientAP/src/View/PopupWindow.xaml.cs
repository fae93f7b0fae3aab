/*
 * Hosts one content view inside a draggable popup window, chosen by a PopupViewType. Callers
 * should call SetHardware before SetPopupType, because the Detail and Option views are built with
 * the stored sampler. SetPopupType builds the view, sizes the window to it and subscribes
 * OnChangeLanguage to LangManager. SetTabType and RefreshData then forward calls to the hosted
 * view. ClosePopup unsubscribes, releases the view and empties ContentGrid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ClientAP.Hardware;

using LanguagePack;

namespace ClientAP.View
{
    /// <summary>
    /// PopupWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PopupWindow : Window
    {
        #region : Member Variable Zone
        /// <summary>
        /// Stays null unless SetHardware runs first, and in that case a null sampler is passed to
        /// DetailView or OptionView.
        /// </summary>
        private HardwareSampler m_computer = null;
        private PopupViewType m_viewType = PopupViewType.Default;
        /// <summary>
        /// Holds the view added to ContentGrid, so later calls can cast it back to its concrete
        /// type.
        /// </summary>
        private FrameworkElement m_viewContent = null;
        #endregion

        #region : Property Zone
        public PopupViewType Type { get { return m_viewType; } }
        #endregion

        #region : Initialize Zone
        public PopupWindow()
        {
            InitializeComponent();
        }
        #endregion

        #region : Event Handler Zone
        private void CaptionBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press starts a drag, since DragMove requires the left button to
            // be held.
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            // DragMove can throw InvalidOperationException if the button is already released, and
            // this catch discards any exception.
            try
            { 
                DragMove(); 
            }
            catch (System.Exception)
            { 
            } 
        }

        private void BtnCloseApp_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region : Public Function Zone
        public void SetHardware(HardwareSampler computer)
        {
            m_computer = computer;
        }

        /// <summary>
        /// For a type with no case here, such as Default, no content is added, but the language
        /// handler is still registered.
        /// </summary>
        public void SetPopupType(PopupViewType type)
        {
            m_viewType = type;
            FrameworkElement control = null;
            switch (m_viewType)
            {
                case PopupViewType.Detail:
                    control = new DetailView(m_computer);
                    // Only Detail and Log get a resize grip; the other views keep the window's
                    // existing ResizeMode.
                    this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
                    break;
                case PopupViewType.Log:
                    control = new LogView();
                    this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
                    break; 
                case PopupViewType.About:
                    control = new AboutView();
                    break;
                case PopupViewType.Option:
                    control = new OptionView(m_computer);
                    break;
                default:
                    break;
            }

            // The window size comes from the view's minimums, so a view must set MinHeight and
            // MinWidth to get a usable window.
            if (control != null)
            {
                m_viewContent = control;
                // For example, MinHeight 300 and MinWidth 500 give a 340 by 500 window, and those
                // values also become the window's minimum size.
                this.Height = control.MinHeight + 40;
                this.Width = control.MinWidth;
                this.MinHeight = this.Height;
                this.MinWidth = this.Width;
                ContentGrid.Children.Add(control);
            }
            // Each call adds the handler again, so this should run once per window, matched by
            // ClosePopup.
            LangManager.Instance.AddLanguageEvent(this.OnChangeLanguage);
        }

        /// <summary>
        /// This has an effect only when the hosted view is an OptionView; for any other type it
        /// does nothing.
        /// </summary>
        public void SetTabType(PopupViewType type)
        {
            if (m_viewType == PopupViewType.Option)
            {
                OptionView option = m_viewContent as OptionView;
                if (option != null)
                {
                    option.SetTabType(type);
                }
            }
        }

        /// <summary>
        /// The Chart case sets a header even though SetPopupType creates no content for that type.
        /// </summary>
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            switch (m_viewType)
            {
                case PopupViewType.Option:
                    tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_MENU_OPTION");
                    break;
                case PopupViewType.Chart:
                    tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_SETTING_CHART");
                    break;
                case PopupViewType.Detail:
                    tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_SETTING_INFO");
                    break;
                case PopupViewType.Log:
                    tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_SETTING_LOG");
                    break;
                case PopupViewType.About:
                    tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_SETTING_ABOUT");
                    break;
            }
            // The window title copies the header, so for a type with no case here it keeps the
            // header's existing text.
            this.Title = tbPopupHeader.Text;
        }

        /// <summary>
        /// Only a hosted DetailView is refreshed; for any other type this call does nothing.
        /// </summary>
        public void RefreshData()
        {
            if (m_viewType == PopupViewType.Detail)
            {
                DetailView detail = m_viewContent as DetailView;
                if (detail != null)
                {
                    detail.RefreshData();
                }
            }
        }

        public void ClosePopup()
        {
            // This runs before m_viewContent is cleared because the view is passed together with
            // the handler.
            LangManager.Instance.RemoveEvent(this.OnChangeLanguage, m_viewContent);
            if (m_viewType == PopupViewType.Option)
            {
                OptionView option = m_viewContent as OptionView;
                if (option != null)
                {
                    option.Release();
                }
            }
            else if (m_viewType == PopupViewType.Detail)
            {
                DetailView detail = m_viewContent as DetailView;
                if (detail != null)
                {
                    detail.CloseView();
                }
            }
            else if (m_viewType == PopupViewType.Log)
            {
                LogView log = m_viewContent as LogView;
                if (log != null)
                {
                    log.Release();
                }
            }
            // Dropping the reference means later SetTabType or RefreshData calls find no view and
            // do nothing.
            m_viewContent = null;
            ContentGrid.Children.Clear();
        }
        #endregion
    }
}
