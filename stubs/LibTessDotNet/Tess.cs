// Stand-in for LibTessDotNet.Tess (polygon tessellation library, float build). A small
// tessellator of its own: contours nest by containment and the even-odd rule picks the filled
// regions, each hole is bridged into its outline, and the merged outline is cut into triangles
// by ear clipping. Contours should be simple (not self-intersecting) and should not cross each
// other; no intersection vertices are created.
using System;
using System.Collections.Generic;

namespace LibTessDotNet
{
    /// <summary>
    /// Tessellate projects all contours onto one plane, dropping the axis where their combined
    /// normal is largest. It removes repeated vertices and rings with no area, counts for each ring
    /// how many larger rings enclose it, and joins each even-depth ring to the odd-depth rings
    /// directly inside it through bridges. It then ear-clips each joined ring. Only the vertices
    /// that the triangles use are output, numbered by first use.
    /// </summary>
    public class Tess
    {
        private readonly List<ContourVertex[]> _contours = new List<ContourVertex[]>();
        private ContourVertex[] _vertices = new ContourVertex[0];
        private int[] _elements = new int[0];
        private int _elementCount;

        // Planar coordinates of every input vertex, in the plane the tessellation runs in.
        private List<double> _u;
        private List<double> _v;
        private List<Vec3> _positions;

        public ContourVertex[] Vertices
        {
            get { return _vertices; }
        }

        public int[] Elements
        {
            get { return _elements; }
        }

        public int ElementCount
        {
            get { return _elementCount; }
        }

        /// <summary>
        /// forceOrientation is ignored, and the contour is stored as given. LibTessDotNet reverses
        /// the contour when Clockwise or CounterClockwise is asked for.
        /// </summary>
        public void AddContour(ContourVertex[] vertices, ContourOrientation forceOrientation = ContourOrientation.Original)
        {
            if (vertices == null) throw new ArgumentNullException("vertices");
            _contours.Add((ContourVertex[])vertices.Clone());
        }

        /// <summary>
        /// windingRule and elementType are ignored, so the result is always even-odd filled
        /// triangles with their own index triples. LibTessDotNet also honours NonZero, Positive,
        /// Negative and AbsGeqTwo, and can output ConnectedPolygons or BoundaryContours. A polySize
        /// above 3 does not merge triangles into larger polygons as the library does: each triangle
        /// just fills its slot and the rest is padded with -1.
        /// </summary>
        public void Tessellate(WindingRule windingRule = WindingRule.EvenOdd, ElementType elementType = ElementType.Polygons, int polySize = 3)
        {
            if (polySize < 3) throw new ArgumentOutOfRangeException("polySize");

            _u = new List<double>();
            _v = new List<double>();
            _positions = new List<Vec3>();
            int dropAxis = DominantAxis();

            // Every contour becomes a ring of vertex indices, without repeated neighbours.
            List<List<int>> rings = new List<List<int>>();
            foreach (ContourVertex[] contour in _contours)
            {
                List<int> ring = new List<int>();
                foreach (ContourVertex cv in contour)
                {
                    Vec3 p = cv.Position;
                    double u, v;
                    Project(p, dropAxis, out u, out v);
                    if (ring.Count > 0 && SameUV(ring[ring.Count - 1], u, v)) continue;
                    _positions.Add(p);
                    _u.Add(u);
                    _v.Add(v);
                    ring.Add(_positions.Count - 1);
                }
                while (ring.Count > 1 && Same(ring[0], ring[ring.Count - 1])) ring.RemoveAt(ring.Count - 1);
                if (ring.Count >= 3 && SignedArea(ring) != 0.0) rings.Add(ring);
            }

            List<int[]> triangles = new List<int[]>();
            int n = rings.Count;
            double[] area = new double[n];
            for (int i = 0; i < n; i++) area[i] = Math.Abs(SignedArea(rings[i]));

            // Nesting depth: how many other contours enclose each contour.
            bool[,] inside = new bool[n, n];
            int[] depth = new int[n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    if (i == j || area[j] <= area[i]) continue;
                    if (RingInside(rings[i], rings[j]))
                    {
                        inside[i, j] = true;
                        depth[i]++;
                    }
                }
            }

