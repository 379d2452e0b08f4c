/*
 * Reads and writes per-joint nodal data and per-frame attributes through one-based indices,
 * keeping each joint's loads and prescribed displacements in dictionaries keyed by load-pattern
 * index. Joint setters first call EnsureJointInStore and then look the joint up with TryGetJoint,
 * so a write lands only if that lookup then succeeds. The joint getters in this file return 0, 0f
 * or an empty string when no joint is found. The Add and Clear methods are built from the matching
 * public getters and setters, so they share the same row-creation and fallback rules. Frame
 * getters read the store row when the store is authoritative and the index is at least 1, and
 * otherwise fall back to TryGetFrame with a default. The helpers at the end hand the solver frame
 * copies instead of store rows, and GetJointLoadForcesMomentsForAnalysis turns locally defined
 * joint loads into global ones.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// آداپتور برای ایجاد تدریجی Analysis-Centric بدون تغییر فوری در تمام Caller ها.
    /// </summary>
    public static partial class StructuralModelAnalysisBridge
    {
        /// <summary>
        /// همان نقشه‌برداری است که حل‌کننده در زمان تحلیل به‌کار می‌برد
        /// (<see cref="JointLoadCoordinateTransform"/>): چرخش LOCAL→GLOBAL در صورت نیاز.
        /// </summary>
        public static void GetJointLoadForcesMomentsForAnalysis(
            int oneBasedIndex, int patternIndex,
            out double fx, out double fy, out double fz,
            out double mx, out double my, out double mz)
        {
            // The raw components are read first so that they are the answer whenever no rotation
            // applies; both early returns below leave all six exactly as stored.
            fx = GetPowerX(oneBasedIndex, patternIndex);
            fy = GetPowerY(oneBasedIndex, patternIndex);
            fz = GetPowerZ(oneBasedIndex, patternIndex);
            mx = GetMomentXx(oneBasedIndex, patternIndex);
            my = GetMomentYy(oneBasedIndex, patternIndex);
            mz = GetMomentZz(oneBasedIndex, patternIndex);

            // Only coordinate-system code 1 is rotated; any other code, including the 0 that
            // ClearJointPatternForces writes, is returned as stored.
            if (GetLoadCoordinateSystem(oneBasedIndex, patternIndex) != 1)
                return;
            // With local axes mode 0 the values are returned unrotated even when the load is
            // flagged as local, because the joint angles are never applied.
            if (GetLocalAxesMode(oneBasedIndex) == 0)
                return;

            // The 3x3 matrix is built from the joint's three local angles and then applied in
            // place to both the force triple and the moment triple, so all six out values end up
            // in global axes.
            var r = new double[3, 3];
            JointLoadCoordinateTransform.BuildRotationMatrix(
                GetLocalAngleX(oneBasedIndex), GetLocalAngleY(oneBasedIndex), GetLocalAngleZ(oneBasedIndex), r);
            JointLoadCoordinateTransform.LocalToGlobal(r, ref fx, ref fy, ref fz, ref mx, ref my, ref mz);
        }

        /// <summary>
        /// Lazily creates the load row for a pattern and stores it before returning, so every
        /// setter that passes through here leaves a row behind, even when it writes 0.0;
        /// ClearAllJointLoads removes such rows all at once.
        /// </summary>
        private static StructuralJointLoadValues GetOrCreateJointLoad(StructuralJoint joint, int patternIndex)
        {
            if (!joint.LoadsByPattern.TryGetValue(patternIndex, out var row))
            {
                row = new StructuralJointLoadValues();
                joint.LoadsByPattern[patternIndex] = row;
            }

            return row;
        }

        /// <summary>
        /// Same lazy creation as GetOrCreateJointLoad, but for the prescribed translations and
        /// rotations kept in DisplacementsByPattern under the same pattern key.
        /// </summary>
        private static StructuralJointDisplacement GetOrCreateJointDisplacement(StructuralJoint joint, int patternIndex)
        {
            if (!joint.DisplacementsByPattern.TryGetValue(patternIndex, out var row))
            {
                row = new StructuralJointDisplacement();
                joint.DisplacementsByPattern[patternIndex] = row;
            }

            return row;
        }

        /// <summary>
        /// Each joint setter follows the same two steps: EnsureJointInStore is called first so the
        /// joint can be found, then the value is written only if TryGetJoint succeeds; if the
        /// lookup still fails the write is dropped without an error.
        /// </summary>
        public static void SetPowerX(int oneBasedIndex, int patternIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                GetOrCreateJointLoad(j, patternIndex).ForceX = value;
        }

        public static void SetPowerY(int oneBasedIndex, int patternIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                GetOrCreateJointLoad(j, patternIndex).ForceY = value;
        }

        public static void SetPowerZ(int oneBasedIndex, int patternIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                GetOrCreateJointLoad(j, patternIndex).ForceZ = value;
        }

        /// <summary>
        /// Add methods are read-modify-write through the public getter and setter, e.g. a stored
        /// ForceX of 2.5 with delta -1.0 becomes 1.5; with no stored row, whatever the getter
        /// reports is the base, and the setter then creates the row.
        /// </summary>
        public static void AddPowerX(int oneBasedIndex, int patternIndex, double delta)
        {
            SetPowerX(oneBasedIndex, patternIndex, GetPowerX(oneBasedIndex, patternIndex) + delta);
        }

        public static void AddPowerY(int oneBasedIndex, int patternIndex, double delta)
        {
            SetPowerY(oneBasedIndex, patternIndex, GetPowerY(oneBasedIndex, patternIndex) + delta);
        }

        public static void AddPowerZ(int oneBasedIndex, int patternIndex, double delta)
        {
            SetPowerZ(oneBasedIndex, patternIndex, GetPowerZ(oneBasedIndex, patternIndex) + delta);
        }

        public static void AddMomentXx(int oneBasedIndex, int patternIndex, double delta)
        {
            SetMomentXx(oneBasedIndex, patternIndex, GetMomentXx(oneBasedIndex, patternIndex) + delta);
        }

        public static void AddMomentYy(int oneBasedIndex, int patternIndex, double delta)
        {
            SetMomentYy(oneBasedIndex, patternIndex, GetMomentYy(oneBasedIndex, patternIndex) + delta);
        }

        /// <summary>
        /// Same read-modify-write as the other Add methods, with the sum held in v before it is
        /// written back.
        /// </summary>
        public static void AddMomentZz(int oneBasedIndex, int patternIndex, double delta)
        {
            double v = GetMomentZz(oneBasedIndex, patternIndex) + delta;
            SetMomentZz(oneBasedIndex, patternIndex, v);
        }

        /// <summary>
        /// Moment setters write the MomentXX, MomentYY and MomentZZ fields of the same per-pattern
        /// load row the force setters use, so forces and moments for one pattern share one row.
        /// </summary>
        public static void SetMomentXx(int oneBasedIndex, int patternIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                GetOrCreateJointLoad(j, patternIndex).MomentXX = value;
        }

        public static void SetMomentYy(int oneBasedIndex, int patternIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                GetOrCreateJointLoad(j, patternIndex).MomentYY = value;
        }

        public static void SetMomentZz(int oneBasedIndex, int patternIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                GetOrCreateJointLoad(j, patternIndex).MomentZZ = value;
        }

        /// <summary>
        /// Displacement setters mirror the load setters but write to the DisplacementsByPattern
        /// row, which is separate from the load row, so zeroing forces leaves these values as they
        /// are.
        /// </summary>
        public static void SetTranslationX(int oneBasedIndex, int patternIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var t))
                GetOrCreateJointDisplacement(t, patternIndex).TranslationX = value;
        }

        public static void SetTranslationY(int oneBasedIndex, int patternIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var t))
                GetOrCreateJointDisplacement(t, patternIndex).TranslationY = value;
        }

        public static void SetTranslationZ(int oneBasedIndex, int patternIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var t))
                GetOrCreateJointDisplacement(t, patternIndex).TranslationZ = value;
        }

        public static void SetRotationX(int oneBasedIndex, int patternIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var t))
                GetOrCreateJointDisplacement(t, patternIndex).RotationX = value;
        }

        public static void SetRotationY(int oneBasedIndex, int patternIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var t))
                GetOrCreateJointDisplacement(t, patternIndex).RotationY = value;
        }

        public static void SetRotationZ(int oneBasedIndex, int patternIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var t))
                GetOrCreateJointDisplacement(t, patternIndex).RotationZ = value;
        }

        /// <summary>
        /// Zeroes the six force and moment components and resets the load coordinate system to 0,
        /// so a later GetJointLoadForcesMomentsForAnalysis returns the raw values without rotation;
        /// displacements and temperature are left alone, and a missing load row is created holding
        /// zeros.
        /// </summary>
        public static void ClearJointPatternForces(int oneBasedIndex, int patternIndex)
        {
            SetPowerX(oneBasedIndex, patternIndex, 0.0);
            SetPowerY(oneBasedIndex, patternIndex, 0.0);
            SetPowerZ(oneBasedIndex, patternIndex, 0.0);
            SetMomentXx(oneBasedIndex, patternIndex, 0.0);
            SetMomentYy(oneBasedIndex, patternIndex, 0.0);
            SetMomentZz(oneBasedIndex, patternIndex, 0.0);
            SetLoadCoordinateSystem(oneBasedIndex, patternIndex, 0);
        }

        /// <summary>
        /// Zeroes all six prescribed displacement components for the pattern; loads and the
        /// coordinate-system flag are not changed, and a missing displacement row is created
        /// holding zeros.
        /// </summary>
        public static void ClearJointPatternDisplacements(int oneBasedIndex, int patternIndex)
        {
            SetTranslationX(oneBasedIndex, patternIndex, 0.0);
            SetTranslationY(oneBasedIndex, patternIndex, 0.0);
            SetTranslationZ(oneBasedIndex, patternIndex, 0.0);
            SetRotationX(oneBasedIndex, patternIndex, 0.0);
            SetRotationY(oneBasedIndex, patternIndex, 0.0);
            SetRotationZ(oneBasedIndex, patternIndex, 0.0);
        }

        /// <summary>
        /// Translation and rotation Add methods work like the force ones, reading through the
        /// getter and writing back through the setter of the same component.
        /// </summary>
        public static void AddTranslationX(int oneBasedIndex, int patternIndex, double delta)
        {
            SetTranslationX(oneBasedIndex, patternIndex, GetTranslationX(oneBasedIndex, patternIndex) + delta);
        }

        public static void AddTranslationY(int oneBasedIndex, int patternIndex, double delta)
        {
            SetTranslationY(oneBasedIndex, patternIndex, GetTranslationY(oneBasedIndex, patternIndex) + delta);
        }

        public static void AddTranslationZ(int oneBasedIndex, int patternIndex, double delta)
        {
            SetTranslationZ(oneBasedIndex, patternIndex, GetTranslationZ(oneBasedIndex, patternIndex) + delta);
        }

        public static void AddRotationX(int oneBasedIndex, int patternIndex, double delta)
        {
            SetRotationX(oneBasedIndex, patternIndex, GetRotationX(oneBasedIndex, patternIndex) + delta);
        }

        public static void AddRotationY(int oneBasedIndex, int patternIndex, double delta)
        {
            SetRotationY(oneBasedIndex, patternIndex, GetRotationY(oneBasedIndex, patternIndex) + delta);
        }

        public static void AddRotationZ(int oneBasedIndex, int patternIndex, double delta)
        {
            SetRotationZ(oneBasedIndex, patternIndex, GetRotationZ(oneBasedIndex, patternIndex) + delta);
        }

        /// <summary>
        /// A joint that cannot be found reads the same as one with a stored Visible of 0.
        /// </summary>
        public static int GetVisible(int oneBasedIndex)
        {
            return TryGetJoint(oneBasedIndex, out var j) ? j.Visible : 0;
        }

        public static void SetVisible(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                j.Visible = value;
        }

        /// <summary>
        /// All three coordinates are written together inside one lookup, so a found joint does not
        /// end up with a mix of old and new coordinates.
        /// </summary>
        public static void SetCoordinates(int oneBasedIndex, double x, double y, double z)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
            {
                j.X = x;
                j.Y = y;
                j.Z = z;
            }
        }

        public static int GetSelected(int oneBasedIndex)
        {
            return TryGetJoint(oneBasedIndex, out var j) ? j.Selected : 0;
        }

        public static void SetSelected(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                j.Selected = value;
        }

        /// <summary>
        /// Backs onto SelectedPrevious; like the other joint getters it returns 0 when the joint
        /// cannot be found.
        /// </summary>
        public static int GetSelectedPriv(int oneBasedIndex)
        {
            return TryGetJoint(oneBasedIndex, out var j) ? j.SelectedPrevious : 0;
        }

        public static void SetSelectedPriv(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                j.SelectedPrevious = value;
        }

        /// <summary>
        /// Display getters read the joint's Display object and return 0 for a missing joint.
        /// </summary>
        public static int GetDisplay2dX(int oneBasedIndex)
        {
            return TryGetJoint(oneBasedIndex, out var j) ? j.Display.X2d : 0;
        }

        public static int GetDisplay2dY(int oneBasedIndex)
        {
            return TryGetJoint(oneBasedIndex, out var j) ? j.Display.Y2d : 0;
        }

        public static int GetDisplay3dX(int oneBasedIndex)
        {
            return TryGetJoint(oneBasedIndex, out var j) ? j.Display.X3d : 0;
        }

        public static int GetDisplay3dY(int oneBasedIndex)
        {
            return TryGetJoint(oneBasedIndex, out var j) ? j.Display.Y3d : 0;
        }

        public static void SetDisplay2dX(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                j.Display.X2d = value;
        }

        public static void SetDisplay2dY(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                j.Display.Y2d = value;
        }

        public static void SetDisplay3dX(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                j.Display.X3d = value;
        }

        public static void SetDisplay3dY(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                j.Display.Y3d = value;
        }

        /// <summary>
        /// The elevation coordinates are floats, unlike the integer 2D and 3D ones, and fall back
        /// to 0f.
        /// </summary>
        public static float GetDisplayElevX(int oneBasedIndex)
        {
            return TryGetJoint(oneBasedIndex, out var j) ? j.Display.Xelev : 0f;
        }

        public static float GetDisplayElevY(int oneBasedIndex)
        {
            return TryGetJoint(oneBasedIndex, out var j) ? j.Display.Yelev : 0f;
        }

        public static void SetDisplayElevX(int oneBasedIndex, float value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                j.Display.Xelev = value;
        }

        public static void SetDisplayElevY(int oneBasedIndex, float value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                j.Display.Yelev = value;
        }

        /// <summary>
        /// A stored null name and a missing joint both come back as string.Empty, so these name
        /// getters never return null.
        /// </summary>
        public static string GetDisplayName2d(int oneBasedIndex)
        {
            return TryGetJoint(oneBasedIndex, out var j) ? j.Display.Name2d ?? string.Empty : string.Empty;
        }

        public static string GetDisplayName3d(int oneBasedIndex)
        {
            return TryGetJoint(oneBasedIndex, out var j) ? j.Display.Name3d ?? string.Empty : string.Empty;
        }

        public static string GetDisplayNameElev(int oneBasedIndex)
        {
            return TryGetJoint(oneBasedIndex, out var j) ? j.Display.NameElev ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// Null is turned into string.Empty before the write, so a name stored through this path is
        /// never null.
        /// </summary>
        public static void SetDisplayName2d(int oneBasedIndex, string value)
        {
            value = value ?? string.Empty;
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                j.Display.Name2d = value;
        }

        public static void SetDisplayName3d(int oneBasedIndex, string value)
        {
            value = value ?? string.Empty;
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                j.Display.Name3d = value;
        }

        public static void SetDisplayNameElev(int oneBasedIndex, string value)
        {
            value = value ?? string.Empty;
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var j))
                j.Display.NameElev = value;
        }

        /// <summary>
        /// Connection slots are one-based: slot 1 reads ConnectedFrameIndices[0]; with three
        /// connections, slot 0 or slot 4 returns 0, as does a missing joint.
        /// </summary>
        public static int GetConnectedFrameIndex(int oneBasedJointIndex, int oneBasedConnectionSlot)
        {
            return TryGetJoint(oneBasedJointIndex, out var j)
                && oneBasedConnectionSlot >= 1
                && oneBasedConnectionSlot <= j.ConnectedFrameIndices.Count
                    ? j.ConnectedFrameIndices[oneBasedConnectionSlot - 1]
                    : 0;
        }

        /// <summary>
        /// Counts entries in the joint's shell connection list; a missing joint reports 0.
        /// </summary>
        public static int GetShellConnectionCount(int oneBasedIndex)
        {
            return TryGetJoint(oneBasedIndex, out var j) ? j.ConnectedShellIndices.Count : 0;
        }

        /// <summary>
        /// Same one-based slot rule as GetConnectedFrameIndex, applied to ConnectedShellIndices.
        /// </summary>
        public static int GetConnectedShellIndex(int oneBasedJointIndex, int oneBasedConnectionSlot)
        {
            return TryGetJoint(oneBasedJointIndex, out var j)
                && oneBasedConnectionSlot >= 1
                && oneBasedConnectionSlot <= j.ConnectedShellIndices.Count
                    ? j.ConnectedShellIndices[oneBasedConnectionSlot - 1]
                    : 0;
        }

        /// <summary>
        /// True only when all six restraint flags equal exactly 1; a joint with any flag at 0 or at
        /// any other value counts as not fully fixed.
        /// </summary>
        public static bool IsFullyFixed(int oneBasedIndex)
        {
            return GetFixX(oneBasedIndex) == 1
                && GetFixY(oneBasedIndex) == 1
                && GetFixZ(oneBasedIndex) == 1
                && GetFixRx(oneBasedIndex) == 1
                && GetFixRy(oneBasedIndex) == 1
                && GetFixRz(oneBasedIndex) == 1;
        }

        /// <summary>
        /// Restraints follow the joint's elevation: a joint within ShellStoryElevationTolerance of
        /// StoryLevel[0] gets the given flags, which default to fixed translations and free
        /// rotations, and every other joint has all six flags cleared. For example, with
        /// StoryLevel[0] = 0 and z = 0.0 the default call gives 1,1,1,0,0,0, while a z further from
        /// that level than the tolerance gives six zeros.
        /// </summary>
        public static void ApplyStoryDefaultRestraints(
            int oneBasedIndex,
            double z,
            int fixX = 1,
            int fixY = 1,
            int fixZ = 1,
            int fixRx = 0,
            int fixRy = 0,
            int fixRz = 0)
        {
            // The absolute difference lets joints slightly below the level, as well as slightly
            // above it, count as on it.
            if (Math.Abs(z - Myglobals.StoryLevel[0]) <= ShellStoryElevationTolerance)
            {
                SetFixX(oneBasedIndex, fixX);
                SetFixY(oneBasedIndex, fixY);
                SetFixZ(oneBasedIndex, fixZ);
                SetFixRx(oneBasedIndex, fixRx);
                SetFixRy(oneBasedIndex, fixRy);
                SetFixRz(oneBasedIndex, fixRz);
            }
            else
            {
                SetFixX(oneBasedIndex, 0);
                SetFixY(oneBasedIndex, 0);
                SetFixZ(oneBasedIndex, 0);
                SetFixRx(oneBasedIndex, 0);
                SetFixRy(oneBasedIndex, 0);
                SetFixRz(oneBasedIndex, 0);
            }
        }

        /// <summary>
        /// ZeroLegacyJointLoads runs before the store lookup, so that data is zeroed even when the
        /// joint is not found in the store; when it is found, both dictionaries are emptied,
        /// removing the rows instead of zeroing them.
        /// </summary>
        public static void ClearAllJointLoads(int oneBasedIndex)
        {
            StructuralModelMutationService.ZeroLegacyJointLoads(oneBasedIndex);

            if (!TryGetJoint(oneBasedIndex, out var j))
                return;

            // After the clear, the next setter call for any pattern starts from a newly created
            // row.
            j.LoadsByPattern.Clear();
            j.DisplacementsByPattern.Clear();
        }

        /// <summary>
        /// Sets all six restraint flags to 0, the same result ApplyStoryDefaultRestraints gives for
        /// a joint away from StoryLevel[0].
        /// </summary>
        public static void ClearJointRestraints(int oneBasedIndex)
        {
            SetFixX(oneBasedIndex, 0);
            SetFixY(oneBasedIndex, 0);
            SetFixZ(oneBasedIndex, 0);
            SetFixRx(oneBasedIndex, 0);
            SetFixRy(oneBasedIndex, 0);
            SetFixRz(oneBasedIndex, 0);
        }

        /// <summary>
        /// Returns true as soon as any force, moment, translation, rotation or temperature for the
        /// pattern is non-zero; the comparisons are exact, so even a tiny residue such as 1e-12
        /// counts as a load.
        /// </summary>
        public static bool HasAnyJointPatternLoad(int oneBasedIndex, int patternIndex)
        {
            return GetPowerX(oneBasedIndex, patternIndex) != 0.0
                || GetPowerY(oneBasedIndex, patternIndex) != 0.0
                || GetPowerZ(oneBasedIndex, patternIndex) != 0.0
                || GetMomentXx(oneBasedIndex, patternIndex) != 0.0
                || GetMomentYy(oneBasedIndex, patternIndex) != 0.0
                || GetMomentZz(oneBasedIndex, patternIndex) != 0.0
                || GetTranslationX(oneBasedIndex, patternIndex) != 0.0
                || GetTranslationY(oneBasedIndex, patternIndex) != 0.0
                || GetTranslationZ(oneBasedIndex, patternIndex) != 0.0
                || HasJointTemperature(oneBasedIndex, patternIndex)
                || GetRotationX(oneBasedIndex, patternIndex) != 0.0
                || GetRotationY(oneBasedIndex, patternIndex) != 0.0
                || GetRotationZ(oneBasedIndex, patternIndex) != 0.0;
        }

        /// <summary>
        /// Temperature is cleared first, then all twelve force, moment and displacement components,
        /// then SetPowerZs; unlike ClearJointPatternForces this leaves the load coordinate system
        /// as it is.
        /// </summary>
        public static void ClearJointPatternLoads(int oneBasedIndex, int patternIndex)
        {
            ClearJointTemperature(oneBasedIndex, patternIndex);

            SetPowerX(oneBasedIndex, patternIndex, 0.0);
            SetPowerY(oneBasedIndex, patternIndex, 0.0);
            SetPowerZ(oneBasedIndex, patternIndex, 0.0);
            SetMomentXx(oneBasedIndex, patternIndex, 0.0);
            SetMomentYy(oneBasedIndex, patternIndex, 0.0);
            SetMomentZz(oneBasedIndex, patternIndex, 0.0);
            SetTranslationX(oneBasedIndex, patternIndex, 0.0);
            SetTranslationY(oneBasedIndex, patternIndex, 0.0);
            SetTranslationZ(oneBasedIndex, patternIndex, 0.0);
            SetRotationX(oneBasedIndex, patternIndex, 0.0);
            SetRotationY(oneBasedIndex, patternIndex, 0.0);
            SetRotationZ(oneBasedIndex, patternIndex, 0.0);
            SetPowerZs(oneBasedIndex, patternIndex, 0.0);
        }

        /// <summary>
        /// When the store is authoritative its section count is used only if it is at least
        /// Section.Number; for example a store count of 10 against a legacy 8 gives 10, but 5
        /// against 8 gives 8. In every other case the legacy count is returned.
        /// </summary>
        public static int GetSectionCount()
        {
            if (StructuralModelStore.Instance.UseAsAuthoritativeSource)
            {
                int count = StructuralModelStore.Instance.Model.Sections.Count;
                if (count == Section.Number || count > Section.Number)
                    return count;
            }

            return Section.Number;
        }

        /// <summary>
        /// Sizing is delegated to EnsureLegacySectionSlots; this method does not touch the store's
        /// section list itself.
        /// </summary>
        public static void SetSectionCount(int count)
        {
            StructuralModelCoordinator.EnsureLegacySectionSlots(count);
        }

        /// <summary>
        /// Pass-through to SectionStoreAccess; the one-based index is handed on unchanged.
        /// </summary>
        public static bool TryGetSection(int oneBasedIndex, out StructuralSection section)
        {
            return SectionStoreAccess.TryGetSection(oneBasedIndex, out section);
        }

        /// <summary>
        /// The count source follows the same authoritative flag that PreferFrameDomainFromStore
        /// exposes: the store list when it is set, Frame.Number otherwise.
        /// </summary>
        public static int GetFrameCount()
        {
            return PreferFrameDomainFromStore
                ? StructuralModelStore.Instance.Model.FrameElements.Count
                : Frame.Number;
        }

        /// <summary>
        /// Reads the store's FrameElements regardless of the authoritative flag, so every frame
        /// setter below writes to a store row or does nothing.
        /// </summary>
        public static bool TryGetFrame(int oneBasedIndex, out StructuralFrameElement frame)
        {
            return StructuralModelStore.Instance.Model.FrameElements.TryGet(oneBasedIndex, out frame);
        }

        /// <summary>
        /// Single switch for the frame getters: when it is false, TryGetFrameDomain fails and each
        /// getter goes to its TryGetFrame fallback.
        /// </summary>
        private static bool PreferFrameDomainFromStore => StructuralModelStore.Instance.UseAsAuthoritativeSource;

        /// <summary>
        /// frame is set to null first so the out value is defined whenever the call returns false,
        /// including when the flag is off or frameIndex is 0 or negative; the &amp;&amp;
        /// short-circuits, so TryGetFrame is not called in those cases.
        /// </summary>
        private static bool TryGetFrameDomain(int frameIndex, out StructuralFrameElement frame)
        {
            frame = null;
            return PreferFrameDomainFromStore && frameIndex >= 1 && TryGetFrame(frameIndex, out frame);
        }

        /// <summary>
        /// Frame getters try the authoritative path first and otherwise use TryGetFrame with a
        /// default, here 0 for a frame that is not found.
        /// </summary>
        public static int GetFrameFirstJoint(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var fd))
                return fd.StartJointIndex;

            return TryGetFrame(frameIndex, out var frame) ? frame.StartJointIndex : 0;
        }

        public static int GetFrameSecondJoint(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var fd))
                return fd.EndJointIndex;

            return TryGetFrame(frameIndex, out var frame) ? frame.EndJointIndex : 0;
        }

        /// <summary>
        /// Writes only to a frame row found by TryGetFrame; an unknown index is ignored.
        /// </summary>
        public static void SetFrameFirstJoint(int frameIndex, int jointIndex)
        {
            if (TryGetFrame(frameIndex, out var frame))
                frame.StartJointIndex = jointIndex;
        }

        public static void SetFrameSecondJoint(int frameIndex, int jointIndex)
        {
            if (TryGetFrame(frameIndex, out var frame))
                frame.EndJointIndex = jointIndex;
        }

        /// <summary>
        /// Both paths go through GetLegacyFrameTypeValue, so the code returned is worked out the
        /// same way whichever path supplies the frame.
        /// </summary>
        public static int GetFrameType(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var fd))
                return GetLegacyFrameTypeValue(fd);

            return TryGetFrame(frameIndex, out var frame) ? GetLegacyFrameTypeValue(frame) : 0;
        }

        /// <summary>
        /// A nonzero LegacyType takes precedence; otherwise the element type's enum value plus one
        /// is returned, so an enum value of 0 reports 1.
        /// </summary>
        private static int GetLegacyFrameTypeValue(StructuralFrameElement frame)
        {
            if (frame.LegacyType != 0)
                return frame.LegacyType;

            return (int)frame.Type + 1;
        }

        /// <summary>
        /// An unknown frame index is ignored, leaving both LegacyType and Type unchanged.
        /// </summary>
        public static void SetFrameLegacyType(int frameIndex, int legacyType)
        {
            if (!TryGetFrame(frameIndex, out var frame))
                return;

            frame.LegacyType = legacyType;
            // Only legacy codes 2 and 3 map to Column and Brace; every other code, including 0 and
            // 1, becomes Beam. LegacyType keeps the exact code given, so GetFrameType returns it
            // unchanged.
            frame.Type = legacyType switch
            {
                2 => ElementType.Column,
                3 => ElementType.Brace,
                _ => ElementType.Beam
            };
        }

        /// <summary>
        /// A missing frame reads as 1 here, unlike the numeric frame getters in this file, which
        /// fall back to 0.
        /// </summary>
        public static int GetFrameVisible(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var fdVis))
                return fdVis.Visible;

            return TryGetFrame(frameIndex, out var frame) ? frame.Visible : 1;
        }

        /// <summary>
        /// Selection is read straight from TryGetFrame, without the authoritative check that most
        /// frame getters make.
        /// </summary>
        public static int GetFrameSelected(int frameIndex)
        {
            return TryGetFrame(frameIndex, out var frame) ? frame.Selected : 0;
        }

        public static void SetFrameSelected(int frameIndex, int value)
        {
            if (TryGetFrame(frameIndex, out var frame))
                frame.Selected = value;
        }

        /// <summary>
        /// Writes SelectedPrevious, which GetFrameSelectedPriv reads back; an unknown index is
        /// ignored.
        /// </summary>
        public static void SetFrameSelectedPriv(int frameIndex, int value)
        {
            if (TryGetFrame(frameIndex, out var frame))
                frame.SelectedPrevious = value;
        }

        public static int GetFrameSelectedPriv(int frameIndex)
        {
            return TryGetFrame(frameIndex, out var frame) ? frame.SelectedPrevious : 0;
        }

        public static void SetFrameVisible(int frameIndex, int value)
        {
            if (TryGetFrame(frameIndex, out var frame))
                frame.Visible = value;
        }

        /// <summary>
        /// EndOffsets may be null on a frame; the null-conditional read turns that into 0.0, as
        /// does a missing frame.
        /// </summary>
        public static double GetFrameDeltaX1(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var fdX1))
                return fdX1.EndOffsets?.DeltaX1 ?? 0.0;

            return TryGetFrame(frameIndex, out var frame) ? frame.EndOffsets?.DeltaX1 ?? 0.0 : 0.0;
        }

        public static double GetFrameDeltaY1(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var fdY1))
                return fdY1.EndOffsets?.DeltaY1 ?? 0.0;

            return TryGetFrame(frameIndex, out var frame) ? frame.EndOffsets?.DeltaY1 ?? 0.0 : 0.0;
        }

        public static double GetFrameDeltaX2(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var fdX2))
                return fdX2.EndOffsets?.DeltaX2 ?? 0.0;

            return TryGetFrame(frameIndex, out var frame) ? frame.EndOffsets?.DeltaX2 ?? 0.0 : 0.0;
        }

        public static double GetFrameDeltaY2(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var fdY2))
                return fdY2.EndOffsets?.DeltaY2 ?? 0.0;

            return TryGetFrame(frameIndex, out var frame) ? frame.EndOffsets?.DeltaY2 ?? 0.0 : 0.0;
        }

        /// <summary>
        /// The Z offsets follow the same null handling as the X and Y offsets.
        /// </summary>
        public static double GetFrameDeltaZ1(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var fdZ1))
                return fdZ1.EndOffsets?.DeltaZ1 ?? 0.0;

            return TryGetFrame(frameIndex, out var frame) ? frame.EndOffsets?.DeltaZ1 ?? 0.0 : 0.0;
        }

        public static double GetFrameDeltaZ2(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var fdZ2))
                return fdZ2.EndOffsets?.DeltaZ2 ?? 0.0;

            return TryGetFrame(frameIndex, out var frame) ? frame.EndOffsets?.DeltaZ2 ?? 0.0 : 0.0;
        }

        /// <summary>
        /// Returns the stored section index as is; a missing frame gives 0.
        /// </summary>
        public static int GetFrameSection(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var fdSec))
                return fdSec.SectionIndex;

            return TryGetFrame(frameIndex, out var frame) ? frame.SectionIndex : 0;
        }

        /// <summary>
        /// RotationAngle is returned unchanged, or 0.0 when no frame is found.
        /// </summary>
        public static double GetFrameRotateAngle(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var fdRot))
                return fdRot.RotationAngle;

            return TryGetFrame(frameIndex, out var frame) ? frame.RotationAngle : 0.0;
        }

        public static int GetFrameGroup(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var fdGr))
                return fdGr.GroupIndex;

            return TryGetFrame(frameIndex, out var frame) ? frame.GroupIndex : 0;
        }

        /// <summary>
        /// A stored null string and a missing frame both read as string.Empty.
        /// </summary>
        public static string GetFrameInJaez(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var fdJa))
                return fdJa.InJaez ?? string.Empty;

            return TryGetFrame(frameIndex, out var frame) ? frame.InJaez ?? string.Empty : string.Empty;
        }

        public static string GetFrameInAamood(int frameIndex)
        {
            if (TryGetFrameDomain(frameIndex, out var fdA))
                return fdA.InAamood ?? string.Empty;

            return TryGetFrame(frameIndex, out var frame) ? frame.InAamood ?? string.Empty : string.Empty;
        }

        public static void SetFrameGroup(int frameIndex, int value)
        {
            if (TryGetFrame(frameIndex, out var frame))
                frame.GroupIndex = value;
        }

        /// <summary>
        /// Null is stored as string.Empty, which matches the empty-string fallback in
        /// GetFrameInJaez.
        /// </summary>
        public static void SetFrameInJaez(int frameIndex, string value)
        {
            if (TryGetFrame(frameIndex, out var frame))
                frame.InJaez = value ?? string.Empty;
        }

        public static void SetFrameInAamood(int frameIndex, string value)
        {
            if (TryGetFrame(frameIndex, out var frame))
                frame.InAamood = value ?? string.Empty;
        }

        /// <summary>Analysis isolation: a fresh <see cref="StructuralFrameElement"/> clone of the store row.</summary>
        public static StructuralFrameElement CloneStructuralFrameForAnalysis(int frameIndex)
        {
            // A clone is made only for a positive index whose row exists and is non-null;
            // otherwise a new element with only Index set is returned, so callers always get an
            // object.
            if (frameIndex >= 1 && TryGetFrame(frameIndex, out var frame) && frame != null)
                return CloneStructuralFrameElement(frame);

            return new StructuralFrameElement { Index = frameIndex };
        }

        /// <summary>
        /// Solver-private workspace: a clone of the frame, filled from the live store row.
        /// </summary>
        public static StructuralFrameElement ToAnalysisFrameWorkspace(StructuralFrameElement frame)
        {
            // A null input gets a fresh element, and any other input is cloned.
            // FillAnalysisFrameCopyFromStore then fills the workspace, using the input frame as
            // its source or, when the input was null, the blank workspace itself.
            var work = frame == null
                ? new StructuralFrameElement()
                : CloneStructuralFrameElement(frame);
            FillAnalysisFrameCopyFromStore(frame ?? work, work);
            return work;
        }

        /// <summary>Analysis-only copy of the frame at the given index.</summary>
        public static StructuralFrameElement CreateAnalysisFrameCopy(int frameIndex)
        {
            // The store row is first cloned by CloneStructuralFrameForAnalysis, and that clone is
            // passed to ToAnalysisFrameWorkspace, which clones it again and fills the result from
            // the store.
            return ToAnalysisFrameWorkspace(CloneStructuralFrameForAnalysis(frameIndex));
        }
    }
}
