// Stand-in for p09Capi.Dev (one UPS kit of the vendor API, a device host, not served). Only the
// members ClientAP reads: its charger board and its batteries.
namespace p09Capi
{
    public class Dev
    {
        public Charger charger = new Charger();
        public Battery battery = new Battery();
    }
}
