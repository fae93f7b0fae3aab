// Stand-in for an audio device of AudioSwitcher.AudioApi.CoreAudio (AudioSwitcher, not served), as
// returned by CoreAudioController.DefaultPlaybackDevice. Only the member ClientAP calls; it hands
// on to NAudio's Core Audio API (the default render endpoint's volume).
using NAudio.CoreAudioApi;

namespace AudioSwitcher.AudioApi.CoreAudio
{
    public class CoreAudioDevice
    {
        /// <summary>
        /// Mutes or unmutes the default playback device; returns the mute state now set.
        /// </summary>
        public bool Mute(bool mute)
        {
            using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
            using (MMDevice device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia))
            {
                device.AudioEndpointVolume.Mute = mute;
                return device.AudioEndpointVolume.Mute;
            }
        }
    }
}
