/*
 * Exposes localized header labels for the battery grid and list as bindable string properties.
 */
using ShareUILibrary;

namespace ManagerAP.Monitor
{
    public class BatteryHeaderTitleModel : NotifyBase
    {
        /// <summary>
        /// These are plain auto-properties and raise no notice when set, so callers assign new text
        /// and then call Refresh for the bindings to pick it up.
        /// </summary>
        public string IDS_BUTTON_GROUP { get; set; }
        public string IDS_BUTTON_LOCATION { get; set; }
        public string IDS_BUTTON_REGION { get; set; }
        //表格
        public string IDS_BUTTON_MONITOR_COMPUTER { get; set; }
        public string IDS_TABLE_POWER { get; set; }
        public string IDS_TABLE_CAPACITY { get; set; }
        public string IDS_TABLE_HEALTH { get; set; }
        public string IDS_TABLE_CYCLE { get; set; }
        public string IDS_TABLE_VOLTAGE { get; set; }
        public string IDS_TABLE_CURRENT { get; set; }
        public string IDS_TABLE_TEMPERATURE { get; set; }
        public string IDS_TABLE_SN { get; set; }
        public string IDS_TABLE_MANUFACTURE { get; set; }
        public string IDS_TABLE_FIRST_USE { get; set; }
        public string IDS_TABLE_LAST_REPORT { get; set; }
        public string IDS_TABLE_DURATION { get; set; }
        public string IDS_TABLE_DESIGN_CAPACITY { get; set; }
        public string IDS_TABLE_FULL_CHARGE_CAPACITY { get; set; }
        public string IDS_TABLE_DESIGN_VOLTAGE { get; set; }
        public string IDS_TABLE_CONNECTION { get; set; }
        /// <summary>
        /// Raises one notice for each table label and one for the monitor-computer label. The
        /// group, location and region button labels are not part of this list.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged("IDS_BUTTON_MONITOR_COMPUTER");
            OnPropertyChanged("IDS_TABLE_POWER");
            OnPropertyChanged("IDS_TABLE_CAPACITY");
            OnPropertyChanged("IDS_TABLE_HEALTH");
            OnPropertyChanged("IDS_TABLE_CYCLE");
            OnPropertyChanged("IDS_TABLE_VOLTAGE");
            OnPropertyChanged("IDS_TABLE_CURRENT");
            OnPropertyChanged("IDS_TABLE_TEMPERATURE");
            OnPropertyChanged("IDS_TABLE_SN");
            OnPropertyChanged("IDS_TABLE_MANUFACTURE");
            OnPropertyChanged("IDS_TABLE_FIRST_USE");
            OnPropertyChanged("IDS_TABLE_LAST_REPORT");
            OnPropertyChanged("IDS_TABLE_DURATION");
            OnPropertyChanged("IDS_TABLE_DESIGN_CAPACITY");
            OnPropertyChanged("IDS_TABLE_FULL_CHARGE_CAPACITY");
            OnPropertyChanged("IDS_TABLE_DESIGN_VOLTAGE");
            OnPropertyChanged("IDS_TABLE_CONNECTION");
        }
    }
}
