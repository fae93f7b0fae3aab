/*
 * Persists per-computer command status records in a SQLite table. Create builds the table plus a
 * composite index on CommandID and ComputerID. The write methods run parameterized statements on a
 * connection the caller supplies, while QueryAll reads through the inherited m_sqliteDB helper and
 * maps each row back to a ClientCommandItem. Update finds a row by the pair of command and
 * computer ids, while each Delete overload removes rows by only one of those ids. Text values are
 * cut to the 60-character column width and dates are written as their Ticks count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using valderen.Dravonix.Remote;

namespace valderen.Dravonix.DB.Command
{
    class ClientCommandTable : DBTable
    {
        public ClientCommandTable() 
            : base()
        {
            // The table name set here is concatenated into every statement below, so it must stay
            // a plain identifier.
            m_csTableName = "ClientCommand";
        }

        /// <summary>
        /// Create this table
        /// </summary>
        public override void Create(SQLiteConnection connection)
        {
            // The same command object runs both statements in order. The index refers to the
            // table, so it must come after CREATE TABLE. If the table already exists, the first
            // ExecuteNonQuery throws and the index is not created.
            using (SQLiteCommand command = connection.CreateCommand())
            {
                // Create client command table
                command.CommandText = "CREATE TABLE " + m_csTableName + " (" +
                                      "Id INTEGER PRIMARY KEY, " +
                                      "CommandID INT, " + 
                                      "ComputerID INT, " + 
                                      "DownloadDate DATETIME, " +
                                      "UpdateDate DATETIME, " +
                                      "Status INT, " +
                                      "Response NVARCHAR(60), " +
                                      "Passport NVARCHAR(60), " +
                                      "LastExecuteTime DATETIME, " +
                                      "Value INT " +
                                      ")";
                command.ExecuteNonQuery();
                // The index leads with CommandID and then ComputerID, which matches the Update
                // WHERE clause on both columns and the Delete that filters on CommandID alone.
                command.CommandText = string.Format("CREATE INDEX CC_Command ON {0}({1},{2})", m_csTableName, "CommandID", "ComputerID");
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Drop table
        /// </summary>
        public override void Drop(SQLiteConnection connection)
        {
            using (SQLiteCommand command = connection.CreateCommand())
            {
                // Dropping the table in SQLite also removes its CC_Command index.
                command.CommandText = "DROP Table '" + m_csTableName + "'";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Convert the DataRow to object instance
        /// </summary>
        private ClientCommandItem ConvertToObject( DataRow record )
        {
            // Columns are read by position in CREATE TABLE order, skipping Id at index 0: index 1
            // is CommandID, index 5 is Status cast to ClientCommandStatus, and index 9 is Value.
            // Reordering the schema shifts every mapping here.
            ClientCommandItem item = new ClientCommandItem()
            {
                CommandID       = record.Field<int>(1),
                ComputerID      = record.Field<int>(2),
                DownloadDate    = record.Field<DateTime>(3),
                UpdateDate      = record.Field<DateTime>(4),
                Status          = (ClientCommandStatus)record.Field<int>(5),
                Response        = record.Field<string>(6),
                Passport        = record.Field<string>(7),
                LastExecuteTime = record.Field<DateTime>(8),
                Value           = record.Field<int>(9)
            };
            return item;
        }

        public List<ClientCommandItem> QueryAll()
        {
            List<ClientCommandItem> vList = new List<ClientCommandItem>();
            // Rows come back sorted by ComputerID and then CommandID, so all commands of one
            // computer sit next to each other in the list. An empty table gives an empty list.
            SQLiteCommand sql = m_sqliteDB.GetCommand(
                "SELECT * FROM " + m_csTableName + " ORDER BY ComputerID, CommandID");

            foreach (DataRow row in m_sqliteDB.GetDataTable(sql).Rows)
            {
                vList.Add(ConvertToObject(row));
            }
            return vList;
        }

        /// <summary>
        /// Insert command status to table
        /// </summary>
        public void Insert(SQLiteConnection connection, List<ClientCommandItem> vList)
        {
            // Writes use the connection the caller passes rather than m_sqliteDB, so the caller
            // decides which connection these statements share with other tables.
            using (SQLiteCommand command = connection.CreateCommand())
            {
                // Insert command client command status
                command.CommandText = "INSERT INTO " + m_csTableName + "(CommandID, ComputerID, DownloadDate, UpdateDate, Status, Response, Passport, LastExecuteTime, Value) " +
                                                  "VALUES (@CommandID, @ComputerID, @DownloadDate, @UpdateDate, @Status, @Response, @Passport, @LastExecuteTime, @Value)";
                // Each item becomes one INSERT. Id is left out of the column list so SQLite
                // assigns it, and an empty list runs no statement.
                foreach( ClientCommandItem client in vList )
                {
                    command.Parameters.AddWithValue("@CommandID", client.CommandID);
                    command.Parameters.AddWithValue("@ComputerID", client.ComputerID);
                    // DateTime values are stored as their Ticks count; for example, one second
                    // after DateTime.MinValue is stored as 10,000,000.
                    command.Parameters.AddWithValue("@DownloadDate", client.DownloadDate.Ticks);
                    command.Parameters.AddWithValue("@UpdateDate", client.UpdateDate.Ticks);
                    command.Parameters.AddWithValue("@Status", client.Status);
                    // The limit of 60 matches the NVARCHAR(60) width of both Response and
                    // Passport.
                    command.Parameters.AddWithValue("@Response", CollectUtil.LimitLength(client.Response, 60));
                    command.Parameters.AddWithValue("@Passport", CollectUtil.LimitLength(client.Passport, 60));
                    command.Parameters.AddWithValue("@LastExecuteTime", client.LastExecuteTime.Ticks);
                    command.Parameters.AddWithValue("@Value", client.Value);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Update command status
        /// </summary>
        public void Update(SQLiteConnection connection, List<ClientCommandItem> vList)
        {
            using (SQLiteCommand command = connection.CreateCommand())
            {
                // Update command client command status
                command.CommandText = "UPDATE " + m_csTableName + 
                                                  " SET DownloadDate=@DownloadDate, UpdateDate=@UpdateDate, Status=@Status, Response=@Response, " +
                                                  "LastExecuteTime=@LastExecuteTime, Value=@Value WHERE CommandID=@CommandID AND ComputerID=@ComputerID";
                // Each item updates the rows matching both its CommandID and its ComputerID.
                // Passport and Id are not in the SET list, so they keep their inserted values. An
                // item with no matching row changes nothing.
                foreach (ClientCommandItem client in vList)
                {
                    command.Parameters.AddWithValue("@CommandID", client.CommandID);
                    command.Parameters.AddWithValue("@ComputerID", client.ComputerID);
                    command.Parameters.AddWithValue("@DownloadDate", client.DownloadDate.Ticks);
                    command.Parameters.AddWithValue("@UpdateDate", client.UpdateDate.Ticks);
                    command.Parameters.AddWithValue("@Status", client.Status);
                    command.Parameters.AddWithValue("@Response", CollectUtil.LimitLength(client.Response, 60));
                    command.Parameters.AddWithValue("@LastExecuteTime", client.LastExecuteTime.Ticks);
                    command.Parameters.AddWithValue("@Value", client.Value);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Delete command by ID
        /// </summary>
        public void Delete(SQLiteConnection connection, List<int> vList)
        {
            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "DELETE FROM " + m_csTableName +
                                      " WHERE CommandID=@CommandID";
                // Deletes every row with the given CommandID, whatever computer it belongs to. An
                // empty list runs no statement.
                foreach (int id in vList)
                {
                    command.Parameters.AddWithValue("@CommandID", id);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Delete command by computer ID
        /// </summary>
        public void Delete(SQLiteConnection connection, List<ComputerInfo> vList)
        {
            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "DELETE FROM " + m_csTableName +
                                      " WHERE ComputerID=@ComputerID";
                // Removes all command rows of each listed computer; only ComputerID is read from
                // each ComputerInfo.
                foreach (ComputerInfo item in vList)
                {
                    command.Parameters.AddWithValue("@ComputerID", item.ComputerID);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
