/*
 * Splits monitor history into a series of SQLite files ("clips") in a per-scope folder, with an
 * XML index file that lists each clip's file name, time span and size. Initial loads or rebuilds
 * that index. Each insert is bracketed by PrepareInsert, which may roll over to a fresh clip, and
 * FinishInsert, which records the end time and size. Index changes are not written at once:
 * SaveClipData flags them and a timer writes the XML shortly after. Range queries pick the clips
 * that overlap a time window and merge their rows or counts, while Clear and ResetMonitorDB delete
 * clip files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using System.Data.SQLite;
using System.Threading;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace valderen.Dravonix.DB.Monitor
{
    public class DBClipContainer
    {
        /// <summary>
        /// Held by the save timer callback while it serializes and writes the index, so overlapping
        /// ticks do not write at the same time.
        /// </summary>
        private readonly object _accessKey = new object();
        private FunctionScope m_scope;
        private DBClipData m_dbData;
        /// <summary>
        /// Full path of the XML index file, set by Initial.
        /// </summary>
        private string m_dbDataPath = String.Empty;
        private string m_dbClipFolder = String.Empty;
        private bool m_bModify;
        /// <summary>
        /// Created by the first pending save and disposed by its own callback once a tick finds
        /// nothing left to write.
        /// </summary>
        private Timer m_saveTimer;
        /// <summary>
        /// Delay and period of the save timer, in milliseconds.
        /// </summary>
        private int m_saveInterval = 2000;
        private ClipTableContainer m_tableHolder;

        public DBClipContainer()
        {
        }

        #region Initial
        /// <summary>
        /// Must be called before any other member, because every other method uses the index that
        /// this loads or creates. Client applications use a separate Clips_Client folder, so both
        /// scopes can share one DBPath.
        /// </summary>
        public void Initial(string DBPath, FunctionScope source, ClipTableContainer tables)
        {
            m_scope = source;
            m_tableHolder = tables;

            m_dbClipFolder = DBPath + @"\Clips";
            if (source == FunctionScope.ClientAP)
            {
                m_dbClipFolder = DBPath + @"\Clips_Client";
            }

            if (!Directory.Exists(m_dbClipFolder))
            {
                Directory.CreateDirectory(m_dbClipFolder);
            }

            m_dbDataPath = m_dbClipFolder + @"\database.clp";

            // LoadDBClips returns false when the index is missing, unreadable or empty, or when it
            // refers to a missing clip file. In each of these cases a first clip starting now is
            // created.
            if (!LoadDBClips())
            {
                CreateDB(DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Appends a new clip file to the index, creates the tables in it inside one transaction,
        /// then schedules an index save. Without a table container nothing is created, not even the
        /// clip entry.
        /// </summary>
        private void CreateDB(DateTime start)
        {
            if (m_tableHolder == null)
            {
                return ;
            }

            m_dbData.CreateClip(m_dbClipFolder, start);
            // GetLastDB returns the clip that CreateClip has just appended.
            var db = m_dbData.GetLastDB();
            if (db != null)
            {
                using (SQLiteConnection connection = db.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_tableHolder.CreateTable(connection);
                        transaction.Commit();
                    }
                }
            }

            SaveClipData();
        }
        #endregion

        /// <summary>
        /// Deserializes the XML index into m_dbData and checks that every listed clip file exists.
        /// Read or parse errors are logged and treated as no index. The result is true only when at
        /// least one clip was listed and all of them were found.
        /// </summary>
        private bool LoadDBClips()
        {
            bool bResult = false;
            try
            {
                if (File.Exists(m_dbDataPath))
                {
                    StreamReader sr = new StreamReader(m_dbDataPath);
                    String sXML = sr.ReadToEnd();
                    sr.Close();

                    StringReader srXml = new StringReader(sXML);
                    XmlSerializer xmlData = new XmlSerializer(typeof(DBClipData));
                    m_dbData = (DBClipData)xmlData.Deserialize(srXml);
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Load Client config data error,", ex);
            }

            // Ensures m_dbData is non-null for every later call, even after a failed load.
            if (m_dbData == null)
            {
                m_dbData = new DBClipData();
            }
            else
            {
                // For example, an index listing Clip_1.db and Clip_2.db, where Clip_2.db is gone,
                // yields false. All listed clip files are then deleted and the list is emptied
                // before Initial creates a fresh clip. An index with an empty list also yields
                // false.
                bResult = m_dbData.CheckDB(m_dbClipFolder);
                if (!bResult)
                {
                    m_dbData.DeleteAllDB(m_dbClipFolder);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Only marks the index dirty. The write happens on the timer thread at most one interval
        /// later, so repeated calls within a burst produce one write.
        /// </summary>
        private void SaveClipData()
        {
            if (m_dbData == null)
            {
                return;
            }

            m_bModify = true;
            if (m_saveTimer == null)
            {
                // The timer keeps firing every interval and is stopped only by a tick that finds
                // no pending change.
                m_saveTimer = new Timer(DelaySaveTick, null, m_saveInterval, m_saveInterval);
            }
        }

        void DelaySaveTick(object state)
        {
            lock (_accessKey)
            {
                // A failed write leaves the flag set, so the next tick retries it.
                if (m_bModify)
                {
                    try
                    {
                        XmlSerializer xmlData = new XmlSerializer(typeof(DBClipData));
                        StringWriter swXml = new StringWriter();
                        xmlData.Serialize(swXml, m_dbData);

                        String sXML = swXml.ToString();
                        StreamWriter sw = new StreamWriter(m_dbDataPath, false);
                        sw.Write(sXML);
                        sw.Close();

                        m_bModify = false;
                    }
                    catch (Exception ex)
                    {
                        RuntimeLog.Instance.Exception("Save DB Clip data error,", ex);
                    }
                }
                else
                {
                    // Because the timer is disposed and nulled here, the next SaveClipData creates
                    // a new one.
                    if (m_saveTimer != null)
                    {
                        m_saveTimer.Dispose();
                        m_saveTimer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Called before writing a batch whose earliest log time is start. If the batch is older
        /// than the current clip, the clip's start is pulled back. A new clip is started when the
        /// current file exceeds 256 MiB (268,435,456 bytes) or its start lies more than 30 days
        /// before start. Example: a clip starting on day 0 that receives a batch starting on day 31
        /// rolls over to a new clip beginning at the batch's start.
        /// </summary>
        public void PrepareInsert(DateTime start)
        {
            var clip = m_dbData.GetLastClip();
            if (clip != null)
            {
                if (clip.StartTime > start)
                {
                    clip.StartTime = start;
                }

                // The Ticks check skips the age test for a clip whose StartTime was never set.
                if (clip.FileSize > 1024 * 1024 * 256 || 
                    clip.StartTime.Ticks > 0 && (start - clip.StartTime).TotalDays > 30)
                {
                    CreateDB(start);
                }
            }
        }

        /// <summary>
        /// Records the batch end as the clip's end time and rereads the file size from disk, so the
        /// next PrepareInsert sees the current size.
        /// </summary>
        public void FinishInsert(DateTime end)
        {
            var clip = m_dbData.GetLastClip();
            if (clip != null)
            {
                clip.EndTime = end;
                clip.UpdateSize();
            }
            SaveClipData();
        }

        public SQLiteDatabase GetLastDB()
        {
            return m_dbData.GetLastDB();
        }

        /// <summary>
        /// Deletes the files of clips whose end time is earlier than clearTime and removes them
        /// from the index. The newest clip is never removed, so inserts always have a target, and
        /// nothing happens when only one clip exists.
        /// </summary>
        public void Clear(DateTime clearTime)
        {
            if (m_dbData.AllClip.Count > 1)
            {
                List<DBClipItem> vRemove = new List<DBClipItem>();
                foreach (var clip in m_dbData.AllClip)
                {
                    // A zero EndTime means the clip has not yet finished any insert, so it is
                    // kept.
                    if (clip.EndTime.Ticks > 0 &&
                        clip.EndTime < clearTime && 
                        clip != m_dbData.AllClip.Last())
                    {
                        vRemove.Add(clip);
                        clip.Delete();
                    }
                }

                // Removal happens after the loop because changing AllClip while enumerating it
                // would throw.
                if (vRemove.Count > 0)
                {
                    foreach (var clip in vRemove)
                    {
                        m_dbData.AllClip.Remove(clip);
                    }
                }
                vRemove.Clear();

                SaveClipData();
            }
        }

        /// <summary>
        /// Selects the clips whose StartTime to EndTime span overlaps start to end, in index order
        /// with the oldest first. For example, clips spanning days 1–10 and 11–20, queried for days
        /// 8–12, both match.
        /// </summary>
        List<SQLiteDatabase> GetRangeDB(DateTime start, DateTime end)
        {
            List<SQLiteDatabase> vDB = new List<SQLiteDatabase>();

            foreach (var clip in m_dbData.AllClip)
            {
                if (clip.EndTime < start)
                {
                    continue;
                }
                if (clip.StartTime > end)
                {
                    continue;
                }

                vDB.Add(clip.DB);
            }

            return vDB;
        }

        /// <summary>
        /// Runs the same SQL command against each overlapping clip and appends all rows into one
        /// table, oldest clip first. The first column of every row is replaced by a running counter
        /// starting at 1, so rows from different files get distinct keys in the merged result.
        /// </summary>
        public DataTable QueryRangeRecord(string csCommand, DateTime start, DateTime end)
        {
            DataTable tbResult = new DataTable();
            List<SQLiteDatabase> vDB = GetRangeDB(start, end);

            if (Config.Instance.Data.ShowAdvanceMode)
            {
                RuntimeLog.Instance.Log(LogStatus.Success, "GetRangeDB count: " + vDB.Count.ToString());
            }


            ulong lKeyIndex = 1;
            foreach (var sqliteDB in vDB)
            {
                SQLiteCommand command = sqliteDB.GetCommand(csCommand);
                DataTable tbDB = sqliteDB.GetDataTable(command);

                // The schema is copied from a clip's result for as long as no row has been added,
                // so clips that return nothing do not fix the column layout.
                if (tbResult.Rows.Count == 0)
                {
                    tbResult = tbDB.Clone();
                }

                foreach (var dbRow in tbDB.Rows)
                {
                    object[] readOldValue = ((DataRow)dbRow).ItemArray.Clone() as object[];
                    readOldValue[0] = lKeyIndex;
                    DataRow row = tbResult.NewRow();
                    row.ItemArray = readOldValue;
                    tbResult.Rows.Add(row);
                    lKeyIndex++;
                }

                if (Config.Instance.Data.ShowAdvanceMode)
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, String.Format("QueryRangeRecord count: {0}, total: {1}, file: {2}.",
                        tbDB.Rows.Count.ToString(), 
                        tbResult.Rows.Count.ToString(), 
                        sqliteDB.DBFilePath));
                }
            }

            return tbResult;
        }

        /// <summary>
        /// Same merge as QueryRangeRecord, but it walks the clips newest first and stops once limit
        /// rows have been added. With limit 1000, adding the 1000th row raises the counter to 1001,
        /// which exceeds the limit, so exactly 1000 rows are returned and a warning is logged.
        /// </summary>
        public DataTable QueryLimitRangeRecord(string csCommand, DateTime start, DateTime end, int limit = 1000)
        {
            DataTable tbResult = new DataTable();
            List<SQLiteDatabase> vDB = GetRangeDB(start, end);

            if (Config.Instance.Data.ShowAdvanceMode)
            {
                RuntimeLog.Instance.Log(LogStatus.Success, "GetRangeDB count: " + vDB.Count.ToString());
            }


            ulong lKeyIndex = 1;
            for (int i = vDB.Count -1; i >=0; i--)
            {
                var sqliteDB = vDB[i];
                SQLiteCommand command = sqliteDB.GetCommand(csCommand);
                DataTable tbDB = sqliteDB.GetDataTable(command);

                if (tbResult.Rows.Count == 0)
                {
                    tbResult = tbDB.Clone();
                }

                foreach (var dbRow in tbDB.Rows)
                {
                    object[] readOldValue = ((DataRow)dbRow).ItemArray.Clone() as object[];
                    readOldValue[0] = lKeyIndex;
                    DataRow row = tbResult.NewRow();
                    row.ItemArray = readOldValue;
                    tbResult.Rows.Add(row);
                    lKeyIndex++;

                    if ((int)lKeyIndex > limit)
                    {
                        RuntimeLog.Instance.Log(LogStatus.Warning, "Query range record exceed limit");
                        return tbResult;
                    }
                }

                if (Config.Instance.Data.ShowAdvanceMode)
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, String.Format("QueryRangeRecord count: {0}, total: {1}, file: {2}.",
                        tbDB.Rows.Count.ToString(),
                        tbResult.Rows.Count.ToString(),
                        sqliteDB.DBFilePath));
                }
            }

            return tbResult;
        }

        /// <summary>
        /// Expects csCommand to yield a single integer per clip, and returns the sum over all
        /// overlapping clips.
        /// </summary>
        public int QueryRangeCount(string csCommand, DateTime start, DateTime end)
        {
            List<SQLiteDatabase> vDB = GetRangeDB(start, end);
            if (Config.Instance.Data.ShowAdvanceMode)
            {
                RuntimeLog.Instance.Log(LogStatus.Success, "GetRangeDB count: " + vDB.Count.ToString());
            }

            int nCount = 0;
            foreach (var sqliteDB in vDB)
            {
                var command = sqliteDB.GetCommand(csCommand);
                int count = sqliteDB.ExecuteScalar(command);
                nCount += count;

                if (Config.Instance.Data.ShowAdvanceMode)
                {
                    RuntimeLog.Instance.Log(LogStatus.Success, String.Format("QueryRangeRecord count: {0}, file: {1}.",
                        count.ToString(),
                        sqliteDB.DBFilePath));
                }
            }

            return nCount;
        }

        /// <summary>
        /// Deletes every clip file and starts over with a single clip beginning now.
        /// </summary>
        public void ResetMonitorDB()
        {
            m_dbData.DeleteAllDB(m_dbClipFolder);
            CreateDB(DateTime.UtcNow);
        }

        public long GetDBSize()
        {
            return m_dbData.GetTotalDBSize();
        }

        /// <summary>
        /// Applies the table container's upgrade to every clip, each in its own transaction. If one
        /// clip throws, the clips before it stay upgraded.
        /// </summary>
        public void Upgrade(int version)
        {
            foreach (var clip in m_dbData.AllClip)
            {
                using (SQLiteConnection connection = clip.DB.GetConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        m_tableHolder.Upgrade(connection, version);
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Start comes from the first clip and End from the last clip's EndTime. With no clips,
        /// both keep the defaults of DBCopyRange.
        /// </summary>
        public DBCopyRange GetClipTimeRange()
        {
            DBCopyRange range = new DBCopyRange();
            if (m_dbData.AllClip.Count > 0)
            {
                range.Start = m_dbData.AllClip[0].StartTime;
                range.End = m_dbData.AllClip.Last().EndTime;
            }

            return range;
        }
    }

    /// <summary>
    /// Serialized form of the clip index: a format number, the counter used to name clip files, and
    /// the ordered list of clips with the newest last.
    /// </summary>
    [DataContract]
    public class DBClipData
    {
        [DataMember]
        public int Version { get; set; }

        [DataMember]
        public long ClipIndex { get; set; }

        [DataMember]
        public List<DBClipItem> AllClip { get; set; }

        public DBClipData()
        {
            // Newly built indexes are stamped with format 9.
            Version = 9;
            AllClip = new List<DBClipItem>();
            ClipIndex = 0;
        }

        /// <summary>
        /// ClipIndex is incremented first, so the first clip is Clip_1.db, and numbers keep rising
        /// until DeleteAllDB resets the counter. The caller's start overrides the time that Create
        /// sets.
        /// </summary>
        public void CreateClip(string ClipFolder, DateTime start)
        {
            ClipIndex++;

            DBClipItem clip = new DBClipItem();
            clip.Create(ClipFolder, ClipIndex);
            clip.StartTime = start;
            AllClip.Add(clip);
        }

        /// <summary>
        /// Opens each listed clip and stops at the first one whose file is missing. Returns false
        /// for an empty list, because the loop never sets the result.
        /// </summary>
        public bool CheckDB(string ClipFolder)
        {
            bool bResult = false;
            var allClip = AllClip;
            foreach (var clip in allClip)
            {
                bResult = clip.Load(ClipFolder);
                if (!bResult)
                {
                    break;
                }
            }

            return bResult;
        }

        public SQLiteDatabase GetLastDB()
        {
            if (AllClip.Count > 0)
            {
                return AllClip.Last().DB;
            }

            return null;
        }

        /// <summary>
        /// Deletes each listed clip file and drops its database reference. The list is cleared even
        /// if a deletion throws, but ClipIndex is reset only when every step succeeded.
        /// </summary>
        public void DeleteAllDB(string ClipFolder)
        {
            try
            {
                var allClip = AllClip;
                foreach (var clip in allClip)
                {
                    String csFilePath = ClipFolder + @"\" + clip.FileName;
                    if (File.Exists(csFilePath))
                    {
                        File.Delete(csFilePath);
                    }
                    clip.Clean();
                }

                ClipIndex = 0;
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Delete clip database file error,", ex);
            }

            AllClip.Clear();
        }

        /// <summary>
        /// Sum of the sizes last recorded for each clip, not a fresh reading from disk.
        /// </summary>
        public long GetTotalDBSize()
        {
            long nTotalSize = 0;
            foreach (var clip in AllClip)
            {
                nTotalSize += clip.FileSize;
            }

            return nTotalSize;
        }

        public DBClipItem GetLastClip()
        {
            if (AllClip.Count > 0)
            {
                return AllClip.Last();
            }

            return null;
        }
    }

    /// <summary>
    /// One clip file in the index: its name, the time span of its data and its last measured size.
    /// The database handle is rebuilt by Create or Load and is excluded from the XML.
    /// </summary>
    [DataContract]
    public class DBClipItem
    {
        [DataMember]
        public String FileName { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        [DataMember]
        public long FileSize { get; set; }

        [XmlIgnore]
        SQLiteDatabase m_sqliteDB;

        /// <summary>
        /// Any leftover file with the same name is deleted so the new clip starts empty. A failed
        /// delete is only logged.
        /// </summary>
        public void Create(String csFolder, long index)
        {
            StartTime = DateTime.UtcNow;
            FileName = String.Format(@"Clip_{0}.db", index.ToString());
            String csFilePath = csFolder + @"\" + FileName;
            if (File.Exists(csFilePath))
            {
                try
                {
                    File.Delete(csFilePath);
                }
                catch (Exception ex)
                {
                    RuntimeLog.Instance.Exception("Delete clip database file error,", ex);
                }
            }

            m_sqliteDB = new SQLiteDatabase(csFilePath);
        }

        /// <summary>
        /// Returns false and leaves DB null when the file is absent. Otherwise it opens the file
        /// and refreshes FileSize from disk.
        /// </summary>
        public bool Load(String csFolder)
        {
            bool bResult = false;
            String csFilePath = csFolder + @"\" + FileName;
            if (File.Exists(csFilePath))
            {
                m_sqliteDB = new SQLiteDatabase(csFilePath);
                bResult = true;
                UpdateSize();
            }

            return bResult;
        }

        public SQLiteDatabase DB
        {
            get
            {
                return m_sqliteDB;
            }
        }

        public void Clean()
        {
            m_sqliteDB = null;
        }

        /// <summary>
        /// FileSize keeps its previous value when there is no database or the file does not exist.
        /// </summary>
        public void UpdateSize()
        {
            if (m_sqliteDB != null)
            {
                FileInfo info = new FileInfo(m_sqliteDB.DBFilePath);
                if (info.Exists)
                {
                    FileSize = info.Length;
                }
            }
        }

        /// <summary>
        /// Removes the file and clears the handle. A failed delete is logged, and the handle is
        /// still cleared.
        /// </summary>
        public void Delete()
        {
            if (m_sqliteDB != null)
            {
                String csFilePath = m_sqliteDB.DBFilePath;
                if (File.Exists(csFilePath))
                {
                    try
                    {
                        File.Delete(csFilePath);
                    }
                    catch (Exception ex)
                    {
                        RuntimeLog.Instance.Exception("Delete clip database file error 2,", ex);
                    }
                }
            }
            Clean();
        }
    }
}
