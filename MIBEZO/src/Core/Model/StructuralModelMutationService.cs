/*
 * Keeps the domain structural model in StructuralModelStore in step with the legacy count-based
 * data (the Joint, Frame and Shell counters and the analysis bridge) while joints, frames and
 * shells are created, removed or restored. Most creation paths first call EnsureAligned to
 * reconcile element counts. They then write the domain model, push or pull the entity through
 * LegacyModelBridge, and finish with MarkDirty. Joint lookup searches domain joints by coordinate
 * and then the legacy slots past the domain count, so a joint that exists only in legacy arrays
 * can still be found and imported. Removal compacts indices through the bridge and then rebuilds
 * the joint-to-frame and joint-to-shell connection lists. Snapshot and restore methods deep-copy
 * per-element assignments into arrays indexed from 1, so they can be written back by position
 * after the model changes.
 */
using MIBEZO.Classes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Model mutation helpers for the MIBEZO structural model.
    ///
    /// Helpers create/update <see cref="StructuralModelStore"/> first, then explicitly
    /// call bridge Import/Export functions for compatibility rendering/calculation code.
    /// </summary>
    public static class StructuralModelMutationService
    {
        /// <summary>
        /// Shared tolerance in model length units. Each axis of a coordinate match, the minimum
        /// frame length in TryBeginFrame and the story-level match in ApplyStoryRestraints are all
        /// compared against it. For example, (1.005, 2, 3.009) matches a joint at (1, 2, 3) because
        /// no axis differs by more than 0.01.
        /// </summary>
        public const double DefaultTolerance = 0.01;

        /// <summary>
        /// Repairs count drift and domain ownership for actions that still write through wrappers or bypass a mutation helper.
        /// </summary>
        public static void EnsureAligned()
        {
            // The model is read once, and every branch below compares its collection counts with
            // the legacy static counters Joint.Number, Frame.Number and Shell.Number.
            StructuralModel model = StructuralModelStore.Instance.Model;

            // Two regimes. When the domain store is authoritative, legacy counts are forced to the
            // domain counts and legacy capacity is grown without a message. Otherwise,
            // counts are reconciled one entity kind at a time.
            if (StructuralModelStore.Instance.UseAsAuthoritativeSource)
            {
                // Here the legacy counts may move down as well as up. A legacy Joint.Number of 12
                // against 10 domain joints becomes 10, and no entity is imported or exported,
                // because the domain model defines what exists.
                if (Joint.Number != model.Joints.Count)
                {
                    Joint.Number = model.Joints.Count;
                    // Capacity is grown only for a non-zero count, and showError false keeps this
                    // repair path silent.
                    if (Joint.Number > 0)
                        LegacyJointAllocator.EnsureCapacity(Joint.Number, showError: false);
                }

                if (Frame.Number != model.FrameElements.Count)
                {
                    Frame.Number = model.FrameElements.Count;
                    if (Frame.Number > 0)
                        LegacyFrameAllocator.EnsureCapacity(Frame.Number, showError: false);
                }

                if (Shell.Number != model.ShellElements.Count)
                {
                    // For shells, capacity is grown before the counter is written, which is the
                    // reverse of the joint and frame order above.
                    if (model.ShellElements.Count > 0)
                        LegacyShellAllocator.EnsureCapacity(model.ShellElements.Count, showError: false);
                    Shell.Number = model.ShellElements.Count;
                }

                // The authoritative regime ends here, so the legacy-driven reconciliation below
                // never runs while the domain store owns the data.
                return;
            }

            // StructuralModelStore is not the authoritative source: reconcile
            // counts between the domain model and the legacy store.
            if (model.Joints.Count > Joint.Number)
            {
                Joint.Number = model.Joints.Count;
                LegacyJointAllocator.EnsureCapacity(Joint.Number, showError: false);
                for (int i = 1; i <= model.Joints.Count; i++)
                    LegacyModelBridge.ExportJoint(i);
                return;
            }

            // Legacy has extra joints, so each slot past the domain count is imported into the
            // domain model. For example, 8 domain joints with Joint.Number 10 imports slots 9 and
            // 10. Processing then continues to frames.
            if (model.Joints.Count < Joint.Number)
            {
                for (int i = model.Joints.Count + 1; i <= Joint.Number; i++)
                    LegacyModelBridge.ImportJointFromLegacy(i);

                StructuralModelStore.Instance.MarkDirty();
            }

            // There are more domain frames than the legacy counter. The counter and capacity are
            // raised but nothing is exported, and the method returns before shells are checked.
            if (model.FrameElements.Count > Frame.Number)
            {
                Frame.Number = model.FrameElements.Count;
                LegacyFrameAllocator.EnsureCapacity(Frame.Number, showError: false);
                return;
            }

            // Extra legacy frames are dropped by lowering the counter; unlike joints, they are not
            // imported.
            if (model.FrameElements.Count < Frame.Number)
                Frame.Number = model.FrameElements.Count;

            if (model.ShellElements.Count > Shell.Number)
            {
                // The shell count is set through the analysis bridge rather than by assigning
                // Shell.Number here, and the method then returns.
                StructuralModelAnalysisBridge.SetShellCount(model.ShellElements.Count);
                return;
            }

            // Extra legacy shells are imported one by one, the same way as joints.
            if (model.ShellElements.Count < Shell.Number)
            {
                for (int i = model.ShellElements.Count + 1; i <= Shell.Number; i++)
                    LegacyModelBridge.ImportShellFromLegacy(i);

                StructuralModelStore.Instance.MarkDirty();

                // If the counts still differ after the per-shell import,
                // re-import all shells from the legacy store.
                if (model.ShellElements.Count != Shell.Number)
                    LegacyModelBridge.ReimportShellsFromLegacy();
            }
        }

        /// <summary>
        /// Returns the index of the first joint that lies within tolerance on every axis, or 0 when
        /// none matches. Domain joints are searched first, and the result is that joint's own
        /// Index. Legacy-only slots from Count+1 to Joint.Number are then checked through the
        /// analysis bridge, and their slot number is returned. The test is a per-axis box, not a
        /// distance, so a point 0.01 off on all three axes still matches.
        /// </summary>
        public static int FindJointIndex(double x, double y, double z, double tolerance = DefaultTolerance)
        {
            var joints = StructuralModelStore.Instance.Model.Joints;
            for (int i = 1; i <= joints.Count; i++)
            {
                StructuralJoint joint = joints[i];
                if (Math.Abs(joint.X - x) <= tolerance && Math.Abs(joint.Y - y) <= tolerance && Math.Abs(joint.Z - z) <= tolerance)
                    return joint.Index;
            }

            // This second pass runs only when the legacy counter is ahead of the domain count.
            // FindOrCreateJoint handles an index found here by importing it into the domain model.
            for (int i = joints.Count + 1; i <= Joint.Number; i++)
            {
                if (Math.Abs(StructuralModelAnalysisBridge.GetX(i) - x) <= tolerance
                    && Math.Abs(StructuralModelAnalysisBridge.GetY(i) - y) <= tolerance
                    && Math.Abs(StructuralModelAnalysisBridge.GetZ(i) - z) <= tolerance)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns true with the index of a matching or newly created joint, and wasCreated tells
        /// the caller whether follow-up setup is needed. configureNew runs only when a joint is
        /// created, before that joint is exported. The actual coordinates start as the requested
        /// point and are replaced by the stored coordinates, so a match within tolerance reports
        /// the existing joint's position rather than the input. Returns false only when
        /// TryCreateJoint fails.
        /// </summary>
        public static bool FindOrCreateJoint(
            double x, double y, double z,
            out int jointIndex,
            out bool wasCreated,
            out double actualX,
            out double actualY,
            out double actualZ,
            Action<StructuralJoint> configureNew = null,
            double tolerance = DefaultTolerance)
        {
            wasCreated = false;
            actualX = x;
            actualY = y;
            actualZ = z;

            // Aligning first lets FindJointIndex see joints that legacy code added without going
            // through this class.
            EnsureAligned();

            jointIndex = FindJointIndex(x, y, z, tolerance);
            if (jointIndex > 0)
            {
                // A match from the legacy-only pass has no domain joint yet, so it is pulled in
                // before its coordinates are read.
                if (!StructuralModelStore.Instance.Model.Joints.TryGet(jointIndex, out _))
                {
                    LegacyModelBridge.ImportJointFromLegacy(jointIndex);
                    if (!StructuralModelStore.Instance.Model.Joints.TryGet(jointIndex, out _))
                    {
                        // Index was allocated in legacy (Joint.Number incremented) but bridge did not persist it.
                        // Treat as a fresh creation.
                        wasCreated = true;
                        if (!TryCreateJoint(x, y, z, out jointIndex, configureNew))
                            return false;

                        // jointIndex now holds the index that TryCreateJoint returned, and the
                        // coordinates are read back from that domain joint.
                        StructuralJoint newJoint = StructuralModelStore.Instance.Model.Joints[jointIndex];
                        actualX = newJoint.X;
                        actualY = newJoint.Y;
                        actualZ = newJoint.Z;
                        return true;
                    }
                }

                // Found joints report their coordinates from the analysis bridge, not from the
                // domain object.
                actualX = StructuralModelAnalysisBridge.GetX(jointIndex);
                actualY = StructuralModelAnalysisBridge.GetY(jointIndex);
                actualZ = StructuralModelAnalysisBridge.GetZ(jointIndex);
                return true;
            }

            // No joint lies within tolerance, so a new one is created and its reported coordinates
            // are read back from the created domain joint.
            wasCreated = true;
            if (!TryCreateJoint(x, y, z, out jointIndex, configureNew))
                return false;

            StructuralJoint created = StructuralModelStore.Instance.Model.Joints[jointIndex];
            actualX = created.X;
            actualY = created.Y;
            actualZ = created.Z;
            return true;
        }

        /// <summary>
        /// Always appends a new joint without searching for an existing one at that point.
        /// configure runs on the domain joint before ExportJoint, so any restraints it sets reach
        /// the legacy arrays in the same export. When the export reports failure, false is returned
        /// and jointIndex stays 0.
        /// </summary>
        public static bool TryCreateJoint(
            double x, double y, double z,
            out int jointIndex,
            Action<StructuralJoint> configure = null)
        {
            jointIndex = 0;

            EnsureAligned();

            StructuralJoint created = StructuralModelStore.Instance.AddJoint(x, y, z);
            configure?.Invoke(created);

            if (!LegacyModelBridge.ExportJoint(created.Index))
                return false;

            jointIndex = created.Index;
            // The index is published only after a successful export.
            StructuralModelStore.Instance.MarkDirty();
            return true;
        }

        /// <summary>
        /// Creates a joint unconditionally, then works on the legacy side. It copies restraints and
        /// forces from sourceJointIndex, or zeroes the new joint's loads in every load slot when
        /// the source is 0 or negative. The joint's legacy visibility flag is then set to 0, and
        /// CommitJoint exports or imports depending on which store is authoritative.
        /// </summary>
        public static bool TryCreateJointCopyingRestraintsAndForces(
            double x, double y, double z,
            int sourceJointIndex,
            out int jointIndex)
        {
            jointIndex = 0;

            if (!TryCreateJoint(x, y, z, out jointIndex))
                return false;

            if (sourceJointIndex > 0)
                StructuralModelAnalysisBridge.CopyJointRestraintsAndForces(sourceJointIndex, jointIndex);
            else
                ZeroLegacyJointLoads(jointIndex);

            // Legacy edits happen before CommitJoint so that, in the non-authoritative regime, the
            // import carries them into the domain joint.
            StructuralModelAnalysisBridge.SetVisible(jointIndex, 0);
            CommitJoint(jointIndex);
            return true;
        }

        /// <summary>
        /// Same sequence as TryCreateJointCopyingRestraintsAndForces, but the bridge copies the
        /// source joint's assignments instead of only its restraints and forces.
        /// </summary>
        public static bool TryCreateJointCopyingAssignments(
            double x, double y, double z,
            int sourceJointIndex,
            out int jointIndex)
        {
            jointIndex = 0;

            if (!TryCreateJoint(x, y, z, out jointIndex))
                return false;

            if (sourceJointIndex > 0)
                StructuralModelAnalysisBridge.CopyJointAssignments(sourceJointIndex, jointIndex);
            else
                ZeroLegacyJointLoads(jointIndex);

            StructuralModelAnalysisBridge.SetVisible(jointIndex, 0);
            CommitJoint(jointIndex);
            return true;
        }

        /// <summary>
        /// An existing joint within DefaultTolerance is reused untouched, and only a new joint gets
        /// story restraints. Restraints are applied twice: on the domain joint through the
        /// configure callback before export, and on the legacy side after the joint's loads are
        /// cleared.
        /// </summary>
        public static bool TryCreateJointWithStoryDefaults(
            double x, double y, double z,
            int fixX, int fixY, int fixZ, int fixRx, int fixRy, int fixRz,
            out int jointIndex)
        {
            jointIndex = 0;

            if (!FindOrCreateJoint(
                    x, y, z,
                    out jointIndex,
                    out bool wasCreated,
                    out _,
                    out _,
                    out _,
                    joint => ApplyStoryRestraints(joint, z, fixX, fixY, fixZ, fixRx, fixRy, fixRz),
                    DefaultTolerance))
            {
                return false;
            }

            // Skipped for a reused joint, so its existing loads, restraints and visibility are
            // kept.
            if (wasCreated)
            {
                StructuralModelAnalysisBridge.ClearAllJointLoads(jointIndex);
                StructuralModelAnalysisBridge.ApplyStoryDefaultRestraints(jointIndex, z, fixX, fixY, fixZ, fixRx, fixRy, fixRz);
                StructuralModelAnalysisBridge.SetVisible(jointIndex, 0);
                CommitJoint(jointIndex);
            }

            return true;
        }

        /// <summary>
        /// For code that has already filled a legacy joint slot itself. Capacity is grown to cover
        /// the index, and CommitJoint then reconciles that slot with the domain model. Indices of 0
        /// or below are ignored.
        /// </summary>
        public static void NotifyLegacyJointCreated(int jointIndex)
        {
            if (jointIndex <= 0)
                return;

            LegacyJointAllocator.EnsureCapacity(jointIndex, showError: false);
            CommitJoint(jointIndex);
        }

        /// <summary>
        /// Writes the supplied restraint flags only for a joint at the first story level
        /// (StoryLevel[0]) within DefaultTolerance; a joint at any other elevation gets all six
        /// flags cleared. With StoryLevel[0] = 0, z = 0.004 takes the caller's flags and z = 3 gets
        /// zeros. Only the domain joint is changed.
        /// </summary>
        public static void ApplyStoryRestraints(StructuralJoint joint, double z, int fixX, int fixY, int fixZ, int fixRx, int fixRy, int fixRz)
        {
            if (Math.Abs(z - Myglobals.StoryLevel[0]) <= DefaultTolerance)
            {
                joint.Restraints.FixX = fixX;
                joint.Restraints.FixY = fixY;
                joint.Restraints.FixZ = fixZ;
                joint.Restraints.FixRX = fixRx;
                joint.Restraints.FixRY = fixRy;
                joint.Restraints.FixRZ = fixRz;
            }
            else
            {
                joint.Restraints.FixX = 0;
                joint.Restraints.FixY = 0;
                joint.Restraints.FixZ = 0;
                joint.Restraints.FixRX = 0;
                joint.Restraints.FixRY = 0;
                joint.Restraints.FixRZ = 0;
            }
        }

        /// <summary>
        /// Sets the seven legacy force and moment values of the joint to zero in each load slot
        /// from 0 to Loads.Number - 1. A Loads.Number of 0 or less runs no iterations, and joint
        /// indices of 0 or below are ignored.
        /// </summary>
        public static void ZeroLegacyJointLoads(int jointIndex)
        {
            if (jointIndex <= 0)
                return;

            int loadSlots = Math.Max(Loads.Number, 0);
            for (int l = 0; l < loadSlots; l++)
            {
                StructuralModelAnalysisBridge.SetPowerX(jointIndex, l, 0);
                StructuralModelAnalysisBridge.SetPowerY(jointIndex, l, 0);
                StructuralModelAnalysisBridge.SetPowerZ(jointIndex, l, 0);
                StructuralModelAnalysisBridge.SetMomentXx(jointIndex, l, 0);
                StructuralModelAnalysisBridge.SetMomentYy(jointIndex, l, 0);
                StructuralModelAnalysisBridge.SetMomentZz(jointIndex, l, 0);
                StructuralModelAnalysisBridge.SetPowerZs(jointIndex, l, 0);
            }
        }

        /// <summary>
        /// Copies legacy joint data from source to destination through the analysis bridge; the
        /// domain model is not touched. Invalid indices, or copying a joint onto itself, do
        /// nothing. Restraint flags and per-slot forces and moments are always copied. The Full
        /// scope adds per-slot translations and rotations, the mass and spring indices, and six
        /// mass-node entries.
        /// </summary>
        public static void CopyLegacyJointProperties(
            int destinationIndex,
            int sourceIndex,
            JointLegacyCopyScope scope = JointLegacyCopyScope.LoadsAndRestraints)
        {
            if (destinationIndex <= 0 || sourceIndex <= 0 || destinationIndex == sourceIndex)
                return;

            StructuralModelAnalysisBridge.SetFixX(destinationIndex, StructuralModelAnalysisBridge.GetFixX(sourceIndex));
            StructuralModelAnalysisBridge.SetFixY(destinationIndex, StructuralModelAnalysisBridge.GetFixY(sourceIndex));
            StructuralModelAnalysisBridge.SetFixZ(destinationIndex, StructuralModelAnalysisBridge.GetFixZ(sourceIndex));
            StructuralModelAnalysisBridge.SetFixRx(destinationIndex, StructuralModelAnalysisBridge.GetFixRx(sourceIndex));
            StructuralModelAnalysisBridge.SetFixRy(destinationIndex, StructuralModelAnalysisBridge.GetFixRy(sourceIndex));
            StructuralModelAnalysisBridge.SetFixRz(destinationIndex, StructuralModelAnalysisBridge.GetFixRz(sourceIndex));

            // Load slots are 0-based, one per defined load, and the count is clamped so a negative
            // value copies nothing.
            int loadSlots = Math.Max(Loads.Number, 0);
            for (int l = 0; l < loadSlots; l++)
            {
                StructuralModelAnalysisBridge.SetPowerX(destinationIndex, l, StructuralModelAnalysisBridge.GetPowerX(sourceIndex, l));
                StructuralModelAnalysisBridge.SetPowerY(destinationIndex, l, StructuralModelAnalysisBridge.GetPowerY(sourceIndex, l));
                StructuralModelAnalysisBridge.SetPowerZ(destinationIndex, l, StructuralModelAnalysisBridge.GetPowerZ(sourceIndex, l));
                StructuralModelAnalysisBridge.SetMomentXx(destinationIndex, l, StructuralModelAnalysisBridge.GetMomentXx(sourceIndex, l));
                StructuralModelAnalysisBridge.SetMomentYy(destinationIndex, l, StructuralModelAnalysisBridge.GetMomentYy(sourceIndex, l));
                StructuralModelAnalysisBridge.SetMomentZz(destinationIndex, l, StructuralModelAnalysisBridge.GetMomentZz(sourceIndex, l));
                StructuralModelAnalysisBridge.SetPowerZs(destinationIndex, l, StructuralModelAnalysisBridge.GetPowerZs(sourceIndex, l));

                if (scope == JointLegacyCopyScope.Full)
                {
                    StructuralModelAnalysisBridge.SetTranslationX(destinationIndex, l, StructuralModelAnalysisBridge.GetTranslationX(sourceIndex, l));
                    StructuralModelAnalysisBridge.SetTranslationY(destinationIndex, l, StructuralModelAnalysisBridge.GetTranslationY(sourceIndex, l));
                    StructuralModelAnalysisBridge.SetTranslationZ(destinationIndex, l, StructuralModelAnalysisBridge.GetTranslationZ(sourceIndex, l));
                    StructuralModelAnalysisBridge.SetRotationX(destinationIndex, l, StructuralModelAnalysisBridge.GetRotationX(sourceIndex, l));
                    StructuralModelAnalysisBridge.SetRotationY(destinationIndex, l, StructuralModelAnalysisBridge.GetRotationY(sourceIndex, l));
                    StructuralModelAnalysisBridge.SetRotationZ(destinationIndex, l, StructuralModelAnalysisBridge.GetRotationZ(sourceIndex, l));
                }
            }

            // Any scope other than Full stops after loads and restraints.
            if (scope != JointLegacyCopyScope.Full)
                return;

            StructuralModelAnalysisBridge.SetNodeMassIndex(destinationIndex, StructuralModelAnalysisBridge.GetNodeMassIndex(sourceIndex));
            StructuralModelAnalysisBridge.SetSpringIndex(destinationIndex, StructuralModelAnalysisBridge.GetSpringIndex(sourceIndex));
            // Mass-node entries 0 to 5 inclusive, six values in all.
            for (int m = 0; m <= 5; m++)
                StructuralModelAnalysisBridge.SetMassNode(destinationIndex, m, StructuralModelAnalysisBridge.GetMassNode(sourceIndex, m));
        }

        /// <summary>
        /// Finds a joint, or creates one without a configure callback; an existing joint is
        /// returned unchanged. A new joint gets its legacy data copied from sourceJointIndex in
        /// copyScope, or zeroed loads when there is no source. It is then hidden and imported from
        /// legacy, so the domain joint picks up the copied values.
        /// </summary>
        public static bool FindOrCreateJointCopyingFromSource(
            double x, double y, double z,
            int sourceJointIndex,
            out int jointIndex,
            out bool wasCreated,
            JointLegacyCopyScope copyScope = JointLegacyCopyScope.LoadsAndRestraints,
            double tolerance = DefaultTolerance)
        {
            jointIndex = 0;
            wasCreated = false;

            if (!FindOrCreateJoint(
                    x, y, z,
                    out jointIndex,
                    out wasCreated,
                    out _,
                    out _,
                    out _,
                    null,
                    tolerance))
            {
                return false;
            }

            if (!wasCreated)
                return true;

            if (sourceJointIndex > 0)
                CopyLegacyJointProperties(jointIndex, sourceJointIndex, copyScope);
            else
                ZeroLegacyJointLoads(jointIndex);

            StructuralModelAnalysisBridge.SetVisible(jointIndex, 0);
            // The import runs whatever the regime, so the legacy values just written flow into the
            // domain joint.
            LegacyModelBridge.ImportJointFromLegacy(jointIndex);
            return true;
        }

        /// <summary>
        /// Like TryCreateJointWithStoryDefaults, but it takes a caller tolerance and reports the
        /// stored coordinates. A new joint gets its story restraints through the configure
        /// callback, and afterwards only its legacy loads are zeroed, with no visibility change or
        /// extra commit.
        /// </summary>
        public static bool FindOrCreateJointWithStoryRestraints(
            double x, double y, double z,
            int fixX, int fixY, int fixZ, int fixRx, int fixRy, int fixRz,
            out int jointIndex,
            out double actualX,
            out double actualY,
            out double actualZ,
            double tolerance = DefaultTolerance)
        {
            if (!FindOrCreateJoint(
                    x, y, z,
                    out jointIndex,
                    out bool wasCreated,
                    out actualX,
                    out actualY,
                    out actualZ,
                    joint => ApplyStoryRestraints(joint, z, fixX, fixY, fixZ, fixRx, fixRy, fixRz),
                    tolerance))
            {
                return false;
            }

            if (wasCreated)
                ZeroLegacyJointLoads(jointIndex);

            return true;
        }

        /// <summary>
        /// Starts a frame between two existing joints and returns its 1-based index. It rejects
        /// non-positive or identical joint indices, and end points no more than DefaultTolerance
        /// apart. Only the index, the two end joints and empty InJaez and InAamood strings are set
        /// on the new element.
        /// </summary>
        public static bool TryBeginFrame(int startJointIndex, int endJointIndex, out int frameIndex)
        {
            frameIndex = 0;

            if (startJointIndex <= 0 || endJointIndex <= 0 || startJointIndex == endJointIndex)
                return false;

            EnsureAligned();

            // Any exception while reading coordinates through the bridge, such as for an index
            // past the legacy arrays, becomes a false return.
            try
            {
                double startX = StructuralModelAnalysisBridge.GetX(startJointIndex);
                double startY = StructuralModelAnalysisBridge.GetY(startJointIndex);
                double startZ = StructuralModelAnalysisBridge.GetZ(startJointIndex);
                double endX = StructuralModelAnalysisBridge.GetX(endJointIndex);
                double endY = StructuralModelAnalysisBridge.GetY(endJointIndex);
                double endZ = StructuralModelAnalysisBridge.GetZ(endJointIndex);
                // Near-zero lengths are refused. For example, ends at (0,0,0) and (0,0,0.005) give
                // a length of 0.005, which is under the tolerance.
                if (AmsDraw.Length3D(startX, startY, startZ, endX, endY, endZ) <= DefaultTolerance)
                    return false;
            }
            catch
            {
                return false;
            }

            StructuralModel model = StructuralModelStore.Instance.Model;
            // The new index is always the domain count + 1, so a legacy counter that ran ahead is
            // pulled back first. With 4 domain frames and Frame.Number 6, the counter becomes 4
            // and the new frame is 5.
            if (Frame.Number > model.FrameElements.Count)
                Frame.Number = model.FrameElements.Count;

            int newFrameIndex = model.FrameElements.Count + 1;
            // showError true lets the allocator report a capacity failure, and nothing has been
            // added yet when it fails.
            if (!LegacyFrameAllocator.EnsureCapacity(newFrameIndex, showError: true))
                return false;

            frameIndex = newFrameIndex;
            Frame.Number = newFrameIndex;

            model.FrameElements.Add(new StructuralFrameElement
            {
                Index = frameIndex,
                StartJointIndex = startJointIndex,
                EndJointIndex = endJointIndex,
                InJaez = string.Empty,
                InAamood = string.Empty
            });

            // Mirrors the empty strings into the legacy arrays so both stores agree for the new
            // frame.
            StructuralModelAnalysisBridge.SetFrameInJaez(frameIndex, "");
            StructuralModelAnalysisBridge.SetFrameInAamood(frameIndex, "");
            CommitFrame(frameIndex);
            StructuralModelStore.Instance.MarkDirty();
            return true;
        }

        /// <summary>
        /// Reconciles one joint between the stores. When the domain store is authoritative and
        /// holds the joint, the domain values are exported to legacy. In every other case, whether
        /// non-authoritative or the joint is missing from the domain, the legacy slot is imported
        /// into the domain. The model is marked dirty either way.
        /// </summary>
        public static void CommitJoint(int jointIndex)
        {
            if (StructuralModelStore.Instance.UseAsAuthoritativeSource
                && StructuralModelStore.Instance.Model.Joints.TryGet(jointIndex, out _))
            {
                LegacyModelBridge.ExportJoint(jointIndex);
            }
            else
            {
                LegacyModelBridge.ImportJointFromLegacy(jointIndex);
            }

            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Only marks the model dirty; the frame index is not read.
        /// </summary>
        public static void CommitFrame(int frameIndex)
        {
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Like CommitFrame, this only changes the dirty flag; the section index is not read.
        /// </summary>
        public static void CommitSection(int sectionIndex)
        {
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Appends a new shell in the domain model first, then sizes the Shell module
        /// to match (<see cref="EnsureAligned"/>).
        /// </summary>
        public static bool TryBeginShell(out int shellIndex)
        {
            shellIndex = 0;
            EnsureAligned();

            StructuralModel model = StructuralModelStore.Instance.Model;
            // After alignment, the legacy counter is forced to the domain count so the new shell's
            // index is the domain count + 1. For example, 3 shells give capacity for 4, and the
            // new shell is 4.
            Shell.Number = model.ShellElements.Count;

            if (!LegacyShellAllocator.EnsureCapacity(model.ShellElements.Count + 1, showError: true))
                return false;

            int newIndex = model.ShellElements.Count + 1;
            model.ShellElements.Add(new StructuralShellElement { Index = newIndex });
            // The bridge shell count is raised to the new index after the element is added,
            // keeping both stores at the same count.
            StructuralModelAnalysisBridge.SetShellCount(newIndex);
            shellIndex = newIndex;
            StructuralModelStore.Instance.MarkDirty();
            return true;
        }

        /// <summary>
        /// Undoes TryBeginShell only for the last shell. With 5 shells, AbortShell(5) removes it
        /// and sets the bridge count to 4. AbortShell(3), or any index that is not the current
        /// count, does nothing, so no other shell index shifts.
        /// </summary>
        public static void AbortShell(int shellIndex)
        {
            if (shellIndex <= 0)
                return;

            var shells = StructuralModelStore.Instance.Model.ShellElements;
            if (shellIndex != shells.Count)
                return;

            shells.RemoveAt(shellIndex);
            StructuralModelAnalysisBridge.SetShellCount(shellIndex - 1);
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Only marks the model dirty; the shell index is not read.
        /// </summary>
        public static void CommitShell(int shellIndex)
        {
            StructuralModelStore.Instance.MarkDirty();
        }

        public static void RemoveFrame(int frameIndex)
        {
            // The connection lists store frame indices, so they are rebuilt from the bridge after
            // the compaction call.
            if (frameIndex <= 0)
                return;

            // Domain-first compaction, then joint-to-frame connections are rebuilt.
            LegacyModelBridge.CompactFrameAt(frameIndex);
            RebuildJointFrameConnections();
        }

        public static void RemoveShell(int shellIndex)
        {
            if (shellIndex <= 0)
                return;
            // Compaction runs before the rebuild and the remaps so that all of them see the
            // post-removal shell numbering.
            LegacyModelBridge.CompactShellAt(shellIndex);
            RebuildJointShellConnections();
            // Keep openings and pile foundations aligned with shells after index compaction.
            WallOpeningStore.RemapAfterShellRemoved(shellIndex);
            SlabOpeningStore.RemapAfterShellRemoved(shellIndex);
            Core.Model.PileFoundationStoreAccess.RemapAfterShellRemoved(shellIndex);
        }

        /// <summary>Holds per-shell assignment values captured from <see cref="StructuralModelStore"/>.</summary>
        public sealed class RemainingShellAssignmentSnapshot
        {
            /// <summary>
            /// Every array is sized count + 1 and indexed by element position from 1, and slot 0
            /// stays at its default.
            /// </summary>
            public int[] SectionIndex;
            public int[] LegacyType;
            public string[] Name;
            public int[] MaterialIndex;
            public double[] RotationAngle;
            public int[] GroupIndex;
            public double[] DX, DY, DZ;
            public double[] RibsD1, RibsD2;
            public string[] PierLabel;
            public int[] SpringIndex;
            /// <summary>
            /// Reference-typed entries hold deep copies made by the clone helpers, so later edits
            /// to the live shells do not change the snapshot.
            /// </summary>
            public List<StructuralShellEdgeRelease>[] EdgeReleases;
            public StructuralShellMeshOptions[] Mesh;
            public StructuralShellModifiers[] Modifiers;
        }

        /// <summary>Capture per-shell assignment data from the domain model.</summary>
        public static RemainingShellAssignmentSnapshot SnapshotRemainingShellAssignments()
        {
            // Captures each shell's assignments by position from 1 to Count. A missing or null
            // shell leaves its slot at defaults, with null for names and nested objects.
            var shells = StructuralModelStore.Instance.Model.ShellElements;
            int n = shells.Count;
            var snap = new RemainingShellAssignmentSnapshot
            {
                SectionIndex = new int[n + 1],
                LegacyType = new int[n + 1],
                Name = new string[n + 1],
                MaterialIndex = new int[n + 1],
                RotationAngle = new double[n + 1],
                GroupIndex = new int[n + 1],
                DX = new double[n + 1], DY = new double[n + 1], DZ = new double[n + 1],
                RibsD1 = new double[n + 1], RibsD2 = new double[n + 1],
                PierLabel = new string[n + 1],
                SpringIndex = new int[n + 1],
                EdgeReleases = new List<StructuralShellEdgeRelease>[n + 1],
                Mesh = new StructuralShellMeshOptions[n + 1],
                Modifiers = new StructuralShellModifiers[n + 1]
            };
            for (int i = 1; i <= n; i++)
            {
                if (!shells.TryGet(i, out StructuralShellElement s) || s == null) continue;
                snap.SectionIndex[i] = s.SectionIndex;
                snap.LegacyType[i] = s.LegacyType;
                snap.Name[i] = s.Name;
                snap.MaterialIndex[i] = s.MaterialIndex;
                snap.RotationAngle[i] = s.RotationAngle;
                snap.GroupIndex[i] = s.GroupIndex;
                snap.DX[i] = s.DX; snap.DY[i] = s.DY; snap.DZ[i] = s.DZ;
                snap.RibsD1[i] = s.RibsD1; snap.RibsD2[i] = s.RibsD2;
                snap.PierLabel[i] = s.PierLabel;
                snap.SpringIndex[i] = s.SpringIndex;
                // Edge releases are cloned through ShellEdgeReleaseStore, and the mesh and
                // modifiers through the private helpers below.
                snap.EdgeReleases[i] = ShellEdgeReleaseStore.CloneList(s.EdgeReleases);
                snap.Mesh[i] = CloneMesh(s.Mesh);
                snap.Modifiers[i] = CloneModifiers(s.Modifiers);
            }
            return snap;
        }

        /// <summary>
        /// Writes a snapshot back by position, touching only the first min(current count, snapshot
        /// size) shells. With 10 shells now and a snapshot of 12, entries 11 and 12 are ignored;
        /// with 12 shells and a snapshot of 10, shells 11 and 12 keep their values. Null names and
        /// nested objects in the snapshot leave the shell's values as they are. Each restored
        /// object is cloned again, so the same snapshot can be restored more than once.
        /// </summary>
        public static void RestoreRemainingShellAssignments(RemainingShellAssignmentSnapshot snap)
        {
            if (snap == null || snap.SectionIndex == null) return;
            var shells = StructuralModelStore.Instance.Model.ShellElements;
            // Length - 1 is used because slot 0 of each array is unused.
            int n = Math.Min(shells.Count, snap.SectionIndex.Length - 1);
            for (int i = 1; i <= n; i++)
            {
                if (!shells.TryGet(i, out StructuralShellElement s) || s == null) continue;
                s.SectionIndex = snap.SectionIndex[i];
                s.LegacyType = snap.LegacyType[i];
                // A legacy type of 2 maps to Wall. Any other value maps to Slab.
                s.Type = snap.LegacyType[i] == 2 ? ShellType.Wall : ShellType.Slab;
                if (snap.Name[i] != null) s.Name = snap.Name[i];
                s.MaterialIndex = snap.MaterialIndex[i];
                s.RotationAngle = snap.RotationAngle[i];
                s.GroupIndex = snap.GroupIndex[i];
                s.DX = snap.DX[i]; s.DY = snap.DY[i]; s.DZ = snap.DZ[i];
                s.RibsD1 = snap.RibsD1[i]; s.RibsD2 = snap.RibsD2[i];
                // PierLabel and SpringIndex are guarded against null or short arrays, and a null
                // label becomes an empty string.
                if (snap.PierLabel != null) s.PierLabel = snap.PierLabel[i] ?? string.Empty;
                if (snap.SpringIndex != null && i < snap.SpringIndex.Length) s.SpringIndex = snap.SpringIndex[i];
                if (snap.EdgeReleases != null && snap.EdgeReleases[i] != null) s.EdgeReleases = ShellEdgeReleaseStore.CloneList(snap.EdgeReleases[i]);
                if (snap.Mesh[i] != null) s.Mesh = CloneMesh(snap.Mesh[i]);
                if (snap.Modifiers[i] != null) s.Modifiers = CloneModifiers(snap.Modifiers[i]);
            }
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>Holds per-frame assignment values captured from <see cref="StructuralModelStore"/>.</summary>
        public sealed class RemainingFrameAssignmentSnapshot
        {
            /// <summary>
            /// Same layout as the shell snapshot: arrays of count + 1 indexed from 1, with
            /// deep-copied nested objects and lists.
            /// </summary>
            public int[] SectionIndex;
            public int[] LegacyType;
            public ElementType[] Type;
            public string[] Name;
            public int[] MaterialIndex;
            public string[] MaterialName;
            public double[] RotationAngle;
            public int[] GroupIndex;
            public int[] Secondary;
            public int[] SpringIndex;
            public int[] SelfWeightOption;
            public string[] InJaez;
            public string[] InAamood;
            public int[] StartJointIndex;
            public int[] EndJointIndex;
            public double[] Length;
            public StructuralFrameModifiers[] Modifiers;
            public StructuralFrameEndReleases[] Releases;
            public StructuralFrameEndOffsets[] EndOffsets;
            public StructuralFrameMeshOptions[] Mesh;
            public StructuralFrameOutputStations[] OutputStations;
            public List<StructuralDistributedLoad>[] DistributedLoads;
            public List<StructuralPointLoad>[] PointLoads;
            public List<StructuralFrameTemperatureLoad>[] TemperatureLoads;
            public List<StructuralFrameHingeAssignment>[] Hinges;
        }

        /// <summary>
        /// Captures each frame's assignments, end joints and length by position, deep-copying the
        /// modifiers, releases, offsets, mesh, output stations, loads and hinges.
        /// </summary>
        public static RemainingFrameAssignmentSnapshot SnapshotRemainingFrameAssignments()
        {
            var frames = StructuralModelStore.Instance.Model.FrameElements;
            int n = frames.Count;
            var snap = new RemainingFrameAssignmentSnapshot
            {
                SectionIndex = new int[n + 1],
                LegacyType = new int[n + 1],
                Type = new ElementType[n + 1],
                Name = new string[n + 1],
                MaterialIndex = new int[n + 1],
                MaterialName = new string[n + 1],
                RotationAngle = new double[n + 1],
                GroupIndex = new int[n + 1],
                Secondary = new int[n + 1],
                SpringIndex = new int[n + 1],
                SelfWeightOption = new int[n + 1],
                InJaez = new string[n + 1],
                InAamood = new string[n + 1],
                StartJointIndex = new int[n + 1],
                EndJointIndex = new int[n + 1],
                Length = new double[n + 1],
                Modifiers = new StructuralFrameModifiers[n + 1],
                Releases = new StructuralFrameEndReleases[n + 1],
                EndOffsets = new StructuralFrameEndOffsets[n + 1],
                Mesh = new StructuralFrameMeshOptions[n + 1],
                OutputStations = new StructuralFrameOutputStations[n + 1],
                DistributedLoads = new List<StructuralDistributedLoad>[n + 1],
                PointLoads = new List<StructuralPointLoad>[n + 1],
                TemperatureLoads = new List<StructuralFrameTemperatureLoad>[n + 1],
                Hinges = new List<StructuralFrameHingeAssignment>[n + 1]
            };
            for (int i = 1; i <= n; i++)
            {
                if (!frames.TryGet(i, out StructuralFrameElement f) || f == null) continue;
                snap.SectionIndex[i] = f.SectionIndex;
                snap.LegacyType[i] = f.LegacyType;
                snap.Type[i] = f.Type;
                snap.Name[i] = f.Name;
                snap.MaterialIndex[i] = f.MaterialIndex;
                snap.MaterialName[i] = f.MaterialName;
                snap.RotationAngle[i] = f.RotationAngle;
                snap.GroupIndex[i] = f.GroupIndex;
                snap.Secondary[i] = f.Secondary;
                snap.SpringIndex[i] = f.SpringIndex;
                snap.SelfWeightOption[i] = f.SelfWeightOption;
                snap.InJaez[i] = f.InJaez;
                snap.InAamood[i] = f.InAamood;
                snap.StartJointIndex[i] = f.StartJointIndex;
                snap.EndJointIndex[i] = f.EndJointIndex;
                snap.Length[i] = f.Length;
                snap.Modifiers[i] = CloneFrameModifiers(f.Modifiers);
                snap.Releases[i] = CloneFrameReleases(f.Releases);
                snap.EndOffsets[i] = CloneFrameEndOffsets(f.EndOffsets);
                snap.Mesh[i] = CloneFrameMesh(f.Mesh);
                snap.OutputStations[i] = CloneFrameOutputStations(f.OutputStations);
                snap.DistributedLoads[i] = CloneDistributedLoads(f.DistributedLoads);
                snap.PointLoads[i] = ClonePointLoads(f.PointLoads);
                snap.TemperatureLoads[i] = CloneTemperatureLoads(f.TemperatureLoads);
                snap.Hinges[i] = CloneFrameHinges(f.Hinges);
            }
            return snap;
        }

        /// <summary>
        /// Restores by position, using the same min-count rule as the shell restore. Type is taken
        /// from the snapshot directly rather than derived from LegacyType. Start and end joint
        /// indices and length are also overwritten, while joint connection lists are left as they
        /// are.
        /// </summary>
        public static void RestoreRemainingFrameAssignments(RemainingFrameAssignmentSnapshot snap)
        {
            if (snap == null || snap.SectionIndex == null) return;
            var frames = StructuralModelStore.Instance.Model.FrameElements;
            int n = Math.Min(frames.Count, snap.SectionIndex.Length - 1);
            for (int i = 1; i <= n; i++)
            {
                if (!frames.TryGet(i, out StructuralFrameElement f) || f == null) continue;
                f.SectionIndex = snap.SectionIndex[i];
                f.LegacyType = snap.LegacyType[i];
                f.Type = snap.Type[i];
                if (snap.Name[i] != null) f.Name = snap.Name[i];
                f.MaterialIndex = snap.MaterialIndex[i];
                if (snap.MaterialName[i] != null) f.MaterialName = snap.MaterialName[i];
                f.RotationAngle = snap.RotationAngle[i];
                f.GroupIndex = snap.GroupIndex[i];
                f.Secondary = snap.Secondary[i];
                f.SpringIndex = snap.SpringIndex[i];
                f.SelfWeightOption = snap.SelfWeightOption[i];
                if (snap.InJaez[i] != null) f.InJaez = snap.InJaez[i];
                if (snap.InAamood[i] != null) f.InAamood = snap.InAamood[i];
                f.StartJointIndex = snap.StartJointIndex[i];
                f.EndJointIndex = snap.EndJointIndex[i];
                f.Length = snap.Length[i];
                if (snap.Modifiers[i] != null) f.Modifiers = CloneFrameModifiers(snap.Modifiers[i]);
                if (snap.Releases[i] != null) f.Releases = CloneFrameReleases(snap.Releases[i]);
                if (snap.EndOffsets[i] != null) f.EndOffsets = CloneFrameEndOffsets(snap.EndOffsets[i]);
                if (snap.Mesh[i] != null) f.Mesh = CloneFrameMesh(snap.Mesh[i]);
                if (snap.OutputStations[i] != null) f.OutputStations = CloneFrameOutputStations(snap.OutputStations[i]);
                if (snap.DistributedLoads[i] != null) f.DistributedLoads = CloneDistributedLoads(snap.DistributedLoads[i]);
                if (snap.PointLoads[i] != null) f.PointLoads = ClonePointLoads(snap.PointLoads[i]);
                if (snap.TemperatureLoads[i] != null) f.TemperatureLoads = CloneTemperatureLoads(snap.TemperatureLoads[i]);
                if (snap.Hinges != null && snap.Hinges[i] != null) f.Hinges = CloneFrameHinges(snap.Hinges[i]);
            }
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>Holds joint assignment values captured from <see cref="StructuralModelStore"/>.</summary>
        public sealed class RemainingJointAssignmentSnapshot
        {
            /// <summary>
            /// Arrays of joint count + 1 indexed from 1, covering coordinates, restraints, mass,
            /// spring, diaphragm, mass source, and per-pattern loads and displacements.
            /// </summary>
            public double[] X, Y, Z;
            public int[] FixX, FixY, FixZ, FixRX, FixRY, FixRZ;
            public double[] MassXY, MassZ, MassRX, MassRY, MassRZ;
            public int[] SpringIndex;
            public int[] DiaphragmIndex;
            public int[] MassSourceIndex;
            public Dictionary<int, StructuralJointLoadValues>[] LoadsByPattern;
            public Dictionary<int, StructuralJointDisplacement>[] DisplacementsByPattern;
        }

        /// <summary>
        /// Captures joints by position. A joint whose Mass is null leaves its five mass slots at 0.
        /// </summary>
        public static RemainingJointAssignmentSnapshot SnapshotRemainingJointAssignments()
        {
            var joints = StructuralModelStore.Instance.Model.Joints;
            int n = joints.Count;
            var snap = new RemainingJointAssignmentSnapshot
            {
                X = new double[n + 1],
                Y = new double[n + 1],
                Z = new double[n + 1],
                FixX = new int[n + 1],
                FixY = new int[n + 1],
                FixZ = new int[n + 1],
                FixRX = new int[n + 1],
                FixRY = new int[n + 1],
                FixRZ = new int[n + 1],
                MassXY = new double[n + 1],
                MassZ = new double[n + 1],
                MassRX = new double[n + 1],
                MassRY = new double[n + 1],
                MassRZ = new double[n + 1],
                SpringIndex = new int[n + 1],
                DiaphragmIndex = new int[n + 1],
                MassSourceIndex = new int[n + 1],
                LoadsByPattern = new Dictionary<int, StructuralJointLoadValues>[n + 1],
                DisplacementsByPattern = new Dictionary<int, StructuralJointDisplacement>[n + 1]
            };
            for (int i = 1; i <= n; i++)
            {
                if (!joints.TryGet(i, out StructuralJoint j) || j == null) continue;
                snap.X[i] = j.X;
                snap.Y[i] = j.Y;
                snap.Z[i] = j.Z;
                snap.FixX[i] = j.FixX;
                snap.FixY[i] = j.FixY;
                snap.FixZ[i] = j.FixZ;
                snap.FixRX[i] = j.FixRX;
                snap.FixRY[i] = j.FixRY;
                snap.FixRZ[i] = j.FixRZ;
                if (j.Mass != null)
                {
                    snap.MassXY[i] = j.Mass.MassXY;
                    snap.MassZ[i] = j.Mass.MassZ;
                    snap.MassRX[i] = j.Mass.MassRX;
                    snap.MassRY[i] = j.Mass.MassRY;
                    snap.MassRZ[i] = j.Mass.MassRZ;
                }
                snap.SpringIndex[i] = j.SpringIndex;
                snap.DiaphragmIndex[i] = j.DiaphragmIndex;
                snap.MassSourceIndex[i] = j.MassSourceIndex;
                snap.LoadsByPattern[i] = CloneJointLoads(j.LoadsByPattern);
                snap.DisplacementsByPattern[i] = CloneJointDisplacements(j.DisplacementsByPattern);
            }
            return snap;
        }

        /// <summary>
        /// Restores by position with the same min-count rule, and coordinates are written back too.
        /// A missing Mass object is created, so a joint captured with a null Mass comes back with a
        /// Mass whose five values are 0.
        /// </summary>
        public static void RestoreRemainingJointAssignments(RemainingJointAssignmentSnapshot snap)
        {
            if (snap == null || snap.X == null) return;
            var joints = StructuralModelStore.Instance.Model.Joints;
            int n = Math.Min(joints.Count, snap.X.Length - 1);
            for (int i = 1; i <= n; i++)
            {
                if (!joints.TryGet(i, out StructuralJoint j) || j == null) continue;
                j.X = snap.X[i];
                j.Y = snap.Y[i];
                j.Z = snap.Z[i];
                j.FixX = snap.FixX[i];
                j.FixY = snap.FixY[i];
                j.FixZ = snap.FixZ[i];
                j.FixRX = snap.FixRX[i];
                j.FixRY = snap.FixRY[i];
                j.FixRZ = snap.FixRZ[i];
                if (j.Mass == null) j.Mass = new StructuralJointMass();
                j.Mass.MassXY = snap.MassXY[i];
                j.Mass.MassZ = snap.MassZ[i];
                j.Mass.MassRX = snap.MassRX[i];
                j.Mass.MassRY = snap.MassRY[i];
                j.Mass.MassRZ = snap.MassRZ[i];
                j.SpringIndex = snap.SpringIndex[i];
                j.DiaphragmIndex = snap.DiaphragmIndex[i];
                j.MassSourceIndex = snap.MassSourceIndex[i];
                if (snap.LoadsByPattern[i] != null) j.LoadsByPattern = CloneJointLoads(snap.LoadsByPattern[i]);
                if (snap.DisplacementsByPattern[i] != null) j.DisplacementsByPattern = CloneJointDisplacements(snap.DisplacementsByPattern[i]);
            }
            StructuralModelStore.Instance.MarkDirty();
        }

        /// <summary>
        /// Field-by-field copy, so the snapshot and the live shell never share one mesh object;
        /// null stays null.
        /// </summary>
        private static StructuralShellMeshOptions CloneMesh(StructuralShellMeshOptions src)
        {
            if (src == null) return null;
            return new StructuralShellMeshOptions
            {
                MeshType = src.MeshType,
                MeshAtBeams = src.MeshAtBeams,
                MeshAtWallEdges = src.MeshAtWallEdges,
                MeshAtGrids = src.MeshAtGrids,
                FurtherMesh = src.FurtherMesh,
                FurtherMeshValue = src.FurtherMeshValue,
                MeshDistance = src.MeshDistance,
                MeshEdgeRestraint = src.MeshEdgeRestraint,
                AutoEdgeConstraints = src.AutoEdgeConstraints,
                NumberOfMeshLinesX = src.NumberOfMeshLinesX,
                NumberOfMeshLinesY = src.NumberOfMeshLinesY
            };
        }

        /// <summary>
        /// Copies all ten stiffness, mass and weight modifier values into a new object.
        /// </summary>
        private static StructuralShellModifiers CloneModifiers(StructuralShellModifiers src)
        {
            if (src == null) return null;
            return new StructuralShellModifiers
            {
                F11 = src.F11,
                F22 = src.F22,
                F12 = src.F12,
                M11 = src.M11,
                M22 = src.M22,
                M12 = src.M12,
                V13 = src.V13,
                V23 = src.V23,
                Mass = src.Mass,
                Weight = src.Weight
            };
        }

        /// <summary>
        /// Copies the eight frame modifier values into a new object; null stays null.
        /// </summary>
        private static StructuralFrameModifiers CloneFrameModifiers(StructuralFrameModifiers src)
        {
            if (src == null) return null;
            return new StructuralFrameModifiers
            {
                Area = src.Area,
                Shear2 = src.Shear2,
                Shear3 = src.Shear3,
                Torsional = src.Torsional,
                I2 = src.I2,
                I3 = src.I3,
                Mass = src.Mass,
                Weight = src.Weight
            };
        }

        private static StructuralFrameEndReleases CloneFrameReleases(StructuralFrameEndReleases src)
        {
            if (src == null) return null;
            return new StructuralFrameEndReleases
            {
                AxialI = src.AxialI,
                Shear2I = src.Shear2I,
                Shear3I = src.Shear3I,
                TorsionI = src.TorsionI,
                Moment22I = src.Moment22I,
                Moment33I = src.Moment33I,
                AxialJ = src.AxialJ,
                Shear2J = src.Shear2J,
                Shear3J = src.Shear3J,
                TorsionJ = src.TorsionJ,
                Moment22J = src.Moment22J,
                Moment33J = src.Moment33J
            };
        }

        /// <summary>
        /// Copies the offset mode, both end offsets, the rigid zone factor and the six delta
        /// components.
        /// </summary>
        private static StructuralFrameEndOffsets CloneFrameEndOffsets(StructuralFrameEndOffsets src)
        {
            if (src == null) return null;
            return new StructuralFrameEndOffsets
            {
                Mode = src.Mode,
                OffsetI = src.OffsetI,
                OffsetJ = src.OffsetJ,
                RigidZoneFactor = src.RigidZoneFactor,
                DeltaX1 = src.DeltaX1,
                DeltaY1 = src.DeltaY1,
                DeltaZ1 = src.DeltaZ1,
                DeltaX2 = src.DeltaX2,
                DeltaY2 = src.DeltaY2,
                DeltaZ2 = src.DeltaZ2
            };
        }

        /// <summary>
        /// Copies the eight frame mesh options; null stays null.
        /// </summary>
        private static StructuralFrameMeshOptions CloneFrameMesh(StructuralFrameMeshOptions src)
        {
            if (src == null) return null;
            return new StructuralFrameMeshOptions
            {
                FrameSlabMesh = src.FrameSlabMesh,
                AutoMesh = src.AutoMesh,
                MeshAtJoints = src.MeshAtJoints,
                MeshAtFrames = src.MeshAtFrames,
                MeshMinN = src.MeshMinN,
                MeshMinNValue = src.MeshMinNValue,
                MeshMaxL = src.MeshMaxL,
                MeshMaxLValue = src.MeshMaxLValue
            };
        }

        /// <summary>
        /// Copies the four output-station settings.
        /// </summary>
        private static StructuralFrameOutputStations CloneFrameOutputStations(StructuralFrameOutputStations src)
        {
            if (src == null) return null;
            return new StructuralFrameOutputStations
            {
                StationsType = src.StationsType,
                MaxStationSpacing = src.MaxStationSpacing,
                MinNumberStations = src.MinNumberStations,
                AnalysisSectionCount = src.AnalysisSectionCount
            };
        }

        /// <summary>
        /// Builds a new list with a new object per hinge. Null entries are dropped, so the copy can
        /// be shorter than the source and later entries move up.
        /// </summary>
        private static List<StructuralFrameHingeAssignment> CloneFrameHinges(List<StructuralFrameHingeAssignment> src)
        {
            if (src == null) return null;
            var dst = new List<StructuralFrameHingeAssignment>(src.Count);
            for (int i = 0; i < src.Count; i++)
            {
                StructuralFrameHingeAssignment h = src[i];
                if (h == null) continue;
                dst.Add(new StructuralFrameHingeAssignment
                {
                    RelativeDistance = h.RelativeDistance,
                    Dof = h.Dof,
                    AutoTable = h.AutoTable,
                    DropAfterE = h.DropAfterE,
                    PropertyName = h.PropertyName
                });
            }

            return dst;
        }

        /// <summary>
        /// Copies each distributed load value by value, skipping null entries as the hinge clone
        /// does.
        /// </summary>
        private static List<StructuralDistributedLoad> CloneDistributedLoads(List<StructuralDistributedLoad> src)
        {
            if (src == null) return null;
            var dst = new List<StructuralDistributedLoad>(src.Count);
            for (int i = 0; i < src.Count; i++)
            {
                StructuralDistributedLoad load = src[i];
                if (load == null) continue;
                dst.Add(new StructuralDistributedLoad
                {
                    PatternIndex = load.PatternIndex,
                    LoadType = load.LoadType,
                    Direction = load.Direction,
                    Style = load.Style,
                    Uniform = load.Uniform,
                    Value1 = load.Value1,
                    Value2 = load.Value2,
                    Value3 = load.Value3,
                    Value4 = load.Value4,
                    Distance1 = load.Distance1,
                    Distance2 = load.Distance2,
                    Distance3 = load.Distance3,
                    Distance4 = load.Distance4
                });
            }

            return dst;
        }

        /// <summary>
        /// Copies point loads the same way, dropping null entries.
        /// </summary>
        private static List<StructuralPointLoad> ClonePointLoads(List<StructuralPointLoad> src)
        {
            if (src == null) return null;
            var dst = new List<StructuralPointLoad>(src.Count);
            for (int i = 0; i < src.Count; i++)
            {
                StructuralPointLoad load = src[i];
                if (load == null) continue;
                dst.Add(new StructuralPointLoad
                {
                    PatternIndex = load.PatternIndex,
                    LoadType = load.LoadType,
                    Direction = load.Direction,
                    Style = load.Style,
                    Value = load.Value,
                    Distance = load.Distance
                });
            }

            return dst;
        }

        /// <summary>
        /// Copies per-pattern joint loads under the same pattern keys. A null value drops that key
        /// from the copy.
        /// </summary>
        private static Dictionary<int, StructuralJointLoadValues> CloneJointLoads(Dictionary<int, StructuralJointLoadValues> src)
        {
            if (src == null) return null;
            var dst = new Dictionary<int, StructuralJointLoadValues>();
            foreach (KeyValuePair<int, StructuralJointLoadValues> kv in src)
            {
                if (kv.Value == null) continue;
                dst[kv.Key] = new StructuralJointLoadValues
                {
                    ForceX = kv.Value.ForceX,
                    ForceY = kv.Value.ForceY,
                    ForceZ = kv.Value.ForceZ,
                    MomentXX = kv.Value.MomentXX,
                    MomentYY = kv.Value.MomentYY,
                    MomentZZ = kv.Value.MomentZZ,
                    ForceZs = kv.Value.ForceZs
                };
            }
            return dst;
        }

        /// <summary>
        /// Copies per-pattern displacements the same way, dropping keys with null values.
        /// </summary>
        private static Dictionary<int, StructuralJointDisplacement> CloneJointDisplacements(Dictionary<int, StructuralJointDisplacement> src)
        {
            if (src == null) return null;
            var dst = new Dictionary<int, StructuralJointDisplacement>();
            foreach (KeyValuePair<int, StructuralJointDisplacement> kv in src)
            {
                if (kv.Value == null) continue;
                dst[kv.Key] = new StructuralJointDisplacement
                {
                    TranslationX = kv.Value.TranslationX,
                    TranslationY = kv.Value.TranslationY,
                    TranslationZ = kv.Value.TranslationZ,
                    RotationX = kv.Value.RotationX,
                    RotationY = kv.Value.RotationY,
                    RotationZ = kv.Value.RotationZ
                };
            }
            return dst;
        }

        /// <summary>
        /// Registers a frame element as connected to a legacy joint index.
        /// Updates the domain StructuralJoint list and disables legacy joint rendering.
        /// </summary>
        public static void RegisterFrameConnection(int jointIndex, int frameIndex)
        {
            // The domain list grows only when the joint exists in the domain model and does not
            // yet list the frame, so duplicates are never added. The legacy visibility flag is
            // cleared whether or not the domain joint was found.
            if (jointIndex <= 0 || frameIndex <= 0)
                return;
            if (StructuralModelStore.Instance.Model.Joints.TryGet(jointIndex, out StructuralJoint joint))
            {
                if (!joint.ConnectedFrameIndices.Contains(frameIndex))
                    joint.ConnectedFrameIndices.Add(frameIndex);
            }

            StructuralModelAnalysisBridge.SetVisible(jointIndex, 0);
        }

        /// <summary>
        /// Registers a shell element as connected to a legacy joint index.
        /// </summary>
        public static void RegisterShellConnection(int jointIndex, int shellIndex)
        {
            // Works like RegisterFrameConnection for shells, including clearing the legacy
            // visibility flag even when the domain joint is missing.
            if (jointIndex <= 0 || shellIndex <= 0)
                return;
            if (StructuralModelStore.Instance.Model.Joints.TryGet(jointIndex, out StructuralJoint joint))
            {
                if (!joint.ConnectedShellIndices.Contains(shellIndex))
                    joint.ConnectedShellIndices.Add(shellIndex);
            }

            StructuralModelAnalysisBridge.SetVisible(jointIndex, 0);
        }

        /// <summary>
        /// Removes a frame connection from a joint.
        /// </summary>
        public static void UnregisterFrameConnection(int jointIndex, int frameIndex)
        {
            // The legacy visibility flag is not restored, even when the joint is left with no
            // connections.
            if (jointIndex <= 0 || frameIndex <= 0)
                return;
            if (StructuralModelStore.Instance.Model.Joints.TryGet(jointIndex, out StructuralJoint joint))
            {
                joint.ConnectedFrameIndices.Remove(frameIndex);
            }
        }

        /// <summary>
        /// Removes a shell connection from a joint.
        /// </summary>
        public static void UnregisterShellConnection(int jointIndex, int shellIndex)
        {
            // Like UnregisterFrameConnection, this leaves legacy visibility unchanged.
            if (jointIndex <= 0 || shellIndex <= 0)
                return;
            if (StructuralModelStore.Instance.Model.Joints.TryGet(jointIndex, out StructuralJoint joint))
            {
                joint.ConnectedShellIndices.Remove(shellIndex);
            }
        }

        /// <summary>
        /// Rebuilds joint-to-frame connections.
        /// Clears existing connections and re-derives from frame start/end points.
        /// </summary>
        public static void RebuildJointFrameConnections()
        {
            // Aligning first makes the joint collection match the legacy count, so joints
            // referenced by frames can be found.
            EnsureAligned();

            var joints = StructuralModelStore.Instance.Model.Joints;
            var frames = StructuralModelStore.Instance.Model.FrameElements;

            // Every list is cleared before any is refilled, so stale indices from a compaction
            // cannot survive.
            for (int j = 1; j <= joints.Count; j++)
                joints[j].ConnectedFrameIndices.Clear();

            // Walks the larger of the legacy and domain frame counts and reads the end joints from
            // the bridge. For example, Frame.Number 7 with 6 domain frames scans 1 to 7.
            // AppendFrameConnection skips end joints of 0 and joints absent from the domain.
            int n = Math.Max(Frame.Number, frames.Count);
            for (int i = 1; i <= n; i++)
            {
                int jt1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int jt2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);

                AppendFrameConnection(jt1, i);
                AppendFrameConnection(jt2, i);
            }

            SyncFrameConnectionsToLegacyProjection();
        }

        /// <summary>
        /// Rebuilds joint-to-shell connections from the shell joint numbers.
        /// </summary>
        public static void RebuildJointShellConnections()
        {
            // Aligning first keeps the domain joint count in step with the legacy counter before
            // shells are walked.
            EnsureAligned();

            var joints = StructuralModelStore.Instance.Model.Joints;
            for (int j = 1; j <= joints.Count; j++)
                joints[j].ConnectedShellIndices.Clear();

            // The shell count and corner joints come from the analysis bridge, not the domain
            // shells, and point numbers run from 1 to each shell's point count.
            int nShell = StructuralModelAnalysisBridge.GetShellCount();
            for (int i = 1; i <= nShell; i++)
            {
                int numPts = StructuralModelAnalysisBridge.GetShellPointNumbers(i);
                for (int k = 1; k <= numPts; k++)
                {
                    int jointIdx = StructuralModelAnalysisBridge.GetShellJointNo(i, k);
                    AppendShellConnection(jointIdx, i);
                }
            }

            SyncShellConnectionsToLegacyProjection();
        }

        /// <summary>
        /// Rebuilds both frame and shell connections.
        /// </summary>
        public static void RebuildJointConnectionsFromDomain()
        {
            // Frames are rebuilt before shells, and each call runs its own EnsureAligned.
            RebuildJointFrameConnections();
            RebuildJointShellConnections();
        }

        /// <summary>
        /// Clears all frame and shell connections of every joint.
        /// </summary>
        public static void ClearAllJointConnections()
        {
            // Only clears the lists; it does not call EnsureAligned or change legacy visibility.
            var joints = StructuralModelStore.Instance.Model.Joints;
            for (int j = 1; j <= joints.Count; j++)
            {
                joints[j].ConnectedFrameIndices.Clear();
                joints[j].ConnectedShellIndices.Clear();
            }
        }

        /// <summary>
        /// Used by the rebuild loop. Same duplicate check as RegisterFrameConnection, but without
        /// the visibility change.
        /// </summary>
        private static void AppendFrameConnection(int jointIndex, int frameIndex)
        {
            if (jointIndex <= 0 || frameIndex <= 0)
                return;
            if (StructuralModelStore.Instance.Model.Joints.TryGet(jointIndex, out StructuralJoint joint))
            {
                if (!joint.ConnectedFrameIndices.Contains(frameIndex))
                    joint.ConnectedFrameIndices.Add(frameIndex);
            }
        }

        /// <summary>
        /// The shell counterpart of AppendFrameConnection. It adds an index only once and leaves
        /// visibility alone.
        /// </summary>
        private static void AppendShellConnection(int jointIndex, int shellIndex)
        {
            if (jointIndex <= 0 || shellIndex <= 0)
                return;
            if (StructuralModelStore.Instance.Model.Joints.TryGet(jointIndex, out StructuralJoint joint))
            {
                if (!joint.ConnectedShellIndices.Contains(shellIndex))
                    joint.ConnectedShellIndices.Add(shellIndex);
            }
        }

        private static void SyncFrameConnectionsToLegacyProjection()
        {
        }

        private static void SyncShellConnectionsToLegacyProjection()
        {
        }

        /// <summary>
        /// Removes joints that have no frame or shell connections.
        /// Delegates to <see cref="LegacyJointCompaction.RemoveUnconnectedJoints"/>.
        /// </summary>
        public static void RemoveUnconnectedJoints()
        {
            LegacyJointCompaction.RemoveUnconnectedJoints();
        }

        /// <summary>
        /// Copies temperature loads per pattern, dropping null entries.
        /// </summary>
        private static List<StructuralFrameTemperatureLoad> CloneTemperatureLoads(List<StructuralFrameTemperatureLoad> src)
        {
            if (src == null) return null;
            var dst = new List<StructuralFrameTemperatureLoad>(src.Count);
            for (int i = 0; i < src.Count; i++)
            {
                StructuralFrameTemperatureLoad load = src[i];
                if (load == null) continue;
                dst.Add(new StructuralFrameTemperatureLoad
                {
                    PatternIndex = load.PatternIndex,
                    UniformTemperatureChange = load.UniformTemperatureChange,
                    IncludeJointTemperatures = load.IncludeJointTemperatures
                });
            }

            return dst;
        }
    }
}
