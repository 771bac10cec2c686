/*
 * Extends DataGrid with fixed defaults, columns rebuilt from a bindable ColumnsSource, grouping on
 * a property path, per-cell read-only rules and a RowEditEnded notice posted after a row edit
 * ends. Row reordering runs as a sequence of mouse handlers that share the drag fields: button
 * down arms a drag, a move past the system drag distance starts DoDragDrop with the selected items
 * in display order, and button up applies a deferred selection change if no drag started. While
 * dragging, HitRow finds the target row and position, RowsDropping may veto, RowDropAdorner draws
 * the marker and a timer scrolls near the edges. The grid never moves items itself; RowsDropped
 * subscribers do.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace PETheme.Controls
{
    /// <summary>
    /// Grille data déclarative.
    /// Les colonnes sont alimentées soit par les colonnes déclarées dans le XAML,
    /// soit par la propriété ColumnsSource (recréées à chaque changement de la source).
    /// </summary>
    public class PEDataGrid : DataGrid
    {
        /// <summary>
        /// Estimated header height in pixels, used only by UpdateAutoScroll: the upward scroll zone
        /// ends 40 px below it, so any pointer y under 76 scrolls up.
        /// </summary>
        private const double ColumnHeaderHeightGuess = 36;

        /// <summary>
        /// True while the grid is unloaded and no longer follows ColumnsSource changes.
        /// </summary>
        private bool _columnsSourceDetached;

        static PEDataGrid()
        {
            // Style appliqué implicitement sur l’ensemble des PEDataGrid.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PEDataGrid), new FrameworkPropertyMetadata(typeof(PEDataGrid)));
        }

        /// <summary>
        /// These are local values, so they take precedence over setters for the same properties in
        /// the default or application style.
        /// </summary>
        public PEDataGrid()
        {
            // Le style est lié par référence de ressource : un style implicite personnalisé
            // déclaré par l’application peut ainsi s’appliquer.
            SetResourceReference(StyleProperty, typeof(PEDataGrid));
            // With generation off, the only columns are those declared in markup or supplied by
            // ColumnsSource.
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            HeadersVisibility = DataGridHeadersVisibility.Column;
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal;
            SelectionUnit = DataGridSelectionUnit.FullRow;
            SelectionMode = DataGridSelectionMode.Extended;
            EnableRowVirtualization = true; // grandes listes fluides
            // With column virtualization off, a realized row has a container for every cell, which
            // FocusSelectedCell relies on when it walks cells by column index.
            EnableColumnVirtualization = false;
            VirtualizingPanel.SetIsVirtualizing(this, true);
            // Recycling : conteneurs de lignes réutilisés pendant le défilement.
            VirtualizingPanel.SetVirtualizationMode(this, VirtualizationMode.Recycling);
            // Pixel scrolling makes vertical offsets pixel-based, so each auto-scroll tick moves
            // 24 pixels rather than 24 rows.
            VirtualizingPanel.SetScrollUnit(this, ScrollUnit.Pixel);

            // Without AllowDrop the grid receives no DragOver or Drop events, and reordering could
            // not happen.
            AllowDrop = true;

            // Queued at Loaded priority so the restore runs after the newly shown grid has been
            // laid out and its columns have a DisplayValue to compare.
            IsVisibleChanged += (sender, e) =>
                {
                    if ((bool)e.NewValue)
                        Dispatcher.BeginInvoke(new Action(RestoreColumnWidths), DispatcherPriority.Loaded);
                };

            SizeChanged += (sender, e) =>
                {
                    // Only widening can leave room for squeezed columns to return to their chosen
                    // widths, so shrinking is ignored.
                    if (e.WidthChanged && e.NewSize.Width > e.PreviousSize.Width)
                        RestoreColumnWidths();
                };

            // While unloaded the grid stops following ColumnsSource; it follows it again, and
            // catches up on missed changes, when loaded once more.
            Loaded += (sender, e) =>
                {
                    INotifyCollectionChanged source = ColumnsSource as INotifyCollectionChanged;
                    if (source != null)
                    {
                        source.CollectionChanged -= ColumnsSource_CollectionChanged;
                        source.CollectionChanged += ColumnsSource_CollectionChanged;
                        if (_columnsSourceDetached)
                            ReloadColumns();
                    }
                    _columnsSourceDetached = false;
                };

            Unloaded += (sender, e) =>
                {
                    INotifyCollectionChanged source = ColumnsSource as INotifyCollectionChanged;
                    if (source != null)
                        source.CollectionChanged -= ColumnsSource_CollectionChanged;
                    _columnsSourceDetached = true;
                };
        }

        /// <summary>
        /// Restaure les largeurs choisies par l’utilisateur après un cycle d’occultation :
        /// lorsque la largeur disponible repasse au-dessus de la somme des colonnes absolues, les
        /// colonnes étoiles reprennent leur délimitation.
        /// </summary>
        private void RestoreColumnWidths()
        {
            // A column counts as squeezed when it displays more than half a pixel below its
            // requested absolute width; for example Value 120 with DisplayValue 80 is reassigned
            // 120. A NaN DisplayValue means the column has not been measured yet, so it is
            // skipped.
            bool changed = false;
            foreach (DataGridColumn column in Columns)
            {
                DataGridLength width = column.Width;
                if (width.IsAbsolute && !double.IsNaN(width.DisplayValue) && width.DisplayValue < width.Value - 0.5)
                {
                    // Assigning a new length equal to the requested one makes the grid lay the
                    // column out again at that width.
                    column.Width = new DataGridLength(width.Value, width.UnitType);
                    changed = true;
                }
            }

            // Star columns are reassigned only when some absolute column was restored, so their
            // shares are recomputed from the width that is left.
            if (changed)
                foreach (DataGridColumn column in Columns)
                    if (column.Width.IsStar)
                        column.Width = new DataGridLength(column.Width.Value, DataGridLengthUnitType.Star);
        }

        public static readonly DependencyProperty GroupMemberPathProperty =
            DependencyProperty.Register(
                "GroupMemberPath", typeof(string), typeof(PEDataGrid),
                new FrameworkPropertyMetadata(null, OnGroupMemberPathChanged));

        /// <summary>Chemin de la propriété selon laquelle les lignes sont groupées.</summary>
        public string GroupMemberPath
        {
            get { return (string)GetValue(GroupMemberPathProperty); }
            set { SetValue(GroupMemberPathProperty, value); }
        }

        /// <summary>
        /// Changing the path at runtime reapplies grouping immediately.
        /// </summary>
        private static void OnGroupMemberPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PEDataGrid)d).ApplyGrouping();
        }

        /// <summary>
        /// The base call installs the new source first, so the grouping below applies to the view
        /// over the new items.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ApplyGrouping();
        }

        /// <summary>
        /// A null or empty path returns at once, without touching existing group descriptions.
        /// Otherwise any existing descriptions are replaced by a single one on the path.
        /// </summary>
        private void ApplyGrouping()
        {
            if (string.IsNullOrEmpty(GroupMemberPath))
                return;

            Items.GroupDescriptions.Clear();
            Items.GroupDescriptions.Add(new PropertyGroupDescription(GroupMemberPath));
            // The themed group style is added only when none is declared, so a GroupStyle from
            // markup wins and repeated calls do not stack styles.
            if (GroupStyle.Count == 0)
            {
                GroupStyle style = TryFindResource("PE.Grid.GroupStyle") as GroupStyle;
                if (style != null)
                    GroupStyle.Add(style);
            }
            // Keeps row virtualization active while groups are shown.
            VirtualizingPanel.SetIsVirtualizingWhenGrouping(this, true);
        }

        /// <summary>
        /// Attached and inherited, so cells and their templates below the grid can read the value.
        /// The default equals the non-compact padding that OnIsCompactChanged restores.
        /// </summary>
        public static readonly DependencyProperty CellPaddingProperty =
            DependencyProperty.RegisterAttached(
                "CellPadding", typeof(Thickness), typeof(PEDataGrid),
                new FrameworkPropertyMetadata(new Thickness(10, 9, 10, 9), FrameworkPropertyMetadataOptions.Inherits));

        public static Thickness GetCellPadding(DependencyObject element)
        {
            return (Thickness)element.GetValue(CellPaddingProperty);
        }

        public static void SetCellPadding(DependencyObject element, Thickness value)
        {
            element.SetValue(CellPaddingProperty, value);
        }

        public static readonly DependencyProperty ColumnsSourceProperty =
            DependencyProperty.Register(
                "ColumnsSource", typeof(IEnumerable), typeof(PEDataGrid),
                new FrameworkPropertyMetadata(null, OnColumnsSourceChanged));

        public static readonly DependencyProperty IsCompactProperty =
            DependencyProperty.Register(
                "IsCompact", typeof(bool), typeof(PEDataGrid),
                new FrameworkPropertyMetadata(false, OnIsCompactChanged));

        /// <summary>
        /// Read only when the left button goes down; with false, no drag is ever armed.
        /// </summary>
        public static readonly DependencyProperty IsRowDragEnabledProperty =
            DependencyProperty.Register(
                "IsRowDragEnabled", typeof(bool), typeof(PEDataGrid),
                new FrameworkPropertyMetadata(false));

        public IEnumerable ColumnsSource
        {
            get { return (IEnumerable)GetValue(ColumnsSourceProperty); }
            set { SetValue(ColumnsSourceProperty, value); }
        }

        public bool IsCompact
        {
            get { return (bool)GetValue(IsCompactProperty); }
            set { SetValue(IsCompactProperty, value); }
        }

        public bool IsRowDragEnabled
        {
            get { return (bool)GetValue(IsRowDragEnabledProperty); }
            set { SetValue(IsRowDragEnabledProperty, value); }
        }

        /// <summary>
        /// Levé au dépôt de lignes dans la grille, une fois le dépôt accepté par RowsDropping.
        /// </summary>
        public event EventHandler<RowsDroppedEventArgs> RowsDropped;

        /// <summary>Levé avant le dépôt : permet d'annuler le glisser-déposer.</summary>
        public event EventHandler<RowsDroppedEventArgs> RowsDropping;

        /// <summary>Levé après la validation d’une ligne ajoutée / modifiée dans la grille éditable.</summary>
        public event EventHandler<GridRowEditEndedEventArgs> RowEditEnded;

        /// <summary>
        /// The old collection is detached before the reload and the new one attached after it, so a
        /// replaced collection stops triggering reloads. A source without change notification is
        /// loaded once.
        /// </summary>
        private static void OnColumnsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PEDataGrid grid = (PEDataGrid)d;

            INotifyCollectionChanged old = e.OldValue as INotifyCollectionChanged;
            if (old != null)
                old.CollectionChanged -= grid.ColumnsSource_CollectionChanged;

            grid.ReloadColumns();

            INotifyCollectionChanged source = e.NewValue as INotifyCollectionChanged;
            if (source != null)
                source.CollectionChanged += grid.ColumnsSource_CollectionChanged;
        }

        /// <summary>
        /// Every change (add, remove, move or reset) rebuilds the whole column list rather than
        /// applying the delta.
        /// </summary>
        private void ColumnsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ReloadColumns();
        }

        /// <summary>
        /// Recrée les colonnes à partir de la source. Les colonnes venant d’une autre grille
        /// sont retirées de celle-ci avant d’être ajoutées : WPF n’accepte pas
        /// qu’une colonne soit partagée entre deux grilles.
        /// </summary>
        protected virtual void ReloadColumns()
        {
            // A pending row edit is committed before the columns it uses are cleared.
            if (CurrentCell.Column != null)
                CommitEdit(DataGridEditingUnit.Row, true);

            Columns.Clear();

            IEnumerable source = ColumnsSource;
            if (source == null)
                return;

            foreach (Object item in source)
            {
                DataGridColumn column = item as DataGridColumn;
                // Items that are not DataGridColumn instances are skipped without error.
                if (column == null)
                    continue;

                // The owner is read through the non-public DataGridOwner property by reflection;
                // if that lookup finds nothing, the column is added as it is.
                PropertyInfo owner = column.GetType().GetProperty("DataGridOwner", BindingFlags.Instance | BindingFlags.NonPublic);
                DataGrid previousOwner = owner != null ? owner.GetValue(column, null) as DataGrid : null;
                if (previousOwner != null && previousOwner != this)
                    previousOwner.Columns.Remove(column);

                Columns.Add(column);
            }
        }

        /// <summary>Colonne dont le UniqueName est donné, ou null.</summary>
        public GridColumn FindColumn(string uniqueName)
        {
            foreach (DataGridColumn column in Columns)
            {
                GridColumn gridColumn = column as GridColumn;
                if (gridColumn != null && gridColumn.UniqueName == uniqueName)
                    return gridColumn;
            }
            return null;
        }

        /// <summary>
        /// Un RowStyleSelector est masqué par le RowStyle déclaré sur le style de la grille :
        /// le nettoie pour laisser le placement au sélecteur.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // A local null RowStyle outranks the style's setter and leaves styling to the
            // selector; clearing the local value when the selector is removed brings the style's
            // RowStyle back.
            if (e.Property == DataGrid.RowStyleSelectorProperty)
            {
                if (e.NewValue != null)
                    SetValue(DataGrid.RowStyleProperty, null);
                else
                    ClearValue(DataGrid.RowStyleProperty);
            }
        }

        /// <summary>
        /// Sets CellPadding on the grid itself, and descendants inherit it: compact mode cuts the
        /// vertical padding from 9 to 5 and keeps 10 on the sides.
        /// </summary>
        private static void OnIsCompactChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PEDataGrid)d).SetValue(CellPaddingProperty, (bool)e.NewValue
                ? new Thickness(10, 5, 10, 5)
                : new Thickness(10, 9, 10, 9));
        }

        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            // Two checks run in order: the column's IsReadOnlyBinding evaluated against the row
            // item, then whether the column is bound to a read-only property of that item. Either
            // one cancels before the base call, so BeginningEdit subscribers never see the edit.
            // Columns that are not GridColumn go straight to the base.
            GridColumn gridColumn = e.Column as GridColumn;
            if (gridColumn != null && gridColumn.IsReadOnlyBinding != null && e.Row != null &&
                BindingEvaluator.IsTrue(gridColumn.IsReadOnlyBinding, e.Row.Item))
            {
                e.Cancel = true;
                return;
            }

            if (gridColumn != null && e.Row != null && gridColumn.IsBoundToReadOnlyProperty(e.Row.Item))
            {
                e.Cancel = true;
                return;
            }

            base.OnBeginningEdit(e);
        }

        protected override void OnRowEditEnding(DataGridRowEditEndingEventArgs e)
        {
            // The base call comes first so RowEditEnding subscribers can still cancel; a cancelled
            // edit raises no notice.
            base.OnRowEditEnding(e);
            if (e.Cancel)
                return;

            EventHandler<GridRowEditEndedEventArgs> handler = RowEditEnded;
            if (handler != null)
            {
                // The item, the action and the handler are captured now. The notice is posted at
                // Background priority, so it runs after the current edit-ending processing has
                // finished.
                object item = e.Row.Item;
                DataGridEditAction action = e.EditAction;
                Dispatcher.BeginInvoke(new Action(() =>
                    handler(this, new GridRowEditEndedEventArgs(item, action))),
                    DispatcherPriority.Background);
            }
        }

        #region Permutation de lignes (glisser-déposer, comme les boutons haut/bas)

        /// <summary>
        /// Pointer position at button down, in grid coordinates, compared against the drag
        /// threshold.
        /// </summary>
        private Point _dragStart;
        /// <summary>
        /// True from an eligible button down until the pointer passes the threshold or the button
        /// is released.
        /// </summary>
        private bool _dragArmed;
        /// <summary>
        /// Item whose selection reduction waits for button up; set only when pressing one item of a
        /// multi-selection without modifiers.
        /// </summary>
        private object _deferredSelect;
        /// <summary>
        /// Created on first use and removed in ClearDropIndicator.
        /// </summary>
        private RowDropAdorner _dropAdorner;
        private DispatcherTimer _autoScroll;
        /// <summary>
        /// Scroll direction read by the timer tick: -1 up, 1 down, 0 stopped.
        /// </summary>
        private double _autoScrollDelta;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // Disarming first means no state from an earlier gesture survives an ineligible click.
            _dragArmed = false;
            if (!IsRowDragEnabled)
                return;

            DataGridRow row = FindAncestor<DataGridRow>(e.OriginalSource as DependencyObject);
            // Clicks in a row being edited or on a button do not arm a drag, so editors and
            // buttons keep their normal behaviour.
            if (row == null || row.IsEditing || FindAncestor<ButtonBase>(e.OriginalSource as DependencyObject) != null)
                return;

            _dragStart = e.GetPosition(this);
            _dragArmed = true;
            _deferredSelect = null;

            // Dans une multi-sélection, cliquer sur un élément déjà sélectionné le conserve
            // parmi les éléments glissés ; la réduction à ce seul élément est différée au
            // relâchement, pour permettre de saisir l’ensemble sélectionné sans l’altérer.
            if (row.IsSelected && SelectedItems.Count > 1 && Keyboard.Modifiers == ModifierKeys.None)
            {
                _deferredSelect = row.Item;
                // Marking the event handled stops the DataGrid's own click handling from reducing
                // the selection at once; the grid is then focused explicitly.
                e.Handled = true;
                Focus();
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            // Read and cleared together, so a deferred item applies at most once.
            object deferred = _deferredSelect;
            _deferredSelect = null;

            // Aucun glissement : le clic différé applique la réduction de sélection.
            if (deferred != null && _dragArmed)
            {
                SelectedItems.Clear();
                SelectedItem = deferred;
                if (Columns.Count > 0)
                    CurrentCell = new DataGridCellInfo(deferred, Columns[0]);
            }
            _dragArmed = false;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (!_dragArmed || e.LeftButton != MouseButtonState.Pressed)
                return;

            Point position = e.GetPosition(this);
            // Below the system minimum distance on both axes the gesture is still a click.
            if (Math.Abs(position.X - _dragStart.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(position.Y - _dragStart.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            // Cleared before DoDragDrop so the later button up does not apply the deferred
            // selection.
            _dragArmed = false;
            _deferredSelect = null;

            List<object> ordered = SelectedItemsInOrder();
            if (ordered.Count == 0)
                return;

            DataObject data = new DataObject(typeof(RowDragData), new RowDragData(this, ordered));
            try
            {
                // DoDragDrop blocks until the drag ends; the finally block removes the marker and
                // stops auto-scroll even if a drop handler throws.
                DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
            }
            finally
            {
                ClearDropIndicator();
            }
        }

        /// <summary>Éléments sélectionnés dans l’ordre d’affichage de la grille.</summary>
        public List<object> SelectedItemsInOrder()
        {
            // A set makes the membership test cheap; walking Items then yields the current view
            // order, not the click order: selecting C then A gives [A, C].
            HashSet<object> selected = new HashSet<object>();
            foreach (object item in SelectedItems)
                selected.Add(item);

            List<object> ordered = new List<object>();
            foreach (object item in Items)
                if (selected.Contains(item))
                    ordered.Add(item);
            return ordered;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            RowDragData data = e.Data.GetData(typeof(RowDragData)) as RowDragData;
            // Data that is not RowDragData, or that comes from another grid, is refused and no
            // marker is drawn.
            if (data == null || data.Source != this)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            object target;
            RowDropPosition position;
            DataGridRow row = HitRow(e, out target, out position);

            RowsDroppedEventArgs args = new RowsDroppedEventArgs(data.Items, target, position);
            // Dropping onto one of the dragged rows is refused before RowsDropping is consulted.
            // RowsDropping runs on every drag-over event, not only at drop.
            if (target != null && data.Items.Contains(target))
                args.Cancel = true;
            if (!args.Cancel && RowsDropping != null)
                RowsDropping(this, args);

            if (args.Cancel)
            {
                e.Effects = DragDropEffects.None;
                ClearDropIndicator();
            }
            else
            {
                e.Effects = DragDropEffects.Move;
                ShowDropIndicator(row, position);
            }

            // Auto-scroll is updated even when the drop is refused, so the user can still scroll
            // toward a valid target.
            UpdateAutoScroll(e.GetPosition(this).Y);
            e.Handled = true;
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            ClearDropIndicator();
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            ClearDropIndicator();

            // The checks are repeated because the state may differ from the last drag-over, and
            // RowsDropping is raised again so it can still cancel the final drop.
            RowDragData data = e.Data.GetData(typeof(RowDragData)) as RowDragData;
            if (data == null || data.Source != this)
                return;

            object target;
            RowDropPosition position;
            HitRow(e, out target, out position);
            if (target != null && data.Items.Contains(target))
                return;

            RowsDroppedEventArgs args = new RowsDroppedEventArgs(data.Items, target, position);
            if (RowsDropping != null)
                RowsDropping(this, args);
            if (args.Cancel)
                return;

            // The grid reorders nothing itself; RowsDropped subscribers move the items.
            if (RowsDropped != null)
                RowsDropped(this, args);

            e.Handled = true;
        }

        /// <summary>Recevable à l’intérieur d’une ligne (dossier) → dépôt « dans ».</summary>
        protected virtual bool AllowsDropInside(object target)
        {
            // The base returns false, so only Before and After occur; an override returning true
            // enables the three-zone split in HitRow.
            return false;
        }

        /// <summary>
        /// Ligne survolée + position logique (Before/Inside/After). Au-delà de la dernière
        /// ligne : After sur cette dernière ligne (déplacement « tout en bas », comme le bouton).
        /// </summary>
        private DataGridRow HitRow(DragEventArgs e, out object target, out RowDropPosition position)
        {
            // Defaults used when the pointer is not over a row: After the last item. If the grid
            // is empty, both target and row stay null.
            target = null;
            position = RowDropPosition.After;

            DataGridRow row = FindAncestor<DataGridRow>(InputHitTest(e.GetPosition(this)) as DependencyObject);
            if (row == null)
            {
                if (Items.Count > 0)
                {
                    target = Items[Items.Count - 1];
                    // The last row's container may have been virtualized away; then the returned
                    // row is null and ShowDropIndicator clears the marker, though the target is
                    // still set.
                    row = ItemContainerGenerator.ContainerFromItem(target) as DataGridRow;
                }
                return row;
            }

            target = row.Item;
            Point offset = e.GetPosition(row);
            double height = row.ActualHeight;
            // For a row 30 pixels high, when inside drops are allowed, y below 7.5 is Before,
            // above 22.5 is After, and otherwise Inside; when they are not, y below 15 is Before.
            if (AllowsDropInside(target))
                position = offset.Y < height * 0.25 ? RowDropPosition.Before
                         : offset.Y > height * 0.75 ? RowDropPosition.After
                         : RowDropPosition.Inside;
            else
                position = offset.Y < height / 2 ? RowDropPosition.Before : RowDropPosition.After;
            return row;
        }

        private void ShowDropIndicator(DataGridRow row, RowDropPosition position)
        {
            if (row == null)
            {
                ClearDropIndicator();
                return;
            }

            // Without an adorner layer above the grid nothing is drawn, yet the drop itself can
            // still proceed.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer == null)
                return;

            // One adorner is reused for the whole drag and only its rectangle and position are
            // updated.
            if (_dropAdorner == null)
            {
                _dropAdorner = new RowDropAdorner(this);
                layer.Add(_dropAdorner);
            }

            // The row's origin is translated into grid coordinates because the adorner adorns the
            // grid, not the row.
            Point topLeft = row.TranslatePoint(new Point(0, 0), this);
            _dropAdorner.Update(new Rect(topLeft, new Size(row.ActualWidth, row.ActualHeight)), position);
        }

        private void ClearDropIndicator()
        {
            if (_dropAdorner != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null)
                    layer.Remove(_dropAdorner);
                _dropAdorner = null;
            }
            // Stopping the timer here ends auto-scroll whenever the drag leaves, drops or
            // finishes.
            if (_autoScroll != null)
                _autoScroll.Stop();
        }

        /// <summary>Défilement automatique hors de la zone visible pendant le glisser.</summary>
        private void UpdateAutoScroll(double y)
        {
            // With ActualHeight 400, y below 76 gives -1, y above 360 gives 1, and anything
            // between gives 0.
            _autoScrollDelta = y < ColumnHeaderHeightGuess + 40 ? -1 : (y > ActualHeight - 40 ? 1 : 0);
            if (_autoScrollDelta == 0)
            {
                if (_autoScroll != null)
                    _autoScroll.Stop();
                return;
            }

            if (_autoScroll == null)
            {
                _autoScroll = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(60) };
                // The tick reads the delta field, so a change of direction takes effect without
                // restarting the timer. Every 60 ms it moves 24 pixels.
                _autoScroll.Tick += (sender, e) =>
                {
                    // The first ScrollViewer found depth-first in the grid's template.
                    ScrollViewer viewer = FindChild<ScrollViewer>(this);
                    if (viewer != null)
                        viewer.ScrollToVerticalOffset(viewer.VerticalOffset + _autoScrollDelta * 24);
                };
            }
            _autoScroll.Start();
        }

        #endregion

        #region Utilitaires d’arbre visuel

        /// <summary>
        /// Includes the element itself. Visual and Visual3D nodes climb the visual tree; other
        /// nodes, such as text elements, climb the logical tree. A null input returns null.
        /// </summary>
        internal static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null)
            {
                T typed = element as T;
                if (typed != null)
                    return typed;

                element = element is Visual || element is Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }
            return null;
        }

        /// <summary>Met le focus clavier sur la cellule sélectionnée (navigation par flèches).</summary>
        public bool FocusSelectedCell()
        {
            // With no selection, only the grid gets the focus.
            if (SelectedItem == null)
                return Focus();

            // ScrollIntoView and UpdateLayout make the grid generate the row container before it
            // is looked up.
            ScrollIntoView(SelectedItem);
            UpdateLayout();
            DataGridRow row = ItemContainerGenerator.ContainerFromItem(SelectedItem) as DataGridRow;
            DataGridCellsPresenter presenter = FindChild<DataGridCellsPresenter>(row);
            // The first visible, focusable cell in column order that accepts focus wins; if none
            // does, or the row has no container, the grid itself is focused.
            if (presenter != null)
                for (int i = 0; i < Columns.Count; i++)
                {
                    DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(i) as DataGridCell;
                    if (cell != null && cell.IsVisible && cell.Focusable && cell.Focus())
                        return true;
                }
            return Focus();
        }

        /// <summary>
        /// Depth-first, pre-order search that never tests the root itself; it returns the first
        /// match or null.
        /// </summary>
        internal static T FindChild<T>(DependencyObject root) where T : DependencyObject
        {
            if (root == null)
                return null;

            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                T typed = child as T;
                if (typed != null)
                    return typed;

                typed = FindChild<T>(child);
                if (typed != null)
                    return typed;
            }
            return null;
        }

        #endregion
    }

    #region Drag & Drop de lignes

    /// <summary>Données portées par un glisser-déposer de lignes au sein d’une PEDataGrid.</summary>
    internal class RowDragData
    {
        /// <summary>
        /// Source lets a grid refuse drags started in another grid; Items holds the dragged rows in
        /// display order.
        /// </summary>
        public RowDragData(PEDataGrid source, IList<object> items)
        {
            Source = source;
            Items = items;
        }

        public PEDataGrid Source { get; private set; }
        public IList<object> Items { get; private set; }
    }

    /// <summary>Indicateur de dépôt dessiné au-dessus de la grille (ligne horizontale entre les lignes).</summary>
    internal class RowDropAdorner : Adorner
    {
        /// <summary>
        /// Rectangle of the target row in grid coordinates and the position that decides which
        /// shape is drawn.
        /// </summary>
        private Rect _row;
        private RowDropPosition _position;

        private static readonly Pen LinePen;
        private static readonly Brush InsideBrush;

        /// <summary>
        /// Frozen brushes and pen can be shared by every adorner instance and can no longer be
        /// changed.
        /// </summary>
        static RowDropAdorner()
        {
            SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(43, 87, 151));
            brush.Freeze();
            LinePen = new Pen(brush, 2);
            LinePen.Freeze();

            InsideBrush = new SolidColorBrush(Color.FromArgb(51, 43, 87, 151));
            InsideBrush.Freeze();
        }

        public RowDropAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // Not hit-testable, so InputHitTest in HitRow finds the rows beneath the marker.
            IsHitTestVisible = false;
        }

        public void Update(Rect row, RowDropPosition position)
        {
            _row = row;
            _position = position;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Inside fills a rounded rectangle over the row; Before draws a line on the top edge
            // and After on the bottom edge, each with a dot at the left end.
            switch (_position)
            {
                case RowDropPosition.Inside:
                    drawingContext.DrawRoundedRectangle(InsideBrush, LinePen, _row, 4, 4);
                    break;
                case RowDropPosition.Before:
                    drawingContext.DrawLine(LinePen, new Point(_row.Left, _row.Top), new Point(_row.Right, _row.Top));
                    drawingContext.DrawEllipse(LinePen.Brush, null, new Point(_row.Left + 4, _row.Top), 4, 4);
                    break;
                default:
                    drawingContext.DrawLine(LinePen, new Point(_row.Left, _row.Bottom), new Point(_row.Right, _row.Bottom));
                    drawingContext.DrawEllipse(LinePen.Brush, null, new Point(_row.Left + 4, _row.Bottom), 4, 4);
                    break;
            }
        }
    }

    #endregion

    /// <summary>
    /// Évalue un Binding isolément (DataContext = ligne).
    /// </summary>
    internal class BindingEvaluator : FrameworkElement
    {
        /// <summary>
        /// Value receives the binding's result; a binding without its own source resolves against
        /// the DataContext, which is set to the row item.
        /// </summary>
        private static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(BindingEvaluator), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// One instance per thread, because a WPF element belongs to the thread that created it.
        /// </summary>
        [ThreadStatic]
        private static BindingEvaluator _instance;

        internal static bool IsTrue(BindingBase binding, object item)
        {
            if (_instance == null)
                _instance = new BindingEvaluator();

            // The binding is applied, read at once and cleared, and the DataContext reset, so no
            // item stays referenced between calls.
            _instance.DataContext = item;
            _instance.SetBinding(ValueProperty, binding);
            object value = _instance.GetValue(ValueProperty);
            BindingOperations.ClearBinding(_instance, ValueProperty);
            _instance.DataContext = null;

            // Only a boolean true counts: null, a string "True" or any other value gives false.
            return value is bool && (bool)value;
        }
    }
}
