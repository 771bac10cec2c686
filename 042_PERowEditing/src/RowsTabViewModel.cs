/*
 * Turns user commands on the rows tab into edits of one shared EstimatingModel. Each command pairs
 * an Execute method with a CanExecute guard, and every guard first checks IsActive, which follows
 * the license state. Most Execute methods run their work inside TryExecute.ThisCode and change the
 * model through EditCommands, ClipboardServices or a generator Context. They then call DeepUpdate
 * before UndoRedoExtension.AddChange, so the recorded undo state already holds recalculated
 * values. Selection and license changes re-query every guard through RaiseAllCommandsCanExecute,
 * and row operations that allow multi-selection act on the set returned by TargetRows.
 */
using PECommon;
using PECommon.Helpers;
using PECommon.Services;
using PECore;
using PECore.Helpers;
using PEDimesionService;
using PEExport;
using PEImports;
using PEGenerators;
using PEGenerators.Calibrate;
using PEGenerators.Delivery;
using PEGenerators.Dimension;
using PEGenerators.Multiplier;
using PEGenerators.Proportion;
using PEModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using PEAccessService;

namespace PERowEditing
{
    /// <summary>
    /// View model for the rows tab; IDisposable lets the owner detach it from the selection event
    /// of the EstimatingModel it was built with.
    /// </summary>
    public class RowsTabViewModel : ViewModelBase, IDisposable
    {
        #region fields & properties

        /// <summary>
        /// The edited document. Every command reads SelectedRow, SelectedResource, Rows and
        /// ConditionsExtension from this instance.
        /// </summary>
        EstimatingModel _estimatingModel;
        /// <summary>
        /// Passed to the spreadsheet text converter during paste, to the DimensionConverter
        /// generator and to the guard that looks up the selected row's dimension.
        /// </summary>
        DimensionService _dimensionService;

        /// <summary>
        /// The constructor attaches the selection handler to the instance it receives, while
        /// Dispose detaches it from whatever instance this property holds at that time.
        /// </summary>
        public EstimatingModel EstimatingModel
        {
            get => _estimatingModel;
            set => SetProperty(ref _estimatingModel, value);
        }

        private bool _isActive;
        /// <summary>
        /// Mirrors UserHelper.IsPE4Active through OnLicenseChanged. Every CanExecute returns false
        /// while this is false, and DropRows refuses to move anything.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value); }
        }

        private IList<RowBase> _selectedRows;
        /// <summary>
        /// Set by the view from its multi-selection. The setter raises no property change, but it
        /// re-runs every guard because the delete and move guards depend on TargetRows.
        /// </summary>
        public IList<RowBase> SelectedRows
        {
            get => _selectedRows;
            set { _selectedRows = value; RaiseAllCommandsCanExecute(); }
        }
        /// <summary>
        /// Builds the rows that delete and move act on. A multi-selection wins only when it holds
        /// more than one entry; otherwise the single SelectedRow is used, and an empty list results
        /// when neither exists.
        /// </summary>
        private List<RowBase> TargetRows()
        {
            var list = new List<RowBase>();

            // With a single selected entry, SelectedRow is used instead of the list. Null entries
            // are skipped, so a selection of [a, null, b] yields [a, b].
            if (_selectedRows != null && _selectedRows.Count > 1)
            {
                foreach (var row in _selectedRows)
                    if (row != null)
                        list.Add(row);
            }
            else if (EstimatingModel.SelectedRow != null)
            {
                list.Add(EstimatingModel.SelectedRow);
            }

            return list;
        }

        /// <summary>
        /// Drag-and-drop entry point. It returns true only when MoveRows reported a move and the
        /// model was refreshed and recorded for undo. It returns false when inactive, when MoveRows
        /// declines, or when the lambda stops before its last line.
        /// </summary>
        public bool DropRows(IEnumerable<RowBase> rows, RowBase target, RowDropPlace place)
        {
            if (!IsActive) return false;
            bool moved = false;

            // The captured local moved is set only as the lambda's final step, so the return value
            // shows that all three steps were reached.
            PECore.TryExecute.ThisCode(() =>
            {
                if (!EstimatingModel.EditCommands.MoveRows(rows, target, place))
                    return;

                // DeepUpdate runs before AddChange so the undo snapshot holds the recalculated
                // tree.
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
                moved = true;
            });

            return moved;
        }

        #region clipboard

        public HomeCommand<string> SwitchSubProgramCommand { get; set; }

        /// <summary>
        /// Clipboard commands. Each one is created in InitClipboardCommands from the
        /// Execute/CanExecute pair of the matching name.
        /// </summary>
        public HomeCommand CopyRowCommand { get; set; }
        public HomeCommand CopyAnalysisCommand { get; set; }
        public HomeCommand CopyResourceCommand { get; set; }

        /// <summary>
        /// Looks at what kind of data the clipboard holds and routes it to a row, group, analysis
        /// or resource insert.
        /// </summary>
        public HomeCommand UniveralPasteCommand { get; set; }
        public HomeCommand ResourcePasteCommand { get; set; }
        public HomeCommand AnalysisPasteCommand { get; set; }

        public HomeCommand CutRowCommand { get; set; }
        public HomeCommand CutAnalysisCommand { get; set; }
        public HomeCommand PasteRowsFromExcelCommand { get; set; }


        #endregion

        #region excel_integration

        /// <summary>
        /// Spreadsheet export commands. They write plain text through the WPF Clipboard instead of
        /// ClipboardServices.
        /// </summary>
        public HomeCommand CopyAllTableToExcelCommand { get; set; }
        public HomeCommand CopyRowToExcelCommand { get; set; }
        public HomeCommand CopyAllAnalysisToExcelCommand { get; set; }
        public HomeCommand CopyAnalysisToExcelCommand { get; set; }

        #endregion

        #region edit

        public HomeCommand AddGroupCommand { get; set; }
        public HomeCommand GroupToCloneCommand { get; set; }
        public HomeCommand AddGroupOnTopCommand { get; set; }
        public HomeCommand AddRowCommand { get; set; }
        public HomeCommand AddFlatRowCommand { get; set; }
        public HomeCommand AddEmptyRowCommand { get; set; }
        public HomeCommand AddRowOnTopCommand { get; set; }
        public HomeCommand DeleteCommand { get; set; }
        public HomeCommand DeleteAnalysisCommand { get; set; }
        public HomeCommand ChangeCharCaseCommand { get; set; }
        public HomeCommand ChangeCharCaseForAllRowsCommand { get; set; }
        public HomeCommand ChangeCharCaseForAllResourcesCommand { get; set; }

        public HomeCommand SearchCommand { get; set; }
        public HomeCommand ReplaceCommand { get; set; }

        public HomeCommand MoveUpCommand { get; set; }
        public HomeCommand MoveDownCommand { get; set; }
        #endregion

        #region generators

