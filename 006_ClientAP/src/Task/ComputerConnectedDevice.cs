using System.Collections.Generic;
using valderen.Dravonix;

namespace ClientAP.Task
{
    /// <summary>
    /// The computer and the batteries it holds, named as devices for the server's connect and
    /// rule calls.
    /// </summary>
    public class ComputerConnectedDevice
    {
        public ComputerConnectedDevice()
        {
            Computer = new DeviceUnit();
            vBattery = new List<DeviceUnit>();
        }

        public DeviceUnit Computer { get; set; }

        public List<DeviceUnit> vBattery { get; set; }

        public int BatteryCount
        {
            get
            {
                return vBattery.Count;
            }
        }

        public void SetComputer(ComputerInfo info)
        {
            Computer = new DeviceUnit { ObjectID = info.ComputerID, SN = info.ComputerSN, Type = DeviceType.Computer };
        }

        public void AppendBattery(BatteryInfo info)
        {
            vBattery.Add(new DeviceUnit { ObjectID = info.BatteryID, SN = info.BatterySN, Type = DeviceType.Battery });
        }

        public void Release()
        {
            vBattery.Clear();
        }
    }
}