            // Even-odd: the region just inside a contour of even depth is filled, and the contours
            // of odd depth directly inside it are its holes.
            for (int outer = 0; outer < n; outer++)
            {
                if (depth[outer] % 2 != 0) continue;
                List<int> shell = new List<int>(rings[outer]);
                if (SignedArea(shell) < 0) shell.Reverse();

                List<List<int>> holes = new List<List<int>>();
                for (int h = 0; h < n; h++)
                {
                    if (depth[h] != depth[outer] + 1 || !inside[h, outer]) continue;
                    List<int> hole = new List<int>(rings[h]);
                    if (SignedArea(hole) > 0) hole.Reverse();
                    holes.Add(hole);
                }

                // Holes reaching furthest in +u are bridged first.
                holes.Sort((a, b) => MaxU(b).CompareTo(MaxU(a)));
                foreach (List<int> hole in holes) shell = MergeHole(shell, hole);

                EarClip(shell, triangles);
            }

            // Only the vertices the triangles use are output, renumbered in first-use order.
            Dictionary<int, int> map = new Dictionary<int, int>();
            List<ContourVertex> outVertices = new List<ContourVertex>();
            _elementCount = triangles.Count;
            _elements = new int[triangles.Count * polySize];
            for (int t = 0; t < triangles.Count; t++)
            {
                for (int k = 0; k < polySize; k++)
                {
                    if (k >= 3)
                    {
                        _elements[t * polySize + k] = -1;
                        continue;
                    }
                    int src = triangles[t][k];
                    int dst;
                    if (!map.TryGetValue(src, out dst))
                    {
                        dst = outVertices.Count;
                        map[src] = dst;
                        // Only Position is copied to the output vertex. LibTessDotNet also carries
                        // each input vertex's Data across to the output.
                        outVertices.Add(new ContourVertex { Position = _positions[src] });
                    }
                    _elements[t * polySize + k] = dst;
                }
            }
            _vertices = outVertices.ToArray();
        }

        #region plane

        // The axis dropped for projection: the largest component of the Newell normal of all
        // contours (z for contours in the XY plane).
        private int DominantAxis()
        {
            double nx = 0, ny = 0, nz = 0;
            foreach (ContourVertex[] c in _contours)
            {
                for (int i = 0; i < c.Length; i++)
                {
                    Vec3 a = c[i].Position;
                    Vec3 b = c[(i + 1) % c.Length].Position;
                    nx += ((double)a.Y - b.Y) * ((double)a.Z + b.Z);
                    ny += ((double)a.Z - b.Z) * ((double)a.X + b.X);
                    nz += ((double)a.X - b.X) * ((double)a.Y + b.Y);
                }
            }
            nx = Math.Abs(nx); ny = Math.Abs(ny); nz = Math.Abs(nz);
            if (nx > ny && nx > nz) return 0;
            if (ny > nz) return 1;
            return 2;
        }

        private static void Project(Vec3 p, int dropAxis, out double u, out double v)
        {
            if (dropAxis == 0) { u = p.Y; v = p.Z; }
            else if (dropAxis == 1) { u = p.Z; v = p.X; }
            else { u = p.X; v = p.Y; }
        }

        private bool SameUV(int i, double u, double v)
        {
            return _u[i] == u && _v[i] == v;
        }

        private bool Same(int i, int j)
        {
            return _u[i] == _u[j] && _v[i] == _v[j];
        }

        private double Cross(int a, int b, int c)
        {
            return (_u[b] - _u[a]) * (_v[c] - _v[a]) - (_v[b] - _v[a]) * (_u[c] - _u[a]);
        }

