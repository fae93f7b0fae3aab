/*
 * Holds one process-wide reference to the main window so other code can reach it through Instance.
 * Instance creates the object lazily under a lock. GetWindow returns null until SetWindow has
 * stored a window, and neither of those two methods takes the lock.
 */
using System.Windows;
using System.Windows.Controls;
using valderen.Dravonix;
using ManagerAP;
using System.Windows.Media.Animation;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using Ionic.Zip;

namespace ManagerAP
{
    class ManagerWnd
    {
        private ManagerWnd() { }

        public static ManagerWnd Instance
        {
            get
            {
                lock (_operateKey)
                {
                    if (instance == null)
                    {
                        instance = new ManagerWnd();
                    }
                    return instance;
                }
            }
        }
        public void SetWindow(ManagerMainWindow wnd)
        {
            m_mainWindow = wnd;
        }
        public ManagerMainWindow GetWindow()
        {
            return m_mainWindow;
        }

        private static ManagerWnd instance = null;
        private static readonly object _operateKey = new object();
        private ManagerMainWindow m_mainWindow = null;

    }
}
