/*
 * Shows the contract positions in OverviewTable, with a quantity column and a value column for
 * each act, and handles editing of act rows in ActRowsTable. When DataContext becomes an
 * ActingViewModel, the view subscribes to OverviewChanged and rebuilds the overview columns,
 * recording each editable act quantity column against its act index in _actColumns. A committed
 * quantity edit is parsed from the editor's text and passed to the view model on a later
 * dispatcher pass. Before that pass, the row Guid and column index are stored so that RestoreFocus
 * can select the same cell again after the grid is rebuilt, or the next editable row below it when
 * Enter was pressed. EstimatePickNode is the tri-state check tree used by the position picker
 * dialog.
 */
using PECore;
using PEModel;
using PETheme.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DataGridCell = System.Windows.Controls.DataGridCell;

namespace PEActingView
{
    public partial class ActingView : UserControl
    {
        /// <summary>
        /// Kept so that the OverviewChanged handler can be detached from the previous view model
        /// when DataContext changes.
        /// </summary>
        private ActingViewModel _viewModel;
        /// <summary>
        /// The three focus fields form the pending focus request: CellEditEnding sets them, and
        /// RestoreFocus reads them and clears the Guid and column; a column of -1 means nothing is
        /// pending.
        /// </summary>
        private string _focusRowGuid;
        private int _focusColumn = -1;
        private bool _focusNext;
        /// <summary>
        /// Updated on every key press in the overview grid, so at commit time it reflects the last
        /// key pressed; when true, focus moves on to the next editable row.
        /// </summary>
        private bool _enterPressed;
        /// <summary>
        /// Shared by all instances and created on first use by InputCellStyle.
        /// </summary>
        private static Style _inputCellStyle;

        /// <summary>
        /// Колона за количество по акт -> индекс на акта.
        /// </summary>
        private readonly Dictionary<DataGridColumn, int> _actColumns = new Dictionary<DataGridColumn, int>();

        /// <summary>
        /// Quantities show up to three decimals without trailing zeros, so 12.5 shows as "12.5" and
        /// 3 as "3"; values use group separators and exactly two decimals in the current culture.
        /// </summary>
        private const string QuantityFormat = "{0:0.###}";
        private const string ValueFormat = "{0:N2}";

        public ActingView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching first means a view model that is no longer shown does not rebuild this
            // view's columns.
            if (_viewModel != null)
                _viewModel.OverviewChanged -= RebuildOverviewColumns;

            _viewModel = DataContext as ActingViewModel;

            if (_viewModel != null)
            {
                _viewModel.OverviewChanged += RebuildOverviewColumns;

                // In overview mode the columns are built at once; otherwise they wait until the
                // view model raises OverviewChanged.
                if (_viewModel.IsOverviewMode)
                    RebuildOverviewColumns();
            }
        }

