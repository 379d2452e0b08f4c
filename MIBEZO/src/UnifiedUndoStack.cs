using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Unified Undo / Redo arrow buttons.
    /// A compact kind log keeps the order of Plan archive / Elev archive / Object actions.
    /// </summary>
    public static class UnifiedUndoStack
    {
        public const int MaxSteps = 80;

        private const int KindObject = 0;
        private const int KindPlan = 1;
        private const int KindElev = 2;

        /// <summary>Ordered log of the kinds of actions performed.</summary>
        private static readonly List<int> Kinds = new List<int>();
        /// <summary>Current position in the kind log (number of entries that are done).</summary>
        public static int Selected;

        public static int Count { get { return Kinds.Count; } }

        public static void Clear()
        {
            Kinds.Clear();
            Selected = 0;
        }

        /// <summary>
        /// Call once at the start of Create Line, Plan DrawTime>0, Elev DrawTime>0.
        /// Mirrors the old per-stack TempSelectedFile guard (plan/elev > 1 ; object > 1).
        /// </summary>
        public static void Note(int kind)
        {
            int sel = kind == KindPlan ? Myglobals.TempSelectedFileArch
                    : kind == KindElev ? Myglobals.TempSelectedFileArchE
                    : Myglobals.TempSelectedFile;
            // Positions 0 and 1 record nothing, so the first capture of a stack gets no log entry.
            if (sel <= 1) return;

            // A new action after undoing drops the undone tail, the same way the snapshot stacks
            // drop their redo branch.
            if (Selected < Kinds.Count) Kinds.RemoveRange(Selected, Kinds.Count - Selected);
            Kinds.Add(kind);
            while (Kinds.Count > MaxSteps) Kinds.RemoveAt(0);
            Selected = Kinds.Count;
        }

        public static bool CanUndo
        {
            get
            {
                // Scans back from the current position and skips entries whose own stack can no
                // longer step, so the button matches what TryPopUndo would find.
                for (int i = Selected; i >= 1; i--)
                    if (DomainCanUndo(Kinds[i - 1])) return true;
                return false;
            }
        }

        public static bool CanRedo
        {
            get
            {
                for (int i = Selected + 1; i <= Kinds.Count; i++)
                    if (DomainCanRedo(Kinds[i - 1])) return true;
                return false;
            }
        }

        public static bool TryPopUndo(out int kind)
        {
            kind = KindObject;
            // Skipped entries are consumed: Selected moves past them even when nothing is undone,
            // and stays at 0 on failure.
            while (Selected >= 1)
            {
                kind = Kinds[Selected - 1];
                Selected--;
                if (DomainCanUndo(kind)) return true;
            }
            return false;
        }

        public static bool TryPopRedo(out int kind)
        {
            kind = KindObject;
            while (Selected < Kinds.Count)
            {
                // Selected is advanced before reading, so Kinds[Selected - 1] is the entry being
                // redone.
                Selected++;
                kind = Kinds[Selected - 1];
                if (DomainCanRedo(kind)) return true;
            }
            return false;
        }

        // Same positional predicates as the original three buttons.
        public static bool DomainCanUndo(int kind)
        {
            if (kind == KindPlan) return Myglobals.TempSelectedFileArch - 1 > 0;
            if (kind == KindElev) return Myglobals.TempSelectedFileArchE - 1 > 0;
            // Any kind that is neither plan nor elevation is treated as an object action.
            return Myglobals.StructureIsBlocked == 0 && Myglobals.TempSelectedFile - 1 > 0;
        }

        public static bool DomainCanRedo(int kind)
        {
            if (kind == KindPlan) return Myglobals.TempSelectedFileArch + 1 <= Myglobals.TempFileArch;
            if (kind == KindElev) return Myglobals.TempSelectedFileArchE + 1 <= Myglobals.TempFileArchE;
            // Object redo is refused whenever IfAnalysis is non-zero.
            return Myglobals.IfAnalysis == 0 && !(Myglobals.TempSelectedFile + 1 > Myglobals.TempFile);
        }
    }
}
