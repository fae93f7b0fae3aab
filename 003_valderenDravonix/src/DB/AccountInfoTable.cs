/*
 * Maps the AccountInfo SQLite table to AccountInfo objects. It creates, drops and upgrades the
 * schema, reads rows by column position in ConvertToObject, and writes parameterized inserts and
 * updates of a few columns at a time, matched on UserKey. Most methods run through the inherited
 * m_sqliteDB helper, while the schema methods and UpdatePermission run on a connection the caller
 * passes in. Times and the session span are written as tick counts. ConvertToObject never fills
 * the upload key, so it is only reached through QueryUploadKey, which runs the stored value
 * through CollectUtil.Encrypt; UpdateUploadKey runs incoming values through CollectUtil.Decrypt
 * before storing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;


namespace valderen.Dravonix.DB
{
    class AccountInfoTable : DBTable
    {
        public AccountInfoTable()
        {
            // Every SQL statement in this class is built from m_csTableName, so this constructor
            // must run before any of them.
            m_csTableName = "AccountInfo";
        }

        #region Create/Drop
        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // Columns are declared in the order ConvertToObject reads them by index, with Id
                // at 0 and RegUploadKey at 10. Id is an INTEGER PRIMARY KEY, so SQLite assigns it
                // when Insert leaves it out.
                cmd.CommandText = "CREATE TABLE " + m_csTableName +
                                  " ("+
                                  "Id                   INTEGER PRIMARY KEY, " +
                                  "UserKey              NVARCHAR(200), "+
                                  "Password             NVARCHAR(500), " +
                                  "CreateTime           DATETIME, " +
                                  "LoginTime            DATETIME, " +
                                  "ResetTime            DATETIME, " +
                                  "SessionExpired       DATETIME, " +
                                  "LoginErrorCount      INT, " +
                                  "LoginFrom            NVARCHAR(60), " +
                                  "UseAccount           INT, " +
                                  "RegUploadKey         NVARCHAR(2000)"+
                                  ")";
                cmd.ExecuteNonQuery();
            }
        }

        public override void Drop(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // The table name is quoted, so the statement works on the name exactly as stored
                // in m_csTableName.
                cmd.CommandText = "DROP Table '" + m_csTableName + "'";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Only version 8 changes this table. ALTER TABLE ADD COLUMN appends RegUploadKey after the
        /// existing columns, so it lands at index 10, the same position it has in a freshly created
        /// table. For any other version cmd stays empty and nothing runs.
        /// </summary>
        public override void Upgrade(SQLiteConnection connection, int version)
        {
            string cmd = string.Empty;
            if (version == 8) cmd = string.Format("ALTER TABLE '{0}' ADD COLUMN RegUploadKey NVARCHAR(2000)", m_csTableName);
            if(!string.IsNullOrEmpty(cmd))
            {
                using(SQLiteCommand sqlCommand = connection.CreateCommand())
                {
                    sqlCommand.CommandText = cmd;
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }
        #endregion

        /// <summary>
        /// Reads by position, so it depends on SELECT * returning columns in the order Create
        /// declares. Id comes back as long and is narrowed to int. SessionExpired is rebuilt as a
        /// TimeSpan from the tick count of the stored value. UseAccount is true only for the stored
        /// value 1. RegUploadKey is always left empty here.
        /// </summary>
        private AccountInfo ConvertToObject(DataRow record)
        {
            AccountInfo info = new AccountInfo
            {
                UserID                  = (int)record.Field<long>(0),
                UserKey                 = record.Field<string>(1),
                Password                = record.Field<string>(2),
                CreateTime              = record.Field<DateTime>(3),
                LoginTime               = record.Field<DateTime>(4),
                ResetTime               = record.Field<DateTime>(5),
                SessionExpired          = new TimeSpan(record.Field<DateTime>(6).Ticks),
                LoginErrorCount         = record.Field<int>(7),
                LoginFrom               = record.Field<string>(8),
                UseAccount              = (record.Field<int>(9) == 1) ? true : false,
                RegUploadKey            = string.Empty,
            };
            return info;
        }

        /// <summary>
        /// Returns every account ordered by Id, or an empty list for an empty table. Passwords are
        /// blanked unless bPassword is true.
        /// </summary>
        public List<AccountInfo> QueryAll(bool bPassword)
        {
            List<AccountInfo> accountList = new List<AccountInfo>();
            SQLiteCommand query = m_sqliteDB.GetCommand("SELECT * FROM " + m_csTableName + " ORDER BY Id");
            DataTable dataTable = m_sqliteDB.GetDataTable(query);
            foreach (DataRow record in dataTable.Rows)
            {
                AccountInfo info = ConvertToObject(record);
                if (!bPassword) info.Password = string.Empty;
                accountList.Add(info);
            }
            return accountList;
        }

        /// <summary>
        /// Uses the first row whose UserKey equals the trimmed argument; a null key throws on Trim.
        /// The password is always blanked. When no row matches, a new AccountInfo is returned
        /// instead of null, so callers tell the two cases apart by its fields.
        /// </summary>
        public AccountInfo Query(string UserKey)
        {
            AccountInfo info = new AccountInfo();
            SQLiteCommand query = m_sqliteDB.GetCommand("SELECT * FROM " + m_csTableName + " WHERE UserKey=@UserKey");
            query.Parameters.AddWithValue("@UserKey", UserKey.Trim());
            DataTable dataTable = m_sqliteDB.GetDataTable(query);
            if (dataTable.Rows.Count > 0)
            {
                info = ConvertToObject(dataTable.Rows[0]);
                info.Password = string.Empty;
            }
            return info;
        }

        /// <summary>
        /// Adds an account without Id or RegUploadKey, so SQLite fills Id and RegUploadKey stays
        /// NULL until UpdateUploadKey sets it. Strings pass through CollectUtil.LimitLength with
        /// the same lengths the columns declare, times are written as Ticks and UseAccount as 1 or
        /// 0.
        /// </summary>
        public void Insert(AccountInfo info)
        {
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand())
            {
                cmd.CommandText = "INSERT INTO " + m_csTableName +
                                  "(UserKey, Password, CreateTime, LoginTime, ResetTime, SessionExpired, LoginErrorCount, LoginFrom, UseAccount) " +
                                  " VALUES (@UserKey, @Password, @CreateTime, @LoginTime, @ResetTime, @SessionExpired, @LoginErrorCount, @LoginFrom, @UseAccount)";
                cmd.Parameters.AddWithValue("@UserKey",         CollectUtil.LimitLength(info.UserKey, 200));
                cmd.Parameters.AddWithValue("@Password",        CollectUtil.LimitLength(info.Password, 500));
                cmd.Parameters.AddWithValue("@CreateTime",      info.CreateTime.Ticks);
                cmd.Parameters.AddWithValue("@LoginTime",       info.LoginTime.Ticks);
                cmd.Parameters.AddWithValue("@ResetTime",       info.ResetTime.Ticks);
                cmd.Parameters.AddWithValue("@SessionExpired",  info.SessionExpired.Ticks);
                cmd.Parameters.AddWithValue("@LoginErrorCount", info.LoginErrorCount);
                cmd.Parameters.AddWithValue("@LoginFrom",       CollectUtil.LimitLength(info.LoginFrom, 60));
                cmd.Parameters.AddWithValue("@UseAccount",      (info.UseAccount) ? 1 : 0);
                m_sqliteDB.ExecuteCommand(cmd);
            }
        }

        /// <summary>
        /// Overwrites only LoginTime, SessionExpired, LoginErrorCount and LoginFrom on every row
        /// with this UserKey. Password, CreateTime, ResetTime and UseAccount stay as they were.
        /// </summary>
        public void UpdateLogin(AccountInfo info)
        {
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand())
            {
                cmd.CommandText = "UPDATE " + m_csTableName +
                                  " SET LoginTime=@LoginTime, SessionExpired=@SessionExpired, LoginErrorCount=@LoginErrorCount, LoginFrom=@LoginFrom" +
                                  " WHERE UserKey=@UserKey";
                cmd.Parameters.AddWithValue("@UserKey",         CollectUtil.LimitLength(info.UserKey, 200));
                cmd.Parameters.AddWithValue("@LoginTime",       info.LoginTime.Ticks);
                cmd.Parameters.AddWithValue("@SessionExpired",  info.SessionExpired.Ticks);
                cmd.Parameters.AddWithValue("@LoginErrorCount", info.LoginErrorCount);
                cmd.Parameters.AddWithValue("@LoginFrom",       CollectUtil.LimitLength(info.LoginFrom, 60));
                m_sqliteDB.ExecuteCommand(cmd);
            }
        }

        /// <summary>
        /// Writes only the session span, as ticks, for the matching UserKey.
        /// </summary>
        public void UpdateSessionExpired(AccountInfo info)
        {
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand())
            {
                cmd.CommandText = "UPDATE " + m_csTableName +
                                  " SET SessionExpired=@SessionExpired" +
                                  " WHERE UserKey=@UserKey";
                cmd.Parameters.AddWithValue("@UserKey", CollectUtil.LimitLength(info.UserKey, 200));
                cmd.Parameters.AddWithValue("@SessionExpired", info.SessionExpired.Ticks);
                m_sqliteDB.ExecuteCommand(cmd);
            }
        }

        /// <summary>
        /// Runs on the caller's connection and executes the one UPDATE once per account, setting
        /// UseAccount to 1 or 0 for that UserKey. An empty list executes nothing.
        /// </summary>
        public void UpdatePermission(SQLiteConnection connection, List<AccountInfo> vAccount)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "UPDATE " + m_csTableName +
                                  " SET UseAccount=@UseAccount" +
                                  " WHERE UserKey=@UserKey";
                foreach (AccountInfo info in vAccount)
                {
                    cmd.Parameters.AddWithValue("@UserKey",    CollectUtil.LimitLength(info.UserKey, 200));
                    cmd.Parameters.AddWithValue("@UseAccount", (info.UseAccount) ? 1 : 0);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Password and ResetTime change in the same statement, so one is never written without the
        /// other.
        /// </summary>
        public void UpdatePassword(AccountInfo info)
        {
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand())
            {
                cmd.CommandText = "UPDATE " + m_csTableName +
                                  " SET Password=@Password, ResetTime=@ResetTime" +
                                  " WHERE UserKey=@UserKey";
                cmd.Parameters.AddWithValue("@UserKey",   CollectUtil.LimitLength(info.UserKey, 200));
                cmd.Parameters.AddWithValue("@Password",  CollectUtil.LimitLength(info.Password, 500));
                cmd.Parameters.AddWithValue("@ResetTime", info.ResetTime.Ticks);
                m_sqliteDB.ExecuteCommand(cmd);
            }
        }
        
        /// <summary>
        /// Reads column 10 of the first matching row and treats NULL as empty. A non-empty key is
        /// returned after CollectUtil.Encrypt; a missing row or an empty key gives an empty string.
        /// A null UserKey throws on Trim.
        /// </summary>
        public string QueryUploadKey(string UserKey)
        {
            string res = string.Empty;
            SQLiteCommand query = m_sqliteDB.GetCommand("SELECT * FROM " + m_csTableName + " WHERE UserKey=@UserKey");
            query.Parameters.AddWithValue("@UserKey", UserKey.Trim());
            DataTable dataTable = m_sqliteDB.GetDataTable(query);
            if (dataTable.Rows.Count > 0)
            {
                DataRow record = dataTable.Rows[0];
                string uploadKey = (CollectUtil.IsColumnNull(record, 10)) ? string.Empty : record.Field<string>(10);

                if(!string.IsNullOrEmpty(uploadKey)) 
                    res = CollectUtil.Encrypt(uploadKey, null, null, false);
            }
            return res;
        }

        public void UpdateUploadKey(AccountInfo info)
        {
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand())
            {
                // An empty or null RegUploadKey skips Decrypt and stores an empty string, which
                // QueryUploadKey later reports as no key.
                string uploadKey = string.Empty;
                if (!string.IsNullOrEmpty(info.RegUploadKey))
                    uploadKey = CollectUtil.Decrypt(info.RegUploadKey, null, null, false);

                cmd.CommandText = "UPDATE " + m_csTableName +
                                  " SET RegUploadKey=@RegUploadKey" +
                                  " WHERE UserKey=@UserKey";
                cmd.Parameters.AddWithValue("@UserKey",           CollectUtil.LimitLength(info.UserKey, 200));
                cmd.Parameters.AddWithValue("@RegUploadKey",      CollectUtil.LimitLength(uploadKey, 2000));
                m_sqliteDB.ExecuteCommand(cmd);
            }
        }

        /// <summary>
        /// Removes every row whose UserKey matches the length-limited key.
        /// </summary>
        public void Delete(AccountInfo info)
        {
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand())
            {
                cmd.CommandText = "DELETE FROM " + m_csTableName + " WHERE UserKey=@UserKey";
                cmd.Parameters.AddWithValue("@UserKey", CollectUtil.LimitLength(info.UserKey, 200));

                m_sqliteDB.ExecuteCommand(cmd);
            }
        }
    }
}
