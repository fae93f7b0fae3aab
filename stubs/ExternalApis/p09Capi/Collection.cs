// Stand-in for p09Capi.Collection (the UPS kit vendor API over USB HID, a device host, not served).
// Only the members ClientAP uses. No UPS kit can be reached here: the collection finds no device.
using System.Collections.Generic;

namespace p09Capi
{
    public class Collection
    {
        private readonly List<Dev> m_vDevices = new List<Dev>();

        /// <summary>
        /// AutoDetection asks the vendor API to rescan on device changes; nothing to watch here.
        /// </summary>
        public Collection(bool AutoDetection)
        {
        }

        /// <summary>
        /// The UPS kits found: none here.
        /// </summary>
        public List<Dev> devices
        {
            get { return m_vDevices; }
        }
    }
}
