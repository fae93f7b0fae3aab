/*
 * Handles account requests on the server, keeping one AccountCacheItem per account in a dictionary
 * keyed by the encrypted user key, with DB.DBAccess for records and history. InitialAccount must
 * run first: it seeds a default administrator when the table is empty and fills the cache. A
 * client then calls InitialConnection, then AccountLogin, and sends its session with later calls,
 * which pass through CheckPermission; there the cached item validates and extends the session
 * before the database record decides permission. Session checks, logins and the create, delete and
 * password commands run under the _accessKey lock.
 */
using System;
using System.Collections.Generic;


namespace valderen.Dravonix
{
    class AccountControl
    {
        DB.DBAccess m_dbAccess = null;
        readonly object _accessKey = new object();
        /// <summary>
        /// Keyed by the encrypted user key exactly as clients send it; InitialAccount and
        /// CreateNewAccount add entries and DeleteAccount removes them.
        /// </summary>
        Dictionary<string, AccountCacheItem> m_mapAccount = new Dictionary<string, AccountCacheItem>();
        // record admin string
        string m_adminUserKey = string.Empty;

        public AccountControl(DB.DBAccess db)
        {
            m_dbAccess = db;
        }

        /// <summary>
        /// Call once at startup, because AddAccountToMap uses Dictionary.Add and a second call
        /// throws on the first duplicate key. The admin key starts as the configured name and is
        /// replaced by any stored record whose IsAdmin is true; if there are several, the last in
        /// query order wins.
        /// </summary>
        public void InitialAccount()
        {
            // first time of Dravonix, check for default account name/password
            if(string.IsNullOrEmpty(Config.Instance.Data.DefaultAccountName))
                Config.Instance.Data.DefaultAccountName = CollectUtil.Encrypt("admin");
            if(string.IsNullOrEmpty(Config.Instance.Data.DefaultAccountPass))
                Config.Instance.Data.DefaultAccountPass = CollectUtil.HashEncrypt("dravonix");

            m_adminUserKey = Config.Instance.Data.DefaultAccountName;

            List<AccountInfo> vInfo = m_dbAccess.QueryAllAccountPassword();
            if (vInfo.Count == 0)
            {
                // create new admin account in database
                AccountInfo info = new AccountInfo();
                info.UserKey = m_adminUserKey;
                info.Password = Config.Instance.Data.DefaultAccountPass;
                info.CreateTime = DateTime.UtcNow;
                info.ResetTime = info.CreateTime;
                info.SessionExpired = new TimeSpan(0, Config.Instance.Data.AccountSessionTime, 0);
                info.UseAccount = true;
                m_dbAccess.InsertAccountInfo(info);

                // Re-queried so the cache is filled from the stored admin row rather than the
                // local object.
                vInfo = m_dbAccess.QueryAllAccountPassword();

                SaveAccountEvent(m_adminUserKey, AccountEvent.CreateNewAccount, GetAccountName(m_adminUserKey), true);
            }

            // clear user password for security
            Config.Instance.ResetPass();

            // add user info to cache
            foreach(AccountInfo info in vInfo)
            {
                if (info.IsAdmin())
                    m_adminUserKey = info.UserKey;
                AddAccountToMap(info);
            }
        }

        /// <summary>
        /// Builds a cache entry from a stored record: it copies the key and password into the
        /// credential object, decrypts the display name from the key, and applies the account's own
        /// session expiry and ResetTime.
        /// </summary>
        void AddAccountToMap(AccountInfo info)
        {
            AccountLogin keyInfo = new AccountLogin();
            keyInfo.UserKey = info.UserKey;
            keyInfo.Password = info.Password;

            AccountCacheItem item = new AccountCacheItem(keyInfo);
            item.DisplayName = CollectUtil.Decrypt(keyInfo.UserKey);
            item.UserID = info.UserID;
            item.UpdateSessionExpired(info.SessionExpired);
            item.ResetTime = info.ResetTime;
            m_mapAccount.Add(keyInfo.UserKey, item);
        }