        /// <summary>
        /// Колони за количеството и стойността по всеки акт в договора.
        /// </summary>
        private void RebuildOverviewColumns()
        {
            if (_viewModel == null)
                return;

            // Columns and _actColumns are cleared together because the dictionary is keyed by
            // column instance, and entries for replaced columns would otherwise remain.
            OverviewTable.Columns.Clear();
            _actColumns.Clear();

            OverviewTable.Columns.Add(TextColumn("Основание", "Code", 100, TextAlignment.Left));
            OverviewTable.Columns.Add(TextColumn("Описание", "RowName", 340, TextAlignment.Left));
            OverviewTable.Columns.Add(TextColumn("м-ка", "RowDimension", 50, TextAlignment.Center));
            OverviewTable.Columns.Add(TextColumn("Ед. цена", "UnitPriceText", 75, TextAlignment.Right));

            OverviewTable.Columns.Add(NumberColumn("По договор\nк-во", "ContractQuantity", 90, QuantityFormat));
            OverviewTable.Columns.Add(NumberColumn("По договор\nстойност", "ContractValue", 100, ValueFormat));

            // Act i binds ActQuantities[i] and ActValues[i], so the bound index follows the order
            // of OverviewActs; with two acts the grid has 6 leading columns, 4 act columns and 4
            // total columns, 14 in all.
            for (int i = 0; i < _viewModel.OverviewActs.Count; i++)
            {
                ActModel act = _viewModel.OverviewActs[i];
                // The header has three parts on separate lines: the act number, the act date as
                // day.month.year, and the quantity or value label.
                string header = string.Format("Акт {0}\n{1:dd.MM.yyyy}", act.Number, act.Date);

                GridColumn quantityColumn = NumberColumn(header + "\nк-во", string.Format("ActQuantities[{0}]", i), 90, QuantityFormat);
                // Act quantity columns are the only editable columns in the overview;
                // OverviewTable_BeginningEdit still checks each line.
                quantityColumn.IsReadOnly = false;
                quantityColumn.CellStyle = InputCellStyle;
                _actColumns[quantityColumn] = i;

                OverviewTable.Columns.Add(quantityColumn);
                OverviewTable.Columns.Add(NumberColumn(header + "\nстойност", string.Format("ActValues[{0}]", i), 100, ValueFormat));
            }

            OverviewTable.Columns.Add(NumberColumn("Актувано\nк-во", "TotalExecuted", 90, QuantityFormat));
            OverviewTable.Columns.Add(NumberColumn("Актувано\nстойност", "TotalExecutedValue", 105, ValueFormat));
            OverviewTable.Columns.Add(NumberColumn("Остатък\nк-во", "Remaining", 90, QuantityFormat));
            OverviewTable.Columns.Add(NumberColumn("Остатък\nстойност", "RemainingValue", 105, ValueFormat));

            // The columns are new instances, so a pending focus request is resolved by column
            // index; it lands on the same act only while the number of leading columns and the act
            // order stay the same.
            RestoreFocus();
        }

        private static Style InputCellStyle
        {
            get
            {
                // The style is based on the application's "PE.Grid.Cell" style so input cells keep
                // the grid look and differ only by a fixed background brush; if the resource is
                // missing, the style has no base.
                if (_inputCellStyle == null)
                {
                    _inputCellStyle = new Style(typeof(DataGridCell), (Style)Application.Current.TryFindResource("PE.Grid.Cell"));
                    _inputCellStyle.Setters.Add(new Setter(DataGridCell.BackgroundProperty, new SolidColorBrush(Color.FromRgb(243, 247, 252))));
                }

                return _inputCellStyle;
            }
        }

        private void OverviewTable_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            var line = e.Row.Item as ActingOverviewLine;

