/*
 * Two bindable models with plain auto-properties whose setters raise no change notification.
 * SearchHightModel holds the search text, the match-case flag and the highlight flag that
 * ComputerMonitorItem reads through its SearchModel property. ComputerHeaderTitleModel holds
 * caption strings for the computer view's buttons and columns. With both models, the caller
 * assigns the properties and then calls Refresh so that bindings pick up the new values.
 */
using ShareUILibrary;

namespace ManagerAP.Monitor
{
    /// <summary>
    /// A single instance can be assigned to many ComputerMonitorItem objects, and each one reads
    /// its fields directly.
    /// </summary>
    public class SearchHightModel : NotifyBase
    {
        /// <summary>
        /// Setting this or SearchText notifies nothing until Refresh is called.
        /// </summary>
        public bool IsHightLight { get; set; }
        public string SearchText { get; set; }
        public bool IsMatchCase { get; set; }
        public SearchHightModel()
        {
            // Matching starts out case-insensitive until a caller sets this.
            IsMatchCase = false;
        }

        /// <summary>
        /// Read from ResourceManager on each access rather than stored, so it follows whatever
        /// brush is current.
        /// </summary>
        public System.Windows.Media.SolidColorBrush HightLightColor
        {
            get { return ShareUILibrary.ResourceManager.Instance.GetBrush(ShareUILibrary.BrushID.SearchHightLight); }
        }
        /// <summary>
        /// Announces only IsHightLight and SearchText. A change to IsMatchCase is not announced by
        /// this method.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged("IsHightLight");
            OnPropertyChanged("SearchText");
        }
    }
    /// <summary>
    /// Each caption property is set from outside and read by bindings. Its name must match the
    /// string given to OnPropertyChanged in Refresh exactly.
    /// </summary>
    public class ComputerHeaderTitleModel : NotifyBase
    {
        public string IDS_BUTTON_GROUP { get; set; }
        public string IDS_BUTTON_LOCATION { get; set; }
        public string IDS_BUTTON_REGION { get; set; }
        public string IDS_TABLE_POWER { get; set; }
        public string IDS_TABLE_CAPACITY { get; set; }
        public string IDS_TABLE_REMAINTIME { get; set; }
        public string IDS_TABLE_CURRENT { get; set; }
        public string IDS_TABLE_CPUUSAGE { get; set; }
        public string IDS_TABLE_WIFI_SSID { get; set; }
        public string IDS_TABLE_WIFI_SIGNAL { get; set; }
        public string IDS_TABLE_SN { get; set; }
        public string IDS_TABLE_FIRST_USE { get; set; }
        public string IDS_TABLE_LAST_REPORT { get; set; }
        public string IDS_TABLE_DURATION { get; set; }
        public string IDS_DLG_SERVER_URL { get; set; }
        public string IDS_TABLE_ACCOUNT { get; set; }
        public string IDS_TABLE_PRODUCT { get; set; }
        public string IDS_TABLE_EC_VERSION { get; set; }
        public string IDS_TABLE_SDK_VERSION { get; set; }
        public string IDS_TABLE_BIOS_VERSION { get; set; }
        public string IDS_TABLE_DRAVONIX_VERSION { get; set; }
        public string IDS_TABLE_CONNECTION { get; set; }
        public string IDS_TABLE_NETWORK_UP { get; set; }
        public string IDS_TABLE_NETWORK_DOWN { get; set; }
        public string IDS_TABLE_HARDDISK_READ { get; set; }
        public string IDS_TABLE_HARDDISK_WRITE { get; set; }
        public string IDS_TABLE_DISK_LIFESPAN { get; set; }
        public string IDS_DLG_ACTIVATE_LICENSE { get; set; }

        /// <summary>
        /// Raises one notification for each of the 28 caption properties. A new caption needs its
        /// own line here, or its bindings keep the old text.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged("IDS_BUTTON_GROUP");
            OnPropertyChanged("IDS_BUTTON_LOCATION");
            OnPropertyChanged("IDS_BUTTON_REGION");
            OnPropertyChanged("IDS_TABLE_POWER");
            OnPropertyChanged("IDS_TABLE_CAPACITY");
            OnPropertyChanged("IDS_TABLE_REMAINTIME");
            OnPropertyChanged("IDS_TABLE_CURRENT");
            OnPropertyChanged("IDS_TABLE_CPUUSAGE");
            OnPropertyChanged("IDS_TABLE_WIFI_SSID");
            OnPropertyChanged("IDS_TABLE_WIFI_SIGNAL");
            OnPropertyChanged("IDS_TABLE_SN");
            OnPropertyChanged("IDS_TABLE_FIRST_USE");
            OnPropertyChanged("IDS_TABLE_LAST_REPORT");
            OnPropertyChanged("IDS_TABLE_DURATION");
            OnPropertyChanged("IDS_DLG_SERVER_URL");
            OnPropertyChanged("IDS_TABLE_ACCOUNT");
            OnPropertyChanged("IDS_TABLE_PRODUCT");
            OnPropertyChanged("IDS_TABLE_EC_VERSION");
            OnPropertyChanged("IDS_TABLE_SDK_VERSION");
            OnPropertyChanged("IDS_TABLE_BIOS_VERSION");
            OnPropertyChanged("IDS_TABLE_DRAVONIX_VERSION");
            OnPropertyChanged("IDS_TABLE_CONNECTION");
            OnPropertyChanged("IDS_TABLE_NETWORK_UP");
            OnPropertyChanged("IDS_TABLE_NETWORK_DOWN");
            OnPropertyChanged("IDS_TABLE_HARDDISK_READ");
            OnPropertyChanged("IDS_TABLE_HARDDISK_WRITE");
            OnPropertyChanged("IDS_TABLE_DISK_LIFESPAN");
            OnPropertyChanged("IDS_DLG_ACTIVATE_LICENSE");
        }
    }
}
