/*
 * Reads board identity, serial number, product name, BIOS version and date, SDK version and EC
 * version from the board SDK, turning each into an entity. Scan does these reads only on its first
 * call and then sets m_bFirstScan. With caching on, later Collect calls resend the same entities
 * until Reset clears both. Platform and DeviceSN stay readable afterward for other registers.
 * IsUpdateNewer compares a build number with the EC version kept by ReadECVersion.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;

using valderen.Dravonix;
using valderen.Dravonix.Model;

namespace valderen.Hardware
{
    class USDKRegisterBIOS : USDKRegister
    {
        /// <summary>
        /// Once set, Scan skips every SDK read; only Reset clears it.
        /// </summary>
        bool m_bFirstScan;
        /// <summary>
        /// Empty means unread, so each full scan retries the EC read until non-empty text is kept.
        /// </summary>
        string m_csECVersion = string.Empty;

        public string DeviceSN { get; set; }
        public valderenPlatform Platform { get; set; }

        public USDKRegisterBIOS()
        {
            // Without caching, Collect would clear the list and the skipped second scan would send
            // nothing.
            m_bCacheEntity = true;
            DeviceSN = string.Empty;
            Platform = valderenPlatform.InvalidProduct;
        }

        protected override void Scan()
        {
            if (!m_bFirstScan)
            {
                CollectUtil.GetSDKHandle();
                StringBuilder sb = new StringBuilder(255);
                uint uiValue = 0;
                string biosTag = string.Empty;

                // The board id is read twice: as a number for Platform, and as text that names the
                // platform and, at 12 characters, also serves as the BIOS version below.
                if (ValderenApiStatus.STATUS_SUCCESS == USDK4.ValderenBoardGetData(USDK4.FUNCID_BOARD.FUNCID_BOARD_ID, ref uiValue))
                {
                    Platform = (valderenPlatform)uiValue;
                    RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Scan platform, raw:{0}, platform: {1}.", uiValue, Platform));
                    if (ValderenApiStatus.STATUS_SUCCESS == USDK4.ValderenBoardGetString(USDK4.FUNCID_BOARD.FUNCID_BOARD_ID, sb))
                    {
                        biosTag = sb.ToString();
                        AddEntity(PowerDeviceProperty.PlatformName, biosTag);
                    }
                }

                // A raw board id of 41 or more is replaced by FutureProduct before it is
                // published.
                if ((int)Platform >= 41)
                {
                    Platform = valderenPlatform.FutureProduct;
                    RuntimeLog.Instance.Log(LogStatus.Warning, "Scan future product, reset platform to invalid product!");
                }

                AddEntity(PowerDeviceProperty.PlatformType, Platform);

                USDK4.ValderenBoardGetString(USDK4.FUNCID_BOARD.FUNCID_SYSTEM_SERIAL_NUMBER, sb);
                DeviceSN = sb.ToString();
                AddEntity(PowerDeviceProperty.DeviceSerialNumber, DeviceSN);

                if (Platform == valderenPlatform.Simba)
                {
                    USDK4.ValderenBoardGetString(USDK4.FUNCID_BOARD.FUNCID_BASE_BOARD_PRODUCT, sb);
                }
                else
                {
                    USDK4.ValderenBoardGetString(USDK4.FUNCID_BOARD.FUNCID_SYSTEM_PRODUCT_NAME, sb);
                }
                AddEntity(PowerDeviceProperty.ProductName, sb.ToString().Trim());

                string tempVersion = string.Empty;
                // Any other length, including empty when the board id read failed, falls back to
                // the separate BIOS version call.
                if (biosTag.Length == 12)
                {
                    tempVersion = biosTag;
                }
                else
                {
                    USDK4.ValderenBoardGetString(USDK4.FUNCID_BOARD.FUNCID_BIOS_VERSION, sb);
                    tempVersion = sb.ToString();
                }

                // BIOS release date
                USDK4.ValderenBoardGetString(USDK4.FUNCID_BOARD.FUNCID_BIOS_RELEASE_DATE, sb);
                string bios = sb.ToString();
                // Dots become slashes, so "03.15.2021" is both published and parsed as
                // "03/15/2021".
                bios = bios.Replace('.', '/');
                AddEntity(PowerDeviceProperty.BIOSBuildDate, bios);

                DateTime buildDate = ConvertBiosBuildDate(bios);
                string strTrueBuildDate = string.Empty;
                // A failed parse yields zero ticks. Example: "03/15/2021" with version V1 gives
                // "2021/3/15 V1", while an unparsable date gives "V1" alone.
                if (buildDate.Ticks > 0)
                {
                    strTrueBuildDate = buildDate.ToString("yyyy/M/d");
                    if (!string.IsNullOrEmpty(tempVersion))
                    {
                        // The appended text is the BIOS version, from the board id string or the
                        // separate BIOS version call.
                        strTrueBuildDate += " " + tempVersion;
                    }
                }
                else
                {
                    strTrueBuildDate = tempVersion;
                }

                AddEntity(PowerDeviceProperty.BIOSVersion, strTrueBuildDate);

                // ValderenSDK version
                USDK4.ValderenBoardGetString(USDK4.FUNCID_BOARD.FUNCID_SDK_VERSION, sb);
                AddEntity(PowerDeviceProperty.SDKVersion, sb.ToString());

                // EC version
                if (string.IsNullOrEmpty(m_csECVersion))
                {
                    // The result is ignored; the entity below depends only on whether a non-empty
                    // string was stored.
                    ReadECVersion(Platform);
                }
                if (!string.IsNullOrEmpty(m_csECVersion))
                {
                    AddEntity(PowerDeviceProperty.ECVersion, m_csECVersion);
                }

                // Set even after failed reads, so a partial result stays cached until Reset.
                m_bFirstScan = true;
                RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Finish collect BIOS infomation, platform: {0}, cache count: {1}.",
                    Platform.ToString(), m_vAllEntity.Count.ToString()));
            }
        }

        /// <summary>
        /// Accepts only a two-digit month, two-digit day and four-digit year; anything else throws,
        /// is logged and yields default(DateTime).
        /// </summary>
        DateTime ConvertBiosBuildDate(string csDate)
        {
            try
            {
                return DateTime.ParseExact(csDate, "MM/dd/yyyy", CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("USDK convert bios build date error,", e);
            }
            return default(DateTime);
        }

        /// <summary>
        /// Stores any non-empty EC version text, even text that fails the check below. Returns true
        /// when the text contains ".v" in any case or is longer than 8 characters. Also returns
        /// true when the SDK reports the function or product unsupported on wahoo, AOSTAYA or Hi8,
        /// which are logged as having no EC; every other outcome returns false.
        /// </summary>
        public bool ReadECVersion(valderenPlatform platform)
        {
            bool bSuccess = false;
            CollectUtil.GetSDKHandle();
            StringBuilder sb = new StringBuilder(255);
            ValderenApiStatus oStatus = USDK4.ValderenBoardGetString(USDK4.FUNCID_BOARD.FUNCID_EC_VERSION, sb);

            if (ValderenApiStatus.STATUS_SUCCESS == oStatus)
            {
                string csFull = sb.ToString();
                if (!string.IsNullOrEmpty(csFull))
                {
                    m_csECVersion = csFull;
                    csFull = csFull.ToLower();
                    if (csFull.Contains(".v") || csFull.Length > 8)
                    {
                        RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Read EC version success, version: {0}.", sb.ToString()));
                        bSuccess = true;
                    }
                    else
                    {
                        RuntimeLog.Instance.Log(LogStatus.Warning, string.Format("Read EC version error, version: {0}.", sb.ToString()));
                    }
                }
            }
            else if (oStatus == ValderenApiStatus.STATUS_PRODUCT_NOT_SUPPORT || oStatus == ValderenApiStatus.STATUS_FUNCTION_NOT_SUPPORT)
            {
                if (platform == valderenPlatform.wahoo || platform == valderenPlatform.AOSTAYA || platform == valderenPlatform.Hi8)
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Detect No EC hardware, platform: {0}.", platform.ToString()));
                    bSuccess = true;
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Clears the cache and all scan state so the next Collect rescans fully.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_bFirstScan = false;
            DeviceSN = string.Empty;
            Platform = valderenPlatform.InvalidProduct;
            m_csECVersion = string.Empty;
        }

        /// <summary>
        /// True only when the digits after the first ".v" in the stored EC version form an integer
        /// below buildVersion. Example: "abc.v12" gives 12, so 13 returns true and 12 returns
        /// false. No stored version, no ".v", nothing after it, or a tail such as "12a" all return
        /// false.
        /// </summary>
        public bool IsUpdateNewer(int buildVersion)
        {
            bool bNewer = false;
            if (string.IsNullOrEmpty(m_csECVersion))
            {
                return bNewer;
            }

            string sec = m_csECVersion.ToLower();
            if (!sec.Contains(".v"))
            {
                return bNewer;
            }

            int iVersionStart = sec.IndexOf(".v") + 2;
            if (iVersionStart < sec.Length)
            {
                string csVersion = sec.Substring(iVersionStart, sec.Length - iVersionStart);
                int ec_version = 0;
                if (int.TryParse(csVersion, out ec_version))
                {
                    if (buildVersion > ec_version)
                    {
                        bNewer = true;
                    }
                    RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Compare EC version, current: {0}, build: {1}, result: {2},", 
                        ec_version, buildVersion, bNewer));
                }
            }

            return bNewer;
        }
    }
}
