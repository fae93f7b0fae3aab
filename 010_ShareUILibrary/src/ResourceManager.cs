/*
 * A process-wide singleton supplies WPF bitmaps and solid color brushes for the UI, and picks its
 * asset folder from the system DPI on first access. Images can be requested by enum id, by that
 * id's member name, or by an alert type that is mapped to an id. The id becomes a relative file
 * name, which is looked for in the primary folder and then in the 100% folder. The file is read
 * fully into memory, frozen and cached per id. Brushes are built from fixed RGB values per id,
 * then frozen and cached the same way.
 */
using valderen.Dravonix;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Reflection;


namespace ShareUILibrary
{
    /// <summary>
    /// All lookups go through Instance. The caches start empty and are filled by the getters on
    /// first request for each id.
    /// </summary>
    public class ResourceManager
    {
        /// <summary>
        /// Holds only images that loaded. An id whose file is missing from both folders is never
        /// added, so each later request for it searches the disk again and returns null again.
        /// </summary>
        private Dictionary<DpiImageID, BitmapImage> m_mapAllImage = new Dictionary<DpiImageID, BitmapImage>();
        /// <summary>
        /// Maps each DpiImageID member name to its value, so GetImage(string) can accept names such
        /// as "BtnEdit". Filled once in Initial, and lookups are case-sensitive.
        /// </summary>
        private Dictionary<string, DpiImageID> m_mapImageName = new Dictionary<string, DpiImageID>(); 
        /// <summary>
        /// Holds only non-null brushes that are already frozen. Ids that CreateBrushByID does not
        /// handle are never stored here.
        /// </summary>
        private Dictionary<BrushID, SolidColorBrush> m_mapAllBrush = new Dictionary<BrushID, SolidColorBrush>();
        /// <summary>
        /// The folder searched first: S150 when the DPI is above 96, otherwise the same string as
        /// the backup folder.
        /// </summary>
        private string m_csAssetsFolder;
        /// <summary>
        /// The S100 folder, searched when the primary folder lacks a file.
        /// </summary>
        private string m_csAssetsBackupFolder;

        /// <summary>
        /// Created lazily inside the Instance getter under _operateKey.
        /// </summary>
        private static ResourceManager instance = null;
        private static readonly object _operateKey = new object();

        /// <summary>
        /// Set once in Initial from the DPI read there. Changing these later does not move
        /// m_csAssetsFolder, which Initial fixes for the life of the process.
        /// </summary>
        public bool HighDPI { get; set; }
        public double DPIScale { get; set; }
        public int DpiPerMonitor { get; set; }


        /// <summary>
        /// Private, so Instance is the only way to get an object, and Initial runs exactly once per
        /// process.
        /// </summary>
        private ResourceManager()
        {
            Initial();
        }
        public static ResourceManager Instance
        {
            get
            {
                // The null check and the construction both sit inside the lock, so two threads
                // racing on first access get the same object and Initial never runs twice. Every
                // later read still takes the lock.
                lock (_operateKey)
                {
                    if (instance == null)
                    {
                        instance = new ResourceManager();
                    }
                    return instance;
                }
            }
        }

        private void Initial()
        {
            // Reads the non-public static DpiX property of System.Windows.SystemParameters through
            // reflection and unboxes it to int. The value is captured at first access and never
            // re-read, so a later DPI change does not affect the folder choice or DPIScale.
            var dpi = (int)typeof(System.Windows.SystemParameters).
               GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static).
               GetValue(null, null);
            // Plain string concatenation adds no separator, so the path depends on BaseDirectory
            // already ending in one.
            m_csAssetsBackupFolder = System.AppDomain.CurrentDomain.BaseDirectory + @"Assets\S100\";
            
            // Any DPI above 96 selects S150, not only 144. For example, 120 (125%) and 192 (200%)
            // both use the S150 assets.
            if (dpi > 96)//150%
            {
                HighDPI = true;
                m_csAssetsFolder = System.AppDomain.CurrentDomain.BaseDirectory + @"Assets\S150\";
            }
            else
            {
                HighDPI = false;
                // At 96 DPI or below, both folder fields hold the same path, so GetImagePath's
                // fallback checks the same file a second time.
                m_csAssetsFolder = m_csAssetsBackupFolder;
            }

