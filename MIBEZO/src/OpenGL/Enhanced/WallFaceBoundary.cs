using System;
using System.Collections.Generic;
using MIBEZO.GeometryCore;

namespace MIBEZO.OpenGL.Enhanced
{
    /// <summary>
    /// Tests on a wall face drawn in its own plane (s along the wall, z up) that decide which
    /// tessellation strokes are real outline edges and which are creases inside a flat face.
    /// "outer" is the authored face outline and "openings" the authored opening outlines.
    /// </summary>
    internal static class WallFaceBoundary
    {
        /// <summary>
        /// True when the segment p0-p1 lies on one edge of the outline or of an opening (both ends
        /// within tol of that edge).
        /// </summary>
        internal static bool SegmentOnAuthored(IList<GeometryPoint2> outer, IList<IList<GeometryPoint2>> openings,
            GeometryPoint2 p0, GeometryPoint2 p1, double tol)
        {
            if (SegmentOnPolygon(outer, p0, p1, tol)) return true;
            if (openings != null)
                foreach (IList<GeometryPoint2> op in openings)
                    if (SegmentOnPolygon(op, p0, p1, tol)) return true;
            return false;
        }

        /// <summary>
        /// True for a stroke inside the flat face: not on the outline or an opening edge, its inner
        /// points inside the outline by more than tol and clear of every opening.
        /// </summary>
        internal static bool IsInteriorFaceStroke(IList<GeometryPoint2> outer, IList<IList<GeometryPoint2>> openings,
            GeometryPoint2 a, GeometryPoint2 b, double tol)
        {
            if (outer == null || outer.Count < 3) return false;
            if (SegmentOnAuthored(outer, openings, a, b, tol)) return false;
            for (int k = 1; k <= 3; k++)
            {
                double t = k / 4.0;
                var p = new GeometryPoint2(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
                if (!Inside(outer, p) || DistanceToPolygon(outer, p) <= tol) return false;
                if (openings == null) continue;
                foreach (IList<GeometryPoint2> op in openings)
                {
                    if (op == null || op.Count < 3) continue;
                    if (Inside(op, p) || DistanceToPolygon(op, p) <= tol) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when both ends of a top or base edge sit on the same face skin (normal offset
        /// ±half within tol).
        /// </summary>
        internal static bool OnThicknessBandSkin(double nsA, double nsB, double half, double tol)
        {
            if (nsA * nsB < 0) return false;
            return Math.Abs(Math.Abs(nsA) - half) <= tol && Math.Abs(Math.Abs(nsB) - half) <= tol;
        }

        /// <summary>
        /// True for a short stroke in the top or base band that reaches into the thickness (one
        /// end inset from both skins), no longer than the thickness, away from the wall ends: a
        /// depth crease rather than an outline edge.
        /// </summary>
        internal static bool IsShortInsetThicknessBandStroke(double sa, double sb, double nsA, double nsB,
            double half, double length, double tol)
        {
            bool insetA = Math.Abs(nsA) < half - tol;
            bool insetB = Math.Abs(nsB) < half - tol;
            if (!insetA && !insetB) return false;
            double ds = sb - sa, dn = nsB - nsA;
            if (Math.Sqrt(ds * ds + dn * dn) > 2 * half + tol) return false;
            bool atEnd = Math.Min(sa, sb) <= tol || Math.Max(sa, sb) >= length - tol;
            return !atEnd;
        }

        private static bool SegmentOnPolygon(IList<GeometryPoint2> poly, GeometryPoint2 p0, GeometryPoint2 p1, double tol)
        {
            if (poly == null || poly.Count < 2) return false;
            for (int i = 0; i < poly.Count; i++)
            {
                GeometryPoint2 e0 = poly[i], e1 = poly[(i + 1) % poly.Count];
                if (DistanceToSegment(p0, e0, e1) <= tol && DistanceToSegment(p1, e0, e1) <= tol) return true;
            }
            return false;
        }

        private static double DistanceToPolygon(IList<GeometryPoint2> poly, GeometryPoint2 p)
        {
            double best = double.MaxValue;
            for (int i = 0; i < poly.Count; i++)
                best = Math.Min(best, DistanceToSegment(p, poly[i], poly[(i + 1) % poly.Count]));
            return best;
        }

        private static double DistanceToSegment(GeometryPoint2 p, GeometryPoint2 a, GeometryPoint2 b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double l2 = dx * dx + dy * dy;
            double t = l2 < 1e-18 ? 0 : ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / l2;
            if (t < 0) t = 0; else if (t > 1) t = 1;
            double cx = a.X + t * dx - p.X, cy = a.Y + t * dy - p.Y;
            return Math.Sqrt(cx * cx + cy * cy);
        }

        /// <summary>Even-odd point in polygon.</summary>
        private static bool Inside(IList<GeometryPoint2> poly, GeometryPoint2 p)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                GeometryPoint2 a = poly[i], b = poly[j];
                if ((a.Y > p.Y) != (b.Y > p.Y)
                    && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }
    }
}
