/*
 * Stores battery monitoring samples in a SQLite table and reads them back as BatteryMonitor
 * objects. Writes go through a caller-supplied SQLiteConnection with parameterised commands, while
 * most reads go through m_dbClips or m_dbLatest and pass each DataTable row through
 * ConvertToObject. QueryByTime either returns raw samples or reduces them for coarser time levels,
 * by Gaussian-weighted averaging in AverageMonitor and CalcSingleMonitor or by dropping samples
 * that fall too close together. LogTime is written as DateTime ticks, so every time filter in the
 * SQL compares tick counts. Create must run before any other call, because the remaining methods
 * assume the table exists.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace valderen.Dravonix.DB.Monitor
{
    class ClipBatteryMonitorTable : DBClipTable
    {
        /// <summary>
        /// Column order of the table as Create makes it.
        /// </summary>
        enum eField
        {
            /// <summary>
            /// Id sits at position 0 and is never read by ConvertToObject, so the other members
            /// give the column positions that it reads.
            /// </summary>
            Id,
            BatteryID,
            LogTime,
            Capacity,
            CapacitymAh,
            PowerStatus,
            Temperature,
            Current,
            Voltage,
            ComputerID,
            SlotID
        }

        public ClipBatteryMonitorTable()
        {
            // Every SQL statement in this class builds the table name from this field.
            m_csTableName = "BatteryMonitor";
        }

        // create table
        public override void Create(SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // create Table
                cmd.CommandText = "CREATE TABLE " + m_csTableName + " (Id INTEGER PRIMARY KEY, BatteryID INT, LogTime DATETIME, Capacity INT, CapacitymAh INT, PowerStatus INT, Temperature REAL, Current REAL, Voltage REAL, ComputerID INT, SlotID INT)";
                cmd.ExecuteNonQuery();
                // create index
                cmd.CommandText = String.Format("CREATE INDEX BM_SearchKey ON {0}({1},{2})", m_csTableName, "BatteryID", "LogTime");
                cmd.ExecuteNonQuery();
            }
        }

        public void Insert(SQLiteConnection connection, List<BatteryMonitor> vMonitor)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // insert
                cmd.CommandText = "INSERT INTO " + m_csTableName + "(BatteryID, LogTime, Capacity, CapacitymAh, PowerStatus, Temperature, Current, Voltage, ComputerID, SlotID) " +
                                    " VALUES (@BatteryID, @LogTime, @Capacity, @CapacitymAh, @PowerStatus, @Temperature, @Current, @Voltage, @ComputerID, @SlotID)";

                // Each sample in the list is written with its own ExecuteNonQuery on the same
                // command, and an empty list writes nothing.
                foreach (BatteryMonitor r in vMonitor)
                {
                    GenerateParameter(cmd, r, false);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Binds the ten non-Id columns by the same parameter names that Insert and Update use;
        /// LogTime is bound as Ticks, so it holds a long that the range queries can compare
        /// numerically.
        /// </summary>
        void GenerateParameter(SQLiteCommand cmd, BatteryMonitor monitor, bool bUpdate)
        {
            cmd.Parameters.AddWithValue("@BatteryID", monitor.BatteryID);
            cmd.Parameters.AddWithValue("@LogTime", monitor.LogTime.Ticks);
            cmd.Parameters.AddWithValue("@Capacity", monitor.Capacity);
            cmd.Parameters.AddWithValue("@CapacitymAh", monitor.RemainCapacityInmAh);
            cmd.Parameters.AddWithValue("@PowerStatus", monitor.PowerStatus);
            cmd.Parameters.AddWithValue("@Temperature", monitor.Temperature);
            cmd.Parameters.AddWithValue("@Current", monitor.Current);
            cmd.Parameters.AddWithValue("@Voltage", monitor.Voltage);
            cmd.Parameters.AddWithValue("@ComputerID", monitor.ComputerID);
            cmd.Parameters.AddWithValue("@SlotID", monitor.SlotID);
        }

        public void Update(SQLiteConnection connection, List<BatteryMonitor> vMonitor)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // update
                cmd.CommandText = "UPDATE " + m_csTableName + " SET " +
                                 "LogTime=@LogTime, Capacity=@Capacity, CapacitymAh=@CapacitymAh, PowerStatus=@PowerStatus, Temperature=@Temperature, Current=@Current, Voltage=@Voltage, ComputerID=@ComputerID, SlotID=@SlotID" +
                                 " WHERE BatteryID=@BatteryID";

                // Rows are matched only on BatteryID, so each sample overwrites every stored row
                // of its battery with its own values.
                foreach (BatteryMonitor r in vMonitor)
                {
                    GenerateParameter(cmd, r, true);
                    cmd.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// shift moves every column position by the same amount: with shift = 1, BatteryID comes
        /// from column 2 and SlotID from column 11; the default 0 matches the layout Create makes.
        /// </summary>
        BatteryMonitor ConvertToObject(DataRow record, int shift = 0)
        {
            return new BatteryMonitor {  BatteryID            = record.Field<int>((int)eField.BatteryID + shift),
                                         LogTime              = record.Field<DateTime>((int)eField.LogTime + shift),
                                         Capacity             = record.Field<int>((int)eField.Capacity + shift),
                                         RemainCapacityInmAh  = record.Field<int>((int)eField.CapacitymAh + shift),
                                         PowerStatus          = (AdaptorStatus)record.Field<int>((int)eField.PowerStatus + shift),
                                         Temperature          = (float)record.Field<Double>((int)eField.Temperature + shift),
                                         Current              = (float)record.Field<Double>((int)eField.Current + shift),
                                         Voltage              = (float)record.Field<Double>((int)eField.Voltage + shift),
                                         ComputerID           = record.Field<int>((int)eField.ComputerID + shift),
                                         SlotID               = record.Field<int>((int)eField.SlotID + shift),};
        }

        public List<BatteryMonitor> QueryLatest()
        {
            List<BatteryMonitor> vMonitor = new List<BatteryMonitor>();

            //find the latest record to check if query history data 
            SQLiteDatabase db = m_dbLatest.DB;
            // Grouping on BatteryID gives at most one row per battery, read through the database
            // behind m_dbLatest rather than m_dbClips.
            String cmdQueryLatest = String.Format("SELECT * FROM {0} GROUP BY BatteryID", m_csTableName);
            SQLiteCommand sqlToQueryLatest = db.GetCommand(cmdQueryLatest);
            DataTable dtTemporary = db.GetDataTable(sqlToQueryLatest);

            //has history data
            if (dtTemporary.Rows.Count > 0)
            {
                for (int i = 0; i < dtTemporary.Rows.Count; ++i )
                {
                    BatteryMonitor monitor = ConvertToObject(dtTemporary.Rows[i]);
                    vMonitor.Add(monitor);
                }
            }

            return vMonitor;
        }

        public List<BatteryMonitor> QueryAll(int ID, DateTime start, DateTime end, int limit = 300)
        {
            string csCommand = string.Empty;
            List<BatteryMonitor> vMonitor = new List<BatteryMonitor>();

            // m_dbClips.QueryLimitRangeRecord receives this base query together with start, end
            // and limit, and the range and cap are applied there.
            csCommand = String.Format("SELECT * FROM {0} WHERE BatteryID='{1}'", m_csTableName, ID);

            DataTable dtTemporary = m_dbClips.QueryLimitRangeRecord(csCommand, start, end, limit);
            for (int i = 0; i < dtTemporary.Rows.Count; ++i)
            {
                BatteryMonitor monitor = ConvertToObject(dtTemporary.Rows[i]);
                vMonitor.Add(monitor);
            }

            return vMonitor;
        }

        // Query all active monitor in the time-range
        public List<BatteryMonitor> QueryAllActive(DateTime start, DateTime end)
        {
            string csCommand = string.Empty;
            List<BatteryMonitor> vMonitor = new List<BatteryMonitor>();

            // 使用原生排序，而非DateTime排序，加上关键字“ORDER BY Id ASC”
            csCommand = String.Format("SELECT * FROM {0} WHERE LogTime > {1} AND LogTime < {2} AND Current >= 0 ORDER BY Id ASC",
                                       m_csTableName,                          
                                       start.Ticks, end.Ticks);

            DataTable dtTemporary = m_dbClips.QueryRangeRecord(csCommand, start, end);
            for (int i = 0; i < dtTemporary.Rows.Count; ++i)
            {
                BatteryMonitor monitor = ConvertToObject(dtTemporary.Rows[i]);
                vMonitor.Add(monitor);
            }

            return vMonitor;
        }

        public List<BatteryMonitor> QueryAbnormal(float voltage, float temperature, DateTime start, DateTime end)
        {
            string csCommand = string.Empty;
            RuntimeLog.Instance.Log(LogStatus.Success, string.Format("Start query abnormal voltage value: {0}", voltage));
            List<BatteryMonitor> vMonitor = new List<BatteryMonitor>();

            // voltage: 使用原生排序，而非DateTime排序，加上关键字“ORDER BY Id ASC”
            csCommand = String.Format(CultureInfo.InvariantCulture, "SELECT * FROM {0} WHERE Voltage < {1} AND Current > 0 ORDER BY Id ASC",
                                       m_csTableName,
                                       voltage, start.Ticks, end.Ticks);

            // Each of the two queries is capped at 1000 rows, so the combined list holds at most
            // 2000.
            DataTable dtTemporary = m_dbClips.QueryLimitRangeRecord(csCommand, start, end, 1000);
            for (int i = 0; i < dtTemporary.Rows.Count; ++i)
            {
                BatteryMonitor monitor = ConvertToObject(dtTemporary.Rows[i]);
                vMonitor.Add(monitor);
            }

            RuntimeLog.Instance.Log(LogStatus.Success, string.Format("Start query abnormal temperature value: {0}", temperature));
            // temperature
            csCommand = String.Format(CultureInfo.InvariantCulture, "SELECT * FROM {0} WHERE Temperature > {1} AND Capacity < 30 AND Current > 0 AND Current < 1000 ORDER BY Id ASC",
                                       m_csTableName,
                                       temperature, start.Ticks, end.Ticks);

            dtTemporary = m_dbClips.QueryLimitRangeRecord(csCommand, start, end, 1000);
            for (int i = 0; i < dtTemporary.Rows.Count; ++i)
            {
                BatteryMonitor monitor = ConvertToObject(dtTemporary.Rows[i]);
                vMonitor.Add(monitor);
            }

            return vMonitor;
        }
        
        public List<BatteryMonitor> QueryByTime(int ID, DateTime start, DateTime end, QueryTimeLevel level, int limit = 1000, bool bAvg = true)
        {
            List<BatteryMonitor> vMonitor = new List<BatteryMonitor>();

            // Rows are ordered by LogTime, which AverageMonitor and the thinning loop below depend
            // on, since both walk forward in time.
            string csCommand = String.Format("SELECT * FROM {0} WHERE BatteryID='{1}' AND LogTime > {2} AND LogTime < {3} ORDER BY LogTime ASC",
                                            m_csTableName,
                                            ID.ToString(),
                                            start.Ticks, end.Ticks);
            DataTable dtTemporary = m_dbClips.QueryRangeRecord(csCommand, start, end);
            if (dtTemporary.Rows.Count > 0)
            {
                // Level is minute, return all data
                if (level == QueryTimeLevel.Minute || dtTemporary.Rows.Count < 10)
                {
                    for (int i = 0; i < dtTemporary.Rows.Count; ++i)
                    {
                        BatteryMonitor monitor = ConvertToObject(dtTemporary.Rows[i]);
                        vMonitor.Add(monitor);
                    }
                }
                // level is Hour/Day, need to process data
                else
                {
                    if (bAvg)
                    {
                        List<BatteryMonitor> vSource = new List<BatteryMonitor>();
                        for (int i = 0; i < dtTemporary.Rows.Count; ++i)
                        {
                            vSource.Add(ConvertToObject(dtTemporary.Rows[i]));
                        }

                        // Do average calculate
                        TimeSpan range = CollectUtil.ConvertHistoryTimeLevel(level);
                        if (vSource.Count > 0)
                            AverageMonitor(vMonitor, vSource, range);
                    }
                    else
                    {

                        BatteryMonitor monitor = ConvertToObject(dtTemporary.Rows[0]);
                        // Add the first data
                        vMonitor.Add(monitor);

                        DateTime preTime = monitor.LogTime;
                        // Any level other than Day, including Hour, thins with the three-minute
                        // gap.
                        TimeSpan range = new TimeSpan(0, 3, 0); // three minutes
                        if (level == QueryTimeLevel.Day)
                            range = new TimeSpan(0, 30, 0); // thirty minutes

                        // The loop starts at row 0 again, but that row differs from preTime by
                        // zero and is not added twice; a row is kept only when it is more than
                        // range after the last kept row, so with the three-minute gap, rows at
                        // 10:00, 10:02, 10:04 and 10:06 keep 10:00 and 10:04.
                        for (int i = 0; i < dtTemporary.Rows.Count; ++i)
                        {
                            BatteryMonitor newMonitor = ConvertToObject(dtTemporary.Rows[i]);
                            if (newMonitor.LogTime - preTime > range)
                            {
                                vMonitor.Add(newMonitor);
                                preTime = newMonitor.LogTime;
                            }
                        }
                    }
                }
            }

            // Remove top data
            if (vMonitor.Count > limit)
            {
                vMonitor.RemoveRange(0, vMonitor.Count - limit);
            }
            return vMonitor;
        }

        /// <summary>
        /// Walks window centres from the first sample's time in steps of range until the last
        /// sample's time is reached, averaging the samples in [centre - range, centre + range)
        /// around each centre. Neighbouring windows overlap by one range, so a sample can feed two
        /// averages. vSource must be sorted by LogTime and non-empty.
        /// </summary>
        void AverageMonitor(List<BatteryMonitor> vMonitor, List<BatteryMonitor> vSource, TimeSpan range)
        {
            DateTime currTime = vSource[0].LogTime;
            DateTime endTime = vSource[vSource.Count - 1].LogTime;

            // define
            int indexStartFromSourceList = 0;
            List<BatteryMonitor> vChoiced = new List<BatteryMonitor>();
            // The last sample's time is never used as a centre, because the loop stops as soon as
            // currTime reaches endTime.
            while (currTime < endTime)
            {
                int index = 0;
                DateTime lowBound = currTime - range;
                DateTime uppBound = currTime + range;

                // used for next choice
                int nextChoicedIndex = 0;
                for (index = indexStartFromSourceList; index < vSource.Count; ++index)
                {
                    DateTime logTimeInSource = vSource[index].LogTime;
                    if (logTimeInSource >= lowBound && logTimeInSource < uppBound)
                    {
                        vChoiced.Add(vSource[index]);
                        // Records the first index at or after the current centre; that sample lies
                        // at or after the next window's lower bound, so the next scan can start
                        // there instead of at 0.
                        if (nextChoicedIndex == 0 && logTimeInSource >= currTime)
                        {
                            nextChoicedIndex = index;
                        }
                    }
                    else if (logTimeInSource >= uppBound)
                    {
                        // The list is sorted, so once one sample is past the upper bound every
                        // later one is too.
                        break;
                    }
                }

                // init index for next action
                indexStartFromSourceList = nextChoicedIndex;

                // calc
                if (vChoiced.Count > 0)
                {
                    BatteryMonitor singleMonitor = CalcSingleMonitor(vChoiced, currTime, range);
                    vMonitor.Add(singleMonitor);
                }

                // reset batter space
                vChoiced.Clear();

                // next time
                currTime += range;
            }
        }

        /// <summary>
        /// Returns one sample timed at the window centre, whose numeric fields are a weighted mean
        /// of vChoiced with bell-shaped weights by distance from the centre; vChoiced must be
        /// non-empty.
        /// </summary>
        BatteryMonitor CalcSingleMonitor(List<BatteryMonitor> vChoiced, DateTime logTime, TimeSpan range)
        {
            List<double> guss = new List<double>();
            double sum = 0;
            double temp = Math.Sqrt(2 * Math.PI);
            foreach (BatteryMonitor monitor in vChoiced)
            {
                // The offset from the centre is scaled so that a full range maps to π; a sample at
                // the centre weighs 1, one half a range away weighs about 0.29 of that, and one at
                // the window edge about 0.007.
                double x = (double)(monitor.LogTime.Ticks - logTime.Ticks) / (double)range.Ticks * Math.PI;
                double value = Math.Exp(-0.5 * x * x) / temp;
                sum += value;
                guss.Add(value);
            }

            // Dividing by the sum makes the weights add up to 1 and cancels the 1/sqrt(2π) factor;
            // for a sample at the centre and one half a range away, the weights become about 0.775
            // and 0.225, so voltages 4.0 and 3.8 average to about 3.955.
            for (int i = 0; i < guss.Count; ++i)
            {
                guss[i] = guss[i] / sum;
            }

            // The clone supplies BatteryID, PowerStatus, ComputerID and SlotID from the first
            // chosen sample, as these fields are not averaged.
            BatteryMonitor monitor2 = vChoiced[0].Clone();
            double capacity = 0;
            double capacitymAh = 0;
            double temperature = 0;
            double current = 0;
            double voltage = 0;
            for (int i = 0; i < vChoiced.Count; ++i)
            {
                capacity += vChoiced[i].Capacity * guss[i];
                capacitymAh += vChoiced[i].RemainCapacityInmAh * guss[i];
                temperature += vChoiced[i].Temperature * guss[i];
                current += vChoiced[i].Current * guss[i];
                voltage += vChoiced[i].Voltage * guss[i];
            }


            monitor2.Capacity = RountToInt(capacity);
            monitor2.RemainCapacityInmAh = RountToInt(capacitymAh);
            monitor2.Temperature = (float)temperature;
            // Current is rounded to a whole number, while temperature and voltage keep their
            // fraction.
            monitor2.Current = RountToInt(current);
            monitor2.Voltage = (float)voltage;
            monitor2.LogTime = logTime;
            return monitor2;
        }

        int RountToInt(double input)
        {
            // AwayFromZero turns 2.5 into 3 and -2.5 into -3, where the default midpoint rounding
            // would give 2 and -2.
            return (int)Math.Round(input, 0, MidpointRounding.AwayFromZero);
        }

        public void Delete(SQLiteConnection connection, List<BatteryInfo> vList)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // delete
                cmd.CommandText = "DELETE FROM " + m_csTableName +
                                 " WHERE BatteryID=@BatteryID";
                // Every stored sample of each listed battery is removed, whatever its time.
                foreach (BatteryInfo r in vList)
                {
                    cmd.Parameters.AddWithValue("@BatteryID", r.BatteryID);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void ResetComputer(SQLiteConnection connection, List<ComputerInfo> vComputers)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // update
                cmd.CommandText = "UPDATE " + m_csTableName +
                                 " SET ComputerID=@ResetComputerID" +
                                 " WHERE ComputerID=@ComputerID";
                // Samples of each listed computer are moved to ComputerID 0 and kept.
                foreach (ComputerInfo r in vComputers)
                {
                    cmd.Parameters.AddWithValue("@ComputerID", r.ComputerID);
                    cmd.Parameters.AddWithValue("@ResetComputerID", 0);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Clear(SQLiteConnection connection, DateTime clearBefore)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // delete
                cmd.CommandText = String.Format("DELETE FROM {0} WHERE LogTime < {1}",
                                m_csTableName, clearBefore.Ticks);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Parse v2 database monitor data from start (include) to end (exclude)
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="start">Earliest log time to read</param>
        /// <param name="end">Log time to stop before</param>
        public List<BatteryMonitor> ParseV2Monitor(SQLiteConnection connection, DateTime start, DateTime end)
        {
            List<BatteryMonitor> vMonitor = new List<BatteryMonitor>();
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // query
                cmd.CommandText = String.Format("SELECT * FROM {0} WHERE LogTime >= {1} AND LogTime < {2} ORDER BY Id ASC",
                                m_csTableName, start.Ticks, end.Ticks);
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    DataTable dtTemporary = new DataTable();
                    // Loading the whole result into a DataTable lets ConvertToObject read columns
                    // by position, as it does for the other queries.
                    dtTemporary.Load(r);
                    // Loop all record
                    for (int i = 0; i < dtTemporary.Rows.Count; ++i)
                    {
                        BatteryMonitor monitor = ConvertToObject(dtTemporary.Rows[i]);
                        vMonitor.Add(monitor);
                    }
                }
            }
            return vMonitor;
        }
    }
}
