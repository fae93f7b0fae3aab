using System;
using System.Threading;
using System.Windows;

namespace ServerAP
{
    /// <summary>  
    /// Interaction logic for App.xaml  
    /// </summary>  
    public partial class App
    {
        /// <summary>
        /// Every copy opens the same named system semaphore, so this string must stay identical
        /// across builds.
        /// </summary>
        private const string AppId = "C281CDC3-2AE4-4FF5-BC0D-2F0B02599949";

        // Create a semaphore that allows a single instance.
        // Use a name that's unique for this app.
        private readonly System.Threading.Semaphore instancesAllowed = new System.Threading.Semaphore(1, 1, AppId);

        /// <summary>
        /// Record If running already
        /// </summary>
        private bool WasRunning { get; set; }

        /// <summary>
        /// Release when program exit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExit(object sender, ExitEventArgs e)
        {
            // Release only when this copy took the slot; releasing a count-1 semaphore it never
            // acquired would push the count past its maximum and throw.
            if (WasRunning)
                instancesAllowed.Release();
        }

        /// <summary>
        /// Exec on Show Window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_ShowMainWindow(object sender, StartupEventArgs e)
        {
            // Attempt to request the semaphore.
            if (instancesAllowed.WaitOne(1000))
            {
                MainWindow _mainWindow = new MainWindow();
                // Zero or several arguments are ignored.
                if (e.Args.Length == 1)
                {
                    _mainWindow.InputParam = e.Args[0].Trim();
                }
                _mainWindow.Show();
                WasRunning = true;
            }
            else
            {
                // This copy holds no slot, so it has nothing to release.
                Shutdown();
            }
        }
    }
}
