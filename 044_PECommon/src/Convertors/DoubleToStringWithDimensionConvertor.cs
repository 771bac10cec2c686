/*
 * Shows a price-style number followed by the unit given as ConverterParameter, e.g. "12.50 ч.ч.".
 */
using System;
using System.Globalization;
using PECommon.Converters;

namespace PECommon.Convertors
{
    public class DoubleToStringWithDimensionConvertor : DoubleToStringConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = (string)base.Convert(value, targetType, parameter, culture);
            if (text.Length == 0 || parameter == null)
                return text;

            return text + " " + parameter;
        }
    }
}
