/*
 * Computes segment intersections in 2D and 3D for the drawing class, and decides whether each
 * analysis shell is meshed and how finely. The intersection routines return nothing. They write
 * INTERSECTION (1 or 0) and the point TheX0, TheY0, TheZ0 into instance fields, so a caller must
 * read these before the next call overwrites them. The forarias field chooses which endpoint
 * touches the 2D routine discards, and DistLoadArrowHeadHalfW is the 3D matching tolerance. The
 * static helpers read shell type, mesh type and section through StructuralModelAnalysisBridge, and
 * RebuildAllShellAnalysisMeshes drives a fresh mesh build over all shells.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;

using System;

namespace MIBEZO
{
    internal partial class DROWcls
    {
        /// <summary>
        /// Segment one runs from (X1,Y1) to (X2,Y2) and segment two from (X3,Y3) to (X4,Y4). There
        /// are three branches: vertical one against horizontal two, vertical one against sloped
        /// two, and every other case.
        /// </summary>
        private void TwoLinesIntersection2D(double X1, double Y1, double X2, double Y2, double X3, double Y3, double X4, double Y4)
        {
            // Stays 0 for parallel segments or a crossing outside either segment, yet the point is
            // still written out, as 0,0 when the branch computed none.
            int intersects = 0;
            double crossX = 0.0d;
            double crossY = 0.0d;
            // The only candidate here is (X1, Y3), and the four tests reject it early when X1 lies
            // outside segment two's X span or Y3 lies outside segment one's Y span.
            if (X2 == X1 & Y3 == Y4)
            {
                int rangesMiss = 0;
                if ((X1 < X3) & (X1 < X4))
                    rangesMiss = 1;
                if ((X1 > X3) & (X1 > X4))
                    rangesMiss = 1;
                if ((Y3 < Y1) & (Y3 < Y2))
                    rangesMiss = 1;
                if ((Y3 > Y1) & (Y3 > Y2))
                    rangesMiss = 1;
                if (rangesMiss != 1)
                {
                    crossX = X1;
                    crossY = Y3;
                    crossX = System.Math.Round(crossX, 3);
                    crossY = System.Math.Round(crossY, 3);
                    // The crossing is rounded to three decimals and some bounds are rounded too,
                    // so tiny floating-point differences at an end do not reject a crossing.
                    bool outside = ((crossX > X3) & (crossX > X4)) | ((crossX < X3) & (crossX < X4)) |
                        ((crossY > System.Math.Round(Y3, 3)) & (crossY > System.Math.Round(Y4, 3))) | ((crossY < System.Math.Round(Y3, 3)) & (crossY < System.Math.Round(Y4, 3))) |
                        ((crossX > System.Math.Round(X1, 3)) & (crossX > System.Math.Round(X2, 3))) | ((crossX < System.Math.Round(X1, 3)) & (crossX < System.Math.Round(X2, 3))) |
                        ((crossY > Y1) & (crossY > Y2)) | ((crossY < Y1) & (crossY < Y2));
                    if (!outside)
                        intersects = 1;
                }
            }
            else if (X2 == X1 & (!(Y3 == Y4)) & (!(X4 == X3)))
            {
                // Segment two is neither horizontal nor vertical, so Y is interpolated along it at
                // X1; e.g. (1,0)-(1,4) against (0,0)-(2,2) gives Y = (1/2)*2 + 0 = 1.
                crossX = X1;
                crossY = ((crossX - X3) / (X4 - X3)) * (Y4 - Y3) + Y3;
                int crossOutsideFirst = 0;
                if ((crossY < Y1) & (crossY < Y2))
                    crossOutsideFirst = 1;
                if ((crossY > Y1) & (crossY > Y2))
                    crossOutsideFirst = 1;

                if (crossOutsideFirst != 1)
                {
                    crossX = System.Math.Round(crossX, 3);
                    crossY = System.Math.Round(crossY, 3);
                    bool outside = ((crossX > X3) & (crossX > X4)) | ((crossX < X3) & (crossX < X4)) |
                        ((crossY > Y3) & (crossY > Y4)) | ((crossY < Y3) & (crossY < Y4)) |
                        ((crossX > System.Math.Round(X1, 3)) & (crossX > System.Math.Round(X2, 3))) | ((crossX < System.Math.Round(X1, 3)) & (crossX < System.Math.Round(X2, 3))) |
                        ((crossY > Y1) & (crossY > Y2)) | ((crossY < Y1) & (crossY < Y2));
                    if (!outside)
                        intersects = 1;
                }
            }
            else
            {
                // General case: the crossing X of the two infinite lines, multiplied out so that
                // only the denominator divides. Example: (0,0)-(2,2) and (0,2)-(2,0) give
                // numerator 8 and denominator 8, so X = 1 and then Y = 1.
                double xNumerator = ((Y3 - Y1) * (X4 - X3)) * (X2 - X1);
                xNumerator += (X1 * (Y2 - Y1)) * (X4 - X3);
                xNumerator -= (X3 * (Y4 - Y3)) * (X2 - X1);
                double denominator = (Y2 - Y1) * (X4 - X3);
                denominator -= (Y4 - Y3) * (X2 - X1);
                // A zero denominator means parallel lines, including two vertical segments where
                // both X differences are 0; nothing is computed and the result stays 0 at 0,0.
                if (!(denominator == 0.0d))
                {
                    crossX = xNumerator / denominator;
                    // Y uses segment one's slope. A vertical segment one never gets here: the
                    // earlier branches take it unless segment two is also vertical, and then the
                    // denominator is zero.
                    crossY = ((Y2 - Y1) / (X2 - X1) * (crossX - X1) + Y1);
                    crossX = System.Math.Round(crossX, 3);
                    crossY = System.Math.Round(crossY, 3);
                    bool outside = ((crossX > X3) & (crossX > X4)) | ((crossX < X3) & (crossX < X4)) |
                        ((crossY > Y3) & (crossY > Y4)) | ((crossY < Y3) & (crossY < Y4)) |
                        ((crossX > X1) & (crossX > X2)) | ((crossX < X1) & (crossX < X2)) |
                        ((crossY > Y1) & (crossY > Y2)) | ((crossY < Y1) & (crossY < Y2));
                    if (!outside)
                        intersects = 1;
                }
            }

            // forarias 1 discards a crossing within 0.008 in both X and Y of either end of segment
            // one, so segments that only touch at those ends are not reported.
            if (forarias == 1)
            {
                if ((System.Math.Abs(X1 - crossX) < 0.008d) & (System.Math.Abs(Y1 - crossY) < 0.008d))
                    intersects = 0;
                if ((System.Math.Abs(X2 - crossX) < 0.008d) & (System.Math.Abs(Y2 - crossY) < 0.008d))
                    intersects = 0;
            }

            // forarias 2 applies the same 0.008 test to all four endpoints, so only crossings away
            // from every end remain.
            if (forarias == 2)
            {
                if ((System.Math.Abs(X1 - crossX) < 0.008d) & (System.Math.Abs(Y1 - crossY) < 0.008d))
                    intersects = 0;
                if ((System.Math.Abs(X2 - crossX) < 0.008d) & (System.Math.Abs(Y2 - crossY) < 0.008d))
                    intersects = 0;
                if ((System.Math.Abs(X3 - crossX) < 0.008d) & (System.Math.Abs(Y3 - crossY) < 0.008d))
                    intersects = 0;
                if ((System.Math.Abs(X4 - crossX) < 0.008d) & (System.Math.Abs(Y4 - crossY) < 0.008d))
                    intersects = 0;
            }


            INTERSECTION = intersects;
            TheX0 = crossX;
            TheY0 = crossY;
        }

        /// <summary>
        /// Each point pair is a line with a parameter that is 0 at its first point and 1 at its
        /// second. The routine solves for the crossing in one coordinate-plane projection and then
        /// compares the leftover coordinate on both lines.
        /// </summary>
        private void TwoLinesIntersection3D(double X1, double Y1, double Z1, double X2, double Y2, double Z2, double X3, double Y3, double Z3, double X4, double Y4, double Z4)
        {
            double deltaX1 = X2 - X1;
            double deltaY1 = Y2 - Y1;
            double deltaZ1 = Z2 - Z1;
            double deltaX2 = X4 - X3;
            double deltaY2 = Y4 - Y3;
            double deltaZ2 = Z4 - Z3;
            var tFirst = 0.0d;
            var tSecond = 0.0d;
            var tNumerator = 0.0d;
            var projDeterminant = 0.0d;
            // If all three projections are parallel, firstLineCoord stays 100 and secondLineCoord stays 0. The test
            // below then fails unless the tolerance exceeds 100.
            double firstLineCoord = 100.0d;
            double secondLineCoord = 0.0d;
            // A zero component is nudged to 1E-07 so the later divisions by deltaX2 or deltaY2
            // never divide by zero; an axis-aligned line is treated as very slightly tilted.
            if (deltaX1 == 0.0d)
                deltaX1 = 1E-07d;
            if (deltaY1 == 0.0d)
                deltaY1 = 1E-07d;
            if (deltaZ1 == 0.0d)
                deltaZ1 = 1E-07d;
            if (deltaX2 == 0.0d)
                deltaX2 = 1E-07d;
            if (deltaY2 == 0.0d)
                deltaY2 = 1E-07d;
            if (deltaZ2 == 0.0d)
                deltaZ2 = 1E-07d;
            // Solving X1 + t*deltaX1 = X3 + s*deltaX2 together with the matching Y equation gives
            // t = tNumerator / projDeterminant, and s is back-substituted from the X equation.
            projDeterminant = deltaY1 * deltaX2 - deltaX1 * deltaY2;
            // Rounding to four decimals treats a determinant below 0.00005 in size as parallel in
            // this projection, and the code falls through to XZ and then YZ.
            if (System.Math.Abs(System.Math.Round(projDeterminant, 4)) != 0.0d)
            {
                tNumerator = Y3 * deltaX2 + X1 * deltaY2 - X3 * deltaY2 - Y1 * deltaX2;
                tFirst = (tNumerator / projDeterminant);
                tSecond = (X1 + tFirst * deltaX1 - X3) / deltaX2;
                firstLineCoord = Z1 + tFirst * deltaZ1;
                secondLineCoord = Z3 + tSecond * deltaZ2;
            }
            else
            {
                projDeterminant = deltaZ1 * deltaX2 - deltaX1 * deltaZ2;
                if (System.Math.Abs(System.Math.Round(projDeterminant, 4)) != 0.0d)
                {
                    tNumerator = Z3 * deltaX2 + X1 * deltaZ2 - X3 * deltaZ2 - Z1 * deltaX2;
                    tFirst = tNumerator / projDeterminant;
                    tSecond = (X1 + tFirst * deltaX1 - X3) / deltaX2;
                    firstLineCoord = Y1 + tFirst * deltaY1;
                    secondLineCoord = Y3 + tSecond * deltaY2;
                }
                else
                {
                    projDeterminant = (deltaZ1 * deltaY2 - deltaY1 * deltaZ2);
                    if (System.Math.Abs(System.Math.Round(projDeterminant, 4)) != 0.0d)
                    {
                        tNumerator = Z3 * deltaY2 + Y1 * deltaZ2 - Y3 * deltaZ2 - Z1 * deltaY2;
                        tFirst = tNumerator / projDeterminant;
                        tSecond = (Y1 + tFirst * deltaY1 - Y3) / deltaY2;
                        firstLineCoord = X1 + tFirst * deltaX1;
                        secondLineCoord = X3 + tSecond * deltaX2;
                    }
                }
            }

            // firstLineCoord and secondLineCoord are the remaining coordinate on each line. The lines count as meeting
            // when these agree within DistLoadArrowHeadHalfW. If they do not, INTERSECTION and the
            // point fields keep their earlier values.
            if (System.Math.Abs((firstLineCoord - secondLineCoord)) < DistLoadArrowHeadHalfW)
            {
                INTERSECTION = 1;
                TheX0 = System.Math.Round(X1 + tFirst * deltaX1, 3);
                TheY0 = System.Math.Round(Y1 + tFirst * deltaY1, 3);
                TheZ0 = System.Math.Round(Z1 + tFirst * deltaZ1, 3);
                // Only Z is range-checked against segment one, so a crossing beyond the ends in X
                // or Y still counts when its Z lies between Z1 and Z2.
                if (TheZ0 < Z1 & TheZ0 < Z2) INTERSECTION = 0;
                if (TheZ0 > Z1 & TheZ0 > Z2) INTERSECTION = 0;
            }
        }

        /// <summary>
        /// True when this shell belongs to a foundation-style FOOTING panel: Footing (or its Draft) MType is FOUNDATION.
        /// </summary>
        internal static bool ShellIsFoundationModeling(int shellIndex)
        {
            if (shellIndex <= 0)
                return false;
            // Only shell type 4 can qualify, and its section number is the key into the footing
            // store.
            if (StructuralModelAnalysisBridge.GetShellType(shellIndex) != 4)
                return false;
            int section = StructuralModelAnalysisBridge.GetShellSection(shellIndex);
            StructuralFooting fo;
            if (!FootingStoreAccess.TryGetFooting(section, out fo) || fo == null)
                return false;
            int mt = fo.MType;
            // A footing whose own MType is zero or negative takes its Draft's MType when a Draft
            // exists; the shell qualifies only when the result is 5.
            if (mt <= 0 && fo.Draft != null)
                mt = fo.Draft.MType;
            return mt == 5;
        }

        /// <summary>
        /// True when the mesh point (1-based connectivity index) lies only on foundation footing shells.
        /// </summary>
        internal static bool MeshJointUsedOnlyByFoundationShell(int meshJoint)
        {
            // Every mesh element is scanned, so each call costs time in proportion to the element
            // count.
            if (meshJoint <= 0 || ShellMesh.Number < 1)
                return false;
            bool seen = false;
            for (int sh = 1; sh <= ShellMesh.Number; sh++)
            {
                // The corner count is forced to 3 or 4, since anything below 3 or above 4 becomes
                // 4, so at most the first four JointNo columns are read.
                int pts = ShellMesh.PointNumbers[sh];
                if (pts < 3)
                    pts = 4;
                if (pts > 4)
                    pts = 4;
                bool has = false;
                for (int c = 1; c <= pts; c++)
                {
                    if (ShellMesh.JointNo[sh, c] == meshJoint) { has = true; break; }
                }
                if (!has)
                    continue;
                seen = true;
                // Any element touching the joint whose parent shell (InShell) is not
                // foundation-modeled ends the scan with false.
                if (!ShellIsFoundationModeling(ShellMesh.InShell[sh]))
                    return false;
            }

            // False when no element references the joint, so an unused joint never counts as
            // foundation-only.
            return seen;
        }

        /// <summary>
        /// Whether a floor or footing shell gets a finite-element mesh, from its shell mesh setting and MType.
        /// </summary>
        internal static bool FloorOrFootingWantsFeMesh(int shellIndex)
        {
            if (shellIndex <= 0)
                return false;
            int st = StructuralModelAnalysisBridge.GetShellType(shellIndex);
            if (st != 1 && st != 4)
                return false;
            int mo = StructuralModelAnalysisBridge.GetShellMeshType(shellIndex);
            // Mesh types 1 and 2 opt out before any section lookup.
            if (mo == 1 || mo == 2)
                return false;
            int section = StructuralModelAnalysisBridge.GetShellSection(shellIndex);
            // For type 4, a missing footing or a non-positive MType counts as 1, with no Draft
            // fallback as ShellIsFoundationModeling has, and MType 3 or 5 skips the mesh. For a
            // slab only MType 3 does.
            if (st == 4)
            {
                int mt = 1;
                StructuralFooting fo;
                if (FootingStoreAccess.TryGetFooting(section, out fo) && fo != null)
                    mt = fo.MType > 0 ? fo.MType : 1;
                if (mt == 3)
                    return false;
                if (mt == 5)
                    return false;
            }
            else
            {
                int mt = 1;
                StructuralSlab sl;
                if (SlabStoreAccess.TryGetSlab(section, out sl) && sl != null)
                    mt = sl.MType > 0 ? sl.MType : 1;
                if (mt == 3)
                    return false;
            }

            // Only mesh types 0, 3 and 4 pass; any other value, such as 5 or a negative one, gives
            // false.
            return mo == 0 ||
                mo == 3 ||
                mo == 4;
        }

        /// <summary>
        /// Mesh subdivision distance (m) from per-shell metadata.
        /// </summary>
        internal static double ResolveFloorFootingMeshDistance(int shellIndex)
        {
            int meshOpt = StructuralModelAnalysisBridge.GetShellMeshType(shellIndex);
            // Mesh type 0 uses the global MeshDictanceF, or 1.25 when that is not above 1e-9.
            if (meshOpt == 0)
            {
                double g = Myglobals.MeshDictanceF;
                if (g > 1e-9) return g;
                return 1.25d;
            }

            if (meshOpt == 4 &&
                StructuralModelAnalysisBridge.GetShellFurtherMesh(shellIndex) != 0)
            {
                double t = StructuralModelAnalysisBridge.GetShellFurtherMeshVal(shellIndex);
                if (t > 1e-9)
                {
                    // With mesh type 4 and the further-mesh flag set, a value above 20 is divided
                    // by 1000 (500 gives 0.5), while 20 or less is used as is (0.8 stays 0.8).
                    if (t > 20.0) return t / 1000.0;
                    return t;
                }
            }

            // The fallback order is the shell's own distance, then MeshDictanceF, then
            // MeshDictance, then 1.25, and each must exceed 1e-9 to be used.
            double md = StructuralModelAnalysisBridge.GetShellMeshDistance(shellIndex);
            if (md > 1e-9) return md;
            if (Myglobals.MeshDictanceF > 1e-9) return Myglobals.MeshDictanceF;
            if (Myglobals.MeshDictance > 1e-9) return Myglobals.MeshDictance;
            return 1.25d;
        }

        /// <summary>
        /// Recomputes analysis shell mesh lines and mesh joints for all shells.
        /// </summary>
        internal static void RebuildAllShellAnalysisMeshes()
        {
            // Both counts are zeroed first, so the rebuild starts from empty mesh and joint
            // tables.
            JointMesh.Number = 0;
            ShellMesh.Number = 0;
            DROWcls draw = new DROWcls();
            int nSh = StructuralModelAnalysisBridge.GetShellCount();
            for (int si = 1; si <= nSh; si++)
            {
                int st = StructuralModelAnalysisBridge.GetShellType(si);
                // Mesh lines are built only for shell types 1, 2 and 4, but joints are computed
                // for every shell, in index order.
                if (st == 1 || st == 2 || st == 4)
                    draw.CalculateShellMeshLines(si, 0);
                draw.CalculateMeshJoints(si);
            }
        }
    }
}
