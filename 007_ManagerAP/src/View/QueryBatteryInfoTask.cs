/*
 * Queries one battery's monitor data through the shared client connection. With QueryRecent set,
 * it fetches recent samples and falls back to the full history when one or fewer come back.
 * Otherwise it fetches the latest sample and the battery info. If the connection is invalid or a
 * call throws, the outputs are left unset.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;

using valderen.Dravonix;

using ShareUILibrary.Task;
using valderen.Dravonix.Task;

namespace ManagerAP.View
{
	public class QueryBatteryInfoTask : ConnectTask
	{
		public QueryBatteryInfoTask()
		{
			Name = "QueryBatteryInfoTask";
		}
		//input
		public bool QueryRecent { get; set; }
		public int BatteryID { get; set; }

		//output
		public List<BatteryMonitor> vRecentMonitor { get; set; }
		public BatteryMonitor LastMonitor { get; set; }
		public BatteryInfo Info { get; set; }

		protected override void Run()
		{
			if (!OClient.Instance.CheckValid())
			{
				return;
			}

			IonyxInfomation MyInfo = OClient.Instance.Info;
			if (MyInfo == null)
				return;

			try
			{

				if (QueryRecent)
				{
					vRecentMonitor = MyInfo.QueryRecentBatMonitor(BatteryID);
					// One sample or none is not enough for a chart, so the full history is loaded
					// instead.
					if (vRecentMonitor.Count <= 1)
					{
						vRecentMonitor = MyInfo.QueryBatMonitorHistory(BatteryID);
					}
				}
				else
				{
					LastMonitor = MyInfo.QueryBatteryMonitor(BatteryID);
					Info = MyInfo.QueryBatteryInfo(BatteryID);
				}
			}
			catch (System.Exception e)
			{
				// The exception is logged and passed to the client, so no caller sees it thrown.
				RuntimeLog.Instance.Exception("QueryBatteryInfoTask error,", e);
				OClient.Instance.TakeExecption(e);
			}

			
		}

		/// <summary>
		/// Empties and drops the outputs, so the task no longer holds its results.
		/// </summary>
		protected override void Release()
		{
			if (vRecentMonitor != null)
			{
				vRecentMonitor.Clear();
			}
			vRecentMonitor = null;
			LastMonitor = null;
		}
	}
}
