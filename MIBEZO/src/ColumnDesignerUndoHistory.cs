using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Step-limited undo/redo history for Column Designer recipe changes.
    ///
    /// Handles ONLY in-memory recipe snapshots. It does not touch ETABS models,
    /// AutoCAD drawings, or shadow jobs, so failed UI interactions can be undone
    /// without triggering any solver, drawing, or mutation workflows.
    /// </summary>
    public sealed class ColumnDesignerUndoHistory
    {
        public const int DefaultMaxSteps = 50;

        private readonly int _maxSteps;
        private readonly List<byte[]> _snapshots = new List<byte[]>();

        public ColumnDesignerUndoHistory(int maxSteps = DefaultMaxSteps)
        {
            // A floor of 2 keeps a base state plus one step, so at least one undo is always
            // possible.
            _maxSteps = Math.Max(2, maxSteps);
        }

        public int Count => _snapshots.Count;
        /// <summary>
        /// One-based position of the current snapshot (its list index is SelectedIndex - 1). Zero
        /// means the history is empty.
        /// </summary>
        public int SelectedIndex { get; private set; }
        /// <summary>
        /// Undo stops at index 1, so the first snapshot always stays as the base state and undo
        /// never reaches the empty position.
        /// </summary>
        public bool CanUndo => SelectedIndex > 1;
        /// <summary>
        /// SelectedIndex equal to Count means the newest snapshot is already selected.
        /// </summary>
        public bool CanRedo => SelectedIndex > 0 && SelectedIndex < Count;

        public void Clear()
        {
            _snapshots.Clear();
            SelectedIndex = 0;
        }

        public void Push(byte[] snapshot)
        {
            if (snapshot == null) throw new ArgumentNullException(nameof(snapshot));

            // Applying a new action after undo discards the redo tail, matching normal editor behavior.
            if (SelectedIndex > 0 && SelectedIndex < _snapshots.Count)
                _snapshots.RemoveRange(SelectedIndex, _snapshots.Count - SelectedIndex);

            _snapshots.Add(snapshot);
            SelectedIndex = _snapshots.Count;

            while (_snapshots.Count > _maxSteps)
            {
                _snapshots.RemoveAt(0);
                // Dropping from the front shifts every entry left. With 50 steps, adding a 51st
                // makes the index 51; removing the oldest brings it back to 50.
                SelectedIndex--;
            }
            if (SelectedIndex < 1 && _snapshots.Count > 0) SelectedIndex = _snapshots.Count;
        }

        public bool TryGetSelected(out byte[] snapshot)
        {
            snapshot = null;
            if (SelectedIndex < 1 || SelectedIndex > _snapshots.Count) return false;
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
