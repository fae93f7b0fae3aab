/*
 * Loads a battery's monitor history around a chosen date and resamples it onto a regular time grid
 * for charting. The query covers Range centred on TargetDate in UTC. Run then steps from the
 * window start in increments given by Level. For each slot it takes the first sample within half a
 * step, or else a placeholder that carries only LogTime, so vRecentMonitor has no gaps and at most
 * Limit entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ShareUILibrary.Task;

namespace ManagerAP.Task
{
    public class QueryBatteryHistoryTask : ConnectTask
    {
        public QueryBatteryHistoryTask()
        {
            Name = "QueryBatteryHistoryTask";
            Limit = 1000;
        }

        public int BatteryID { get; set; }
        public List<BatteryMonitor> vRecentMonitor { get; set; }

        public DateTime TargetDate { get; set; }
        public QueryTimeLevel Level { get; set; }
        public TimeSpan Range { get; set; }
        public int Limit { get; set; }

        protected override void Run()
        {     
            if (!OClient.Instance.CheckValid())
                return;

            IonyxInfomation info = OClient.Instance.Info;
            if (info == null)
                return;

            try
            {
                // Range is split evenly around the target: a 24-hour Range gives a window from 12
                // hours before to 12 hours after.
                TimeSpan halfRange = new TimeSpan(Range.Ticks / 2);
                DateTime StartToUniversal = TargetDate.ToUniversalTime();
                List<BatteryMonitor> list = info.QueryBatMonitorByTime(BatteryID, StartToUniversal - halfRange, StartToUniversal + halfRange, Level, Limit);

                vRecentMonitor = new List<BatteryMonitor>();

                TimeSpan span = CollectUtil.ConvertHistoryTimeLevel(Level);
                // Half a step is the match tolerance: a one-hour step accepts samples strictly
                // within 30 minutes of the slot time.
                long sp = span.Ticks / 2;

                DateTime tmpStart = StartToUniversal - halfRange;
                DateTime tmpEnd = StartToUniversal + halfRange;

                int prevIndex = 0;

                for (int i = 0; i < Limit; ++i)
                {
                    bool find = false;
                    // The search resumes at the last matched index, which assumes the samples are
                    // in time order; an unmatched slot leaves the index where it was.
                    for (int j = prevIndex; j < list.Count; ++j)
                    {
                        if (j >= 0 && j < list.Count)
                        {
                            BatteryMonitor mon = list[j];
                            if (Math.Abs(mon.LogTime.Ticks - tmpStart.Ticks) < sp)
                            {
                                find = true;
                                prevIndex = j;
                                break;
                            }
                        }
                    }

                    if (find)
                    {
                        vRecentMonitor.Add(list[prevIndex]);
                    }
                    else
                    {
                        // The filler keeps the chart's time axis evenly spaced.
                        BatteryMonitor mon = new BatteryMonitor();
                        mon.LogTime = tmpStart;
                        vRecentMonitor.Add(mon);
                    }

                    tmpStart = tmpStart + span;
                    // The end is inclusive: a 24-hour window with one-hour steps yields 25 slots,
                    // the last exactly at the window end.
                    if (tmpStart > tmpEnd)
                        break;
                }
            }
            catch (Exception exception)
            {
                RuntimeLog.Instance.Exception("QueryBatteryHistoryTask error,", exception);
                OClient.Instance.TakeExecption(exception);
            }
        }

        protected override void Release()
        {
            if (vRecentMonitor != null)
            {
                vRecentMonitor.Clear();
            }
            vRecentMonitor = null;
        }
    }
}
