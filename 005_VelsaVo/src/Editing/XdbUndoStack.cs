/*
 * Gives a document undo and redo through whole-document snapshots. XdbEditorSnapshot.Take records
 * the head fields, every top-level row through CloneForSnapshot, and each catalog per resource
 * kind. RestoreTo writes these back into a document, adding fresh CloneForSnapshot results rather
 * than the stored objects, so one snapshot can be restored many times. XdbUndoStack keeps the
 * snapshots in two lists, and the last undo item always stands for the current state. Reset seeds
 * that state, Push is given the snapshot of each new state, and Undo and Redo move snapshots
 * between the lists before restoring.
 */
using System.Collections.Generic;

namespace VelsaVo.Editing
{
    /// <summary>
    /// One complete state of an editor document - every field of the head, every row
    /// subtree and every catalog. A snapshot covers the structural operations - deleting
    /// and pasting rows, reordering siblings - not only the single-value edits.
    /// </summary>
    public sealed class XdbEditorSnapshot
    {
        internal string Name;
        internal string Code;
        internal string Description;
        internal string Author;
        internal string Revision;
        internal string Notes;
        internal double PercentWork;
        internal double PercentMaterials;
        internal double PercentMechanization;
        internal double PercentServices;

        internal XdbEditorSnapshot()
        {
            Rows = new List<XdbEditorRow>();
            Catalogs = new Dictionary<XdbResourceKind, List<XdbEditorCatalogEntry>>();
        }

        internal List<XdbEditorRow> Rows { get; private set; }
        internal Dictionary<XdbResourceKind, List<XdbEditorCatalogEntry>> Catalogs { get; private set; }

        /// <summary>
        /// The row - by its path in the tree - that had the selection when the snapshot was
        /// taken, so undo and redo can land where the work was.
        /// </summary>
        public int[] SelectedPath { get; set; }

        public static XdbEditorSnapshot Take(XdbEditorDocument document)
        {
            var snapshot = new XdbEditorSnapshot
            {
                Name = document.Name,
                Code = document.Code,
                Description = document.Description,
                Author = document.Author,
                Revision = document.Revision,
                Notes = document.Notes,
                PercentWork = document.PercentWork,
                PercentMaterials = document.PercentMaterials,
                PercentMechanization = document.PercentMechanization,
                PercentServices = document.PercentServices
            };
            foreach (XdbEditorRow row in document.Rows)
            {
                snapshot.Rows.Add(row.CloneForSnapshot());
            }
            // Every kind in XdbEditorNames.Kinds gets a list, even an empty one, so RestoreTo can
            // read Catalogs for each of those kinds without a missing key.
            foreach (XdbResourceKind kind in XdbEditorNames.Kinds)
            {
                var entries = new List<XdbEditorCatalogEntry>();
                foreach (XdbEditorCatalogEntry entry in document.CatalogFor(kind))
                {
                    entries.Add(entry.CloneForSnapshot());
                }
                snapshot.Catalogs.Add(kind, entries);
            }
            return snapshot;
        }

        /// <summary>Replaces the document's whole state with this snapshot.</summary>
        public void RestoreTo(XdbEditorDocument document)
        {
            XdbEditorSnapshot snapshot = this;
            // All writes run inside document.WithoutTracking. IsChanged is set only after it
            // returns, so the document counts as changed after every undo or redo, even one that
            // lands back on an earlier state.
            document.WithoutTracking(delegate()
            {
                document.Name = snapshot.Name;
                document.Code = snapshot.Code;
                document.Description = snapshot.Description;
                document.Author = snapshot.Author;
                document.Revision = snapshot.Revision;
                document.Notes = snapshot.Notes;
                document.PercentWork = snapshot.PercentWork;
                document.PercentMaterials = snapshot.PercentMaterials;
                document.PercentMechanization = snapshot.PercentMechanization;
                document.PercentServices = snapshot.PercentServices;

                // Clearing and refilling replaces every row object, so earlier references to rows,
                // such as a selection, no longer point into the tree; SelectedPath is how the
                // caller finds the row again.
                document.Rows.Clear();
                foreach (XdbEditorRow row in snapshot.Rows)
                {
                    document.Rows.Add(row.CloneForSnapshot());
                }
                foreach (XdbResourceKind kind in XdbEditorNames.Kinds)
                {
                    System.Collections.ObjectModel.ObservableCollection<XdbEditorCatalogEntry> entries
                        = document.CatalogFor(kind);
                    entries.Clear();
                    foreach (XdbEditorCatalogEntry entry in snapshot.Catalogs[kind])
                    {
                        entries.Add(entry.CloneForSnapshot());
                    }
                }
            });
            document.IsChanged = true;
        }
    }

