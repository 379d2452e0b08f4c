/*
 * Builds magenta bar callouts for AutoCAD beam cross-section drawings, along with section-mark
 * text and stirrup notes. CollectBarCallouts groups the bars that cross the cut at lineXR by kind,
 * diameter and rounded height. The draw methods turn each group's lateral offsets into drawing X
 * coordinates and connect them to a label. BuildStirrupNote picks one of three stirrup table sets
 * by shear part and joins each group's count, diameter and spacing into one line.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Interop.Common;

namespace MIBEZO
{
    public static partial class BeamAutocadSectionDetails
    {
        public static string FormatSectionMark(int index)
        {
            return SectionMark(index);
        }

        /// <summary>کشیدن خط سینه‌ای: یک خط افقی + خطوط عمودی به میلگردها + برچسب</summary>
        private static void DrawCombCallout(
            dynamic modelSpace, string layer,
            double sectionLeftX, double sectionTopY, double widthReal, double theScale,
            BarCallout g, double railY, double labelStartX, string text,
            double paperScale)
        {
            // An empty group draws nothing, which also keeps xs[0] below from failing.
            if (g.Ys.Count < 1) return;
            // A zero, negative or tiny paper scale falls back to 1, so text height and offsets
            // stay positive.
            if (paperScale < 1e-9) paperScale = 1.0;

            var xs = new List<double>();
            for (int i = 0; i < g.Ys.Count; ++i)
                xs.Add(sectionLeftX + (widthReal * 0.5 + g.Ys[i]) * theScale);
            // Sorting makes the first and last entries the outermost bars, which bound the rail.
            xs.Sort();

            // Z is measured downward from the section top, so it is subtracted.
            double barTopY = sectionTopY - g.Z * theScale;
            double txtH = 0.11 * paperScale;

            double railLeftX  = xs[0];
            double railRightX = xs[xs.Count - 1];
            // The rail overshoots the leftmost bar by the larger of 0.03 paper units or 4% of the
            // bar spread. A spread of 1.0 at paper scale 1 gives max(0.03, 0.04) = 0.04.
            double extendLeft = Math.Max(0.03 * paperScale, (railRightX - railLeftX) * 0.04);
            double visRailLeftX = railLeftX - extendLeft;

            // The rail stops 0.02 paper units short of the label so the line does not run into the
            // text.
            double asResult = labelStartX - 0.02 * paperScale;

            // The rail runs at railY, and each vertical tooth drops from it to the bar height.
            AddLine(modelSpace, layer, AcColor.acMagenta, visRailLeftX, railY, asResult, railY);
            for (int i = 0; i < xs.Count; ++i)
                AddLine(modelSpace, layer, AcColor.acMagenta, xs[i], railY, xs[i], barTopY);

            AddLabel(modelSpace, layer, text,
                labelStartX, railY - 0.04 * paperScale, txtH, AcColor.acMagenta, false);
        }

        private static void DrawSideCombCallout(
            dynamic modelSpace, string layer,
            double sectionLeftX, double sectionTopY, double widthReal, double theScale,
            BarCallout g, double labelStartX, string text) 
        {
            // Uses a paper scale of 1.0.
            DrawSideCombCallout(modelSpace, layer, sectionLeftX, sectionTopY, widthReal, theScale, g, labelStartX, text, 1.0);
        }

        private static void DrawSideCombCallout(
            dynamic modelSpace, string layer,
            double sectionLeftX, double sectionTopY, double widthReal, double theScale,
            BarCallout g, double labelStartX, string text, double paperScale)
        {
            if (g.Ys.Count < 1) return;
            if (paperScale < 1e-9) paperScale = 1.0;

            double barTopY = sectionTopY - g.Z * theScale;
            var xs = new List<double>();
            for (int i = 0; i < g.Ys.Count; ++i)
                xs.Add(sectionLeftX + (widthReal * 0.5 + g.Ys[i]) * theScale);
            xs.Sort();

            double txtH = 0.11 * paperScale;
            double railLeftX  = xs[0];
            double railRightX = xs[xs.Count - 1];
            double extendY    = 0.07 * paperScale; // Small indicator mark
            // Unlike the comb callout, the side callout sits at the bar height itself and has no
            // separate rail.
            double anchorY    = barTopY;

            double asResult = labelStartX - 0.02 * paperScale;

            // Vertical lines to bars
            for (int i = 0; i < xs.Count; ++i)
                AddLine(modelSpace, layer, AcColor.acMagenta, xs[i], anchorY - extendY, xs[i], anchorY + extendY);

            // Horizontal line connecting them
            if (xs.Count > 1)
                AddLine(modelSpace, layer, AcColor.acMagenta, railLeftX, anchorY, railRightX, anchorY);

            // Leader to the right
            if (asResult > railRightX)
                AddLine(modelSpace, layer, AcColor.acMagenta, railRightX, anchorY, asResult, anchorY);

            AddLabel(modelSpace, layer, text,
                labelStartX, anchorY - 0.04 * paperScale, txtH, AcColor.acMagenta, false);
        }
        
        private static string SectionMark(int index)
        {
            if (index < 1) index = 1;
            // Indices below 1 are clamped to 1, and letters wrap every 26: index 2 gives "B-B" and
            // index 27 gives "A-A" again.
            char c = (char)('A' + (index - 1) % 26);
            return c.ToString() + "-" + c;
        }

        private static List<BarCallout> CollectBarCallouts(
            ReinforcementBarsD[] barsD, int count, double lineXR)
        {
            var list = new List<BarCallout>();
            if (barsD == null || count < 1) return list;

            // Bars are read from index 1 to count, so element 0 is ignored and the array needs
            // count + 1 entries.
            for (int j = 1; j <= count; ++j)
            {
                var b = barsD[j];
                if (b == null) continue;
                // Bars whose length does not span the cut position are left out.
                if (!BeamBentBarGeometry.LongitudinalCoversX(b, lineXR, 0.0)) continue;

                double z = BeamBentBarGeometry.ZAtX(b, lineXR);
                double y = b.PointYR[1];
                int kind = b.Kind;
                int dia = b.Diameter;
                // Heights are rounded to 3 decimals. A bar joins the first existing group of the
                // same kind and diameter whose key is within 0.015, so grouping depends on bar
                // order.
                double zKey = Math.Round(z, 3);

                BarCallout match = null;
                for (int q = 0; q < list.Count; ++q)
                {
                    var e = list[q];
                    if (e.Kind == kind && e.Diameter == dia && Math.Abs(e.Z - zKey) < 0.015)
                    {
                        match = e;
                        break;
                    }
                }

                if (match == null)
                {
                    match = new BarCallout { Kind = kind, Diameter = dia, Z = zKey };
                    list.Add(match);
                }

                match.Ys.Add(y);
            }

            return list;
        }

        public static string BuildStirrupNote(
            int span, int shearPart,
            int[] suRGr, int[,] suRNo, int[,] suRD, int[,] suRDis,
            int[] spGr, int[,] spNo, int[,] spD, int[,] spDis,
            int[] suLGr, int[,] suLNo, int[,] suLD, int[,] suLDis)
        {
            int grp = 0;
            int[,] numT = null, diaT = null, disT = null;
            // Shear part 1 reads the right-end tables, part 3 reads the left-end tables, and any
            // other value reads the middle tables.
            if (shearPart == 1)
            {
                grp = suRGr != null ? suRGr[span] : 0;
                numT = suRNo; diaT = suRD; disT = suRDis;
            }
            else if (shearPart == 3)
            {
                int cs = span + 1; // چپ‌ها span+1: S1(0)→S2(1)→S3(2)
                grp = suLGr != null ? suLGr[cs] : 0;
                numT = suLNo; diaT = suLD; disT = suLDis;
                span = cs; // تغییر span برای ایندکس آرایه‌ها
            }
            else
            {
                grp = spGr != null ? spGr[span] : 0;
                numT = spNo; diaT = spD; disT = spDis;
            }

            // The note is empty when there is no group or a needed table is null.
            if (grp < 1 || numT == null || diaT == null || disT == null) return "";

            var legs = new List<string>();
            for (int gi = 1; gi <= grp; ++gi)
            {
                int cnt = numT[span, gi];
                int dia = diaT[span, gi];
                int pitch = disT[span, gi];
                // Groups with a zero count or diameter are skipped, while the pitch is not
                // checked.
                if (cnt < 1 || dia < 1) continue;
                // Count 2, diameter 10 and pitch 15 give "2%%c10/15 cm", where %%c is AutoCAD's
                // diameter-symbol code. Several groups are joined with " + ".
                legs.Add(cnt.ToString() + "%%c" + dia.ToString() + "/" + pitch.ToString() + " cm");
            }
            return string.Join(" + ", legs.ToArray());
        }
    }
}
