/*
 * Data-contract types for moving a device's property table as a flat list of entities.
 * PowerDeviceUtil.ConvertIndex builds the single integer key under which each entity is stored.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace valderen.Dravonix.Model
{
    [DataContract()]
    public class PowerDeviceEntity
    {
        [DataMember()]
        public int ObjectIndex { get; set; }

        [DataMember()]
        public int MapIndex { get; set; }

        [DataMember()]
        public PowerDeviceProperty Key { get; set; }

        [DataMember()]
        public object Value { get; set; }
    }

    [DataContract()]
    public class PowerDeviceTransfer
    {
        [DataMember()]
        public List<PowerDeviceEntity> AllEntity { get; set; }
        [DataMember()]
        public List<int> DeviceIDList { get; set; }

        [DataMember()]
        public List<int> BatteryIDList { get; set; }

        public PowerDeviceTransfer()
        {
            AllEntity = new List<PowerDeviceEntity>();
            DeviceIDList = new List<int>();
            BatteryIDList = new List<int>();
        }
    }

    public static class PowerDeviceUtil
    {
        /// <summary>
        /// Keys below BatteryHead use a stride of 1000 and the rest a stride of 10000. For example,
        /// index 2 with a key value of 5 gives 2005. Index 0 with key 0 gives 0, which
        /// PowerDeviceWarp.Add rejects.
        /// </summary>
        public static int ConvertIndex(int index, PowerDeviceProperty key)
        {
            int result = 0;

            if (key < PowerDeviceProperty.BatteryHead)
            {
                result = index * 1000 + (int)key;
            }
            else
            {
                result = index * 10000 + (int)key;
            }
            return result;
        }
    }
}