        /// <summary>
        /// Returns the same object it receives; ServerPublicKey is filled only when the user key
        /// decrypts and names a cached account. A blank user key or client public key returns at
        /// once with no history record, while an undecodable or unknown key is recorded as a failed
        /// event under the administrator.
        /// </summary>
        public KeyExchange InitialConnection(KeyExchange connect)
        {
            if(string.IsNullOrWhiteSpace(connect.UserKey))
            {
                return connect;
            }
            if (string.IsNullOrWhiteSpace(connect.ClientPublicKey))
            {
                return connect;
            }

            lock (_accessKey)
            {
                try
                {
                    // A key that fails to decrypt ends the exchange in the catch below.
                    string deName = CollectUtil.Decrypt(connect.UserKey);
                }
                catch (Exception ex)
                {
                    string csTxt = string.Format("InitialConnection username decode failed, user key:{0},", connect.UserKey);
                    RuntimeLog.Instance.Exception(csTxt, ex);
                    SaveAccountEvent(m_adminUserKey, AccountEvent.Login, "User key failed: " + connect.UserKey, false);
                    return connect;
                }

                if (m_mapAccount.ContainsKey(connect.UserKey))
                {
                    m_mapAccount[connect.UserKey].InitialConnect(connect);
                }
                else
                {
                    SaveAccountEvent(m_adminUserKey, AccountEvent.AccountNotExist, GetAccountName(connect.UserKey), false);
                }
                return connect;
            }
        }

        /// <summary>
        /// A blank or unknown key returns a default AccountLogin without touching any account
        /// record. For a known account the record is read fresh so the error count is current. A
        /// locked-out account gets ProtectLogin with no password check; otherwise Login decides,
        /// and the count is reset or raised. The login time, origin and count are then saved and a
        /// history entry is written in each case.
        /// </summary>
        public AccountLogin AccountLogin(AccountLogin account)
        {
            AccountLogin retAccount = new AccountLogin();
            if (string.IsNullOrWhiteSpace(account.UserKey))
            {
                return retAccount;
            }

            lock (_accessKey)
            {
                if (m_mapAccount.ContainsKey(account.UserKey))
                {
                    // query db account info, change for multi-thread
                    AccountInfo info = m_dbAccess.QueryAccountInfo(account.UserKey);
                    // During lockout retAccount keeps its default LoginTime, which is what gets
                    // saved below, and the error count does not grow.
                    if (CheckLoginWait(info, account))
                    {
                        retAccount.Result = SystemCmdStatus.ProtectLogin;
                    }
                    else
                    {
                        try
                        {
                            // Exceptions from Login, such as a password that fails RSA decryption,
                            // become EncryptFailed and count as a failed attempt.
                            retAccount = m_mapAccount[account.UserKey].Login(account);
                        }
                        catch (Exception ex)
                        {
                            string csTxt = string.Format("Decode login failed, user key:{0},", CollectUtil.Decrypt(account.UserKey));
                            RuntimeLog.Instance.Exception(csTxt, ex);
                            retAccount.Result = SystemCmdStatus.EncryptFailed;
                        }

                        // check for login error
                        if (retAccount.Result != SystemCmdStatus.Success)
                        {
                            // The count persists through UpdateLoginInfo, while the failure time
                            // lives only in the cache, so each new failure restarts the lockout
                            // window.
                            info.LoginErrorCount++;
                            m_mapAccount[account.UserKey].LoginErrorTime = DateTime.UtcNow;
                        }
                        else
                        {
                            info.LoginErrorCount = 0; // clear history error count
                            // Administrator for the admin key, HighPermission when UseAccount is
                            // set, Normal otherwise.
                            if (info.UserKey == m_adminUserKey) retAccount.Right = AccountRight.Administrator;
                            else if (info.UseAccount == true) retAccount.Right = AccountRight.HighPermission;
                            else retAccount.Right = AccountRight.Normal;
                        }
                    }

                    // save account login info, need to check for error
                    info.LoginTime = retAccount.LoginTime;
                    info.LoginFrom = account.Position;
                    m_dbAccess.UpdateLoginInfo(info);

                    string csValue = account.Position;
                    // For example, position "P" with 2 recorded failures is logged as "P / 2".
                    if (info.LoginErrorCount > 0)
                        csValue = csValue + " / " + info.LoginErrorCount.ToString();

                    // save login event
                    SaveAccountEvent(info.UserKey, AccountEvent.Login, csValue, retAccount.Result == SystemCmdStatus.Success);
                }
                else
                {
                    SaveAccountEvent(m_adminUserKey, AccountEvent.AccountNotExist, GetAccountName(account.UserKey), false);
                }
            }

            return retAccount;
        }

