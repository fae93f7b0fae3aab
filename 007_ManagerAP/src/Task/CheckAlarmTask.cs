/*
 * Polls the server's Alarm2 events and decides whether the shown alarm list needs redrawing. Run
 * fetches current or historical events, sorts them newest first and writes an elapsed-time remark
 * on error entries. It then compares the result with the caller-supplied vOldAlertInfo to set
 * IsModify, which it reports to RelationTracker through FinishCheckDevice; the unsupported-feature
 * path returns before that report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ShareUILibrary.Task;
using System.ServiceModel;
using ManagerAP.Model;

namespace ManagerAP.Task
{
    public class CheckAlarmTask : ConnectTask
    {
        public CheckAlarmTask()
        {
            Name = "CheckAlarmTask";
            // Zero selects current events; a positive value selects history covering that many
            // days.
            EventRange = 0;
        }

        public List<Alarm2EventItem> vOldAlertInfo { get; set; }

        public List<Alarm2EventItem> vAlertInfo { get; set; }

        public bool IsModify { get; set; }
        public bool InitialDownload { get; set; }

        public int EventRange { get; set; }
        protected override void Run()
        {
            if (!OClient.Instance.CheckValid())
                return;

            IonyxInfomation info = OClient.Instance.Info;
            if (info == null)
                return;

            // Without a previous list there is nothing to compare against, so the task does
            // nothing and vAlertInfo is not set.
            if (vOldAlertInfo == null)
                return;

            try
            {
                // A server without Alarm2 (V2) support gets an empty list, and the change tracker
                // is not told anything.
                if (!Config.Instance.SupportFeature(NewFeature.V2))
                {
                    vAlertInfo = new List<Alarm2EventItem>();
                    return;
                }

                IsModify = false;

                if (EventRange == 0)
                {
                    vAlertInfo = info.QueryAlarm2Event();
                }
                else if (EventRange > 0)
                {
                    // EventRange counts days: 7 becomes a seven-day TimeSpan passed to the history
                    // query.
                    TimeSpan ts = new TimeSpan(EventRange, 0, 0, 0);
                    vAlertInfo = info.QueryHistoryAlarm2Event(ts);
                }

                // Sorts descending by LogTime, so index 0 is the newest event; the index-by-index
                // comparison below relies on the old list having the same order.
                vAlertInfo.Sort((x, y) => { return y.LogTime.CompareTo(x.LogTime); });

                DateTime utcNow = DateTime.UtcNow;
                foreach (var item in vAlertInfo)
                {
                    if (item.AlertType == AlertMessageType.Error)
                    {
                        // UtcNow is read once, so every error entry is measured against the same
                        // instant, and LogTime is treated as UTC.
                        TimeSpan span = utcNow - item.LogTime;
                        item.Remark = TranslateUtil.ConvertDayTimeSpan(span);
                    }
                }

                if (InitialDownload)
                {
                    // A first download always counts as changed, and it also asks RelationTracker
                    // to download relations before FinishCheckDevice runs.
                    IsModify = true;

                    RelationTracker.Instance.DownloadRelation();
                }
                else if (vAlertInfo.Count == vOldAlertInfo.Count)
                {
                    for (int i = 0; i < vAlertInfo.Count; ++i)
                    {
                        // Remark is part of the check, so a change in the elapsed-time text alone
                        // marks the list modified.
                        if (vAlertInfo[i].IsEqual(vOldAlertInfo[i]) == false ||
                            vAlertInfo[i].Remark != vOldAlertInfo[i].Remark ||
                            vAlertInfo[i].DisplayRemark != vOldAlertInfo[i].DisplayRemark ||
                            vAlertInfo[i].NotifyMessage != vOldAlertInfo[i].NotifyMessage ||
                            vAlertInfo[i].ParentID != vOldAlertInfo[i].ParentID ||
                            vAlertInfo[i].Name != vOldAlertInfo[i].Name)
                        {
                            IsModify = true;
                            break;
                        }
                    }
                }
                else
                {
                    IsModify = true;
                }

                RelationTracker.Instance.FinishCheckDevice(IsModify);
            }
            catch (System.ServiceModel.ActionNotSupportedException notSupportException)
            {
                // An unsupported Alarm2 interface is only logged: it is not passed to
                // TakeExecption, and FinishCheckDevice is not called.
                RuntimeLog.Instance.Exception("Alarm2 interface not support,", notSupportException);
            }
            catch (Exception exception)
            {
                RuntimeLog.Instance.Exception("InitialServiceTask get alarm event error,", exception);
                OClient.Instance.TakeExecption(exception);
            }
        }

        protected override void Release()
        {
            vAlertInfo = null;
        }
    }
}
