/*
 * Hosts one of several content views in a movable popup window, chosen by a PopupViewType.
 * SetPopupType must be called first: it builds the view, fills the header, sizes the window from
 * the view's minimums and subscribes to language changes. OnChangeLanguage then rewrites the
 * header for most types. ClosePopup undoes this by unsubscribing, calling Release on the view
 * types that have one, and emptying the content grid. Account and Activation views set bStopClose,
 * and StopClosePopup lets an Account view run its own pre-close step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using LanguagePack;
using valderen.Dravonix;

namespace ManagerAP.View
{
    /// <summary>
    /// PopupWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PopupWindow : System.Windows.Window
    {
        /// <summary>
        /// Set by SetPopupType and read by every later method to decide how to treat m_viewContent.
        /// </summary>
        private PopupViewType m_viewType;
        /// <summary>
        /// Stays null until SetPopupType builds a view, and goes back to null in ClosePopup.
        /// </summary>
        private FrameworkElement m_viewContent = null;
        public PopupViewType Type
        {
            get
            {
                return m_viewType;
            }
        }
        /// <summary>
        /// Set to true only for the Account and Activation views; this class never reads it back or
        /// clears it.
        /// </summary>
        public bool bStopClose
        {
            set;
            get;
        }

        /// <summary>
        /// Returns null before SetPopupType, after ClosePopup, and when a chart type was given a
        /// param of the wrong type.
        /// </summary>
        public FrameworkElement ContentView
        {
            get { return m_viewContent; }
        }

        public PopupWindow()
        {
            InitializeComponent();
        }

        private void CaptionBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left button is not pressed. The
            // exception is ignored, so a failed drag leaves the window where it is.
            if (e.ChangedButton == MouseButton.Left)
            {
                try
                {
                    this.DragMove();
                }
                catch (Exception ex)
                {
                }
            }
        }

        private void BtnCloseApp_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Each case builds a new view from param. Header text is set here only for the two chart
        /// types; the others get theirs from OnChangeLanguage. For ComputerChart and BatteryChart,
        /// a param of the wrong type returns at once, so no view is added and no language handler
        /// is registered.
        /// </summary>
        public void SetPopupType(PopupViewType type, object param = null)
        {
            m_viewType = type;
            FrameworkElement viewElement = null;
            switch (m_viewType)
            {
                case PopupViewType.ComputerChart:
                {
                    ComputerInfo info = param as ComputerInfo;
                    if (info == null)
                        return;
                    String sTitle = info.Name;

                    // Advanced mode shows the detail view and titles it with the computer's name.
                    // Otherwise the tab view's SetupComputer returns the title, and the window
                    // gets a resize grip.
                    if(Config.Instance.Data.ShowAdvanceMode)
                    {
                        ComputerDetailView view = new ComputerDetailView();
                        view.SetupComputer(info);
                        viewElement = view;
                    }
                    else
                    {
                        ComputerTabView view = new ComputerTabView();
                        sTitle = view.SetupComputer(info);
                        viewElement = view;
                        // Only the tab-style chart views and the log view make the window
                        // resizable.
                        this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
                    }

                    tbPopupHeader.Text = sTitle;
                }
                break;
                case PopupViewType.BatteryChart:
                {
                    BatteryInfo info = param as BatteryInfo;
                    if (info == null)
                        return;
                    if (Config.Instance.Data.ShowAdvanceMode)
                    {
                        BatteryDetailView view = new BatteryDetailView();
                        view.SetupBattery(info);
                        viewElement = view;
                    }
                    else
                    {
                        BatteryTabView view = new BatteryTabView();
                        view.SetupBattery(info);
                        viewElement = view;
                        this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
                    }

                    tbPopupHeader.Text = info.Name;
                }
                break;
                case PopupViewType.Account:
                {
                    AccountView view = new AccountView();
                    viewElement = view;
                    // Account and Activation are the only views that raise bStopClose.
                    this.bStopClose = true;
                }
                break;
                case PopupViewType.Alarm:
                {
                    ClientConfigView view = new ClientConfigView();
                    viewElement = view;
                }
                break;
                case PopupViewType.PickGroup:
                {
                    // The three pick cases differ only in the relation type passed to
                    // PickRelationView; param goes to SetupComputer without any type check here.
                    PickRelationView view = new PickRelationView(ComputerRelationType.Group);
                    view.SetupComputer(param);
                    viewElement = view;
                }
                break;
                case PopupViewType.PickLocation:
                {
                    PickRelationView view = new PickRelationView(ComputerRelationType.Location);
                    view.SetupComputer(param);
                    viewElement = view;
                }
                break;
                case PopupViewType.PickRegion:
                {
                    PickRelationView view = new PickRelationView(ComputerRelationType.Region);
                    view.SetupComputer(param);
                    viewElement = view;
                }
                break;
                case PopupViewType.Log:
                {
                    LogView view = new LogView();
                    viewElement = view;
                    this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
                }
                break;
                case PopupViewType.Activation:
                {
                    ActivationTabView view = new ActivationTabView();
                    viewElement = view;
                    this.bStopClose = true;
                }
                break;
                case PopupViewType.Registration:
                {
                    RegistrationView view = new RegistrationView();
                    viewElement = view;
                }
                break;
                case PopupViewType.About:
                {
                    AboutView view = new AboutView();
                    viewElement = view;
                }
                break;
                case PopupViewType.Option:
                {
                    // OptionView takes param directly. SetTabType can later switch its tab while
                    // the popup is open.
                    OptionView view = new OptionView(param);
                    viewElement = view;
                }
                break;
                case PopupViewType.ExportData:
                {
                    ExportDataView view = new ExportDataView();
                    viewElement = view;
                }
                break;
                default:
                    break;
            }
            
            //setup content view
            if (viewElement != null)
            {
                m_viewContent = viewElement;
                // The window starts at the view's minimum size, with 40 extra in height. For
                // example, a view with MinHeight 300 and MinWidth 500 gives a 340 by 500 window.
                this.Height = viewElement.MinHeight + 40;                
                this.Width = viewElement.MinWidth;

                // The start size also becomes the window's minimum, so a resizable popup can grow
                // but never shrink below its content.
                this.MinHeight = this.Height;
                this.MinWidth = this.Width;
                
                ContentGrid.Children.Add(viewElement);
            }

            //Language       
            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        /// <summary>
        /// Has an effect only when the popup holds an OptionView. Any other type, or a null or
        /// mismatched content, is ignored.
        /// </summary>
        public void SetTabType(PopupViewType type)
        {
            if(m_viewType == PopupViewType.Option)
            {
                OptionView view = m_viewContent as OptionView;
                if(view != null)
                {
                    view.SetTabType(type);
                }
            }            
        }

        /// <summary>
        /// Translates the header from the current view type. The chart types are not listed, so
        /// their header keeps the computer or battery name.
        /// </summary>
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {            
            switch(m_viewType)
            {
                case PopupViewType.Option:
                    this.tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_MENU_OPTION");
                    break;
                case PopupViewType.Account:
                    this.tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_TABLE_ACCOUNT");
                    break;
                case PopupViewType.Alarm:
                    this.tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_SETTING_REMOTECONFIG");
                    break;
                case PopupViewType.Log:
                    this.tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_SETTING_LOG");
                    break;
                case PopupViewType.Activation:
                    this.tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_DLG_ACTIVATE_LICENSE");
                    break;
                case PopupViewType.Registration:
                    this.tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_DLG_REG_TITLE");
                    break;
                case PopupViewType.ExportData:
                    this.tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_BUTTON_EXPORT");
                    break;
                case PopupViewType.About:
                    this.tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_SETTING_ABOUT");
                    break;
                case PopupViewType.PickGroup:
                    this.tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_BUTTON_GROUP");
                    break;
                case PopupViewType.PickLocation:
                    this.tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_BUTTON_LOCATION");
                    break;
                case PopupViewType.PickRegion:
                    this.tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_BUTTON_REGION");
                    break;
            }

            // The window title always copies the header, so the chart types also get their name as
            // title.
            this.Title = this.tbPopupHeader.Text;
        }

        public void RefreshData()
        {
        }

        /// <summary>
        /// Removes the language handler first, so a language change after closing cannot rewrite
        /// the header of an emptied window.
        /// </summary>
        public void ClosePopup()
        {
            LangManager.Instance.RemoveEvent(OnChangeLanguage, m_viewContent);

            //release
            switch (m_viewType)
            {
                case PopupViewType.ComputerChart:
                    {
                        // The detail or tab view type is chosen again from the current
                        // ShowAdvanceMode setting. The as-cast and null check call Release only
                        // when the content matches the type that setting implies.
                        if (Config.Instance.Data.ShowAdvanceMode)
                        {
                            ComputerDetailView view = m_viewContent as ComputerDetailView;
                            if (view != null)
                                view.Release();
                        }
                        else
                        {
                            ComputerTabView view = m_viewContent as ComputerTabView;
                            if (view != null)
                                view.Release();
                        }
                    }                    
                    break;
                case PopupViewType.BatteryChart:
                    {
                        if (Config.Instance.Data.ShowAdvanceMode)
                        {
                            BatteryDetailView view = m_viewContent as BatteryDetailView;
                            if (view != null)
                                view.Release();
                        }
                        else
                        {
                            BatteryTabView view = m_viewContent as BatteryTabView;
                            if (view != null)
                                view.Release();
                        }
                    }
                    break;
                case PopupViewType.Option:
                    {
                        OptionView view = m_viewContent as OptionView;
                        if (view != null)
                            view.Release();
                    }
                    break;
                case PopupViewType.Log:
                {
                    LogView view = m_viewContent as LogView;
                    if (view != null)
                        view.Release();
                }
                break;
                case PopupViewType.ExportData:
                    {
                        ExportDataView view = m_viewContent as ExportDataView;
                        if (view != null)
                            view.Release();
                    }
                    break;
                // ConnectServer, Settings, Account and every other type have no Release step;
                // their views are only dropped from the grid below.
                case PopupViewType.ConnectServer:
                    break;
                case PopupViewType.Settings:
                    break;
                case PopupViewType.Account:
                    break;
                default:
                    break;
            }

            // Clearing the reference and the grid makes ContentView return null. The popup then
            // has to be set up again before it can show content.
            m_viewContent = null;

            //remove all children
            ContentGrid.Children.Clear();
        }

        /// <summary>
        /// Only the Account view gets a chance to act before closing. For every other type this
        /// does nothing.
        /// </summary>
        public void StopClosePopup()
        {
            if(m_viewType == PopupViewType.Account)
            {
                AccountView view = m_viewContent as AccountView;
                if (view != null)
                    view.BeforeCloseAccount();
            }
        }

        /// <summary>
        /// Forwards the connection result and its parameter unchanged to the window returned by
        /// ManagerWnd.Instance.GetWindow.
        /// </summary>
        public void AfterConnectServer(bool bConnect, object param)
        {
            ManagerWnd.Instance.GetWindow().AfterConnectChange(bConnect, param);
        }
    }
}
