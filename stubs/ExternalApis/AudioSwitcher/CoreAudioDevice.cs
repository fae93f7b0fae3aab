// Stand-in for an audio device of AudioSwitcher.AudioApi.CoreAudio (AudioSwitcher, not served), as
// returned by CoreAudioController.DefaultPlaybackDevice. Only the member ClientAP calls. No sound
// device is behind it: Mute only keeps the state asked for.
namespace AudioSwitcher.AudioApi.CoreAudio
{
    public class CoreAudioDevice
    {
        private bool m_bMuted;

        /// <summary>
        /// Returns the mute state now set.
        /// </summary>
        public bool Mute(bool mute)
        {
            m_bMuted = mute;
            return m_bMuted;
        }
    }
}
