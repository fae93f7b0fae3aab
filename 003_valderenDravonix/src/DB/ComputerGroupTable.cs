/*
 * Maps the ComputerGroup SQLite table to ComputerGroup objects. Create and Drop build and remove
 * the table on a connection the caller passes. QueryAll, Query, Insert and the single Delete go
 * through the inherited m_sqliteDB helper. The list-based Update and Delete run on the caller's
 * connection and reuse one command for every list item. Every read goes through ConvertToObject,
 * which reads columns by position, so it depends on the column order fixed in Create.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Security.Cryptography;

namespace valderen.Dravonix.DB
{
    class ComputerGroupTable : DBTable
    {
        public ComputerGroupTable()
        {
            // Every SQL statement in this class is built from this name, so it must match the
            // table that Create makes.
            this.m_csTableName = "ComputerGroup";
        }

        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand sqlCmd = connection.CreateCommand())
            {
                // Id is INTEGER PRIMARY KEY, so SQLite fills it in when an insert gives no value;
                // Insert relies on this and never supplies one.
                sqlCmd.CommandText = "CREATE TABLE " + this.m_csTableName + " (Id INTEGER PRIMARY KEY, GroupName NVARCHAR(30), Description NVARCHAR(60), DisplayOrder INT)";
                sqlCmd.ExecuteNonQuery();
            }
        }

        public override void Drop(System.Data.SQLite.SQLiteConnection connection)
        {
            using (SQLiteCommand sqlCmd = connection.CreateCommand())
            {
                sqlCmd.CommandText = "DROP Table '" + this.m_csTableName + "'";
                sqlCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads by column index in the order Create declares: Id, GroupName, Description,
        /// DisplayOrder. SQLite returns the Id as a 64-bit integer, so it is read as long and then
        /// cast to int.
        /// </summary>
        private ComputerGroup ConvertToObject(DataRow record)
        {
            ComputerGroup info = new ComputerGroup
            {
                GroupID = (int)record.Field<long>(0),
                Name = record.Field<string>(1),
                Description = record.Field<string>(2),
                DisplayOrder = record.Field<int>(3)
            };

            return info;
        }

        /// <summary>
        /// Returns the groups sorted by DisplayOrder; an empty table yields an empty list rather
        /// than null.
        /// </summary>
        public List<ComputerGroup> QueryAll()
        {
            List<ComputerGroup> list = new List<ComputerGroup>();
            SQLiteCommand cmd;

            cmd = m_sqliteDB.GetCommand("SELECT * FROM " + this.m_csTableName + " ORDER BY DisplayOrder");
            foreach (DataRow record in m_sqliteDB.GetDataTable(cmd).Rows)
            {
                list.Add(ConvertToObject(record));
            }

            return list;
        }

        /// <summary>
        /// When no row has this Id, the caller gets a freshly constructed ComputerGroup instead of
        /// null. The Id goes in as a quoted literal, e.g. Id='5'; SQLite applies the INTEGER
        /// column's affinity to it, so it still matches row 5.
        /// </summary>
        public ComputerGroup Query(int ID)
        {
            ComputerGroup group = new ComputerGroup();
            SQLiteCommand sqlCommand = m_sqliteDB.GetCommand
                        ("SELECT * FROM " + this.m_csTableName + " WHERE Id='" + ID.ToString() + "'");

            DataTable dt = m_sqliteDB.GetDataTable(sqlCommand);
            if (dt.Rows.Count > 0)
            {
                group = ConvertToObject(dt.Rows[0]);
            }
            return group;
        }

        /// <summary>
        /// The insert gives no Id back, so the stored group and its new Id are read back through
        /// DisplayOrder. This works only when exactly one row has that DisplayOrder: if two groups
        /// both use DisplayOrder 3, two rows come back and the method returns an empty
        /// ComputerGroup.
        /// </summary>
        public ComputerGroup Insert(ComputerGroup obj)
        {
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand())
            {
                cmd.CommandText = "INSERT INTO " + this.m_csTableName + 
                                    "(GroupName, Description, DisplayOrder) " +
                                    " VALUES (@GroupName, @Description, @DisplayOrder)";

                // Name and Description are cut to the 30 and 60 characters declared for their
                // columns.
                cmd.Parameters.AddWithValue("@GroupName", CollectUtil.LimitLength(obj.Name, 30));
                cmd.Parameters.AddWithValue("@Description", CollectUtil.LimitLength(obj.Description, 60));
                cmd.Parameters.AddWithValue("@DisplayOrder", obj.DisplayOrder);

                m_sqliteDB.ExecuteCommand(cmd);
            }

            ComputerGroup group = new ComputerGroup();
            string sqlText = string.Format("SELECT * FROM {0} WHERE DisplayOrder='{1}'", m_csTableName, obj.DisplayOrder);
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand(sqlText))
            {
                DataTable dt = m_sqliteDB.GetDataTable(cmd);
                if(dt.Rows.Count == 1)
                {
                    group = ConvertToObject(dt.Rows[0]);
                }
            }
            return group;
        }

        /// <summary>
        /// Runs one UPDATE per list item, matched by Id, on the caller's connection; the Id column
        /// itself is never changed.
        /// </summary>
        public void Update(SQLiteConnection connection, List<ComputerGroup> vList)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "UPDATE " + this.m_csTableName + 
                    " SET GroupName=@GroupName, Description=@Description, DisplayOrder=@DisplayOrder WHERE Id=@GroupID";

                foreach (ComputerGroup info in vList)
                {
                    cmd.Parameters.AddWithValue("@GroupID", info.GroupID);
                    cmd.Parameters.AddWithValue("@GroupName", CollectUtil.LimitLength(info.Name, 30));
                    cmd.Parameters.AddWithValue("@Description", CollectUtil.LimitLength(info.Description, 60));
                    cmd.Parameters.AddWithValue("@DisplayOrder", info.DisplayOrder);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes one row by Id through m_sqliteDB; an Id with no row deletes nothing.
        /// </summary>
        public void Delete(ComputerGroup info)
        {
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand())
            {
                cmd.CommandText = "DELETE FROM " + this.m_csTableName + " WHERE Id=@GroupID";

                cmd.Parameters.AddWithValue("@GroupID", info.GroupID);
                m_sqliteDB.ExecuteCommand(cmd);
            }
        }

        public void Delete(SQLiteConnection connection, List<ComputerGroup> vList)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM " + this.m_csTableName + " WHERE Id=@GroupID";

                foreach (ComputerGroup info in vList)
                {
                    cmd.Parameters.AddWithValue("@GroupID", info.GroupID);
                    cmd.ExecuteNonQuery();
                }
            }
        }

    }
}
