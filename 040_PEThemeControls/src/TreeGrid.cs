/*
 * Shows a hierarchy in a data grid by flattening the nodes reachable from RootItemsSource into one
 * observable list, which is the grid's fixed ItemsSource. The list holds only visible nodes, in
 * depth-first order, and each node's depth is kept in a side dictionary. Children and expanded
 * state are read by reflection through ChildrenPath and IsExpandedPath. When a node has no bool
 * property at IsExpandedPath, its state falls back to a per-node dictionary. Every visible node
 * and its observable child collection is subscribed. A change re-flattens only that node's block
 * of descendants, and a root change rebuilds or inserts. Changes larger than a threshold become a
 * single reset that keeps the selection and scroll offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PETheme.Controls
{
    /// <summary>
    /// Data grid that shows a hierarchy as a flat list of its visible rows, with an
    /// indented expand toggle in the hierarchy column.
    /// </summary>
    public class TreeGrid : PEDataGrid
    {
        /// <summary>
        /// When a change touches more than this many rows, the whole list is replaced with one
        /// Reset notification instead of per-row inserts and removes. For example, expanding a node
        /// that brings in 401 visible descendants causes a reset.
        /// </summary>
        private const int BulkThreshold = 400;

        /// <summary>
        /// Used only for nodes with no bool property at IsExpandedPath and no local state yet.
        /// Changing it clears the local state and rebuilds.
        /// </summary>
        public static readonly DependencyProperty IsExpandedByDefaultProperty = DependencyProperty.Register(
            "IsExpandedByDefault", typeof(bool), typeof(TreeGrid),
            new FrameworkPropertyMetadata(false, OnStructureSettingChanged));

        /// <summary>
        /// The hierarchy's top-level nodes. Data is supplied here, not through ItemsSource.
        /// </summary>
        public static readonly DependencyProperty RootItemsSourceProperty = DependencyProperty.Register(
            "RootItemsSource", typeof(IEnumerable), typeof(TreeGrid),
            new FrameworkPropertyMetadata(null, OnRootItemsSourceChanged));

        public static readonly DependencyProperty ChildrenPathProperty = DependencyProperty.Register(
            "ChildrenPath", typeof(string), typeof(TreeGrid),
            new FrameworkPropertyMetadata("Items", OnStructureSettingChanged));

        public static readonly DependencyProperty IsExpandedPathProperty = DependencyProperty.Register(
            "IsExpandedPath", typeof(string), typeof(TreeGrid),
            new FrameworkPropertyMetadata("IsExpanded", OnStructureSettingChanged));

        /// <summary>
        /// Changing it only refreshes the items view, because the flat list does not depend on
        /// which column shows the toggle.
        /// </summary>
        public static readonly DependencyProperty HierarchyColumnIndexProperty = DependencyProperty.Register(
            "HierarchyColumnIndex", typeof(int), typeof(TreeGrid),
            new FrameworkPropertyMetadata(0, OnHierarchyColumnIndexChanged));

        /// <summary>
        /// Width added per nesting level in front of the toggle. TreeCellPresenter multiplies it by
        /// the node's level, so at the default 16 a node at level 2 is indented 32.
        /// </summary>
        public static readonly DependencyProperty HierarchyIndentProperty = DependencyProperty.Register(
            "HierarchyIndent", typeof(double), typeof(TreeGrid),
            new FrameworkPropertyMetadata(16d));

        static TreeGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeGrid), new FrameworkPropertyMetadata(typeof(TreeGrid)));
        }

        /// <summary>
        /// The root collection currently subscribed to, kept so its handler can be removed on the
        /// next rebuild.
        /// </summary>
        private INotifyCollectionChanged _rootCollection;
        /// <summary>
        /// The visible rows in depth-first order. A node's descendants always follow it directly as
        /// one block of rows with a greater level.
        /// </summary>
        private readonly FlatCollection _flat = new FlatCollection();
        /// <summary>
        /// Depth of each visible node, with roots at 0. It is keyed by reference so that distinct
        /// nodes which compare equal still get separate rows.
        /// </summary>
        private readonly Dictionary<object, int> _levels = new Dictionary<object, int>(ReferenceComparer.Instance);
        /// <summary>
        /// Maps each subscribed child collection to the node that owns it, so a collection change
        /// can find which subtree to refresh.
        /// </summary>
        private readonly Dictionary<INotifyCollectionChanged, object> _childCollections = new Dictionary<INotifyCollectionChanged, object>(ReferenceComparer.Instance);
        /// <summary>
        /// Nodes whose PropertyChanged is subscribed. The set prevents subscribing to the same node
        /// twice.
        /// </summary>
        private readonly HashSet<INotifyPropertyChanged> _watched = new HashSet<INotifyPropertyChanged>(ReferenceComparer.Instance);
        /// <summary>
        /// Per-type caches of the reflected children and expanded properties. They are keyed by
        /// type only, so they are cleared whenever a path property changes.
        /// </summary>
        private readonly Dictionary<Type, PropertyInfo> _childrenProperties = new Dictionary<Type, PropertyInfo>();
        private readonly Dictionary<Type, PropertyInfo> _expandedProperties = new Dictionary<Type, PropertyInfo>();
        /// <summary>
        /// Expanded state for nodes that have no bool property at IsExpandedPath. It is cleared
        /// when the roots or any structure setting change.
        /// </summary>
        private readonly Dictionary<object, bool> _localExpanded = new Dictionary<object, bool>(ReferenceComparer.Instance);

        /// <summary>
        /// Raised with a node after its subtree has been re-flattened, so that cell presenters can
        /// redraw that node's toggle.
        /// </summary>
        internal event Action<object> NodeChanged;

        public TreeGrid()
        {
            SetResourceReference(StyleProperty, typeof(TreeGrid));
            // Assigned once. All later changes go through _flat, so the grid keeps the same
            // collection instance.
            ItemsSource = _flat;
        }

        public bool IsExpandedByDefault
        {
            get { return (bool)GetValue(IsExpandedByDefaultProperty); }
            set { SetValue(IsExpandedByDefaultProperty, value); }
        }

        public IEnumerable RootItemsSource
        {
            get { return (IEnumerable)GetValue(RootItemsSourceProperty); }
            set { SetValue(RootItemsSourceProperty, value); }
        }

        public string ChildrenPath
        {
            get { return (string)GetValue(ChildrenPathProperty); }
            set { SetValue(ChildrenPathProperty, value); }
        }

        public string IsExpandedPath
        {
            get { return (string)GetValue(IsExpandedPathProperty); }
            set { SetValue(IsExpandedPathProperty, value); }
        }

        public int HierarchyColumnIndex
        {
            get { return (int)GetValue(HierarchyColumnIndexProperty); }
            set { SetValue(HierarchyColumnIndexProperty, value); }
        }

        public double HierarchyIndent
        {
            get { return (double)GetValue(HierarchyIndentProperty); }
            set { SetValue(HierarchyIndentProperty, value); }
        }

        /// <summary>
        /// Caches a null result as well, so a type that lacks the property is not reflected on
        /// again. An empty name always yields null.
        /// </summary>
        private PropertyInfo FindProperty(Dictionary<Type, PropertyInfo> cache, Type type, string name)
        {
            PropertyInfo property;
            if (!cache.TryGetValue(type, out property))
            {
                property = string.IsNullOrEmpty(name) ? null : type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
                cache[type] = property;
            }
            return property;
        }

        /// <summary>
        /// Returns null when the node is null, when its type has no public property at
        /// ChildrenPath, or when that property's value is not enumerable.
        /// </summary>
        public IEnumerable GetChildren(object node)
        {
            if (node == null) return null;
            PropertyInfo property = FindProperty(_childrenProperties, node.GetType(), ChildrenPath);
            if (property == null) return null;
            return property.GetValue(node, null) as IEnumerable;
        }

        /// <summary>
        /// Uses Count when the children form an ICollection. Otherwise it starts an enumeration and
        /// stops at the first item.
        /// </summary>
        public bool HasChildren(object node)
        {
            IEnumerable children = GetChildren(node);
            if (children == null) return false;
            ICollection collection = children as ICollection;
            if (collection != null) return collection.Count > 0;
            foreach (object child in children)
                return true;
            return false;
        }

        /// <summary>
        /// A public bool property at IsExpandedPath takes priority. The type must be exactly bool,
        /// so a nullable bool property falls back to local state and then to IsExpandedByDefault.
        /// </summary>
        public bool GetIsExpanded(object node)
        {
            if (node == null) return false;
            PropertyInfo property = FindProperty(_expandedProperties, node.GetType(), IsExpandedPath);
            if (property == null || property.PropertyType != typeof(bool))
            {
                bool expanded;
                if (!_localExpanded.TryGetValue(node, out expanded))
                    return IsExpandedByDefault;
                return expanded;
            }
            return (bool)property.GetValue(node, null);
        }

        /// <summary>
        /// With a bool property, the value is written there. A node that implements
        /// INotifyPropertyChanged then refreshes through Node_PropertyChanged, and any other node
        /// is refreshed directly. If the property is read-only, nothing changes.
        /// </summary>
        public void SetIsExpanded(object node, bool value)
        {
            if (node == null) return;
            PropertyInfo property = FindProperty(_expandedProperties, node.GetType(), IsExpandedPath);
            if (property == null || property.PropertyType != typeof(bool))
            {
                _localExpanded[node] = value;
                OnNodeExpandedChanged(node);
                return;
            }
            if (property.CanWrite)
            {
                property.SetValue(node, value, null);
                if (!(node is INotifyPropertyChanged))
                    OnNodeExpandedChanged(node);
            }
        }

        /// <summary>
        /// Returns -1 for null or for a node that is not currently in the flat list.
        /// </summary>
        public int GetLevel(object node)
        {
            int level;
            if (node == null || !_levels.TryGetValue(node, out level))
                return -1;
            return level;
        }

        /// <summary>
        /// Because rows are in depth-first order, the nearest earlier row with a smaller level is
        /// the parent. For rows A(0), B(1), C(2), D(1), the search from D passes C and B and
        /// returns A. Roots return null.
        /// </summary>
        public object GetParent(object node)
        {
            int index = _flat.IndexOf(node);
            int level = GetLevel(node);
            for (int i = index - 1; i >= 0; i--)
            {
                if (GetLevel(_flat[i]) < level)
                    return _flat[i];
            }
            return null;
        }

        /// <summary>
        /// An ancestor that is not yet visible still has its state recorded, because RefreshSubtree
        /// ignores nodes absent from the flat list. Expanding an outer ancestor later flattens the
        /// inner ones in their expanded state.
        /// </summary>
        public void EnsureVisible(object node, IEnumerable<object> ancestors)
        {
            foreach (object ancestor in ancestors)
            {
                if (!GetIsExpanded(ancestor))
                    SetIsExpanded(ancestor, true);
            }
        }

        private static void OnRootItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeGrid grid = (TreeGrid)d;
            grid._localExpanded.Clear();
            grid.Rebuild();
        }

        /// <summary>
        /// The property caches are keyed by type only, so they must be dropped whenever a path
        /// changes, before rebuilding.
        /// </summary>
        private static void OnStructureSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeGrid grid = (TreeGrid)d;
            grid._childrenProperties.Clear();
            grid._expandedProperties.Clear();
            grid._localExpanded.Clear();
            grid.Rebuild();
        }

        private static void OnHierarchyColumnIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TreeGrid)d).Items.Refresh();
        }

        /// <summary>
        /// Compares by position in Columns, so reordering columns moves the toggle.
        /// </summary>
        public bool IsHierarchyColumn(DataGridColumn column)
        {
            return Columns.IndexOf(column) == HierarchyColumnIndex;
        }

        public void Rebuild()
        {
            // The rebuild runs inside a PerfTrace.Measure scope that is disposed when it finishes.
            using (PECore.PerfTrace.Measure("TreeGrid.Rebuild"))
            {
                RebuildCore();
            }
        }

        /// <summary>
        /// Drops every node and collection subscription first, then walks the roots depth-first
        /// again. Only nodes reached by this walk end up watched.
        /// </summary>
        private void RebuildCore()
        {
            UnwatchAll();
            if (_rootCollection != null)
            {
                _rootCollection.CollectionChanged -= Root_CollectionChanged;
                _rootCollection = null;
            }
            IEnumerable roots = RootItemsSource;
            List<object> visible = new List<object>();
            if (roots != null)
            {
                // A root sequence that is not observable is still shown, but additions to it are
                // not followed.
                _rootCollection = roots as INotifyCollectionChanged;
                if (_rootCollection != null)
                    _rootCollection.CollectionChanged += Root_CollectionChanged;
                foreach (object root in roots)
                    AddVisible(root, 0, visible);
            }
            // A rebuild is always applied as a single reset, whatever its size.
            ResetPreservingSelection(visible);
        }

        /// <summary>
        /// Pre-order recursion: the node is added, then its children only if it is expanded.
        /// Children of collapsed nodes are neither listed nor watched.
        /// </summary>
        private void AddVisible(object node, int level, List<object> list)
        {
            list.Add(node);
            _levels[node] = level;
            Watch(node);
            if (!GetIsExpanded(node)) return;
            IEnumerable children = GetChildren(node);
            if (children == null) return;
            foreach (object child in children)
                AddVisible(child, level + 1, list);
        }

        /// <summary>
        /// Subscribes to the node's property changes and to its children collection, at most once
        /// each. A collection shared by two nodes stays mapped to the first node that registered
        /// it.
        /// </summary>
        private void Watch(object node)
        {
            INotifyPropertyChanged notifier = node as INotifyPropertyChanged;
            if (notifier != null && _watched.Add(notifier))
                notifier.PropertyChanged += Node_PropertyChanged;
            INotifyCollectionChanged children = GetChildren(node) as INotifyCollectionChanged;
            if (children != null && !_childCollections.ContainsKey(children))
            {
                _childCollections[children] = node;
                children.CollectionChanged += Children_CollectionChanged;
            }
        }

        /// <summary>
        /// Reverses Watch and also forgets the node's level. The node drops out of GetLevel until
        /// it is watched and levelled again.
        /// </summary>
        private void Unwatch(object node)
        {
            INotifyPropertyChanged notifier = node as INotifyPropertyChanged;
            if (notifier != null && _watched.Remove(notifier))
                notifier.PropertyChanged -= Node_PropertyChanged;
            INotifyCollectionChanged children = GetChildren(node) as INotifyCollectionChanged;
            object owner;
            if (children == null || !_childCollections.TryGetValue(children, out owner) || owner != node)
            {
                foreach (KeyValuePair<INotifyCollectionChanged, object> entry in _childCollections)
                {
                    if (entry.Value == node) { children = entry.Key; break; }
                }
            }
            if (children != null && _childCollections.Remove(children))
                children.CollectionChanged -= Children_CollectionChanged;
            _levels.Remove(node);
        }

        private void UnwatchAll()
        {
            foreach (INotifyPropertyChanged notifier in _watched)
                notifier.PropertyChanged -= Node_PropertyChanged;
            foreach (INotifyCollectionChanged children in _childCollections.Keys)
                children.CollectionChanged -= Children_CollectionChanged;
            _watched.Clear();
            _childCollections.Clear();
            _levels.Clear();
        }

        /// <summary>
        /// Property names are compared with the current path settings. Events raised off the UI
        /// thread are posted to the dispatcher, because the flat list is bound to the grid.
        /// </summary>
        private void Node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => Node_PropertyChanged(sender, e)));
                return;
            }
            if (e.PropertyName == IsExpandedPath)
            {
                if (CheckAccess())
                {
                    OnNodeExpandedChanged(sender);
                    return;
                }
                Dispatcher.BeginInvoke(new Action(() => OnNodeExpandedChanged(sender)));
                return;
            }
            if (e.PropertyName == ChildrenPath)
            {
                if (CheckAccess())
                {
                    RefreshSubtree(sender);
                    return;
                }
                Dispatcher.BeginInvoke(new Action(() => RefreshSubtree(sender)));
            }
        }

        private void OnNodeExpandedChanged(object node)
        {
            RefreshSubtree(node);
        }

        /// <summary>
        /// Ignores collections that are no longer mapped. Any action on a child collection
        /// re-flattens the owner's whole subtree rather than applying the single change.
        /// </summary>
        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            object owner;
            if (!_childCollections.TryGetValue((INotifyCollectionChanged)sender, out owner))
                return;
            if (CheckAccess())
            {
                RefreshSubtree(owner);
                return;
            }
            Dispatcher.BeginInvoke(new Action(() => RefreshSubtree(owner)));
        }

        /// <summary>
        /// A single add at a known index is inserted in place. Any other root change causes a full
        /// rebuild. Changes from another thread always post a full Rebuild.
        /// </summary>
        private void Root_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(Rebuild));
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && e.NewItems.Count == 1 && e.NewStartingIndex >= 0)
            {
                object added = e.NewItems[0];
                List<object> visible = new List<object>();
                // The new root is flattened with its visible descendants before the insertion
                // point is found. Its level is already set, but it is not yet in the list.
                AddVisible(added, 0, visible);
                int index = FlatIndexOfRoot(e.NewStartingIndex);
                InsertRange(index, visible);
                return;
            }
            Rebuild();
        }

        /// <summary>
        /// Counts level-0 rows to find where a root index starts in the flat list. For rows R0, c,
        /// R1, R2, a root index of 1 gives flat index 2, and 3 gives Count, which appends at the
        /// end.
        /// </summary>
        private int FlatIndexOfRoot(int rootIndex)
        {
            int rootCount = -1;
            for (int i = 0; i < _flat.Count; i++)
            {
                if (GetLevel(_flat[i]) == 0)
                {
                    rootCount++;
                    if (rootCount == rootIndex)
                        return i;
                }
            }
            return _flat.Count;
        }

        private void RefreshSubtree(object node)
        {
            using (PECore.PerfTrace.Measure("TreeGrid.RefreshSubtree"))
            {
                RefreshSubtreeCore(node);
            }
        }

        /// <summary>
        /// The node's current descendants are the contiguous rows after it with a greater level.
        /// They are unwatched and then rebuilt from the node's current expanded state and children.
        /// Nodes not in the list are ignored.
        /// </summary>
        private void RefreshSubtreeCore(object node)
        {
            int index = _flat.IndexOf(node);
            if (index < 0) return;
            int level = GetLevel(node);
            int end = index + 1;
            while (end < _flat.Count && GetLevel(_flat[end]) > level)
                end++;

            List<object> removed = new List<object>();
            for (int i = index + 1; i < end; i++)
                removed.Add(_flat[i]);
            foreach (object item in removed)
                Unwatch(item);

            // Unwatch drops the node's own level, so the level is restored before re-watching.
            // Re-watching picks up a children collection that has been replaced through
            // ChildrenPath.
            Unwatch(node);
            _levels[node] = level;
            Watch(node);

            List<object> added = new List<object>();
            if (GetIsExpanded(node))
            {
                IEnumerable children = GetChildren(node);
                if (children != null)
                {
                    foreach (object child in children)
                        AddVisible(child, level + 1, added);
                }
            }
            // The old and new blocks start at the same index, because the node itself stays in
            // place.
            ReplaceRange(index + 1, removed.Count, added);

            // Copied to a local so that a handler removed during the call cannot cause a null
            // invoke.
            Action<object> handler = NodeChanged;
            if (handler != null)
                handler(node);
        }

        /// <summary>
        /// Small inserts go one row at a time so the grid keeps its row containers. Larger ones
        /// rebuild a copy and reset.
        /// </summary>
        private void InsertRange(int index, List<object> items)
        {
            if (items.Count > BulkThreshold)
            {
                List<object> all = new List<object>(_flat);
                all.InsertRange(index, items);
                ResetPreservingSelection(all);
                return;
            }
            for (int i = 0; i < items.Count; i++)
                _flat.Insert(index + i, items[i]);
        }

        /// <summary>
        /// Keeps the leading rows that are the same references in old and new, and removes the rest
        /// from the back so indexes stay valid. For old [a,b,c] and new [a,b,d,e], two rows are
        /// kept, c is removed, and d and e are inserted at offsets 2 and 3.
        /// </summary>
        private void ReplaceRange(int index, int removeCount, List<object> items)
        {
            if (removeCount + items.Count > BulkThreshold)
            {
                List<object> all = new List<object>(_flat);
                all.RemoveRange(index, removeCount);
                all.InsertRange(index, items);
                ResetPreservingSelection(all);
                return;
            }
            int same = 0;
            while (same < removeCount && same < items.Count && _flat[index + same] == items[same])
                same++;
            for (int i = removeCount - 1; i >= same; i--)
                _flat.RemoveAt(index + i);
            for (int i = same; i < items.Count; i++)
                _flat.Insert(index + i, items[i]);
        }

        /// <summary>
        /// Captures the selected items, the current item and the vertical offset before the reset.
        /// Afterwards it restores only those items still present by reference, with the current
        /// item first, and then scrolls back to the saved offset.
        /// </summary>
        private void ResetPreservingSelection(List<object> items)
        {
            List<object> selected = new List<object>();
            foreach (object item in SelectedItems)
                selected.Add(item);
            object current = SelectedItem;
            // Without a ScrollViewer in the visual tree, no offset is saved or restored.
            ScrollViewer scrollViewer = PEDataGrid.FindChild<ScrollViewer>(this);
            double offset = scrollViewer != null ? scrollViewer.VerticalOffset : 0d;

            _flat.ResetTo(items);

            HashSet<object> present = new HashSet<object>(items, ReferenceComparer.Instance);
            if (current != null && present.Contains(current))
                SelectedItem = current;
            foreach (object item in selected)
            {
                if (present.Contains(item) && !SelectedItems.Contains(item))
                    SelectedItems.Add(item);
            }
            if (scrollViewer != null)
                scrollViewer.ScrollToVerticalOffset(offset);
        }

        /// <summary>
        /// The presenter takes its node from its own DataContext, not from the dataItem argument.
        /// </summary>
        internal FrameworkElement WrapHierarchyCell(FrameworkElement content, object dataItem)
        {
            return new TreeCellPresenter(this, content);
        }

        protected override bool AllowsDropInside(object target)
        {
            return true;
        }

        /// <summary>
        /// Acts only with no modifier keys, exactly one selected row, and no cell being edited.
        /// Right expands a collapsed node that has children. Left collapses an expanded node that
        /// has children, or otherwise selects and scrolls to the parent. Every other case,
        /// including Right on an expanded node, goes to the base handler.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            DataGridCell focusedCell = PEDataGrid.FindAncestor<DataGridCell>(Keyboard.FocusedElement as DependencyObject);
            bool editing = CurrentCell.Column != null && focusedCell != null && focusedCell.IsEditing;
            if (!editing && Keyboard.Modifiers == ModifierKeys.None && SelectedItem != null && SelectedItems.Count == 1)
            {
                object item = SelectedItem;
                if (e.Key == Key.Right && HasChildren(item) && !GetIsExpanded(item))
                {
                    SetIsExpanded(item, true);
                    e.Handled = true;
                    return;
                }
                if (e.Key == Key.Left)
                {
                    if (GetIsExpanded(item) && HasChildren(item))
                    {
                        SetIsExpanded(item, false);
                        e.Handled = true;
                        return;
                    }
                    object parent = GetParent(item);
                    if (parent != null)
                    {
                        SelectedItem = parent;
                        ScrollIntoView(parent);
                        e.Handled = true;
                        return;
                    }
                }
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
