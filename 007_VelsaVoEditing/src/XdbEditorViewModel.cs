/*
 * Holds all the editing state behind the workbook editor window and turns each user command into
 * calls on the document and on the row, catalog, clipboard and service helpers. Selection is
 * tracked in two parallel forms, budget rows and catalog entries, and ActiveView decides which of
 * the two each command reads. Every change the document reports marks an undo snapshot as pending,
 * and a short timer pushes that snapshot once the edits pause. The bindings only learn about
 * changes through RaiseState and RaiseCommands, so any path that alters the document, the
 * selection or the view has to call the matching one. Load, CreateNew, Recover and Unload all go
 * through SetDocument, which resets the selection, the view and the undo history for the new
 * document.
 */
namespace VelsaVoEditing
{
    using VelsaVo;
    using VelsaVo.Editing;
    using PECore;
    using PECommon.Services;
    using PETheme.Controls;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// The view model of the workbook editor. The rows and the commands work on XdbEditorRow,
    /// the catalog entries and the document.
    /// </summary>
    public class XdbEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Quiet time after the last document change before a snapshot is taken. With 400 ms, edits
        /// at 0, 100 and 250 ms each restart the timer, so it fires once at 650 ms and the three
        /// edits become one undo step.
        /// </summary>
        private const int SnapshotDelayInMs = 400;

        /// <summary>
        /// Runs on the UI dispatcher. OnDocumentChanged restarts it on every change, and
        /// FlushPendingSnapshot stops it, so it fires at most once per pause in editing.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _snapshotTimer;
	    private XdbEditorDocument _document;
	    private XdbEditorRow _selectedRow;
	    private bool _isAnalysisPanelOpen;
        private bool _isNotesPanelOpen;
	    private XdbEditorResource _selectedResource;
		private XdbEditorViewKind _activeView = XdbEditorViewKind.Cmp;
		private XdbEditorCatalogEntry _selectedEntry;
		/// <summary>
		/// What the grid reports as its multi-selection. It can be null or hold a single row, and
		/// TargetRows then falls back to _selectedRow.
		/// </summary>
		private IList<XdbEditorRow> _selectedRows;
		private IList<XdbEditorCatalogEntry> _selectedEntries;

        // Undo and redo. A change of the document only marks a snapshot as pending; the snapshot
        // is pushed onto the undo stack once the changes have stopped for a moment.
        private readonly XdbUndoStack _undoStack = new XdbUndoStack();
        /// <summary>
        /// Set by OnDocumentChanged and cleared only by FlushPendingSnapshot. While it is true, the
        /// latest edits are not yet on the undo stack, which is why Undo stays enabled even when
        /// UndoCount is zero.
        /// </summary>
        private bool _hasPendingSnapshot;
        /// <summary>
        /// True only while an undo or redo is rebuilding the document, so the Changed events that
        /// restoring raises are not recorded as a new edit.
        /// </summary>
        private bool _isRestoring;
        private readonly XdbValidationIterator _validationIterator = new XdbValidationIterator();
        private string _validationStatus = string.Empty;
		private string _filePath = string.Empty;
		/// <summary>
		/// Search dialogs that are still open for this document. Each one removes itself on Closed,
		/// and Unload closes whatever is left.
		/// </summary>
		private readonly List<XdbSearchDialog> _searchDialogs = new List<XdbSearchDialog>();

        /// <summary>Initializes a new instance of the <see cref="XdbEditorViewModel"/> class.</summary>
        public XdbEditorViewModel()
        {
            this._snapshotTimer = new System.Windows.Threading.DispatcherTimer();
            this._snapshotTimer.Interval = TimeSpan.FromMilliseconds(SnapshotDelayInMs);
            // Every tick flushes the pending snapshot. The flush stops the timer itself, so the
            // timer does not keep ticking while nothing changes.
            this._snapshotTimer.Tick += (e, s) => this.FlushPendingSnapshot();

		    // HomeCommand takes an execute action and a can-execute predicate. The predicates read
		    // the live state, so they only update when RaiseCommands is called.
		    this.CopyCommand = new HomeCommand(this.CopyExecute, this.CanCopy);
            // Cut uses the same predicate as Copy: in a catalog at least one non-branch target
            // entry is needed, in the budget a selected row.
            this.CutCommand = new HomeCommand(this.CutExecute, this.CanCopy);
            this.PasteCommand = new HomeCommand(this.PasteExecute, this.HasDocument);
		    this.CopyAnalysisCommand = new HomeCommand(this.CopyAnalysisExecute, this.HasSelectedAnalysis);
            // Pasting an analysis needs a selected position, not a branch, because resources only
            // go into a position's analysis.
            this.PasteAnalysisCommand = new HomeCommand(this.PasteAnalysisExecute, this.HasSelectedPosition);
		    this.AddBranchCommand = new HomeCommand(this.AddBranchExecute, this.HasDocument);
            this.AddPositionCommand = new HomeCommand(this.AddPositionExecute, this.HasDocument);
            this.DeleteCommand = new HomeCommand(this.DeleteExecute, this.HasSelectedItem);
            this.DeleteAnalysisCommand = new HomeCommand(this.DeleteAnalysisExecute, this.HasSelectedAnalysis);
            // Moving works on the whole target selection of whichever view is shown, so the
            // predicate switches between the catalog and the row helpers on IsCatalogView, just as
            // MoveUpExecute does.
            this.MoveUpCommand = new HomeCommand(this.MoveUpExecute, () => this.IsCatalogView ? XdbCatalogCommands.CanMoveUp(this._document, this.TargetEntries()) : XdbRowCommands.CanMoveUp(this._document, this.TargetRows()));
            this.MoveDownCommand = new HomeCommand(this.MoveDownExecute, () => this.IsCatalogView ? XdbCatalogCommands.CanMoveDown(this._document, this.TargetEntries()) : XdbRowCommands.CanMoveDown(this._document, this.TargetRows()));
		    // Toggling looks only at the focused row or entry, not at the multi-selection.
		    this.ToggleBranchCommand = new HomeCommand(this.ToggleBranchExecute, () => this.IsCatalogView ? XdbCatalogCommands.CanToggleBranch(this._selectedEntry) : XdbRowCommands.CanToggleBranch(this._selectedRow));
		    this.ExpandAllCommand = new HomeCommand(() => this.SetExpanded(true), this.HasDocument);
		    this.CollapseAllCommand = new HomeCommand(() => this.SetExpanded(false), this.HasDocument);

		    // The parameter is the kind name parsed by ParseKind. It is ignored here because every
		    // kind only needs a selected position.
		    this.AddResourceCommand = new HomeCommand<string>(this.AddResourceExecute, _ => this.HasSelectedPosition());
		    this.DeleteResourceCommand = new HomeCommand(this.DeleteResourceExecute, this.HasSelectedResource);
		    // Offsets of -1 and 1 move the selected resource one slot within its position's
		    // analysis. CanMoveResource checks the target index is inside the list.
		    this.ResourceUpCommand = new HomeCommand(() => this.MoveResource(-1), () => this.CanMoveResource(-1));
		    this.ResourceDownCommand = new HomeCommand(() => this.MoveResource(1), () => this.CanMoveResource(1));
		    this.CopyResourceCommand = new HomeCommand(this.CopyResourceExecute, this.HasSelectedResource);
		    this.AddCatalogResourceCommand = new HomeCommand<XdbEditorCatalogEntry>(this.AddCatalogResourceExecute, _ => this.HasSelectedPosition());
		    this.ShowViewCommand = new HomeCommand<string>(this.ShowViewExecute, _ => this.HasDocument());
            this.InfoCommand = new HomeCommand(this.InfoExecute, this.HasDocument);
            this.ResourcesCommand = new HomeCommand<string>(this.ResourcesExecute, _ => this.HasDocument());
            this.MultiplyCommand = new HomeCommand(this.MultiplyExecute, this.HasDocument);
            this.RunValidationCommand = new HomeCommand<XdbValidation>(this.RunValidationExecute, _ => this.HasDocument());
            this.ClearValidationCommand = new HomeCommand(this.ClearValidationExecute, this.HasDocument);
            this.RecalculateCommand = new HomeCommand<string>(this.RecalculateExecute, _ => this.HasDocument());
            this.SearchCommand = new HomeCommand(this.SearchExecute, this.HasDocument);
            this.ReplaceCommand = new HomeCommand(this.ReplaceExecute, this.HasDocument);
            this.CompareCommand = new HomeCommand(this.CompareExecute, this.HasDocument);
            // Undo is possible with an empty stack as long as a snapshot is pending, because
            // UndoExecute flushes that snapshot first and then steps back over it.
            this.UndoCommand = new HomeCommand(this.UndoExecute, () => this._document != null && (this._undoStack.UndoCount > 0 || this._hasPendingSnapshot));
            this.RedoCommand = new HomeCommand(this.RedoExecute, () => this._document != null && this._undoStack.RedoCount > 0);
        }
        /// <summary>Gets the document being edited.</summary>
        public XdbEditorDocument Document => this._document;

        /// <summary>Gets or sets a value indicating whether the panel showing the selected position analysis is open.</summary>
        public bool IsAnalysisPanelOpen
        {
            get { return this._isAnalysisPanelOpen; }
            set
            {
                // SetProperty returns false when the value did not change. Returning early keeps
                // the two panel setters from notifying again and from calling each other in a
                // loop.
                if (!this.SetProperty(ref this._isAnalysisPanelOpen, value)) return;
                // The analysis and notes panels share one area, so opening one closes the other.
                // Closing one leaves the other as it is.
                if (value) this.IsNotesPanelOpen = false;
                // IsBottomPanelOpen is computed from both flags and from the view, so it has to be
                // re-raised by hand whenever any of them changes.
                this.OnPropertyChanged(nameof(this.IsBottomPanelOpen));
            }
        }

