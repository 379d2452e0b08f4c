using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;

namespace MIBEZO
{
    public static partial class BeamAutocadSectionDetails
    {
        /* ============================================================
         * EMBEDDED STIRRUP SCHEDULE TABLE
         * ============================================================
         * Draws a bar-schedule table into the given model space.
         * Each row is one unique stirrup shape (identical A, B, diameter),
         * with a small preview of its shape in the Shape column.
         *
         * Returns the Y coordinate of the lowest point drawn so the
         * caller can keep stacking additional content underneath
         * without overlapping. If there are no stirrups, the method
         * returns originY unchanged.
         */
        public static double DrawStirrupScheduleTable(
            dynamic modelSpace,
            string labelLayer,
            string borderLayer,
            double originX,
            double originY,
            Stirrups[] stirrups,
            int stirrupsCount,
            bool weightUnitKg,
            bool realisticThickness,
            double paperScale)
        {
            if (modelSpace == null || stirrups == null || stirrupsCount < 1)
                return originY;

            // A zero or negative scale would collapse every row height and column width, so it
            // falls back to 1.
            if (paperScale < 1e-9) paperScale = 1.0;

            List<StirrupScheduleGroup> groups = new List<StirrupScheduleGroup>();

            // The stirrup array is 1-based: slot 0 is never read, and stirrupsCount is the last
            // valid index.
            for (int i = 1; i <= stirrupsCount; i++)
            {
                Stirrups st = stirrups[i];
                if (st == null || st.PointYR == null || st.PointZR == null) continue;
                if (st.Diameter < 1) continue;

                double minY = st.PointYR[1], maxY = st.PointYR[1];
                double minZ = st.PointZR[1], maxZ = st.PointZR[1];
                // At most the first four corner points set the bounding box; a count of zero or
                // less still reads point 1 so min and max stay defined.
                int pointCount = Math.Min(4, Math.Max(1, st.PointNumbers));

                for (int p = 1; p <= pointCount; p++)
                {
                    if (st.PointYR[p] < minY) minY = st.PointYR[p];
                    if (st.PointYR[p] > maxY) maxY = st.PointYR[p];
                    if (st.PointZR[p] < minZ) minZ = st.PointZR[p];
                    if (st.PointZR[p] > maxZ) maxZ = st.PointZR[p];
                }

                // Width and height are floored at 0.01 so a degenerate stirrup still gets a
                // visible row and thumbnail, then rounded to 3 places for display and grouping.
                double bWidth = Math.Round(Math.Max(0.01, maxY - minY), 3);
                double bHeight = Math.Round(Math.Max(0.01, maxZ - minZ), 3);

                /* Cut length for a rectangular stirrup: perimeter plus
                 * two hook extension allowances. */
                double hookExt = 0.05;
                // Example: A = 0.25, B = 0.45 gives 2 x 0.70 + 2 x 0.05 = 1.50 m.
                double cutLen = Math.Round(2.0 * (bWidth + bHeight) + 2.0 * hookExt, 3);

                StirrupScheduleGroup g = null;
                for (int j = 0; j < groups.Count; j++)
                {
                    StirrupScheduleGroup cand = groups[j];
                    // Dimensions within 0.012 of an existing row are treated as the same shape,
                    // which absorbs rounding noise. The first stirrup seen fixes the row's A, B, L
                    // and sample, so later matches never shift the row.
                    if (cand.Diameter == st.Diameter &&
                        Math.Abs(cand.A - bWidth) < 0.012 &&
                        Math.Abs(cand.B - bHeight) < 0.012)
                    {
                        g = cand; break;
                    }
                }

                if (g == null)
                {
                    g = new StirrupScheduleGroup() { Diameter = st.Diameter, A = bWidth, B = bHeight, L = cutLen, Count = 0, Sample = st };
                    groups.Add(g);
                }
                g.Count++;
            }

            // Every stirrup may be skipped as null or with a diameter below 1, leaving nothing to
            // draw.
            if (groups.Count < 1) return originY;

            /* ---------------- Table geometry ---------------- */
            double rowH = 0.72 * paperScale;     /* per schedule row */
            double hdrH = 0.28 * paperScale;     /* column header row */

            /* Column widths: #, Bar, Shape, A, B, L, N, Wt */
            double[] cellW = new double[] {
                0.35 * paperScale,   /* # */
                0.7  * paperScale,   /* Bar */
                2.2  * paperScale,   /* Shape */
                0.65 * paperScale,   /* A */
                0.65 * paperScale,   /* B */
                0.7  * paperScale,   /* L */
                0.4  * paperScale,   /* N */
                0.8  * paperScale    /* Wt */
            };
            double tableWidth = 0d;
            for (int c = 0; c < cellW.Length; c++) tableWidth += cellW[c];

            string weightLabel = weightUnitKg ? "Wt (kg)" : "Wt (t)";
            string[] headers = new string[] { "#", "Bar", "Shape", "A (m)", "B (m)", "L (m)", "N", weightLabel };

            /* Table title sits in the band above the header row. */
            double titleH = 0.13 * paperScale;
            // The title baseline sits half a header height above originY, inside the band that the
            // outer border extends over.
            AddLabel(modelSpace, labelLayer, "Stirrup schedule", originX + 0.08 * paperScale, originY + (hdrH * 0.5) - titleH * 0.35, titleH);

            double rowY = originY;

            /* Header row */
            DrawTableRow(modelSpace, labelLayer, borderLayer, originX, rowY, cellW, headers, true, hdrH, paperScale);
            // Rows are stacked downward from originY, so each row's top is the running rowY and
            // its bottom is rowY minus its height.
            rowY = rowY - hdrH;

            /* Data rows */
            for (int r = 0; r < groups.Count; r++)
            {
                StirrupScheduleGroup g = groups[r];

                // Weight is cut length x count x mass per metre for the bar size. It is rounded to
                // 0.01 kg before any tonne conversion, so tonnes show at most four decimals.
                double gWeightKg = Math.Round(g.L * g.Count * BeamDesignQuantities.UnitWeightKgPerM(g.Diameter), 2);
                string weightText = weightUnitKg
                    ? gWeightKg.ToString("0.##", CultureInfo.InvariantCulture)
                    : (gWeightKg / 1000.0).ToString("0.####", CultureInfo.InvariantCulture);

                string[] values = new string[]
                {
                    (r + 1).ToString(CultureInfo.InvariantCulture),
                    "T" + g.Diameter.ToString(CultureInfo.InvariantCulture),
                    "",
                    g.A.ToString("0.###", CultureInfo.InvariantCulture),
                    g.B.ToString("0.###", CultureInfo.InvariantCulture),
                    g.L.ToString("0.###", CultureInfo.InvariantCulture),
                    g.Count.ToString(CultureInfo.InvariantCulture),
                    weightText
                };

                DrawTableRow(modelSpace, labelLayer, borderLayer, originX, rowY, cellW, values, false, rowH, paperScale);

                /* Embed the stirrup shape preview in the Shape column of
                 * this row. The column starts after the # and Bar columns. */
                double thumbX = originX + cellW[0] + cellW[1];
                double thumbPad = 0.06 * paperScale;
                // The thumbnail is inset by thumbPad on all sides so its box never touches the
                // cell borders; its origin is the cell's lower-left corner.
                DrawStirrupShapePreview(
                    modelSpace,
                    labelLayer,
                    thumbX + thumbPad,
                    rowY - rowH + thumbPad,
                    cellW[2] - 2.0 * thumbPad,
                    rowH - 2.0 * thumbPad,
                    g.Sample,
                    realisticThickness);

                rowY -= rowH;
            }

            /* Outer border of whole table (title band, header and data). */
            double topY = originY + hdrH;
            // After the loop, rowY is the bottom edge of the last data row, and that is also the
            // returned lowest point.
            double botY = rowY;

            AddLine(modelSpace, borderLayer, AcColor.acWhite, originX, topY, originX + tableWidth, topY);
            AddLine(modelSpace, borderLayer, AcColor.acWhite, originX, botY, originX + tableWidth, botY);
            AddLine(modelSpace, borderLayer, AcColor.acWhite, originX, topY, originX, botY);
            AddLine(modelSpace, borderLayer, AcColor.acWhite, originX + tableWidth, topY, originX + tableWidth, botY);

            return botY;
        }
    }
}
