/*
 * Keeps schedule history as two lists of deep copies. The last entry of _undo is the latest stored
 * state, entries below it are undo steps, and _redo holds states stepped back from. Reset seeds
 * the history and Push records a state while dropping the redo branch. Undo and Redo move the top
 * entry between lists and return a fresh copy, so callers can change the result without touching
 * stored snapshots.
 */
using System.Collections.Generic;

namespace PEModel
{
	/// <summary>
	/// Bounded undo/redo stack for the scheduling model. Stores deep-copied
	/// snapshots; consecutive identical snapshots collapse into one entry.
	/// </summary>
	public sealed class ScheduleUndoStack
	{
		private readonly List<SchedulingModel> _undo = new List<SchedulingModel>();
		private readonly List<SchedulingModel> _redo = new List<SchedulingModel>();

		private int _limit = 50;

		public ScheduleUndoStack()
		{
		}

		public int Limit
		{
			get { return _limit; }
			set { _limit = value < 1 ? 1 : value; }
		}

		/// <summary>
		/// The top entry is the current state, not a step, so a single entry means zero undos.
		/// </summary>
		public int UndoCount { get { return _undo.Count > 0 ? _undo.Count - 1 : 0; } }

		public int RedoCount { get { return _redo.Count; } }

		/// <summary>Starts a fresh history (on scheduling attach).</summary>
		public void Reset(SchedulingModel current)
		{
			_undo.Clear();
			_redo.Clear();

			if (current != null) _undo.Add(current.CloneThis());
		}

		/// <summary>
		/// Pushes the current state as a single undo step (call it right
		/// before mutating the model).
		/// </summary>
		public bool Push(SchedulingModel current)
		{
			if (current == null) return false;

			if (_undo.Count > 0 && _undo[_undo.Count - 1].ContentEquals(current)) return false;

			_redo.Clear();
			// The loop below keeps at most Limit + 1 entries by dropping the oldest: with Limit 50
			// there are 51 entries and 50 undo steps.
			_undo.Add(current.CloneThis());

			while (_undo.Count > _limit + 1) _undo.RemoveAt(0);

			return true;
		}

		public SchedulingModel Undo()
		{
			// With only the current state left there is nothing to undo, and null is returned.
			if (_undo.Count < 2) return null;

			SchedulingModel last = _undo[_undo.Count - 1];
			_undo.RemoveAt(_undo.Count - 1);
			_redo.Add(last);

			return _undo[_undo.Count - 1].CloneThis();
		}

		public SchedulingModel Redo()
		{
			if (_redo.Count == 0) return null;

			SchedulingModel next = _redo[_redo.Count - 1];
			_redo.RemoveAt(_redo.Count - 1);
			_undo.Add(next);

			return next.CloneThis();
		}
	}
}
