/*
 * Holds the monitor templates and keeps them grouped by computer and by server relation. Computer
 * monitors are keyed by ComputerID in m_mapAllComputer, relation monitors by RelationID in
 * m_mapAllRelation. Every monitor passes through LoadMonitor, which assigns new MonitorIDs from
 * m_maxMonitorID, decides which map the monitor joins, and adds the health rule to computer
 * monitors. LoadData must run first, loading stored monitors, then relations, then clients,
 * because new relation and client monitors are cloned from the default relation template. Later
 * calls edit rules, collect new or changed rules and monitors for saving, and run ScheduleCheck,
 * which drains an Alarm2DevicePack through each computer's monitor.
 */
using System;
using System.Collections.Generic;

namespace valderen.Dravonix.Remote
{
    /// <summary>
    /// 管理監控設備與監控條件
    /// </summary>
    public class Alarm2MonitorPool
    {
        /// <summary>
        /// 與Server建立的預設樣版
        /// </summary>
        private Alarm2Monitor m_defaultRelationMonitor;
        /// <summary>
        /// 與Server的特殊樣版, 例如Gemini, Zeus, Z-Sevice
        /// </summary>
        private Alarm2Monitor m_specialMonitor;
        /// <summary>
        /// 與Server的Health條件樣版
        /// </summary>
        private Alarm2Monitor m_healthMonitor;

        /// <summary>
        /// 所有監控設備
        /// </summary>
        private Dictionary<int, Alarm2Monitor> m_mapAllComputer = new Dictionary<int, Alarm2Monitor>();
        /// <summary>
        /// 所有與Server連線設定樣版
        /// </summary>
        private Dictionary<int, Alarm2Monitor> m_mapAllRelation = new Dictionary<int, Alarm2Monitor>();
        /// <summary>
        /// 內部監控設備監控條件樣版的最大編號
        /// </summary>
        private int m_maxMonitorID;

