/*
 * A background task that fetches the cycle records of one battery through the shared client into
 * vAllCycle. Run returns early, leaving vAllCycle null, when the client is not valid or has no
 * info object. Failures are logged and handed to the client. Release empties and drops the list.
 */
using System;
using System.Collections.Generic;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using ShareUILibrary.Task;
using ShareUILibrary;
using System.ServiceModel;
using System.Windows;
using Microsoft.Win32;

using LanguagePack;

namespace ManagerAP.View
{
  public class QueryBatteryCycleTask : ConnectTask
  {
    public QueryBatteryCycleTask()
    {
      Name = "QueryBatteryCycleTask";
    }

    public int BatteryID { get; set; }
    public List<BatteryCycle> vAllCycle { get; set; }

    protected override void Run()
    {
      if (!OClient.Instance.CheckValid())
      {
        return;
      }

      IonyxInfomation ioninfo = OClient.Instance.Info;
      if (ioninfo == null) { return; }

      try
      {
        // On an exception this stays null, which the chart's callback treats as no data.
        this.vAllCycle = ioninfo.QueryBatteryCycle(this.BatteryID);
      }
      catch (Exception e)
      {
        RuntimeLog.Instance.Exception("QueryBatteryCycleTask error,", e);
        OClient.Instance.TakeExecption(e);
      }
    }

    protected override void Release()
    {
      // Clear empties the list for any other holder of the same reference before this task drops
      // it.
      if (this.vAllCycle != null) this.vAllCycle.Clear();
      this.vAllCycle = null;
    }
  }
}
