/*
 * Reports and changes control-panel state through the power SDK: Initial stores the client build
 * version, Capture reads brightness and device flags while plugged, and ChangeControl applies
 * remote commands.
 */
namespace ClientAP.Hardware
{
    using valderen.Hardware;
    using valderen.Dravonix;
    using valderen.Dravonix.Model;
    using System;

    public class VenusControlProvider : ControlProvider
    {
        public override void Initial()
        {
            Info.BuildVersion = CollectUtil.GetClientBuildVersion();
        }

        public override void Capture()
        {
            if (Collector.Plugged)
            {
                // Direct unboxing casts, so each property must come back as exactly int or bool,
                // or the cast throws.
                Info.LCDBrightness = (int) Collector.Get(0, PowerDeviceProperty.BrightnessValue);
                Info.TouchEnable = (bool) Collector.Get(0, PowerDeviceProperty.TouchPanelDetect);
                Info.SpeakerEnable = (bool) Collector.Get(0, PowerDeviceProperty.SpeakerDetect);
                Info.ReadingLightEnable = (bool) Collector.Get(0, PowerDeviceProperty.ReadingLightDetect);
                Info.LanEnable = (bool) Collector.Get(0, PowerDeviceProperty.LAN1Detect);
                Info.WirelessLan1Enable = (bool) Collector.Get(0, PowerDeviceProperty.WLAN1Detect);
                Info.WirelessLan2Enable = (bool) Collector.Get(0, PowerDeviceProperty.WLAN2Detect);
                Info.BacklightEnable = (bool) Collector.Get(0, PowerDeviceProperty.BackLightDetect);
            }
        }

        /// <summary>
        /// Speaker commands are handled locally, with a nonzero value meaning mute, and bSuccess
        /// stays false on that path. Other commands reach the SDK only when CheckValid(false)
        /// passes; any exception is logged and gives false.
        /// </summary>
        protected override bool ChangeControl(RemoteCommandType command, int value)
        {
            bool bSuccess = false;
            try
            {
                if (command == RemoteCommandType.Speaker)
                {
                    bool isMute = value != 0;
                    this.ControlSpeaker(!isMute);
                }
                else if (HardwareProxy.Instance.CheckValid(false))
                {
                    bSuccess = HardwareProxy.Instance.Channel.ControlSDK(command, value);
                }
            }
            catch (Exception exception)
            {
                RuntimeLog.Instance.Exception("SDK command error, ", exception);
            }
            return bSuccess;
        }
    }
}
