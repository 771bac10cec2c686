/*
 * Shows the calibration dialog and reports the result through acceptResponse and returnRow, which
 * the caller reads after ShowDialog returns.
 */
using PEModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PEGenerators.Calibrate.ViewModel;
using PETheme.Controls;

namespace PEGenerators.Calibrate.View
{
    /// <summary>
    /// Interaction logic for CalibrateWindow.xaml
    /// </summary>
    public partial class CalibrateWindow
    {
        public ViewModel.ViewModel viewModel { get; set; }
        public bool acceptResponse { get; set; }
        public RowModel returnRow { get; private set; }

        public CalibrateWindow(RowModel row)
        {
            InitializeComponent();

            acceptResponse = false;

            viewModel = new ViewModel.ViewModel(row);
            // Bindings resolve against the grid, not the window.
            mainGrid.DataContext = viewModel;

            // Escape closes without setting returnRow, so acceptResponse stays false.
            this.PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    Close();
                }
            };
        }

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is Button btn)
            {
                if (btn.Name == "CancelButton") acceptResponse = false;
                if (btn.Name == "AcceptButton")
                {
                    acceptResponse = true;
                    // A clone of the model's working copy of the row; its analysis is what the
                    // caller copies back.
                    returnRow = (RowModel)viewModel.Row.Clone();
                }
                this.Close();
            }
        }
    }
}
