/*
 * Turns remote commands into hardware changes: ControlCommand forwards each command to the virtual
 * ChangeControl, which returns false in this class, then sets ControlChange and logs. The list
 * overload runs commands in order and stops at the first failure. UpdateInfo copies only the
 * computer ID.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using valderen.Dravonix;

namespace ClientAP.Hardware
{
    public class ControlProvider : DataProvider
    {
        public RemoteInfo Info
        {
            get
            {
                return m_remoteInfo;
            }
        }
        public bool ControlChange
        {
            get;
            set;
        }

        protected RemoteInfo m_remoteInfo;
        public ControlProvider()
        {
            m_remoteInfo = new RemoteInfo();
        }
        /// <summary>
        /// ControlChange becomes true even when ChangeControl fails, so it marks an attempt, not a
        /// success.
        /// </summary>
        public bool ControlCommand(RemoteCommandType command, int value)
        {
            bool bState = ChangeControl(command, value);
            ControlChange = true;
            RuntimeLog.Instance.Log(LogStatus.Default, String.Format("Hardware control command id:{0}, value:{1}.", command.ToString(), value.ToString()));
            return bState;
        }
        /// <summary>
        /// An empty list returns true with an empty response. Each success is followed by a 100 ms
        /// sleep, including the last, so n successes block about n × 100 ms. A failure names the
        /// command and skips the rest.
        /// </summary>
        public bool ControlCommand(List<RemoteCommand> vList, out string response) // serial command
        {
            bool haveSucceeded = true;
            response = string.Empty;
            foreach (var con in vList)
            {
                if (!ControlCommand(con.Command, con.Value))
                {
                    response = string.Format("USDK command return {0} failed", con.Command.ToString());
                    haveSucceeded = false;
                    break;
                }
                Thread.Sleep(100);
            }
            return haveSucceeded;
        }
        protected virtual bool ChangeControl(RemoteCommandType command, int value)
        {
            return false;
        }
        public void UpdateInfo(ComputerInfo info)
        {
            m_remoteInfo.ComputerID = info.ComputerID;
        }

        /// <summary>
        /// Creates a new controller on every call and mutes or unmutes the current default playback
        /// device.
        /// </summary>
        protected void ControlSpeaker(bool bMute)
        {
            AudioSwitcher.AudioApi.CoreAudio.CoreAudioController controller = new AudioSwitcher.AudioApi.CoreAudio.CoreAudioController();
            controller.DefaultPlaybackDevice.Mute(bMute);
        }
    }
}
