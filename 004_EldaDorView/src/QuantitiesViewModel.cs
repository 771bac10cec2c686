/*
 * Presents one takeoff document, held by a QuantitiesDocumentHost, to a WPF view. Commands and
 * bindable properties drive tool choice, markup creation and editing, selection, page navigation
 * and trimming, tool templates, the grouped data views, the rebar, timber and steel schedules, and
 * exports. Nearly every edit follows the same path. RefreshMarkup or RecalculatePages recomputes
 * measurements while _markupsBeingRefreshed mutes the change events that recomputation raises.
 * RequestDataRefresh then folds any burst of changes into one background-priority
 * RebuildDataViews. HookDocument and UnhookDocument subscribe to the document's events item by
 * item, and the host's DocumentReplacing/DocumentReplaced pair saves and restores the selection
 * and page around a document swap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using PECore;
using EldaDor;
using EldaDor.Pdf;
using SysaRio;

namespace EldaDorView;

/// <summary>
/// The instance keeps one QuantitiesStateModel for its whole life and points it at whatever
/// document the host currently holds. Commands exist before any document is attached, and every
/// can-execute predicate reads _model when it is queried.
/// </summary>
public class QuantitiesViewModel : ViewModelBase
{
    /// <summary>
    /// A null parameter does nothing. The command is enabled only while a document is loaded.
    /// </summary>
    public HomeCommand<TakeoffToolType?> ChangeToolCommand { get; private set; }
    public HomeCommand DeleteSelectedMarkupCommand { get; private set; }
    public HomeCommand ClearSelectionCommand { get; private set; }
    public HomeCommand CopyMarkupCommand { get; private set; }
    public HomeCommand CutMarkupCommand { get; private set; }
    public HomeCommand ContinueCountCommand { get; private set; }
    public HomeCommand<MarkupArrangeAction?> ArrangeCommand { get; private set; }
    public HomeCommand<AreaBooleanOperation?> AreaOperationCommand { get; private set; }
    public HomeCommand AddPagesCommand { get; private set; }
    public HomeCommand DeleteSelectedPageCommand { get; private set; }
    public HomeCommand RenameSelectedPageCommand { get; private set; }
    public HomeCommand TrimSelectedPageCommand { get; private set; }
    public HomeCommand ClearTrimCommand { get; private set; }
    public HomeCommand PreviousPageCommand { get; private set; }
    public HomeCommand NextPageCommand { get; private set; }
    public HomeCommand SaveSelectedMarkupAsToolTemplateCommand { get; private set; }
    public HomeCommand ApplyLastToolTemplateCommand { get; private set; }
    public HomeCommand ApplySelectedMarkupTemplateCommand { get; private set; }
    public HomeCommand<ToolTemplateModel> ApplyToolTemplateCommand { get; private set; }
    public HomeCommand<ToolTemplateModel> DeleteToolTemplateCommand { get; private set; }
    public HomeCommand<DataViewMode?> ChangeDataViewModeCommand { get; private set; }
    public HomeCommand<CustomColumnKind?> AddCustomColumnCommand { get; private set; }
    public HomeCommand<CustomColumnModel> RemoveCustomColumnCommand { get; private set; }
    public HomeCommand<TableColumnOptionModel> ToggleColumnCommand { get; private set; }
    public HomeCommand FitPageCommand { get; private set; }
    public HomeCommand ZoomInCommand { get; private set; }
    public HomeCommand ZoomOutCommand { get; private set; }
    public HomeCommand ActualSizeCommand { get; private set; }

    /// <summary>
    /// Zoom and fit requests are raised as events for the view to carry out. The only viewer state
    /// the view model keeps is ScaleFactor, written through UpdateViewerState.
    /// </summary>
    public event EventHandler<ViewActionEventArgs>? ViewActionRequested;

    /// <summary>
    /// Undo and redo are the host's commands, exposed here so the view can bind to them.
    /// </summary>
    public HomeCommand UndoCommand => _host.UndoCommand;
    public HomeCommand RedoCommand => _host.RedoCommand;

    /// <summary>
    /// Called once from the constructor, before AttachDocument. These predicates are re-queried
    /// only when RaiseCommandStates calls RaiseCanExecuteChanged.
    /// </summary>
    private void CreateCommands()
    {
        ChangeToolCommand = new HomeCommand<TakeoffToolType?>(
            tool => { if (tool.HasValue) ChangeTool(tool.Value); },
            a => _model.HasDocument);
        // Delete and clear act on the whole multi-selection, so any selected markup enables them.
        DeleteSelectedMarkupCommand = new HomeCommand(RemoveSelectedMarkups, () => _model.SelectedMarkups.Count > 0);
        ClearSelectionCommand = new HomeCommand(() => SelectMarkup(null),
            () => _model.SelectedMarkups.Count > 0);
        // Copy and cut hold a single markup in _markupClipboard, so a selection of two or more
        // disables both.
        CopyMarkupCommand = new HomeCommand(CopySelectedMarkup, () => _model.SelectedMarkups.Count == 1);
        CutMarkupCommand = new HomeCommand(CutSelectedMarkup, () => _model.SelectedMarkups.Count == 1);
        // Continuing a count needs exactly one selected markup, and it must be of type Count.
        ContinueCountCommand = new HomeCommand(() => ContinueCounting(_model.SelectedMarkup),
            () => _model.SelectedMarkups.Count == 1 && _model.SelectedMarkup is not null &&
                  _model.SelectedMarkup.Type is MarkupType.Count);
        // Enabled only when ResolveArrangeTarget finds an index to move to. A markup already at
        // the front cannot be brought further forward.
        ArrangeCommand = new HomeCommand<MarkupArrangeAction?>(
            action => { if (action.HasValue) ArrangeSelectedMarkup(action.Value); },
            action => action.HasValue && CanArrange(action.Value));
        // Enabled only when TryResolveSelectedAreaOperands finds exactly two vector areas on one
        // page.
        AreaOperationCommand = new HomeCommand<AreaBooleanOperation?>(
            operation => { if (operation.HasValue) ExecuteSelectedAreaBooleanOperation(operation.Value); },
            a => CanRunSelectedAreaBooleanOperations);
        // No predicate, so adding PDF pages is possible even before the document has any pages.
        AddPagesCommand = new HomeCommand(AddPagesFromDialog);
        DeleteSelectedPageCommand = new HomeCommand(DeleteSelectedPage,
            () => _model.SelectedPage is not null);
        RenameSelectedPageCommand = new HomeCommand(RenameSelectedPage,
            () => _model.SelectedPage is not null);
        TrimSelectedPageCommand = new HomeCommand(StartTrimSelectedPage,
            () => _model.SelectedPage is not null);
        ClearTrimCommand = new HomeCommand(ClearTrimOfSelectedPage,
            () => _model.SelectedPage is not null && _model.SelectedPage.IsTrimmed);
        // Page numbers start at 1. Page 1, or 0 when no page is shown, disables the previous-page
        // command.
        PreviousPageCommand = new HomeCommand(NavigateToPreviousPage,
            () => _model.CurrentPageNumber > 1);
        // A CurrentPageNumber of 0 means no page is shown. The upper bound treats page numbers as
        // running from 1 to Pages.Count.
        NextPageCommand = new HomeCommand(NavigateToNextPage,
            () => _model.CurrentPageNumber > 0 && _model.CurrentPageNumber < _model.Pages.Count);
        SaveSelectedMarkupAsToolTemplateCommand = new HomeCommand(SaveSelectedMarkupAsToolTemplate,
            () => CanSaveSelectedMarkupAsToolTemplate);
        ApplyLastToolTemplateCommand = new HomeCommand(ApplyLastToolTemplate,
            () => HasLastUsedToolTemplate && _model.HasDocument);
        ApplySelectedMarkupTemplateCommand = new HomeCommand(ApplySelectedMarkupTemplate,
            () => CanApplySelectedMarkupTemplate);
        // The parameter is not checked here. ApplyToolTemplate ignores null and templates that are
        // not in the current document.
        ApplyToolTemplateCommand = new HomeCommand<ToolTemplateModel>(ApplyToolTemplate,
            a => _model.HasDocument);
        // No predicate. DeleteToolTemplate ignores null and templates that are not in the current
        // document.
        DeleteToolTemplateCommand = new HomeCommand<ToolTemplateModel>(DeleteToolTemplate);
        // Writes the mode straight to the model. Model_PropertyChanged then raises the dependent
        // properties and schedules a rebuild. Unlike the ActiveDataView setter, this does not open
        // the data panel.
        ChangeDataViewModeCommand = new HomeCommand<DataViewMode?>(
            mode => { if (mode.HasValue) _model.SelectedDataViewMode = mode.Value; });
        AddCustomColumnCommand = new HomeCommand<CustomColumnKind?>(
            kind => { if (kind.HasValue) AddCustomColumn(kind.Value); });
        RemoveCustomColumnCommand = new HomeCommand<CustomColumnModel>(RemoveCustomColumn);
        ToggleColumnCommand = new HomeCommand<TableColumnOptionModel>(ToggleTableColumnVisibility);
        // The specification commands write document properties, and Document_PropertyChanged
        // reacts to them.
        CreateSpecificationCommands();
        // The four view commands depend only on a loaded page source. The CurrentPageSource setter
        // calls RaiseCommandStates, so they follow page loads and load failures.
        FitPageCommand = new HomeCommand(() => RequestViewAction(ViewAction.FitPage),
            () => CurrentPageSource is not null);
        ZoomInCommand = new HomeCommand(() => RequestViewAction(ViewAction.ZoomIn),
            () => CurrentPageSource is not null);
        ZoomOutCommand = new HomeCommand(() => RequestViewAction(ViewAction.ZoomOut),
            () => CurrentPageSource is not null);
        ActualSizeCommand = new HomeCommand(() => RequestViewAction(ViewAction.ActualSize),
            () => CurrentPageSource is not null);
        CreateExportCommands();
    }

    /// <summary>
    /// Raised synchronously on the caller's thread. If no handler is attached, nothing happens.
    /// </summary>
    private void RequestViewAction(ViewAction action)
    {
        ViewActionRequested?.Invoke(this, new ViewActionEventArgs(action));
    }

    /// <summary>
    /// Without a document the setter ignores the value but still raises PropertyChanged, so a bound
    /// control reads _model.SelectedTool again and shows the tool actually in use.
    /// </summary>
    public TakeoffToolType ActiveTool
    {
        get => _model.SelectedTool;
        set
        {
            if (_model.HasDocument)
                ChangeTool(value);
            RaisePropertyChanged(nameof(ActiveTool));
        }
    }

    /// <summary>
    /// Choosing a data view also opens the data panel. Both model writes reach
    /// Model_PropertyChanged, which schedules the rebuild for the new mode.
    /// </summary>
    public DataViewMode ActiveDataView
    {
        get => _model.SelectedDataViewMode;
        set
        {
            _model.SelectedDataViewMode = value;
            _model.IsDataPanelVisible = true;
            RaisePropertyChanged(nameof(ActiveDataView));
        }
    }

    /// <summary>
    /// Switching tools disarms any pending tool template and ends count continuation, so the next
    /// click starts a fresh markup with no inherited properties. PreviewMeasurement is set to the
    /// tool's instruction text, or cleared for tools without one.
    /// </summary>
    public void ChangeTool(TakeoffToolType tool)
    {
        _activeToolTemplateId = Guid.Empty;
        _countContinuationTemplate = null;
        _model.SelectedTool = tool;
        // The hint string is chosen by tool. Polyline and Polygon share one hint. Any tool not
        // listed, including Select, clears the preview text.
        _model.PreviewMeasurement = tool switch
        {
            TakeoffToolType.Count => "Броене: щракнете за всяка точка; Esc приключва.",
            TakeoffToolType.Text => "Арм.: щракнете на чертежа и въведете армировката, например 10N12x199; Esc приключва.",
            TakeoffToolType.CalibrateScale => "Калибрация: посочете две точки с известно разстояние между тях.",
            TakeoffToolType.Polyline or TakeoffToolType.PolygonArea => "Щракнете за всяка точка; двоен клик или Enter приключва, Esc отказва.",
            TakeoffToolType.Series => "През стъпка: очертайте полето - първата страна е опората (стреха, стена), по нея се мери стъпката; двоен клик или Enter затваря. Стъпката, посоката, сечението и материалът се сменят в таблицата.",
            TakeoffToolType.Space => "Изрез: начертайте контура върху площта; двоен клик или Enter пробива отвора в нея. Изрезите може да са много; Esc приключва.",
            _ => null
        };
    }

    /// <summary>
    /// Returns early until CreateCommands has created the commands. The Can... properties at the
    /// end are plain computed getters with no change notification of their own, so they must be
    /// raised here together with the commands.
    /// </summary>
    private void RaiseCommandStates()
    {
        if (ChangeToolCommand is null)
            return;

        ChangeToolCommand.RaiseCanExecuteChanged();
        DeleteSelectedMarkupCommand.RaiseCanExecuteChanged();
        ClearSelectionCommand.RaiseCanExecuteChanged();
        CopyMarkupCommand.RaiseCanExecuteChanged();
        CutMarkupCommand.RaiseCanExecuteChanged();
        ContinueCountCommand.RaiseCanExecuteChanged();
        ArrangeCommand.RaiseCanExecuteChanged();
        AreaOperationCommand.RaiseCanExecuteChanged();
        DeleteSelectedPageCommand.RaiseCanExecuteChanged();
        RenameSelectedPageCommand.RaiseCanExecuteChanged();
        TrimSelectedPageCommand.RaiseCanExecuteChanged();
        ClearTrimCommand.RaiseCanExecuteChanged();
        PreviousPageCommand.RaiseCanExecuteChanged();
        NextPageCommand.RaiseCanExecuteChanged();
        SaveSelectedMarkupAsToolTemplateCommand.RaiseCanExecuteChanged();
        ApplyLastToolTemplateCommand.RaiseCanExecuteChanged();
        ApplySelectedMarkupTemplateCommand.RaiseCanExecuteChanged();
        ApplyToolTemplateCommand.RaiseCanExecuteChanged();
        FitPageCommand.RaiseCanExecuteChanged();
        ZoomInCommand.RaiseCanExecuteChanged();
        ZoomOutCommand.RaiseCanExecuteChanged();
        ActualSizeCommand.RaiseCanExecuteChanged();
        ExportPdfCommand.RaiseCanExecuteChanged();
        ExportExcelCommand.RaiseCanExecuteChanged();
        ExportCsvCommand.RaiseCanExecuteChanged();
        RaisePropertyChanged(nameof(CanArrangeSelectedMarkup));
        RaisePropertyChanged(nameof(CanBringSelectedMarkupToFront));
        RaisePropertyChanged(nameof(CanBringSelectedMarkupForward));
        RaisePropertyChanged(nameof(CanSendSelectedMarkupBackward));
        RaisePropertyChanged(nameof(CanSendSelectedMarkupToBack));
        RaisePropertyChanged(nameof(CanRunSelectedAreaBooleanOperations));
    }

    /// <summary>
    /// False limits the table, summary, report and schedules to the current page. True includes
    /// every page.
    /// </summary>
    private bool _showAllDrawings;

    /// <summary>
    /// Equal values return early. A change re-filters the table and schedules a rebuild of every
    /// other view.
    /// </summary>
    public bool ShowAllDrawings
    {
        get => _showAllDrawings;
        set
        {
            if (_showAllDrawings == value) return;
            _showAllDrawings = value;
            RaisePropertyChanged(nameof(ShowAllDrawings));
            RaisePropertyChanged(nameof(IsRebarDrawingFilterVisible));
            RefreshScope();
        }
    }

    /// <summary>
    /// In current-page mode RebarScopePage ignores the drawing filter, so the filter is shown only
    /// when all drawings are in scope.
    /// </summary>
    public bool IsRebarDrawingFilterVisible => _showAllDrawings;

    /// <summary>
    /// Items that are not a MarkupModel arrive here as null and are treated as out of scope.
    /// </summary>
    private bool IsInScope(MarkupModel? markup)
        => markup is not null && (_showAllDrawings || markup.PageNumber == _model.CurrentPageNumber);

    /// <summary>
    /// Returns a snapshot list, so builders that receive it are not affected by later edits to the
    /// collection.
    /// </summary>
    private IList<MarkupModel> ScopedMarkups()
        => _showAllDrawings
            ? _model.Markups.ToList()
            : _model.Markups.Where(IsInScope).ToList();

    /// <summary>
    /// Counts every markup in scope, calibration markups included. For example, four markups on
    /// page 2 while page 2 is shown gives the count 4 with the per-drawing wording.
    /// </summary>
    public string ScopeCountText
    {
        get
        {
            int count = _showAllDrawings
                ? _model.Markups.Count
                : _model.Markups.Count(IsInScope);
            return string.Format(CultureInfo.CurrentCulture,
                _showAllDrawings ? "{0} маркировки - всички чертежи" : "{0} маркировки на чертежа", count);
        }
    }

    /// <summary>
    /// _tableView is built lazily. _tableViewSource remembers which collection instance it wraps,
    /// so a new document's Markups collection forces a new view.
    /// </summary>
    private ListCollectionView? _tableView;
    private IList? _tableViewSource;
    private ListCollectionView? _summaryView;
    private ListCollectionView? _rebarView;
    private DataGroupOptionModel? _selectedGroupOption;
    private DataGroupOptionModel? _selectedRebarGroupOption;

    /// <summary>
    /// The filter lambda reads _showAllDrawings and CurrentPageNumber each time it runs, so
    /// changing either needs an explicit Refresh (see RefreshScope). Live filtering on PageNumber
    /// and live grouping on the grouped properties keep rows in the right place when those
    /// properties of a markup change, without a full refresh.
    /// </summary>
    public System.ComponentModel.ICollectionView TableMarkups
    {
        get
        {
            if (_tableView is null || _tableViewSource != _model.Markups)
            {
                _tableViewSource = _model.Markups;
                _tableView = new ListCollectionView(_model.Markups)
                {
                    Filter = item => IsInScope(item as MarkupModel)
                };
                _tableView.IsLiveFiltering = true;
                _tableView.LiveFilteringProperties.Add(nameof(MarkupModel.PageNumber));
                _tableView.IsLiveGrouping = true;
                _tableView.LiveGroupingProperties.Add(nameof(MarkupModel.Subject));
                _tableView.LiveGroupingProperties.Add(nameof(MarkupModel.Type));
                _tableView.LiveGroupingProperties.Add(nameof(MarkupModel.Unit));
                _tableView.LiveGroupingProperties.Add(nameof(MarkupModel.PageNumber));
                ApplyGrouping(_tableView, _selectedGroupOption);
            }
            return _tableView;
        }
    }

    /// <summary>
    /// Replaced by a new view on every Total-mode rebuild. The setter casts, so only a
    /// ListCollectionView or null may be assigned.
    /// </summary>
    public System.ComponentModel.ICollectionView? SummaryView
    {
        get => _summaryView;
        private set { _summaryView = (ListCollectionView?)value; RaisePropertyChanged(nameof(SummaryView)); }
    }

    /// <summary>
    /// Replaced by a new view on every Rebar-mode rebuild, with the selected rebar grouping already
    /// applied.
    /// </summary>
    public System.ComponentModel.ICollectionView? RebarRowsView
    {
        get => _rebarView;
        private set { _rebarView = (ListCollectionView?)value; RaisePropertyChanged(nameof(RebarRowsView)); }
    }

    /// <summary>
    /// Returns 0 (all pages) when all drawings are shown and the filter is on "all". In
    /// current-page mode a CurrentPageNumber of 0 is raised to 1.
    /// </summary>
    private int RebarScopePage
        => _showAllDrawings ? RebarPageFilter : Math.Max(1, _model.CurrentPageNumber);

    /// <summary>
    /// The table is re-filtered immediately. The summary, report and schedules are rebuilt on the
    /// next dispatcher pass through RequestDataRefresh.
    /// </summary>
    private void RefreshScope()
    {
        _tableView?.Refresh();
        RaisePropertyChanged(nameof(ScopeCountText));
        RequestDataRefresh();
    }

    /// <summary>
    /// Both lists are static arrays shared by every instance. Each has a no-grouping entry at index
    /// 0.
    /// </summary>
    public IList<DataGroupOptionModel> GroupOptions { get => MarkupGroupOptions; }

    public IList<DataGroupOptionModel> RebarGroupOptionList { get => RebarGroupOptions; }

    /// <summary>
    /// While nothing has been chosen, the getter returns the first option, which has no grouping
    /// levels. The setter regroups both the table and the summary view, because they share one
    /// markup grouping choice.
    /// </summary>
    public DataGroupOptionModel SelectedGroupOption
    {
        get => _selectedGroupOption ?? MarkupGroupOptions[0];
        set
        {
            _selectedGroupOption = value;
            RaisePropertyChanged(nameof(SelectedGroupOption));
            RaisePropertyChanged(nameof(IsGrouped));
            RaisePropertyChanged(nameof(GroupButtonText));
            if (_tableView is not null) ApplyGrouping(_tableView, value);
            if (_summaryView is not null) ApplyGrouping(_summaryView, value);
        }
    }

    /// <summary>
    /// The rebar grouping is kept separately from the markup grouping, because its levels
    /// (Diameter, Shape) refer to RebarScheduleRow properties.
    /// </summary>
    public DataGroupOptionModel SelectedRebarGroupOption
    {
        get => _selectedRebarGroupOption ?? RebarGroupOptions[0];
        set
        {
            _selectedRebarGroupOption = value;
            RaisePropertyChanged(nameof(SelectedRebarGroupOption));
            RaisePropertyChanged(nameof(IsGrouped));
            RaisePropertyChanged(nameof(GroupButtonText));
            if (_rebarView is not null) ApplyGrouping(_rebarView, value);
        }
    }

    /// <summary>
    /// Follows whichever grouping belongs to the current mode. The rebar choice applies only in
    /// Rebar mode.
    /// </summary>
    public bool IsGrouped
        => (_model.SelectedDataViewMode == DataViewMode.Rebar ? SelectedRebarGroupOption : SelectedGroupOption)
            .Levels.Count > 0;

    /// <summary>
    /// An option with no levels shows the plain button label. Any other option shows a prefix
    /// followed by its DisplayName.
    /// </summary>
    public string GroupButtonText
    {
        get
        {
            var option = _model.SelectedDataViewMode == DataViewMode.Rebar
                ? SelectedRebarGroupOption : SelectedGroupOption;
            return option.Levels.Count == 0 ? "Групирай" : "Групи: " + option.DisplayName;
        }
    }

    /// <summary>
    /// Incremented on each rebuild that reaches the visible data panel, and published as
    /// SubtotalVersion so anything bound to it is notified after the rows change.
    /// </summary>
    private int _subtotalVersion;

    public int SubtotalVersion => _subtotalVersion;

    private void BumpSubtotals()
    {
        _subtotalVersion++;
        RaisePropertyChanged(nameof(SubtotalVersion));
    }

    /// <summary>
    /// DeferRefresh turns the clearing and adding into a single refresh when the using block ends.
    /// A null option leaves the view ungrouped and unsorted, and returning inside the block still
    /// disposes it. Each level adds a group description keyed by DataGroupKeyConverter plus an
    /// ascending sort on the same property. For example, Drawing then Subject groups by PageNumber,
    /// then Subject, with pages ascending.
    /// </summary>
    private void ApplyGrouping(ListCollectionView? view, DataGroupOptionModel? option)
    {
        if (view is null) return;
        using (view.DeferRefresh())
        {
            view.GroupDescriptions.Clear();
            view.SortDescriptions.Clear();
            if (option is null) return;
            foreach (DataGroupLevel level in option.Levels)
            {
                view.GroupDescriptions.Add(new PropertyGroupDescription(
                    GroupProperty(level), new DataGroupKeyConverter(this, level)));
                view.SortDescriptions.Add(new SortDescription(GroupProperty(level), ListSortDirection.Ascending));
            }
        }
    }

    /// <summary>
    /// Diameter and Shape name RebarScheduleRow properties and only make sense in the rebar view.
    /// An unknown level yields an empty property name.
    /// </summary>
    private static string GroupProperty(DataGroupLevel level)
        => level switch
        {
            DataGroupLevel.Drawing => nameof(MarkupModel.PageNumber),
            DataGroupLevel.Subject => nameof(MarkupModel.Subject),
            DataGroupLevel.Type => nameof(MarkupModel.Type),
            DataGroupLevel.Unit => nameof(MarkupModel.Unit),
            DataGroupLevel.Diameter => nameof(RebarScheduleRow.Diameter),
            DataGroupLevel.Shape => nameof(RebarScheduleRow.ShapeName),
            _ => string.Empty
        };

    /// <summary>
    /// Builds the header text for one group key. A Drawing value that is not an int is shown as
    /// page 0. A Diameter of 12 prints as "Ø12" and 12.5 as "Ø12.5", using the current culture's
    /// decimal separator. Blank Subject or Unit values get their placeholder labels, and other
    /// levels fall back to the trimmed text or a dash.
    /// </summary>
    internal string DescribeGroupKey(DataGroupLevel level, object? value)
        => level switch
        {
            DataGroupLevel.Drawing =>
                string.Format(CultureInfo.CurrentCulture, "{0}. {1}",
                    value is int page ? page : 0, ResolveDrawingName(value is int p ? p : 0)),
            DataGroupLevel.Type => value is Enum type ? QuantitiesText.Describe(type) : string.Empty,
            DataGroupLevel.Diameter => value is double d
                ? "Ø" + d.ToString("0.#", CultureInfo.CurrentCulture)
                : string.Empty,
            DataGroupLevel.Subject =>
                ((value as string) ?? string.Empty).Trim() is { Length: > 0 } subject ? subject : "Без име",
            DataGroupLevel.Unit =>
                ((value as string) ?? string.Empty).Trim() is { Length: > 0 } unit ? unit : "Без мярка",
            _ => ((value as string) ?? string.Empty).Trim() is { Length: > 0 } text ? text : "—"
        };

    /// <summary>
    /// Flattens a possibly nested group into its leaf rows. The row type of the first match decides
    /// the summary: rebar rows, then steel, then timber, then markups and summary rows. For
    /// example, two rebar rows with counts 4 and 6, lengths 10.50 and 3.20 m and weights 9.32 and
    /// 2.84 kg give 2 positions, 10 pieces, 13.70 m and 12.16 kg.
    /// </summary>
    internal static string DescribeSubtotal(CollectionViewGroup group)
    {
        List<object> leaves = new();
        CollectLeaves(group, leaves);
        CultureInfo culture = CultureInfo.CurrentCulture;
        List<RebarScheduleRow> rebar = leaves.OfType<RebarScheduleRow>().ToList();
        if (rebar.Count > 0)
            return string.Format(culture, "{0} поз. · {1:N0} бр. · {2:N2} m · {3:N2} kg",
                rebar.Count, rebar.Sum(x => x.Count), rebar.Sum(x => x.TotalLength), rebar.Sum(x => x.Weight));
        List<SteelScheduleRow> steel = leaves.OfType<SteelScheduleRow>().ToList();
        if (steel.Count > 0)
        {
            // The section is read from the first row, because the steel view groups by
            // SectionTitle and each group therefore holds one section. When total rows are present
            // only they are summed. For example, part rows of 5 and 7 kg with a total row of 12 kg
            // give 12 kg, not 24.
            SteelScheduleSection section = steel[0].Section;
            // Чертежни бележки не допринасят нито с бройки, нито с тегло.
            if (section == SteelScheduleSection.Problems)
                return string.Format(culture, "{0} маркировки", steel.Count);
            // Плочите са последният ред (сборът); другите редове са части от него.
            double kilograms = section == SteelScheduleSection.Plates
                ? steel[steel.Count - 1].Weight
                : steel.Any(x => x.IsTotal)
                    ? steel.Where(x => x.IsTotal).Sum(x => x.Weight)
                    : steel.Sum(x => x.Weight);
            return string.Format(culture, "{0:N2} kg", kilograms);
        }
        // The row kind is read from the first row, because the timber view groups by KindName.
        // Surface rows report area and volume; other kinds report pieces, length and volume.
        List<TimberScheduleRow> timber = leaves.OfType<TimberScheduleRow>().ToList();
        if (timber.Count > 0)
        {
            if (timber[0].Kind == TimberRowKind.Board)
                return string.Format(culture, "{0} поз. · {1:N2} m² · {2:N3} m³",
                    timber.Count, timber.Sum(x => x.Area), timber.Sum(x => x.Volume));
            return string.Format(culture, "{0} поз. · {1:N0} бр. · {2:N2} m · {3:N3} m³",
                timber.Count, timber.Sum(x => x.Count), timber.Sum(x => x.TotalLength), timber.Sum(x => x.Volume));
        }
        // Обобщен ред вече носи бройката (MarkupCount), не е отделна маркировка -
        // иначе под-итог за чертеж/предмет я брои два пъти.
        var parts = new List<Tuple<string, double>>();
        // A MarkupModel leaf counts as one markup, while a summary row adds its MarkupCount.
        // Quantities are summed per unit. Calibration and area-cut markups are counted but add no
        // quantity, and rows with an empty unit add nothing either.
        int markups = 0;
        foreach (object item in leaves)
        {
            if (item is MarkupModel markup)
            {
                markups++;
                if (markup.Type is not MarkupType.Calibration && markup.Type is not MarkupType.Space &&
                    !string.IsNullOrEmpty(markup.Unit))
                    parts.Add(Tuple.Create(markup.Unit, markup.Quantity));
            }
            else if (item is ReportRowBase summary)
            {
                markups += summary.MarkupCount;
                if (!string.IsNullOrEmpty(summary.Unit))
                    parts.Add(Tuple.Create(summary.Unit, summary.Quantity));
            }
        }
        // Example: markups of 12.5 m and 3 m plus one of 4 m² give a count of 3, then 15.50 m and
        // 4.00 m². Units are listed in current-culture order and joined with a middle dot.
        var pieces = new List<string> { string.Format(culture, "{0} маркировки", markups) };
        pieces.AddRange(parts
            .GroupBy(x => x.Item1).OrderBy(x => x.Key, StringComparer.CurrentCulture)
            .Select(x => string.Format(culture, "{0:N2} {1}", x.Sum(y => y.Item2), x.Key)));
        return string.Join(" · ", pieces);
    }

    /// <summary>
    /// Walks the groups depth first and keeps the order in which the view lists items, so leaves
    /// come out in display order.
    /// </summary>
    private static void CollectLeaves(CollectionViewGroup group, IList<object> leaves)
    {
        foreach (object item in group.Items)
        {
            if (item is CollectionViewGroup sub)
                CollectLeaves(sub, leaves);
            else
                leaves.Add(item);
        }
    }

    /// <summary>
    /// The whole collection is replaced on every Report-mode rebuild, not edited in place.
    /// </summary>
    public ObservableCollection<ReportRowModel> ReportRows
    {
        get => _reportRows;
        private set => SetProperty(ref _reportRows, value);
    }

    /// <summary>
    /// Holds the standard options first. SyncCustomColumnOptions then appends one option per
    /// document custom column, each marked by its CustomColumn reference.
    /// </summary>
    private readonly ObservableCollection<TableColumnOptionModel> _tableColumnOptions
        = new ObservableCollection<TableColumnOptionModel>(CreateStandardColumnOptions());

    public ObservableCollection<TableColumnOptionModel> TableColumnOptions => _tableColumnOptions;

    public ObservableCollection<ReportTypeFilterOptionModel> ReportTypeFilters => _reportTypeFilters;

    public ObservableCollection<GroupingFieldOptionModel> ReportGroupFields => _reportGroupFields;

    /// <summary>
    /// Only a real change (SetProperty returns true) schedules a rebuild.
    /// </summary>
    public ReportTypeFilterOptionModel? SelectedReportTypeFilter
    {
        get => _selectedReportTypeFilter;
        set { if (SetProperty(ref _selectedReportTypeFilter, value)) RequestDataRefresh(); }
    }

    /// <summary>
    /// Only a real change schedules a rebuild. The key is passed to BuildReport as the report's
    /// grouping field.
    /// </summary>
    public GroupingFieldOptionModel? SelectedReportGroupField
    {
        get => _selectedReportGroupField;
        set { if (SetProperty(ref _selectedReportGroupField, value)) RequestDataRefresh(); }
    }

    public ObservableCollection<RebarDrawingFilterModel> RebarDrawingFilters => _rebarDrawingFilters;

    /// <summary>
    /// Compared by reference. While RefreshRebarDrawingFilters repopulates the list it runs inside
    /// a rebuild, so the flag stops the setter from scheduling another one.
    /// </summary>
    public RebarDrawingFilterModel? SelectedRebarDrawingFilter
    {
        get => _selectedRebarDrawingFilter;
        set
        {
            if (ReferenceEquals(_selectedRebarDrawingFilter, value)) return;
            _selectedRebarDrawingFilter = value;
            RaisePropertyChanged(nameof(SelectedRebarDrawingFilter));
            if (!_isRefreshingRebarFilters) RequestDataRefresh();
        }
    }

    /// <summary>
    /// 0 stands for all drawings, and also applies when nothing is selected.
    /// </summary>
    public int RebarPageFilter => _selectedRebarDrawingFilter?.PageNumber ?? 0;

    /// <summary>
    /// Lists one option per page that holds rebar markups, after an "all drawings" entry with page
    /// 0. The previous page stays selected if it still has rebar; otherwise "all" is selected. For
    /// example, with page 3 selected and rebar on pages 1 and 3, the options are all, 1 and 3, and
    /// page 3 stays selected. New option objects are created every time, so the selection setter
    /// always sees a new reference; the flag keeps that from looping into endless rebuilds.
    /// </summary>
    private void RefreshRebarDrawingFilters()
    {
        int selectedPage = RebarPageFilter;
        var options = _model.Markups.Where(x => x.Type == MarkupType.Text)
            .GroupBy(x => x.PageNumber).OrderBy(x => x.Key)
            .Select(x => new RebarDrawingFilterModel
            {
                PageNumber = x.Key,
                DisplayName = string.Format("{0}. {1}", x.Key, ResolveDrawingName(x.Key))
            })
            .ToList();
        _isRefreshingRebarFilters = true;
        try
        {
            _rebarDrawingFilters.Clear();
            _rebarDrawingFilters.Add(new RebarDrawingFilterModel { PageNumber = 0, DisplayName = "Всички чертежи" });
            foreach (RebarDrawingFilterModel item in options) _rebarDrawingFilters.Add(item);
            SelectedRebarDrawingFilter = _rebarDrawingFilters.FirstOrDefault(x => x.PageNumber == selectedPage)
                ?? _rebarDrawingFilters[0];
        }
        finally
        {
            _isRefreshingRebarFilters = false;
        }
    }

    /// <summary>
    /// Rebuilt on each Rebar-mode rebuild for the current scope page.
    /// </summary>
    public RebarSchedule? RebarSchedule
    {
        get => _rebarSchedule;
        private set { _rebarSchedule = value; RaisePropertyChanged(nameof(RebarSchedule)); }
    }

    private ObservableCollection<ReportRowModel> _reportRows = new ObservableCollection<ReportRowModel>();
    private readonly ObservableCollection<ReportTypeFilterOptionModel> _reportTypeFilters
        = new ObservableCollection<ReportTypeFilterOptionModel>();
    private readonly ObservableCollection<GroupingFieldOptionModel> _reportGroupFields
        = new ObservableCollection<GroupingFieldOptionModel>();
    /// <summary>
    /// The template applied to the next markup drawn. Guid.Empty means none. AddMarkup clears it
    /// after one use, as do ChangeTool, CancelActiveTool and document attachment.
    /// </summary>
    private Guid _activeToolTemplateId = Guid.Empty;
    private ReportTypeFilterOptionModel? _selectedReportTypeFilter;
    private GroupingFieldOptionModel? _selectedReportGroupField;
    private RebarSchedule? _rebarSchedule;
    private RebarDrawingFilterModel? _selectedRebarDrawingFilter;
    /// <summary>
    /// True only while RefreshRebarDrawingFilters rebuilds the filter list.
    /// </summary>
    private bool _isRefreshingRebarFilters;

    /// <summary>
    /// Runs from the dispatcher callback queued by RequestDataRefresh. The steel takeoff and the
    /// tab and column visibility are refreshed even when the data panel is hidden. Everything else
    /// is rebuilt only for a visible panel, and only for the mode now selected.
    /// </summary>
    private void RebuildDataViews()
    {
        IList<CustomColumnModel> columns = _model.Document.CustomColumns.ToList();
        // Runs before the column, tab and schedule refreshes below, which all read the document
        // after it.
        SteelTakeoff.Apply(_model.Document);
        RefreshSteelColumns();
        RefreshSpecificationTabs();
        // Nothing else is built while the panel is hidden. Showing the panel changes
        // IsDataPanelVisible, which requests a new rebuild.
        if (!_model.IsDataPanelVisible)
            return;

        RaisePropertyChanged(nameof(ScopeCountText));
        BumpSubtotals();
        // The drawing filters are refreshed first so that RebarScopePage reads the selection that
        // survived the refresh.
        if (_model.SelectedDataViewMode == DataViewMode.Rebar)
        {
            RefreshRebarDrawingFilters();
            // A scope page of 0 builds the schedule from every page.
            RebarSchedule = RebarSchedule.Build(_model.Document, RebarScopePage);
            var view = new ListCollectionView(RebarSchedule.Rows.ToList());
            ApplyGrouping(view, SelectedRebarGroupOption);
            RebarRowsView = view;
        }
        if (_model.SelectedDataViewMode == DataViewMode.Timber) RebuildTimberView();
        if (_model.SelectedDataViewMode == DataViewMode.Steel) RebuildSteelView();
        // A new summary row collection and a new grouped view replace the old ones, using the
        // markup grouping choice shared with the table.
        if (_model.SelectedDataViewMode == DataViewMode.Total)
        {
            _model.SummaryRows = new ObservableCollection<QuantitySummaryRowModel>(
                QuantitiesReports.BuildSummary(ScopedMarkups(), columns));
            var view = new ListCollectionView(_model.SummaryRows);
            ApplyGrouping(view, SelectedGroupOption);
            SummaryView = view;
        }
        // A null filter or a null SubjectName reports all names. IsBlankSubject limits the report
        // to unnamed markups. The selected group field key decides how report rows are grouped.
        if (_model.SelectedDataViewMode == DataViewMode.Report)
        {
            var filter = _selectedReportTypeFilter;
            ReportRows = new ObservableCollection<ReportRowModel>(
                QuantitiesReports.BuildReport(ScopedMarkups(), columns,
                    filter?.SubjectName, filter?.IsBlankSubject == true,
                    _selectedReportGroupField?.Key));
        }
    }

    /// <summary>
    /// The options are built as: "all names" first, then the distinct trimmed subjects compared
    /// without case and sorted, then "no name" if any reportable markup has a blank subject.
    /// Distinct keeps the first spelling seen, so "Wall", "wall " and "Slab" give all, Slab, Wall.
    /// If the new list matches the current one by display name and blank flag, the method returns
    /// and the selection stays as it is.
    /// </summary>
    private void RefreshReportTypeFilters()
    {
        ReportTypeFilterOptionModel? previous = _selectedReportTypeFilter;
        List<MarkupModel> reportable = QuantitiesReports.ReportableMarkups(_model.Markups).ToList();
        var names = reportable.Select(x => x.Subject?.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.CurrentCultureIgnoreCase).OrderBy(x => x, StringComparer.CurrentCultureIgnoreCase).ToList();
        var options = new List<ReportTypeFilterOptionModel> { new() { DisplayName = "Всички имена" } };
        options.AddRange(names.Select(name => new ReportTypeFilterOptionModel { DisplayName = name, SubjectName = name }));
        if (reportable.Any(x => string.IsNullOrWhiteSpace(x.Subject)))
            options.Add(new ReportTypeFilterOptionModel { DisplayName = "Без име", IsBlankSubject = true });
        if (options.Count == _reportTypeFilters.Count && options.Zip(_reportTypeFilters, (a, b) => a.DisplayName == b.DisplayName && a.IsBlankSubject == b.IsBlankSubject).All(x => x))
            return;
        _reportTypeFilters.Clear();
        foreach (ReportTypeFilterOptionModel option in options)
            _reportTypeFilters.Add(option);
        // The previous choice is found again by subject (ignoring case) and blank flag. If it has
        // gone, the first option, "all names", is selected.
        ReportTypeFilterOptionModel? match = previous is null ? null
            : _reportTypeFilters.FirstOrDefault(x => x.IsBlankSubject == previous.IsBlankSubject && string.Equals(x.SubjectName, previous.SubjectName, StringComparison.CurrentCultureIgnoreCase));
        SelectedReportTypeFilter = match ?? _reportTypeFilters.FirstOrDefault();
    }

    /// <summary>
    /// The list is rebuilt every time: ten fixed fields, then one entry per custom column keyed
    /// "custom:" plus the column key. The previous key is restored if present; otherwise
    /// DrawingName is used, which is also the default on first use.
    /// </summary>
    private void RefreshReportGroupFields()
    {
        var options = new List<GroupingFieldOptionModel>
        {
            new() { Key = "Type", DisplayName = "Вид" },
            new() { Key = "DrawingName", DisplayName = "Чертеж" },
            new() { Key = "Subject", DisplayName = "Предмет" },
            new() { Key = "Unit", DisplayName = "Мярка" },
            new() { Key = "Height", DisplayName = "Височина" },
            new() { Key = "Width", DisplayName = "Ширина" },
            new() { Key = "Material", DisplayName = "Материал" },
            new() { Key = "Profile", DisplayName = "Профил" },
            new() { Key = "Grade", DisplayName = "Клас" },
            new() { Key = "Mark", DisplayName = "Марка" }
        };
        options.AddRange(_model.Document.CustomColumns.Select(column => new GroupingFieldOptionModel
        {
            Key = "custom:" + column.Key,
            DisplayName = column.Header
        }));
        string previousKey = _selectedReportGroupField?.Key ?? "DrawingName";
        _reportGroupFields.Clear();
        foreach (GroupingFieldOptionModel option in options)
            _reportGroupFields.Add(option);
        GroupingFieldOptionModel? match = _reportGroupFields.FirstOrDefault(x => x.Key == previousKey)
            ?? _reportGroupFields.FirstOrDefault(x => x.Key == "DrawingName");
        SelectedReportGroupField = match;
    }

    /// <summary>
    /// Each pair is a key and a header. Every standard column starts visible, and these options
    /// have no CustomColumn, so they are not custom.
    /// </summary>
    private static IEnumerable<TableColumnOptionModel> CreateStandardColumnOptions()
    {
        return new[]
        {
            new[] { "page", "Стр." }, new[] { "type", "Вид" }, new[] { "color", "Цвят" }, new[] { "visible", "Видим" }, new[] { "drawing", "Чертеж" },
            new[] { "subject", "Предмет" }, new[] { "text", "Запис" }, new[] { "quantity", "Количество" }, new[] { "unit", "Мярка" }, new[] { "height", "Височина" }, new[] { "width", "Ширина" }, new[] { "step", "Стъпка" }, new[] { "direction", "Посока" }, new[] { "material", "Материал" }, new[] { "profile", "Профил" }, new[] { "grade", "Клас" }, new[] { "mark", "Марка" },
            new[] { "metal", "Метал" }, new[] { "unitmass", "Маса на ед." }, new[] { "steelweight", "Тегло, kg" }, new[] { "surface", "Повърхност, m²" },
            new[] { "slope", "Наклон" }, new[] { "slopefactor", "К наклон" }, new[] { "length", "Дължина" }, new[] { "area", "Площ" }, new[] { "volume", "Обем" }, new[] { "framing", "Обрамчване" }, new[] { "notes", "Бележки" }
        }.Select(x => new TableColumnOptionModel { Key = x[0], Header = x[1], IsVisible = true });
    }

    /// <summary>
    /// All custom options are removed and rebuilt in the document's column order, so the option
    /// list always mirrors Document.CustomColumns. Visibility is copied from the column itself.
    /// </summary>
    private void SyncCustomColumnOptions()
    {
        foreach (TableColumnOptionModel option in _tableColumnOptions.Where(x => x.IsCustom).ToList())
            _tableColumnOptions.Remove(option);
        foreach (CustomColumnModel column in _model.Document.CustomColumns)
            _tableColumnOptions.Add(new TableColumnOptionModel
            {
                Key = "custom:" + column.Key,
                Header = column.Header,
                IsVisible = column.IsVisible,
                CustomColumn = column
            });
        RaisePropertyChanged(nameof(TableColumnOptions));
    }

    /// <summary>
    /// For a custom column the new visibility is written through to the column. Its PropertyChanged
    /// then reaches CustomColumn_PropertyChanged, which writes the same value back to the option.
    /// </summary>
    public void ToggleTableColumnVisibility(TableColumnOptionModel? option)
    {
        if (option is null) return;
        option.IsVisible = !option.IsVisible;
        if (option.CustomColumn is not null) option.CustomColumn.IsVisible = option.IsVisible;
        RaisePropertyChanged(nameof(TableColumnOptions));
    }

    /// <summary>
    /// A snapshot of the selected markups that accept a slope.
    /// </summary>
    public IList<MarkupModel> SelectedSlopeMarkups
        => _model.SelectedMarkups.Where(x => x.CanHaveSlope).ToList();

    /// <summary>
    /// A null kind clears the slope on every selected slope-capable markup. A kind opens the
    /// dialog, seeded from the primary markup if it accepts a slope and otherwise from the first
    /// such markup. Cancelling leaves all markups unchanged. Each markup receives its own clone, so
    /// editing one slope later does not change the others.
    /// </summary>
    public void EditSelectedSlope(SlopeKind? kind)
    {
        IList<MarkupModel> selected = SelectedSlopeMarkups;
        if (selected.Count == 0) return;
        MarkupSlopeModel? applied = null;
        if (kind.HasValue)
        {
            MarkupModel template = _model.SelectedMarkup is not null && selected.Contains(_model.SelectedMarkup)
                ? _model.SelectedMarkup : selected[0];
            applied = _dialogs.AskSlope(kind.Value, template.Slope);
            if (applied is null) return;
        }
        foreach (MarkupModel markup in selected)
            markup.Slope = applied?.Clone();
    }

    /// <summary>
    /// The dialog receives a snapshot of the existing columns. A cancelled dialog returns null and
    /// adds nothing.
    /// </summary>
    public void AddCustomColumn(CustomColumnKind kind)
    {
        CustomColumnModel? column = _dialogs.AskCustomColumn(kind, _model.Document.CustomColumns.ToList());
        if (column is not null) AddCustomColumn(column);
    }

    /// <summary>
    /// A blank key is replaced by one generated from the existing columns. Adding raises
    /// CustomColumns_CollectionChanged, which hooks the column and refreshes options, group fields,
    /// computed values and data.
    /// </summary>
    public void AddCustomColumn(CustomColumnModel column)
    {
        if (string.IsNullOrWhiteSpace(column.Key))
            column.Key = QuantitiesReports.CreateColumnKey(_model.Document.CustomColumns);
        _model.Document.CustomColumns.Add(column);
    }

    /// <summary>
    /// Only a column that belongs to this document is removed, and only after confirmation. Each
    /// markup's stored value for the column's key is deleted too. The collection change event
    /// handles all the UI refreshes.
    /// </summary>
    public void RemoveCustomColumn(CustomColumnModel? column)
    {
        if (column is null || !_model.Document.CustomColumns.Contains(column)) return;
        if (!_dialogs.Confirm(string.Format("Да се махне ли колоната „{0}“ със стойностите ѝ?", column.Header), "Махане на колона"))
            return;
        _model.Document.CustomColumns.Remove(column);
        foreach (MarkupModel markup in _model.Markups)
        {
            MarkupCustomValueModel? value = markup.CustomValues.FirstOrDefault(x => x.ColumnKey == column.Key);
            if (value is not null) markup.CustomValues.Remove(value);
        }
    }

    /// <summary>
    /// Subscribes to added columns and unsubscribes from removed ones, then resyncs everything that
    /// depends on the column set. The order matters: options and group fields are rebuilt before
    /// computed values are refreshed and the views rebuilt.
    /// </summary>
    private void CustomColumns_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems is not null)
            foreach (CustomColumnModel column in e.NewItems)
                column.PropertyChanged += CustomColumn_PropertyChanged;
        if (e.OldItems is not null)
            foreach (CustomColumnModel column in e.OldItems)
                column.PropertyChanged -= CustomColumn_PropertyChanged;
        SyncCustomColumnOptions();
        RefreshReportGroupFields();
        RefreshAllComputedColumns();
        RequestDataRefresh();
        RaiseCommandStates();
    }
    /// <summary>
    /// A visibility change only affects the table, so it is mirrored to the matching option and the
    /// handler stops there. Any other column property may change headers, keys or formulas, so
    /// options and group fields are rebuilt, which creates new option objects, and computed values
    /// are refreshed.
    /// </summary>
    private void CustomColumn_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not CustomColumnModel column) return;
        if (e.PropertyName == nameof(CustomColumnModel.IsVisible))
        {
            TableColumnOptionModel? option = _tableColumnOptions.FirstOrDefault(x => x.CustomColumn == column);
            if (option is not null) option.IsVisible = column.IsVisible;
            RaisePropertyChanged(nameof(TableColumnOptions));
            return;
        }
        SyncCustomColumnOptions();
        RefreshReportGroupFields();
        RefreshAllComputedColumns();
        RequestDataRefresh();
    }
    /// <summary>
    /// Skipped when no column is of kind Formula. Each markup's id is held in
    /// _markupsBeingRefreshed while its values are written, so the change events this raises do not
    /// re-enter Markup_PropertyChanged. The finally block releases the id even if the computation
    /// throws.
    /// </summary>
    private void RefreshAllComputedColumns()
    {
        List<CustomColumnModel> columns = _model.Document.CustomColumns.ToList();
        if (!columns.Any(x => x.Kind == CustomColumnKind.Formula)) return;
        foreach (MarkupModel markup in _model.Markups)
        {
            _markupsBeingRefreshed.Add(markup.Id);
            try { QuantitiesReports.RefreshComputedColumns(markup, columns); }
            finally { _markupsBeingRefreshed.Remove(markup.Id); }
        }
    }

    /// <summary>
    /// This is the document's own collection, so it changes with the document. AttachDocument
    /// raises the presentation properties after a swap.
    /// </summary>
    public ObservableCollection<ToolTemplateModel> ToolTemplates => _model.Document.ToolTemplates;

    public bool HasToolTemplates => ToolTemplates.Count > 0;

    /// <summary>
    /// Guid.Empty means no template has been used. An id whose template has since been deleted also
    /// yields null.
    /// </summary>
    private ToolTemplateModel? LastUsedToolTemplate
    {
        get
        {
            Guid id = _model.Document.LastUsedToolTemplateId;
            return id == Guid.Empty ? null : ToolTemplates.FirstOrDefault(x => x.Id == id);
        }
    }

    /// <summary>
    /// Resolves only with exactly one selected markup that records a template id still in the
    /// collection.
    /// </summary>
    private ToolTemplateModel? SelectedMarkupTemplate
    {
        get
        {
            MarkupModel? markup = _model.SelectedMarkups.Count == 1 ? _model.SelectedMarkup : null;
            return markup is not null && markup.ToolTemplateId != Guid.Empty
                ? ToolTemplates.FirstOrDefault(x => x.Id == markup.ToolTemplateId)
                : null;
        }
    }

    public bool HasLastUsedToolTemplate => LastUsedToolTemplate is not null;

    /// <summary>
    /// Only markup types that ToToolType maps to a tool can become templates; calibration markups
    /// and other unmapped types cannot.
    /// </summary>
    public bool CanSaveSelectedMarkupAsToolTemplate
        => _model.SelectedMarkups.Count == 1 && _model.SelectedMarkup is not null &&
           ToToolType(_model.SelectedMarkup.Type) is not null;

    public bool CanApplySelectedMarkupTemplate => SelectedMarkupTemplate is not null;

    /// <summary>
    /// Button text falls back to a fixed label while no template has been used.
    /// </summary>
    public string ToolTemplatesButtonText => LastUsedToolTemplate?.Name ?? "Последен";

    public string ApplyLastToolTemplateMenuHeader
        => LastUsedToolTemplate is { } last
            ? "Използвай последния: " + last.MenuHeader
            : "Използвай последния шаблон";

    public string ApplySelectedMarkupTemplateMenuHeader
        => SelectedMarkupTemplate is { } selected
            ? "Използвай шаблон: " + selected.Name
            : "Използвай този шаблон";

    /// <summary>
    /// Copies the markup's descriptive, size, steel, series and style values into a new template
    /// with a unique name. Slope and Style are cloned, so the template and the markup never share
    /// instances. The markup is linked to the template, which also becomes the last used one.
    /// </summary>
    public void SaveSelectedMarkupAsToolTemplate()
    {
        MarkupModel? markup = _model.SelectedMarkup;
        if (markup is null || ToToolType(markup.Type) is not { } toolType) return;

        var template = new ToolTemplateModel
        {
            Name = BuildUniqueToolTemplateName(markup),
            ToolType = toolType,
            Notes = markup.Notes,
            Height = markup.Height,
            Width = markup.Width,
            Step = markup.Step,
            Direction = markup.Direction,
            Material = markup.Material,
            Profile = markup.Profile,
            Grade = markup.Grade,
            Mark = markup.Mark,
            Density = markup.Density,
            Slope = markup.Slope?.Clone(),
            Style = markup.Style.Clone()
        };
        // Adding raises ToolTemplates_CollectionChanged, which assigns shortcut texts, so the
        // message below already shows the new template's shortcut.
        ToolTemplates.Add(template);
        markup.ToolTemplateId = template.Id;
        _model.Document.LastUsedToolTemplateId = template.Id;
        _model.PreviewMeasurement = string.Format("Шаблонът „{0}“ е запазен ({1}).",
            template.Name, template.ShortcutText);
        RaiseToolTemplatePresentationChanged();
    }

    /// <summary>
    /// Arms the template for the next markup drawn. The selection is cleared, count continuation
    /// ends, the template's tool is selected and it is recorded as last used. Templates not in this
    /// document are ignored.
    /// </summary>
    public void ApplyToolTemplate(ToolTemplateModel? template)
    {
        if (template is null || !ToolTemplates.Contains(template)) return;
        _activeToolTemplateId = template.Id;
        _countContinuationTemplate = null;
        SelectMarkup(null);
        _model.SelectedTool = template.ToolType;
        _model.Document.LastUsedToolTemplateId = template.Id;
        _model.PreviewMeasurement = template.ToolType == TakeoffToolType.Count
            ? string.Format("{0}: {1}. Щракнете за ново броене.",
                QuantitiesText.Describe(template.ToolType), template.Name)
            : string.Format("{0}: {1}. Начертайте елемента.",
                QuantitiesText.Describe(template.ToolType), template.Name);
        RaiseToolTemplatePresentationChanged();
        RaiseCommandStates();
    }

    /// <summary>
    /// Re-applies the template that the single selected markup was created from. It does nothing
    /// when there is none.
    /// </summary>
    public void ApplySelectedMarkupTemplate() => ApplyToolTemplate(SelectedMarkupTemplate);

    public void ApplyLastToolTemplate() => ApplyToolTemplate(LastUsedToolTemplate);

    /// <summary>
    /// Clears every reference to the template's id, meaning the armed template, the last-used id
    /// and each markup's link, so no later lookup returns a removed template. The removal renumbers
    /// shortcuts through ToolTemplates_CollectionChanged.
    /// </summary>
    public void DeleteToolTemplate(ToolTemplateModel? template)
    {
        if (template is null || !ToolTemplates.Contains(template)) return;

        if (_activeToolTemplateId == template.Id) _activeToolTemplateId = Guid.Empty;
        if (_model.Document.LastUsedToolTemplateId == template.Id)
            _model.Document.LastUsedToolTemplateId = Guid.Empty;
        ToolTemplates.Remove(template);
        foreach (MarkupModel markup in _model.Markups.Where(x => x.ToolTemplateId == template.Id))
            markup.ToolTemplateId = Guid.Empty;
        RaiseToolTemplatePresentationChanged();
    }

    /// <summary>
    /// Returns false when the key has no template, so the caller can handle the key in some other
    /// way.
    /// </summary>
    public bool TryActivateToolTemplateShortcut(Key key, ModifierKeys modifiers)
    {
        ToolTemplateModel? template = ResolveToolTemplateByShortcut(key, modifiers);
        if (template is null) return false;
        ApplyToolTemplate(template);
        return true;
    }

    /// <summary>
    /// Applies only when the armed template's tool produces the markup's type. Because ToMarkupType
    /// sends unmapped tools to Length, a Length template applies to Length markups. The subject
    /// comes from the template's name. Series step and direction are copied only when the
    /// template's step is above 0; otherwise the values from ApplyPreviousSeries remain. A slope is
    /// copied only when the markup accepts one, and otherwise cleared.
    /// </summary>
    private void ApplyActiveToolTemplate(MarkupModel markup)
    {
        ToolTemplateModel? template = _activeToolTemplateId == Guid.Empty ? null
            : ToolTemplates.FirstOrDefault(x => x.Id == _activeToolTemplateId);
        if (template is null || ToMarkupType(template.ToolType) != markup.Type) return;

        markup.Subject = template.Name;
        markup.Notes = template.Notes;
        markup.Height = template.Height;
        markup.Width = template.Width;
        markup.Material = template.Material;
        markup.Profile = template.Profile;
        markup.Grade = template.Grade;
        markup.Mark = template.Mark;
        markup.Density = template.Density;
        if (markup.IsSeries && template.Step > 0)
        {
            markup.Step = template.Step;
            markup.Direction = template.Direction;
        }
        markup.Slope = template.Slope is not null && markup.CanHaveSlope ? template.Slope.Clone() : null;
        markup.ToolTemplateId = template.Id;
        markup.Style = template.Style.Clone();
        _model.Document.LastUsedToolTemplateId = template.Id;
        RaiseToolTemplatePresentationChanged();
    }

    /// <summary>
    /// Assigns shortcut labels by position. Indexes 0 to 11 get F1 to F12, and 12 to 21 get Ctrl+1
    /// to Ctrl+9, then Ctrl+0. For example, index 12 is Ctrl+1, 21 is Ctrl+0 and 22 has no
    /// shortcut.
    /// </summary>
    private void RefreshToolTemplateShortcuts()
    {
        for (int index = 0; index < ToolTemplates.Count; index++)
        {
            ToolTemplateModel template = ToolTemplates[index];
            if (index < 12)
                template.ShortcutText = "F" + (index + 1);
            else
            {
                int ordinal = index - 12;
                template.ShortcutText = ordinal < "1234567890".Length
                    ? "Ctrl+" + "1234567890"[ordinal] : string.Empty;
            }
        }
    }

    /// <summary>
    /// The reverse of RefreshToolTemplateShortcuts. Function keys count only with no modifier, and
    /// digits only with Control alone. Top-row and numpad digits map to the same template, so
    /// Ctrl+NumPad3 gives index 14. An index past the end of the collection returns null.
    /// </summary>
    private ToolTemplateModel? ResolveToolTemplateByShortcut(Key key, ModifierKeys modifiers)
    {
        ObservableCollection<ToolTemplateModel> templates = ToolTemplates;
        if (templates.Count == 0) return null;

        if (modifiers == ModifierKeys.None && key >= Key.F1 && key <= Key.F12)
        {
            int ordinal = key - Key.F1;
            return ordinal < templates.Count ? templates[ordinal] : null;
        }
        if (modifiers != ModifierKeys.Control) return null;

        int index = -1;
        if (key >= Key.D1 && key <= Key.D9)
            index = 12 + (key - Key.D1);
        else if (key >= Key.NumPad1 && key <= Key.NumPad9)
            index = 12 + (key - Key.NumPad1);
        else if (key == Key.D0 || key == Key.NumPad0)
            index = 21;
        return index >= 0 && index < templates.Count ? templates[index] : null;
    }

    /// <summary>
    /// The base name is the trimmed subject, or the tool's description when the subject is blank.
    /// Names are compared without case, so with "Wall" and "Wall 2" already present the result is
    /// "Wall 3".
    /// </summary>
    private string BuildUniqueToolTemplateName(MarkupModel markup)
    {
        TakeoffToolType? toolType = ToToolType(markup.Type);
        string baseName = string.IsNullOrWhiteSpace(markup.Subject)
            ? QuantitiesText.Describe(toolType ?? TakeoffToolType.Length)
            : markup.Subject.Trim();
        var names = new HashSet<string>(
            ToolTemplates.Select(x => x.Name).Where(x => !string.IsNullOrWhiteSpace(x)),
            StringComparer.OrdinalIgnoreCase);
        if (!names.Contains(baseName)) return baseName;
        int ordinal = 2;
        while (names.Contains(baseName + " " + ordinal)) ordinal++;
        return baseName + " " + ordinal;
    }

    /// <summary>
    /// Markup types with no tool return null, which disables saving such markups as templates.
    /// </summary>
    private static TakeoffToolType? ToToolType(MarkupType type) => type switch
    {
        MarkupType.Polyline => TakeoffToolType.Polyline,
        MarkupType.PolygonArea => TakeoffToolType.PolygonArea,
        MarkupType.Length => TakeoffToolType.Length,
        MarkupType.Count => TakeoffToolType.Count,
        MarkupType.Text => TakeoffToolType.Text,
        MarkupType.Series => TakeoffToolType.Series,
        _ => null
    };

    /// <summary>
    /// Tools with no markup type of their own fall through to Length, so this is not a full inverse
    /// of ToToolType.
    /// </summary>
    private static MarkupType ToMarkupType(TakeoffToolType toolType) => toolType switch
    {
        TakeoffToolType.Polyline => MarkupType.Polyline,
        TakeoffToolType.PolygonArea => MarkupType.PolygonArea,
        TakeoffToolType.Count => MarkupType.Count,
        TakeoffToolType.Text => MarkupType.Text,
        TakeoffToolType.Series => MarkupType.Series,
        _ => MarkupType.Length
    };

    /// <summary>
    /// Raises every property that reads the template collection, the last-used id or the selected
    /// markup's template link. It runs after selection, template and document changes.
    /// </summary>
    private void RaiseToolTemplatePresentationChanged()
    {
        RaisePropertyChanged(nameof(ToolTemplates));
        RaisePropertyChanged(nameof(HasToolTemplates));
        RaisePropertyChanged(nameof(HasLastUsedToolTemplate));
        RaisePropertyChanged(nameof(CanSaveSelectedMarkupAsToolTemplate));
        RaisePropertyChanged(nameof(CanApplySelectedMarkupTemplate));
        RaisePropertyChanged(nameof(ToolTemplatesButtonText));
        RaisePropertyChanged(nameof(ApplyLastToolTemplateMenuHeader));
        RaisePropertyChanged(nameof(ApplySelectedMarkupTemplateMenuHeader));
    }

    /// <summary>
    /// Replaceable through the Dialogs property. Every prompt, confirmation and alert in this class
    /// goes through it.
    /// </summary>
    private IQuantitiesDialogs _dialogs = new QuantitiesDialogs();

    /// <summary>Изпраща прехвърлянето към количествената сметка. null - не се предлага.</summary>
    public Action<EstimateTransfer, IList<string>>? TransferToEstimate { get; set; }
    /// <summary>
    /// Reads the delegate when asked. The view model raises no change notification for it, so
    /// callers set TransferToEstimate before the view reads this.
    /// </summary>
    public bool CanTransferToEstimate => TransferToEstimate is not null;

    /// <summary>
    /// Превежда изчислената сметка и я праща нагоре заедно с предупрежденията.
    /// </summary>
    public void TransferEstimate(EstimateResult? result)
    {
        // Reads the delegate once into a local. With no receiver or no result nothing happens.
        Action<EstimateTransfer, IList<string>>? send = TransferToEstimate;
        if (send is null || result is null) return;

        List<string> warnings = new();
        // A saved document is labelled by its file name. An unsaved one uses DocumentTitle with an
        // unsaved marker.
        string document = !string.IsNullOrEmpty(_host.FilePath) ? Path.GetFileName(_host.FilePath) : DocumentTitle + " (незаписан)";
        // The builder adds a warning for each row it could not convert. When no rows remain, those
        // warnings tell an all-failed estimate apart from an empty one.
        EstimateTransfer transfer = EstimateTransferBuilder.Build(result, document, _host.FilePath, warnings);
        if (transfer.Rows.Count == 0)
        {
            _dialogs.Alert(warnings.Count > 0
                ? "Всички редове на количествената сметка са с грешка в заявката - няма какво да се прехвърли."
                : "В количествената сметка няма редове за прехвърляне.", "Прехвърли в сметката");
            return;
        }
        // Warnings are sent along with the rows, so partial failures still reach the receiver.
        send(transfer, warnings);
    }

    /// <summary>
    /// Uses the normal export flow with its own suggested file name, the document name followed by
    /// an estimate suffix.
    /// </summary>
    public void ExportEstimateExcel(EstimateResult result)
        => Export("Количествената сметка в Excel", "Excel файлове (*.xlsx)|*.xlsx", ".xlsx",
            () => QuantitiesEstimateExcelExport.ToBytes(result, DocumentTitle), SuggestedExportName() + " - количествена сметка");
    public HomeCommand ExportPdfCommand { get; private set; }
    public HomeCommand ExportExcelCommand { get; private set; }
    public HomeCommand ExportCsvCommand { get; private set; }

    /// <summary>
    /// The PDF export also needs at least one page. Excel and CSV need only a document.
    /// </summary>
    private void CreateExportCommands()
    {
        ExportPdfCommand = new HomeCommand(ExportPdf, () => _model.HasDocument && _model.Document.Pages.Count > 0);
        ExportExcelCommand = new HomeCommand(ExportExcel, () => _model.HasDocument);
        ExportCsvCommand = new HomeCommand(ExportCsv, () => _model.HasDocument);
    }

    /// <summary>
    /// The same text as the suggested export name: file name, then document title, then a default
    /// label.
    /// </summary>
    public string DocumentTitle => SuggestedExportName();

    /// <summary>
    /// Скица на позицията - рисува се тук, защото в EldaDor няма WPF.
    /// </summary>
    private static byte[] RenderRebarSketch(RebarShapeModel shape) => RebarSketch.RenderPng(shape, 150, 60);

    /// <summary>
    /// Exports the rebar schedule for RebarScopePage, the same scope as the on-screen schedule. It
    /// passes RenderRebarSketch so the exporter can embed shape images.
    /// </summary>
    public void ExportRebarScheduleExcel()
        => Export("Спецификацията на армировката в Excel", "Excel файлове (*.xlsx)|*.xlsx", ".xlsx",
            () => QuantitiesExcelExport.RebarScheduleToBytes(_model.Document, RenderRebarSketch, RebarScopePage));

    /// <summary>
    /// The font is loaded inside the content callback, so a failure there is reported by Export
    /// like any other write error.
    /// </summary>
    private void ExportPdf()
        => Export("PDF с маркировките", "PDF файлове (*.pdf)|*.pdf", ".pdf",
            () =>
            {
                byte[] fontData = PdfMarkupExporter.LoadSystemFont();
                return PdfMarkupExporter.Export(_model.Document, _host.Pdfs, fontData);
            });

    /// <summary>
    /// The whole document is exported, with rebar sketches, regardless of the current scope.
    /// </summary>
    private void ExportExcel()
        => Export("Количествата в Excel", "Excel файлове (*.xlsx)|*.xlsx", ".xlsx",
            () => QuantitiesExcelExport.ToBytes(_model.Document, RenderRebarSketch));

    /// <summary>
    /// The CSV is written with the current culture's number formats, together with a snapshot of
    /// the custom columns.
    /// </summary>
    private void ExportCsv()
        => Export("Количествата в CSV", "CSV файлове (*.csv)|*.csv", ".csv",
            () => QuantitiesCsvExport.ToBytes(_model.Document.Markups,
                _model.Document.CustomColumns.ToList(), CultureInfo.CurrentCulture));


    /// <summary>
    /// Uses SuggestedExportName as the default file name.
    /// </summary>
    private void Export(string title, string filter, string extension, Func<byte[]> createContent)
        => Export(title, filter, extension, createContent, SuggestedExportName());

    /// <summary>
    /// Order of steps: without a document, or when the path dialog is cancelled, nothing happens.
    /// Otherwise the wait cursor is shown and PrepareForSaving recomputes every measurement and
    /// computed column. Only then is the content built, and it is built completely in memory before
    /// the file is written. Any exception is traced and alerted, and the method returns without
    /// opening a file. The cursor is reset in every case.
    /// </summary>
    private void Export(string title, string filter, string extension, Func<byte[]> createContent,
        string suggestedName)
    {
        if (!_model.HasDocument) return;

        string? path = _dialogs.AskExportPath(title, filter, extension, suggestedName);
        if (string.IsNullOrEmpty(path)) return;

        Mouse.OverrideCursor = Cursors.Wait;
        try
        {
            PrepareForSaving();
            // Because the bytes exist before WriteAllBytes runs, a failure while building them
            // leaves any existing file at the path as it was.
            byte[] content = createContent();
            File.WriteAllBytes(path, content);
        }
        catch (Exception ex)
        {
            ErrorTrace.Report(ex, "Експорт на количества", null, null);
            // При Excel файловете това най-често е блокировка - от Excel или от облачен клиент
            // (OneDrive, Dropbox, Google Drive...), а не от грешка в програмата.
            _dialogs.Alert(ErrorTrace.IsFileInUse(ex)
                ? string.Format("Файлът не се записа:\n{0}\n\nОтворен е в друга програма (например в Excel). Затворете го там или изберете друго име и опитайте отново.", path)
                : string.Format("Файлът не се записа:\n{0}\n\n{1}", path, ex.Message), title);
            return;
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }

        // Reached only after a successful write, because the catch block returns.
        _dialogs.OpenExportedFile(path);
    }

    /// <summary>
    /// Prefers the saved file's name without extension, then the trimmed document title, then a
    /// fixed default.
    /// </summary>
    private string SuggestedExportName()
    {
        if (!string.IsNullOrEmpty(_host.FilePath))
            return Path.GetFileNameWithoutExtension(_host.FilePath);
        if (!string.IsNullOrWhiteSpace(_model.Document.Title))
            return _model.Document.Title.Trim();
        return "Количества";
    }

    /// <summary>
    /// Nesting depth of Begin/CompleteInteractiveMarkupEdit calls. Only the outermost Complete does
    /// the final recomputation.
    /// </summary>
    private int _interactiveMarkupEditDepth;
    /// <summary>
    /// Set when any markup was refreshed during the current interactive edit. Without it, Complete
    /// skips the recomputation.
    /// </summary>
    private bool _interactiveEditHasChanges;
    /// <summary>
    /// The Count markup that further clicks on the same page extend. A new count on another page
    /// copies its properties.
    /// </summary>
    private MarkupModel? _countContinuationTemplate;
    /// <summary>
    /// A deep clone, independent of the document. It is kept across a document replacement that
    /// restores the selection, and cleared otherwise.
    /// </summary>
    private MarkupModel? _markupClipboard;

    public bool HasMarkupClipboard => _markupClipboard is not null;

    /// <summary>
    /// Order of steps: the engine creates the markup; a series inherits from the latest series; an
    /// armed template then overrides; explicit text is applied; a count inherits from the
    /// continuation target and gets a unit. Only then is the markup added, measured and selected.
    /// The armed template is used for this one markup. Count and Rebar keep their tool for repeated
    /// placement, while every other type returns to Select.
    /// </summary>
    public void AddMarkup(MarkupType type, int pageNumber, IList<PdfPointModel> points, string? text = null)
    {
        MarkupModel markup = TakeoffEngine.CreateMarkup(type, pageNumber, points);
        // Runs before ApplyActiveToolTemplate, so an armed template's values win over the previous
        // series.
        if (type == MarkupType.Series)
            ApplyPreviousSeries(markup);
        ApplyActiveToolTemplate(markup);
        if (text is not null) markup.Text = text;
        if (type == MarkupType.Count)
        {
            // A count started on another page copies the continuation target's name, unit, price,
            // steel and colours, so counting on a new drawing keeps the same item.
            ApplyCountContinuationTemplate(markup, _countContinuationTemplate);
            // A blank unit, or the built-in "бр", is replaced by DefaultCountUnit. If that is
            // blank too, "бр" is used.
            if (string.IsNullOrWhiteSpace(markup.Unit) || markup.Unit == "бр")
                markup.Unit = string.IsNullOrWhiteSpace(DefaultCountUnit) ? "бр" : DefaultCountUnit;
        }
        markup.DrawingName = ResolveDrawingName(pageNumber);
        // Adding raises Markups_CollectionChanged, which hooks the markup's PropertyChanged and
        // computes its custom columns before RefreshMarkup measures it.
        _model.Markups.Add(markup);
        RefreshMarkup(markup);
        SelectMarkup(markup);
        _activeToolTemplateId = Guid.Empty;
        if (type == MarkupType.Count)
        {
            // The new count becomes the continuation target, so the next click on this page adds a
            // point to it instead of creating another markup.
            _countContinuationTemplate = markup;
            _model.SelectedTool = TakeoffToolType.Count;
            _model.PreviewMeasurement = BuildCountContinuationMessage(markup);
        }
        else if (type == MarkupType.Text)
        {
            _model.SelectedTool = TakeoffToolType.Text;
            _model.PreviewMeasurement = markup.Measurement.DisplayValue;
        }
        else
        {
            _model.SelectedTool = TakeoffToolType.Select;
            _model.PreviewMeasurement = markup.Measurement.DisplayValue;
        }
        RaiseCommandStates();
    }

    /// <summary>
    /// MarkupOperations works on a snapshot. Each Added pair holds a source area and a new piece,
    /// and the piece is inserted right after its source so stacking order is kept. A source no
    /// longer in the collection, index -1, means the piece is appended. The Cutout tool stays
    /// active for further cuts.
    /// </summary>
    public void CutAreas(int pageNumber, IList<PdfPointModel> points)
    {
        AreaCutResult result = MarkupOperations.CutAreas(_model.Markups.ToList(), pageNumber, points);
        foreach (KeyValuePair<MarkupModel, MarkupModel> pair in result.Added)
        {
            int index = _model.Markups.IndexOf(pair.Key);
            _model.Markups.Insert(index < 0 ? _model.Markups.Count : index + 1, pair.Value);
        }

        _model.SelectedTool = TakeoffToolType.Space;
        // When no area changed, the message tells a cut covering the whole area apart from a cut
        // that misses every area. Nothing is recomputed in that case.
        if (result.Changed.Count == 0)
        {
            _model.PreviewMeasurement = result.FullyCovered.Count > 0
                ? "Изрезът покрива цялата площ - площта не е променена. Начертайте следващ изрез или Esc."
                : "Изрезът не попада върху площ - начертайте го върху площта, която режете, или Esc.";
            RaiseCommandStates();
            return;
        }

        // The whole page is recomputed, because cut-outs affect the markups beneath them.
        RecalculatePages(new[] { pageNumber });
        RequestDataRefresh();
        SetSelectedMarkups(result.Changed, result.Changed[0]);
        _model.SelectedTool = TakeoffToolType.Space;
        // Each changed or added area is listed: series by their display value, other areas by area
        // and perimeter. The entries are joined with semicolons.
        _model.PreviewMeasurement = string.Join("; ",
            result.Changed.Concat(result.Added.Select(x => x.Value))
                .Select(x => x.IsSeries
                    ? string.Format("{0}: {1}", x.Subject, x.Measurement.DisplayValue)
                    : string.Format("{0}: {1:N2} m², периметър {2:N2} m",
                        x.Subject, x.Measurement.Area, x.Measurement.Length))) + " - следващ изрез или Esc.";
        RaiseCommandStates();
    }

    /// <summary>
    /// Creates a single-point Rebar markup carrying the trimmed text. A cancelled or blank entry
    /// creates nothing.
    /// </summary>
    public void AddTextMarkup(int pageNumber, PdfPointModel point)
    {
        string? text = _dialogs.AskMarkupText(string.Empty);
        if (string.IsNullOrWhiteSpace(text)) return;
        AddMarkup(MarkupType.Text, pageNumber, new[] { point }, text.Trim());
    }

    /// <summary>
    /// Only Rebar markups are edited, and a cancelled dialog changes nothing. Shapes are assigned
    /// before text. Through Markup_PropertyChanged the shapes only refresh the views, while the
    /// text also remeasures the markup.
    /// </summary>
    public void EditMarkupText(MarkupModel? markup)
    {
        if (markup is null || markup.Type != MarkupType.Text) return;
        RebarEditResult? result = _dialogs.AskRebar(markup.Text, markup.RebarShapes);
        if (result is null) return;
        markup.RebarShapes = result.Shapes;
        markup.Text = (result.Text ?? string.Empty).Trim();
    }

    /// <summary>
    /// Adds a copy of the point to the continuation target when it lies on this page. Otherwise a
    /// new Count markup is created through AddMarkup. RefreshMarkup is called directly because the
    /// point is added to the existing Points collection.
    /// </summary>
    public void AddCountPoint(int pageNumber, PdfPointModel point)
    {
        MarkupModel? existing = ResolveCountContinuationTarget(pageNumber);
        if (existing is null)
        {
            AddMarkup(MarkupType.Count, pageNumber, new[] { point }, null);
            return;
        }

        existing.Points.Add(point.Clone());
        RefreshMarkup(existing);
        SelectMarkup(existing);
        _model.SelectedTool = TakeoffToolType.Count;
        _model.PreviewMeasurement = BuildCountContinuationMessage(existing);
        RaiseCommandStates();
    }

    /// <summary>
    /// Each page keeps one calibration markup. An existing one is reused and its two points
    /// replaced with copies of the new ones. The unit is fixed to metres and the subject names the
    /// page. The whole page is then recomputed, because every measurement on it depends on the
    /// scale.
    /// </summary>
    public void ApplyCalibrationFromUi(int pageNumber, PdfPointModel start, PdfPointModel end, double realLength)
    {
        PageCalibrationModel calibration = TakeoffEngine.CreateOrUpdateCalibration(_model.Document, pageNumber, start, end, realLength);
        MarkupModel? calibrationMarkup = _model.Markups.FirstOrDefault(x => x.Type == MarkupType.Calibration && x.PageNumber == pageNumber);
        if (calibrationMarkup is null)
        {
            calibrationMarkup = TakeoffEngine.CreateMarkup(MarkupType.Calibration, pageNumber, new[] { start, end });
            calibrationMarkup.DrawingName = ResolveDrawingName(pageNumber);
            _model.Markups.Add(calibrationMarkup);
        }
        else
        {
            calibrationMarkup.Points.Clear();
            calibrationMarkup.Points.Add(start.Clone());
            calibrationMarkup.Points.Add(end.Clone());
        }

        calibrationMarkup.Unit = "m";
        calibrationMarkup.Subject = string.Format("Мащаб стр. {0}", pageNumber);
        RecalculatePages(new[] { pageNumber });
        SelectMarkup(calibrationMarkup);
        _model.SelectedTool = TakeoffToolType.Select;
        _model.PreviewMeasurement = string.Format("Калибрация: {0:N2} {1}", calibration.RealDistance, calibration.Unit);
        RequestDataRefresh();
        RaiseCommandStates();
    }

    /// <summary>
    /// Makes an existing Count markup the continuation target, so the next clicks on its page add
    /// points to it. Any armed template is dropped.
    /// </summary>
    public void ContinueCounting(MarkupModel? markup)
    {
        if (markup is null || markup.Type != MarkupType.Count)
            return;

        _activeToolTemplateId = Guid.Empty;
        _countContinuationTemplate = markup;
        SelectMarkup(markup);
        _model.SelectedTool = TakeoffToolType.Count;
        _model.PreviewMeasurement = BuildCountContinuationMessage(markup);
        RaiseCommandStates();
    }

    /// <summary>
    /// A target that was removed or is no longer a Count is dropped and null is returned. A click
    /// on a different page also gets null, which leads AddCountPoint to start a new markup that
    /// still copies the target's properties.
    /// </summary>
    private MarkupModel? ResolveCountContinuationTarget(int pageNumber)
    {
        if (_countContinuationTemplate is null)
            return null;

        if (!_model.Markups.Contains(_countContinuationTemplate) || _countContinuationTemplate.Type != MarkupType.Count)
        {
            _countContinuationTemplate = null;
            return null;
        }

        return _countContinuationTemplate.PageNumber == pageNumber
            ? _countContinuationTemplate
            : null;
    }

    /// <summary>
    /// Copies naming, pricing, size, material, steel data, template link and the three style values
    /// individually, so the target keeps its own Style object.
    /// </summary>
    private static void ApplyCountContinuationTemplate(MarkupModel target, MarkupModel? template)
    {
        if (template is null)
            return;

        target.Subject = template.Subject;
        target.Space = template.Space;
        target.Unit = template.Unit;
        target.UnitPrice = template.UnitPrice;
        target.Notes = template.Notes;
        target.Height = template.Height;
        target.Width = template.Width;
        target.Material = template.Material;
        MarkupOperations.CopySteel(template, target);
        target.ToolTemplateId = template.ToolTemplateId;
        target.Style.StrokeColor = template.Style.StrokeColor;
        target.Style.FillColor = template.Style.FillColor;
        target.Style.StrokeThickness = template.Style.StrokeThickness;
    }

    /// <summary>
    /// Copies from the most recently created series, if any. A step that is not positive falls back
    /// to 0.6. Slope and style are cloned so the two series stay independent.
    /// </summary>
    private void ApplyPreviousSeries(MarkupModel target)
    {
        MarkupModel? source = _model.Markups.Where(x => x.Type == MarkupType.Series)
            .OrderByDescending(x => x.CreatedOn).FirstOrDefault();
        if (source is null) return;
        target.Subject = source.Subject;
        target.Step = source.Step > 0 ? source.Step : 0.6;
        target.Direction = source.Direction;
        target.Width = source.Width;
        target.Height = source.Height;
        target.Material = source.Material;
        MarkupOperations.CopySteel(source, target);
        target.Notes = source.Notes;
        target.Slope = source.Slope?.Clone();
        target.Style = source.Style.Clone();
    }

    /// <summary>
    /// A blank subject gets a "no name" placeholder. The count shown is the number of points, one
    /// per counted item.
    /// </summary>
    private static string BuildCountContinuationMessage(MarkupModel markup)
    {
        string subject = string.IsNullOrWhiteSpace(markup.Subject) ? "без име" : markup.Subject;
        return string.Format("Броене „{0}“: {1} бр. Щракнете за следваща точка; Esc приключва.",
            subject, markup.Points.Count);
    }

    /// <summary>
    /// A null markup becomes an empty list, which RemoveMarkups ignores.
    /// </summary>
    public void RemoveMarkup(MarkupModel? markup) => RemoveMarkups(markup is null ? Array.Empty<MarkupModel>() : new[] { markup });

    public void RemoveSelectedMarkups()
        => RemoveMarkups(_model.SelectedMarkups.ToList());

    /// <summary>
    /// Nulls, duplicates and markups not in the document are dropped, and the rest are removed from
    /// the highest index down. Removing a calibration markup also removes that page's calibration.
    /// A removed continuation target is forgotten. The selection is then trimmed and every affected
    /// page recomputed, since markups on those pages may depend on the ones removed.
    /// </summary>
    private void RemoveMarkups(IEnumerable<MarkupModel> markups)
    {
        List<MarkupModel> removable = markups
            .Where(x => x is not null && _model.Markups.Contains(x))
            .Distinct()
            .OrderByDescending(x => _model.Markups.IndexOf(x))
            .ToList();
        if (removable.Count == 0) return;
        var affectedPages = removable.Select(x => x.PageNumber).Distinct().ToList();
        foreach (MarkupModel markup in removable)
        {
            if (markup.Type == MarkupType.Calibration)
            {
                PageCalibrationModel calibration = _model.Document.FindCalibration(markup.PageNumber);
                if (calibration is not null) _model.Calibrations.Remove(calibration);
            }
            if (_countContinuationTemplate == markup)
                _countContinuationTemplate = null;
            _model.Markups.Remove(markup);
        }
        NormalizeSelection();
        RecalculatePages(affectedPages);
        RequestDataRefresh();
        RaiseCommandStates();
    }

    /// <summary>
    /// Out-of-range indexes and non-count markups are ignored. Removing the only point deletes the
    /// whole markup, so a count with no points is never kept.
    /// </summary>
    public void RemoveCountPoint(MarkupModel? markup, int pointIndex)
    {
        if (markup is null || markup.Type != MarkupType.Count || pointIndex < 0 || pointIndex >= markup.Points.Count)
            return;

        if (markup.Points.Count == 1)
        {
            RemoveMarkup(markup);
            return;
        }

        markup.Points.RemoveAt(pointIndex);
        RefreshMarkup(markup);
        SelectMarkup(markup);
        _model.PreviewMeasurement = BuildCountContinuationMessage(markup);
    }

    /// <summary>
    /// Stores a clone, so later edits to the original do not change what gets pasted.
    /// </summary>
    public void CopySelectedMarkup()
    {
        if (_model.SelectedMarkup is null || _model.SelectedMarkups.Count != 1)
            return;

        _markupClipboard = MarkupOperations.Clone(_model.SelectedMarkup);
        RaisePropertyChanged(nameof(HasMarkupClipboard));
        RaiseCommandStates();
    }

    /// <summary>
    /// Clones first, then removes the original through the normal removal path.
    /// </summary>
    public void CutSelectedMarkup()
    {
        if (_model.SelectedMarkup is null || _model.SelectedMarkups.Count != 1)
            return;

        _markupClipboard = MarkupOperations.Clone(_model.SelectedMarkup);
        RaisePropertyChanged(nameof(HasMarkupClipboard));
        RemoveMarkup(_model.SelectedMarkup);
    }

    /// <summary>
    /// Page 0 means no page is shown, so pasting needs page 1 or higher.
    /// </summary>
    public bool CanPasteMarkup(int pageNumber)
        => _markupClipboard is not null && pageNumber > 0;

    /// <summary>
    /// Clones the clipboard again, so it can be pasted any number of times. The copy is moved so
    /// its anchor lands on the click: an anchor at (100, 200) with a click at (150, 180) shifts
    /// every point by (50, −20). Page and drawing name are set before it is added.
    /// </summary>
    public void PasteMarkup(int pageNumber, PdfPointModel anchorPoint)
    {
        if (!CanPasteMarkup(pageNumber))
            return;

        MarkupModel markup = MarkupOperations.Clone(_markupClipboard!);
        PdfPointModel origin = MarkupOperations.GetAnchorPoint(markup);
        markup.PageNumber = pageNumber;
        markup.DrawingName = ResolveDrawingName(pageNumber);
        MarkupOperations.Translate(markup, anchorPoint.X - origin.X, anchorPoint.Y - origin.Y);
        _model.Markups.Add(markup);
        RefreshMarkup(markup);
        SelectMarkup(markup);
        _model.SelectedTool = TakeoffToolType.Select;
        _model.PreviewMeasurement = markup.Measurement.DisplayValue;
        RaiseCommandStates();
    }

    /// <summary>
    /// Needs a single selected markup on the same page that is a distance line or a closed shape.
    /// </summary>
    public bool CanInsertPointIntoSelectedMarkup(int pageNumber)
    {
        MarkupModel? selected = _model.SelectedMarkup;
        return _model.SelectedMarkups.Count == 1 && selected is not null && selected.PageNumber == pageNumber &&
               (selected.Type is MarkupType.Polyline || selected.IsClosedShape);
    }

    /// <summary>
    /// The markup's own page is passed to the check, so only the kind of selection matters here.
    /// MarkupOperations picks the index, and a copy of the point is inserted.
    /// </summary>
    public void InsertPointIntoSelectedMarkup(PdfPointModel documentPoint)
    {
        MarkupModel? markup = _model.SelectedMarkup;
        if (markup is null || !CanInsertPointIntoSelectedMarkup(markup.PageNumber))
            return;

        markup.Points.Insert(MarkupOperations.FindPointInsertIndex(markup, documentPoint), documentPoint.Clone());
        RefreshMarkup(markup);
        _model.PreviewMeasurement = markup.Measurement.DisplayValue;
    }

    /// <summary>
    /// The id guard makes re-entry a no-op. Property changes raised while this markup is being
    /// recalculated return here at once. Calibration and area markups recompute their whole page;
    /// their id is taken out of the guard first, because RecalculatePages puts every markup on the
    /// page, this one included, under its own guard.
    /// </summary>
    public void RefreshMarkup(MarkupModel markup)
    {
        if (markup is null) return;
        if (!_markupsBeingRefreshed.Add(markup.Id)) return;

        try
        {
            if (markup.Type == MarkupType.Calibration || markup.IsAreaMarkup)
            {
                // Изрез и обрамчване зависят от площта под тях - пресмята се цялата страница.
                _markupsBeingRefreshed.Remove(markup.Id);
                RecalculatePages(new[] { markup.PageNumber });
            }
            else
            {
                // Other types are recalculated on their own against all markups and calibrations,
                // then their computed columns are refreshed.
                TakeoffEngine.RecalculateMarkup(markup, _model.Markups, _model.Calibrations);
                QuantitiesReports.RefreshComputedColumns(markup, _model.Document.CustomColumns.ToList());
            }
            if (_model.SelectedMarkup == markup)
                _model.PreviewMeasurement = markup.Measurement.DisplayValue;
            RequestDataRefresh();
        }
        finally
        {
            _markupsBeingRefreshed.Remove(markup.Id);
        }
    }

    /// <summary>
    /// The outermost Begin resets the change flag, the touched-page set and the throttle clock.
    /// Nested calls only deepen the count.
    /// </summary>
    public void BeginInteractiveMarkupEdit()
    {
        if (_interactiveMarkupEditDepth == 0)
        {
            _interactiveEditHasChanges = false;
            _interactiveEditPages.Clear();
            _lastInteractiveRefresh = DateTime.MinValue;
        }
        _interactiveMarkupEditDepth++;
    }

    /// <summary>
    /// По време на влачене преизчислява засегнатите маркировки най-много веднъж на
    /// InteractiveRefreshInterval. Окончателната стойност идва от CompleteInteractiveMarkupEdit.
    /// </summary>
    public void RefreshMarkupsInteractively(IEnumerable<MarkupModel> markups)
    {
        // Nulls and duplicates are removed. An empty batch changes nothing.
        var touched = markups.Where(x => x is not null).Distinct().ToList();
        if (touched.Count == 0)
            return;

        // The pages are recorded even when this call is throttled, so
        // CompleteInteractiveMarkupEdit recomputes every page touched during the drag.
        _interactiveEditHasChanges = true;
        foreach (MarkupModel markup in touched)
        {
            _interactiveEditPages.Add(markup.PageNumber);
        }

        // Inside an edit, a call that comes within InteractiveRefreshInterval of the last full
        // pass returns early. The first call after Begin always runs, because the clock was reset.
        // For example, drag events at 0, 20, 45 and 70 ms recompute at 0 and 70 ms. With no edit
        // open, every call recomputes.
        DateTime now = DateTime.UtcNow;
        if (_interactiveMarkupEditDepth > 0 &&
            _lastInteractiveRefresh != DateTime.MinValue &&
            now - _lastInteractiveRefresh < InteractiveRefreshInterval)
            return;
        _lastInteractiveRefresh = now;

        // Площите и калибрацията засягат цялата страница.
        var pagesWithAreas = touched.Where(x => x.IsAreaMarkup || x.Type == MarkupType.Calibration)
            .Select(x => x.PageNumber).Distinct().ToList();
        // Pages holding a touched area or calibration are recomputed whole. Markups on those pages
        // are then skipped below, because the page pass already covered them.
        RecalculatePages(pagesWithAreas);
        // The rest are recalculated on their own under the guard. Computed columns are not
        // refreshed here; the final RecalculatePages in CompleteInteractiveMarkupEdit does that.
        foreach (MarkupModel markup in touched.Where(x => !pagesWithAreas.Contains(x.PageNumber)))
        {
            _markupsBeingRefreshed.Add(markup.Id);
            try { TakeoffEngine.RecalculateMarkup(markup, _model.Markups, _model.Calibrations); }
            finally { _markupsBeingRefreshed.Remove(markup.Id); }
        }
        if (_model.SelectedMarkup is not null && touched.Contains(_model.SelectedMarkup))
            _model.PreviewMeasurement = _model.SelectedMarkup.Measurement.DisplayValue;
    }

    /// <summary>
    /// A Complete without a matching Begin is ignored. Only the outermost Complete with recorded
    /// changes recomputes the touched pages, with computed columns, and then rebuilds the views and
    /// command states.
    /// </summary>
    public void CompleteInteractiveMarkupEdit()
    {
        if (_interactiveMarkupEditDepth == 0)
            return;

        _interactiveMarkupEditDepth--;
        if (_interactiveMarkupEditDepth > 0 || !_interactiveEditHasChanges)
            return;

        _interactiveEditHasChanges = false;
        _lastInteractiveRefresh = DateTime.MinValue;
        RecalculatePages(_interactiveEditPages.ToList());
        _interactiveEditPages.Clear();
        if (_model.SelectedMarkup is not null)
            _model.PreviewMeasurement = _model.SelectedMarkup.Measurement.DisplayValue;
        RequestDataRefresh();
        RaiseCommandStates();
    }

    /// <summary>
    /// Null clears the selection.
    /// </summary>
    public void SelectMarkup(MarkupModel? markup)
    {
        SetSelectedMarkups(markup is null ? Array.Empty<MarkupModel>() : new[] { markup }, markup);
    }

    /// <summary>
    /// Markups not in the document are ignored. Navigation happens before the event, so the view's
    /// handler finds the markup's page already shown.
    /// </summary>
    public void RevealMarkup(MarkupModel? markup)
    {
        if (markup is null || !_model.Markups.Contains(markup)) return;
        SelectMarkup(markup);
        if (markup.PageNumber != _model.CurrentPageNumber) NavigateToPage(markup.PageNumber);
        MarkupRevealRequested?.Invoke(this, new MarkupEventArgs(markup));
    }

    public event EventHandler<MarkupEventArgs>? MarkupRevealRequested;

    /// <summary>
    /// Keeps only distinct markups that are in the document, in the order given. The requested
    /// primary is used only if it survived; otherwise the last one is.
    /// </summary>
    public void SetSelectedMarkups(IEnumerable<MarkupModel?> markups, MarkupModel? primaryMarkup)
    {
        List<MarkupModel> selection = markups
            .Where(x => x is not null && _model.Markups.Contains(x))
            .Cast<MarkupModel>()
            .Distinct()
            .ToList();
        MarkupModel? primary = primaryMarkup is not null && selection.Contains(primaryMarkup)
            ? primaryMarkup
            : selection.LastOrDefault();
        ApplySelection(selection, primary);
    }

    /// <summary>
    /// Removing the markup makes the last remaining one primary. Adding it makes the added markup
    /// primary.
    /// </summary>
    public void ToggleMarkupSelection(MarkupModel? markup)
    {
        if (markup is null || !_model.Markups.Contains(markup)) return;
        List<MarkupModel> selection = _model.SelectedMarkups.ToList();
        if (selection.Remove(markup))
            ApplySelection(selection, selection.LastOrDefault());
        else
        {
            selection.Add(markup);
            ApplySelection(selection, markup);
        }
    }

    /// <summary>
    /// Changes only which selected markup is primary. The membership stays as it is.
    /// </summary>
    public void PromoteSelectedMarkup(MarkupModel? markup)
    {
        if (markup is not null && _model.SelectedMarkups.Contains(markup))
            ApplySelection(_model.SelectedMarkups.ToList(), markup);
    }

    public bool IsMarkupSelected(MarkupModel? markup)
        => markup is not null && _model.SelectedMarkups.Contains(markup);

    /// <summary>
    /// SelectedMarkups is rewritten only when the count or the order of references differs, so
    /// bindings see no spurious collection changes. The primary is assigned only when it changes.
    /// Template presentation and command states are raised every time, because the primary can
    /// change without the list changing.
    /// </summary>
    private void ApplySelection(IList<MarkupModel> selection, MarkupModel? primary)
    {
        bool different = _model.SelectedMarkups.Count != selection.Count;
        if (!different)
            for (int i = 0; i < selection.Count; i++)
                if (!ReferenceEquals(_model.SelectedMarkups[i], selection[i]))
                {
                    different = true;
                    break;
                }
        if (different)
        {
            _model.SelectedMarkups.Clear();
            foreach (MarkupModel markup in selection)
                _model.SelectedMarkups.Add(markup);
        }
        if (!ReferenceEquals(_model.SelectedMarkup, primary))
            _model.SelectedMarkup = primary;
        if (primary is not null)
            _model.PreviewMeasurement = primary.Measurement.DisplayValue;
        RaiseToolTemplatePresentationChanged();
        RaiseCommandStates();
    }

    /// <summary>
    /// Drops selected markups that have left the document, keeping the primary if it is still there
    /// and otherwise using the last remaining one.
    /// </summary>
    private void NormalizeSelection()
    {
        List<MarkupModel> valid = _model.SelectedMarkups
            .Where(x => _model.Markups.Contains(x))
            .ToList();
        MarkupModel? primary = _model.SelectedMarkup is not null && valid.Contains(_model.SelectedMarkup)
            ? _model.SelectedMarkup
            : valid.LastOrDefault();
        ApplySelection(valid, primary);
    }

    /// <summary>
    /// Returns to Select and forgets any armed template and count continuation.
    /// </summary>
    public void CancelActiveTool()
    {
        _countContinuationTemplate = null;
        _activeToolTemplateId = Guid.Empty;
        _model.SelectedTool = TakeoffToolType.Select;
        _model.PreviewMeasurement = null;
    }

    public void ClearPreview()
    {
        _model.PreviewMeasurement = null;
    }

    /// <summary>
    /// True whenever the markup can move at all, because any possible move means it is not at the
    /// front, not at the back, or neither.
    /// </summary>
    public bool CanArrangeSelectedMarkup
        => CanArrange(MarkupArrangeAction.BringToFront) ||
           CanArrange(MarkupArrangeAction.SendToBack);

    public bool CanBringSelectedMarkupToFront => CanArrange(MarkupArrangeAction.BringToFront);

    public bool CanBringSelectedMarkupForward => CanArrange(MarkupArrangeAction.BringForward);

    public bool CanSendSelectedMarkupBackward => CanArrange(MarkupArrangeAction.SendBackward);

    public bool CanSendSelectedMarkupToBack => CanArrange(MarkupArrangeAction.SendToBack);

    /// <summary>
    /// Needs exactly one selected markup, and ResolveArrangeTarget must return a real index, not a
    /// negative one.
    /// </summary>
    private bool CanArrange(MarkupArrangeAction action)
        => _model.SelectedMarkups.Count == 1 &&
           MarkupOperations.ResolveArrangeTarget(_model.Markups, _model.SelectedMarkup,
               action) >= 0;

    /// <summary>
    /// Move keeps the same object, and Markups_CollectionChanged skips Move events, so
    /// subscriptions are untouched. For area markups the page is recomputed after the move; other
    /// types only refresh the views.
    /// </summary>
    public bool ArrangeSelectedMarkup(MarkupArrangeAction action)
    {
        if (_model.SelectedMarkups.Count != 1)
            return false;
        MarkupModel markup = _model.SelectedMarkup!;
        int target = MarkupOperations.ResolveArrangeTarget(
            _model.Markups, markup, action);
        if (target < 0)
            return false;

        _model.Markups.Move(_model.Markups.IndexOf(markup), target);
        if (markup.IsAreaMarkup)
            RecalculatePages(new[] { markup.PageNumber });
        RequestDataRefresh();
        RaiseCommandStates();
        return true;
    }

    public bool CanRunSelectedAreaBooleanOperations
        => TryResolveSelectedAreaOperands(out _, out _);

    /// <summary>
    /// Example: lower at index 3 and upper at index 7 are removed starting with index 7, and the
    /// results are inserted at 3, 4 and so on. A result list with nothing visible raises an alert
    /// and leaves the document unchanged. The page is then recomputed, report filters are rebuilt,
    /// and all results are selected with the last Area result as primary.
    /// </summary>
    public bool ExecuteSelectedAreaBooleanOperation(AreaBooleanOperation operation)
    {
        if (!TryResolveSelectedAreaOperands(out MarkupModel lower, out MarkupModel upper))
            return false;

        MarkupModel template = MarkupOperations.ResolveCombineTemplate(
            lower, upper, operation, _model.SelectedMarkup);
        List<MarkupModel> results = MarkupOperations.CombineAreas(
            lower, upper, operation, template);
        if (results.Count == 0)
        {
            _dialogs.Alert("Операцията не остави видима площ.", "Векторни операции");
            return false;
        }

        int insertAt = _model.Markups.IndexOf(lower);
        foreach (MarkupModel source in new[] { lower, upper }.OrderByDescending(x => _model.Markups.IndexOf(x)))
        {
            if (_countContinuationTemplate == source)
                _countContinuationTemplate = null;
            _model.Markups.Remove(source);
        }
        // After both operands are removed, lower's old index can be at most the new count, and the
        // clamp keeps it within 0 and that count.
        insertAt = Math.Max(0, Math.Min(insertAt, _model.Markups.Count));
        foreach (MarkupModel result in results)
            _model.Markups.Insert(insertAt++, result);

        RecalculatePages(new[] { lower.PageNumber });
        RefreshReportTypeFilters();
        RequestDataRefresh();
        MarkupModel selectedResult = results.LastOrDefault(x => x.Type == MarkupType.PolygonArea)
            ?? results.Last();
        SetSelectedMarkups(results, selectedResult);
        return true;
    }

    /// <summary>
    /// Exactly two markups must be selected; both must be vector areas, on one page and in the
    /// document. The one with the lower index in Markups becomes lower and the other becomes upper.
    /// </summary>
    private bool TryResolveSelectedAreaOperands(out MarkupModel lower, out MarkupModel upper)
    {
        lower = null!;
        upper = null!;
        if (_model.SelectedMarkups.Count != 2)
            return false;
        List<MarkupModel> selected = _model.SelectedMarkups
            .Where(MarkupOperations.IsVectorArea).Distinct().ToList();
        if (selected.Count != 2 || selected[0].PageNumber != selected[1].PageNumber)
            return false;
        int first = _model.Markups.IndexOf(selected[0]);
        int second = _model.Markups.IndexOf(selected[1]);
        if (first < 0 || second < 0)
            return false;
        lower = first < second ? selected[0] : selected[1];
        upper = first < second ? selected[1] : selected[0];
        return true;
    }


    /// <summary>
    /// Assigning null restores the default dialogs.
    /// </summary>
    public IQuantitiesDialogs Dialogs
    {
        get => _dialogs;
        set => _dialogs = value ?? new QuantitiesDialogs();
    }

    /// <summary>
    /// ThumbnailHeight is the render height passed to the thumbnail renderer. MaxSnapPointsPerPage
    /// caps the snap points collected for one page.
    /// </summary>
    private const int ThumbnailHeight = 160;
    private const int MaxSnapPointsPerPage = 2500;
    private PageThumbnailItemModel? _selectedThumbnail;

    public ObservableCollection<PageThumbnailItemModel> PageThumbnails
    {
        get => _pageThumbnails;
        private set => SetProperty(ref _pageThumbnails, value);
    }

    /// <summary>
    /// A user choice navigates to that page. UpdateSelectedThumbnail writes the field directly, so
    /// syncing the selection from code never navigates.
    /// </summary>
    public PageThumbnailItemModel? SelectedThumbnail
    {
        get => _selectedThumbnail;
        set
        {
            if (SetProperty(ref _selectedThumbnail, value) && value is not null)
            {
                if (_model.SelectedPage?.PageNumber != value.PageNumber)
                    NavigateToPage(value.PageNumber);
            }
        }
    }

    public void NavigateToPage(int pageNumber) => NavigateToPage(pageNumber, false);

    /// <summary>
    /// An unknown page number, 0 included, clears the page, the page number and the page source.
    /// The same page with a loaded source is not reloaded unless forceReload is set, as it is after
    /// trimming. If loading fails, an alert is shown and no page source remains, but the page stays
    /// selected.
    /// </summary>
    public void NavigateToPage(int pageNumber, bool forceReload)
    {
        QuantityPageModel? page = _model.Document.FindPage(pageNumber);
        if (page is null)
        {
            _model.SelectedPage = null;
            _model.CurrentPageNumber = 0;
            CurrentPageSource = null;
            UpdateSelectedThumbnail();
            return;
        }

        bool samePage = _model.SelectedPage == page && CurrentPageSource is not null &&
                        CurrentPageSource.Page == page;
        _model.SelectedPage = page;
        _model.CurrentPageNumber = page.PageNumber;
        if (!samePage || forceReload)
        {
            try
            {
                PdfiumDocument pdf = _host.Pdfs.Get(_model.Document, page);
                CurrentPageSource = new PdfPageSource(pdf, page);
            }
            catch (Exception ex)
            {
                CurrentPageSource = null;
                _dialogs.Alert("Страницата не може да бъде показана:\n" + ex.Message, "Количества");
            }
        }

        // Starts a thumbnail render for the visited page. CacheThumbnail does nothing while
        // previews are hidden.
        CacheThumbnail(page);
        UpdateSelectedThumbnail();
    }

    public void NavigateToPreviousPage()
    {
        if (_model.CurrentPageNumber > 1)
            NavigateToPage(_model.CurrentPageNumber - 1);
    }

    public void NavigateToNextPage()
    {
        if (_model.CurrentPageNumber < _model.Pages.Count)
            NavigateToPage(_model.CurrentPageNumber + 1);
    }

    /// <summary>
    /// Stores the viewer's scale in the model. Nothing here reacts to it.
    /// </summary>
    public void UpdateViewerState(double scaleFactor)
    {
        _model.ScaleFactor = scaleFactor;
    }

    /// <summary>
    /// Точките за прихващане на страницата; изчисляват се във фонов режим.
    /// </summary>
    public Task<List<PdfPointModel>> GetSnapPointsForPageAsync(int pageNumber)
    {
        // A missing page returns an already completed empty list.
        QuantityPageModel? page = _model.Document.FindPage(pageNumber);
        if (page is null)
            return Task.FromResult(new List<PdfPointModel>());

        // The PDF is fetched on the calling thread. Any failure to fetch it yields an empty list
        // instead of an exception.
        PdfiumDocument pdf;
        try
        {
            pdf = _host.Pdfs.Get(_model.Document, page);
        }
        catch (Exception)
        {
            return Task.FromResult(new List<PdfPointModel>());
        }

        // The page index is copied to a local, so the background task touches only the PDF and an
        // int, not the page model.
        int pageIndex = page.SourcePageIndex;
        return Task.Run(() => PdfSnapGeometry.GetSnapPoints(pdf, pageIndex, MaxSnapPointsPerPage));
    }

    /// <summary>
    /// A null result means the dialog was cancelled. An empty list also adds nothing.
    /// </summary>
    public void AddPagesFromDialog()
    {
        IList<string>? paths = _dialogs.AskPdfFiles();
        if (paths is null) return;
        if (paths.Count > 0) AddPdfFiles(paths);
    }

    /// <summary>
    /// Paths that do not exist are skipped silently. Per-file failures are collected and reported
    /// in one alert. When pages were added, the view moves to the first of them. Returns the number
    /// of pages added.
    /// </summary>
    public int AddPdfFiles(IEnumerable<string> paths)
    {
        var added = new List<QuantityPageModel>();
        var failed = new List<string>();

        foreach (string path in paths.Where(File.Exists))
        {
            try
            {
                added.AddRange(QuantitiesImporter.AddPdfFile(_model.Document, path));
            }
            catch (Exception ex)
            {
                failed.Add(Path.GetFileName(path) + ": " + ex.Message);
            }
        }

        if (failed.Count > 0)
            _dialogs.Alert("Някои файлове не бяха добавени:\n\n" + string.Join("\n", failed), "Добавяне на PDF");
        if (added.Count > 0)
        {
            _model.RaisePagesChanged();
            RefreshPageItems();
            NavigateToPage(added[0].PageNumber);
            RaiseCommandStates();
        }

        return added.Count;
    }

    /// <summary>
    /// The confirmation states how many markups will go with the page. After removal, drawing names
    /// are resynced for every markup and the view moves to the same page number, clamped to the new
    /// count. For example, deleting the last of five pages goes to page 4, and deleting the only
    /// page navigates to 0, which clears the view.
    /// </summary>
    public void DeleteSelectedPage()
    {
        QuantityPageModel? page = _model.SelectedPage;
        if (page is null) return;
        int markupCount = _model.Markups.Count(x => x.PageNumber == page.PageNumber);
        string question = markupCount > 0
            ? string.Format("Да се изтрие ли страница {0} „{1}“ заедно с {2} маркировки по нея?", page.PageNumber, page.PageLabel, markupCount)
            : string.Format("Да се изтрие ли страница {0} „{1}“?", page.PageNumber, page.PageLabel);
        if (!_dialogs.Confirm(question, "Изтриване на страница")) return;

        int oldPageNumber = page.PageNumber;
        SelectMarkup(null);
        MarkupOperations.RemovePage(_model.Document, oldPageNumber);
        SyncMarkupDrawingNames();
        RefreshPageItems();
        RequestDataRefresh();
        NavigateToPage(Math.Min(oldPageNumber, _model.Pages.Count));
        RaiseCommandStates();
    }

    /// <summary>
    /// A cancelled dialog or an unchanged name does nothing. A new name reaches
    /// Page_PropertyChanged, which refreshes thumbnails and that page's drawing names.
    /// </summary>
    public void RenameSelectedPage()
    {
        QuantityPageModel? page = _model.SelectedPage;
        if (page is null) return;
        string? displayName = _dialogs.AskPageName(page.DisplayName);
        if (displayName is null || string.Equals(displayName, page.DisplayName, StringComparison.CurrentCulture)) return;
        page.DisplayName = displayName;
    }

    /// <summary>
    /// destinationIndex is a 0-based position in page-number order and is clamped to the list. For
    /// example, with pages 1 to 4, moving page 4 to index 0 passes the order 4, 1, 2, 3 to
    /// ReorderPages. Returns false for one page, an unknown page or no movement. The previously
    /// shown page object is navigated to again under whatever number it now has.
    /// </summary>
    public bool MovePageToIndex(int sourcePageNumber, int destinationIndex)
    {
        var orderedPageNumbers = _model.Pages.OrderBy(x => x.PageNumber)
            .Select(x => x.PageNumber).ToList();
        int sourceIndex = orderedPageNumbers.IndexOf(sourcePageNumber);
        if (orderedPageNumbers.Count <= 1 || sourceIndex < 0)
            return false;

        destinationIndex = Math.Max(0, Math.Min(destinationIndex, orderedPageNumbers.Count - 1));
        if (sourceIndex == destinationIndex)
            return false;

        QuantityPageModel? activePage = _model.SelectedPage;
        orderedPageNumbers.RemoveAt(sourceIndex);
        orderedPageNumbers.Insert(destinationIndex, sourcePageNumber);
        MarkupOperations.ReorderPages(_model.Document, orderedPageNumbers);
        SyncMarkupDrawingNames();
        RefreshPageItems();
        RequestDataRefresh();
        if (activePage is not null)
            NavigateToPage(activePage.PageNumber);
        RaiseCommandStates();
        return true;
    }

    /// <summary>
    /// Sets the PageTrim tool. Its two corner clicks end in ApplyTrimFromUi.
    /// </summary>
    public void StartTrimSelectedPage()
    {
        if (_model.SelectedPage is null) return;
        SelectMarkup(null);
        _model.SelectedTool = TakeoffToolType.TrimPage;
        _model.PreviewMeasurement = string.Format("Трим на страница {0}: посочете два срещуположни ъгъла.", _model.SelectedPage.PageNumber);
    }

    /// <summary>
    /// The tool returns to Select first, even if the page is not found. The rectangle through the
    /// two corners is clipped to the page, and a result under 1 point on either side is rejected.
    /// The page is reloaded by force, because the same page would otherwise not be reloaded.
    /// </summary>
    public void ApplyTrimFromUi(int pageNumber, PdfPointModel start, PdfPointModel end)
    {
        QuantityPageModel? page = _model.Document.FindPage(pageNumber);
        _model.SelectedTool = TakeoffToolType.Select;
        if (page is null) return;
        var pageRect = new PdfRectangleModel { Width = page.Width, Height = page.Height };
        PdfRectangleModel trim = PdfRectangleModel.FromPoints(start, end).Intersect(pageRect);
        if (trim.Width < 1 || trim.Height < 1)
        {
            _dialogs.Alert("Областта за трим е твърде малка или е извън страницата.", "Трим на страница");
            return;
        }

        page.SetTrim(trim);
        _model.PreviewMeasurement = string.Format("Трим: {0:N0} × {1:N0} точки", trim.Width, trim.Height);
        NavigateToPage(pageNumber, true);
        RefreshPageItems();
    }

    /// <summary>
    /// Only a trimmed page is cleared. The forced reload shows the full page again.
    /// </summary>
    public void ClearTrimOfSelectedPage()
    {
        QuantityPageModel? page = _model.SelectedPage;
        if (page is null || !page.IsTrimmed) return;
        page.SetTrim(null);
        NavigateToPage(page.PageNumber, true);
        RefreshPageItems();
    }

    /// <summary>
    /// When the thumbnails already match the pages in number order, the items are updated in place,
    /// keeping the bound objects. Otherwise the collection is replaced. With previews on, a render
    /// is started for every page.
    /// </summary>
    private void RefreshPageItems()
    {
        var orderedPages = _model.Pages.OrderBy(x => x.PageNumber).ToList();
        bool sameSequence = _pageThumbnails.Count == orderedPages.Count;
        if (sameSequence)
            for (int index = 0; index < orderedPages.Count; index++)
                if (_pageThumbnails[index].PageNumber != orderedPages[index].PageNumber)
                {
                    sameSequence = false;
                    break;
                }

        if (!sameSequence)
        {
            var items = new ObservableCollection<PageThumbnailItemModel>();
            foreach (QuantityPageModel page in orderedPages)
                items.Add(CreateThumbnailItem(page));
            PageThumbnails = items;
        }
        else
        {
            for (int index = 0; index < orderedPages.Count; index++)
            {
                QuantityPageModel page = orderedPages[index];
                PageThumbnailItemModel item = _pageThumbnails[index];
                item.PageNumber = page.PageNumber;
                item.DisplayName = page.PageLabel;
                item.IsTrimmed = page.IsTrimmed;
                item.Thumbnail = GetCachedThumbnail(page);
            }
        }

        if (_model.IsPagePreviewVisible)
            foreach (QuantityPageModel page in orderedPages)
                CacheThumbnail(page);
        UpdateSelectedThumbnail();
    }

    private PageThumbnailItemModel CreateThumbnailItem(QuantityPageModel page)
    {
        return new PageThumbnailItemModel
        {
            PageNumber = page.PageNumber,
            DisplayName = page.PageLabel,
            IsTrimmed = page.IsTrimmed,
            Thumbnail = GetCachedThumbnail(page)
        };
    }

    /// <summary>
    /// Writes the backing field directly instead of using the SelectedThumbnail setter, so syncing
    /// never triggers navigation.
    /// </summary>
    private void UpdateSelectedThumbnail()
    {
        PageThumbnailItemModel? selected = _model.SelectedPage is null ? null
            : _pageThumbnails.FirstOrDefault(x => x.PageNumber == _model.SelectedPage.PageNumber);
        if (!ReferenceEquals(_selectedThumbnail, selected))
        {
            _selectedThumbnail = selected;
            RaisePropertyChanged(nameof(SelectedThumbnail));
        }
    }

    /// <summary>
    /// Empties only the image cache. Renders still pending finish and refill it.
    /// </summary>
    private void ClearThumbnails()
    {
        _thumbnailCache.Clear();
    }

    /// <summary>
    /// The key combines source file, source page and visible rectangle, formatted with one decimal
    /// in invariant culture. Trimming therefore gives a new key, and two pages showing the same
    /// source area share one image.
    /// </summary>
    private static string GetThumbnailKey(QuantityPageModel page)
    {
        PdfRectangleModel visible = page.VisibleRectangle;
        return string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2:0.#}|{3:0.#}|{4:0.#}|{5:0.#}",
            page.FileId, page.SourcePageIndex, visible.X, visible.Y, visible.Width, visible.Height);
    }

    /// <summary>
    /// Null while previews are hidden or the image has not been rendered yet.
    /// </summary>
    private ImageSource? GetCachedThumbnail(QuantityPageModel page)
    {
        return _model.IsPagePreviewVisible && _thumbnailCache.TryGetValue(GetThumbnailKey(page), out ImageSource source)
            ? source
            : null;
    }

    /// <summary>
    /// Fire-and-forget. It returns when previews are hidden, the image is cached, or a render for
    /// the same key is already pending. Rendering runs on the thread pool, while conversion and
    /// caching happen on the calling thread after the await. A failed render is dropped and the
    /// thumbnail stays empty. On success the image goes to every current item whose page has the
    /// same key, since the items may have been replaced while rendering.
    /// </summary>
    private async void CacheThumbnail(QuantityPageModel page)
    {
        if (!_model.IsPagePreviewVisible || page is null)
            return;

        string key = GetThumbnailKey(page);
        if (_thumbnailCache.ContainsKey(key) || !_pendingThumbnails.Add(key))
            return;

        try
        {
            PdfiumDocument pdf = _host.Pdfs.Get(_model.Document, page);
            int pageIndex = page.SourcePageIndex;
            PdfRectangleModel visible = page.VisibleRectangle;
            PdfBitmapData bitmap = await Task.Run(() => PdfPageRenderer.RenderThumbnail(pdf, pageIndex, visible, ThumbnailHeight));
            _thumbnailCache[key] = ToBitmapSource(bitmap);
        }
        catch (Exception)
        {
            return;
        }
        finally
        {
            _pendingThumbnails.Remove(key);
        }

        foreach (PageThumbnailItemModel item in _pageThumbnails)
        {
            QuantityPageModel matching = _model.Document.FindPage(item.PageNumber);
            if (matching is not null && GetThumbnailKey(matching) == key)
                item.Thumbnail = _thumbnailCache[key];
        }
    }

    /// <summary>
    /// Wraps the renderer's BGRA pixel buffer at 96 dpi. Freeze makes the image immutable, so WPF
    /// can share it across threads.
    /// </summary>
    public static BitmapSource ToBitmapSource(PdfBitmapData bitmap)
    {
        var source = BitmapSource.Create(
            bitmap.Width,
            bitmap.Height,
            96,
            96,
            PixelFormats.Bgra32,
            null,
            bitmap.Pixels,
            bitmap.Stride);
        source.Freeze();
        return source;
    }

    /// <summary>
    /// Prefers the page's trimmed display name, then the source document's file name without
    /// extension, then the document title. The last resort is a numbered placeholder. For example,
    /// a page without a display name taken from "Plan-A.pdf" is named "Plan-A".
    /// </summary>
    private string ResolveDrawingName(int pageNumber)
    {
        QuantityPageModel page = _model.Document.FindPage(pageNumber);
        if (page != null && !string.IsNullOrWhiteSpace(page.DisplayName))
            return page.DisplayName.Trim();

        string sourceName = page?.SourceDocumentName;
        if (string.IsNullOrWhiteSpace(sourceName))
            sourceName = _model.Document.Title;
        if (!string.IsNullOrWhiteSpace(sourceName))
            return Path.GetFileNameWithoutExtension(sourceName);

        return string.Format("Чертеж {0}", pageNumber);
    }

    /// <summary>
    /// Renames every markup. Used after page deletion or reordering, when page numbers shift.
    /// </summary>
    private void SyncMarkupDrawingNames()
    {
        foreach (MarkupModel markup in _model.Markups)
            markup.DrawingName = ResolveDrawingName(markup.PageNumber);
    }

    /// <summary>
    /// Renames only the markups of one page, after that page's display name changes.
    /// </summary>
    private void SyncMarkupDrawingNames(int pageNumber)
    {
        string drawingName = ResolveDrawingName(pageNumber);
        foreach (MarkupModel markup in _model.Markups.Where(x => x.PageNumber == pageNumber))
            markup.DrawingName = drawingName;
    }

    /// <summary>
    /// Each command writes one document setting. Document_PropertyChanged then refreshes the tabs
    /// and the data.
    /// </summary>
    public HomeCommand<SpecificationVisibility?> SetRebarSpecificationCommand { get; private set; }
    public HomeCommand<SpecificationVisibility?> SetTimberSpecificationCommand { get; private set; }
    public HomeCommand<SpecificationVisibility?> SetSteelSpecificationCommand { get; private set; }
    public HomeCommand OpenSteelCatalogCommand { get; private set; }

    /// <summary>
    /// A null value is ignored by all three commands.
    /// </summary>
    private void CreateSpecificationCommands()
    {
        SetRebarSpecificationCommand = new HomeCommand<SpecificationVisibility?>(
            value => { if (value.HasValue) _model.Document.RebarSpecification = value.Value; });
        SetTimberSpecificationCommand = new HomeCommand<SpecificationVisibility?>(
            value => { if (value.HasValue) _model.Document.TimberSpecification = value.Value; });
        SetSteelSpecificationCommand = new HomeCommand<SpecificationVisibility?>(
            value => { if (value.HasValue) _model.Document.SteelSpecification = value.Value; });
        OpenSteelCatalogCommand = new HomeCommand(OpenSteelCatalog);
    }

    public bool IsSteelTabVisible => _isSteelTabVisible;

    public bool IsRebarTabVisible => _isRebarTabVisible;

    public bool IsTimberTabVisible => _isTimberTabVisible;

    private bool _isRebarTabVisible;
    private bool _isTimberTabVisible;
    private bool _isSteelTabVisible;

    /// <summary>
    /// Each flag raises PropertyChanged only when it actually changes.
    /// </summary>
    private void RefreshSpecificationTabs()
    {
        QuantitiesDocumentModel document = _model.Document;
        bool rebar = Specifications.IsRebarVisible(document);
        bool timber = Specifications.IsTimberVisible(document);
        bool steel = Specifications.IsSteelVisible(document);

        if (rebar != _isRebarTabVisible)
        {
            _isRebarTabVisible = rebar;
            RaisePropertyChanged(nameof(IsRebarTabVisible));
        }
        if (timber != _isTimberTabVisible)
        {
            _isTimberTabVisible = timber;
            RaisePropertyChanged(nameof(IsTimberTabVisible));
        }
        if (steel != _isSteelTabVisible)
        {
            _isSteelTabVisible = steel;
            RaisePropertyChanged(nameof(IsSteelTabVisible));
        }
        // Ако изгледът е изчезнал, страницата остава празна - връщаме към таблицата.
        if ((_model.SelectedDataViewMode == DataViewMode.Rebar && !rebar) ||
            (_model.SelectedDataViewMode == DataViewMode.Timber && !timber) ||
            (_model.SelectedDataViewMode == DataViewMode.Steel && !steel))
            _model.SelectedDataViewMode = DataViewMode.Table;
    }

    /// <summary>
    /// Only the three specification settings and SteelPlateEdges matter here. Other document
    /// properties are ignored.
    /// </summary>
    private void Document_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(QuantitiesDocumentModel.RebarSpecification) ||
            e.PropertyName == nameof(QuantitiesDocumentModel.TimberSpecification) ||
            e.PropertyName == nameof(QuantitiesDocumentModel.SteelSpecification) ||
            e.PropertyName == nameof(QuantitiesDocumentModel.SteelPlateEdges))
        {
            if (e.PropertyName == nameof(QuantitiesDocumentModel.SteelPlateEdges))
                RaisePropertyChanged(nameof(SteelPlateEdges));
            RefreshSpecificationTabs();
            RequestDataRefresh();
        }
    }

    /// <summary>
    /// Markups in the current timber scope that FindSuspects returns. ResolveTimberSuspects assigns
    /// them a material.
    /// </summary>
    private TimberSchedule? _timberSchedule;
    private ListCollectionView? _timberView;
    private List<MarkupModel> _timberSuspects = new List<MarkupModel>();

    public TimberSchedule? TimberSchedule
    {
        get => _timberSchedule;
        private set { _timberSchedule = value; RaisePropertyChanged(nameof(TimberSchedule)); }
    }

    public System.ComponentModel.ICollectionView? TimberRowsView
    {
        get => _timberView;
        private set { _timberView = (ListCollectionView?)value; RaisePropertyChanged(nameof(TimberRowsView)); }
    }

    /// <summary>
    /// 0 means every page. Unlike rebar, timber has no drawing filter.
    /// </summary>
    private int TimberScopePage => _showAllDrawings ? 0 : Math.Max(1, _model.CurrentPageNumber);

    public bool HasTimberSuspects => _timberSuspects.Count > 0;

    /// <summary>
    /// Empty when there are no suspects. Up to four distinct names are listed and an ellipsis
    /// stands for the rest, so five suspects named A to E list A, B, C, D and then the ellipsis.
    /// The noun and the verb switch between singular and plural on a count of 1.
    /// </summary>
    public string TimberSuspectText
    {
        get
        {
            if (_timberSuspects.Count == 0)
                return string.Empty;
            List<string> names = _timberSuspects.Select(x => string.IsNullOrWhiteSpace(x.Subject)
                ? QuantitiesText.Describe(x.Type) : x.Subject.Trim()).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
            return string.Format(CultureInfo.CurrentCulture,
                "{0} {1} без материал {2} на дървен материал ({3}{4}).",
                _timberSuspects.Count, _timberSuspects.Count == 1 ? "маркировка" : "маркировки",
                _timberSuspects.Count == 1 ? "прилича" : "приличат",
                string.Join(", ", names.Take(4)), names.Count > 4 ? ", …" : string.Empty);
        }
    }

    /// <summary>
    /// Suspects are filtered to the scope page before the notifications are raised. The schedule is
    /// built for the same scope, and its rows are grouped by KindName.
    /// </summary>
    private void RebuildTimberView()
    {
        _timberSuspects = TimberSchedule.FindSuspects(_model.Document)
            .Where(x => TimberScopePage <= 0 || x.PageNumber == TimberScopePage).ToList();
        RaisePropertyChanged(nameof(HasTimberSuspects));
        RaisePropertyChanged(nameof(TimberSuspectText));
        TimberSchedule = EldaDor.TimberSchedule.Build(_model.Document, TimberScopePage);
        var view = new ListCollectionView(TimberSchedule.Rows.ToList());
        view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(TimberScheduleRow.KindName)));
        TimberRowsView = view;
    }

    /// <summary>
    /// Works on a snapshot of the current suspects. Each Material change also reaches
    /// Markup_PropertyChanged, and the final call schedules the rebuild that recomputes the
    /// suspects.
    /// </summary>
    public void ResolveTimberSuspects(MarkupMaterial material)
    {
        var selected = _timberSuspects.ToList();
        if (selected.Count == 0)
            return;
        foreach (MarkupModel markup in selected)
            markup.Material = material;
        _model.PreviewMeasurement = string.Format(CultureInfo.CurrentCulture,
            "Материал „{0}“ - {1} бр. маркировки.", QuantitiesText.Describe(material), selected.Count);
        RequestDataRefresh();
    }

    /// <summary>
    /// Exports for TimberScopePage, the same scope as the on-screen schedule.
    /// </summary>
    public void ExportTimberScheduleExcel()
        => Export("Спецификацията на дървения материал в Excel", "Excel файлове (*.xlsx)|*.xlsx", ".xlsx",
            () => QuantitiesExcelExport.TimberScheduleToBytes(_model.Document, TimberScopePage));

    private SteelSchedule? _steelSchedule;
    private ListCollectionView? _steelView;
    /// <summary>
    /// Rebuilt with the steel view. Each row holds a mark name and the summed weight of that mark's
    /// markups.
    /// </summary>
    private List<SteelMarkRow> _steelMarkRows = new List<SteelMarkRow>();

    public SteelSchedule? SteelSchedule
    {
        get => _steelSchedule;
        private set { _steelSchedule = value; RaisePropertyChanged(nameof(SteelSchedule)); }
    }

    public System.ComponentModel.ICollectionView? SteelRowsView
    {
        get => _steelView;
        private set { _steelView = (ListCollectionView?)value; RaisePropertyChanged(nameof(SteelRowsView)); }
    }

    public IList<SteelMarkRow> SteelMarkRows => _steelMarkRows;

    public bool HasSteelMarks => _steelMarkRows.Count > 0;

    private bool _hasSteel;

    public bool HasSteel => _hasSteel;

    /// <summary>
    /// Writing the document setting reaches Document_PropertyChanged, which refreshes the tabs and
    /// schedules a rebuild.
    /// </summary>
    public bool SteelPlateEdges
    {
        get => _model.Document.SteelPlateEdges;
        set
        {
            if (_model.Document.SteelPlateEdges == value) return;
            _model.Document.SteelPlateEdges = value;
            RaisePropertyChanged(nameof(SteelPlateEdges));
        }
    }

    /// <summary>
    /// 0 means every page, the same rule as for timber.
    /// </summary>
    private int SteelScopePage => _showAllDrawings ? 0 : Math.Max(1, _model.CurrentPageNumber);

    /// <summary>
    /// Raises HasSteel only when the document's steel presence changes.
    /// </summary>
    private void RefreshSteelColumns()
    {
        bool has = Specifications.HasSteel(_model.Document);
        if (has == _hasSteel) return;
        _hasSteel = has;
        RaisePropertyChanged(nameof(HasSteel));
    }

    /// <summary>
    /// Schedule rows are grouped by SectionTitle. Mark rows use every document markup with steel
    /// data, no problem flag and a non-blank mark, regardless of scope. Marks are grouped by
    /// trimmed name without case, ordered with SteelSchedule.NaturalComparer, and weighted by the
    /// sum of WeightPerMark.
    /// </summary>
    private void RebuildSteelView()
    {
        SteelSchedule = EldaDor.SteelSchedule.Build(_model.Document, SteelScopePage);
        var view = new ListCollectionView(SteelSchedule.Rows.ToList());
        view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(SteelScheduleRow.SectionTitle)));
        SteelRowsView = view;
        var sorted = _model.Document.Markups.Where(x => x.Steel is not null && !x.Steel.HasProblem
            && !string.IsNullOrWhiteSpace(x.Mark)).GroupBy(x => x.Mark.Trim(), StringComparer.CurrentCultureIgnoreCase)
            .OrderBy(x => x.Key, EldaDor.SteelSchedule.NaturalComparer.Instance);
        _steelMarkRows = sorted.Select(x => new SteelMarkRow(this, x.Key,
            x.Sum(m => m.Steel!.WeightPerMark))).ToList();
        RaisePropertyChanged(nameof(SteelMarkRows));
        RaisePropertyChanged(nameof(HasSteelMarks));
    }

    /// <summary>
    /// Counts below 1 become 1. Count 1 is the default, so no record is created for it, and a
    /// record set back to 1 is removed unless it has notes. Names are matched trimmed and without
    /// case. For example, setting an absent mark to 3 adds a record, and setting it later to 0
    /// removes that record when it has no notes.
    /// </summary>
    internal void SetMarkCount(string mark, int count)
    {
        var marks = _model.Document.SteelMarks;
        var existing = marks.FirstOrDefault(x =>
            string.Equals((x.Name ?? string.Empty).Trim(), mark, StringComparison.CurrentCultureIgnoreCase));
        count = Math.Max(1, count);
        if (existing is null && count == 1) return;
        if (existing is null)
            marks.Add(new SteelMarkModel { Name = mark, Count = count });
        else if (count == 1 && string.IsNullOrEmpty(existing.Notes))
            marks.Remove(existing);
        else
            existing.Count = count;
        _model.PreviewMeasurement = string.Format(CultureInfo.CurrentCulture,
            "Марка {0}: {1} бр.", mark, count);
        RequestDataRefresh();
    }

    /// <summary>
    /// The count is read through the document, which applies its own rule for marks that have no
    /// record.
    /// </summary>
    internal int GetMarkCount(string mark) => _model.Document.MarkCount(mark);

    /// <summary>
    /// Runs when a profile changes. Unknown profiles are left as typed. A known profile fills a
    /// blank grade, turns material None into Steel, and rewrites the profile to the catalog label
    /// only when the text differs. That rewrite raises Profile again, resolves to the same label
    /// and stops.
    /// </summary>
    private void NormalizeSteelProfile(MarkupModel markup)
    {
        string profile = (markup.Profile ?? string.Empty).Trim();
        if (profile.Length == 0) return;
        SteelSection section = EldaDor.SteelNotation.Resolve(profile, EldaDor.SteelCatalog.ForDocument(_model.Document));
        if (!section.IsKnown) return;
        if (string.IsNullOrWhiteSpace(markup.Grade) && !string.IsNullOrEmpty(section.Grade))
            markup.Grade = section.Grade;
        if (markup.Material == MarkupMaterial.None)
            markup.Material = MarkupMaterial.Steel;
        if (!string.Equals(markup.Profile, section.Label, StringComparison.Ordinal))
            markup.Profile = section.Label;
    }

    /// <summary>
    /// Exports for SteelScopePage, the same scope as the on-screen schedule.
    /// </summary>
    public void ExportSteelScheduleExcel()
        => Export("Спецификацията на стоманата в Excel", "Excel файлове (*.xlsx)|*.xlsx", ".xlsx",
            () => QuantitiesExcelExport.SteelScheduleToBytes(_model.Document, SteelScopePage));

    public void OpenSteelCatalog()
    {
        // Профилът важи за стоманените маркировки на селекцията.
        List<MarkupModel> targets = _model.SelectedMarkups.Where(x => EldaDor.SteelTakeoff.IsSteelType(x.Type)).ToList();
        // Falls back to the primary markup when the selection list held no steel markup but the
        // primary is one.
        if (targets.Count == 0 && _model.SelectedMarkup is not null && EldaDor.SteelTakeoff.IsSteelType(_model.SelectedMarkup.Type))
            targets.Add(_model.SelectedMarkup!);
        string? current = targets.Select(x => x.Profile).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));
        // The dialog opens even with no targets. A blank choice or an empty target list then
        // changes nothing.
        string? chosen = _dialogs.AskSteelProfile(EldaDor.SteelCatalog.ForDocument(_model.Document), current, targets.Count);
        if (string.IsNullOrWhiteSpace(chosen) || targets.Count == 0) return;
        foreach (MarkupModel markup in targets)
        {
            markup.Material = MarkupMaterial.Steel;
            markup.Profile = chosen;
        }
        _model.PreviewMeasurement = string.Format(CultureInfo.CurrentCulture,
            "Профил „{0}“ - {1} бр. маркировки.", chosen, targets.Count);
        RequestDataRefresh();
    }

    /// <summary>
    /// Starter JSON for the user profile file: a description and empty families and profiles
    /// arrays.
    /// </summary>
    private const string SteelUserTemplate = "{\n" +
        "  \"description\": \"Потребителски профили за „Нови к-ва“ - схемата е като на steel-catalog.json (Docs/Quantities/STEEL-PEQ.md). Профил: family (семейство от каталога или ново), name (надпис), A (cm²), G (kg/m при 7850 kg/m³), AL (m²/m) - числата от каталога на производителя. Ползваните профили се записват и в .peq.\",\n" +
        "  \"families\": [],\n" +
        "  \"profiles\": []\n" +
        "}\n";

    /// <summary>
    /// Creates the folder and the starter file (UTF-8 without BOM) only when the file is missing,
    /// then opens it with the shell's default program. Any failure is reported in the preview text
    /// instead of a dialog.
    /// </summary>
    public void OpenUserSteelProfiles()
    {
        string path = EldaDor.SteelCatalog.UserFilePath;
        try
        {
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllText(path, SteelUserTemplate, new System.Text.UTF8Encoding(false));
            }
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            _model.PreviewMeasurement = "Потребителските профили: " + path;
        }
        catch (Exception ex)
        {
            _model.PreviewMeasurement = "Файлът с потребителските профили не се отваря: " + ex.Message;
        }
    }
    /// <summary>
    /// Built on every read. The first entry is steel with density 0, followed by each catalog
    /// material except the one whose id is "steel", compared without case.
    /// </summary>
    public IList<SteelMetalOption> MetalOptions
    {
        get
        {
            var options = new List<SteelMetalOption> { new SteelMetalOption("Стомана", 0) };
            options.AddRange(EldaDor.SteelCatalog.Default.Materials.Where(x =>
                    !string.Equals(x.Id, "steel", StringComparison.OrdinalIgnoreCase))
                .Select(x => new SteelMetalOption(x.Name, x.Density)));
            return options;
        }
    }

    /// <summary>
    /// Grade names from the default catalog, in catalog order.
    /// </summary>
    public IList<string> GradeOptions
        => EldaDor.SteelCatalog.Default.Grades.Select(x => x.Name).ToList();

    /// <summary>
    /// Only series markups are toggled, between the two directions. The message describes the new
    /// direction in lower case and shows the current measurement.
    /// </summary>
    public void ToggleSeriesDirection(MarkupModel? markup)
    {
        if (markup is null || !markup.IsSeries) return;
        markup.Direction = markup.Direction == SeriesDirection.Across
            ? SeriesDirection.Along : SeriesDirection.Across;
        _model.PreviewMeasurement = string.Format("{0}: {1} на първата страна - {2}",
            markup.Subject, QuantitiesText.Describe(markup.Direction).ToLowerInvariant(), markup.Measurement.DisplayValue);
    }

    /// <summary>
    /// Rotates the points left by one, so the second side becomes the support: A, B, C, D becomes
    /// B, C, D, A. Fewer than three points do nothing. The points are cloned into a new collection
    /// and assigned through the Points property.
    /// </summary>
    public void RotateSeriesSupport(MarkupModel? markup)
    {
        if (markup is null || !markup.IsSeries || markup.Points.Count < 3) return;
        var rotated = markup.Points.Skip(1).Concat(markup.Points.Take(1)).Select(x => x.Clone()).ToList();
        markup.Points = new ObservableCollection<PdfPointModel>(rotated);
        _model.PreviewMeasurement = string.Format("{0}: нова опора - {1}", markup.Subject, markup.Measurement.DisplayValue);
    }
    /// <summary>
    /// A new array on every read, listing the two series directions.
    /// </summary>
    public IList<SeriesDirection> DirectionOptions
        => new[] { SeriesDirection.Across, SeriesDirection.Along };

    /// <summary>
    /// Entry 0 has no levels and stands for no grouping. The selected-option getters fall back to
    /// it.
    /// </summary>
    private static readonly DataGroupOptionModel[] MarkupGroupOptions =
    {
        new("Без групиране"),
        new("Чертеж", DataGroupLevel.Drawing),
        new("Чертеж → Предмет", DataGroupLevel.Drawing, DataGroupLevel.Subject),
        new("Чертеж → Вид", DataGroupLevel.Drawing, DataGroupLevel.Type),
        new("Предмет", DataGroupLevel.Subject),
        new("Предмет → Чертеж", DataGroupLevel.Subject, DataGroupLevel.Drawing),
        new("Вид", DataGroupLevel.Type),
        new("Мярка", DataGroupLevel.Unit)
    };
    /// <summary>
    /// Rebar grouping uses RebarScheduleRow properties, apart from Drawing.
    /// </summary>
    private static readonly DataGroupOptionModel[] RebarGroupOptions =
    {
        new("Без групиране"),
        new("Чертеж", DataGroupLevel.Drawing),
        new("Чертеж → Диаметър", DataGroupLevel.Drawing, DataGroupLevel.Diameter),
        new("Диаметър", DataGroupLevel.Diameter),
        new("Форма", DataGroupLevel.Shape)
    };
    private readonly ObservableCollection<RebarDrawingFilterModel> _rebarDrawingFilters
        = new ObservableCollection<RebarDrawingFilterModel>();
    /// <summary>
    /// Ids of markups being recalculated. Markup_PropertyChanged ignores their events, and
    /// RefreshMarkup treats a second entry as a no-op.
    /// </summary>
    private readonly HashSet<Guid> _markupsBeingRefreshed = new HashSet<Guid>();
    /// <summary>
    /// Pages touched since the outermost BeginInteractiveMarkupEdit.
    /// </summary>
    private readonly HashSet<int> _interactiveEditPages = new HashSet<int>();
    private DateTime _lastInteractiveRefresh = DateTime.MinValue;
    /// <summary>
    /// The minimum gap between full recomputations during a drag.
    /// </summary>
    private static readonly TimeSpan InteractiveRefreshInterval = TimeSpan.FromMilliseconds(60);
    /// <summary>
    /// Images keyed by GetThumbnailKey. The cache is cleared when a document is attached and when
    /// previews are turned off.
    /// </summary>
    private readonly Dictionary<string, ImageSource> _thumbnailCache = new Dictionary<string, ImageSource>(StringComparer.Ordinal);
    /// <summary>
    /// Keys with a render in flight, so each image is rendered once at a time.
    /// </summary>
    private readonly HashSet<string> _pendingThumbnails = new HashSet<string>(StringComparer.Ordinal);
    private ObservableCollection<PageThumbnailItemModel> _pageThumbnails = new ObservableCollection<PageThumbnailItemModel>();

    private readonly QuantitiesStateModel _model = new QuantitiesStateModel();
    private readonly QuantitiesDocumentHost _host;
    private readonly EstimateViewModel _estimate;
    private PdfPageSource? _currentPageSource;

    /// <summary>
    /// Defaults are set first. Commands are created before EstimateViewModel, which receives this
    /// instance. Host and model events are hooked before the first AttachDocument, so that first
    /// attachment already reacts to model changes.
    /// </summary>
    public QuantitiesViewModel(QuantitiesDocumentHost host)
    {
        _host = host ?? throw new ArgumentNullException(nameof(host));
        MouseWheelZoomStepPercent = 15;
        DefaultLengthUnit = "m";
        DefaultCountUnit = "бр";
        CreateCommands();
        // _estimate stays null until here, which is why RequestDataRefresh calls it with ?. .
        _estimate = new EstimateViewModel(this);
        _host.DocumentReplacing += OnDocumentReplacing;
        _host.DocumentReplaced += OnDocumentReplaced;
        _model.PropertyChanged += Model_PropertyChanged;
        AttachDocument(restoreSelection: false);
    }

    public QuantitiesDocumentHost Host => _host;
    public QuantitiesStateModel Model => _model;
    public EstimateViewModel Estimate => _estimate;
    /// <summary>
    /// Grouping is offered only in the table, summary and rebar modes.
    /// </summary>
    public bool IsGroupButtonVisible
        => !_model.IsReportModeSelected && !_model.IsEstimateModeSelected
            && !_model.IsTimberModeSelected && !_model.IsSteelModeSelected;
    /// <summary>
    /// The scope count is shown only in the modes that list markups.
    /// </summary>
    public bool IsScopeCountVisible
        => !_model.IsRebarModeSelected && !_model.IsEstimateModeSelected
            && !_model.IsTimberModeSelected && !_model.IsSteelModeSelected;
    public double MouseWheelZoomStepPercent { get; set; }
    public string DefaultLengthUnit { get; set; }
    public string DefaultCountUnit { get; set; }

    /// <summary>
    /// Commands that need a page source are re-queried only on an actual change.
    /// </summary>
    public PdfPageSource? CurrentPageSource
    {
        get => _currentPageSource;
        private set
        {
            if (SetProperty(ref _currentPageSource, value))
                RaiseCommandStates();
        }
    }

    public bool IsPanMode => _model.SelectedTool == TakeoffToolType.Pan;

    /// <summary>
    /// The old document is unhooked first, so its events no longer reach this instance. A fresh
    /// attach clears the clipboard, tool, preview and selection; a restoring attach keeps them. The
    /// view moves to the preferred page, clamped to the page count, with a forced reload because
    /// the page source belongs to the previous document. For example, page 7 with a new five-page
    /// document shows page 5, and a document with no pages navigates to 0.
    /// </summary>
    private void AttachDocument(bool restoreSelection)
    {
        UnhookDocument();
        QuantitiesDocumentModel document = _host.Document;
        _model.Document = document;
        HookDocument(document);
        _estimate.Attach(document.Estimate);
        _countContinuationTemplate = null;
        _activeToolTemplateId = Guid.Empty;
        if (!restoreSelection)
        {
            _markupClipboard = null;
            _model.SelectedTool = TakeoffToolType.Select;
            _model.PreviewMeasurement = null;
            SelectMarkup(null);
            RaisePropertyChanged(nameof(HasMarkupClipboard));
        }
        ClearThumbnails();
        _host.WithoutTracking(SyncMarkupDrawingNames);
        RefreshPageItems();
        RefreshReportTypeFilters();
        SyncCustomColumnOptions();
        RefreshReportGroupFields();
        RefreshToolTemplateShortcuts();
        RaiseToolTemplatePresentationChanged();
        RaisePropertyChanged(nameof(TableMarkups));
        RaisePropertyChanged(nameof(SteelPlateEdges));
        RequestDataRefresh();

        int preferredPage = restoreSelection ? _pageBeforeReplace : 1;
        if (document.Pages.Count == 0)
            NavigateToPage(0);
        else
            NavigateToPage(Math.Max(1, Math.Min(preferredPage, document.Pages.Count)), forceReload: true);

        // Markups are matched by Id, because the selection saved before the replacement is a list
        // of ids.
        if (restoreSelection && _selectionBeforeReplace is not null)
        {
            var selected = document.Markups
                .Where(x => _selectionBeforeReplace.Contains(x.Id))
                .ToList();
            MarkupModel? primary = selected.FirstOrDefault(x => x.Id == _primaryBeforeReplace);
            SetSelectedMarkups(selected, primary);
        }

        _model.RaisePagesChanged();
        RaiseCommandStates();
    }

    /// <summary>
    /// Saves the selected ids, the primary id and the current page before the host swaps documents.
    /// </summary>
    private void OnDocumentReplacing(object sender, EventArgs e)
    {
        _selectionBeforeReplace = _model.SelectedMarkups.Select(x => x.Id).ToList();
        _primaryBeforeReplace = _model.SelectedMarkup is not null
            ? _model.SelectedMarkup.Id : Guid.Empty;
        _pageBeforeReplace = _model.CurrentPageNumber;
    }

    /// <summary>
    /// The selection is restored only when DocumentReplacing ran first. The saved list is then
    /// cleared, so a later attach without that event starts fresh.
    /// </summary>
    private void OnDocumentReplaced(object sender, EventArgs e)
    {
        bool restoreSelection = _selectionBeforeReplace is not null;
        AttachDocument(restoreSelection);
        _selectionBeforeReplace = null;
    }

    /// <summary>
    /// The document whose events are hooked. UnhookDocument uses it instead of _model.Document, so
    /// it always detaches from the document it hooked.
    /// </summary>
    private QuantitiesDocumentModel? _trackedDocument;

    /// <summary>
    /// Subscribes to the document, its five collections and every existing item. New items are
    /// hooked later by the collection handlers.
    /// </summary>
    private void HookDocument(QuantitiesDocumentModel document)
    {
        _trackedDocument = document;
        document.PropertyChanged += Document_PropertyChanged;
        document.Pages.CollectionChanged += Pages_CollectionChanged;
        document.Markups.CollectionChanged += Markups_CollectionChanged;
        document.Calibrations.CollectionChanged += Calibrations_CollectionChanged;
        document.CustomColumns.CollectionChanged += CustomColumns_CollectionChanged;
        document.ToolTemplates.CollectionChanged += ToolTemplates_CollectionChanged;
        foreach (QuantityPageModel page in document.Pages)
            page.PropertyChanged += Page_PropertyChanged;
        foreach (MarkupModel markup in document.Markups)
            markup.PropertyChanged += Markup_PropertyChanged;
        foreach (PageCalibrationModel calibration in document.Calibrations)
            calibration.PropertyChanged += Calibration_PropertyChanged;
        foreach (CustomColumnModel column in document.CustomColumns)
            column.PropertyChanged += CustomColumn_PropertyChanged;
        foreach (ToolTemplateModel template in document.ToolTemplates)
            template.PropertyChanged += ToolTemplate_PropertyChanged;
    }

    /// <summary>
    /// Mirrors HookDocument, including every item still in the collections.
    /// </summary>
    private void UnhookDocument()
    {
        QuantitiesDocumentModel? document = _trackedDocument;
        if (document == null)
            return;

        document.PropertyChanged -= Document_PropertyChanged;
        document.Pages.CollectionChanged -= Pages_CollectionChanged;
        document.Markups.CollectionChanged -= Markups_CollectionChanged;
        document.Calibrations.CollectionChanged -= Calibrations_CollectionChanged;
        document.CustomColumns.CollectionChanged -= CustomColumns_CollectionChanged;
        document.ToolTemplates.CollectionChanged -= ToolTemplates_CollectionChanged;
        foreach (QuantityPageModel page in document.Pages)
            page.PropertyChanged -= Page_PropertyChanged;
        foreach (MarkupModel markup in document.Markups)
            markup.PropertyChanged -= Markup_PropertyChanged;
        foreach (PageCalibrationModel calibration in document.Calibrations)
            calibration.PropertyChanged -= Calibration_PropertyChanged;
        foreach (CustomColumnModel column in document.CustomColumns)
            column.PropertyChanged -= CustomColumn_PropertyChanged;
        foreach (ToolTemplateModel template in document.ToolTemplates)
            template.PropertyChanged -= ToolTemplate_PropertyChanged;
        _trackedDocument = null;
    }

    /// <summary>
    /// Recomputes every measurement and then every computed column. Export calls it so the written
    /// file matches a full recomputation.
    /// </summary>
    public void PrepareForSaving()
    {
        TakeoffEngine.RecalculateAll(_model.Document);
        QuantitiesReports.RefreshComputedColumns(_model.Document);
    }

    /// <summary>
    /// Maps model property changes to the view model properties, command states and refreshes that
    /// depend on them.
    /// </summary>
    private void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(QuantitiesStateModel.SelectedTool):
                RaisePropertyChanged(nameof(IsPanMode));
                RaisePropertyChanged(nameof(ActiveTool));
                RaiseCommandStates();
                break;

            case nameof(QuantitiesStateModel.SelectedMarkup):
                RaiseToolTemplatePresentationChanged();
                RaiseCommandStates();
                break;

            case nameof(QuantitiesStateModel.SelectedMarkups):
                RaiseCommandStates();
                break;

            case nameof(QuantitiesStateModel.SelectedPage):
            case nameof(QuantitiesStateModel.CurrentPageNumber):
                UpdateSelectedThumbnail();
                RaiseCommandStates();
                // In current-page mode the table filter and views depend on the page number, so a
                // page change rescopes them.
                if (e.PropertyName == nameof(QuantitiesStateModel.CurrentPageNumber) && !_showAllDrawings)
                    RefreshScope();
                break;

            case nameof(QuantitiesStateModel.IsPagePreviewVisible):
                if (!_model.IsPagePreviewVisible)
                    ClearThumbnails();
                RefreshPageItems();
                break;

            case nameof(QuantitiesStateModel.IsPagesPanelVisible):
                if (_model.IsPagesPanelVisible)
                    RefreshPageItems();
                break;

            case nameof(QuantitiesStateModel.SelectedDataViewMode):
            case nameof(QuantitiesStateModel.IsDataPanelVisible):
                RaisePropertyChanged(nameof(ActiveDataView));
                RaisePropertyChanged(nameof(IsGrouped));
                RaisePropertyChanged(nameof(GroupButtonText));
                RaisePropertyChanged(nameof(IsGroupButtonVisible));
                RaisePropertyChanged(nameof(IsScopeCountVisible));
                // The estimate is active only while the data panel is open in estimate mode.
                _estimate.IsActive = _model.IsDataPanelVisible && _model.IsEstimateModeSelected;
                RequestDataRefresh();
                break;
        }
    }

    /// <summary>
    /// Hooks added pages and unhooks removed ones, then refreshes thumbnails and page commands.
    /// </summary>
    private void Pages_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems is not null)
            foreach (QuantityPageModel page in e.NewItems)
                page.PropertyChanged += Page_PropertyChanged;
        if (e.OldItems is not null)
            foreach (QuantityPageModel page in e.OldItems)
                page.PropertyChanged -= Page_PropertyChanged;
        _model.RaisePagesChanged();
        RefreshPageItems();
        RaiseCommandStates();
    }

    /// <summary>
    /// Only name, number and trim changes affect thumbnails. Only a name change affects drawing
    /// names.
    /// </summary>
    private void Page_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not QuantityPageModel page)
            return;

        if (e.PropertyName == nameof(QuantityPageModel.DisplayName) ||
            e.PropertyName == nameof(QuantityPageModel.PageNumber) ||
            e.PropertyName == nameof(QuantityPageModel.IsTrimmed))
        {
            RefreshPageItems();
            if (e.PropertyName == nameof(QuantityPageModel.DisplayName))
                SyncMarkupDrawingNames(page.PageNumber);
        }
    }

    /// <summary>
    /// A Move reports the moved markup in both NewItems and OldItems. It stays in the document, so
    /// subscriptions and computed columns are left as they are. Added markups get their computed
    /// columns right away.
    /// </summary>
    private void Markups_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action != NotifyCollectionChangedAction.Move && e.NewItems is not null)
            foreach (MarkupModel markup in e.NewItems)
            {
                markup.PropertyChanged += Markup_PropertyChanged;
                QuantitiesReports.RefreshComputedColumns(markup, _model.Document.CustomColumns.ToList());
            }
        if (e.Action != NotifyCollectionChangedAction.Move && e.OldItems is not null)
            foreach (MarkupModel markup in e.OldItems)
                markup.PropertyChanged -= Markup_PropertyChanged;
        NormalizeSelection();
        RefreshReportTypeFilters();
        RequestDataRefresh();
        RaiseCommandStates();
    }

    /// <summary>
    /// Recomputes the pages of added and removed calibrations, and every page on Reset.
    /// </summary>
    private void Calibrations_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        var affectedPages = new HashSet<int>();
        if (e.NewItems is not null)
        {
            foreach (PageCalibrationModel calibration in e.NewItems)
            {
                calibration.PropertyChanged += Calibration_PropertyChanged;
                affectedPages.Add(calibration.PageNumber);
            }
        }
        if (e.OldItems is not null)
        {
            foreach (PageCalibrationModel calibration in e.OldItems)
            {
                calibration.PropertyChanged -= Calibration_PropertyChanged;
                affectedPages.Add(calibration.PageNumber);
            }
        }
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            foreach (QuantityPageModel page in _model.Pages)
                affectedPages.Add(page.PageNumber);
        }
        RecalculatePages(affectedPages);
        RequestDataRefresh();
    }

    /// <summary>
    /// A change to ScaleFactor alone does not recompute. Any other calibration property recomputes
    /// its page.
    /// </summary>
    private void Calibration_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not PageCalibrationModel calibration || e.PropertyName == nameof(PageCalibrationModel.ScaleFactor))
            return;

        RecalculatePages(new[] { calibration.PageNumber });
        RequestDataRefresh();
    }

    /// <summary>
    /// Markups under the refresh guard are ignored. Properties that affect geometry or measurement
    /// remeasure the markup, visibility recomputes area pages, and name, profile and custom-value
    /// changes update their dependent data. Purely descriptive properties only rebuild the views.
    /// Properties not listed are ignored.
    /// </summary>
    private void Markup_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not MarkupModel markup || _markupsBeingRefreshed.Contains(markup.Id))
            return;

        switch (e.PropertyName)
        {
            case nameof(MarkupModel.Points):
            case nameof(MarkupModel.Height):
            case nameof(MarkupModel.PageNumber):
            case nameof(MarkupModel.Width):
            case nameof(MarkupModel.Slope):
            case nameof(MarkupModel.Holes):
            case nameof(MarkupModel.Step):
            case nameof(MarkupModel.Text):
            case nameof(MarkupModel.Type):
            case nameof(MarkupModel.Direction):
                // По време на влачене RefreshMarkupsInteractively е единственият, който
                // пресмята - иначе двата пътя пресмятат всеки кадър двойно.
                if (e.PropertyName == nameof(MarkupModel.Points) && _interactiveMarkupEditDepth > 0)
                    return;
                // Moving a markup to another page renames it after that page's drawing.
                if (e.PropertyName == nameof(MarkupModel.PageNumber))
                    markup.DrawingName = ResolveDrawingName(markup.PageNumber);
                RefreshMarkup(markup);
                break;

            // A hidden area is recomputed with its page before the views are rebuilt.
            case nameof(MarkupModel.IsVisible):
                if (markup.IsAreaMarkup)
                    RecalculatePages(new[] { markup.PageNumber });
                RequestDataRefresh();
                break;

            // An indexer change, property name "Item[]", recomputes computed columns from the
            // markup's values.
            case "Item[]":
                QuantitiesReports.RefreshComputedColumns(markup, _model.Document.CustomColumns.ToList());
                RequestDataRefresh();
                break;
            // Subject changes can add or remove report name filters.
            case nameof(MarkupModel.Subject):
                RefreshReportTypeFilters();
                RequestDataRefresh();
                break;
            // NormalizeSteelProfile may rewrite the profile, grade and material before the
            // rebuild.
            case nameof(MarkupModel.Profile):
                NormalizeSteelProfile(markup);
                RequestDataRefresh();
                break;
            case nameof(MarkupModel.Space):
            case nameof(MarkupModel.Grade):
            case nameof(MarkupModel.Notes):
            case nameof(MarkupModel.Mark):
            case nameof(MarkupModel.Unit):
            case nameof(MarkupModel.UnitPrice):
            case nameof(MarkupModel.Density):
            case nameof(MarkupModel.RebarShapes):
            case nameof(MarkupModel.DrawingName):
            case nameof(MarkupModel.Material):
                RequestDataRefresh();
                break;
        }
    }

    /// <summary>
    /// Hooks added templates and unhooks removed ones, then renumbers shortcuts by position.
    /// </summary>
    private void ToolTemplates_CollectionChanged(
        object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems is not null)
            foreach (ToolTemplateModel template in e.NewItems)
                template.PropertyChanged += ToolTemplate_PropertyChanged;
        if (e.OldItems is not null)
            foreach (ToolTemplateModel template in e.OldItems)
                template.PropertyChanged -= ToolTemplate_PropertyChanged;
        RefreshToolTemplateShortcuts();
        RaiseToolTemplatePresentationChanged();
        RaiseCommandStates();
    }

    /// <summary>
    /// Only name, tool and style changes affect the template menus and button text.
    /// </summary>
    private void ToolTemplate_PropertyChanged(
        object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ToolTemplateModel.Name) ||
            e.PropertyName == nameof(ToolTemplateModel.ToolType) ||
            e.PropertyName == nameof(ToolTemplateModel.Style))
            RaiseToolTemplatePresentationChanged();
    }

    /// <summary>
    /// Page numbers of 0 or less are dropped and duplicates merged, and pages are processed in
    /// ascending order. All markups of a page are under the guard while the engine recomputes it
    /// and their computed columns are refreshed. The guard is released in the finally block even on
    /// failure. The preview follows the selected markup if its page was recomputed.
    /// </summary>
    private void RecalculatePages(IEnumerable<int> pageNumbers)
    {
        var pages = new HashSet<int>(pageNumbers.Where(x => x > 0));
        if (pages.Count == 0)
            return;

        // The column list is copied once and reused for every page.
        List<CustomColumnModel> computedColumns = _model.Document.CustomColumns.ToList();
        foreach (int pageNumber in pages.OrderBy(x => x))
        {
            List<MarkupModel> pageMarkups = _model.Markups
                .Where(x => x.PageNumber == pageNumber).ToList();
            foreach (MarkupModel markup in pageMarkups)
                _markupsBeingRefreshed.Add(markup.Id);
            try
            {
                TakeoffEngine.RecalculatePage(_model.Document, pageNumber);
                foreach (MarkupModel markup in pageMarkups)
                    QuantitiesReports.RefreshComputedColumns(markup, computedColumns);
            }
            finally
            {
                foreach (MarkupModel markup in pageMarkups)
                    _markupsBeingRefreshed.Remove(markup.Id);
            }
        }
        if (_model.SelectedMarkup is not null && pages.Contains(_model.SelectedMarkup.PageNumber))
            _model.PreviewMeasurement = _model.SelectedMarkup.Measurement.DisplayValue;
    }

    /// <summary>
    /// True from the moment a rebuild is queued until it starts.
    /// </summary>
    private bool _dataRefreshPending;

    /// <summary>
    /// The estimate is told about every change. View rebuilds are combined: the first request
    /// queues one at Background priority, and later requests return until it starts. For example,
    /// removing twenty markups triggers one rebuild. The flag is cleared before RebuildDataViews,
    /// so a request made during the rebuild queues another.
    /// </summary>
    private void RequestDataRefresh()
    {
        _estimate?.DocumentChanged();
        if (_dataRefreshPending)
            return;

        _dataRefreshPending = true;
        // Without a WPF Application, the current thread's dispatcher is used.
        Dispatcher dispatcher = Application.Current is null
            ? Dispatcher.CurrentDispatcher : Application.Current.Dispatcher;
        dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
        {
            _dataRefreshPending = false;
            RebuildDataViews();
        }));
    }

    /// <summary>
    /// Non-null only between DocumentReplacing and DocumentReplaced.
    /// </summary>
    private System.Collections.Generic.List<Guid>? _selectionBeforeReplace;
    private Guid _primaryBeforeReplace;
    private int _pageBeforeReplace;
}
