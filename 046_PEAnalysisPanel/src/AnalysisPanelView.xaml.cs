/*
 * The analysis drawer of the main window: the selected row's resources in an editable grid
 * (AnalisysTable), bound through the window's EstimatingModel, and beside it the result panels
 * (ResultPanelsView). The window subscribes to the grid's RowEditEnded and keeps its grouping with
 * GroupDescriptorHelper. While IsFilterEnabled is on (the View tab's Филтър анализ), every
 * IsFilterable column shows a filter box in its header; a resource stays when each filtered
 * column's text contains its filter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PETheme.Controls;

namespace PEAnalysisPanel
{
    public partial class AnalysisPanelView : UserControl
    {
        public static readonly DependencyProperty IsFilterEnabledProperty =
            DependencyProperty.Register("IsFilterEnabled", typeof(bool), typeof(AnalysisPanelView),
                new PropertyMetadata(false, OnIsFilterEnabledChanged));

        private readonly Dictionary<GridColumn, string> _filters = new Dictionary<GridColumn, string>();

        public AnalysisPanelView()
        {
            InitializeComponent();
        }

        public bool IsFilterEnabled
        {
            get { return (bool)GetValue(IsFilterEnabledProperty); }
            set { SetValue(IsFilterEnabledProperty, value); }
        }

        private static void OnIsFilterEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnalysisPanelView view = (AnalysisPanelView)d;
            DataTemplate header = (bool)e.NewValue ? (DataTemplate)view.Resources["FilterHeaderTemplate"] : null;

            foreach (GridColumn column in view.AnalisysTable.Columns.OfType<GridColumn>().Where(c => c.IsFilterable))
                column.HeaderTemplate = header;

            // Switched off, the filters go with their boxes.
            if (header == null)
            {
                view._filters.Clear();
                view.ApplyFilter(null);
            }
        }

        private void FilterBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            GridColumn column = box.Tag as GridColumn;

            if (column == null)
                return;

            _filters[column] = box.Text;
            ApplyFilter(PassesFilters);
        }

        private void ApplyFilter(Predicate<object> filter)
        {
            // The view refuses a new filter while a row is being edited.
            AnalisysTable.CommitEdit(DataGridEditingUnit.Row, true);
            AnalisysTable.Items.Filter = filter;
        }

        private bool PassesFilters(object item)
        {
            foreach (KeyValuePair<GridColumn, string> filter in _filters)
            {
                if (filter.Value.Length > 0 && CellText(filter.Key, item).IndexOf(filter.Value, StringComparison.CurrentCultureIgnoreCase) < 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The cell's value as the cell shows it: GridColumn formats with DataFormatString in the
        /// current culture, a plain binding uses the control's language.
        /// </summary>
        private string CellText(GridColumn column, object item)
        {
            object value = item.GetType().GetProperty(column.BindingPath)?.GetValue(item);
            IFormattable formattable = value as IFormattable;

            if (formattable == null)
                return Convert.ToString(value) ?? string.Empty;

            return column.DataFormatString == null
                ? formattable.ToString(null, Language.GetSpecificCulture())
                : formattable.ToString(column.DataFormatString, CultureInfo.CurrentCulture);
        }
    }
}
