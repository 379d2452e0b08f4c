using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using ETABSv1;
using LibTessDotNet;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NetTopologySuite.Geometries;

namespace MIBEZO
{
    public partial class AmsDraw
    {
        /// <summary>Divides the slab shell by the beams crossing it. In collect-only mode the rings,
        /// shell area and Z are stored in the static collection fields instead of being committed.</summary>
        public static void DivideShellsByBeamsGeneral(int ioh, int hala)
        {
            // Nothing is stored or committed when the division fails; the previous collected rings
            // and area stay as they were.
            if (!TryDivideShellsByBeamsGeneral(ioh, hala, out var rings, out var zAvg, out var sumArea, out _))
                return;

            // Collect-only mode hands the rings to the caller through static fields, so a later
            // call overwrites them.
            if (DivideNtsCollectOnly)
            {
                DivideNtsCollectedRings = rings;
                DivideNtsShellArea = sumArea;
                DivideNtsShellZ = zAvg;
                return;
            }

            CommitShellDivideRings(ioh, rings, zAvg, true);
        }

        // ── Beam intersection cut for slab division ──

        /// <summary>
        /// Collect beam chords that pass through the shell at height Z.
        /// Endpoint Z matching within 0.005m, rounded XY, isolated try/catch per frame.
        /// When hala is 0, only frames with visibility flag 0 that are selected are used.
        /// </summary>
        private static List<NetTopologySuite.Geometries.LineString> CollectGeneralBeamCuts(
            double Z, int hala, NetTopologySuite.Geometries.Polygon shell,
            NetTopologySuite.Geometries.GeometryFactory gf)
        {
            var cuts = new List<NetTopologySuite.Geometries.LineString>();
            int frameCount = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount();

            // Expand shell envelope slightly for tolerance
            var env = shell.EnvelopeInternal;
            // The envelope is widened by the same 0.005 used for Z matching so a beam ending right
            // on the slab edge is not culled by the box test.
            env.ExpandBy(0.005);

            for (int iglt = 1; iglt <= frameCount; iglt++)
            {
                // Only frames whose type is 1 are treated as beams here.
                if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameType(iglt) != 1) continue;
                if (hala == 0)
                {
                    // With hala 0 a frame must be both visible (flag 0) and selected; any other
                    // hala uses every beam at this level.
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameVisible(iglt) != 0 || (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSelected(iglt) == 1) != true) continue;
                }

