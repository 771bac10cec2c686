/*
 * Keeps a process-wide history of full snapshots of one EstimatingModel in two StackList stacks,
 * one for undo and one for redo. Init must run first: it binds the model, creates empty stacks and
 * turns the history on; until then both stacks are null. AddChange pushes a copy of the current
 * state and drops the redo history. Undo and Redo copy a snapshot back into the bound model object
 * itself, so references to that model stay valid. StackIsChanged fires after each change to the
 * stacks.
 */
using PECore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PEModel5
{
    /// <summary>
    /// Обработва логиката на Undo/Redo
    /// </summary>
    public static class UndoRedoExtension
    {
        /// <summary>
        /// This is the live model that snapshots are taken from and restored into.
        /// </summary>
        private static EstimatingModel _estimatingModel;
        private static bool _isOn = false;

        /// <summary>
        /// Връща или задава броят на нивата
        /// на ВърРа
        /// </summary>
        public static int LimitUndoRedo
        {
            get { return UndoStack.StackLimit; }
            set
            {
                // The setter does nothing before Init, when the stacks are null, or for negative
                // values. Both stacks always receive the same limit.
                if (UndoStack != null && RedoStack != null && value >= 0)
                {
                    UndoStack.StackLimit = value;
                    RedoStack.StackLimit = value;
                    RaiseChange();
                }
            }
        }

        /// <summary>
        /// Връща или задава начин на функционаланост на ВърРа
        /// </summary>
        public static bool IsOn
        {
            get
            {
                // A limit of 0 turns the history off whatever _isOn holds.
                if (LimitUndoRedo == 0)
                {
                    return false;
                }
                return _isOn;
            }
            set
            {
                _isOn = value;
            }
        }

        /// <summary>
        /// Връща или задава стека с ВърРа стойности на изчислителния модела.
        /// </summary>
        public static StackList<EstimatingModel> UndoStack { get; set; }
        
        /// <summary>
        /// Връща или задава стека с НаТърРа стойности на изчислителния модела.
        /// </summary>
        public static StackList<EstimatingModel> RedoStack { get; set; }

        /// <summary>
        /// Събитие за промяна в стековете от ВърРа.
        /// </summary>
        public static event EventHandler StackIsChanged;

        /// <summary>
        /// Връща броя елементи в стека за ВърРа.
        /// </summary>
        public static int UndoCount
        {
            get
            {
                if (UndoStack != null)
                {
                    // One undo entry mirrors the current state, so it is not counted as a step.
                    // Example: three snapshots give an UndoCount of 2.
                    return UndoStack.Count - 1;
                }
                return 0;
            }
        }
        /// <summary>
        /// Връща броя елементи в стека за НаТърРа.
        /// </summary>
        public static int RedoCount
        {
            get
            {
                if (RedoStack != null)
                {
                    return RedoStack.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Инициализира ВърРа с нови стойности на стековете за ВърРа и НаТърРа и инициализира основният изчислителен модел.
        /// </summary>
        /// <param name="estimatingModel">основен изчислителен модел.</param>
        public static void Init(EstimatingModel estimatingModel)
        {
            _estimatingModel = estimatingModel;
            UndoStack = new StackList<EstimatingModel>();
            RedoStack = new StackList<EstimatingModel>();
            IsOn = true;
            RaiseChange();
        }

        /// <summary>
        /// Изчиства стековете за ВърРа.
        /// </summary>
        public static void Clear()
        {
            UndoStack.Clear();
            RedoStack.Clear();
            RaiseChange();
        }

        /// <summary>
        /// Добавя промяна в стека за ВърРа.
        /// </summary>
        public static void AddChange()
        {
            if (!IsOn)
            {
                return;
            }
            // The snapshot goes into a new model through CopyTo, instead of pushing the live
            // instance that later edits keep changing.
            EstimatingModel estimatingModel = new EstimatingModel();
            EstimatingFactory.CopyTo(_estimatingModel, estimatingModel);
            UndoStack.Push(estimatingModel);
            // A new change discards any redo path.
            if (RedoStack.Count > 0)
            {
                RedoStack.Clear();
            }
            RaiseChange();
        }

        /// <summary>
        /// Връща стойноста от стека за ВърРа.
        /// </summary>
        public static void Undo()
        {
            if (!IsOn)
            {
                return;
            }
            if (!UndoStack.Any())
            {
                return;
            }
            // At least two entries are needed. The entry at index 0 matches the current state, so
            // it moves to RedoStack and the next entry is copied into the live model.
            if (UndoStack.Count <= 1)
            {
                return;
            }
            EstimatingModel redoModel = new EstimatingModel();
            EstimatingFactory.CopyTo(UndoStack[0], redoModel);
            UndoStack.Remove(UndoStack[0]);
            RedoStack.Push(redoModel);
            EstimatingFactory.CopyTo(UndoStack[0], _estimatingModel);
            // The selected resource is cleared, and DeepUpdate runs on the restored model.
            _estimatingModel.SelectedResource = null;
            _estimatingModel.DeepUpdate();
            RaiseChange();
        }

        /// <summary>
        /// Връща стойноста от стека за НаТърРа.
        /// </summary>
        public static void Redo()
        {
            if (!IsOn)
            {
                return;
            }
            if (!RedoStack.Any())
            {
                return;
            }
            // The redone snapshot is pushed onto UndoStack before being copied into the live
            // model, so UndoStack keeps an entry that matches the current state.
            EstimatingModel undoModel = new EstimatingModel();
            EstimatingFactory.CopyTo(RedoStack[0], undoModel);
            RedoStack.Remove(RedoStack[0]);
            UndoStack.Push(undoModel);
            EstimatingFactory.CopyTo(undoModel, _estimatingModel);
            _estimatingModel.SelectedResource = null;
            _estimatingModel.DeepUpdate();
            RaiseChange();
        }

        private static void RaiseChange()
        {
            EventHandler handler = StackIsChanged;
            if (handler != null)
            {
                // The sender is null because the event is raised from a static class.
                handler(null, EventArgs.Empty);
            }
        }
    }
}
