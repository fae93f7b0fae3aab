/*
 * Keeps one header row per command task in the CommandTask table, with submit, finish and schedule
 * dates, account, flags, status and target. The row Id is the task's CommandID, given by the
 * caller on Insert, which ties the header to the CommandItem rows sharing that CommandID. Insert
 * and Update both fill their parameters through GenerateParameter, which adds every field for an
 * insert but only the finish date, status and Id for an update. Create sets m_bCreateNew so that a
 * later Upgrade on the same instance does not add the Target column to a table that already has
 * it.
 */
using System;
using System.Data;
using System.Data.SQLite;
using valderen.Dravonix.Remote;
using System.Collections.Generic;

namespace valderen.Dravonix.DB.Command
{
    /// <summary>
    /// Command Task table which represent command data header
    /// </summary>
    class CommandTaskTable : DBTable
    {
        /// <summary>
        /// True only after Create has run on this instance; Upgrade reads it to skip the version 5
        /// ALTER, which would fail on a table created with Target already in place.
        /// </summary>
        bool m_bCreateNew;
        public CommandTaskTable()
        {
            m_csTableName = "CommandTask";
        }

        /// <summary>
        /// Create table
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                //  Id, GUID, SubmitDate, FinishedDate, AccountName, IsSchedule, IsUpdateFile, Status, ScheduleDate, RepeatedHours, Target
                com.CommandText = "CREATE TABLE " + m_csTableName + " (Id INTEGER PRIMARY KEY, GUID NVARCHAR(40), SubmitDate DATETIME, " +
                                  "FinishedDate DATETIME, AccountName NVARCHAR(30), IsSchedule INT, IsUpdateFile INT, Status INT, ScheduleDate DATETIME, RepeatedHours REAL, Target NVARCHAR(60))";
                com.ExecuteNonQuery();
                // Set only after the CREATE succeeded; if ExecuteNonQuery throws, the flag stays
                // false.
                m_bCreateNew = true;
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
        /// Upgrade table from previous release
        /// </summary>
        /// <param name="version">int</param>
        /// <param name="connection">SQLiteConnection</param>
        public override void Upgrade(SQLiteConnection connection, int version)
        {
            // Only an upgrade from version 5 on a table this instance did not just create adds the
            // Target column; other versions change nothing.
            if (version == 5 && !m_bCreateNew)
            {
                // SQLite's ALTER TABLE ADD COLUMN leaves existing rows with NULL in Target.
                String cmd = String.Format("ALTER TABLE '{0}' ADD COLUMN Target NVARCHAR(60)", m_csTableName);
                using (SQLiteCommand com = connection.CreateCommand())
                {
                    com.CommandText = cmd;
                    com.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Convert a data row to CommandTask object
        /// </summary>
        /// <param name="record">DataRow</param>
        /// <returns>CommandTask</returns>
        private CommandTask ConvertToObject(DataRow record)
        {
            CommandTask obj = new CommandTask();
            // Id is the INTEGER PRIMARY KEY and is read as Int64, then narrowed to int for
            // CommandID.
            obj.CommandID = (int)record.Field<Int64>(0);
            obj.GUID = record.Field<string>(1);
            // Date columns are written as DateTime Ticks by GenerateParameter.
            obj.SubmitDate = record.Field<DateTime>(2);
            obj.FinishedDate = record.Field<DateTime>(3);
            obj.AccountName = record.Field<string>(4);
            // Only a stored 1 gives true for either flag; 0 or any other number gives false.
            obj.IsSchedule = record.Field<int>(5) == 1 ? true : false;
            obj.IsUpdateFile = record.Field<int>(6) == 1 ? true : false;
            obj.Status = (CommandTaskStatus)record.Field<int>(7);
            obj.ScheduleDate = record.Field<DateTime>(8);
            obj.RepeatedHours = record.Field<double>(9);
            // Rows from before the version 5 upgrade have NULL in Target, so the null check maps
            // them to an empty string.
            obj.Target = CollectUtil.IsColumnNull(record, 10) ? string.Empty : record.Field<string>(10);
            return obj;
        }

        /// <summary>
        /// Query all record
        /// </summary>
        /// <returns>List of CommandTask</returns>
        public List<CommandTask> QueryAll()
        {
            List<CommandTask> vList = new List<CommandTask>();

            // Tasks come back in Id order, that is, ordered by CommandID.
            SQLiteCommand com = m_sqliteDB.GetCommand("SELECT * FROM " + m_csTableName + " ORDER BY Id");
            DataTable dt = m_sqliteDB.GetDataTable(com);
            foreach (DataRow record in dt.Rows)
            {
                vList.Add(ConvertToObject(record));
            }
            return vList;
        }

        /// <summary>
        /// Insert a record
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        /// <param name="obj">CommandTask</param>
        public void Insert(SQLiteConnection connection, CommandTask obj)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                // Id is written explicitly from CommandID, so inserting a task whose CommandID
                // already exists fails on the primary key.
                com.CommandText = "INSERT INTO " + m_csTableName + "(Id, GUID, SubmitDate, FinishedDate, AccountName, IsSchedule, IsUpdateFile, " +
                                  "Status, ScheduleDate, RepeatedHours, Target)  VALUES " +
                                  "(@Id, @GUID, @SubmitDate, @FinishedDate, @AccountName, @IsSchedule, @IsUpdateFile, @Status, @ScheduleDate, @RepeatedHours, @Target)";

                GenerateParameter(com, obj, false);
                com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Generate sqlite command
        /// </summary>
        /// <param name="cmd">SQLiteCommand</param>
        /// <param name="obj">CommandTask</param>
        /// <param name="bUpdate">bool, true for update, false for insert</param>
        private void GenerateParameter(SQLiteCommand cmd, CommandTask obj, bool bUpdate)
        {
            cmd.Parameters.AddWithValue("@Id", obj.CommandID);
            // Parameters are bound by name, so the order they are added in does not matter; only
            // the insert needs the fields the UPDATE statement does not name.
            if (!bUpdate)
            {
                // GUID, AccountName and Target go through CollectUtil.LimitLength with their
                // columns' declared widths of 40, 30 and 60.
                cmd.Parameters.AddWithValue("@GUID", CollectUtil.LimitLength(obj.GUID, 40));
                cmd.Parameters.AddWithValue("@SubmitDate", obj.SubmitDate.Ticks);
                cmd.Parameters.AddWithValue("@AccountName", CollectUtil.LimitLength(obj.AccountName, 30));
                cmd.Parameters.AddWithValue("@IsSchedule", obj.IsSchedule ? 1 : 0);
                cmd.Parameters.AddWithValue("@IsUpdateFile", obj.IsUpdateFile ? 1 : 0);
                cmd.Parameters.AddWithValue("@ScheduleDate", obj.ScheduleDate.Ticks);
                cmd.Parameters.AddWithValue("@RepeatedHours", obj.RepeatedHours);
                cmd.Parameters.AddWithValue("@Target", CollectUtil.LimitLength(obj.Target, 60));
            }
            // FinishedDate and Status are the only fields an update changes, so they are added in
            // both modes.
            cmd.Parameters.AddWithValue("@FinishedDate", obj.FinishedDate.Ticks);
            cmd.Parameters.AddWithValue("@Status", obj.Status);
        }

        /// <summary>
        /// Update a list of records
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        /// <param name="vList">List of CommandTask</param>
        public void Update(SQLiteConnection connection, List<CommandTask> vList)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                // Only FinishedDate and Status change; the other columns keep the values written
                // at insert time.
                string cs = "UPDATE " + m_csTableName + " SET FinishedDate=@FinishedDate, Status=@Status WHERE Id=@Id";

                foreach (CommandTask obj in vList)
                {
                    com.CommandText = cs;
                    GenerateParameter(com, obj, true);
                    com.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Delete a list of records
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        /// <param name="vList">List of CommandID</param>
        public void Delete(SQLiteConnection connection, List<int> vList)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                // The parameter is named CommandID but matches the Id column, because a task's row
                // Id is its CommandID. This removes only task headers; CommandItemTable.Delete
                // takes CommandIDs for the item rows.
                com.CommandText = "DELETE FROM " + m_csTableName + " WHERE Id=@CommandID";
                foreach (int uiID in vList)
                {
                    com.Parameters.AddWithValue("@CommandID", uiID);
                    com.ExecuteNonQuery();
                }
            }
        }
    }
}
