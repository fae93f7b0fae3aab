/*
 * Stores license activation records in a SQLite table, one row per activation, with Id assigned by
 * SQLite. Insert writes a LicenseActivate on the caller's connection. QueryAll and QueryLast read
 * through m_sqliteDB and rebuild each object with ConvertToObject, which also calls its
 * LoadLicense. Text fields are cut to their column widths before writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using valderen.Dravonix.License;

namespace valderen.Dravonix.DB.License
{
    /// <summary>
    /// Activate table of license record
    /// </summary>
    class LicenseActivateTable : DBTable
    {
        public LicenseActivateTable()
            : base()
        {
            m_csTableName = "LicenseActivate";
        }

        /// <summary>
        /// Create this table
        /// </summary>
        public override void Create(SQLiteConnection connection)
        {
            // Declaring Id as INTEGER PRIMARY KEY makes it an alias of the SQLite rowid, so rows
            // inserted without an Id get one assigned.
            using (SQLiteCommand command = connection.CreateCommand())
            {
                // Activate license
                command.CommandText = "CREATE TABLE " + m_csTableName + " (" +
                                      "Id INTEGER PRIMARY KEY, " +
                                      "ActivateTime DATETIME, " +
                                      "LicenseContent NVARCHAR(1000), " +
                                      "SignMessage NVARCHAR(1000), " +
                                      "Verify NVARCHAR(500) " +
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
        private LicenseActivate ConvertToObject( DataRow record )
        {
            // Id comes back as Int64, because SQLite holds integers as 64-bit values, and is
            // narrowed to int. The other columns are read by position in CREATE TABLE order.
            LicenseActivate license = new LicenseActivate()
            {
                ActivateID      = (int)record.Field<Int64>(0),
                ActivateTime    = record.Field<DateTime>(1),
                LicenseContent  = record.Field<string>(2),
                SignMessage     = record.Field<string>(3),
                Verify          = record.Field<string>(4)
            };
            // LoadLicense runs on every row read, so objects from QueryAll and QueryLast have
            // already been through it.
            license.LoadLicense();
            return license;
        }

        /// <summary>
        /// Query all records from this table.
        /// </summary>
        public List<LicenseActivate> QueryAll()
        {
            List<LicenseActivate> vList = new List<LicenseActivate>();
            // An empty table gives an empty list.
            SQLiteCommand sql = m_sqliteDB.GetCommand(
                "SELECT * FROM " + m_csTableName + " ORDER BY Id");

            foreach (DataRow row in m_sqliteDB.GetDataTable(sql).Rows)
            {
                vList.Add(ConvertToObject(row));
            }
            return vList;
        }

        /// <summary>
        /// Query last record from this table.
        /// </summary>
        public LicenseActivate QueryLast()
        {
            // Sorting by Id in descending order with LIMIT 1 picks the row with the highest Id.
            // With auto-assigned ids, that is normally the last row inserted.
            SQLiteCommand sql = m_sqliteDB.GetCommand(
                "SELECT * FROM " + m_csTableName + " ORDER BY Id DESC LIMIT 1");

            DataTable table = m_sqliteDB.GetDataTable(sql);
            if (table.Rows.Count == 1)
                return ConvertToObject(table.Rows[0]);
            // An empty table gives a new LicenseActivate rather than null, so callers need no null
            // check; LoadLicense is not called on this object.
            return new LicenseActivate();
        }

        /// <summary>
        /// Insert active license into DB
        /// </summary>
        public void Insert(SQLiteConnection connection, LicenseActivate obj)
        {
            // Id is left out of the column list, so SQLite assigns it.
            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.CommandText = "INSERT INTO " + m_csTableName + "(ActivateTime, LicenseContent, SignMessage, Verify) VALUES " +
                                                  "(@ActivateTime, @LicenseContent, @SignMessage, @Verify)";
                GenerateParameter(command, obj);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Generate parameter to database command
        /// </summary>
        private void GenerateParameter(SQLiteCommand cmd, LicenseActivate obj)
        {
            // ActivateTime is stored as its Ticks count. The limits of 1000, 1000 and 500 match
            // the NVARCHAR widths of the three text columns.
            cmd.Parameters.AddWithValue("@ActivateTime", obj.ActivateTime.Ticks);
            cmd.Parameters.AddWithValue("@LicenseContent", CollectUtil.LimitLength(obj.LicenseContent, 1000));
            cmd.Parameters.AddWithValue("@SignMessage", CollectUtil.LimitLength(obj.SignMessage, 1000));
            cmd.Parameters.AddWithValue("@Verify", CollectUtil.LimitLength(obj.Verify, 500));
        }
    }
}
