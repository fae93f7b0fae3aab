/*
 * Base for one table kept in the monitor databases, holding its table name and links to both
 * stores. Derived classes supply table creation and may override dropping and upgrading, each
 * working on a connection the caller has already opened.
 */
using System;
using System.Data.SQLite;

namespace valderen.Dravonix.DB.Monitor
{
    abstract class DBClipTable
    {
        protected DBClipContainer m_dbClips;
        protected DBClipLatest m_dbLatest;
        protected String m_csTableName;

        public DBClipTable()
        {
            m_csTableName = "TableName";
        }

        public abstract void Create(SQLiteConnection connection);

        /// <summary>
        /// Empties the table and then drops it, using one command on the caller's connection.
        /// </summary>
        public virtual void Drop(SQLiteConnection connection)
        {
            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "DELETE FROM " + m_csTableName;
                command.ExecuteNonQuery();

                command.CommandText = "DROP Table '" + m_csTableName + "'";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The default upgrade does nothing.
        /// </summary>
        public virtual void Upgrade(SQLiteConnection connection, int version)
        {
        }

        public void SetDBClips(DBClipContainer clips)
        {
            m_dbClips = clips;
        }

        public void SetDBLatest(DBClipLatest latest)
        {
            m_dbLatest = latest;
        }
    }
}
