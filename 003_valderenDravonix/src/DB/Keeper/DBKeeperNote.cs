/*
 * Describes a backup archive: its type, creation time, size text and the checksum of the database
 * file. XmlSerializer, which DBKeeper uses, ignores the DataContract attributes and writes these
 * public read/write properties. A freshly built note fails IsValid because DBSize and Checksum
 * start empty, and IsValid also rejects a Type of Default.
 */
using System;

namespace valderen.Dravonix.DB.Keeper
{
    [System.Runtime.Serialization.DataContract]
    public class DBKeeperNote
    {
        [System.Runtime.Serialization.DataMember]
        public int Version  { get; set; }

        [System.Runtime.Serialization.DataMember]
        public KeeperType Type { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime Date { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string UserNote { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string DBSize { get; set; }

        [System.Runtime.Serialization.DataMember]
        public long Length { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Checksum { get; set; }
        
        public DBKeeperNote()
        {
            Version = 1;
            // Date is set in UTC here; deserializing a stored note replaces it with the saved
            // value.
            Date = DateTime.UtcNow;
            UserNote = string.Empty;
            DBSize = string.Empty;
            Checksum = string.Empty;
        }

        /// <summary>
        /// Check this note is valid
        /// </summary>
        public bool IsValid()
        {
            if (Type != KeeperType.Default &&
                !string.IsNullOrEmpty(DBSize) &&
                !string.IsNullOrEmpty(Checksum))
            {
                return true;
            }
            return false;
        }
    }
}
