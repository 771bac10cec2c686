/*
 * Edits the per-kind catalogue trees of an XdbEditorDocument. It creates entries and branches,
 * converts between catalogue entries and analysis resources, and inserts, moves, drops and deletes
 * entries. An entry is located through its Siblings collection (the list that holds it) and its
 * Parent, so every operation first checks that Siblings is set. The multi-selection variants
 * reduce the selection with TopLevel and wrap their changes in document.Batch. GetPath and
 * FindByPath let a caller remember a position as an index path and find the nearest entry again
 * after the tree changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace VelsaVo.Editing
{
    /// <summary>Създаване, вмъкване, преместване и изтриване на записи от каталога.</summary>
    public static class XdbCatalogCommands
    {
        public static XdbEditorCatalogEntry CreateEntry(XdbResourceKind kind)
        {
            XdbEditorCatalogEntry entry = new XdbEditorCatalogEntry
            {
                Kind = kind,
                IsBranch = false,
                Name = "Нов ресурс"
            };
            // Mechanization entries start with the unit "мсм" and materials with Dsr "1.00"; other
            // kinds keep the entry's defaults.
            if (kind == XdbResourceKind.Mechanization)
                entry.Unit = "мсм";
            if (kind == XdbResourceKind.Material)
                entry.Dsr = "1.00";
            return entry;
        }

        public static XdbEditorCatalogEntry CreateBranch(XdbResourceKind kind)
        {
            return new XdbEditorCatalogEntry { Kind = kind, IsBranch = true, Name = "Нов клон" };
        }

        /// <summary>Записът за каталог като ресурс на реда. Връща null за клон.</summary>
        public static XdbEditorResource ToResource(XdbEditorCatalogEntry entry)
        {
            // Branches are group nodes, not resources, so they yield null.
            if (entry == null || entry.IsBranch)
                return null;

            return new XdbEditorResource
            {
                Kind = entry.Kind,
                Code = entry.Code,
                Name = entry.FullName,
                Unit = entry.Kind == XdbResourceKind.Work ? "ч.ч." : entry.Unit,
                Norm = 0,
                Coefficient = 1,
                Price = entry.Price
            };
        }

        /// <summary>Записът на каталог за ресурс от реда.</summary>
        public static XdbEditorCatalogEntry FromResource(XdbEditorResource resource)
        {
            if (resource == null)
                return null;

            XdbEditorCatalogEntry entry = new XdbEditorCatalogEntry
            {
                Kind = resource.Kind,
                Code = resource.Code,
                Price = resource.Price
            };
            entry.SetFullName(resource.Name);

            // The unit is not stored for labour, matching the fixed labour unit used in
            // ToResource.
            if (resource.Kind != XdbResourceKind.Work)
                entry.Unit = resource.Unit;
            if (resource.Kind == XdbResourceKind.Material)
                entry.Dsr = "1.00";

            return entry;
        }

        /// <summary>Вмъкнатият запис или null, ако няма каталог за вида.</summary>
        public static XdbEditorCatalogEntry Insert(XdbEditorDocument document, XdbEditorCatalogEntry selected, XdbEditorCatalogEntry newEntry, XdbInsertPlace place)
        {
            if (document == null || newEntry == null) return null;
            var catalog = document.CatalogFor(newEntry.Kind);
            if (catalog == null) return null;
            // Without a usable anchor (no selection, a detached selection, or a selection of
            // another kind), the entry is appended at the root of its catalogue.
            if (selected == null || selected.Siblings == null || selected.Kind != newEntry.Kind)
            {
                catalog.Add(newEntry);
                return newEntry;
            }

            if (place == XdbInsertPlace.Default && selected.IsBranch)
            {
                selected.Children.Add(newEntry);
                // Expanded so the new child shows under its branch.
                selected.IsExpanded = true;
                return newEntry;
            }

            // Default on a plain entry falls through to here, and because only After adds one to the
            // index, the new entry lands before the selected one.
            var siblings = selected.Siblings;
            int index = siblings.IndexOf(selected);
            // For example, with the selection at index 2, Before inserts at 2 and pushes the
            // selection to 3, while After inserts at 3.
            if (place == XdbInsertPlace.After) index++;
            siblings.Insert(index, newEntry);
            return newEntry;
        }

        /// <summary>
        /// Removes one entry with its subtree and returns what to select next: the entry that moved
        /// into its place, else the new last sibling, else the parent.
        /// </summary>
        public static XdbEditorCatalogEntry Delete(XdbEditorCatalogEntry entry)
        {
            if (entry == null || entry.Siblings == null) return null;
            var siblings = entry.Siblings;
            var parent = entry.Parent;
            int index = siblings.IndexOf(entry);
            if (index < 0) return null;
            siblings.RemoveAt(index);
            // With siblings [A,B,C], deleting B returns C, deleting C returns B, and deleting an
            // only child returns its parent.
            if (index < siblings.Count)
                return siblings[index];
            if (siblings.Count > 0)
                return siblings[siblings.Count - 1];
            return parent;
        }

        public static bool CanMoveUp(XdbEditorCatalogEntry entry)
        {
            // Both index 0 and "not found" (-1) fail the > 0 test.
            return entry != null && entry.Siblings != null && entry.Siblings.IndexOf(entry) > 0;
        }

        public static bool CanMoveDown(XdbEditorCatalogEntry entry)
        {
            if (entry == null || entry.Siblings == null) return false;
            int index = entry.Siblings.IndexOf(entry);
            return index >= 0 && index < entry.Siblings.Count - 1;
        }

        public static bool MoveUp(XdbEditorCatalogEntry entry)
        {
            if (!CanMoveUp(entry)) return false;
            int index = entry.Siblings.IndexOf(entry);
            entry.Siblings.Move(index, index - 1);
            return true;
        }

        public static bool MoveDown(XdbEditorCatalogEntry entry)
        {
            if (!CanMoveDown(entry)) return false;
            int index = entry.Siblings.IndexOf(entry);
            entry.Siblings.Move(index, index + 1);
            return true;
        }

        public static bool CanToggleBranch(XdbEditorCatalogEntry entry)
        {
            // A branch may turn into a plain entry only when it has no children; a plain entry can
            // always turn into a branch.
            return entry != null && (!entry.IsBranch || entry.Children.Count == 0);
        }

        public static bool ToggleBranch(XdbEditorCatalogEntry entry)
        {
            if (!CanToggleBranch(entry)) return false;
            entry.IsBranch = !entry.IsBranch;
            return true;
        }

        /// <summary>
        /// Walks up through Parent and prepends each node's index within its Siblings; for example,
        /// the first child of the second root entry gives [1,0].
        /// </summary>
        public static int[] GetPath(XdbEditorCatalogEntry entry)
        {
            if (entry == null || entry.Siblings == null) return null;
            List<int> path = new List<int>();
            for (var node = entry; node != null && node.Siblings != null; node = node.Parent)
                path.Insert(0, node.Siblings.IndexOf(node));
            return path.ToArray();
        }

        public static XdbEditorCatalogEntry FindByPath(XdbEditorDocument document, XdbResourceKind kind, int[] path)
        {
            if (document == null || path == null || path.Length == 0) return null;
            var siblings = document.CatalogFor(kind);
            XdbEditorCatalogEntry current = null;
            foreach (int raw in path)
            {
                // When a level has no entries, the walk stops and returns the deepest entry
                // reached, for example the parent whose last child was deleted.
                if (siblings == null || siblings.Count == 0) break;
                // Each index is clamped into range, so a stale path still finds the nearest
                // position: [5] with three root entries returns the entry at index 2, and -1
                // returns index 0.
                current = siblings[raw < 0 ? 0 : raw < siblings.Count ? raw : siblings.Count - 1];
                siblings = current.Children;
            }
            return current;
        }

        public static bool IsDescendantOf(XdbEditorCatalogEntry candidate, XdbEditorCatalogEntry ancestor)
        {
            if (candidate == null || ancestor == null) return false;
            // Starts from the candidate's parent, so an entry is never its own descendant.
            for (var node = candidate.Parent; node != null; node = node.Parent)
                if (ReferenceEquals(node, ancestor)) return true;
            return false;
        }

        /// <summary>Избраните записи без онези, чийто родител също е избран, в реда на дървото.</summary>
        public static List<XdbEditorCatalogEntry> TopLevel(XdbEditorDocument document, IEnumerable<XdbEditorCatalogEntry> rows)
        {
            List<XdbEditorCatalogEntry> result = new List<XdbEditorCatalogEntry>();
            if (document == null || rows == null) return result;
            // Keeps only entries of this document; the set also drops duplicates.
            HashSet<XdbEditorCatalogEntry> set = new HashSet<XdbEditorCatalogEntry>();
            foreach (var row in rows)
                if (row != null && ReferenceEquals(row.Document, document))
                    set.Add(row);
            if (set.Count == 0) return result;

            XdbResourceKind kind = XdbResourceKind.Unknown;
            // The kind of one arbitrary selected entry decides which catalogue is scanned, so
            // selected entries of any other kind never reach the result.
            foreach (var row in set) { kind = row.Kind; break; }
            // The result follows the document's own enumeration rather than the selection order.
            foreach (var node in document.AllEntries(kind))
            {
                if (!set.Contains(node)) continue;
                // An entry whose ancestor is also selected moves with that ancestor, so it is left
                // out to keep it from being moved twice.
                bool hasAncestor = false;
                for (var parent = node.Parent; parent != null; parent = parent.Parent)
                    if (set.Contains(parent)) { hasAncestor = true; break; }
                if (!hasAncestor) result.Add(node);
            }
            return result;
        }

        public static bool CanDrop(XdbEditorDocument document, IEnumerable<XdbEditorCatalogEntry> rows, XdbEditorCatalogEntry target, XdbDropPlace place)
        {
            return CanDropTops(TopLevel(document, rows), target, place);
        }

        private static bool CanDropTops(IList<XdbEditorCatalogEntry> tops, XdbEditorCatalogEntry target, XdbDropPlace place)
        {
            if (tops == null || tops.Count == 0 || target == null || target.Siblings == null)
                return false;
            // Inside requires a branch target, and the rows must share the target's kind; TopLevel
            // has already limited them to a single kind.
            if (place == XdbDropPlace.Inside && !target.IsBranch) return false;
            if (tops[0].Kind != target.Kind) return false;
            foreach (var row in tops)
                if (ReferenceEquals(row, target) || IsDescendantOf(target, row))
                    return false;
            return true;
        }

        /// <summary>В едно действие за отмяна. Връща първия преместен запис или null, ако е недопустимо.</summary>
        public static XdbEditorCatalogEntry Drop(XdbEditorDocument document, IEnumerable<XdbEditorCatalogEntry> rows, XdbEditorCatalogEntry target, XdbDropPlace place)
        {
            List<XdbEditorCatalogEntry> tops = TopLevel(document, rows);
            if (!CanDropTops(tops, target, place))
                return null;

            document.Batch(() =>
            {
                ObservableCollection<XdbEditorCatalogEntry> siblings;
                int index;
                if (place == XdbDropPlace.Inside)
                {
                    siblings = target.Children;
                    index = siblings.Count;
                    target.IsExpanded = true;
                }
                else
                {
                    siblings = target.Siblings;
                    index = siblings.IndexOf(target) + (place == XdbDropPlace.After ? 1 : 0);
                }
                // Първо се изваждат всички, после се вмъкват на новото място
                foreach (var row in tops)
                {
                    var source = row.Siblings;
                    int from = source.IndexOf(row);
                    // Removing an entry that sits before the insertion point in the same list
                    // moves the point left by one. For example, moving A and B after D in
                    // [A,B,C,D]: the index starts at 4, drops to 3 and then to 2 as A and B are
                    // removed, and inserting at 2 and 3 gives [C,D,A,B].
                    if (ReferenceEquals(source, siblings) && from < index) index--;
                    source.RemoveAt(from);
                }
                // Inserting in tree order keeps the moved entries in their original relative
                // order.
                foreach (var row in tops)
                    siblings.Insert(index++, row);
            });
            return tops[0];
        }

        public static bool CanMoveUp(XdbEditorDocument document, IEnumerable<XdbEditorCatalogEntry> rows)
        {
            List<XdbEditorCatalogEntry> tops = TopLevel(document, rows);
            HashSet<XdbEditorCatalogEntry> set = new HashSet<XdbEditorCatalogEntry>(tops);
            foreach (var row in tops)
            {
                int index = row.Siblings.IndexOf(row);
                // A row can move only when the sibling above it is not also selected, so a
                // selected block already at the top of its list stays put.
                if (index > 0 && !set.Contains(row.Siblings[index - 1]))
                    return true;
            }
            return false;
        }

        public static bool CanMoveDown(XdbEditorDocument document, IEnumerable<XdbEditorCatalogEntry> rows)
        {
            List<XdbEditorCatalogEntry> tops = TopLevel(document, rows);
            HashSet<XdbEditorCatalogEntry> set = new HashSet<XdbEditorCatalogEntry>(tops);
            foreach (var row in tops)
            {
                int index = row.Siblings.IndexOf(row);
                if (index >= 0 && index < row.Siblings.Count - 1 && !set.Contains(row.Siblings[index + 1]))
                    return true;
            }
            return false;
        }

        public static bool MoveUp(XdbEditorDocument document, IEnumerable<XdbEditorCatalogEntry> rows)
        {
            List<XdbEditorCatalogEntry> tops = TopLevel(document, rows);
            HashSet<XdbEditorCatalogEntry> set = new HashSet<XdbEditorCatalogEntry>(tops);
            bool moved = false;
            if (tops.Count == 0) return false;
            document.Batch(() =>
            {
                // Processing top-down moves a contiguous block as a unit: with B and C selected in
                // [A,B,C], B moves first to give [B,A,C], then C moves above A to give [B,C,A].
                for (int i = 0; i < tops.Count; i++)
                {
                    var row = tops[i];
                    int index = row.Siblings.IndexOf(row);
                    if (index > 0 && !set.Contains(row.Siblings[index - 1]))
                    {
                        row.Siblings.Move(index, index - 1);
                        moved = true;
                    }
                }
            });
            return moved;
        }

        public static bool MoveDown(XdbEditorDocument document, IEnumerable<XdbEditorCatalogEntry> rows)
        {
            List<XdbEditorCatalogEntry> tops = TopLevel(document, rows);
            HashSet<XdbEditorCatalogEntry> set = new HashSet<XdbEditorCatalogEntry>(tops);
            bool moved = false;
            if (tops.Count == 0) return false;
            document.Batch(() =>
            {
                // Processing bottom-up mirrors MoveUp, so the lowest selected row moves first and
                // frees room for the ones above it.
                for (int i = tops.Count - 1; i >= 0; i--)
                {
                    var row = tops[i];
                    int index = row.Siblings.IndexOf(row);
                    if (index >= 0 && index < row.Siblings.Count - 1 && !set.Contains(row.Siblings[index + 1]))
                    {
                        row.Siblings.Move(index, index + 1);
                        moved = true;
                    }
                }
            });
            return moved;
        }

        /// <summary>Записът за избор след изтриването или null.</summary>
        public static XdbEditorCatalogEntry Delete(XdbEditorDocument document, IEnumerable<XdbEditorCatalogEntry> rows)
        {
            List<XdbEditorCatalogEntry> tops = TopLevel(document, rows);
            if (tops.Count == 0) return null;
            // The list and position of the first top-level entry are captured before removal and
            // decide the selection afterwards.
            var siblings = tops[0].Siblings;
            var parent = tops[0].Parent;
            int first = siblings.IndexOf(tops[0]);
            document.Batch(() =>
            {
                foreach (var row in tops)
                    if (row.Siblings != null)
                        row.Siblings.Remove(row);
            });
            // Deleting B and C from [A,B,C] gives first = 1, which is clamped to 0, so A is
            // selected. If the list empties, first becomes -1 and the parent is returned.
            if (first >= siblings.Count) first = siblings.Count - 1;
            if (first < 0)
                return parent;
            return siblings[first];
        }
    }
}
