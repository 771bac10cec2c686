/*
 * Builds the option list for the act export dialog: one row per act, then a combined overview row,
 * then one resource report row each for labor, materials, mechanization and others. It also holds
 * the save path and the open-after-export choice. Export needs only a non-empty path. Confirm and
 * cancel are forwarded to callbacks supplied by the window.
 */
using PECommon.Services;
using PECore;
using PEModel;
using PESettings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PEExportView
{
    public class ActingBulkExportViewModel : ViewModelBase
    {
        public string Path
        {
            get => _path;
            set
            {
                // The null check is needed because the constructor sets Path before the commands
                // are created at its end. ShortPath is derived from Path, so its change is raised
                // by hand.
                if (SetProperty(ref _path, value))
                {
                    if (RunExportCommand != null) RunExportCommand.RaiseCanExecuteChanged();
                    OnPropertyChanged("ShortPath");
                }
            }
        }
        public string ShortPath { get { return ParsingHelper.GetShortFilePath(Path, 25, 22); } }

        public bool RunAfterExport { get { return _runAfterExport; } set { SetProperty(ref _runAfterExport, value); } }

        public ObservableCollection<ActingExportOptionViewModel> ExportOptions { get; private set; }

        public HomeCommand RunExportCommand { get; set; }
        public HomeCommand CancelCommand { get; set; }
        public HomeCommand ChoisePathCommand { get; set; }

        private string _path;
        private bool _runAfterExport;
        private Action RunAction;
        private Action CancelAction;

        public ActingBulkExportViewModel(Action runAction, Action cancelAction, IList<ActModel> acts)
        {
            if (runAction == null)
                throw new ArgumentException("runAction не може да бъде null");
            if (cancelAction == null)
                throw new ArgumentException("cancelAction не може да бъде null");

            RunAction = runAction;
            CancelAction = cancelAction;

            // Defaults to a workbook on the desktop, opened after export.
            Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Актове.xlsx");
            RunAfterExport = true;

            ExportOptions = new ObservableCollection<ActingExportOptionViewModel>();

            // Create an option for each act, with the last one pre-selected
            var lastAct = acts?.OrderBy(act => act.Number).LastOrDefault();
            // lastAct is the act with the highest Number, and it is compared by reference so only
            // that one instance starts ticked. Example: for acts numbered 1, 3, 2, only the act
            // numbered 3 is ticked. Among equal numbers the stable sort keeps the later one in the
            // list. With null acts there are no act rows, and only the overview and resource rows
            // appear.
            if (acts != null)
            {
                foreach (var act in acts)
                {
                    // Act rows carry Act and leave ResourceType null. The overview row has neither
                    // set, and resource rows carry only ResourceType; these are the fields that
                    // tell the row kinds apart.
                    ExportOptions.Add(new ActingExportOptionViewModel
                    {
                        MustExport = ReferenceEquals(act, lastAct),
                        Act = act,
                        Title = act.Title,
                        Description = "Редовете на акта с натрупването и стойността за периода."
                    });
                }
            }

            // Add an option for the combined overview
            ExportOptions.Add(new ActingExportOptionViewModel
            {
                MustExport = false,
                Act = null,
                Title = "Обобщение по актове",
                Description = "Цялата сметка с колона за всеки акт, общо актуваното и оставащото по договор."
            });

            // Add options for each resource type (labor, materials, mechanization, others).
            ExportOptions.Add(new ActingExportOptionViewModel
            {
                MustExport = false,
                ResourceType = ResourceType.Work,
                Title = "Справка Труд",
                Description = "Обобщен труд по количествата на всеки избран акт — по една страница на акт."
            });
            ExportOptions.Add(new ActingExportOptionViewModel
            {
                MustExport = false,
                ResourceType = ResourceType.Material,
                Title = "Справка Материали",
                Description = "Обобщени материали по количествата на всеки избран акт — по една страница на акт."
            });
            ExportOptions.Add(new ActingExportOptionViewModel
            {
                MustExport = false,
                ResourceType = ResourceType.Mechanization,
                Title = "Справка Механизация",
                Description = "Обобщена механизация по количествата на всеки избран акт — по една страница на акт."
            });
            ExportOptions.Add(new ActingExportOptionViewModel
            {
                MustExport = false,
                ResourceType = ResourceType.Other,
                Title = "Справка Услуги",
                Description = "Обобщени услуги (други ресурси) по количествата на всеки избран акт — по една страница на акт."
            });

            // Commands are created last; the Path setter above tolerates them being null until
            // now.
            RunExportCommand = new HomeCommand(RunExportExecute, RunExportCanExecute);
            CancelCommand = new HomeCommand(CancelExecute);
            ChoisePathCommand = new HomeCommand(ChoisePathExecute);
        }

        private void RunExportExecute()
        {
            RunAction();
        }

        /// <summary>
        /// Only the path is checked; option ticks are not observed, so the command is never
        /// re-queried when they change.
        /// </summary>
        private bool RunExportCanExecute()
        {
            return !string.IsNullOrEmpty(Path);
        }

        private void CancelExecute()
        {
            CancelAction();
        }

        private void ChoisePathExecute()
        {
            string filter = Settings.ExcelExtensionsFilter;
            string defaultExt = ".xlsx";
            string title = "Изберете път за запис на експорта.";
            string path = FileDialogService.AskForSavePath(title, filter, defaultExt, "Актове", "Актове");

            // A null result keeps the current path.
            if (path != null)
                Path = path;
        }
    }
}
