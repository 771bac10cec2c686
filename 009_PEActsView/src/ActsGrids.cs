/*
 * Builds the data grids used to edit act sections, along with their text columns. Create returns a
 * grid with manual columns, full-row extended selection and no sorting or column reordering.
 * TextColumn returns a column bound two-way to a property path, with wrapping styles for both
 * display and editing.
 */
using PETheme.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PEActsView
{
    using PEActs;

    /// <summary>Създава таблиците за редактиране на секциите на акта.</summary>
    internal static class ActsGrids
    {
        public static PEDataGrid Create(bool canDeleteRows)
        {
            // Adding rows is always allowed, and only deletion depends on the caller. Sorting
            // stays off, so rows appear in the bound collection's order. MinRowHeight keeps
            // single-line rows the same height as the 30-unit editor plus its margins.
            PEDataGrid grid = new PEDataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = true,
                CanUserDeleteRows = canDeleteRows,
                CanUserReorderColumns = false,
                CanUserSortColumns = false,
                CanUserResizeRows = false,
                SelectionMode = DataGridSelectionMode.Extended,
                SelectionUnit = DataGridSelectionUnit.FullRow,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                MinRowHeight = 36
            };
            Ui.SetCornerRadius(grid, new CornerRadius(10));
            return grid;
        }

        /// <summary>Текстова колона с пренасяне на редовете; при multiline редакторът приема и нови редове.</summary>
        public static DataGridTextColumn TextColumn(string header, string path, DataGridLength width, bool multiline)
        {
            // New styles are built on every call, so columns never share style instances.
            Style textStyle = new Style(typeof(TextBlock));
            textStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
            textStyle.Setters.Add(new Setter(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center));
            textStyle.Setters.Add(new Setter(TextBlock.MarginProperty, new Thickness(10, 8, 10, 8)));
            Style editStyle = new Style(typeof(TextBox));
            editStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
            // With AcceptsReturn set, the editor takes Enter as a new line instead of letting the
            // grid commit the row; single-line columns leave Enter to the grid.
            editStyle.Setters.Add(new Setter(TextBox.AcceptsReturnProperty, multiline));
            editStyle.Setters.Add(new Setter(TextBox.VerticalAlignmentProperty, VerticalAlignment.Center));
            editStyle.Setters.Add(new Setter(TextBox.MarginProperty, new Thickness(3, 2, 3, 2)));
            editStyle.Setters.Add(new Setter(TextBox.PaddingProperty, new Thickness(6, 4, 6, 4)));
            editStyle.Setters.Add(new Setter(TextBox.MinHeightProperty, 30d));
            // The binding writes back to the source only when the cell editor loses focus, not on
            // every keystroke. MinWidth keeps narrow columns readable.
            return new DataGridTextColumn
            {
                Header = header,
                Binding = new Binding(path)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                },
                Width = width,
                MinWidth = 56,
                ElementStyle = textStyle,
                EditingElementStyle = editStyle
            };
        }
    }
}
