// Stand-in for AudioSwitcher.AudioApi.CoreAudio.CoreAudioController (AudioSwitcher over the Windows
// Core Audio API, not served). Only the member ClientAP uses.
namespace AudioSwitcher.AudioApi.CoreAudio
{
    public class CoreAudioController
    {
        private readonly CoreAudioDevice m_defaultPlayback = new CoreAudioDevice();

        public CoreAudioDevice DefaultPlaybackDevice
        {
            get { return m_defaultPlayback; }
        }
    }
}
