/*
 * Coordinates the drawing viewer, markup overlay, data panel and page column with a
 * QuantitiesViewModel taken from DataContext. Attach moves the event subscriptions whenever
 * DataContext changes. From then on, the model's panel flags drive row and column sizes through
 * ApplyPanels. Loading a page turns on auto-fit, which refits after layout and on every resize
 * until a manual zoom turns it off; zoom actions from the view model go through the overlay.
 * PreviewKeyDown maps the keyboard shortcuts, and PDF files dropped anywhere outside the page list
 * are added through the view model.
 */
using EldaDor;

using SysaRio;

using System;




using System.Linq;


using System.Windows;

using System.Windows.Controls;


using System.Windows.Documents;

using System.Windows.Input;

using System.Windows.Media;


using System.Windows.Threading;



namespace EldaDorView
{
    /// <summary>Quantities workspace: PDF drawing on top, data panel below, page list in a side column.</summary>
    public partial class QuantitiesView : UserControl
    {
        private QuantitiesViewModel _boundViewModel;
        /// <summary>
        /// True while the page should follow the viewer size; a page load or FitPage sets it, and
        /// any scale change not caused by a fit clears it.
        /// </summary>
        private bool _isAutoFit;
        /// <summary>
        /// Set only during FitAutomatically's own scale change, so the ScaleFactorChanged handler
        /// can tell it apart from a user zoom.
        /// </summary>
        private bool _isFitting;
        /// <summary>
        /// Relative step passed to ZoomAroundCenter; ZoomOut passes its negative.
        /// </summary>
        private const double ZoomStep = 0.2; // +-20%
        /// <summary>
        /// Last absolute, non-collapsed height of the data row, restored when the panel is shown
        /// again; it starts at the height set in XAML.
        /// </summary>
        private GridLength _dataRowHeight = new GridLength(260);
        /// <summary>
        /// Last non-zero width of the page column, restored when the page list is shown again; it
        /// starts at the width set in XAML.
        /// </summary>
        private GridLength _pagesColumnWidth = new GridLength(236);
        public QuantitiesView()
        {
            InitializeComponent();
            Viewer.PageLoaded += Viewer_PageLoaded;
            // Any manual zoom stops the automatic fit until
            // the next page is loaded or a fit is requested.
            Viewer.ScaleFactorChanged += delegate {
                if (!_isFitting) _isAutoFit = false; };
            Viewer.SizeChanged += delegate {
                // Resizes refit only in auto-fit mode; the fit is queued at Loaded priority so it
                // runs after layout has updated ActualWidth and ActualHeight.
                if (_isAutoFit && Viewer.HasPage)
                    Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                        (Action)FitAutomatically); };
            DataPanel.ShowMarkupRequested += delegate(object sender, MarkupEventArgs e) {
                Overlay.BringMarkupIntoView(e.Markup); };
            Overlay.MarkupEditRequested += delegate { FocusSelectedMarkupInTable(); };
            DataContextChanged += delegate { Attach(DataContext as QuantitiesViewModel); };
                        PreviewKeyDown += QuantitiesView_PreviewKeyDown;
            DragOver += QuantitiesView_DragOver;
            Drop += QuantitiesView_Drop;
        }

