/*
 * Protects warranty data exchanged with an upload service through an account key file.
 * WarrantyUserKey is signed with an RSA private key on Export and checked on Import against a
 * public key embedded in the class, with each stage also passing through CollectUtil encryption.
 * WarrantyUploadData derives a per-upload pass from the sender's email, the key's Org and a random
 * GUID. It seals that pass with the embedded RSA public key in Verify and encrypts the content
 * with it, so only a holder of the matching private key can recover and check the pass in
 * GetContent.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;


namespace valderen.Dravonix.Model
{
    public class WarrantyUploadData
    {
        public string Key { set; get; }

        public string Pair { set; get; }

        public string Content { set; get; }

        public string Verify { set; get; }


        /// <summary>
        /// Key is a fresh encrypted GUID for each instance; Pair stays null when no email is given.
        /// </summary>
        public WarrantyUploadData(string csEmail)
        {
            Key = CollectUtil.Encrypt(System.Guid.NewGuid().ToString());
            if (!string.IsNullOrEmpty(csEmail))
            {
                Pair = CollectUtil.Encrypt(csEmail);
            }
  
            Verify = string.Empty;
        }


        public void SetContent(WarrantyUserKey key, string csContent)
        {            
            string csKey = CollectUtil.Decrypt(Key);
            // SetContent and GetContent must derive the same pass, so both need the same decrypted
            // email, the same Org on the key and the same Key.
            string csUploadPass = key.CreateUploadPass(CollectUtil.Decrypt(Pair), csKey);

            // Passing false selects PKCS#1 v1.5 padding rather than OAEP; GetContent decrypts with
            // the same setting. The bytes encrypted are the decoded base64 pass.
            byte[] result = CreatePublicVerifier().Encrypt(System.Convert.FromBase64String(csUploadPass), false);
            Verify = System.Convert.ToBase64String(result);

            // The pass and the decrypted Key are both handed to CollectUtil.Encrypt along with the
            // content.
            Content = CollectUtil.Encrypt(csContent, csUploadPass, csKey, true);
        }

        public string GetContent(WarrantyUserKey key, RSACryptoServiceProvider sign)
        {
            byte[] inData = System.Convert.FromBase64String(Verify);
            // Only the private key matching the embedded public key can decrypt Verify. The
            // recovered bytes are re-encoded to base64 so they can be compared with the recomputed
            // pass.
            string csVerify = System.Convert.ToBase64String(sign.Decrypt(inData, false));
            string csKey = CollectUtil.Decrypt(Key);
            string csUploadPass = key.CreateUploadPass(CollectUtil.Decrypt(Pair), csKey);

            // A mismatch returns an empty string instead of content. A decryption failure throws,
            // since nothing in this method catches it.
            if ( string.CompareOrdinal(csUploadPass, csVerify)  != 0 )
            {
                return string.Empty;
            }

            return CollectUtil.Decrypt(Content, csVerify, csKey, true);
        }

        public static RSACryptoServiceProvider CreatePublicVerifier()
        {
            RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
            string csPublicKey = "bNlQeR2fXYfme4yd/1FH+Y1bIefcUDpfW2CqafknZUqfbRPVQ/yYb8uqEVovZuYaOLVS2D4VppuyA/1trDSgizWwyPTA6QnBe0fQ93DfEFGsChVijsnF/UGY3yKgglqvPa912/YNYJRNfuGhobC+D46xIDHE9nUnDazSGjzPa7puxvkV5FCelUHXS9GKPHrQbJkzj1AlfxKDdSaShhaUmSFReMR4aXavkdmHGAs2456iFU96amui5OdAQkjFpAwU7TOjkyYZH90wbv3zX5XMCns6yN91nJbiBpGKbtRA1mLu69VFAt+MOQJPrl8nli2ibA4Kz5NAS877ABwBubo73Bq0ETQ4+F+A4JEdFLu5GMkU8GE0vypJUwRs2yqMNqYPN83SGNFnW2dKMZ6MGO9VLHE4A59bPEVkBVFeZDoOYKEqMkH9TkTvJGCVhBf4dOlShNYauERXNUXetWiv9sXCIni+dVjvzVKRzYJJ6sVEJSz5gIYoeCXivAN7pb18dCCMSDztaJJtbUyZPj4ad+mCUBY6R0OwIy0W2J5UjA6udWBGy68bDCEDw9umNsjoWSNR6zUWKWDQlFld9vkhWb2aXIKwJmMTBOGm1xuKB0aq2yTR4Swz1Ts5kpjkr0qxqTjIzrmzdZz79/f4ImCHtVptBg==";
            // The embedded string is decrypted by CollectUtil and loaded as an RSA key in XML
            // form; each class carries its own string.
            provider.FromXmlString(CollectUtil.Decrypt(csPublicKey));
            return provider;
        }

    }



    /// <summary>
    /// Key of warranty upload account
    /// </summary>   
    public class WarrantyUserKey
    {
        public string KeyId { set; get; }

        public string UserId { set; get; }

        public string Email { set; get; }

        public string Org { set; get; }

        public string Verify { set; get; }

        public string BaseUrl { set; get; }

        /// <summary>
        /// webservice path below the base url
        /// </summary>
        public string ApiPath { set; get; }
        
        public DateTime CreateTime { set; get; }

        public WarrantyUserKey()
        {
            // New keys get a fresh id and UTC creation time. XmlSerializer calls this constructor
            // and then overwrites the properties present in the file.
            KeyId = System.Guid.NewGuid().ToString();
            CreateTime = System.DateTime.UtcNow;

            UserId = string.Empty;
            Email = string.Empty;
            Org = string.Empty;
            Verify = string.Empty;
            BaseUrl = string.Empty;
            // Default relative path; BaseUrl starts empty.
            ApiPath = "api/warranty/upload" ;
        }

        public string CreateUploadPass(string csEmail, string csId)
        {
            // Email, Org and id are joined around fixed separators, then hashed and
            // base64-encoded. SetContent relies on the base64 form when it decodes the result.
            string csPass = string.Format("{0}!valderen{1}+={2}", csEmail, Org, csId);
            return System.Convert.ToBase64String(CollectUtil.HashBinary(csPass));
        }


        public static string Export(WarrantyUserKey input, RSACryptoServiceProvider sign)
        {
            string csResult = string.Empty;

            try
            {
                // SHA256 signature over EncodeVerifyKey, computed with the caller's RSA key, which
                // must hold a private key for SignData to succeed.
                byte[] result = sign.SignData(System.Text.Encoding.UTF8.GetBytes(EncodeVerifyKey(input)), "SHA256");           
                  
                // Verify is written into input itself, so the caller's object keeps the new
                // signature.
                input.Verify = System.Convert.ToBase64String(result);   

                XmlSerializer xs = new XmlSerializer(typeof(WarrantyUserKey));
                StringWriter sw = new StringWriter();
                xs.Serialize(sw, input);
                // Any failure in signing, serializing or encrypting is logged and yields an empty
                // string.
                csResult = CollectUtil.Encrypt(sw.ToString());
            }
            catch(Exception ex)
            {
                RuntimeLog.Instance.Exception("Export WarrantyUserKey error,", ex);
            }

            return csResult;
        }


        public static WarrantyUserKey Import(string csContent)
        {
            WarrantyUserKey wUnit = null;

            try
            {
                // Null or empty input returns null without logging.
                if (!string.IsNullOrEmpty(csContent))
                {
                    StringReader rdr = new StringReader(CollectUtil.Decrypt(csContent));
                    XmlSerializer xs = new XmlSerializer(typeof(WarrantyUserKey));
                    WarrantyUserKey unit = (WarrantyUserKey)xs.Deserialize(rdr);
                    if (unit != null)
                    {
                        RSACryptoServiceProvider csp = CreatePublicVerifier();
                        byte[] bVerify = System.Convert.FromBase64String(unit.Verify);

                        // Verification uses this class's embedded public key, so only keys signed
                        // by the matching private key pass.
                        if (csp.VerifyData(System.Text.Encoding.UTF8.GetBytes(EncodeVerifyKey(unit)), "SHA256", bVerify))
                        {
                            wUnit = unit;
                            RuntimeLog.Instance.Log(LogStatus.Success, "Finish import warranty user key file, org: " + wUnit.Org);
                        }
                        else
                        {
                            RuntimeLog.Instance.Log(LogStatus.Critical, "Error decode warranty user key file, org: " + unit.Org);
                        }
                    }
                    else
                    {
                        RuntimeLog.Instance.Log(LogStatus.Critical, "Warranty user key format error");
                    }
                    
  
                }       
            }
            catch(Exception ex)
            {
                // Decryption, XML and base64 errors all land here and give null.
                RuntimeLog.Instance.Exception("Load WarrantyUserKey error,", ex);
                wUnit = null;
            }

            return wUnit;
        }

        public static string EncodeVerifyKey(WarrantyUserKey unit)
        {
            // The signed string covers CreateTime ticks, UserId, Email, Org and KeyId in that
            // order. Changing any of these fields or this format breaks verification of every key
            // already exported.
            return string.Format("{0}+g{1}-c{2}:{3}${4}", 
                    unit.CreateTime.Ticks.ToString(), unit.UserId, unit.Email, unit.Org, unit.KeyId);
        }



        public static RSACryptoServiceProvider CreatePublicVerifier()
        {
            RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
            string csPublicKey = "bNlQeR2fXYfme4yd/1FH+Y1bIefcUDpfW2CqafknZUov7ItJBAf+l21QqdY3QYKaiBKE5ADCNt3IjwWNt+P3Ver6JgKlSvhGV1ZugDZlL7q4aCJuRoyOtJoMmzI+R3EkcFqP1kZrHJXfwxSBSD9qNncQgP9IVTEaBpGToP8pK2qoaZu2KF9tSbjlkDj+Wo6Iw4g39RJMvWdxtxDhSiKtbxdJ7tH5XpCqzTj/q7+TCaX0wsz8itJichtCCdOPkeBZjhJ4YZEdeC0gkLcrO5qyKEHtFwySDqzCh5bK0IMzgGK5iEGW6M6OJRnwzYgwDQp6vBuZ/OmdDx6WLq5nYDSy+qgqQUCGhGDmDL+C2fj60hrYbGw4oqOsTenbcaAiqT+y2lemvJNi8tE3ZjzjT0uGcF9eAZ1j2G+lAl6veG3+2E6M3529ejfvhM82I+FN4rwwP6mpH51XnE+ASjsDp93ZacOgBk4tMCWZ4pcdC1T2dcaFGlrpVElCkGjyf4N+E4paWd1ZwfkynD6SJskdKgB9aLg3TExhZ4FC1D5Cn08+qPQNW+YOPuU9Ge/b3sgE+i2hcB1V0MnCKJK+Szueu8bB3octJ+8zARP4C8xQUjzutS+JePU9JEv5GYpbnvwmOmcf77hkfNekxcNayiwxvIi4lw==";
            provider.FromXmlString(CollectUtil.Decrypt(csPublicKey));
            return provider;
        }

    }
}
