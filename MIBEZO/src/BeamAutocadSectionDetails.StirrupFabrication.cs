/*
 * Draws stacked copies of the stirrup shapes that belong to one span and shear part, and labels
 * each leg of a bent bar with its length. Matching stirrups go through DistinctStirrupIndices,
 * which uses StirrupShapeKey to keep one stirrup per diameter, sub-group, number and rounded
 * bounding box. Each remaining stirrup is drawn one row lower than the one before it. Arrays are
 * read from index 1. The short overloads forward with a final argument of 1.0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
namespace MIBEZO
{
    public static partial class BeamAutocadSectionDetails
    {
        private static void DrawStirrupFabrication(dynamic modelSpace, string layer, double sectionLeftX, double originY,
            double widthReal, double theScale, Stirrups[] stirrups, int stirrupsCount,
            int selectedSpan, int shearPart, bool realisticThickness)
        {
            // Forwards with a paperScale of 1.0, so row spacing is not scaled.
            DrawStirrupFabrication(modelSpace, layer, sectionLeftX, originY, widthReal, theScale, stirrups, stirrupsCount,
                selectedSpan, shearPart, realisticThickness, 1.0);
        }

        private static void DrawStirrupFabrication(dynamic modelSpace, string layer, double sectionLeftX, double originY,
            double widthReal, double theScale, Stirrups[] stirrups, int stirrupsCount,
            int selectedSpan, int shearPart, bool realisticThickness, double paperScale)
        {
            if (stirrups == null || stirrupsCount < 1) return;
            // A zero, negative or near-zero paper scale falls back to 1.0, so the rows do not
            // collapse onto one line.
            if (paperScale < 1e-9) paperScale = 1.0;

            var shownIndices = new List<int>();
            // The stirrups array is 1-based, so slot 0 is skipped, and stirrupsCount must not
            // exceed stirrups.Length - 1.
            for (int i = 1; i <= stirrupsCount; i++)
            {
                Stirrups s = stirrups[i];
                if (s == null || s.PointYR == null || s.PointZR == null) continue;
                if (s.InSpan != selectedSpan || s.InGroup != shearPart) continue;
                shownIndices.Add(i);
            }
            // Duplicates are dropped and first-seen order is kept, so the row order follows array
            // order.
            shownIndices = DistinctStirrupIndices(stirrups, shownIndices);
            if (shownIndices.Count == 0) return;

            double baseY = originY;
            // For example, with realistic thickness and paperScale 2 the rows are 0.44 apart, so
            // the fourth row (row 3) sits at originY - 1.32.
            double rowH = (realisticThickness ? 0.22 : 0.12) * paperScale;
            for (int row = 0; row < shownIndices.Count; row++)
            {
                double rowY = baseY - row * rowH;
                DrawStirrupCopy(modelSpace, layer, AcColor.acYellow, sectionLeftX, widthReal, theScale,
                    stirrups[shownIndices[row]], rowY, realisticThickness);
            }
        }

        private static string StirrupShapeKey(Stirrups s)
        {
            if (s == null) return "";
            double minY = s.PointYR[1], maxY = s.PointYR[1], minZ = s.PointZR[1], maxZ = s.PointZR[1];
            // Only the first one to four points form the bounding box. A PointNumbers of zero or
            // less still reads point 1.
            int nPts = Math.Min(4, Math.Max(1, s.PointNumbers));
            for (int i = 1; i <= nPts; i++)
            {
                if (s.PointYR[i] < minY) minY = s.PointYR[i];
                if (s.PointYR[i] > maxY) maxY = s.PointYR[i];
                if (s.PointZR[i] < minZ) minZ = s.PointZR[i];
                if (s.PointZR[i] > maxZ) maxZ = s.PointZR[i];
            }
            // Key: Diameter|InGroupSub|InNum|bboxW|bboxH.
            return s.Diameter.ToString(CultureInfo.InvariantCulture) + "|" +
                s.InGroupSub.ToString(CultureInfo.InvariantCulture) + "|" +
                s.InNum.ToString(CultureInfo.InvariantCulture) + "|" +
                Math.Round(maxY - minY, 3).ToString("0.###", CultureInfo.InvariantCulture) + "|" +
                Math.Round(maxZ - minZ, 3).ToString("0.###", CultureInfo.InvariantCulture);
        }

        public static List<int> DistinctStirrupIndices(Stirrups[] stirrups, List<int> indices)
        {
            var result = new List<int>();
            if (stirrups == null || indices == null) return result;

            var seen = new HashSet<string>();
            for (int k = 0; k < indices.Count; k++)
            {
                int idx = indices[k];
                // Indices outside 1..Length-1 are skipped without notice instead of throwing.
                if (idx < 1 || idx >= stirrups.Length) continue;
                Stirrups s = stirrups[idx];
                if (s == null || s.PointYR == null || s.PointZR == null) continue;
                // HashSet.Add returns false for a key it already holds, so a later stirrup with
                // the same shape is dropped and the earliest index is kept.
                if (!seen.Add(StirrupShapeKey(s))) continue;
                result.Add(idx);
            }
            return result;
        }

        // One segment length label per bar leg. The text is the stock part length (PartLength),
        // not scaled by zoome; only the label positions are scaled.
        public static void LabelDetailingStripPartLengths(dynamic modelSpace, string layer, AcColor color,
            double startX, double startY, double zoome, double yRowCad, double zRunCad,
            ReinforcementBars bar, double textH = 0.08)
        {
            if (modelSpace == null || bar == null) return;
            if (bar.PointNumbers < 2) return;
            BeamBentBarGeometry.FillPartLengths(bar);

            for (int i = 1; i < bar.PointNumbers; i++)
            {
                double len = bar.PartLength[i];
                // When the stored part length is about zero, the true 3D distance between the
                // leg's endpoints is used instead. For example, the points (0,0,0) and (0.3,0,0.4)
                // give 0.5.
                if (len < 1e-9)
                {
                    double dxr = bar.PointXR[i + 1] - bar.PointXR[i];
                    double dyr = bar.PointYR[i + 1] - bar.PointYR[i];
                    double dzr = bar.PointZR[i + 1] - bar.PointZR[i];
                    len = Math.Sqrt(dxr * dxr + dyr * dyr + dzr * dzr);
                }
                // Legs shorter than 0.0001 get no label.
                if (len < 0.0001) continue;
                double px0 = startX + bar.PointXR[i] * zoome;
                double px1 = startX + bar.PointXR[i + 1] * zoome;
                double py0 = startY - bar.PointZR[i] * zoome;
                double py1 = startY - bar.PointZR[i + 1] * zoome;
                // Shifts the drawn Y so that a bar laid out around zRunCad lands on the row at
                // yRowCad.
                double cy0 = yRowCad + (py0 - zRunCad);
                double cy1 = yRowCad + (py1 - zRunCad);
                string txt = Math.Round(len, 2).ToString("0.##", CultureInfo.InvariantCulture);
                double dxp = px1 - px0;
                double dyp2 = cy1 - cy0;
                double segLen = Math.Sqrt(dxp * dxp + dyp2 * dyp2);
                double gap;
                // A leg can have zero drawn length when only its Y coordinate changes, because
                // PointYR is not used for placement. Such a leg gets the steep-leg gap.
                if (segLen <= 1e-9)
                    gap = Math.Max(0.06, textH * 0.85);
                else
                {
                    // An absolute sine below 0.45, which is roughly 27 degrees, counts as shallow.
                    // With textH 0.08, a shallow leg gets a gap of 0.10 and a steep leg gets
                    // max(0.06, 0.068) = 0.068.
                    double absSin = Math.Abs(dyp2 / segLen);
                    // Shallow legs (mostly horizontal): larger push along the normal so text clears the bar.
                    gap = absSin < 0.45
                        ? Math.Max(0.10, textH * 1.25)
                        : Math.Max(0.06, textH * 0.85);
                }
                DrawRotatedSegLabel(modelSpace, layer, px0, cy0, px1, cy1, txt, textH, color,
                    preferAbove: false, gapOverride: gap);
            }
        }

        private static void DrawCombCallout(dynamic modelSpace, string layer,
            double sectionLeftX, double sectionTopY, double widthReal, double theScale,
            BarCallout g, double railY, double labelStartX, string text)
        {
            // Forwards to the fuller overload with a final argument of 1.0.
            DrawCombCallout(modelSpace, layer, sectionLeftX, sectionTopY, widthReal, theScale,
                g, railY, labelStartX, text, 1.0);
        }
    }
}
