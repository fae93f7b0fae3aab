/*
 * Keeps an in-memory map from computer ID to a DeviceRelation that holds the computer's name and
 * its group, location and region IDs, and answers lookups against that map. Refresh rebuilds the
 * map from a full list, while LoadDevice, Update and the two Delete overloads change it step by
 * step. Deleting relations zeroes the matching IDs on devices instead of removing the devices.
 * Relation names and display orders come from the RelationPool given to the constructor. The
 * map-touching public methods share one static lock, and _Load and GetDeviceInRelation rely on
 * their callers already holding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace valderen.Dravonix.Relation
{
    public class DeviceMapping
    {
        /// <summary>
        /// Static, so every DeviceMapping instance in the process waits on this same lock.
        /// </summary>
        protected static readonly object _accessKey = new object();

        private RelationPool m_relationPool = null;
        private Dictionary<int, DeviceRelation> m_mapDevice = new Dictionary<int, DeviceRelation>();
        private String m_NAComputerName = String.Empty;

        public DeviceMapping(RelationPool pool)
        {
            m_relationPool = pool;

            InitialLangUI();
        }

        public void InitialLangUI()
        {
            // Reads the text again on each call, so calling this after a language switch changes
            // the fallback that TranslateName returns from then on.
            m_NAComputerName = LanguagePack.LangManager.Instance.LS("IDS_DATA_NA");
        }

        public void Refresh(List<ComputerInfo> vList)
        {
            lock (_accessKey)
            {
                // Clearing first drops computers that are missing from vList. If vList holds the
                // same ID twice, _Load merges the entries and the last one wins.
                m_mapDevice.Clear();

                foreach (var item in vList)
                {
                    _Load(item);
                }
            }
        }

        /// <summary>
        /// Adds a new DeviceRelation or overwrites every field of the existing one, so the same
        /// ComputerID can be passed again without Add throwing. Callers must hold _accessKey.
        /// </summary>
        private void _Load(ComputerInfo info)
        {
            // 由下往上關聯
            if (!m_mapDevice.ContainsKey(info.ComputerID))
            {
                DeviceRelation map = new DeviceRelation(info);
                m_mapDevice.Add(info.ComputerID, map);
            }
            else
            {
                m_mapDevice[info.ComputerID].Update(info);
            }
        }

        public void LoadDevice(ComputerInfo info)
        {
            lock (_accessKey)
            {
                _Load(info);
            }
        }

        /// <summary>
        /// Unlike Refresh, this keeps devices that are not in vList; listed ones are added or
        /// overwritten.
        /// </summary>
        public void Update(List<ComputerInfo> vList)
        {
            lock (_accessKey)
            {
                foreach (var item in vList)
                {
                    _Load(item);
                }
            }
        }

        public void Delete(List<ComputerInfo> vList)
        {
            lock (_accessKey)
            {
                foreach (var item in vList)
                {
                    if (m_mapDevice.ContainsKey(item.ComputerID))
                    {
                        m_mapDevice.Remove(item.ComputerID);
                    }
                }
            }
        }

        // 被delete的relation會大幅影響device的mapping，因此需reset有被刪的relation mapping為零
        public void Delete(List<ComputerRelation> vList)
        {
            lock (_accessKey)
            {
                foreach (var relation in vList)
                {
                    foreach (var device in this.m_mapDevice)
                    {
                        // Only the ID of the deleted relation's own type is compared. For example,
                        // deleting Location relation 7 clears LocationID on every device that has
                        // LocationID 7, and leaves alone a device whose GroupID is 7.
                        if (device.Value.GetRelationID(relation.Type) == relation.RelationID)
                        {
                            device.Value.Reset(relation.Type);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With bApplyAll set, this returns every mapped device and never reads vRelations.
        /// Otherwise it joins, in list order, the devices under each listed relation, so a device
        /// that matches two listed relations appears twice.
        /// </summary>
        public List<int> FindRelateComputer(List<int> vRelations, bool bApplyAll)
        {
            lock (_accessKey)
            {
                List<int> vResult = new List<int>();
                if (bApplyAll)
                {
                    foreach (var item in m_mapDevice)
                    {
                        vResult.Add(item.Value.DeviceID);
                    }
                }
                else
                {
                    foreach (var item in vRelations)
                    {
                        foreach (var sub in GetDeviceInRelation(item))
                        {
                            vResult.Add(sub);
                        }
                    }
                }

                return vResult;
            }
        }

        // 找出底下关連的device
        private List<int> GetDeviceInRelation(Int32 relationID)
        {
            List<int> vLisResult = new List<int>();

            foreach (var item in m_mapDevice)
            {
                // 若上面group, location或region關聯到這區就累計
                var device = item.Value;
                // The comparison ignores the relation's type. For example, relation 5 collects
                // both a device with GroupID 5 and one with RegionID 5.
                if (device.GroupID == relationID ||
                    device.LocationID == relationID ||
                    device.RegionID == relationID)
                {
                    vLisResult.Add(item.Value.DeviceID);
                }
            }

            return vLisResult;
        }

        public void UpdateRelationCount(List<ComputerRelation> vList)
        {
            lock (_accessKey)
            {
                foreach (var item in vList)
                {
                    // Writes the count back into each passed ComputerRelation, changing the
                    // caller's objects in place; a relation with no devices gets 0.
                    item.ClientCount = GetDeviceInRelation(item.RelationID).Count;
                }
            }
        }

        /// <summary>
        /// Reads the map under the lock. Unknown IDs get the localized N/A text.
        /// </summary>
        public string TranslateName(Int32 ID)
        {
            String strValue = String.Empty;
            lock (_accessKey)
            {
                if (m_mapDevice.ContainsKey(ID))
                {
                    // 由下往上關聯
                    strValue = m_mapDevice[ID].Name;
                }
                else
                {
                    strValue = m_NAComputerName;
                }
            }

            return strValue;
        }

        public bool IsDeviceExist(Int32 ID)
        {
            bool bResult = false;
            lock (_accessKey)
            {
                if (m_mapDevice.ContainsKey(ID))
                {
                    bResult = true;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Returns an empty string for an unknown computer or a null pool. Otherwise it returns the
        /// pool's name for the device's ID of that type, and that ID is 0 after the relation was
        /// deleted.
        /// </summary>
        public string QueryRelationName(ComputerRelationType type, Int32 ComputerID)
        {
            string strParentName = String.Empty;
            lock (_accessKey)
            {
                if (m_mapDevice.ContainsKey(ComputerID))
                {
                    int iRelationID = m_mapDevice[ComputerID].GetRelationID(type);
                    if (m_relationPool != null)
                    {
                        strParentName = m_relationPool.TranslateName(iRelationID);
                    }
                }
            }

            return strParentName;
        }

        public int QueryRelationOrder(ComputerRelationType type, Int32 ComputerID)
        {
            int iOrder = 0;
            lock (_accessKey)
            {
                if (m_mapDevice.ContainsKey(ComputerID))
                {
                    int iRelationID = m_mapDevice[ComputerID].GetRelationID(type);
                    if (m_relationPool != null)
                    {
                        iOrder = m_relationPool.GetDisplayOrder(iRelationID);
                    }
                }
            }

            return iOrder;
        }

        private string TranslateValidRelation(Int32 ComputerID)
        {
            // 項目順序 group/location/region
            StringBuilder strRelation = new StringBuilder();
            // The group name is always added, even when it is empty, while location and region are
            // added with a slash only for positive IDs. For example, group "A", location 0 and
            // region "R" give "A/R". QueryRelationName takes the lock on its own, so the lock
            // below is taken separately, not nested.
            strRelation.Append(QueryRelationName(ComputerRelationType.Group, ComputerID));

            lock (_accessKey)
            {
                if (m_mapDevice.ContainsKey(ComputerID))
                {
                    int iLocationID = m_mapDevice[ComputerID].GetRelationID(ComputerRelationType.Location);
                    if (iLocationID > 0)
                    {
                        strRelation.AppendFormat("/{0}", m_relationPool.TranslateName(iLocationID));
                    }

                    int iRegionID = m_mapDevice[ComputerID].GetRelationID(ComputerRelationType.Region);
                    if (iRegionID > 0)
                    {
                        strRelation.AppendFormat("/{0}", m_relationPool.TranslateName(iRegionID));
                    }
                }
            }

            return strRelation.ToString();
        }

        /// <summary>
        /// A Battery event is placed by its parent device, so ParentID is used and the text becomes
        /// the parent's name, a space, then the parent's path. Other types use ObjectID directly.
        /// </summary>
        public string TranslateRelation(Alarm2EventItem alarmEvent)
        {
            String strRelation = string.Empty;
            int DeviceID = alarmEvent.ObjectID;
            if (alarmEvent.Type == DeviceType.Battery)
            {
                DeviceID = alarmEvent.ParentID;
                strRelation = TranslateName(DeviceID) + " " + TranslateValidRelation(DeviceID);
            }
            else
            {
                strRelation = TranslateValidRelation(DeviceID);
            }

            return strRelation;
        }
    }
}
