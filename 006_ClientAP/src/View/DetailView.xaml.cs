/*
 * Shows a tabbed detail panel with computer, battery and command tables, all fed from one
 * HardwareSampler. The constructor fills all three tables once and subscribes to language changes
 * so the tab headers are retitled. After that, RefreshData redraws only the tab that is currently
 * selected, so callers poll it to keep the visible table current. CloseView releases each table
 * and drops the sampler, so it belongs at the end of the view's life.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ClientAP.Hardware;
using LanguagePack;
using valderen.Dravonix;

namespace ClientAP.View
{
    /// <summary>
    /// DetailView.xaml 的互動邏輯
    /// </summary>
    public partial class DetailView : UserControl
    {
        /// <summary>
        /// Sampler shared with the caller. Each Update method reads it, and CloseView sets it to
        /// null.
        /// </summary>
        private HardwareSampler m_computer;

        public DetailView(HardwareSampler computer)
        {
            InitializeComponent();
            m_computer = computer;
            UpdateComputerTable();
            UpdateBatteryTable();
            UpdateCommandTable();

            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            ComputerTab.Header = ChangeEvent.Link.LS("IDS_BUTTON_MONITOR_COMPUTER");
            BatteryTab.Header = ChangeEvent.Link.LS("IDS_BUTTON_MONITOR_BATTERY");
            CommandTab.Header = ChangeEvent.Link.LS("IDS_SETTING_REMOTECONFIG");
        }


        public void RefreshData()
        {
            // Indexes follow the tab order: 0 is computer, 1 is battery and 2 is commands. Any
            // other index refreshes nothing.
            switch (DetailTabControl.SelectedIndex)
            {
                case 0:
                    UpdateComputerTable();
                    break;
                case 1:
                    UpdateBatteryTable();
                    break;
                case 2:
                    UpdateCommandTable();
                    break;
                default:
                    break;
            }
        }

        private void UpdateComputerTable()
        {
            ComputerTable.RefreshComputer(m_computer.Info, FunctionScope.ClientAP);
        }

        private void UpdateBatteryTable()
        {
            List<BatteryInfo> allInfo = new List<BatteryInfo>();
            foreach (BatteryProvider provider in m_computer.GetAllProvider())
            {
                // A provider without a present battery still adds an empty BatteryInfo, so the
                // list keeps one entry per provider, in provider order. With three providers and
                // the middle one absent, the table gets present, empty, present.
                if (provider.Info.Status == BatteryStatus.Present)
                {
                    allInfo.Add(provider.Info);
                }
                else
                {
                    allInfo.Add(new BatteryInfo());
                }

            }
            BatteryTable.RefreshBattery(allInfo, FunctionScope.ClientAP);
        }

        private void UpdateCommandTable()
        {
            AllCommandTable.Refresh();
        }

        public void CloseView()
        {
            ComputerTable.Release();
            BatteryTable.Release();

            AllCommandTable.Release();

            m_computer = null;
        }
    }
}
