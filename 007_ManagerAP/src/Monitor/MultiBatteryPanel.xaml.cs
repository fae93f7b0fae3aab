/*
 * Shows a bound collection of battery monitor items and handles mouse clicks on each item's grid,
 * finding the item through the grid's Tag. Mouse down marks the pressed item by setting
 * IsMouseDown on it and clearing it on every other item in the collection. Mouse up opens a
 * battery chart popup for that item's Info, unless its ID is not valid or its last monitor status
 * is Online.
 */
using ManagerAP.View;
using valderen.Dravonix;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ManagerAP.Monitor {
    /// <summary>
    /// 多電池監控面板。
    /// </summary>
    public partial class MultiBatteryPanel : UserControl {

        public ObservableCollection<BatteryMonitorItem> MultiBatteryCollection {
            get { return (ObservableCollection<BatteryMonitorItem>) GetValue(CustomListProperty); }
            set { SetValue(CustomListProperty, value); }
        }

        /// <summary>
        /// The default collection in the metadata is one instance, shared by every panel that never
        /// sets this property.
        /// </summary>
        public static readonly DependencyProperty CustomListProperty =
            DependencyProperty.Register("MultiBatteryCollection",
                typeof(ObservableCollection<BatteryMonitorItem>),
                    typeof(MultiBatteryPanel),
                        new PropertyMetadata(new ObservableCollection<BatteryMonitorItem>()));

        public MultiBatteryPanel() {
            InitializeComponent();
        }

        private void RootGrid_MouseDown(object sender, MouseButtonEventArgs e) {
            Grid myGrid = sender as Grid;

            if (myGrid == null) {
                return;
            }

            BatteryMonitorItem myItem = myGrid.Tag as BatteryMonitorItem;

            if (myItem == null) {
                return;
            }

            // The item that matches the tagged item gets IsMouseDown set to true, and every other
            // item in the collection gets it set to false.
            foreach (BatteryMonitorItem item in MultiBatteryCollection) {
                if (item == myItem) {
                    item.IsMouseDown = true;
                } else {
                    item.IsMouseDown = false;
                }
            }
        }

        private void RootGrid_MouseUp(object sender, MouseButtonEventArgs e) {
            Grid myGrid = sender as Grid;

            if (myGrid == null) {
                return;
            }

            BatteryMonitorItem myMonitorItem = myGrid.Tag as BatteryMonitorItem;

            if (myMonitorItem == null) {
                return;
            }

            // Items whose ID is not valid get no chart.
            if (!myMonitorItem.Info.IsIDValid()) {
                return;
            }

            //如果正在充放電，不彈出圖表
            if (myMonitorItem.Info.LastMonitor.RunStatus == OperateStatus.Online) {
                return;
            }

            PopupCreator.Instance.CreatePopupNoLimit(PopupViewType.BatteryChart, myMonitorItem.Info);
        }
    }    
}
