/*
 * Keeps the detail rows of command tasks in the CommandItem table, with several rows per
 * CommandID, each carrying a ClientConfigType command with its value, message, parameter and
 * action. Insert and Delete write through the caller's connection, while QueryAll reads through
 * the inherited m_sqliteDB and maps each row with ConvertToObject. Rows are grouped by CommandID,
 * which is indexed and is the only key Delete uses.
 */
using System;
using System.Data;
using System.Data.SQLite;
using valderen.Dravonix.Remote;
using System.Collections.Generic;

namespace valderen.Dravonix.DB.Command
{
    /// <summary>
    /// Command Item table which represent command detail data
    /// </summary>
    class CommandItemTable : DBTable
    {
        public CommandItemTable()
        {
            m_csTableName = "CommandItem";
        }

        /// <summary>
        /// Create table
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                // ConvertToObject reads these columns by position, so their order must not change
                // unless it changes too.
                com.CommandText = "CREATE TABLE " + m_csTableName + " (Id INTEGER PRIMARY KEY, CommandID INT, Command INT, Value INT, Message NVARCHAR(120), Param NVARCHAR(60), Action INT)";
                com.ExecuteNonQuery();

                // The CommandID index serves Delete's WHERE clause and the grouping in QueryAll.
                com.CommandText = string.Format("CREATE INDEX CI_Command ON {0}({1})", m_csTableName, "CommandID");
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
        /// Convert a data row to CommandItem object
        /// </summary>
        /// <param name="record">DataRow</param>
        /// <returns>CommandItem</returns>
        private CommandItem ConvertToObject(DataRow record)
        {
            CommandItem obj = new CommandItem();
            // Column 0 (Id) is skipped; an item is known only through its CommandID and its
            // position in the result.
            obj.CommandID = record.Field<int>(1);
            obj.Command = (ClientConfigType)record.Field<int>(2);
            obj.Value = record.Field<int>(3);
            obj.Message = record.Field<string>(4);
            obj.Param = record.Field<string>(5);
            obj.Action = (AlertActionType)record.Field<int>(6);
            return obj;
        }

        /// <summary>
        /// Query all item
        /// </summary>
        /// <returns>List of CommandItem</returns>
        public List<CommandItem> QueryAll()
        {
            List<CommandItem> vList = new List<CommandItem>();

            // Sorting by CommandID then Id keeps the items of one command together and in Id
            // order; an empty table gives an empty list.
            SQLiteCommand com = m_sqliteDB.GetCommand("SELECT * FROM " + m_csTableName + " ORDER BY CommandID, Id");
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
        /// <param name="vList">List of CommandItem</param>
        public void Insert(SQLiteConnection connection, List<CommandItem> vList)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                // Id is not supplied, so SQLite assigns a new row id to each item and several
                // items can share one CommandID.
                com.CommandText = "INSERT INTO " + m_csTableName + "(CommandID, Command, Value, Message, Param, Action)  VALUES "
                                + "(@CommandID, @Command, @Value, @Message, @Param, @Action)";

                foreach (CommandItem obj in vList)
                {
                    com.Parameters.AddWithValue("@CommandID", obj.CommandID);
                    com.Parameters.AddWithValue("@Command", obj.Command);
                    com.Parameters.AddWithValue("@Value", obj.Value);
                    // Message and Param go through CollectUtil.LimitLength with the widths
                    // declared for their columns, 120 and 60.
                    com.Parameters.AddWithValue("@Message", CollectUtil.LimitLength(obj.Message, 120));
                    com.Parameters.AddWithValue("@Param", CollectUtil.LimitLength(obj.Param, 60));
                    com.Parameters.AddWithValue("@Action", obj.Action);
                    com.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Delete list of records
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        /// <param name="vList">List of CommandID</param>
        public void Delete(SQLiteConnection connection, List<int> vList)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                // Each CommandID in the list removes all items belonging to that command; an id
                // with no rows deletes nothing.
                com.CommandText = "DELETE FROM " + m_csTableName + " WHERE CommandID=@CommandID";
                foreach (int uiID in vList)
                {
                    com.Parameters.AddWithValue("@CommandID", uiID);
                    com.ExecuteNonQuery();
                }
            }
        }
    }
}
