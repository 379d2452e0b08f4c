/*
 * Draws a scaled preview of one stirrup inside a table cell in the AutoCAD model space, with its
 * width and height printed beside it. The bounding box of the stirrup's leading points sets a
 * scale that fits the shape inside the padded cell, centred on the cell. When a realistic
 * thickness is requested, a filled drawing is tried first. If it is not requested or the call
 * returns false, a schematic closed outline with rounded corners and two hook strokes is drawn
 * instead.
 */
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace MIBEZO
{
    public static partial class BeamAutocadSectionDetails
    {
        private static void DrawStirrupShapePreview(dynamic modelSpace, string layer, double cellLeft, double cellBottom, double cellW, double cellH, Stirrups s, bool realisticThickness)
        {
            // Point arrays are read from index 1, so index 0 is never used here.
            if (s == null || s.PointYR == null || s.PointZR == null) return;

            double minY = s.PointYR[1];
            double maxY = s.PointYR[1];
            double minZ = s.PointZR[1];
            double maxZ = s.PointZR[1];
            // The bounding box uses at most the first four points and at least one, whatever
            // PointNumbers holds.
            int np = Math.Min(4, Math.Max(1, s.PointNumbers));
            for (int p = 1; p <= np; p++)
            {
                if (s.PointYR[p] < minY) minY = s.PointYR[p];
                if (s.PointYR[p] > maxY) maxY = s.PointYR[p];
                if (s.PointZR[p] < minZ) minZ = s.PointZR[p];
                if (s.PointZR[p] > maxZ) maxZ = s.PointZR[p];
            }

            // A 0.02 floor keeps the divisions below from blowing up for flat or single-point
            // shapes.
            double shapeW = Math.Max(0.02, maxY - minY);
            double shapeH = Math.Max(0.02, maxZ - minZ);

            double pad = 0.16;
            double maxBoxW = Math.Max(0.08, cellW - 2.0 * pad);
            double maxBoxH = Math.Max(0.08, cellH - 2.0 * pad);
            // Example: a 1.0 by 0.8 cell leaves 0.68 by 0.48, so a 0.3 by 0.5 shape gets min(2.27,
            // 0.96) = 0.96.
            double s1 = Math.Min(maxBoxW / shapeW, maxBoxH / shapeH);

            double cx = cellLeft + cellW * 0.5;
            double cy = cellBottom + cellH * 0.5;
            double shapeCy = 0.5 * (minY + maxY);
            double shapeCz = 0.5 * (minZ + maxZ);

            if (realisticThickness)
            {
                // The offsets combine the cell centre with the scaled shape midpoint so the filled
                // stirrup is centred in the cell.
                double drawDy = cy + shapeCz * s1;
                double drawDx = cx - shapeCy * s1;
                bool ok = BeamAutocadDetailingThickness.TryDrawFilledStirrupCad(modelSpace, layer, AcColor.acYellow, null, s, drawDx, widthReal: 0, theScale: s1, dy: drawDy);
                // If the filled drawing fails, control falls through to the schematic outline
                // below.
                if (ok)
                {
                    string wTxt = Math.Round(shapeW, 2).ToString("0.##", CultureInfo.InvariantCulture);
                    string hTxt = Math.Round(shapeH, 2).ToString("0.##", CultureInfo.InvariantCulture);
                    AddLabel(modelSpace, layer, wTxt, cx, cy + shapeH * s1 * 0.5 + 0.04, 0.08, AcColor.acWhite, false);
                    AddLabel(modelSpace, layer, hTxt, cx + shapeW * s1 * 0.5 + 0.05, cy - 0.04, 0.08, AcColor.acWhite, false);
                    return;
                }
            }

            double l = cx - shapeW * s1 * 0.5;
            double r = cx + shapeW * s1 * 0.5;
            double t = cy + shapeH * s1 * 0.5;
            double bl = cy - shapeH * s1 * 0.5;

            double tan22 = -Math.Tan(22.5 * Math.PI / 180.0);
            // The corner cut is 8% of the shorter drawn side.
            double cut = Math.Min(r - l, t - bl) * 0.08;

            double[] pts =
            {
                l + cut, t,
                r - cut, t,
                r,       t - cut,
                r,       bl + cut,
                r - cut, bl,
                l + cut, bl,
                l,       bl + cut,
                l,       t - cut,
            };

            // Each odd vertex starts a corner segment, and a bulge of minus tan(22.5°) turns it
            // into a clockwise quarter arc.
            double[] bulges = { 0, tan22, 0, tan22, 0, tan22, 0, tan22 };
            BeamAutocadExporter.AddLwPolyline(modelSpace, pts, true, layer, AcColor.acYellow, bulges);

            // The hook length is capped at 20% of the drawn width so hooks stay short on narrow
            // cells.
            double segRun = Math.Min(0.12 * s1, (r - l) * 0.20);
            double stubAng = 45.0 * Math.PI / 180.0;
            double[] hook1 = { r - cut, t, r - cut - segRun * Math.Cos(stubAng), t - segRun * Math.Sin(stubAng) };
            double[] hook2 = { r, t - cut, r - segRun * Math.Cos(stubAng), t - cut - segRun * Math.Sin(stubAng) };
            BeamAutocadExporter.AddLwPolyline(modelSpace, hook1, false, layer, AcColor.acYellow);
            BeamAutocadExporter.AddLwPolyline(modelSpace, hook2, false, layer, AcColor.acYellow);

            // The labels show unscaled dimensions, formatted with up to two decimals and a dot
            // separator.
            string wLabel = Math.Round(shapeW, 2).ToString("0.##", CultureInfo.InvariantCulture);
            string hLabel = Math.Round(shapeH, 2).ToString("0.##", CultureInfo.InvariantCulture);
            AddLabel(modelSpace, layer, wLabel, cx, t + 0.04, 0.08, AcColor.acWhite, false);
            AddLabel(modelSpace, layer, hLabel, r + 0.05, cy - 0.04, 0.08, AcColor.acWhite, false);
        }
    }
}
