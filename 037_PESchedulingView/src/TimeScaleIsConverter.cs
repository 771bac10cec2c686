/*
 * Drives radio buttons: the button is checked when the bound value equals its parameter. A checked
 * button writes its parameter back, while unchecking leaves the source untouched.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PESchedulingView
{
    public class TimeScaleIsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Object.Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Object.Equals(value, true) ? parameter : System.Windows.Data.Binding.DoNothing;
        }
    }
}
