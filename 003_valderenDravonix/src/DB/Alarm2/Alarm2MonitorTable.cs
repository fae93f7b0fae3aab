using System;
using System.Data;
using System.Data.SQLite;
using valderen.Dravonix.Remote;
using System.Collections.Generic;

namespace valderen.Dravonix.DB.Alarm2
{
    /// <summary>
    /// Alarm2 monitor table, one row a rule set; the rules themselves are in Alarm2CompareTable
    /// </summary>
    class Alarm2MonitorTable : DBTable
    {
        public Alarm2MonitorTable()
        {
            m_csTableName = "Alarm2Monitor";
        }

        /// <summary>
        /// Create table
        /// </summary>
        /// <param name="connection">SQLiteConnection</param>
        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                //  Id, ComputerID, RelationID, ModifyTime
                com.CommandText = "CREATE TABLE " + m_csTableName + " (Id INTEGER PRIMARY KEY, ComputerID INT, RelationID INT, ModifyTime DATETIME)";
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
        /// Convert a data row to Alarm2Monitor object
        /// </summary>
        private Alarm2Monitor ConvertToObject(DataRow record)
        {
            Alarm2Monitor obj = new Alarm2Monitor();
            obj.MonitorID = (int)record.Field<Int64>(0);
            obj.ComputerID = record.Field<int>(1);
            obj.RelationID = record.Field<int>(2);
            obj.ModifyTime = record.Field<DateTime>(3);
            return obj;
        }

        /// <summary>
        /// Query all item
        /// </summary>
        public List<Alarm2Monitor> QueryAll()
        {
            List<Alarm2Monitor> vList = new List<Alarm2Monitor>();

            SQLiteCommand com = m_sqliteDB.GetCommand("SELECT * FROM " + m_csTableName + " ORDER BY Id");
            DataTable dt = m_sqliteDB.GetDataTable(com);
            foreach (DataRow record in dt.Rows)
            {
                vList.Add(ConvertToObject(record));
            }
            return vList;
        }

        /// <summary>
        /// Insert list of records, the Id is the MonitorID given before
        /// </summary>
        public void Insert(SQLiteConnection connection, List<Alarm2Monitor> vList)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                com.CommandText = "INSERT INTO " + m_csTableName + "(Id, ComputerID, RelationID, ModifyTime)  VALUES "
                                + "(@Id, @ComputerID, @RelationID, @ModifyTime)";

                foreach (Alarm2Monitor obj in vList)
                {
                    com.Parameters.AddWithValue("@Id", obj.MonitorID);
                    com.Parameters.AddWithValue("@ComputerID", obj.ComputerID);
                    com.Parameters.AddWithValue("@RelationID", obj.RelationID);
                    com.Parameters.AddWithValue("@ModifyTime", obj.ModifyTime.Ticks);
                    com.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Update list of records
        /// </summary>
        public void Update(SQLiteConnection connection, List<Alarm2Monitor> vList)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                com.CommandText = "UPDATE " + m_csTableName + " SET ComputerID=@ComputerID, RelationID=@RelationID, ModifyTime=@ModifyTime WHERE Id=@Id";

                foreach (Alarm2Monitor obj in vList)
                {
                    com.Parameters.AddWithValue("@ComputerID", obj.ComputerID);
                    com.Parameters.AddWithValue("@RelationID", obj.RelationID);
                    com.Parameters.AddWithValue("@ModifyTime", obj.ModifyTime.Ticks);
                    com.Parameters.AddWithValue("@Id", obj.MonitorID);
                    com.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Delete list of records
        /// </summary>
        /// <param name="vList">List of MonitorID</param>
        public void Delete(SQLiteConnection connection, List<int> vList)
        {
            using (SQLiteCommand com = connection.CreateCommand())
            {
                com.CommandText = "DELETE FROM " + m_csTableName + " WHERE Id=@Id";
                foreach (int uiID in vList)
                {
                    com.Parameters.AddWithValue("@Id", uiID);
                    com.ExecuteNonQuery();
                }
            }
        }
    }
}
