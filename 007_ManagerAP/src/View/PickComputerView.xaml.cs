/*
 * Lists computers in a data grid with a per-row check box and a select-all box, so the user can
 * tick rows and move them between tables. InitialComputer fills the table and sets the mode and
 * relation type that choose the column heading. CutComputer removes the ticked rows and returns
 * them, and AddComputer appends rows taken from elsewhere. PickComputerItem wraps one ComputerInfo
 * and adds the Selected flag that the check-box handlers set and clear.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LanguagePack;
using valderen.Dravonix;
using ShareUILibrary;

namespace ManagerAP.View
{
    /// <summary>
    /// PickComputerTable.xaml 的交互逻辑
    /// </summary>
    public partial class PickComputerTable : UserControl
    {
        private bool m_bAddRelation = false;
        private ComputerRelationType m_type;
        /// <summary>
        /// Bound to PickDataGrid in the constructor, so each Add, Remove and Clear on it reaches
        /// the grid without rebinding.
        /// </summary>
        ObservableCollection<PickComputerItem> vAllComputer = new ObservableCollection<PickComputerItem>();

        public PickComputerTable()
        {
            InitializeComponent();

            PickDataGrid.ItemsSource = vAllComputer;

            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            UpdateColumnHeader();
        }

        /// <summary>
        /// The heading depends on the mode and the type: Location and Region get their own ADDTO or
        /// OTHER text, and every other type falls to the group text.
        /// </summary>
        private void UpdateColumnHeader()
        {
            if (m_bAddRelation)
            {
                switch (m_type)
                {
                case ComputerRelationType.Location:
                    tbColName.Text = LangManager.Instance.LS("IDS_DLG_LOCATION_ADDTO");     break;
                case ComputerRelationType.Region:
                    tbColName.Text = LangManager.Instance.LS("IDS_DLG_REGION_ADDTO");        break;
                default:
                    tbColName.Text = LangManager.Instance.LS("IDS_DLG_GROUP_ADDTO");         break;
                }

                return;
            }

            switch (m_type)
            {
            case ComputerRelationType.Location:
                tbColName.Text = LangManager.Instance.LS("IDS_DLG_LOCATION_OTHER");     break;
            case ComputerRelationType.Region:
                tbColName.Text = LangManager.Instance.LS("IDS_DLG_REGION_OTHER");       break;
            default:
                tbColName.Text = LangManager.Instance.LS("IDS_DLG_GROUP_OTHER");       break;
            }
        }

        public void InitialComputer(ComputerRelationType Type, List<ComputerInfo> vInfo, bool bAddRelation)
        {
            m_bAddRelation = bAddRelation;
            m_type = Type;
            // Mode and type are stored before the heading is rebuilt, since UpdateColumnHeader
            // reads both fields.
            UpdateColumnHeader();

            vAllComputer.Clear();
            foreach (ComputerInfo info in vInfo)
            {
                vAllComputer.Add(new PickComputerItem(info));
            }
        }

        /// <summary>
        /// Collects ticked rows first and removes them in a second loop, because removing from the
        /// collection while enumerating it would throw. Every row, moved or kept, comes out
        /// unticked. Example: rows A, B, C with A and C ticked returns [A, C] and leaves B in the
        /// grid.
        /// </summary>
        public List<PickComputerItem> CutComputer()
        {
            List<PickComputerItem> vPickItems = new List<PickComputerItem>();
            foreach (var info in vAllComputer)
            {
                if (info.Selected)
                {
                    vPickItems.Add(info);
                }
                info.Selected = false;
            }

            foreach (var item in vPickItems)
            {
                vAllComputer.Remove(item);
            }

            SelectRecords.IsChecked = false;

            return vPickItems;
        }

        /// <summary>
        /// Appends the items as they are, without checking for duplicates, so the same object added
        /// twice appears twice.
        /// </summary>
        public void AddComputer(List<PickComputerItem> vList)
        {
            foreach (PickComputerItem item in vList)
            {
                vAllComputer.Add(item);
            }
        }

        public void Clear()
        {
            vAllComputer.Clear();
            SelectRecords.IsChecked = false;
        }

        public void Release()
        {
            LangManager.Instance.RemoveEvent(OnChangeLanguage, this);
            vAllComputer.Clear();
        }

        /// <summary>
        /// Returns the same ComputerInfo objects the rows wrap, in grid order.
        /// </summary>
        public List<ComputerInfo> GetComputer()
        {
            List<ComputerInfo> infolist = new List<ComputerInfo> ();
            foreach (var item in vAllComputer)
            {
                infolist.Add(item.Info);
            }
            return infolist;
        }

        private void SelectRecords_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton checkBox = sender as ToggleButton;
            if (checkBox == null)
            {
                return;
            }

            // IsChecked is a nullable bool, so only an explicit true ticks all rows; false or null
            // unticks them all.
            if (checkBox.IsChecked == true)
            {
                foreach (var item in vAllComputer)
                {
                    item.Selected = true;
                }
            }
            else
            {
                foreach (var item in vAllComputer)
                {
                    item.Selected = false;
                }
            }
        }

        /// <summary>
        /// Extends one row's check box to the whole highlighted block: when more than one row is
        /// highlighted and the clicked row is among them, all highlighted rows take its state.
        /// Example: rows 1, 3 and 4 highlighted and row 3 ticked ticks 1 and 4 too; ticking
        /// unhighlighted row 2 touches no other row.
        /// </summary>
        private void SelectOneRelation_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton checkBox = sender as ToggleButton;
            if (checkBox == null)
            {
                return;
            }

            var oneChange = PickDataGrid.CurrentItem as PickComputerItem;
            if (oneChange == null)
            {
                return;
            }

            if (PickDataGrid.SelectedItems.Count > 1)
            {
                bool bInSelect = false;
                foreach (var item in PickDataGrid.SelectedItems)
                {
                    if (item == oneChange)
                    {
                        bInSelect = true;
                        break;
                    }
                }

                if (bInSelect)
                {
                    bool bChecked = (checkBox.IsChecked == true);
                    foreach (var item in PickDataGrid.SelectedItems)
                    {
                        var itemInfo = item as PickComputerItem;
                        if (itemInfo != null)
                        {
                            itemInfo.Selected = bChecked;
                        }
                    }
                }
            }
        }
    }

    public class PickComputerItem : NotifyBase
    {
        private ComputerInfo m_computer;            //显示的计算机
        private bool         m_bSelected = false;   //是否被选取

        public PickComputerItem(ComputerInfo info)
        {
            m_computer = info;
        }

        public int ComputerID
        {
            get { return m_computer.ComputerID; }
        }

        public ComputerInfo Info
        {
            get { return m_computer; }
        }

        public bool Selected
        {
            get { return m_bSelected; }
            set
            {
                m_bSelected = value;
                // Raises the change on every set, even when the value is unchanged.
                OnPropertyChanged("Selected");
            }
        }

        public string Name
        {
            get   { return m_computer.Name; }
            // Writes straight into the wrapped ComputerInfo and raises no property change.
            set
            {
                m_computer.Name = value;
            }
        }
    }
}
