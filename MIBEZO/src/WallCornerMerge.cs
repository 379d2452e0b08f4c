/*
 * Computes plan corners for straight walls that meet at shared points, and rebuilds their 3D
 * surfaces so each joint reads as one solid. At a wall end, spokes are gathered from every wall
 * ending there; a spoke is an outward unit direction plus a half thickness. Angular neighbours
 * give miter corners, while an end buried in another wall's span is clipped flush to that host's
 * face instead. Parallel paths serve ShellArch walls and type 2 or 3 analysis shells. A joint with
 * three or more spokes yields a convex core polygon, which is spliced into one owner's footprint
 * and emitted as an extruded prism after the owner's surfaces are hidden.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Holds no state of its own. Every method reads or writes the global wall stores and surface
    /// tables directly, so results depend on their current contents and on indices running from 1
    /// to Number.
    /// </summary>
    internal static class WallCornerMerge
    {
        /// <summary>
        /// Plan distance under which two wall endpoints count as the same joint, compared per axis
        /// by SamePlanXY. It is also the default snap tolerance for the 3D miter entry points and
        /// the end tolerance used by PointStrictlyInsideWallMidSpan.
        /// </summary>
        internal const double CornerEndpointTol = 0.005;

        // نفس الضخامة = فرق نصف التخانة ≤ 1 mm (دقيق جدًا)
        internal const double ThicknessMatchTol = 0.001;

        /// <summary>
        /// Axis-aligned box test, not a circle, and the bound is inclusive. With tol 0.005, offsets
        /// of 0.004 in both x and y pass even though the true distance is about 0.0057.
        /// </summary>
        internal static bool SamePlanXY(double x1, double y1, double x2, double y2, double tol)
        {
            return Math.Abs(x1 - x2) <= tol && Math.Abs(y1 - y2) <= tol;
        }

        internal static bool SamePlanXY(double x1, double y1, double x2, double y2)
        {
            return SamePlanXY(x1, y1, x2, y2, CornerEndpointTol);
        }

        /// <summary>
        /// Treats two directions as parallel when their 2D cross product is below 0.08, which
        /// covers both same and opposite directions. For unit vectors this means within about 4.6
        /// degrees of 0 or 180 degrees. For longer vectors the threshold scales with their lengths,
        /// so every caller here passes unit vectors.
        /// </summary>
        internal static bool AreCollinearDirections(double ax, double ay, double bx, double by)
        {
            return Math.Abs(ax * by - ay * bx) < 0.08;
        }

        /// <summary>
        /// Intersects line p + t·d with line q + s·e by Cramer's rule and returns the point on the
        /// first line. The directions need not be unit length. Parallel or near-parallel lines
        /// (|d×e| &lt; 1e-12) return false with both outputs left at zero.
        /// </summary>
        internal static bool TryIntersectLines(
            double px, double py, double dx, double dy,
            double qx, double qy, double ex, double ey,
            out double ix, out double iy)
        {
            ix = iy = 0.0;
            double det = dx * ey - dy * ex;
            if (Math.Abs(det) < 1e-12) return false;
            // t solves (q − p) × e = t · (d × e), so only the first line's parameter has to be
            // found.
            double t = ((qx - px) * ey - (qy - py) * ex) / det;
            ix = px + t * dx;
            iy = py + t * dy;
            return true;
        }

        /// <summary>
        /// Corner between two spokes leaving P. Spoke a's centerline is shifted to its left by
        /// halfA, spoke b's to its right by halfB, and the two offset lines are intersected. With b
        /// counterclockwise from a, the point lands in the sector between them. For example, a =
        /// (1,0) and b = (0,1), both with half 0.1, give P + (0.1, 0.1). It fails only when the
        /// spokes are parallel.
        /// </summary>
        internal static bool TrySectorMiter(
            double px, double py,
            double ax, double ay, double halfA,
            double bx, double by, double halfB,
            out double mx, out double my)
        {
            mx = my = 0.0;
            double ax1 = px + (-ay) * halfA, ay1 = py + ax * halfA;
            double bx1 = px + by * halfB, by1 = py + (-bx) * halfB;
            return TryIntersectLines(ax1, ay1, ax, ay, bx1, by1, bx, by, out mx, out my);
        }

        /// <summary>Miter للقيد 3D بدون رسم grips — من كل قناطر البلاطة في نفس المحور المحوري.</summary>
        internal static bool TryMiterFromSpokes(
            double px, double py, double ax, double ay,
            double wnx, double wny,
            List<Spoke> spokes,
            out double leftX, out double leftY,
            out double rightX, out double rightY)
        {
            // Returns the two corners at spoke a's end at P. They are labelled by the normal (wnx,
            // wny): left is the corner on the side that normal points to. The caller's list is
            // sorted by Angle in place, so its order changes. At least two spokes are needed. The
            // own spoke is the one matching a within 1e-6 per component, otherwise the one nearest
            // in angle.
            leftX = leftY = rightX = rightY = 0.0;
            if (spokes == null || spokes.Count < 2) return false;

            // After the in-place sort the order is counterclockwise around P, so index+1 is the
            // next spoke counterclockwise and index−1 the previous one, both wrapping around.
            spokes.Sort((a, b) => a.Angle.CompareTo(b.Angle));
            int ia = -1;
            for (int i = 0; i < spokes.Count; i++)
            {
                if (Math.Abs(spokes[i].Ux - ax) < 1e-6 && Math.Abs(spokes[i].Uy - ay) < 1e-6)
                {
                    ia = i;
                    break;
                }
            }

            // Fallback when no spoke matches a exactly: take the spoke whose angle differs least
            // from a's. The difference is wrapped, so 179 and −179 degrees count as 2 degrees
            // apart.
            if (ia < 0)
            {
                double best = double.MaxValue;
                double refAng = Math.Atan2(ay, ax);
                for (int i = 0; i < spokes.Count; i++)
                {
                    double d = Math.Abs(NormalizeAngle(spokes[i].Angle - refAng));
                    if (d < best)
                    {
                        best = d;
                        ia = i;
                    }
                }
            }

            if (ia < 0) return false;

            int n = spokes.Count;
            Spoke aA = spokes[ia];
            Spoke aB = spokes[(ia + 1) % n];
            Spoke aP = spokes[(ia - 1 + n) % n];

            // Two opposite spokes form a straight run through P, so there is nothing to miter. The
            // corners are P pushed ±aA.Half along the given normal.
            if (n == 2 && AreCollinearDirections(aA.Ux, aA.Uy, aB.Ux, aB.Uy))
            {
                leftX = px + wnx * aA.Half;
                leftY = py + wny * aA.Half;
                rightX = px - wnx * aA.Half;
                rightY = py - wny * aA.Half;
                return true;
            }

            // قاع القطاع: (−a₂·H₂, a₁·H₂)
            double bx1, by1, bx2, by2;
            bool leftOk;
            // A straight continuation on the counterclockwise side leaves nothing to miter on that
            // side, so the corner is a's own left offset at P.
            if (AreCollinearDirections(aA.Ux, aA.Uy, aB.Ux, aB.Uy))
            {
                bx1 = px + (-ay) * aA.Half;
                by1 = py + ax * aA.Half;
                leftOk = true;
            }
            else
                leftOk = TrySectorMiter(px, py, aA.Ux, aA.Uy, aA.Half, aB.Ux, aB.Uy, aB.Half, out bx1, out by1);

            bool rightOk;
            // Same for the clockwise neighbour: a straight continuation gives a's right offset at
            // P, the mirror of the left offset.
            if (AreCollinearDirections(aA.Ux, aA.Uy, aP.Ux, aP.Uy))
            {
                bx2 = px - (-ay) * aA.Half;
                by2 = py - ax * aA.Half;
                rightOk = true;
            }
            else
                rightOk = TrySectorMiter(px, py, aP.Ux, aP.Uy, aP.Half, aA.Ux, aA.Uy, aA.Half, out bx2, out by2);

            if (!leftOk || !rightOk) return false;

            // (−ay, ax) is a's left normal, and the counterclockwise-side corner lies on that
            // side. If the caller's normal agrees with it, that corner is left; otherwise the two
            // swap. TryMiterArchEnd always passes the wall's left normal for its 1→2 direction. At
            // the end point a points backwards, so the swap keeps left and right on the same wall
            // side at both ends.
            double lnx = -ay, lny = ax;
            if (wnx * lnx + wny * lny > 0.0)
            {
                leftX = bx1; leftY = by1;
                rightX = bx2; rightY = by2;
            }
            else
            {
                leftX = bx2; leftY = by2;
                rightX = bx1; rightY = by1;
            }

            // Rejects corners farther from P than 50 times the largest half thickness among the
            // spokes, for example 5.0 when the largest half is 0.1. Near-parallel sectors would
            // otherwise place the miter point very far away. maxR2 is a distance and is squared
            // for the comparison.
            double H = aA.Half;
            for (int i = 0; i < n; i++)
                if (spokes[i].Half > H) H = spokes[i].Half;
            double maxR2 = H * 50.0;
            double dl2 = (leftX - px) * (leftX - px) + (leftY - py) * (leftY - py);
            double dr2 = (rightX - px) * (rightX - px) + (rightY - py) * (rightY - py);
            if (dl2 > maxR2 * maxR2 || dr2 > maxR2 * maxR2) return false;

            return true;
        }

        /// <summary>
        /// Wraps an angle into (−π, π] by whole turns. The loops also handle inputs several turns
        /// out.
        /// </summary>
        private static double NormalizeAngle(double a)
        {
            while (a > Math.PI) a -= 2 * Math.PI;
            while (a < -Math.PI) a += 2 * Math.PI;
            return a;
        }

        /// <summary>
        /// Spokes at P from every shown wall on the story at storyZ that ends at P. No reference
        /// wall filters the candidates.
        /// </summary>
        internal static List<Spoke> CollectArchSpokes(double px, double py, double storyZ, double tol)
        {
            return CollectArchEndpointSpokes(px, py, 0, tol, storyZ);
        }

        /// <summary>
        /// With a valid referenceWall, the story height is that wall's base and candidates are
        /// limited to walls on its level. With referenceWall below 1 the story stays at 0 and the
        /// story filter applies instead.
        /// </summary>
        internal static List<Spoke> CollectArchEndpointSpokes(double px, double py, int referenceWall, double tol)
        {
            double storyZ = 0.0;
            double rz;
            if (referenceWall >= 1 && TryGetWallBaseZ(referenceWall, out rz))
                storyZ = rz;
            return CollectArchEndpointSpokes(px, py, referenceWall, tol, storyZ);
        }

        /// <summary>
        /// Each wall ending at P within tol contributes one spoke pointing from P along the wall.
        /// Walls are skipped when Visible is nonzero, the section is invalid, the half thickness is
        /// not positive, or the length is zero. A wall shorter than tol matches at both ends and is
        /// treated as ending at P, so its spoke points backwards.
        /// </summary>
        private static List<Spoke> CollectArchEndpointSpokes(double px, double py, int referenceWall, double tol, double storyZ)
        {
            List<Spoke> spokes = new List<Spoke>();
            for (int w = 1; w <= ShellArch.Number; w++)
            {
                if (ShellArchStoreAccess.EnsureShellArch(w).Visible != 0) continue;
                if (referenceWall >= 1)
                {
                    // The reference wall itself always passes this filter. Any other wall needs a
                    // base within 0.05 of the reference wall's base.
                    if (w != referenceWall && !WallsMayCornerJoin(referenceWall, w, 0.05))
                        continue;
                }
                else if (!IsArchOnStory(w, storyZ, ThicknessMatchTol))
                    continue;

                int sec = ShellArchStoreAccess.EnsureShellArch(w).SectionIndex;
                if (!ArchWallStoreAccess.IsValidSection(sec)) continue;
                double half = ArchWallStoreAccess.GetHalfThickness(sec);
                if (half <= 0) continue;

                bool atStart = SamePlanXY(px, py, ShellArchStoreAccess.EnsureShellArch(w).PointXReal[1], ShellArchStoreAccess.EnsureShellArch(w).PointYReal[1], tol);
                bool atEnd = SamePlanXY(px, py, ShellArchStoreAccess.EnsureShellArch(w).PointXReal[2], ShellArchStoreAccess.EnsureShellArch(w).PointYReal[2], tol);
                if (!atStart && !atEnd) continue;

                double dx = ShellArchStoreAccess.EnsureShellArch(w).PointXReal[2] - ShellArchStoreAccess.EnsureShellArch(w).PointXReal[1];
                double dy = ShellArchStoreAccess.EnsureShellArch(w).PointYReal[2] - ShellArchStoreAccess.EnsureShellArch(w).PointYReal[1];
                double len = Math.Sqrt(dx * dx + dy * dy);
                if (len < 1e-9) continue;
                dx /= len;
                dy /= len;

                // Spokes point away from P. At the start that is the 1→2 direction; at the end it
                // is reversed.
                if (atEnd)
                {
                    dx = -dx;
                    dy = -dy;
                }

                Spoke s = new Spoke
                {
                    Ux = dx,
                    Uy = dy,
                    Half = half,
                    Angle = Math.Atan2(dy, dx)
                };
                spokes.Add(s);
            }

            return spokes;
        }

        /// <summary>حاجز (U=2) يمر على نفس النقطة كإطلالة من الجانبين.</summary>
        internal static void AppendThroughArchSpokes(double px, double py, double storyZ, double tol, List<Spoke> spokes)
        {
            // Adds to an existing spoke list the walls on the story that pass near P, not just
            // those whose endpoints snap to it. Near-end capture uses localTol = max(tol, 2.5 ×
            // half), for example 0.25 for half 0.1 and tol 0.005. A wall crossing P within 2%–98%
            // of its length adds spokes in both directions. Duplicates merge through
            // AddSpokeUnique, and a null list is ignored.
            if (spokes == null) return;
            for (int w = 1; w <= ShellArch.Number; w++)
            {
                if (ShellArchStoreAccess.EnsureShellArch(w).Visible != 0) continue;
                if (!IsArchOnStory(w, storyZ, ThicknessMatchTol)) continue;
                int sec = ShellArchStoreAccess.EnsureShellArch(w).SectionIndex;
                if (!ArchWallStoreAccess.IsValidSection(sec)) continue;
                double half = ArchWallStoreAccess.GetHalfThickness(sec);
                if (half <= 0) continue;

                double x1 = ShellArchStoreAccess.EnsureShellArch(w).PointXReal[1];
                double y1 = ShellArchStoreAccess.EnsureShellArch(w).PointYReal[1];
                double x2 = ShellArchStoreAccess.EnsureShellArch(w).PointXReal[2];
                double y2 = ShellArchStoreAccess.EnsureShellArch(w).PointYReal[2];
                double dx = x2 - x1;
                double dy = y2 - y1;
                double len2 = dx * dx + dy * dy;
                if (len2 < 1e-20) continue;
                double len = Math.Sqrt(len2);
                double ux = dx / len;
                double uy = dy / len;

                double localTol = Math.Max(tol, half * 2.5);
                // Ends are tested before the mid-span case, and each match skips the rest. So a
                // wall adds one spoke near an end and two only across its middle.
                if ((px - x1) * (px - x1) + (py - y1) * (py - y1) <= localTol * localTol)
                {
                    AddSpokeUnique(spokes, ux, uy, half);
                    continue;
                }
                if ((px - x2) * (px - x2) + (py - y2) * (py - y2) <= localTol * localTol)
                {
                    AddSpokeUnique(spokes, -ux, -uy, half);
                    continue;
                }

                // t is P's projection as a fraction of the wall length. Fractions within 2% of
                // either end are left to the end tests above. The perpendicular distance to the
                // projected point must also be within localTol.
                double t = ((px - x1) * dx + (py - y1) * dy) / len2;
                if (t < 0.02 || t > 0.98) continue;
                double projX = x1 + t * dx;
                double projY = y1 + t * dy;
                double d2 = (px - projX) * (px - projX) + (py - projY) * (py - projY);
                if (d2 > localTol * localTol) continue;

                AddSpokeUnique(spokes, ux, uy, half);
                AddSpokeUnique(spokes, -ux, -uy, half);
            }
        }

        /// <summary>
        /// Directions within 1e-5 per component count as the same spoke, and the wider half
        /// thickness is kept. Spoke is a struct and the list indexer returns a copy, so the element
        /// is copied, changed and written back.
        /// </summary>
        private static void AddSpokeUnique(List<Spoke> spokes, double ux, double uy, double half)
        {
            for (int i = 0; i < spokes.Count; i++)
            {
                if (Math.Abs(spokes[i].Ux - ux) < 1e-5 && Math.Abs(spokes[i].Uy - uy) < 1e-5)
                {
                    if (half > spokes[i].Half)
                    {
                        Spoke m = spokes[i];
                        m.Half = half;
                        spokes[i] = m;
                    }
                    return;
                }
            }

            Spoke s = new Spoke
            {
                Ux = ux,
                Uy = uy,
                Half = half,
                Angle = Math.Atan2(uy, ux)
            };
            spokes.Add(s);
        }

        /// <summary>
        /// A wall counts as on the story when its base (the lower of points 1 and 2) lies within
        /// max(tol, 0.05) of storyZ, and no point dips more than that below storyZ. Callers here
        /// pass 0.001, so 0.05 applies. A PointNumbers value below 1 is treated as 4 points.
        /// </summary>
        private static bool IsArchOnStory(int wall, double storyZ, double tol)
        {
            double baseZ;
            if (!TryGetWallBaseZ(wall, out baseZ)) return false;
            if (Math.Abs(baseZ - storyZ) > Math.Max(tol, 0.05)) return false;

            int n = ShellArchStoreAccess.EnsureShellArch(wall).PointNumbers;
            if (n < 1) n = 4;
            for (int p = 1; p <= n; p++)
            {
                if (ShellArchStoreAccess.EnsureShellArch(wall).PointZReal[p] < storyZ - Math.Max(tol, 0.05))
                    return false;
            }
            return true;
        }

        /// <summary>ميتر نهاية حاجز (داخلي OpenTolerance أو خارجي full-cut في الحزام 3D).</summary>
        internal static bool TryMiterArchEnd(
            int wall, bool atStart, double half, double tol,
            out double leftX, out double leftY, out double rightX, out double rightY)
        {
            // Outputs the left and right corners of one end of the wall; left means the side of
            // the wall's left normal for its 1→2 direction. Attempts run in order: a flush clip
            // when the end lies inside another wall's mid-span, then a miter among same-level
            // spokes of equal half thickness, then the flush clip again as a fallback. Returns
            // false on zero length or when every attempt fails.
            leftX = leftY = rightX = rightY = 0.0;
            double px = atStart ? ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[1] : ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[2];
            double py = atStart ? ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[1] : ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[2];
            double dx = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[2] - ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[1];
            double dy = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[2] - ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[1];
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-9) return false;
            dx /= len;
            dy /= len;
            // a is the direction from the chosen end into the wall, the same convention spokes
            // use, so the wall's own spoke can be found by direction.
            double ax = atStart ? dx : -dx;
            double ay = atStart ? dy : -dy;
            double storyZ = 0.0;
            double rawBaseZ;
            // The wall's base height becomes the story for the host search; if it can't be read,
            // the story stays 0.
            if (TryGetWallBaseZ(wall, out rawBaseZ)) storyZ = rawBaseZ;

            // نهاية وسط عادة طولي خارج W في اتجاه مختلف: قطاع zero-visibility يبقى فارغًا، لذا نستخدم ميتر من قناة الجسم (مثل O38).
            if (IsPointInsideMidSpanHost(px, py, storyZ, Math.Max(tol, CornerEndpointTol), wall))
                return TryClipArchEndToHostNearFace(wall, atStart, half, tol,
                    out leftX, out leftY, out rightX, out rightY);

            // The endpoint snap distance is never below CornerEndpointTol.
            double snapTol = tol > CornerEndpointTol ? tol : CornerEndpointTol;
            List<Spoke> spokes = CollectArchEndpointSpokes(px, py, wall, snapTol);
            // The own spoke takes the caller's half. The thickness filter then compares every
            // other spoke against it, and the miter uses it.
            for (int i = 0; i < spokes.Count; i++)
            {
                if (Math.Abs(spokes[i].Ux - ax) < 1e-6 && Math.Abs(spokes[i].Uy - ay) < 1e-6)
                {
                    Spoke s = spokes[i];
                    s.Half = half;
                    spokes[i] = s;
                }
            }
            KeepSpokesMatchingHalf(spokes, half);
            // سبوكات T/X داخل البلاطة لنفس النقطة — ضخامة مختلفة ممنوعة.
            if (spokes.Count >= 2 &&
                TryMiterFromSpokes(px, py, ax, ay, -dy, dx, spokes,
                    out leftX, out leftY, out rightX, out rightY))
                return true;

            // Reached when thickness filtering leaves fewer than two spokes or the miter fails.
            // The end is then clipped to a host face if one contains it.
            return TryClipArchEndToHostNearFace(wall, atStart, half, tol,
                out leftX, out leftY,
                out rightX, out rightY);
        }

        /// <summary>نقطة داخل عادة حاجز/شيّر حقيقية عن طريق مسقطها؛ يستبعد محورها والتقاطعات الخارجية.</summary>
        internal static bool IsPointInsideMidSpanHost(double px, double py, double storyZ, double tol, int excludeWall)
        {
            // True when some other wall on excludeWall's level holds P within its thickness, away
            // from its own ends. Host details are discarded. excludeWall must be a valid wall: the
            // level comparison reads its base height, and without one no wall qualifies.
            int host;
            double hx1, hy1, hx2, hy2, hostHalf;
            return TryPickPrimaryClipHost(px, py, storyZ, tol, excludeWall,
                out host, out hx1, out hy1, out hx2, out hy2, out hostHalf);
        }

        /// <summary>
        /// يختار المضيف الأساسي لموضع يقع عند/قرب التقاء جسمين.
        /// سماكة متطابقة ممكنة أيضًا؛ لذا لا نقبل مضيفًا إن كانت نهايته نفسها مدفونة في سماكة مضيف آخر.
        /// </summary>
        internal static bool TryPickPrimaryClipHost(
            double px, double py, double storyZ, double tol, int excludeWall,
            out int host,
            out double hx1, out double hy1, out double hx2, out double hy2, out double hostHalf)
        {
            // Works in two passes. First, every wall other than excludeWall that has a body at
            // storyZ, shares excludeWall's level, and contains P strictly inside its span and
            // thickness is a hit. Then the hit with the least perpendicular distance from P is
            // chosen, preferring hits with neither end buried in another hit. Outputs the chosen
            // wall's centerline ends and half thickness; returns false when nothing hits.
            host = 0;
            hx1 = hy1 = hx2 = hy2 = hostHalf = 0.0;
            var hits = new System.Collections.Generic.List<int>();

            // أولًا: لا نختار أي مضيف قبل التأكد أن الموضع داخل سماكته أفقيًا.
            for (int w = 1; w <= ShellArch.Number; w++)
            {
                if (w == excludeWall) continue;
                double bx1, by1, bx2, by2, bHalf, dist;
                if (!TryDescribeWallBody(w, storyZ, out bx1, out by1, out bx2, out by2, out bHalf, out dist))
                    continue;
                // The level check uses the two base heights with the default 0.05 tolerance.
                if (!WallsOnSameLevel(excludeWall, w, 0.05)) continue;

                if (!PointInWallThickness(px, py, w, tol, /*requireMidSpan*/ true, out dist))
                    continue;

                hits.Add(w);
            }

            if (hits.Count == 0) return false;

            int bestBody = 0;
            double bestBodyDist = double.MaxValue;
            int bestEndCap = 0;
            double bestEndCapDist = double.MaxValue;

            for (int i = 0; i < hits.Count; i++)
            {
                int w = hits[i];
                double cx1, cy1, cx2, cy2, cHalf, dummy;
                if (!TryDescribeWallBody(w, storyZ, out cx1, out cy1, out cx2, out cy2, out cHalf, out dummy))
                    continue;

                double d;
                PointInWallThickness(px, py, w, tol, true, out d);
                // The nearest hit is tracked regardless of buried ends, as the fallback for when
                // every hit has a buried end.
                if (d < bestEndCapDist)
                {
                    bestEndCapDist = d;
                    bestEndCap = w;
                }

                // فقط العناصر المدفونة عند النهايتين ليست مرشحات للمحور الأساسي.
                if (WallHasEndBuriedInCandidateSet(w, hits, tol)) continue;

                if (d < bestBodyDist)
                {
                    bestBodyDist = d;
                    bestBody = w;
                }
            }

            // Example: walls 3 and 5 both contain P, and wall 3's end lies inside wall 5. Wall 5
            // is chosen even if P is nearer wall 3's centerline.
            int chosen = bestBody != 0 ? bestBody : bestEndCap;
            if (chosen == 0) return false;
            if (!TryDescribeWallBody(chosen, storyZ, out hx1, out hy1, out hx2, out hy2, out hostHalf, out double _))
                return false;

            host = chosen;
            return true;
        }

        private static bool WallHasEndBuriedInCandidateSet(int wall, System.Collections.Generic.List<int> candidates, double tol)
        {
            // The story is read from the wall's own point 1 height. Returns true when either
            // centerline end lies strictly mid-span inside another candidate's thickness.
            if (candidates == null || candidates.Count == 0) return false;
            double storyZ = ShellArchStoreAccess.EnsureShellArch(wall).PointZReal[1];
            double x1, y1, x2, y2, half, dummy;
            if (!TryDescribeWallBody(wall, storyZ, out x1, out y1, out x2, out y2, out half, out dummy))
                return false;

            // ضخامة مماثلة يمكن أن تكون مستمرّة طبيعيًا، لذا نفحص فقط النهايتين مباشرة.
            // إن كانت أي نهاية داخل سماكة عنصر مرشح آخر فهي ليست مضيفنا المحوري.
            for (int i = 0; i < candidates.Count; i++)
            {
                int other = candidates[i];
                if (other == wall) continue;
                if (PointInWallThickness(x1, y1, other, tol, true, out dummy)) return true;
                if (PointInWallThickness(x2, y2, other, tol, true, out dummy)) return true;
            }
            return false;
        }

        /// <summary>خصائص مركز عنصر المضيف؛ لا تُستخدم لاحتساب طبقة القطع أو الكلادينغ.</summary>
        private static bool TryDescribeWallBody(
            int wall, double storyZ,
            out double x1, out double y1, out double x2, out double y2, out double half, out double len)
        {
            // A body is valid when the index is in range, Visible is 0, the base is within 0.05 of
            // storyZ, the section is valid with a positive half thickness, and the centerline is
            // at least 1e-9 long. The outputs may already be filled when the final length check
            // fails.
            x1 = y1 = x2 = y2 = half = len = 0.0;
            if (wall < 1 || wall > ShellArch.Number) return false;
            if (ShellArchStoreAccess.EnsureShellArch(wall).Visible != 0) return false;
            if (!SameStoryLoose(wall, storyZ)) return false;
            int sec = ShellArchStoreAccess.EnsureShellArch(wall).SectionIndex;
            if (!ArchWallStoreAccess.IsValidSection(sec)) return false;
            half = ArchWallStoreAccess.GetHalfThickness(sec);
            if (half <= 0) return false;
            x1 = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[1];
            y1 = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[1];
            x2 = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[2];
            y2 = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[2];
            double dx = x2 - x1, dy = y2 - y1;
            len = Math.Sqrt(dx * dx + dy * dy);
            return len >= 1e-9;
        }

        /// <summary>
        /// نقطة داخل عادة حاجز (لا عند أطرافها فقط) — T interior: أطول يربط البلاطة.
        /// </summary>
        internal static bool PointStrictlyInsideWallMidSpan(double px, double py, int wall, double storyZ)
        {
            if (!SameStoryLoose(wall, storyZ)) return false;
            double dist;
            return PointInWallThickness(px, py, wall, CornerEndpointTol, true, out dist);
        }

        /// <summary>
        /// Projects P onto the wall centerline, with t as the fraction along it. Mid-span mode
        /// rejects t within 1e-6 of either end; otherwise t must lie in [0,1]. P is inside when the
        /// perpendicular distance is at most half + 1e-6. Example: wall (0,0)–(4,0), half 0.1, P
        /// (2, 0.05) gives t 0.5 and dist 0.05, so true. dist stays MaxValue when the body or t
        /// test fails.
        /// </summary>
        private static bool PointInWallThickness(
            double px, double py, int wall, double tol, bool requireMidSpan, out double dist)
        {
            dist = double.MaxValue;
            double storyZ = ShellArchStoreAccess.EnsureShellArch(wall).PointZReal[1];
            double x1, y1, x2, y2, half, len;
            if (!TryDescribeWallBody(wall, storyZ, out x1, out y1, out x2, out y2, out half, out len))
                return false;

            double wx = x2 - x1, wy = y2 - y1;
            double t = ((px - x1) * wx + (py - y1) * wy) / (len * len);
            if (requireMidSpan)
            {
                if (t < 1e-6 || t > 0.999999) return false;
            }
            else
            {
                if (t < 0 || t > 1) return false;
            }

            double qx = x1 + t * wx, qy = y1 + t * wy;
            double dx = px - qx, dy = py - qy;
            dist = Math.Sqrt(dx * dx + dy * dy);
            return dist <= half + 1e-6;
        }

        /// <summary>
        /// Each base is the lower Z of points 1 and 2, compared with an inclusive tolerance.
        /// Returns false when either index is invalid.
        /// </summary>
        internal static bool WallsOnSameLevel(int a, int b, double tol = 0.05)
        {
            double azA;
            if (!TryGetWallBaseZ(a, out azA)) return false;
            double azB;
            if (!TryGetWallBaseZ(b, out azB)) return false;
            return Math.Abs(azA - azB) <= tol;
        }

        /// <summary>شرط مبدئي للدمج: نفس المستوى (الفرق بين القيعان ≤ 5 cm).</summary>
        internal static bool WallsMayCornerJoin(int a, int b, double tol = 0.05)
        {
            return WallsOnSameLevel(a, b, tol);
        }

        internal static bool SameHalfThickness(double a, double b, double tol = 0.001)
        {
            return Math.Abs(a - b) <= tol;
        }

        /// <summary>نفس نصف السماكة بين عنصرين (ضخامة مختلفة = ربط T وليس دمجًا).</summary>
        internal static bool WallsSameThickness(int a, int b, double tol = 0.001)
        {
            // Returns false for out-of-range indices or invalid sections. Otherwise it compares
            // the two half thicknesses within tol, 0.001 by default.
            if (a < 1 || b < 1 || a > ShellArch.Number || b > ShellArch.Number) return false;
            int secA = ShellArchStoreAccess.EnsureShellArch(a).SectionIndex;
            int secB = ShellArchStoreAccess.EnsureShellArch(b).SectionIndex;
            if (!ArchWallStoreAccess.IsValidSection(secA) || !ArchWallStoreAccess.IsValidSection(secB)) return false;
            return SameHalfThickness(ArchWallStoreAccess.GetHalfThickness(secA), ArchWallStoreAccess.GetHalfThickness(secB), tol);
        }

        internal static void KeepSpokesMatchingHalf(List<Spoke> spokes, double half, double tol = 0.001)
        {
            if (spokes == null) return;
            // Removes in place, walking backwards so RemoveAt never skips an entry.
            for (int i = spokes.Count - 1; i >= 0; i--)
            {
                if (!SameHalfThickness(spokes[i].Half, half, tol))
                    spokes.RemoveAt(i);
            }
        }

        internal static bool TryGetFullCrossingCutStations(
            double bx1, double by1, double bx2, double by2,
            double hx1, double hy1, double hx2, double hy2, double hostHalf,
            out double s0, out double s1)
        {
            // Finds where a branch centerline passes right through a host wall's body, as stations
            // (distances from the branch start) where it crosses the host's two faces. Both
            // centerlines must truly intersect, each at least 0.001 inside its own segment.
            // Example: branch (0,0)–(10,0) and host (5,−3)–(5,3) with half 0.15 give s0 4.85 and
            // s1 5.15.
            s0 = s1 = 0.0;
            double dx = bx2 - bx1, dy = by2 - by1;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-9 || hostHalf <= 0) return false;
            double ux = dx / len, uy = dy / len;

            double hdx = hx2 - hx1, hdy = hy2 - hy1;
            double hlen = Math.Sqrt(hdx * hdx + hdy * hdy);
            if (hlen < 1e-9) return false;
            double hux = hdx / hlen, huy = hdy / hlen;

            double nhx = -huy, nhy = hux;
            if (AreCollinearDirections(ux, uy, hux, huy)) return false;

            double denom = ux * huy - uy * hux;
            if (Math.Abs(denom) < 1e-12) return false;
            // t and u are the distances along the branch and along the host to the centerline
            // crossing, taken from the cross-product form of line intersection.
            double t = ((hx1 - bx1) * huy - (hy1 - by1) * hux) / denom;
            double u = ((hx1 - bx1) * uy - (hy1 - by1) * ux) / denom;
            if (t < ThicknessMatchTol || t > len - ThicknessMatchTol) return false;
            if (u < ThicknessMatchTol || u > hlen - ThicknessMatchTol) return false;

            // Each face line is the host centerline shifted ±hostHalf along its left normal. The
            // branch centerline is intersected with each, and the hits are turned into stations by
            // projecting onto the branch direction.
            double topX = hx1 + nhx * hostHalf, topY = hy1 + nhy * hostHalf;
            double botX = hx1 - nhx * hostHalf, botY = hy1 - nhy * hostHalf;
            double s0a, t0, s1a, t1;
            if (!TryIntersectLines(bx1, by1, ux, uy, topX, topY, hux, huy, out s0a, out t0)) return false;
            if (!TryIntersectLines(bx1, by1, ux, uy, botX, botY, hux, huy, out s1a, out t1)) return false;

            double sa = (s0a - bx1) * ux + (t0 - by1) * uy;
            double sb = (s1a - bx1) * ux + (t1 - by1) * uy;
            s0 = Math.Min(sa, sb);
            s1 = Math.Max(sa, sb);
            // Force an actual through-cross; endpoint overlaps stay on miter path.
            if (s1 - s0 < 1e-6) return false;
            if (s0 <= ThicknessMatchTol || s1 >= len - ThicknessMatchTol) return false;
            return true;
        }

        internal static bool TryBranchSidesOnHostFace(
            double bx1, double by1, double bx2, double by2, double bHalf,
            double hx1, double hy1, double hx2, double hy2, double hostHalf,
            int faceSign,
            out double c0x, out double c0y, out double c1x, out double c1y)
        {
            // Intersects the branch's two side lines (its centerline ±bHalf along its left normal)
            // with one host face. faceSign > 0 picks the face on the host's left normal, < 0 the
            // other face, and 0 fails. c0 comes from the branch's left side and c1 from its right.
            c0x = c0y = c1x = c1y = 0.0;
            if (faceSign == 0 || bHalf <= 0 || hostHalf <= 0) return false;

            double ax = bx2 - bx1, ay = by2 - by1;
            double alen = Math.Sqrt(ax * ax + ay * ay);
            double hdx = hx2 - hx1, hdy = hy2 - hy1;
            double hlen = Math.Sqrt(hdx * hdx + hdy * hdy);
            if (alen < 1e-9 || hlen < 1e-9) return false;
            double aux = ax / alen, auy = ay / alen;
            double anx = -auy, any = aux;
            double hux = hdx / hlen, huy = hdy / hlen;
            double hnx = -huy, hny = hux;
            double sgn = (faceSign > 0) ? 1.0 : -1.0;
            double fx = hx1 + sgn * hnx * hostHalf;
            double fy = hy1 + sgn * hny * hostHalf;

            if (!TryIntersectLines(bx1 + anx * bHalf, by1 + any * bHalf, aux, auy, fx, fy, hux, huy,
                    out c0x, out c0y)) return false;
            if (!TryIntersectLines(bx1 - anx * bHalf, by1 - any * bHalf, aux, auy, fx, fy, hux, huy,
                    out c1x, out c1y)) return false;
            return true;
        }

        internal static bool TryFlushBranchEndToHostFace(
            double x1, double y1, double x2, double y2, double half, bool atStart,
            double hx1, double hy1, double hx2, double hy2, double hostHalf,
            out double leftX, out double leftY, out double rightX, out double rightY,
            out double tClip)
        {
            // Squares a branch end onto the host face nearer the branch's own body, returning the
            // two corners and the clip station. Unlike TryClipEndToHostNearFace, it does not check
            // that the end lies inside the host. It only requires the chosen face station to be no
            // more than 0.05 beyond either branch end, and then clamps it into [0, length].
            leftX = leftY = rightX = rightY = 0.0;
            tClip = 0.0;
            double ax = x2 - x1, ay = y2 - y1;
            double alen = Math.Sqrt(ax * ax + ay * ay);
            if (alen < 1e-9 || half <= 0 || hostHalf <= 0) return false;
            double aux = ax / alen, auy = ay / alen;
            double anx = -auy, any = aux;

            double hdx = hx2 - hx1, hdy = hy2 - hy1;
            double hlen = Math.Sqrt(hdx * hdx + hdy * hdy);
            if (hlen < 1e-9) return false;
            double hux = hdx / hlen, huy = hdy / hlen;
            double hnx = -huy, hny = hux;
            if (AreCollinearDirections(aux, auy, hux, huy)) return false;

            // The exact host faces are clipped against every actual branch body.
            // If a branch is beside the host rather than across it, there is no
            // body intersection and the ordinary miter path must draw intact.
            double topX = hx1 + hnx * hostHalf, topY = hy1 + hny * hostHalf;
            double botX = hx1 - hnx * hostHalf, botY = hy1 - hny * hostHalf;
            double s0a, t0, s1a, t1;
            if (!TryIntersectLines(x1, y1, aux, auy, topX, topY, hux, huy, out s0a, out t0)) return false;
            if (!TryIntersectLines(x1, y1, aux, auy, botX, botY, hux, huy, out s1a, out t1)) return false;

            double s0 = (s0a - x1) * aux + (t0 - y1) * auy;
            double s1 = (s1a - x1) * aux + (t1 - y1) * auy;
            double sMin = Math.Min(s0, s1), sMax = Math.Max(s0, s1);
            if (sMax - sMin < 1e-6) return false;

            // rel is the far end's signed offset from the host centerline along the host normal,
            // and its sign picks the face the body approaches from: the top face (s0) when rel ≥
            // 0. Within 0.25 × hostHalf of the centerline the side is unclear. The face on the
            // body's side is then used: the larger station at the start, the smaller at the end.
            double wtx = atStart ? x2 : x1, wty = atStart ? y2 : y1;
            double rel = (wtx - hx1) * hnx + (wty - hy1) * hny;
            double st = (rel >= 0.0) ? s0 : s1;
            if (Math.Abs(rel) < hostHalf * 0.25)
                st = atStart ? sMax : sMin;
            if (st < -0.05 ||
                st > alen + 0.05)
                return false;
            if (st < 0) st = 0;
            if (st > alen) st = alen;

            // sign tells TryBranchSidesOnHostFace which face to use: +1 when st is the top face's
            // station.
            int sign = (Math.Abs(st - s0) <= Math.Abs(st - s1)) ? 1 : -1;
            double c0x, c0y, c1x, c1y;
            if (!TryBranchSidesOnHostFace(x1, y1, x2, y2, half,
                    hx1, hy1, hx2, hy2, hostHalf, sign,
                    out c0x, out c0y, out c1x, out c1y)) return false;

            // c0 must be the corner with the larger offset along the branch's left normal,
            // measured from the centerline point at st. This ties the left and right outputs to
            // the branch's left normal.
            double bxAtT = x1 + aux * st, byAtT = y1 + auy * st;
            double h0 = (c0x - bxAtT) * anx + (c0y - byAtT) * any;
            double h1 = (c1x - bxAtT) * anx + (c1y - byAtT) * any;
            if (h0 < h1)
            {
                double tx = c0x, ty = c0y;
                c0x = c1x; c0y = c1y; c1x = tx; c1y = ty;
            }
            // The second check puts c1 on the −normal side of c0.
            double vx = c1x - c0x, vy = c1y - c0y;
            if (vx * (-anx) + vy * (-any) < 0.0)
            {
                double tx = c0x, ty = c0y;
                c0x = c1x; c0y = c1y; c1x = tx; c1y = ty;
            }
            leftX = c0x; leftY = c0y; rightX = c1x; rightY = c1y; tClip = st;
            return true;
        }

        internal static void CollectFullCrossingCuts(int branchWall,
            List<(int host, double s0, double s1)> cuts)
        {
            // Appends (host, s0, s1) for every lower-numbered wall on the branch's level that the
            // branch passes right through, then sorts and merges the list. Only walls with a
            // smaller index act as hosts, so wall 1 has none and returns early. Entries already in
            // the list are kept and take part in the sort and merge.
            if (cuts == null || branchWall < 2) return;
            double storyZ;
            if (!TryGetWallBaseZ(branchWall, out storyZ)) return;
            double bx1, by1, bx2, by2, bHalf, bLen;
            if (!TryDescribeWallBody(branchWall, storyZ, out bx1, out by1, out bx2, out by2, out bHalf, out bLen))
                return;

            for (int w = 1; w < branchWall; w++)
            {
                if (!WallsOnSameLevel(branchWall, w)) continue;
                double hx1, hy1, hx2, hy2, hostHalf, dummy;
                if (!TryDescribeWallBody(w, storyZ, out hx1, out hy1, out hx2, out hy2, out hostHalf, out dummy))
                    continue;
                double s0, s1;
                if (!TryGetFullCrossingCutStations(bx1, by1, bx2, by2,
                        hx1, hy1, hx2, hy2, hostHalf, out s0, out s1))
                    continue;
                cuts.Add((w, s0, s1));
            }

            // Sort by host station (s0); merge only if SAME host and touching stations.
            // Different hosts in line must stay separate cut pairs (three walls = three relations).
            if (cuts.Count < 2) return;
            // The merge compares each entry only with the last kept one. An entry with the same
            // host whose start is within 1e-4 of the kept end extends it; any other entry is kept
            // as is. Example: host 3 at [2.0, 2.3] and host 3 at [2.25, 2.6] become [2.0, 2.6],
            // while host 3 then host 4 stay separate. Slots after the last kept entry are then
            // removed.
            cuts.Sort((a, b) => a.s0.CompareTo(b.s0));
            int write = 0;
            for (int i = 1; i < cuts.Count; i++)
            {
                if (cuts[i].host == cuts[write].host && cuts[i].s0 <= cuts[write].s1 + 1e-4)
                    cuts[write] = (cuts[write].host, cuts[write].s0, Math.Max(cuts[write].s1, cuts[i].s1));
                else
                    cuts[++write] = cuts[i];
            }
            if (write + 1 < cuts.Count)
                cuts.RemoveRange(write + 1, cuts.Count - write - 1);
        }

        internal static void BranchCornersAtStation(
            double bx1, double by1, double bx2, double by2, double half, double s,
            out double lx, out double ly, out double rx, out double ry)
        {
            // Corners across the branch at distance s from its start: the centerline point there
            // pushed ±half along the left normal. The outputs stay zero for a zero-length branch
            // or a non-positive half. s is not clamped to the branch length.
            lx = ly = rx = ry = 0.0;
            double dx = bx2 - bx1, dy = by2 - by1;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-9 || half <= 0) return;
            double ux = dx / len, uy = dy / len;
            double lnx = -uy, lny = ux;
            double cx = bx1 + ux * s, cy = by1 + uy * s;
            lx = cx + lnx * half; ly = cy + lny * half;
            rx = cx - lnx * half; ry = cy - lny * half;
        }

        /// <summary>
        /// Tops are compared within tol; returns false if either top can't be read.
        /// </summary>
        internal static bool WallsSameTop(int a, int b, double tol = 0.05)
        {
            double topA, topB;
            if (!TryGetWallTopZ(a, out topA)) return false;
            if (!TryGetWallTopZ(b, out topB)) return false;
            return Math.Abs(topA - topB) <= tol;
        }

        /// <summary>أعلى عنصر — للتحقق فقط، ليس للقطع في 3D.</summary>
        private static bool TryGetWallTopZ(int wall, out double topZ)
        {
            // When RoofWallClip.TryGetIntentTops succeeds, the higher of its two values is the
            // top. Otherwise the top is the highest point Z, with PointNumbers below 1 treated as
            // 4. The final check is true once any point has been read.
            topZ = 0.0;
            if (wall < 1 || wall > ShellArch.Number) return false;
            // Arch intent is the single wall layout authority.
            var ar = ShellArchStoreAccess.EnsureShellArch(wall);
            if (ar == null) return false;
            double gz, tz;
            if (RoofWallClip.TryGetIntentTops(ar, out gz, out tz))
            {
                topZ = Math.Max(gz, tz);
                return true;
            }
            int np = ar.PointNumbers; if (np < 1) np = 4;
            topZ = double.MinValue;
            for (int p = 1; p <= np; p++) if (ar.PointZReal[p] > topZ) topZ = ar.PointZReal[p];
            return topZ > double.MinValue * 0.5;
        }

        /// <summary>
        /// The base is the lower Z of points 1 and 2 only, not of all points.
        /// </summary>
        private static bool TryGetWallBaseZ(int wall, out double baseZ)
        {
            baseZ = 0.0;
            if (wall < 1 || wall > ShellArch.Number) return false;
            var ar = ShellArchStoreAccess.EnsureShellArch(wall);
            if (ar == null) return false;
            baseZ = Math.Min(ar.PointZReal[1], ar.PointZReal[2]);
            return true;
        }


        /// <summary>تداخل عمودي > 5 cm (ممرات ضيقة على 20 حاجزًا).</summary>
        internal static bool WallsVerticallyOverlap(int a, int b, double minOverlap = 0.05)
        {
            // Overlap is the lower top minus the higher bottom. For example, A at 0–3 and B at
            // 2.98–6 overlap by 0.02, below the 0.05 default, so the result is false.
            double a0, a1, b0, b1;
            if (!TryGetWallZRange(a, out a0, out a1)) return false;
            if (!TryGetWallZRange(b, out b0, out b1)) return false;
            double ov = Math.Min(a1, b1) - Math.Max(a0, b0);
            return ov >= minOverlap;
        }

        /// <summary>
        /// Z extremes over the wall's points, with PointNumbers below 1 treated as 4.
        /// </summary>
        private static bool TryGetWallZRange(int wall, out double z0, out double z1)
        {
            z0 = double.MaxValue;
            z1 = double.MinValue;
            if (wall < 1 || wall > ShellArch.Number) return false;
            StructuralShellArchElement ar = ShellArchStoreAccess.EnsureShellArch(wall);
            int np = ar.PointNumbers;
            if (np < 1) np = 4;
            for (int p = 1; p <= np; p++)
            {
                double z = ar.PointZReal[p];
                if (z < z0) z0 = z;
                if (z > z1) z1 = z;
            }
            return z1 >= z0;
        }

        /// <summary>
        /// Gives the same result as TryPickPrimaryClipHost with the same arguments.
        /// </summary>
        internal static bool TryGetMidSpanHost(
            double px, double py, double storyZ, double tol, int excludeWall,
            out int host, out double hx1, out double hy1, out double hx2, out double hy2, out double hostHalf)
        {
            return TryPickPrimaryClipHost(px, py, storyZ, tol, excludeWall,
                out host, out hx1, out hy1, out hx2, out hy2, out hostHalf);
        }

        /// <summary>
        /// Base within 0.05 of storyZ, inclusive.
        /// </summary>
        private static bool SameStoryLoose(int wall, double storyZ)
        {
            double baseZ;
            if (!TryGetWallBaseZ(wall, out baseZ)) return false;
            return Math.Abs(baseZ - storyZ) <= 0.05;
        }

        /// <summary>
        /// Filters by story only, the same as CollectArchSpokes.
        /// </summary>
        internal static List<Spoke> CollectArchEndpointSpokes(double px, double py, double storyZ, double tol)
        {
            return CollectArchEndpointSpokes(px, py, 0, tol, storyZ);
        }

        internal static bool TryClipArchEndToHostNearFace(
            int wall, bool atStart, double half, double tol,
            out double leftX, out double leftY, out double rightX, out double rightY)
        {
            // The story is the lower Z of points 1 and 2. The host is picked at the chosen end,
            // excluding the wall itself, and the end is clipped to that host's face. Fails when no
            // host contains the end.
            leftX = leftY = rightX = rightY = 0.0;
            double rawX1 = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[1];
            double rawY1 = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[1];
            double rawX2 = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[2];
            double rawY2 = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[2];
            double storyZ = Math.Min(ShellArchStoreAccess.EnsureShellArch(wall).PointZReal[1], ShellArchStoreAccess.EnsureShellArch(wall).PointZReal[2]);
            double px = atStart ? rawX1 : rawX2;
            double py = atStart ? rawY1 : rawY2;
            int hostWall; double hx1, hy1, hx2, hy2, hostHalf;
            if (!TryPickPrimaryClipHost(px, py, storyZ, tol, wall,
                    out hostWall, out hx1, out hy1, out hx2, out hy2, out hostHalf)) return false;

            double tC;
            return TryClipEndToHostNearFace(rawX1, rawY1, rawX2, rawY2, half, atStart,
                hx1, hy1, hx2, hy2, hostHalf, tol,
                out leftX, out leftY, out rightX, out rightY, out _, out tC);
        }

        /// <summary>
        /// Flush end: two side planes; polygon endpoint = intersection of opposite side (nearest host face).
        /// GC cuts are not applied here — rebuild ring passes them into ClipFootprintBarWithHostFace only.
        /// </summary>
        internal static bool TryClipEndToHostNearFace(
            double x1, double y1, double x2, double y2, double half, bool atStart,
            double hx1, double hy1, double hx2, double hy2, double hostHalf,
            double tol,
            out double leftX, out double leftY, out double rightX, out double rightY,
            out double centerDist)
        {
            // Runs the full clip and drops the clip station.
            double tC;
            return TryClipEndToHostNearFace(x1, y1, x2, y2, half, atStart,
                hx1, hy1, hx2, hy2, hostHalf, tol,
                out leftX, out leftY, out rightX, out rightY, out centerDist, out tC);
        }

        internal static bool TryClipEndToHostNearFace(
            double x1, double y1, double x2, double y2, double half, bool atStart,
            double hx1, double hy1, double hx2, double hy2, double hostHalf,
            double tol,
            out double leftX, out double leftY, out double rightX, out double rightY,
            out double centerDist, out double tClip)
        {
            // Clips the branch end (start or end) flush to the host face its body meets, and
            // outputs the two corners. centerDist is the end's distance from the host centerline,
            // set once the end projects within the host's length. Fails for parallel walls, for an
            // end outside the host's length or thickness, or when the clip would consume the whole
            // branch.
            leftX = leftY = rightX = rightY = 0.0;
            centerDist = double.MaxValue;
            tClip = 0.0;
            double ax = x2 - x1, ay = y2 - y1;
            double alen = Math.Sqrt(ax * ax + ay * ay);
            if (alen < 1e-9 || half <= 0 || hostHalf <= 0) return false;
            double aux = ax / alen, auy = ay / alen;
            double anx = -auy, any = aux;

            double hdx = hx2 - hx1, hdy = hy2 - hy1;
            double hlen = Math.Sqrt(hdx * hdx + hdy * hdy);
            if (hlen < 1e-9) return false;
            double hux = hdx / hlen, huy = hdy / hlen;
            double hnx = -huy, hny = hux;

            if (AreCollinearDirections(aux, auy, hux, huy)) return false;

            double ex = atStart ? x1 : x2;
            double ey = atStart ? y1 : y2;
            // tEnd is the end's projection as a fraction of the host length: the dot product with
            // the unit direction gives a distance, which is divided by the length. It must lie in
            // [0,1].
            double tEnd = ((ex - hx1) * hux + (ey - hy1) * huy) / hlen;
            if (tEnd < 0 || tEnd > 1) return false;

            double proj = hx1 + hdx * tEnd;
            double projY = hy1 + hdy * tEnd;
            centerDist = Math.Sqrt(
                (ex - proj) * (ex - proj) + (ey - projY) * (ey - projY));
            // The end must sit within the host's thickness.
            if (centerDist > hostHalf + 1e-6) return false;

            // Face lines sit ±hostHalf along the host's left normal. s0 and s1 are the stations
            // where the branch centerline meets the top face and the bottom face.
            double topX = hx1 + hnx * hostHalf, topY = hy1 + hny * hostHalf;
            double botX = hx1 - hnx * hostHalf, botY = hy1 - hny * hostHalf;
            double s0a, t0, s1a, t1;
            if (!TryIntersectLines(x1, y1, aux, auy, topX, topY, hux, huy, out s0a, out t0)) return false;
            if (!TryIntersectLines(x1, y1, aux, auy, botX, botY, hux, huy, out s1a, out t1)) return false;

            double s0 = (s0a - x1) * aux + (t0 - y1) * auy;
            double s1 = (s1a - x1) * aux + (t1 - y1) * auy;
            double sMin = Math.Min(s0, s1), sMax = Math.Max(s0, s1);
            if (sMax - sMin < 1e-6) return false;

            // ext is the clip end's station: 0 at the start, the full length at the end.
            double ext = atStart ? 0.0 : alen;
            double wtx = atStart ? x2 : x1;
            double wty = atStart ? y2 : y1;
            double rel = (wtx - hx1) * hnx + (wty - hy1) * hny;
            bool topFace = rel >= 0;
            double planeSign = topFace ? 1.0 : -1.0;
            double fx = hx1 + planeSign * hnx * hostHalf;
            double fy = hy1 + planeSign * hny * hostHalf;
            // Example: host (0,0)–(10,0) with hostHalf 0.15, branch (5,0.1)–(5,4) with half 0.1,
            // clipped at its start. The top face y 0.15 is at station 0.05 and the bottom face y
            // −0.15 at −0.25. The far end has rel 4, so the top face applies and tClip is 0.05.
            // The corners are (4.9, 0.15) left and (5.1, 0.15) right.
            double tClip2 = topFace ? s0 : s1;
            if (Math.Abs(rel) < hostHalf * 0.25)
                tClip2 = atStart ? sMax : sMin;
            // At the start, station 0 must lie between the near face minus tol and the far face
            // plus max(tol, hostHalf), and the clip must leave more than 1e-4 of wall. At the end,
            // the end station must not fall short of the nearer of sMin and the clip by more than
            // tol, and the clip must lie beyond 1e-4.
            if (atStart)
            {
                if (ext < sMin - tol || ext > sMax + Math.Max(tol, hostHalf))
                    return false;
                if (tClip2 >= alen - 1e-4)
                    return false;
            }
            else
            {
                if (ext < Math.Min(sMin, tClip2) - tol) return false;
                if (tClip2 <= 1e-4) return false;
            }

            // The corners use the face whose station is nearer the clip, replacing the fx, fy set
            // above.
            if (Math.Abs(tClip2 - s0) <= Math.Abs(tClip2 - s1))
            {
                fx = topX; fy = topY;
            }
            else
            {
                fx = botX; fy = botY;
            }

            // Every branch centerline gets exactly two parallel side faces.  Both
            // join the chosen host face; neither side is allowed to pick a cap from
            // a different host.
            double c0x, c0y, c1x, c1y;
            if (!TryIntersectLines(x1 + anx * half, y1 + any * half, aux, auy, fx, fy, hux, huy,
                    out c0x, out c0y)) return false;
            if (!TryIntersectLines(x1 - anx * half, y1 - any * half, aux, auy, fx, fy, hux, huy,
                    out c1x, out c1y)) return false;
            // Corners are ordered so that c0 has the larger offset along the branch's left normal
            // from the centerline point at the clip, making c0 left and c1 right.
            double bxAtT = x1 + aux * tClip2, byAtT = y1 + auy * tClip2;
            double h0 = (c0x - bxAtT) * anx + (c0y - byAtT) * any;
            double h1 = (c1x - bxAtT) * anx + (c1y - byAtT) * any;
            if (h0 < h1)
            {
                double tx = c0x, ty = c0y;
                c0x = c1x; c0y = c1y; c1x = tx; c1y = ty;
            }
            double vx = c1x - c0x, vy = c1y - c0y;
            if (vx * (-anx) + vy * (-any) < 0)
            {
                double tx = c0x, ty = c0y;
                c0x = c1x; c0y = c1y; c1x = tx; c1y = ty;
            }

            // Shallow-angle guard: corners farther than 40 × the larger half thickness from the
            // centerline point are rejected. For halves 0.1 and 0.15 the limit is 6.0.
            double maxR = Math.Max(hostHalf, half) * 40.0;
            if ((c0x - bxAtT) * (c0x - bxAtT) + (c0y - byAtT) * (c0y - byAtT) > maxR * maxR)
                return false;
            if ((c1x - bxAtT) * (c1x - bxAtT) + (c1y - byAtT) * (c1y - byAtT) > maxR * maxR)
                return false;

            leftX = c0x; leftY = c0y;
            rightX = c1x; rightY = c1y;
            tClip = tClip2;
            return true;
        }

        /// <summary>إحداثيات محوري الشير الحقيقيين (لا تُستخدم مراكز التقاء plan).</summary>
        internal static bool TryGetShearPlanEnds(int shell, double storyZ, double tol,
            out double x1, out double y1, out double x2, out double y2, out double half)
        {
            // Accepts shells of type 2 or 3 with Visible 0 whose highest joint is within tol of
            // storyZ. For shells, storyZ is therefore a top height, unlike the base height used
            // for arch walls. The plan ends are the first two joints at that height, in joint
            // order, and half is half the wall section's thickness. Fails with fewer than two such
            // joints or a missing or non-positive section.
            x1 = y1 = x2 = y2 = half = 0;
            int stype = StructuralModelAnalysisBridge.GetShellType(shell);
            if (stype != 2 && stype != 3) return false;
            if (StructuralModelAnalysisBridge.GetShellVisible(shell) != 0) return false;

            double maxZ = -1e9;
            for (int p = 1; p <= StructuralModelAnalysisBridge.GetShellPointNumbers(shell); p++)
            {
                double z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(shell, p));
                if (maxZ < z) maxZ = z;
            }
            if (Math.Abs(maxZ - storyZ) > tol) return false;

            // found counts joints at storyZ, and the loop stops at the second one.
            int found = 0;
            for (int p = 1; p <= StructuralModelAnalysisBridge.GetShellPointNumbers(shell); p++)
            {
                int j1 = StructuralModelAnalysisBridge.GetShellJointNo(shell, p);
                if (Math.Abs(StructuralModelAnalysisBridge.GetZ(j1) - storyZ) > tol) continue;
                if (found == 0)
                {
                    x1 = StructuralModelAnalysisBridge.GetX(j1); y1 = StructuralModelAnalysisBridge.GetY(j1);
                    found = 1;
                }
                else
                {
                    x2 = StructuralModelAnalysisBridge.GetX(j1); y2 = StructuralModelAnalysisBridge.GetY(j1);
                    found = 2;
                    break;
                }
            }
            if (found != 2) return false;

            int sec = StructuralModelAnalysisBridge.GetShellSection(shell);
            StructuralWall pier;
            if (!WallStoreAccess.TryGetWall(sec, out pier) || pier == null) return false;
            half = pier.Thickness * 0.5;
            return half > 0;
        }

        internal static List<Spoke> CollectShearSpokes(double px, double py, double storyZ, double tol)
        {
            // Shell counterpart of the arch endpoint collection. Every shell whose plan end, from
            // TryGetShearPlanEnds, lies within tol of P gives one spoke pointing away from P.
            // There is no level filter beyond that story test.
            List<Spoke> spokes = new List<Spoke>();
            for (int s = 1; s <= StructuralModelAnalysisBridge.GetShellCount(); s++)
            {
                double x1, y1, x2, y2, half;
                if (!TryGetShearPlanEnds(s, storyZ, tol, out x1, out y1, out x2, out y2, out half))
                    continue;

                bool atStart = SamePlanXY(px, py, x1, y1, tol);
                bool atEnd = SamePlanXY(px, py, x2, y2, tol);
                if (!atStart && !atEnd) continue;

                double dx = x2 - x1, dy = y2 - y1;
                double len = Math.Sqrt(dx * dx + dy * dy);
                if (len < 1e-9) continue;
                dx /= len;
                dy /= len;

                // ux outward from joint P; atEnd => outward is -(x2-x1)/len
                if (atEnd)
                {
                    dx = -dx;
                    dy = -dy;
                }

                Spoke spoke = new Spoke
                {
                    Ux = dx,
                    Uy = dy,
                    Half = half,
                    Angle = Math.Atan2(dy, dx)
                };
                spokes.Add(spoke);
            }

            return spokes;
        }

        internal static bool TryMiterShearEnd(
            int shell, bool atStart, double x1, double y1, double x2, double y2, double half,
            double storyZ, double tol,
            out double leftX, out double leftY, out double rightX, out double rightY)
        {
            // Follows the arch miter path without host clipping: spokes at P of equal half
            // thickness, with the own spoke set to half, then TryMiterFromSpokes. Returns false
            // when fewer than two spokes remain or the miter fails. Corners are in the shells'
            // joint frame; callers add any offsets.
            leftX = leftY = rightX = rightY = 0.0;
            double px = atStart ? x1 : x2;
            double py = atStart ? y1 : y2;
            double dx = x2 - x1, dy = y2 - y1;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-9) return false;
            dx /= len;
            dy /= len;
            double ax = atStart ? dx : -dx;
            double ay = atStart ? dy : -dy;

            List<Spoke> spokes = CollectShearSpokes(px, py, storyZ, tol);
            for (int i = 0; i < spokes.Count; i++)
            {
                if (Math.Abs(spokes[i].Ux - ax) < 1e-6 && Math.Abs(spokes[i].Uy - ay) < 1e-6)
                {
                    Spoke s = spokes[i];
                    s.Half = half;
                    spokes[i] = s;
                }
            }

            KeepSpokesMatchingHalf(spokes, half);
            return TryMiterFromSpokes(px, py, ax, ay, -dy, dx, spokes,
                out leftX, out leftY, out rightX, out rightY);
        }

        /// <summary>قفل إحداثيات المغزل: face1 Real = يسار/يمين التقسيم النهائي.</summary>
        internal static void AssignOffsetCornersLocked(
            int jBot, int jTop, bool face1IsLeft,
            double lx, double ly, double rx, double ry,
            double[] x1, double[] y1, double[] x2, double[] y2)
        {
            // Writes one end's corners into the two face arrays at jBot and, when jTop > 0, also
            // at jTop, so the lower and upper points share one plan position. face1IsLeft decides
            // whether x1/y1 take the left or the right corner. There is no bounds check, so the
            // indices must be valid for all four arrays.
            if (face1IsLeft)
            {
                x1[jBot] = lx; y1[jBot] = ly;
                x2[jBot] = rx; y2[jBot] = ry;
                if (jTop > 0)
                {
                    x1[jTop] = lx; y1[jTop] = ly;
                    x2[jTop] = rx; y2[jTop] = ry;
                }
            }
            else
            {
                x1[jBot] = rx; y1[jBot] = ry;
                x2[jBot] = lx; y2[jBot] = ly;
                if (jTop > 0)
                {
                    x1[jTop] = rx; y1[jTop] = ry;
                    x2[jTop] = lx; y2[jTop] = ly;
                }
            }
        }

        private static bool IsFace1Left(double[] x1, double[] y1, double cx, double cy, double wnx, double wny, int jRef)
        {
            // Face 1 is left when its point jRef lies on the (wnx, wny) side of (cx, cy); zero
            // counts as left.
            double rx = x1[jRef] - cx, ry = y1[jRef] - cy;
            return rx * wnx + ry * wny >= 0;
        }

        private static int FindArchTopIndex(int wall, int bottomJ)
        {
            // Finds the point above bottomJ: another point within 0.05 in plan and more than 0.001
            // higher, with the first in point order winning. For 4-point walls with no such match,
            // point 1 pairs with 4 and point 2 with 3. Otherwise the result is 0, meaning none.
            double px = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[bottomJ];
            double py = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[bottomJ];
            double z0 = ShellArchStoreAccess.EnsureShellArch(wall).PointZReal[bottomJ];
            for (int k = 1; k <= ShellArchStoreAccess.EnsureShellArch(wall).PointNumbers; k++)
            {
                if (k == bottomJ) continue;
                if (SamePlanXY(px, py, ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[k], ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[k], 0.05) &&
                    ShellArchStoreAccess.EnsureShellArch(wall).PointZReal[k] > z0 + ThicknessMatchTol)
                    return k;
            }
            if (ShellArchStoreAccess.EnsureShellArch(wall).PointNumbers == 4)
            {
                switch (bottomJ)
                {
                    case 1: return 4;
                    case 2: return 3;
                    default: return 0;
                }
            }
            return 0;
        }

        /// <summary>جسم 3D واحد لبلاطة متصلة — فلاش مع المضيف.</summary>
        internal static void ApplyArchWallPlanMiter3D(
            int wall, double half,
            double[] PrealX1, double[] PrealY1, double[] PrealX2, double[] PrealY2,
            int profN = 0)
        {
            // Moves the plan corners of a wall's offset profile to their joined positions, and
            // only when MergeArchWallCorners3D is 1. A profN below 4 is raised to 4, and the
            // arrays must be longer than profN because index profN can be written. Each end is
            // written only if TryMiterArchEnd succeeds; otherwise its corners are left untouched.
            if (Myglobals.MergeArchWallCorners3D != 1 || half <= 0) return;
            if (PrealX1 == null || PrealY1 == null || PrealX2 == null || PrealY2 == null) return;
            if (profN < 4) profN = 4;
            if (PrealX1.Length <= profN) return;

            double dx = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[2] - ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[1];
            double dy = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[2] - ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[1];
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-9) return;
            double wnx = -dy / len, wny = dx / len;

            double cx = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[1], cy = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[1];
            // The face side is decided once, from point 1 of face 1 and the wall's left normal, so
            // both ends use the same mapping.
            bool face1Left = IsFace1Left(PrealX1, PrealY1, cx, cy, wnx, wny, 1);

            // With more than four profile points, the upper partners of points 1 and 2 are fixed
            // at profN and 3. Otherwise they are found by plan position and height, falling back
            // to profN and 3 when none is found.
            int jBot1 = profN > 4 ? profN : FindArchTopIndex(wall, 1);
            int jTop1 = profN > 4 ? 3 : FindArchTopIndex(wall, 2);
            if (jBot1 <= 0) jBot1 = profN;
            if (jTop1 <= 0) jTop1 = 3;

            double lx0, ly0, rx0, ry0;
            if (TryMiterArchEnd(wall, true, half, CornerEndpointTol,
                out lx0, out ly0, out rx0, out ry0))
                AssignOffsetCornersLocked(1, jBot1, face1Left, lx0, ly0, rx0, ry0, PrealX1, PrealY1, PrealX2, PrealY2);

            double lx1, ly1, rx1, ry1;
            if (TryMiterArchEnd(wall, false, half, CornerEndpointTol,
                out lx1, out ly1, out rx1, out ry1))
                AssignOffsetCornersLocked(2, jTop1, face1Left, lx1, ly1, rx1, ry1, PrealX1, PrealY1, PrealX2, PrealY2);
        }

        /// <summary>نفس تماسك الحاجز لبلاطة الشير (U2/U3).</summary>
        internal static void ApplyShearWallPlanMiter3D(int shell, double half,
            double DX, double DY, double[] PrealX1, double[] PrealY1, double[] PrealX2, double[] PrealY2)
        {
            // Shell version, where the story is the highest joint Z. Joint coordinates plus DX, DY
            // give the frame of the Preal arrays, and the miter corners are shifted by the same
            // offsets before writing. Every joint within CornerEndpointTol of an end in plan gets
            // that end's corners, so lower and upper joints are written separately with jTop 0.
            if (Myglobals.MergeArchWallCorners3D != 1 || half <= 0) return;
            int stype = StructuralModelAnalysisBridge.GetShellType(shell);
            if (stype != 2 && stype != 3) return;
            int np = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            double storyZ = -1e9;
            for (int p = 1; p <= np; p++)
            {
                double z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(shell, p));
                if (z > storyZ) storyZ = z;
            }

            double x1, y1, x2, y2, halfPlan;
            if (!TryGetShearPlanEnds(shell, storyZ, CornerEndpointTol, out x1, out y1, out x2, out y2, out halfPlan))
                return;

            double dx = x2 - x1, dy = y2 - y1;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-9) return;
            double wnx = -dy / len, wny = dx / len;
            // jRef is the first joint at the plan start; if none matches, joint 1 decides the face
            // side.
            int jRef = 0;
            for (int p = 1; p <= np; p++)
            {
                int joint = StructuralModelAnalysisBridge.GetShellJointNo(shell, p);
                double absX = StructuralModelAnalysisBridge.GetX(joint) + DX;
                double absY = StructuralModelAnalysisBridge.GetY(joint) + DY;
                if (SamePlanXY(absX, absY, x1 + DX, y1 + DY, CornerEndpointTol)) { jRef = p; break; }
            }
            if (jRef == 0) jRef = 1;
            bool face1Left = IsFace1Left(PrealX1, PrealY1, x1 + DX, y1 + DY, wnx, wny, jRef);

            double lx0, ly0, rx0, ry0;
            if (TryMiterShearEnd(shell, true, x1, y1, x2, y2, half, storyZ, CornerEndpointTol,
                out lx0, out ly0, out rx0, out ry0))
            {
                // Shifts the corners from the joint frame into the Preal frame.
                lx0 += DX; ly0 += DY; rx0 += DX; ry0 += DY;
                for (int p = 1; p <= np; p++)
                {
                    int joint = StructuralModelAnalysisBridge.GetShellJointNo(shell, p);
                    double absX = StructuralModelAnalysisBridge.GetX(joint) + DX;
                    double absY = StructuralModelAnalysisBridge.GetY(joint) + DY;
                    if (SamePlanXY(absX, absY, x1 + DX, y1 + DY, CornerEndpointTol))
                        AssignOffsetCornersLocked(p, 0, face1Left, lx0, ly0, rx0, ry0, PrealX1, PrealY1, PrealX2, PrealY2);
                }
            }

            double lx1, ly1, rx1, ry1;
            if (TryMiterShearEnd(shell, false, x1, y1, x2, y2, half, storyZ, CornerEndpointTol,
                out lx1, out ly1, out rx1, out ry1))
            {
                lx1 += DX; ly1 += DY; rx1 += DX; ry1 += DY;
                for (int p = 1; p <= np; p++)
                {
                    int joint = StructuralModelAnalysisBridge.GetShellJointNo(shell, p);
                    double absX = StructuralModelAnalysisBridge.GetX(joint) + DX;
                    double absY = StructuralModelAnalysisBridge.GetY(joint) + DY;
                    if (SamePlanXY(absX, absY, x2 + DX, y2 + DY, CornerEndpointTol))
                        AssignOffsetCornersLocked(p, 0, face1Left, lx1, ly1, rx1, ry1, PrealX1, PrealY1, PrealX2, PrealY2);
                }
            }
        }

        private static bool TryFindBranchSpoke(List<Spoke> spokes, Spoke along, out Spoke branch)
        {
            // Returns the first spoke that is neither parallel nor opposite to along. branch stays
            // equal to along when no such spoke exists.
            branch = along;
            for (int i = 0; i < spokes.Count; i++)
            {
                if (!AreCollinearDirections(along.Ux, along.Uy, spokes[i].Ux, spokes[i].Uy))
                {
                    branch = spokes[i];
                    return true;
                }
            }
            return false;
        }

        private static double Cross2(double ax, double ay, double bx, double by, double cx, double cy)
        {
            // Z component of (b − a) × (c − a): positive when c is left of the directed line a→b,
            // zero when the three points are collinear.
            return (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);
        }

        /// <summary>شعاع عبر القمم الزاوية + التقاطع الثلاثي (داخل/خارج) — كتلة وصل رئيسية.</summary>
        internal static bool TryBuildJoinCorePlanPolygon(double px, double py,
            List<Spoke> spokes, out List<double> hx, out List<double> hy)
        {
            // Builds the plan outline of the shared block at a joint with three or more spokes.
            // Candidate points are the miter point of each sector between angular neighbours, plus
            // both end corners of every spoke. Their convex hull, counterclockwise, is the result.
            // Fails when a sector miter fails or fewer than three hull points remain. The caller's
            // list is not reordered.
            hx = new List<double>();
            hy = new List<double>();
            if (spokes == null || spokes.Count < 3) return false;

            // A sorted copy gives counterclockwise order, and index i+1 wraps around to close the
            // ring.
            List<Spoke> sorted = new List<Spoke>(spokes);
            sorted.Sort((a, b) => a.Angle.CompareTo(b.Angle));
            int m = sorted.Count;
            List<double> sx = new List<double>(), sy = new List<double>();
            for (int i = 0; i < m; i++)
            {
                Spoke a = sorted[i];
                Spoke b = sorted[(i + 1) % m];
                // Neighbours running straight through have no miter point. A face point P + normal
                // × the larger half is used instead, on the side where the first non-parallel
                // spoke lies. For example, east and west spokes with half 0.1 and a north branch
                // give P + (0, 0.1).
                if (AreCollinearDirections(a.Ux, a.Uy, b.Ux, b.Uy))
                {
                    Spoke branch;
                    if (!TryFindBranchSpoke(sorted, a, out branch)) continue;
                    double nx = -a.Uy;
                    double ny = a.Ux;
                    if (nx * branch.Ux + ny * branch.Uy < 0.0) { nx = -nx; ny = -ny; }
                    double wFace = Math.Max(a.Half, b.Half);
                    sx.Add(px + nx * wFace);
                    sy.Add(py + ny * wFace);
                    continue;
                }
                double mx, my;
                if (!TrySectorMiter(px, py, a.Ux, a.Uy, a.Half,
                        b.Ux, b.Uy, b.Half, out mx, out my))
                    return false;
                sx.Add(mx); sy.Add(my);
            }
            // Adds each spoke's own end corners from TryMiterFromSpokes. Each call gets a fresh
            // copy because that method sorts its list, and a spoke whose miter fails adds nothing.
            for (int i = 0; i < m; i++)
            {
                Spoke a = sorted[i];
                double lnx = -a.Uy, lny = a.Ux;
                double mTriX, mTriY, mTri2X, mTri2Y;
                if (!TryMiterFromSpokes(px, py, a.Ux, a.Uy, lnx, lny, new List<Spoke>(sorted),
                        out mTriX, out mTriY, out mTri2X, out mTri2Y))
                    continue;
                sx.Add(mTriX); sy.Add(mTriY);
                sx.Add(mTri2X); sy.Add(mTri2Y);
            }

            // دمج نقاط الشعاع + محيط زوايا الشعاع ثم تقطيعها إلى مضلع convex hull
            if (!BuildConvexHullXY(sx, sy, out hx, out hy))
                return false;
            if (hx.Count < 3) return false;
            return true;
        }

        private static bool BuildConvexHullXY(List<double> xs, List<double> ys,
            out List<double> hx, out List<double> hy)
        {
            // Points are sorted by x, then y. The lower chain is built left to right and the upper
            // chain right to left, and a point is popped while the last turn is not strictly
            // counterclockwise, so collinear and repeated points drop out. Each chain's last point
            // repeats the other chain's first and is removed. The HashSet stops an index from
            // being added twice. The result runs counterclockwise from the lowest-x point.
            hx = new List<double>();
            hy = new List<double>();
            int n = xs.Count;
            if (n < 3) return false;

            // Andrew monotone chain — rejects any concave reflex point.
            List<int> idx = new List<int>();
            for (int i = 0; i < n; i++) idx.Add(i);
            idx.Sort((i, j) =>
            {
                int c = xs[i].CompareTo(xs[j]);
                return c != 0 ? c : ys[i].CompareTo(ys[j]);
            });

            List<int> lower = new List<int>();
            for (int a = 0; a < idx.Count; a++)
            {
                int i = idx[a];
                while (lower.Count >= 2 &&
                    Cross2(xs[lower[lower.Count - 2]], ys[lower[lower.Count - 2]],
                        xs[lower[lower.Count - 1]], ys[lower[lower.Count - 1]], xs[i], ys[i]) <= 0)
                    lower.RemoveAt(lower.Count - 1);
                lower.Add(i);
            }

            List<int> upper = new List<int>();
            for (int a = idx.Count - 1; a >= 0; a--)
            {
                int i = idx[a];
                while (upper.Count >= 2 &&
                    Cross2(xs[upper[upper.Count - 2]], ys[upper[upper.Count - 2]],
                        xs[upper[upper.Count - 1]], ys[upper[upper.Count - 1]], xs[i], ys[i]) <= 0)
                    upper.RemoveAt(upper.Count - 1);
                upper.Add(i);
            }

            if (lower.Count > 0) lower.RemoveAt(lower.Count - 1);
            if (upper.Count > 0) upper.RemoveAt(upper.Count - 1);

            HashSet<int> seen = new HashSet<int>();
            for (int k = 0; k < lower.Count; k++)
            {
                int i = lower[k];
                if (!seen.Add(i)) continue;
                hx.Add(xs[i]);
                hy.Add(ys[i]);
            }
            for (int k = 0; k < upper.Count; k++)
            {
                int i = upper[k];
                if (!seen.Add(i)) continue;
                hx.Add(xs[i]);
                hy.Add(ys[i]);
            }
            return hx.Count >= 3;
        }

        private static void GetArchZRangeAtJoint(double px, double py, double storyZ, double tol,
            out double zBot, out double zTop)
        {
            // Lowest and highest point Z over shown walls on the story that end at P within tol.
            // Collapses to storyZ when no wall qualifies.
            zBot = 1e99;
            zTop = -1e99;
            for (int v = 1; v <= ShellArch.Number; v++)
            {
                if (ShellArchStoreAccess.EnsureShellArch(v).Visible != 0 || !IsArchOnStory(v, storyZ, ThicknessMatchTol))
                    continue;
                bool atStart = SamePlanXY(px, py, ShellArchStoreAccess.EnsureShellArch(v).PointXReal[1], ShellArchStoreAccess.EnsureShellArch(v).PointYReal[1], tol);
                bool atEnd = SamePlanXY(px, py, ShellArchStoreAccess.EnsureShellArch(v).PointXReal[2], ShellArchStoreAccess.EnsureShellArch(v).PointYReal[2], tol);
                if (!atStart && !atEnd) continue;
                for (int p = 1; p <= ShellArchStoreAccess.EnsureShellArch(v).PointNumbers; p++)
                {
                    double z = ShellArchStoreAccess.EnsureShellArch(v).PointZReal[p];
                    if (z < zBot) zBot = z;
                    if (z > zTop) zTop = z;
                }
            }
            if (zBot > zTop)
            {
                zBot = storyZ;
                zTop = storyZ;
            }
        }

        private static void GetShearZRangeAtJoint(double px, double py, double storyZ, double tol,
            out double zBot, out double zTop)
        {
            // Same Z range for shells ending at P, also collapsing to storyZ when none qualifies.
            zBot = 1e99;
            zTop = -1e99;
            for (int s = 1; s <= StructuralModelAnalysisBridge.GetShellCount(); s++)
            {
                double x1, y1, x2, y2, half;
                if (!TryGetShearPlanEnds(s, storyZ, tol, out x1, out y1, out x2, out y2, out half))
                    continue;
                bool atStart = SamePlanXY(px, py, x1, y1, tol);
                bool atEnd = SamePlanXY(px, py, x2, y2, tol);
                if (!atStart && !atEnd) continue;
                for (int p = 1; p <= StructuralModelAnalysisBridge.GetShellPointNumbers(s); p++)
                {
                    double z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(s, p));
                    if (z < zBot) zBot = z;
                    if (z > zTop) zTop = z;
                }
            }
            if (zBot > zTop)
            {
                zBot = storyZ;
                zTop = storyZ;
            }
        }

        private static void GetArchCoreColor(int wall, out int R, out int G, out int B, out int transparency)
        {
            // Defaults to grey 180 with transparency 255. The section material's color and
            // transparency replace these when it is found. Without a section definition, material
            // id 0 is looked up.
            R = G = B = 180;
            transparency = 255;
            int sec = ShellArchStoreAccess.EnsureShellArch(wall).SectionIndex;
            if (!ArchWallStoreAccess.IsValidSection(sec)) return;
            StructuralArchWallSection def;
            int mat = ArchWallStoreAccess.TryGetArchWall(sec, out def) && def != null
                ? ArchWallStoreAccess.GetLayerMaterial(def, 1, false)
                : 0;
            StructuralMaterial m;
            if (MaterialStoreAccess.TryGetMaterial(mat, out m) && m != null)
            {
                R = m.ColorR;
                G = m.ColorG;
                B = m.ColorB;
                transparency = m.Transparency;
            }
        }

        /// <summary>
        /// Id, half thickness and outward unit direction of one wall or shell ending at a joint.
        /// </summary>
        private struct OwnerCandidate
        {
            public int Id;
            public double Half;
            public double Ux;
            public double Uy;
        }

        /// <summary>
        /// Ux, Uy are the unit direction from the joint along the wall, and Half is the half
        /// thickness. Angle is atan2 of the direction, used for counterclockwise sorting and
        /// nearest-angle lookup. Every builder here sets Angle from Ux, Uy.
        /// </summary>
        internal struct Spoke
        {
            public double Ux;
            public double Uy;
            public double Half;
            public double Angle;
        }

        private static int PickOwnerFromCandidates(List<OwnerCandidate> cands)
        {
            // When any two candidates run along one line, only the collinear candidates may own
            // the joint; otherwise all may. Among those allowed, the largest half wins, and ties
            // within 1e-9 go to the lowest id. Example: walls 4 east and 7 west, both half 0.1,
            // and wall 9 north with half 0.15. Wall 9 is excluded and wall 4 wins the tie. Returns
            // 0 when there are no candidates.
            if (cands == null || cands.Count == 0) return 0;
            HashSet<int> collinearCaps = new HashSet<int>();
            for (int i = 0; i < cands.Count; i++)
            {
                for (int j = i + 1; j < cands.Count; j++)
                {
                    if (!AreCollinearDirections(cands[i].Ux, cands[i].Uy, cands[j].Ux, cands[j].Uy))
                        continue;
                    collinearCaps.Add(cands[i].Id);
                    collinearCaps.Add(cands[j].Id);
                }
            }

            int bestId = 0;
            double bestHalf = -1.0;
            for (int i = 0; i < cands.Count; i++)
            {
                if (collinearCaps.Count > 0 && !collinearCaps.Contains(cands[i].Id))
                    continue;
                OwnerCandidate c = cands[i];
                if (c.Half > bestHalf || (Math.Abs(c.Half - bestHalf) < 1e-9 && (bestId == 0 || c.Id < bestId)))
                {
                    bestHalf = c.Half;
                    bestId = c.Id;
                }
            }
            return bestId;
        }

        /// <summary>
        /// #33: of the drawn walls meeting at this joint choose one canonical owner for the
        /// shared union body. Structural wall DATA (shell-to-wall indices) stays untouched;
        /// only the preview polygon assignment is canonical.
        /// </summary>
        private static int PickArchOwnerWall(double px, double py, double storyZ, double tol)
        {
            // Candidates are shown walls on the story ending at P within tol, with a valid
            // section, positive half and nonzero length. Each direction points away from P.
            List<OwnerCandidate> cands = new List<OwnerCandidate>();
            for (int v = 1; v <= ShellArch.Number; v++)
            {
                if (ShellArchStoreAccess.EnsureShellArch(v).Visible != 0 || !IsArchOnStory(v, storyZ, ThicknessMatchTol))
                    continue;
                bool atStart = SamePlanXY(px, py, ShellArchStoreAccess.EnsureShellArch(v).PointXReal[1], ShellArchStoreAccess.EnsureShellArch(v).PointYReal[1], tol);
                bool atEnd = SamePlanXY(px, py, ShellArchStoreAccess.EnsureShellArch(v).PointXReal[2], ShellArchStoreAccess.EnsureShellArch(v).PointYReal[2], tol);
                if (!atStart && !atEnd) continue;
                int sec = ShellArchStoreAccess.EnsureShellArch(v).SectionIndex;
                if (!ArchWallStoreAccess.IsValidSection(sec)) continue;
                double half = ArchWallStoreAccess.GetHalfThickness(sec);
                if (half <= 0) continue;
                double dx = ShellArchStoreAccess.EnsureShellArch(v).PointXReal[2] - ShellArchStoreAccess.EnsureShellArch(v).PointXReal[1];
                double dy = ShellArchStoreAccess.EnsureShellArch(v).PointYReal[2] - ShellArchStoreAccess.EnsureShellArch(v).PointYReal[1];
                double len = Math.Sqrt(dx * dx + dy * dy);
                if (len < 1e-9) continue;
                dx /= len; dy /= len;
                double ux = atStart ? dx : -dx;
                double uy = atStart ? dy : -dy;
                cands.Add(new OwnerCandidate { Id = v, Half = half, Ux = ux, Uy = uy });
            }
            return PickOwnerFromCandidates(cands);
        }

        private static int PickShearOwnerShell(double px, double py, double storyZ, double tol)
        {
            // Same candidate rules for shells, using ends from TryGetShearPlanEnds.
            List<OwnerCandidate> cands = new List<OwnerCandidate>();
            for (int s = 1; s <= StructuralModelAnalysisBridge.GetShellCount(); s++)
            {
                double x1, y1, x2, y2, half;
                if (!TryGetShearPlanEnds(s, storyZ, tol, out x1, out y1, out x2, out y2, out half))
                    continue;
                bool atStart = SamePlanXY(px, py, x1, y1, tol);
                bool atEnd = SamePlanXY(px, py, x2, y2, tol);
                if (!atStart && !atEnd) continue;
                double dx = x2 - x1, dy = y2 - y1;
                double len = Math.Sqrt(dx * dx + dy * dy);
                if (len < 1e-9) continue;
                dx /= len; dy /= len;
                double ux = atStart ? dx : -dx;
                double uy = atStart ? dy : -dy;
                cands.Add(new OwnerCandidate { Id = s, Half = half, Ux = ux, Uy = uy });
            }
            return PickOwnerFromCandidates(cands);
        }

        private static void GetArchWallZRange(int wall, out double zBot, out double zTop)
        {
            // A PointNumbers below 2 is treated as 4 points, and the range collapses to 0 when no
            // point was read.
            zBot = 1e99;
            zTop = -1e99;
            int n = ShellArchStoreAccess.EnsureShellArch(wall).PointNumbers;
            if (n < 2) n = 4;
            for (int p = 1; p <= n; p++)
            {
                double z = ShellArchStoreAccess.EnsureShellArch(wall).PointZReal[p];
                if (z < zBot) zBot = z;
                if (z > zTop) zTop = z;
            }
            if (zBot > zTop) { zBot = 0.0; zTop = 0.0; }
        }

        private static void GetShearWallZRange(int shell, out double zBot, out double zTop)
        {
            // The range stays at 1e99 and −1e99 when the shell has no points.
            zBot = 1e99;
            zTop = -1e99;
            int n = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            for (int p = 1; p <= n; p++)
            {
                double z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(shell, p));
                if (z < zBot) zBot = z;
                if (z > zTop) zTop = z;
            }
        }

        private static void HideArchOwnerEndCapAtJoint(int wall, double px, double py, double tol)
        {
            // Hides the wall's quad surfaces whose four corners all lie within capTol of P in plan
            // and whose height span exceeds half of capTol, that is, vertical end faces at the
            // joint. capTol widens to 1.5 × the half thickness, for example 0.15 for half 0.1.
            // Visible is set to 1, the value the loops here skip.
            double capTol = tol;
            int sec = ShellArchStoreAccess.EnsureShellArch(wall).SectionIndex;
            if (ArchWallStoreAccess.IsValidSection(sec))
                capTol = Math.Max(tol, ArchWallStoreAccess.GetHalfThickness(sec) * 1.5);
            for (int k = 1; k <= SurfaceArchWall.Number; k++)
            {
                if (SurfaceArchWall.InShellArch[k] != wall) continue;
                if (SurfaceArchWall.PointNumbers[k] != 4) continue;
                bool atJoint = true;
                double minZ = 1e99;
                double maxZ = -1e99;
                for (int p = 1; p <= 4; p++)
                {
                    if (!SamePlanXY(SurfaceArchWall.XReal[k, p], SurfaceArchWall.YReal[k, p], px, py, capTol))
                    {
                        atJoint = false;
                        break;
                    }
                    double z = SurfaceArchWall.ZReal[k, p];
                    if (z < minZ) minZ = z;
                    if (z > maxZ) maxZ = z;
                }
                if (!atJoint) continue;
                if (maxZ - minZ > capTol * 0.5)
                    SurfaceArchWall.Visible[k] = 1;
            }
        }

        private static void HideShearOwnerEndCapAtJoint(int shell, double px, double py, double half, double tol)
        {
            // Same end-face test for a shell's quad surfaces, with capTol taken from the given
            // half.
            double capTol = Math.Max(tol, half * 1.5);
            for (int k = 1; k <= SurfaceShell.Number; k++)
            {
                if (SurfaceShell.InShell[k] != shell) continue;
                if (SurfaceShell.PointNumbers[k] != 4) continue;
                bool atJoint = true;
                double minZ = 1e99;
                double maxZ = -1e99;
                for (int p = 1; p <= 4; p++)
                {
                    if (!SamePlanXY(SurfaceShell.XReal[k, p], SurfaceShell.YReal[k, p], px, py, capTol))
                    {
                        atJoint = false;
                        break;
                    }
                    double z = SurfaceShell.ZReal[k, p];
                    if (z < minZ) minZ = z;
                    if (z > maxZ) maxZ = z;
                }
                if (!atJoint) continue;
                if (maxZ - minZ > capTol * 0.5) SurfaceShell.Visible[k] = 1;
            }
        }

        private static int NearestHullIndex(List<double> hx, List<double> hy, double x, double y)
        {
            // Index of the vertex with the least squared distance, first index on ties, −1 for an
            // empty hull.
            int best = -1;
            double bestD = double.MaxValue;
            for (int i = 0; i < hx.Count; i++)
            {
                double dx = hx[i] - x, dy = hy[i] - y;
                double d = dx * dx + dy * dy;
                if (d < bestD) { bestD = d; best = i; }
            }
            return best;
        }

        /// <summary>
        /// مسار خارج البلاطة على محيط الهل بين نقطتي الحزام الجانبي.
        /// </summary>
        private static void HullPathIntermediates(List<double> hx, List<double> hy,
            double ax, double ay, double bx, double by,
            List<double> outX, List<double> outY)
        {
            // Walks the hull from the vertex nearest a to the vertex nearest b, both forwards and
            // backwards. It keeps the walk with more vertices (forwards on a tie) and outputs that
            // walk's vertices without its two end ones. Output lists are cleared first. Nothing is
            // output for fewer than three vertices, or when a and b map to the same vertex. The
            // count guard stops a walk after n + 1 entries.
            outX.Clear();
            outY.Clear();
            int n = hx.Count;
            if (n < 3) return;
            int ia = NearestHullIndex(hx, hy, ax, ay);
            int ib = NearestHullIndex(hx, hy, bx, by);
            if (ia < 0 || ib < 0 || ia == ib) return;

            List<int> cw = new List<int>();
            for (int k = ia; ; k = (k + 1) % n)
            {
                cw.Add(k);
                if (k == ib) break;
                if (cw.Count > n) break;
            }
            List<int> ccw = new List<int>();
            for (int k = ia; ; k = (k - 1 + n) % n)
            {
                ccw.Add(k);
                if (k == ib) break;
                if (ccw.Count > n) break;
            }

            List<int> path = cw.Count >= ccw.Count ? cw : ccw;
            for (int t = 1; t < path.Count - 1; t++)
            {
                int k = path[t];
                outX.Add(hx[k]);
                outY.Add(hy[k]);
            }
        }

        private static void HideAllArchSurfacesOfWall(int wall)
        {
            // Sets Visible to 1 on every surface tied to the wall.
            for (int k = 1; k <= SurfaceArchWall.Number; k++)
            {
                if (SurfaceArchWall.InShellArch[k] == wall)
                    SurfaceArchWall.Visible[k] = 1;
            }
        }

        private static void HideAllShearSurfacesOfShell(int shell)
        {
            // Sets Visible to 1 on every surface tied to the shell.
            for (int k = 1; k <= SurfaceShell.Number; k++)
            {
                if (SurfaceShell.InShell[k] == shell)
                    SurfaceShell.Visible[k] = 1;
            }
        }

        private static bool CanEmitArchExtrudedSolid(
            List<double> polyX, List<double> polyY, double zBot, double zTop)
        {
            // A prism with n outline points needs n + 2 surfaces, two caps and n sides, and the
            // total must stay below 9990. With 9983 surfaces already, a 6-point outline fails. n
            // must be 3 to 200 and the height nonzero.
            int n = polyX == null ? 0 : polyX.Count;
            if (n < 3 || n > 200) return false;
            if (Math.Abs(zTop - zBot) < 1e-9) return false;
            if (SurfaceArchWall.Number + 2 + n >= 9990) return false;
            return true;
        }

        private static void EmitArchExtrudedSolid(
            List<double> polyX, List<double> polyY, double zBot, double zTop,
            int refWall, int R, int G, int B, int transparency)
        {
            // Appends a bottom cap (Order 1) and a top cap (Order 2) as Type 10 polygons. Then it
            // adds one Type 20 quad per outline edge with Order 3 + i, ordered bottom i, bottom
            // i+1, top i+1, top i; the closing edge wraps from the last point to the first. All
            // surfaces copy the reference wall's Selected and Visible and take the given color.
            if (!CanEmitArchExtrudedSolid(polyX, polyY, zBot, zTop)) return;
            int n = polyX.Count;
            SurfaceArchWall.Number++;
            int s1 = SurfaceArchWall.Number;
            SurfaceArchWall.InShellArch[s1] = refWall;
            SurfaceArchWall.Selected[s1] = ShellArchStoreAccess.EnsureShellArch(refWall).Selected;
            SurfaceArchWall.Visible[s1] = ShellArchStoreAccess.EnsureShellArch(refWall).Visible;
            SurfaceArchWall.Order[s1] = 1;
            SurfaceArchWall.PointNumbers[s1] = n;
            SurfaceArchWall.Type[s1] = 10;
            SurfaceArchWall.ColorR[s1] = R;
            SurfaceArchWall.ColorG[s1] = G;
            SurfaceArchWall.ColorB[s1] = B;
            SurfaceArchWall.Transparency[s1] = transparency;
            SurfaceArchWall.Texture[s1] = 0;
            for (int i = 0; i < n; i++)
            {
                SurfaceArchWall.XReal[s1, i + 1] = polyX[i];
                SurfaceArchWall.YReal[s1, i + 1] = polyY[i];
                SurfaceArchWall.ZReal[s1, i + 1] = zBot;
            }

            SurfaceArchWall.Number++;
            int s2 = SurfaceArchWall.Number;
            SurfaceArchWall.InShellArch[s2] = refWall;
            SurfaceArchWall.Selected[s2] = ShellArchStoreAccess.EnsureShellArch(refWall).Selected;
            SurfaceArchWall.Visible[s2] = ShellArchStoreAccess.EnsureShellArch(refWall).Visible;
            SurfaceArchWall.Order[s2] = 2;
            SurfaceArchWall.PointNumbers[s2] = n;
            SurfaceArchWall.Type[s2] = 10;
            SurfaceArchWall.ColorR[s2] = R;
            SurfaceArchWall.ColorG[s2] = G;
            SurfaceArchWall.ColorB[s2] = B;
            SurfaceArchWall.Transparency[s2] = transparency;
            SurfaceArchWall.Texture[s2] = 0;
            for (int i = 0; i < n; i++)
            {
                SurfaceArchWall.XReal[s2, i + 1] = polyX[i];
                SurfaceArchWall.YReal[s2, i + 1] = polyY[i];
                SurfaceArchWall.ZReal[s2, i + 1] = zTop;
            }

            for (int i = 0; i < n; i++)
            {
                int i2 = (i + 1) % n;
                SurfaceArchWall.Number++;
                int k = SurfaceArchWall.Number;
                SurfaceArchWall.InShellArch[k] = refWall;
                SurfaceArchWall.Selected[k] = ShellArchStoreAccess.EnsureShellArch(refWall).Selected;
                SurfaceArchWall.Visible[k] = ShellArchStoreAccess.EnsureShellArch(refWall).Visible;
                SurfaceArchWall.Order[k] = 3 + i;
                SurfaceArchWall.PointNumbers[k] = 4;
                SurfaceArchWall.Type[k] = 20;
                SurfaceArchWall.ColorR[k] = R;
                SurfaceArchWall.ColorG[k] = G;
                SurfaceArchWall.ColorB[k] = B;
                SurfaceArchWall.Transparency[k] = transparency;
                SurfaceArchWall.Texture[k] = 0;
                SurfaceArchWall.XReal[k, 1] = polyX[i]; SurfaceArchWall.YReal[k, 1] = polyY[i]; SurfaceArchWall.ZReal[k, 1] = zBot;
                SurfaceArchWall.XReal[k, 2] = polyX[i2]; SurfaceArchWall.YReal[k, 2] = polyY[i2]; SurfaceArchWall.ZReal[k, 2] = zBot;
                SurfaceArchWall.XReal[k, 3] = polyX[i2]; SurfaceArchWall.YReal[k, 3] = polyY[i2]; SurfaceArchWall.ZReal[k, 3] = zTop;
                SurfaceArchWall.XReal[k, 4] = polyX[i]; SurfaceArchWall.YReal[k, 4] = polyY[i]; SurfaceArchWall.ZReal[k, 4] = zTop;
            }
        }

        private static void EmitShearExtrudedSolid(
            List<double> polyX, List<double> polyY, double zBot, double zTop,
            int refShell)
        {
            // Same layout for shells, with type and visibility copied from the reference shell.
            // Each surface index is read from SurfaceShell.Number once TryAllocateNext succeeds. A
            // failed allocation stops emission there, and surfaces already written remain.
            int n = polyX.Count;
            if (n < 3 || n > 200) return;
            if (Math.Abs(zTop - zBot) < 1e-9) return;
            if (!LegacySurfaceShellAllocator.EnsureCapacity(SurfaceShell.Number + 2 + n, false)) return;

            int refType = StructuralModelAnalysisBridge.GetShellType(refShell);
            int refVis = StructuralModelAnalysisBridge.GetShellVisible(refShell);

            if (!LegacySurfaceShellAllocator.TryAllocateNext(false)) return;
            int s1 = SurfaceShell.Number;
            SurfaceShell.InShell[s1] = refShell;
            SurfaceShell.Order[s1] = 1;
            SurfaceShell.PointNumbers[s1] = n;
            SurfaceShell.Type[s1] = refType;
            SurfaceShell.Visible[s1] = refVis;
            for (int i = 0; i < n; i++)
            {
                SurfaceShell.XReal[s1, i + 1] = polyX[i];
                SurfaceShell.YReal[s1, i + 1] = polyY[i];
                SurfaceShell.ZReal[s1, i + 1] = zBot;
            }

            if (!LegacySurfaceShellAllocator.TryAllocateNext(false)) return;
            int s2 = SurfaceShell.Number;
            SurfaceShell.InShell[s2] = refShell;
            SurfaceShell.Order[s2] = 2;
            SurfaceShell.PointNumbers[s2] = n;
            SurfaceShell.Type[s2] = refType;
            SurfaceShell.Visible[s2] = refVis;
            for (int i = 0; i < n; i++)
            {
                SurfaceShell.XReal[s2, i + 1] = polyX[i];
                SurfaceShell.YReal[s2, i + 1] = polyY[i];
                SurfaceShell.ZReal[s2, i + 1] = zTop;
            }

            for (int i = 0; i < n; i++)
            {
                int i2 = (i + 1) % n;
                if (!LegacySurfaceShellAllocator.TryAllocateNext(false)) return;
                int k = SurfaceShell.Number;
                SurfaceShell.InShell[k] = refShell;
                SurfaceShell.Order[k] = 3 + i;
                SurfaceShell.PointNumbers[k] = 4;
                SurfaceShell.Type[k] = refType;
                SurfaceShell.Visible[k] = refVis;
                SurfaceShell.XReal[k, 1] = polyX[i]; SurfaceShell.YReal[k, 1] = polyY[i]; SurfaceShell.ZReal[k, 1] = zBot;
                SurfaceShell.XReal[k, 2] = polyX[i2]; SurfaceShell.YReal[k, 2] = polyY[i2]; SurfaceShell.ZReal[k, 2] = zBot;
                SurfaceShell.XReal[k, 3] = polyX[i2]; SurfaceShell.YReal[k, 3] = polyY[i2]; SurfaceShell.ZReal[k, 3] = zTop;
                SurfaceShell.XReal[k, 4] = polyX[i]; SurfaceShell.YReal[k, 4] = polyY[i]; SurfaceShell.ZReal[k, 4] = zTop;
            }
        }

        /// <summary>
        /// Full rebuilt mitered/clipped footprint.
        /// One-list body = مرجع تزامن سقف/قيعان.
        /// </summary>
        internal static bool TryGetArchMiteredFootprint(int wall, double half, double tol,
            out double lsX, out double lsY, out double rsX, out double rsY,
            out double leX, out double leY, out double reX, out double reY)
        {
            // The join flags are discarded.
            bool jsD, jeD;
            return TryGetArchJoinedFootprint(wall, half, tol,
                out lsX, out lsY, out rsX, out rsY, out leX, out leY, out reX, out reY, out jsD, out jeD);
        }

        internal static bool TryGetArchJoinedFootprint(int wall, double half, double tol,
            out double lsX, out double lsY, out double rsX, out double rsY,
            out double leX, out double leY, out double reX, out double reY,
            out bool joinStart, out bool joinEnd)
        {
            // ls/rs are the left and right corners at the start, le/re at the end, with left on
            // the wall's left normal for 1→2. Each end is joined through TryMiterArchEnd, or else
            // squared off at ±half from the endpoint; the flags report which. Returns false only
            // when an unjoined end belongs to a zero-length wall.
            lsX = lsY = rsX = rsY = leX = leY = reX = reY = 0.0;
            joinStart = joinEnd = false;
            joinStart = TryMiterArchEnd(wall, true, half, tol, out lsX, out lsY, out rsX, out rsY);
            if (!joinStart)
            {
                // Unjoined endpoints are drawn intact.
                double rx1 = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[1], ry1 = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[1];
                double rdx1 = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[2] - rx1, rdy1 = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[2] - ry1;
                double rlen1 = Math.Sqrt(rdx1 * rdx1 + rdy1 * rdy1);
                if (rlen1 < 1e-9) return false;
                rdx1 /= rlen1; rdy1 /= rlen1;
                // The left normal of (dx, dy) is (−dy, dx), so ls = start + half·(−dy, dx) and rs
                // is its mirror.
                lsX = rx1 - rdy1 * half; lsY = ry1 + rdx1 * half;
                rsX = rx1 + rdy1 * half; rsY = ry1 - rdx1 * half;
            }
            joinEnd = TryMiterArchEnd(wall, false, half, tol, out leX, out leY, out reX, out reY);
            if (!joinEnd)
            {
                double rx2 = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[2], ry2 = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[2];
                double rdx2 = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[2] - ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[1];
                double rdy2 = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[2] - ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[1];
                double rlen2 = Math.Sqrt(rdx2 * rdx2 + rdy2 * rdy2);
                if (rlen2 < 1e-9) return false;
                rdx2 /= rlen2; rdy2 /= rlen2;
                leX = rx2 - rdy2 * half; leY = ry2 + rdx2 * half;
                reX = rx2 + rdy2 * half; reY = ry2 - rdx2 * half;
            }
            return true;
        }

        internal static bool TryGetArchWallPlanSnapFootprint(int wall, double storyZ,
            out double[] cornerX, out double[] cornerY)
        {
            // Plan outline for snapping. The wall must be shown, point 1 or 2 must lie within
            // 0.001 of storyZ, and no point may fall below storyZ after both are rounded to
            // RoundingL digits. With MergeArchWallCorners equal to 1 the joined footprint is used;
            // otherwise it is a plain rectangle around the centerline. Corners go in 1-based
            // arrays of length 5, ordered ls, le, re, rs around the outline.
            cornerX = null; cornerY = null;
            if (wall < 1 || wall > ShellArch.Number || ShellArchStoreAccess.EnsureShellArch(wall).Visible != 0) return false;
            if (Math.Abs(ShellArchStoreAccess.EnsureShellArch(wall).PointZReal[1] - storyZ) > ThicknessMatchTol &&
                Math.Abs(ShellArchStoreAccess.EnsureShellArch(wall).PointZReal[2] - storyZ) > ThicknessMatchTol)
                return false;
            int np = ShellArchStoreAccess.EnsureShellArch(wall).PointNumbers; if (np < 1) np = 4;
            for (int p = 1; p <= np; p++)
                if (Math.Round(ShellArchStoreAccess.EnsureShellArch(wall).PointZReal[p], Myglobals.RoundingL) < Math.Round(storyZ, Myglobals.RoundingL))
                    return false;
            int sec = ShellArchStoreAccess.EnsureShellArch(wall).SectionIndex;
            if (!ArchWallStoreAccess.IsValidSection(sec)) return false;
            double half = ArchWallStoreAccess.GetHalfThickness(sec);
            if (half <= 0) return false;
            double lsX, lsY, rsX, rsY, leX, leY, reX, reY;
            if (Myglobals.MergeArchWallCorners == 1)
            {
                if (!TryGetArchMiteredFootprint(wall, half, CornerEndpointTol,
                        out lsX, out lsY, out rsX, out rsY, out leX, out leY, out reX, out reY))
                    return false;
            }
            else
            {
                double x1 = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[1], y1 = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[1];
                double x2 = ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[2], y2 = ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[2];
                double dx = x2 - x1, dy = y2 - y1;
                double len = Math.Sqrt(dx * dx + dy * dy);
                if (len < 1e-9) return false;
                double ux = dx / len, uy = dy / len;
                double nx = -uy, ny = ux;
                lsX = x1 + nx * half; lsY = y1 + ny * half;
                leX = x2 + nx * half; leY = y2 + ny * half;
                reX = x2 - nx * half; reY = y2 - ny * half;
                rsX = x1 - nx * half; rsY = y1 - ny * half;
            }
            cornerX = new double[5]; cornerY = new double[5];
            cornerX[1] = lsX; cornerY[1] = lsY; cornerX[2] = leX; cornerY[2] = leY;
            cornerX[3] = reX; cornerY[3] = reY; cornerX[4] = rsX; cornerY[4] = rsY;
            return true;
        }

        private static void RebuildArchOwnerAsOneBody(int owner, double tol,
            List<double[]> coreHx, List<double[]> coreHy,
            List<double> corePx, List<double> corePy)
        {
            // Turns the owner's footprint into one polygon that also covers the join cores at its
            // ends, then replaces its surfaces with a single prism. The base outline runs ls → le
            // → re → rs.
            int sec = ShellArchStoreAccess.EnsureShellArch(owner).SectionIndex;
            if (!ArchWallStoreAccess.IsValidSection(sec)) return;
            double half = ArchWallStoreAccess.GetHalfThickness(sec);
            if (half <= 0) return;

            double lsX, lsY, rsX, rsY, leX, leY, reX, reY;
            if (!TryGetArchMiteredFootprint(owner, half, tol,
                    out lsX, out lsY, out rsX, out rsY, out leX, out leY, out reX, out reY))
                return;

            List<double> polyX = new List<double>();
            List<double> polyY = new List<double>();
            // ls → le → re → rs
            polyX.Add(lsX); polyY.Add(lsY);
            polyX.Add(leX); polyY.Add(leY);
            polyX.Add(reX); polyY.Add(reY);
            polyX.Add(rsX); polyY.Add(rsY);

            List<double> midX = new List<double>(), midY = new List<double>();
            for (int c = 0; c < coreHx.Count; c++)
            {
                List<double> hxL = new List<double>(coreHx[c]);
                List<double> hyL = new List<double>(coreHy[c]);
                // A core at the owner's start adds its hull path from the rs side round to ls,
                // appended after rs so the ring closes back to ls. A core at the end adds its path
                // from le to re, inserted at index 2 between le and re. Appends at the tail never
                // move indices 0–2, so cores can come in any order.
                bool endIsPlanStart = SamePlanXY(corePx[c], corePy[c],
                    ShellArchStoreAccess.EnsureShellArch(owner).PointXReal[1], ShellArchStoreAccess.EnsureShellArch(owner).PointYReal[1], tol);
                if (endIsPlanStart)
                {
                    HullPathIntermediates(hxL, hyL, rsX, rsY, lsX, lsY, midX, midY);
                    for (int k = 0; k < midX.Count; k++)
                    {
                        polyX.Add(midX[k]); polyY.Add(midY[k]);
                    }
                }
                else
                {
                    HullPathIntermediates(hxL, hyL, leX, leY, reX, reY, midX, midY);
                    int at = 2;
                    for (int k = 0; k < midX.Count; k++)
                    {
                        polyX.Insert(at + k, midX[k]);
                        polyY.Insert(at + k, midY[k]);
                    }
                }
            }

            double zBot, zTop;
            GetArchWallZRange(owner, out zBot, out zTop);
            // Checked before hiding, so the wall keeps its old surfaces when the prism can't be
            // emitted.
            if (!CanEmitArchExtrudedSolid(polyX, polyY, zBot, zTop)) return;

            int refCol = owner;
            int cR, cG, cB, cTr;
            GetArchCoreColor(refCol, out cR, out cG, out cB, out cTr);
            HideAllArchSurfacesOfWall(owner);
            EmitArchExtrudedSolid(polyX, polyY, zBot, zTop, refCol, cR, cG, cB, cTr);
        }

        private static bool TryGetShearMiteredFootprint(int owner, double storyZ, double tol,
            out double x1, out double y1, out double x2, out double y2, out double half,
            out double lsX, out double lsY, out double rsX, out double rsY,
            out double leX, out double leY, out double reX, out double reY)
        {
            // Shell footprint: joined corners where TryMiterShearEnd succeeds, otherwise square
            // ends at ±half along (−dy, dx). Coordinates are in the joint frame. Returns false
            // only when the plan ends can't be read or the length is zero.
            x1 = y1 = x2 = y2 = half = 0;
            lsX = lsY = rsX = rsY = leX = leY = reX = reY = 0;
            if (!TryGetShearPlanEnds(owner, storyZ, tol, out x1, out y1, out x2, out y2, out half))
                return false;
            double dx = x2 - x1, dy = y2 - y1;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-9) return false;
            dx /= len; dy /= len;

            if (!TryMiterShearEnd(owner, true, x1, y1, x2, y2, half, storyZ, tol,
                out lsX, out lsY, out rsX, out rsY))
            {
                lsX = x1 - dy * half; lsY = y1 + dx * half;
                rsX = x1 + dy * half; rsY = y1 - dx * half;
            }
            if (!TryMiterShearEnd(owner, false, x1, y1, x2, y2, half, storyZ, tol,
                out leX, out leY, out reX, out reY))
            {
                leX = x2 - dy * half; leY = y2 + dx * half;
                reX = x2 + dy * half; reY = y2 - dx * half;
            }
            return true;
        }

        private static void RebuildShearOwnerAsOneBody(int owner, double storyZ, double tol,
            List<double[]> coreHx, List<double[]> coreHy,
            List<double> corePx, List<double> corePy)
        {
            // Same splicing as the arch rebuild. The polygon is then shifted by the shell's DX,
            // DY, and the height range by DZ, before emission. Capacity for n + 2 surfaces is
            // checked before the shell's surfaces are hidden.
            double x1, y1, x2, y2, half;
            double lsX, lsY, rsX, rsY, leX, leY, reX, reY;
            if (!TryGetShearMiteredFootprint(owner, storyZ, tol,
                    out x1, out y1, out x2, out y2, out half,
                    out lsX, out lsY, out rsX, out rsY, out leX, out leY, out reX, out reY))
                return;

            List<double> polyX = new List<double>();
            List<double> polyY = new List<double>();
            polyX.Add(lsX); polyY.Add(lsY);
            polyX.Add(leX); polyY.Add(leY);
            polyX.Add(reX); polyY.Add(reY);
            polyX.Add(rsX); polyY.Add(rsY);

            List<double> midX = new List<double>(), midY = new List<double>();
            for (int c = 0; c < coreHx.Count; c++)
            {
                List<double> hxL = new List<double>(coreHx[c]);
                List<double> hyL = new List<double>(coreHy[c]);
                bool endIsPlanStart = SamePlanXY(corePx[c], corePy[c], x1, y1, tol);
                if (endIsPlanStart)
                {
                    HullPathIntermediates(hxL, hyL, rsX, rsY, lsX, lsY, midX, midY);
                    for (int k = 0; k < midX.Count; k++)
                    {
                        polyX.Add(midX[k]); polyY.Add(midY[k]);
                    }
                }
                else
                {
                    HullPathIntermediates(hxL, hyL, leX, leY, reX, reY, midX, midY);
                    int at = 2;
                    for (int k = 0; k < midX.Count; k++)
                    {
                        polyX.Insert(at + k, midX[k]);
                        polyY.Insert(at + k, midY[k]);
                    }
                }
            }

            double zBot, zTop;
            GetShearWallZRange(owner, out zBot, out zTop);
            int n = polyX.Count;
            if (n < 3 || n > 200) return;
            if (Math.Abs(zTop - zBot) < 1e-9) return;
            if (!LegacySurfaceShellAllocator.EnsureCapacity(SurfaceShell.Number + 2 + n, false)) return;

            double sDX = StructuralModelAnalysisBridge.GetShellDX(owner);
            double sDY = StructuralModelAnalysisBridge.GetShellDY(owner);
            double sDZ = StructuralModelAnalysisBridge.GetShellDZ(owner);
            // The plan shift is applied only when an offset is nonzero.
            if (Math.Abs(sDX) > 1e-12 || Math.Abs(sDY) > 1e-12)
            {
                for (int i = 0; i < polyX.Count; i++) { polyX[i] += sDX; polyY[i] += sDY; }
            }

            HideAllShearSurfacesOfShell(owner);
            EmitShearExtrudedSolid(polyX, polyY, zBot + sDZ, zTop + sDZ, owner);
        }

        internal static void AppendArchJoinCorePrisms3D()
        {
            // Runs only when MergeArchWallCorners3D is 1. Visits both ends of each shown wall that
            // sits on the story of its own point 1. Each joint gets a core hull when it has three
            // or more spokes, and the hulls are grouped by owner wall. Each owner without openings
            // is then rebuilt as one body.
            if (Myglobals.MergeArchWallCorners3D != 1) return;

            Dictionary<int, List<double[]>> coreHx = new Dictionary<int, List<double[]>>();
            Dictionary<int, List<double[]>> coreHy = new Dictionary<int, List<double[]>>();
            Dictionary<int, List<double>> coreX = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> coreY = new Dictionary<int, List<double>>();
            HashSet<string> joints = new HashSet<string>();

            for (int wall = 1; wall <= ShellArch.Number; wall++)
            {
                if (ShellArchStoreAccess.EnsureShellArch(wall).Visible != 0) continue;
                double storyZ = ShellArchStoreAccess.EnsureShellArch(wall).PointZReal[1];
                if (!IsArchOnStory(wall, storyZ, ThicknessMatchTol)) continue;
                for (int end = 0; end < 2; end++)
                {
                    bool atStart = end == 0;
                    double px = atStart ? ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[1] : ShellArchStoreAccess.EnsureShellArch(wall).PointXReal[2];
                    double py = atStart ? ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[1] : ShellArchStoreAccess.EnsureShellArch(wall).PointYReal[2];
                    // The key rounds plan position and story to 3 decimals, so ends whose values
                    // agree after rounding, such as 1.2344 and 1.2341, share one joint.
                    string key = Math.Round(px, 3) + ";" + Math.Round(py, 3) + ";" + Math.Round(storyZ, 3);
                    if (joints.Contains(key)) continue;
                    List<Spoke> spokes = CollectArchSpokes(px, py, storyZ, CornerEndpointTol);
                    // Joints with fewer than three spokes are not recorded, so another wall's end
                    // at the same point examines them again.
                    if (spokes.Count < 3) continue;

                    // The joint is recorded before its hull is built, so a joint whose hull fails
                    // is not retried.
                    joints.Add(key);
                    List<double> hx, hy;
                    if (!TryBuildJoinCorePlanPolygon(px, py, spokes, out hx, out hy))
                        continue;

                    // owner is below 1 when no candidate qualifies, and the joint then adds no
                    // core.
                    int owner = PickArchOwnerWall(px, py, storyZ, CornerEndpointTol);
                    if (owner < 1) continue;
                    if (!coreHx.ContainsKey(owner))
                    {
                        coreHx[owner] = new List<double[]>();
                        coreHy[owner] = new List<double[]>();
                        coreX[owner] = new List<double>();
                        coreY[owner] = new List<double>();
                    }
                    coreHx[owner].Add(hx.ToArray());
                    coreHy[owner].Add(hy.ToArray());
                    coreX[owner].Add(px);
                    coreY[owner].Add(py);
                }
            }

            foreach (int owner in coreHx.Keys)
            {
                // The generic snake footprint is not valid for openings whose
                // 3D band was rectangularized. Wall openings thus regain the one
                // certified local branch/door-sill contour; ordinary walls keep
                // the v26.6.15 complete snake path.
                if (ArchOpeningSupport.CollectOpenings(owner).Count > 0) continue;
                RebuildArchOwnerAsOneBody(owner, CornerEndpointTol,
                    coreHx[owner], coreHy[owner], coreX[owner], coreY[owner]);
            }
        }

        internal static void AppendShearJoinCorePrisms3D()
        {
            // Shell counterpart of the arch pass. The story is each shell's highest joint Z, the
            // tolerance is 0.05 throughout, and each owner is rebuilt at the story of its first
            // recorded core. There is no opening check.
            if (Myglobals.MergeArchWallCorners3D != 1) return;
            Dictionary<int, List<double[]>> coreHx = new Dictionary<int, List<double[]>>();
            Dictionary<int, List<double[]>> coreHy = new Dictionary<int, List<double[]>>();
            Dictionary<int, List<double>> coreX = new Dictionary<int, List<double>>();
            Dictionary<int, List<double>> coreY = new Dictionary<int, List<double>>();
            Dictionary<int, double> coreZ = new Dictionary<int, double>();
            HashSet<string> joints = new HashSet<string>();

            for (int s = 1; s <= StructuralModelAnalysisBridge.GetShellCount(); s++)
            {
                int stype = StructuralModelAnalysisBridge.GetShellType(s);
                if (stype != 2 && stype != 3) continue;
                int np = StructuralModelAnalysisBridge.GetShellPointNumbers(s);
                double storyZ = -1e9;
                for (int p = 1; p <= np; p++)
                {
                    double z = StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(s, p));
                    if (z > storyZ) storyZ = z;
                }
                double x1, y1, x2, y2, half;
                if (!TryGetShearPlanEnds(s, storyZ, 0.05, out x1, out y1, out x2, out y2, out half))
                    continue;
                for (int end = 0; end < 2; end++)
                {
                    bool atStart = end == 0;
                    double px = atStart ? x1 : x2, py = atStart ? y1 : y2;
                    string key = Math.Round(px, 3) + ";" + Math.Round(py, 3) + ";" + Math.Round(storyZ, 3);
                    if (joints.Contains(key)) continue;
                    List<Spoke> spokes = CollectShearSpokes(px, py, storyZ, 0.05);
                    if (spokes.Count < 3) continue;

                    joints.Add(key);
                    List<double> hx, hy;
                    if (!TryBuildJoinCorePlanPolygon(px, py, spokes, out hx, out hy))
                        continue;

                    int owner = PickShearOwnerShell(px, py, storyZ, 0.05);
                    if (owner < 1) continue;
                    if (!coreHx.ContainsKey(owner))
                    {
                        coreHx[owner] = new List<double[]>();
                        coreHy[owner] = new List<double[]>();
                        coreX[owner] = new List<double>();
                        coreY[owner] = new List<double>();
                        coreZ[owner] = storyZ;
                    }
                    coreHx[owner].Add(hx.ToArray());
                    coreHy[owner].Add(hy.ToArray());
                    coreX[owner].Add(px);
                    coreY[owner].Add(py);
                }
            }

            foreach (int owner in coreHx.Keys)
            {
                RebuildShearOwnerAsOneBody(owner, coreZ[owner], 0.05,
                    coreHx[owner], coreHy[owner], coreX[owner], coreY[owner]);
            }
        }
    }
}
