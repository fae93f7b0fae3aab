/*
 * Fetches all commands and the per-computer client commands in one call, then decides for each
 * list whether the display can be patched or must be reloaded. Each list is compared with a
 * caller-supplied dictionary of current items. Matching entries that changed are updated in place
 * and added to the update lists, while a count mismatch or an unknown key sets IsReload or
 * IsClientReload. Run also resolves the placeholders -1 and -2 in SelectedCommandID to a real
 * command ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagerAP.Command;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ShareUILibrary.Task;
using valderen.Dravonix.Remote;

namespace ManagerAP.Task
{
    public class CheckCommandTask : ConnectTask
    {
        /// <summary>
        /// QueryAllCommand's out parameters replace these lists wholesale, so after Run, vCommands
        /// and vClientCommands expose the latest results.
        /// </summary>
        List<CommandTask> m_vCommands = new List<CommandTask>();
        List<ClientCommandItem> m_vClientCommands = new List<ClientCommandItem>();

        public CheckCommandTask()
        {
            Name = "CheckCommandTask";
            vUpdateCommands = new List<CommandTaskItem>();
            vUpdateClientCommands = new List<ClientControlItem>();
        }

        public Dictionary<int, CommandTaskItem> vOldCommands { get; set; }
        public List<CommandTaskItem> vUpdateCommands { get; set; }

        public Dictionary<int, ClientControlItem> vOldClientCommands { get; set; }
        public List<ClientControlItem> vUpdateClientCommands { get; set; }

        public List<CommandTask> vCommands { get { return m_vCommands; } }
        public List<ClientCommandItem> vClientCommands { get { return m_vClientCommands; } }

        /// <summary>
        /// Run only ever sets these to true, never back to false.
        /// </summary>
        public bool IsReload { get; set; }
        public bool IsClientReload { get; set; }

        /// <summary>
        /// -1 means the first command and -2 the last; the unresolved value is what QueryAllCommand
        /// receives.
        /// </summary>
        public int SelectedCommandID { get; set; }

        protected override void Run()
        {
            if (!OClient.Instance.CheckValid())
                return;

            IonyxInfomation info = OClient.Instance.Info;
            if (info == null)
                return;

            try
            {
                info.QueryAllCommand(SelectedCommandID, out m_vCommands, out m_vClientCommands);

                if (vOldCommands.Count == m_vCommands.Count)
                {
                    foreach (CommandTask cmd in m_vCommands)
                    {
                        // An ID missing from the old set means the list changed shape, so the scan
                        // stops and a full reload is requested.
                        if (vOldCommands.ContainsKey(cmd.CommandID) == false)
                        {
                            IsReload = true;
                            break;
                        }

                        var item = vOldCommands[cmd.CommandID];
                        CommandTask cmd1 = item.Command;
                        if (cmd.IsModify(cmd1))
                        {
                            item.UpdateData(cmd);
                            vUpdateCommands.Add(item);
                        }
                    }
                }
                else
                {
                    IsReload = true;
                }

                if (m_vCommands.Count > 0)
                {
                    // With commands 5, 8 and 12 returned in that order, -2 becomes 12 and -1
                    // becomes 5; an empty result leaves the placeholder in place.
                    if (SelectedCommandID == -2)
                    {
                        SelectedCommandID = m_vCommands.Last().CommandID;
                    }
                    else if (SelectedCommandID == -1)
                    {
                        SelectedCommandID = m_vCommands.First().CommandID;
                    }
                }

                if (vOldClientCommands.Count == m_vClientCommands.Count)
                {
                    foreach (ClientCommandItem cmd in m_vClientCommands)
                    {
                        // Client commands are keyed by ComputerID, one entry per computer.
                        if (vOldClientCommands.ContainsKey(cmd.ComputerID) == false)
                        {
                            IsClientReload = true;
                            break;
                        }

                        var item = vOldClientCommands[cmd.ComputerID];
                        ClientCommandItem cmd1 = item.Item;
                        if (cmd.IsModify(cmd1))
                        {
                            item.UpdateData(cmd);
                            vUpdateClientCommands.Add(item);
                        }
                    }
                }
                else
                {
                    IsClientReload = true;
                }
            }

            catch (Exception exception)
            {
                // Errors here are only logged; they are not passed to TakeExecption.
                RuntimeLog.Instance.Exception("Check command status error,", exception);
            }
        }

        protected override void Release()
        {
            vUpdateCommands = null;
            vUpdateClientCommands = null;
        }
    }
}
