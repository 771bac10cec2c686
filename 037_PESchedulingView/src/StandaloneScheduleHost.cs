/*
 * Holds a standalone schedule document with its own undo stack and dirty tracking. Each
 * NotifyChanged call restarts a timer, and the edit burst becomes one snapshot when the timer
 * fires or when undo, redo or saving flushes it first. Load resets all state for a new, opened,
 * recovered or emptied document and serializes the model as the clean baseline. Restore compares
 * an undo or redo snapshot against that baseline to decide IsChanged. _lastSavedContent separately
 * keeps the bytes last read from or written to disk, so IsChangedOnDisk can detect outside edits.
 */
using PECore;
using PEModel;
using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace PESchedulingView
{
    /// <summary>
    /// Хост за графика като самостоятелен документ: собствен undo стек
    /// и без връзка към сметка.
    /// </summary>
    public sealed class StandaloneScheduleHost : IScheduleHost
    {
        /// <summary>
        /// Quiet period after the last edit before a snapshot is pushed, so edits closer together
        /// than this merge into one undo step.
        /// </summary>
        private const int SnapshotDelayInMs = 400;

        private readonly ScheduleUndoStack _undo = new ScheduleUndoStack();
        private readonly DispatcherTimer _snapshotTimer;
        private SchedulingModel _scheduling;
        private string _filePath = string.Empty;
        private bool _hasPendingSnapshot;
        private bool _isChanged;
        /// <summary>
        /// Bytes of the file as last read or saved; null turns off on-disk change detection.
        /// </summary>
        private byte[] _lastSavedContent;
        /// <summary>
        /// Serialized state that counts as unchanged; null makes every state dirty, so IsChanged
        /// stays true even after undo until CommitSaved.
        /// </summary>
        private byte[] _cleanContent;

        public StandaloneScheduleHost()
        {
            _scheduling = SchedulingFactory.CreateStandalone();
            _snapshotTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(SnapshotDelayInMs) };
            _snapshotTimer.Tick += (c, e) => FlushPendingSnapshot();
            // Undo counts a pending snapshot as available because Undo flushes it into the stack
            // first; Redo requires that nothing is pending.
            UndoCommand = new HomeCommand(Undo, () => _hasPendingSnapshot || _undo.UndoCount > 0);
            RedoCommand = new HomeCommand(Redo, () => !_hasPendingSnapshot && _undo.RedoCount > 0);
        }

        public SchedulingModel Scheduling => _scheduling;
        public EstimatingModel Estimate => null;
        public bool IsChanged
        {
            get => _isChanged;
            private set
            {
                // StateChanged is raised only on a real transition, so callers that need a command
                // refresh raise it themselves.
                if (_isChanged == value)
                {
                    return;
                }
                _isChanged = value;
                RaiseStateChanged();
            }
        }
        public string FilePath => _filePath;
        public HomeCommand UndoCommand { get; private set; }
        public HomeCommand RedoCommand { get; private set; }
        public event EventHandler StateChanged;

        public event EventHandler SchedulingReplaced;
        /// <summary>
        /// A standalone schedule has no estimate rows, so subscriptions are accepted and dropped
        /// and the event never fires.
        /// </summary>
        public event EventHandler SourceChanged
        {
            add { }
            remove { }
        }

        public void CreateNew()
        {
            Load(SchedulingFactory.CreateStandalone(), string.Empty, null);
        }

        public void CreateFrom(SchedulingModel scheduling)
        {
            Load(scheduling ?? SchedulingFactory.CreateStandalone(), string.Empty, null);
            // Load stored the given model as clean; clearing the baseline keeps the copied
            // schedule dirty until it is saved.
            _cleanContent = null;
            IsChanged = true;
        }

        public void Open(string path)
        {
            var content = File.ReadAllBytes(path);
            Load(ScheduleDocumentSerializer.FromBytes(content), path, content);
        }

        public void Recover(byte[] content, string originalPath)
        {
            byte[] onDisk = null;
            // Reading the original file is best effort: a missing, locked or unreadable file
            // leaves onDisk null.
            if (!string.IsNullOrEmpty(originalPath) && File.Exists(originalPath))
            {
                try { onDisk = File.ReadAllBytes(originalPath); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            Load(ScheduleDocumentSerializer.FromBytes(content), originalPath, onDisk);
            _cleanContent = null; // възстановената версия се счита за незапазена
            IsChanged = true;
        }

        public byte[] GetBytesForAutoSave()
        {
            return ScheduleDocumentSerializer.ToBytes(_scheduling);
        }

        public byte[] GetBytesForSaving()
        {
            // Flushing records pending edits as an undo step before the bytes are taken; the
            // autosave path leaves the timer running.
            FlushPendingSnapshot();
            return ScheduleDocumentSerializer.ToBytes(_scheduling);
        }

        public bool IsChangedOnDisk(string path)
        {
            // Returns false without a saved baseline, without a path, for a different file or for
            // a deleted file; otherwise it compares the whole content.
            if (_lastSavedContent == null || string.IsNullOrEmpty(_filePath))
            {
                return false;
            }
            if (!string.Equals(Path.GetFullPath(path), Path.GetFullPath(_filePath), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (!File.Exists(path))
            {
                return false;
            }
            return !File.ReadAllBytes(path).SequenceEqual(_lastSavedContent);
        }

        public void CommitSaved(string path, byte[] bytes)
        {
            _filePath = path ?? string.Empty;
            _lastSavedContent = bytes;
            _cleanContent = bytes;
            IsChanged = false;
            // Raised even when IsChanged was already false, so listeners see the new FilePath.
            RaiseStateChanged();
        }

        public void Unload()
        {
            Load(SchedulingFactory.CreateStandalone(), string.Empty, null);
        }

        /// <summary>
        /// The pending snapshot is dropped first so earlier edits add no step to the new document;
        /// DeepUpdate runs before Reset and ToBytes so the undo base and the clean baseline hold
        /// calculated values.
        /// </summary>
        private void Load(SchedulingModel scheduling, string path, byte[] savedContent)
        {
            StopPendingSnapshot();
            scheduling.IsStandalone = true;
            SchedulingCalculator.DeepUpdate(scheduling, null);
            _scheduling = scheduling;
            _filePath = path ?? string.Empty;
            _lastSavedContent = savedContent;
            _undo.Limit = UndoLimit();
            _undo.Reset(scheduling);
            _cleanContent = ScheduleDocumentSerializer.ToBytes(scheduling);
            // Set through the field, so StateChanged fires once below rather than also from the
            // setter.
            _isChanged = false;
            RaiseSchedulingReplaced();
            RaiseStateChanged();
        }

        private static int UndoLimit()
        {
            if (UndoRedoExtension.UndoStack == null)
            {
                return 50; // по подразбиране, когато няма инициализиран undo стек
            }
            // Clamped to at least 1, so a configured limit of 0 still keeps one undo step.
            return System.Math.Max(1, UndoRedoExtension.LimitUndoRedo);
        }

        /// <summary>
        /// Example: three edits 100 ms apart give a single snapshot 400 ms after the third.
        /// </summary>
        public void NotifyChanged()
        {
            IsChanged = true;
            _hasPendingSnapshot = true;
            _snapshotTimer.Stop();
            _snapshotTimer.Start();
            RaiseStateChanged();
        }

        public void NotifyViewChanged()
        {
            IsChanged = true;
        }

        private void FlushPendingSnapshot()
        {
            _snapshotTimer.Stop();
            if (!_hasPendingSnapshot)
            {
                return;
            }
            _hasPendingSnapshot = false;
            _undo.Push(_scheduling);
            RaiseStateChanged();
        }

        private void StopPendingSnapshot()
        {
            _snapshotTimer.Stop();
            _hasPendingSnapshot = false;
        }

        private void Undo()
        {
            FlushPendingSnapshot();
            Restore(_undo.Undo());
        }

        private void Redo()
        {
            FlushPendingSnapshot();
            Restore(_undo.Redo());
        }

        private void Restore(SchedulingModel snapshot)
        {
            if (snapshot == null)
            {
                return;
            }
            var selectedGuid = _scheduling.SelectedActivity?.Guid;
            snapshot.IsStandalone = true;
            SchedulingCalculator.DeepUpdate(snapshot, null);
            snapshot.SelectedActivity = snapshot.FindActivity(selectedGuid);
            _scheduling = snapshot;
            // Dirty when there is no baseline or the snapshot serializes differently from it, so
            // undoing back to the saved state clears IsChanged.
            IsChanged = _cleanContent == null
                        || !ScheduleDocumentSerializer.ToBytes(snapshot).SequenceEqual(_cleanContent);
            RaiseSchedulingReplaced();
            RaiseStateChanged();
        }

        private void RaiseSchedulingReplaced()
        {
            SchedulingReplaced?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseStateChanged()
        {
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
            StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
