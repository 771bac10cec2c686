/*
 * Holds the state of the bulk export dialog: the target path, whether to open the file afterwards,
 * and one checkable option per export model. The export command is enabled only while the path is
 * non-empty and at least one option is ticked. It is kept current by re-querying on every path
 * change and every option property change. Dispose must be called to detach the handlers hooked
 * onto each option.
 */
using PECommon.Services;
using PECore;
using PEExport;
using PESettings;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PEExportView
{
    public class BulkExportViewModel : ViewModelBase, IDisposable
    {

        /// <summary>
        /// The null check is needed because the constructor sets Path before the commands exist.
        /// ShortPath has no field of its own, so its change is raised by hand here.
        /// </summary>
        public string Path { get { return _path; } set { if (SetProperty(ref _path, value)) { if (RunExportCommand != null) RunExportCommand.RaiseCanExecuteChanged(); OnPropertyChanged("ShortPath"); } } }
        public string ShortPath { get { return ParsingHelper.GetShortFilePath(Path, 25, 22); } }
        public string ExportTitle { get { return _exportTitle; } set { SetProperty(ref _exportTitle, value); } }
        public string ExportDescription { get { return _exportDescription; } set { SetProperty(ref _exportDescription, value); } }
        public SelectionType SelectionType { get { return _selectionType; } set { SetProperty(ref _selectionType, value); } }
        public bool RunAfterExport { get { return _runAfterExport; } set { SetProperty(ref _runAfterExport, value); } }
        public ObservableCollection<ExportOptionViewModel> ExportOptions { get { return _exportOptions; } set { _exportOptions = value; } }

        public HomeCommand RunExportCommand { get; set; }
        public HomeCommand CancelCommand { get; set; }
        public HomeCommand ChoisePathCommand { get; set; }

        private string _path;
        private string _exportTitle;
        private string _exportDescription;
        private bool _runAfterExport;
        private SelectionType _selectionType;
        private ObservableCollection<ExportOptionViewModel> _exportOptions = new ObservableCollection<ExportOptionViewModel>();
        private Action RunAction;
        private Action CancelAction;
        private ExportTargetType _exportTarget;

        public BulkExportViewModel(Action runAction, Action cancelAction, ExportTargetType exportTarget, params ExcelExportModelBase[] exportModels)
        {
            if (runAction == null)
                throw new ArgumentException("runAction не може да бъде null");
            if (cancelAction == null)
                throw new ArgumentException("cancelAction не може да бъде null");

            RunAction = runAction;
            CancelAction = cancelAction;

            _exportTarget = exportTarget;

            // For a non-Excel target the file name stays empty, so Path becomes the desktop folder
            // itself and opening after export starts switched off.
            string fileName = string.Empty;
            if (_exportTarget == ExportTargetType.Excel)
                fileName = "Експорт.xlsx";

            Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), fileName);
            SelectionType = SelectionType.All;
            RunAfterExport = _exportTarget == ExportTargetType.Excel;

            // Commands are created before the option loop because setting MustExport there fires
            // ItemIsChanged, which calls RunExportCommand.
            RunExportCommand = new HomeCommand(RunExportExecute, RunExportCanExecute);
            CancelCommand = new HomeCommand(CancelExecute);
            ChoisePathCommand = new HomeCommand(ChoisePathExecute);

            if (exportModels != null)
            {
                foreach (var model in exportModels)
                {
                    var optionVm = new ExportOptionViewModel(false, model);
                    // The handler is attached before the preselection below, so ticking an option
                    // also re-queries the export command.
                    optionVm.PropertyChanged += ItemIsChanged;
                    ExportOptions.Add(optionVm);

                    // Price table and analysis table exports start ticked; every other model
                    // starts unticked.
                    if (model is PriceTableExcelExportModel)
                        optionVm.MustExport = true;
                    if (model is AnalysisTableExcelExportModel)
                        optionVm.MustExport = true;
                }
            }
        }

        /// <summary>
        /// Detaches the handlers attached in the constructor, so the options no longer reference
        /// this view model.
        /// </summary>
        public void Dispose()
        {
            if (ExportOptions != null)
            {
                foreach (var option in ExportOptions)
                {
                    if (option != null)
                        option.PropertyChanged -= ItemIsChanged;
                }
            }
        }

        private void ItemIsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RunExportCommand.RaiseCanExecuteChanged();
        }

        #region RunExportCommand

        private void RunExportExecute()
        {
            RunAction();
        }

        /// <summary>
        /// Example: with a desktop path but only unticked options, this returns false and Export
        /// stays disabled until the user ticks one.
        /// </summary>
        private bool RunExportCanExecute()
        {
            bool hasPath = !string.IsNullOrEmpty(Path);
            bool monoExport = ExportOptions.Where(eo => eo.MustExport == true).Count() > 0;

            return hasPath && monoExport;
        }
        #endregion RunExportCommand

        #region CancelCommand

        private void CancelExecute()
        {
            CancelAction();
        }
        #endregion CancelCommand

        #region ChoisePathCommand

        private void ChoisePathExecute()
        {
            string fileter = Settings.ExcelExtensionsFilter;
            string defaultExt = ".xlsx";
            string title = "Изберете път за запис на експорта.";
            string path = FileDialogService.AskForSavePath(title, fileter, defaultExt, ExportTitle, "Експорт");

            // A null result leaves the current path unchanged.
            if (path != null)
                Path = path;
        }
        #endregion ChoisePathCommand
    }

}
