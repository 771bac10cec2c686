/*
 * Modal dialog that defines the estimate's add-ons through its view model; it closes through the
 * view model's accept and cancel callbacks with DialogResult true or false, and the caller takes
 * the view model's Addons only after true.
 */
namespace PEEstimatingEditing.AddonsDefinitionDialog
{
    using PETheme.Controls;

    /// <summary>
    /// Interaction logic for AddonsDefinitionDialog.xaml
    /// </summary>
    public partial class AddonsDefinitionDialog : DialogWindow
    {
        public AddonsDefinitionDialog(AddonsDefinitionViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
            viewModel.AcceptAction = () => this.DialogResult = true;
            viewModel.CancelAction = () => this.DialogResult = false;
        }
    }
}