        public HomeCommand CalibrateCommand { get; set; }
        public HomeCommand MultiplyCommand { get; set; }
        /// <summary>
        /// Its parameter is the multiplier, and the guard enables it only when a value is supplied.
        /// </summary>
        public HomeCommand<double?> DirectMultiplyCommand { get; set; }
        public HomeCommand ConvertByDimensionCommand { get; set; }
        public HomeCommand GenerateDeliveryCommand { get; set; }
        public HomeCommand GenerateProportionCommand { get; set; }
        public HomeCommand WorkOnlyCommand { get; set; }
        public HomeCommand GenerateDisassembleCommand { get; set; }

        #endregion

        #endregion

        /// <summary>
        /// Order matters: the handlers are attached first, then all commands are created, and
        /// OnLicenseChanged runs last so that IsActive is set and every new command gets its first
        /// guard evaluation.
        /// </summary>
        public RowsTabViewModel(EstimatingModel estimatingModel, DimensionService dimensionService)
        {
            EstimatingModel = estimatingModel;
            EstimatingModel.OnSelectedRowChangedEvent += OnSelectedRowChanged;

            // Static event subscription, so license changes made anywhere reach this instance.
            UserHelper.LicenseChanged += OnLicenseChanged;
            _dimensionService = dimensionService;

            InitClipboardCommands();
            InitExcelIntegrationCommands();
            InitEditCommands();
            InitGeneratorsCommands();

            // First evaluation of IsActive. Before this call _isActive is false and every guard
            // would report disabled.
            OnLicenseChanged();
        }

        /// <summary>
        /// Binds each clipboard command to its handler and guard. The guards are evaluated later,
        /// when RaiseAllCommandsCanExecute runs.
        /// </summary>
        private void InitClipboardCommands()
        {
            CopyRowCommand = new HomeCommand(CopyRowExecute, CopyRowCanExecute);
            CopyAnalysisCommand = new HomeCommand(CopyAnalysisExecute, CopyAnalysisCanExecute);
            CopyResourceCommand = new HomeCommand(CopyResourceExecute, CopyResourceCanExecute);

            UniveralPasteCommand = new HomeCommand(UniveralPasteExecute, UniveralPasteCanExecute);
            ResourcePasteCommand = new HomeCommand(ResourcePasteExecute, ResourcePasteCanExecute);
            AnalysisPasteCommand = new HomeCommand(AnalysisPasteExecute, AnalysisPasteCanExecute);
            PasteRowsFromExcelCommand = new HomeCommand(PasteRowsFromExcelExecute, PasteRowsFromExcelCanExecute);

            CutRowCommand = new HomeCommand(CutRowExecute, CutRowCanExecute);
            CutAnalysisCommand = new HomeCommand(CutAnalysisExecute, CutAnalysisCanExecute);
        }

        private void InitExcelIntegrationCommands()
        {
            CopyAllTableToExcelCommand = new HomeCommand(CopyAllTableToExcelExecute, CopyAllTableToExcelCanExecute);
            CopyRowToExcelCommand = new HomeCommand(CopyRowToExcelExecute, CopyRowToExcelCanExecute);
            CopyAllAnalysisToExcelCommand = new HomeCommand(CopyAllAnalysisToExcelExecute, CopyAllAnalysisToExcelCanExecute);
            CopyAnalysisToExcelCommand = new HomeCommand(CopyAnalysisToExcelExecute, CopyAnalysisToExcelCanExecute);
        }

        private void InitEditCommands()
        {
            AddGroupCommand = new HomeCommand(AddGroupExecute, AddGroupCanExecute);
            AddGroupOnTopCommand = new HomeCommand(AddGroupOnTopExecute, AddGroupOnTopCanExecute);
            AddRowCommand = new HomeCommand(AddRowExecute, AddRowCanExecute);
            GroupToCloneCommand = new HomeCommand(GroupToCloneExecute, GroupToCloneCanExecute);
            AddRowOnTopCommand = new HomeCommand(AddRowOnTopExecute, AddRowOnTopCanExecute);
            // Flat and empty row inserts share AddRowCanExecute, so they are enabled whenever
            // adding a normal row is.
            AddFlatRowCommand = new HomeCommand(AddFlatRowExecute, AddRowCanExecute);
            AddEmptyRowCommand = new HomeCommand(AddEmptyRowExecute, AddRowCanExecute);
            DeleteCommand = new HomeCommand(DeleteExecute, DeleteCanExecute);
            DeleteAnalysisCommand = new HomeCommand(DeleteAnalysisExecute, DeleteAnalysisCanExecute);
            ChangeCharCaseCommand = new HomeCommand(ChangeCharCaseExecute, ChangeCharCaseCanExecute);
           // All three case-change commands share one guard, which depends only on IsActive.
           ChangeCharCaseForAllRowsCommand = new HomeCommand(ChangeCharCaseForAllRowsExecute, ChangeCharCaseCanExecute);
           ChangeCharCaseForAllResourcesCommand = new HomeCommand(ChangeCharCaseForAllResourcesExecute, ChangeCharCaseCanExecute);
            SearchCommand = new HomeCommand(SearchExecute, SearchCanExecute);
            ReplaceCommand = new HomeCommand(ReplaceExecute, ReplaceCanExecute);

            MoveUpCommand = new HomeCommand(MoveUpExecute, MoveUpCanExecute);
            MoveDownCommand = new HomeCommand(MoveDownExecute, MoveDownCanExecute);
        }

        private void InitGeneratorsCommands()
        {
            CalibrateCommand = new HomeCommand(CalibrateExecute, CalibrateCanExecute);
            MultiplyCommand = new HomeCommand(MultiplyExecute, MultiplyCanExecute);
            DirectMultiplyCommand = new HomeCommand<double?>(DirectMultiplyExecute, DirectMultiplyCanExecute);
            ConvertByDimensionCommand = new HomeCommand(ConvertByDimensionExecute, ConvertByDimensionCanExecute);
            GenerateDeliveryCommand = new HomeCommand(GenerateDeliveryExecute, GenerateDeliveryCanExecute);
            GenerateProportionCommand = new HomeCommand(GenerateProportionExecute, GenerateProportionCanExecute);
            WorkOnlyCommand = new HomeCommand(WorkOnlyExecute, WorkOnlyCanExcecute);
            GenerateDisassembleCommand = new HomeCommand(GenerateDisassembleExecute, GenerateDisassembleCanExecute);
        }

        /// <summary>
        /// Detaches the selection handler from the model currently held in EstimatingModel.
        /// </summary>
        public void Dispose()
        {
            if (EstimatingModel != null)
                EstimatingModel.OnSelectedRowChangedEvent -= OnSelectedRowChanged;
        }

        #region events handler

        /// <summary>
        /// A selection change can enable or disable almost every command, so all guards are
        /// re-queried.
        /// </summary>
        void OnSelectedRowChanged(object sender, EventArgs e)
        {
            RaiseAllCommandsCanExecute();
        }

        /// <summary>
        /// Updates IsActive from the current license state and then refreshes every guard, since
        /// each guard starts with that check.
        /// </summary>
        void OnLicenseChanged()
        {
            IsActive = UserHelper.IsPE4Active;

            RaiseAllCommandsCanExecute();
        }

        #endregion

        #region clipboard handlers

