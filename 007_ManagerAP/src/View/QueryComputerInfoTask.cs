/*
 * Queries one computer's monitor data through the shared client connection. ComputerDetailView
 * reads vRecentMonitor after a recent query and LastMonitor and Info after each poll. With
 * QueryRecent set, the task falls back to the full history when one or fewer recent samples
 * return. An invalid connection leaves all outputs unset, while a failing call leaves whatever it
 * had not yet assigned.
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
	public class QueryComputerInfoTask : ConnectTask
	{
		public QueryComputerInfoTask()
		{
			Name = "QueryComputerInfoTask";
		}
		//input
		public bool QueryRecent { get; set; }
		public int ComputerID { get; set; }

		//output
		public List<ComputerMonitor> vRecentMonitor { get; set; }
		public ComputerMonitor LastMonitor { get; set; }
		public ComputerInfo Info { get; set; }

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
					vRecentMonitor = MyInfo.QueryRecentMonitor(ComputerID);
					// One sample or none would chart nothing useful, so the full history is
					// fetched instead.
					if (vRecentMonitor.Count <= 1)
					{
						vRecentMonitor = MyInfo.QueryMonitorHistory(ComputerID);
					}
				}
				else
				{
					LastMonitor = MyInfo.QueryComputerMonitor(ComputerID);
					Info = MyInfo.QueryComputerInfo(ComputerID);
				}
			}
			catch (System.Exception e)
			{
				// The exception is logged and handed to the client rather than rethrown.
				RuntimeLog.Instance.Exception("QueryComputerInfoTask error,", e);
				OClient.Instance.TakeExecption(e);
			}

			
		}

		/// <summary>
		/// Empties and drops the outputs; Info is left assigned.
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
