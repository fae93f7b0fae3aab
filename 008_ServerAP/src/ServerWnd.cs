namespace ServerAP
{
    /// <summary>
    /// Holds one shared reference to the main window so the views can reach it without passing it
    /// around.
    /// </summary>
    class ServerWnd
    {
        private ServerWnd() { }

        public static ServerWnd Instance
        {
            get
            {
                lock (_operateKey)
                {
                    if (instance == null)
                    {
                        instance = new ServerWnd();
                    }
                    return instance;
                }
            }
        }
        public void SetWindow(MainWindow wnd)
        {
            m_mainWindow = wnd;
        }
        /// <summary>
        /// Returns null until SetWindow has been called.
        /// </summary>
        public MainWindow GetWindow()
        {
            return m_mainWindow;
        }

        private static ServerWnd instance = null;
        private static readonly object _operateKey = new object();
        private MainWindow m_mainWindow = null;

    }
}
