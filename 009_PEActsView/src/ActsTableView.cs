/*
 * Edits every act of one chosen template in a single grid, with the template's shared fields in
 * text boxes above it. Rebuild takes the form, columns and acts from the view model and turns each
 * act into one or more ActGridRow objects, where cell i is bound to Cells[i] and described by
 * _columns[i]. Grid edits are not written at once: the commit events queue ApplyRows at background
 * priority, and ApplyRows copies the cells into the model, creates acts for filled bottom rows,
 * and reads the cells back. Adding and deleting rows or acts goes through the view model and then
 * rebuilds the grid. _isBuilding silences the event handlers while the grid is being repopulated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PEActs;
using PETheme.Controls;

namespace PEActsView
{
    /// <summary>
    /// Режим "Таблица" - всички актове от един Образец в една таблица. Към акт
    /// може да се добавят още редове СМР; за тях се редактират само колоните,
    /// които са за всеки ред. Общата информация за образеца е над таблицата.
    /// При <see cref="ActsViewModel.TableInvalidated"/> таблицата се построява наново.
    /// </summary>
    public sealed class ActsTableView
        : UserControl
    {
        private readonly ActsViewModel _viewModel;
        private readonly ComboBox _forms = new ComboBox();
        private readonly TextBlock _formName = new TextBlock();
        private readonly WrapPanel _common = new WrapPanel();
        private readonly PEDataGrid _grid = ActsGrids.Create(canDeleteRows: false);
        private readonly ObservableCollection<ActGridRow> _rows = new ObservableCollection<ActGridRow>();
        private readonly Button _addRow = new Button();
        /// <summary>
        /// Column specs in grid order; index i is both the Cells[i] binding path and the index used
        /// with DisplayIndex in the edit handlers.
        /// </summary>
        private List<ActTableColumn> _columns = new List<ActTableColumn>();
        /// <summary>
        /// True only inside Rebuild, so the combo, selection and apply handlers ignore the changes
        /// Rebuild makes itself.
        /// </summary>
        private bool _isBuilding;

        public ActsTableView(ActsViewModel viewModel)
        {
            _viewModel = viewModel;
            Content = BuildLayout();
            // Rebuilds only while the table mode is active; otherwise the grid is rebuilt when
            // Show is called.
            _viewModel.TableInvalidated += delegate
            {
                if (_viewModel.IsTableMode)
                {
                    Rebuild();
                }
            };
        }

        public void Show()
        {
            Rebuild();
        }

        private UIElement BuildLayout()
        {
            DockPanel root = new DockPanel();
            root.Margin = new Thickness(18.0, 14.0, 18.0, 14.0);

            DockPanel header = new DockPanel();
            header.Margin = new Thickness(0.0, 0.0, 0.0, 10.0);
            TextBlock label = new TextBlock();
            label.Text = "Образец";
            label.FontWeight = FontWeights.SemiBold;
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Margin = new Thickness(0.0, 0.0, 10.0, 0.0);
            _forms.MinWidth = 360.0;
            _forms.ItemsSource = _viewModel.TableForms;
            _forms.DisplayMemberPath = "MenuHeader";
            _forms.HorizontalAlignment = HorizontalAlignment.Left;
            _forms.SelectionChanged += delegate
            {
                // During Rebuild the combo selection is set from the view model, and this check
                // keeps that from being written back to TableFormChoice.
                if (!_isBuilding && _forms.SelectedItem != null)
                {
                    _viewModel.TableFormChoice = (FormChoice)_forms.SelectedItem;
                }
            };
            _formName.TextWrapping = TextWrapping.Wrap;
            _formName.VerticalAlignment = VerticalAlignment.Center;
            _formName.Margin = new Thickness(14.0, 0.0, 0.0, 0.0);
            _formName.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkMuted");
            DockPanel.SetDock(label, Dock.Left);
            DockPanel.SetDock(_forms, Dock.Left);
            header.Children.Add(label);
            header.Children.Add(_forms);
            header.Children.Add(_formName);
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);

            Border card = new Border();
            card.Padding = new Thickness(16.0, 12.0, 16.0, 14.0);
            card.Margin = new Thickness(0.0, 0.0, 0.0, 12.0);
            card.SetResourceReference(FrameworkElement.StyleProperty, "PE.Card");
            StackPanel inside = new StackPanel();
            TextBlock caption = new TextBlock();
            caption.Text = "ОБЩА ИНФОРМАЦИЯ - ЗА ВСИЧКИ АКТОВЕ ОТ ОБРАЗЕЦА";
            caption.SetResourceReference(FrameworkElement.StyleProperty, "PE.SectionLabel");
            inside.Children.Add(caption);
            inside.Children.Add(_common);
            card.Child = inside;
            DockPanel.SetDock(card, Dock.Top);
            root.Children.Add(card);

            DockPanel buttons = new DockPanel();
            buttons.Margin = new Thickness(0.0, 10.0, 0.0, 0.0);
            Button open = new Button();
            open.Content = "Отвори акта";
            open.Margin = new Thickness(0.0, 0.0, 8.0, 0.0);
            open.ToolTip = "Показва избрания акт като документ - с прегледа за печат и приложенията";
            Ui.SetIcon(open, "description");
            open.Click += delegate
            {
                // Only rows that already have an act count, and a work row opens the act it
                // belongs to.
                ActGridRow row = SelectedRows().FirstOrDefault();
                if (row != null)
                {
                    _viewModel.OpenInDocument(row.Act);
                }
            };
            _addRow.Content = "Добави ред в акта";
            _addRow.Margin = new Thickness(0.0, 0.0, 8.0, 0.0);
            _addRow.ToolTip = "Още един ред към избрания акт - още едно СМР в същия акт";
            Ui.SetIcon(_addRow, "add_row_below");
            _addRow.Click += delegate
            {
                AddRowToSelectedAct();
            };
            Button delete = new Button();
            delete.Content = "Изтрий избраните";
            delete.Margin = new Thickness(0.0, 0.0, 14.0, 0.0);
            delete.ToolTip = "Изтрива избраните актове; за ред от таблицата на акт - само реда";
            Ui.SetIcon(delete, "delete");
            delete.Click += delegate
            {
                DeleteSelected();
            };
            TextBlock hint = new TextBlock();
            hint.Text = "Въведете в празния ред най-долу - прави се нов акт със следващия номер и днешната дата. Редовете със „↳“ са още СМР в акта над тях.";
            hint.VerticalAlignment = VerticalAlignment.Center;
            hint.TextWrapping = TextWrapping.Wrap;
            hint.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.InkMuted");
            DockPanel.SetDock(open, Dock.Left);
            DockPanel.SetDock(_addRow, Dock.Left);
            DockPanel.SetDock(delete, Dock.Left);
            buttons.Children.Add(open);
            buttons.Children.Add(_addRow);
            buttons.Children.Add(delete);
            buttons.Children.Add(hint);
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);

            _grid.ItemsSource = _rows;
            _grid.BeginningEdit += OnBeginningEdit;
            _grid.CellEditEnding += OnCellEditEnding;
            // Apply is also queued when a whole row edit ends, not only when a single cell
            // commits.
            _grid.RowEditEnding += delegate
            {
                ApplyLater();
            };
            _grid.SelectionChanged += OnSelectionChanged;
            root.Children.Add(_grid);

            Border host = new Border();
            host.Child = root;
            host.SetResourceReference(Border.BackgroundProperty, "PE.Brush.Canvas");
            return host;
        }

        private void Rebuild()
        {
            _isBuilding = true;
            try
            {
                // Drops any open edit before the rows are cleared, so half-typed text is not
                // committed into rows that are about to be replaced.
                _grid.CancelEdit(DataGridEditingUnit.Row);
                ActForm form = _viewModel.TableForm;
                _forms.SelectedItem = _viewModel.TableFormChoice;
                _formName.Text = form != null ? form.Name : string.Empty;
                _common.Children.Clear();
                _grid.Columns.Clear();
                _rows.Clear();
                // Without a form, the header text, shared fields, columns and rows all stay empty.
                if (form == null)
                {
                    return;
                }
                BuildCommon(form);
                _columns = ActsTable.Columns(form);
                for (int index = 0; index < _columns.Count; index++)
                {
                    _grid.Columns.Add(CreateColumn(_columns[index], index));
                }
                // The add-row button is shown only when ActsTable.HasRows reports that this form
                // supports extra work rows.
                _addRow.Visibility = ActsTable.HasRows(form) ? Visibility.Visible : Visibility.Collapsed;
                foreach (ActModel act in _viewModel.TableActs())
                {
                    // Row 0 is the act itself and rows 1 and up are its extra work rows; an act
                    // with RowCount 3 gives rows 0, 1 and 2.
                    for (int rowIndex = 0; rowIndex < ActsTable.RowCount(act, form); rowIndex++)
                    {
                        ActGridRow row = new ActGridRow { Act = act, RowIndex = rowIndex };
                        Fill(row, form);
                        _rows.Add(row);
                    }
                }
            }
            finally
            {
                _isBuilding = false;
            }
        }

        private void BuildCommon(ActForm form)
        {
            foreach (ActFormField spec in ActsTable.CommonFields(form))
            {
                // Each box's focus handler saves to its own field through this variable.
                ActFormField captured = spec;
                StackPanel panel = new StackPanel();
                panel.Width = 330.0;
                panel.Margin = new Thickness(0.0, 10.0, 16.0, 0.0);
                TextBlock label = new TextBlock();
                label.Text = spec.Name;
                label.FontWeight = FontWeights.SemiBold;
                label.TextTrimming = TextTrimming.CharacterEllipsis;
                // The tooltip shows the full name, which the label may trim, and adds the hint on
                // a second line when there is one.
                label.ToolTip = spec.Hint.Length > 0 ? spec.Name + "\n" + spec.Hint : spec.Name;
                label.Margin = new Thickness(0.0, 0.0, 0.0, 4.0);
                TextBox box = new TextBox();
                // Stored line breaks are "\n"; they are turned into "\r\n" so that multi-line
                // values show as separate lines in the TextBox.
                box.Text = _viewModel.GetCommon(spec).Replace("\n", "\r\n");
                box.TextWrapping = TextWrapping.Wrap;
                box.AcceptsReturn = spec.IsLongText;
                box.MaxHeight = 64.0;
                box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                // The value is saved when the box loses focus, not on every keystroke.
                box.LostKeyboardFocus += delegate
                {
                    _viewModel.SetCommon(captured, box.Text);
                };
                panel.Children.Add(label);
                panel.Children.Add(box);
                _common.Children.Add(panel);
            }
        }

        private DataGridColumn CreateColumn(ActTableColumn column, int index)
        {
            DataGridLength width;
            if (column.Kind == ActTableColumnKind.Number)
            {
                width = new DataGridLength(64.0);
            }
            else if (column.Kind == ActTableColumnKind.Date)
            {
                width = new DataGridLength(118.0);
            }
            else
            {
                // Number columns are 64 px wide and Date columns 118 px; other columns share the
                // remaining width by star weight: 3 for long columns, 1.7 for headers longer than
                // 22 characters, and 1 otherwise.
                double weight = column.IsLong ? 3.0 : column.Header.Length > 22 ? 1.7 : 1.0;
                width = new DataGridLength(weight, DataGridLengthUnitType.Star);
            }
            // Headers are split onto two lines after ": "; column 3, for example, binds to
            // "Cells[3]". The last argument is true only for long columns that are not per-row.
            return ActsGrids.TextColumn(column.Header.Replace(": ", ":\n"), "Cells[" + index + "]", width, column.IsLong && !column.IsPerRow);
        }

        private void Fill(ActGridRow row, ActForm form)
        {
            for (int index = 0; index < _columns.Count; index++)
            {
                row.Cells[index] = CellText(row, form, index);
            }
        }

        private string CellText(ActGridRow row, ActForm form, int index)
        {
            // Work rows show "↳" in the Number column in place of the act number, marking them as
            // part of the act above.
            if (row.RowIndex > 0 && _columns[index].Kind == ActTableColumnKind.Number)
            {
                return "↳";
            }
            return ActsTable.GetCell(row.Act, form, _columns[index], row.RowIndex);
        }

        private void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            ActGridRow row = e.Row.Item as ActGridRow;
            // Uses the display index as the position in _columns, which holds only while the
            // columns stay in the order Rebuild added them.
            int index = e.Column.DisplayIndex;
            // On work rows, shared columns cannot be edited, because those values belong to the
            // act's first row.
            if (row != null && row.RowIndex > 0 && index >= 0 && index < _columns.Count && !_columns[index].IsPerRow)
            {
                e.Cancel = true;
            }
        }

        private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit)
            {
                ApplyLater();
            }
        }

        /// <summary>Чакане, докато затварящото се редактиране е записало клетката.</summary>
        private void ApplyLater()
        {
            // At background priority this runs after the binding has pushed the edited text into
            // Cells, so ApplyRows sees the committed value.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(ApplyRows));
        }

        /// <summary>Прехвърля клетките към актовете. Попълнен ред без акт става нов акт;
        /// празните номер и дата на новия акт не се записват. За следващите редове на акт
        /// се записват само колоните за всеки ред. След това клетките се четат наново.</summary>
        private void ApplyRows()
        {
            if (_isBuilding)
            {
                return;
            }
            ActForm form = _viewModel.TableForm;
            if (form == null)
            {
                return;
            }
            // Loops over a copy, so the loop is not disturbed if _rows changes while it runs.
            foreach (ActGridRow row in _rows.ToList())
            {
                bool fresh = row.Act == null;
                if (fresh)
                {
                    bool filled = false;
                    for (int index = 0; index < _columns.Count; index++)
                    {
                        // A bottom row holding only whitespace creates no act.
                        filled |= !string.IsNullOrWhiteSpace(row.Cells[index]);
                    }
                    if (!filled)
                    {
                        continue;
                    }
                    // If no act can be made, the row stays without an act and is tried again on
                    // the next apply.
                    row.Act = _viewModel.AddTableAct();
                    if (row.Act == null)
                    {
                        continue;
                    }
                }
                for (int index = 0; index < _columns.Count; index++)
                {
                    ActTableColumn column = _columns[index];
                    // For a new act, blank Number and Date cells are skipped, so the act keeps the
                    // values AddTableAct gave it rather than being cleared.
                    if (fresh && string.IsNullOrWhiteSpace(row.Cells[index])
                        && (column.Kind == ActTableColumnKind.Number || column.Kind == ActTableColumnKind.Date))
                    {
                        continue;
                    }
                    // Work rows write only the per-row columns.
                    if (row.RowIndex > 0 && !column.IsPerRow)
                    {
                        continue;
                    }
                    _viewModel.SetTableCell(row.Act, column, row.RowIndex, row.Cells[index]);
                }
                bool refresh = false;
                // Reads every cell back from the model, so values the model fills in or changes
                // appear in the grid; a new act entered with a blank number, for example, now
                // shows its assigned number. Refresh is raised only when a cell actually changed.
                for (int index = 0; index < _columns.Count; index++)
                {
                    string cellText = CellText(row, form, index);
                    if (row.Cells[index] != cellText)
                    {
                        row.Cells[index] = cellText;
                        refresh = true;
                    }
                }
                if (refresh)
                {
                    row.Refresh();
                }
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isBuilding)
            {
                return;
            }
            // Rows without an act, such as a half-entered bottom row, do not change the view
            // model's selection.
            ActGridRow row = _grid.SelectedItem as ActGridRow;
            if (row != null && row.Act != null)
            {
                _viewModel.SelectFromTable(row.Act);
            }
        }

        /// <summary>Избраните редове, които вече имат акт.</summary>
        private List<ActGridRow> SelectedRows()
        {
            List<ActGridRow> rows = new List<ActGridRow>();
            foreach (object item in _grid.SelectedItems)
            {
                ActGridRow row = item as ActGridRow;
                if (row != null && row.Act != null)
                {
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>Още един ред към избрания акт - още едно СМР в същия акт.
        /// След добавянето фокусът отива в първата колона, която е за всеки ред.</summary>
        private void AddRowToSelectedAct()
        {
            // Commits open edits first, so text being typed is kept instead of being cancelled by
            // the Rebuild below.
            _grid.CommitEdit(DataGridEditingUnit.Row, true);
            ApplyRows();
            ActGridRow selected = SelectedRows().FirstOrDefault();
            if (selected == null)
            {
                MessageDialog.Alert("Изберете акта, към който да добавя ред. За нов акт въведете в празния ред най-долу.", "Нов ред в акта");
                return;
            }
            // A negative index means no row was added.
            int rowIndex = _viewModel.AddTableRow(selected.Act);
            if (rowIndex < 0)
            {
                return;
            }
            Rebuild();
            // Rebuild replaced every row object, so the new row is found again by its act and row
            // index.
            ActGridRow added = _rows.FirstOrDefault(x => x.Act == selected.Act && x.RowIndex == rowIndex);
            if (added == null)
            {
                return;
            }
            // Loaded priority waits until the grid has created the rebuilt rows, so selecting,
            // scrolling and starting an edit find the row's containers.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(delegate
            {
                _grid.SelectedItem = added;
                _grid.ScrollIntoView(added);
                // Picks the first column whose spec is per-row, mapping the grid column to its
                // spec by display index.
                DataGridColumn unit = _grid.Columns.FirstOrDefault(x => _columns[x.DisplayIndex].IsPerRow);
                if (unit == null)
                {
                    return;
                }
                _grid.Focus();
                _grid.CurrentCell = new DataGridCellInfo(added, unit);
                _grid.BeginEdit();
            }));
        }

        private void DeleteSelected()
        {
            _grid.CommitEdit(DataGridEditingUnit.Row, true);
            ApplyRows();
            List<ActGridRow> rows = SelectedRows();
            // Selected act rows delete the whole act. Selected work rows are removed on their own
            // only when their act is not also being deleted: selecting act A, A's row 2 and B's
            // row 1 deletes A and removes only (B, 1).
            List<ActModel> acts = rows.Where(x => x.RowIndex == 0).Select(x => x.Act).ToList();
            List<KeyValuePair<ActModel, int>> addedRows = rows.Where(x => x.RowIndex > 0 && !acts.Contains(x.Act))
                .Select(x => new KeyValuePair<ActModel, int>(x.Act, x.RowIndex)).ToList();
            if (addedRows.Count > 0)
            {
                // Work rows are removed and the grid rebuilt before any acts are deleted.
                _viewModel.RemoveTableRows(addedRows);
                Rebuild();
            }
            if (acts.Count > 0)
            {
                _viewModel.DeleteTableActs(acts);
            }
        }
    }
}
