/*
 * Moves selected arch-wall corner points, rebuilds the face list that draws arch walls, adds new
 * arch walls and stairs from the shared temporary point buffers, and derives stair corner points
 * and flight metrics. Arch-wall shells live in ShellArchStoreAccess and are counted by
 * ShellArch.Number, and their generated faces are appended to the global SurfaceArchWall arrays,
 * with SurfaceArchWall.Number as the running 1-based count. MakeAllSurfaceArchWalls clips walls to
 * roofs, resets that count to zero and calls MakeSurfaceArchWalls once per shell, so faces from
 * different shells sit back to back. addArchWall and addStair both read
 * Myglobals.PointXTemp/PointYTemp/PointZTemp and Myglobals.PointNumbersTemp, so those must be
 * filled before either is called. Stairs are stored on the main form's StairElement table and
 * meshed by CalculatStairPoints followed by MakeSurfaceStairs.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>
        /// Only shells whose Visible field is 0 are processed. The method offsets each point
        /// flagged in PointSelected by (dX, dY, dZ), re-pairs corners so the shell stays a vertical
        /// rectangle, and writes the result back. It returns 1 if any processed shell had at least
        /// one selected point, and otherwise 0.
        /// </summary>
        public static int MoveNodesArchWalls(double dX, double dY, double dZ)
        {
            // Stays 0 unless some processed shell had a selected point and was written back.
            int Answer = 0;
            // These buffers are 1-based (slot 0 is unused). They hold four points at first and are
            // enlarged below for shells with more points.
            double[] xs = new double[5];
            double[] ys = new double[5];
            double[] zs = new double[5];
            double[] XREAL = new double[5];
            double[] YREAL = new double[5];
            double[] ZREAL = new double[5];

            // Shells are 1-based, from 1 through ShellArch.Number.
            for (int i = 1; i <= ShellArch.Number; i++)
            {
                // Per-shell flag; it decides whether this shell's coordinates are written back.
                int selected = 0;
                if (ShellArchStoreAccess.EnsureShellArch(i).Visible == 0)
                {
                    // One extra slot is needed because index 0 is never used. The buffers grow
                    // when a shell has more points but never shrink, so later shells reuse the
                    // larger arrays.
                    int need = ShellArchStoreAccess.EnsureShellArch(i).PointNumbers + 1;
                    if (xs.Length < need)
                    {
                        xs = new double[need]; ys = new double[need]; zs = new double[need];
                        XREAL = new double[need]; YREAL = new double[need]; ZREAL = new double[need];
                    }
                    for (int o = 1; o <= ShellArchStoreAccess.EnsureShellArch(i).PointNumbers; o++)
                    {
                        XREAL[o] = ShellArchStoreAccess.EnsureShellArch(i).PointXReal[o];
                        YREAL[o] = ShellArchStoreAccess.EnsureShellArch(i).PointYReal[o];
                        ZREAL[o] = ShellArchStoreAccess.EnsureShellArch(i).PointZReal[o];

                        xs[o] = ShellArchStoreAccess.EnsureShellArch(i).PointXReal[o];
                        ys[o] = ShellArchStoreAccess.EnsureShellArch(i).PointYReal[o];
                        zs[o] = ShellArchStoreAccess.EnsureShellArch(i).PointZReal[o];
                    }

                    // Only points whose PointSelected equals 1 move; the rest keep their copied
                    // coordinates in xs/ys/zs.
                    for (int o = 1; o <= ShellArchStoreAccess.EnsureShellArch(i).PointNumbers; o++)
                    {
                        if (ShellArchStoreAccess.EnsureShellArch(i).PointSelected[o] == 1)
                        {
                            xs[o] = xs[o] + dX;
                            ys[o] = ys[o] + dY;
                            zs[o] = zs[o] + dZ;
                            selected = 1;
                        }
                    }

                    // Shells with no selected point are left completely untouched, and the pairing
                    // rules below do not run for them.
                    if (selected == 1)
                    {
                        // Vertical walls: unselected top must match the selected + dZ (mixed top Z made middle row inverted + missing A/D faces).
                        if (zs[1] != zs[2])
                        {
                            // Points 1 and 2 share a Z, as do 3 and 4. If exactly one of a pair
                            // moved, the other copies its Z. Example: both at z=3, point 1
                            // selected, dZ=2 → zs[1]=5, zs[2]=3, so zs[2] becomes 5. If both were
                            // selected they moved equally and the test is false.
                            if (ShellArchStoreAccess.EnsureShellArch(i).PointSelected[1] == 1 & ShellArchStoreAccess.EnsureShellArch(i).PointSelected[2] == 0) zs[2] = zs[1];
                            if (ShellArchStoreAccess.EnsureShellArch(i).PointSelected[1] == 0 & ShellArchStoreAccess.EnsureShellArch(i).PointSelected[2] == 1) zs[1] = zs[2];
                        }
                        if (zs[3] != zs[4])
                        {
                            if (ShellArchStoreAccess.EnsureShellArch(i).PointSelected[3] == 1 & ShellArchStoreAccess.EnsureShellArch(i).PointSelected[4] == 0) zs[4] = zs[3];
                            if (ShellArchStoreAccess.EnsureShellArch(i).PointSelected[3] == 0 & ShellArchStoreAccess.EnsureShellArch(i).PointSelected[4] == 1) zs[3] = zs[4];
                        }

                        // Plan XY: keep base/top pairs together (same rule as Z). Selecting only 3/4 used to collapse the rectangle.
                        if ((xs[1] != xs[4]) || (ys[1] != ys[4]))
                        {
                            // Points 1 and 4 share a plan position, as do 2 and 3, so a vertical
                            // edge stays vertical. Example: only point 4 selected with dX=1 →
                            // point 1 takes point 4's new x and y.
                            if (ShellArchStoreAccess.EnsureShellArch(i).PointSelected[1] == 1 & ShellArchStoreAccess.EnsureShellArch(i).PointSelected[4] == 0)
                            {
                                xs[4] = xs[1];
                                ys[4] = ys[1];
                            }
                            if (ShellArchStoreAccess.EnsureShellArch(i).PointSelected[1] == 0 & ShellArchStoreAccess.EnsureShellArch(i).PointSelected[4] == 1)
                            {
                                xs[1] = xs[4];
                                ys[1] = ys[4];
                            }
                        }
                        if ((xs[2] != xs[3]) || (ys[2] != ys[3]))
                        {
                            if (ShellArchStoreAccess.EnsureShellArch(i).PointSelected[2] == 1 & ShellArchStoreAccess.EnsureShellArch(i).PointSelected[3] == 0)
                            {
                                xs[3] = xs[2];
                                ys[3] = ys[2];
                            }
                            if (ShellArchStoreAccess.EnsureShellArch(i).PointSelected[2] == 0 & ShellArchStoreAccess.EnsureShellArch(i).PointSelected[3] == 1)
                            {
                                xs[2] = xs[3];
                                ys[2] = ys[3];
                            }
                        }

                        // Set only after the pairing rules, so the returned flag means this
                        // shell's geometry really changed.
                        Answer = 1;
                        // Every point is written back, including unselected ones that the pairing
                        // rules may have adjusted.
                        for (int o = 1; o <= ShellArchStoreAccess.EnsureShellArch(i).PointNumbers; o++)
                        {
                            ShellArchStoreAccess.EnsureShellArch(i).PointXReal[o] = xs[o];
                            ShellArchStoreAccess.EnsureShellArch(i).PointYReal[o] = ys[o];
                            ShellArchStoreAccess.EnsureShellArch(i).PointZReal[o] = zs[o];
                        }

                        // Refresh roof-clip intent and level offsets from the moved geometry.
                        try { RoofWallClip.CaptureIntentFromCurrentTops(ShellArchStoreAccess.EnsureShellArch(i)); } catch { }
                        // Both refresh calls run after the write-back so they read the moved
                        // coordinates, with the roof-clip capture before the level-offset sync. An
                        // exception from either is swallowed, and the moved geometry stays in
                        // place.
                        try { ArchWallLevelBinding.SyncOffsetsFromGeometry(ShellArchStoreAccess.EnsureShellArch(i)); } catch { }
                    }
                }
            }
            return Answer;
        }
        /// <summary>
        /// Appends the faces for one shell at SurfaceArchWall.Number + 1 onward. It builds an
        /// inside face and an outside face by shifting the profile half the wall thickness each way
        /// along the plane normal. It can then miter corners, fits both face tops to the roof, and
        /// either re-emits the faces with openings cut out or adds one side quad per profile edge.
        /// The caller owns SurfaceArchWall.Number: this method only appends to it.
        /// </summary>
        public static void MakeSurfaceArchWalls(int SelectedShellArch)
        {
            int Order = 0;

            int PointNumbers;
            int Type;
            int Layer;
            int Inverse;
            int Material;
            int R;
            int G;
            int B;
            int Transparency;
            int Txtr;

            int M = SelectedShellArch;
            var sh = ShellArchStoreAccess.EnsureShellArch(M);
            double[] px, py, pz;
            int n;
            // The roof-clipped display profile is used when RoofWallClip.TryBuildDisplayProfile
            // succeeds with at least 3 points. Otherwise the shell's raw points are copied into
            // 1-based arrays of size n + 1.
            if (!RoofWallClip.TryBuildDisplayProfile(sh, out px, out py, out pz, out n) || n < 3)
            {
                n = sh.PointNumbers;
                px = new double[n + 1];
                py = new double[n + 1];
                pz = new double[n + 1];
                for (int k = 1; k <= n; k++)
                {
                    px[k] = sh.PointXReal[k];
                    py[k] = sh.PointYReal[k];
                    pz[k] = sh.PointZReal[k];
                }
            }

            // The shell's section index selects both the wall thickness and the layer materials
            // below.
            int H = sh.SectionIndex;
            // Sized n + 2 so 1-based indexing through n fits.
            var PointX2dInside = new double[n + 2];
            var PointY2dInside = new double[n + 2];
            var PointZ2dInside = new double[n + 2];
            var PointX2dOutside = new double[n + 2];
            var PointY2dOutside = new double[n + 2];
            var PointZ2dOutside = new double[n + 2];

            // Full wall thickness; each face is offset by half of it.
            var t = ArchWallStoreAccess.GetHalfThickness(H) * 2d;
            // D and ND name points 1 and 2. The loop below looks for a third point that is not
            // collinear with them, so the three can define the wall plane.
            int D = 1;
            int ND = 2;
            double ND1X = px[1];
            double ND1Y = py[1];
            double ND1Z = pz[1];
            double ND2X = px[2];
            double ND2Y = py[2];
            double ND2Z = pz[2];
            double ND3X = 0, ND3Y = 0, ND3Z = 0;

            // For each other point, the code computes a ratio so that ND2−ND1 = other·(ND3−ND1),
            // with the Z ratio overriding X and Y when dz12 is non-zero. If the ratio doesn't hold
            // on all three axes, the point is off the line and the loop stops. Example: (0,0,0),
            // (4,0,0), (4,0,3) → other ends as 0/3 = 0, and 0·4 ≠ 4, so point 3 is kept. If every
            // point is collinear, ND3 is left as the last point.
            for (int WC = 1; WC <= n; WC++)
            {
                if (WC != D & WC != ND)
                {
                    ND3X = px[WC];
                    ND3Y = py[WC];
                    ND3Z = pz[WC];

                    double dx12 = (ND3X - ND1X);
                    double dy12 = (ND3Y - ND1Y);
                    double dz12 = (ND3Z - ND1Z);
                    double other = 0;
                    if (dx12 != 0) other = (ND2X - ND1X) / dx12;
                    if (dy12 != 0) other = (ND2Y - ND1Y) / dy12;
                    if (dz12 != 0) other = (ND2Z - ND1Z) / dz12;

                    int finished = 0;
                    // Uses exact floating-point equality, so the collinearity test has no
                    // tolerance.
                    if (other * (dx12) == ND2X - ND1X & other * (dy12) == ND2Y - ND1Y & other * (dz12) == ND2Z - ND1Z) finished = 1;

                    if (finished == 0)
                    {
                        break;
                    }
                }
            }

            // A7–A9 are the cross product (ND2−ND1)×(ND3−ND1), a normal to the wall plane.
            double A1 = ND2X - ND1X;
            double A2 = ND3X - ND1X;
            double A3 = ND2Y - ND1Y;
            double A4 = ND3Y - ND1Y;
            double A5 = ND2Z - ND1Z;
            double A6 = ND3Z - ND1Z;
            double A7 = A3 * A6 - A5 * A4;
            double A8 = A5 * A2 - A1 * A6;
            double A9 = A1 * A4 - A3 * A2;
            double A10 = -A7 * ND1X - A8 * ND1Y - A9 * ND1Z;
            // Scales the normal so that adding A7·A12, A8·A12, A9·A12 moves a point exactly t/2.
            // Example: with the points above, the normal is (0,−12,0); for t=0.2, A11 = 0.1/12,
            // giving a Y offset of −0.1 for the inside face and +0.1 for the outside face.
            double A11 = t / 2 / Math.Sqrt(Math.Pow(A7, 2) + Math.Pow(A8, 2) + Math.Pow(A9, 2));
            double A12 = A11;

            // By default the inside face uses layer 1 and the outside face uses layer
            // LayersNumber, held in Inverse. When the shell's Inversed equals 1 the two are
            // swapped: the inside face gets the last layer and the outside face gets layer 1.
            Order = 0;
            Layer = 1;
            Inverse = 0;
            if (ArchWallStoreAccess.TryGetArchWall(H, out var arc) && arc != null) Inverse = arc.LayersNumber;
            if (ShellArchStoreAccess.EnsureShellArch(M).Inversed == 1)
            {
                Inverse = 1;
                Layer = arc != null ? arc.LayersNumber : 0;
            }

            // Material 0 is used when the section has no arch-wall record.
            Material = arc != null ? ArchWallStoreAccess.GetLayerMaterial(arc, Layer, false) : 0;

            // Each component repeats the material lookup, and a missing material yields 0 for that
            // component.
            R = MaterialStoreAccess.TryGetMaterial(Material, out var matR) && matR != null ? matR.ColorR : 0;
            G = (MaterialStoreAccess.TryGetMaterial(Material, out var matG) && matG != null ? matG.ColorG : 0);
            B = (MaterialStoreAccess.TryGetMaterial(Material, out var matB) && matB != null ? matB.ColorB : 0);
            Transparency = MaterialStoreAccess.TryGetMaterial(Material, out var matTrn) && matTrn != null ? matTrn.Transparency : 0;
            Txtr = (MaterialStoreAccess.TryGetMaterial(Material, out var matTxtr) && matTxtr != null ? matTxtr.Texture : 0);
            // The count is incremented first, so the new face's slot is the new
            // SurfaceArchWall.Number.
            SurfaceArchWall.Number = SurfaceArchWall.Number + 1;
            SurfaceArchWall.InShellArch[SurfaceArchWall.Number] = M;
            SurfaceArchWall.Selected[SurfaceArchWall.Number] = ShellArchStoreAccess.EnsureShellArch(M).Selected;
            SurfaceArchWall.Visible[SurfaceArchWall.Number] = ShellArchStoreAccess.EnsureShellArch(M).Visible;
            // Order numbers this shell's faces from 1, with the inside face first.
            Order = Order + 1;
            SurfaceArchWall.Order[SurfaceArchWall.Number] = Order;
            PointNumbers = n;
            SurfaceArchWall.PointNumbers[SurfaceArchWall.Number] = PointNumbers;
            // The inside face is the profile shifted along +normal by t/2, point for point.
            for (int o = 1; o <= n; o++)
            {
                ND1X = px[o];
                ND1Y = py[o];
                ND1Z = pz[o];
                PointX2dInside[o] = ND1X + A7 * A12;
                PointY2dInside[o] = ND1Y + A8 * A12;
                PointZ2dInside[o] = ND1Z + A9 * A12;
                SurfaceArchWall.XReal[SurfaceArchWall.Number, o] = PointX2dInside[o];
                SurfaceArchWall.YReal[SurfaceArchWall.Number, o] = PointY2dInside[o];
                SurfaceArchWall.ZReal[SurfaceArchWall.Number, o] = PointZ2dInside[o];
            }

            {
                // Type 10 marks a face whose consecutive points all share one Z, and 20 marks one
                // whose Z changes. Example: z values 0,0,3,3 → 20. The closing edge from the last
                // point back to the first is not compared.
                Type = 10;
                int so = SurfaceArchWall.PointNumbers[SurfaceArchWall.Number];
                for (int o = 1; o <= so; o++)
                {
                    if (o < so)
                    {
                        if (SurfaceArchWall.ZReal[SurfaceArchWall.Number, o] != SurfaceArchWall.ZReal[SurfaceArchWall.Number, o + 1]) Type = 20;
                    }
                }
            }

            SurfaceArchWall.Type[SurfaceArchWall.Number] = Type;
            SurfaceArchWall.ColorR[SurfaceArchWall.Number] = R;
            SurfaceArchWall.ColorG[SurfaceArchWall.Number] = G;
            SurfaceArchWall.ColorB[SurfaceArchWall.Number] = B;
            SurfaceArchWall.Transparency[SurfaceArchWall.Number] = Transparency;
            SurfaceArchWall.Texture[SurfaceArchWall.Number] = Txtr;

            // Kept because R..Txtr are overwritten for the outer face, and the opening cut needs
            // both sets.
            int innerR = R, innerG = G, innerB = B, innerTrn = Transparency, innerTxtr = Txtr;

            // inside surface done

            SurfaceArchWall.Number = SurfaceArchWall.Number + 1;
            // The outer face takes the next slot, so after this block the inner face is at
            // Number−1 and the outer face at Number.
            SurfaceArchWall.InShellArch[SurfaceArchWall.Number] = M;
            SurfaceArchWall.Selected[SurfaceArchWall.Number] = ShellArchStoreAccess.EnsureShellArch(M).Selected;
            SurfaceArchWall.Visible[SurfaceArchWall.Number] = ShellArchStoreAccess.EnsureShellArch(M).Visible;
            Order = Order + 1;
            SurfaceArchWall.Order[SurfaceArchWall.Number] = Order;
            PointNumbers = n;
            SurfaceArchWall.PointNumbers[SurfaceArchWall.Number] = PointNumbers;
            // The same magnitude with a negative sign shifts the outer face to the opposite side
            // of the plane.
            A12 = -(t / 2d) / (Math.Sqrt(Math.Pow(A7, 2) + Math.Pow(A8, 2) + Math.Pow(A9, 2)));
            for (int o = 1; o <= n; o++)
            {
                ND1X = px[o];
                ND1Y = py[o];
                ND1Z = pz[o];
                PointX2dOutside[o] = ND1X + A7 * A12;
                PointY2dOutside[o] = ND1Y + A8 * A12;
                PointZ2dOutside[o] = ND1Z + A9 * A12;
                SurfaceArchWall.XReal[SurfaceArchWall.Number, o] = PointX2dOutside[o];
                SurfaceArchWall.YReal[SurfaceArchWall.Number, o] = PointY2dOutside[o];
                SurfaceArchWall.ZReal[SurfaceArchWall.Number, o] = PointZ2dOutside[o];
            }

            {
                Type = 10;
                int so = SurfaceArchWall.PointNumbers[SurfaceArchWall.Number];
                for (int o = 1; o <= so; o++)
                {
                    if (o < so)
                    {
                        if (SurfaceArchWall.ZReal[SurfaceArchWall.Number, o] != SurfaceArchWall.ZReal[SurfaceArchWall.Number, o + 1]) Type = 20;
                    }
                }
            }

            SurfaceArchWall.Type[SurfaceArchWall.Number] = Type;
            // The outer face's material comes from the layer index held in Inverse, which is
            // LayersNumber or 1 as chosen above.
            R = MaterialStoreAccess.TryGetMaterial(arc != null ? ArchWallStoreAccess.GetLayerMaterial(arc, Inverse, false) : 0, out var outMatR) && outMatR != null ? outMatR.ColorR : 0;
            G = (MaterialStoreAccess.TryGetMaterial(arc != null ? ArchWallStoreAccess.GetLayerMaterial(arc, Inverse, false) : 0, out var outMatG) && outMatG != null ? outMatG.ColorG : 0);
            B = (MaterialStoreAccess.TryGetMaterial(arc != null ? ArchWallStoreAccess.GetLayerMaterial(arc, Inverse, false) : 0, out var outMatB) && outMatB != null ? outMatB.ColorB : 0);
            Transparency = MaterialStoreAccess.TryGetMaterial(arc != null ? ArchWallStoreAccess.GetLayerMaterial(arc, Inverse, false) : 0, out var outMatTrn) && outMatTrn != null ? outMatTrn.Transparency : 0;
            Txtr = (MaterialStoreAccess.TryGetMaterial(arc != null ? ArchWallStoreAccess.GetLayerMaterial(arc, Inverse, false) : 0, out var outMatTxtr) && outMatTxtr != null ? outMatTxtr.Texture : 0);
            SurfaceArchWall.ColorR[SurfaceArchWall.Number] = R;
            SurfaceArchWall.ColorG[SurfaceArchWall.Number] = G;
            SurfaceArchWall.ColorB[SurfaceArchWall.Number] = B;
            SurfaceArchWall.Transparency[SurfaceArchWall.Number] = Transparency;
            SurfaceArchWall.Texture[SurfaceArchWall.Number] = Txtr;

            int outerR = R, outerG = G, outerB = B, outerTrn = Transparency, outerTxtr = Txtr;

            // outside surface done

            if (Myglobals.MergeArchWallCorners3D == 1 && t > 0 && n >= 4)
            {
                // Runs only when the global MergeArchWallCorners3D flag is 1, the wall has
                // positive thickness and the profile has at least 4 points. The miter edits the
                // inside and outside X/Y arrays in place.
                WallCornerMerge.ApplyArchWallPlanMiter3D(M, t * 0.5, PointX2dInside, PointY2dInside, PointX2dOutside, PointY2dOutside, n);
                // ii is the outer face slot and oo the inner one; only X and Y are copied back, so
                // the Z values stay as they were.
                int ii = SurfaceArchWall.Number;
                int oo = SurfaceArchWall.Number - 1;
                for (int k = 1; k <= n; k++)
                {
                    SurfaceArchWall.XReal[oo, k] = PointX2dInside[k];
                    SurfaceArchWall.YReal[oo, k] = PointY2dInside[k];
                    SurfaceArchWall.XReal[ii, k] = PointX2dOutside[k];
                    SurfaceArchWall.YReal[ii, k] = PointY2dOutside[k];
                }
            }

            // Fit the tops of the inside/outside faces to the roof so the wall sits flush under it.
            RoofWallClip.FitOffsetFaceTopsToRoof(sh, px, py, PointX2dInside, PointY2dInside, PointZ2dInside, n);
            // Both offset faces are fitted against the shell's plan points px/py, and their Z
            // arrays are changed in place.
            RoofWallClip.FitOffsetFaceTopsToRoof(sh, px, py, PointX2dOutside, PointY2dOutside, PointZ2dOutside, n);
            // si2 is the inner face slot and so2 the outer; the fitted Z values replace what was
            // stored.
            int so2 = SurfaceArchWall.Number, si2 = SurfaceArchWall.Number - 1;
            for (int k = 1; k <= n; k++)
            {
                SurfaceArchWall.ZReal[si2, k] = PointZ2dInside[k];
                SurfaceArchWall.ZReal[so2, k] = PointZ2dOutside[k];
            }

            // ── Openings: re-emit the two faces with the openings cut out.
            //    Falls back to the rectangular emission when no openings target this wall or
            //    the cut can't produce a valid result.
            var openings = ArchOpeningSupport.CollectOpenings(M);
            // Openings are applied only when the shell itself has exactly 4 points; this tests
            // sh.PointNumbers, not the display profile size n.
            var hasOpen = openings.Count > 0 && sh.PointNumbers == 4;
            if (hasOpen)
            {
                // Snapshot taken so the rectangular faces can be restored if the cut fails.
                int snapNum = SurfaceArchWall.Number;
                int snapOrder = Order;
                // Remove the two faces we just emitted; the cut path re-adds them.
                SurfaceArchWall.Number -= 2;
                // Only the counters are rewound; the two faces' data stay in the arrays. The cut
                // path continues numbering from the rewound Order, passed by reference.
                Order -= 2;
                if (!ArchOpeningSupport.EmitCutWallFromProfile(
                    M,
                    t,
                    n,
                    PointX2dInside, PointY2dInside, PointZ2dInside,
                    PointX2dOutside, PointY2dOutside, PointZ2dOutside,
                    innerR, innerG, innerB, innerTrn, innerTxtr,
                    outerR, outerG, outerB, outerTrn, outerTxtr,
                    openings,
                    ref Order))
                {
                    // Restoring the count brings back the already-written rectangular faces.
                    // Clearing hasOpen makes the side faces be emitted below.
                    SurfaceArchWall.Number = snapNum;
                    Order = snapOrder;
                    hasOpen = false;
                }
            }

            // Exposed side faces, emitted only when the wall was not cut for openings.
            if (!hasOpen)
            {
                // Side faces use a fixed tan colour with Transparency 255 and no texture, whatever
                // the layer materials are.
                R = Color.Tan.R; G = Color.Tan.G; B = Color.Tan.B; Transparency = 255;
                // One quad per profile edge, joining the inside and outside faces. The corner
                // order is inside o, inside o+1, outside o+1, outside o, with the last edge
                // wrapping to point 1. Example: n=4, o=4 → inside 4, inside 1, outside 1, outside
                // 4.
                for (int o = 1; o <= n; o++)
                {
                    SurfaceArchWall.Number = SurfaceArchWall.Number + 1;
                    SurfaceArchWall.InShellArch[SurfaceArchWall.Number] = M;
                    SurfaceArchWall.Selected[SurfaceArchWall.Number] = ShellArchStoreAccess.EnsureShellArch(M).Selected;
                    SurfaceArchWall.Visible[SurfaceArchWall.Number] = ShellArchStoreAccess.EnsureShellArch(M).Visible;
                    Order = Order + 1;
                    SurfaceArchWall.Order[SurfaceArchWall.Number] = Order;
                    SurfaceArchWall.PointNumbers[SurfaceArchWall.Number] = 4;
                    SurfaceArchWall.XReal[SurfaceArchWall.Number, 1] = PointX2dInside[o];
                    SurfaceArchWall.YReal[SurfaceArchWall.Number, 1] = PointY2dInside[o];
                    SurfaceArchWall.ZReal[SurfaceArchWall.Number, 1] = PointZ2dInside[o];
                    SurfaceArchWall.XReal[SurfaceArchWall.Number, 4] = PointX2dOutside[o];
                    SurfaceArchWall.YReal[SurfaceArchWall.Number, 4] = PointY2dOutside[o];
                    SurfaceArchWall.ZReal[SurfaceArchWall.Number, 4] = PointZ2dOutside[o];
                    if (o != n)
                    {
                        SurfaceArchWall.XReal[SurfaceArchWall.Number, 2] = PointX2dInside[o + 1];
                        SurfaceArchWall.YReal[SurfaceArchWall.Number, 2] = PointY2dInside[o + 1];
                        SurfaceArchWall.ZReal[SurfaceArchWall.Number, 2] = PointZ2dInside[o + 1];
                        SurfaceArchWall.XReal[SurfaceArchWall.Number, 3] = PointX2dOutside[o + 1];
                        SurfaceArchWall.YReal[SurfaceArchWall.Number, 3] = PointY2dOutside[o + 1];
                        SurfaceArchWall.ZReal[SurfaceArchWall.Number, 3] = PointZ2dOutside[o + 1];
                    }
                    else
                    {
                        SurfaceArchWall.XReal[SurfaceArchWall.Number, 2] = PointX2dInside[1];
                        SurfaceArchWall.YReal[SurfaceArchWall.Number, 2] = PointY2dInside[1];
                        SurfaceArchWall.ZReal[SurfaceArchWall.Number, 2] = PointZ2dInside[1];
                        SurfaceArchWall.XReal[SurfaceArchWall.Number, 3] = PointX2dOutside[1];
                        SurfaceArchWall.YReal[SurfaceArchWall.Number, 3] = PointY2dOutside[1];
                        SurfaceArchWall.ZReal[SurfaceArchWall.Number, 3] = PointZ2dOutside[1];
                    }
                    {
                        // Same Type rule as the main faces: 20 if any consecutive corner pair
                        // differs in Z.
                        Type = 10;
                        int so = SurfaceArchWall.PointNumbers[SurfaceArchWall.Number];
                        for (int o2 = 1; o2 <= so; o2++)
                        {
                            if (o2 < so)
                            {
                                if (SurfaceArchWall.ZReal[SurfaceArchWall.Number, o2] != SurfaceArchWall.ZReal[SurfaceArchWall.Number, o2 + 1]) Type = 20;
                            }
                        }
                    }
                    SurfaceArchWall.Type[SurfaceArchWall.Number] = Type;
                    SurfaceArchWall.ColorR[SurfaceArchWall.Number] = R;
                    SurfaceArchWall.ColorG[SurfaceArchWall.Number] = G;
                    SurfaceArchWall.ColorB[SurfaceArchWall.Number] = B;
                    SurfaceArchWall.Transparency[SurfaceArchWall.Number] = Transparency;
                    SurfaceArchWall.Texture[SurfaceArchWall.Number] = 0;
                }
            }
        }

        /// <summary>Rebuilds all open-wall quads; merges the shell-closing core prism for multi-segment arch walls.</summary>
        public static void MakeAllSurfaceArchWalls()
        {
            // When roofs exist but none has been meshed, roof surfaces are built instead and this
            // method returns without rebuilding any wall faces.
            if (Roof.Number > 0 && SurfaceRoof.Number <= 0)
            {
                MakeAllSurfaceRoofs();
                return;
            }

            // Clipping to roofs runs before the count is reset, so each shell's display profile
            // already reflects the roofs. The core prisms are appended after all shells, and the
            // stamp is recorded last.
            RoofWallClip.ClipAllArchWallsToRoofs();
            SurfaceArchWall.Number = 0;
            for (int i = 1; i <= ShellArch.Number; i++) MakeSurfaceArchWalls(i);
            WallCornerMerge.AppendArchJoinCorePrisms3D();
            _gdiArchWallRoofClipStamp = ComputeGdiArchWallRoofClipStamp();
        }

        /// <summary>True when the surface-wall cache matches the model's surface-wall face count.</summary>
        public static bool SurfaceArchWallCacheCoversAllArchWalls()
        {
            // No shells means nothing to cover. Shells with zero cached faces never match.
            // Otherwise the cache is complete only when the model's face count equals
            // SurfaceArchWall.Number.
            if (ShellArch.Number <= 0) return true;
            if (SurfaceArchWall.Number <= 0) return false;
            return StructuralModelStore.Instance.Model.SurfaceArchWallFaces.Count == SurfaceArchWall.Number;
        }

        /// <summary>
        /// Returns 0 without adding when architectural edits are not allowed, or when an existing
        /// shell matches the temporary points. Otherwise it returns the new shell's 1-based index.
        /// The duplicate test compares the first four points within 0.01 on each axis, both in the
        /// same order (s1) and with pairs 1↔2 and 3↔4 swapped (s2).
        /// </summary>
        public static int addArchWall(int hala, bool rebuildSurfaces = true)
        {
            if (!ArchOpeningSupport.CanMutateArchitecturalElements()) return 0;
            double accurcy = 0.01;
            int Answer;
            for (int i = 1; i <= ShellArch.Number; i++)
            {
                int s1 = 0;
                int s2 = 0;
                int s3 = 0;
                for (int j = 1; j <= 4; j++)
                {
                    if (Math.Abs(ShellArchStoreAccess.EnsureShellArch(i).PointXReal[j] - Myglobals.PointXTemp[j]) <= accurcy & Math.Abs(ShellArchStoreAccess.EnsureShellArch(i).PointYReal[j] - Myglobals.PointYTemp[j]) <= accurcy & Math.Abs(ShellArchStoreAccess.EnsureShellArch(i).PointZReal[j] - Myglobals.PointZTemp[j]) <= accurcy)
                    {
                        s1 = s1 + 1;
                    }
                    // s3 maps j to its swapped partner. Example: existing (0,0,0), (5,0,0),
                    // (5,0,3), (0,0,3) against new (5,0,0), (0,0,0), (0,0,3), (5,0,3) gives s2 =
                    // 4, so the new wall is rejected.
                    if (j == 1) s3 = 2;
                    if (j == 2) s3 = 1;
                    if (j == 3) s3 = 4;
                    if (j == 4) s3 = 3;
                    if (Math.Abs(ShellArchStoreAccess.EnsureShellArch(i).PointXReal[j] - Myglobals.PointXTemp[s3]) <= accurcy & Math.Abs(ShellArchStoreAccess.EnsureShellArch(i).PointYReal[j] - Myglobals.PointYTemp[s3]) <= accurcy & Math.Abs(ShellArchStoreAccess.EnsureShellArch(i).PointZReal[j] - Myglobals.PointZTemp[s3]) <= accurcy)
                    {
                        s2 = s2 + 1;
                    }
                }

                if (s1 == 4 || s2 == 4) return 0;
            }

            // The count is raised before EnsureShellArch is called with it, so the new shell goes
            // into the next 1-based slot.
            ShellArch.Number = ShellArch.Number + 1;
            ShellArchStoreAccess.EnsureShellArch(ShellArch.Number).PointNumbers = Myglobals.PointNumbersTemp;
            for (int i = 1; i <= ShellArchStoreAccess.EnsureShellArch(ShellArch.Number).PointNumbers; i++)
            {
                ShellArchStoreAccess.EnsureShellArch(ShellArch.Number).PointXReal[i] = Myglobals.PointXTemp[i];
                ShellArchStoreAccess.EnsureShellArch(ShellArch.Number).PointYReal[i] = Myglobals.PointYTemp[i];
                ShellArchStoreAccess.EnsureShellArch(ShellArch.Number).PointZReal[i] = Myglobals.PointZTemp[i];
            }
            // Section and inversion come from the current draw settings in ArchWallS, and a new
            // shell starts unselected.
            ShellArchStoreAccess.EnsureShellArch(ShellArch.Number).SectionIndex = ArchWallS.SelectedToDraw;
            ShellArchStoreAccess.EnsureShellArch(ShellArch.Number).Inversed = ArchWallS.ShellArchInversed;
            ShellArchStoreAccess.EnsureShellArch(ShellArch.Number).Selected = 0;
            // Record roof-clip intent and level binding from the drawn geometry.
            RoofWallClip.CaptureIntentFromCurrentTops(ShellArchStoreAccess.EnsureShellArch(ShellArch.Number));
            // Level binding runs after the roof-clip intent is captured from the same drawn tops.
            ArchWallLevelBinding.BindFromGeometry(ShellArchStoreAccess.EnsureShellArch(ShellArch.Number));
            Answer = ShellArch.Number;
            // Passing false lets a caller add several walls and rebuild the faces once.
            if (rebuildSurfaces) MakeAllSurfaceArchWalls();
            return Answer;
        }

        /// <summary>
        /// Does nothing when architectural edits are not allowed. When
        /// Myglobals.forLoadnewStairForm is 0 it appends a new stair; otherwise it overwrites the
        /// stair at Stair.SelectedforProp. Either way, the points come from the temporary buffers
        /// and are followed by corner computation and meshing.
        /// </summary>
        public static void addStair(int hala, int section, double StairWidth, double AllZ, int StepsNumber, double StepHeight, double StepWidth)
        {
            if (!ArchOpeningSupport.CanMutateArchitecturalElements()) return;
            var __form = MainForm.TryGetMainForm();
            int PointNumbers = Myglobals.PointNumbersTemp;
            if (Myglobals.forLoadnewStairForm == 0)
            {
                // The count is raised first, so the new stair is stored at the new Stair.Number.
                Stair.Number = Stair.Number + 1;
                var se = new StairElements();
                se.PointNumbers = PointNumbers;
                for (int i = 1; i <= PointNumbers; i++)
                {
                    se.PointXR[i] = Myglobals.PointXTemp[i];
                    se.PointYR[i] = Myglobals.PointYTemp[i];
                    se.PointZR[i] = Myglobals.PointZTemp[i];
                }
                se.Section = section;
                se.Width = StairWidth;
                se.Height = AllZ;
                se.StepsNumber = StepsNumber;
                se.StepHeight = StepHeight;
                se.StepWidth = StepWidth;
                se.PickPoint = StairSection.PickPointToDraw;
                __form.StairElement[Stair.Number] = se;
                CalculatStairPoints(Stair.Number);
                // Second argument 0 on the add path; the edit path below passes 1.
                MakeSurfaceStairs(Stair.Number, 0);
            }
            else
            {
                // Editing the stair selected for properties.
                int j = Stair.SelectedforProp;
                __form.StairElement[j].PointNumbers = PointNumbers;
                for (int i = 1; i <= PointNumbers; i++)
                {
                    __form.StairElement[j].PointXR[i] = Myglobals.PointXTemp[i];
                    __form.StairElement[j].PointYR[i] = Myglobals.PointYTemp[i];
                    __form.StairElement[j].PointZR[i] = Myglobals.PointZTemp[i];
                }
                __form.StairElement[j].Section = section;
                __form.StairElement[j].Width = StairWidth;
                __form.StairElement[j].Height = AllZ;
                __form.StairElement[j].StepsNumber = StepsNumber;
                __form.StairElement[j].StepHeight = StepHeight;
                __form.StairElement[j].StepWidth = StepWidth;
                __form.StairElement[j].PickPoint = StairSection.PickPointToDraw;
                CalculatStairPoints(j);
                MakeSurfaceStairs(j, 1);
            }
        }
        /// <summary>
        /// For each segment from point j to j+1, writes four corners into
        /// PointX3dsubR/PointY3dsubR/PointZ3dsubR[j, 1..4]. Corners 1 and 2 lie offsetHigh to one
        /// side at the start and end, and corners 4 and 3 lie offsetLow to the other side. Corners
        /// 1 and 4 take the start point's Z, and 2 and 3 the end point's Z.
        /// </summary>
        public static void CalculatStairPoints(int i)
        {
            var __form = MainForm.TryGetMainForm();
            // Builds the corner points of each segment (j → j+1); the last point starts no segment.
            for (int j = 1; j <= __form.StairElement[i].PointNumbers; j++)
            {
                double x1 = __form.StairElement[i].PointXR[j];
                double y1 = __form.StairElement[i].PointYR[j];
                double z1 = __form.StairElement[i].PointZR[j];
                double x2 = __form.StairElement[i].PointXR[j + 1];
                double y2 = __form.StairElement[i].PointYR[j + 1];
                double z2 = __form.StairElement[i].PointZR[j + 1];

                // Offset perpendicular to the segment direction in plan.
                double ang = Math.Atan2(y2 - y1, x2 - x1);
                // With phi = π/2 − ang, the vector (cos phi, −sin phi) equals (sin ang, −cos ang),
                // the right-hand perpendicular of the segment direction. Example: a segment along
                // +x gives ang=0, so corner 1 is at y1 − offsetHigh and corner 4 at y1 +
                // offsetLow, with x unchanged.
                double phi = Math.PI / 2 - ang;
                // The two side extents come from StairSection.GetWidthExtents for this stair's
                // Width and PickPoint.
                StairSection.GetWidthExtents(__form.StairElement[i].Width, __form.StairElement[i].PickPoint, out double offsetHigh, out double offsetLow);
                // offsetHigh goes to corners 1/2, offsetLow to corners 4/3.
                if (j != __form.StairElement[i].PointNumbers)
                {
                    double X1 = x1 + offsetHigh * Math.Cos(phi);
                    double Y1 = y1 - offsetHigh * Math.Sin(phi);
                    double X2 = x1 - offsetLow * Math.Cos(phi);
                    double Y2 = y1 + offsetLow * Math.Sin(phi);
                    double Z1 = z1;
                    __form.StairElement[i].PointX3dsubR[j, 1] = X1;
                    __form.StairElement[i].PointY3dsubR[j, 1] = Y1;
                    __form.StairElement[i].PointZ3dsubR[j, 1] = Z1;
                    __form.StairElement[i].PointX3dsubR[j, 4] = X2;
                    __form.StairElement[i].PointY3dsubR[j, 4] = Y2;
                    __form.StairElement[i].PointZ3dsubR[j, 4] = Z1;
                    X1 = x2 + offsetHigh * Math.Cos(phi);
                    Y1 = y2 - offsetHigh * Math.Sin(phi);
                    X2 = x2 - offsetLow * Math.Cos(phi);
                    Y2 = y2 + offsetLow * Math.Sin(phi);
                    double Z2 = z2;
                    __form.StairElement[i].PointX3dsubR[j, 2] = X1;
                    __form.StairElement[i].PointY3dsubR[j, 2] = Y1;
                    __form.StairElement[i].PointZ3dsubR[j, 2] = Z2;
                    __form.StairElement[i].PointX3dsubR[j, 3] = X2;
                    __form.StairElement[i].PointY3dsubR[j, 3] = Y2;
                    __form.StairElement[i].PointZ3dsubR[j, 3] = Z2;
                }
            }
        }

        /// <summary>
        /// Recomputes Height, StepWidth and StepHeight from the stair's points in StairStoreAccess,
        /// then marks the model dirty. It returns without changes for an index outside
        /// 1..Stair.Number, a missing stair, fewer than 2 points, or a rise or sloped plan length
        /// under 0.01.
        /// </summary>
        public static void RecalculateStairFlightMetrics(int i)
        {
            if (i < 1 || i > Stair.Number) return;
            if (!MIBEZO.Core.Model.StairStoreAccess.TryGetStair(i, out var st) || st == null) return;
            int pn = st.PointNumbers;
            if (pn < 2) return;
            // zmin and zmax span all points, not just the sloped segments, so rise is the full
            // height range.
            double zmin = st.PointZR[1], zmax = st.PointZR[1];
            double horizM = 0;
            for (int k = 1; k <= pn; k++)
            {
                if (st.PointZR[k] > zmax) zmax = st.PointZR[k];
                if (st.PointZR[k] < zmin) zmin = st.PointZR[k];
            }
            // Horizontal edges are skipped. horizM sums the plan lengths of all sloped segments.
            for (int k = 1; k < pn; k++)
            {
                if (Math.Abs(st.PointZR[k] - st.PointZR[k + 1]) <= 1e-6) continue; // horizontal edge
                horizM += Length2D(st.PointXR[k], st.PointYR[k], st.PointXR[k + 1], st.PointYR[k + 1]);
            }
            double rise = zmax - zmin;
            // Example: a flat landing (0,0,0)→(1,0,0), then a slope (1,0,0)→(4,0,2), with 10 steps
            // → horizM=3, rise=2, StepWidth=0.3, StepHeight=0.2.
            if (horizM < 0.01 || rise < 0.01) return;
            int ns = st.StepsNumber;
            // A non-positive step count is treated as 1, so the divisions below never divide by
            // zero.
            if (ns < 1) ns = 1;
            st.Height = rise;                 // flight rise (drives tread slab thickness etc.)
            st.StepWidth = horizM / ns;       // tread depth: horizontal length / steps
            st.StepHeight = rise / ns;        // riser height: rise / steps (same ns as depth)
            // Runs only when the metrics were actually rewritten; every early return skips it.
            MIBEZO.Core.Model.StructuralModelStore.Instance.MarkDirty();
        }
    }
}
