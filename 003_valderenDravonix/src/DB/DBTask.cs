/*
 * DBTable is the base for each table wrapper: it holds the table name and the SQLiteDatabase it
 * reads from. It also returns the highest Id, either on a caller's connection or on one it opens
 * itself. DBTask wraps a delegate that receives the task and a connection, so work can be passed
 * to a runner that supplies the connection.
 */
using System;
using System.Data.SQLite;

namespace valderen.Dravonix.DB
{
    /// <summary>
    /// Subclasses set m_csTableName in their constructors and must implement Create and Drop;
    /// Upgrade is optional.
    /// </summary>
    abstract class DBTable
    {
        protected string m_csTableName;
        protected SQLiteDatabase m_sqliteDB;

        public abstract void Create(SQLiteConnection connection);
        public abstract void Drop(SQLiteConnection connection);
        public DBTable()
        {
            m_csTableName = "TableName";
        }
        /// <summary>
        /// Must be set before any method that uses m_sqliteDB, such as the parameterless
        /// QueryLastID or the subclasses' query methods.
        /// </summary>
        public SQLiteDatabase DB  { set { m_sqliteDB = value; } }
        public virtual void Upgrade(SQLiteConnection connection, int version)
        {
        }

        /// <summary>
        /// Returns MAX(Id), or 0 when the table is empty, because MAX yields NULL there and NULL
        /// fails the Int64 check.
        /// </summary>
        public int QueryLastID(SQLiteConnection connection)
        {
            int id = 0;

            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT MAX(Id) FROM " + m_csTableName;
                Object rec = cmd.ExecuteScalar();
                if ((rec != null) && (rec is Int64))
                {
                    id = (int)((Int64)rec);
                }
            }

            return id;
        }

        /// <summary>
        /// Same as the overload above, but it opens and disposes its own connection from
        /// m_sqliteDB.
        /// </summary>
        public int QueryLastID()
        {
            int id = 0;

            // Open and init database connection object.
            using (SQLiteConnection cn = this.m_sqliteDB.GetConnection())
            {
                // opens connection.
                cn.Open();

                using (SQLiteCommand cmd = cn.CreateCommand())
                {
                    cmd.CommandText = "SELECT MAX(Id) FROM " + m_csTableName;
                    Object rec = cmd.ExecuteScalar();
                    if ((rec != null) && (rec is Int64))
                    {
                        id = (int)((Int64)rec);
                    }
                }
            }

            return id;
        }
    }
    /// <summary>
    /// Database operations.
    /// </summary>
    public class DBTask
    {
        public string Name { get; set; }

        /// <summary>
        /// Signature of the work a task performs; it receives the task itself and the open
        /// connection to use.
        /// </summary>
        public delegate void OperationHandler(DBTask task, SQLiteConnection cn);

        private OperationHandler m_taskProducure;

        public DBTask()
        {
            Name = "Default database operation";
            this.m_taskProducure = null;            
        }

        public OperationHandler Prodecure { get { return m_taskProducure; } set { this.m_taskProducure = value; } }

        /// <summary>
        /// Executes the task procedure.
        /// </summary>
        /// <param name="cn">SQLite connection object.</param>
        public void Run(SQLiteConnection cn)
        {
            // A task with no procedure set does nothing when run.
            if (m_taskProducure != null)
            {
                m_taskProducure.Invoke(this, cn);
            }
        }
    }
}
