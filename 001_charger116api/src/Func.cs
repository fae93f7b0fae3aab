namespace charger_116_api
{
    /// <summary>
    /// The functions of one charger interface; bat polls its battery bays.
    /// </summary>
    public class Func
    {
        public Bat bat;

        public Func(common.HIDDeviceHandle devHandle)
        {
            bat = new Bat(devHandle);
        }
    }
}
