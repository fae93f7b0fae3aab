/*
 * Shows charge levels for up to four charger batteries by mapping each battery's slot ID onto one
 * of four controls. The list m_vAllBattery fixes that mapping in reverse control order, and
 * SetLayout sets the slot titles for the four-slot type. Each UpdateBatteryControl call hides
 * every control, then shows only those that have a battery in range.
 */
namespace ClientAP.View
{
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ClientAP;
using ClientAP.Hardware;
using valderen.Dravonix;

    public partial class Charger4Slot : System.Windows.Controls.UserControl
    {
        private List<ChargerBatteryControl> m_vAllBattery = new List<ChargerBatteryControl>();
        private DetectChargerStatus m_chargerType;

        public Charger4Slot()
        {
            InitializeComponent();

            Battery3.Visible = false;
            Battery2.Visible = false;
            Battery1.Visible = false;
            Battery0.Visible = false;

            // The order matters because index 0 is Battery3, so slot ID 2 lands on Battery3 and
            // slot ID 5 lands on Battery0.
            m_vAllBattery.Add(Battery3);
            m_vAllBattery.Add(Battery2);
            m_vAllBattery.Add(Battery1);
            m_vAllBattery.Add(Battery0);
        }

        public void SetLayout(DetectChargerStatus type)
        {
            m_chargerType = type;

            // Other types leave the titles unchanged; with Finish4Slot, slot ID 2 shows on
            // Battery3, which is titled "1".
            if (m_chargerType == DetectChargerStatus.Finish4Slot)
            {
                Battery0.Title = "4";
                Battery1.Title = "3";
                Battery2.Title = "2";
                Battery3.Title = "1";
            }
        }

        public void UpdateBatteryControl(HardwareSampler computer)
        {
            List<BatteryInfo> vAllBattery = new List<BatteryInfo>();
            computer.QueryAllBatteryInfoOnlyCharger(vAllBattery);

            foreach (ChargerBatteryControl cb in m_vAllBattery)
            {
                cb.Visible = false;
            }

            foreach (BatteryInfo b in vAllBattery)
            {
                // Slot IDs start at 2 here, and IDs below 2 or above 5 give an index outside 0..3
                // and are skipped.
                int index = b.LastMonitor.SlotID - 2;

                if (index < 0 || index >= m_vAllBattery.Count)
                {
                    continue;
                }
                else
                {
                    m_vAllBattery[index].Visible = true;
                    m_vAllBattery[index].Capacity = b.LastMonitor.Capacity;
                }
            }
        }

        public void Release()
        {

        }
    }
}
