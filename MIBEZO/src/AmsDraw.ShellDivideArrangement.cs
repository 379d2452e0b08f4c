/*
 * Splits a slab shell into the faces cut out by beams at its elevation. NetTopologySuite nodes the
 * shell boundary with clipped beam chords and then polygonizes them. TryDivideByBeamArrangement
 * breaks the shell into simple pieces, runs ArrangeOneShell on each, and accepts the faces only if
 * at least two survive the area, width and coverage filters. ArrangeOneShell shares one joint
 * catalog across snapping, splitting and ring snapping, and SnapOrRegister appends unmatched
 * points to it, so later steps see earlier registrations. DivideShellsByBeams and
 * DivideShellHybrid reset the static LastHybrid* fields, either collect rings under flags or
 * commit them, and the hybrid path picks between two collectors by score.
 */
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        // --- Genel döşeme motoru (arrangement) ---
        private static double DistancePointToSeg(NetTopologySuite.Geometries.Coordinate p, NetTopologySuite.Geometries.Coordinate a, NetTopologySuite.Geometries.Coordinate b)
        {
            // The distance is measured to the point that ClosestPointOnSeg returns for segment
            // a-b.
            return p.Distance(ClosestPointOnSeg(p, a, b));
        }

        /// <summary>
        /// Arrangement tabanlı döşeme: üçgen tarama yerine kenarları keser.
        /// </summary>
        public static bool TryDivideByBeamArrangement(int ioh, int hala, out List<NetTopologySuite.Geometries.Coordinate[]> rings, out double Z, out double shellArea, out string diag)
        {
            // Every out value is reset first, so early rejections leave rings null. Z is assigned
            // before the try block, so failures after that point still report the elevation.
            rings = null; Z = 0; shellArea = 0; diag = null;
            // Only shell type 1 is processed; any other type returns false with diag left null.
            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(ioh) != 1) return false;
            int n = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellPointNumbers(ioh);
            if (n < 3) return false;
            // The elevation comes from the shell's first joint, rounded to `rounding` digits. Beam
            // joints are later accepted only within 0.005 of this value.
            Z = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(ioh, 1)), rounding);
            try
            {
                var ringCoords = BuildShellRingCoordsDeduped(ioh, n);
                if (ringCoords == null || ringCoords.Length < 3) { diag = "arr:bad-ring"; return false; }
                var gfArr = NetTopologySuite.Geometries.GeometryFactory.Default;
                // A split by repeated joints is trusted only if it gives two or more pieces.
                // Otherwise the deduped ring is split into simple cycles with a 0.01 tolerance,
                // and if that yields nothing the whole ring becomes a single piece.
                var shellPieces = SplitShellByRepeatedJoints(ioh, n);
                if (shellPieces == null || shellPieces.Count < 2)
                    shellPieces = SplitRingIntoSimpleCycles(ringCoords, 0.01);
                if (shellPieces == null || shellPieces.Count < 1)
                    shellPieces = new List<NetTopologySuite.Geometries.Coordinate[]> { ringCoords };
                var gf = gfArr;
                var faces = new List<NetTopologySuite.Geometries.Coordinate[]>();
                int cutTotal = 0, pieceCount = 0;
                foreach (var piece in shellPieces)
                {
                    // Each piece is cleaned, then skipped if it has fewer than three points, edges
                    // that properly cross, or an area under 1e-5.
                    var pieceClean = CleanRingCoords(piece, 0.01);
                    if (pieceClean == null || pieceClean.Length < 3) continue;
                    if (RingHasProperEdgeCrossing(pieceClean)) continue;
                    if (BeamRingArea(pieceClean) < 1e-5) continue;
                    var pPoly = TryBuildSimplePolygon(pieceClean, gf);
                    if (pPoly == null || pPoly.IsEmpty || pPoly.Area < 1e-6) continue;
                    pieceCount++;
                    // shellArea sums only accepted pieces, so the coverage check below is measured
                    // against them rather than the raw shell.
                    shellArea += pPoly.Area;
                    if (ArrangeOneShell(pPoly, Z, hala, gf, out var pFaces, out var pCuts))
                    {
                        cutTotal += pCuts;
                        // An arrangement that succeeds but returns no faces still contributes the
                        // cleaned piece as one face.
                        if (pFaces != null && pFaces.Count >= 1) faces.AddRange(pFaces);
                        else faces.Add(pieceClean);
                    }
                    else
                    {
                        faces.Add(pieceClean); // kiriş kesemediğimiz parça olduğu gibi (hiçbir şey yok olmasın)
                    }
                }
                // The final filters are stricter than the piece filters: area of at least 1e-3
                // (not 1e-5) and characteristic width of at least 0.004.
                faces = DedupBeamRings(faces);
                faces = FilterDustRings(faces);
                faces = faces.Where(r => r != null && r.Length >= 3 && BeamRingArea(r) >= 1e-3 && RingCharacteristicWidth(r) >= 0.004).ToList();
                // At least two faces are required, since one face means the shell was not divided;
                // for example the diag can read "arr:faces<1 cuts=0 pieces=1".
                if (faces.Count < 2) { diag = "arr:faces<" + faces.Count + " cuts=" + cutTotal + " pieces=" + pieceCount; return false; }
                // The denominator is floored at 1e-12 so a zero area cannot divide by zero; the
                // ratio must reach GenMinCoverage.
                double cov = CoverageOf(faces, Math.Max(shellArea, 1e-12));
                if (cov < GenMinCoverage) { diag = string.Format("arr:coverage:{0:F3} faces={1} cuts={2}", cov, faces.Count, cutTotal); return false; }
                rings = faces;
                diag = string.Format("ok arr rings={0} cuts={1} cov={2:F3} pieces={3}", faces.Count, cutTotal, cov, pieceCount);
                // Only the success path writes to the log; failures report through diag alone.
                LogShellDivideDiag(diag + " ioh=" + ioh);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception becomes a false return with the message in diag, and rings stays
                // null.
                diag = "arr:ex:" + ex.Message;
                return false;
            }
        }

        /// <summary>Tek (çok parçalı değil) shell yüzeyi için arrangement — TryDivideByBeamArrangement'tan çağrılan iş mantığı.</summary>
        private static bool ArrangeOneShell(NetTopologySuite.Geometries.Polygon shell, double Z, int hala, NetTopologySuite.Geometries.GeometryFactory gf, out List<NetTopologySuite.Geometries.Coordinate[]> faces, out int cutCount)
        {
            // Outputs are set before any check, so a false return still gives an empty face list
            // and a cut count.
            faces = new List<NetTopologySuite.Geometries.Coordinate[]>();
            cutCount = 0;
            if (shell == null || gf == null) return false;
            // The catalog is built from beam ends and shell vertices before any chord is
            // collected. The snapping steps below then add to the same list.
            var cat = BuildJointCatalog(shell, Z, hala, gf, 0.01);
            var beams = CollectBeamChords(shell, Z, hala, gf, 0.01);
            // cutCount is the number of deduplicated clipped chord pieces, not the number of
            // frames.
            cutCount = beams.Count;
            if (beams.Count < 1) return false;
            var geoms = new List<NetTopologySuite.Geometries.Geometry>();
            if (shell.Boundary != null && !shell.Boundary.IsEmpty) geoms.Add(shell.Boundary);
            foreach (var b in beams) if (b != null && !b.IsEmpty && b.Length > 0.01) geoms.Add(b);
            // Both the shell boundary and at least one beam longer than 0.01 must be present, or
            // there is nothing to cut.
            if (geoms.Count < 2) return false;
            NetTopologySuite.Geometries.Geometry union;
            // The unary union nodes every line at its crossings, so the polygonizer receives
            // segments that meet only at endpoints. A topology exception aborts this piece.
            try { union = NetTopologySuite.Operation.Union.UnaryUnionOp.Union(geoms); }
            catch { return false; }
            if (union == null || union.IsEmpty) return false;
            var lines = new List<NetTopologySuite.Geometries.Geometry>();
            FlattenLines(union, lines, 0.001);
            var nodedSegs = new List<NetTopologySuite.Geometries.LineString>();
            foreach (var gGeom in lines)
            {
                var ls = gGeom as NetTopologySuite.Geometries.LineString;
                if (ls != null && ls.NumPoints >= 2 && ls.Length > 0.001) nodedSegs.Add(ls);
            }
            // Fewer than three segments cannot close a face.
            if (nodedSegs.Count < 3) return false;
            // The order matters. Snapping registers new vertices, splitting then cuts segments at
            // every catalog point including those new ones, and the undirected dedup removes
            // copies that snapping creates. Without shared exact coordinates, neighbouring
            // segments would not join and the polygonizer would leave gaps.
            nodedSegs = SnapLinesToCatalog(nodedSegs, cat, gf, 0.01);
            nodedSegs = SplitLinesAtCatalog(nodedSegs, cat, gf, 0.01);
            nodedSegs = DedupUndirected(nodedSegs, 0.01);
            if (nodedSegs.Count < 3) return false;
            var poly = new NetTopologySuite.Operation.Polygonize.Polygonizer();
            foreach (var seg in nodedSegs)
                if (seg != null && seg.Length > 0.001) poly.Add(seg);
            var shellEnv = shell.EnvelopeInternal;
            // The envelope is widened by the snap tolerance so vertices on the shell boundary pass
            // RingFullyInEnvelope.
            shellEnv.ExpandBy(0.01);
            foreach (var pg in poly.GetPolygons())
            {
                var polyG = pg as NetTopologySuite.Geometries.Polygon;
                if (polyG == null || polyG.IsEmpty || polyG.Area < 1e-6) continue;
                NetTopologySuite.Geometries.Point pt = null;
                try { pt = polyG.InteriorPoint; } catch { }
                if (pt == null) continue;
                // A face is kept when its interior point lies in the shell or within 0.01 of it. A
                // geometry exception here skips only that face.
                try { if (!shell.Covers(pt) && shell.Distance(pt) > 0.01) continue; } catch { continue; }
                var ringPts = CleanRingCoords(polyG.ExteriorRing.Coordinates, 0.01);
                // Face vertices are snapped to the catalog again so that adjacent faces end up
                // with identical corner coordinates.
                ringPts = SnapRingToCatalog(ringPts, cat, 0.01);
                if (ringPts == null || ringPts.Length < 3) continue;
                if (RingHasProperEdgeCrossing(ringPts)) continue;
                if (BeamRingArea(ringPts) < 1e-3) continue;
                if (RingCharacteristicWidth(ringPts) < 0.004) continue;
                if (!RingFullyInEnvelope(ringPts, shellEnv)) continue;
                faces.Add(ringPts);
            }
            faces = DedupBeamRings(faces);
            // Success requires at least two distinct faces after dedup.
            return faces.Count >= 2;
        }

        /// <summary>Shell sınırı + bu Z seviyesindeki kirişlerin uç noktaları.</summary>
        private static List<NetTopologySuite.Geometries.Coordinate> BuildJointCatalog(NetTopologySuite.Geometries.Polygon shell, double Z, int hala, NetTopologySuite.Geometries.GeometryFactory gf, double snap)
        {
            // Type 1 frames are the beams considered here. Both of a frame's joints must lie
            // within 0.005 of Z before its ends are added, followed by the shell's exterior
            // vertices.
            var cat = new List<NetTopologySuite.Geometries.Coordinate>();
            int fc = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
            for (int iF = 1; iF <= fc; iF++)
            {
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(iF) != 1) continue;
                // When hala is 0, a frame counts only if its visible flag is 0 and its selected
                // flag is 1. Any other hala value accepts every type 1 frame.
                if (hala == 0 && (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameVisible(iF) != 0 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(iF) != 1)) continue;
                int j1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(iF), j2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(iF);
                if (j1 <= 0 || j2 <= 0) continue;
                if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j1) - Z) > 0.005) continue;
                if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j2) - Z) > 0.005) continue;
                AddCat(cat, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(j1), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(j1), snap);
                AddCat(cat, MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(j2), MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(j2), snap);
            }
            if (shell.ExteriorRing != null)
            {
                var sc = shell.ExteriorRing.Coordinates;
                for (int i = 0; i < sc.Length; i++) if (sc[i] != null) AddCat(cat, sc[i].X, sc[i].Y, snap);
            }
            return cat;
        }

        /// <summary>
        /// Applies the same frame filter as BuildJointCatalog, so chords and catalog come from the
        /// same beams. Each beam is clipped to the shell polygon, and the clipped lines are
        /// returned deduplicated by endpoints.
        /// </summary>
        private static List<NetTopologySuite.Geometries.LineString> CollectBeamChords(NetTopologySuite.Geometries.Polygon shell, double Z, int hala, NetTopologySuite.Geometries.GeometryFactory gf, double snap)
        {
            var result = new List<NetTopologySuite.Geometries.LineString>();
            var env = shell.EnvelopeInternal;
            env.ExpandBy(snap);
            int fc = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();
            for (int iF = 1; iF <= fc; iF++)
            {
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(iF) != 1) continue;
                if (hala == 0 && (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameVisible(iF) != 0 || MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(iF) != 1)) continue;
                int j1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(iF), j2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(iF);
                if (j1 <= 0 || j2 <= 0) continue;
                if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j1) - Z) > 0.005) continue;
                if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j2) - Z) > 0.005) continue;
                double x1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(j1), y1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(j1);
                double x2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(j2), y2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(j2);
                // Joints with non-finite coordinates are skipped before any geometry is built from
                // them.
                if (!Finite(x1, y1) || !Finite(x2, y2)) continue;
                var c1 = new NetTopologySuite.Geometries.Coordinate(x1, y1);
                var c2 = new NetTopologySuite.Geometries.Coordinate(x2, y2);
                // Beams no longer than the snap tolerance are treated as points and dropped.
                if (c1.Distance(c2) <= snap) continue;
                // The bounding-box test against the widened shell envelope skips far-away beams
                // before the costlier Intersection call.
                if (!env.Intersects(new NetTopologySuite.Geometries.Envelope(Math.Min(x1, x2), Math.Max(x1, x2), Math.Min(y1, y2), Math.Max(y1, y2))))
                    continue;
                var beam = gf.CreateLineString(new[] { c1, c2 });
                NetTopologySuite.Geometries.Geometry clip;
                // A failed intersection skips only this beam.
                try { clip = shell.Intersection(beam); }
                catch { continue; }
                AppendLineStrings(clip, result, gf, snap);
            }
            return DedupUndirected(result, snap);
        }

        /// <summary>Çizgi köşelerini katalog noktalarına yapıştırır; katalogda karşılığı olmayan köşe kataloğa eklenir.</summary>
        private static List<NetTopologySuite.Geometries.LineString> SnapLinesToCatalog(List<NetTopologySuite.Geometries.LineString> lines, List<NetTopologySuite.Geometries.Coordinate> catalog, NetTopologySuite.Geometries.GeometryFactory gf, double snap)
        {
            // Every vertex goes through SnapOrRegister, so the catalog can grow while lines are
            // processed.
            var snappedLines = new List<NetTopologySuite.Geometries.LineString>();
            if (lines == null) return snappedLines;
            foreach (var ls in lines)
            {
                if (ls == null || ls.NumPoints < 2) continue;
                var pts = new List<NetTopologySuite.Geometries.Coordinate>();
                for (int i = 0; i < ls.NumPoints; i++)
                {
                    var snapped = SnapOrRegister(ls.GetCoordinateN(i), catalog, snap);
                    // A vertex that snaps to within tolerance of the previous kept vertex is
                    // dropped, removing zero-length steps.
                    if (pts.Count > 0 && pts[pts.Count - 1].Distance(snapped) <= snap) continue;
                    pts.Add(snapped);
                }
                if (pts.Count < 2) continue;
                // A closed line with more than two points loses its repeated last point. For
                // example A,B,A' with A' near A becomes A,B. A line whose two ends still coincide
                // after that is discarded.
                if (pts[0].Distance(pts[pts.Count - 1]) <= snap && pts.Count > 2) pts.RemoveAt(pts.Count - 1);
                if (pts.Count < 2) continue;
                if (pts[0].Distance(pts[pts.Count - 1]) <= snap) continue;
                snappedLines.Add(gf.CreateLineString(pts.ToArray()));
            }
            return snappedLines;
        }

        /// <summary>Segmentleri üzerlerine düşen katalog noktalarında böler; böylece komşu parçalar aynı uç noktalarını paylaşır.</summary>
        private static List<NetTopologySuite.Geometries.LineString> SplitLinesAtCatalog(List<NetTopologySuite.Geometries.LineString> lines, List<NetTopologySuite.Geometries.Coordinate> catalog, NetTopologySuite.Geometries.GeometryFactory gf, double snap)
        {
            // Each segment keeps parameters 0 and 1 and adds the parameter of every catalog point
            // within snap of it. Consecutive parameter points, snapped to the catalog, become the
            // new two-point pieces.
            var split = new List<NetTopologySuite.Geometries.LineString>();
            if (lines == null) return split;
            foreach (var ls in lines)
            {
                if (ls == null || ls.NumPoints < 2) continue;
                for (int i = 0; i < ls.NumPoints - 1; i++)
                {
                    var A = ls.GetCoordinateN(i);
                    var B = ls.GetCoordinateN(i + 1);
                    double segLen = A.Distance(B);
                    if (segLen <= snap) continue;
                    var ts = new List<double> { 0.0, 1.0 };
                    foreach (var cc in catalog)
                    {
                        if (!TryParamOnSeg(cc, A, B, snap, out double t)) continue;
                        // Parameters at the segment ends are excluded because 0 and 1 are already
                        // present.
                        if (t <= 1e-8 || t >= 0.99999999) continue;
                        ts.Add(t);
                    }
                    ts.Sort();
                    double prevT = ts[0];
                    // For example, segment (0,0)-(4,0) with catalog point (1,0.005) gives t=0.25.
                    // Lerp yields (1,0), which snaps to (1,0.005), so the pieces are
                    // (0,0)-(1,0.005) and (1,0.005)-(4,0).
                    var cur = SnapOrRegister(Lerp(A, B, prevT), catalog, snap);
                    for (int k = 1; k < ts.Count; k++)
                    {
                        // Parameters closer than 1e-9 are merged. A piece no longer than snap is
                        // not emitted, but cur still advances past it.
                        if (ts[k] - prevT < 1e-9) continue;
                        var next = SnapOrRegister(Lerp(A, B, ts[k]), catalog, snap);
                        if (cur.Distance(next) > snap)
                            split.Add(gf.CreateLineString(new[] { cur, next }));
                        prevT = ts[k]; cur = next;
                    }
                }
            }
            return split;
        }

        /// <summary>
        /// Two lines are duplicates when their endpoints match within snap in either direction;
        /// interior vertices are ignored. The first occurrence is kept, lines no longer than snap
        /// are dropped, and the comparison is pairwise, so cost grows with the square of the count.
        /// </summary>
        private static List<NetTopologySuite.Geometries.LineString> DedupUndirected(List<NetTopologySuite.Geometries.LineString> lines, double snap)
        {
            var dedup = new List<NetTopologySuite.Geometries.LineString>();
            if (lines == null) return dedup;
            foreach (var ls in lines)
            {
                if (ls == null || ls.NumPoints < 2 || ls.Length <= snap) continue;
                var a = ls.GetCoordinateN(0);
                var b = ls.GetCoordinateN(ls.NumPoints - 1);
                bool exists = false;
                foreach (var k in dedup)
                {
                    var ka = k.GetCoordinateN(0);
                    var kb = k.GetCoordinateN(k.NumPoints - 1);
                    if ((a.Distance(ka) <= snap && b.Distance(kb) <= snap) ||
                        (a.Distance(kb) <= snap && b.Distance(ka) <= snap))
                    { exists = true; break; }
                }
                if (!exists) dedup.Add(ls);
            }
            return dedup;
        }

        /// <summary>Poligon köşelerini katalog değerlerine kilitler.</summary>
        private static NetTopologySuite.Geometries.Coordinate[] SnapRingToCatalog(NetTopologySuite.Geometries.Coordinate[] ring, List<NetTopologySuite.Geometries.Coordinate> catalog, double snap)
        {
            // Rings with fewer than three coordinates yield null.
            if (ring == null || ring.Length < 3) return null;
            var outP = new List<NetTopologySuite.Geometries.Coordinate>();
            for (int i = 0; i < ring.Length; i++)
            {
                var eq = SnapOrRegister(ring[i], catalog, snap);
                // Consecutive vertices that snap to the same place collapse into one.
                if (outP.Count > 0 && outP[outP.Count - 1].Distance(eq) <= snap) continue;
                outP.Add(eq);
            }
            // The closing vertex is removed when it matches the first, so the returned ring does
            // not repeat its start point.
            if (outP.Count > 1 && outP[0].Distance(outP[outP.Count - 1]) <= snap) outP.RemoveAt(outP.Count - 1);
            return outP.Count >= 3 ? outP.ToArray() : null;
        }

        /// <summary>
        /// The nearest catalog point strictly closer than snap wins and is returned as a new X/Y
        /// coordinate. With no match, a new X/Y copy of p is appended to the catalog and that same
        /// instance is returned. A null point or catalog passes p through unchanged.
        /// </summary>
        private static NetTopologySuite.Geometries.Coordinate SnapOrRegister(NetTopologySuite.Geometries.Coordinate p, List<NetTopologySuite.Geometries.Coordinate> catalog, double snap)
        {
            if (p == null || catalog == null) return p;
            int best = -1;
            double bd = snap;
            for (int i = 0; i < catalog.Count; i++)
            {
                double d = catalog[i].Distance(p);
                if (d < bd) { bd = d; best = i; }
            }
            if (best >= 0)
                return new NetTopologySuite.Geometries.Coordinate(catalog[best].X, catalog[best].Y);
            var reg = new NetTopologySuite.Geometries.Coordinate(p.X, p.Y);
            catalog.Add(reg);
            return reg;
        }

        /// <summary>Segment üzerindeki p noktasının t parametresi (0..1) — doğrudan snap'ten uzak ya da segment dışında kalan noktalar elenir.</summary>
        private static bool TryParamOnSeg(NetTopologySuite.Geometries.Coordinate p, NetTopologySuite.Geometries.Coordinate a, NetTopologySuite.Geometries.Coordinate b, double snap, out double t)
        {
            // t is the projection of p onto the line through a and b. For a degenerate segment,
            // the result is true with t=0 when p is within snap of a.
            t = 0;
            if (p == null || a == null || b == null) return false;
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double len2 = dx * dx + dy * dy;
            if (len2 <= 1e-18) return p.Distance(a) <= snap;
            t = ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2;
            var proj = new NetTopologySuite.Geometries.Coordinate(a.X + t * dx, a.Y + t * dy);
            if (p.Distance(proj) > snap) return false;
            // The point must lie within snap of its projection and within 2 percent past either
            // end, and t is then clamped. With a=(0,0), b=(10,0): p=(10.1,0.003) gives t=1.01,
            // accepted and clamped to 1, while p=(10.3,0) gives t=1.03 and is rejected.
            if (t < -0.02 || t > 1.02) return false;
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            return true;
        }

        /// <summary>
        /// Interpolates in X and Y only; t=0 gives a and t=1 gives b.
        /// </summary>
        private static NetTopologySuite.Geometries.Coordinate Lerp(NetTopologySuite.Geometries.Coordinate a, NetTopologySuite.Geometries.Coordinate b, double t)
        {
            return new NetTopologySuite.Geometries.Coordinate(a.X + t * (b.X - a.X), a.Y + t * (b.Y - a.Y));
        }

        /// <summary>Genel döşeme: arrangement.</summary>
        public static void DivideShellsByBeams(int ioh, int hala)
        {
            // The diagnostic statics are reset so a failed run does not leave the previous shell's
            // engine or scores behind.
            LastHybridEngine = null; LastHybridDiag = null; LastHybridScoreClassic = -1; LastHybridScoreNts = -1;
            if (TryDivideShellsByBeamsGeneral(ioh, hala, out var arrRings, out double arrZ, out double arrArea, out string arrDiag))
            {
                if (arrRings != null && arrRings.Count >= 2)
                {
                    // The rings are scored with a fixed width of 0.02, falling back to an area of
                    // 1 when the reported area is not positive.
                    LastHybridScoreNts = ScoreRings(arrRings, arrArea > 0 ? arrArea : 1, 0.02);
                    LastHybridEngine = "arrangement";
                    LastHybridDiag = arrDiag ?? ("general rings=" + RingCount(arrRings));
                    // In collect-only mode, as set by DivideShellHybrid, the rings and their area
                    // and Z are stored for the caller instead of being committed.
                    if (DivideNtsCollectOnly)
                    {
                        DivideNtsCollectedRings = arrRings;
                        DivideNtsShellArea = arrArea;
                        DivideNtsShellZ = arrZ;
                    }
                    else
                    {
                        // Only OverflowException is caught here; other exceptions from committing
                        // reach the caller.
                        try { CommitShellDivideRings(ioh, arrRings, arrZ, true); }
                        catch (System.OverflowException) { LastHybridDiag = "general-overflow (no classic fallback)"; }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(arrDiag))
                LastHybridDiag = "general-fail:" + arrDiag;
        }

        /// <summary>Klasik ve NTS motorlarının sonuçlarını puanlayıp grid'lere göre böler.</summary>
        public static void DivideShellsByGrids(int ioh, int hala)
        {
            // Always takes the hybrid path with grid division.
            DivideShellHybrid(ioh, hala, true);
        }

        /// <summary>
        /// Runs the classic collector and then the NTS collector, each under its own collect-only
        /// flags, scores both results, and commits one ring set. A negative score marks a result as
        /// unusable.
        /// </summary>
        private static void DivideShellHybrid(int ioh, int hala, bool grids)
        {
            LastHybridEngine = null; LastHybridDiag = null; LastHybridScoreClassic = -1; LastHybridScoreNts = -1;
            if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(ioh) != 1) return;

            double shellArea = EstimateShellArea(ioh);
            double Z = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellJointNo(ioh, 1)), rounding);

            List<NetTopologySuite.Geometries.Coordinate[]> classicRings = null;
            List<NetTopologySuite.Geometries.Coordinate[]> ntsRings = null;
            string classicDiag = null;
            string ntsDiag = null;

            try
            {
                // The finally blocks clear the collect flags and buffers, so a throwing collector
                // cannot leave later divisions stuck in collect-only mode.
                DivideCollectRingsOnly = true;
                DivideCollectedRings = new List<double[][]>();
                if (grids) DivideShellsByGrids01(ioh, hala);
                else DivideShellsByBeams01(ioh, hala);
                classicRings = ToCoordRings(DivideCollectedRings);
            }
            catch (Exception ex) { classicDiag = ex.Message; classicRings = null; }
            finally { DivideCollectRingsOnly = false; DivideCollectedRings = null; }

            try
            {
                DivideNtsCollectOnly = true;
                DivideNtsCollectedRings = null;
                DivideNtsShellArea = 0;
                // Z is preset before the NTS core runs. A positive area or nonzero Z it reports
                // then replaces the estimated values.
                DivideNtsShellZ = Z;
                if (grids) DivideShellsByGridsCore(ioh, hala);
                else DivideShellsByBeamsCore(ioh, hala);
                ntsRings = DivideNtsCollectedRings;
                if (DivideNtsShellArea > 0) shellArea = DivideNtsShellArea;
                if (DivideNtsShellZ != 0) Z = DivideNtsShellZ;
            }
            catch (Exception ex) { ntsDiag = ex.Message; ntsRings = null; }
            finally { DivideNtsCollectOnly = false; DivideNtsCollectedRings = null; }

            // Both ring sets are scored against the same shell area and characteristic width, so
            // the two scores are comparable.
            double charW = EstimateShellCharWidth(ioh);
            double scoreC = ScoreRings(classicRings, shellArea, charW);
            double scoreN = ScoreRings(ntsRings, shellArea, charW);
            LastHybridScoreClassic = scoreC;
            LastHybridScoreNts = scoreN;

            List<NetTopologySuite.Geometries.Coordinate[]> chosen = null;
            string engine = null;
            // When both scores are negative, nothing is committed and only the reasons are
            // recorded.
            if (scoreC < 0 && scoreN < 0)
            {
                LastHybridDiag = string.Format("no-split classic={0} nts={1}",
                    classicDiag ?? ("rings=" + RingCount(classicRings)),
                    ntsDiag ?? ("rings=" + RingCount(ntsRings)));
                return;
            }
            if (scoreC >= 0 && scoreN < 0) { chosen = classicRings; engine = "classic"; }
            else if (scoreN >= 0 && scoreC < 0) { chosen = ntsRings; engine = "nts"; }
            else
            {
                // Scores within 0.75 count as a tie, broken toward nts for grids and classic for
                // beams. Otherwise the higher score wins. For example, scoreC=2.1 and scoreN=2.6
                // tie, so grids choose nts, while scoreC=3.0 and scoreN=1.5 choose classic.
                double delta = Math.Abs(scoreN - scoreC);
                if (delta < 0.75) engine = grids ? "nts" : "classic";
                else engine = scoreN > scoreC ? "nts" : "classic";
                chosen = engine == "nts" ? ntsRings : classicRings;
            }

            LastHybridEngine = engine;
            LastHybridDiag = string.Format("{0} rings={1} scoreC={2:F2} scoreN={3:F2}",
                engine, chosen.Count, scoreC, scoreN);
            // The chosen rings are committed at Z. An overflow is only appended to the diagnostic
            // text.
            try { CommitShellDivideRings(ioh, chosen, Z, true); }
            catch (OverflowException) { LastHybridDiag += " commit-overflow"; }
        }        
    }
}
