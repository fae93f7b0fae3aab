/*
 * Process-wide holder of the computer relation pool and of the device mapping built on it, both
 * filled from the server client. DownloadRelation loads relations, and RefreshDevice or Refresh
 * loads the device list, all under the lock the Instance getter uses. UpdateRelationName fills an
 * info's group, location and region names from the pool. PrepareCheckDevice and FinishCheckDevice
 * bracket a pass over device IDs: an unknown ID marks a mismatch, and the finish step then reloads
 * the device list once.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using valderen.Dravonix;
using valderen.Dravonix.Relation;
using LanguagePack;

namespace ManagerAP.Model
{
    class RelationTracker
    {
        private static RelationTracker instance = null;
        /// <summary>
        /// Guards lazy creation and every download or refresh. Monitor locks are re-entrant, so
        /// RefreshDevice can run on a thread that already holds this lock.
        /// </summary>
        private static readonly object _accessKey = new object();

        RelationPool m_relationPool;
        /// <summary>
        /// Built over m_relationPool, so it must be created after the pool.
        /// </summary>
        DeviceMapping m_deviceMapping;

        public DeviceMapping DeviceMap { get { return m_deviceMapping; } }
        public RelationPool Relation { get { return m_relationPool; } }

        /// <summary>
        /// Set when a checked device ID is missing from the map; every device refresh and every
        /// FinishCheckDevice clears it.
        /// </summary>
        public bool ComputerNotMatch { get; set; }

        private RelationTracker()
        {
            Initial();
        }

        public static RelationTracker Instance
        {
            get
            {
                lock (_accessKey)
                {
                    if (instance == null)
                    {
                        instance = new RelationTracker();
                    }

                    return instance;
                }
            }
        }

        void Initial()
        {
            m_relationPool = new RelationPool();
            m_deviceMapping = new DeviceMapping(m_relationPool);

            // Subscribes for the life of the process, so both pools rebuild their UI text whenever
            // the language switches.
            LangManager.Instance.AddLanguageEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            m_relationPool.InitialLangUI();
            m_deviceMapping.InitialLangUI();
        }

        public void DownloadRelation()
        {
            lock (_accessKey)
            {
                // The server query runs while the lock is held, so other refreshes and Instance
                // access wait until it returns.
                List<ComputerRelation> vRelation = valderen.Dravonix.Task.OClient.Instance.Info.QueryAllComputerRelation();
                m_relationPool.Refresh(vRelation);
            }
        }

        public void RefreshDevice()
        {
            lock (_accessKey)
            {
                List<ComputerInfo> vList = valderen.Dravonix.Task.OClient.Instance.Info.QueryAllComputerInfo();
                _Refresh(vList);
            }
        }

        /// <summary>
        /// Unlocked core shared by RefreshDevice and Refresh; both callers hold _accessKey around
        /// it.
        /// </summary>
        void _Refresh(List<ComputerInfo> vList)
        {
            m_deviceMapping.Refresh(vList);
            ComputerNotMatch = false;
        }

        public void Refresh(List<ComputerInfo> vList)
        {
            lock (_accessKey)
            {
                _Refresh(vList);
            }
        }

        public void UpdateRelationName(ComputerInfo info)
        {
            UpdateRelationName(ComputerRelationType.Group, info);
            UpdateRelationName(ComputerRelationType.Location, info);
            UpdateRelationName(ComputerRelationType.Region, info);
        }

        /// <summary>
        /// Any type other than the three handled leaves info unchanged.
        /// </summary>
        public void UpdateRelationName(ComputerRelationType type, ComputerInfo info)
        {
            switch (type)
            {
                case ComputerRelationType.Group:
                    info.GroupName = m_relationPool.TranslateName(info.GroupID);
                    break;
                case ComputerRelationType.Location:
                    info.Location = m_relationPool.TranslateName(info.LocationID);
                    break;
                case ComputerRelationType.Region:
                    info.RegionName = m_relationPool.TranslateName(info.RegionID);
                    break;
            }
        }

        /// <summary>
        /// Only the first unknown ID in a pass matters; once the flag is set, later IDs are not
        /// looked up.
        /// </summary>
        public void PrepareCheckDevice(int ID)
        {
            if (!ComputerNotMatch)
            {
                if (!DeviceMap.IsDeviceExist(ID))
                {
                    ComputerNotMatch = true;
                }
            }
        }

        /// <summary>
        /// Reloads at most once per pass, on a mismatch or when forced, and clears the flag either
        /// way.
        /// </summary>
        public void FinishCheckDevice(bool bForceRefresh)
        {
            if (ComputerNotMatch || bForceRefresh)
            {
                RefreshDevice();
            }

            ComputerNotMatch = false;
        }
    }
}
