/*
 * Stores license unit records in a SQLite table keyed by an Id the caller supplies. Insert and
 * Update share GenerateParameter, which binds every column from a LicenseUnit, cuts text to the
 * column widths and writes CreateTime as Ticks. QueryAll reads all rows through m_sqliteDB in Id
 * order and maps each one with ConvertToObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using valderen.Dravonix.License;

namespace valderen.Dravonix.DB.License
{
    class LicenseUnitTable : DBTable
    {
        public LicenseUnitTable() 
            : base()
        {
            m_csTableName = "LicenseUnit";
        }

        /// <summary>
        /// Create this table
        /// </summary>
        public override void Create(SQLiteConnection connection)
        {
            // The column order here fixes the positions that ConvertToObject reads, so adding or
            // moving a column needs matching changes there.
            using (SQLiteCommand command = connection.CreateCommand())
            {
                // Create license unit table
                command.CommandText = "CREATE TABLE " + m_csTableName + " (" +
                                      "Id INTEGER PRIMARY KEY, " +
                                      "GUID NVARCHAR(40), " + 
                                      "PoNumber NVARCHAR(60), " + 
                                      "User NVARCHAR(60), " +
                                      "CreateTime DATETIME, " +
                                      "Count INT, " +
                                      "Product NVARCHAR(60), " +
                                      "Note NVARCHAR(60), " +
                                      "Verify NVARCHAR(300) " +
                                      ")";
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
                command.CommandText = "DROP Table '" + m_csTableName + "'";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Convert the DataRow to object instance
        /// </summary>
        private LicenseUnit ConvertToObject( DataRow record )
        {
            // Id is read as Int64 and narrowed to int, so LicenseID holds the primary key. For
            // example, a row with Id 7 gives LicenseID 7, which Update later uses to find that
            // row.
            LicenseUnit license = new LicenseUnit()
            {
                LicenseID   = (int)record.Field<Int64>(0),
                GUID        = record.Field<string>(1),
                PoNumber    = record.Field<string>(2),
                User        = record.Field<string>(3),
                CreateTime  = record.Field<DateTime>(4),
                Count       = record.Field<int>(5),
                Product     = record.Field<string>(6),
                Note        = record.Field<string>(7),
                Verify      = record.Field<string>(8)
            };
            return license;
        }

        public List<LicenseUnit> QueryAll()
        {
            List<LicenseUnit> vList = new List<LicenseUnit>();
            SQLiteCommand sql = m_sqliteDB.GetCommand(
                "SELECT * FROM " + m_csTableName + " ORDER BY Id");

            // An empty table gives an empty list.
            foreach (DataRow row in m_sqliteDB.GetDataTable(sql).Rows)
            {
                vList.Add(ConvertToObject(row));
            }
            return vList;
        }

        /// <summary>
        /// Insert license unit to table
        /// </summary>
        public void Insert(SQLiteConnection connection, LicenseUnit obj)
        {
            // Unlike in LicenseActivateTable, Id is supplied from LicenseID, so the caller chooses
            // the key. Inserting an Id that already exists breaks the primary key constraint and
            // throws.
            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "INSERT INTO " + m_csTableName + "(Id, GUID, PoNumber, User, CreateTime, Count, Product, Note, Verify) " +
                                                  "VALUES (@Id, @GUID, @PoNumber, @User, @CreateTime, @Count, @Product, @Note, @Verify)";
                GenerateParameter(command, obj);
                command.ExecuteNonQuery();
            }
        }

        private void GenerateParameter(SQLiteCommand cmd, LicenseUnit obj)
        {
            // @Id is bound for both statements; in the UPDATE it only selects the row through the
            // WHERE clause.
            cmd.Parameters.AddWithValue("@Id", obj.LicenseID);
            // GUID is cut to 40 characters to match NVARCHAR(40). PoNumber, User, Product and Note
            // share the limit of 60, and Verify uses 300.
            cmd.Parameters.AddWithValue("@GUID", CollectUtil.LimitLength(obj.GUID, 40));
            cmd.Parameters.AddWithValue("@PoNumber", CollectUtil.LimitLength(obj.PoNumber, 60));
            cmd.Parameters.AddWithValue("@User", CollectUtil.LimitLength(obj.User, 60));
            cmd.Parameters.AddWithValue("@CreateTime", obj.CreateTime.Ticks);
            cmd.Parameters.AddWithValue("@Count", obj.Count);
            cmd.Parameters.AddWithValue("@Product", CollectUtil.LimitLength(obj.Product, 60));
            cmd.Parameters.AddWithValue("@Note", CollectUtil.LimitLength(obj.Note, 60));
            cmd.Parameters.AddWithValue("@Verify", CollectUtil.LimitLength(obj.Verify, 300));
        }

        /// <summary>
        /// Update license record
        /// </summary>
        public void Update(SQLiteConnection connection, List<LicenseUnit> vList)
        {
            using (SQLiteCommand command = connection.CreateCommand())
            {
                string cmdText = "UPDATE " + m_csTableName +
                                                  " SET GUID=@GUID, PoNumber=@PoNumber, User=@User, CreateTime=@CreateTime, " +
                                                  "Count=@Count, Product=@Product, Note=@Note, Verify=@Verify WHERE Id=@Id";
                // Each unit rewrites every column except Id in the row whose Id equals its
                // LicenseID. A unit with no matching row changes nothing, and an empty list runs
                // no statement.
                foreach( LicenseUnit unit in vList )
                {
                    command.CommandText = cmdText;
                    GenerateParameter(command, unit);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
