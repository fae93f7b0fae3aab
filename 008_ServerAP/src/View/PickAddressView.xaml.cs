/*
 * Popup that lists this machine's IPv4 addresses and passes the chosen one to the main window as
 * the server address. The list is built once, in the constructor, by resolving the local host name
 * through DNS.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

using LanguagePack;

namespace ServerAP.View
{
    /// <summary>
    /// Wraps a string so the combo box can bind to Address through SelectedValuePath.
    /// </summary>
    class SearchIPItem
    {
        public string Address { get; set; }
        public SearchIPItem(string csAddress)
        {
            Address = csAddress;
        }   
    }

    /// <summary>
    /// PickAddressView.xaml 的互動邏輯
    /// </summary>
    public partial class PickAddressView : UserControl
    {

        public PickAddressView()
        {
            InitializeComponent();
            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
            SearchAllIP();
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            tbPickTitle.Text = ChangeEvent.Link.LS("IDS_SELECT_NEW_IP");
        }

        /// <summary>
        /// Only InterNetwork (IPv4) addresses are kept; IPv6 entries returned by DNS are skipped.
        /// Items keep the order of DNS's AddressList, so the first IPv4 address is the default.
        /// </summary>
        private void SearchAllIP()
        {
            List<SearchIPItem> display = new List<SearchIPItem>();
            IPHostEntry ip = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress item in ip.AddressList)
            {
                if (item.AddressFamily == AddressFamily.InterNetwork)
                {
                    SearchIPItem ipItem = new SearchIPItem(item.ToString());
                    display.Add(ipItem);
                }
            }
            cbSelectServer.ItemsSource = display;
            cbSelectServer.SelectedValuePath = "Address";
            // 預設選取第一組 IP address
            cbSelectServer.SelectedIndex = 0;
        }

        /// <summary>
        /// A null or empty selection skips the update, but the popup still closes.
        /// </summary>
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            string selectedIP = cbSelectServer.SelectedValue as string;
            if (string.IsNullOrEmpty(selectedIP) == false)
            {
                ServerWnd.Instance.GetWindow().UpdateServerAddress(selectedIP);
            }
            PopupCreator.Instance.Close(PopupViewType.PickIPAddress);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            PopupCreator.Instance.Close(PopupViewType.PickIPAddress);
        }
    }
}
