/*
 * Keeps a log of account events in an SQLite table and reads it back as AccountHistory objects.
 * Create and Drop run on a connection the caller passes in, while the queries and Insert go
 * through the m_sqliteDB helper inherited from DBTable. Rows are mapped back by column position,
 * so ConvertToObject depends on the column order that Create declares.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace valderen.Dravonix.DB
{
    class AccountHistoryTable : DBTable
    {
        public AccountHistoryTable()
        {
            m_csTableName = "AccountHistory";
        }

        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // Id is INTEGER PRIMARY KEY, so SQLite assigns it when Insert leaves it out;
                // Success holds 0 or 1 rather than a boolean.
                cmd.CommandText = "CREATE TABLE " + m_csTableName +
                " (Id INTEGER PRIMARY KEY, UserName NVARCHAR(60), Command INT, Success INT, Value NVARCHAR(60), LogTime DATETIME)";
                cmd.ExecuteNonQuery();
            }
        }

        public override void Drop(SQLiteConnection connection) {
            using (SQLiteCommand cmd = connection.CreateCommand()) {
                cmd.CommandText = "DROP Table '" + m_csTableName + "'";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Column 0 (Id) is skipped and fields 1 to 5 are read by position; Success is true only
        /// when the stored integer is exactly 1.
        /// </summary>
        private AccountHistory ConvertToObject(DataRow record) {
            AccountHistory info = new AccountHistory() {
                UserName = record.Field<string>(1),
                Command = (AccountEvent)record.Field<int>(2),
                Success = (record.Field<int>(3) == 1) ? true : false,
                Value = record.Field<string>(4),
                LogTime = record.Field<DateTime>(5)
            };
            return info;
        }

        /// <summary>
        /// Returns at most limit records, newest LogTime first; with no matching rows the list is
        /// empty, not null.
        /// </summary>
        public List<AccountHistory> QueryAll(int ID, int limit = 150)
        {
            List<AccountHistory> vList = new List<AccountHistory>();
            SQLiteCommand cmd = m_sqliteDB.GetCommand("SELECT * FROM " + m_csTableName +
                           " WHERE UserID='" + ID.ToString() + "' ORDER BY LogTime DESC LIMIT " + limit.ToString());

            DataTable table = m_sqliteDB.GetDataTable(cmd);

            if (table.Rows.Count > 0)
            {
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    AccountHistory info = ConvertToObject(table.Rows[i]);
                    vList.Add(info);
                }
            }
            return vList;
        }

        /// <summary>
        /// Same mapping as the filtered overload, but over every row of the table.
        /// </summary>
        public List<AccountHistory> QueryAll(int limit = 150)
        {
            List<AccountHistory> vList = new List<AccountHistory>();
            SQLiteCommand cmd = m_sqliteDB.GetCommand("SELECT * FROM " + m_csTableName +
                           " ORDER BY LogTime DESC LIMIT " + limit.ToString());

            DataTable table = m_sqliteDB.GetDataTable(cmd);

            if (table.Rows.Count > 0)
            {
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    AccountHistory info = ConvertToObject(table.Rows[i]);
                    vList.Add(info);
                }
            }
            return vList;
        }

        public void Insert(AccountHistory info)
        {
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand())
            {
                cmd.CommandText = "INSERT INTO " + m_csTableName + "(UserName, Command, Success, Value, LogTime) " +
                    " VALUES (@UserName, @Command, @Success, @Value, @LogTime)";
                // Both text values go through CollectUtil.LimitLength with 60, the width given to
                // these columns in Create.
                cmd.Parameters.AddWithValue("@UserName", CollectUtil.LimitLength(info.UserName, 60));
                cmd.Parameters.AddWithValue("@Command", info.Command);
                cmd.Parameters.AddWithValue("@Success", (info.Success) ? 1 : 0);
                cmd.Parameters.AddWithValue("@Value", CollectUtil.LimitLength(info.Value, 60));
                // LogTime is written as its Ticks count, an integer, so ORDER BY LogTime in the
                // queries sorts by tick value.
                cmd.Parameters.AddWithValue("@LogTime", info.LogTime.Ticks);
                m_sqliteDB.ExecuteCommand(cmd);
            }
        }
    } //endofclss
}
