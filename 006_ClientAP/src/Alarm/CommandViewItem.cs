/*
 * Wraps one command task and its client-side command item as a bindable row for a command list.
 * Each display value is paired with a numeric "Order" value, so the list can sort by the real
 * number, tick count or enum value rather than by the display text. UpdateData swaps in a newer
 * pair of objects, and IsModify compares this row against another row. RefreshLanguage and
 * RefreshUI raise property-change notifications so that bound views re-read the values.
 */
using System;

using valderen.Dravonix;
using valderen.Dravonix.Remote;

namespace ClientAP.Alarm
{
    public class CommandViewItem : ShareUILibrary.NotifyBase
    {
        private CommandTask m_command;
        private ClientCommandItem m_clientCmdItem;
        public bool CompareExist { get; set; }

        public CommandTask Task
        {
            get { return m_command; }
        }
        public ClientCommandItem CommandItem
        {
            get { return m_clientCmdItem; }
        }

        public CommandViewItem(CommandTask Cmd, ClientCommandItem Item)
        {
            m_command = Cmd;
            m_clientCmdItem = Item;
        }
        #region Display Field
        public string Id
        {
            get { return m_command.CommandID.ToString(); }
        }
        /// <summary>
        /// Returns the raw integer so the row sorts numerically; sorting the Id text instead would
        /// put "10" before "9".
        /// </summary>
        public int IdOrder
        {
            get { return m_command.CommandID; }
        }
        public int CommandID
        {
            get { return m_command.CommandID; }
        }
        public string SubmitDate
        {
            get { return TranslateUtil.ConvertDisplayDate(m_command.SubmitDate); }
        }
        public long SubmitDateOrder
        {
            get { return m_command.SubmitDate.Ticks; }
        }
        public string CommandContent
        {
            get { return m_command.TranslateCommand(); }
        }
        public int CommandContentOrder
        {
            get { return m_command.GetCommandOrder(); }
        }
        public string AccountName
        {
            get { return m_command.AccountName; }
        }
        /// <summary>
        /// Chooses the time shown as the last update. If UpdateDate has no ticks (unset),
        /// DownloadDate is used and LastExecuteTime is not consulted. Otherwise LastExecuteTime
        /// wins when it is later. For example, with UpdateDate 10:00 and LastExecuteTime 10:05 the
        /// result is 10:05.
        /// </summary>
        private DateTime CheckUpdateTime()
        {
            DateTime time = m_clientCmdItem.UpdateDate;
            if (time.Ticks <= 0)
            {
                time = m_clientCmdItem.DownloadDate;
            }
            else if (m_clientCmdItem.LastExecuteTime.Ticks > m_clientCmdItem.UpdateDate.Ticks)
            {
                time = m_clientCmdItem.LastExecuteTime;
            }
            return time;
        }
        public string UpdateDate
        {
            get { return TranslateUtil.ConvertDisplayDate(CheckUpdateTime()); }
        }
        /// <summary>
        /// Uses the same selection as UpdateDate, so sorting by this column matches the displayed
        /// time.
        /// </summary>
        public long UpdateDateOrder
        {
            get { return CheckUpdateTime().Ticks; }
        }
        public string ScheduleDate
        {
            get { return m_command.TranslateSchedule(); }
        }
        public long ScheduleDateOrder
        {
            get { return m_command.ScheduleDate.Ticks; }
        }
        public string StatusText
        {
            get { return m_clientCmdItem.ConvertStatusText(); }
        }
        public int StatusTextOrder
        {
            // Sorts by the numeric value of the status enum, not by the translated status text.
            get { return (int)m_clientCmdItem.Status; }
        }
        public string ResponseText
        {
            get { return m_clientCmdItem.Response; }
        }
        #endregion

        /// <summary>
        /// Replaces both underlying references but raises no notifications itself. Bound views see
        /// the new values only after RefreshUI or RefreshLanguage is called.
        /// </summary>
        public void UpdateData(CommandViewItem Item)
        {
            m_command = Item.Task;
            m_clientCmdItem = Item.CommandItem;
        }

        /// <summary>
        /// Reports a change if either the task or the client item differs. The task is checked
        /// first and short-circuits the check on the client item.
        /// </summary>
        public bool IsModify(CommandViewItem Item)
        {
            if (m_command.IsModify(Item.Task) == true) return true;
            if (m_clientCmdItem.IsModify(Item.CommandItem) == true) return true;
            return false;
        }

        /// <summary>
        /// Notifies the four properties built through the translate and display-date helpers. The
        /// Order properties are not raised.
        /// </summary>
        public void RefreshLanguage()
        {
            OnPropertyChanged("SubmitDate");
            OnPropertyChanged("UpdateDate");
            OnPropertyChanged("ScheduleDate");
            OnPropertyChanged("CommandContent");
        }

        /// <summary>
        /// Notifies the properties that are read from the client command item.
        /// </summary>
        public void RefreshUI()
        {
            OnPropertyChanged("UpdateDate");
            OnPropertyChanged("StatusText");
            OnPropertyChanged("ResponseText");
        }
    }
}
