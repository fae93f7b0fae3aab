using System;
using System.Management;
using valderen.Dravonix;

namespace CollectPipe
{
    /// <summary>
    /// An installed ValderenIO driver release that an older client no longer goes with; found in
    /// the installed products by name and version.
    /// </summary>
    public class ValderenIOExpiredMSI
    {
        private const string m_programTitle = "ValderenIO";
        private string m_csVersion;

        public ValderenIOExpiredMSI(ValderenIOMsi msi)
        {
            // V1_25_0702 -> 1.25.0702
            m_csVersion = msi.ToString().Substring(1).Replace('_', '.');
        }

        public bool CheckInstalled()
        {
            return !string.IsNullOrEmpty(GetProductCode());
        }

        /// <summary>
        /// The product code GUID of that release, or empty when it is not installed.
        /// </summary>
        public string GetProductCode()
        {
            string productCode = string.Empty;
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(string.Format(
                    "SELECT * FROM Win32_Product WHERE Name='{0}' AND Version='{1}'", m_programTitle, m_csVersion));
                foreach (ManagementObject mo in searcher.Get())
                {
                    if (mo.Properties["IdentifyingNumber"] != null && mo.Properties["IdentifyingNumber"].Value != null)
                    {
                        productCode = mo.Properties["IdentifyingNumber"].Value.ToString();
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Search ValderenIO product code error,", e);
            }
            return productCode;
        }
    }
}
