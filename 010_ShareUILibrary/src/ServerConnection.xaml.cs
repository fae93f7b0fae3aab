/*
 * Drives a connection settings panel: it shows the client's current service status, lets the user
 * choose automatic server search or a typed address, and queues search, reload and stop tasks on
 * the task agent. Each button click switches the panel to the Procssing state and queues a task
 * whose finish callback maps the client's status back into a panel state through
 * CheckConnectStatus and UpdateConnectState. Search results are shared through the config object's
 * SearchServer list, which feeds the server combo box and is cleared once a server is chosen or
 * the panel is released. Release drops the language subscription, the timer and the callbacks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ShareUILibrary
{
    public partial class ServerConnection : UserControl
    {
        /// <summary>
        /// Callback run after a reload or stop task finishes; the bool is the client's CheckValid
        /// result and param is InputParam passed through unchanged.
        /// </summary>
        public delegate void FinishConnectHandler(bool bConnect, object param);

        /// <summary>
        /// Panel states chosen by UpdateConnectState; a state without a case there, such as
        /// FinishProcessing, only resets the panel to its idle layout and leaves the message text
        /// as it was.
        /// </summary>
        private enum ConnectState
        {
            Default = 0,
            FirstConfig,
            Connected,
            Disconnected,
            Retry,
            SearchEmpty,
            Procssing,
            FinishProcessing,
            NoNetwork
        }

        /// <summary>
        /// Invoked from AfterReloadClient and AfterStopClient before the panel refreshes; Release
        /// sets it to null.
        /// </summary>
        public FinishConnectHandler AfterConnect { get; set; }
        public object InputParam { get; set; }

        /// <summary>
        /// Last state given to UpdateConnectState; OnChangeLanguage re-renders it so the message
        /// follows the new language, and Default means no message has been built yet.
        /// </summary>
        private ConnectState m_serverState = ConnectState.Default;
        /// <summary>
        /// Mirrors the selected radio button; it drives the radios, the address grid's enabled
        /// state and the connect button rule, and is written to config when a connect starts.
        /// </summary>
        private bool m_bConnectManually;
        /// <summary>
        /// Polls the client once a second while a search runs; Release sets it to null, after which
        /// StartCheck and check_Tick skip it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_CheckTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Kept so Release can unsubscribe the handler that the CancelHandler setter attached.
        /// </summary>
        private RoutedEventHandler m_cancelHandler = null;

        public ServerConnection()
        {
            InitializeComponent();

            // The saved mode is read before UpdateUIState because UpdateInputProperty and
            // CheckConnectButton both depend on it.
            m_bConnectManually = valderen.Dravonix.Config.Instance.Data.ConnectManually;

            // Passing true also fills the server combo box and the address fields from config;
            // only the constructor does this.
            UpdateUIState(true);
            // Maps the current status to a panel state, which also starts polling if a search is
            // already running.
            CheckConnectStatus();
            LanguagePack.LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            rbAutoSearch.Content = ChangeEvent.Link.LS("IDS_DLG_SERVER_AUTO_SEARCH");
            rbManualAddress.Content = ChangeEvent.Link.LS("IDS_DLG_SERVER_MANUAL_DEFINE");
            tbMainServerIPTitle.Text = ChangeEvent.Link.LS("IDS_DLG_SERVER_URL");
            tbMainServerPortTitle.Text = ChangeEvent.Link.LS("IDS_DLG_SERVER_PORT");
            tbSelectUrl.Text = ChangeEvent.Link.LS("IDS_DLG_SELECT_SERVER_URL");
            BtnStartConnect.Content = ChangeEvent.Link.LS("IDS_BUTTON_CONNECT");
            BtnDisconnect.Content = ChangeEvent.Link.LS("IDS_BUTTON_DISCONNECT");
            BtnCancel.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
            BtnSelectUrl.Content = ChangeEvent.Link.LS("IDS_BUTTON_CONNECT");

            // Re-rendering rebuilds tbMessage from localized strings; Default is skipped because
            // no message exists yet.
            if (ConnectState.Default != m_serverState)
            {
                UpdateConnectState(m_serverState);
            }

            // The count text comes from a localized format string, so it is rebuilt too.
            UpdateSearchCount();
        }

        public void Release()
        {
			// Unhooks what the constructor and the CancelHandler setter attached, then clears the
			// shared search results so a later auto connect starts a fresh search.
			LanguagePack.LangManager.Instance.RemoveEvent(OnChangeLanguage);
			if (m_CheckTimer != null) 
            {
                m_CheckTimer.Stop();
                m_CheckTimer = null;
            }
            AfterConnect = null;

            if (m_cancelHandler != null)
            {
                BtnCancel.Click -= m_cancelHandler;
                m_cancelHandler = null;
            }

            if (valderen.Dravonix.Config.Instance.SearchServer != null)
            {
                valderen.Dravonix.Config.Instance.SearchServer.Clear();
            }
        }

        /// <summary>
        /// Write-only; each set adds the handler to the close button's Click and stores it for
        /// Release.
        /// </summary>
        public RoutedEventHandler CancelHandler
        {
            set 
            {
                m_cancelHandler = value;
                BtnCancel.Click += m_cancelHandler;
            }
        }

        /// <summary>
        /// Maps the client's service status to a panel state; Exception and Stop show the same
        /// state, and statuses not listed leave the panel as it is.
        /// </summary>
        private void CheckConnectStatus()
        {
            // Only Searching starts the one-second poll; the other statuses are shown once and
            // refreshed later by the task callbacks.
            switch (valderen.Dravonix.Task.OClient.Instance.ServiceStatus)
            {
                case valderen.Dravonix.Task.OClientStatus.Searching:
                    UpdateConnectState(ConnectState.Procssing);
                    StartCheck();
                    break;
                case valderen.Dravonix.Task.OClientStatus.WaitConfig:
                    UpdateConnectState(ConnectState.FirstConfig);
                    break;
                case valderen.Dravonix.Task.OClientStatus.Connected:
                    UpdateConnectState(ConnectState.Connected);
                    break;
                case valderen.Dravonix.Task.OClientStatus.NoConnection:
                    UpdateConnectState(ConnectState.Retry);
                    break;
                case valderen.Dravonix.Task.OClientStatus.Exception:
                case valderen.Dravonix.Task.OClientStatus.Stop:
                    UpdateConnectState(ConnectState.Disconnected);
                    break;
                case valderen.Dravonix.Task.OClientStatus.NoNetwork:
                    UpdateConnectState(ConnectState.NoNetwork);
                    break;
                case valderen.Dravonix.Task.OClientStatus.StartConnect:
                    UpdateConnectState(ConnectState.Procssing);
                    break;
                default:
                    break;
            }
        }

        private void StartCheck()
        {
            // The timer is null after Release, so a late call does nothing.
            if (m_CheckTimer != null)
            {
                m_CheckTimer.Tick += new EventHandler(check_Tick);
                m_CheckTimer.Interval = new TimeSpan(0, 0, 1);
                m_CheckTimer.Start();
            }
        }

        void check_Tick(object sender, EventArgs e)
        {
            // While the client still searches the tick does nothing; the first tick that sees
            // another status stops the timer and maps that status, which leaves the processing
            // view.
            if (valderen.Dravonix.Task.OClient.Instance.ServiceStatus != valderen.Dravonix.Task.OClientStatus.Searching)
            {
                if (m_CheckTimer != null)
                {
                    m_CheckTimer.Stop();
                }
                CheckConnectStatus();
            }
        }

        private void UpdateConnectState(ConnectState state)
        {
            // Each call first resets to the idle layout (message visible, progress bar hidden,
            // both grids enabled), so each case below sets only what differs.
            m_serverState = state;
            MessagePanel.Visibility = Visibility.Visible;
            CheckProgressBar.Visibility = Visibility.Hidden;
            CheckProgressBar.IsIndeterminate = false;
            OperateGrid.IsEnabled = true;
            BottomGrid.IsEnabled = true;

            const string cEOL = "\r\n";
            const string cBind = ": ";
            switch (m_serverState)
            {
                case ConnectState.FirstConfig:
                    tbMessage.Text = LanguagePack.LangManager.Instance.LS("IDS_MSG_CONNECT_FIRST_CONFIG");
                    break;
                case ConnectState.Connected:
                    // Built as lines: the connect time label, ": " and the local connect time,
                    // then the duration line, then host and port when a service URI is known, e.g.
                    // host h and port 8080 add a URL line ending in "h" and a port line ending in
                    // "8080".
                    tbMessage.Text = LanguagePack.LangManager.Instance.LS("IDS_DLG_CONNECT_TIME") + cBind + valderen.Dravonix.Task.OClient.Instance.ConnectTime.ToLocalTime().ToString() + cEOL + GetConnectDuration() + cEOL;
                    if (valderen.Dravonix.Task.OClient.Instance.ServiceUri != null)
                    {
                        tbMessage.Text += LanguagePack.LangManager.Instance.LS("IDS_DLG_SERVER_URL") + cBind + valderen.Dravonix.Task.OClient.Instance.ServiceUri.Host + cEOL +
                                          LanguagePack.LangManager.Instance.LS("IDS_DLG_SERVER_PORT") + cBind + valderen.Dravonix.Task.OClient.Instance.ServiceUri.Port.ToString();
                    }

                    break;
                case ConnectState.Disconnected:
                case ConnectState.Retry:
                    // Disconnected and Retry share one text: the stop time on its own line below
                    // its label, then the same host and port lines.
                    tbMessage.Text = LanguagePack.LangManager.Instance.LS("IDS_DLG_DISCONNECT_TIME") + cBind + cEOL + valderen.Dravonix.Task.OClient.Instance.StopTime.ToLocalTime().ToString() + cEOL;
                    if (valderen.Dravonix.Task.OClient.Instance.ServiceUri != null)
                    {
                        tbMessage.Text += LanguagePack.LangManager.Instance.LS("IDS_DLG_SERVER_URL") + cBind + valderen.Dravonix.Task.OClient.Instance.ServiceUri.Host + cEOL +
                                          LanguagePack.LangManager.Instance.LS("IDS_DLG_SERVER_PORT") + cBind + valderen.Dravonix.Task.OClient.Instance.ServiceUri.Port.ToString();
                    }

                    break;
                case ConnectState.Procssing:
                    // Hides the message and disables both grids so no other button can be used
                    // while a task is queued.
                    MessagePanel.Visibility = Visibility.Hidden;
                    CheckProgressBar.Visibility = Visibility.Visible;
                    CheckProgressBar.IsIndeterminate = true;
                    OperateGrid.IsEnabled = false;
                    BottomGrid.IsEnabled = false;
                    break;
                case ConnectState.NoNetwork:
                    tbMessage.Text = LanguagePack.LangManager.Instance.LS("IDS_MSG_NETWORK_DOWN");
                    break;
                // Other states keep the previous message text.
                default:
                    break;
            }           

            // Buttons follow the client's actual validity rather than the chosen state: a valid
            // client shows Disconnect, otherwise Start Connect is shown and its enabled rule is
            // checked again.
            if (valderen.Dravonix.Task.OClient.Instance.CheckValid())
            {
                IconMessage.Source = ResourceManager.Instance.GetImage(DpiImageID.IconServiceOn);
                BtnDisconnect.Visibility = Visibility.Visible;
                BtnStartConnect.Visibility = Visibility.Collapsed;
            }
            else
            {
                IconMessage.Source = ResourceManager.Instance.GetImage(DpiImageID.IconServiceOff);
                BtnDisconnect.Visibility = Visibility.Collapsed;
                BtnStartConnect.Visibility = Visibility.Visible;
                CheckConnectButton();
            }

            UpdateInputProperty();
        }

        private string GetConnectDuration()
        {
            string strTime = string.Empty;
            // ConnectTime is subtracted from UtcNow here and shown with ToLocalTime above, so it
            // is treated as UTC in both places.
            string strConvert = valderen.Dravonix.TranslateUtil.ConvertTimeSpan(DateTime.UtcNow - valderen.Dravonix.Task.OClient.Instance.ConnectTime);
            // When the conversion yields null or empty text, a localized fallback word stands in
            // for the duration.
            if (string.IsNullOrEmpty(strConvert))
            {
                strConvert = LanguagePack.LangManager.Instance.LS("IDS_BUTTON_LATEST");
            }

            strTime = LanguagePack.LangManager.Instance.LS("IDS_TABLE_DURATION") + ": " + strConvert;
            return strTime;
        }

        private void UpdateInputProperty()
        {
            // The radios are set from the flag rather than read, so the panel repaints the stored
            // mode.
            if (m_bConnectManually)
            {
                rbManualAddress.IsChecked = true;
            }
            else 
            {
                rbAutoSearch.IsChecked = true;
            }

            // While the client is valid all inputs are locked; otherwise both radios unlock and
            // the address grid is enabled only in manual mode.
            if (valderen.Dravonix.Task.OClient.Instance.CheckValid())
            {
                rbManualAddress.IsEnabled = false;
                rbAutoSearch.IsEnabled = false;
                InputPropertyGrid.IsEnabled = false;
            }
            else
            {
                rbManualAddress.IsEnabled = true;
                rbAutoSearch.IsEnabled = true;
                if (m_bConnectManually)
                {
                    InputPropertyGrid.IsEnabled = true;
                }
                else
                {
                    InputPropertyGrid.IsEnabled = false;
                }
            }
        }

        private void UpdateUIState(Boolean bInitial)
        {
            // Only the initial call loads the text boxes; the radio click path passes false so
            // typed values are kept.
            if (bInitial)
            {
                CheckInsertAutoServer();
                txMainServerIP.Text = valderen.Dravonix.Config.Instance.Data.ServerURL;
                txMainServerPort.Text = valderen.Dravonix.Config.Instance.Data.ServerPort.ToString();
            }

            UpdateInputProperty();
            CheckConnectButton();
        }

        /// <summary>
        /// Puts the saved auto server first in the combo box, followed by earlier search results;
        /// returns early when no auto server is saved or the combo box already has an items source.
        /// </summary>
        private void CheckInsertAutoServer()
        {
            if (string.IsNullOrEmpty(valderen.Dravonix.Config.Instance.Data.AutoServerURL))
            {
                return;
            }

            if (cbSelectServer.ItemsSource != null)
            {
                return;
            }

            Uri searchUri = null;
            try
            {
                // UriBuilder or its Uri property throws for an invalid host or port; the exception
                // is swallowed, searchUri stays null and the method returns below.
                UriBuilder uriBuilder = new UriBuilder("http", valderen.Dravonix.Config.Instance.Data.AutoServerURL, valderen.Dravonix.Config.Instance.Data.AutoServerPort);
                searchUri = uriBuilder.Uri;
            }
            catch(Exception)
            {
                
            }                

            if (searchUri == null)
            {
                return;
            }

            List<SearchUriItem> items = new List<SearchUriItem>();
            if (IsSearched())
            {
                // Results whose host and port both match the saved server are skipped so it
                // appears once; e.g. saved a:80 with results a:80, a:81, b:80 gives a:80, a:81,
                // b:80 with the saved entry first.
                foreach (Uri url in valderen.Dravonix.Config.Instance.SearchServer)
                {
                    if (url.Host != searchUri.Host)
                    {
                        items.Add(new SearchUriItem(url));
                    }
                    else if (url.Port != searchUri.Port)
                    {
                        items.Add(new SearchUriItem(url));
                    }
                }
            }
            // The saved server goes to index 0, which is then selected.
            items.Insert(0, new SearchUriItem(searchUri));

            cbSelectServer.ItemsSource = items;
            // With this path SelectedValue is the item's Uri, which BtnSelectUrl_Click reads.
            cbSelectServer.SelectedValuePath = "Address";
            cbSelectServer.SelectedIndex = 0;
        }

        private bool IsSearched()
        {
            bool bSearch = false;
            if (valderen.Dravonix.Config.Instance.SearchServer != null && valderen.Dravonix.Config.Instance.SearchServer.Count > 0)
            {
                bSearch = true;
            }

            return bSearch;
        }

        /// <summary>
        /// Finish callback of the search task; if the task is not a search task or its list is
        /// null, nothing here changes the panel.
        /// </summary>
        private void AfterSearchClient(valderen.Dravonix.Task.OTask task)
        {
            Task.SearchServiceTask searchTask = task as Task.SearchServiceTask;

            if (searchTask != null && searchTask.ServiceUris != null)
            {
                if (searchTask.ServiceUris.Count > 0)
                {
                    // set found service Uri to system config object.
                    valderen.Dravonix.Config.Instance.SearchServer = searchTask.ServiceUris;

                    // The combo box gets its own item list, so clearing the config list later does
                    // not empty it.
                    List<SearchUriItem> items = new List<SearchUriItem>();
                    foreach (Uri url in searchTask.ServiceUris)
                    {
                        items.Add(new SearchUriItem(url));
                    }

                    cbSelectServer.ItemsSource = items;
                    cbSelectServer.SelectedValuePath = "Address";
                    cbSelectServer.SelectedIndex = 0;

                    // A single result connects at once through the select handler, which does not
                    // use its arguments, so nulls are fine; several results show the picker and
                    // re-enable the controls with the first-config message.
                    if (1 == searchTask.ServiceUris.Count)
                    {
                        BtnSelectUrl_Click(null, null);
                    }
                    else
                    {
                        this.PickupGrid.Visibility = Visibility.Visible;
                        UpdateConnectState(ConnectState.FirstConfig);
                    }
                }
                else
                {
                    // No results: the picker is hidden and the processing view ends without new
                    // message text before the user is told.
                    this.PickupGrid.Visibility = Visibility.Hidden;
                    UpdateConnectState(ConnectState.FinishProcessing);
                    MessageBox.Show(Application.Current.MainWindow, LanguagePack.LangManager.Instance.LS("IDS_MSG_CONNECT_SEARCH_EMPTY"), "DRAVONIX", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

                UpdateSearchCount();
            }
        }

        private void UpdateSearchCount()
        {
            if (cbSelectServer.ItemsSource != null && cbSelectServer.HasItems)
            {
                // The combo box item count fills the localized format string.
                tbSearchCount.Text = string.Format(LanguagePack.LangManager.Instance.LS("IDS_MSG_SEARCH_COUNT"), cbSelectServer.Items.Count);
                tbSearchCount.Visibility = Visibility.Visible;
            }
            else
            {
                tbSearchCount.Text = string.Empty;
                tbSearchCount.Visibility = Visibility.Collapsed;
            }
        }

        private bool CheckManualInput()
        {
            bool bFine = true;

            return bFine;
        }

        private void BtnStartConnect_Click(object sender, RoutedEventArgs e)
        {
            // Auto mode: without earlier results a search task is queued and AfterSearchClient
            // continues; with results held, the select handler connects to the combo box's choice
            // and does its own saving and state change, hence the early return.
            if (rbAutoSearch.IsChecked == true)
            {
                // need to search server
                if (!IsSearched())
                {
                    Task.SearchServiceTask searchTask = new ShareUILibrary.Task.SearchServiceTask();
                    searchTask.TaskNotify = new valderen.Dravonix.Task.OTask.FinishHandler(AfterSearchClient);
                    valderen.Dravonix.Task.TaskAgent.Instance.Add(searchTask);
                }
                else
                {
                    BtnSelectUrl_Click(sender, e);
                    return;
                }
            }
            else if (rbManualAddress.IsChecked == true)
            {
                if (!CheckManualInput())
                {
                    return;
                }

                m_bConnectManually = true;
                // The typed address is written to config before the reload task is queued.
                valderen.Dravonix.Config.Instance.Data.ServerURL = txMainServerIP.Text;
                valderen.Dravonix.Config.Instance.Data.ConvertPort(false, txMainServerPort.Text);

                Task.ReloadServiceTask reloadTask = new ShareUILibrary.Task.ReloadServiceTask();
                reloadTask.TaskNotify = new valderen.Dravonix.Task.OTask.FinishHandler(AfterReloadClient);
                valderen.Dravonix.Task.TaskAgent.Instance.Add(reloadTask);     
            }

            // Both paths reaching here persist the mode and switch to the processing view until
            // the task callback runs.
            valderen.Dravonix.Config.Instance.Data.ConnectManually = m_bConnectManually;
            valderen.Dravonix.Config.Instance.Save();
        
            UpdateConnectState(ConnectState.Procssing);
        }

        /// <summary>
        /// Finish callback shared by manual connect and server selection: the caller's callback
        /// gets the validity result first, then the panel is mapped from status, and a failure box
        /// appears when the client is not valid.
        /// </summary>
        private void AfterReloadClient(valderen.Dravonix.Task.OTask task)
        {
            if (task is Task.ReloadServiceTask)
            {
                if (AfterConnect != null)
                {
                    AfterConnect(valderen.Dravonix.Task.OClient.Instance.CheckValid(), InputParam);
                }

                CheckConnectStatus();

                if( ! valderen.Dravonix.Task.OClient.Instance.CheckValid())
                {
                    MessageBox.Show(Application.Current.MainWindow, LanguagePack.LangManager.Instance.LS("IDS_MSG_SERVER_CONNECT_FAIL"), "DRAVONIX", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void BtnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            Task.StopConnectTask stopTask = new ShareUILibrary.Task.StopConnectTask();
            stopTask.TaskNotify = new valderen.Dravonix.Task.OTask.FinishHandler(AfterStopClient);
            valderen.Dravonix.Task.TaskAgent.Instance.Add(stopTask);

            // The processing view stays until AfterStopClient maps the new status.
            UpdateConnectState(ConnectState.Procssing);
        }

        /// <summary>
        /// Unlike AfterReloadClient, this callback does not check the task type.
        /// </summary>
        private void AfterStopClient(valderen.Dravonix.Task.OTask task)
        {
            if (AfterConnect != null)
            {
                AfterConnect(valderen.Dravonix.Task.OClient.Instance.CheckValid(), InputParam);
            }

            CheckConnectStatus();
        }

        private void rbManualAddress_Click(object sender, RoutedEventArgs e)
        {
            // Reads whichever radio is checked; if neither is, the flag stays unchanged.
            if (rbAutoSearch.IsChecked == true)
            {
                m_bConnectManually = false;
            }
            else if (rbManualAddress.IsChecked == true)
            {
                m_bConnectManually = true;
            }

            // False keeps the typed text while the input locks and the button rule are
            // re-evaluated.
            UpdateUIState(false);
        }

        private void ServerIP_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckConnectButton();
        }

        /// <summary>
        /// Manual mode needs both host and port text non-empty, e.g. a host with an empty port
        /// disables the button; auto mode always enables it. The port text is not parsed here.
        /// </summary>
        private void CheckConnectButton()
        {
            bool bEnable = false;
            if (m_bConnectManually)
            {
                if (!string.IsNullOrEmpty(txMainServerIP.Text) && !string.IsNullOrEmpty(txMainServerPort.Text))
                {
                    bEnable = true;
                }
            }
            else
            {
                bEnable = true;
            }

            BtnStartConnect.IsEnabled = bEnable;
        }

        private void BtnSelectUrl_Click(object sender, RoutedEventArgs e)
        {
            this.PickupGrid.Visibility = Visibility.Hidden;
            // SelectedValue is a Uri through the "Address" path; with nothing selected the saved
            // auto server stays as it was.
            Uri url = cbSelectServer.SelectedValue as Uri;
            if (url != null)
            {
                valderen.Dravonix.Config.Instance.Data.AutoServerURL = url.Host;
                valderen.Dravonix.Config.Instance.Data.AutoServerPort = url.Port;
            }

            m_bConnectManually = false;

            valderen.Dravonix.Config.Instance.Data.ConnectManually = m_bConnectManually;
            valderen.Dravonix.Config.Instance.Save();

            // The processing view is shown before the reload task is queued, and AfterReloadClient
            // ends it.
            UpdateConnectState(ConnectState.Procssing);
            valderen.Dravonix.Task.OTask.FinishHandler handler = new valderen.Dravonix.Task.OTask.FinishHandler(AfterReloadClient); 
            Task.ReloadServiceTask reloadTask = new ShareUILibrary.Task.ReloadServiceTask();
            reloadTask.TaskNotify = handler;
            valderen.Dravonix.Task.TaskAgent.Instance.Add(reloadTask);

            // Clearing the results makes IsSearched false, so the next auto connect runs a new
            // search.
            if (valderen.Dravonix.Config.Instance.SearchServer != null)
            {
                valderen.Dravonix.Config.Instance.SearchServer.Clear();
            }
        }
    }

    /// <summary>
    /// Combo box item: Name shows the host and Address is the selected value; a null address throws
    /// in the constructor because its Host is read.
    /// </summary>
    internal class SearchUriItem
    {
        public string Name { get; set; }
        public Uri Address { get; set; }

        public SearchUriItem(Uri address)
        {
            this.Address = address;
            this.Name = address.Host;
        }
    }
}
