/*
 * Stores groups, locations and regions in one SQLite table, told apart by the integer Type column,
 * and converts its rows to ComputerRelation objects. Create and Drop run on a connection from the
 * caller. QueryAll, Query and the single Insert and Delete use the inherited m_sqliteDB helper.
 * The list-based Insert, Update and Delete run on the caller's connection and reuse one command
 * per item. An extra Insert overload copies ComputerGroup objects into this table as Group
 * relations.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Security.Cryptography;

namespace valderen.Dravonix.DB
{
    class ComputerRelationTable : DBTable
    {
        public ComputerRelationTable()
        {
            this.m_csTableName = "ComputerRelation";
        }
        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand sqlCmd = connection.CreateCommand())
            {
                // Unlike the group table, each row here carries a Type; ConvertToObject reads the
                // five columns in exactly this order.
                sqlCmd.CommandText = "CREATE TABLE " + this.m_csTableName + " (Id INTEGER PRIMARY KEY, Type INT, " +
                                                                "Name NVARCHAR(30), Description NVARCHAR(60), DisplayOrder INT)";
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
        /// SQLite returns the Id as a 64-bit integer, so it is cast to int; Type is stored as an
        /// int and cast to ComputerRelationType.
        /// </summary>
        private ComputerRelation ConvertToObject(DataRow record)
        {
            ComputerRelation info = new ComputerRelation
            {
                RelationID = (int)record.Field<long>(0),
                Type = (ComputerRelationType)record.Field<int>(1),
                Name = record.Field<string>(2),
                Description = record.Field<string>(3),
                DisplayOrder = record.Field<int>(4)
            };

            return info;
        }

        /// <summary>
        /// No Type filter is applied, so groups, locations and regions come back mixed, sorted only
        /// by DisplayOrder.
        /// </summary>
        public List<ComputerRelation> QueryAll()
        {
            List<ComputerRelation> list = new List<ComputerRelation>();

            SQLiteCommand cmd = m_sqliteDB.GetCommand("SELECT * FROM " + this.m_csTableName + " ORDER BY DisplayOrder");
            foreach (DataRow record in m_sqliteDB.GetDataTable(cmd).Rows)
            {
                list.Add(ConvertToObject(record));
            }

            return list;
        }


        /// <summary>
        /// A missing Id returns a new, empty ComputerRelation rather than null. The quoted Id
        /// literal still matches the INTEGER key through SQLite's column affinity.
        /// </summary>
        public ComputerRelation Query(int ID)
        {
            ComputerRelation relation = new ComputerRelation();
            SQLiteCommand sqlCommand = m_sqliteDB.GetCommand
                        ("SELECT * FROM " + this.m_csTableName + " WHERE Id='" + ID.ToString() + "'");

            DataTable dt = m_sqliteDB.GetDataTable(sqlCommand);
            if (dt.Rows.Count > 0)
            {
                relation = ConvertToObject(dt.Rows[0]);
            }
            return relation;
        }

        /// <summary>
        /// The caller's RelationID is written as the row Id, so no key is generated here, and a
        /// duplicate Id makes the insert fail.
        /// </summary>
        public void Insert(ComputerRelation obj)
        {
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand())
            {
                cmd.CommandText = "INSERT INTO " + this.m_csTableName + 
                                    "(Id, Type, Name, Description, DisplayOrder) " +
                                    " VALUES (@Id, @Type, @Name, @Description, @DisplayOrder)";

                cmd.Parameters.AddWithValue("@Id", obj.RelationID);
                cmd.Parameters.AddWithValue("@Type", obj.Type);
                cmd.Parameters.AddWithValue("@Name", CollectUtil.LimitLength(obj.Name, 30));
                cmd.Parameters.AddWithValue("@Description", CollectUtil.LimitLength(obj.Description, 60));
                cmd.Parameters.AddWithValue("@DisplayOrder", obj.DisplayOrder);

                m_sqliteDB.ExecuteCommand(cmd);
            }
        }

        /// <summary>
        /// Each group keeps its GroupID as the relation Id and gets Type Group, so a GroupID stored
        /// on a computer names the same row here. Name and Description are cut to 30 and 60
        /// characters, as in the other writes.
        /// </summary>
        public void Insert(SQLiteConnection connection, List<ComputerGroup> vGroup)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO " + this.m_csTableName +
                                    "(Id, Type, Name, Description, DisplayOrder) " +
                                    " VALUES (@Id, @Type, @Name, @Description, @DisplayOrder)";

                foreach (ComputerGroup obj in vGroup)
                {
                    cmd.Parameters.AddWithValue("@Id", obj.GroupID);
                    cmd.Parameters.AddWithValue("@Type", ComputerRelationType.Group);
                    cmd.Parameters.AddWithValue("@Name", CollectUtil.LimitLength(obj.Name, 30));
                    cmd.Parameters.AddWithValue("@Description", CollectUtil.LimitLength(obj.Description, 60));
                    cmd.Parameters.AddWithValue("@DisplayOrder", obj.DisplayOrder);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Type is not in the SET list, so a relation keeps the type it was inserted with; only
        /// Name, Description and DisplayOrder change.
        /// </summary>
        public void Update(SQLiteConnection connection, List<ComputerRelation> vList)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "UPDATE " + this.m_csTableName + 
                    " SET Name=@Name, Description=@Description, DisplayOrder=@DisplayOrder WHERE Id=@RelationID";

                    foreach (ComputerRelation info in vList)
                    {
                        cmd.Parameters.AddWithValue("@RelationID", info.RelationID);
                        cmd.Parameters.AddWithValue("@Name", CollectUtil.LimitLength(info.Name, 30));
                        cmd.Parameters.AddWithValue("@Description", CollectUtil.LimitLength(info.Description, 60));
                        cmd.Parameters.AddWithValue("@DisplayOrder", info.DisplayOrder);
                        cmd.ExecuteNonQuery();
                    }
                
            }
        }

        /// <summary>
        /// Deletes one relation by Id. Computers that still point at it keep their value until
        /// ComputerInfoTable.ResetRelation clears it.
        /// </summary>
        public void Delete(ComputerRelation info)
        {
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand())
            {
                cmd.CommandText = "DELETE FROM " + this.m_csTableName + " WHERE Id=@RelationID";

                cmd.Parameters.AddWithValue("@RelationID", info.RelationID);
                m_sqliteDB.ExecuteCommand(cmd);
            }
        }

        /// <summary>
        /// Runs one DELETE by Id per list item on the caller's connection.
        /// </summary>
        public void Delete(SQLiteConnection connection, List<ComputerRelation> vList)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM " + this.m_csTableName + " WHERE Id=@RelationID";

                foreach (ComputerRelation info in vList)
                {
                    cmd.Parameters.AddWithValue("@RelationID", info.RelationID);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
