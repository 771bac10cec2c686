/*
 * Modal dialog that edits a numeration model through its view model and closes through the view
 * model's accept and cancel callbacks, setting DialogResult to true or false. The model is edited
 * in place, so Numeration returns the same object the caller passed in, and any edits made before
 * Cancel remain in it.
 */
namespace PEEstimatingEditing.NumerationSettingsDialog
{
    using System.Windows.Input;
    using PEModel;
    using PETheme.Controls;

    /// <summary>
    /// Interaction logic for NumerationSettingsDialog.xaml
    /// </summary>
    public partial class NumerationSettingsDialog : DialogWindow
    {
        private NumerationSettingsViewModel ViewModel;

        public NumerationModel Numeration => this.ViewModel.Numeration;

        public NumerationSettingsDialog(NumerationModel numeration)
        {
            InitializeComponent();
            this.ViewModel = new NumerationSettingsViewModel(numeration);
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
                if (e.Key == Key.Escape) this.Close();
            };
        }
    }
}
