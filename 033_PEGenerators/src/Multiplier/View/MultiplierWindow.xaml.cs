/*
 * Shows the multiplier dialog and reports the outcome through acceptResponse and returnRow, which
 * the caller reads after ShowDialog returns.
 */
using PEGenerators.Multiplier.ViewModel;
using PEModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PEGenerators.Multiplier.View
{
    /// <summary>
    /// Interaction logic for MultiplierWindow.xaml
    /// </summary>
    public partial class MultiplierWindow
    {
        public ViewModel.ViewModel viewModel { get; set; }
        public bool acceptResponse { get; set; }
        /// <summary>
        /// Stays null unless Accept is pressed.
        /// </summary>
        public RowModel returnRow { get; private set; }
        public MultiplierWindow(RowModel row)
        {
            InitializeComponent();

            acceptResponse = false;

            viewModel = new ViewModel.ViewModel(row);
            // Bindings resolve against the grid rather than the window.
            mainGrid.DataContext = viewModel;

            // Escape closes with acceptResponse still false.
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
                    // Cloned so the returned row no longer depends on the view model, whose
                    // CorrectedRow is rebuilt on each read.
                    returnRow = (RowModel)viewModel.CorrectedRow.Clone();
                }
                this.Close();
            }
        }
    }
}
