/*
 * Draws a scaled vertical elevation of the selected column into a given rectangle, and resizes the
 * form's reinforcement and stirrup arrays so callers can write to the indices they need. The
 * drawing reads joint levels from the analysis bridge, or builds them from span lengths if that
 * fails. It then fits the column height and the widest section into the bounds and draws, span by
 * span, the outline, section and bar labels, tie zones and grouped bar tags. Detailed stirrups and
 * draft bars are drawn after the span loop, with each point rotated by its frame's angle and
 * projected onto the viewed side. The Ensure methods grow arrays without shrinking them, and the
 * Grow1D and Grow2D helpers keep existing values when they copy.
 */
using Newtonsoft.Json;
using System;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using ETABSv1;
using Tao.OpenGl;
using Point = Clipper2Lib.Point64;
using System.Linq;

namespace MIBEZO
{
    public partial class ColumnDesignerForm : Form
    {

        /// <summary>مسقط رأسي للتفاصيل الإنشائية للعمود.</summary>
        public void DrawColumnDetailingElevationTo(Graphics g, RectangleF bounds, int language = 0)
        {
            // Bounds smaller than 40 pixels on either side leave no room for the fixed text
            // reserve, so nothing is drawn. Selection index 0 is treated as "none", because column
            // and span arrays are used from index 1.
            if (g == null || bounds.Width < 40 || bounds.Height < 40) return;
            if (selectedAamood < 1 || F == null) return;
            if (!(F is MainForm mf) || mf.AamoodElement == null || selectedAamood >= mf.AamoodElement.Length || mf.AamoodElement[selectedAamood] == null)
                return;
            // n is the number of spans (storeys) in the selected column. Every later loop runs
            // over spans 1..n or joints 0..n.
            int n = mf.AamoodElement[selectedAamood].SpanNumber;
            if (n < 1 || WidthSec == null || HeightSec == null) return;

            // zOfJoint[0] is the bottom joint of span 1, and zOfJoint[s] is the second (upper)
            // joint of span s, so there are n+1 levels.
            double[] zOfJoint = new double[n + 1];
            try
            {
                // SpanBeams[s, 1] holds the frame number for span s. Its joints are looked up in
                // the model through the bridge.
                int span1 = mf.AamoodElement[selectedAamood].SpanBeams[1, 1];
                int j1f = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameFirstJoint(span1);
                zOfJoint[0] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j1f);
                for (int s = 1; s <= n; s++)
                {
                    int frS = mf.AamoodElement[selectedAamood].SpanBeams[s, 1];
                    int j2 = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameSecondJoint(frS);
                    zOfJoint[s] = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetZ(j2);
                }
            }
            catch
            {
                // If any bridge lookup throws, the levels are rebuilt from zero by adding
                // SpanLength[s], or 3.0 when that entry is missing or near zero. For example,
                // lengths 3.2, 0, 3.0 give levels 0, 3.2, 6.2, 9.2.
                zOfJoint[0] = 0;
                for (int s = 1; s <= n; s++)
                {
                    double slen = 3.0;
                    if (SpanLength != null && s < SpanLength.Length && Math.Abs(SpanLength[s]) > 1e-6)
                        slen = Math.Abs(SpanLength[s]);
                    zOfJoint[s] = zOfJoint[s - 1] + slen;
                }
            }

            // Levels are scanned for their true minimum and maximum rather than taking the first
            // and last, so out-of-order model levels still fit in the drawing.
            double zMin = zOfJoint[0];
            double zMaxJ = zOfJoint[n];
            for (int i = 0; i <= n; i++)
            {
                if (zOfJoint[i] < zMin) zMin = zOfJoint[i];
                if (zOfJoint[i] > zMaxJ) zMaxJ = zOfJoint[i];
            }
            // A floor of 0.5 keeps the scale finite when every joint sits at the same level.
            double height = Math.Max(zMaxJ - zMin, 0.5);

            // Side 1..4 picks which face is viewed. Sides 2 and 4 show section widths, and sides 1
            // and 4 mirror horizontal offsets through sb = -1.
            int side = anySide;
            if (side < 1 || side > 4) side = 1;
            bool horizontal = (side == 2 || side == 4);
            int sb = (side == 1 || side == 4) ? -1 : 1;

            // The widest section dimension seen from this side, never below 0.5, sets the width
            // reserved for the column and places every annotation column to its right.
            double maxSecExtent = 0.5;
            for (int cc = 1; cc <= n && cc < WidthSec.Length && cc < HeightSec.Length; cc++)
            {
                double wAlong = horizontal ? WidthSec[cc] : HeightSec[cc];
                if (wAlong > maxSecExtent) maxSecExtent = wAlong;
            }

            double dimTextReserve = 5.5;

