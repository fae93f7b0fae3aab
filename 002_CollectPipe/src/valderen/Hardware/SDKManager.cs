using System;

using valderen.Dravonix;
using valderen.Dravonix.Model;

namespace valderen.Hardware
{
    /// <summary>
    /// The firmware update's way into the vendor SDK: reads the board and EC version through
    /// USDKRegisterBIOS and sets the EC flash flags.
    /// </summary>
    class SDKManager
    {
        private static SDKManager instance = null;
        private static readonly object _accessKey = new object();

        private USDKRegisterBIOS m_bios = new USDKRegisterBIOS();

        public static SDKManager Instance
        {
            get
            {
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new SDKManager();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// With bAutoPowerOn false the EC enters its adapter flash mode, with true it is set to power
        /// on by itself after the flash. Either is done only when buildVersion is newer than the EC
        /// version the board reports; true when the SDK accepted the flag.
        /// </summary>
        public bool EnterAdapterFlash(bool bAutoPowerOn, int buildVersion)
        {
            lock (_accessKey)
            {
                bool bSuccess = false;
                try
                {
                    if (ValderenApiStatus.STATUS_SUCCESS != USDK4.ValderenLibInitialize())
                    {
                        RuntimeLog.Instance.Log(LogStatus.Critical, "USDK initialize failed.");
                        return bSuccess;
                    }

                    try
                    {
                        m_bios.Collect(new PowerDeviceWarp());
                        if (m_bios.IsUpdateNewer(buildVersion))
                        {
                            USDK4.FUNCID_FWFLASH funcId = bAutoPowerOn ?
                                USDK4.FUNCID_FWFLASH.FUNCID_FWFLASH_EC_AUTO_POWERON :
                                USDK4.FUNCID_FWFLASH.FUNCID_FWFLASH_EC_FLASH_MODE;
                            ValderenApiStatus status = USDK4.ValderenFWFlashSetEnable(funcId, true);
                            bSuccess = (status == ValderenApiStatus.STATUS_SUCCESS);
                            RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Set EC flash flag: {0}, result: {1}.", funcId, status));
                        }
                    }
                    finally
                    {
                        USDK4.ValderenLibUnInitialize();
                    }
                }
                catch (Exception e)
                {
                    RuntimeLog.Instance.Exception("Enter adapter flash error,", e);
                }
                return bSuccess;
            }
        }
    }
}
