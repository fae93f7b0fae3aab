/*
 * Wraps one ComputerRelation for editing, exposing its fields read-only and tracking a pending
 * insert, save or delete through three flags that callers set and read.
 */
using System;

namespace valderen.Dravonix.Relation
{
    public class RelationItem
    {
        public bool NewInsert { get; set; }
        public bool NeedSave { get; set; }      // Wait Save
        public bool WaitDelete { get; set; }    // Wait Delete

        private ComputerRelation m_item;
        public Int32 ID
        {
            get
            {
                return m_item.RelationID;
            }
        }

        public ComputerRelation Relation
        {
            get
            {
                return m_item;
            }
        }

        public String Name
        {
            get
            {
                return m_item.Name;
            }
        }

        public Int32 DisplayOrder
        {
            get
            {
                return m_item.DisplayOrder;
            }
        }

        public ComputerRelationType Type
        {
            get
            {
                return m_item.Type;
            }
        }

        public RelationItem(ComputerRelation relation)
        {
            m_item = relation;
        }

        /// <summary>
        /// Passes the new values to the wrapped relation's own Update and then marks the item for
        /// saving; NewInsert and WaitDelete stay as they were.
        /// </summary>
        public void Update(ComputerRelation relation)
        {
            m_item.Update(relation);
            this.NeedSave = true;
        }
    }
}
