/*
 * Caches one snapshot of device and battery properties, keyed by the combined index from
 * PowerDeviceUtil.ConvertIndex. A subclass overrides ScanSDK to fill the cache through Add. Sync
 * clears the cache and rescans at most once every three seconds, and ForceSync clears the
 * timestamp to force a rescan. Entries with key DeviceIndex or BatteryIndex also record their
 * object index in the device and battery ID lists. Import and Export move the cache through
 * PowerDeviceTransfer.
 */
using System;
using System.Collections.Generic;

namespace valderen.Dravonix.Model
{
    public class PowerDeviceWarp
    {

        /// <summary>
        /// Stores each entity twice: the map gives lookup by combined index, and the list keeps
        /// insertion order for export.
        /// </summary>
        Dictionary<int, PowerDeviceEntity> m_mapAllType = new Dictionary<int, PowerDeviceEntity>();
        List<PowerDeviceEntity> m_vAllEntity = new List<PowerDeviceEntity>();

        protected readonly Object _propertyKey = new object();
        public int DeviceCount
        {
            get { lock (_propertyKey) { return m_vDeviceIDList.Count; } }
        }
        public List<int> Devices
        {
            // Returns a copy taken under the sync lock, so a running or later Sync does not change
            // what the caller is holding.
            get { lock (_accessKey) { return new List<int>(m_vDeviceIDList); } }
        }
        public bool Plugged
        {
            get { lock (_propertyKey) { return m_vDeviceIDList.Count > 0; } }
        }
        public int BatteryCount
        {
            get { lock (_propertyKey) { return m_vBatteryIDList.Count; } }
        }
        public List<int> Batteries
        {
            get { lock (_accessKey) { return new List<int>(m_vBatteryIDList); } }
        }
        public DeviceSync SyncStatus
        {
            get { lock (_propertyKey) { return m_sync; } }
            set { lock (_propertyKey) { m_sync = value; } }
        }

        private List<int> m_vDeviceIDList = new List<int>();
        private List<int> m_vBatteryIDList = new List<int>();

        private DeviceSync m_sync;
        private DateTime m_lastSync;
        /// <summary>
        /// Static, so one sync lock is shared by every instance of this class and its subclasses.
        /// </summary>
        static protected readonly Object _accessKey = new object();

        public PowerDeviceWarp()
        {
        }

        public bool Sync()
        {
            lock (_accessKey)
            {
                return _Sync();
            }
        }

        virtual protected void ScanSDK()
        {
        }

        /// <summary>
        /// m_lastSync starts at a default time, so the first call always scans. Later calls within
        /// three seconds skip the rescan but still report whether any device is cached.
        /// </summary>
        protected bool _Sync()
        {
            bool result = false;

            DateTime checkTime = DateTime.UtcNow;
            if ((checkTime - m_lastSync).TotalSeconds > 3)
            {
                m_lastSync = checkTime;
                // Reset must come before ScanSDK, because Add ignores indexes that are already
                // present and would otherwise keep stale values.
                Reset();
                ScanSDK();
            }

            if (DeviceCount > 0)
            {
                result = true;
            }

            return result;
        }

        public bool ForceSync()
        {
            lock (_accessKey)
            {
                // Resetting the timestamp makes the three-second check pass.
                m_lastSync = new DateTime();
                return _Sync();
            }
        }

        virtual public void ResumeFromSuspend()
        {
        }

        protected void Reset()
        {
            m_vDeviceIDList.Clear();
            m_vBatteryIDList.Clear();
            m_vAllEntity.Clear();
            m_mapAllType.Clear();
        }

        protected int ConvertIndex(int index, PowerDeviceProperty key)
        {
            return PowerDeviceUtil.ConvertIndex(index, key);
        }

        protected bool Add(int index, PowerDeviceProperty key, object value)
        {
            bool result = false;
            int mapIndex = ConvertIndex(index, key);
            // Combined index 0 is never stored, so Add returns false.
            if (mapIndex == 0)
            {
                return result;
            }
            // A duplicate key is ignored and Add returns false. The first value stays.
            if (!m_mapAllType.ContainsKey(mapIndex))
            {
                switch (key)
                {
                    case PowerDeviceProperty.DeviceIndex:
                        m_vDeviceIDList.Add(index);
                        break;
                    case PowerDeviceProperty.BatteryIndex:
                        m_vBatteryIDList.Add(index);
                        break;
                }
                var entity = new PowerDeviceEntity { Key = key, Value = value, MapIndex = mapIndex, ObjectIndex = index };
                m_mapAllType.Add(mapIndex, entity);
                m_vAllEntity.Add(entity);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Unlike Add, this uses the entity's own MapIndex and object without recomputing the
        /// index.
        /// </summary>
        public void AddEntity(PowerDeviceEntity entity)
        {
            if (!m_mapAllType.ContainsKey(entity.MapIndex))
            {
                switch (entity.Key)
                {
                    case PowerDeviceProperty.DeviceIndex:
                        m_vDeviceIDList.Add(entity.ObjectIndex);
                        break;
                    case PowerDeviceProperty.BatteryIndex:
                        m_vBatteryIDList.Add(entity.ObjectIndex);
                        break;
                }
                m_mapAllType.Add(entity.MapIndex, entity);
                m_vAllEntity.Add(entity);
            }
        }

        /// <summary>
        /// Appends to the caller's list instead of replacing it, so several instances can export
        /// into one list.
        /// </summary>
        public void ExportAllEntity(List<PowerDeviceEntity> vEntity)
        {
            foreach (var item in m_vAllEntity)
            {
                vEntity.Add(item);
            }
        }

        public object Get(int index, PowerDeviceProperty key)
        {
            lock (_accessKey)
            {
                int mapIndex = ConvertIndex(index, key);
                if (m_mapAllType.ContainsKey(mapIndex))
                {
                    return m_mapAllType[mapIndex].Value;
                }
                // A missing entry returns a boxed int 0, not null.
                return 0;
            }
        }

        protected PowerDeviceEntity _GetEntity(int index, PowerDeviceProperty key)
        {
            int mapIndex = ConvertIndex(index, key);
            if (m_mapAllType.ContainsKey(mapIndex))
            {
                return m_mapAllType[mapIndex];
            }
            return null;
        }

        public bool Check(int index, PowerDeviceProperty key)
        {
            lock (_accessKey)
            {
                bool res = false;
                int mapIndex = ConvertIndex(index, key);
                if (m_mapAllType.ContainsKey(mapIndex))
                {
                    res = true;
                }
                return res;
            }
        }

        /// <summary>
        /// Recomputes each combined index through Add, so entities already present are skipped.
        /// </summary>
        public void Import(PowerDeviceTransfer transfer)
        {
            foreach (var item in transfer.AllEntity)
            {
                Add(item.ObjectIndex, item.Key, item.Value);
            }
        }

        /// <summary>
        /// The new transfer shares the entity objects; only the list is new. The ID lists are not
        /// filled.
        /// </summary>
        public PowerDeviceTransfer Export()
        {
            lock (_accessKey)
            {
                var transfer = new PowerDeviceTransfer();
                foreach (var entity in m_vAllEntity)
                {
                    transfer.AllEntity.Add(entity);
                }
                return transfer;
            }
        }
    }
}
