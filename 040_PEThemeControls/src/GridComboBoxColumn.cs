/*
 * A column whose value is picked from a list: SelectedValueBinding holds the row's value, and the
 * list item whose SelectedValuePath member equals it is shown through its DisplayMemberPath
 * member. Editing opens a ComboBox over ItemsSource; display cells are rebuilt when ItemsSource is
 * replaced.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace PETheme.Controls
{
    /// <summary>
    /// Handles one value along two separate paths. A display cell turns the row value into text
    /// through DisplayTextConverter, which searches ItemsSource by reflection. An editing cell
    /// passes SelectedValueBinding to a real ComboBox, which does its own lookup. Both paths read
    /// the same SelectedValuePath and DisplayMemberPath, so both show the same item. When
    /// ItemsSource is replaced, the callback notifies the owning grid, which refreshes this
    /// column's cells.
    /// </summary>
    public class GridComboBoxColumn : GridColumn
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(GridComboBoxColumn),
                new FrameworkPropertyMetadata(null, OnItemsSourceChanged));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>Binding of the row's value (a Binding with a path).</summary>
        public BindingBase SelectedValueBinding { get; set; }

        public string SelectedValuePath { get; set; }

        public string DisplayMemberPath { get; set; }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridComboBoxColumn column = (GridComboBoxColumn)d;
            // Before the column joins a grid there are no cells to refresh, so the notice is
            // skipped; cells built later read the list when they are generated.
            if (column.DataGridOwner != null)
                column.NotifyPropertyChanged("ItemsSource");
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            TextBlock text = new TextBlock
            {
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Only a Binding exposes a Path; with any other BindingBase, such as a MultiBinding,
            // the display cell has no text binding.
            Binding valueBinding = SelectedValueBinding as Binding;
            if (valueBinding != null)
            {
                // Copies only the path from SelectedValueBinding and forces OneWay, because the
                // converter cannot convert back; any source or converter on the original binding
                // is not carried over.
                text.SetBinding(TextBlock.TextProperty, new Binding
                {
                    Path = valueBinding.Path,
                    Mode = BindingMode.OneWay,
                    Converter = new DisplayTextConverter(this)
                });
            }

            // cell padding
            text.SetBinding(FrameworkElement.MarginProperty,
                new Binding()
                {
                    Path = new PropertyPath(PEDataGrid.CellPaddingProperty),
                    RelativeSource = RelativeSource.Self
                });

            return text;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // The ComboBox resolves selection and display through its own SelectedValuePath and
            // DisplayMemberPath, so the edit cell never calls DisplayText.
            ComboBox comboBox = new ComboBox
            {
                ItemsSource = ItemsSource,
                SelectedValuePath = SelectedValuePath,
                DisplayMemberPath = DisplayMemberPath
            };

            // With no SelectedValueBinding the combo still opens over the list, but a choice is
            // written nowhere.
            if (SelectedValueBinding != null)
                comboBox.SetBinding(Selector.SelectedValueProperty, SelectedValueBinding);

            return comboBox;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            ComboBox comboBox = editingElement as ComboBox;
            if (comboBox == null)
                return null;

            // Focus moves to the combo so keyboard input reaches it at once; the current selected
            // value is returned as the cell's unedited value.
            comboBox.Focus();
            return comboBox.SelectedValue;
        }

        protected override void RefreshCellContent(FrameworkElement element, string propertyName)
        {
            DataGridCell cell = element as DataGridCell;

            // A new list changes the texts of the display cells, which are rebuilt.
            if (cell != null && !cell.IsEditing && propertyName == "ItemsSource")
            {
                // A new element gets a new binding whose converter runs against the current list;
                // the old TextBlock would not update, because the row value itself did not change.
                cell.Content = GenerateElement(cell, cell.DataContext);
                return;
            }

            // Other property names, and cells being edited, go to the base refresh.
            base.RefreshCellContent(element, propertyName);
        }

        /// <summary>The display member of the list item with the given value, or the value itself when no item matches.</summary>
        private object DisplayText(object value)
        {
            if (ItemsSource != null)
            {
                // Scans the list linearly on every conversion, and the first match wins. Example:
                // with SelectedValuePath "Id", a value of 2 picks the item whose Id is 2 and
                // returns its DisplayMemberPath member. Equals compares boxed values by type, so a
                // long 2 never matches an int 2.
                foreach (object item in ItemsSource)
                {
                    if (item != null && Equals(Member(item, SelectedValuePath), value))
                        return Member(item, DisplayMemberPath);
                }
            }

            // With no list or no match, the raw value is returned, so unmatched values still show
            // as their own text.
            return value;
        }

        private static object Member(object item, string path)
        {
            // An empty path makes the item itself the value or the label, as with a list of plain
            // strings.
            if (string.IsNullOrEmpty(path))
                return item;

            PropertyInfo property = item.GetType().GetProperty(path, BindingFlags.Public | BindingFlags.Instance);
            // A missing property reads as null, and a null row value then equals it.
            return property != null ? property.GetValue(item, null) : null;
        }

        private class DisplayTextConverter : IValueConverter
        {
            private readonly GridComboBoxColumn _column;

            public DisplayTextConverter(GridComboBoxColumn column)
            {
                _column = column;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                object text = _column.DisplayText(value);
                // A null display member becomes an empty string; any other member is formatted
                // with the binding's culture.
                return text != null ? System.Convert.ToString(text, culture) : string.Empty;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The display binding is OneWay, so this conversion is never requested.
                throw new NotSupportedException();
            }
        }
    }
}