        /// <summary>
        /// Lockout starts at 3 recorded failures: with 3 to 6 the account waits 3 minutes from the
        /// last failure time, and from 7 on it waits 10. Example: a count of 4 and a last failure 1
        /// minute ago give a span of 1 minute, so this returns true and logs a 2-minute wait; 4
        /// minutes later the span is 5 and the attempt goes through. Fewer than 3 failures never
        /// lock.
        /// </summary>
        bool CheckLoginWait(AccountInfo info, AccountLogin account)
        {
            const int maxLoginCount = 3;

            bool bValue = false;
            if (info.LoginErrorCount >= maxLoginCount)
            {
                // check for ErrorTime reset or not exist
                if (m_mapAccount[account.UserKey].LoginErrorTime.Ticks == 0)
                {
                    DateTime time = info.LoginTime; // check for LoginTime valid
                    if (time.Ticks == 0)
                        time = DateTime.UtcNow;
                    m_mapAccount[account.UserKey].LoginErrorTime = time;
                }

                TimeSpan span = DateTime.UtcNow - m_mapAccount[account.UserKey].LoginErrorTime;
                TimeSpan wait = new TimeSpan();

                if (info.LoginErrorCount <= 6)
                {
                    if (span.TotalMinutes < 3)
                    {
                        bValue = true;
                        wait = new TimeSpan(0, 3, 0) - span;
                    }
                }
                else
                {
                    if (span.TotalMinutes < 10)
                    {
                        bValue = true;
                        wait = new TimeSpan(0, 10, 0) - span;
                    }
                }

                if (bValue)
                {
                    string csLog = string.Format("Protect login, name:{0}, count:{1}, wait:{2}.", CollectUtil.Decrypt(account.UserKey), info.LoginErrorCount, wait);
                    Dravonix.RuntimeLog.Instance.Log(Dravonix.LogStatus.Warning, csLog);
                }
            }

            return bValue;
        }        

        /// <summary>
        /// Returns Default for a null session, a blank key or an account not in the cache, and
        /// returns the session status when the session is not valid. A valid session is extended,
        /// and then the database record decides: Account permission needs UseAccount and otherwise
        /// gives PermissionFailed. If the record has no positive UserID the status stays
        /// SessionValid rather than Success. The caller's session receives the UserID.
        /// </summary>
        public SystemCmdStatus CheckPermission(AccountSession session, PermissionType type)
        {
            SystemCmdStatus retStatus = SystemCmdStatus.Default;
            if (session == null) return retStatus;
            if (string.IsNullOrWhiteSpace(session.UserKey))
            {
                return retStatus;
            }

            lock (_accessKey)
            {
                // check for online account only
                if (m_mapAccount.ContainsKey(session.UserKey))
                {
                    // Passing true means every permitted request extends the window;
                    // CheckSessionValid passes false.
                    retStatus = m_mapAccount[session.UserKey].CheckSession(session, true);
                    if(retStatus == SystemCmdStatus.SessionValid)
                    {
                        AccountInfo info = m_dbAccess.QueryAccountInfo(session.UserKey);
                        if (info.UserID > 0)
                        {
                            bool bPermission = true;
                            if (type == PermissionType.Account && info.UseAccount == false)
                                bPermission = false;

                            if (bPermission == true)
                                retStatus = SystemCmdStatus.Success;
                            else
                                retStatus = SystemCmdStatus.PermissionFailed;
                            session.UserID = info.UserID;
                        }
                    }
                }
            }

            return retStatus;
        }