        public Alarm2MonitorPool()
        {
        }
        /// <summary>
        /// 進行監控資料載入動作
        /// </summary>
        /// <param name="vInfos">監控設備資料</param>
        /// <param name="vRelation">Server連線設定資料</param>
        /// <param name="vMonitors">內部監控設備監控條件樣版</param>
        public void LoadData(List<ComputerInfo> vInfos, List<ComputerRelation> vRelation, List<Alarm2Monitor> vMonitors)
        {
            // Stored monitors load first, so m_maxMonitorID already holds their largest id before
            // any new monitor is numbered.
            foreach (Alarm2Monitor temp in vMonitors)
            {
                LoadMonitor(temp);
            }
            // Only when no stored monitor became the default template is a created one loaded. It
            // goes through LoadMonitor like any other monitor, so it is numbered and mapped the
            // same way.
            if (m_defaultRelationMonitor == null)
            {
                LoadMonitor(Alarm2Creator.CreateDefaultMonitor());
            }

            if (m_specialMonitor == null)
            {
                m_specialMonitor = Alarm2Creator.CreateSpecialMonitor();
            }
            
            // Relations load before clients. A client whose default-template clone is unavailable
            // falls back to m_mapAllRelation, so that map must already be filled.
            foreach (ComputerRelation relation in vRelation)
            {
                LoadRelation(relation);
            }
            foreach (ComputerInfo computer in vInfos)
            {
                LoadClient(computer);
            }
        }
        private void LoadMonitor(Alarm2Monitor monitor)
        {
            // Rules whose action is not SendToServer are marked to be skipped. This holds for
            // every monitor loaded, including clones and created defaults.
            foreach (Alarm2Compare item in monitor.AllRule)
            {
                // Only check rules if the action is set to SendToServer.
                if (item.Action != AlertActionType.SendToServer)
                {
                    // Don't check it
                    item.SkipCompare = true;
                }
            }
            // A MonitorID of 0 marks a monitor with no stored id. It takes the next number; for
            // example, if stored ids go up to 41, the next new monitor is given 42.
            if (monitor.MonitorID == 0)
            {
                // 新資料
                m_maxMonitorID++;
                monitor.SetNewInsert(m_maxMonitorID);
            }
            else
            {
                // Stored ids only raise the maximum, so an id at or below it leaves the counter
                // unchanged.
                if (monitor.MonitorID > 0 && monitor.MonitorID > m_maxMonitorID)
                {
                    m_maxMonitorID = monitor.MonitorID;
                }
            }
            // A computer monitor is mapped only when its RelationID is 0 or -5. The first one for
            // a ComputerID stays in the map and later ones are not added.
            if (monitor.ComputerID > 0)
            {
                // 監控設備且RelationID=0
                if (monitor.RelationID == 0 || monitor.RelationID == -5)
                {
                    if (!m_mapAllComputer.ContainsKey(monitor.ComputerID))
                    {
                        m_mapAllComputer.Add(monitor.ComputerID, monitor);
                    }
                }
            }
            else
            {
                // A relation template needs ComputerID 0 and a non-zero RelationID. A monitor with
                // both ids 0, or with a negative ComputerID, joins neither map.
                if (monitor.ComputerID == 0 && monitor.RelationID != 0)
                {
                    if (!m_mapAllRelation.ContainsKey(monitor.RelationID))
                    {
                        m_mapAllRelation.Add(monitor.RelationID, monitor);
                    }
                    // RelationID -1 becomes the default template, even if an earlier -1 entry
                    // already holds the map slot.
                    if (monitor.RelationID == -1)
                    {
                        // 預設樣版
                        m_defaultRelationMonitor = monitor;
                    }
                }
            }
            // This applies to every monitor with a positive ComputerID, even when the RelationID
            // check above kept it out of the map.
            if (monitor.ComputerID > 0)
            {
                // 若是監控設備則要額外處理Health
                if (m_healthMonitor == null)
                {
                    // 還沒有載入時
                    m_healthMonitor = Alarm2Creator.CreateHealthMonitor();
                }
                // Only the first rule of the health template is loaded into the monitor. The
                // health template is created once and then shared by every later computer monitor.
                monitor.LoadRule(m_healthMonitor.AllRule[0]);
            }

        }
        /// <summary>
        /// 加入單一監控設備資料
        /// </summary>
        /// <param name="computer">監控設備資料</param>
        public void LoadClient(ComputerInfo computer)
        {
            // A computer that already has a monitor is left as is, so calling LoadClient again
            // does not reset its rules.
            if (!m_mapAllComputer.ContainsKey(computer.ComputerID))
            {
                Alarm2Monitor rule = ConvertInfoToRule(computer, true);
                if (rule != null)
                {
                    LoadMonitor(rule);
                }
            }
        }
        /// <summary>
        /// 將監控設備的屬性轉換為監控規則，例如：STD, VPro, VProPECI, SE的不同條件
        /// </summary>
        /// <param name="computer"></param>
        /// <param name="bCreateClient">true:表示第一次產生設備與PC1SConsole的連線，例如：當有新設備加入時。false:更新連線</param>
        /// <returns></returns>
        private Alarm2Monitor ConvertInfoToRule(ComputerInfo computer, bool bCreateClient)
        {
            Alarm2Monitor rule = null;
            // For a new client the default template is cloned. Only if the default is missing is
            // the computer's relation template looked up; with neither available the result is
            // null.
            if (bCreateClient && m_defaultRelationMonitor != null)
            {
                // 第一次建立監控設備與Server的Relation
                rule = m_defaultRelationMonitor.Clone();
            }
            else
            {
                // On reconnect, the relation id comes from computer.GetRelationID with
                // ModifyRelationType. An id that is not in the map gives a null result, and the
                // caller then skips the computer.
                int relationID = computer.GetRelationID(computer.ModifyRelationType);
                if (m_mapAllRelation.ContainsKey(relationID))
                {
                    rule = m_mapAllRelation[relationID].Clone();
                }

            }
            if (rule != null)
            {
                // Zeus-series computers have the special rules merged into their cloned rule set
                // when a special template exists.
                if (computer.IsZeusSeries())
                {
                    if (m_specialMonitor != null)
                    {
                        rule.ModifyRule(m_specialMonitor.AllRule);
                    }
                }
                rule.ComputerID = computer.ComputerID;
                // The clone is turned into a computer monitor: ComputerID is set and RelationID is
                // 0, which puts it into m_mapAllComputer once it passes through LoadMonitor.
                rule.RelationID = 0;
            }
            return rule;
        }
        /// <summary>
        /// 刪除指定監控設備
        /// </summary>
        /// <param name="vComputer">刪除指定監控設備的ComputerID</param>
        /// <returns>要刪除設備在資料庫的MonitorID</returns>
        public List<int> DeleteClient(List<ComputerInfo> vComputer)
        {
            List<int> vDeleteID = new List<int>();

            foreach (ComputerInfo info in vComputer)
            {
                // Unknown ComputerIDs are skipped, so the returned list holds one MonitorID for
                // each computer actually removed, ready for deleting the stored rows.
                if (m_mapAllComputer.ContainsKey(info.ComputerID))
                {
                    vDeleteID.Add(m_mapAllComputer[info.ComputerID].MonitorID);
                    // DeleteDataItem 在OnlineMonitor會清除資料，所以使用前先做
                    m_mapAllComputer[info.ComputerID].Release();
                    m_mapAllComputer.Remove(info.ComputerID);

                }
            }
           
            return vDeleteID;
        }
        /// <summary>
        /// 加入監控設備與Server的連線
        /// </summary>
        /// <param name="relation">Relation設定資料</param>
        public void LoadRelation(ComputerRelation relation)
        {
            // Known RelationIDs are ignored. Without a default template nothing is created, so the
            // relation stays absent from the map.
            if (!m_mapAllRelation.ContainsKey(relation.RelationID))
            {
                if (m_defaultRelationMonitor != null)
                {
                    Alarm2Monitor rule = m_defaultRelationMonitor.Clone();
                    // The clone gets ComputerID 0 and the relation's id, so LoadMonitor files it
                    // as a relation template when the RelationID is non-zero.
                    rule.ComputerID = 0;
                    rule.RelationID = relation.RelationID;
                    LoadMonitor(rule);
                }
            }
            
        }
        /// <summary>
        /// 刪除與Server的連線
        /// </summary>
        /// <param name="vRelations">指定RelationID</param>
        /// <returns>要刪除的設備在資料庫的MonitorID</returns>
        public List<int> DeleteRelation(List<ComputerRelation> vRelations)
        {
            List<int> vDeleteID = new List<int>();

            foreach (ComputerRelation relation in vRelations)
            {
                if (m_mapAllRelation.ContainsKey(relation.RelationID))
                {
                    vDeleteID.Add(m_mapAllRelation[relation.RelationID].MonitorID);
                    // DeleteRelationItem 在OnlineMonitor會清除資料，所以使用前先做
                    m_mapAllRelation[relation.RelationID].Release();
                    m_mapAllRelation.Remove(relation.RelationID);
                    
                }
            }

            return vDeleteID;
        }

