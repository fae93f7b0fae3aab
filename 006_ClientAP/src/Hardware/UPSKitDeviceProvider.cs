/*
 * Creates the UPS kit collector on first use and reports the result of its Sync.
 */
namespace ClientAP.Hardware
{
    class UPSKitDeviceProvider : UPowerDeviceProvider
    {
        protected override bool ScanCollector()
        {
            if (Collector == null)
            {
                Collector = new UPSKitCollector();
            }

            return Collector.Sync();
        }
    }
}
