/*
 * Builds the outline of roof faces of one type from the global SurfaceRoof face arrays.
 * CreaseSegments collects every side of each visible face with that face's Newell normal. It
 * groups sides per roof by XY endpoints rounded to hundredths, keeping an edge when one face uses
 * it, when sharing faces meet at a sharp enough angle, or when it touches a corner of the roof's
 * footprint. Each kept edge is emitted once as a Segment. Footprint corners come from
 * RoofStoreAccess, looked up once per roof.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO.GeometryCore
{
    internal static class RoofOutlineSupport
    {
        /// <summary>
        /// Edges shorter than this in XY are ignored in both passes.
        /// </summary>
        private const double MinLen = 0.008;
        /// <summary>
        /// Absolute cosine between face normals below which a shared edge is a crease; 0.94 is
        /// about 20 degrees.
        /// </summary>
        private const float CreaseCosine = 0.94f;
        private const double CornerTouchTol = 0.040;
        /// <summary>
        /// A footprint vertex must lie at least this far from the line through its neighbours to
        /// count as a corner.
        /// </summary>
        private const double CornerChordMin = 0.010;

        internal static List<Segment> TopCreaseSegments()
        {
            return CreaseSegments(8);
        }

        internal static List<Segment> BottomCreaseSegments()
        {
            return CreaseSegments(9);
        }

        private static List<Segment> CreaseSegments(int faceType)
        {
            List<Segment> outlines = new List<Segment>();
            List<EdgeRec> raw = new List<EdgeRec>();
            for (int i = 1; i <= SurfaceRoof.Number; i++)
            {
                if (SurfaceRoof.Visible[i] != 0) continue;
                if (SurfaceRoof.Type[i] != faceType) continue;

                int n = SurfaceRoof.PointNumbers[i];
                if (n < 3) continue;
                float nx, ny, nz;
                // A face whose normal cannot be computed keeps a zero normal, so any edge it
                // shares gets a dot of 0 and becomes a crease.
                TryFaceNormal(i, n, out nx, out ny, out nz);

                for (int j = 1; j <= n; j++)
                {
                    // The last vertex wraps to the first, so the closing side also becomes an
                    // edge.
                    int k = j == n ? 1 : j + 1;
                    raw.Add(new EdgeRec
                    {
                        Roof = SurfaceRoof.InRoof[i],
                        Ax = SurfaceRoof.XReal[i, j],
                        Ay = SurfaceRoof.YReal[i, j],
                        Az = SurfaceRoof.ZReal[i, j],
                        Bx = SurfaceRoof.XReal[i, k],
                        By = SurfaceRoof.YReal[i, k],
                        Bz = SurfaceRoof.ZReal[i, k],
                        Nx = nx,
                        Ny = ny,
                        Nz = nz
                    });
                }
            }
            if (raw.Count == 0) return outlines;

            Dictionary<string, int> useCount = new Dictionary<string, int>();
            Dictionary<string, EdgeRec> reps = new Dictionary<string, EdgeRec>();
            HashSet<string> crease = new HashSet<string>();
            foreach (EdgeRec e in raw)
            {
                if (IsVerticalSliver(e) || LengthXy(e) < MinLen) continue;
                string key = EdgeKey(e);
                int c;
                if (!useCount.TryGetValue(key, out c))
                {
                    useCount[key] = 1;
                    reps[key] = e;
                    continue;
                }
                useCount[key] = c + 1;
                EdgeRec rep = reps[key];
                // Each later use is compared only with the first edge stored for the key; the
                // absolute value makes oppositely wound faces count as parallel.
                float dot = rep.Nx * e.Nx + rep.Ny * e.Ny + rep.Nz * e.Nz;
                if (dot < 0f) dot = -dot;
                if (dot < CreaseCosine) crease.Add(key);
            }

            ForceFootprintCornerCreases(raw, crease);

            HashSet<string> emitted = new HashSet<string>();
            foreach (EdgeRec e in raw)
            {
                if (IsVerticalSliver(e) || LengthXy(e) < MinLen) continue;
                string key = EdgeKey(e);
                int c;
                useCount.TryGetValue(key, out c);
                // Edges used once are roof boundaries and always kept; shared edges only when
                // creased. The first occurrence in raw order supplies the emitted direction and Z,
                // since the key ignores Z.
                if (c < 2 || crease.Contains(key))
                {
                    if (!emitted.Add(key)) continue;
                    outlines.Add(new Segment
                    {
                        Roof = e.Roof,
                        Ax = e.Ax,
                        Ay = e.Ay,
                        Az = e.Az,
                        Bx = e.Bx,
                        By = e.By,
                        Bz = e.Bz
                    });
                }
            }
            return outlines;
        }

        /// <summary>
        /// Topwall corners live on the project footprint. Always keep mesh
        /// edges that end at those XY points so the roof outline returns to
        /// the geometry lines at every corner.
        /// </summary>
        private static void ForceFootprintCornerCreases(List<EdgeRec> raw, HashSet<string> crease)
        {
            // A roof without a footprint or corners gets an empty list and forces nothing.
            Dictionary<int, List<double[]>> cornerCache = new Dictionary<int, List<double[]>>();
            foreach (EdgeRec e in raw)
            {
                if (cornerCache.ContainsKey(e.Roof)) continue;
                List<double[]> corners;
                if (!TryFootprintCornerPoints(e.Roof, out corners)) corners = new List<double[]>();
                cornerCache[e.Roof] = corners;
            }

            double tol2 = CornerTouchTol * CornerTouchTol;
            foreach (EdgeRec e in raw)
            {
                List<double[]> corners;
                if (!cornerCache.TryGetValue(e.Roof, out corners) || corners.Count == 0) continue;
                for (int k = 0; k < corners.Count; k++)
                {
                    double cx = corners[k][0];
                    double cy = corners[k][1];
                    // Squared distances avoid square roots; one endpoint within CornerTouchTol of
                    // any corner is enough.
                    if (Dist2(e.Ax, e.Ay, cx, cy) > tol2 &&
                        Dist2(e.Bx, e.By, cx, cy) > tol2)
                        continue;
                    crease.Add(EdgeKey(e));
                    break;
                }
            }
        }

        private static bool TryFootprintCornerPoints(int roofIndex, out List<double[]> corners)
        {
            corners = new List<double[]>();
            StructuralRoofElement footprint;
            if (!RoofStoreAccess.TryGet(roofIndex, out footprint) || footprint == null) return false;
            int n = footprint.PointNumbers;
            if (n < 3 || footprint.PointX == null || footprint.PointY == null) return false;

            for (int k = 1; k <= n; k++)
            {
                int prev = k == 1 ? n : k - 1;
                int next = k == n ? 1 : k + 1;
                double ax = footprint.PointX[k] - footprint.PointX[prev];
                double ay = footprint.PointY[k] - footprint.PointY[prev];
                double bx = footprint.PointX[next] - footprint.PointX[k];
                double by = footprint.PointY[next] - footprint.PointY[k];
                double lenA = Math.Sqrt(ax * ax + ay * ay);
                double lenB = Math.Sqrt(bx * bx + by * by);
                if (lenA < 1e-9 || lenB < 1e-9) continue;

                double chx = footprint.PointX[next] - footprint.PointX[prev];
                double chy = footprint.PointY[next] - footprint.PointY[prev];
                double chord = Math.Sqrt(chx * chx + chy * chy);
                if (chord < 1e-12) continue;
                // Cross product over chord length is the vertex's distance from the line through
                // its neighbours. For prev (0,0), vertex (1,0), next (1,1) it is 1/1.414 = 0.707,
                // a corner; with next (2,0.005) it is 0.0025, so that vertex is skipped.
                double area2 = Math.Abs(ax * chy - ay * chx);
                double deviation = area2 / chord;
                if (deviation < CornerChordMin) continue;

                corners.Add(new double[] { footprint.PointX[k], footprint.PointY[k] });
            }
            return corners.Count > 0;
        }

        private static double Dist2(double x, double y, double ax, double ay)
        {
            double dx = x - ax;
            double dy = y - ay;
            return dx * dx + dy * dy;
        }

        private static bool IsVerticalSliver(EdgeRec e)
        {
            double dx = e.Bx - e.Ax;
            double dy = e.By - e.Ay;
            double lenXy = Math.Sqrt(dx * dx + dy * dy);
            double dz = Math.Abs(e.Bz - e.Az);
            // Nearly vertical edges, under 0.03 in XY but rising over 0.08, are dropped even when
            // longer than MinLen.
            return lenXy < 0.030 && dz > 0.08;
        }

        private static double LengthXy(EdgeRec e)
        {
            double dx = e.Bx - e.Ax;
            double dy = e.By - e.Ay;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        private static string EdgeKey(EdgeRec e)
        {
            // Including the roof index keeps identical edges on different roofs apart.
            return e.Roof + ":" + XyKey(e.Ax, e.Ay, e.Bx, e.By);
        }

        private static string XyKey(double ax, double ay, double bx, double by)
        {
            // Coordinates scale by 100 and round, so (1.234, 2.0) becomes (123, 200); points
            // straddling a rounding boundary still get different keys. Endpoints are then ordered
            // so an edge and its reverse share a key.
            long ax1 = (long)Math.Round(ax * 100.0);
            long ay1 = (long)Math.Round(ay * 100.0);
            long bx1 = (long)Math.Round(bx * 100.0);
            long by1 = (long)Math.Round(by * 100.0);
            if (ax1 > bx1 || (ax1 == bx1 && ay1 > by1))
            {
                long t;
                t = ax1; ax1 = bx1; bx1 = t;
                t = ay1; ay1 = by1; by1 = t;
            }
            return ax1 + ":" + ay1 + ":" + bx1 + ":" + by1;
        }

        private static void TryFaceNormal(int face, int n, out float nx, out float ny, out float nz)
        {
            nx = ny = nz = 0f;
            double gx = 0.0, gy = 0.0, gz = 0.0;
            for (int j = 1; j <= n; j++)
            {
                int k = j == n ? 1 : j + 1;
                double x0 = SurfaceRoof.XReal[face, j];
                double y0 = SurfaceRoof.YReal[face, j];
                double z0 = SurfaceRoof.ZReal[face, j];
                double x1 = SurfaceRoof.XReal[face, k];
                double y1 = SurfaceRoof.YReal[face, k];
                double z1 = SurfaceRoof.ZReal[face, k];
                // Newell's method: summing these terms over all sides gives a normal that holds
                // for concave or slightly non-planar faces, oriented by the right-hand rule of the
                // vertex order.
                gx += (y0 - y1) * (z0 + z1);
                gy += (z0 - z1) * (x0 + x1);
                gz += (x0 - x1) * (y0 + y1);
            }
            double m = Math.Sqrt(gx * gx + gy * gy + gz * gz);
            // A degenerate face leaves the outputs at zero.
            if (m < 1e-12) return;
            nx = (float)(gx / m);
            ny = (float)(gy / m);
            nz = (float)(gz / m);
        }

        internal struct Segment
        {
            internal int Roof;
            internal double Ax, Ay, Az;
            internal double Bx, By, Bz;
        }

        private struct EdgeRec
        {
            internal int Roof;
            internal double Ax, Ay, Az;
            internal double Bx, By, Bz;
            internal float Nx, Ny, Nz;
        }
    }
}
