/*
 * Shows charge levels for up to two charger batteries, refreshing the titles when the language
 * changes and the capacities whenever UpdateBatteryControl is called with a sampler. Batteries are
 * placed by how many there are: one goes left or right by its slot ID, and two go left and right
 * in list order. More than two make the control ask the main window to change the charger display
 * instead. Release removes the language handler that the constructor registers.
 */
namespace ClientAP.View
{
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ClientAP;
using ClientAP.Hardware;
using LanguagePack;
using valderen.Dravonix;

    public partial class Charger2Slot : System.Windows.Controls.UserControl
    {
        public Charger2Slot()
        {
            InitializeComponent();
            LeftBattery.Visible = false;
            RightBattery.Visible = false;

            // The handler stays registered until Release is called.
            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            LeftBattery.Title = ChangeEvent.Link.LS("IDS_BATTERY_LEFT");
            RightBattery.Title = ChangeEvent.Link.LS("IDS_BATTERY_RIGHT");
        }

        public void UpdateBatteryControl(HardwareSampler computer)
        {
            List<BatteryInfo> vAllBattery = new List<BatteryInfo>();
            computer.QueryAllBatteryInfoOnlyCharger(vAllBattery);

            BatteryInfo bLeft = null;
            BatteryInfo bRight = null;

            if (vAllBattery.Count == 1)
            {
                // Only slot ID 2 counts as left; a lone battery with any other slot ID shows on
                // the right.
                if (vAllBattery[0].LastMonitor.SlotID == 2)
                {
                    bLeft = vAllBattery[0];
                }
                else
                {
                    bRight = vAllBattery[0];
                }
            }
            else if (vAllBattery.Count == 2)
            {
                // With two batteries, the sides follow the order in which the sampler returned
                // them, not their slot IDs.
                bLeft = vAllBattery[0];
                bRight = vAllBattery[1];
            }
            else if (vAllBattery.Count > 2)
            {
                // Returns before touching either control, so both keep their last state;
                // DisplayCharger gets Remove first, then Finish6Slot.
                ClientWnd.Instance.Window.DisplayCharger(DetectChargerStatus.Remove);
                ClientWnd.Instance.Window.DisplayCharger(DetectChargerStatus.Finish6Slot);
                return;
            }

            if (bLeft != null)
            {
                LeftBattery.Visible = true;
                LeftBattery.Capacity = bLeft.LastMonitor.Capacity;
            }
            else
            {
                LeftBattery.Visible = false;
            }

            if (bRight != null)
            {
                RightBattery.Visible = true;
                RightBattery.Capacity = bRight.LastMonitor.Capacity;
            }
            else
            {
                RightBattery.Visible = false;
            }
        }

        public void Release()
        {
            LangManager.Instance.RemoveEvent(OnChangeLanguage);
        }
    }
}