        /// <summary>
        /// For status polling: it checks without extending, returns the remaining time when the
        /// session is valid, and returns the last login position when the session no longer
        /// matches.
        /// </summary>
        public SessionResult CheckSessionValid(AccountSession session)
        {
            SessionResult retStatus = new SessionResult();
            if (session == null) return retStatus;
            if (string.IsNullOrWhiteSpace(session.UserKey))
            {
                return retStatus;
            }

            lock (_accessKey)
            {
                // check for online account only
                if (m_mapAccount.ContainsKey(session.UserKey))
                {
                    SystemCmdStatus cmd = m_mapAccount[session.UserKey].CheckSession(session, false);
                    retStatus.Status = cmd;
                    if (cmd == SystemCmdStatus.SessionValid)
                    {
                        // add valid count down for client display
                        retStatus.ValidCountdown = m_mapAccount[session.UserKey].GetValidTime(session);
                    }
                    else
                    {
                        if (cmd == SystemCmdStatus.SessionNotMatch)
                        {
                            retStatus.Reason = m_mapAccount[session.UserKey].LastLoginPosition;
                        }
                    }
                }
            }

            return retStatus;
        }

        /// <summary>
        /// Needs Account permission, except that ChangeSelfPassword is allowed when the only
        /// failure was PermissionFailed and the target is the caller's own key. PermissionFailed
        /// arises only after a valid session, so a self change still needs one. Any other status is
        /// returned as is and logged as failed. An unrecognized command leaves Default, which is
        /// also logged as a failure.
        /// </summary>
        public SystemCmdStatus AccountOperate(AccountExchange exchange)
        {
            SystemCmdStatus retStatus = SystemCmdStatus.Default;

            SystemCmdStatus status = CheckPermission(exchange.session, PermissionType.Account);

            // allow reset self password
            if ((exchange.Command == AccountCommand.ChangeSelfPassword) && (status == SystemCmdStatus.PermissionFailed))
            {
                if (exchange.account.UserKey == exchange.session.UserKey)
                {
                    status = SystemCmdStatus.Success;
                }
            }

            if (status != SystemCmdStatus.Success)
            {
                LogAccountOperate(exchange, false);
                return status;
            }

            lock (_accessKey)
            {
                switch (exchange.Command)
                {
                    case AccountCommand.CreateNew:
                        retStatus = CreateNewAccount(exchange);
                        break;
                    case AccountCommand.Delete:
                        retStatus = DeleteAccount(exchange);
                        break;
                    case AccountCommand.ResetPassword:
                    case AccountCommand.ChangeSelfPassword:
                        retStatus = ResetAccountPassword(exchange);
                        break;
                }
            }

            LogAccountOperate(exchange, retStatus == SystemCmdStatus.Success);
            return retStatus;
        }

        /// <summary>
        /// Uses the cached display name first, then decryption of the key, and falls back to the
        /// key itself if decryption throws. It takes no lock of its own.
        /// </summary>
        public string GetAccountName(string UserKey)
        {
            string csDecode = string.Empty;
            if (string.IsNullOrWhiteSpace(UserKey) == true) return csDecode;

            if (m_mapAccount.ContainsKey(UserKey))
            {
                csDecode = m_mapAccount[UserKey].DisplayName;
            }
            else
            {
                // decode name directly if account is not exist
                try
                {
                    csDecode = CollectUtil.Decrypt(UserKey);
                }
                catch (Exception ex)
                {
                    string csTxt = string.Format("Decrypt failed, user key:{0},", UserKey);
                    RuntimeLog.Instance.Exception(csTxt, ex);
                    csDecode = UserKey; // UserKey may be name for compatible
                }
            }
            return csDecode;
        }

        /// <summary>
        /// ChangeSelfPassword has no event of its own and is recorded as Default.
        /// </summary>
        void LogAccountOperate(AccountExchange exchange, bool bSuccess)
        {
            AccountEvent evt = AccountEvent.Default;
            switch (exchange.Command)
            {
                case AccountCommand.CreateNew:
                    evt = AccountEvent.CreateNewAccount;
                    break;
                case AccountCommand.Delete:
                    evt = AccountEvent.DeleteAccount;
                    break;
                case AccountCommand.ResetPassword:
                    evt = AccountEvent.ResetPassword;
                    break;
            }
            SaveAccountEvent(exchange.session.UserKey, evt, GetAccountName(exchange.account.UserKey), bSuccess);
        }

