/*
 * Shows hardware readings on a dashboard control: UpdateHardware copies the sampler's product
 * name, WLAN signal and CPU usage into three text blocks, and each call overwrites the previous
 * values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


using LanguagePack;
using ClientAP.Hardware;

namespace ClientAP.View
{
    /// <summary>
    /// Dashboard UI for PC operating system 
    /// </summary>
    public partial class DashboardPCView : UserControl
    {
        public DashboardPCView()
        {
            InitializeComponent();
        }




        /// <summary>
        /// Sets WPF control text directly, so it must run on the UI thread.
        /// </summary>
        public void UpdateHardware(HardwareSampler computer)
        {
            this.tbProductTitle.Text = computer.Info.ProductName;
            this.tbWifiSignal.Text = computer.Monitor.WLanSignal.ToString();
            this.tbCpuUsage.Text = computer.Monitor.CpuUsage.ToString();
        }
    }
}
