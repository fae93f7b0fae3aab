/*
 * Shows a list of alarm events and a suggestion panel for the row the user releases the mouse on.
 * SetupAlarmEvents wraps each incoming Alarm2EventItem in an AlertViewItem inside
 * MyAlertCollection, and each wrapper reads its title, icon, time, source and suggestion from the
 * wrapped event whenever it is asked. Mouse-down marks exactly one row as pressed. Mouse-up on a
 * row that has a suggestion fills SuggestionGrid and starts the AniShow storyboard. The close
 * button starts AniHide, and Storyboard_Completed collapses the grid when the storyboard it is
 * wired to finishes.
 */
using ClientAP.Alarm;
using LanguagePack;
using valderen.Dravonix;
using ShareUILibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
namespace ClientAP.View
{
    /// <summary>
    /// EventView.xaml 的互動邏輯
    /// </summary>
    public partial class EventView : UserControl
    {
        /// <summary>
        /// 使用 DependencyProperty 實做 DisplayPanel 的 AlertCollection 功能
        /// </summary>
        public ObservableCollection<AlertViewItem> MyAlertCollection
        {
            // Reading and writing go through the dependency property, so bindings see it when the
            // whole collection is replaced.
            get { return (ObservableCollection<AlertViewItem>)this.GetValue(TypeListProperty); }
            set { this.SetValue(TypeListProperty, value); }
        }

        /// <summary>
        /// The metadata default is one collection instance that every EventView would share; the
        /// constructor replaces it with a per-control list.
        /// </summary>
        public static readonly DependencyProperty TypeListProperty =
            DependencyProperty.Register("MyAlertCollection", typeof(ObservableCollection<AlertViewItem>), typeof(EventView),
            new PropertyMetadata(new ObservableCollection<AlertViewItem>()));

        public EventView()
        {
            // Gives this control its own list, so separate EventView instances do not add to or
            // clear each other's rows.
            MyAlertCollection = new ObservableCollection<AlertViewItem>();
            InitializeComponent();
            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }


        /// <summary>
        /// 切換語系
        /// </summary>
        /// <param name="ChangeEvent">The change event.</param>
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            // Only Title and DisplayTime are re-announced; the other row properties keep their
            // current text.
            foreach (var r in MyAlertCollection)
            {
                r.RefreshLanguage();
            }
        }

        /// <summary>
        /// 填入警報
        /// </summary>
        /// <param name="vAlerts"></param>
        public void SetupAlarmEvents(List<Alarm2EventItem> vAlerts)
        {
            // Clearing first makes the rows match vAlerts exactly. An empty list leaves the view
            // empty, while a null list throws at the foreach after the rows are already gone.
            MyAlertCollection.Clear();
            foreach (var v in vAlerts)
            {
                // Order is kept: item i of vAlerts becomes row i.
                MyAlertCollection.Add(new AlertViewItem(v));
            }
        }

        /// <summary>
        /// 資源釋放
        /// </summary>
        public void Release()
        {
            MyAlertCollection.Clear();
        }

        /// <summary>
        /// 滑鼠按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RootGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The row Grid's Tag must hold that row's AlertViewItem; any other sender or tag is
            // ignored.
            Grid gd = sender as Grid;
            if (gd == null)
            {
                return;
            }

            AlertViewItem vit = gd.Tag as AlertViewItem;
            if (vit == null)
            {
                return;
            }