        /// <summary>
        /// The new password arrives AES-encrypted under the creator's session key, so it is
        /// decrypted through the creator's cache item and re-encrypted with CollectUtil.Encrypt for
        /// storage. CheckPermission already required the creator to be in the cache. After the
        /// insert the record is read back to pick up database fields, and it is given the same
        /// stored password before caching.
        /// </summary>
        SystemCmdStatus CreateNewAccount(AccountExchange exchange)
        {
            SystemCmdStatus retStatus = SystemCmdStatus.Default;
            string userKey = exchange.account.UserKey;
            if (!string.IsNullOrWhiteSpace(userKey))
            {
                if (!m_mapAccount.ContainsKey(userKey))
                {
                    string decryptPass = string.Empty;
                    if (m_mapAccount.ContainsKey(exchange.session.UserKey))
                    {
                        decryptPass = m_mapAccount[exchange.session.UserKey].DecryptPassword(exchange.account.Password);
                    }

                    exchange.account.CreateTime = DateTime.UtcNow;
                    exchange.account.ResetTime = exchange.account.CreateTime;
                    exchange.account.Password = CollectUtil.Encrypt(decryptPass);
                    exchange.account.SessionExpired = new TimeSpan(0, Config.Instance.Data.AccountSessionTime, 0);

                    m_dbAccess.InsertAccountInfo(exchange.account);

                    // retrive new account, use current time
                    AccountInfo info = m_dbAccess.QueryAccountInfo(userKey);
                    info.Password = exchange.account.Password;
                    AddAccountToMap(info);

                    retStatus = SystemCmdStatus.Success;
                }
                else
                {
                    retStatus = SystemCmdStatus.AccountExist;
                }
            }
            else
            {
                retStatus = SystemCmdStatus.InvalidAccountName;
            }

            return retStatus;
        }

        /// <summary>
        /// The administrator key cannot be deleted. For other cached accounts the SMTP setting is
        /// removed first, then the record and the cache entry; after that, permission checks with
        /// that key return Default.
        /// </summary>
        SystemCmdStatus DeleteAccount(AccountExchange exchange)
        {
            SystemCmdStatus retStatus = SystemCmdStatus.Default;

            if (exchange.account.UserKey == m_adminUserKey)
            {
                retStatus = SystemCmdStatus.AdminProtected;
            }
            else
            {
                if (m_mapAccount.ContainsKey(exchange.account.UserKey))
                {
                    // delete Account SMTP setting
                    DataManager.Instance.DeleteSMTPSetting(exchange.account.UserKey);

                    // delete user account
                    m_dbAccess.DeleteAccount(exchange.account);
                    m_mapAccount.Remove(exchange.account.UserKey);

                    retStatus = SystemCmdStatus.Success;
                }
                else
                {
                    retStatus = SystemCmdStatus.AccountNotExist;
                }
            }

            return retStatus;
        }

