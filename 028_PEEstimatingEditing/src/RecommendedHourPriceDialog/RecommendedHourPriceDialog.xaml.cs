/*
 * Modal dialog for a single hourly price. It closes through callbacks that its view model invokes
 * from the OK and Cancel commands. DialogResult is true only after OK, and the caller reads the
 * edited value from RecommendedHourPrice once the dialog has closed.
 */
namespace PEEstimatingEditing.RecommendedHourPriceDialog
{
    using System.Windows.Input;
    using PETheme.Controls;

    /// <summary>
    /// Interaction logic for RecommendedHourPriceDialog.xaml
    /// </summary>
    public partial class RecommendedHourPriceDialog : DialogWindow
    {
        private RecommendedHourPriceViewModel ViewModel;

        public double RecommendedHourPrice => this.ViewModel.RecommendedHourPrice;

        public RecommendedHourPriceDialog(double recommendedHourPrice)
        {
            InitializeComponent();
            this.ViewModel = new RecommendedHourPriceViewModel(recommendedHourPrice);
            this.DataContext = this.ViewModel;

            this.ViewModel.AcceptAction = () =>
            {
                this.DialogResult = true;
                this.Close();
            };
            this.ViewModel.CancelAction = () =>
            {
                this.DialogResult = false;
                this.Close();
            };

            // ESC
            this.PreviewKeyDown += (sender, e) =>
            {
                // Escape closes without setting DialogResult, so the caller never sees a true
                // result for it.
                if (e.Key == Key.Escape) this.Close();
            };
        }
    }
}
