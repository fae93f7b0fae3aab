/*
 * Acts as the process-wide entry point that joins a RelationPool and a DeviceMapping and keeps
 * them in step with the database. Initial must supply the DBAccess before LoadData runs. LoadData
 * creates both objects on its first call, reloads relations from the database and rebuilds the
 * device map. The client and relation methods use those objects, so LoadData must have run first.
 * Relation edits change the pool in memory before writing to the database, and most methods hold
 * the singleton's static lock while DeviceMapping takes its own.
 */
using System.Collections.Generic;
using System.Linq;
using valderen.Dravonix.DB;

namespace valderen.Dravonix.Relation
{
    public class RelationManager
    {
        #region "Singleton"
        private static RelationManager instance = null;
        private RelationManager()
        {
        }
        private static readonly object _accessKey = new object();

        public static RelationManager Instance
        {
            get
            {
                // Takes the lock on every access, not just the first, so the instance is created
                // only once even when several threads call at the same time.
                lock(_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new RelationManager();
                    }
                }
                return instance;
            }
        }
        #endregion

        private DBAccess m_dbAccess = null;
        private RelationPool m_relationPool = null;
        private DeviceMapping m_deviceMapping = null;

        public DeviceMapping DeviceMap
        {
            get
            {
                return m_deviceMapping;
            }
        }

        #region Initial & LoadData

        public void Initial(DBAccess db)
        {
            m_dbAccess = db;
        }

        public void LoadData(List<ComputerInfo> vComputer)
        {
            lock (_accessKey)
            {
                // Both objects are built once and reused by later LoadData calls. The mapping
                // holds this pool, so it resolves names against the refreshed relations.
                if (m_relationPool == null)
                {
                    m_relationPool = new RelationPool();
                }

                if (m_deviceMapping == null)
                {
                    m_deviceMapping = new DeviceMapping(m_relationPool);
                }

                var vRelation = m_dbAccess.QueryAllComputerRelation();

                m_relationPool.Refresh(vRelation);
                m_deviceMapping.Refresh(vComputer);
            }
        }

        public void LoadClient(ComputerInfo computer)
        {
            lock (_accessKey)
            {
                m_deviceMapping.LoadDevice(computer);
            }
        }

        public void UpdateClient(List<ComputerInfo> vComputer)
        {
            lock (_accessKey)
            {
                m_deviceMapping.Update(vComputer);
            }
        }

        public void DeleteClient(List<ComputerInfo> vComputer)
        {
            lock (_accessKey)
            {
                m_deviceMapping.Delete(vComputer);
            }
        }
        #endregion

        #region Relation

        /// <summary>
        /// Takes no manager lock. The list from the pool gets its ClientCount values filled in by
        /// DeviceMapping before it is returned.
        /// </summary>
        public List<ComputerRelation> GetAllRelation()
        {
            var vCopyList = m_relationPool.GetRelation(ComputerRelationType.All, false);
            m_deviceMapping.UpdateRelationCount(vCopyList);
            return vCopyList;
        }

        public List<int> FindRelateDevice(List<int> vRelations, bool bApplyAll)
        {
            return m_deviceMapping.FindRelateComputer(vRelations, bApplyAll);
        }

        public ComputerRelation AddRelation(ComputerRelation relation)
        {
            lock (_accessKey)
            {
                var newRec = m_relationPool.Add(relation);
                m_dbAccess.InsertComputerRelation(newRec);
                return newRec;
            }
        }

        public void UpdateRelation(List<ComputerRelation> vList)
        {
            lock (_accessKey)
            {
                m_relationPool.Update(vList);
                m_dbAccess.UpdateAllRelation(vList);
            }
        }

        public void DeleteRelation(List<ComputerRelation> vRelations, List<int> vMonitors)
        {
            lock (_accessKey)
            {
                m_relationPool.Delete(vRelations);
                // Devices that pointed at the deleted relations are zeroed in memory right after
                // the pool drops those relations; vMonitors is used only by the database call.
                m_deviceMapping.Delete(vRelations);
                m_dbAccess.DeleteRelation(vRelations, vMonitors);
            }
        }

        #endregion

        /// <summary>
        /// Reloads the localized N/A text in both the device map and the pool after a language
        /// change.
        /// </summary>
        public void ResetByLanguageChange()
        {
            lock (_accessKey)
            {
                m_deviceMapping.InitialLangUI();    
                m_relationPool.InitialLangUI();
            }
        }
    }
}
