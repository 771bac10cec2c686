/*
 * A catalog node of one resource kind, arranged as a tree through Children. Every setter stores
 * its value through Set, and on a real change it tells the owning document through MarkChanged.
 * Document and Parent are never set by callers: Attach assigns them when this node's children
 * collection or the document's catalog handler adds or removes nodes. Until it is attached, an
 * entry changes without marking any document. Clones and FromRow fill fields directly, so building
 * entries raises no notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace VelsaVo.Editing
{
    /// <summary>
    /// Позиция от каталога (труд, материал, механизация или услуга), показвана като
    /// дърво. Вложените позиции се преглеждат през <see cref="Children"/>.
    /// </summary>
    public sealed class XdbEditorCatalogEntry : XdbObservable
    {
        /// <summary>
        /// Created once and subscribed in the constructor, so every change to the children keeps
        /// their Parent and Document links current.
        /// </summary>
        private readonly ObservableCollection<XdbEditorCatalogEntry> _children = new ObservableCollection<XdbEditorCatalogEntry>();
        private XdbResourceKind _kind;
        private bool _isBranch;
        private string _code = string.Empty;
        private string _name = string.Empty;
        private string _grade = string.Empty;
        private string _unit = string.Empty;
        private string _dsr = string.Empty;
        private double _price;
        private bool _isExpanded = true;

        public XdbEditorCatalogEntry()
        {
            // -1 marks an entry that did not come from the loaded catalog. FromRow's initializer
            // runs after the constructor and overwrites it.
            SourceIndex = -1;
            _children.CollectionChanged += OnChildrenChanged;
        }

        public XdbEditorDocument Document { get; private set; }
        public XdbEditorCatalogEntry Parent { get; private set; }
        public ObservableCollection<XdbEditorCatalogEntry> Children { get { return _children; } }

        public bool IsExpanded { get { return _isExpanded; } set { Set(ref _isExpanded, value); } }

        /// <summary>Дълбочина в дървото: 1 за позиция от корена.</summary>
        public int Depth
        {
            get
            {
                // Walks up the parent chain: a root entry gives 1 and a grandchild gives 3.
                int depth = 1;
                for (XdbEditorCatalogEntry parent = Parent; parent != null; parent = parent.Parent)
                {
                    depth++;
                }
                return depth;
            }
        }

        /// <summary>Колекцията, в която живее този елемент: неговите братя.</summary>
        public ObservableCollection<XdbEditorCatalogEntry> Siblings
        {
            // Root entries live in the document's catalog for their kind, and a detached root
            // gives null. Changing Kind afterwards does not move the entry to another catalog.
            get { return Parent != null ? Parent.Children : (Document == null ? null : Document.CatalogFor(_kind)); }
        }

        /// <summary>Индекс в изходния каталог; за нова позиция е -1.</summary>
        public int SourceIndex { get; internal set; }

        /// <summary>
        /// FullName depends on the kind, so a kind change also raises FullName.
        /// </summary>
        public XdbResourceKind Kind { get { return _kind; } set { if (Set(ref _kind, value)) { Raise("FullName"); NotifyChanged(); } } }

        /// <summary>Група от позиции.</summary>
        public bool IsBranch { get { return _isBranch; } set { if (Set(ref _isBranch, value)) { NotifyChanged(); } } }

        /// <summary>
        /// Null is stored as an empty string, so the string properties are never null.
        /// </summary>
        public string Code { get { return _code; } set { if (Set(ref _code, value ?? string.Empty)) { NotifyChanged(); } } }
        public string Name { get { return _name; } set { if (Set(ref _name, value ?? string.Empty)) { Raise("FullName"); NotifyChanged(); } } }
        public string Grade { get { return _grade; } set { if (Set(ref _grade, value ?? string.Empty)) { Raise("FullName"); NotifyChanged(); } } }
        public string Unit { get { return _unit; } set { if (Set(ref _unit, value ?? string.Empty)) { NotifyChanged(); } } }
        public string Dsr { get { return _dsr; } set { if (Set(ref _dsr, value ?? string.Empty)) { NotifyChanged(); } } }

        public double Price
        {
            get { return _price; }
            set
            {
                // Negative values and NaN are ignored without notice, and the stored value is
                // rounded to 2 decimals. Set compares the rounded value, so with a price of 3.14,
                // setting 3.141 changes nothing and marks nothing.
                if (value >= 0 && Set(ref _price, Math.Round(value, 2)))
                {
                    NotifyChanged();
                }
            }
        }

        public string FullName
        {
            // Only labour entries combine name and grade, and the other kinds show the bare name.
            get { return _kind == XdbResourceKind.Work ? XdbNames.ComposeLabourName(_name, _grade) : _name; }
        }

        public void SetFullName(string fullName)
        {
            if (_kind != XdbResourceKind.Work)
            {
                Name = fullName;
                return;
            }
            string name;
            string grade;
            // The returned bool is not checked. Both out values are assigned in any case and
            // written to Name and Grade, each of which may mark the document.
            XdbNames.TrySplitLabourName(fullName, out name, out grade);
            Name = name;
            Grade = grade;
        }

        /// <summary>
        /// Pre-order and lazy through nested iterators. Changing a Children collection while
        /// enumerating throws from the collection's enumerator.
        /// </summary>
        public IEnumerable<XdbEditorCatalogEntry> SelfAndDescendants()
        {
            yield return this;
            foreach (XdbEditorCatalogEntry child in _children)
            {
                foreach (XdbEditorCatalogEntry node in child.SelfAndDescendants())
                {
                    yield return node;
                }
            }
        }

        public XdbEditorCatalogEntry CloneForSnapshot()
        {
            // Keeps SourceIndex, so the copy still refers to its place in the source catalog.
            // CloneAsNew leaves -1, so its copy counts as a new entry.
            return Clone(true);
        }

        public XdbEditorCatalogEntry CloneAsNew()
        {
            return Clone(false);
        }

        private XdbEditorCatalogEntry Clone(bool keepSource)
        {
            // The initializer writes fields directly and raises no events. The copy has no
            // Document, so adding children to it attaches them with a null document and marks
            // nothing.
            XdbEditorCatalogEntry copy = new XdbEditorCatalogEntry
            {
                _kind = _kind,
                _isBranch = _isBranch,
                _isExpanded = _isExpanded,
                _code = _code,
                _name = _name,
                _grade = _grade,
                _unit = _unit,
                _dsr = _dsr,
                _price = _price
            };
            if (keepSource)
            {
                copy.SourceIndex = SourceIndex;
            }
            foreach (XdbEditorCatalogEntry child in _children)
            {
                copy._children.Add(child.Clone(keepSource));
            }
            return copy;
        }

        /// <summary>
        /// Grade and the dsr attribute default to empty, and the price attribute depends on the
        /// kind. The price is rounded the same way as the Price setter. The result has no children
        /// and is not attached.
        /// </summary>
        internal static XdbEditorCatalogEntry FromRow(XdbRow row, XdbResourceKind kind, int index)
        {
            return new XdbEditorCatalogEntry
            {
                _kind = kind,
                _isBranch = row.IsBranch,
                _code = row.Code,
                _name = row.Name,
                _grade = row.GetOrEmpty("Степен"),
                _unit = row.Unit,
                _dsr = row.GetOrEmpty("дср"),
                _price = Math.Round(row.GetNumber(PriceAttribute(kind)), 2),
                SourceIndex = index
            };
        }

        internal static string PriceAttribute(XdbResourceKind kind)
        {
            return kind == XdbResourceKind.Work ? "Ставка" : "Цена";
        }

        /// <summary>
        /// Свързва позицията и цялото ѝ поддърво с документа и с родителя.
        /// </summary>
        internal void Attach(XdbEditorDocument document, XdbEditorCatalogEntry parent)
        {
            // Attaching recurses so the whole subtree shares the document. A child that is
            // detached with (null, null) keeps its own children's Parent links but clears their
            // Document.
            Parent = parent;
            Document = document;
            foreach (XdbEditorCatalogEntry child in _children)
            {
                child.Attach(document, this);
            }
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A move only reorders existing children, so no one needs to be attached again, but
            // the order change still marks the document.
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                NotifyChanged();
                return;
            }
            if (e.OldItems != null)
            {
                foreach (XdbEditorCatalogEntry child in e.OldItems)
                {
                    child.Attach(null, null);
                }
            }
            if (e.NewItems != null)
            {
                foreach (XdbEditorCatalogEntry child in e.NewItems)
                {
                    child.Attach(Document, this);
                }
            }
            // A reset carries no item lists, so the children now in the collection are attached
            // again from the collection itself.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (XdbEditorCatalogEntry child in _children)
                {
                    child.Attach(Document, this);
                }
            }
            NotifyChanged();
        }

        private void NotifyChanged()
        {
            // A detached entry has no document, so its changes are not tracked.
            if (Document != null)
            {
                Document.MarkChanged();
            }
        }
    }
}
