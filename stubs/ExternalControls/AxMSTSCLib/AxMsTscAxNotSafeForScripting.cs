// Stand-in for AxMSTSCLib.AxMsTscAxNotSafeForScripting (the WinForms wrapper of the Remote Desktop
// ActiveX, a Windows host component, not served). Only the members ManagerAP uses. A plain
// WinForms control that keeps the connection settings and connects to nothing: Connected stays 0.
using System.Windows.Forms;
using MSTSCLib;

namespace AxMSTSCLib
{
    public class AxMsTscAxNotSafeForScripting : Control
    {
        private readonly RdpClientObject m_ocx = new RdpClientObject();

        //---------------------------------------------------------------------------------------
        public string Server { get; set; }

        public string UserName { get; set; }

        public int DesktopWidth { get; set; }

        public int DesktopHeight { get; set; }

        /// <summary>
        /// 1 while connected, 0 otherwise.
        /// </summary>
        public short Connected { get; private set; }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// The client object behind the control (a MsRdpClient8NotSafeForScripting).
        /// </summary>
        public object GetOcx()
        {
            return m_ocx;
        }

        /// <summary>
        /// There is no remote desktop client here: nothing is connected.
        /// </summary>
        public void Connect()
        {
        }

        public void Disconnect()
        {
            Connected = 0;
        }

        //---------------------------------------------------------------------------------------
        private class RdpClientObject : MsRdpClient8NotSafeForScripting, IMsRdpClientAdvancedSettings8
        {
            private string m_csPassword;

            public IMsRdpClientAdvancedSettings8 AdvancedSettings8
            {
                get { return this; }
            }

            public string ClearTextPassword
            {
                set { m_csPassword = value; }
            }

            public bool EnableCredSspSupport { get; set; }
        }
    }
}
