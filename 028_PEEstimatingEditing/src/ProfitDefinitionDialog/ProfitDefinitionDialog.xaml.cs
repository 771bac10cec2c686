/*
 * Modal dialog that defines the profit through its view model; it closes through the view model's
 * accept and cancel callbacks with DialogResult true or false, and the caller applies the view
 * model's Profit only after true.
 */
namespace PEEstimatingEditing.ProfitDefinitionDialog
{
    using PETheme.Controls;

    /// <summary>
    /// Interaction logic for ProfitDefinitionDialog.xaml
    /// </summary>
    public partial class ProfitDefinitionDialog : DialogWindow
    {
        public ProfitDefinitionDialog(ProfitDefinitionViewModel viewModel, string subtitle)
        {
            InitializeComponent();
            this.Subtitle = subtitle;
            this.DataContext = viewModel;
            viewModel.AcceptAction = () => this.DialogResult = true;
            viewModel.CancelAction = () => this.DialogResult = false;
        }
    }
}
