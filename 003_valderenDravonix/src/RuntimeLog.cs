using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace valderen.Dravonix
{
    /// <summary>
    /// Process-wide runtime log. Entries are kept in memory and appended to the program's log
    /// file in the data folder by SaveLog; the file holds one entry a line: time, status and
    /// message separated by tabs.
    /// </summary>
    public class RuntimeLog
    {
        private const int m_maxItemCount = 5000;

        private List<RuntimeLogItem> m_vAllLog = new List<RuntimeLogItem>();
        private int m_savedCount = 0;
        private string m_csLogPath = string.Empty;

        #region Singleton

        private static RuntimeLog instance = null;
        private static readonly object _accessKey = new object();
        private RuntimeLog()
        {
        }
        public static RuntimeLog Instance
        {
            get
            {
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new RuntimeLog();
                    }
                    return instance;
                }
            }
        }

        #endregion Singleton

        public string LogPath
        {
            get { return m_csLogPath; }
        }

        /// <summary>
        /// Picks the log file of the program role. A later call changes the file only for the
        /// entries not saved yet.
        /// </summary>
        public void InitialData(FunctionScope source)
        {
            lock (_accessKey)
            {
                string csName = "runtime.log";
                switch (source)
                {
                    case FunctionScope.ClientAP:
                        csName = "client.log";
                        break;
                    case FunctionScope.ManagerAP:
                        csName = "manager.log";
                        break;
                    case FunctionScope.ServerAP:
                        csName = "server_ui.log";
                        break;
                    case FunctionScope.CollectService:
                        csName = "service.log";
                        break;
                    case FunctionScope.ClientECService:
                        csName = "ec_service.log";
                        break;
                }
                string csFolder = CollectUtil.GetDataFolder();
                if (!Directory.Exists(csFolder))
                {
                    Directory.CreateDirectory(csFolder);
                }
                m_csLogPath = Path.Combine(csFolder, csName);
            }
        }

        public void Log(LogStatus status, string message)
        {
            lock (_accessKey)
            {
                m_vAllLog.Add(new RuntimeLogItem { Time = DateTime.Now, Status = status, Message = message ?? string.Empty });
                // Only the newest entries stay in memory; the dropped ones are saved first when a
                // log file is set.
                if (m_vAllLog.Count > m_maxItemCount)
                {
                    _SaveLog();
                    int nRemove = m_vAllLog.Count - m_maxItemCount;
                    m_vAllLog.RemoveRange(0, nRemove);
                    m_savedCount = Math.Max(0, m_savedCount - nRemove);
                }
            }
        }

        public void Exception(string message, Exception e)
        {
            Log(LogStatus.Exception, string.Format("{0} {1}: {2}", message, e.GetType().Name, e.Message));
        }

        /// <summary>
        /// Appends the entries not saved yet to the log file. Without a log file nothing is
        /// written.
        /// </summary>
        public void SaveLog()
        {
            lock (_accessKey)
            {
                _SaveLog();
            }
        }

        private void _SaveLog()
        {
            if (string.IsNullOrEmpty(m_csLogPath) || m_savedCount >= m_vAllLog.Count)
            {
                return;
            }
            try
            {
                StringBuilder sb = new StringBuilder();
                for (int i = m_savedCount; i < m_vAllLog.Count; i++)
                {
                    RuntimeLogItem item = m_vAllLog[i];
                    sb.Append(item.Time.ToString("o", CultureInfo.InvariantCulture)).Append('\t')
                      .Append(item.Status.ToString()).Append('\t')
                      .Append(item.Message.Replace('\r', ' ').Replace('\n', ' ')).Append(Environment.NewLine);
                }
                File.AppendAllText(m_csLogPath, sb.ToString(), Encoding.UTF8);
                m_savedCount = m_vAllLog.Count;
            }
            catch (System.Exception)
            {
                // The log cannot log its own failure; the entries stay to be saved next time.
            }
        }

        /// <summary>
        /// Returns the newest entries in memory, oldest first. 0 returns all of them.
        /// </summary>
        public List<RuntimeLogItem> GetAllLog(int count)
        {
            lock (_accessKey)
            {
                int nStart = 0;
                if (count > 0 && m_vAllLog.Count > count)
                {
                    nStart = m_vAllLog.Count - count;
                }
                return m_vAllLog.GetRange(nStart, m_vAllLog.Count - nStart);
            }
        }

        /// <summary>
        /// Saves the log and returns the log file gzip-compressed, or null when there is no file.
        /// </summary>
        public byte[] CompressLog()
        {
            lock (_accessKey)
            {
                _SaveLog();
                if (string.IsNullOrEmpty(m_csLogPath) || !File.Exists(m_csLogPath))
                {
                    return null;
                }
                using (MemoryStream output = new MemoryStream())
                {
                    using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                    {
                        byte[] data = File.ReadAllBytes(m_csLogPath);
                        zip.Write(data, 0, data.Length);
                    }
                    return output.ToArray();
                }
            }
        }

        /// <summary>
        /// Reads a log file written by SaveLog into vList. Lines that do not parse are skipped.
        /// </summary>
        public void LoadLogFile(string csPath, List<RuntimeLogItem> vList)
        {
            try
            {
                foreach (string line in File.ReadAllLines(csPath, Encoding.UTF8))
                {
                    string[] vField = line.Split(new char[] { '\t' }, 3);
                    DateTime time;
                    LogStatus status;
                    if (vField.Length == 3 &&
                        DateTime.TryParse(vField[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out time) &&
                        Enum.TryParse(vField[1], out status))
                    {
                        vList.Add(new RuntimeLogItem { Time = time, Status = status, Message = vField[2] });
                    }
                }
            }
            catch (System.Exception e)
            {
                Exception("Load log file error,", e);
            }
        }
    }
}
