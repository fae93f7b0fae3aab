using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;

namespace valderen.Dravonix.DB.Alarm2
{
    /// <summary>
    /// Alarm2 smtp table, the alarm mail settings of each account
    /// </summary>
    class Alarm2SmtpTable : DBTable
    {
        public Alarm2SmtpTable()
        {
            m_csTableName = "Alarm2Smtp";
        }

        /// <summary>
        /// Create table
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                //  Id, UserKey, Enable, SendAccount, SendPassword, Server, ServerPort, Receiver, EnableSsl, Freq, StartTime, EnableHistory
                com.CommandText = "CREATE TABLE " + m_csTableName + " (Id INTEGER PRIMARY KEY, UserKey NVARCHAR(250), Enable INT, SendAccount NVARCHAR(250), SendPassword NVARCHAR(250)"
                                + ", Server NVARCHAR(250), ServerPort INT, Receiver NVARCHAR(500), EnableSsl INT, Freq INT, StartTime DATETIME, EnableHistory INT)";
                com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Drop table
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        public override void Drop(SQLiteConnection connection)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                com.CommandText = "DROP Table '" + m_csTableName + "'";
                com.ExecuteNonQuery();
            }
        }

        private Alarm2SmtpInfoItem ConvertToObject(DataRow record)
        {
            Alarm2SmtpInfoItem obj = new Alarm2SmtpInfoItem();
            obj.SmtpID = (int)record.Field<Int64>(0);
            obj.UserKey = record.Field<string>(1);
            obj.Enable = record.Field<int>(2);
            obj.SendAccount = record.Field<string>(3);
            obj.SendPassword = record.Field<string>(4);
            obj.Server = record.Field<string>(5);
            obj.ServerPort = record.Field<int>(6);
            obj.Receiver = record.Field<string>(7);
            obj.EnableSsl = record.Field<int>(8);
            obj.Freq = record.Field<int>(9);
            obj.StartTime = record.Field<DateTime>(10);
            obj.EnableHistory = record.Field<int>(11);
            return obj;
        }

        private List<Alarm2SmtpInfoItem> QueryCommand(SQLiteCommand com)
        {
            List<Alarm2SmtpInfoItem> vList = new List<Alarm2SmtpInfoItem>();
            DataTable dt = m_sqliteDB.GetDataTable(com);
            foreach (DataRow record in dt.Rows)
            {
                vList.Add(ConvertToObject(record));
            }
            return vList;
        }

        public List<Alarm2SmtpInfoItem> QueryAll()
        {
            return QueryCommand(m_sqliteDB.GetCommand("SELECT * FROM " + m_csTableName + " ORDER BY Id"));
        }

        /// <summary>
        /// Returns the setting of the account, or null when it has none
        /// </summary>
        public Alarm2SmtpInfoItem Query(string csUserKey)
        {
            SQLiteCommand com = m_sqliteDB.GetCommand("SELECT * FROM " + m_csTableName + " WHERE UserKey=@UserKey");
            com.Parameters.AddWithValue("@UserKey", csUserKey);
            List<Alarm2SmtpInfoItem> vList = QueryCommand(com);
            return (vList.Count > 0) ? vList[0] : null;
        }

        void GenerateParameter(SQLiteCommand com, Alarm2SmtpInfoItem obj)
        {
            com.Parameters.AddWithValue("@Id", obj.SmtpID);
            com.Parameters.AddWithValue("@UserKey", obj.UserKey);
            com.Parameters.AddWithValue("@Enable", obj.Enable);
            com.Parameters.AddWithValue("@SendAccount", obj.SendAccount);
            com.Parameters.AddWithValue("@SendPassword", obj.SendPassword);
            com.Parameters.AddWithValue("@Server", obj.Server);
            com.Parameters.AddWithValue("@ServerPort", obj.ServerPort);
            com.Parameters.AddWithValue("@Receiver", obj.Receiver);
            com.Parameters.AddWithValue("@EnableSsl", obj.EnableSsl);
            com.Parameters.AddWithValue("@Freq", obj.Freq);
            com.Parameters.AddWithValue("@StartTime", obj.StartTime.Ticks);
            com.Parameters.AddWithValue("@EnableHistory", obj.EnableHistory);
        }

        /// <summary>
        /// Insert a record, the Id is the SmtpID given before
        /// </summary>
        public void Insert(Alarm2SmtpInfoItem obj)
        {
            using (SQLiteCommand com = m_sqliteDB.GetCommand())
            {
                com.CommandText = "INSERT INTO " + m_csTableName + "(Id, UserKey, Enable, SendAccount, SendPassword, Server, ServerPort, Receiver, EnableSsl, Freq, StartTime, EnableHistory)"
                                + "  VALUES (@Id, @UserKey, @Enable, @SendAccount, @SendPassword, @Server, @ServerPort, @Receiver, @EnableSsl, @Freq, @StartTime, @EnableHistory)";
                GenerateParameter(com, obj);
                m_sqliteDB.ExecuteCommand(com);
            }
        }

        public void UpdateSmtp(SQLiteConnection connection, Alarm2SmtpInfoItem obj)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                com.CommandText = "UPDATE " + m_csTableName + " SET UserKey=@UserKey, Enable=@Enable, SendAccount=@SendAccount, SendPassword=@SendPassword, Server=@Server"
                                + ", ServerPort=@ServerPort, Receiver=@Receiver, EnableSsl=@EnableSsl, Freq=@Freq, StartTime=@StartTime, EnableHistory=@EnableHistory WHERE Id=@Id";
                GenerateParameter(com, obj);
                com.ExecuteNonQuery();
            }
        }

        public void Delete(string csUserKey)
        {
            using (SQLiteCommand com = m_sqliteDB.GetCommand())
            {
                com.CommandText = "DELETE FROM " + m_csTableName + " WHERE UserKey=@UserKey";
                com.Parameters.AddWithValue("@UserKey", csUserKey);
                m_sqliteDB.ExecuteCommand(com);
            }
        }
    }
}
