/*
 * Drives the schedule screen from one SchedulingModel supplied by an IScheduleHost, which either
 * wraps an estimate or stands alone, and holds the current view mode, time scale, financial
 * period, column set and all ribbon and context-menu commands. Most edits change the activity tree
 * directly and then go through OnSchedulingChanged. That method recalculates the model,
 * re-subscribes to expand changes, restores the selection by Guid, notifies the host and raises
 * ScheduleChanged so the view redraws. Host events swap or refresh the model from outside.
 * Structure commands act only on custom rows, reduced to the topmost selected ones, and the
 * clipboard is static and shared by every instance.
 */
using PECore;
using PEModel;
using PESchedulingView;
using PECommon.Services;
using PETheme.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace PESchedulingView
{
    /// <summary>
    /// View-model на Gantt схемата. Работи върху календарния график на обекта
    /// (към сметка или самостоятелен).
    /// </summary>
    public class SchedulingViewModel : ViewModelBase
    {
        /// <summary>
        /// Source of both the schedule and the optional estimate; its events are subscribed in the
        /// constructor, and it is told of every edit through NotifyChanged.
        /// </summary>
        private readonly IScheduleHost _host;
        /// <summary>
        /// Guid of the last selection, written by the SelectedActivity setter; OnSchedulingReplaced
        /// uses it to find the same row in a new SchedulingModel, where the old row object no
        /// longer exists.
        /// </summary>
        private string _lastSelectedGuid;
        /// <summary>
        /// Multi-selection pushed in by the table; TargetActivities uses it only when it holds more
        /// than one row.
        /// </summary>
        private IList<ScheduleActivityModel> _selectedActivities;
        private bool _isGanttChartVisible = true;
        /// <summary>
        /// Active view: 0 Gantt, 1 network, 2 workforce, 3 machine schedule, 4 machine diagrams, 5
        /// material diagrams, 6 financial, 7 execution progress, 8 acting progress; exactly one
        /// IsXxxMode property reads true at a time.
        /// </summary>
        private int _viewMode;
        private GanttTimeScaleType _timeScale;
        private PEModel.FinancialPeriodType _financialPeriod = PEModel.FinancialPeriodType.Month;
        /// <summary>
        /// Static, so rows copied in one view-model can be pasted into any other instance; null
        /// until the first Copy or Cut.
        /// </summary>
        private static List<ScheduleActivityModel> _clipboardItems;

        public IScheduleHost Host
        {
            get { return _host; }
        }

        public EstimatingModel EstimatingModel { get { return _host.Estimate; } }
        /// <summary>
        /// Decides all estimate-bound behaviour in this class: visible columns, allowed sub-views,
        /// acting progress, delete wording and placeholder names.
        /// </summary>
        public bool IsEstimateSchedule { get { return _host.Estimate != null; } }
        public SchedulingModel Scheduling { get { return _host.Scheduling; } }
        /// <summary>
        /// Top level of the activity tree only; nested rows live in each branch's Items.
        /// </summary>
        public ObservableCollection<ScheduleActivityModel> Activities { get { return Scheduling.Activities; } }

        /// <summary>
        /// The selection is stored in the SchedulingModel itself, so a model swap by the host drops
        /// it until OnSchedulingReplaced looks it up again.
        /// </summary>
        public ScheduleActivityModel SelectedActivity
        {
            get { return Scheduling.SelectedActivity; }
            set
            {
                Scheduling.SelectedActivity = value;
                _lastSelectedGuid = value == null ? null : value.Guid;
                // Every command's CanExecute may depend on the selection, hence the full re-query.
                OnPropertysChanged(nameof(SelectedActivity), nameof(HasSelectedActivity));
                RaiseAllCommands();
            }
        }

        public bool HasSelectedActivity { get { return SelectedActivity != null; } }

        /// <summary>Всички избрани дейности — подава ги таблицата.</summary>
        public IList<ScheduleActivityModel> SelectedActivities
        {
            get { return _selectedActivities; }
            // Copy, Cut, Move, Delete and Join read the multi-selection, so their states are
            // re-evaluated on every assignment.
            set
            {
                _selectedActivities = value;
                OnPropertysChanged(nameof(SelectedActivities));
                RaiseAllCommands();
            }
        }

        public bool IsGanttMode { get { return _viewMode == 0; } set { SetViewMode(0, value); } }
        public bool IsNetworkMode { get { return _viewMode == 1; } set { SetViewMode(1, value); } }
        public bool IsWorkforceMode { get { return _viewMode == 2; } set { SetViewMode(2, value); } }
        public bool IsMachineScheduleMode { get { return _viewMode == 3; } set { SetViewMode(3, value); } }
        public bool IsMachineDiagramsMode { get { return _viewMode == 4; } set { SetViewMode(4, value); } }
        public bool IsMaterialDiagramsMode { get { return _viewMode == 5; } set { SetViewMode(5, value); } }
        public bool IsFinancialMode { get { return _viewMode == 6; } set { SetViewMode(6, value); } }
        public bool IsExecutionProgressMode { get { return _viewMode == 7; } set { SetViewMode(7, value); } }
        public bool IsActingProgressMode { get { return _viewMode == 8; } set { SetViewMode(8, value); } }

        /// <summary>
        /// Both progress views are drawn on the Gantt layout, so IsGanttLayout includes modes 7 and
        /// 8.
        /// </summary>
        public bool IsProgressMode { get { return _viewMode == 7 || _viewMode == 8; } }
        public bool IsGanttLayout { get { return _viewMode == 0 || IsProgressMode; } }

        /// <summary>
        /// Backs the nine mode setters as a radio group. Checking a mode other than the active one
        /// switches to it and redraws. Unchecking the active mode keeps it active and only
        /// re-raises the mode properties, so a bound toggle reads true again. Unchecking an
        /// inactive mode or re-checking the active one does nothing.
        /// </summary>
        private void SetViewMode(int mode, bool isChecked)
        {
            if (!isChecked && _viewMode == mode)
            {
                RaiseViewModes();
                return;
            }
            if (isChecked && _viewMode != mode)
            {
                _viewMode = mode;
                RaiseViewModes();
                RaiseScheduleChanged();
            }
        }

        /// <summary>
        /// All flags are raised together because one change of _viewMode flips two mode flags and
        /// may flip IsProgressMode and IsGanttLayout as well.
        /// </summary>
        private void RaiseViewModes()
        {
            OnPropertysChanged(nameof(IsGanttMode), nameof(IsNetworkMode), nameof(IsWorkforceMode),
                nameof(IsMachineScheduleMode), nameof(IsMachineDiagramsMode), nameof(IsMaterialDiagramsMode),
                nameof(IsFinancialMode), nameof(IsExecutionProgressMode), nameof(IsActingProgressMode),
                nameof(IsProgressMode), nameof(IsGanttLayout));
        }

        public bool IsGanttChartVisible
        {
            get { return _isGanttChartVisible; }
            // Only toggles the chart pane; no ScheduleChanged is raised.
            set { SetProperty(ref _isGanttChartVisible, value); }
        }

        /// <summary>Scale на времевите заглавия (Gantt и диаграмите по графика).</summary>
        public GanttTimeScaleType TimeScale
        {
            get { return _timeScale; }
            // A redraw follows only when SetProperty reports a real change.
            set { if (SetProperty(ref _timeScale, value)) { RaiseScheduleChanged(); } }
        }

        /// <summary>Периодизация на финансовия работен лист.</summary>
        public PEModel.FinancialPeriodType FinancialPeriod
        {
            get { return _financialPeriod; }
            set { if (SetProperty(ref _financialPeriod, value)) { RaiseScheduleChanged(); } }
        }

        public List<FinancialPeriodOption> FinancialPeriodOptions { get; private set; }

        /// <summary>
        /// Raised after anything that needs a redraw: data, view mode, time scale, financial period
        /// or branch expansion; handlers run synchronously inside the raising call.
        /// </summary>
        public event Action ScheduleChanged;
        public List<DurationSourceOption> DurationSourceOptions { get; private set; }
        public List<TimeScaleOption> TimeScaleOptions { get; private set; }
        public List<ColumnOption> ColumnOptions { get; private set; }

        public HomeCommand<string> SwitchSubProgramCommand { get; set; }
        public HomeCommand OpenProjectSettingsCommand { get; set; }
        public HomeCommand<string> SelectSubViewCommand { get; set; }
        public HomeCommand<int?> CollapseToLevelCommand { get; set; }
        public HomeCommand ExpandAllCommand { get; set; }
        public HomeCommand AddCustomActivityCommand { get; set; }
        public HomeCommand AddCustomActivityTopLevelCommand { get; set; }
        public HomeCommand AddMilestoneCommand { get; set; }
        public HomeCommand SplitModeCommand { get; set; }
        public HomeCommand JoinSplitsCommand { get; set; }

        #region Св. Прекъсване

        /// <summary>
        /// Set by SplitModeCommand and cleared by SplitActivity whether or not the split succeeds.
        /// </summary>
        private bool _isSplitMode;

        /// <summary>Режим „Св. Прекъсване“.</summary>
        public bool IsSplitMode
        {
            get { return _isSplitMode; }
            set { _isSplitMode = value; OnPropertysChanged(nameof(IsSplitMode)); }
        }

        #endregion

        public HomeCommand AddCustomBranchCommand { get; set; }
        public HomeCommand AddCustomBranchLastCommand { get; set; }
        public HomeCommand MoveUpCommand { get; set; }
        public HomeCommand MoveDownCommand { get; set; }
        public HomeCommand CopyCommand { get; set; }
        public HomeCommand CutCommand { get; set; }
        public HomeCommand PasteCommand { get; set; }
        public HomeCommand DeleteActivityCommand { get; set; }
        public HomeCommand<string> ApplyTablePresetCommand { get; set; }

        /// <summary>Заявка за прилагане на пресет на колоните в таблицата.</summary>
        public event Action<string> TablePresetRequested;

        public HomeCommand EditActivityCommand { get; set; }

        /// <summary>Заявка за редактиране на избраната дейност.</summary>
        public event Action EditActivityRequested;
        public HomeCommand OpenPrintPreviewCommand { get; set; }

        /// <summary>Заявка за преглед преди печат.</summary>
        public event Action PrintPreviewRequested;
        public HomeCommand LinkSequentiallyCommand { get; set; }
        public HomeCommand ClearPredecessorsCommand { get; set; }
        public HomeCommand ProgressAsScheduledCommand { get; set; }
        public HomeCommand ProgressFromActsCommand { get; set; }
        public HomeCommand ResetProgressCommand { get; set; }

        /// <summary>
        /// Convenience constructor for a schedule bound to an estimate; wraps it in an
        /// EstimateScheduleHost.
        /// </summary>
        public SchedulingViewModel(EstimatingModel estimatingModel)
            : this(new EstimateScheduleHost(estimatingModel))
        {
        }

        /// <summary>
        /// The commands must be created before anything calls RaiseAllCommands, which the
        /// SelectedActivity setter and OnSchedulingReplaced do, because it dereferences each
        /// command property.
        /// </summary>
        public SchedulingViewModel(IScheduleHost host)
        {
            _host = host;
            _host.SchedulingReplaced += OnSchedulingReplaced;
            _host.SourceChanged += OnSourceChanged;

            // Choices for the duration-source selector; Text is the visible label.
            DurationSourceOptions = new List<DurationSourceOption>
            {
                new DurationSourceOption { Source = DurationSourceType.Proposed, Text = "Предложено (max)" },
                new DurationSourceOption { Source = DurationSourceType.Labor, Text = "По труда (Нвр)" },
                new DurationSourceOption { Source = DurationSourceType.Mechanization, Text = "По механизацията" },
                new DurationSourceOption { Source = DurationSourceType.Manual, Text = "Ръчно (дни)" }
            };

            TimeScaleOptions = new List<TimeScaleOption>
            {
                new TimeScaleOption { Scale = GanttTimeScaleType.Days, Text = "Дни" },
                new TimeScaleOption { Scale = GanttTimeScaleType.Weeks, Text = "Седмица" },
                new TimeScaleOption { Scale = GanttTimeScaleType.TenDays, Text = "Десетдневка" },
                new TimeScaleOption { Scale = GanttTimeScaleType.Months, Text = "Месец" },
                new TimeScaleOption { Scale = GanttTimeScaleType.Quarters, Text = "Тримесечие" },
                new TimeScaleOption { Scale = GanttTimeScaleType.Years, Text = "Година" }
            };

            FinancialPeriodOptions = new List<FinancialPeriodOption>
            {
                new FinancialPeriodOption { Period = PEModel.FinancialPeriodType.Week, Text = "Седмици" },
                new FinancialPeriodOption { Period = PEModel.FinancialPeriodType.TenDay, Text = "Десетдневки" },
                new FinancialPeriodOption { Period = PEModel.FinancialPeriodType.Month, Text = "Месеци" },
                new FinancialPeriodOption { Period = PEModel.FinancialPeriodType.Quarter, Text = "Тримесечия" },
                new FinancialPeriodOption { Period = PEModel.FinancialPeriodType.Year, Text = "Години" }
            };

            // Default column set; IsVisible false means the column starts hidden. UniqueName
            // values are also matched as literals in the standalone filter below, so renaming one
            // needs both places changed.
            ColumnOptions = new List<ColumnOption>
            {
                new ColumnOption { UniqueName = "Number", Header = "№" },
                new ColumnOption { UniqueName = "Code", Header = "Основание" },
                new ColumnOption { UniqueName = "EditableQuantity", Header = "К-во" },
                new ColumnOption { UniqueName = "RowDimension", Header = "м-ка" },
                new ColumnOption { UniqueName = "LaborNormDisplay", Header = "Нвр" },
                new ColumnOption { UniqueName = "LaborHoursDisplay", Header = "Ч.Ч." },
                new ColumnOption { UniqueName = "LaborManDaysDisplay", Header = "Ч.Д." },
                new ColumnOption { UniqueName = "WorkersDisplay", Header = "Хора" },
                new ColumnOption { UniqueName = "MachinesText", Header = "Машини" },
                new ColumnOption { UniqueName = "MachineNormsText", Header = "Норми мех.", IsVisible = false },
                new ColumnOption { UniqueName = "LaborDurationDisplay", Header = "Дни труд" },
                new ColumnOption { UniqueName = "MechanizationDurationDisplay", Header = "Дни мех." },
                new ColumnOption { UniqueName = "DurationSource", Header = "Основа" },
                new ColumnOption { UniqueName = "DurationDisplay", Header = "Дни" },
                new ColumnOption { UniqueName = "PredecessorsText", Header = "Предш." },
                new ColumnOption { UniqueName = "StartDayDisplay", Header = "Ден начало" },
                new ColumnOption { UniqueName = "FinishDayDisplay", Header = "Ден край" },
                new ColumnOption { UniqueName = "StartDateDisplay", Header = "Начало", IsVisible = false },
                new ColumnOption { UniqueName = "FinishDateDisplay", Header = "Край", IsVisible = false },
                new ColumnOption { UniqueName = "FloatDisplay", Header = "Пълен резерв", IsVisible = false },
                new ColumnOption { UniqueName = "FreeFloatDisplay", Header = "Частен резерв", IsVisible = false },
                new ColumnOption { UniqueName = "LateStartDayDisplay", Header = "Късно начало (ден)", IsVisible = false },
                new ColumnOption { UniqueName = "LateStartDateDisplay", Header = "Късно начало (дата)", IsVisible = false },
                new ColumnOption { UniqueName = "LateFinishDayDisplay", Header = "Късен край (ден)", IsVisible = false },
                new ColumnOption { UniqueName = "LateFinishDateDisplay", Header = "Късен край (дата)", IsVisible = false },
                new ColumnOption { UniqueName = "EditableUnitPrice", Header = "Ед. ц.", IsVisible = false },
                new ColumnOption { UniqueName = "ValueDisplay", Header = "Стойност", IsVisible = false },
                new ColumnOption { UniqueName = "PlannedPercent", Header = "План %", IsVisible = false },
                new ColumnOption { UniqueName = "ExecutedPercentDisplay", Header = "Изпълн. %", IsVisible = false },
                new ColumnOption { UniqueName = "ScheduleVariancePercent", Header = "Откл.", IsVisible = false },
                new ColumnOption { UniqueName = "DelayDays", Header = "Закъсн. (дни)", IsVisible = false },
                new ColumnOption { UniqueName = "ExecutedValue", Header = "Изпълнено", IsVisible = false },
                new ColumnOption { UniqueName = "RemainingExecutionValue", Header = "Остава", IsVisible = false },
                new ColumnOption { UniqueName = "ActedQuantity", Header = "Акт. к-во", IsVisible = false },
                new ColumnOption { UniqueName = "ActedPercent", Header = "Актув. %", IsVisible = false },
                new ColumnOption { UniqueName = "ActedValue", Header = "Актувано", IsVisible = false },
                new ColumnOption { UniqueName = "RemainingActingValue", Header = "Остава за актуване", IsVisible = false },
                new ColumnOption { UniqueName = "ExecutedNotActedValue", Header = "Изпълнено, неактувано", IsVisible = false }
            };

            if (!IsEstimateSchedule)
            {
                // Самостоятелният обект няма КСС — единичната цена и стойността се
                // показват, а колоните за актуване отпадат.
                foreach (ColumnOption option in ColumnOptions)
                {
                    if (option.UniqueName == "EditableUnitPrice" || option.UniqueName == "ValueDisplay")
                    {
                        option.IsVisible = true;
                    }
                }
                ColumnOptions.RemoveAll(option =>
                    option.UniqueName == "ActedQuantity" || option.UniqueName == "ActedPercent" || option.UniqueName == "ActedValue"
                    || option.UniqueName == "RemainingActingValue" || option.UniqueName == "ExecutedNotActedValue");
            }

            OpenProjectSettingsCommand = new HomeCommand(OpenProjectSettingsExecute);
            SelectSubViewCommand = new HomeCommand<string>(SelectSubViewExecute);
            AddCustomActivityCommand = new HomeCommand(AddCustomActivityExecute);
            AddCustomActivityTopLevelCommand = new HomeCommand(AddCustomActivityTopLevelExecute);
            AddMilestoneCommand = new HomeCommand(AddMilestoneExecute);

            // Plain toggle; enabled only while the top level has rows.
            SplitModeCommand = new HomeCommand(() => { IsSplitMode = !IsSplitMode; }, HasActivitiesCanExecute);
            JoinSplitsCommand = new HomeCommand(JoinSplitsExecute, JoinSplitsCanExecute);

            AddCustomBranchCommand = new HomeCommand(AddCustomBranchExecute);
            AddCustomBranchLastCommand = new HomeCommand(AddCustomBranchLastExecute);
            MoveUpCommand = new HomeCommand(MoveUpExecute, MoveUpCanExecute);
            MoveDownCommand = new HomeCommand(MoveDownExecute, MoveDownCanExecute);
            CopyCommand = new HomeCommand(CopyExecute, CopyCutCanExecute);
            CutCommand = new HomeCommand(CutExecute, CopyCutCanExecute);
            PasteCommand = new HomeCommand(PasteExecute, PasteCanExecute);
            DeleteActivityCommand = new HomeCommand(DeleteActivityExecute, DeleteActivityCanExecute);
            ApplyTablePresetCommand = new HomeCommand<string>(ApplyTablePresetExecute);

            EditActivityCommand = new HomeCommand(EditActivityExecute, EditActivityCanExecute);
            OpenPrintPreviewCommand = new HomeCommand(OpenPrintPreviewExecute, HasActivitiesCanExecute);
            LinkSequentiallyCommand = new HomeCommand(LinkSequentiallyExecute, HasActivitiesCanExecute);
            ClearPredecessorsCommand = new HomeCommand(ClearPredecessorsExecute, HasActivitiesCanExecute);
            ProgressAsScheduledCommand = new HomeCommand(ProgressAsScheduledExecute, HasActivitiesCanExecute);
            // Acting progress needs the estimate's acts, so a standalone schedule never enables
            // it.
            ProgressFromActsCommand = new HomeCommand(ProgressFromActsExecute, () => IsEstimateSchedule && HasActivitiesCanExecute());
            ResetProgressCommand = new HomeCommand(ResetProgressExecute, HasActivitiesCanExecute);

            CollapseToLevelCommand = new HomeCommand<int?>(CollapseToLevelExecute, CollapseToLevelCanExecute);
            ExpandAllCommand = new HomeCommand(ExpandAllExecute);

            // First subscription, which also fills AvailableLevels for the first time.
            SubscribeToExpandChanges();
        }

        /// <summary>
        /// The host replaced the whole SchedulingModel. The Guid is copied first because any
        /// selection pushed through the setter while the notifications run would overwrite
        /// _lastSelectedGuid. Expand handlers then move to the new tree's rows, and the previous
        /// row is looked up by Guid in the new model, giving null when it is absent.
        /// </summary>
        private void OnSchedulingReplaced(object sender, EventArgs eventArgs)
        {
            string lastSelectedGuid = _lastSelectedGuid;
            OnPropertysChanged(nameof(Scheduling), nameof(Activities));
            SubscribeToExpandChanges();
            SelectedActivity = lastSelectedGuid == null ? null : Scheduling.FindActivity(lastSelectedGuid);
            RaiseAllCommands();
            RaiseScheduleChanged();
        }

        /// <summary>
        /// Source data changed without a model swap: only expand subscriptions, levels and the
        /// drawing are refreshed, while selection and command states are left as they are.
        /// </summary>
        private void OnSourceChanged(object sender, EventArgs eventArgs)
        {
            SubscribeToExpandChanges();
            RaiseScheduleChanged();
        }

        #region Branch expansion / "N ниво"

        /// <summary>
        /// Rows currently carrying OnActivityPropertyChanged, kept so the handler can be removed
        /// from exactly those rows on the next resubscribe.
        /// </summary>
        private readonly List<ScheduleActivityModel> _expandSubscriptions = new List<ScheduleActivityModel>();
        /// <summary>
        /// True while a bulk expand or collapse sets IsExpanded on many rows; it blocks one redraw
        /// per row so that a single redraw follows at the end.
        /// </summary>
        private bool _suppressExpandRedraw;

        /// <summary>
        /// The handler is removed from every tracked row before being added to the current tree.
        /// Without the removal, a row present both times would fire twice per toggle, and rows no
        /// longer in the tree would still trigger redraws.
        /// </summary>
        private void SubscribeToExpandChanges()
        {
            foreach (ScheduleActivityModel activity in _expandSubscriptions)
            {
                activity.PropertyChanged -= OnActivityPropertyChanged;
            }
            _expandSubscriptions.Clear();

            Scheduling.IterateActivities(activity =>
            {
                activity.PropertyChanged += OnActivityPropertyChanged;
                _expandSubscriptions.Add(activity);
            });

            UpdateAvailableLevels();
        }

        private void OnActivityPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            // Only IsExpanded triggers a redraw here; all other property names are ignored by this
            // handler.
            if (eventArgs.PropertyName == nameof(ScheduleActivityModel.IsExpanded) && !_suppressExpandRedraw)
            {
                RaiseScheduleChanged();
            }
        }

        /// <summary>
        /// Levels offered by the N-level dropdown: 1 up to the deepest branch nesting, or empty
        /// when there is no branch at all.
        /// </summary>
        public List<int> AvailableLevels { get; private set; }

        /// <summary>
        /// Example: a top branch holding a branch that holds only leaves gives maxDepth 2 and
        /// levels [1, 2]. Rows without any branch give maxDepth 0 and an empty list, which disables
        /// CollapseToLevelCommand.
        /// </summary>
        private void UpdateAvailableLevels()
        {
            int maxDepth = 0;
            MeasureBranchDepth(Activities, 1, ref maxDepth);

            var levels = new List<int>();
            for (int i = 1; i <= maxDepth; i++)
            {
                levels.Add(i);
            }
            AvailableLevels = levels;
            OnPropertysChanged(nameof(AvailableLevels));
            CollapseToLevelCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Depth counts branches only: a top-level branch is depth 1 and a branch inside it is
        /// depth 2; leaves are skipped and never recursed into.
        /// </summary>
        private static void MeasureBranchDepth(IList<ScheduleActivityModel> items, int depth, ref int maxDepth)
        {
            foreach (ScheduleActivityModel activity in items)
            {
                if (activity.IsBranch)
                {
                    if (depth > maxDepth)
                    {
                        maxDepth = depth;
                    }
                    MeasureBranchDepth(activity.Items, depth + 1, ref maxDepth);
                }
            }
        }

        /// <summary>
        /// A null level, as from an empty dropdown, is ignored. The try/finally clears the suppress
        /// flag even if a setter throws, so later single toggles still redraw.
        /// </summary>
        private void CollapseToLevelExecute(int? level)
        {
            if (!level.HasValue)
            {
                return;
            }
            _suppressExpandRedraw = true;
            try
            {
                SetBranchExpansion(Activities, 1, level.Value);
            }
            finally
            {
                _suppressExpandRedraw = false;
            }
            RaiseScheduleChanged();
        }

        private bool CollapseToLevelCanExecute(int? level)
        {
            return AvailableLevels != null && AvailableLevels.Count > 0;
        }

        /// <summary>
        /// A branch stays expanded when its depth is below the chosen level. With level 2, depth-1
        /// branches expand (1 &lt; 2) and show their children, while depth-2 and deeper branches
        /// collapse; level 1 collapses every branch and leaves only the top rows. Recursion
        /// continues into collapsed branches so their inner state is set too.
        /// </summary>
        private static void SetBranchExpansion(IList<ScheduleActivityModel> items, int depth, int level)
        {
            foreach (ScheduleActivityModel activity in items)
            {
                if (activity.IsBranch)
                {
                    activity.IsExpanded = depth < level;
                    SetBranchExpansion(activity.Items, depth + 1, level);
                }
            }
        }

        /// <summary>
        /// Expands every branch in the tree under the same suppression, then redraws once.
        /// </summary>
        private void ExpandAllExecute()
        {
            _suppressExpandRedraw = true;
            try
            {
                Scheduling.IterateActivities(activity =>
                {
                    if (activity.IsBranch)
                    {
                        activity.IsExpanded = true;
                    }
                });
            }
            finally
            {
                _suppressExpandRedraw = false;
            }
            RaiseScheduleChanged();
        }

        #endregion

        #region Dropdowns / project

        /// <summary>
        /// Maps a sub-view key to a mode. Material diagrams and acting progress need an estimate,
        /// so on a standalone schedule those keys fall through to Gantt, as do unknown keys and
        /// null.
        /// </summary>
        private void SelectSubViewExecute(string subView)
        {
            if (subView == "network")
            {
                IsNetworkMode = true;
            }
            else if (subView == "workforce")
            {
                IsWorkforceMode = true;
            }
            else if (subView == "machineschedule")
            {
                IsMachineScheduleMode = true;
            }
            else if (subView == "machinediagrams")
            {
                IsMachineDiagramsMode = true;
            }
            else if (subView == "materialdiagrams" && IsEstimateSchedule)
            {
                IsMaterialDiagramsMode = true;
            }
            else if (subView == "financial")
            {
                IsFinancialMode = true;
            }
            else if (subView == "executionprogress")
            {
                IsExecutionProgressMode = true;
            }
            else if (subView == "actingprogress" && IsEstimateSchedule)
            {
                IsActingProgressMode = true;
            }
            else
            {
                IsGanttMode = true;
            }
        }

        /// <summary>
        /// The dialog opens filled with the current start date, calendar and status date. Cancel,
        /// or OK with all three unchanged, leaves the schedule untouched and skips recalculation.
        /// </summary>
        private void OpenProjectSettingsExecute()
        {
            var settingsWindow = new ProjectSettingsView(Scheduling.StartDate, Scheduling.CalendarType, Scheduling.StatusDate);
            settingsWindow.ShowDialog();

            if (settingsWindow.DialogResult != true)
            {
                return;
            }

            bool parametersChanged = Scheduling.StartDate != settingsWindow.StartDate
                || Scheduling.CalendarType != settingsWindow.CalendarType
                || Scheduling.StatusDate != settingsWindow.StatusDate;
            if (!parametersChanged)
            {
                return;
            }

            // All three values are written before a single OnSchedulingChanged, so the dates are
            // recalculated once.
            Scheduling.StartDate = settingsWindow.StartDate;
            Scheduling.CalendarType = settingsWindow.CalendarType;
            Scheduling.StatusDate = settingsWindow.StatusDate;
            OnSchedulingChanged();
        }

        #endregion

        #region Structure / order / copy

        /// <summary>
        /// Branch that receives new branches: the selected branch itself, otherwise the selected
        /// row's parent. Null means the top level, both when nothing is selected and when a
        /// top-level leaf is selected.
        /// </summary>
        private ScheduleActivityModel ResolveParentBranch()
        {
            if (SelectedActivity == null)
            {
                return null;
            }
            return SelectedActivity.IsBranch ? SelectedActivity : SelectedActivity.Parent;
        }

        /// <summary>
        /// List holding the row: the parent's Items, or the top-level Activities when Parent is
        /// null. Moves and removals depend on Parent agreeing with the list that actually holds the
        /// row.
        /// </summary>
        private ObservableCollection<ScheduleActivityModel> OwnerOf(ScheduleActivityModel activity)
        {
            return activity.Parent == null ? Activities : activity.Parent.Items;
        }

        /// <summary>Общият край за вмъкване: обновява графика и селектира новото.</summary>
        private void FinishInsert(ScheduleActivityModel newItem)
        {
            // Selection is set after the refresh, so OnSchedulingChanged restoring the previous
            // selection cannot overwrite it.
            if (!IsEstimateSchedule)
            {
                RenameForStandalone(newItem);
            }
            OnSchedulingChanged();
            SelectedActivity = newItem;
        }

        /// <summary>Самостоятелният обект няма сметка — собствените редове се
        /// наричат „задача“ и „клон“.</summary>
        private static void RenameForStandalone(ScheduleActivityModel item)
        {
            // Only the exact placeholder names are replaced; a row already renamed by the user
            // keeps its name.
            if (item.ActivityName == "[собствена дейност]")
            {
                item.ActivityName = "[задача]";
            }
            else if (item.ActivityName == "[собствен клон]")
            {
                item.ActivityName = "[клон]";
            }
        }

        private void InsertLikeEstimate(ScheduleActivityModel newItem)
        {
            InsertLikeEstimate(new[] { newItem });
        }

        /// <summary>
        /// Поставя дейностите пред избраната дейност; при избран клон — в края
        /// му, а без избор — в края на списъка.
        /// </summary>
        private void InsertLikeEstimate(IList<ScheduleActivityModel> newItems)
        {
            // Items are inserted consecutively in the given order, each taking the target parent's
            // key in ParentRowGuid. Example: a leaf selected at index 2 and two items to insert
            // puts them at 2 and 3, moves the leaf to 4, and selects the last inserted item. A
            // null or empty list does nothing.
            if (newItems == null || newItems.Count == 0)
            {
                return;
            }
            ObservableCollection<ScheduleActivityModel> owner;
            ScheduleActivityModel parent;
            int index;
            if (SelectedActivity == null)
            {
                parent = null;
                owner = Activities;
                index = owner.Count;
            }
            else if (SelectedActivity.IsBranch)
            {
                parent = SelectedActivity;
                // The branch is expanded so that the new rows are visible.
                parent.IsExpanded = true;
                owner = parent.Items;
                index = owner.Count;
            }
            else
            {
                parent = SelectedActivity.Parent;
                owner = OwnerOf(SelectedActivity);
                index = owner.IndexOf(SelectedActivity);
                // A selected row not found in the list its Parent points to falls back to
                // appending at the end.
                if (index < 0)
                {
                    index = owner.Count;
                }
            }
            string parentKey = SchedulingFactory.GetParentKey(parent);
            foreach (ScheduleActivityModel item in newItems)
            {
                item.ParentRowGuid = parentKey;
                owner.Insert(index++, item);
            }
            FinishInsert(newItems[newItems.Count - 1]);
        }

        /// <summary>Добавя собствена дейност.</summary>
        private void AddCustomActivityExecute()
        {
            InsertLikeEstimate(SchedulingFactory.CreateCustomActivity(null));
        }

        /// <summary>Добавя етап.</summary>
        private void AddMilestoneExecute()
        {
            InsertLikeEstimate(SchedulingFactory.CreateCustomMilestone(null));
        }

        /// <summary>
        /// Св. Прекъсване — разделя дейността в посочения ден с пролука от
        /// зададените дни и изключва режима.
        /// </summary>
        public bool SplitActivity(ScheduleActivityModel activity, int dayNumber, int gapDays)
        {
            // Called by the view when the user clicks a bar in split mode. The mode is cleared
            // first, so it lasts for one click even when the calculator rejects the split; on
            // rejection false is returned and nothing is refreshed.
            IsSplitMode = false;
            if (!SchedulingCalculator.SplitActivity(activity, dayNumber, gapDays))
            {
                return false;
            }
            SelectedActivity = activity;
            OnSchedulingChanged();
            return true;
        }

        /// <summary>Пролука ПРЕДИ даден парче (2..n).</summary>
        public void SetGapBeforeSegment(ScheduleActivityModel activity, int segmentIndex, int gapDays)
        {
            // Checks on segmentIndex and gapDays are left to the calculator; a false result means
            // no change and no refresh.
            if (!SchedulingCalculator.SetGapBeforeSegment(activity, segmentIndex, gapDays))
            {
                return;
            }
            SelectedActivity = activity;
            OnSchedulingChanged();
        }

        private void JoinSplitsExecute()
        {
            // Using |= calls JoinActivity for every target, whereas || would stop at the first
            // success, so all selected split rows are joined; the schedule then refreshes once if
            // any of them changed.
            bool changed = false;
            foreach (ScheduleActivityModel activity in TargetActivities())
            {
                changed |= SchedulingCalculator.JoinActivity(activity);
            }
            if (changed)
            {
                OnSchedulingChanged();
            }
        }

        private bool JoinSplitsCanExecute()
        {
            // Enabled when at least one target row has splits; null entries are skipped.
            foreach (ScheduleActivityModel activity in TargetActivities())
            {
                if (activity != null && activity.HasSplits)
                {
                    return true;
                }
            }
            return false;
        }

        private void AddCustomActivityTopLevelExecute()
        {
            // Собствена дейност в края на най-горно ниво.
            ScheduleActivityModel newItem = SchedulingFactory.CreateCustomActivity(null);
            // Appended to the top list whatever is selected.
            Activities.Add(newItem);
            FinishInsert(newItem);
        }

        private void AddCustomBranchExecute()
        {
            // Puts the new branch first inside the resolved branch, or first at top level when
            // none resolves; AddCustomBranchLastExecute differs only in appending at the end.
            ScheduleActivityModel parent = ResolveParentBranch();
            ObservableCollection<ScheduleActivityModel> owner = parent != null ? parent.Items : Activities;
            if (parent != null)
            {
                parent.IsExpanded = true;
            }

            ScheduleActivityModel newItem = SchedulingFactory.CreateCustomBranch(null);
            newItem.ParentRowGuid = SchedulingFactory.GetParentKey(parent);
            owner.Insert(0, newItem);
            FinishInsert(newItem);
        }

        private void AddCustomBranchLastExecute()
        {
            ScheduleActivityModel parent = ResolveParentBranch();
            ObservableCollection<ScheduleActivityModel> owner = parent != null ? parent.Items : Activities;
            if (parent != null)
            {
                parent.IsExpanded = true;
            }

            ScheduleActivityModel newItem = SchedulingFactory.CreateCustomBranch(null);
            newItem.ParentRowGuid = SchedulingFactory.GetParentKey(parent);
            owner.Add(newItem);
            FinishInsert(newItem);
        }

        private List<ScheduleActivityModel> TargetActivities()
        {
            // Rows a command acts on: the multi-selection when it has two or more rows, with nulls
            // dropped, otherwise the single SelectedActivity, otherwise an empty list.
            var targets = new List<ScheduleActivityModel>();
            if (_selectedActivities != null && _selectedActivities.Count > 1)
            {
                foreach (ScheduleActivityModel activity in _selectedActivities)
                {
                    if (activity != null)
                    {
                        targets.Add(activity);
                    }
                }
            }
            else if (SelectedActivity != null)
            {
                targets.Add(SelectedActivity);
            }
            return targets;
        }

        private List<ScheduleActivityModel> CustomTops(IEnumerable<ScheduleActivityModel> items)
        {
            // Reduces a selection to custom rows that are not inside another selected custom row,
            // in tree order. Example: a selected custom branch B with its selected custom child C
            // gives [B], since moving or deleting B already carries C; non-custom rows are dropped
            // entirely.
            var set = new HashSet<ScheduleActivityModel>();
            var result = new List<ScheduleActivityModel>();
            if (items != null)
            {
                foreach (ScheduleActivityModel activity in items)
                {
                    if (activity != null && activity.IsCustom)
                    {
                        set.Add(activity);
                    }
                }
            }
            if (set.Count > 0)
            {
                CollectTops(Activities, set, result);
            }
            return result;
        }

        /// <summary>
        /// Walks the tree in display order and stops descending at a row that is in the set. This
        /// drops that row's selected descendants and orders the result as displayed rather than as
        /// selected.
        /// </summary>
        private static void CollectTops(IList<ScheduleActivityModel> items, HashSet<ScheduleActivityModel> set, List<ScheduleActivityModel> result)
        {
            if (items == null)
            {
                return;
            }
            foreach (ScheduleActivityModel activity in items)
            {
                if (set.Contains(activity))
                {
                    result.Add(activity);
                }
                else
                {
                    CollectTops(activity.Items, set, result);
                }
            }
        }

        private static bool IsDescendantOf(ScheduleActivityModel candidate, ScheduleActivityModel ancestor)
        {
            if (candidate == null || ancestor == null)
            {
                return false;
            }
            // The walk starts at candidate's parent, so a row never counts as its own descendant;
            // CanDropTops checks that case separately.
            ScheduleActivityModel cursor = candidate.Parent;
            while (cursor != null)
            {
                if (cursor == ancestor)
                {
                    return true;
                }
                cursor = cursor.Parent;
            }
            return false;
        }

        /// <summary>Drag&drop: местят се само собствените редове — най-горните
        /// от избраните.</summary>
        public bool CanDropActivities(IEnumerable<ScheduleActivityModel> items, ScheduleActivityModel target, RowDropPlace place)
        {
            // Runs the same reduction and checks as DropActivities, so the drag feedback matches
            // what a drop will do.
            return CanDropTops(CustomTops(items), target, place);
        }

        /// <summary>
        /// Rejects a drop when there is nothing to move, Inside targets a leaf, the target is
        /// missing from its owner list, or the target is one of the moved rows or lies inside one.
        /// Moving a branch into its own subtree would detach it from the tree.
        /// </summary>
        private bool CanDropTops(IList<ScheduleActivityModel> tops, ScheduleActivityModel target, RowDropPlace place)
        {
            if (tops == null || tops.Count == 0 || target == null)
            {
                return false;
            }
            if (place == RowDropPlace.Inside && !target.IsBranch)
            {
                return false;
            }
            if (OwnerOf(target).IndexOf(target) < 0)
            {
                return false;
            }
            foreach (ScheduleActivityModel top in tops)
            {
                if (top == target || IsDescendantOf(target, top))
                {
                    return false;
                }
            }
            return true;
        }

        public bool DropActivities(IEnumerable<ScheduleActivityModel> items, ScheduleActivityModel target, RowDropPlace place)
        {
            List<ScheduleActivityModel> tops = CustomTops(items);
            if (!CanDropTops(tops, target, place))
            {
                return false;
            }

            ObservableCollection<ScheduleActivityModel> targetOwner;
            ScheduleActivityModel targetParent;
            int index;
            // Inside appends the rows as last children and expands the branch; Before and After
            // use the target's position, plus one for After.
            if (place == RowDropPlace.Inside)
            {
                targetParent = target;
                targetOwner = target.Items;
                index = targetOwner.Count;
                target.IsExpanded = true;
            }
            else
            {
                targetParent = target.Parent;
                targetOwner = OwnerOf(target);
                index = targetOwner.IndexOf(target) + (place == RowDropPlace.After ? 1 : 0);
            }

            // Every moved row is removed before any is inserted, so the insert positions are not
            // disturbed by rows still in place.
            foreach (ScheduleActivityModel top in tops)
            {
                // Example: a target at index 5 with After gives index 6. A moved row at index 2 of
                // the same list lowers it to 5, and after that removal the target sits at 4, so
                // inserting at 5 lands directly after it.
                ObservableCollection<ScheduleActivityModel> sourceOwner = OwnerOf(top);
                int sourceIndex = sourceOwner.IndexOf(top);
                // Махането на ред пред целта в същия списък измества индекса с едно.
                if (sourceOwner == targetOwner && sourceIndex < index)
                {
                    index--;
                }
                sourceOwner.RemoveAt(sourceIndex);
            }
            // Every moved row takes the target parent's key and is inserted consecutively, keeping
            // tree order.
            string parentKey = SchedulingFactory.GetParentKey(targetParent);
            foreach (ScheduleActivityModel top in tops)
            {
                top.ParentRowGuid = parentKey;
                targetOwner.Insert(index++, top);
            }

            // The first moved row is selected before recalculation, so OnSchedulingChanged
            // restores it by Guid.
            SelectedActivity = tops[0];
            OnSchedulingChanged();
            return true;
        }

        private void MoveUpExecute()
        {
            // Each custom top moves one place up within its own list, unless the row above is also
            // being moved. Example: selected rows at 0 and 1 stay put, because the first is
            // already at the top and the second would only swap with it; selected rows at 3 and 4
            // end at 2 and 3 with their order kept.
            var tops = CustomTops(TargetActivities());
            var topSet = new HashSet<ScheduleActivityModel>(tops);
            bool moved = false;
            foreach (ScheduleActivityModel activity in tops)
            {
                ObservableCollection<ScheduleActivityModel> owner = OwnerOf(activity);
                int index = owner.IndexOf(activity);
                if (index > 0 && !topSet.Contains(owner[index - 1]))
                {
                    owner.Move(index, index - 1);
                    moved = true;
                }
            }
            if (moved)
            {
                OnSchedulingChanged();
            }
        }

        private bool MoveUpCanExecute()
        {
            // Same test as MoveUpExecute without moving anything: true when at least one top can
            // move.
            var tops = CustomTops(TargetActivities());
            var topSet = new HashSet<ScheduleActivityModel>(tops);
            foreach (ScheduleActivityModel activity in tops)
            {
                ObservableCollection<ScheduleActivityModel> owner = OwnerOf(activity);
                int index = owner.IndexOf(activity);
                if (index > 0 && !topSet.Contains(owner[index - 1]))
                {
                    return true;
                }
            }
            return false;
        }

        private void MoveDownExecute()
        {
            List<ScheduleActivityModel> tops = CustomTops(TargetActivities());
            var topSet = new HashSet<ScheduleActivityModel>(tops);
            bool moved = false;
            // Walks the tops from last to first so a lower selected row moves before the one above
            // it. With rows at 3 and 4, the row at 4 goes to 5 and then the row at 3 goes to 4,
            // keeping the block together; forward order would leave the row at 3 blocked.
            for (int i = tops.Count - 1; i >= 0; i--)
            {
                ScheduleActivityModel activity = tops[i];
                ObservableCollection<ScheduleActivityModel> owner = OwnerOf(activity);
                int index = owner.IndexOf(activity);
                // index >= 0 guards a row missing from its owner list, and the last row cannot go
                // further down.
                if (index >= 0 && index < owner.Count - 1 && !topSet.Contains(owner[index + 1]))
                {
                    owner.Move(index, index + 1);
                    moved = true;
                }
            }
            if (moved)
            {
                OnSchedulingChanged();
            }
        }

        private bool MoveDownCanExecute()
        {
            var tops = CustomTops(TargetActivities());
            var topSet = new HashSet<ScheduleActivityModel>(tops);
            foreach (ScheduleActivityModel activity in tops)
            {
                ObservableCollection<ScheduleActivityModel> owner = OwnerOf(activity);
                int index = owner.IndexOf(activity);
                if (index >= 0 && index < owner.Count - 1 && !topSet.Contains(owner[index + 1]))
                {
                    return true;
                }
            }
            return false;
        }

        private static List<ScheduleActivityModel> Snapshot(IList<ScheduleActivityModel> items)
        {
            // Stores the CloneThis result of each row rather than the rows themselves; Cut removes
            // the originals right after taking the snapshot.
            var result = new List<ScheduleActivityModel>();
            foreach (ScheduleActivityModel activity in items)
            {
                result.Add(activity.CloneThis());
            }
            return result;
        }

        private void CopyExecute()
        {
            // Only custom tops are copied; with none selected the clipboard keeps its previous
            // content.
            List<ScheduleActivityModel> tops = CustomTops(TargetActivities());
            if (tops.Count == 0)
            {
                return;
            }
            _clipboardItems = Snapshot(tops);
            // Only this instance re-queries Paste; other instances see the shared clipboard when
            // they next raise their commands.
            PasteCommand.RaiseCanExecuteChanged();
        }

        private void CutExecute()
        {
            // Same snapshot as Copy, then each top is removed from its own list, a branch together
            // with its rows, and the selection is cleared.
            List<ScheduleActivityModel> tops = CustomTops(TargetActivities());
            if (tops.Count == 0)
            {
                return;
            }
            _clipboardItems = Snapshot(tops);
            foreach (ScheduleActivityModel activity in tops)
            {
                OwnerOf(activity).Remove(activity);
            }
            SelectedActivity = null;
            OnSchedulingChanged();
            PasteCommand.RaiseCanExecuteChanged();
        }

        private bool CopyCutCanExecute()
        {
            return CustomTops(TargetActivities()).Count > 0;
        }

        private void PasteExecute()
        {
            // Each paste builds new rows with CreateClipboardCopy from the stored snapshot. The
            // same clipboard can therefore be pasted many times, each time as separate objects
            // placed by InsertLikeEstimate.
            if (_clipboardItems == null || _clipboardItems.Count == 0)
            {
                return;
            }
            var pasted = new List<ScheduleActivityModel>();
            foreach (ScheduleActivityModel source in _clipboardItems)
            {
                pasted.Add(SchedulingFactory.CreateClipboardCopy(source));
            }
            InsertLikeEstimate(pasted);
        }

        private bool PasteCanExecute()
        {
            return _clipboardItems != null && _clipboardItems.Count > 0;
        }

        private void DeleteActivityExecute()
        {
            // The confirmation text depends on the number of tops, on whether a single top is a
            // branch, and on estimate or standalone wording. Removal, clearing of the selection
            // and recalculation happen only in the callback after confirmation, using the tops
            // fixed before the dialog opened.
            List<ScheduleActivityModel> targets = TargetActivities();
            List<ScheduleActivityModel> tops = CustomTops(targets);
            if (tops.Count == 0)
            {
                return;
            }
            string message;
            if (IsEstimateSchedule)
            {
                if (tops.Count > 1)
                {
                    message = string.Format("Желаете ли избраните {0} собствени реда да бъдат изтрити (клоновете - заедно с редовете им)?", tops.Count);
                }
                else if (tops[0].IsBranch)
                {
                    message = string.Format("Желаете ли собственият клон „{0}“ да бъде изтрит заедно с редовете си?", tops[0].EditableName);
                }
                else
                {
                    message = string.Format("Желаете ли собствената дейност „{0}“ да бъде изтрита?", tops[0].EditableName);
                }
            }
            else
            {
                if (tops.Count > 1)
                {
                    message = string.Format("Желаете ли избраните {0} реда да бъдат изтрити (клоновете - заедно с редовете им)?", tops.Count);
                }
                else if (tops[0].IsBranch)
                {
                    message = string.Format("Желаете ли клонът „{0}“ да бъде изтрит заедно с редовете си?", tops[0].EditableName);
                }
                else
                {
                    message = string.Format("Желаете ли задачата „{0}“ да бъде изтрита?", tops[0].EditableName);
                }
            }
            DialogService.Confirm("Внимание !", message, (windowSender, args) =>
            {
                if (args.DialogResult != true)
                {
                    return;
                }
                foreach (ScheduleActivityModel activity in tops)
                {
                    OwnerOf(activity).Remove(activity);
                }
                SelectedActivity = null;
                OnSchedulingChanged();
            }, 400);
        }

        private bool DeleteActivityCanExecute()
        {
            // Same rule as Copy and Cut: at least one custom top must be selected.
            return CustomTops(TargetActivities()).Count > 0;
        }

        private void ApplyTablePresetExecute(string presetKey)
        {
            // This class holds no column layout; the subscribed view applies the preset, and
            // without a subscriber nothing happens.
            if (TablePresetRequested != null)
            {
                TablePresetRequested(presetKey);
            }
        }

        #region Контекст на дейността

        private void EditActivityExecute()
        {
            if (EditActivityRequested != null)
            {
                EditActivityRequested();
            }
        }

        private bool EditActivityCanExecute()
        {
            // Only a selected non-branch row enables editing.
            return SelectedActivity != null && !SelectedActivity.IsBranch;
        }

        private void OpenPrintPreviewExecute()
        {
            if (PrintPreviewRequested != null)
            {
                PrintPreviewRequested();
            }
        }

        #endregion

        private void LinkSequentiallyExecute()
        {
            // Chains every leaf of the whole schedule, not just the selection, in GetLeaves order.
            // Every leaf loses its existing links, then each leaf after the first gets one
            // finish-to-start link with zero lag to the previous leaf. Example: leaves A, B and C
            // give A no link, B after A and C after B. No confirmation is asked.
            List<ScheduleActivityModel> leaves = Scheduling.GetLeaves();
            for (int i = 0; i < leaves.Count; i++)
            {
                leaves[i].Links.Clear();
                if (i > 0)
                {
                    leaves[i].Links.Add(new ScheduleLinkModel
                    {
                        PredecessorGuid = leaves[i - 1].Guid,
                        LinkType = PECore.ScheduleLinkType.FS,
                        Lag = 0
                    });
                }
            }
            OnSchedulingChanged();
        }

        private void ClearPredecessorsExecute()
        {
            // Removes all links from every leaf, again without confirmation; branch rows are not
            // touched.
            foreach (ScheduleActivityModel activity in Scheduling.GetLeaves())
            {
                activity.Links.Clear();
            }
            OnSchedulingChanged();
        }

        #endregion

        #region Progress (mode 7/8)

        /// <summary>Процентът на изпълнение става планираният към статус датата.</summary>
        private void ProgressAsScheduledExecute()
        {
            // The message shows EffectiveStatusDate as yyyy-MM-dd, and the calculation runs only
            // after the user confirms.
            ConfirmAndUpdate("Отчети по графика", string.Format(
                "Процентът на изпълнение на всяка дейност ще стане планираният към статус датата {0:yyyy-MM-dd}. Въведените проценти се заменят. Продължаване?",
                Scheduling.EffectiveStatusDate),
                () => SchedulingCalculator.SetProgressAsScheduled(Scheduling));
        }

        /// <summary>Процентът на изпълнение става процентът на актуване по
        /// всички актове.</summary>
        private void ProgressFromActsExecute()
        {
            // With no acts there is nothing to take percentages from, so the user is told where
            // acts are made and no confirmation is shown.
            if (Scheduling.ActCount == 0)
            {
                PECommon.Services.DialogService.Alert("В сметката няма актове — съставят се в подпрограмата „Актуване“.",
                    "Отчети по актовете", 400);
                return;
            }
            ConfirmAndUpdate("Отчети по актовете", "Процентът на изпълнение на всяка позиция от КСС-то ще стане процентът ѝ на актуване по всички актове (до 100%). Собствените дейности не се пипат. Продължаване?",
                () => SchedulingCalculator.SetProgressFromActs(Scheduling));
        }

        private void ResetProgressExecute()
        {
            // Sets PercentComplete to 0 on every row that IterateActivities visits, which includes
            // branches.
            ConfirmAndUpdate("Нулирай прогреса", "Процентите на изпълнение на всички дейности ще станат 0. Продължаване?",
                () => Scheduling.IterateActivities(activity => activity.PercentComplete = 0));
        }

        /// <summary>Общият край на отчетите по прогрес: потвърждение, обновяване
        /// и презареждане на графика.</summary>
        private void ConfirmAndUpdate(string header, string message, Action update)
        {
            // update runs inside the dialog callback and only when the result is true, so cancel
            // changes nothing; recalculation follows so derived values reflect the new
            // percentages.
            PECommon.Services.DialogService.Confirm(header, message, (windowSender, args) =>
            {
                if (args.DialogResult != true)
                {
                    return;
                }
                update();
                OnSchedulingChanged();
            }, 400);
        }

        #endregion

        private bool HasActivitiesCanExecute()
        {
            // Counts top-level rows only; a non-empty top level enables split, print, linking and
            // progress commands.
            return Activities.Count > 0;
        }

        /// <summary>Refreshes the schedule after the estimate changes.</summary>
        public void RefreshFromEstimating()
        {
            // Recalculates from the changed estimate and redraws, but unlike OnSchedulingChanged
            // it neither restores the selection by Guid nor notifies the host.
            Scheduling.DeepUpdate(EstimatingModel);
            SubscribeToExpandChanges();
            RaiseAllCommands();
            RaiseScheduleChanged();
        }

        #region Selection / notification

        public void OnSchedulingChanged()
        {
            // Shared path after any edit. The Guid is read before DeepUpdate so the selection can
            // be found again in the recalculated tree, and subscriptions and levels are rebuilt
            // because rows may have been added or removed. Then the host is notified, and
            // bindings, command states and the drawing are refreshed.
            string selectedGuid = SelectedActivity == null ? null : SelectedActivity.Guid;
            Scheduling.DeepUpdate(EstimatingModel);
            SubscribeToExpandChanges();
            if (selectedGuid != null)
            {
                SelectedActivity = Scheduling.FindActivity(selectedGuid);
            }
            _host.NotifyChanged();
            OnPropertysChanged(nameof(Activities), nameof(SelectedActivity), nameof(HasSelectedActivity), nameof(Scheduling));
            RaiseAllCommands();
            RaiseScheduleChanged();
        }

        /// <summary>Graph-only change — съобщава се на главата.</summary>
        public void NotifyViewChanged()
        {
            // Forwards to the host only: no recalculation and no ScheduleChanged.
            _host.NotifyViewChanged();
        }

        public void RaiseScheduleChanged()
        {
            // Skips the call when no view has subscribed.
            if (ScheduleChanged != null)
            {
                ScheduleChanged();
            }
        }

        #endregion

        private void RaiseAllCommands()
        {
            // Re-queries the commands whose CanExecute reads the selection, the clipboard or the
            // activity count.
            EditActivityCommand.RaiseCanExecuteChanged();
            DeleteActivityCommand.RaiseCanExecuteChanged();
            JoinSplitsCommand.RaiseCanExecuteChanged();
            SplitModeCommand.RaiseCanExecuteChanged();
            MoveUpCommand.RaiseCanExecuteChanged();
            MoveDownCommand.RaiseCanExecuteChanged();
            CopyCommand.RaiseCanExecuteChanged();
            CutCommand.RaiseCanExecuteChanged();
            PasteCommand.RaiseCanExecuteChanged();

            OpenPrintPreviewCommand.RaiseCanExecuteChanged();
            LinkSequentiallyCommand.RaiseCanExecuteChanged();
            ClearPredecessorsCommand.RaiseCanExecuteChanged();
            ProgressAsScheduledCommand.RaiseCanExecuteChanged();
            ProgressFromActsCommand.RaiseCanExecuteChanged();
            ResetProgressCommand.RaiseCanExecuteChanged();
        }
    }
}
