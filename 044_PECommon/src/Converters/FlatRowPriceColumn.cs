/*
 * The bindings of the unit price column: the price with profit of every row is shown, and only a
 * flat row (a row without analysis) lets it be typed in; the other rows compute it.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PEModel;

namespace PECommon.Converters
{
    public static class FlatRowPriceColumn
    {
        public static Binding PriceBinding()
        {
            return new Binding(nameof(RowBase.UnitPriceWithProfitRate)) { Converter = new DoubleToStringConverter(), Mode = BindingMode.TwoWay };
        }

        /// <summary>True (read-only) for every row that is not a FlatRowModel.</summary>
        public static Binding ReadOnlyBinding()
        {
            return new Binding { Converter = new NotFlatRowConverter(), Mode = BindingMode.OneWay };
        }

        private class NotFlatRowConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return !(value is FlatRowModel);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
