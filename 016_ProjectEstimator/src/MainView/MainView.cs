/*
 * Builds the estimating model, the dimension service and every tab view model in a fixed order
 * inside the constructor. It then wires a script plugin host, a saved queue of rows waiting for
 * the estimate, keyboard shortcuts and ribbon handlers. Scripts read table snapshots through
 * ScriptContext delegates and send back requests to change the estimate, move schedule tasks or
 * transfer rows. Each request is checked against the view the script came from, shown in a
 * confirmation dialog, and applied as one undo step. The license state turns tabs, tables,
 * documents and script controls on or off together. Loaded opens a command-line file, then at idle
 * priority starts database loading, autosave with crash recovery, and an update check once the
 * databases are loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PECommon.Helpers;
using PECommon.Services;
using PECore;
using PESettingsView;
using PEResourceEditing.ResourcesTab;
using PERowEditing;
using PEModel;
using PETaskEditing;
using PEEstimatingEditing;
using PEFiles;

using PEDataBaseView;
using PEImportView;
using PEActingView;
using PESchedulingView;
using PEDataBaseModel;
using PEDimesionService;
using PEValidationService;
using PESettings;
using PETheme.Controls;
using PEExportView;
using PEAccessService;
using PEAnalysisPanel;
using VelsaVoEditing;
using SysaRioTables;
using SysaRioView;
using EldaDor;
using EldaDorView;
using PEHelp;


namespace ProjectEstimator.MainView
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : PEWindow
    {
        #region Fields

        /// <summary>
        /// Created with the other secondary documents and registered with FileSystemViewModel; it
        /// stays null until then, so setLicense checks it for null.
        /// </summary>
        DataBaseDocument _dataBaseDocument;
        /// <summary>
        /// Copies of the estimate's key bindings, taken the first time a secondary mode is entered
        /// from the estimate and put back whole by LeaveSecondaryMode.
        /// </summary>
        List<InputBinding> _estimateInputBindings;
        /// <summary>
        /// The ribbon title binding and the undo and redo command bindings are saved with the key
        /// bindings; Restore reapplies them, or clears the property when one was null.
        /// </summary>
        BindingBase _estimateTitleBinding;
        BindingBase _estimateUndoBinding;
        BindingBase _estimateRedoBinding;
        /// <summary>
        /// Null while the estimate view is shown. EnterSecondaryMode sets it and LeaveSecondaryMode
        /// clears it. Direct inserts, reveals, script targets and the transfer bar all check it.
        /// </summary>
        SecondaryMode _activeSecondaryMode;

        ScheduleDocument _scheduleDocument;

        QuantitiesDocument _quantitiesDocument;

        ScriptsDocument _scriptsDocument;

        ActsDocument _actsDocument;

        DetailDocument _detailDocument;

        // Култура за дните и датите в описанията на графика.
        static readonly System.Globalization.CultureInfo ScheduleCulture
            = System.Globalization.CultureInfo.GetCultureInfo("bg-BG");
        /// <summary>
        /// Keys for script places and data sources. EstimateScheduleScriptKey is the estimate's own
        /// schedule and ScheduleScriptKey a standalone schedule document; ScriptContextFor chooses
        /// between the two.
        /// </summary>
        internal const string EstimateScriptKey = "СМЕТКА";
        internal const string EstimateScheduleScriptKey = "ГРАФИК НА СМЕТКАТА";
        internal const string ScheduleScriptKey = "ГРАФИК";
        internal const string QuantitiesScriptKey = "КОЛИЧЕСТВА";
        internal const string DatabaseScriptKey = "БАЗА";
        internal const string StartScriptKey = "СТАРТ";

        /// <summary>
        /// Set in CreatePluginHost and disposed in ParentWindow_Closing; OnScriptDataChanged and
        /// OnScriptSourceClosed do nothing while it is null.
        /// </summary>
        PluginHost _pluginHost;
        ScriptsRibbonTab _estimateScriptsTab;
        ScriptsRibbonTab _scheduleScriptsTab;
        StartPluginsView _startPluginsView;

        /// <summary>
        /// Чакащи редове за вмъкване в сметката.
        /// </summary>
        SysaRio.EstimateTransferQueue _transferQueue
            = new SysaRio.EstimateTransferQueue();

        /// <summary>
        /// Filled from EstimateTransferQueue.DefaultPath. The queue is loaded from this path at
        /// startup and saved back after every add, place or discard.
        /// </summary>
        string _transferQueuePath;
        /// <summary>
        /// The bar and its text are built once by CreateTransferBar; UpdateTransferBar returns
        /// early while the bar is still null.
        /// </summary>
        Border _transferBar;
        TextBlock _transferBarText;
        #endregion

        #region Property
        public EstimatingModel EstimatingModel { get; set; }
        public ValidationIterator ValidationIterator { get; set; }
        public DimensionService DimensionService { get; set; }

        /// <summary>
        /// The setter ignores null, so the DataContext is never cleared through this property. The
        /// getter uses a direct cast, so a DataContext of another type throws InvalidCastException.
        /// </summary>
        public MainViewModel MainViewModel
        {
            get { return (MainViewModel)DataContext; }
            set
            {
                if (value != null)
                    DataContext = value;
            }
        }

        public RowsTabViewModel RowsTabViewModel { get; set; }
        public ResourcesTabViewModel ResourcesTabViewModel { get; set; }
        public EstimatingInformationViewModel EstimatingInformationViewModel { get; set; }
        public AdditionalValuesViewModel AdditionalValuesViewModel { get; set; }
        public TaskBackstageViewModel TaskBackstageViewModel { get; set; }
        public ViewTabViewModel ViewStateViewModel { get; set; }
        public FileSystemViewModel FileSystemViewModel { get; set; }
        public SettingsViewModel SettingsViewModel { get; set; }
        public ImportViewModel ImportViewModel { get; set; }
        public ExportTabViewModel ExportTabViewModel { get; set; }
        public DataBaseTabViewModel DataBaseTabViewModel { get; set; }
        public HelpTabViewModel HelpTabViewModel { get; set; }
        public ActingViewModel ActingViewModel { get; set; }
        public ActingExportTabViewModel ActingExportTabViewModel { get; set; }
        public SchedulingViewModel SchedulingViewModel { get; set; }
        public AutoSaveService AutoSaveService { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// The order of these calls matters. Settings load before models because CreateModels reads
        /// DimensionSettings. Models come before view models, which take EstimatingModel. Documents
        /// and the plugin host need the view models. Shortcuts and the DataContext are set before
        /// RunCodeBehinde hooks the events.
        /// </summary>
        public MainView()
        {
            StartupTrace.Step("MainView: преди InitializeComponent");
            InitializeComponent();
            StartupTrace.Step("MainView: InitializeComponent завърши");

            // The Backstage opens first; RunCodeBehinde opens it again and picks the start page by
            // license.
            this.ribbonView.IsBackstageOpen = true;
            LoadSettings();
            StartupTrace.Step("MainView: LoadSettings завърши (вкл. лицензната проверка)");
            CreateModels();
            StartupTrace.Step("MainView: CreateModels завърши");
            CreateViewModels();
            StartupTrace.Step("MainView: CreateViewModels завърши");
            CreateSecondaryDocuments();
            CreatePluginHost();
            CreateTransferQueue();
            CreateInputBindings();
            CreateAndAddActions();
            CreateAndAssignMainViewModel();
            StartupTrace.Step("MainView: DataContext е назначен");
            RunCodeBehinde();
            AssingMainWindow();

            // Construction sets values on the model, so the changed flag is reset last to keep a
            // new estimate from looking unsaved.
            EstimatingModel.IsModelChanged = false;
            StartupTrace.Step("MainView: конструкторът завърши");
        }
        #endregion

        #region Methods
        private void AssingMainWindow()
        {
            SearchAndReplaceView.MainWindow = this;
        }

        /// <summary>
        /// The first setLicense call runs before the documents and script tabs exist, which is why
        /// setLicense and SetScriptsLicense check them for null. Later changes arrive through
        /// LicenseChanged.
        /// </summary>
        private void LoadSettings()
        {
            PESettings.Settings.Load();
            UserHelper.LicenseChanged += OnLicenseChanged;
            setLicense(UserHelper.IsPE4Active);
        }

        /// <summary>
        /// The flag is read again from UserHelper instead of being passed in with the event.
        /// </summary>
        private void OnLicenseChanged()
        {
            setLicense(UserHelper.IsPE4Active);
        }

        /// <summary>
        /// Без активен лиценз разделите, таблиците и програмните документи са изключени и се показва заключването.
        /// </summary>
        private void setLicense(bool isLicenseActive)
        {
            this.ExportTab.IsEnabled = isLicenseActive;
            this.NewBackstage.IsEnabled = isLicenseActive;
            this.SettingsBackstage.IsEnabled = isLicenseActive;
            this.DataBaseBackstage.IsEnabled = isLicenseActive;
            this.TechnologiesBackstage.IsEnabled = isLicenseActive;
            this.RowsTab.IsEnabled = isLicenseActive;
            this.ResourcesTab.IsEnabled = isLicenseActive;
            this.EstimatingInformationTab.IsEnabled = isLicenseActive;
            this.AdditionalValuesTab.IsEnabled = isLicenseActive;
            this.DataBaseTab.IsEnabled = isLicenseActive;
            this.ViewTab.IsEnabled = isLicenseActive;
            this.HelpTab.IsEnabled = isLicenseActive;
            this.ActsTab.IsEnabled = isLicenseActive;
            this.ActingExportTab.IsEnabled = isLicenseActive;
            this.ScheduleTab.IsEnabled = isLicenseActive;
            this.ScheduleCalculationsTab.IsEnabled = isLicenseActive;
            this.ScheduleViewTab.IsEnabled = isLicenseActive;
            this.mainTable.IsEnabled = isLicenseActive;
            this.AnalysisPanel.IsEnabled = isLicenseActive;
            this.AnalysisContainer.IsEnabled = isLicenseActive;
            this.ActingDocumentHost.IsEnabled = isLicenseActive;
            this.SchedulingDocumentHost.IsEnabled = isLicenseActive;

            // These documents are still null during the first call from LoadSettings;
            // CreateSecondaryDocuments and EnterSecondaryMode apply the license to them later.
            if (_dataBaseDocument != null)
                _dataBaseDocument.SetLicense(isLicenseActive);
            if (_scheduleDocument != null)
                _scheduleDocument.SetLicense(isLicenseActive);
            if (_quantitiesDocument != null)
                _quantitiesDocument.SetLicense(isLicenseActive);
            if (_scriptsDocument != null)
                _scriptsDocument.SetLicense(isLicenseActive);
            // Актовете и детайлът получават лиценза само през режима си; показаният режим го взема веднага.
            if (_activeSecondaryMode != null && _activeSecondaryMode.SetLicense != null)
                _activeSecondaryMode.SetLicense(isLicenseActive);
            SetScriptsLicense(isLicenseActive);

            this.LicenseLock.Visibility = isLicenseActive ? Visibility.Collapsed : Visibility.Visible;
            // The text is chosen even when the license is active, but the lock panel is then
            // collapsed. With no account the message is empty and hidden. Otherwise it depends on
            // LastCheck: invalid credentials, server unavailable, or else no active license.
            string message;
            if (!UserHelper.HasAccount)
                message = string.Empty;
            else if (UserHelper.LastCheck == LicenseCheckResult.WrongUser)
                message = "Грешно потребителско име или парола.";
            else if (UserHelper.LastCheck == LicenseCheckResult.NoConnection)
                message = "Сървърът за лицензи не отговаря - проверете връзката с интернет.";
            else
                message = "Няма активен лиценз за този компютър.";
            this.LicenseLockMessage.Text = message;
            this.LicenseLockMessage.Visibility = message.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the Backstage and selects the account page so the user can sign in. The selection
        /// is skipped when the ribbon has no Backstage.
        /// </summary>
        private void LicenseLockButton_Click(object sender, RoutedEventArgs e)
        {
            this.ribbonView.IsBackstageOpen = true;
            if (this.ribbonView.Backstage != null)
                this.ribbonView.Backstage.SelectedItem = AccountBackstage;
        }

        /// <summary>
        /// ValidationIterator shares the same model and dimension service instances that the view
        /// models get later.
        /// </summary>
        private void CreateModels()
        {
            EstimatingModel = EstimatingFactory.CreateEstimatingModel();
            DimensionService = new DimensionService();
            ValidationIterator = new ValidationIterator(EstimatingModel, DimensionService);

            // Групата мерни единици по подразбиране от настройките заменя потребителските дефиниции.
            UserGroupDimensionModel defaultGroup = null;
            // The index must lie in [0, Count). For example, index 2 with two groups gives no
            // default group, and the dimension definitions stay as they are.
            int defaultIndex = PESettings.Settings.DimensionSettings.DefaultGroupIndex;
            if (defaultIndex >= 0 && PESettings.Settings.DimensionSettings.Groups != null
                && PESettings.Settings.DimensionSettings.Groups.Count > defaultIndex)
                defaultGroup = PESettings.Settings.DimensionSettings.Groups[defaultIndex];

            if (defaultGroup != null)
            {
                // Clearing first makes the default group replace the user definitions instead of
                // merging into them.
                DimensionService.ClearAllUserDimensions();
                foreach (UserDimensionModel dimension in defaultGroup.UserDimensions)
                    DimensionService.AddUserDimensionDefinition(dimension.DimensionKey, dimension.UserDimension);
            }
        }

        /// <summary>
        /// Промените от скрипт в сметката се показват за потвърждение и се прилагат като една стъпка „Назад“.
        /// </summary>
        private void OnPluginChangeEstimate(IList<SysaRio.EstimateChangeRequest> requests,
            ScriptContext context, System.Windows.Window owner)
        {
            // ПЕ Скрипт (ПРОМЕНИ) - целевата сметка трябва да е сметката, от която е пуснат скриптът.
            if (!(_activeSecondaryMode == null && context != null
                    && (context.Key == EstimateScriptKey || context.Key == EstimateScheduleScriptKey)) || EstimatingModel == null)
            {
                // The request is refused when a secondary program is shown, when there is no
                // context, when the context key is neither estimate key, or when there is no
                // model.
                MessageDialog.Alert("Промените са за сметката, от която е пуснат скриптът, а тя вече не е показана."
                    + " Покажете сметката и натиснете бутона в скрипта наново.", "Промени в сметката");
                return;
            }

            // The model is captured so the reference check after the modal dialog can tell whether
            // another estimate was opened meanwhile.
            EstimatingModel model = EstimatingModel;
            // Plan only works out the changes, with current and new values, problems and direct
            // totals before and after; nothing is written until Apply.
            SysaRioTables.EstimateChangePlan plan = SysaRioTables.EstimateChangeWriter.Plan(model, requests);
            ScriptHostWindow host = owner as ScriptHostWindow;
            string file = model.FilePath;
            // An empty file path is described as the new estimate; otherwise only the file name is
            // shown.
            EstimateChangesPrompt prompt = new EstimateChangesPrompt
            {
                Plugin = host != null ? host.Plugin.Name : null,
                Target = string.IsNullOrEmpty(file) ? "в новата сметка" : "в сметката „" + System.IO.Path.GetFileName(file) + "“",
                ChangeCount = plan.ChangeCount,
                DirectBefore = plan.DirectBefore,
                DirectAfter = plan.DirectAfter,
            };

            // Промените по ресурси с еднакво видимо съдържание се показват на един ред
            // и позициите им се събират.
            Dictionary<string, EstimateChangesDialog.Line> shown = new Dictionary<string, EstimateChangesDialog.Line>(StringComparer.Ordinal);
            // Holds the position numbers collected so far for each merged line; the line's
            // Positions text is rebuilt from this list on every merge.
            Dictionary<EstimateChangesDialog.Line, List<string>> positions = new Dictionary<EstimateChangesDialog.Line, List<string>>();
            foreach (SysaRioTables.EstimateChange change in plan.Changes)
            {
                EstimateChangesDialog.Line line = new EstimateChangesDialog.Line
                {
                    Kind = change.Kind ?? string.Empty,
                    Name = change.Name ?? string.Empty,
                    Unit = change.Unit ?? string.Empty,
                    Positions = change.Positions ?? string.Empty,
                    Field = FieldText(change.Field),
                    Current = change.Problem == null ? EstimateChangesDialog.Number(change.Current) : string.Empty,
                    New = change.Problem == null ? EstimateChangesDialog.Number(change.New) : string.Empty,
                    State = change.Problem ?? (change.IsChange ? "сменя се" : "без промяна"),
                    IsProblem = change.Problem != null,
                };
                // Changes that are not tied to a resource always get their own line and are never
                // merged.
                if (change.Resource == null)
                {
                    prompt.Lines.Add(line);
                    continue;
                }
                // The visible fields are joined with a control character, so values such as
                // "a"+"bc" and "ab"+"c" give different keys. Two resource changes that show the
                // same fields, with positions ["1.2"] and ["3.4"], become one line whose Positions
                // comes from PositionsText(["1.2","3.4"]).
                string key = string.Join("\u0001", new[] { line.Kind, line.Name, line.Unit, line.Field, line.Current, line.New, line.State });
                if (shown.TryGetValue(key, out EstimateChangesDialog.Line merged))
                {
                    positions[merged].AddRange(change.PositionNumbers ?? new List<string>());
                    merged.Positions = SysaRioTables.EstimateChangeWriter.PositionsText(positions[merged]);
                    continue;
                }
                shown.Add(key, line);
                positions.Add(line, new List<string>(change.PositionNumbers ?? new List<string>()));
                prompt.Lines.Add(line);
            }
            // Cancelling leaves the estimate untouched; a null owner falls back to this window.
            if (!EstimateChangesDialog.Confirm(owner ?? this, prompt))
                return;

            // Сметката може да се е сменила, докато въпросът е бил отворен.
            if (!ReferenceEquals(model, EstimatingModel))
            {
                MessageDialog.Alert("Сметката се смени, докато въпросът беше отворен - натиснете бутона в скрипта наново.", "Промени в сметката");
                return;
            }

            // Kept outside the block so the log line can report how many changes were written.
            int applied = 0;
            TryExecute.ThisCode(() =>
            {
                // Състоянието преди промените се записва отделно, та „Назад“ да ги отмени наведнъж.
                UndoRedoExtension.FlushPendingSnapshot();
                applied = EstimateChangeWriter.Apply(model, plan);
                // When nothing was written there is no recalculation, no changed flag and no undo
                // entry.
                if (applied == 0)
                    return;
                model.DeepUpdate();
                model.IsModelChanged = true;
                // AddChange followed by a flush records the state after the changes. With the
                // flush before Apply, one undo step returns to the earlier state.
                UndoRedoExtension.AddChange();
                UndoRedoExtension.FlushPendingSnapshot();
            });

            // Logged even when the block wrote nothing; the problem count comes from the plan, not
            // from Apply.
            ErrorTrace.Info(string.Format("ПЕ Скрипт: ПРОМЕНИ от „{0}“ - {1} промени ({2} с проблем)",
                prompt.Plugin, applied, plan.ProblemCount));
        }

        /// <summary>
        /// Turns the three known field keys into lower-case display words. Any other key is shown
        /// as it is, and null becomes an empty string.
        /// </summary>
        private static string FieldText(string field)
        {
            switch (field)
            {
                case "ЦЕНА": return "цена";
                case "НОРМА": return "норма";
                case "КОЛИЧЕСТВО": return "количество";
                default: return field ?? string.Empty;
            }
        }

        /// <summary>
        /// Новите начала на задачи от скрипт се показват за потвърждение и се прилагат в графика, от който е пуснат скриптът.
        /// </summary>
        private void OnPluginMoveTasks(IList<SysaRio.ScheduleStartRequest> requests,
            ScriptContext context, System.Windows.Window owner)
        {
            // ScheduleForMove returns both the schedule view model and the target text shown in
            // the dialog.
            string target;
            SchedulingViewModel viewModel = ScheduleForMove(requests, context, out target);
            if (viewModel == null || viewModel.Scheduling == null)
            {
                MessageDialog.Alert("Задачите се местят в графика, от който е пуснат скриптът, а той вече не е показан."
                    + " Покажете графика и натиснете бутона в скрипта наново.", "Новите начала в графика");
                return;
            }
            // Captured so the check after the dialog can detect a schedule that was replaced while
            // the question was open.
            SchedulingModel scheduling = viewModel.Scheduling;
            // The plan is built against the schedule and the view model's estimate; it also counts
            // the organisational links that would be added and removed.
            SysaRioTables.ScheduleStartsPlan plan
                = SysaRioTables.ScheduleStartsWriter.Plan(scheduling, viewModel.EstimatingModel, requests);
            ScriptHostWindow host = owner as ScriptHostWindow;
            ScheduleStartsPrompt prompt = new ScheduleStartsPrompt
            {
                Plugin = host != null ? host.Plugin.Name : null,
                Target = target,
                RemovedLinks = plan.RemovedLinks,
                AddedLinks = plan.AddedLinks,
            };
            foreach (SysaRioTables.ScheduleStartChange change in plan.Changes)
            {
                // A change without an activity shows empty current and new days; its State still
                // carries the problem text.
                prompt.Lines.Add(new ScheduleStartsDialog.Line
                {
                    Number = change.Number,
                    Name = change.Name ?? string.Empty,
                    Current = change.Activity != null ? DayText(scheduling, change.CurrentDay) : string.Empty,
                    New = change.Activity != null ? DayText(scheduling, change.NewDay) : string.Empty,
                    Link = change.LinkText,
                    State = State(change),
                    IsProblem = change.Problem != null,
                });
            }
            if (!ScheduleStartsDialog.Confirm(owner, prompt))
                return;

            // Графикът може да се е сменил, докато въпросът е бил отворен.
            if (!ReferenceEquals(scheduling, viewModel.Scheduling))
            {
                MessageDialog.Alert("Графикът се смени, докато въпросът беше отворен - натиснете бутона в скрипта наново.", "Новите начала в графика");
                return;
            }
            // The plan confirmed in the dialog is applied as it was, and the view model is then
            // told the schedule changed so the views refresh.
            SysaRioTables.ScheduleStartsWriter.Apply(scheduling, plan);
            viewModel.OnSchedulingChanged();
            // The log records the task count and the added and removed links.
            ErrorTrace.Info(string.Format("ПЕ Скрипт: ПРЕМЕСТИ от „{0}“ - {1} задачи, {2} организационни връзки (махнати {3})",
                prompt.Plugin, plan.Changes.Count, plan.AddedLinks, plan.RemovedLinks));
        }

        /// <summary>
        /// Графикът, в който ще се местят задачите: първо по графика, в който е първата задача от заявките,
        /// а без задачи - по ключа на контекста.
        /// </summary>
        private SchedulingViewModel ScheduleForMove(IList<SysaRio.ScheduleStartRequest> requests,
            ScriptContext context, out string target)
        {
            // A standalone schedule only counts while its document is active and has a host. The
            // docked schedule only counts while no secondary program is shown.
            SchedulingViewModel standalone = _scheduleDocument != null && _scheduleDocument.IsActive
                && _scheduleDocument.Host != null ? _scheduleDocument.Host.ViewModel : null;
            SchedulingViewModel docked = _activeSecondaryMode == null ? SchedulingViewModel : null;
            // Both target texts are built up front; only the one matching the chosen schedule is
            // returned.
            string standaloneTarget = "в графика „" + ScriptTablesBuilder.FileName(
                _scheduleDocument != null ? _scheduleDocument.FilePath : null) + "“";
            string dockedTarget = "в графика на сметката „" + ScriptTablesBuilder.FileName(
                EstimatingModel != null ? EstimatingModel.FilePath : null) + "“";

            // Requests whose Source is not an activity are skipped, but the first one that is an
            // activity decides alone. It must be the same instance found by its Guid in the
            // schedule, not just an equal Guid. If it is in neither schedule, the result is null
            // even when the context key would match.
            foreach (SysaRio.ScheduleStartRequest request in requests)
            {
                ScheduleActivityModel activity = request.Source as ScheduleActivityModel;
                if (activity == null)
                    continue;
                if (standalone != null && standalone.Scheduling != null
                        && standalone.Scheduling.FindActivity(activity.Guid) == activity)
                {
                    target = standaloneTarget;
                    return standalone;
                }
                if (docked != null && docked.Scheduling != null
                        && docked.Scheduling.FindActivity(activity.Guid) == activity)
                {
                    target = dockedTarget;
                    return docked;
                }
                target = null;
                return null;
            }

            // Няма задачи - решава контекстът, от който е пуснат скриптът.
            string key = context != null ? context.Key : null;
            if (key == ScheduleScriptKey && standalone != null)
            {
                target = standaloneTarget;
                return standalone;
            }
            if ((key == EstimateScheduleScriptKey || key == EstimateScriptKey) && docked != null)
            {
                target = dockedTarget;
                return docked;
            }
            target = null;
            return null;
        }

        /// <summary>
        /// The epsilon makes a value like 2.9999999999 count as day 3. Days below 1 are clamped to
        /// day 1 for the date. For day 4.5 the date of day 4 is shown, and the day text uses the
        /// bg-BG comma, "4,5".
        /// </summary>
        private static string DayText(SchedulingModel scheduling, double day)
        {
            int whole = System.Math.Max(1, (int)System.Math.Floor(day + 1e-9));
            DateTime date = SchedulingCalculator.DateOfScheduleDay(scheduling, whole);
            return "ден " + day.ToString("0.##", ScheduleCulture) + " · " + date.ToString("dd.MM.yyyy", ScheduleCulture);
        }

        private static string State(SysaRioTables.ScheduleStartChange change)
        {
            if (change.Problem != null)
                return "искан ден " + change.RequestedDay.ToString("0.##", ScheduleCulture) + ": " + change.Problem;
            // Differences under 1e-6 days count as no move, so rounding noise is not reported as a
            // change.
            return Math.Abs(change.NewDay - change.CurrentDay) < 1e-6 ? "без промяна" : "премества се";
        }

        internal PluginHost PluginHost { get { return _pluginHost; } }

        /// <summary>
        /// Every delegate is set before Start, because scripts can ask for snapshots, folders or
        /// changes once the host runs.
        /// </summary>
        private void CreatePluginHost()
        {
            _pluginHost = new PluginHost(this, null, null)
            {
                ContextFor = ScriptContextFor,
                PickFolder = (title, initialDirectory) => FolderPicker.Pick(title, initialDirectory),
                TransferRows = OnPluginTransfer,
                MoveTasks = OnPluginMoveTasks,
                ChangeEstimate = OnPluginChangeEstimate,
                Files = new ScriptFileReader(),
                Converter = new FileConverter(),
            };

            // Разделите със скриптове стоят пред съответния раздел за помощ и следват видимостта му.
            _estimateScriptsTab = new ScriptsRibbonTab(_pluginHost, EstimateScriptKey) { Visibility = HelpTab.Visibility };
            // Each scripts tab is placed just before its help tab. Its visibility is copied here
            // and kept in step later by ApplyScriptsTabsVisibility.
            this.ribbonView.Items.Insert(this.ribbonView.Items.IndexOf(HelpTab), _estimateScriptsTab);
            _scheduleScriptsTab = new ScriptsRibbonTab(_pluginHost, ScheduleScriptKey) { Visibility = ScheduleHelpTab.Visibility };
            this.ribbonView.Items.Insert(this.ribbonView.Items.IndexOf(ScheduleHelpTab), _scheduleScriptsTab);

            _startPluginsView = new StartPluginsView(_pluginHost);
            OpenAdvancedBackstage.StartContent = _startPluginsView;
            SettingsBackstage.PluginsCard = new PluginSettingsCard(_pluginHost);
            // setLicense ran before these controls existed, so the current license is applied to
            // them now.
            SetScriptsLicense(UserHelper.IsPE4Active);

            // Row list and undo stack changes notify both estimate keys. A new selected row only
            // notifies the estimate key, and a new selected activity only the estimate schedule
            // key.
            EstimatingModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "Rows")
                    OnEstimateScriptDataChanged();
            };
            EstimatingModel.OnSelectedRowChangedEvent += (sender, args) => OnScriptDataChanged(EstimateScriptKey);
            UndoRedoExtension.StackIsChanged += (sender, args) => OnEstimateScriptDataChanged();
            if (SchedulingViewModel != null)
                SchedulingViewModel.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "SelectedActivity")
                        OnScriptDataChanged(EstimateScheduleScriptKey);
                };

            _pluginHost.Start();
        }

        /// <summary>
        /// Пътят на активния документ; null за скриптовете и за още незаписан файл.
        /// </summary>
        internal string CurrentDocumentPath()
        {
            // The checks run in priority order: scripts, quantities, schedule, database, then the
            // estimate. The scripts document never reports a path.
            if (_scriptsDocument != null && _scriptsDocument.IsActive)
                return null;
            if (_quantitiesDocument != null && _quantitiesDocument.IsActive)
                return _quantitiesDocument.FilePath;
            if (_scheduleDocument != null && _scheduleDocument.IsActive)
                return _scheduleDocument.FilePath;
            if (_dataBaseDocument != null && _dataBaseDocument.IsActive)
                return _dataBaseDocument.FilePath;
            return EstimatingModel == null ? null : EstimatingModel.FilePath;
        }

        /// <summary>
        /// Нов раздел със скриптове за дадено място.
        /// </summary>
        internal SysaRioView.ScriptsRibbonTab CreateScriptsTab(string place)
        {
            // Each tab shares the single plugin host, so scripts listed in it use the same
            // contexts and callbacks.
            return new SysaRioView.ScriptsRibbonTab(_pluginHost, place);
        }

        private void SetScriptsLicense(bool isLicenseActive)
        {
            if (_estimateScriptsTab != null)
                _estimateScriptsTab.IsEnabled = isLicenseActive;
            if (_scheduleScriptsTab != null)
                _scheduleScriptsTab.IsEnabled = isLicenseActive;
            if (_startPluginsView != null)
                _startPluginsView.IsEnabled = isLicenseActive;
        }

        /// <summary>
        /// Scripts tabs mirror their help tabs, which ApplySubProgram and SetEstimateViewVisibility
        /// switch.
        /// </summary>
        private void ApplyScriptsTabsVisibility()
        {
            if (_estimateScriptsTab != null)
                _estimateScriptsTab.Visibility = HelpTab.Visibility;
            if (_scheduleScriptsTab != null)
                _scheduleScriptsTab.Visibility = ScheduleHelpTab.Visibility;
        }

        private void OnEstimateScriptDataChanged()
        {
            OnScriptDataChanged(EstimateScriptKey);
            OnScriptDataChanged(EstimateScheduleScriptKey);
        }

        /// <summary>
        /// Известява скриптовете с дадения ключ за промяна в данните; винаги от UI нишката.
        /// </summary>
        internal void OnScriptDataChanged(string key)
        {
            if (_pluginHost == null)
                return;
            // Calls from other threads are posted with BeginInvoke instead of blocking. The posted
            // call passes this check again on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnScriptDataChanged(key)));
                return;
            }
            _pluginHost.NotifyDataChanged(key);
        }

        /// <summary>
        /// Затваря прозорците на скриптовете, отворени за източника с дадения ключ.
        /// </summary>
        internal void OnScriptSourceClosed(string key)
        {
            if (_pluginHost != null)
                _pluginHost.CloseWindows(key);
        }

        /// <summary>
        /// A null or unknown place falls to the default branch, which is the start screen.
        /// </summary>
        private ScriptContext ScriptContextFor(string place)
        {
            ScriptSection section;
            string key;
            switch (place)
            {
                case EstimateScriptKey:
                    section = ScriptSection.Estimate;
                    key = EstimateScriptKey;
                    break;
                case ScheduleScriptKey:
                    section = ScriptSection.Schedule;
                    // Отвореният самостоятелен график има свой ключ; иначе това е графикът на сметката.
                    key = _scheduleDocument != null && _scheduleDocument.IsActive ? ScheduleScriptKey : EstimateScheduleScriptKey;
                    break;
                case QuantitiesScriptKey:
                    section = ScriptSection.Quantities;
                    key = QuantitiesScriptKey;
                    break;
                case DatabaseScriptKey:
                    section = ScriptSection.Database;
                    key = DatabaseScriptKey;
                    break;
                default:
                    section = ScriptSection.Start;
                    key = StartScriptKey;
                    break;
            }

            // Snapshot and Describe are lambdas, so they read the documents when the script asks,
            // not when the context is made. Only section and key are fixed here.
            return new ScriptContext
            {
                Key = key,
                Place = place,
                Snapshot = () => SnapshotScriptTables(section),
                Describe = () => DescribeScriptSource(key),
                Reveal = RevealScriptSource,
            };
        }

        private string DescribeScriptSource(string key)
        {
            switch (key)
            {
                case EstimateScriptKey:
                    return "Сметка · " + SysaRioTables.ScriptTablesBuilder.FileName(EstimatingModel == null ? null : EstimatingModel.FilePath);
                case EstimateScheduleScriptKey:
                    return "График на сметката · " + SysaRioTables.ScriptTablesBuilder.FileName(EstimatingModel == null ? null : EstimatingModel.FilePath);
                case ScheduleScriptKey:
                    return "График · " + SysaRioTables.ScriptTablesBuilder.FileName(_scheduleDocument == null ? null : _scheduleDocument.FilePath);
                case QuantitiesScriptKey:
                    return "Количества · " + SysaRioTables.ScriptTablesBuilder.FileName(_quantitiesDocument == null ? null : _quantitiesDocument.FilePath);
                case DatabaseScriptKey:
                    return "База · " + SysaRioTables.ScriptTablesBuilder.FileName(_dataBaseDocument == null ? null : _dataBaseDocument.FilePath);
                default:
                    return "Начален екран";
            }
        }

        /// <summary>
        /// ПЕ Скрипт - показва и избира обекта в таблицата, от която идва; ако документът вече
        /// не е отворен, не прави нищо.
        /// </summary>
        private void RevealScriptSource(object source, string table)
        {
            // The source's type picks the document. Each branch returns even when its document is
            // not active, so an object never falls through to a later branch.
            MarkupModel markup = source as MarkupModel;
            if (markup != null)
            {
                QuantitiesViewModel quantities = _quantitiesDocument != null && _quantitiesDocument.IsActive
                    ? _quantitiesDocument.ViewModel : null;
                if (quantities != null)
                    quantities.RevealMarkup(markup);
                return;
            }

            VelsaVo.Editing.XdbEditorRow dbRow = source as VelsaVo.Editing.XdbEditorRow;
            if (dbRow != null)
            {
                VelsaVoEditing.XdbEditorViewModel database = _dataBaseDocument != null && _dataBaseDocument.IsActive
                    ? _dataBaseDocument.ViewModel : null;
                if (database != null)
                    database.Reveal(dbRow);
                return;
            }

            ScheduleActivityModel activity = source as ScheduleActivityModel;
            if (activity != null)
            {
                ScheduleDocumentHost host = _scheduleDocument != null && _scheduleDocument.IsActive
                    ? _scheduleDocument.Host : null;
                // The standalone schedule host comes first; the estimate's schedule is used only
                // while no secondary program is shown.
                SchedulingViewModel viewModel = host != null ? host.ViewModel
                    : (_activeSecondaryMode == null ? SchedulingViewModel : null);
                if (viewModel != null)
                    viewModel.SelectedActivity = activity;
                return;
            }

            RowBase row = source as RowBase;
            // Estimate rows are selected only while the estimate view is shown.
            if (row != null && _activeSecondaryMode == null && EstimatingModel != null)
                EstimatingModel.SelectedRow = row;
        }

        /// <summary>
        /// Разделът на скриптовете според активния изглед: Backstage, количества, база, график или сметка.
        /// </summary>
        internal ScriptSection CurrentScriptSection()
        {
            // An open Backstage wins over every document, and the estimate's schedule subprogram
            // counts as the schedule section.
            if (this.ribbonView != null && this.ribbonView.IsBackstageOpen)
                return ScriptSection.Start;
            if (_quantitiesDocument != null && _quantitiesDocument.IsActive)
                return ScriptSection.Quantities;
            if (_dataBaseDocument != null && _dataBaseDocument.IsActive)
                return ScriptSection.Database;
            if (_scheduleDocument != null && _scheduleDocument.IsActive)
                return ScriptSection.Schedule;
            if (ViewStateViewModel != null && ViewStateViewModel.SelectedSubProgram == SubProgramType.Scheduling)
                return ScriptSection.Schedule;
            return ScriptSection.Estimate;
        }

        /// <summary>
        /// ПЕ Скрипт - снимка на таблиците на сметката и на отворените документи заедно с избраното в тях.
        /// </summary>
        internal SysaRio.ScriptTableSet SnapshotScriptTables(ScriptSection section)
        {
            // Section and Estimate are always filled. The other tables are added only for
            // documents that are active at this moment.
            SysaRioTables.ScriptTablesRequest request = new SysaRioTables.ScriptTablesRequest { Section = section, Estimate = EstimatingModel };

            // Избраните редове на сметката; без избор в таблицата - текущият ред.
            if (RowsTabViewModel != null && RowsTabViewModel.SelectedRows != null)
                request.SelectedRows = RowsTabViewModel.SelectedRows.ToList();
            else if (EstimatingModel != null && EstimatingModel.SelectedRow != null)
                request.SelectedRows = new List<RowBase> { EstimatingModel.SelectedRow };

            ScheduleDocumentHost scheduleHost = _scheduleDocument != null && _scheduleDocument.IsActive
                ? _scheduleDocument.Host : null;
            // An active standalone schedule replaces the estimate schedule's selection in the
            // snapshot, so the two are never sent together.
            if (scheduleHost != null && scheduleHost.Document != null)
            {
                request.StandaloneSchedule = scheduleHost.Document.Scheduling;
                request.StandaloneScheduleFilePath = scheduleHost.Document.FilePath;
                request.SelectedActivities = SelectedActivities(scheduleHost.ViewModel, request.StandaloneSchedule);
            }
            else if (EstimatingModel != null)
            {
                // Графикът на сметката.
                request.SelectedActivities = SelectedActivities(SchedulingViewModel, EstimatingModel.Scheduling);
            }

            VelsaVoEditing.XdbEditorViewModel database = _dataBaseDocument != null && _dataBaseDocument.IsActive
                ? _dataBaseDocument.ViewModel : null;
            if (database != null && database.Document != null)
            {
                request.Database = database.Document;
                request.DatabaseFilePath = database.FilePath;
                request.SelectedDatabaseRows = database.SelectedRows != null ? database.SelectedRows.ToList() : null;
            }

            QuantitiesViewModel quantities = _quantitiesDocument != null && _quantitiesDocument.IsActive
                ? _quantitiesDocument.ViewModel : null;
            if (quantities != null)
            {
                request.Quantities = quantities.Model.Document;
                request.QuantitiesFilePath = quantities.Host.FilePath;
                request.SelectedMarkups = quantities.Model.SelectedMarkups.ToList();
            }

            return ScriptTablesBuilder.Build(request);
        }

        /// <summary>
        /// Избраните задачи в изгледа, ако има такива, иначе избраната задача на графика.
        /// </summary>
        private static IList<ScheduleActivityModel> SelectedActivities(SchedulingViewModel viewModel, SchedulingModel schedule)
        {
            // A non-null but empty selection returns an empty list, not the schedule's single
            // selected activity.
            if (viewModel != null && viewModel.SelectedActivities != null)
                return viewModel.SelectedActivities.ToList();
            if (schedule == null || schedule.SelectedActivity == null)
                return null;
            return new List<ScheduleActivityModel> { schedule.SelectedActivity };
        }

        private void CreateTransferQueue()
        {
            // The loaded queue replaces the empty one from the field initializer.
            _transferQueuePath = SysaRio.EstimateTransferQueue.DefaultPath;
            _transferQueue = SysaRio.EstimateTransferQueue.Load(_transferQueuePath);
            _transferBar = CreateTransferBar();
            // The bar is added to the estimate grid cell, so it lies over the table at bottom
            // centre.
            this.EstimateArea.Children.Add(_transferBar);
            UpdateTransferBar();
        }

        internal SysaRio.EstimateTransferQueue TransferQueue { get { return _transferQueue; } }

        private void OnPluginTransfer(SysaRio.EstimateTransfer transfer, ScriptContext context,
            System.Windows.Window owner)
        {
            // Скрипт, пуснат от показаната сметка, вмъква направо в нея; иначе редовете чакат.
            if (_activeSecondaryMode == null && context != null
                && (context.Key == EstimateScriptKey || context.Key == EstimateScheduleScriptKey))
            {
                // A direct insert still goes through the confirmation dialog; one transfer is
                // wrapped in an array, and there are no skip notes.
                InsertConfirmed(new[] { transfer }, null, owner);
                return;
            }

            QueueConfirmed(transfer, null, owner);
        }

        /// <summary>
        /// Редовете от количествата се вмъкват след потвърждение; когато е отворена друга програма,
        /// чакат, докато сметката се покаже отново.
        /// </summary>
        internal void TransferFromQuantities(SysaRio.EstimateTransfer transfer, IList<string> skipped)
        {
            // Notes about skipped items are shown in the dialog in both cases.
            if (_activeSecondaryMode == null)
                InsertConfirmed(new[] { transfer }, skipped, this);
            else
                QueueConfirmed(transfer, skipped, this);
        }

        /// <summary>
        /// Описание на мястото в сметката, където ще се вмъкнат редовете.
        /// </summary>
        private string DescribeTransferTarget()
        {
            // For a saved file the text names the file; for an unsaved one it says new estimate.
            // The place within the estimate comes from DescribeTarget.
            string path = EstimatingModel == null ? null : EstimatingModel.FilePath;
            string file = string.IsNullOrEmpty(path) ? "новата сметка" : "сметката „" + System.IO.Path.GetFileName(path) + "“";
            return "в " + file + " - " + SysaRioTables.EstimateTransferWriter.DescribeTarget(EstimatingModel);
        }

        /// <summary>
        /// Вмъкването е една стъпка „Назад“ - един запис в UndoRedoExtension.
        /// </summary>
        private bool InsertConfirmed(IList<SysaRio.EstimateTransfer> transfers, IList<string> skipped, System.Windows.Window owner)
        {
            // Returns false when the user cancels, so callers such as PlaceWaitingRows keep their
            // rows.
            EstimateTransferPrompt prompt = new EstimateTransferPrompt { Target = DescribeTransferTarget() };
            foreach (SysaRio.EstimateTransfer transfer in transfers)
                prompt.Transfers.Add(transfer);
            if (skipped != null)
            {
                foreach (string note in skipped)
                    prompt.Skipped.Add(note);
            }
            if (!EstimateTransferDialog.Confirm(owner ?? this, prompt))
                return false;

            // The flag is set only after the last step inside the block, so a run that stops
            // earlier returns false.
            bool inserted = false;
            TryExecute.ThisCode(() =>
            {
                // Състоянието преди вмъкването се записва отделно, та „Назад“ да го отмени наведнъж.
                UndoRedoExtension.FlushPendingSnapshot();
                EstimateTransferWriter.Insert(EstimatingModel, transfers);
                EstimatingModel.DeepUpdate();
                EstimatingModel.IsModelChanged = true;
                UndoRedoExtension.AddChange();
                UndoRedoExtension.FlushPendingSnapshot();
                inserted = true;
            });
            return inserted;
        }

        /// <summary>
        /// Редовете за чакане минават през същия диалог и се записват в списъка с чакащи.
        /// </summary>
        private void QueueConfirmed(SysaRio.EstimateTransfer transfer, IList<string> skipped, System.Windows.Window owner)
        {
            // FindReplaced returns a waiting transfer that the new one will replace, and the
            // dialog shows how many of its rows go away.
            SysaRio.EstimateTransfer replaced = _transferQueue.FindReplaced(transfer);
            EstimateTransferPrompt prompt = new EstimateTransferPrompt
            {
                ReplacedRows = replaced != null ? replaced.Rows.Count : 0,
            };
            prompt.Transfers.Add(transfer);
            if (skipped != null)
            {
                foreach (string note in skipped)
                    prompt.Skipped.Add(note);
            }
            if (!EstimateTransferDialog.Confirm(owner ?? this, prompt))
                return;

            // The queue changes only after confirmation, then it is saved and the bar text is
            // refreshed.
            _transferQueue.Add(transfer);
            SaveTransferQueue();
            UpdateTransferBar();
        }

        /// <summary>
        /// Поставя всички чакащи редове след потвърждение като една стъпка „Назад“.
        /// </summary>
        private void PlaceWaitingRows()
        {
            if (_transferQueue.IsEmpty)
                return;
            // All waiting transfers go into one dialog and one undo step. ToList copies them, so
            // the later Clear does not touch the list that was inserted.
            if (!InsertConfirmed(_transferQueue.Transfers.ToList(), null, this))
                return;
            _transferQueue.Clear();
            SaveTransferQueue();
            UpdateTransferBar();
        }

        private void DiscardWaitingRows()
        {
            if (_transferQueue.IsEmpty)
                return;
            // A closed dialog gives null, and != true treats that as no.
            if (MessageDialog.Confirm("Да се откажат ли чакащите " + _transferQueue.Describe() + "?\n\n"
                    + "Не се добавят в сметката и не могат да се върнат - в източника си остават.",
                    "Чакащи редове за сметката") != true)
                return;
            _transferQueue.Clear();
            SaveTransferQueue();
            UpdateTransferBar();
        }

        /// <summary>
        /// Записва чакащите редове; грешка при запис само се отбелязва.
        /// </summary>
        private void SaveTransferQueue()
        {
            // A failed save leaves the in-memory queue as it is and only logs the error, so the
            // bar still shows the waiting rows.
            try
            {
                _transferQueue.Save(_transferQueuePath);
            }
            catch (Exception ex)
            {
                ErrorTrace.Info("ПЕ Скрипт: чакащите редове за сметката не се записаха - " + ex.Message);
            }
        }

        /// <summary>
        /// Resource references keep the icon, text, buttons and card in step with the current
        /// theme.
        /// </summary>
        private Border CreateTransferBar()
        {
            Icon glyph = new Icon
            {
                Kind = "playlist_add",
                Size = 20d,
                Margin = new Thickness(0d, 0d, 12d, 0d),
                VerticalAlignment = VerticalAlignment.Center,
            };
            glyph.SetResourceReference(PETheme.Controls.Icon.ForegroundProperty, "PE.Brush.Primary");

            _transferBarText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 520d,
            };
            _transferBarText.SetResourceReference(TextBlock.ForegroundProperty, "PE.Brush.Ink");
            AutomationProperties.SetName(_transferBarText, "Чакащи редове за сметката");

            Button place = new Button
            {
                Content = "Прегледай и постави",
                Margin = new Thickness(16d, 0d, 0d, 0d),
                VerticalAlignment = VerticalAlignment.Center,
            };
            place.SetResourceReference(StyleProperty, "PE.Button.Primary");
            Ui.SetIcon(place, "playlist_add");
            AutomationProperties.SetName(place, "Прегледай и постави");
            place.ToolTip = "Показва чакащите редове и ги добавя в избрания клон, пред избрания ред или в края на сметката - една стъпка в „Назад“";
            place.Click += (sender, e) => PlaceWaitingRows();

            Button discard = new Button
            {
                Content = "Откажи",
                Margin = new Thickness(8d, 0d, 0d, 0d),
                VerticalAlignment = VerticalAlignment.Center,
            };
            discard.SetResourceReference(StyleProperty, "PE.Button.Ghost");
            AutomationProperties.SetName(discard, "Откажи чакащите");
            discard.Click += (sender, e) => DiscardWaitingRows();

            // Discard is docked right first, so it sits at the far right with place to its left.
            // The text is added last and fills the rest.
            DockPanel text = new DockPanel();
            DockPanel.SetDock(glyph, Dock.Left);
            DockPanel.SetDock(discard, Dock.Right);
            DockPanel.SetDock(place, Dock.Right);
            text.Children.Add(glyph);
            text.Children.Add(discard);
            text.Children.Add(place);
            text.Children.Add(_transferBarText);

            // The bar starts collapsed; UpdateTransferBar decides when it is shown.
            Border bar = new Border
            {
                Child = text,
                Margin = new Thickness(0d, 0d, 0d, 20d),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom,
                Visibility = Visibility.Collapsed,
            };
            bar.SetResourceReference(StyleProperty, "PE.Card");
            bar.Padding = new Thickness(16d, 10d, 12d, 10d);
            bar.SetResourceReference(Border.EffectProperty, "PE.Shadow.Popup");
            AutomationProperties.SetName(bar, "Чакат редове за сметката");
            return bar;
        }

        /// <summary>
        /// Лентата с чакащи редове се показва само когато има такива и е показана таблицата на сметката.
        /// </summary>
        private void UpdateTransferBar()
        {
            if (_transferBar == null)
                return;

            // All four must hold: rows waiting, no secondary program, a known view state and the
            // estimate grid subprogram.
            bool visible = !_transferQueue.IsEmpty
                && _activeSecondaryMode == null
                && ViewStateViewModel != null
                && ViewStateViewModel.SelectedSubProgram == SubProgramType.Estimating;
            if (visible)
            {
                SysaRio.EstimateTransfer first = _transferQueue.Transfers.First();
                // The age of a transfer is shown only when exactly one is waiting. With several,
                // no single age fits.
                string age = _transferQueue.Transfers.Count == 1
                    ? " (" + SysaRio.EstimateTransfer.WhenText(first.Created, DateTime.Now) + ")" : string.Empty;
                // Singular or plural wording follows the total row count. One transfer of three
                // rows gets the plural text plus its age.
                _transferBarText.Text = (_transferQueue.RowCount == 1 ? "Чака " : "Чакат ")
                    + _transferQueue.Describe() + age
                    + (_transferQueue.RowCount == 1
                        ? ". Изберете клон в сметката и го поставете."
                        : ". Изберете клон в сметката и ги поставете.");
            }
            _transferBar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void CreateViewModels()
        {
            RowsTabViewModel = new RowsTabViewModel(EstimatingModel, DimensionService);
            StartupTrace.Step("VM: RowsTab");
            ResourcesTabViewModel = new ResourcesTabViewModel(EstimatingModel, DimensionService);
            StartupTrace.Step("VM: ResourcesTab");
            EstimatingInformationViewModel = new EstimatingInformationViewModel(EstimatingModel, DimensionService, ValidationIterator);
            StartupTrace.Step("VM: EstimatingInformation");
            AdditionalValuesViewModel = new AdditionalValuesViewModel(EstimatingModel);
            StartupTrace.Step("VM: AdditionalValues");
            TaskBackstageViewModel = new TaskBackstageViewModel(EstimatingModel);
            StartupTrace.Step("VM: TaskBackstage");
            ViewStateViewModel = new ViewTabViewModel(EstimatingModel);
            StartupTrace.Step("VM: ViewTab");
            FileSystemViewModel = new FileSystemViewModel(EstimatingModel, DimensionService);
            // The recent-files limit comes from settings read in LoadSettings.
            FileSystemViewModel.HistoryLimit = PESettings.Settings.EditSettings.NumberOfLastOpenedFiles;
            StartupTrace.Step("VM: FileSystem");
            SettingsViewModel = new SettingsViewModel(EstimatingModel, ValidationIterator);
            StartupTrace.Step("VM: Settings");
            ImportViewModel = new ImportViewModel(DimensionService);
            StartupTrace.Step("VM: Import");
            ExportTabViewModel = new ExportTabViewModel(EstimatingModel);
            StartupTrace.Step("VM: ExportTab");
            DataBaseTabViewModel = new DataBaseTabViewModel(EstimatingModel, DimensionService);
            StartupTrace.Step("VM: DataBaseTab (без фоновото зареждане)");
            HelpTabViewModel = new HelpTabViewModel();
            StartupTrace.Step("VM: HelpTab");
            ActingViewModel = new ActingViewModel(EstimatingModel, DimensionService);
            StartupTrace.Step("VM: Acting");
            ActingExportTabViewModel = new ActingExportTabViewModel(EstimatingModel);
            StartupTrace.Step("VM: ActingExportTab");
            SchedulingViewModel = new SchedulingViewModel(EstimatingModel);
            StartupTrace.Step("VM: Scheduling");

            // All three view models share one switch command, so a switch from any tab raises the
            // same SelectedSubProgram change.
            RowsTabViewModel.SwitchSubProgramCommand = ViewStateViewModel.SwitchSubProgramCommand;
            ActingViewModel.SwitchSubProgramCommand = ViewStateViewModel.SwitchSubProgramCommand;
            SchedulingViewModel.SwitchSubProgramCommand = ViewStateViewModel.SwitchSubProgramCommand;

            TitleSearch.DataContext = new IndexQuickSearchViewModel(DataBaseTabViewModel, EstimatingModel);
            // When the table is hidden, focus is cleared instead of being sent to the table.
            TitleSearch.FocusReturnRequested += (sender, e) =>
            {
                if (!this.mainTable.IsVisible)
                {
                    Keyboard.ClearFocus();
                    return;
                }
                mainTable.FocusSelectedCell();
            };

            // One view model serves both the Backstage page and the search box, so both show the
            // same results.
            TechnologiesViewModel techSearch = new TechnologiesViewModel(PECommon.Helpers.TechCards.TechCardsFile.DefaultDirectory);
            TechnologiesBackstage.DataContext = techSearch;
            TechSearch.DataContext = techSearch;
            if (this.ribbonView.Backstage != null)
            {
                this.ribbonView.Backstage.SelectionChanged += (sender, e) => UpdateTitleSearchVisibility();
            }
            // IsBackstageOpen has no CLR change event, so the property descriptor is used to watch
            // it.
            DependencyPropertyDescriptor.FromProperty(Ribbon.IsBackstageOpenProperty, typeof(Ribbon))
                .AddValueChanged(this.ribbonView, (sender, e) => UpdateTitleSearchVisibility());
            // The update is posted through the dispatcher, so visibility changes on the UI thread
            // whichever thread raises DataBaseLoaded.
            DataBaseTabViewModel.DataBaseLoaded += (sender, e) =>
                Dispatcher.BeginInvoke(new Action(UpdateTitleSearchVisibility));
            UpdateTitleSearchVisibility();
        }

        /// <summary>
        /// Търсачката в заглавието се показва при зареден индекс на базата и затворен Backstage;
        /// търсачката за технологии - само в страницата с технологии на Backstage.
        /// </summary>
        internal void UpdateTitleSearchVisibility()
        {
            // The title search needs the database index, a closed Backstage and the estimate view.
            // Before the databases load it stays hidden.
            GroupsModel groups = this.DataBaseTabViewModel == null ? null : this.DataBaseTabViewModel.GroupsDataBase;
            bool hasIndex = groups != null && groups.IndexDataBase != null;
            this.TitleSearch.Visibility = (hasIndex && !this.ribbonView.IsBackstageOpen && _activeSecondaryMode == null)
                ? Visibility.Visible : Visibility.Collapsed;
            bool techVisible = this.ribbonView.IsBackstageOpen && this.ribbonView.Backstage != null
                && this.ribbonView.Backstage.SelectedItem == this.TechnologiesBackstage;
            this.TechSearch.Visibility = techVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The helper's Window must be set before AddShortCut adds bindings to it.
        /// </summary>
        private void CreateInputBindings()
        {
            //Add keyboard shortcuts.
            InputBindingsHelper.Window = this;

            //File commands.
            InputBindingsHelper.AddShortCut(FileSystemViewModel.NewFileCommand, Key.N, ModifierKeys.Control);
            InputBindingsHelper.AddShortCut(FileSystemViewModel.SaveCommand, Key.S, ModifierKeys.Control);
            InputBindingsHelper.AddShortCut<string>(FileSystemViewModel.OpenFileCommand, Key.O, ModifierKeys.Control, null);
            InputBindingsHelper.AddShortCut(FileSystemViewModel.ImportExcelCommand, Key.I, ModifierKeys.Control);

            //Rows commands.
            InputBindingsHelper.AddShortCut(RowsTabViewModel.CopyAnalysisCommand, Key.C, ModifierKeys.Alt);
            InputBindingsHelper.AddShortCut(RowsTabViewModel.AnalysisPasteCommand, Key.V, ModifierKeys.Alt);
            InputBindingsHelper.AddShortCut(RowsTabViewModel.AddGroupCommand, Key.G, ModifierKeys.Control);
            InputBindingsHelper.AddShortCut(RowsTabViewModel.AddRowCommand, Key.R, ModifierKeys.Control);
            InputBindingsHelper.AddShortCut(RowsTabViewModel.DeleteCommand, Key.D, ModifierKeys.Control);
            InputBindingsHelper.AddShortCut(RowsTabViewModel.DeleteAnalysisCommand, Key.D, ModifierKeys.Alt);
            InputBindingsHelper.AddShortCut(RowsTabViewModel.CalibrateCommand, Key.K, ModifierKeys.Control);
            InputBindingsHelper.AddShortCut(RowsTabViewModel.SearchCommand, Key.F, ModifierKeys.Control);

            //Resources commands.
            InputBindingsHelper.AddShortCut(ResourcesTabViewModel.AddWorkCommand, Key.W, ModifierKeys.Alt);
            InputBindingsHelper.AddShortCut(ResourcesTabViewModel.AddMaterialCommand, Key.M, ModifierKeys.Alt);
            InputBindingsHelper.AddShortCut(ResourcesTabViewModel.AddMechanizationCommand, Key.H, ModifierKeys.Alt);
            InputBindingsHelper.AddShortCut(ResourcesTabViewModel.AddOtherCommand, Key.U, ModifierKeys.Alt);

            //Reports commands.
            InputBindingsHelper.AddShortCut(ResourcesTabViewModel.RunWorkReportCommand, Key.W, ModifierKeys.Control);
            InputBindingsHelper.AddShortCut(ResourcesTabViewModel.RunMaterialsReportCommand, Key.M, ModifierKeys.Control);
            InputBindingsHelper.AddShortCut(ResourcesTabViewModel.RunMechanizationReportCommand, Key.H, ModifierKeys.Control);
            InputBindingsHelper.AddShortCut(ResourcesTabViewModel.RunOtherReportCommand, Key.U, ModifierKeys.Control);

            //Export commands.
            InputBindingsHelper.AddShortCut(ExportTabViewModel.GroupExportCommand, Key.E, ModifierKeys.Control);

            //Analysis panel commands.
            InputBindingsHelper.AddShortCut(ViewStateViewModel.ShowHideAnalysisCommand, Key.P, ModifierKeys.Control);

            //Expand to level.
            InputBindingsHelper.AddShortCut(ViewStateViewModel.ExpandToLavelCommand, Key.D0, ModifierKeys.Control, "20");
            InputBindingsHelper.AddShortCut(ViewStateViewModel.ExpandToLavelCommand, Key.D1, ModifierKeys.Control, "0");
            InputBindingsHelper.AddShortCut(ViewStateViewModel.ExpandToLavelCommand, Key.D2, ModifierKeys.Control, "1");
            InputBindingsHelper.AddShortCut(ViewStateViewModel.ExpandToLavelCommand, Key.D3, ModifierKeys.Control, "2");
            InputBindingsHelper.AddShortCut(ViewStateViewModel.ExpandToLavelCommand, Key.D4, ModifierKeys.Control, "3");
            InputBindingsHelper.AddShortCut(ViewStateViewModel.ExpandToLavelCommand, Key.D5, ModifierKeys.Control, "4");
            InputBindingsHelper.AddShortCut(ViewStateViewModel.ExpandToLavelCommand, Key.D6, ModifierKeys.Control, "5");
            InputBindingsHelper.AddShortCut(ViewStateViewModel.ExpandToLavelCommand, Key.D7, ModifierKeys.Control, "6");
            InputBindingsHelper.AddShortCut(ViewStateViewModel.ExpandToLavelCommand, Key.D8, ModifierKeys.Control, "7");
            InputBindingsHelper.AddShortCut(ViewStateViewModel.ExpandToLavelCommand, Key.D9, ModifierKeys.Control, "8");

            //Validation view commands.
            InputBindingsHelper.AddShortCut<BaseValidation>(EstimatingInformationViewModel.RunValidationCommand, Key.Q, ModifierKeys.Control, null);
            InputBindingsHelper.AddShortCut(EstimatingInformationViewModel.ClearValidationCommand, Key.Q, ModifierKeys.Alt);

            // Ctrl+Z/Y на сметката минават през EstimateKeyCommand: командата се взема при изпълнение
            // и не се изпълнява при въвеждане на текст или отворен Backstage.
            this.InputBindings.Add(new KeyBinding(new EstimateKeyCommand(this, () => this.MainViewModel == null ? null : this.MainViewModel.UndoCommand),
                new KeyGesture(Key.Z, ModifierKeys.Control)));
            this.InputBindings.Add(new KeyBinding(new EstimateKeyCommand(this, () => this.MainViewModel == null ? null : this.MainViewModel.RedoCommand),
                new KeyGesture(Key.Y, ModifierKeys.Control)));

        }

        private void CreateAndAddActions()
        {
            // Without a file view model no window actions are wired.
            if (FileSystemViewModel == null)
                return;

            // The exit prompt answers at once, also from inside Closing, where the window can't be
            // closed again; the close it asks for is therefore posted to run after that handler.
            FileSystemViewModel.CloseWindowAction = new Action(() => Dispatcher.BeginInvoke(new Action(this.Close)));

            FileSystemViewModel.CloseBackstage = () =>
                {
                    // With an active license the three assignments go false, true, false and close
                    // the Backstage. Without one they go true, false, true and leave it open.
                    if (ribbonView.IsBackstageOpen)
                    {
                        if (UserHelper.IsPE4Active)
                        {
                            ribbonView.IsBackstageOpen = false;
                        }
                        ribbonView.IsBackstageOpen = !ribbonView.IsBackstageOpen;
                        ribbonView.IsBackstageOpen = !ribbonView.IsBackstageOpen;
                    }
                };
        }

        /// <summary>
        /// Setting the DataContext makes the XAML bindings resolve, including UndoCommand,
        /// RedoCommand and the drawer visibility. EnterSecondaryMode later saves these bindings.
        /// </summary>
        private void CreateAndAssignMainViewModel()
        {
            MainViewModel = new MainViewModel(
                EstimatingModel,
                DimensionService,
                RowsTabViewModel,
                ResourcesTabViewModel,
                EstimatingInformationViewModel,
                AdditionalValuesViewModel,
                TaskBackstageViewModel,
                ViewStateViewModel,
                FileSystemViewModel,
                SettingsViewModel,
                ImportViewModel,
                ExportTabViewModel,
                DataBaseTabViewModel,
                HelpTabViewModel,
                ActingViewModel,
                ActingExportTabViewModel,
                SchedulingViewModel
            );

        }

        private void RunCodeBehinde()
        {
            this.ribbonView.SelectionChanged += new SelectionChangedEventHandler(this.OnRibbonSelectionChanged);
            this.mainTable.RowEditEnded += new EventHandler<GridRowEditEndedEventArgs>(this.OnRowEditEnded);
            AnalysisPanel.AnalisysTable.RowEditEnded += new EventHandler<GridRowEditEndedEventArgs>(OnAnalisysTableEditEnded);

            this.ViewStateViewModel.PropertyChanged += OnViewStatePropertyChanged;
            // When overview mode changes while the acts view is shown, the export tab follows
            // single-act mode; in a secondary program it is left alone.
            this.ActingViewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "IsOverviewMode" && ViewStateViewModel.SelectedSubProgram == SubProgramType.Acting
                    && _activeSecondaryMode == null)
                    ActingExportTab.Visibility = ActingViewModel.IsSingleActMode ? Visibility.Visible : Visibility.Collapsed;
            };

            // След Undo/Redo таблицата показва отново избрания ред.
            UndoRedoExtension.ModelRestored += new EventHandler(this.OnModelRestored);

            ribbonView.IsBackstageOpen = true;
            // The start page is New with a license and Account without one; the footer shows the
            // version from SettingsViewModel.
            ribbonView.Backstage.SelectedItem = UserHelper.IsPE4Active ? (object)NewBackstage : AccountBackstage;
            ribbonView.Backstage.FooterText = "Версия " + SettingsViewModel.FullVersion;

            new GroupDescriptorHelper(
                (DataGrid)AnalysisPanel.AnalisysTable,
                EstimatingModel);

        }

        private void OnViewStatePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedSubProgram")
                ApplySubProgram(ViewStateViewModel.SelectedSubProgram);
        }

        /// <summary>
        /// Показва разделите и изгледа на избраната подпрограма (сметка, актове или график)
        /// и избира първия ѝ раздел.
        /// </summary>
        private void ApplySubProgram(SubProgramType subProgram)
        {
            // Изгледите на актовете и графика се създават при първото им показване.
            bool isEstimate = subProgram == SubProgramType.Estimating;
            bool isActs = subProgram == SubProgramType.Acting;
            bool isSchedule = subProgram == SubProgramType.Scheduling;

            // The acts and schedule views are created on first show and then reused.
            if (isActs && this.ActingDocumentHost.Content == null)
                this.ActingDocumentHost.Content = new PEActingView.ActingView { DataContext = this.ActingViewModel };
            if (isSchedule && this.SchedulingDocumentHost.Content == null)
                this.SchedulingDocumentHost.Content = new PESchedulingView.SchedulingView { DataContext = this.SchedulingViewModel };

            Visibility estimateVisibility = isEstimate ? Visibility.Visible : Visibility.Collapsed;
            Visibility actsVisibility = isActs ? Visibility.Visible : Visibility.Collapsed;
            Visibility scheduleVisibility = isSchedule ? Visibility.Visible : Visibility.Collapsed;

            this.mainTable.Visibility = estimateVisibility;
            this.ActingDocumentHost.Visibility = actsVisibility;
            this.SchedulingDocumentHost.Visibility = scheduleVisibility;

            this.RowsTab.Visibility = estimateVisibility;
            this.ResourcesTab.Visibility = estimateVisibility;
            this.EstimatingInformationTab.Visibility = estimateVisibility;
            this.AdditionalValuesTab.Visibility = estimateVisibility;
            this.ExportTab.Visibility = estimateVisibility;
            this.DataBaseTab.Visibility = estimateVisibility;
            this.ViewTab.Visibility = estimateVisibility;
            this.HelpTab.Visibility = estimateVisibility;

            this.ActsTab.Visibility = actsVisibility;
            // Експортът на актове се показва само при единичен акт.
            this.ActingExportTab.Visibility = isActs && ActingViewModel.IsSingleActMode ? Visibility.Visible : Visibility.Collapsed;
            // Acts are refreshed every time the subprogram is shown, not only the first time.
            if (isActs)
                ActingViewModel.Refresh();
            this.ActingHelpTab.Visibility = actsVisibility;

            this.ScheduleTab.Visibility = scheduleVisibility;
            this.ScheduleCalculationsTab.Visibility = scheduleVisibility;
            this.ScheduleViewTab.Visibility = scheduleVisibility;
            this.ScheduleHelpTab.Visibility = scheduleVisibility;

            // Scripts tabs and the transfer bar depend on the new subprogram, so they are updated
            // here.
            ApplyScriptsTabsVisibility();
            UpdateTransferBar();

            // The first tab of the chosen subprogram is selected; any value other than estimate or
            // acts selects the schedule tab.
            if (subProgram == SubProgramType.Estimating)
            {
                this.ribbonView.SelectedItem = this.RowsTab;
            }
            else if (subProgram == SubProgramType.Acting)
            {
                this.ribbonView.SelectedItem = this.ActsTab;
            }
            else
            {
                this.ribbonView.SelectedItem = this.ScheduleTab;
            }
        }

        /// <summary>
        /// Every committed row edit recalculates the whole model and records one undo entry.
        /// </summary>
        private void OnRowEditEnded(object sender, GridRowEditEndedEventArgs e)
        {
            EstimatingModel.DeepUpdate();
            UndoRedoExtension.AddChange();
        }

        private void OnAnalisysTableEditEnded(object sender, GridRowEditEndedEventArgs e)
        {
            EstimatingModel.DeepUpdate();
            UndoRedoExtension.AddChange();
        }

        private void OnRibbonSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplyWindowBackground();
        }

        private void ApplyWindowBackground()
        {
        }

        private void ParentWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Without a file view model only the settings are saved and closing is never
            // cancelled.
            if (this.FileSystemViewModel != null)
            {
                // Едно потвърждение за сметката и за отворените програмни документи.
                bool proceed = this.FileSystemViewModel.UserCanExit();
                // Declining the exit prompt cancels the close. Settings, plugins, the autosave
                // session and the open windows are handled only when the user goes on.
                e.Cancel = !proceed;

                if (proceed)
                {
                    PESettings.Settings.Save();
                    if (_pluginHost != null)
                        _pluginHost.Dispose();
                    if (AutoSaveService != null)
                    {
                        AutoSaveService.CleanupCurrentSession();
                    }
                    OpenWindowsService.CloseAllWindows();
                }
            }
            else
                PESettings.Settings.Save();
        }

        /// <summary>
        /// The steps after showing the window run after first paint; the heavy loading is posted at
        /// idle priority.
        /// </summary>
        private void ParentWindow_Loaded(object sender, RoutedEventArgs e)
        {
            StartupTrace.Step("MainView: прозорецът е показан (Loaded)");
            PerfTrace.StartWatchdog(this.Dispatcher, 120d);

            // command-line argument is the file we received (if any)
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            // Argument 0 is the executable, so argument 1 is the file; without one an empty string
            // goes to CanOpen.
            string fileArg = commandLineArgs.Length > 1 ? commandLineArgs[1] : string.Empty;
            bool canRunFile = FileSystemViewModel.CanOpen(fileArg);
            if (canRunFile)
                FileSystemViewModel.OpenFile(fileArg);

            // Зареждането на базите и автозапазването тръгват, когато интерфейсът е свободен.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                StartupTrace.Step("MainView: интерфейсът е свободен - пускане на фоновите зареждания");

                // Проверката за обновяване тръгва след зареждането на базите.
                this.DataBaseTabViewModel.DataBaseLoaded += OnDataBasesLoadedForUpdate;
                this.DataBaseTabViewModel.BeginLoadDataBases();
                // Recovery is offered only when no file was opened from the command line.
                InitAutoSave(offerRecovery: !canRunFile);
            }), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// След първото зареждане на базите пуска проверката за обновяване.
        /// </summary>
        private void OnDataBasesLoadedForUpdate(object sender, EventArgs e)
        {
            // Unsubscribing first means the update check runs after the first load only.
            this.DataBaseTabViewModel.DataBaseLoaded -= OnDataBasesLoadedForUpdate;
            TryExecute.ThisInUI(BeginCheckForUpdate);
        }

        /// <summary>
        /// При активен лиценз проверява за нова версия и я показва, ако има.
        /// </summary>
        private void BeginCheckForUpdate()
        {
            // Without a license there is no update check.
            if (!UserHelper.IsPE4Active)
            {
                return;
            }

            string currentVersion = UpdateService.CurrentVersion;
            UpdateInfo updateInfo = null;
            // The third delegate runs after the check and opens the update window only when an
            // update was returned.
            TryExecute.ThisCode(() =>
                {
                    UpdateService updateService = new UpdateService();
                    updateInfo = updateService.CheckForUpdate(currentVersion);
                }, null, () =>
                {
                    if (updateInfo == null)
                    {
                        return;
                    }
                    Window updateView = new UpdateView(updateInfo, currentVersion);
                    updateView.Owner = this;
                    updateView.Show();
                });
        }

        private void InitAutoSave(bool offerRecovery)
        {
            // Recovery is offered before Start, so the sessions found belong to earlier runs.
            AutoSaveService = new AutoSaveService(FileSystemViewModel);
            if (offerRecovery)
                OfferSessionRecovery();
            AutoSaveService.Start();
        }

        /// <summary>
        /// Предлага възстановяване на последната прекъсната сесия; по-старите се изчистват.
        /// </summary>
        private void OfferSessionRecovery()
        {
            List<RecoveryModel> recoverableSessions = AutoSaveService.FindRecoverableSessions();
            if (recoverableSessions.Count == 0)
                return;

            // The first entry is the one offered; every other entry is discarded right away,
            // without waiting for the answer.
            RecoveryModel latest = recoverableSessions[0];
            string objectName, objectCaption, recoverCaption, recoverVerb, lead = "Открита е";
            // The kind picks the noun, its grammatical forms and the dialog caption. Any unknown
            // kind is described as an estimate.
            if (latest.Kind == "pegantt")
            {
                objectName = "незапазен график"; objectCaption = "Файл"; recoverCaption = "Възстановяване на график"; recoverVerb = "го"; lead = "Открит е";
            }
            else if (latest.Kind == "peq")
            {
                objectName = "незапазени количества"; objectCaption = "Файл"; recoverCaption = "Възстановяване на количества"; recoverVerb = "ги"; lead = "Открити са";
            }
            else if (latest.Kind == "detail")
            {
                objectName = "незапазен детайл"; objectCaption = "Файл"; recoverCaption = "Възстановяване на детайл"; recoverVerb = "го"; lead = "Открит е";
            }
            else if (latest.Kind == "act")
            {
                objectName = "незапазени актове"; objectCaption = "Файл"; recoverCaption = "Възстановяване на актове"; recoverVerb = "ги"; lead = "Открити са";
            }
            else if (latest.Kind == "pex")
            {
                objectName = "незапазен скрипт"; objectCaption = "Файл"; recoverCaption = "Възстановяване на скрипт"; recoverVerb = "го"; lead = "Открит е";
            }
            else if (latest.Kind == "xdb")
            {
                objectName = "незапазена база"; objectCaption = "Файл"; recoverCaption = "Възстановяване на база"; recoverVerb = "я";
            }
            else
            {
                objectName = "незапазена сметка"; objectCaption = "Обект"; recoverCaption = "Възстановяване на сметка"; recoverVerb = "я";
            }

            // Placeholder 5 holds the agreeing lead word and comes first in the text.
            string message = string.Format(
                "{5} {0} от прекъсната сесия:\n\n{1}: {2}\nПоследна промяна: {3:dd.MM.yyyy HH:mm}\n\nЖелаете ли да {4} възстановите?",
                objectName, objectCaption, latest.Title, latest.SavedAt, recoverVerb, lead);

            DialogService.Confirm(recoverCaption, message, (windowSender, args) =>
            {
                if (args.DialogResult == true)
                    FileSystemViewModel.RecoverSession(latest);

                // Yes recovers and then discards; No only discards. Closing the dialog without a
                // choice leaves the recovery for the next start.
                if (args.DialogResult != null)
                    AutoSaveService.DiscardRecovery(latest);
            }, 400);

            // По-старите сесии за възстановяване се изчистват.
            for (int i = 1; i < recoverableSessions.Count; i++)
                AutoSaveService.DiscardRecovery(recoverableSessions[i]);
        }

        /// <summary>
        /// The multi-selection always goes to the rows view model; scrolling only happens in some
        /// cases.
        /// </summary>
        private void SelectedRowIsChanged(object sender, SelectionChangedEventArgs e)
        {
            if (RowsTabViewModel != null)
                RowsTabViewModel.SelectedRows = mainTable.SelectedItems.OfType<RowBase>().ToList();

            // Превъртането е само при смяна на избора извън таблицата.
            if (mainTable.IsKeyboardFocusWithin)
                return;

            if (e == null || e.AddedItems == null || e.AddedItems.Count == 0)
                return;

            if (EstimatingModel != null && EstimatingModel.SelectedRow != null)
                mainTable.ScrollIntoView(EstimatingModel.SelectedRow);
        }

        private void MainTable_RowsDropping(object sender, RowsDroppedEventArgs e)
        {
            // A drop is refused when the rows tab is inactive or the target is not an estimate
            // row.
            if (RowsTabViewModel == null || !RowsTabViewModel.IsActive || !(e.Target is RowBase))
                e.Cancel = true;
        }

        private void MainTable_RowsDropped(object sender, RowsDroppedEventArgs e)
        {
            RowBase target = e.Target as RowBase;
            if (RowsTabViewModel == null || target == null || e.Items == null)
                return;

            List<RowBase> rows = e.Items.OfType<RowBase>().ToList();
            RowDropPlace place = ToDropPlace(e.Position);
            // When DropRows refuses the move, the selection and focus are left as they are.
            if (!RowsTabViewModel.DropRows(rows, target, place))
                return;

            // Преместените редове се избират, след като таблицата се обнови.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                mainTable.SelectedItems.Clear();
                foreach (RowBase row in RowTreeHelper.TopLevel(EstimatingModel, rows))
                    mainTable.SelectedItems.Add(row);
                mainTable.Focus();
            }), DispatcherPriority.Background);
        }

        private void AnalysisDrawerHandle_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // The drawer stays between 120 and the docking height minus 160, and that limit is
            // never below 160. With a height of 600 the limit is 440, and dragging up by 50 turns
            // 260 into 310.
            double limit = Math.Max(160d, MainDocking.ActualHeight - 160d);
            AnalysisDrawer.Height = Math.Max(120d, Math.Min(limit, AnalysisDrawer.Height - e.VerticalChange));
        }

        private void CloseAnalysisDrawer_Click(object sender, RoutedEventArgs e)
        {
            ViewStateViewModel.IsAnalysBarExpanded = false;
        }

        private void CloseNotesDrawer_Click(object sender, RoutedEventArgs e)
        {
            ViewStateViewModel.IsNotesBarExpanded = false;
        }

        /// <summary>
        /// Any drop position other than Before or After means into the target.
        /// </summary>
        private static PEModel.RowDropPlace ToDropPlace(PETheme.Controls.RowDropPosition position)
        {
            switch (position)
            {
                case PETheme.Controls.RowDropPosition.Before: return PEModel.RowDropPlace.Before;
                case PETheme.Controls.RowDropPosition.After: return PEModel.RowDropPlace.After;
                default: return PEModel.RowDropPlace.Inside;
            }
        }

        /// <summary>
        /// Hidden tables are skipped, so undo in the acts or schedule view does not take focus.
        /// </summary>
        private void OnModelRestored(object sender, EventArgs e)
        {
            if (!mainTable.IsVisible)
                return;
            if (EstimatingModel != null && EstimatingModel.SelectedRow != null)
                mainTable.ScrollIntoView(EstimatingModel.SelectedRow);
            mainTable.Focus();
        }

        /// <summary>
        /// Wraps a command fetched at key press and refuses it while text is being typed or the
        /// Backstage is open.
        /// </summary>
        private sealed class EstimateKeyCommand : ICommand
        {
            private readonly MainView _window;
            private readonly Func<ICommand> _target;

            public EstimateKeyCommand(MainView window, Func<ICommand> target) { _window = window; _target = target; }

            /// <summary>
            /// With empty accessors, listeners are never told when CanExecute changes; the answer
            /// is worked out on each call.
            /// </summary>
            public event EventHandler CanExecuteChanged { add { } remove { } }

            /// <summary>
            /// The target is fetched again on every call; a null target, an open Backstage or focus
            /// in a text field all give false.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                ICommand target = _target();
                // Editing a cell or search-and-replace is a text input, not a command request.
                return target != null && !_window.ribbonView.IsBackstageOpen
                    && !IsTextInput(Keyboard.FocusedElement) && target.CanExecute(null);
            }

            public void Execute(object parameter)
            {
                // The check is repeated before running, and the target is fetched again for the
                // call.
                if (CanExecute(parameter))
                    _target().Execute(null);
            }

            /// <summary>
            /// Text boxes, password boxes and editable combo boxes count as text input.
            /// </summary>
            private static bool IsTextInput(IInputElement element)
            {
                ComboBox combo = element as ComboBox;
                return element is TextBoxBase || element is PasswordBox || (combo != null && combo.IsEditable);
            }
        }
        #endregion
    }
}
