/*
 * Holds the alarm rules of one computer or relation and tracks which rules must be written back.
 * Rules live both in AllRule, which is serialized, and in m_mapAllRule, keyed by type. LoadRule
 * keeps the two in step and admits at most one rule per type. Edits set NewInsert or NeedSave on
 * the monitor and its rules, and GetModifyRule hands each flagged rule out and clears the flag it
 * reported. Compare runs every rule that is neither skipped nor disabled against a device
 * passport.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace valderen.Dravonix.Remote
{
    [DataContractAttribute]
    public class Alarm2Monitor
    {      
        /// <summary>
        /// MonitorID is not a data member, so it is not serialized. IsValid requires it to be above
        /// 0, and SetNewInsert is where it gets assigned.
        /// </summary>
        public int MonitorID { get; set; }
        [DataMemberAttribute]
        public int ComputerID { get; set; }
        [DataMemberAttribute]
        // -1:default -5:wait sync
        public int RelationID { get; set; }
        [DataMemberAttribute]
        public DateTime ModifyTime { get; set; }
        [DataMemberAttribute]
        public List<Alarm2Compare> AllRule { get; set; }

        public bool NewInsert { get; set; }
        public bool NeedSave { get; set; }

        /// <summary>
        /// Lookup index over AllRule. LoadRule adds to both collections together, and Release
        /// clears both.
        /// </summary>
        protected Dictionary<AlertMonitorType, Alarm2Compare> m_mapAllRule = new Dictionary<AlertMonitorType, Alarm2Compare>();

        public Alarm2Monitor()
        {
            AllRule = new List<Alarm2Compare>();
        }

        /// <summary>
        /// Copy does not carry MonitorID, NewInsert or NeedSave. The rules are rebuilt through
        /// LoadRule, so the clone owns new rule objects stamped with its own MonitorID of 0.
        /// </summary>
        public Alarm2Monitor Clone()
        {
            Alarm2Monitor newone = new Alarm2Monitor();
            newone.Copy(this);
            return newone;
        }
        /// <summary>
        /// This is a merge rather than a replacement: rules whose type is already present are kept
        /// as they are.
        /// </summary>
        public void Copy(Alarm2Monitor input)
        {
            ComputerID = input.ComputerID;
            RelationID = input.RelationID;
            ModifyTime = input.ModifyTime; 
            
            foreach (Alarm2Compare rule in input.AllRule)
            {
                LoadRule(rule);
            }
        }

        /// <summary>
        /// For example, MonitorID 3 with ComputerID 7 is valid. MonitorID 3 with ComputerID 0 and
        /// RelationID -5 is not, and neither is any monitor whose MonitorID is 0.
        /// </summary>
        public bool IsValid()
        {
            bool ret = false;
            if (MonitorID > 0)
            {
                if (ComputerID > 0 || RelationID > 0)
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// A rule with a type that is already present is ignored without error. Each new rule is
        /// stamped with the current MonitorID.
        /// </summary>
        public void LoadRule(Alarm2Compare rule)
        {
            if (!m_mapAllRule.ContainsKey(rule.Type))
            {
                Alarm2Compare newCompare = Alarm2Creator.CreateRule(rule);
                newCompare.MonitorID = MonitorID;

                m_mapAllRule.Add(rule.Type, newCompare);
                AllRule.Add(newCompare);
            }
        }

        /// <summary>
        /// An ID of 0 or less leaves the monitor untouched.
        /// </summary>
        public void SetNewInsert(int ID)
        {
            if (ID > 0)
            {
                MonitorID = ID;
                NewInsert = true;
                this.ModifyTime = DateTime.UtcNow;
                foreach (Alarm2Compare rule in AllRule)
                {
                    rule.MonitorID = MonitorID;
                    rule.NewInsert = true;
                }
            }
        }

        /// <summary>
        /// An existing rule of the same type is overwritten through Copy and flagged NeedSave. A
        /// type not yet present is added and flagged NewInsert.
        /// </summary>
        public void ModifyRule(List<Alarm2Compare> vRules)
        {
            ModifyTime = DateTime.UtcNow;
            NeedSave = true;
            foreach (Alarm2Compare rule in vRules)
            {
                if (m_mapAllRule.ContainsKey(rule.Type))
                {
                    m_mapAllRule[rule.Type].Copy(rule);
                    m_mapAllRule[rule.Type].NeedSave = true;
                }
                else
                {
                    LoadRule(rule);
                    if (m_mapAllRule.ContainsKey(rule.Type))
                    {
                        m_mapAllRule[rule.Type].NewInsert = true;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the rule set match vRules. For example, if the monitor holds A, B and C and vRules
        /// holds A and D, then A is updated, D is added, and B and C are disabled but kept in
        /// AllRule.
        /// </summary>
        public void ConnectNewRelationRule(List<Alarm2Compare> vRules, bool bWaitSync)
        {
            ModifyTime = DateTime.UtcNow;
            if (bWaitSync)
            {
                RelationID = -5;
            }
            NeedSave = true;

            // Clearing the counts first stops tallies from an earlier call from keeping an
            // unlisted rule enabled.
            foreach (Alarm2Compare exist in AllRule)
            {
                exist.AccessCount = 0;
            }

            foreach (Alarm2Compare rule in vRules)
            {
                if (m_mapAllRule.ContainsKey(rule.Type))
                {
                    Alarm2Compare exist = m_mapAllRule[rule.Type];
                    exist.Copy(rule);
                    exist.NeedSave = true;
                    exist.AccessCount++;
                }
                else
                {
                    LoadRule(rule);
                    if (m_mapAllRule.ContainsKey(rule.Type))
                    {
                        Alarm2Compare exist = m_mapAllRule[rule.Type];
                        exist.NewInsert = true;
                        exist.AccessCount++;
                    }
                }
            }

            // 看起來一定要有
            // 在 ModifyRule 新增的 monitor 項目卻會被刪除
            foreach (Alarm2Compare rule in AllRule)
            {
                if (rule.AccessCount == 0)
                {
                    rule.Disable = true;
                    rule.NeedSave = true;
                }
                else
                {
                    // The count is reset so every call starts from zero.
                    rule.AccessCount = 0;
                }
            }
        }

        /// <summary>
        /// Has no effect unless this is a computer monitor in the wait-sync state.
        /// </summary>
        public void FinishDownloadRule()
        {
            if (ComputerID > 0 && RelationID == -5)
            {
                RelationID = 0;
                NeedSave = true;
            }
        }

        /// <summary>
        /// NewInsert takes precedence over NeedSave. A rule carrying both flags goes to vAddList
        /// now and keeps NeedSave, so it appears in vModifyList on the next call.
        /// </summary>
        public void GetModifyRule(List<Alarm2Compare> vAddList, List<Alarm2Compare> vModifyList)
        {
            foreach(Alarm2Compare rule in AllRule)
            {
                if (rule.NewInsert)
                {
                    vAddList.Add(rule);
                    rule.NewInsert = false;
                }
                else if (rule.NeedSave)
                {
                    vModifyList.Add(rule);
                    rule.NeedSave = false;
                }
            }
        }

        public void Release()
        {
            AllRule.Clear();
            m_mapAllRule.Clear();
        }

        public void Compare(Alarm2Passport device)
        {
            foreach (Alarm2Compare rule in AllRule)
            {
                // Disabled rules, such as those switched off by ConnectNewRelationRule, stay in
                // AllRule but are never evaluated.
                if (!rule.SkipCompare && !rule.Disable)
                {
                    rule.Compare(device);
                }
            }
        }

        /// <summary>
        /// The event's type is mapped back to a monitor type. If a rule of that type exists, its
        /// Message becomes NotifyMessage. IssueReport events fall back to their Remark, and any
        /// other event is left unchanged.
        /// </summary>
        public void UpdateEventProperty(Alarm2EventItem item)
        {
            AlertMonitorType monitorType = Alarm2Creator.ConvertMonitorType(item.AlertType);
            if (m_mapAllRule.ContainsKey(monitorType))
            {
                item.NotifyMessage = m_mapAllRule[monitorType].Message;
            }
            else if (item.AlertType == AlertMessageType.IssueReport)
            {
                item.NotifyMessage = item.Remark;
            }
        }

    }
}
