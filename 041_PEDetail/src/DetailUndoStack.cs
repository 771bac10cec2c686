/*
 * Keeps undo history as serialized drawing snapshots, and the last undo entry is always the
 * current state. Reset seeds the history with one snapshot. Push appends a new state only when its
 * snapshot differs from the current one, and it clears redo. Undo and Redo move snapshots between
 * the two lists and rebuild a model from the state that becomes current.
 */
using System.Collections.Generic;

namespace PEDetail
{
    public sealed class DetailUndoStack
    {
        private readonly List<string> _undo = new List<string>();
        private readonly List<string> _redo = new List<string>();
        private int _limit = 100;

        public int Limit
        {
            get { return _limit; }
            // Values below 1 are clamped to 1, so at least one undo step survives trimming.
            set { _limit = value < 1 ? 1 : value; }
        }

        /// <summary>The newest entry is the current state, so it does not count as an undo step.</summary>
        public int UndoCount
        {
            get { return _undo.Count > 0 ? _undo.Count - 1 : 0; }
        }

        public int RedoCount
        {
            get { return _redo.Count; }
        }

        public string Current
        {
            get { return _undo.Count > 0 ? _undo[_undo.Count - 1] : null; }
        }

        public void Reset(DetailDocumentModel current)
        {
            _undo.Clear();
            _redo.Clear();
            if (current != null)
                _undo.Add(DetailSerializer.ToSnapshot(current));
        }

        public bool Push(DetailDocumentModel current)
        {
            if (current == null)
                return false;

            string snapshot = DetailSerializer.ToSnapshot(current);
            if (_undo.Count > 0 && _undo[_undo.Count - 1] == snapshot)
                return false;

            _redo.Clear();
            _undo.Add(snapshot);
            // Keeps Limit undo steps plus the current state, so with a Limit of 100 a 102nd entry
            // drops the oldest one.
            while (_undo.Count > _limit + 1)
                _undo.RemoveAt(0);
            return true;
        }

        public DetailDocumentModel Undo()
        {
            // With fewer than two entries there is no earlier state to restore.
            if (_undo.Count < 2)
                return null;

            string latest = _undo[_undo.Count - 1];
            _undo.RemoveAt(_undo.Count - 1);
            _redo.Add(latest);
            // The popped state goes to redo, and the entry beneath it becomes current and is
            // rebuilt.
            return DetailSerializer.FromSnapshot(_undo[_undo.Count - 1]);
        }

        public DetailDocumentModel Redo()
        {
            if (_redo.Count == 0)
                return null;

            string snapshot = _redo[_redo.Count - 1];
            _redo.RemoveAt(_redo.Count - 1);
            _undo.Add(snapshot);
            return DetailSerializer.FromSnapshot(snapshot);
        }
    }
}
