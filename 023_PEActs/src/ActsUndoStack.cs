/*
 * Keeps undo and redo history as serialized snapshots of the acts document. The last entry of the
 * undo list is always the current state, so the list holds a base plus one entry per undoable
 * step. Reset seeds that base; without it the first Push becomes the base and cannot be undone.
 * Undo and Redo return freshly deserialized documents for the caller to adopt.
 */
using System.Collections.Generic;

namespace PEActs
{
    // Стек за отмяна и повтаряне върху документа на актовете.
    public sealed class ActsUndoStack
    {
        readonly List<string> _undo = new List<string>();
        readonly List<string> _redo = new List<string>();
        int _limit = 100;

        public int Limit
        {
            get { return _limit; }
            // Values below 1 are raised to 1.
            set { _limit = value < 1 ? 1 : value; }
        }

        /// <summary>
        /// The base snapshot is not counted: three snapshots give two undo steps.
        /// </summary>
        public int UndoCount { get { return _undo.Count <= 0 ? 0 : _undo.Count - 1; } }
        public int RedoCount { get { return _redo.Count; } }

        public string Current { get { return _undo.Count <= 0 ? null : _undo[_undo.Count - 1]; } }

        public void Reset(ActsDocumentModel current)
        {
            _undo.Clear();
            _redo.Clear();
            if (current != null)
                _undo.Add(ActsSerializer.ToSnapshot(current));
        }

        // Записва новото състояние. Връща false, когато нищо не се е
        // променило - тогава в паметта не остава нова снимка.
        public bool Push(ActsDocumentModel current)
        {
            if (current == null)
                return false;
            string snapshot = ActsSerializer.ToSnapshot(current);
            // Matching the current snapshot returns before the redo list is cleared, so a no-op
            // edit keeps redo available.
            if (_undo.Count > 0 && _undo[_undo.Count - 1] == snapshot)
                return false;
            _redo.Clear();
            _undo.Add(snapshot);
            // Limit counts undo steps, so up to Limit + 1 snapshots are kept, and the oldest are
            // dropped first.
            while (_undo.Count > _limit + 1)
                _undo.RemoveAt(0);
            return true;
        }

        // Връща предишното състояние. Първата снимка е началото и не се маха.
        public ActsDocumentModel Undo()
        {
            if (_undo.Count < 2)
                return null;
            string state = _undo[_undo.Count - 1];
            _undo.RemoveAt(_undo.Count - 1);
            _redo.Add(state);
            // The new top of the list is the state being restored.
            return ActsSerializer.FromSnapshot(_undo[_undo.Count - 1]);
        }

        public ActsDocumentModel Redo()
        {
            if (_redo.Count == 0)
                return null;
            string state = _redo[_redo.Count - 1];
            _redo.RemoveAt(_redo.Count - 1);
            _undo.Add(state);
            return ActsSerializer.FromSnapshot(state);
        }
    }
}