        /// <summary>Gets or sets a value indicating whether the panel with the text of the selected position is open.</summary>
        public bool IsNotesPanelOpen
        {
            get { return this._isNotesPanelOpen; }
            set
            {
                if (!this.SetProperty(ref this._isNotesPanelOpen, value)) return;
                // Mirrors the analysis panel. Setting the other flag to false cannot bounce back
                // here, because that setter only reacts to true.
                if (value) this.IsAnalysisPanelOpen = false;
                this.OnPropertyChanged(nameof(this.IsBottomPanelOpen));
            }
        }

        /// <summary>Gets a value indicating whether the panel under the budget is visible, that is, either of the two is open and the budget is shown.</summary>
        public bool IsBottomPanelOpen => (this._isAnalysisPanelOpen || this._isNotesPanelOpen) && this._activeView == XdbEditorViewKind.Cmp;

		/// <summary>
		/// Gets or sets the view of the base being shown - the budget or one of the catalogs.
		/// </summary>
		public XdbEditorViewKind ActiveView
		{
		    get { return this._activeView; }
		    set
		    {
		        // Everything below depends on the view. The Is*View flags, CurrentCatalog,
		        // NewItemLabel and the bottom panel are all computed from _activeView, and the
		        // commands switch between catalog and row behaviour on it.
		        if (!this.SetProperty(ref this._activeView, value)) return;
		        // The selected entry belongs to the catalog that was shown before.
		        this.SelectedEntry = null;
		        this.OnPropertyChanged(nameof(this.IsCmpView));
		        this.OnPropertyChanged(nameof(this.IsCatalogView));
		        this.OnPropertyChanged(nameof(this.IsWorkView));
		        this.OnPropertyChanged(nameof(this.IsMaterialView));
		        this.OnPropertyChanged(nameof(this.IsMechanizationView));
		        this.OnPropertyChanged(nameof(this.IsServiceView));
		        this.OnPropertyChanged(nameof(this.CurrentCatalog));
		        this.OnPropertyChanged(nameof(this.NewItemLabel));
		        this.OnPropertyChanged(nameof(this.IsBottomPanelOpen));
		        this.RaiseCommands();
		    }
		}

		/// <summary>Gets a value indicating whether the budget itself is shown.</summary>
		public bool IsCmpView => this._activeView == XdbEditorViewKind.Cmp;

		/// <summary>Gets a value indicating whether one of the catalogs is shown.</summary>
		public bool IsCatalogView => this._activeView != XdbEditorViewKind.Cmp;

		/// <summary>Gets a value indicating whether the catalog of work is shown.</summary>
		public bool IsWorkView => this._activeView == XdbEditorViewKind.Work;

		/// <summary>Gets a value indicating whether the catalog of materials is shown.</summary>
		public bool IsMaterialView => this._activeView == XdbEditorViewKind.Material;

		/// <summary>Gets a value indicating whether the catalog of machinery is shown.</summary>
		public bool IsMechanizationView => this._activeView == XdbEditorViewKind.Mechanization;

		/// <summary>Gets a value indicating whether the catalog of services is shown.</summary>
		public bool IsServiceView => this._activeView == XdbEditorViewKind.Service;

		/// <summary>The kind of the catalog being shown; work when the budget is shown.</summary>
		public XdbResourceKind CurrentKind
		{
		    get
		    {
		        // Cmp and Work both fall to the default branch. Code that reads CurrentKind in the
		        // budget view therefore gets Work, and callers that care check IsCatalogView
		        // first.
		        switch (this._activeView)
		        {
		            case XdbEditorViewKind.Material: return XdbResourceKind.Material;
		            case XdbEditorViewKind.Mechanization: return XdbResourceKind.Mechanization;
		            case XdbEditorViewKind.Service: return XdbResourceKind.Service;
		            default: return XdbResourceKind.Work;
		        }
		    }
		}

		/// <summary>The rows of the catalog being shown.</summary>
		public ObservableCollection<XdbEditorCatalogEntry> CurrentCatalog => this._document == null || !this.IsCatalogView ? null : this._document.CatalogFor(this.CurrentKind);

		/// <summary>Gets or sets the catalog entry the view is showing details of.</summary>
		public XdbEditorCatalogEntry SelectedEntry
		{
		    get { return this._selectedEntry; }
		    set
		    {
		        // Only a real change re-evaluates the commands. Delete, Copy, Move and Toggle all
		        // read the focused entry.
		        if (this.SetProperty(ref this._selectedEntry, value)) this.RaiseCommands();
		    }
		}

		/// <summary>
		/// The catalog entries the view sees as selected - the focused one plus the rest of the selection.
		/// </summary>
		public IList<XdbEditorCatalogEntry> SelectedEntries
		{
		    get { return this._selectedEntries; }
		    // Plain assignment with no change notification, because the view is the one that
		    // writes it. The commands still need re-evaluating, since Copy, Cut and Move read the
		    // selection through TargetEntries.
		    set { this._selectedEntries = value; this.RaiseCommands(); }
		}

		/// <summary>
		/// The rows the view sees as selected - the focused one plus the rest of the selection.
		/// </summary>
		public IList<XdbEditorRow> SelectedRows
		{
		    get { return this._selectedRows; }
		    set { this._selectedRows = value; this.RaiseCommands(); }
		}

		/// <summary>
		/// The rows a command addresses - all of what the view sees as selected when that is more
		/// than one row, otherwise the selected row. Deleting, moving and copying go by this, so they
		/// act on every row the user has selected rather than on the last one alone.
		/// </summary>
		private List<XdbEditorRow> TargetRows()
		{
		    List<XdbEditorRow> e = new List<XdbEditorRow>();
		    if (this._selectedRows != null && this._selectedRows.Count > 1)
		    {
		        foreach (XdbEditorRow record in this._selectedRows)
		        {
		            if (record != null) e.Add(record);
		        }
		    }
		    else if (this._selectedRow != null)
		    {
		        e.Add(this._selectedRow);
		    }

		    return e;
		}

		/// <summary>
		/// The catalog entries a command addresses - all of what the view sees as selected when that is
		/// more than one entry, otherwise the selected entry. The catalogue counterpart of <see cref="TargetRows"/>.
		/// </summary>
		private List<XdbEditorCatalogEntry> TargetEntries()
		{
		    List<XdbEditorCatalogEntry> e = new List<XdbEditorCatalogEntry>();
		    if (this._selectedEntries != null && this._selectedEntries.Count > 1)
		    {
		        foreach (XdbEditorCatalogEntry entry in this._selectedEntries)
		        {
		            if (entry != null) e.Add(entry);
		        }
		    }
		    else if (this._selectedEntry != null)
		    {
		        e.Add(this._selectedEntry);
		    }

		    return e;
		}

		/// <summary>
		/// Moves a dragged selection onto the item it is dropped on - the items are of whichever kind
		/// the active view shows, so the budget and a catalogue share the one drag path. Returns
		/// whether anything was moved.
		/// </summary>
		public bool Drop(IEnumerable<object> items, object target, XdbDropPlace place)
		{
		    // Stays false unless one of the move helpers returns a non-null item. That covers no
		    // document, a null item list, a target of another type and a drop the helper refuses.
		    bool moved = false;
		    TryExecute.ThisCode(() =>
		    {
		        if (this._document == null || items == null) return;

		        // The kind of the target picks the path. Dragged items of any other type are
		        // filtered out instead of being passed on.
		        if (target is XdbEditorRow row)
		        {
		            List<XdbEditorRow> rows = new List<XdbEditorRow>();
		            foreach (object item in items)
		            {
		                if (item is XdbEditorRow record) rows.Add(record);
		            }

		            // A non-null result is the row to show after the move. It is revealed so its
		            // branch opens and it becomes the selection.
		            XdbEditorRow dropped = XdbRowCommands.Drop(this._document, rows, row, place);
		            if (dropped != null)
		            {
		                this.Reveal(dropped);
		                moved = true;
		            }

		            return;
		        }

		        if (target is XdbEditorCatalogEntry entry)
		        {
		            List<XdbEditorCatalogEntry> entries = new List<XdbEditorCatalogEntry>();
		            foreach (object item in items)
		            {
		                if (item is XdbEditorCatalogEntry record) entries.Add(record);
		            }

		            XdbEditorCatalogEntry dropped = XdbCatalogCommands.Drop(this._document, entries, entry, place);
		            if (dropped != null)
		            {
		                this.RevealEntry(dropped);
		                moved = true;
		            }
		        }
		    }, nameof(this.Drop));
		    // Assigned inside the lambda, which is why it is declared outside. The caller uses it
		    // to tell whether the drop did anything.
		    return moved;
		}

		/// <summary>
		/// The validation passes - one tab in the validation pane each.
		/// </summary>
		public XdbValidationIterator ValidationIterator => this._validationIterator;

        /// <summary>Gets the pass which looks for positions with no resources.</summary>
        public XdbValidation EmptyAnalysisValidation => this._validationIterator.GetValidation(typeof(XdbEmptyAnalysisValidation));

        /// <summary>Gets the pass which looks for resources with no price.</summary>
        public XdbValidation NullResourcePriceValidation => this._validationIterator.GetValidation(typeof(XdbNullResourcePriceValidation));

        /// <summary>Gets the pass which checks the catalogue entries.</summary>
        public XdbValidation CatalogValidation => this._validationIterator.GetValidation(typeof(XdbCatalogValidation));

        /// <summary>Gets the pass which checks the prices of the catalogue entries.</summary>
        public XdbValidation CatalogPriceValidation => this._validationIterator.GetValidation(typeof(XdbCatalogPriceValidation));

