/*
 * Builds a backup archive. Setup records the output path and applies zip options; Execute then
 * fills the archive through the AddFile hook, counts its database entries, stores the note as the
 * archive comment and writes the file.
 */
namespace valderen.Dravonix.DB.Keeper
{
    public class DBBackup : DBKeeper
    {
        public string DBPath { get; set; }

        protected string m_csPath = string.Empty;

        public DBBackup(DBKeeperNote note, string source)
            : base()
        {
            m_note = note;
            DBPath = source;
        }

        protected override void Setup(string csPath)
        {
            m_csPath = csPath;
            CollectUtil.SetupZipOption(m_zip);
        }

        protected void SetCompressLevel( Ionic.Zlib.CompressionLevel level )
        {
            m_zip.CompressionLevel = level;
            RuntimeLog.Instance.Log(LogStatus.Success, "Compress database with level: " + level.ToString());
        }

        /// <summary>
        /// Empty here; a subclass adds its entries to m_zip before they are counted and saved.
        /// </summary>
        protected virtual void AddFile()
        {
        }

        protected override void Execute()
        {
            AddFile();
            UpdateDBFileCount();
            SaveNote();
            // SaveNote runs before Save so that the comment is part of the written file. The zip
            // is saved even when canceled. Result becomes Success only if the note is valid;
            // otherwise it keeps its previous value.
            m_zip.Save(m_csPath);
            if (Canceled)
            {
                Result = KeeperResult.Canceled;
                RuntimeLog.Instance.Log(LogStatus.Success, "Finish cancel export db, size: " + m_note.DBSize);
            }
            else if (m_note.IsValid())
            {
                Result = KeeperResult.Success;
                RuntimeLog.Instance.Log(LogStatus.Success, "Finish export db, size: " + m_note.DBSize);
            }
        }
    }
}