        /// <summary>
        /// Only the administrator may change the administrator's password. When callers change
        /// their own, the original password is decrypted with their session key, re-encrypted and
        /// compared with the stored value; a mismatch returns ErrorPassword early and saves
        /// nothing. The new password is decrypted and re-encrypted the same way, then written to
        /// the database and the cache along with a new ResetTime, which the next successful Login
        /// returns to the client.
        /// </summary>
        SystemCmdStatus ResetAccountPassword(AccountExchange exchange)
        {
            SystemCmdStatus retStatus = SystemCmdStatus.Default;

            // check for only admin can change admin only
            if ((exchange.account.UserKey == m_adminUserKey) && (exchange.session.UserKey != m_adminUserKey))
            {
                retStatus = SystemCmdStatus.AdminProtected;
            }
            else
            {
                if (m_mapAccount.ContainsKey(exchange.account.UserKey))
                {
                    if (exchange.account.UserKey == exchange.session.UserKey) // check for self change need origin password checking
                    {
                        string originalDecrypt = string.Empty;
                        originalDecrypt = m_mapAccount[exchange.session.UserKey].DecryptPassword(exchange.account.OriginalPassword);
                        if (!m_mapAccount[exchange.session.UserKey].ConfirmPassword(exchange.account.UserKey, CollectUtil.Encrypt(originalDecrypt)))
                            return  SystemCmdStatus.ErrorPassword;
                    }


                    if (m_mapAccount.ContainsKey(exchange.session.UserKey))
                    {
                        string decryptPass = string.Empty;
                        decryptPass = m_mapAccount[exchange.session.UserKey].DecryptPassword(exchange.account.Password);
                        exchange.account.Password = CollectUtil.Encrypt(decryptPass);
                    }

                    exchange.account.ResetTime = DateTime.UtcNow; // change for AES protect
                    m_dbAccess.UpdateAccountPassword(exchange.account);

                    // update in memory => change to directly use account password
                    m_mapAccount[exchange.account.UserKey].UpdatePassword(exchange.account.Password);

                    m_mapAccount[exchange.account.UserKey].ResetTime = exchange.account.ResetTime; // change for AES protect

                    retStatus = SystemCmdStatus.Success;
                }
                else
                {
                    retStatus = SystemCmdStatus.AccountNotExist;
                }
            }
            return retStatus;
        }

        /// <summary>
        /// Rows for the administrator are dropped, so the administrator's rights cannot change
        /// here; the remaining rows go to the database in one call.
        /// </summary>
        public SystemCmdStatus SaveAccountPermission(AccountSession session, List<AccountInfo> vAccount)
        {
            SystemCmdStatus retStatus = CheckPermission(session, PermissionType.Account);
            if(retStatus != SystemCmdStatus.Success)
            {
                LogAccountEvent(session, AccountEvent.ChangePermission, string.Empty, false);
                return retStatus;
            }

            // remove admin right change
            List<AccountInfo> vNew = new List<AccountInfo>();
            foreach(AccountInfo info in vAccount)
            {
                if(info.UserKey != m_adminUserKey)
                {
                    vNew.Add(info);
                }
            }

            m_dbAccess.UpdateAccountPermission(vNew);
            retStatus = SystemCmdStatus.Success;
            LogAccountEvent(session, AccountEvent.ChangePermission, string.Empty, true);
            return retStatus;
        }

        /// <summary>
        /// Any permitted session may list accounts, and each row gets a display name; on failure
        /// the out list is empty.
        /// </summary>
        public SystemCmdStatus GetAllAccount(AccountSession session, out List<AccountInfo> vAccount)
        {
            SystemCmdStatus retStatus = SystemCmdStatus.Default;
            retStatus = CheckPermission(session, PermissionType.Default);
            if (retStatus == SystemCmdStatus.Success)
            {
                vAccount = m_dbAccess.QueryAllAccountInfo();
                foreach(AccountInfo info in vAccount)
                {
                    info.DisplayName = GetAccountName(info.UserKey);
                }
            }
            else
            {
                vAccount = new List<AccountInfo>();
            }
            return retStatus;
        }

        /// <summary>
        /// Same permission rule as GetAllAccount; on failure the out list is empty.
        /// </summary>
        public SystemCmdStatus GetAllHistory(AccountSession session, out List<AccountHistory> vHistory)
        {
            SystemCmdStatus retStatus = CheckPermission(session, PermissionType.Default);
            if (retStatus == SystemCmdStatus.Success)
            {
                vHistory = m_dbAccess.QueryAllHistory();
                return retStatus;
            }

            vHistory = new List<AccountHistory>();
            return retStatus;
        }