                int pt1 = 0, pt2 = 0;
                pt1 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(iglt);
                pt2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(iglt);
                // Both joints must sit within 0.005 of the slab level, so sloped beams or beams of
                // other storeys never cut it.
                if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(pt1) - Z) > 0.005) continue;
                if (Math.Abs(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(pt2) - Z) > 0.005) continue;
                double x1 = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(pt1), rounding);
                double y1 = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(pt1), rounding);
                double x2 = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetX(pt2), rounding);
                double y2 = Math.Round(MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetY(pt2), rounding);
                if (!Finite(x1, y1) || !Finite(x2, y2)) continue;
                // Coordinates beyond 100000 in magnitude are skipped before any geometry is built
                // from them.
                if (Math.Abs(x1) > 100000 || Math.Abs(y1) > 100000) continue;
                if (Math.Abs(x2) > 100000 || Math.Abs(y2) > 100000) continue;

                var p1 = new Coordinate(x1, y1);
                var p2 = new Coordinate(x2, y2);
                // Beams shorter than 0.005 after rounding are ignored as zero-length.
                if (p1.Distance(p2) <= 0.005) continue;
                if (!env.Intersects(new NetTopologySuite.Geometries.Envelope(
                    Math.Min(x1, x2), Math.Max(x1, x2), Math.Min(y1, y2), Math.Max(y1, y2)))) continue;

                var lineCoords = new[] { p1, p2 };
                var beamLS = gf.CreateLineString(lineCoords);
                NetTopologySuite.Geometries.Geometry clipped;
                try
                {
                    clipped = shell.Intersection(beamLS);
                }
                catch
                {
                    // A failed intersection drops only this beam; the other frames are still
                    // processed.
                    continue;
                }

                AppendLineStrings(clipped, cuts, gf, 0.005);
            }

            // Beams shared or drawn twice give the same chord, so duplicates within 0.005 are
            // merged.
            cuts = DedupLineStrings(cuts, 0.005);
            return cuts;
        }

        /// <summary>
        /// Keep only cuts whose midpoint lies inside the shell and clear of its boundary.
        /// </summary>
        private static List<NetTopologySuite.Geometries.LineString> KeepInteriorCuts(
            List<NetTopologySuite.Geometries.LineString> cuts,
            NetTopologySuite.Geometries.Polygon shell,
            NetTopologySuite.Geometries.GeometryFactory gf, double tol)
        {
            var out_ = new List<NetTopologySuite.Geometries.LineString>();
            if (cuts == null) return out_;
            foreach (var c in cuts)
            {
                if (c == null || c.NumPoints < 2 || c.Length <= tol) continue;
                var p0 = c.GetCoordinateN(0);
                var p1 = c.GetCoordinateN(c.NumPoints - 1);
                var mid = new Coordinate((p0.X + p1.X) * 0.5, (p0.Y + p1.Y) * 0.5);
                var mp = gf.CreatePoint(mid);
                double bd;
                // If the distance cannot be computed it is taken as 0, so the cut is dropped.
                try { bd = shell.Boundary.Distance(mp); } catch { bd = 0; }
                // A midpoint within twice tol of the boundary means the cut runs along an edge,
                // which would not divide the slab.
                if (bd <= tol * 2) continue; // too close to boundary
                bool covers = false;
                try { covers = shell.Covers(mp) || shell.Contains(mp); } catch { }
                if (!covers) continue;
                out_.Add(c);
            }
            return out_;
        }

        /// <summary>
        /// Extend cut line endpoints slightly past the shell boundary.
        /// Each endpoint is pushed outward along the cut direction and the extended line is
        /// clipped back to the shell; the longest clipped piece replaces the cut.
        /// </summary>
        private static List<NetTopologySuite.Geometries.LineString> ExtendCutEndsBy(
            List<NetTopologySuite.Geometries.LineString> cuts,
            NetTopologySuite.Geometries.Polygon shell,
            NetTopologySuite.Geometries.GeometryFactory gf,
            double tol, double tipExtendM)
        {
            var outCuts = new List<NetTopologySuite.Geometries.LineString>();
            if (cuts == null) return outCuts;
            // A negative extension is treated as zero, which only re-clips the cut to the shell.
            if (tipExtendM < 0) tipExtendM = 0;
            foreach (var c in cuts)
            {
                if (c == null || c.NumPoints < 2) { continue; }
                var p0 = c.GetCoordinateN(0);
                var p1 = c.GetCoordinateN(c.NumPoints - 1);
                // Direction
                double dx = p1.X - p0.X, dy = p1.Y - p0.Y;
                double len = Math.Sqrt(dx * dx + dy * dy);
                // Cuts too short to give a direction are kept as they are.
                if (len <= tol) { outCuts.Add(c); continue; }
                dx /= len; dy /= len;
                var ext0 = new Coordinate(p0.X - dx * tipExtendM, p0.Y - dy * tipExtendM);
                var ext1 = new Coordinate(p1.X + dx * tipExtendM, p1.Y + dy * tipExtendM);
                var extLs = gf.CreateLineString(new[] { ext0, ext1 });
                NetTopologySuite.Geometries.Geometry clipped;
                try
                {
                    clipped = shell.Intersection(extLs);
                }
                catch { outCuts.Add(c); continue; }
                var pick = LongestLineString(clipped, gf, tol);
                // The original cut is kept when the extended clip gives nothing longer than tol.
                outCuts.Add(pick != null && pick.Length > tol ? pick : c);
            }
            return DedupLineStrings(outCuts, tol);
        }

        /// <summary>
        /// Extend each cut across the whole shell, clip it back to the shell and snap the
        /// clipped endpoints onto the exterior ring when they lie close to it.
        /// </summary>
        private static List<NetTopologySuite.Geometries.LineString> ForceCutEndsOntoBoundary(
            List<NetTopologySuite.Geometries.LineString> cuts,
            NetTopologySuite.Geometries.Polygon shell,
            NetTopologySuite.Geometries.GeometryFactory gf,
            double tol)
        {
            var outCuts = new List<NetTopologySuite.Geometries.LineString>();
            if (cuts == null || shell == null || gf == null) return outCuts;
            var env = shell.EnvelopeInternal;
            // Reach of twice the larger envelope side plus 1 always exceeds the shell, so the clip
            // runs edge to edge; a 12 by 8 slab gives 25.
            double reach = Math.Max(env.Width, env.Height) * 2 + 1;
            if (reach < 1) reach = 1;
            foreach (var c in cuts)
            {
                if (c == null || c.NumPoints < 2 || c.Length <= tol)
                {
                    if (c != null) outCuts.Add(c);
                    continue;
                }
                var p0 = c.GetCoordinateN(0);
                var p1 = c.GetCoordinateN(c.NumPoints - 1);
                double dx = p1.X - p0.X, dy = p1.Y - p0.Y;
                double len = Math.Sqrt(dx * dx + dy * dy);
                if (len <= tol) { outCuts.Add(c); continue; }
                dx /= len; dy /= len;
                var extLs = gf.CreateLineString(new[]
                {
                    new Coordinate(p0.X - dx * reach, p0.Y - dy * reach),
                    new Coordinate(p1.X + dx * reach, p1.Y + dy * reach)
                });
                NetTopologySuite.Geometries.Geometry clipped;
                try
                {
                    clipped = shell.Intersection(extLs);
                }
                catch { outCuts.Add(c); continue; }
                var pick = LongestLineString(clipped, gf, tol);
                if (pick == null || pick.Length <= tol) { outCuts.Add(c); continue; }
                var a0 = new Coordinate(pick.GetCoordinateN(0));
                var a1 = new Coordinate(pick.GetCoordinateN(pick.NumPoints - 1));
                var br = shell.ExteriorRing != null ? shell.ExteriorRing.Coordinates : null;
                if (br != null)
                {
                    // Snapping uses at least 0.005 even for a small tol.
                    double snapTol = Math.Max(0.005, tol * 2);
                    a0 = ProjectOntoBoundaryIfNear(a0, br, snapTol);
                    a1 = ProjectOntoBoundaryIfNear(a1, br, snapTol);
                }
                // If snapping collapses the ends together the unsnapped clipped piece is used
                // instead.
                outCuts.Add(a0.Distance(a1) > tol ? gf.CreateLineString(new[] { a0, a1 }) : pick);
            }
            return DedupLineStrings(outCuts, tol);
        }

        /// <summary>
        /// Snap cut endpoints onto the shell boundary ring.
        /// Projects each endpoint onto the nearest boundary segment if within snapTol.
        /// This handles beams whose endpoints sit slightly outside/inside the slab polygon.
        /// </summary>
        private static List<NetTopologySuite.Geometries.LineString> SnapCutEndsOntoBoundary(
            List<NetTopologySuite.Geometries.LineString> cuts,
            NetTopologySuite.Geometries.Polygon shell,
            NetTopologySuite.Geometries.GeometryFactory gf,
            double snapTol)
        {
            var out_ = new List<NetTopologySuite.Geometries.LineString>();
            if (cuts == null || shell == null) return out_;
            var br = shell.ExteriorRing != null ? shell.ExteriorRing.Coordinates : null;
            // Without a usable exterior ring the input list itself is returned unchanged, not a
            // copy.
            if (br == null || br.Length < 2) return cuts;
            foreach (var c in cuts)
            {
                // Null or one-point entries are passed on as they are.
                if (c == null || c.NumPoints < 2) { out_.Add(c); continue; }
                var p0 = new Coordinate(c.GetCoordinateN(0));
                var p1 = new Coordinate(c.GetCoordinateN(c.NumPoints - 1));
                p0 = ProjectOntoBoundaryIfNear(p0, br, snapTol);
                p1 = ProjectOntoBoundaryIfNear(p1, br, snapTol);
                // Only keep if the cut still has meaningful length
                if (p0.Distance(p1) <= 0.005) { out_.Add(c); continue; }
                out_.Add(gf.CreateLineString(new[] { p0, p1 }));
            }
            return DedupLineStrings(out_, 0.005);
        }

        private static Coordinate ProjectOntoBoundaryIfNear(Coordinate p, Coordinate[] br, double snapTol)
        {
            Coordinate best = null;
            // Starting at snapTol means a point is moved only when some segment is strictly closer
            // than snapTol; otherwise it is returned unchanged.
            double bestD = snapTol;
            for (int i = 0; i < br.Length - 1; i++)
            {
                // Project p onto segment br[i]-br[i+1]
                var proj = ClosestPointOnSeg(p, br[i], br[i + 1]);
                double d = p.Distance(proj);
                if (d < bestD) { bestD = d; best = proj; }
            }
            // A fresh coordinate is returned so callers do not share the projected instance.
            return best != null ? new Coordinate(best.X, best.Y) : p;
        }

        /// <summary>
        /// Splits only faces that a beam cut crosses as a through-chord.
        /// Faces without such a cut are kept intact; the number of iterations is bounded.
        /// </summary>
        private static List<Coordinate[]> SplitFacesCrossedByRealCuts(
            List<Coordinate[]> faces,
            List<NetTopologySuite.Geometries.LineString> cuts,
            NetTopologySuite.Geometries.GeometryFactory gf,
            double tol)
        {
            if (faces == null || faces.Count < 1) return faces ?? new List<Coordinate[]>();
            if (cuts == null || cuts.Count < 1) return faces;

            var q = new Queue<Coordinate[]>();
            foreach (var f in faces) if (f != null && f.Length >= 3) q.Enqueue(f);

            var out_ = new List<Coordinate[]>();
            // The budget scales with the input so that repeated re-splitting cannot loop forever;
            // with 10 faces the limit is max(64, 80) = 80 dequeues.
            int guard = 0, maxIter = Math.Max(64, faces.Count * 8);
            while (q.Count > 0 && guard++ < maxIter)
            {
                var ring = q.Dequeue();
                var facePoly = TryRingToPolygon(ring, gf);
                // Degenerate faces below 1e-6 area are passed through unsplit rather than dropped.
                if (facePoly == null || facePoly.IsEmpty || facePoly.Area < 1e-6) { out_.Add(ring); continue; }

                // Find a cut that runs through this face chord-wise; split pieces are re-queued.
                var cut = FindThroughCutOnFace(facePoly, cuts, gf, tol);
                if (cut == null) { out_.Add(ring); continue; }
                var pieces = SplitFaceWithChord(facePoly, cut, gf, tol);
                if (pieces != null && pieces.Count >= 2)
                {
                    // Pieces go back on the queue because a second beam may still cross one of
                    // them; the cut that made them no longer crosses as a chord.
                    foreach (var piece in pieces) q.Enqueue(piece);
                }
                else
                {
                    out_.Add(ring);
                }
            }
            // Drain any remaining queued rings into the output verbatim (guard budget exceeded).
            while (q.Count > 0) out_.Add(q.Dequeue());
            return out_;
        }

        /// <summary>
        /// Returns the first cut that crosses the face as a chord: its midpoint lies inside the face,
        /// away from the boundary, and both endpoints lie on the face boundary. Returns null if none.
        /// </summary>
        private static NetTopologySuite.Geometries.LineString FindThroughCutOnFace(
            NetTopologySuite.Geometries.Polygon facePoly,
            List<NetTopologySuite.Geometries.LineString> cuts,
            NetTopologySuite.Geometries.GeometryFactory gf,
            double tol)
        {
            if (facePoly == null || cuts == null || gf == null) return null;
            // Both arguments are the same, so chordTol is a fixed 0.005 regardless of tol.
            double chordTol = Math.Max(0.005, 0.005);
            double minLengthT = Math.Max(tol * 5, 0.02); // min cut length to qualify
            double minWidthT = 0;
            // Twice area over perimeter approximates the face's narrow dimension; a 4 by 1
            // rectangle gives 2*4/10 = 0.8.
            try { minWidthT = 2.0 * facePoly.Area / Math.Max(facePoly.Length, 1e-9); } catch { }
            foreach (var c in cuts)
            {
                if (c == null || c.IsEmpty || c.Length <= tol) continue;
                NetTopologySuite.Geometries.Geometry clipped;
                try { clipped = facePoly.Intersection(c); }
                catch { continue; }
                var ls = LongestLineString(clipped, gf, tol);
                // A cut that only grazes the face clips to a short or empty piece; extending it
                // along its own line lets a beam that stops just short of an edge still qualify.
                if (ls == null || ls.Length <= minLengthT)
                {
                    // Fallback: clip the cut extended along its own direction.
                    var fallback = FaceAxisClip(facePoly, c, gf, tol);
                    ls = LongestLineString(fallback, gf, tol);
                    if (ls == null || ls.Length <= minLengthT) continue;
                }
                var p0o = ls.GetCoordinateN(0);
                var p1o = ls.GetCoordinateN(ls.NumPoints - 1);
                var midO = new Coordinate((p0o.X + p1o.X) * 0.5, (p0o.Y + p1o.Y) * 0.5);
                try
                {
                    var mp = gf.CreatePoint(midO);
                    bool mIn = facePoly.Contains(mp) || facePoly.Covers(mp);
                    if (!mIn) continue;
                    if (facePoly.Boundary == null) continue;
                    double mpDist = facePoly.Boundary.Distance(mp);
                    // The midpoint threshold is at most chordTol and at least 0.002; for the
                    // 0.8-wide face above it is min(0.005, 0.12) = 0.005.
                    if (mpDist <= Math.Min(chordTol, Math.Max(minWidthT * 0.15, 0.002))) continue; // midpoint too close to boundary
                    double d0 = facePoly.Boundary.Distance(gf.CreatePoint(p0o));
                    double d1 = facePoly.Boundary.Distance(gf.CreatePoint(p1o));
                    // Both endpoints must lie on the face boundary (within chordTol)
                    if (d0 > chordTol || d1 > chordTol)
                    {
                        // Fallback: re-clip the extended chord and re-evaluate with a relaxed tolerance.
                        var ax = FaceAxisClip(facePoly, ls, gf, tol);
                        var picked = LongestLineString(ax, gf, tol);
                        if (picked == null || picked.Length <= minLengthT) continue;
                        p0o = picked.GetCoordinateN(0);
                        p1o = picked.GetCoordinateN(picked.NumPoints - 1);
                        d0 = facePoly.Boundary.Distance(gf.CreatePoint(p0o));
                        d1 = facePoly.Boundary.Distance(gf.CreatePoint(p1o));
                        // The retry accepts endpoints up to twice chordTol from the boundary, so a
                        // chord slightly short of an edge still counts.
                        if (d0 > chordTol * 2.0 || d1 > chordTol * 2.0) continue;
                        ls = picked;
                    }
                    return ls;
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Extends the line far beyond the face along its own direction and clips it to the face.
        /// </summary>
        private static NetTopologySuite.Geometries.Geometry FaceAxisClip(
            NetTopologySuite.Geometries.Polygon face,
            NetTopologySuite.Geometries.LineString ls,
            NetTopologySuite.Geometries.GeometryFactory gf, double tol)
        {
            if (face == null || ls == null || ls.NumPoints < 2) return null;
            var p0 = ls.GetCoordinateN(0);
            var p1 = ls.GetCoordinateN(ls.NumPoints - 1);
            double dx = p1.X - p0.X, dy = p1.Y - p0.Y;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len <= tol) return null;
            dx /= len; dy /= len;
            var env = face.EnvelopeInternal;
            // The extension of twice the larger side plus 1 always reaches past the face in both
            // directions.
            double ext = Math.Max(env.Width, env.Height) * 2 + 1;
            var extLs = gf.CreateLineString(new[]
            {
                new Coordinate(p0.X - dx * ext, p0.Y - dy * ext),
                new Coordinate(p1.X + dx * ext, p1.Y + dy * ext)
            });
            try { return face.Intersection(extLs); }
            catch { return null; }
        }

        /// <summary>
        /// Splits a slab face with a cut chord using a thin buffer + difference.
        /// Uses a flat-cap, mitre-join buffer.
        /// Each resulting ring is validated: area >= max(1e-6, 1% of face area) and width >= 0.002.
        /// </summary>
        private static List<Coordinate[]> SplitFaceWithChord(
            NetTopologySuite.Geometries.Polygon facePoly,
            NetTopologySuite.Geometries.LineString splitter,
            NetTopologySuite.Geometries.GeometryFactory gf,
            double tol)
        {
            // The splitter is widened into a thin strip because differencing a polygon with a line
            // leaves it in one piece; the strip width is half of tol, but never under 0.0008.
            double splitBuf = Math.Max(tol * 0.5, 0.0008);
            var bufParam = new NetTopologySuite.Operation.Buffer.BufferParameters();
            // Flat caps keep the strip from poking past the chord ends, so the face edge is not
            // notched there.
            bufParam.EndCapStyle = NetTopologySuite.Operation.Buffer.EndCapStyle.Flat;
            bufParam.JoinStyle = NetTopologySuite.Operation.Buffer.JoinStyle.Mitre;
            try
            {
                var buffered = splitter.Buffer(splitBuf, bufParam);
                if (buffered == null || buffered.IsEmpty)
                    buffered = splitter.Buffer(splitBuf);
                NetTopologySuite.Geometries.Geometry remainder;
                try
                {
                    remainder = facePoly.Difference(buffered);
                    if (remainder == null || remainder.IsEmpty) return null;
                    // Buffer(0) cleans up slivers and self-touching rings that the difference can
                    // leave; on failure the raw remainder is used.
                    try { remainder = remainder.Buffer(0); } catch { }
                }
                catch { return null; }
                var rings = new List<Coordinate[]>();
                CollectSoftRingsFromGeometry(remainder, facePoly.EnvelopeInternal, rings, tol);
                // Pieces under 1% of the face area are thrown away; for a 20 m2 face any piece
                // under 0.2 m2 is ignored.
                double minArea = Math.Max(1e-6, facePoly.Area * 0.01);
                var validRings = rings.Where(r =>
                    r != null && r.Length >= 3
                    && BeamRingArea(r) >= minArea
                    && RingCharacteristicWidth(r) >= 0.002).ToList();
                // A split counts only if it leaves at least two usable pieces; otherwise the
                // caller keeps the face whole.
                return validRings.Count >= 2 ? validRings : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Converts a Coordinate[] ring to a NTS Polygon. Returns null on failure.
        /// The ring is closed and oriented counter-clockwise.
        /// </summary>
        private static NetTopologySuite.Geometries.Polygon TryRingToPolygon(
            Coordinate[] ring,
            NetTopologySuite.Geometries.GeometryFactory gf)
        {
            try
            {
                // The input ring is expected without its closing vertex, because the first point
                // is always appended again here.
                var closed = new Coordinate[ring.Length + 1];
                for (int i = 0; i < ring.Length; i++) closed[i] = new Coordinate(ring[i]);
                closed[ring.Length] = new Coordinate(ring[0]);
                // Ensure CCW for exterior rings
                if (!NetTopologySuite.Algorithm.Orientation.IsCCW(closed))
                {
                    // Reverse interior vertices (not the duplicated closing vertex)
                    Array.Reverse(closed, 0, ring.Length);
                    closed[ring.Length] = new Coordinate(closed[0]); // re-close
                }
                var poly = gf.CreatePolygon(gf.CreateLinearRing(closed));
                if (poly == null || poly.IsEmpty) return null;
                // An invalid polygon is repaired with Buffer(0); if the result is not a single
                // Polygon the cast gives null.
                if (!poly.IsValid) { try { poly = poly.Buffer(0) as NetTopologySuite.Geometries.Polygon; } catch { } }
                return poly;
            }
            catch { return null; }
        }
    }
}
