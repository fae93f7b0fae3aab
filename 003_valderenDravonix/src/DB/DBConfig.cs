/*
 * Keeps one settings row holding the last used computer, battery and command ids, a GUID and three
 * timestamps, with DBProperty as its in-memory copy and PropertyTable doing the SQLite work. On a
 * new database, Create builds the table and inserts a row filled by DBProperty.Reset. On an older
 * database, Upgrade adds the columns introduced at versions 4 and 9. Query loads the first row
 * into the cached m_property, which Property exposes. Callers change that object and then call
 * Update or one of the single-column Update methods to write it back. DateTime values are written
 * as tick counts.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;

namespace valderen.Dravonix.DB
{
    /// <summary>
    /// Holds the values of one settings row; every PropertyTable write method reads its values from
    /// the cached instance of this class.
    /// </summary>
    public class DBProperty
    {
        public DBProperty()
        {
            // Keeps GUID non-null before Reset, CreateGUID or a query has filled it.
            GUID = String.Empty;
        }
        public int Id { get; set; }
        public int LastComputerID { get; set; }
        public int LastBatteryID { get; set; }
        public int LastCommandID { get; set; }
        public String GUID { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime LearnBatTime { get; set; }
        public DateTime ScanBatTime { get; set; }

        /// <summary>
        /// Sets the defaults for a brand-new row: Id 1 and all three counters 0. It then calls
        /// CreateGUID for a new identity and timestamps.
        /// </summary>
        public void Reset()
        {
            Id = 1;
            LastComputerID = 0;
            LastBatteryID = 0;
            LastCommandID = 0;
            CreateGUID();
        }

        /// <summary>
        /// Gives the row a new random GUID and stamps CreateTime with the current UTC time.
        /// LearnBatTime and ScanBatTime go back to new DateTime(), whose Ticks is 0, so both are
        /// stored as 0.
        /// </summary>
        public void CreateGUID()
        {
            GUID = Guid.NewGuid().ToString();
            CreateTime = DateTime.UtcNow;
            LearnBatTime = new DateTime();
            ScanBatTime = new DateTime();
        }
    }

    /// <summary>
    /// Table wrapper for the settings row; the Property getter exposes the cached m_property that
    /// Query refreshes and the Update methods write out.
    /// </summary>
    class PropertyTable : DBTable
    {
        public DBProperty  Property { get { return m_property; } }

        /// <summary>
        /// Set by Create so that a later Upgrade call on the same instance does nothing, because
        /// the CREATE statement already contains every column the upgrade steps would add.
        /// </summary>
        private bool m_bNewCreated;

        /// <summary>
        /// Cached copy of the row; Query replaces it when a row is found, and the Update methods
        /// read their values from it.
        /// </summary>
        private DBProperty m_property = new DBProperty();
        public PropertyTable()
        {
            m_csTableName = "Property";
        }

        /// <summary>
        /// Creates the table with all current columns, then inserts the default row from Reset so
        /// the table holds a row with Id 1 from the start.
        /// </summary>
        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE " + m_csTableName + " (Id INTEGER PRIMARY KEY, LastComputerID INT, LastBatteryID INT, LastCommandID INT, GUID NVARCHAR(40), CreateTime DATETIME, LearnBatTime DATETIME, ScanBatTime DATETIME)";
                cmd.ExecuteNonQuery();

                // Default property record.
                m_property.Reset();
                cmd.CommandText = "INSERT INTO " + m_csTableName + "(Id, LastComputerID, LastBatteryID, LastCommandID, GUID, CreateTime, LearnBatTime, ScanBatTime)  VALUES (@Id, @LastComputerID, @LastBatteryID, @LastCommandID, @GUID, @CreateTime, @LearnBatTime, @ScanBatTime)";
                cmd.Parameters.AddWithValue("@Id", m_property.Id);
                cmd.Parameters.AddWithValue("@LastComputerID", m_property.LastComputerID);
                cmd.Parameters.AddWithValue("@LastBatteryID", m_property.LastBatteryID);
                cmd.Parameters.AddWithValue("@LastCommandID", m_property.LastCommandID);
                cmd.Parameters.AddWithValue("@GUID", m_property.GUID);
                // Times are bound as Ticks integers, so CreateTime holds a large integer and the
                // two zeroed times hold 0.
                cmd.Parameters.AddWithValue("@CreateTime", m_property.CreateTime.Ticks);
                cmd.Parameters.AddWithValue("@LearnBatTime", m_property.LearnBatTime.Ticks);
                cmd.Parameters.AddWithValue("@ScanBatTime", m_property.ScanBatTime.Ticks);
                cmd.ExecuteNonQuery();

                m_bNewCreated = true;
            }
        }

        public override void Drop(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "DROP Table '" + m_csTableName + "'";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds what a given schema version step brings to this table. Versions 4 and 9 produce
        /// statements; any other version leaves the list empty and runs nothing. Statements run one
        /// by one on the caller's connection, in the order they were added.
        /// </summary>
        public override void Upgrade(SQLiteConnection connection, int version)
        {
            if (m_bNewCreated) { return; }

            List<string> upgradeList = new List<string>();
            switch (version)
            {
                // Version 4 adds LastCommandID, GUID and CreateTime. It then fills them for the
                // row whose Id matches m_property.Id, since ALTER TABLE leaves existing rows null
                // in new columns.
                case 4:
                    upgradeList.Add(String.Format("ALTER TABLE '{0}' ADD COLUMN LastCommandID INT", m_csTableName));
                    upgradeList.Add(String.Format("ALTER TABLE '{0}' ADD COLUMN GUID NVARCHAR(40)", m_csTableName));
                    upgradeList.Add(String.Format("ALTER TABLE '{0}' ADD COLUMN CreateTime DATETIME", m_csTableName));
                    // Default value.
                    upgradeList.Add(String.Format("UPDATE {0} SET LastCommandID='{1}' WHERE Id={2}", m_csTableName, m_property.LastCommandID, m_property.Id));
                    // A fresh GUID and CreateTime are generated here, so the upgraded row gets a
                    // new identity. The cached object ends up holding the same values as the row.
                    m_property.CreateGUID();
                    upgradeList.Add(String.Format("UPDATE {0} SET GUID='{1}', CreateTime='{2}' WHERE Id={3}", m_csTableName, m_property.GUID, m_property.CreateTime.Ticks, m_property.Id));
                    break;
                // Version 9 adds the two battery timestamps and sets both to 0 ticks for the row.
                case 9:
                    upgradeList.Add(String.Format("ALTER TABLE '{0}' ADD COLUMN LearnBatTime DATETIME", m_csTableName));
                    upgradeList.Add(String.Format("ALTER TABLE '{0}' ADD COLUMN ScanBatTime DATETIME", m_csTableName));
                    upgradeList.Add(String.Format("UPDATE {0} SET LearnBatTime=0, ScanBatTime=0 WHERE Id={1}", m_csTableName, m_property.Id));
                    break;
                default:
                    break;
            }
            foreach(string cmdVal in upgradeList)
            {
                if (!String.IsNullOrEmpty(cmdVal))
                {
                    using (SQLiteCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = cmdVal;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Maps a SELECT * row by column position, so the column order in Create must not change.
        /// Id comes back as Int64 because it is the INTEGER PRIMARY KEY. Columns 3 to 7 may be null
        /// in tables built by the upgrade path, so they fall back to 0, an empty string or tick 0.
        /// </summary>
        private DBProperty ConvertToObject(DataRow record)
        {
            DBProperty record_ = new DBProperty();

            record_.Id = (int)record.Field<Int64>(0);
            record_.LastComputerID = record.Field<Int32>(1);
            record_.LastBatteryID = record.Field<Int32>(2);
            record_.LastCommandID = CollectUtil.IsColumnNull(record, 3) ? 0 : record.Field<Int32>(3);
            record_.GUID = CollectUtil.IsColumnNull(record, 4) ? String.Empty : record.Field<String>(4);
            record_.CreateTime = CollectUtil.IsColumnNull(record, 5) ? new DateTime() : record.Field<DateTime>(5);
            record_.LearnBatTime = CollectUtil.IsColumnNull(record, 6) ? new DateTime() : record.Field<DateTime>(6);
            record_.ScanBatTime = CollectUtil.IsColumnNull(record, 7) ? new DateTime() : record.Field<DateTime>(7);
            return record_;
        }

        /// <summary>
        /// Reads the lowest-Id row into the cache. If the table is empty, or the query throws (the
        /// error is logged), it returns the previous cached object unchanged instead of null.
        /// </summary>
        public DBProperty Query()
        {
            try
            {
                SQLiteCommand cmd = m_sqliteDB.GetCommand("SELECT * FROM " + m_csTableName + " ORDER BY Id");
                DataTable table = this.m_sqliteDB.GetDataTable(cmd);
                if (table.Rows.Count > 0)
                {
                    m_property = ConvertToObject(table.Rows[0]);
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Query DBProperty error,", e);
            }

            return m_property;
        }

        /// <summary>
        /// Writes only the three counters for the cached row. GUID and the two battery times each
        /// have their own Update method below.
        /// </summary>
        public void Update(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                String csSQL = "UPDATE " + m_csTableName + " SET LastComputerID=@LastComputerID, LastBatteryID=@LastBatteryID, LastCommandID=@LastCommandID WHERE Id=@Id";
                cmd.CommandText = csSQL;
                cmd.Parameters.AddWithValue("@Id", this.m_property.Id);
                cmd.Parameters.AddWithValue("@LastComputerID", this.m_property.LastComputerID);
                cmd.Parameters.AddWithValue("@LastBatteryID", this.m_property.LastBatteryID);
                cmd.Parameters.AddWithValue("@LastCommandID", this.m_property.LastCommandID);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes just the cached GUID, for example after CreateGUID, matching the row by
        /// m_property.Id.
        /// </summary>
        public void UpdateGUID(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                String csSQL = "UPDATE " + m_csTableName + " SET GUID=@GUID WHERE Id=@Id";
                cmd.CommandText = csSQL;
                cmd.Parameters.AddWithValue("@Id", this.m_property.Id);
                cmd.Parameters.AddWithValue("@GUID", this.m_property.GUID);
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Writes the cached LearnBatTime as ticks; UpdateScanBatTime below does the same for
        /// ScanBatTime.
        /// </summary>
        public void UpdateLearnBatTime(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                String csSQL = "UPDATE " + m_csTableName + " SET LearnBatTime=@LearnBatTime WHERE Id=@Id";
                cmd.CommandText = csSQL;
                cmd.Parameters.AddWithValue("@Id", this.m_property.Id);
                cmd.Parameters.AddWithValue("@LearnBatTime", this.m_property.LearnBatTime.Ticks);
                cmd.ExecuteNonQuery();
            }
        }
        public void UpdateScanBatTime(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                String csSQL = "UPDATE " + m_csTableName + " SET ScanBatTime=@ScanBatTime WHERE Id=@Id";
                cmd.CommandText = csSQL;
                cmd.Parameters.AddWithValue("@Id", this.m_property.Id);
                cmd.Parameters.AddWithValue("@ScanBatTime", this.m_property.ScanBatTime.Ticks);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
