/*
 * Refreshes the locally sampled computer and battery properties from the remote collection service
 * whenever a received pack carries newer info than the local copy. SetupChecker must run first;
 * until it does, DoCheck returns without acting. UpdateComputerInfo sends the computer serial and
 * the serials of the locally sampled batteries to the collector, and applies the returned computer
 * and external battery info only when the query reports success. Any exception is logged and
 * passed to the client instance's handler.
 */
using System;
using System.Collections.Generic;

using valderen.Dravonix;

namespace ClientAP
{
    class InfoChecker
    {
        private ClientAP.Hardware.HardwareSampler m_computer;

        public InfoChecker()
        {

        }

        public void SetupChecker(ClientAP.Hardware.HardwareSampler computer)
        {
            m_computer = computer;
        }

        public void DoCheck(RemotePack pack)
        {
            if (m_computer == null) return;
            // Only a strictly newer update time triggers a download; equal times leave the local
            // info untouched.
            if (pack.LastInfoUpdateTime > m_computer.Info.LastModifyTime)
            {
                UpdateComputerInfo();
            }
        }

        private void UpdateComputerInfo()
        {
            if (m_computer == null) return;
            if (valderen.Dravonix.Task.OClient.Instance.CheckValid() == false) return;

            IonyxCollect collect = valderen.Dravonix.Task.OClient.Instance.Collect;
            if (collect == null) return;

            try
            {
                ComputerInfo new_info = new ComputerInfo();
                List<string> vBatterySN = new List<string>();
                List<BatteryInfo> new_bat_infos = new List<BatteryInfo>();
                List<BatteryInfo> new_external_infos = new List<BatteryInfo>();

                m_computer.QueryAllBatteryInfo(new_bat_infos);
                foreach (BatteryInfo one in new_bat_infos)
                {
                    vBatterySN.Add(one.BatterySN);
                }

                // On a false result nothing is applied, yet the finish message below is still
                // logged.
                if (collect.QueryDeviceInfo(m_computer.Info.ComputerSN, out new_info, vBatterySN, out new_external_infos) == true)
                {
                    m_computer.UpdateComputerProperty(new_info);
                    m_computer.UpdateBatteryProperty(new_external_infos);
                }

                RuntimeLog.Instance.Log(LogStatus.Default, "Finish download computer and battery info.");
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Check computer info error,", ex);
                valderen.Dravonix.Task.OClient.Instance.TakeExecption(ex);
            }
        }
    }
}
