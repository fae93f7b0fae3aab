/*
 * Compares a fresh battery list with the batteries already shown and sorts the differences into a
 * full redraw or in-place updates. Run uses vOfflineInfo when it has entries and otherwise queries
 * the server. It walks that list against vOldInfo, keyed by BatteryID. Changed batteries are
 * updated in place and collected in vUpdateInfo; changes to the structure set IsModify, which is
 * reported to RelationTracker at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagerAP.Monitor;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ShareUILibrary.Task;
using ManagerAP.Model;

namespace ManagerAP.Task
{
    public class CheckBatteryTask : ConnectTask
    {
        public CheckBatteryTask()
        {
            Name = "CheckBatteryTask";
            vUpdateInfo = new List<BatteryMonitorItem>();
        }

        public Dictionary<int, BatteryMonitorItem> vOldInfo { get; set; }

        public List<BatteryMonitorItem> vUpdateInfo { get; set; }

        public bool IsModify { get; set; }

        public List<BatteryInfo> vOfflineInfo { get; set; }

        protected override void Run()
        {
            if (!OClient.Instance.CheckValid())
                return;

            IonyxInfomation info = OClient.Instance.Info;
            if (info == null)
                return;

            if (vOldInfo == null)
                return;

            try
            {
                IsModify = false;

                List<BatteryInfo> list = null;

                // Offline data with at least one entry takes precedence, so no server call is made
                // in that case.
                if (vOfflineInfo != null && vOfflineInfo.Count > 0)
                {
                    list = vOfflineInfo;
                }
                else
                {
                    list = info.QueryAllBatteryInfo();
                }


                // A different count means batteries were added or removed, so the whole view is
                // redrawn instead of patched.
                if (list.Count == vOldInfo.Count)
                {
                    foreach (var bat in list)
                    {
                        if (vOldInfo.ContainsKey(bat.BatteryID) == false)
                        {
                            IsModify = true;
                            break;
                        }

                        var item = vOldInfo[bat.BatteryID];
                        BatteryInfo bat1 = item.Info;
                        if (bat.LastMonitor.SlotID != bat1.LastMonitor.SlotID || bat.IsOnline != bat1.IsOnline)
                        {//Slot或是online對調，必須整個重畫
                            IsModify = true;
                            break;
                        }
                        // A change to the battery or to its last monitor reading only needs a
                        // patch: the owning computer is flagged through PrepareCheckDevice, and
                        // the existing item is refreshed from the new data.
                        if (bat.IsModify(bat1) ||
                            bat.LastMonitor.IsModify(bat1.LastMonitor))
                        {
                            RelationTracker.Instance.PrepareCheckDevice(bat.LastMonitor.ComputerID);

                            item.UpdateData(bat);
                            // Items added before a later break sets IsModify stay in vUpdateInfo.
                            vUpdateInfo.Add(item);
                        }
                    }
                }
                else
                {
                    IsModify = true;
                }

                RelationTracker.Instance.FinishCheckDevice(IsModify);
            }

            catch (Exception exception)
            {
                RuntimeLog.Instance.Exception("CheckBatteryTask error,", exception);
                OClient.Instance.TakeExecption(exception);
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
