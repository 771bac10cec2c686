/*
 * Opens the search or replace dialog as a modeless window, with all search state held in a
 * SearchAndReplaceViewModel. RunSearch and RunReplace bring an already open window of the same
 * kind to the front instead of opening a second one. Window events only forward to the view model:
 * closing clears the search text, and focus or mouse activity re-evaluates the commands.
 */
using PECommon;
using PECommon.Services;
using PECore;
using PEModel;
using PETheme.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PERowEditing
{
    public partial class SearchAndReplaceView : DialogWindow
    {
        private EstimatingModel _estimatingModel;
        /// <summary>
        /// Set from outside; when not null, every new dialog is owned by this window and so stays
        /// above it.
        /// </summary>
        private static Window _mainWindow = null;
        internal SearchAndReplaceViewModel ViewModel { get => (SearchAndReplaceViewModel)DataContext; set => DataContext = value; }
        public static Window MainWindow { get => _mainWindow; set => _mainWindow = value; }

        public SearchAndReplaceView(EstimatingModel estimatingModel, SearchAndReplaceType type)
        {
            InitializeComponent();
            _estimatingModel = estimatingModel;

            ViewModel = new SearchAndReplaceViewModel(_estimatingModel, type);
            SearchTextBox.Focus();

            // Empty text sends FindExecute down its branch that resets the flag and flag message
            // of every row, so no highlights remain after the dialog closes.
            this.Closed += (sender, e) => ViewModel.SearchString = string.Empty;
            this.PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    // When you press escape, the window will close
                    this.Close();
                }
            };
            // The paste commands test the clipboard in CanExecute, so their enabled state is
            // checked again whenever the user comes back to the dialog.
            this.IsKeyboardFocusWithinChanged += (sender, e) => ViewModel.RefreshCommands();
            this.PreviewMouseDown += (sender, e) => ViewModel.RefreshCommands();

            SearchTextBox.Focus();
            SearchTextBox.SelectAll();

            if (MainWindow != null)
                this.Owner = MainWindow;
        }

        public static void RunSearch(EstimatingModel estimatingModel)
        {
            var type = SearchAndReplaceType.Search;
            if (OpenWindowsService.ActivateByHeader(type.GetDescription()) == true)
                return;
            var window = new SearchAndReplaceView(estimatingModel, type);
            window.Show();
        }

        public static void RunReplace(EstimatingModel estimatingModel)
        {
            var type = SearchAndReplaceType.Replace;
            if (OpenWindowsService.ActivateByHeader(type.GetDescription()) == true)
                return;
            var window = new SearchAndReplaceView(estimatingModel, type);
            window.Show();
        }

        #region EventHandler
        private void CloseButton_Click(object sender, RoutedEventArgs e) => this.Close();
        #endregion

    }
}
