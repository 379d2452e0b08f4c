/*
 * Finds what a falling body comes to rest on. Find scans every candidate body and drops the fallen
 * body itself, any id in the removed set, and any body outside a vertical window around the fallen
 * body. For each remaining body, Hits tests contact in plan only, using X and Y. A flat body with
 * an outline of at least three points is tested against that outline, and any other body is tested
 * against its axis segment. The candidate with the highest top wins, and 0 is returned when none
 * qualifies.
 */
using System.Collections.Generic;
using System;

namespace DRADEREX.AddIns.CollapseSim
{
    public sealed class BearingBody
    {
        public int Id;
        /// <summary>
        /// BotZ and TopZ bound the body vertically, and Find compares them with the fallen body's
        /// range.
        /// </summary>
        public double BotZ;
        public double TopZ;
        public double MidZ;
        // جسم أفقي (بلاطة أو سطح): يُختبر لمسه بمحيطه لا بمحوره.
        public bool Flat;
        // محور الجسم من طرفيه.
        public Vec3 P0;
        /// <summary>
        /// P0 and P1 are read only in plan, by NearSeg, for bodies that are not flat or whose Poly
        /// has fewer than three points.
        /// </summary>
        public Vec3 P1;
        // نقاط عينة من الجسم تُختبر بها ملامسة الركيزة.
        public List<Vec3> Samples;
        // محيط الجسم الأفقي.
        public List<Vec3> Poly;
    }

    // البحث عن الركيزة للجسم الساقط: أعلى جسم باقٍ تحت قاعدته يلمسه.
    public static class Bearing
    {
        /// <summary>
        /// A candidate must have its top no more than 0.4 above the fallen base and its base no
        /// higher than the fallen top. For example, with a fallen body spanning 3.0 to 3.3, a body
        /// topping at 3.2 passes, while one topping at 3.5 is skipped. Null inputs give 0.
        /// </summary>
        public static int Find(IList<BearingBody> all, BearingBody fallen, HashSet<int> gone)
        {
            if (all == null || fallen == null) return 0;
            int best = 0; double bestTop = double.NegativeInfinity;
            for (int k = 0; k < all.Count; k++)
            {
                var b = all[k];
                if (b == null) continue;
                if (b.Id == fallen.Id) continue;
                if (gone != null && gone.Contains(b.Id)) continue;
                if (b.TopZ > fallen.BotZ + 0.4) continue;
                if (b.BotZ > fallen.TopZ) continue;
                if (!Hits(fallen, b)) continue;
                // The comparison is strict, so when two supports share the same top the earlier
                // one in the list is kept.
                if (b.TopZ > bestTop) { bestTop = b.TopZ; best = b.Id; }
            }
            return best;
        }

        /// <summary>
        /// A fallen body with no samples never touches anything. The outline tolerance is 0.5 and
        /// the axis tolerance is 0.6, both in plan distance.
        /// </summary>
        private static bool Hits(BearingBody fallen, BearingBody support)
        {
            if (fallen.Samples == null || fallen.Samples.Count == 0) return false;
            if (support.Flat && support.Poly != null && support.Poly.Count >= 3) return NearPoly(fallen.Samples, support.Poly, 0.5);
            return NearSeg(fallen.Samples, support.P0, support.P1, 0.6);
        }

        // نقطة لمسطح: داخل السطح أو قريبة من حافته.
        private static bool NearPoly(List<Vec3> samples, List<Vec3> poly, double tol)
        {
            for (int i = 0; i < samples.Count; i++)
            {
                double x = samples[i].X, y = samples[i].Y;
                if (Inside(x, y, poly)) return true;
                if (EdgeDistance(x, y, poly) <= tol) return true;
            }
            return false;
        }

        private static bool NearSeg(List<Vec3> samples, Vec3 a, Vec3 b, double tol)
        {
            for (int i = 0; i < samples.Count; i++)
                if (DistXY(samples[i].X, samples[i].Y, a, b) <= tol) return true;
            return false;
        }

        /// <summary>
        /// Even-odd ray casting: each outline edge crossed by a ray going right from the point
        /// flips the result. Points lying on an edge can land either way, which is why NearPoly
        /// also checks the distance to the edges.
        /// </summary>
        private static bool Inside(double x, double y, List<Vec3> poly)
        {
            bool r = false; int j = poly.Count - 1;
            for (int i = 0; i < poly.Count; i++)
            {
                double yi = poly[i].Y, yj = poly[j].Y, xi = poly[i].X, xj = poly[j].X;
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi + 1e-18) + xi) r = !r;
                j = i;
            }
            return r;
        }

        private static double EdgeDistance(double x, double y, List<Vec3> poly)
        {
            double best = double.MaxValue;
            for (int i = 0; i < poly.Count; i++)
            {
                // The modulo closes the outline by pairing the last vertex with the first.
                var a = poly[i]; var b = poly[(i + 1) % poly.Count];
                double d = DistXY(x, y, a, b);
                if (d < best) best = d;
            }
            return best;
        }

        /// <summary>
        /// Projects the point onto segment a–b, clamps the parameter to 0..1, and returns the plan
        /// distance to that closest point. A segment shorter than 1e-6 is treated as a single
        /// point. For example, a=(0,0), b=(2,0) and point (3,1) give t=1.5, clamped to 1, so the
        /// distance is √2 ≈ 1.414.
        /// </summary>
        private static double DistXY(double x, double y, Vec3 a, Vec3 b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, l2 = dx * dx + dy * dy;
            if (l2 < 1e-12) return Math.Sqrt((x - a.X) * (x - a.X) + (y - a.Y) * (y - a.Y));
            double t = ((x - a.X) * dx + (y - a.Y) * dy) / l2;
            if (t < 0) t = 0; if (t > 1) t = 1;
            double px = a.X + dx * t - x, py = a.Y + dy * t - y;
            return Math.Sqrt(px * px + py * py);
        }
    }
}
