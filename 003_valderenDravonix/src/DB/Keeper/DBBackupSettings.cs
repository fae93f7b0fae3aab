/*
 * Adds the database, config file and two log files to the backup archive, and for this settings
 * variant also Clips/Latest.db. AddSettings is shared with subclasses, and its flag decides
 * whether the database size is written to the note.
 */
using Ionic.Zip;
using System.IO;

namespace valderen.Dravonix.DB.Keeper
{
    public class DBBackupSettings : DBBackup
    {
        public DBBackupSettings(DBKeeperNote note, string source) : base(note, source)
        {}

        protected void AddSettings(bool bUpdateSize)
        {
            string dbPath = Path.Combine(DBPath, "Dravonix.db");
            long dbLength = QueryFileSize(dbPath);
            // A missing or empty database is skipped entirely, so no checksum is taken and the
            // size fields stay unchanged.
            if (dbLength >0)
            {
                m_note.Checksum = CollectUtil.FileCheckSum(dbPath);                
                m_zip.AddFile(dbPath, ".");
                if (bUpdateSize)
                {
                    Note.Length = dbLength;
                    Note.DBSize = TranslateUtil.TranslateFileSize(dbLength, 2);
                }
                RuntimeLog.Instance.Log(LogStatus.Success, "Create database checksum: " + m_note.Checksum);
            }

            if (File.Exists(Config.Instance.ConfigPath))
            {
                m_zip.AddFile(Config.Instance.ConfigPath, ".");
            }

            string strlog1 = Path.Combine(DBPath, "service.log");
            if (File.Exists(strlog1))
            {
                m_zip.AddFile(strlog1, ".");
            }

            string strlog2 = Path.Combine(DBPath, "server_ui.log");
            if (File.Exists(strlog2))
            {
                m_zip.AddFile(strlog2, ".");
            }
        }

        /// <summary>
        /// Returns 0 when the file does not exist, and the caller treats that the same as an empty
        /// file.
        /// </summary>
        private long QueryFileSize(string csPath)
        {
            long dbLength = 0;
            FileInfo dbFile = new FileInfo(csPath);
            if(dbFile.Exists)
            {
                dbLength = dbFile.Length;
            }
            return dbLength;
        }

        protected override void AddFile()
        {
            // Unlike the full backup, only the latest clip database is archived, placed under
            // Clips in the zip.
            AddSettings(true);

            string dbPath = Path.Combine(Path.Combine(DBPath, "Clips"), "Latest.db");
            if (File.Exists(dbPath))
            {
                m_zip.AddFile(dbPath, "Clips");
            }
        }
    }
}
