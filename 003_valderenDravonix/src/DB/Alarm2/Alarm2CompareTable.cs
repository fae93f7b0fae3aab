/*
 * Stores per-monitor alert comparison rules in the Alarm2Compare SQLite table and maps its rows to
 * Alarm2Compare objects. Insert, Update, Delete and the schema steps run on a connection the
 * caller passes in, while reads go through the inherited m_sqliteDB via QueryCommand, which
 * QueryAll feeds a fixed SELECT. A rule is identified by the pair MonitorID and Command, where the
 * Command column holds the object's Type; that pair is indexed and is the key Update matches on.
 */
using System;
using System.Data;
using System.Data.SQLite;
using valderen.Dravonix.Remote;
using System.Collections.Generic;

namespace valderen.Dravonix.DB.Alarm2
{
    /// <summary>
    /// Alarm2 Item table which represent alert detail data
    /// </summary>
    class Alarm2CompareTable : DBTable
    {
        public Alarm2CompareTable()
        {
            // Every statement in this class builds its SQL from this name, so it decides which
            // table all methods read and write.
            m_csTableName = "Alarm2Compare";
        }

        /// <summary>
        /// Create table
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        public override void Create(SQLiteConnection connection)
        {
            // ConvertToObject reads fields by position from SELECT * rows, so it relies on this
            // column order.
            using (SQLiteCommand com = connection.CreateCommand())
            {
                //  Id, MonitorID, Command, Value, Message, Param, Action, Disable
                com.CommandText = "CREATE TABLE " + m_csTableName + " (Id INTEGER PRIMARY KEY, MonitorID INT, Command INT, Value INT, Message NVARCHAR(120), Param NVARCHAR(60), Action INT, Disable INT)";
                com.ExecuteNonQuery();

                // The index covers the MonitorID and Command pair used by Update's WHERE clause
                // and by QueryAll's ORDER BY.
                com.CommandText = string.Format("CREATE INDEX AE_Compare ON {0}({1},{2})", m_csTableName, "MonitorID", "Command");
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

        /// <summary>
        /// Upgrade table data from previous release
        /// </summary>
        /// <param name="version">int</param>
        /// <param name="connection">SQLiteConnection</param>
        public override void Upgrade(SQLiteConnection connection, int version)
        {
            List<String> queries = new List<string>();

            // Only an upgrade from exactly version 7 adds statements; for any other version the
            // list stays empty and the method does nothing.
            if (version == 7)
            {
                // Rows with Command 10 and Value 7 become Value 5, and the next line turns Command
                // 2 rows with Value 30 into Value 20; rows with other values are left as they are.
                queries.Add(String.Format("UPDATE {0} SET Value=5 WHERE Command=10 AND Value=7", m_csTableName));
                queries.Add(String.Format("UPDATE {0} SET Value=20 WHERE Command=2 AND Value=30", m_csTableName));
            }

            // A failing statement throws, and any statements after it are not run.
            foreach (String query in queries)
            {
                if (!String.IsNullOrEmpty(query))
                {
                    using (SQLiteCommand com = connection.CreateCommand())
                    {
                        com.CommandText = query;
                        com.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Convert a data row to Alarm2 object
        /// </summary>
        /// <param name="record">DataRow</param>
        /// <returns>Alarm2Compare</returns>
        private Alarm2Compare ConvertToObject(DataRow record)
        {
            Alarm2Compare obj = new Alarm2Compare();
            // Column 0 (Id) is skipped, so the returned object carries no row id; columns 1 to 7
            // follow the CREATE TABLE order, and the Command column goes into Type.
            obj.MonitorID = record.Field<int>(1);
            obj.Type = (AlertMonitorType)record.Field<int>(2);
            obj.Value = record.Field<int>(3);
            obj.Message = record.Field<string>(4);
            obj.Param = record.Field<string>(5);
            obj.Action = (AlertActionType)record.Field<int>(6);
            // Only a stored 1 gives true; 0 or any other number gives false.
            obj.Disable = (record.Field<int>(7) == 1);
            return obj;
        }

        /// <summary>
        /// Query all item
        /// </summary>
        /// <returns>List of Alarm2</returns>
        public List<Alarm2Compare> QueryAll()
        {
            // Ordering by MonitorID then Command keeps all rules of one monitor together.
            string cmd = string.Format("SELECT * FROM {0} ORDER BY MonitorID, Command", m_csTableName);
            return QueryCommand(cmd);
        }

        /// <summary>
        /// Query special command
        /// </summary>
        /// <returns>List of Alarm2</returns>
        public List<Alarm2Compare> QueryCommand(string csCommand)
        {
            // The SQL text is run as given, so callers must select every column of this table in
            // its declared order, such as with SELECT *, or ConvertToObject reads the wrong
            // fields. An empty result gives an empty list.
            List<Alarm2Compare> vList = new List<Alarm2Compare>();

            SQLiteCommand com = m_sqliteDB.GetCommand(csCommand);
            DataTable dt = m_sqliteDB.GetDataTable(com);
            foreach (DataRow record in dt.Rows)
            {
                vList.Add(ConvertToObject(record));
            }
            return vList;
        }

        /// <summary>
        /// Insert list of records
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        /// <param name="vList">List of Alarm2</param>
        public void Insert(SQLiteConnection connection, List<Alarm2Compare> vList)
        {
            // Id is left out of the column list, so SQLite assigns it as the INTEGER PRIMARY KEY.
            using (SQLiteCommand com = connection.CreateCommand())
            {
                //  Id, MonitorID, Command, Value, Message, Param, Action, Disable
                com.CommandText = "INSERT INTO " + m_csTableName + "(MonitorID, Command, Value, Message, Param, Action, Disable)  VALUES "
                                + "(@MonitorID, @Command, @Value, @Message, @Param, @Action, @Disable)";

                foreach (Alarm2Compare obj in vList)
                {
                    com.Parameters.AddWithValue("@MonitorID", obj.MonitorID);
                    com.Parameters.AddWithValue("@Command", obj.Type);
                    com.Parameters.AddWithValue("@Value", obj.Value);
                    // Message and Param go through CollectUtil.LimitLength with the widths
                    // declared for their columns, 120 and 60.
                    com.Parameters.AddWithValue("@Message", CollectUtil.LimitLength(obj.Message, 120));
                    com.Parameters.AddWithValue("@Param", CollectUtil.LimitLength(obj.Param, 60));
                    com.Parameters.AddWithValue("@Action", obj.Action);
                    // Disable is stored as 1 or 0, the form ConvertToObject turns back into a
                    // bool.
                    com.Parameters.AddWithValue("@Disable", obj.Disable ? 1 : 0);
                    com.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Update list of records
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        /// <param name="vList">List of Alarm2</param>
        public void Update(SQLiteConnection connection, List<Alarm2Compare> vList)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                // Rows are matched on MonitorID and Command rather than Id, so every row sharing
                // that pair gets the same new values, and a pair with no row updates nothing
                // without error.
                com.CommandText = "UPDATE " + m_csTableName + " SET Value=@Value, Message=@Message, Param=@Param, Action=@Action, Disable=@Disable"
                                + " WHERE MonitorID=@MonitorID AND Command=@Command";

                foreach (Alarm2Compare obj in vList)
                {
                    com.Parameters.AddWithValue("@Value", obj.Value);
                    com.Parameters.AddWithValue("@Message", CollectUtil.LimitLength(obj.Message, 120));
                    com.Parameters.AddWithValue("@Param", CollectUtil.LimitLength(obj.Param, 60));
                    com.Parameters.AddWithValue("@Action", obj.Action);
                    com.Parameters.AddWithValue("@Disable", obj.Disable ? 1 : 0);

                    com.Parameters.AddWithValue("@MonitorID", obj.MonitorID);
                    com.Parameters.AddWithValue("@Command", obj.Type);
                    com.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Delete list of records
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        /// <param name="vList">List of Monitor</param>
        public void Delete(SQLiteConnection connection, List<int> vList)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                // Each id removes every rule row of that monitor, whatever its Command.
                com.CommandText = "DELETE FROM " + m_csTableName + " WHERE MonitorID=@MonitorID";
                foreach (int uiID in vList)
                {
                    com.Parameters.AddWithValue("@MonitorID", uiID);
                    com.ExecuteNonQuery();
                }
            }
        }
    }
}
