/*
 * Connects the search box's WPF events to the IndexQuickSearchViewModel held in DataContext and
 * decides when the result drop-down and the base filter popup are shown. Text reaches the view
 * model through the Query binding, while TextChanged, focus, visibility and DataContext changes
 * call UpdateDropDown, which derives the drop-down's open state and the box's look from focus,
 * HasQuery, IsVisible and the filter popup. Enter or a click goes to Add, or with Ctrl to
 * OpenInIndex, and Escape or a successful add ends in ReturnFocus. Once loaded, the control hooks
 * its host window for Ctrl+L and to close the popups when that window moves, resizes or
 * deactivates.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace PEDataBaseView
{
    /// <summary>
    /// The single Search box of the Index workspace. It runs the searches Data Indexes
    /// always ran (word match, the CMP filter, the bases to search) and adds the one
    /// thing that was missing - what it found is shown while the user is still typing.
    /// </summary>
    public partial class IndexQuickSearch : UserControl
    {
        /// <summary>
        /// The window whose events are hooked; comparing against it lets a repeated Loaded skip
        /// subscribing a second time, and FocusSearch uses it to bring that window forward.
        /// </summary>
        private Window _window;

        public IndexQuickSearch()
        {
            this.InitializeComponent();
            this.Loaded += IndexQuickSearch_Loaded;
            this.Unloaded += IndexQuickSearch_Unloaded;
            // UpdateDropDown requires IsVisible, and a newly set view model may already hold a
            // query, so both changes recompute the popup state.
            this.IsVisibleChanged += (e, g) => this.UpdateDropDown();
            this.DataContextChanged += (e, g) =>
            {
                this.UpdateHints();
                this.UpdateDropDown();
            };
        }

        /// <summary>
        /// The workspace has to take keyboard focus back to the estimate table.
        /// </summary>
        public event EventHandler FocusReturnRequested;

        /// <summary>
        /// Null whenever DataContext is not this view model, which is why every handler below
        /// checks it first.
        /// </summary>
        private IndexQuickSearchViewModel ViewModel => this.DataContext as IndexQuickSearchViewModel;

        public void FocusSearch()
        {
            // A hidden or disabled control is left alone, so Ctrl+L does nothing while the box
            // cannot take input.
            if (!this.IsVisible || !this.IsEnabled)
            {
                return;
            }
            if (_window != null && !_window.IsActive)
            {
                _window.Activate();
            }

            // Gaining keyboard focus raises QueryBox_FocusChanged, which refreshes the view model
            // and re-runs any existing query.
            this.QueryBox.Focus();
            Keyboard.Focus(this.QueryBox);
            // Selecting all means the next keystroke replaces the previous query.
            this.QueryBox.SelectAll();
        }

        private void IndexQuickSearch_Loaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            // Loaded can fire again after Unloaded; checking against the stored window keeps the
            // handlers from being attached twice to the same window.
            if (window == null || window == _window)
            {
                return;
            }

            _window = window;
            _window.PreviewKeyDown += this.Window_PreviewKeyDown;
            // The popup is a window in its own right: left behind when its owner
            // moves, it would stay where it was put.
            _window.LocationChanged += this.Window_Moved;
            _window.SizeChanged += this.Window_Moved;
            _window.Deactivated += this.Window_Deactivated;
        }

        /// <summary>
        /// Ctrl + L jumps into the search wherever keyboard focus is - to Windows this is
        /// the universal "type a web address" shortcut, so it has to work without the
        /// search box being focused first.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Equality with Control means only plain Ctrl+L counts; Ctrl+Shift+L passes through
            // untouched. The key is marked handled only when this control is visible.
            if (e.Key != Key.L || Keyboard.Modifiers != ModifierKeys.Control || !this.IsVisible)
            {
                return;
            }

            this.FocusSearch();
            e.Handled = true;
        }

        private void IndexQuickSearch_Unloaded(object sender, RoutedEventArgs e)
        {
            // A popup belongs to the window it was opened in - it has to be closed
            // before this control takes its own window down with it.
            this.DropDown.IsOpen = false;
            this.FilterPopup.IsOpen = false;
        }

        /// <summary>
        /// The popups are anchored to the box they belong to - a window that moves
        /// or resizes would otherwise leave them floating where they were opened.
        /// </summary>
        private void Window_Moved(object sender, EventArgs e)
        {
            this.DropDown.IsOpen = false;
            this.FilterPopup.IsOpen = false;
        }

        /// <summary>
        /// When another window or application takes over, the result list closes so it
        /// does not float above it.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.DropDown.IsOpen = false;
        }

        /// <summary>
        /// Clicking the box - including its fixed padding, which belongs to no input - gives
        /// the query the focus. A click that lands on the text click inside it.
        /// </summary>
        private void Box_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With the query already focused the click is left unhandled, so the text box keeps
            // its own caret and selection behaviour; otherwise the click focuses and selects the
            // whole query and is marked handled.
            if (!this.QueryBox.IsKeyboardFocusWithin)
            {
                this.FocusSearch();
                e.Handled = true;
            }
        }

        private void QueryBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.UpdateHints();
            this.UpdateDropDown();
        }

        private void QueryBox_FocusChanged(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Re-opening an applied search and having to press Refresh to run it is not
            // something to ask of someone - returning to the box re-checks it.
            var vm = ViewModel;
            // The handler runs for both gaining and losing focus; only gaining it closes the
            // filter popup and refreshes, while UpdateDropDown runs either way, so losing focus
            // closes the drop-down.
            if (this.QueryBox.IsKeyboardFocused && vm != null)
            {
                this.FilterPopup.IsOpen = false;
                vm.Refresh();
            }

            this.UpdateDropDown();
        }

        private void QueryBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var vm = ViewModel;
            if (vm == null)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Down:
                    // Arrow keys are handled so they move the highlight instead of the caret; the
                    // highlight stops at the first and last row.
                    vm.MoveHighlight(1);
                    e.Handled = true;
                    break;
                case Key.Up:
                    vm.MoveHighlight(-1);
                    e.Handled = true;
                    break;
                case Key.Return:
                    e.Handled = true;
                    // Enter is always consumed; with a blank or whitespace-only query it does
                    // nothing. HighlightedResult is null when nothing was found, which Add ignores
                    // and OpenInIndex passes on as no item.
                    if (!vm.HasQuery)
                    {
                        break;
                    }
                    // The bitmask test accepts Ctrl together with other modifiers, unlike the
                    // exact match used for Ctrl+L.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                    {
                        this.OpenInIndex(vm.HighlightedResult);
                    }
                    else
                    {
                        this.Add(vm.HighlightedResult);
                    }
                    break;
                case Key.Escape:
                    e.Handled = true;
                    // Escape works in two steps: the first clears the query, a second one with the
                    // box already empty hands focus back.
                    if (vm.HasQuery)
                    {
                        vm.Query = string.Empty;
                    }
                    else
                    {
                        this.ReturnFocus();
                    }
                    break;
            }
        }

        private void Result_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering moves the same highlight the arrow keys use, so Enter afterwards acts on
            // the row under the mouse.
            if (ViewModel is IndexQuickSearchViewModel vm
                && sender is FrameworkElement element
                && element.DataContext is QuickSearchResult result)
            {
                vm.Highlight(result);
            }
        }

        private void Result_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is FrameworkElement element) || !(element.DataContext is QuickSearchResult result))
            {
                return;
            }

            e.Handled = true;
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                this.OpenInIndex(result);
            }
            else
            {
                this.Add(result);
            }
        }

        private void Add(QuickSearchResult result)
        {
            var vm = ViewModel;
            if (vm == null || result == null)
            {
                return;
            }

            // The state is refreshed on every click - clicking on the result list instead of
            // a keyboard shortcut means focus, and the estimate selection with it, may have
            // changed since the last keystroke.
            if (!vm.IsTargetValid)
            {
                // With no valid target the drop-down stays open so the notice vm.Add sets can be
                // seen; vm.Add re-reads the selection first, so it can still add if the selection
                // has become a position.
                vm.Add(result);
            }
            else
            {
                // Closed before adding; if the add then fails, UpdateDropDown reopens it while the
                // query is focused so the notice shows.
                this.DropDown.IsOpen = false;
                if (vm.Add(result))
                {
                    // Back to the estimate - the row the analysis was added to is selected,
                    // so more can be built up without taking hands off the keyboard.
                    this.ReturnFocus();
                }
                else
                {
                    this.UpdateDropDown();
                }
            }
        }

        private void OpenInIndex(QuickSearchResult result)
        {
            if (ViewModel == null)
            {
                return;
            }

            this.DropDown.IsOpen = false;
            ViewModel.OpenInIndex(result);
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.Query = string.Empty;
            }
            // Focusing after clearing keeps the user in the box; with the query now empty, the
            // drop-down stays closed.
            this.FocusSearch();
        }

        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            // The popup follows the button's new checked state; a null IsChecked counts as closed.
            this.FilterPopup.IsOpen = this.FilterButton.IsChecked.GetValueOrDefault();
        }

        private void GroupsLink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // The drop-down is closed here as well, since UpdateDropDown keeps it shut while the
            // filter popup is open.
            this.DropDown.IsOpen = false;
            this.FilterPopup.IsOpen = true;
        }

        private void FilterPopup_Opened(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.Refresh();
            }

            // The panel has a fixed width - it is lined up with the right-hand side of the
            // box it is anchored to instead of hanging out past it.
            var width = 370;
            // Worked example: a box 500 wide gives an offset of 500 - 370 + 40 = 170.
            this.FilterPopup.HorizontalOffset = this.Box.ActualWidth - width + 40;
            // Setting IsChecked here also covers opening through the groups link rather than the
            // button.
            this.FilterButton.IsChecked = true;
            // While open, a popup swallows every click outside itself - the button could
            // then neither be clicked again to close this popup, nor take focus from it.
            this.FilterButton.IsHitTestVisible = false;
            this.DropDown.IsOpen = false;
        }

        private void FilterPopup_Closed(object sender, EventArgs e)
        {
            this.FilterButton.IsChecked = false;
            // Only once the click that closed it has been delivered - the button has to be
            // hit-test visible again before its leave hit-test runs, or the mouse keeps
            // reading as inside it and the tooltip has to wait for it to wander off.
            this.Dispatcher.BeginInvoke((Action)(() => this.FilterButton.IsHitTestVisible = true),
                System.Windows.Threading.DispatcherPriority.Input);
            // With the filter gone, the drop-down can reopen if the query is still focused.
            this.UpdateDropDown();
        }

        private void Group_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement element && element.DataContext is IndexSearchGroup group
                && ViewModel != null)
            {
                // Flipping IsSelected makes the view model restart its search timer, so the
                // results follow the new selection.
                ViewModel.ToggleGroupCommand.Execute(group);
            }
            e.Handled = true;
        }

        private void ReturnFocus()
        {
            this.DropDown.IsOpen = false;
            // Without a subscriber focus is cleared instead; either way the query box loses focus
            // and its LostKeyboardFocus runs UpdateDropDown.
            if (this.FocusReturnRequested != null)
            {
                this.FocusReturnRequested(this, EventArgs.Empty);
            }
            else
            {
                Keyboard.ClearFocus();
            }
        }

        private void UpdateHints()
        {
            var hasQuery = !string.IsNullOrEmpty(this.QueryBox.Text);
            // Any text, even only spaces, hides the placeholder, although HasQuery treats
            // whitespace as empty; the Ctrl+L hint also hides while the box has focus.
            this.Placeholder.Visibility = hasQuery ? Visibility.Collapsed : Visibility.Visible;
            this.ShortcutHint.Visibility = hasQuery || this.QueryBox.IsKeyboardFocused
                ? Visibility.Collapsed : Visibility.Visible;
        }

        private void UpdateDropDown()
        {
            var vm = ViewModel;
            var focused = this.QueryBox.IsKeyboardFocused;
            // All five conditions must hold for the drop-down to open; for example a focused box
            // holding only spaces stays closed because HasQuery ignores whitespace.
            var open = vm != null && focused && vm.HasQuery && this.IsVisible && !this.FilterPopup.IsOpen;
            this.DropDown.IsOpen = open;

            this.Box.Background = focused
                ? (Brush)this.FindResource("PE.Brush.Dark")
                : new SolidColorBrush(Color.FromArgb(31, 255, 255, 255));
            // Square bottom corners while open let the box join the popup below it, whose own top
            // corners are square.
            this.Box.CornerRadius = open ? new CornerRadius(10, 10, 0, 0) : new CornerRadius(8);

            this.UpdateHints();
        }
    }
}