        /// <summary>
        /// The permission check extends the session just before Logout clears its keys; the history
        /// entry records whether that check passed.
        /// </summary>
        public SystemCmdStatus AccountLogout(AccountSession session)
        {
            SystemCmdStatus retStatus = SystemCmdStatus.Default;
            if (string.IsNullOrWhiteSpace(session.UserKey))
            {
                return retStatus;
            }

            retStatus = CheckPermission(session, PermissionType.Default);
            if (retStatus == SystemCmdStatus.Success)
            {
                lock (_accessKey)
                {
                    if (m_mapAccount.ContainsKey(session.UserKey))
                    {
                        m_mapAccount[session.UserKey].Logout();
                        retStatus = SystemCmdStatus.Success;
                    }
                }

                LogAccountEvent(session, AccountEvent.Logout, GetAccountName(session.UserKey), true);
            }
            else
            {
                LogAccountEvent(session, AccountEvent.Logout, GetAccountName(session.UserKey), false);
            }

            return retStatus;
        }

        /// <summary>
        /// Affects only the caller's own account, since the record key is overwritten with the
        /// session key. The cache is updated too, so the new expiry already applies to the current
        /// session's next check.
        /// </summary>
        public SystemCmdStatus SaveAccountSessionExpired(AccountSession session, AccountInfo info)
        {
            SystemCmdStatus retStatus = SystemCmdStatus.Default;
            if (string.IsNullOrWhiteSpace(session.UserKey))
            {
                return retStatus;
            }

            retStatus = CheckPermission(session, PermissionType.Default);
            if (retStatus == SystemCmdStatus.Success)
            {
                lock (_accessKey)
                {
                    if (m_mapAccount.ContainsKey(session.UserKey))
                    {
                        m_mapAccount[session.UserKey].UpdateSessionExpired(info.SessionExpired);

                        info.UserKey = session.UserKey;
                        m_dbAccess.UpdateSessionExpired(info);
                        retStatus = SystemCmdStatus.Success;
                    }
                }

                LogAccountEvent(session, AccountEvent.ApplySessionExpired, GetAccountName(session.UserKey), true);
            }
            else
            {
                LogAccountEvent(session, AccountEvent.ApplySessionExpired, GetAccountName(session.UserKey), false);
            }

            return retStatus;
        }

        /// <summary>
        /// Public wrapper that takes the lock; SaveAccountEvent takes none itself.
        /// </summary>
        public void LogAccountEvent(AccountSession session, AccountEvent cmd, string csValue, bool bSuccess)
        {
            lock (_accessKey)
            {
                SaveAccountEvent(session.UserKey, cmd, csValue, bSuccess);
            }
        }

        /// <summary>
        /// Stores the decoded name rather than the encrypted key, with a UTC time.
        /// </summary>
        void SaveAccountEvent(string UserKey, AccountEvent cmd, string csValue, bool bSuccess)
        {
            AccountHistory history = new AccountHistory();
            history.UserName = GetAccountName(UserKey);
            history.Command = cmd;
            history.LogTime = DateTime.UtcNow;
            history.Success = bSuccess;
            history.Value = csValue;
            m_dbAccess.InsertAccountHistory(history);
        }

        /// <summary>
        /// Returns the caller's own value; csUserKey stays empty unless the permission check
        /// succeeds.
        /// </summary>
        public SystemCmdStatus QueryAccountRegUploadKey(AccountSession session, out string csUserKey)
        {
            csUserKey = string.Empty;
            SystemCmdStatus retStatus = SystemCmdStatus.Default;
            if (string.IsNullOrWhiteSpace(session.UserKey))
            {
                return retStatus;
            }

            retStatus = CheckPermission(session, PermissionType.Default);
            if (retStatus == SystemCmdStatus.Success)
            {
                csUserKey = m_dbAccess.QueryAccountRegUploadKey(session.UserKey);
            }

            return retStatus;
        }

        /// <summary>
        /// The record key is overwritten with the session's, so callers can update only their own
        /// value.
        /// </summary>
        public SystemCmdStatus UpdateAccountRegUploadKey(AccountSession session, AccountInfo account)
        {
            SystemCmdStatus retStatus = SystemCmdStatus.Default;
            if (string.IsNullOrWhiteSpace(session.UserKey))
            {
                return retStatus;
            }

            retStatus = CheckPermission(session, PermissionType.Default);
            if (retStatus == SystemCmdStatus.Success)
            {
                account.UserKey = session.UserKey;
                m_dbAccess.UpdateAccountRegUploadKey(account);
            }

            return retStatus;
        }
    }
}
