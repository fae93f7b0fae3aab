/*
 * Builds a full backup from the database, config file and logs plus the whole Clips folder, stored
 * without compression.
 */
using Ionic.Zlib;
using Newtonsoft.Json;
using System.IO;

namespace valderen.Dravonix.DB.Keeper
{
    public class DBBackupFull : DBBackupSettings
    {
        public DBBackupFull(DBKeeperNote note, string source) : base(note,source)
        {
        }

        protected override void AddFile()
        {
            SetCompressLevel(CompressionLevel.None);

            // Passing false leaves the note's size fields unset.
            AddSettings(false);
            string clipPath = Path.Combine(DBPath, "Clips");
            if (Directory.Exists(clipPath))
            {
                m_zip.AddDirectory(clipPath, "Clips");
            }
        }
    }
}
