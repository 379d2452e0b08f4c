/*
 * Gives 1-based, index-style access to the shell elements and arch-wall sections held in the
 * shared StructuralModelStore singleton. Reads look an item up and fall back to 0, null or an
 * empty string when the index, list entry or sub-object is missing. Writes first grow the element
 * list, the per-element list or a lazy sub-object so that the target slot exists. The small
 * coordinate arrays are bounded by the slot constants, and index 0 in them is never read or
 * written. The three ArchWall facade classes wrap a getter and setter delegate in an indexer, so
 * one section field can be used like an array whose writes create the section and mark the store
 * dirty.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static class ShellStoreAccess
    {
        /// <summary>
        /// The slot counts come in two kinds. The joint, load, group and mesh-line counts are
        /// inclusive upper limits for 1-based indices. The axis, envelope and shape counts are
        /// array lengths, so their usable indices run from 1 to the count minus 1, as the clamp
        /// helpers and bounds checks below show.
        /// </summary>
        public const int JointSlots = 200;
        public const int LoadSlots = 101;
        public const int MeshLineSlots = 100;
        public const int AxisSlots = 4;
        public const int EnvelopeSlots = 5;
        public const int ShapeSlots = 6;
        public const int GroupInSlots = 20;

        /// <summary>
        /// Zero and negative indices return false before the store is touched, so the collection
        /// only receives 1-based lookups; shell is null whenever the index is rejected here.
        /// </summary>
        public static bool TryGetShell(int oneBasedIndex, out StructuralShellElement shell)
        {
            shell = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.ShellElements.TryGet(oneBasedIndex, out shell);
        }

        public static void EnsureShellCapacity(int count)
        {
            // Growth only ever adds: a count at or below the current size, or at or below zero,
            // leaves the list unchanged. New elements are appended through a factory lambda that
            // stamps the index it receives into Index, so a count of 5 on a list of 2 appends
            // three elements.
            if (count <= 0) return;
            var list = StructuralModelStore.Instance.Model.ShellElements;
            while (list.Count < count) list.Add(index => new StructuralShellElement { Index = index });
        }

        public static StructuralShellElement EnsureShell(int oneBasedIndex)
        {
            // Unlike TryGetShell, a non-positive index throws here instead of failing quietly.
            // Capacity grows to the index itself, so EnsureShell(7) on an empty list creates
            // elements 1 through 7 and returns the seventh. Nothing in this method marks the store
            // dirty.
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex), "AMS uses 1-based shell indexing.");
            EnsureShellCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.ShellElements[oneBasedIndex];
        }

        internal static void ClearShells()
        {
            // PierLabelCatalog is emptied together with the shells, and the store is marked dirty
            // afterwards so that the change is recorded.
            StructuralModelStore.Instance.Model.ShellElements.Clear();
            PierLabelCatalog.Clear();
            MarkDirty();
        }

        internal static void MarkDirty()
        {
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Takes the larger of the legacy allocator's required array length and the element count
        /// plus one. The plus one keeps the highest 1-based index addressable, so 12 shells give a
        /// length of at least 13.
        /// </summary>
        internal static int ShellFacadeLength => Math.Max(ModelLimits.RequiredArrayLength(LegacyShellAllocator.Capacity), StructuralModelStore.Instance.Model.ShellElements.Count + 1);
        /// <summary>
        /// These four clamps pin a raw index into 0 to Slots inclusive, so ClampJointSlot(250)
        /// gives 200 and ClampJointSlot(-3) gives 0.
        /// </summary>
        internal static int ClampJointSlot(int index) => index < 0 ? 0 : (index > JointSlots ? JointSlots : index);
        internal static int ClampLoadSlot(int index) => index < 0 ? 0 : (index > LoadSlots ? LoadSlots : index);
        internal static int ClampGroupInSlot(int index) => index < 0 ? 0 : (index > GroupInSlots ? GroupInSlots : index);
        /// <summary>
        /// The axis, envelope and shape clamps stop at Slots minus 1 instead, to match arrays of
        /// Slots entries: ClampAxisSlot(7) gives 3 and ClampShapeSlot(6) gives 5.
        /// </summary>
        internal static int ClampAxisSlot(int index) => index < 0 ? 0 : (index >= AxisSlots ? AxisSlots - 1 : index);
        internal static int ClampEnvelopeSlot(int index) => index < 0 ? 0 : (index >= EnvelopeSlots ? EnvelopeSlots - 1 : index);
        internal static int ClampMeshLineSlot(int index) => index < 0 ? 0 : (index > MeshLineSlots ? MeshLineSlots : index);
        internal static int ClampShapeSlot(int index) => index < 0 ? 0 : (index >= ShapeSlots ? ShapeSlots - 1 : index);

        internal static void ResizeJointIndices(StructuralShellElement shell, int count)
        {
            // Sets the joint list to exactly count entries by padding with 0 at the end or
            // dropping trailing entries. A null list is created first so that later lookups can
            // index it.
            if (shell.JointIndices == null) shell.JointIndices = new List<int>();
            while (shell.JointIndices.Count < count) shell.JointIndices.Add(0);
            while (shell.JointIndices.Count > count) shell.JointIndices.RemoveAt(shell.JointIndices.Count - 1);
        }

        internal static int GetJointIndex(StructuralShellElement shell, int jointSlot)
        {
            // Slot numbers are 1-based and map to list position slot minus 1. A slot outside
            // 1..Count, or a null list, reads as 0 without growing the list, so a 0 result cannot
            // tell an unset slot from a stored 0.
            if (jointSlot < 1 || shell.JointIndices == null || jointSlot > shell.JointIndices.Count) return 0;
            return shell.JointIndices[jointSlot - 1];
        }

        internal static void SetJointIndex(StructuralShellElement shell, int jointSlot, int value)
        {
            // A slot of 0 or below is ignored silently. Higher slots pad the list with zeros
            // first, so setting slot 4 on a two-entry list leaves slot 3 at 0.
            if (jointSlot < 1) return;
            if (shell.JointIndices == null) shell.JointIndices = new List<int>();
            while (shell.JointIndices.Count < jointSlot) shell.JointIndices.Add(0);
            shell.JointIndices[jointSlot - 1] = value;
        }

        internal static void ResizeGroupInIndices(StructuralShellElement shell, int count)
        {
            // Applies the same pad-or-trim rule as ResizeJointIndices to GroupInIndices.
            if (shell.GroupInIndices == null) shell.GroupInIndices = new List<int>();
            while (shell.GroupInIndices.Count < count) shell.GroupInIndices.Add(0);
            while (shell.GroupInIndices.Count > count) shell.GroupInIndices.RemoveAt(shell.GroupInIndices.Count - 1);
        }

        internal static int GetGroupInIndex(StructuralShellElement shell, int groupSlot)
        {
            // Mirrors GetJointIndex for GroupInIndices: an out-of-range slot reads as 0, and a
            // read never grows the list.
            if (groupSlot < 1 || shell.GroupInIndices == null || groupSlot > shell.GroupInIndices.Count) return 0;
            return shell.GroupInIndices[groupSlot - 1];
        }

        internal static void SetGroupInIndex(StructuralShellElement shell, int groupSlot, int value)
        {
            if (groupSlot < 1) return;
            if (shell.GroupInIndices == null) shell.GroupInIndices = new List<int>();
            while (shell.GroupInIndices.Count < groupSlot) shell.GroupInIndices.Add(0);
            shell.GroupInIndices[groupSlot - 1] = value;
        }

        internal static void ResizeLoads(StructuralShellElement shell, int count)
        {
            // Padding appends a separate new StructuralShellLoad for each slot, so each load can
            // be edited on its own. Trimming discards the trailing loads together with their
            // values.
            if (shell.Loads == null) shell.Loads = new List<StructuralShellLoad>();
            while (shell.Loads.Count < count) shell.Loads.Add(new StructuralShellLoad());
            while (shell.Loads.Count > count) shell.Loads.RemoveAt(shell.Loads.Count - 1);
        }

        internal static StructuralShellLoad EnsureShellLoad(StructuralShellElement shell, int loadIndex)
        {
            // Unlike the joint and group setters, a load index below 1 throws instead of being
            // ignored. Higher indices append fresh loads until the index exists, so
            // EnsureShellLoad(shell, 3) on an empty list creates three loads and returns the
            // third.
            if (loadIndex < 1) throw new ArgumentOutOfRangeException(nameof(loadIndex));
            if (shell.Loads == null) shell.Loads = new List<StructuralShellLoad>();
            while (shell.Loads.Count < loadIndex) shell.Loads.Add(new StructuralShellLoad());
            return shell.Loads[loadIndex - 1];
        }

        internal static StructuralShellLoad TryGetShellLoad(StructuralShellElement shell, int loadIndex)
        {
            // Returns null instead of creating anything, so the getters below read a missing load
            // as 0 through the null-conditional without side effects.
            if (loadIndex < 1 || shell.Loads == null || loadIndex > shell.Loads.Count) return null;
            return shell.Loads[loadIndex - 1];
        }

        /// <summary>
        /// In each getter and setter pair, the getter goes through TryGetShellLoad and yields 0 for
        /// a missing load. The setter goes through EnsureShellLoad, so it creates the load and
        /// throws for indices below 1.
        /// </summary>
        internal static int GetShellLoadType(StructuralShellElement shell, int loadIndex) => TryGetShellLoad(shell, loadIndex)?.LoadType ?? 0;
        internal static void SetShellLoadType(StructuralShellElement shell, int loadIndex, int value) => EnsureShellLoad(shell, loadIndex).LoadType = value;
        internal static double GetShellLoadUniform(StructuralShellElement shell, int loadIndex) => TryGetShellLoad(shell, loadIndex)?.Uniform ?? 0;
        internal static void SetShellLoadUniform(StructuralShellElement shell, int loadIndex, double value) => EnsureShellLoad(shell, loadIndex).Uniform = value;
        internal static int GetShellLoadDirection(StructuralShellElement shell, int loadIndex) => TryGetShellLoad(shell, loadIndex)?.Direction ?? 0;
        internal static void SetShellLoadDirection(StructuralShellElement shell, int loadIndex, int value) => EnsureShellLoad(shell, loadIndex).Direction = value;
        internal static int GetShellLoadPattern(StructuralShellElement shell, int loadIndex) => TryGetShellLoad(shell, loadIndex)?.PatternIndex ?? 0;
        internal static void SetShellLoadPattern(StructuralShellElement shell, int loadIndex, int value) => EnsureShellLoad(shell, loadIndex).PatternIndex = value;
        internal static double GetShellLoadA(StructuralShellElement shell, int loadIndex) => TryGetShellLoad(shell, loadIndex)?.A ?? 0;
        internal static void SetShellLoadA(StructuralShellElement shell, int loadIndex, double value) => EnsureShellLoad(shell, loadIndex).A = value;
        internal static double GetShellLoadB(StructuralShellElement shell, int loadIndex) => TryGetShellLoad(shell, loadIndex)?.B ?? 0;
        internal static void SetShellLoadB(StructuralShellElement shell, int loadIndex, double value) => EnsureShellLoad(shell, loadIndex).B = value;
        internal static double GetShellLoadC(StructuralShellElement shell, int loadIndex) => TryGetShellLoad(shell, loadIndex)?.C ?? 0;
        internal static void SetShellLoadC(StructuralShellElement shell, int loadIndex, double value) => EnsureShellLoad(shell, loadIndex).C = value;
        internal static double GetShellLoadD(StructuralShellElement shell, int loadIndex) => TryGetShellLoad(shell, loadIndex)?.D ?? 0;
        internal static void SetShellLoadD(StructuralShellElement shell, int loadIndex, double value) => EnsureShellLoad(shell, loadIndex).D = value;
        internal static int GetShellLoadRestriction(StructuralShellElement shell, int loadIndex) => TryGetShellLoad(shell, loadIndex)?.Restriction ?? 0;
        internal static void SetShellLoadRestriction(StructuralShellElement shell, int loadIndex, int value) => EnsureShellLoad(shell, loadIndex).Restriction = value;

        internal static int GetSelectedLineFlag(StructuralShellElement shell, int lineIndex)
        {
            // Selected line flags follow the same rule as joint indices: 1-based, and read as 0
            // when missing.
            if (lineIndex < 1 || shell.SelectedLineFlags == null || lineIndex > shell.SelectedLineFlags.Count) return 0;
            return shell.SelectedLineFlags[lineIndex - 1];
        }

        internal static void SetSelectedLineFlag(StructuralShellElement shell, int lineIndex, int value)
        {
            // Indices below 1 are ignored, and higher ones pad the flag list with zeros up to
            // lineIndex. SetSelectedLinePrivFlag below applies the same rule to its own separate
            // list.
            if (lineIndex < 1) return;
            if (shell.SelectedLineFlags == null) shell.SelectedLineFlags = new List<int>();
            while (shell.SelectedLineFlags.Count < lineIndex) shell.SelectedLineFlags.Add(0);
            shell.SelectedLineFlags[lineIndex - 1] = value;
        }

        internal static int GetSelectedLinePrivFlag(StructuralShellElement shell, int lineIndex)
        {
            if (lineIndex < 1 || shell.SelectedLinePrivFlags == null || lineIndex > shell.SelectedLinePrivFlags.Count) return 0;
            return shell.SelectedLinePrivFlags[lineIndex - 1];
        }

        internal static void SetSelectedLinePrivFlag(StructuralShellElement shell, int lineIndex, int value)
        {
            if (lineIndex < 1) return;
            if (shell.SelectedLinePrivFlags == null) shell.SelectedLinePrivFlags = new List<int>();
            while (shell.SelectedLinePrivFlags.Count < lineIndex) shell.SelectedLinePrivFlags.Add(0);
            shell.SelectedLinePrivFlags[lineIndex - 1] = value;
        }

        internal static void EnsureShellLocalAxes(StructuralShellElement shell)
        {
            // These Ensure helpers create a sub-object only when it is null and never replace an
            // existing one. Several getters call them, so reading a field can allocate the
            // sub-object as a side effect.
            if (shell.LocalAxes == null) shell.LocalAxes = new StructuralShellLocalAxes();
        }

        internal static void EnsureShellEnvelope(StructuralShellElement shell)
        {
            if (shell.Envelope == null) shell.Envelope = new StructuralShellEnvelope();
        }

        internal static void EnsureShellMesh(StructuralShellElement shell)
        {
            if (shell.Mesh == null) shell.Mesh = new StructuralShellMeshOptions();
        }

        internal static void EnsureShellGeometry(StructuralShellElement shell)
        {
            if (shell.Geometry == null) shell.Geometry = new StructuralShellGeometry();
        }

        internal static void EnsureShellModifiers(StructuralShellElement shell)
        {
            if (shell.Modifiers == null) shell.Modifiers = new StructuralShellModifiers();
        }

        internal static void EnsureShellRenderCache(StructuralShellElement shell)
        {
            if (shell.RenderCache == null) shell.RenderCache = new StructuralShellRenderCache();
        }

        internal static void EnsureShellMeshLines(StructuralShellElement shell)
        {
            if (shell.MeshLines == null) shell.MeshLines = new StructuralShellMeshLines();
        }

        internal static StructuralShellMeshLineSegment EnsureShellMeshLine(StructuralShellElement shell, bool linesX, int lineIndex)
        {
            // Mesh lines are kept in one of two dictionaries chosen by linesX and keyed by line
            // index, not in lists. A missing key, or a key holding null, gets a new segment stored
            // under it, and later calls return that same instance.
            EnsureShellMeshLines(shell);
            Dictionary<int, StructuralShellMeshLineSegment> map = linesX ? shell.MeshLines.LinesX : shell.MeshLines.LinesY;
            if (!map.TryGetValue(lineIndex, out StructuralShellMeshLineSegment line) || line == null)
            {
                line = new StructuralShellMeshLineSegment();
                map[lineIndex] = line;
            }
            return line;
        }

        internal static double GetLocalAxis(StructuralShellElement shell, char axis, bool end2, int axisIndex)
        {
            // Valid axis indices run from 1 to AxisSlots minus 1, that is 1 to 3, and index 0 or
            // anything from 4 upward reads as 0. The axis character is compared case-sensitively
            // with 'X' and 'Y', and any other character, lowercase included, selects the Z arrays.
            // end2 selects the arrays ending in 2.
            if (axisIndex < 1 || axisIndex >= AxisSlots) return 0;
            EnsureShellLocalAxes(shell);
            if (axis == 'X') return end2 ? shell.LocalAxes.AxisX2[axisIndex] : shell.LocalAxes.AxisX1[axisIndex];
            if (axis == 'Y') return end2 ? shell.LocalAxes.AxisY2[axisIndex] : shell.LocalAxes.AxisY1[axisIndex];
            return end2 ? shell.LocalAxes.AxisZ2[axisIndex] : shell.LocalAxes.AxisZ1[axisIndex];
        }

        internal static void SetLocalAxis(StructuralShellElement shell, char axis, bool end2, int axisIndex, double value)
        {
            // Uses the same bounds and axis selection as GetLocalAxis, and drops an out-of-range
            // index without error.
            if (axisIndex < 1 || axisIndex >= AxisSlots) return;
            EnsureShellLocalAxes(shell);
            if (axis == 'X') { if (end2) shell.LocalAxes.AxisX2[axisIndex] = value; else shell.LocalAxes.AxisX1[axisIndex] = value; }
            else if (axis == 'Y') { if (end2) shell.LocalAxes.AxisY2[axisIndex] = value; else shell.LocalAxes.AxisY1[axisIndex] = value; }
            else { if (end2) shell.LocalAxes.AxisZ2[axisIndex] = value; else shell.LocalAxes.AxisZ1[axisIndex] = value; }
        }

        internal static int GetAxis3D(StructuralShellElement shell, char axis, bool end2, int axisIndex)
        {
            // The render cache holds only X and Y integer axis arrays. Any axis character other
            // than 'X' therefore reads or writes the Y arrays here, whereas GetLocalAxis falls
            // through to Z.
            if (axisIndex < 1 || axisIndex >= AxisSlots) return 0;
            EnsureShellRenderCache(shell);
            StructuralShellAxis3D cache = shell.RenderCache.Axis3D;
            if (axis == 'X') return end2 ? cache.AxisX2[axisIndex] : cache.AxisX1[axisIndex];
            return end2 ? cache.AxisY2[axisIndex] : cache.AxisY1[axisIndex];
        }

        internal static void SetAxis3D(StructuralShellElement shell, char axis, bool end2, int axisIndex, int value)
        {
            if (axisIndex < 1 || axisIndex >= AxisSlots) return;
            EnsureShellRenderCache(shell);
            StructuralShellAxis3D cache = shell.RenderCache.Axis3D;
            if (axis == 'X') { if (end2) cache.AxisX2[axisIndex] = value; else cache.AxisX1[axisIndex] = value; }
            else { if (end2) cache.AxisY2[axisIndex] = value; else cache.AxisY1[axisIndex] = value; }
        }

        internal static double GetEnvelope(StructuralShellElement shell, char axis, int cornerIndex)
        {
            // Envelope corners use indices 1 to 4, which is EnvelopeSlots minus 1. 'X' and 'Y'
            // pick those arrays, and any other character picks Z.
            if (cornerIndex < 1 || cornerIndex >= EnvelopeSlots) return 0;
            EnsureShellEnvelope(shell);
            if (axis == 'X') return shell.Envelope.X[cornerIndex];
            if (axis == 'Y') return shell.Envelope.Y[cornerIndex];
            return shell.Envelope.Z[cornerIndex];
        }

        internal static void SetEnvelope(StructuralShellElement shell, char axis, int cornerIndex, double value)
        {
            if (cornerIndex < 1 || cornerIndex >= EnvelopeSlots) return;
            EnsureShellEnvelope(shell);
            if (axis == 'X') shell.Envelope.X[cornerIndex] = value;
            else if (axis == 'Y') shell.Envelope.Y[cornerIndex] = value;
            else shell.Envelope.Z[cornerIndex] = value;
        }

        internal static double GetMeshLineCoordinate(StructuralShellElement shell, bool linesX, int lineIndex, char coord, bool secondPoint)
        {
            // Unlike the setter, a read never creates a segment: it only ensures the MeshLines
            // container, then returns 0 when the key is missing or holds null. The coordinate
            // characters here are lowercase 'x' and 'y', with any other character meaning Z, and
            // secondPoint selects the second endpoint.
            if (lineIndex < 1) return 0;
            EnsureShellMeshLines(shell);
            Dictionary<int, StructuralShellMeshLineSegment> map = linesX ? shell.MeshLines.LinesX : shell.MeshLines.LinesY;
            if (!map.TryGetValue(lineIndex, out StructuralShellMeshLineSegment line) || line == null) return 0;
            if (!secondPoint)
            {
                if (coord == 'x') return line.X1;
                if (coord == 'y') return line.Y1;
                return line.Z1;
            }
            if (coord == 'x') return line.X2;
            if (coord == 'y') return line.Y2;
            return line.Z2;
        }

        internal static void SetMeshLineCoordinate(StructuralShellElement shell, bool linesX, int lineIndex, char coord, bool secondPoint, double value)
        {
            // Indices below 1 are ignored. Any other index creates the segment if needed, so
            // writing one coordinate leaves the other five at whatever a new segment holds.
            if (lineIndex < 1) return;
            StructuralShellMeshLineSegment line = EnsureShellMeshLine(shell, linesX, lineIndex);
            if (!secondPoint)
            {
                switch (coord)
                {
                    case 'x': line.X1 = value; break;
                    case 'y': line.Y1 = value; break;
                    default: line.Z1 = value; break;
                }
            }
            else
            {
                switch (coord)
                {
                    case 'x': line.X2 = value; break;
                    case 'y': line.Y2 = value; break;
                    default: line.Z2 = value; break;
                }
            }
        }

        internal static double GetPlanShapeReal(StructuralShellElement shell, char axis, int pointIndex)
        {
            // Plan shape points use indices 1 to 5. 'X' selects XR and every other character
            // selects YR, so the plan data has no Z component.
            if (pointIndex < 1 || pointIndex >= ShapeSlots) return 0;
            EnsureShellRenderCache(shell);
            return axis == 'X' ? shell.RenderCache.Plan.XR[pointIndex] : shell.RenderCache.Plan.YR[pointIndex];
        }

        internal static void SetPlanShapeReal(StructuralShellElement shell, char axis, int pointIndex, double value)
        {
            if (pointIndex < 1 || pointIndex >= ShapeSlots) return;
            EnsureShellRenderCache(shell);
            if (axis == 'X') shell.RenderCache.Plan.XR[pointIndex] = value; else shell.RenderCache.Plan.YR[pointIndex] = value;
        }

        internal static float GetPlanShape2D(StructuralShellElement shell, char axis, int pointIndex)
        {
            // The 2D variants store float values in the X2D and Y2D arrays, which are separate
            // from the real-valued XR and YR arrays and use the same 1 to 5 bounds.
            if (pointIndex < 1 || pointIndex >= ShapeSlots) return 0;
            EnsureShellRenderCache(shell);
            return axis == 'X' ? shell.RenderCache.Plan.X2D[pointIndex] : shell.RenderCache.Plan.Y2D[pointIndex];
        }

        internal static void SetPlanShape2D(StructuralShellElement shell, char axis, int pointIndex, float value)
        {
            if (pointIndex < 1 || pointIndex >= ShapeSlots) return;
            EnsureShellRenderCache(shell);
            if (axis == 'X') shell.RenderCache.Plan.X2D[pointIndex] = value; else shell.RenderCache.Plan.Y2D[pointIndex] = value;
        }

        internal static double GetElevationShapeReal(StructuralShellElement shell, char axis, int pointIndex)
        {
            // Elevation shapes keep real X, Y and Z arrays, and as elsewhere an unmatched
            // character falls to Z.
            if (pointIndex < 1 || pointIndex >= ShapeSlots) return 0;
            EnsureShellRenderCache(shell);
            switch (axis)
            {
                case 'X': return shell.RenderCache.Elevation.XRE[pointIndex];
                case 'Y': return shell.RenderCache.Elevation.YRE[pointIndex];
                default: return shell.RenderCache.Elevation.ZRE[pointIndex];
            }
        }

        internal static void SetElevationShapeReal(StructuralShellElement shell, char axis, int pointIndex, double value)
        {
            if (pointIndex < 1 || pointIndex >= ShapeSlots) return;
            EnsureShellRenderCache(shell);
            switch (axis)
            {
                case 'X': shell.RenderCache.Elevation.XRE[pointIndex] = value; break;
                case 'Y': shell.RenderCache.Elevation.YRE[pointIndex] = value; break;
                default: shell.RenderCache.Elevation.ZRE[pointIndex] = value; break;
            }
        }

        internal static float GetElevationShape2D(StructuralShellElement shell, char axis, int pointIndex)
        {
            // The 2D elevation arrays hold only X and Y, so any character other than 'X' maps to
            // Y2DE.
            if (pointIndex < 1 || pointIndex >= ShapeSlots) return 0;
            EnsureShellRenderCache(shell);
            return axis == 'X' ? shell.RenderCache.Elevation.X2DE[pointIndex] : shell.RenderCache.Elevation.Y2DE[pointIndex];
        }

        internal static void SetElevationShape2D(StructuralShellElement shell, char axis, int pointIndex, float value)
        {
            if (pointIndex < 1 || pointIndex >= ShapeSlots) return;
            EnsureShellRenderCache(shell);
            if (axis == 'X') shell.RenderCache.Elevation.X2DE[pointIndex] = value; else shell.RenderCache.Elevation.Y2DE[pointIndex] = value;
        }
    }

    /// <summary>
    /// Arch-wall sections follow the same 1-based lookup and grow-on-write rules as shells.
    /// LayerSlots bounds both the layer clamp and the minimum facade length.
    /// </summary>
    public static class ArchWallStoreAccess
    {
        public const int LayerSlots = 100;
        public static bool TryGetArchWall(int oneBasedIndex, out StructuralArchWallSection wall)
        {
            wall = null;
            if (oneBasedIndex <= 0) return false;
            return StructuralModelStore.Instance.Model.ArchWallSections.TryGet(oneBasedIndex, out wall);
        }

        public static void EnsureArchWallCapacity(int count)
        {
            // Grows ArchWallSections and never shrinks it. Each appended section gets the index
            // passed to the factory lambda, and a count of zero or less does nothing.
            if (count <= 0) return;
            var list = StructuralModelStore.Instance.Model.ArchWallSections;
            while (list.Count < count) list.Add(index => new StructuralArchWallSection { Index = index });
        }

        public static StructuralArchWallSection EnsureArchWall(int oneBasedIndex)
        {
            // Throws for a non-positive index, then grows the list to at least that index and
            // returns the entry, without marking the store dirty.
            if (oneBasedIndex <= 0) throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            EnsureArchWallCapacity(oneBasedIndex);
            return StructuralModelStore.Instance.Model.ArchWallSections[oneBasedIndex];
        }

        internal static void ClearArchWalls()
        {
            // Only the section list is cleared; unlike ClearShells, no other catalog is reset.
            StructuralModelStore.Instance.Model.ArchWallSections.Clear();
            MarkDirty();
        }

        internal static void MarkDirty()
        {
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// A missing section gives 0. Otherwise AllThickness takes priority, then the sum of the
        /// live layer thicknesses, and TotalThickness is used only when that sum is effectively
        /// zero. With AllThickness 0 and layers of 0.1, 0.15 and 0.05 the result is 0.15; with
        /// all-zero layers and a TotalThickness of 0.24 it is 0.12.
        /// </summary>
        public static double GetHalfThickness(int oneBasedSection)
        {
            StructuralArchWallSection wall;
            if (!TryGetArchWall(oneBasedSection, out wall) || wall == null) return 0;
            if (wall.AllThickness > 1e-9) return wall.AllThickness * 0.5;
            double total = 0.0;
            if (wall.Layers != null)
            {
                for (int i = 0; i < wall.Layers.Count; i++) total += wall.Layers[i].Thickness;
            }
            if (total <= 1e-9 && wall.TotalThickness > 1e-9) total = wall.TotalThickness;
            return total * 0.5;
        }

        public static bool IsValidSection(int oneBasedSection)
        {
            // True only when the index is positive and a section exists at that index in the
            // store.
            StructuralArchWallSection wall;
            return oneBasedSection > 0 && TryGetArchWall(oneBasedSection, out wall);
        }

        /// <summary>
        /// The facade length is at least LayerSlots (100) and grows to the section count plus one,
        /// so 150 sections give a length of 151.
        /// </summary>
        internal static int FacadeLength => Math.Max(LayerSlots, StructuralModelStore.Instance.Model.ArchWallSections.Count + 1);
        internal static int ClampLayer(int index) => index < 0 ? 0 : (index >= LayerSlots ? LayerSlots - 1 : index);
        internal static StructuralArchWallLayer EnsureLiveLayer(StructuralArchWallSection wall, int layerOneBased)
        {
            // Needs wall.Layers to be non-null already, because it is not created here. An index
            // below 1 returns null, and a larger index appends new layers until the 1-based index
            // exists.
            if (layerOneBased < 1) return null;
            while (wall.Layers.Count < layerOneBased) wall.Layers.Add(new StructuralArchWallLayer());
            return wall.Layers[layerOneBased - 1];
        }
        internal static StructuralArchWallLayer EnsureDraftLayer(StructuralArchWallSection wall, int layerOneBased)
        {
            // Uses wall.Draft.Layers instead, so both wall.Draft and its layer list must already
            // exist.
            if (layerOneBased < 1) return null;
            while (wall.Draft.Layers.Count < layerOneBased) wall.Draft.Layers.Add(new StructuralArchWallLayer());
            return wall.Draft.Layers[layerOneBased - 1];
        }
        internal static string GetLayerFunction(StructuralArchWallSection wall, int layer, bool draft)
        {
            // The draft flag chooses between the draft and live layer lists. A read outside
            // 1..Count returns an empty string without growing the list, and a null Function also
            // reads as empty.
            List<StructuralArchWallLayer> list = draft ? wall.Draft.Layers : wall.Layers;
            if (layer < 1 || layer > list.Count) return string.Empty;
            return list[layer - 1].Function ?? string.Empty;
        }
        internal static void SetLayerFunction(StructuralArchWallSection wall, int layer, bool draft, string value)
        {
            // The setter grows the chosen list and skips the write when the helper returns null
            // for an index below 1; a null value is stored as an empty string.
            var node = draft ? EnsureDraftLayer(wall, layer) : EnsureLiveLayer(wall, layer);
            if (node != null) node.Function = value ?? string.Empty;
        }
        internal static int GetLayerMaterial(StructuralArchWallSection wall, int layer, bool draft)
        {
            List<StructuralArchWallLayer> list = draft ? wall.Draft.Layers : wall.Layers;
            if (layer < 1 || layer > list.Count) return 0;
            return list[layer - 1].MaterialIndex;
        }
        internal static void SetLayerMaterial(StructuralArchWallSection wall, int layer, bool draft, int value)
        {
            var node = draft ? EnsureDraftLayer(wall, layer) : EnsureLiveLayer(wall, layer);
            if (node != null) node.MaterialIndex = value;
        }
        internal static double GetLayerThickness(StructuralArchWallSection wall, int layer, bool draft)
        {
            // Live thickness values read here are the ones GetHalfThickness sums; draft layers
            // take no part in that sum.
            List<StructuralArchWallLayer> list = draft ? wall.Draft.Layers : wall.Layers;
            if (layer < 1 || layer > list.Count) return 0;
            return list[layer - 1].Thickness;
        }
        internal static void SetLayerThickness(StructuralArchWallSection wall, int layer, bool draft, double value)
        {
            var node = draft ? EnsureDraftLayer(wall, layer) : EnsureLiveLayer(wall, layer);
            if (node != null) node.Thickness = value;
        }
        internal static int GetLayerStructural(StructuralArchWallSection wall, int layer, bool draft)
        {
            List<StructuralArchWallLayer> list = draft ? wall.Draft.Layers : wall.Layers;
            if (layer < 1 || layer > list.Count) return 0;
            return list[layer - 1].Structural;
        }
        internal static void SetLayerStructural(StructuralArchWallSection wall, int layer, bool draft, int value)
        {
            var node = draft ? EnsureDraftLayer(wall, layer) : EnsureLiveLayer(wall, layer);
            if (node != null) node.Structural = value;
        }
    }

    /// <summary>
    /// Exposes one string field of every section as an array-like indexer, using the get delegate
    /// to read and the set delegate to write. A missing section reads as an empty string without
    /// being created, and a null returned by the getter is also mapped to empty.
    /// </summary>
    public sealed class ArchWallString1D
    {
        private readonly Func<StructuralArchWallSection, string> _get;
        private readonly Action<StructuralArchWallSection, string> _set;

        public ArchWallString1D(Func<StructuralArchWallSection, string> get, Action<StructuralArchWallSection, string> set)
        {
            _get = get;
            _set = set;
        }

        /// <summary>
        /// Length is the shared facade length, not a count for this particular field.
        /// </summary>
        public int Length => ArchWallStoreAccess.FacadeLength;
        public string this[int index]
        {
            get => ArchWallStoreAccess.TryGetArchWall(index, out var wall) ? (_get(wall) ?? string.Empty) : string.Empty;
            set
            {
                // Writing creates the section through EnsureArchWall, which throws for index 0 or
                // below, so setting index 5 on an empty store appends sections 1 to 5. Null is
                // stored as an empty string, and the store is marked dirty after each write.
                _set(ArchWallStoreAccess.EnsureArchWall(index), value ?? string.Empty);
                ArchWallStoreAccess.MarkDirty();
            }
        }
    }

    /// <summary>
    /// Behaves as the string facade does for an int field: a missing section reads as 0, and a
    /// write creates the section and then marks the store dirty.
    /// </summary>
    public sealed class ArchWallInt1D
    {
        private readonly Func<StructuralArchWallSection, int> _get;
        private readonly Action<StructuralArchWallSection, int> _set;

        public ArchWallInt1D(Func<StructuralArchWallSection, int> get, Action<StructuralArchWallSection, int> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => ArchWallStoreAccess.FacadeLength;
        public int this[int index]
        {
            get => ArchWallStoreAccess.TryGetArchWall(index, out var wall) ? _get(wall) : 0;
            set
            {
                _set(ArchWallStoreAccess.EnsureArchWall(index), value);
                ArchWallStoreAccess.MarkDirty();
            }
        }
    }

    /// <summary>
    /// Behaves as the int facade does for a double field, with a missing section reading as 0 and
    /// every write going through EnsureArchWall and MarkDirty.
    /// </summary>
    public sealed class ArchWallDouble1D
    {
        private readonly Func<StructuralArchWallSection, double> _get;
        private readonly Action<StructuralArchWallSection, double> _set;

        public ArchWallDouble1D(Func<StructuralArchWallSection, double> get, Action<StructuralArchWallSection, double> set)
        {
            _get = get;
            _set = set;
        }

        public int Length => ArchWallStoreAccess.FacadeLength;
        public double this[int index]
        {
            get => ArchWallStoreAccess.TryGetArchWall(index, out var wall) ? _get(wall) : 0;
            set
            {
                _set(ArchWallStoreAccess.EnsureArchWall(index), value);
                ArchWallStoreAccess.MarkDirty();
            }
        }
    }
}
