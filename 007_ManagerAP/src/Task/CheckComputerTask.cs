/*
 * Compares a current list of computers with a previously captured map of monitor items keyed by
 * ComputerID, telling whether membership changed or only individual entries changed. The caller
 * must set vOldInfo before running, and can set vOfflineInfo to compare against that list instead
 * of querying the service. After Run, IsModify true means membership differs, while vUpdateInfo
 * holds existing items refreshed in place. Release clears all three lists.
 */
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ManagerAP.Monitor;
using ManagerAP.Model;

using System;
using System.Collections.Generic;

namespace ManagerAP.Task
{
    public class CheckComputerTask : ShareUILibrary.Task.ConnectTask
    {
        public CheckComputerTask()
        {
            Name = "CheckComputerTask";
            vUpdateInfo = new List<ComputerMonitorItem>();
        }

        public Dictionary<int, ComputerMonitorItem> vOldInfo { get; set; }

        public List<ComputerMonitorItem> vUpdateInfo { get; set; }

        public bool IsModify { get; set; }

        public List<valderen.Dravonix.ComputerInfo> vOfflineInfo { get; set; }

        protected override void Run()
        {
            if (!OClient.Instance.CheckValid())
            {
                return;
            }

            IonyxInfomation info = OClient.Instance.Info;
            if (info == null)
            {
                return;
            }

            // Without the old map there is nothing to compare against, so IsModify and vUpdateInfo
            // are left untouched.
            if (vOldInfo == null)
            {
                return;
            }

            try
            {
                IsModify = false;
                List<valderen.Dravonix.ComputerInfo> computerInfo = null;
                if (vOfflineInfo != null && vOfflineInfo.Count > 0)
                {
                    computerInfo = vOfflineInfo;
                }
                else
                {
                    computerInfo = info.QueryAllComputerInfo();
                }

                // Equal counts allow per-entry comparison. An ID missing from the map then means
                // membership changed: old {1,2} and new {1,3} make IsModify true when 3 is
                // reached, and the loop stops there.
                if (computerInfo.Count == vOldInfo.Count)
                {
                    foreach (valderen.Dravonix.ComputerInfo new_co in computerInfo)
                    {
                        if (!vOldInfo.ContainsKey(new_co.ComputerID))
                        {
                            IsModify = true;
                            break;
                        }
                        else
                        {
                            ComputerMonitorItem item = vOldInfo[new_co.ComputerID];
                            valderen.Dravonix.ComputerInfo old_co = item.Info;
                            if (new_co.IsModify(old_co) || new_co.LastMonitor.IsModify(old_co.LastMonitor))
                            {
                                // The relation name is updated on the new record before the
                                // existing item takes its data, and that same item object is what
                                // vUpdateInfo receives.
                                RelationTracker.Instance.UpdateRelationName(new_co);
                                item.UpdateData(new_co);
                                vUpdateInfo.Add(item);
                            }
                        }
                    }
                }
                else
                {
                    // A different count means computers were added or removed, so no per-entry
                    // updates are collected.
                    IsModify = true;
                }
            }
            catch (System.Exception ex)
            {
                // IsModify keeps whatever value it had when the failure occurred.
                RuntimeLog.Instance.Exception("CheckComputerTask error,", ex);
                OClient.Instance.TakeExecption(ex);
            }
        }

        protected override void Release()
        {
            vOldInfo = null;
            vUpdateInfo = null;
            vOfflineInfo = null;
        }
    }
}
