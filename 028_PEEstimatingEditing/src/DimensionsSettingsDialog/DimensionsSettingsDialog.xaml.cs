/*
 * Hosts the dimension settings view model, passing it the shared DimensionService and CloseDialog
 * as its close action. Escape also closes the window.
 */
using PECore;
using PEDimesionService;
using System.Windows.Input;
using PETheme.Controls;

namespace PEEstimatingEditing.DimensionsSettingsDialog
{
    public partial class DimensionsSettingsDialog : DialogWindow
    {
        public DimensionsSettingsViewModel ViewModel
        {
            get { return (DimensionsSettingsViewModel)DataContext; }
            set { DataContext = value; }
        }

        public DimensionsSettingsDialog(DimensionService dimensionService)
        {
            InitializeComponent();

            // CloseDialog is passed as the close action. CloseCanExecute enables the Close button
            // only when that action is non-null.
            ViewModel = new DimensionsSettingsViewModel(CloseDialog, dimensionService);

            PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    Close();
                }
            };
        }

        private void CloseDialog()
        {
            this.Close();
        }
    }
}
