/*
 * Stores per-battery cycle readings in the BatteryCycle table and filters them on the way out.
 * Inserts, deletes and the computer reset run on a connection the caller passes in, executing one
 * command once per list item, while queries go through the inherited m_sqliteDB helper. Both
 * QueryAll methods sort rows so that each battery's readings are contiguous and in time order.
 * They then feed the rows one by one to a new BatteryCycleVerifyer, which keeps state between
 * calls and accepts only readings whose cycle count rises plausibly. QueryLast returns the newest
 * row without this filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace valderen.Dravonix.DB
{
    /// <summary>
    /// Stateful filter for one ordered pass over cycle rows. It must see each battery's rows
    /// consecutively and in LogTime order, because a change of BatteryID resets the remembered
    /// cycle and time.
    /// </summary>
    class BatteryCycleVerifyer
    {
        /// <summary>
        /// Starts at -1, so the first valid item, whose BatteryID must be positive, always triggers
        /// Reset.
        /// </summary>
        private int                 m_batId = -1;
        /// <summary>
        /// -1 lets a first reading of cycle 0 pass the greater-than test.
        /// </summary>
        private int                 m_cycle = -1;
        /// <summary>
        /// After Reset this is the default DateTime, so the first reading's gap in days is huge and
        /// the increase limit does not stop it.
        /// </summary>
        private DateTime            m_lastTime;

        public Boolean Check(BatteryCycle newItem)
        {
            bool res = false;

            // Cycle counts above 2000, a zero LogTime and IDs of zero or less are rejected
            // outright, without changing any state.
            if (newItem.Cycle > 2000 || newItem.LogTime.Ticks == 0 || newItem.BatteryID <= 0) return res;
            if (newItem.BatteryID != m_batId)
            {
                m_batId = newItem.BatteryID;
                Reset();
            }

            // Equal or lower cycles, and equal or earlier times, fall through as rejected and
            // leave state unchanged, so repeats of an accepted reading are dropped.
            if (newItem.Cycle > m_cycle && newItem.LogTime > m_lastTime)
            {
                //accept cycle, max increase 4 cycles per day
                int maxIncrease = (int)((newItem.LogTime - m_lastTime).TotalDays * 4);
                // Example: with the last accepted cycle at 100 and a new reading 2.5 days later,
                // the limit is (int)(2.5*4)=10, so cycle 109 passes and 111 is skipped. A gap
                // under six hours gives 0, which is raised to 1 so one extra cycle is still
                // allowed.
                if (maxIncrease < 1) maxIncrease = 1;
                // A skipped reading does not move m_cycle or m_lastTime, so the next reading is
                // measured against the last accepted one.
                if (newItem.Cycle - m_cycle > maxIncrease) return res;   //skip abnormal cycle

                res = true;
                m_cycle         = newItem.Cycle;
                m_lastTime      = newItem.LogTime;
            }

            return res;
        }

        private void Reset()
        {
            m_cycle = -1;
            m_lastTime = new DateTime();
        }
    }

    class BatteryCycleTable : DBTable
    {
        public BatteryCycleTable()
        {
            m_csTableName = "BatteryCycle";
        }

        #region Create/Drop 

        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE " + m_csTableName +
                                  " (" +
                                  "Id                   INTEGER PRIMARY KEY, " +
                                  "BatteryID            INT, " +
                                  "ComputerID           INT, " +
                                  "SlotID               INT, " +
                                  "LogTime              DATETIME, " +
                                  "Cycle                INT, " +
                                  "FullChargeCapacity   INT" +
                                  ")";
                cmd.ExecuteNonQuery();

                // This combined BatteryID and Cycle index is the one Upgrade builds at version 3,
                // so fresh and upgraded databases end up with the same index.
                cmd.CommandText = string.Format("CREATE INDEX BC_SearchKey ON {0}({1},{2})",
                                                 m_csTableName, "BatteryID", "Cycle");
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

        public override void Upgrade(SQLiteConnection connection, int version)
        {
            // Version 3 replaces two single-column indexes with the combined BC_SearchKey. It
            // expects BC_BatteryID and BC_Cycle to exist, because DROP INDEX without IF EXISTS
            // raises an error otherwise.
            if (version == 3)
            {
                using(SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "DROP INDEX BC_BatteryID";
                    cmd.ExecuteNonQuery();
                }

                using(SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "DROP INDEX BC_Cycle";
                    cmd.ExecuteNonQuery();
                }

                using(SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = string.Format("CREATE INDEX BC_SearchKey ON {0}({1},{2})",
                                                 m_csTableName, "BatteryID", "Cycle");
                    cmd.ExecuteNonQuery();
                }

                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "REINDEX BC_SearchKey";
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion Create/Drop

        #region Insert
        /// <summary>
        /// One command serves every item, with LogTime written as ticks. Id is left to SQLite, and
        /// QueryLast depends on that ordering to find the newest row.
        /// </summary>
        public void Insert(SQLiteConnection connection, List<BatteryCycle> vList)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO " + m_csTableName +
                                  "(BatteryID, ComputerID, SlotID, LogTime, Cycle, FullChargeCapacity) " +
                                  " VALUES (@BatteryID, @ComputerID, @SlotID, @LogTime, @Cycle, @FullChargeCapacity)";

                foreach (BatteryCycle batteryCycle in vList)
                {
                    cmd.Parameters.AddWithValue("@BatteryID",           batteryCycle.BatteryID);
                    cmd.Parameters.AddWithValue("@ComputerID",          batteryCycle.ComputerID);
                    cmd.Parameters.AddWithValue("@SlotID",              batteryCycle.SlotID);
                    cmd.Parameters.AddWithValue("@LogTime",             batteryCycle.LogTime.Ticks);
                    cmd.Parameters.AddWithValue("@Cycle",               batteryCycle.Cycle);
                    cmd.Parameters.AddWithValue("@FullChargeCapacity",  batteryCycle.FullChargeCapacityInmAh);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion Insert

        #region Query

        /// <summary>
        /// Skips column 0 (Id); the other indexes follow the column order in Create.
        /// </summary>
        private BatteryCycle ConvertToObject(DataRow record)
        {
            return new BatteryCycle
            {
                BatteryID                   = record.Field<int>(1),
                ComputerID                  = record.Field<int>(2),
                SlotID                      = record.Field<int>(3),
                LogTime                     = record.Field<DateTime>(4),
                Cycle                       = record.Field<int>(5),
                FullChargeCapacityInmAh     = record.Field<int>(6),
            };
        }

        /// <summary>
        /// Returns the row with the highest Id for this battery, without the verifier's check. If
        /// there is no row, it returns a new empty BatteryCycle rather than null.
        /// </summary>
        public BatteryCycle QueryLast(int ID)
        {
            SQLiteCommand cmd = m_sqliteDB.GetCommand("SELECT * FROM " + m_csTableName +
                                                      " WHERE BatteryID='" + ID.ToString() + "'" +
                                                      " ORDER BY Id DESC LIMIT 1");
            DataTable dataTable = m_sqliteDB.GetDataTable(cmd);
            if (dataTable.Rows.Count == 1) return ConvertToObject(dataTable.Rows[0]);
            else                           return new BatteryCycle(){};
        }

        /// <summary>
        /// Reads one battery's rows in LogTime then Cycle order and keeps a reading only if its
        /// cycle rises within the per-day limit from the previous kept reading.
        /// </summary>
        public List<BatteryCycle> QueryAll(int ID)
        {
            List<BatteryCycle> vRes = new List<BatteryCycle>();
            SQLiteCommand cmd = m_sqliteDB.GetCommand("SELECT * FROM " + m_csTableName +
                                                      " WHERE BatteryID='" + ID.ToString() + "'" +
                                                      " ORDER BY LogTime, Cycle");
            DataTable dataTable = m_sqliteDB.GetDataTable(cmd);
            if (dataTable.Rows.Count > 0)
            {
                BatteryCycleVerifyer verifyer = new BatteryCycleVerifyer();
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    BatteryCycle batteryCycle = ConvertToObject(dataTable.Rows[i]);
                    if (verifyer.Check(batteryCycle))
                        vRes.Add(batteryCycle);
                }                
            }
            return vRes;
        }

        /// <summary>
        /// Query last 200,000 record and exam cycle consistency.
        /// </summary>
        public List<BatteryCycle> QueryAll()
        {
            List<BatteryCycle> vRes = new List<BatteryCycle>();

            // Example: if QueryLastID returns 250000, begin is 50000 and rows with Id 50001 and
            // above are read. Below 200000, begin is clamped to 0 and the whole table is read.
            int begin = QueryLastID() - 200000;
            if (begin < 0) begin = 0;

            // Sorting by BatteryID first keeps each battery's rows together, so the single
            // verifier resets exactly once per battery.
            SQLiteCommand cmd = m_sqliteDB.GetCommand(string.Format(
                                    "SELECT * FROM {0} WHERE Id > {1} ORDER BY BatteryID ASC, LogTime ASC, Cycle ASC",
                                    m_csTableName, begin));
            DataTable dataTable = m_sqliteDB.GetDataTable(cmd);
            if (dataTable.Rows.Count > 0)
            {
                BatteryCycleVerifyer verifyer = new BatteryCycleVerifyer();
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    BatteryCycle batteryCycle = ConvertToObject(dataTable.Rows[i]);
                    if (verifyer.Check(batteryCycle))
                        vRes.Add(batteryCycle);
                }
            }
            return vRes;
        }
        #endregion Query

        #region Delete
        /// <summary>
        /// Removes all cycle rows of each listed battery, one statement per battery.
        /// </summary>
        public void Delete(SQLiteConnection connection, List<BatteryInfo> vList)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM " + m_csTableName + " WHERE BatteryID=@BatteryID";
                foreach (BatteryInfo info in vList)
                {
                    cmd.Parameters.AddWithValue("@BatteryID", info.BatteryID);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion Delete

        #region Update

        /// <summary>
        /// Detaches cycle rows from each listed computer by setting their ComputerID to 0; the rows
        /// themselves remain.
        /// </summary>
        public void ResetComputer(SQLiteConnection connection, List<ComputerInfo> vComputers)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "UPDATE " + m_csTableName +
                                  " SET ComputerID=@ResetComputerID" +
                                  " WHERE ComputerID=@ComputerID";

                foreach (ComputerInfo info in vComputers)
                {
                    cmd.Parameters.AddWithValue("@ComputerID", info.ComputerID);
                    cmd.Parameters.AddWithValue("@ResetComputerID", 0);
                    cmd.ExecuteNonQuery();                    
                }
            }
        }
        #endregion Update
    }
}
