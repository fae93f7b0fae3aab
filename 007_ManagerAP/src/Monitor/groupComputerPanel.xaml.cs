/*
 * Code-behind for a panel of computer monitor items held in a bindable collection. Pressing a
 * row's grid flags that item as pressed and clears the flag on all others, and releasing it opens
 * a chart popup for the item's info.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ManagerAP.Monitor
{
    /// <summary>
    /// Interaction logic for GroupComputerPanel.xaml
    /// </summary>
    public partial class GroupComputerPanel : UserControl
    {
        /// <summary>
        /// The metadata default is a single collection shared by all panels that never set this
        /// property.
        /// </summary>
        public static readonly DependencyProperty CustomListProperty =
       DependencyProperty.Register("MultiComputerCollection", typeof(ObservableCollection<ComputerMonitorItem>), typeof(GroupComputerPanel),
        new PropertyMetadata(new ObservableCollection<ComputerMonitorItem>()));

        public ObservableCollection<ComputerMonitorItem> MultiComputerCollection
        {
            get { return (ObservableCollection<ComputerMonitorItem>)GetValue(CustomListProperty); }
            set { SetValue(CustomListProperty, value); }
        }

        public GroupComputerPanel()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Each row's Grid must carry its ComputerMonitorItem in Tag; any other sender or tag is
        /// ignored.
        /// </summary>
        private void RootGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid == null) return;
            ComputerMonitorItem item = grid.Tag as ComputerMonitorItem;
            if (item == null) return;
            foreach (var ite in MultiComputerCollection)
            {
                // The comparison is by reference, so only the exact clicked instance is flagged,
                // even if another item would compare equal.
                if ((object)ite == (object)item)
                    ite.IsMouseDown = true;
                else
                    ite.IsMouseDown = false;
            }
        }
        private void RootGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid == null) return;
            ComputerMonitorItem item = grid.Tag as ComputerMonitorItem;
            if (item == null) return;
            // The release alone decides which chart opens; the IsMouseDown flags set on press are
            // not checked here.
            ManagerAP.View.PopupCreator.Instance.CreatePopupNoLimit(ManagerAP.View.PopupViewType.ComputerChart, item.Info);
        }
    }
}