        /// <summary>Gets the pass which checks the codes.</summary>
        public XdbValidation CodeValidation => this._validationIterator.GetValidation(typeof(XdbCodeValidation));

		/// <summary>What the last validation did - how many rows it marked, or that it found nothing.</summary>
		public string ValidationStatus
		{
		    get { return this._validationStatus; }
		    // Null is stored as an empty string, so the bound status text is never null.
		    set { this.SetProperty(ref this._validationStatus, value ?? string.Empty); }
		}

		/// <summary>
		/// Applies an edit the catalog grid made to an entry and refreshes the state when anything changed.
		/// </summary>
		public void ApplyCatalogEdit(XdbEditorCatalogEntry entry, string propertyName, object oldValue)
		{
		    TryExecute.ThisCode(() =>
		    {
		        // A zero result means the edit changed nothing in the document. The summary and
		        // the state are only refreshed when something did change.
		        if (XdbResourceService.ApplyEntryEdit(this._document, entry, propertyName, oldValue) == 0) return;
		        this.OnPropertyChanged(nameof(this.SelectedRowSummary));
		        this.RaiseState();
		    }, nameof(this.ApplyCatalogEdit));
		}

	    /// <summary>Gets the label of the button which adds an item - a budget or a catalog row.</summary>
		public string NewItemLabel => this.IsCatalogView ? "Ресурс" : "Позиция";

		/// <summary>The entries of the work catalog a resource can be picked from; branches are left out.</summary>
		public List<XdbCatalogPick> WorkCatalogItems { get { return this.GetPicks(XdbResourceKind.Work); } }

		/// <summary>The entries of the material catalog a resource can be picked from; branches are left out.</summary>
		public List<XdbCatalogPick> MaterialCatalogItems { get { return this.GetPicks(XdbResourceKind.Material); } }

		/// <summary>The entries of the machinery catalog a resource can be picked from; branches are left out.</summary>
		public List<XdbCatalogPick> MechanizationCatalogItems { get { return this.GetPicks(XdbResourceKind.Mechanization); } }

		/// <summary>The entries of the service catalog a resource can be picked from; branches are left out.</summary>
		public List<XdbCatalogPick> ServiceCatalogItems { get { return this.GetPicks(XdbResourceKind.Service); } }

        /// <summary>
        /// Builds a new list on every read, so a property that goes through it always reflects the
        /// current catalog. RaiseState re-raises the four *CatalogItems properties so bound pickers
        /// read it again. Branch entries are skipped because only a leaf entry can become a
        /// resource.
        /// </summary>
        private List<XdbCatalogPick> GetPicks(XdbResourceKind kind)
        {
            List<XdbCatalogPick> e = new List<XdbCatalogPick>();
            // Without a document the pickers get an empty list rather than null.
            if (this._document == null) return e;
            foreach (var record in this._document.AllEntries(kind)) { if (!record.IsBranch) e.Add(new XdbCatalogPick(record)); }

            return e;
        }

		/// <summary>A catalog entry is to be brought into view.</summary>
		public event EventHandler<XdbEntryEventArgs> EntryRevealRequested;

		/// <summary>
		/// Makes a catalog entry visible - its ancestors are expanded and it becomes both the detail
		/// shown and the row the grid asks to be brought into view.
		/// </summary>
		public void RevealEntry(XdbEditorCatalogEntry entry)
		{
		    if (entry != null)
		    {
		        // Every ancestor is expanded, so the entry sits in a visible part of the tree
		        // before the grid is asked to scroll to it.
		        for (var record = entry.Parent; record != null; record = record.Parent) record.IsExpanded = true;
		    }

		    // A null entry still goes through here and clears the selection. Only the reveal event
		    // is skipped for null.
		    this.SelectedEntry = entry;
		    this.OnPropertyChanged(nameof(this.Summary));
		    var handler = this.EntryRevealRequested;
		    // Copied into a local first, so a subscriber detaching between the check and the call
		    // cannot cause a null invocation.
		    if (handler != null && entry != null) handler(this, new XdbEntryEventArgs(entry));
		}
	    /// <summary>Gets or sets the selected position.</summary>
	    public XdbEditorRow SelectedRow
		{
		    get { return this._selectedRow; }
		    set
		    {
		        // SetProperty reports whether the row actually changed. Reassigning the same row
		        // does not reset the selected resource.
		        if (!this.SetProperty(ref this._selectedRow, value)) return;
		        // The analysis panel shows the resources of the selected row, so a resource left
		        // selected from the previous position is dropped.
		        this.SelectedResource = null;
		        this.OnPropertyChanged(nameof(this.IsPositionSelected));
		        this.OnPropertyChanged(nameof(this.SelectedRowSummary));
			    this.RaiseCommands();
			}
	    }

		/// <summary>Gets or sets the selected resource of the position analysis.</summary>
		public XdbEditorResource SelectedResource
		{
		    get { return this._selectedResource; }
		    set
            {
                if (this.SetProperty(ref this._selectedResource, value))
                {
                    this.RaiseCommands();
                }
            }
		}

        /// <summary>Gets a value indicating whether the selected row is a position rather than a branch.</summary>
        public bool IsPositionSelected => this.HasSelectedPosition();

        /// <summary>File of the workbook being edited.</summary>
	    public string FilePath
	    {
	        get { return this._filePath; }
	        private set
	        {
	            // FileName is derived from the path, so it is re-raised only when the stored path
	            // actually changes.
	            if (this.SetProperty(ref this._filePath, value ?? string.Empty)) this.OnPropertyChanged(nameof(this.FileName));
	        }
	    }

	    /// <summary>Gets the name of the workbook as shown in the window title, with a marker of unsaved changes.</summary>
	    public string FileName
	    {
	        get
	        {
	            // With no path yet a placeholder name is used. For an edited base at
	            // ".../budget.xdb" the result is "budget.xdb*".
	            string name = string.IsNullOrEmpty(this._filePath) ? "[нова база]" : Path.GetFileName(this._filePath);
	            return this.IsChanged ? name + "*" : name;
	        }
	    }

		/// <summary>Gets a value indicating whether the base has been changed since it was opened or saved.</summary>
		public bool IsChanged => this._document?.IsChanged == true;

        /// <summary>Gets the file name the work is to be saved under if it has not one yet.</summary>
        public string SuggestedFileName => !string.IsNullOrEmpty(this._filePath) ? Path.GetFileName(this._filePath) : FileNameHelper.SanitizeFileName(this._document != null ? this._document.Title : string.Empty, "Нова база") + ".xdb";

        /// <summary>Gets the number of positions and branches of the workbook.</summary>
        public string Summary
        {
            get
            {
                // Every row of the document is visited on each read, so this is re-raised from
                // RaiseState and Reveal instead of being cached.
                if (this._document == null) return string.Empty;
                int positions = 0;
                int clones = 0;
                int stale = 0;
                foreach (XdbEditorRow row in this._document.AllRows())
                {
                    // Branches are counted under "clones" and everything else under positions.
                    // Stale rows are counted separately, whichever kind they are.
                    if (row.IsBranch) clones++; else positions++;
                    if (row.IsCacheStale) stale++;
                }

                var text = $"Позиции: {positions}   Клонове: {clones}";
                // The stale count is only shown when it is non-zero. For 12 positions, 3 branches
                // and no stale rows, only the first two counts appear.
                return stale > 0 ? text + $"   С остарели суми във файла: {stale}" : text;
            }
        }

		/// <summary>Short description of the selected position.</summary>
		public string SelectedRowSummary
		{
		    get
		    {
		        // Branches and an empty selection give an empty string. Labour hours are shown
		        // with four decimals and price with two.
		        if (!this.HasSelectedPosition()) return string.Empty;
		        return string.Format("Нвр: {0:N4}   Ед. цена: {1:N2}", this._selectedRow.LabourHours, this._selectedRow.Price);
			}
	    }

        /// <summary>Occurs when anything that can change what the views show has been done, so they refresh.</summary>
        public event EventHandler StateChanged;

        /// <summary>Gets the command handling a copy of the selected row.</summary>
        public HomeCommand CopyCommand { get; private set; }

        /// <summary>Gets the command handling a cut of the selected row.</summary>
        public HomeCommand CutCommand { get; private set; }

        /// <summary>Gets the command handling a paste of the copied row.</summary>
        public HomeCommand PasteCommand { get; private set; }

        /// <summary>Gets the command handling a copy of the selected position analysis.</summary>
        public HomeCommand CopyAnalysisCommand { get; private set; }

        /// <summary>Gets the command handling a paste of the copied position analysis.</summary>
        public HomeCommand PasteAnalysisCommand { get; private set; }

        /// <summary>Gets the command handling an addition of a new branch.</summary>
        public HomeCommand AddBranchCommand { get; private set; }

        /// <summary>Gets the command handling an addition of a new position.</summary>
        public HomeCommand AddPositionCommand { get; private set; }

        /// <summary>Gets the command handling a deletion of the selected row.</summary>
        public HomeCommand DeleteCommand { get; private set; }

        /// <summary>Gets the command handling a deletion of all resources of the selected position analysis.</summary>
        public HomeCommand DeleteAnalysisCommand { get; private set; }

        /// <summary>Gets the command handling a move of the selected row up.</summary>
        public HomeCommand MoveUpCommand { get; private set; }

        /// <summary>Gets the command handling a move of the selected row down.</summary>
        public HomeCommand MoveDownCommand { get; private set; }

        /// <summary>Gets the command toggling the type of the selected row.</summary>
        public HomeCommand ToggleBranchCommand { get; private set; }

        /// <summary>Gets the command handling an expansion of all branch rows.</summary>
        public HomeCommand ExpandAllCommand { get; private set; }

