/*
 * Allows one running client at a time by using a named semaphore. The first process to acquire it
 * within one second creates the main window and, after the base startup, attaches the taskbar
 * notify icon taken from resources. A later process instead asks the running client, through the
 * hardware proxy, to show itself, and then shuts down. OnExit releases the semaphore only in the
 * process that took it.
 */
using System;
using System.Threading;
using System.Windows;
using LanguagePack;
using ShareUILibrary;
using valderen.Hardware;

namespace ClientAP
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    H.NotifyIcon.TaskbarIcon m_notifyIcon;
    private readonly Semaphore instancesAllowed = new Semaphore(1, 1, AppId);
    const string AppId = "D8E67B64-0093-4D3D-ACDF-8870DDF17737";
    ClientMainWindow m_clientWnd = null;
    private bool WasRunning { get; set; }

    protected override void OnExit(ExitEventArgs e)
    {
      if ( WasRunning )
      {
        if (m_clientWnd != null)
        {
          m_clientWnd.AppShutdown();
        }
        // Only the holder releases the semaphore; releasing without having acquired it would raise
        // the count past its maximum of one and throw.
        instancesAllowed.Release();
      }

      base.OnExit(e);
    }

    protected override void OnStartup(StartupEventArgs e)
    {
      if ( instancesAllowed.WaitOne(1000) )
      {
        m_clientWnd = new ClientMainWindow();
        Application.Current.MainWindow = m_clientWnd;
        m_clientWnd.WindowState = WindowState.Normal;
        m_clientWnd.Show();
        m_clientWnd.Close();
        WasRunning = true;
      }
      else
      {
        try
        {
          if ( HardwareProxy.Instance.CheckValid(false) )
            HardwareProxy.Instance.Channel.ShowFromProgramLink(true);
        }
        catch ( Exception )
        {
        }
        Shutdown();
        return;
      }

      base.OnStartup(e);

      m_notifyIcon = (H.NotifyIcon.TaskbarIcon)FindResource("NotifyIcon");
      if ( m_notifyIcon != null && m_clientWnd != null )
      {
        // An icon kept in the resources is created by hand; the process keeps its priority.
        m_notifyIcon.ForceCreate(false);
        m_clientWnd.SetupIconResource(m_notifyIcon);
      }
      Console.WriteLine("Startup finish find notify icon");
    }
  }
}
