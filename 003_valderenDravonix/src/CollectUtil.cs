/*
 * Static helpers used across the client: AES text encryption with optional zip compression,
 * SHA-256 hashing, WCF binding setup, data-folder paths and permissions, lookups of the staged
 * upgrade file, battery serial checks, and mapping of BIOS, EC and serial strings to platform and
 * spec enums. Encrypt and Decrypt mirror each other and must be called with the same password,
 * salt and compress flag. When compress is set they go through ZipArray and UnZipArray, which
 * share one fixed entry name. IsBatterySNValid relies on ConvertBatterySpec to choose which of the
 * private layout checks applies. The class holds no fields of its own; calls share only the data
 * folder on disk and the singleton managers they call into.
 */
namespace valderen.Dravonix
{
    using Ionic.Zip;
    using LanguagePack;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Security.AccessControl;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.Text;

    public static class CollectUtil
    {
        /// <summary>
        /// Sets status only for the two special capacity readings: 100 gives FullCharge and -1
        /// gives NoBattery. Any other value leaves the caller's status as it was, which is why
        /// status is passed by ref rather than returned.
        /// </summary>
        public static void CheckAdaptorStatus(ref AdaptorStatus status, int capacity)
        {
            if (capacity == 100)
            {
                status = AdaptorStatus.FullCharge;
                return;
            }
            if (capacity == -1)
            {
                status = AdaptorStatus.NoBattery;
            }
        }

        /// <summary>
        /// Hashes the text with SHA-256, turns the 32 hash bytes into Base64 and encrypts that with
        /// the default password and salt, without compression. Key and IV come only from those
        /// defaults, so the same clear text always yields the same output string and stored values
        /// can be compared without decrypting.
        /// </summary>
        public static string HashEncrypt(string clearText)
        {
            return Encrypt(Convert.ToBase64String(HashBinary(clearText)), null, null, false);
        }

        /// <summary>
        /// Computes SHA-256 over the UTF-8 bytes of the text, always giving 32 bytes. It is used
        /// both for hashing and to turn passwords and salts into fixed-length input for key
        /// derivation.
        /// </summary>
        public static byte[] HashBinary(string clearText)
        {
            using (SHA256CryptoServiceProvider provider = new SHA256CryptoServiceProvider())
            {
                return provider.ComputeHash(Encoding.UTF8.GetBytes(clearText));
            }
        }