            // The horizontal extent is 1.2 units for the level axis and labels, plus the widest
            // section, plus 5.5 units for the text and bar tags.
            double elevLenTotal = 1.2 + maxSecExtent + dimTextReserve;
            float margin = 6f;
            float usableW = Math.Max(40f, bounds.Width - 2 * margin);
            float usableH = Math.Max(40f, bounds.Height - 2 * margin);
            // Scale (pixels per model unit) is the tighter of the two fits. For bounds 400×300,
            // widths 0.6 and height 9: usable 388×288, total width 7.3, so scale = min(53.15, 32)
            // = 32. The 4 px floor can let a tall column overflow, and the clip trims it.
            float scale = (float)Math.Min(usableW / elevLenTotal, usableH / height);
            if (scale < 4f) scale = 4f;
            float elevW = (float)(elevLenTotal * scale);
            float elevH = (float)(height * scale);
            // The drawing is centred in the usable area. originX is the model x = 0 line, placed
            // 1.2 units right of the left edge of the drawing.
            float originLeft = bounds.X + margin + (usableW - elevW) * 0.5f;
            float originX = originLeft + (float)(1.2 * scale);
            float yBot = bounds.Y + margin + (usableH + elevH) * 0.5f;
            // Screen y grows downward, so ZtoY subtracts the height above zMin from the bottom
            // baseline.
            Func<double, float> ZtoY = (z) => yBot - (float)((z - zMin) * scale);
            Func<double, float> Xw = (x) => originX + (float)(x * scale);

            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            // The caller's clip is saved here and restored at the end, so the clip set for drawing
            // does not leak to later painting.
            Region prevClip = g.Clip;
            g.SetClip(bounds);
            // Font sizes follow the scale but stay within 6–9 pt for span text and 5.5–8 pt for
            // small labels.
            float spanFontSize = Math.Max(6f, Math.Min(9f, scale * 0.09f));
            using (Font spanFont = new Font("Tahoma", spanFontSize))
            using (Font drawFont1 = new Font("Tahoma", Math.Max(5.5f, Math.Min(8f, scale * 0.075f))))
            using (SolidBrush drawBrush = new SolidBrush(Color.Black))
            using (Pen blackPen = new Pen(Color.Black, 1f))
            using (Pen greenPen = new Pen(Color.Green, 1.2f))
            using (Pen boldGreenPen = new Pen(Color.Green, 2f))
            using (Pen linePen = new Pen(Color.DarkGray, 0.9f))
            using (Pen RedPen = new Pen(Color.Red, 1.5f))
            {
                // The level axis sits half the widest section plus 0.5 units left of the
                // centreline, clear of any column outline.
                float axisX = Xw(-(maxSecExtent / 2.0 + 0.5));
                g.DrawLine(blackPen, axisX, ZtoY(zMin), axisX, ZtoY(zMaxJ));
                for (int s = 0; s <= n; s++)
                {
                    float yj = ZtoY(zOfJoint[s]);
                    g.DrawLine(blackPen, axisX - (float)(0.15 * scale), yj, axisX + (float)(0.15 * scale), yj);
                    // Levels are rounded to three decimals and formatted with the invariant
                    // culture, so labels use a dot regardless of the machine's locale.
                    string lab = Math.Round(zOfJoint[s], 3).ToString(CultureInfo.InvariantCulture);
                    SizeF sz = g.MeasureString(lab, spanFont);
                    g.DrawString(lab, spanFont, drawBrush, axisX - 2f - sz.Width, yj - spanFontSize - 1f);
                }
                // A red base line marks the lowest level, from just left of the axis to just past
                // the widest section.
                g.DrawLine(RedPen, axisX - (float)(0.25 * scale), ZtoY(zMin),
                    Xw((maxSecExtent / 2.0) + 0.3), ZtoY(zMin));
                int textSign = 1;
                // Spans are walked from joint 0 upward, but section data is read with the reversed
                // index c = n - span, so span 0 uses section n. textSign alternates the bar-tag
                // offset from one span to the next.
                for (int span = 0; span < n; span++)
                {
                    int c = n - span;
                    if (c < 1) continue;
                    if (c >= WidthSec.Length) continue;
                    double cw = horizontal ? WidthSec[c] : HeightSec[c];
                    // A zero or missing section dimension falls back to the widest extent, so the
                    // outline is never drawn with zero width.
                    if (cw < 1e-6) cw = maxSecExtent;

                    float yTop = ZtoY(zOfJoint[span]);
                    float yBot2 = ZtoY(zOfJoint[span + 1]);
                    double offLocal = 0;
                    int memberIdx = span + 1;
                    // The column's horizontal offset is taken from FrameDeltaX2 or FrameDeltaY2,
                    // chosen by the viewed side and indexed by span+1, then mirrored by sb.
                    if (FrameDeltaX2 != null && FrameDeltaY2 != null && memberIdx < FrameDeltaX2.Length)
                        offLocal = horizontal ? FrameDeltaY2[memberIdx] : FrameDeltaX2[memberIdx];
                    float cx = Xw(sb * offLocal);
                    float txL = cx - (float)(cw / 2.0 * scale);
                    float txR = cx + (float)(cw / 2.0 * scale);
                    float midY = (yTop + yBot2) * 0.5f;

                    // The storey height label sits at mid-span on the level axis, beside the joint
                    // level labels.
                    string spanText = Math.Round(zOfJoint[span + 1] - zOfJoint[span], 3).ToString(CultureInfo.InvariantCulture);
                    SizeF spanSz = g.MeasureString(spanText, spanFont);
                    g.DrawString(spanText, spanFont, drawBrush, axisX - 2f - spanSz.Width, midY - spanFontSize * 0.5f);

                    g.DrawLine(blackPen, txL, yTop, txR, yTop);
                    g.DrawLine(blackPen, txL, yBot2, txR, yBot2);
                    g.DrawLine(blackPen, txL, yTop, txL, yBot2);
                    g.DrawLine(blackPen, txR, yTop, txR, yBot2);

                    double wSec = WidthSec[c];
                    double hSec = HeightSec[c];
                    int nmbrR = (ReinforcementNumber != null && c < ReinforcementNumber.Length) ? ReinforcementNumber[c] : 0;
                    int diR = (ReinforcementDiameter != null && c < ReinforcementDiameter.Length) ? ReinforcementDiameter[c] : 0;
                    // The tie count shown is AsawerNumber + 1. Without tie data it shows 1 tie of
                    // diameter 8.
                    int nmbrT = (AsawerNumber != null && c < AsawerNumber.Length) ? AsawerNumber[c] + 1 : 1;
                    int diT = (AsawerDiameter != null && c < AsawerDiameter.Length) ? AsawerDiameter[c] : 8;

                    // Language 1 and 2 select the alternate label text. Any other value gives
                    // English.
                    string infoSec = language == 1 ? string.Format(CultureInfo.InvariantCulture, "المقطع: (العرض= {0} × الارتفاع= {1})", wSec, hSec) :
                                     language == 2 ? string.Format(CultureInfo.InvariantCulture, "Сечение: (B= {0} × H= {1})", wSec, hSec) :
                                     string.Format(CultureInfo.InvariantCulture, "Section: (Width= {0} x Height= {1})", wSec, hSec);
                    string infoBar = language == 1 ? string.Format(CultureInfo.InvariantCulture, "قضبان: {0} D {1}", nmbrR, diR) :
                                     language == 2 ? string.Format(CultureInfo.InvariantCulture, "Стержни: {0} D {1}", nmbrR, diR) :
                                     string.Format(CultureInfo.InvariantCulture, "Bars: {0} D {1}", nmbrR, diR);
                    string infoTie = language == 1 ? string.Format(CultureInfo.InvariantCulture, "أساور: {0} D {1}", nmbrT, diT) :
                                     language == 2 ? string.Format(CultureInfo.InvariantCulture, "Хомуты: {0} D {1}", nmbrT, diT) :
                                     string.Format(CultureInfo.InvariantCulture, "Stirrups: {0} D {1}", nmbrT, diT);

                    // The three info lines start 1.8 font heights above mid-span and step down by
                    // 1.25 font heights, one unit right of the widest section.
                    float infoOx = Xw(maxSecExtent / 2.0 + 1.0);
                    float infoY = midY - spanFontSize * 1.8f;
                    g.DrawString(infoSec, spanFont, drawBrush, infoOx, infoY);
                    infoY += spanFontSize * 1.25f;
                    g.DrawString(infoBar, spanFont, drawBrush, infoOx, infoY);
                    infoY += spanFontSize * 1.25f;
                    g.DrawString(infoTie, spanFont, drawBrush, infoOx, infoY);

                    // A tie layout has three stacked zones measured up from the span's lower
                    // joint: bottom, middle, then top, each with its own spacing. Missing data
                    // gives zero-length zones.
                    double disBtm = (AsawerDisBottom != null && c < AsawerDisBottom.Length) ? AsawerDisBottom[c] : 0;
                    double disMid = (AsawerDisMiddle != null && c < AsawerDisMiddle.Length) ? AsawerDisMiddle[c] : 0;
                    double disTop = (AsawerDisTop != null && c < AsawerDisTop.Length) ? AsawerDisTop[c] : 0;
                    double sBtm = (AsawerSBottom != null && c < AsawerSBottom.Length) ? AsawerSBottom[c] : 0;
                    double sMid = (AsawerSMiddle != null && c < AsawerSMiddle.Length) ? AsawerSMiddle[c] : 0;
                    double sTop = (AsawerSTop != null && c < AsawerSTop.Length) ? AsawerSTop[c] : 0;

                    float dimX2 = Xw(maxSecExtent / 2.0 + 0.25);
                    // Each zone gets a vertical dimension line at dimX2, a leader at its upper end
                    // reaching the column's right face, and an "S=" spacing label (alternate text
                    // for language 1). Zones shorter than 1e-6 are skipped.
                    Action<double, double, double> drawSegZoneDim = (zLo, zHi, sVal) =>
                    {
                        if (zHi - zLo < 1e-6) return;
                        float yLo = ZtoY(zLo);
                        float yHi = ZtoY(zHi);
                        g.DrawLine(linePen, dimX2, yLo, dimX2, yHi);
                        g.DrawLine(linePen, dimX2, yHi, txR, yHi);
                        float lblY = (yLo + yHi) * 0.5f;
                        string lbl = language == 1
                            ? "تباعد= " + Math.Round(sVal, 3).ToString(CultureInfo.InvariantCulture)
                            : "S= " + Math.Round(sVal, 3).ToString(CultureInfo.InvariantCulture);
                        g.DrawString(lbl, drawFont1, drawBrush, dimX2 + 2f, lblY - drawFont1.Size * 0.5f);
                    };
                    // Example: zJ = 3 with zone lengths 0.8, 1.4 and 0.8 gives zones 3.0–3.8,
                    // 3.8–5.2 and 5.2–6.0.
                    double zJ = zOfJoint[span];
                    drawSegZoneDim(zJ, zJ + disBtm, sBtm);
                    drawSegZoneDim(zJ + disBtm, zJ + disBtm + disMid, sMid);
                    drawSegZoneDim(zJ + disBtm + disMid, zJ + disBtm + disMid + disTop, sTop);

                    // Schematic ties are drawn only when no detailed stirrups are stored and at
                    // least one spacing is positive. When stirrups are stored they are drawn after
                    // the span loop instead.
                    if (!(stirrupsNumber > 0 && stirrupPointZR != null) &&
                        (sBtm > 1e-6 || sMid > 1e-6 || sTop > 1e-6))
                    {
                        // Ties start one spacing above the zone's lower end and stop before its
                        // upper end. For zone 0–1 with s = 0.1 that gives nine lines, at 0.1
                        // through 0.9.
                        Action<double, double, double> drawZoneTiesPlan = (zLo, zHi, s) =>
                        {
                            if (s < 1e-6 || zHi <= zLo) return;
                            for (double z = zLo + s; z < zHi - 1e-6; z += s)
                            {
                                float yy = ZtoY(z);
                                g.DrawLine(greenPen, txL + 1f, yy, txR - 1f, yy);
                            }
                        };
                        drawZoneTiesPlan(zJ, zJ + disBtm, sBtm);
                        drawZoneTiesPlan(zJ + disBtm, zJ + disBtm + disMid, sMid);
                        drawZoneTiesPlan(zJ + disBtm + disMid, zJ + disBtm + disMid + disTop, sTop);
                    }

                    // Draft bars belonging to this span (ReinforcementInGroupD == span+1, not
                    // hidden) are grouped into tags. Index 0 of the draft arrays is never used.
                    int gBars = ReinforcementBarNumberD;
                    if (gBars > 0 && ReinforcementInGroupD != null && ReinforcementPointZRD != null && ReinforcementDiameterD != null)
                    {
                        List<int> cntList = new List<int>();
                        List<int> diaList = new List<int>();
                        List<double> lenList = new List<double>();
                        List<double> zLoList = new List<double>();
                        List<double> zHiList = new List<double>();
                        for (int b = 1; b <= gBars && b < ReinforcementInGroupD.Length; b++)
                        {
                            if (ReinforcementHiddenD != null && b < ReinforcementHiddenD.Length && ReinforcementHiddenD[b] == 1) continue;
                            int frm = ReinforcementInGroupD[b];
                            if (frm != span + 1) continue;
                            if (b >= ReinforcementPointZRD.GetLength(0)) continue;
                            double zLo = ReinforcementPointZRD[b, 1];
                            double zHi = ReinforcementPointZRD[b, 2];
                            // Lengths are rounded to three decimals before comparing, so bars that
                            // differ by under a millimetre still share a tag. Without a diameter
                            // entry, the span's main bar diameter is used.
                            double rebLen = Math.Round(zHi - zLo, 3);
                            int diaB = b < ReinforcementDiameterD.Length ? ReinforcementDiameterD[b] : diR;
                            bool merged = false;
                            for (int k = 0; k < cntList.Count; k++)
                            {
                                // Bars merge only when both length and diameter match. A merged
                                // group keeps the z range of its first bar. For example, four 3.2
                                // m D16 bars and two 1.5 m D16 bars give the tags "4 D 16 L= 3.2"
                                // and "2 D 16 L= 1.5".
                                if (Math.Abs(rebLen - lenList[k]) < 1e-6 && diaB == diaList[k])
                                {
                                    cntList[k] = cntList[k] + 1;
                                    merged = true;
                                    break;
                                }
                            }
                            if (!merged)
                            {
                                cntList.Add(1);
                                diaList.Add(diaB);
                                lenList.Add(rebLen);
                                zLoList.Add(zLo);
                                zHiList.Add(zHi);
                            }
                        }
                        for (int t = 0; t < cntList.Count; t++)
                        {
                            // Tags stand 3.5 units right of the widest section and 0.5 units
                            // apart, shifted ±0.3 by textSign so tags of neighbouring spans do not
                            // line up.
                            float tagX = Xw(maxSecExtent / 2.0 + 3.5 + 0.5 * t + 0.3 * textSign);
                            float yLoT = ZtoY(zLoList[t]);
                            float yHiT = ZtoY(zHiList[t]);
                            g.DrawLine(greenPen, tagX, yLoT, tagX, yHiT);
                            string tagText = language == 1
                                ? string.Format(CultureInfo.InvariantCulture, "{0} D {1} L= {2} م", cntList[t], diaList[t], lenList[t])
                                : string.Format(CultureInfo.InvariantCulture, "{0} D {1} L= {2} m", cntList[t], diaList[t], lenList[t]);
                            g.DrawString(tagText, drawFont1, drawBrush, tagX + 2f, (yLoT + yHiT) * 0.5f - drawFont1.Size * 0.5f);
                        }
                    }

                    // The sign flips after each span, so consecutive spans alternate their tag
                    // offset.
                    textSign = -textSign;
                }

                // Detailed stirrups are drawn as horizontal lines at the level of their first
                // point, with their end positions projected from the rotated plan points.
                if (stirrupsNumber > 0 && stirrupPointXR != null && stirrupPointYR != null && stirrupPointZR != null && stirrupInSpan != null)
                {
                    for (int i = 1; i <= stirrupsNumber && i < stirrupInSpan.Length; i++)
                    {
                        int inSpan = stirrupInSpan[i];
                        if (inSpan < 1 || inSpan > n) continue;
                        // A stored span number is mapped to a section and frame index in reverse:
                        // inSpan 1 → c = n, inSpan n → c = 1.
                        int c = n - inSpan + 1;
                        int fr = mf.AamoodElement[selectedAamood].SpanBeams[c, 1];
                        // The frame rotation in degrees is negated and turned a quarter turn, so
                        // plan points in local axes can be rotated into global axes.
                        double angle = -MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(fr) * Math.PI / 180 + Math.PI / 2;
                        double cosA = Math.Cos(angle);
                        double sinA = Math.Sin(angle);

                        double x = stirrupPointXR[i, 1];
                        double y = stirrupPointYR[i, 1];
                        // This is the standard 2D rotation: x' = x·cos − y·sin and y' = x·sin +
                        // y·cos. Points 1, 2 and 4 are rotated, and point 3 is not used.
                        double x1 = x * cosA - y * sinA;
                        double y1 = x * sinA + y * cosA;
                        x = stirrupPointXR[i, 2];
                        y = stirrupPointYR[i, 2];
                        double x2 = x * cosA - y * sinA;
                        double y2 = x * sinA + y * cosA;
                        x = stirrupPointXR[i, 4];
                        y = stirrupPointYR[i, 4];
                        double x3 = x * cosA - y * sinA;
                        double y3 = x * sinA + y * cosA;

                        double off = 0;
                        if (FrameDeltaX2 != null && FrameDeltaY2 != null && c < FrameDeltaX2.Length)
                            off = horizontal ? FrameDeltaY2[c] : FrameDeltaX2[c];
                        float P1x, P3x, yTie;
                        // Sides 2 and 4 project the rotated x of points 1 and 2. Sides 1 and 3
                        // project the rotated y of points 1 and 4. Both add the column offset and
                        // apply the mirror sign.
                        if (horizontal)
                        {
                            P1x = Xw(sb * (x1 + off));
                            P3x = Xw(sb * (x2 + off));
                            yTie = ZtoY(stirrupPointZR[i, 1]);
                        }
                        else
                        {
                            P1x = Xw(sb * (y1 + off));
                            P3x = Xw(sb * (y3 + off));
                            yTie = ZtoY(stirrupPointZR[i, 1]);
                        }
                        g.DrawLine(greenPen, P1x, yTie, P3x, yTie);
                    }
                }

                // When draft bars exist, each visible bar is drawn as a polyline through its
                // stored points. Otherwise the else branch draws evenly spaced schematic bars.
                if (ReinforcementBarNumberD > 0 && ReinforcementPointNumbersD != null && ReinforcementPointXRD != null
                    && ReinforcementPointYRD != null && ReinforcementPointZRD != null && ReinforcementInGroupD != null)
                {
                    for (int i = 1; i <= ReinforcementBarNumberD; i++)
                    {
                        if (ReinforcementHiddenD != null && i < ReinforcementHiddenD.Length && ReinforcementHiddenD[i] == 1) continue;
                        // Draft bar indices beyond the point-count array end the loop. Bars with
                        // fewer than two points have no segment and are skipped.
                        if (i >= ReinforcementPointNumbersD.Length) break;
                        int nd = ReinforcementPointNumbersD[i];
                        if (nd < 2) continue;
                        int inSpan = ReinforcementInGroupD[i];
                        if (inSpan < 1 || inSpan > n) continue;
                        int c = n - inSpan + 1;
                        int fr = mf.AamoodElement[selectedAamood].SpanBeams[c, 1];
                        double angle = -MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameRotateAngle(fr) * Math.PI / 180 + Math.PI / 2;
                        double cosA = Math.Cos(angle);
                        double sinA = Math.Sin(angle);
                        double off = 0;
                        if (FrameDeltaX2 != null && FrameDeltaY2 != null && c < FrameDeltaX2.Length)
                            off = horizontal ? FrameDeltaY2[c] : FrameDeltaX2[c];
                        // Bars whose kind code is above 8 are drawn with the thicker pen.
                        Pen barPen = (ReinforcementKindD != null && i < ReinforcementKindD.Length && ReinforcementKindD[i] > 8)
                            ? boldGreenPen
                            : greenPen;
                        for (int j = 1; j < nd; j++)
                        {
                            // The point arrays are checked each step, so a bar with more points
                            // than DraftPointSlots stops drawing instead of throwing.
                            if (i >= ReinforcementPointXRD.GetLength(0) || j + 1 >= ReinforcementPointXRD.GetLength(1)) break;
                            double x = ReinforcementPointXRD[i, j];
                            double y = ReinforcementPointYRD[i, j];
                            double Ax = (x * cosA) - (y * sinA);
                            double Ay = (x * sinA) + (y * cosA);
                            x = ReinforcementPointXRD[i, j + 1];
                            y = ReinforcementPointYRD[i, j + 1];
                            double Bx = (x * cosA) - (y * sinA);
                            double By = (x * sinA) + (y * cosA);
                            // Each segment is projected like the stirrups. The rotated x is used
                            // for sides 2 and 4, the rotated y otherwise, with z going straight to
                            // screen y.
                            float P1x = horizontal ? Xw(sb * (Ax + off)) : Xw(sb * (Ay + off));
                            float P1y = ZtoY(ReinforcementPointZRD[i, j]);
                            float P2x = horizontal ? Xw(sb * (Bx + off)) : Xw(sb * (By + off));
                            float P2y = ZtoY(ReinforcementPointZRD[i, j + 1]);
                            g.DrawLine(barPen, P1x, P1y, P2x, P2y);
                            float barCenterX = Xw(sb * off);
                            // سهم البداية
                            if (j == 1)
                            {
                                // The first segment gets a short 45° tick at its start, pointing
                                // toward the column centreline and downward. Its length is 0.05
                                // units, so 1.6 px at scale 32.
                                int arrowSign = (P1x > barCenterX) ? -1 : 1;
                                g.DrawLine(barPen, P1x, P1y, P1x + arrowSign * (float)(0.05 * scale), P1y + (float)(0.05 * scale));
                            }
                            // سهم النهاية
                            if (j == nd - 1)
                            {
                                // The last segment gets a matching tick at its end that points
                                // upward, so both bar ends are marked.
                                int arrowSign = (P2x > barCenterX) ? -1 : 1;
                                g.DrawLine(barPen, P2x, P2y, P2x + arrowSign * (float)(0.05 * scale), P2y - (float)(0.05 * scale));
                            }
                        }
                    }
                }
                else
                {
                    for (int cFromTop = 0; cFromTop < n; cFromTop++)
                    {
                        // Schematic bars use the same reversed section index as the span loop, so
                        // cFromTop 0 reads section n.
                        int cIdLegacy = n - cFromTop;
                        if (cIdLegacy < 1 || WidthSec == null || cIdLegacy >= WidthSec.Length) continue;
                        double barLegLen = horizontal ? WidthSec[cIdLegacy] : HeightSec[cIdLegacy];
                        int nmbrLeg = (ReinforcementNumber != null && cIdLegacy < ReinforcementNumber.Length) ? ReinforcementNumber[cIdLegacy] : 0;
                        if (nmbrLeg < 1) continue;
                        // At most 8 lines are drawn per span, whatever the bar count, to keep the
                        // elevation readable.
                        int mLeg = Math.Min(nmbrLeg, 8);
                        float legIns = (float)(0.04 * scale);
                        float xLegL = Xw(-barLegLen / 2.0) + legIns;
                        float xLegR = Xw(barLegLen / 2.0) - legIns;
                        // Bars extend 2 px past both joints of the span, so bars in adjacent spans
                        // overlap slightly.
                        float yLegB = ZtoY(zOfJoint[cFromTop + 1]) + 2f;
                        float yLegT = ZtoY(zOfJoint[cFromTop]) - 2f;
                        // Odd spans shift their bars right by 0.04 units so that lapping bars in
                        // neighbouring spans stay visible.
                        float stagDirect = (cFromTop % 2 == 0) ? 0f : (float)(0.04 * scale);
                        for (int b = 0; b < mLeg; b++)
                        {
                            // Bars are spread evenly between the inset faces. Four bars use t = 0,
                            // 1/3, 2/3 and 1, and a single bar sits at the middle.
                            float t = mLeg == 1 ? 0.5f : (float)b / (mLeg - 1);
                            float barX = xLegL + stagDirect + t * (xLegR - xLegL - stagDirect);
                            g.DrawLine(greenPen, barX, yLegB, barX, yLegT);
                        }
                    }
                }
            }

