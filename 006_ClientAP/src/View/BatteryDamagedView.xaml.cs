/*
 * A balloon popup that keeps warning while batteries named by serial number report damage.
 * SetupDamagedInfo adds the serials and a sampler, checks once, and starts a one-second
 * DispatcherTimer if any target is damaged. Each tick checks again. Once no target reports damage,
 * or the user clicks close, TerminateCountDown closes the balloon, clears all state and tells the
 * main window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using ShareUILibrary;
using ClientAP.Hardware;
using valderen.Dravonix;
using LanguagePack;

namespace ClientAP.View
{
  /// <summary>
  /// Interaction logic for BatteryDamagedView.xaml
  /// </summary>
  public partial class BatteryDamagedView : UserControl
  {
    private DispatcherTimer m_checkTimer = null;
    private List<string> m_vTargetBatSN = new List<string>();
    private HardwareSampler m_computer = null;
    /// <summary>
    /// Counts SetupDamagedInfo calls since the last teardown; TerminateCountDown sets it back to
    /// zero.
    /// </summary>
    private int m_iSetupCount = 0;
    /// <summary>
    /// This lock is static, so it is shared by every instance. It guards only SetupDamagedInfo and
    /// IsRunning, not the tick or the teardown.
    /// </summary>
    private static readonly object _operateKey = new object();

    public BatteryDamagedView()
    {
      InitializeComponent();

      tbPopupHeader.Text = "DRAVONIX Client";
      H.NotifyIcon.TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);

      CreateTimer();

      tbDamagedTitle.Text = LangManager.Instance.LS("IDS_MSG_WARN_BAT_DAMAGED");
      BtnClose.Content = LangManager.Instance.LS("IDS_DLG_REMIND_LATER"); 
    }

    private void CreateTimer()
    {
      m_checkTimer = new DispatcherTimer();
      m_checkTimer.Tick += new EventHandler(CheckDamaged_Tick);
      m_checkTimer.Interval = new TimeSpan(0, 0, 1);
    }

    /// <summary>
    /// Serials are appended without removing duplicates, and the sampler is replaced on every call.
    /// For example, two calls after a teardown return 1 and then 2.
    /// </summary>
    public int SetupDamagedInfo( List<string> vBatSN, HardwareSampler computer )
    {
      lock ( _operateKey )
      {
        foreach ( string csBatSN in vBatSN )
        {
          m_vTargetBatSN.Add(csBatSN);
        }

        m_computer = computer;
        if ( CheckDamagedBattery() )
        {
          // After TerminateCountDown the timer is null, so the next setup builds a new one here.
          if ( m_checkTimer == null )
          {
            CreateTimer();
          }

          if ( m_checkTimer != null )
          {
            m_checkTimer.Start();
            RuntimeLog.Instance.Log(LogStatus.Default, "Start showing battery damaged windows");
          }
        }

        m_iSetupCount++;
        return m_iSetupCount;
      }
    }

    public bool IsRunning()
    {
      lock ( _operateKey )
      {
        if ( m_checkTimer != null && m_checkTimer.IsEnabled )
        {
          return true;
        }
        return false;
      }
    }

    private bool CheckDamagedBattery()
    {
      bool bDamaged = false;

      // Without serials or a sampler, the method returns false and leaves both slot images as they
      // were.
      if ( m_vTargetBatSN.Count == 0 )
      {
        return bDamaged;
      }

      if ( m_computer == null )
      {
        return bDamaged;
      }

      // Both slots are cleared first, so a side with no battery in the sampler's list shows no
      // image.
      LeftDamagedBattery.ResetStatus();
      RightDamagedBattery.ResetStatus();

      // Check the battery damaged even though battery with 
      // target SN has been removed and replaced by a battery installed in computer before
      List<BatteryInfo> vOtherBats = new List<BatteryInfo>();
      m_computer.QueryAllBatteryInfoNoCharger(vOtherBats);
      foreach ( BatteryInfo binfo in vOtherBats )
      {
        if ( binfo.IsLeft() )
        {
          LeftDamagedBattery.SetupDamaged(false);
        }
        else
        {
          RightDamagedBattery.SetupDamaged(false);
        }
      }

      // Override the initial value
      foreach ( string targetSN in m_vTargetBatSN )
      {
        foreach ( BatteryInfo binfo in vOtherBats )
        {
          // A battery counts as damaged when its serial matches exactly (ordinal, case-sensitive)
          // and its HealthCount is above zero. For example, target "A1" on a non-left battery with
          // HealthCount 2 marks the right slot damaged and returns true.
          if ( string.CompareOrdinal(targetSN, binfo.BatterySN) == 0 &&
                binfo.HealthTracker.HealthCount > 0 )
          {
            bDamaged = true;
            if ( binfo.IsLeft() )
            {
              LeftDamagedBattery.SetupDamaged(true);
            }
            else
            {
              RightDamagedBattery.SetupDamaged(true);
            }
            break;
          }
        }
      }

      return bDamaged;
    }

    private void CheckDamaged_Tick(object sender, EventArgs e)
    {
      // The check fails once every target battery has been removed or no longer has a HealthCount
      // above zero.
      if ( CheckDamagedBattery() == false )
      {
        RuntimeLog.Instance.Log(LogStatus.Warning, "User unplug damaged battery, close notify view");
        TerminateCountDown();
      }
    }

    private void TerminateCountDown()
    {
      H.NotifyIcon.TaskbarIcon icon = H.NotifyIcon.TaskbarIcon.GetParentTaskbarIcon(this);
      if ( icon != null )
      {
        icon.CloseBalloon();
      }

      m_checkTimer.Stop();
      // A null timer makes IsRunning return false and lets the next SetupDamagedInfo create a
      // fresh timer.
      m_checkTimer = null;

      m_vTargetBatSN.Clear();
      m_computer = null;
      m_iSetupCount = 0;

      ClientWnd.Instance.Window.ReleaseBatteryDamaged();
    }

    private void OnBalloonClosing( object sender, RoutedEventArgs e)
    {
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
      TerminateCountDown();
    }
  }
}