            // For example, 144 gives 1.5, 120 gives 1.25 and 96 gives 1.0.
            DPIScale = (double)dpi / 96.0;
            DpiPerMonitor = dpi;

            //Image Name
            foreach (DpiImageID id in Enum.GetValues(typeof(DpiImageID)))
            {
                // Keys are the ToString names of the enum members, so renaming a member changes
                // the string a caller must pass to GetImage(string).
                m_mapImageName.Add(id.ToString(), id);
            }

        }

        /// <summary>
        /// On a cache hit, the cached bitmap is returned. On a miss, the id is resolved to a path;
        /// an empty path returns null and caches nothing. Otherwise the file is decoded, frozen and
        /// stored, so every caller receives the same shared instance.
        /// </summary>
        public BitmapImage GetImage(DpiImageID id)
        {
            BitmapImage bitmapImage = null;
            if (m_mapAllImage.ContainsKey(id))
            {
                return m_mapAllImage[id];
            }
            string csImagePath = GetImagePath(id);
            if (!string.IsNullOrEmpty(csImagePath))
            {
                FileStream streamSource = new FileStream(csImagePath, FileMode.Open, FileAccess.Read);
                bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = streamSource;
                // OnLoad makes EndInit decode the whole image into memory. That is why the stream
                // can be closed right after; with a lazy cache option, the bitmap would still need
                // the stream and the file handle would stay in use.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                streamSource.Close();
                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that loaded it. This matters because the single cached instance is handed to
                // every caller.
                bitmapImage.Freeze();
                m_mapAllImage.Add(id, bitmapImage);
            }
            return bitmapImage;
        }

