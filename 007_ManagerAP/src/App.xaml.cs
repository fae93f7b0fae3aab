using System.Windows;

namespace ManagerAP
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Every copy opens the same named system semaphore, so this string must stay identical
        /// across builds.
        /// </summary>
        private const string AppId = "6F0C2B1E-5B7A-4C1D-9E43-0A7D2E6C4B51";

        // Named, count-one semaphore shared across processes; only one copy can hold it.
        private readonly System.Threading.Semaphore instancesAllowed = new System.Threading.Semaphore(1, 1, AppId);

        private bool WasRunning { get; set; }

        private void OnExit(object sender, ExitEventArgs e)
        {
            // Only the copy holding the semaphore releases it.
            if (WasRunning)
                instancesAllowed.Release();
        }

        private void App_ShowMainWindow(object sender, StartupEventArgs e)
        {
            // A second copy waits at most one second, then shuts down.
            if (instancesAllowed.WaitOne(1000))
            {
                // Popups take the main window as their owner.
                ManagerMainWindow mainWindow = new ManagerMainWindow();
                this.MainWindow = mainWindow;
                mainWindow.Show();
                WasRunning = true;
            }
            else
            {
                Shutdown();
            }
        }
    }
}
