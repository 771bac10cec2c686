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
}
