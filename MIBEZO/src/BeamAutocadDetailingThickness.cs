/*
 * Turns rebar centerlines into drawing geometry that shows real bar thickness, as AutoCAD entities
 * through a dynamic model space or as DXF entities through BeamDxfDocument. For a straight or bent
 * bar, the points are mapped to CAD coordinates, their corners are smoothed, and the path is
 * offset by half the diameter into left and right sides. The strip fillers then cover that band
 * with four-point solids between consecutive side points and close both ends with half-disk caps.
 * A stirrup's rounded centerline is offset into a closed ring and filled with wrapping quads, then
 * gets a rounded lightweight-polyline outline and closing hooks drawn as short filled strips. The
 * class is static, and its methods share no state.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Beam detailing at <b>bar diameters</b>: elevation ticks, filled bar strips and filled stirrups — DXF + AutoCAD.
    /// </summary>
    public static class BeamAutocadDetailingThickness
    {
        /// <summary>
        /// Left/right outlines of a bar strip offset by half the bar diameter (0.5·d·zoom), plus the two end caps.
        /// The bar is placed on the CAD row <paramref name="yRowCad"/>.
        /// </summary>
        public static bool TryBuildStripOutlines(ReinforcementBars bar, double startX, double startY, double zoome,
            double yRowCad, double zRunCad, out double[] leftXy, out double[] rightXy,
            out double[] endCapStartXy, out double[] endCapEndXy)
        {
            // The caps stay null unless both sides have points, so a caller can tell a band
            // without caps from a band with caps.
            endCapStartXy = endCapEndXy = null;
            // Only the two sides are used here; the highlight polyline and the half width from
            // TryBuildStripSides are discarded.
            if (!TryBuildStripSides(bar, startX, startY, zoome, yRowCad, zRunCad, out var ls, out var rs,
                    out _, out _))
            {
                leftXy = rightXy = null;
                return false;
            }
            // FlattenXy drops z and interleaves coordinates as x0, y0, x1, y1, and so on. It
            // returns null for fewer than two points.
            leftXy = FlattenXy(ls);
            rightXy = FlattenXy(rs);
            if (leftXy == null || rightXy == null) return false;
            // CullNear can remove different points from each side, so the left and right counts
            // are tracked separately.
            int n = ls.Count;
            int m = rs.Count;
            if (n >= 1 && m >= 1)
            {
                // Each cap is one segment stored as left x, left y, right x, right y: the start
                // cap joins the first points of both sides and the end cap joins the last points.
                endCapStartXy = new[] { ls[0][0], ls[0][1], rs[0][0], rs[0][1] };
                endCapEndXy = new[] { ls[n - 1][0], ls[n - 1][1], rs[m - 1][0], rs[m - 1][1] };
            }
            return true;
        }

        /// <summary>Left/right + highlight polylines (raw) so AutoCAD can use LinearFill like the stirrup.</summary>
        public static bool TryBuildStripSides(ReinforcementBars bar, double startX, double startY, double zoome,
            double yRowCad, double zRunCad,
            out List<double[]> left, out List<double[]> right, out List<double[]> highlight, out double halfCad)
        {
            // The out values are cleared first so that every early return leaves them null and
            // zero.
            left = right = highlight = null;
            halfCad = 0;
            // A bar needs at least two points, and a zoom near zero would collapse the whole
            // strip.
            if (bar == null || bar.PointNumbers < 2 || zoome < 1e-9) return false;

            int n = bar.PointNumbers;
            var cad = new List<double[]>(n);
            // PointXR and PointZR are read 1-based, from index 1 to PointNumbers.
            for (int i = 1; i <= n; i++)
            {
                double px = startX + bar.PointXR[i] * zoome;
                double py = startY - bar.PointZR[i] * zoome;
                // py puts design Z downward from startY, then the offset moves a point at height
                // zRunCad onto yRowCad. Example: startY 10, Z 0.2, zoom 50 gives py 0; with
                // zRunCad 0 and yRowCad -5, yC is -5.
                double yC = yRowCad + (py - zRunCad);
                cad.Add(new[] { px, yC, 0.0 });
            }
            // Diameter in mm becomes metres, with a default of 12 mm when it is not positive.
            // Example: 16 mm at zoom 50 gives barR 0.016 and halfCad 0.4.
            double barR = (bar.Diameter > 0 ? bar.Diameter : 12) / 1000.0;
            halfCad = 0.5 * barR * zoome;
            // The floor keeps the offset above the 1e-12 cutoff in TryOffsetOpenPolyline, so a
            // tiny diameter still yields a band.
            if (halfCad < 1e-5) halfCad = 1e-5;
            // The corner size is the larger of twice the diameter and 0.012, scaled. Example: 16
            // mm at zoom 50 gives max(0.032, 0.012) × 50 = 1.6.
            double corner = Math.Max(2.0 * barR, 0.012) * zoome;
            var center = GlRebarGeometry.SmoothPolylineCorners(cad, corner, 12);
            // If smoothing yields nothing usable, the raw mapped points serve as the centerline.
            if (center == null || center.Count < 2) center = cad;

            if (!TryOffsetOpenPolyline(center, halfCad, out left, out right)) return false;
            // The highlight uses 35% of the half width, and only its left side is kept. If this
            // offset fails, the strip still succeeds without a highlight.
            if (!TryOffsetOpenPolyline(center, halfCad * 0.35, out highlight, out _))
                highlight = null;
            // The sides are checked again because CullNear may have shortened them below two
            // points.
            return left.Count >= 2 && right.Count >= 2;
        }

        /// <summary>Vertical elevation tick with real bar diameter (if known) else 1 mm band.</summary>
        public static void DrawElevationStirrupTickCad(dynamic modelSpace, string layer, object color,
            double x, double y1, double y2, double diameterMm, double zoome, bool withThickness)
        {
            if (modelSpace == null) return;
            // A plain line is drawn when thickness is off, the diameter is under 1 mm or the zoom
            // is near zero.
            if (!withThickness || diameterMm < 1 || zoome < 1e-9)
            {
                // COM errors are swallowed: a failed AddLine draws nothing, and a failed layer or
                // color set leaves the line with its defaults.
                try
                {
                    double[] a = { x, y1, 0 };
                    double[] b = { x, y2, 0 };
                    dynamic ln = modelSpace.AddLine(a, b);
                    try
                    {
                        if (!string.IsNullOrEmpty(layer)) ln.Layer = layer;
                        ln.color = color;
                    }
                    catch { /* ignore */ }
                }
                catch { /* ignore */ }
                return;
            }

            // Example: a 10 mm bar at zoom 50 gives halfCad 0.25, so the tick spans from x - 0.25
            // to x + 0.25.
            double halfCad = 0.5 * (diameterMm / 1000.0) * zoome;
            if (halfCad < 1e-5) halfCad = 1e-5;
            // Two-point sides become one quad plus a half-disk cap at each end, at y1 and y2.
            var left = new List<double[]> { new[] { x - halfCad, y1, 0 }, new[] { x - halfCad, y2, 0 } };
            var right = new List<double[]> { new[] { x + halfCad, y1, 0 }, new[] { x + halfCad, y2, 0 } };
            DrawFilledOpenBarCad(modelSpace, left, right, layer, color);
        }

        /// <summary>DXF vertical stirrup tick — same half-band as <see cref="DrawElevationStirrupTickCad"/>.</summary>
        public static void DrawElevationStirrupTickDxf(IBeamShopDraw doc, string layer, int aci,
            double x, double y1, double y2, double diameterMm, double zoome, bool withThickness)
        {
            if (doc == null) return;
            if (!withThickness || diameterMm < 1 || zoome < 1e-9)
            {
                doc.AddLine(layer, aci, x, y1, x, y2);
                return;
            }
            // Filling needs the AddSolid of BeamDxfDocument, so any other IBeamShopDraw gets the
            // plain line.
            if (!(doc is BeamDxfDocument dxf))
            {
                doc.AddLine(layer, aci, x, y1, x, y2);
                return;
            }
            double halfCad = 0.5 * (diameterMm / 1000.0) * zoome;
            if (halfCad < 1e-5) halfCad = 1e-5;
            var left = new List<double[]> { new[] { x - halfCad, y1, 0 }, new[] { x - halfCad, y2, 0 } };
            var right = new List<double[]> { new[] { x + halfCad, y1, 0 }, new[] { x + halfCad, y2, 0 } };
            DrawFilledOpenBarDxf(dxf, layer, aci, left, right);
        }

        /// <summary>
        /// Draws the fill first and then both sides as open outlines. The highlight color is passed
        /// as null, so no highlight band is drawn.
        /// </summary>
        public static void DrawFilledOpenBarCad(dynamic modelSpace,
            List<double[]> left, List<double[]> right, string layer, object color)
        {
            if (modelSpace == null || left == null || right == null) return;
            FillStripSolidCad(modelSpace, left, right, layer, color, null);
            if (left.Count >= 2) BeamAutocadExporter.AddLwPolyline(modelSpace, FlattenXy(left), false, layer, color);
            if (right.Count >= 2) BeamAutocadExporter.AddLwPolyline(modelSpace, FlattenXy(right), false, layer, color);
        }

        /// <summary>
        /// fillAci is passed as both fill and highlight color, so the highlightAci != fillAci test
        /// inside FillStripSolidDxf skips the highlight band.
        /// </summary>
        public static void DrawFilledOpenBarDxf(BeamDxfDocument doc, string layer, int aci,
            List<double[]> left, List<double[]> right)
        {
            if (doc == null || left == null || right == null) return;
            FillStripSolidDxf(doc, layer, aci, aci, left, right);
            if (left.Count >= 2)
                doc.AddLwPolyline(layer, aci, FlattenXy(left), false);
            if (right.Count >= 2)
                doc.AddLwPolyline(layer, aci, FlattenXy(right), false);
        }

        /// <summary>Fills a tapered band along two sides (quads between row i and i+1).</summary>
        public static void FillStripSolidCad(dynamic modelSpace,
            List<double[]> left, List<double[]> right, string layer, object fillColor, object highlightColor)
        {
            if (modelSpace == null || left == null || right == null) return;
            // The shorter side sets the count, and extra points on the longer side are ignored.
            int n = Math.Min(left.Count, right.Count);
            if (n < 2) return;

            // Points are ordered left i, right i, left i+1, right i+1. A SOLID joins its third and
            // fourth corners in reverse, so this zigzag order gives an uncrossed quad.
            for (int i = 0; i < n - 1; i++)
            {
                AddSolidQuad(modelSpace, layer, fillColor,
                    left[i][0], left[i][1], right[i][0], right[i][1],
                    left[i + 1][0], left[i + 1][1], right[i + 1][0], right[i + 1][1]);
            }
            // The start cap's tip is the first midpoint pushed one step back, away from the second
            // midpoint, so the half disk bulges outward. Example: midpoints (0,0) and (1,0) give a
            // tip of (-1,0).
            FillHalfDiskCad(modelSpace, layer, fillColor, left[0], right[0],
                0.5 * (left[0][0] + right[0][0]) - (0.5 * (left[1][0] + right[1][0]) - 0.5 * (left[0][0] + right[0][0])),
                0.5 * (left[0][1] + right[0][1]) - (0.5 * (left[1][1] + right[1][1]) - 0.5 * (left[0][1] + right[0][1])));
            // The end cap mirrors the start cap: the tip is the last midpoint plus the step from
            // the previous midpoint.
            FillHalfDiskCad(modelSpace, layer, fillColor, left[n - 1], right[n - 1],
                0.5 * (left[n - 1][0] + right[n - 1][0]) + (0.5 * (left[n - 1][0] + right[n - 1][0]) - 0.5 * (left[n - 2][0] + right[n - 2][0])),
                0.5 * (left[n - 1][1] + right[n - 1][1]) + (0.5 * (left[n - 1][1] + right[n - 1][1]) - 0.5 * (left[n - 2][1] + right[n - 2][1])));

            // The highlight band runs from 15% to 55% of the way from left to right. Example: left
            // x 0 and right x 1 give a band from 0.15 to 0.55.
            if (highlightColor != null && n >= 2)
            {
                for (int i = 0; i < n - 1; i++)
                {
                    double zl = left[i][0] * 0.85 + right[i][0] * 0.15;
                    double zl2 = left[i][1] * 0.85 + right[i][1] * 0.15;
                    double zm = left[i][0] * 0.45 + right[i][0] * 0.55;
                    double zm2 = left[i][1] * 0.45 + right[i][1] * 0.55;
                    double zr = left[i + 1][0] * 0.85 + right[i + 1][0] * 0.15;
                    double zr2 = left[i + 1][1] * 0.85 + right[i + 1][1] * 0.15;
                    double zm3 = left[i + 1][0] * 0.45 + right[i + 1][0] * 0.55;
                    double zm4 = left[i + 1][1] * 0.45 + right[i + 1][1] * 0.55;
                    // The four points use the same zigzag order as the main fill quads, so the
                    // highlight quad is not crossed.
                    AddSolidQuad(modelSpace, layer, highlightColor, zl, zl2, zm, zm2, zr, zr2, zm3, zm4);
                }
            }
        }

        /// <summary>
        /// DXF twin of FillStripSolidCad with the same quads, caps and highlight band.
        /// </summary>
        public static void FillStripSolidDxf(BeamDxfDocument doc, string layer, int fillAci, int highlightAci,
            List<double[]> left, List<double[]> right)
        {
            if (doc == null || left == null || right == null) return;
            int n = Math.Min(left.Count, right.Count);
            if (n < 2) return;
            for (int i = 0; i < n - 1; i++)
            {
                doc.AddSolid(layer, fillAci,
                    left[i][0], left[i][1], right[i][0], right[i][1],
                    left[i + 1][0], left[i + 1][1], right[i + 1][0], right[i + 1][1]);
            }
            FillHalfDiskDxf(doc, layer, fillAci, left[0], right[0],
                0.5 * (left[0][0] + right[0][0]) - (0.5 * (left[1][0] + right[1][0]) - 0.5 * (left[0][0] + right[0][0])),
                0.5 * (left[0][1] + right[0][1]) - (0.5 * (left[1][1] + right[1][1]) - 0.5 * (left[0][1] + right[0][1])));
            FillHalfDiskDxf(doc, layer, fillAci, left[n - 1], right[n - 1],
                0.5 * (left[n - 1][0] + right[n - 1][0]) + (0.5 * (left[n - 1][0] + right[n - 1][0]) - 0.5 * (left[n - 2][0] + right[n - 2][0])),
                0.5 * (left[n - 1][1] + right[n - 1][1]) + (0.5 * (left[n - 1][1] + right[n - 1][1]) - 0.5 * (left[n - 2][1] + right[n - 2][1])));
            // The highlight is drawn only for a positive color index that differs from the fill,
            // so passing the fill index turns it off.
            if (highlightAci > 0 && highlightAci != fillAci)
            {
                for (int i = 0; i < n - 1; i++)
                {
                    double zl = left[i][0] * 0.85 + right[i][0] * 0.15;
                    double zl2 = left[i][1] * 0.85 + right[i][1] * 0.15;
                    double zm = left[i][0] * 0.45 + right[i][0] * 0.55;
                    double zm2 = left[i][1] * 0.45 + right[i][1] * 0.55;
                    double zr = left[i + 1][0] * 0.85 + right[i + 1][0] * 0.15;
                    double zr2 = left[i + 1][1] * 0.85 + right[i + 1][1] * 0.15;
                    double zm3 = left[i + 1][0] * 0.45 + right[i + 1][0] * 0.55;
                    double zm4 = left[i + 1][1] * 0.45 + right[i + 1][1] * 0.55;
                    doc.AddSolid(layer, highlightAci, zl, zl2, zm, zm2, zr, zr2, zm3, zm4);
                }
            }
        }

        /// <summary>
        /// Any failure in AddSolid is ignored. A failed layer or color set still leaves the solid
        /// in place with default properties.
        /// </summary>
        static void AddSolidQuad(dynamic modelSpace, string layer, object color,
            double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
        {
            try
            {
                double[] p1 = { x1, y1, 0.0 };
                double[] p2 = { x2, y2, 0.0 };
                double[] p3 = { x3, y3, 0.0 };
                double[] p4 = { x4, y4, 0.0 };
                dynamic sol = modelSpace.AddSolid(p1, p2, p3, p4);
                try
                {
                    if (!string.IsNullOrEmpty(layer)) sol.Layer = layer;
                    sol.color = color;
                }
                catch { }
            }
            catch { }
        }
        /// <summary>
        /// Fills a half disk whose diameter is the segment a–b, centered on its midpoint, with 10
        /// triangular solids on the side facing the tip.
        /// </summary>
        static void FillHalfDiskCad(dynamic modelSpace, string layer, object color,
            double[] a, double[] b, double tipX, double tipY)
        {
            if (a == null || b == null) return;
            double cx = 0.5 * (a[0] + b[0]);
            double cy = 0.5 * (a[1] + b[1]);
            double abx = b[0] - a[0], aby = b[1] - a[1];
            double al = Math.Sqrt(abx * abx + aby * aby);
            // A zero-width end has no disk to draw.
            if (al < 1e-9) return;
            double tipDx = tipX - cx, tipDy = tipY - cy;
            double tipLen = Math.Sqrt(tipDx * tipDx + tipDy * tipDy);
            // When the tip coincides with the center, the direction falls back to the left normal
            // of a→b.
            if (tipLen < 1e-12) { tipDx = -aby / al; tipDy = abx / al; }
            else { tipDx /= tipLen; tipDy /= tipLen; }
            double r = 0.5 * al;
            // angMid is the angle of a seen from the center. The arc sweeps π from a to b through
            // the tip side.
            double angMid = Math.Atan2(a[1] - cy, a[0] - cx);
            double perpAng = angMid + Math.PI / 2;
            double pt1x = cx + r * Math.Cos(perpAng), pt1y = cy + r * Math.Sin(perpAng);
            // pt1 lies a quarter turn counterclockwise from a. If it points away from the tip, the
            // sweep runs clockwise instead. Example: a (0,1), b (0,-1) and a tip along +x put pt1
            // at (-1,0), so the angles fall from π/2 through 0 to -π/2.
            bool usePos = ((pt1x - cx) * tipDx + (pt1y - cy) * tipDy) < 0;
            // Ten slices of 18° each cover the π sweep.
            const int seg = 10;
            for (int t = 0; t < seg; t++)
            {
                double f0 = (double)t / seg, f1 = (double)(t + 1) / seg;
                double a0 = usePos ? angMid - Math.PI * f0 : angMid + Math.PI * f0;
                double a1 = usePos ? angMid - Math.PI * f1 : angMid + Math.PI * f1;
                double[] pC = { cx, cy, 0.0 };
                double[] p0 = { cx + r * Math.Cos(a0), cy + r * Math.Sin(a0), 0.0 };
                double[] p1 = { cx + r * Math.Cos(a1), cy + r * Math.Sin(a1), 0.0 };
                try
                {
                    // Repeating p1 as the fourth corner turns the four-point solid into a
                    // triangle.
                    dynamic sol = modelSpace.AddSolid(pC, p0, p1, p1);
                    try
                    {
                        if (!string.IsNullOrEmpty(layer)) sol.Layer = layer;
                        sol.color = color;
                    }
                    catch { }
                }
                catch { }
            }
        }

        /// <summary>
        /// DXF twin of FillHalfDiskCad, with identical geometry and triangles emitted as AddSolid
        /// with a repeated last point.
        /// </summary>
        static void FillHalfDiskDxf(BeamDxfDocument doc, string layer, int aci,
            double[] a, double[] b, double tipX, double tipY)
        {
            if (doc == null || a == null || b == null) return;
            double cx = 0.5 * (a[0] + b[0]);
            double cy = 0.5 * (a[1] + b[1]);
            double abx = b[0] - a[0], aby = b[1] - a[1];
            double al = Math.Sqrt(abx * abx + aby * aby);
            if (al < 1e-9) return;
            double tipDx = tipX - cx, tipDy = tipY - cy;
            double tipLen = Math.Sqrt(tipDx * tipDx + tipDy * tipDy);
            if (tipLen < 1e-12) { tipDx = -aby / al; tipDy = abx / al; }
            else { tipDx /= tipLen; tipDy /= tipLen; }
            double r = 0.5 * al;
            double angMid = Math.Atan2(a[1] - cy, a[0] - cx);
            double perpAng = angMid + Math.PI / 2;
            double pt1x = cx + r * Math.Cos(perpAng), pt1y = cy + r * Math.Sin(perpAng);
            bool usePos = ((pt1x - cx) * tipDx + (pt1y - cy) * tipDy) < 0;
            const int seg = 10;
            for (int t = 0; t < seg; t++)
            {
                double f0 = (double)t / seg, f1 = (double)(t + 1) / seg;
                double a0 = usePos ? angMid - Math.PI * f0 : angMid + Math.PI * f0;
                double a1 = usePos ? angMid - Math.PI * f1 : angMid + Math.PI * f1;
                doc.AddSolid(layer, aci,
                    cx, cy,
                    cx + r * Math.Cos(a0), cy + r * Math.Sin(a0),
                    cx + r * Math.Cos(a1), cy + r * Math.Sin(a1),
                    cx + r * Math.Cos(a1), cy + r * Math.Sin(a1));
            }
        }

        /// <summary>
        /// Returns null for fewer than two points, so callers check counts before handing the
        /// result to an LWPOLYLINE.
        /// </summary>
        static double[] FlattenXy(List<double[]> pts)
        {
            if (pts == null || pts.Count < 2) return null;
            var r = new double[pts.Count * 2];
            for (int i = 0; i < pts.Count; i++) { r[i * 2] = pts[i][0]; r[i * 2 + 1] = pts[i][1]; }
            return r;
        }

        /// <summary>Offset open polyline by a distance perpendicular to its direction — gives thickness.</summary>
        public static bool TryOffsetOpenPolylinePublic(List<double[]> center, double offset,
            out List<double[]> left, out List<double[]> right)
        {
            // Public entry to the private open-polyline offset, with no extra checks.
            return TryOffsetOpenPolyline(center, offset, out left, out right);
        }

        /// <summary>
        /// Offsets each vertex along the normal of its tangent. The end tangents follow the end
        /// segments, and the interior tangents are the sum of the unit incoming and outgoing
        /// directions. There is no miter scaling, so at a 90° corner the band narrows to about
        /// 0.71·offset from each leg.
        /// </summary>
        static bool TryOffsetOpenPolyline(List<double[]> center, double offset,
            out List<double[]> left, out List<double[]> right)
        {
            left = right = null;
            // A zero offset fails. A negative offset simply swaps which list lies on which side.
            if (center == null || center.Count < 2 || Math.Abs(offset) < 1e-12) return false;
            int n = center.Count;
            left = new List<double[]>(n);
            right = new List<double[]>(n);
            for (int i = 0; i < n; i++)
            {
                double tx, ty;
                if (i == 0)
                {
                    tx = center[1][0] - center[0][0];
                    ty = center[1][1] - center[0][1];
                }
                else if (i == n - 1)
                {
                    tx = center[n - 1][0] - center[n - 2][0];
                    ty = center[n - 1][1] - center[n - 2][1];
                }
                else
                {
                    double dx0 = center[i][0] - center[i - 1][0], dy0 = center[i][1] - center[i - 1][1];
                    double dx1 = center[i + 1][0] - center[i][0], dy1 = center[i + 1][1] - center[i][1];
                    double l0 = Math.Sqrt(dx0 * dx0 + dy0 * dy0), l1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1);
                    // A zero-length segment stays a zero vector, so it adds nothing to the tangent
                    // sum.
                    if (l0 > 1e-12) { dx0 /= l0; dy0 /= l0; }
                    if (l1 > 1e-12) { dx1 /= l1; dy1 /= l1; }
                    tx = dx0 + dx1; ty = dy0 + dy1;
                }
                double tlen = Math.Sqrt(tx * tx + ty * ty);
                // A full reversal, or coincident end points, gives no tangent. The vertex is then
                // copied to both sides, which pinches the band to zero width there.
                if (tlen < 1e-12) { left.Add(new[] { center[i][0], center[i][1], 0.0 }); right.Add(new[] { center[i][0], center[i][1], 0.0 }); continue; }
                tx /= tlen; ty /= tlen;
                // The normal is the tangent turned 90° counterclockwise, so for a path running
                // along +x the left side is at +y.
                double nx = -ty, ny = tx;
                left.Add(new[] { center[i][0] + nx * offset, center[i][1] + ny * offset, 0.0 });
                right.Add(new[] { center[i][0] - nx * offset, center[i][1] - ny * offset, 0.0 });
            }
            // Culling each side on its own can leave them with different counts, which the strip
            // fillers handle by using the shorter count.
            CullNear(left); CullNear(right);
            return left.Count >= 2 && right.Count >= 2;
        }

        /// <summary>Offset a closed polyline outward/inward by <paramref name="offset"/> (tube centerline -> outer + inner boundary).</summary>
        static bool TryOffsetClosedPolyline(List<double[]> center, double offset,
            out List<double[]> left, out List<double[]> right)
        {
            left = right = null;
            if (center == null || center.Count < 3 || Math.Abs(offset) < 1e-12) return false;
            // The points are copied so that RemoveAt does not change the caller's list.
            var pts = new List<double[]>(center);
            int k = pts.Count;
            // A repeated closing point, within 1e-5, is dropped so that the wrap-around tangent is
            // not degenerate.
            if (Dist2(pts[0], pts[k - 1]) < 1e-10) pts.RemoveAt(k - 1);
            int m = pts.Count;
            if (m < 3) return false;
            left = new List<double[]>(m);
            right = new List<double[]>(m);
            for (int i = 0; i < m; i++)
            {
                // The previous and next indices wrap, so the first and last vertices use the
                // closing segment as a neighbour.
                int ip = (i - 1 + m) % m;
                int ine = (i + 1) % m;
                double dx0 = pts[i][0] - pts[ip][0], dy0 = pts[i][1] - pts[ip][1];
                double dx1 = pts[ine][0] - pts[i][0], dy1 = pts[ine][1] - pts[i][1];
                double l0 = Math.Sqrt(dx0 * dx0 + dy0 * dy0), l1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1);
                if (l0 > 1e-12) { dx0 /= l0; dy0 /= l0; }
                if (l1 > 1e-12) { dx1 /= l1; dy1 /= l1; }
                // Tangent: average of incoming and outgoing directions; offset along its normal
                double tx = dx0 + dx1, ty = dy0 + dy1;
                double tlen = Math.Sqrt(tx * tx + ty * ty);
                // At a U-turn the two directions cancel, so the outgoing direction is used
                // instead.
                if (tlen < 1e-12) { tx = dx1; ty = dy1; tlen = Math.Sqrt(tx * tx + ty * ty); }
                // No culling is done here, so both sides keep exactly m points and stay
                // index-aligned for the ring fill.
                if (tlen < 1e-12) { left.Add(new[] { pts[i][0], pts[i][1], 0.0 }); right.Add(new[] { pts[i][0], pts[i][1], 0.0 }); continue; }
                tx /= tlen; ty /= tlen;
                double nx = -ty, ny = tx;
                left.Add(new[] { pts[i][0] + nx * offset, pts[i][1] + ny * offset, 0.0 });
                right.Add(new[] { pts[i][0] - nx * offset, pts[i][1] - ny * offset, 0.0 });
            }
            return left.Count >= 3 && right.Count >= 3;
        }

        /// <summary>Filled closed stirrup ring (tube band enclosed) — CAD region.</summary>
        public static void FillClosedTubeCad(dynamic modelSpace,
            List<double[]> left, List<double[]> right, string layer, object fillColor, object highlightColor)
        {
            // Like FillStripSolidCad but closed: j wraps to 0, so the last quad joins the end of
            // the ring back to its start, and there are no end caps.
            if (modelSpace == null || left == null || right == null) return;
            int n = Math.Min(left.Count, right.Count);
            if (n < 3) return;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                AddSolidQuad(modelSpace, layer, fillColor,
                    left[i][0], left[i][1], right[i][0], right[i][1],
                    left[j][0], left[j][1], right[j][0], right[j][1]);
            }

            // The highlight uses the same 15%–55% band as the open strips and is drawn only when a
            // highlight color is given.
            if (highlightColor != null)
            {
                for (int i = 0; i < n; i++)
                {
                    int j = (i + 1) % n;
                    double ax = left[i][0] * 0.85 + right[i][0] * 0.15, ay = left[i][1] * 0.85 + right[i][1] * 0.15;
                    double bx = left[i][0] * 0.45 + right[i][0] * 0.55, by = left[i][1] * 0.45 + right[i][1] * 0.55;
                    double cx = left[j][0] * 0.85 + right[j][0] * 0.15, cy = left[j][1] * 0.85 + right[j][1] * 0.15;
                    double dx = left[j][0] * 0.45 + right[j][0] * 0.55, dy = left[j][1] * 0.45 + right[j][1] * 0.55;
                    AddSolidQuad(modelSpace, layer, highlightColor, ax, ay, bx, by, cx, cy, dx, dy);
                }
            }
        }

        /// <summary>Filled closed stirrup ring (tube band enclosed) — DXF.</summary>
        public static void FillClosedTubeDxf(BeamDxfDocument doc, string layer, int fillAci, int highlightAci,
            List<double[]> left, List<double[]> right)
        {
            // DXF twin of FillClosedTubeCad, with the highlight drawn only when highlightAci is
            // positive and differs from the fill.
            if (doc == null || left == null || right == null) return;
            int n = Math.Min(left.Count, right.Count);
            if (n < 3) return;
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                doc.AddSolid(layer, fillAci,
                    left[i][0], left[i][1], right[i][0], right[i][1],
                    left[j][0], left[j][1], right[j][0], right[j][1]);
            }

            if (highlightAci > 0 && highlightAci != fillAci)
            {
                for (int i = 0; i < n; i++)
                {
                    int j = (i + 1) % n;
                    double ax = left[i][0] * 0.85 + right[i][0] * 0.15, ay = left[i][1] * 0.85 + right[i][1] * 0.15;
                    double bx = left[i][0] * 0.45 + right[i][0] * 0.55, by = left[i][1] * 0.45 + right[i][1] * 0.55;
                    double cx = left[j][0] * 0.85 + right[j][0] * 0.15, cy = left[j][1] * 0.85 + right[j][1] * 0.15;
                    double dx = left[j][0] * 0.45 + right[j][0] * 0.55, dy = left[j][1] * 0.45 + right[j][1] * 0.55;
                    doc.AddSolid(layer, highlightAci, ax, ay, bx, by, cx, cy, dx, dy);
                }
            }
        }

        /// <summary>
        /// Closed stirrup: <strong>filled tube</strong> — same band idea as row bars (offset centerline by ½·d, fill quads).
        /// Body uses <see cref="GlRebarGeometry.BuildRoundedStirrupPolyline"/>; outline uses the rounded paper LWPOLYLINE.
        /// </summary>
        public static bool TryDrawFilledStirrupCad(dynamic modelSpace, string layer,
            object fillColor, object highlightColor, Stirrups s,
            double sectionLeftX, double widthReal, double theScale, double dy)
        {
            if (modelSpace == null || s == null || s.PointYR == null || s.PointZR == null) return false;
            // The stirrup geometry reads corner points 1 through 4 of PointYR and PointZR.
            if (s.PointNumbers < 4) return false;

            var center = BuildStirrupCenterlineCad(s, sectionLeftX, widthReal, theScale, dy);
            if (center == null || center.Count < 3) return false;

            // The diameter defaults to 8 mm and is never below 6 mm, converted to metres. Example:
            // 10 mm at scale 50 gives halfCad 0.25.
            double barR = Math.Max(s.Diameter > 0 ? s.Diameter : 8, 6) / 1000.0;
            double halfCad = 0.5 * barR * theScale;
            if (halfCad < 1e-5) halfCad = 1e-5;
            // The closed offset gives the two ring boundaries that FillClosedTubeCad joins with
            // quads.
            if (!TryOffsetClosedPolyline(center, halfCad, out var left, out var right)) return false;

            FillClosedTubeCad(modelSpace, left, right, layer, fillColor, highlightColor);

            // The rounded outline is preferred. Its two 45° hooks are drawn as open polylines in
            // the fill color.
            if (TryBuildRoundedStirrupLwPaper(s, sectionLeftX, widthReal, theScale, dy, out var loop, out var bulge, out var h1, out var h2))
            {
                BeamAutocadExporter.AddLwPolyline(modelSpace, loop, true, layer, fillColor, bulge);
                if (h1 != null) BeamAutocadExporter.AddLwPolyline(modelSpace, h1, false, layer, fillColor);
                if (h2 != null) BeamAutocadExporter.AddLwPolyline(modelSpace, h2, false, layer, fillColor);
            }
            else
            {
                // Fallback polyline if paper layout unavailable
                BeamAutocadExporter.AddLwPolyline(modelSpace, FlattenXy(left), true, layer, fillColor);
                // The fallback outlines both ring boundaries as closed polylines.
                BeamAutocadExporter.AddLwPolyline(modelSpace, FlattenXy(right), true, layer, fillColor);
            }

            // Draw closing hooks as filled strips.
            if (GlRebarGeometry.TryBuildStirrupClosingHooks(0, s.PointYR[1], s.PointYR[2], s.PointYR[3], s.PointYR[4],
                    s.PointZR[1], s.PointZR[2], s.PointZR[3], s.PointZR[4], barR,
                    out var hook1, out var hook2, out var hook3, out var hook4))
            {
                // Closing-hook points are design (x, y, z) triples mapped like the centerline.
                // Each pair becomes a filled open segment of the same half width.
                DrawFilledOpenSegmentCad(modelSpace, layer, fillColor, highlightColor, halfCad,
                    MapStirrupPt(hook1, sectionLeftX, widthReal, theScale, dy),
                    MapStirrupPt(hook2, sectionLeftX, widthReal, theScale, dy));
                DrawFilledOpenSegmentCad(modelSpace, layer, fillColor, highlightColor, halfCad,
                    MapStirrupPt(hook3, sectionLeftX, widthReal, theScale, dy),
                    MapStirrupPt(hook4, sectionLeftX, widthReal, theScale, dy));
            }

            // True means only that the ring was filled; the outline and hooks are best effort.
            return true;
        }

        /// <summary>
        /// Paper-space stirrup as a single closed Lightweight polyline with rounded corners + two 45° hooks
        /// (length max(0.05, 3·d) times the scale).
        /// </summary>
        public static bool TryBuildRoundedStirrupLwPaper(Stirrups s, double sectionLeftX, double widthReal, double theScale, double dy,
            out double[] bodyXy, out double[] bodyBulge, out double[] hook1, out double[] hook2)
        {
            // The outline uses the bounding box of the four corners, so any skew in the corner
            // points becomes an axis-aligned rounded rectangle.
            bodyXy = null; bodyBulge = null; hook1 = null; hook2 = null;
            if (s == null || s.PointYR == null || s.PointZR == null || s.PointNumbers < 4) return false;
            double barR = Math.Max(s.Diameter > 0 ? s.Diameter : 8, 6) / 1000.0;

            double yMin = Math.Min(Math.Min(s.PointYR[1], s.PointYR[4]), Math.Min(s.PointYR[2], s.PointYR[3]));
            double yMax = Math.Max(Math.Max(s.PointYR[1], s.PointYR[4]), Math.Max(s.PointYR[2], s.PointYR[3]));
            double zMin = Math.Min(Math.Min(s.PointZR[1], s.PointZR[2]), Math.Min(s.PointZR[3], s.PointZR[4]));
            double zMax = Math.Max(Math.Max(s.PointZR[1], s.PointZR[2]), Math.Max(s.PointZR[3], s.PointZR[4]));
            double innerW = yMax - yMin;
            double innerH = zMax - zMin;
            if (innerW < 1e-4 || innerH < 1e-4) return false;
            // The corner radius is 1.5·d, capped at 45% of the smaller inner side and then raised
            // to at least 0.5·d, so the floor wins for very small boxes. Example: d 0.01 in a 0.2
            // × 0.4 box gives 0.015.
            double cornerR = 1.5 * barR;
            double maxCorner = Math.Min(innerW, innerH) * 0.45;
            if (cornerR > maxCorner) cornerR = maxCorner;
            if (cornerR < barR * 0.5) cornerR = barR * 0.5;

            // mid centers the section horizontally: Y = 0 maps to sectionLeftX +
            // widthReal/2·scale.
            double mid = widthReal * 0.5;
            // Map design coordinates → CAD points (X = sectionLeft + (mid + Y)·scale, Y = dy - Z·scale)
            Func<double, double, double[]> map = (yy, zz) => new[]
            {
                sectionLeftX + (mid + yy) * theScale,
                dy - zz * theScale
            };

            // 8 vertices: ends of the 4 shortened straight legs; quarter arcs between them, bulge = -tan(22.5°).
            var p0 = map(yMin + cornerR, zMin);
            // The points go round the box: bottom leg p0–p1, right leg p2–p3, top leg p4–p5, left
            // leg p6–p7.
            var p1 = map(yMax - cornerR, zMin);
            var p2 = map(yMax, zMin + cornerR);
            var p3 = map(yMax, zMax - cornerR);
            var p4 = map(yMax - cornerR, zMax);
            var p5 = map(yMin + cornerR, zMax);
            var p6 = map(yMin, zMax - cornerR);
            var p7 = map(yMin, zMin + cornerR);

            bodyXy = new[] {
                p0[0], p0[1], p1[0], p1[1], p2[0], p2[1], p3[0], p3[1],
                p4[0], p4[1], p5[0], p5[1], p6[0], p6[1], p7[0], p7[1] };

            // A bulge of -tan(π/8), about -0.414, is a 90° clockwise arc in the DXF bulge
            // convention. The odd entries curve the corner segments p1→p2, p3→p4, p5→p6 and the
            // closing p7→p0, and the even entries keep the legs straight.
            double brz = -Math.Tan(Math.PI / 8.0);
            bodyBulge = new[] { 0.0, brz, 0.0, brz, 0.0, brz, 0.0, brz };

            // Two hooks at 45°, at least 3·d long, at the corner between the zMin leg and the yMax leg.
            double hookLen = Math.Max(0.05 * theScale * 1.0, 3.0 * barR * theScale);
            double ang45 = Math.PI * 0.25;
            // The first hook starts 0.003 before the corner arc on the zMin leg, and the second
            // starts where the yMax leg begins. Both run down-left at 45°, about 1.77 units in x
            // and in y for a length of 2.5.
            double hookY = yMax - cornerR - 0.003;
            var h0 = map(hookY, zMin);
            hook1 = new[] { h0[0], h0[1], h0[0] - hookLen * Math.Cos(ang45), h0[1] - hookLen * Math.Sin(ang45) };
            var h3 = map(yMax, zMin + cornerR);
            hook2 = new[] { h3[0], h3[1], h3[0] - hookLen * Math.Cos(ang45), h3[1] - hookLen * Math.Sin(ang45) };
            return true;
        }

        /// <summary>Paper-space DXF: rounded closed polyline + hooks, closing hooks filled as strips.</summary>
        public static bool TryDrawFilledStirrupDxf(BeamDxfDocument doc, string layer, int fillAci, int highlightAci,
            Stirrups s, double sectionLeftX, double widthReal, double theScale, double dy)
        {
            // Unlike the AutoCAD path, no filled ring is drawn here: there is only the rounded
            // outline plus filled closing hooks.
            if (doc == null || s == null || s.PointYR == null || s.PointZR == null) return false;
            if (s.PointNumbers < 4) return false;
            double barR = Math.Max(s.Diameter > 0 ? s.Diameter : 8, 6) / 1000.0;
            double halfCad = 0.5 * barR * theScale;
            if (halfCad < 1e-5) halfCad = 1e-5;

            // Without a valid rounded outline nothing is drawn and the call fails.
            if (!TryBuildRoundedStirrupLwPaper(s, sectionLeftX, widthReal, theScale, dy, out var bodyXy, out var bodyBulge, out var h1, out var h2))
                return false;

            doc.AddLwPolyline(layer, fillAci, bodyXy, true, bodyBulge);
            if (h1 != null) doc.AddLwPolyline(layer, fillAci, h1, false);
            if (h2 != null) doc.AddLwPolyline(layer, fillAci, h2, false);

            // The highlight index reaches only the closing-hook strips, and they skip it when it
            // equals the fill.
            if (GlRebarGeometry.TryBuildStirrupClosingHooks(0, s.PointYR[1], s.PointYR[2], s.PointYR[3], s.PointYR[4],
                    s.PointZR[1], s.PointZR[2], s.PointZR[3], s.PointZR[4], barR,
                    out var hook1, out var hook2, out var hook3, out var hook4))
            {
                DrawFilledOpenSegmentDxf(doc, layer, fillAci, highlightAci, halfCad,
                    MapStirrupPt(hook1, sectionLeftX, widthReal, theScale, dy),
                    MapStirrupPt(hook2, sectionLeftX, widthReal, theScale, dy));
                DrawFilledOpenSegmentDxf(doc, layer, fillAci, highlightAci, halfCad,
                    MapStirrupPt(hook3, sectionLeftX, widthReal, theScale, dy),
                    MapStirrupPt(hook4, sectionLeftX, widthReal, theScale, dy));
            }

            return true;
        }

        /// <summary>
        /// Builds the rounded stirrup path in design coordinates, with y at index 1 and z at index
        /// 2, then maps every point to CAD.
        /// </summary>
        static List<double[]> BuildStirrupCenterlineCad(Stirrups s, double sectionLeftX, double widthReal, double theScale, double dy)
        {
            double barR = Math.Max(s.Diameter > 0 ? s.Diameter : 8, 6) / 1000.0;
            var design = GlRebarGeometry.BuildRoundedStirrupPolyline(0,
                s.PointYR[1], s.PointYR[2], s.PointYR[3], s.PointYR[4],
                s.PointZR[1], s.PointZR[2], s.PointZR[3], s.PointZR[4], barR);
            // If no rounded path comes back, the four raw corners form the polygon, with index 0
            // set to 0.0 to match the design point layout.
            if (design == null || design.Count < 3)
            {
                design = new List<double[]>
                {
                    new[] { 0.0, s.PointYR[1], s.PointZR[1] },
                    new[] { 0.0, s.PointYR[2], s.PointZR[2] },
                    new[] { 0.0, s.PointYR[3], s.PointZR[3] },
                    new[] { 0.0, s.PointYR[4], s.PointZR[4] }
                };
            }
            var cad = new List<double[]>(design.Count);
            for (int i = 0; i < design.Count; i++)
                cad.Add(MapStirrupPt(design[i], sectionLeftX, widthReal, theScale, dy));
            return cad;
        }

        /// <summary>
        /// Uses the same mapping as the lambda in TryBuildRoundedStirrupLwPaper. Example:
        /// sectionLeftX 100, widthReal 0.3, scale 50 and y -0.15 give x 100; z 0.5 with dy 0 gives
        /// y -25.
        /// </summary>
        static double[] MapStirrupPt(double[] designYz, double sectionLeftX, double widthReal, double theScale, double dy)
        {
            return new[]
            {
                sectionLeftX + (widthReal * 0.5 + designYz[1]) * theScale,
                dy - designYz[2] * theScale,
                0.0
            };
        }

        /// <summary>Hook as a filled open tube: polyline left/right offset + solid band + tip disk (not a hairline LINE).</summary>
        static void DrawFilledOpenSegmentCad(dynamic modelSpace, string layer, object fillColor, object highlightColor,
            double halfCad, double[] a, double[] b)
        {
            // A two-point path gives one fill quad plus two half-disk caps, so each hook has
            // thickness and round ends.
            if (a == null || b == null) return;
            var poly = new List<double[]> { a, b };
            if (!TryOffsetOpenPolyline(poly, halfCad, out var l, out var r)) return;
            FillStripSolidCad(modelSpace, l, r, layer, fillColor, highlightColor);
        }

        static void DrawFilledOpenSegmentDxf(BeamDxfDocument doc, string layer, int fillAci, int highlightAci,
            double halfCad, double[] a, double[] b)
        {
            if (a == null || b == null) return;
            var poly = new List<double[]> { a, b };
            if (!TryOffsetOpenPolyline(poly, halfCad, out var l, out var r)) return;
            FillStripSolidDxf(doc, layer, fillAci, highlightAci, l, r);
        }

        /// <summary>
        /// Squared distance in the plane, with z ignored.
        /// </summary>
        static double Dist2(double[] a, double[] b)
        {
            double dx = a[0] - b[0], dy = a[1] - b[1];
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Walks backward so that RemoveAt does not shift points still to be checked. The threshold
        /// of 1e-14 squared is about 1e-7 in distance, and the first point is always kept.
        /// </summary>
        static void CullNear(List<double[]> pts)
        {
            if (pts == null) return;
            for (int i = pts.Count - 1; i > 0; i--)
            {
                double dx = pts[i][0] - pts[i - 1][0], dy = pts[i][1] - pts[i - 1][1];
                if (dx * dx + dy * dy < 1e-14) pts.RemoveAt(i);
            }
        }
    }
}
