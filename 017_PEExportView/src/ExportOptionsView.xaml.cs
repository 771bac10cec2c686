/*
 * Hosts the export options dialog: it gives ExportOptionsViewModel its RunExport and Cancel
 * callbacks, so the view model's buttons close this window, and only RunExport sets DialogResult
 * to true, which callers read as confirmation.
 */
using PECore;
using System.Windows;
using System.Windows.Input;

namespace PEExportView
{
    /// <summary>
    /// Interaction logic for ExportOptionsView.xaml
    /// </summary>
    public partial class ExportOptionsView : PETheme.Controls.DialogWindow
    {
        public ExportOptionsViewModel Data
        {
            get
            {
                return (ExportOptionsViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }
        public ExportOptionsView(string exportTitle, string exportDescription, ExportTargetType exportTarget = ExportTargetType.Excel, bool showSelectionOptions = true, bool showPdfOption = false)
        {
            InitializeComponent();

            // Disabled rather than hidden, so the buttons stay visible but SelectionType keeps the
            // view model's starting value Selected.
            if (!showSelectionOptions)
            {
                SelectionOptionStackPanel.IsEnabled = false;
            }

            Data = new ExportOptionsViewModel(RunExport, Cancel, exportTarget, showPdfOption);
            Data.ExportTitle = exportTitle;
            Data.ExportDescription = exportDescription;

            // Escape closes without setting DialogResult, so callers treat it as a cancel.
            PreviewKeyDown += (sender, e) => { if (e.Key == Key.Escape) { Close(); } };
        }

        private void RunExport()
        {
            DialogResult = true;
            Close();
        }
        private void Cancel()
        {
            Close();
        }
    }
}
