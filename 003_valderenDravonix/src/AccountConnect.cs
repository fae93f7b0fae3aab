/*
 * Runs both ends of a hybrid handshake: RSA carries a random AES key and IV from server to client,
 * and that AES key then encrypts login and session-check times. The client creates its key pair in
 * the constructor. The server's SetupConnect makes the server pair, loads the client's public key
 * and writes its own public key back into the KeyExchange; the client loads that key and
 * RequestLogin encrypts the password. DecodeLogin reverses this, and after a match
 * FinishAccountLogin wraps fresh AES material, which DecodeAccountResponse keeps only if the
 * encrypted login time decrypts correctly.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

using System.Security.Cryptography;
using System.Globalization;

using System.Security.Cryptography.X509Certificates;

namespace valderen.Dravonix
{
    [DataContract]
    public class KeyExchange
    {
        [DataMember]
        public string UserKey { get; set; }
        [DataMember]
        public string ServerPublicKey { get; set; }
        [DataMember]
        public string ClientPublicKey { get; set; }
    }

    public class AccountConnect
    {
        bool m_bClientSide;
        /// <summary>
        /// Checked by every AES method except DecodeAESPass; it is set only after a key and IV are
        /// in place.
        /// </summary>
        bool m_bAESReady = false;

        /// <summary>
        /// On the client this holds the client key pair, and on the server only the client's public
        /// key; m_serverRSA is the reverse.
        /// </summary>
        RSACryptoServiceProvider m_clientRSA = null;
        RSACryptoServiceProvider m_serverRSA = null;
        string m_publicKey = string.Empty;
        public string PublicKey { get { return (m_publicKey); } }
        string m_privateKey = string.Empty;

        AesCryptoServiceProvider m_aesEncrypt = new AesCryptoServiceProvider();
        public bool AESReady { get { return (m_bAESReady); } }

        public AccountConnect(bool bClient)
        {
            m_bClientSide = bClient;

            if(m_bClientSide)
            {
                m_clientRSA = new RSACryptoServiceProvider();
                m_publicKey = m_clientRSA.ToXmlString(false);
                m_privateKey = m_clientRSA.ToXmlString(true);
            }
        }

        public void SetupConnect(KeyExchange connect)
        {
            if(m_bClientSide)
            {
                m_serverRSA = new RSACryptoServiceProvider();
                m_serverRSA.FromXmlString(connect.ServerPublicKey);
            }
            else
            {
                m_serverRSA = new RSACryptoServiceProvider();
                m_publicKey = m_serverRSA.ToXmlString(false);
                m_privateKey = m_serverRSA.ToXmlString(true);
                m_clientRSA = new RSACryptoServiceProvider();
                m_clientRSA.FromXmlString(connect.ClientPublicKey);
                
                // Writing into the caller's object is how the server's public key reaches the
                // client.
                connect.ServerPublicKey = m_publicKey;
            }
        }

        /// <summary>
        /// The invariant culture gives both sides the same text for a DateTime, down to whole
        /// seconds; it returns an empty string before a key exists.
        /// </summary>
        string EncryptAESTime(DateTime time)
        {
            if (!m_bAESReady)
            {
                return (string.Empty);
            }
            ICryptoTransform ct = m_aesEncrypt.CreateEncryptor();
            byte[] data = Encoding.UTF8.GetBytes(time.ToString(CultureInfo.InvariantCulture));
            return (Convert.ToBase64String(ct.TransformFinalBlock(data, 0, data.Length)));
        }

        /// <summary>
        /// Compares the decrypted text with the time formatted the same way, so times equal to the
        /// second match. A wrong key or bad base64 can throw here without being caught.
        /// </summary>
        bool IsEqualTime(string csAES, DateTime time)
        {
            bool bEqual = false;
            if (!m_bAESReady)
            {
                return bEqual;
            }

            ICryptoTransform ct = m_aesEncrypt.CreateDecryptor();
            byte[] enc = Convert.FromBase64String(csAES);
            byte[] data = ct.TransformFinalBlock(enc, 0, enc.Length);
            string csData = Encoding.UTF8.GetString(data);
            string csTime = time.ToString(CultureInfo.InvariantCulture);

            bEqual = (csData.CompareTo(csTime) == 0);

            return bEqual;
        }
        
        public string EncodeAESPass(string csPass)
        {
            if (!m_bAESReady)
            {
                return (string.Empty);
            }
            ICryptoTransform ct = m_aesEncrypt.CreateEncryptor();
            byte[] data = CollectUtil.HashBinary(csPass);
            return (Convert.ToBase64String(ct.TransformFinalBlock(data, 0, data.Length)));
        }

        /// <summary>
        /// Has no ready check, and returns the decrypted bytes as base64 text.
        /// </summary>
        public string DecodeAESPass(string csEncPass)
        {
            ICryptoTransform ct = m_aesEncrypt.CreateDecryptor();
            byte[] enc = Convert.FromBase64String(csEncPass);
            return (Convert.ToBase64String(ct.TransformFinalBlock(enc, 0, enc.Length)));
        }

        /// <summary>
        /// login.Password must already be base64; false selects PKCS#1 v1.5 padding rather than
        /// OAEP. Without SetupConnect an empty login comes back.
        /// </summary>
        public AccountLogin RequestLogin(AccountLogin login)
        {
            AccountLogin outputLogin = new AccountLogin();
            if(m_serverRSA == null)
            {
                return outputLogin; 
            }
            outputLogin.UserKey = login.UserKey;
            byte[] pass = m_serverRSA.Encrypt(Convert.FromBase64String(login.Password), false);

            outputLogin.Password = System.Convert.ToBase64String(pass);
            return outputLogin;
        }

        public void DecodeAccountResponse(AccountLogin account)
        {
            if(m_clientRSA == null)
            {
                return;
            }

            // decode response
            if (account.Result == SystemCmdStatus.Success)
            {
                byte[] key = Convert.FromBase64String(account.RandomEncrypt.Key);
                byte[] iv = Convert.FromBase64String(account.RandomEncrypt.IV);

                m_aesEncrypt.Key = m_clientRSA.Decrypt(key, false);
                m_aesEncrypt.IV = m_clientRSA.Decrypt(iv, false);
                // The flag is raised first because IsEqualTime refuses to run without it, then
                // lowered again if the login time does not match.
                m_bAESReady = true;

                if (!IsEqualTime(account.EncryptTime, account.LoginTime))
                {
                    m_bAESReady = false;
                    return;
                }

                // Client clock at login; RequestSessionCheck uses it to convert to server time.
                account.LocalLoginTime = DateTime.UtcNow;
            }
        }

        public AccountSession RequestSessionCheck(AccountLogin login, bool bTestTimeout = false)
        {
            AccountSession session = new AccountSession();
            if (login.Result == SystemCmdStatus.Success)
            {
                session.UserKey = login.UserKey;
                // Expresses the check in server time: a server login at 12:00:00, a local login at
                // 09:00:10 and a local time now of 09:05:10 give a CheckTime of 12:05:00.
                session.CheckTime = login.LoginTime + (DateTime.UtcNow - login.LocalLoginTime);
                if (bTestTimeout) session.CheckTime = login.LoginTime + new TimeSpan(0, 15, 0); // add 15 minute for test
                session.EncryptTime = EncryptAESTime(session.CheckTime);
            }

            return session;
        }

        /// <summary>
        /// Mirror of RequestLogin; the result stays base64 so it matches the stored password form.
        /// </summary>
        public AccountLogin DecodeLogin(AccountLogin login)
        {
            AccountLogin requestPassword = new AccountLogin();
            if(m_serverRSA == null)
            {
                return requestPassword;
            }
            requestPassword.UserKey = login.UserKey;
            byte[] enc = System.Convert.FromBase64String(login.Password);
            requestPassword.Password = System.Convert.ToBase64String(m_serverRSA.Decrypt(enc, false));

            return requestPassword;
        }

        /// <summary>
        /// A random 256-bit key seeds PBKDF2 with 8 random salt bytes and 1000 iterations; the
        /// first 32 output bytes become the key and the next 16 the IV. It does nothing before
        /// SetupConnect has loaded the client key.
        /// </summary>
        void CreateRandomEncrypt()
        {
            if(m_clientRSA == null)
            {
                return;
            }

            m_aesEncrypt.BlockSize = 128;
            m_aesEncrypt.KeySize = 256;
            m_aesEncrypt.GenerateKey();

            const int saltSize = 8;
            var saltBytes = new byte[saltSize];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(saltBytes);
            }

            const int iterations = 1000;
            var pdb = new Rfc2898DeriveBytes(m_aesEncrypt.Key, saltBytes, iterations);
            m_aesEncrypt.Key = pdb.GetBytes(32);
            m_aesEncrypt.IV = pdb.GetBytes(16);
            m_bAESReady = true;
        }

        /// <summary>
        /// Runs only on a Success result. The key and IV are encrypted with the client's public
        /// key, and the login time with the new AES key, so the client can check that it unwrapped
        /// them.
        /// </summary>
        public void FinishAccountLogin(AccountLogin account)
        {
            if(m_clientRSA == null)
            {
                return;
            }

            if (account.Result == SystemCmdStatus.Success)
            {
                CreateRandomEncrypt();
                ServerEncrypt encrypt = new ServerEncrypt();
                encrypt.Key = Convert.ToBase64String(m_clientRSA.Encrypt(m_aesEncrypt.Key, false));
                encrypt.IV = Convert.ToBase64String(m_clientRSA.Encrypt(m_aesEncrypt.IV, false));

                account.RandomEncrypt = encrypt;
                account.EncryptTime = EncryptAESTime(account.LoginTime);
            }
        }

        public bool IsSessionValid(AccountSession session)
        {
            return (IsEqualTime(session.EncryptTime, session.CheckTime));
        }

        /// <summary>
        /// With both RSA objects null, DecodeLogin and FinishAccountLogin do nothing until
        /// SetupConnect runs again.
        /// </summary>
        public void ResetConnect()
        {
            m_bAESReady = false;
            m_serverRSA = null;
            m_clientRSA = null;
        }
    }
}
