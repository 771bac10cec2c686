/*
 * Converts a string key into the help page declaration registered for it, so XAML bindings can
 * turn a key into tooltip content; non-string values give null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PEHelp
{
    public class TooltipViewModelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string s))
            {
                return null;
            }
            return HelpService.GetPageDeclaration(s);
        }

        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
