/*
 * Draws a stair's side elevation into an AutoCAD model space: an outline built from the stored
 * profile points, a staircase on each sloped segment, and an underside from the thickness line.
 * Dimensions and reinforcement are then placed around it. Bar calculations run first so the later
 * reinforcement export has data, and any exception they throw is ignored. The drawn outline's
 * extents set where the dimensions go, and the text height is scaled from the span. Longitudinal
 * bars are placed below the lowest dimension row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.Interop.Common;

namespace MIBEZO
{
    public partial class StairForm : Form
    {
        private void ExportStairToAutocad(dynamic modelSpace)
        {
            if (modelSpace == null) return;

            try
            {
                CalculatBars();
                CalculatLongitudinalBars();
            }
            catch { }

            // Profile points are read 1-based, from index 1 to pc, so at least two are needed to
            // form one segment.
            int pc = Myglobals.PointNumbersTemp;
            if (pc < 2 || SpanLength2d == null) return;

            int nSteps = 1;
            // Unparsable or non-positive step counts fall back to one step.
            try { nSteps = Convert.ToInt32(textBox2.Text); } catch { nSteps = 1; }
            if (nSteps < 1) nSteps = 1;
            // Tread and riser sizes split the whole run and height evenly, e.g. MaidaLength 0.9
            // and AllZ 0.6 over 3 steps give 0.3 by 0.2.
            double stepWidth = MaidaLength > 1e-6 ? MaidaLength / nSteps : 0;
            double stepRise = AllZ > 1e-6 ? AllZ / nSteps : 0;

            // Outer path, ordered left to right along the span.
            List<double> cad = new List<double>();
            double span = 0;
            bool hasUpper = false;
            double upL = 0, upZ = 0;
            for (int i = 1; i < pc; i++)
            {
                double s0 = span;
                // Heights are shifted by MinZ so the lowest profile point sits at zero.
                double z0 = Myglobals.PointZTemp[i] - MinZ;
                double segment = i < SpanLength2d.Length ? SpanLength2d[i] : 0;
                span += segment;
                double s1 = span;
                double z1 = Myglobals.PointZTemp[i + 1] - MinZ;

                AddCadPt(cad, s0, z0);

                // A segment whose ends differ in height is drawn as steps; flat segments are a
                // single line.
                bool riser = Math.Abs(Myglobals.PointZTemp[i] - Myglobals.PointZTemp[i + 1]) > 0.0001;
                if (riser && stepWidth > 1e-6 && nSteps > 0)
                {
                    // The start of the first stepped segment is kept to anchor the riser and tread
                    // dimensions later.
                    if (!hasUpper) { hasUpper = true; upL = s0; upZ = z0; }
                    for (int k = 1; k <= nSteps; k++)
                    {
                        // Each step adds a riser top, then a tread end; from (0,0) with 0.3 by 0.2
                        // steps this gives (0,0.2), (0.3,0.2), (0.3,0.4) and so on.
                        AddCadPt(cad, s0 + (k - 1) * stepWidth, z0 + k * stepRise);
                        AddCadPt(cad, s0 + k * stepWidth, z0 + k * stepRise);
                    }
                    AddCadPt(cad, s1, z1);
                    // The straight sloped line is drawn separately as a border alongside the
                    // stepped outline.
                    BeamAutocadExporter.AddLwPolyline(modelSpace, new double[] { s0, z0, s1, z1 }, false, "Borders", AcColor.acWhite);
                }
                else
                {
                    AddCadPt(cad, s1, z1);
                }
            }

            List<double> thickLine = new List<double>();
            if (NDamj >= 1 && ThicknessLineX1 != null && ThicknessLineX2 != null)
            {
                AddCadPt(thickLine, ThicknessLineX1[1], ThicknessLineY1[1]);
                for (int k = 1; k <= NDamj && k < ThicknessLineX2.Length; k++)
                    AddCadPt(thickLine, ThicknessLineX2[k], ThicknessLineY2[k]);
            }

            // The underside points are appended in reverse, so the outline runs left to right
            // along the top and returns right to left along the bottom.
            List<double> inner = new List<double>(cad);
            for (int i = thickLine.Count / 2 - 1; i >= 0; i--)
                AddCadPt(inner, thickLine[i * 2], thickLine[i * 2 + 1]);

            // Counts are in doubles, so four means two x,z points; the polyline is closed only
            // when both top and underside exist.
            bool hasUnderside = thickLine.Count >= 4 && cad.Count >= 4;

            if (inner.Count >= 4)
            {
                BeamAutocadExporter.AddLwPolyline(modelSpace, inner.ToArray(), hasUnderside, "Borders", AcColor.acWhite);
            }

            // Extents of the drawn outline, used to place the dimensions.
            double minPlotZ = 0;
            double maxPlotX = span;
            double maxPlotZ = 0;
            for (int i = 0; i + 1 < inner.Count; i += 2)
            {
                if (inner[i + 1] < minPlotZ) minPlotZ = inner[i + 1];
                if (inner[i] > maxPlotX) maxPlotX = inner[i];
                if (inner[i + 1] > maxPlotZ) maxPlotZ = inner[i + 1];
            }
            // The height extent is never less than the stair's total rise.
            if (maxPlotZ < AllZ) maxPlotZ = AllZ;

            double spanLen = Math.Max(span, Math.Max(AllZ, 1));
            // Text height is 2.8% of the larger of span and rise, kept between 0.08 and 0.15; a 4
            // m span gives 0.112.
            double txtHSpan = Math.Max(0.08, Math.Min(0.15, spanLen * 0.028));
            double stairSpanDimOff = txtHSpan * 3.2;
            double stairElevDimOff = txtHSpan * 6.4;

            span = 0;
            for (int i = 1; i < pc; i++)
            {
                double s0 = span;
                double segment = i < SpanLength2d.Length ? SpanLength2d[i] : 0;
                span += segment;
                // Zero-length segments get no span dimension.
                if (segment < 0.0001) continue;
                BeamAutocadExporter.AddAlignedDimension(modelSpace, s0, minPlotZ, span, minPlotZ, -stairSpanDimOff, segment,
                    "Dimensions", null, txtHSpan);
            }

            // Total span
            if (span > 0.0001)
            {
                // The overall span row sits twice as far below the outline as the per-segment row.
                BeamAutocadExporter.AddAlignedDimension(modelSpace, 0, minPlotZ, span, minPlotZ, -txtHSpan * 6.4, span,
                    "Dimensions", null, txtHSpan);
            }

            // Total height at the right edge
            double elevTotal = maxPlotZ > 1e-6 ? maxPlotZ : AllZ;
            if (elevTotal > 0.0001)
            {
                BeamAutocadExporter.AddAlignedDimension(modelSpace, maxPlotX, 0, maxPlotX, elevTotal,
                    -stairSpanDimOff, elevTotal, "Dimensions", null, txtHSpan);
            }

            // Riser (height) and tread (step width) dims at the middle step
            if (hasUpper && stepWidth > 0.0001 && stepRise > 0.0001)
            {
                // Integer division picks the middle step, e.g. 5 steps give step 2, with at least
                // step 1.
                int midStep = Math.Max(1, nSteps / 2);
                double tx = upL + (midStep - 1) * stepWidth;
                double ty = upZ + (midStep - 1) * stepRise;
                double detOff = Math.Max(0.06, txtHSpan * 0.75);
                BeamAutocadExporter.AddAlignedDimension(modelSpace, tx, ty, tx, ty + stepRise,
                    detOff * 2.2, stepRise, "Dimensions", null, detOff);
                BeamAutocadExporter.AddAlignedDimension(modelSpace, tx, ty + stepRise, tx + stepWidth, ty + stepRise,
                    detOff * 2.2, stepWidth, "Dimensions", null, detOff);
            }

            // The bar drawing is placed below the lowest dimension row with a further five text
            // heights of clearance.
            ExportLongitudinalPolylines(modelSpace, "Longitudinal Reinforcement", "Labels", minPlotZ - stairElevDimOff - txtHSpan * 5, txtHSpan);
            ExportStepPolylines(modelSpace, "Shear Reinforcement");
        }
    }
}
