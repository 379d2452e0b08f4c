/*
 * Sets up storage for shells and tests whether a frame element lies near a shell in plan.
 * ArrangeDivideShells returns at once when the bridge reports no shells. Otherwise it resets
 * ShellNumber, allocates fixed-size per-shell arrays, then calls DivideShellsByBeams,
 * DivideSlabsForLoads and SaveTransLoads in that order. DivBeamNearSlab checks whether a frame
 * element's XY extent overlaps the shell's bounding box. It caches that box in the divMin/divMax
 * fields, keyed by divBBoxShell, so repeated calls for the same shell reuse it.
 */
using System;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    internal partial class AnalysisModel
    {
        private void ArrangeDivideShells()
        {
            if (StructuralModelAnalysisBridge.GetShellCount() == 0)
            {
                return;
            }
            // Each per-shell array has 10000 rows. Per-shell lists (joints, loads, mesh lines)
            // hold 100 entries, axis arrays 4 and envelope arrays 5, so a larger index throws
            // IndexOutOfRangeException.
            int shellCapacity = 10000;
            // The count restarts at zero on every call, and each array below is replaced by a
            // fresh zeroed one.
            this.ShellNumber = 0;
            this.ShellPointNumbers = new int[shellCapacity];
            this.ShellJointNo = new int[shellCapacity, 100];
            this.ShellType = new int[shellCapacity];
            this.ShellSection = new int[shellCapacity];
            this.ShellLoadNumber = new int[shellCapacity];
            this.ShellRotateAngel = new double[shellCapacity];
            this.ShellLoadType = new int[shellCapacity, 100];
            this.ShellLoadUniform = new double[shellCapacity, 100];
            this.ShellLoadA = new double[shellCapacity, 100];
            this.ShellLoadB = new double[shellCapacity, 100];
            this.ShellLoadC = new double[shellCapacity, 100];
            this.ShellLoadD = new double[shellCapacity, 100];
            this.ShellLoadRestriction = new int[shellCapacity, 100];
            this.ShellLoadDirection = new int[shellCapacity, 100];
            this.ShellLoadPattern = new int[shellCapacity, 100];
            this.ShellAxisX1 = new double[shellCapacity, 4];
            this.ShellAxisX2 = new double[shellCapacity, 4];
            this.ShellAxisY1 = new double[shellCapacity, 4];
            this.ShellAxisY2 = new double[shellCapacity, 4];
            this.ShellAxisZ1 = new double[shellCapacity, 4];
            this.ShellAxisZ2 = new double[shellCapacity, 4];
            this.ShellCenterX = new double[shellCapacity];
            this.ShellCenterY = new double[shellCapacity];
            this.ShellCenterZ = new double[shellCapacity];
            this.ShellAria = new double[shellCapacity];
            this.ShellPerimeter = new double[shellCapacity];
            this.ShellEnvelpoX = new double[shellCapacity, 5];
            this.ShellEnvelpoY = new double[shellCapacity, 5];
            this.ShellEnvelpoZ = new double[shellCapacity, 5];
            this.ShellMeshType = new int[shellCapacity];
            this.ShellMeshDictance = new double[shellCapacity];
            this.ShellMeshEdgeRestraint = new int[shellCapacity];
            this.ShellNumberOfMeshLinesX = new int[shellCapacity];
            this.ShellNumberOfMeshLinesY = new int[shellCapacity];
            this.ShellMeshLineXx1 = new double[shellCapacity, 100];
            this.ShellMeshLineXy1 = new double[shellCapacity, 100];
            this.ShellMeshLineXz1 = new double[shellCapacity, 100];
            this.ShellMeshLineXx2 = new double[shellCapacity, 100];
            this.ShellMeshLineXy2 = new double[shellCapacity, 100];
            this.ShellMeshLineXz2 = new double[shellCapacity, 100];
            this.ShellMeshLineYx1 = new double[shellCapacity, 100];
            this.ShellMeshLineYy1 = new double[shellCapacity, 100];
            this.ShellMeshLineYz1 = new double[shellCapacity, 100];
            this.ShellMeshLineYx2 = new double[shellCapacity, 100];
            this.ShellMeshLineYy2 = new double[shellCapacity, 100];
            this.ShellMeshLineYz2 = new double[shellCapacity, 100];
            this.ShellModifiersF11 = new double[shellCapacity];
            this.ShellModifiersF22 = new double[shellCapacity];
            this.ShellModifiersF12 = new double[shellCapacity];
            this.ShellModifiersM11 = new double[shellCapacity];
            this.ShellModifiersM22 = new double[shellCapacity];
            this.ShellModifiersM12 = new double[shellCapacity];
            this.ShellModifiersV13 = new double[shellCapacity];
            this.ShellModifiersV23 = new double[shellCapacity];
            this.ShellModifiersMass = new double[shellCapacity];
            this.ShellModifiersWeight = new double[shellCapacity];
            // These three calls run only after every array above has been allocated.
            this.DivideShellsByBeams();
            this.DivideSlabsForLoads();
            this.SaveTransLoads();
        }

        /// <summary>
        /// Returns true when the frame element's plan extent overlaps the shell's XY bounding box
        /// widened by 0.01 on each side; Z is ignored. Any exception also returns true, so a failed
        /// check counts as near.
        /// </summary>
        private bool DivBeamNearSlab(int ioh, int frameEl)
        {
            bool bDivBeamNearSlab;
            try
            {
                // The box is rebuilt only when ioh differs from the last shell measured, so
                // consecutive calls for one shell against many frames reuse it.
                if (this.divBBoxShell != ioh)
                {
                    // Starting from the extreme opposite values makes the first Min/Max call take
                    // the first coordinate as-is.
                    checked { this.divMinY = double.MaxValue; }
                    checked { this.divMinX = double.MaxValue; }
                    checked { this.divMaxY = double.MinValue; }
                    checked { this.divMaxX = double.MinValue; }
                    // Envelope points 1 to 4 are read through the bridge.
                    for (int cnt = 1; cnt <= 4; ++cnt)
                    {
                        double vX = StructuralModelAnalysisBridge.GetShellEnvelpoX(ioh, cnt);
                        double vY = StructuralModelAnalysisBridge.GetShellEnvelpoY(ioh, cnt);
                        this.divMinX = System.Math.Min(this.divMinX, vX);
                        this.divMaxX = System.Math.Max(this.divMaxX, vX);
                        this.divMinY = System.Math.Min(this.divMinY, vY);
                        this.divMaxY = System.Math.Max(this.divMaxY, vY);
                    }
                    // Shell joints are merged into the same box, so it covers both the envelope
                    // and the actual joint coordinates.
                    int pointCount = StructuralModelAnalysisBridge.GetShellPointNumbers(ioh);
                    for (int cn = 1; cn <= pointCount; ++cn)
                    {
                        int iv = StructuralModelAnalysisBridge.GetShellJointNo(ioh, cn);
                        this.divMinX = System.Math.Min(this.divMinX, this.JointXReal[iv]);
                        this.divMaxX = System.Math.Max(this.divMaxX, this.JointXReal[iv]);
                        this.divMinY = System.Math.Min(this.divMinY, this.JointYReal[iv]);
                        this.divMaxY = System.Math.Max(this.divMaxY, this.JointYReal[iv]);
                    }
                    // Recorded only after the whole box is built, so an exception partway through
                    // leaves the cache pointing at the previous shell.
                    this.divBBoxShell = ioh;
                }
                double JointX1 = this.JointXReal[this.FrameElement[frameEl].FirstJoint];
                double JointY1 = this.JointYReal[this.FrameElement[frameEl].FirstJoint];
                double JointX2 = this.JointXReal[this.FrameElement[frameEl].SecondJoint];
                double JointY2 = this.JointYReal[this.FrameElement[frameEl].SecondJoint];
                // Standard interval-overlap test on each axis. Example: box X 0 to 5 and a beam
                // spanning X 5.005 to 8 gives min 5.005 ≤ 5.01, so it overlaps; a beam starting at
                // 5.02 does not. Because the box is axis-aligned, a beam near a corner outside a
                // non-rectangular slab can still pass.
                if (System.Math.Max(JointX1, JointX2) >= this.divMinX - 0.01 && System.Math.Min(JointX1, JointX2) <= this.divMaxX + 0.01 && System.Math.Max(JointY1, JointY2) >= this.divMinY - 0.01 && System.Math.Min(JointY1, JointY2) <= this.divMaxY + 0.01)
                {
                    return true;
                }
                bDivBeamNearSlab = false;
            }
            catch (Exception)
            {
                // Errors such as an invalid joint or frame index land here.
                bDivBeamNearSlab = true;
            }
            return bDivBeamNearSlab;
        }
    }
}
