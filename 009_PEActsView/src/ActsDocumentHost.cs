/*
 * Holds the current acts model and manages its loading, saving, crash recovery, undo/redo and
 * changed flag. Callers edit the model in place and then call MarkEdited, and a 400 ms timer
 * restarted on each call turns a burst of edits into one snapshot pushed to ActsUndoStack. The
 * changed flag compares the stack's current snapshot with the snapshot taken at the last load or
 * save, so undoing back to the saved state clears it. Saving runs GetBytesForSaving, then the
 * caller's write, then CommitSaved, whose bytes IsChangedOnDisk later compares with the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using PECore;
using PEActs;

namespace PEActsView
{
    /// <summary>Състоянието на документа за актовете: модел, изчакани промени, история за Undo/Redo, запис и зареждане.</summary>
    public sealed class ActsDocumentHost : IDisposable
    {
        private const int SnapshotDelayInMs = 400;

        private readonly DispatcherTimer _snapshotTimer;
        private readonly ActsUndoStack _undo = new ActsUndoStack();

        private ActsDocumentModel _document = new ActsDocumentModel();
        private bool _hasPendingSnapshot;
        private bool _isChanged;
        private string _filePath = string.Empty;
        /// <summary>
        /// Bytes of the file as last read or written; null for a new document or when the disk copy
        /// could not be read, which turns off the external-change check.
        /// </summary>
        private byte[] _lastSavedContent;
        /// <summary>
        /// Snapshot string regarded as clean; null means no state is clean, so the document stays
        /// changed until the next save.
        /// </summary>
        private string _cleanSnapshot;

        public ActsDocumentHost()
        {
            _snapshotTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(SnapshotDelayInMs) };
            _snapshotTimer.Tick += delegate { FlushPendingSnapshot(); };
            // Undo is available while an edit is still waiting for its snapshot, because Undo
            // flushes that edit first and then steps back over it; Redo is disabled during that
            // wait.
            UndoCommand = new HomeCommand(Undo, () => _hasPendingSnapshot || _undo.UndoCount > 0);
            RedoCommand = new HomeCommand(Redo, () => !_hasPendingSnapshot && _undo.RedoCount > 0);
            _undo.Reset(_document);
            _cleanSnapshot = _undo.Current;
        }

        /// <summary>Текущият модел. Може да се подменя напълно - събитието DocumentReplaced известява изгледа.</summary>
        public ActsDocumentModel Document { get { return _document; } }

        public bool IsChanged { get { return _isChanged; } private set { if (_isChanged != value) { _isChanged = value; RaiseStateChanged(); } } }

        /// <summary>Пътят на отворения файл; празен за нов документ.</summary>
        public string FilePath { get { return _filePath; } }

        public HomeCommand UndoCommand { get; private set; }

        public HomeCommand RedoCommand { get; private set; }

        /// <summary>Състоянието на документа се е променило (чистота, име, команди).</summary>
        public event EventHandler StateChanged;

        /// <summary>Моделът е заменен цяло - при нов, отваряне, Undo/Redo или възстановяване след срив.</summary>
        public event EventHandler DocumentReplaced;

        /// <summary>Предшества DocumentReplaced при Undo/Redo.</summary>
        public event EventHandler DocumentReplacing;

        public void CreateNew()
        {
            Load(new ActsDocumentModel(), string.Empty, null);
        }

        public void Open(string path)
        {
            // The exact bytes read are kept so that a later external change can be detected by
            // comparison.
            byte[] content = File.ReadAllBytes(path);
            Load(ActsSerializer.FromBytes(content), path, content);
        }

        /// <summary>Възстановяване след срив: съдържанието е последните спасени байтове, а изходният файл е този, който е бил
        /// отворен.</summary>
        public void Recover(byte[] content, string originalPath)
        {
            // If the original file can still be read, its bytes are used for the disk check; a
            // read error leaves them null, which turns that check off.
            byte[] onDisk = null;
            if (!string.IsNullOrEmpty(originalPath) && File.Exists(originalPath))
            {
                try { onDisk = File.ReadAllBytes(originalPath); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            Load(ActsSerializer.FromBytes(content), originalPath, onDisk);
            // При възстановяване съдържанието се разминава с диска - документът е за запис.
            _cleanSnapshot = null;
            IsChanged = true;
        }

        /// <summary>Затваря документа за актове, като го заменя с празен.</summary>
        public void Unload()
        {
            Load(new ActsDocumentModel(), string.Empty, null);
        }

        /// <summary>
        /// Flushes a pending edit first, so the undo stack matches what is saved and CommitSaved
        /// can use its current snapshot as the clean one.
        /// </summary>
        public byte[] GetBytesForSaving()
        {
            FlushPendingSnapshot();
            return ActsSerializer.ToBytes(_document);
        }

        public byte[] GetBytesForAutoSave()
        {
            // A document with no acts, site values or persons yields null, meaning there is
            // nothing to auto-save; no snapshot is flushed here, so the bytes reflect the model
            // even during an edit.
            if (_document.Acts.Count <= 0 && _document.Site.Count <= 0 && _document.Persons.Count <= 0) return null;
            return ActsSerializer.ToBytes(_document);
        }

        /// <summary>Дали отвореният файл е променен извън документа от момента, в който е отворен или съхранен.</summary>
        public bool IsChangedOnDisk(string path)
        {
            // Returns false whenever the comparison cannot be made: a new document, no recorded
            // bytes, a different path (full paths compared case-insensitively), a missing file or
            // a read error.
            if (_lastSavedContent == null || string.IsNullOrEmpty(_filePath)) return false;
            if (!string.Equals(Path.GetFullPath(path), Path.GetFullPath(_filePath), StringComparison.OrdinalIgnoreCase)) return false;
            if (!File.Exists(path)) return false;
            try { return !File.ReadAllBytes(path).SequenceEqual(_lastSavedContent); }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        public void CommitSaved(string path, byte[] savedContent)
        {
            FlushPendingSnapshot();
            _filePath = path ?? string.Empty;
            _lastSavedContent = savedContent;
            // The clean snapshot is the undo stack's current snapshot, or a fresh serialisation
            // when the stack has none.
            _cleanSnapshot = _undo.Current ?? ActsSerializer.ToSnapshot(_document);
            IsChanged = false;
            // Raised again because the path may change while IsChanged was already false, and the
            // setter raises the event only on a real change.
            RaiseStateChanged();
        }

        /// <summary>Отбелязва промяна на модела; снимката за Undo се взима след кратко изчакване.</summary>
        public void MarkEdited()
        {
            _hasPendingSnapshot = true;
            IsChanged = true;
            // Stopping and restarting the timer moves the snapshot to 400 ms after the latest
            // edit.
            _snapshotTimer.Stop();
            _snapshotTimer.Start();
            RaiseCommands();
        }

        public void FlushPendingSnapshot()
        {
            _snapshotTimer.Stop();
            if (!_hasPendingSnapshot) return;
            _hasPendingSnapshot = false;
            _undo.Push(_document);
            // The flag is recomputed from the snapshot, so an edit that restores the saved content
            // clears it again.
            UpdateChangedFlag();
            RaiseCommands();
        }

        /// <summary>
        /// The pending edit is pushed first, so Undo steps back from the latest state instead of
        /// losing that edit.
        /// </summary>
        private void Undo() { FlushPendingSnapshot(); Replace(_undo.Undo()); }

        private void Redo() { FlushPendingSnapshot(); Replace(_undo.Redo()); }

        private void Replace(ActsDocumentModel document)
        {
            // Null from the stack means there is nothing to undo or redo, and the model stays as
            // it is.
            if (document == null) return;
            DocumentReplacing?.Invoke(this, EventArgs.Empty);
            _document = document;
            UpdateChangedFlag();
            RaiseCommands();
            RaiseDocumentReplaced();
            RaiseStateChanged();
        }

        private void Load(ActsDocumentModel document, string path, byte[] bytesOnDisk)
        {
            _snapshotTimer.Stop();
            _hasPendingSnapshot = false;
            _document = document;
            _undo.Reset(document);
            _cleanSnapshot = _undo.Current;
            _filePath = path ?? string.Empty;
            _lastSavedContent = bytesOnDisk;
            // Set through the field, so StateChanged is raised only once, at the end, and not also
            // from the setter.
            _isChanged = false;
            RaiseCommands();
            RaiseDocumentReplaced();
            RaiseStateChanged();
        }

        private void UpdateChangedFlag()
        {
            IsChanged = _cleanSnapshot == null || !string.Equals(_undo.Current, _cleanSnapshot, StringComparison.Ordinal);
        }

        private void RaiseCommands()
        {
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
        }

        private void RaiseStateChanged() { StateChanged?.Invoke(this, EventArgs.Empty); }

        private void RaiseDocumentReplaced() { DocumentReplaced?.Invoke(this, EventArgs.Empty); }

        public void Dispose() { _snapshotTimer.Stop(); }
    }
}
