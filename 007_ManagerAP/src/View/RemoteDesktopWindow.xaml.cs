/*
 * Hosts an embedded Remote Desktop ActiveX control in a window and connects it to the host given
 * to Setup. Setup must run before the grid's Loaded event, because the load handler reads the
 * stored address and credentials. Closing the window disconnects an active session and detaches
 * the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System;
using AxMSTSCLib;
using MSTSCLib;
using valderen.Dravonix;

namespace ManagerAP.View
{
    /// <summary>
    /// Interaction logic for RemoteDesktopWindow.xaml
    /// </summary>
    public partial class RemoteDesktopWindow : Window
    {
        /// <summary>
        /// These are filled by Setup and read once when the grid loads.
        /// </summary>
        private string m_csAddress = string.Empty;
        private string m_csUsername = string.Empty;
        private string m_csPassword = string.Empty;

        public RemoteDesktopWindow()
        {
            InitializeComponent();
        }

        public void Setup(string csHostName, string csAddress, string csUserName, string csPassword)
        {
            this.Title = this.Title + " - " + csHostName;
            m_csAddress = csAddress;
            m_csUsername = csUserName;
            m_csPassword = csPassword;
        }

        private void RDPViewRootGrid_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new control is created on each load and placed in the host panel before its
                // properties are set.
                AxMsTscAxNotSafeForScripting oRDPClient = new AxMsTscAxNotSafeForScripting();
                RDPHostPanel.Child = oRDPClient;
                oRDPClient.Server = m_csAddress;
                oRDPClient.UserName = m_csUsername;
                object oRDPClientObj = oRDPClient.GetOcx();
                // The password and the CredSSP option are set through the MsRdpClient8 interface
                // of the underlying OCX rather than through the wrapper.
                MsRdpClient8NotSafeForScripting oMSTscAxNotSafe = (MsRdpClient8NotSafeForScripting)oRDPClientObj;
                oMSTscAxNotSafe.AdvancedSettings8.ClearTextPassword = m_csPassword;
                oMSTscAxNotSafe.AdvancedSettings8.EnableCredSspSupport = true;
                // The remote desktop size is fixed at 1024 by 768, regardless of window size.
                oRDPClient.DesktopHeight = 768;
                oRDPClient.DesktopWidth = 1024;

                oRDPClient.Connect();
            }
            catch (System.Exception ex)
            {
                // Connection errors are only written to the console; no message is shown to the
                // user.
                System.Console.WriteLine("Error connecting to remote desktop,  Msg:  " + ex.Message);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                AxMsTscAxNotSafeForScripting oMstscClient = RDPHostPanel.Child as AxMsTscAxNotSafeForScripting;
                // Connected is compared through its string form, and the session is disconnected
                // only when it reads 1.
                if (oMstscClient.Connected.ToString() == "1")
                {
                    oMstscClient.Disconnect();
                }
                RDPHostPanel.Child = null;
            }
            catch (System.Exception ex)
            {
                RuntimeLog.Instance.Exception("Error in dis connect rdp client,", ex);
            }
        }
    }
}
