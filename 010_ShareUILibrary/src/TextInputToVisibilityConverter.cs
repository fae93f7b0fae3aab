using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace ShareUILibrary
{
    /// <summary>
    /// values[0] is the mouse-over flag and values[1] whether there is text. The hint is hidden
    /// when there is text or the mouse is away, and shown when either value is not a bool.
    /// </summary>
    public class TextInputToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Always test MultiValueConverter inputs for non-null
            // (to avoid crash bugs for views in the designer)
            if (values[0] is bool && values[1] is bool)
            {
                bool bMouseAway = !(bool)values[0];
                bool hasText = (bool)values[1];

                if (hasText || bMouseAway)
                {
                    return Visibility.Collapsed;
                    // Hide the watermark
                }
            }
            return Visibility.Visible;
            // Show the watermark
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
        System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }      
}
