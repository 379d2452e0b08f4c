/*
 * Routes joint, story, frame-axis, shell-axis and mass reads and writes through the
 * StructuralModelStore singleton, using the legacy numbered element counts (Joint.Number,
 * Frame.Number, Shell.Number) only to size loops and to import missing entries. Getters read the
 * store only and return zero or empty defaults when an entry is missing. Setters first call
 * EnsureJointInStore, which may import the joint from legacy data, and then write to the store
 * object. EnsureAnalysisReady should run before the copy routines: it rebuilds joint connections,
 * aligns the store and, when the store is not authoritative, fills gaps from legacy data.
 * FillZeroBasedSolverNodes, CopyJointToAnalysisWorkspace and BuildJointFrameAdjacency then copy
 * store values into caller-owned solver arrays.
 */
using System;
using System.Linq;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Analysis compatibility bridge between legacy fields and the canonical StructuralModelStore.
    /// </summary>
    public static partial class StructuralModelAnalysisBridge
    {
        public const int TempSaveLoadPatternLastIndex = 10;
        private const int MaxFrameLoadSlots = 99;
        public const int ShellLoadTypeNonUniform = 1;
        public const double ShellStoryElevationTolerance = 1e-3;

        public static int MeshLinesAbOverride;

        private static string _jointAmsfPushbackLine;
        private const string JointLocalAxesAmsfTag = "JLA1";
        private const string JointLoadCoordinateSystemAmsfTag = "JLCS1";
        private const string FrameTemperatureAmsfTag = "FLT1";
        private static string _frameAmsfPushbackLine;
        private const string FrameHingeAmsfTag = "FHG1";
        private const string JointTemperatureAmsfTag = "JLT1";
        private const string ShellTemperatureAmsfTag = "SLT1";
        private const int MaxShellTemperatureLoadSlots = 99;
        private static string _shellAmsfPushbackLine;

        public const string ShellSpringAmsfTag = "SS1";
        public const string ShellFootingThicknessTag = "SFH1";

        /// <summary>
        /// Reads StructuralModelStore.Instance on every access, so callers always get the cache of
        /// whichever store instance is current.
        /// </summary>
        public static FrameAnalysisResultsCache FrameResults => StructuralModelStore.Instance.FrameResults;
        /// <summary>
        /// Only the private setter can change this; EnsureAnalysisReady resets it to 0 on each
        /// call.
        /// </summary>
        public static int LastStoreDriftCount { get; private set; }

        /// <summary>
        /// Order matters: frame and shell connections are rebuilt first, then the store is aligned,
        /// and only then are store gaps filled from legacy data.
        /// </summary>
        public static void EnsureAnalysisReady()
        {
            Form1Modules.GetJointsConnectionsFrames();
            Form1Modules.GetJointsConnectionsShells();
            StructuralModelMutationService.EnsureAligned();
            LastStoreDriftCount = 0;
            // When the store is authoritative, its contents stand as they are and legacy slots are
            // not used to fill gaps.
            if (!StructuralModelStore.Instance.UseAsAuthoritativeSource)
            {
                HealMissingFromLegacyNonPrefer();
            }
        }

        /// <summary>
        /// After store load / unrelated copy paths, legacy element slots can be empty while the
        /// store still has data — fill store from legacy once instead of re-running generators on the store.
        /// </summary>
        private static void HealMissingFromLegacyNonPrefer()
        {
            // Set only by joint imports; frame placeholders appended by EnsureFrameInStore do not
            // set it, so adding only frames does not mark the store dirty.
            bool imported = false;
            // Legacy joints are numbered 1..Joint.Number; any index missing from the store is
            // imported from the legacy data.
            for (var i = 1; i <= Joint.Number; i++)
            {
                if (!TryGetJoint(i, out _))
                {
                    LegacyModelBridge.ImportJointFromLegacy(i);
                    imported = true;
                }
            }

            // Frames are not imported. EnsureFrameInStore only appends blank elements carrying an
            // Index, so list positions line up with legacy frame numbers.
            for (var f = 1; f <= Frame.Number; f++)
            {
                if (!TryGetFrame(f, out _))
                    EnsureFrameInStore(f);
            }

            for (var s = 1; s <= Shell.Number; s++)
            {
                if (!TryGetShell(s, out _))
                {
                    // Do not create a fresh empty shell here.
                }
            }

            // The store is marked dirty once after all imports rather than once per joint.
            if (imported)
                StructuralModelStore.Instance.MarkDirty();
        }

        public static void SyncShellComputedFieldsFromLegacy()
        {
        }

        public static void SyncFrameComputedFieldsFromLegacy()
        {
        }

        public static void SyncFrameRenderCacheFromLegacy(int frameIndex)
        {
        }

        /// <summary>
        /// Reads one component of a frame local-axis vector. Valid component indices are 1..3, and
        /// slot 0 is never read. end2 selects the second-end arrays, and 'X' or 'Y' select those
        /// axes while any other character selects Z. For example, axisIndex 4, a null frame, null
        /// axes or a short array all return 0.0.
        /// </summary>
        private static double GetFrameAxisFromStore(Classes.StructuralFrameElement frame, int axisIndex, bool end2, char axis)
        {
            if (frame?.LocalAxes == null || axisIndex < 1 || axisIndex >= 4)
                return 0.0;

            var arr = axis == 'X'
                ? (end2 ? frame.LocalAxes.AxisX2 : frame.LocalAxes.AxisX1)
                : axis == 'Y'
                    ? (end2 ? frame.LocalAxes.AxisY2 : frame.LocalAxes.AxisY1)
                    : (end2 ? frame.LocalAxes.AxisZ2 : frame.LocalAxes.AxisZ1);

            // The length check returns 0.0 instead of throwing when the chosen array is shorter
            // than the requested component.
            return arr != null && axisIndex < arr.Length ? arr[axisIndex] : 0.0;
        }

        /// <summary>
        /// Uses the same index convention as GetFrameAxisFromStore: out-of-range indices are
        /// ignored without error, and a frame with null LocalAxes gets a new
        /// StructuralFrameLocalAxes before the write.
        /// </summary>
        private static void SetFrameAxisOnStore(Classes.StructuralFrameElement frame, int axisIndex, bool end2, char axis, double value)
        {
            if (frame == null || axisIndex < 1 || axisIndex >= 4)
                return;

            if (frame.LocalAxes == null)
                frame.LocalAxes = new Classes.StructuralFrameLocalAxes();

            if (axis == 'X')
            {
                if (end2)
                    frame.LocalAxes.AxisX2[axisIndex] = value;
                else
                    frame.LocalAxes.AxisX1[axisIndex] = value;
            }
            else if (axis == 'Y')
            {
                if (end2)
                    frame.LocalAxes.AxisY2[axisIndex] = value;
                else
                    frame.LocalAxes.AxisY1[axisIndex] = value;
            }
            else
            {
                if (end2)
                    frame.LocalAxes.AxisZ2[axisIndex] = value;
                else
                    frame.LocalAxes.AxisZ1[axisIndex] = value;
            }
        }

        /// <summary>
        /// Uses the same index and axis-character convention as the frame getter. It expects shell
        /// and shell.LocalAxes to be non-null, because it dereferences both directly.
        /// </summary>
        private static double GetShellAxisFromStore(Classes.StructuralShellElement shell, int axisIndex, bool end2, char axis)
        {
            if (axisIndex < 1 || axisIndex >= 4)
                return 0.0;

            if (axis == 'X')
                return end2 ? shell.LocalAxes.AxisX2[axisIndex] : shell.LocalAxes.AxisX1[axisIndex];
            if (axis == 'Y')
                return end2 ? shell.LocalAxes.AxisY2[axisIndex] : shell.LocalAxes.AxisY1[axisIndex];
            return end2 ? shell.LocalAxes.AxisZ2[axisIndex] : shell.LocalAxes.AxisZ1[axisIndex];
        }

        private static void SetShellAxisOnStore(Classes.StructuralShellElement shell, int axisIndex, bool end2, char axis, double value)
        {
            if (axisIndex < 1 || axisIndex >= 4)
                return;

            // EnsureShellLocalAxes is run before any write, so a write can occur on a shell whose
            // axes have not been read yet.
            EnsureShellLocalAxes(shell);
            if (axis == 'X')
            {
                if (end2)
                    shell.LocalAxes.AxisX2[axisIndex] = value;
                else
                    shell.LocalAxes.AxisX1[axisIndex] = value;
            }
            else if (axis == 'Y')
            {
                if (end2)
                    shell.LocalAxes.AxisY2[axisIndex] = value;
                else
                    shell.LocalAxes.AxisY1[axisIndex] = value;
            }
            else
            {
                if (end2)
                    shell.LocalAxes.AxisZ2[axisIndex] = value;
                else
                    shell.LocalAxes.AxisZ1[axisIndex] = value;
            }
        }

        /// <summary>
        /// Uses a three-step choice. An authoritative store gives the store count; otherwise a
        /// positive legacy Joint.Number wins. Only when the legacy count is 0 does it fall back to
        /// the store count, so legacy 0 with 12 store joints returns 12.
        /// </summary>
        public static int GetJointCount()
        {
            if (PreferJointDomainFromStore) return StructuralModelStore.Instance.Model.Joints.Count;
            if (Joint.Number > 0) return Joint.Number;
            return StructuralModelStore.Instance.Model.Joints.Count;
        }

        public static int GetStoryCount() => StructuralModelStore.Instance.Model.Stories.Count;

        /// <summary>
        /// Clamped at zero: 5 stories give 4, and an empty story list gives 0 rather than -1.
        /// </summary>
        public static int GetStoryNumbers() => Math.Max(0, GetStoryCount() - 1);

        /// <summary>
        /// Takes a one-based store index, while the GetStory* helpers below take a zero-based
        /// legacy index; StoryStoreAccess handles the mapping for both.
        /// </summary>
        public static bool TryGetStory(int storeOneBasedIndex, out Classes.StructuralStory story)
            => Core.Model.StoryStoreAccess.TryGetStory(storeOneBasedIndex, out story);

        public static bool TryGetStoryByLegacyIndex(int legacyZeroBased, out Classes.StructuralStory story)
            => Core.Model.StoryStoreAccess.TryGetStoryByLegacyIndex(legacyZeroBased, out story);

        /// <summary>
        /// A missing story and a story with a null Name both give an empty string.
        /// </summary>
        public static string GetStoryName(int legacyZeroBased)
        {
            return TryGetStoryByLegacyIndex(legacyZeroBased, out var story) ? story.Name ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// A missing story gives elevation 0.0, so callers cannot tell an absent story from one at
        /// level zero.
        /// </summary>
        public static double GetStoryLevel(int legacyZeroBased)
        {
            return TryGetStoryByLegacyIndex(legacyZeroBased, out var story) ? story.Elevation : 0.0;
        }

        public static double GetStoryHeight(int legacyZeroBased)
        {
            return TryGetStoryByLegacyIndex(legacyZeroBased, out var story) ? story.Height : 0.0;
        }

        /// <summary>
        /// Looks only in the store and never imports from legacy data, whatever
        /// UseAsAuthoritativeSource is set to. Every getter in this class depends on it.
        /// </summary>
        public static bool TryGetJoint(int oneBasedIndex, out Classes.StructuralJoint joint)
        {
            return StructuralModelStore.Instance.Model.Joints.TryGet(oneBasedIndex, out joint);
        }

        private static bool PreferJointDomainFromStore => StructuralModelStore.Instance.UseAsAuthoritativeSource;

        private static bool TryGetJointDomain(int oneBasedIndex, out Classes.StructuralJoint joint)
        {
            joint = null;
            return PreferJointDomainFromStore && oneBasedIndex >= 1 && TryGetJoint(oneBasedIndex, out joint);
        }

        private static bool JointStoreDiffersFromLegacy(int jointIndex)
        {
            return false;
        }

        /// <summary>
        /// Like every coordinate getter, this returns 0.0 for a joint that is not in the store,
        /// which cannot be told apart from a real zero coordinate.
        /// </summary>
        public static double GetX(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.X;
            return 0.0;
        }

        public static double GetY(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.Y;
            return 0.0;
        }

        public static double GetZ(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.Z;
            return 0.0;
        }

        /// <summary>
        /// Each setter follows the same pattern: import the joint if it is missing, then write it.
        /// An index outside 1..Joint.Number that is not already in the store cannot be imported, so
        /// the write is dropped without error.
        /// </summary>
        public static void SetX(int oneBasedIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.X = value;
        }

        public static void SetY(int oneBasedIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.Y = value;
        }

        public static void SetZ(int oneBasedIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.Z = value;
        }

        /// <summary>
        /// Restraint flags are read as ints from joint.Restraints, and a missing joint reads as 0.
        /// </summary>
        public static int GetFixX(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.Restraints.FixX;
            return 0;
        }

        public static int GetFixY(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.Restraints.FixY;
            return 0;
        }

        public static int GetFixZ(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.Restraints.FixZ;
            return 0;
        }

        public static int GetFixRx(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.Restraints.FixRX;
            return 0;
        }

        public static int GetFixRy(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.Restraints.FixRY;
            return 0;
        }

        public static int GetFixRz(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.Restraints.FixRZ;
            return 0;
        }

        /// <summary>
        /// Writes the value as given, with no range check on the flag.
        /// </summary>
        public static void SetFixX(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.Restraints.FixX = value;
        }

        public static void SetFixY(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.Restraints.FixY = value;
        }

        public static void SetFixZ(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.Restraints.FixZ = value;
        }

        public static void SetFixRx(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.Restraints.FixRX = value;
        }

        public static void SetFixRy(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.Restraints.FixRY = value;
        }

        public static void SetFixRz(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.Restraints.FixRZ = value;
        }

        /// <summary>
        /// A missing joint gives mode 0, which is the same as a joint whose stored mode is 0.
        /// </summary>
        public static int GetLocalAxesMode(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.LocalAxesMode;
            return 0;
        }

        public static double GetLocalAngleX(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.LocalAngleX;
            return 0.0;
        }

        public static double GetLocalAngleY(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.LocalAngleY;
            return 0.0;
        }

        public static double GetLocalAngleZ(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.LocalAngleZ;
            return 0.0;
        }

        public static void SetLocalAxesMode(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.LocalAxesMode = value;
        }

        public static void SetLocalAngleX(int oneBasedIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.LocalAngleX = value;
        }

        public static void SetLocalAngleY(int oneBasedIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.LocalAngleY = value;
        }

        public static void SetLocalAngleZ(int oneBasedIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.LocalAngleZ = value;
        }

        /// <summary>
        /// Missing joints give order 0, and the spring and diaphragm getters below do the same.
        /// </summary>
        public static int GetOrder(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.Order;
            return 0;
        }

        public static int GetSpringIndex(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.SpringIndex;
            return 0;
        }

        public static int GetDiaphragmIndex(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.DiaphragmIndex;
            return 0;
        }

        public static void SetJointOrder(int oneBasedIndex, int order)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.Order = order;
        }

        /// <summary>
        /// Counts the entries in the joint's ConnectedFrameIndices, so the result reflects the last
        /// connection rebuild. A missing joint gives 0.
        /// </summary>
        public static int GetBeamConnectionCount(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint))
                return joint.ConnectedFrameIndices.Count;
            return 0;
        }

        /// <summary>
        /// Returns 0.0 for a missing joint, a null Mass or DofValues, or a DOF index outside the
        /// array bounds.
        /// </summary>
        public static double GetMassNode(int oneBasedIndex, int dofIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint) && joint.Mass?.DofValues != null && dofIndex >= 0 && dofIndex < joint.Mass.DofValues.Length)
                return joint.Mass.DofValues[dofIndex];
            return 0.0;
        }

        /// <summary>
        /// Creates a StructuralJointMass when none exists, even if the DOF index then turns out to
        /// be out of range and nothing is written.
        /// </summary>
        public static void SetMassNode(int oneBasedIndex, int dofIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
            {
                if (joint.Mass == null)
                    joint.Mass = new Classes.StructuralJointMass();
                if (dofIndex >= 0 && dofIndex < joint.Mass.DofValues.Length)
                {
                    joint.Mass.DofValues[dofIndex] = value;
                    // Mirrors the DOF value into the named fields. DOFs 0 and 1 share MassXY, so
                    // the last of the two writes wins; 2 maps to MassZ and 3 to 5 map to the
                    // rotational masses.
                    if (dofIndex == 0 || dofIndex == 1)
                        joint.Mass.MassXY = value;
                    else if (dofIndex == 2)
                        joint.Mass.MassZ = value;
                    else if (dofIndex == 3)
                        joint.Mass.MassRX = value;
                    else if (dofIndex == 4)
                        joint.Mass.MassRY = value;
                    else if (dofIndex == 5)
                        joint.Mass.MassRZ = value;
                }
            }
        }

        /// <summary>
        /// Does a read-modify-write: a stored 2.0 plus delta 0.5 gives 2.5. The read comes before
        /// SetMassNode imports a missing joint, so for a joint that exists only in legacy data the
        /// sum starts from 0.0.
        /// </summary>
        public static void AddMassNode(int oneBasedIndex, int dofIndex, double delta)
        {
            SetMassNode(oneBasedIndex, dofIndex, GetMassNode(oneBasedIndex, dofIndex) + delta);
        }

        /// <summary>
        /// Writes massXy to both DOF 0 and DOF 1, so the two translational masses stay equal and
        /// MassXY ends up equal to massXy.
        /// </summary>
        public static void SetJointMassValues(int oneBasedIndex, double massXy, double massZ, double massRx, double massRy, double massRz)
        {
            SetMassNode(oneBasedIndex, 0, massXy);
            SetMassNode(oneBasedIndex, 1, massXy);
            SetMassNode(oneBasedIndex, 2, massZ);
            SetMassNode(oneBasedIndex, 3, massRx);
            SetMassNode(oneBasedIndex, 4, massRy);
            SetMassNode(oneBasedIndex, 5, massRz);
        }

        /// <summary>
        /// Adds massXy to DOF 0 and DOF 1 separately. Because each call mirrors into MassXY, that
        /// field ends up holding DOF 1's new total.
        /// </summary>
        public static void AddJointMassValues(int oneBasedIndex, double massXy, double massZ, double massRx, double massRy, double massRz)
        {
            AddMassNode(oneBasedIndex, 0, massXy);
            AddMassNode(oneBasedIndex, 1, massXy);
            AddMassNode(oneBasedIndex, 2, massZ);
            AddMassNode(oneBasedIndex, 3, massRx);
            AddMassNode(oneBasedIndex, 4, massRy);
            AddMassNode(oneBasedIndex, 5, massRz);
        }

        /// <summary>
        /// Zeroes all six DOFs and their mirrored fields but keeps the existing Mass object.
        /// </summary>
        public static void ClearJointMass(int oneBasedIndex)
        {
            SetJointMassValues(oneBasedIndex, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// Reads from the store's two-dimensional MassNodeR array, indexed [joint, dof]. Row 0 is
        /// never read, and a null array or any out-of-range index gives 0.0.
        /// </summary>
        public static double GetMassNodeR(int oneBasedIndex, int dofIndex)
        {
            var store = StructuralModelStore.Instance.MassNodeR;
            if (store != null && oneBasedIndex >= 1 && oneBasedIndex < store.GetLength(0) && dofIndex >= 0 && dofIndex < store.GetLength(1))
                return store[oneBasedIndex, dofIndex];
            return 0.0;
        }

        /// <summary>
        /// The array is never resized here. Writes outside its current bounds, or to a null array,
        /// are ignored.
        /// </summary>
        public static void SetMassNodeR(int oneBasedIndex, int dofIndex, double value)
        {
            var store = StructuralModelStore.Instance.MassNodeR;
            if (store != null && oneBasedIndex >= 1 && oneBasedIndex < store.GetLength(0) && dofIndex >= 0 && dofIndex < store.GetLength(1))
                store[oneBasedIndex, dofIndex] = value;
        }

        /// <summary>
        /// Sets only the three translational DOFs (0, 1, 2) and leaves any further columns
        /// untouched.
        /// </summary>
        public static void SetMassNodeRXYZ(int oneBasedIndex, double massX, double massY, double massZ)
        {
            SetMassNodeR(oneBasedIndex, 0, massX);
            SetMassNodeR(oneBasedIndex, 1, massY);
            SetMassNodeR(oneBasedIndex, 2, massZ);
        }

        public static void SetSpringIndex(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.SpringIndex = value;
        }

        public static void SetDiaphragmIndex(int oneBasedIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                joint.DiaphragmIndex = value;
        }

        /// <summary>
        /// True when any of the six force and moment components is non-zero for this pattern. A
        /// missing joint or pattern gives false, and each getter looks the joint up again.
        /// </summary>
        public static bool HasAnyJointPatternForce(int oneBasedIndex, int patternIndex)
        {
            return GetPowerX(oneBasedIndex, patternIndex) != 0.0 ||
                   GetPowerY(oneBasedIndex, patternIndex) != 0.0 ||
                   GetPowerZ(oneBasedIndex, patternIndex) != 0.0 ||
                   GetMomentXx(oneBasedIndex, patternIndex) != 0.0 ||
                   GetMomentYy(oneBasedIndex, patternIndex) != 0.0 ||
                   GetMomentZz(oneBasedIndex, patternIndex) != 0.0;
        }

        /// <summary>
        /// Works like the force check, but over the prescribed translations and rotations stored in
        /// DisplacementsByPattern.
        /// </summary>
        public static bool HasAnyJointPatternDisplacement(int oneBasedIndex, int patternIndex)
        {
            return GetTranslationX(oneBasedIndex, patternIndex) != 0.0 ||
                   GetTranslationY(oneBasedIndex, patternIndex) != 0.0 ||
                   GetTranslationZ(oneBasedIndex, patternIndex) != 0.0 ||
                   GetRotationX(oneBasedIndex, patternIndex) != 0.0 ||
                   GetRotationY(oneBasedIndex, patternIndex) != 0.0 ||
                   GetRotationZ(oneBasedIndex, patternIndex) != 0.0;
        }

        /// <summary>
        /// Fills caller-owned arrays: jointN[j] counts the neighbours of joint j, and jointNc[j,
        /// 1..jointN[j]] lists them. The arrays must be zeroed and large enough beforehand. Store
        /// frames are used whenever any exist, and legacy frame end joints are read only when the
        /// store has no frames.
        /// </summary>
        public static void BuildJointFrameAdjacency(int jointCount, int[] jointN, int[,] jointNc)
        {
            var frames = StructuralModelStore.Instance.Model.FrameElements;
            if (frames.Count > 0)
            {
                for (var l = 1; l <= frames.Count; l++)
                {
                    // Frame slots that TryGet cannot resolve are skipped without adding an edge.
                    if (!frames.TryGet(l, out var frame)) continue;
                    AddAdjacencyEdge(jointN, jointNc, frame.StartJointIndex, frame.EndJointIndex);
                }
                return;
            }
            for (var frameIndex = 1; frameIndex <= Frame.Number; frameIndex++)
            {
                AddAdjacencyEdge(jointN, jointNc, GetFrameFirstJoint(frameIndex), GetFrameSecondJoint(frameIndex));
            }
        }

        /// <summary>
        /// Adds the edge in both directions, with counts pre-incremented so slot 0 stays unused.
        /// For a frame from joint 3 to joint 7, jointN[3] becomes 1 with jointNc[3,1] = 7, and
        /// jointNc[7,1] = 3. Two frames joining the same pair add duplicate entries.
        /// </summary>
        private static void AddAdjacencyEdge(int[] jointN, int[,] jointNc, int joint1, int joint2)
        {
            // A non-positive end index means the frame has no joint at that end, so the whole edge
            // is skipped.
            if (joint1 <= 0 || joint2 <= 0) return;
            jointN[joint1]++;
            jointNc[joint1, jointN[joint1]] = joint2;
            jointN[joint2]++;
            jointNc[joint2, jointN[joint2]] = joint1;
        }

        /// <summary>
        /// Writes zero-based solver arrays, where output slot i holds joint i + 1; slot 0 gets
        /// joint 1. Joints missing from the store come out as zero coordinates and free restraints.
        /// </summary>
        public static void FillZeroBasedSolverNodes(
            int jointCount,
            double[] nodeX,
            double[] nodeY,
            double[] nodeZ,
            int[] fixX,
            int[] fixY,
            int[] fixZ,
            int[] fixRx,
            int[] fixRy,
            int[] fixRz)
        {
            for (var index = 0; index < jointCount; index++)
            {
                var jointIndex = index + 1;
                nodeX[index] = GetX(jointIndex);
                nodeY[index] = GetY(jointIndex);
                nodeZ[index] = GetZ(jointIndex);
                fixX[index] = GetFixX(jointIndex);
                fixY[index] = GetFixY(jointIndex);
                fixZ[index] = GetFixZ(jointIndex);
                fixRx[index] = GetFixRx(jointIndex);
                fixRy[index] = GetFixRy(jointIndex);
                fixRz[index] = GetFixRz(jointIndex);
            }
        }

        /// <summary>
        /// Unlike FillZeroBasedSolverNodes, this writes at oneBasedIndex, so each array must have
        /// at least oneBasedIndex + 1 entries. The four local-axis arrays are optional and skipped
        /// when null, but every other array must be supplied.
        /// </summary>
        public static void CopyJointToAnalysisWorkspace(
            int oneBasedIndex,
            int[] jointOrder,
            double[] jointX,
            double[] jointY,
            double[] jointZ,
            int[] fixX,
            int[] fixY,
            int[] fixZ,
            int[] fixRx,
            int[] fixRy,
            int[] fixRz,
            int[] spring,
            int[] diaphIndex,
            double[,] powerX,
            double[,] powerY,
            double[,] powerZ,
            double[,] momentXx,
            double[,] momentYy,
            double[,] momentZz,
            double[,] translationX,
            double[,] translationY,
            double[,] translationZ,
            double[,] rotationX,
            double[,] rotationY,
            double[,] rotationZ,
            int[] localAxesMode,
            double[] localAngleX,
            double[] localAngleY,
            double[] localAngleZ)
        {
            jointOrder[oneBasedIndex] = GetOrder(oneBasedIndex);
            jointX[oneBasedIndex] = GetX(oneBasedIndex);
            jointY[oneBasedIndex] = GetY(oneBasedIndex);
            jointZ[oneBasedIndex] = GetZ(oneBasedIndex);
            fixX[oneBasedIndex] = GetFixX(oneBasedIndex);
            fixY[oneBasedIndex] = GetFixY(oneBasedIndex);
            fixZ[oneBasedIndex] = GetFixZ(oneBasedIndex);
            fixRx[oneBasedIndex] = GetFixRx(oneBasedIndex);
            fixRy[oneBasedIndex] = GetFixRy(oneBasedIndex);
            fixRz[oneBasedIndex] = GetFixRz(oneBasedIndex);
            spring[oneBasedIndex] = GetSpringIndex(oneBasedIndex);
            diaphIndex[oneBasedIndex] = GetDiaphragmIndex(oneBasedIndex);
            if (localAxesMode != null)
                localAxesMode[oneBasedIndex] = GetLocalAxesMode(oneBasedIndex);
            if (localAngleX != null)
                localAngleX[oneBasedIndex] = GetLocalAngleX(oneBasedIndex);
            if (localAngleY != null)
                localAngleY[oneBasedIndex] = GetLocalAngleY(oneBasedIndex);
            if (localAngleZ != null)
                localAngleZ[oneBasedIndex] = GetLocalAngleZ(oneBasedIndex);

            // Load patterns are zero-based, 0..Loads.Number-1, which matches the keys used by
            // LoadsByPattern and DisplacementsByPattern.
            for (var patternIndex = 0; patternIndex < Loads.Number; patternIndex++)
            {
                CopyJointPatternToWorkspace(oneBasedIndex, patternIndex, powerX, powerY, powerZ, momentXx, momentYy, momentZz, translationX, translationY, translationZ, rotationX, rotationY, rotationZ);
            }
        }

        /// <summary>
        /// Does nothing if the joint is already in the store. It imports only indices within
        /// 1..Joint.Number, so other indices stay missing and the caller's TryGetJoint then fails.
        /// </summary>
        private static void EnsureJointInStore(int oneBasedIndex)
        {
            if (TryGetJoint(oneBasedIndex, out _))
                return;
            if (oneBasedIndex >= 1 && oneBasedIndex <= Joint.Number)
                LegacyModelBridge.ImportJointFromLegacy(oneBasedIndex);
        }

        /// <summary>
        /// Pads the frame list with blank elements so that position and Index agree. With 3 frames
        /// and a request for 6, the loop adds frames 4 and 5 and the final step adds 6. Indices
        /// below 1 are ignored. An index at or below Count that TryGet still cannot resolve adds
        /// nothing.
        /// </summary>
        private static void EnsureFrameInStore(int oneBasedIndex)
        {
            if (oneBasedIndex < 1 || TryGetFrame(oneBasedIndex, out _))
                return;
            var list = StructuralModelStore.Instance.Model.FrameElements;
            while (list.Count + 1 < oneBasedIndex)
                list.Add(new Classes.StructuralFrameElement { Index = list.Count + 1 });
            if (oneBasedIndex == list.Count + 1)
                list.Add(new Classes.StructuralFrameElement { Index = oneBasedIndex });
        }

        /// <summary>
        /// A dictionary lookup keyed by the zero-based pattern index. A pattern with no entry
        /// returns false rather than an empty load.
        /// </summary>
        private static bool TryGetJointLoad(Classes.StructuralJoint joint, int patternIndex, out Classes.StructuralJointLoadValues load)
        {
            return joint.LoadsByPattern.TryGetValue(patternIndex, out load);
        }

        private static bool TryGetJointDisplacement(Classes.StructuralJoint joint, int patternIndex, out Classes.StructuralJointDisplacement displacement)
        {
            return joint.DisplacementsByPattern.TryGetValue(patternIndex, out displacement);
        }

        /// <summary>
        /// Like every load getter, this returns 0.0 when either the joint or that pattern's load
        /// record is missing.
        /// </summary>
        public static double GetPowerX(int oneBasedIndex, int patternIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint) && TryGetJointLoad(joint, patternIndex, out var load))
                return load.ForceX;
            return 0.0;
        }

        public static double GetPowerY(int oneBasedIndex, int patternIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint) && TryGetJointLoad(joint, patternIndex, out var load))
                return load.ForceY;
            return 0.0;
        }

        public static double GetPowerZ(int oneBasedIndex, int patternIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint) && TryGetJointLoad(joint, patternIndex, out var load))
                return load.ForceZ;
            return 0.0;
        }

        public static double GetMomentXx(int oneBasedIndex, int patternIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint) && TryGetJointLoad(joint, patternIndex, out var load))
                return load.MomentXX;
            return 0.0;
        }

        public static double GetMomentYy(int oneBasedIndex, int patternIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint) && TryGetJointLoad(joint, patternIndex, out var load))
                return load.MomentYY;
            return 0.0;
        }

        public static double GetMomentZz(int oneBasedIndex, int patternIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint) && TryGetJointLoad(joint, patternIndex, out var load))
                return load.MomentZZ;
            return 0.0;
        }

        /// <summary>
        /// Reads from the per-pattern displacement records, which are separate from the force
        /// records, so a pattern can have loads without displacements.
        /// </summary>
        public static double GetTranslationX(int oneBasedIndex, int patternIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint) && TryGetJointDisplacement(joint, patternIndex, out var disp))
                return disp.TranslationX;
            return 0.0;
        }

        public static double GetTranslationY(int oneBasedIndex, int patternIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint) && TryGetJointDisplacement(joint, patternIndex, out var disp))
                return disp.TranslationY;
            return 0.0;
        }

        public static double GetTranslationZ(int oneBasedIndex, int patternIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint) && TryGetJointDisplacement(joint, patternIndex, out var disp))
                return disp.TranslationZ;
            return 0.0;
        }

        public static double GetRotationX(int oneBasedIndex, int patternIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint) && TryGetJointDisplacement(joint, patternIndex, out var disp))
                return disp.RotationX;
            return 0.0;
        }

        public static double GetRotationY(int oneBasedIndex, int patternIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint) && TryGetJointDisplacement(joint, patternIndex, out var disp))
                return disp.RotationY;
            return 0.0;
        }

        public static double GetRotationZ(int oneBasedIndex, int patternIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint) && TryGetJointDisplacement(joint, patternIndex, out var disp))
                return disp.RotationZ;
            return 0.0;
        }

        /// <summary>
        /// ForceZs is not included in HasAnyJointPatternForce, so a pattern whose only non-zero
        /// value is ForceZs reports no force there.
        /// </summary>
        public static double GetPowerZs(int oneBasedIndex, int patternIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint) && TryGetJointLoad(joint, patternIndex, out var load))
                return load.ForceZs;
            return 0.0;
        }

        /// <summary>
        /// Writes through GetOrCreateJointLoad, so the first write for a pattern adds that
        /// pattern's load record to the joint.
        /// </summary>
        public static void SetPowerZs(int oneBasedIndex, int patternIndex, double value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
                GetOrCreateJointLoad(joint, patternIndex).ForceZs = value;
        }

        /// <summary>
        /// A missing joint or pattern record gives coordinate system 0.
        /// </summary>
        public static int GetLoadCoordinateSystem(int oneBasedIndex, int patternIndex)
        {
            if (TryGetJoint(oneBasedIndex, out var joint) && TryGetJointLoad(joint, patternIndex, out var load))
                return load.CoordinateSystem;
            return 0;
        }

        public static void SetLoadCoordinateSystem(int oneBasedIndex, int patternIndex, int value)
        {
            EnsureJointInStore(oneBasedIndex);
            if (TryGetJoint(oneBasedIndex, out var joint))
            {
                // Only 1 is kept as 1; every other input is stored as 0, so 2 and -1 both become
                // 0.
                var storedValue = value == 1 ? 1 : 0;
                GetOrCreateJointLoad(joint, patternIndex).CoordinateSystem = storedValue;
            }
        }
    }
}
