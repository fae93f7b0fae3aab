// Stand-in for NativeWifi.Wlan (the WLAN API types of the Managed Wifi API, not served). Only the
// types and fields ClientAP reads.
using System;

namespace NativeWifi
{
    public static class Wlan
    {
        [Flags]
        public enum WlanAvailableNetworkFlags
        {
            Connected = 1,
            HasProfile = 2
        }

        /// <summary>
        /// An SSID: its first SSIDLength bytes are the name.
        /// </summary>
        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        /// <summary>
        /// A network seen by an interface; the signal quality runs from 0 to 100.
        /// </summary>
        public struct WlanAvailableNetwork
        {
            public Dot11Ssid dot11Ssid;
            public uint wlanSignalQuality;
            public WlanAvailableNetworkFlags flags;
        }
    }
}