    /// <summary>
    /// The undo/redo pair of a document: undo to a bounded number of steps, redo as the
    /// symmetric inverse. A push after an undo discards the redo branch of the abandoned
    /// timeline.
    /// </summary>
    public sealed class XdbUndoStack
    {
        /// <summary>
        /// _undo ends with the current state, preceded by the earlier states. _redo holds undone
        /// states, with the next one to redo at its end.
        /// </summary>
        private readonly List<XdbEditorSnapshot> _undo = new List<XdbEditorSnapshot>();
        private readonly List<XdbEditorSnapshot> _redo = new List<XdbEditorSnapshot>();
        private int _limit = 50;

        public int Limit
        {
            get { return _limit; }
            // Values below 1 become 1, so at least one step back is always kept.
            set { _limit = value < 1 ? 1 : value; }
        }

        public int UndoCount
        {
            // The last undo item is the current state, not a step, so it is not counted. Example:
            // after Reset and two Push calls the list holds 3 snapshots and UndoCount is 2.
            get { return _undo.Count < 1 ? 0 : _undo.Count - 1; }
        }

        public int RedoCount
        {
            get { return _redo.Count; }
        }

        /// <summary>Starts a fresh timeline at the document's current state.</summary>
        public void Reset(XdbEditorDocument document)
        {
            _undo.Clear();
            _redo.Clear();
            _undo.Add(XdbEditorSnapshot.Take(document));
        }

        /// <summary>Records the document's new state after a committed change.</summary>
        public void Push(XdbEditorSnapshot snapshot)
        {
            // A new change abandons everything undone, so redo is emptied first.
            _redo.Clear();
            _undo.Add(snapshot);
            // The list keeps Limit + 1 items, the current state plus Limit steps, and drops the
            // oldest first. Example: with Limit 50, pushing the 52nd item removes the first one.
            while (_undo.Count > _limit + 1)
            {
                _undo.RemoveAt(0);
            }
        }

        /// <summary>
        /// Steps back one change and restores the document. Returns the snapshot just
        /// restored, or null at the start of history.
        /// </summary>
        public XdbEditorSnapshot Undo(XdbEditorDocument document)
        {
            // With fewer than two items only the current state is left, so there is nothing to go
            // back to.
            if (_undo.Count < 2)
            {
                return null;
            }
            // The current state moves to redo, and the one before it becomes current and is
            // restored.
            XdbEditorSnapshot current = _undo[_undo.Count - 1];
            _undo.RemoveAt(_undo.Count - 1);
            _redo.Add(current);
            XdbEditorSnapshot target = _undo[_undo.Count - 1];
            target.RestoreTo(document);
            return target;
        }

        /// <summary>
        /// Steps forward one change and restores the document. Returns the snapshot just
        /// restored, or null at the end of history.
        /// </summary>
        public XdbEditorSnapshot Redo(XdbEditorDocument document)
        {
            if (_redo.Count == 0)
            {
                return null;
            }
            // The redone state goes back to the end of the undo list as the current state, so Undo
            // can step back from it again.
            XdbEditorSnapshot target = _redo[_redo.Count - 1];
            _redo.RemoveAt(_redo.Count - 1);
            _undo.Add(target);
            target.RestoreTo(document);
            return target;
        }
    }
}
