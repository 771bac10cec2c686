/*
 * Modal dialog around CalculationViewModel. It receives the three starting values and passes them
 * to the view model together with two callbacks. Apply copies the edited values into the window's
 * own properties and sets DialogResult to true for the caller, while Cancel or Escape only close
 * the window.
 */
using PECore;
using System.Windows;
using System.Windows.Input;

namespace PESettingsView
{
    /// <summary>
    /// Interaction logic for CalculationView.xaml
    /// </summary>
    public partial class CalculationView : PETheme.Controls.DialogWindow
    {
        public CalculationRoundingLavelType CalculationRoundingLavel { get; set; }
        public int CalculationIndex { get; set; }
        public int QuantityIndex { get; set; }

        public CalculationViewModel ViewModel { get; set; }

        public CalculationView(CalculationRoundingLavelType calculationRoundingLavel, int calculationIndex, int quantityIndex)
        {
            InitializeComponent();
            CalculationRoundingLavel = calculationRoundingLavel;
            CalculationIndex = calculationIndex;
            QuantityIndex = quantityIndex;
            // The callbacks let the view model close this window without holding a reference to
            // it.
            ViewModel = new CalculationViewModel(CalculationRoundingLavel, CalculationIndex, QuantityIndex, ApplyAction, CancelAction);
            DataContext = ViewModel;
            PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    Close();
                }
            };
        }
        private void ApplyAction()
        {
            // Until Apply runs, the three properties keep the values passed in, so a caller
            // reading them after a cancel gets its own input back.
            if ((ViewModel) != null)
            {
                CalculationRoundingLavel = ViewModel.CalculationRoundingLavel;
                CalculationIndex = ViewModel.CalculationIndex;
                QuantityIndex = ViewModel.QuantityIndex;
                DialogResult = true;
            }

            Close();
        }

        private void CancelAction()
        {
            Close();
        }
    }
}
