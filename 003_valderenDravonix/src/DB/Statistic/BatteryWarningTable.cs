/*
 * Stores battery warning records in SQLite. Each record is one row holding battery readings such
 * as cycle, capacities, temperature, current and pack and cell voltages, plus flag, computer,
 * slot, reason and error counter. The rows are indexed by battery id and log time. Insert writes a
 * list of items on the caller's connection, binding each one through GenerateParameter, and clears
 * each item's NeedSave flag. The three QueryAll overloads read all rows, rows after a time or rows
 * for one battery. Each maps its rows back through ConvertToObject.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;
using valderen.Dravonix.Export;

namespace valderen.Dravonix.DB.Statistic
{
    class BatteryWarningTable : DBTable
    {
        private bool m_bCreateNew;

        public BatteryWarningTable()
        {
            m_csTableName = "BatteryWarning";
        }

        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // The column order here is the order ConvertToObject reads by position. Adding or
                // reordering columns means changing both places.
                cmd.CommandText = "CREATE TABLE " + m_csTableName + " (Id INTEGER PRIMARY KEY, BatteryID INT, LogTime DATETIME, Cycle INT, FCC INT, Capacity INT, CapacitymAh INT, Temperature REAL, Current REAL, Voltage REAL, C1Voltage REAL, C2Voltage REAL, C3Voltage REAL, C4Voltage REAL, BatteryFlag INT, ComputerID INT, SlotID INT, Reason INT, ErrorCounter INT)";
                cmd.ExecuteNonQuery();

                // The index on BatteryID and LogTime matches the two filtered queries below, which
                // select by battery or by log time.
                cmd.CommandText = String.Format("CREATE INDEX BW_SearchKey ON {0}({1},{2})", m_csTableName, "BatteryID", "LogTime");
                cmd.ExecuteNonQuery();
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
        /// No version step changes this table, so this override runs nothing in any case.
        /// </summary>
        public override void Upgrade(SQLiteConnection connection, int version)
        {
            if (m_bCreateNew) { return; }
        }

        /// <summary>
        /// Maps a SELECT * row by position. Column 0, the Id, is not copied into the item.
        /// </summary>
        private BatteryWarningItem ConvertToObject(DataRow record)
        {
            BatteryWarningItem item = new BatteryWarningItem();

            item.BatteryID = record.Field<Int32>(1);
            item.LogTime = record.Field<DateTime>(2);
            item.Cycle = record.Field<Int32>(3);
            item.FCC = record.Field<Int32>(4);
            item.Capacity = record.Field<Int32>(5);
            item.RemainCapacityInmAh = record.Field<Int32>(6);
            // REAL columns come back as Double and are narrowed to float to fit the item's fields.
            item.Temperature = (float)record.Field<Double>(7);
            item.Current = (float)record.Field<Double>(8);
            item.Voltage = (float)record.Field<Double>(9);
            item.Cell1Voltage = (float)record.Field<Double>(10);
            item.Cell2Voltage = (float)record.Field<Double>(11);
            item.Cell3Voltage = (float)record.Field<Double>(12);
            item.Cell4Voltage = (float)record.Field<Double>(13);
            item.BatteryFlag = record.Field<Int32>(14);
            item.ComputerID = record.Field<Int32>(15);
            item.SlotID = record.Field<Int32>(16);
            item.Reason = (BatteryWarningReason)record.Field<Int32>(17);
            item.ErrorCounter = record.Field<Int32>(18);
            return item;
        }

        /// <summary>
        /// Returns every warning in insertion (Id) order, or an empty list when the table is empty.
        /// </summary>
        public List<BatteryWarningItem> QueryAll()
        {
            List<BatteryWarningItem> list = new List<BatteryWarningItem>();
            SQLiteCommand cmd = this.m_sqliteDB.GetCommand(String.Format("SELECT * FROM {0} ORDER BY Id ASC", m_csTableName));
            DataTable table = this.m_sqliteDB.GetDataTable(cmd);
            foreach (DataRow record in table.Rows)
            {
                list.Add(ConvertToObject(record));
            }
            return list;
        }

        /// <summary>
        /// LogTime is stored as ticks, so the filter compares against startTime.Ticks and keeps
        /// only rows strictly later than startTime; a row logged exactly at startTime is left out.
        /// </summary>
        public List<BatteryWarningItem> QueryAll(DateTime startTime)
        {
            List<BatteryWarningItem> list = new List<BatteryWarningItem>();
            SQLiteCommand cmd = this.m_sqliteDB.GetCommand(String.Format("SELECT * FROM {0} WHERE LogTime > {1} ORDER BY Id ASC", this.m_csTableName, startTime.Ticks));
            DataTable table = this.m_sqliteDB.GetDataTable(cmd);
            foreach (DataRow record in table.Rows)
            {
                list.Add(ConvertToObject(record));
            }
            return list;
        }
        /// <summary>
        /// Returns one battery's warnings in Id order.
        /// </summary>
        public List<BatteryWarningItem> QueryAll(int BatteryID)
        {
            List<BatteryWarningItem> list = new List<BatteryWarningItem>();
            SQLiteCommand cmd = this.m_sqliteDB.GetCommand(String.Format("SELECT * FROM {0} WHERE BatteryID = '{1}' ORDER BY Id ASC", m_csTableName, BatteryID));
            DataTable table = this.m_sqliteDB.GetDataTable(cmd);
            foreach (DataRow record in table.Rows)
            {
                list.Add(ConvertToObject(record));
            }
            return list;
        }
        /// <summary>
        /// The INSERT omits Id, so SQLite assigns it, as the INTEGER PRIMARY KEY makes it the
        /// rowid.
        /// </summary>
        public void Insert(SQLiteConnection connection, List<BatteryWarningItem> vList)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO " + m_csTableName + "(BatteryID, LogTime, Cycle, FCC, Capacity, CapacitymAh, Temperature, Current, Voltage, C1Voltage, C2Voltage, C3Voltage, C4Voltage, BatteryFlag, ComputerID, SlotID, Reason, ErrorCounter) VALUES (@BatteryID, @LogTime, @Cycle, @FCC, @Capacity, @CapacitymAh, @Temperature, @Current, @Voltage, @C1Voltage, @C2Voltage, @C3Voltage, @C4Voltage, @BatteryFlag, @ComputerID, @SlotID, @Reason, @ErrorCounter)";
                foreach (BatteryWarningItem item in vList)
                {
                    GenerateParameter(cmd, item);
                    cmd.ExecuteNonQuery();
                    // Each item is marked saved only after its own row was written. If a later row
                    // throws, the items already written stay marked, and the rest keep NeedSave
                    // set.
                    item.NeedSave = false;
                }
            }
        }

        /// <summary>
        /// Binds one item's fields to the INSERT parameters by name. LogTime is written as ticks,
        /// the same form the time-filtered query compares against.
        /// </summary>
        private void GenerateParameter(SQLiteCommand cmd, BatteryWarningItem obj)
        {
            cmd.Parameters.AddWithValue("@BatteryID", obj.BatteryID);
            cmd.Parameters.AddWithValue("@LogTime", obj.LogTime.Ticks);
            cmd.Parameters.AddWithValue("@Cycle", obj.Cycle);
            cmd.Parameters.AddWithValue("@FCC", obj.FCC);
            cmd.Parameters.AddWithValue("@Capacity", obj.Capacity);
            cmd.Parameters.AddWithValue("@CapacitymAh", obj.RemainCapacityInmAh);
            cmd.Parameters.AddWithValue("@Temperature", obj.Temperature);
            cmd.Parameters.AddWithValue("@Current", obj.Current);
            cmd.Parameters.AddWithValue("@Voltage", obj.Voltage);
            cmd.Parameters.AddWithValue("@C1Voltage", obj.Cell1Voltage);
            cmd.Parameters.AddWithValue("@C2Voltage", obj.Cell2Voltage);
            cmd.Parameters.AddWithValue("@C3Voltage", obj.Cell3Voltage);
            cmd.Parameters.AddWithValue("@C4Voltage", obj.Cell4Voltage);
            cmd.Parameters.AddWithValue("@BatteryFlag", obj.BatteryFlag);
            cmd.Parameters.AddWithValue("@ComputerID", obj.ComputerID);
            cmd.Parameters.AddWithValue("@SlotID", obj.SlotID);
            cmd.Parameters.AddWithValue("@Reason", obj.Reason);
            cmd.Parameters.AddWithValue("@ErrorCounter", obj.ErrorCounter);
        }
    }
}
