/*
 * Shows charge levels for up to six charger batteries, placing each one by slot ID on one of six
 * controls held in m_vAllBattery. SetLayout chooses how the controls are numbered for the charger
 * type. Each UpdateBatteryControl call hides every control before showing those whose slot ID maps
 * into range. The mapping from slot ID to control is the same for every type; only the titles
 * differ.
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

    public partial class Charger6Slot : System.Windows.Controls.UserControl
    {
        private List<ChargerBatteryControl> m_vAllBattery = new List<ChargerBatteryControl>();
        private DetectChargerStatus m_chargerType;

        public Charger6Slot()
        {
            InitializeComponent();
            Battery0.Visible = false;
            Battery1.Visible = false;
            Battery2.Visible = false;
            Battery3.Visible = false;
            Battery4.Visible = false;
            Battery5.Visible = false;

            // The list index equals the control's digit, so slot ID 2 maps to Battery0 and slot ID
            // 7 maps to Battery5.
            m_vAllBattery.Add(Battery0);
            m_vAllBattery.Add(Battery1);
            m_vAllBattery.Add(Battery2);
            m_vAllBattery.Add(Battery3);
            m_vAllBattery.Add(Battery4);
            m_vAllBattery.Add(Battery5);
        }

        public void SetLayout(DetectChargerStatus type)
        {
            m_chargerType = type;

            if (m_chargerType == DetectChargerStatus.Finish2Slot || m_chargerType == DetectChargerStatus.Finish6Slot)
            {
                Battery0.Title = "1";
                Battery1.Title = "2";
                Battery2.Title = "3";
                Battery3.Title = "4";
                Battery4.Title = "5";
                Battery5.Title = "6";
            }
            else if (m_chargerType == DetectChargerStatus.Mini6Slot)
            {
                Battery0.Title = "2";
                Battery1.Title = "1";
                Battery2.Title = "4";
                Battery3.Title = "3";
                Battery4.Title = "6";
                Battery5.Title = "5";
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
                // Slot ID 1 gives -1 and slot ID 8 gives 6, and both are skipped; a second battery
                // with the same slot ID overwrites the first one's capacity.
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
