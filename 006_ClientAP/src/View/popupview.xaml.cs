/*
 * Opens and tracks the client's popup windows, keeping at most one window per popup key in a
 * dictionary. CreatePopup either reuses the open window for a key, switching its tab and
 * activating it, or builds a new one owned by the main window. The Closing handler removes the
 * window's entry and reactivates the main client window. RefreshData and ClosePopup look windows
 * up by type in the same map.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using ClientAP.Hardware;

namespace ClientAP.View
{
    public class PopupCreator
    {
        private HardwareSampler m_computer;
        private Dictionary<PopupViewType, FrameworkElement> m_mapPopup = new Dictionary<PopupViewType, FrameworkElement>();

        public PopupCreator(HardwareSampler computer)
        {
            m_computer = computer;
        }

        public bool CreatePopup(PopupViewType nType)
        {
            PopupViewType nKey = nType;
            // Server and Issue are tabs inside the Option popup, so they share its key while the
            // requested type still picks the tab. For example, asking for Issue while Option is
            // open switches that window to its Issue tab.
            if(nKey == PopupViewType.Server || nKey == PopupViewType.Issue)
            {
                nKey = PopupViewType.Option;
            }
            if (m_mapPopup.ContainsKey(nKey))
            {
                PopupWindow wnd = m_mapPopup[nKey] as PopupWindow;
                if(wnd != null)
                {
                    wnd.SetTabType(nType);
                    wnd.Activate();
                }
                
                // Returning false tells the caller that no new window was created.
                return false;
            }

            PopupWindow popupWnd = new PopupWindow();
            popupWnd.Owner = Application.Current.MainWindow;
            popupWnd.SetHardware(m_computer);
            popupWnd.SetPopupType(nKey);
            popupWnd.SetTabType(nType);
            popupWnd.Show();
            // Without this handler, a closed window's key would stay in the map and block new
            // popups of that type.
            popupWnd.Closing += PopupWnd_Closing;
            m_mapPopup.Add(nKey, popupWnd);
            return true;
        }

        private void PopupWnd_Closing(object sender, CancelEventArgs e)
        {
            PopupWindow wnd = sender as PopupWindow;
            if (wnd == null) return;
            
            wnd.ClosePopup();
            wnd.Closing -= this.PopupWnd_Closing;
            m_mapPopup.Remove(wnd.Type);

            ClientWnd.Instance.Window.Activate();
        }

        public void RefreshData()
        {
            // Only the Detail popup is refreshed, and nothing happens if it is not open.
            if (m_mapPopup.ContainsKey(PopupViewType.Detail))
            {
                PopupWindow wnd = m_mapPopup[PopupViewType.Detail] as PopupWindow;
                if(wnd != null)
                {
                    wnd.RefreshData();
                }
            }
        }

        public void ClosePopup(PopupViewType type)
        {
            if (m_mapPopup.ContainsKey(type))
            {
                PopupWindow wnd = m_mapPopup[type] as PopupWindow;
                if (wnd != null)
                {
                    wnd.Close();
                }
            }
        }
    }
}
