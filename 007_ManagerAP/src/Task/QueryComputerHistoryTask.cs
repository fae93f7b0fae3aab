/*
 * Defines the time-level choices for a history chart and loads a computer's monitor history
 * resampled onto an evenly spaced grid. HistoryChartLevel pairs a display name with a
 * QueryTimeLevel. QueryComputerHistoryTask queries the Range around TargetDate in UTC, then walks
 * slots one Level step apart. Each slot gets the first sample within half a step of it, or an
 * empty ComputerMonitor stamped with the slot time, up to Limit slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ShareUILibrary.Task;

namespace ManagerAP.Task
{
    public class HistoryChartLevel
    {
        public HistoryChartLevel()
        {
        }

        public string Name { get; set; }
        public QueryTimeLevel Level { get; set; }
    }

    public class QueryComputerHistoryTask : ConnectTask
    {
        public QueryComputerHistoryTask()
        {
            Name = "QueryComputerHistoryTask";
            // Caps both the number of rows requested from the server and the number of grid slots
            // produced.
            Limit = 1000;
        }

        public int ComputerID { get; set; }
        public List<ComputerMonitor> vRecentMonitor { get; set; }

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
                TimeSpan halfRange = new TimeSpan(Range.Ticks / 2);
                // ToUniversalTime treats an Unspecified or Local TargetDate as local time and
                // leaves a Utc one unchanged.
                DateTime StartToUniversal = TargetDate.ToUniversalTime();

                List<ComputerMonitor> list = info.QueryMonitorByTime(ComputerID, StartToUniversal - halfRange, StartToUniversal + halfRange, Level, Limit);

                vRecentMonitor = new List<ComputerMonitor>();

                TimeSpan span = CollectUtil.ConvertHistoryTimeLevel(Level);
                long sp = span.Ticks / 2;

                DateTime tmpStart = StartToUniversal - halfRange;
                DateTime tmpEnd = StartToUniversal + halfRange;

                int prevIndex = 0;

                // Each pass fills exactly one slot, so vRecentMonitor never holds more than Limit
                // entries.
                for (int i = 0; i < Limit; ++i)
                {
                    bool find = false;
                    for (int j = prevIndex; j < list.Count; ++j)
                    {
                        if (j >= 0 && j < list.Count)
                        {
                            ComputerMonitor mon = list[j];
                            // The match must be strictly under half a step: with a ten-minute
                            // step, a sample 4 minutes off matches and one exactly 5 minutes off
                            // does not.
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
                        ComputerMonitor mon = new ComputerMonitor();
                        mon.LogTime = tmpStart;
                        vRecentMonitor.Add(mon);
                    }

                    tmpStart = tmpStart + span;
                    if (tmpStart > tmpEnd)
                        break;
                }
            }
            catch (Exception exception)
            {
                RuntimeLog.Instance.Exception("QueryComputerHistoryTask error,", exception);
                OClient.Instance.TakeExecption(exception);
            }
        }

        /// <summary>
        /// The list is cleared before being dropped, so any other holder of the same list also sees
        /// it emptied.
        /// </summary>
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
