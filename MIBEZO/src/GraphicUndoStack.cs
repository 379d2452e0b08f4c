/*
 * Keeps two bounded, static lists of graphic snapshots, one for plan views and one for elevations.
 * A push captures a snapshot built on the entry at the current one-based selection held in
 * Myglobals, discards every entry after that selection, appends it and drops the oldest beyond
 * MaxSteps. Restores take a one-based position and return false when it is out of range.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Archived plan/elevation snapshots for graphic-only commands.
    /// Runtime ETABS model data, result data, design data and member properties are never touched.
    /// </summary>
    public static class GraphicUndoStack
    {
        public const int MaxSteps = 50;

        private static readonly List<GraphicArchSnapshot> Plan = new List<GraphicArchSnapshot>();
        private static readonly List<GraphicArchSnapshot> Elev = new List<GraphicArchSnapshot>();

        public static int PlanCount { get { return Plan.Count; } }
        public static int ElevCount { get { return Elev.Count; } }

        public static void ClearPlan() { Plan.Clear(); }
        public static void ClearElev() { Elev.Clear(); }

        // ---- Captures. The snapshot is based on the archive entry at the selected position, if any. ----

        public static int PushPlan()
        {
            int sel = Myglobals.TempSelectedFileArch;
            // A selection of zero, or one past the list end, gives no base snapshot, so the
            // capture starts without one.
            GraphicArchSnapshot baseSnap = (sel >= 1 && sel <= Plan.Count) ? Plan[sel - 1] : null;
            return Push(Plan, GraphicArchSnapshot.CapturePlan(baseSnap));
        }

        public static int PushElev()
        {
            int sel = Myglobals.TempSelectedFileArchE;
            GraphicArchSnapshot baseSnap = (sel >= 1 && sel <= Elev.Count) ? Elev[sel - 1] : null;
            return Push(Elev, GraphicArchSnapshot.CaptureElev(baseSnap));
        }

        // ---- Restores (graphic only) ----

        public static bool TryRestorePlan(int oneBased)
        {
            if (oneBased < 1 || oneBased > Plan.Count) return false;
            Plan[oneBased - 1].RestorePlan();
            return true;
        }

        public static bool TryRestoreElev(int oneBased)
        {
            if (oneBased < 1 || oneBased > Elev.Count) return false;
            Elev[oneBased - 1].RestoreElev();
            return true;
        }

        private static int Push(List<GraphicArchSnapshot> stack, GraphicArchSnapshot snap)
        {
            // The selection decides the truncation: zero or less empties the list; for example,
            // selection 3 with 5 entries removes entries 4 and 5, so the new snapshot becomes
            // entry 4.
            int sel = ReferenceEquals(stack, Plan) ? Myglobals.TempSelectedFileArch : Myglobals.TempSelectedFileArchE;
            if (sel <= 0) stack.Clear();
            else if (sel < stack.Count) stack.RemoveRange(sel, stack.Count - sel);

            stack.Add(snap);
            while (stack.Count > MaxSteps) stack.RemoveAt(0);
            return stack.Count;
        }
    }
}
