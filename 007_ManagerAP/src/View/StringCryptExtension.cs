using valderen.Dravonix;

namespace ManagerAP.View
{
    /// <summary>
    /// Encrypt/Decrypt on a string with the defaults of CollectUtil, which the server uses to read
    /// the stored SMTP account and password back.
    /// </summary>
    public static class StringCryptExtension
    {
        public static string Encrypt(this string clearText)
        {
            return CollectUtil.Encrypt(clearText);
        }

        public static string Decrypt(this string cipherText)
        {
            return CollectUtil.Decrypt(cipherText);
        }
    }
}
