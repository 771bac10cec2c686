using EldaDor;

using SysaRio;












using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;




namespace EldaDorView
{
    /// <summary>One grouping choice of the data panel: its caption and its levels, outermost first.</summary>
    public sealed class DataGroupOptionModel
    {
        public DataGroupOptionModel(string displayName, params DataGroupLevel[] levels)
        {
            DisplayName = displayName;
            Levels = levels;
        }

        public string DisplayName { get; private set; }

        public IList<DataGroupLevel> Levels { get; private set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// Turns a group key (page number, subject, type, unit, diameter, shape) into its header text
    /// through the view model's DescribeGroupKey.
    /// </summary>
    public sealed class DataGroupKeyConverter : IValueConverter
    {
        private readonly QuantitiesViewModel _viewModel;
        private readonly DataGroupLevel _level;

        public DataGroupKeyConverter(QuantitiesViewModel viewModel, DataGroupLevel level)
        {
            _viewModel = viewModel;
            _level = level;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _viewModel.DescribeGroupKey(_level, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Subtotal text of a group header through QuantitiesViewModel.DescribeSubtotal. The second
    /// value, the view model's SubtotalVersion, only makes the header re-read after a rebuild.
    /// </summary>
    public sealed class DataGroupSubtotalConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            CollectionViewGroup group = values != null && values.Length > 0 ? values[0] as CollectionViewGroup : null;
            return group == null ? string.Empty : QuantitiesViewModel.DescribeSubtotal(group);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>Shows an enum value by its Description text (QuantitiesText.Describe).</summary>
    public sealed class DescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Enum member = value as Enum;
            return member == null ? string.Empty : QuantitiesText.Describe(member);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
