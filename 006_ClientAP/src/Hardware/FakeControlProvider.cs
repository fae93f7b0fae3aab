using valderen.Dravonix;

namespace ClientAP.Hardware
{
    /// <summary>
    /// Simulated controls: every command is taken and kept as the new control state.
    /// </summary>
    public class FakeControlProvider : ControlProvider
    {
        public override void Initial()
        {
            Info.BuildVersion = CollectUtil.GetClientBuildVersion();
            Info.LCDBrightness = 100;
        }

        protected override bool ChangeControl(RemoteCommandType command, int value)
        {
            bool bEnable = (value != 0);
            switch (command)
            {
                case RemoteCommandType.Brightness:
                    Info.LCDBrightness = value;
                    break;
                case RemoteCommandType.Touch:
                    Info.TouchEnable = bEnable;
                    break;
                case RemoteCommandType.Speaker:
                    Info.SpeakerEnable = bEnable;
                    break;
                case RemoteCommandType.ReadingLight:
                    Info.ReadingLightEnable = bEnable;
                    break;
                case RemoteCommandType.WiredLan:
                    Info.LanEnable = bEnable;
                    break;
                case RemoteCommandType.WirelessLan1:
                    Info.WirelessLan1Enable = bEnable;
                    break;
                case RemoteCommandType.WirelessLan2:
                    Info.WirelessLan2Enable = bEnable;
                    break;
                case RemoteCommandType.BackLight:
                    Info.BacklightEnable = bEnable;
                    break;
                default:
                    return false;
            }
            return true;
        }
    }
}
