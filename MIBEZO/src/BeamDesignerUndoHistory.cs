/*
 * Keeps an ordered list of snapshots with a one-based cursor, SelectedIndex, where 0 means empty
 * and N means the Nth snapshot is current. Push drops everything after the cursor, appends, moves
 * the cursor to the new end and trims the oldest entries beyond the cap. Undo goes down to the
 * first snapshot but not below it, and redo up to Count.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Linear undo/redo timeline of designer snapshots.
    /// </summary>
    public sealed class BeamDesignerUndoHistory
    {
        public const int DefaultMaxSteps = 50;

        private readonly int _maxSteps;
        private readonly List<byte[]> _snapshots = new List<byte[]>();

        public BeamDesignerUndoHistory(int maxSteps = DefaultMaxSteps)
        {
            // Fewer than two steps would leave nothing to undo to; for example 0 becomes 2.
            _maxSteps = Math.Max(2, maxSteps);
        }

        public int Count { get { return _snapshots.Count; } }
        public int SelectedIndex { get; private set; }
        public bool CanUndo { get { return SelectedIndex > 1; } }
        public bool CanRedo { get { return SelectedIndex > 0 && SelectedIndex < Count; } }

        public void Clear()
        {
            _snapshots.Clear();
            SelectedIndex = 0;
        }

        public void Push(byte[] snapshot)
        {
            if (snapshot == null) throw new ArgumentNullException("snapshot");

            // Example: 5 snapshots with the cursor at 2 removes entries 3 to 5, so the new push
            // becomes entry 3 and the redo branch is lost.
            if (SelectedIndex > 0 && SelectedIndex < _snapshots.Count)
                _snapshots.RemoveRange(SelectedIndex, _snapshots.Count - SelectedIndex);

            _snapshots.Add(snapshot);
            SelectedIndex = _snapshots.Count;

            // At the cap of 50, a push gives 51 entries and cursor 51; dropping the first leaves
            // 50 entries and cursor 50, still on the newest.
            while (_snapshots.Count > _maxSteps)
            {
                _snapshots.RemoveAt(0);
                SelectedIndex--;
            }

            if (SelectedIndex < 1 && _snapshots.Count > 0)
                SelectedIndex = _snapshots.Count;
        }

        public bool TryGetSelected(out byte[] snapshot)
        {
            snapshot = null;
            if (SelectedIndex < 1 || SelectedIndex > _snapshots.Count) return false;
            // Returns the stored array itself; the list copies neither on Push nor here.
            snapshot = _snapshots[SelectedIndex - 1];
            return snapshot != null;
        }

        public bool MoveToPrevious()
        {
            if (!CanUndo) return false;
            SelectedIndex--;
            return true;
        }

        public bool MoveToNext()
        {
            if (!CanRedo) return false;
            SelectedIndex++;
            return true;
        }
    }
}