        private QuantitiesViewModel ViewModel
        {
            get { return DataContext as QuantitiesViewModel; }
        }
        /// <summary>
        /// Unsubscribes from the previous view model before subscribing to the new one, so a
        /// DataContext change never leaves duplicate handlers or keeps the old view model raising
        /// into this view. A null view model only detaches, and ApplyPanels then returns without
        /// touching the layout.
        /// </summary>
        private void Attach(QuantitiesViewModel viewModel)
        {
            if (_boundViewModel != null)
            {
                _boundViewModel.ViewActionRequested -= ViewModel_ViewActionRequested;
                _boundViewModel.MarkupRevealRequested -= ViewModel_MarkupRevealRequested;
                _boundViewModel.Estimate.ShowMarkupRequested -= ViewModel_MarkupRevealRequested;
                _boundViewModel.Model.PropertyChanged -= Model_PropertyChanged;
            }

            _boundViewModel = viewModel;
            if (_boundViewModel != null)
            {
                _boundViewModel.ViewActionRequested += ViewModel_ViewActionRequested;
                _boundViewModel.MarkupRevealRequested += ViewModel_MarkupRevealRequested;
                _boundViewModel.Estimate.ShowMarkupRequested += ViewModel_MarkupRevealRequested;
                _boundViewModel.Model.PropertyChanged += Model_PropertyChanged;
            }

            ApplyPanels();
        }

        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the three layout flags trigger a relayout; other model changes are ignored
            // here.
            if (e.PropertyName == "IsDataPanelVisible" ||
                e.PropertyName == "IsPagesPanelVisible" ||
                e.PropertyName == "IsDataPanelMaximized")
            {
                ApplyPanels();
            }
        }

        private void ApplyPanels()
        {
            QuantitiesStateModel model = ViewModel != null ? ViewModel.Model : null;
            if (model == null)
            {
                return;
            }

            // Sizes are saved before they are overwritten; a collapsed 0 or the star height used
            // when maximized fails these checks, so the last size the user chose survives.
            // Example: the splitter is dragged to 300, then the panel is hidden and shown, and the
            // row returns to 300.
            if (DataRow.Height.Value > 1 && DataRow.Height.IsAbsolute)
            {
                _dataRowHeight = DataRow.Height;
            }
            if (PagesColumn.Width.Value > 1)
            {
                _pagesColumnWidth = PagesColumn.Width;
            }

            // Maximizing counts only while the panel is visible. The drawing row then collapses to
            // 0 with its 160 minimum lifted, the data row takes all the space as a star, and the
            // splitter is disabled.
            bool maximized = model.IsDataPanelVisible && model.IsDataPanelMaximized;
            DrawingRow.MinHeight = maximized ? 0 : 160;
            DrawingRow.Height = maximized
                ? new GridLength(0)
                : new GridLength(1, GridUnitType.Star);
            DataRow.Height = maximized
                ? new GridLength(1, GridUnitType.Star)
                : (model.IsDataPanelVisible ? _dataRowHeight : new GridLength(0));
            DataSplitter.IsEnabled = !maximized;
            PagesColumn.Width = model.IsPagesPanelVisible ? _pagesColumnWidth : new GridLength(0);
        }
        private void Viewer_PageLoaded(object sender, EventArgs e)
        {
            if (!Viewer.HasPage) return;
            // Each newly loaded page starts in auto-fit mode again, even after a manual zoom on
            // the previous page.
            _isAutoFit = true;
            // Viewport size is supplied by layout; fit after that pass.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)FitAutomatically);
        }

        private void FitAutomatically()
        {
            // Skips when auto-fit was turned off before the queued call ran, or when the viewer is
            // under 20 pixels on either side, as before its first layout pass.
            if (!_isAutoFit || !Viewer.HasPage ||
                Viewer.ActualWidth < 20 || Viewer.ActualHeight < 20) return;
            // _isFitting is reset in finally, so a failing fit cannot leave later manual zooms
            // unable to turn auto-fit off.
            _isFitting = true;
            try { Viewer.FitToPage(); Viewer.UpdatePresenterLayout(); }
            finally { _isFitting = false; }
            // Reports the resulting scale to the view model and refreshes the overlay for the new
            // page placement.
            if (ViewModel != null) ViewModel.UpdateViewerState(Viewer.ScaleFactor);
            Overlay.RefreshOverlay();
        }

        private void ViewModel_MarkupRevealRequested(object sender, MarkupEventArgs e)
        {
            Overlay.BringMarkupIntoView(e.Markup);
        }

        private void ViewModel_ViewActionRequested(object sender, ViewActionEventArgs e)
        {
            switch (e.Action)
            {
                case ViewAction.FitPage:
                    // FitPage turns auto-fit back on before fitting, so later resizes keep the
                    // page fitted.
                    _isAutoFit = true;
                    FitAutomatically();
                    break;
                case ViewAction.ZoomIn: Overlay.ZoomAroundCenter(ZoomStep); break;
                case ViewAction.ZoomOut: Overlay.ZoomAroundCenter(-ZoomStep); break;
                case ViewAction.ActualSize:
                    // Passes the relative change that brings the scale to 1: at 0.5 this is 1/0.5
                    // - 1 = 1.0, and at 2.0 it is -0.5. The 0.01 floor keeps a zero scale from
                    // dividing by zero.
                    Overlay.ZoomAroundCenter((1.0 / Math.Max(0.01, Viewer.ScaleFactor)) - 1.0);
                    break;
            }
        }
        /// <summary>
        /// Runs as a preview event, so shortcuts are seen before the focused child control handles
        /// the key. The order matters: Escape first, then the text-input exclusion, then tool
        /// template shortcuts, which take precedence over the built-in keys below.
        /// </summary>
        private void QuantitiesView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            QuantitiesViewModel viewModel = ViewModel;
            if (viewModel == null || e.Handled) return;

            // While the estimate has focus, every key, Escape included, is left to it.
            if (DataPanel.IsEstimateFocused)
            {
                return;
            }
            bool textInput = IsTextInputSource(e.OriginalSource);

            // Escape works only outside text input. It first cancels an active drawing or a tool
            // other than Select; only when neither is active does it clear the markup selection.
            if (e.Key == Key.Escape && !textInput)
            {
                if (Overlay.IsDrawingInProgress ||
                    viewModel.Model.SelectedTool != TakeoffToolType.Select)
                {
                    Overlay.CancelCurrentDrawing();
                    viewModel.CancelActiveTool();
                }
                else
                {
                    viewModel.SelectMarkup(null);
                }
                e.Handled = true;
                return;
            }
            // The remaining shortcuts are skipped in text inputs, so typing is never taken as a
            // command.
            if (textInput)
            {
                return;
            }

            if (viewModel.TryActivateToolTemplateShortcut(e.Key, Keyboard.Modifiers))
            {
                e.Handled = true;
                return;
            }

            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.F8)
            {
                viewModel.Model.IsOrthoEnabled = !viewModel.Model.IsOrthoEnabled;
                e.Handled = true;
                return;
            }

            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Return:
                        // Enter stays unhandled when there is no drawing to finalize, so it still
                        // reaches the focused control.
                        if (Overlay.TryFinalizeCurrentDrawing())
                        {
                            e.Handled = true;
                        }
                        break;
                    case Key.Delete:
                        // Delete is skipped while a data grid cell is in edit mode, so the key
                        // goes to the cell instead of removing the markup.
                        if (viewModel.DeleteSelectedMarkupCommand.CanExecute() && !IsEditingCell(e.OriginalSource))
                        {
                            viewModel.DeleteSelectedMarkupCommand.Execute();
                            e.Handled = true;
                        }
                        break;
                    case Key.PageDown:
                        viewModel.NavigateToNextPage();
                        e.Handled = true;
                        break;
                    case Key.PageUp:
                        viewModel.NavigateToPreviousPage();
                        e.Handled = true;
                        break;
                }
            }

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.C:
                        // Ctrl+C and Ctrl+X stay unhandled when the command cannot run, so the
                        // focused control still receives them.
                        if (viewModel.CopyMarkupCommand.CanExecute()) { viewModel.CopyMarkupCommand.Execute(); e.Handled = true; }
                        break;
                    case Key.X:
                        if (viewModel.CutMarkupCommand.CanExecute()) { viewModel.CutMarkupCommand.Execute(); e.Handled = true; }
                        break;
                    // Both the main-row and number-pad 0 keys fit the page, through the overlay
                    // rather than through FitAutomatically.
                    case Key.D0:
                    case Key.NumPad0:
                        Overlay.FitCurrentPageToViewport();
                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Walks up from the key source and reports whether it lies inside a text box, password box
        /// or combo box. Visual nodes step through the visual tree and content elements through
        /// their Parent; any other node ends the walk with false.
        /// </summary>
        private static bool IsTextInputSource(object source)
        {
            DependencyObject current = source as DependencyObject;
            while (current != null)
            {
                if (current is System.Windows.Controls.Primitives.TextBoxBase ||
                    current is PasswordBox || current is ComboBox)
                {
                    return true;
                }

                current = current is System.Windows.Media.Visual ||
                          current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : (current is System.Windows.FrameworkContentElement
                        ? ((System.Windows.FrameworkContentElement)current).Parent
                        : null);
            }
            return false;
        }
        /// <summary>
        /// True only when the key source sits inside a data grid cell that is in edit mode.
        /// </summary>
        private static bool IsEditingCell(object source)
        {
            DataGridCell cell = PagesPanelView.FindParent<DataGridCell>(source as DependencyObject);
            return cell != null && cell.IsEditing;
        }

        /// <summary>
        /// Runs when the overlay asks to edit a markup: it makes the data panel visible and
        /// switches it to the table view.
        /// </summary>
        private void FocusSelectedMarkupInTable()
        {
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.Model.IsDataPanelVisible = true;
            ViewModel.Model.SelectedDataViewMode = DataViewMode.Table;
        }
        /// <summary>
        /// Covers PDF drops onto the workspace outside the page list; it leaves events the list
        /// already handled alone and refuses everything else with None.
        /// </summary>
        private void QuantitiesView_DragOver(object sender, DragEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            e.Effects = PagesPanelView.GetDroppedPdfFiles(e).Length > 0
                ? DragDropEffects.Copy
                : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Adds the dropped PDF files; drops already handled by the page list, or with no PDF
        /// paths, do nothing here.
        /// </summary>
        private void QuantitiesView_Drop(object sender, DragEventArgs e)
        {
            if (e.Handled || ViewModel == null)
            {
                return;
            }

            string[] files = PagesPanelView.GetDroppedPdfFiles(e);
            if (files.Length == 0)
            {
                return;
            }

            ViewModel.AddPdfFiles(files);
            e.Handled = true;
        }
    }
}
