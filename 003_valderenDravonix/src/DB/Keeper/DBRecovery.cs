/*
 * Restores a database folder from a backup archive. Setup opens the archive and loads the note. If
 * the note is valid, it extracts Dravonix.db to a temporary folder and compares its checksum with
 * the note, replacing the note with an invalid one on a mismatch. Execute then moves the current
 * RecoveryPath folder aside to a backup folder under CommonApplicationData and extracts the whole
 * archive into RecoveryPath. Afterwards it either deletes the backup on success or moves it back
 * through RevertRecovery on cancel or failure.
 */
using System;
using System.IO;

namespace valderen.Dravonix.DB.Keeper
{
    public class DBRecovery : DBKeeper
    {
        public string RecoveryPath { get; set; }
        /// <summary>
        /// A relative path joined to CommonApplicationData; it holds the previous database folder
        /// while an import runs.
        /// </summary>
        private const string m_backupPath = "valderen\\Dravonix_Import_backup";

        protected override void Setup(string csPath)
        {
            // Using read mode
            m_zip = Ionic.Zip.ZipFile.Read(csPath);
            // LoadNote replaces the default note from the base class with the one stored in the
            // archive comment, if there is one.
            LoadNote();
            if (m_note.IsValid())
            {
                CheckDBContent();
            }
        }

        /// <summary>
        /// Extract DB file and calculate checksum
        /// </summary>
        private void CheckDBContent()
        {
            /// Extract DB file to temporary folder.
            string folderName = Guid.NewGuid().ToString("N");
            // A new GUID folder name keeps each check's extraction apart from any other run.
            string extractPath = Path.Combine(Path.GetTempPath(), folderName);
            Directory.CreateDirectory(extractPath);

            /// Extract DB file and calculate checksum
            bool isValid = false;
            foreach (Ionic.Zip.ZipEntry entry in m_zip)
            {
                // Only an entry named exactly Dravonix.db at the archive root matches. A name such
                // as data/Dravonix.db does not match, so the file is missing and isValid stays
                // false.
                if (string.CompareOrdinal(entry.FileName, "Dravonix.db") == 0)
                {
                    entry.Extract(extractPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                    break;
                }
            }

            string dbFile = Path.Combine(extractPath, "Dravonix.db");
            if (File.Exists(dbFile) && string.CompareOrdinal(CollectUtil.FileCheckSum(dbFile), m_note.Checksum) == 0)
            {
                isValid = true;
                RuntimeLog.Instance.Log(LogStatus.Success, "Check import database content checksum ok.");
            }

            /// Delete all the content of the recovery folder.
            Directory.Delete(extractPath, true);
            // Replacing the note with a fresh one makes IsValid false, so Execute refuses the
            // import.
            if( !isValid )
            {
                RuntimeLog.Instance.Log(LogStatus.Critical, "Database checksum error, length: " + m_note.Length);
                m_note = new DBKeeperNote();
            }
        }

        protected override void Execute()
        {
            if (!m_note.IsValid())
            {
                RuntimeLog.Instance.Log(LogStatus.Critical, "Recovery database failed, size: " + m_note.DBSize);
                return;
            }

            if (string.IsNullOrEmpty(RecoveryPath))
            {
                RuntimeLog.Instance.Log(LogStatus.Critical, "Not assign recovery path.");
                return;
            }

            // -----------------------------------------------------------
            // Backup current database
            string backupFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), m_backupPath);
            string recoveryFolder = RecoveryPath;
            // The order matters. The old backup is removed so that Move can target its path, the
            // live folder is moved aside, and then an empty RecoveryPath is recreated for
            // extraction.
            if (Directory.Exists(backupFolder))
                Directory.Delete(backupFolder, true);
            if (Directory.Exists(recoveryFolder))
                Directory.Move(recoveryFolder, backupFolder);
            if (!Directory.Exists(recoveryFolder))
                Directory.CreateDirectory(recoveryFolder);
            // ------------------------------------------------------

            // New database file path. Replace current database.
            UpdateDBFileCount();
            try
            {
                // The trailing separator stops a sibling folder from passing the prefix test; for
                // example, root C:\data\ rejects C:\data2\x.db. An entry named ..\x.db resolves
                // outside the root and throws before anything is extracted.
                string rootPath = Path.GetFullPath(recoveryFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (Ionic.Zip.ZipEntry entry in m_zip)
                {
                    if (!Path.GetFullPath(Path.Combine(rootPath, entry.FileName)).StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("Invalid entry path in import archive.");
                }
                m_zip.ExtractAll(recoveryFolder, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
            }
            catch
            {
                // Restores the moved-aside folder, then rethrows so that Start records Result
                // Exception.
                RevertRecovery();
                throw;
            }

            // Canceled is checked only after extraction, so a cancel rolls back a finished import.
            if (Canceled)
            {
                RuntimeLog.Instance.Log(LogStatus.Success, "Cancel import db, start revert database, size: " + m_note.DBSize);
                RevertRecovery();
            }
            else if (m_note.IsValid())
            {
                // If all done, delete backup folder. If have exception, please to revert before.
                if (Directory.Exists(backupFolder))
                    Directory.Delete(backupFolder, true);

                Result = KeeperResult.Success;
                RuntimeLog.Instance.Log(LogStatus.Success, "Finish import db, size: " + m_note.DBSize);
            }
        }

        /// <summary>
        /// Check the backup database file, if exist, to revert database.
        /// </summary>
        private void RevertRecovery()
        {
            string backupFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), m_backupPath);
            // Failures while reverting are only logged. On the catch path in Execute, the
            // exception that propagates is therefore the extraction error.
            try
            {
                if (!string.IsNullOrEmpty(RecoveryPath))
                {
                    string recoveryFolder = RecoveryPath;
                    if (Directory.Exists(recoveryFolder))
                        Directory.Delete(recoveryFolder, true);

                    // If no backup folder exists, RecoveryPath stays deleted.
                    if( Directory.Exists( backupFolder ) )
                        Directory.Move(backupFolder, recoveryFolder);
                    RuntimeLog.Instance.Log(LogStatus.Success, "Finish revert db, size.");
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Revert database recovery error,", ex);
            }
        }
    }
}
