/*
 * Caches computer groups by RelationID along with two built-in entries, All (ID -1) and Default
 * (ID 0), whose names come from the language pack. Refresh rebuilds the cache from a full list,
 * Add assigns the next ID after the highest one seen, and Update and Delete change individual
 * entries. Lookups translate IDs to names and names to IDs, and list groups sorted by display
 * order. Every public method except InitialLangUI takes one static lock shared by all instances.
 */
using System;
using System.Collections.Generic;

namespace valderen.Dravonix.Relation
{
    public class RelationPool
    {
        /// <summary>
        /// Static, so every RelationPool instance shares this lock.
        /// </summary>
        protected static readonly object _accessKey = new object();
        /// <summary>
        /// Highest RelationID ever loaded. Refresh does not reset it, so the IDs handed out by Add
        /// keep rising.
        /// </summary>
        private int m_lastID = 0;
        private Dictionary<int, RelationItem> m_mapRelation = new Dictionary<int, RelationItem>();
        private ComputerRelation m_defaultRelation = new ComputerRelation();
        private ComputerRelation m_allRelation = new ComputerRelation();
        private string m_NARelationName = string.Empty;

        public RelationPool()
        {
            m_defaultRelation.RelationID = 0;
            // Negative display orders sort the built-in groups first, with All (-2) ahead of
            // Default (-1).
            m_defaultRelation.DisplayOrder = -1;
            m_allRelation.RelationID = -1;
            m_allRelation.DisplayOrder = -2;
            InitialLangUI();
        }

        /// <summary>
        /// Public so the built-in names and the N/A text can be reloaded from the language pack.
        /// </summary>
        public void InitialLangUI()
        {
            m_defaultRelation.Name = LanguagePack.LangManager.Instance.LS("IDS_GROUP_DEFAULT");
            m_allRelation.Name = LanguagePack.LangManager.Instance.LS("IDS_GROUP_ALL");
            m_NARelationName = LanguagePack.LangManager.Instance.LS("IDS_DATA_NA");
        }

        public void Refresh(List<ComputerRelation> vList)
        {
            lock (_accessKey)
            {
                m_mapRelation.Clear();
                // The built-in groups are loaded first, so a list entry with ID -1 or 0 updates
                // them instead of adding a second copy.
                _Load(m_allRelation);
                _Load(m_defaultRelation);
                foreach (ComputerRelation relation in vList) {
                    _Load(relation);
                }
            }
        }

        public ComputerRelation Add(ComputerRelation relation)
        {
            lock (_accessKey)
            {
                // For example, cached IDs -1, 0, 3 and 7 give m_lastID 7, so the new relation gets
                // 8. The caller's object is changed and returned.
                relation.RelationID = m_lastID + 1;
                _Load(relation, true);
                return relation;
            }
        }

        private void _Load(ComputerRelation item, bool bAdd = false)
        {
            // A new ID is wrapped in a RelationItem and raises m_lastID if higher. A known ID
            // updates the cached item in place.
            if (!m_mapRelation.ContainsKey(item.RelationID))
            {
                RelationItem cache = new RelationItem(item);
                if (bAdd)
                {
                    // NewInsert marks items created through Add rather than loaded from a list.
                    cache.NewInsert = true;
                }
                m_mapRelation.Add(item.RelationID, cache);
                if (item.RelationID > m_lastID)
                {
                    m_lastID = item.RelationID;
                }
            }
            else
            {
                m_mapRelation[item.RelationID].Update(item);
            }
        }

        public void Update(List<ComputerRelation> vRelation)
        {
            lock (_accessKey)
            {
                foreach (ComputerRelation relation in vRelation)
                {
                    _Load(relation);
                }
            }
        }

        public void Delete(List<ComputerRelation> vList)
        {
            lock (_accessKey)
            {
                foreach (ComputerRelation relation in vList)
                {
                    // Unknown IDs are ignored. A known item is flagged WaitDelete and then removed
                    // from the map.
                    if (m_mapRelation.ContainsKey(relation.RelationID))
                    {
                        m_mapRelation[relation.RelationID].WaitDelete = true;
                        m_mapRelation.Remove(relation.RelationID);
                    }
                }
            }
        }

        public string TranslateName(int RelationID)
        {
            lock (_accessKey)
            {
                string name = string.Empty;
                if (m_mapRelation.ContainsKey(RelationID))
                {
                    name = m_mapRelation[RelationID].Name;
                }
                else
                {
                    // ID 0 falls back to the Default name even when not cached. Any other unknown
                    // ID, such as 99, gets the localized N/A text.
                    if (RelationID == 0)
                    {
                        name = m_defaultRelation.Name;
                    }
                    else
                    {
                        name = m_NARelationName;
                    }
                }
                return name;
            }
        }

        public int QueryID(string name)
        {
            lock (_accessKey)
            {
                int value = 0;
                // Linear search for an exact, case-sensitive ordinal match; the first hit in
                // dictionary order wins. With no match it returns 0, which is also the Default
                // group's ID.
                foreach (KeyValuePair<int, RelationItem> kvp in m_mapRelation)
                {
                    if (string.CompareOrdinal(kvp.Value.Name, name) == 0)
                    {
                        value = kvp.Value.ID;
                        break;
                    }
                }
                return value;
            }
        }

        public int GetDisplayOrder(int RelationID)
        {
            lock (_accessKey)
            {
                if (m_mapRelation.ContainsKey(RelationID))
                {
                    return m_mapRelation[RelationID].DisplayOrder;
                }
                else
                {
                    // Unknown IDs sort as 0, after the built-in groups and alongside any groups
                    // whose order is 0.
                    return 0;
                }
            }
        }

        public List<ComputerRelation> GetRelation(ComputerRelationType type, bool bShowDefault)
        {
            lock (_accessKey)
            {
                List<ComputerRelation> vList = new List<ComputerRelation>();
                foreach (KeyValuePair<int, RelationItem> kvp in m_mapRelation)
                {
                    bool complyResult = true;
                    // bShowDefault picks exactly one built-in entry: true lists Default and hides
                    // All, false lists All and hides Default.
                    if (kvp.Value.ID == 0)//Default
                    {
                        if (bShowDefault)
                        {
                            complyResult = true;
                        }
                        else
                        {
                            complyResult = false;
                        }
                    }
                    else if (kvp.Value.ID == -1)//All
                    {
                        if (bShowDefault)
                        {
                            complyResult = false;
                        }
                        else
                        {
                            complyResult = true;
                        }
                    }
                    else if (type == ComputerRelationType.All)
                    {
                        complyResult = true;
                    }
                    else if (kvp.Value.Type != type)
                    {
                        complyResult = false;
                    }

                    if (complyResult)
                    {
                        vList.Add(kvp.Value.Relation);
                    }
                }
                // Sorted ascending by DisplayOrder, so All (-2) or Default (-1) precedes groups
                // with higher orders. For example, orders 2, -1 and 1 come out as -1, 1, 2.
                vList.Sort(delegate(ComputerRelation x, ComputerRelation y)
                {
                    return x.DisplayOrder.CompareTo(y.DisplayOrder);
                });
                return vList;
            }
        }
    }
}
