/*
 * A WPF panel that lets the user pick client hardware settings and send them as one command task.
 * The settings are two power alert thresholds, screen brightness, and on/off switches for reading
 * light, speaker, touch, backlight, two wireless adapters and LAN. On load it fills the sliders
 * from alarm rules held by Alarm2Tracker and the switches from the sampler's ControlInfo. Each
 * setting has a checkbox that enables its slider or switch, and only checked settings go into the
 * CommandTask when Apply is pressed. The constructor subscribes to language changes and Release
 * unsubscribes them, so Release must run when the view is discarded.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using valderen.Dravonix;
using valderen.Dravonix.Remote;
using ClientAP.Hardware;
using ClientAP.Alarm;

namespace ClientAP.View
{
	/// <summary>
    /// ClientConfigView.xaml 的互動邏輯
	/// </summary>
    public partial class ClientConfigView : UserControl
	{
		/// <summary>
		/// Gates AlertSlider_ValueChanged: until Grid_Loaded runs with a sampler, slider value
		/// changes update no labels, such as any raised while InitializeComponent sets slider
		/// values.
		/// </summary>
		private bool m_bInitial = false;
		/// <summary>
		/// Source of the current hardware state; Release sets it to null, and Grid_Loaded then
		/// returns without filling any control.
		/// </summary>
		private HardwareSampler m_computer = null;
        public ClientConfigView(HardwareSampler computer)
		{
            this.InitializeComponent();
			
            this.m_computer = computer;
            ClientControlGrid.Visibility = Visibility.Visible;
            // The singleton manager keeps a reference to this handler, and so to this view, until
            // Release removes it.
            LanguagePack.LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
            if (Config.Instance.Data.ShowAdvanceMode)
                AdvanceControlGrid.Visibility =  Visibility.Visible;
        }

        /// <summary>
        /// Multi Language function      
        /// </summary>
        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            // Only button and checkbox captions are set here, so they follow each language switch.
            BtnSubmit.Content = ChangeEvent.Link.LS("IDS_BUTTON_APPLY");
            BtnCancel.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
            tbLowPowerTitle.Text = ChangeEvent.Link.LS("IDS_DLG_REMIND_LOW_POWER");
            tbHibernateDesc.Text = ChangeEvent.Link.LS("IDS_ACTION_HIBERNATE") + " " + ChangeEvent.Link.LS("IDS_MSG_HIBERNATE_TIP");
            ckBrightness.Content = ChangeEvent.Link.LS("IDS_ACTION_BRIGHTNESS");
            ckReadLight.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_READLIGHT");
            ckSpeaker.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_SPEAKER");
            ckTouch.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_TOUCH");
            ckBacklight.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_BACKLIGHT");
            // Both Wi-Fi checkboxes share one string, and the " 1" and " 2" suffixes tell the two
            // adapters apart.
            ckWifi1.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_WIFI") + " 1";
            ckWifi2.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_WIFI") + " 2";
            ckLan.Content = ChangeEvent.Link.LS("IDS_DLG_REMOTE_LAN");
        }

        private void BtnSubmit_Click(object sender, RoutedEventArgs e)
        {
            CommandTask task = this.CollectCommand();
            // An empty pack means no setting checkbox is checked; nothing is sent and no banner is
            // shown.
            if (task.Pack.Count == 0)
                return; // no action

            try
            {
                // The success banner appears only if RunCommand returns without throwing; a
                // failure is written to the log and the user sees no message.
                CommandTracker.Instance.RunCommand(task);
                this.StatusBanner.ShowSuccessMessage(LanguagePack.LangManager.Instance.LS("IDS_MSG_ACCOUNT_TASK_SUCCESS"));
            }
            catch (Exception x)
            {
                RuntimeLog.Instance.Exception("Apply client config error,", x);
            }
        }

        private CommandTask CollectCommand()
        {
            CommandTask task = new CommandTask();

            this.CheckClientControl(task);

            return task;
        }
        /// <summary>
        /// Adds one item for each checked setting, so unchecked settings are not sent. Switches are
        /// sent as 1 when on and 0 when off or indeterminate. Slider values are truncated by the
        /// int cast, so 37.8 is sent as 37.
        /// </summary>
        private void CheckClientControl(CommandTask task)
        {
            if (this.ckLowPowerPlaySound.IsChecked == true)
            {
                // The two power thresholds are built through Alarm2Creator rather than as a plain
                // CommandItem like the other settings.
                task.Pack.Add(Alarm2Creator.CreatePowerCommand(ClientConfigType.LowComputerPower, (int)LowPowerSlider.Value, false));
            }
            if (this.ckHibernate.IsChecked == true)
            {
                task.Pack.Add(Alarm2Creator.CreatePowerCommand(ClientConfigType.CriticalComputerPower, (int)HibernateSlider.Value, false));
            }
            if (this.ckBrightness.IsChecked == true)
            {
                task.Pack.Add(new CommandItem() { Command = ClientConfigType.Brightness, Value = (int)BrightnessSlider.Value });
            }
            if (this.ckReadLight.IsChecked == true)
            {
                task.Pack.Add(new CommandItem() { Command = ClientConfigType.ReadingLight, Value = SwitchReadLight.IsChecked == true ? 1 : 0 });
            }
            if (this.ckSpeaker.IsChecked == true)
            {
                task.Pack.Add(new CommandItem() { Command = ClientConfigType.Speaker, Value = SwitchSpeaker.IsChecked == true ? 1 : 0 });
            }
            if (this.ckTouch.IsChecked == true)
            {
                task.Pack.Add(new CommandItem() { Command = ClientConfigType.Touch, Value = SwitchTouch.IsChecked == true ? 1 : 0 });
            }
            if (this.ckBacklight.IsChecked == true)
            {
                task.Pack.Add(new CommandItem() { Command = ClientConfigType.BACKLIGHT_ENABLE, Value = SwitchBacklight.IsChecked == true ? 1 : 0 });
            }
            if (this.ckWifi1.IsChecked == true)
            {
                task.Pack.Add(new CommandItem() { Command = ClientConfigType.WIFI1_ENABLE, Value = SwitchWifi1.IsChecked == true ? 1 : 0 });
            }
            if (this.ckWifi2.IsChecked == true)
            {
                task.Pack.Add(new CommandItem() { Command = ClientConfigType.WIFI2_ENABLE, Value = SwitchWifi2.IsChecked == true ? 1 : 0 });
            }
            if (this.ckLan.IsChecked == true)
            {
                task.Pack.Add(new CommandItem() { Command = ClientConfigType.LAN_ENABLE, Value = SwitchLan.IsChecked == true ? 1 : 0 });
            }
        }
        
        /// <summary>
        /// Mirrors the moved slider's value as percent text. The event args are never read, which
        /// lets Grid_Loaded call this with null to refresh a label.
        /// </summary>
        private void AlertSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_bInitial == false)
                return;
            Slider slider = sender as Slider;
            if (slider == null)
                return;
            if (slider == this.LowPowerSlider)
            {
                tbLowPowerText.Text = this.LowPowerSlider.Value.ToString() + "%";
                // Lowering the low-power threshold can leave hibernate above it, so the limit is
                // checked again here.
                this.CheckHibernateLimit();
            }
            else if (slider == this.HibernateSlider)
            {
                tbHibernateText.Text = this.HibernateSlider.Value.ToString() + "%";
                this.CheckHibernateLimit();
            }
            else if (slider == this.BrightnessSlider)
            {
                tbBrightnessText.Text = this.BrightnessSlider.Value.ToString() + "%";
            }           
        }
        /// <summary>
        /// Keeps hibernate at or below low power. For example, with low power at 20 and hibernate
        /// at 30, hibernate becomes 20. That assignment raises ValueChanged again, which updates
        /// tbHibernateText and calls this method once more. The second call finds no violation, so
        /// the loop ends.
        /// </summary>
        private void CheckHibernateLimit()
        {
            // hibernate limit < low power limit
            if (this.HibernateSlider.Value > this.LowPowerSlider.Value)
                this.HibernateSlider.Value = this.LowPowerSlider.Value;
        }

        /// <summary>
        /// Each checkbox enables its paired slider or switch. The IsEnabled flags of those controls
        /// then decide whether Apply is enabled.
        /// </summary>
        private void CheckControl_Click(object sender, RoutedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (box == null)
                return;

            if (box == this.ckLowPowerPlaySound)
                LowPowerSlider.IsEnabled = ckLowPowerPlaySound.IsChecked == true;
            else if (box == this.ckHibernate)
                HibernateSlider.IsEnabled = ckHibernate.IsChecked == true;
            else if (box == this.ckReadLight)
                SwitchReadLight.IsEnabled = ckReadLight.IsChecked == true;
            else if (box == this.ckSpeaker)
                SwitchSpeaker.IsEnabled = ckSpeaker.IsChecked == true;
            else if (box == this.ckTouch)
                SwitchTouch.IsEnabled = ckTouch.IsChecked == true;
            else if (box == this.ckBacklight)
                SwitchBacklight.IsEnabled = ckBacklight.IsChecked == true;
            else if (box == this.ckWifi1)
                SwitchWifi1.IsEnabled = ckWifi1.IsChecked == true;
            else if (box == this.ckWifi2)
                SwitchWifi2.IsEnabled = ckWifi2.IsChecked == true;
            else if (box == this.ckLan)
                SwitchLan.IsEnabled = ckLan.IsChecked == true;
            else if (box == this.ckBrightness)
                BrightnessSlider.IsEnabled = ckBrightness.IsChecked == true;

            bool bEnable = false;
            // All ten controls are checked, not just the clicked one, so unchecking one box keeps
            // Apply enabled while any other setting is still chosen.
            if (LowPowerSlider.IsEnabled || HibernateSlider.IsEnabled || SwitchReadLight.IsEnabled || SwitchSpeaker.IsEnabled || SwitchTouch.IsEnabled ||
                SwitchBacklight.IsEnabled || SwitchWifi1.IsEnabled || SwitchWifi2.IsEnabled || SwitchLan.IsEnabled || BrightnessSlider.IsEnabled)
                bEnable = true;

            BtnSubmit.IsEnabled = bEnable;
        }
        /// <summary>
        /// Setting IsChecked from code does not raise Click, so each paired control and Apply are
        /// disabled directly here as well.
        /// </summary>
        private void ResetChoice()
        {
            this.LowPowerSlider.IsEnabled = false;
            this.ckLowPowerPlaySound.IsChecked = false;
            this.HibernateSlider.IsEnabled = false;
            this.ckHibernate.IsChecked = false;
            this.SwitchReadLight.IsEnabled = false;
            this.ckReadLight.IsChecked = false;
            this.SwitchSpeaker.IsEnabled = false;
            this.ckSpeaker.IsChecked = false;
            this.SwitchTouch.IsEnabled = false;
            this.ckTouch.IsChecked = false;
            this.SwitchBacklight.IsEnabled = false;
            this.ckBacklight.IsChecked = false;
            this.SwitchWifi1.IsEnabled = false;
            this.ckWifi1.IsChecked = false;
            this.SwitchWifi2.IsEnabled = false;
            this.ckWifi2.IsChecked = false;
            this.SwitchLan.IsEnabled = false;
            this.ckLan.IsChecked = false;
            this.BrightnessSlider.IsEnabled = false;
            this.ckBrightness.IsChecked = false;
            this.BtnSubmit.IsEnabled = false;
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_computer == null)
                return;

            // Set before the sliders are assigned, so the value-changed handler updates their
            // labels.
            this.m_bInitial = true;
            
            // If no rule exists, the slider keeps its value from markup.
            Alarm2Compare rule = Alarm2Tracker.Instance.QueryRule(AlertMonitorType.LowComputerCapacity);
            if (rule != null)
            {
                this.LowPowerSlider.Value = rule.Value;
                // Assigning an unchanged value raises no ValueChanged, so the label is refreshed
                // explicitly.
                AlertSlider_ValueChanged(LowPowerSlider, null);
            }
            
            // Loaded after low power, so the clamp in CheckHibernateLimit can lower a stored
            // hibernate value that is higher than the low-power one.
            Alarm2Compare hrule = Alarm2Tracker.Instance.QueryRule(AlertMonitorType.CriticalComputerCapacity);
            if (hrule != null)
            {
                this.HibernateSlider.Value = hrule.Value;
                AlertSlider_ValueChanged(HibernateSlider, null);
            }

            // This assignment raises ValueChanged only if the value changes, and that updates the
            // brightness label. The switches below get state only; they stay disabled until their
            // checkbox is clicked.
            BrightnessSlider.Value =    this.m_computer.ControlInfo.LCDBrightness;
            SwitchReadLight.IsChecked = this.m_computer.ControlInfo.ReadingLightEnable;
            SwitchSpeaker.IsChecked =   this.m_computer.ControlInfo.SpeakerEnable;
            SwitchTouch.IsChecked =     this.m_computer.ControlInfo.TouchEnable;
            SwitchBacklight.IsChecked = this.m_computer.ControlInfo.BacklightEnable;
            SwitchWifi1.IsChecked =     this.m_computer.ControlInfo.WirelessLan1Enable;
            SwitchWifi2.IsChecked =     this.m_computer.ControlInfo.WirelessLan2Enable;
            SwitchLan.IsChecked =       this.m_computer.ControlInfo.LanEnable;
        }

        public void Release()
        {
            // Unsubscribing lets the language manager drop its reference to this view, and
            // clearing the sampler makes a later load fill nothing.
            LanguagePack.LangManager.Instance.RemoveEvent(OnChangeLanguage);
            this.m_computer = null;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the option popup through the client window singleton without sending
            // anything.
            ClientWnd.Instance.Window.ClosePopup(PopupViewType.Option);
        }

	}
}
