using System;
using System.Text;

namespace MIBEZO
{
    // ------------------------------------------------------------------
    // Explorer 3D section plane = an elevation's vertical plane through
    // the two picked grid intersections. The plane is the infinite
    // vertical plane through those two points:
    //     normal n = perp(B - A),  d = -(n . A)
    // The plane selects each whole beam that lies in it.
    // Comparisons are on PROJECTED plane DISTANCE, never raw
    // coordinates. Storey uses Z only.
    // ------------------------------------------------------------------
    internal static class GlExplorerSlicePlaneMath
    {
        // Same-story height (m), used with tol (m).
        public static bool OnHorizontalPlane(double z, double planeZ, double tol)
        {
            // The test is inclusive, so a value exactly tol away still counts as the same storey.
            // A negative tol never matches.
            return Math.Abs(z - planeZ) <= tol;
        }

        // The vertical plane through A(x1,y1) and B(x2,y2): normal n =
        // perpendicular of B-A (unit), d = -(n . A). Returns false for a
        // degenerate (coincident or NaN) pair. (px,py) is the plane's
        // point (x1,y1).
        public static bool TryVerticalPlaneFromLine(
            double x1, double y1, double x2, double y2,
            out double nx, out double ny, out double d,
            out double px, out double py)
        {
            // The outputs are assigned before any early return, so a failed call leaves zeros and
            // the point A rather than unassigned values.
            nx = ny = d = 0;
            px = x1; py = y1;
            // NaN has to be caught here. A NaN length fails every comparison, so it would slip
            // past the len check below.
            if (double.IsNaN(x1) || double.IsNaN(y1)
                || double.IsNaN(x2) || double.IsNaN(y2)) return false;
            double lx = x2 - x1, ly = y2 - y1;
            double len = Math.Sqrt(lx * lx + ly * ly);
            // An overflowing difference gives an infinite length, which would turn the normal into
            // 0 or NaN, so it is rejected along with coincident points.
            if (len < 1e-9 || double.IsInfinity(len)) return false;
            // This rotates B-A by +90 deg and scales it to unit length. For A(0,5), B(20,5):
            // l=(20,0), n=(0,1), d=-5.
            nx = -ly / len;
            ny = lx / len;
            // Swapping A and B flips the sign of n and d. Callers therefore compare only the
            // absolute distance.
            d = -(nx * x1 + ny * y1);
            return true;
        }

        // Signed distance of (x,y) from the plane (|n| = 1): this IS
        // the projected distance, in model units (m).
        public static double VerticalPlaneDistance(double nx, double ny,
                                                   double d, double x, double y)
        {
            // Because n is unit length, the result is already in metres, with no division. The
            // sign only tells which side of the line the point is on.
            return nx * x + ny * y + d;
        }

        // Point lies on the plane (within tol, m).
        public static bool OnVerticalPlane(double nx, double ny, double d,
                                           double x, double y, double tol)
        {
            return Math.Abs(VerticalPlaneDistance(nx, ny, d, x, y)) <= tol;
        }

        // Both ends of a line lie on the plane => the whole beam/wall
        // lies in it. Distances in m, tol m.
        public static bool SegmentOnVerticalPlane(double nx, double ny, double d,
                                                  double x1, double y1,
                                                  double x2, double y2, double tol)
        {
            // Testing the endpoints is enough: every point of a straight segment lies between its
            // ends, so it is within tol when both ends are.
            return OnVerticalPlane(nx, ny, d, x1, y1, tol)
                && OnVerticalPlane(nx, ny, d, x2, y2, tol);
        }

        // A line is parallel to the vertical plane when its direction is
        // perpendicular to the plane normal (dot product ~ 0). cosTol is
        // the tolerated |cos| between direction and normal.
        public static bool DirectionParallelToVerticalPlane(double nx, double ny,
                                                            double ux, double uy,
                                                            double cosTol = 0.001)
        {
            double mag = Math.Sqrt(ux * ux + uy * uy);
            // A zero-length direction has no orientation. It is refused rather than divided by a
            // near-zero magnitude.
            if (mag < 1e-12) return false;
            double cross = nx * ux + ny * uy;          // dot with the unit normal
            // Dividing by mag gives |cos| for a direction of any length. At 0.001 the direction
            // may be about 0.057 deg off parallel.
            return Math.Abs(cross) / mag <= cosTol;
        }

