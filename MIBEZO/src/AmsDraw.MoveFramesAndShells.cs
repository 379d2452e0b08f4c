/*
 * Moves frame and shell members of the structural model by pointing their end or corner joints at
 * new coordinates, and also rebuilds and checks the cached surface frames. Each mover scans every
 * joint for one lying within 0.001 of the target point on each axis. If none is found, it creates
 * a new joint that copies restraints and forces from the member's current joint. Frame moves then
 * reset the frame's length and type code and call FinalizeFrameEndpointChange. Shell moves
 * recalculate shell properties once per shell. Frame, joint, shell and point indices all run from
 * 1 to their counts.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        public static void MakeAllSurfaceFrames()
        {
            // The counter is reset so that the MakeSurfaceFrames calls for frames 1 through the
            // frame count rebuild it from zero, instead of adding to a stale count.
            SurfaceFrame.Number = 0;
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                MakeSurfaceFrames(i);
        }

        /// <summary>
        /// Returns true when the model has no frames, because there is nothing to cover. Returns
        /// false when the counter is zero or negative. Otherwise it compares the counter with the
        /// stored face count, so 5 faces with a counter of 5 gives true.
        /// </summary>
        public static bool SurfaceFrameCacheCoversAllFrames()
        {
            int frameCount = StructuralModelAnalysisBridge.GetFrameCount();
            if (frameCount <= 0)
                return true;
            if (SurfaceFrame.Number <= 0)
                return false;
            return StructuralModelStore.Instance.Model.SurfaceFrameFaces.Count == SurfaceFrame.Number;
        }

        /// <summary>
        /// Points frame i at the two given endpoints. A failed joint creation returns before the
        /// length and type are set, and the first endpoint may already have been reassigned by
        /// then.
        /// </summary>
        public static void MoveFrame(int i, double X1, double Y1, double Z1, double X2, double Y2, double Z2)
        {
            Form frmMain = MainForm.TryGetMainForm();
            int qm = 0, qm1 = 0;

            // The scan does not stop at the first match, so when several joints fall within
            // tolerance the highest-numbered one is kept.
            for (int j = 1; j <= StructuralModelAnalysisBridge.GetJointCount(); j++)
            {
                double xi = StructuralModelAnalysisBridge.GetX(j);
                double yi = StructuralModelAnalysisBridge.GetY(j);
                double zi = StructuralModelAnalysisBridge.GetZ(j);

                // The tolerance is a box of ±0.001 on each axis, not a distance, so a joint offset
                // by 0.0009 on all three axes still matches.
                if (Math.Abs(xi - X1) <= 0.001 && Math.Abs(yi - Y1) <= 0.001 && Math.Abs(zi - Z1) <= 0.001)
                {
                    StructuralModelAnalysisBridge.SetFrameFirstJoint(i, j);
                    qm = 1;
                }

                if (Math.Abs(xi - X2) <= 0.001 && Math.Abs(yi - Y2) <= 0.001 && Math.Abs(zi - Z2) <= 0.001)
                {
                    StructuralModelAnalysisBridge.SetFrameSecondJoint(i, j);
                    qm1 = 1;
                }
            }

            if (qm == 0)
            {
                // No match reassigned the first joint, so this is still the frame's original
                // joint, and the new joint copies its restraints and forces.
                int srcFirst = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int created;
                if (!StructuralModelMutationService.TryCreateJointCopyingRestraintsAndForces(X1, Y1, Z1, srcFirst, out created))
                    return;
                StructuralModelAnalysisBridge.SetFrameFirstJoint(i, created);
            }

            if (qm1 == 0)
            {
                int srcSecond = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                int created;
                if (!StructuralModelMutationService.TryCreateJointCopyingRestraintsAndForces(X2, Y2, Z2, srcSecond, out created))
                    return;
                StructuralModelAnalysisBridge.SetFrameSecondJoint(i, created);
            }

            // The length comes from the requested coordinates, not from the matched joints, which
            // can differ from them by up to 0.001 per axis.
            StructuralModelAnalysisBridge.SetFrameLength(i, Length3D(X1, Y1, Z1, X2, Y2, Z2));

            // Example: (0,0,3)–(4,0,3) gives type 1 because the heights match, (2,2,0)–(2,2,5)
            // gives 2 because X and Y match, and anything else gives 3. The height test is checked
            // first, so a frame of zero length is also type 1.
            if (Math.Abs(Z1 - Z2) < 0.001)
            {
                StructuralModelAnalysisBridge.SetFrameLegacyType(i, 1);
            }
            else if (Math.Abs(X1 - X2) <= 0.001 && Math.Abs(Y1 - Y2) <= 0.001)
            {
                StructuralModelAnalysisBridge.SetFrameLegacyType(i, 2);
            }
            else
            {
                StructuralModelAnalysisBridge.SetFrameLegacyType(i, 3);
            }

            // This runs only after the joints, length and type are all set for the frame.
            FinalizeFrameEndpointChange(i);
        }

        /// <summary>
        /// Shifts every frame whose selected flag is 1 by the offset. It returns 1 if any frame was
        /// selected, even when joint creation failed for that frame, and 0 otherwise.
        /// </summary>
        public static int MoveFrames(double dX, double dY, double dZ)
        {
            int frameMove = 0;
            Form frmMain = MainForm.TryGetMainForm();
            for (int frameIndex = 1; frameIndex <= StructuralModelAnalysisBridge.GetFrameCount(); frameIndex++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(frameIndex) == 1)
                {
                    frameMove = 1;

                    int firstJoint = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
                    int secondJoint = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);

                    // The targets are read from the joints' current positions before any
                    // reassignment. Joint coordinates themselves are never changed, so a joint
                    // shared by two selected frames is moved once by the first frame, and the
                    // second frame's scan finds the joint the first one created.
                    double xStart = StructuralModelAnalysisBridge.GetX(firstJoint) + dX;
                    double yStart = StructuralModelAnalysisBridge.GetY(firstJoint) + dY;
                    double zStart = StructuralModelAnalysisBridge.GetZ(firstJoint) + dZ;
                    double xEnd = StructuralModelAnalysisBridge.GetX(secondJoint) + dX;
                    double yEnd = StructuralModelAnalysisBridge.GetY(secondJoint) + dY;
                    double zEnd = StructuralModelAnalysisBridge.GetZ(secondJoint) + dZ;

                    int found1 = 0, found2 = 0;
                    for (int j = 1; j <= StructuralModelAnalysisBridge.GetJointCount(); j++)
                    {
                        double xi = StructuralModelAnalysisBridge.GetX(j);
                        double yi = StructuralModelAnalysisBridge.GetY(j);
                        double zi = StructuralModelAnalysisBridge.GetZ(j);

                        if (Math.Abs(xi - xStart) <= 0.001 && Math.Abs(yi - yStart) <= 0.001 && Math.Abs(zi - zStart) <= 0.001)
                        {
                            StructuralModelAnalysisBridge.SetFrameFirstJoint(frameIndex, j);
                            found1 = 1;
                        }

                        if (Math.Abs(xi - xEnd) <= 0.001 && Math.Abs(yi - yEnd) <= 0.001 && Math.Abs(zi - zEnd) <= 0.001)
                        {
                            StructuralModelAnalysisBridge.SetFrameSecondJoint(frameIndex, j);
                            found2 = 1;
                        }
                    }

                    if (found1 == 0)
                    {
                        int srcFirst = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
                        int created;
                        // continue skips the length, type and finalize steps for this frame only,
                        // and any first-joint reassignment made above stays in place.
                        if (!StructuralModelMutationService.TryCreateJointCopyingRestraintsAndForces(xStart, yStart, zStart, srcFirst, out created))
                            continue;
                        StructuralModelAnalysisBridge.SetFrameFirstJoint(frameIndex, created);
                    }

                    if (found2 == 0)
                    {
                        int srcSecond = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
                        int created;
                        if (!StructuralModelMutationService.TryCreateJointCopyingRestraintsAndForces(xEnd, yEnd, zEnd, srcSecond, out created))
                            continue;
                        StructuralModelAnalysisBridge.SetFrameSecondJoint(frameIndex, created);
                    }

                    StructuralModelAnalysisBridge.SetFrameLength(frameIndex, Length3D(xStart, yStart, zStart, xEnd, yEnd, zEnd));

                    if (Math.Abs(zStart - zEnd) < 0.001)
                    {
                        StructuralModelAnalysisBridge.SetFrameLegacyType(frameIndex, 1);
                    }
                    else if (Math.Abs(xStart - xEnd) <= 0.001 && Math.Abs(yStart - yEnd) <= 0.001)
                    {
                        StructuralModelAnalysisBridge.SetFrameLegacyType(frameIndex, 2);
                    }
                    else
                    {
                        StructuralModelAnalysisBridge.SetFrameLegacyType(frameIndex, 3);
                    }

                    FinalizeFrameEndpointChange(frameIndex);
                }
            }
            return frameMove;
        }

        /// <summary>
        /// Shifts every shell whose selected flag is 1 by the offset, one corner point at a time.
        /// It returns 1 if any shell was selected, otherwise 0.
        /// </summary>
        public static int Moveshells(double dX, double dY, double dZ)
        {
            int shellMove = 0;
            Form frmMain = MainForm.TryGetMainForm();

            for (int shellIdx = 1; shellIdx <= StructuralModelAnalysisBridge.GetShellCount(); shellIdx++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(shellIdx) == 1)
                {
                    shellMove = 1;

                    for (int pointIdx = 1; pointIdx <= StructuralModelAnalysisBridge.GetShellPointNumbers(shellIdx); pointIdx++)
                    {
                        // The corner's current joint gives both the base position and the source
                        // whose restraints and forces a newly created joint copies.
                        int currentJoint = StructuralModelAnalysisBridge.GetShellJointNo(shellIdx, pointIdx);

                        double x = StructuralModelAnalysisBridge.GetX(currentJoint) + dX;
                        double y = StructuralModelAnalysisBridge.GetY(currentJoint) + dY;
                        double z = StructuralModelAnalysisBridge.GetZ(currentJoint) + dZ;

                        int jointFound = 0;
                        for (int j = 1; j <= StructuralModelAnalysisBridge.GetJointCount(); j++)
                        {
                            double xi = StructuralModelAnalysisBridge.GetX(j);
                            double yi = StructuralModelAnalysisBridge.GetY(j);
                            double zi = StructuralModelAnalysisBridge.GetZ(j);

                            if (Math.Abs(xi - x) <= 0.001 && Math.Abs(yi - y) <= 0.001 && Math.Abs(zi - z) <= 0.001)
                            {
                                // As with frames, when several joints fall within tolerance the
                                // last one matched is kept.
                                StructuralModelAnalysisBridge.SetShellJointNo(shellIdx, pointIdx, j);
                                jointFound = 1;
                            }
                        }

                        if (jointFound == 0)
                        {
                            int created;
                            // A failed creation leaves only this corner on its old joint, and the
                            // shell's other corners are still moved.
                            if (!StructuralModelMutationService.TryCreateJointCopyingRestraintsAndForces(x, y, z, currentJoint, out created))
                                continue;
                            StructuralModelAnalysisBridge.SetShellJointNo(shellIdx, pointIdx, created);
                        }
                    }

                    // Properties are recalculated once per shell, after all of its corners have
                    // been reassigned, even if some corners failed to move.
                    CalculatePropertiesShell(shellIdx);
                }
            }
            return shellMove;
        }
    }
}