        /// <summary>Gets the command handling a collapse of all branch rows.</summary>
        public HomeCommand CollapseAllCommand { get; private set; }

        /// <summary>Gets the command adding a resource of the requested kind to the selected position analysis.</summary>
        public HomeCommand<string> AddResourceCommand { get; private set; }

        /// <summary>Gets the command handling a deletion of the selected resource.</summary>
        public HomeCommand DeleteResourceCommand { get; private set; }

        /// <summary>Gets the command moving the selected resource up in the analysis.</summary>
        public HomeCommand ResourceUpCommand { get; private set; }

        /// <summary>Gets the command moving the selected resource down in the analysis.</summary>
        public HomeCommand ResourceDownCommand { get; private set; }

        /// <summary>Gets the command handling a copy of the selected resource.</summary>
        public HomeCommand CopyResourceCommand { get; private set; }

        /// <summary>Gets the command adding a catalog resource to the selected position.</summary>
        public HomeCommand<XdbEditorCatalogEntry> AddCatalogResourceCommand { get; private set; }

	    /// <summary>Gets the command switching the view of the base.</summary>
	    public HomeCommand<string> ShowViewCommand { get; private set; }

	    /// <summary>Gets the command handling the edit of the information about the workbook.</summary>
	    public HomeCommand InfoCommand { get; private set; }

	    /// <summary>Gets the command handling the edit of the resources of the workbook.</summary>
	    public HomeCommand<string> ResourcesCommand { get; private set; }

	    /// <summary>Gets the command handling the multiplication of prices.</summary>
	    public HomeCommand MultiplyCommand { get; private set; }

	    /// <summary>Gets the command handling an inspection of the workbook with one of the validation passes.</summary>
	    public HomeCommand<XdbValidation> RunValidationCommand { get; private set; }

	    /// <summary>Gets the command handling a removal of all validation markers.</summary>
	    public HomeCommand ClearValidationCommand { get; private set; }

	    /// <summary>Gets the command recalculating the selected position or the whole workbook.</summary>
	    public HomeCommand<string> RecalculateCommand { get; private set; }

	    /// <summary>Gets the command handling a search within the workbook.</summary>
	    public HomeCommand SearchCommand { get; private set; }

	    /// <summary>Gets the command handling a search and replace within the workbook.</summary>
	    public HomeCommand ReplaceCommand { get; private set; }

	    /// <summary>Gets the command handling a comparison with another workbook.</summary>
	    public HomeCommand CompareCommand { get; private set; }

        /// <summary>Gets the command undoing the last change of the workbook.</summary>
        public HomeCommand UndoCommand { get; private set; }

        /// <summary>Gets the command redoing the last undone change of the workbook.</summary>
        public HomeCommand RedoCommand { get; private set; }

        /// <summary>Loads the workbook from the given file.</summary>
        public void Load(string path)
        {
            // Nothing catches here. A read or parse failure propagates to the caller before
            // SetDocument is reached, so the document that was open stays open.
            byte[] content = System.IO.File.ReadAllBytes(path);
            XdbEditorDocument document = XdbEditorDocument.Load(content);
            // A base is in its canonical form only if rewriting it returns the very same bytes.
            // One that is not gets rewritten in full on the first save. That is enough to be
            // told about - it does not stop anybody from carrying on with the work.
            bool isCanonical = XdbRoundTrip.FirstDifference(content, document.ToBytes()) < 0;
            // The document is installed before the alert is shown, so the user sees the base
            // opened behind the message.
            this.SetDocument(document, path);
            ErrorTrace.Info($"База: отворена - {path} ({content.Length:n0} байта{(isCanonical ? string.Empty : ", извън каноничната форма")})");

            if (!isCanonical)
            {
                DialogService.Alert("Файлът не е записан от програмата за бази във вида, в който тя го пише (вероятно е редактиран на ръка). Отваря се нормално, но при първия запис ще бъде пренаписан изцяло, а не само в променените си части.", "Отваряне на база");
            }
        }

        /// <summary>
        /// Creates a new, empty workbook - its properties are asked for before there is anything
        /// to save. Returns false when the dialog was cancelled, in which case the work carries on as it was.
        /// </summary>
        public bool CreateNew()
        {
            // A null document makes the info dialog start empty, so the properties are asked for
            // before any document exists.
            XdbInfoDialog dialog = new XdbInfoDialog(null);
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
            // DialogResult is a nullable bool. Both false and null count as a cancel, and then
            // nothing is changed.
            if (dialog.DialogResult != true) return false;

            XdbEditorDocument document = XdbEditorDocument.CreateNew(dialog.DataBaseName, dialog.DataBaseCode, dialog.DataBaseDescription, dialog.DataBaseAuthor, dialog.DataBaseRevision);
            // The values passed to CreateNew are read from the dialog first. ApplyTo then writes
            // whatever else the dialog holds onto the new document.
            dialog.ApplyTo(document);
            // There is nothing on disk yet, so there is nothing to have changed relatively to it.
            document.IsChanged = false;
            // An empty path gives the new base a placeholder name until its first save, and
            // SuggestedFileName builds a name from its title.
            this.SetDocument(document, string.Empty);
            return true;
        }

        /// <summary>
        /// The bytes to write the workbook with - null when the workbook cannot be saved and the
        /// problems found have been shown instead.
        /// </summary>
        public byte[] GetBytesForSaving()
        {
            if (this._document == null) return null;

            // The check must pass before anything is written. Callers treat a null result as "do
            // not write", and by then the issues have already been shown.
            List<XdbIssue> issues = XdbCheckService.CheckForSaving(this._document);
            if (issues.Count > 0)
            {
                this.ShowIssues(issues, "Базата не може да се запише");
                return null;
            }

            return this._document.ToBytes();
        }

        /// <summary>
        /// The bytes of the workbook for a silent save when the program gives up unexpectedly. Unlike
        /// saving, this skips the check before saving, so a recovery file is written even for a
        /// base the check would refuse.
        /// </summary>
        public byte[] GetBytesForAutoSave()
        {
            if (this._document == null) return null;
            // Any failure during serialization is logged and turned into null, because this runs
            // when the program is already failing and must not throw again.
            try
            {
                return this._document.ToBytes();
            }
            catch (Exception ex)
            {
                ErrorTrace.Info($"База: автоматичният запис не успя - {ex.Message}");
                return null;
            }
        }

		/// <summary>
		/// Puts the workbook back from a recovery file - the path it was being edited under comes back
		/// with it, so the work continues under its own name rather than under the recovery one.
		/// </summary>
		public void Recover(byte[] content, string originalPath)
		{
		    XdbEditorDocument document = XdbEditorDocument.Load(content);
		    byte[] previous = null;
		    // The original file is read only if it still exists. An I/O or access error leaves
		    // previous null instead of stopping the recovery.
		    if (!string.IsNullOrEmpty(originalPath) && File.Exists(originalPath))
		    {
		        try { previous = File.ReadAllBytes(originalPath); }
		        catch (IOException) { }
		        catch (UnauthorizedAccessException) { }
		    }

		    // The base on disk is what is asked whether it has changed underneath before it is written,
		    // so it has to be the base the user still has open rather than the recovery file.
		    document.AcceptSaved(previous);
		    // A recovered base is the work the program was losing - there is something left to save.
		    document.IsChanged = true;
		    // Passing the original path keeps FileName and later saves pointing at the user's own
		    // file and not at the recovery file.
		    this.SetDocument(document, originalPath);
		    ErrorTrace.Info($"База: възстановена от автоматичен запис - {originalPath}");
		}

		/// <summary>
		/// Whether the file on disk no longer holds what this work last wrote out.
		/// </summary>
		public bool IsChangedOnDisk(string path)
		{
		    // Without a document or a recorded saved copy there is nothing to compare against, and
		    // the answer is false.
		    if (this._document == null || this._document.LastSavedContent == null) return false;
		    // Only the file this document was saved to is compared, ignoring case. Asking about
		    // any other path gives false.
		    if (!string.Equals(path, this._filePath, StringComparison.OrdinalIgnoreCase)) return false;
		    if (!File.Exists(path)) return false;
		    try
		    {
		        // Any difference in the bytes at any index, including a different length as
		        // FirstDifference reports it, counts as changed. Any read failure falls through to
		        // false.
		        return XdbRoundTrip.FirstDifference(File.ReadAllBytes(path), this._document.LastSavedContent) >= 0;
		    }
		    catch { return false; }
		}

		/// <summary>Remembers that the workbook now reads those bytes and is not being edited any longer.</summary>
		public void CommitSaved(string path, byte[] savedContent)
		{
		    if (this._document == null) return;
		    // The document is told what was written before the path changes, so the later
		    // IsChanged and FileName notifications from RaiseState read the saved state.
		    this._document.AcceptSaved(savedContent);
		    this.FilePath = path;
			this.RaiseState();
	    }

		/// <summary>Closes every search dialog which belongs to this base and lets the base go.</summary>
		public void Unload()
		{
		    // Iterates over a copy, because closing a dialog raises its Closed handler, which
		    // removes it from _searchDialogs while the loop is still running.
		    foreach (XdbSearchDialog dialog in new List<XdbSearchDialog>(this._searchDialogs)) dialog.Close();
		    this.SetDocument(null, string.Empty);
		}

