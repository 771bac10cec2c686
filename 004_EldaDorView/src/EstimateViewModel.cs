/*
 * Keeps a flat grid list in step with a quantity estimate of sections and rows, and recalculates
 * the estimate in the background whenever the model changes. Model events, wired by Hook and
 * HookSection, call Invalidate or StructureChanged. Invalidate marks the result stale and, while
 * the view is active, restarts a 250 ms timer whose tick runs QuantityEstimateCalculator on a
 * worker task. Each run gets a version number, and only the newest run's result is applied on the
 * UI thread, where Apply pushes row results into cached items and RebuildItems and RebuildChecks
 * refresh the grid and the check list. Commands edit the model through EstimateEditing and then
 * look up the new items in the caches to select them. Selection is mirrored onto drawing markups
 * through the owner, and most commands stay disabled until Attach supplies an estimate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using PECore;
using EldaDor;
using SysaRio;

namespace EldaDorView
{
    /// <summary>Количествена сметка - показгалец на EstimateViewModel.cs</summary>
    public sealed class EstimateViewModel : ViewModelBase
    {
        /// <summary>
        /// Debounce delay: every Invalidate restarts the wait, so a burst of edits typed in quick
        /// succession produces a single calculation 250 ms after the last one.
        /// </summary>
        private const int CalculationDelayInMs = 250;

        private readonly QuantitiesViewModel _owner;
        private readonly ObservableCollection<EstimateItem> _items = new ObservableCollection<EstimateItem>();
        private readonly ObservableCollection<EstimateCheckItem> _checks = new ObservableCollection<EstimateCheckItem>();
        private readonly DispatcherTimer _timer;

        /// <summary>
        /// Caches from model objects to grid items. They persist across recalculations so the grid
        /// keeps the same item instances, and with them its editing state; Attach clears them and
        /// RebuildItems drops entries whose model object is gone.
        /// </summary>
        private readonly Dictionary<EstimateRowModel, EstimateItem> _rowItems = new Dictionary<EstimateRowModel, EstimateItem>();
        private readonly Dictionary<EstimateSectionModel, EstimateItem> _sectionItems = new Dictionary<EstimateSectionModel, EstimateItem>();
        /// <summary>
        /// Child-row and unit-total items have no model object of their own, so they are cached by
        /// a string key built in RebuildItems; ordinal comparison keeps keys that differ only in
        /// case or culture apart.
        /// </summary>
        private readonly Dictionary<string, EstimateItem> _derivedItems = new Dictionary<string, EstimateItem>(StringComparer.Ordinal);
        /// <summary>
        /// Gives each section a stable integer used inside total keys. Keys come from
        /// _nextSectionKey, which Attach never resets, so a number is never handed to a second
        /// section during the view model's lifetime.
        /// </summary>
        private readonly Dictionary<EstimateSectionModel, int> _sectionKeys = new Dictionary<EstimateSectionModel, int>();

        private QuantityEstimateModel _estimate;
        private EstimateResult _result;
        /// <summary>
        /// Source of the run in progress; StartCalculation cancels it before starting the next one.
        /// </summary>
        private CancellationTokenSource _calculation;
        private EstimateItem _selectedItem;
        private CompletionContext _completionContext;

        /// <summary>
        /// Incremented by every StartCalculation and CalculateNow. A background continuation
        /// applies its result only when its captured version still equals this value, so older runs
        /// are silently dropped.
        /// </summary>
        private int _version;
        private int _nextSectionKey;

        private bool _isActive;
        /// <summary>
        /// Starts true so that the first time IsActive becomes true a calculation is scheduled even
        /// though no edit has happened yet.
        /// </summary>
        private bool _isDirty = true;
        private bool _isCalculating;
        private bool _isChecksExpanded;
        /// <summary>
        /// Set while SelectMarkupsOfItem is pushing a selection to the owner, so a nested call made
        /// during that update returns at once instead of recursing.
        /// </summary>
        private bool _isApplyingSelection;

        /// <summary>
        /// The owner supplies the document, the dialogs, the markup selection and page navigation,
        /// and the export and transfer targets; a null owner is rejected because nearly every
        /// member dereferences it.
        /// </summary>
        public EstimateViewModel(QuantitiesViewModel owner)
        {
            if (owner == null) throw new ArgumentNullException("owner");

            _owner = owner;

            // Background priority lets pending input and layout run before the tick. The timer is
            // used as a one-shot: the tick stops it first, so it fires again only after
            // ScheduleCalculation restarts it.
            _timer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromMilliseconds(CalculationDelayInMs)
            };
            _timer.Tick += delegate(object a, EventArgs b)
            {
                _timer.Stop();
                StartCalculation();
            };

            // Each can-execute delegate reads current state, so RaiseCommands has to be called
            // whenever the estimate, the selection or the result changes; otherwise buttons keep a
            // stale enabled state.
            AddRowCommand = new HomeCommand(AddRow, delegate() { return _estimate != null; });
            AddSectionCommand = new HomeCommand(AddSection, delegate() { return _estimate != null; });
            // Delete and move accept only real rows and sections; child rows and unit totals are
            // derived from results and cannot be edited as model objects.
            DeleteCommand = new HomeCommand(DeleteSelected, delegate()
            {
                return _selectedItem != null && (_selectedItem.IsRow || _selectedItem.IsSection);
            });
            DuplicateCommand = new HomeCommand(DuplicateSelected, delegate()
            {
                return _selectedItem != null && _selectedItem.IsRow;
            });
            MoveUpCommand = new HomeCommand(delegate() { MoveSelected(-1); }, delegate()
            {
                return _selectedItem != null && (_selectedItem.IsRow || _selectedItem.IsSection);
            });
            MoveDownCommand = new HomeCommand(delegate() { MoveSelected(1); }, delegate()
            {
                return _selectedItem != null && (_selectedItem.IsRow || _selectedItem.IsSection);
            });
            // Markups of an item come from the calculation result, which is why Apply refreshes
            // this command on its own after every run.
            ShowOnDrawingCommand = new HomeCommand(ShowSelectedOnDrawing, delegate()
            {
                return _selectedItem != null && _selectedItem.Markups.Count > 0;
            });
            LoadTemplateCommand = new HomeCommand(delegate() { LoadTemplateFromFile(true); }, delegate() { return _estimate != null; });
            AppendTemplateCommand = new HomeCommand(delegate() { LoadTemplateFromFile(false); }, delegate() { return _estimate != null; });
            LoadSampleCommand = new HomeCommand(LoadSample, delegate() { return _estimate != null; });
            SaveTemplateCommand = new HomeCommand(SaveTemplate, delegate()
            {
                return _estimate != null && !_estimate.IsEmpty;
            });
            ExportExcelCommand = new HomeCommand(ExportExcel, delegate()
            {
                return _estimate != null && !_estimate.IsEmpty;
            });
            // Transfer additionally depends on the owner, whose CanTransferToEstimate can change
            // without this view model noticing; nothing here re-raises it when that changes.
            TransferCommand = new HomeCommand(Transfer, delegate()
            {
                return _estimate != null && !_estimate.IsEmpty && _owner.CanTransferToEstimate;
            });
            // Created without a can-execute delegate, which is why RaiseCommands leaves it out.
            ToggleChecksCommand = new HomeCommand(delegate() { IsChecksExpanded = !IsChecksExpanded; });
        }

        public ObservableCollection<EstimateItem> Items { get { return _items; } }
        public ObservableCollection<EstimateCheckItem> Checks { get { return _checks; } }

        public EstimateItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Commands and markup selection are refreshed only when SetProperty reports an
                // actual change; assigning the same item again does nothing, which MoveSelected
                // works around by assigning null first.
                if (SetProperty(ref _selectedItem, value, null, "SelectedItem"))
                {
                    RaiseCommands();
                    SelectMarkupsOfItem(value);
                }
            }
        }

        public bool IsEmpty { get { return _estimate == null || _estimate.Sections.Count == 0; } }

        public bool IsCalculating
        {
            get { return _isCalculating; }
            private set { SetProperty(ref _isCalculating, value, null, "IsCalculating"); }
        }

        public int ErrorCount { get { return _result == null ? 0 : _result.ErrorCount; } }
        public int WarningCount { get { return _result == null ? 0 : _result.WarningCount; } }
        public bool HasChecks { get { return _checks.Count > 0; } }
        public bool HasErrors { get { return ErrorCount > 0; } }

        public string ChecksText
        {
            get
            {
                // Builds up to two parts and joins them with a middle dot. For example, 1 error
                // and 3 warnings give "1 грешка · 3 предупреждения", and no checks at all give
                // "Без забележки".
                List<string> parts = new List<string>();
                if (ErrorCount > 0)
                    parts.Add(ErrorCount == 1 ? "1 грешка" : ErrorCount.ToString(CultureInfo.CurrentCulture) + " грешки");
                if (WarningCount > 0)
                    parts.Add(WarningCount == 1 ? "1 предупреждение" : WarningCount.ToString(CultureInfo.CurrentCulture) + " предупреждения");
                return parts.Count == 0 ? "Без забележки" : string.Join(" · ", parts);
            }
        }

        public bool IsChecksExpanded
        {
            get { return _isChecksExpanded; }
            set { SetProperty(ref _isChecksExpanded, value, null, "IsChecksExpanded"); }
        }

        public string SummaryText
        {
            get
            {
                if (IsEmpty)
                    return string.Empty;

                // Counts model sections and rows only; child rows and total lines shown in the
                // grid are not included.
                int sections = _estimate.Sections.Count;
                int rows = _estimate.Sections.Sum(delegate(EstimateSectionModel x) { return x.Rows.Count; });
                return string.Format(CultureInfo.CurrentCulture,
                    "{0} {1} · {2} {3}",
                    sections, sections == 1 ? "раздел" : "раздела",
                    rows, rows == 1 ? "ред" : "реда");
            }
        }

        /// <summary>Готови единици - за грида.</summary>
        public IList<string> Units { get { return CommonUnits; } }

        /// <summary>Броят знаци след десетичната запетая на количеството.</summary>
        public IList<EstimateDecimalsOption> DecimalsOptions { get { return EstimateDecimalsOption.All; } }

        /// <summary>Контекстът на допълването и навигацията на чертежа.</summary>
        public CompletionContext CompletionContext
        {
            // Built lazily on first read and cached; the cache is cleared by Attach,
            // DocumentChanged, StructureChanged and row code edits, so the next read rebuilds it
            // from current data.
            get { return _completionContext ?? (_completionContext = CreateCompletionContext()); }
        }

        /// <summary>Изключват се на скрито, та при всяка промяна не се преизчислява сметка, която никой не вижда.</summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // Deactivation only stops new scheduling; a timer already started or a run already
                // in progress still finishes and applies its result.
                if (_isActive == value)
                    return;

                _isActive = value;
                // Edits made while hidden only set _isDirty, so becoming visible schedules exactly
                // one catch-up calculation; if nothing changed meanwhile, no calculation starts.
                if (_isActive && _isDirty)
                    ScheduleCalculation();
            }
        }

        public HomeCommand AddRowCommand { get; private set; }
        public HomeCommand AddSectionCommand { get; private set; }
        public HomeCommand DeleteCommand { get; private set; }
        public HomeCommand DuplicateCommand { get; private set; }
        public HomeCommand MoveUpCommand { get; private set; }
        public HomeCommand MoveDownCommand { get; private set; }
        public HomeCommand ShowOnDrawingCommand { get; private set; }
        public HomeCommand LoadTemplateCommand { get; private set; }
        public HomeCommand AppendTemplateCommand { get; private set; }
        public HomeCommand LoadSampleCommand { get; private set; }
        public HomeCommand SaveTemplateCommand { get; private set; }
        public HomeCommand ExportExcelCommand { get; private set; }
        public HomeCommand TransferCommand { get; private set; }
        public HomeCommand ToggleChecksCommand { get; private set; }

        /// <summary>Искане да се премине към клетка - изгледът отваря гридa, поставя фокуса и влиза в редактиране.</summary>
        public event EventHandler<EstimateEditEventArgs> EditRequested;

        /// <summary>Искане да се покаже маркировка на чертежа; изгледът превключва страницата, мащаба и селекцията.</summary>
        public event EventHandler<MarkupEventArgs> ShowMarkupRequested;

        /// <summary>Подменя сметката: старите елементи се откачат и пресмятането тръгва наново.</summary>
        public void Attach(QuantityEstimateModel estimate)
        {
            // Unhook must run before _estimate is replaced, because it walks the old estimate's
            // sections to remove the handlers.
            Unhook();

            _estimate = estimate;
            _result = null;
            _completionContext = null;

            // Items of the old estimate are detached and every cache cleared, so RebuildItems
            // below creates fresh items for the new model objects.
            foreach (EstimateItem item in _rowItems.Values.Concat(_sectionItems.Values))
                item.Detach();
            _rowItems.Clear();
            _sectionItems.Clear();
            _derivedItems.Clear();
            _sectionKeys.Clear();

            // Selection is remembered by row Id rather than by reference, because the new estimate
            // holds different row objects. A row with the same Id in the new estimate, for example
            // after reloading the same document, gets the selection back.
            Guid selectedRowId = _selectedItem != null && _selectedItem.Row != null ? _selectedItem.Row.Id : Guid.Empty;

            Hook();
            RebuildItems();
            RebuildChecks();

            // RebuildItems may already have replaced _selectedItem; it is reset here so only the
            // Id match decides, and the notification is raised directly since the field is set
            // without SetProperty.
            _selectedItem = null;
            if (selectedRowId != Guid.Empty)
                _selectedItem = _items.FirstOrDefault(delegate(EstimateItem x) { return x.IsRow && x.Row.Id == selectedRowId; });
            RaisePropertyChanged("SelectedItem");

            RaiseSummary();
            RaiseCommands();
            // The previous result was cleared above, so a recalculation is always requested for
            // the new estimate.
            Invalidate();
        }

        /// <summary>Документната конфигурация се е променила - списъкът с полета в допълването вече не е актуален.</summary>
        public void DocumentChanged()
        {
            // Field lists, subjects and columns come from the document, so both the completion
            // cache and the current result are discarded.
            _completionContext = null;
            Invalidate();
        }

        // --------------------------------------------------------------------
        // Закачване на сметката
        // --------------------------------------------------------------------

        private void Hook()
        {
            if (_estimate == null)
                return;

            // Handlers are attached to the section collection, to each section, and to each row,
            // so both structural changes and cell edits reach this view model.
            _estimate.Sections.CollectionChanged += Sections_CollectionChanged;
            foreach (EstimateSectionModel section in _estimate.Sections)
                HookSection(section);
        }

        private void Unhook()
        {
            if (_estimate == null)
                return;

            _estimate.Sections.CollectionChanged -= Sections_CollectionChanged;
            foreach (EstimateSectionModel section in _estimate.Sections)
                UnhookSection(section);
        }

        private void HookSection(EstimateSectionModel section)
        {
            // Removing before adding makes HookSection safe to call twice for the same section, as
            // happens after a Reset, without doubling the handler.
            section.Rows.CollectionChanged -= Rows_CollectionChanged;
            section.Rows.CollectionChanged += Rows_CollectionChanged;
            section.PropertyChanged -= Section_PropertyChanged;
            section.PropertyChanged += Section_PropertyChanged;

            foreach (EstimateRowModel row in section.Rows)
            {
                row.PropertyChanged -= Row_PropertyChanged;
                row.PropertyChanged += Row_PropertyChanged;
            }
        }

        private void UnhookSection(EstimateSectionModel section)
        {
            section.Rows.CollectionChanged -= Rows_CollectionChanged;
            section.PropertyChanged -= Section_PropertyChanged;

            foreach (EstimateRowModel row in section.Rows)
                row.PropertyChanged -= Row_PropertyChanged;
        }

        private void Sections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Old items are unhooked and new ones hooked, so moved or replaced sections never keep
            // a stale subscription.
            if (e.OldItems != null)
                foreach (EstimateSectionModel section in e.OldItems)
                    UnhookSection(section);
            if (e.NewItems != null)
                foreach (EstimateSectionModel section in e.NewItems)
                    HookSection(section);
            // A Reset carries no OldItems or NewItems, so every section currently in the
            // collection is hooked again; the remove-then-add in HookSection avoids duplicates.
            if (e.Action == NotifyCollectionChangedAction.Reset)
                foreach (EstimateSectionModel section in _estimate.Sections)
                    HookSection(section);

            // Any section change, including a move, rebuilds the grid list and requests a
            // recalculation.
            StructureChanged();
        }

        /// <summary>
        /// Shared by the row collections of all sections; it only adjusts row subscriptions and
        /// then treats the change as structural.
        /// </summary>
        private void Rows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (EstimateRowModel row in e.OldItems)
                    row.PropertyChanged -= Row_PropertyChanged;
            if (e.NewItems != null)
                foreach (EstimateRowModel row in e.NewItems)
                {
                    row.PropertyChanged -= Row_PropertyChanged;
                    row.PropertyChanged += Row_PropertyChanged;
                }

            StructureChanged();
        }

        private void Section_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A section rename only marks the result stale and does not schedule a calculation on
            // its own; the new name is picked up by the next run triggered by something else.
            if (e.PropertyName == "Name")
                _isDirty = true;
        }

        private void Row_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Пояснението не влиза в пресмятането.
            if (e.PropertyName == "Note")
                return;

            // Промяната в кода на реда променя допълването - кешираният контекст вече не важи.
            if (e.PropertyName == "Code")
                _completionContext = null;

            // The edited row's item is marked pending until the next result reaches it through
            // Apply.
            EstimateItem item;
            EstimateRowModel row = sender as EstimateRowModel;
            if (row != null && _rowItems.TryGetValue(row, out item))
                item.MarkPending();

            Invalidate();
        }

        /// <summary>
        /// Any change of sections or rows invalidates completion, rebuilds the visible list,
        /// refreshes summary and commands, and schedules a recalculation, in that order.
        /// </summary>
        private void StructureChanged()
        {
            _completionContext = null;
            RebuildItems();
            RaiseSummary();
            RaiseCommands();
            Invalidate();
        }

        // --------------------------------------------------------------------
        // Строенето на видимия списък
        // --------------------------------------------------------------------

        /// <summary>Една EstimateItem за раздел/ред; държат се между преизчисленията - редактираният грид не се пресъздава.</summary>
        private EstimateItem SectionItem(EstimateSectionModel section)
        {
            // Returns the cached item for the section or creates and caches one; RebuildItems
            // removes entries whose section is no longer in the estimate.
            EstimateItem item;
            if (!_sectionItems.TryGetValue(section, out item))
            {
                item = EstimateItem.ForSection(section);
                _sectionItems.Add(section, item);
            }
            return item;
        }

        /// <summary>
        /// A newly created row item immediately receives whatever the current result holds for its
        /// row, so the grid does not show it blank until the next run finishes.
        /// </summary>
        private EstimateItem RowItem(EstimateSectionModel section, EstimateRowModel row)
        {
            EstimateItem item;
            if (!_rowItems.TryGetValue(row, out item))
            {
                item = EstimateItem.ForRow(section, row);
                _rowItems.Add(row, item);
                if (_result != null)
                    item.Apply(_result.Find(row));
            }
            return item;
        }

        /// <summary>
        /// The factory runs only on a cache miss; on a hit the existing item is returned and the
        /// caller updates it.
        /// </summary>
        private EstimateItem DerivedItem(string key, Func<EstimateItem> create)
        {
            EstimateItem item;
            if (!_derivedItems.TryGetValue(key, out item))
            {
                item = create();
                _derivedItems.Add(key, item);
            }
            return item;
        }

        /// <summary>
        /// The first section seen gets key 1, the next gets 2, and so on; a section keeps its key
        /// even if it is moved.
        /// </summary>
        private int SectionKey(EstimateSectionModel section)
        {
            int key;
            if (!_sectionKeys.TryGetValue(section, out key))
            {
                key = ++_nextSectionKey;
                _sectionKeys.Add(section, key);
            }
            return key;
        }

        /// <summary>
        /// Подрежда елементите по целевия списък, без да пипа тези, които остават на място -
        /// гридът не се пресъздава.
        /// </summary>
        private static void Sync(ObservableCollection<EstimateItem> items, List<EstimateItem> target)
        {
            // Three passes: remove items not in the target, then walk the target moving or
            // inserting each item into place, then trim any surplus. For example, items [A,B,C]
            // and target [C,A]: B is removed giving [A,C]; at position 0 C is found at index 1 and
            // moved to give [C,A]; position 1 already holds A.
            HashSet<EstimateItem> keep = new HashSet<EstimateItem>(target);
            for (int i = items.Count - 1; i >= 0; i--)
                if (!keep.Contains(items[i]))
                    items.RemoveAt(i);

            for (int i = 0; i < target.Count; i++)
            {
                // Items already in the right position are skipped, so rows that did not move raise
                // no collection events.
                if (i < items.Count && items[i] == target[i])
                    continue;

                // Move keeps an existing instance instead of removing and re-adding it, which
                // preserves its state in the grid.
                int current = items.IndexOf(target[i]);
                if (current >= 0)
                    items.Move(current, i);
                else
                    items.Insert(i, target[i]);
            }

            while (items.Count > target.Count)
                items.RemoveAt(items.Count - 1);
        }

        /// <summary>
        /// Builds the target order: for each section, its header item, then each row followed by
        /// the row's child items, then one total item per unit from the section result. Cache
        /// entries no longer used are then dropped, and the visible collection is synced to the
        /// target.
        /// </summary>
        private void RebuildItems()
        {
            List<EstimateItem> target = new List<EstimateItem>();
            HashSet<string> usedDerived = new HashSet<string>(StringComparer.Ordinal);

            if (_estimate != null)
                foreach (EstimateSectionModel section in _estimate.Sections)
                {
                    EstimateSectionModel currentSection = section;
                    target.Add(SectionItem(section));

                    foreach (EstimateRowModel row in section.Rows)
                    {
                        EstimateRowModel currentRow = row;
                        EstimateItem rowItem = RowItem(section, row);
                        EstimateRowResult result = rowItem.Result;
                        target.Add(rowItem);

                        // A row expands into child items only when its result is grouped and has
                        // no error; an erroneous group shows as a single row.
                        if (result == null || !result.IsGrouped || result.HasError)
                            continue;

                        // Когато в реда има наречени смятания, редът се разгъва в тях.
                        for (int i = 0; i < result.Children.Count; i++)
                        {
                            // The key combines the row Id in N format with the child's index. For
                            // example, the third child of a row gets index 2 and keeps the same
                            // item as long as the row stays grouped with at least three children.
                            string key = "р:" + row.Id.ToString("N") + ":" + i.ToString(CultureInfo.InvariantCulture);
                            EstimateItem child = DerivedItem(key, delegate() { return EstimateItem.ForChild(currentSection, currentRow); });
                            // Results are compared by reference, so a child is re-applied only
                            // when a new result object has arrived.
                            if (child.Result != result.Children[i])
                                child.Apply(result.Children[i]);
                            usedDerived.Add(key);
                            target.Add(child);
                        }
                    }

                    // Without a result, or before one has been applied, sections show no total
                    // lines.
                    EstimateSectionResult sectionResult = _result == null
                        ? null
                        : _result.Sections.FirstOrDefault(delegate(EstimateSectionResult x) { return x.Section == section; });
                    if (sectionResult != null)
                        foreach (EstimateUnitTotal total in sectionResult.Totals)
                        {
                            // One total item per unit per section; for example, a total in unit
                            // "м" in the section whose key is 1 gets the key "о:1:м", so totals of
                            // different sections stay distinct.
                            string key = "о:" + SectionKey(section).ToString(CultureInfo.InvariantCulture) + ":" + total.Unit;
                            EstimateItem item = DerivedItem(key, delegate() { return EstimateItem.ForTotal(currentSection); });
                            // Totals are re-applied every time, unlike children, which are
                            // compared first.
                            item.ApplyTotal(total);
                            usedDerived.Add(key);
                            target.Add(item);
                        }
                }

            // Махнатите от модела се отпускат.
            foreach (KeyValuePair<EstimateRowModel, EstimateItem> pair in _rowItems.Where(delegate(KeyValuePair<EstimateRowModel, EstimateItem> x) { return !target.Contains(x.Value); }).ToList())
            {
                // Row and section items are detached before being released; derived items are only
                // removed from their cache.
                pair.Value.Detach();
                _rowItems.Remove(pair.Key);
            }
            foreach (KeyValuePair<EstimateSectionModel, EstimateItem> pair in _sectionItems.Where(delegate(KeyValuePair<EstimateSectionModel, EstimateItem> x) { return !target.Contains(x.Value); }).ToList())
            {
                pair.Value.Detach();
                _sectionItems.Remove(pair.Key);
            }
            foreach (string key in _derivedItems.Keys.Where(delegate(string x) { return !usedDerived.Contains(x); }).ToList())
                _derivedItems.Remove(key);

            Sync(_items, target);

            // When the selected item disappeared, for example a child row of a row that now has an
            // error, the selection falls back to the item of the same model row, or to nothing if
            // that row is gone too.
            if (_selectedItem != null && !_items.Contains(_selectedItem))
            {
                EstimateItem row = _selectedItem.Row == null
                    ? null
                    : _items.FirstOrDefault(delegate(EstimateItem x) { return x.IsRow && x.Row == _selectedItem.Row; });
                _selectedItem = row;
                RaisePropertyChanged("SelectedItem");
            }

            RaisePropertyChanged("IsEmpty");
        }

        private void RebuildChecks()
        {
            // The check list is rebuilt from scratch on every call; checks have no cached items.
            _checks.Clear();
            if (_result != null)
                foreach (EstimateCheck check in _result.Checks)
                    _checks.Add(new EstimateCheckItem(check));

            RaisePropertyChanged("ErrorCount");
            RaisePropertyChanged("WarningCount");
            RaisePropertyChanged("HasErrors");
            RaisePropertyChanged("HasChecks");
            RaisePropertyChanged("ChecksText");
        }

        /// <summary>
        /// SummaryText and IsEmpty depend only on the model structure, not on the result.
        /// </summary>
        private void RaiseSummary()
        {
            RaisePropertyChanged("SummaryText");
            RaisePropertyChanged("IsEmpty");
        }

        private void RaiseCommands()
        {
            AddRowCommand.RaiseCanExecuteChanged();
            AddSectionCommand.RaiseCanExecuteChanged();
            DeleteCommand.RaiseCanExecuteChanged();
            DuplicateCommand.RaiseCanExecuteChanged();
            MoveUpCommand.RaiseCanExecuteChanged();
            MoveDownCommand.RaiseCanExecuteChanged();
            ShowOnDrawingCommand.RaiseCanExecuteChanged();
            LoadTemplateCommand.RaiseCanExecuteChanged();
            AppendTemplateCommand.RaiseCanExecuteChanged();
            LoadSampleCommand.RaiseCanExecuteChanged();
            SaveTemplateCommand.RaiseCanExecuteChanged();
            ExportExcelCommand.RaiseCanExecuteChanged();
            TransferCommand.RaiseCanExecuteChanged();
        }

        // --------------------------------------------------------------------
        // Пресмятането
        // --------------------------------------------------------------------

        /// <summary>Текущият резултат е остарял - след пускането срещу актуалния документ.</summary>
        public void Invalidate()
        {
            // Marks the result stale even while inactive, so the IsActive setter can catch up
            // later.
            _isDirty = true;

            if (_isActive)
                ScheduleCalculation();
        }

        /// <summary>Следващото тиктане тръгва 250 ms след последното.</summary>
        private void ScheduleCalculation()
        {
            // Stopping before starting resets the interval, so the tick fires 250 ms after the
            // most recent call rather than the first.
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>Изчислението тече във фонов поток; резултатът се прилага в нишката на интерфейса.</summary>
        private void StartCalculation()
        {
            // Without an estimate, _isDirty stays as it is and nothing is started.
            if (_estimate == null)
                return;

            // Cleared before the run starts, so an edit arriving while it runs sets the flag again
            // and schedules another pass.
            _isDirty = false;

            // The previous run is only asked to stop; its continuation is also ignored because of
            // the version check below.
            if (_calculation != null)
                _calculation.Cancel();

            CancellationTokenSource source = new CancellationTokenSource();
            int version = ++_version;
            _calculation = source;

            // The calculator is constructed on the UI thread from the live document and estimate,
            // and only Calculate runs on the worker.
            QuantityEstimateCalculator calculator;
            try
            {
                calculator = new QuantityEstimateCalculator(_owner.Model.Document, _estimate);
            }
            catch (Exception error)
            {
                // A failure here is reported and the run is abandoned; the version has already
                // advanced, so any earlier run's result is discarded too.
                ErrorTrace.Report(error, "Количествена сметка");
                return;
            }

            IsCalculating = true;
            // CancellationToken.None is passed to StartNew, so the delegate always runs and the
            // continuation always sees a result or a fault; cancellation reaches Calculate only
            // through source.Token and comes back as WasCancelled.
            Task.Factory.StartNew(
                    delegate() { return calculator.Calculate(source.Token); },
                    CancellationToken.None,
                    TaskCreationOptions.None,
                    TaskScheduler.Default)
                .ContinueWith(delegate(Task<EstimateResult> task)
                {
                    // По-новото пускане е заело мястото и този резултат е остарял.
                    if (version != _version)
                        return;

                    // Cleared only by the newest run, so an overlapped older run cannot hide the
                    // busy state while a newer one is still going.
                    IsCalculating = false;

                    if (task.IsFaulted)
                    {
                        ErrorTrace.Report(task.Exception, "Количествена сметка");
                        return;
                    }

                    // A cancelled run leaves the previous result and the grid as they were.
                    if (!task.Result.WasCancelled)
                        Apply(task.Result);
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Called on the UI thread only. Every cached row item receives its new row result first,
        /// then RebuildItems uses those results to create or update child and total items.
        /// </summary>
        private void Apply(EstimateResult result)
        {
            _result = result;

            foreach (KeyValuePair<EstimateRowModel, EstimateItem> pair in _rowItems)
                pair.Value.Apply(result.Find(pair.Key));

            RebuildItems();
            RebuildChecks();
            ShowOnDrawingCommand.RaiseCanExecuteChanged();
        }

        /// <summary>Резултатът по вече пуснатото, а ако е остарял или има чакащо - нов синхронен проход.</summary>
        private EstimateResult CalculateNow()
        {
            // Reuses the stored result only when it is current and no background run is pending;
            // otherwise it calculates synchronously on the calling thread.
            if (_result != null && !_isDirty && !_isCalculating)
                return _result;

            EstimateResult result = new QuantityEstimateCalculator(_owner.Model.Document, _estimate).Calculate();
            // Bumping the version makes any background run still in progress discard its result
            // when it finishes, so it cannot overwrite this fresher one.
            _version++;
            IsCalculating = false;
            _isDirty = false;
            Apply(result);
            return result;
        }

        // --------------------------------------------------------------------
        // Чертежът и спирките
        // --------------------------------------------------------------------

        /// <summary>Маркировките на избрания ред се селектират на чертежа; при нужда се минава на тяхната страница.</summary>
        private void SelectMarkupsOfItem(EstimateItem item)
        {
            // Only rows and child rows carry markups to select; sections and totals are ignored.
            if (_isApplyingSelection || item == null || !item.IsRow && !item.IsChild)
                return;

            IList<MarkupModel> markups = item.Markups;
            if (markups.Count == 0)
                return;

            _isApplyingSelection = true;
            try
            {
                // The first markup becomes the primary selection and decides the page when none of
                // them is on the current one. For example, markups on pages 3 and 5 while page 5
                // is shown cause no navigation, but while page 1 is shown the view moves to page
                // 3.
                _owner.SetSelectedMarkups(markups, markups[0]);
                if (!markups.Any(delegate(MarkupModel x) { return x.PageNumber == _owner.Model.CurrentPageNumber; }))
                    _owner.NavigateToPage(markups[0].PageNumber);
            }
            finally
            {
                _isApplyingSelection = false;
            }
        }

        private void ShowSelectedOnDrawing()
        {
            // Besides selecting, this raises ShowMarkupRequested for the first markup so the view
            // can bring it into sight.
            if (_selectedItem == null || _selectedItem.Markups.Count == 0)
                return;

            SelectMarkupsOfItem(_selectedItem);
            RaiseShowMarkup(_selectedItem.Markups[0]);
        }

        /// <summary>
        /// Shows a single contributing markup: it is selected, its page is opened if needed, and
        /// the view is asked to show it.
        /// </summary>
        public void ShowContribution(EstimateContributionItem contribution)
        {
            if (contribution == null || contribution.Markup == null)
                return;

            _owner.SelectMarkup(contribution.Markup);
            if (contribution.Markup.PageNumber != _owner.Model.CurrentPageNumber)
                _owner.NavigateToPage(contribution.Markup.PageNumber);
            RaiseShowMarkup(contribution.Markup);
        }

        /// <summary>Спирка към грешката или предупреждението: показва реда и маркировката, която е виновна.</summary>
        public void GoToCheck(EstimateCheckItem check)
        {
            if (check == null)
                return;

            EstimateItem item;
            // Setting SelectedItem also runs SelectMarkupsOfItem for the row, so the row's markups
            // are selected first and then replaced by the check's own markups below.
            if (check.Check.Row != null && _rowItems.TryGetValue(check.Check.Row, out item))
                SelectedItem = item;

            if (check.Check.Markups.Count > 0)
            {
                List<MarkupModel> markups = check.Check.Markups;
                _owner.SetSelectedMarkups(markups, markups[0]);
                if (!markups.Any(delegate(MarkupModel x) { return x.PageNumber == _owner.Model.CurrentPageNumber; }))
                    _owner.NavigateToPage(markups[0].PageNumber);
                RaiseShowMarkup(markups[0]);
            }
        }

        private void RaiseShowMarkup(MarkupModel markup)
        {
            EventHandler<MarkupEventArgs> handler = ShowMarkupRequested;
            // Nothing is raised for a null markup or when no handler is attached.
            if (handler != null && markup != null)
                handler(this, new MarkupEventArgs(markup));
        }

        // --------------------------------------------------------------------
        // Команди над сметката
        // --------------------------------------------------------------------

        private void AddRow()
        {
            if (_estimate == null)
                return;

            EstimateItem current = _selectedItem;
            // When a row or child row is selected, the new row is inserted relative to that row;
            // otherwise only the selected item's section, or null when nothing is selected, is
            // passed.
            EstimateRowModel row = current != null && (current.IsRow || current.IsChild)
                ? EstimateEditing.InsertRow(_estimate, current.Section, current.Row)
                : EstimateEditing.InsertRow(_estimate, current == null ? null : current.Section, null);

            // Select finds the new row only if the row collection event has already rebuilt the
            // items; otherwise it does nothing.
            Select(row, "Name");
        }

        private void AddSection()
        {
            if (_estimate == null)
                return;

            EstimateSectionModel section = EstimateEditing.InsertSection(_estimate, _selectedItem == null ? null : _selectedItem.Section);

            EstimateItem item;
            // The new section is selected and put into name editing only if the collection event
            // has already created its item.
            if (_sectionItems.TryGetValue(section, out item))
            {
                SelectedItem = item;
                RaiseEdit(item, "Name");
            }
        }

        /// <summary>Трие селекцията: ред или раздел с редовете си.</summary>
        private void DeleteSelected()
        {
            EstimateItem item = _selectedItem;
            if (item == null || _estimate == null)
                return;

            if (item.IsSection)
            {
                // Confirmation is asked only when the section still has rows; an empty section is
                // removed at once.
                int count = item.Section.Rows.Count;
                if (count > 0)
                {
                    bool confirmed = _owner.Dialogs.Confirm(string.Format(CultureInfo.CurrentCulture,
                        "Разделът „{0}“ има {1} {2}. Да се изтрие ли заедно с тях?",
                        item.Section.Name, count, count == 1 ? "ред" : "реда"),
                        "Количествена сметка");
                    if (!confirmed)
                        return;
                }

                // The index is captured before removal so the neighbour can be selected. For
                // example, deleting the last of sections [A,B,C] (index 2) leaves two, and
                // Math.Min(2, 1) selects B.
                int index = _estimate.Sections.IndexOf(item.Section);
                EstimateEditing.RemoveSection(_estimate, item.Section);

                if (_estimate.Sections.Count > 0)
                    SelectSection(_estimate.Sections[Math.Min(index, _estimate.Sections.Count - 1)]);
                return;
            }

            // Child rows and totals cannot be deleted, only their model row.
            if (!item.IsRow)
                return;

            EstimateSectionModel section = item.Section;
            int rowIndex = section.Rows.IndexOf(item.Row);

            EstimateEditing.RemoveRows(_estimate, new[] { item.Row });

            // The row now at the same position is selected, or the new last row when the deleted
            // one was last; an emptied section gets the selection itself.
            if (section.Rows.Count > 0)
                Select(section.Rows[Math.Min(rowIndex, section.Rows.Count - 1)], null);
            else
                SelectSection(section);
        }

        /// <summary>Копие под селекцията.</summary>
        private void DuplicateSelected()
        {
            if (_selectedItem == null || !_selectedItem.IsRow)
                return;

            EstimateRowModel copy = EstimateEditing.DuplicateRow(_estimate, _selectedItem.Row);
            // The copy opens for editing in the Code column.
            if (copy != null)
                Select(copy, "Code");
        }

        /// <summary>Размяна със съседа.</summary>
        private void MoveSelected(int direction)
        {
            // The direction is -1 for up and 1 for down.
            EstimateItem item = _selectedItem;
            if (item == null)
                return;

            if (item.IsRow)
                EstimateEditing.MoveRow(_estimate, item.Row, direction);
            else if (item.IsSection)
                EstimateEditing.MoveSection(_estimate, item.Section, direction);

            // Assigning null first makes the second assignment a real change, so the notification,
            // the command refresh and the markup selection run again after the move.
            SelectedItem = null;
            SelectedItem = item;
        }

        /// <summary>Селекция по модел; при column се навежда върху клетката и влиза в редактиране.</summary>
        private void Select(EstimateRowModel row, string column)
        {
            EstimateItem item;
            if (row == null || !_rowItems.TryGetValue(row, out item))
                return;

            SelectedItem = item;
            // Without a column the row is only selected; with one, the view is also asked to start
            // editing that cell.
            if (column != null)
                RaiseEdit(item, column);
        }

        private void SelectSection(EstimateSectionModel section)
        {
            EstimateItem item;
            if (section != null && _sectionItems.TryGetValue(section, out item))
                SelectedItem = item;
        }

        private void RaiseEdit(EstimateItem item, string column)
        {
            EventHandler<EstimateEditEventArgs> handler = EditRequested;
            if (handler != null)
                handler(this, new EstimateEditEventArgs(item, column));
        }

        // --------------------------------------------------------------------
        // Шаблонните файлове
        // --------------------------------------------------------------------

        private const string TemplateFilter = "Шаблон на количествена сметка (*.txt)|*.txt|Скрипт на ПЕ Скрипт (*.pex)|*.pex|Всички файлове (*.*)|*.*";

        private void LoadTemplateFromFile(bool replace)
        {
            // The same method serves replace and append; only the dialog title and the replace
            // flag passed to ApplyTemplate differ.
            string path = _owner.Dialogs.AskOpenPath(replace ? "Зареди шаблон на количествена сметка" : "Добави разделите от шаблон", TemplateFilter);
            if (string.IsNullOrEmpty(path))
                return;

            string text;
            try
            {
                // Read as UTF-8; any failure, such as a missing or locked file, ends in an alert
                // with the path and message.
                text = File.ReadAllText(path, Encoding.UTF8);
            }
            catch (Exception error)
            {
                _owner.Dialogs.Alert(string.Format("Файлът не се отвори:\n{0}\n\n{1}", path, error.Message), "Шаблон");
                return;
            }

            List<ScriptDiagnostic> diagnostics = new List<ScriptDiagnostic>();
            // Parse returns the templates it could read and adds diagnostics to the list, so
            // errors and usable templates can both come back.
            List<EstimateTemplateInfo> templates = EstimateTemplateText.Parse(text, diagnostics);

            List<ScriptDiagnostic> errors = diagnostics.Where(delegate(ScriptDiagnostic x) { return x.Severity == DiagnosticSeverity.Error; }).ToList();
            // With nothing usable, the alert lists at most the first five errors, or says no
            // template was found when there are none.
            if (templates.Count == 0)
            {
                _owner.Dialogs.Alert(errors.Count > 0
                        ? "Във файла няма шаблон СМЕТКА … КРАЙ без грешки:\n\n" + string.Join("\n", errors.Take(5))
                        : "Във файла няма шаблон СМЕТКА „…“ … КРАЙ.",
                    "Шаблон");
                return;
            }

            // Редовете с грешки се пропускат - питаме, преди да заредим останалото.
            if (errors.Count > 0)
            {
                bool confirmed = _owner.Dialogs.Confirm(
                    "В шаблона има грешки - редовете с тях се пропускат:\n\n"
                        + string.Join("\n", errors.Take(5))
                        + (errors.Count > 5 ? "\n…" : string.Empty)
                        + "\n\nДа се зареди ли останалото?",
                    "Шаблон");
                if (!confirmed)
                    return;
            }

            // Only the first template of the file is applied, even if the file contains several.
            ApplyTemplate(templates[0], replace);
        }

        /// <summary>Вграденият пример.</summary>
        private void LoadSample()
        {
            // Does nothing when no built-in template exists.
            EstimateTemplateInfo template = EstimateTemplateText.BuiltInTemplates().FirstOrDefault();
            if (template != null)
                ApplyTemplate(template, true);
        }

        private void ApplyTemplate(EstimateTemplateInfo template, bool replace)
        {
            // Replacing asks for confirmation only when the estimate already has content;
            // appending never asks.
            if (replace && !_estimate.IsEmpty
                && !_owner.Dialogs.Confirm(string.Format("Сметката ще се замени с шаблона „{0}“. Продължавате ли?", template.Name), "Шаблон"))
                return;

            EstimateEditing.ApplyTemplate(_estimate, template.Estimate, replace);

            // The section selected is the first one when replacing, otherwise the one at Count
            // minus the template's section count. For example, 3 existing sections and a 2-section
            // template give 5 - 2 = 3, the fourth section.
            if (_estimate.Sections.Count > 0 && (replace || template.Estimate.Sections.Count > 0))
                SelectSection(_estimate.Sections[replace ? 0 : _estimate.Sections.Count - template.Estimate.Sections.Count]);
        }

        /// <summary>Записва текущата сметка като шаблон, който може да се зареди пак и другаде.</summary>
        private void SaveTemplate()
        {
            // The trimmed document title, or a default when it is blank, serves both as the
            // template name written into the file and as the suggested file name.
            string name = string.IsNullOrWhiteSpace(_owner.Model.Document.Title)
                ? "Количествена сметка"
                : _owner.Model.Document.Title.Trim();
            string path = _owner.Dialogs.AskExportPath("Запази като шаблон", "Шаблон на количествена сметка (*.txt)|*.txt", ".txt", name + " - шаблон");
            if (string.IsNullOrEmpty(path))
                return;

            try
            {
                // new UTF8Encoding(true) writes a byte order mark, and the file is read back with
                // UTF-8 by LoadTemplateFromFile.
                File.WriteAllText(path, EstimateTemplateText.Format(_estimate, name), new UTF8Encoding(true));
            }
            catch (Exception error)
            {
                _owner.Dialogs.Alert(string.Format("Шаблонът не се записа:\n{0}\n\n{1}", path, error.Message), "Шаблон");
            }
        }

        // --------------------------------------------------------------------
        // Изнасяне и предаване
        // --------------------------------------------------------------------

        private void ExportExcel()
        {
            if (_estimate == null || _estimate.IsEmpty)
                return;

            // The owner is prepared before calculating, so the result reflects whatever it
            // finalizes.
            _owner.PrepareForSaving();

            // Forces a current result synchronously, because exporting a pending or stale
            // background result would miss the latest edits.
            EstimateResult result = CalculateNow();
            if (result.ErrorCount > 0)
            {
                // Errors do not block the export, but the user must confirm it; rows with errors
                // are exported without a quantity.
                bool confirmed = _owner.Dialogs.Confirm(
                    string.Format(CultureInfo.CurrentCulture,
                        "Сметката има {0} - редовете с грешка излизат без количество. Да се изнесе ли все пак?",
                        result.ErrorCount == 1 ? "1 грешка" : result.ErrorCount.ToString(CultureInfo.CurrentCulture) + " грешки"),
                    "Количествена сметка");
                if (!confirmed)
                    return;
            }

            _owner.ExportEstimateExcel(result);
        }

        private void Transfer()
        {
            if (_estimate == null || _estimate.IsEmpty)
                return;

            _owner.PrepareForSaving();
            // Unlike the Excel export, the transfer proceeds without asking, even when the result
            // has errors.
            _owner.TransferEstimate(CalculateNow());
        }

        // --------------------------------------------------------------------
        // Контекст за допълване
        // --------------------------------------------------------------------

        private CompletionContext CreateCompletionContext()
        {
            CompletionContext context = new CompletionContext();
            QuantitiesDocumentModel document = _owner.Model.Document;

            // Markup and rebar fields are merged with duplicates removed by exact key, each paired
            // with its description.
            foreach (string field in QuantitiesScriptTables.MarkupFields.Concat(QuantitiesScriptTables.RebarFields))
            {
                if (!context.Fields.Any(delegate(KeyValuePair<string, string> x) { return x.Key == field; }))
                    context.Fields.Add(new KeyValuePair<string, string>(field, QuantitiesScriptTables.DescribeField(field)));
            }

            context.Tables.Add("МАРКИРОВКИ");
            context.Tables.Add("АРМИРОВКА");

            // Subjects are trimmed and grouped ignoring case, so " Стена" and "стена" count as one
            // entry; markups of undefined type or with a blank subject are skipped.
            foreach (IGrouping<string, MarkupModel> group in document.Markups
                .Where(delegate(MarkupModel x) { return x.Type != MarkupType.Calibration && !string.IsNullOrWhiteSpace(x.Subject); })
                .GroupBy(delegate(MarkupModel x) { return x.Subject.Trim(); }, StringComparer.CurrentCultureIgnoreCase))
            {
                context.Subjects.Add(new KeyValuePair<string, int>(group.Key, group.Count()));
            }

            foreach (CustomColumnModel column in document.CustomColumns.Where(delegate(CustomColumnModel x) { return !string.IsNullOrWhiteSpace(x.Header); }))
                context.Columns.Add(column.Header.Trim());

            // Row codes are offered with their row names, so formulas can refer to other rows;
            // this is why editing a code clears the cached context.
            if (_estimate != null)
                foreach (EstimateRowModel row in _estimate.Sections.SelectMany(delegate(EstimateSectionModel x) { return x.Rows; }).Where(delegate(EstimateRowModel x) { return !string.IsNullOrWhiteSpace(x.Code); }))
                {
                    context.RowCodes.Add(new KeyValuePair<string, string>(row.Code.Trim(), row.Name));
                }

            context.Keywords.AddRange(QueryCompletion.EstimateKeywords);
            return context;
        }

        /// <summary>
        /// Fixed unit list offered in the grid through the Units property.
        /// </summary>
        private static readonly string[] CommonUnits = new[] { "кв.м", "куб.м", "м", "м.л.", "бр", "кг", "т" };
    }
}
