/*
 * Tracks the schema version in a ValidateInfo table, where each applied version adds a row with
 * its tick timestamp. Check runs LoadDBVersion through DBAccess.RunTask to create or restore that
 * table. It then optionally calls CheckUpgrade, which runs one task per version step until
 * DBVersion reaches 9.
 */
using System;
using System.Data.SQLite;

namespace valderen.Dravonix.DB
{
    class DBValidate
    {
        private DBAccess m_dbAccess;
        private bool m_createNewDB;
        private string m_csTableName = "ValidateInfo";

        public DBValidate(DBAccess db)
        {
            m_dbAccess = db;
        }

        public int DBVersion { get; set; }
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// bCreateNew must be chosen before the task runs, because LoadDBVersion reads it from
        /// m_createNewDB.
        /// </summary>
        public void Check(bool bCreateNew, bool bCheckUpgrade)
        {
            m_createNewDB = bCreateNew;
            DBTask task = new DBTask();
            // Update database property
            task.Prodecure = new DBTask.OperationHandler(this.LoadDBVersion);
            m_dbAccess.RunTask(task, false);

            if (bCheckUpgrade)
            {
                CheckUpgrade();
            }
        }

        /// <summary>
        /// For a new database it creates the table and records version 9 directly. If the version
        /// row then cannot be read, or is invalid, the table is dropped and rebuilt at version 9.
        /// </summary>
        public void LoadDBVersion(DBTask task, SQLiteConnection cn)
        {
            if (m_createNewDB)
            {
                CreateNew(cn);
                InsertVersion(cn, 9);
            }

            // Load database property, restore database if failed.
            if (!LoadProperty(cn))
            {
                // Drop logs and swallows its own errors, so a missing table does not stop the
                // rebuild.
                Drop(cn);
                CreateNew(cn);
                InsertVersion(cn, 9);
            }
        }

        public bool CheckVersion(SQLiteConnection connection)
        {
            return LoadProperty(connection);
        }
        /// <summary>
        /// Load database version.
        /// </summary>
        /// <param name="connection"></param>
        private bool LoadProperty(SQLiteConnection connection)
        {
            bool bExist = false;
            try
            {
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    // Reads only the newest row, the one with the highest Version. Column 1 is
                    // Version, and column 2 is CreateTime as ticks.
                    cmd.CommandText = "SELECT * FROM " + m_csTableName + " ORDER BY Version DESC LIMIT 1";
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        DBVersion = reader.GetInt32(1);
                        CreateTime = new DateTime(reader.GetInt64(2));
                        // A row counts as valid only if both the version and the tick count are
                        // positive; with no row, DBVersion and CreateTime keep their earlier
                        // values.
                        if (DBVersion > 0 && CreateTime.Ticks > 0)
                        {
                            bExist = true;
                        }
                        string logMsg = String.Format("Database load property, version: {0}, time: {1}", DBVersion, CreateTime.ToString());
                            RuntimeLog.Instance.Log(LogStatus.Success, logMsg);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Load database property error,", e);
            }

            return bExist;
        }
        private void CreateNew(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE " + m_csTableName + " (Id INTEGER PRIMARY KEY, Version INT, CreateTime DATETIME)";
                cmd.ExecuteNonQuery();
            }
        }

        private void InsertVersion(SQLiteConnection connection, int version)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO " + m_csTableName +"(Version, CreateTime)  VALUES (@Version, @CreateTime)";
                cmd.Parameters.AddWithValue("@Version", version);
                cmd.Parameters.AddWithValue("@CreateTime", DateTime.UtcNow.Ticks);
                cmd.ExecuteNonQuery();
            }
        }

        private void Drop(SQLiteConnection connection)
        {
            try
            {
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "DROP Table '" + m_csTableName + "'";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Drop database property error,", e);
            }
        }


        /// <summary>
        /// Steps the version up by one per task. For example, with DBVersion 4, the loop runs
        /// versions 5, 6, 7, 8 and 9, five tasks in all. Each task upgrades the tables and then
        /// records its version.
        /// </summary>
        private void CheckUpgrade()
        {
            while (DBVersion < 9)
            {
                DBVersion++;

                DBTask task = new DBTask();
                task.Prodecure = new DBTask.OperationHandler(this.UpgradeDBProc);
                m_dbAccess.RunTask(task, false);
            }
        }

        /// <summary>
        /// The version row is inserted after UpgradeDB returns, in the same procedure, so a step is
        /// recorded only if the upgrade call did not throw.
        /// </summary>
        public void UpgradeDBProc(DBTask task, SQLiteConnection cn)
        {
            m_dbAccess.UpgradeDB(cn, DBVersion);
            // Update database version
            InsertVersion(cn, DBVersion);
        }
    }
}
