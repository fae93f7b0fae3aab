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
                Info.LCDBrightness = (int) Collector.Get(0, PowerDeviceProperty.LcdBrightness);
                Info.TouchEnable = (bool) Collector.Get(0, PowerDeviceProperty.TouchEnable);
                Info.SpeakerEnable = (bool) Collector.Get(0, PowerDeviceProperty.SpeakerEnable);
                Info.ReadingLightEnable = (bool) Collector.Get(0, PowerDeviceProperty.ReadingLightEnable);
                Info.LanEnable = (bool) Collector.Get(0, PowerDeviceProperty.LanEnable);
                Info.WirelessLan1Enable = (bool) Collector.Get(0, PowerDeviceProperty.WirelessLan1Enable);
                Info.WirelessLan2Enable = (bool) Collector.Get(0, PowerDeviceProperty.WirelessLan2Enable);
                Info.BacklightEnable = (bool) Collector.Get(0, PowerDeviceProperty.BacklightEnable);
            }
        }

        protected override bool ChangeControl(RemoteCommandType command, int value)
        {
            bool flag = false;
            try
            {
                if (command == RemoteCommandType.SpeakerEnable)
                {
                    // A non-zero value passes false to ControlSpeaker and zero passes true, so the
                    // argument is inverted relative to the value. The speaker path always returns
                    // false.
                    bool send = value != 0;
                    this.ControlSpeaker(!send);
                }
                else if (HardwareProxy.Instance.CheckValid(false))
                {
                    flag = HardwareProxy.Instance.Channel.ControlSDK(command, value);
                }
            }
            catch (Exception exception)
            {
                RuntimeLog.Instance.Exception("SDK command error, ", exception);
            }
            return flag;
        }
    }
}
