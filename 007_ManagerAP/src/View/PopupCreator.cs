/*
 * Keeps at most one popup window per PopupViewType in a dictionary and gives other views access to
 * the content hosted there. CreatePopup reuses an open window for the same type or builds and
 * shows a new one, while CreatePopupNoLimit opens windows that are never tracked. Every window's
 * Closing event goes through one handler: windows flagged bStopClose are hidden and stay tracked,
 * and the rest are removed from the map. The Account and Activation windows are created when the
 * singleton is first built, so the account helpers, such as session, rights, messages and login
 * checks, can reach the AccountView before the user ever opens it. The Option, Alarm and
 * Activation helpers likewise forward refresh calls only when the matching window is in the map.
 */
namespace ManagerAP.View {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;

    using valderen.Dravonix;
    using valderen.Dravonix.Task;

    /// <summary>
    /// Singleton reached through Instance; the private constructor makes Instance the only way to
    /// obtain it.
    /// </summary>
    public class PopupCreator {
        private static PopupCreator instance = null;
        private static readonly object _operateKey = new object();
        //each View control for one
        private Dictionary<PopupViewType, FrameworkElement> m_mapPopup = new Dictionary<PopupViewType, FrameworkElement>();

        private PopupCreator() {
            Initial();
        }

        public static PopupCreator Instance {
            get {
                // The lock covers only the creation of the instance, not later use of the
                // dictionary.
                lock (_operateKey) {
                    if (instance == null) {
                        instance = new PopupCreator();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Both windows are built but not shown here, so GetAccountView and RefreshActivateComputer
        /// find their content from the start.
        /// </summary>
        private void Initial() {
            CreateDefaultView(PopupViewType.Account);
            CreateDefaultView(PopupViewType.Activation);
        }

        private void CreateDefaultView(PopupViewType type) {
            PopupWindow popup = new PopupWindow(); //control's parent
            popup.Owner = Application.Current.MainWindow; //the host is main window
            popup.SetPopupType(type, null);
            // Subscribing here routes these windows through the same hide-or-remove decision as
            // windows made by CreatePopup.
            popup.Closing += PopupWnd_Closing;
            m_mapPopup.Add(type, popup);
        }

        public AccountLoginStatus AccountStatus {
            get;
            set;
        }

        /// <summary>
        /// Return false if is opened
        /// </summary>
        /// <param name="nType"></param>
        /// <returns></returns>
        public bool CreatePopup(PopupViewType nType, object param = null) {
            PopupViewType type = nType;
            //connect uses option for handle
            if (type == PopupViewType.ConnectServer) {
                // ConnectServer shares the Option window; the original nType is still passed to
                // SetTabType so the window can switch to the matching tab.
                type = PopupViewType.Option;
            }
            // For a type already open, param is fed to an AccountView if one is hosted, a hidden
            // bStopClose window is made visible again, and the window is brought to the front;
            // false means no new window was made.
            if (m_mapPopup.ContainsKey(type)) {
                PopupWindow wnd = m_mapPopup[type] as PopupWindow;
                if (wnd != null) {
                    AccountView accountView = wnd.ContentView as AccountView;
                    if (accountView != null) {
                        accountView.SetupStartOption(param);
                    }
                    if (wnd.bStopClose) {
                        wnd.Visibility = Visibility.Visible;
                    }
                    wnd.SetTabType(nType); //for control
                    wnd.Activate(); //push to top
                }
                return false;
            }
            ///store map
            PopupWindow popup = new PopupWindow(); //control's parent
            popup.Owner = Application.Current.MainWindow; //the host is main window
            popup.SetPopupType(type, param);
            popup.SetTabType(nType); //for control
            popup.Show();
            popup.Closing += PopupWnd_Closing;
            // The ContainsKey check above ensures Add never meets a duplicate key.
            m_mapPopup.Add(type, popup);
            return true;
        }

        /// <summary>
        /// In no limit, the popup can open anytime
        /// </summary>
        /// <param name="type"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public bool CreatePopupNoLimit(PopupViewType type, object param = null) {
            ///store map
            PopupWindow popup = new PopupWindow(); //control's parent
            popup.Owner = Application.Current.MainWindow; //the host is main window
            // Not added to the map, so CreatePopup, Close and the view helpers never see these
            // windows and any number can be open.
            popup.SetPopupType(type, param);
            popup.Show();
            popup.Closing += PopupWnd_Closing;
            return true;
        }

        private void PopupWnd_Closing(object sender, CancelEventArgs e) {
            PopupWindow popup = sender as PopupWindow;
            if (popup == null) {
                return;
            }
            // Cancelling the close keeps the window alive and in the map, so the next CreatePopup
            // for this type shows it again instead of building a new one.
            if (popup.bStopClose) {
                e.Cancel = true;
                popup.StopClosePopup();
                popup.Visibility = Visibility.Hidden;
            } else {
                popup.ClosePopup();
                popup.Closing -= PopupWnd_Closing;
                // Removing the entry lets a later CreatePopup build a fresh window for this type.
                m_mapPopup.Remove(popup.Type);
            }
            //active to main window
            ManagerWnd.Instance.GetWindow().ShowForeground();
        }

        /// <summary>
        /// Calls Window.Close so that PopupWnd_Closing makes the hide-or-remove decision; a type
        /// that is not in the map is ignored.
        /// </summary>
        public void Close(PopupViewType type) {
            if (m_mapPopup.ContainsKey(type)) {
                PopupWindow popup = m_mapPopup[type] as PopupWindow;
                if (popup != null) {
                    popup.Close();
                }
            }
        }

        public void RefreshData() {

        }

        #region Integrate AccountView
        /// <summary>
        /// When no AccountView is found, each helper in this region falls back: a new empty
        /// session, Normal rights, an empty message, an empty name, or false for the login check.
        /// </summary>
        public AccountSession GetAccountSession() {
            AccountView view = GetAccountView();
            if (view != null) {
                return view.GetAccountSession();
            }
            return new AccountSession();
        }

        public AccountRight GetAccountRight() {
            AccountView view = GetAccountView();
            if (view != null) {
                return view.GetAccountRight();
            }
            return AccountRight.Normal;
        }

        public string GetAccountStatusMsg(SystemCmdStatus status) {
            string sMsg = string.Empty;
            AccountView view = GetAccountView();
            if (view != null) {
                sMsg = view.TranslateCmdMessage(status);
            }
            return sMsg;
        }

        private AccountView GetAccountView() {
            if (m_mapPopup.ContainsKey(PopupViewType.Account)) {
                PopupWindow wnd = m_mapPopup[PopupViewType.Account] as PopupWindow;
                if (wnd != null) {
                    AccountView view = wnd.ContentView as AccountView;
                    if (view != null) {
                        return view;
                    }
                }
            }
            return null;
        }

        private PopupWindow GetPopupWnd(PopupViewType type) {
            if (m_mapPopup.ContainsKey(type)) {
                PopupWindow wnd = m_mapPopup[type] as PopupWindow;
                if (wnd != null) {
                    return wnd;
                }
            }
            return null;
        }

        /// <summary>
        /// return bool is login
        /// </summary>
        /// <returns></returns>
        public bool CheckAccountLogin() {
            // A missing AccountView counts as not logged in; when the view reports no login, the
            // account window is made visible so the user can sign in.
            bool bLogin = false;
            AccountView view = GetAccountView();
            if (view != null) {
                bLogin = view.CheckLogin();
                if (!bLogin) {
                    //when open login form, change foreground for it.
                    PopupWindow popup = GetPopupWnd(PopupViewType.Account);
                    if (popup != null) {
                        popup.Visibility = Visibility.Visible;
                    }
                }
            }
            return bLogin;
        }

        /// <summary>
        /// Unlike AccountExpired, which only resets the view to its login state, this also makes
        /// the account window visible.
        /// </summary>
        public void ShowAccountLogin() {
            AccountView view = GetAccountView();
            if (view != null) {
                view.ShowLoginAfterTimeout();
                //when open login form, change foreground for it.
                PopupWindow popup = GetPopupWnd(PopupViewType.Account);
                if (popup != null) {
                    popup.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// server return account is Expired, show the login
        /// </summary>
        public void AccountExpired() {
            AccountView view = GetAccountView();
            if (view != null) {
                view.ShowLoginAfterTimeout();
            }
        }

        public void ValidateAccount() {
            // Default and Empty run the login check, which can show the account window; Expire
            // shows the login window again; Login and any other status do nothing.
            switch (Instance.AccountStatus) {
                case AccountLoginStatus.Default:
                case AccountLoginStatus.Empty:
                    Instance.CheckAccountLogin();
                    break;
                case AccountLoginStatus.Login:
                    break;
                case AccountLoginStatus.Expire:
                    Instance.ShowAccountLogin();
                    break;
            }
        }

        public string GetAccountName() {
            AccountView view = GetAccountView();
            if (view != null) {
                return view.LoginName;
            }
            return string.Empty;
        }

        public void ResetAccountLogin() {
            AccountView view = GetAccountView();
            if (view != null) {
                view.ResetAccount();
            }
        }


        #endregion

        #region Integrate OptionView

        /// <summary>
        /// Only reaches an OptionView whose window is currently tracked; if no Option window is
        /// open, the call does nothing.
        /// </summary>
        public void ReloadAllRelationView(ComputerRelationType type) {
            if (m_mapPopup.ContainsKey(PopupViewType.Option)) {
                PopupWindow wnd = m_mapPopup[PopupViewType.Option] as PopupWindow;
                if (wnd != null) {
                    OptionView view = wnd.ContentView as OptionView;
                    if (view != null) {
                        view.RefreshRelation(type);
                    }
                }
            }
        }

        public void RefreshClientConfigSelection() {
            // The ClientConfigView is looked up under the Alarm key, not under a type of its own.
            if (m_mapPopup.ContainsKey(PopupViewType.Alarm)) {
                PopupWindow wnd = m_mapPopup[PopupViewType.Alarm] as PopupWindow;
                if (wnd != null) {
                    ClientConfigView view = wnd.ContentView as ClientConfigView;
                    if (view != null) {
                        view.RefreshSelection();
                    }
                }
            }
        }

        public void RefreshSmtpLogin() {
            if (m_mapPopup.ContainsKey(PopupViewType.Option)) {
                PopupWindow wnd = m_mapPopup[PopupViewType.Option] as PopupWindow;
                if (wnd != null) {
                    OptionView view = wnd.ContentView as OptionView;
                    if (view != null) {
                        view.RefreshSmtpLogin();
                    }
                }
            }
        }
        #endregion


        #region Integrate ActivationTabView
        /// <summary>
        /// The Activation window exists from startup, so the list reaches ActivationTabView unless
        /// that window has been closed and removed from the map.
        /// </summary>
        public void RefreshActivateComputer(List<ComputerInfo> vList) {
            if (m_mapPopup.ContainsKey(PopupViewType.Activation)) {
                PopupWindow wnd = m_mapPopup[PopupViewType.Activation] as PopupWindow;
                if (wnd != null) {
                    ActivationTabView view = wnd.ContentView as ActivationTabView;
                    if (view != null) {
                        view.SetupComputer(vList);
                    }
                }
            }
        }
        #endregion
    }
}
