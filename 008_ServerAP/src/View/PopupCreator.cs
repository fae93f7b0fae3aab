/*
 * Singleton that keeps at most one popup window per PopupViewType. It maps each type to its open
 * window. Asking for a type that is already open brings that window to the front instead of
 * creating another. Closing a window, whether from the user or from Close, runs PopupWnd_Closing,
 * which releases the view, removes the map entry so the type can be opened again, and reactivates
 * the main window.
 */
using System;
using System.Collections.Generic;

namespace ServerAP.View
{
    public enum PopupViewType
    {
        Default = 0,
        Settings = 1,
        Log = 2,
        About = 3,
        ExportDB = 4,
        ImportDB = 5,
        PickIPAddress = 6,
    }

    public class PopupCreator
    {
        private static readonly object _operateKey = new object();
        private static PopupCreator instance = null;
        private Dictionary<PopupViewType, System.Windows.FrameworkElement> m_mapPopup = new Dictionary<PopupViewType, System.Windows.FrameworkElement>();

        private PopupCreator() { }


        /// <summary>
        /// Creates the instance lazily under a lock, so concurrent first calls still get a single
        /// instance.
        /// </summary>
        public static PopupCreator Instance
        {
            get
            {
                lock (_operateKey)
                {
                    if (instance == null)
                        instance = new PopupCreator();
                    return instance;
                }
            }
        }
        /// <summary>
        /// Returns false when a popup of this type already exists; that window is activated
        /// instead. Returns true when a new window was shown and recorded.
        /// </summary>
        public bool CreatePopup(PopupViewType type, object param = null)
        {
            if (m_mapPopup.ContainsKey(type))
            {
                PopupWindow inst = m_mapPopup[type] as PopupWindow;
                if (inst != null)
                    inst.Activate();
                return false;
            }

            PopupWindow wnd = new PopupWindow();
            wnd.Owner = System.Windows.Application.Current.MainWindow;
            wnd.SetPopupType(type, param);
            wnd.Show();

            // Without this handler the map entry would outlive the window, and CreatePopup would
            // keep refusing this type.
            wnd.Closing += PopupWnd_Closing;
            m_mapPopup.Add(type, wnd);
            return true;
        }

        /// <summary>
        /// The CancelEventArgs is never set, so closing always proceeds. Unsubscribing here keeps
        /// the singleton from holding a handler on a closed window.
        /// </summary>
        private void PopupWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            PopupWindow wnd = sender as PopupWindow;
            if (wnd == null)
                return;
            wnd.ClosePopup();
            wnd.Closing -= PopupWnd_Closing;
            m_mapPopup.Remove(wnd.Type);
            System.Windows.Application.Current.MainWindow.Activate();
        }

        /// <summary>
        /// Closes through the window itself, so the Closing handler does the map cleanup. Unknown
        /// types are ignored.
        /// </summary>
        public void Close(PopupViewType type)
        {
            if (m_mapPopup.ContainsKey(type))
            {
                PopupWindow inst = m_mapPopup[type] as PopupWindow;
                if (inst != null)
                    inst.Close();
            }
        }
    }
}