            g.Clip = prevClip;
        }

        /// <summary>تجهيز/توسعة جداول التسليح والأساور حسب عدد الأجزاء.</summary>
        public void EnsureSpanReinforcementCapacity(int N)
        {
            // Arrays are sized N + 2 so that indices 1..N+1 are valid, with index 0 left unused.
            if (N < 0) N = 0;
            int req = N + 2;
            // The bar group is checked only through ReinforcementAmount. When it is too small, all
            // five arrays are replaced with new zero-filled ones, so earlier values are not
            // carried over.
            if (ReinforcementAmount == null || ReinforcementAmount.Length < req)
            {
                ReinforcementAmount = new double[req];
                ReinforcementDistance = new double[req];
                ReinforcementNumber = new int[req];
                ReinforcementDiameter = new int[req];
                ReinforcementRatio = new double[req];
            }

            // The tie group is checked through AsawerNumber and replaced together in the same way,
            // zeroing counts, diameters, spacings and zone lengths.
            if (AsawerNumber == null || AsawerNumber.Length < req)
            {
                AsawerNumber = new int[req];
                AsawerDiameter = new int[req];
                AsawerSTop = new double[req];
                AsawerSMiddle = new double[req];
                AsawerSBottom = new double[req];
                AsawerDisTop = new double[req];
                AsawerDisMiddle = new double[req];
                AsawerDisBottom = new double[req];
            }

            if (AsawerX == null || AsawerX.GetLength(0) < req)
            {
                // Tie coordinate grids are sized per span by AsawerTieSlots by 5.
                AsawerX = new double[req, AsawerTieSlots, 5];
                AsawerY = new double[req, AsawerTieSlots, 5];
            }
        }

