/*
 * Reads and writes per-shell properties for the rest of the program, all keyed by a shell index.
 * Most getters read through TryGetShellDomain, while every setter writes through TryGetShell. When
 * the shell is not found, getters return 0 (modifier getters return 1.0) and setters do nothing.
 * The story and visibility predicates combine a visibility code that must be 0, a plan-view
 * display check and an elevation match against the selected story. Before writing, setters for
 * modifiers, geometry and render-cache data call an Ensure helper so the target sub-object is
 * non-null. Joint and load lists take 1-based indices mapped to list position minus one;
 * render-cache arrays are indexed directly, and index 0 is never read or written here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO.Core.Model
{
    public static partial class StructuralModelAnalysisBridge
    {
        /// <summary>
        /// Tries several tests, from strictest to loosest, and returns true at the first match.
        /// First the shell's plan elevation is checked within tolerance, then within a looser band,
        /// then each joint's Z, and last the snapped plan elevation. Example: zStory 3.0, zShell
        /// 3.006 and tolerance 0.001 fail the first test (0.006 &gt; 0.001) but pass the second,
        /// because loose is 0.01.
        /// </summary>
        public static bool IsShellAtSelectedStory(int shellIndex, double tolerance = 0.001)
        {
            // Story index 0 and any index past the end of levelValue are rejected, so
            // levelValue[SelectedStory] below cannot go out of range.
            if (DROWcls.levelValue == null || Myglobals.SelectedStory < 1 ||
                Myglobals.SelectedStory >= DROWcls.levelValue.Length)
                return false;

            var zStory = DROWcls.levelValue[Myglobals.SelectedStory];
            var zShell = GetShellPlanElevationZ(shellIndex);
            // A NaN plan elevation skips this test and the next one; only the per-joint check can
            // then succeed.
            if (!double.IsNaN(zShell) && Math.Abs(zShell - zStory) <= tolerance)
                return true;
            // The looser band is never narrower than 0.01. When the caller's tolerance is already
            // 0.01 or more, the next test repeats the first.
            var loose = Math.Max(tolerance, 0.01);
            if (!double.IsNaN(zShell) && Math.Abs(zShell - zStory) <= loose)
                return true;

            // A single joint lying at the story level is enough. This covers shells whose plan
            // elevation is NaN or lies off the level, such as walls spanning several stories.
            var n = GetShellPointNumbers(shellIndex);
            for (int p = 1; p <= n; p++)
            {
                var ji = GetShellJointNo(shellIndex, p);
                // GetShellJointNo returns 0 for a missing shell, an out-of-range point or a padded
                // slot, so non-positive numbers mean "no joint" and are skipped.
                if (ji <= 0)
                    continue;
                if (Math.Abs(GetZ(ji) - zStory) <= loose)
                    return true;
            }

            if (!double.IsNaN(zShell))
            {
                // Last resort: the plan elevation is passed to SnapZToNearestPlanElevation with
                // 0.05, and the result is compared to the story level with the loose band.
                var snap = DROWcls.SnapZToNearestPlanElevation(zShell, 0.05);
                if (Math.Abs(snap - zStory) <= loose)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The conditions short-circuit from left to right, so the elevation test runs only for
        /// shells whose visibility code is 0 and that pass the plan-view display check.
        /// </summary>
        public static bool IsShellActiveInPlanView(int shellIndex, double tolerance = 0.001)
        {
            return GetShellVisible(shellIndex) == 0 && IsShellShownInPlanView(shellIndex) && IsShellAtSelectedStory(shellIndex, tolerance);
        }

        public static bool IsShellActiveIn3dView(int shellIndex)
        {
            // Same as the plan-view test but without the story elevation check, so shells on every
            // story count.
            return GetShellVisible(shellIndex) == 0 && IsShellShownInPlanView(shellIndex);
        }

        /// <summary>
        /// Uses the floor-or-footing display check in place of the general one; the visibility code
        /// and story tests are the same.
        /// </summary>
        public static bool IsShellFloorOrFootingActiveInPlanView(int shellIndex, double tolerance = 0.001)
        {
            return GetShellVisible(shellIndex) == 0 && IsShellFloorOrFootingShownInPlanView(shellIndex) && IsShellAtSelectedStory(shellIndex, tolerance);
        }

        /// <summary>
        /// Unlike IsShellActiveInPlanView, the visibility code is ignored here; only display and
        /// story are tested.
        /// </summary>
        public static bool IsShellOnActiveStoryInPlanView(int shellIndex, double tolerance = 0.001)
        {
            return IsShellShownInPlanView(shellIndex) && IsShellAtSelectedStory(shellIndex, tolerance);
        }
        public static int GetShellSelected(int shellIndex)
            { if (TryGetShell(shellIndex, out var _s1)) return _s1.Selected; return 0; }

        /// <summary>
        /// The domain view is consulted first, and when it finds the shell its answer is final: an
        /// out-of-range point returns 0 without falling back to the store. The store is read only
        /// when the domain lookup fails.
        /// </summary>
        public static int GetShellJointNo(int shellIndex, int pointIndex)
            {
            if (TryGetShellDomain(shellIndex, out var _sModel))
                {
            if (pointIndex >= 1 && pointIndex <= _sModel.JointIndices.Count)
        return _sModel.JointIndices[pointIndex - 1]; return 0; }
            if (TryGetShell(shellIndex, out var _s))
            {
            if (pointIndex >= 1 && pointIndex <= _s.JointIndices.Count)
        return _s.JointIndices[pointIndex - 1]; }
 return 0; }

        public static int GetShellSelectedLine(int shellIndex, int lineIndex)
                { if (TryGetShell(shellIndex, out var _s1)) return ShellStoreAccess.GetSelectedLineFlag(_s1, lineIndex); return 0; }
        public static int GetShellSection(int shellIndex)
        {
// Section is read from the domain view first and from the store only if that fails; a missing
// shell gives 0.
if (TryGetShellDomain(shellIndex, out var _p)) return _p.SectionIndex;
            if (TryGetShell(shellIndex, out var _s1)) return _s1.SectionIndex; return 0; }
        public static int GetShellSpringIndex(int shellIndex)
        {
            if (TryGetShellDomain(shellIndex, out var _pDom)) return _pDom.SpringIndex;
            if (TryGetShell(shellIndex, out var _s)) return _s.SpringIndex;
            return 0;
        }

        /// <summary>
        /// Negative spring indices are clamped to 0, so -3 is stored as 0; 0 is also the value a
        /// missing shell reports.
        /// </summary>
        public static void SetShellSpringIndex(int shellIndex, int value)
        {
            if (TryGetShell(shellIndex, out var _s)) _s.SpringIndex = value < 0 ? 0 : value;
        }
        public static void SetShellSelected(int shellIndex, int value)
                { if (TryGetShell(shellIndex, out var _s1)) _s1.Selected = value; }

        public static void SetShellSelectedLine(int shellIndex, int lineIndex, int value)
                { if (TryGetShell(shellIndex, out var _s1)) ShellStoreAccess.SetSelectedLineFlag(_s1, lineIndex, value); }

        /// <summary>
        /// The legacy integer code is kept alongside the enum; only 2 maps to Wall, and every
        /// other code, including unknown ones, becomes Slab.
        /// </summary>
        public static void SetShellType(int shellIndex, int value)
                {
            if (TryGetShell(shellIndex, out var _s1))
            {
                _s1.LegacyType = value;
                _s1.Type = value == 2 ? ShellType.Wall : ShellType.Slab;
            }
        }

        /// <summary>
        /// Pads the joint list with 0 up to pointIndex before assigning. Example: with 3 joints and
        /// pointIndex 5, two zeros are appended, then slot 4 receives jointIndex. Point indices
        /// below 1 are ignored.
        /// </summary>
        public static void SetShellJointNo(int shellIndex, int pointIndex, int jointIndex)
                {
if (TryGetShell(shellIndex, out var _ss1) && pointIndex >= 1)
        {
        while (_ss1.JointIndices.Count < pointIndex) _ss1.JointIndices.Add(0);
        _ss1.JointIndices[pointIndex - 1] = jointIndex; }
 }

        public static void SetShellVisible(int shellIndex, int value)
                { if (TryGetShell(shellIndex, out var _s1)) _s1.Visible = value; }

        /// <summary>
        /// Resizes the joint list to exactly value entries, appending 0 entries or removing from
        /// the end. Kept joints stay in place, so growing then writing with SetShellJointNo fills
        /// the new slots.
        /// </summary>
        public static void SetShellPointNumbers(int shellIndex, int value)
        {
            if (TryGetShell(shellIndex, out var _ss)) { while (_ss.JointIndices.Count < value) _ss.JointIndices.Add(0); while (_ss.JointIndices.Count > value) _ss.JointIndices.RemoveAt(_ss.JointIndices.Count - 1); }
        }

        public static void SetShellSection(int shellIndex, int value)
                { if (TryGetShell(shellIndex, out var _s1)) _s1.SectionIndex = value; }

        public static double GetShellRotateAngle(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) return _s1.RotationAngle; return 0; }

        /// <summary>
        /// The count comes from the domain view's Loads list; the load getters below accept indices
        /// 1 through this count.
        /// </summary>
        public static int GetShellLoadNumber(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) return _s1.Loads.Count; return 0; }
        /// <summary>
        /// Each load getter maps loadIndex to Loads[loadIndex - 1]. Any index outside 1..Count, or
        /// a missing shell, returns 0, which looks the same as a stored 0.
        /// </summary>
        public static int GetShellLoadType(int shellIndex, int loadIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1) && loadIndex >= 1 && loadIndex <= _s1.Loads.Count) return _s1.Loads[loadIndex - 1].LoadType; return 0; }

        public static double GetShellLoadUniform(int shellIndex, int loadIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1) && loadIndex >= 1 && loadIndex <= _s1.Loads.Count) return _s1.Loads[loadIndex - 1].Uniform; return 0; }
        public static int GetShellLoadDirection(int shellIndex, int loadIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1) && loadIndex >= 1 && loadIndex <= _s1.Loads.Count) return _s1.Loads[loadIndex - 1].Direction; return 0; }

        public static int GetShellLoadPattern(int shellIndex, int loadIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1) && loadIndex >= 1 && loadIndex <= _s1.Loads.Count) return _s1.Loads[loadIndex - 1].PatternIndex; return 0; }
        public static double GetShellLoadA(int shellIndex, int loadIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1) && loadIndex >= 1 && loadIndex <= _s1.Loads.Count) return _s1.Loads[loadIndex - 1].A; return 0; }

        public static double GetShellLoadB(int shellIndex, int loadIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1) && loadIndex >= 1 && loadIndex <= _s1.Loads.Count) return _s1.Loads[loadIndex - 1].B; return 0; }
        public static double GetShellLoadC(int shellIndex, int loadIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1) && loadIndex >= 1 && loadIndex <= _s1.Loads.Count) return _s1.Loads[loadIndex - 1].C; return 0; }

        public static double GetShellLoadD(int shellIndex, int loadIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1) && loadIndex >= 1 && loadIndex <= _s1.Loads.Count) return _s1.Loads[loadIndex - 1].D; return 0; }
        public static int GetShellLoadRestriction(int shellIndex, int loadIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1) && loadIndex >= 1 && loadIndex <= _s1.Loads.Count) return _s1.Loads[loadIndex - 1].Restriction; return 0; }
        /// <summary>
        /// Shared by every modifier getter. It reads through TryGetShell, not the domain view, and
        /// calls EnsureShellModifiers first so Modifiers is non-null. Values at or below 1e-12
        /// (zero, negative, tiny) are reported as 1.0, so an unset factor reads as unmodified.
        /// Example: after SetShellModifiersF11(i, 0), GetShellModifiersF11(i) returns 1.0.
        /// </summary>
        private static double GetShellModifierValue(int shellIndex, Func<StructuralShellModifiers, double> pick)
        {
            if (!TryGetShell(shellIndex, out var s)) return 1.0;
            EnsureShellModifiers(s);
            var v = pick(s.Modifiers);
            return v > 1e-12 ? v : 1.0;
        }

        public static double GetShellModifiersF11(int shellIndex) => GetShellModifierValue(shellIndex, m => m.F11);
        /// <summary>
        /// Modifier setters store the value unfiltered; only the getter replaces non-positive
        /// values with 1.0.
        /// </summary>
        public static void SetShellModifiersF11(int shellIndex, double value) { if (TryGetShell(shellIndex, out var s)) { EnsureShellModifiers(s); s.Modifiers.F11 = value; } }

        public static double GetShellModifiersF22(int shellIndex) => GetShellModifierValue(shellIndex, m => m.F22);
        public static void SetShellModifiersF22(int shellIndex, double value) { if (TryGetShell(shellIndex, out var s)) { EnsureShellModifiers(s); s.Modifiers.F22 = value; } }

        public static double GetShellModifiersF12(int shellIndex) => GetShellModifierValue(shellIndex, m => m.F12);
        public static void SetShellModifiersF12(int shellIndex, double value) { if (TryGetShell(shellIndex, out var s)) { EnsureShellModifiers(s); s.Modifiers.F12 = value; } }

        public static double GetShellModifiersM11(int shellIndex) => GetShellModifierValue(shellIndex, m => m.M11);
        public static void SetShellModifiersM11(int shellIndex, double value) { if (TryGetShell(shellIndex, out var s)) { EnsureShellModifiers(s); s.Modifiers.M11 = value; } }

        public static double GetShellModifiersM22(int shellIndex) => GetShellModifierValue(shellIndex, m => m.M22);
        public static void SetShellModifiersM22(int shellIndex, double value) { if (TryGetShell(shellIndex, out var s)) { EnsureShellModifiers(s); s.Modifiers.M22 = value; } }

        public static double GetShellModifiersM12(int shellIndex) => GetShellModifierValue(shellIndex, m => m.M12);
        public static void SetShellModifiersM12(int shellIndex, double value) { if (TryGetShell(shellIndex, out var s)) { EnsureShellModifiers(s); s.Modifiers.M12 = value; } }

        public static double GetShellModifiersV13(int shellIndex) => GetShellModifierValue(shellIndex, m => m.V13);
        public static void SetShellModifiersV13(int shellIndex, double value) { if (TryGetShell(shellIndex, out var s)) { EnsureShellModifiers(s); s.Modifiers.V13 = value; } }

        public static double GetShellModifiersV23(int shellIndex) => GetShellModifierValue(shellIndex, m => m.V23);
        public static void SetShellModifiersV23(int shellIndex, double value) { if (TryGetShell(shellIndex, out var s)) { EnsureShellModifiers(s); s.Modifiers.V23 = value; } }

        public static double GetShellModifiersMass(int shellIndex) => GetShellModifierValue(shellIndex, m => m.Mass);
        public static void SetShellModifiersMass(int shellIndex, double value) { if (TryGetShell(shellIndex, out var s)) { EnsureShellModifiers(s); s.Modifiers.Mass = value; } }

        public static double GetShellModifiersWeight(int shellIndex) => GetShellModifierValue(shellIndex, m => m.Weight);
        public static void SetShellModifiersWeight(int shellIndex, double value) { if (TryGetShell(shellIndex, out var s)) { EnsureShellModifiers(s); s.Modifiers.Weight = value; } }
        /// <summary>
        /// Mesh settings are read from the domain view's Mesh object; a missing shell gives 0.
        /// </summary>
        public static int GetShellMeshType(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _sModel)) return _sModel.Mesh.MeshType; return 0; }
        public static int GetShellMeshAtBeams(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _sModel)) return _sModel.Mesh.MeshAtBeams; return 0; }
        public static int GetShellMeshAtWallEdges(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _sModel)) return _sModel.Mesh.MeshAtWallEdges; return 0; }
        public static int GetShellMeshAtGrids(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _sModel)) return _sModel.Mesh.MeshAtGrids; return 0; }

        public static int GetShellFurtherMesh(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _sModel)) return _sModel.Mesh.FurtherMesh; return 0; }

        public static double GetShellFurtherMeshVal(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _sModel)) return _sModel.Mesh.FurtherMeshValue; return 0; }

        public static double GetShellMeshDistance(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _sModel)) return _sModel.Mesh.MeshDistance; return 0; }

        public static int GetShellMeshEdgeRestraint(int shellIndex)
                { if (TryGetShellDomain(shellIndex, out var _sModel)) return _sModel.Mesh.MeshEdgeRestraint; return 0; }
        /// <summary>
        /// Mesh is checked for null here, so a shell without mesh data reports 0 instead of being
        /// dereferenced.
        /// </summary>
        public static int GetShellAutoEdgeConstraints(int shellIndex)
        {
            if (!TryGetShellDomain(shellIndex, out var _sModel)) return 0;
            if (_sModel.Mesh == null) return 0;
            return _sModel.Mesh.AutoEdgeConstraints;
        }

        public static int GetShellNumberOfMeshLinesX(int shellIndex)
        {
            // A MeshLinesAbOverride above 1 replaces the per-shell count for every shell, in both
            // X and Y. Example: an override of 4 returns 4 for every shell; 0 or 1 fall through to
            // the stored value.
            if (MeshLinesAbOverride > 1) return MeshLinesAbOverride;
            if (TryGetShellDomain(shellIndex, out var _sModel)) return _sModel.Mesh.NumberOfMeshLinesX; return 0;
        }
        public static int GetShellNumberOfMeshLinesY(int shellIndex)
        {
            if (MeshLinesAbOverride > 1) return MeshLinesAbOverride;
            if (TryGetShellDomain(shellIndex, out var _sModel)) return _sModel.Mesh.NumberOfMeshLinesY; return 0;
        }
        public static double GetShellRibsD1(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) return _s1.RibsD1; return 0; }

        public static double GetShellRibsD2(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) return _s1.RibsD2; return 0; }
        public static double GetShellDX(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) return _s1.DX; return 0; }
        public static double GetShellDY(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) return _s1.DY; return 0; }

        public static int GetShellShapeAtElevation(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) return _s1.RenderCache.ShapeAtElevation; return 0; }
        public static int GetShellAllPointAtElevation(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) return _s1.RenderCache.AllPointAtElevation; return 0; }
        public static double GetShellDZ(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) return _s1.DZ; return 0; }

        /// <summary>
        /// Axis values are read through GetShellAxisFromStore. The boolean argument is false for
        /// the X1 and Z1 getters and true for Y2, and the char names the coordinate.
        /// </summary>
        public static double GetShellAxisX1(int shellIndex, int axisIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) return GetShellAxisFromStore(_s1, axisIndex, false, 'X'); return 0; }
        public static double GetShellAxisZ1(int shellIndex, int axisIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) return GetShellAxisFromStore(_s1, axisIndex, false, 'Z'); return 0; }
        public static double GetShellAxisY2(int shellIndex, int axisIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) return GetShellAxisFromStore(_s1, axisIndex, true, 'Y'); return 0; }

        /// <summary>
        /// The 3D axis arrays are indexed directly, so valid indices are 1 through Length - 1;
        /// anything else, or a missing shell, gives 0.
        /// </summary>
        public static int GetShellAxisX13d(int shellIndex, int axisIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) { if (axisIndex >= 1 && axisIndex < _s1.RenderCache.Axis3D.AxisX1.Length) return _s1.RenderCache.Axis3D.AxisX1[axisIndex]; return 0; } return 0; }

        public static int GetShellAxisY13d(int shellIndex, int axisIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) { if (axisIndex >= 1 && axisIndex < _s1.RenderCache.Axis3D.AxisY1.Length) return _s1.RenderCache.Axis3D.AxisY1[axisIndex]; return 0; } return 0; }
        public static int GetShellAxisX23d(int shellIndex, int axisIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) { if (axisIndex >= 1 && axisIndex < _s1.RenderCache.Axis3D.AxisX2.Length) return _s1.RenderCache.Axis3D.AxisX2[axisIndex]; return 0; } return 0; }
        public static int GetShellAxisY23d(int shellIndex, int axisIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) { if (axisIndex >= 1 && axisIndex < _s1.RenderCache.Axis3D.AxisY2.Length) return _s1.RenderCache.Axis3D.AxisY2[axisIndex]; return 0; } return 0; }

        /// <summary>
        /// SelectedforProp is a single static value on Shell, not per shell, so the getter and
        /// setter take no shell index.
        /// </summary>
        public static int GetShellSelectedForProp()
        { return Shell.SelectedforProp; }

        public static void SetShellSelectedForProp(int value)
                { Shell.SelectedforProp = value; }

        public static int GetShellGroup(int shellIndex)
            { if (TryGetShellDomain(shellIndex, out var _s1)) return _s1.GroupIndex; return 0; }
        public static double GetShellArea(int shellIndex)
            { if (TryGetShellDomain(shellIndex, out var _s1)) return _s1.Geometry.Area; return 0; }
        public static double GetShellCenterY(int shellIndex)
            { if (TryGetShellDomain(shellIndex, out var _s1)) return _s1.Geometry.CenterY; return 0; }

        /// <summary>
        /// PointCount is stored on its own and does not track the lengths of the plan coordinate
        /// arrays.
        /// </summary>
        public static int GetShellShapePointNumber(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) return _s1.RenderCache.Plan.PointCount; return 0; }

        /// <summary>
        /// Plan point arrays are indexed directly: pointIndex must be at least 1 and below the
        /// array length.
        /// </summary>
        public static double GetShellShapePointYR(int shellIndex, int pointIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1) && pointIndex >= 1 && pointIndex < _s1.RenderCache.Plan.YR.Length) return _s1.RenderCache.Plan.YR[pointIndex]; return 0; }

        /// <summary>
        /// Render-cache setters create the cache if needed but never grow its arrays. A write at or
        /// past the array length is dropped without error. Example: with XR of length 5, pointIndex
        /// 5 is ignored and 1 through 4 are written.
        /// </summary>
        public static void SetShellShapePointXR(int shellIndex, int pointIndex, double value)
        { if (TryGetShell(shellIndex, out var _s1) && pointIndex >= 1) { EnsureShellRenderCache(_s1); if (pointIndex < _s1.RenderCache.Plan.XR.Length) _s1.RenderCache.Plan.XR[pointIndex] = value; } }
        public static void SetShellShapePointYR(int shellIndex, int pointIndex, double value)
        { if (TryGetShell(shellIndex, out var _s1) && pointIndex >= 1) { EnsureShellRenderCache(_s1); if (pointIndex < _s1.RenderCache.Plan.YR.Length) _s1.RenderCache.Plan.YR[pointIndex] = value; } }

        public static void SetShellShapePointX2D(int shellIndex, int pointIndex, float value)
        { if (TryGetShell(shellIndex, out var _s1) && pointIndex >= 1) { EnsureShellRenderCache(_s1); if (pointIndex < _s1.RenderCache.Plan.X2D.Length) _s1.RenderCache.Plan.X2D[pointIndex] = value; } }
        public static void SetShellShapePointY2D(int shellIndex, int pointIndex, float value)
        { if (TryGetShell(shellIndex, out var _s1) && pointIndex >= 1) { EnsureShellRenderCache(_s1); if (pointIndex < _s1.RenderCache.Plan.Y2D.Length) _s1.RenderCache.Plan.Y2D[pointIndex] = value; } }
        /// <summary>
        /// Sets only the elevation point count; the elevation arrays keep their current lengths.
        /// </summary>
        public static void SetShellShapePointNumberE(int shellIndex, int value)
        { if (TryGetShell(shellIndex, out var _s1)) { EnsureShellRenderCache(_s1); _s1.RenderCache.Elevation.PointCount = value; } }
        public static void SetShellShapePointX2DE(int shellIndex, int pointIndex, float value)
        { if (TryGetShell(shellIndex, out var _s1) && pointIndex >= 1) { EnsureShellRenderCache(_s1); if (pointIndex < _s1.RenderCache.Elevation.X2DE.Length) _s1.RenderCache.Elevation.X2DE[pointIndex] = value; } }
        public static void SetShellShapePointY2DE(int shellIndex, int pointIndex, float value)
        { if (TryGetShell(shellIndex, out var _s1) && pointIndex >= 1) { EnsureShellRenderCache(_s1); if (pointIndex < _s1.RenderCache.Elevation.Y2DE.Length) _s1.RenderCache.Elevation.Y2DE[pointIndex] = value; } }
        public static void SetShellShapePointXRE(int shellIndex, int pointIndex, double value)
        { if (TryGetShell(shellIndex, out var _s1) && pointIndex >= 1) { EnsureShellRenderCache(_s1); if (pointIndex < _s1.RenderCache.Elevation.XRE.Length) _s1.RenderCache.Elevation.XRE[pointIndex] = value; } }
        public static void SetShellShapePointYRE(int shellIndex, int pointIndex, double value)
        { if (TryGetShell(shellIndex, out var _s1) && pointIndex >= 1) { EnsureShellRenderCache(_s1); if (pointIndex < _s1.RenderCache.Elevation.YRE.Length) _s1.RenderCache.Elevation.YRE[pointIndex] = value; } }
        public static void SetShellShapePointZRE(int shellIndex, int pointIndex, double value)
        { if (TryGetShell(shellIndex, out var _s1) && pointIndex >= 1) { EnsureShellRenderCache(_s1); if (pointIndex < _s1.RenderCache.Elevation.ZRE.Length) _s1.RenderCache.Elevation.ZRE[pointIndex] = value; } }

        public static float GetShellShapePointX2D(int shellIndex, int pointIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1) && pointIndex >= 1 && pointIndex < _s1.RenderCache.Plan.X2D.Length) return _s1.RenderCache.Plan.X2D[pointIndex]; return 0; }

        public static int GetShellShapePointNumberE(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1)) return _s1.RenderCache.Elevation.PointCount; return 0; }

        public static float GetShellShapePointY2DE(int shellIndex, int pointIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1) && pointIndex >= 1 && pointIndex < _s1.RenderCache.Elevation.Y2DE.Length) return _s1.RenderCache.Elevation.Y2DE[pointIndex]; return 0; }

        public static double GetShellShapePointYRE(int shellIndex, int pointIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1) && pointIndex >= 1 && pointIndex < _s1.RenderCache.Elevation.YRE.Length) return _s1.RenderCache.Elevation.YRE[pointIndex]; return 0; }
        /// <summary>
        /// Geometry is checked for null before reading Perimeter, so a shell without geometry
        /// reports 0.
        /// </summary>
        public static double GetShellPerimeter(int shellIndex)
        { if (TryGetShellDomain(shellIndex, out var _s1) && _s1.Geometry != null) return _s1.Geometry.Perimeter; return 0; }
        /// <summary>
        /// Geometry setters call EnsureShellGeometry first, so the first write on a shell without
        /// geometry creates it.
        /// </summary>
        public static void SetShellArea(int shellIndex, double value)
        { if (TryGetShell(shellIndex, out var _s1)) { EnsureShellGeometry(_s1); _s1.Geometry.Area = value; } }
        public static void SetShellCenterX(int shellIndex, double value)
        { if (TryGetShell(shellIndex, out var _s1)) { EnsureShellGeometry(_s1); _s1.Geometry.CenterX = value; } }
        public static void SetShellCenterY(int shellIndex, double value)
        { if (TryGetShell(shellIndex, out var _s1)) { EnsureShellGeometry(_s1); _s1.Geometry.CenterY = value; } }
        public static void SetShellCenterZ(int shellIndex, double value)
        { if (TryGetShell(shellIndex, out var _s1)) { EnsureShellGeometry(_s1); _s1.Geometry.CenterZ = value; } }

        /// <summary>
        /// Axis setters pass false for the X1, Y1 and Z1 setters and true for X2, Y2 and Z2, with
        /// the coordinate char, to SetShellAxisOnStore.
        /// </summary>
        public static void SetShellAxisX1(int shellIndex, int axisIndex, double value)
                { if (TryGetShell(shellIndex, out var _s1)) SetShellAxisOnStore(_s1, axisIndex, false, 'X', value); }

        public static void SetShellAxisY1(int shellIndex, int axisIndex, double value)
                { if (TryGetShell(shellIndex, out var _s1)) SetShellAxisOnStore(_s1, axisIndex, false, 'Y', value); }
        public static void SetShellAxisZ1(int shellIndex, int axisIndex, double value)
                { if (TryGetShell(shellIndex, out var _s1)) SetShellAxisOnStore(_s1, axisIndex, false, 'Z', value); }
        public static void SetShellAxisX2(int shellIndex, int axisIndex, double value)
                { if (TryGetShell(shellIndex, out var _s1)) SetShellAxisOnStore(_s1, axisIndex, true, 'X', value); }
        public static void SetShellAxisY2(int shellIndex, int axisIndex, double value)
                { if (TryGetShell(shellIndex, out var _s1)) SetShellAxisOnStore(_s1, axisIndex, true, 'Y', value); }
        public static void SetShellAxisZ2(int shellIndex, int axisIndex, double value)
                { if (TryGetShell(shellIndex, out var _s1)) SetShellAxisOnStore(_s1, axisIndex, true, 'Z', value); }

        /// <summary>
        /// A null GroupInIndices list counts as 0 groups.
        /// </summary>
        public static int GetShellGroupNUM(int shellIndex)
                { if (TryGetShell(shellIndex, out var _s1)) return _s1.GroupInIndices != null ? _s1.GroupInIndices.Count : 0; return 0; }
        /// <summary>
        /// Creates the group list if it is absent, then pads it with 0 or trims it from the end to
        /// exactly value entries, keeping the existing leading entries.
        /// </summary>
        public static void SetShellGroupNUM(int shellIndex, int value)
        {
            if (TryGetShell(shellIndex, out var _ss))
            {
                if (_ss.GroupInIndices == null) _ss.GroupInIndices = new System.Collections.Generic.List<int>();
                while (_ss.GroupInIndices.Count < value) _ss.GroupInIndices.Add(0);
                while (_ss.GroupInIndices.Count > value) _ss.GroupInIndices.RemoveAt(_ss.GroupInIndices.Count - 1);
            }
        }    }
}
