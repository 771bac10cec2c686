/*
 * Picks display text from several bound values in priority order, returning the first value that
 * is a string with at least one character.
 */
using System;
using System.Windows.Data;

namespace PETheme.Controls
{
    /// <summary>
    /// Returns the first non-empty string of the bound values (or an empty string).
    /// </summary>
    public class FirstTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null)
            {
                foreach (object value in values)
                {
                    // Non-string values such as numbers or unset values are skipped, not
                    // converted. E.g. {null, "", "Draft"} gives "Draft", and a list with no usable
                    // text gives an empty string.
                    string text = value as string;
                    if (!string.IsNullOrEmpty(text))
                        return text;
                }
            }

            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