        /// <summary>
        /// يوسع BarXR/BarYR/BarDiR/BarMaterial/BarED ليدعم index=N+1 و maxBars.
        /// </summary>
        public void EnsureSectionBarCapacity(int N, int maxBars)
        {
            if (N < 0) N = 0;
            // At least 4 bar slots are reserved, and column 0 stays unused, hence maxBars + 1
            // columns.
            if (maxBars < 4) maxBars = 4;
            int rows = N + 2;
            int cols = maxBars + 1;
            // Only BarXR is checked. If it is already big enough, the other four arrays are
            // assumed to match.
            if (BarXR != null && BarXR.GetLength(0) >= rows && BarXR.GetLength(1) >= cols) return;
            int oldR = BarXR?.GetLength(0) ?? rows;
            int oldC = BarXR?.GetLength(1) ?? cols;
            // The size never shrinks in either dimension: it takes the larger of the required and
            // current row and column counts.
            int newR = BarXR == null ? rows : Math.Max(rows, oldR);
            int newC = BarXR == null ? cols : Math.Max(cols, oldC);
            Grow2D(ref BarXR, newR, newC);
            Grow2D(ref BarYR, newR, newC);
            Grow2D(ref BarDiR, newR, newC);
            Grow2D(ref BarMaterial, newR, newC);
            Grow2D(ref BarED, newR, newC);
        }

