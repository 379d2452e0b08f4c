/*
 * Fits the top edge of architectural shell walls under roof underside faces, and puts walls back
 * to their recorded top heights when there is no roof. Each wall keeps an intent pair
 * (RoofClipTopZ1/2, flagged by RoofClipHasIntent), recorded from its tops the first time it is
 * processed. Clipping always starts from that intent, so a wall can grow back when a roof is
 * raised or removed. Roof geometry comes from the SurfaceRoof face arrays: type-9 faces are the
 * undersides used for clipping, type-8 faces are roof tops, and faces are grouped by their InRoof
 * owner. Only owners whose faces cover both wall base endpoints in XY take part in a clip.
 * ClipAllArchWallsToRoofs and ClipArchWallsToRoofs write results into PointZReal, while
 * TryBuildDisplayProfile builds a sampled, refined outline without moving any wall coordinate.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Recorte de paredes arquitectónicas usando datos de roof existentes.
    /// Recorta las paredes al plano/mesh del roof existente y restaura la altura original (intent) cuando no hay roof.
    /// </summary>
    public static class RoofWallClip
    {
        /// <summary>
        /// Horizontal length tolerance: chords or segments shorter than this are treated as
        /// degenerate.
        /// </summary>
        private const double Eps = 1e-6;
        /// <summary>
        /// Vertical tolerance for height comparisons. A top within 0.002 of its target counts as
        /// unchanged, and a roof underside must be higher than the base by more than this before it
        /// can clip.
        /// </summary>
        private const double ZEps = 0.002;

        /// <summary>
        /// Recorte de topes de todas las paredes arquitectónicas.
        /// </summary>
        public static bool ClipAllArchWallsToRoofs()
        {
            // With no arch walls there is nothing to clip or restore.
            if (ShellArch.Number <= 0) return false;
            // Roofs exist but their faces have not been built yet, so walls are left as they are
            // instead of being restored to full height.
            if (Roof.Number > 0 && SurfaceRoof.Number <= 0) return false;

            // Because of the check above, this branch runs only when there is no roof. Walls that
            // carry a recorded intent get their tops put back to it.
            if (Roof.Number <= 0 || SurfaceRoof.Number <= 0)
            {
                bool restored = false;

                // Store ids are 1-based and run up to ShellArch.Number.
                for (int iw = 1; iw <= ShellArch.Number; iw++)
                {
                    StructuralShellArchElement wall;
                    if (!ShellArchStoreAccess.TryGetShellArch(iw, out wall) || wall == null) continue;
                    // A wall that was never clipped has no intent, so its current tops are already
                    // its authored heights.
                    if (wall.RoofClipHasIntent == 0) continue;
                    int b1, b2, t1, t2;
                    if (!TryGetBaseTop(wall, out b1, out b2, out t1, out t2)) continue;
                    // Both tops are rewritten if either one is off by more than ZEps. With tops
                    // 3.001 and 3.5 against intents 3.0 and 3.0, the second end is restored and
                    // the first is snapped back as well.
                    if (Math.Abs(wall.PointZReal[t1] - wall.RoofClipTopZ1) > ZEps ||
                        Math.Abs(wall.PointZReal[t2] - wall.RoofClipTopZ2) > ZEps)
                    {
                        wall.PointZReal[t1] = wall.RoofClipTopZ1;
                        wall.PointZReal[t2] = wall.RoofClipTopZ2;
                        restored = true;
                    }
                }

                return restored;
            }

            bool changed = false;

            for (int iw = 1; iw <= ShellArch.Number; iw++)
            {
                StructuralShellArchElement wall;
                if (!ShellArchStoreAccess.TryGetShellArch(iw, out wall) || wall == null) continue;
                // In clip mode only walls whose Visible field is 0 are processed. The restore
                // branch above does not check this field.
                if (wall.Visible != 0) continue;
                // Once any wall reports a change, changed stays true, so the result tells the
                // caller whether any geometry was written.
                if (ClipWallAuthoring(wall)) changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Clip automático sobre una lista explícita de wallIds.
        /// </summary>
        public static bool ClipArchWallsToRoofs(ICollection<int> wallIds)
        {
            // Uses the same two modes as ClipAllArchWallsToRoofs, limited to the given ids. A
            // repeated id runs the same restore or clip again and leaves the wall as the first
            // pass left it.
            if (wallIds == null || wallIds.Count == 0) return false;
            if (Roof.Number > 0 && SurfaceRoof.Number <= 0) return false;

            if (Roof.Number <= 0 || SurfaceRoof.Number <= 0)
            {
                bool restored = false;

                foreach (int wid in wallIds)
                {
                    // Zero and negative ids are ignored, because store ids start at 1.
                    if (wid <= 0) continue;

                    StructuralShellArchElement wall;
                    if (!ShellArchStoreAccess.TryGetShellArch(wid, out wall) || wall == null) continue;
                    if (wall.RoofClipHasIntent == 0) continue;
                    int b1, b2, t1, t2;
                    if (!TryGetBaseTop(wall, out b1, out b2, out t1, out t2)) continue;
                    if (Math.Abs(wall.PointZReal[t1] - wall.RoofClipTopZ1) > ZEps ||
                        Math.Abs(wall.PointZReal[t2] - wall.RoofClipTopZ2) > ZEps)
                    {
                        wall.PointZReal[t1] = wall.RoofClipTopZ1;
                        wall.PointZReal[t2] = wall.RoofClipTopZ2;
                        restored = true;
                    }
                }

                return restored;
            }

            bool changed = false;

            foreach (int wid in wallIds)
            {
                if (wid <= 0) continue;

                StructuralShellArchElement wall;
                if (!ShellArchStoreAccess.TryGetShellArch(wid, out wall) || wall == null) continue;
                if (wall.Visible != 0) continue;
                if (ClipWallAuthoring(wall)) changed = true;
            }

            return changed;
        }

        // ===================== CÁLCULO EN MEMORIA =====================

        /// <summary>
        /// Perfil de cara frontal (xy + z) calculado en memoria para un muro individual.
        /// px/py/pz se alojan en arrays de tamaño PointNumbers+1 (1-indexado).
        /// Devuelve false si el muro no es válido o el perfil tiene menos de 3 puntos.
        /// </summary>
        public static bool TryBuildDisplayProfile(
            StructuralShellArchElement wall,
            out double[] px, out double[] py, out double[] pz, out int n)
        {
            // The outputs are set first, so every early return leaves null arrays and n = 0.
            px = py = pz = null;
            n = 0;

            if (wall == null || wall.PointNumbers < 3)
                return false;

            int b1, b2, t1, t2;
            // If the base and top corners cannot be identified, the profile is shown exactly as
            // authored.
            if (!TryGetBaseTop(wall, out b1, out b2, out t1, out t2))
            {
                CopyAuthoring(wall, out px, out py, out pz, out n);
                return n >= 3;
            }

            // Records the current tops as intent if none exists yet. This is the only write this
            // method makes to the wall.
            RememberIntent(wall, t1, t2);

            double x1 = wall.PointXReal[b1], y1 = wall.PointYReal[b1], zb1 = wall.PointZReal[b1];
            double x2 = wall.PointXReal[b2], y2 = wall.PointYReal[b2], zb2 = wall.PointZReal[b2];
            // Tops come from the intent, not from PointZReal. A clip that was already written
            // therefore does not lower the displayed profile twice, and a raised roof lets the
            // profile grow back.
            double zt1 = IntentTop(wall, 1, wall.PointZReal[t1]);
            double zt2 = IntentTop(wall, 2, wall.PointZReal[t2]);

            // Only roofs whose underside faces cover both base endpoints are used, so a roof that
            // covers just part of the wall has no effect.
            var roofOwners = CollectRoofOwnersAlongWall(x1, y1, x2, y2);

            // With no covering roof, the authored outline is drawn with its two top corners set to
            // the intent heights.
            if (roofOwners.Count == 0)
            {
                CopyAuthoring(wall, out px, out py, out pz, out n);
                if (pz != null && t1 > 0 && t1 < pz.Length) pz[t1] = zt1;
                if (pz != null && t2 > 0 && t2 < pz.Length) pz[t2] = zt2;
                return n >= 3;
            }

            double len = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
            // The sample count grows with base length at one sample per 0.15, clamped to 8..96. A
            // length of 3 gives ceil(20)+1 = 21 samples, 0.5 gives 5, which is raised to 8, and 20
            // gives 135, which is cut to 96.
            int segs = Math.Max(8, Math.Min(96, (int)Math.Ceiling(len / 0.15) + 1));

            var top = new List<(double x, double y, double z)>(segs + 2);
            bool any = false;

            for (int s = 0; s < segs; s++)
            {
                // segs is at least 8 here, so tt steps evenly from 0 at base 1 to 1 at base 2; for
                // example 0, 1/7, ..., 1 with 8 samples.
                double tt = segs == 1 ? 0.0 : (double)s / (segs - 1);
                double x = x1 + tt * (x2 - x1);
                double y = y1 + tt * (y2 - y1);
                double zb = zb1 + tt * (zb2 - zb1);
                double zIntent = zt1 + tt * (zt2 - zt1);
                double zCap = zIntent;
                // The roof caps a sample only when its underside is above the interpolated base by
                // more than ZEps, so it never pulls a sample down to or below its base. With
                // intent 3.0 and underside 2.6, the sample top is 2.6 and any becomes true.
                if (TryGetUndersideZForOwners(x, y, roofOwners, out double zr) && zr > zb + ZEps)
                {
                    zCap = Math.Min(zIntent, zr);
                    // any records that at least one sample was really lowered, beyond the
                    // tolerance.
                    if (zCap < zIntent - ZEps) any = true;
                }

                top.Add((x, y, zCap));
            }

            // Adds samples where the straight line between two neighbouring samples misses the
            // roof, such as a ridge or valley that falls between coarse samples.
            RefineTopAtRoofBreaks(wall, top, x1, y1, zb1, x2, y2, zb2, zt1, zt2, roofOwners);

            // When no sample was cut, the outline is still rebuilt from the sampled top, so it
            // follows the intent line.
            if (!any && wall.PointNumbers >= 3)
            {
                // A top list with fewer than two points cannot form the upper edge, so the
                // authored outline with intent tops is used instead.
                if (top.Count < 2)
                {
                    CopyAuthoring(wall, out px, out py, out pz, out n);
                    if (pz != null && t1 > 0 && t1 < pz.Length) pz[t1] = zt1;
                    if (pz != null && t2 > 0 && t2 < pz.Length) pz[t2] = zt2;
                    return n >= 3;
                }

                // Merging collinear samples first keeps the profile small. An uncut straight top
                // reduces to its two end samples, which gives a 4-point outline.
                SimplifyTop(top);
                n = 2 + top.Count;
                // The cap of 99 points is two base points plus at most 97 top points, the same
                // limit the refinement stops at.
                if (n > 99) n = 99;

                px = new double[n + 1];
                py = new double[n + 1];
                pz = new double[n + 1];

                // Base points go first in authoring order. The top is then written from the second
                // end back to the first, so the outline goes around the face without crossing
                // itself.
                px[1] = x1; py[1] = y1; pz[1] = zb1;
                px[2] = x2; py[2] = y2; pz[2] = zb2;
                int k = 3;
                for (int s = top.Count - 1; s >= 0 && k <= n; s--, k++)
                {
                    px[k] = top[s].x;
                    py[k] = top[s].y;
                    pz[k] = top[s].z;
                }

                // k - 1 is the number of filled slots, so n points to the last written index.
                n = k - 1;
                return n >= 3;
            }
            {
                // Builds the outline the same way when at least one sample was clipped. A base
                // from (0,0,0) to (4,0,0) with top samples at z 3.0, 2.5 and 3.0 at x = 0, 2 and 4
                // gives points 1..5 = (0,0,0), (4,0,0), (4,0,3), (2,0,2.5), (0,0,3).
                SimplifyTop(top);
                n = 2 + top.Count;
                if (n > 99) n = 99;

                px = new double[n + 1];
                py = new double[n + 1];
                pz = new double[n + 1];

                px[1] = x1; py[1] = y1; pz[1] = zb1;
                px[2] = x2; py[2] = y2; pz[2] = zb2;
                int k = 3;
                for (int s = top.Count - 1; s >= 0 && k <= n; s--, k++)
                {
                    px[k] = top[s].x;
                    py[k] = top[s].y;
                    pz[k] = top[s].z;
                }

                n = k - 1;
                return n >= 3;
            }
        }

        // Top refinement at roof breaks

        private static void RefineTopAtRoofBreaks(StructuralShellArchElement wall,
            List<(double x, double y, double z)> top,
            double x1, double y1, double zb1,
            double x2, double y2, double zb2,
            double zt1, double zt2,
            HashSet<int> clipRoofOwners)
        {
            // Needs at least one pair of samples and a base chord long enough to project midpoints
            // onto.
            if (wall == null || top == null || top.Count < 2) return;
            double vx = x2 - x1, vy = y2 - y1;
            double vv = vx * vx + vy * vy;
            if (vv < Eps) return;

            // Top samples are capped at 97 in total, so two base points plus the top stay within
            // the 99-point profile limit.
            int maxPts = Math.Max(2, 97);
            // Runs at most ten bisection passes, and each pass inserts at most one point per
            // existing pair.
            for (int pass = 0; pass < 10 && top.Count < maxPts; pass++)
            {
                bool inserted = false;
                for (int j = 0; j + 1 < top.Count && top.Count < maxPts; j++)
                {
                    var a = top[j];
                    var b = top[j + 1];
                    double mx = 0.5 * (a.x + b.x);
                    double my = 0.5 * (a.y + b.y);
                    // The midpoint is projected onto the base chord to get its fraction along the
                    // wall, clamped to [0,1]. That fraction gives the base and intent heights at
                    // that spot.
                    double tMid = ((mx - x1) * vx + (my - y1) * vy) / vv;
                    if (tMid < 0.0) tMid = 0.0;
                    if (tMid > 1.0) tMid = 1.0;
                    double zb = zb1 + tMid * (zb2 - zb1);
                    double zIntent = zt1 + tMid * (zt2 - zt1);
                    double zCap = zIntent;
                    // Uses the same rule as the first sampling: the roof caps only when its
                    // underside is above the base by more than ZEps.
                    if (TryGetUndersideZForOwners(mx, my, clipRoofOwners, out double zr) && zr > zb + ZEps)
                        zCap = Math.Min(zIntent, zr);
                    double zSeg = 0.5 * (a.z + b.z);
                    // If the capped height at the midpoint is within 5e-4 of the straight line
                    // between a and b, the pair already follows the roof and is skipped. Samples
                    // at 3.0 and 3.0 with an underside dipping to 2.8 between them give zCap 2.8
                    // against 3.0, so a point is inserted.
                    if (Math.Abs(zCap - zSeg) <= 5e-4)
                        continue;
                    top.Insert(j + 1, (mx, my, zCap));
                    inserted = true;
                    // Steps past the new point. The pair from the new point to b is checked on the
                    // next pass, so each pass halves every gap that does not match once.
                    j++;
                }
                // A pass with no insertion means every segment already matches the roof, so
                // further passes would change nothing.
                if (!inserted) break;
            }
        }

        // Intrados queries

        /// <summary>
        /// Underside min z over all type-9 roof faces containing (x,y).
        /// </summary>
        public static bool TryGetUndersideZ(double x, double y, out double z)
        {
            // Passing null owners makes every type-9 face count, whatever roof it belongs to.
            return TryGetUndersideZForOwners(x, y, null, out z);
        }

        /// <summary>
        /// Underside min z over roof faces whose InRoof is in roofOwners.
        /// If roofOwners is null, all type-9 roof faces are considered.
        /// </summary>
        public static bool TryGetUndersideZForOwners(double x, double y, HashSet<int> roofOwners, out double z)
        {
            z = 0.0;
            bool found = false;
            // Where several faces overlap at (x,y), the lowest plane height wins, so the wall
            // stops at the first roof surface it would reach.
            double best = 1e100;
            int roofFaces = SurfaceRoof.Number;
            for (int iF = 1; iF <= roofFaces; iF++)
            {
                // Only type-9 faces are undersides.
                if (SurfaceRoof.Type[iF] != 9) continue;
                if (roofOwners != null && !roofOwners.Contains(SurfaceRoof.InRoof[iF])) continue;
                int np = SurfaceRoof.PointNumbers[iF];
                if (np < 3) continue;
                // Containment uses PointInFaceXy, which also accepts points within 0.04 of a face
                // edge, so samples on a seam between faces still find a height.
                if (!PointInFaceXy(iF, np, x, y)) continue;
                double zf;
                // Faces whose plane cannot be solved for z, because they are vertical or
                // degenerate in XY, are skipped.
                if (!FacePlaneZ(iF, np, x, y, out zf)) continue;
                if (zf < best) { best = zf; found = true; }
            }
            if (!found) return false;
            z = best;
            return true;
        }

        /// <summary>
        /// True if both wall endpoints lie on at least one common roof underside face owner (type 9).
        /// </summary>
        public static bool CanClipByRoofEndpointCoverage(StructuralShellArchElement wall)
        {
            // Coverage means at least one roof owner has underside faces under both base
            // endpoints.
            return GetClipRoofOwners(wall).Count > 0;
        }

        /// <summary>
        /// Roof layer ids covering both authoring endpoints: intersection of owners at I and at J (excluding empty).
        /// </summary>
        public static HashSet<int> GetClipRoofOwners(StructuralShellArchElement wall)
        {
            // Returns an empty set, never null, so callers can test Count directly.
            if (wall == null || wall.PointNumbers < 2) return new HashSet<int>();
            int b1, b2, t1, t2;
            if (!TryGetBaseTop(wall, out b1, out b2, out t1, out t2)) return new HashSet<int>();
            double x1 = wall.PointXReal[b1], y1 = wall.PointYReal[b1];
            double x2 = wall.PointXReal[b2], y2 = wall.PointYReal[b2];
            return CollectRoofOwnersAlongWall(x1, y1, x2, y2);
        }

        /// <summary>
        /// Roof layer ids whose underside faces contain both wall endpoints in XY.
        /// </summary>
        private static HashSet<int> CollectRoofOwnersAlongWall(double x1, double y1, double x2, double y2)
        {
            var atI = new HashSet<int>();
            var atJ = new HashSet<int>();
            AddRoofOwnersAtEndpoint(x1, y1, atI);
            AddRoofOwnersAtEndpoint(x2, y2, atJ);
            atI.IntersectWith(atJ);
            return atI;
        }

        private static void AddRoofOwnersAtEndpoint(double x, double y, HashSet<int> result)
        {
            // A null result set is ignored.
            if (result == null) return;
            for (int iF = 1; iF <= SurfaceRoof.Number; iF++)
            {
                if (SurfaceRoof.Type[iF] != 9) continue;
                int np = SurfaceRoof.PointNumbers[iF];
                if (np < 3) continue;
                // Ownership uses a 1e-6 edge tolerance, far tighter than the 0.04 used for height
                // queries. An endpoint must really lie on or inside a face for that face's roof to
                // become an owner.
                if (!PointOnOrInFaceXy(iF, np, x, y)) continue;
                result.Add(SurfaceRoof.InRoof[iF]);
            }
        }

        // Roof layer ids shared by both endpoints.
        private static HashSet<int> CollectCommonRoofOwners(double x1, double y1, double x2, double y2)
        {
            // Gives the same result as CollectRoofOwnersAlongWall.
            return CollectRoofOwnersAlongWall(x1, y1, x2, y2);
        }

        /// <summary>
        /// Min z of roof top faces (type=8) containing (x,y) in XY.
        /// </summary>
        public static bool TryGetRoofTopZ(double x, double y, out double z)
        {
            z = 0.0;
            bool found = false;
            double best = 1e100;
            for (int iF = 1; iF <= SurfaceRoof.Number; iF++)
            {
                // Type-8 faces are roof tops. Unlike the underside query, no owner filter applies,
                // and the lowest overlapping face wins.
                if (SurfaceRoof.Type[iF] != 8) continue;
                int np = SurfaceRoof.PointNumbers[iF];
                if (np < 3) continue;
                if (!PointInFaceXy(iF, np, x, y)) continue;
                double zf;
                if (!FacePlaneZ(iF, np, x, y, out zf)) continue;
                if (zf < best) { best = zf; found = true; }
            }
            if (!found) return false;
            z = best;
            return true;
        }

        /// <summary>
        /// Underside z min over roofOwners, sampled across the wall local thickness.
        /// This catches arch shell faces whose centerline has a gap under the roof
        /// but whose thickness edges still touch roof intrados.
        /// </summary>
        public static bool TryGetUndersideZAcrossWallFaces(StructuralShellArchElement wall,
            double x, double y, HashSet<int> roofOwners, out double z)
        {
            z = 0.0;
            if (wall == null || wall.PointNumbers < 2) return false;

            // The wall direction comes from points 1 and 2 of the authoring profile, not from the
            // sample point.
            double vx = wall.PointXReal[2] - wall.PointXReal[1];
            double vy = wall.PointYReal[2] - wall.PointYReal[1];
            double vlen = Math.Sqrt(vx * vx + vy * vy);
            // A zero-length chord has no normal, so only the centre point is sampled.
            if (vlen < Eps) return TryGetUndersideZForOwners(x, y, roofOwners, out z);

            // The half thickness comes from the wall section and is kept at 0.001 or more, so the
            // side samples never coincide with the centre.
            double halfWidth = Math.Max(0.001, ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex));
            // (nx, ny) is the unit normal to the chord in XY, turned 90 degrees counter-clockwise.
            double nx = -vy / vlen;
            double ny = vx / vlen;
            bool hit = false;
            double best = 1e100;

            // Samples the centre and both faces and keeps the lowest hit. If the centre misses and
            // the sides find 2.7 and 2.9, the result is 2.7.
            AccumulateUnderside(x, y, roofOwners, ref hit, ref best);
            AccumulateUnderside(x + nx * halfWidth, y + ny * halfWidth, roofOwners, ref hit, ref best);
            AccumulateUnderside(x - nx * halfWidth, y - ny * halfWidth, roofOwners, ref hit, ref best);

            if (!hit) return false;
            z = best;
            return true;
        }

        /// <summary>
        /// Roof top z min over roof top faces containing (x,y); same pattern as TryGetUndersideZAcrossWallFaces
        /// (centerline + lateral offsets at half thickness along the wall chord).
        /// </summary>
        public static bool TryGetRoofTopZAcrossWallFaces(StructuralShellArchElement wall,
            double x, double y, out double z)
        {
            z = 0.0;
            if (wall == null || wall.PointNumbers < 2) return false;

            double vx = wall.PointXReal[2] - wall.PointXReal[1];
            double vy = wall.PointYReal[2] - wall.PointYReal[1];
            double vlen = Math.Sqrt(vx * vx + vy * vy);
            // Uses the same sampling as the underside version, but against type-8 faces and with
            // no owner filter.
            if (vlen < Eps) return TryGetRoofTopZ(x, y, out z);

            double halfWidth = Math.Max(0.001, ArchWallStoreAccess.GetHalfThickness(wall.SectionIndex));
            double nx = -vy / vlen;
            double ny = vx / vlen;
            bool hit = false;
            double best = 1e100;

            AccumulateRoofTop(x, y, ref hit, ref best);
            AccumulateRoofTop(x + nx * halfWidth, y + ny * halfWidth, ref hit, ref best);
            AccumulateRoofTop(x - nx * halfWidth, y - ny * halfWidth, ref hit, ref best);

            if (!hit) return false;
            z = best;
            return true;
        }

        /// <summary>
        /// Folds one sample into a running minimum. hit records that at least one sample found a
        /// face.
        /// </summary>
        private static void AccumulateRoofTop(double x, double y, ref bool hit, ref double best)
        {
            double zz;
            if (!TryGetRoofTopZ(x, y, out zz)) return;
            if (zz < best) best = zz;
            hit = true;
        }

        /// <summary>
        /// Underside version of AccumulateRoofTop, applying the owner filter to each sample.
        /// </summary>
        private static void AccumulateUnderside(double x, double y, HashSet<int> roofOwners,
            ref bool hit, ref double best)
        {
            double zz;
            if (!TryGetUndersideZForOwners(x, y, roofOwners, out zz)) return;
            if (zz < best) best = zz;
            hit = true;
        }

        // Clip single wall (persist: modifica PointZReal)

        private static bool ClipWallAuthoring(StructuralShellArchElement wall)
        {
            // Only profiles with at least four points have two bases and two tops to edit.
            if (wall.PointNumbers < 4) return false;

            int b1, b2, t1, t2;
            if (!TryGetBaseTop(wall, out b1, out b2, out t1, out t2)) return false;
            // The first clip records the current tops as intent, and later clips read that intent
            // back.
            RememberIntent(wall, t1, t2);

            // Tops are first reset to intent so every clip starts from the authored height.
            // Without this, a wall clipped under a low roof could never grow when the roof is
            // raised. changed already counts this reset.
            double zInt1 = IntentTop(wall, 1, wall.PointZReal[t1]);
            double zInt2 = IntentTop(wall, 2, wall.PointZReal[t2]);
            bool changed = Math.Abs(wall.PointZReal[t1] - zInt1) > ZEps ||
                           Math.Abs(wall.PointZReal[t2] - zInt2) > ZEps;
            wall.PointZReal[t1] = zInt1;
            wall.PointZReal[t2] = zInt2;

            // Base positions are read after the reset. Only top z values were changed, so these
            // are still the authored base.
            double x1 = wall.PointXReal[b1], y1 = wall.PointYReal[b1];
            double x2 = wall.PointXReal[b2], y2 = wall.PointYReal[b2];
            double zb1 = wall.PointZReal[b1];
            double zb2 = wall.PointZReal[b2];

            // With no roof covering both endpoints, the wall keeps its intent height.
            var roofOwners = CollectRoofOwnersAlongWall(x1, y1, x2, y2);

            if (roofOwners.Count == 0)
            {
                // Profiles with extra points are rebuilt as a quad at intent heights: base 1, base
                // 2, the top above base 2, then the top above base 1.
                if (wall.PointNumbers > 4)
                {
                    wall.PointNumbers = 4;
                    wall.PointXReal[1] = x1;
                    wall.PointYReal[1] = y1;
                    wall.PointZReal[1] = zb1;
                    wall.PointXReal[2] = x2;
                    wall.PointYReal[2] = y2;
                    wall.PointZReal[2] = zb2;
                    wall.PointXReal[3] = x2;
                    wall.PointYReal[3] = y2;
                    wall.PointZReal[3] = zInt2;
                    wall.PointXReal[4] = x1;
                    wall.PointYReal[4] = y1;
                    wall.PointZReal[4] = zInt1;
                    changed = true;
                }
                return changed;
            }

            double undersideZ1, undersideZ2;
            // Each end is clipped only by the underside directly above it, and heights between the
            // ends are not sampled, so roof breaks along the span are not written into the wall.
            // With intent 3.0 and underside 2.4 at end 1 the top becomes 2.4, while an underside
            // of 3.5 leaves it at 3.0.
            if (TryGetUndersideZForOwners(x1, y1, roofOwners, out undersideZ1) && undersideZ1 > zb1 + ZEps)
            {
                double zTop1 = Math.Min(zInt1, undersideZ1);
                if (Math.Abs(wall.PointZReal[t1] - zTop1) > ZEps)
                {
                    wall.PointZReal[t1] = zTop1;
                    changed = true;
                }
            }
            if (TryGetUndersideZForOwners(x2, y2, roofOwners, out undersideZ2) && undersideZ2 > zb2 + ZEps)
            {
                double zTop2 = Math.Min(zInt2, undersideZ2);
                if (Math.Abs(wall.PointZReal[t2] - zTop2) > ZEps)
                {
                    wall.PointZReal[t2] = zTop2;
                    changed = true;
                }
            }

            // Profiles with more than 4 points are normalized back to a 4-point quad.
            if (wall.PointNumbers > 4)
            {
                // Saves the clipped end heights before the point list is overwritten, because t1
                // and t2 index into that list.
                double zKeep1 = wall.PointZReal[t1], zKeep2 = wall.PointZReal[t2];
                wall.PointNumbers = 4;
                wall.PointXReal[1] = x1;
                wall.PointYReal[1] = y1;
                wall.PointZReal[1] = zb1;
                wall.PointXReal[2] = x2;
                wall.PointYReal[2] = y2;
                wall.PointZReal[2] = zb2;
                wall.PointXReal[3] = x2;
                wall.PointYReal[3] = y2;
                wall.PointZReal[3] = zKeep2;
                wall.PointXReal[4] = x1;
                wall.PointYReal[4] = y1;
                wall.PointZReal[4] = zKeep1;
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Writes intent only once, so later calls leave the first recorded tops in place. This is
        /// what lets clipped walls return to their original height.
        /// </summary>
        private static void RememberIntent(StructuralShellArchElement wall, int t1, int t2)
        {
            if (wall.RoofClipHasIntent != 0) return;
            wall.RoofClipTopZ1 = wall.PointZReal[t1];
            wall.RoofClipTopZ2 = wall.PointZReal[t2];
            wall.RoofClipHasIntent = 1;
        }

        /// <summary>
        /// end 1 reads RoofClipTopZ1 and any other value reads RoofClipTopZ2. Without a recorded
        /// intent, the caller's current height is returned.
        /// </summary>
        private static double IntentTop(StructuralShellArchElement wall, int end, double fallback)
        {
            if (wall.RoofClipHasIntent == 0) return fallback;
            return end == 1 ? wall.RoofClipTopZ1 : wall.RoofClipTopZ2;
        }

        /// <summary>Call after a wall translate: rebase top intents to current authoring z.</summary>
        public static void SyncIntentAfterWallTranslate(IEnumerable<int> wallIds)
        {
            // Null input does nothing, and ids at or below zero or missing from the store are
            // skipped.
            if (wallIds == null) return;
            foreach (int id in wallIds)
            {
                if (id <= 0) continue;
                StructuralShellArchElement wall;
                if (!ShellArchStoreAccess.TryGetShellArch(id, out wall) || wall == null) continue;
                // Overwrites any existing intent, unlike RememberIntent, so the tops the wall has
                // right now become its new intent.
                CaptureIntentFromCurrentTops(wall);
            }
        }

        public static void CaptureIntentFromCurrentTops(StructuralShellArchElement wall)
        {
            // Needs at least four points.
            if (wall == null || wall.PointNumbers < 4) return;
            int b1, b2, t1, t2;
            if (!TryGetBaseTop(wall, out b1, out b2, out t1, out t2)) return;
            wall.RoofClipTopZ1 = wall.PointZReal[t1];
            wall.RoofClipTopZ2 = wall.PointZReal[t2];
            wall.RoofClipHasIntent = 1;
        }

        public static bool TryGetIntentTops(StructuralShellArchElement wall, out double z1, out double z2)
        {
            z1 = z2 = 0.0;
            int b1, b2, t1, t2;
            if (wall == null || !TryGetBaseTop(wall, out b1, out b2, out t1, out t2)) return false;
            // Records intent on first use, so asking for the intent tops also fixes them for later
            // clips.
            RememberIntent(wall, t1, t2);
            z1 = IntentTop(wall, 1, wall.PointZReal[t1]);
            z2 = IntentTop(wall, 2, wall.PointZReal[t2]);
            return true;
        }

        /// <summary>
        /// After AddInclinedWallSection offset faces: push any top vertex above roof intrados down.
        /// The intent height is interpolated along the centerline chord.
        /// </summary>
        public static void FitOffsetFaceTopsToRoof(StructuralShellArchElement wall,
            double[] centerX, double[] centerY,
            double[] faceX, double[] faceY, double[] faceZ, int n)
        {
            // Needs at least four face points. Index 1 serves as the base reference and indices
            // 3..n are adjusted as top vertices.
            if (wall == null || faceX == null || faceY == null || faceZ == null || n < 4) return;
            if (centerX == null || centerY == null) return;

            // Offset faces are fitted only when a roof covers both base endpoints of the wall.
            var roofOwners = GetClipRoofOwners(wall);
            if (roofOwners.Count == 0) return;

            double zInt1, zInt2;
            if (!TryGetIntentTops(wall, out zInt1, out zInt2)) return;

            // The centerline chord from point 1 to point 2 sets the fraction used to interpolate
            // intent for each top vertex. centerX and centerY must have entries up to index n,
            // aligned with the face arrays.
            double x1 = centerX[1], y1 = centerY[1];
            double x2 = centerX[2], y2 = centerY[2];
            double chainDx = x2 - x1;
            double chainDy = y2 - y1;
            double chainLen2 = chainDx * chainDx + chainDy * chainDy;
            for (int j = 3; j <= n; j++)
            {
                double t = 0.0;
                if (chainLen2 > Eps)
                {
                    // Each vertex's centerline partner is projected onto the chord and clamped to
                    // [0,1]. Intents 3.0 and 4.0 at t = 0.5 give 3.5, and an underside of 3.2
                    // pushes the vertex down to 3.2.
                    t = ((centerX[j] - x1) * chainDx + (centerY[j] - y1) * chainDy) / chainLen2;
                    if (t < 0.0) t = 0.0;
                    if (t > 1.0) t = 1.0;
                }
                double zIntent = zInt1 + (zInt2 - zInt1) * t;
                double zPush;
                if (TryGetUndersideZForOwners(faceX[j], faceY[j], roofOwners, out zPush) &&
                    zPush > faceZ[1] + ZEps)
                    faceZ[j] = Math.Min(zIntent, zPush);
            }
        }

        // ===================== geometry =====================

        private static bool TryGetBaseTop(StructuralShellArchElement wall,
            out int b1, out int b2, out int t1, out int t2)
        {
            // All indices stay 0 when the method returns false.
            b1 = b2 = t1 = t2 = 0;
            int pn = wall.PointNumbers;

            // A quad is laid out as base 1, base 2, top 3 above base 2, and top 4 above base 1.
            if (pn == 4)
            {
                b1 = 1; b2 = 2; t2 = 3; t1 = 4;
                // If points 3 and 4 are lower than points 1 and 2 by more than ZEps, the quad is
                // stored upside down: bases become 4 and 3, and tops become 1 and 2. For example,
                // z = 3, 3, 0, 0 flips.
                if (wall.PointZReal[3] < wall.PointZReal[1] - ZEps &&
                    wall.PointZReal[4] < wall.PointZReal[2] - ZEps)
                {
                    b1 = 4; b2 = 3; t1 = 1; t2 = 2;
                }
                return true;
            }

            // For other point counts, the two lowest points become the bases. When z values are
            // equal, the earlier index wins, because only a strictly lower value replaces a
            // candidate.
            int iLow1 = 0, iLow2 = 0;
            double z1 = 1e100, z2 = 1e100;
            for (int i = 1; i <= pn; i++)
            {
                double z = wall.PointZReal[i];
                if (z < z1)
                {
                    z2 = z1; iLow2 = iLow1;
                    z1 = z; iLow1 = i;
                }
                else if (z < z2)
                {
                    z2 = z; iLow2 = i;
                }
            }
            // With fewer than two points, one base slot stays empty.
            if (iLow1 == 0 || iLow2 == 0) return false;
            b1 = iLow1;
            b2 = iLow2;
            // Each top is the highest point standing near its base in XY. The method fails if
            // either base has no such point.
            t1 = FindTopAbove(wall, b1);
            t2 = FindTopAbove(wall, b2);
            return t1 > 0 && t2 > 0;
        }

        private static int FindTopAbove(StructuralShellArchElement wall, int bottomJ)
        {
            double xb = wall.PointXReal[bottomJ];
            double yb = wall.PointYReal[bottomJ];
            double zb = wall.PointZReal[bottomJ];
            int best = 0;
            double bestZ = zb;
            for (int i = 1; i <= wall.PointNumbers; i++)
            {
                if (i == bottomJ) continue;
                double dx = wall.PointXReal[i] - xb;
                double dy = wall.PointYReal[i] - yb;
                // Only points within 0.05 of the base horizontally count as standing above it.
                if (dx * dx + dy * dy > 0.05 * 0.05) continue;
                // A candidate must be more than ZEps above both the base and the best so far, so
                // the highest such point wins. A result of 0 means no point qualified.
                if (wall.PointZReal[i] > bestZ + ZEps)
                {
                    bestZ = wall.PointZReal[i];
                    best = i;
                }
            }
            return best;
        }

        private static void SimplifyTop(List<(double x, double y, double z)> top)
        {
            // The two end samples are never removed; only interior samples can be dropped.
            if (top.Count <= 2) return;
            bool more = true;
            int guard = 0;
            // Each pass removes at most one point and then restarts the scan. The guard limits the
            // work to 64 passes, so a long collinear run may keep some of its points.
            while (more && top.Count > 2 && guard++ < 64)
            {
                more = false;
                for (int i = 1; i + 1 < top.Count; i++)
                {
                    var A = top[i - 1];
                    var C = top[i];
                    var D = top[i + 1];
                    double d1 = Math.Sqrt((C.x - A.x) * (C.x - A.x) + (C.y - A.y) * (C.y - A.y));
                    double d2 = Math.Sqrt((D.x - C.x) * (D.x - C.x) + (D.y - C.y) * (D.y - C.y));
                    // A point that coincides with a neighbour in XY is dropped outright, which
                    // also keeps d1 + d2 away from zero below.
                    if (d1 < Eps || d2 < Eps)
                    {
                        top.RemoveAt(i);
                        more = true;
                        break;
                    }
                    // zLin interpolates from A.z toward D.z by horizontal distance. With A at z
                    // 3.0, C one unit further at 3.5, and D one more unit at 4.0, zLin is 3.5, so
                    // C adds nothing and is removed.
                    double zLin = A.z + (D.z - A.z) * (d1 / (d1 + d2));
                    if (Math.Abs(C.z - zLin) < ZEps)
                    {
                        top.RemoveAt(i);
                        more = true;
                        break;
                    }
                }
            }
        }

        private static void CopyAuthoring(StructuralShellArchElement wall,
            out double[] px, out double[] py, out double[] pz, out int n)
        {
            // Copies into 1-indexed arrays of size n+1; slot 0 stays 0.
            n = wall.PointNumbers;
            px = new double[n + 1];
            py = new double[n + 1];
            pz = new double[n + 1];
            for (int i = 1; i <= n; i++)
            {
                px[i] = wall.PointXReal[i];
                py[i] = wall.PointYReal[i];
                pz[i] = wall.PointZReal[i];
            }
        }

        // =============== Punto en cara (borde inclusivo + paridad de cruces) ===============

        private static bool PointInFaceXy(int face, int np, double x, double y)
        {
            // Points within 0.04 of any edge count as inside, so neighbouring faces overlap
            // slightly along their shared edges.
            const double tol = 4e-2;
            for (int i = 1; i <= np; i++)
            {
                int j = (i == np) ? 1 : i + 1;
                if (DistToSeg2(x, y, SurfaceRoof.XReal[face, i], SurfaceRoof.YReal[face, i],
                               SurfaceRoof.XReal[face, j], SurfaceRoof.YReal[face, j]) <= tol * tol)
                    return true;
            }

            bool inside = false;
            // Uses an even-odd ray crossing test for the interior. The 1e-30 term keeps the edge
            // intersection division finite.
            for (int i = 1, j = np; i <= np; j = i++)
            {
                double yi = SurfaceRoof.YReal[face, i], yj = SurfaceRoof.YReal[face, j];
                double xi = SurfaceRoof.XReal[face, i], xj = SurfaceRoof.XReal[face, j];
                if ((yi > y) != (yj > y) &&
                    x < (xj - xi) * (y - yi) / (yj - yi + 1e-30) + xi)
                    inside = !inside;
            }
            return inside;
        }

        private static bool PointOnOrInFaceXy(int face, int np, double x, double y)
        {
            // A squared tolerance of 1e-12 corresponds to an edge distance of 1e-6.
            const double tolSeg2 = 1e-12;
            for (int i = 1; i <= np; i++)
            {
                int j = (i == np) ? 1 : i + 1;
                if (DistToSeg2(x, y, SurfaceRoof.XReal[face, i], SurfaceRoof.YReal[face, i],
                               SurfaceRoof.XReal[face, j], SurfaceRoof.YReal[face, j]) <= tolSeg2)
                    return true;
            }

            bool inside = false;
            for (int i = 1, j = np; i <= np; j = i++)
            {
                double yi = SurfaceRoof.YReal[face, i], yj = SurfaceRoof.YReal[face, j];
                double xi = SurfaceRoof.XReal[face, i], xj = SurfaceRoof.XReal[face, j];
                if ((yi > y) != (yj > y) &&
                    x < (xj - xi) * (y - yi) / (yj - yi + 1e-30) + xi)
                    inside = !inside;
            }
            return inside;
        }

        private static double DistToSeg2(double x, double y,
            double ax, double ay, double bx, double by)
        {
            // Returns the squared distance, which callers compare against squared tolerances.
            double dx = bx - ax, dy = by - ay;
            double l2 = dx * dx + dy * dy;
            // For a degenerate segment, the result is the distance to its start point.
            if (l2 < 1e-20)
            {
                double ex = x - ax, ey = y - ay;
                return ex * ex + ey * ey;
            }
            // t is the projection parameter clamped to [0,1], so the nearest point stays on the
            // segment.
            double t = ((x - ax) * dx + (y - ay) * dy) / l2;
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            double px = ax + t * dx;
            double py = ay + t * dy;
            double ex2 = px - x, ey2 = py - y;
            return ex2 * ex2 + ey2 * ey2;
        }

        private static bool FacePlaneZ(int face, int np, double x, double y, out double z)
        {
            z = 0.0;
            // The plane is fixed by vertex 1, the first vertex at least 1e-4 away from it in XY,
            // and the first remaining vertex whose cross product gives a normal that is not
            // horizontal. The face is taken as planar.
            double ax = SurfaceRoof.XReal[face, 1];
            double ay = SurfaceRoof.YReal[face, 1];
            double az = SurfaceRoof.ZReal[face, 1];
            int k = 0;
            for (int i = 2; i <= np; i++)
            {
                double vx = SurfaceRoof.XReal[face, i] - ax;
                double vy = SurfaceRoof.YReal[face, i] - ay;
                if (vx * vx + vy * vy > 1e-8) { k = i; break; }
            }
            // If every vertex sits on vertex 1 in XY, no plane can be solved.
            if (k == 0) return false;

            double bx = SurfaceRoof.XReal[face, k];
            double by = SurfaceRoof.YReal[face, k];
            double bz = SurfaceRoof.ZReal[face, k];
            double ux = bx - ax, uy = by - ay, uz = bz - az;
            for (int i = 2; i <= np; i++)
            {
                if (i == k) continue;
                double vx = SurfaceRoof.XReal[face, i] - ax;
                double vy = SurfaceRoof.YReal[face, i] - ay;
                double vz = SurfaceRoof.ZReal[face, i] - az;
                double nx = uy * vz - uz * vy;
                double ny = uz * vx - ux * vz;
                double nz = ux * vy - uy * vx;
                // A near-zero normal z means this vertex is collinear in XY with the first two, or
                // the face is vertical, so the next vertex is tried.
                if (Math.Abs(nz) < 1e-10) continue;
                // Solves n·(p - a) = 0 for z at (x, y).
                z = az - (nx * (x - ax) + ny * (y - ay)) / nz;
                return true;
            }
            return false;
        }

    }
}
