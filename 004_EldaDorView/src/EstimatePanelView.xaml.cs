/*
 * Code-behind for the estimate grid. It turns key presses into view-model commands, decides which
 * cells may enter editing, and starts an edit when the view model raises EditRequested.
 * DataContextChanged moves the EditRequested subscription to the current EstimateViewModel. Typing
 * a printable character on a row's query cell starts editing, and the character is carried through
 * _pendingText into the QueryTextBox, which consumes it once. Clicks in the checks bar and in the
 * row details are passed to view-model methods.
 */
using PECore;
using EldaDor;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace EldaDorView
{
    /// <summary>
    /// Работната площ на спецификацията: лента с проверки,
    /// Excel-подобна мрежа и панел за избрания ред.
    /// </summary>
    public partial class EstimatePanelView : UserControl
    {
        /// <summary>
        /// Kept so the EditRequested handler can be removed from the old view model when
        /// DataContext changes.
        /// </summary>
        private EstimateViewModel _boundViewModel;
        /// <summary>
        /// Character that started an edit. PreviewTextInput sets it, and PreparingCellForEdit
        /// clears it and appends it to the query text.
        /// </summary>
        private string _pendingText;

        public EstimatePanelView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) => Attach(DataContext as EstimateViewModel);
        }

        private EstimateViewModel ViewModel => DataContext as EstimateViewModel;

        public bool IsEditing
        {
            get
            {
                // True only when keyboard focus is inside a cell that is in edit mode; focus
                // outside any cell gives false.
                var cell = PagesPanelView.FindParent<DataGridCell>(Keyboard.FocusedElement as DependencyObject);
                return cell != null && cell.IsEditing;
            }
        }

        public bool ContainsFocus => EstimateGrid.IsKeyboardFocusWithin;

        private void Attach(EstimateViewModel viewModel)
        {
            // The old subscription is removed first so a replaced view model no longer drives this
            // view.
            if (_boundViewModel != null)
                _boundViewModel.EditRequested -= ViewModel_EditRequested;
            _boundViewModel = viewModel;
            if (_boundViewModel != null)
                _boundViewModel.EditRequested += ViewModel_EditRequested;
        }

        private void EstimateGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Editing rules: a Section may edit only its name, Child and Total items never, and a
            // Row anything except the quantity, plus the rounding when its query already sets it.
            var item = e.Row == null ? null : e.Row.Item as EstimateItem;
            if (item == null) { e.Cancel = true; return; }
            if (item.IsSection)
            {
                e.Cancel = e.Column != ColName;
                return;
            }
            if (!item.IsRow) { e.Cancel = true; return; }
            // Количеството е резултат и не се редактира; закръглянето,
            // зададено в заявката, също.
            if (e.Column == ColQuantity || (e.Column == ColDecimals && item.HasQueryDecimals))
                e.Cancel = true;
        }

        private void EstimateGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            var element = e.EditingElement;
            // Read and cleared before the deferred action, so the character is used at most once
            // even when the edited cell holds no QueryTextBox.
            string pending = _pendingText;
            _pendingText = null;
            // Input priority lets the editing template load first. For columns without a
            // QueryTextBox the action returns; otherwise the caret goes to the end so typing
            // continues after the carried character.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                var query = FindChild<QueryTextBox>(element);
                if (query == null) return;
                query.Focus();
                if (!string.IsNullOrEmpty(pending))
                    query.Text = (query.Text ?? string.Empty) + pending;
                query.CaretIndex = query.Text.Length;
            }));
        }

        private void EstimateGrid_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Skips input while a cell is editing and skips control characters; only the query
            // cell of a Row starts an edit this way.
            if (IsEditing || string.IsNullOrEmpty(e.Text) || char.IsControl(e.Text[0])) return;
            var item = EstimateGrid.CurrentItem as EstimateItem;
            if (item == null || !item.IsRow || EstimateGrid.CurrentColumn != ColQuery) return;
            _pendingText = e.Text;
            // If BeginEdit is refused, the pending character is dropped so it cannot leak into a
            // later edit.
            if (EstimateGrid.BeginEdit()) e.Handled = true;
            else _pendingText = null;
        }

        private void EstimateGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            EstimateViewModel vm = ViewModel;
            if (vm == null) return;
            // Alt combinations arrive as Key.System with the real key in SystemKey, so without
            // this Alt+Up and Alt+Down would never match.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            ModifierKeys modifiers = Keyboard.Modifiers;
            bool editing = IsEditing;

            if (key == Key.Return && modifiers == ModifierKeys.Control)
            {
                // Ctrl+Enter also works while editing: the row is committed first so the typed
                // value reaches the model before a row is added.
                if (editing) EstimateGrid.CommitEdit(DataGridEditingUnit.Row, true);
                Execute(vm.AddRowCommand, e);
                return;
            }
            // All other shortcuts are skipped while editing, so Delete, Insert and Enter act
            // inside the text box.
            if (editing) return;
            if (modifiers == ModifierKeys.Alt && key == Key.Up) { Execute(vm.MoveUpCommand, e); return; }
            if (modifiers == ModifierKeys.Alt && key == Key.Down) { Execute(vm.MoveDownCommand, e); return; }
            if (modifiers == ModifierKeys.Control && key == Key.D) { Execute(vm.DuplicateCommand, e); return; }
            if (modifiers == ModifierKeys.None)
            {
                switch (key)
                {
                    case Key.Insert:
                        Execute(vm.AddRowCommand, e);
                        break;
                    case Key.Delete:
                        Execute(vm.DeleteCommand, e);
                        break;
                    case Key.Return:
                        // Enter отваря заявката за редактиране.
                        if (EstimateGrid.CurrentColumn == ColQuery
                            && EstimateGrid.CurrentItem is EstimateItem
                            && ((EstimateItem)EstimateGrid.CurrentItem).IsRow)
                        {
                            EstimateGrid.BeginEdit();
                            e.Handled = true;
                        }
                        // Enter on other columns is left unhandled, so the grid's own behaviour
                        // applies.
                        break;
                }
            }
        }

        private static void Execute(HomeCommand command, KeyEventArgs e)
        {
            if (command.CanExecute()) command.Execute();
            // The key is marked handled even when the command cannot run, so the grid does not act
            // on it.
            e.Handled = true;
        }

        private void ViewModel_EditRequested(object sender, EstimateEditEventArgs e)
        {
            // По-нисък приоритет от рендера: колоната, редът и
            // генерираният контейнер вече съществуват, когато се търси
            // редактиращото поле.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // Does nothing when the column name is unknown or the item has left the grid by
                // the time this runs. The order matters: select, scroll, then UpdateLayout so the
                // row container exists before setting the current cell, focusing and beginning the
                // edit.
                DataGridColumn column = ColumnOf(e.Column);
                if (e.Item == null || column == null || !EstimateGrid.Items.Contains(e.Item))
                    return;
                EstimateGrid.SelectedItem = e.Item;
                EstimateGrid.ScrollIntoView(e.Item, column);
                EstimateGrid.UpdateLayout();
                EstimateGrid.CurrentCell = new DataGridCellInfo(e.Item, column);
                EstimateGrid.Focus();
                EstimateGrid.BeginEdit();
            }));
        }

        private DataGridColumn ColumnOf(string name)
        {
            // Only these five names lead to an edit; any other name, including quantity or
            // rounding, returns null.
            switch (name)
            {
                case "Code": return ColCode;
                case "Name": return ColName;
                case "Unit": return ColUnit;
                case "Query": return ColQuery;
                case "Note": return ColNote;
                default: return null;
            }
        }

        /// <summary>
        /// Отива на реда на избраното нарушение и го превърта във видимото.
        /// </summary>
        private void Check_Click(object sender, RoutedEventArgs e)
        {
            var item = ((FrameworkElement)sender).DataContext as EstimateCheckItem;
            if (ViewModel == null || item == null) return;
            // GoToCheck changes the selection, and the grid is scrolled to the new selection
            // afterwards.
            ViewModel.GoToCheck(item);
            if (ViewModel.SelectedItem != null) EstimateGrid.ScrollIntoView(ViewModel.SelectedItem);
        }

        /// <summary>
        /// Показва маркировките на избрания ред върху чертежа.
        /// </summary>
        private void ShowOnDrawing_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null && ViewModel.ShowOnDrawingCommand.CanExecute())
                ViewModel.ShowOnDrawingCommand.Execute();
        }

        /// <summary>
        /// Показва избраната приносителна добавка.
        /// </summary>
        private void Contribution_Click(object sender, RoutedEventArgs e)
        {
            var item = ((FrameworkElement)sender).DataContext as EstimateContributionItem;
            // The item may be null and is passed on as is.
            if (ViewModel != null) ViewModel.ShowContribution(item);
        }

        private static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Depth-first search that includes the starting element and returns the first match.
            if (parent == null) return null;
            var match = parent as T;
            if (match != null) return match;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                T found = FindChild<T>(VisualTreeHelper.GetChild(parent, i));
                if (found != null) return found;
            }
            return null;
        }
    }

    /// <summary>Едно нарушение от проверките: текст и дали е грешка.</summary>
    public sealed class EstimateCheckItem
    {
        public EstimateCheckItem(EldaDor.EstimateCheck check)
        {
            Check = check;
        }

        public EldaDor.EstimateCheck Check { get; private set; }
        /// <summary>
        /// Only blocking checks count as errors and get the red, semi-bold style.
        /// </summary>
        public bool IsError => Check.Severity == EstimateCheckSeverity.Error;
        public string Message => Check.Message;
    }
}
