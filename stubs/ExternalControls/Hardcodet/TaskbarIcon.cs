// Stand-in for Hardcodet.Wpf.TaskbarNotification.TaskbarIcon (Hardcodet WPF NotifyIcon, not served).
// Only the members ClientAP calls. No tray icon is drawn: a custom balloon is shown in a plain WPF
// Popup until CloseBalloon closes it; TrayPopup and ContextMenu are only kept.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Raised on a balloon when CloseBalloon closes it.
        /// </summary>
        public static readonly RoutedEvent BalloonClosingEvent = EventManager.RegisterRoutedEvent(
            "BalloonClosing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        /// <summary>
        /// Set on a balloon while it is shown, so the balloon can find the icon that shows it.
        /// </summary>
        public static readonly DependencyProperty ParentTaskbarIconProperty = DependencyProperty.RegisterAttached(
            "ParentTaskbarIcon", typeof(TaskbarIcon), typeof(TaskbarIcon), new PropertyMetadata(null));

        private Popup m_balloonPopup;

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Popup shown from the tray icon; kept only (no tray icon here).
        /// </summary>
        public UIElement TrayPopup { get; set; }

        //---------------------------------------------------------------------------------------
        public static void AddBalloonClosingHandler(DependencyObject element, RoutedEventHandler handler)
        {
            UIElement ui = element as UIElement;
            if (ui != null)
            {
                ui.AddHandler(BalloonClosingEvent, handler);
            }
        }

        public static TaskbarIcon GetParentTaskbarIcon(DependencyObject element)
        {
            return (TaskbarIcon)element.GetValue(ParentTaskbarIconProperty);
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Closes a balloon already shown, then shows this one. The balloon stays until
        /// CloseBalloon (the callers pass no timeout).
        /// </summary>
        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            CloseBalloon();

            balloon.SetValue(ParentTaskbarIconProperty, this);
            m_balloonPopup = new Popup();
            m_balloonPopup.AllowsTransparency = true;
            m_balloonPopup.PopupAnimation = animation;
            m_balloonPopup.Placement = PlacementMode.Mouse;
            m_balloonPopup.StaysOpen = true;
            m_balloonPopup.Child = balloon;
            m_balloonPopup.IsOpen = true;
        }

        /// <summary>
        /// Raises BalloonClosing on the balloon shown, then closes and releases it.
        /// </summary>
        public void CloseBalloon()
        {
            if (m_balloonPopup == null)
            {
                return;
            }

            Popup popup = m_balloonPopup;
            m_balloonPopup = null;
            UIElement balloon = popup.Child;
            if (balloon != null)
            {
                balloon.RaiseEvent(new RoutedEventArgs(BalloonClosingEvent, this));
                balloon.ClearValue(ParentTaskbarIconProperty);
            }
            popup.IsOpen = false;
            popup.Child = null;
        }

        /// <summary>
        /// Balloons here have no close timer, so there is nothing to reset.
        /// </summary>
        public void ResetBalloonCloseTimer()
        {
        }

        //---------------------------------------------------------------------------------------
        public void Dispose()
        {
            CloseBalloon();
            TrayPopup = null;
        }
    }
}
