namespace charger_116_api
{
    /// <summary>
    /// Firmware upgrade of one charger interface, over the handles it is given.
    /// </summary>
    public class Upgrade
    {
        private common.HIDDeviceHandle devHandle;

        public Upgrade(common.HIDDeviceHandle devHandle)
        {
            this.devHandle = devHandle;
        }
    }
}
