// Stand-in for Xceed.Wpf.Toolkit.DateTimePicker (Xceed Extended WPF Toolkit, not served).
// Only the members ManagerAP uses: a plain text box that shows Value in FormatString and
// CultureInfo, and takes a typed date back as Value when it loses focus. No calendar drop-down.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : TextBox
    {
        //---------------------------------------------------------------------------------------
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(DateTimePicker));

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        //---------------------------------------------------------------------------------------
        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public DateTimeFormat Format { get; set; }

        /// <summary>
        /// .NET date format of the text; null shows the general format.
        /// </summary>
        public string FormatString { get; set; }

        /// <summary>
        /// Culture of the text; null uses the current culture.
        /// </summary>
        public CultureInfo CultureInfo { get; set; }

        //---------------------------------------------------------------------------------------
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimePicker picker = (DateTimePicker)d;
            picker.ShowValue();
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private void ShowValue()
        {
            CultureInfo culture = CultureInfo ?? CultureInfo.CurrentCulture;
            Text = Value.HasValue ? Value.Value.ToString(FormatString, culture) : string.Empty;
        }

        /// <summary>
        /// Text that is no date leaves Value as it was and shows it again.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            CultureInfo culture = CultureInfo ?? CultureInfo.CurrentCulture;
            DateTime typed;
            if (DateTime.TryParse(Text, culture, DateTimeStyles.None, out typed))
            {
                Value = typed;
            }
            ShowValue();
        }
    }
}
