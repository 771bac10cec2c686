/*
 * The result panels of the analysis drawer: the selected row's unit results, total results and
 * time results, each a small read-only table shown while its View tab toggle is on
 * (ViewStateViewModel.IsUnitResultExpanded, IsTotalResultExpanded, IsTimeResultExpanded). Bound
 * through the window's MainViewModel, like AnalysisPanelView that holds it.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using PEModel;

namespace PEAnalysisPanel
{
    public partial class ResultPanelsView : UserControl
    {
        public ResultPanelsView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Takes the selected row and one of its results; the result is there only so that every
    /// recalculation of the row (RaiseResults) builds new UnitTypeResults.
    /// </summary>
    public class UnitTypeResultsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return new UnitTypeResults(values[0] as RowBase);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
