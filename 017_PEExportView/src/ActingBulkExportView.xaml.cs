/*
 * Code-behind for the act export dialog. It builds the view model from the given acts together
 * with the window's confirm and close callbacks; confirming sets a true DialogResult, while cancel
 * and Escape only close.
 */
using PEModel;
using PETheme.Controls;
using System.Collections.Generic;
using System.Windows.Input;

namespace PEExportView
{
    public partial class ActingBulkExportView : DialogWindow
    {
        public ActingBulkExportViewModel Data { get { return (ActingBulkExportViewModel)DataContext; } set { DataContext = value; } }

        public ActingBulkExportView(IList<ActModel> acts)
        {
            InitializeComponent();
            Data = new ActingBulkExportViewModel(RunExport, Cancel, acts);
            PreviewKeyDown += (sender, e) => { if (e.Key == Key.Escape) Close(); };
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
