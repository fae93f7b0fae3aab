/*
 * Stores one row per battery in the BatteryInfo table, keyed by the battery's own BatteryID rather
 * than by an Id SQLite picks. ConvertToObject reads rows by column position; QueryAll returns them
 * filtered, and Query looks one up by serial number. Inserts and deletes come in a single-row form
 * that uses the inherited m_sqliteDB helper and a batch form that reuses one command on a
 * connection the caller supplies. Update takes a list, and the NeedSave flag on each BatteryInfo
 * decides how much of its row is rewritten. Dates are written into the DATETIME columns as tick
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;


namespace valderen.Dravonix.DB
{
    class BatteryInfoTable : DBTable
    {
        public BatteryInfoTable()
        {
            m_csTableName = "BatteryInfo";
        }

        #region Create/Drop 

        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // Column order here is the order ConvertToObject reads by index. Id is an INTEGER
                // PRIMARY KEY, but both Insert forms set it explicitly from BatteryID, so
                // inserting an ID that already exists fails on the primary key.
                cmd.CommandText = "CREATE TABLE " + m_csTableName +
                                  " (" +
                                  "Id                       INTEGER PRIMARY KEY, " +
                                  "SN                       NVARCHAR(60), " +
                                  "Name                     NVARCHAR(60), " +
                                  "Cycle                    INT, " +
                                  "DesignCapacity           INT, " +
                                  "FullChargeCapacity       INT, " +
                                  "DesignVoltage            REAL, " +
                                  "FirstUseDate             DATETIME, " +
                                  "LastReportTime           DATETIME, " +
                                  "ManufactureDate          DATETIME" +
                                  ")";
                cmd.ExecuteNonQuery();                                  
            }
        }

        public override void Drop(SQLiteConnection connection)
        {
            using(SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "DROP Table '" + m_csTableName + "'";
                cmd.ExecuteNonQuery();
            }
        }
        #endregion Create/Drop

        #region Query
        private BatteryInfo ConvertToObject(DataRow record)
        {
            // Id comes back as long and is narrowed to int, and DesignVoltage is read as a double
            // and narrowed to float. A NULL in any of the value-type columns makes its Field call
            // throw.
            BatteryInfo info = new BatteryInfo
            {
                BatteryID               = (int)record.Field<long>(0),
                BatterySN               = record.Field<string>(1),
                Name                    = record.Field<string>(2),
                Cycle                   = record.Field<int>(3),
                DesignCapacityInmAh     = record.Field<int>(4),
                FullChargeCapacityInmAh = record.Field<int>(5),
                DesignVoltage           = (float)record.Field<double>(6),
                FirstUseDate            = record.Field<DateTime>(7),
                LastReportTime          = record.Field<DateTime>(8),
                ManufactureDate         = record.Field<DateTime>(9),
            };
            return info;
        }

        /// <summary>
        /// Rows come in Name order and are dropped when CollectUtil.IsBatteryValueValid rejects
        /// them, so the list can be shorter than the table.
        /// </summary>
        public List<BatteryInfo> QueryAll()
        {
            List<BatteryInfo> infoList = new List<BatteryInfo>();
            SQLiteCommand query = m_sqliteDB.GetCommand("SELECT * FROM " + m_csTableName + " ORDER BY Name");
            DataTable dataTable = m_sqliteDB.GetDataTable(query);
            foreach (DataRow record in dataTable.Rows)
            {
                BatteryInfo info = ConvertToObject(record);
                if (CollectUtil.IsBatteryValueValid(info)) {
                    infoList.Add(info);
                }
            }
            return infoList;
        }

        /// <summary>
        /// Matches the trimmed serial number and uses the first row; a null SN throws on Trim. A
        /// hit copies BatteryID into LastMonitor so that it points at this battery. A miss returns
        /// a new BatteryInfo whose Name is set to a marker string that callers can test.
        /// </summary>
        public BatteryInfo Query(string SN)
        {
            BatteryInfo info = new BatteryInfo();
            SQLiteCommand query = m_sqliteDB.GetCommand("SELECT * FROM " + m_csTableName + " WHERE SN=@SN");
            query.Parameters.AddWithValue("@SN", SN.Trim());
            DataTable dataTable = m_sqliteDB.GetDataTable(query);
            if (dataTable.Rows.Count > 0)
            {
                info = ConvertToObject(dataTable.Rows[0]);
                info.LastMonitor.BatteryID = info.BatteryID;
            }
            else
            {
                info.Name = "SN NotFound.";
            }

            return info;
        }
        #endregion Query

        #region Insert
        /// <summary>
        /// Single-row insert through m_sqliteDB, using the same columns and parameters as the batch
        /// form.
        /// </summary>
        public void Insert(BatteryInfo battery)
        {
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand())
            {
                cmd.CommandText = "INSERT INTO " + m_csTableName +
                                  "(Id, SN, Name, Cycle, DesignCapacity, FullChargeCapacity, DesignVoltage, " +
                                  " FirstUseDate, LastReportTime, ManufactureDate) " +
                                  " VALUES (@Id, @SN, @Name, @Cycle, @DesignCapacity, @FullChargeCapacity, @DesignVoltage, " +
                                  "@FirstUseDate, @LastReportTime, @ManufactureDate)";
                GenerateParameter(cmd, battery);
                m_sqliteDB.ExecuteCommand(cmd);
            }
        }

        /// <summary>
        /// Batch insert on the caller's connection, executing the shared command once per battery;
        /// an empty list executes nothing.
        /// </summary>
        public void Insert(SQLiteConnection connection, List<BatteryInfo> vBattery)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO " + m_csTableName +
                                  "(Id, SN, Name, Cycle, DesignCapacity, FullChargeCapacity, DesignVoltage, " +
                                  " FirstUseDate, LastReportTime, ManufactureDate) " +
                                  " VALUES (@Id, @SN, @Name, @Cycle, @DesignCapacity, @FullChargeCapacity, @DesignVoltage, " +
                                  "@FirstUseDate, @LastReportTime, @ManufactureDate)";
                foreach (BatteryInfo battery in vBattery)
                {
                    GenerateParameter(cmd, battery);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Fills every insert parameter. SN and Name pass through CollectUtil.LimitLength with the
        /// 60 the columns declare, and the three dates are written as Ticks.
        /// </summary>
        private void GenerateParameter(SQLiteCommand cmd, BatteryInfo battery)
        {
            cmd.Parameters.AddWithValue("@Id", battery.BatteryID);
            cmd.Parameters.AddWithValue("@SN", CollectUtil.LimitLength(battery.BatterySN, 60));
            cmd.Parameters.AddWithValue("@Name", CollectUtil.LimitLength(battery.Name, 60));
            cmd.Parameters.AddWithValue("@Cycle", battery.Cycle);
            cmd.Parameters.AddWithValue("@DesignCapacity", battery.DesignCapacityInmAh);
            cmd.Parameters.AddWithValue("@FullChargeCapacity", battery.FullChargeCapacityInmAh);
            cmd.Parameters.AddWithValue("@DesignVoltage", battery.DesignVoltage);
            cmd.Parameters.AddWithValue("@FirstUseDate", battery.FirstUseDate.Ticks);
            cmd.Parameters.AddWithValue("@LastReportTime", battery.LastReportTime.Ticks);
            cmd.Parameters.AddWithValue("@ManufactureDate", battery.ManufactureDate.Ticks);
        }
        #endregion Insert

        #region Update

        /// <summary>
        /// For each battery, NeedSave chooses between rewriting the name, cycle, capacity, voltage
        /// and date columns or only LastReportTime. SN and FirstUseDate are never changed here. The
        /// command text is set again on each pass because the two cases use different statements.
        /// </summary>
        public void Update(SQLiteConnection connection, List<BatteryInfo> vList)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                foreach (BatteryInfo battery in vList)
                {
                    if (battery.NeedSave)
                    {
                        cmd.CommandText = "UPDATE " + m_csTableName +
                                          " SET Name=@Name, Cycle=@Cycle, DesignCapacity=@DesignCapacity, FullChargeCapacity=@FullChargeCapacity, " +
                                          "DesignVoltage=@DesignVoltage, LastReportTime=@LastReportTime, ManufactureDate=@ManufactureDate " +
                                          "WHERE Id=@BatteryID";
                        cmd.Parameters.AddWithValue("@BatteryID", battery.BatteryID);
                        cmd.Parameters.AddWithValue("@Name", battery.Name);
                        cmd.Parameters.AddWithValue("@Cycle", battery.Cycle);
                        cmd.Parameters.AddWithValue("@DesignCapacity", battery.DesignCapacityInmAh);
                        cmd.Parameters.AddWithValue("@FullChargeCapacity", battery.FullChargeCapacityInmAh);
                        cmd.Parameters.AddWithValue("@DesignVoltage", battery.DesignVoltage);
                        cmd.Parameters.AddWithValue("@LastReportTime", battery.LastReportTime.Ticks);
                        cmd.Parameters.AddWithValue("@ManufactureDate", battery.ManufactureDate.Ticks);
                    }
                    else
                    {
                        cmd.CommandText = "UPDATE " + m_csTableName +
                                  " SET LastReportTime=@LastReportTime " +
                                  "WHERE Id=@BatteryID";
                        cmd.Parameters.AddWithValue("@BatteryID", battery.BatteryID);
                        cmd.Parameters.AddWithValue("@LastReportTime", battery.LastReportTime.Ticks);
                    }
                    cmd.ExecuteNonQuery();
                    // Clearing the flag after the write means a later Update of the same object
                    // only refreshes LastReportTime, until something sets NeedSave again.
                    battery.NeedSave = false;
                }
            }
        }
        #endregion Update

        #region Delete

        /// <summary>
        /// Batch delete by Id on the caller's connection. Cycle rows for these batteries are
        /// removed separately by BatteryCycleTable.Delete.
        /// </summary>
        public void Delete(SQLiteConnection connection, List<BatteryInfo> vList)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM " + m_csTableName + " WHERE Id=@BatteryID";
                
                foreach (BatteryInfo info in vList)
                {
                    cmd.Parameters.AddWithValue("@BatteryID", info.BatteryID);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Single-row delete by Id through m_sqliteDB.
        /// </summary>
        public void Delete(BatteryInfo info)
        {
            using (SQLiteCommand cmd = m_sqliteDB.GetCommand())
            {
                cmd.CommandText = "DELETE FROM " + m_csTableName + " WHERE Id=@BatteryID";
                cmd.Parameters.AddWithValue("@BatteryID", info.BatteryID);
                m_sqliteDB.ExecuteCommand(cmd);
            }
        }
        #endregion Delete
    }
}