        private double SignedArea(List<int> ring)
        {
            double s = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                int a = ring[i], b = ring[(i + 1) % ring.Count];
                s += _u[a] * _v[b] - _u[b] * _v[a];
            }
            return s * 0.5;
        }

        private double MaxU(List<int> ring)
        {
            double m = double.MinValue;
            foreach (int i in ring) m = Math.Max(m, _u[i]);
            return m;
        }

        #endregion

        #region containment

        // -1 outside, 0 on the boundary, +1 inside.
        private int PointInRing(double pu, double pv, List<int> ring)
        {
            bool inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                double au = _u[ring[i]], av = _v[ring[i]];
                double bu = _u[ring[j]], bv = _v[ring[j]];
                double cross = (bu - au) * (pv - av) - (bv - av) * (pu - au);
                if (cross == 0.0 && pu >= Math.Min(au, bu) && pu <= Math.Max(au, bu)
                    && pv >= Math.Min(av, bv) && pv <= Math.Max(av, bv))
                    return 0;
                if ((av > pv) != (bv > pv) && pu < (bu - au) * (pv - av) / (bv - av) + au)
                    inside = !inside;
            }
            return inside ? 1 : -1;
        }

        // A contour lies inside another when none of its vertices is outside and at least one is
        // strictly inside (or, touching everywhere, its edge midpoints are inside).
        private bool RingInside(List<int> inner, List<int> outer)
        {
            bool strictly = false;
            foreach (int i in inner)
            {
                int r = PointInRing(_u[i], _v[i], outer);
                if (r < 0) return false;
                if (r > 0) strictly = true;
            }
            if (strictly) return true;
            for (int k = 0; k < inner.Count; k++)
            {
                int a = inner[k], b = inner[(k + 1) % inner.Count];
                int r = PointInRing((_u[a] + _u[b]) * 0.5, (_v[a] + _v[b]) * 0.5, outer);
                if (r < 0) return false;
                if (r > 0) strictly = true;
            }
            return strictly;
        }

        #endregion

        #region hole bridging

        // Joins a clockwise hole to a counter-clockwise outline through a bridge from the hole's
        // rightmost vertex M to an outline vertex P that M can see:
        // outline ... P, M, (rest of hole), M, P ... outline.
        private List<int> MergeHole(List<int> shell, List<int> hole)
        {
            int m = 0;
            for (int i = 1; i < hole.Count; i++)
                if (_u[hole[i]] > _u[hole[m]] || (_u[hole[i]] == _u[hole[m]] && _v[hole[i]] < _v[hole[m]])) m = i;
            int mv = hole[m];
            double mu = _u[mv], mvv = _v[mv];

            // Nearest crossing of the ray from M towards +u with the outline.
            double bestU = double.MaxValue;
            int bestEdge = -1;
            int hitVertex = -1;
            for (int i = 0; i < shell.Count; i++)
            {
                int a = shell[i], b = shell[(i + 1) % shell.Count];
                double au = _u[a], av = _v[a], bu = _u[b], bv = _v[b];
                if (av == mvv && au >= mu && au < bestU) { bestU = au; bestEdge = i; hitVertex = i; }
                if (bv == mvv && bu >= mu && bu < bestU) { bestU = bu; bestEdge = i; hitVertex = (i + 1) % shell.Count; }
                if ((av < mvv && bv > mvv) || (av > mvv && bv < mvv))
                {
                    double x = au + (mvv - av) * (bu - au) / (bv - av);
                    if (x >= mu && x < bestU) { bestU = x; bestEdge = i; hitVertex = -1; }
                }
            }

            int p;
            if (bestEdge < 0)
            {
                p = NearestVertex(shell, mu, mvv);
            }
            else if (hitVertex >= 0)
            {
                p = hitVertex;
            }
            else
            {
                int a = bestEdge, b = (bestEdge + 1) % shell.Count;
                p = _u[shell[a]] > _u[shell[b]] ? a : b;
                // A reflex outline vertex inside the triangle M, I, P may block the view of P: then
                // the one with the smallest angle to the ray is visible.
                double iu = bestU, iv = mvv;
                double bestCos = -2, bestDist = double.MaxValue;
                int blocker = -1;
                for (int k = 0; k < shell.Count; k++)
                {
                    int r = shell[k];
                    if (Same(r, shell[p])) continue;
                    int prev = shell[(k - 1 + shell.Count) % shell.Count], next = shell[(k + 1) % shell.Count];
                    if (Cross(prev, r, next) >= 0) continue;
                    if (!InTriangle(_u[r], _v[r], mu, mvv, iu, iv, _u[shell[p]], _v[shell[p]])) continue;
                    double du = _u[r] - mu, dv = _v[r] - mvv;
                    double dist = Math.Sqrt(du * du + dv * dv);
                    if (dist == 0) continue;
                    double cos = du / dist;
                    if (cos > bestCos || (cos == bestCos && dist < bestDist))
                    {
                        bestCos = cos;
                        bestDist = dist;
                        blocker = k;
                    }
                }
                if (blocker >= 0) p = blocker;
            }

            // Where earlier bridges repeat P, take the copy whose interior wedge faces M.
            p = WedgeFacing(shell, p, mu, mvv);

            List<int> merged = new List<int>(shell.Count + hole.Count + 2);
            for (int i = 0; i <= p; i++) merged.Add(shell[i]);
            for (int i = 0; i <= hole.Count; i++) merged.Add(hole[(m + i) % hole.Count]);
            merged.Add(shell[p]);
            for (int i = p + 1; i < shell.Count; i++) merged.Add(shell[i]);
            return merged;
        }

        private int NearestVertex(List<int> shell, double pu, double pv)
        {
            int best = 0;
            double bestD = double.MaxValue;
            for (int i = 0; i < shell.Count; i++)
            {
                double du = _u[shell[i]] - pu, dv = _v[shell[i]] - pv;
                double d = du * du + dv * dv;
                if (d < bestD) { bestD = d; best = i; }
            }
            return best;
        }

        private int WedgeFacing(List<int> shell, int p, double mu, double mv)
        {
            int count = 0;
            for (int k = 0; k < shell.Count; k++) if (Same(shell[k], shell[p])) count++;
            if (count < 2) return p;
            for (int k = 0; k < shell.Count; k++)
            {
                if (!Same(shell[k], shell[p])) continue;
                int prev = shell[(k - 1 + shell.Count) % shell.Count], next = shell[(k + 1) % shell.Count];
                double pu = _u[shell[k]], pv = _v[shell[k]];
                double aOut = Math.Atan2(_v[next] - pv, _u[next] - pu);
                double aIn = Math.Atan2(_v[prev] - pv, _u[prev] - pu);
                double aDir = Math.Atan2(mv - pv, mu - pu);
                double sweep = Wrap(aIn - aOut);
                if (sweep == 0) sweep = 2 * Math.PI;
                double t = Wrap(aDir - aOut);
                if (t > 0 && t < sweep) return k;
            }
            return p;
        }

        private static double Wrap(double a)
        {
            double twoPi = 2 * Math.PI;
            a %= twoPi;
            if (a < 0) a += twoPi;
            return a;
        }

        #endregion

        #region ear clipping

        private static bool InTriangle(double pu, double pv, double au, double av, double bu, double bv, double cu, double cv)
        {
            double d1 = (bu - au) * (pv - av) - (bv - av) * (pu - au);
            double d2 = (cu - bu) * (pv - bv) - (cv - bv) * (pu - bu);
            double d3 = (au - cu) * (pv - cv) - (av - cv) * (pu - cu);
            bool hasNeg = d1 < 0 || d2 < 0 || d3 < 0;
            bool hasPos = d1 > 0 || d2 > 0 || d3 > 0;
            return !(hasNeg && hasPos);
        }

        // Cuts a counter-clockwise ring (possibly with bridge edges) into counter-clockwise
        // triangles.
        private void EarClip(List<int> ring, List<int[]> triangles)
        {
            List<int> r = new List<int>(ring);
            int start = 0;
            while (r.Count > 3)
            {
                int n = r.Count;
                int ear = -1;
                for (int step = 0; step < n && ear < 0; step++)
                {
                    int i = (start + step) % n;
                    int a = r[(i - 1 + n) % n], b = r[i], c = r[(i + 1) % n];
                    if (Cross(a, b, c) <= 0) continue;
                    if (IsEar(r, i, a, b, c)) ear = i;
                }

                if (ear < 0)
                {
                    // No clean ear (rounding or touching contours): first drop a vertex that
                    // adds no area, otherwise cut the most convex vertex so the loop ends.
                    int flat = -1, convex = -1;
                    double best = double.MinValue;
                    for (int i = 0; i < n; i++)
                    {
                        double cr = Cross(r[(i - 1 + n) % n], r[i], r[(i + 1) % n]);
                        if (cr == 0 && flat < 0) flat = i;
                        if (cr > best) { best = cr; convex = i; }
                    }
                    if (flat >= 0)
                    {
                        r.RemoveAt(flat);
                        start = flat % r.Count;
                        continue;
                    }
                    if (best <= 0) return;
                    ear = convex;
                }

                triangles.Add(new[] { r[(ear - 1 + n) % n], r[ear], r[(ear + 1) % n] });
                r.RemoveAt(ear);
                start = Math.Max(0, ear - 1) % r.Count;
            }
            if (r.Count == 3 && Cross(r[0], r[1], r[2]) > 0) triangles.Add(new[] { r[0], r[1], r[2] });
        }

        private bool IsEar(List<int> r, int i, int a, int b, int c)
        {
            int n = r.Count;
            for (int k = 0; k < n; k++)
            {
                if (k == i || k == (i - 1 + n) % n || k == (i + 1) % n) continue;
                int p = r[k];
                if (Same(p, a) || Same(p, b) || Same(p, c)) continue;
                if (InTriangle(_u[p], _v[p], _u[a], _v[a], _u[b], _v[b], _u[c], _v[c])) return false;
            }
            return true;
        }

        #endregion
    }
}
