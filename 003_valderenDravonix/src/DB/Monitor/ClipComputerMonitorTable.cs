/*
 * Stores per-computer monitor samples in an SQLite table and turns them back into ComputerMonitor
 * objects for display. Writes (Create, Insert, Update, Delete, Clear, Upgrade) run on a connection
 * the caller passes in, while QueryLatest, QueryAll and QueryByTime read through the m_dbLatest
 * and m_dbClips databases held by the base class. LogTime and RemainTime are written as tick
 * counts, so every time filter compares against DateTime.Ticks. QueryByTime either returns raw
 * rows, thins them by a minimum gap, or passes them to AverageMonitor, which slides a window over
 * the samples and has CalcSingleMonitor blend each window with Gaussian weights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;

namespace valderen.Dravonix.DB.Monitor {
    class ClipComputerMonitorTable : DBClipTable {
        public ClipComputerMonitorTable() {
            // The table name set here is spliced into every SQL statement below, so changing it
            // renames the table for all of them at once.
            m_csTableName = "ComputerMonitor";
        }

        public override void Create(SQLiteConnection connection) {
            using (SQLiteCommand cmd = connection.CreateCommand()) {
                // The column order here fixes the positional indexes that ConvertToObject reads:
                // Id is 0, ComputerID is 1, and so on through DiskHealth at 14. The index on
                // (ComputerID, LogTime) matches the filter-by-computer, order-by-time shape of
                // QueryAll and QueryByTime.
                cmd.CommandText = "CREATE TABLE " + m_csTableName + " (Id INTEGER PRIMARY KEY, ComputerID INT, LogTime DATETIME, Capacity INT, SumCurrent REAL, RemainTime DATETIME, PowerStatus INT, CpuUsage INT, WLanSSID NVARCHAR(30), WLanSignal INT, NetworkUp INT, NetworkDown INT, HardDiskRead INT, HardDiskWrite INT, DiskHealth REAL)";
                cmd.ExecuteNonQuery();
                cmd.CommandText = string.Format("CREATE INDEX CM_SearchKey ON {0}({1},{2})", m_csTableName, "ComputerID", "LogTime");
                cmd.ExecuteNonQuery();
            }
        }

        // insert computer monitor record
        public void Insert(SQLiteConnection connection, List<ComputerMonitor> vMonitor) {
            // One command text serves the whole list. Parameters are filled from each monitor and
            // the command runs once per item, so each element adds one row and an empty list runs
            // nothing.
            using (SQLiteCommand cmd = connection.CreateCommand()) {
                cmd.CommandText = "INSERT INTO " + m_csTableName + "(ComputerID, LogTime, Capacity, SumCurrent, RemainTime, PowerStatus, CpuUsage, WLanSSID, WLanSignal, NetworkUp, NetworkDown, HardDiskRead, HardDiskWrite, DiskHealth)" + 
                                  "  VALUES (@ComputerID, @LogTime, @Capacity, @SumCurrent, @RemainTime, @PowerStatus, @CpuUsage, @WLanSSID, @WLanSignal, @NetworkUp, @NetworkDown, @HardDiskRead, @HardDiskWrite, @DiskHealth)";
                foreach (ComputerMonitor monitor in vMonitor) {
                    this.GenerateParameter(cmd, monitor, false);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public override void Upgrade(SQLiteConnection connection, int version) {
            // Only a database at version 6 is rescaled. Every stored SumCurrent is multiplied by
            // the constant below in a single statement, so applying it a second time would scale
            // the values again.
            if (version == 6) {     // consumption bug
                using (SQLiteCommand cmd = connection.CreateCommand()) {
                    cmd.CommandText = "Update " + m_csTableName + " SET SumCurrent = SumCurrent * 0.0108";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Maps each ComputerMonitor property to its named parameter. The two time fields go in as
        /// tick counts, and the SSID is cut to the 30 characters the column is declared with.
        /// Insert and Update share this method, so renaming a parameter here means changing both
        /// SQL texts.
        /// </summary>
        private void GenerateParameter(SQLiteCommand cmd, ComputerMonitor monitor, bool bUpdate) {
            cmd.Parameters.AddWithValue("@ComputerID", monitor.ComputerID);
            cmd.Parameters.AddWithValue("@LogTime", monitor.LogTime.Ticks);
            cmd.Parameters.AddWithValue("@Capacity", monitor.Capacity);
            cmd.Parameters.AddWithValue("@SumCurrent", monitor.SumConsumption);
            cmd.Parameters.AddWithValue("@RemainTime", monitor.RemainTime.Ticks);
            cmd.Parameters.AddWithValue("@PowerStatus", monitor.PowerStatus);
            cmd.Parameters.AddWithValue("@CpuUsage", monitor.CpuUsage);
            cmd.Parameters.AddWithValue("@WLanSSID", CollectUtil.LimitLength(monitor.WLanSSID, 30));
            cmd.Parameters.AddWithValue("@WLanSignal", monitor.WLanSignal);
            cmd.Parameters.AddWithValue("@NetworkUp", monitor.NetworkUpSpeed);
            cmd.Parameters.AddWithValue("@NetworkDown", monitor.NetworkDownSpeed);
            cmd.Parameters.AddWithValue("@HardDiskRead", monitor.HardDiskReadSpeed);
            cmd.Parameters.AddWithValue("@HardDiskWrite", monitor.HardDiskWriteSpeed);
            cmd.Parameters.AddWithValue("@DiskHealth", monitor.DiskHealth);
        }

        // update computer monitor record
        public void Update(SQLiteConnection connection, List<ComputerMonitor> vMonitor) {
            // The WHERE clause matches on ComputerID alone, so each monitor overwrites every
            // stored row of that computer, not a single sample. The list is applied in order, so a
            // later entry for the same computer wins.
            using (SQLiteCommand cmd = connection.CreateCommand()) {
                cmd.CommandText = "UPDATE " + m_csTableName + " SET LogTime=@LogTime, Capacity=@Capacity, SumCurrent=@SumCurrent, RemainTime=@RemainTime, PowerStatus=@PowerStatus, CpuUsage=@CpuUsage, WLanSSID=@WLanSSID, WLanSignal=@WLanSignal, NetworkUp=@NetworkUp, NetworkDown=@NetworkDown, HardDiskRead=@HardDiskRead, HardDiskWrite=@HardDiskWrite, DiskHealth=@DiskHealth WHERE ComputerID=@ComputerID";
                foreach (ComputerMonitor monitor in vMonitor) {
                    this.GenerateParameter(cmd, monitor, true);
                    cmd.ExecuteNonQuery();
                }
            }
        }


        // convert database structure to object structure, id column has been skiped
        private ComputerMonitor ConvertToObject(DataRow record, int shift = 0) {
            // Fields are read by position, and shift moves every index along for a row with extra
            // leading columns. The five trailing columns may be NULL, in which case the value
            // becomes 0. RemainTime comes back as a DateTime whose ticks are rewrapped as a
            // TimeSpan, mirroring how GenerateParameter writes it.
            ComputerMonitor monitor = new ComputerMonitor {
                ComputerID = record.Field<Int32>(1 + shift),
                LogTime = record.Field<DateTime>(2 + shift),
                Capacity = record.Field<Int32>(3 + shift),
                SumConsumption = (float)record.Field<Double>(4 + shift),
                RemainTime = new TimeSpan(record.Field<DateTime>(5 + shift).Ticks),
                PowerStatus = (AdaptorStatus)record.Field<Int32>(6 + shift),
                CpuUsage = record.Field<Int32>(7 + shift),
                WLanSSID = record.Field<String>(8 + shift),
                WLanSignal = record.Field<Int32>(9 + shift),
                NetworkUpSpeed = CollectUtil.IsColumnNull(record, 10) ? 0 : record.Field<Int32>(10 + shift),
                NetworkDownSpeed = CollectUtil.IsColumnNull(record, 11) ? 0 : record.Field<Int32>(11 + shift),
                HardDiskReadSpeed = CollectUtil.IsColumnNull(record, 12) ? 0 : record.Field<Int32>(12 + shift),
                HardDiskWriteSpeed = CollectUtil.IsColumnNull(record, 13) ? 0 : record.Field<Int32>(13 + shift),
                DiskHealth = CollectUtil.IsColumnNull(record, 14) ? 0 : (float)record.Field<Double>(14 + shift),
            };
            return monitor;
        }

        /// <summary>
        /// An index past the end of the row counts the same as a NULL value and both return true;
        /// only a present, non-DBNull value gives false.
        /// </summary>
        private bool IsDBNullAt(DataRow record, int shift) {
            bool bNull = true;
            if (shift < record.ItemArray.Length) {
                if (record.ItemArray[shift] != DBNull.Value) {
                    bNull = false;
                }
            }
            return bNull;
        }
        // get latest computer monitor record
        public List<ComputerMonitor> QueryLatest() {
            // Reads from the latest-snapshot database rather than the clip databases and produces
            // one record per ComputerID, in the order the rows come back. An empty table gives an
            // empty list.
            List<ComputerMonitor> vRecord = new List<ComputerMonitor>();                        

            SQLiteDatabase db = this.m_dbLatest.DB;
            string csCommand = string.Format("SELECT * FROM {0} GROUP BY ComputerID", m_csTableName);
            SQLiteCommand cmd = db.GetCommand(csCommand);
            DataTable table = db.GetDataTable(cmd);
            if (table.Rows.Count > 0) {                
                for (int t = 0; t < table.Rows.Count; t++) {
                    ComputerMonitor monitor = this.ConvertToObject(table.Rows[t]);
                    vRecord.Add(monitor);
                }                
            }
            return vRecord;
        }

        // get computer monitor record, usually for local history data
        public List<ComputerMonitor> QueryAll(int computerID, int limit = 300) {
            // Takes the newest limit rows of one computer from the last clip database, sorted
            // newest first, then walks them backwards so the returned list runs oldest to newest.
            // With limit 300 and 500 stored rows, the 300 most recent come back in ascending time.
            List<ComputerMonitor> vRecord = new List<ComputerMonitor>();
            SQLiteDatabase db = this.m_dbClips.GetLastDB();
            SQLiteCommand cmd = db.GetCommand("SELECT * FROM " + m_csTableName + " WHERE ComputerID='" + computerID.ToString() + "' ORDER BY LogTime DESC LIMIT " + limit.ToString());
            DataTable table = db.GetDataTable(cmd);
            if (table.Rows.Count > 0) {
                for (int t = table.Rows.Count - 1; t >= 0; t--) {
                    ComputerMonitor monitor = this.ConvertToObject(table.Rows[t]);
                    vRecord.Add(monitor);
                }
            }
            return vRecord;
        }

        // show monitor with different time range, time range [start, end]
        public List<ComputerMonitor> QueryByTime(int ID, DateTime start, DateTime end, QueryTimeLevel level, int limit = 1000, bool bAvg = true) {
            List<ComputerMonitor> vRecord = new List<ComputerMonitor>();
            // Both bounds are strict comparisons on ticks, so samples logged exactly at start or
            // end are left out. QueryRangeRecord receives the time range as well as the command
            // text.
            string csCommand = string.Format("SELECT * FROM {0} WHERE ComputerID='{1}' AND LogTime > {2} AND LogTime < {3} ORDER BY LogTime ASC", m_csTableName, ID.ToString(), start.Ticks, end.Ticks);
            DataTable table = m_dbClips.QueryRangeRecord(csCommand, start, end);
            if (table.Rows.Count > 0) {
                // if the sample count is less than 10 or the query time range is minute, does not do average
                if (level == QueryTimeLevel.Minute || table.Rows.Count < 10) {
                    for (int t = 0; t < table.Rows.Count; t++) {
                        ComputerMonitor monitor = this.ConvertToObject(table.Rows[t]);
                        vRecord.Add(monitor);
                    }
                }
                else if (bAvg) {
                    // Every row is converted first, because AverageMonitor needs the whole
                    // ascending list to slide its window. The window half-width comes from the
                    // time level.
                    List<ComputerMonitor> vSource = new List<ComputerMonitor>();
                    for (int t = 0; t < table.Rows.Count; t++) {
                        vSource.Add(ConvertToObject(table.Rows[t]));
                    }
                    TimeSpan range = CollectUtil.ConvertHistoryTimeLevel(level);
                    if (vSource.Count > 0) {
                        AverageMonitor(vRecord, vSource, range);
                    }
                }
                else {      // not average
                    // Thinning without averaging keeps the first sample, then keeps a later one
                    // only when it is more than interval past the last kept one. With the 3-minute
                    // gap, samples at 0:00, 1:00, 3:30, 4:00 and 6:31 keep 0:00, 3:30 and 6:31.
                    // The loop starts at row 0 again, but that row's gap to itself is zero, so it
                    // is not added twice.
                    ComputerMonitor frontSample = ConvertToObject(table.Rows[0]);
                    vRecord.Add(frontSample);
                    DateTime lastSampleTime = frontSample.LogTime;
                    TimeSpan interval = new TimeSpan(0, 3, 0); // 180 seconds
                    if (level == QueryTimeLevel.Day) {
                        interval = new TimeSpan(0, 30, 0);
                    }
                    for (int t = 0; t < table.Rows.Count; t++) {
                        ComputerMonitor anotherSample = ConvertToObject(table.Rows[t]);
                        if (anotherSample.LogTime - lastSampleTime > interval) {
                            vRecord.Add(anotherSample);
                            lastSampleTime = anotherSample.LogTime;
                        }
                    }
                }
            }
            // Results are in ascending time, so dropping from the front keeps the newest limit
            // entries. For example, 1200 results with limit 1000 lose their first 200.
            if (vRecord.Count > limit) {
                vRecord.RemoveRange(0, vRecord.Count - limit);
            }
            return vRecord;
        }

        // do average calculation to computer monitor record, average range is [logTime - range, logTime + range]
        private void AverageMonitor(List<ComputerMonitor> vMonitor, List<ComputerMonitor> vSource, TimeSpan range) {
            // Steps a centre time from the first sample by range until it passes the last sample
            // plus range, so the final samples still get a centre at or after them. Each centre
            // gathers the samples in [centre - range, centre + range), so neighbouring windows
            // overlap and one sample can feed two outputs. Windows with no samples add nothing.
            // vSource must be sorted by LogTime, because the early break on logTime >= right
            // relies on it.
            DateTime startTime = vSource[0].LogTime;
            DateTime endTime = vSource[vSource.Count - 1].LogTime + range;
            int pointer = 0;
            List<ComputerMonitor> vChoiced = new List<ComputerMonitor>();
            for (; startTime < endTime; startTime += range) {
                int i = 0;
                DateTime left = startTime - range;
                DateTime right = startTime + range;
                int findPointer = 0;
                i = pointer;
                for (; i < vSource.Count; i ++) {
                    DateTime logTime = vSource[i].LogTime;
                    if (logTime >= left && logTime < right) {
                        vChoiced.Add(vSource[i]);
                        // findPointer remembers the first gathered sample at or after the centre.
                        // The next window's left edge is this centre, so the next scan resumes
                        // there; if no such sample is found, it stays 0 and the next scan restarts
                        // from the beginning.
                        if (findPointer == 0 && logTime >= startTime ) {
                            findPointer = i;
                        }
                    }
                    else if(logTime >= right) {
                        break;
                    }
                }
                // Trace with range 10 min and samples at 0, 4, 12 and 25 min: centres 0, 10, 20
                // and 30 give the windows {0,4}, {0,4,12}, {12,25} and {25}. The loop stops at
                // centre 40 because 40 is past 25 + 10.
                pointer = findPointer;
                if (vChoiced.Count > 0) {
                    ComputerMonitor outMonitor = CalcSingleMonitor(vChoiced, startTime, range);
                    vMonitor.Add(outMonitor);
                }
                vChoiced.Clear();
            }
        }

        // do gaussian filter
        private ComputerMonitor CalcSingleMonitor(List<ComputerMonitor> vChoiced, DateTime logTime, TimeSpan range) {
            // Weights each sample by a Gaussian of its distance from the centre, scaled so that
            // one full range away is π standard deviations; a sample at the window edge weighs
            // about 0.0072 of a centred one. Normalising makes the weights sum to 1, which cancels
            // the 1/√(2π) factor. Example: a centred sample with Capacity 80 and one at half a
            // range with Capacity 60 get weights 1 and 0.291, which normalise to 0.775 and 0.225,
            // giving 75.49, stored as 75.
            List<double> vKernel = new List<double>();
            double sum = 0;
            double sqrt2pi = Math.Sqrt(2*Math.PI);
            foreach (ComputerMonitor monitor in vChoiced) {
                double ratio = (double)(monitor.LogTime.Ticks - logTime.Ticks) / (double)(range.Ticks) * Math.PI;
                double kernel = Math.Exp((-0.5) * ratio * ratio) / sqrt2pi;
                sum += kernel;
                vKernel.Add(kernel);
            }
            // re calculate the coefficent that sum == 1
            for (int i = 0; i < vKernel.Count; i ++) {
                vKernel[i] = vKernel[i] / sum;
            }
            // Fields that are not averaged, such as PowerStatus, WLanSSID, RemainTime and
            // DiskHealth, come from the first sample in the window through Clone.
            ComputerMonitor outMonitor = vChoiced[0].Clone();
            double capacity = 0;
            double cpuUsage = 0;
            double wlanSignal = 0;
            double comsume = 0;
            double uploadSpeed = 0;
            double downloadSpeed = 0;
            double hardwareReadSpeed = 0;
            double hardwareWriteSpeed = 0;
            for ( int i = 0; i < vChoiced.Count; i ++) {
                capacity += vChoiced[i].Capacity * vKernel[i];
                cpuUsage += vChoiced[i].CpuUsage * vKernel[i];
                wlanSignal += vChoiced[i].WLanSignal * vKernel[i];
                comsume += vChoiced[i].SumConsumption * vKernel[i];
                uploadSpeed += vChoiced[i].NetworkUpSpeed * vKernel[i];
                downloadSpeed += vChoiced[i].NetworkDownSpeed * vKernel[i];
                hardwareReadSpeed += vChoiced[i].HardDiskReadSpeed * vKernel[i];
                hardwareWriteSpeed += vChoiced[i].HardDiskWriteSpeed * vKernel[i];
            }
            outMonitor.Capacity = RountToInt(capacity);
            outMonitor.CpuUsage = RountToInt(cpuUsage);
            outMonitor.WLanSignal = RountToInt(wlanSignal);
            // Consumption stays fractional, rounded to two decimals, while the other averages
            // become integers.
            outMonitor.SumConsumption = (float)Math.Round(comsume, 2);
            outMonitor.NetworkUpSpeed = RountToInt(uploadSpeed);
            outMonitor.NetworkDownSpeed = RountToInt(downloadSpeed);
            outMonitor.HardDiskReadSpeed = RountToInt(hardwareReadSpeed);
            outMonitor.HardDiskWriteSpeed = RountToInt(hardwareWriteSpeed);
            // adjust record time to thre same position of logTime
            outMonitor.LogTime = logTime;
            return outMonitor;
        }

        /// <summary>
        /// AwayFromZero turns 2.5 into 3 and -2.5 into -3, where Math.Round's default would give 2
        /// and -2.
        /// </summary>
        private int RountToInt(double input) {
            return (int)Math.Round(input, 0, MidpointRounding.AwayFromZero);
        }

        // delete computer monitor record
        public void Delete(SQLiteConnection connection, List<ComputerInfo> vList) {
            // Runs one DELETE per computer in the list, removing all of that computer's samples.
            using (SQLiteCommand cmd = connection.CreateCommand()) {
                cmd.CommandText = "DELETE FROM " + m_csTableName + " WHERE ComputerID=@ComputerID";
                foreach (ComputerInfo computer in vList) {
                    cmd.Parameters.AddWithValue("@ComputerID", computer.ComputerID);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        // delete history computer monitor record
        public void Clear(SQLiteConnection connection, DateTime clearBefore) {
            // Removes every sample older than clearBefore by comparing its tick count with the
            // stored LogTime. A sample logged exactly at clearBefore stays.
            using (SQLiteCommand cmd = connection.CreateCommand()) {
                cmd.CommandText = string.Format("DELETE FROM {0} WHERE LogTime < {1}", m_csTableName ,clearBefore.Ticks);
                cmd.ExecuteNonQuery();
            }
        }

        // only used in V2.4.6.0
        public List<ComputerMonitor> ParseV2Monitor(SQLiteConnection connection, DateTime start, DateTime end) {
            // Reads from the caller's connection instead of the clip databases. It takes the rows
            // with start <= LogTime < end in Id order and converts each with no column shift.
            List<ComputerMonitor> vRecord = new List<ComputerMonitor>();
            using (SQLiteCommand cmd = connection.CreateCommand()) {
                cmd.CommandText = string.Format("SELECT * FROM {0} WHERE LogTime >= {1} AND LogTime < {2} ORDER BY Id ASC", m_csTableName, start.Ticks, end.Ticks);
                using (SQLiteDataReader reader = cmd.ExecuteReader()) {
                    DataTable table = new DataTable();
                    table.Load(reader);
                    for (int t = 0; t < table.Rows.Count; t++) {
                        ComputerMonitor monitor = this.ConvertToObject(table.Rows[t]);
                        vRecord.Add(monitor);
                    }
                }
            }
            return vRecord;
        }

        public DBCopyRange QueryTransferRange(SQLiteConnection connection) {
            // Each bound starts at its default and is replaced only when the scalar comes back as
            // Int64. On an empty table MIN and MAX return NULL, so the result is zero ticks to
            // zero ticks with a count of 0.
            DateTime lastLogTime = new DateTime();
            DateTime firstLogTime = new DateTime();
            long lastID = 0;
            long startID = 0;
            using (SQLiteCommand cmd = connection.CreateCommand()) {
                cmd.CommandText = "SELECT MAX(LogTime) FROM " + m_csTableName;
                object maxLogTime = cmd.ExecuteScalar();
                if (maxLogTime != null && maxLogTime is Int64) {
                    lastLogTime = new DateTime((long)maxLogTime);
                }
            }
            using (SQLiteCommand cmd = connection.CreateCommand()) {
                cmd.CommandText = "SELECT MIN(LogTime) FROM " + m_csTableName;
                object minLogTime = cmd.ExecuteScalar();
                if (minLogTime != null && minLogTime is Int64) {
                    firstLogTime = new DateTime((long)minLogTime);
                }
            }
            lastID = 0;
            using (SQLiteCommand cmd = connection.CreateCommand()) {
                cmd.CommandText = "SELECT MAX(Id) FROM " + m_csTableName;
                object maxId = cmd.ExecuteScalar();
                if (maxId != null && maxId is Int64) {
                    lastID = (long)maxId;
                }
            }
            startID = 0;
            using (SQLiteCommand cmd = connection.CreateCommand()) {
                cmd.CommandText = "SELECT MIN(Id) FROM " + m_csTableName;
                object minId = cmd.ExecuteScalar();
                if (minId != null && minId is Int64) {
                    startID = (long)minId;
                }
            }
            // The third value is the spread of Ids, not a row count: Ids 5 through 105 give 100.
            return new DBCopyRange(firstLogTime, lastLogTime, lastID - startID);
        }
    }
}