        /// <summary>
        /// Packs the string into an in-memory zip archive that holds one entry. UnZipArray looks
        /// that entry up by the same name, so the two names must change together.
        /// </summary>
        public static byte[] ZipArray(string input)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (ZipFile file = new ZipFile())
                {
                    SetupZipOption(file);
                    file.AddEntry("dravonix.encrypt", input);
                    // The archive must be saved and disposed before ToArray so that the whole zip,
                    // including its central directory, is in the stream.
                    file.Save(stream);
                }
                return stream.ToArray();
            }
        }

        public static string UnZipArray(byte[] input)
        {
            using (MemoryStream stream = new MemoryStream(input))
            {
                using (MemoryStream stream2 = new MemoryStream())
                {
                    using (ZipFile file = ZipFile.Read(stream))
                    {
                        SetupZipOption(file);
                        // The indexer returns null when no entry has this name, so data zipped
                        // under another name fails here with a NullReferenceException.
                        file["dravonix.encrypt"].Extract(stream2);
                    }
                    // The extracted bytes are read back as UTF-8 text.
                    return Encoding.UTF8.GetString(stream2.ToArray());
                }
            }
        }

        /// <summary>
        /// Turns text into Base64 AES ciphertext. The plain bytes are either UTF-16
        /// (Encoding.Unicode) or, with compress, a zip archive of the text. The password is hashed
        /// with SHA-256 and fed to PBKDF2 (Rfc2898DeriveBytes) together with either the built-in
        /// salt bytes or the SHA-256 of the given salt. The first 32 derived bytes become the
        /// AES-256 key and the next 16 become the IV. Decrypt repeats these exact steps, so any
        /// change here must be made there too.
        /// </summary>
        public static string Encrypt(string clearText, string password = null, string salt = null, bool compress = false)
        {
            byte[] input = null;
            if (compress)
            {
                input = ZipArray(clearText);
            }
            else
            {
                input = Encoding.Unicode.GetBytes(clearText);
            }
            if (password == null)
            {
                // With no password a built-in one is used, so Encrypt and Decrypt agree when both
                // are called without one.
                password = Convert.ToBase64String(Encoding.UTF8.GetBytes("PASSWORD_PLACEHOLDER"));
            }
            byte[] buffer2 = HashBinary(password);
            byte[] buffer = null;
            if (salt == null)
            {
                buffer = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");
            }
            else
            {
                buffer = HashBinary(salt);
            }
            using (AesCryptoServiceProvider provider = new AesCryptoServiceProvider())
            {
                // 0x3e8 is 1000 iterations. Key and IV are read in this order from one derivation
                // stream, and swapping the two GetBytes calls would change both and break
                // decryption of existing data.
                Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(buffer2, buffer, 0x3e8);
                provider.Key = bytes.GetBytes(0x20);
                provider.IV = bytes.GetBytes(0x10);
                using (MemoryStream stream = new MemoryStream())
                {
                    using (CryptoStream stream2 = new CryptoStream(stream, provider.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        stream2.Write(input, 0, input.Length);
                        // Closing the CryptoStream writes the final padded block. Reading the
                        // memory stream before this would lose the tail of the ciphertext.
                        stream2.Close();
                    }
                    clearText = Convert.ToBase64String(stream.ToArray());
                }
            }
            return clearText;
        }

        /// <summary>
        /// Reverses Encrypt: it Base64-decodes the input, derives the same key and IV from password
        /// and salt, and decrypts. It then either unzips (compress) or reads the bytes as UTF-16.
        /// Password, salt and compress must match the values used to encrypt; otherwise the padding
        /// check usually throws a CryptographicException or the text comes out garbled. Input that
        /// is not Base64 throws FormatException before any decryption.
        /// </summary>
        public static string Decrypt(string cipherText, string password = null, string salt = null, bool compress = false)
        {
            byte[] buffer = Convert.FromBase64String(cipherText);
            if (password == null)
            {
                password = Convert.ToBase64String(Encoding.UTF8.GetBytes("PASSWORD_PLACEHOLDER"));
            }
            byte[] buffer2 = HashBinary(password);
            byte[] buffer3 = null;
            if (salt == null)
            {
                buffer3 = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");
            }
            else
            {
                buffer3 = HashBinary(salt);
            }
            using (AesCryptoServiceProvider provider = new AesCryptoServiceProvider())
            {
                Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(buffer2, buffer3, 0x3e8);
                provider.Key = bytes.GetBytes(0x20);
                provider.IV = bytes.GetBytes(0x10);
                using (MemoryStream stream = new MemoryStream())
                {
                    using (CryptoStream stream2 = new CryptoStream(stream, provider.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        stream2.Write(buffer, 0, buffer.Length);
                        // Close flushes the final block and strips the padding, so the memory
                        // stream holds the complete plain bytes only after this call.
                        stream2.Close();
                    }
                    // With compress the decrypted bytes are a zip archive, and the text comes from
                    // its entry as UTF-8 rather than from the UTF-16 branch below.
                    if (compress)
                    {
                        return UnZipArray(stream.ToArray());
                    }
                    cipherText = Encoding.Unicode.GetString(stream.ToArray());
                }
            }
            return cipherText;
        }

        /// <summary>
        /// A session counts as valid only when it exists, has a non-blank UserKey, has a CheckTime
        /// above zero ticks and has a non-blank EncryptTime. On failure, unless bLogError is false,
        /// an InvalidSession event is logged against a new session whose UserKey is "admin",
        /// because the rejected session may be null.
        /// </summary>
        public static bool CheckInputSession(AccountSession session, bool bLogError = true)
        {
            bool bValid = false;
            if (session != null)
            {
                if (!string.IsNullOrWhiteSpace(session.UserKey))
                {
                    if ((session.CheckTime.Ticks > 0L) && !string.IsNullOrWhiteSpace(session.EncryptTime))
                    {
                        bValid = true;
                    }
                }
            }
            if (!bValid && bLogError)
            {
                AccountSession adminSession = new AccountSession();
                adminSession.UserKey = "admin";
                DataManager.Instance.LogAccountEvent(adminSession, AccountEvent.InvalidSession, string.Empty, false);
            }
            return bValid;
        }

        public static IntPtr GetSDKHandle()
        {
            return new IntPtr(1);
        }

        /// <summary>
        /// Returns an empty string for null and cuts longer strings to maxLength characters; for
        /// example "abcdef" with 4 gives "abcd". A negative maxLength makes Substring throw for any
        /// non-null source.
        /// </summary>
        public static string LimitLength(string source, int maxLength)
        {
            if (source == null)
            {
                return string.Empty;
            }
            if (source.Length <= maxLength)
            {
                return source;
            }
            return source.Substring(0, maxLength);
        }

        /// <summary>
        /// Rounds input away from zero to the next multiple of block and leaves exact multiples
        /// unchanged. Example: 250 with block 100 has remainder 50, blockCount (250 - 50) / 100 = 2
        /// and step 1, giving 300. For -250 the remainder is -50 (C# % keeps the sign of the
        /// dividend), blockCount is -2 and step is -1, giving -300.
        /// </summary>
        public static float CalcLargeBlock(float input, float block)
        {
            float result = input;
            float remainder = input % block;
            if (remainder != 0f)
            {
                float blockCount = (input - remainder) / block;
                int step = 1;
                if (input < 0f)
                {
                    step = -1;
                }
                result = block * (((int) blockCount) + step);
            }
            return result;
        }

        /// <summary>
        /// Returns the SHA-256 of the file contents as 64 lowercase hex characters, with the dashes
        /// from BitConverter removed. It throws if the file cannot be opened.
        /// </summary>
        public static string FileCheckSum(string path)
        {
            using (BufferedStream stream = new BufferedStream(File.OpenRead(path)))
            {
                using (SHA256CryptoServiceProvider provider = new SHA256CryptoServiceProvider())
                {
                    byte[] buffer = provider.ComputeHash(stream);
                    return BitConverter.ToString(buffer).Replace("-", string.Empty).ToLower();
                }
            }
        }

        /// <summary>
        /// All app data lives under CommonApplicationData\valderen\Dravonix. The extract, upgrade
        /// and permission helpers below build on this path.
        /// </summary>
        public static string GetDataFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "valderen", "Dravonix");
        }

        /// <summary>
        /// Gives one extract folder per download key under the data folder's Extract directory. The
        /// folder is not created here.
        /// </summary>
        public static string GetRemoteExtractFolder(string csDownloadKey)
        {
            return Path.Combine(GetDataFolder(), @"Extract\" + csDownloadKey);
        }

        /// <summary>
        /// Maps a setting code to how long a connection may stay lost. -10 gives 1 minute, and 10
        /// to 70 step from 8 hours up to 30 days (0x18 is 24 hours, 0x15 is 21 days). Any other
        /// code, including 0, falls back to 1 hour.
        /// </summary>
        public static TimeSpan ConvertLostConnection(int value)
        {
            TimeSpan span = new TimeSpan(1, 0, 0);
            switch (value)
            {
                case -10:
                    return new TimeSpan(0, 1, 0);

                case 10:
                    return new TimeSpan(8, 0, 0);

                case 20:
                    return new TimeSpan(0x18, 0, 0);

                case 30:
                    return new TimeSpan(3, 0, 0, 0);

                case 40:
                    return new TimeSpan(7, 0, 0, 0);

                case 50:
                    return new TimeSpan(14, 0, 0, 0);

                case 60:
                    return new TimeSpan(0x15, 0, 0, 0);

                case 70:
                    return new TimeSpan(30, 0, 0, 0);
            }
            return span;
        }

        public static string GetVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}.{1}.{2}", version.Major.ToString(), version.Minor.ToString(), version.Build.ToString());
        }

        /// <summary>
        /// Derives a short display name from a serial. When the dash sits at index 10 and the
        /// serial has at least 19 characters, everything after the dash is returned. Otherwise the
        /// last 8 characters are returned when there are more than 8, else an empty string. A null
        /// serial throws.
        /// </summary>
        public static string ConvertSNtoName(string csSN)
        {
            if ((csSN.IndexOf('-') == 10) && (csSN.Length >= 0x13))
            {
                return csSN.Substring(11, (csSN.Length - 11));
            }
            if (csSN.Length > 8)
            {
                return csSN.Substring(csSN.Length - 8, 8);
            }
            return string.Empty;
        }

        /// <summary>
        /// Falls back to the localized battery label plus the zero-padded ID when no name can be
        /// taken from the serial; ID 7 gives the label followed by "-0007".
        /// </summary>
        public static string ConvertBatName(BatteryInfo info)
        {
            string str = ConvertSNtoName(info.BatterySN);
            if (string.IsNullOrEmpty(str))
            {
                str = LangManager.Instance.LS("IDS_BUTTON_MONITOR_BATTERY") + "-" + info.BatteryID.ToString("0000");
            }
            return str;
        }

        /// <summary>
        /// Sets up a binding for streamed transfers. It uses text encoding in UTF-8, sets every
        /// size limit and reader quota to 0x7d000000 (2,097,152,000), and sets all four timeouts to
        /// 2 minutes.
        /// </summary>
        public static void SetupStreamBinding(BasicHttpBinding binding)
        {
            binding.TransferMode = TransferMode.Streamed;
            binding.MessageEncoding = WSMessageEncoding.Text;
            binding.TextEncoding = Encoding.UTF8;
            int maxSize = 0x7d000000;
            binding.MaxReceivedMessageSize = maxSize;
            binding.MaxBufferSize = maxSize;
            binding.MaxBufferPoolSize = maxSize;
            binding.ReaderQuotas.MaxArrayLength = maxSize;
            binding.ReaderQuotas.MaxStringContentLength = maxSize;
            binding.ReaderQuotas.MaxBytesPerRead = maxSize;
            binding.ReaderQuotas.MaxNameTableCharCount = maxSize;
            TimeSpan span = new TimeSpan(0, 2, 0);
            binding.OpenTimeout = span;
            binding.CloseTimeout = span;
            binding.SendTimeout = span;
            binding.ReceiveTimeout = span;
        }

        /// <summary>
        /// Sets size limits to limit megabytes (limit * 1,048,576), so 50 gives 52,428,800. Zero or
        /// negative limits fall back to 50, and values above 2047 no longer fit the int product.
        /// Only the open and send timeouts are set, to 15 seconds; close and receive keep their
        /// existing values.
        /// </summary>
        public static void SetupInformationBinding(BasicHttpBinding binding, int limit = 50)
        {
            if (limit <= 0)
            {
                limit = 50;
            }
            int maxSize = limit * 0x100000;
            binding.MaxReceivedMessageSize = maxSize;
            binding.MaxBufferSize = maxSize;
            binding.MaxBufferPoolSize = maxSize;
            TimeSpan span = new TimeSpan(0, 0, 15);
            binding.OpenTimeout = span;
            binding.SendTimeout = span;
        }

        public static int GetUpgradeFileVersion()
        {
            int build = 0;
            string path = Path.Combine(GetDataFolder(), @"Stream\upgrade");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            path = Path.Combine(path, "DravonixClientSetup.exe");
            if (new FileInfo(path).Exists)
            {
                build = FileVersionInfo.GetVersionInfo(path).ProductBuildPart;
            }
            return build;
        }

        /// <summary>
        /// Does the same lookup as GetUpgradeFileVersion but returns the full ProductVersion
        /// string, or an empty string when no setup file is staged.
        /// </summary>
        public static string GetUpgradeFileFullVersion()
        {
            string str = string.Empty;
            string path = Path.Combine(GetDataFolder(), @"Stream\upgrade");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            path = Path.Combine(path, "DravonixClientSetup.exe");
            if (new FileInfo(path).Exists)
            {
                str = FileVersionInfo.GetVersionInfo(path).ProductVersion;
            }
            return str;
        }

        /// <summary>
        /// Returns the SHA-256 checksum of the staged setup file through FileCheckSum, or an empty
        /// string when the file is absent.
        /// </summary>
        public static string GetUpgradeFileChecksum()
        {
            string str = string.Empty;
            string path = Path.Combine(GetDataFolder(), @"Stream\upgrade");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            path = Path.Combine(path, "DravonixClientSetup.exe");
            if (new FileInfo(path).Exists)
            {
                str = FileCheckSum(path);
            }
            return str;
        }

        public static int GetAPPBuildVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.Build;
        }

        /// <summary>
        /// Reports the newer of the staged setup's build and this assembly's build, so a downloaded
        /// but not yet installed upgrade counts as the client's build. With no staged file, the
        /// assembly build is returned.
        /// </summary>
        public static int GetClientBuildVersion()
        {
            int upgradeFileVersion = GetUpgradeFileVersion();
            return Math.Max(upgradeFileVersion, GetAPPBuildVersion());
        }

        /// <summary>
        /// Copies major, minor and build of the running assembly into a new ServerProperty; the
        /// revision is not carried over.
        /// </summary>
        public static ServerProperty GetAPPProperty()
        {
            ServerProperty property = new ServerProperty();
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            property.Major = version.Major;
            property.Minor = version.Minor;
            property.Build = version.Build;
            return property;
        }

        /// <summary>
        /// Creates the data folder when needed, then adds an Allow rule for the Everyone SID
        /// (WorldSid). The rule grants read, write, append, execute, attribute, delete,
        /// read-permission and synchronize rights. ObjectInherit and ContainerInherit with no
        /// propagation flags make the rule apply to the folder and to the files and subfolders
        /// under it.
        /// </summary>
        public static void AssignDataFolderPermission()
        {
            string dataFolder = GetDataFolder();
            if (!Directory.Exists(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
            }
            if (Directory.Exists(dataFolder))
            {
                DirectoryInfo info = new DirectoryInfo(dataFolder);
                DirectorySecurity accessControl = info.GetAccessControl();
                SecurityIdentifier identifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                FileSystemRights rights = FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes | FileSystemRights.Delete | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize;
                accessControl.AddAccessRule(new FileSystemAccessRule(identifier, rights, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                info.SetAccessControl(accessControl);
            }
        }

        public static string ReplaceLowOrderASCIICharacters(string csInput)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char ch in csInput)
            {
                int num = ch;
                if (((num >= 0) && (num <= 8)) || (((num >= 11) && (num <= 12)) || ((num >= 14) && (num <= 0x1f))))
                {
                    builder.AppendFormat(" ", num);
                    continue;
                }
                builder.Append(ch);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns true when position lies past the row's last column or the value there is DBNull,
        /// so a column that does not exist is treated like a null one.
        /// </summary>
        public static bool IsColumnNull(DataRow record, int position)
        {
            bool bNull = true;
            if ((position < record.ItemArray.Length) && (record.ItemArray[position] != DBNull.Value))
            {
                bNull = false;
            }
            return bNull;
        }

        /// <summary>
        /// Returns true when every character is a decimal digit, and char.IsDigit also accepts
        /// non-ASCII digits. An empty string returns true, so callers check length separately.
        /// </summary>
        public static bool IsNumeric(string csInput)
        {
            foreach (char ch in csInput)
            {
                if (!char.IsDigit(ch))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This extension method returns true for 0-9, A-F and a-f.
        /// </summary>
        public static bool IsHex(this char c)
        {
            if (((c < '0') || (c > '9')) && ((c < 'A') || (c > 'F')))
            {
                return ((c >= 'a') && (c <= 'f'));
            }
            return true;
        }

        /// <summary>
        /// Returns true when every character is a hex digit; an empty string returns true.
        /// </summary>
        public static bool IsHexNumeric(string csInput)
        {
            foreach (char ch in csInput)
            {
                if (!ch.IsHex())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when every character is a letter or digit, Unicode ones included; an empty
        /// string returns true.
        /// </summary>
        public static bool IsAscII(string csInput)
        {
            foreach (char ch in csInput)
            {
                if (!char.IsLetterOrDigit(ch))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts two layouts. The 19- or 20-character form needs a dash at index 10, digits at
        /// 8-9 and 11-14, and a known prefix, and ConvertBatterySpec picks the rule for the rest.
        /// The 18-character form needs a dash at index 5 and twelve digits at 6-17. Example:
        /// "9789BXXL12-2304ABCD" is UPowerXXL. It fails the INV check (23 is below 25), but month
        /// "04" and hex "ABCD" pass, so it is valid.
        /// </summary>
        public static bool IsBatterySNValid(string csBatSN)
        {
            bool bValid = false;
            // 0x12 is 18, the shortest accepted length, so shorter or blank serials are rejected
            // at once.
            if (!string.IsNullOrWhiteSpace(csBatSN) && (csBatSN.Length >= 0x12))
            {
                if (((csBatSN.Length == 0x13) || (csBatSN.Length == 20)) && ((csBatSN.IndexOf('-') == 10) && IsNumeric(csBatSN.Substring(8, 2)) && IsNumeric(csBatSN.Substring(11, 4))))
                {
                    // An unknown prefix is rejected even when the layout matches.
                    BatterySpecType type = ConvertBatterySpec(csBatSN);
                    if (type == BatterySpecType.Unknown)
                    {
                        return bValid;
                    }
                    // UPowerXXL serials pass either with the INV layout or with a month at 13-14
                    // followed by four hex digits.
                    if (type == BatterySpecType.UPowerXXL)
                    {
                        if (IsBatterySN_INV(csBatSN))
                        {
                            return true;
                        }
                        if (!IsMonthValid(csBatSN.Substring(13, 2)))
                        {
                            return bValid;
                        }
                        if (!IsHexNumeric(csBatSN.Substring(15, 4)))
                        {
                            return bValid;
                        }
                    }
                    else
                    {
                        // MD_102N serials are judged only by the SSSS layout, and the month rule
                        // below does not apply to them.
                        if (type == BatterySpecType.MD_102N)
                        {
                            return IsBatterySN_SSSS(csBatSN);
                        }
                        // The other known specs pass either with the CCC layout or with a month at
                        // 13-14 followed by four decimal digits.
                        if (IsBatterySNCCC(csBatSN))
                        {
                            return true;
                        }
                        if (!IsMonthValid(csBatSN.Substring(13, 2)))
                        {
                            return bValid;
                        }
                        if (!IsNumeric(csBatSN.Substring(15, 4)))
                        {
                            return bValid;
                        }
                    }
                    bValid = true;
                }
                else if ((csBatSN.Length == 0x12) && (IsNumeric(csBatSN.Substring(6, 12)) && (csBatSN.IndexOf('-') == 5)))
                {
                    bValid = true;
                }
            }
            return bValid;
        }

        /// <summary>
        /// Returns true for 1 to 12 after int parsing, so "07" and "7" pass while "00" and "13"
        /// fail.
        /// </summary>
        public static bool IsMonthValid(string csMonth)
        {
            int result = 0;
            return ((int.TryParse(csMonth, out result) && (result <= 12)) && (result > 0));
        }

        /// <summary>
        /// Needs at least 19 characters: a value of at least 24 (0x18) at 11-12 and at most 36
        /// (0x24) at 13-14. After that it needs a digit at 15, a letter or digit at 16 and digits
        /// at 17-18.
        /// </summary>
        private static bool IsBatterySNCCC(string csBatSN)
        {
            int result = 0;
            int num2 = 0;
            return (((csBatSN.Length >= 0x13) && (int.TryParse(csBatSN.Substring(11, 2), out result) && int.TryParse(csBatSN.Substring(13, 2), out num2))) && ((result >= 0x18) && ((num2 <= 0x24) && (IsNumeric(csBatSN.Substring(15, 1)) && (IsAscII(csBatSN.Substring(0x10, 1)) && IsNumeric(csBatSN.Substring(0x11, 2)))))));
        }

        /// <summary>
        /// Works like IsBatterySNCCC but requires at least 25 at 11-12, followed by a digit at 15
        /// and hex digits at 16-18.
        /// </summary>
        private static bool IsBatterySN_INV(string csBatSN)
        {
            int result = 0;
            int num2 = 0;
            return (((csBatSN.Length >= 0x13) && (int.TryParse(csBatSN.Substring(11, 2), out result) && int.TryParse(csBatSN.Substring(13, 2), out num2))) && ((result >= 0x19) && ((num2 <= 0x24) && (IsNumeric(csBatSN.Substring(15, 1)) && IsHexNumeric(csBatSN.Substring(0x10, 3))))));
        }

        /// <summary>
        /// Needs 20 characters: at least 24 at 11-12, at most 36 at 13-14, then five decimal digits
        /// at 15-19.
        /// </summary>
        private static bool IsBatterySN_SSSS(string csBatSN)
        {
            int result = 0;
            int num2 = 0;
            return (((csBatSN.Length >= 20) && (int.TryParse(csBatSN.Substring(11, 2), out result) && int.TryParse(csBatSN.Substring(13, 2), out num2))) && ((result >= 0x18) && ((num2 <= 0x24) && (IsNumeric(csBatSN.Substring(15, 1)) && IsNumeric(csBatSN.Substring(0x10, 4))))));
        }

        /// <summary>
        /// A battery's values count only when its design capacity is at least 1000 mAh (0x3e8) and
        /// its serial passes IsBatterySNValid.
        /// </summary>
        public static bool IsBatteryValueValid(BatteryInfo info)
        {
            return ((info.DesignCapacityInmAh >= 0x3e8) && IsBatterySNValid(info.BatterySN));
        }

        /// <summary>
        /// Builds a battery serial from the host serial and the side digit (1 for left, 2
        /// otherwise). Each of the first ten characters adds its character code times 10^i to a
        /// sum. Only when the sum has more than nine digits is the result "E", its first nine
        /// digits, "-1703", its first three digits and the side digit. Otherwise the fixed
        /// UNKNOWNSN form is kept; "AB" sums 65 + 660 = 725. A null host serial throws.
        /// </summary>
        public static string CreateBatterySN(string csHostSN, bool bLeftSide)
        {
            string str = string.Format("UNKNOWNSN-1601000{0}", bLeftSide ? "1" : "2");
            if (csHostSN.Length > 0)
            {
                ulong num = 0L;
                for (int i = 0; i < csHostSN.Length; i++)
                {
                    if (i > 9)
                    {
                        break;
                    }
                    // The product is computed in int before the cast to uint, so for later
                    // positions it follows unchecked int wrap-around.
                    uint num3 = (uint) (Convert.ToInt32(csHostSN[i]) * ((int) Math.Pow(10.0, (double) i)));
                    num += num3;
                }
                string str2 = num.ToString();
                if (str2.Length > 9)
                {
                    string str3 = str2.Substring(0, 3) + (bLeftSide ? "1" : "2");
                    str = string.Format("E{0}-1703{1}", str2.Substring(0, 9), str3);
                }
            }
            return str;
        }

        /// <summary>
        /// Blank table cells become the localized N/A text when bFillNA is set, and "-" otherwise;
        /// other text passes through unchanged.
        /// </summary>
        public static string BindTableString(string source, bool bFillNA = false)
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                if (bFillNA)
                {
                    source = LangManager.Instance.LS("IDS_DATA_NA");
                }
                else
                {
                    source = "-";
                }
            }
            return source;
        }

        /// <summary>
        /// These JSON helpers wrap Json.NET with default settings, and the Parse methods throw on
        /// malformed JSON.
        /// </summary>
        public static string ConvertAlarm2Event(List<Alarm2EventItem> vEvents)
        {
            return JsonConvert.SerializeObject(vEvents);
        }

        public static string ConvertComputerMonitor(ComputerMonitor monitor)
        {
            return JsonConvert.SerializeObject(monitor);
        }

        public static ComputerMonitor ParseComputerMonitor(string csJson)
        {
            return JsonConvert.DeserializeObject<ComputerMonitor>(csJson);
        }

        public static string ConvertBatteryMonitor(List<BatteryMonitor> vBatterys)
        {
            return JsonConvert.SerializeObject(vBatterys);
        }

        public static List<BatteryMonitor> ParseBatteryMonitor(string csJson)
        {
            return JsonConvert.DeserializeObject<List<BatteryMonitor>>(csJson);
        }

        public static string ConvertRemotePack(RemotePack pack)
        {
            return JsonConvert.SerializeObject(pack);
        }

        public static RemotePack ParseRemotePack(string csJson)
        {
            return JsonConvert.DeserializeObject<RemotePack>(csJson);
        }

        /// <summary>
        /// Returns true only for the five download types (BIOS, EC, UPower, Dravonix and driver);
        /// every other config type is not an update command.
        /// </summary>
        public static bool IsUpdateCommand(ClientConfigType type)
        {
            if ((((type != ClientConfigType.DownloadBIOS) && (type != ClientConfigType.DownloadEC)) && ((type != ClientConfigType.DownloadUPower) && (type != ClientConfigType.DownloadDravonix))) && (type != ClientConfigType.DownloadDriver))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a BIOS name to its platform through upper-cased substring tests taken in order, so
        /// the first code found wins. Names with none of the codes give Default unless they contain
        /// VALDEREN_BIOS. A null name throws.
        /// </summary>
        public static global::valderen.Dravonix.Remote.BIOS_Platform ConvertBiosPlatform(string csName)
        {
            global::valderen.Dravonix.Remote.BIOS_Platform default_Platform = global::valderen.Dravonix.Remote.BIOS_Platform.Default;
            string str = csName.ToUpper();
            if (str.Contains("BVEN0C"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Venus_v2;
            }
            if (str.Contains("BVEN12"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Venus_v3;
            }
            if (str.Contains("BVEN1Q"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Venus_v3_1Q00;
            }
            if (str.Contains("BVEN3S"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Venus_v4;
            }
            if (str.Contains("BZEU0T"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Zeus_v2;
            }
            if (str.Contains("BZEU1K"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Zeus_v2B;
            }
            if (str.Contains("BMD11D"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.MD_101;
            }
            if (str.Contains("BGIB1B"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.MD_Gibbon;
            }
            if (str.Contains("BMD118"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.MD_116;
            }
            if (str.Contains("BMAT4L") || str.Contains("BMAT4M"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Mate_v2;
            }
            if (str.Contains("BVEN54"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Venus_v4P;
            }
            if (str.Contains("VALDEREN_BIOS"))
            {
                default_Platform = global::valderen.Dravonix.Remote.BIOS_Platform.VALDEREN_BIOS;
            }
            return default_Platform;
        }

        /// <summary>
        /// Uses the same scheme for EC names. EVEN37 and EVEN24 both map to Venus_v3_1Q00, and
        /// EVEN30 maps to Venus_AMD. Unmatched names give Default.
        /// </summary>
        public static global::valderen.Dravonix.Remote.BIOS_Platform ConvertECPlatform(string csName)
        {
            global::valderen.Dravonix.Remote.BIOS_Platform default_Platform = global::valderen.Dravonix.Remote.BIOS_Platform.Default;
            string str = csName.ToUpper();
            if (str.Contains("EGIB1B"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.MD_Gibbon;
            }
            if (str.Contains("EMD11D"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.MD_101;
            }
            if (str.Contains("EVEN0C"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Venus_v2;
            }
            if (str.Contains("EVEN12"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Venus_v3;
            }
            if (str.Contains("EVEN37") || str.Contains("EVEN24"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Venus_v3_1Q00;
            }
            if (str.Contains("EVEN30"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Venus_AMD;
            }
            if (str.Contains("EVEN3S"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Venus_v4;
            }
            if (str.Contains("EM220Q"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Zeus_v2;
            }
            if (str.Contains("EMED18"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.MD_116;
            }
            return default_Platform;
        }

        /// <summary>
        /// A platform name of exactly 12 characters that contains ".V" takes priority and is mapped
        /// by ConvertBiosPlatform. Otherwise the EC version decides; for example an EC version
        /// containing "EVEN3S" gives Venus_v4.
        /// </summary>
        public static global::valderen.Dravonix.Remote.BIOS_Platform ConvertHostPlatform(ComputerInfo info)
        {
            global::valderen.Dravonix.Remote.BIOS_Platform default_Platform = global::valderen.Dravonix.Remote.BIOS_Platform.Default;
            if (!string.IsNullOrEmpty(info.PlatformName) && ((info.PlatformName.Length == 12) && info.PlatformName.ToUpper().Contains(".V")))
            {
                return ConvertBiosPlatform(info.PlatformName);
            }
            // A null ECVersion throws here.
            string str = info.ECVersion.ToUpper();
            if (str.Contains("EVEN0C"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Venus_v2;
            }
            if (str.Contains("EVEN12"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Venus_v3;
            }
            if (str.Contains("EVEN30"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Venus_AMD;
            }
            if (str.Contains("EVEN3S"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.Venus_v4;
            }
            // EM220Q covers both Zeus variants, and the product name separates the 8B series from
            // the plain one.
            if (str.Contains("EM220Q"))
            {
                if (info.ProductName.Contains("VALDEREN-Zeus-8BSeries"))
                {
                    return global::valderen.Dravonix.Remote.BIOS_Platform.Zeus_v2B;
                }
                return global::valderen.Dravonix.Remote.BIOS_Platform.Zeus_v2;
            }
            if (str.Contains("EMD11D"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.MD_101;
            }
            if (str.Contains("EGIB1B"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.MD_Gibbon;
            }
            if (str.Contains("EMED18"))
            {
                return global::valderen.Dravonix.Remote.BIOS_Platform.MD_116;
            }
            return default_Platform;
        }

        /// <summary>
        /// Returns the sampling interval for a history query range: 3 minutes for Hour and Day, 6
        /// for ThreeDay, 12 for FiveDay and 30 seconds for any other level.
        /// </summary>
        public static TimeSpan ConvertHistoryTimeLevel(QueryTimeLevel level)
        {
            TimeSpan span = new TimeSpan(0, 0, 30);
            if ((level == QueryTimeLevel.Hour) || (level == QueryTimeLevel.Day))
            {
                return new TimeSpan(0, 3, 0);
            }
            if (level == QueryTimeLevel.ThreeDay)
            {
                return new TimeSpan(0, 6, 0);
            }
            if (level == QueryTimeLevel.FiveDay)
            {
                span = new TimeSpan(0, 12, 0);
            }
            return span;
        }

        /// <summary>
        /// The network counts as alive only when a usable adapter is up and LocalIPAddress finds an
        /// IPv4 address. Loopback and tunnel adapters and adapters slower than 10,000,000 bit/s
        /// (0x989680) are skipped. An adapter not named or described as virtual ends the scan at
        /// once. Virtual adapters are only counted, and they count as up when nothing else is.
        /// Exceptions are logged and leave the adapter flag as it stood.
        /// </summary>
        public static bool CheckNetworkAlive()
        {
            bool bAlive = false;
            bool bAdapterUp = false;
            try
            {
                int iVirtualCount = 0;
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        if ((adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback) && (adapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel))
                        {
                            if (adapter.Speed < 0x989680L)
                            {
                                continue;
                            }
                            if ((adapter.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) || (adapter.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0))
                            {
                                iVirtualCount++;
                                continue;
                            }
                            // This adapter is excluded by its description, on top of the type
                            // check above.
                            if (!adapter.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                            {
                                bAdapterUp = true;
                                break;
                            }
                        }
                        continue;
                    }
                }
                if (!bAdapterUp && (iVirtualCount > 0))
                {
                    bAdapterUp = true;
                }
            }
            catch (Exception exception)
            {
                RuntimeLog.Instance.Exception("Check network alive error,", exception);
            }
            // Even with an adapter up, the DNS lookup must yield a non-loopback IPv4 address, or
            // false is returned.
            if (bAdapterUp && !string.IsNullOrEmpty(LocalIPAddress()))
            {
                bAlive = true;
            }
            return bAlive;
        }

        public static string LocalIPAddress()
        {
            string csIP = string.Empty;
            try
            {
                foreach (IPAddress current in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (current.AddressFamily == AddressFamily.InterNetwork)
                    {
                        string ipString = current.ToString();
                        if (ipString != "127.0.0.1")
                        {
                            csIP = ipString;
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                RuntimeLog.Instance.Exception("Get local ip address error,", exception);
            }
            return csIP;
        }

        /// <summary>
        /// ZipArray and UnZipArray both use these options: entry names always in UTF-8, parallel
        /// deflate turned off through the -1 threshold, and Zip64 only when sizes need it.
        /// </summary>
        public static void SetupZipOption(ZipFile zip)
        {
            zip.AlternateEncoding = Encoding.UTF8;
            zip.AlternateEncodingUsage = ZipOption.Always;
            zip.ParallelDeflateThreshold = -1L;
            zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
        }

        /// <summary>
        /// Maps a battery serial to its spec by upper-cased prefix, with the two Venus prefixes
        /// tested first. "9789ZEUS01" is tested before "9789ZEUS" because the shorter prefix would
        /// also match it. Unmatched serials give Unknown, which IsBatterySNValid rejects. A null
        /// serial throws.
        /// </summary>
        public static BatterySpecType ConvertBatterySpec(string csSN)
        {
            string str = csSN.ToUpper();
            if (!str.StartsWith("17500969") && !str.StartsWith("9789S191"))
            {
                if (str.StartsWith("9789BAXL"))
                {
                    return BatterySpecType.UPowerLarge;
                }
                if (str.StartsWith("9789BXXL"))
                {
                    return BatterySpecType.UPowerXXL;
                }
                if (str.StartsWith("9789ZEUS01"))
                {
                    return BatterySpecType.Zeus_v02;
                }
                if (str.StartsWith("9789ZEUS"))
                {
                    return BatterySpecType.Zeus_v03;
                }
                if (str.StartsWith("9789OTG1") || str.StartsWith("9789M101"))
                {
                    return BatterySpecType.MD_101;
                }
                if (str.StartsWith("9789OKS0") || str.StartsWith("9789M102"))
                {
                    return BatterySpecType.MD_102N;
                }
                if ((str.StartsWith("9789OMD1") || str.StartsWith("9789S123")) || str.StartsWith("978916PT"))
                {
                    return BatterySpecType.MD_116;
                }
                if (str.StartsWith("TISB"))
                {
                    return BatterySpecType.TITI2;
                }
                return BatterySpecType.Unknown;
            }
            return BatterySpecType.Venus;
        }

        /// <summary>
        /// Maps an EC version by upper-cased substring. Any version containing S191 counts as
        /// Venus1 before the other codes are tried, and several Venus EC codes share Venus3.
        /// Unmatched versions give Unknown.
        /// </summary>
        public static ComputerSpecType ConvertComputerSpec(string csECVersion)
        {
            string str = csECVersion.ToUpper();
            if (!str.Contains("S191"))
            {
                if (str.Contains("EVEN0C00"))
                {
                    return ComputerSpecType.Venus2;
                }
                if ((((str.Contains("EVEN12") || str.Contains("EVEN22")) || (str.Contains("EVEN24") || str.Contains("EVEN37"))) || str.Contains("EVEN30")) || str.Contains("EVEN3S"))
                {
                    return ComputerSpecType.Venus3;
                }
                if (str.Contains("EM220Q00"))
                {
                    return ComputerSpecType.Zeus8;
                }
                if (str.Contains("E247"))
                {
                    return ComputerSpecType.Zeus7;
                }
                if (str.Contains("EMD11D00"))
                {
                    return ComputerSpecType.MD_101;
                }
                if (str.Contains("EGIB1B00"))
                {
                    return ComputerSpecType.MD_Gibbon;
                }
                if (str.Contains("EMED181F"))
                {
                    return ComputerSpecType.MD_116;
                }
                if (str.Contains("EBE10M00"))
                {
                    return ComputerSpecType.BE_182;
                }
                return ComputerSpecType.Unknown;
            }
            return ComputerSpecType.Venus1;
        }

        /// <summary>
        /// Groups platform enum values into spec types. The Venus 3 and 4 families share Venus3,
        /// both Zeus 8 variants share Zeus8, and the Accel and Mate series map to VALDEREN_BRAND.
        /// InvalidProduct and any value not listed give Unknown.
        /// </summary>
        public static ComputerSpecType ConvertComputerSpec(valderenPlatform type)
        {
            switch (type)
            {
                case valderenPlatform.Venus_1Series:
                    return ComputerSpecType.Venus1;

                case valderenPlatform.Venus_2Series:
                    return ComputerSpecType.Venus2;

                case valderenPlatform.Venus_3Series:
                case valderenPlatform.Small_Venus_3Series:
                case valderenPlatform.Venus_3Series_AMD:
                case valderenPlatform.Venus_4Series:
                case valderenPlatform.Venus_4PSeries:
                    return ComputerSpecType.Venus3;

                case valderenPlatform.Zeus_7Series:
                    return ComputerSpecType.Zeus7;

                case valderenPlatform.Zeus_8Series:
                case valderenPlatform.Zeus_8BSeries:
                    return ComputerSpecType.Zeus8;

                case valderenPlatform.MD_116_ApolloLake:
                case valderenPlatform.MD_116i_Series:
                case valderenPlatform.MD_116_PT:
                    return ComputerSpecType.MD_116;

                case valderenPlatform.MD_101_CherryTrail:
                    return ComputerSpecType.MD_101;

                case valderenPlatform.BE_182:
                    return ComputerSpecType.BE_182;

                case valderenPlatform.Accel_1Series:
                case valderenPlatform.Accel_2Series:
                case valderenPlatform.Mate_Series:
                case valderenPlatform.Mate2_Series:
                    return ComputerSpecType.VALDEREN_BRAND;

                case valderenPlatform.InvalidProduct:
                    break;

                default:
                    break;
            }
            return ComputerSpecType.Unknown;
        }

        /// <summary>
        /// Unpacks a 16-bit date: bits 0-4 hold the day, bits 5-8 the month and bits 9-15 the years
        /// since 1980 (0x7bc). For example, 23151 is (45 &lt;&lt; 9) | (3 &lt;&lt; 5) | 15, which
        /// gives 2025-03-15. Zero returns default(DateTime). A nonzero value with a zero day or
        /// month, or a day past the month's end, makes the DateTime constructor throw.
        /// </summary>
        public static DateTime ConvertManufactureDate(ushort value)
        {
            DateTime time = new DateTime();
            if (value > 0)
            {
                int iDay = value & 0x1f;
                int iMonth = (value >> 5) & 0xf;
                int iYear = (value >> 9) & 0x7f;
                time = new DateTime(iYear + 0x7bc, iMonth, iDay);
            }
            return time;
        }

        /// <summary>
        /// Returns the number after the last dot, so "1.2.345" gives 345 and "7" gives 7. Null,
        /// empty or a non-numeric last part gives 0.
        /// </summary>
        public static int ConvertLastBuildVersion(string csVersion)
        {
            int result = 0;
            if (!string.IsNullOrEmpty(csVersion))
            {
                string[] strArray = csVersion.Split(new char[] { '.' });
                if (strArray.Length != 0)
                {
                    if (int.TryParse(strArray[strArray.Length - 1], out result))
                    {
                        return result;
                    }
                    result = 0;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the number after the first ".v", ignoring case, and logs the parse; "BVEN3S.V12"
        /// gives 12. A missing ".v", nothing after it, or a non-numeric tail gives 0.
        /// </summary>
        public static int ConvertFirmwareVersion(string csFirmware)
        {
            int result = 0;
            if (!string.IsNullOrEmpty(csFirmware))
            {
                string str = csFirmware.ToLower();
                if (!str.Contains(".v"))
                {
                    return result;
                }
                int startIndex = str.IndexOf(".v") + 2;
                if (startIndex < str.Length)
                {
                    int version = 0;
                    if (int.TryParse(str.Substring(startIndex, str.Length - startIndex), out version))
                    {
                        result = version;
                        RuntimeLog.Instance.Log(LogStatus.Success, string.Format("Parser firmware version, current: {0}, raw: {1}", version, csFirmware));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a Zeus battery serial by putting the 9789ZEUS01- prefix before the device serial
        /// minus its first character. If that fails IsBatterySNValid, it uses the current UTC year
        /// and month (yyMM) followed by digits 2-5 of the same character-code sum that
        /// CreateBatterySN uses. Null or empty input gives an empty string.
        /// </summary>
        public static string ConvertUPSBatterySN(string csDeviceSN)
        {
            if (string.IsNullOrEmpty(csDeviceSN))
            {
                return string.Empty;
            }
            string str = string.Format("9789ZEUS01-{0}", csDeviceSN.Substring(1));
            if (!IsBatterySNValid(str))
            {
                ulong num = 0L;
                for (int i = 0; i < csDeviceSN.Length; i++)
                {
                    if (i > 9)
                    {
                        break;
                    }
                    uint num3 = (uint) (Convert.ToInt32(csDeviceSN[i]) * ((int) Math.Pow(10.0, (double) i)));
                    num += num3;
                }
                string str2 = num.ToString();
                DateTime utcNow = DateTime.UtcNow;
                // Substring(1, 4) needs the sum to have at least five digits, or it throws.
                str = string.Format("9789ZEUS01-{0}{1}{2}", utcNow.ToString("yy"), utcNow.ToString("MM"), str2.Substring(1, 4));
            }
            return str;
        }
    }
}
