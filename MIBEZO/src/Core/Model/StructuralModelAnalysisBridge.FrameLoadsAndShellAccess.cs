/*
 * Provides 1-based, index-addressed access to frame and shell data in StructuralModelStore:
 * setters for a frame's mesh options, output stations, end offsets and basic properties,
 * management of each frame's distributed and point load lists, shell count control, and shell type
 * and elevation queries. Each accessor looks the element up first and silently does nothing, or
 * returns 0 or NaN, when the index does not resolve. Nested option objects and load slots are
 * created on first write, so callers never need to allocate them. Shell count handling has two
 * modes, chosen by PreferShellDomainFromStore: either the store's list defines the count and
 * Shell.Number mirrors it, or Shell.Number leads and the store list is brought into line. Shell
 * load records are read and written as one value per text line, in a fixed field order shared by
 * the reader and writer.
 */
using MIBEZO.Classes;
using System;
using System.Collections.Generic;
using System.IO;
using Clipper2Lib;
using Tao.OpenGl;
using CtlPathD = System.Collections.Generic.List<Clipper2Lib.PointD>;
using CtlPathsD = System.Collections.Generic.List<System.Collections.Generic.List<Clipper2Lib.PointD>>;

namespace MIBEZO.Core.Model
{
    public static partial class StructuralModelAnalysisBridge
    {
        /// <summary>
        /// The mesh setters below share one pattern: an unresolved frame index leaves the model
        /// untouched, and a null Mesh is replaced by a new StructuralFrameMeshOptions before the
        /// field is written. Setting one field therefore leaves the others at that new object's
        /// defaults. Values are stored as given, with no range check.
        /// </summary>
        public static void SetFrameAutoMesh(int frameIndex, int value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.Mesh == null) frame.Mesh = new StructuralFrameMeshOptions(); frame.Mesh.AutoMesh = value; }
        }
        public static void SetFrameMeshAtJoints(int frameIndex, int value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.Mesh == null) frame.Mesh = new StructuralFrameMeshOptions(); frame.Mesh.MeshAtJoints = value; }
        }
        public static void SetFrameMeshAtFrames(int frameIndex, int value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.Mesh == null) frame.Mesh = new StructuralFrameMeshOptions(); frame.Mesh.MeshAtFrames = value; }
        }
        public static void SetFrameMeshMinN(int frameIndex, int value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.Mesh == null) frame.Mesh = new StructuralFrameMeshOptions(); frame.Mesh.MeshMinN = value; }
        }
        public static void SetFrameMeshMinNValue(int frameIndex, int value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.Mesh == null) frame.Mesh = new StructuralFrameMeshOptions(); frame.Mesh.MeshMinNValue = value; }
        }
        public static void SetFrameMeshMaxL(int frameIndex, int value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.Mesh == null) frame.Mesh = new StructuralFrameMeshOptions(); frame.Mesh.MeshMaxL = value; }
        }
        public static void SetFrameMeshMaxLValue(int frameIndex, double value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.Mesh == null) frame.Mesh = new StructuralFrameMeshOptions(); frame.Mesh.MeshMaxLValue = value; }
        }
        /// <summary>
        /// Output station settings follow the mesh pattern: OutputStations is created on first
        /// write, and the value is stored unchecked.
        /// </summary>
        public static void SetFrameStationsType(int frameIndex, int value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.OutputStations == null) frame.OutputStations = new StructuralFrameOutputStations(); frame.OutputStations.StationsType = value; }
        }
        public static void SetFrameMaxStationSpacingV(int frameIndex, double value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.OutputStations == null) frame.OutputStations = new StructuralFrameOutputStations(); frame.OutputStations.MaxStationSpacing = value; }
        }
        public static void SetFrameMinNumberStationsV(int frameIndex, int value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.OutputStations == null) frame.OutputStations = new StructuralFrameOutputStations(); frame.OutputStations.MinNumberStations = value; }
        }
        /// <summary>
        /// Each of the six end offset setters creates EndOffsets on first use, so setting a single
        /// component leaves the other five at the defaults of a fresh StructuralFrameEndOffsets.
        /// </summary>
        public static void SetFrameDeltaX1(int frameIndex, double value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.EndOffsets == null) frame.EndOffsets = new StructuralFrameEndOffsets(); frame.EndOffsets.DeltaX1 = value; }
        }
        public static void SetFrameDeltaY1(int frameIndex, double value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.EndOffsets == null) frame.EndOffsets = new StructuralFrameEndOffsets(); frame.EndOffsets.DeltaY1 = value; }
        }
        public static void SetFrameDeltaZ1(int frameIndex, double value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.EndOffsets == null) frame.EndOffsets = new StructuralFrameEndOffsets(); frame.EndOffsets.DeltaZ1 = value; }
        }
        public static void SetFrameDeltaX2(int frameIndex, double value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.EndOffsets == null) frame.EndOffsets = new StructuralFrameEndOffsets(); frame.EndOffsets.DeltaX2 = value; }
        }
        public static void SetFrameDeltaY2(int frameIndex, double value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.EndOffsets == null) frame.EndOffsets = new StructuralFrameEndOffsets(); frame.EndOffsets.DeltaY2 = value; }
        }
        public static void SetFrameDeltaZ2(int frameIndex, double value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { if (frame.EndOffsets == null) frame.EndOffsets = new StructuralFrameEndOffsets(); frame.EndOffsets.DeltaZ2 = value; }
        }
        /// <summary>
        /// Length, section, rotation and secondary are plain fields on the frame itself, so no
        /// nested object needs creating; values are written as given.
        /// </summary>
        public static void SetFrameLength(int frameIndex, double value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) frame.Length = value;
        }
        public static void SetFrameSection(int frameIndex, int value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) frame.SectionIndex = value;
        }
        public static void SetFrameRotateAngle(int frameIndex, double value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) frame.RotationAngle = value;
        }
        public static void SetFrameSecondary(int frameIndex, int value)
        {
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) frame.Secondary = value;
        }
        /// <summary>
        /// Pads DistributedLoads with default loads until its Count reaches the 1-based loadIndex.
        /// For example, Count 2 with loadIndex 5 adds three loads, giving Count 5. It never shrinks
        /// the list. An index outside 1..99 returns before the frame lookup, so no padding happens.
        /// </summary>
        private static void EnsureDistributedLoadSlot(int frameIndex, int loadIndex)
        {
            if (loadIndex < 1 || loadIndex > 99) return;
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { while (frame.DistributedLoads.Count < loadIndex) frame.DistributedLoads.Add(new StructuralDistributedLoad()); }
        }
        /// <summary>
        /// The point load counterpart of EnsureDistributedLoadSlot, with the same 1..99 limit and
        /// the same grow-only padding.
        /// </summary>
        private static void EnsurePointLoadSlot(int frameIndex, int loadIndex)
        {
            if (loadIndex < 1 || loadIndex > 99) return;
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { while (frame.PointLoads.Count < loadIndex) frame.PointLoads.Add(new StructuralPointLoad()); }
        }
        /// <summary>
        /// Clamps the requested count to 0..99, then grows the list with default loads or trims it
        /// from the end. Trimming keeps the lowest-numbered loads. For example, -3 clears the list
        /// and 150 gives 99 loads.
        /// </summary>
        public static void SetFrameLoadDNumber(int frameIndex, int value)
        {
            if (value < 0) value = 0;
            if (value > 99) value = 99;
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { while (frame.DistributedLoads.Count < value) frame.DistributedLoads.Add(new StructuralDistributedLoad()); while (frame.DistributedLoads.Count > value) frame.DistributedLoads.RemoveAt(frame.DistributedLoads.Count - 1); }
        }
        /// <summary>
        /// Same clamp and grow-or-trim behaviour as SetFrameLoadDNumber, applied to PointLoads.
        /// </summary>
        public static void SetFrameLoadPNumber(int frameIndex, int value)
        {
            if (value < 0) value = 0;
            if (value > 99) value = 99;
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame)) { while (frame.PointLoads.Count < value) frame.PointLoads.Add(new StructuralPointLoad()); while (frame.PointLoads.Count > value) frame.PointLoads.RemoveAt(frame.PointLoads.Count - 1); }
        }
        /// <summary>
        /// Each single-field distributed load setter grows the list to reach loadIndex first, then
        /// writes to the 0-based slot loadIndex - 1. The Count guard matters when the slot helper
        /// refused the index: with loadIndex 150 the list is not grown, the guard fails and nothing
        /// is written.
        /// </summary>
        public static void SetFrameLoadDPattern(int frameIndex, int loadIndex, int value)
        {
            EnsureDistributedLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.DistributedLoads.Count) frame.DistributedLoads[loadIndex - 1].PatternIndex = value;
        }
        public static void SetFrameLoadDType(int frameIndex, int loadIndex, int value)
        {
            EnsureDistributedLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.DistributedLoads.Count) frame.DistributedLoads[loadIndex - 1].LoadType = value;
        }
        public static void SetFrameLoadDDirection(int frameIndex, int loadIndex, int value)
        {
            EnsureDistributedLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.DistributedLoads.Count) frame.DistributedLoads[loadIndex - 1].Direction = value;
        }
        public static void SetFrameLoadDStyle(int frameIndex, int loadIndex, int value)
        {
            EnsureDistributedLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.DistributedLoads.Count) frame.DistributedLoads[loadIndex - 1].Style = value;
        }
        public static void SetFrameLoadDUniform(int frameIndex, int loadIndex, double value)
        {
            EnsureDistributedLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.DistributedLoads.Count) frame.DistributedLoads[loadIndex - 1].Uniform = value;
        }
        public static void SetFrameLoadDValue1(int frameIndex, int loadIndex, double value)
        {
            EnsureDistributedLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.DistributedLoads.Count) frame.DistributedLoads[loadIndex - 1].Value1 = value;
        }
        public static void SetFrameLoadDValue2(int frameIndex, int loadIndex, double value)
        {
            EnsureDistributedLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.DistributedLoads.Count) frame.DistributedLoads[loadIndex - 1].Value2 = value;
        }
        public static void SetFrameLoadDValue3(int frameIndex, int loadIndex, double value)
        {
            EnsureDistributedLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.DistributedLoads.Count) frame.DistributedLoads[loadIndex - 1].Value3 = value;
        }
        public static void SetFrameLoadDValue4(int frameIndex, int loadIndex, double value)
        {
            EnsureDistributedLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.DistributedLoads.Count) frame.DistributedLoads[loadIndex - 1].Value4 = value;
        }
        public static void SetFrameLoadDDistance1(int frameIndex, int loadIndex, double value)
        {
            EnsureDistributedLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.DistributedLoads.Count) frame.DistributedLoads[loadIndex - 1].Distance1 = value;
        }
        public static void SetFrameLoadDDistance2(int frameIndex, int loadIndex, double value)
        {
            EnsureDistributedLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.DistributedLoads.Count) frame.DistributedLoads[loadIndex - 1].Distance2 = value;
        }
        public static void SetFrameLoadDDistance3(int frameIndex, int loadIndex, double value)
        {
            EnsureDistributedLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.DistributedLoads.Count) frame.DistributedLoads[loadIndex - 1].Distance3 = value;
        }
        public static void SetFrameLoadDDistance4(int frameIndex, int loadIndex, double value)
        {
            EnsureDistributedLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.DistributedLoads.Count) frame.DistributedLoads[loadIndex - 1].Distance4 = value;
        }
        /// <summary>
        /// Point load field setters follow the distributed ones: grow to the slot, then write to
        /// slot loadIndex - 1 only if the list is long enough.
        /// </summary>
        public static void SetFrameLoadPPattern(int frameIndex, int loadIndex, int value)
        {
            EnsurePointLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.PointLoads.Count) frame.PointLoads[loadIndex - 1].PatternIndex = value;
        }
        public static void SetFrameLoadPType(int frameIndex, int loadIndex, int value)
        {
            EnsurePointLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.PointLoads.Count) frame.PointLoads[loadIndex - 1].LoadType = value;
        }
        public static void SetFrameLoadPDirection(int frameIndex, int loadIndex, int value)
        {
            EnsurePointLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.PointLoads.Count) frame.PointLoads[loadIndex - 1].Direction = value;
        }
        public static void SetFrameLoadPStyle(int frameIndex, int loadIndex, int value)
        {
            EnsurePointLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.PointLoads.Count) frame.PointLoads[loadIndex - 1].Style = value;
        }
        public static void SetFrameLoadPValue(int frameIndex, int loadIndex, double value)
        {
            EnsurePointLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.PointLoads.Count) frame.PointLoads[loadIndex - 1].Value = value;
        }
        public static void SetFrameLoadPDistance(int frameIndex, int loadIndex, double value)
        {
            EnsurePointLoadSlot(frameIndex, loadIndex);
            StructuralFrameElement frame;
            if (TryGetFrame(frameIndex, out frame) && loadIndex <= frame.PointLoads.Count) frame.PointLoads[loadIndex - 1].Distance = value;
        }
        /// <summary>
        /// Writes all thirteen fields of one distributed load through the single-field setters. The
        /// first call already grows the list, so the remaining calls find the slot in place.
        /// </summary>
        public static void SetFrameDistributedLoad(int frameIndex, int loadIndex, int pattern, int loadType, int direction, int style,
            double uniform, double value1, double value2, double value3, double value4, double distance1, double distance2, double distance3, double distance4)
        {
            SetFrameLoadDPattern(frameIndex, loadIndex, pattern); SetFrameLoadDType(frameIndex, loadIndex, loadType); SetFrameLoadDDirection(frameIndex, loadIndex, direction);
            SetFrameLoadDStyle(frameIndex, loadIndex, style); SetFrameLoadDUniform(frameIndex, loadIndex, uniform); SetFrameLoadDValue1(frameIndex, loadIndex, value1);
            SetFrameLoadDValue2(frameIndex, loadIndex, value2); SetFrameLoadDValue3(frameIndex, loadIndex, value3); SetFrameLoadDValue4(frameIndex, loadIndex, value4);
            SetFrameLoadDDistance1(frameIndex, loadIndex, distance1); SetFrameLoadDDistance2(frameIndex, loadIndex, distance2); SetFrameLoadDDistance3(frameIndex, loadIndex, distance3); SetFrameLoadDDistance4(frameIndex, loadIndex, distance4);
        }
        /// <summary>
        /// Writes the six fields of one point load through the single-field setters, in the same
        /// way as SetFrameDistributedLoad.
        /// </summary>
        public static void SetFramePointLoad(int frameIndex, int loadIndex, int pattern, int loadType, int direction, int style, double value, double distance)
        {
            SetFrameLoadPPattern(frameIndex, loadIndex, pattern); SetFrameLoadPType(frameIndex, loadIndex, loadType); SetFrameLoadPDirection(frameIndex, loadIndex, direction);
            SetFrameLoadPStyle(frameIndex, loadIndex, style); SetFrameLoadPValue(frameIndex, loadIndex, value); SetFrameLoadPDistance(frameIndex, loadIndex, distance);
        }
        /// <summary>
        /// Sets the distributed and point load counts to zero, which empties both lists, and passes
        /// zero to SetFrameLoadTNumber as well.
        /// </summary>
        public static void ClearFrameLoads(int frameIndex)
        {
            SetFrameLoadDNumber(frameIndex, 0); SetFrameLoadPNumber(frameIndex, 0); SetFrameLoadTNumber(frameIndex, 0);
        }
        /// <summary>
        /// Removes a load by shifting. Each load after loadIndex is copied field by field into the
        /// slot before it, then the count drops by one, discarding the now-duplicated last slot.
        /// For example, with n = 4 and loadIndex 2, slot 2 takes slot 3 and slot 3 takes slot 4,
        /// leaving 3 loads. An index outside 1..n returns before anything changes.
        /// </summary>
        public static void RemoveFrameDistributedLoadAt(int frameIndex, int loadIndex)
        {
            int n = GetFrameLoadDNumber(frameIndex);
            if (loadIndex < 1 || loadIndex > n) return;
            for (int i = loadIndex; i < n; i++)
                SetFrameDistributedLoad(frameIndex, i, GetFrameLoadDPattern(frameIndex, i + 1), GetFrameLoadDType(frameIndex, i + 1), GetFrameLoadDDirection(frameIndex, i + 1), GetFrameLoadDStyle(frameIndex, i + 1),
                    GetFrameLoadDUniform(frameIndex, i + 1), GetFrameLoadDValue1(frameIndex, i + 1), GetFrameLoadDValue2(frameIndex, i + 1), GetFrameLoadDValue3(frameIndex, i + 1), GetFrameLoadDValue4(frameIndex, i + 1),
                    GetFrameLoadDDistance1(frameIndex, i + 1), GetFrameLoadDDistance2(frameIndex, i + 1), GetFrameLoadDDistance3(frameIndex, i + 1), GetFrameLoadDDistance4(frameIndex, i + 1));
            SetFrameLoadDNumber(frameIndex, n - 1);
        }
        /// <summary>
        /// Point load removal uses the same copy-down-then-truncate approach as
        /// RemoveFrameDistributedLoadAt, over six fields.
        /// </summary>
        public static void RemoveFramePointLoadAt(int frameIndex, int loadIndex)
        {
            int n = GetFrameLoadPNumber(frameIndex);
            if (loadIndex < 1 || loadIndex > n) return;
            for (int i = loadIndex; i < n; i++)
                SetFramePointLoad(frameIndex, i, GetFrameLoadPPattern(frameIndex, i + 1), GetFrameLoadPType(frameIndex, i + 1), GetFrameLoadPDirection(frameIndex, i + 1), GetFrameLoadPStyle(frameIndex, i + 1),
                    GetFrameLoadPValue(frameIndex, i + 1), GetFrameLoadPDistance(frameIndex, i + 1));
            SetFrameLoadPNumber(frameIndex, n - 1);
        }
        /// <summary>
        /// Walks from the highest index down. Removing entry i only shifts entries above i, and
        /// those have already been checked. Walking upward would skip the entry that moves into
        /// slot i after a removal.
        /// </summary>
        public static void RemoveFrameDistributedLoadsByPattern(int frameIndex, int patternIndex)
        {
            for (int i = GetFrameLoadDNumber(frameIndex); i >= 1; i--)
                if (GetFrameLoadDPattern(frameIndex, i) == patternIndex) RemoveFrameDistributedLoadAt(frameIndex, i);
        }
        /// <summary>
        /// Same descending walk as RemoveFrameDistributedLoadsByPattern, for point loads.
        /// </summary>
        public static void RemoveFramePointLoadsByPattern(int frameIndex, int patternIndex)
        {
            for (int i = GetFrameLoadPNumber(frameIndex); i >= 1; i--)
                if (GetFrameLoadPPattern(frameIndex, i) == patternIndex) RemoveFramePointLoadAt(frameIndex, i);
        }
        /// <summary>
        /// In store mode the count is the store list's length; otherwise it is the legacy
        /// Shell.Number.
        /// </summary>
        public static int GetShellCount() { if (PreferShellDomainFromStore) return StructuralModelStore.Instance.Model.ShellElements.Count; return Shell.Number; }
        /// <summary>
        /// A negative count becomes 0. If the allocator cannot reach the requested count, the count
        /// is cut to LegacyShellAllocator.Capacity. In store mode the request is used only to grow
        /// capacity: Shell.Number is set to the store list's length and the list itself is not
        /// resized. In legacy mode Shell.Number takes the clamped count directly.
        /// </summary>
        public static void SetShellCount(int count)
        {
            if (count < 0) count = 0;
            if (count > 0 && !LegacyShellAllocator.EnsureCapacity(count, false)) count = LegacyShellAllocator.Capacity;
            if (PreferShellDomainFromStore) { if (count > StructuralModelStore.Instance.Model.ShellElements.Count) LegacyShellAllocator.EnsureCapacity(count, false); Shell.Number = StructuralModelStore.Instance.Model.ShellElements.Count; return; }
            Shell.Number = count;
        }
        /// <summary>
        /// Adds shell slots after the current last shell; zero or a negative amount does nothing.
        /// Every new StructuralShellElement gets Index equal to its 1-based position, and the store
        /// is marked dirty at the end of either branch.
        /// </summary>
        public static void AppendShellCount(int additional)
        {
            if (additional <= 0) return;
            var model = StructuralModelStore.Instance.Model;
            if (PreferShellDomainFromStore)
            {
                // In store mode the store list is the reference, so Shell.Number is realigned to
                // it before growing.
                if (Shell.Number != model.ShellElements.Count) Shell.Number = model.ShellElements.Count;
                int targetDomain = model.ShellElements.Count + additional;
                // The target is cut to allocator capacity. For example, 10 shells, additional 3
                // and capacity 12 give target 12, so only shells 11 and 12 are added.
                if (!LegacyShellAllocator.EnsureCapacity(targetDomain, false)) targetDomain = LegacyShellAllocator.Capacity;
                while (model.ShellElements.Count < targetDomain)
                {
                    int addIndex = model.ShellElements.Count + 1;
                    // Capacity is checked again for each element, and the loop stops at the first
                    // refusal, so Shell.Number ends equal to the number of elements actually
                    // added.
                    if (!LegacyShellAllocator.EnsureCapacity(addIndex, false)) break;
                    model.ShellElements.Add(new StructuralShellElement { Index = addIndex });
                }
                Shell.Number = model.ShellElements.Count;
                StructuralModelStore.Instance.MarkDirty();
                return;
            }
            // In legacy mode the store list is first made to match Shell.Number. If the store
            // holds more shells, all of them are reimported from legacy data. If it holds fewer,
            // the missing ones are imported one at a time by their next 1-based index.
            if (model.ShellElements.Count > Shell.Number) LegacyModelBridge.ReimportShellsFromLegacy();
            else while (model.ShellElements.Count < Shell.Number) LegacyModelBridge.ImportShellFromLegacy(model.ShellElements.Count + 1);
            // As in store mode, the target is limited to allocator capacity before the loop runs.
            int target = Shell.Number + additional;
            if (!LegacyShellAllocator.EnsureCapacity(target, false)) target = LegacyShellAllocator.Capacity;
            for (int i = Shell.Number + 1; i <= target; i++)
            {
                if (!LegacyShellAllocator.EnsureCapacity(i, false)) break;
                // SetShellCount(i) runs before each Add, so in this branch Shell.Number advances
                // one step at a time, in step with the store list.
                SetShellCount(i);
                model.ShellElements.Add(new StructuralShellElement { Index = i });
            }
            StructuralModelStore.Instance.MarkDirty();
        }
        /// <summary>
        /// The selected-line flag is read and written through ShellStoreAccess on the stored shell;
        /// the getter returns 0 and the setter does nothing when the shell index does not resolve.
        /// </summary>
        public static int GetShellSelectedLinePriv(int shellIndex, int lineIndex) { StructuralShellElement shell; if (TryGetShell(shellIndex, out shell)) return ShellStoreAccess.GetSelectedLinePrivFlag(shell, lineIndex); return 0; }
        public static void SetShellSelectedLinePriv(int shellIndex, int lineIndex, int value) { StructuralShellElement shell; if (TryGetShell(shellIndex, out shell)) ShellStoreAccess.SetSelectedLinePrivFlag(shell, lineIndex, value); }
        /// <summary>
        /// These display settings live on the global Shell and apply to all shells, which is why
        /// they take no shell index.
        /// </summary>
        public static int GetShellShowPower() => Shell.ShowPower;
        public static void SetShellShowPower(int value) => Shell.ShowPower = value;
        public static int GetShellLocalaxis() => Shell.Localaxis;
        public static void SetShellLocalaxis(int value) => Shell.Localaxis = value;
        public static int GetShellUniqueNameShow() => Shell.UniqueName;
        public static void SetShellUniqueNameShow(int value) => Shell.UniqueName = value;
        public static int GetShellSectionsShow() => Shell.SectionsShow;
        public static void SetShellSectionsShow(int value) => Shell.SectionsShow = value;
        public static int GetShellMaterialShow() => Shell.MaterialShow;
        public static void SetShellMaterialShow(int value) => Shell.MaterialShow = value;
        /// <summary>
        /// Indices are 1-based; anything below 1 is rejected before the store is asked, with shell
        /// left null.
        /// </summary>
        public static bool TryGetShell(int oneBasedIndex, out StructuralShellElement shell)
        {
            shell = null;
            if (oneBasedIndex < 1) return false;
            return StructuralModelStore.Instance.Model.ShellElements.TryGet(oneBasedIndex, out shell);
        }

        /// <summary>
        /// Read on every access, so a change to the store's UseAsAuthoritativeSource flag takes
        /// effect on the next call.
        /// </summary>
        private static bool PreferShellDomainFromStore => StructuralModelStore.Instance.UseAsAuthoritativeSource;

        /// <summary>
        /// Succeeds only in store mode. In legacy mode it returns false even for an existing shell,
        /// so callers such as GetShellType return 0 there.
        /// </summary>
        private static bool TryGetShellDomain(int shellIndex, out StructuralShellElement shell)
        {
            shell = null;
            return PreferShellDomainFromStore && shellIndex >= 1 && TryGetShell(shellIndex, out shell);
        }

        /// <summary>
        /// Creates the load list if needed and pads it with default loads until slot loadIndex
        /// exists, then returns that slot. loadIndex is 1-based and is expected to be at least 1.
        /// </summary>
        private static StructuralShellLoad EnsureShellLoad(StructuralShellElement shell, int loadIndex)
        {
            if (shell.Loads == null) shell.Loads = new List<StructuralShellLoad>();
            while (shell.Loads.Count < loadIndex) shell.Loads.Add(new StructuralShellLoad());
            return shell.Loads[loadIndex - 1];
        }

        /// <summary>
        /// Reads one value per line in a fixed order: pattern, type, direction and uniform, then,
        /// only for type 1, A, B, C, D and restriction. This order must stay the same as in
        /// WriteShellLoadRecord. A null line at the end of input converts to 0, and a non-numeric
        /// line throws FormatException.
        /// </summary>
        private static void ReadShellLoadRecord(TextReader reader, int shellIndex, int loadIndex)
        {
            SetShellLoadPattern(shellIndex, loadIndex, Convert.ToInt32(reader.ReadLine()));
            // The type is kept in a local because it decides whether the five extra lines follow.
            int loadType = Convert.ToInt32(reader.ReadLine());
            SetShellLoadType(shellIndex, loadIndex, loadType);
            SetShellLoadDirection(shellIndex, loadIndex, Convert.ToInt32(reader.ReadLine()));
            SetShellLoadUniform(shellIndex, loadIndex, Convert.ToDouble(reader.ReadLine()));
            if (loadType == 1)
            {
                SetShellLoadA(shellIndex, loadIndex, Convert.ToDouble(reader.ReadLine()));
                SetShellLoadB(shellIndex, loadIndex, Convert.ToDouble(reader.ReadLine()));
                SetShellLoadC(shellIndex, loadIndex, Convert.ToDouble(reader.ReadLine()));
                SetShellLoadD(shellIndex, loadIndex, Convert.ToDouble(reader.ReadLine()));
                SetShellLoadRestriction(shellIndex, loadIndex, Convert.ToInt32(reader.ReadLine()));
            }
        }

        /// <summary>
        /// The exact mirror of ReadShellLoadRecord. The type is fetched once, so the same value is
        /// both written and used to choose the branch, and the line count stays consistent with
        /// what the reader expects.
        /// </summary>
        private static void WriteShellLoadRecord(TextWriter writer, int shellIndex, int loadIndex)
        {
            int loadType = GetShellLoadType(shellIndex, loadIndex);
            writer.WriteLine(GetShellLoadPattern(shellIndex, loadIndex));
            writer.WriteLine(loadType);
            writer.WriteLine(GetShellLoadDirection(shellIndex, loadIndex));
            writer.WriteLine(GetShellLoadUniform(shellIndex, loadIndex));
            if (loadType == 1)
            {
                writer.WriteLine(GetShellLoadA(shellIndex, loadIndex));
                writer.WriteLine(GetShellLoadB(shellIndex, loadIndex));
                writer.WriteLine(GetShellLoadC(shellIndex, loadIndex));
                writer.WriteLine(GetShellLoadD(shellIndex, loadIndex));
                writer.WriteLine(GetShellLoadRestriction(shellIndex, loadIndex));
            }
        }

        /// <summary>
        /// The Ensure helpers below each create one nested object on first use, so later writes can
        /// set its fields without a null check.
        /// </summary>
        private static void EnsureShellModifiers(StructuralShellElement shell)
        {
            if (shell.Modifiers == null) shell.Modifiers = new StructuralShellModifiers();
        }

        private static void EnsureShellMesh(StructuralShellElement shell)
        {
            if (shell.Mesh == null) shell.Mesh = new StructuralShellMeshOptions();
        }

        private static void EnsureShellGeometry(StructuralShellElement shell)
        {
            if (shell.Geometry == null) shell.Geometry = new StructuralShellGeometry();
        }

        private static void EnsureShellLocalAxes(StructuralShellElement shell)
        {
            if (shell.LocalAxes == null) shell.LocalAxes = new StructuralShellLocalAxes();
        }

        private static void EnsureShellEnvelope(StructuralShellElement shell)
        {
            if (shell.Envelope == null) shell.Envelope = new StructuralShellEnvelope();
        }

        private static void EnsureShellRenderCache(StructuralShellElement shell)
        {
            if (shell.RenderCache == null) shell.RenderCache = new StructuralShellRenderCache();
        }

        /// <summary>
        /// Picks the X or Y line dictionary by linesX and returns the segment stored under
        /// lineIndex. If there is none, or the stored entry is null, a new segment is stored and
        /// returned. Keys need not be contiguous.
        /// </summary>
        private static StructuralShellMeshLineSegment EnsureShellMeshLine(StructuralShellElement shell, bool linesX, int lineIndex)
        {
            if (shell.MeshLines == null) shell.MeshLines = new StructuralShellMeshLines();
            var lines = linesX ? shell.MeshLines.LinesX : shell.MeshLines.LinesY;
            StructuralShellMeshLineSegment seg;
            if (!lines.TryGetValue(lineIndex, out seg) || seg == null)
            {
                seg = new StructuralShellMeshLineSegment();
                lines[lineIndex] = seg;
            }
            return seg;
        }

        /// <summary>
        /// A nonzero LegacyType wins. Otherwise the code is derived: Wall gives 2 and any other
        /// ShellType gives 1, so codes 3 and 4 can only come from LegacyType.
        /// </summary>
        private static int GetLegacyShellType(StructuralShellElement shell)
        {
            if (shell.LegacyType != 0) return shell.LegacyType;
            return shell.Type == ShellType.Wall ? 2 : 1;
        }

        /// <summary>
        /// Returns 0 outside store mode or when the shell does not resolve, which the plan-view
        /// checks treat as not shown.
        /// </summary>
        public static int GetShellType(int shellIndex) { StructuralShellElement shell; return TryGetShellDomain(shellIndex, out shell) ? GetLegacyShellType(shell) : 0; }

        public static int GetShellVisible(int shellIndex) { StructuralShellElement shell; return TryGetShell(shellIndex, out shell) ? shell.Visible : 0; }

        /// <summary>
        /// Counts joint references, returning 0 for a missing shell or a null JointIndices list.
        /// </summary>
        public static int GetShellPointNumbers(int shellIndex) { StructuralShellElement shell; return TryGetShell(shellIndex, out shell) ? shell.JointIndices?.Count ?? 0 : 0; }

        /// <summary>
        /// Type codes 1, 2 and 4 each have their own flag in Myglobals, and a flag value of 0 means
        /// that type is shown. Any other code, including 0 and 3, returns false.
        /// </summary>
        public static bool IsShellShownInPlanView(int shellIndex)
        {
            if (shellIndex < 1) return false;
            int t = GetShellType(shellIndex);
            return (Myglobals.NotInVeiwFloor == 0 && t == 1) || (Myglobals.NotInVeiwWall == 0 && t == 2) || (Myglobals.NotInVeiwFooting == 0 && t == 4);
        }

        /// <summary>
        /// Same test as IsShellShownInPlanView without type 2, so only types 1 and 4 can pass.
        /// </summary>
        public static bool IsShellFloorOrFootingShownInPlanView(int shellIndex)
        {
            if (shellIndex < 1) return false;
            int t = GetShellType(shellIndex);
            return (Myglobals.NotInVeiwFloor == 0 && t == 1) || (Myglobals.NotInVeiwFooting == 0 && t == 4);
        }

        /// <summary>
        /// Returns NaN for an index below 1 or a shell with no joints. Types 2 and 3 use the
        /// highest joint Z. Other types use the mean Z of joints with a positive number plus
        /// GetShellDZ. For example, joint Z values 3.0, 3.0, 3.2 and 3.2 with DZ 0.1 give 3.1 + 0.1
        /// = 3.2.
        /// </summary>
        public static double GetShellPlanElevationZ(int shellIndex)
        {
            int n = GetShellPointNumbers(shellIndex);
            if (shellIndex < 1 || n < 1) return double.NaN;
            int t = GetShellType(shellIndex);
            if (t == 2 || t == 3)
            {
                double maxZ = double.MinValue;
                for (int j = 1; j <= n; j++) { double z = GetZ(GetShellJointNo(shellIndex, j)); if (maxZ < z) maxZ = z; }
                return maxZ;
            }
            double s = 0; int c = 0;
            for (int j = 1; j <= n; j++) { int jn = GetShellJointNo(shellIndex, j); if (jn <= 0) continue; s += GetZ(jn); c++; }
            // When every joint number is zero or negative, no Z value was summed, so NaN is
            // returned instead of dividing by zero.
            if (c < 1) return double.NaN;
            return s / c + GetShellDZ(shellIndex);
        }
    }
}
