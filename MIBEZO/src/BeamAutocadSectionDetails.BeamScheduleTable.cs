/*
 * Draws a beam bar schedule into an AutoCAD model space as a title, a header row and one row per
 * usable bar, stacked downward from the origin. Each bar row holds an index, a count-and-diameter
 * label, a length, a count and a weight, plus a small shape sketch. All sizes scale with
 * paperScale. The method returns the Y reached at the bottom so callers can place more content
 * below.
 */
using System;
using System.Globalization;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;

namespace MIBEZO
{
    /// <summary>
    /// Bar-schedule table for beam section sheets.
    /// </summary>
    public static partial class BeamAutocadSectionDetails
    {
        public static double DrawBeamScheduleTable(
            dynamic modelSpace,
            string labelLayer,
            string borderLayer,
            double originX,
            double originY,
            ReinforcementBars[] bars,
            int barCount,
            bool weightUnitKg,
            bool thicknessSchedule,
            double paperScale)
        {
            // With nothing to draw, the origin Y comes back unchanged, so a caller stacking
            // content simply continues at the same height.
            if (modelSpace == null || bars == null || barCount < 1)
                return originY;

            // A zero, negative or tiny scale falls back to 1 so that no size collapses to zero.
            if (paperScale < 1e-9) paperScale = 1.0;

            double rowH = 0.72 * paperScale;
            double titleH = 0.28 * paperScale;
            // The widths sum to 6.5 units, so a scale of 50 gives a table 325 units wide.
            double[] colW =
            {
                0.40 * paperScale,
                0.95 * paperScale,
                3.00 * paperScale,
                0.85 * paperScale,
                0.45 * paperScale,
                0.85 * paperScale
            };
            double colSum = 0;
            for (int c0 = 0; c0 < colW.Length; c0++) colSum += colW[c0];
            string wtHeader = weightUnitKg ? "Wt (kg)" : "Wt (t)";
            string[] headers = { "#", "Bar", "Shape", "L (m)", "N", wtHeader };
            double ps = paperScale;

            AddLabel(modelSpace, labelLayer, "Beam bar schedule",
                originX + 0.08 * ps, originY + titleH * 0.5 - 0.13 * ps * 0.35, 0.13 * ps);

            double curY = originY;
            DrawTableRow(modelSpace, labelLayer, borderLayer, originX, curY, colW, headers,
                true, titleH, ps);
            curY -= titleH;

            // Bars are read from index 1 to barCount, so element 0 is ignored and the array must
            // hold at least barCount + 1 entries.
            for (int i = 1; i <= barCount; i++)
            {
                ReinforcementBars bar = bars[i];
                // A skipped bar draws no row, but the # column shows i, so row numbers can have
                // gaps.
                if (bar == null || bar.PointNumbers < 2) continue;

                // Part lengths are filled before the polyline length is measured.
                BeamBentBarGeometry.FillPartLengths(bar);
                double lenM = Math.Round(BeamBentBarGeometry.PolylineLength3D(bar), 3);
                // A count of zero or less is treated as one bar.
                int n = bar.Number > 0 ? bar.Number : 1;
                string barLabel = n + "T" + bar.Diameter;
                // The weight is length × count × unit weight, rounded to 2 decimals; the tonne
                // figure divides this rounded kilogram value by 1000.
                double wtKg = Math.Round(lenM * n * BeamDesignQuantities.UnitWeightKgPerM(bar.Diameter), 2);
                string wtStr = weightUnitKg
                    ? wtKg.ToString("0.##", CultureInfo.InvariantCulture)
                    : (wtKg / 1000.0).ToString("0.####", CultureInfo.InvariantCulture);

                string[] cells =
                {
                    i.ToString(CultureInfo.InvariantCulture),
                    barLabel,
                    "",
                    lenM.ToString("0.###", CultureInfo.InvariantCulture),
                    n.ToString(CultureInfo.InvariantCulture),
                    wtStr
                };
                DrawTableRow(modelSpace, labelLayer, borderLayer, originX, curY, colW, cells,
                    false, rowH, ps);

                // The sketch box starts after the # and Bar columns and is inset by the pad on
                // every side.
                double shapeLeft = originX + colW[0] + colW[1];
                double pad = 0.06 * ps;
                DrawBarShapePreview(modelSpace, labelLayer,
                    shapeLeft + pad, curY - rowH + pad,
                    colW[2] - 2 * pad, rowH - 2 * pad,
                    bar, thicknessSchedule);

                curY -= rowH;
            }

            double tableTop = originY + titleH;
            double tableBot = curY;
            AddLine(modelSpace, borderLayer, AcColor.acWhite, originX, tableTop, originX + colSum, tableTop);
            AddLine(modelSpace, borderLayer, AcColor.acWhite, originX, tableBot, originX + colSum, tableBot);
            AddLine(modelSpace, borderLayer, AcColor.acWhite, originX, tableTop, originX, tableBot);
            AddLine(modelSpace, borderLayer, AcColor.acWhite, originX + colSum, tableTop, originX + colSum, tableBot);
            // The bottom of the outer frame is returned.
            return tableBot;
        }
    }
}
