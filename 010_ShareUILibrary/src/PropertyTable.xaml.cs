/*
 * Fills a WPF DataGrid with labelled rows that describe either one computer or a set of batteries,
 * each row a PropertyViewItem keyed by its language resource ID. RefreshComputer and
 * RefreshBattery push values through ConnectRow or ConnectMultiColumn, which create a row the
 * first time a key appears and update it in place afterwards, so row order is the order of first
 * insertion. CheckBinding attaches the shared row list to the grid once it holds a row, and rows
 * added after that force an Items.Refresh. For batteries, CheckColumn runs first to pick the slot
 * layout and show the matching columns. OnChangeLanguage retitles every row, and Release undoes
 * the constructor's subscription and empties both collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using valderen.Dravonix;
using LanguagePack;

namespace ShareUILibrary
{
    /// <summary>
    /// PropertyTable.xaml 的互動邏輯
    /// </summary>
    public partial class PropertyTable : System.Windows.Controls.UserControl
    {
        // Property mode  
        enum PropertyViewMode { Default, Computer, OneSlot, TwoSlot, MultiSlot };

        /// <summary>
        /// Becomes true once the grid's ItemsSource is the row list. From then on, new rows need
        /// Items.Refresh because a plain List raises no collection-change events, and
        /// RefreshBattery skips its first-battery seeding.
        /// </summary>
        bool m_bBinding = false;

        /// <summary>
        /// Set to Computer by RefreshComputer and to a slot mode by CheckColumn. OnChangeLanguage
        /// reads it to choose the first column header, and CheckColumn reads the previous call's
        /// value to decide whether to clear slots.
        /// </summary>
        PropertyViewMode m_viewMode = PropertyViewMode.Default;

        /// <summary>
        /// Highest column number passed to ChangeLayout in multi-slot mode. It follows the battery
        /// count, so it can exceed eight, and CheckColumn resets it to 0 after clearing.
        /// </summary>
        int m_lastColumnCount = 0;
        /// <summary>
        /// Lookup of rows by resource ID. It holds the same item instances as m_vAllProperty, which
        /// keeps display order and is the grid's item source.
        /// </summary>
        Dictionary<string, PropertyViewItem> m_mapProperty = new Dictionary<string, PropertyViewItem>();
        /// <summary>
        /// Rows are only added to these collections or cleared all at once in Release, never
        /// removed one by one, so a row added by an earlier refresh stays with its last value.
        /// </summary>
        List<PropertyViewItem> m_vAllProperty = new List<PropertyViewItem>();

        public PropertyTable()
        {
            InitializeComponent();

            // Subscribes to language changes on the shared manager; Release removes this
            // subscription.
            LanguagePack.LangManager.Instance.AddLanguageEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            // common column name
            this.tbColName.Text = ChangeEvent.Link.LS("IDS_TABLE_NAME");
            // The first slot header shows the setting-info text only in single-battery mode and
            // the digit 1 otherwise, matching what CheckColumn writes.
            this.ValueTitle_0.Text = ChangeEvent.Link.LS("IDS_SETTING_INFO"); 
            
            if(this.m_viewMode == PropertyViewMode.OneSlot)
                this.BatName1.Text = LanguagePack.LangManager.Instance.LS("IDS_SETTING_INFO"); 
            else this.BatName1.Text = "1";

            // refresh all items
            foreach (PropertyViewItem wItem in m_vAllProperty)
            {
                // Title's setter raises no change event, so RefreshLanguage is called next to make
                // the grid re-read the new text.
                wItem.Title = ChangeEvent.Link.LS(wItem.StringID);
                wItem.RefreshLanguage();
            }
        }

        /// <summary>
        /// Pins each column by setting Width and MaxWidth to the same value. Column1 gets the same
        /// width as the single-value column, and Columns 2 to 8 are not changed here.
        /// </summary>
        public void SetColumnWidth(double NameWidth, double PropWidth)
        {
            PropertyNameColumn.Width = NameWidth;
            PropertyNameColumn.MaxWidth = NameWidth;

            InfomationColumn.Width = PropWidth;
            InfomationColumn.MaxWidth = PropWidth;

            Column1.Width = PropWidth;
            Column1.MaxWidth = PropWidth;
        }

        void ConnectRow(string key, string value)
        {
            // The first value for a key creates a row appended at the end and titled in the
            // current language. Later values only replace Value, whose setter notifies the grid.
            if (!this.m_mapProperty.ContainsKey(key))
            {
                PropertyViewItem item = new PropertyViewItem();
                item.StringID = key;
                item.Title = LangManager.Instance.LS(key);
                item.Value = value;

                m_mapProperty.Add(key, item);
                m_vAllProperty.Add(item);
                // Only needed after binding, because CheckBinding's assignment of ItemsSource
                // picks up all earlier rows at once.
                if (m_bBinding) this.PropertyDataGrid.Items.Refresh();
            }
            else
            {
                m_mapProperty[key].Value = value;
            }
        }

        void CheckBinding()
        {
            // Binds at most once and only after at least one row exists, so a refresh that adds no
            // rows leaves the grid unbound.
            if (m_bBinding == false && this.m_vAllProperty.Count > 0)
            {
                m_bBinding = true;
                this.PropertyDataGrid.ItemsSource = m_vAllProperty;
            }
        }

        /// <summary>
        /// Writes one computer's data into the single-value column. The Location-scope rows are
        /// written only when that scope is passed.
        /// </summary>
        public void RefreshComputer(ComputerInfo info, FunctionScope source)
        {
            this.m_viewMode = PropertyViewMode.Computer;

            bool bRefreshMonitorData = true;

            // A discharging machine that reports 0 % gets N/A in the capacity row instead of "0
            // %". This flag affects no other row.
            if (info.LastMonitor.PowerStatus == AdaptorStatus.Discharging && info.LastMonitor.Capacity == 0)
                bRefreshMonitorData = false;

            string strNA = LangManager.Instance.LS("IDS_DATA_NA");

            ConnectRow("IDS_ALARM_EVENT", TranslateUtil.GetAlarmTitle(info.LastMonitor.AlertType));
            ConnectRow("IDS_TABLE_NAME", info.Name);

            if (source == FunctionScope.Location)
            {
                ConnectRow("IDS_BUTTON_GROUP", CollectUtil.BindTableString(info.GroupName, true));
                ConnectRow("IDS_BUTTON_LOCATION", CollectUtil.BindTableString(info.Location, true));
                ConnectRow("IDS_BUTTON_REGION", CollectUtil.BindTableString(info.RegionName, true));
            }

            ConnectRow("IDS_TABLE_POWER", TranslateUtil.GetPowerStatus(info.LastMonitor.PowerStatus));

            string strCapacity = info.LastMonitor.Capacity + " %";

            if (!bRefreshMonitorData)
                strCapacity = strNA;

            ConnectRow("IDS_TABLE_CAPACITY", strCapacity);

            // remain time
            string remainTime = CollectUtil.BindTableString(TranslateUtil.ConvertTimeSpan(info.LastMonitor.RemainTime),true);

            // While charging, the remaining time computed above is replaced by the AC adaptor
            // text.
            if(info.LastMonitor.PowerStatus == AdaptorStatus.Charging)
            {
                remainTime = LangManager.Instance.LS("IDS_TABLE_ACADAPTOR");
            }

            ConnectRow("IDS_TABLE_REMAINTIME",remainTime);

            string sumConsumption = "";

            // A zero sum is passed on as an empty string instead of "0Wh".
            if (info.LastMonitor.SumConsumption != 0)
                sumConsumption = info.LastMonitor.SumConsumption + "Wh";

            ConnectRow("IDS_TABLE_CURRENT", CollectUtil.BindTableString(sumConsumption,true));

            ConnectRow("IDS_TABLE_CPUUSAGE", info.LastMonitor.CpuUsage + " %");
            


            ConnectRow("IDS_TABLE_ACCOUNT", CollectUtil.BindTableString(info.WinAccountName, true));

            ConnectRow("IDS_TABLE_WIFI_SSID", CollectUtil.BindTableString(info.LastMonitor.WLanSSID, true));
            ConnectRow("IDS_DLG_SERVER_URL", CollectUtil.BindTableString(info.NetworkIP, true));
            // A signal of -1 is shown as N/A; any other value gets a percent sign, so 72 gives
            // "72%".
            ConnectRow("IDS_TABLE_WIFI_SIGNAL", info.LastMonitor.WLanSignal == -1 ? strNA : info.LastMonitor.WLanSignal + "%");

            // Speeds are multiplied by 8 before being formatted with the bps unit, which turns
            // byte counts into bit counts. For example, 1250 becomes 10000 before
            // TranslateMeasureUnit formats it.
            ConnectRow("IDS_TABLE_NETWORK_UP", TranslateUtil.TranslateMeasureUnit(info.LastMonitor.NetworkUpSpeed * 8, "bps"));
            ConnectRow("IDS_TABLE_NETWORK_DOWN", TranslateUtil.TranslateMeasureUnit(info.LastMonitor.NetworkDownSpeed * 8, "bps"));

            ConnectRow("IDS_TABLE_HARDDISK_READ", TranslateUtil.TranslateMeasureUnit(info.LastMonitor.HardDiskReadSpeed, "B/s"));
            ConnectRow("IDS_TABLE_HARDDISK_WRITE", TranslateUtil.TranslateMeasureUnit(info.LastMonitor.HardDiskWriteSpeed, "B/s"));

            string sDiskHealth = "";

            // A negative disk health stays an empty string; 0 and above get a percent sign.
            if (info.LastMonitor.DiskHealth >= 0)
                sDiskHealth = info.LastMonitor.DiskHealth + "%";

            ConnectRow("IDS_TABLE_DISK_LIFESPAN", CollectUtil.BindTableString(sDiskHealth, true));

            ConnectRow("IDS_TABLE_SN", info.ComputerSN);
            ConnectRow("IDS_TABLE_FIRST_USE", TranslateUtil.ConvertDisplayDate(info.FirstUseDate));
            ConnectRow("IDS_TABLE_LAST_REPORT", TranslateUtil.ConvertDisplayDate(info.LastReportTime));

            // Duration is last report minus first use, so a 30-day gap reaches ConvertDayTimeSpan
            // as a 30-day TimeSpan.
            TimeSpan useDate = info.LastReportTime - info.FirstUseDate;
            ConnectRow("IDS_TABLE_DURATION", TranslateUtil.ConvertDayTimeSpan(useDate));

            ConnectRow("IDS_TABLE_PRODUCT", CollectUtil.BindTableString(info.ProductName,true));
            ConnectRow("IDS_TABLE_EC_VERSION", CollectUtil.BindTableString(info.ECVersion,true));
            ConnectRow("IDS_TABLE_SDK_VERSION", CollectUtil.BindTableString(info.ECSDKVersion,true));
            ConnectRow("IDS_TABLE_BIOS_VERSION", CollectUtil.BindTableString(info.BIOSVersion,true));
            ConnectRow("IDS_TABLE_DRAVONIX_VERSION", CollectUtil.BindTableString(info.DravonixVersion, true));
            // Runs after every row has been written, so the first binding shows the whole list.
            CheckBinding();
        }

        /// <summary>
        /// Multi-slot counterpart of ConnectRow. A new row gets a value only in the given slot and
        /// leaves its other seven slots empty, and SetMultiValue drops an index of 8 or more.
        /// </summary>
        void ConnectMultiColumn(string key, int index, string value)
        {
            if (!this.m_mapProperty.ContainsKey(key))
            {
                PropertyViewItem item = new PropertyViewItem();
                item.StringID = key;
                item.Title = LangManager.Instance.LS(key);
                item.SetMultiValue(index, value);

                m_mapProperty.Add(key, item);
                m_vAllProperty.Add(item);
                if (m_bBinding) this.PropertyDataGrid.Items.Refresh();
            }
            else
            {
                m_mapProperty[key].SetMultiValue(index, value);
            }
        }

        /// <summary>
        /// Writes each battery into the slot at its list position, after CheckColumn has set which
        /// columns are visible.
        /// </summary>
        public void RefreshBattery(List<BatteryInfo> vList,FunctionScope source)
        {
            CheckColumn(vList);

            // check if the first battery is dummy
            if (m_bBinding == false)
            {
                // Before the first binding, the first non-dummy battery is written to slot 0 so
                // that all rows exist in their fixed order, because dummy entries add no rows. The
                // loop below then overwrites or clears slot 0 for the real first entry: [dummy,
                // real] seeds slot 0 with the real battery, then clears slot 0 and fills slot 1.
                bool bFind = false;

                foreach (BatteryInfo wInfo in vList)
                {
                    if (wInfo.IsDummy() == false)
                    {
                        this.ConnectBatteryProperty(wInfo, 0,source);
                        bFind = true;
                        break;
                    }
                }

                // With only dummies no row exists, so the method returns before binding and the
                // grid stays empty.
                if (bFind == false) return; // only dummy
            }


            int index = 0;

            foreach (BatteryInfo info in vList)
            {
                // A dummy entry blanks its slot in every existing row, so no values from an
                // earlier battery remain there.
                if (info.IsDummy() == true)
                {
                    foreach (PropertyViewItem wItem in m_vAllProperty)
                    {
                        wItem.SetMultiValue(index, string.Empty);
                    }
                }
                else
                {
                    this.ConnectBatteryProperty(info, index,source);
                }

                // index follows the list position with dummies counted, so slot n always belongs
                // to the nth entry.
                index++;
            }

            CheckBinding();
        }

        /// <summary>
        /// Fills one slot in every battery row; the Location scope adds the computer, group,
        /// location and region rows.
        /// </summary>
        void ConnectBatteryProperty(BatteryInfo info,int index,FunctionScope source)
        {
            ConnectMultiColumn("IDS_ALARM_EVENT", index, TranslateUtil.GetAlarmTitle(info.LastMonitor.AlertType));
            ConnectMultiColumn("IDS_TABLE_NAME", index, info.Name);

            if (source == FunctionScope.Location)
            {
                ConnectMultiColumn("IDS_BUTTON_MONITOR_COMPUTER", index, CollectUtil.BindTableString(info.ComputerName, true));
                ConnectMultiColumn("IDS_BUTTON_GROUP", index, CollectUtil.BindTableString(info.GroupName, true));
                ConnectMultiColumn("IDS_BUTTON_LOCATION", index, CollectUtil.BindTableString(info.Location, true));
                ConnectMultiColumn("IDS_BUTTON_REGION", index, CollectUtil.BindTableString(info.RegionName, true));
            }

            ConnectMultiColumn("IDS_TABLE_POWER", index, TranslateUtil.GetPowerStatus(info.LastMonitor.PowerStatus));
            ConnectMultiColumn("IDS_TABLE_CAPACITY", index, info.LastMonitor.Capacity.ToString() + " %");
            ConnectMultiColumn("IDS_TABLE_HEALTH", index, this.GetHealth(info));
            ConnectMultiColumn("IDS_TABLE_CYCLE", index, info.Cycle.ToString());

            BatteryMonitor data = info.LastMonitor;

            // With these fixed formats, a voltage of 12.3456 gives "12.346 V", current is rounded
            // to whole mA and temperature keeps two decimals.
            ConnectMultiColumn("IDS_TABLE_VOLTAGE", index, data.Voltage.ToString("#0.000") + " V");
            ConnectMultiColumn("IDS_TABLE_CURRENT", index, data.Current.ToString("#0")  + " mA");
            ConnectMultiColumn("IDS_TABLE_TEMPERATURE", index, data.Temperature.ToString("#0.00")  + " ℃");

            // this table is the same as computer page
            ConnectMultiColumn("IDS_TABLE_SN", index, info.BatterySN);

            // A default DateTime has zero ticks, so an unset manufacture date shows N/A instead of
            // a date.
            if(info.ManufactureDate.Ticks > 0)
                ConnectMultiColumn("IDS_TABLE_MANUFACTURE", index, info.ManufactureDate.ToLocalTime().ToShortDateString());
            else ConnectMultiColumn("IDS_TABLE_MANUFACTURE", index, LangManager.Instance.LS("IDS_DATA_NA"));


            // The first-use tick check guards all three time rows together, so the last report is
            // shown only when the first-use date is set.
            if (info.FirstUseDate.Ticks > 0)
            {
                ConnectMultiColumn("IDS_TABLE_FIRST_USE", index, TranslateUtil.ConvertDisplayDate(info.FirstUseDate));
                ConnectMultiColumn("IDS_TABLE_LAST_REPORT", index, TranslateUtil.ConvertDisplayDate(info.LastReportTime));

                TimeSpan useDate = info.LastReportTime - info.FirstUseDate;
                ConnectMultiColumn("IDS_TABLE_DURATION", index, TranslateUtil.ConvertDayTimeSpan(useDate));
            }
            else
            {
                string strNA = LangManager.Instance.LS("IDS_DATA_NA");
                ConnectMultiColumn("IDS_TABLE_FIRST_USE", index,strNA);
                ConnectMultiColumn("IDS_TABLE_LAST_REPORT", index,strNA);
                ConnectMultiColumn("IDS_TABLE_DURATION", index,strNA);
            }

            
            ConnectMultiColumn("IDS_TABLE_DESIGN_CAPACITY", index, info.DesignCapacityInmAh + " mAh");
            ConnectMultiColumn("IDS_TABLE_FULL_CHARGE_CAPACITY", index, info.FullChargeCapacityInmAh + " mAh");
            ConnectMultiColumn("IDS_TABLE_DESIGN_VOLTAGE", index, info.DesignVoltage.ToString("#0.0") + " V");
        }

        /// <summary>
        /// Health is full-charge capacity over design capacity as a percentage with one decimal,
        /// capped at 100. For example, 4500 over 5000 mAh gives "90.0%", and 5200 over 5000 gives
        /// 104, which is capped to "100.0%". Both operands are floats, so a zero design capacity
        /// with a positive full charge gives infinity, which the cap turns into 100.
        /// </summary>
        string GetHealth(BatteryInfo info)
        {
            float health = (float)info.FullChargeCapacityInmAh / (float)info.DesignCapacityInmAh * 100.0f;

            if (health > 100)
                health = 100;

            return health.ToString("#0.0") + "%";
        }

        /// <summary>
        /// Chooses the slot layout from the battery count. One battery shows Column1 with the
        /// setting-info header, a count of two or fewer shows Columns 1 and 2 headed 1 and 2, and
        /// three or more get one numbered column each through ChangeLayout. The single-value column
        /// and Columns 2 to 8 are collapsed first, so only the chosen columns stay visible. An
        /// empty list falls into the two-slot branch.
        /// </summary>
        void CheckColumn(List<BatteryInfo> vList)
        {
            // Shrinking below the multi-slot column count clears every slot filled before, up
            // to m_lastColumnCount, so stale values do not stay in the reused columns.
            if (this.m_viewMode == PropertyViewMode.MultiSlot && vList.Count < m_lastColumnCount)
            {
                // m_viewMode still holds the previous call's mode here, so going from multi-slot
                // to one or two slots also triggers the clear. For example, after 5 batteries a
                // call with 3 clears slots 0 to 4, and ChangeLayout then records 3.
                if(this.m_bBinding && this.m_lastColumnCount > 0)
                {
                    // clear all column data
                    for(int wIndex = 0 ; wIndex < m_lastColumnCount ; wIndex++)
                    {
                        foreach (PropertyViewItem wItem in m_vAllProperty)
                        {
                            wItem.SetMultiValue(wIndex, string.Empty);
                        }

                    }

                    m_lastColumnCount = 0;
                }
            }

            this.InfomationColumn.Visibility = System.Windows.Visibility.Collapsed;

            foreach (DataGridColumn wColumn in new DataGridColumn[] { Column2, Column3, Column4, Column5, Column6, Column7, Column8 })
                wColumn.Visibility = System.Windows.Visibility.Collapsed;

            if (vList.Count == 1)
            {
                this.m_viewMode = PropertyViewMode.OneSlot;

                this.Column1.Visibility = System.Windows.Visibility.Visible;
                this.BatName1.Text = LanguagePack.LangManager.Instance.LS("IDS_SETTING_INFO");
            }
            else if (vList.Count <= 2)
            {
                this.m_viewMode = PropertyViewMode.TwoSlot;

                this.Column1.Visibility = System.Windows.Visibility.Visible;
                this.BatName1.Text = "1";
                this.Column2.Visibility = System.Windows.Visibility.Visible;
                this.BatName2.Text = "2";
            }
            else
            {
                this.m_viewMode = PropertyViewMode.MultiSlot;

                int count = 0;
                foreach (BatteryInfo info in vList)
                {
                    count++;
                    // Called with 1, 2, and so on up to count, so every column up to count is
                    // shown. Counts above 8 show no further column but still raise
                    // m_lastColumnCount.
                    ChangeLayout(count);
                }
            }
        }

        /// <summary>
        /// Makes column number count visible with that number as its header; values outside 1 to 8
        /// match no case.
        /// </summary>
        void ChangeLayout(int count)
        {
            switch (count)
            {
                case 1:
                    this.BatName1.Text = "1";
                    this.Column1.Visibility = System.Windows.Visibility.Visible;
                    break;
                case 2:
                    this.BatName2.Text = "2";
                    this.Column2.Visibility = System.Windows.Visibility.Visible;
                    break;
                case 3:
                    this.BatName3.Text = "3";
                    this.Column3.Visibility = System.Windows.Visibility.Visible;
                    break;
                case 4:
                    this.BatName4.Text = "4";
                    this.Column4.Visibility = System.Windows.Visibility.Visible;
                    break;
                case 5:
                    this.BatName5.Text = "5";
                    this.Column5.Visibility = System.Windows.Visibility.Visible;
                    break;
                case 6:
                    this.BatName6.Text = "6";
                    this.Column6.Visibility = System.Windows.Visibility.Visible;
                    break;
                case 7:
                    this.BatName7.Text = "7";
                    this.Column7.Visibility = System.Windows.Visibility.Visible;
                    break;
                case 8:
                    this.BatName8.Text = "8";
                    this.Column8.Visibility = System.Windows.Visibility.Visible;
                    break;
            }

            // This only raises the recorded maximum; CheckColumn is the only place that lowers it.
            if (count > m_lastColumnCount)
                m_lastColumnCount = count;
        }


        /// <summary>
        /// Unsubscribes the language handler, unbinds the grid and then empties both row
        /// collections.
        /// </summary>
        public void Release()
        {
            LanguagePack.LangManager.Instance.RemoveEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));

            this.PropertyDataGrid.ItemsSource = null;

            this.m_mapProperty.Clear();
            this.m_vAllProperty.Clear();
        }
    }
}
