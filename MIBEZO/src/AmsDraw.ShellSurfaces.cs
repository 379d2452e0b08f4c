/*
 * Builds solid surface polygons for shell elements by writing them into the shared static
 * SurfaceShell arrays. For each shell, a plane normal comes from joints 1 and 2 plus the first
 * later joint that is not collinear with them. The joint polygon is then copied twice along that
 * normal to form two parallel faces, and one four-point side entry per polygon edge joins them.
 * Each entry is written at index SurfaceShell.Number after a successful
 * LegacySurfaceShellAllocator.TryAllocateNext call. MakeAllSurfaceShells resets the count and
 * rebuilds every drawable shell, and SurfaceShellCacheCoversAllShells checks that the stored
 * entries still match the model's shells.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using Tao.OpenGl;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Builds the ShellL+2 entries for one shell from its joint coordinates as stored, with no
        /// translation and no corner merging: a first face, a second face and one side quad per
        /// edge. If the capacity check or any allocation fails, the method returns at once and
        /// entries already written stay in place.
        /// </summary>
        public static void MakeSurfaceShells0(int SelectedShell)
        {
            int ShellNo = SelectedShell;
            // Joint numbering is 1-based, so the per-point arrays below are sized ShellL+2 and
            // only indices 1..ShellL are filled.
            int ShellL = StructuralModelAnalysisBridge.GetShellPointNumbers(ShellNo);
            int SlabTemp = 0;
            // Reserves room for two faces plus ShellL side quads beyond the current count,
            // matching exactly the number of TryAllocateNext calls made below.
            if (!LegacySurfaceShellAllocator.EnsureCapacity(SurfaceShell.Number + 2 + ShellL, true))
                return;
            // Thickness stays 0 when the section lookup fails or the type code is not 1, 2 or 4.
            // With a non-zero normal, both faces then land on the joint plane and the side quads
            // have no height.
            double Thickness = 0;
            int SlabSection;
            SlabSection = StructuralModelAnalysisBridge.GetShellSection(ShellNo);
            // The shell type picks which store the section number is looked up in: 1 reads a slab,
            // 2 a wall and 4 a footing.
            if (StructuralModelAnalysisBridge.GetShellType(ShellNo) == 1)
            {
                if (SlabStoreAccess.TryGetSlab(SlabSection, out StructuralSlab ss) && ss != null)
                    Thickness = ss.Thickness;
            }
            if (StructuralModelAnalysisBridge.GetShellType(ShellNo) == 2)
            {
                if (WallStoreAccess.TryGetWall(SlabSection, out StructuralWall ww) && ww != null)
                    Thickness = ww.Thickness;
            }
            if (StructuralModelAnalysisBridge.GetShellType(ShellNo) == 4)
            {
                if (FootingStoreAccess.TryGetFooting(SlabSection, out StructuralFooting ff) && ff != null)
                    Thickness = ff.Thickness;
            }
            Point[] s1 = new Point[ShellL + 2];
            Point[] s2 = new Point[ShellL + 2];
            double[] stemp6 = new double[ShellL + 2];
            double[] stemp7 = new double[ShellL + 2];
            double[] stemp8 = new double[ShellL + 2];
            double[] stemp9 = new double[ShellL + 2];
            double[] stemp10 = new double[ShellL + 2];
            double[] stemp11 = new double[ShellL + 2];
            int stemp1;
            int stemp2;
            int stemp3;
            double x1;
            double y1;
            double z1;
            double x2;
            double y2;
            double z2;
            double x3;
            double y3;
            double z3;

            stemp1 = 1;
            stemp2 = 2;
            stemp3 = 3;

            // P1 and P2 are always joints 1 and 2. P3 starts as joint 3 but is re-read by the
            // search loop below.
            x1 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo,stemp1));
            y1 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo,stemp1));
            z1 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo,stemp1));


            x2 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo,stemp2));
            y2 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo,stemp2));
            z2 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo,stemp2));


            x3 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo,stemp3));
            y3 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo,stemp3));
            z3 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo,stemp3));

            // Walks joints 3..ShellL, skipping 1 and 2, and stops at the first one not collinear
            // with P1 and P2. If every joint is rejected, P3 is left at joint ShellL.
            for (int i = 1; i <= ShellL; i++)
            {
                if (i != stemp1 & i != stemp2)
                {
                    x3 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i));
                    y3 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i));
                    z3 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i));
                    double trans1 = x3 - x1;
                    double trans2 = y3 - y1;
                    double trans3 = z3 - z1;
                    // rata is taken from the last non-zero component of P3-P1, so a z ratio
                    // overrides y, and y overrides x. The next test asks whether that single ratio
                    // maps P3-P1 exactly onto P2-P1.
                    double rata = 0;
                    if (trans1 != 0)
                        rata = (x2 - x1) / trans1;
                    if (trans2 != 0)
                        rata = (y2 - y1) / trans2;
                    if (trans3 != 0)
                        rata = (z2 - z1) / trans3;
                    int stop = 0;
                    // Exact double equality marks collinear points. Example: P1=(0,0,0),
                    // P2=(1,0,0), P3=(2,0,0) gives rata=0.5 and 0.5*2==1, so the joint is
                    // rejected. P3=(1,1,0) gives rata=0 from y, and 0*1!=1, so it is accepted.
                    if (rata * trans1 == x2 - x1 & rata * trans2 == y2 - y1 & rata * trans3 == z2 - z1) stop = 1;
                    // Three points sharing two coordinates lie on a line parallel to an axis, so
                    // these checks also reject such a P3.
                    if (z1 == z2 & z2 == z3)
                    {
                        if (x1 == x2 & x2 == x3) stop = 1;
                        if (y1 == y2 & y2 == y3) stop = 1;
                    }
                    if (x1 == x2 & x2 == x3)
                    {
                        if (z1 == z2 & z2 == z3) stop = 1;
                        if (y1 == y2 & y2 == y3) stop = 1;
                    }
                    if (y1 == y2 & y2 == y3)
                    {
                        if (x1 == x2 & x2 == x3) stop = 1;
                        if (z1 == z2 & z2 == z3) stop = 1;
                    }
                    // A joint that passed every test ends the search with x3, y3, z3 holding its
                    // coordinates.
                    if (stop == 0) break;
                }
            }

            double s1x;
            double s2x;
            double s1y;
            double s2y;
            double s1z;
            double s2z;
            double A;
            double B;
            double C;
            double D;

            s1x = x2 - x1; s2x = x3 - x1;
            s1y = y2 - y1; s2y = y3 - y1;
            s1z = z2 - z1; s2z = z3 - z1;

            // (A,B,C) is the cross product (P2-P1)x(P3-P1), oriented by joint order. For the
            // square (0,0,0),(1,0,0),(1,1,0),(0,1,0), it gives (0,0,1).
            A = s1y * s2z - s1z * s2y;
            B = s1z * s2x - s1x * s2z;
            C = s1x * s2y - s1y * s2x;
            D = -A * x1 - B * y1 - C * z1;

            double lambda = 0;

            // mpxrt is the normal's length. Dividing by it makes lambda*(A,B,C) a displacement of
            // the requested distance regardless of how long the raw cross product is.
            double mpxrt = Math.Sqrt(Math.Pow(A, 2) + Math.Pow(B, 2) + Math.Pow(C, 2));

            // Non-footing shells put the first face half a thickness against the normal. For the
            // unit square with T=0.2, this gives z=-0.1. A zero-length normal leaves lambda at 0.
            if (StructuralModelAnalysisBridge.GetShellType(ShellNo) != 4)
            {
                if (mpxrt != 0)
                {
                    lambda = -(Thickness / 2) / mpxrt;
                }
                }
            else
            {
                // A footing's first face sits on the joint plane, and C is made non-negative so
                // the negative lambda used for the second face always moves it downward in z.
                lambda = 0;
                C = Math.Abs(C);
            }

            // Claims the entry for the first face; on failure nothing has been written for this
            // shell yet.
            if (!LegacySurfaceShellAllocator.TryAllocateNext(true))
            {
                return;
            }

            // The first face keeps all ShellL points. stemp6-8 keep copies of them because the
            // side quads need them after this entry is finished.
            SurfaceShell.PointNumbers[SurfaceShell.Number] = ShellL;
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellPointNumbers(ShellNo); i++)
            {
                x1 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i));
                y1 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i));
                z1 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i));

                stemp6[i] = x1 + lambda * A;
                stemp7[i] = y1 + lambda * B;
                stemp8[i] = z1 + lambda * C;

                SurfaceShell.XReal[SurfaceShell.Number, i] = stemp6[i];
                SurfaceShell.YReal[SurfaceShell.Number, i] = stemp7[i];
                SurfaceShell.ZReal[SurfaceShell.Number, i] = stemp8[i];

            }


            // Order numbers the shell's entries: 1 for the first face, 2 for the second, then
            // 3..ShellL+2 for the sides. InShell ties each entry back to its source shell.
            SlabTemp = SlabTemp + 1;
            SurfaceShell.Order[SurfaceShell.Number] = SlabTemp;
            SurfaceShell.InShell[SurfaceShell.Number] = ShellNo;
            SurfaceShell.Type[SurfaceShell.Number] = StructuralModelAnalysisBridge.GetShellType(ShellNo);

            // Claims the second face entry; a failure here leaves the first face written.
            if (!LegacySurfaceShellAllocator.TryAllocateNext(true))
            {
                return;
            }

            SurfaceShell.PointNumbers[SurfaceShell.Number] = ShellL;
            // If material is footing replace all positive Z cordinates to negative and made cordinate as negative
            if (StructuralModelAnalysisBridge.GetShellType(ShellNo) != 4)
            {
                // The second face lies half a thickness along the normal, so the two faces are T
                // apart. For the square with T=0.2, it sits at z=+0.1.
                lambda = Thickness / 2 / Math.Sqrt(Math.Pow(A, 2) + Math.Pow(B, 2) + Math.Pow(C, 2));
            }
            else
            {
                // A footing's second face lies a full thickness below the joint plane. For a
                // horizontal footing with A=B=0, T=0.5 and joints at z=0, it lands at z=-0.5.
                lambda = -Thickness / Math.Sqrt(Math.Pow(A, 2) + Math.Pow(B, 2) + Math.Pow(C, 2));
            }
            // stemp9-11 keep the second face's points for the side quads.
            for (int i = 1; i <= ShellL; i++)
            {
                x1 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i));
                y1 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i));
                z1 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i));

                stemp9[i] = x1 + lambda * A;
                stemp10[i] = y1 + lambda * B;
                stemp11[i] = z1 + lambda * C;

                SurfaceShell.XReal[SurfaceShell.Number, i] = stemp9[i];
                SurfaceShell.YReal[SurfaceShell.Number, i] = stemp10[i];
                SurfaceShell.ZReal[SurfaceShell.Number, i] = stemp11[i];
            }

            SlabTemp = SlabTemp + 1;
            SurfaceShell.Order[SurfaceShell.Number] = SlabTemp;
            SurfaceShell.InShell[SurfaceShell.Number] = ShellNo;
            SurfaceShell.Type[SurfaceShell.Number] = StructuralModelAnalysisBridge.GetShellType(ShellNo);

            // One side quad per polygon edge i to i+1. Corners 1 and 2 come from the first face
            // and corners 3 and 4 from the second, ordered so the outline runs around the quad.
            for (int i = 1; i <= ShellL; i++)
            {
                if (!LegacySurfaceShellAllocator.TryAllocateNext(true))
                {
                    return;
                }

                // This value is replaced by 4 a few lines below, so each side entry ends up with
                // four points.
                SurfaceShell.PointNumbers[SurfaceShell.Number] = ShellL;
                SlabTemp = SlabTemp + 1;
                SurfaceShell.Order[SurfaceShell.Number] = SlabTemp;
                SurfaceShell.InShell[SurfaceShell.Number] = ShellNo;
                SurfaceShell.Type[SurfaceShell.Number] = StructuralModelAnalysisBridge.GetShellType(ShellNo);
                SurfaceShell.PointNumbers[SurfaceShell.Number] = 4;
                SurfaceShell.XReal[SurfaceShell.Number, 1] = stemp6[i];
                SurfaceShell.YReal[SurfaceShell.Number, 1] = stemp7[i];
                SurfaceShell.ZReal[SurfaceShell.Number, 1] = stemp8[i];
                SurfaceShell.XReal[SurfaceShell.Number, 4] = stemp9[i];
                SurfaceShell.YReal[SurfaceShell.Number, 4] = stemp10[i];
                SurfaceShell.ZReal[SurfaceShell.Number, 4] = stemp11[i];
                // The last edge wraps back to joint 1. For ShellL=4, the quads cover the edges
                // 1-2, 2-3, 3-4 and 4-1.
                if (i != ShellL)
                {
                    SurfaceShell.XReal[SurfaceShell.Number, 2] = stemp6[i + 1];
                    SurfaceShell.YReal[SurfaceShell.Number, 2] = stemp7[i + 1];
                    SurfaceShell.ZReal[SurfaceShell.Number, 2] = stemp8[i + 1];
                    SurfaceShell.XReal[SurfaceShell.Number, 3] = stemp9[i + 1];
                    SurfaceShell.YReal[SurfaceShell.Number, 3] = stemp10[i + 1];
                    SurfaceShell.ZReal[SurfaceShell.Number, 3] = stemp11[i + 1];
                }
                else
                {
                    SurfaceShell.XReal[SurfaceShell.Number, 2] = stemp6[1];
                    SurfaceShell.YReal[SurfaceShell.Number, 2] = stemp7[1];
                    SurfaceShell.ZReal[SurfaceShell.Number, 2] = stemp8[1];
                    SurfaceShell.XReal[SurfaceShell.Number, 3] = stemp9[1];
                    SurfaceShell.YReal[SurfaceShell.Number, 3] = stemp10[1];
                    SurfaceShell.ZReal[SurfaceShell.Number, 3] = stemp11[1];
                }
            }
        }
        /// <summary>
        /// Same build as MakeSurfaceShells0, but every joint is shifted by the shell's DX/DY/DZ
        /// values, and wall faces can be mitred at corners before the side quads are made.
        /// MakeAllSurfaceShells calls this variant.
        /// </summary>
        public static void MakeSurfaceShells(int SelectedShell)
        {
            int ShellNo = SelectedShell;
            int ShellL = StructuralModelAnalysisBridge.GetShellPointNumbers(ShellNo);
            // DIL1-3 are added to every joint coordinate read below, which shifts the whole solid.
            // Because the shift cancels in coordinate differences, the normal and the collinearity
            // search are unaffected.
            double DIL1 = StructuralModelAnalysisBridge.GetShellDX(ShellNo);
            double DIL2 = StructuralModelAnalysisBridge.GetShellDY(ShellNo);
            double DIL3 = StructuralModelAnalysisBridge.GetShellDZ(ShellNo);
            int SlabTemp = 0;
            // Reserves two faces plus ShellL side quads, matching the allocations below; failure
            // aborts before anything is written.
            if (!LegacySurfaceShellAllocator.EnsureCapacity(SurfaceShell.Number + 2 + ShellL, true))
                return;
            double Thickness = 0;
            int SlabSection;
            SlabSection = StructuralModelAnalysisBridge.GetShellSection(ShellNo);
            // Thickness is set only for type codes 1, 2 and 4, read from the slab, wall or footing
            // store; any other code keeps 0.
            if (StructuralModelAnalysisBridge.GetShellType(ShellNo) == 1)
            {
                if (SlabStoreAccess.TryGetSlab(SlabSection, out StructuralSlab ss) && ss != null)
                    Thickness = ss.Thickness;
            }
            if (StructuralModelAnalysisBridge.GetShellType(ShellNo) == 2)
            {
                if (WallStoreAccess.TryGetWall(SlabSection, out StructuralWall ww) && ww != null)
                    Thickness = ww.Thickness;
            }
            if (StructuralModelAnalysisBridge.GetShellType(ShellNo) == 4)
            {
                if (FootingStoreAccess.TryGetFooting(SlabSection, out StructuralFooting ff) && ff != null)
                    Thickness = ff.Thickness;
            }
            Point[] s1 = new Point[ShellL + 2];
            Point[] s2 = new Point[ShellL + 2];
            double[] stemp6 = new double[ShellL + 2];
            double[] stemp7 = new double[ShellL + 2];
            double[] stemp8 = new double[ShellL + 2];
            double[] stemp9 = new double[ShellL + 2];
            double[] stemp10 = new double[ShellL + 2];
            double[] stemp11 = new double[ShellL + 2];
            int stemp1;
            int stemp2;
            int stemp3;
            double x1;
            double y1;
            double z1;
            double x2;
            double y2;
            double z2;
            double x3;
            double y3;
            double z3;

            stemp1 = 1;
            stemp2 = 2;
            stemp3 = 3;

            x1 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, stemp1)) + DIL1;
            y1 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, stemp1)) + DIL2;
            z1 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, stemp1)) + DIL3;

            x2 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, stemp2)) + DIL1;
            y2 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, stemp2)) + DIL2;
            z2 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, stemp2)) + DIL3;

            x3 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, stemp3)) + DIL1;
            y3 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, stemp3)) + DIL2;
            z3 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, stemp3)) + DIL3;

            // Search for a third joint that is not collinear with joints 1 and 2, using the
            // shifted coordinates. The tests match the unshifted variant.
            for (int i = 1; i <= ShellL; i++)
            {
                if (i != stemp1 & i != stemp2)
                {
                    x3 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i)) + DIL1;
                    y3 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i)) + DIL2;
                    z3 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i)) + DIL3;
                    double trans1 = x3 - x1;
                    double trans2 = y3 - y1;
                    double trans3 = z3 - z1;
                    double rata = 0;
                    if (trans1 != 0)
                        rata = (x2 - x1) / trans1;
                    if (trans2 != 0)
                        rata = (y2 - y1) / trans2;
                    if (trans3 != 0)
                        rata = (z2 - z1) / trans3;
                    int stop = 0;
                    // Exact equality of the scaled P3-P1 with P2-P1 marks the candidate as
                    // collinear, so it is rejected.
                    if (rata * trans1 == x2 - x1 & rata * trans2 == y2 - y1 & rata * trans3 == z2 - z1) stop = 1;
                    if (z1 == z2 & z2 == z3)
                    {
                        if (x1 == x2 & x2 == x3) stop = 1;
                        if (y1 == y2 & y2 == y3) stop = 1;
                    }

                    if (x1 == x2 & x2 == x3)
                    {
                        if (z1 == z2 & z2 == z3) stop = 1;
                        if (y1 == y2 & y2 == y3) stop = 1;
                    }

                    if (y1 == y2 & y2 == y3)
                    {
                        if (x1 == x2 & x2 == x3) stop = 1;
                        if (z1 == z2 & z2 == z3) stop = 1;
                    }
                    if (stop == 0) break;
                }
            }

            double s1x;
            double s2x;
            double s1y;
            double s2y;
            double s1z;
            double s2z;
            double A;
            double B;
            double C;
            double D;

            s1x = x2 - x1; s2x = x3 - x1;
            s1y = y2 - y1; s2y = y3 - y1;
            s1z = z2 - z1; s2z = z3 - z1;

            // (A,B,C) is the cross product of the two in-plane edge vectors; D is computed
            // alongside it.
            A = s1y * s2z - s1z * s2y;
            B = s1z * s2x - s1x * s2z;
            C = s1x * s2y - s1y * s2x;
            D = -A * x1 - B * y1 - C * z1;

            double lambda = 0;
            double mpxrt = Math.Sqrt(Math.Pow(A, 2) + Math.Pow(B, 2) + Math.Pow(C, 2));

            // Non-footings start half a thickness against the normal, guarded for a zero normal.
            // Footings start on the joint plane with C forced non-negative.
            if (StructuralModelAnalysisBridge.GetShellType(ShellNo) != 4)
            {
                if (mpxrt != 0)
                {
                    lambda = -(Thickness / 2) / mpxrt;
                }
                }
            else
            {
                lambda = 0;
                C = Math.Abs(C);
            }

            if (!LegacySurfaceShellAllocator.TryAllocateNext(true))
            {
                return;
            }

            // Writes the first face and copies it into stemp6-8.
            SurfaceShell.PointNumbers[SurfaceShell.Number] = ShellL;
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellPointNumbers(ShellNo); i++)
            {
                x1 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i)) + DIL1;
                y1 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i)) + DIL2;
                z1 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i)) + DIL3;

                stemp6[i] = x1 + lambda * A;
                stemp7[i] = y1 + lambda * B;
                stemp8[i] = z1 + lambda * C;

                SurfaceShell.XReal[SurfaceShell.Number, i] = stemp6[i];
                SurfaceShell.YReal[SurfaceShell.Number, i] = stemp7[i];
                SurfaceShell.ZReal[SurfaceShell.Number, i] = stemp8[i];

            }


            SlabTemp = SlabTemp + 1;
            SurfaceShell.Order[SurfaceShell.Number] = SlabTemp;
            SurfaceShell.InShell[SurfaceShell.Number] = ShellNo;
            SurfaceShell.Type[SurfaceShell.Number] = StructuralModelAnalysisBridge.GetShellType(ShellNo);

            if (!LegacySurfaceShellAllocator.TryAllocateNext(true))
            {
                return;
            }

            SurfaceShell.PointNumbers[SurfaceShell.Number] = ShellL;
            // If material is footing replace all positive Z cordinates to negative and made cordinate as negative
            if (StructuralModelAnalysisBridge.GetShellType(ShellNo) != 4)
            {
                // Second face: +T/2 along the unit normal for non-footings, or a full T downward
                // for footings, mirroring MakeSurfaceShells0.
                lambda = Thickness / 2 / Math.Sqrt(Math.Pow(A, 2) + Math.Pow(B, 2) + Math.Pow(C, 2));
            }
            else
            {
                lambda = -Thickness / Math.Sqrt(Math.Pow(A, 2) + Math.Pow(B, 2) + Math.Pow(C, 2));
            }
            for (int i = 1; i <= ShellL; i++)
            {
                x1 = StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i)) + DIL1;
                y1 = StructuralModelAnalysisBridge.GetY(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i)) + DIL2;
                z1 = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(ShellNo, i)) + DIL3;

                stemp9[i] = x1 + lambda * A;
                stemp10[i] = y1 + lambda * B;
                stemp11[i] = z1 + lambda * C;

                SurfaceShell.XReal[SurfaceShell.Number, i] = stemp9[i];
                SurfaceShell.YReal[SurfaceShell.Number, i] = stemp10[i];
                SurfaceShell.ZReal[SurfaceShell.Number, i] = stemp11[i];
            }

            SlabTemp = SlabTemp + 1;
            SurfaceShell.Order[SurfaceShell.Number] = SlabTemp;
            SurfaceShell.InShell[SurfaceShell.Number] = ShellNo;
            SurfaceShell.Type[SurfaceShell.Number] = StructuralModelAnalysisBridge.GetShellType(ShellNo);

            // Optional corner merge for walls. It needs the flag set to 1, a positive thickness
            // and type 2 or 3. It receives half the thickness, the plan offsets and the X/Y arrays
            // of both faces, which it can rewrite in place.
            if (Myglobals.MergeArchWallCorners3D == 1 && Thickness > 0.0 && (StructuralModelAnalysisBridge.GetShellType(ShellNo) == 2 || StructuralModelAnalysisBridge.GetShellType(ShellNo) == 3))
            {
                WallCornerMerge.ApplyShearWallPlanMiter3D(ShellNo, Thickness * 0.5, DIL1, DIL2, stemp6, stemp7, stemp9, stemp10);
                // The two faces were the last two entries allocated, so the second face is at
                // Number and the first at Number-1. Only X and Y are copied back; Z is left as
                // built.
                int zUp = SurfaceShell.Number;
                int zDown = SurfaceShell.Number - 1;
                for (int q = 1; q <= ShellL; q++)
                {
                    SurfaceShell.XReal[zDown, q] = stemp6[q];
                    SurfaceShell.YReal[zDown, q] = stemp7[q];
                    SurfaceShell.XReal[zUp, q] = stemp9[q];
                    SurfaceShell.YReal[zUp, q] = stemp10[q];
                }
            }

            // The side quads read the stemp arrays after the merge, so they follow any mitred
            // outline rather than the original one.
            for (int i = 1; i <= ShellL; i++)
            {
                if (!LegacySurfaceShellAllocator.TryAllocateNext(true))
                {
                    return;
                }

                SurfaceShell.PointNumbers[SurfaceShell.Number] = ShellL;
                SlabTemp = SlabTemp + 1;
                SurfaceShell.Order[SurfaceShell.Number] = SlabTemp;
                SurfaceShell.InShell[SurfaceShell.Number] = ShellNo;
                SurfaceShell.Type[SurfaceShell.Number] = StructuralModelAnalysisBridge.GetShellType(ShellNo);
                SurfaceShell.PointNumbers[SurfaceShell.Number] = 4;
                SurfaceShell.XReal[SurfaceShell.Number, 1] = stemp6[i];
                SurfaceShell.YReal[SurfaceShell.Number, 1] = stemp7[i];
                SurfaceShell.ZReal[SurfaceShell.Number, 1] = stemp8[i];
                SurfaceShell.XReal[SurfaceShell.Number, 4] = stemp9[i];
                SurfaceShell.YReal[SurfaceShell.Number, 4] = stemp10[i];
                SurfaceShell.ZReal[SurfaceShell.Number, 4] = stemp11[i];
                // For the last edge, corners 2 and 3 come from joint 1, which closes the ring of
                // side quads.
                if (i != ShellL)
                {
                    SurfaceShell.XReal[SurfaceShell.Number, 2] = stemp6[i + 1];
                    SurfaceShell.YReal[SurfaceShell.Number, 2] = stemp7[i + 1];
                    SurfaceShell.ZReal[SurfaceShell.Number, 2] = stemp8[i + 1];
                    SurfaceShell.XReal[SurfaceShell.Number, 3] = stemp9[i + 1];
                    SurfaceShell.YReal[SurfaceShell.Number, 3] = stemp10[i + 1];
                    SurfaceShell.ZReal[SurfaceShell.Number, 3] = stemp11[i + 1];
                }
                else
                {
                    SurfaceShell.XReal[SurfaceShell.Number, 2] = stemp6[1];
                    SurfaceShell.YReal[SurfaceShell.Number, 2] = stemp7[1];
                    SurfaceShell.ZReal[SurfaceShell.Number, 2] = stemp8[1];
                    SurfaceShell.XReal[SurfaceShell.Number, 3] = stemp9[1];
                    SurfaceShell.YReal[SurfaceShell.Number, 3] = stemp10[1];
                    SurfaceShell.ZReal[SurfaceShell.Number, 3] = stemp11[1];
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole surface set from scratch. Resetting Number to 0 makes new entries
        /// overwrite earlier ones instead of appending.
        /// </summary>
        public static void MakeAllSurfaceShells()
        {
            SurfaceShell.Number = 0;
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
            {
                // Shells with fewer than three points cannot define a plane, and type 0 shells are
                // not drawn, so both are skipped. SurfaceShellCacheCoversAllShells uses the same
                // two filters.
                if (StructuralModelAnalysisBridge.GetShellPointNumbers(i) < 3)
                    continue;
                if (StructuralModelAnalysisBridge.GetShellType(i) == 0)
                    continue;
                MakeSurfaceShells(i);
            }
            // Runs once, after every shell has been built, so it appends its entries after all
            // shell entries.
            WallCornerMerge.AppendShearJoinCorePrisms3D();
        }

        /// <summary>True pokud je plná diskretizace shellů (včetně výplní/stěn) kompletní.</summary>
        public static bool SurfaceShellCacheCoversAllShells()
        {
            // An empty model counts as covered, even if entries from an earlier build remain.
            int n = StructuralModelAnalysisBridge.GetShellCount();
            if (n <= 0) return true;
            // The model store's face list must have exactly one item per entry. Any difference in
            // count means the set is out of sync, so the check fails before looking at individual
            // shells.
            if (SurfaceShell.Number <= 0 || MIBEZO.Core.Model.StructuralModelStore.Instance.Model.SurfaceShellFaces.Count != SurfaceShell.Number) return false;
            // hasFace is indexed by shell number 1..n. Entries with no points, or with an InShell
            // value outside that range, mark nothing.
            bool[] hasFace = new bool[n + 1];
            for (int k = 1; k <= SurfaceShell.Number; k++)
            {
                if (SurfaceShell.PointNumbers[k] <= 0) continue;
                int sh = SurfaceShell.InShell[k];
                if (sh >= 1 && sh <= n) hasFace[sh] = true;
            }
            // Only shells that MakeAllSurfaceShells would build must have an entry. Example: with
            // three shells where shell 2 is type 0, only shells 1 and 3 are checked.
            for (int sh = 1; sh <= n; sh++)
            {
                if (StructuralModelAnalysisBridge.GetShellPointNumbers(sh) < 3) continue;
                if (StructuralModelAnalysisBridge.GetShellType(sh) == 0) continue; // nevykresluje se jako věcný prvek
                if (!hasFace[sh]) return false;
            }
            return true;
        }
    }
}
