/*
 * Runs a command against the connected service, selected by Type. Only QueryInfo is handled,
 * storing every computer record in vComputerInfo for reading after Run. Instances come only from
 * GenTask, because the constructor is private.
 */
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ManagerAP.Monitor;
using ManagerAP.Model;

using System;
using System.Collections.Generic;

namespace ManagerAP.Task
{
	public class ComputerControlTask : ShareUILibrary.Task.ConnectTask
	{
        public ComputerCommandType Type { get; set; }

        public AccountSession Session { get; set; }

        public ComputerGroup NewGroup { get; set; }

        public static ComputerControlTask GenTask(ComputerCommandType type)
        {
            return new ComputerControlTask { Type = type };
        }

        private ComputerControlTask()
		{
			Name = "ComputerControlTask";
		}
                
        public List<valderen.Dravonix.ComputerInfo> vComputerInfo { get; set; }

		protected override void Run()
		{
			if (!OClient.Instance.CheckValid())
			{
				return;
			}

			IonyxInfomation info = OClient.Instance.Info;
			if( info == null)
			{
				return ;
			}

			try
			{
				// Command types other than QueryInfo pass through the switch without any action.
				switch (Type)
				{

                    case ComputerCommandType.QueryInfo:
                        vComputerInfo = info.QueryAllComputerInfo();
                        break;
				}
			}
			catch (System.Exception ex)
			{
				// On failure, vComputerInfo keeps whatever value it held before Run.
				RuntimeLog.Instance.Exception("Computer control task error,", ex);
				OClient.Instance.TakeExecption(ex);
			}
		}

		protected override void Release()
		{
            Session = null;
            NewGroup = null;
            vComputerInfo = null;
		}

	}
}
