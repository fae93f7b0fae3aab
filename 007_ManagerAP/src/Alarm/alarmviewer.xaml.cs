/*
 * Hosts the alarm page: a circle with the total count, the type panel and the event table. A timer
 * started in the constructor queues a CheckAlarmTask every QueryInterval seconds, passing in the
 * current alerts. When the task reports a change, SetupAlarm copies the list and redraws the
 * count, the type panel and the table, filtering the table when a type is selected. Clicking a
 * type tile filters the table and dims the circle, clicking the circle shows every alert again,
 * and an invalid license disables the whole page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using valderen.Dravonix;
using ManagerAP.View;
using ManagerAP.Task;
using LanguagePack;
using System.Windows.Threading;
using ShareUILibrary;
using Microsoft.Win32;
using valderen.Dravonix.License;


namespace ManagerAP.Alarm
{
	/// <summary>
	/// AlarmViewer.xaml 的互動邏輯
	/// </summary>
    public partial class AlarmViewer : UserControl
    {
        System.Random m_rnd = new Random(Guid.NewGuid().GetHashCode());
        /// <summary>
        /// Holds the latest alert list. SetupAlarm replaces its contents, and CheckAlarmTask
        /// receives it as the previous state.
        /// </summary>
        List<Alarm2EventItem> m_vAlerts = new List<Alarm2EventItem>();
        DispatcherTimer m_CheckTimer = new DispatcherTimer();
        /// <summary>
        /// True while the table shows all alerts. It becomes false once a type is chosen, so later
        /// refreshes keep the filter.
        /// </summary>
        bool m_bShowAllAlarm = true;
        /// <summary>
        /// String ID of the action heading, kept so a language change re-translates whichever
        /// heading is current.
        /// </summary>
        String m_csActionID = "IDS_ALARM_SUGGEST";

        public AlarmViewer()
        {
            InitializeComponent();

            EventTable.OnClickEvent = new AlarmEventTable.UpdateCurrentEvent(AfterClickEvent);
            EventTable.OnChangeEventRange = new AlarmEventTable.ChangeEventRange(OnChangeEventRange);
            AlarmTypeViewer.OnClickType = new AlarmTypePanel.UpdateCurrentType(AfterClickType);

            m_CheckTimer.Tick += new EventHandler(check_tick);
            // The interval comes from the config in seconds.
            m_CheckTimer.Interval = new TimeSpan(0, 0, Config.Instance.Data.QueryInterval);
            m_CheckTimer.Start();

            LangManager.Instance.AddLanguageEvent(new LangManager.ChangeLanguageHandler(OnChangeLanguage));
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            this.tbEmptyAlarmEvent.Text = ChangeEvent.Link.LS("IDS_MSG_NOT_ANY_EVENT");
            this.AlarmTableTitle.Text = ChangeEvent.Link.LS("IDS_ALARM_TABLE_TITLE");
            this.CircleEventTitle.Text = ChangeEvent.Link.LS("IDS_ALARM_EVENT");
            this.NeedLicenseTitle.Text = ChangeEvent.Link.LS("IDS_MSG_LICENSE_EXPIRED");
            this.ActionTitle.Text = ChangeEvent.Link.LS(m_csActionID);
        }

        /// <summary>
        /// Copies the items into m_vAlerts rather than keeping the caller's list, then redraws.
        /// </summary>
        public void SetupAlarm(List<Alarm2EventItem> vAlerts)
        {
            m_vAlerts.Clear();

            foreach (Alarm2EventItem item in vAlerts)
            {
                m_vAlerts.Add(item);
            }

            InitialUI();
        }

        private void InitialUI()
        {
            List<Alarm2EventItem> vAlerts = m_vAlerts;

            Int32 iCount = vAlerts.Count;
            TotalAlarmCount.Text = iCount.ToString();

            // Counts of three or more digits use a smaller font: 99 shows at 46 and 100 at 30.
            if (iCount < 100)
            {
                TotalAlarmCount.FontSize = 46;
            }
            else if (iCount >= 100)
            {
                TotalAlarmCount.FontSize = 30;
            }

            AlarmTypeViewer.SetupAlarmType(vAlerts);

            // In filtered mode the table shows only alerts of the panel's last clicked type.
            if (m_bShowAllAlarm == false)
            {
                vAlerts = FilterAlertType(this.AlarmTypeViewer.DisplayedType);
            }

            UpdateAlarmTable(vAlerts);
        }

        /// <summary>
        /// A null item clears the message but leaves the heading as it was.
        /// </summary>
        public void AfterClickEvent(Alarm2EventItem info)
        {
            ActionMessage.Text = String.Empty;

            if (info != null)
            {
                ActionMessage.Text = info.NotifyMessage;
                if (info.AlertType == AlertMessageType.IssueReport)
                {
                    m_csActionID = "IDS_DLG_ISSUE_REPORT";
                }
                else
                {
                    m_csActionID = "IDS_ALARM_SUGGEST";
                }
                ActionTitle.Text = LangManager.Instance.LS(m_csActionID);
            }
        }

        private List<Alarm2EventItem> FilterAlertType(AlarmGroupType type)
        {
            List<Alarm2EventItem> vList = new List<Alarm2EventItem>();
            foreach (Alarm2EventItem info in m_vAlerts)
            {
                if (info.Folder == type)
                {
                    vList.Add(info);
                }
            }
            return vList;
        }

        /// <summary>
        /// Called from the panel's delay timer. Switching to filtered mode makes later periodic
        /// refreshes filter by DisplayedType as well.
        /// </summary>
        public void AfterClickType(AlarmGroupType type)
        {
            UpdateAlarmTable(FilterAlertType(type));
            ShowCircleActive(false);
        }

        /// <summary>
        /// An empty list shows the placeholder text and clears the action message; the table is
        /// updated either way.
        /// </summary>
        private void UpdateAlarmTable(List<Alarm2EventItem> vAlerts)
        {
            if (vAlerts.Count <= 0)
            {
                tbEmptyAlarmEvent.Visibility = Visibility.Visible;
                ActionMessage.Text = String.Empty;
            }
            else
            {
                tbEmptyAlarmEvent.Visibility = Visibility.Hidden;
            }

            this.EventTable.SetupAlarmTable(vAlerts);
        }

        /// <summary>
        /// Shows all alerts again, clears the panel's selection and restores the active circle
        /// image.
        /// </summary>
        private void AlarmCicle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateAlarmTable(m_vAlerts);
            AlarmTypeViewer.ResetSelection();
            ShowCircleActive(true);
        }

        private void ShowCircleActive(bool bActive)
        {
            if (bActive)
            {
                AlarmCicle.ImageID = DpiImageID.AlarmCircle;
                m_bShowAllAlarm = true;
            }
            else
            {
                AlarmCicle.ImageID = DpiImageID.AlarmCircleDisable;
                m_bShowAllAlarm = false;
            }
        }

        /// <summary>
        /// Periodic polling always asks for range 0; queries with another range are started only
        /// through OnChangeEventRange.
        /// </summary>
        private void check_tick(object sender, EventArgs e)
        {
            if (this.Visibility == Visibility.Hidden)
            { return; } 

            if (this.EventTable.EventRange > 0)
            { return; } // 已經更新過時間區間就跳出

            StartQueryEvent(0);
        }

        private void StartQueryEvent(Int32 Range)
        {
            CheckAlarmTask Task = new CheckAlarmTask();
            // Passes the current list object itself, not a copy. AfterQueryAlarm runs when the
            // task agent finishes the task.
            Task.vOldAlertInfo = m_vAlerts;
            Task.TaskNotify = new valderen.Dravonix.Task.OTask.FinishHandler(AfterQueryAlarm);
            Task.EventRange = Range;
            valderen.Dravonix.Task.TaskAgent.Instance.Add(Task);
        }

        /// <summary>
        /// Ignores other task types, a null result and an unchanged result; only a modified list
        /// causes a redraw.
        /// </summary>
        private void AfterQueryAlarm(valderen.Dravonix.Task.OTask task)
        {
            CheckAlarmTask vTask = task as CheckAlarmTask;
            if (vTask == null)
            {
                return;
            }

            if (vTask.vAlertInfo == null)
            {
                return;
            }

            if (vTask.IsModify)
            {
                SetupAlarm(vTask.vAlertInfo);
            }
        }

        public void OnChangeEventRange(Int32 Range)
        {
            StartQueryEvent(Range);
        }

        public void RefreshRelation()
        {
            this.EventTable.RefreshRelation();
        }

        /// <summary>
        /// An invalid license shows the overlay and disables the whole alarm grid.
        /// </summary>
        public void ProtectFeature(LicenseInfo Info)
        {
            if (Info.CheckValid())
            {
                LicenseCheckGrid.Visibility = Visibility.Collapsed;
                AlarmGrid.IsEnabled = true;
            }
            else
            {
                LicenseCheckGrid.Visibility = Visibility.Visible;
                AlarmGrid.IsEnabled = false;
            }
        }

    }
}