        /// <summary>
        /// 更新監控設備的監控條件
        /// </summary> 
        /// <param name="vRules">監控條件</param>
        /// <param name="vComputers">指定條件的監控設備編號</param>
        public void UpdateClientRule(List<Alarm2Compare> vRules, List<int> vComputers)
        {
            foreach (int computerID in vComputers)
            {
                if (m_mapAllComputer.ContainsKey(computerID))
                {
                    m_mapAllComputer[computerID].ModifyRule(vRules);
                }
            }
        }
        /// <summary>
        /// 更新與Server的監控條件
        /// </summary>
        /// <param name="vRules">監控條件</param>
        /// <param name="vRelation">條件與Server的RelationID</param>
        /// <param name="bApplyAll">true:全部指定為傳入的條件。false:只指定傳入的vRelation的條件</param>
        public void UpdateRelationRule(List<Alarm2Compare> vRules, List<int> vRelation, bool bApplyAll)
        {
            if (bApplyAll)
            {
                // With bApplyAll, vRelation is not read and every relation template gets the
                // rules.
                foreach (KeyValuePair<int, Alarm2Monitor> pair in m_mapAllRelation)
                {
                    pair.Value.ModifyRule(vRules);
                }
            }
            else
            {
                foreach (int relationID in vRelation)
                {
                    if (m_mapAllRelation.ContainsKey(relationID))
                    {
                        m_mapAllRelation[relationID].ModifyRule(vRules);
                    }
                }
            }
        }
        /// <summary>
        /// 取得所有更新後的條件
        /// </summary>
        /// <param name="vAddList">新增的條件</param>
        /// <param name="vModifyList">更新的條件</param>
        public void GetModifyRule(List<Alarm2Compare> vAddList, List<Alarm2Compare> vModifyList)
        {
            foreach (KeyValuePair<int, Alarm2Monitor> pair in m_mapAllRelation)
            {
                pair.Value.GetModifyRule(vAddList, vModifyList);
            }

            foreach (KeyValuePair<int, Alarm2Monitor> pair in m_mapAllComputer)
            {
                pair.Value.GetModifyRule(vAddList, vModifyList);
            }
           
        }
        /// <summary>
        /// 取得更新的監控條件
        /// </summary>
        /// <param name="vAddList">新增的監控條件</param>
        /// <param name="vModifyList">更新的監控條件</param>
        public void GetModifyMonitor(List<Alarm2Monitor> vAddList, List<Alarm2Monitor> vModifyList)
        {
            // A new monitor goes only to vAddList, even if it also needs saving. Each flag is
            // cleared once the monitor is collected, so a second call returns nothing until
            // something changes again.
            foreach (KeyValuePair<int, Alarm2Monitor> pair in m_mapAllRelation)
            {
                if (pair.Value.NewInsert)
                {
                    vAddList.Add(pair.Value);
                    pair.Value.NewInsert = false;
                }
                else if (pair.Value.NeedSave)
                {
                    vModifyList.Add(pair.Value);
                    pair.Value.NeedSave = false;
                }
            }
            foreach (KeyValuePair<int, Alarm2Monitor> pair in m_mapAllComputer)
            {
                if (pair.Value.NewInsert)
                {
                    vAddList.Add(pair.Value);
                    pair.Value.NewInsert = false;
                }
                else if (pair.Value.NeedSave)
                {
                    vModifyList.Add(pair.Value);
                    pair.Value.NeedSave = false;
                }
            }
        }
        /// <summary>
        /// 連線更新監控設備
        /// </summary>
        /// <param name="vComputer">監控設備資料</param>
        public void UpdateRelationConnect(List<ComputerInfo> vComputer)
        {
            foreach (ComputerInfo computer in vComputer)
            {
                bool bClear = true;
                // MQTT clients keep their existing rules (bClear false). Every other client type
                // has them cleared when the new relation rules are connected.
                if (computer.GetClientType() == ProtocolType.MQTT)
                {
                    // MQTT架構中server主動進行設備填補
                    bClear = false;
                }
                if (m_mapAllComputer.ContainsKey(computer.ComputerID))
                {
                    
                    // Only computers that already have a monitor are reconnected. The clone built
                    // here only supplies its rules and is not stored.
                    Alarm2Monitor rule = ConvertInfoToRule(computer, false);
                    if (rule != null)
                    {
                        m_mapAllComputer[computer.ComputerID].ConnectNewRelationRule(rule.AllRule, bClear);
                    }
                }

            }
        }
        /// <summary>
        /// 取得所有需要同步規則的監控設備
        /// </summary>
        /// <param name="vList">需要同步規則的監控設備</param>
        public void CollectSyncRule(List<int> vList)
        {
            foreach (KeyValuePair<int, Alarm2Monitor> pair in m_mapAllComputer)
            {
                // Only stored monitors can carry RelationID -5, since ConvertInfoToRule always
                // sets RelationID to 0.
                if (pair.Value.RelationID == -5)
                {
                    vList.Add(pair.Value.ComputerID);
                }
            }
        }
        /// <summary>
        /// 更新設備最後檢查監控的時間
        /// </summary>
        /// <param name="device">送來檢查監控的設備</param>
        /// <param name="pack">包裝要檢查的設備</param>
        public void ScheduleCheck(Alarm2Passport device, Alarm2DevicePack pack)
        {
            // One timestamp is set for the whole pack. The same passport object is then refilled
            // for each computer and battery before it is compared.
            device.CompareTime = DateTime.UtcNow;
            // Both loops drain the pack's cursors, so the pack cannot be checked again afterwards.
            while (pack.IsComputerValid)
            {
                Alarm2Passport p1 = pack.GetComputer(device);
                if (p1 != null && m_mapAllComputer.ContainsKey(p1.ComputerID))
                {
                    m_mapAllComputer[p1.ComputerID].Compare(p1);
                }
            }
            // Batteries are compared against their owning computer's monitor, looked up by the
            // passport's ComputerID.
            while (pack.IsBatteryValid)
            {
                Alarm2Passport p2 = pack.GetBattery(device);
                if (p2 != null && m_mapAllComputer.ContainsKey(p2.ComputerID))
                {
                    m_mapAllComputer[p2.ComputerID].Compare(p2);
                }
            }
        }
        /// <summary>
        /// 取得指定設備的監控條件
        /// </summary>
        /// <param name="computerID">指定設備的監控編號</param>
        /// <returns>指定設備的監控條件</returns>
        public Alarm2Monitor GetMonitor(int computerID)
        {
            if (m_mapAllComputer.ContainsKey(computerID))
            {
                return m_mapAllComputer[computerID];
            }
            else
            {
                // An unknown computer gets a new empty monitor rather than null. It is not added
                // to the map.
                return new Alarm2Monitor();
            }
        }
    }
}