        public void EnsureStirrupCapacity(int count)
        {
            // The size is count + 1 so that stirrup indices 1..count are valid.
            int req = Math.Max(count + 1, 1);
            if (stirrupDiameter != null && stirrupDiameter.Length >= req) return;
            // Growth doubles the current length, so repeated calls that add one stirrup at a time
            // copy rarely. For example, count 10 with current length 8 gives req 11 and a new
            // length of 16.
            int newLen = stirrupDiameter == null ? req : Math.Max(req, stirrupDiameter.Length * 2);
            if (newLen < req) newLen = req;
            Grow1D(ref stirrupInNum, newLen);
            Grow1D(ref stirrupInGroupSub, newLen);
            Grow1D(ref stirrupInGroup, newLen);
            Grow1D(ref stirrupInSpan, newLen);
            Grow1D(ref stirrupDiameter, newLen);
            Grow1D(ref stirrupPointNumbers, newLen);
            // Each stirrup keeps up to 5 plan points, index 0 unused. The drawing reads points 1,
            // 2 and 4.
            Grow2D(ref stirrupPointXR, newLen, 5);
            Grow2D(ref stirrupPointYR, newLen, 5);
            Grow2D(ref stirrupPointZR, newLen, 5);
        }

        public void EnsureBarGCapacity(int index)
        {
            int req = Math.Max(index + 1, 1);
            if (BarG != null && BarG.Length >= req) return;
            // The first allocation reserves at least 2000 slots, and later growth doubles.
            // Array.Resize keeps existing entries.
            int newLen = BarG == null ? Math.Max(req, 2000) : Math.Max(req, BarG.Length * 2);
            Array.Resize(ref BarG, newLen);
        }

