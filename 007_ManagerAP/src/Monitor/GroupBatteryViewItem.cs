/*
 * Holds one group header row of the battery grid: the group's id and title, the devices filed
 * under it, and an expand flag. Both the content visibility and the header icon are derived from
 * that flag, so setting OpenFolder raises change notices for ShowContent and ExpandIcon to make
 * bindings read them again.
 */
using System;

using ShareUILibrary;
using System.Collections.ObjectModel;
using valderen.Dravonix;
using System.Windows.Media.Imaging;
using System.Windows;

namespace ManagerAP.Monitor
{
    //master/detail grid header item data
    public class GroupBatteryViewItem : NotifyBase
    {
        int                             m_groupID;
        string                          m_csTitle = String.Empty;
        bool                            m_expand = true;
        public ObservableCollection<DeviceBatteryItem>      DeviceCollection { get; set; }
        public string Title
        {
            get
            {
                return m_csTitle;
            }
        }
        public GroupBatteryViewItem ObjLink
        {
            // Returns the item itself so that a binding can hand the whole object on to an
            // element.
            get { return this; }
        }
        public GroupBatteryViewItem(int ID, string Title)
        {
            m_groupID = ID;
            m_csTitle = Title;
            DeviceCollection = new ObservableCollection<DeviceBatteryItem>();
        }

        public bool OpenFolder
        {
            get
            {
                return m_expand;
            }
            set
            {
                // No equality check is made, so both notices are raised even when the new value is
                // the same as the old one.
                m_expand = value;
                this.OnPropertyChanged("ShowContent");
                this.OnPropertyChanged("ExpandIcon");
            }
        }

        public Visibility ShowContent
        {
            get
            {
                return m_expand ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public BitmapImage ExpandIcon
        {
            get
            {
                // A group with no devices gets no open or close icon at all; otherwise the icon
                // follows m_expand.
                if (DeviceCollection.Count == 0) return null;
                DpiImageID imageID = DpiImageID.IconGroupOpen;
                if (!m_expand) imageID = DpiImageID.IconGroupClose;
                return ResourceManager.Instance.GetImage(imageID);
            }
        }
    }
}