        /// <summary>
        /// Puts a copy of the current rows on the clipboard. When several top-level rows are
        /// targeted, their clones go into one RowsPackModel so a later paste inserts them together.
        /// Otherwise a clone of SelectedRow is stored under its concrete row type.
        /// </summary>
        private void CopyRowExecute()
        {
            TryExecute.ThisCode(() =>
            {
                // The top-level set is computed from TargetRows, so a single selection gives one
                // row and this branch is skipped.
                var topLevel = RowTreeHelper.TopLevel(EstimatingModel, TargetRows());
                if (topLevel.Count > 1)
                {
                    var pack = new RowsPackModel();
                    foreach (var r in topLevel)
                        pack.Rows.Add((RowBase)r.Clone());
                    ClipboardServices.SetData(pack);
                    return;
                }

                // Each cast gives the stored object its concrete static type, matching the types
                // that UniveralPasteExecute checks with ContainsData.
                if (EstimatingModel.SelectedRow is RowModel) ClipboardServices.SetData((RowModel)((RowModel)EstimatingModel.SelectedRow).Clone());
                if (EstimatingModel.SelectedRow is EmptyRowModel) ClipboardServices.SetData((EmptyRowModel)((EmptyRowModel)EstimatingModel.SelectedRow).Clone());
                if (EstimatingModel.SelectedRow is FlatRowModel) ClipboardServices.SetData((FlatRowModel)((FlatRowModel)EstimatingModel.SelectedRow).Clone());
                if (EstimatingModel.SelectedRow is CloneModel) ClipboardServices.SetData((CloneModel)((CloneModel)EstimatingModel.SelectedRow).Clone());
            });
        }
        /// <summary>
        /// Enabled when a single selected row exists, whatever its type.
        /// </summary>
        private bool CopyRowCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.SelectedRow != null;
        }

        /// <summary>
        /// Copies only the analysis of a RowModel. Cloning keeps later edits to the row out of the
        /// clipboard copy.
        /// </summary>
        private void CopyAnalysisExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (EstimatingModel.SelectedRow is RowModel)
                    ClipboardServices.SetData((AnalysisModel)((RowModel)EstimatingModel.SelectedRow).RowAnalisys.Clone());
            });
        }
        /// <summary>
        /// Requires a selected row whose analysis has at least one resource, so an empty analysis
        /// cannot be copied.
        /// </summary>
        private bool CopyAnalysisCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.SelectedRow != null && EstimatingModel.SelectedRow.RowAnalisys != null && EstimatingModel.SelectedRow.RowAnalisys.Resources != null && EstimatingModel.SelectedRow.RowAnalisys.Resources.Any();
        }

        /// <summary>
        /// Copies a clone of the resource currently selected in the analysis grid.
        /// </summary>
        private void CopyResourceExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (EstimatingModel.SelectedResource != null)
                    ClipboardServices.SetData((ResourceModel)EstimatingModel.SelectedResource.Clone());
            });
        }
        private bool CopyResourceCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.SelectedResource != null;
        }

        /// <summary>
        /// Tries the clipboard formats in a fixed order. A row pack is pasted alone and ends the
        /// method. After that, the single row, empty row, flat row, group, analysis, resource and
        /// the two legacy text markers are each checked independently, so every format present is
        /// applied in turn.
        /// </summary>
        private void UniveralPasteExecute()
        {
            TryExecute.ThisCode(() =>
            {
                // Read once at the start and null-coalesced so the marker checks further down
                // never call Contains on null.
                string clipboardText = ClipboardServices.GetText() ?? string.Empty;
                if (ClipboardServices.ContainsData<RowsPackModel>())
                {
                    var pack = ClipboardServices.GetData<RowsPackModel>();
                    if (pack != null && pack.Rows.Count > 0)
                    {
                        // A pack may hold both rows and groups, so either add guard is enough to
                        // let it in.
                        if (AddRowCanExecute() || AddGroupCanExecute())
                        {
                            EstimatingModel.EditCommands.AddRows(pack.Rows);
                            EstimatingModel.DeepUpdate();
                            UndoRedoExtension.AddChange();
                        }
                    }
                    // Ends the method even when the pack was empty or not pasted, so no other
                    // clipboard format is considered alongside a pack.
                    return;
                }
                else if (ClipboardServices.ContainsData<RowModel>())
                {
                    if (AddRowCanExecute())
                    {
                        var clipboardRow = ClipboardServices.GetData<RowModel>();
                        // A null result ends the whole paste, so the formats checked later are not
                        // tried either.
                        if (clipboardRow == null)
                            return;

                        EstimatingModel.EditCommands.AddRow(clipboardRow);
                        EstimatingModel.DeepUpdate();
                        UndoRedoExtension.AddChange();
                    }
                }

                // A plain if rather than else-if: this check still runs after a RowModel paste.
                if (ClipboardServices.ContainsData<EmptyRowModel>())
                {
                    if (AddRowCanExecute())
                    {
                        var clipboardRow = ClipboardServices.GetData<EmptyRowModel>();
                        if (clipboardRow == null)
                            return;

                        EstimatingModel.EditCommands.AddRow(clipboardRow);
                        EstimatingModel.DeepUpdate();
                        UndoRedoExtension.AddChange();
                    }
                }

                if (ClipboardServices.ContainsData<FlatRowModel>())
                {
                    if (AddRowCanExecute())
                    {
                        var clipboardRow = ClipboardServices.GetData<FlatRowModel>();
                        if (clipboardRow == null)
                            return;

                        EstimatingModel.EditCommands.AddRow(clipboardRow);
                        EstimatingModel.DeepUpdate();
                        UndoRedoExtension.AddChange();
                    }
                }

                // Groups go through AddGroup rather than AddRow, and are gated by the group guard.
                if (ClipboardServices.ContainsData<CloneModel>())
                {
                    if (AddGroupCanExecute())
                    {
                        var clipboardRow = ClipboardServices.GetData<CloneModel>();
                        if (clipboardRow == null)
                            return;

                        EstimatingModel.EditCommands.AddGroup(clipboardRow);
                        EstimatingModel.DeepUpdate();
                        UndoRedoExtension.AddChange();
                    }
                }

                // Analyses are pasted only onto a selected RowModel.
                if (ClipboardServices.ContainsData<AnalysisModel>())
                {
                    if (EstimatingModel.ConditionsExtension.SelectedRowIsRowModel)
                    {
                        var clipboardAnalisys = ClipboardServices.GetData<AnalysisModel>();
                        if (clipboardAnalisys == null)
                            return;

                        // When the row already has resources, the user picks one of three
                        // callbacks: replace the analysis with the clipboard instance, append a
                        // clone of each clipboard resource, or merge each resource through
                        // ResourceHelper.AddToExistingResource.
                        if (EstimatingModel.ConditionsExtension.SelectedAnalysisIsNotEmptu)
                        {
                            DialogService.PropmptThreeChoiseDialog("В избрания ред вече има въведен анализ. Изберете опция.",
                                "Замести",
                                "Добави без промени",
                                "Добави с обединяване на ресурсите",
                                () =>
                                {
                                    //Замести
                                    EstimatingModel.SelectedRow.RowAnalisys = clipboardAnalisys;
                                },
                                () =>
                                {
                                    foreach (var resource in clipboardAnalisys.Resources)
                                        EstimatingModel.SelectedRow.RowAnalisys.Resources.Add(resource.CloneThis());
                                },
                                () =>
                                {
                                    foreach (var resource in clipboardAnalisys.Resources)
                                        ResourceHelper.AddToExistingResource(EstimatingModel.SelectedRow.RowAnalisys, resource);
                                });
                        }
                        else
                            EstimatingModel.SelectedRow.RowAnalisys = clipboardAnalisys;

                        EstimatingModel.DeepUpdate();
                        UndoRedoExtension.AddChange();
                    }

                }

                // Appends the clipboard resource to the selected row's analysis as returned,
                // without cloning it.
                if (ClipboardServices.ContainsData<ResourceModel>())
                {
                    var resource = ClipboardServices.GetData<ResourceModel>();
                    EstimatingModel.SelectedRow.RowAnalisys.Resources.Add(resource);
                    EstimatingModel.DeepUpdate();
                    UndoRedoExtension.AddChange();
                }

                // Text with this marker is parsed by the legacy importer, and the result replaces
                // the selected row's analysis outright.
                if (clipboardText.Contains("[anpe]"))
                {
                    var clipboardAnalisys = PEImports.PELegacy.DeserializeAnalisysFromOldProjectEstimator(clipboardText);
                    EstimatingModel.SelectedRow.RowAnalisys = clipboardAnalisys;
                    EstimatingModel.DeepUpdate();
                    UndoRedoExtension.AddChange();
                }

                // A legacy row is inserted as a row when it parses to RowModel and as a group when
                // it parses to CloneModel. Any other result is ignored.
                if (clipboardText.Contains("[row]"))
                {
                    var clipboardRow = PEImports.PELegacy.DeserializeRowFromOldProjectEstimator(clipboardText);
                    if (clipboardRow is RowModel)
                    {
                        RowModel simplerow = (RowModel)clipboardRow;
                        EstimatingModel.EditCommands.AddRow(simplerow);
                        EstimatingModel.DeepUpdate();
                        UndoRedoExtension.AddChange();
                    }
                    if (clipboardRow is CloneModel)
                    {
                        CloneModel clone = (CloneModel)clipboardRow;
                        EstimatingModel.EditCommands.AddGroup(clone);
                        EstimatingModel.DeepUpdate();
                        UndoRedoExtension.AddChange();
                    }
                }
            });
        }
        /// <summary>
        /// Always enabled while active; what actually happens depends on the clipboard contents
        /// when it runs.
        /// </summary>
        private bool UniveralPasteCanExecute()
        {
            if (!IsActive) return false;

            return true;
        }

        /// <summary>
        /// Appends a clipboard resource to the selected row's analysis. Its guard ensures the
        /// selected row is a RowModel.
        /// </summary>
        private void ResourcePasteExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (ClipboardServices.ContainsData<ResourceModel>())
                {
                    var resource = ClipboardServices.GetData<ResourceModel>();
                    EstimatingModel.SelectedRow.RowAnalisys.Resources.Add(resource);
                    EstimatingModel.DeepUpdate();
                    UndoRedoExtension.AddChange();
                }
            });
        }
        private bool ResourcePasteCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.ConditionsExtension.SelectedRowIsRowModel;
        }

        /// <summary>
        /// Pastes an analysis taken either from a whole RowModel on the clipboard or from an
        /// AnalysisModel. When it comes from a row, that row's code travels with it.
        /// </summary>
        private void AnalysisPasteExecute()
        {
            TryExecute.ThisCode(() =>
            {
                bool containsRow = ClipboardServices.ContainsData<RowModel>();
                bool containsAnalysis = ClipboardServices.ContainsData<AnalysisModel>();

                // Nothing happens unless one of the two formats is present. The row format wins
                // when both are.
                if (!(containsRow || containsAnalysis))
                    return;

                RowModel clipboardRow = containsRow ? ClipboardServices.GetData<RowModel>() : null;
                AnalysisModel analisysFromClipboard = containsRow ? ClipboardServices.GetData<RowModel>().RowAnalisys : ClipboardServices.GetData<AnalysisModel>();
                // With only an analysis on the clipboard, the code is empty, so a replace also
                // clears the target row's code. For example, a row with code "A1" receiving a bare
                // analysis ends with an empty code.
                string codeFromClipboard = containsRow ? clipboardRow.Code : string.Empty;


                if (EstimatingModel.ConditionsExtension.SelectedAnalysisIsNotEmptu)
                {
                    DialogService.PropmptThreeChoiseDialog("В избрания ред вече има въведен анализ. Изберете опция.",
                        "Замести",
                        "Добави без промени",
                        "Добави с обединяване на ресурсите",
                        () =>
                        {
                            //Замести                                
                            EstimatingModel.SelectedRow.RowAnalisys = analisysFromClipboard;
                            // Only the replace option copies the code; the append and merge
                            // options leave the target code unchanged.
                            EstimatingModel.SelectedRow.Code = codeFromClipboard;
                        },
                        () =>
                        {
                            foreach (var resource in analisysFromClipboard.Resources)
                                EstimatingModel.SelectedRow.RowAnalisys.Resources.Add(resource.CloneThis());
                        },
                        () =>
                        {
                            foreach (var resource in analisysFromClipboard.Resources)
                                ResourceHelper.AddToExistingResource(EstimatingModel.SelectedRow.RowAnalisys, resource);
                        });
                }
                else
                {
                    // With no existing resources, the analysis and code are assigned without
                    // asking.
                    EstimatingModel.SelectedRow.RowAnalisys = analisysFromClipboard;
                    //Ако сме вмъкнали нов слект дора тези от него да се сложат в номерата
                    EstimatingModel.SelectedRow.Code = codeFromClipboard;
                }

                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }
        private bool AnalysisPasteCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.ConditionsExtension.SelectedRowIsRowModel;
        }

        /// <summary>
        /// Cut is a copy followed by a delete. Both act on the same target rows, and only the
        /// delete records an undo step.
        /// </summary>
        private void CutRowExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (CopyRowCanExecute())
                {
                    CopyRowExecute();

                    if (DeleteCanExecute())
                        DeleteExecute();
                }
            });
        }
        /// <summary>
        /// Mirrors the copy guard; the delete guard is checked again inside the execute method.
        /// </summary>
        private bool CutRowCanExecute()
        {
            if (!IsActive) return false;

            return CopyRowCanExecute();
        }

        /// <summary>
        /// Turns tab-separated clipboard text into rows in two stages: first into imported
        /// spreadsheet content using the dimension service, then into a temporary EstimatingModel.
        /// Clones of that model's rows are then inserted at a position chosen from the selection.
        /// </summary>
        private void PasteRowsFromExcelExecute()
        {
            TryExecute.ThisCode(() =>
            {
                var clipboardText = ClipboardServices.GetText();
                // Empty or missing text ends the paste before any converter is built.
                if (string.IsNullOrEmpty(clipboardText))
                    return;

                var textConvertor = new TextToImportedExcelContentConvertor(_dimensionService);
                var contentConvertor = new ExcelContentToEstimatingModelConvertor();
                var excelContent = textConvertor.Convert(clipboardText);

                var estimatingModel = contentConvertor.Convert(excelContent);

                int offset = 0;

                // With nothing selected, the new rows are appended after the last top-level row.
                if (EstimatingModel.SelectedRow == null)
    {
                    offset = EstimatingModel.Rows.Count;
                    for (int i = 0; i < estimatingModel.Rows.Count; i++)
                        EstimatingModel.Rows.Insert(offset + i, (RowBase)estimatingModel.Rows[i].Clone());

                    EstimatingModel.DeepUpdate();
                    UndoRedoExtension.AddChange();
                    return;
    }
    // A selected group receives the new rows at the end of its Items.
    if (EstimatingModel.SelectedRow is CloneModel )
    {
                    offset = EstimatingModel.SelectedRow.Items.Count;
                    for (int i = 0; i < estimatingModel.Rows.Count; i++)
                        EstimatingModel.SelectedRow.Items.Insert(offset + i, (RowBase)estimatingModel.Rows[i].Clone());

                    EstimatingModel.DeepUpdate();
                    UndoRedoExtension.AddChange();
                    return;
                }
    // A selected RowModel gets the new rows right after it, among its siblings. Other row types
    // receive nothing, because no branch matches them.
    if (EstimatingModel.SelectedRow is RowModel )
    {
        if (EstimatingModel.ParentRow  == null )
        {
                        // Example: a selected row at index 2 with three pasted rows gives insert
                        // positions 3, 4 and 5, keeping the pasted order.
                        offset = EstimatingModel.Rows.IndexOf(EstimatingModel.SelectedRow) + 1;
                        for (int i = 0; i < estimatingModel.Rows.Count; i++)
                            EstimatingModel.Rows.Insert(offset + i, (RowBase)estimatingModel.Rows[i].Clone());

                        EstimatingModel.DeepUpdate();
                        UndoRedoExtension.AddChange();
            return;
        }
        if (EstimatingModel.ParentRow  != null )
        {
                        // Same placement, but within ParentRow.Items when the selected row sits
                        // inside a group.
                        offset = EstimatingModel.ParentRow.Items.IndexOf(EstimatingModel.SelectedRow) + 1;
                        for (int i = 0; i < estimatingModel.Rows.Count; i++)
                            EstimatingModel.ParentRow.Items.Insert(offset + i, (RowBase)estimatingModel.Rows[i].Clone());

                        EstimatingModel.DeepUpdate();
                        UndoRedoExtension.AddChange();
                        return;
                    }
                }
            });
        }
        private bool PasteRowsFromExcelCanExecute()
        {
            if (!IsActive) return false;

            return true;
        }

        /// <summary>
        /// Gated by the copy-row guard. CopyResourceExecute runs first; then, if the analysis has
        /// resources, its clone goes to the clipboard and the row keeps an empty resource
        /// collection.
        /// </summary>
        private void CutAnalysisExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (CopyRowCanExecute())
                {
                    CopyResourceExecute();

                    if (EstimatingModel.ConditionsExtension.SelectedAnalysisIsNotEmptu)
                    {
                        AnalysisModel analysis = EstimatingModel.SelectedRow.RowAnalisys;

                        // The clone is taken before the resources are replaced, so the clipboard
                        // copy keeps all of them.
                        AnalysisModel clipboadAnalysis = analysis.CloneThis();
                        analysis.Resources = new ObservableCollection<ResourceModel>();

                        ClipboardServices.SetData(clipboadAnalysis);

                        EstimatingModel.DeepUpdate();
                        UndoRedoExtension.AddChange();
                    }
                }
            });
        }
        private bool CutAnalysisCanExecute()
        {
            if (!IsActive) return false;

            return true;
        }

        #endregion

        #region excel_integration_handlers

        /// <summary>
        /// Flattens the whole model into a list and writes one spreadsheet line per row. While
        /// UserHelper.IsPE4Active is false, the count caps output at ten rows: a 25-row model
        /// yields only its first 10 lines.
        /// </summary>
        private void CopyAllTableToExcelExecute()
        {
            StringBuilder sb = new StringBuilder();
            // Counts down the lines still allowed; it is used only on the inactive branch.
            int freeRowsLeft = 10;

            foreach (var row in EstimatingModelSimplifyHelper.SimplifyEstimatingModelToList(EstimatingModel))
            {
                if (!UserHelper.IsPE4Active)
                {
                    if (freeRowsLeft > 0)
                    {
                        freeRowsLeft--;
                        sb.AppendLine(ExcelClipboardFormatHelper.ConvertToExcelClipboardFormat(row));
                    }
                }
                else
                    sb.AppendLine(ExcelClipboardFormatHelper.ConvertToExcelClipboardFormat(row));
            }

            // The WPF Clipboard receives plain text, which spreadsheets split at the separators
            // produced by ExcelClipboardFormatHelper.
            Clipboard.SetDataObject(sb.ToString());
        }
        private bool CopyAllTableToExcelCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.ConditionsExtension.ModelHaveRows;
        }

        /// <summary>
        /// A RowModel gives a single line, and a group gives one line for each entry of its
        /// flattened subtree. Any other selection puts an empty string on the clipboard.
        /// </summary>
        private void CopyRowToExcelExecute()
        {
            TryExecute.ThisCode(() =>
            {
                StringBuilder sb = new StringBuilder();


                if (EstimatingModel.ConditionsExtension.SelectedRowIsRowModel)
                    sb.AppendLine(ExcelClipboardFormatHelper
                        .ConvertToExcelClipboardFormat(EstimatingModel.SelectedRow));

                if (EstimatingModel.ConditionsExtension.SelectedRowIsCloneModel)
                {
                    foreach (var row in EstimatingModelSimplifyHelper.SimplifyRowToList(EstimatingModel.SelectedRow))
                        sb.AppendLine(ExcelClipboardFormatHelper.ConvertToExcelClipboardFormat(row));
                }

                Clipboard.SetDataObject(sb.ToString());
            });
        }
        private bool CopyRowToExcelCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.ConditionsExtension.SelectedRowIsNotEmpty;
        }

        /// <summary>
        /// Exports the analyses of every flattened row in one block, using the model's custom
        /// resources during conversion.
        /// </summary>
        private void CopyAllAnalysisToExcelExecute()
        {
            TryExecute.ThisCode(() =>
            {
                Clipboard.SetDataObject(ExcelClipboardFormatHelper.BulkConvertAnalysisToExcelClipboardFormat(
                    EstimatingModelSimplifyHelper.SimplifyEstimatingModelToList(EstimatingModel),
                    EstimatingModel.CustomResourcesModel));
            });
        }
        private bool CopyAllAnalysisToExcelCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.ConditionsExtension.ModelHaveRows;
        }

        /// <summary>
        /// A RowModel exports its own analysis; any other selection exports the analyses of its
        /// flattened subtree in bulk.
        /// </summary>
        private void CopyAnalysisToExcelExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (EstimatingModel.ConditionsExtension.SelectedRowIsRowModel)
                    Clipboard.SetDataObject(ExcelClipboardFormatHelper.ConvertAnalysisToExcelClipboardFormat(EstimatingModel.SelectedRow, EstimatingModel.CustomResourcesModel));
                else
                    Clipboard.SetDataObject(ExcelClipboardFormatHelper.BulkConvertAnalysisToExcelClipboardFormat(EstimatingModelSimplifyHelper.SimplifyRowToList(EstimatingModel.SelectedRow), EstimatingModel.CustomResourcesModel));
            });
        }
        private bool CopyAnalysisToExcelCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.ConditionsExtension.SelectedRowIsNotEmpty;
        }

        #endregion

        #region edit_handlers

        /// <summary>
        /// Inserts a new empty group through EditCommands, whose placement follows the current
        /// selection. PerfTrace times the whole action, and separately the insert and the undo
        /// record; UntilIdle is called after the sample scope closes.
        /// </summary>
        private void AddGroupExecute()
        {
            TryExecute.ThisCode(() =>
            {
                using (var sample = PECore.PerfTrace.Sample("Добави клон"))
                {
                    using (PECore.PerfTrace.Measure("Добави клон"))
                    {
                        var newRow = RowFactory.CreateClone();
                        using (PECore.PerfTrace.Measure("EditCommands.AddGroup"))
                        {
                            EstimatingModel.EditCommands.AddGroup(newRow);
                        }
                        EstimatingModel.DeepUpdate();
                        using (PECore.PerfTrace.Measure("UndoRedo.AddChange"))
                        {
                            UndoRedoExtension.AddChange();
                        }
                    }
                }
                PECore.PerfTrace.UntilIdle("Добави клон");
            });
        }
        /// <summary>
        /// Always enabled while active.
        /// </summary>
        private bool AddGroupCanExecute()
        {
            if (!IsActive) return false;

            return true;
        }

        /// <summary>
        /// Wraps every top-level row into one new, expanded group that becomes the only top-level
        /// row.
        /// </summary>
        private void GroupToCloneExecute()
        {
            // The array snapshot is taken before Clear so the rows are not lost when the
            // collection empties.
            RowBase[] rows = EstimatingModel.Rows.ToArray();
            EstimatingModel.Rows.Clear();
            CloneModel newRow = RowFactory.CreateClone();
            newRow.Items = new ObservableCollection<RowBase>(rows);
            newRow.IsExpanded = true;
            EstimatingModel.Rows.Add(newRow);
        }
        private bool GroupToCloneCanExecute()
        {
            if (!IsActive) return false;

            // Only a non-empty document can be wrapped.
            return EstimatingModel.Rows.Count() > 0;
        }

        /// <summary>
        /// Appends a new group at the end of the top-level rows without going through EditCommands,
        /// so the selection does not decide where it goes.
        /// </summary>
        private void AddGroupOnTopExecute()
        {
            TryExecute.ThisCode(() =>
            {
                var newRow = RowFactory.CreateClone();
                EstimatingModel.Rows.Add(newRow);
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }
        private bool AddGroupOnTopCanExecute()
        {
            if (!IsActive) return false;

            return true;
        }

        /// <summary>
        /// Inserts a new row through EditCommands.AddRow, timed with the same PerfTrace pattern as
        /// AddGroupExecute.
        /// </summary>
        private void AddRowExecute()
        {
            TryExecute.ThisCode(() =>
            {
                using (var sample = PECore.PerfTrace.Sample("Добави ред"))
                {
                    using (PECore.PerfTrace.Measure("Добави ред"))
                    {
                        var newRow = RowFactory.CreateRow();
                        using (PECore.PerfTrace.Measure("EditCommands.AddRow"))
                        {
                            EstimatingModel.EditCommands.AddRow(newRow);
                        }
                        EstimatingModel.DeepUpdate();
                        using (PECore.PerfTrace.Measure("UndoRedo.AddChange"))
                        {
                            UndoRedoExtension.AddChange();
                        }
} } PECore.PerfTrace.UntilIdle("Добави ред"); });
        }
        private bool AddRowCanExecute()
        {
            if (!IsActive) return false;

            return true;
        }

        /// <summary>
        /// Appends a new row at the end of the top level and selects it. The selection change then
        /// refreshes every guard through OnSelectedRowChanged.
        /// </summary>
        private void AddRowOnTopExecute()
        {
            TryExecute.ThisCode(() =>
            {
                var newRow = RowFactory.CreateRow();
                EstimatingModel.Rows.Add(newRow);
                EstimatingModel.SelectedRow = newRow;
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }

        /// <summary>
        /// Same flow as AddRowExecute, with a flat row from RowFactory and no timing.
        /// </summary>
        private void AddFlatRowExecute()
        {
            TryExecute.ThisCode(() =>
            {
                var newRow = RowFactory.CreateFlatRow();
                EstimatingModel.EditCommands.AddRow(newRow);
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }

        /// <summary>
        /// Same flow again, inserting an empty row.
        /// </summary>
        private void AddEmptyRowExecute()
        {
            TryExecute.ThisCode(() =>
            {
                var newRow = RowFactory.CreateEmptyRow();
                EstimatingModel.EditCommands.AddRow(newRow);
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }

        private bool AddRowOnTopCanExecute()
        {
            if (!IsActive) return false;

            return true;
        }

        /// <summary>
        /// Deletes the target rows. A zero count from DeleteRows skips the refresh and leaves the
        /// undo history unchanged.
        /// </summary>
        private void DeleteExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (EstimatingModel.EditCommands.DeleteRows(TargetRows()) == 0) return;
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }
        /// <summary>
        /// Uses the single-selection condition even when several rows are targeted.
        /// </summary>
        private bool DeleteCanExecute()
        {
            if (!IsActive) return false;

            return (EstimatingModel.ConditionsExtension.SelectedRowIsNotEmpty);
        }

        /// <summary>
        /// Replaces the analysis with a fresh, empty AnalysisModel instead of removing it. The
        /// refresh and undo record run even when no row is selected.
        /// </summary>
        private void DeleteAnalysisExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (EstimatingModel.SelectedRow != null)
                    EstimatingModel.SelectedRow.RowAnalisys = new AnalysisModel();

                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }
        private bool DeleteAnalysisCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.ConditionsExtension.SelectedRowHaveAnalyse;
        }

        /// <summary>
        /// Changes the case of the selected row's name only. It records an undo step without
        /// calling DeepUpdate.
        /// </summary>
        private void ChangeCharCaseExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (!EstimatingModel.ConditionsExtension.SelectedRowIsNotEmpty)
                    return;

                var newName = StringHelper.ChangeCharCase(EstimatingModel.SelectedRow.RowName);
                EstimatingModel.SelectedRow.RowName = newName;
                UndoRedoExtension.AddChange();
            });
        }

        /// <summary>
        /// Visits every row in the model. Each rename is wrapped in its own TryExecute call, and a
        /// single undo step is recorded after the whole pass.
        /// </summary>
        private void ChangeCharCaseForAllRowsExecute()
        {
            TryExecute.ThisCode(() =>
            {
                EstimatingIteratorHelper.Iterate(EstimatingModel, (RowBase row) =>
                {
                    TryExecute.ThisCode(() =>
                    {
                        row.RowName = StringHelper.ChangeCharCase(row.RowName);
                    });
                });

                UndoRedoExtension.AddChange();
            });
        }

        /// <summary>
        /// Same pattern over every resource in the model, changing ResourceName.
        /// </summary>
        private void ChangeCharCaseForAllResourcesExecute()
        {
            TryExecute.ThisCode(() =>
            {
                EstimatingIteratorHelper.Iterate(EstimatingModel, (ResourceModel resource) =>
                {
                    TryExecute.ThisCode(() =>
                    {
                        resource.ResourceName = StringHelper.ChangeCharCase(resource.ResourceName);
                    });
                });

                UndoRedoExtension.AddChange();
            });
        }

        private bool ChangeCharCaseCanExecute()
        {
            if (!IsActive) return false;

            return true;
        }

        /// <summary>
        /// Hands the whole model to the search view, which does its own work and has no undo
        /// handling here.
        /// </summary>
        private void SearchExecute()
        {
            SearchAndReplaceView.RunSearch(EstimatingModel);
        }
        private bool SearchCanExecute()
        {
            if (!IsActive) return false;

            return true;
        }

        private void ReplaceExecute()
        {
            SearchAndReplaceView.RunReplace(EstimatingModel);
        }
        private bool ReplaceCanExecute()
        {
            if (!IsActive) return false;

            return true;
        }

        /// <summary>
        /// Moves the target rows up. A false result from MoveRowsUp means nothing moved, so no
        /// refresh or undo step follows.
        /// </summary>
        private void MoveUpExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (!EstimatingModel.EditCommands.MoveRowsUp(TargetRows())) return;
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }
        /// <summary>
        /// EditCommands decides whether the move is possible; that is why SelectedRows changes
        /// refresh this guard.
        /// </summary>
        private bool MoveUpCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.EditCommands.CanMoveRowsUp(TargetRows());
        }

        private void MoveDownExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (!EstimatingModel.EditCommands.MoveRowsDown(TargetRows())) return;
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }
        private bool MoveDownCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.EditCommands.CanMoveRowsDown(TargetRows());
        }

        #endregion

        #region generators_handlers

        /// <summary>
        /// Runs the Calibrate generator on the selected row through a Context, then refreshes and
        /// records the change.
        /// </summary>
        private void CalibrateExecute()
        {
            TryExecute.ThisCode(() =>
            {
                var context = new Context(new Calibrate());

                context.Generate(EstimatingModel.SelectedRow);

                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }
        /// <summary>
        /// Needs a RowModel with an existing analysis, since calibration works on that analysis.
        /// </summary>
        private bool CalibrateCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.ConditionsExtension.SelectedRowIsRowModel && EstimatingModel.ConditionsExtension.SelectedRowHaveAnalyse;
        }

        private void MultiplyExecute()
        {
            TryExecute.ThisCode(() =>
            {
                var context = new Context(new Multiplier());
                context.Generate(EstimatingModel.SelectedRow);
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }
        private bool MultiplyCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.ConditionsExtension.SelectedRowIsRowModel && EstimatingModel.ConditionsExtension.SelectedRowHaveAnalyse;
        }

        /// <summary>
        /// Passes the command parameter to AdvancedGenrate. Reading .Value relies on the guard
        /// having refused a null parameter.
        /// </summary>
        private void DirectMultiplyExecute(double? multiplyer)
        {
            TryExecute.ThisCode(() =>
            {
                var context = new Context(new DirectMultiplier());
                context.AdvancedGenrate(EstimatingModel.SelectedRow, multiplyer.Value);
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }
        private bool DirectMultiplyCanExecute(double? multiplyer)
        {
            if (!IsActive) return false;

            return multiplyer.HasValue && EstimatingModel.ConditionsExtension.SelectedRowIsRowModel && EstimatingModel.ConditionsExtension.SelectedRowHaveAnalyse;
        }

        /// <summary>
        /// Runs the dimension conversion generator, which gets the dimension service through its
        /// constructor.
        /// </summary>
        private void ConvertByDimensionExecute()
        {
            TryExecute.ThisCode(() =>
            {
                var context = new Context(new DimensionConverter(_dimensionService));
                context.Generate(EstimatingModel.SelectedRow);
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }
        /// <summary>
        /// Beyond the usual RowModel-with-analysis check, it requires that the dimension service
        /// know the row's dimension key. Any exception from the lookup counts as not found and
        /// disables the command.
        /// </summary>
        private bool ConvertByDimensionCanExecute()
        {
            if (!IsActive) return false;

            if (!EstimatingModel.ConditionsExtension.SelectedRowIsRowModel ||
                !EstimatingModel.ConditionsExtension.SelectedRowHaveAnalyse)
                return false;

            bool isNormative = false;
            try
            {
                isNormative = _dimensionService.FindDimensionByKey(EstimatingModel.SelectedRow.RowDimension) != null;
            }
            catch
            {
            }

            return isNormative;
        }

        /// <summary>
        /// Builds an analysis for a row that has none, so its guard requires an empty analysis.
        /// </summary>
        private void GenerateDeliveryExecute()
        {
            TryExecute.ThisCode(() =>
            {
                var context = new Context(new Delivery());
                context.Generate(EstimatingModel.SelectedRow);
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }
        private bool GenerateDeliveryCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.ConditionsExtension.SelectedRowIsRowModel && EstimatingModel.ConditionsExtension.SelectedRowDontHaveAnalyse;
        }

        /// <summary>
        /// Passes the model's RecommendedHourPrice as the generator's extra value.
        /// </summary>
        private void GenerateProportionExecute()
        {
            TryExecute.ThisCode(() =>
            {
                var context = new Context(new Proportion());
                context.AdvancedGenrate(EstimatingModel.SelectedRow, EstimatingModel.RecommendedHourPrice);
                EstimatingModel.DeepUpdate();
                UndoRedoExtension.AddChange();
            });
        }
        private bool GenerateProportionCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.ConditionsExtension.SelectedRowIsRowModel && EstimatingModel.ConditionsExtension.SelectedRowDontHaveAnalyse;
        }

        /// <summary>
        /// Same flow as GenerateProportionExecute, with the WorkOnly generator and the same hour
        /// price.
        /// </summary>
        private void WorkOnlyExecute()
        {
            var context = new Context(new WorkOnly());
            context.AdvancedGenrate(EstimatingModel.SelectedRow, EstimatingModel.RecommendedHourPrice);
            EstimatingModel.DeepUpdate();
            UndoRedoExtension.AddChange();
        }
        private bool WorkOnlyCanExcecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.ConditionsExtension.SelectedRowIsRowModel && EstimatingModel.ConditionsExtension.SelectedRowDontHaveAnalyse;
        }

        /// <summary>
        /// Needs an existing analysis, unlike the delivery, proportion and work-only generators.
        /// </summary>
        private void GenerateDisassembleExecute()
        {
            var context = new Context(new Disassemble());
            context.Generate(EstimatingModel.SelectedRow);
            EstimatingModel.DeepUpdate();
            UndoRedoExtension.AddChange();
        }
        private bool GenerateDisassembleCanExecute()
        {
            if (!IsActive) return false;

            return EstimatingModel.ConditionsExtension.SelectedRowIsRowModel && EstimatingModel.ConditionsExtension.SelectedRowHaveAnalyse;
        }


        #endregion

        #region commands_can_execute

        /// <summary>
        /// Re-queries only the guards that depend on the selected row's analysis, the selected
        /// resource or TargetRows; the null checks skip commands that do not exist yet.
        /// </summary>
        void OptimaizedRaiseCommandsCanExecute()
        {
            if (CopyAnalysisCommand != null) CopyAnalysisCommand.RaiseCanExecuteChanged();
            if (CopyResourceCommand != null) CopyResourceCommand.RaiseCanExecuteChanged();

            if (CopyResourceCommand != null) ResourcePasteCommand.RaiseCanExecuteChanged();

            if (CutAnalysisCommand != null) CutAnalysisCommand.RaiseCanExecuteChanged();

            if (DeleteAnalysisCommand != null) DeleteAnalysisCommand.RaiseCanExecuteChanged();

            if (MoveUpCommand != null) MoveUpCommand.RaiseCanExecuteChanged();
            if (MoveDownCommand != null) MoveDownCommand.RaiseCanExecuteChanged();

            if (CalibrateCommand != null) CalibrateCommand.RaiseCanExecuteChanged();
            if (MultiplyCommand != null) MultiplyCommand.RaiseCanExecuteChanged();
            if (DirectMultiplyCommand != null) DirectMultiplyCommand.RaiseCanExecuteChanged();
            if (ConvertByDimensionCommand != null) ConvertByDimensionCommand.RaiseCanExecuteChanged();
            if (GenerateDeliveryCommand != null) GenerateDeliveryCommand.RaiseCanExecuteChanged();
            if (GenerateProportionCommand != null) GenerateProportionCommand.RaiseCanExecuteChanged();
            if (WorkOnlyCommand != null) WorkOnlyCommand.RaiseCanExecuteChanged();
            if (GenerateDisassembleCommand != null) GenerateDisassembleCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Re-queries every command guard. The null checks let this run from the SelectedRows
        /// setter or from events even before the Init methods have created each command.
        /// </summary>
        void RaiseAllCommandsCanExecute()
        {
            if (CopyRowCommand != null) CopyRowCommand.RaiseCanExecuteChanged();
            if (CopyAnalysisCommand != null) CopyAnalysisCommand.RaiseCanExecuteChanged();
            if (CopyResourceCommand != null) CopyResourceCommand.RaiseCanExecuteChanged();

            if (UniveralPasteCommand != null) UniveralPasteCommand.RaiseCanExecuteChanged();
            if (CopyResourceCommand != null) ResourcePasteCommand.RaiseCanExecuteChanged();
            if (AnalysisPasteCommand != null) AnalysisPasteCommand.RaiseCanExecuteChanged();
            if (PasteRowsFromExcelCommand != null) PasteRowsFromExcelCommand.RaiseCanExecuteChanged();

            if (CutRowCommand != null) CutRowCommand.RaiseCanExecuteChanged();
            if (CutAnalysisCommand != null) CutAnalysisCommand.RaiseCanExecuteChanged();

            if (CopyAllTableToExcelCommand != null) CopyAllTableToExcelCommand.RaiseCanExecuteChanged();
            if (CopyRowToExcelCommand != null) CopyRowToExcelCommand.RaiseCanExecuteChanged();
            if (CopyAllAnalysisToExcelCommand != null) CopyAllAnalysisToExcelCommand.RaiseCanExecuteChanged();
            if (CopyAnalysisToExcelCommand != null) CopyAnalysisToExcelCommand.RaiseCanExecuteChanged();

            if (AddGroupCommand != null) AddGroupCommand.RaiseCanExecuteChanged();
            if (GroupToCloneCommand != null) GroupToCloneCommand.RaiseCanExecuteChanged();
            if (AddGroupOnTopCommand != null) AddGroupOnTopCommand.RaiseCanExecuteChanged();
            if (AddRowCommand != null) AddRowCommand.RaiseCanExecuteChanged();
            if (AddRowOnTopCommand != null) AddRowOnTopCommand.RaiseCanExecuteChanged();
            if (AddFlatRowCommand != null) AddFlatRowCommand.RaiseCanExecuteChanged();
            if (AddEmptyRowCommand != null) AddEmptyRowCommand.RaiseCanExecuteChanged();
            if (DeleteCommand != null) DeleteCommand.RaiseCanExecuteChanged();
            if (DeleteAnalysisCommand != null) DeleteAnalysisCommand.RaiseCanExecuteChanged();

            if (ChangeCharCaseCommand != null) ChangeCharCaseCommand.RaiseCanExecuteChanged();
            if (ChangeCharCaseForAllRowsCommand != null) ChangeCharCaseForAllRowsCommand.RaiseCanExecuteChanged();
            if (ChangeCharCaseForAllResourcesCommand != null) ChangeCharCaseForAllResourcesCommand.RaiseCanExecuteChanged();

            if (SearchCommand != null) SearchCommand.RaiseCanExecuteChanged();
            if (ReplaceCommand != null) ReplaceCommand.RaiseCanExecuteChanged();

            if (MoveUpCommand != null) MoveUpCommand.RaiseCanExecuteChanged();
            if (MoveDownCommand != null) MoveDownCommand.RaiseCanExecuteChanged();

            if (CalibrateCommand != null) CalibrateCommand.RaiseCanExecuteChanged();
            if (MultiplyCommand != null) MultiplyCommand.RaiseCanExecuteChanged();
            if (DirectMultiplyCommand != null) DirectMultiplyCommand.RaiseCanExecuteChanged();
            if (ConvertByDimensionCommand != null) ConvertByDimensionCommand.RaiseCanExecuteChanged();
            if (GenerateDeliveryCommand != null) GenerateDeliveryCommand.RaiseCanExecuteChanged();
            if (GenerateProportionCommand != null) GenerateProportionCommand.RaiseCanExecuteChanged();
            if (WorkOnlyCommand != null) WorkOnlyCommand.RaiseCanExecuteChanged();
            if (GenerateDisassembleCommand != null) GenerateDisassembleCommand.RaiseCanExecuteChanged();

        }

        #endregion

        /// <summary>
        /// Raises change notifications for the tooltip properties by name. The names are plain
        /// strings, so renaming a bound tooltip property means updating this list too.
        /// </summary>
        void RaiseTooltips()
        {
            OnPropertysChanged(new string[]
            {
                //Tooltips
                "UniversalPasteButtonTooltip",
                "UniversalPasteMenuItemTooltip",
                "PasteAnalysisMenuItemTooltip",
                "PasteFromExcelMenuItemTooltip",
                "CopyButtonTooltip",
                "CopyMenuItemTooltip",
                "CopyAnalysisMenuItemTooltip",
                "CopyResourceMenuItemTooltip",
                "CopySelectedRowsToExeclMenuItemTooltip",
                "CopyTableToExeclMenuItemTooltip",
                "CopySelectedAnalysisMenuItemTooltip",
                "CopyAllAnalysisMenuItemTooltip"
            });
        }
    }
}
