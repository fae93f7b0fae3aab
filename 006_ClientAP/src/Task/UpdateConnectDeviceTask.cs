/*
 * Sends the computer and battery list held in ConnectDevice to the collect service when the client
 * is valid. Any failure is logged, and ConnectDevice is released when the task is released.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using valderen.Dravonix;
using valderen.Dravonix.Task;

namespace ClientAP.Task
{
    [SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class UpdateConnectDeviceTask : OTask
    {
        public UpdateConnectDeviceTask()
        {
            this.Name = "UpdateConnectDeviceTask";
            // A fresh device object is created so Run and BatteryCount do not see null, unless the
            // setter later replaces it with null.
            this.ConnectDevice = new ComputerConnectedDevice();
        }

        public ComputerConnectedDevice ConnectDevice
        {
            get;
            set;
        }

        /// <summary>
        /// Read straight from ConnectDevice, so it follows any replacement of that object.
        /// </summary>
        public int BatteryCount
        {
            get
            {
                return ConnectDevice.BatteryCount;
            }
        }

        protected override void Run()
        {
            if (!OClient.Instance.CheckValid())
            {
                return;
            }

            IonyxCollect service = OClient.Instance.Collect;
            if (service == null)
            {
                return;
            }

            try
            {
                service.ConnectDevice2(ConnectDevice.Computer, ConnectDevice.vBattery);
            }
            catch (Exception e)
            {
                RuntimeLog.Instance.Exception("Update connect device error,", e);
            }
        }

        protected override void Release()
        {
            ConnectDevice.Release();
        }
    }
}
