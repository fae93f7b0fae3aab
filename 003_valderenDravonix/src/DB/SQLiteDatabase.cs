using System;
using System.Data;
using System.Data.SQLite;

namespace valderen.Dravonix.DB
{
    /// <summary>
    /// One SQLite database file. Each call opens its own connection and closes it again.
    /// DATETIME columns hold DateTime.Ticks, so the connection reads and writes them as ticks.
    /// </summary>
    public class SQLiteDatabase
    {
        private string m_csConnection;

        public string DBFilePath { get; private set; }

        public SQLiteDatabase(string csFilePath)
        {
            DBFilePath = csFilePath;
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = csFilePath;
            builder.DateTimeFormat = SQLiteDateFormats.Ticks;
            // The tables run their own SQLite transactions; a connection joining an ambient
            // System.Transactions one (Mono's WCF leaves one on its threads) would hold its lock.
            builder.Enlist = false;
            m_csConnection = builder.ConnectionString;
        }

        /// <summary>
        /// The connection is returned closed; the caller opens and disposes it.
        /// </summary>
        public SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(m_csConnection);
        }

        public SQLiteCommand GetCommand()
        {
            return new SQLiteCommand();
        }

        public SQLiteCommand GetCommand(string csCommand)
        {
            return new SQLiteCommand(csCommand);
        }

        public void ExecuteCommand(SQLiteCommand cmd)
        {
            ExecuteNonQuery(cmd);
        }

        public int ExecuteNonQuery(SQLiteCommand cmd)
        {
            using (SQLiteConnection cn = GetConnection())
            {
                cn.Open();
                cmd.Connection = cn;
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row as a number, 0 when there is none.
        /// </summary>
        public int ExecuteScalar(SQLiteCommand cmd)
        {
            using (SQLiteConnection cn = GetConnection())
            {
                cn.Open();
                cmd.Connection = cn;
                object value = cmd.ExecuteScalar();
                if (value == null || value is DBNull)
                {
                    return 0;
                }
                return Convert.ToInt32(value);
            }
        }

        public DataTable GetDataTable(SQLiteCommand cmd)
        {
            DataTable table = new DataTable();
            using (SQLiteConnection cn = GetConnection())
            {
                cn.Open();
                cmd.Connection = cn;
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    table.Load(reader);
                }
            }
            return table;
        }
    }
}
