using System;
using System.IO;
using System.Xml.Serialization;

namespace valderen.Dravonix.License
{
    /// <summary>
    /// One applied licence as stored in the LicenseActivate table: LicenseContent is the licence
    /// XML, SignMessage its signature and Verify ties the record to this database.
    /// </summary>
    public class LicenseActivate
    {
        public int ActivateID { get; set; }
        public DateTime ActivateTime { get; set; }
        public string LicenseContent { get; set; }
        public string SignMessage { get; set; }
        public string Verify { get; set; }

        /// <summary>
        /// The licence read from LicenseContent by LoadLicense; empty when it does not parse.
        /// </summary>
        public LicenseUnit Unit { get; set; }

        public LicenseActivate()
        {
            LicenseContent = string.Empty;
            SignMessage = string.Empty;
            Verify = string.Empty;
            Unit = new LicenseUnit();
        }

        public LicenseActivate(LicenseUnit unit, DateTime activateTime, string csDBGuid)
            : this()
        {
            Unit = unit;
            ActivateTime = activateTime;
            LicenseContent = LicenseHelper.Serialize(unit);
            SignMessage = unit.Verify;
            Verify = CreateVerify(csDBGuid);
        }

        public void LoadLicense()
        {
            try
            {
                Unit = LicenseHelper.Deserialize(LicenseContent);
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Load activate license error,", ex);
                Unit = new LicenseUnit();
            }
        }

        /// <summary>
        /// The record belongs to the database of this GUID and its licence carries SignMessage.
        /// </summary>
        public bool CheckVerify(string csDBGuid)
        {
            return string.CompareOrdinal(Verify, CreateVerify(csDBGuid)) == 0
                && string.CompareOrdinal(SignMessage, Unit.Verify) == 0;
        }

        private string CreateVerify(string csDBGuid)
        {
            return CollectUtil.HashEncrypt(string.Format("{0}*{1}>{2}", ActivateTime.Ticks.ToString(), csDBGuid, LicenseContent));
        }
    }
}
