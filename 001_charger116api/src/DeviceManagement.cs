namespace charger_116_api
{
    /// <summary>
    /// Device lookup beside Hid. Bat keeps an instance but finds its charger through
    /// common.FindOutAllHidDevice, so nothing here is called yet.
    /// </summary>
    public class DeviceManagement
    {
    }
}
