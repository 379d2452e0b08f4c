/*
 * Copies analysis assignments (end offsets, rigid-zone factor, mesh and station settings,
 * stiffness modifiers, end releases and end deltas) from one frame to another through the static
 * StructuralModelAnalysisBridge, where every frame is addressed by an integer index and all state
 * lives. The copy helpers move values one field at a time and can mirror a frame end for end, so
 * that I-end data lands on the J end. For a run of consecutive frames made from one source frame,
 * ComputeDivideBeamReleaseFlags reads the source's offsets and rigid-zone factor and returns flags
 * and lengths. Those outputs are exactly the inputs ApplyRigidZoneSplitReleases takes. That method
 * clears the run, places the source's I-end and J-end releases on the outer or inner segments, and
 * commits every frame. StiffenRigidZoneSegmentModifiers scales the bending and shear modifiers of
 * one segment.
 */
using System.Drawing.Drawing2D;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Copies every non-release assignment of sourceFrame onto targetFrame, field by field and
        /// with no end swapping: end offsets, rigid-zone factor, self-weight option, meshing and
        /// station settings, and all eight stiffness and mass modifiers. Releases and end deltas
        /// are left alone; CopyFrameReleasesFromLegacy handles those.
        /// </summary>
        private static void CopyFrameAssignmentsFromLegacy(int targetFrame, int sourceFrame)
        {
            Core.Model.StructuralModelAnalysisBridge.SetFrameEndOffsetAlongLength(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetAlongLength(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameEndOffsetI(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetI(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameEndOffsetJ(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetJ(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameRigidzonefactor(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameSelfWeightOption(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameSelfWeightOption(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameAutoMesh(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameAutoMesh(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameMeshAtJoints(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameMeshAtJoints(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameMeshAtFrames(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameMeshAtFrames(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameMeshMinN(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameMeshMinN(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameMeshMinNValue(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameMeshMinNValue(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameMeshMaxL(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameMeshMaxL(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameMeshMaxLValue(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameMeshMaxLValue(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameStationsType(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameStationsType(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameMaxStationSpacingV(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameMaxStationSpacingV(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameMinNumberStationsV(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameMinNumberStationsV(sourceFrame));
            // All eight modifiers are copied as they stand. StiffenRigidZoneSegmentModifiers
            // multiplies four of them afterwards, so copying must happen before stiffening, or the
            // copy would overwrite the scaled values.
            Core.Model.StructuralModelAnalysisBridge.SetFrameModifiersArea(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersArea(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameModifiersShear2(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersShear2(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameModifiersShear3(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersShear3(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameModifiersTorsional(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersTorsional(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameModifiersI2(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersI2(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameModifiersI3(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersI3(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameModifiersMass(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersMass(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameModifiersWeight(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersWeight(sourceFrame));
        }

        private static void CopyFrameReleasesFromLegacy(int targetFrame, int sourceFrame, bool swapEnds)
        {
            if (!swapEnds)
            {
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseAxialI(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear2I(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear3I(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseTorsionI(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment22I(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment33I(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseAxialJ(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear2J(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear3J(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseTorsionJ(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment22J(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment33J(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaX1(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX1(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaY1(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY1(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaZ1(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaZ1(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaX2(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX2(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaY2(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY2(sourceFrame));
                Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaZ2(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaZ2(sourceFrame));
                return;
            }

            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseAxialI(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear2I(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear3I(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseTorsionI(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment22I(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment33I(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseAxialJ(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear2J(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear3J(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseTorsionJ(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment22J(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment33J(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaX1(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX2(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaY1(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY2(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaZ1(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaZ2(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaX2(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaX1(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaY2(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaY1(sourceFrame));
            Core.Model.StructuralModelAnalysisBridge.SetFrameDeltaZ2(targetFrame, Core.Model.StructuralModelAnalysisBridge.GetFrameDeltaZ1(sourceFrame));
        }

        private static bool FrameHasReleaseI(int frameIndex) =>
            Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI(frameIndex) != -1 ||
            Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(frameIndex) != -1 ||
            Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(frameIndex) != -1 ||
            Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(frameIndex) != -1 ||
            Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(frameIndex) != -1 ||
            Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(frameIndex) != -1;

        /// <summary>
        /// Same test as FrameHasReleaseI, applied to the six J-end components.
        /// </summary>
        private static bool FrameHasReleaseJ(int frameIndex) =>
            Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(frameIndex) != -1 ||
            Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(frameIndex) != -1 ||
            Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(frameIndex) != -1 ||
            Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(frameIndex) != -1 ||
            Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(frameIndex) != -1 ||
            Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(frameIndex) != -1;

        /// <summary>
        /// Writes -1 to all twelve release components, so FrameHasReleaseI and FrameHasReleaseJ
        /// both return false afterwards. End deltas, offsets and modifiers are not touched.
        /// </summary>
        private static void ResetFrameReleases(int frameIndex)
        {
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseAxialI(frameIndex, -1);
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear2I(frameIndex, -1);
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear3I(frameIndex, -1);
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseTorsionI(frameIndex, -1);
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment22I(frameIndex, -1);
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment33I(frameIndex, -1);
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseAxialJ(frameIndex, -1);
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear2J(frameIndex, -1);
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear3J(frameIndex, -1);
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseTorsionJ(frameIndex, -1);
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment22J(frameIndex, -1);
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment33J(frameIndex, -1);
        }

        private static void CopySourceReleaseIToTarget(int targetIndex, int sourceIndex, bool toJEnd)
        {
            if (!toJEnd)
            {
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseAxialI(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI(sourceIndex));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear2I(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(sourceIndex));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear3I(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(sourceIndex));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseTorsionI(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(sourceIndex));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment22I(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(sourceIndex));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment33I(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(sourceIndex));
                return;
            }

            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseAxialJ(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialI(sourceIndex));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear2J(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2I(sourceIndex));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear3J(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3I(sourceIndex));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseTorsionJ(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionI(sourceIndex));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment22J(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22I(sourceIndex));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment33J(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(sourceIndex));
        }

        private static void CopySourceReleaseJToTarget(int targetIndex, int sourceIndex, bool toIEnd)
        {
            if (!toIEnd)
            {
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseAxialJ(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(sourceIndex));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear2J(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(sourceIndex));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear3J(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(sourceIndex));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseTorsionJ(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(sourceIndex));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment22J(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(sourceIndex));
                Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment33J(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(sourceIndex));
                return;
            }

            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseAxialI(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseAxialJ(sourceIndex));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear2I(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear2J(sourceIndex));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseShear3I(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseShear3J(sourceIndex));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseTorsionI(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseTorsionJ(sourceIndex));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment22I(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment22J(sourceIndex));
            Core.Model.StructuralModelAnalysisBridge.SetFrameReleaseMoment33I(targetIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(sourceIndex));
        }

        private static void ComputeDivideBeamReleaseFlags(int sourceIndex, out int releaseI, out int releaseJ, out double theL10, out double theL20, out double theL1, out double theL2)
        {
            releaseI = 0;
            releaseJ = 0;

            var rigidZoneFactor = Core.Model.StructuralModelAnalysisBridge.GetFrameRigidzonefactor(sourceIndex);
            // Example: an offset of 300 gives theL10 = 0.3. With factor 0, theL1 = 0. With factor
            // 1, theL1 = 0.3.
            theL10 = Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetI(sourceIndex) / 1000.0;
            theL20 = Core.Model.StructuralModelAnalysisBridge.GetFrameEndOffsetJ(sourceIndex) / 1000.0;
            theL1 = theL10 * rigidZoneFactor;
            theL2 = theL20 * rigidZoneFactor;
            // Both branches run the same tests, so a factor of 0 and a factor such as 0.5 give the
            // same flags. Only a factor exactly equal to 1 skips them and leaves both flags 0,
            // whatever releases the frame has. The comparisons are exact floating-point equality.
            if (rigidZoneFactor == 0)
            {
                if (FrameHasReleaseI(sourceIndex))
                    releaseI = 1;
                if (FrameHasReleaseJ(sourceIndex))
                    releaseJ = 1;
            }
            else if (rigidZoneFactor != 1)
            {
                if (FrameHasReleaseI(sourceIndex))
                    releaseI = 1;
                if (FrameHasReleaseJ(sourceIndex))
                    releaseJ = 1;
            }
        }

        /// <summary>
        /// Places the source frame's end releases onto the consecutive frames firstFrameIndex
        /// through lastFrameIndex, which must satisfy first &lt;= last. The I-end releases go to
        /// the first segment (or the second) and the J-end releases go to the last segment (or the
        /// one before it). The choice follows the rigid length (theL1, theL2), the raw offset
        /// (theL10, theL20) and the flags from ComputeDivideBeamReleaseFlags. After the releases
        /// are placed, each frame in the range is committed.
        /// </summary>
        private static void ApplyRigidZoneSplitReleases(
            int firstFrameIndex,
            int lastFrameIndex,
            int sourceIndex,
            int releaseI,
            int releaseJ,
            double theL1,
            double theL2,
            double theL10,
            double theL20)
        {
            // Every frame in the range is cleared to -1 before any copy, so segments that receive
            // nothing end up unreleased. The source is read after this loop, so sourceIndex must
            // lie outside the range or its releases would already read as -1.
            for (int i = firstFrameIndex; i <= lastFrameIndex; i++)
                ResetFrameReleases(i);

            if (theL1 == 0)
            {
                if (theL10 == 0 || releaseI == 0)
                    CopySourceReleaseIToTarget(firstFrameIndex, sourceIndex, toJEnd: false);
                else
                    CopySourceReleaseIToTarget(firstFrameIndex, sourceIndex, toJEnd: true);
            }
            else
            {
                if (releaseI == 0)
                    CopySourceReleaseIToTarget(firstFrameIndex, sourceIndex, toJEnd: true);
                else if (firstFrameIndex + 1 <= lastFrameIndex)
                    CopySourceReleaseIToTarget(firstFrameIndex + 1, sourceIndex, toJEnd: true);
            }

            if (theL2 == 0)
            {
                if (theL20 == 0 || releaseJ == 0)
                    CopySourceReleaseJToTarget(lastFrameIndex, sourceIndex, toIEnd: false);
                else
                    CopySourceReleaseJToTarget(lastFrameIndex, sourceIndex, toIEnd: true);
            }
            else
            {
                if (releaseJ == 0)
                    CopySourceReleaseJToTarget(lastFrameIndex, sourceIndex, toIEnd: true);
                else if (lastFrameIndex - 1 >= firstFrameIndex)
                    CopySourceReleaseJToTarget(lastFrameIndex - 1, sourceIndex, toIEnd: true);
            }

            // Each frame is committed only after every release on the range has been written, so
            // each commit sees the final values.
            for (int i = firstFrameIndex; i <= lastFrameIndex; i++)
                Core.Model.StructuralModelMutationService.CommitFrame(i);
        }

        /// <summary>
        /// Multiplies the shear-area modifiers (Shear2, Shear3) and the bending modifiers (I2, I3)
        /// of one frame by 1e6. Area, torsion, mass and weight modifiers are left as they are. The
        /// scaling works on the current values, so a modifier of 1 becomes 1,000,000, and a second
        /// call would give 1e12. It should therefore run once per segment, after any
        /// CopyFrameAssignmentsFromLegacy call on that frame.
        /// </summary>
        private static void StiffenRigidZoneSegmentModifiers(int frameIndex)
        {
            Core.Model.StructuralModelAnalysisBridge.SetFrameModifiersShear2(frameIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersShear2(frameIndex) * 1e6);
            Core.Model.StructuralModelAnalysisBridge.SetFrameModifiersShear3(frameIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersShear3(frameIndex) * 1e6);
            Core.Model.StructuralModelAnalysisBridge.SetFrameModifiersI2(frameIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersI2(frameIndex) * 1e6);
            Core.Model.StructuralModelAnalysisBridge.SetFrameModifiersI3(frameIndex, Core.Model.StructuralModelAnalysisBridge.GetFrameModifiersI3(frameIndex) * 1e6);
        }
    }

}
