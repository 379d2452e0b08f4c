/*
 * Draws stair reinforcement into an AutoCAD model space through late-bound COM calls, reading the
 * form's 1-based bar arrays. Longitudinal bars become polylines in the drawing, plus a
 * straightened copy of each bar in a schedule with its label. Step bars become corner-smoothed
 * polylines, and shear-bar cross-sections become red circles. CadBarRadius supplies the shared
 * diameter-to-radius rule for the circles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIBEZO
{
    public partial class StairForm : Form
    {
        /// <summary>
        /// Each bar's end offset is 0.02 times its type's segs value, applied diagonally. Each type
        /// flips its own sign after every bar, so consecutive bars of one type are drawn with their
        /// offsets on opposite sides. Example: the first type-0 bar has segs 2, giving a start at
        /// (x-0.04, y-0.04); the next type-0 bar uses -2 and mirrors that.
        /// </summary>
        private void ExportLongitudinalPolylines(dynamic modelSpace, string layer, string labelLayer, double scheduleY, double textH)
        {
            int HighSegs = 2;
            int NormalSegs = 1;
            int ShearSegs = -1;

            for (int i = 1; i <= LongitudinalBarsNumber; i++)
            {
                int nPts = LongitudinalBarPoints[i];
                if (nPts < 2) continue;

                // A type other than 0, 1 or 2 keeps the normal offset but never flips it.
                int segs = NormalSegs;
                if (LongitudinalBarType[i] == 0) segs = HighSegs;
                if (LongitudinalBarType[i] == 1) segs = NormalSegs;
                if (LongitudinalBarType[i] == 2) segs = ShearSegs;

                // Polyline στο σχέδιο — διαδοχικά σημεία XY
                var plinePoints = new List<double>();
                double xs = LongitudinalBarX[i, 1];
                double ys = LongitudinalBarY[i, 1];
                // Extra point before the first real point; it is not counted in the bar length.
                AddCadPt(plinePoints, xs - 0.02 * segs, ys - 0.02 * segs);

                double totalLen = 0;
                var lenSegs = new List<double>();
                // Lengths are measured only between real points. For example, points (0,0) and
                // (3,4) give one segment of 5, and totalLen is 5.
                for (int p = 1; p <= nPts; p++)
                {
                    AddCadPt(plinePoints, LongitudinalBarX[i, p], LongitudinalBarY[i, p]);
                    if (p < nPts)
                    {
                        double dx = LongitudinalBarX[i, p + 1] - LongitudinalBarX[i, p];
                        double dy = LongitudinalBarY[i, p + 1] - LongitudinalBarY[i, p];
                        double seg = Math.Sqrt(dx * dx + dy * dy);
                        lenSegs.Add(seg);
                        totalLen += seg;
                    }
                }

                double xLast = LongitudinalBarX[i, nPts];
                double yLast = LongitudinalBarY[i, nPts];
                AddCadPt(plinePoints, xLast + 0.02 * segs, yLast + 0.02 * segs);

                var plineColor = LongitudinalBarType[i] == 2
                    ? Autodesk.AutoCAD.Interop.Common.AcColor.acGreen
                    : Autodesk.AutoCAD.Interop.Common.AcColor.acMagenta;
                if (plinePoints.Count >= 4)
                    BeamAutocadExporter.AddLwPolyline(modelSpace, plinePoints.ToArray(), false, layer, plineColor);

                // Schedule rows stack downward 3.4 text heights apart, with bar 1 at scheduleY.
                double yLabel = scheduleY - (i - 1) * (textH * 3.4);
                var schedulePoly = new List<double>();
                double sx = 0;
                AddCadPt(schedulePoly, 0, yLabel);
                // The bar's segments are laid end to end along x, so the schedule line's length
                // equals totalLen.
                for (int p = 0; p < lenSegs.Count; p++)
                {
                    sx += lenSegs[p];
                    AddCadPt(schedulePoly, sx, yLabel);
                }
                if (schedulePoly.Count >= 4)
                    BeamAutocadExporter.AddLwPolyline(modelSpace, schedulePoly.ToArray(), false, layer, plineColor);

                // A count of zero or less is labelled as one copy.
                int nCopies = LongitudinalBarN[i] > 0 ? LongitudinalBarN[i] : 1;
                string label = "(" + i + ")  " + FormatLongitudinalBarSpec(nCopies, LongitudinalBarD[i], totalLen);
                AddCadLabel(modelSpace, label, 0, yLabel + textH * 0.35, textH * 0.85, labelLayer);

                // The flip happens after drawing, so the next bar of the same type uses the
                // opposite sign.
                if (LongitudinalBarType[i] == 0) HighSegs = -HighSegs;
                if (LongitudinalBarType[i] == 1) NormalSegs = -NormalSegs;
                if (LongitudinalBarType[i] == 2) ShearSegs = -ShearSegs;
            }
        }

        private void ExportStepPolylines(dynamic modelSpace, string layer)
        {
            int stepBarNumber = 1;
            // If the textbox text does not parse, the count falls back to 1 bar.
            try { stepBarNumber = Convert.ToInt32(textBox2.Text); } catch { stepBarNumber = 1; }
            if (stepBarNumber < 1)
                return;

            for (int a = 1; a <= stepBarNumber; a++)
            {
                int n = StepsBarPoints[a];
                if (n >= 2 && StepsBarPointX != null)
                {
                    // A diameter above 0.05 is taken as millimetres and divided by 1000, and one
                    // below 0.006 is replaced by 0.012. The bend radius is twice the diameter, at
                    // least 0.012; for example, 12 becomes 0.012, giving a radius of 0.024.
                    double r = StepBarD[a] > 0 ? StepBarD[a] : StepsBarsD;
                    if (r > 0.05) r /= 1000.0;
                    if (r < 0.006) r = 0.012;
                    double rd = Math.Max(2.0 * r, 0.012);

                    var nodes = new List<double[]>(n);
                    for (int j = 1; j <= n; j++)
                        nodes.Add(new double[] { StepsBarPointX[a, j], StepsBarPointY[a, j], 0.0 });

                    // Corners exist only with three or more points; if smoothing returns nothing
                    // usable, the raw points are drawn.
                    var display = n >= 3 ? GlRebarGeometry.SmoothPolylineCorners(nodes, rd, 8) : nodes;
                    if (display == null || display.Count < 2)
                        display = nodes;

                    var plineAt = new List<double>();
                    for (int k = 0; k < display.Count; k++)
                        AddCadPt(plineAt, display[k][0], display[k][1]);

                    if (plineAt.Count >= 4)
                        BeamAutocadExporter.AddLwPolyline(modelSpace, plineAt.ToArray(), false, layer, Autodesk.AutoCAD.Interop.Common.AcColor.acGreen);
                }

                // This check skips only the circle, because the polyline above is already drawn.
                if (StepsBarPointXSh == null)
                    continue;

                // The diameter falls back from the per-step value to the common one, then to
                // DiameterUP.
                double shd = StepBarDSh[a] > 0 ? StepBarDSh[a] : (StepsBarsDSh > 0 ? StepsBarsDSh : DiameterUP);
                double shR = CadBarRadius(shd);
                var pt = new double[] { StepsBarPointXSh[a], StepsBarPointYSh[a], 0.0 };
                // A failed circle is ignored so the rest of the export still runs.
                try
                {
                    var c = modelSpace.AddCircle(pt, shR);
                    c.Layer = layer;
                    c.color = Autodesk.AutoCAD.Interop.Common.AcColor.acRed;
                }
                catch { }
            }

            if (ShearBarsT == null || NDamj < 1)
                return;
            for (int j = 1; j <= NDamj; j++)
            {
                // This stops before indexing past the top-count array.
                if (j >= ShearBarsT.Length) break;
                for (int a = 0; a < ShearBarsT[j]; a++)
                    AddBarCircle(modelSpace, ShearBarXT[j, a], ShearBarYT[j, a], ShearBarDT[j, a] > 0 ? ShearBarDT[j, a] : DiameterUP, layer);
                for (int a = 0; a < ShearBarsB[j]; a++)
                    AddBarCircle(modelSpace, ShearBarXB[j, a], ShearBarYB[j, a], ShearBarDB[j, a] > 0 ? ShearBarDB[j, a] : DiameterDN, layer);
            }
        }

        private static void AddBarCircle(dynamic modelSpace, double x, double y, double diameter, string layer)
        {
            double r = CadBarRadius(diameter);
            try
            {
                var c = modelSpace.AddCircle(new double[] { x, y, 0.0 }, r);
                c.Layer = layer;
                c.color = Autodesk.AutoCAD.Interop.Common.AcColor.acRed;
            }
            catch { }
        }

        /// <summary>
        /// Values above 0.05 are treated as millimetres. Values below 0.004, including zero, become
        /// 0.012. For example, 16 gives 0.016 and a radius of 0.008, while 0 gives a radius of
        /// 0.006.
        /// </summary>
        private static double CadBarRadius(double d)
        {
            if (d > 0.05) d /= 1000.0;
            if (d < 0.004) d = 0.012;
            return d * 0.5;
        }
    }
}
