/*
 * Edits the estimate tree held in document.Rows. Each row sits in a Siblings collection and holds
 * either Children (a branch) or Resources (a position). The single-row commands insert, paste,
 * delete, reorder and toggle one row. The multi-row commands first reduce a selection with
 * TopLevel to its outermost rows, so a row is never handled together with one of its ancestors.
 * GetPath and FindByPath turn a row into index steps and back, which lets a caller find a row
 * again after the collections have been refilled. Multi-row changes run inside document.Batch,
 * while Insert, single Delete, the single moves and ToggleBranch change the collections directly.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VelsaVo.Editing
{
    /// <summary>
    /// The structural commands over the hierarchy of an estimate: insert, paste, delete,
    /// ordering and turning a positions row into a branch. They work on the model part of
    /// an editor row and know nothing of the UI.
    /// </summary>
    public static class XdbRowCommands
    {
        /// <summary>
        /// A new position row. The caller adds it through Insert.
        /// </summary>
        public static XdbEditorRow CreatePosition()
        {
            // IsBranch false makes this a position, which holds resources rather than children.
            // The row is attached nowhere until it goes through Insert.
            return new XdbEditorRow { IsBranch = false, Name = "Нова позиция" };
        }

        /// <summary>
        /// A new branch row. The caller adds it through Insert.
        /// </summary>
        public static XdbEditorRow CreateBranch()
        {
            return new XdbEditorRow { IsBranch = true, Name = "Нов клон" };
        }

        /// <summary>
        /// Adds a new row relative to the current one. With no selection - or a selection
        /// that owns no collection - the row is added at the end of the top level. Returns
        /// the added row.
        /// </summary>
        public static XdbEditorRow Insert(XdbEditorDocument document, XdbEditorRow selected, XdbEditorRow newRow,
            XdbInsertPlace place)
        {
            if (document == null || newRow == null)
            {
                return null;
            }
            // A row without a Siblings collection is not in the tree, so it cannot anchor an
            // insert, and the new row goes to the end of the top level.
            if (selected == null || selected.Siblings == null)
            {
                document.Rows.Add(newRow);
                return newRow;
            }
            // Default at a branch places the row inside it as the last child, and the branch is
            // expanded so the row shows. Every other case inserts the row as a peer of the
            // selected row.
            if (place == XdbInsertPlace.Default && selected.IsBranch)
            {
                selected.Children.Add(newRow);
                selected.IsExpanded = true;
                return newRow;
            }

            ObservableCollection<XdbEditorRow> siblings = selected.Siblings;
            // After puts the row just behind the selected one; any other place puts it at the
            // selected row's own index. Example: a selected row at index 2 with After gives index
            // 3; otherwise the new row takes index 2 and the selected row moves to 3.
            int index = siblings.IndexOf(selected) + (place == XdbInsertPlace.After ? 1 : 0);
            siblings.Insert(index, newRow);
            return newRow;
        }

        /// <summary>
        /// Pastes copies of the given rows. At a positions row they are added after it as
        /// peers; at a branch as its last children; with no selection - at the end of the
        /// top level. Later rows follow the earlier ones.
        /// </summary>
        public static XdbEditorRow Paste(XdbEditorDocument document, XdbEditorRow selected,
            IList<XdbEditorRow> rows)
        {
            if (document == null || rows == null || rows.Count == 0)
            {
                return selected;
            }
            // last starts as the selection, and each Insert call replaces it, so the caller gets
            // back the last pasted row.
            XdbEditorRow last = selected;
            document.Batch(delegate()
            {
                XdbEditorRow anchor = selected;
                XdbInsertPlace place = selected != null && !selected.IsBranch ? XdbInsertPlace.After : XdbInsertPlace.Default;
                foreach (XdbEditorRow row in rows)
                {
                    // Each row is inserted as a CloneAsNew result rather than as the row passed
                    // in.
                    last = Insert(document, anchor, row.CloneAsNew(), place);
                    // the rest of the selection lands right behind the first one
                    if (place != XdbInsertPlace.Default || anchor == null || !anchor.IsBranch)
                    {
                        // While the anchor is a branch and place is Default, every row goes into
                        // the branch as a new last child, which keeps their order without moving
                        // the anchor. Once a row lands as a peer, it becomes the anchor and place
                        // becomes After, so the next row follows it.
                        anchor = last;
                        place = XdbInsertPlace.After;
                    }
                }
            });
            return last;
        }

        /// <summary>
        /// Deletes the row with everything it holds. Returns the row to select afterwards -
        /// the one following it at its level, else the one before, else the parent.
        /// </summary>
        public static XdbEditorRow Delete(XdbEditorDocument document, XdbEditorRow row)
        {
            if (document == null || row == null || row.Siblings == null)
            {
                return null;
            }
            // Siblings and Parent are read before the removal, because the row to select is found
            // from them afterwards.
            ObservableCollection<XdbEditorRow> siblings = row.Siblings;
            XdbEditorRow parent = row.Parent;
            int index = siblings.IndexOf(row);
            if (index < 0)
            {
                return null;
            }
            // After the removal the next row slides into index, so siblings[index] is the
            // follower. If the removed row was last, the new last row is its predecessor. An
            // emptied level hands back the parent, which may be null.
            siblings.RemoveAt(index);
            if (index < siblings.Count)
            {
                return siblings[index];
            }
            if (siblings.Count > 0)
            {
                return siblings[siblings.Count - 1];
            }
            return parent;
        }

        public static bool CanMoveUp(XdbEditorRow row)
        {
            // IndexOf returns -1 for a row missing from its Siblings, and -1 also fails the > 0
            // test.
            return row != null && row.Siblings != null && row.Siblings.IndexOf(row) > 0;
        }

        public static bool CanMoveDown(XdbEditorRow row)
        {
            if (row == null || row.Siblings == null)
            {
                return false;
            }
            int index = row.Siblings.IndexOf(row);
            // The bound Count - 1 keeps the last row in place, and index >= 0 rules out a row
            // missing from its collection.
            return index >= 0 && index < row.Siblings.Count - 1;
        }

        public static bool MoveUp(XdbEditorRow row)
        {
            if (!CanMoveUp(row))
            {
                return false;
            }
            int index = row.Siblings.IndexOf(row);
            // ObservableCollection.Move relocates the row in one call and raises a single Move
            // notification instead of a remove and an insert.
            row.Siblings.Move(index, index - 1);
            return true;
        }

        public static bool MoveDown(XdbEditorRow row)
        {
            if (!CanMoveDown(row))
            {
                return false;
            }
            int index = row.Siblings.IndexOf(row);
            row.Siblings.Move(index, index + 1);
            return true;
        }

        /// <summary>
        /// Whether the row can be turned between a position (resources) and a branch (children):
        /// a position only while it has no resources, a branch only while it has no children.
        /// </summary>
        public static bool CanToggleBranch(XdbEditorRow row)
        {
            if (row == null)
            {
                return false;
            }
            // A row can switch only while the collection it currently uses is empty, so no
            // children or resources are left behind under a row of the other kind.
            return row.IsBranch ? row.Children.Count == 0 : row.Resources.Count == 0;
        }

        public static bool ToggleBranch(XdbEditorRow row)
        {
            if (!CanToggleBranch(row))
            {
                return false;
            }
            row.IsBranch = !row.IsBranch;
            return true;
        }

        /// <summary>
        /// The path of the row in its tree - per level its index. Survives rebuilds of the
        /// row collections.
        /// </summary>
        public static int[] GetPath(XdbEditorRow row)
        {
            if (row == null || row.Siblings == null)
            {
                return null;
            }
            var steps = new List<int>();
            // Walks up from the row to the top, putting each level's index at the front, so the
            // array reads from the top level down. Example: the third child of the first top-level
            // row gives [0, 2].
            for (XdbEditorRow current = row; current != null && current.Siblings != null; current = current.Parent)
            {
                steps.Insert(0, current.Siblings.IndexOf(current));
            }
            return steps.ToArray();
        }

        /// <summary>
        /// The row at a path made by GetPath. An index out of range is clamped to the level;
        /// the search stops at an empty level.
        /// </summary>
        public static XdbEditorRow FindByPath(XdbEditorDocument document, int[] path)
        {
            if (document == null || path == null || path.Length == 0)
            {
                return null;
            }
            ObservableCollection<XdbEditorRow> level = document.Rows;
            XdbEditorRow found = null;
            foreach (int step in path)
            {
                if (level.Count == 0)
                {
                    break;
                }
                // Clamping lets a path outlive a level that has lost rows: a step of 5 in a level
                // of 3 picks index 2, and a negative step picks 0. An empty level ends the walk
                // early and returns the last row found, which is null when the top level itself is
                // empty.
                found = level[step < 0 ? 0 : (step < level.Count ? step : level.Count - 1)];
                level = found.Children;
            }
            return found;
        }

        /// <summary>Whether <paramref name="candidate"/> lies somewhere below <paramref name="ancestor"/>.</summary>
        public static bool IsDescendantOf(XdbEditorRow candidate, XdbEditorRow ancestor)
        {
            if (candidate == null || ancestor == null)
            {
                return false;
            }
            // The walk starts at the candidate's parent, so a row is never its own descendant.
            for (XdbEditorRow parent = candidate.Parent; parent != null; parent = parent.Parent)
            {
                if (parent == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The rows given, reduced to the outermost of each subtree of the document, in document order.</summary>
        public static List<XdbEditorRow> TopLevel(XdbEditorDocument document, IEnumerable<XdbEditorRow> rows)
        {
            var result = new List<XdbEditorRow>();
            if (document == null || rows == null)
            {
                return result;
            }
            // Nulls and rows of another document are dropped, and the HashSet also removes
            // duplicates.
            var given = new HashSet<XdbEditorRow>();
            foreach (XdbEditorRow row in rows)
            {
                if (row != null && row.Document == document)
                {
                    given.Add(row);
                }
            }
            if (given.Count == 0)
            {
                return result;
            }
            // Iterating document.AllRows instead of the given rows makes the result follow that
            // method's order, whatever order the selection came in.
            foreach (XdbEditorRow row in document.AllRows())
            {
                if (!given.Contains(row))
                {
                    continue;
                }
                // A row with any selected ancestor is left out, because moving or deleting that
                // ancestor already carries the row with it.
                bool covered = false;
                for (XdbEditorRow parent = row.Parent; parent != null; parent = parent.Parent)
                {
                    if (given.Contains(parent))
                    {
                        covered = true;
                        break;
                    }
                }
                if (!covered)
                {
                    result.Add(row);
                }
            }
            return result;
        }

        /// <summary>
        /// Whether the given rows can be dropped <paramref name="place"/> the <paramref name="target"/>:
        /// a row cannot go into its own subtree, and only a branch accepts rows inside it.
        /// </summary>
        public static bool CanDrop(XdbEditorDocument document, IEnumerable<XdbEditorRow> rows, XdbEditorRow target,
            XdbDropPlace place)
        {
            return CanDropTops(TopLevel(document, rows), target, place);
        }

        private static bool CanDropTops(IList<XdbEditorRow> tops, XdbEditorRow target, XdbDropPlace place)
        {
            if (tops == null || tops.Count == 0 || target == null || target.Siblings == null)
            {
                return false;
            }
            if (place == XdbDropPlace.Inside && !target.IsBranch)
            {
                return false;
            }
            foreach (XdbEditorRow top in tops)
            {
                // Dropping a row onto itself or anywhere below it would put the subtree inside
                // itself, so either case refuses the whole drop.
                if (top == target || IsDescendantOf(target, top))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves the rows <paramref name="place"/> the <paramref name="target"/>, keeping
        /// their order and their subtrees. Returns the first of the moved rows, the one to
        /// keep selected; null when the move is not allowed.
        /// </summary>
        public static XdbEditorRow Drop(XdbEditorDocument document, IEnumerable<XdbEditorRow> rows,
            XdbEditorRow target, XdbDropPlace place)
        {
            List<XdbEditorRow> tops = TopLevel(document, rows);
            if (!CanDropTops(tops, target, place))
            {
                return null;
            }

            document.Batch(delegate()
            {
                ObservableCollection<XdbEditorRow> destination;
                int insertAt;
                // Inside appends after the branch's current children. Before and After use the
                // target's own level, and After is one place further on.
                if (place == XdbDropPlace.Inside)
                {
                    destination = target.Children;
                    insertAt = destination.Count;
                    target.IsExpanded = true;
                }
                else
                {
                    destination = target.Siblings;
                    insertAt = destination.IndexOf(target) + (place == XdbDropPlace.After ? 1 : 0);
                }

                // All rows are removed first and then reinserted in TopLevel order. A removed row
                // that sat before the insert point in the destination level moves that point down
                // by one, so the point stays beside the target. Example: a target at 4 with After
                // gives 5; removing rows first at 1 and 2 of the same level lowers it to 3, right
                // behind the target, which is now at 2.
                foreach (XdbEditorRow row in tops)
                {
                    ObservableCollection<XdbEditorRow> from = row.Siblings;
                    int index = from.IndexOf(row);
                    if (from == destination && index < insertAt)
                    {
                        insertAt--;
                    }
                    from.RemoveAt(index);
                }
                foreach (XdbEditorRow row in tops)
                {
                    destination.Insert(insertAt++, row);
                }
            });
            // tops[0] is the first moved row; it cannot be the target, because CanDropTops refuses
            // that case.
            return tops[0];
        }

        /// <summary>
        /// Whether any of the top-level rows among the given can move one place up without
        /// jumping over another selected row.
        /// </summary>
        public static bool CanMoveUp(XdbEditorDocument document, IEnumerable<XdbEditorRow> rows)
        {
            List<XdbEditorRow> tops = TopLevel(document, rows);
            var selected = new HashSet<XdbEditorRow>(tops);
            // Returns true as soon as any outermost row has an unselected neighbour above it. A
            // block of adjacent selected rows counts only through its top row.
            foreach (XdbEditorRow row in tops)
            {
                int index = row.Siblings.IndexOf(row);
                if (index > 0 && !selected.Contains(row.Siblings[index - 1]))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool CanMoveDown(XdbEditorDocument document, IEnumerable<XdbEditorRow> rows)
        {
            List<XdbEditorRow> tops = TopLevel(document, rows);
            var selected = new HashSet<XdbEditorRow>(tops);
            foreach (XdbEditorRow row in tops)
            {
                int index = row.Siblings.IndexOf(row);
                if (index >= 0 && index < row.Siblings.Count - 1 && !selected.Contains(row.Siblings[index + 1]))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool MoveUp(XdbEditorDocument document, IEnumerable<XdbEditorRow> rows)
        {
            List<XdbEditorRow> tops = TopLevel(document, rows);
            var selected = new HashSet<XdbEditorRow>(tops);
            bool moved = false;
            if (tops.Count == 0)
            {
                return false;
            }
            document.Batch(delegate()
            {
                foreach (XdbEditorRow row in tops)
                {
                    // Rows are handled top to bottom, and a row stays put when the row above it is
                    // also selected, so a selected block moves up as one. Example: with d and e
                    // selected in a, b, c, d, e, first d passes c to give a, b, d, c, e, then e
                    // passes c to give a, b, d, e, c.
                    int index = row.Siblings.IndexOf(row);
                    if (index > 0 && !selected.Contains(row.Siblings[index - 1]))
                    {
                        row.Siblings.Move(index, index - 1);
                        moved = true;
                    }
                }
            });
            return moved;
        }

        public static bool MoveDown(XdbEditorDocument document, IEnumerable<XdbEditorRow> rows)
        {
            List<XdbEditorRow> tops = TopLevel(document, rows);
            var selected = new HashSet<XdbEditorRow>(tops);
            bool moved = false;
            if (tops.Count == 0)
            {
                return false;
            }
            document.Batch(delegate()
            {
                // Moving down walks the selection from the bottom up, so on one level the lower
                // selected row makes room before the row above it moves.
                for (int i = tops.Count - 1; i >= 0; i--)
                {
                    XdbEditorRow row = tops[i];
                    int index = row.Siblings.IndexOf(row);
                    if (index >= 0 && index < row.Siblings.Count - 1 && !selected.Contains(row.Siblings[index + 1]))
                    {
                        row.Siblings.Move(index, index + 1);
                        moved = true;
                    }
                }
            });
            return moved;
        }

        /// <summary>
        /// Deletes the rows - the outermost of each subtree - with everything they hold.
        /// Returns the row to select afterwards: the one now at the first deleted row's place
        /// on its level, else the last one on that level, else their parent.
        /// </summary>
        public static XdbEditorRow Delete(XdbEditorDocument document, IEnumerable<XdbEditorRow> rows)
        {
            List<XdbEditorRow> tops = TopLevel(document, rows);
            if (tops.Count == 0)
            {
                return null;
            }
            // The level, the parent and the first row's index are read before anything is removed,
            // because the row to select is found from them afterwards.
            ObservableCollection<XdbEditorRow> siblings = tops[0].Siblings;
            XdbEditorRow parent = tops[0].Parent;
            int after = siblings.IndexOf(tops[0]);
            document.Batch(delegate()
            {
                foreach (XdbEditorRow row in tops)
                {
                    if (row.Siblings != null)
                    {
                        row.Siblings.Remove(row);
                    }
                }
            });
            // After the removals, the saved index points at whatever row moved into the first
            // deleted place. Past the end it falls back to the level's last row, and an emptied
            // level gives the parent.
            if (after >= siblings.Count)
            {
                after = siblings.Count - 1;
            }
            if (after < 0)
            {
                return parent;
            }
            return siblings[after];
        }
    }
}
