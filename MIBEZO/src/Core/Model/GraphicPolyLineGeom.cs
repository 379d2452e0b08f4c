/*
 * Keeps each graphic polyline's vertex arrays (X, Y, Z and a bulge per vertex) in step with the
 * line and arc members that name it through InPolyLine. Segments are collected from the model or
 * from a GraphicMembershipIndex and chained end to end by OrderChain. They are then written as one
 * start vertex per segment, plus a final end vertex when the chain is open. TessellateToMembers
 * runs the reverse path, pushing vertex positions back onto the same members in the same chain
 * order, and SplitMemberAtMidpoint adds a member and then runs both directions in turn. Hit
 * testing, nearest-vertex search and bulge-to-arc conversion work on the stored vertices alone.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Ortak poliçizgi geometrisi: çizgi + yay üyelerinden köşe listesi ve doğrama.
    /// </summary>
    public static class GraphicPolyLineGeom
    {
        /// <summary>
        /// Per-axis tolerance for treating two endpoints as one point in Same; Z is never compared.
        /// </summary>
        public const double CoordEps = 1e-3;
        /// <summary>
        /// Bulges with a magnitude below this count as straight segments in TessellateToMembers,
        /// HitNear and ArcFromBulge.
        /// </summary>
        public const double BulgeEps = 1e-8;

        /// <summary>
        /// Polyline collections are indexed from 1 to Count here; an id of 0, a negative id or one
        /// past Count gives null rather than throwing.
        /// </summary>
        public static StructuralGraphicPolyLine Get(int polyId, bool elevation)
        {
            if (polyId < 1) return null;
            var polys = elevation
                ? StructuralModelStore.Instance.Model.GraphicPolyLinesE
                : StructuralModelStore.Instance.Model.GraphicPolyLines;
            if (polyId > polys.Count) return null;
            return polys[polyId];
        }

        public static void EnsureVertexCapacity(StructuralGraphicPolyLine pl, int count)
        {
            if (pl == null) return;
            int need = Math.Max(count, 4);
            if (pl.VertexX != null && pl.VertexX.Length >= need) return;
            // Capacity never drops below 4 and grows by doubling; with length 4 and count 5, cap =
            // max(5, 8) = 8. Only VertexX is checked, and all four arrays are resized to the same
            // length because AppendVertex writes the same index into each.
            int cap = pl.VertexX == null ? need : Math.Max(need, pl.VertexX.Length * 2);
            Array.Resize(ref pl.VertexX, cap);
            Array.Resize(ref pl.VertexY, cap);
            Array.Resize(ref pl.VertexZ, cap);
            Array.Resize(ref pl.Bulge, cap);
        }

        /// <summary>
        /// Only the count is reset; the arrays keep their length and old values, which later
        /// appends overwrite.
        /// </summary>
        public static void ClearVertices(StructuralGraphicPolyLine pl)
        {
            if (pl == null) return;
            pl.VertexCount = 0;
        }

        public static void AppendVertex(StructuralGraphicPolyLine pl, double x, double y, double z, double bulge)
        {
            if (pl == null) return;
            // Grows first so index VertexCount is valid, and raises the count only after all four
            // arrays hold the new vertex.
            EnsureVertexCapacity(pl, pl.VertexCount + 1);
            int i = pl.VertexCount;
            pl.VertexX[i] = x;
            pl.VertexY[i] = y;
            pl.VertexZ[i] = z;
            pl.Bulge[i] = bulge;
            pl.VertexCount = i + 1;
        }

        /// <summary>
        /// A null polyline or an out-of-range index is ignored silently, and the bulge at the index
        /// is left unchanged.
        /// </summary>
        public static void SetVertex(StructuralGraphicPolyLine pl, int index, double x, double y, double z)
        {
            if (pl == null || index < 0 || index >= pl.VertexCount) return;
            pl.VertexX[index] = x;
            pl.VertexY[index] = y;
            pl.VertexZ[index] = z;
        }

        /// <summary>
        /// Replaces all vertices with straight segments (bulge 0); x and y need at least count
        /// entries, and a null z gives Z = 0 for every vertex.
        /// </summary>
        public static void SetVertices(StructuralGraphicPolyLine pl, double[] x, double[] y, double[] z, int count, bool closed)
        {
            if (pl == null) return;
            ClearVertices(pl);
            EnsureVertexCapacity(pl, count);
            for (int i = 0; i < count; i++)
                AppendVertex(pl, x[i], y[i], z != null ? z[i] : 0.0, 0.0);
            pl.IsClosed = closed ? 1 : 0;
        }

        /// <summary>
        /// Builds vertices as segments are drawn: the first segment contributes both endpoints and
        /// each later one only its end point, so each segment's start is assumed to sit on the
        /// previous end.
        /// </summary>
        public static void NoteSegmentAdded(int polyId, bool elevation, double x1, double y1, double z1, double x2, double y2, double z2, bool closed)
        {
            var pl = Get(polyId, elevation);
            if (pl == null) return;
            if (pl.VertexCount == 0)
            {
                AppendVertex(pl, x1, y1, z1, 0.0);
                AppendVertex(pl, x2, y2, z2, 0.0);
            }
            else
            {
                int last = pl.VertexCount - 1;
                // An end point within CoordEps of the last vertex is dropped, and this early
                // return also leaves IsClosed as it was.
                if (Same(pl.VertexX[last], pl.VertexY[last], x2, y2)) return;
                AppendVertex(pl, x2, y2, z2, 0.0);
            }
            pl.IsClosed = closed ? 1 : 0;
        }

        /// <summary>Tüm poliçizgilerin köşelerini üyelerden (çizgi+yay) yeniden kurar.</summary>
        public static void RebuildAllFromMembers(bool elevation)
        {
            var polys = elevation
                ? StructuralModelStore.Instance.Model.GraphicPolyLinesE
                : StructuralModelStore.Instance.Model.GraphicPolyLines;
            // The membership index is built once and shared by every polyline, so no rebuild has
            // to scan all lines and arcs.
            var members = elevation ? GraphicMembershipIndex.BuildElev() : GraphicMembershipIndex.BuildPlan();
            for (int id = 1; id <= polys.Count; id++)
                RebuildVerticesFromMembers(id, elevation, members);
        }

        /// <summary>
        /// Without an index, CollectSegments scans every line and arc for InPolyLine == polyId.
        /// </summary>
        public static void RebuildVerticesFromMembers(int polyId, bool elevation)
            => RebuildVerticesFromMembers(polyId, elevation, null);

        public static void RebuildVerticesFromMembers(int polyId, bool elevation, GraphicMembershipIndex members)
        {
            var pl = Get(polyId, elevation);
            if (pl == null) return;

            var segs = CollectSegments(polyId, elevation, members);
            // A polyline with no members ends with zero vertices instead of keeping stale ones.
            if (segs.Count == 0)
            {
                ClearVertices(pl);
                return;
            }

            // OrderChain may reverse an entry of segs in place (through FindOpenStart), so the
            // endpoints read below already reflect that.
            OrderChain(segs, out var order, out var flip, out bool closed);

            ClearVertices(pl);
            // An open chain of n segments needs n + 1 vertices; a closed one needs n.
            EnsureVertexCapacity(pl, order.Count + 1);

            for (int k = 0; k < order.Count; k++)
            {
                var s = segs[order[k]];
                bool rev = flip[k];
                double sx = rev ? s.X2 : s.X1;
                double sy = rev ? s.Y2 : s.Y1;
                double sz = rev ? s.Z2 : s.Z1;
                // Each vertex is the start of one segment and carries that segment's bulge.
                // Walking a segment backwards flips the arc's direction, so an arc with bulge 0.5
                // used end-to-start is stored as -0.5.
                double bulge = rev ? -s.Bulge : s.Bulge;
                AppendVertex(pl, sx, sy, sz, bulge);
            }

            // An open chain needs the far end of its last segment as a final vertex, with bulge 0
            // because no segment starts there; a closed chain wraps from its last vertex to vertex
            // 0 instead.
            if (!closed)
            {
                var last = segs[order[order.Count - 1]];
                bool rev = flip[order.Count - 1];
                double ex = rev ? last.X1 : last.X2;
                double ey = rev ? last.Y1 : last.Y2;
                double ez = rev ? last.Z1 : last.Z2;
                AppendVertex(pl, ex, ey, ez, 0.0);
            }

            pl.IsClosed = closed ? 1 : 0;
        }

        /// <summary>
        /// Returns false with no change when an id is below 1, the polyline is missing or the split
        /// is refused. On success the vertex list gains a point and TessellateToMembers writes the
        /// vertex positions back onto the members.
        /// </summary>
        public static bool SplitMemberAtMidpoint(int polyId, bool elevation, bool arc, int memberIndex)
        {
            if (polyId < 1 || memberIndex < 1) return false;
            var pl = Get(polyId, elevation);
            if (pl == null) return false;

            bool ok = arc
                ? SplitArc(polyId, elevation, memberIndex)
                : SplitLine(polyId, elevation, memberIndex);
            if (!ok) return false;

            // Önce üyelerden yeniden kur, sonra doğra.
            RebuildVerticesFromMembers(polyId, elevation);
            TessellateToMembers(polyId, elevation);
            return true;
        }

        /// <summary>
        /// Shortens the member to its midpoint and adds a new line from the midpoint to the old
        /// end, which takes over the end arrow. Lines of another polyline, out-of-range indexes and
        /// lines with a squared length below 1e-12 are refused.
        /// </summary>
        private static bool SplitLine(int polyId, bool elevation, int memberIndex)
        {
            var lines = elevation
                ? StructuralModelStore.Instance.Model.GraphicLinesE
                : StructuralModelStore.Instance.Model.GraphicLines;
            if (memberIndex > lines.Count) return false;
            var ln = lines[memberIndex];
            if (ln == null || ln.InPolyLine != polyId) return false;

            double x2 = ln.X2Real, y2 = ln.Y2Real, z2 = ln.Z2Real;
            double dx = x2 - ln.X1Real, dy = y2 - ln.Y1Real, dz = z2 - ln.Z1Real;
            if (dx * dx + dy * dy + dz * dz < 1e-12) return false;

            // Example: (0,0,0)-(4,2,0) becomes (0,0,0)-(2,1,0), plus a new line (2,1,0)-(4,2,0).
            double mx = (ln.X1Real + x2) * 0.5, my = (ln.Y1Real + y2) * 0.5, mz = (ln.Z1Real + z2) * 0.5;
            int oldArrow2 = ln.HasArrow2;
            ln.X2Real = mx; ln.Y2Real = my; ln.Z2Real = mz;
            ln.HasArrow2 = 0;
            ln.AnyPoint = 0;

            if (elevation)
            {
                var neu = new LineObjectsE();
                CopyLine(ln, neu, mx, my, mz, x2, y2, z2);
                neu.HasArrow2 = oldArrow2;
                GraphicStore.AddElevLine(neu);
                neu.Selected = ln.Selected;
                return true;
            }
            else
            {
                var neu = new LineObjects();
                CopyLine(ln, neu, mx, my, mz, x2, y2, z2);
                neu.HasArrow2 = oldArrow2;
                GraphicStore.AddPlanLine(neu);
                neu.Selected = ln.Selected;
                return true;
            }
        }

        /// <summary>
        /// Copies style and membership from src and sets the given endpoints; HasArrow1 is cleared
        /// so that only the original keeps a start arrow, and the caller sets HasArrow2.
        /// </summary>
        private static void CopyLine(StructuralGraphicLine src, StructuralGraphicLine neu,
            double x1, double y1, double z1, double x2, double y2, double z2)
        {
            neu.X1Real = x1; neu.Y1Real = y1; neu.Z1Real = z1;
            neu.X2Real = x2; neu.Y2Real = y2; neu.Z2Real = z2;
            neu.Color = src.Color;
            neu.Width = src.Width;
            neu.Style = src.Style;
            neu.InLayer = src.InLayer;
            neu.Visible = src.Visible;
            neu.InPolyLine = src.InPolyLine;
            neu.InClosedPolyLine = src.InClosedPolyLine;
            neu.InReinforcementLine = src.InReinforcementLine;
            neu.HasArrow1 = 0;
            neu.Selected = src.Selected;
        }

        /// <summary>
        /// Halves the sweep. The original keeps Angle1 with half the sweep, and a new arc in the
        /// next slot starts where the original now ends, with the other half of the sweep and the
        /// old end arrow.
        /// </summary>
        private static bool SplitArc(int polyId, bool elevation, int memberIndex)
        {
            var arcs = elevation ? StructuralModelStore.Instance.Model.GraphicArchesE : StructuralModelStore.Instance.Model.GraphicArches;
            if (memberIndex > arcs.Count) return false;
            var ar = arcs[memberIndex];
            if (ar == null || ar.InPolyLine != polyId) return false;
            // Arcs with a near-zero diameter or a sweep under 1e-4 degrees are refused.
            if (Math.Abs(ar.Diameter) < 1e-9 || Math.Abs(ar.Angle2) < 1e-4) return false;

            double half = ar.Angle2 * 0.5;
            double a1 = ar.Angle1 + half;
            // Normalises the new start into [0, 360). Angle1 350 with Angle2 40 gives half 20 and
            // 370 % 360 = 10. Angle1 10 with Angle2 -40 gives -10, which % keeps negative, so 360
            // is added to get 350.
            a1 %= 360.0;
            if (a1 < 0) a1 += 360.0;

            int oldArrow2 = ar.HasArrow2;
            ar.Angle2 = half;
            ar.HasArrow2 = 0;
            ar.AnyPoint = 0;

            // The new arc goes at index Count + 1, and EnsureArchSlots is relied on to make that
            // slot exist before arcs[slot] is read.
            int slot = arcs.Count + 1;
            GraphicStoreAccess.EnsureArchSlots(slot, elevation);
            var neu = arcs[slot];
            neu.XReal = ar.XReal;
            neu.YReal = ar.YReal;
            neu.ZReal = ar.ZReal;
            neu.Diameter = ar.Diameter;
            neu.Angle1 = a1;
            neu.Angle2 = half;
            neu.Color = ar.Color;
            neu.Width = ar.Width;
            neu.Style = ar.Style;
            neu.InLayer = ar.InLayer;
            neu.Visible = ar.Visible;
            neu.InBlock = ar.InBlock;
            neu.InPolyLine = ar.InPolyLine;
            neu.InReinforcementLine = ar.InReinforcementLine;
            neu.HasArrow1 = 0;
            neu.HasArrow2 = oldArrow2;
            neu.Selected = ar.Selected;
            return true;
        }

        /// <summary>Köşelerden elemanları yol haritasına göre doğrar (çizgi + yay).</summary>
        public static void TessellateToMembers(int polyId, bool elevation)
        {
            var pl = Get(polyId, elevation);
            if (pl == null || pl.VertexCount < 2) return;

            // Segments are gathered by a full scan rather than the membership index, then
            // re-chained to recover the member order.
            var segs = CollectSegments(polyId, elevation, null);
            OrderChain(segs, out var order, out var flip, out _);

            // A closed polyline of n vertices has n edges and an open one n - 1, and edge k runs
            // from vertex k to vertex k + 1, wrapping to 0. Edge k goes onto the k-th chain
            // member, which matches only because the vertices were built from the same OrderChain
            // walk. Taking the smaller count keeps either list from being overrun.
            int segCount = pl.IsClosed != 0 ? pl.VertexCount : pl.VertexCount - 1;
            int n = Math.Min(segCount, order.Count);

            var lines = elevation
                ? StructuralModelStore.Instance.Model.GraphicLinesE
                : StructuralModelStore.Instance.Model.GraphicLines;
            var arcs = elevation
                ? StructuralModelStore.Instance.Model.GraphicArchesE
                : StructuralModelStore.Instance.Model.GraphicArches;

            for (int k = 0; k < n; k++)
            {
                int i0 = k;
                int i1 = k + 1;
                if (i1 >= pl.VertexCount) i1 = 0;

                double vx0 = pl.VertexX[i0], vy0 = pl.VertexY[i0], vz0 = pl.VertexZ[i0];
                double vx1 = pl.VertexX[i1], vy1 = pl.VertexY[i1], vz1 = pl.VertexZ[i1];
                double bulge = pl.Bulge[i0];

                var seg = segs[order[k]];
                // A line member always gets straight endpoints, even when the vertex bulge is
                // nonzero. An arc member is refit from the bulge, but one whose bulge is below
                // BulgeEps matches neither branch and is left untouched.
                bool lineMode = Math.Abs(bulge) < BulgeEps || seg.Kind == 0;
                if (lineMode && seg.Kind == 0)
                {
                    var ln = lines[seg.Index];
                    ln.X1Real = vx0; ln.Y1Real = vy0; ln.Z1Real = vz0;
                    ln.X2Real = vx1; ln.Y2Real = vy1; ln.Z2Real = vz1;
                    ln.InClosedPolyLine = pl.IsClosed;
                }
                else if (!lineMode)
                {
                    ArcFromBulge(vx0, vy0, vx1, vy1, bulge, out double cx, out double cy, out double rad, out double a1, out double sweep);
                    var ar = arcs[seg.Index];
                    // The arc takes the Z of its start vertex; the end vertex's Z is not used.
                    ar.XReal = cx; ar.YReal = cy; ar.ZReal = vz0;
                    ar.Diameter = rad * 2.0;
                    ar.Angle1 = a1;
                    ar.Angle2 = sweep;
                }
            }

            GraphicMembershipIndex.NoteChanged();
            GraphicSpatialIndex.NoteGeometryChanged();
        }

        /// <summary>
        /// Tests the point against each edge with tolerance tol: straight edges through
        /// HitSegmentWorld, bulged ones through HitArcWorld after conversion to centre, radius and
        /// angles. A closed polyline includes the edge from its last vertex back to vertex 0, and
        /// the search returns at the first hit.
        /// </summary>
        public static bool HitNear(StructuralGraphicPolyLine pl, double wx, double wy, double tol)
        {
            if (pl == null || pl.VertexCount < 2) return false;
            int n = pl.IsClosed != 0 ? pl.VertexCount : pl.VertexCount - 1;
            for (int i = 0; i < n; i++)
            {
                int j = i + 1;
                if (j >= pl.VertexCount) j = 0;
                double b = pl.Bulge[i];
                if (Math.Abs(b) < BulgeEps)
                {
                    if (GraphicCurveMath.HitSegmentWorld(wx, wy, pl.VertexX[i], pl.VertexY[i], pl.VertexX[j], pl.VertexY[j], tol))
                        return true;
                }
                else
                {
                    ArcFromBulge(pl.VertexX[i], pl.VertexY[i], pl.VertexX[j], pl.VertexY[j], b,
                        out double cx, out double cy, out double rad, out double a1, out double sweep);
                    if (GraphicCurveMath.HitArcWorld(wx, wy, cx, cy, rad, a1, sweep, tol))
                        return true;
                }
            }
            return false;
        }

        /// <summary>En yakın köşe indeksi; yoksa -1.</summary>
        public static int NearestVertex(StructuralGraphicPolyLine pl, double wx, double wy, double tol)
        {
            if (pl == null || pl.VertexCount < 1) return -1;
            int best = -1;
            // Starting at tol squared means a vertex farther than tol never counts. Because the
            // test is <=, a later vertex at an equal distance replaces an earlier one; with two
            // vertices both 0.5 away, index 1 is returned.
            double bestD2 = tol * tol;
            for (int i = 0; i < pl.VertexCount; i++)
            {
                double dx = wx - pl.VertexX[i];
                double dy = wy - pl.VertexY[i];
                double d2 = dx * dx + dy * dy;
                if (d2 <= bestD2)
                {
                    bestD2 = d2;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// Converts a bulge (the tangent of a quarter of the included angle) between two points
        /// into a centre, a radius, a start angle and a signed sweep in degrees. A positive bulge
        /// gives a positive sweep from the start point.
        /// </summary>
        public static void ArcFromBulge(double x1, double y1, double x2, double y2, double bulge,
            out double cx, out double cy, out double radius, out double ang1Deg, out double sweepDeg)
        {
            double chordX = x2 - x1, chordY = y2 - y1;
            double c = Math.Sqrt(chordX * chordX + chordY * chordY);
            // A zero-length chord or a near-zero bulge gives the chord midpoint as centre, half
            // the chord as radius and zero angles.
            if (c < 1e-18 || Math.Abs(bulge) < BulgeEps)
            {
                cx = (x1 + x2) * 0.5;
                cy = (y1 + y2) * 0.5;
                radius = c * 0.5;
                ang1Deg = 0.0;
                sweepDeg = 0.0;
                return;
            }
            double inc = 4.0 * Math.Atan(bulge);
            radius = Math.Abs(c / (2.0 * Math.Sin(inc * 0.5)));
            // The centre lies on the chord's perpendicular bisector, offset by k times the chord
            // vector turned 90 degrees. Example: (0,0) to (2,0) with bulge 1 gives inc = pi,
            // radius = 2 / (2 sin(pi/2)) = 1, k = 0, centre (1,0), start angle 180 and sweep 180.
            double k = (1.0 - bulge * bulge) / (4.0 * bulge);
            cx = (x1 + x2) * 0.5 - chordY * k;
            cy = (y1 + y2) * 0.5 + chordX * k;
            ang1Deg = Math.Atan2(y1 - cy, x1 - cx) * 180.0 / Math.PI;
            sweepDeg = inc * 180.0 / Math.PI;
        }

        /// <summary>
        /// One member as a directed piece of the chain: Kind 0 is a line and 1 an arc, Index points
        /// into the matching member collection, and Bulge is 0 for lines.
        /// </summary>
        private struct Seg
        {
            public int Kind;
            public int Index;
            public double X1, Y1, Z1, X2, Y2, Z2;
            public double Bulge;
        }

        /// <summary>
        /// With an index, lines come first and then arcs, in the index's order, and members are not
        /// rechecked against polyId. Without one, every line and arc is scanned and filtered by
        /// InPolyLine. List order decides where OrderChain starts when no endpoint is free.
        /// </summary>
        private static List<Seg> CollectSegments(int polyId, bool elevation, GraphicMembershipIndex members)
        {
            var list = new List<Seg>();
            var m = StructuralModelStore.Instance.Model;
            var lines = elevation ? m.GraphicLinesE : m.GraphicLines;
            var arcs = elevation ? m.GraphicArchesE : m.GraphicArches;

            if (members != null)
            {
                foreach (int i in members.LinesInPoly(polyId))
                {
                    if (i < 1 || i > lines.Count) continue;
                    var ln = lines[i];
                    if (ln == null) continue;
                    list.Add(new Seg { Kind = 0, Index = i, X1 = ln.X1Real, Y1 = ln.Y1Real, Z1 = ln.Z1Real,
                        X2 = ln.X2Real, Y2 = ln.Y2Real, Z2 = ln.Z2Real, Bulge = 0 });
                }
                foreach (int i in members.ArcsInPoly(polyId))
                {
                    if (i < 1 || i > arcs.Count) continue;
                    AddArcSeg(list, arcs[i], i);
                }
                return list;
            }

            if (lines != null)
            {
                for (int i = 1; i <= lines.Count; i++)
                {
                    var ln = lines[i];
                    if (ln == null || ln.InPolyLine != polyId) continue;
                    list.Add(new Seg { Kind = 0, Index = i, X1 = ln.X1Real, Y1 = ln.Y1Real, Z1 = ln.Z1Real,
                        X2 = ln.X2Real, Y2 = ln.Y2Real, Z2 = ln.Z2Real, Bulge = 0 });
                }
            }
            if (arcs != null)
            {
                for (int i = 1; i <= arcs.Count; i++)
                    AddArcSeg(list, arcs[i], i, polyId);
            }
            return list;
        }

        /// <summary>
        /// Turns an arc member into a segment from Angle1 to Angle1 + Angle2 with bulge
        /// tan(sweep/4); a 180-degree sweep gives tan(45°) = 1. The default polyId of -1 skips the
        /// membership filter.
        /// </summary>
        private static void AddArcSeg(List<Seg> list, StructuralGraphicArch e, int i, int polyId = -1)
        {
            if (e == null) return;
            if (polyId >= 0 && e.InPolyLine != polyId) return;
            double r = Math.Abs(e.Diameter) * 0.5;
            double a1 = e.Angle1 * Math.PI / 180.0;
            double a2 = (e.Angle1 + e.Angle2) * Math.PI / 180.0;
            list.Add(new Seg
            {
                Kind = 1,
                Index = i,
                X1 = e.XReal + r * Math.Cos(a1), Y1 = e.YReal + r * Math.Sin(a1), Z1 = e.ZReal,
                X2 = e.XReal + r * Math.Cos(a2), Y2 = e.YReal + r * Math.Sin(a2), Z2 = e.ZReal,
                Bulge = Math.Tan(e.Angle2 * Math.PI / 180.0 / 4.0)
            });
        }

        /// <summary>
        /// Walks the segments greedily end to end. It starts from a segment with a free endpoint,
        /// or from segment 0 when there is none, which marks the chain closed. Each step takes the
        /// first unused segment whose start or end lies at the current free end, reversing it in
        /// the second case. The walk stops at the first gap, so segments it cannot reach are left
        /// out of order.
        /// </summary>
        private static void OrderChain(List<Seg> segs, out List<int> order, out List<bool> flip, out bool closed)
        {
            order = new List<int>(segs.Count);
            flip = new List<bool>(segs.Count);
            closed = false;
            if (segs.Count == 0) return;

            var used = new bool[segs.Count];
            int start = FindOpenStart(segs);
            if (start < 0)
            {
                start = 0;
                closed = true;
            }

            order.Add(start);
            flip.Add(false);
            used[start] = true;
            double cx = segs[start].X2, cy = segs[start].Y2;

            for (int step = 1; step < segs.Count; step++)
            {
                int next = -1;
                bool rev = false;
                for (int j = 0; j < segs.Count; j++)
                {
                    if (used[j]) continue;
                    var s = segs[j];
                    if (Same(s.X1, s.Y1, cx, cy)) { next = j; rev = false; break; }
                    if (Same(s.X2, s.Y2, cx, cy)) { next = j; rev = true; break; }
                }
                if (next < 0) break;
                used[next] = true;
                order.Add(next);
                flip.Add(rev);
                var ns = segs[next];
                if (rev) { cx = ns.X1; cy = ns.Y1; }
                else { cx = ns.X2; cy = ns.Y2; }
            }

            // A chain that started at a free end is still marked closed if the walk comes back to
            // the first segment's start point.
            if (!closed && order.Count > 1)
            {
                var last = segs[order[0]];
                bool rev = flip[0];
                double ex = rev ? last.X2 : last.X1;
                double ey = rev ? last.Y2 : last.Y1;
                closed = Same(ex, ey, cx, cy);
            }
        }

        /// <summary>
        /// Returns the first segment, in list order, with an endpoint no other segment touches. If
        /// only its end is free, the segment is reversed in place (endpoints swapped, bulge
        /// negated) so the chain starts from its X1 end. -1 means every endpoint is shared.
        /// </summary>
        private static int FindOpenStart(List<Seg> segs)
        {
            for (int i = 0; i < segs.Count; i++)
            {
                int deg1 = CountAt(segs, segs[i].X1, segs[i].Y1);
                int deg2 = CountAt(segs, segs[i].X2, segs[i].Y2);
                if (deg1 == 1) return i;
                if (deg2 == 1)
                {
                    var s = segs[i];
                    segs[i] = new Seg { Kind = s.Kind, Index = s.Index, X1 = s.X2, Y1 = s.Y2, Z1 = s.Z2,
                        X2 = s.X1, Y2 = s.Y1, Z2 = s.Z1, Bulge = -s.Bulge };
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Counts endpoints within CoordEps of (x, y), the queried segment's own included, so a
        /// count of 1 marks a free end.
        /// </summary>
        private static int CountAt(List<Seg> segs, double x, double y)
        {
            int n = 0;
            for (int i = 0; i < segs.Count; i++)
            {
                if (Same(segs[i].X1, segs[i].Y1, x, y)) n++;
                if (Same(segs[i].X2, segs[i].Y2, x, y)) n++;
            }
            return n;
        }

        /// <summary>
        /// X and Y are checked separately, so the match region is a square of side 2 × CoordEps,
        /// not a circle.
        /// </summary>
        private static bool Same(double x1, double y1, double x2, double y2)
        {
            return Math.Abs(x1 - x2) <= CoordEps && Math.Abs(y1 - y2) <= CoordEps;
        }
    }
}
