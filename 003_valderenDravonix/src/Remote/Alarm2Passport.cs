/*
 * Carries one device being checked, either a computer or a battery, together with its info objects
 * and a per-check remark. It turns rule matches into alarm events: ConvertEvent builds the event
 * and fills the device fields through SetupEvent. DoAction then hands that event to the
 * Alarm2Action given to the constructor.
 */
using System;

namespace valderen.Dravonix.Remote
{
    /// <summary>
    /// 代表一個設備及對象屬性
    /// </summary>
    public class Alarm2Passport
    {
        private Alarm2Action m_action;
        /// <summary>
        /// 對象類型為 Computer or Battery
        /// </summary>
        public DeviceType TargetType { get; set; }
        /// <summary>
        /// 監控設備的編號
        /// </summary>
        public int ComputerID { get; set; }
        /// <summary>
        /// 監控設備或電池的序號
        /// </summary>
        public string DeviceSN { get; set; }
        /// <summary>
        /// 監控設備的屬性與健康狀態資料
        /// </summary>
        public ComputerInfo ComputerInfo { get; set; }
        /// <summary>
        /// 電池的屬性與健康資料
        /// </summary>
        public BatteryInfo BatteryInfo { get; set; }
        /// <summary>
        /// 檢查時間
        /// </summary>
        public DateTime CompareTime { get; set; }
        /// <summary>
        /// 運作中產生的備註說明
        /// </summary>
        public string RemarkValue { get; set; }
        /// <summary>
        /// 表示此訊息是於IPMCtrl2產生
        /// </summary>
        public bool ClientSide
        {
            get
            {
                // False when no action was supplied.
                return m_action != null && m_action.ClientSide;
            }
        }
        /// <summary>
        /// 以指定管理物件的監控動作初始化
        /// </summary>
        /// <param name="action"></param>
        public Alarm2Passport(Alarm2Action action)
        {
            m_action = action;
            // The strings start empty, so an event built before any fill still carries empty text
            // rather than null.
            DeviceSN = string.Empty;
            RemarkValue = string.Empty;
        }
        /// <summary>
        /// 確認事件在監控動作中是否存在
        /// </summary>
        /// <param name="type">監控動作的類型</param>
        /// <returns>true:正在監控或通知中。false:沒有通知</returns>
        public bool IsEventRunning(AlertMonitorType type)
        {
            return m_action.Collector.IsEventRunning(this, type);
        }
        /// <summary>
        /// 每次監控之前需先清除部份資料
        /// </summary>
        public void Prepare()
        {
            // Call this before each check so that a remark from an earlier rule does not carry
            // into the next event.
            RemarkValue = string.Empty;
        }
        /// <summary>
        /// 產生事件資料格式
        /// </summary>
        /// <param name="rule">監控的單一條件</param>
        /// <returns>發出的事件資料</returns>
        private Alarm2EventItem ConvertEvent(Alarm2Compare rule)
        {
            // 產生物件
            Alarm2EventItem item = Alarm2Creator.CreateEvent(rule);
            // 進一步完成該介面的屬性
            SetupEvent(item);
            // The remark and message are set after SetupEvent, so they always come from this
            // passport and the rule.
            item.Remark = this.RemarkValue;
            item.NotifyMessage = rule.Message;
            return item;
        }
        /// <summary>
        /// 指定監控設備、電池或健康狀態監控的共同值
        /// </summary>
        /// <param name="item">事件項目</param>
        public void SetupEvent(Alarm2EventItem item)
        {
            // A battery passport needs both BatteryInfo and ComputerInfo, because the computer
            // becomes the event's parent. GetBattery fills both together.
            if (TargetType == DeviceType.Battery)
            {
                // 若是電池
                item.Type = DeviceType.Battery;
                item.ObjectID = BatteryInfo.BatteryID;
                item.Name = BatteryInfo.Name;
                item.ParentID = ComputerInfo.ComputerID;
                item.DeviceSN = BatteryInfo.BatterySN;
                // The log time is taken from the device's last report only for missed-connection
                // events, whose folder must already be set by the time SetupEvent runs.
                if (item.Folder == AlarmGroupType.MissedConnection)
                {
                    item.LogTime = BatteryInfo.LastReportTime;
                }
            }
            else
            {
                item.Type = DeviceType.Computer;
                item.ObjectID = ComputerInfo.ComputerID;
                item.Name = ComputerInfo.Name;
                item.DeviceSN = ComputerInfo.ComputerSN;
                if (item.Folder == AlarmGroupType.MissedConnection)
                {
                    item.LogTime = ComputerInfo.LastReportTime;
                }
            }
            // Only events without a folder are sorted here; alert types not listed stay Default.
            if (item.Folder == AlarmGroupType.Default)
            {
                // 記錄判斷產生的事件
                switch (item.AlertType)
                {
                    // For example, a RemoteControlFailed event with a Default folder is filed
                    // under the RemoteControlFailed folder.
                    case AlertMessageType.IssueReport:
                        item.Folder = AlarmGroupType.IssueReport;
                        break;
                    case AlertMessageType.RemoteControlFailed:
                        item.Folder = AlarmGroupType.RemoteControlFailed;
                        break;
                    case AlertMessageType.RemoteUpdateFailed:
                        item.Folder = AlarmGroupType.RemoteUpdateFailed;
                        break;
                }
            }
        }
        /// <summary>
        /// 觸發監控動作
        /// </summary>
        /// <param name="status">監控事件狀態</param>
        /// <param name="rule">監控的單一條件</param>
        public void DoAction(AlarmEventStatus status, Alarm2Compare rule)
        {
            m_action.DoAction(status, rule.Action, ConvertEvent(rule));
        }
    }
}
