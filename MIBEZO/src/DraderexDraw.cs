/*
 * Moves the selected joints of the structural model by an offset and keeps the frames and shells
 * that use them consistent. It also holds small helpers for editing frame endpoints and setting up
 * new joints. MoveNodes walks joints by 1-based index through StructuralModelAnalysisBridge. Each
 * selected joint is either relocated or, when its new position lands on another joint, merged into
 * that joint by repointing frame ends and shell corners. Once anything changes, it commits the
 * selected joints, recomputes length, orientation class and local axis of every frame, and
 * refreshes every shell, committing each. The other helpers wrap joint creation, coordinate
 * assignment and restraint setup, and FinalizeFrameEndpointChange recomputes a frame after its
 * endpoints change.
 */
using System;
using System.Windows.Forms;
using LibTessDotNet;
using Newtonsoft.Json;
using System.Xml.Serialization;
using CsvHelper; 


namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Returns 1 if at least one selected joint was relocated or merged, otherwise 0. A joint
        /// that is held back because moving it would collapse a frame onto an unselected joint does
        /// not count. Joint, frame and shell counts are re-read on every loop test rather than
        /// cached.
        /// </summary>
        public static int MoveNodes(double dX, double dY, double dZ)
        {
            int moved = 0;
            Form form = MainForm.TryGetMainForm();
            int jnt = 1;
            // In a checked context, integer overflow on the index counters throws
            // OverflowException instead of wrapping.
            checked
            {
                while (jnt <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount())
                {
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSelected(jnt) == 1)
                    {
                        int targetJoint = 0;
                        bool skipJoint = false;
                        double x = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jnt) + dX;
                        double y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jnt) + dY;
                        double z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jnt) + dZ;
                        // Snaps each coordinate to 3 decimals when it differs from that value only
                        // beyond the ninth decimal, which clears floating noise from the addition.
                        // For example, 1.2000000001 becomes 1.2, while 1.2501 stays as it is
                        // because its 9- and 3-decimal roundings differ.
                        if (Math.Round(x, 9) == Math.Round(x, 3))
                            x = Math.Round(x, 3);
                        if (Math.Round(y, 9) == Math.Round(y, 3))
                            y = Math.Round(y, 3);
                        if (Math.Round(z, 9) == Math.Round(z, 3))
                            z = Math.Round(z, 3);
                        // Searches for the first joint within 0.001 on every axis of the new
                        // position. Only that first match is examined, because the loop breaks
                        // after it whether or not it becomes a merge target.
                        int jnt2 = 1;
                        while (jnt2 <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount())
                        {
                            double x2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jnt2);
                            double y2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jnt2);
                            double z2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jnt2);
                            if (Math.Abs(x2 - x) <= 0.001 && Math.Abs(y2 - y) <= 0.001 && Math.Abs(z2 - z) <= 0.001)
                            {
                                bool linked = false;
                                int frm = 1;
                                // Looks for a frame that joins the candidate and the moving joint.
                                // If the candidate is unselected, moving would put both ends of
                                // that frame on one spot, so the joint is left in place. If the
                                // candidate is also selected, the pair is marked linked and no
                                // merge happens.
                                while (frm <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetBeamConnectionCount(jnt2))
                                {
                                    int frm2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetConnectedFrameIndex(jnt2, frm);
                                    // Because & binds tighter than ||, this is true when the frame
                                    // runs from jnt2 to jnt or from jnt to jnt2.
                                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(frm2) == jnt2 & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(frm2) == jnt || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(frm2) == jnt & MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(frm2) == jnt2)
                                    {
                                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSelected(jnt2) == 0)
                                        {
                                            skipJoint = true;
                                            break;
                                        }
                                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSelected(jnt2) == 1)
                                        {
                                            linked = true;
                                            break;
                                        }
                                    }
                                    frm++;
                                }
                                // A coincident joint becomes the merge target if it is unselected,
                                // since it stays where it is. A selected joint also qualifies if
                                // it has a lower index, because this pass has already reached it.
                                // A selected joint with a higher index has not been processed yet
                                // and is ignored.
                                if (!skipJoint && !linked && (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSelected(jnt2) == 0 || jnt2 < jnt))
                                    targetJoint = jnt2;
                                break;
                            }
                            jnt2++;
                        }
                        // A blocked joint is skipped without setting moved.
                        if (skipJoint)
                        {
                            jnt++;
                            continue;
                        }
                        if (targetJoint == 0)
                        {
                            // No coincident joint was found, so this is a plain relocation.
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetCoordinates(jnt, x, y, z);
                        }
                        else
                        {
                            // Merge: every frame end and shell corner that referenced the moving
                            // joint now references the target. The moving joint's own coordinates
                            // are left unchanged.
                            int frm3 = 1;
                            while (true)
                            {
                                int frameCursor = frm3;
                                int frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                                if (frameCursor > frameCount)
                                    break;
                                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(frm3) == jnt)
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameFirstJoint(frm3, targetJoint);
                                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(frm3) == jnt)
                                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(frm3, targetJoint);
                                frm3++;
                            }
                            int shl = 1;
                            while (true)
                            {
                                int shellCursor = shl;
                                int shellCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
                                if (shellCursor > shellCount)
                                    break;
                                int pt = 1;
                                while (true)
                                {
                                    int pointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shl);
                                    if (pt > pointCount)
                                        break;
                                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shl, pt) == jnt)
                                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellJointNo(shl, pt, targetJoint);
                                    pt++;
                                }
                                shl++;
                            }
                        }
                        moved = 1;
                    }
                    jnt++;
                }
                // Post-processing runs only when something changed. The two Form1Modules calls run
                // once, after all relocations and reassignments and before any commit below.
                if (moved == 1)
                {
                    Form1Modules.GetJointsConnectionsFrames();
                    Form1Modules.GetJointsConnectionsShells();
                    // Only selected joints are committed.
                    int jnt3 = 1;
                    while (true)
                    {
                        int jointCursor = jnt3;
                        int jointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
                        if (jointCursor > jointCount)
                            break;
                        if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSelected(jnt3) == 1)
                            MIBEZO.Core.Model.StructuralModelMutationService.CommitJoint(jnt3);
                        jnt3++;
                    }
                    // Every frame is recomputed, not only those touching moved joints. Frames for
                    // which TryGetFrame fails are skipped.
                    int frm4 = 1;
                    while (true)
                    {
                        int frameCursor2 = frm4;
                        int frameCount2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
                        if (frameCursor2 > frameCount2)
                            break;
                        MIBEZO.Classes.StructuralFrameElement structuralFrame;
                        if (!MIBEZO.Core.Model.StructuralModelAnalysisBridge.TryGetFrame(frm4, out structuralFrame))
                        {
                            frm4++;
                            continue;
                        }
                        int frameFirstJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(frm4);
                        int frameSecondJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(frm4);
                        double x3 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(frameFirstJoint);
                        double y3 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(frameFirstJoint);
                        double z3 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(frameFirstJoint);
                        double x4 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(frameSecondJoint);
                        double y4 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(frameSecondJoint);
                        double z4 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(frameSecondJoint);
                        double length = Length3D(x3, y3, z3, x4, y4, z4);
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameLength(frm4, length);
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameLength(frm4, length);
                        // Classifies the frame by endpoint geometry with a 0.001 tolerance: 1 when
                        // both ends share a z level, 2 when they differ in z but share x and y,
                        // and 3 otherwise. For example, ends (0,0,0) and (0,0,3) give 2, while
                        // (0,0,0) and (4,0,3) give 3.
                        if (Math.Abs(z3 - z4) < 0.001)
                        {
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameLegacyType(frm4, 1);
                            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameType(frm4, 1);
                        }
                        else
                        {
                            if (Math.Abs(x3 - x4) <= 0.001 && Math.Abs(y3 - y4) <= 0.001)
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameLegacyType(frm4, 2);
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameType(frm4, 2);
                            }
                            else
                            {
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameLegacyType(frm4, 3);
                                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameType(frm4, 3);
                            }
                        }
                        // The local axis is computed after the length and type have been set, then
                        // the frame is committed.
                        CalculateFrameLocalAxis(frm4, 0);
                        MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(frm4);
                        frm4++;
                    }
                    // Every shell has its type refreshed from geometry and its properties
                    // recalculated before it is committed.
                    int shl2 = 1;
                    while (true)
                    {
                        int shellCursor2 = shl2;
                        int shellCount2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount();
                        if (shellCursor2 > shellCount2)
                            break;
                        RefreshShellLegacyTypeFromGeometry(shl2);
                        CalculatePropertiesShell(shl2);
                        MIBEZO.Core.Model.StructuralModelMutationService.CommitShell(shl2);
                        shl2++;
                    }
                }
                return moved;
            }
        }

        /// <summary>
        /// Selection codes 0, 3 and 8 count as not selected. Any other value counts as selected.
        /// </summary>
        private static bool IsFrameSelectedForExtend(int frameIndex)
        {
            int frameSelected = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(frameIndex);
            switch (frameSelected)
            {
                case 0:
                case 3:
                case 8:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Recomputes the length from the current endpoint coordinates and the local axis, then
        /// commits the frame. Unlike MoveNodes, it leaves the frame type unchanged.
        /// </summary>
        private static void FinalizeFrameEndpointChange(int frameIndex)
        {
            int frameFirstJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int frameSecondJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
            double x = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(frameFirstJoint);
            double y = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(frameFirstJoint);
            double z = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(frameFirstJoint);
            double x2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(frameSecondJoint);
            double y2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(frameSecondJoint);
            double z2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(frameSecondJoint);
            double length = Length3D(x, y, z, x2, y2, z2);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameLength(frameIndex, length);
            CalculateFrameLocalAxis(frameIndex, 0);
            MIBEZO.Core.Model.StructuralModelMutationService.CommitFrame(frameIndex);
        }

        private static void AssignJointCoordinates(int jointIndex, double x, double y, double z)
        {
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetCoordinates(jointIndex, x, y, z);
        }

        /// <summary>
        /// Creates a joint at the given point, copying restraints and forces from sourceJoint
        /// through the mutation service. It passes back the service's success flag and new index
        /// unchanged.
        /// </summary>
        private static bool TryTrimCreateEndpointJoint(int sourceJoint, double x, double y, double z, out int newJointIndex)
        {
            return MIBEZO.Core.Model.StructuralModelMutationService.TryCreateJointCopyingRestraintsAndForces(x, y, z, sourceJoint, out newJointIndex);
        }

        /// <summary>
        /// Creates a joint copied from sourceJoint and attaches it as the frame's first end when
        /// endpointSelector is 1, or as the second end for any other value. If creation fails it
        /// returns false and leaves the frame untouched. Length and axis are not updated here;
        /// FinalizeFrameEndpointChange does that.
        /// </summary>
        private static bool TryAssignNewFrameEndpointJoint(int frameIndex, int endpointSelector, double x, double y, double z, int sourceJoint)
        {
            int num;
            if (!MIBEZO.Core.Model.StructuralModelMutationService.TryCreateJointCopyingRestraintsAndForces(x, y, z, sourceJoint, out num))
            {
                return false;
            }
            if (endpointSelector == 1)
            {
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameFirstJoint(frameIndex, num);
                return true;
            }
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetFrameSecondJoint(frameIndex, num);
            return true;
        }

        /// <summary>
        /// Sets up a new joint in order: coordinates first, loads cleared, story default restraints
        /// applied at z, and the creation notification last, once the joint's state is in place.
        /// </summary>
        private static void InitializeNewIntersectionJoint(int jointIndex, double x, double y, double z, int fixXDefault, int fixYDefault, int fixZDefault, int fixRxDefault, int fixRyDefault, int fixRzDefault)
        {
            AssignJointCoordinates(jointIndex, x, y, z);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.ClearAllJointLoads(jointIndex);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.ApplyStoryDefaultRestraints(jointIndex, z, fixXDefault, fixYDefault, fixZDefault, fixRxDefault, fixRyDefault, fixRzDefault);
            MIBEZO.Core.Model.StructuralModelMutationService.NotifyLegacyJointCreated(jointIndex);
        }

        private static void InitializeNewShellJoint(int jointIndex, double x, double y, double z, int fixXDefault, int fixYDefault, int fixZDefault, int fixRxDefault, int fixRyDefault, int fixRzDefault, int anyType)
        {
            AssignJointCoordinates(jointIndex, x, y, z);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.ClearAllJointLoads(jointIndex);
            // Default restraints apply only to joints within 0.001 of StoryLevel[0] that also have
            // anyType below 3; every other joint has its restraints cleared. With StoryLevel[0] =
            // 0 and anyType 1, z = 0.0005 gets the defaults while z = 3 is cleared.
            if (Math.Abs(z - Myglobals.StoryLevel[0]) <= 0.001 && anyType < 3)
            {
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.ApplyStoryDefaultRestraints(jointIndex, z, fixXDefault, fixYDefault, fixZDefault, fixRxDefault, fixRyDefault, fixRzDefault);
            }
            else
            {
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.ClearJointRestraints(jointIndex);
            }
            MIBEZO.Core.Model.StructuralModelMutationService.NotifyLegacyJointCreated(jointIndex);
        }
    }
}
