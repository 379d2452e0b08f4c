/*
 * Turns stored column (Aamood) and beam (Jaez) reinforcement arrays into world-space centerline
 * polylines and then into tube faces for export. Collect runs the column pass before the beam
 * pass, and each pass checks the ExportOptions flags and filters. Each bar or stirrup is passed to
 * AddBar, which removes coincident nodes, closes stirrup loops and records the bar's host column
 * or beam. CollectGrouped then buckets the resulting BarPath list by host, and BuildBarBrepFaces
 * turns one BarPath into side quads and end caps. The stored arrays are read 1-based, and the only
 * shared state is the MinLenM constant.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Column longitudinal bars + stirrups polylines extracted from running <c>Aamood</c>/<c>Jaez</c> arrays.
    /// Column longitudinal bars are written as a straight segment between their two stored Z levels.
    /// </summary>
    internal static class IFCRebarGeometry
    {
        /// <summary>
        /// Distance below which two points count as the same. It is used to drop zero-length column
        /// bars, to collapse duplicate nodes, to decide whether a stirrup needs closing and to skip
        /// degenerate tube segments.
        /// </summary>
        private const double MinLenM = 1e-4;

        /// <summary>
        /// A null options gives an empty list. Column bars are added before beam bars, and that
        /// order fixes the first-seen group order in CollectGrouped.
        /// </summary>
        internal static List<BarPath> Collect(ExportOptions options)
        {
            var list = new List<BarPath>();
            if (options == null) return list;
            if (options.IncludeColumnRebar) CollectColumnBars(list, options);
            if (options.IncludeBeamRebar) CollectBeamBars(list, options);
            return list;
        }

        /// <summary>
        /// Groups every rebar and stirrup centerline by the column or beam it belongs to, in first-seen order.
        /// </summary>
        internal static List<List<BarPath>> CollectGrouped(ExportOptions options)
        {
            var all = Collect(options);
            var byKey = new Dictionary<string, List<BarPath>>(StringComparer.Ordinal);
            var order = new List<string>();
            for (var i = 0; i < all.Count; i++)
            {
                var b = all[i];
                // AddBar fills HostKey with hostKey ?? name, so the fallback to Name applies only
                // when HostKey is empty. For example, ColRebar3_1 and ColStirrup3_2 share the key
                // "Col:3" and land in one bucket.
                var key = string.IsNullOrEmpty(b.HostKey) ? b.Name : b.HostKey;
                if (!byKey.TryGetValue(key, out var bucket))
                {
                    bucket = new List<BarPath>();
                    byKey[key] = bucket;
                    order.Add(key);
                }
                bucket.Add(b);
            }
            var result = new List<List<BarPath>>(order.Count);
            for (var k = 0; k < order.Count; k++) result.Add(byKey[order[k]]);
            return result;
        }

        /// <summary>
        /// A non-null explicit filter overrides selectedOnly, so an empty filter set excludes every
        /// member. In selected-only mode, a member counts only when its first frame is positive and
        /// the bridge reports it selected as 1.
        /// </summary>
        private static bool IncludeMember(int index, HashSet<int> explicitFilter, bool selectedOnly, int frame0)
        {
            if (explicitFilter != null) return explicitFilter.Contains(index);
            if (selectedOnly) return frame0 > 0 && StructuralModelAnalysisBridge.GetFrameSelected(frame0) == 1;
            return true;
        }

        private static void CollectColumnBars(List<BarPath> list, ExportOptions options)
        {
            var selectedOnly = options.SelectedOnly;
            var withStirrups = options.IncludeStirrups;
            var filter = options.ColumnRebarIndices;
            for (var col = 1; col <= Aamood.Number; col++)
            {
                if (!JaezAamoodStoreAccess.TryGetAamood(col, out var aamood) || aamood == null) continue;
                if (aamood.SpanNumber < 1 || aamood.SpanBeams == null) continue;
                // The first span's first frame is the fallback frame for bars and stirrups whose
                // own span frame is missing; columns without a positive first frame are skipped
                // entirely.
                var frame0 = aamood.SpanBeams[1, 1];
                if (frame0 <= 0) continue;
                if (!IncludeMember(col, filter, selectedOnly, frame0)) continue;

                var nSpan = aamood.SpanNumber;
                var nRebar = aamood.ReinforcementBarNumberD;
                for (var bar = 1; bar <= nRebar; bar++)
                {
                    double diam = aamood.ReinforcementDiameterD[bar];
                    // Diameters below 1 are replaced by 8, and that value is later read as
                    // millimetres.
                    if (diam < 1) diam = 8.0;
                    var inG = aamood.ReinforcementInGroupD[bar];
                    // Groups are counted from the last span backwards. With nSpan = 3, inG = 1
                    // gives span 3 and inG = 3 gives span 1, and any result outside 1..nSpan falls
                    // back to span 1.
                    var sp = nSpan - inG + 1;
                    if (sp < 1 || sp > nSpan) sp = 1;
                    var frame = aamood.SpanBeams[sp, 1];
                    if (frame <= 0) frame = frame0;

                    // The bar's plan origin is the frame's second joint shifted by the frame's
                    // end-2 offsets. The stored X and Y values are relative to that point, while Z
                    // is used as stored.
                    var j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(frame);
                    var jx = StructuralModelAnalysisBridge.GetX(j2) + StructuralModelAnalysisBridge.GetFrameDeltaX2(frame);
                    var jy = StructuralModelAnalysisBridge.GetY(j2) + StructuralModelAnalysisBridge.GetFrameDeltaY2(frame);

                    var px = jx + aamood.ReinforcementPointXRD[bar, 1];
                    var py = jy + aamood.ReinforcementPointYRD[bar, 1];
                    var z1 = aamood.ReinforcementPointZRD[bar, 1];
                    var z2 = aamood.ReinforcementPointZRD[bar, 2];
                    // A bar whose two Z levels coincide would give a zero-length segment, so it is
                    // skipped here, before AddBar.
                    if (Math.Abs(z2 - z1) < MinLenM) continue;

                    // Min and Max make every column bar run upwards, whatever order its two Z
                    // levels were stored in.
                    AddBar(list, new Pt(px, py, Math.Min(z1, z2)), new Pt(px, py, Math.Max(z1, z2)), diam, "ColRebar" + col + "_" + bar, false, "Col:" + col, "ColRebar" + col);
                }

                if (!withStirrups) continue;

                var nStir = aamood.stirrupsNumber;
                for (var s = 1; s <= nStir; s++)
                {
                    double diam = aamood.stirrupDiameter[s];
                    if (diam < 1) diam = 8.0;
                    var nPts = aamood.stirrupPointNumbers[s];
                    if (nPts < 2) continue;
                    // Unlike longitudinal bars, stirrups index their span directly, not counted
                    // from the end; out-of-range values fall back to span 1.
                    var lv = aamood.stirrupInSpan[s];
                    if (lv < 1 || lv > nSpan) lv = 1;
                    var fr = aamood.SpanBeams[lv, 1];
                    if (fr <= 0) fr = frame0;
                    var j2 = StructuralModelAnalysisBridge.GetFrameSecondJoint(fr);
                    var ox = StructuralModelAnalysisBridge.GetX(j2) + StructuralModelAnalysisBridge.GetFrameDeltaX2(fr);
                    var oy = StructuralModelAnalysisBridge.GetY(j2) + StructuralModelAnalysisBridge.GetFrameDeltaY2(fr);
                    var raw = new List<Pt>(nPts);
                    for (var k = 1; k <= nPts; k++)
                    {
                        raw.Add(new Pt(
                            ox + aamood.stirrupPointXR[s, k],
                            oy + aamood.stirrupPointYR[s, k],
                            aamood.stirrupPointZR[s, k]));
                    }
                    // The points are passed in stored order without deduplication; AddBar removes
                    // repeated nodes and closes the loop.
                    AddBar(list, raw, diam, "ColStirrup" + col + "_" + s, true, "Col:" + col, "ColRebar" + col);
                }
            }
        }

        private static void CollectBeamBars(List<BarPath> list, ExportOptions options)
        {
            var selectedOnly = options.SelectedOnly;
            var withStirrups = options.IncludeStirrups;
            var filter = options.BeamRebarIndices;
            for (var b = 1; b <= Jaez.Number; b++)
            {
                if (!JaezAamoodStoreAccess.TryGetJaez(b, out var jaez) || jaez == null) continue;
                if (jaez.SpanBeams == null) continue;
                var frame0 = jaez.SpanBeams[1, 1];
                if (frame0 <= 0) continue;
                if (!IncludeMember(b, filter, selectedOnly, frame0)) continue;

                // The start option and first frame build a single map, which is reused through ref
                // for every bar and stirrup of this beam, to convert local coordinates to world
                // coordinates.
                var rebStart = 1;
                if (jaez.anystart != null && jaez.anystart[1] == 2) rebStart = 2;
                var map = GlJaezRebarMap.Build(frame0, rebStart);

                var nBars = jaez.ReinforcementBarNumberD;
                for (var bar = 1; bar <= nBars; bar++)
                {
                    double diam = jaez.ReinforcementDiameterD[bar];
                    if (diam < 1) diam = 8.0;
                    var nPts = 2;
                    // Without a point-count array each bar is read as two points, and any stored
                    // count below 2 is raised to 2.
                    if (jaez.ReinforcementPointNumbersD != null) nPts = jaez.ReinforcementPointNumbersD[bar];
                    if (nPts < 2) nPts = 2;
                    var raw = new List<Pt>(nPts);
                    for (var k = 1; k <= nPts; k++)
                    {
                        var x = jaez.ReinforcementPointXRD[bar, k];
                        var y = jaez.ReinforcementPointYRD[bar, k];
                        var z = jaez.ReinforcementPointZRD[bar, k];
                        GlJaezRebarMap.ToWorld(ref map, x, y, z, out var gx, out var gy, out var gz);
                        raw.Add(new Pt(gx, gy, gz));
                    }
                    AddBar(list, raw, diam, "BeamRebar" + b + "_" + bar, false, "Beam:" + b, "BeamRebar" + b);
                }

                if (!withStirrups) continue;

                var nStir = jaez.stirrupsNumber;
                for (var s = 1; s <= nStir; s++)
                {
                    double diam = jaez.stirrupDiameter[s];
                    if (diam < 1) diam = 8.0;
                    var nPts = jaez.stirrupPointNumbers[s];
                    // Stirrups with fewer than two points are skipped, whereas beam bars are
                    // padded up to two points.
                    if (nPts < 2) continue;
                    var raw = new List<Pt>(nPts);
                    for (var k = 1; k <= nPts; k++)
                    {
                        var x = jaez.stirrupPointXR[s, k];
                        var y = jaez.stirrupPointYR[s, k];
                        var z = jaez.stirrupPointZR[s, k];
                        GlJaezRebarMap.ToWorld(ref map, x, y, z, out var gx, out var gy, out var gz);
                        raw.Add(new Pt(gx, gy, gz));
                    }
                    AddBar(list, raw, diam, "BeamStirrup" + b + "_" + s, true, "Beam:" + b, "BeamRebar" + b);
                }
            }
        }

        private static void AddBar(List<BarPath> list, Pt a, Pt b, double diamMm, string name, bool isStirrup = false, string hostKey = null, string hostName = null)
        {
            AddBar(list, new List<Pt> { a, b }, diamMm, name, isStirrup, hostKey, hostName);
        }

        private static void AddBar(List<BarPath> list, List<Pt> raw, double diamMm, string name, bool isStirrup = false, string hostKey = null, string hostName = null)
        {
            // Inputs that cannot form a segment are dropped silently, so the caller gets no
            // BarPath for them.
            if (list == null || raw == null || raw.Count < 2) return;

            // stored arrays may omit closure and/or contain duplicate consecutive nodes — keep an ordered polyline.
            var pts = new List<Pt>(raw.Count + 1);
            for (var i = 0; i < raw.Count; i++)
            {
                var p = raw[i];
                if (pts.Count == 0) { pts.Add(p); continue; }
                var prev = pts[pts.Count - 1];
                // Each point is compared only with the last kept point. A chain of small steps is
                // therefore dropped until the accumulated distance reaches MinLenM.
                if (SegLen(prev.X, prev.Y, prev.Z, p.X, p.Y, p.Z) < MinLenM) continue;
                pts.Add(p);
            }
            if (pts.Count < 2) return;

            // Only stirrups with at least three distinct points are closed, and only if the last
            // point is not already on the first. For example, four square corners become five
            // points that return to the start.
            if (isStirrup && pts.Count >= 3)
            {
                var first = pts[0];
                var last = pts[pts.Count - 1];
                if (SegLen(last.X, last.Y, last.Z, first.X, first.Y, first.Z) >= MinLenM) pts.Add(first);
            }

            // When no host is given, the bar becomes its own host and forms a group of one in
            // CollectGrouped.
            list.Add(new BarPath { Points = pts, DiameterMm = diamMm, Name = name, IsStirrup = isStirrup, HostKey = hostKey ?? name, HostName = hostName ?? name });
        }

        private static double SegLen(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            var dx = x2 - x1; var dy = y2 - y1; var dz = z2 - z1;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>Tube faces (side quads plus end caps) around each segment of a bar centerline.</summary>
        internal static List<List<IFCArchExtrasGeometry.Vec3>> BuildBarBrepFaces(BarPath bar, int sides = 8)
        {
            var faces = new List<List<IFCArchExtrasGeometry.Vec3>>();
            if (bar == null || bar.Points == null || bar.Points.Count < 2) return faces;
            // Fewer than six sides is raised to six, so every tube is at least hexagonal.
            if (sides < 6) sides = 6;
            // The diameter in millimetres is halved and divided by 1000, so 16 mm gives a radius
            // of 0.008. A non-positive diameter uses 8 mm, which gives 0.004.
            var radiusM = (bar.DiameterMm > 0 ? bar.DiameterMm : 8.0) * 0.5 / 1000.0;
            if (radiusM < 1e-5) radiusM = 0.004;
            for (var i = 0; i < bar.Points.Count - 1; i++)
            {
                var p = bar.Points[i]; var q = bar.Points[i + 1];
                // Caps are added only at the first and last segment, so the tubes of neighbouring
                // segments meet at interior bends without caps.
                AppendCylinderSegment(faces, p, q, radiusM, sides, i == 0, i == bar.Points.Count - 2);
            }
            return faces;
        }

        private static void AppendCylinderSegment(List<List<IFCArchExtrasGeometry.Vec3>> faces, Pt a, Pt b, double radiusM, int sides, bool capStart, bool capEnd)
        {
            var dx = b.X - a.X; var dy = b.Y - a.Y; var dz = b.Z - a.Z;
            var len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (len < MinLenM) return;
            dx /= len; dy /= len; dz /= len;

            double ux, uy, uz;
            // For a direction that is not near vertical, u is the horizontal perpendicular (-dy,
            // dx, 0). Near vertical that vector could vanish, so the X axis is used instead.
            if (Math.Abs(dz) < 0.9) { ux = -dy; uy = dx; uz = 0; }
            else { ux = 1; uy = 0; uz = 0; }
            var ul = Math.Sqrt(ux * ux + uy * uy + uz * uz);
            if (ul < 1e-12) return;
            ux /= ul; uy /= ul; uz /= ul;

            // The cross product of the direction and u gives the second ring axis v. Together, u
            // and v sweep the ring around the segment.
            var vx = dy * uz - dz * uy;
            var vy = dz * ux - dx * uz;
            var vz = dx * uy - dy * ux;

            var ringA = new IFCArchExtrasGeometry.Vec3[sides];
            var ringB = new IFCArchExtrasGeometry.Vec3[sides];
            for (var s = 0; s < sides; s++)
            {
                // Both rings use the same offsets, so each segment is a straight prism of radius
                // radiusM around a to b.
                var ang = 2.0 * Math.PI * s / sides;
                var c = Math.Cos(ang); var sn = Math.Sin(ang);
                var ox = (ux * c + vx * sn) * radiusM;
                var oy = (uy * c + vy * sn) * radiusM;
                var oz = (uz * c + vz * sn) * radiusM;
                ringA[s] = new IFCArchExtrasGeometry.Vec3 { X = a.X + ox, Y = a.Y + oy, Z = a.Z + oz };
                ringB[s] = new IFCArchExtrasGeometry.Vec3 { X = b.X + ox, Y = b.Y + oy, Z = b.Z + oz };
            }

            for (var s = 0; s < sides; s++)
            {
                // The modulo wraps the last side back to vertex 0, closing the tube. For one
                // segment with eight sides the result is eight quads plus two caps, ten faces in
                // all.
                var n = (s + 1) % sides;
                faces.Add(new List<IFCArchExtrasGeometry.Vec3> { ringA[s], ringA[n], ringB[n], ringB[s] });
            }

            if (capStart)
            {
                var cap = new List<IFCArchExtrasGeometry.Vec3>(sides);
                // The start cap lists its ring in reverse order, so its winding is opposite to the
                // end cap's.
                for (var s = sides - 1; s >= 0; s--) cap.Add(ringA[s]);
                faces.Add(cap);
            }

            if (capEnd)
            {
                var cap = new List<IFCArchExtrasGeometry.Vec3>(sides);
                for (var s = 0; s < sides; s++) cap.Add(ringB[s]);
                faces.Add(cap);
            }
        }

        /// <summary>
        /// Plain mutable value type; copies taken from a list are independent of the stored
        /// element.
        /// </summary>
        internal struct Pt
        {
            public double X;
            public double Y;
            public double Z;

            public Pt(double x, double y, double z)
            {
                X = x; Y = y; Z = z;
            }
        }

        /// <summary>
        /// The polyline, its diameter and its host labels for one bar or stirrup, as produced by
        /// AddBar.
        /// </summary>
        internal sealed class BarPath
        {
            public List<Pt> Points;
            public double DiameterMm;
            public string Name;
            public bool IsStirrup;
            public string HostKey;
            public string HostName;

            /// <summary>
            /// Sums the straight segment lengths. For a closed stirrup this includes the closing
            /// segment that AddBar appended.
            /// </summary>
            public double LengthM()
            {
                if (Points == null || Points.Count < 2) return 0;
                double L = 0;
                for (var i = 0; i < Points.Count - 1; i++)
                {
                    var p = Points[i]; var q = Points[i + 1];
                    L += SegLen(p.X, p.Y, p.Z, q.X, q.Y, q.Z);
                }
                return L;
            }

            public double MinZ()
            {
                // Returns 0 for a missing or empty point list, which cannot be told apart from a
                // real minimum of zero.
                if (Points == null || Points.Count == 0) return 0;
                var m = Points[0].Z;
                for (var i = 1; i < Points.Count; i++) if (Points[i].Z < m) m = Points[i].Z;
                return m;
            }
        }
    }
}
