/*
 * Builds one area shell from the 1-based polygon in Myglobals.PointXTemp/PointYTemp/PointZTemp,
 * whose count is in PointNumbersTemp. The shell is either drawn fresh or copied from AnyShell. The
 * path is a duplicate check against existing shells, then TryBeginShell, an in-place cleanup of
 * the polygon, default settings, and a find-or-create joint for each corner that also settles the
 * shell kind from Z. After that come the section choice, copying from the source shell, a
 * corner-order fix, meshing and, last, CommitShell. Every early exit after TryBeginShell calls
 * AbortShell first, and the cleaned polygon is left in the Myglobals arrays.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ETABSv1;
using MIBEZO.Core.Model;

namespace MIBEZO;

public partial class AmsDraw
{
    /// <summary>
    /// AnyShell is the source shell index, or 0 for a fresh draw. hala == 1 turns on the Z-aware
    /// duplicate check, the source type and section override, and the copying of joint assignments.
    /// AnyType == 4 forces the footing kind, AnyType == 2 skips the corner-order fix, and AnyType
    /// is also passed to InitializeNewShellJoint. ShellRotateAngel is stored as given.
    /// </summary>
    public static void addshells(int AnyType, int AnyShell, int hala, double ShellRotateAngel)
    {
        // The duplicate check runs for a fresh draw, and for a copy only when hala == 1. A plain
        // copy from a source with hala != 0 skips it and always adds a new area.
        // A closing point that repeats the first is left out of the duplicate compare.
        int checkCount = Myglobals.PointNumbersTemp;
        // Each axis uses a 0.01 tolerance, and the test needs at least two points. For example,
        // the square (0,0,0),(5,0,0),(5,5,0),(0,5,0),(0,0,0) has checkCount 5, which drops to 4,
        // so it can match a stored four-corner shell.
        if (checkCount > 1 && Math.Abs(Myglobals.PointXTemp[checkCount] - Myglobals.PointXTemp[1]) <= 0.01 && Math.Abs(Myglobals.PointYTemp[checkCount] - Myglobals.PointYTemp[1]) <= 0.01 && Math.Abs(Myglobals.PointZTemp[checkCount] - Myglobals.PointZTemp[1]) <= 0.01)
            checkCount--;
        if (AnyShell == 0 || hala == 1) {
            // Candidates are scanned from index 1, and only shells with exactly checkCount corners
            // go on to the coordinate compare.
            for (int shellIndex = 1; shellIndex <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCount(); shellIndex++) {
                if (checkCount == MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex)) {
                    // For copies, this is a fast reject by mean elevation. The mean of the new
                    // points is set against the mean Z of the candidate's joints that resolve to a
                    // number above 0. For example, new points all at Z 3.0 against a candidate at
                    // Z 0.0 give a gap of 3.0, which is over 0.01, so that candidate is skipped.
                    // If no joint resolves, the Z test is passed over and the point compare
                    // decides.
                    if (hala == 1 && checkCount > 0) {
                        double sumPointZ = 0;
                        double sumShellJointZ = 0;
                        int resolvedJointCount = 0;
                        for (int pointIndex = 1; pointIndex <= checkCount; pointIndex++) {
                            sumPointZ += Myglobals.PointZTemp[pointIndex];
                            int shellJointNumber = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, pointIndex);
                            if (shellJointNumber > 0) {
                                sumShellJointZ += MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(shellJointNumber);
                                resolvedJointCount++;
                            }
                        }
                        if (resolvedJointCount > 0) {
                            sumPointZ /= checkCount;
                            sumShellJointZ /= resolvedJointCount;
                            if (Math.Abs(sumPointZ - sumShellJointZ) > 0.01) {
                                continue;
                            }
                        }
                    }
                    // Every new point counts once if some joint of the candidate lies within 0.01
                    // on all three axes. The break stops at the first such joint, so the order in
                    // which corners are listed does not matter.
                    int matchedPoints = 0;
                    for (int pointIndex = 1; pointIndex <= checkCount; pointIndex++) {
                        double pointX = Myglobals.PointXTemp[pointIndex];
                        double pointY = Myglobals.PointYTemp[pointIndex];
                        double pointZ = Myglobals.PointZTemp[pointIndex];
                        for (int shellPoint = 1; shellPoint <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(shellIndex); shellPoint++) {
                            int jointNumber = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(shellIndex, shellPoint);
                            if (jointNumber <= 0) {
                                continue;
                            }
                            // The non-short-circuit & evaluates all three axis comparisons before
                            // the result is tested.
                            if ((Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jointNumber) - pointX) <= 0.01) & (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jointNumber) - pointY) <= 0.01) & (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jointNumber) - pointZ) <= 0.01)) {
                                matchedPoints++;
                                break;
                            }
                        }
                    }

                    // When every point has a match, the area already exists and the method returns
                    // before any shell is begun, so nothing is created.
                    if (matchedPoints == checkCount) {
                        return;
                    }
                }
            }
        }

        // From here on, newShell is an open shell. Each return below calls AbortShell on it, and
        // only the last line commits it.
        if (!StructuralModelMutationService.TryBeginShell(out int newShell))
        {
            return;
        }
        // This uses the full raw count, including any closing point that repeats the first.
        // Repeats are removed by the compaction below rather than by checkCount.
        int pointCount = Myglobals.PointNumbersTemp;
        if (pointCount < 3)
        {
            StructuralModelMutationService.AbortShell(newShell);
            return;
        }
        // The snap distance is ShellCreateJointSnap when it is positive, otherwise 0.01. The same
        // value is recomputed as jointSnap for the joint search.
        double dedupeSnap = (ShellCreateJointSnap > 0) ? ShellCreateJointSnap : 1e-2;
        // This compacts the polygon in place. Each point is rounded to `rounding` decimals and
        // kept only if it lies farther than the snap from the last kept point. Writing to index
        // kept is harmless because kept never passes pointIndex. For example,
        // (0,0,0),(0.005,0,0),(5,0,0) with snap 0.01 drops the second point, since 0.005 ≤ 0.01,
        // and leaves kept = 2.
        int kept = 0;
        for (int pointIndex = 1; pointIndex <= pointCount; pointIndex++)
        {
            double px = Math.Round(Myglobals.PointXTemp[pointIndex], rounding);
            double py = Math.Round(Myglobals.PointYTemp[pointIndex], rounding);
            double pz = Math.Round(Myglobals.PointZTemp[pointIndex], rounding);
            if (kept >= 1)
            {
                // The compare is against the already rounded, already kept entry at index kept,
                // not against the raw previous input point.
                double ddx = Myglobals.PointXTemp[kept] - px;
                double ddy = Myglobals.PointYTemp[kept] - py;
                double ddz = Myglobals.PointZTemp[kept] - pz;
                if (ddx * ddx + ddy * ddy + ddz * ddz <= dedupeSnap * dedupeSnap)
                    continue;
            }
            kept++;
            Myglobals.PointXTemp[kept] = px;
            Myglobals.PointYTemp[kept] = py;
            Myglobals.PointZTemp[kept] = pz;
        }
        // The closing edge is tested in 3D, and a last point within the snap of the first is
        // dropped. A square entered as five points with the last equal to the first goes from kept
        // 5 to kept 4.
        if (kept >= 2)
        {
            double edgeDx = Myglobals.PointXTemp[1] - Myglobals.PointXTemp[kept];
            double edgeDy = Myglobals.PointYTemp[1] - Myglobals.PointYTemp[kept];
            double edgeDz = Myglobals.PointZTemp[1] - Myglobals.PointZTemp[kept];
            if (edgeDx * edgeDx + edgeDy * edgeDy + edgeDz * edgeDz <= dedupeSnap * dedupeSnap)
                kept--;
        }
        // Fewer than three distinct corners cannot form an area, so the begun shell is aborted.
        if (kept < 3)
        {
            StructuralModelMutationService.AbortShell(newShell);
            return;
        }
        pointCount = kept;
        // PointNumbersTemp is written back, so after a successful cleanup the global arrays
        // describe the cleaned polygon that callers see.
        Myglobals.PointNumbersTemp = pointCount;
        // These are the defaults for a fresh shell: hidden, unselected, no loads, and zero offsets
        // and ribs. Mesh fields are set to fixed starting values. When AnyShell != 0, the offsets,
        // ribs and mesh fields are overwritten further down by values copied from the source.
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellPointNumbers(newShell, pointCount);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellVisible(newShell, 0);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSelected(newShell, 0);
        MIBEZO.Core.Model.ShellStoreAccess.EnsureShell(newShell).Loads.Clear();
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellRotateAngle(newShell, ShellRotateAngel);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellDX(newShell, 0);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellDY(newShell, 0);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellDZ(newShell, 0);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellRibsD1(newShell, 0);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellRibsD2(newShell, 0);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshType(newShell, 0);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshEdgeRestraint(newShell, 0);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshAtBeams(newShell, 1);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshAtWallEdges(newShell, 1);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshAtGrids(newShell, 0);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellFurtherMesh(newShell, 0);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellFurtherMeshVal(newShell, 1000);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellAutoEdgeConstraints(newShell, 1);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshDistance(newShell, 1);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesX(newShell, 1);
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesY(newShell, 1);
        // The array is indexed by corner from 1. A 1 marks a corner whose joint was created here
        // rather than reused, and it gates the copying of joint assignments later.
        int[] newJointFlags = new int[pointCount + 1];
        // The kind starts as 1 and becomes 2 as soon as any two consecutive corners differ in Z by
        // more than 0.001. Only consecutive pairs in listing order are compared. Corners at Z
        // 0,0,3,3 give kind 2 at the pair of corners 2 and 3.
        int shellKind = 1;
        for (int pointIndex = 1; pointIndex <= pointCount; pointIndex++)
        {
            double rx = Math.Round(Myglobals.PointXTemp[pointIndex], rounding);
            double ry = Math.Round(Myglobals.PointYTemp[pointIndex], rounding);
            double rz = Math.Round(Myglobals.PointZTemp[pointIndex], rounding);

            int jointNumber = 0;
            bool found = false;
            // The search takes the first existing joint, by index, that lies within the snap in
            // plan (X,Y) and within 0.001 in Z.
            double jointSnap = ShellCreateJointSnap > 0 ? ShellCreateJointSnap : 1e-2;
            for (int jointIndex = 1; jointIndex <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount(); jointIndex++)
            {
                double ddx = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(jointIndex) - rx;
                double ddy = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(jointIndex) - ry;
                if (ddx * ddx + ddy * ddy > jointSnap * jointSnap)
                    continue;
                if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(jointIndex) - rz) > 0.001)
                    continue;
                found = true;
                jointNumber = jointIndex;
                break;
            }
            if (!found)
            {
                // If joint creation fails, the whole shell is aborted.
                if (!StructuralModelMutationService.TryCreateJoint(rx, ry, rz, out jointNumber, null))
                {
                    StructuralModelMutationService.AbortShell(newShell);
                    return;
                }
                newJointFlags[pointIndex] = 1;
                // The joint is set up with its rounded coordinates, the fixed flag arguments and
                // AnyType.
                InitializeNewShellJoint(jointNumber, rx, ry, rz,
                    1, 1, 1, 0, 0, 0, AnyType);
            }
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetVisible(jointNumber, 0);
            if (pointIndex < pointCount)
            {
                if (Math.Abs(Myglobals.PointZTemp[pointIndex] - Myglobals.PointZTemp[pointIndex + 1]) > 0.001)
                {
                    shellKind = 2;
                }
            }
            // Each corner slot gets its joint number, its selected-line flag is cleared, and the
            // joint is registered as connected to the new shell.
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellJointNo(newShell, pointIndex, jointNumber);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSelectedLine(newShell, pointIndex, 0);
            StructuralModelMutationService.RegisterShellConnection(jointNumber, newShell);
        }
        if (AnyType == 4)
        {
            shellKind = 4;
        }
        // The section comes from the palette that matches the kind: Slab for 1, Wall for 2,
        // Footing for 4.
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellType(newShell, shellKind);
        if (shellKind == 1)
        {
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(newShell, Slab.SelectedToDraw);
        }
        if (shellKind == 2)
        {
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(newShell, Wall.SelectedToDraw);
        }
        if (shellKind == 4)
        {
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(newShell, Footing.SelectedToDraw);
        }
        // For a hala copy, the source type wins in two ways. Flat source kinds 1 and 4 are imposed
        // as they are. A wall-like source kind 2 or 3 keeps the geometry's kind if that is 2 or 3,
        // and otherwise takes the source kind. For example, a source of kind 3 copied onto flat
        // ground gets type 3, while a source of kind 3 on sloped corners gets type 2. The section
        // is copied only when it is above 0; otherwise the palette section set above stays.
        if (AnyShell != 0 && hala == 1)
        {
            int sourceKind = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(AnyShell);
            int sourceSection = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellSection(AnyShell);
            if (sourceKind == 1 || sourceKind == 4)
            {
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellType(newShell, sourceKind);
                if (sourceSection > 0)
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(newShell, sourceSection);
            }
            else if (sourceKind == 2 || sourceKind == 3)
            {
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellType(newShell,
                    (shellKind == 2 || shellKind == 3) ? shellKind : sourceKind);
                if (sourceSection > 0)
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellSection(newShell, sourceSection);
            }
        }
        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellPointNumbers(newShell, pointCount);
        if (AnyShell != 0)
        {
            int sourceJoint = 0;
            int sourcePointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(AnyShell);
            // Joint assignments are copied only in hala mode, and only for the first min(new,
            // source) corners. This keeps the corner index valid for both shells.
            int copyLocalCap = (hala == 1)
                ? Math.Min(pointCount, sourcePointCount)
                : 0;
            for (int pointIndex = 1; pointIndex <= copyLocalCap; pointIndex++)
            {
                sourceJoint = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(AnyShell, pointIndex);
                // A source joint's assignments are copied only when that source joint is selected
                // and the matching new joint was freshly created here, so reused joints keep their
                // own assignments.
                if ((MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetSelected(sourceJoint) == 1) & (newJointFlags[pointIndex] == 1))
                {
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.CopyJointAssignments(sourceJoint, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(newShell, pointIndex));
                }
            }
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellDX(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellDX(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellDY(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellDY(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellDZ(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellDZ(AnyShell));
            // In hala mode, a new shell whose kind ends up flat (1 or 4) has the copied DZ reset
            // to 0.
            if (hala == 1)
            {
                int newKind = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(newShell);
                if (newKind == 1 || newKind == 4)
                    MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellDZ(newShell, 0);
            }
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellRibsD1(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellRibsD1(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellRibsD2(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellRibsD2(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshType(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshType(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshEdgeRestraint(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshEdgeRestraint(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshDistance(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshDistance(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesX(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesX(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellNumberOfMeshLinesY(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellNumberOfMeshLinesY(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshAtBeams(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshAtBeams(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshAtWallEdges(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshAtWallEdges(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellMeshAtGrids(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellMeshAtGrids(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellFurtherMesh(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellFurtherMesh(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellFurtherMeshVal(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellFurtherMeshVal(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellAutoEdgeConstraints(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellAutoEdgeConstraints(AnyShell));
            // Each source load is rebuilt field by field into a new StructuralShellLoad, so the
            // two shells hold separate load objects. If the source shell is not found, the copy
            // ends up with no loads.
            var destShell = MIBEZO.Core.Model.ShellStoreAccess.EnsureShell(newShell);
            destShell.Loads.Clear();
            if (MIBEZO.Core.Model.ShellStoreAccess.TryGetShell(AnyShell, out var sourceShell) && sourceShell != null)
            {
                foreach (var sourceLoad in sourceShell.Loads)
                {
                    destShell.Loads.Add(new MIBEZO.Classes.StructuralShellLoad
                    {
                        PatternIndex = sourceLoad.PatternIndex,
                        LoadType = sourceLoad.LoadType,
                        Direction = sourceLoad.Direction,
                        Uniform = sourceLoad.Uniform,
                        A = sourceLoad.A,
                        B = sourceLoad.B,
                        C = sourceLoad.C,
                        D = sourceLoad.D,
                        Restriction = sourceLoad.Restriction
                    });
                }
            }
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersF11(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersF11(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersF22(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersF22(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersF12(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersF12(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersM11(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersM11(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersM22(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersM22(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersM12(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersM12(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersV13(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersV13(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersV23(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersV23(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersMass(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersMass(AnyShell));
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersWeight(newShell, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellModifiersWeight(AnyShell));
        }
        else
        {
            // For a fresh draw, every stiffness, mass and weight modifier starts at 1.
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersF11(newShell, 1);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersF22(newShell, 1);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersF12(newShell, 1);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersM11(newShell, 1);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersM22(newShell, 1);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersM12(newShell, 1);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersV13(newShell, 1);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersV23(newShell, 1);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersMass(newShell, 1);
            MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellModifiersWeight(newShell, 1);
        }

        // This runs before the orientation check, which reads GetShellCenterX/Y for the new shell.
        CalculatePropertiesShell(newShell);
        // The orientation fix compares the plan angles of corners 1 and 2 around the shell center.
        // Atan2 gives values in (-π, π], and negative values are lifted into [0, 2π) with a flag
        // recording the wrap.
        if (AnyType != 2)
        {
            int firstWrapped = 0;
            double firstAngle = Math.Atan2(
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(newShell, 1)) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCenterY(newShell),
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(newShell, 1)) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCenterX(newShell));
            if (firstAngle < 0d)
            {
                firstAngle = firstAngle + (2 * Math.PI);
                firstWrapped = 1;
            }

            int secondWrapped = 0;
            double secondAngle = Math.Atan2(
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(newShell, 2)) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCenterY(newShell),
                MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(newShell, 2)) - MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellCenterX(newShell));
            if (secondAngle < 0d)
            {
                secondAngle = secondAngle + (2 * Math.PI);
                secondWrapped = 1;
            }

            // A step from above to below the +X axis (only the second angle wrapped, gap over π)
            // is clockwise as well.
            if (firstAngle > secondAngle || (firstWrapped == 0 && secondWrapped == 1 && secondAngle - firstAngle > Math.PI))
            {
                // If only the first angle wrapped, the step crosses the +X axis counterclockwise.
                // For example, corner 1 at -10° becomes 350° and corner 2 sits at 10°. Here first
                // > second, but the shell is not reversed.
                if (!((firstWrapped == 1) & (secondWrapped == 0)))
                {
                    // The order is reversed through a temporary array, because swapping in place
                    // would overwrite joints not yet read. For example, corners [a,b,c,d] become
                    // [d,c,b,a]. Only the joint numbers are reordered.
                    int shellPointCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(newShell);
                    int[] reverseIndexes = new int[shellPointCount + 1];
                    for (int pointIndex = 1; pointIndex <= shellPointCount; pointIndex++)
                    {
                        reverseIndexes[pointIndex] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(newShell, shellPointCount - pointIndex + 1);
                    }

                    for (int pointIndex = 1; pointIndex <= shellPointCount; pointIndex++)
                    {
                        MIBEZO.Core.Model.StructuralModelAnalysisBridge.SetShellJointNo(newShell, pointIndex,
                            reverseIndexes[pointIndex]);
                    }
                }
            }
        }

        // Meshing comes after the corner order is final. Mesh lines are computed before mesh
        // joints, and MakeAllSurfaceShells runs before the shell is committed as the last step.
        var mesher = new DROWcls();
        mesher.CalculateShellMeshLines(newShell, 1);
        mesher.CalculateMeshJoints(newShell);
        MakeAllSurfaceShells();
        StructuralModelMutationService.CommitShell(newShell);
    }
}
