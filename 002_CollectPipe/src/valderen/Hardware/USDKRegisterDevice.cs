/*
 * Reads device-level state from the SDK on each Collect, since caching stays off: adapter power,
 * screen brightness and whether each of seven peripherals is present, all under device index 0. No
 * SDK return code is checked, so each entity gets whatever value its variable holds after the
 * call.
 */
using valderen.Dravonix;
using valderen.Dravonix.Model;
using System.Management;

namespace valderen.Hardware
{
    class USDKRegisterDevice : USDKRegister
    {
        protected override void Scan()
        {
            int iObjectIndex = 0;
            CollectUtil.GetSDKHandle();

            AddEntity(PowerDeviceProperty.DeviceIndex, iObjectIndex);

            uint uiValue = 0;
            byte bBrightness = 0;
            bool bValue = false;
            USDK4.ValderenPowerGetData(USDK4.FUNCID_POWER.FUNCID_POWER_SUPPLY, ref uiValue);
            // Any non-zero power supply value counts as enough power; zero, including the initial
            // value, counts as insufficient.
            if (uiValue > 0)
            {
                AddEntity(PowerDeviceProperty.AdaptorStatus, AdaptorStatus.EnoughPower);
            }
            else
            {
                AddEntity(PowerDeviceProperty.AdaptorStatus, AdaptorStatus.InsufficientPower);
            }

            USDK4.ValderenDisplayGetData(USDK4.FUNCID_DISPLAY.FUNCID_BRIGHTNESS, ref bBrightness);
            AddEntity(PowerDeviceProperty.BrightnessValue, (int)bBrightness);

            // bValue is reused for every peripheral read, so each add takes the value left by the
            // call just before it.
            USDK4.ValderenDeviceGetEnable(USDK4.FUNCID_DEVICE_ENABLE.FUNCID_DEVICE_TOUCH_PANEL, ref bValue);
            AddEntity(PowerDeviceProperty.TouchPanelDetect, bValue);

            USDK4.ValderenDeviceGetEnable(USDK4.FUNCID_DEVICE_ENABLE.FUNCID_DEVICE_SPEAKER, ref bValue);
            AddEntity(PowerDeviceProperty.SpeakerDetect, bValue);

            USDK4.ValderenDeviceGetEnable(USDK4.FUNCID_DEVICE_ENABLE.FUNCID_DEVICE_READING_LIGHT, ref bValue);
            AddEntity(PowerDeviceProperty.ReadingLightDetect, bValue);

            USDK4.ValderenDeviceGetEnable(USDK4.FUNCID_DEVICE_ENABLE.FUNCID_DEVICE_LAN1, ref bValue);
            AddEntity(PowerDeviceProperty.LAN1Detect, bValue);

            USDK4.ValderenDeviceGetEnable(USDK4.FUNCID_DEVICE_ENABLE.FUNCID_DEVICE_WLAN1, ref bValue);
            AddEntity(PowerDeviceProperty.WLAN1Detect, bValue);

            USDK4.ValderenDeviceGetEnable(USDK4.FUNCID_DEVICE_ENABLE.FUNCID_DEVICE_WLAN2, ref bValue);
            AddEntity(PowerDeviceProperty.WLAN2Detect, bValue);

            USDK4.ValderenDeviceGetEnable(USDK4.FUNCID_DEVICE_ENABLE.FUNCID_DEVICE_BACKLIGHT, ref bValue);
            AddEntity(PowerDeviceProperty.BackLightDetect, bValue);
        }
    }
}
