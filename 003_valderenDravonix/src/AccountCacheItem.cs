/*
 * Keeps one account's server-side login state: the stored credentials, a server-mode
 * AccountConnect and two timestamps that bound the session. InitialConnect must come before Login,
 * because Login decrypts the password with the RSA key that the exchange creates; without it the
 * decoded login has no user key and fails as InvalidAccountName. A successful Login opens the
 * session window, and CheckSession and GetValidTime measure client check times against it. Logout
 * clears the keys, so checks report SessionNull until another login.
 */
using System;


namespace valderen.Dravonix
{
    class AccountCacheItem
    {
        AccountLogin m_login = null;
        /// <summary>
        /// Newest accepted check time; a session whose CheckTime is not strictly later is rejected.
        /// </summary>
        DateTime m_lastChecked = new DateTime();
        /// <summary>
        /// Start of the validity window; it is reset to the default DateTime once the window has
        /// expired.
        /// </summary>
        DateTime m_lastValid = new DateTime();

        AccountConnect m_connect = new AccountConnect(false);
        /// <summary>
        /// Taken from the configured session minutes, so 10 gives a 10-minute window;
        /// AccountControl replaces it per account through UpdateSessionExpired.
        /// </summary>
        TimeSpan m_expired = new TimeSpan(0, Config.Instance.Data.AccountSessionTime, 0);

        public SystemCmdStatus Status { get { return m_login.Result; } }
        public DateTime LoginErrorTime { set; get; }

        // AES timeout method
        public DateTime ResetTime { set; get; }
        public AccountCacheItem(AccountLogin account) { m_login = account; }

        // add initial field cache
        public string DisplayName { set; get; }
        public int UserID { set; get; }
        public string LastLoginPosition { set; get; }

        public void InitialConnect(KeyExchange connect)
        {
            m_connect.SetupConnect(connect);
        }

        /// <summary>
        /// The user key is checked before the RSA-decrypted password, so a wrong key reports
        /// InvalidAccountName whatever the password.
        /// </summary>
        public AccountLogin Login(AccountLogin input)
        {
            AccountLogin requestPassword = m_connect.DecodeLogin(input);
            requestPassword.LoginTime = DateTime.UtcNow;
            m_login.LoginTime = requestPassword.LoginTime;
            if (requestPassword.UserKey == m_login.UserKey)
            {
                if (requestPassword.Password == m_login.Password)
                {
                    requestPassword.Result = SystemCmdStatus.Success;
                    m_lastChecked = requestPassword.LoginTime;
                    m_lastValid = requestPassword.LoginTime;

                    // Needs Result to be Success already, since FinishAccountLogin builds the AES
                    // key only then.
                    m_connect.FinishAccountLogin(requestPassword);
                    requestPassword.SessionExpired = m_expired;
                    requestPassword.ResetTime = ResetTime;

                    // update Cache field
                    LastLoginPosition = input.Position;
                }
                else
                {
                    requestPassword.Result = SystemCmdStatus.ErrorPassword;
                }
            }
            else
            {
                requestPassword.Result = SystemCmdStatus.InvalidAccountName;
            }
            requestPassword.Password = string.Empty; // clear password for store in unsecure memory
            return requestPassword;
        }

        /// <summary>
        /// Example with a 10-minute expiry and a window start of 12:00: a check at 12:05 returns
        /// SessionValid and, with bExtend, moves the start to 12:05; a check at 12:16 is then 11
        /// minutes past the start, so it returns SessionTimeout. SessionNotMatch comes only from an
        /// exception during the check.
        /// </summary>
        public SystemCmdStatus CheckSession(AccountSession session, bool bExtend)
        {
            SystemCmdStatus retStatus = SystemCmdStatus.Default;
            try
            {
                if (m_connect.IsSessionValid(session))
                {
                    retStatus = SystemCmdStatus.SessionTimeout;
                    // The last check time advances even when the window has expired, so the same
                    // CheckTime is never accepted twice.
                    if (session.CheckTime > m_lastChecked)
                    {
                        m_lastChecked = session.CheckTime;

                        if ((session.CheckTime - m_lastValid) < m_expired)
                        {
                            retStatus = SystemCmdStatus.SessionValid;
                            if (bExtend == true) m_lastValid = session.CheckTime;
                        }
                        else
                        {
                            // Measured from the default DateTime, every later CheckTime is far
                            // past the expiry, so checks keep timing out until the next Login.
                            m_lastValid = new DateTime();
                        }
                    }
                }
                else
                {
                    retStatus = SystemCmdStatus.SessionNull;
                }
            }
            catch (Exception ex)
            {
                retStatus = SystemCmdStatus.SessionNotMatch;
                RuntimeLog.Instance.Exception("CheckSession failed,", ex);                
            }
            return retStatus;
        }

        /// <summary>
        /// On any exception it logs and returns an empty string.
        /// </summary>
        public string DecryptPassword(string csPassword)
        {
            string retPassword = string.Empty;
            try
            {
                retPassword = m_connect.DecodeAESPass(csPassword);
            }
            catch (Exception ex)
            {
                string csTxt = string.Format("DecryptPassword failed, user key:{0},", CollectUtil.Decrypt(m_login.UserKey));
                RuntimeLog.Instance.Exception(csTxt, ex);
            }
            return retPassword;
        }

        public void UpdatePassword(string csPassword)
        {
            m_login.Password = csPassword;
        }

        public void Logout()
        {
            m_connect.ResetConnect();
        }

        public void UpdateSessionExpired(TimeSpan duration) { m_expired = duration; }

        public bool ConfirmPassword(string userKey, string csPassword)
        {
            bool retValue = false;
            if(m_login.UserKey == userKey)
            {
                if(m_login.Password == csPassword)
                {
                    retValue = true;
                }
            }
            return retValue;
        }

        /// <summary>
        /// With a 10-minute expiry, a start of 12:00 and a CheckTime of 12:04, this returns 6
        /// minutes.
        /// </summary>
        public TimeSpan GetValidTime(AccountSession session)
        {
            return m_expired - (session.CheckTime - m_lastValid);
        }
    }
}
