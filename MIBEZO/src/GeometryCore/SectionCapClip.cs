/*
 * Converts a set of 3D triangles into line segments lying on the six face planes of an
 * axis-aligned box, then pairs roughly parallel segments on one face to measure gaps between them.
 * ClipToBox runs first and returns six segment lists, indexed 0 minX, 1 maxX, 2 minY, 3 maxY, 4
 * minZ, 5 maxZ. Each list collects segments from two sources: lines where a triangle passes
 * through a face plane, and edges of the box-clipped triangle that lie on a face. The quad
 * routines take one of those lists, merge collinear pieces with MergeCollinear, and accept
 * opposing pairs whose spacing lies in a thickness range. They then count the accepted pairs or
 * sum overlap times spacing.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO.GeometryCore
{
    /// <summary>
    /// Clips imported solid triangles into the walk-through cut box — coplanar with the six faces (Revit-style).
    /// </summary>
    internal static class SectionCapClip
    {
        /// <summary>
        /// Tolerance used by Near, so it sets both FaceMask tagging and VertexOnFace.
        /// CollectMemberQuads also passes it to TryOverlap as the minimum absolute overlap.
        /// </summary>
        const float OnPlaneEps = 0.012f;   // 12 mm — element face touching AABB, not through walls
        /// <summary>
        /// Used only in AddFacePlaneCuts to decide that a vertex sits on the plane rather than on
        /// either side of it.
        /// </summary>
        const float OnCutEps = 0.0025f;      // 2.5 mm — face lies on cut plane
        const float MinSeg = 0.0005f;

        /// <summary>
        /// One 3D segment from A to B. Every segment in a given bag lies on, or within tolerance
        /// of, that bag's face plane.
        /// </summary>
        internal struct Seg
        {
            internal float Ax, Ay, Az;
            internal float Bx, By, Bz;
        }

        /// <summary>
        /// Returns a bit set where bit f (1 &lt;&lt; f) is set when both endpoints lie within
        /// OnPlaneEps of face f's plane. For example, an edge with both X values within 12 mm of
        /// minX and both Y values near maxY returns 1 | 8 = 9.
        /// </summary>
        internal static int FaceMask(float ax, float ay, float az, float bx, float by, float bz,
            float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
        {
            int m = 0;
            if (Near(ax, minX) && Near(bx, minX)) m |= 1;
            if (Near(ax, maxX) && Near(bx, maxX)) m |= 2;
            if (Near(ay, minY) && Near(by, minY)) m |= 4;
            if (Near(ay, maxY) && Near(by, maxY)) m |= 8;
            if (Near(az, minZ) && Near(bz, minZ)) m |= 16;
            if (Near(az, maxZ) && Near(bz, maxZ)) m |= 32;
            return m;
        }

        /// <summary>
        /// Always returns six non-null lists, which are empty for null input. Each triangle first
        /// contributes its face-plane crossings and is then clipped against all six planes in turn.
        /// Its clipped outline edges that lie on a face are added as well.
        /// </summary>
        internal static List<Seg>[] ClipToBox(IList<GeometryTriangle> triangles,
            float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
        {
            var bags = new List<Seg>[6];
            for (int f = 0; f < 6; f++) bags[f] = new List<Seg>();
            if (triangles == null) return bags;
            foreach (var tri in triangles)
            {
                AddFacePlaneCuts(tri, minX, minY, minZ, maxX, maxY, maxZ, bags);
                var poly = new List<GeometryPoint3> { tri.A, tri.B, tri.C };
                // Clips run minX, maxX, minY, maxY, minZ, maxZ. Any step that leaves fewer than
                // three vertices means the triangle is outside the box, so it adds no outline
                // edges.
                poly = ClipAxis(poly, 0, true, minX); if (poly.Count < 3) continue;
                poly = ClipAxis(poly, 0, false, maxX); if (poly.Count < 3) continue;
                poly = ClipAxis(poly, 1, true, minY); if (poly.Count < 3) continue;
                poly = ClipAxis(poly, 1, false, maxY); if (poly.Count < 3) continue;
                poly = ClipAxis(poly, 2, true, minZ); if (poly.Count < 3) continue;
                poly = ClipAxis(poly, 2, false, maxZ); if (poly.Count < 3) continue;

                // A face is done when every clipped vertex lies on it, meaning the whole piece is
                // coplanar with that face. Its outline edges are then not added to that face's
                // bag.
                var faceDone = new bool[6];
                for (int f = 0; f < 6; f++)
                {
                    faceDone[f] = poly.Count >= 3;
                    for (int k = 0; k < poly.Count && faceDone[f]; k++)
                        faceDone[f] = VertexOnFace(poly[k], f, minX, minY, minZ, maxX, maxY, maxZ);
                }

                // Walks the closed outline, including the edge from the last vertex back to the
                // first.
                for (int i = 0; i < poly.Count; i++)
                {
                    var a = poly[i];
                    var b = poly[(i + 1) % poly.Count];
                    int m = FaceMask((float)a.X, (float)a.Y, (float)a.Z, (float)b.X, (float)b.Y, (float)b.Z,
                        minX, minY, minZ, maxX, maxY, maxZ);
                    if (m == 0) continue;
                    // Drops edges shorter than 0.5 mm.
                    if (LenSq(a, b) < 0.0005f * 0.0005f) continue;
                    for (int f = 0; f < 6; f++)
                    {
                        if (faceDone[f]) continue;
                        if ((m & (1 << f)) == 0) continue;
                        bags[f].Add(new Seg
                        {
                            Ax = (float)a.X, Ay = (float)a.Y, Az = (float)a.Z,
                            Bx = (float)b.X, By = (float)b.Y, Bz = (float)b.Z
                        });
                    }
                }
            }
            return bags;
        }

        /// <summary>
        /// Tests whether a point lies within OnPlaneEps of the plane for face index 0..5. Any index
        /// above 4 is treated as maxZ.
        /// </summary>
        static bool VertexOnFace(GeometryPoint3 p, int face, float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
        {
            switch (face)
            {
                case 0: return Near((float)p.X, minX);
                case 1: return Near((float)p.X, maxX);
                case 2: return Near((float)p.Y, minY);
                case 3: return Near((float)p.Y, maxY);
                case 4: return Near((float)p.Z, minZ);
                default: return Near((float)p.Z, maxZ);
            }
        }

        /// <summary>
        /// Maps a face index to the coordinate of its plane on the normal axis.
        /// </summary>
        static float FacePlane(int face, float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
        {
            switch (face)
            {
                case 0: return minX;
                case 1: return maxX;
                case 2: return minY;
                case 3: return maxY;
                case 4: return minZ;
                default: return maxZ;
            }
        }

        /// <summary>
        /// Returns the point's coordinate along the face's normal axis: X for faces 0 and 1, Y for
        /// 2 and 3, Z otherwise.
        /// </summary>
        static float VertexAxis(GeometryPoint3 p, int face)
        {
            if (face <= 1) return (float)p.X;
            if (face <= 3) return (float)p.Y;
            return (float)p.Z;
        }

        /// <summary>
        /// Projects onto the two in-plane axes: (Y,Z) for X faces, (X,Z) for Y faces and (X,Y) for
        /// Z faces. FaceUvBounds, FromUV and SegUV use the same pairing.
        /// </summary>
        static void ToUV(GeometryPoint3 p, int face, out float u, out float v)
        {
            if (face <= 1) { u = (float)p.Y; v = (float)p.Z; }
            else if (face <= 3) { u = (float)p.X; v = (float)p.Z; }
            else { u = (float)p.X; v = (float)p.Y; }
        }

        /// <summary>
        /// Inverse of ToUV. It places the plane value on the normal axis.
        /// </summary>
        static void FromUV(int face, float u, float v, float plane, out float x, out float y, out float z)
        {
            if (face <= 1) { x = plane; y = u; z = v; }
            else if (face <= 3) { x = u; y = plane; z = v; }
            else { x = u; y = v; z = plane; }
        }

        /// <summary>
        /// The face's rectangle in the same (u,v) axes as ToUV.
        /// </summary>
        static void FaceUvBounds(int face, float minX, float minY, float minZ, float maxX, float maxY, float maxZ,
            out float umin, out float umax, out float vmin, out float vmax)
        {
            if (face <= 1) { umin = minY; umax = maxY; vmin = minZ; vmax = maxZ; }
            else if (face <= 3) { umin = minX; umax = maxX; vmin = minZ; vmax = maxZ; }
            else { umin = minX; umax = maxX; vmin = minY; vmax = maxY; }
        }

        /// <summary>
        /// Adds, for each face plane, the segment where the triangle passes through that plane,
        /// clipped to the face rectangle. Example for plane minX = 0 with A(-1,0,0), B(1,0,0),
        /// C(1,2,0): the distances are -1, 1, 1. Edge AB crosses at t = 0.5, giving (0,0,0), and
        /// edge CA crosses at (0,1,0). This yields the UV segment (0,0)-(1,0).
        /// </summary>
        static void AddFacePlaneCuts(GeometryTriangle tri, float minX, float minY, float minZ, float maxX, float maxY, float maxZ,
            List<Seg>[] bags)
        {
            var v = new[] { tri.A, tri.B, tri.C };
            for (int face = 0; face < 6; face++)
            {
                float plane = FacePlane(face, minX, minY, minZ, maxX, maxY, maxZ);
                // Classify each vertex against the plane
                int onPlane = 0, pos = 0, neg = 0;
                int[] side = new int[3];
                float[] dist = new float[3];
                for (int i = 0; i < 3; i++)
                {
                    dist[i] = VertexAxis(v[i], face) - plane;
                    if (Math.Abs(dist[i]) <= OnCutEps) { side[i] = 0; onPlane++; }
                    else if (dist[i] > 0) { side[i] = 1; pos++; }
                    else { side[i] = -1; neg++; }
                }
                if (onPlane == 3) continue; // element face lies in the faceplane itself
                // A triangle wholly on one side never meets the plane.
                if (pos == 3 || neg == 3) continue;
                // This remaining case is one or two vertices on the plane with the rest on a
                // single side. The triangle only touches the plane, so no cut is made.
                if (pos == 0 || neg == 0) continue;

                float umin, umax, vmin, vmax;
                FaceUvBounds(face, minX, minY, minZ, maxX, maxY, maxZ, out umin, out umax, out vmin, out vmax);

                // Collects on-plane vertices plus crossings of edges with strictly opposite ends.
                // With one vertex on the plane and the others on opposite sides, this gives the
                // vertex plus one crossing.
                var pu = new List<float>(4);
                var pvList = new List<float>(4);
                for (int i = 0; i < 3; i++)
                {
                    int j = (i + 1) % 3;
                    if (side[i] == 0)
                    {
                        float su, sw;
                        ToUV(v[i], face, out su, out sw);
                        pu.Add(su); pvList.Add(sw);
                    }
                    // Edges that have an on-plane end are already covered by that vertex, so no
                    // crossing is computed for them.
                    if (side[i] == 0 || side[j] == 0) continue;
                    if (side[i] == side[j]) continue; // edge on one side only
                    float denom = dist[j] - dist[i];
                    // A near-zero denominator falls back to the edge start. The clamp keeps the
                    // point on the edge despite float error.
                    float t = Math.Abs(denom) < 1e-12f ? 0f : (-dist[i]) / denom;
                    if (t < 0) t = 0; if (t > 1) t = 1;
                    var pt = new GeometryPoint3(
                        v[i].X + (v[j].X - v[i].X) * t,
                        v[i].Y + (v[j].Y - v[i].Y) * t,
                        v[i].Z + (v[j].Z - v[i].Z) * t);
                    float u, w;
                    ToUV(pt, face, out u, out w);
                    pu.Add(u); pvList.Add(w);
                }
                if (pu.Count < 2) continue;

                // Longest chord of the intersection points = the face-touching segment.
                int ai = 0, bi = 1;
                // Picks the farthest-apart pair among the collected points, so a duplicate
                // near-coincident point cannot shorten the segment.
                float best = -1;
                for (int p = 0; p < pu.Count; p++)
                {
                    for (int q = p + 1; q < pu.Count; q++)
                    {
                        float du = pu[q] - pu[p];
                        float dv = pvList[q] - pvList[p];
                        float d2 = du * du + dv * dv;
                        if (d2 > best) { best = d2; ai = p; bi = q; }
                    }
                }
                float fu0 = pu[ai], fv0 = pvList[ai];
                float fu1 = pu[bi], fv1 = pvList[bi];
                // Skips the segment when it lies entirely outside the face rectangle.
                if (!ClipUvSegRect(ref fu0, ref fv0, ref fu1, ref fv1, umin, umax, vmin, vmax)) continue;
                float qx0, qy0, qz0, qx1, qy1, qz1;
                FromUV(face, fu0, fv0, plane, out qx0, out qy0, out qz0);
                FromUV(face, fu1, fv1, plane, out qx1, out qy1, out qz1);
                float dSeg = (qx0 - qx1) * (qx0 - qx1) + (qy0 - qy1) * (qy0 - qy1) + (qz0 - qz1) * (qz0 - qz1);
                // Drops cuts shorter than 0.5 mm after clipping.
                if (dSeg < 0.0005f * 0.0005f) continue;
                bags[face].Add(new Seg { Ax = qx0, Ay = qy0, Az = qz0, Bx = qx1, By = qy1, Bz = qz1 });
            }
        }

        /// <summary>Clip a face-plane UV segment to the cut-box face rectangle.</summary>
        static bool ClipUvSegRect(ref float u0, ref float v0, ref float u1, ref float v1,
            float umin, float umax, float vmin, float vmax)
        {
            // Liang–Barsky clipping against four rectangle edges. t0 and t1 shrink from 0..1, and
            // the endpoints are rewritten only on success. Example: u from -1 to 3 with rectangle
            // 0..2 gives t0 = 0.25 and t1 = 0.75, so u becomes 0..2.
            float du = u1 - u0, dv = v1 - v0;
            float t0 = 0f, t1 = 1f;
            if (!ClipT(-du, u0 - umin, ref t0, ref t1)) return false;
            if (!ClipT(du, umax - u0, ref t0, ref t1)) return false;
            if (!ClipT(-dv, v0 - vmin, ref t0, ref t1)) return false;
            if (!ClipT(dv, vmax - v0, ref t0, ref t1)) return false;
            float nu0 = u0 + t0 * du, nv0 = v0 + t0 * dv;
            float nu1 = u0 + t1 * du, nv1 = v0 + t1 * dv;
            u0 = nu0; v0 = nv0; u1 = nu1; v1 = nv1;
            return true;
        }

        /// <summary>
        /// One Liang–Barsky boundary test. p is the direction component toward the boundary's
        /// outside, and q is the start's distance inside it.
        /// </summary>
        static bool ClipT(float p, float q, ref float t0, ref float t1)
        {
            // For a segment parallel to this boundary, it is kept only if its start is not
            // outside.
            if (Math.Abs(p) < 1e-12f)
                return q >= -1e-8f;
            float r = q / p;
            // A negative p means the line enters across this boundary, so r can only raise t0. A
            // positive p means it leaves, so r can only lower t1. Either case fails once the
            // interval would become empty.
            if (p < 0)
            {
                if (r > t1) return false;
                if (r > t0) t0 = r;
            }
            else
            {
                if (r < t0) return false;
                if (r < t1) t1 = r;
            }
            return true;
        }

        /// <summary>
        /// Counts accepted pairs on face index 3, the maxY plane, with member rules on. No quads
        /// are stored.
        /// </summary>
        internal static int CountPlanThicknessQuads(List<Seg> segs, float thickMin, float thickMax)
        {
            return CollectMemberQuads(segs, 3, thickMin, thickMax, memberRules: true, into: null);
        }

        /// <summary>Sum of overlap*thickness for plan gap quads.</summary>
        internal static float PlanFillArea(List<Seg> segs, float thickMin, float thickMax)
        {
            // Same face and rules as CountPlanThicknessQuads, but it returns the summed area
            // instead of the count.
            return FaceFillArea(segs, 3, thickMin, thickMax, true);
        }

        /// <summary>Sum of overlap*thickness for gap quads on one cut plane (3=Plan, 0=Left, 1=Right, 2=Front, 4=Bottom, 5=Top).</summary>
        internal static float FaceFillArea(List<Seg> segs, int face, float thickMin, float thickMax, bool memberRules)
        {
            // Each quad contributes overlap length times spacing, for example 2.0 × 0.2 = 0.4
            // square units.
            var quads = new List<PairQuad>();
            CollectMemberQuads(segs, face, thickMin, thickMax, memberRules, quads);
            float sum = 0f;
            for (int i = 0; i < quads.Count; i++)
                sum += quads[i].Overlap * quads[i].Dist;
            return sum;
        }

        /// <summary>Merge collinear overlapping segs so parallel duplicates count as one wall border.</summary>
        internal static List<Seg> MergeCollinear(List<Seg> segs, int face)
        {
            // Null or single-segment input is returned as the same list reference, not a copy.
            if (segs == null || segs.Count < 2) return segs;
            // Work in face UV
            var au = new List<float>(segs.Count);
            var av = new List<float>(segs.Count);
            var bu = new List<float>(segs.Count);
            var bv = new List<float>(segs.Count);
            for (int i = 0; i < segs.Count; i++)
            {
                float u0, v0, u1, v1;
                SegUV(segs[i], face, out u0, out v0, out u1, out v1);
                au.Add(u0); av.Add(v0); bu.Add(u1); bv.Add(v1);
            }
            bool merged = true;
            int guard = 0;
            // Each pass merges at most one pair, into slot i, and then restarts the scan from the
            // start. The guard caps this at 400 merges, so a larger list may stay partly unmerged.
            while (merged && guard++ < 400)
            {
                merged = false;
                for (int i = 0; i < au.Count; i++)
                {
                    for (int j = i + 1; j < au.Count; j++)
                    {
                        float mu0, mv0, mu1, mv1;
                        if (!TryMerge(au[i], av[i], bu[i], bv[i], au[j], av[j], bu[j], bv[j], out mu0, out mv0, out mu1, out mv1))
                            continue;
                        au[i] = mu0; av[i] = mv0; bu[i] = mu1; bv[i] = mv1;
                        au.RemoveAt(j); av.RemoveAt(j); bu.RemoveAt(j); bv.RemoveAt(j);
                        merged = true;
                        break;
                    }
                    if (merged) break;
                }
            }
            // Rebuilds 3D endpoints. The normal-axis coordinate comes from the first input
            // segment, so all segments are assumed to share one plane.
            var outSegs = new List<Seg>(au.Count);
            for (int i = 0; i < au.Count; i++)
            {
                float ax, ay, az, bx, by, bz;
                Vec3FromUv(face, au[i], av[i], segs, out ax, out ay, out az);
                Vec3FromUv(face, bu[i], bv[i], segs, out bx, out by, out bz);
                outSegs.Add(new Seg { Ax = ax, Ay = ay, Az = az, Bx = bx, By = by, Bz = bz });
            }
            return outSegs;
        }

        /// <summary>
        /// Merges B into A when they are near-parallel and near-collinear and overlap or nearly
        /// touch. The result lies on A's line and spans the union of both projections. Example: A
        /// (0,0)-(1,0) and B (0.9,0.01)-(2,0.01) give cos 1, offset 0.01 and overlap 0.1, so the
        /// merge is (0,0)-(2,0).
        /// </summary>
        static bool TryMerge(float au0, float av0, float au1, float av1,
            float bu0, float bv0, float bu1, float bv1,
            out float mu0, out float mv0, out float mu1, out float mv1)
        {
            mu0 = mv0 = mu1 = mv1 = 0f;
            float ax = au1 - au0, ay = av1 - av0;
            float lenA = (float)Math.Sqrt(ax * ax + ay * ay);
            float bx = bu1 - bu0, by = bv1 - bv0;
            float lenB = (float)Math.Sqrt(bx * bx + by * by);
            // Segments shorter than 0.5 mm are never merged.
            if (lenA < 0.0005f || lenB < 0.0005f) return false;
            ax /= lenA; ay /= lenA;
            float cos = (ax * bx + ay * by) / lenB;
            // |cos| ≥ 0.97 accepts either direction within about 14 degrees.
            if (Math.Abs(cos) < 0.97f) return false;
            // Collinear: cross product of (A1-A0) with (B0-A0) small
            float cross = Math.Abs((bu0 - au0) * (-ay) + (bv0 - av0) * ax);
            // Only B's start is checked for offset from A's line. Beyond 0.03 the segments count
            // as separate lines.
            if (cross > 0.03f) return false;
            // Project onto A line; require meaningful overlap
            float t0 = 0f, t1 = lenA;
            // u0 and u1 are B's endpoints measured along A's unit direction from A's start, where
            // A itself spans 0..lenA.
            float u0 = (bu0 - au0) * ax + (bv0 - av0) * ay;
            float u1 = (bu1 - au0) * ax + (bv1 - av0) * ay;
            float tmin = Math.Min(t0, t1), tmax = Math.Max(t0, t1);
            float umin = Math.Min(u0, u1), umax = Math.Max(u0, u1);
            float ox = Math.Min(tmax, umax) - Math.Max(tmin, umin);
            // A negative value is a gap, so pieces up to 0.02 apart are still joined.
            if (ox < -0.02f) return false;
            float start = Math.Min(tmin, umin);
            float end = Math.Max(tmax, umax);
            mu0 = au0 + ax * start;
            mv0 = av0 + ay * start;
            mu1 = au0 + ax * end;
            mv1 = av0 + ay * end;
            return true;
        }

        /// <summary>
        /// Fixes the normal-axis coordinate from segs[0]'s start and fills the other two from
        /// (u,v). The caller guarantees that segs is non-empty.
        /// </summary>
        static void Vec3FromUv(int face, float u, float v, List<Seg> segs, out float x, out float y, out float z)
        {
            // Recover plane from any seg (intersection of box with tri uses one plane)
            float x0 = segs[0].Ax, y0 = segs[0].Ay, z0 = segs[0].Az;
            switch (face)
            {
                case 0: case 1: x = x0; y = u; z = v; return;
                case 2: case 3: x = u; y = y0; z = v; return;
                default: x = u; y = v; z = z0; return;
            }
        }

        /// <summary>Collect opposing pairs into quads; optionally count only.</summary>
        internal static int CollectMemberQuads(List<Seg> segs, int face,
            float thickMin, float thickMax, bool memberRules, List<PairQuad> into)
        {
            // Fewer than two segments cannot form a pair, so this returns 0 and adds nothing to
            // into.
            if (segs == null || segs.Count < 2) return 0;
            segs = MergeCollinear(segs, face);
            int n = segs.Count;
            // alignMin is a |cos| of 0.88, about 28 degrees. overlapMin is passed on as the
            // fraction of the shorter segment that must overlap. minSeg excludes segments under 15
            // mm from pairing.
            const float alignMin = 0.88f;
            const float overlapMin = 0.08f;
            const float minSeg = 0.015f;

            var u0 = new float[n]; var v0 = new float[n];
            var u1 = new float[n]; var v1 = new float[n];
            var du = new float[n]; var dv = new float[n];
            var len = new float[n];
            for (int i = 0; i < n; i++)
            {
                SegUV(segs[i], face, out u0[i], out v0[i], out u1[i], out v1[i]);
                du[i] = u1[i] - u0[i]; dv[i] = v1[i] - v0[i];
                len[i] = (float)Math.Sqrt(du[i] * du[i] + dv[i] * dv[i]);
                // Directions are normalised only for non-degenerate segments. TryOverlap rejects
                // the degenerate ones anyway.
                if (len[i] > 1e-8f) { du[i] /= len[i]; dv[i] /= len[i]; }
            }

            // minDist[i] holds the smallest qualifying spacing from segment i to any partner. It
            // stays at MaxValue when member rules are off or no partner qualifies.
            var minDist = new float[n];
            for (int i = 0; i < n; i++) minDist[i] = float.MaxValue;
            if (memberRules)
            {
                for (int i = 0; i < n; i++)
                {
                    if (len[i] < minSeg) continue;
                    for (int j = 0; j < n; j++)
                    {
                        float dist, o0, o1;
                        // At this call overlapMin receives OnPlaneEps (0.012) and overlapFrac
                        // receives the local overlapMin (0.08).
                        if (!TryOverlap(i, j, u0, v0, u1, v1, du, dv, len, alignMin, thickMin, thickMax,
                            OnPlaneEps, overlapMin, out dist, out o0, out o1)) continue;
                        // Partners whose overlap is under 5% of the longer segment do not set the
                        // nearest spacing.
                        if (o1 - o0 < 0.05f * Math.Max(len[i], len[j])) continue;
                        if (dist < minDist[i]) minDist[i] = dist;
                    }
                }
            }

            // wallFloor is the thinnest spacing found on the whole face, or MaxValue when none was
            // found.
            float wallFloor = float.MaxValue;
            for (int i = 0; i < n; i++)
                if (minDist[i] < wallFloor) wallFloor = minDist[i];
            int pairs = 0;
            for (int i = 0; i < n; i++)
            {
                if (len[i] < minSeg) continue;
                for (int j = i + 1; j < n; j++)
                {
                    if (len[j] < minSeg) continue;
                    float dist, o0, o1;
                    if (!TryOverlap(i, j, u0, v0, u1, v1, du, dv, len, alignMin, thickMin, thickMax,
                        OnPlaneEps, overlapMin, out dist, out o0, out o1)) continue;
                    if (memberRules)
                    {
                        // The pair's spacing must match the nearer of its two segments' nearest
                        // spacings. If neither has one, the pair's own spacing is used and the
                        // check always passes.
                        float haloInner = minDist[i] < minDist[j] ? minDist[i] : minDist[j];
                        if (haloInner >= 1e30f) haloInner = dist;
                        // The band is at least 25 mm. For example, haloInner 0.2 gives band 0.025,
                        // so dist must lie in 0.175..0.225.
                        float haloBand = Math.Max(0.025f, 0.10f * haloInner);
                        if (Math.Abs(dist - haloInner) > haloBand) continue;
                        // Reject pairs much wider than the thinnest wall found; they bridge opening voids.
                        if (wallFloor < 1e30f && dist > wallFloor * 1.35f && dist > wallFloor + 0.04f) continue;
                        // Rejects two short segments (each ≤ 0.55) that are farther apart than
                        // 0.55 and more than 1.5 times the longer one.
                        if (len[i] <= 0.55f && len[j] <= 0.55f && dist > 0.55f && dist > 1.5f * Math.Max(len[i], len[j]))
                            continue;
                    }
                    // The count includes every accepted pair whether or not quads are stored.
                    pairs++;
                    if (into != null)
                    {
                        // Points on i at the overlap ends o0 and o1, measured from i's start.
                        // Their feet on j complete the quad, and the centre is the mean of all
                        // four points.
                        float axIp = u0[i] + du[i] * o0, ayIp = v0[i] + dv[i] * o0;
                        float axJp = u0[i] + du[i] * o1, ayJp = v0[i] + dv[i] * o1;
                        float p00, p01, p10, p11;
                        Foot(axIp, ayIp, u0[j], v0[j], u1[j], v1[j], out p00, out p01);
                        Foot(axJp, ayJp, u0[j], v0[j], u1[j], v1[j], out p10, out p11);
                        into.Add(new PairQuad
                        {
                            Cu = 0.25f * (axIp + axJp + p00 + p10),
                            Cv = 0.25f * (ayIp + ayJp + p01 + p11),
                            Dist = dist,
                            Overlap = o1 - o0
                        });
                    }
                }
            }
            return pairs;
        }

        /// <summary>
        /// Picks the same in-plane axes as ToUV for both endpoints.
        /// </summary>
        static void SegUV(Seg s, int face, out float au, out float av, out float bu, out float bv)
        {
            switch (face)
            {
                case 0: case 1: au = s.Ay; av = s.Az; bu = s.By; bv = s.Bz; break;
                case 2: case 3: au = s.Ax; av = s.Az; bu = s.Bx; bv = s.Bz; break;
                default: au = s.Ax; av = s.Ay; bu = s.Bx; bv = s.By; break;
            }
        }

        /// <summary>
        /// Tests whether i and j are near-parallel, spaced within [thickMin, thickMax], and overlap
        /// along i's direction. On success, dist is the spacing and o0..o1 is the overlap interval
        /// measured from i's start.
        /// </summary>
        static bool TryOverlap(int i, int j,
            float[] u0, float[] v0, float[] u1, float[] v1, float[] du, float[] dv, float[] len,
            float alignMin, float thickMin, float thickMax, float overlapMin, float overlapFrac,
            out float dist, out float o0, out float o1)
        {
            o0 = o1 = dist = 0f;
            if (i == j) return false;
            if (len[i] < 1e-8f || len[j] < 1e-8f) return false;
            if (Math.Abs(du[i] * du[j] + dv[i] * dv[j]) < alignMin) return false;
            // The spacing is the perpendicular distance of j's start from i's line, using i's unit
            // normal (-dv, du).
            dist = Math.Abs((u0[j] - u0[i]) * (-dv[i]) + (v0[j] - v0[i]) * du[i]);
            if (dist < thickMin || dist > thickMax) return false;
            // a and b are j's endpoints projected onto i's line. The overlap is clipped to i's own
            // extent 0..len[i].
            float a = (u0[j] - u0[i]) * du[i] + (v0[j] - v0[i]) * dv[i];
            float b = (u1[j] - u0[i]) * du[i] + (v1[j] - v0[i]) * dv[i];
            o0 = Math.Max(0f, Math.Min(a, b));
            o1 = Math.Min(len[i], Math.Max(a, b));
            float overlap = o1 - o0;
            float shorter = Math.Min(len[i], len[j]);
            // A negative overlap, where the segments do not meet along the line, also fails here.
            if (overlap < overlapMin) return false;
            // The fractional overlap rule applies only when the shorter segment is at least 0.15
            // long.
            if (shorter >= 0.15f && overlap < overlapFrac * shorter) return false;
            return true;
        }

        /// <summary>
        /// Closest point to (px,py) on segment a–b. t is clamped to the segment, and a degenerate
        /// segment returns a.
        /// </summary>
        static void Foot(float px, float py, float ax, float ay, float bx, float by, out float qx, out float qy)
        {
            float vx = bx - ax, vy = by - ay;
            float den = vx * vx + vy * vy;
            float t = den < 1e-20f ? 0f : ((px - ax) * vx + (py - ay) * vy) / den;
            if (t < 0) t = 0; if (t > 1) t = 1;
            qx = ax + vx * t; qy = ay + vy * t;
        }

        /// <summary>
        /// True when v is within OnPlaneEps (12 mm) of the plane coordinate.
        /// </summary>
        static bool Near(float v, float plane)
        {
            return Math.Abs(v - plane) <= OnPlaneEps;
        }

        /// <summary>
        /// Squared distance in float, compared against squared thresholds so no square root is
        /// needed.
        /// </summary>
        static float LenSq(GeometryPoint3 a, GeometryPoint3 b)
        {
            float dx = (float)(a.X - b.X), dy = (float)(a.Y - b.Y), dz = (float)(a.Z - b.Z);
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>
        /// One Sutherland–Hodgman step that keeps the side v ≥ plane when keepGe is true, else v ≤
        /// plane. Each edge that crosses the plane adds its intersection point.
        /// </summary>
        static List<GeometryPoint3> ClipAxis(List<GeometryPoint3> input, int axis, bool keepGe, float plane)
        {
            var outp = new List<GeometryPoint3>(input.Count + 2);
            if (input.Count == 0) return outp;
            // Starting from the last vertex also handles the closing edge back to the first
            // vertex.
            var prev = input[input.Count - 1];
            bool prevIn = Inside(prev, axis, keepGe, plane);
            for (int i = 0; i < input.Count; i++)
            {
                var cur = input[i];
                bool curIn = Inside(cur, axis, keepGe, plane);
                if (curIn)
                {
                    if (!prevIn) outp.Add(Intersect(prev, cur, axis, plane));
                    outp.Add(cur);
                }
                else if (prevIn) outp.Add(Intersect(prev, cur, axis, plane));
                prev = cur;
                prevIn = curIn;
            }
            return outp;
        }

        static bool Inside(GeometryPoint3 p, int axis, bool keepGe, float plane)
        {
            double v = axis == 0 ? p.X : (axis == 1 ? p.Y : p.Z);
            // The 1e-6 slack counts points on the plane as inside, so they are not clipped away by
            // rounding.
            return keepGe ? v >= plane - 1e-6 : v <= plane + 1e-6;
        }

        static GeometryPoint3 Intersect(GeometryPoint3 a, GeometryPoint3 b, int axis, float plane)
        {
            double va = axis == 0 ? a.X : (axis == 1 ? a.Y : a.Z);
            double vb = axis == 0 ? b.X : (axis == 1 ? b.Y : b.Z);
            double den = vb - va;
            // A near-zero span returns a. The clamp keeps the point between a and b.
            double t = Math.Abs(den) < 1e-12 ? 0 : (plane - va) / den;
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            return new GeometryPoint3(
                a.X + (b.X - a.X) * t,
                a.Y + (b.Y - a.Y) * t,
                a.Z + (b.Z - a.Z) * t);
        }

        /// <summary>
        /// One accepted opposing pair: its centre in face UV, the spacing between the two segments,
        /// and the overlap length along the first segment.
        /// </summary>
        internal struct PairQuad
        {
            internal float Cu;
            internal float Cv;
            internal float Dist;
            internal float Overlap;
        }
    }
}