        public void EnsureMultiLineBarsGCapacity(int index)
        {
            int req = Math.Max(index + 1, 1);
            if (MultiLineBarsG != null && MultiLineBarsG.Length >= req) return;
            // Same policy as BarG: at least 2000 slots at first, then doubling, with existing
            // entries kept.
            int newLen = MultiLineBarsG == null ? Math.Max(req, 2000) : Math.Max(req, MultiLineBarsG.Length * 2);
            Array.Resize(ref MultiLineBarsG, newLen);
        }

        public void EnsureDraftBarCapacity(int count)
        {
            int req = Math.Max(count + 1, 1);
            // Every one of the six per-bar arrays and all three point grids must be large enough,
            // or all nine are grown together.
            bool dimsOk = ReinforcementDiameterD != null && ReinforcementDiameterD.Length >= req
                          && ReinforcementHiddenD != null && ReinforcementHiddenD.Length >= req
                          && ReinforcementPointNumbersD != null && ReinforcementPointNumbersD.Length >= req
                          && ReinforcementKindD != null && ReinforcementKindD.Length >= req
                          && ReinforcementInGroupD != null && ReinforcementInGroupD.Length >= req
                          && ReinforcementSelectedD != null && ReinforcementSelectedD.Length >= req;
            bool ptsOk = ReinforcementPointXRD != null && ReinforcementPointXRD.GetLength(0) >= req
                         && ReinforcementPointXRD.GetLength(1) >= DraftPointSlots
                         && ReinforcementPointYRD != null && ReinforcementPointYRD.GetLength(0) >= req
                         && ReinforcementPointYRD.GetLength(1) >= DraftPointSlots
                         && ReinforcementPointZRD != null && ReinforcementPointZRD.GetLength(0) >= req
                         && ReinforcementPointZRD.GetLength(1) >= DraftPointSlots;
            if (dimsOk && ptsOk) return;
            // The new length doubles the diameter array, is never smaller than the hidden or
            // point-count arrays, and is at least req, so the parallel arrays end up with a common
            // length.
            int oldLen = ReinforcementDiameterD == null ? req : Math.Max(req, ReinforcementDiameterD.Length * 2);
            if (ReinforcementHiddenD != null) oldLen = Math.Max(oldLen, ReinforcementHiddenD.Length);
            if (ReinforcementPointNumbersD != null) oldLen = Math.Max(oldLen, ReinforcementPointNumbersD.Length);
            if (oldLen < req) oldLen = req;
            Grow1D(ref ReinforcementPointNumbersD, oldLen);
            Grow1D(ref ReinforcementKindD, oldLen);
            Grow1D(ref ReinforcementInGroupD, oldLen);
            Grow1D(ref ReinforcementDiameterD, oldLen);
            // Point grids keep DraftPointSlots columns. Grow2D never cuts existing columns, so a
            // wider grid stays wider.
            Grow2D(ref ReinforcementPointXRD, oldLen, DraftPointSlots);
            Grow2D(ref ReinforcementPointYRD, oldLen, DraftPointSlots);
            Grow2D(ref ReinforcementPointZRD, oldLen, DraftPointSlots);
            Grow1D(ref ReinforcementHiddenD, oldLen);
            Grow1D(ref ReinforcementSelectedD, oldLen);
        }

