/*
 * Upper-cases string values using the current culture's casing rules. Non-string values, including
 * null, pass through unchanged, and ConvertBack returns its input as given.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace PETheme.Controls
{
    /// <summary>
    /// Upper-cases a string (for the small group-header captions).
    /// </summary>
    public class UpperCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string text = value as string;

            return text != null ? text.ToUpper(System.Globalization.CultureInfo.CurrentCulture) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