	    private void SetDocument(XdbEditorDocument document, string path)
	    {
            // Stopped first, so a tick cannot take a snapshot while the document is being swapped.
            this.StopSnapshotTimer();
            if (this._document != null)
		    {
		        // The old document is detached, so its later changes no longer mark snapshots or
		        // refresh this view model.
		        this._document.Changed -= this.OnDocumentChanged;
		    }

		    this._document = document;
			this._filePath = path ?? string.Empty;
			// The fields are written directly and not through their setters. This avoids a cascade
			// of notifications and command refreshes against a half-switched state. All of them
			// are raised together at the end.
			this._selectedRow = null;
			this._selectedRows = null;
			this._selectedResource = null;
			this._selectedEntry = null;
			this._selectedEntries = null;
		    // Setting the field directly skips the ActiveView setter's side effects, which is why
		    // the entry selection is cleared just above by hand.
		    this._activeView = XdbEditorViewKind.Cmp;
		    this.ValidationStatus = string.Empty;

		    if (this._document != null)
		    {
		        this._document.Changed += this.OnDocumentChanged;
		        this._undoStack.Limit = 50;
		        // The history starts again from the new document. Undo cannot step back into a
		        // previously opened base.
		        this._undoStack.Reset(this._document);
		    }

		    this.OnPropertyChanged(nameof(this.Document));
		    this.OnPropertyChanged(nameof(this.SelectedRow));
		    this.OnPropertyChanged(nameof(this.SelectedResource));
			this.OnPropertyChanged(nameof(this.SelectedEntry));
		    this.OnPropertyChanged(nameof(this.ActiveView));
		    this.OnPropertyChanged(nameof(this.IsCmpView));
		    this.OnPropertyChanged(nameof(this.IsCatalogView));
		    this.OnPropertyChanged(nameof(this.IsWorkView));
		    this.OnPropertyChanged(nameof(this.IsMaterialView));
		    this.OnPropertyChanged(nameof(this.IsMechanizationView));
		    this.OnPropertyChanged(nameof(this.IsServiceView));
		    this.OnPropertyChanged(nameof(this.CurrentCatalog));
		    this.OnPropertyChanged(nameof(this.NewItemLabel));
		    this.OnPropertyChanged(nameof(this.IsPositionSelected));
		    this.OnPropertyChanged(nameof(this.SelectedRowSummary));
		    this.OnPropertyChanged(nameof(this.IsBottomPanelOpen));
			this.OnPropertyChanged(nameof(this.FilePath));
			// RaiseState goes before RaiseCommands, so the views and StateChanged subscribers see
			// the new document before the command states are re-evaluated.
			this.RaiseState();
			this.RaiseCommands();
		}

        private void OnDocumentChanged(object sender, EventArgs e)
        {
            // Changes made while an undo or redo restores the document are skipped. Otherwise the
            // restore would queue a snapshot of itself and clear the redo path.
            if (this._isRestoring) return;

		    // The snapshot is pushed only once the changes have stopped for a moment.
		    this._hasPendingSnapshot = true;
            // Stop and then Start resets the countdown, so the snapshot waits for the full delay
            // after the most recent change.
            this._snapshotTimer.Stop();
            this._snapshotTimer.Start();
            this.RaiseState();
            // Undo depends on _hasPendingSnapshot, which has just changed, so it is re-evaluated
            // right away instead of waiting for the tick.
            this.UndoCommand.RaiseCanExecuteChanged();
            this.RedoCommand.RaiseCanExecuteChanged();
        }

        private void FlushPendingSnapshot()
        {
            this.StopSnapshotTimer();
            // Returns when there is nothing pending or no document. The timer has already been
            // stopped either way.
            if (!this._hasPendingSnapshot || this._document == null) return;

            this._hasPendingSnapshot = false;
            XdbEditorSnapshot snapshot = XdbEditorSnapshot.Take(this._document);
            // The selected row is stored as a path within the tree, so Restore can find the
            // matching row again in the rebuilt document.
            snapshot.SelectedPath = XdbRowCommands.GetPath(this._selectedRow);
            this._undoStack.Push(snapshot);
            this.UndoCommand.RaiseCanExecuteChanged();
            this.RedoCommand.RaiseCanExecuteChanged();
        }

        private void StopSnapshotTimer()
        {
            this._snapshotTimer.Stop();
        }

        private void UndoExecute()
        {
            TryExecute.ThisCode(() =>
            {
                // Flushing first puts the edits made during the last pause onto the stack, so Undo
                // steps back over them instead of losing them.
                this.FlushPendingSnapshot();
                this.Restore(() => this._undoStack.Undo(this._document));
            }, nameof(this.UndoExecute));
        }

        private void RedoExecute()
        {
            TryExecute.ThisCode(() =>
            {
                this.FlushPendingSnapshot();
                // Any pending edits are flushed before redo as well. A new snapshot will usually
                // mean the redo stack has nothing left to give.
                this.Restore(() => this._undoStack.Redo(this._document));
            }, nameof(this.RedoExecute));
        }

        private void Restore(Func<XdbEditorSnapshot> restore)
        {
            if (this._document == null) return;

            // Both selections are kept as paths rather than as references, because every position
            // of the workbook may be a new object after the base has been restored.
            int[] rowPath = XdbRowCommands.GetPath(this._selectedRow);
			int[] entryPath = XdbCatalogCommands.GetPath(this._selectedEntry);

            XdbEditorSnapshot snapshot = null;
            // The flag is reset in finally, so a failing restore cannot leave OnDocumentChanged
            // ignoring every later edit.
            this._isRestoring = true;
            try
            {
                snapshot = restore();
            }
            finally
            {
                this._isRestoring = false;
            }

            // A null snapshot means there was nothing to undo or redo. The current selection is
            // then left untouched.
            if (snapshot == null) return;

            // The fields are cleared directly, so the following Reveal sees a real change and
            // raises the selection notifications for the found row.
            this._selectedRow = null;
            this._selectedRows = null;
		    this._selectedEntry = null;
		    this._selectedEntries = null;
		    this.ValidationStatus = string.Empty;
            // The path stored in the snapshot wins. When it has none, the row path selected before
            // the restore is tried, and a path that no longer resolves leaves nothing selected.
            this.Reveal(XdbRowCommands.FindByPath(this._document, snapshot.SelectedPath ?? rowPath));
            // Entries are only looked up in catalog view, and only in the catalog of the current
            // kind.
            if (this.IsCatalogView) this.RevealEntry(XdbCatalogCommands.FindByPath(this._document, this.CurrentKind, entryPath));
            this.RaiseState();
            this.RaiseCommands();
        }

