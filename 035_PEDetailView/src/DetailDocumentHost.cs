/*
 * Keeps one detail drawing in memory together with its undo history, the path it belongs to and
 * the bytes last read from or written to that path. Edits only set a pending flag and restart a
 * short timer, so a burst of edits becomes one undo frame when the timer fires or when a save,
 * undo or redo flushes it first. Whether the page counts as changed comes from comparing the undo
 * stack's current snapshot string with the one recorded at the last load or save. Open, new,
 * recover and unload all go through Load, which resets the history and raises DocumentReplaced and
 * StateChanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using PEDetail;
using PECore;

namespace PEDetailView
{
    /// <summary>
    /// The detail page's document: the model, the undo stack, the file it lives in and when it was
    /// saved last. A change takes an undo frame and marks the page as changed.
    /// </summary>
    public sealed class DetailDocumentHost : IDisposable
    {
        /// <summary>
        /// Idle time after the last MarkEdited before the pending change becomes an undo frame.
        /// </summary>
        private const int SnapshotDelayInMs = 400;
        private readonly DispatcherTimer _snapshotTimer;
        /// <summary>
        /// Set by MarkEdited and cleared by FlushPendingSnapshot or Load; while set, the live
        /// document is ahead of the undo stack's current frame.
        /// </summary>
        private bool _hasPendingSnapshot;

        private readonly HomeCommand _undoCommand;
        private readonly HomeCommand _redoCommand;

        private readonly DetailUndoStack _undo = new DetailUndoStack();
        private DetailDocumentModel _document = DetailRules.CreateDocument();
        private string _filePath = string.Empty;
        private bool _isChanged;
        /// <summary>
        /// Bytes the file held at open, recover or save; null means there is nothing to compare the
        /// disk against.
        /// </summary>
        private byte[] _lastSavedContent;
        /// <summary>
        /// Snapshot string that counts as saved; null means no history state counts as saved, so
        /// the page stays changed until the next save.
        /// </summary>
        private string _cleanSnapshot;

        public DetailDocumentHost()
        {
            // The timer fires on the UI thread, so the flush it triggers runs alongside the
            // editor's own handlers.
            _snapshotTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(SnapshotDelayInMs) };
            _snapshotTimer.Tick += (sender, e) => FlushPendingSnapshot();
            // A pending change counts as undoable even with an empty stack, because Undo flushes
            // it into a frame first and then steps back over that frame.
            _undoCommand = new HomeCommand(Undo, () => _hasPendingSnapshot || _undo.UndoCount > 0);
            // Redo stays off while a change is pending, because Redo would flush that change into
            // a new frame before stepping forward.
            _redoCommand = new HomeCommand(Redo, () => !_hasPendingSnapshot && _undo.RedoCount > 0);

            // Seeds the history with the document from the field initializer, so a fresh host
            // starts clean with no undo or redo.
            _undo.Reset(_document);
            _cleanSnapshot = _undo.Current;

        }

        /// <summary>The document that the editor is showing right now.</summary>
        public DetailDocumentModel Document { get { return _document; } }

        /// <summary>True when there are unsaved changes.</summary>
        public bool IsChanged
        {
            get { return _isChanged; }
            private set
            {
                // Ignores assignments that do not change the value, so StateChanged is raised only
                // on real transitions.
                if (_isChanged == value)
                {
                    return;
                }
                _isChanged = value;
                RaiseStateChanged();
            }
        }

        /// <summary>The path the page was opened from or saved to; empty for a fresh one.</summary>
        public string FilePath { get { return _filePath; } }

        /// <summary>The undo command for the page's options.</summary>
        public HomeCommand UndoCommand { get { return _undoCommand; } }

        /// <summary>The redo command for the page's options.</summary>
        public HomeCommand RedoCommand { get { return _redoCommand; } }

        /// <summary>Raised when the page becomes changed, clean again, or its path changes.</summary>
        public event EventHandler StateChanged;

        /// <summary>True while the page replaces the document during an undo or redo.</summary>
        public bool IsHistoryStep { get; private set; }

        /// <summary>Raised when the page's document is replaced as a whole - on open, new and recover.</summary>
        public event EventHandler DocumentReplaced;

        /// <summary>Replaces the document with a fresh one with no path and clean history.</summary>
        public void CreateNew()
        {
            // Unlike Unload, a new page is built against the shared material library.
            Load(DetailRules.CreateDocument(DetailMaterialStore.Library), string.Empty, null);
        }

        /// <summary>Loads a detail file; throws when the file or its format is not readable.</summary>
        public void Open(string path)
        {
            // Keeps the raw bytes, so IsChangedOnDisk can later compare the file on disk byte for
            // byte.
            var bytes = File.ReadAllBytes(path);
            Load(DetailSerializer.FromBytes(bytes), path, bytes);
        }

        /// <summary>
        /// Loads a document gathered back from a previous session and marks it as changed, so a
        /// recovered and never saved document can not disappear by closing it. The saved state on
        /// the disk - if the document had been saved before the session died - is remembered, so
        /// that a later save notices a file changed elsewhere instead of overwriting it.
        /// </summary>
        public void Recover(byte[] content, string originalPath)
        {
            byte[] savedOnDisk = null;
            // A missing or unreadable original file leaves savedOnDisk null, so no later save will
            // report the file as changed elsewhere.
            if (!string.IsNullOrEmpty(originalPath) && File.Exists(originalPath))
            {
                try
                {
                    savedOnDisk = File.ReadAllBytes(originalPath);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }

            // Load leaves the page clean; the next two lines then make it changed for good, so
            // undoing back to the recovered state still shows it as changed.
            Load(DetailSerializer.FromBytes(content), originalPath, savedOnDisk);
            _cleanSnapshot = null;
            IsChanged = true;
        }

        /// <summary>Replaces the document with an empty one and clears the path.</summary>
        public void Unload()
        {
            Load(DetailRules.CreateDocument(), string.Empty, null);
        }

        /// <summary>Returns the document serialized for saving, flushing a pending change first.</summary>
        public byte[] GetBytesForSaving()
        {
            // Flushing first makes the saved bytes match the frame that CommitSaved will record as
            // clean.
            FlushPendingSnapshot();
            return DetailSerializer.ToBytes(_document);
        }

        /// <summary>
        /// Gets the document serialized for an automatic save, or null when the page carries no
        /// changes. No flush happens, so the undo history is left as it is.
        /// </summary>
        public byte[] GetBytesForAutoSave()
        {
            // Reads the live document, so a change still waiting for its frame is included, while
            // the timer and undo stack stay untouched.
            return _isChanged ? DetailSerializer.ToBytes(_document) : null;
        }

        /// <summary>
        /// Checks whether the file at the path was changed on the disk since the page was saved.
        /// </summary>
        public bool IsChangedOnDisk(string path)
        {
            // Returns false when no saved content is known or the page has no path, so new pages
            // and pages recovered without a readable original are never reported as changed on
            // disk.
            if (_lastSavedContent == null || string.IsNullOrEmpty(_filePath))
            {
                return false;
            }
            // Compares full paths case-insensitively, so a relative path or a path with ".." that
            // resolves to the same file as _filePath still counts as that file.
            if (!string.Equals(Path.GetFullPath(path), Path.GetFullPath(_filePath), StringComparison.OrdinalIgnoreCase))
            {
                // Saving as a different file is not a change of the one it was open from.
                return false;
            }
            if (!File.Exists(path))
            {
                return false;
            }

            try
            {
                // Reading the whole file and comparing bytes catches any change, even one that
                // keeps the same size and time stamp.
                return !File.ReadAllBytes(path).SequenceEqual(_lastSavedContent);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>Marks the document as saved at the path, remembering the saved content.</summary>
        public void CommitSaved(string path, byte[] savedContent)
        {
            // Flushing first lets _undo.Current hold the state that was just written.
            FlushPendingSnapshot();

            _filePath = path ?? string.Empty;
            _lastSavedContent = savedContent;
            // Falls back to a snapshot made from the live document when the undo stack has no
            // current frame.
            _cleanSnapshot = _undo.Current ?? DetailSerializer.ToSnapshot(_document);

            IsChanged = false;
            // Raised again even when IsChanged was already false, because the path may have
            // changed; subscribers can therefore get two StateChanged events from one save.
            RaiseStateChanged();
        }

        /// <summary>
        /// Notes that the document was changed and schedules a history frame. Many changes in a
        /// row - dragging a point, typing a number - produce no frames while they keep coming;
        /// the frame is taken once the page is idle again. The page shows as changed right away.
        /// </summary>
        public void MarkEdited()
        {
            _hasPendingSnapshot = true;
            IsChanged = true;

            // Stopping and restarting pushes the deadline back, so edits at 0, 300 and 600 ms give
            // one frame at about 1000 ms.
            _snapshotTimer.Stop();
            _snapshotTimer.Start();
            RaiseCommands();
        }

        /// <summary>Takes the frame for a pending change right away, for example on saving.</summary>
        public void FlushPendingSnapshot()
        {
            _snapshotTimer.Stop();
            if (!_hasPendingSnapshot)
            {
                return;
            }

            // The flag is cleared before Push, so a handler that runs during the push sees no
            // pending change.
            _hasPendingSnapshot = false;
            _undo.Push(_document);
            UpdateChangedFlag();
            RaiseCommands();
        }

        private void Undo()
        {
            FlushPendingSnapshot();
            // Undo and Redo can return null when there is no step; Replace then does nothing.
            Replace(_undo.Undo());
        }

        private void Redo()
        {
            FlushPendingSnapshot();
            Replace(_undo.Redo());
        }

        private void Replace(DetailDocumentModel document)
        {
            if (document == null)
            {
                return;
            }

            _document = document;
            UpdateChangedFlag();
            RaiseCommands();

            // IsHistoryStep is true only while the DocumentReplaced handlers run, so they can tell
            // an undo or redo from an open; the finally block clears it even if a handler throws.
            IsHistoryStep = true;
            try
            {
                RaiseDocumentReplaced();
            }
            finally
            {
                IsHistoryStep = false;
            }

            RaiseStateChanged();
        }

        private void Load(DetailDocumentModel document, string path, byte[] bytesOnDisk)
        {
           _snapshotTimer.Stop();
                _hasPendingSnapshot = false;

            _document = document;
            _undo.Reset(document);
            _cleanSnapshot = _undo.Current;

            _filePath = path ?? string.Empty;
            _lastSavedContent = bytesOnDisk;
            // Set through the field rather than the property, because StateChanged is raised below
            // on every load anyway.
            _isChanged = false;

            RaiseCommands();
            // Handlers see the new document, the reset history and the new path at the same time.
            RaiseDocumentReplaced();
            RaiseStateChanged();
        }

        /// <summary>
        /// Compares the current snapshot with the clean one to tell saved and changed apart - Undo
        /// and Redo can walk back to a saved state again.
        /// </summary>
        private void UpdateChangedFlag()
        {
            // A null clean snapshot always reports changed; otherwise an ordinal string match with
            // the current frame reports clean, even after walking back to it with Undo.
            IsChanged = _cleanSnapshot == null
                || !string.Equals(_undo.Current, _cleanSnapshot, StringComparison.Ordinal);
        }

        /// <summary>Forces the enabled states of the Undo and Redo commands to be re-evaluated.</summary>
        private void RaiseCommands()
        {
            _undoCommand.RaiseCanExecuteChanged();
            _redoCommand.RaiseCanExecuteChanged();
        }

        private void RaiseStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseDocumentReplaced()
        {
            DocumentReplaced?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            // Stops the timer, so it can't fire after disposal; a pending change that was never
            // flushed gets no undo frame.
            _snapshotTimer.Stop();
        }

    }
}