            // Matching is by reference, so only one row ends up pressed. For example, pressing row
            // 2 after row 0 sets row 0 to false and row 2 to true, and each setter raises
            // ShowActive.
            foreach (var v in MyAlertCollection)
            {
                if (v == vit)
                {
                    v.IsMouseDown = true;
                }
                else
                {
                    v.IsMouseDown = false;
                }
            }
        }

        /// <summary>
        /// 滑鼠放開
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RootGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Grid gd = sender as Grid;
            if (gd == null)
            {
                return;
            }

            AlertViewItem vit = gd.Tag as AlertViewItem;
            if (vit == null)
            {
                return;
            }

            // A row without a suggestion opens nothing on release, but it stays pressed from
            // mouse-down.
            if (string.IsNullOrEmpty(vit.Suggestion))
            {
                return;
            }

            // The grid is made visible at opacity 0 so AniShow can fade it in from transparent.
            // FindResource throws if the key is missing, so the null check only covers a resource
            // that is not a Storyboard.
            SuggestionGrid.Visibility = System.Windows.Visibility.Visible;
            SuggestionGrid.Opacity = 0;
            tbSuggestion.Text = vit.Suggestion;
            Storyboard sb = this.FindResource("AniShow") as Storyboard;
            if (sb != null)
            {
                sb.Begin();
            }
        }

        /// <summary>
        /// 隱藏動畫結束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Storyboard_Completed(object sender, EventArgs e)
        {
            // A Visible element at opacity 0 still takes part in layout and hit testing, so
            // collapsing it stops the transparent grid from catching clicks.
            SuggestionGrid.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// 關閉
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // The grid stays visible while this runs and is only collapsed by the completion
            // handler.
            Storyboard sb = this.FindResource("AniHide") as Storyboard;
            if (sb != null)
            {
                sb.Begin();
            }
        }
    }

    /// <summary>
    /// 警報產生的訊息
    /// </summary>
    public class AlertViewItem : NotifyBase
    {
        private bool m_bMouseDown = false;
        /// <summary>
        /// Every display property reads this event on each get, so no value is cached in the
        /// wrapper.
        /// </summary>
        private valderen.Dravonix.Alarm2EventItem m_info;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="info"></param>
        public AlertViewItem(valderen.Dravonix.Alarm2EventItem info)
        {
            m_info = info;
        }

        /// <summary>
        /// 警報代碼
        /// </summary>
        public String Title
        {
            get {
                // The title is looked up on every get, which is why raising Title after a language
                // change shows the new text.
                return TranslateUtil.GetAlarmTitle(m_info.AlertType);
            }
        }

        /// <summary>
        /// 此項目本身
        /// </summary>
        public AlertViewItem ObjLink
        {
            // Returns the item itself, so a binding can hand the whole row object to an element.
            get { return this; }
        }

        /// <summary>
        /// 警報的icon依據不同警報有不同顏色
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage AlertIcon
        {
            get {
                return ResourceManager.Instance.GetImage(m_info.AlertType);
            }
        }

        /// <summary>
        /// 滑鼠是否按下的把柄
        /// </summary>
        public bool IsMouseDown
        {
            set { 
                // Only ShowActive is notified here; bindings on IsMouseDown itself are not
                // refreshed by this setter.
                m_bMouseDown = value;
                OnPropertyChanged("ShowActive");
            }
            get { return m_bMouseDown; }
        }

        /// <summary>
        /// 當滑鼠按下時，產生邊框
        /// </summary>
        public System.Windows.Visibility ShowActive
        {
            get {
                // Hidden, unlike Collapsed, keeps the border's layout space, so rows do not shift
                // when one is pressed.
                return m_bMouseDown ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// 顯示時間
        /// </summary>
        public String DisplayTime
        {
            get
            {
                DateTime time = m_info.LogTime;
                // ToLocalTime treats a Utc or Unspecified time as UTC and leaves a Local one
                // unchanged; ToString then formats with the current thread culture.
                time = time.ToLocalTime();
                return time.ToString();
           }
        }

        /// <summary>
        /// 觸發此次警報的來源
        /// </summary>
        public String Source
        {
            get {
                return m_info.Name;
            }
        }

        public String Suggestion
        {
            get {
                return m_info.NotifyMessage;
            }
        }

        /// <summary>
        /// 更新語系
        /// </summary>
        public void RefreshLanguage()
        {
            OnPropertyChanged("Title");
            OnPropertyChanged("DisplayTime");
        }

        /// <summary>
        /// 是否為提醒狀態的警報
        /// </summary>
        public System.Windows.Visibility EventTracking
        {
            get 
            {
                // Only ALARM_REMIND shows the marker; every other status gives Hidden.
                if (m_info.Status == valderen.Dravonix.AlarmEventStatus.ALARM_REMIND)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Hidden;
                }
            }
        }
    }
}
