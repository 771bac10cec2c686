/*
 * Code-behind for the general bulk export dialog. It builds a BulkExportViewModel from the given
 * export models and hands it the window's own confirm and cancel callbacks, so the view model's
 * Export and Cancel commands are what end the dialog.
 */
using PECore;
using PEExport;
using PETheme.Controls;
using System;

namespace PEExportView
{
    public partial class BulkExportView : DialogWindow, IDisposable
    {
        public BulkExportViewModel Data { get { return (BulkExportViewModel)DataContext; } set { DataContext = value; } }

        public BulkExportView(string exportTitle, string exportDescription, ExportTargetType exportTarget = ExportTargetType.Excel, params ExcelExportModelBase[] exportModels)
        {
            InitializeComponent();
            Data = new BulkExportViewModel(RunExport, Cancel, exportTarget, exportModels);
            Data.ExportTitle = exportTitle;
            Data.ExportDescription = exportDescription;
            PreviewKeyDown += (sender, e) => { if (e.Key == System.Windows.Input.Key.Escape) Close(); };
        }


        public void Dispose()
        {
            if (Data != null)
                Data.Dispose();
        }

        private void RunExport()
        {
            // A true DialogResult tells the caller of ShowDialog that export was confirmed; Cancel
            // and Escape only close, leaving it unset.
            DialogResult = true;
            Close();
        }

        private void Cancel()
        {
            Close();
        }

    }

}