        private void CopyExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (this.IsCatalogView)
                {
		            // In a catalog the non-branch target entries go to the clipboard as resources,
		            // which is the form PasteEntries and PasteResources read back.
		            XdbClipboardBridge.SetResources(this.SelectedResources());
		            this.RaiseCommands();
                    return;
                }
                // The rows go through TopLevel before copying. The false flag is what separates a
                // copy from a cut, which passes true.
                XdbClipboardBridge.SetRows(XdbRowCommands.TopLevel(this._document, this.TargetRows()), false);
		        this.RaiseCommands();
            }, nameof(this.CopyExecute));
        }

        private void CutExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (this.IsCatalogView)
                {
                    List<XdbEditorCatalogEntry> entries = new List<XdbEditorCatalogEntry>();
                    foreach (var record in XdbCatalogCommands.TopLevel(this._document, this.TargetEntries()))
                    {
                        // Branch entries cannot become resources, so only leaf entries are cut. A
                        // selection of branches alone does nothing.
                        if (!record.IsBranch) entries.Add(record);
                    }

                    if (entries.Count == 0) return;
		            XdbClipboardBridge.SetResources(this.SelectedResources());
		            // The entries are put on the clipboard before they are deleted. Whatever
		            // Delete returns is revealed so the catalog keeps a selection.
		            this.RevealEntry(XdbCatalogCommands.Delete(this._document, entries));
                    return;
                }

                List<XdbEditorRow> rows = XdbRowCommands.TopLevel(this._document, this.TargetRows());
                if (rows.Count == 0) return;
                // Rows go to the clipboard before they are deleted, so a failing delete still
                // leaves them available to paste.
                XdbClipboardBridge.SetRows(rows, true);
                this.Reveal(XdbRowCommands.Delete(this._document, rows));
            }, nameof(this.CutExecute));
        }

        private void PasteExecute()
        {
            TryExecute.ThisCode(() =>
            {
                int skipped = 0;
		        if (this.IsCatalogView)
		        {
		            this.PasteEntries(out skipped);
		            if (skipped > 0) DialogService.Alert($"Пропуснати ресурси: {skipped}. В този каталог влизат само ресурси от неговия вид.", "Поставяне");
		            return;
		        }

		        // When the clipboard holds both rows and resources, rows win in the budget view.
		        if (XdbClipboardBridge.HasRows())
                {
                    List<XdbEditorRow> rows = XdbClipboardBridge.GetRows(out skipped);
                    XdbEditorRow last = this._selectedRow;
                    this._document.Batch(() =>
                    {
                        // The first row goes inside a selected branch, or in the place of a
                        // selected position. After that, each row follows the one inserted before
                        // it, unless the anchor is a branch being filled. For example, pasting r1
                        // and r2 onto branch B puts both inside B, while pasting them onto
                        // position P gives r1 in P's place and r2 after r1.
                        XdbEditorRow anchor = this._selectedRow;
                        XdbInsertPlace place = XdbInsertPlace.Default;
                        foreach (XdbEditorRow row in rows)
                        {
                            last = XdbRowCommands.Insert(this._document, anchor, row, place);
                            if (anchor == null || !anchor.IsBranch || place != XdbInsertPlace.Default)
                            {
                                anchor = last;
                                place = XdbInsertPlace.After;
                            }
                        }
                    });
                    // last starts as the selected row, so a paste that inserts nothing leaves the
                    // selection where it was.
                    this.Reveal(last);
                }
                else if (XdbClipboardBridge.HasResources())
                {
                    this.PasteResources(out skipped);
                }

                // Skipped counts from either path are reported once here. In the resource path the
                // report comes before any replace-or-append answer from the user.
                this.ReportSkipped(skipped);
            }, nameof(this.PasteExecute));
        }

	    private void CopyAnalysisExecute()
	    {
	        TryExecute.ThisCode(() =>
	        {
	            XdbClipboardBridge.SetAnalysis(this._selectedRow);
			    this.RaiseCommands();
	        }, nameof(this.CopyAnalysisExecute));
	    }

	    private void PasteAnalysisExecute()
	    {
	        TryExecute.ThisCode(() =>
	        {
	            // Shares PasteResources with the general paste, so the same replace-or-append
	            // question and skipped report apply.
	            int skipped = 0;
	            this.PasteResources(out skipped);
	            this.ReportSkipped(skipped);
	        }, nameof(this.PasteAnalysisExecute));
	    }

		// Resources go only into the analysis of a selected position.
		private void PasteResources(out int skipped)
		{
		    skipped = 0;
		    // Returns with skipped at zero when there is no selected position or nothing to paste,
		    // so no report follows.
		    if (!this.HasSelectedPosition() || !XdbClipboardBridge.HasResources()) return;

		    // The row is captured now, so the confirmation callback adds to this row even if the
		    // selection changes before the user answers.
		    XdbEditorRow row = this._selectedRow;
		    var resources = XdbClipboardBridge.GetResources(out skipped);
		    if (resources.Count == 0) return;

		    // A position without an analysis just receives the resources, with no question asked.
		    if (row.Resources.Count == 0)
		    {
		        this.AddResources(row, resources, false);
		        return;
		    }

		    // A position with an analysis already asks whether the pasted resources replace it
		    // or are added to it.
		    DialogService.Confirm("Поставяне на анализ", "Позицията вече има анализ. Да го заместя ли с поставения?\n\n„Да“ замества анализа, „Не“ добавя ресурсите към него.",
		        (_, args) =>
		        {
		            // A null result is a cancel and leaves the analysis as it is. True replaces
		            // the analysis and false appends to it.
		            if (!args.DialogResult.HasValue) return;
		            bool replace = args.DialogResult.GetValueOrDefault();
		            TryExecute.ThisCode(() => this.AddResources(row, resources, replace), nameof(this.PasteResources));
		        });
		}

	    private void AddResources(XdbEditorRow row, List<XdbEditorResource> resources, bool replace)
	    {
            this._document.Batch(() =>
            {
                // Clearing happens inside the same batch as the additions, so the analysis is
                // replaced in one step.
                if (replace) row.Resources.Clear();
	            foreach (var resource in resources) row.Resources.Add(resource);
	        });
		    // Price and labour hours of the selection follow from its resources, so the summary is
		    // refreshed.
		    this.OnPropertyChanged(nameof(this.SelectedRowSummary));
		}

		// A catalog holds resources of its own kind only, so a paste into one keeps only those;
		// the rest are counted as skipped.
		private void PasteEntries(out int skipped)
		{
		    skipped = 0;
		    if (!XdbClipboardBridge.HasResources()) return;

		    var resources = XdbClipboardBridge.GetResources(out skipped);
		    XdbResourceKind kind = this.CurrentKind;
		    XdbEditorCatalogEntry last = this._selectedEntry;
		    int mismatched = 0;
		    this._document.Batch(() =>
		    {
		        XdbEditorCatalogEntry anchor = this._selectedEntry;
		        XdbInsertPlace place = XdbInsertPlace.Default;
		        foreach (var resource in resources)
		        {
		            // Resources of another kind are counted and skipped. Pasting two materials and
		            // a work resource into the material catalog inserts two and reports one
		            // skipped.
		            if (resource.Kind != kind) { mismatched++; continue; }

		            // Same anchor rule as the row paste: entries keep going inside a selected
		            // branch, otherwise each one follows the previous insert.
		            last = XdbCatalogCommands.Insert(this._document, anchor, XdbCatalogCommands.FromResource(resource), place);
		            if (anchor == null || !anchor.IsBranch || place != XdbInsertPlace.Default)
		            {
		                anchor = last;
		                place = XdbInsertPlace.After;
		            }
		        }
		    });

		    // Clipboard resources of user types and entries of the wrong kind are added into one
		    // total, which the caller reports.
		    skipped += mismatched;
		    this.RevealEntry(last);
		}

	    private void CopyResourceExecute()
	    {
	        TryExecute.ThisCode(() =>
	        {
	            XdbClipboardBridge.SetResource(this._selectedResource);
			    this.RaiseCommands();
	        }, nameof(this.CopyResourceExecute));
	    }

	    private void ReportSkipped(int skipped)
	    {
	        // Only shown for a positive count, so a clean paste shows no message.
	        if (skipped > 0) DialogService.Alert($"Пропуснати ресурси: {skipped}. Те са от потребителски тип, а базата познава само труд, материали, механизация и услуги.", "Поставяне");
	    }

        private void AddBranchExecute()
        {
            TryExecute.ThisCode(() =>
            {
		        if (this.IsCatalogView)
		        {
		            // In a catalog the new branch is of the shown kind and is inserted inside the
		            // focused entry. Without a document the command cannot run, because of
		            // HasDocument.
		            this.RevealEntry(XdbCatalogCommands.Insert(this._document, this._selectedEntry, XdbCatalogCommands.CreateBranch(this.CurrentKind), XdbInsertPlace.Default));
		            return;
		        }

		        // The new row is inserted relative to the selected row, or to null when there is
		        // none, and the result is revealed so it becomes the selection.
		        this.Reveal(XdbRowCommands.Insert(this._document, this._selectedRow, XdbRowCommands.CreateBranch(), XdbInsertPlace.Default));
            }, nameof(this.AddBranchExecute));
        }

        private void AddPositionExecute()
        {
            TryExecute.ThisCode(() =>
            {
		        if (this.IsCatalogView)
		        {
		            this.RevealEntry(XdbCatalogCommands.Insert(this._document, this._selectedEntry, XdbCatalogCommands.CreateEntry(this.CurrentKind), XdbInsertPlace.Default));
		            return;
		        }

		        this.Reveal(XdbRowCommands.Insert(this._document, this._selectedRow, XdbRowCommands.CreatePosition(), XdbInsertPlace.Default));
            }, nameof(this.AddPositionExecute));
        }

        private void DeleteExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (this.IsCatalogView)
                {
                    this.DeleteEntry();
                    return;
                }

		        // TopLevel narrows the targets before the confirmation test and the delete both
		        // read them.
		        List<XdbEditorRow> rows = XdbRowCommands.TopLevel(this._document, this.TargetRows());
		        if (rows.Count == 0) return;

		        bool withChildren = false;
		        // A single branch with children is enough to need a confirmation.
		        foreach (var row in rows) { if (row.IsBranch && row.Children.Count > 0) withChildren = true; }

		        // A branch with rows, or a selection of several rows, is deleted only once confirmed.
		        if (withChildren || rows.Count > 1)
		        {
                    // The wording depends on the count: one branch is named, several rows are
                    // counted, and a branch note is added only when a branch has children.
                    string text = rows.Count == 1 ? $"Клонът „{rows[0].Name}“ ще бъде изтрит заедно с всичките си редове. Да продължа ли?" : $"Ще бъдат изтрити {rows.Count} избрани реда{(withChildren ? " (клоновете - заедно с редовете им)" : string.Empty)}. Да продължа ли?";
                    DialogService.Confirm(rows.Count == 1 ? "Изтриване на клон" : "Изтриване на редове", text, (_, args) =>
                    {
                        // Only an explicit yes deletes. A cancel or a no leaves the rows, and the
                        // delete runs later inside the callback.
                        if (args.DialogResult.GetValueOrDefault()) TryExecute.ThisCode(() => this.Reveal(XdbRowCommands.Delete(this._document, rows)), nameof(this.DeleteExecute));
                    });
                    return;
		        }

				// A single leaf row, or a single empty branch, is deleted with no question.
				this.Reveal(XdbRowCommands.Delete(this._document, rows));
            }, nameof(this.DeleteExecute));
        }

        private void DeleteEntry()
        {
		    // The same confirmation rules as the budget delete, applied to catalog entries.
		    List<XdbEditorCatalogEntry> entries = XdbCatalogCommands.TopLevel(this._document, this.TargetEntries());
		    if (entries.Count == 0) return;

		    bool withChildren = false;
		    foreach (var record in entries) { if (record.IsBranch && record.Children.Count > 0) withChildren = true; }

		    if (withChildren || entries.Count > 1)
		    {
                string text = entries.Count == 1 ? $"Клонът „{entries[0].Name}“ ще бъде изтрит заедно с всичките си записи. Да продължа ли?" : $"Ще бъдат изтрити {entries.Count} избрани записа{(withChildren ? " (клоновете - заедно със записите им)" : string.Empty)}. Да продължа ли?";
                DialogService.Confirm(entries.Count == 1 ? "Изтриване на клон" : "Изтриване на записи", text, (_, args) =>
                {
                    if (args.DialogResult.GetValueOrDefault()) TryExecute.ThisCode(() => this.RevealEntry(XdbCatalogCommands.Delete(this._document, entries)), nameof(this.DeleteEntry));
                });
                return;
            }

		    this.RevealEntry(XdbCatalogCommands.Delete(this._document, entries));
		}

		// The catalog entries a copy or a cut takes, as resources - branches are left out.
		private List<XdbEditorResource> SelectedResources()
		{
		    List<XdbEditorResource> list = new List<XdbEditorResource>();
		    foreach (var entry in XdbCatalogCommands.TopLevel(this._document, this.TargetEntries()))
		    {
		        // Branches are left out, so a selection of branches alone gives an empty list.
		        if (!entry.IsBranch) list.Add(XdbCatalogCommands.ToResource(entry));
		    }

		    return list;
		}

	    private void DeleteAnalysisExecute()
	    {
	        TryExecute.ThisCode(() =>
	        {
	            // Every resource of the selected position is removed. The command is only enabled
	            // when there is at least one.
	            this._selectedRow.Resources.Clear();
			    this.OnPropertyChanged(nameof(this.SelectedRowSummary));
			    this.RaiseCommands();
	        }, nameof(this.DeleteAnalysisExecute));
	    }

        private void MoveUpExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (this.IsCatalogView) XdbCatalogCommands.MoveUp(this._document, this.TargetEntries());
	            else XdbRowCommands.MoveUp(this._document, this.TargetRows());
			    // Move helpers may change what can move next, for example the top row can no
			    // longer go up, so the commands are re-evaluated.
			    this.RaiseCommands();
            }, nameof(this.MoveUpExecute));
        }

        private void MoveDownExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (this.IsCatalogView) XdbCatalogCommands.MoveDown(this._document, this.TargetEntries());
                else XdbRowCommands.MoveDown(this._document, this.TargetRows());
			    this.RaiseCommands();
            }, nameof(this.MoveDownExecute));
        }

        private void ToggleBranchExecute()
        {
            TryExecute.ThisCode(() =>
            {
                if (this.IsCatalogView)
                {
                    XdbCatalogCommands.ToggleBranch(this._selectedEntry);
		            this.RaiseCommands();
                    return;
                }

		        XdbRowCommands.ToggleBranch(this._selectedRow);
		        // Toggling turns a position into a branch or back, which changes
		        // HasSelectedPosition. The position-dependent properties and commands are
		        // refreshed for that reason.
		        this.OnPropertyChanged(nameof(this.IsPositionSelected));
		        this.OnPropertyChanged(nameof(this.SelectedRowSummary));
                this.RaiseCommands();
            }, nameof(this.ToggleBranchExecute));
        }

        private void SetExpanded(bool isExpanded)
        {
            if (this._document == null) return;
            if (this.IsCatalogView)
            {
                // Only branch entries of the shown catalog are touched, since a leaf has nothing
                // to expand.
                foreach (var record in this._document.AllEntries(this.CurrentKind)) { if (record.IsBranch) record.IsExpanded = isExpanded; }
                return;
            }

            // In the budget view every branch row of the document is expanded or collapsed.
            foreach (var row in this._document.AllRows()) { if (row.IsBranch) row.IsExpanded = isExpanded; }
        }

        private void AddResourceExecute(string kindName)
        {
		    // The panel is opened before the attempt, so the user sees the analysis the new
		    // resource goes into.
		    this.IsAnalysisPanelOpen = true;
		    TryExecute.ThisCode(() =>
		    {
		        XdbResourceKind kind = ParseKind(kindName);
		        // The default unit follows the kind: machinery and work get a fixed unit, other
		        // kinds an empty one. Norm and price start at 0 and the coefficient at 1.
		        XdbEditorResource resource = new XdbEditorResource { Kind = kind, Name = "Нов ресурс", Unit = kind == XdbResourceKind.Mechanization ? "мсм" : kind == XdbResourceKind.Work ? "ч.ч." : string.Empty, Norm = 0, Coefficient = 1, Price = 0 };
		        this._selectedRow.Resources.Add(resource);
		        // The new resource becomes the selection, so the panel focuses on it.
		        this.SelectedResource = resource;
		    }, nameof(this.AddResourceExecute));
		}

		/// <summary>
		/// Puts a resource of the catalogue into the selected position's analysis as it is - its kind,
		/// its name, its unit and its price.
		/// </summary>
		private void AddCatalogResourceExecute(XdbEditorCatalogEntry entry)
		{
		    this.IsAnalysisPanelOpen = true;
		    TryExecute.ThisCode(() =>
		    {
		        // The catalog entry is converted into a resource. A null conversion or a missing
		        // position adds nothing, although the panel is already open.
		        XdbEditorResource resource = XdbCatalogCommands.ToResource(entry);
		        if (resource == null || !this.HasSelectedPosition()) return;

		        this._selectedRow.Resources.Add(resource);
		        this.SelectedResource = resource;
		    }, nameof(this.AddCatalogResourceExecute));
		}

	    private void ShowViewExecute(string view)
	    {
            switch (view)
            {
                case "work":
                    this.ActiveView = XdbEditorViewKind.Work;
                    break;
	            case "material":
	                this.ActiveView = XdbEditorViewKind.Material;
	                break;
	            case "mechanization":
	                this.ActiveView = XdbEditorViewKind.Mechanization;
	                break;
	            case "service":
	                this.ActiveView = XdbEditorViewKind.Service;
	                break;
	            // Any other name, the budget one included, shows the budget.
	            default:
	                this.ActiveView = XdbEditorViewKind.Cmp;
	                break;
	        }
	    }

        private void DeleteResourceExecute()
        {
            TryExecute.ThisCode(() =>
            {
                ObservableCollection<XdbEditorResource> resources = this._selectedRow.Resources;
                // Returns when the selected resource is not found in the position's list.
                int index = resources.IndexOf(this._selectedResource);
			    if (index < 0) return;

			    resources.RemoveAt(index);
			    // The selection stays at the same index, or moves to the new last resource.
			    // Removing index 2 of 3 selects index 1, and removing index 0 of 3 selects what
			    // was the second.
			    this.SelectedResource = resources.Count == 0 ? null : resources[index < resources.Count ? index : resources.Count - 1];
			    this.OnPropertyChanged(nameof(this.SelectedRowSummary));
		    }, nameof(this.DeleteResourceExecute));
		}

		private bool CanMoveResource(int offset)
		{
		    if (!this.HasSelectedResource() || !this.HasSelectedPosition()) return false;
		    int index = this._selectedRow.Resources.IndexOf(this._selectedResource) + offset;
		    // The target index must stay inside the list. With offset -1 at index 0 the target is
		    // -1, so the move is refused.
		    return index >= 0 && index < this._selectedRow.Resources.Count;
		}

		private void MoveResource(int offset)
		{
		    TryExecute.ThisCode(() =>
		    {
		        if (!this.CanMoveResource(offset)) return;
		        ObservableCollection<XdbEditorResource> resources = this._selectedRow.Resources;
		        int from = resources.IndexOf(this._selectedResource);
		        XdbEditorResource resource = this._selectedResource;
		        // Move reorders the collection in place, so the resource object stays the same.
		        resources.Move(from, from + offset);
		        this.SelectedResource = resource;
			    // The selected resource is reassigned with the same object, so its setter raises
			    // nothing. The commands are re-evaluated here because Up and Down depend on the
			    // new index.
			    this.RaiseCommands();
			}, nameof(this.MoveResource));
		}

        private static XdbResourceKind ParseKind(string kindName)
        {
            // Any unrecognised name, null included, is treated as work.
            switch (kindName)
            {
                case "material":
                    return XdbResourceKind.Material;
                case "mechanization":
                    return XdbResourceKind.Mechanization;
                case "service":
                    return XdbResourceKind.Service;
                default:
                    return XdbResourceKind.Work;
            }
        }

        private void InfoExecute()
	    {
	        TryExecute.ThisCode(() =>
	        {
                XdbInfoDialog dialog = new XdbInfoDialog(this._document);
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();
			    if (dialog.DialogResult != true) return;

			    // The dialog's values are applied inside one document batch, and only after an OK
			    // result.
			    this._document.Batch(() => dialog.ApplyTo(this._document));
			    this.OnPropertyChanged(nameof(this.SelectedRowSummary));
		    }, nameof(this.InfoExecute));
		}

		private void ResourcesExecute(string kindName)
		{
		    TryExecute.ThisCode(() =>
            {
                var dialog = new XdbResourcesDialog(this._document, ParseKind(kindName)) { Owner = Application.Current.MainWindow };
			    dialog.ShowDialog();
			    // The refresh happens whatever the dialog returned, because that dialog edits the
			    // document directly while it is open.
			    this.RaiseState();
                this.RaiseCommands();
		    }, nameof(this.ResourcesExecute));
		}

		private void MultiplyExecute()
		{
		    TryExecute.ThisCode(() =>
		    {
		        // The selected row is passed in so the dialog can offer to limit the change to it.
		        XdbMultiplyDialog dialog = new XdbMultiplyDialog(this._selectedRow);
                dialog.Owner = Application.Current.MainWindow;
                dialog.ShowDialog();
			    if (dialog.DialogResult != true) return;

			    // A null row asks Multiply for all rows that match the chosen kinds. The number of
			    // changed prices returned is what the alert reports.
			    int changed = XdbPriceService.Multiply(this._document, dialog.Factor, dialog.Kinds, dialog.OnlySelectedRow ? this._selectedRow : null);
			    this.OnPropertyChanged(nameof(this.SelectedRowSummary));
			    DialogService.Alert(changed > 0 ? $"Променени цени: {changed}." : "Няма цени за промяна.", "Умножаване на цените");
		    }, nameof(this.MultiplyExecute));
	    }

	    private void RunValidationExecute(XdbValidation validation)
	    {
	        TryExecute.ThisCode(() =>
	        {
	            // The pass marks rows and returns how many it marked. A null validation is allowed
	            // here, and a generic label names it in the status.
	            int found = this._validationIterator.Validate(this._document, validation);
	            string name = validation == null ? "Валидации" : validation.Name;
	            this.ValidationStatus = found == 0 ? $"{name}: няма забележки" : $"{name}: {found} маркирани реда";
	            // SelectedRow is re-raised so bindings to the selected row read it again after the
	            // markers changed.
	            this.OnPropertyChanged(nameof(this.SelectedRow));
	        }, nameof(this.RunValidationExecute));
	    }

	    private void ClearValidationExecute()
	    {
	        TryExecute.ThisCode(() =>
	        {
	            this._validationIterator.Clear(this._document);
	            this.ValidationStatus = string.Empty;
	            this.OnPropertyChanged(nameof(this.SelectedRow));
	        }, nameof(this.ClearValidationExecute));
	    }

		/// <summary>Shows the problems a write failed on, as a list, and brings up the row the user picks.</summary>
		private void ShowIssues(List<XdbIssue> issues, string header)
		{
		    XdbIssuesDialog dialog = new XdbIssuesDialog(issues, header);
		    dialog.Owner = Application.Current.MainWindow;
		    dialog.ShowDialog();
		    // Only a row the user picked in the dialog is revealed. Closing without a pick leaves
		    // the selection as it was.
		    if (dialog.SelectedRow != null) this.Reveal(dialog.SelectedRow);
		}

	    private void RecalculateExecute(string scope)
	    {
	        TryExecute.ThisCode(() =>
	        {
	            // The selected scope covers the selected row and everything beneath it. Any other
	            // scope, or no selected row, covers the whole document.
	            IEnumerable<XdbEditorRow> rows = scope == "selected" && this._selectedRow != null ? this._selectedRow.SelfAndDescendants() : this._document.AllRows();
	            int marked = 0;
	            this._document.Batch(() =>
	            {
	                foreach (XdbEditorRow row in rows)
	                {
	                    // Branches and positions whose stored sums are current are skipped. Only
	                    // stale positions are flagged to be written with freshly computed sums.
	                    if (row.IsBranch || !row.IsCacheStale) continue;
	                    row.ForceRecalculate = true;
	                    marked++;
	                }
	            });
	            // Summary counts stale rows, so it is re-raised after the flags change.
	            this.OnPropertyChanged(nameof(this.Summary));
	            DialogService.Alert(marked > 0 ? $"Позиции, чиито суми ще се запишат прясно сметнати: {marked}." : "Няма позиции с остарели суми.", "Преизчисляване");
	        }, nameof(this.RecalculateExecute));
	    }

	    private void SearchExecute()
	    {
	        TryExecute.ThisCode(() => this.RunSearchDialog(SearchAndReplaceType.Search), nameof(this.SearchExecute));
	    }

	    private void ReplaceExecute()
	    {
	        TryExecute.ThisCode(() => this.RunSearchDialog(SearchAndReplaceType.Replace), nameof(this.ReplaceExecute));
	    }

	    private void RunSearchDialog(SearchAndReplaceType type)
	    {
	        XdbSearchDialog dialog = XdbSearchDialog.Run(this, type);
	        // Run may return null, and then there is no dialog to track.
	        if (dialog == null) return;
	        this._searchDialogs.Add(dialog);
	        // A closing dialog removes itself, so _searchDialogs only ever holds open dialogs.
	        dialog.Closed += (e, args) => this._searchDialogs.Remove(dialog);
	    }

	    private void CompareExecute()
	    {
	        TryExecute.ThisCode(() =>
	        {
			    OpenFileDialog dialog = new OpenFileDialog { Title = "Сравни с друга база", Filter = "База с анализи (*.xdb)|*.xdb" };
			    // The picker starts in the folder of the current file when the base has been saved
			    // before.
			    if (!string.IsNullOrEmpty(this._filePath)) dialog.InitialDirectory = Path.GetDirectoryName(this._filePath);
			    if (dialog.ShowDialog() != true) return;

			    // The other base is loaded into a separate document, only compared, and never
			    // installed, so the current document and its undo history are untouched.
			    XdbEditorDocument other = XdbEditorDocument.Load(File.ReadAllBytes(dialog.FileName));
			    List<XdbDifference> differences = XdbCompareService.Compare(this._document, other);
				// No differences gives a short notice and no dialog.
				if (differences.Count == 0)
				{
				    DialogService.Alert("Двете бази са еднакви по позиции, цени и анализи.", "Сравнение");
			        return;
		        }

				XdbCompareDialog view = new XdbCompareDialog(differences, Path.GetFileName(dialog.FileName));
				view.Owner = Application.Current.MainWindow;
				view.ShowDialog();
				// Only a row picked in the comparison dialog is revealed.
				if (view.SelectedRow != null) this.Reveal(view.SelectedRow);
		    }, nameof(this.CompareExecute));
		}

		/// <summary>
		/// Makes a row visible - its ancestors are expanded and it becomes the selected row,
		/// which is what makes the grid scroll to it.
		/// </summary>
		public void Reveal(XdbEditorRow row)
		{
			if (row != null)
			{
				// The ancestor chain is expanded up to the root, so the row is visible before the
				// grid is asked to scroll to it.
				for (var parent = row.Parent; parent != null; parent = parent.Parent) parent.IsExpanded = true;
			}

		    // Passing null clears the selection. The Summary refresh still runs, but the reveal
		    // event is only raised for a real row.
		    this.SelectedRow = row;
		    this.OnPropertyChanged(nameof(this.Summary));
		    var handler = this.RowRevealRequested;
		    if (handler != null && row != null) handler(this, new XdbRowEventArgs(row));
		}

		/// <summary>A row is to be brought into view by the tree grid.</summary>
		public event EventHandler<XdbRowEventArgs> RowRevealRequested;

	    private bool HasDocument() => this._document != null;

	    private bool HasSelectedRow() => this._document != null && this._selectedRow != null;

	    /// <summary>
	    /// Delete is allowed on the focused item of whichever view is shown.
	    /// </summary>
	    private bool HasSelectedItem() => this.IsCatalogView ? this._document != null && this._selectedEntry != null : this.HasSelectedRow();

		private bool CanCopy()
		{
		    if (!this.IsCatalogView) return this.HasSelectedRow();
		    if (this._document == null) return false;
		    // A catalog copy needs at least one non-branch target entry, matching Copy and Cut,
		    // which take only leaf entries.
		    foreach (var entry in this.TargetEntries()) { if (entry != null && !entry.IsBranch) return true; }
		    return false;
		}

		/// <summary>
		/// Branches hold no analysis, so the resource commands all go through this test.
		/// </summary>
		private bool HasSelectedPosition() => this.HasSelectedRow() && !this._selectedRow.IsBranch;

        private bool HasSelectedAnalysis() => this.HasSelectedPosition() && this._selectedRow.Resources.Count > 0;

		private bool HasSelectedResource() => this.HasSelectedPosition() && this._selectedResource != null;

        /// <summary>
        /// Re-raises every property computed from the document's contents or saved state, then
        /// notifies StateChanged listeners so the views refresh too.
        /// </summary>
        private void RaiseState()
        {
            this.OnPropertyChanged(nameof(this.IsChanged));
            this.OnPropertyChanged(nameof(this.FileName));
            this.OnPropertyChanged(nameof(this.Summary));
		    this.OnPropertyChanged(nameof(this.WorkCatalogItems));
		    this.OnPropertyChanged(nameof(this.MaterialCatalogItems));
		    this.OnPropertyChanged(nameof(this.MechanizationCatalogItems));
		    this.OnPropertyChanged(nameof(this.ServiceCatalogItems));
		    this.StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each command's can-execute predicate is asked again. Any state change that affects one
        /// of them has to end here, otherwise buttons stay enabled or disabled wrongly.
        /// </summary>
        private void RaiseCommands()
        {
            this.CopyCommand.RaiseCanExecuteChanged();
            this.CutCommand.RaiseCanExecuteChanged();
            this.PasteCommand.RaiseCanExecuteChanged();
            this.CopyAnalysisCommand.RaiseCanExecuteChanged();
            this.PasteAnalysisCommand.RaiseCanExecuteChanged();
            this.AddBranchCommand.RaiseCanExecuteChanged();
            this.AddPositionCommand.RaiseCanExecuteChanged();
            this.DeleteCommand.RaiseCanExecuteChanged();
            this.DeleteAnalysisCommand.RaiseCanExecuteChanged();
            this.MoveUpCommand.RaiseCanExecuteChanged();
            this.MoveDownCommand.RaiseCanExecuteChanged();
            this.ToggleBranchCommand.RaiseCanExecuteChanged();
            this.ExpandAllCommand.RaiseCanExecuteChanged();
            this.CollapseAllCommand.RaiseCanExecuteChanged();
            this.AddResourceCommand.RaiseCanExecuteChanged();
		    this.DeleteResourceCommand.RaiseCanExecuteChanged();
		    this.ResourceUpCommand.RaiseCanExecuteChanged();
		    this.ResourceDownCommand.RaiseCanExecuteChanged();
		    this.CopyResourceCommand.RaiseCanExecuteChanged();
		    this.AddCatalogResourceCommand.RaiseCanExecuteChanged();
		    this.ShowViewCommand.RaiseCanExecuteChanged();
		    this.InfoCommand.RaiseCanExecuteChanged();
		    this.ResourcesCommand.RaiseCanExecuteChanged();
		    this.MultiplyCommand.RaiseCanExecuteChanged();
		    this.RunValidationCommand.RaiseCanExecuteChanged();
		    this.ClearValidationCommand.RaiseCanExecuteChanged();
		    this.RecalculateCommand.RaiseCanExecuteChanged();
		    this.SearchCommand.RaiseCanExecuteChanged();
		    this.ReplaceCommand.RaiseCanExecuteChanged();
		    this.CompareCommand.RaiseCanExecuteChanged();
            this.UndoCommand.RaiseCanExecuteChanged();
            this.RedoCommand.RaiseCanExecuteChanged();
        }
	}
}
