/*
 * Wraps account records as list rows whose delete and password controls are enabled and dimmed
 * according to the operator's current account right, and builds a localized label for a session
 * length. The row properties are computed each time they are read, so they reflect the right
 * returned at that moment.
 */
using LanguagePack;
using valderen.Dravonix;
using System;
using System.Windows.Controls;

namespace ManagerAP.View
{
    /// <summary>
    /// The label takes the largest unit that still stays under its next threshold, keeping any
    /// fraction: 30 minutes gives "30" plus the minute text, 90 minutes gives "1.5" plus the hour
    /// text, and 2 days gives "2" plus the day text.
    /// </summary>
    internal class SessionExpiredItem
    {
        public string Name { get; set; }
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Name is built once here; later changes to Duration do not rebuild it.
        /// </summary>
        public SessionExpiredItem(TimeSpan duration)
        {
            Duration = duration;
            if (Duration.TotalHours < 1.0)
            {
                Name = Duration.TotalMinutes.ToString() + " " + LangManager.Instance.LS("IDS_REMAIN_MINUTE");
                return;
            }
            // Only reached when the span is at least one hour, so this branch covers from one hour
            // up to just under one day.
            if (Duration.TotalDays < 1.0)
            {
                Name = Duration.TotalHours.ToString() + " " + LangManager.Instance.LS("IDS_REMAIN_HOUR");
                return;
            }
            Name = Duration.TotalDays.ToString() + " " + LangManager.Instance.LS("IDS_DURATION_DAY");
        }
    }

    /// <summary>
    /// Holds one account for a row and reads its key, name and use flag straight from that account.
    /// </summary>
    public class AccountInfoItem : ShareUILibrary.NotifyBase
    {
        public AccountInfoItem(AccountInfo info)
        {
            m_account = info;
        }

        public AccountInfo Account
        {
            get { return m_account; }
        }
        public string UserKey { get { return m_account.UserKey; } }
        public String DisplayName { get { return m_account.DisplayName; } }
        public bool EnableDelete
        {
            get
            {
                return HasDeleteRight();
            }
        }
        /// <summary>
        /// Uses the same test as EnableDelete, so an enabled control gets 1 and a disabled one is
        /// shown at half opacity.
        /// </summary>
        public double EnableOpacity
        {
            get
            {
                if (HasDeleteRight())
                {
                    return 1;
                }
                return 0.5;
            }
        }
        
        /// <summary>
        /// Administrator accounts can never be deleted here, whatever the operator's right; other
        /// accounts need Administrator or HighPermission.
        /// </summary>
        private bool HasDeleteRight()
        {
            bool result = false;
            if (!m_account.IsAdmin())
            {
                AccountRight right = PopupCreator.Instance.GetAccountRight();
                if (right == AccountRight.Administrator || right == AccountRight.HighPermission)
                {
                    result = true;
                }
            }
            return result;
        }

        public bool EnablePassword
        {
            get
            {
                return HasPasswordRight();
            }
        }
        /// <summary>
        /// Uses the same test as EnablePassword, returning 1 when it is allowed and 0.5 otherwise.
        /// </summary>
        public double EnablePasswordOpacity
        {
            get
            {
                if (HasPasswordRight())
                {
                    return 1;
                }
                return 0.5;
            }
        }

        /// <summary>
        /// Password rights differ from delete rights: for an administrator account only
        /// Administrator enables it, while HighPermission does not; any other account accepts
        /// HighPermission or Administrator.
        /// </summary>
        private bool HasPasswordRight()
        {
            bool result = false;
            AccountRight right = PopupCreator.Instance.GetAccountRight();
            if (m_account.IsAdmin())
            {
                if (right == AccountRight.Administrator)
                {
                    result = true;
                }
            }
            else
            {
                if (right == AccountRight.HighPermission || right == AccountRight.Administrator)
                {
                    result = true;
                }
            }
            return result;
        }

        public bool UseAccount
        {
            get
            {
                return m_account.UseAccount;
            }
            // Writes directly to the wrapped account's UseAccount.
            set
            {
                m_account.UseAccount = value;
            }
        }

        /// <summary>
        /// Set only in the constructor; every property reads through it.
        /// </summary>
        private AccountInfo m_account;
    }
}
