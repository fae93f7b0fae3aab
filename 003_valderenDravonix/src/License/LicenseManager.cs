using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using valderen.Dravonix.DB;

namespace valderen.Dravonix.License
{
    /// <summary>
    /// Issuing side (Config SignLicense): keeps the signed licences of the SignLicense table and
    /// the key pair that signs them. LastCheckID is the GUID of the licence last seen by
    /// CheckAlive, which CheckLicenseTask reports to the support site.
    /// </summary>
    public class LicenseManager
    {
        private static readonly object _accessKey = new object();
        private static LicenseManager instance = null;

        private DBAccess m_dbAccess;
        private List<LicenseUnit> m_vLicense = new List<LicenseUnit>();
        private RSACryptoServiceProvider m_signKey;

        private LicenseManager()
        {
            LastCheckID = string.Empty;
        }

        public static LicenseManager Instance
        {
            get
            {
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new LicenseManager();
                    }
                    return instance;
                }
            }
        }

        public string LastCheckID { get; set; }

        private string KeyFilePath
        {
            get
            {
                return Path.Combine(CollectUtil.GetDataFolder(), "license.key");
            }
        }

        public void Initial(DBAccess db)
        {
            m_dbAccess = db;
        }

        /// <summary>
        /// Loads the issued licences and the key pair; the first load creates the key pair.
        /// </summary>
        public void LoadData()
        {
            lock (_accessKey)
            {
                m_vLicense = m_dbAccess.QueryAllSignLicense();
                try
                {
                    if (File.Exists(KeyFilePath))
                    {
                        m_signKey = new RSACryptoServiceProvider();
                        m_signKey.FromXmlString(CollectUtil.Decrypt(File.ReadAllText(KeyFilePath)));
                    }
                }
                catch (Exception ex)
                {
                    RuntimeLog.Instance.Exception("Load license key error,", ex);
                    m_signKey = null;
                }
            }
            if (m_signKey == null)
            {
                ResetKeyPair();
            }
        }

        /// <summary>
        /// A new key pair; licences signed before no longer verify against QueryPublicKey.
        /// </summary>
        public void ResetKeyPair()
        {
            lock (_accessKey)
            {
                m_signKey = new RSACryptoServiceProvider();
                File.WriteAllText(KeyFilePath, CollectUtil.Encrypt(m_signKey.ToXmlString(true)));
                RuntimeLog.Instance.Log(LogStatus.Success, "Create new license key pair.");
            }
        }

        public string QueryPublicKey()
        {
            lock (_accessKey)
            {
                if (m_signKey == null)
                {
                    return string.Empty;
                }
                return m_signKey.ToXmlString(false);
            }
        }

        public List<LicenseUnit> GetAllLicense()
        {
            lock (_accessKey)
            {
                return new List<LicenseUnit>(m_vLicense);
            }
        }

        /// <summary>
        /// An unknown Id gives an empty licence.
        /// </summary>
        public LicenseUnit GetLicense(int Id)
        {
            lock (_accessKey)
            {
                foreach (LicenseUnit unit in m_vLicense)
                {
                    if (unit.LicenseID == Id)
                    {
                        return unit;
                    }
                }
                return new LicenseUnit();
            }
        }

        /// <summary>
        /// The .lic file text of a licence; empty for an unknown GUID.
        /// </summary>
        public string GetLicenseContent(string GUID)
        {
            lock (_accessKey)
            {
                foreach (LicenseUnit unit in m_vLicense)
                {
                    if (!string.IsNullOrEmpty(GUID) && string.CompareOrdinal(unit.GUID, GUID) == 0)
                    {
                        return LicenseHelper.Serialize(unit);
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Issues a licence: a new Id, GUID and create time, signed with the key pair.
        /// </summary>
        public LicenseUnit AddLicense(LicenseUnit unit)
        {
            lock (_accessKey)
            {
                int lastID = 0;
                foreach (LicenseUnit item in m_vLicense)
                {
                    if (item.LicenseID > lastID)
                    {
                        lastID = item.LicenseID;
                    }
                }
                unit.LicenseID = lastID + 1;
                unit.GUID = Guid.NewGuid().ToString();
                unit.CreateTime = DateTime.UtcNow;
                LicenseHelper.SignLicense(unit, m_signKey);

                m_dbAccess.InsertLicense(unit);
                m_vLicense.Add(unit);
                RuntimeLog.Instance.Log(LogStatus.Success, "Add license, PO: " + unit.PoNumber);
                return unit;
            }
        }

        /// <summary>
        /// Changes the order fields of an issued licence and signs it again; an unknown Id changes
        /// nothing and gives an empty licence.
        /// </summary>
        public LicenseUnit UpdateLicense(LicenseUnit unit)
        {
            lock (_accessKey)
            {
                foreach (LicenseUnit item in m_vLicense)
                {
                    if (item.LicenseID == unit.LicenseID)
                    {
                        item.PoNumber = unit.PoNumber;
                        item.User = unit.User;
                        item.Count = unit.Count;
                        item.Product = unit.Product;
                        item.Note = unit.Note;
                        LicenseHelper.SignLicense(item, m_signKey);

                        m_dbAccess.UpdateLicense(item);
                        return item;
                    }
                }
                return new LicenseUnit();
            }
        }

        /// <summary>
        /// Returns the issued licence of the same GUID and records that GUID as LastCheckID; an
        /// unknown GUID gives an empty licence.
        /// </summary>
        public LicenseUnit CheckAlive(LicenseUnit unit)
        {
            lock (_accessKey)
            {
                foreach (LicenseUnit item in m_vLicense)
                {
                    if (!string.IsNullOrEmpty(unit.GUID) && string.CompareOrdinal(item.GUID, unit.GUID) == 0)
                    {
                        LastCheckID = item.GUID;
                        return item;
                    }
                }
                return new LicenseUnit();
            }
        }
    }
}
