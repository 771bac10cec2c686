/*
 * Defines a data-grid column that builds its own cells. Display cells are a TextBlock bound
 * through DisplayBinding, or a ContentPresenter for CellTemplate; editing cells are a TextBox with
 * its own explicit TwoWay binding, or a presenter for CellEditTemplate. The edit methods find that
 * TextBox, also inside a panel, and push or reload its value through the binding. Display property
 * changes are forwarded to the grid and rebuild non-editing cells in RefreshCellContent. For a
 * TreeGrid's hierarchy column, both cell kinds are wrapped by the tree.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace PETheme.Controls
{
    /// <summary>
    /// A bindable, editable column of <see cref="PEDataGrid"/>:
    /// the cell content is bound via <see cref="DataMemberBinding"/>, display properties
    /// re-apply to open cells as they change.
    /// </summary>
    public class GridColumn : DataGridColumn
    {
        #region Property dependency definitions

        /// <summary>
        /// Changing IsVisible writes DataGridColumn.Visibility. False collapses the column, so it
        /// takes no width; setting Visibility directly does not update IsVisible.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(GridColumn),
                new FrameworkPropertyMetadata(true, OnIsVisibleChanged));

        /// <summary>
        /// Has no change callback, so the value is not passed to cells and does not trigger
        /// RefreshCellContent.
        /// </summary>
        public static readonly DependencyProperty HeaderTextAlignmentProperty =
            DependencyProperty.Register("HeaderTextAlignment", typeof(TextAlignment), typeof(GridColumn),
                new FrameworkPropertyMetadata(TextAlignment.Left));

        /// <summary>
        /// OnDisplayChanged forwards changes of this property and the other display properties to
        /// the owning grid, so existing cells are rebuilt.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(GridColumn),
                new FrameworkPropertyMetadata(TextAlignment.Left, OnDisplayChanged));

        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(GridColumn),
                new FrameworkPropertyMetadata(TextWrapping.NoWrap, OnDisplayChanged));

        /// <summary>
        /// Applied only in display cells, and only when the member binding has no StringFormat of
        /// its own; see DisplayBinding.
        /// </summary>
        public static readonly DependencyProperty DataFormatStringProperty =
            DependencyProperty.Register("DataFormatString", typeof(string), typeof(GridColumn),
                new FrameworkPropertyMetadata(null, OnDisplayChanged));

        /// <summary>
        /// Tooltip shown when the cursor hovers the column's header, e.g. to show a long value in its entirety.
        /// </summary>
        public static readonly DependencyProperty ToolTipProperty =
            DependencyProperty.Register("ToolTip", typeof(object), typeof(GridColumn),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// When set, this template takes over display cells, so TextAlignment, TextWrapping,
        /// IsMonospace and DataFormatString no longer affect them.
        /// </summary>
        public static readonly DependencyProperty CellTemplateProperty =
            DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(GridColumn),
                new FrameworkPropertyMetadata(null, OnDisplayChanged));

        /// <summary>
        /// Optional template for the editing cell (e.g. a combo box or check box); when unset, editing gets a plain <see cref="TextBox"/>.
        /// </summary>
        public static readonly DependencyProperty CellEditTemplateProperty =
            DependencyProperty.Register("CellEditTemplate", typeof(DataTemplate), typeof(GridColumn),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Displays the cell in the fixed-width font (resource "PE.Font.Mono").
        /// </summary>
        public static readonly DependencyProperty IsMonospaceProperty =
            DependencyProperty.Register("IsMonospace", typeof(bool), typeof(GridColumn),
                new FrameworkPropertyMetadata(false, OnDisplayChanged));

        #endregion

        #region Public properties

        public string UniqueName { get; set; }

        public string ColumnGroupName { get; set; }

        public BindingBase IsReadOnlyBinding { get; set; }

        public bool IsFilterable { get; set; }

        public BindingBase DataMemberBinding
        {
            get { return _dataMemberBinding; }
            set
            {
                _dataMemberBinding = value;

                // the binding path doubles as the sort path when sorting wasn't set explicitly
                Binding asBinding = value as Binding;
                // The path is copied only while SortMemberPath is empty, so a sort path set
                // earlier wins. E.g. a binding on "Customer.Name" sets SortMemberPath to
                // "Customer.Name", and setting SortMemberPath afterwards replaces it.
                if (string.IsNullOrEmpty(SortMemberPath) && asBinding != null && asBinding.Path != null)
                    SortMemberPath = asBinding.Path.Path;

                // Before the column belongs to a grid there are no cells to refresh, so the
                // notification is skipped; cells created later read the new binding.
                if (DataGridOwner != null)
                    NotifyPropertyChanged("DataMemberBinding");
            }
        }
        private BindingBase _dataMemberBinding;

        /// <summary>
        /// Controls the column's visibility (mapped onto <see cref="DataGridColumn.Visibility" />).
        /// </summary>
        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>
        /// Defines the content alignment of the header cell.
        /// </summary>
        public TextAlignment HeaderTextAlignment
        {
            get { return (TextAlignment)GetValue(HeaderTextAlignmentProperty); }
            set { SetValue(HeaderTextAlignmentProperty, value); }
        }

        /// <summary>
        /// Defines the content alignment of the cell.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        /// <summary>
        /// Specifies whether the text content is presented wrapped to fit into the line space.
        /// </summary>
        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        /// <summary>
        /// Format string for values displayed as cell content (not used when editing;
        /// applied only if the cell content is a plain <see cref="TextBlock"/>).
        /// </summary>
        public string DataFormatString
        {
            get { return (string)GetValue(DataFormatStringProperty); }
            set { SetValue(DataFormatStringProperty, value); }
        }

        /// <summary>
        /// Tooltip shown when the cursor hovers the column's header, e.g. to show a long value in its entirety.
        /// </summary>
        public object ToolTip
        {
            get { return GetValue(ToolTipProperty); }
            set { SetValue(ToolTipProperty, value); }
        }

        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)GetValue(CellTemplateProperty); }
            set { SetValue(CellTemplateProperty, value); }
        }

        public DataTemplate CellEditTemplate
        {
            get { return (DataTemplate)GetValue(CellEditTemplateProperty); }
            set { SetValue(CellEditTemplateProperty, value); }
        }

        public bool IsMonospace
        {
            get { return (bool)GetValue(IsMonospaceProperty); }
            set { SetValue(IsMonospaceProperty, value); }
        }

        /// <summary>
        /// The binding's source property path, or <c>null</c> when <see cref="DataMemberBinding" />
        /// is no <see cref="Binding" /> with a path.
        /// </summary>
        public string BindingPath
        {
            get
            {
                Binding asBinding = DataMemberBinding as Binding;

                // A MultiBinding, a PriorityBinding, a null binding or a Binding without Path
                // yields null.
                return asBinding != null && asBinding.Path != null ? asBinding.Path.Path : null;
            }
        }

        /// <summary>
        /// The dictionary is static, so its entries are shared by all columns and never removed.
        /// Every read and write happens under a lock on the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, bool> _readOnlyPaths = new Dictionary<string, bool>(StringComparer.Ordinal);

        /// <summary>
        /// Determines whether the bound source property of the row's item has no public setter
        /// (results are cached per item type and path).
        /// </summary>
        public bool IsBoundToReadOnlyProperty(object item)
        {
            string path = BindingPath;

            // These cases report false: no item, an edit template, no path, the whole item ("."),
            // and paths containing '[' or '(' such as indexers or attached properties.
            if (item == null || CellEditTemplate != null || string.IsNullOrEmpty(path) || path == "." || path.IndexOfAny(new char[] { '[', '(' }) >= 0)
                return false;

            // E.g. an item of type Ns.Order bound to "Customer.Name" gives the key
            // "Ns.Order|Customer.Name", so columns on the same type and path share one entry.
            string key = item.GetType().FullName + "|" + path;

            lock (_readOnlyPaths)
            {
                bool cachedResult;
                // The lock is released between lookup and store, so two threads may compute the
                // same key; both compute the same answer, and the later write overwrites the
                // earlier one.
                if (_readOnlyPaths.TryGetValue(key, out cachedResult))
                    return cachedResult;
            }

            // no setter at the last path segment means the property is read-only
            bool isReadOnly = false;
            Type type = item.GetType();
            // Each segment is looked up as a public instance property on the declared type reached
            // so far, not on runtime values. E.g. "Customer.Name" finds Customer on the item type,
            // then Name on Customer's property type; a Name without a public setter gives true.
            string[] segments = path.Split(new char[] { '.' });

            for (int i = 0; i < segments.Length; i++)
            {
                PropertyInfo property = type.GetProperty(segments[i], BindingFlags.Public | BindingFlags.Instance);

                // An unresolved segment leaves the result false, and that false is cached like any
                // other result.
                if (property == null)
                    break; // attached or unknown members aren't resolvable through reflection

                if (i == segments.Length - 1)
                {
                    // GetSetMethod() returns only a public setter, so a private or internal set
                    // accessor counts as read-only.
                    isReadOnly = property.GetSetMethod() == null;
                    break;
                }

                type = property.PropertyType;
            }

            lock (_readOnlyPaths)
            {
                _readOnlyPaths[key] = isReadOnly;
            }

            return isReadOnly;
        }

        /// <summary>
        /// Non-Binding members such as a MultiBinding are returned as they are. So is a Binding
        /// when editing, or when it needs no format and its mode is neither Default nor
        /// OneWayToSource.
        /// </summary>
        protected BindingBase DisplayBinding(bool forEditing)
        {
            if (!(DataMemberBinding is Binding))
                return DataMemberBinding;

            Binding original = (Binding)DataMemberBinding;

            // Mode Default or OneWayToSource forces the OneWay copy, so the TextBlock reads from
            // the source and never writes to it.
            bool isSourceBinding = original.Mode == BindingMode.Default || original.Mode == BindingMode.OneWayToSource;
            // The column's format is used only if the binding sets no StringFormat. E.g.
            // DataFormatString "N2" shows 1234.5 as "1,234.50" under en-US. When the binding has
            // no ConverterCulture, the copy formats with the current culture.
            bool hasFormatString = !string.IsNullOrEmpty(DataFormatString) && original.StringFormat == null;

            // E.g. a TwoWay binding with no format returns the original, while the same binding
            // with DataFormatString set gets the copy.
            if (forEditing || (!hasFormatString && !isSourceBinding))
                return original;

            // values are retrieved via OneWay display binding
            Binding displayBinding = new Binding()
            {
                Path = original.Path,
                Mode = BindingMode.OneWay,
                Converter = original.Converter,
                ConverterParameter = original.ConverterParameter,
                ConverterCulture = original.ConverterCulture ?? (hasFormatString ? System.Globalization.CultureInfo.CurrentCulture : null),
                StringFormat = hasFormatString ? DataFormatString : original.StringFormat,
                TargetNullValue = original.TargetNullValue,
                FallbackValue = original.FallbackValue
            };

            // Only the source kind the original set is copied, because a Binding accepts just one
            // of Source, RelativeSource and ElementName.
            if (original.Source != null)
                displayBinding.Source = original.Source;

            if (original.RelativeSource != null)
                displayBinding.RelativeSource = original.RelativeSource;

            if (original.ElementName != null)
                displayBinding.ElementName = original.ElementName;

            return displayBinding;
        }

        #endregion

        #region Event handler definitions for property elements

        private static void OnIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataGridColumn)d).Visibility = ((bool)e.NewValue) ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void OnDisplayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridColumn column = (GridColumn)d;

            // Before the column is attached to a grid, changes are only stored. The name passed on
            // is the dependency property name, which IsDisplayProperty matches.
            if (column.DataGridOwner != null)
                column.NotifyPropertyChanged(e.Property.Name);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Called for each display cell. The bindings read the row item through the inherited
        /// DataContext; dataItem is used only for the tree wrap.
        /// </summary>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element;

            if (CellTemplate != null)
            {
                element = new ContentPresenter()
                {
                    ContentTemplate = CellTemplate,
                    VerticalAlignment = VerticalAlignment.Center
                };

                // An empty Binding passes the whole row item to the template.
                element.SetBinding(ContentPresenter.ContentProperty, new Binding());
            }
            else
            {
                // Non-wrapping text is trimmed with an ellipsis; wrapping text is never trimmed.
                TextBlock textBlock = new TextBlock()
                {
                    TextAlignment = TextAlignment,
                    TextWrapping = TextWrapping,
                    TextTrimming = TextWrapping == TextWrapping.NoWrap ? TextTrimming.CharacterEllipsis : TextTrimming.None,
                    VerticalAlignment = VerticalAlignment.Center
                };

                if (IsMonospace)
                {
                    textBlock.SetResourceReference(TextBlock.FontFamilyProperty, "PE.Font.Mono");
                    textBlock.FontSize = 12.5; // ~10pt
                }

                // Returns null when DataMemberBinding is unset, which leaves the text empty.
                BindingBase textBinding = DisplayBinding(false);

                if (textBinding != null)
                    textBlock.SetBinding(TextBlock.TextProperty, textBinding);

                element = textBlock;
            }

            // cell padding
            element.SetBinding(FrameworkElement.MarginProperty,
                new Binding()
                {
                    Path = new PropertyPath(PEDataGrid.CellPaddingProperty),
                    RelativeSource = RelativeSource.Self
                });

            // the hierarchy column of a tree grid wraps the cell content
            TreeGrid tree = DataGridOwner as TreeGrid;
            // For the hierarchy column, the element returned by the tree becomes the cell content
            // in place of the TextBlock or presenter.
            if (tree != null && tree.IsHierarchyColumn(this))
                return tree.WrapHierarchyCell(element, dataItem);

            return element;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // A CellEditTemplate presenter gets the row item as its content. Unlike the TextBox,
            // it gets no padding margin and no tree wrapping.
            if (CellEditTemplate != null)
            {
                ContentPresenter presenter = new ContentPresenter() { ContentTemplate = CellEditTemplate };
                presenter.SetBinding(ContentPresenter.ContentProperty, new Binding());

                return presenter;
            }

            // The editor is flat text with no border, padding or background. Any wrapping other
            // than NoWrap becomes Wrap, and Return is not accepted, so Enter is left to the grid.
            TextBox editor = new TextBox()
            {
                TextAlignment = TextAlignment,
                TextWrapping = TextWrapping == TextWrapping.NoWrap ? TextWrapping.NoWrap : TextWrapping.Wrap,
                AcceptsReturn = false,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
                Background = Brushes.Transparent,
                VerticalContentAlignment = VerticalAlignment.Center,
                MinHeight = 0
            };

            // cell padding
            editor.SetBinding(FrameworkElement.MarginProperty,
                new Binding()
                {
                    Path = new PropertyPath(PEDataGrid.CellPaddingProperty),
                    RelativeSource = RelativeSource.Self
                });

            // When DataMemberBinding is not a Binding, the TextBox gets no text binding and
            // CommitCellEdit falls back to the base behavior.
            Binding memberBinding = DataMemberBinding as Binding;

            // With an Explicit trigger, typing never writes to the item; only UpdateSource in
            // CommitCellEdit does. StringFormat and DataFormatString are not copied, so the editor
            // shows the unformatted converted value.
            if (memberBinding != null)
            {
                // the editor gets its own TwoWay binding, committed explicitly
                Binding editBinding = new Binding()
                {
                    Path = memberBinding.Path,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                    Converter = memberBinding.Converter,
                    ConverterParameter = memberBinding.ConverterParameter,
                    ConverterCulture = memberBinding.ConverterCulture,
                    ValidatesOnDataErrors = memberBinding.ValidatesOnDataErrors,
                    ValidatesOnExceptions = memberBinding.ValidatesOnExceptions
                };

                editor.SetBinding(TextBox.TextProperty, editBinding);
            }

            // the hierarchy column of a tree grid wraps the editor too
            TreeGrid tree = DataGridOwner as TreeGrid;
            if (tree != null && tree.IsHierarchyColumn(this))
                return tree.WrapHierarchyCell(editor, dataItem);

            return editor;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            // With a CellEditTemplate the element is a ContentPresenter, so no TextBox is found
            // and null is returned.
            TextBox editor = FindEditor(editingElement);

            if (editor == null)
                return null;

            editor.Focus();

            // The text is captured before any replacement; the grid passes it back to
            // CancelCellEdit as uneditedValue.
            string oldValue = editor.Text;

            // editing entered via text input replaces the cell content (cursor at the end)
            if (editingEventArgs is TextCompositionEventArgs)
            {
                // The typed characters replace the cell text: typing "7" into a cell showing "42"
                // starts editing with "7" and the caret after it. Entering edit mode any other way
                // selects all the text instead.
                editor.Text = ((TextCompositionEventArgs)editingEventArgs).Text;
                editor.CaretIndex = editor.Text.Length;
            }
            else
            {
                editor.SelectAll();
            }

            return oldValue;
        }

        protected override bool CommitCellEdit(FrameworkElement editingElement)
        {
            TextBox editor = FindEditor(editingElement);

            if (editor != null)
            {
                BindingExpression bindingExpression = editor.GetBindingExpression(TextBox.TextProperty);

                if (bindingExpression != null)
                {
                    // Writes the text through the converter into the item. If HasError is true
                    // after a conversion or validation failure, false is returned and the commit
                    // does not complete.
                    bindingExpression.UpdateSource();

                    // a failed conversion must abort commit
                    return !bindingExpression.HasError;
                }
            }

            // Without a bound TextBox, for an edit template or a non-Binding member, the base
            // commit logic decides.
            return base.CommitCellEdit(editingElement);
        }

        protected override void CancelCellEdit(FrameworkElement editingElement, object uneditedValue)
        {
            TextBox editor = FindEditor(editingElement);

            if (editor != null)
            {
                BindingExpression bindingExpression = editor.GetBindingExpression(TextBox.TextProperty);

                // The explicit binding has not written to the source, so reloading the target puts
                // the item's current value back into the TextBox.
                if (bindingExpression != null)
                    bindingExpression.UpdateTarget();  // rather than restoring uneditedValue
            }
        }

        /// <summary>
        /// Searches only one level deep: the element itself, or the direct children of a Panel,
        /// where the first TextBox child wins.
        /// </summary>
        private static TextBox FindEditor(FrameworkElement element)
        {
            TextBox editor = element as TextBox;

            if (editor != null)
                return editor;

            Panel panel = element as Panel;

            if (panel != null)
            {
                foreach (object child in panel.Children)
                {
                    editor = child as TextBox;

                    if (editor != null)
                        return editor;
                }
            }

            return null;
        }

        /// <summary>
        /// Cell content is a single display element with its own bindings, so display property changes
        /// must regenerate it; value updates propagate via the bindings themselves. While editing,
        /// the editor element stays (it mirrors the source through its own binding).
        /// </summary>
        protected override void RefreshCellContent(FrameworkElement element, string propertyName)
        {
            DataGridCell cell = element as DataGridCell;

            // A cell being edited keeps its editor, and names outside the display list go to the
            // base handling.
            if (cell != null && !cell.IsEditing && IsDisplayProperty(propertyName))
            {
                // The cell's DataContext is the row item, which GenerateElement also passes on to
                // the tree wrap.
                cell.Content = GenerateElement(cell, cell.DataContext);
                return;
            }

            base.RefreshCellContent(element, propertyName);
        }

        private static bool IsDisplayProperty(string name)
        {
            // Must list the names that OnDisplayChanged and the DataMemberBinding setter pass to
            // NotifyPropertyChanged; a display property missing here would not rebuild cells.
            return name == "DataMemberBinding" || name == "TextAlignment" || name == "TextWrapping" || name == "DataFormatString"
                || name == "CellTemplate" || name == "IsMonospace";
        }

        #endregion
    }
}
