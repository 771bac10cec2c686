/*
 * Answers structural questions about the estimate's row tree, in which only CloneModel rows have
 * children: a row's parent and owning collection, whether one row lies under another, and which
 * rows of a selection are not nested inside other selected rows. Every comparison is by object
 * identity, so two rows that look equal stay distinct.
 */
using PECore;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PEModel
{
    public static class RowTreeHelper
    {
        /// <summary>Търси родителския CloneModel на реда (или null ако е горе).</summary>
        public static bool TryFindParent(EstimatingModel model, RowBase row, out CloneModel parent)
        {
            // Success with a null parent means the row sits at the top level; false means it was
            // not found anywhere.
            parent = null;
            if (model == null || row == null) return false;
            return Find(model.Rows, null, row, ref parent);
        }

        private static bool Find(IList<RowBase> items, CloneModel owner, RowBase row, ref CloneModel parent)
        {
            if (items == null) return false;
            foreach (var item in items)
            {
                // Depth-first: parent becomes the CloneModel whose Items held the match, or the
                // null owner at the top.
                if (ReferenceEquals(item, row)) { parent = owner; return true; }
                if (item is CloneModel clone && Find(clone.Items, clone, row, ref parent)) return true;
            }
            return false;
        }

        /// <summary>Колекцията, в която реда живее (най-горе или Items на родител).</summary>
        public static System.Collections.ObjectModel.ObservableCollection<RowBase> OwnerOf(EstimatingModel model, RowBase row)
        {
            if (!TryFindParent(model, row, out var parent)) return null;
            // Returns null when the row is not in the tree.
            return parent == null ? model.Rows : parent.Items;
        }

        /// <summary>Дали candidate се намира в поддървото (Items) на ancestor.</summary>
        public static bool IsDescendantOf(RowBase candidate, RowBase ancestor)
        {
            // A row is never its own descendant, because only Items are searched; passing the same
            // row twice gives false.
            if (!(ancestor is CloneModel clone) || clone.Items == null || candidate == null) return false;
            foreach (var item in clone.Items)
            {
                if (ReferenceEquals(item, candidate)) return true;
                if (IsDescendantOf(candidate, item)) return true;
            }
            return false;
        }

        /// <summary>Отрязва вложени редове: оставя само най-горните, обхванати от множеството. (Clone-копията остават.)</summary>
        public static List<RowBase> TopLevel(EstimatingModel model, IEnumerable<RowBase> rows)
        {
            var result = new List<RowBase>();
            if (model == null || rows == null) return result;
            var set = new HashSet<RowBase>(ReferenceComparer.Instance);
            foreach (var r in rows) if (r != null) set.Add(r);
            // Collect walks the tree rather than the input, so the result follows tree order and
            // drops rows not in the model; selecting a CloneModel A, a row inside A and a top row
            // B yields A then B.
            if (set.Count > 0) Collect(model.Rows, set, result);
            return result;
        }

        private static void Collect(IList<RowBase> items, HashSet<RowBase> set, List<RowBase> result)
        {
            if (items == null) return;
            foreach (var item in items)
            {
                // A selected row is taken whole and its children are not searched, which is what
                // removes nested picks.
                if (set.Contains(item)) result.Add(item);
                else if (item is CloneModel clone) Collect(clone.Items, set, result);
            }
        }

        public static HashSet<RowBase> ToSet(IEnumerable<RowBase> rows)
        {
            var set = new HashSet<RowBase>(ReferenceComparer.Instance);
            if (rows != null) foreach (var r in rows) if (r != null) set.Add(r);
            return set;
        }

        /// <summary>Сравнение по ОБЕКТНА идентичност (два различни ред с еднакъв текст са различни).</summary>
        private sealed class ReferenceComparer : IEqualityComparer<RowBase>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public bool Equals(RowBase x, RowBase y) => ReferenceEquals(x, y);
            /// <summary>
            /// RuntimeHelpers.GetHashCode gives the identity hash even if RowBase overrides
            /// GetHashCode, matching ReferenceEquals.
            /// </summary>
            public int GetHashCode(RowBase obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
