/*
 * Plots a battery's cycle history as two chart series: the full charge capacity of each cycle, and
 * the hours between each cycle log and the one before it. The constructor binds one point
 * collection to each series by index. SetupBattery clears both collections and queues a query
 * task, and AfterSetupBattery fills them when the task reports back. A language change renames the
 * series, rebuilds the legend and rewrites the hour tooltips. Release clears the data and
 * unsubscribes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using valderen.Dravonix;
using valderen.Dravonix.Task;
using LanguagePack;
using ShareUILibrary;
using Visifire.Charts;

namespace ManagerAP.View
{
  public partial class BatteryCycleChart : UserControl
  {
    /// <summary>
    /// The values serve as indexes into CapacityChart.Series, so their order must match the order
    /// of the chart's series.
    /// </summary>
    enum ChartSource { Hour, FCC };

    DataPointCollection HourDataSource { get; set; }
    DataPointCollection FCCDataSource { get; set; }

    public BatteryCycleChart()
    {
      InitializeComponent();

      this.HourDataSource = new DataPointCollection();
      int index = (int)ChartSource.Hour;
      // The collection is attached once; later steps only Clear and Add on this same instance
      // rather than reassigning it.
      this.CapacityChart.Series[index].DataPoints = this.HourDataSource;

      this.FCCDataSource = new DataPointCollection();
      index = (int)ChartSource.FCC;
      this.CapacityChart.Series[index].DataPoints = this.FCCDataSource;

      // The handler stays registered until Release removes it.
      LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
    }

    public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
    {
      int index = (int)ChartSource.Hour;
      this.CapacityChart.Series[index].Name = LangManager.Instance.LS("IDS_REMAIN_HOUR");
      index = (int)ChartSource.FCC;
      this.CapacityChart.Series[index].Name = LangManager.Instance.LS("IDS_TABLE_FULL_CHARGE_CAPACITY");
      this.CapacityChart.Legends.Clear();
      Legend ld = new Legend { ShadowEnabled = false };
      this.CapacityChart.Legends.Add(ld);

      // The hour tooltips include a localized suffix, so they are rebuilt after each language
      // change.
      this.ProcTooltipText();
    }

    public void SetupBattery(int BatteryID)
    {
      // Clearing before the query keeps points from an earlier battery out of the new chart.
      this.FCCDataSource.Clear();
      this.HourDataSource.Clear();
      QueryBatteryCycleTask task = new QueryBatteryCycleTask();
      task.BatteryID = BatteryID;
      task.TaskNotify = this.AfterSetupBattery;
      TaskAgent.Instance.Add(task);
    }

    void AfterSetupBattery(OTask task)
    {
      QueryBatteryCycleTask querytask = task as QueryBatteryCycleTask;
      if (querytask == null) return;
      var brush = ResourceManager.Instance.GetBrush(BrushID.CapacityChartLabel);

      if ((querytask.vAllCycle != null) && (querytask.vAllCycle.Count > 0))
      {
        // A default DateTime has zero Ticks and marks "no previous log", so the first point gets
        // interval 0; a log not later than the one before also gets 0. With logs at 08:00 and
        // 14:30, the second point is 6.5.
        DateTime prviousTime = new DateTime();
        foreach (BatteryCycle bc in querytask.vAllCycle)
        {
          double interval = 0;
          if ((prviousTime.Ticks > 0) && (bc.LogTime > prviousTime))
          { 
            interval = (bc.LogTime - prviousTime).TotalHours;
          }

          String AxisXLabelText = bc.Cycle.ToString();
          // The y value is in thousands of mAh (4400 becomes 4.4), while the label shows the raw
          // "4400 mA".
          Double FCCAxisYValue = (Double)bc.FullChargeCapacityInmAh / 1000.0;
          String FCCAxisYLabel = bc.FullChargeCapacityInmAh.ToString() + " mA";
          this.FCCDataSource.Add(new DataPoint
          {
            AxisXLabel = AxisXLabelText,
            YValue = FCCAxisYValue,
            ToolTipText = FCCAxisYLabel,
            LabelEnabled = true,
            LabelText = FCCAxisYLabel,
            LabelAngle = -45,
            LabelFontColor = brush});
          this.HourDataSource.Add(new DataPoint
          {
            AxisXLabel = AxisXLabelText,
            YValue = interval});
          // This is updated even when the interval was 0, so the next interval is measured from
          // this log.
          prviousTime = bc.LogTime;

        }//end of foreach
        // Tooltips are set only after every hour point exists.
        this.ProcTooltipText();
      }
    }

    private void ProcTooltipText()
    {
      string postfixHr = " " + LangManager.Instance.LS("IDS_REMAIN_HOUR");
      foreach (IDataPoint dp in this.HourDataSource)
      {
        // One decimal with at least one integer digit: 6.5 gives "6.5" plus the suffix, and 0
        // gives "0.0".
        dp.ToolTipText = dp.YValue.ToString("#0.0") + postfixHr;
      }
    }

    public void Release()
    {
      this.FCCDataSource.Clear();
      this.HourDataSource.Clear();

      LangManager.Instance.RemoveEvent(OnChangeLanguage);
    }
  }
}
