/*
 * Drives the dashboard panel: an alarm icon and title, left and right battery gauges, a total
 * capacity gauge with power status, remaining run time, Wi-Fi signal and CPU usage. SetupAlarm
 * stores the current alarm and its type, and OnChangeLanguage reuses that type to re-translate the
 * title when the language changes. UpdateHardware takes one HardwareSampler and a charger
 * detection status and pushes them through the gauge, layout and remaining-time updates in a fixed
 * order. Clicking the alarm border opens the alarm view only while an alarm is stored.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanguagePack;
using valderen.Dravonix;
using ShareUILibrary;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;
using RadioButton = System.Windows.Controls.RadioButton;
using UserControl = System.Windows.Controls.UserControl;
using Image = System.Windows.Controls.Image;
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using BlurBitmapEffect = System.Windows.Media.Effects.BlurEffect;
using BlurEffect = System.Windows.Media.Effects.BlurEffect;

namespace ClientAP.View
{
    /// <summary>
    /// DashboardView.xaml 的互動邏輯
    /// </summary>
    public partial class DashboardView : UserControl
    {
        #region Private Field

        /// <summary>
        /// Last alarm passed to SetupAlarm. A non-null value lets a click on the alarm border open
        /// the alarm view.
        /// </summary>
        private Alarm2EventItem m_currentInfo;
        /// <summary>
        /// Kept separately so OnChangeLanguage can re-translate the alarm title without a new
        /// alarm.
        /// </summary>
        private AlertMessageType m_currentAlarmType;

        #endregion

        public DashboardView()
        {
            InitializeComponent();

            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            LeftBatteryControl.Title = ChangeEvent.Link.LS("IDS_BATTERY_LEFT");
            RightBatteryControl.Title = ChangeEvent.Link.LS("IDS_BATTERY_RIGHT");
            
            tbHourUnit.Text = ChangeEvent.Link.LS("IDS_REMAIN_HOUR");

            tbMinUnit.Text = ChangeEvent.Link.LS("IDS_REMAIN_MINUTE");

            // Re-reads the stored alert type so the alarm title follows the new language too.
            UpdateAlarmType();
        }


        /// <summary>
        /// A null info resets to the normal icon and the Default alert type. With bMultiAlert the
        /// shared icon replaces the type icon, but the title still follows info.AlertType.
        /// </summary>
        public void SetupAlarm(Alarm2EventItem info,bool bMultiAlert = false)
        {
            m_currentInfo = info;
            if (info != null)
            {
                if (bMultiAlert)
                {
                    IconMessage.Source = ResourceManager.Instance.GetImage(DpiImageID.AlarmEventIcon_MultiAlert);
                } else 
                {
                IconMessage.Source = ResourceManager.Instance.GetTypeImage(info.AlertType);
                }
                m_currentAlarmType = info.AlertType;
            }
            else
            {
                IconMessage.Source = ResourceManager.Instance.GetImage(DpiImageID.AlarmEventIcon_OK);
                m_currentAlarmType = AlertMessageType.Default;
            }
            // The title is refreshed on every call, including the reset to Default.
            UpdateAlarmType();
        }

        private void UpdateAlarmType()
        {
            tbMessage.Text = TranslateUtil.GetAlarmTitle(m_currentAlarmType);
        }

        public void UpdateHardware(Hardware.HardwareSampler computer , Hardware.DetectChargerStatus chargerStatus)
        {
            // Runs first because it sets the left and right gauge visibility that the no-battery
            // check below reads.
            UpdateBatteryControl(computer);

            CheckProductLayout(computer, chargerStatus);
            
            // IPC整體電量剩餘
            TotalCapacity.Capacity = computer.Monitor.Capacity;
            // No battery is shown only when both gauges are hidden and the static Venus sampler,
            // not the passed computer, reports zero capacity.
            if(!LeftBatteryControl.Visible && !RightBatteryControl.Visible && Hardware.HardwareSampler.Venus.Monitor.Capacity == 0) 
            {
                // IPC沒有硬體電源
                TotalCapacity.SetNoBattery(true);
            }
            else 
            {
                TotalCapacity.SetNoBattery(false);
            }
            TotalCapacity.PowerStatus = computer.Monitor.PowerStatus;

            UpdateRemainTime(computer.Monitor.RemainTime);

            // Raw values are shown as their ToString gives them, without units or rounding.
            tbWifiSignal.Text = computer.Monitor.WLanSignal.ToString();
            tbCpuUsage.Text = computer.Monitor.CpuUsage.ToString();
        }

        /// <summary>
        /// Any of the four detected slot statuses forces the battery layout. Otherwise Valderen-brand
        /// machines switch to the PC view and all others keep the battery layout. Both grids share
        /// one row, so exactly one is made visible.
        /// </summary>
        private void CheckProductLayout(Hardware.HardwareSampler computer, Hardware.DetectChargerStatus chargerStatus)
        {
            #region 機種檢查
            switch (chargerStatus)
            {
                //有偵測到電池棒
                case Hardware.DetectChargerStatus.Finish2Slot:
                case Hardware.DetectChargerStatus.Finish4Slot:
                case Hardware.DetectChargerStatus.Finish6Slot:
                case Hardware.DetectChargerStatus.Mini6Slot:
                    BatteryGrid.Visibility = Visibility.Visible;
                    NormalPCGrid.Visibility = Visibility.Hidden;
                    return;
                // Remove has no branch of its own and goes through the same brand check as any
                // unlisted status.
                case Hardware.DetectChargerStatus.Remove:
                //沒有偵測到電池棒
                default:
                    //是自有品牌IPC機種
                    if (computer.Info.IsValderenBrand())
                    {
                        // The PC view is fed data only when its grid is the one shown.
                        NormalPCView.UpdateHardware(computer);
                        BatteryGrid.Visibility = Visibility.Hidden;
                        NormalPCGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        //其他機種
                        BatteryGrid.Visibility = Visibility.Visible;
                        NormalPCGrid.Visibility = Visibility.Hidden;
                    }
                    break;
            }
            #endregion
        }

        /// <summary>
        /// 更新並控制電池容量顯示器
        /// </summary>
        /// <param name="computer"></param>
        private void UpdateBatteryControl(Hardware.HardwareSampler computer)
        {
            #region 更新兩個電池

            List<BatteryInfo> allInfo = new List<BatteryInfo>();
            computer.QueryAllBatteryInfoNoCharger(allInfo);
            BatteryInfo infoLeft = null;
            BatteryInfo infoRight = null;
            // One battery goes to the side that IsLeft reports. Two batteries map in list order,
            // first to the left and second to the right. Zero or more than two leave both gauges
            // hidden.
            if (allInfo.Count == 1)
            {
                if (allInfo[0].IsLeft())
                {
                    infoLeft = allInfo[0];
                }
                else
                {
                    infoRight = allInfo[0];
                }
            }
            else if (allInfo.Count == 2)
            {
                infoLeft = allInfo[0];
                infoRight = allInfo[1];
            }
            
            if (infoLeft != null)
            {
                LeftBatteryControl.Visible = true;
                LeftBatteryControl.Capacity = infoLeft.LastMonitor.Capacity;

            }
            else
            {
                LeftBatteryControl.Visible = false;

            }

            if (infoRight != null)
            {
                RightBatteryControl.Visible = true;
                RightBatteryControl.Capacity = infoRight.LastMonitor.Capacity;

            }
            else
            {
                RightBatteryControl.Visible = false;
            }


            #endregion
        }


        public void UpdateRemainTime(TimeSpan span)
        {
            // Every part is hidden first, so parts from an earlier call don't linger.
            tbRemainHour.Visibility = Visibility.Collapsed;
            tbHourUnit.Visibility = Visibility.Collapsed;

            tbRemainMin.Visibility = Visibility.Collapsed;
            tbMinUnit.Visibility = Visibility.Collapsed;
            // %m yields the minutes component of the TimeSpan (0 to 59), not the total minutes.
            string strFormatMinute = "{0:%m}";
            // Example: 2 h 30 min gives TotalHours 2.5, so the hour box shows 2 and the minute box
            // shows 30. 3 h 0 min shows only 3 hours. Exactly 1 h is not above 1 and has Minutes
            // 0, so nothing is shown.
            if (span.TotalHours > 1)///可以顯示小時
            {
                tbRemainHour.Text = ((int)span.TotalHours).ToString();
                tbRemainHour.Visibility = Visibility.Visible;
                tbHourUnit.Visibility = Visibility.Visible;

                tbHourUnit.Visibility = Visibility.Visible;
                // The minute part appears next to the hours only when it is non-zero.
                if (span.Minutes != 0)
                {
                    tbRemainMin.Text = string.Format(strFormatMinute, span);
                    tbRemainMin.Visibility = Visibility.Visible;
                    tbMinUnit.Visibility = Visibility.Visible;
                }

            }
            else if (span.Minutes > 1)
            {
                // Under an hour the minutes must exceed 1. So 45 min shows 45, while 1 min or less
                // leaves every part hidden.
                tbRemainMin.Text = string.Format(strFormatMinute, span);
                tbRemainMin.Visibility = Visibility.Visible;
                tbMinUnit.Visibility = Visibility.Visible;

            }

        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks do nothing while no alarm is set, as after SetupAlarm(null).
            if (m_currentInfo != null)
            {
                //顯示收到的歷史消息。
                ClientWnd.Instance.Window.ShowAlarmView();
            }
        }


    }
}