        /// <summary>
        /// An unknown name returns null without touching the disk. A known name follows exactly the
        /// same cache-then-load path as the enum overload.
        /// </summary>
        public BitmapImage GetImage(string csImage)
        {
            if (m_mapImageName.ContainsKey(csImage))
            {
                return GetImage(m_mapImageName[csImage]);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first existing file among primary folder plus name and backup folder plus
        /// name, or an empty string when neither exists. For example, Client_IconWifi at 144 DPI
        /// tries Assets\S150\icon_wifi.png and then Assets\S100\icon_wifi.png. For an id with no
        /// name mapping, the candidate is the folder path itself; File.Exists returns false for a
        /// directory, so the result is empty.
        /// </summary>
        private string GetImagePath(DpiImageID id)
        {
            string csImagePath = string.Empty; 
            string csFillPath = string.Empty;
            string csImageName = ConvertImageName(id);
            // For alarm ids, the name carries a subfolder such as alarm_type\, so the same
            // primary-then-backup rule also applies inside those subfolders.
            csImagePath = m_csAssetsFolder + csImageName;
            if (File.Exists(csImagePath))
            {
                csFillPath = csImagePath;
            }
            else
            {
                csImagePath = m_csAssetsBackupFolder + csImageName;
                if (File.Exists(csImagePath))
                {
                    csFillPath = csImagePath;
                }
            }
            return csFillPath;
        }

         /// <summary>
         /// Maps an image id to its file name relative to an asset folder, using a backslash
         /// subfolder for the alarm images. An id without a case here returns an empty string,
         /// which GetImagePath and GetImage turn into a null image. Adding a member to DpiImageID
         /// therefore also needs a case here before the image can load.
         /// </summary>
         private string ConvertImageName(DpiImageID id)
         {
             string csImageName = string.Empty;
             switch (id)
             {
                 #region Client
                 // Client_BtnMinApp and BtnMinApp (and Client_BtnCloseApp and BtnCloseApp,
                 // Client_BtnSetting and BtnSettingMenu) name the same file. They are cached under
                 // separate ids, so the file is loaded once per id.
                 case DpiImageID.Client_BtnMinApp:
                     csImageName = "btn_min_window.png";
                     break;
                 case DpiImageID.Client_BtnCloseApp:
                     csImageName = "btn_close_window.png";
                     break;
                 case DpiImageID.Client_BtnDashBoard:
                     csImageName = "btn_dashboard.png";
                     break;
                 case DpiImageID.Client_BtnDashBoardActive:
                     csImageName = "btn_dashboard_active.png";
                     break;
                 case DpiImageID.Client_BtnShowAlert:
                     csImageName = "btn_show_alert.png";
                     break;
                 case DpiImageID.Client_BtnSetting:
                     csImageName = "btn_setting.png";
                     break;
                 case DpiImageID.Client_MainTabBK:
                     csImageName = "main_tab_texture.png";
                     break;
                 case DpiImageID.Client_VertSepline:
                     csImageName = "vert_sepline.png";
                     break;
                 case DpiImageID.Client_IconAlertMessage:
                     csImageName = "icon_alarm_message.png";
                     break;
                 case DpiImageID.Client_IconOkMessage:
                     csImageName = "icon_ok_message.png";
                     break;
                 case DpiImageID.Client_IconWifi:
                     csImageName = "icon_wifi.png";
                     break;
                 case DpiImageID.Client_IconCPU:
                     csImageName = "icon_cpu.png";
                     break;
                 case DpiImageID.Client_IconBatteryCapacity:
                     csImageName = "icon_battery_capacity.png";
                     break;
                 case DpiImageID.Client_IconChargerBattery:
                     csImageName = "icon_charger_battery.png";
                     break;
                 case DpiImageID.Client_IconAvgCapacity:
                     csImageName = "icon_avg_capacity.png";
                     break;
                 case DpiImageID.Client_IconAdaptor:
                     csImageName = "icon_adaptor.png";
                     break;
                 case DpiImageID.Client_IconNoBattery:
                     csImageName = "icon_no_battery.png";
                     break;

                 #endregion

                 #region Client Setting UI
                 // These ids use bare file names at the root of the asset folder, like the Client
                 // ids above.
                 case DpiImageID.AboutLogo:
                     csImageName = "icon_about.png";
                     break;
                 case DpiImageID.CaptionBarLogo:
                     csImageName = "captionbar_logo.png";
                     break;
                 case DpiImageID.SettingTexture:
                     csImageName = "setting_texture.png";
                     break;
                 case DpiImageID.BtnCloseApp:
                     csImageName = "btn_close_window.png";
                     break;
                 case DpiImageID.BtnMinApp:
                     csImageName = "btn_min_window.png";
                     break;
                 case DpiImageID.BtnMaxApp:
                     csImageName = "btn_max_window.png";
                     break;
                 case DpiImageID.BtnRestoreApp:
                     csImageName = "btn_restore_window.png";
                     break;
                 case DpiImageID.BtnSwitchAlarm:
                     csImageName = "btn_alarm.png";
                     break;
                 case DpiImageID.BtnSwitchAlarmActive:
                     csImageName = "btn_alarm_active.png";
                     break;
                 case DpiImageID.BtnSwitchMonitor:
                     csImageName = "btn_monitor.png";
                     break;
                 case DpiImageID.BtnSwitchMonitorActive:
                     csImageName = "btn_monitor_active.png";
                     break; 
                 case DpiImageID.BtnSwitchCommand:
                     csImageName = "btn_command.png";
                     break;
                 case DpiImageID.BtnSwitchCommandActive:
                     csImageName = "btn_command_active.png";
                     break;
                 case DpiImageID.BtnSettingMenu:
                     csImageName = "btn_setting.png";
                     break;
                 case DpiImageID.BtnOptionOff:
                     csImageName = "option_off.png";
                     break;
                 case DpiImageID.BtnOptionOn:
                     csImageName = "option_on.png";
                     break;
                 case DpiImageID.BtnClosePopup:
                     csImageName = "btn_close_popup.png";
                     break;
                 case DpiImageID.BtnEdit:
                     csImageName = "btn_edit.png";
                     break;
                 case DpiImageID.BtnSave:
                     csImageName = "btn_save.png";
                     break;
                 case DpiImageID.BtnDelete:
                     csImageName = "btn_delete.png";
                     break;
                 case DpiImageID.BtnGroup:
                     csImageName = "btn_group.png";
                     break;
                 case DpiImageID.BtnLogout:
                     csImageName = "btn_logout.png";
                     break;
                 case DpiImageID.BtnAccount:
                     csImageName = "btn_account.png";
                     break;
                 case DpiImageID.BtnAccountLogin:
                     csImageName = "btn_account_login.png";
                     break;
                 case DpiImageID.BtnConnectOK:
                     csImageName = "connect_ok.png";
                     break;
                 case DpiImageID.BtnConnectError:
                     csImageName = "connect_error.png";
                     break;
                 case DpiImageID.BtnBack:
                     csImageName = "btn_back.png";
                     break;
                 case DpiImageID.BtnRemoteControl:
                     csImageName = "btn_control.png";
                     break;
                 case DpiImageID.BtnNext:
                     csImageName = "btn_next.png";
                     break;
                 case DpiImageID.BtnSearch:
                     csImageName = "btn_search.png";
                     break;
                 case DpiImageID.BtnSearchStop:
                     csImageName = "btn_search_stop.png";
                     break;
                 case DpiImageID.BtnPrev:
                     csImageName = "btn_prev.png";
                     break;
                 case DpiImageID.IconPowerOn:
                     csImageName = "power_on.png";
                     break;
                 case DpiImageID.IconPowerOff:
                     csImageName = "power_off.png";
                     break;
                 case DpiImageID.IconConnectOn:
                     csImageName = "connect_on.png";
                     break;
                 case DpiImageID.IconConnectOff:
                     csImageName = "connect_off.png";
                     break;
                 case DpiImageID.IconServiceOn:
                     csImageName = "service_on.png";
                     break;
                 case DpiImageID.IconServiceOff:
                     csImageName = "service_off.png";
                     break;
                 case DpiImageID.IconBatteryHealth:
                     csImageName = "icon_health.png";
                     break;
                 case DpiImageID.IconBatteryHealthAlert:
                     csImageName = "icon_health_alert.png";
                     break;
                 case DpiImageID.IconBatteryCycle:
                     csImageName = "icon_cycle.png";
                     break;
                 case DpiImageID.IconBatteryCycleAlert:
                     csImageName = "icon_cycle_alert.png";
                     break;
                 case DpiImageID.IconGroupOpen:
                     csImageName = "group_open.png";
                     break;
                 case DpiImageID.IconGroupClose:
                     csImageName = "group_close.png";
                     break;
                 // ActiveAlarm uses the active variant of the file that Client_BtnShowAlert loads.
                 case DpiImageID.ActiveAlarm:
                     csImageName = "btn_show_alert_active.png";
                     break;
                 #endregion

                 #region Alarm Panel
                 // The alarm_type and alarm_event ids mostly share file names and differ only by
                 // subfolder, so the two sets are distinct files on disk.
                 case DpiImageID.AlarmTypeTexture:
                     csImageName = @"alarm_type\alarm_type_texture.png";
                     break;
                 case DpiImageID.AlarmCircle:
                     csImageName = @"alarm_type\alarm_circle.png";
                     break;
                 case DpiImageID.AlarmCircleDisable:
                     csImageName = @"alarm_type\alarm_circle_disable.png";
                     break;
                 case DpiImageID.AlarmVertSepline:
                     csImageName = @"alarm_type\alarm_type_sepline.png";
                     break;
                 case DpiImageID.AlarmTypeCell:
                     csImageName = @"alarm_type\alarm_type_cell.png";
                     break;
                 case DpiImageID.AlarmTypeIcon_Connection:
                     csImageName = @"alarm_type\alarm_connection.png";
                     break;
                 case DpiImageID.AlarmTypeIcon_Charging:
                     csImageName = @"alarm_type\alarm_charging.png";
                     break;
                 case DpiImageID.AlarmTypeIcon_HighTemp:
                     csImageName = @"alarm_type\alarm_high_temp.png";
                     break;
                 case DpiImageID.AlarmTypeIcon_HighCycle:
                     csImageName = @"alarm_type\alarm_high_cycle.png";
                     break;
                 case DpiImageID.AlarmTypeIcon_current:
                     csImageName = @"alarm_type\alarm_current.png";
                     break;
                 case DpiImageID.AlarmTypeIcon_voltage:
                     csImageName = @"alarm_type\alarm_voltage.png";
                     break;
                 case DpiImageID.AlarmTypeIcon_attenuation:
                     csImageName = @"alarm_type\alarm_attenuation.png";
                     break;
                 case DpiImageID.AlarmTypeIcon_NewUpdate:
                     csImageName = @"alarm_type\alarm_newupdate.png";
                     break;
                 case DpiImageID.AlarmTypeIcon_NewMessage:
                     csImageName = @"alarm_type\alarm_newmessage.png";
                     break;
                 case DpiImageID.AlarmTypeIcon_DataError:
                     csImageName = @"alarm_type\alarm_dataerror.png";
                     break;
                 case DpiImageID.AlarmTypeIcon_Error:
                     csImageName = @"alarm_type\alarm_error.png";
                     break;
                 case DpiImageID.AlarmTableIcon:
                     csImageName = @"alarm_event\alarm_table_icon.png";
                     break;
                 case DpiImageID.AlarmEventIcon_Connection:
                     csImageName = @"alarm_event\alarm_connection.png";
                     break;
                 case DpiImageID.AlarmEventIcon_Charging:
                     csImageName = @"alarm_event\alarm_charging.png";
                     break;
                 case DpiImageID.AlarmEventIcon_HighTemp:
                     csImageName = @"alarm_event\alarm_high_temp.png";
                     break;
                 case DpiImageID.AlarmEventIcon_HighCycle:
                     csImageName = @"alarm_event\alarm_high_cycle.png";
                     break;
                 case DpiImageID.AlarmEventIcon_current:
                     csImageName = @"alarm_event\alarm_current.png";
                     break;
                 case DpiImageID.AlarmEventIcon_voltage:
                     csImageName = @"alarm_event\alarm_voltage.png";
                     break;
                 case DpiImageID.AlarmEventIcon_attenuation:
                     csImageName = @"alarm_event\alarm_attenuation.png";
                     break;
                 case DpiImageID.AlarmEventIcon_NewUpdate:
                     csImageName = @"alarm_event\alarm_newupdate.png";
                     break;
                 case DpiImageID.AlarmEventIcon_NewMessage:
                     csImageName = @"alarm_event\alarm_newmessage.png";
                     break;
                 case DpiImageID.AlarmEventIcon_DataError:
                     csImageName = @"alarm_event\alarm_dataerror.png";
                     break;
                 case DpiImageID.AlarmEventIcon_Error:
                     csImageName = @"alarm_event\alarm_error.png";
                     break;
                 // These two reuse the names of the Client OK and alert message icons, but inside
                 // alarm_event\, so they resolve to different files than Client_IconOkMessage and
                 // Client_IconAlertMessage.
                 case DpiImageID.AlarmEventIcon_OK:
                     csImageName = @"alarm_event\icon_ok_message.png";
                     break;
                 case DpiImageID.AlarmEventIcon_MultiAlert:
                     csImageName = @"alarm_event\icon_alarm_message.png";
                     break;
                #endregion
                #region Power source, monitor and alarm items
                 // Power source, monitor state and alarm item images again sit at the root of the
                 // asset folder.
                 case DpiImageID.ChargingSource:
                     csImageName = "charging_source.png";
                     break;
                 case DpiImageID.NormalSource:
                     csImageName = "normal_source.png";
                     break;
                 case DpiImageID.MONITOR_AC:
                     csImageName = "monitor_ac.png";
                     break;
                 case DpiImageID.MONITOR_BATTERY_ERROR:
                     csImageName = "monitor_battery_error.png";
                     break;
                 case DpiImageID.MONITOR_NA:
                     csImageName = "monitor_na.png";
                     break;
                 case DpiImageID.MONITOR_OFF_LINE:
                     csImageName = "monitor_off_line.png";
                     break;
                 case DpiImageID.IMG_AI_ALARM_BATTERY:
                     csImageName = "ai_alarm_battery.png";
                     break;
                 case DpiImageID.IMG_AI_ALARM_ISSUE:
                     csImageName = "ai_alarm_issue.png";
                     break;
                 case DpiImageID.IMG_AI_ALARM_CONNECTION:
                     csImageName = "ai_alarm_connection.png";
                     break;
                 case DpiImageID.IMG_AI_ALARM_DISK:
                     csImageName = "ai_alarm_disk.png";
                     break;
                 case DpiImageID.IMG_AI_ALARM_UPDATE:
                     csImageName = "ai_alarm_update.png";
                     break;
                 case DpiImageID.IMG_AI_ALARM_CONTROL:
                     csImageName = "ai_alarm_control.png";
                     break;
                #endregion
             }
             return csImageName;
         }

        /// <summary>
        /// Returns the cached brush or builds and caches a new one. An id that CreateBrushByID does
        /// not handle returns null and is not cached, so it is rebuilt, and returns null again, on
        /// every call.
        /// </summary>
        public SolidColorBrush GetBrush(BrushID id)
        {
            SolidColorBrush brush = null;
            if (m_mapAllBrush.ContainsKey(id))
            {
                brush=m_mapAllBrush[id];
            }
            else
            {
                brush = CreateBrushByID(id);
                if (brush != null)
                {
                    // Frozen before caching, because the one instance is shared by every caller
                    // and may be used off the UI thread.
                    brush.Freeze();
                    m_mapAllBrush.Add(id, brush);
                }
            }
            return brush;
        }

        /// <summary>
        /// Builds a brush from fixed RGB values; any id without a case returns null.
        /// PowerCapacity_30 and SearchHightLight have the same color but are created and cached as
        /// separate brushes.
        /// </summary>
        private SolidColorBrush CreateBrushByID(BrushID id)
        {
            SolidColorBrush brush = null;
            switch (id)
            {
                case BrushID.PowerCapacity_10:
                    brush = new SolidColorBrush(Color.FromRgb(231, 0, 18));
                    break;
                case BrushID.PowerCapacity_30:
                    brush = new SolidColorBrush(Color.FromRgb(233, 84, 18));
                    break;
                case BrushID.PowerCapacity_50:
                    brush = new SolidColorBrush(Color.FromRgb(248, 182, 42));
                    break;
                case BrushID.PowerCapacity_70:
                    brush = new SolidColorBrush(Color.FromRgb(247, 237, 17));
                    break;
                case BrushID.PowerCapacity_90:
                    brush = new SolidColorBrush(Color.FromRgb(143, 195, 32));
                    break;
                case BrushID.PowerCapacity_100:
                    brush = new SolidColorBrush(Color.FromRgb(35, 172, 56));
                    break;
                case BrushID.SearchHightLight:
                    brush = new SolidColorBrush(Color.FromRgb(233, 84, 18));
                    break;
            }
            return brush;
        }
        /// <summary>
        /// Splits capacity into bands of 20 and maps band 0..5 to the BrushID whose numeric value
        /// is 1..6. Because capacity / section is a double and the cast truncates toward zero: 0 to
        /// 19 gives band 0, 45 gives 2.25 and so band 2, 100 gives band 5, and 150 gives 7.5
        /// clamped to 5. A negative value such as -5 gives -0.25, which truncates to 0; -30 gives
        /// -1.5, which truncates to -1 and is clamped to 0.
        /// </summary>
        public SolidColorBrush GetCapacityBrush(int capacity)
        {
            double section = 20; ;
            int brushIndex = (int)(capacity / section);
            if (brushIndex > 5)
            {
                brushIndex = 5;
            }
            if (brushIndex < 0)
            {
                brushIndex = 0;
            }
            // The result depends on which BrushID members hold the numeric values 1 through 6. A
            // value with no case in CreateBrushByID returns null.
            return GetBrush((BrushID)(1 + brushIndex));
        }
        public BitmapImage GetImage(AlertMessageType type)
        {
            // Alert types with no case below, MultiAlert excepted, fall back to the OK event
            // icon.
            DpiImageID imageID = DpiImageID.AlarmEventIcon_OK;
            // Each handled type maps to its icon in the alarm_event subfolder. The image goes
            // through the shared cache, so the result is null when that file exists in neither
            // asset folder.
            switch (type)
            {
                case AlertMessageType.LostConnection:
                    imageID=DpiImageID.AlarmEventIcon_Connection;
                    break;
                case AlertMessageType.ChargingError:
                    imageID = DpiImageID.AlarmEventIcon_Charging;
                    break;
                case AlertMessageType.HighTemperature:
                    imageID = DpiImageID.AlarmEventIcon_HighTemp;
                    break;
                case AlertMessageType.HighChargeCycle:
                    imageID = DpiImageID.AlarmEventIcon_HighCycle;
                    break;
                case AlertMessageType.CurrentError:
                    imageID = DpiImageID.AlarmEventIcon_current;
                    break;
                case AlertMessageType.VoltageError:
                    imageID = DpiImageID.AlarmEventIcon_voltage;
                    break;
                case AlertMessageType.BatteryAttenuation:
                    imageID = DpiImageID.AlarmEventIcon_attenuation;
                    break;
                // Test and DEVICE_CAPACITY_REFRESH share the attenuation icon with
                // BatteryAttenuation.
                case AlertMessageType.Test:
                case AlertMessageType.DEVICE_CAPACITY_REFRESH:
                    imageID = DpiImageID.AlarmEventIcon_attenuation;
                    break;             
                case AlertMessageType.NewUpdate:
                    imageID = DpiImageID.AlarmEventIcon_NewUpdate;
                    break;
                case AlertMessageType.NewMessage:
                    imageID = DpiImageID.AlarmEventIcon_NewMessage;
                     break;
                case AlertMessageType.DataError:
                    imageID = DpiImageID.AlarmEventIcon_DataError;
                    break;
                case AlertMessageType.Error:
                    imageID = DpiImageID.AlarmEventIcon_Error;
                    break;
                case AlertMessageType.MultiAlert:
                    imageID = DpiImageID.AlarmEventIcon_MultiAlert;
                    break;
                
            }
            return GetImage(imageID);
        }
        public BitmapImage GetTypeImage(AlertMessageType type)
        {
            // The fallback here is the event-folder OK icon, not an alarm_type image. MultiAlert
            // has no case in this method, so it also gets that fallback.
            DpiImageID imageID = DpiImageID.AlarmEventIcon_OK;
            // Same type mapping as GetImage(AlertMessageType), but to the alarm_type subfolder
            // images. Test and DEVICE_CAPACITY_REFRESH again share the attenuation image.
            switch (type)
            {
                case AlertMessageType.LostConnection:
                    imageID = DpiImageID.AlarmTypeIcon_Connection;
                    break;
                case AlertMessageType.ChargingError:
                    imageID = DpiImageID.AlarmTypeIcon_Charging;
                    break;
                case AlertMessageType.HighTemperature:
                    imageID = DpiImageID.AlarmTypeIcon_HighTemp;
                    break;
                case AlertMessageType.HighChargeCycle:
                    imageID = DpiImageID.AlarmTypeIcon_HighCycle;
                    break;
                case AlertMessageType.CurrentError:
                    imageID = DpiImageID.AlarmTypeIcon_current;
                    break;
                case AlertMessageType.VoltageError:
                    imageID = DpiImageID.AlarmTypeIcon_voltage;
                    break;
                case AlertMessageType.BatteryAttenuation:
                    imageID = DpiImageID.AlarmTypeIcon_attenuation;
                    break;
                case AlertMessageType.Test:
                case AlertMessageType.DEVICE_CAPACITY_REFRESH:
                    imageID = DpiImageID.AlarmTypeIcon_attenuation;
                    break;            
                case AlertMessageType.NewUpdate:
                    imageID = DpiImageID.AlarmTypeIcon_NewUpdate;
                    break;
                case AlertMessageType.NewMessage:
                    imageID = DpiImageID.AlarmTypeIcon_NewMessage;
                     break;
                case AlertMessageType.DataError:
                    imageID = DpiImageID.AlarmTypeIcon_DataError;
                    break;
                case AlertMessageType.Error:
                    imageID = DpiImageID.AlarmTypeIcon_Error;
                    break;
            }
            // Loads through the same per-id cache as GetImage(AlertMessageType). A type image and
            // an event image for the same alert are therefore cached separately, under their own
            // ids.
            return GetImage(imageID);
        }
    }
}
