namespace ClientAP
{
    /// <summary>
    /// (V1.0) 客户端主窗口调用管理类
    /// </summary>
    class ClientWnd
    {
        #region 静态内容区

        /// <summary>
        /// Created lazily by Instance rather than at type load, so the object exists only after the
        /// first call to Instance.
        /// </summary>
        private static ClientWnd instance = null;

        /// <summary>
        /// 操作锁
        /// </summary>
        private static readonly object _operateKey = new object(); 

        private ClientWnd() { }

        public static ClientWnd Instance
        {
            get
            {
                // The lock makes the null check and creation one step, so concurrent first callers
                // get the same object.
                lock (_operateKey)
                {
                    if (instance == null)
                    {
                        instance = new ClientWnd();
                    }
                    return instance;
                }
            }
        }

        #endregion

        #region 属性

        /// <summary>
        /// 启动主窗口
        /// </summary>
        private ClientMainWindow m_mainWindow;
        /// <summary>
        /// 启动主窗口
        /// </summary>
        public ClientMainWindow Window
        {
            get { return m_mainWindow; }
            // No guard: a later assignment replaces the window, and null clears it.
            set { m_mainWindow = value; }
        }
     
        #endregion 
    }
}
