/*
 * Show a number in a grid cell with a fixed count of decimals and read typed text back. Text that
 * is not a number leaves the value as it was. Prices use the program's rounding digits, quantities
 * the quantity digits and norms four digits.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PECore;

namespace PECommon.Converters
{
    public abstract class DoubleFormatConverter : IValueConverter
    {
        protected abstract int Decimals { get; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-numeric value shows as an empty cell.
            if (!(value is double))
                return string.Empty;

            return ((double)value).ToString("N" + Decimals, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // "1 500,33", "1,500.33" and "2,5" are all read; anything else keeps the old value.
            double result;
            if (ParsingHelper.TryParseNumber(value as string, out result))
                return result;

            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>Цени - с броя знаци след запетаята от настройките за закръгляне.</summary>
    public class DoubleToStringConverter : DoubleFormatConverter
    {
        protected override int Decimals { get { return MathHelper.RoundingIndex; } }
    }

    /// <summary>Норми - с четири знака след запетаята.</summary>
    public class Double4ToStringConverter : DoubleFormatConverter
    {
        protected override int Decimals { get { return 4; } }
    }

    /// <summary>Количества - с броя знаци за закръгляне на количества.</summary>
    public class DoubleQuantityToStringConverter : DoubleFormatConverter
    {
        protected override int Decimals { get { return MathHelper.QuantityRoundingIndex; } }
    }
}
