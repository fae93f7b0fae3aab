/*
 * GroupViewItem is one collapsible group in the computer grid: an ID, a title and the
 * ComputerMonitorItem objects in that group. A header click flips OpenFolder, and its setter
 * announces ShowContent and ExpandIcon so that the content and the arrow icon follow the flag.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using ManagerAP.Model;
using ShareUILibrary;

namespace ManagerAP.Monitor
{
    public class GroupViewItem : NotifyBase
    {
        public GroupViewItem(int ID, string Title)
        {
            m_groupID = ID;
            m_csTitle = Title;
            ComputerCollection = new System.Collections.ObjectModel.ObservableCollection<ComputerMonitorItem>();
        }

        public string Title
        {
            get { return m_csTitle; }
        }

        public GroupViewItem ObjLink
        {
            get { return this; }
        }

        public System.Collections.ObjectModel.ObservableCollection<ComputerMonitorItem> ComputerCollection
        {
            get;
            set;
        }

        private int m_groupID = 0;
        private string m_csTitle = string.Empty;

        /// <summary>
        /// Groups start expanded.
        /// </summary>
        private bool m_expand = true;
        public bool OpenFolder
        {
            get { return m_expand; }
            set
            {
                m_expand = value;
                OnPropertyChanged("ShowContent");
                OnPropertyChanged("ExpandIcon");
            }
        }

        public Visibility ShowContent
        {
            get
            {
                if (m_expand)
                {
                    return Visibility.Visible;
                }
                // Collapsed rather than Hidden, so a closed group gives up its layout space.
                return Visibility.Collapsed;
            }
        }

        public BitmapImage ExpandIcon
        {
            get 
            {
                // An empty group shows no expand icon. The count is checked only when this is
                // read, and adding items later does not re-announce it.
                if (ComputerCollection.Count == 0)
                {
                    return null;
                }

                DpiImageID id = DpiImageID.IconGroupOpen;
                if (!m_expand)
                {
                    id = DpiImageID.IconGroupClose;
                }
                return ResourceManager.Instance.GetImage(id); 
            }
        }
    }
}
