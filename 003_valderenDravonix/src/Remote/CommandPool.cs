/*
 * Holds every known CommandTask keyed by CommandID and issues new IDs from a running counter.
 * Lookups by ID or GUID return a new empty CommandTask when nothing matches, so callers test
 * IsValid instead of null; FindExtractCommand instead returns null. The class has no locking of
 * its own, and CommandManager calls it only while holding its lock.
 */
using System;
using System.Collections.Generic;

namespace valderen.Dravonix.Remote
{
    public class CommandPool
    {
        public CommandPool()
        {
        }

        /// <summary>
        /// The counter always holds the highest ID issued or loaded, and Add increments it before
        /// use.
        /// </summary>
        private int m_lastCmdID = 0;

        private Dictionary<int, CommandTask> m_mapAllCommand = new Dictionary<int, CommandTask>();

        public int LastCommandID
        {
            get
            {
                return m_lastCmdID;
            }
            set
            {
                m_lastCmdID = value;
            }
        }
                        
        public void LoadCommand(CommandTask cmd)
        {
            // Duplicate IDs are ignored, so the first task loaded under an ID wins. A loaded ID
            // above the counter raises it.
            if (!m_mapAllCommand.ContainsKey(cmd.CommandID))
            {
                m_mapAllCommand.Add(cmd.CommandID, cmd);
                if (cmd.CommandID > m_lastCmdID)
                {
                    m_lastCmdID = cmd.CommandID;
                }
            }
        }

        public void DeleteCommand(List<int> vCmds)
        {
            foreach (int ID in vCmds)
            {
                if (m_mapAllCommand.ContainsKey(ID))
                {
                    // Each task is released before it leaves the map. IDs not present are skipped.
                    m_mapAllCommand[ID].Release();
                    m_mapAllCommand.Remove(ID);
                }
            }
        }

        public CommandTask GetCommand(int ID)
        {
            if (m_mapAllCommand.ContainsKey(ID))
            {
                return m_mapAllCommand[ID];
            }
            // A new empty task is returned for an unknown ID, never null.
            return new CommandTask();
        }

        public CommandTask GetCommand(string csGUID)
        {
            foreach (KeyValuePair<int, CommandTask> kv in m_mapAllCommand)
            {
                // The first task in dictionary order whose GUID matches is returned.
                if (kv.Value.IsGUIDEqueal(csGUID))
                {
                    return kv.Value;
                }
            }
            return new CommandTask();
        }

        public void Add(CommandTask task)
        {
            // The counter is incremented first, so IDs start at one above the stored value. From
            // 12, the next task gets 13.
            m_lastCmdID += 1;
            task.ConnectPack(m_lastCmdID);
            task.SubmitDate = DateTime.UtcNow;
            // New tasks always enter the pool as Running.
            task.UpdateStatus(CommandTaskStatus.Running);
            if (task.IsSchedule)
            {
                // Schedule dates are stored in UTC because CommandManager compares them with
                // DateTime.UtcNow.
                task.ScheduleDate = task.ScheduleDate.ToUniversalTime();
            }
            LoadCommand(task);
        }

        public bool IsCommandExist(CommandTask cmd)
        {
            bool b = false;
            foreach (KeyValuePair<int, CommandTask> kv in m_mapAllCommand)
            {
                if (kv.Value.IsEqual(cmd))
                {
                    b = true;
                    break;
                }
            }
            return b;
        }

        public List<CommandTask> FindCommandStatus(CommandTaskStatus status)
        {
            List<CommandTask> vRet = new List<CommandTask>();
            foreach (KeyValuePair<int, CommandTask> kv in m_mapAllCommand)
            {
                if (kv.Value.Status == status)
                {
                    vRet.Add(kv.Value);
                }
            }
            return vRet;
        }

        public List<CommandTask> FindProgressCommand()
        {
            List<CommandTask> vRet = new List<CommandTask>();
            foreach (KeyValuePair<int, CommandTask> kv in m_mapAllCommand)
            {
                // Delete is included with the active statuses so that ScheduleCheck can purge
                // those tasks.
                if (kv.Value.Status == CommandTaskStatus.Running || kv.Value.Status == CommandTaskStatus.WaitCancel 
                    || kv.Value.Status == CommandTaskStatus.WaitDelete || kv.Value.Status == CommandTaskStatus.Delete)
                {
                    vRet.Add(kv.Value);
                }
            }
            return vRet;
        }

        public List<CommandTask> GetAllCommands()
        {
            List<CommandTask> vRet = new List<CommandTask>();
            foreach (KeyValuePair<int, CommandTask> kv in m_mapAllCommand)
            {
                vRet.Add(kv.Value);
            }
            // The sort gives callers ascending CommandID order, which QueryAllCommand relies on
            // for its -1 and -2 selectors.
            vRet.Sort((x, y) => x.CommandID.CompareTo(y.CommandID));
            return vRet;
        }

        public CommandTask FindExtractCommand(string csExtractGUID)
        {
            foreach (KeyValuePair<int, CommandTask> kv in m_mapAllCommand)
            {
                // Each update task's download parameter is compared with the GUID, and the first
                // match is returned.
                if (kv.Value.IsUpdateFile && kv.Value.FindDownloadCmd().Param == csExtractGUID)
                {
                    return kv.Value;
                }
            }
            return null;
        }
    }
}
