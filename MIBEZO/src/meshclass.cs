/*
 * Cuts concrete outlines into fibres. DoMeshPlease reads each outline from the 1-based ShapePoint
 * arrays. For every mesh line in turn, it replaces each piece by its parts left and right of that
 * line, so after all lines each piece lies in a single mesh cell. Each surviving piece goes into
 * the Aria*F arrays with its centroid, marked core when that centroid falls inside any tie
 * outline, and also becomes a row of the shared Globals.FIBER table, which every call replaces.
 * The self-tests build small sections, mesh them and check areas read back from that table.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Fibre mesher of the section designer. Input: the concrete outlines (ShapePoint*, 1-based
    /// corners), the tie outlines (TiePoint*) and the mesh lines (Line*Real, 1..AllLine: grid,
    /// outline and tie lines). Every outline is cut along each mesh line (the segment's full
    /// line); each resulting piece is one fibre (area) with its polygon (AriaPoint*F), centroid
    /// (AriaCenter*F) and type (AriaTypeF: 1 inside a tie, the confined core; 2 cover).
    /// DoMeshPlease also writes Globals.FIBER rows {area, x, y, core flag}.
    /// </summary>
    public class meshclass
    {
        /// <summary>
        /// Every array below has one slot more than its limit because the mesher counts from 1 and
        /// never reads or writes slot 0.
        /// </summary>
        public const int MaxLines = 4000;
        public const int MaxShapes = 100;
        public const int MaxShapePoints = 40;
        public const int MaxAreas = 20000;
        public const int MaxAreaPoints = 40;

        /// <summary>
        /// Lines are read from slots 1..AllLine, and a count above MaxLines is clamped when
        /// meshing.
        /// </summary>
        public int AllLine;
        public double[] LineX1Real = new double[MaxLines + 1];
        public double[] LineY1Real = new double[MaxLines + 1];
        public double[] LineX2Real = new double[MaxLines + 1];
        public double[] LineY2Real = new double[MaxLines + 1];

        public int ShapeNumbers;
        public double[] ShapeType = new double[MaxShapes + 1];
        public double[,] ShapePointX = new double[MaxShapes + 1, MaxShapePoints + 1];
        public double[,] ShapePointY = new double[MaxShapes + 1, MaxShapePoints + 1];

        public int TieNumbers;
        public double[] TieType = new double[MaxShapes + 1];
        public double[,] TiePointX = new double[MaxShapes + 1, MaxShapePoints + 1];
        public double[,] TiePointY = new double[MaxShapes + 1, MaxShapePoints + 1];

        /// <summary>
        /// Fibre i uses slot i of the arrays below, and AriaPointNoF[i] tells how many corner
        /// slots, from 1, hold its polygon.
        /// </summary>
        public int AriaNoF;
        public int[] AriaPointNoF = new int[MaxAreas + 1];
        public double[,] AriaPointXF = new double[MaxAreas + 1, MaxAreaPoints + 1];
        public double[,] AriaPointYF = new double[MaxAreas + 1, MaxAreaPoints + 1];
        public double[] AriaCenterXF = new double[MaxAreas + 1];
        public double[] AriaCenterYF = new double[MaxAreas + 1];
        public int[] AriaTypeF = new int[MaxAreas + 1];

        private const double Eps = 1e-9;

        /// <summary>
        /// Meshes every outline with 3 or more corners (corners 1 up to the last non-zero slot)
        /// and fills the Aria* arrays and Globals.FIBER.
        /// </summary>
        public void DoMeshPlease()
        {
            List<List<double[]>> pieces = new List<List<double[]>>();
            for (int s = 1; s <= ShapeNumbers && s <= MaxShapes; s++)
            {
                List<double[]> poly = ReadOutline(ShapePointX, ShapePointY, s);
                if (poly.Count >= 3) pieces.Add(poly);
            }
            int lines = Math.Min(AllLine, MaxLines);
            for (int l = 1; l <= lines; l++)
            {
                double ax = LineX1Real[l], ay = LineY1Real[l], bx = LineX2Real[l], by = LineY2Real[l];
                // When a equals b, Cross is zero for every point, so both Clip calls would return
                // the whole piece and it would be stored twice.
                if (Math.Abs(bx - ax) + Math.Abs(by - ay) < Eps) continue;
                List<List<double[]>> next = new List<List<double[]>>(pieces.Count * 2);
                foreach (List<double[]> p in pieces)
                {
                    // Example: for square 0..400 and line (100,0)-(100,400), Cross is
                    // -400·(x-100), so this call keeps x ≤ 100 and cuts edge (0,0)-(400,0) at t =
                    // 40000/160000 = 0.25, giving (100,0).
                    List<double[]> left = Clip(p, ax, ay, bx, by, 1.0);
                    List<double[]> right = Clip(p, ax, ay, bx, by, -1.0);
                    // If a line misses or only touches a piece, one side has under three corners
                    // or zero area and is dropped, so the piece passes through unchanged.
                    if (Math.Abs(Area(left)) > Eps) next.Add(left);
                    if (Math.Abs(Area(right)) > Eps) next.Add(right);
                }
                pieces = next;
            }

            List<List<double[]>> ties = new List<List<double[]>>();
            for (int t = 1; t <= TieNumbers && t <= MaxShapes; t++)
            {
                List<double[]> poly = ReadOutline(TiePointX, TiePointY, t);
                if (poly.Count >= 3) ties.Add(poly);
            }

            AriaNoF = 0;
            List<double[]> fibres = new List<double[]>();
            foreach (List<double[]> p in pieces)
            {
                // Pieces past MaxAreas are neither stored nor added to fibres, so the Aria arrays
                // and FIBER rows stay in step.
                if (AriaNoF >= MaxAreas) break;
                double a = Area(p);
                if (Math.Abs(a) <= Eps) continue;
                double cx, cy;
                Centroid(p, a, out cx, out cy);
                bool core = false;
                // A piece is classed by its centroid alone, so one that straddles a tie edge
                // counts wholly as core or cover; adding the tie edges as mesh lines, as
                // SelfTestInsetCore does, keeps pieces from straddling.
                foreach (List<double[]> t in ties) if (Inside(t, cx, cy)) { core = true; break; }
                AriaNoF++;
                int n = Math.Min(p.Count, MaxAreaPoints);
                AriaPointNoF[AriaNoF] = n;
                for (int k = 0; k < n; k++) { AriaPointXF[AriaNoF, k + 1] = p[k][0]; AriaPointYF[AriaNoF, k + 1] = p[k][1]; }
                AriaCenterXF[AriaNoF] = cx;
                AriaCenterYF[AriaNoF] = cy;
                AriaTypeF[AriaNoF] = core ? 1 : 2;
                // Area is made absolute so corner order does not matter, and the last column is
                // 1.0 for core and 0.0 for cover, matching AriaTypeF 1 and 2.
                fibres.Add(new[] { Math.Abs(a), cx, cy, core ? 1.0 : 0.0 });
            }
            // A fresh array replaces Globals.FIBER, so rows from an earlier call are gone even
            // when no fibre is produced.
            double[,] fiber = new double[fibres.Count, 4];
            for (int i = 0; i < fibres.Count; i++)
                for (int c = 0; c < 4; c++) fiber[i, c] = fibres[i][c];
            Globals.FIBER = fiber;
        }

        // Corners 1..last non-zero slot; a closing repeat of corner 1 is dropped.
        private static List<double[]> ReadOutline(double[,] xs, double[,] ys, int row)
        {
            // last becomes the highest slot with a non-zero coordinate.
            int last = 0;
            for (int k = 1; k <= MaxShapePoints; k++)
                if (Math.Abs(xs[row, k]) > Eps || Math.Abs(ys[row, k]) > Eps) last = k;
            List<double[]> poly = new List<double[]>();
            for (int k = 1; k <= last; k++)
            {
                // A closed outline 1,2,3,4,1 becomes corners 1..4, and slots after the repeat are
                // ignored.
                if (k > 1 && Math.Abs(xs[row, k] - xs[row, 1]) < Eps && Math.Abs(ys[row, k] - ys[row, 1]) < Eps) break;
                poly.Add(new[] { xs[row, k], ys[row, k] });
            }
            return poly;
        }

        // Keeps the part of the polygon on one side of the line through a and b (side +1 left,
        // -1 right), Sutherland-Hodgman style.
        private static List<double[]> Clip(List<double[]> poly, double ax, double ay, double bx, double by, double side)
        {
            List<double[]> outp = new List<double[]>();
            int n = poly.Count;
            for (int i = 0; i < n; i++)
            {
                // Point p is kept when it is on the chosen side or within Eps of the line. A
                // crossing is added only when p and q lie strictly on opposite sides, so a corner
                // lying on the line is added once.
                double[] p = poly[i], q = poly[(i + 1) % n];
                double sp = side * Cross(ax, ay, bx, by, p[0], p[1]);
                double sq = side * Cross(ax, ay, bx, by, q[0], q[1]);
                if (sp >= -Eps) outp.Add(p);
                if ((sp > Eps && sq < -Eps) || (sp < -Eps && sq > Eps))
                {
                    // sp and sq have opposite signs here, so sp - sq is never zero, t lies between
                    // 0 and 1, and the new point is where the signed distance reaches zero.
                    double t = sp / (sp - sq);
                    outp.Add(new[] { p[0] + t * (q[0] - p[0]), p[1] + t * (q[1] - p[1]) });
                }
            }
            return outp;
        }

        /// <summary>
        /// Gives twice the signed area of triangle a, b, p: positive when p is left of the
        /// direction a→b, negative on the right and zero on the line.
        /// </summary>
        private static double Cross(double ax, double ay, double bx, double by, double px, double py)
        {
            return (bx - ax) * (py - ay) - (by - ay) * (px - ax);
        }

        /// <summary>
        /// Shoelace sum giving the signed area, positive for counterclockwise corners.
        /// </summary>
        private static double Area(List<double[]> p)
        {
            if (p == null || p.Count < 3) return 0.0;
            double a = 0;
            for (int i = 0; i < p.Count; i++)
            {
                double[] u = p[i], v = p[(i + 1) % p.Count];
                a += u[0] * v[1] - v[0] * u[1];
            }
            return a / 2.0;
        }

        /// <summary>
        /// area is the signed value from Area, so clockwise corners make both the sums and the area
        /// negative and the signs cancel; it must be non-zero, which DoMeshPlease checks first.
        /// </summary>
        private static void Centroid(List<double[]> p, double area, out double cx, out double cy)
        {
            cx = 0; cy = 0;
            for (int i = 0; i < p.Count; i++)
            {
                double[] u = p[i], v = p[(i + 1) % p.Count];
                double c = u[0] * v[1] - v[0] * u[1];
                cx += (u[0] + v[0]) * c;
                cy += (u[1] + v[1]) * c;
            }
            cx /= 6.0 * area;
            cy /= 6.0 * area;
        }

        private static bool Inside(List<double[]> poly, double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                double xi = poly[i][0], yi = poly[i][1], xj = poly[j][0], yj = poly[j][1];
                // Even-odd test along a ray toward +x. A horizontal edge fails the first
                // condition, so its zero height is never divided by.
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi) inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// Sums column 0 of the shared Globals.FIBER, that is, the fibre areas from whichever
        /// DoMeshPlease call ran last.
        /// </summary>
        private static double TotalArea(meshclass m)
        {
            double a = 0;
            for (int i = 0; i < Globals.FIBER.GetLength(0); i++) a += Globals.FIBER[i, 0];
            return a;
        }

        /// <summary>
        /// An L outline (re-entrant corner) cut by a 4 × 4 grid: the fibres must add up to the L's
        /// area and every fibre centre must lie inside the L.
        /// </summary>
        public static bool SelfTestReEntrantLCorners(out string detail)
        {
            meshclass m = new meshclass();
            double[] lx = { 0, 400, 400, 150, 150, 0 }, ly = { 0, 0, 150, 150, 400, 400 };
            m.ShapeNumbers = 1; m.ShapeType[1] = 1.0;
            for (int k = 0; k < 6; k++) { m.ShapePointX[1, k + 1] = lx[k]; m.ShapePointY[1, k + 1] = ly[k]; }
            // Only grid lines at 100, 200 and 300 are added; the L's own outline already bounds
            // every piece.
            int n = 0;
            for (int k = 1; k < 4; k++)
            {
                n++; m.LineX1Real[n] = k * 100; m.LineY1Real[n] = 0; m.LineX2Real[n] = k * 100; m.LineY2Real[n] = 400;
                n++; m.LineX1Real[n] = 0; m.LineY1Real[n] = k * 100; m.LineX2Real[n] = 400; m.LineY2Real[n] = k * 100;
            }
            m.AllLine = n;
            m.DoMeshPlease();
            // The L is a 400 × 150 base plus a 150 × 250 arm: 60000 + 37500 = 97500, with a
            // relative tolerance of about 0.1.
            double expected = 400 * 150 + 150 * 250;
            double total = TotalArea(m);
            List<double[]> l = new List<double[]>();
            for (int k = 0; k < 6; k++) l.Add(new[] { lx[k], ly[k] });
            for (int i = 1; i <= m.AriaNoF; i++)
                if (!Inside(l, m.AriaCenterXF[i], m.AriaCenterYF[i]))
                {
                    detail = "fibre " + i + " centre lies outside the L";
                    return false;
                }
            detail = "area " + total.ToString("0.###") + " of " + expected.ToString("0.###") + ", " + m.AriaNoF + " fibres";
            return Math.Abs(total - expected) < 1e-6 * expected;
        }

        /// <summary>
        /// A tie inset 50 from a 400 × 400 outline: the core fibres must add up to the tie's area.
        /// </summary>
        public static bool SelfTestInsetCore(out string detail)
        {
            meshclass m = Square(400);
            m.TieNumbers = 1; m.TieType[1] = 1.0;
            double[] tx = { 50, 350, 350, 50 }, ty = { 50, 50, 350, 350 };
            int n = m.AllLine;
            for (int k = 0; k < 4; k++)
            {
                m.TiePointX[1, k + 1] = tx[k]; m.TiePointY[1, k + 1] = ty[k];
                n++; m.LineX1Real[n] = tx[k]; m.LineY1Real[n] = ty[k]; m.LineX2Real[n] = tx[(k + 1) % 4]; m.LineY2Real[n] = ty[(k + 1) % 4];
            }
            m.AllLine = n;
            m.DoMeshPlease();
            double core = 0;
            for (int i = 0; i < Globals.FIBER.GetLength(0); i++) if (Globals.FIBER[i, 3] > 0.5) core += Globals.FIBER[i, 0];
            detail = "core area " + core.ToString("0.###") + " of 90000";
            // The expected core is 300 × 300 = 90000.
            return Math.Abs(core - 90000.0) < 1e-3;
        }

        /// <summary>
        /// A 400 × 400 outline with a 4 × 4 grid: 16 fibres covering the whole area.
        /// </summary>
        public static bool SelfTestEdgeCover(out string detail)
        {
            meshclass m = Square(400);
            m.DoMeshPlease();
            double total = TotalArea(m);
            detail = m.AriaNoF + " fibres, area " + total.ToString("0.###");
            // Each outline edge is a mesh line too. For the bottom edge, the right-side Clip keeps
            // only the two corners on the line, Area returns 0 and that side is dropped, leaving
            // just the 16 cells of 100 × 100.
            return m.AriaNoF == 16 && Math.Abs(total - 160000.0) < 1e-3;
        }

        private static meshclass Square(double size)
        {
            meshclass m = new meshclass();
            m.ShapeNumbers = 1; m.ShapeType[1] = 1.0;
            double[] sx = { 0, size, size, 0 }, sy = { 0, 0, size, size };
            int n = 0;
            for (int k = 0; k < 4; k++)
            {
                m.ShapePointX[1, k + 1] = sx[k]; m.ShapePointY[1, k + 1] = sy[k];
                n++; m.LineX1Real[n] = sx[k]; m.LineY1Real[n] = sy[k]; m.LineX2Real[n] = sx[(k + 1) % 4]; m.LineY2Real[n] = sy[(k + 1) % 4];
            }
            for (int k = 1; k < 4; k++)
            {
                n++; m.LineX1Real[n] = k * size / 4; m.LineY1Real[n] = 0; m.LineX2Real[n] = k * size / 4; m.LineY2Real[n] = size;
                n++; m.LineX1Real[n] = 0; m.LineY1Real[n] = k * size / 4; m.LineX2Real[n] = size; m.LineY2Real[n] = k * size / 4;
            }
            m.AllLine = n;
            return m;
        }
    }
}
