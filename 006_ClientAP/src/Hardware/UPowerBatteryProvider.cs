using System;
using valderen.Dravonix;
using valderen.Dravonix.Model;

namespace ClientAP.Hardware
{
    /// <summary>
    /// A battery in a slot of a UPower, UPS kit, Mini or UPower-Pro-43 charger; Index is its slot
    /// (2 and up) in the charger's collector. The charger also reports the gauge alarm and the
    /// owner.
    /// </summary>
    public class UPowerBatteryProvider : VenusBatteryProvider
    {
        protected override void PostInitial(string csBatSN)
        {
            base.PostInitial(csBatSN);
            if (Info.Status != BatteryStatus.Present) return;

            object owner = Collector.Get(Index, PowerDeviceProperty.Owner);
            if (owner is BatteryOwner)
            {
                Info.Owner = (BatteryOwner)owner;
            }
        }

        public override void Capture()
        {
            base.Capture();
            if (Info.Status != BatteryStatus.Present) return;

            // No entry means none of the alarm bits is set.
            object alarm = Collector.Get(Index, PowerDeviceProperty.GaugeAlarm);
            Info.GaugeStatus = (alarm is BatteryGaugeAlarm) ? (BatteryGaugeAlarm)alarm : BatteryGaugeAlarm.None;
        }
    }
}
