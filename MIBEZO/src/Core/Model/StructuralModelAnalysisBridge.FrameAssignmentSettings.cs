/*
 * Reads and writes per-frame analysis settings addressed by an integer frame index: local axis
 * components, point and distributed load fields, stiffness modifiers, meshing, output stations,
 * end offsets, self weight and end releases. Getters look the frame up through TryGetFrameDomain
 * first and then TryGetFrame, and return 0 or 0.0 when neither yields a frame or a needed
 * sub-object is null. Setters go only through TryGetFrame, create a missing sub-object and then
 * set one field. Modifier getters combine the section's modifiers, found through the frame's
 * Section index, with the frame's own assignment by taking the smaller value, after turning
 * near-zero values into 1.0.
 */
using System;
using System.Linq;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    public static partial class StructuralModelAnalysisBridge
    {
        // ================ FRAME AXES ================
        public static double GetFrameAxisY1(int frameIndex, int axisIndex) {
            // Reads prefer the frame from TryGetFrameDomain and fall back to TryGetFrame. The bool
            // is false for the methods ending in 1 and true for those ending in 2, and the char
            // names the component, here Y.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f)) return GetFrameAxisFromStore(f, axisIndex, false, 'Y');
            if (TryGetFrame(frameIndex, out f)) return GetFrameAxisFromStore(f, axisIndex, false, 'Y');
            // An unknown frame gives 0.0, which can't be told apart from a stored zero component.
            return 0.0;
        }
        public static void SetFrameAxisY1(int frameIndex, int axisIndex, double value) {
            // Writes use only TryGetFrame, so an index that only TryGetFrameDomain knows is
            // ignored, and nothing signals that.
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)) SetFrameAxisOnStore(frame, axisIndex, false, 'Y', value);
        }
        public static double GetFrameAxisZ1(int frameIndex, int axisIndex) {
            // Same two-step lookup as the Y getter; only the component char changes to 'Z'.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f)) return GetFrameAxisFromStore(f, axisIndex, false, 'Z');
            if (TryGetFrame(frameIndex, out f)) return GetFrameAxisFromStore(f, axisIndex, false, 'Z');
            return 0.0;
        }
        public static void SetFrameAxisZ1(int frameIndex, int axisIndex, double value) {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)) SetFrameAxisOnStore(frame, axisIndex, false, 'Z', value);
        }
        public static double GetFrameAxisX2(int frameIndex, int axisIndex) {
            // true selects the second set, so this reads the X component that SetFrameAxisX2
            // writes.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f)) return GetFrameAxisFromStore(f, axisIndex, true, 'X');
            if (TryGetFrame(frameIndex, out f)) return GetFrameAxisFromStore(f, axisIndex, true, 'X');
            return 0.0;
        }
        public static void SetFrameAxisX2(int frameIndex, int axisIndex, double value) {
            // Mirrors the getter's arguments (true, 'X'), so a value set here is read by
            // GetFrameAxisX2 when both lookups resolve to the same frame object.
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)) SetFrameAxisOnStore(frame, axisIndex, true, 'X', value);
        }
        public static double GetFrameAxisY2(int frameIndex, int axisIndex) {
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f)) return GetFrameAxisFromStore(f, axisIndex, true, 'Y');
            if (TryGetFrame(frameIndex, out f)) return GetFrameAxisFromStore(f, axisIndex, true, 'Y');
            return 0.0;
        }
        public static void SetFrameAxisY2(int frameIndex, int axisIndex, double value) {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)) SetFrameAxisOnStore(frame, axisIndex, true, 'Y', value);
        }
        public static double GetFrameAxisZ2(int frameIndex, int axisIndex) {
            // The bool and char pair here is (true, 'Z'), the same pair SetFrameAxisZ2 passes.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f)) return GetFrameAxisFromStore(f, axisIndex, true, 'Z');
            if (TryGetFrame(frameIndex, out f)) return GetFrameAxisFromStore(f, axisIndex, true, 'Z');
            return 0.0;
        }
        public static void SetFrameAxisZ2(int frameIndex, int axisIndex, double value) {
            if (TryGetFrame(frameIndex, out StructuralFrameElement frame)) SetFrameAxisOnStore(frame, axisIndex, true, 'Z', value);
        }

        // ================ FRAME LOADS ================
        public static int GetFrameLoadPDirection(int frameIndex, int loadIndex) {
            // loadIndex is 1-based. Index 1 reads PointLoads[0], and 0, negatives or values above
            // Count fail the range check. Example: with three point loads, index 3 reads
            // PointLoads[2] and index 4 falls through.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && loadIndex >= 1 && loadIndex <= f.PointLoads.Count) return f.PointLoads[loadIndex - 1].Direction;
            // Reached also when the domain frame exists but the index is outside its list, so the
            // same index is checked again against the frame TryGetFrame returns.
            if (TryGetFrame(frameIndex, out f) && loadIndex >= 1 && loadIndex <= f.PointLoads.Count) return f.PointLoads[loadIndex - 1].Direction;
            // 0 is returned once both the frame lookup and the range check fail on both paths.
            return 0;
        }
        public static double GetFrameLoadPDistance(int frameIndex, int loadIndex) {
            // Same 1-based PointLoads indexing as the direction getter, returning the load's
            // Distance.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && loadIndex >= 1 && loadIndex <= f.PointLoads.Count) return f.PointLoads[loadIndex - 1].Distance;
            if (TryGetFrame(frameIndex, out f) && loadIndex >= 1 && loadIndex <= f.PointLoads.Count) return f.PointLoads[loadIndex - 1].Distance;
            return 0.0;
        }
        public static int GetFrameLoadDDirection(int frameIndex, int loadIndex) {
            // Distributed loads use the same 1-based scheme, but the range is checked against
            // DistributedLoads.Count, not PointLoads. Example: with two distributed loads, index 2
            // reads DistributedLoads[1].
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && loadIndex >= 1 && loadIndex <= f.DistributedLoads.Count) return f.DistributedLoads[loadIndex - 1].Direction;
            if (TryGetFrame(frameIndex, out f) && loadIndex >= 1 && loadIndex <= f.DistributedLoads.Count) return f.DistributedLoads[loadIndex - 1].Direction;
            return 0;
        }
        public static double GetFrameLoadDDistance1(int frameIndex, int loadIndex) {
            // Distance1 through Distance4 are read one per getter with identical lookup and range
            // rules; only the returned field differs.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && loadIndex >= 1 && loadIndex <= f.DistributedLoads.Count) return f.DistributedLoads[loadIndex - 1].Distance1;
            if (TryGetFrame(frameIndex, out f) && loadIndex >= 1 && loadIndex <= f.DistributedLoads.Count) return f.DistributedLoads[loadIndex - 1].Distance1;
            return 0.0;
        }
        public static double GetFrameLoadDDistance2(int frameIndex, int loadIndex) {
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && loadIndex >= 1 && loadIndex <= f.DistributedLoads.Count) return f.DistributedLoads[loadIndex - 1].Distance2;
            if (TryGetFrame(frameIndex, out f) && loadIndex >= 1 && loadIndex <= f.DistributedLoads.Count) return f.DistributedLoads[loadIndex - 1].Distance2;
            return 0.0;
        }
        public static double GetFrameLoadDDistance3(int frameIndex, int loadIndex) {
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && loadIndex >= 1 && loadIndex <= f.DistributedLoads.Count) return f.DistributedLoads[loadIndex - 1].Distance3;
            if (TryGetFrame(frameIndex, out f) && loadIndex >= 1 && loadIndex <= f.DistributedLoads.Count) return f.DistributedLoads[loadIndex - 1].Distance3;
            return 0.0;
        }
        public static double GetFrameLoadDDistance4(int frameIndex, int loadIndex) {
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && loadIndex >= 1 && loadIndex <= f.DistributedLoads.Count) return f.DistributedLoads[loadIndex - 1].Distance4;
            if (TryGetFrame(frameIndex, out f) && loadIndex >= 1 && loadIndex <= f.DistributedLoads.Count) return f.DistributedLoads[loadIndex - 1].Distance4;
            return 0.0;
        }
        public static int GetFrameLoadDType(int frameIndex, int loadIndex) {
            // LoadType comes from the distributed load at loadIndex - 1; out-of-range indexes give
            // 0.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && loadIndex >= 1 && loadIndex <= f.DistributedLoads.Count) return f.DistributedLoads[loadIndex - 1].LoadType;
            if (TryGetFrame(frameIndex, out f) && loadIndex >= 1 && loadIndex <= f.DistributedLoads.Count) return f.DistributedLoads[loadIndex - 1].LoadType;
            return 0;
        }
        public static int GetFrameLoadDStyle(int frameIndex, int loadIndex) {
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && loadIndex >= 1 && loadIndex <= f.DistributedLoads.Count) return f.DistributedLoads[loadIndex - 1].Style;
            if (TryGetFrame(frameIndex, out f) && loadIndex >= 1 && loadIndex <= f.DistributedLoads.Count) return f.DistributedLoads[loadIndex - 1].Style;
            return 0;
        }
        public static int GetFrameLoadPType(int frameIndex, int loadIndex) {
            // Point loads have their own LoadType and Style fields, read with the same 1-based
            // rule against PointLoads.Count.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && loadIndex >= 1 && loadIndex <= f.PointLoads.Count) return f.PointLoads[loadIndex - 1].LoadType;
            if (TryGetFrame(frameIndex, out f) && loadIndex >= 1 && loadIndex <= f.PointLoads.Count) return f.PointLoads[loadIndex - 1].LoadType;
            return 0;
        }
        public static int GetFrameLoadPStyle(int frameIndex, int loadIndex) {
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && loadIndex >= 1 && loadIndex <= f.PointLoads.Count) return f.PointLoads[loadIndex - 1].Style;
            if (TryGetFrame(frameIndex, out f) && loadIndex >= 1 && loadIndex <= f.PointLoads.Count) return f.PointLoads[loadIndex - 1].Style;
            return 0;
        }

        // ================ SECTION MODIFIER MINIMA IN FRAME ASSIGNMENTS ================
        // Assignment i Section Modifiers (multiplikatori 0..1):
        // krajnja vrednost koja se koristi u analizi/zapisu = min(section, frame assignment).
        private static double NormalizeModifierForMin(double value) {
            // A value at or below 1e-12, including zero and negatives, counts as unset and becomes
            // the neutral multiplier 1.0 so it can't win the minimum. Example: 0 gives 1.0, -0.2
            // gives 1.0, 0.35 stays 0.35.
            if (value <= 1e-12) return 1.0;
            return value;
        }

        /// <summary>
        /// Both sides are normalized before Math.Min, so an unset side defers to the other and two
        /// unset sides give 1.0. Example: 0.7 and 0.5 give 0.5, 0 and 0.35 give 0.35, 0 and 0 give
        /// 1.0. A value above 1.0 is capped by an unset side: 1.2 against 0 gives 1.0.
        /// </summary>
        private static double MinSectionAndAssignmentModifier(double sectionValue, double assignmentValue) {
            return Math.Min(NormalizeModifierForMin(sectionValue), NormalizeModifierForMin(assignmentValue));
        }

        /// <summary>
        /// Succeeds only for an index of 1 or more whose section the store returns with non-null
        /// Modifiers. sectionMods is null on every false return.
        /// </summary>
        private static bool TryGetSectionModifiers(int sectionIndex, out StructuralSectionModifiers sectionMods)
        {
            sectionMods = null;
            // Indexes below 1, such as the 0 that GetFrameSectionIndex gives for an unknown frame,
            // skip the store lookup entirely.
            if (sectionIndex < 1) return false;
            // The null-conditional covers a null section as well as a section without Modifiers;
            // both count as no section data.
            if (!SectionStoreAccess.TryGetSection(sectionIndex, out StructuralSection sec) || sec?.Modifiers == null) return false;
            sectionMods = sec.Modifiers;
            return true;
        }

        /// <summary>
        /// Finds the frame's own modifier assignment, trying the domain lookup first. A domain
        /// frame with null Modifiers does not end the search: the frame from TryGetFrame is checked
        /// next.
        /// </summary>
        private static bool TryGetFrameAssignmentModifiers(int frameIndex, out StructuralFrameModifiers assignmentMods)
        {
            assignmentMods = null;
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement frame) && frame?.Modifiers != null) {
                assignmentMods = frame.Modifiers;
                return true;
            }
            if (TryGetFrame(frameIndex, out frame) && frame?.Modifiers != null) {
                assignmentMods = frame.Modifiers;
                return true;
            }
            return false;
        }

        private static int GetFrameSectionIndex(int frameIndex)
        {
            // Returns the frame's Section index. An unknown frame gives 0, which
            // TryGetSectionModifiers rejects, so the section side of a modifier stays at 1.0.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f != null) return f.Section;
            if (TryGetFrame(frameIndex, out f) && f != null) return f.Section;
            return 0;
        }

        /// <summary>
        /// Rewrites the target's flat Modifiers* properties in place with min(section, own value).
        /// If the section index yields no modifiers, the target is left untouched, near-zero values
        /// included. Running it twice gives the same result as once, because each result is above
        /// 1e-12 and no larger than the section value.
        /// </summary>
        private static void ApplyMinSectionAndAssignmentModifiers(StructuralFrameElement target, int sectionIndex)
        {
            if (target == null) return;
            if (!TryGetSectionModifiers(sectionIndex, out StructuralSectionModifiers sec)) return;

            // Example: section Area 0.8 with target ModifiersArea 0 stores 0.8; with target 0.5 it
            // stores 0.5.
            target.ModifiersArea = MinSectionAndAssignmentModifier(sec.Area, target.ModifiersArea);
            target.ModifiersShear2 = MinSectionAndAssignmentModifier(sec.Shear2, target.ModifiersShear2);
            target.ModifiersShear3 = MinSectionAndAssignmentModifier(sec.Shear3, target.ModifiersShear3);
            target.ModifiersTorsional = MinSectionAndAssignmentModifier(sec.Torsional, target.ModifiersTorsional);
            target.ModifiersI2 = MinSectionAndAssignmentModifier(sec.I2, target.ModifiersI2);
            target.ModifiersI3 = MinSectionAndAssignmentModifier(sec.I3, target.ModifiersI3);
            target.ModifiersMass = MinSectionAndAssignmentModifier(sec.Mass, target.ModifiersMass);
            target.ModifiersWeight = MinSectionAndAssignmentModifier(sec.Weight, target.ModifiersWeight);
        }

        /// <summary>
        /// Each side starts at the neutral 1.0 and is replaced only when its lookup succeeds, so a
        /// frame with neither a section nor an assignment resolves to 1.0. The two delegates choose
        /// which property is read from the section and from the assignment.
        /// </summary>
        private static double ResolveFrameModifier(int frameIndex, Func<StructuralSectionModifiers, double> sectionPick, Func<StructuralFrameModifiers, double> assignmentPick)
        {
            double secV = 1.0;
            if (TryGetSectionModifiers(GetFrameSectionIndex(frameIndex), out StructuralSectionModifiers sec))
                secV = sectionPick(sec);
            double asgV = 1.0;
            if (TryGetFrameAssignmentModifiers(frameIndex, out StructuralFrameModifiers asg))
                asgV = assignmentPick(asg);
            // Example: section I3 0.7 with no assignment gives min(0.7, 1.0) = 0.7. The same
            // section with assignment 0.35 gives 0.35.
            return MinSectionAndAssignmentModifier(secV, asgV);
        }

        /// <summary>
        /// Each getter passes the same-named property for both sides. Because of the normalization
        /// the result is always above 1e-12 and never above either normalized side.
        /// </summary>
        public static double GetFrameModifiersArea(int frameIndex) => ResolveFrameModifier(frameIndex, m => m.Area, m => m.Area);
        public static double GetFrameModifiersShear2(int frameIndex) => ResolveFrameModifier(frameIndex, m => m.Shear2, m => m.Shear2);
        public static double GetFrameModifiersShear3(int frameIndex) => ResolveFrameModifier(frameIndex, m => m.Shear3, m => m.Shear3);
        public static double GetFrameModifiersTorsional(int frameIndex) => ResolveFrameModifier(frameIndex, m => m.Torsional, m => m.Torsional);
        public static double GetFrameModifiersI2(int frameIndex) => ResolveFrameModifier(frameIndex, m => m.I2, m => m.I2);
        public static double GetFrameModifiersI3(int frameIndex) => ResolveFrameModifier(frameIndex, m => m.I3, m => m.I3);
        public static double GetFrameModifiersWeight(int frameIndex) => ResolveFrameModifier(frameIndex, m => m.Weight, m => m.Weight);
        public static double GetFrameModifiersMass(int frameIndex) => ResolveFrameModifier(frameIndex, m => m.Mass, m => m.Mass);

        // ================ FRAME MESH DETAILS ================
        public static int GetFrameAutoMesh(int frameIndex) {
            // Mesh values are read only when the frame has a Mesh object. A found frame whose Mesh
            // is null counts as a miss, and the TryGetFrame frame is tried next.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f.Mesh != null) return f.Mesh.AutoMesh;
            if (TryGetFrame(frameIndex, out f) && f.Mesh != null) return f.Mesh.AutoMesh;
            // 0 is both the answer for an unknown frame and for a frame without mesh settings.
            return 0;
        }
        public static int GetFrameMeshAtJoints(int frameIndex) {
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f.Mesh != null) return f.Mesh.MeshAtJoints;
            if (TryGetFrame(frameIndex, out f) && f.Mesh != null) return f.Mesh.MeshAtJoints;
            return 0;
        }
        public static int GetFrameMeshAtFrames(int frameIndex) {
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f.Mesh != null) return f.Mesh.MeshAtFrames;
            if (TryGetFrame(frameIndex, out f) && f.Mesh != null) return f.Mesh.MeshAtFrames;
            return 0;
        }
        public static int GetFrameMeshMinN(int frameIndex) {
            // MeshMinN and MeshMinNValue are separate fields, each read with the same lookup and
            // null check.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f.Mesh != null) return f.Mesh.MeshMinN;
            if (TryGetFrame(frameIndex, out f) && f.Mesh != null) return f.Mesh.MeshMinN;
            return 0;
        }
        public static int GetFrameMeshMinNValue(int frameIndex) {
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f.Mesh != null) return f.Mesh.MeshMinNValue;
            if (TryGetFrame(frameIndex, out f) && f.Mesh != null) return f.Mesh.MeshMinNValue;
            return 0;
        }
        public static int GetFrameMeshMaxL(int frameIndex) {
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f.Mesh != null) return f.Mesh.MeshMaxL;
            if (TryGetFrame(frameIndex, out f) && f.Mesh != null) return f.Mesh.MeshMaxL;
            return 0;
        }
        public static double GetFrameMeshMaxLValue(int frameIndex) {
            // The only mesh getter returning a double; its fallback is 0.0 rather than 0.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f.Mesh != null) return f.Mesh.MeshMaxLValue;
            if (TryGetFrame(frameIndex, out f) && f.Mesh != null) return f.Mesh.MeshMaxLValue;
            return 0.0;
        }

        // ================ FRAME OUTPUT STATIONS ================
        public static int GetFrameStationsType(int frameIndex) {
            // Station values need a non-null OutputStations object on the found frame, or the next
            // lookup is tried.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f.OutputStations != null) return f.OutputStations.StationsType;
            if (TryGetFrame(frameIndex, out f) && f.OutputStations != null) return f.OutputStations.StationsType;
            return 0;
        }
        public static int GetFrameMinNumberStationsV(int frameIndex) {
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f.OutputStations != null) return f.OutputStations.MinNumberStations;
            if (TryGetFrame(frameIndex, out f) && f.OutputStations != null) return f.OutputStations.MinNumberStations;
            return 0;
        }
        public static double GetFrameMaxStationSpacingV(int frameIndex) {
            // Returns MaxStationSpacing as stored, with 0.0 when no frame with stations is found.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f.OutputStations != null) return f.OutputStations.MaxStationSpacing;
            if (TryGetFrame(frameIndex, out f) && f.OutputStations != null) return f.OutputStations.MaxStationSpacing;
            return 0.0;
        }

        // ================ END OFFSETS ================
        public static double GetFrameRigidzonefactor(int frameIndex) {
            // End offset getters need a non-null EndOffsets object. Without one the result is 0.0,
            // the same as an unknown frame.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f.EndOffsets != null) return f.EndOffsets.RigidZoneFactor;
            if (TryGetFrame(frameIndex, out f) && f.EndOffsets != null) return f.EndOffsets.RigidZoneFactor;
            return 0.0;
        }
        public static double GetFrameEndOffsetI(int frameIndex) {
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f.EndOffsets != null) return f.EndOffsets.OffsetI;
            if (TryGetFrame(frameIndex, out f) && f.EndOffsets != null) return f.EndOffsets.OffsetI;
            return 0.0;
        }
        public static double GetFrameEndOffsetJ(int frameIndex) {
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f.EndOffsets != null) return f.EndOffsets.OffsetJ;
            if (TryGetFrame(frameIndex, out f) && f.EndOffsets != null) return f.EndOffsets.OffsetJ;
            return 0.0;
        }
        public static int GetFrameEndOffsetAlongLength(int frameIndex) {
            // Returns EndOffsets.Mode, the field that SetFrameEndOffsetAlongLength writes.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f.EndOffsets != null) return f.EndOffsets.Mode;
            if (TryGetFrame(frameIndex, out f) && f.EndOffsets != null) return f.EndOffsets.Mode;
            return 0;
        }
        public static void SetFrameEndOffsetI(int frameIndex, double value) {
            // A frame without end offsets gets a new StructuralFrameEndOffsets before the field is
            // set. The first setter call creates the object and later calls reuse it, and fields
            // not written keep what the new object starts with.
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.EndOffsets == null) f.EndOffsets = new StructuralFrameEndOffsets();
                f.EndOffsets.OffsetI = value;
            }
        }
        public static void SetFrameEndOffsetJ(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.EndOffsets == null) f.EndOffsets = new StructuralFrameEndOffsets();
                // Only OffsetJ changes; OffsetI, Mode and RigidZoneFactor on an existing object
                // stay as they were.
                f.EndOffsets.OffsetJ = value;
            }
        }
        public static void SetFrameEndOffsetAlongLength(int frameIndex, int value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.EndOffsets == null) f.EndOffsets = new StructuralFrameEndOffsets();
                f.EndOffsets.Mode = value;
            }
        }
        public static void SetFrameRigidzonefactor(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.EndOffsets == null) f.EndOffsets = new StructuralFrameEndOffsets();
                // Stored as given, with no range check on the factor.
                f.EndOffsets.RigidZoneFactor = value;
            }
        }

        // ================ FRAME SELF WEIGHT ================
        public static void SetFrameSelfWeightOption(int frameIndex, int value) {
            // Stored without validation; the getter below returns the same int from the frame it
            // finds.
            if (TryGetFrame(frameIndex, out var f)) f.SelfWeightOption = value;
        }
        public static int GetFrameSelfWeightOption(int frameIndex) {
            // Unlike the mesh and offset getters, no sub-object has to exist, so any found frame
            // returns its value.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f)) return f.SelfWeightOption;
            if (TryGetFrame(frameIndex, out f)) return f.SelfWeightOption;
            return 0;
        }
        public static int GetFrameSlabMesh(int frameIndex) {
            // FrameSlabMesh lives on the same Mesh object the mesh getters read, so it needs a
            // non-null Mesh as they do.
            if (TryGetFrameDomain(frameIndex, out StructuralFrameElement f) && f.Mesh != null) return f.Mesh.FrameSlabMesh;
            if (TryGetFrame(frameIndex, out f) && f.Mesh != null) return f.Mesh.FrameSlabMesh;
            return 0;
        }
        public static void SetFrameSlabMesh(int frameIndex, int value) {
            if (TryGetFrame(frameIndex, out var f)) {
                // Creating Mesh here also makes the other mesh getters read the new object instead
                // of falling back to 0.
                if (f.Mesh == null) f.Mesh = new StructuralFrameMeshOptions();
                f.Mesh.FrameSlabMesh = value;
            }
        }
        public static void SetFrameAnalisesSecNumbers(int frameIndex, int value) {
            if (TryGetFrame(frameIndex, out var f)) {
                // AnalysisSectionCount shares the OutputStations object read by the station
                // getters, so calling this on a frame without stations makes those getters return
                // the new object's values.
                if (f.OutputStations == null) f.OutputStations = new StructuralFrameOutputStations();
                f.OutputStations.AnalysisSectionCount = value;
            }
        }

        // ================ FRAME TYPE ================
        public static void SetFrameType(int frameIndex, int value) {
            // Interno mapiranje nazad u legacy int za back-compat sa postojećim kodom
            SetFrameLegacyType(frameIndex, value);
        }

        // ================ END RELEASES (FRAME) ================
        public static void SetFrameReleaseAxialI(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Releases == null) f.Releases = new StructuralFrameEndReleases();
                f.Releases.AxialI = value;
            }
        }
        public static void SetFrameReleaseShear2I(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Releases == null) f.Releases = new StructuralFrameEndReleases();
                f.Releases.Shear2I = value;
            }
        }
        public static void SetFrameReleaseShear3I(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Releases == null) f.Releases = new StructuralFrameEndReleases();
                f.Releases.Shear3I = value;
            }
        }
        public static void SetFrameReleaseTorsionI(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Releases == null) f.Releases = new StructuralFrameEndReleases();
                // Only TorsionI changes; the other end-I and end-J components on an existing
                // Releases object keep their values.
                f.Releases.TorsionI = value;
            }
        }
        public static void SetFrameReleaseMoment22I(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Releases == null) f.Releases = new StructuralFrameEndReleases();
                f.Releases.Moment22I = value;
            }
        }
        public static void SetFrameReleaseMoment33I(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Releases == null) f.Releases = new StructuralFrameEndReleases();
                f.Releases.Moment33I = value;
            }
        }
        public static void SetFrameReleaseAxialJ(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                // The J-end setters follow the same create-then-set order as the I-end ones,
                // writing the ...J field.
                if (f.Releases == null) f.Releases = new StructuralFrameEndReleases();
                f.Releases.AxialJ = value;
            }
        }
        public static void SetFrameReleaseShear2J(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Releases == null) f.Releases = new StructuralFrameEndReleases();
                f.Releases.Shear2J = value;
            }
        }
        public static void SetFrameReleaseShear3J(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Releases == null) f.Releases = new StructuralFrameEndReleases();
                f.Releases.Shear3J = value;
            }
        }
        public static void SetFrameReleaseTorsionJ(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Releases == null) f.Releases = new StructuralFrameEndReleases();
                f.Releases.TorsionJ = value;
            }
        }
        public static void SetFrameReleaseMoment22J(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Releases == null) f.Releases = new StructuralFrameEndReleases();
                f.Releases.Moment22J = value;
            }
        }
        public static void SetFrameReleaseMoment33J(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Releases == null) f.Releases = new StructuralFrameEndReleases();
                f.Releases.Moment33J = value;
            }
        }


        // ================ FRAME MODIFIERS (SET) ================
        public static void SetFrameModifiersArea(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                // Writes the raw assignment value. Reads go through ResolveFrameModifier, so a
                // stored 0 reads back as the section value or 1.0. Example: with section Area 0.8,
                // setting 0 here makes GetFrameModifiersArea return 0.8.
                if (f.Modifiers == null) f.Modifiers = new StructuralFrameModifiers();
                f.Modifiers.Area = value;
            }
        }
        public static void SetFrameModifiersShear2(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Modifiers == null) f.Modifiers = new StructuralFrameModifiers();
                // Shear2 is kept apart from Shear3 on both the assignment and section sides.
                f.Modifiers.Shear2 = value;
            }
        }
        public static void SetFrameModifiersShear3(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Modifiers == null) f.Modifiers = new StructuralFrameModifiers();
                f.Modifiers.Shear3 = value;
            }
        }
        public static void SetFrameModifiersTorsional(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Modifiers == null) f.Modifiers = new StructuralFrameModifiers();
                f.Modifiers.Torsional = value;
            }
        }
        public static void SetFrameModifiersI2(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Modifiers == null) f.Modifiers = new StructuralFrameModifiers();
                f.Modifiers.I2 = value;
            }
        }
        public static void SetFrameModifiersI3(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Modifiers == null) f.Modifiers = new StructuralFrameModifiers();
                // An I3 value above the section's I3 is stored but has no effect on reads, because
                // the minimum keeps the section value.
                f.Modifiers.I3 = value;
            }
        }
        public static void SetFrameModifiersMass(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Modifiers == null) f.Modifiers = new StructuralFrameModifiers();
                // Mass and Weight are separate modifiers, each resolved on its own against the
                // section's Mass and Weight.
                f.Modifiers.Mass = value;
            }
        }
        public static void SetFrameModifiersWeight(int frameIndex, double value) {
            if (TryGetFrame(frameIndex, out var f)) {
                if (f.Modifiers == null) f.Modifiers = new StructuralFrameModifiers();
                // Like the other modifier setters, this writes only to the TryGetFrame object,
                // while reads check the domain frame's Modifiers first.
                f.Modifiers.Weight = value;
            }
        }
    }
}
