using System;
using System.IO;

namespace MIBEZO
{
    /// <summary>
    /// UI-agnostic undo stack for SectionDesigner. Undo/Redo are intent-driven only:
    /// the caller supplies snapshot reader/writer lambdas and the stack owns path/index/count bookkeeping.
    /// </summary>
    public sealed class SectionDesignerUndoStack
    {
        /// <summary>
        /// Slots are 1-based: index 0 is never written by Reset or Push, so at most 999 snapshots
        /// fit.
        /// </summary>
        private readonly string[] _paths = new string[1000];
        private readonly string[] _snapshots = new string[1000];
        private int _count;
        private int _selected;

        public int Count { get { return _count; } }
        public int Selected { get { return _selected; } }
        /// <summary>Path of the snapshot currently selected, or null when none is selected.</summary>
        public string CurrentPath { get { return _selected < 1 || _selected > _count ? null : _paths[_selected]; } }
        public string CurrentSnapshot { get { return _selected < 1 || _selected > _count ? null : _snapshots[_selected]; } }

        /// <summary>Reset history and write the initial snapshot.</summary>
        public void Reset(string applicationDataRoot, Action writeSnapshot)
        {
            if (writeSnapshot == null) throw new ArgumentNullException("writeSnapshot");
            string dir = Path.Combine(applicationDataRoot ?? string.Empty, "TempFilesSection");
            Directory.CreateDirectory(dir);
            _count = 1;
            _selected = 1;
            _paths[1] = Path.Combine(dir, "1.txt");
            writeSnapshot();
        }

        /// <summary>Appends a new snapshot slot and writes it; does nothing once the history is full.</summary>
        public void Push(string applicationDataRoot, Action writeSnapshot)
        {
            if (writeSnapshot == null) throw new ArgumentNullException("writeSnapshot");
            string dir = Path.Combine(applicationDataRoot ?? string.Empty, "TempFilesSection");
            Directory.CreateDirectory(dir);
            // Pushing after an undo drops the undone states, as in PushSnapshot.
            if (_selected < _count) _count = _selected;
            // Full history is a silent no-op: selection stays unchanged and writeSnapshot is not
            // called.
            if (_count >= _paths.Length - 1) return;
            ++_count;
            _selected = _count;
            // The selection is moved before the callback so writeSnapshot can read CurrentPath for
            // its target file, e.g. the third edit writes to "3.txt".
            _paths[_selected] = Path.Combine(dir, _selected + ".txt");
            writeSnapshot();
        }

        /// <summary>Snapshot-string twin of Push: drops the redo chain, then stores the snapshot with an optional path.</summary>
        public void PushSnapshot(string snapshot, string optionalPath = null)
        {
            // Pushing after an undo discards every later state, so redo is no longer possible from
            // here.
            if (_selected < _count)
            {
                for (int index = _selected + 1; index <= _count; ++index)
                {
                    _snapshots[index] = null;
                    _paths[index] = null;
                }
                _count = _selected;
            }
            // The redo chain is already cut before this check, so a push into a full history still
            // drops redo entries.
            if (_count >= _snapshots.Length - 1) return;
            ++_count;
            _selected = _count;
            _snapshots[_selected] = snapshot;
            _paths[_selected] = optionalPath;
        }

        public bool CanUndo { get { return _selected > 1; } }
        public bool CanRedo { get { return _selected < _count; } }

        public bool Undo(Action readSnapshot)
        {
            if (!CanUndo || readSnapshot == null) return false;
            // The selection moves before the callback so readSnapshot sees the earlier state
            // through CurrentPath or CurrentSnapshot.
            --_selected;
            readSnapshot();
            return true;
        }

        public bool Redo(Action readSnapshot)
        {
            if (!CanRedo || readSnapshot == null) return false;
            ++_selected;
            readSnapshot();
            return true;
        }

        /// <summary>String-snapshot undo. Returns false if none.</summary>
        public bool UndoSnapshot(out string snapshot)
        {
            snapshot = null;
            if (!CanUndo) return false;
            // The selection still moves when the slot holds no string, so a false result can
            // follow a changed Selected.
            --_selected;
            snapshot = _snapshots[_selected];
            return snapshot != null;
        }

        public bool RedoSnapshot(out string snapshot)
        {
            snapshot = null;
            if (!CanRedo) return false;
            ++_selected;
            snapshot = _snapshots[_selected];
            return snapshot != null;
        }

        /// <summary>Mirror stack state into legacy tempFile/tempSelected/tempFileName form fields.</summary>
        public void SyncLegacy(out int tempFile, out int tempSelected, string[] tempFileName)
        {
            tempFile = _count;
            tempSelected = _selected;
            if (tempFileName == null) return;
            int limit = Math.Min(_paths.Length, tempFileName.Length);
            // Copies from index 0, so the legacy array must use the same 1-based layout.
            for (int index = 0; index < limit; ++index) tempFileName[index] = _paths[index];
        }

        public void LoadLegacy(int tempFile, int tempSelected, string[] tempFileName)
        {
            // Values are taken as given; a count above 999 makes CurrentPath and Push index past
            // the arrays.
            _count = tempFile;
            _selected = tempSelected;
            if (tempFileName == null) return;
            int limit = Math.Min(_paths.Length, tempFileName.Length);
            for (int index = 0; index < limit; ++index) _paths[index] = tempFileName[index];
        }
    }
}
