/*
 * Code-behind for a user control that exposes a bindable collection of battery items, registered
 * as a dependency property so XAML can bind a list into the panel.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ManagerAP.Monitor

{
    /// <summary>
    /// Interaction logic for GroupBatteryPanel.xaml
    /// </summary>
    public partial class GroupBatteryPanel : UserControl
    {
        /// <summary>
        /// The default value in this metadata is one collection instance, created once and shared
        /// by every panel whose property is never set.
        /// </summary>
        public static readonly DependencyProperty CustomListProperty =
       DependencyProperty.Register("MultiGroupBatteryCollection", typeof(ObservableCollection<DeviceBatteryItem>), typeof(GroupBatteryPanel),
        new PropertyMetadata(new ObservableCollection<DeviceBatteryItem>()));

        public ObservableCollection<DeviceBatteryItem> MultiGroupBatteryCollection
        {
            get { return (ObservableCollection<DeviceBatteryItem>)GetValue(CustomListProperty); }
            set { SetValue(CustomListProperty, value); }
        }

        public GroupBatteryPanel()
        {
            InitializeComponent();
        }
    }
}
