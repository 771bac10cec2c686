/*
 * Runs the code-behind of a WPF panel that shows drawing markups in a DataGrid and keeps the
 * grid's selection and the view model's SelectedMarkups in step in both directions. Attach
 * subscribes to the view model, its model and the selection collection. Those handlers queue
 * column rebuilds and selection syncs on the dispatcher, so they run after the current change has
 * been handled. One shared flag, _isSynchronizingSelection, stops a programmatic copy in either
 * direction from echoing back. Column visibility comes from TableColumnOptions, mapped by key onto
 * the XAML columns, and custom columns are built at runtime and inserted before the notes column.
 */
using EldaDor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace EldaDorView
{
    public partial class DataPanelView : UserControl
    {
        /// <summary>
        /// Keys of columns that are collapsed whenever HasSteel is false, whatever the user's
        /// visibility choice. The comparison ignores case, like the key map in RebuildGridColumns.
        /// </summary>
        private static readonly HashSet<string> SteelColumnKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "profile", "grade", "mark", "metal", "unitmass", "steelweight", "surface"
        };
        /// <summary>
        /// Holds the custom columns this view added to MarkupsGrid, so that the next rebuild
        /// removes exactly these and leaves the XAML-declared columns in place.
        /// </summary>
        private readonly List<DataGridColumn> _customGridColumns = new List<DataGridColumn>();
        private QuantitiesViewModel _boundViewModel;
        /// <summary>
        /// Reentrancy guard, set while either direction of selection copying runs. Clearing and
        /// refilling SelectedItems raises SelectionChanged, and without this guard a half-built
        /// selection would be pushed into the model.
        /// </summary>
        private bool _isSynchronizingSelection;

        public DataPanelView()
        {
            InitializeComponent();
            // RebuildGridColumns and SynchronizeGridSelection do nothing until the control is
            // loaded, so this is the first point where they can work. Loaded may fire more than
            // once, and Attach ignores a repeat of the same view model.
            Loaded += (a, b) => { Attach(ViewModel); RebuildGridColumns(); SynchronizeGridSelection(); };
            // When DataContext changes before load, the rebuild here returns early and the Loaded
            // handler does the work instead.
            DataContextChanged += (a, b) => { Attach(ViewModel); RebuildGridColumns(); };
        }

        /// <summary>
        /// Is null when DataContext is anything other than a QuantitiesViewModel, so every handler
        /// checks it before use.
        /// </summary>
        private QuantitiesViewModel ViewModel => DataContext as QuantitiesViewModel;

        /// <summary>
        /// Raised by a double-click outside editable cells and by the grid's show-on-drawing menu
        /// item; the subscriber decides what showing a markup means.
        /// </summary>
        public event EventHandler<MarkupEventArgs> ShowMarkupRequested;

        public bool IsEstimateFocused => EstimatePanel.ContainsFocus;

        /// <summary>
        /// Moves the three subscriptions from the old view model to the new one. The old
        /// subscriptions are removed first so a replaced view model stops calling into this view.
        /// Passing null only detaches.
        /// </summary>
        private void Attach(QuantitiesViewModel viewModel)
        {
            if (ReferenceEquals(_boundViewModel, viewModel))
                return;
            if (_boundViewModel != null)
            {
                _boundViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                _boundViewModel.Model.PropertyChanged -= Model_PropertyChanged;
                _boundViewModel.Model.SelectedMarkups.CollectionChanged -= SelectedMarkups_CollectionChanged;
            }
            _boundViewModel = viewModel;
            if (_boundViewModel != null)
            {
                _boundViewModel.PropertyChanged += ViewModel_PropertyChanged;
                _boundViewModel.Model.PropertyChanged += Model_PropertyChanged;
                _boundViewModel.Model.SelectedMarkups.CollectionChanged += SelectedMarkups_CollectionChanged;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Either property can change which columns are shown. The rebuild is queued at
            // Background priority instead of running inside the notification.
            if (e.PropertyName == "TableColumnOptions" || e.PropertyName == "HasSteel")
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(RebuildGridColumns));
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A Document change queues both a sync and a rebuild. Background outranks ContextIdle,
            // so the columns are rebuilt before the selection is copied and scrolled.
            if (e.PropertyName == "SelectedMarkup" || e.PropertyName == "Document")
                Dispatcher.BeginInvoke(
                    DispatcherPriority.ContextIdle, new Action(SynchronizeSelectionIntoView));
            if (e.PropertyName == "Document")
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(RebuildGridColumns));
        }

        private void SelectedMarkups_CollectionChanged(
            object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Each collection change queues its own sync. Every sync copies the whole collection,
            // so extra queued runs only repeat the same result.
            Dispatcher.BeginInvoke(
                DispatcherPriority.ContextIdle, new Action(SynchronizeSelectionIntoView));
        }

        // Put the selection into view only after every layout is settled, so the
        // scroll cannot be overridden by DataGrid's own selection handling.
        private void SynchronizeSelectionIntoView()
        {
            // The selection is copied first so that the scrolled-to row is also selected in the
            // grid.
            SynchronizeGridSelection();
            var selected = ViewModel?.Model.SelectedMarkup;
            // Only the model's single SelectedMarkup is scrolled to, not every item in a
            // multi-selection.
            if (selected != null
                && MarkupsGrid.IsLoaded && MarkupsGrid.IsVisible)
                MarkupsGrid.ScrollIntoView(selected);
        }

        /// <summary>
        /// Copies the model's SelectedMarkups into the grid's SelectedItems wholesale. This is the
        /// model-to-grid half of the two-way sync.
        /// </summary>
        private void SynchronizeGridSelection()
        {
            if (!MarkupsGrid.IsLoaded || ViewModel == null || _isSynchronizingSelection)
                return;
            // An open cell edit inside the grid is left alone; the grid catches up on the next
            // sync trigger after editing ends.
            if (MarkupsGrid.IsKeyboardFocusWithin && IsEditing())
                return;
            _isSynchronizingSelection = true;
            try
            {
                // The selection is cleared and refilled instead of diffed. Because the guard is
                // set, the SelectionChanged events this raises are ignored by
                // MarkupsGrid_SelectionChanged.
                MarkupsGrid.SelectedItems.Clear();
                foreach (var item in ViewModel.Model.SelectedMarkups)
                    MarkupsGrid.SelectedItems.Add(item);
            }
            finally
            {
                _isSynchronizingSelection = false;
            }
        }

        /// <summary>
        /// Returns true only when keyboard focus sits inside a DataGridCell that is in edit mode.
        /// </summary>
        private bool IsEditing()
        {
            var focused = Keyboard.FocusedElement as DependencyObject;
            var cell = PagesPanelView.FindParent<DataGridCell>(focused);
            return cell != null && cell.IsEditing;
        }

        /// <summary>
        /// Grid-to-model half of the sync: passes the grid's selected markups and an anchor markup
        /// to SetSelectedMarkups.
        /// </summary>
        private void MarkupsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While the grid is hidden, selection changes it makes on its own do not overwrite the
            // model's selection.
            if (_isSynchronizingSelection || ViewModel == null || !MarkupsGrid.IsVisible)
                return;
            // SelectionChanged bubbles up, so selectors inside template cells would also reach
            // this handler; only events raised by the grid itself count.
            if (!ReferenceEquals(e.OriginalSource, MarkupsGrid))
                return;
            var markups = MarkupsGrid.SelectedItems
                .OfType<MarkupModel>().ToList();
            // CurrentItem is preferred as the anchor when it is part of the selection. Example:
            // with A and B selected, Ctrl-click C and C is current and selected, so C becomes the
            // anchor. Ctrl-click C again to deselect it, and C is not in the list, so the anchor
            // falls back to SelectedItem. With nothing selected, the anchor is null.
            var anchor = MarkupsGrid.CurrentItem as MarkupModel;
            if (anchor == null || !markups.Contains(anchor))
                anchor = MarkupsGrid.SelectedItem as MarkupModel;
            // The guard only covers callbacks that run synchronously. The sync queued by the
            // resulting collection change runs later and writes back the same set.
            _isSynchronizingSelection = true;
            try
            {
                ViewModel.SetSelectedMarkups(markups, anchor);
            }
            finally
            {
                _isSynchronizingSelection = false;
            }
        }

        // Right-clicking a row that is already part of a multi-selection keeps the
        // multi-selection, so the context menu applies to all of its markups;
        // right-clicking anywhere else moves the selection onto that markup first.
        private void MarkupsGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null)
                return;
            // Clicks outside a row, such as on headers or empty space, find no markup and are
            // ignored.
            var row = PagesPanelView.FindParent<DataGridRow>(e.OriginalSource as DependencyObject);
            var markup = row?.DataContext as MarkupModel;
            if (markup == null)
                return;
            if (ViewModel.IsMarkupSelected(markup))
                ViewModel.PromoteSelectedMarkup(markup);
            else
                ViewModel.SelectMarkup(markup);
        }

        // The slope cells' context menu is replaced by the slope menu.
        private void MarkupsGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Only the slope and slope-factor cells get the custom menu; all other cells keep the
            // grid's own context menu.
            var cell = PagesPanelView.FindParent<DataGridCell>(e.OriginalSource as DependencyObject);
            if (ViewModel == null || cell == null
                || (cell.Column != ColSlope && cell.Column != ColSlopeFactor))
                return;
            // Handled stops the grid's own context menu from opening over the slope menu.
            e.Handled = true;
            ShowSlopeMenu(cell);
        }

        /// <summary>
        /// Builds a fresh slope menu from SelectedSlopeMarkups on every opening. With no eligible
        /// markups, the menu shows only a disabled notice.
        /// </summary>
        private void ShowSlopeMenu(UIElement target)
        {
            var markups = ViewModel.SelectedSlopeMarkups;
            var menu = new ContextMenu { PlacementTarget = target, Placement = PlacementMode.MousePoint };
            if (markups.Count == 0)
            {
                menu.Items.Add(new MenuItem { Header = "Наклон има само при линиите и площите", IsEnabled = false });
                menu.IsOpen = true;
                return;
            }
            // single stays null both for multi-selections and for one markup without a slope. In
            // that last case neither header is added, so the menu starts directly with the ratio
            // and degrees items.
            var single = markups.Count == 1 ? markups[0].Slope : null;
            if (single != null)
            {
                menu.Items.Add(new MenuItem
                {
                    Header = string.Format("Наклон {0} · коефициент {1:0.0000}", single, single.Factor),
                    IsEnabled = false
                });
            }
            else if (markups.Count > 1)
            {
                menu.Items.Add(new MenuItem
                {
                    Header = string.Format("Наклон на {0} избрани", markups.Count),
                    IsEnabled = false
                });
            }
            // A separator is added only after a header, so the menu never starts with one.
            if (menu.Items.Count > 0)
                menu.Items.Add(new Separator());
            var ratio = new MenuItem { Header = "Отношение (напр. 5:100)…" };
            var degrees = new MenuItem { Header = "Ъгъл в градуси…" };
            // Clearing the slope is offered only when at least one selected markup has a slope.
            var none = new MenuItem
            {
                Header = "Без наклон",
                IsEnabled = markups.Any(x => x.Slope != null)
            };
            // The click handlers read ViewModel when clicked, so they act on whatever view model
            // is bound at that moment.
            ratio.Click += (a, b) => ViewModel.EditSelectedSlope(SlopeKind.Ratio);
            degrees.Click += (a, b) => ViewModel.EditSelectedSlope(SlopeKind.Angle);
            none.Click += (a, b) => ViewModel.EditSelectedSlope(null);
            menu.Items.Add(ratio);
            menu.Items.Add(degrees);
            menu.Items.Add(new Separator());
            menu.Items.Add(none);
            menu.IsOpen = true;
        }

        /// <summary>
        /// Cancels edits that do not apply to the row. Text is editable only on text markups, slope
        /// only where CanHaveSlope is true, and step and direction only on series markups. A row
        /// without a MarkupModel cancels all three.
        /// </summary>
        private void MarkupsGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            var markup = e.Row?.Item as MarkupModel;
            if (e.Column == ColText)
            {
                if (markup == null || markup.Type != MarkupType.Text)
                    e.Cancel = true;
            }
            if (e.Column == ColSlope)
            {
                if (markup == null || !markup.CanHaveSlope)
                    e.Cancel = true;
            }
            if (e.Column == ColStep || e.Column == ColDirection)
            {
                if (markup == null || !markup.IsSeries)
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Selecting a schedule row selects its source markup, looked up by MarkupId. Rows whose id
        /// matches no markup change nothing.
        /// </summary>
        private void RebarGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var row = RebarGrid.SelectedItem as RebarScheduleRow;
            if (ViewModel == null || row == null || !ReferenceEquals(e.OriginalSource, RebarGrid))
                return;
            var markup = ViewModel.Model.Markups.FirstOrDefault(x => x.Id == row.MarkupId);
            if (markup != null)
                ViewModel.SelectMarkup(markup);
        }

        private void RebarPrintButton_Click(object sender, RoutedEventArgs e)
        {
            // Printing is skipped when there is no schedule or it has no rows.
            if (ViewModel != null && ViewModel.RebarSchedule != null && ViewModel.RebarSchedule.Rows.Count > 0)
                RebarSchedulePrinter.Print(ViewModel.RebarSchedule, ViewModel.DocumentTitle);
        }

        private void EstimateTemplatesButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the ContextMenu set on the button in markup and opens it on a plain click.
            var menu = EstimateTemplatesButton.ContextMenu;
            if (menu == null)
                return;
            menu.PlacementTarget = EstimateTemplatesButton;
            menu.Placement = PlacementMode.Bottom;
            // A ContextMenu is shown in its own popup and does not inherit DataContext, so it is
            // given the panel's DataContext for its bindings.
            menu.DataContext = DataContext;
            menu.IsOpen = true;
        }

        private void RebarExcelButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.ExportRebarScheduleExcel();
        }

        private void TimberGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var row = TimberGrid.SelectedItem as TimberScheduleRow;
            if (ViewModel == null || row == null || !ReferenceEquals(e.OriginalSource, TimberGrid))
                return;
            var markup = ViewModel.Model.Markups.FirstOrDefault(x => x.Id == row.MarkupId);
            if (markup != null)
                ViewModel.SelectMarkup(markup);
        }

        private void SteelGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var row = SteelGrid.SelectedItem as SteelScheduleRow;
            // Steel rows with an empty MarkupId are skipped before the lookup, along with missing
            // rows and bubbled events.
            if (ViewModel == null || row == null || row.MarkupId == Guid.Empty
                || !ReferenceEquals(e.OriginalSource, SteelGrid))
                return;
            var markup = ViewModel.Model.Markups.FirstOrDefault(x => x.Id == row.MarkupId);
            if (markup != null)
                ViewModel.SelectMarkup(markup);
        }

        private void SteelUserProfiles_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.OpenUserSteelProfiles();
        }

        private void SteelExcelButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.ExportSteelScheduleExcel();
        }

        private void TimberExcelButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.ExportTimberScheduleExcel();
        }

        // Manual override of wood suspects.
        private void TimberSuspectsTimber_Click(object sender, RoutedEventArgs e)
        {
            // Marks the pending wood suspects as timber through the view model; the sibling
            // handler marks them as other material.
            if (ViewModel != null)
                ViewModel.ResolveTimberSuspects(MarkupMaterial.Timber);
        }

        private void TimberSuspectsOther_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.ResolveTimberSuspects(MarkupMaterial.Other);
        }

        /// <summary>
        /// A double-click on an editable cell is left to the grid. A double-click on a read-only
        /// cell or on row space outside any cell asks for the markup to be shown.
        /// </summary>
        private void MarkupsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var row = PagesPanelView.FindParent<DataGridRow>(e.OriginalSource as DependencyObject);
            var markup = row?.DataContext as MarkupModel;
            var cell = PagesPanelView.FindParent<DataGridCell>(e.OriginalSource as DependencyObject);
            if (markup == null || (cell != null && !cell.Column.IsReadOnly))
                return;
            RaiseShowMarkup(markup);
        }

        private void ShowOnDrawing_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null && ViewModel.Model.SelectedMarkup != null)
                RaiseShowMarkup(ViewModel.Model.SelectedMarkup);
        }

        private void RaiseShowMarkup(MarkupModel markup)
        {
            // The delegate is read into a local once, so the null check and the call use the same
            // handler list.
            var handler = ShowMarkupRequested;
            if (handler != null)
                handler(this, new MarkupEventArgs(markup));
        }

        /// <summary>
        /// Builds a menu with one add item per CustomColumnKind value. When the document already
        /// has custom columns, it adds a submenu with one remove item per column.
        /// </summary>
        private void AddColumnButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;
            var menu = new ContextMenu { PlacementTarget = AddColumnButton, Placement = PlacementMode.Bottom };
            foreach (CustomColumnKind kind in Enum.GetValues(typeof(CustomColumnKind)))
            {
                // Each lambda captures its own copy of the loop value, so each item acts on its
                // own kind or column.
                var current = kind;
                var item = new MenuItem { Header = QuantitiesText.Describe(kind) + "…" };
                item.Click += (a, b) => ViewModel.AddCustomColumn(current);
                menu.Items.Add(item);
            }
            var existing = ViewModel.Model.Document.CustomColumns.ToList();
            if (existing.Count > 0)
            {
                menu.Items.Add(new Separator());
                var removeMenu = new MenuItem { Header = "Махни колона" };
                foreach (var column in existing)
                {
                    var current = column;
                    var item = new MenuItem { Header = column.Header };
                    item.Click += (a, b) => ViewModel.RemoveCustomColumn(current);
                    removeMenu.Items.Add(item);
                }
                menu.Items.Add(removeMenu);
            }
            menu.IsOpen = true;
        }

        private void GroupButton_Click(object sender, RoutedEventArgs e)
        {
            // Clicking a ToggleButton flips IsChecked by itself, but here the click only opens a
            // menu. The check state is reset to the real grouping state.
            GroupButton.IsChecked = ViewModel != null && ViewModel.IsGrouped;
            if (ViewModel == null)
                return;
            // In rebar view mode the menu lists the rebar grouping options and writes the rebar
            // selection instead of the markup one.
            var isRebar = ViewModel.Model.SelectedDataViewMode == DataViewMode.Rebar;
            var options = isRebar ? ViewModel.RebarGroupOptionList : ViewModel.GroupOptions;
            var current = isRebar ? ViewModel.SelectedRebarGroupOption : ViewModel.SelectedGroupOption;
            var menu = new ContextMenu { PlacementTarget = GroupButton, Placement = PlacementMode.Bottom };
            menu.Items.Add(new MenuItem { Header = "Групиране с междинни суми", IsEnabled = false });
            menu.Items.Add(new Separator());
            foreach (var option in options)
            {
                var target = option;
                var item = new MenuItem
                {
                    Header = option.DisplayName,
                    IsCheckable = true,
                    IsChecked = ReferenceEquals(option, current)
                };
                item.Click += (a, b) =>
                {
                    if (isRebar)
                        ViewModel.SelectedRebarGroupOption = target;
                    else
                        ViewModel.SelectedGroupOption = target;
                    // After a choice, the toggle again mirrors whether any grouping is active.
                    GroupButton.IsChecked = ViewModel.IsGrouped;
                };
                menu.Items.Add(item);
                // A separator follows every option that has no levels, setting the ungrouped
                // choice apart from the real groupings.
                if (option.Levels.Count == 0)
                    menu.Items.Add(new Separator());
            }
            menu.IsOpen = true;
        }

        private void ColumnsButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;
            // StaysOpenOnClick on the items lets several columns be toggled in one opening of the
            // menu.
            var menu = new ContextMenu { PlacementTarget = ColumnsButton, Placement = PlacementMode.Bottom };
            foreach (var option in ViewModel.TableColumnOptions)
            {
                var current = option;
                var item = new MenuItem
                {
                    Header = option.Header,
                    IsCheckable = true,
                    IsChecked = option.IsVisible,
                    StaysOpenOnClick = true
                };
                item.Click += (a, b) =>
                {
                    ViewModel.ToggleTableColumnVisibility(current);
                    item.IsChecked = current.IsVisible;
                    // The grid is rebuilt directly, so each toggle shows at once while the menu is
                    // still open.
                    RebuildGridColumns();
                };
                menu.Items.Add(item);
            }
            menu.IsOpen = true;
        }

        /// <summary>
        /// Applies TableColumnOptions to the grid. Built-in columns are shown or collapsed by key,
        /// and custom columns are removed and recreated.
        /// </summary>
        private void RebuildGridColumns()
        {
            if (ViewModel == null || !IsLoaded)
                return;
            // Maps option keys to the XAML columns. Keys missing from this map are skipped by
            // TryGetValue.
            var columns = new Dictionary<string, DataGridColumn>(StringComparer.OrdinalIgnoreCase)
            {
                { "page", ColPage },
                { "type", ColType },
                { "color", ColColor },
                { "visible", ColVisible },
                { "drawing", ColDrawing },
                { "subject", ColSubject },
                { "text", ColText },
                { "quantity", ColQuantity },
                { "unit", ColUnit },
                { "height", ColHeight },
                { "width", ColWidth },
                { "step", ColStep },
                { "direction", ColDirection },
                { "material", ColMaterial },
                { "profile", ColProfile },
                { "grade", ColGrade },
                { "mark", ColMark },
                { "metal", ColMetal },
                { "unitmass", ColUnitMass },
                { "steelweight", ColSteelWeight },
                { "surface", ColSurface },
                { "slope", ColSlope },
                { "slopefactor", ColSlopeFactor },
                { "length", ColLength },
                { "area", ColArea },
                { "volume", ColVolume },
                { "framing", ColFraming },
                { "notes", ColNotes }
            };
            foreach (var option in ViewModel.TableColumnOptions.Where(x => !x.IsCustom))
            {
                DataGridColumn column;
                // Example: "grade" set visible while HasSteel is false is collapsed, but "length"
                // set visible is shown. Collapsed columns stay in the grid, so their positions and
                // settings are kept.
                if (columns.TryGetValue(option.Key, out column))
                    column.Visibility = option.IsVisible && (ViewModel.HasSteel || !SteelColumnKeys.Contains(option.Key))
                        ? Visibility.Visible : Visibility.Collapsed;
            }
            // Custom columns are recreated on every rebuild, so changed headers, kinds or removals
            // show up here.
            foreach (var column in _customGridColumns)
                MarkupsGrid.Columns.Remove(column);
            _customGridColumns.Clear();
            // Custom columns go just before notes, or at the end if notes is not in the grid.
            // Example: notes at index 27 with custom columns A and B puts A at 27 and B at 28, and
            // notes moves to 29.
            var index = MarkupsGrid.Columns.IndexOf(ColNotes);
            if (index < 0)
                index = MarkupsGrid.Columns.Count;
            foreach (var option in ViewModel.TableColumnOptions.Where(x => x.IsCustom && x.IsVisible))
            {
                var column = CreateCustomColumn(option.CustomColumn);
                _customGridColumns.Add(column);
                MarkupsGrid.Columns.Insert(index++, column);
            }
        }

        /// <summary>
        /// Builds a text column bound through the row's indexer with the column's Key. Formula
        /// columns are read-only with a OneWay binding. Other kinds bind TwoWay and write back when
        /// the editor loses focus.
        /// </summary>
        private DataGridTextColumn CreateCustomColumn(CustomColumnModel custom)
        {
            var isFormula = custom.Kind == CustomColumnKind.Formula;
            var column = new DataGridTextColumn
            {
                Header = custom.Header,
                Width = 130,
                IsReadOnly = isFormula,
                Binding = new Binding("[" + custom.Key + "]")
                {
                    Mode = isFormula ? BindingMode.OneWay : BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                }
            };
            // Text columns use the TextCell style and every other kind uses NumberCell.
            // FindResource throws if the style cannot be found.
            column.ElementStyle = (Style)FindResource(
                custom.Kind == CustomColumnKind.Text ? "TextCell" : "NumberCell");
            column.EditingElementStyle = (Style)FindResource("EditCell");
            if (isFormula)
                column.Header = custom.Header + " (ƒ)";
            return column;
        }
    }
}