            // Editing is cancelled for any column that is not an act quantity column, for items
            // that are not overview lines, and for lines that reject editing of that act.
            if (line == null || !_actColumns.TryGetValue(e.Column, out var actIndex) || !line.CanEditActQuantity(actIndex))
            {
                e.Cancel = true;
            }
        }

        private void OverviewTable_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            _enterPressed = e.Key == Key.Enter || e.Key == Key.Return;
        }

        private void OverviewTable_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Cancelled edits change nothing, and without a view model there is nowhere to store
            // the value.
            if (e.EditAction != DataGridEditAction.Commit || _viewModel == null)
                return;

            var line = e.Row.Item as ActingOverviewLine;

            if (line == null || !_actColumns.TryGetValue(e.Column, out var actIndex))
                return;

            // The editing element can be a template that wraps the TextBox, so the visual tree
            // under it is searched.
            TextBox textBox = FindTextBox(e.EditingElement);

            if (textBox == null)
                return;

            // Невалиден текст - количеството не се променя.
            if (!TryParseQuantity(textBox.Text, out double? quantity))
                return;

            // The target is stored before the update because the recalculation reorders the grid,
            // and the row and cell being edited are lost.
            _focusRowGuid = line.RowGuid;
            _focusColumn = OverviewTable.Columns.IndexOf(e.Column);
            _focusNext = _enterPressed;

            // Deferred at Background priority, so the view model changes only after the grid has
            // finished ending the edit; the line, act index and parsed quantity are captured.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                _viewModel.SetOverviewQuantity(line, actIndex, quantity);
                // If SetOverviewQuantity raises OverviewChanged, RebuildOverviewColumns has
                // already consumed the focus request and this call returns at once; either way the
                // request is used only once.
                RestoreFocus();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Depth-first search that returns the first TextBox found, including the root itself, or
        /// null when none exists.
        /// </summary>
        private static TextBox FindTextBox(DependencyObject root)
        {
            if (root == null)
                return null;

            if (root is TextBox editor)
                return editor;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                editor = FindTextBox(VisualTreeHelper.GetChild(root, i));

                if (editor != null)
                    return editor;
            }

            return null;
        }

        /// <summary>
        /// Returns true with null for blank text, which clears the quantity. Ordinary and
        /// non-breaking spaces are removed, so "1 234,5" becomes "1234,5". A comma is read as the
        /// decimal mark only when there is no dot ("1234,5" gives 1234.5); when a dot is present,
        /// commas are dropped as group separators ("1,234.5" gives 1234.5). Text that still does
        /// not parse, such as "1.2.3", returns false and leaves the quantity unchanged.
        /// </summary>
        private static bool TryParseQuantity(string text, out double? quantity)
        {
            quantity = null;
            string value = (text ?? string.Empty).Replace(" ", string.Empty).Replace("\u00A0", string.Empty).Trim();

            if (value.Length == 0)
                return true; // почистено количество

            if (value.Contains(",") && !value.Contains("."))
                value = value.Replace(",", ".");
            else
                value = value.Replace(",", string.Empty);

            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed))
                return false;

            quantity = parsed;
            return true;
        }

        /// <summary>
        /// След преизчисление таблицата се пренарежда и губи фокуса и клетката за редакция.
        /// </summary>
        private void RestoreFocus()
        {
            // No edit has left a pending focus request.
            if (_focusRowGuid == null || _focusColumn < 0)
                return;

            string guid = _focusRowGuid;
            int columnIndex = _focusColumn;
            bool next = _focusNext;
            // The request is cleared before the deferred work runs, so a second call, for example
            // from a column rebuild, does nothing; _focusNext is simply overwritten by the next
            // edit.
            _focusRowGuid = null;
            _focusColumn = -1;

            // Loaded priority runs after the rebuilt grid has updated its layout and items.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // The stored index can be past the end if the rebuild produced fewer columns.
                if (columnIndex >= OverviewTable.Columns.Count)
                    return;

                DataGridColumn column = OverviewTable.Columns[columnIndex];

                bool found = false;
                object target = null;

                // The act index is looked up again because the column at the stored index is a new
                // instance after a rebuild.
                _actColumns.TryGetValue(column, out int actIndex);

                // Without Enter the loop stops at the edited row. With Enter it continues to the
                // first later line that allows editing of the same act; for example, if rows 3 and
                // 4 are locked, editing row 2 moves to row 5. If no later line qualifies, the
                // target stays on the edited row.
                foreach (object item in OverviewTable.Items)
                {
                    if (!(item is ActingOverviewLine line))
                        continue;

                    if (!found)
                    {
                        if (line.RowGuid != guid)
                            continue;

                        found = true;
                        target = line;

                        if (!next)
                            break;

                        continue;
                    }

                    if (line.CanEditActQuantity(actIndex))
                    {
                        target = line; // Enter - първият ред за редакция след текущия
                        break;
                    }
                }

                // The edited row is no longer among the items, for example after filtering or a
                // reload.
                if (target == null)
                    return;

                // Selecting, scrolling and setting the current cell returns keyboard focus to the
                // cell, but a new edit does not begin until the user types or presses F2.
                OverviewTable.SelectedItem = target;
                OverviewTable.ScrollIntoView(target, column);
                OverviewTable.CurrentCell = new DataGridCellInfo(target, column);
                OverviewTable.Focus();
            }), DispatcherPriority.Loaded);
        }

        private static object HeaderOf(string header)
        {
            // Headers are uppercased and wrapped; the "\n" in the caller's text gives the line
            // breaks.
            return new TextBlock { Text = header.ToUpper(), TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };
        }

        private static GridColumn TextColumn(string header, string path, double width, TextAlignment alignment)
        {
            return new GridColumn
            {
                Header = HeaderOf(header),
                DataMemberBinding = new System.Windows.Data.Binding(path),
                Width = new DataGridLength(width),
                TextAlignment = alignment,
                TextWrapping = TextWrapping.Wrap,
                IsReadOnly = true
            };
        }

        /// <summary>
        /// Numeric columns are right-aligned and read-only; callers set IsReadOnly back to false
        /// for the act quantity columns.
        /// </summary>
        private static GridColumn NumberColumn(string header, string path, double width, string format)
        {
            var column = new GridColumn
            {
                Header = HeaderOf(header),
                DataMemberBinding = new System.Windows.Data.Binding(path),
                Width = new DataGridLength(width),
                TextAlignment = TextAlignment.Right,
                IsReadOnly = true
            };

            // A null format leaves the column's default display.
            if (format != null)
                column.DataFormatString = format;

            return column;
        }

        /// <summary>
        /// Group rows are never edited, custom rows are editable in every column, and contract rows
        /// are editable in every column except Code, RowName, RowDimension and UnitPrice, matched
        /// by UniqueName; a column without a UniqueName stays editable.
        /// </summary>
        private void ActRowsTable_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            var row = e.Row.Item as ActRowModel;

            if (row == null)
                return;

            if (row.IsBranch) // група - не се редактира
            {
                e.Cancel = true;
                return;
            }

            if (row.IsCustom) // ръчна позиция - всичко е редактируемо
                return;

            var column = e.Column as GridColumn;
            string name = column?.UniqueName;

            if (name == "Code" || name == "RowName" || name == "RowDimension" || name == "UnitPrice")
                e.Cancel = true; // идентификаторите и цената идват от договора
        }

        private void ActRowsTable_RowEditEnded(object sender, GridRowEditEndedEventArgs e)
        {
            // Only committed row edits tell the view model that the acting data changed.
            if (e.EditAction == DataGridEditAction.Cancel)
                return;

            var viewModel = DataContext as ActingViewModel;

            viewModel?.OnActingChanged();
        }

        private void ActRowsTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the selected act row visible, for example when the selection is set from code.
            if (ActRowsTable.SelectedItem != null)
                ActRowsTable.ScrollIntoView(ActRowsTable.SelectedItem);
        }
    }

    /// <summary>
    /// Възел от дървото с позиции по договор; групите са клонинги.
    /// </summary>
    public class EstimatePickNode : ViewModelBase
    {
        /// <summary>
        /// Leaves that are not yet in the act start unchecked; the constructor checks leaves that
        /// are already in the act.
        /// </summary>
        private bool? _isChecked = false;
        private bool _isExpanded = true;

        public EstimatePickNode(RowBase row, EstimatePickNode parent, bool isInAct)
        {
            Row = row;
            Parent = parent;
            IsInAct = isInAct;
            Items = new System.Collections.ObjectModel.ObservableCollection<EstimatePickNode>();

            if (isInAct)
                _isChecked = true;
        }

        public RowBase Row { get; private set; }

        public EstimatePickNode Parent { get; private set; }

        public System.Collections.ObjectModel.ObservableCollection<EstimatePickNode> Items { get; private set; }

        /// <summary>
        /// Група (клонинг); отметката ѝ само маркира или чисти всички листа в нея.
        /// </summary>
        public bool IsBranch => Row is CloneModel;

        /// <summary>
        /// Позиция, която вече фигурира в акта - предварително отметната и не може да се промени.
        /// </summary>
        public bool IsInAct { get; private set; }

        /// <summary>
        /// A group is editable while at least one leaf below it is not in the act, so a group with
        /// no leaves is never editable; a leaf is editable only when it is not in the act.
        /// </summary>
        public bool IsEditable => IsBranch ? Leaves().Any(leaf => !leaf.IsInAct) : !IsInAct;

        public string PathCode => Row.PathCode;

        public string Code => Row.Code;

        public string RowName => Row.RowName;

        /// <summary>
        /// Groups show no unit or quantity.
        /// </summary>
        public string RowDimension => IsBranch ? null : Row.RowDimension;

        public double? Quantity => IsBranch ? null : Row.Quantity;

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                // Changes to nodes that are not editable are ignored, so leaves already in the act
                // stay checked.
                if (!IsEditable)
                    return;

                // Both true and null (mixed) count as checking; only false unchecks.
                bool ok = !(value == false);

                if (IsBranch)
                {
                    // Leaves already in the act keep their check, so unchecking a group of three
                    // leaves, one of them in the act, leaves one checked, and the group then shows
                    // null (mixed).
                    foreach (EstimatePickNode leaf in Leaves())
                        if (!leaf.IsInAct)
                            leaf.SetChecked(ok);

                    RefreshBranch();
                }
                else
                {
                    SetChecked(ok);
                }

                // Each ancestor recomputes its state from its own leaves, up to the root.
                Parent?.RefreshUp();
            }
        }

        /// <summary>
        /// Sets the check directly, with no editability test and no propagation, and raises the
        /// IsChecked change.
        /// </summary>
        private void SetChecked(bool? value)
        {
            SetProperty(ref _isChecked, value, null, nameof(IsChecked));
        }

        /// <summary>
        /// Състоянието на групата според листата ѝ - отметнати, неотметнати или смесени.
        /// </summary>
        private void RefreshBranch()
        {
            // Child groups are refreshed first so that every level shows its own state; this
            // level's state is computed from all leaves beneath it, not from the child group
            // states.
            foreach (EstimatePickNode item in Items.Where(item => item.IsBranch))
                item.RefreshBranch();

            var leaves = Leaves().ToList();

            // A group with no leaves shows unchecked.
            if (leaves.Count == 0)
                SetChecked(false);
            else if (leaves.All(leaf => leaf.IsChecked == true))
                SetChecked(true);
            else if (leaves.All(leaf => leaf.IsChecked != true))
                SetChecked(false);
            else
                SetChecked(null);
        }

        private void RefreshUp()
        {
            RefreshBranch();

            Parent?.RefreshUp();
        }

        /// <summary>
        /// Re-checks leaves whose row Guid is in guids after the tree is rebuilt; it only checks
        /// and never clears. Leaves already in the act are skipped because they are checked
        /// already, and only group roots need their states refreshed.
        /// </summary>
        public static void ApplyChecks(IEnumerable<EstimatePickNode> roots, ISet<string> guids)
        {
            foreach (EstimatePickNode root in roots)
            {
                foreach (EstimatePickNode leaf in root.Leaves())
                    if (!leaf.IsInAct && leaf.Row.Guid != null && guids.Contains(leaf.Row.Guid))
                        leaf.SetChecked(true);

                if (root.IsBranch)
                    root.RefreshBranch();
            }
        }

        /// <summary>
        /// Lazy and recursive: a leaf yields itself, and a group yields every leaf below it, in
        /// order; an empty group yields nothing.
        /// </summary>
        public IEnumerable<EstimatePickNode> Leaves()
        {
            if (!IsBranch)
            {
                yield return this;
                yield break;
            }

            foreach (EstimatePickNode item in Items)
                foreach (EstimatePickNode leaf in item.Leaves())
                    yield return leaf;
        }

        /// <summary>
        /// Дърво от редовете на договора по филтъра; групите остават само ако имат съвпадащи листа.
        /// </summary>
        public static List<EstimatePickNode> Build(IEnumerable<RowBase> rows, ISet<string> inAct, string filter, EstimatePickNode parent = null)
        {
            // Groups are built recursively with the new node as parent and are kept only if
            // something matched beneath them, so the filter removes empty groups. Only RowModel
            // and FlatRowModel rows become leaves; other row types are skipped.
            var result = new List<EstimatePickNode>();

            foreach (RowBase row in rows)
            {
                if (row is CloneModel)
                {
                    var node = new EstimatePickNode(row, parent, false);

                    foreach (EstimatePickNode item in Build(row.Items ?? new System.Collections.ObjectModel.ObservableCollection<RowBase>(), inAct, filter, node))
                        node.Items.Add(item);

                    if (node.Items.Count != 0)
                    {
                        // The children may include leaves that are already in the act and
                        // therefore checked, so the group's state has to be computed at this
                        // point.
                        node.RefreshBranch();
                        result.Add(node);
                    }

                    continue;
                }

                if (!(row is RowModel) && !(row is FlatRowModel))
                    continue;

                if (!Matches(row, filter))
                    continue;

                // A row with no Guid is never treated as already in the act.
                result.Add(new EstimatePickNode(row, parent, row.Guid != null && inAct.Contains(row.Guid)));
            }

            return result;
        }

        private static bool Matches(RowBase row, string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return true;

            // Matches when any of the four texts, in lower case, contains the filter; the filter
            // must already be in lower case, as the dialog passes it.
            return Contains(row.PathCode, filter) || Contains(row.Code, filter) || Contains(row.RowName, filter) || Contains(row.RowDimension, filter);
        }

        private static bool Contains(string text, string filter)
        {
            return text != null && text.ToLower().Contains(filter);
        }
    }
}
