/*
 * Drives account handling for the manager window as a WPF control: login, the account list,
 * creating, resetting and deleting accounts, permission and session-expiry changes, and changing
 * one's own password. ShowFunction switches between panels and records the current one in
 * m_activeView, which later handlers check. A successful login fills m_connect and m_account
 * together through a key exchange. Each later operation that sends a session first checks both
 * fields and OClient.Instance.CheckValid, then passes m_connect.RequestSessionCheck(m_account)
 * with its request through OClient.Instance.System. Results become localized banner text via
 * TranslateCmdMessage. A failed login or ResetAccount sets both fields back to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using LanguagePack;
using System.Net;
using System.Net.Sockets;
using ShareUILibrary;

namespace ManagerAP.View
{
	public partial class AccountView : UserControl
	{
		#region private

		/// <summary>
		/// Panels that ShowFunction can show; the choice is kept in m_activeView so
		/// UpdateModifyTitle, the Enter key, the Back button and BeforeCloseAccount can act on the
		/// current panel.
		/// </summary>
		enum AccountFuncView
		{
			Default,
			Login,
			New,
			All,
			Reset,
			AccountInfo,
			ChangeMyPassword,
			LoginGuide,
		}

		/// <summary>
		/// Encryption channel set up by the key exchange in BtnLoginAccount_Click; it is set and
		/// cleared together with m_account, and both must be non-null for any session request.
		/// </summary>
		private AccountConnect m_connect = null;
		/// <summary>
		/// The logged-in user, holding the encrypted user key, right, session timeout flag, reset
		/// time and session expiry that the panels show.
		/// </summary>
		private AccountLogin m_account = null;
		/// <summary>
		/// When true, the next successful login closes the Account popup. CheckLogin and
		/// ShowLoginAfterTimeout set it, as does a login that was not opened from settings.
		/// </summary>
		private bool m_bLoginFromOther = false;
		/// <summary>
		/// Filled by QueryAllAccount through its out parameter, and the same list is sent back
		/// whole by UpdateAccountPermission.
		/// </summary>
		private List<AccountInfo> m_vAllAccount = new List<AccountInfo>();
		/// <summary>
		/// The login password passed through EncodeAESPass at login time; BtnReset_Click sends it
		/// as OriginalPassword.
		/// </summary>
		private string m_csOriginalPass = string.Empty;
		private AccountFuncView m_activeView;
		/// <summary>
		/// Set by SetupStartOption; after login it picks the All panel (true) or the AccountInfo
		/// panel (false).
		/// </summary>
		private bool m_bShowFromSetting = false;
		/// <summary>
		/// Choices for the session expiry combo box, built by UpdateSessionExpired and bound by
		/// their Duration.
		/// </summary>
		private List<SessionExpiredItem> m_vExpiredList = new List<SessionExpiredItem>();
		#endregion

		/// <summary>
		/// Decrypted user name, set on successful login.
		/// </summary>
		public string LoginName { get; set; }

		/// <summary>
		/// The Login panel is shown before the language callback is registered, so the callback's
		/// UpdateModifyTitle finds m_activeView already set.
		/// </summary>
		public AccountView()
		{
			InitializeComponent();
			ShowFunction(AccountFuncView.Login);
			LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
		}

		/// <summary>
		/// Sets every visible label from ChangeEvent.Link, then refreshes the texts that other
		/// methods build, so they also follow the new language.
		/// </summary>
		public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
		{
			tbUserName.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_USERNAME");
			tbPassword.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_PASSWORD");
			tbConfirmPassword.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_PASSWORD_CONFIRM");
			tbHighPermission.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_HIGH_PERMISSION");

			tbColName.Text = ChangeEvent.Link.LS("IDS_TABLE_NAME");
			tbColHighPermission.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_HIGH_PERMISSION");
			tbColPassword.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_PASSWORD");
			tbColDelete.Text = ChangeEvent.Link.LS("IDS_BUTTON_DELETE");

			BtnApplyPermission.Content = ChangeEvent.Link.LS("IDS_BUTTON_APPLY");
			BtnCreateNew.Content = ChangeEvent.Link.LS("IDS_BUTTON_CREATE");
			BtnLoginAccount.Content = ChangeEvent.Link.LS("IDS_BUTTON_LOGIN");

			BtnReset.Content = ChangeEvent.Link.LS("IDS_BUTTON_RESET");

			tbAccountInfoTitle.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_USERNAME") + " : ";
			tbAutoLogoutTitle.Text = ChangeEvent.Link.LS("IDS_DLG_ACCOUNT_EXPIRE");
			tbLoginPassTitle.Text = ChangeEvent.Link.LS("IDS_DLG_RESET_PASSWORD");
			BtnLogout.Content = ChangeEvent.Link.LS("IDS_BUTTON_LOGOUT");
			BtnApplySession.Content = ChangeEvent.Link.LS("IDS_BUTTON_APPLY");
			BtnShowChangePassword.Content = ChangeEvent.Link.LS("IDS_BUTTON_CHANGE_PASS");

			tbOriginalPasswordTitle.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_OLDPASSWORD");
			tbCNewPasswordTitle.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_NEWPASSWORD");
			tbCConfirmPasswordTitle.Text = ChangeEvent.Link.LS("IDS_ACCOUNT_PASSWORD_CONFIRM");
			BtnChangePassword.Content = ChangeEvent.Link.LS("IDS_BUTTON_CHANGE_PASS");

			ChkSaveLogin.Content = ChangeEvent.Link.LS("IDS_DLG_REMEMBER_ACCOUNT");
			tbLoginGuide.Text = ChangeEvent.Link.LS("IDS_DLG_LOGIN_TIPLINK");
			tbForgotTitle.Text = ChangeEvent.Link.LS("IDS_DLG_FORGOT_TITLE");
			tbForgotDesc.Text = ChangeEvent.Link.LS("IDS_DLG_FORGOT_DESC");
			tbNoAccountTitle.Text = ChangeEvent.Link.LS("IDS_DLG_NOACCOUNT_TITLE");
			tbNoAccountDesc.Text = ChangeEvent.Link.LS("IDS_DLG_NOACCOUNT_DESC");

			BtnCloseLoginGuide.Content = ChangeEvent.Link.LS("IDS_BUTTON_GOTIT");
            // One "close" label shared by the cancel buttons of all six panels.
            string csValue = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
			BtnCancelReset.Content = csValue;
			BtnCancelChange.Content = csValue;
			BtnCancelAllGrid.Content = csValue;
			BtnCancelCreateNew.Content = csValue;
			BtnCancelLogin.Content = csValue;
			BtnCancelInfo.Content = csValue;

			// Titles and lists built outside this method are refreshed here. UpdateSessionExpired
			// and UpdateResetTime return at once when nobody is logged in, and true clears the
			// expiry list so it is recreated.
			UpdateModifyTitle();
			UpdateSessionExpired(true);
			UpdateResetTime();
		}

		/// <summary>
		/// Returns whether a valid login exists. If there is none, it focuses the user name and
		/// sets m_bLoginFromOther so that a later successful login closes the popup.
		/// </summary>
		public bool CheckLogin()
		{
			bool bLogin = IsAccountLogin();
			if (!bLogin)
			{
				txUsername.Focus();
				m_bLoginFromOther = true;
			}
			return bLogin;
		}

		/// <summary>
		/// True only when both m_connect and m_account exist and the account's SessionTimeout flag
		/// is false; ShowLoginAfterTimeout makes this false while keeping both objects.
		/// </summary>
		private bool IsAccountLogin()
		{
			bool bLogin = false;
			if ((m_connect != null) && (m_account != null))
			{
				if (m_account.SessionTimeout == false)
				{
					bLogin = true;
				}
			}
			return bLogin;
		}

		/// <summary>
		/// With no login, returns a fresh AccountSession. Otherwise it takes the session from
		/// m_connect and overwrites SessionValid from the local timeout flag.
		/// </summary>
		public AccountSession GetAccountSession()
		{
			if ((m_connect == null) || (m_account == null))
			{
				return new AccountSession();
			}

			AccountSession info = m_connect.RequestSessionCheck(m_account);
			info.SessionValid = !m_account.SessionTimeout;
			return info;
		}

		/// <summary>
		/// Reports NoAccount unless a login exists; it does not look at SessionTimeout, so a
		/// timed-out account still reports its stored right.
		/// </summary>
		public AccountRight GetAccountRight()
		{
			AccountRight right = AccountRight.NoAccount;
			if ((m_connect != null) && (m_account != null))
			{
				right = m_account.Right;
			}
			return right;
		}

		/// <summary>
		/// Called after a timeout. It keeps m_connect and m_account, but marks the session timed
		/// out and shows the Login panel with the user name filled in, so only the password has to
		/// be typed again.
		/// </summary>
		public void ShowLoginAfterTimeout()
		{
			if (m_account == null)
			{
				return;
			}
			ShowFunction(AccountFuncView.Login);
			txPassword.Focus();
			m_bLoginFromOther = true;
			m_account.SessionTimeout = true;
			// Must come after ShowFunction, which empties txUsername and may refill it from the
			// remember-login setting.
			txUsername.Text = CollectUtil.Decrypt(m_account.UserKey);
			// Only shows the network banner if OClient is invalid; the result is ignored.
			CheckNetworkConnection();
		}

		/// <summary>
		/// Empties the input fields, records the panel in m_activeView, sets the grid visibility
		/// for that panel and updates the title. ChangeMyPassword and LoginGuide change only a few
		/// grids, so the other grids stay as the previous panel left them.
		/// </summary>
		private void ShowFunction(AccountFuncView type)
		{
			// Each switch re-enables and empties the user name. Callers that need a prefilled or
			// locked field set it after calling this method.
			txUsername.IsEnabled = true;
			txUsername.Text = string.Empty;
			txPassword.Password = String.Empty;
			txConfirmPassword.Password = string.Empty;

			m_activeView = type;
			if (type == AccountFuncView.Login)
			{
				this.ShowAddAccountGrid.Visibility = Visibility.Collapsed;
				this.BackAllGrid.Visibility = Visibility.Collapsed;

				this.AccountGrid.Visibility = Visibility.Visible;
				this.LoginFuncGrid.Visibility = Visibility.Visible;
				CreateNewFuncGrid.Visibility = Visibility.Collapsed;
				ResetFuncGrid.Visibility = Visibility.Collapsed;
				tbConfirmPassword.Visibility = Visibility.Collapsed;
				txConfirmPassword.Visibility = Visibility.Collapsed;

				ShowAllAccountGrid.Visibility = Visibility.Collapsed;
				AccountInfoGrid.Visibility = Visibility.Collapsed;
				ChangePasswordGrid.Visibility = Visibility.Collapsed;
				LoginGuideGrid.Visibility = Visibility.Collapsed;
				// On the Login panel, the saved user name and the remember box are loaded back
				// from UserSetting.
				CheckRememberLogin(true);
			}
			else if (type == AccountFuncView.New)
			{
				ShowAddAccountGrid.Visibility = Visibility.Collapsed;
				BackAllGrid.Visibility = Visibility.Visible;
				AccountGrid.Visibility = Visibility.Visible;
				LoginFuncGrid.Visibility = Visibility.Collapsed;
				CreateNewFuncGrid.Visibility = Visibility.Visible;
				ResetFuncGrid.Visibility = Visibility.Collapsed;
				tbConfirmPassword.Visibility = Visibility.Visible;
				txConfirmPassword.Visibility = Visibility.Visible;
				ShowAllAccountGrid.Visibility = Visibility.Collapsed;
				AccountInfoGrid.Visibility = Visibility.Collapsed;
				ChangePasswordGrid.Visibility = Visibility.Collapsed;
				LoginGuideGrid.Visibility = Visibility.Collapsed;
			}
			else if (type == AccountFuncView.All)
			{
				ShowAddAccountGrid.Visibility = Visibility.Visible;
				BackAllGrid.Visibility = Visibility.Collapsed;

				ShowAllAccountGrid.Visibility = Visibility.Visible;
				AccountGrid.Visibility = Visibility.Collapsed;
				AccountInfoGrid.Visibility = Visibility.Collapsed;
				ResetFuncGrid.Visibility = Visibility.Collapsed;
				ChangePasswordGrid.Visibility = Visibility.Collapsed;
				LoginGuideGrid.Visibility = Visibility.Collapsed;
				// Showing the list always queries the server again, so the grid shows the result
				// of any create, reset or permission change.
				ShowAllAccount();
			}
			else if (type == AccountFuncView.Reset)
			{
				ShowAddAccountGrid.Visibility = Visibility.Collapsed;
				BackAllGrid.Visibility = Visibility.Visible;
				AccountGrid.Visibility = Visibility.Visible;
				LoginFuncGrid.Visibility = Visibility.Collapsed;
				CreateNewFuncGrid.Visibility = Visibility.Collapsed;
				ResetFuncGrid.Visibility = Visibility.Visible;
				tbConfirmPassword.Visibility = Visibility.Visible;
				txConfirmPassword.Visibility = Visibility.Visible;
				ShowAllAccountGrid.Visibility = Visibility.Collapsed;
				AccountInfoGrid.Visibility = Visibility.Collapsed;
				ChangePasswordGrid.Visibility = Visibility.Collapsed;
				LoginGuideGrid.Visibility = Visibility.Collapsed;
			}
			else if (type == AccountFuncView.AccountInfo)
			{
				ShowAddAccountGrid.Visibility = Visibility.Collapsed;
				BackAllGrid.Visibility = Visibility.Collapsed;

				ShowAllAccountGrid.Visibility = Visibility.Collapsed;
				AccountGrid.Visibility = Visibility.Collapsed;
				AccountInfoGrid.Visibility = Visibility.Visible;
				ResetFuncGrid.Visibility = Visibility.Collapsed;
				ChangePasswordGrid.Visibility = Visibility.Collapsed;
				LoginGuideGrid.Visibility = Visibility.Collapsed;
				// Brings the session Apply button in line with the combo box as soon as the info
				// panel appears.
				CheckApplyEnable();
			}
			else if (type == AccountFuncView.ChangeMyPassword)
			{
				// Normally reached from the AccountInfo panel. It hides that panel and shows the
				// password form, while AccountGrid and the others keep their previous state.
				BackAllGrid.Visibility = Visibility.Visible;
				ChangePasswordGrid.Visibility = Visibility.Visible;

				AccountInfoGrid.Visibility = Visibility.Collapsed;
				LoginGuideGrid.Visibility = Visibility.Collapsed;
			}
			else if (type == AccountFuncView.LoginGuide)
			{
				// Only the login grid is hidden. BeforeCloseAccount and BtnCloseLoginGuide_Click
				// undo this.
				LoginGuideGrid.Visibility = Visibility.Visible;
				AccountGrid.Visibility = Visibility.Collapsed;
			}
			UpdateModifyTitle();
		}

		/// <summary>
		/// Starts from size 18 each time, and Reset uses 15 for its question text. Panels not
		/// listed in the switch keep the previous title text.
		/// </summary>
		private void UpdateModifyTitle()
		{
			tbAccountModifyTitle.FontSize = 18;
			switch (m_activeView)
			{
				case AccountFuncView.New:
					tbAccountModifyTitle.Text = LangManager.Instance.LS("IDS_DLG_CREATE_ACCOUNT");
					break;
				case AccountFuncView.Reset:
					tbAccountModifyTitle.FontSize = 15;
					tbAccountModifyTitle.Text = LangManager.Instance.LS("IDS_MSG_ASK_RESET_PASSWORD");
					break;
				case AccountFuncView.ChangeMyPassword:
					tbAccountModifyTitle.Text = LangManager.Instance.LS("IDS_BUTTON_CHANGE_PASS");
					break;
			}
		}

		private void UpdateResetTime()
		{
			if (m_account == null)
			{
				return;
			}
			// ResetTime is converted with ToLocalTime. BtnChangePassword_Click stores
			// DateTime.UtcNow in it, so the time shown is local.
			tbResetTime.Text = LangManager.Instance.LS("IDS_DLG_RESET_PASS_TIME") + ": " + m_account.ResetTime.ToLocalTime().ToString();
		}

		/// <summary>
		/// Shared by create and reset. The checks run in order, and only the first failing one
		/// shows a message. For example, a blank user name together with mismatched passwords
		/// reports only UsernameError.
		/// </summary>
		private bool CheckCreateNewInputValid()
		{
			bool bValid = false;
			if (String.IsNullOrWhiteSpace(txUsername.Text))
			{
				ShowInputMessage(AccountLoginCheck.UsernameError);
			}
			else if ((String.IsNullOrWhiteSpace(txPassword.Password)) || (String.IsNullOrWhiteSpace(txConfirmPassword.Password)))
			{
				ShowInputMessage(AccountLoginCheck.PasswordError);
			}
			else if (txPassword.Password != txConfirmPassword.Password)
			{
				ShowInputMessage(AccountLoginCheck.PasswordNotMatch);
			}
			else
			{
				bValid = true;
			}

			return bValid;
		}

		/// <summary>
		/// Login has no confirm field, so only the user name and password are checked for blank or
		/// whitespace input.
		/// </summary>
		private bool CheckLoginInputValid()
		{
			bool bValid = false;
			if (String.IsNullOrWhiteSpace(txUsername.Text))
			{
				ShowInputMessage(AccountLoginCheck.UsernameError);
			}
			else if (String.IsNullOrWhiteSpace(txPassword.Password))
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
		/// Order of checks: any blank field gives PasswordError, new not equal to confirm gives
		/// PasswordNotMatch, and old equal to new gives NeedNewPassword. For example, "a", "b", "b"
		/// passes, while "a", "a", "a" gives NeedNewPassword.
		/// </summary>
		private bool CheckChangePassword()
		{
			bool bValid = false;
			if ((String.IsNullOrWhiteSpace(txOriginalPassword.Password)) ||
				(String.IsNullOrWhiteSpace(txCNewPassword.Password)) ||
				(String.IsNullOrWhiteSpace(txCConfirmPassword.Password)))
			{
				ShowInputMessage(AccountLoginCheck.PasswordError);
			}
			else if (txCNewPassword.Password != txCConfirmPassword.Password)
			{
				ShowInputMessage(AccountLoginCheck.PasswordNotMatch);
			}
			else if (txOriginalPassword.Password == txCNewPassword.Password)
			{
				ShowInputMessage(AccountLoginCheck.NeedNewPassword);
			}
			else
			{
				bValid = true;
			}
			return bValid;
		}

		/// <summary>
		/// Needs a login and valid input. It sends a CreateNew exchange with the current session,
		/// the encrypted new name and the AES-encoded password, and UseAccount is set from the
		/// high-permission toggle.
		/// </summary>
		private void BtnCreateNew_Click(object sender, RoutedEventArgs e)
		{
			if (m_connect == null)
			{
				return;
			}
			if (m_account == null)
			{
				return;
			}
			if (CheckCreateNewInputValid() == false)
			{
				return;
			}

			try
			{
				if (OClient.Instance.CheckValid() == false)
				{
					return;
				}

				AccountExchange info = new AccountExchange();
				info.Command = AccountCommand.CreateNew;
				info.session = m_connect.RequestSessionCheck(m_account);
				info.account.UserKey = CollectUtil.Encrypt(txUsername.Text);
				info.account.Password = m_connect.EncodeAESPass(txPassword.Password);
				// IsChecked is a nullable bool, so an indeterminate (null) state counts as
				// unchecked.
				if (BtnHighPermission.IsChecked == true)
				{
					info.account.UseAccount = true;
				}
				else
				{
					info.account.UseAccount = false;
				}
				SystemCmdStatus status = OClient.Instance.System.AccountOperate(info);
				if (status == SystemCmdStatus.Success)
				{
					RuntimeLog.Instance.Log(LogStatus.Success, "Create new account, name: " + txUsername.Text);
					// The All panel reloads the list, so a new account shows up before the success
					// banner appears.
					ShowFunction(AccountFuncView.All);
					ShowSuccessMessage(status);
				}
				else
				{
					ShowLoginMessage(true, status);
					RuntimeLog.Instance.Log(LogStatus.Critical, "Create new account error, msg: " + TranslateCmdMessage(status));
				}
				// The toggle is cleared after both success and failure, but not after an exception
				// or the early return above.
				BtnHighPermission.IsChecked = false;
			}
			catch (Exception ex)
			{
				RuntimeLog.Instance.Exception("Create new account error,", ex);
				OClient.Instance.TakeExecption(ex);
			}
		}

		/// <summary>
		/// Order: validate input, check the network, save the remember-login choice, build
		/// m_account with the encrypted name and hashed password, exchange public keys, set up the
		/// channel, send the login, then decode the response. The login counts only when the AES
		/// channel is ready.
		/// </summary>
		private void BtnLoginAccount_Click(object sender, RoutedEventArgs e)
		{
			if (CheckLoginInputValid() == false)
			{
				return;
			}

			// Read by the finally block. Every path that does not reach the end, including early
			// returns, exceptions and a success reply without a ready AES channel, sets m_connect
			// and m_account back to null.
			bool bLoginOk = false;
			try
			{
				if (!CheckNetworkConnection())
				{
					return;
				}

				// The remember-login setting is written before the attempt, so it is saved even
				// when the login fails.
				CheckRememberLogin(false);

				m_account = new AccountLogin();
				m_account.UserKey = CollectUtil.Encrypt(txUsername.Text);
				m_account.Password = CollectUtil.HashEncrypt(txPassword.Password);
				m_connect = new AccountConnect(true);
				KeyExchange key = new KeyExchange();
				key.UserKey = m_account.UserKey;
				key.ClientPublicKey = m_connect.PublicKey;
				key = OClient.Instance.System.StartAccountConnect(key);
				// An empty server key is shown as AccountNotExist; the finally block then discards
				// the half-built objects.
				if (String.IsNullOrEmpty(key.ServerPublicKey))
				{
					ShowLoginMessage(true, SystemCmdStatus.AccountNotExist);
					return;
				}
				m_connect.SetupConnect(key);

				AccountLogin loginInfo = m_connect.RequestLogin(m_account);
				// Adds a "host / IPv4" string from GetLoginPosition to the request.
				loginInfo.Position = GetLoginPosition();
				AccountLogin response = OClient.Instance.System.AccountLogin(loginInfo);
				if (response.Result == SystemCmdStatus.Success)
				{
					m_connect.DecodeAccountResponse(response);
					if (m_connect.AESReady)
					{
						m_account.CompleteLogin(response);
						LoginName = CollectUtil.Decrypt(m_account.UserKey);
						// Kept for later admin password resets, which send it as OriginalPassword.
						m_csOriginalPass = m_connect.EncodeAESPass(txPassword.Password);

						tbAccountInfoName.Text = LoginName;
						UpdateResetTime();
						UpdateSessionExpired(false);
						// When the panel was not opened from settings, the info panel is shown,
						// the list is loaded and m_bLoginFromOther is forced on so the popup
						// closes just below. From settings, the popup closes only if CheckLogin or
						// a timeout set the flag earlier.
						if (!m_bShowFromSetting)
						{
							ShowFunction(AccountFuncView.AccountInfo);
							ShowAllAccount();
							m_bLoginFromOther = true;
						}
						else
						{
							ShowFunction(AccountFuncView.All);
						}

						if (m_bLoginFromOther)
						{
							m_bLoginFromOther = false;
							PopupCreator.Instance.Close(PopupViewType.Account);
						}
						ShowLoginMessage(false);
						ManagerWnd.Instance.GetWindow().UpdateAccount(true);
						PopupCreator.Instance.RefreshSmtpLogin();
						RuntimeLog.Instance.Log(LogStatus.Success, "Login account, name: " + LoginName);
						bLoginOk = true;
					}
				}
				else
				{
					ShowLoginMessage(true, response.Result);
					// Switches the guide link to its error wording; CheckRememberLogin(true) puts
					// back the normal wording when the Login panel is shown again.
					tbLoginGuide.Text = LanguagePack.LangManager.Instance.LS("IDS_DLG_LOGINERR_TIPLINK");
					RuntimeLog.Instance.Log(LogStatus.Critical, "Login account error, msg: " + TranslateCmdMessage(response.Result));
				}
			}
			catch (Exception ex)
			{
				RuntimeLog.Instance.Exception("Login account error,", ex);
				OClient.Instance.TakeExecption(ex);
			}
			finally
			{
				if (bLoginOk == false)
				{
					m_connect = null;
					m_account = null;
				}
				// The typed password is cleared on every path, including success, failure and
				// exceptions.
				txPassword.Password = string.Empty;
			}
		}

		/// <summary>
		/// Picks the first IPv4 address of the local host. With none, the address stays empty,
		/// giving for example "PC01 / ". DNS errors are caught by the login handler's catch.
		/// </summary>
		private string GetLoginPosition()
		{
			string hostName = Dns.GetHostName();
			string address = "";
			IPHostEntry ipEntry = Dns.GetHostEntry(hostName);
			foreach (IPAddress ip in ipEntry.AddressList)
			{
				if (ip.AddressFamily == AddressFamily.InterNetwork)
				{
					address = ip.ToString();
					break;
				}
			}
			return hostName + " / " + address;
		}

		private void Grid_Loaded(object sender, RoutedEventArgs e)
		{
			txUsername.Focus();
		}

		/// <summary>
		/// Loads all accounts into m_vAllAccount, wraps each one as an AccountInfoItem for the
		/// grid, and enables Create only for HighPermission or Administrator rights. The grid is
		/// filled whatever the status, and only SessionTimeout raises a banner.
		/// </summary>
		private void ShowAllAccount()
		{
			if (m_connect == null)
			{
				return;
			}
			if (m_account == null)
			{
				return;
			}
			try
			{
				if (OClient.Instance.CheckValid() == false)
				{
					return;
				}

				AccountSession session = m_connect.RequestSessionCheck(m_account);
				SystemCmdStatus status = OClient.Instance.System.QueryAllAccount(session, out m_vAllAccount);
				List<AccountInfoItem> info = new List<AccountInfoItem>();
				foreach (AccountInfo account in m_vAllAccount)
				{
					info.Add(new AccountInfoItem(account));
				}
				AccountDataGrid.ItemsSource = info;

				if ((GetAccountRight() == AccountRight.HighPermission) ||
					(GetAccountRight() == AccountRight.Administrator))
				{
					BtnShowCreate.IsEnabled = true;
				}
				else
				{
					BtnShowCreate.IsEnabled = false;
				}

				if (status == SystemCmdStatus.SessionTimeout)
				{
					ShowLoginMessage(true, status);
				}
			}
			catch (Exception ex)
			{
				RuntimeLog.Instance.Exception("Show all account error,", ex);
				OClient.Instance.TakeExecption(ex);
			}
		}

		/// <summary>
		/// show=true shows an alert with the translated status, and false hides the banner; the
		/// default status is the enum's zero value.
		/// </summary>
		private void ShowLoginMessage(bool show, SystemCmdStatus status = default(SystemCmdStatus))
		{
			if (show)
			{
				StatusBanner.ShowAlertMessage(TranslateCmdMessage(status));
			}
			else
			{
				StatusBanner.Visibility = Visibility.Collapsed;
			}
		}

		private void ShowSuccessMessage(SystemCmdStatus status)
		{
			StatusBanner.ShowSuccessMessage(TranslateCmdMessage(status));
		}

		private void ShowInputMessage(AccountLoginCheck status)
		{
			StatusBanner.ShowAlertMessage(TranslateLoginMessage(status));
		}

		/// <summary>
		/// Maps each known status to a language string. Any status not listed falls back to the
		/// generic login error text.
		/// </summary>
		public string TranslateCmdMessage(SystemCmdStatus status)
		{
			string message = string.Empty;
			switch (status)
			{
				case SystemCmdStatus.Success:
					message = LangManager.Instance.LS("IDS_MSG_ACCOUNT_TASK_SUCCESS");
					break;
				case SystemCmdStatus.SessionTimeout:
					message = LangManager.Instance.LS("IDS_MSG_SESSION_TIMEOUT");
					break;
				case SystemCmdStatus.PermissionFailed:
					message = LangManager.Instance.LS("IDS_MSG_SESSION_PERMISSION_FAILED");
					break;
				case SystemCmdStatus.AccountExist:
					message = LangManager.Instance.LS("IDS_MSG_SESSION_ACCOUNT_EXISTED");
					break;
				case SystemCmdStatus.AccountNotExist:
					message = LangManager.Instance.LS("IDS_MSG_SESSION_ACCOUNT_NOT_EXISTED");
					break;
				case SystemCmdStatus.ErrorPassword:
					message = LangManager.Instance.LS("IDS_MSG_ACCOUNT_LOGINPASS_ERROR");
					break;
				case SystemCmdStatus.AdminProtected:
					message = LangManager.Instance.LS("IDS_MSG_SESSION_ADMIN_PROTECTED");
					break;
				case SystemCmdStatus.ProtectLogin:
					message = LangManager.Instance.LS("IDS_MSG_SESSION_PROTECT_LOGIN");
					break;
				default:
					message = LangManager.Instance.LS("IDS_MSG_ACCOUNT_LOGIN_ERROR");
					break;
			}
			return message;
		}

		/// <summary>
		/// An AccountLoginCheck value not listed here yields an empty message.
		/// </summary>
		public string TranslateLoginMessage(AccountLoginCheck status)
		{
			string message = string.Empty;
			switch (status)
			{
				case AccountLoginCheck.UsernameError:
					message = LangManager.Instance.LS("IDS_MSG_ACCOUNT_USERNAME_ERROR");
					break;
				case AccountLoginCheck.PasswordError:
					message = LangManager.Instance.LS("IDS_MSG_ACCOUNT_PASSWORD_ERROR");
					break;
				case AccountLoginCheck.PasswordNotMatch:
					message = LangManager.Instance.LS("IDS_MSG_ACCOUNT_PASSWORD_NOT_MATCH");
					break;
				case AccountLoginCheck.NeedNewPassword:
					message = LangManager.Instance.LS("IDS_MSG_ACCOUNT_NEW_PASSWORD");
					break;
			}
			return message;
		}

		/// <summary>
		/// Takes the grid's current row, switches to the Reset panel and then fills in and locks
		/// the user name. This order is needed because ShowFunction empties and re-enables that
		/// field.
		/// </summary>
		private void btnResetPasswd_Click(object sender, RoutedEventArgs e)
		{
			AccountInfoItem item = AccountDataGrid.CurrentItem as AccountInfoItem;
			if (item == null)
			{
				return;
			}
			AccountInfo account = item.Account;
			if (account == null)
			{
				return;
			}

			ShowFunction(AccountFuncView.Reset);
			txUsername.Text = account.DisplayName;
			txUsername.IsEnabled = false;
		}

		/// <summary>
		/// Needs a selected row, a login and the user's confirmation. It sends a Delete exchange
		/// with the row's UserKey as stored, without encrypting it again, and reloads the list on
		/// success.
		/// </summary>
		private void btnDeleteAccount_Click(object sender, RoutedEventArgs e)
		{
			AccountInfoItem item = AccountDataGrid.CurrentItem as AccountInfoItem;
			if (item == null)
			{
				return;
			}
			AccountInfo account = item.Account;
			if (account == null)
			{
				return;
			}

			if (m_connect == null)
			{
				return;
			}
			if (m_account == null)
			{
				return;
			}

			// A YesNo box returns only Yes or No, so anything other than No goes on to delete.
			if (System.Windows.MessageBox.Show(LangManager.Instance.LS("IDS_MSG_ASK_DELETE_ACCOUNT") + ": " + account.DisplayName, "DRAVONIX", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
			{
				return;
			}

			try
			{
				if (OClient.Instance.CheckValid() == false)
				{
					return;
				}

				AccountExchange info = new AccountExchange();
				info.Command = AccountCommand.Delete;
				info.session = m_connect.RequestSessionCheck(m_account);
				info.account.UserKey = account.UserKey;
				SystemCmdStatus status = OClient.Instance.System.AccountOperate(info);
				if (status == SystemCmdStatus.Success)
				{
					ShowAllAccount();
					ShowSuccessMessage(status);
					RuntimeLog.Instance.Log(LogStatus.Success, "Delete account, name: " + CollectUtil.Decrypt(account.UserKey));
				}
				else
				{
					ShowLoginMessage(true, status);
					RuntimeLog.Instance.Log(LogStatus.Critical, "Delete account error, msg: " + TranslateCmdMessage(status));
				}
			}
			catch (Exception ex)
			{
				RuntimeLog.Instance.Exception("Delete account error,", ex);
				OClient.Instance.TakeExecption(ex);
			}
		}

		/// <summary>
		/// Only enables Apply, and only for a ToggleButton with a non-empty string Tag while the
		/// grid has a current row. The toggle's value is not read here.
		/// </summary>
		private void ToggleButton_Click(object sender, RoutedEventArgs e)
		{
			ToggleButton btn = sender as ToggleButton;
			if (btn == null)
			{
				return;
			}
			if (string.IsNullOrEmpty(btn.Tag as string))
			{
				return;
			}
			AccountInfoItem item = AccountDataGrid.CurrentItem as AccountInfoItem;
			if (item == null)
			{
				return;
			}
			BtnApplyPermission.IsEnabled = true;
		}

		/// <summary>
		/// Sends the whole m_vAllAccount list with the session and reloads the list whether or not
		/// it succeeded. Apply is disabled afterwards, even after an exception, but not after the
		/// early returns.
		/// </summary>
		private void BtnApplyPermission_Click(object sender, RoutedEventArgs e)
		{
			if (m_connect == null)
			{
				return;
			}
			if (m_account == null)
			{
				return;
			}

			try
			{
				if (OClient.Instance.CheckValid() == false)
				{
					return;
				}

				AccountSession info = m_connect.RequestSessionCheck(m_account);
				SystemCmdStatus status = OClient.Instance.System.UpdateAccountPermission(info, m_vAllAccount);
				if (status != SystemCmdStatus.Success)
				{
					ShowLoginMessage(true, status);
					RuntimeLog.Instance.Log(LogStatus.Critical, "Apply account permission error, msg: " + TranslateCmdMessage(status));
				}
				else
				{
					ShowSuccessMessage(SystemCmdStatus.Success);
					RuntimeLog.Instance.Log(LogStatus.Success, "Apply permission.");
				}
				ShowAllAccount();
			}
			catch (Exception ex)
			{
				RuntimeLog.Instance.Exception("Apply permission error,", ex);
				OClient.Instance.TakeExecption(ex);
			}
			BtnApplyPermission.IsEnabled = false;
		}

		/// <summary>
		/// Reuses the create-account checks, so a new password and its confirmation are required.
		/// The target name comes from the locked user name field that btnResetPasswd_Click filled,
		/// and it is encrypted again here.
		/// </summary>
		private void BtnReset_Click(object sender, RoutedEventArgs e)
		{
			if (m_connect == null)
			{
				return;
			}
			if (m_account == null)
			{
				return;
			}
			if (CheckCreateNewInputValid() == false)
			{
				return;
			}

			try
			{
				if (OClient.Instance.CheckValid() == false)
				{
					return;
				}

				AccountExchange info = new AccountExchange();
				info.Command = AccountCommand.ResetPassword;
				info.session = m_connect.RequestSessionCheck(m_account);
				// Captured once so the request and the log line use the same name.
				string csUsername = txUsername.Text;
				info.account.UserKey = CollectUtil.Encrypt(csUsername);
				info.account.Password = m_connect.EncodeAESPass(txPassword.Password);
				// This is the logged-in user's own login password, saved at login, not the
				// password of the account being reset.
				info.account.OriginalPassword = m_csOriginalPass;
				SystemCmdStatus status = OClient.Instance.System.AccountOperate(info);
				if (status == SystemCmdStatus.Success)
				{
					ShowFunction(AccountFuncView.All);
					ShowSuccessMessage(status);
					RuntimeLog.Instance.Log(LogStatus.Success, "Reset account password, name: " + csUsername);
				}
				else
				{
					ShowLoginMessage(true, status);
					RuntimeLog.Instance.Log(LogStatus.Critical, "Reset account password error, msg: " + TranslateCmdMessage(status));
				}
			}
			catch (Exception ex)
			{
				RuntimeLog.Instance.Exception("Reset password error,", ex);
				OClient.Instance.TakeExecption(ex);
			}
		}

		/// <summary>
		/// Sends the logout request and then clears all local state. If AccountLogout throws,
		/// ResetAccount is skipped and the login remains.
		/// </summary>
		private void BtnLogout_Click(object sender, RoutedEventArgs e)
		{
			if (m_connect == null)
			{
				return;
			}
			if (m_account == null)
			{
				return;
			}
			try
			{
				if (OClient.Instance.CheckValid() == false)
				{
					return;
				}

				AccountSession session = m_connect.RequestSessionCheck(m_account);
				OClient.Instance.System.AccountLogout(session);
				ResetAccount();
				RuntimeLog.Instance.Log(LogStatus.Success, "Logout account, name: " + CollectUtil.Decrypt(session.UserKey));
			}
			catch (Exception ex)
			{
				RuntimeLog.Instance.Exception("Account logout error,", ex);
				OClient.Instance.TakeExecption(ex);
			}
		}

		/// <summary>
		/// ShowFunction(Login) first loads the remember-login values into the form, and
		/// CheckRememberLogin(false) then writes those same values back. After that the session
		/// objects are dropped, the grid is bound to the emptied list and the main window is told
		/// the account is gone.
		/// </summary>
		public void ResetAccount()
		{
			ShowLoginMessage(false);
			ShowFunction(AccountFuncView.Login);
			CheckRememberLogin(false);
			m_connect = null;
			m_account = null;
			txPassword.Password = string.Empty;
			txConfirmPassword.Password = string.Empty;
			m_vAllAccount.Clear();
			AccountDataGrid.ItemsSource = m_vAllAccount;
			ManagerWnd.Instance.GetWindow().UpdateAccount(false);
		}

		/// <summary>
		/// Enter runs the login only while the Login panel is active. The handler does not use its
		/// arguments, so passing null is fine. Focus then returns to the user name.
		/// </summary>
		private void txPassword_KeyUp(object sender, KeyEventArgs e)
		{
			if (m_activeView == AccountFuncView.Login)
			{
				if (e.Key == Key.Return)
				{
					BtnLoginAccount_Click(null, null);
					txUsername.Focus();
				}
			}
		}

		private void BtnShowCreate_Click(object sender, RoutedEventArgs e)
		{
			ShowFunction(AccountFuncView.New);
		}

		/// <summary>
		/// From the password form, Back returns to the info panel and clears the three password
		/// boxes. From any other panel it goes to the account list.
		/// </summary>
		private void BtnBackAll_Click(object sender, RoutedEventArgs e)
		{
			if (m_activeView == AccountFuncView.ChangeMyPassword)
			{
				ShowFunction(AccountFuncView.AccountInfo);
				ResetChangePassword();
				return;
			}
			ShowFunction(AccountFuncView.All);
		}

		/// <summary>
		/// Opens a history window that is owned by the main window and not modal, and hands it
		/// OClient.Instance.System.
		/// </summary>
		private void BtnShowHistory_Click(object sender, RoutedEventArgs e)
		{
			AccountHistoryWindow window = new AccountHistoryWindow();

			window.SetupAccount(OClient.Instance.System);
			window.Owner = Application.Current.MainWindow;
			window.Show();
		}

		/// <summary>
		/// Called before the popup closes. If the guide is showing, the login grid is restored
		/// directly rather than through ShowFunction, so the fields are not emptied; m_activeView
		/// stays LoginGuide.
		/// </summary>
		public void BeforeCloseAccount()
		{
			if (m_activeView == AccountFuncView.LoginGuide)
			{
				LoginGuideGrid.Visibility = Visibility.Collapsed;
				AccountGrid.Visibility = Visibility.Visible;
				CheckRememberLogin(true);
			}
		}

		private void BtnShowChangePassword_Click(object sender, RoutedEventArgs e)
		{
			ShowFunction(AccountFuncView.ChangeMyPassword);
		}

		/// <summary>
		/// Builds the expiry choices when the list is empty or reload is requested, binds them by
		/// Duration, and then selects the account's saved SessionExpired.
		/// </summary>
		private void UpdateSessionExpired(bool bReload)
		{
			if (m_account == null)
			{
				return;
			}

			if (bReload)
			{
				m_vExpiredList.Clear();
			}
			if (m_vExpiredList.Count <= 0)
			{
				// Six fixed choices: TimeSpan(0,5,0) is 5 minutes, then 10 and 30 minutes, 1 hour
				// and 8 hours, and TimeSpan(1,0,0,0) is one day.
				m_vExpiredList.Add(new SessionExpiredItem(new TimeSpan(0, 5, 0)));
				m_vExpiredList.Add(new SessionExpiredItem(new TimeSpan(0, 10, 0)));
				m_vExpiredList.Add(new SessionExpiredItem(new TimeSpan(0, 30, 0)));
				m_vExpiredList.Add(new SessionExpiredItem(new TimeSpan(1, 0, 0)));
				m_vExpiredList.Add(new SessionExpiredItem(new TimeSpan(8, 0, 0)));
				m_vExpiredList.Add(new SessionExpiredItem(new TimeSpan(1, 0, 0, 0)));

				cbAccountExpire.ItemsSource = m_vExpiredList;
				cbAccountExpire.SelectedValuePath = "Duration";
			}
			cbAccountExpire.SelectedValue = m_account.SessionExpired;
		}

		private void cbAccountExpire_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			CheckApplyEnable();
		}

		/// <summary>
		/// Enables Apply only when the chosen duration differs from the saved one. For example,
		/// with 10 minutes saved, choosing 30 minutes enables it and choosing 10 again disables it.
		/// </summary>
		private void CheckApplyEnable()
		{
			if (m_account == null)
			{
				return;
			}
			if (cbAccountExpire.SelectedValue == null)
			{
				return;
			}
			if ((TimeSpan)cbAccountExpire.SelectedValue != m_account.SessionExpired)
			{
				BtnApplySession.IsEnabled = true;
			}
			else
			{
				BtnApplySession.IsEnabled = false;
			}
		}

		/// <summary>
		/// Sends an AccountInfo that carries only the chosen SessionExpired. On success the local
		/// copy is updated, so CheckApplyEnable compares against the new value.
		/// </summary>
		private void BtnApplySession_Click(object sender, RoutedEventArgs e)
		{
			if (m_connect == null)
			{
				return;
			}
			if (m_account == null)
			{
				return;
			}
			if (cbAccountExpire.SelectedValue == null)
			{
				return;
			}

			try
			{
				if (OClient.Instance.CheckValid() == false)
				{
					return;
				}

				AccountSession session = m_connect.RequestSessionCheck(m_account);
				AccountInfo accountInfo = new AccountInfo();
				accountInfo.SessionExpired = (TimeSpan)cbAccountExpire.SelectedValue;
				SystemCmdStatus status = OClient.Instance.System.SaveAccountSessionExpired(session, accountInfo);
				if (status != SystemCmdStatus.Success)
				{
					ShowLoginMessage(true, status);
					RuntimeLog.Instance.Log(LogStatus.Critical, "Apply account session expire error, msg: " + TranslateCmdMessage(status));
				}
				else
				{
					BtnApplySession.IsEnabled = false;
					m_account.SessionExpired = accountInfo.SessionExpired;
					ShowSuccessMessage(SystemCmdStatus.Success);
					RuntimeLog.Instance.Log(LogStatus.Success, "Apply session expired, name: " + CollectUtil.Decrypt(session.UserKey));
				}
			}
			catch (Exception ex)
			{
				RuntimeLog.Instance.Exception("Account apply session expire error,", ex);
				OClient.Instance.TakeExecption(ex);
			}
		}

		/// <summary>
		/// A null param means "from settings". Any other param is cast to bool, and a different
		/// type throws. With a valid login the matching panel is shown; otherwise only the network
		/// check runs.
		/// </summary>
		public void SetupStartOption(object param)
		{
			m_bShowFromSetting = true;
			if (param != null)
			{
				m_bShowFromSetting = (bool)param;
			}

			if (IsAccountLogin())
			{
				if (m_bShowFromSetting)
				{
					ShowFunction(AccountFuncView.All);
				}
				else
				{
					ShowFunction(AccountFuncView.AccountInfo);
				}
			}
			else
			{
				CheckNetworkConnection();
			}
		}

		/// <summary>
		/// Shows the network-down banner when OClient is invalid and returns the same result, so
		/// callers can stop early.
		/// </summary>
		private bool CheckNetworkConnection()
		{
			bool bOk = OClient.Instance.CheckValid();
			if (!bOk)
			{
				StatusBanner.ShowAlertMessage(LangManager.Instance.LS("IDS_MSG_NETWORK_DOWN"));
			}
			return bOk;
		}

		private void ResetChangePassword()
		{
			txOriginalPassword.Password = string.Empty;
			txCNewPassword.Password = string.Empty;
			txCConfirmPassword.Password = string.Empty;
		}

		/// <summary>
		/// Uses the name in tbAccountInfoName, which was set from LoginName at login, and sends the
		/// old and new passwords AES-encoded. On success the reset time is set to now in UTC
		/// locally. The three boxes are cleared after the try, even on failure or an exception, but
		/// not after the early returns.
		/// </summary>
		private void BtnChangePassword_Click(object sender, RoutedEventArgs e)
		{
			if (m_connect == null)
			{
				return;
			}
			if (m_account == null)
			{
				return;
			}
			if (CheckChangePassword() == false)
			{
				return;
			}

			try
			{
				if (OClient.Instance.CheckValid() == false)
				{
					return;
				}

				AccountExchange info = new AccountExchange();
				info.Command = AccountCommand.ChangeSelfPassword;
				info.session = m_connect.RequestSessionCheck(m_account);
				info.account.UserKey = CollectUtil.Encrypt(tbAccountInfoName.Text);
				info.account.Password = m_connect.EncodeAESPass(txCNewPassword.Password);
				info.account.OriginalPassword = m_connect.EncodeAESPass(txOriginalPassword.Password);
				SystemCmdStatus status = OClient.Instance.System.AccountOperate(info);
				if (status == SystemCmdStatus.Success)
				{
					ShowFunction(AccountFuncView.AccountInfo);
					m_account.ResetTime = DateTime.UtcNow;
					UpdateResetTime();
					ShowSuccessMessage(status);
					RuntimeLog.Instance.Log(LogStatus.Success, "Reset account password, name: " + tbAccountInfoName.Text);
				}
				else
				{
					ShowLoginMessage(true, status);
					RuntimeLog.Instance.Log(LogStatus.Critical, "Reset account password error, msg: " + TranslateCmdMessage(status));
				}
			}
			catch (Exception ex)
			{
				RuntimeLog.Instance.Exception("Reset password error,", ex);
				OClient.Instance.TakeExecption(ex);
			}
			ResetChangePassword();
		}

		/// <summary>
		/// With bLoad true, it copies the settings into the form and restores the normal guide link
		/// text. With false, it stores the check box and user name and saves them. For example, an
		/// unchecked box stores an empty LoginName.
		/// </summary>
		private void CheckRememberLogin(bool bLoad)
		{
			if (bLoad)
			{
				if (UserSetting.Instance.Data.RememberLogin)
				{
					txUsername.Text = UserSetting.Instance.Data.LoginName;
				}
				else
				{
					txUsername.Text = string.Empty;
				}
				ChkSaveLogin.IsChecked = UserSetting.Instance.Data.RememberLogin;
				tbLoginGuide.Text = LanguagePack.LangManager.Instance.LS("IDS_DLG_LOGIN_TIPLINK");
			}
			else
			{
				// A null (indeterminate) IsChecked counts as not remembering.
				bool bSave = ChkSaveLogin.IsChecked == true ? true : false;
				UserSetting.Instance.Data.RememberLogin = bSave;
				if (bSave)
				{
					UserSetting.Instance.Data.LoginName = txUsername.Text;
				}
				else
				{
					UserSetting.Instance.Data.LoginName = string.Empty;
				}
				UserSetting.Instance.Save();
			}
		}

		private void linkLoginGuide_Click(object sender, RoutedEventArgs e)
		{
			ShowFunction(AccountFuncView.LoginGuide);
		}

		private void BtnCloseLoginGuide_Click(object sender, RoutedEventArgs e)
		{
			ShowFunction(AccountFuncView.Login);
		}

		/// <summary>
		/// All six close buttons share this handler, which closes the Account popup without
		/// changing the login state.
		/// </summary>
		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			PopupCreator.Instance.Close(PopupViewType.Account);
		}
	}
}
