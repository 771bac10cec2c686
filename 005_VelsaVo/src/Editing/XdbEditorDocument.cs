/*
 * An editable database: header texts, four surcharge percents, top-level position rows and one
 * catalog tree per resource kind, all observable. Every setter and collection change ends in
 * MarkChanged, which sets IsChanged and raises Changed unless a WithoutTracking scope is active.
 * The collection handlers attach added top-level items to this document and detach removed ones,
 * which lets nested nodes reach the document for tracking. Loading and saving go through the
 * mapper and writer. AcceptSaved records the written bytes and clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace VelsaVo.Editing
{
    /// <summary>Редактируема база: позиции с анализи, каталози и проценти за надбавки.</summary>
    public sealed class XdbEditorDocument : XdbObservable
    {
        private readonly ObservableCollection<XdbEditorRow> _rows = new ObservableCollection<XdbEditorRow>();
        private readonly ObservableCollection<XdbEditorCatalogEntry> _work = new ObservableCollection<XdbEditorCatalogEntry>();
        private readonly ObservableCollection<XdbEditorCatalogEntry> _materials = new ObservableCollection<XdbEditorCatalogEntry>();
        private readonly ObservableCollection<XdbEditorCatalogEntry> _mechanization = new ObservableCollection<XdbEditorCatalogEntry>();
        private readonly ObservableCollection<XdbEditorCatalogEntry> _services = new ObservableCollection<XdbEditorCatalogEntry>();
        private double _percentWork;
        private double _percentMaterials;
        private double _percentMechanization;
        private double _percentServices;
        private bool _isChanged;
        /// <summary>
        /// While true, MarkChanged does nothing. Any WithoutTracking scope sets it, not only
        /// loading.
        /// </summary>
        private bool _isLoading;
        private string _name = string.Empty;
        private string _code = string.Empty;
        private string _description = string.Empty;
        private string _author = string.Empty;
        private string _revision = string.Empty;
        private string _notes = string.Empty;

        /// <summary>
        /// One catalog handler serves all four catalogs and tells them apart by the sender.
        /// </summary>
        public XdbEditorDocument()
        {
            _rows.CollectionChanged += OnRowsChanged;
            _work.CollectionChanged += OnCatalogChanged;
            _materials.CollectionChanged += OnCatalogChanged;
            _mechanization.CollectionChanged += OnCatalogChanged;
            _services.CollectionChanged += OnCatalogChanged;
        }

        public event EventHandler Changed;

        /// <summary>
        /// Title is built from name, code and description, so changing any of the three raises
        /// Title.
        /// </summary>
        public string Name { get { return _name; } set { if (Set(ref _name, value ?? string.Empty)) { Raise("Title"); MarkChanged(); } } }
        public string Code { get { return _code; } set { if (Set(ref _code, value ?? string.Empty)) { Raise("Title"); MarkChanged(); } } }
        public string Description { get { return _description; } set { if (Set(ref _description, value ?? string.Empty)) { Raise("Title"); MarkChanged(); } } }
        public string Author { get { return _author; } set { if (Set(ref _author, value ?? string.Empty)) { MarkChanged(); } } }
        public string Revision { get { return _revision; } set { if (Set(ref _revision, value ?? string.Empty)) { MarkChanged(); } } }
        public string Notes { get { return _notes; } set { if (Set(ref _notes, value ?? string.Empty)) { MarkChanged(); } } }

        public string Title
        {
            // Empty parts leave doubled inner spaces: name "A", an empty code and description "C"
            // give "A  C".
            get { return string.Format("{0} {1} {2}", _name.Trim(), _code.Trim(), _description.Trim()).Trim(); }
        }

        /// <summary>
        /// Negative values and NaN are rejected. A real change recalculates every row's totals and
        /// then marks the document once.
        /// </summary>
        public double PercentWork { get { return _percentWork; } set { if (value >= 0 && Set(ref _percentWork, value)) { OnPercentsChanged(); } } }
        public double PercentMaterials { get { return _percentMaterials; } set { if (value >= 0 && Set(ref _percentMaterials, value)) { OnPercentsChanged(); } } }
        public double PercentMechanization { get { return _percentMechanization; } set { if (value >= 0 && Set(ref _percentMechanization, value)) { OnPercentsChanged(); } } }
        public double PercentServices { get { return _percentServices; } set { if (value >= 0 && Set(ref _percentServices, value)) { OnPercentsChanged(); } } }

        public XdbPercents GetPercents()
        {
            return new XdbPercents(_percentWork, _percentMaterials, _percentMechanization, _percentServices);
        }

        public ObservableCollection<XdbEditorRow> Rows { get { return _rows; } }
        public ObservableCollection<XdbEditorCatalogEntry> Work { get { return _work; } }
        public ObservableCollection<XdbEditorCatalogEntry> Materials { get { return _materials; } }
        public ObservableCollection<XdbEditorCatalogEntry> Mechanization { get { return _mechanization; } }
        public ObservableCollection<XdbEditorCatalogEntry> Services { get { return _services; } }

        /// <summary>
        /// An unknown kind gives null, and AllEntries then yields nothing.
        /// </summary>
        public ObservableCollection<XdbEditorCatalogEntry> CatalogFor(XdbResourceKind kind)
        {
            switch (kind)
            {
                case XdbResourceKind.Work:
                    return _work;
                case XdbResourceKind.Material:
                    return _materials;
                case XdbResourceKind.Mechanization:
                    return _mechanization;
                case XdbResourceKind.Service:
                    return _services;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Pre-order over all top-level rows, branch rows included. Callers such as the comparer
        /// skip the branches themselves.
        /// </summary>
        public IEnumerable<XdbEditorRow> AllRows()
        {
            foreach (XdbEditorRow row in _rows)
            {
                foreach (XdbEditorRow node in row.SelfAndDescendants())
                {
                    yield return node;
                }
            }
        }

        public IEnumerable<XdbEditorCatalogEntry> AllEntries(XdbResourceKind kind)
        {
            ObservableCollection<XdbEditorCatalogEntry> catalog = CatalogFor(kind);
            if (catalog == null)
            {
                yield break;
            }
            foreach (XdbEditorCatalogEntry entry in catalog)
            {
                foreach (XdbEditorCatalogEntry node in entry.SelfAndDescendants())
                {
                    yield return node;
                }
            }
        }

        /// <summary>
        /// Includes resources held by branch rows as well.
        /// </summary>
        public IEnumerable<XdbEditorResource> AllResources()
        {
            foreach (XdbEditorRow row in AllRows())
            {
                foreach (XdbEditorResource resource in row.Resources)
                {
                    yield return resource;
                }
            }
        }

        public byte[] OriginalContent { get; internal set; }

        public byte[] LastSavedContent { get; internal set; }

        /// <summary>
        /// Set raises the property notification only when the value really changes. Callers may
        /// also clear the flag directly.
        /// </summary>
        public bool IsChanged { get { return _isChanged; } set { Set(ref _isChanged, value); } }

        public void MarkChanged()
        {
            if (_isLoading)
            {
                return;
            }
            IsChanged = true;
            // Copying the handler to a local keeps an unsubscribe between the check and the call
            // from leaving a null.
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Изпълнява група промени и отбелязва документа като променен веднъж.</summary>
        public void Batch(Action action)
        {
            // The document is marked once even if the action changed nothing. If the action
            // throws, the exception propagates and MarkChanged is skipped.
            WithoutTracking(action);
            MarkChanged();
        }

        internal void WithoutTracking(Action action)
        {
            // The previous value is restored rather than cleared, so the end of an inner scope
            // leaves an outer scope still suppressing.
            bool wasLoading = _isLoading;
            _isLoading = true;
            try
            {
                action();
            }
            finally
            {
                _isLoading = wasLoading;
            }
        }

        public static XdbEditorDocument Load(byte[] content)
        {
            return XdbEditorMapper.Load(content);
        }

        /// <summary>
        /// Serialising does not clear IsChanged. The caller calls AcceptSaved once the bytes are
        /// stored.
        /// </summary>
        public byte[] ToBytes()
        {
            return XdbWriter.Write(XdbEditorMapper.Save(this));
        }

        public void AcceptSaved(byte[] savedContent)
        {
            LastSavedContent = savedContent;
            IsChanged = false;
        }

        public static XdbEditorDocument CreateNew(string name, string code, string description, string author, string revision)
        {
            XdbEditorDocument document = new XdbEditorDocument();
            // Setting the initial fields inside a tracking-free scope makes a new document start
            // with IsChanged false. Services stays at its default of 0, so its Set reports no
            // change.
            document.WithoutTracking(() =>
            {
                document.Name = name;
                document.Code = code;
                document.Description = description;
                document.Author = author;
                document.Revision = revision;
                document.PercentWork = 80;
                document.PercentMaterials = 10;
                document.PercentMechanization = 25;
                document.PercentServices = 0;
            });
            return document;
        }

        private void OnPercentsChanged()
        {
            foreach (XdbEditorRow row in AllRows())
            {
                // Row totals depend on the percents, so every row, nested ones included, is
                // refreshed.
                row.RefreshTotals();
            }
            MarkChanged();
        }

        private void OnRowsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A move only reorders rows, so no one needs to be attached again, but the document is
            // still marked.
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                MarkChanged();
                return;
            }
            if (e.OldItems != null)
            {
                foreach (XdbEditorRow row in e.OldItems)
                {
                    // Detaching a removed row stops its later edits from marking this document.
                    row.Attach(null, null);
                }
            }
            if (e.NewItems != null)
            {
                foreach (XdbEditorRow row in e.NewItems)
                {
                    row.Attach(this, null);
                }
            }
            // A reset carries no item lists, so the rows still in the collection are attached
            // again from the collection itself.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (XdbEditorRow row in _rows)
                {
                    row.Attach(this, null);
                }
            }
            MarkChanged();
        }

        private void OnCatalogChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                MarkChanged();
                return;
            }
            if (e.OldItems != null)
            {
                foreach (XdbEditorCatalogEntry entry in e.OldItems)
                {
                    entry.Attach(null, null);
                }
            }
            if (e.NewItems != null)
            {
                foreach (XdbEditorCatalogEntry entry in e.NewItems)
                {
                    entry.Attach(this, null);
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // The sender is the catalog that raised the reset, and its entries are attached
                // again as roots of this document.
                foreach (XdbEditorCatalogEntry entry in (ObservableCollection<XdbEditorCatalogEntry>)sender)
                {
                    entry.Attach(this, null);
                }
            }
            MarkChanged();
        }
    }
}
