/*
 * Converts booleans to Visibility for bindings. True gives Visible, while false, null, a nullable
 * without a value and any value that is not a bool give Collapsed. ConvertBack returns false for
 * Hidden and Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PETheme.DataTemplates
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible = false;

            if (value == null)
                return Visibility.Collapsed;

            if (value is bool) visible = (bool) value;
            if (value is bool?) if (((bool?) value).HasValue) visible = ((bool?) value).Value;

            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Visible;
            // Because visibility starts as Visible, null or any input that is not a Visibility converts
            // back to true.
            if (value != null && value is Visibility) visibility = (Visibility) value;

            return visibility == Visibility.Visible;
        }
    }
}
