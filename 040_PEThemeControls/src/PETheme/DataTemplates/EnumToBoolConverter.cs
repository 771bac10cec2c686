/*
 * Binds a radio button to one value of an enum: the button is checked when the bound value equals
 * the ConverterParameter, and checking it writes that parameter back. Unchecking writes nothing.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PETheme.DataTemplates
{
    public class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? parameter : Binding.DoNothing;
        }
    }
}
