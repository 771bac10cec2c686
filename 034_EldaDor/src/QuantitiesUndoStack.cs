/*
 * Keeps document history as two lists of XML snapshots. The last entry of _undo is the current
 * state; Undo moves it to _redo and rebuilds the document from the entry beneath it, and Redo
 * moves it back. Without Reset, the first Push becomes the current state with nothing to undo.
 */
using System;
using System.Collections.Generic;

namespace EldaDor
{
    // История за отмяна и повтаряне от XML снимки на документа.
    public sealed class QuantitiesUndoStack
    {
        private readonly List<string> _undo = new List<string>();
        private readonly List<string> _redo = new List<string>();
        private int _limit = 100;

        /// <summary>
        /// Values below 1 are raised to 1.
        /// </summary>
        public int Limit { get { return _limit; } set { _limit = value < 1 ? 1 : value; } }
        /// <summary>
        /// The current state is not counted, so a single snapshot means nothing to undo.
        /// </summary>
        public int UndoCount { get { return _undo.Count > 0 ? _undo.Count - 1 : 0; } }
        public int RedoCount { get { return _redo.Count; } }
        public string Current { get { return _undo.Count > 0 ? _undo[_undo.Count - 1] : null; } }

        // Започва нова история с текущото състояние.
        public void Reset(QuantitiesDocumentModel current)
        {
            _undo.Clear();
            _redo.Clear();
            if (current != null) _undo.Add(QuantitiesSerializer.ToSnapshot(current));
        }

        public bool Push(QuantitiesDocumentModel current)
        {
            if (current == null) return false;
            string snapshot = QuantitiesSerializer.ToSnapshot(current);
            // An unchanged document is not recorded, and the redo list is left intact.
            if (_undo.Count > 0 && _undo[_undo.Count - 1] == snapshot) return false;
            // A new edit discards everything that could have been redone.
            _redo.Clear();
            _undo.Add(snapshot);
            // Лимитът не брои текущото състояние.
            while (_undo.Count > _limit + 1) _undo.RemoveAt(0);
            return true;
        }

        // Файловете не са в снимките и се подават отделно.
        public QuantitiesDocumentModel Undo(List<PdfFileModel> files)
        {
            // Needs the current state plus at least one earlier state.
            if (_undo.Count < 2) return null;
            string discarded = _undo[_undo.Count - 1];
            _undo.RemoveAt(_undo.Count - 1);
            _redo.Add(discarded);
            return QuantitiesSerializer.FromSnapshot(_undo[_undo.Count - 1], files);
        }

        public QuantitiesDocumentModel Redo(List<PdfFileModel> files)
        {
            if (_redo.Count == 0) return null;
            string snapshot = _redo[_redo.Count - 1];
            _redo.RemoveAt(_redo.Count - 1);
            _undo.Add(snapshot);
            return QuantitiesSerializer.FromSnapshot(snapshot, files);
        }
    }
}
