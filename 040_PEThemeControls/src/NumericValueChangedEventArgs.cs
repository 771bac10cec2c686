/*
 * Data of NumericUpDown.ValueChanged: the value before and after the change; either may be null.
 */
using System.Windows;

namespace PETheme.Controls
{
    public class NumericValueChangedEventArgs : RoutedEventArgs
    {
        public NumericValueChangedEventArgs(RoutedEvent routedEvent, double? oldValue, double? newValue)
            : base(routedEvent)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public double? OldValue { get; private set; }

        public double? NewValue { get; private set; }
    }
}
