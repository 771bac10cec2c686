/*
 * Wraps one export model as a checkable dialog option. Title and Description are read from the
 * model and fall back to empty strings when no model is set.
 */
using PECore;
using PEExport;

namespace PEExportView
{
    public class ExportOptionViewModel : ViewModelBase
    {
        public bool MustExport { get { return _mustExport; } set { SetProperty(ref _mustExport, value); } }
        /// <summary>
        /// Title and Description have no fields of their own, so replacing the model raises change
        /// notifications for both.
        /// </summary>
        public ExcelExportModelBase ExportModel { get { return _exportModel; } set { if (SetProperty(ref _exportModel, value)) OnPropertysChanged(nameof(Title), nameof(Description)); } }

        public string Title { get { return _exportModel == null ? string.Empty : _exportModel.Title; } }
        public string Description { get { return _exportModel == null ? string.Empty : _exportModel.Description; } }


        private bool _mustExport;
        private ExcelExportModelBase _exportModel;

        public ExportOptionViewModel(bool mustExport, ExcelExportModelBase exportModel)
        {
            MustExport = mustExport;
            ExportModel = exportModel;
        }
    }

}
