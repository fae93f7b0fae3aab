/*
 * Hosts one content view inside a popup window, picked by the type passed to SetPopupType, and
 * sizes the window to that view's minimum size. SetPopupType must run after construction. It
 * stores the type, adds the view to ContentGrid and registers OnChangeLanguage, which sets the
 * header and Title from the stored type. ClosePopup is the counterpart: it removes that handler
 * and empties the grid. Closing through the close button first lets an import or export view
 * refuse.
 */
using System;
using System.Net.Sockets;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ServerAP.Properties;

namespace ServerAP.View
{
    /// <summary>
    /// PopupWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PopupWindow : Window
    {
        /// <summary>
        /// 윈도우 공통 영역 제어
        /// </summary>
        PopupViewType	m_viewType;
        /// <summary>
        /// The view placed in ContentGrid by SetPopupType. CheckBeforeClose inspects it, and
        /// ClosePopup hands it to RemoveEvent before setting it back to null.
        /// </summary>
        FrameworkElement	m_viewContent;
        public PopupViewType Type
        {
            get { return m_viewType; }
        }
        public PopupWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Caption Bar Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CaptionBar_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only the left button starts a drag. The empty catch discards any exception DragMove
            // raises, so a failed drag leaves the window where it is.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                try
                {
                    this.DragMove();
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Close Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCloseApp_Click(object sender, RoutedEventArgs e)
        {
            // CheckBeforeClose returns false to keep the window open, which happens only when an
            // import or export view's CheckCancelTask returns false.
            if (CheckBeforeClose())
            {
                Close();
            }
        }
        /// <summary>
        /// Set View style
        /// </summary>
        /// <param name="type"></param>
        public void SetPopupType(PopupViewType type, object param = null)
        {
            // The type is stored even if no view ends up being created, so Type and the header
            // text still follow it.
            m_viewType = type;

            FrameworkElement	d = null;
            switch (m_viewType)
            {
                case PopupViewType.About:
                    d = new View.AboutView();
                    break;
                case PopupViewType.Settings:
                    d = new View.SettingView();
                    break;
                case PopupViewType.ExportDB:
                    {
                        // Export and import need a KeeperInfoPack in param. A null or different
                        // object leaves d null, so nothing is added and the size is untouched, but
                        // the language handler is still registered.
                        KeeperInfoPack info = param as KeeperInfoPack;
                        if (info != null)
                        {
                            ExportDBView e = new ExportDBView();
                            e.Initial(info);
                            d = e;
                        }
                    }
                    break;
                case PopupViewType.ImportDB:
                    {
                        KeeperInfoPack info = param as KeeperInfoPack;
                        if (info != null)
                        {
                            ImportDBView e = new ImportDBView();
                            e.Initial(info);
                            d = e;
                        }
                    }
                    break;
                case PopupViewType.PickIPAddress:
                    d = new View.PickAddressView();
                    break;
            }
            if (d != null)
            {
                m_viewContent = d;
                // For example, a view with MinHeight 300 and MinWidth 400 gives a 340 by 400
                // window. Those values also become the window's minimum, so it cannot be shrunk
                // below the content.
                this.Height = d.MinHeight + 40; // Plus Title height
                this.Width = d.MinWidth;
                this.MinHeight = this.Height;
                this.MinWidth = this.Width;

                ContentGrid.Children.Add(d);
            }

            // This is registered on every call, whether or not a view was added. ClosePopup
            // removes it.
            LanguagePack.LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }
        /// <summary>
        /// Change Language
        /// </summary>
        /// <param name="ChangeEvent"></param>
        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            // A type with no case here leaves the header text unchanged. Title is copied from the
            // header either way, so both always show the same text.
            switch (m_viewType)
            {
                case PopupViewType.Settings:
                    tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_SETTING");
                    break;
                case PopupViewType.About:
                    tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_SETTING_ABOUT");
                    break;
                case PopupViewType.ExportDB:
                    tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_BUTTON_EXPORT");
                    break;
                case PopupViewType.ImportDB:
                    tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_BUTTON_IMPORT");
                    break;
                case PopupViewType.PickIPAddress:
                    tbPopupHeader.Text = ChangeEvent.Link.LS("IDS_DLG_SERVER_AUTO_SEARCH");
                    break;
            }

            Title = tbPopupHeader.Text;
        }
        /// <summary>
        /// Remove All Handlers
        /// </summary>
        public void ClosePopup()
        {
            // The content view is passed along with the handler. After the grid is cleared, the
            // popup shows no view until SetPopupType adds one again.
            LanguagePack.LangManager.Instance.RemoveEvent(OnChangeLanguage, m_viewContent);

            m_viewContent = null;
            ContentGrid.Children.Clear();
        }
        private bool CheckBeforeClose()
        {
            bool result = true;
            // Only import and export views can veto closing. Every other type, or a missing view,
            // closes unconditionally.
            if (m_viewType == PopupViewType.ImportDB)
            {
                ImportDBView v = m_viewContent as ImportDBView;
                if (v != null)
                {
                    result = v.CheckCancelTask();
                }
            }
            else if (m_viewType == PopupViewType.ExportDB)
            {
                ExportDBView v = m_viewContent as ExportDBView;
                if (v != null)
                {
                    result = v.CheckCancelTask();
                }
            }
            return result;
        }
    }
}
