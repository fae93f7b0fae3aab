/*
 * Defines the data-contract types used for accounts: a login request and its reply, a session
 * token, a command wrapper around account and session data, the account record and an account
 * event entry. Only members marked DataMember are serialized; the few plain properties stay on the
 * side that sets them. AccountLogin.CompleteLogin merges a reply into the request object that was
 * sent.
 */
using System;
using System.Runtime.Serialization;

namespace valderen.Dravonix
{
    [DataContract]
    public class AccountLogin
    {
        [DataMember]
        public string UserKey { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public SystemCmdStatus Result { get; set; }
        [DataMember]
        public DateTime LoginTime { get; set; }
        [DataMember]
        public string EncryptTime { get; set; }
        [DataMember]
        public ServerEncrypt RandomEncrypt { get; set; }
        [DataMember]
        public DateTime LocalLoginTime { get; set; }
        [DataMember]
        public string Position { get; set; }
        [DataMember]
        public DateTime ResetTime { get; set; }
        [DataMember]
        public TimeSpan SessionExpired { get; set; }
        [DataMember]
        public AccountRight Right { get; set; }
        /// <summary>
        /// Not a DataMember, so it is not serialized and holds only what the local side sets.
        /// </summary>
        public bool SessionTimeout { get; set; }

        /// <summary>
        /// Copies the outcome fields from the reply into this object; UserKey, EncryptTime,
        /// RandomEncrypt, Position and SessionTimeout keep their current values.
        /// </summary>
        public void CompleteLogin(AccountLogin loginAfter)
        {
            Result = loginAfter.Result;
            LoginTime = loginAfter.LoginTime;
            LocalLoginTime = loginAfter.LocalLoginTime;
            ResetTime = loginAfter.ResetTime;
            SessionExpired = loginAfter.SessionExpired;
            // Blanks the password once the reply is applied, so the logged-in object no longer
            // carries it.
            Password = String.Empty;
            Right = loginAfter.Right;
        }
    }

    [DataContract]
    public class AccountSession
    {
        /// <summary>
        /// Starts both strings as empty rather than null; DataContractSerializer skips constructors
        /// when deserializing, so received instances may still hold null here.
        /// </summary>
        public AccountSession()
        {
            UserKey = string.Empty;
            EncryptTime = string.Empty;
        }
        [DataMember]
        public string UserKey { get; set; }
        [DataMember]
        public DateTime CheckTime { get; set; }
        [DataMember]
        public string EncryptTime { get; set; }
        /// <summary>
        /// UserID and SessionValid have no DataMember, so they are not sent and must be set
        /// locally.
        /// </summary>
        public int UserID { get; set; }
        public bool SessionValid { get; set; }
    }

    [DataContract]
    public class AccountExchange
    {
        public AccountExchange()
        {
            // Only account is created up front; session stays null until assigned.
            account = new AccountInfo();
        }
        [DataMember]
        public AccountCommand Command { get; set; }
        [DataMember]
        public AccountInfo account { get; set; }
        [DataMember]
        public AccountSession session { get; set; }
    }

    [DataContract]
    public class AccountInfo
    {
        [DataMember]
        public int UserID { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public string UserKey { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public string OriginalPassword { get; set; }
        [DataMember]
        public DateTime CreateTime { get; set; }
        [DataMember]
        public DateTime LoginTime { get; set; }
        [DataMember]
        public DateTime ResetTime { get; set; }
        [DataMember]
        public TimeSpan SessionExpired { get; set; }
        [DataMember]
        public Int32 LoginErrorCount { get; set; }
        [DataMember]
        public string LoginFrom { get; set; }
        [DataMember]
        public bool UseAccount { get; set; }
        [DataMember]
        public string RegUploadKey { get; set; }

        /// <summary>
        /// Only the account with UserID 1 counts as administrator; every other ID, including 0 on
        /// an unset record, returns false.
        /// </summary>
        public bool IsAdmin()
        {
            if (UserID == 1)
            { return true; }
            return false;
        }
    }

    [DataContract]
    public class AccountHistory
    {
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public AccountEvent Command { get; set; }
        [DataMember]
        public bool Success { get; set; }
        [DataMember]
        public string Value { get; set; }
        [DataMember]
        public DateTime LogTime { get; set; }
        /// <summary>
        /// EventName and DisplayTime are not DataMembers, so they are not transmitted and must be
        /// filled locally if needed.
        /// </summary>
        public string EventName { get; set; }
        public string DisplayTime { get; set; }
    }

}
