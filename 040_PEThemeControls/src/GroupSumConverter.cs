/*
 * Totals one numeric property over a group's items and returns the sum formatted with two decimals
 * in the binding's culture.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace PETheme.Controls
{
    /// <summary>
    /// Sums a named numeric property across a group's items — parameter is the property name to sum, value the
    /// collection of items in the group.
    /// </summary>
    public class GroupSumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Collections.IEnumerable items = value as System.Collections.IEnumerable;
            string propertyName = parameter as string;

            // Without a sequence or a property name, the result is an empty string rather than
            // 0.00.
            if (items == null || string.IsNullOrEmpty(propertyName))
                return string.Empty;

            double total = 0;

            // Null items, items lacking the property, and values that are not double, decimal or
            // int are skipped. E.g. 1.5 (double), 2 (int) and 0.25m (decimal) total 3.75.
            foreach (object item in items)
            {
                if (item == null)
                    continue;

                // The lookup uses each item's runtime type, so items of different types each
                // resolve their own property.
                PropertyInfo property = item.GetType().GetProperty(propertyName);
                object number = property != null ? property.GetValue(item, null) : null;

                if (number is double)
                    total += (double)number;
                else if (number is decimal)
                    total += (double)(decimal)number;
                else if (number is int)
                    total += (int)number;
            }

            // "N2" adds group separators and two decimals, e.g. 1234.5 becomes "1,234.50" in
            // en-US.
            return total.ToString("N2", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
