/*
 * Base for the SDK registers: a derived Scan fills a list of entities through AddEntity, and
 * Collect pushes every listed entity to the given wrapper. When m_bCacheEntity is false, Collect
 * clears the list before each Scan. When it is true, entries stay until Reset, so Scan must avoid
 * adding them twice.
 */
using System.Collections.Generic;
using System.Management;

using valderen.Dravonix;
using valderen.Dravonix.Model;

namespace valderen.Hardware
{
    class USDKRegister
    {
        public int ObjectIndex { get; set; }

        protected List<PowerDeviceEntity> m_vAllEntity = new List<PowerDeviceEntity>();

        public USDKRegister()
        {
            ObjectIndex = 0;
        }

        protected void AddEntity(PowerDeviceProperty key, object value)
        {
            // Entities whose object index and key map to an index of zero or below are dropped
            // silently.
            int iMapIndex = PowerDeviceUtil.ConvertIndex(ObjectIndex, key);
            if (iMapIndex > 0)
            {
                PowerDeviceEntity de = new PowerDeviceEntity()
                {
                    Key = key,
                    Value = value,
                    MapIndex = iMapIndex,
                    ObjectIndex = ObjectIndex
                };
                m_vAllEntity.Add(de);
            }
        }

        /// <summary>
        /// Returns the first entity with the key, or null; AddEntity does not stop duplicates.
        /// </summary>
        protected PowerDeviceEntity FindEntity(PowerDeviceProperty key)
        {
            PowerDeviceEntity result = null;
            foreach (PowerDeviceEntity all in m_vAllEntity)
            {
                if (all.Key == key)
                {
                    result = all;
                    break;
                }
            }
            return result;
        }

        protected PowerDeviceEntity RemoveEntity(PowerDeviceProperty key)
        {
            PowerDeviceEntity de = FindEntity(key);
            if (de != null)
            {
                m_vAllEntity.Remove(de);
            }
            return de;
        }

        protected virtual void Scan()
        {
            // implement in drive
        }

        /// <summary>
        /// Set by derived constructors; false by default.
        /// </summary>
        protected bool m_bCacheEntity;
        public void Collect(PowerDeviceWarp warpper)
        {
            if (!m_bCacheEntity)
            {
                m_vAllEntity.Clear();
            }

            Scan();
            foreach (PowerDeviceEntity entity in m_vAllEntity)
            {
                warpper.AddEntity(entity);
            }
        }

        public virtual void Reset()
        {
            m_vAllEntity.Clear();
        }
    }
}
