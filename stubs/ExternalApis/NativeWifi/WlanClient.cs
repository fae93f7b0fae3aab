// Stand-in for NativeWifi.WlanClient (Managed Wifi API over the Windows WLAN service, not served).
// Only the members ClientAP uses. There is no WLAN service here: the client finds no interface.
namespace NativeWifi
{
    public class WlanClient
    {
        private readonly WlanInterface[] m_vInterfaces = new WlanInterface[0];

        /// <summary>
        /// The wireless interfaces found: none here.
        /// </summary>
        public WlanInterface[] Interfaces
        {
            get { return m_vInterfaces; }
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// One wireless interface of the computer.
        /// </summary>
        public class WlanInterface
        {
            /// <summary>
            /// The networks this interface sees: none here.
            /// </summary>
            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(int flags)
            {
                return new Wlan.WlanAvailableNetwork[0];
            }
        }
    }
}