        // 32-bit content stamp: identical geometry -> identical stamp.
        // Values are rounded to 1e-6 before hashing, so sub-micron fuzz
        // is invisible. NaN/Infinity stamp as 0.
        public static int StampDouble(double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v)) return 0;
            // 1.0 and 1.0000004 round to the same value and stamp equal. A 64-bit double folds
            // into a 32-bit hash, so different values can still share a stamp.
            return Math.Round(v, 6).GetHashCode();
        }

        // ---- Self-test ------------------------------------------------
        // Elevation A = the line y = 5: points and beams on it and the
        // 9 mm neighbours must be selected; the 2 cm offset, another grid
        // line and the cross beams must NOT. Elevation B = the line y = 0
        // must not select A's beams.
        // Returns null = all pass; else a short failure summary.
        public static string SelfTest()
        {
            StringBuilder sb = new StringBuilder();

            double nx, ny, d, px, py;
            // Elevation A: plane = the line y = 5 (A(0,5) B(20,5)) => n = (0, +/-1)
            if (!TryVerticalPlaneFromLine(0, 5, 20, 5, out nx, out ny, out d,
                                          out px, out py))
                sb.AppendLine("A: plane not built");
            else
            {
                // For A(0,5), B(20,5) the normal comes out exactly (0,1) with d=-5, so a 1e-12
                // check is enough.
                if (Math.Abs(Math.Abs(ny) - 1.0) > 1e-12 || Math.Abs(nx) > 1e-12)
                    sb.AppendLine("A: normal not +-Y");
                // own grid line points ON the plane
                if (!OnVerticalPlane(nx, ny, d, 7.3, 5, 0.01))
                    sb.AppendLine("A: point on plane rejected");
                // 9 mm neighbour: accepted
                if (!OnVerticalPlane(nx, ny, d, 7.3, 5.009, 0.01))
                    sb.AppendLine("A: 9 mm rejected");
                // 2 cm offset: rejected
                if (OnVerticalPlane(nx, ny, d, 7.3, 5.020, 0.01))
                    sb.AppendLine("A: 2 cm accepted");
                // a different grid line (y = 0): rejected
                if (OnVerticalPlane(nx, ny, d, 7.3, 0.0, 0.01))
                    sb.AppendLine("A: other grid accepted");
                // in-plane beam (whole own line) accepted
                if (!SegmentOnVerticalPlane(nx, ny, d, 0, 5, 20, 5, 0.01))
                    sb.AppendLine("A: beam rejected");
                // cross beam is NOT in the A plane
                if (SegmentOnVerticalPlane(nx, ny, d, 0, 5, 0, 0, 0.01))
                    sb.AppendLine("A: cross beam accepted");
                // direction gate: parallel selects, perpendicular does not
                if (!DirectionParallelToVerticalPlane(nx, ny, 1.0, 0.0, 0.001))
                    sb.AppendLine("A: parallel dir rejected");
                // (0,1) points along the normal itself, so |cos| = 1, far outside cosTol.
                if (DirectionParallelToVerticalPlane(nx, ny, 0.0, 1.0, 0.001))
                    sb.AppendLine("A: normal dir accepted");
            }

            // Elevation B: plane = the line y = 0: must not select A's
            // beams (distinct plane)
            if (!TryVerticalPlaneFromLine(0, 0, 20, 0, out nx, out ny, out d,
                                          out px, out py))
                sb.AppendLine("B: plane not built");
            else
            {
                if (SegmentOnVerticalPlane(nx, ny, d, 0, 5, 20, 5, 0.01))
                    sb.AppendLine("B: A-beam accepted");
                if (!SegmentOnVerticalPlane(nx, ny, d, 3, 0, 9, 0, 0.01))
                    sb.AppendLine("B: own beam rejected");
            }

            // Generic (non axis-aligned) plane: the distance is the
            // TRUE projected distance even far out along the line.
            if (!TryVerticalPlaneFromLine(0, 0, 10, 10, out nx, out ny, out d,
                                          out px, out py))
                sb.AppendLine("D: plane not built");
            else
            {
                // 9 mm perpendicular to y = x (9/sqrt2 each): accepted
                double k = 0.009 / Math.Sqrt(2.0);
                // On the line y = x, n = (-1,1)/sqrt2. The point (4+k, 4-k) gives a distance of
                // -2k/sqrt2 = -0.009 m.
                if (!OnVerticalPlane(nx, ny, d, 4 + k, 4 - k, 0.01))
                    sb.AppendLine("D: 9 mm rejected");
                // 2 cm perpendicular: rejected
                double k2 = 0.020 / Math.Sqrt(2.0);
                if (OnVerticalPlane(nx, ny, d, 4 + k2, 4 - k2, 0.01))
                    sb.AppendLine("D: 2 cm accepted");
                // far along the line, beyond the picked points: accepted
                if (!OnVerticalPlane(nx, ny, d, 250, 250, 0.01))
                    sb.AppendLine("D: far point on line rejected");
            }

            // Plane must never be a line: zero-length pick => no plane
            if (TryVerticalPlaneFromLine(3, 3, 3, 3, out nx, out ny, out d,
                                         out px, out py))
                sb.AppendLine("Z: zero-length line accepted");

            // Story gate: 4 mm within the 1 cm tolerance; stamps
            if (!OnHorizontalPlane(3.004, 3.0, 0.01)) sb.AppendLine("S: story 4 mm rejected");
            if (OnHorizontalPlane(6.0, 3.0, 0.01)) sb.AppendLine("S: other story accepted");
            // A 1 mm difference survives rounding to 1e-6. This checks that it also gives a
            // different hash.
            if (StampDouble(1.0) == StampDouble(1.001))
                sb.AppendLine("H: stamp collision 1 mm");
            if (StampDouble(double.NaN) != 0) sb.AppendLine("H: NaN stamp");

            // A null result means every check passed. Otherwise each failed check has its own
            // line.
            return sb.Length == 0 ? null : sb.ToString();
        }
    }
}
