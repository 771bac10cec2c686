/*
 * Holds the state of the export dialog: target path, title, description, selection scope,
 * open-after flag and the Excel/PDF choice. Path and format are linked: changing SelectedFormat
 * rewrites the path's extension through EffectiveTarget, and changing Path re-evaluates whether
 * Export may run and refreshes ShortPath. Running and cancelling are delegated to callbacks
 * supplied by the owning window.
 */
using PECommon.Services;
using PECore;
using PESettings;
using System;
using System.IO;

namespace PEExportView
{
    public class ExportOptionsViewModel : ViewModelBase
    {
        private string _path;
        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                // The command check is needed because the constructor assigns Path before it
                // creates the commands; notifications fire only when the value really changes.
                if (SetProperty(ref _path, value))
                {
                    if (RunExportCommand != null)
                    {
                        RunExportCommand.RaiseCanExecuteChanged();
                    }

                    OnPropertyChanged("ShortPath");
                }
            }
        }
        public string ShortPath
        {
            get
            {
                // Recomputed on every read from Path; the Path setter raises its change notice.
                return ParsingHelper.GetShortFilePath(Path, 25, 22);
            }
        }
        private string _exportTitle;
        public string ExportTitle
        {
            get
            {
                return _exportTitle;
            }
            set
            {
                SetProperty(ref _exportTitle, value);
            }
        }
        private string _exportDescription;
        public string ExportDescription
        {
            get
            {
                return _exportDescription;
            }
            set
            {
                SetProperty(ref _exportDescription, value);
            }
        }
        private SelectionType _selectionType;
        public SelectionType SelectionType
        {
            get
            {
                return _selectionType;
            }
            set
            {
                SetProperty(ref _selectionType, value);
            }
        }
        private bool _runAfterExport;
        public bool RunAfterExport
        {
            get
            {
                return _runAfterExport;
            }
            set
            {
                SetProperty(ref _runAfterExport, value);
            }
        }
        private ExportTargetType _exportTarget;
        private bool _isPdfAvailable;
        public bool IsPdfAvailable
        {
            get
            {
                return _isPdfAvailable;
            }
            set
            {
                SetProperty(ref _isPdfAvailable, value);
            }
        }
        private ExportFormat _selectedFormat;
        public ExportFormat SelectedFormat
        {
            get
            {
                return _selectedFormat;
            }
            set
            {
                // Only a real change rewrites the extension and notifies both radio-button
                // properties, so the pair stays mutually exclusive.
                if (SetProperty(ref _selectedFormat, value))
                {
                    UpdatePathExtension();
                    OnPropertyChanged(nameof(IsExcelSelected));
                    OnPropertyChanged(nameof(IsPdfSelected));
                }
            }
        }
        public bool IsExcelSelected
        {
            get
            {
                return SelectedFormat == ExportFormat.Excel;
            }
            set
            {
                // Setting false is ignored; when a radio button is unchecked, the format changes
                // only through the other button's true setter.
                if (value)
                {
                    SelectedFormat = ExportFormat.Excel;
                }
            }
        }
        public bool IsPdfSelected
        {
            get
            {
                return SelectedFormat == ExportFormat.Pdf;
            }
            set
            {
                if (value)
                {
                    SelectedFormat = ExportFormat.Pdf;
                }
            }
        }
        public HomeCommand RunExportCommand { get; set; }
        public HomeCommand CancelCommand { get; set; }
        public HomeCommand ChoisePathCommand { get; set; }
        private Action RunAction;
        private Action CancelAction;
        /// <summary>
        /// Both callbacks are required; a null one throws ArgumentException before any state is
        /// set.
        /// </summary>
        public ExportOptionsViewModel(Action runAction, Action cancelAction, ExportTargetType exportTarget, bool isPdfAvailable = false)
        {
            if (runAction == null)
            {
                throw new ArgumentException($"{nameof(runAction)} не може да бъде null");
            }

            if (cancelAction == null)
            {
                throw new ArgumentException($"{nameof(cancelAction)} не може да бъде null");
            }

            RunAction = runAction;
            CancelAction = cancelAction;

            _exportTarget = exportTarget;
            // Assigned to the field directly, so EffectiveTarget already sees it when the default
            // path is built just after.
            _isPdfAvailable = isPdfAvailable;

            // The default file sits on the desktop and its extension comes from EffectiveTarget at
            // construction.
            Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Експорт" + ExtensionFor(EffectiveTarget));

            SelectionType = SelectionType.Selected;
            RunAfterExport = true;

            RunExportCommand = new HomeCommand(RunExportExecute, RunExportCanExecute);
            CancelCommand = new HomeCommand(CancelExecute);
            ChoisePathCommand = new HomeCommand(ChoisePathExecute);
        }

        /// <summary>
        /// PDF only when PDF is offered and selected; otherwise the constructor's target. Example:
        /// PDF selected but not offered, target Excel, gives Excel and so ".xlsx".
        /// </summary>
        private ExportTargetType EffectiveTarget
        {
            get
            {
                return IsPdfAvailable && SelectedFormat == ExportFormat.Pdf ? ExportTargetType.Pdf : _exportTarget;
            }
        }

        private static string ExtensionFor(ExportTargetType target)
        {
            // Every target other than Pdf maps to ".xlsx".
            return target == ExportTargetType.Pdf ? ".pdf" : ".xlsx";
        }

        /// <summary>
        /// An empty path is left alone; otherwise ChangeExtension swaps or appends the extension,
        /// e.g. "Export.xlsx" becomes "Export.pdf" after switching to PDF, and the Path setter then
        /// refreshes ShortPath and the Export button.
        /// </summary>
        private void UpdatePathExtension()
        {
            if (string.IsNullOrEmpty(Path))
            {
                return;
            }

            Path = System.IO.Path.ChangeExtension(Path, ExtensionFor(EffectiveTarget));
        }

        private void RunExportExecute()
        {
            RunAction.Invoke();
        }
        /// <summary>
        /// Export stays disabled while the path is null or empty.
        /// </summary>
        private bool RunExportCanExecute()
        {
            return !string.IsNullOrEmpty(Path);
        }
        private void CancelExecute()
        {
            CancelAction.Invoke();
        }
        /// <summary>
        /// The file filter and default extension follow the effective target, so the save dialog
        /// offers the matching file type.
        /// </summary>
        private void ChoisePathExecute()
        {
            string extensionsFilter = Settings.ExcelExtensionsFilter;
            if (EffectiveTarget == ExportTargetType.Pdf)
            {
                extensionsFilter = Settings.PdfExtensionsFilter;
            }

            string fileName = FileDialogService.AskForSavePath("Изберете път за запис на експорта.",
                                                               extensionsFilter, ExtensionFor(EffectiveTarget),
                                                               ExportTitle, "Експорт");
            // Null means the save dialog was cancelled, so the earlier path is kept.
            if (fileName == null)
            {
                return;
            }

            Path = fileName;
            // Forces the extension to match the chosen format even if the user typed another one.
            UpdatePathExtension();
        }
    }
}
