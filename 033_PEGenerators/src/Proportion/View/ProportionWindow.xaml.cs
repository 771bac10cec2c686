/*
 * Shows the proportion dialog. Accept snapshots the generated row into returnRow and sets
 * acceptResponse, which the caller reads after ShowDialog returns; Cancel and Escape leave it
 * false.
 */
using PEGenerators.Proportion.Model;
using PEModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PEGenerators.Proportion.View
{
    /// <summary>
    /// Interaction logic for ProportionWindow.xaml
    /// </summary>
    public partial class ProportionWindow
    {
        public ProportionModel model { get; set; }
        public bool acceptResponse { get; set; }
        public RowModel returnRow { get; private set; }

        public ProportionWindow(RowModel row, double hourPrice)
        {
            InitializeComponent();

            acceptResponse = false;

            model = new ProportionModel(row, hourPrice);
            mainGrid.DataContext = model;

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
                    returnRow = model.Row;
                }
                Close();
            }
        }
    }
}
