/*
 * Keeps a single undo and redo history for one EstimatingModel and stores each step as a full copy
 * made through EstimatingFactory.CopyTo. Init binds the model and creates both stacks. Callers
 * then report each edit through AddChange, which records the first edit at once and merges later
 * edits into one snapshot, taken when a 400 ms dispatcher timer runs out with no further edit.
 * Undo and Redo first flush any pending snapshot, move copies between the stacks, overwrite the
 * live model in place and reselect the row with the same path or a nearby one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using PECore;

namespace PEModel
{
    /// <summary>
    /// Клас, съдържащ всички функционалности за Редо-Undo.
    /// </summary>
    public static class UndoRedoExtension
    {
        /// <summary>
        /// The live model that snapshots are taken from and restored into; it is set by Init.
        /// </summary>
        private static EstimatingModel _estimatingModel;
        private static bool _isOn;
        /// <summary>
        /// True while an edit has been reported but not yet copied to the undo stack; such an edit
        /// counts as one extra undo step.
        /// </summary>
        private static bool _hasPendingSnapshot;
        private static DispatcherTimer _pendingSnapshotTimer;
        /// <summary>
        /// The quiet period in milliseconds that ends a burst of edits; each new edit restarts it.
        /// </summary>
        private const int SnapshotDelayInMs = 400;

        /// <summary>
        /// Задава/връща максималния брой записи в единия(Undo и Redo) стек.
        /// </summary>
        public static int LimitUndoRedo
        {
            get
            {
                return UndoStack.StackLimit;
            }

            set
            {
                // Negative values and calls made before Init are ignored, and both stacks always
                // get the same limit.
                if (UndoStack != null && RedoStack != null && value >= 0)
                {
                    UndoStack.StackLimit = value;
                    RedoStack.StackLimit = value;

                    RaiseChange();
                }
            }
        }

        /// <summary>
        /// Определя дали е включено отчитането на Undo-Redo извиквания.
        /// </summary>
        public static bool IsOn
        {
            get
            {
                // A limit of zero turns the history off whatever _isOn holds, so AddChange, Undo
                // and Redo all return early.
                if (LimitUndoRedo == 0) { return false; }
					
				return _isOn;
            }

            set
            {
                _isOn = value;
            }
        }
        /// <summary>
        /// Стекът за връщане на промени.
        /// Когато е зададано LimitUndoRedo = 0 стека няма да се запълва.
        /// </summary>
        public static StackList<EstimatingModel> UndoStack { get; set; }

        /// <summary>
        /// Стекът за възтановяване на върнати промени.
        /// Когато е зададано LimitUndoRedo = 0 стека няма да се запълва.
        /// </summary>
        public static StackList<EstimatingModel> RedoStack { get; set; }

        public static event EventHandler StackIsChanged;
        public static event EventHandler ModelRestored;

        /// <summary>
        /// Бройка в Undo стека.
        /// </summary>
        public static int UndoCount
        {
            get
            {
                if (UndoStack == null) { return 0; }

                // The bottom entry is the state that the last undo returns to, so it is not
                // counted, while a pending burst counts as one step. Example: three stack entries
                // plus a pending edit give 3 - 1 + 1 = 3.
                var pendingCount = _hasPendingSnapshot ? 1 : 0;
                return UndoStack.Count - 1 + pendingCount;
            }
        }

        /// <summary>
        /// Бройка в Redo стека.
        /// </summary>
        public static int RedoCount
        {
            get
            {
                if (RedoStack != null)
                {
                    return RedoStack.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Инициализиране на статичните потребителски стекове. 
        /// </summary>
        public static void Init(EstimatingModel estimatingModel)
        {
            // Calling Init again replaces both stacks, so any earlier history is dropped.
            _estimatingModel = estimatingModel;

            UndoStack = new StackList<EstimatingModel>();
            RedoStack = new StackList<EstimatingModel>();
            _hasPendingSnapshot = false;
            IsOn = true;
            RaiseChange();
        }

        /// <summary>
        /// Изчистване на системните Redo-Undo стекове.
        /// </summary>
        public static void Clear()
        {
            // The timer is stopped first so that a queued tick cannot push a snapshot into the
            // emptied stacks.
            StopPendingTimer();
            _hasPendingSnapshot = false;
            UndoStack.Clear();
            RedoStack.Clear();
            RaiseChange();
        }

        /// <summary>
        /// Метод за добвяне на промени, който трябва да се извиква когато се извърши нова промяна в модела.
        /// </summary>
        public static void AddChange()
        {
            if (!IsOn) { return; }
            if (UndoStack == null || RedoStack == null) { return; }
            // A new edit starts a new branch, so states that were undone can no longer be redone.
            if (RedoStack.Count > 0) { RedoStack.Clear(); }

            // When the stack is empty, the current state is copied at once so that Undo has an
            // entry to return to. Later edits only mark a pending snapshot and restart the timer.
            if (UndoStack.Count == 0)
            {
                PushSnapshot();
                RaiseChange();

                return;
            }

            _hasPendingSnapshot = true;
            RestartPendingTimer();
            RaiseChange();
        }

        /// <summary>
        /// Записва незавършено snapshot състояние преди действия като Undo/Redo/Save/Export.
        /// </summary>
        public static void FlushPendingSnapshot()
        {
            StopPendingTimer();

            // When no edit is pending, nothing is pushed, so calling this often, for example
            // before each save, adds no duplicate entries.
            if (!_hasPendingSnapshot) { return; }

            _hasPendingSnapshot = false;
            PushSnapshot();
            RaiseChange();
        }

        /// <summary>
        /// Извикване на отмяна на последна промяна.
        /// </summary>
        public static void Undo()
        {
            if (!IsOn) { return; }
            // Flushing first turns recent edits into their own entry, so Undo steps back from them
            // and not from an older state.
            FlushPendingSnapshot();
            if (UndoStack == null || !UndoStack.Any()) { return; }
            // At least two entries are needed: the entry at index 0 moves to the redo stack, and
            // the next one is loaded into the live model.
            if (UndoStack.Count <= 1) { return; }

            // The path is read before the copy, because CopyTo replaces the rows and the selected
            // row with clones.
            var selectedPath = _estimatingModel.SelectedRow?.Path;
            var stageModel = new EstimatingModel();
            // A separate copy goes onto the redo stack, so the entry stored there is not the live
            // model.
            EstimatingFactory.CopyTo(UndoStack[0], stageModel);
            UndoStack.Remove(UndoStack[0]);
            RedoStack.Push(stageModel);
            EstimatingFactory.CopyTo(UndoStack[0], _estimatingModel);

            // CopyTo sets the selected resource to a separate clone that is not found in the
            // restored rows, so the selected resource is cleared.
            _estimatingModel.SelectedResource = null;
            _estimatingModel.DeepUpdate();
            RestoreSelection(selectedPath);
            RaiseChange();
            RaiseRestored();
        }

        /// <summary>
        /// Извикване на възтановяване на последна върнатата промяна.
        /// </summary>
        public static void Redo()
        {
            if (!IsOn) { return; }
            FlushPendingSnapshot();
            if (RedoStack == null || !RedoStack.Any()) { return; }

            var selectedPath = _estimatingModel.SelectedRow?.Path;
            var stageModel = new EstimatingModel();
            // The entry is copied into stageModel, which is pushed onto the undo stack and then
            // copied again into the live model. The stored entry and the live model therefore stay
            // separate objects.
            EstimatingFactory.CopyTo(RedoStack[0], stageModel);
            RedoStack.Remove(RedoStack[0]);
            UndoStack.Push(stageModel);
            EstimatingFactory.CopyTo(stageModel, _estimatingModel);

            _estimatingModel.SelectedResource = null;
            _estimatingModel.DeepUpdate();
            RestoreSelection(selectedPath);
            RaiseChange();
            RaiseRestored();
        }

        private static void PushSnapshot()
        {
            using (PECore.PerfTrace.Measure("Undo снимка"))
            {
                var stageModel = new EstimatingModel();
                // The copy is taken from the live model as it is now, so a snapshot flushed by the
                // timer holds the state after the last edit of the burst.
                EstimatingFactory.CopyTo(_estimatingModel, stageModel);
                UndoStack.Push(stageModel);
            }
        }

        private static void RestartPendingTimer()
        {
            var app = Application.Current;
            // Without a WPF Application there is no dispatcher to time on, so the snapshot is
            // taken at once.
            if (app == null)
            {
                FlushPendingSnapshot();
                return;
            }

            // A DispatcherTimer is used from the thread that owns the dispatcher, so calls made on
            // other threads are queued there.
            if (!app.Dispatcher.CheckAccess())
            {
                app.Dispatcher.BeginInvoke(new Action(RestartPendingTimer));
                return;
            }

            // The timer is created once and kept, and its Tick handler flushes the pending
            // snapshot.
            if (_pendingSnapshotTimer == null)
            {
                _pendingSnapshotTimer = new DispatcherTimer(DispatcherPriority.Background);
                _pendingSnapshotTimer.Interval = TimeSpan.FromMilliseconds(SnapshotDelayInMs);
                _pendingSnapshotTimer.Tick += (sender, e) => FlushPendingSnapshot();
            }

            // Stop followed by Start restarts the full interval. Example: edits at 0, 200 and 500
            // ms end in one snapshot at about 900 ms.
            _pendingSnapshotTimer.Stop();
            _pendingSnapshotTimer.Start();
        }

        private static void StopPendingTimer()
        {
            _pendingSnapshotTimer?.Stop();
        }

        private static void RestoreSelection(string selectedPath)
        {
            if (string.IsNullOrEmpty(selectedPath))
            {
                _estimatingModel.SelectedRow = null;
                return;
            }

            // When the old path no longer exists, StepBack walks to earlier siblings and then to
            // the parent until a row is found. If the path runs out, no row is selected. Example:
            // "2.3" tries "2.2", "2.1", "2" and "1", then ends with null.
            var foundRow = FindRowByPath(selectedPath);
            while (foundRow == null && !string.IsNullOrEmpty(selectedPath))
            {
                selectedPath = StepBack(selectedPath);
                foundRow = FindRowByPath(selectedPath);
            }

            _estimatingModel.SelectedRow = foundRow;
        }

        private static RowBase FindRowByPath(string path)
        {
            if (string.IsNullOrEmpty(path)) { return null; }

            RowBase foundRow = null;
            // The callback keeps only the first row with a matching Path and ignores later
            // matches.
            EstimatingIteratorHelper.Iterate(_estimatingModel, row =>
            {
                if (foundRow == null && row.Path == path)
                {
                    foundRow = row;
                }
            });

            return foundRow;
        }

        private static string StepBack(string path)
        {
            var dotPos = path.LastIndexOf('.');
            var tail = dotPos >= 0 ? path.Substring(dotPos + 1) : path;
            int number;
            // A last segment that is not a whole number ends the search with an empty path.
            if (!int.TryParse(tail, out number)) { return string.Empty; }

            // Example: "3.2" becomes "3.1", "3.1" becomes "3", "4" becomes "3", and "1" becomes an
            // empty string.
            if (number > 1)
            {
                var prefix = dotPos >= 0 ? path.Substring(0, dotPos + 1) : string.Empty;
                return prefix + (number - 1).ToString();
            }

            return dotPos >= 0 ? path.Substring(0, dotPos) : string.Empty;
        }

        private static void RaiseChange()
        {
            // The sender is null because the class is static; listeners learn only that the stacks
            // or counts changed.
            StackIsChanged?.Invoke(null, EventArgs.Empty);
        }

        private static void RaiseRestored()
        {
            ModelRestored?.Invoke(null, EventArgs.Empty);
        }
    }
}
