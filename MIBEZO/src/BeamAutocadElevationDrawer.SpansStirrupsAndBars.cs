/*
 * Draws a multi-span beam elevation into the active AutoCAD model space through late-bound COM
 * calls, then returns the extents and placement it used. One method runs a fixed sequence of
 * passes that share a running horizontal position JL and a growing depth maxExtendS. The passes
 * draw the beam outline and support faces, then support break symbols, then grid axes with span
 * dimensions, then the overall and support/clear-span dimension chains, then stirrup zones with
 * ticks and labels. Each longitudinal bar is then drawn twice: at its true elevation, and as a
 * shifted detailing copy with part lengths and a label. All beam data arrays are read 1-based,
 * with supports indexed one past the spans.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Interop.Common;

namespace MIBEZO
{
    public static partial class BeamAutocadElevationDrawer
    {
        /// <summary>
        /// Each position is a beam-unit distance along the axis times Zoome, added to startX;
        /// depths below the top are subtracted from startY, so y falls as the beam goes down.
        /// minval and maxval return the unscaled left and right outer ends: -SupportWeidth[1]/2,
        /// and the sum of span lengths plus half the last support. maxExtendS ends as the tallest
        /// span height plus 2.0, startX is 0, startY is sheetOriginY and Zoome is cadUnitScale.
        /// Layername must hold entries 1, 3, 5, 6 and 7.
        /// </summary>
        public static void Draw(
            BeamDesignerForm d,
            dynamic AcadApp,
            string[] Layername,
            string labelLayer,
            string sectionLayer,
            double sheetOriginY,
            bool thicknessLongitudinal,
            bool thicknessDetailing,
            double cadUnitScale,
            string longBarPrefix,
            out double minval,
            out double maxval,
            out double maxExtendS,
            out float startX,
            out float startY,
            out float Zoome)
        {
            if (d == null) throw new ArgumentNullException("d");

            // A zero, negative or tiny scale falls back to 1, so every scaled coordinate, text
            // height and dimension gap stays non-zero.
            if (cadUnitScale < 1e-9) cadUnitScale = 1.0;
            if (string.IsNullOrWhiteSpace(longBarPrefix)) longBarPrefix = "AMS_Long";

            double[] bX0 = new double[3];
            double[] bX1 = new double[3];
            double variable;
            dynamic objekte = null;
            dynamic objText = null;
            dynamic objNum = null;
            dynamic obj = null;
            Zoome = (float)cadUnitScale;
            startX = 0f;
            startY = (float)sheetOriginY;
            float x1 = 0f;
            float y1 = 0f;
            float x2 = 0f;
            float y2 = 0f;
            float dimX = 0f;
            float dimY = 0f;
            float lineX = 0f;
            float lineY = 0f;
            minval = 0;
            maxval = 0;
            maxExtendS = -1000000;
            string sText = "";
            // Text height and the gaps used for label offsets, grid bubbles and dimension offsets
            // all scale with cadUnitScale; at scale 1 text is 0.16 units high.
            double textSize = 0.16 * cadUnitScale;
            double dimGap = cadUnitScale;
            // The deepest soffit plus 0.5 becomes the depth where support-face lines stop; heights
            // 0.6 and 0.5 give 1.1.
            double JL = 0; maxExtendS = -1000000;
            for (int i = 1; i <= d.Spans; i++)
                if (d.SpanHeight[i] > maxExtendS) maxExtendS = d.SpanHeight[i];
            maxExtendS = maxExtendS + 0.5;
            // Positions are measured from the first support centre, so the beam's left outer edge
            // sits at minus half the first support width.
            JL = -d.SupportWeidth[1] / 2; minval = JL;
            // Each span draws its top edge at startY and its soffit between the inner faces of its
            // two supports, at its own height. Vertical support-face lines run from the soffit
            // ends down to maxExtendS. Example with supports 0.3 wide and spans 4 and 5: span 1
            // top runs -0.15 to 4 and soffit 0.15 to 3.85; span 2 top runs 4 to 9.15 and soffit
            // 4.15 to 8.85.
            for (int i = 1; i <= d.Spans; i++)
            {
                x1 = startX + (float)(JL * Zoome);
                y1 = startY;
                JL = JL + d.BeamLength[i];
                // The first span's top edge also covers the left half of the first support, and
                // the last span's covers the right half of the last support; with a single span
                // both adjustments apply.
                if (i == 1) JL = JL + d.SupportWeidth[i] / 2;
                if (i == d.Spans) JL = JL + d.SupportWeidth[i + 1] / 2;
                x2 = startX + (float)(JL * Zoome);
                y2 = startY;
                bX0[0] = x1;
                bX0[1] = y1;
                bX0[2] = 0;
                bX1[0] = x2;
                bX1[1] = y2;
                bX1[2] = 0;
                objekte = AcadApp.ActiveDocument.ModelSpace.AddLine(bX0, bX1);
                objekte.Layer = Layername[1];
                objekte.color = AcColor.acWhite;
                variable = d.SupportWeidth[i] / 2;
                // For the first span x1 is at the support's outer edge, so a full support width,
                // not half, is needed to reach its inner face. The outer end also gets a vertical
                // line from the top edge down to maxExtendS.
                if (i == 1)
                {
                    variable = d.SupportWeidth[i];
                    lineX = x1;
                    lineY = y1;
                    dimX = lineX;
                    dimY = startY - (float)(maxExtendS * Zoome);
                    bX0[0] = lineX;
                    bX0[1] = lineY;
                    bX0[2] = 0;
                    bX1[0] = dimX;
                    bX1[1] = dimY;
                    bX1[2] = 0;
                    objekte = AcadApp.ActiveDocument.ModelSpace.AddLine(bX0, bX1);
                    objekte.Layer = Layername[1];
                    objekte.color = AcColor.acWhite;
                }
                x1 = x1 + (float)(variable * Zoome);
                y1 = startY - (float)(d.SpanHeight[i] * Zoome);
                variable = d.SupportWeidth[i + 1] / 2;
                // Mirror of the first-span case: x2 is at the last support's outer edge, so the
                // full width is stepped back and the right outer end gets its own full-height
                // line.
                if (i == d.Spans)
                {
                    variable = d.SupportWeidth[i + 1];
                    lineX = x2;
                    lineY = y2;
                    dimX = lineX;
                    dimY = startY - (float)(maxExtendS * Zoome);
                    bX0[0] = lineX;
                    bX0[1] = lineY;
                    bX0[2] = 0;
                    bX1[0] = dimX;
                    bX1[1] = dimY;
                    bX1[2] = 0;
                    objekte = AcadApp.ActiveDocument.ModelSpace.AddLine(bX0, bX1);
                    objekte.Layer = Layername[1];
                    objekte.color = AcColor.acWhite;
                }
                x2 = x2 - (float)(variable * Zoome);
                y2 = startY - (float)(d.SpanHeight[i] * Zoome);
                bX0[0] = x1;
                bX0[1] = y1;
                bX0[2] = 0;
                bX1[0] = x2;
                bX1[1] = y2;
                bX1[2] = 0;
                objekte = AcadApp.ActiveDocument.ModelSpace.AddLine(bX0, bX1);
                objekte.Layer = Layername[1];
                objekte.color = AcColor.acWhite;
                // Both support-face lines start at soffit level (y1 and y2 are equal here) and run
                // down to maxExtendS.
                lineX = x1;
                lineY = y2;
                dimX = lineX;
                dimY = startY - (float)(maxExtendS * Zoome);
                bX0[0] = lineX;
                bX0[1] = lineY;
                bX0[2] = 0;
                bX1[0] = dimX;
                bX1[1] = dimY;
                bX1[2] = 0;
                objekte = AcadApp.ActiveDocument.ModelSpace.AddLine(bX0, bX1);
                objekte.Layer = Layername[1];
                objekte.color = AcColor.acWhite;
                lineX = x2;
                lineY = y2;
                dimX = lineX;
                dimY = startY - (float)(maxExtendS * Zoome);
                bX0[0] = lineX;
                bX0[1] = lineY;
                bX0[2] = 0;
                bX1[0] = dimX;
                bX1[1] = dimY;
                bX1[2] = 0;
                objekte = AcadApp.ActiveDocument.ModelSpace.AddLine(bX0, bX1);
                objekte.Layer = Layername[1];
                objekte.color = AcColor.acWhite;
            }
            // Break symbols sit at maxExtendS depth, centred on each support centreline, which is
            // the running sum of preceding span lengths; supports of width 1e-6 or less get none.
            variable = startY - (float)(maxExtendS * Zoome);
            double dimSupportSoffit = 0;
            for (int k = 1; k <= d.Spans + 1; k++)
            {
                double supportNd = d.SupportWeidth[k];
                if (supportNd > 1e-6)
                {
                    double tlxN = startX + (dimSupportSoffit - supportNd * 0.5) * Zoome;
                    double trxN = startX + (dimSupportSoffit + supportNd * 0.5) * Zoome;
                    DrawSupportBreakSymbol(AcadApp.ActiveDocument.ModelSpace, Layername[1], tlxN, trxN, variable);
                }
                if (k <= d.Spans) dimSupportSoffit = dimSupportSoffit + d.BeamLength[k];
            }
            // JL now holds the right outer end; later passes restart JL and reuse maxExtendS as a
            // moving depth for successive dimension rows.
            maxval = JL;
            JL = 0;
            // The span-length row lies 1 below the support-face depth. A vertical axis line runs
            // from it to 0.5 above the top edge, capped by a circle of radius 0.3*dimGap whose
            // centre is one radius above the line end, so the circle sits on the line.
            maxExtendS = maxExtendS + 1;
            for (int i = 1; i <= d.Spans; i++)
            {
                x1 = startX + (float)(JL * Zoome);
                y1 = startY - (float)(maxExtendS * Zoome);
                JL = JL + d.BeamLength[i];
                x2 = startX + (float)(JL * Zoome);
                y2 = y1;
                obj = BeamAutocadExporter.AddAlignedDimension(AcadApp.ActiveDocument.ModelSpace, x1, y1, x2, y2, -0.22 * dimGap, d.BeamLength[i], Layername[3], null, textSize);
                // Each span draws the axis at its left support; the last span also draws the
                // right-hand one, giving Spans+1 axes.
                if (i == d.Spans)
                {
                    lineX = x2;
                    lineY = y2;
                    dimX = lineX;
                    dimY = startY + (float)(0.5 * Zoome);
                    bX0[0] = lineX;
                    bX0[1] = lineY;
                    bX0[2] = 0;
                    bX1[0] = dimX;
                    bX1[1] = dimY;
                    bX1[2] = 0;
                    objekte = AcadApp.ActiveDocument.ModelSpace.AddLine(bX0, bX1);
                    objekte.Layer = Layername[3];
                    objekte.color = AcColor.acWhite;
                    bX0[0] = dimX;
                    bX0[1] = dimY + 0.3 * dimGap;
                    bX0[2] = 0;
                    variable = 0.3 * dimGap;
                    objNum = AcadApp.ActiveDocument.ModelSpace.AddCircle(bX0, variable);
                    objNum.Layer = Layername[3];
                    objNum.color = AcColor.acWhite;
                }
                lineX = x1;
                lineY = y1;
                dimX = lineX;
                dimY = startY + (float)(0.5 * Zoome);
                bX0[0] = lineX;
                bX0[1] = lineY;
                bX0[2] = 0;
                bX1[0] = dimX;
                bX1[1] = dimY;
                bX1[2] = 0;
                objekte = AcadApp.ActiveDocument.ModelSpace.AddLine(bX0, bX1);
                objekte.Layer = Layername[3];
                objekte.color = AcColor.acWhite;
                bX0[0] = dimX;
                bX0[1] = dimY + 0.3 * dimGap;
                bX0[2] = 0;
                variable = 0.3 * dimGap;
                objNum = AcadApp.ActiveDocument.ModelSpace.AddCircle(bX0, variable);
                objNum.Layer = Layername[3];
                objNum.color = AcColor.acWhite;
            }
            // The overall length, from the first to the last support centre, goes on a row 1
            // lower; JL still holds the sum of span lengths from the previous loop.
            maxExtendS = maxExtendS + 1;
            x1 = startX;
            y1 = startY - (float)(maxExtendS * Zoome);
            x2 = startX + (float)(JL * Zoome);
            y2 = y1;
            obj = BeamAutocadExporter.AddAlignedDimension(AcadApp.ActiveDocument.ModelSpace, x1, y1, x2, y2, -0.22 * dimGap, JL, Layername[3], null, textSize);
            // The support-width and clear-span chain sits halfway between the two rows above,
            // starting at the left outer edge. Clear span is length minus half of each adjoining
            // support, e.g. 4 - 0.15 - 0.15 = 3.7. A zero-width support gets no dimension, but JL
            // still advances by zero, so the chain stays continuous.
            JL = -d.SupportWeidth[1] / 2;
            maxExtendS = maxExtendS - 0.5;
            for (int i = 1; i <= d.Spans; i++)
            {
                x1 = startX + (float)(JL * Zoome);
                y1 = startY - (float)(maxExtendS * Zoome);
                JL = JL + d.SupportWeidth[i];
                x2 = startX + (float)(JL * Zoome);
                y2 = y1;
                if (d.SupportWeidth[i] > 0)
                {
                    obj = BeamAutocadExporter.AddAlignedDimension(AcadApp.ActiveDocument.ModelSpace, x1, y1, x2, y2, -0.22 * dimGap, d.SupportWeidth[i], Layername[3], null, textSize);
                }
                x1 = startX + (float)(JL * Zoome);
                y1 = startY - (float)(maxExtendS * Zoome);
                JL = JL + d.BeamLength[i] - d.SupportWeidth[i] / 2 - d.SupportWeidth[i + 1] / 2;
                x2 = startX + (float)(JL * Zoome);
                y2 = y1;
                obj = BeamAutocadExporter.AddAlignedDimension(AcadApp.ActiveDocument.ModelSpace, x1, y1, x2, y2, -0.22 * dimGap, d.BeamLength[i] - d.SupportWeidth[i] / 2 - d.SupportWeidth[i + 1] / 2, Layername[3], null, textSize);
                // Only the last span adds the right-hand support, so each support is dimensioned
                // once.
                if (i == d.Spans)
                {
                    x1 = startX + (float)(JL * Zoome);
                    y1 = startY - (float)(maxExtendS * Zoome);
                    JL = JL + d.SupportWeidth[i + 1];
                    x2 = startX + (float)(JL * Zoome);
                    y2 = y1;
                    if (d.SupportWeidth[i + 1] > 0)
                    {
                        obj = BeamAutocadExporter.AddAlignedDimension(AcadApp.ActiveDocument.ModelSpace, x1, y1, x2, y2, -0.22 * dimGap, d.SupportWeidth[i + 1], Layername[3], null, textSize);
                    }
                }
            }
            // In the stirrup pass, the first span's JL moves to the inner face of the first
            // support, then by the span's start offset SpanShearX[i,1]. A later span starts on its
            // support's inner face only when the previous span's start offset, positive zone
            // lengths and end offset (added at the loop bottom) sum to its clear span.
            JL = -d.SupportWeidth[1] / 2;
            double Num = 0;
            double Num1 = 0;
            double Num2 = 0;
            double Num3 = 0;
            int Num4 = 0;
            double lenNd = 0;
            int Num5 = 0;
            for (int i = 1; i <= d.Spans; i++)
            {
                JL = JL + d.SupportWeidth[i] + d.SpanShearX[i, 1];
                // Each span has three zones. k=1 reads its groups from the span's own SuR arrays,
                // k=2 from Sp, and k=3 from the SuL arrays of the following support (index i+1). A
                // zone of length 0 or less draws nothing and does not advance JL.
                for (int k = 1; k <= 3; k++)
                {
                    lenNd = d.SpanShearDis[i, k];
                    if (lenNd > 0)
                    {
                        // Num fixes the zone start, since JL only advances after all groups are
                        // drawn; every group in a zone therefore spaces its ticks from the same
                        // start.
                        Num = JL;
                        if (k == 1) Num5 = d.ShearBarsSuRGR[i];
                        if (k == 2) Num5 = d.ShearBarsSpGR[i];
                        if (k == 3) Num5 = d.ShearBarsSuLGR[i + 1];
                        // The label joins each group as its No value, "C", D value, "/", Dis
                        // value, separated by " + ". With no groups the label is empty, but the
                        // zone line and length text are still drawn.
                        sText = "";
                        for (int j = 1; j <= Num5; j++)
                        {
                            if (k == 1)
                            {
                                Num1 = d.ShearBarsSuRDis[i, j];
                                Num3 = d.ShearBarsSuRD[i, j];
                                Num4 = d.ShearBarsSuRNo[i, j];
                            }
                            if (k == 2)
                            {
                                Num1 = d.ShearBarsSpDis[i, j];
                                Num3 = d.ShearBarsSpD[i, j];
                                Num4 = d.ShearBarsSpNo[i, j];
                            }
                            if (k == 3)
                            {
                                Num1 = d.ShearBarsSuLDis[i + 1, j];
                                Num3 = d.ShearBarsSuLD[i + 1, j];
                                Num4 = d.ShearBarsSuLNo[i + 1, j];
                            }
                            if (j != Num5)
                            {
                                sText = sText + Num4 + "C" + Num3.ToString() + "/" + Num1 + " + ";
                            }
                            else
                            {
                                sText = sText + Num4 + "C" + Num3.ToString() + "/" + Num1;
                            }
                            // The Dis value divided by 100 gives the step, and the zone is split
                            // into a whole number of equal steps by rounding the count up.
                            // Example: length 1.0 and Dis 15 give step 0.15, xx = ceil(6.67) = 7
                            // and an actual step of 1/7, about 0.143, with ticks at h = 0..7. A
                            // value of 0 or less draws no ticks.
                            Num2 = Num1 / 100;
                            if (Num2 > 0)
                            {
                                int xx = Convert.ToInt32(Math.Ceiling((lenNd / Num2)));
                                Num2 = lenNd / xx;
                                int start = 0;
                                // Ticks at zone boundaries are shared: zone 1 drops its last tick
                                // and zone 3 its first. In the example zone 1 draws h = 0..6 and
                                // zone 3 h = 1..7, while the middle zone draws both ends.
                                if (k == 1) xx = xx - 1;
                                if (k == 3) start = 1;
                                for (int h = start; h <= xx; h++)
                                {
                                    // Each tick is vertical between the zone's two depths
                                    // SpanShearZ1 and SpanShearZ2; the thickness flag passed is
                                    // the longitudinal one.
                                    x1 = startX + (float)((Num + h * Num2) * Zoome);
                                    y1 = startY - (float)(d.SpanShearZ1[i, k] * Zoome);
                                    x2 = x1;
                                    y2 = startY - (float)(d.SpanShearZ2[i, k] * Zoome);
                                    BeamAutocadDetailingThickness.DrawElevationStirrupTickCad(AcadApp.ActiveDocument.ModelSpace, Layername[6], AcColor.acYellow, x1, y1, y2, Num3, Zoome, thicknessLongitudinal);
                                }
                            }
                        }
                        // The zone line goes at the depth from ShearAnnotationYFromSoffit. End
                        // zones are cyan and the middle zone yellow, and both labels reuse the
                        // line's colour.
                        x1 = startX + (float)(JL * Zoome);
                        y1 = startY - (float)(ShearAnnotationYFromSoffit(d) * Zoome);
                        JL = JL + d.SpanShearDis[i, k];
                        x2 = startX + (float)(JL * Zoome);
                        y2 = y1;
                        bX0[0] = x1;
                        bX0[1] = y1;
                        bX0[2] = 0;
                        bX1[0] = x2;
                        bX1[1] = y2;
                        bX1[2] = 0;
                        objekte = AcadApp.ActiveDocument.ModelSpace.AddLine(bX0, bX1);
                        objekte.Layer = Layername[7];
                        if (k == 1) objekte.color = AcColor.acCyan;
                        if (k == 2) objekte.color = AcColor.acYellow;
                        if (k == 3) objekte.color = AcColor.acCyan;
                        // The group label sits 0.12*dimGap above the zone line, and the length,
                        // rounded to 3 decimals with an "m" suffix, 0.14*dimGap below. Both start
                        // 0.3*dimGap left of the line midpoint and are left aligned.
                        lineX = (x1 + x2) / 2 - (float)(0.3 * dimGap);
                        lineY = y1 + (float)(0.12 * dimGap);
                        bX0[0] = lineX;
                        bX0[1] = lineY;
                        bX0[2] = 0;
                        objText = AcadApp.ActiveDocument.ModelSpace.AddText(sText, bX0, textSize);
                        objText.Layer = labelLayer;
                        objText.Alignment = AcAlignment.acAlignmentLeft;
                        objText.Backward = false;
                        objText.Rotation = 0;
                        if (k == 1) objText.color = AcColor.acCyan;
                        if (k == 2) objText.color = AcColor.acYellow;
                        if (k == 3) objText.color = AcColor.acCyan;
                        double JLText = Math.Round(lenNd, 3);
                        sText = JLText.ToString() + "m";
                        lineX = (x1 + x2) / 2 - (float)(0.3 * dimGap);
                        lineY = y1 - (float)(0.14 * dimGap);
                        bX0[0] = lineX;
                        bX0[1] = lineY;
                        bX0[2] = 0;
                        objText = AcadApp.ActiveDocument.ModelSpace.AddText(sText, bX0, textSize);
                        objText.Layer = labelLayer;
                        objText.Alignment = AcAlignment.acAlignmentLeft;
                        objText.Backward = false;
                        objText.Rotation = 0;
                        if (k == 1) objText.color = AcColor.acCyan;
                        if (k == 2) objText.color = AcColor.acYellow;
                        if (k == 3) objText.color = AcColor.acCyan;
                    }
                }
                // The end offset closes the span, so the next span's SupportWeidth step starts
                // from here.
                JL += d.SpanShearX[i, 2];
            }
            // Each bar is drawn at its true elevation from PointXR/PointZR and as a detailing
            // copy, moved so its lowest point lands at the level set by its first PointYR. Bars
            // with fewer than two points are skipped entirely, label included.
            int number = 1;
            while (number <= d.ReinforcementBarNumber)
            {
                string st = "";
                // The label base reads Number, "T", Diameter.
                st = d.ReinforcementBar[number].Number.ToString() + "T" + d.ReinforcementBar[number].Diameter.ToString();
                AcColor colorBar = BeamAutocadExporter.ColorForLongBarKind(d.ReinforcementBar[number].Kind);
                int pointCount = d.ReinforcementBar[number].PointNumbers;
                if (pointCount < 2) { number++; continue; }
                float y1V = (float)(startY - d.ReinforcementBar[number].PointYR[1] * Zoome);
                float z1V = (float)(startY - d.ReinforcementBar[number].PointZR[1] * Zoome);
                double ye;
                // Only the lowest Z from the run is kept; it replaces the first point's Z as the
                // reference for the shifted copy.
                BeamBentBarGeometry.GetLongitudinalRun(d.ReinforcementBar[number], out _, out ye, out double lowestZ);
                z1V = (float)(startY - lowestZ * Zoome);
                double[] coord1 = new double[pointCount * 2];
                double[] coord2 = new double[pointCount * 2];
                for (int i = 1; i <= pointCount; i++)
                {
                    float px = (float)(startX + d.ReinforcementBar[number].PointXR[i] * Zoome);
                    float pzElev = (float)(startY - d.ReinforcementBar[number].PointZR[i] * Zoome);
                    // The shift is pzSec = y1V + (pzElev - z1V). Example with startY 0 and Zoome
                    // 1: PointYR[1] = -3 gives y1V = 3, and lowest Z 0.05 gives z1V = -0.05. A
                    // point at Z 0.55 (pzElev -0.55) then lands at 3 - 0.5 = 2.5, and the lowest
                    // point lands at 3.
                    float pzSec = y1V + (pzElev - z1V);
                    coord1[(i - 1) * 2] = px;
                    coord1[(i - 1) * 2 + 1] = pzElev;
                    coord2[(i - 1) * 2] = px;
                    coord2[(i - 1) * 2 + 1] = pzSec;
                }
                string layer = Layername[5];

                // A filled strip is drawn only when longitudinal thickness is on and the strip
                // sides can be built. Otherwise, including when building fails, a thin open
                // polyline through coord1 is drawn on layer 5.
                if (thicknessLongitudinal
                    && BeamAutocadDetailingThickness.TryBuildStripSides(
                        d.ReinforcementBar[number], startX, startY, Zoome, startY, startY,
                        out List<double[]> l1, out List<double[]> l2, out List<double[]> _, out ye))
                {
                    BeamAutocadDetailingThickness.DrawFilledOpenBarCad(
                        AcadApp.ActiveDocument.ModelSpace, l1, l2, layer, colorBar);
                }
                else
                {
                    BeamAutocadExporter.AddLwPolyline(AcadApp.ActiveDocument.ModelSpace, coord1, false, layer, colorBar);
                }

                // The detailing copy goes on a layer chosen by bar kind and diameter under
                // longBarPrefix. It uses the detailing thickness flag and y1V/z1V, so the strip is
                // shifted the same way as coord2.
                string lenLayer = BeamAutocadExporter.EnsureLongitudinalLayer(
                    AcadApp,
                    d.ReinforcementBar[number].Kind,
                    d.ReinforcementBar[number].Diameter,
                    longBarPrefix);
                if (thicknessDetailing
                    && BeamAutocadDetailingThickness.TryBuildStripSides(
                        d.ReinforcementBar[number], startX, startY, Zoome, y1V, z1V,
                        out List<double[]> detail1, out List<double[]> detail2, out _, out ye))
                {
                    BeamAutocadDetailingThickness.DrawFilledOpenBarCad(
                        AcadApp.ActiveDocument.ModelSpace, detail1, detail2, lenLayer, colorBar);
                }
                else
                {
                    BeamAutocadExporter.AddLwPolyline(AcadApp.ActiveDocument.ModelSpace, coord2, false, lenLayer, colorBar);
                }

                // Part-length labels are placed on the shifted detailing copy, not on the
                // true-elevation bar.
                BeamAutocadSectionDetails.LabelDetailingStripPartLengths(
                    AcadApp.ActiveDocument.ModelSpace, labelLayer, colorBar, startX, startY, Zoome, y1V, z1V,
                    d.ReinforcementBar[number], 0.08);

                // Label example: bar 3 with Number 2, Diameter 16 and 3D length 5.4321 reads "(3)
                // 2T16 , L= 5.432 m".
                double barLength = Math.Round(BeamBentBarGeometry.PolylineLength3D(d.ReinforcementBar[number]), 3);
                sText = "(" + number.ToString() + ") " + st + " , L= " + barLength.ToString() + " m";
                // The label sits above the midpoint of the main run segment of the shifted copy,
                // so MainRunSegmentIndex must return an index with a following point. Kind 2 bars
                // get a smaller lift than the others.
                int mainSeg = MainRunSegmentIndex(d.ReinforcementBar[number]);
                float x1L = (float)(startX + d.ReinforcementBar[number].PointXR[mainSeg] * Zoome);
                float x2L = (float)(startX + d.ReinforcementBar[number].PointXR[mainSeg + 1] * Zoome);
                float y1L = (float)(startY - d.ReinforcementBar[number].PointZR[mainSeg] * Zoome);
                float y2L = (float)(startY - d.ReinforcementBar[number].PointZR[mainSeg + 1] * Zoome);
                float y1LSec = y1V + (y1L - z1V);
                float y2LSec = y1V + (y2L - z1V);
                float shapeMidX = (x1L + x2L) * 0.5f;
                float shapeMidY = (y1LSec + y2LSec) * 0.5f;
                float labelLift = d.ReinforcementBar[number].Kind == 2
                    ? (float)(textSize * 0.02 + 0.006)
                    : (float)(textSize * 0.08 + 0.015);
                lineX = shapeMidX;
                lineY = shapeMidY + labelLift;
                bX0[0] = lineX;
                bX0[1] = lineY;
                bX0[2] = 0;
                objText = AcadApp.ActiveDocument.ModelSpace.AddText(sText, bX0, textSize);
                objText.Layer = labelLayer;
                // Bottom-centre alignment is tried first, with both insertion and alignment points
                // set to the anchor. If AutoCAD rejects it, plain centre alignment is tried; if
                // that also fails, the text keeps its default placement at the anchor.
                try
                {
                    objText.Alignment = AcAlignment.acAlignmentBottomCenter;
                    objText.InsertionPoint = bX0;
                    objText.TextAlignmentPoint = bX0;
                }
                catch
                {
                    try
                    {
                        objText.Alignment = AcAlignment.acAlignmentCenter;
                        objText.TextAlignmentPoint = bX0;
                    }
                    catch { }
                }
                objText.Backward = false;
                objText.Rotation = 0;
                objText.color = colorBar;
                number++;
            }
        }
    }
}
