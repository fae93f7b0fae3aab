/*
 * Base class of the database backup and recovery jobs, holding a zip archive, a note describing it
 * and the outcome. Callers run Initial, which calls the subclass Setup, and then Start, which
 * calls Execute. Both turn any exception into Result Exception, with the message in
 * ResponseMessage, instead of throwing. The note travels inside the archive as its comment:
 * SaveNote writes it and LoadNote reads it back. Dispose releases the archive and clears the note.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Threading;

namespace valderen.Dravonix.DB.Keeper
{
    public class DBKeeper : IDisposable
    {
        protected DBKeeperNote m_note = new DBKeeperNote();
        protected Ionic.Zip.ZipFile m_zip = new Ionic.Zip.ZipFile();

        public DBKeeperNote Note { get { return m_note; } }
        public KeeperResult Result { get; set; }
        public Ionic.Zip.ZipFile ZipCore { get { return m_zip; }}
        protected int m_dbFileCount;
        
        /// <summary>
        /// Total DB file counts
        /// </summary>
        public int DBFileCount { get { return m_dbFileCount; } }

        public bool Canceled { get; set;}

        public string ResponseMessage { get; set; }

        public DBKeeper()
        {
            ResponseMessage = string.Empty;
        }

        protected virtual void Setup(string csPath)
        {
        }

        public void Initial(string csPath)
        {
            try
            {
                Setup(csPath);
            }
            catch(Exception ex)
            {
                RuntimeLog.Instance.Exception("DB Initial error,", ex);
                Result = KeeperResult.Exception;
                ResponseMessage = ex.Message;
            }
        }

        protected virtual void Execute()
        {
        }

        /// <summary>
        /// Support cancel
        /// </summary>
        public void Start()
        {
            try
            {
                // Start
                DateTime begin = DateTime.UtcNow;
                Execute();

                //-------------------------------------------------
                // Wait for duration at least 3 seconds for client
                // progress bar waiting.
                DateTime end = DateTime.UtcNow;
                // Pads Start to at least three seconds. An Execute of 1.2 s leads to a 1.8 s
                // sleep; one of 4 s gives a negative span and no sleep. The logged duration covers
                // Execute only.
                TimeSpan duration = new TimeSpan(0, 0, 3) - (end - begin);
                if (duration.Ticks > 0)
                    Thread.Sleep(duration);
                RuntimeLog.Instance.Log(LogStatus.Success,
                    string.Format( "DBKeeper type: {0}, duration: {1}.", Note.Type.ToString(), (end - begin).ToString()) );
                //-------------------------------------------------
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("DB Keeper Start error,", ex);
                Result = KeeperResult.Exception;
                ResponseMessage = ex.Message;
            }
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            // A second call to Dispose returns here. After the first call, m_note is null, so Note
            // returns null.
            if (IsDisposed)
                return;

            lock (this)
            {
                RuntimeLog.Instance.Log(LogStatus.Success,
                    string.Format("Release database keeper, size: {0}, type: {1}.", m_note.DBSize, m_note.Type.ToString()) );
                IsDisposed = true;

                m_zip.Dispose();
                m_note = null;
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Load note record
        /// </summary>
        protected void LoadNote()
        {
            if (!string.IsNullOrEmpty(m_zip.Comment))
            {
                // The comment holds Base64 of UTF-16 XML, the reverse of the encoding in SaveNote.
                // An empty comment leaves the current note in place.
                byte[] binXML = Convert.FromBase64String(m_zip.Comment);
                StringReader sr = new StringReader(System.Text.Encoding.Unicode.GetString(binXML));
                XmlSerializer xser = new XmlSerializer(typeof(DBKeeperNote));
                m_note = (DBKeeperNote)xser.Deserialize(sr);
            }
        }

        /// <summary>
        /// Serialize note 
        /// </summary>
        protected void SaveNote()
        {
            // An invalid note is not written, so any existing comment stays unchanged.
            if (m_note.IsValid())
            {
                XmlSerializer xser = new XmlSerializer(typeof(DBKeeperNote));
                StringWriter sw = new StringWriter();
                xser.Serialize(sw, m_note);
                byte[] txt = System.Text.Encoding.Unicode.GetBytes(sw.ToString());
                m_zip.Comment = Convert.ToBase64String(txt);
            }
        }

        /// <summary>
        /// Update count of DB file
        /// </summary>
        protected void UpdateDBFileCount()
        {
            // Counts entries whose name contains .db anywhere, so Dravonix.db and a name like
            // Dravonix.db-journal both count. The count is not reset first, so each call adds to
            // the previous total.
            foreach( Ionic.Zip.ZipEntry entry in m_zip)
            {
                if (entry.FileName.Contains(".db"))
                    m_dbFileCount++;
            }
        }
        
    }
}
