/*
 * Signs and checks per-export-type content hashes with an RSA key. A pool gets a UTC time and a
 * random key ID when it is created, and Initial loads the decrypted key. AddEntry signs a string
 * that binds the hash to the type, time and ID. Verify rebuilds that string and checks it against
 * the stored signature.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace valderen.Dravonix.Export
{
    public class ExportSignEntry
    {
        public ExportDataType Type { get; set; }

        public string SignValue { get; set; }

        public ExportSignEntry()
        {
            this.SignValue = string.Empty;
        }
    }

    public class ExportSignPool
    {
        private RSACryptoServiceProvider m_rsaVerify = new RSACryptoServiceProvider();

        public DateTime ExportTime { get; set; }

        public string ExportKeyId { get; set; }

        public List<ExportSignEntry> SignList { get; set; }

        public ExportSignPool()
        {
            this.SignList = new List<ExportSignEntry>();
            this.ExportTime = DateTime.UtcNow;
            this.ExportKeyId = Guid.NewGuid().ToString("N");
        }

        public void Initial()
        {
            string privateKey = "<ENCRYPTED_RSA_SIGNING_KEY>";
            this.m_rsaVerify.FromXmlString(CollectUtil.Decrypt(privateKey, null, null, false));
        }

        public void AddEntry(ExportDataType type, string csHash)
        {
            var signData = Convert.ToBase64String(this.m_rsaVerify.SignData(Encoding.UTF8.GetBytes(EncodeVerifyKey(type, csHash)), "SHA256"));
            var item = new ExportSignEntry()
            {
                Type = type,
                SignValue = signData
            };

            this.SignList.Add(item);
        }

        private string EncodeVerifyKey(ExportDataType type, string csHash)
        {
            // Example: ticks 100, type 3, hash ab and key ID k give 100;3*ab>k, so changing
            // ExportTime or ExportKeyId after signing makes Verify fail.
            return string.Format("{0};{1}*{2}>{3}", this.ExportTime.Ticks.ToString(), (int)type, csHash, this.ExportKeyId);
        }

        public bool Verify(ExportDataType type, string csHash)
        {
            bool result = false;
            try
            {
                foreach (ExportSignEntry item in this.SignList)
                {
                    // Only the first entry of the requested type is checked; with no such entry,
                    // an empty hash or an empty signature, the result stays false.
                    if (item.Type == type && !string.IsNullOrEmpty(csHash) && !string.IsNullOrEmpty(item.SignValue))
                    {
                        byte[] rgbSignature = Convert.FromBase64String(item.SignValue);
                        result = this.m_rsaVerify.VerifyData(Encoding.UTF8.GetBytes(EncodeVerifyKey(type, csHash)), "SHA256", rgbSignature);
                        break;
                    }
                }
            }catch (Exception ex)
            {
                // A malformed Base64 signature or a crypto failure is logged and reported as
                // false.
                RuntimeLog.Instance.Exception("License verify error,", ex);
            }

            return result;
        }
    }
}
