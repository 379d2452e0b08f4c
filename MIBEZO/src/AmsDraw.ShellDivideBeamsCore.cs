/*
 * Splits one shell of the analysis model into smaller slab faces along the beams that lie on its
 * level, and either stores the resulting rings in static fields or commits them through
 * CommitShellDivideRings. DivideShellsByBeamsCore drives the pipeline. It builds a validated shell
 * polygon and rebuilds it through a 1000-scale precision model, then clips beam centerlines to it.
 * Next it bridges near-miss ends, nodes all linework at pairwise segment intersections and
 * polygonizes. Faces inside the shell are kept, uncovered leftovers are restored, slivers are
 * filtered, and total coverage must pass before anything is written. Static state is shared
 * through the DivideNtsCollectOnly flag and the DivideNts* fields, and through the 1-based
 * Myglobals temp point slots.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using MIBEZO.Core.Model;

using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
namespace MIBEZO
{
    

   
    public partial class AmsDraw
    {
        /// <summary>True if every vertex of ring lies within the shell bounding box (+ margin).</summary>
        private static bool RingInsideEnvelope(Coordinate[] ring, Envelope env, double margin)
        {
            // Every vertex is tested, including a closing duplicate, and the box is widened by
            // margin on all four sides; an empty ring passes and returns true.
            for (int i = 0; i < ring.Length; i++)
            {
                double x = ring[i].X, y = ring[i].Y;
                if (x < env.MinX - margin || x > env.MaxX + margin) return false;
                if (y < env.MinY - margin || y > env.MaxY + margin) return false;
            }
            return true;
        }

        /// <summary>
        /// Validates shell vertices and writes them into the temp point slots.
        /// Rejects short or oversized rings, non-finite or extreme values and too large spans.
        /// </summary>
        private static bool TryWriteShellTempPoints(Coordinate[] ring, double Z, double tol)
        {
            // Consecutive duplicates are removed before counting, so a repeated vertex does not
            // help a ring reach the 3-vertex minimum or push it past 500.
            Coordinate[] u = DedupConsecutiveAfterRound(ring);
            if (u == null || u.Length < 3 || u.Length > 500) return false;

            double minX = double.MaxValue, maxX = double.MinValue;
            double minY = double.MaxValue, maxY = double.MinValue;
            for (int i = 0; i < u.Length; i++)
            {
                double x = u[i].X, y = u[i].Y;
                if (!IsFiniteCoord(x, y)) return false;
                // Coordinates beyond ±100000 are rejected, the same limit the shell and beam
                // readers use.
                if (Math.Abs(x) > 100000 || Math.Abs(y) > 100000) return false;
                if (Math.Abs(x) > 1e7 || Math.Abs(y) > 1e7) return false;
                if (x < minX) minX = x; if (x > maxX) maxX = x;
                if (y < minY) minY = y; if (y > maxY) maxY = y;
            }
            // Span is the larger of width and height, so a 300 by 20 ring has span 300 against
            // BeamDivideMaxSpan.
            double span = Math.Max(maxX - minX, maxY - minY);
            if (span > BeamDivideMaxSpan) return false;

            // The count is set before the slots are filled; vertices go to slots 1..Count, slot 0
            // is not written, and every vertex gets the same Z.
            Myglobals.PointNumbersTemp = u.Length;
            for (int i = 0; i < u.Length; i++)
            {
                Myglobals.PointXTemp[i + 1] = u[i].X;
                Myglobals.PointYTemp[i + 1] = u[i].Y;
                Myglobals.PointZTemp[i + 1] = Z;
            }
            return true;
        }

        /// <summary>
        /// Rejects NaN and both infinities on either axis.
        /// </summary>
        private static bool IsFiniteCoord(double x, double y)
        {
            return !double.IsNaN(x) && !double.IsNaN(y) &&
                   !double.IsInfinity(x) && !double.IsInfinity(y);
        }

        public static void DivideShellsByBeamsCore(int ioh, int hala)
        {
            // Only shells of type 1 are divided; the level Z is taken from the shell's first
            // joint, rounded the same way as the beam joints compared against it later.
            if (StructuralModelAnalysisBridge.GetShellType(ioh) != 1) return;
            double Z = Math.Round(StructuralModelAnalysisBridge.GetZ(StructuralModelAnalysisBridge.GetShellJointNo(ioh, 1)), rounding);
            int N = StructuralModelAnalysisBridge.GetShellPointNumbers(ioh);
            if (N < 3) return;

            try
            {
                // --- 1. Shell polygon (planar, validated — no fan artifacts); vertices from analysis model ---
                Polygon shellPoly;
                string reason;
                // On refusal the reason is only logged and the shell is left unchanged.
                if (!TryBuildSaneShellPolygon(ioh, N, out shellPoly, out reason))
                {
                    System.Diagnostics.Debug.WriteLine("DivideShellsByBeamsCore refuse: " + reason);
                    return;
                }
                // Area and envelope come from the validated polygon before snapping and are the
                // reference for the coverage test further down.
                double shellArea = shellPoly.Area;
                Envelope shellEnv = shellPoly.EnvelopeInternal;

                // A scale of 1000 keeps three decimals; the shell is rebuilt through SnapCoords
                // with this model, and every later cut and face is created by gf on the same
                // model.
                var prec = new PrecisionModel(1000.0);
                var gf = new GeometryFactory(prec);
                Polygon shell = gf.CreatePolygon(gf.CreateLinearRing(SnapCoords(shellPoly.ExteriorRing.Coordinates, prec)));

                // --- 2. Beam segments clipped to shell ---
                List<LineString> cuts = CollectActualBeamSegmentCuts(Z, hala, shell, gf, 0.001);
                // With no beam crossing the shell there is nothing to split along.
                if (cuts.Count < 1)
                    return;

                // Ends within 0.005 of a shell vertex or another cut end are pulled onto it, so
                // the polygonizer sees connected nodes.
                cuts = BridgeBeamEndsToNearbyNodes(cuts, shell, gf, 0.005);
                // Any exception from KeepInteriorCuts or ExtendCutEndsBy is swallowed and cuts
                // keeps whatever was last assigned: the bridged set if the first call threw, the
                // kept set if the second did.
                try
                {
                    cuts = KeepInteriorCuts(cuts, shell, gf, 0.001);
                    if (cuts.Count < 1)
                        return;
                    cuts = ExtendCutEndsBy(cuts, shell, gf, 0.001, 0.005);
                }
                catch { }

                // --- 3. Faces from beam graph (shell edges + cuts) ---
                var faceParts = BuildFacesFromShellAndCuts(shell, cuts, gf, 0.001);
                // A single face means the cuts did not split the shell, so dividing would only
                // replace it with itself.
                if (faceParts.Count < 2)
                {
                    System.Diagnostics.Debug.WriteLine("DivideShellsByBeamsCore: only " + faceParts.Count + " face(s) after polygonize");
                    return;
                }

                // validParts and rings stay index-aligned; validParts feeds the missing-area
                // union, while rings is what gets committed.
                var validParts = new List<Polygon>();
                var rings      = new List<Coordinate[]>();
                foreach (var f in faceParts)
                {
                    // Faces under 0.001 area, or not judged part of the shell by
                    // FaceBelongsToShell, are dropped, and so are faces whose cleaned ring comes
                    // back null.
                    if (f == null || f.IsEmpty || f.Area < 0.001)
                        continue;
                    if (!FaceBelongsToShell(f, shell, shellEnv, 0.001))
                        continue;
                    Coordinate[] ring = CleanRingCoords(f.ExteriorRing.Coordinates, 0.001);
                    if (ring == null)
                        continue;
                    validParts.Add(f);
                    rings.Add(ring);
                }

                // Shell area not covered by any accepted face is added back as extra rings, so an
                // open or cantilever edge strip is not lost; duplicates this may create are
                // removed by the next call.
                AppendMissingShellRings(shell, validParts, rings, shellEnv, 0.001);
                rings = DedupBeamRings(rings);

                // The shell's characteristic width is the yardstick for deciding whether a ring is
                // too slim; if cleaning fails, the raw exterior coordinates are used instead.
                Coordinate[] shellRingForSlim = CleanRingCoords(shell.ExteriorRing.Coordinates, 0.001);
                double shellWidthForSlim = RingCharacteristicWidth(
                    shellRingForSlim ?? shell.ExteriorRing.Coordinates);

                double dropSlim;
                // dropSlim receives the area of rings removed as slim, so the coverage test can
                // tolerate it.
                rings = FilterUsefulSlabRings(rings, out dropSlim, shellWidthForSlim);
                if (rings.Count < 2)
                    return;

                // Coverage example for shellArea 100: kept rings summing to 90 with dropSlim 6
                // pass (96 ≥ 95 and 90 ≥ 88); a sum of 87 fails whatever dropSlim is, and so does
                // 93 with dropSlim 1.
                double sumArea = 0;
                for (int k = 0; k < rings.Count; k++)
                    sumArea += BeamRingArea(rings[k]);

                // Accepted pieces must cover the whole face (plus small tolerance for filtered sliver walls)
                if (sumArea + dropSlim < shellArea * 0.95 || sumArea < shellArea * 0.88)
                {
                    System.Diagnostics.Debug.WriteLine("DivideShellsByBeamsCore: coverage " +
                        sumArea + " / " + shellArea + " dropSlim=" + dropSlim);
                    return;
                }

                // In collect-only mode the rings, area and Z are published through static fields
                // for the caller, and the model is not changed.
                if (DivideNtsCollectOnly)
                {
                    DivideNtsCollectedRings = rings;
                    DivideNtsShellArea = shellArea;
                    DivideNtsShellZ = Z;
                    return;
                }

                // Reached only when at least two rings passed coverage.
                CommitShellDivideRings(ioh, rings, Z, false);
            }
            catch (OverflowException)
            {
                // Restore the shell's selection state before rethrowing.
                try
                {
                    // If the shell was left in selection state 3, it is set back to 1 and
                    // committed before the overflow propagates; failures during this restore are
                    // ignored so the original exception still surfaces.
                    if (StructuralModelAnalysisBridge.GetShellSelected(ioh) == 3)
                    {
                        StructuralModelAnalysisBridge.SetShellSelected(ioh, 1);
                        StructuralModelMutationService.CommitShell(ioh);
                    }
                }
                catch
                {
                }
                // Only OverflowException leaves this method; every other exception is logged and
                // swallowed.
                throw;
            }
            catch (Exception ex)
            {
                // Other failures leave the shell unchanged, apart from anything already done by a
                // call that threw.
                System.Diagnostics.Debug.WriteLine("DivideShellsByBeamsCore: " + ex.Message);
            }
        }

        /// <summary>
        /// Restores shell faces that were not covered by polygonized beam cuts.
        /// This preserves cantilever/open perimeter rings instead of silently dropping load.
        /// </summary>
        private static void AppendMissingShellRings(Polygon shell, List<Polygon> accepted,
            List<Coordinate[]> rings, Envelope shellEnv, double tol)
        {
            // With no accepted faces nothing is restored, so an undivided shell never gets itself
            // appended as a ring.
            if (accepted == null || accepted.Count == 0) return;
            try
            {
                // Faces are unioned one at a time into the covered area.
                Geometry covered = accepted[0];
                for (int i = 1; i < accepted.Count; i++) covered = covered.Union(accepted[i]);
                // The difference can be a Polygon, a MultiPolygon or a mixed collection; the
                // recursive helper handles each form.
                Geometry missing = shell.Difference(covered);
                if (missing == null || missing.IsEmpty) return;
                // If the union or difference throws, the error is logged and rings keeps only what
                // was appended before the failure.
                AppendPolygonsFromGeometry(missing, shell, shellEnv, rings, tol);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("AppendMissingShellRings: " + ex.Message);
            }
        }

        private static void AppendPolygonsFromGeometry(Geometry g, Polygon shell,
            Envelope shellEnv, List<Coordinate[]> rings, double tol)
        {
            // Recurses through collections and appends each qualifying polygon's cleaned exterior
            // ring; holes are ignored and non-polygon parts fall through every branch.
            if (g == null || g.IsEmpty) return;
            var p = g as Polygon;
            if (p != null)
            {
                // Pieces under 0.001 area are treated as noise from the overlay.
                if (p.Area < 0.001) return;
                Coordinate[] ring = CleanRingCoords(p.ExteriorRing.Coordinates, tol);
                if (ring == null) return;
                // The shell's characteristic width is recomputed here the same way as in the core,
                // and IsUsefulSlabRing checks the piece against it.
                if (!IsUsefulSlabRing(ring, RingCharacteristicWidth(
                        CleanRingCoords(shell.ExteriorRing.Coordinates, 0.001) ?? shell.ExteriorRing.Coordinates)))
                    return;
                // A vertex that is not finite, or that lies more than 1.0 outside the shell
                // envelope, drops the whole piece.
                for (int i = 0; i < ring.Length; i++)
                {
                    if (!Finite(ring[i].X, ring[i].Y)) return;
                    if (ring[i].X < shellEnv.MinX - 1.0 || ring[i].X > shellEnv.MaxX + 1.0) return;
                    if (ring[i].Y < shellEnv.MinY - 1.0 || ring[i].Y > shellEnv.MaxY + 1.0) return;
                }
                rings.Add(ring);
                return;
            }
            // MultiPolygon is checked before the general collection; both branches recurse into
            // every member.
            var mp = g as MultiPolygon;
            if (mp != null)
            {
                for (int i = 0; i < mp.NumGeometries; i++)
                    AppendPolygonsFromGeometry(mp.GetGeometryN(i), shell, shellEnv, rings, tol);
                return;
            }
            var gc = g as GeometryCollection;
            if (gc != null)
            {
                for (int i = 0; i < gc.NumGeometries; i++)
                    AppendPolygonsFromGeometry(gc.GetGeometryN(i), shell, shellEnv, rings, tol);
            }
        }

        /// <summary>
        /// Builds a validated planar polygon from the shell's vertices. Rejects extreme vertices,
        /// oversized spans, fan-tip outliers and degenerate or fan-like areas.
        /// </summary>
        public static bool TryBuildSaneShellPolygon(int ioh, int N, out Polygon shellPoly, out string reason)
        {
            // Outputs are cleared first, so callers see null shellPoly on every false return and
            // null reason on success.
            shellPoly = null;
            reason = null;

            // N vertices plus a closing copy of the first, as the linear ring requires.
            var ring = new Coordinate[N + 1];
            double minX = double.MaxValue, maxX = double.MinValue;
            double minY = double.MaxValue, maxY = double.MinValue;
            double sumX = 0, sumY = 0;

            // Shell joints are numbered from 1, and each coordinate is rounded before checking and
            // storing.
            for (int i = 1; i <= N; i++)
            {
                int jo = StructuralModelAnalysisBridge.GetShellJointNo(ioh, i);
                double x = Math.Round(StructuralModelAnalysisBridge.GetX(jo), rounding);
                double y = Math.Round(StructuralModelAnalysisBridge.GetY(jo), rounding);
                if (!Finite(x, y) || Math.Abs(x) > 100000 || Math.Abs(y) > 100000)
                {
                    reason = "shell has non-finite or extreme vertex";
                    return false;
                }
                ring[i - 1] = new Coordinate(x, y);
                if (x < minX) minX = x; if (x > maxX) maxX = x;
                if (y < minY) minY = y; if (y > maxY) maxY = y;
                sumX += x; sumY += y;
            }
            // Closes the ring on the first vertex.
            ring[N] = new Coordinate(ring[0].X, ring[0].Y);

            // The plain vertex average, not the area centroid, is used as the reference point for
            // outlier detection.
            double avgX = sumX / N, avgY = sumY / N;
            double envSpan = Math.Max(maxX - minX, maxY - minY);
            if (envSpan > BeamDivideMaxSpan)
            {
                reason = "shell envelope span too large (corrupted geometry?)";
                return false;
            }

            // Each vertex's distance from the vertex average, with meanDist as their mean.
            var distFromAvg = new double[N];
            double meanDist = 0;
            for (int i = 0; i < N; i++)
            {
                distFromAvg[i] = ring[i].Distance(new Coordinate(avgX, avgY));
                meanDist += distFromAvg[i];
            }
            meanDist /= N;

            // Fan cone tips sit far from the vertex average
            for (int i = 0; i < N; i++)
            {
                // A vertex counts as a fan tip only if both tests hold. For a 10 by 10 square, the
                // corners sit about 7.07 from the average and the threshold is max(50, 56.6) =
                // 56.6, so no corner is flagged. A far spike must also exceed 0.9 of the envelope
                // span.
                if (distFromAvg[i] > Math.Max(50.0, meanDist * 8.0) && distFromAvg[i] > envSpan * 0.9)
                {
                    reason = "shell has outlier vertex (fan tip)";
                    return false;
                }
            }

            // Ensure CCW orientation
            if (!NetTopologySuite.Algorithm.Orientation.IsCCW(ring))
            {
                // Only the first N entries are reversed, and the closing point is rewritten to
                // match the new first vertex.
                Array.Reverse(ring, 0, N);
                ring[N] = new Coordinate(ring[0].X, ring[0].Y);
            }

            try
            {
                var gf = NetTopologySuite.Geometries.GeometryFactory.Default;
                var poly = gf.CreatePolygon(gf.CreateLinearRing(ring));
                // Anything under 1e-4 area counts as degenerate.
                if (poly == null || poly.IsEmpty || poly.Area < 1e-4)
                {
                    reason = "degenerate shell area";
                    return false;
                }
                if (!poly.IsValid)
                {
                    // An invalid ring is repaired by a zero-width buffer, but the result is
                    // accepted only when it is a single Polygon with real area; a MultiPolygon
                    // result is refused.
                    var buffered = poly.Buffer(0.0);
                    var valid = buffered as Polygon;
                    if (valid == null || valid.Area < 1e-4)
                    {
                        reason = "invalid shell polygon";
                        return false;
                    }
                    poly = valid;
                }
                // The bounding-box area of the raw vertices, floored at 1e-9. For a 100 by 100
                // envelope, a polygon under 200 area (2%) is refused, but only when the span
                // exceeds 20.
                double unionArea = Math.Max(1e-9, (maxX - minX) * (maxY - minY));
                if (poly.Area < unionArea * 0.02 && envSpan > 20.0)
                {
                    reason = "shell area too small vs envelope (likely fan)";
                    return false;
                }
                shellPoly = poly;
                return true;
            }
            catch (Exception ex)
            {
                // NTS construction errors, such as a ring with too few points, are reported as the
                // reason instead of thrown.
                reason = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Clips the centerlines of beams on the shell's level to the shell polygon.
        /// </summary>
        private static List<LineString> CollectActualBeamSegmentCuts(double Z, int hala,
            Polygon shell, GeometryFactory gf, double tol)
        {
            var cuts = new List<LineString>();
            // Frames are numbered 1..nFr.
            int nFr = StructuralModelAnalysisBridge.GetFrameCount();
            for (int ifr = 1; ifr <= nFr; ifr++)
            {
                // Only frames of type 1 are taken. When hala is 0, a frame must also have
                // visibility 0 and selection 1.
                if (StructuralModelAnalysisBridge.GetFrameType(ifr) != 1) continue;
                if (hala == 0)
                {
                    if (StructuralModelAnalysisBridge.GetFrameVisible(ifr) != 0) continue;
                    if (StructuralModelAnalysisBridge.GetFrameSelected(ifr) != 1) continue;
                }

                int jt1 = StructuralModelAnalysisBridge.GetFrameFirstJoint(ifr);
                int jt2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(ifr);
                // The level is tested on the first joint only, by exact equality of rounded
                // values, so Z must be rounded with the same rounding.
                if (Math.Round(StructuralModelAnalysisBridge.GetZ(jt1), rounding) != Z) continue;

                double x1 = Math.Round(StructuralModelAnalysisBridge.GetX(jt1), rounding);
                double y1 = Math.Round(StructuralModelAnalysisBridge.GetY(jt1), rounding);
                double x2 = Math.Round(StructuralModelAnalysisBridge.GetX(jt2), rounding);
                double y2 = Math.Round(StructuralModelAnalysisBridge.GetY(jt2), rounding);
                // Beam ends are checked with the same finiteness and ±100000 limits as shell
                // vertices.
                if (!Finite(x1, y1) || !Finite(x2, y2)) continue;
                if (Math.Abs(x1) > 100000 || Math.Abs(y1) > 100000 || Math.Abs(x2) > 100000 || Math.Abs(y2) > 100000)
                    continue;

                var a = new Coordinate(x1, y1);
                var b = new Coordinate(x2, y2);
                // Beams no longer than tol are skipped as points.
                if (a.Distance(b) <= tol) continue;

                var line = gf.CreateLineString(new[] { a, b });
                Geometry hit;
                // A beam whose intersection throws is skipped rather than aborting the whole
                // shell.
                try { hit = line.Intersection(shell); }
                catch { continue; }
                AppendLineStrings(hit, cuts, gf, tol);
            }
            // The clipped pieces are collected by AppendLineStrings from whatever the intersection
            // returned, and duplicates within tol are removed.
            return DedupLineStrings(cuts, tol);
        }

        /// <summary>
        /// Short beam overhangs often stop just outside a shell boundary by a few millimeters.
        /// Clipping leaves those ends disconnected, and the polygon graph cannot split through a
        /// dangling endpoint.  Snap an end to the nearest node within the bridge tolerance that
        /// lies ahead of it along the beam direction.
        /// </summary>
        private static List<LineString> BridgeBeamEndsToNearbyNodes(List<LineString> cuts,
            Polygon shell, GeometryFactory gf, double bridgeTol)
        {
            // Candidate nodes are the shell vertices, without the closing duplicate, plus both
            // ends of every cut.
            var nodes = new List<Coordinate>();
            var ring = shell.ExteriorRing.Coordinates;
            for (int i = 0; i < ring.Length - 1; i++) nodes.Add(new Coordinate(ring[i]));
            foreach (var c in cuts)
            {
                if (c == null || c.NumPoints < 2) continue;
                nodes.Add(new Coordinate(c.GetCoordinateN(0)));
                nodes.Add(new Coordinate(c.GetCoordinateN(c.NumPoints - 1)));
            }

            // Each cut is reduced to a single straight segment between its possibly snapped first
            // and last points.
            var bridged = new List<LineString>();
            foreach (var c in cuts)
            {
                if (c == null || c.NumPoints < 2) continue;
                var a = new Coordinate(c.GetCoordinateN(0));
                var b = new Coordinate(c.GetCoordinateN(c.NumPoints - 1));
                // b is snapped using the already-snapped a as its direction reference.
                a = SnapEndToNode(a, b, nodes, bridgeTol);
                b = SnapEndToNode(b, a, nodes, bridgeTol);
                // Cuts that collapse below 0.25 of the tolerance after snapping are dropped; with
                // 0.005 that is 0.00125.
                if (a.Distance(b) <= bridgeTol * 0.25) continue;
                bridged.Add(gf.CreateLineString(new[] { a, b }));
            }
            // Duplicates are removed at 0.05 of the tolerance, so two cuts snapped onto the same
            // nodes merge.
            return DedupLineStrings(bridged, bridgeTol * 0.05);
        }

        private static Coordinate SnapEndToNode(Coordinate end, Coordinate other,
            List<Coordinate> nodes, double bridgeTol)
        {
            // Starts from the end itself with the search radius equal to bridgeTol, so only nodes
            // strictly nearer than the best so far can replace it.
            var best = end;
            double bestD = bridgeTol;
            for (int i = 0; i < nodes.Count; i++)
            {
                var n = nodes[i];
                double d = end.Distance(n);
                // A node at distance 1e-12 or less is the end's own entry in the node list and is
                // ignored.
                if (d <= 1e-12 || d > bestD) continue;

                // The direction runs from other toward end, so forward means continuing past the
                // end along the beam.
                double vx = end.X - other.X, vy = end.Y - other.Y;
                double vLen = Math.Sqrt(vx * vx + vy * vy);
                if (vLen < 1e-12) continue;
                vx /= vLen; vy /= vLen;
                double nx = n.X - end.X, ny = n.Y - end.Y;
                double forward = nx * vx + ny * vy;
                double lateral = Math.Abs(nx * vy - ny * vx);
                // With bridgeTol 0.005, a node may sit at most 0.0025 behind the end and 0.00375
                // to the side. Example: end (5,0) on a beam from (0,0), node (5.004,0.001): d ≈
                // 0.0041, forward 0.004, lateral 0.001, so it is accepted.
                if (forward < -bridgeTol * 0.5) continue;
                if (lateral > bridgeTol * 0.75) continue;
                bestD = d;
                best = n;
            }
            // A fresh coordinate is returned, so the cut never shares an instance with the node
            // list.
            return new Coordinate(best.X, best.Y);
        }

        /// <summary>
        /// Builds faces from the shell edges and beam cuts: the linework is noded at explicit
        /// 2D segment intersections and polygonized; faces whose interior point lies in the
        /// shell are kept.
        /// </summary>
        private static List<Polygon> BuildFacesFromShellAndCuts(Polygon shell, List<LineString> cuts,
            GeometryFactory gf, double tol)
        {
            var faces = new List<Polygon>();
            var lines = new List<LineString>();
            var ringC = shell.ExteriorRing.Coordinates;
            // Shell edges no longer than tol are left out of the linework.
            for (int i = 0; i < ringC.Length - 1; i++)
            {
                if (ringC[i].Distance(ringC[i + 1]) <= tol) continue;
                lines.Add(gf.CreateLineString(new[] { new Coordinate(ringC[i]), new Coordinate(ringC[i + 1]) }));
            }
            lines.AddRange(cuts);

            // Nodes all edges and cuts against each other so the polygonizer receives split lines.
            var noded = NodeLineworkExplicit(lines, gf, tol);
            // Fewer than three noded lines cannot enclose a face.
            if (noded.Count < 3) return faces;

            try
            {
                // The unary union merges the noded lines; FlattenLines then turns the result into
                // the flat list the Polygonizer is fed.
                var union = NetTopologySuite.Operation.Union.UnaryUnionOp.Union(
                    noded.Cast<Geometry>().ToList());
                var flat = new List<Geometry>();
                FlattenLines(union, flat, tol);
                var polygonizer = new NetTopologySuite.Operation.Polygonize.Polygonizer();
                polygonizer.Add(flat);
                // Faces under 1e-3 area are skipped as slivers.
                foreach (Geometry pg in polygonizer.GetPolygons())
                {
                    var poly = pg as Polygon;
                    if (poly == null || poly.IsEmpty || poly.Area < 1e-3) continue;

                    Point probe = null;
                    // A face whose interior point cannot be computed is skipped.
                    try { probe = poly.InteriorPoint; }
                    catch { }
                    if (probe == null)
                        continue;

                    // A face is kept if its interior point is covered by the shell or lies within
                    // twice tol of it.
                    var insidePt = shell.Covers(probe)
                        || shell.Contains(probe)
                        || shell.Distance(probe) <= tol * 2;
                    if (!insidePt)
                        continue;

                    faces.Add(poly);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("BuildFacesFromShellAndCuts: " + ex.Message);
            }
            return faces;
        }

        private static List<LineString> NodeLineworkExplicit(List<LineString> lines,
            GeometryFactory gf, double tol)
        {
            // Lines are broken into two-point segments, and segments no longer than tol are
            // dropped.
            var segs = new List<Coordinate[]>();
            foreach (var ln in lines)
            {
                if (ln == null || ln.IsEmpty) continue;
                var c = ln.Coordinates;
                for (int i = 0; i < c.Length - 1; i++)
                {
                    if (c[i].Distance(c[i + 1]) <= tol) continue;
                    segs.Add(new[] { new Coordinate(c[i]), new Coordinate(c[i + 1]) });
                }
            }

            // Each segment's split-point list starts with its own two endpoints.
            int n = segs.Count;
            var pts = new List<Coordinate>[n];
            for (int i = 0; i < n; i++)
                pts[i] = new List<Coordinate> { segs[i][0], segs[i][1] };

            // Find all segment-segment crossings. Touching at endpoints also counts,
            // which is what joins long beams to shell edges / cut lines.
            for (int i = 0; i < n; i++)
            {
                // Every pair is tested once, O(n²); a hit is recorded on both segments, merged
                // with any point already within tol.
                for (int j = i + 1; j < n; j++)
                {
                    Coordinate hit;
                    if (!TrySegmentIntersection(segs[i][0], segs[i][1], segs[j][0], segs[j][1], tol, out hit))
                        continue;
                    AddUniquePoint(pts[i], hit, tol);
                    AddUniquePoint(pts[j], hit, tol);
                }
            }

            var split = new List<LineString>();
            for (int i = 0; i < n; i++)
            {
                var a0 = segs[i][0];
                // Points are ordered by distance from the segment start and consecutive pairs
                // become pieces. Example: (0,0)-(4,0) with hits (1,0) and (3,0) gives three
                // pieces.
                var ordered = pts[i].OrderBy(p => p.Distance(a0)).ToList();
                for (int k = 0; k < ordered.Count - 1; k++)
                {
                    if (ordered[k].Distance(ordered[k + 1]) <= tol) continue;
                    split.Add(gf.CreateLineString(new[] {
                        new Coordinate(ordered[k]),
                        new Coordinate(ordered[k + 1]) }));
                }
            }
            // A segment shared by two input lines would produce duplicate pieces; these are
            // removed here.
            var clean = DedupLineStrings(split, tol);
            return clean;
        }

        /// <summary>
        /// 2D segment-segment intersection with segment ranges. Parallel and collinear
        /// segments are not intersected.
        /// </summary>
        private static bool TrySegmentIntersection(Coordinate a, Coordinate b, Coordinate c, Coordinate d,
            double tol, out Coordinate hit)
        {
            hit = null;
            // Boxes that are more than tol apart are rejected before the cross products are
            // computed.
            double minAx = Math.Min(a.X, b.X), maxAx = Math.Max(a.X, b.X);
            double minAy = Math.Min(a.Y, b.Y), maxAy = Math.Max(a.Y, b.Y);
            double minCx = Math.Min(c.X, d.X), maxCx = Math.Max(c.X, d.X);
            double minCy = Math.Min(c.Y, d.Y), maxCy = Math.Max(c.Y, d.Y);
            if (maxAx < minCx - tol || maxCx < minAx - tol) return false;
            if (maxAy < minCy - tol || maxCy < minAy - tol) return false;

            // Parametric form: a + t·r and c + u·s.
            double rX = b.X - a.X, rY = b.Y - a.Y;
            double sX = d.X - c.X, sY = d.Y - c.Y;
            // den is the 2D cross product of r and s; near zero means the two directions are
            // parallel.
            double den = rX * sY - rY * sX;
            if (Math.Abs(den) < 1e-18)
            {
                // Parallel or collinear: no overlap nodes are created.
                return false;
            }

            // Example: a=(0,0), b=(2,0), c=(1,-1), d=(1,1) gives r=(2,0), s=(0,2), den=4, t=0.5
            // and u=0.5, so the hit is (1,0).
            double qpx = c.X - a.X, qpy = c.Y - a.Y;
            double t = (qpx * sY - qpy * sX) / den;
            double u = (qpx * rY - qpy * rX) / den;
            const double eps = 1e-9;
            // The 1e-9 slack lets endpoint touches (t or u of 0 or 1) count as hits.
            if (t < -eps || t > 1.0 + eps || u < -eps || u > 1.0 + eps) return false;

            // t is clamped so the hit never lies beyond segment a-b.
            t = Math.Max(0.0, Math.Min(1.0, t));
            hit = new Coordinate(a.X + t * rX, a.Y + t * rY);
            return Finite(hit.X, hit.Y);
        }

        /// <summary>
        /// The first point within tol wins, so a hit close to an endpoint merges into it instead of
        /// creating a piece shorter than tol.
        /// </summary>
        private static void AddUniquePoint(List<Coordinate> list, Coordinate p, double tol)
        {
            for (int i = 0; i < list.Count; i++)
                if (list[i].Distance(p) <= tol) return;
            list.Add(p);
        }
    }


}
