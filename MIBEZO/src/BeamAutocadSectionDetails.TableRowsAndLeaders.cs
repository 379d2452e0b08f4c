/*
 * Draws table rows, two-segment leaders and text labels into AutoCAD model space as plain lines
 * and text, with every entity in white. A table row is laid out cell by cell from left to right.
 * It places vertical borders and cell text in one pass, then closes the row with a right edge and
 * a bottom edge. The shorter AddLabel overloads all forward to the full overload, filling in white
 * and the default alignment flags.
 */
using System;
using Autodesk.AutoCAD.Interop.Common;

namespace MIBEZO
{
    /// <summary>
    /// Beam section details and tables drawn into AutoCAD model space.
    /// </summary>
    public static partial class BeamAutocadSectionDetails
    {
        private static void DrawTableRow(dynamic modelSpace, string labelLayer, string borderLayer, double x0, double yTop, double[] colW,
            string[] cells, bool header, double rowH, double paperScale)
        {
            // A scale near zero or negative falls back to 1, so text and insets keep a usable
            // size.
            if (paperScale < 1e-9) paperScale = 1.0;

            double x = x0;

            double textH = (header ? 0.11 : 0.10) * paperScale;
            // Caps text at 72% of the row height; with scale 1 and rowH 0.12, header text 0.11
            // shrinks to 0.0864.
            if (textH > rowH * 0.72) textH = rowH * 0.72;
            // Offsets the baseline below the row's midline so the glyphs look vertically centred.
            double textY = yTop - rowH * 0.5 - textH * 0.35;

            // Stops at the shorter array, so extra cells or widths are ignored.
            for (int c = 0; c < cells.Length && c < colW.Length; c++)
            {
                AddLine(modelSpace, borderLayer, AcColor.acWhite, x, yTop, x, yTop - rowH);

                // Body cells in the second column are left-aligned; every other cell is centred.
                bool centered = header || c != 1;
                double tx;
                if (centered)
                {
                    tx = x + colW[c] * 0.5;
                }
                else
                {
                    // With scale 1 and colW 0.5, the inset is min(0.08, 0.06) = 0.06, then floored
                    // at 0.04.
                    double inset = Math.Min(0.08 * paperScale, colW[c] * 0.12);
                    if (inset < 0.04 * paperScale) inset = 0.04 * paperScale;
                    tx = x + inset;
                }
                if (!string.IsNullOrEmpty(cells[c]))
                    AddLabel(modelSpace, labelLayer, cells[c], tx, textY, textH, AcColor.acWhite, false, centered);
                x += colW[c];
            }

            // Only the bottom edge is drawn, not the top.
            AddLine(modelSpace, borderLayer, AcColor.acWhite, x, yTop, x, yTop - rowH);
            AddLine(modelSpace, borderLayer, AcColor.acWhite, x0, yTop - rowH, x, yTop - rowH);
        }

        private static void AddLeader(dynamic ms, string layer, double x1, double y1, double x2, double y2, double x3, double y3)
        {
            // Draws two segments that meet at (x2, y2).
            AddLine(ms, layer, AcColor.acWhite, x1, y1, x2, y2);
            AddLine(ms, layer, AcColor.acWhite, x2, y2, x3, y3);
        }

        /// <summary>Adds white text to model space.</summary>
        public static void AddLabel(dynamic ms, string layer, string text, double x, double y, double height)
        {
            AddLabel(ms, layer, text, x, y, height, AcColor.acWhite, false, false);
        }

        /// <summary>Adds text to model space with an explicit AutoCAD color.</summary>
        public static void AddLabel(dynamic ms, string layer, string text, double x, double y, double height, AcColor color)
        {
            AddLabel(ms, layer, text, x, y, height, color, false, false);
        }

        /// <summary>Adds text to model space with explicit alignment.</summary>
        public static void AddLabel(dynamic ms, string layer, string text, double x, double y, double height, AcColor color, bool rightAlign)
        {
            AddLabel(ms, layer, text, x, y, height, color, rightAlign, false);
        }
    }
}
