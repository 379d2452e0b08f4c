/*
 * Gathers geometry and analysis helpers that share no state with one another. The roof helpers
 * work on a closed footprint given as parallel px/py arrays of n vertices, with an implicit edge
 * from the last vertex back to the first. They project points onto that outline, measure the
 * shorter distance around it, weld 3D face vertices onto a shared list, find upward face normals
 * and write faces into the structural roof-face store. The NetTopologySuite helpers pass their
 * search state by ref through small structs. The static classes hold the stair diagnostics text,
 * the pushover acceptance levels and the mapping of frame load directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;
using MIBEZO;
using NetTopologySuite.Geometries;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using Point = NetTopologySuite.Geometries.Point;
using Polygon = NetTopologySuite.Geometries.Polygon;
namespace MIBEZO
{
    public partial class AmsDraw
    {
        // ---- Roof footprint edge snap (align hips onto the drawn outline) ----
        private static bool TryOutlineArcLengthBetween(double[] px, double[] py, int n,
            double ax, double ay, double bx, double by, double tol, out double along)
        {
            // Finds the shorter distance around the footprint between A and B. Both points must
            // lie within tol of some edge, otherwise it returns false. Example: on a 10×10 square
            // (perimeter 40), A at ring position 5 and B at 35 give 30 forward and 10 backward, so
            // along = 10.
            along = 0;
            int ea; double ta, da;
            if (!TryProjectOntoFootprint(px, py, n, ax, ay, tol, out ea, out ta, out da)) return false;
            int eb; double tb, db;
            if (!TryProjectOntoFootprint(px, py, n, bx, by, tol, out eb, out tb, out db)) return false;

            // Edge i runs from vertex i to vertex (i+1) % n, so the last edge closes the ring.
            double[] edgeLen = new double[n];
            double per = 0;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                double dx = px[j] - px[i], dy = py[j] - py[i];
                edgeLen[i] = Math.Sqrt(dx * dx + dy * dy);
                per += edgeLen[i];
            }
            // A footprint whose vertices all coincide has no usable perimeter.
            if (per < 1e-9) return false;

            double da0 = ParamAlongRing(edgeLen, ea, ta);
            double db0 = ParamAlongRing(edgeLen, eb, tb);
            // Ring positions lie in [0, per], so the two ways around the ring add up to the
            // perimeter.
            double dFwd = Math.Abs(db0 - da0);
            double dBack = per - dFwd;
            along = Math.Min(dFwd, dBack);
            return true;
        }

        /// <summary>
        /// Converts (edge, t) into a distance from vertex 0 along the ring: the lengths of all
        /// earlier edges plus t times the length of this edge. Example: edges 3, 4, 5 with edge 2
        /// and t = 0.5 give 7 + 2.5 = 9.5.
        /// </summary>
        private static double ParamAlongRing(double[] edgeLen, int edge, double t)
        {
            double s = 0;
            for (int i = 0; i < edge; i++) s += edgeLen[i];
            // Clamped so that an out-of-range t still maps to a point on the given edge.
            if (t < 0) t = 0; else if (t > 1) t = 1;
            return s + t * edgeLen[edge];
        }

        /// <summary>
        /// Picks the edge nearest to (x, y) among edges within tol. It returns that edge, the
        /// clamped parameter t along it and dist, which is a squared distance. It returns false
        /// when no edge is within tol.
        /// </summary>
        private static bool TryProjectOntoFootprint(double[] px, double[] py, int n, double x, double y, double tol,
            out int edge, out double t, out double dist)
        {
            edge = 0; t = 0; dist = double.MaxValue;
            // Comparisons are done on squared distances, so the tolerance is squared once here.
            double tol2 = tol * tol;
            bool found = false;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                double t2;
                double d2 = DistPointSeg2(x, y, px[i], py[i], px[j], py[j], out t2);
                if (d2 > tol2) continue;
                // Using <= means that when two edges are equally near, such as at a shared vertex,
                // the later edge in the loop wins.
                if (d2 <= dist)
                {
                    dist = d2; edge = i; t = t2; found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Returns true as soon as any edge of the footprint, including the closing edge, lies
        /// within tol of the point.
        /// </summary>
        private static bool PointNearFootprintEdge(double[] px, double[] py, int n, double x, double y, double tol)
        {
            if (px == null || py == null || n < 2) return false;
            double tol2 = tol * tol;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                if (DistPointSeg2(x, y, px[i], py[i], px[j], py[j]) <= tol2) return true;
            }
            return false;
        }

        private static double DistPointSeg2(double x, double y, double ax, double ay, double bx, double by)
        {
            double t;
            return DistPointSeg2(x, y, ax, ay, bx, by, out t);
        }

        /// <summary>
        /// Squared distance from (x, y) to segment AB. u is the parameter of the closest point,
        /// clamped to [0, 1], so the endpoints bound the result.
        /// </summary>
        private static double DistPointSeg2(double x, double y, double ax, double ay, double bx, double by, out double u)
        {
            double dx = bx - ax, dy = by - ay;
            double len2 = dx * dx + dy * dy;
            // A segment shorter than about 1e-10 is treated as the single point A, which avoids
            // dividing by len2.
            if (len2 < 1e-20) { u = 0; double ex = x - ax, ey = y - ay; return ex * ex + ey * ey; }
            u = ((x - ax) * dx + (y - ay) * dy) / len2;
            if (u < 0) u = 0; else if (u > 1) u = 1;
            double px = ax + u * dx - x, py = ay + u * dy - y;
            return px * px + py * py;
        }

        /// <summary>
        /// Shoelace area using X and Y only, so a sloped face gives its plan area. A unit square
        /// gives 1, whatever its Z values or its winding direction.
        /// </summary>
        private static double FaceAreaXyAbs(List<RoofFootprintSolver.Vec3> pts)
        {
            if (pts == null || pts.Count < 3) return 0;
            double a = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                int j = (i + 1) % pts.Count;
                a += pts[i].X * pts[j].Y - pts[j].X * pts[i].Y;
            }
            return Math.Abs(0.5 * a);
        }

        // ---- Roof planar faces → StructuralSurfaceRoofFaces store ----
        private static int WeldVertex(List<RoofFootprintSolver.Vec3> verts,
            Dictionary<long, int> map, RoofFootprintSolver.Vec3 p)
        {
            // 1 cm grid cell in XY. Merge endpoints that share the same cell (and close Z).
            long kx = (long)Math.Round(p.X * 100.0);
            // Coordinates are rounded to whole centimetres, so 1.004 and 1.0049 both give 100.
            long ky = (long)Math.Round(p.Y * 100.0);
            // Mixes the two cell indices into one hash key. Different cells can share a key, so a
            // key hit is checked against the real coordinates below.
            long key = kx * 73856093L ^ ky * 19349663L;
            int id;
            if (map.TryGetValue(key, out id))
            {
                // Resolve collisions: scan verts for an actual geometric match
                for (int c = 0; c < verts.Count; c++)
                {
                    // The first pass tests the index stored for this key. Later passes scan every
                    // vertex and skip the one already tested.
                    int i = c == 0 ? id : c; // prefer mapped id first, then full scan
                    if (c > 0 && i == id) continue;
                    RoofFootprintSolver.Vec3 ev = verts[i];
                    // Vertices merge when X and Y are each within 1.5 cm and Z is within 3 cm.
                    // Example: an existing (1.000, 2.000, 3.000) and p = (1.004, 2.003, 3.010)
                    // merge, and because Z differs by more than 2 mm the stored Z becomes 3.005.
                    if (Math.Abs(ev.X - p.X) >= 0.015 || Math.Abs(ev.Y - p.Y) >= 0.015) continue;
                    if (Math.Abs(ev.Z - p.Z) > 0.030) continue;
                    if (Math.Abs(ev.Z - p.Z) > 0.002) verts[i] = new RoofFootprintSolver.Vec3(ev.X, ev.Y, 0.5 * (ev.Z + p.Z));
                    // Points the key at the matched vertex, so the next lookup in this cell tests
                    // it first.
                    map[key] = i;
                    return i;
                }
            }
            else
            {
                // Even without a key hit, every vertex is scanned. This lets points that straddle
                // a cell boundary still merge, for example X = 1.004 (cell 100) and X = 1.006
                // (cell 101).
                for (int i = 0; i < verts.Count; i++)
                {
                    RoofFootprintSolver.Vec3 ev = verts[i];
                    if (Math.Abs(ev.X - p.X) >= 0.015 || Math.Abs(ev.Y - p.Y) >= 0.015) continue;
                    if (Math.Abs(ev.Z - p.Z) > 0.030) continue;
                    if (Math.Abs(ev.Z - p.Z) > 0.002) verts[i] = new RoofFootprintSolver.Vec3(ev.X, ev.Y, 0.5 * (ev.Z + p.Z));
                    map[key] = i;
                    return i;
                }
            }
            // No match was found, so p becomes a new vertex and its index is returned.
            id = verts.Count;
            verts.Add(p);
            map[key] = id;
            return id;
        }

        /// <summary>
        /// Builds an undirected edge key: the smaller index goes in the high 32 bits and the larger
        /// in the low 32 bits. EdgeKey(5, 2) and EdgeKey(2, 5) both equal (2 &lt;&lt; 32) | 5.
        /// </summary>
        private static long EdgeKey(int a, int b)
        {
            if (a > b) { int t = a; a = b; b = t; }
            return ((long)a << 32) | (uint)b;
        }

        /// <summary>
        /// Reverses EdgeKey for non-negative indices and gives back the smaller index in a.
        /// </summary>
        private static void DecodeEdgeKey(long key, out int a, out int b)
        {
            a = (int)(key >> 32);
            b = (int)(key & 0xFFFFFFFFL);
        }

        /// <summary>
        /// Returns the first non-degenerate cross product of a fan from pts[0], normalised to unit
        /// length. It returns false only when every such triangle has near-zero area, for example
        /// when all the points are collinear.
        /// </summary>
        private static bool TryUnitNormal(List<RoofFootprintSolver.Vec3> pts, out double nx, out double ny, out double nz)
        {
            nx = ny = nz = 0;
            if (pts == null || pts.Count < 3) return false;
            var a = pts[0];
            for (int i = 1; i + 1 < pts.Count; i++)
            {
                var b = pts[i];
                double ax = b.X - a.X, ay = b.Y - a.Y, az = b.Z - a.Z;
                for (int k = i + 1; k < pts.Count; k++)
                {
                    var c = pts[k];
                    double bx = c.X - a.X, by = c.Y - a.Y, bz = c.Z - a.Z;
                    nx = ay * bz - az * by;
                    ny = az * bx - ax * bz;
                    nz = ax * by - ay * bx;
                    double m = Math.Sqrt(nx * nx + ny * ny + nz * nz);
                    if (m < 1e-12) continue;
                    nx /= m;
                    ny /= m;
                    nz /= m;
                    // Flipped so that nz >= 0, which makes the normal point upward whatever the
                    // winding order of the points.
                    if (nz < 0) { nx = -nx; ny = -ny; nz = -nz; }
                    return true;
                }
            }
            return false;
        }

        // ---- Roof face insert: vertices into the structural store ----
        private static void EmitRoofFace(int faceIndex, int roofIndex, List<RoofFootprintSolver.Vec3> pts,
            int cr, int cg, int cb, int faceKind)
        {
            // Gets or creates the store record for faceIndex and then overwrites all of its
            // fields.
            StructuralSurfaceRoofFace rf = SurfaceRoofStoreAccess.Ensure(faceIndex);
            // Stores at most 47 points; any extra points in pts are dropped.
            int ptCount = Math.Min(pts.Count, 47);
            rf.InRoof = roofIndex;
            rf.PointNumbers = ptCount;
            rf.Visible = 0;
            rf.Selected = 0;
            rf.ColorR = cr;
            rf.ColorG = cg;
            rf.ColorB = cb;
            rf.Transparency = 0;
            rf.Type = faceKind;
            rf.Texture = 0;
            rf.Order = faceIndex;
            for (int k = 0; k < ptCount; k++)
            {
                // The point arrays are filled from index 1, so slot 0 is never written here.
                int idx = k + 1;
                rf.XReal[idx] = pts[k].X;
                rf.YReal[idx] = pts[k].Y;
                rf.ZReal[idx] = pts[k].Z;
            }
        }


        #region ----------------------------Blocks--------------------------------
        public static int rounding = 12;
        #endregion
        #region ----------------------------Blocks-Intersect-------------------------------
        public static int FromColumnBeamIntersection = 0;
        public static int FromShellBeamIntersection = 0;
        public static double ShellCreateJointSnap = 0.01;
        #endregion
        private sealed class StairSupportHit
        {
            public int Frame;
            public double Dis1, Dis2, Contact;
            public double AxisDist;
            public double Angle;
            public double Ax1, Ay1, Ax2, Ay2;
        }
        private static int _gdiArchWallRoofClipStamp = int.MinValue;

        /// Keeps a copy of the longest LineString in x that is longer than tol (recurses into collections).
        private static void CollectLongestLine(NetTopologySuite.Geometries.Geometry x, ref AmsDraw.LongestLineSearch a)
        {
            LineString ls = x as LineString;
            if (ls != null && ls.Length > a.bestLen && ls.Length > a.tol)
            {
                // Copies each coordinate, so the kept line shares no coordinate objects with x.
                a.best = a.gf.CreateLineString(ls.Coordinates.Select(c => new Coordinate(c)).ToArray());
                a.bestLen = ls.Length;
            }
            else if (x is MultiLineString || x is NetTopologySuite.Geometries.GeometryCollection)
            {
                for (int i = 0; i < x.NumGeometries; i++) CollectLongestLine(x.GetGeometryN(i), ref a);
            }
        }

        /// Dedup vertices within snap distance, store copies, skip points outside the shell beyond snap.
        private static void AddVertexCandidate(double x, double y, ref AmsDraw.VertexCatalog a)
        {
            // Adds (x, y) to the catalog only if it is finite, is farther than snap from every
            // point already stored, and lies inside the shell or within snap of it.
            if (!Finite(x, y)) return;
            Coordinate c = new Coordinate(x, y);
            // A linear scan, so the cost of each call grows with the size of the catalog.
            for (int i = 0; i < a.cat.Count; i++) if (a.cat[i].Distance(c) <= a.snap) return;
            try
            {
                Point pp = a.gf.CreatePoint(c);
                if (a.shell.Distance(pp) > a.snap && !a.shell.Covers(pp)) return;
            }
            catch { return; }
            a.cat.Add(c);
        }
        [StructLayout(LayoutKind.Auto)]
        private struct LongestLineSearch
        {
            public double bestLen;
            public double tol;
            public LineString best;
            public GeometryFactory gf;
        }
        [StructLayout(LayoutKind.Auto)]
        private struct VertexCatalog
        {
            public List<Coordinate> cat;
            public double snap;
            public GeometryFactory gf;
            public Polygon shell;
        }

        /// <summary>
        /// One directed half of an edge. Twin is the index of the opposite half, and Used is a flag
        /// that callers can set while walking the edges.
        /// </summary>
        private sealed class GenHalf { public int From, To, Twin; public bool Used; }

        private sealed class HalfEdgeBuilder
        {
            public double tol;
            public Dictionary<string, int> keyToId;
            public List<Coordinate> idToCoord;
            public HashSet<long> edgeSeen;
            public List<GenHalf> half;
            public Comparison<int> angleComparison;

            /// <summary>
            /// Maps a point to a vertex id. Points that quantise to the same grid indices (rounded
            /// X/tol and Y/tol) share an id. A new id equals the number of coordinates stored so
            /// far, so ids start at 0 and increase with no gaps.
            /// </summary>
            internal int VertexId(Coordinate p)
            {
                Coordinate c = AmsDraw.Quantize(p, tol);
                string k = Math.Round(c.X / tol).ToString() + ":" + Math.Round(c.Y / tol).ToString();
                int id;
                if (keyToId.TryGetValue(k, out id)) return id;
                id = idToCoord.Count;
                keyToId[k] = id;
                idToCoord.Add(c);
                return id;
            }
            internal void AddEdge(int u, int v)
            {
                if (u == v) return;
                // Encodes the undirected pair with the smaller id in the high bits, so u→v and v→u
                // are added only once.
                long ek = ((long)Math.Min(u, v) << 32) ^ (uint)Math.Max(u, v);
                if (!edgeSeen.Add(ek)) return;
                int h1 = half.Count;
                // The two halves of an edge always sit at adjacent indices h1 and h1 + 1, each
                // naming the other as its twin.
                half.Add(new GenHalf { From = u, To = v, Twin = h1 + 1 });
                half.Add(new GenHalf { From = v, To = u, Twin = h1 });
            }
            /// <summary>
            /// Orders half-edges by the direction angle from their From vertex to their To vertex.
            /// </summary>
            internal int CompareByAngle(int ha, int hb)
            {
                double aa = AmsDraw.AngleOf(idToCoord[half[ha].From], idToCoord[half[ha].To]);
                double ab = AmsDraw.AngleOf(idToCoord[half[hb].From], idToCoord[half[hb].To]);
                return aa.CompareTo(ab);
            }
        }
    }

    /// <summary>
    /// Stair analysis diagnostics with a localized summary text.
    /// </summary>
    public static class StairAnalysisDiagnostics
    {
        /// <summary>
        /// Process-wide counters. Callers are expected to Reset them, fill them in for one stair
        /// and then call BuildSummary.
        /// </summary>
        public static int StairIndex;
        public static int JointCount;
        public static int ElementCount;
        public static int FixedZCount;
        public static int FixedXYCount;
        public static int ForcedEndSupports;
        public static int ForcedHorizontalEnds;
        public static double PlanLength;
        public static double DevelopedLength;
        public static bool HasWarning;
        public static string LastSummary = "";

        public static void Reset()
        {
            StairIndex = 0;
            JointCount = 0;
            ElementCount = 0;
            FixedZCount = 0;
            FixedXYCount = 0;
            ForcedEndSupports = 0;
            ForcedHorizontalEnds = 0;
            PlanLength = 0;
            DevelopedLength = 0;
            HasWarning = false;
            LastSummary = "";
        }

        /// <summary>
        /// Writes the summary text in Arabic when the language is 1, in Russian when it is 2, and
        /// in English otherwise. The three branches produce the same lines and the same conditional
        /// warnings.
        /// </summary>
        public static void BuildSummary()
        {
            StringBuilder sb = new StringBuilder();
            if (Myglobals.TheLanguage == 1)
            {
                sb.AppendLine("ملخص تحليل الدرج #" + StairIndex.ToString());
                sb.AppendLine("عقد: " + JointCount.ToString() + " | عناصر: " + ElementCount.ToString());
                sb.AppendLine("طول المسقط: " + PlanLength.ToString("0.###") + " م");
                sb.AppendLine("الطول المطوَّر: " + DevelopedLength.ToString("0.###") + " م");
                sb.AppendLine("تثبيت رأسي (Z): " + FixedZCount.ToString() + " عقدة");
                sb.AppendLine("تثبيت أفقي (X/Y): " + FixedXYCount.ToString() + " عقدة");
                if (ForcedEndSupports > 0)
                    sb.AppendLine("تنبيه: تم تثبيت طرفي الدرج رأسياً لعدم كفاية الدعوم المكتشفة.");
                if (ForcedHorizontalEnds > 0)
                    sb.AppendLine("تنبيه: أُضيف تثبيت أفقي عند الأطراف لمنع آلية أفقية.");
                // The note appears when the developed length exceeds the plan length by more than
                // 5%. Example: a plan length of 4 m and a developed length of 4.3 m exceed 4.2 m,
                // so the note is added.
                if (PlanLength > 1e-9 && DevelopedLength > PlanLength * 1.05)
                    sb.AppendLine("ملاحظة: Gravity Projection = محطات على المسقط؛ Gravity = على الميل؛ الوزن الذاتي على الميل.");
            }
            else if (Myglobals.TheLanguage == 2)
            {
                sb.AppendLine("Сводка анализа лестницы #" + StairIndex.ToString());
                sb.AppendLine("Узлы: " + JointCount.ToString() + " | Элементы: " + ElementCount.ToString());
                sb.AppendLine("Длина в плане: " + PlanLength.ToString("0.###") + " м");
                sb.AppendLine("Развёрнутая длина: " + DevelopedLength.ToString("0.###") + " м");
                sb.AppendLine("Закрепления Z: " + FixedZCount.ToString());
                sb.AppendLine("Закрепления X/Y: " + FixedXYCount.ToString());
                if (ForcedEndSupports > 0)
                    sb.AppendLine("Внимание: концы лестницы закреплены по Z из-за недостатка опор.");
                if (ForcedHorizontalEnds > 0)
                    sb.AppendLine("Внимание: добавлены горизонтальные связи на концах.");
                if (PlanLength > 1e-9 && DevelopedLength > PlanLength * 1.05)
                    sb.AppendLine("Gravity Projection — станции в плане; Gravity — по уклону; собственный вес — по уклону.");
            }
            else
            {
                sb.AppendLine("Stair analysis summary #" + StairIndex.ToString());
                sb.AppendLine("Joints: " + JointCount.ToString() + " | Elements: " + ElementCount.ToString());
                sb.AppendLine("Plan length: " + PlanLength.ToString("0.###") + " m");
                sb.AppendLine("Developed length: " + DevelopedLength.ToString("0.###") + " m");
                sb.AppendLine("Vertical (Z) restraints: " + FixedZCount.ToString());
                sb.AppendLine("Horizontal (X/Y) restraints: " + FixedXYCount.ToString());
                if (ForcedEndSupports > 0)
                    sb.AppendLine("Warning: stair ends were vertically fixed because too few supports were detected.");
                if (ForcedHorizontalEnds > 0)
                    sb.AppendLine("Warning: horizontal end restraints were added to prevent an in-plane mechanism.");
                if (PlanLength > 1e-9 && DevelopedLength > PlanLength * 1.05)
                    sb.AppendLine("Note: Gravity Projection = plan stations; Gravity = developed stations; self-weight uses slope.");
            }
            // HasWarning is set only here, so it reflects the counters as they were when the
            // summary was last built.
            HasWarning = ForcedEndSupports > 0 || ForcedHorizontalEnds > 0;
            LastSummary = sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Uses the same 5% test as the note in BuildSummary.
        /// </summary>
        public static bool DevelopedDiffersFromPlan
        {
            get { return PlanLength > 1e-9 && DevelopedLength > PlanLength * 1.05; }
        }
    }

    /// <summary>
    /// ASCE pushover acceptance criteria helpers.
    /// </summary>
    public static class PushOverAsce41
    {
        /// <summary>
        /// Performance levels in ascending order. The classifiers below return one of these values.
        /// </summary>
        public const int Elastic = 0;
        public const int IO = 1;
        public const int LS = 2;
        public const int CP = 3;
        public const int Collapse = 4;

        public static string LevelName(int level, int language)
        {
            if (language == 1)
            {
                switch (level) { case 1: return "IO"; case 2: return "LS"; case 3: return "CP"; case 4: return "انهيار"; default: return "مرن"; }
            }
            if (language == 2)
            {
                switch (level) { case 1: return "IO"; case 2: return "LS"; case 3: return "CP"; case 4: return "Обрушение"; default: return "Упругий"; }
            }
            switch (level) { case 1: return "IO"; case 2: return "LS"; case 3: return "CP"; case 4: return "Collapse"; default: return "Elastic"; }
        }

        /// <summary>
        /// Maps levels 0 to 4 to the letters A to E. Any other value gives A.
        /// </summary>
        public static string LevelLetter(int level)
        {
            switch (level) { case 1: return "B"; case 2: return "C"; case 3: return "D"; case 4: return "E"; default: return "A"; }
        }

        /// <summary>
        /// Any value outside 1 to 4 falls back to the grey used for Elastic.
        /// </summary>
        public static Color LevelColor(int level)
        {
            switch (level)
            {
                case 1: return Color.FromArgb(0, 200, 0);
                case 2: return Color.FromArgb(0, 200, 255);
                case 3: return Color.FromArgb(255, 0, 200);
                case 4: return Color.FromArgb(255, 40, 40);
                default: return Color.FromArgb(160, 160, 160);
            }
        }

        /// <summary>
        /// Estimated plastic rotation capacity θ_u = ½·|φ_u|, clamped to
        ///   beams:   [0.005, 0.060] rad
        ///   columns: [0.004, 0.040] rad
        /// </summary>
        public static double PlasticRotationCapacity(double phiU, bool isColumn)
        {
            // A phiU of zero still gives a tiny positive value, which the floor then lifts.
            // Example: phiU = 0.03 gives 0.015 for either beams or columns, and phiU = 0 gives
            // 0.005 for a beam.
            double th = 0.5 * Math.Max(Math.Abs(phiU), 1e-9);
            double floor = isColumn ? 0.004 : 0.005;
            double maxAllowed = isColumn ? 0.040 : 0.060;
            if (th < floor) th = floor;
            if (th > maxAllowed) th = maxAllowed;
            return th;
        }

        public static int ClassifyRotation(double theta, double thetaU, bool failed)
        {
            return ClassifyRotation(theta, thetaU, failed, false, 0);
        }

        public static int ClassifyRotation(double theta, double thetaU, bool failed, bool isColumn, double axialRatio)
        {
            // Columns default to the axial-ratio table (autoTable 1) and beams to the fixed table.
            return ClassifyRotation(theta, thetaU, failed, isColumn, axialRatio, isColumn ? 1 : 0);
        }

        /// <summary>
        /// Acceptance classification by theta / thetaU. Beams use the standard 20/45/70% table.
        /// Columns use autoTable 0 (same 20/45/70% as beams) or any other value
        /// (axial-ratio lookup, see <see cref="GetAcceptanceFractions(bool, double, int, out double, out double, out double)"/>).
        /// </summary>
        public static int ClassifyRotation(double theta, double thetaU, bool failed, bool isColumn, double axialRatio, int autoTable)
        {
            if (failed) return PushOverAsce41.Collapse;
            // With no usable capacity, any positive rotation counts as IO.
            if (thetaU < 1e-12) return theta > 1e-12 ? PushOverAsce41.IO : PushOverAsce41.Elastic;
            double f = theta / thetaU;
            double ioFrac, lsFrac, cpFrac;
            GetAcceptanceFractions(isColumn, axialRatio, autoTable, out ioFrac, out lsFrac, out cpFrac);
            // The level is raised one step each time a fraction boundary is reached. Example: a
            // beam with thetaU = 0.02 and theta = 0.01 has f = 0.5, which is at least 0.45, so it
            // is classed as CP.
            if (f >= cpFrac) return PushOverAsce41.Collapse;
            if (f >= lsFrac) return PushOverAsce41.CP;
            if (f >= ioFrac) return PushOverAsce41.LS;
            if (f > 1e-9 || theta > 1e-9) return PushOverAsce41.IO;
            return PushOverAsce41.Elastic;
        }

        /// <summary>
        /// ETABS-style classification against property rotation limits.
        /// failedBeyondE, or |theta| at or beyond E (CP when E is unset), gives Collapse.
        /// </summary>
        public static int ClassifyRotationFromProperty(double theta, bool failedBeyondE, double ioRad, double lsRad, double cpRad, double eRad)
        {
            // With ioRad 0.005, lsRad 0.01, cpRad 0.02 and eRad 0, a rotation of 0.015 gives LS. A
            // rotation of 0.02 gives Collapse, because an unset E makes CP the cap.
            if (failedBeyondE) return PushOverAsce41.Collapse;
            double t = Math.Abs(theta);
            // Each limit is floored at 1e-12, so a limit of zero or a negative limit is reached by
            // any rotation.
            double cap = eRad > 1e-12 ? eRad : Math.Max(cpRad, 1e-12);
            if (t >= cap) return PushOverAsce41.Collapse;
            if (t >= Math.Max(cpRad, 1e-12)) return PushOverAsce41.CP;
            if (t >= Math.Max(lsRad, 1e-12)) return PushOverAsce41.LS;
            // Any rotation above 1e-9 counts as IO even when it is below ioRad.
            if (t >= Math.Max(ioRad, 1e-12) || t > 1e-9) return PushOverAsce41.IO;
            return PushOverAsce41.Elastic;
        }

        /// <summary>
        /// Acceptance fractions:
        ///   Beams (and low-axial columns): IO/LS=20 %, LS/CP=45 %, CP/Coll=70 %.
        ///   Columns by axial ratio:
        ///     N/(A·f'c) ≥ 40 % : IO/LS=10 %, LS/CP=30 %, CP/Coll=55 %.
        ///     N/(A·f'c) 20-40 %: IO/LS=15 %, LS/CP=40 %, CP/Coll=65 %.
        ///     N/(A·f'c) &lt; 20 % : same as beams.
        /// </summary>
        public static void GetAcceptanceFractions(bool isColumn, double axialRatio,
            out double ioToLs, out double lsToCp, out double cpToCollapse)
        {
            GetAcceptanceFractions(isColumn, axialRatio, isColumn ? 1 : 0, out ioToLs, out lsToCp, out cpToCollapse);
        }

        /// <summary>
        /// Acceptance fractions with an explicit column AutoTable. autoTable 0 = same as
        /// beams (20/45/70 %). Any other value = axial-ratio lookup.
        /// </summary>
        public static void GetAcceptanceFractions(bool isColumn, double axialRatio, int autoTable,
            out double ioToLs, out double lsToCp, out double cpToCollapse)
        {
            if (!isColumn || autoTable == 0)
            {
                ioToLs = 0.20; lsToCp = 0.45; cpToCollapse = 0.70;
                return;
            }
            // The axial ratio is clamped to [0, 1]. Example: 0.3 falls in the 20 to 40% band and
            // gives 0.15 / 0.40 / 0.65.
            double a = axialRatio;
            if (a < 0) a = 0; else if (a > 1) a = 1;
            if (a >= 0.40) { ioToLs = 0.10; lsToCp = 0.30; cpToCollapse = 0.55; return; }
            if (a >= 0.20) { ioToLs = 0.15; lsToCp = 0.40; cpToCollapse = 0.65; return; }
            ioToLs = 0.20; lsToCp = 0.45; cpToCollapse = 0.70;
        }

        /// <summary>
        /// Returns true if the (M22, M33) pair is on/beyond the elliptical yield surface.
        /// mp22, mp33 are the section's plastic-moment limits; a limit near zero
        /// contributes nothing to the check.
        /// </summary>
        public static bool EllipticalYield(double m22, double mp22, double m33, double mp33)
        {
            double r2 = Math.Abs(mp22) < 1e-12 ? 0 : Math.Abs(m22 / mp22);
            double r3 = Math.Abs(mp33) < 1e-12 ? 0 : Math.Abs(m33 / mp33);
            // A small tolerance counts points just inside the ellipse as yielded. Example: ratios
            // 0.6 and 0.8 give 0.36 + 0.64 = 1, which returns true.
            return (r2 * r2 + r3 * r3) >= (1.0 - 1e-9);
        }

        /// <summary>
        /// ASCE 41 target displacement:
        ///   δt = C0 · C1 · C2 · Sa · g · Te² / (4π²)
        /// where Sa is in g units, Te in seconds, output in mm. SaInG is Sa in g (NOT m/s²).
        /// </summary>
        public static double TargetDisplacementMm(double TeSec, double SaInG, double C0, double C1, double C2)
        {
            if (TeSec <= 0 || SaInG <= 0) return 0;
            // Computed in metres using g = 9.80665 and then converted to mm. Example: Te = 1 s, Sa
            // = 0.4 g, C0 = 1.3 and C1 = C2 = 1 give about 0.1292 m, or 129.2 mm.
            double dtM = C0 * C1 * C2 * SaInG * 9.80665 * TeSec * TeSec / (4.0 * Math.PI * Math.PI);
            return dtM * 1000.0;
        }

        /// <summary>Default displacement coefficients: C0 = 1.3, C2 = 1.0, C1 = 1.5 below 0.5 s, else 1.0.</summary>
        public static void DefaultCoefficients(double TeSec, out double C0, out double C1, out double C2)
        {
            C0 = 1.3;
            C2 = 1.0;
            C1 = (TeSec < 0.5) ? 1.5 : 1.0;
        }

        /// <summary>
        /// Linear interpolation of a (DispMM, ForceY) capacity curve at the target displacement.
        /// Returns false if the curve is empty.
        /// </summary>
        public static bool TryInterpolateCapacity(
            double[] dispMm, double[] force, int n, double targetMm,
            out double forceAtTarget, out double dispUsed)
        {
            forceAtTarget = 0;
            dispUsed = targetMm;
            if (dispMm == null || force == null || n < 1) return false;
            // n is limited to the shorter of the two arrays, so a count larger than the arrays is
            // safe. The displacements are assumed to be in ascending order.
            n = Math.Min(n, Math.Min(dispMm.Length, force.Length));
            if (n < 1) return false;
            // Clamp to the first and last points of the curve
            if (targetMm <= dispMm[0]) { forceAtTarget = force[0]; dispUsed = dispMm[0]; return true; }
            for (int i = 1; i < n; i++)
            {
                double x0 = dispMm[i - 1];
                double x1 = dispMm[i];
                // The final segment also handles targets beyond the curve, where t is clamped to 1
                // and the result is the last point with no extrapolation.
                if (targetMm <= x1 || i == n - 1)
                {
                    // A vertical step in the curve returns the force at its upper end instead of
                    // dividing by zero.
                    if (Math.Abs(x1 - x0) < 1e-12) { forceAtTarget = force[i]; dispUsed = x1; return true; }
                    double t = (targetMm - x0) / (x1 - x0);
                    if (t < 0) t = 0; if (t > 1) t = 1;
                    forceAtTarget = force[i - 1] + t * (force[i] - force[i - 1]);
                    dispUsed = x0 + t * (x1 - x0);
                    return true;
                }
            }
            forceAtTarget = force[n - 1];
            dispUsed = dispMm[n - 1];
            return true;
        }
    }



    // ---- Distributed frame load directions (ambient dialog + stored frames) ----
    public static class FrameLoadDirections
    {
        // 9-direction list. IDs 0-5 are the plain local/global directions;
        // IDs 6-8 are the projected variants.
        public const int Local1   = 0;
        public const int Local2   = 1;
        public const int Local3   = 2;
        public const int GlobalX  = 3;
        public const int GlobalY  = 4;
        public const int Gravity  = 5;
        public const int GlobalXProj = 6;
        public const int GlobalYProj = 7;
        public const int GravityProj = 8;

        /// <summary>
        /// Returns a new array on each call, indexed by direction ID, so a caller can change it
        /// without affecting other callers.
        /// </summary>
        public static string[] AllNames()
        {
            return new string[]
            {
                "Local-1", "Local-2", "Local-3",
                "Global-X", "Global-Y", "Gravity",
                "Global-X Proj", "Global-Y Proj", "Gravity Proj"
            };
        }

        public static string Name(int direction)
        {
            string[] names = AllNames();
            // An out-of-range ID falls back to "Local-1".
            if (direction < 0 || direction >= names.Length) return names[0];
            return names[direction];
        }

        public static int Index(string value)
        {
            // Also accepts hyphenated spellings of the projected directions, and "Global-Z-Proj"
            // as another name for Gravity Proj.
            if (value == "Global-X-Proj") return GlobalXProj;
            if (value == "Global-Y-Proj") return GlobalYProj;
            if (value == "Global-Z-Proj" || value == "Gravity-Proj") return GravityProj;
            string[] names = AllNames();
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] == value) return i;
            }

            // Any unrecognised name, including null, maps to Local-1.
            return Local1;
        }

        /// <summary>True for IDs 6-8 (Global-X/Y/Z Projected). The stored uniform load is
        /// scaled by sin(θ_b), where θ_b is the angle between the element axis and the bound
        /// global direction.</summary>
        public static bool IsProjected(int direction)
        {
            return direction == GlobalXProj || direction == GlobalYProj || direction == GravityProj;
        }

        /// <summary>
        /// Reads the frame's two end joints to get its axis vector and then applies
        /// DistributedScale. Plain directions skip the joint lookup and return 1.
        /// </summary>
        public static double DistributedDisplayScale(int frameIndex, int direction)
        {
            if (!IsProjected(direction)) return 1.0;
            int j1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(frameIndex);
            int j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frameIndex);
            double cx = StructuralModelAnalysisBridge.GetX(j2) - StructuralModelAnalysisBridge.GetX(j1);
            double cy = StructuralModelAnalysisBridge.GetY(j2) - StructuralModelAnalysisBridge.GetY(j1);
            double cz = StructuralModelAnalysisBridge.GetZ(j2) - StructuralModelAnalysisBridge.GetZ(j1);
            return DistributedScale(direction, cx, cy, cz);
        }

        /// <summary>Maps a stored direction to the plain direction used for analysis.
        /// The three Projected variants (6, 7, 8) collapse to Global-X / Global-Y / Gravity;
        /// every other direction (0-5) is returned unchanged.
        /// </summary>
        public static int ToAnalysisDirection(int direction)
        {
            if (direction == GlobalXProj) return GlobalX;
            if (direction == GlobalYProj) return GlobalY;
            if (direction == GravityProj) return Gravity;
            return direction;
        }

        /// <summary>Maps the stored load direction (0-8) to the 1-based CSI API direction.
        /// Projected gravity maps to 11.</summary>
        public static int ToCsiApiDirection(int direction)
        {
            if (direction == GravityProj) return 11;
            // The projected horizontal directions 6 and 7 map to 7 and 8. Only projected gravity
            // is given the separate code 11.
            return direction + 1;                   // 0..7 -> 1..8
        }

        /// <summary>
        /// Returns sin of the angle between the element axis (cx, cy, cz) and the bound direction,
        /// computed as the square root of 1 − cos². Example: axis (3, 0, 4) with Gravity Proj gives
        /// cos² = 16/25, so the result is sqrt(9/25) = 0.6.
        /// </summary>
        public static double DistributedScale(int direction, double cx, double cy, double cz)
        {
            if (!IsProjected(direction)) return 1.0;
            double len2 = cx * cx + cy * cy + cz * cz;
            // A zero-length element gets a factor of 0, so its projected load disappears.
            if (len2 < 1e-20) return 0.0;
            double proj2;
            if (direction == GlobalXProj) proj2 = (cx * cx) / len2;
            else if (direction == GlobalYProj) proj2 = (cy * cy) / len2;
            else proj2 = (cz * cz) / len2;
            double perp2 = 1.0 - proj2;
            // Rounding can push perp2 slightly outside [0, 1], so it is clamped before the square
            // root.
            if (perp2 <= 0.0) return 0.0;
            if (perp2 >= 1.0) return 1.0;
            return Math.Sqrt(perp2);
        }

        /// <summary>
        /// Scales the distributed load values by the projection factor and returns the
        /// plain direction used for analysis.
        /// </summary>
        public static void ApplyDistributedProjection(
            int storedDirection, double cx, double cy, double cz,
            ref double uniform, ref double v1, ref double v2, ref double v3, ref double v4,
            out int analysisDirection)
        {
            // Scales the uniform value and all four values v1 to v4 by the same factor, then maps
            // the stored direction to its plain analysis direction. The caller therefore receives
            // a load that no longer needs projecting.
            double s = DistributedScale(storedDirection, cx, cy, cz);
            if (s != 1.0)
            {
                uniform *= s;
                v1 *= s; v2 *= s; v3 *= s; v4 *= s;
            }
            analysisDirection = ToAnalysisDirection(storedDirection);
        }
    }

}
