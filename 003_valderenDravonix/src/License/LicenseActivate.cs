using System;

namespace valderen.Dravonix.License
{
    /// <summary>
    /// One applied licence as stored in the LicenseActivate table: LicenseContent is the licence
    /// XML, SignMessage its signature and Verify a hash of the record.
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

        public LicenseActivate(LicenseUnit unit, DateTime activateTime)
            : this()
        {
            Unit = unit;
            ActivateTime = activateTime;
            LicenseContent = LicenseHelper.Serialize(unit);
            SignMessage = unit.Verify;
            Verify = CreateVerify();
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
        /// The record is unchanged since it was stored and its licence carries SignMessage.
        /// </summary>
        public bool CheckVerify()
        {
            return string.CompareOrdinal(Verify, CreateVerify()) == 0
                && string.CompareOrdinal(SignMessage, Unit.Verify) == 0;
        }

        private string CreateVerify()
        {
            return CollectUtil.HashEncrypt(string.Format("{0}*{1}", ActivateTime.Ticks.ToString(), LicenseContent));
        }
    }
}
