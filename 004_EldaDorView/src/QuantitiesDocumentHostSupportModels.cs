/*
 * Tracks edits to a takeoff document and turns them into delayed undo snapshots, a dirty flag and
 * open, recover and save state. It also holds small view models for thumbnails, table columns,
 * filters, steel marks and the main view state. DocumentChangeWatcher subscribes to the document,
 * its collections, their items and the nested estimate sections and rows, and reduces every
 * relevant change to one Changed event. QuantitiesDocumentHost owns the current document and
 * re-creates the watcher whenever the document is swapped. Each Changed event restarts a 400 ms
 * timer, so a burst of edits becomes a single snapshot pushed to QuantitiesUndoStack. The dirty
 * flag comes from comparing the current snapshot string with the snapshot recorded at the last
 * load or save.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using EldaDor.Pdf;
using PECore;
using EldaDor;
using System.Windows.Media;
using System;

namespace EldaDorView
{
    /// <summary>
    /// Subscribes to the document, its top-level collections and their items, and follows items as
    /// they are added or removed, so any edit raises one Changed event. Dispose must be called
    /// before the document is dropped, or the handlers keep the watcher attached.
    /// </summary>
    internal sealed class DocumentChangeWatcher : IDisposable
    {
        private readonly QuantitiesDocumentModel _document;
        /// <summary>
        /// The estimate whose sections are hooked now. It is kept separately because the document's
        /// Estimate can be replaced, and the old instance must still be unhooked.
        /// </summary>
        private QuantityEstimateModel _estimate;

        public DocumentChangeWatcher(QuantitiesDocumentModel document)
        {
            _document = document;
            // The top-level collections are hooked only once, here, so Hook adds handlers without
            // removing them first.
            _document.PropertyChanged += Document_PropertyChanged;
            Hook(_document.Pages);
            Hook(_document.Calibrations);
            Hook(_document.Markups);
            Hook(_document.CustomColumns);
            Hook(_document.ToolTemplates);
            Hook(_document.SteelMarks);
            HookEstimate(_document.Estimate);
        }

        public event EventHandler Changed;

        public void Dispose()
        {
            _document.PropertyChanged -= Document_PropertyChanged;
            Unhook(_document.Pages);
            Unhook(_document.Calibrations);
            Unhook(_document.Markups);
            Unhook(_document.CustomColumns);
            Unhook(_document.ToolTemplates);
            Unhook(_document.SteelMarks);
            UnhookEstimate();
        }

        private void Document_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When a new estimate is assigned, the old one's section and row handlers move to the
            // new one. The event then still passes through the filter, so the replacement itself
            // raises Changed.
            if (e.PropertyName == "Estimate")
            {
                UnhookEstimate();
                HookEstimate(_document.Estimate);
            }

            Item_PropertyChanged(sender, e);
        }

        /// <summary>
        /// Stores the estimate before the null check, so a null estimate leaves _estimate null and
        /// makes UnhookEstimate do nothing.
        /// </summary>
        private void HookEstimate(QuantityEstimateModel estimate)
        {
            _estimate = estimate;
            if (estimate == null)
            {
                return;
            }

            estimate.Sections.CollectionChanged += Sections_CollectionChanged;
            foreach (EstimateSectionModel section in estimate.Sections)
            {
                HookSection(section);
            }
        }

        private void UnhookEstimate()
        {
            if (_estimate == null)
            {
                return;
            }

            _estimate.Sections.CollectionChanged -= Sections_CollectionChanged;
            foreach (EstimateSectionModel section in _estimate.Sections)
            {
                UnhookSection(section);
            }

            _estimate = null;
        }

        /// <summary>
        /// A section is watched at two levels: its own property changes and its Rows collection.
        /// Rows go through the shared collection handler, so row adds and removes hook and unhook
        /// rows like any other item.
        /// </summary>
        private void HookSection(EstimateSectionModel section)
        {
            HookItem(section);
            // The handler is removed before it is added, so hooking a section twice, for example
            // after a Reset, still leaves exactly one subscription.
            section.Rows.CollectionChanged -= Collection_CollectionChanged;
            section.Rows.CollectionChanged += Collection_CollectionChanged;
            foreach (EstimateRowModel row in section.Rows)
            {
                HookItem(row);
            }
        }

        private void UnhookSection(EstimateSectionModel section)
        {
            UnhookItem(section);
            section.Rows.CollectionChanged -= Collection_CollectionChanged;
            foreach (EstimateRowModel row in section.Rows)
            {
                UnhookItem(row);
            }
        }

        private void Sections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (EstimateSectionModel section in e.OldItems)
                {
                    UnhookSection(section);
                }
            }

            if (e.NewItems != null)
            {
                foreach (EstimateSectionModel section in e.NewItems)
                {
                    HookSection(section);
                }
            }

            // A Reset supplies no OldItems, so the old sections cannot be unhooked here. The
            // current sections are hooked again instead, and the remove-then-add in HookSection
            // keeps that from doubling handlers.
            if (e.Action == NotifyCollectionChangedAction.Reset && _estimate != null)
            {
                foreach (EstimateSectionModel section in _estimate.Sections)
                {
                    HookSection(section);
                }
            }

            Raise();
        }

        private void Hook(INotifyCollectionChanged collection)
        {
            collection.CollectionChanged += Collection_CollectionChanged;
            foreach (object item in (System.Collections.IEnumerable)collection)
            {
                HookItem(item);
            }
        }

        private void Unhook(INotifyCollectionChanged collection)
        {
            collection.CollectionChanged -= Collection_CollectionChanged;
            foreach (object item in (System.Collections.IEnumerable)collection)
            {
                UnhookItem(item);
            }
        }

        /// <summary>
        /// Removing before adding makes HookItem idempotent. Re-hooking after a Reset or a repeated
        /// add never causes one edit to raise Changed twice. Items that do not implement
        /// INotifyPropertyChanged are ignored.
        /// </summary>
        private void HookItem(object item)
        {
            INotifyPropertyChanged changed = item as INotifyPropertyChanged;
            if (changed != null)
            {
                changed.PropertyChanged -= Item_PropertyChanged;
                changed.PropertyChanged += Item_PropertyChanged;
            }
        }

        private void UnhookItem(object item)
        {
            INotifyPropertyChanged changed = item as INotifyPropertyChanged;
            if (changed != null)
            {
                changed.PropertyChanged -= Item_PropertyChanged;
            }
        }

        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    UnhookItem(item);
                }
            }

            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    HookItem(item);
                }
            }

            // Same Reset handling as for sections: the items now in the sender collection are
            // hooked again, without duplicates.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (object item in (System.Collections.IEnumerable)sender)
                {
                    HookItem(item);
                }
            }

            Raise();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to the property names listed below never raise Changed, so they never start
            // a snapshot or mark the document dirty. Every other property name, including
            // document-level ones forwarded from Document_PropertyChanged, does.
            switch (e.PropertyName)
            {
                case "Quantity":
                case "IsSeries":
                case "Total":
                case "Steel":
                case "PointCount":
                case "MenuHeader":
                case "IsAreaMarkup":
                case "ShortcutText":
                case "IsClosedShape":
                case "SlopeText":
                case "PageLabel":
                case "SlopeFactor":
                case "ScaleFactor":
                case "DeleteMenuHeader":
                    break;
                default:
                    Raise();
                    break;
            }
        }

        private void Raise()
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
    /// <summary>
    /// Owns the current QuantitiesDocumentModel and keeps its undo history, dirty flag, file path
    /// and last saved bytes in step with it. Load is the only path that resets the undo stack and
    /// clean snapshot. Replace only swaps in a document from undo or redo history.
    /// </summary>
    public sealed class QuantitiesDocumentHost : IDisposable
    {
        /// <summary>
        /// Debounce window: every change restarts the timer. Edits at 0, 100 and 300 ms produce one
        /// snapshot at about 700 ms.
        /// </summary>
        private const int SnapshotDelayInMs = 400;
        private readonly QuantitiesUndoStack _undo = new QuantitiesUndoStack();
        private readonly PdfDocumentCache _pdfs = new PdfDocumentCache();
        private readonly System.Windows.Threading.DispatcherTimer _snapshotTimer;
        private QuantitiesDocumentModel _document = new QuantitiesDocumentModel();
        private DocumentChangeWatcher _watcher;
        /// <summary>
        /// A counter rather than a flag, so nested WithoutTracking calls only resume tracking when
        /// the outermost call ends.
        /// </summary>
        private int _trackingSuspendCount;
        /// <summary>
        /// True while edits have been made that are not yet pushed to the undo stack.
        /// </summary>
        private bool _hasPendingSnapshot;
        private bool _isChanged;
        private string _filePath = string.Empty;
        /// <summary>
        /// The file bytes as last read or saved. IsChangedOnDisk compares against them, and null
        /// turns that check off.
        /// </summary>
        private byte[] _lastSavedContent;
        /// <summary>
        /// The undo snapshot string that counts as unchanged. Null means the document stays dirty
        /// until it is saved, as after a prototype conversion or a recovery.
        /// </summary>
        private string _cleanSnapshot;

        public QuantitiesDocumentHost()
        {
            _snapshotTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(SnapshotDelayInMs)
            };
            _snapshotTimer.Tick += (s, e) => FlushPendingSnapshot();
            // Undo is allowed while a snapshot is pending because Undo flushes first, so the
            // pending edit becomes the step that is undone. Redo is blocked while an edit is
            // pending.
            UndoCommand = new HomeCommand(Undo, () => _hasPendingSnapshot || _undo.UndoCount > 0);
            RedoCommand = new HomeCommand(Redo, () => !_hasPendingSnapshot && _undo.RedoCount > 0);
            Attach(_document);
            // The undo stack is reset after Attach so its base snapshot matches the document now
            // being watched. Storing that snapshot as clean makes a fresh host start out
            // unchanged.
            _undo.Reset(_document);
            _cleanSnapshot = _undo.Current;
        }

        public event EventHandler StateChanged;

        public event EventHandler DocumentReplaced;

        public event EventHandler DocumentReplacing;

        public event EventHandler DocumentEdited;

        public QuantitiesDocumentModel Document
        {
            get { return _document; }
        }

        public PdfDocumentCache Pdfs
        {
            get { return _pdfs; }
        }

        public bool IsChanged
        {
            get
            {
                return _isChanged;
            }
            // Raises StateChanged only on an actual change of value.
            private set
            {
                if (_isChanged == value)
                {
                    return;
                }

                _isChanged = value;
                RaiseStateChanged();
            }
        }

        public string FilePath
        {
            get { return _filePath; }
        }

        public HomeCommand UndoCommand { get; private set; }

        public HomeCommand RedoCommand { get; private set; }

        public void CreateNew()
        {
            Load(QuantitiesImporter.CreateEmpty(), string.Empty, null);
        }

        public bool IsConvertedFromPrototype { get; private set; }

        /// <summary>
        /// Reads the whole file once. A prototype package is converted and loaded with no path and
        /// no saved bytes, so a later save must choose a new path and no disk comparison takes
        /// place.
        /// </summary>
        public void Open(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            if (QuantitiesPrototypeImport.IsPrototypePackage(bytes))
            {
                QuantitiesDocumentModel converted = QuantitiesPrototypeImport.Convert(
                    bytes, Path.GetFileNameWithoutExtension(path));
                Load(converted, string.Empty, null);
                // Set after Load, because Load clears this flag. Clearing the clean snapshot keeps
                // the converted document dirty until it is saved.
                IsConvertedFromPrototype = true;
                _cleanSnapshot = null;
                IsChanged = true;
                return;
            }

            Load(QuantitiesSerializer.FromBytes(bytes), path, bytes);
        }

        /// <summary>
        /// Loads autosaved content but keeps the original path. The original file's bytes are read
        /// for the disk-change check. If the file is missing or cannot be read, the bytes stay null
        /// and IsChangedOnDisk returns false.
        /// </summary>
        public void Recover(byte[] content, string originalPath)
        {
            byte[] bytesOnDisk = null;
            if (!string.IsNullOrEmpty(originalPath) && File.Exists(originalPath))
            {
                try
                {
                    bytesOnDisk = File.ReadAllBytes(originalPath);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }

            Load(QuantitiesSerializer.FromBytes(content), originalPath, bytesOnDisk);
            // Recovered content is always treated as unsaved, whatever the undo snapshots show.
            _cleanSnapshot = null;
            IsChanged = true;
        }

        public void Unload()
        {
            Load(QuantitiesImporter.CreateEmpty(), string.Empty, null);
        }

        /// <summary>
        /// Flushes first so a pending edit is also recorded as an undo step before the bytes are
        /// taken. This keeps the snapshot that CommitSaved later marks as clean in line with what
        /// was saved.
        /// </summary>
        public byte[] GetBytesForSaving()
        {
            FlushPendingSnapshot();
            return QuantitiesSerializer.ToBytes(_document);
        }

        /// <summary>
        /// Returns null when there are no pages and no markups, so an empty document produces no
        /// autosave. No flush happens here, so autosaving does not change the undo history.
        /// </summary>
        public byte[] GetBytesForAutoSave()
        {
            if (_document.Pages.Count <= 0 && _document.Markups.Count <= 0)
            {
                return null;
            }

            return QuantitiesSerializer.ToBytes(_document);
        }

        /// <summary>
        /// True only when the given path is the current file, both ignoring case after full-path
        /// normalisation, and the file's bytes now differ from _lastSavedContent. A file that was
        /// never saved or read, a missing file or a read error all return false.
        /// </summary>
        public bool IsChangedOnDisk(string path)
        {
            if (_lastSavedContent == null || string.IsNullOrEmpty(_filePath))
            {
                return false;
            }

            if (!string.Equals(Path.GetFullPath(path), Path.GetFullPath(_filePath),
                StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (!File.Exists(path))
            {
                return false;
            }

            try
            {
                byte[] current = File.ReadAllBytes(path);
                return !current.SequenceEqual(_lastSavedContent);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Must be called after the bytes from GetBytesForSaving are written. It flushes again in
        /// case edits arrived meanwhile, then marks the current snapshot as clean.
        /// </summary>
        public void CommitSaved(string path, byte[] savedContent)
        {
            FlushPendingSnapshot();
            _filePath = path ?? string.Empty;
            _lastSavedContent = savedContent;
            // Falls back to serialising the document if the undo stack has no current snapshot.
            _cleanSnapshot = _undo.Current ?? QuantitiesSerializer.ToSnapshot(_document);
            IsChanged = false;
            // Raised even if IsChanged was already false, so listeners also see the new FilePath.
            RaiseStateChanged();
        }

        /// <summary>
        /// Runs an action whose model changes must not count as edits, such as recalculations. The
        /// finally block restores tracking even if the action throws.
        /// </summary>
        public void WithoutTracking(Action action)
        {
            _trackingSuspendCount++;
            try
            {
                action();
            }
            finally
            {
                _trackingSuspendCount--;
            }
        }

        /// <summary>
        /// Called by the timer and before any undo, redo or save. It stops the timer first so a
        /// flush and a later timer tick never push the same edit twice.
        /// </summary>
        public void FlushPendingSnapshot()
        {
            _snapshotTimer.Stop();
            if (!_hasPendingSnapshot)
            {
                return;
            }

            _hasPendingSnapshot = false;
            _undo.Push(_document);
            // The dirty flag is recomputed from snapshots, so returning to the clean state through
            // edits clears it again.
            UpdateChangedFlag();
            RaiseCommands();
        }

        private void Undo()
        {
            FlushPendingSnapshot();
            // The stack returns a document to swap in, or null when there is nothing to undo, in
            // which case Replace does nothing.
            Replace(_undo.Undo(_document.Files));
        }

        private void Redo()
        {
            FlushPendingSnapshot();
            Replace(_undo.Redo(_document.Files));
        }

        private void Replace(QuantitiesDocumentModel document)
        {
            if (document == null)
            {
                return;
            }

            // Raised before Attach, so handlers still see the outgoing document through Document.
            EventHandler replacing = DocumentReplacing;
            if (replacing != null)
            {
                replacing(this, EventArgs.Empty);
            }

            Attach(document);
            UpdateChangedFlag();
            RaiseCommands();
            RaiseDocumentReplaced();
            RaiseStateChanged();
        }

        /// <summary>
        /// Common path for new, open, recover and unload. Order matters: the pending snapshot is
        /// dropped before the document is swapped so it is never pushed against the new document,
        /// and recalculation runs untracked and before Reset so computed values sit in the base
        /// snapshot rather than becoming the first undo step.
        /// </summary>
        private void Load(QuantitiesDocumentModel document, string path, byte[] bytesOnDisk)
        {
            _snapshotTimer.Stop();
            _hasPendingSnapshot = false;
            // PDFs cached for the previous document are dropped.
            _pdfs.Clear();
            Attach(document);
            WithoutTracking(delegate
            {
                TakeoffEngine.RecalculateAll(document);
                QuantitiesReports.RefreshComputedColumns(document);
            });
            _undo.Reset(document);
            _cleanSnapshot = _undo.Current;
            _filePath = path ?? string.Empty;
            _lastSavedContent = bytesOnDisk;
            // Assigned to the field directly; StateChanged is raised once at the end instead.
            _isChanged = false;
            IsConvertedFromPrototype = false;
            RaiseCommands();
            RaiseDocumentReplaced();
            RaiseStateChanged();
        }

        /// <summary>
        /// Disposes the old watcher before watching the new document, so edits to a replaced
        /// document no longer reach this host.
        /// </summary>
        private void Attach(QuantitiesDocumentModel document)
        {
            if (_watcher != null)
            {
                _watcher.Changed -= OnDocumentChanged;
                _watcher.Dispose();
            }

            _document = document;
            _watcher = new DocumentChangeWatcher(document);
            _watcher.Changed += OnDocumentChanged;
        }

        /// <summary>
        /// Marks the document dirty at once but delays the undo snapshot. Restarting the timer
        /// extends the debounce window with every change.
        /// </summary>
        private void OnDocumentChanged(object sender, EventArgs e)
        {
            if (_trackingSuspendCount > 0)
            {
                return;
            }

            _hasPendingSnapshot = true;
            IsChanged = true;
            _snapshotTimer.Stop();
            _snapshotTimer.Start();
            RaiseCommands();

            // DocumentEdited is raised on every tracked change, before the snapshot is taken.
            EventHandler edited = DocumentEdited;
            if (edited != null)
            {
                edited(this, EventArgs.Empty);
            }
        }

        private void UpdateChangedFlag()
        {
            // Dirty when there is no clean snapshot or the current snapshot string differs from
            // it. For example, editing and then undoing back to the saved state compares equal and
            // clears the flag.
            IsChanged = _cleanSnapshot == null
                || !string.Equals(_undo.Current, _cleanSnapshot, StringComparison.Ordinal);
        }

        private void RaiseCommands()
        {
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
        }

        private void RaiseStateChanged()
        {
            EventHandler handler = StateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseDocumentReplaced()
        {
            EventHandler handler = DocumentReplaced;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stops the timer so no flush runs after disposal, releases the watcher's handlers and
        /// disposes the PDF cache.
        /// </summary>
        public void Dispose()
        {
            _snapshotTimer.Stop();
            if (_watcher != null)
            {
                _watcher.Dispose();
            }

            _pdfs.Dispose();
        }
    }

    /// <summary>
    /// Bindable data for one page thumbnail; each setter raises change notification through
    /// SetProperty.
    /// </summary>
    public class PageThumbnailItemModel : ViewModelBase
    {
        private int _pageNumber;
        private string _displayName = string.Empty;
        private bool _isTrimmed;
        private ImageSource _thumbnail;

        public int PageNumber
        {
            get { return _pageNumber; }
            set { SetProperty(ref _pageNumber, value); }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { SetProperty(ref _displayName, value); }
        }

        public bool IsTrimmed
        {
            get { return _isTrimmed; }
            set { SetProperty(ref _isTrimmed, value); }
        }

        public ImageSource Thumbnail
        {
            get { return _thumbnail; }
            set { SetProperty(ref _thumbnail, value); }
        }
    }

    /// <summary>
    /// One selectable table column. A column counts as custom when a CustomColumnModel is attached.
    /// </summary>
    public class TableColumnOptionModel : ViewModelBase
    {
        private string _key = string.Empty;
        private string _header = string.Empty;
        private bool _isVisible = true;

        public string Key
        {
            get { return _key; }
            set { SetProperty(ref _key, value); }
        }

        public string Header
        {
            get { return _header; }
            set { SetProperty(ref _header, value); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        public bool IsCustom
        {
            // Computed from CustomColumn on each read.
            get { return CustomColumn != null; }
        }

        public EldaDor.CustomColumnModel CustomColumn { get; set; }
    }

    /// <summary>
    /// Drawing filter entry. ToString returns DisplayName so lists without a template show that
    /// name.
    /// </summary>
    public class RebarDrawingFilterModel
    {
        public int PageNumber { get; set; }

        public string DisplayName { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// Report type filter entry. DisplayName starts empty, while SubjectName stays null unless it
    /// is set.
    /// </summary>
    public class ReportTypeFilterOptionModel
    {
        public ReportTypeFilterOptionModel()
        {
            DisplayName = string.Empty;
        }

        public string DisplayName { get; set; }

        public string SubjectName { get; set; }

        public bool IsBlankSubject { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// Grouping choice: Key identifies the field, and DisplayName is what lists show through
    /// ToString.
    /// </summary>
    public class GroupingFieldOptionModel
    {
        public GroupingFieldOptionModel()
        {
            Key = string.Empty;
            DisplayName = string.Empty;
        }

        public string Key { get; set; }

        public string DisplayName { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// One steel mark row. It has no count of its own and reads and writes the count through the
    /// owner by Name.
    /// </summary>
    public sealed class SteelMarkRow : ViewModelBase
    {
        private readonly QuantitiesViewModel _owner;

        internal SteelMarkRow(QuantitiesViewModel owner, string name, double weightPerMark)
        {
            _owner = owner;
            Name = name;
            WeightPerMark = weightPerMark;
        }

        public string Name { get; private set; }

        public double WeightPerMark { get; private set; }

        /// <summary>
        /// The setter does not compare values, so change events are raised even when the count is
        /// unchanged. Total is raised too because it is derived from Count.
        /// </summary>
        public int Count
        {
            get { return _owner.GetMarkCount(Name); }
            set
            {
                _owner.SetMarkCount(Name, value);
                RaisePropertyChanged("Count");
                RaisePropertyChanged("Total");
            }
        }

        public double Total
        {
            // For example, 2.5 per mark with a count of 4 gives 10.
            get { return WeightPerMark * Count; }
        }

        public string Description
        {
            get
            {
                // Shows the weight per mark with two decimals and the group separators of the
                // current culture.
                return string.Format(CultureInfo.CurrentCulture,
                    "{0:N2} kg/бр", WeightPerMark);
            }
        }
    }

    /// <summary>
    /// Metal choice for steel with a name and a density.
    /// </summary>
    public sealed class SteelMetalOption
    {
        public SteelMetalOption(string name, double density)
        {
            Name = name;
            Density = density;
        }

        public string Name { get; private set; }

        public double Density { get; private set; }

        public string Text
        {
            get
            {
                // A positive density appears rounded to a whole number, so 2700.4 shows as 2700. A
                // zero or negative density shows the fixed 7850 figure instead.
                return Density > 0
                    ? string.Format(CultureInfo.CurrentCulture,
                        "{0} ({1:0} kg/m³)", Name, Density)
                    : Name + " (7850 kg/m³)";
            }
        }
    }

    /// <summary>
    /// View state for the main screen: current document, selections, tool, zoom, panel visibility
    /// and data view mode. Properties derived from other values raise their own change events from
    /// the setters they depend on.
    /// </summary>
    public class QuantitiesStateModel : ViewModelBase
    {
        private readonly ObservableCollection<MarkupModel> _selectedMarkups = new ObservableCollection<MarkupModel>();
        private QuantitiesDocumentModel _document = new QuantitiesDocumentModel();
        private ObservableCollection<EldaDor.QuantitySummaryRowModel> _summaryRows = new ObservableCollection<EldaDor.QuantitySummaryRowModel>();
        private MarkupModel _selectedMarkup;
        private QuantityPageModel _selectedPage;
        private TakeoffToolType _selectedTool;
        private int _currentPageNumber;
        private double _scaleFactor = 1.0;
        private string _previewMeasurement;
        private bool _isPagesPanelVisible = true;
        private bool _isPagePreviewVisible = true;
        private bool _isDataPanelVisible = true;
        private bool _isSnapEnabled = true;
        private bool _isDataPanelMaximized;
        private bool _isOrthoEnabled;
        private DataViewMode _selectedDataViewMode;

        public QuantitiesStateModel()
        {
            // Bindings on the whole SelectedMarkups property are notified whenever its items
            // change.
            _selectedMarkups.CollectionChanged += (s, e) => RaisePropertyChanged("SelectedMarkups");
        }

        public QuantitiesDocumentModel Document
        {
            get { return _document; }
            set
            {
                // Null is replaced with an empty document, so Markups, Pages and the other
                // pass-through properties never fail on null. The dependent properties are raised
                // only when the reference actually changed.
                if (SetProperty(ref _document, value ?? new QuantitiesDocumentModel()))
                {
                    RaisePropertyChanged("Markups");
                    RaisePropertyChanged("Pages");
                    RaisePropertyChanged("Calibrations");
                    RaisePropertyChanged("HasDocument");
                    RaisePropertyChanged("DocumentName");
                    RaisePropertyChanged("PagesCount");
                }
            }
        }

        /// <summary>
        /// Passes through to the current document's collection, so it follows every Document
        /// assignment.
        /// </summary>
        public ObservableCollection<MarkupModel> Markups
        {
            get { return _document.Markups; }
        }

        public ObservableCollection<QuantityPageModel> Pages
        {
            get { return _document.Pages; }
        }

        public ObservableCollection<PageCalibrationModel> Calibrations
        {
            get { return _document.Calibrations; }
        }

        public ObservableCollection<EldaDor.QuantitySummaryRowModel> SummaryRows
        {
            get { return _summaryRows; }
            set { SetProperty(ref _summaryRows, value); }
        }

        public MarkupModel SelectedMarkup
        {
            get { return _selectedMarkup; }
            set { SetProperty(ref _selectedMarkup, value); }
        }

        public ObservableCollection<MarkupModel> SelectedMarkups
        {
            get { return _selectedMarkups; }
        }

        public QuantityPageModel SelectedPage
        {
            get { return _selectedPage; }
            set { SetProperty(ref _selectedPage, value); }
        }

        public TakeoffToolType SelectedTool
        {
            get { return _selectedTool; }
            set
            {
                if (SetProperty(ref _selectedTool, value))
                {
                    RaisePropertyChanged("IsPanMode");
                }
            }
        }

        public bool IsPanMode
        {
            get { return _selectedTool == TakeoffToolType.Pan; }
        }

        public int CurrentPageNumber
        {
            get { return _currentPageNumber; }
            set { SetProperty(ref _currentPageNumber, value); }
        }

        /// <summary>
        /// Page count, HasDocument and DocumentName are not watched here, so RaisePagesChanged must
        /// be called after pages or the title change.
        /// </summary>
        public int PagesCount
        {
            get { return _document.Pages.Count; }
        }

        public double ScaleFactor
        {
            get { return _scaleFactor; }
            set
            {
                if (SetProperty(ref _scaleFactor, value))
                {
                    RaisePropertyChanged("ScalePercent");
                }
            }
        }

        public string ScalePercent
        {
            // Shown as a whole percentage in the current culture, so 1.25 becomes 125%.
            get { return string.Format("{0:N0}%", _scaleFactor * 100); }
        }

        public string PreviewMeasurement
        {
            get { return _previewMeasurement; }
            set { SetProperty(ref _previewMeasurement, value); }
        }

        public bool IsPagesPanelVisible
        {
            get { return _isPagesPanelVisible; }
            set { SetProperty(ref _isPagesPanelVisible, value); }
        }

        public bool IsPagePreviewVisible
        {
            get { return _isPagePreviewVisible; }
            set { SetProperty(ref _isPagePreviewVisible, value); }
        }

        public bool IsDataPanelVisible
        {
            get { return _isDataPanelVisible; }
            set { SetProperty(ref _isDataPanelVisible, value); }
        }

        public bool IsSnapEnabled
        {
            get { return _isSnapEnabled; }
            set { SetProperty(ref _isSnapEnabled, value); }
        }

        public bool IsOrthoEnabled
        {
            get { return _isOrthoEnabled; }
            set { SetProperty(ref _isOrthoEnabled, value); }
        }

        public DataViewMode SelectedDataViewMode
        {
            get { return _selectedDataViewMode; }
            set
            {
                // Every mode flag is raised on each change, so both the old and the new mode's
                // bindings refresh.
                if (SetProperty(ref _selectedDataViewMode, value))
                {
                    RaisePropertyChanged("IsTableModeSelected");
                    RaisePropertyChanged("IsReportModeSelected");
                    RaisePropertyChanged("IsTotalModeSelected");
                    RaisePropertyChanged("IsRebarModeSelected");
                    RaisePropertyChanged("IsTimberModeSelected");
                    RaisePropertyChanged("IsSteelModeSelected");
                    RaisePropertyChanged("IsEstimateModeSelected");
                }
            }
        }

        public bool IsEstimateModeSelected
        {
            get { return _selectedDataViewMode == DataViewMode.Estimate; }
        }

        public bool IsDataPanelMaximized
        {
            get { return _isDataPanelMaximized; }
            set { SetProperty(ref _isDataPanelMaximized, value); }
        }

        public bool IsTableModeSelected
        {
            get { return _selectedDataViewMode == DataViewMode.Table; }
        }

        public bool IsReportModeSelected
        {
            get { return _selectedDataViewMode == DataViewMode.Report; }
        }

        public bool IsTotalModeSelected
        {
            get { return _selectedDataViewMode == DataViewMode.Total; }
        }

        public bool IsRebarModeSelected
        {
            get { return _selectedDataViewMode == DataViewMode.Rebar; }
        }

        public bool IsTimberModeSelected
        {
            get { return _selectedDataViewMode == DataViewMode.Timber; }
        }

        public bool IsSteelModeSelected
        {
            get { return _selectedDataViewMode == DataViewMode.Steel; }
        }

        /// <summary>
        /// A document counts as present only if it has at least one page.
        /// </summary>
        public bool HasDocument
        {
            get { return _document.Pages.Count > 0; }
        }

        public string DocumentName
        {
            // A blank or whitespace title falls back to a fixed name.
            get { return string.IsNullOrWhiteSpace(_document.Title) ? "Нови количества" : _document.Title; }
        }

        public void RaisePagesChanged()
        {
            RaisePropertyChanged("HasDocument");
            RaisePropertyChanged("PagesCount");
            RaisePropertyChanged("DocumentName");
        }
    }
}
