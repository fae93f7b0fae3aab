// Stand-in for Xceed.Wpf.Toolkit.SplitButton (Xceed Extended WPF Toolkit, not served).
// Only the members ManagerAP uses: a button (Click) whose DropDownContent is shown in a popup
// below it while IsOpen. The stand-in has no arrow part: a right click opens the drop-down.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class SplitButton : Button
    {
        //---------------------------------------------------------------------------------------
        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
            "DropDownContent", typeof(object), typeof(SplitButton), new PropertyMetadata(null, OnDropDownContentChanged));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(SplitButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        private readonly Popup m_dropDown = new Popup();

        public SplitButton()
        {
            m_dropDown.PlacementTarget = this;
            m_dropDown.Placement = PlacementMode.Bottom;
            m_dropDown.StaysOpen = false;
            m_dropDown.Closed += (s, e) => IsOpen = false;
        }

        //---------------------------------------------------------------------------------------
        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        //---------------------------------------------------------------------------------------
        private static void OnDropDownContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SplitButton)d).m_dropDown.Child = e.NewValue as UIElement;
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SplitButton)d).m_dropDown.IsOpen = (bool)e.NewValue;
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            IsOpen = true;
            e.Handled = true;
        }
    }
}
