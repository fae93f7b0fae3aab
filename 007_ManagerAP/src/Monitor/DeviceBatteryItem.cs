/*
 * Wraps one ComputerInfo record as a bindable item whose Title is that record's name, with a
 * battery collection that starts empty and can be replaced through its public setter. A mouse-down
 * flag drives the computed ShowActive visibility.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace ManagerAP.Monitor
{
    public class DeviceBatteryItem : ShareUILibrary.NotifyBase
    {
        private valderen.Dravonix.ComputerInfo m_info = null;
        private bool m_bMouseDown = false;

        public DeviceBatteryItem(valderen.Dravonix.ComputerInfo info)
        {
            m_info = info;
            BatteryCollection = new ObservableCollection<BatteryMonitorItem>();
        }

        public string Title { get { return m_info.Name; } }

        public DeviceBatteryItem ObjLink { get { return this; } }

        public bool IsMouseDown
        {
            get { return m_bMouseDown; }
            set
            {
                m_bMouseDown = value;
                // Raises the change for ShowActive, not IsMouseDown, because ShowActive is
                // computed from this flag and has no setter of its own to notify.
                OnPropertyChanged("ShowActive");
            }
        }

        public Visibility ShowActive
        {
            get
            {
                if (m_bMouseDown)
                {
                    return Visibility.Visible;
                }
                else
                {
                    // Hidden, unlike Collapsed, keeps the element's layout space while inactive.
                    return Visibility.Hidden;
                }
            }
        }

        public valderen.Dravonix.ComputerInfo Info { get { return m_info; } }

        public ObservableCollection<BatteryMonitorItem> BatteryCollection { get; set; }
    }
}
