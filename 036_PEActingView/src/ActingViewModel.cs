/*
 * Backs the Acts ribbon tab and its grids. It exposes the acts and the selected act stored in the
 * estimating model's acting data, switches between a single-act view and an overview grid with one
 * quantity column per act, and runs the commands that create and delete acts and rows. Every edit
 * ends in OnActingChanged, which recalculates the acting data, moves the selection off a deleted
 * act, flags the model as changed, records an undo step and, in overview mode, rebuilds the
 * overview. Rows taken from the estimate are placed under copies of their estimate branches, in
 * estimate order, and missing branches are created along the way. Edits to an act's number or date
 * reach OnActingChanged through PropertyChanged handlers that SubscribeToActs and
 * CreateAndSelectAct attach.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using PECommon.Services;
using PECore;
using PEDimesionService;
using PEModel;
using PEReports;
using PETheme.Controls;

namespace PEActingView
{
    /// <summary>
    /// ViewModel на модула Актове. Управлява един или повече актове (EstimatingModel.Acting);
    /// актовете се избират от падащо меню.
    /// </summary>
    public class ActingViewModel : ViewModelBase
    {
        private EstimatingModel _estimatingModel;
        /// <summary>
        /// Starts true, so the module opens on the overview of all acts.
        /// </summary>
        private bool _isOverviewMode = true;
        private ActRowModel _selectedActRow;
        private readonly DimensionService _dimensionService;

        public EstimatingModel EstimatingModel
        {
            get => _estimatingModel;
            set => SetProperty(ref _estimatingModel, value);
        }

        // ---------------- Актове ----------------

        /// <summary>Актовете и избраният акт се пазят в EstimatingModel.</summary>
        public ActingModel Acting => _estimatingModel.Acting;
        /// <summary>
        /// Read through Acting on every access, so after Acting is replaced these follow the new
        /// object once the Acting notification is raised.
        /// </summary>
        public ObservableCollection<ActModel> Acts => Acting.Acts;

        public ActModel SelectedAct
        {
            get => Acting.SelectedAct;
            // SelectedActRows and HasSelectedAct are computed from the selection, so they are
            // re-notified here together with the commands' enabled state.
            set
            {
                Acting.SelectedAct = value;
                OnPropertysChanged(nameof(SelectedAct), nameof(HasSelectedAct), nameof(SelectedActRows));
                RaiseAllCommands();
            }
        }

        /// <summary>Редовете на избрания акт; null, когато няма избран акт.</summary>
        public ObservableCollection<ActRowModel> SelectedActRows =>
            SelectedAct == null ? null : SelectedAct.Rows;

        public bool HasSelectedAct => SelectedAct != null;

        public ActRowModel SelectedActRow
        {
            get => _selectedActRow;
            // Every ancestor branch is expanded so the selected row is visible in the tree; a null
            // value expands nothing.
            set
            {
                SetProperty(ref _selectedActRow, value);
                for (var parent = value?.Parent; parent != null; parent = parent.Parent)
                    parent.IsExpanded = true;
                RaiseAllCommands();
            }
        }

        // ---------------- Сумарен изглед ----------------

        /// <summary>Редовете на сумарния изглед с колони за всеки акт.</summary>
        public ObservableCollection<ActingOverviewLine> OverviewRows { get; private set; }
        /// <summary>Актовете в реда на колоните на OverviewRows.</summary>
        public IList<ActModel> OverviewActs { get; private set; }

        /// <summary>
        /// Raised at the end of every BuildOverview, after OverviewActs and OverviewRows have been
        /// replaced, so listeners can rebuild anything that depends on the set of acts.
        /// </summary>
        public event Action OverviewChanged;

        public bool IsOverviewMode
        {
            get => _isOverviewMode;
            // In single-act mode, OnActingChanged and Refresh do not rebuild the overview, so the
            // rebuild on entering overview mode is what brings it up to date.
            set => SetProperty(ref _isOverviewMode, value, () =>
            {
                // Сумарният изглед се обновява при преминаване към него.
                if (value)
                    BuildOverview();
                OnPropertysChanged(nameof(IsSingleActMode), nameof(ViewTitle), nameof(ViewIcon));
            });
        }

        /// <summary>Изпълнено по договора -> кумулативната стойност на последния акт.</summary>
        public double? OverallExecutedValue
        {
            get
            {
                // With no acts, the executed value is 0.
                var lastAct = ActingCalculator.GetOrderedActs(Acting).LastOrDefault();
                return lastAct == null ? 0 : lastAct.CumulativeValue;
            }
        }

        /// <summary>Неизпълнено по договора -> договорна стойност минус кумулативна към последния акт.</summary>
        public double? OverallRemainingValue
        {
            get
            {
                var lastAct = ActingCalculator.GetOrderedActs(Acting).LastOrDefault();
                // With no acts, the whole contract value of the estimate counts as remaining.
                return lastAct == null ? ActingCalculator.ContractValue(EstimatingModel) : lastAct.RemainingContractValue;
            }
        }

        public bool IsSingleActMode => !_isOverviewMode;
        public string ViewTitle => _isOverviewMode ? "Всички актове" : "Акт";
        public string ViewIcon => _isOverviewMode ? "table_view" : "fact_check";

        public HomeCommand<string> SwitchSubProgramCommand { get; set; }
        /// <summary>"act" превключва към единичен акт, всяка друга стойност -> към сумарния изглед.</summary>
        public HomeCommand<string> SelectViewCommand { get; set; }

        /// <summary>Изтрива подадения акт.</summary>
        public HomeCommand<ActModel> DeleteGivenActCommand { get; set; }

        // ---------------- Актове ----------------

        public HomeCommand NewActCommand { get; set; }
        public HomeCommand DeleteActCommand { get; set; }
        public HomeCommand AddRowFromEstimatingCommand { get; set; }
        public HomeCommand AddCustomRowCommand { get; set; }
        public HomeCommand DeleteActRowCommand { get; set; }

        public HomeCommand RunWorkReportCommand { get; set; }
        public HomeCommand RunMaterialsReportCommand { get; set; }
        public HomeCommand RunMechanizationReportCommand { get; set; }
        public HomeCommand RunOtherReportCommand { get; set; }

        /// <param name="estimatingModel">Текущият model EstimatingModel.</param>
        /// <param name="dimensionService">Service за dimensioning.</param>

        public ActingViewModel(EstimatingModel estimatingModel, DimensionService dimensionService)
        {
            EstimatingModel = estimatingModel;
            EstimatingModel.PropertyChanged += OnEstimatingModelPropertyChanged;
            _dimensionService = dimensionService;

            OverviewRows = new ObservableCollection<ActingOverviewLine>();
            OverviewActs = new List<ActModel>();

            // Any parameter other than "act", including null, selects overview mode.
            SelectViewCommand = new HomeCommand<string>(view => IsOverviewMode = view != "act");
            DeleteGivenActCommand = new HomeCommand<ActModel>(DeleteGivenActExecute);
            NewActCommand = new HomeCommand(NewActExecute);
            DeleteActCommand = new HomeCommand(DeleteActExecute, HasSelectedActCanExecute);
            AddRowFromEstimatingCommand = new HomeCommand(AddRowFromEstimatingExecute);
            AddCustomRowCommand = new HomeCommand(AddCustomRowExecute);
            DeleteActRowCommand = new HomeCommand(DeleteActRowExecute, DeleteActRowCanExecute);

            RunWorkReportCommand = new HomeCommand(RunWorkReportExecute);
            RunMaterialsReportCommand = new HomeCommand(RunMaterialsReportExecute);
            RunMechanizationReportCommand = new HomeCommand(RunMechanizationReportExecute);
            RunOtherReportCommand = new HomeCommand(RunOtherReportExecute);

            // This order matters. The commands must exist before SelectedAct is set, because its
            // setter calls RaiseAllCommands. OverviewRows must exist before BuildOverview fills
            // it.
            SubscribeToActs();
            SelectedAct = Acts.FirstOrDefault();
            BuildOverview();
        }

        /// <summary>
        /// Only the overview is rebuilt, because the single-act grid binds directly to the act's
        /// rows.
        /// </summary>
        public void Refresh()
        {
            if (IsOverviewMode)
                BuildOverview();
        }

        /// <summary>При смяна на Acting се абонира за новите актове и избира първия.</summary>
        private void OnEstimatingModelPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            // When the whole Acting object is replaced, dependent properties are re-notified,
            // handlers are attached to the new acts and the first act is selected.
            if (eventArgs.PropertyName == nameof(EstimatingModel.Acting))
            {
                OnPropertysChanged(nameof(Acting), nameof(Acts));
                SubscribeToActs();
                SelectedAct = Acts.FirstOrDefault();
                if (IsOverviewMode)
                    BuildOverview();
            }
        }

        private void SubscribeToActs()
        {
            foreach (var act in Acts)
            {
                // Removing the handler before adding it means repeated calls leave exactly one
                // handler per act, so one edit never triggers OnActingChanged twice.
                act.PropertyChanged -= OnActPropertyChanged;
                act.PropertyChanged += OnActPropertyChanged;
            }
        }

        /// <summary>Промяна на номер или дата на акт се отразява като промяна в модела.</summary>
        private void OnActPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            // Only number and date edits, such as those from the ribbon's number box and date
            // picker, count as model changes. Any other act property change is ignored.
            if (eventArgs.PropertyName == nameof(ActModel.Number) || eventArgs.PropertyName == nameof(ActModel.Date))
                OnActingChanged();
        }

        private void NewActExecute()
        {
            CreateAndSelectAct();
            OnActingChanged();
        }

        private ActModel CreateAndSelectAct()
        {
            // The new act gets the number from GetNextActNumber. The caller is responsible for
            // calling OnActingChanged.
            var act = ActingFactory.CreateAct(Acting, ActingCalculator.GetNextActNumber(Acting));
            Acting.Acts.Add(act);
            act.PropertyChanged += OnActPropertyChanged;
            SelectedAct = act;
            return act;
        }

        private void DeleteActExecute()
        {
            // Deletion happens only inside the confirmation callback. A null DialogResult, such as
            // when the dialog is closed, counts as a refusal.
            DialogService.Confirm("Внимание !", $"Желаете ли акт № {SelectedAct.Number} да бъде изтрит?", (windowSender, args) =>
            {
                if (!(args.DialogResult ?? false)) return;

                Acting.Acts.Remove(SelectedAct);
                // The selection moves to the last remaining act, or to null when none is left.
                SelectedAct = Acts.LastOrDefault();
                OnActingChanged();
            }, 400);
        }

        /// <summary>Изтрива подадения акт след потвърждение.</summary>
        private void DeleteGivenActExecute(ActModel act)
        {
            if (act == null) return;
            // The callback captures the act passed in, so the act that was clicked is the one
            // deleted, whatever is selected at that moment.
            DialogService.Confirm("Внимание !", $"Желаете ли акт № {act.Number} да бъде изтрит?", (windowSender, args) =>
            {
                if (!(args.DialogResult ?? false)) return;

                Acting.Acts.Remove(act);
                // The selection changes only when the deleted act was the selected one or nothing
                // was selected; otherwise the current selection stays.
                if (SelectedAct == act || SelectedAct == null)
                    SelectedAct = Acts.LastOrDefault();
                OnActingChanged();
            }, 400);
        }

        // ---------------- Редове ----------------

        /// <summary>Позиция от сметката -> добавя избраните редове, които не са в текущия акт; липсващите клонове се вмъкват автоматично.</summary>
        private void AddRowFromEstimatingExecute()
        {
            var hasPositions = false;
            // Scans the whole estimate for at least one RowModel or FlatRowModel before opening
            // the selector.
            EstimatingIteratorHelper.Iterate(EstimatingModel, (RowBase row) =>
            {
                if (row is RowModel || row is FlatRowModel)
                    hasPositions = true;
            });
            if (!hasPositions)
            {
                DialogService.Alert("В сметката няма позиции, които да бъдат добавени към акт.", "Нов ред", 400);
                return;
            }

            // Holds the GUIDs of leaf rows already in the selected act, so the selector can
            // exclude them. With no act selected, the set stays empty.
            var inAct = new HashSet<string>();
            SelectedAct?.IterateRows(row =>
            {
                if (!row.IsBranch && row.RowGuid != null)
                    inAct.Add(row.RowGuid);
            });
            var selector = new SelectEstimateRowView(EstimatingModel.Rows, inAct);
            selector.ShowDialog();
            // Returns when DialogResult is false or null, because the negated nullable then yields
            // true or null, and null becomes true. It also returns when nothing was picked.
            if ((!selector.DialogResult ?? true) || selector.SelectedRows.Count == 0)
                return;

            // The act is created only after the user confirms a selection, so cancelling never
            // leaves behind an empty new act.
            if (SelectedAct == null)
                CreateAndSelectAct();

            ActRowModel lastAdded = null;
            foreach (var estimateRow in selector.SelectedRows)
            {
                // Rows already in the act are skipped, so the act never holds the same estimate
                // row twice.
                if (SelectedAct.FindRow(estimateRow.Guid) != null)
                    continue;

                var actRow = ActingFactory.CreateRowFromEstimating(estimateRow);
                InsertUnderBranches(SelectedAct, actRow, estimateRow);
                lastAdded = actRow;
            }
            // If every picked row was already present, nothing is marked as changed.
            if (lastAdded == null)
                return;

            SelectedActRow = lastAdded;
            OnActingChanged();
        }

        /// <summary>Задава количеството на ред за даден акт от сумарния изглед.</summary>
        public void SetOverviewQuantity(ActingOverviewLine line, int actIndex, double? quantity)
        {
            // An out-of-range act index, or a line that refuses edits for that act, is ignored
            // silently.
            if (line == null || OverviewActs == null || actIndex < 0 || actIndex >= OverviewActs.Count)
                return;
            if (!line.CanEditActQuantity(actIndex))
                return;

            var act = OverviewActs[actIndex];
            var actRow = act.FindRow(line.RowGuid);
            // Null or a magnitude below 1e-7 counts as clearing; for example, 0.00000005 clears
            // the row.
            var clear = !quantity.HasValue || Math.Abs(quantity.Value) < 1e-7;
            if (actRow == null)
            {
                // A line without an EstimateRow cannot create a new act row, so an entered
                // quantity for it is dropped.
                if (clear || line.EstimateRow == null)
                    return; // при нулево количество не се създава празен ред
                actRow = ActingFactory.CreateRowFromEstimating(line.EstimateRow);
                InsertUnderBranches(act, actRow, line.EstimateRow);
            }

            // Clearing removes an estimate row together with any branches it leaves empty. A
            // custom row stays in the act with quantity 0.
            if (clear && !actRow.IsCustom)
                RemoveRow(act, actRow); // сметков ред с нулево количество излиза от акта
            else
            {
                // An unchanged value returns before OnActingChanged, so no undo step is recorded
                // and the model is not marked as changed.
                if (actRow.CurrentQuantity == (clear ? 0d : quantity))
                    return;
                actRow.CurrentQuantity = clear ? 0d : quantity;
            }
            OnActingChanged();
        }

        /// <summary>Вмъква реда под клоновете му от сметката, като създава липсващите клонове в реда на сметката.</summary>
        private void InsertUnderBranches(ActModel act, ActRowModel actRow, RowBase estimateRow)
        {
            var ancestors = new List<RowBase>();
            // Fills ancestors with the chain of branches from the outermost one down to the row's
            // parent. If the row is not found, the list stays empty and the row goes to the act's
            // top level.
            FindEstimatingAncestors(EstimatingModel.Rows, estimateRow, ancestors);
            var order = EstimateOrder();

            var parentRows = act.Rows;
            ActRowModel parentRow = null;
            foreach (var branch in ancestors)
            {
                // At each level, an existing branch is matched by GUID and reused, so rows from
                // the same estimate branch share one act branch.
                var branchRow = parentRows.FirstOrDefault(r => r.IsBranch && r.RowGuid == branch.Guid);
                if (branchRow == null)
                {
                    branchRow = ActingFactory.CreateBranchRow(branch);
                    branchRow.Parent = parentRow;
                    InsertInEstimateOrder(parentRows, branchRow, order);
                }
                // Branches that already exist are expanded too, so the new row is visible.
                branchRow.IsExpanded = true;
                parentRow = branchRow;
                parentRows = branchRow.Items;
            }
            actRow.Parent = parentRow;
            InsertInEstimateOrder(parentRows, actRow, order);
        }

        private Dictionary<string, int> EstimateOrder()
        {
            // Maps each GUID to its position in a full iteration of the estimate. When a GUID
            // repeats, its first position is kept.
            var order = new Dictionary<string, int>();
            var index = 0;
            EstimatingIteratorHelper.Iterate(EstimatingModel, (RowBase row) =>
            {
                if (row.Guid != null && !order.ContainsKey(row.Guid))
                    order[row.Guid] = index++;
            });
            return order;
        }

        private static void InsertInEstimateOrder(ObservableCollection<ActRowModel> rows, ActRowModel row, Dictionary<string, int> order)
        {
            // A row without a GUID, or whose GUID is not in the estimate, is appended at the end.
            if (row.RowGuid == null || !order.TryGetValue(row.RowGuid, out var rowOrder))
            {
                rows.Add(row);
                return;
            }
            for (var i = 0; i < rows.Count; i++)
            {
                // Inserts before the first row that has no known position or comes later in the
                // estimate. For example, with positions [2, 5, 9], a row at position 7 goes to
                // index 2, just before 9.
                if (rows[i].RowGuid == null || !order.TryGetValue(rows[i].RowGuid, out var order2) || order2 > rowOrder)
                {
                    rows.Insert(i, row);
                    return;
                }
            }
            rows.Add(row);
        }

        /// <summary>
        /// Depth-first search with backtracking. Only CloneModel rows that have Items count as
        /// branches, and the target is matched by reference. A branch is popped from ancestors when
        /// its subtree does not contain the target, so on success the list holds exactly the path.
        /// </summary>
        private static bool FindEstimatingAncestors(IEnumerable<RowBase> rows, RowBase target, List<RowBase> ancestors)
        {
            foreach (var row in rows)
            {
                if (ReferenceEquals(row, target))
                    return true;
                if (row is CloneModel && row.Items != null)
                {
                    ancestors.Add(row);
                    if (FindEstimatingAncestors(row.Items, target, ancestors))
                        return true;
                    ancestors.RemoveAt(ancestors.Count - 1);
                }
            }
            return false;
        }

        private void AddCustomRowExecute()
        {
            if (SelectedAct == null)
                CreateAndSelectAct();

            var row = ActingFactory.CreateCustomRow();
            // A custom row is added at the act's top level, never under a branch.
            SelectedAct.Rows.Add(row);
            SelectedActRow = row;
            OnActingChanged();
        }

        private void DeleteActRowExecute()
        {
            // The command is enabled only for a selected non-branch row, so a branch is never
            // removed directly here.
            RemoveRow(SelectedAct, SelectedActRow);
            SelectedActRow = null;
            OnActingChanged();
        }

        /// <summary>
        /// Removes the row from its parent's Items, or from act.Rows when it sits at the top level.
        /// Then, walking upward, it removes each branch left without leaf rows and stops at the
        /// first branch that still has one. For example, removing the only row of a sub-branch also
        /// removes that sub-branch, and its parent too if the parent is then empty.
        /// </summary>
        private static void RemoveRow(ActModel act, ActRowModel row)
        {
            (row.Parent?.Items ?? act.Rows).Remove(row);
            for (var branch = row.Parent; branch != null; branch = branch.Parent)
            {
                if (ActingFactory.HasLeafRows(branch))
                    break;
                (branch.Parent?.Items ?? act.Rows).Remove(branch);
            }
        }

        private bool HasSelectedActCanExecute() => HasSelectedAct;
        private bool DeleteActRowCanExecute() => HasSelectedAct && SelectedActRow != null && !SelectedActRow.IsBranch;

        // ---------------- Справки ----------------

        private void RunWorkReportExecute() => RunResourceReport(ResourceType.Work, "Справка Труд — актувано");
        private void RunMaterialsReportExecute() => RunResourceReport(ResourceType.Material, "Справка Материали — актувано");
        private void RunMechanizationReportExecute() => RunResourceReport(ResourceType.Mechanization, "Справка Механизация — актувано");
        private void RunOtherReportExecute() => RunResourceReport(ResourceType.Other, "Справка Услуги — актувано");

        private void RunResourceReport(ResourceType resourceType, string header)
        {
            TryExecute.ThisCode(() =>
            {
                // If a window with this header is already open, it is activated instead of opening
                // a second report.
                if (PECommon.Services.OpenWindowsService.ActivateByHeader(header))
                    return;
                // The executed quantities are passed as a function rather than as a precomputed
                // value, and are read from the current EstimatingModel.Acting.
                UniversalResourceReportView.Run(EstimatingModel, resourceType, _dimensionService, header,
                    () => ActingResourceReportCalculator.GetExecutedQuantities(EstimatingModel.Acting));
            }, "RunResourceReport");
        }

        /// <summary>Обновява актовете и маркира модела като променен.</summary>
        public void OnActingChanged()
        {
            // The recalculation runs first, so the selection check, the notifications and the
            // overview all see the updated acts.
            Acting.DeepUpdate(EstimatingModel);
            // Изтрит акт не остава избран.
            if (SelectedAct != null && !Acts.Contains(SelectedAct))
                SelectedAct = Acts.LastOrDefault();

            // Every act and row edit ends here, so these two calls are what mark the document as
            // changed and make the edit undoable.
            EstimatingModel.IsModelChanged = true;
            UndoRedoExtension.AddChange();

            OnPropertysChanged(nameof(Acts), nameof(SelectedAct), nameof(HasSelectedAct), nameof(SelectedActRows));
            if (IsOverviewMode)
                BuildOverview();
        }

        public void BuildOverview()
        {
            // The overview is rebuilt from scratch. OverviewRows is cleared and refilled rather
            // than replaced, so bindings to that collection instance keep working, while
            // OverviewActs is a new list each time.
            var overview = ActingOverviewCalculator.Build(EstimatingModel, Acting);
            OverviewActs = overview.Acts;
            OverviewRows.Clear();
            foreach (var line in overview.Lines)
                OverviewRows.Add(line);

            OnPropertysChanged(nameof(OverallExecutedValue), nameof(OverallRemainingValue));
            OverviewChanged?.Invoke();
        }

        private void RaiseAllCommands()
        {
            // DeleteActCommand and DeleteActRowCommand depend on the selection, so their enabled
            // state is re-queried whenever the act or row selection changes.
            DeleteActCommand.RaiseCanExecuteChanged();
            AddCustomRowCommand.RaiseCanExecuteChanged();
            DeleteActRowCommand.RaiseCanExecuteChanged();
        }
    }
}
