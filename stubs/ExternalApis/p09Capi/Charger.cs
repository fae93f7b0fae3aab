// Stand-in for the charger board of a UPS kit in the vendor API p09Capi (a device host, not
// served), as reached through Dev.charger. Only the members ClientAP calls; with no device behind
// it, it reports nothing.
namespace p09Capi
{
    public class Charger
    {
        public string GetSerialNumber()
        {
            return string.Empty;
        }

        public bool GetACPlugIn()
        {
            return false;
        }

        public string GetVersion()
        {
            return string.Empty;
        }

        public string GetProductName()
        {
            return string.Empty;
        }
    }
}
