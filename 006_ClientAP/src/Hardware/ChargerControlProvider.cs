/*
 * Handles charger control: it records the client build version at start, takes no periodic
 * readings, and acts only on speaker commands.
 */
using valderen.Dravonix;

namespace ClientAP.Hardware
{
    public class ChargerControlProvider : ControlProvider
    {
        #region Override functions
        public override void Initial()
        {
            Info.BuildVersion = CollectUtil.GetClientBuildVersion();
        }

        public override void Capture()
        {

        }

        protected override bool ChangeControl(RemoteCommandType command, int value)
        {
            // handle on-demand control request
            if (command == RemoteCommandType.Speaker)
            {
                // A nonzero value means mute, so 1 calls ControlSpeaker(false) and 0 calls
                // ControlSpeaker(true). Other commands are ignored, and every call returns true.
                bool isMute = (value != 0);
                ControlSpeaker(!isMute);
            }

            return true;
        }
        #endregion
    }

}
