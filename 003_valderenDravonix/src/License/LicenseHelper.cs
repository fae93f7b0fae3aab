using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace valderen.Dravonix.License
{
    /// <summary>
    /// Reads, writes and checks licences. Signatures are checked against the issuer's public key
    /// held below; a licence verifies only when it was signed with the matching private key.
    /// </summary>
    public static class LicenseHelper
    {
        /// <summary>
        /// A copy for display without the signature, so the open QueryLicenseActivateInfo call
        /// hands out no signed licence.
        /// </summary>
        public static LicenseUnit ConvertForDisplay(LicenseUnit unit)
        {
            LicenseUnit display = new LicenseUnit();
            if (unit != null)
            {
                display.LicenseID = unit.LicenseID;
                display.GUID = unit.GUID;
                display.PoNumber = unit.PoNumber;
                display.User = unit.User;
                display.CreateTime = unit.CreateTime;
                display.Count = unit.Count;
                display.Product = unit.Product;
                display.Note = unit.Note;
            }
            return display;
        }

        /// <summary>
        /// False for a null licence, a missing or bad signature, or any error.
        /// </summary>
        public static bool VerfiyLicense(LicenseUnit unit)
        {
            bool result = false;
            try
            {
                if (unit != null && !string.IsNullOrEmpty(unit.Verify))
                {
                    using (RSACryptoServiceProvider csp = CreatePublicVerifier())
                    {
                        byte[] bVerify = Convert.FromBase64String(unit.Verify);
                        result = csp.VerifyData(Encoding.UTF8.GetBytes(EncodeVerifyKey(unit)), "SHA256", bVerify);
                    }
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("License verify error,", ex);
            }
            return result;
        }

        /// <summary>
        /// Sets unit.Verify with the given private key; used by the issuing server.
        /// </summary>
        public static void SignLicense(LicenseUnit unit, RSACryptoServiceProvider sign)
        {
            byte[] result = sign.SignData(Encoding.UTF8.GetBytes(EncodeVerifyKey(unit)), "SHA256");
            unit.Verify = Convert.ToBase64String(result);
        }

        /// <summary>
        /// The signed fields; LicenseID and Note are not covered. CreateTime goes in as ticks, so a
        /// licence file must keep full tick precision.
        /// </summary>
        public static string EncodeVerifyKey(LicenseUnit unit)
        {
            return string.Format("{0}+g{1}-p{2}:{3}${4}#{5}",
                    unit.CreateTime.Ticks.ToString(), unit.GUID, unit.PoNumber, unit.User, unit.Count.ToString(), unit.Product);
        }

        public static string Serialize(LicenseUnit unit)
        {
            XmlSerializer xs = new XmlSerializer(typeof(LicenseUnit));
            StringWriter sw = new StringWriter();
            xs.Serialize(sw, unit);
            return sw.ToString();
        }

        public static LicenseUnit Deserialize(string csContent)
        {
            XmlSerializer xs = new XmlSerializer(typeof(LicenseUnit));
            return (LicenseUnit)xs.Deserialize(new StringReader(csContent));
        }

        /// <summary>
        /// The issuer's public key blob (the QueryPublicKey text of the issuing server, encrypted
        /// with CollectUtil.Encrypt). It is not part of this source, so FromXmlString fails and
        /// no licence verifies.
        /// </summary>
        public static RSACryptoServiceProvider CreatePublicVerifier()
        {
            RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
            string csPublicKey = "<ENCRYPTED_LICENSE_PUBLIC_KEY>";
            provider.FromXmlString(CollectUtil.Decrypt(csPublicKey));
            return provider;
        }
    }
}
