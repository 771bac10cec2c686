/*
 * Shows the delivery dialog. Accept snapshots the generated row into returnRow and sets
 * acceptResponse, which the caller reads after ShowDialog returns; Cancel and Escape leave it
 * false.
 */
using PEModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PEGenerators.Delivery.ViewModel;
using PETheme.Controls;

namespace PEGenerators.Delivery.View
{
    /// <summary>
    /// Interaction logic for DeliveryWindow.xaml
    /// </summary>
    public partial class DeliveryWindow
    {
        public ViewModel.ViewModel viewModel { get; set; }
        public bool acceptResponse { get; set; }
        public RowModel returnRow { get; private set; }
        public DeliveryWindow(RowModel row)
        {
            InitializeComponent();

            acceptResponse = false;

            viewModel = new ViewModel.ViewModel(row);
            // Bindings resolve against the grid, not the window.
            mainGrid.DataContext = viewModel;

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
                    // viewModel.Row regenerates the row from the current inputs, and the clone
                    // detaches that snapshot from the view model.
                    returnRow = (RowModel)viewModel.Row.Clone();
                }
                Close();
            }
        }

        private void GetSelectedTextClick(object sender, RoutedEventArgs e)
        {
            // Copies the selected part of the read-only row name into the delivery name box. The
            // two-way binding passes it on to DeliveryName, and an empty selection changes
            // nothing.
            if (RowNameTextBox.SelectedText.Length > 0)
            {
                NameTextBox.Text = RowNameTextBox.SelectedText;
            }
        }
    }
}
