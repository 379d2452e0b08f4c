/*
 * Draws a scaled 2D preview of a reinforcement bar's shape into an AutoCAD cell and writes the
 * length of each segment beside it. DrawBarShapePreview finds the bounding box of the bar's
 * 1-based X/Z points and fits it into the padded cell with separate X and Y scales. In
 * thickness-schedule mode it draws a filled outline in the bar-kind colour, falling back to a
 * polyline if offsetting fails; otherwise it draws a white polyline. Each segment label is placed
 * by DrawRotatedSegLabel, which sets the text beside the segment midpoint and keeps it upright.
 */
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MIBEZO
{
    /// <summary>
    /// Cross-section reinforcement panel for beams only (3D + 10 mm cover), same look as column "Section2-2",
    /// plus explicit labels for each long-bar set (colors match solid beam model: top / bottom / left / right).
    /// </summary>
    public static partial class BeamAutocadSectionDetails
    {
        private static void DrawBarShapePreview(
            dynamic modelSpace,
            string layer,
            double cellLeft,
            double cellBottom,
            double cellW,
            double cellH,
            ReinforcementBars bar,
            bool thicknessSchedule = false)
        {
            // Point arrays are read from index 1 to PointNumbers, so fewer than two points leave
            // no segment to draw or label.
            if (bar == null || bar.PointNumbers < 2) return;

            // Compute local bounding box in normalized section coords.
            double minX = bar.PointXR[1], maxX = bar.PointXR[1];
            double minZ = bar.PointZR[1], maxZ = bar.PointZR[1];
            for (int p = 2; p <= bar.PointNumbers; p++)
            {
                if (bar.PointXR[p] < minX) minX = bar.PointXR[p];
                if (bar.PointXR[p] > maxX) maxX = bar.PointXR[p];
                if (bar.PointZR[p] < minZ) minZ = bar.PointZR[p];
                if (bar.PointZR[p] > maxZ) maxZ = bar.PointZR[p];
            }
            // The 0.02 floor keeps the scale finite for straight bars: a bar with all Z equal gets
            // bh = 0.02, so scaleY = drawH / 0.02.
            double bw = Math.Max(maxX - minX, 0.02);
            double bh = Math.Max(maxZ - minZ, 0.02);

            // Inner drawing area with padding so labels do not clip.
            double leftPad = 0.18, rightPad = 0.18, topPad = 0.16, bottomPad = 0.16;
            // With the 0.36 horizontal padding, a 0.5-wide cell gives drawW = 0.14, and any cell
            // narrower than 0.46 uses the 0.10 floor, so the drawing can extend past such a cell.
            double drawW = Math.Max(0.10, cellW - leftPad - rightPad);
            double drawH = Math.Max(0.08, cellH - topPad - bottomPad);

            // Independent scaling per axis: extremely tall-thin and short-wide bars get similar footprint.
            double scaleX = drawW / bw;
            double scaleY = drawH / bh;
            // Very flat bars get a minimum vertical extent; otherwise wide shapes are stretched vertically (at most 4x).
            if (bh < bw * 0.04)
                scaleY = Math.Max(scaleY, drawH / Math.Max(bw * 0.18, 0.08));
            else
            {
                double wideClosed = Math.Min(4.0, Math.Max(1.0, bw * 0.12 / bh));
                scaleY = Math.Min(scaleY * wideClosed, drawH / Math.Max(bh, 0.02));
            }
            // Keep width scaling within the cell.
            if (scaleX * bw > drawW)
                scaleX = drawW / bw;

            // The bounding-box centre maps onto the centre of the padded drawing area.
            double midX = (minX + maxX) * 0.5;
            double midZ = (minZ + maxZ) * 0.5;
            double cx = cellLeft + leftPad + drawW * 0.5;
            double cy = cellBottom + bottomPad + drawH * 0.5;

            Func<double, double, double[]> project = (x, z) =>
            {
                double px = cx + (x - midX) * scaleX;
                // AutoCAD Y-axis is up, while bar Z is commonly vertical from beam level.
                double py = cy - (z - midZ) * scaleY;
                return new double[] { px, py, 0.0 };
            };

            // Projected points keep the bars' 1-based indexing, so pts[0] stays null.
            double[][] pts = new double[bar.PointNumbers + 1][];
            for (int p = 1; p <= bar.PointNumbers; p++)
                pts[p] = project(bar.PointXR[p], bar.PointZR[p]);

            // The kind colour is used only by the thickness branch; the plain branch draws in
            // white.
            var acColor = BeamAutocadExporter.ColorForLongBarKind(bar.Kind);
            if (thicknessSchedule)
            {
                var centerPath = new List<double[]>(bar.PointNumbers);
                for (int p = 1; p <= bar.PointNumbers; p++)
                    centerPath.Add(new double[] { pts[p][0], pts[p][1], 0.0 });
                // A non-positive diameter falls back to 12, and anything below 6 is raised to 6,
                // before dividing by 1000: Diameter 0 gives 0.012 and Diameter 4 gives 0.006.
                double schedPhi = Math.Max(bar.Diameter > 0 ? bar.Diameter : 12, 6) / 1000.0;
                // The smaller axis scale sets bend size and thickness, so the drawn width does not
                // grow with the stretched axis.
                double previewScaleMin = Math.Min(scaleX, scaleY);
                // For schedPhi 0.012 the corner size is max(0.024, 0.012) = 0.024, multiplied by
                // that scale.
                double previewMinBend = Math.Max(2.0 * schedPhi, 0.012) * previewScaleMin;
                var renderPath = GlRebarGeometry.SmoothPolylineCorners(centerPath, previewMinBend, 10);
                // The smoothed path is used only when it has at least two points; otherwise the
                // sharp-cornered path is offset.
                if (renderPath == null || renderPath.Count < 2) renderPath = centerPath;
                // Half the diameter on each side gives the full bar width, with a floor of 1e-5 so
                // the offset never becomes zero.
                double offsetD = 0.5 * schedPhi * previewScaleMin;
                if (offsetD < 1e-5) offsetD = 1e-5;
                if (BeamAutocadDetailingThickness.TryOffsetOpenPolylinePublic(
                        renderPath, offsetD, out var outerP, out var innerP))
                    BeamAutocadDetailingThickness.DrawFilledOpenBarCad(
                        modelSpace, outerP, innerP, layer, acColor);
                else
                {
                    // When offsetting fails, the projected points are flattened to x,y pairs and
                    // drawn as an open polyline in the kind colour.
                    var flat = new double[bar.PointNumbers * 2];
                    for (int p = 1; p <= bar.PointNumbers; p++)
                    {
                        flat[(p - 1) * 2] = pts[p][0];
                        flat[(p - 1) * 2 + 1] = pts[p][1];
                    }
                    BeamAutocadExporter.AddLwPolyline(modelSpace, flat, false, layer, acColor);
                }
            }
            else
            {
                var flat = new double[bar.PointNumbers * 2];
                for (int p = 1; p <= bar.PointNumbers; p++)
                {
                    flat[(p - 1) * 2] = pts[p][0];
                    flat[(p - 1) * 2 + 1] = pts[p][1];
                }
                BeamAutocadExporter.AddLwPolyline(modelSpace, flat, false, layer, AcColor.acWhite);
            }

            for (int k = 1; k < bar.PointNumbers; k++)
            {
                // A stored PartLength is used when it is positive; otherwise the 3D distance is
                // computed, including Y, which the preview does not draw.
                double seg = bar.PartLength[k];
                if (seg < 1e-9)
                {
                    double dx = bar.PointXR[k + 1] - bar.PointXR[k];
                    double dy = bar.PointYR[k + 1] - bar.PointYR[k];
                    double dz = bar.PointZR[k + 1] - bar.PointZR[k];
                    seg = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                }
                // Zero-length segments get no label.
                if (seg < 1e-6) continue;
                // For example, 1.2345 becomes "1.23" and 2.0 becomes "2".
                string lab = Math.Round(seg, 2).ToString("0.##", CultureInfo.InvariantCulture);
                // Projected endpoints are passed, so the label follows the drawn segment rather
                // than the section coordinates.
                DrawRotatedSegLabel(modelSpace, layer, pts[k][0], pts[k][1], pts[k + 1][0], pts[k + 1][1], lab, 0.085);
            }
        }

        private static void DrawRotatedSegLabel(dynamic modelSpace, string layer,
            double x1, double y1, double x2, double y2, string label, double textH,
            AcColor color = AcColor.acWhite, bool preferAbove = true,
            double gapOverride = -1.0)
        {
            double dx = x2 - x1, dy = y2 - y1;
            double len = Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-6) return;
            double ux = dx / len, uy = dy / len;
            // (nx, ny) is the segment direction turned 90 degrees to the left.
            double nx = -uy, ny = ux;
            double cx = (x1 + x2) * 0.5, cy = (y1 + y2) * 0.5;
            // Near-horizontal segments: normal points up (ny>0) when preferAbove, otherwise down.
            if (Math.Abs(uy) < 0.45)
            {
                // Only segments within about 27 degrees of horizontal (|uy| < 0.45) have their
                // normal flipped, to the side chosen by preferAbove.
                if (preferAbove && ny < 0.0)
                {
                    nx = -nx;
                    ny = -ny;
                }
                if (!preferAbove && ny > 0.0)
                {
                    nx = -nx;
                    ny = -ny;
                }
            }
            // The default gap with textH 0.085 is max(0.08, 0.10625) = 0.10625.
            double gap = gapOverride > 0.0 ? gapOverride : Math.Max(0.08, textH * 1.25);
            double offsetX = cx + nx * gap;
            double offsetY = cy + ny * gap;
            double angleDeg = Math.Atan2(dy, dx) * 180.0 / Math.PI;
            // Angles are folded into [-90, 90] so the text never reads upside down: 135 becomes
            // -45 and -150 becomes 30.
            if (angleDeg > 90.0) angleDeg -= 180.0;
            if (angleDeg < -90.0) angleDeg += 180.0;

            double[] ins = { offsetX, offsetY, 0.0 };
            // The text object is created first, so if any later property fails, the label still
            // stays in the drawing.
            dynamic txt = modelSpace.AddText(label, ins, textH);
            try
            {
                if (!string.IsNullOrEmpty(layer)) txt.Layer = layer;
                txt.color = color;
                txt.Alignment = AcAlignment.acAlignmentCenter;
                try { txt.TextAlignmentPoint = ins; } catch { /* some AutoCAD versions reject setting the alignment point */ }
                // Rotation is set in radians here.
                txt.Rotation = angleDeg * Math.PI / 180.0;
            }
            catch
            {
                // After a failure, the rotation is retried with the raw degree value.
                try
                {
                    txt.Rotation = angleDeg;
                }
                catch
                {
                    /* keep fallback text if rotation is blocked by style */
                }
            }
        }

        private static void DrawTableRow(dynamic modelSpace, string labelLayer, string borderLayer,
                                         double x0, double yTop, double[] colW, string[] cells,
                                         bool header, double rowH)
        {
            // Forwards to the longer overload, passing 1.0 as the extra final argument.
            DrawTableRow(
                modelSpace, labelLayer, borderLayer,
                x0, yTop, colW, cells, header, rowH, 1.0);
        }
    }
}