        private static void Grow1D(ref int[] arr, int newLen)
        {
            // A null array is created at the requested length. A large enough array is left
            // untouched, never shrunk. Otherwise Array.Resize copies the existing values into the
            // longer array.
            if (arr == null) { arr = new int[newLen]; return; }
            if (arr.Length >= newLen) return;
            Array.Resize(ref arr, newLen);
        }

        private static void Grow1D(ref double[] arr, int newLen)
        {
            if (arr == null) { arr = new double[newLen]; return; }
            if (arr.Length >= newLen) return;
            Array.Resize(ref arr, newLen);
        }

        /// <summary>
        /// Array.Resize cannot resize a 2D array, so a new grid is allocated and the old block is
        /// copied cell by cell into its top-left corner. New cells stay zero.
        /// </summary>
        private static void Grow2D(ref double[,] arr, int rows, int cols)
        {
            if (arr == null) { arr = new double[rows, cols]; return; }
            int oldR = arr.GetLength(0);
            int oldC = arr.GetLength(1);
            // No copy is made when both dimensions already fit, so references held elsewhere stay
            // valid in that case.
            if (oldR >= rows && oldC >= cols) return;
            int newR = Math.Max(rows, oldR);
            int newC = Math.Max(cols, oldC);
            var tmp = new double[newR, newC];
            for (int a = 0; a < oldR; a++)
            {
                for (int b = 0; b < oldC; b++) tmp[a, b] = arr[a, b];
            }
            arr = tmp;
        }

        /// <summary>
        /// The int overload follows the same rules: never shrink, copy old cells into the top-left,
        /// and leave new cells zero.
        /// </summary>
        private static void Grow2D(ref int[,] arr, int rows, int cols)
        {
            if (arr == null) { arr = new int[rows, cols]; return; }
            int oldR = arr.GetLength(0);
            int oldC = arr.GetLength(1);
            if (oldR >= rows && oldC >= cols) return;
            int newR = Math.Max(rows, oldR);
            int newC = Math.Max(cols, oldC);
            var tmp = new int[newR, newC];
            for (int a = 0; a < oldR; a++)
            {
                for (int b = 0; b < oldC; b++) tmp[a, b] = arr[a, b];
            }
            arr = tmp;
        }

        /// <summary>
        /// True only when tabPage3 is the selected page of tabControl1. False if either control is
        /// null.
        /// </summary>
        public bool IsGl3dTabActive => tabControl1 != null && tabPage3 != null && ReferenceEquals(tabControl1.SelectedTab, tabPage3);
    }
}
