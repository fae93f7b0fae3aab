/*
 * Stores battery statistic items in SQLite, one row per item, with its save type, SN type, track
 * type, a tick timestamp and a text count array kept as a BLOB. Each item's array is written as
 * UTF-16 bytes after SaveArray and rebuilt with ReloadArray when read. Insert, Update and Delete
 * work on a caller's connection. QueryAll reads through the SQLiteDatabase set on the base class.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SQLite;
using System.Data;
using valderen.Dravonix.Export;

namespace valderen.Dravonix.DB.Statistic
{
    class BatteryStatisticTable : DBTable
    {
        /// <summary>
        /// Set by Create, so Upgrade on the same instance returns at once.
        /// </summary>
        private bool m_bCreateNew;

        public BatteryStatisticTable()
        {
            m_csTableName = "BatteryStatistic";
        }

        /// <summary>
        /// Columns are read back by position in ConvertToObject, so their order here must stay in
        /// step with that method.
        /// </summary>
        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE " + m_csTableName + " (Id INTEGER PRIMARY KEY, SaveType INT, SNType INT, TrackType INT, SaveTime DATETIME, CountArray BLOB )";
                cmd.ExecuteNonQuery();

                m_bCreateNew = true;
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
        /// This table has no version-specific changes; the method returns without running anything
        /// in every case.
        /// </summary>
        public override void Upgrade(SQLiteConnection connection, int version)
        {
            if (m_bCreateNew) { return; }
        }

        /// <summary>
        /// Turns a SELECT * row into an item: enum columns are stored as their integer values and
        /// cast back. The BLOB is decoded as UTF-16 into Array, and ReloadArray is called
        /// afterwards.
        /// </summary>
        private BatteryStatisticItem ConvertToObject(DataRow record)
        {
            BatteryStatisticItem item = new BatteryStatisticItem();

            // Id is the INTEGER PRIMARY KEY, so it arrives as Int64 and is narrowed to int.
            item.StatisticID = (int)record.Field<Int64>(0);
            item.SaveType = (BatterySaveType)record.Field<Int32>(1);
            item.SNType = (BatterySNType)record.Field<Int32>(2);
            item.TrackType = (BatteryTrackType)record.Field<Int32>(3);
            item.SaveTime = record.Field<DateTime>(4);
            Byte[] array = record.Field<Byte[]>(5);
            item.Array = Encoding.Unicode.GetString(array);
            item.ReloadArray();
            return item;
        }

        /// <summary>
        /// Returns the items whose SaveType equals the enum's integer value, in Id order, or an
        /// empty list when none match.
        /// </summary>
        public List<BatteryStatisticItem> QueryAll(BatterySaveType type)
        {
            List<BatteryStatisticItem> list = new List<BatteryStatisticItem>();
            SQLiteCommand cmd = this.m_sqliteDB.GetCommand(String.Format("SELECT * FROM {0} WHERE SaveType={1} ORDER BY Id", m_csTableName, (int)type));
            DataTable table = this.m_sqliteDB.GetDataTable(cmd);
            foreach (DataRow record in table.Rows)
            {
                list.Add(ConvertToObject(record));
            }
            return list;
        }

        /// <summary>
        /// Ids are written explicitly from StatisticID rather than assigned by SQLite, so each
        /// item's StatisticID must not already exist in the table.
        /// </summary>
        public void Insert(SQLiteConnection connection, List<BatteryStatisticItem> vList)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO " + m_csTableName + "(Id, SaveType, SNType, TrackType, SaveTime, CountArray)  VALUES (@Id, @SaveType, @SNType, @TrackType, @SaveTime, @CountArray)";
                foreach (BatteryStatisticItem item in vList)
                {
                    GenerateParameter(cmd, item, false);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Binds one item. For an update, the three type columns are skipped because the UPDATE
        /// statement sets only SaveTime and CountArray.
        /// </summary>
        private void GenerateParameter(SQLiteCommand cmd, BatteryStatisticItem obj, Boolean bUpdate)
        {
            cmd.Parameters.AddWithValue("@Id", obj.StatisticID);

            if (!bUpdate)
            {
                cmd.Parameters.AddWithValue("@SaveType", obj.SaveType);
                cmd.Parameters.AddWithValue("@SNType", obj.SNType);
                cmd.Parameters.AddWithValue("@TrackType", obj.TrackType);
            }
            cmd.Parameters.AddWithValue("@SaveTime", obj.SaveTime.Ticks);

            // SaveArray runs before Array is read, so the bytes reflect the item's current counts.
            // The string is encoded as UTF-16, so a string of 3 characters becomes a 6-byte BLOB.
            obj.SaveArray();
            Byte[] array = Encoding.Unicode.GetBytes(obj.Array);
            cmd.Parameters.Add("@CountArray", DbType.Binary, array.Length);
            cmd.Parameters["@CountArray"].Value = array;
        }

        /// <summary>
        /// Rows are matched by StatisticID; only SaveTime and CountArray change, and an Id with no
        /// row changes nothing.
        /// </summary>
        public void Update(SQLiteConnection connection, List<BatteryStatisticItem> vList)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                String csSQL = "UPDATE " + m_csTableName + " SET SaveTime=@SaveTime, CountArray=@CountArray WHERE Id=@Id";
                foreach (BatteryStatisticItem item in vList)
                {
                    cmd.CommandText = csSQL;
                    GenerateParameter(cmd, item, true);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Delete(SQLiteConnection connection, List<int> vList)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM " + m_csTableName + " WHERE Id=@StatID";
                foreach (int ID in vList)
                {
                    cmd.Parameters.AddWithValue("@StatID", ID);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
