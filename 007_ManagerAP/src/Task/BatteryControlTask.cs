/*
 * Wraps one battery request as a connect task. GenTask builds the task with a command type, Run
 * sends the request through the client's info service and stores the result, and Release drops the
 * held references. Only QueryInfo has a branch, and it fills vBatteryInfo with every battery the
 * server reports; other types leave the properties untouched.
 */
using System;
using System.Collections.Generic;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ShareUILibrary.Task;

namespace ManagerAP.Task
{
    public class BatteryControlTask : ConnectTask
    {
        /// <summary>
        /// The constructor is private, so this is the only way to create the task, and it sets Type
        /// before Run can read it.
        /// </summary>
        public static BatteryControlTask GenTask(BatteryCommandType type)
        {
            BatteryControlTask task = new BatteryControlTask();
            task.Type = type;

            return task;
        }

        private BatteryControlTask()
        {
            Name = "BatteryControlTask";
        }

        public BatteryCommandType Type { get; set; }

        public AccountSession Session { get; set; }
        
        public ComputerGroup NewGroup { get; set; }



        //QueryAllBatteryInfo
        public List<BatteryInfo> vBatteryInfo { get; set; }
        

        protected override void Run()
        {
            if (!OClient.Instance.CheckValid())
                return;

            IonyxInfomation info = OClient.Instance.Info;
            if (info == null)
                return;

            try
            {
                switch (Type)
                {
                    case BatteryCommandType.QueryInfo:
                        {
                            vBatteryInfo = info.QueryAllBatteryInfo();
                        }
                        break;                    
                }
            }

            catch (Exception exception)
            {
                RuntimeLog.Instance.Exception("Battery control task error,", exception);
                OClient.Instance.TakeExecption(exception);
            }
        }

        protected override void Release()
        {
            Session = null;

            vBatteryInfo = null;
        }
    }
}
