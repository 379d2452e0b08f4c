/*
 * Sets up a column section from the designer form's per-story data, then uses the interaction
 * curves held in shared Globals arrays to rate a P–M2–M3 demand and to draw either a 2D M–P chart
 * or a projected 3D surface. TryPrepareFromColumnStory has to succeed first. It writes the static
 * section outline, bar table and curve buffers, then runs
 * FrameConcreteDesignModel.CalculateValues. The evaluation and drawing methods then read
 * Globals.PaL, Mom, Mom2, Mom3 and angle. EvaluateDemand picks the curve whose angle is nearest
 * the moment direction and interpolates the moment capacity at the demand's axial load. The Bitmap
 * and PictureBox helpers wrap the Graphics-based drawing routines. All of this works on static
 * state, so each call depends on what earlier calls left behind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Column check view in the style of ETABS Concrete Section Designer → Show Interaction Surface.
    /// </summary>
    public static class ColumnInteractionDiagram
    {
        /// <summary>
        /// Outcome of EvaluateDemand. Forces are in kN and moments in kN·m. Ok and Inside are both
        /// false when no capacity could be read at the demand's axial load.
        /// </summary>
        public sealed class Result
        {
            public bool Ok;
            public string Message;
            public double DemandP_kN;
            public double DemandM2_kNm;
            public double DemandM3_kNm;
            /// <summary>
            /// Resultant moment, the square root of M2² + M3². For M2 = 30 and M3 = 40 this is 50.
            /// </summary>
            public double DemandM_kNm;
            public double CapacityM_kNm;
            /// <summary>
            /// DemandM_kNm divided by CapacityM_kNm, or the fixed value 9.99 when no capacity was
            /// found.
            /// </summary>
            public double Utilization;
            /// <summary>
            /// Index of the curve row in Globals.PaL and Globals.Mom that was used for the check.
            /// </summary>
            public int CurveIndex;
            /// <summary>
            /// True when Utilization is no more than 1.000001. The small tolerance lets a demand
            /// that sits exactly on the curve pass.
            /// </summary>
            public bool Inside;
        }

        /// <summary>Loads section + bars for a story, then runs P–M2–M3 surface analysis.</summary>
        public static bool TryPrepareFromColumnStory(ColumnDesignerForm form, int storyIndex, bool withPhi, out string error)
        {
            // Each early exit sets error and returns false. Nothing in Globals is changed until
            // every input check has passed.
            error = null;
            if (form == null)
            {
                error = "No designer";
                return false;
            }

            var mf = MainForm.TryGetMainForm();
            // Column groups are numbered from 1, so a value below 1 means no group is selected.
            int group = form.SelectedAamoodForDesign;
            if (mf == null || group < 1)
            {
                error = "No column group";
                return false;
            }

            int spans = mf.AamoodElement[group].SpanNumber;
            // Stories are indexed from 1 up to the group's SpanNumber. The per-story arrays on the
            // form are indexed the same way.
            if (storyIndex < 1 || storyIndex > spans)
            {
                error = "Invalid story";
                return false;
            }

            // These arrays are only filled by the form's design calculation. BarDiR, BarYR and
            // BarMaterial are read later on the assumption that they were filled together with
            // BarXR.
            if (form.WidthSec == null || form.HeightSec == null || form.ReinforcementNumber == null || form.BarXR == null)
            {
                error = "Design data missing — run Calculate first";
                return false;
            }

            int barCount = form.ReinforcementNumber[storyIndex];
            // Fewer than four bars is rejected before any shared state is touched.
            if (barCount < 4)
            {
                error = "Insufficient bars for interaction curve";
                return false;
            }

            // Width and height are scaled by 1000 here and divided by 1000 again when the
            // rectangle corners are written. The corners therefore end up in the same units as
            // WidthSec and HeightSec.
            double b = form.WidthSec[storyIndex] * 1000.0;
            double h = form.HeightSec[storyIndex] * 1000.0;
            if (b < 1 || h < 1)
            {
                error = "Invalid section size";
                return false;
            }

            // Section slots run in the opposite order to stories. With 5 spans, story 1 maps to
            // slot 5 and story 5 maps to slot 1.
            int secNo = spans - storyIndex + 1;
            // If SpanSec is missing or the slot is past its end, the section index falls back to
            // 0. A section of 0 skips the material lookup, so the concrete material stays 0.
            int sectionIndex = (form.SpanSec != null && secNo < form.SpanSec.Length) ? form.SpanSec[secNo] : 0;
            int concreteMaterial = 0;
            bool circular = ColumnCircularDesign.IsCircularSection(sectionIndex);
            if (sectionIndex > 0)
            {
                StructuralSection sec;
                if (SectionStoreAccess.TryGetSection(sectionIndex, out sec) && sec != null)
                    concreteMaterial = sec.Material;
            }

            if (circular)
            {
                // A circular section takes the larger of the two stored dimensions as its
                // diameter.
                double dia = b > h ? b : h;
                ColumnCircularDesign.SetCircleOutline(dia);
            }
            else
            {
                // Corners are listed top-left, top-right, bottom-right, bottom-left, with the
                // section centred on the origin and y pointing up. Globals.secType is set only on
                // this rectangular branch.
                FrameConcreteDesignModel.secCoor1 = new double[4, 2];
                FrameConcreteDesignModel.secCoor1[0, 0] = -b / 2.0 / 1000.0;
                FrameConcreteDesignModel.secCoor1[0, 1] = h / 2.0 / 1000.0;
                FrameConcreteDesignModel.secCoor1[1, 0] = b / 2.0 / 1000.0;
                FrameConcreteDesignModel.secCoor1[1, 1] = h / 2.0 / 1000.0;
                FrameConcreteDesignModel.secCoor1[2, 0] = b / 2.0 / 1000.0;
                FrameConcreteDesignModel.secCoor1[2, 1] = -h / 2.0 / 1000.0;
                FrameConcreteDesignModel.secCoor1[3, 0] = -b / 2.0 / 1000.0;
                FrameConcreteDesignModel.secCoor1[3, 1] = -h / 2.0 / 1000.0;
                Globals.secType = 1;
            }

            FrameConcreteDesignModel.ConcreteMaterial = concreteMaterial;
            // Stored as 1 or 0 rather than a bool. The spelling of the field name is kept as it
            // stands.
            FrameConcreteDesignModel.WithtPhi = withPhi ? 1 : 0;

            // The curve buffers must exist before CalculateValues runs and before any later read
            // of the curves.
            EnsureInteractionBuffers();

            Globals.SectionBarsNumber = barCount;
            // One row per bar. The columns are: 0 index, 1 diameter, 2 x, 3 y, 4 area π·d²/4, 5
            // yield strength, 6 elastic modulus. The form's bar arrays are 1-based, while this
            // table is 0-based.
            Globals.SectionBar = new double[barCount, 7];
            for (int n = 1; n <= barCount; n++)
            {
                int i = n - 1;
                double dia = form.BarDiR[storyIndex, n];
                Globals.SectionBar[i, 0] = i;
                Globals.SectionBar[i, 1] = dia;
                Globals.SectionBar[i, 2] = form.BarXR[storyIndex, n];
                Globals.SectionBar[i, 3] = form.BarYR[storyIndex, n];
                Globals.SectionBar[i, 4] = Math.PI * dia * dia / 4.0;
                int m = form.BarMaterial[storyIndex, n];
                StructuralMaterial reo;
                // If the material cannot be found, columns 5 and 6 keep the zeros of the newly
                // allocated array.
                if (MaterialStoreAccess.TryGetMaterial(m, out reo) && reo != null)
                {
                    Globals.SectionBar[i, 5] = reo.MinYeildFy;
                    Globals.SectionBar[i, 6] = reo.Elastisity;
                }
            }

            try
            {
                // Any exception from the analysis becomes the error text, and the method returns
                // false. Globals keeps whatever section and bar data was written above.
                FrameConcreteDesignModel.CalculateValues();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies defaults when the curve count or point count has not been set. Buffers are
        /// reallocated only when they are missing or too small, so larger existing arrays are kept
        /// along with their contents.
        /// </summary>
        private static void EnsureInteractionBuffers()
        {
            if (Globals.InteractionCurveNO < 1)
                Globals.InteractionCurveNO = Globals.InteractionCurveNOd;
            if (Globals.InteractionPointNO < 1)
                Globals.InteractionPointNO = 10;

            if (Globals.angle == null || Globals.angle.Length < Globals.InteractionCurveNO)
                Globals.angle = new double[Globals.InteractionCurveNO];

            // The size of PaL alone decides whether to reallocate. Mom, Mom2 and Mom3 are replaced
            // together with it, so all four stay the same size.
            if (Globals.PaL == null || Globals.PaL.GetLength(0) < Globals.InteractionCurveNO
                || Globals.PaL.GetLength(1) < Globals.InteractionPointNO)
            {
                Globals.PaL = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
                Globals.Mom = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
                Globals.Mom2 = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
                Globals.Mom3 = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
            }
        }

        /// <summary>Nearest PaL/Mom curve by neutral-axis angle θ = atan2(M3, M2) [kN·m].</summary>
        public static int NearestCurveIndex(double m2_kNm, double m3_kNm)
        {
            // Atan2 gives a result in (−π, π]. Adding 2π to negative values moves it into [0, 2π)
            // so it can be compared with the stored curve angles in radians. A zero moment in both
            // directions gives θ = 0.
            double theta = Math.Atan2(m3_kNm, m2_kNm);
            if (theta < 0) theta += 2 * Math.PI;

            int best = 0;
            double bestDiff = double.MaxValue;
            for (int i = 0; i < Globals.InteractionCurveNO; i++)
            {
                double a = Globals.angle[i];
                double diff = Math.Abs(a - theta);
                // Differences are wrapped around the circle. A curve at 350° and a demand at 10°
                // give a raw difference of 340°, which becomes 20°.
                if (diff > Math.PI) diff = 2 * Math.PI - diff;
                // Strict less-than means that on a tie the lower index wins. If there are no
                // curves the result stays 0.
                if (diff < bestDiff)
                {
                    bestDiff = diff;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>Uniaxial M capacity [kN·m] at given P [kN] on interaction curve.</summary>
        public static bool TryCapacityMAtP(int curveIndex, double p_kN, out double mCap_kNm)
        {
            mCap_kNm = 0;
            if (Globals.PaL == null || curveIndex < 0 || curveIndex >= Globals.InteractionCurveNO)
                return false;

            // The demand in kN is converted to N to match the values in PaL.
            double p_N = p_kN * 1000.0;
            // Scans neighbouring point pairs and uses the first segment whose two ends bracket the
            // demand P, in either direction along the curve.
            for (int j = 0; j < Globals.InteractionPointNO - 1; j++)
            {
                double p1 = Globals.PaL[curveIndex, j];
                double p2 = Globals.PaL[curveIndex, j + 1];
                if ((p1 >= p_N && p2 <= p_N) || (p1 <= p_N && p2 >= p_N))
                {
                    // ratio is 1 at p1 and 0 at p2. Example: p1 = 1,000,000 N with M1 = 200e6, p2
                    // = 500,000 N with M2 = 300e6, and a demand of 800 kN. Then ratio = 300,000 /
                    // 500,000 = 0.6, and M = 300e6 + 0.6 × (−100e6) = 240e6, which is 240 kN·m
                    // after dividing by 1e6. When both ends have the same P, the method takes M at
                    // p2.
                    double ratio = Math.Abs(p1 - p2) < 1e-9 ? 0.0 : (p_N - p2) / (p1 - p2);
                    double m1 = Globals.Mom[curveIndex, j];
                    double m2 = Globals.Mom[curveIndex, j + 1];
                    mCap_kNm = (m2 + ratio * (m1 - m2)) / 1e6;
                    return true;
                }
            }
            // The method returns false when the demand P lies above or below every point on the
            // curve.
            return false;
        }

        public static Result EvaluateDemand(double p_kN, double m2_kNm, double m3_kNm)
        {
            var r = new Result
            {
                DemandP_kN = p_kN,
                DemandM2_kNm = m2_kNm,
                DemandM3_kNm = m3_kNm,
                DemandM_kNm = Math.Sqrt(m2_kNm * m2_kNm + m3_kNm * m3_kNm),
            };

            // The curve is chosen only from the direction of the moment vector. Capacity is then
            // read as a uniaxial moment along that single curve.
            r.CurveIndex = NearestCurveIndex(m2_kNm, m3_kNm);
            double mCap;
            // A capacity that is missing or nearly zero is reported as outside the curve, instead
            // of dividing by it.
            if (!TryCapacityMAtP(r.CurveIndex, p_kN, out mCap) || mCap <= 1e-9)
            {
                r.Ok = false;
                r.Inside = false;
                r.Utilization = 9.99;
                r.Message = "P outside interaction curve";
                return r;
            }

            // The magnitude of the capacity is used, so a curve point with a negative moment still
            // gives a positive ratio. Example: a demand of 50 kN·m against a capacity of 100 kN·m
            // gives 0.5, which is OK.
            r.CapacityM_kNm = Math.Abs(mCap);
            r.Utilization = r.DemandM_kNm / r.CapacityM_kNm;
            r.Inside = r.Utilization <= 1.000001;
            r.Ok = true;
            r.Message = r.Inside ? "OK" : "NG";
            return r;
        }

        /// <summary>M–P chart: horizontal M, vertical P, one curve per check.</summary>
        public static void DrawResultantPmTo(Graphics g, RectangleF bounds, int curveIndex, double demandP_kN, double demandM_kNm, bool showDemand, int language = -1)
        {
            // Bounds smaller than 40 px on either side draw nothing.
            if (g == null || bounds.Width < 40 || bounds.Height < 40) return;

            if (language < 0)
            {
                // If reading the global language setting fails, the method falls back to language
                // 0, which uses the English captions.
                try
                {
                    language = Myglobals.TheLanguage;
                }
                catch
                {
                    language = 0;
                }
            }

            int w = Math.Max(50, (int)Math.Round(bounds.Width));
            int h = Math.Max(50, (int)Math.Round(bounds.Height));
            float ox = bounds.X;
            float oy = bounds.Y;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            using (var fntAxis = new Font("Tahoma", 9f, FontStyle.Regular, GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(Color.Black))
            {
            // This check runs inside the font and brush scope, so that the message can be drawn
            // with them before returning.
            if (Globals.PaL == null || curveIndex < 0 || curveIndex >= Globals.InteractionCurveNO)
            {
                g.DrawString("No curve data", fntAxis, brush, ox + 10f, oy + 10f);
                return;
            }

            // The data range starts from the first point, so the chart range does not have to
            // include zero. P values are in N and M values in N·mm, as stored.
            double minM = 0, maxM = 0, minP = 0, maxP2 = 0;
            for (int i = 0; i < Globals.InteractionPointNO; i++)
            {
                double mk = Globals.Mom[curveIndex, i];
                double pn = Globals.PaL[curveIndex, i];
                if (i == 0)
                {
                    minM = maxM = mk;
                    minP = maxP2 = pn;
                }
                if (mk < minM) minM = mk;
                if (mk > maxM) maxM = mk;
                if (pn < minP) minP = pn;
                if (pn > maxP2) maxP2 = pn;
            }

            double demandM_kNm3 = demandM_kNm * 1e6;
            double demandP_N = demandP_kN * 1000.0;
            // The demand is converted to the same N and N·mm units and added to the range, so the
            // marker always falls inside the plot.
            if (showDemand)
            {
                if (demandM_kNm3 < minM) minM = demandM_kNm3;
                if (demandM_kNm3 > maxM) maxM = demandM_kNm3;
                if (demandP_N < minP) minP = demandP_N;
                if (demandP_N > maxP2) maxP2 = demandP_N;
            }

            // Each axis is padded by 8% of its largest magnitude plus 1. This keeps the curve off
            // the frame and keeps a range of zero from collapsing the plot.
            double padM = Math.Max(Math.Abs(maxM), Math.Abs(minM)) * 0.08 + 1;
            double padP = Math.Max(Math.Abs(maxP2), Math.Abs(minP)) * 0.08 + 1;
            maxM += padM;
            minM -= padM;
            maxP2 += padP;
            minP -= padP;

            // Despite their names, bottom is the smaller pixel y (the top margin) and top is the
            // larger pixel y. Screen y grows downward.
            int left = Math.Max(48, w / 12);
            int bottom = Math.Max(28, h / 14);
            int right = w - Math.Max(18, w / 18);
            int top = h - Math.Max(28, h / 14);

            // The Math.Max with 1.0 keeps a range of zero from dividing by zero. Example: an M
            // range of 200 over 400 px gives xScale = 2.
            double xScale = (right - left) / Math.Max(maxM - minM, 1.0);
            double yScale = (top - bottom) / Math.Max(maxP2 - minP, 1.0);

            // x0 and y0 are the pixel position of M = 0 and P = 0. P is subtracted when plotting
            // because screen y grows downward.
            float x0 = (float)(left - minM * xScale);
            float y0 = (float)(bottom + maxP2 * yScale);

            using (var penAxis = new Pen(Color.Black, 1f))
            using (var penCurve = new Pen(Color.Blue, 1.5f))
            using (var penDemand = new Pen(Color.Red, 2f))
            {
                // Both axes are drawn through the zero point, not along the edges of the plot.
                g.DrawLine(penAxis, ox + left, oy + y0, ox + right, oy + y0);
                g.DrawLine(penAxis, ox + x0, oy + bottom, ox + x0, oy + top);

                // Consecutive curve points are joined in stored order, so the chart has the same
                // shape as the point sequence in PaL and Mom.
                for (int i = 0; i < Globals.InteractionPointNO - 1; i++)
                {
                    float xx1 = (float)(x0 + Globals.Mom[curveIndex, i] * xScale);
                    float yy1 = (float)(y0 - Globals.PaL[curveIndex, i] * yScale);
                    float xx2 = (float)(x0 + Globals.Mom[curveIndex, i + 1] * xScale);
                    float yy2 = (float)(y0 - Globals.PaL[curveIndex, i + 1] * yScale);
                    g.DrawLine(penCurve, ox + xx1, oy + yy1, ox + xx2, oy + yy2);
                }

                if (showDemand)
                {
                    // The demand is marked with a red cross 12 px wide.
                    float dxC = (float)(x0 + demandM_kNm3 * xScale);
                    float dyC = (float)(y0 - demandP_N * yScale);
                    g.DrawLine(penDemand, ox + dxC - 6, oy + dyC, ox + dxC + 6, oy + dyC);
                    g.DrawLine(penDemand, ox + dxC, oy + dyC - 6, ox + dxC, oy + dyC + 6);
                }

                g.DrawString("M (kN·m)", fntAxis, brush, ox + right - 55, oy + top - 2);
                g.DrawString("P (kN)", fntAxis, brush, ox + 4, oy + bottom);
                // The caption angle is the stored curve angle converted from radians to degrees.
                // It stays 0 if the angle array does not cover curveIndex.
                double thDeg = 0;
                if (Globals.angle != null && curveIndex >= 0 && curveIndex < Globals.angle.Length)
                    thDeg = Globals.angle[curveIndex] * 180.0 / Math.PI;
                string capThetaLine;
                // Language 2 and language 1 choose non-English captions. Any other value uses
                // English. The number is always formatted with the invariant culture.
                switch (language)
                {
                    case 2:
                        capThetaLine = string.Format(CultureInfo.InvariantCulture,
                            "θ≈{0:0}°  управл. угол", thDeg);
                        break;
                    case 1:
                        capThetaLine = string.Format(CultureInfo.InvariantCulture,
                            "θ≈{0:0}°  الزاوية الحاكمة", thDeg);
                        break;
                    default:
                        capThetaLine = string.Format(CultureInfo.InvariantCulture,
                            "θ≈{0:0}°  governing angle", thDeg);
                        break;
                }

                g.DrawString(capThetaLine, fntAxis, brush, ox + left, oy + 4);
            }
            }
        }

        public static Bitmap DrawResultantPm(int width, int height, int curveIndex, double demandP_kN, double demandM_kNm, bool showDemand)
        {
            // Sizes are clamped to at least 50 px. The caller owns the returned bitmap and must
            // dispose it.
            if (width < 50) width = 50;
            if (height < 50) height = 50;

            var bmp = new Bitmap(width, height);
            using (var gp = Graphics.FromImage(bmp))
            {
                gp.Clear(Color.White);
                // Passing −1 makes the drawing routine take the language from the global setting.
                DrawResultantPmTo(gp, new RectangleF(0f, 0f, width, height), curveIndex, demandP_kN, demandM_kNm, showDemand, -1);
            }
            return bmp;
        }

        /// <summary>
        /// Recommended paint size for PictureBoxSizeMode.Zoom.
        /// </summary>
        public static Size FitPaintSize(PictureBox box, double marginFraction = 0.04)
        {
            // Returns a fixed 200×160 when there is no box.
            if (box == null) return new Size(200, 160);
            int cw = Math.Max(box.ClientSize.Width, 1);
            int ch = Math.Max(box.ClientSize.Height, 1);
            // The margin is a fraction of the shorter client side, and at least 4 px. For a
            // 600×400 client area: 400 × 0.04 = 16, so the size is 568×368. The results are then
            // clamped to at least 80 and at most 1400 wide and 1000 tall.
            int margin = Math.Max(4, (int)(Math.Min(cw, ch) * marginFraction));
            int w = Math.Max(cw - 2 * margin, 80);
            int h = Math.Max(ch - 2 * margin, 80);
            const int maxSide = 1400;
            if (w > maxSide) w = maxSide;
            if (h > 1000) h = 1000;
            return new Size(w, h);
        }

        public static void PaintTo(PictureBox box, int curveIndex, double demandP_kN, double demandM_kNm, bool showDemand)
        {
            if (box == null) return;
            // Zoom mode lets the PictureBox scale the bitmap to its client area while keeping its
            // shape.
            if (box.SizeMode != PictureBoxSizeMode.Zoom)
                box.SizeMode = PictureBoxSizeMode.Zoom;

            var fit = FitPaintSize(box);
            var bmp = DrawResultantPm(fit.Width, fit.Height, curveIndex, demandP_kN, demandM_kNm, showDemand);
            // The old image is disposed only after the new one is assigned, so the box never shows
            // a disposed bitmap.
            var old = box.Image;
            box.Image = bmp;
            if (old != null) old.Dispose();
        }

        public static void Paint3dTo(PictureBox box, int highlightCurveIndex, double demandP_kN, double demandM2_kNm, double demandM3_kNm, bool showDemand, double viewDxDeg = 45, double viewDyDeg = 60)
        {
            if (box == null) return;
            if (box.SizeMode != PictureBoxSizeMode.Zoom)
                box.SizeMode = PictureBoxSizeMode.Zoom;

            var fit = FitPaintSize(box);
            // Renders the whole 3D view into a new bitmap. The old image is then swapped out the
            // same way as in PaintTo.
            var bmp = Draw3dSurface(fit.Width, fit.Height, highlightCurveIndex, demandP_kN, demandM2_kNm, demandM3_kNm, showDemand, viewDxDeg, viewDyDeg);
            var old = box.Image;
            box.Image = bmp;
            if (old != null) old.Dispose();
        }

        /// <summary>Draws the P–M2–M3 surface inside the given bounds.</summary>
        public static void Draw3dSurfaceTo(Graphics g, RectangleF bounds, int highlightCurveIndex, double demandP_kN, double demandM2_kNm, double demandM3_kNm, bool showDemand, double viewDxDeg = 45, double viewDyDeg = 60, float aperture = 100000f)
        {
            if (g == null || bounds.Width < 40 || bounds.Height < 40) return;

            int w = Math.Max(50, (int)Math.Round(bounds.Width));
            int h = Math.Max(50, (int)Math.Round(bounds.Height));
            float ox = bounds.X;
            float oy = bounds.Y;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            using (var font = new Font("Tahoma", 10f, FontStyle.Regular, GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(Color.Black))
            {
                // A 3D surface needs all three curve arrays, at least one curve and at least two
                // points per curve.
                if (Globals.PaL == null || Globals.Mom2 == null || Globals.Mom3 == null
                    || Globals.InteractionCurveNO < 1 || Globals.InteractionPointNO < 2)
                {
                    g.DrawString("No 3D surface data — run design first", font, brush, ox + 10f, oy + 10f);
                    return;
                }

                // The translation moves the drawing to the bounds origin. Saving and restoring the
                // graphics state stops that offset from carrying over to later drawing on the same
                // Graphics.
                var state = g.Save();
                try
                {
                    g.TranslateTransform(ox, oy);
                    Draw3dSurfaceCore(g, w, h, highlightCurveIndex, demandP_kN, demandM2_kNm, demandM3_kNm, showDemand, viewDxDeg, viewDyDeg, aperture, font, brush);
                }
                finally
                {
                    g.Restore(state);
                }
            }
        }

        private static void Draw3dSurfaceCore(Graphics g, int width, int height, int highlightCurveIndex, double demandP_kN, double demandM2_kNm, double demandM3_kNm, bool showDemand, double viewDxDeg, double viewDyDeg, float aperture, Font font, Brush brush)
        {
            // The camera angles, screen centre and zoom are static fields on AmsDraw. Every later
            // Get3DCoordinate call in this method projects through them.
            ApplyCamera(viewDxDeg, viewDyDeg, aperture);
            AmsDraw.startX3d = width / 2;
            AmsDraw.startY3d = height / 2;
            AmsDraw.Zoom3d = 100;

            int nC = Globals.InteractionCurveNO;
            int nP = Globals.InteractionPointNO;

            // One extra row at index nC holds the highlighted curve. That row is drawn last, in
            // magenta.
            float[,] X3d = new float[nC + 1, nP];
            float[,] Y3d = new float[nC + 1, nP];

            double maxM2 = double.MinValue, maxM3 = double.MinValue, maxP = double.MinValue;
            double minM2 = double.MaxValue, minM3 = double.MaxValue, minP = double.MaxValue;
            double sumM2 = 0, sumM3 = 0, sumP = 0;
            int cnt = 0;

            for (int I = 0; I < nC; I++)
            {
                for (int J = 0; J < nP; J++)
                {
                    // The loop converts to kN·m and kN, and collects the extent and the sum of
                    // every surface point.
                    double m2k = Globals.Mom2[I, J] / 1e6;
                    double m3k = Globals.Mom3[I, J] / 1e6;
                    double pk = Globals.PaL[I, J] / 1e3;
                    if (m2k > maxM2) maxM2 = m2k;
                    if (m2k < minM2) minM2 = m2k;
                    if (m3k > maxM3) maxM3 = m3k;
                    if (m3k < minM3) minM3 = m3k;
                    if (pk > maxP) maxP = pk;
                    if (pk < minP) minP = pk;
                    sumM2 += m2k;
                    sumM3 += m3k;
                    sumP += pk;
                    cnt++;
                }
            }

            // When shown, the demand point is included in both the extent and the average, so it
            // affects the rotation centre and the axis lengths.
            if (showDemand)
            {
                sumM2 += demandM2_kNm;
                sumM3 += demandM3_kNm;
                sumP += demandP_kN;
                cnt++;
                if (demandM2_kNm > maxM2) maxM2 = demandM2_kNm;
                if (demandM2_kNm < minM2) minM2 = demandM2_kNm;
                if (demandM3_kNm > maxM3) maxM3 = demandM3_kNm;
                if (demandM3_kNm < minM3) minM3 = demandM3_kNm;
                if (demandP_kN > maxP) maxP = demandP_kN;
                if (demandP_kN < minP) minP = demandP_kN;
            }

            if (cnt < 1) cnt = 1;
            double mMax = Math.Max(Math.Abs(maxM2), Math.Abs(minM2));
            mMax = Math.Max(mMax, Math.Max(Math.Abs(maxM3), Math.Abs(minM3)));
            if (mMax < 1e-6) mMax = 1.0;
            double pMax = Math.Max(Math.Abs(maxP), Math.Abs(minP));
            if (pMax < 1e-6) pMax = 1.0;
            // P is divided by this ratio so that axial load and moment take up similar space on
            // screen. For example, pMax = 3000 kN and mMax = 300 kN·m give ratio = 10, so P is
            // drawn as P/10.
            double ratio = Math.Abs(pMax / mMax);
            if (ratio < 1e-9) ratio = 1.0;

            // The view rotates about the average of all included points, with the average P scaled
            // by the same ratio.
            AmsDraw.RotatePointX3d = sumM2 / cnt;
            AmsDraw.RotatePointY3d = sumM3 / cnt;
            AmsDraw.RotatePointZ3d = sumP / cnt / ratio;

            // This first projection, at the starting Zoom3d of 100, is used only to measure the
            // screen extent.
            for (int I = 0; I < nC; I++)
            {
                for (int J = 0; J < nP; J++)
                {
                    AmsDraw.Get3DCoordinate(
                        Globals.Mom2[I, J] / 1e6,
                        Globals.Mom3[I, J] / 1e6,
                        (Globals.PaL[I, J] / 1e3) / ratio);
                    X3d[I, J] = AmsDraw.Xint;
                    Y3d[I, J] = AmsDraw.Yint;
                }
            }

            double maxX = double.MinValue, maxY = double.MinValue;
            double minX = double.MaxValue, minY = double.MaxValue;
            for (int I = 0; I < nC; I++)
            {
                for (int J = 0; J < nP; J++)
                {
                    if (X3d[I, J] > maxX) maxX = X3d[I, J];
                    if (Y3d[I, J] > maxY) maxY = Y3d[I, J];
                    if (X3d[I, J] < minX) minX = X3d[I, J];
                    if (Y3d[I, J] < minY) minY = Y3d[I, J];
                }
            }

            double spanX = Math.Max(maxX - minX, 1e-6);
            double spanY = Math.Max(maxY - minY, 1e-6);
            // The zoom fits the measured extent into the area minus 50 px, with 15% extra room.
            // Example: width 600 with a span of 200 gives 2.75, and height 400 with a span of 100
            // gives 3.5. Taking the smaller and multiplying by 0.85 gives 2.3375, so Zoom3d
            // becomes 233.75.
            double zoomRatio = Math.Min((width - 50) / spanX, (height - 50) / spanY) * 0.85;
            if (zoomRatio < 0.01) zoomRatio = 0.01;
            AmsDraw.Zoom3d = zoomRatio * AmsDraw.Zoom3d;

            // The final projection uses the new zoom and draws M3 negated. The demand, the
            // highlight row and the M3 axis are projected with the same sign flip.
            for (int I = 0; I < nC; I++)
            {
                for (int J = 0; J < nP; J++)
                {
                    AmsDraw.Get3DCoordinate(
                        Globals.Mom2[I, J] / 1e6,
                        -(Globals.Mom3[I, J] / 1e6),
                        (Globals.PaL[I, J] / 1e3) / ratio);
                    X3d[I, J] = AmsDraw.Xint;
                    Y3d[I, J] = AmsDraw.Yint;
                }
            }

            int hi = highlightCurveIndex;
            // A highlight index out of range falls back to curve 0.
            if (hi < 0 || hi >= nC) hi = 0;
            bool hasAngle = FrameConcreteDesignModel.Mom2Angle != null && FrameConcreteDesignModel.Mom2Angle.Length >= nP
                            && FrameConcreteDesignModel.PaLAngle != null;
            // When FrameConcreteDesignModel provides a curve at a specific angle, that curve fills
            // the highlight row. Otherwise the row copies the projected points of curve hi.
            if (hasAngle)
            {
                int slot = nC;
                for (int J = 0; J < nP; J++)
                {
                    AmsDraw.Get3DCoordinate(
                        FrameConcreteDesignModel.Mom2Angle[J] / 1e6,
                        -(FrameConcreteDesignModel.Mom3Angle[J] / 1e6),
                        (FrameConcreteDesignModel.PaLAngle[J] / 1e3) / ratio);
                    X3d[slot, J] = AmsDraw.Xint;
                    Y3d[slot, J] = AmsDraw.Yint;
                }
            }
            else
            {
                int slot = nC;
                for (int J = 0; J < nP; J++)
                {
                    X3d[slot, J] = X3d[hi, J];
                    Y3d[slot, J] = Y3d[hi, J];
                }
            }

            float dx = 0, dy = 0;
            if (showDemand)
            {
                AmsDraw.Get3DCoordinate(demandM2_kNm, -demandM3_kNm, demandP_kN / ratio);
                dx = AmsDraw.Xint;
                dy = AmsDraw.Yint;
            }

            // The hull fill is drawn before the axes and wireframes, so the lines stay visible on
            // top of the translucent fill.
            TryFillSurfaceHull(g, X3d, Y3d, nC, nP);

            using (Pen axisPen = new Pen(Color.Red, 1.2f))
            {
                // Each axis runs past the data range by one nP-th of that range at each end. The P
                // axis sits at M2 = M3 = 0 and is scaled by ratio like the surface.
                DrawAxis3d(g, font, brush, axisPen, 0, 0, (minP - (maxP - minP) / nP) / ratio, (maxP + (maxP - minP) / nP) / ratio, "-P", "P");
                DrawAxis3d(g, font, brush, axisPen, minM2 - (maxM2 - minM2) / nP, 0, 0, maxM2 + (maxM2 - minM2) / nP, 0, 0, "-M2", "M2");
                // The M3 axis is built from projected end points with M3 negated, the same way as
                // the surface. Each label is placed at the end computed from the matching range
                // limit.
                AmsDraw.Get3DCoordinate(0, -(minM3 - (maxM3 - minM3) / nP), 0);
                float tx = AmsDraw.Xint;
                float ty = AmsDraw.Yint;
                AmsDraw.Get3DCoordinate(0, -(maxM3 + (maxM3 - minM3) / nP), 0);
                float endX = AmsDraw.Xint;
                float endY = AmsDraw.Yint;
                g.DrawLine(axisPen, tx, ty, endX, endY);
                g.DrawString("M3", font, brush, tx, ty);
                g.DrawString("-M3", font, brush, endX, endY);
            }

            using (Pen surfacePen = new Pen(Color.Blue, 1f))
            using (Pen anglePen = new Pen(Color.Magenta, 2.5f))
            {
                // Every curve is drawn as a polyline in point order. The highlight row at index nC
                // is drawn over them with a thicker magenta pen.
                for (int I = 0; I < nC; I++)
                {
                    for (int J = 0; J < nP - 1; J++)
                        g.DrawLine(surfacePen, X3d[I, J], Y3d[I, J], X3d[I, J + 1], Y3d[I, J + 1]);
                }
                for (int J = 0; J < nP - 1; J++)
                    g.DrawLine(anglePen, X3d[nC, J], Y3d[nC, J], X3d[nC, J + 1], Y3d[nC, J + 1]);
            }

            if (showDemand)
            {
                using (Pen demandPen = new Pen(Color.Red, 2f))
                {
                    g.DrawLine(demandPen, dx - 6, dy, dx + 6, dy);
                    g.DrawLine(demandPen, dx, dy - 6, dx, dy + 6);
                }
            }

            // The title and the view angles are drawn at fixed positions in the local coordinates
            // set by the translation.
            g.DrawString("P–M2–M3", font, brush, 8, 6);
            g.DrawString(string.Format(CultureInfo.InvariantCulture,
                "view DX={0:0}° DY={1:0}°", viewDxDeg, viewDyDeg),
                font, brush, 8, 20);
        }

        public static Bitmap Draw3dSurface(int width, int height, int highlightCurveIndex, double demandP_kN, double demandM2_kNm, double demandM3_kNm, bool showDemand, double viewDxDeg = 45, double viewDyDeg = 60, float aperture = 100000f)
        {
            // Sizes are clamped the same way as in DrawResultantPm. The caller owns the returned
            // bitmap.
            if (width < 50) width = 50;
            if (height < 50) height = 50;

            var bmp = new Bitmap(width, height);
            using (var gp = Graphics.FromImage(bmp))
            {
                gp.Clear(Color.White);
                Draw3dSurfaceTo(gp, new RectangleF(0f, 0f, width, height), highlightCurveIndex, demandP_kN, demandM2_kNm, demandM3_kNm, showDemand, viewDxDeg, viewDyDeg, aperture);
            }
            return bmp;
        }

        private static void DrawAxis3d(Graphics g, Font font, Brush brush, Pen pen, double x1, double y1, double z1, double x2, double y2, double z2, string lab1, string lab2)
        {
            // Projects both end points with the current AmsDraw camera, joins them, and writes one
            // label at each end.
            AmsDraw.Get3DCoordinate(x1, y1, z1);
            float xp1 = AmsDraw.Xint;
            float yp1 = AmsDraw.Yint;
            AmsDraw.Get3DCoordinate(x2, y2, z2);
            float xp2 = AmsDraw.Xint;
            float yp2 = AmsDraw.Yint;
            g.DrawLine(pen, xp1, yp1, xp2, yp2);
            g.DrawString(lab1, font, brush, xp1, yp1);
            g.DrawString(lab2, font, brush, xp2, yp2);
        }

        private static void DrawAxis3d(Graphics g, Font font, Brush brush, Pen pen, double x0, double y0, double z1, double z2, string lab1, string lab2)
        {
            // A shorthand for an axis parallel to the third coordinate, placed at a fixed first
            // and second coordinate.
            DrawAxis3d(g, font, brush, pen, x0, y0, z1, x0, y0, z2, lab1, lab2);
        }

        /// <summary>Camera setup.</summary>
        public static void ApplyCamera(double valDX, double valDY, float aperture)
        {
            // The value is π/180, used to convert degrees to radians.
            double radians = 0.017453292519943295;
            while (valDX >= 360.0) valDX -= 360.0;
            while (valDX < 0.0) valDX += 360.0;
            while (valDY >= 360.0) valDY -= 360.0;
            while (valDY < 0.0) valDY += 360.0;

            // DX is sorted into one of four 90° sectors around 0°, 90°, 180° and 270°. These are
            // numbered 1 to 4. valDX1 is the offset within the sector, from −45° to 45°. Example:
            // DX = 60 gives sector 2 and an offset of 90 − 60 = 30.
            int tadweer = 1;
            double valDX1 = valDX;
            if (valDX >= 315.0 && valDX <= 360.0)
            {
                tadweer = 1;
                valDX1 = valDX - 360.0;
            }
            else if (valDX >= 0.0 && valDX < 45.0)
            {
                tadweer = 1;
                valDX1 = valDX;
            }
            else if (valDX >= 45.0 && valDX < 135.0)
            {
                tadweer = 2;
                valDX1 = 90.0 - valDX;
            }
            else if (valDX >= 135.0 && valDX < 225.0)
            {
                tadweer = 3;
                valDX1 = valDX - 180.0;
            }
            else if (valDX >= 225.0 && valDX < 315.0)
            {
                tadweer = 4;
                valDX1 = 270.0 - valDX;
            }

            // This equals 4·sin(2·DY)·sin(DX1). Example: DX = 45 and DY = 60 give sector 2 and DX1
            // = 45, so alfa3d = 4 × 0.866 × 0.7071 ≈ 2.449.
            float alfa3d = (float)(8.0 * Math.Cos(radians * valDY) * Math.Sin(radians * valDY) * Math.Sin(radians * valDX1));
            float valX, valY, valZ;

            // Sectors 1 and 3 use +DY for X and subtract the correction from Y. Sectors 2 and 4
            // flip both signs. For DX = 45 and DY = 60: X = −60, Y ≈ 38.97 + 2.449 = 41.42, Z =
            // 22.5 − 2.449 ≈ 20.05.
            if (tadweer == 1 || tadweer == 3)
            {
                valX = (float)valDY;
                valY = -(float)(valDX1 * Math.Sin(radians * valDY)) - alfa3d;
                valZ = (float)(valDX1 * Math.Cos(radians * valDY)) - alfa3d;
            }
            else
            {
                valX = -(float)valDY;
                valY = +(float)(valDX1 * Math.Sin(radians * valDY)) + alfa3d;
                valZ = (float)(valDX1 * Math.Cos(radians * valDY)) - alfa3d;
            }

            while (valX > 360f) valX -= 360f;
            while (valX < 0f) valX += 360f;
            while (valY > 360f) valY -= 360f;
            while (valY < 0f) valY += 360f;
            while (valZ > 360f) valZ -= 360f;
            while (valZ < 0f) valZ += 360f;

            // The sector, aperture and the three angles wrapped into 0–360 are written to
            // AmsDraw's static fields. Only projections made after this call use them.
            AmsDraw.Tadweer = tadweer;
            AmsDraw.Aperture = aperture;
            AmsDraw.tXValue = valX;
            AmsDraw.tYValue = valY;
            AmsDraw.tZValue = valZ;
        }

        /// <summary>Convex hull fill for transparent surface.</summary>
        private static void TryFillSurfaceHull(Graphics g, float[,] X3d, float[,] Y3d, int nC, int nP)
        {
            try
            {
                // Only the nC surface curves are collected. The highlight row at index nC is not
                // part of the hull.
                int totalPoints = nC * nP;
                float[] xF = new float[totalPoints];
                float[] yF = new float[totalPoints];
                int kF = -1;
                for (int i = 0; i < nC; i++)
                {
                    for (int j = 0; j < nP; j++)
                    {
                        kF++;
                        xF[kF] = X3d[i, j];
                        yF[kF] = Y3d[i, j];
                    }
                }

                // Points within 0.01 px of a point already kept are dropped. This stops coincident
                // vertices from confusing the wrap, and fewer than three distinct points give no
                // fill.
                int[] availableF = new int[totalPoints];
                float[] xLeft = new float[totalPoints];
                float[] yLeft = new float[totalPoints];
                kF = -1;
                for (int i = 0; i < totalPoints; i++)
                {
                    if (availableF[i] != 0) continue;
                    float x0 = xF[i];
                    float y0 = yF[i];
                    availableF[i] = 1;
                    kF++;
                    xLeft[kF] = x0;
                    yLeft[kF] = y0;
                    for (int j = 0; j < totalPoints; j++)
                    {
                        if (Math.Abs(x0 - xF[j]) <= 0.01f && Math.Abs(y0 - yF[j]) <= 0.01f)
                            availableF[j] = 1;
                    }
                }
                totalPoints = kF + 1;
                if (totalPoints < 3) return;

                int[] indexOrder = new int[totalPoints];
                for (int i = 0; i < totalPoints; i++) indexOrder[i] = i;
                // The distinct points are reordered by screen x. yOrder below is then built from
                // the reordered y values.
                List<int> xOrder = indexOrder.OrderBy(I => xLeft[I]).ToList();
                float[] xSorted = new float[totalPoints];
                float[] ySorted = new float[totalPoints];
                for (int i = 0; i < totalPoints; i++)
                {
                    xSorted[i] = xLeft[xOrder[i]];
                    ySorted[i] = yLeft[xOrder[i]];
                }
                for (int i = 0; i < totalPoints; i++)
                {
                    xLeft[i] = xSorted[i];
                    yLeft[i] = ySorted[i];
                }

                List<int> yOrder = indexOrder.OrderBy(I => yLeft[I]).ToList();
                // The wrap starts from the point with the largest screen y, which is the lowest on
                // screen. Ties are broken by the stable OrderBy.
                int point = yOrder[totalPoints - 1];
                availableF = new int[totalPoints];
                int nextPoint = 0;
                double small = 1e100;
                for (int i = 0; i < totalPoints; i++)
                {
                    if (i == point) continue;
                    // Angles are measured with y flipped, so they increase counterclockwise as
                    // seen on screen. The first hull edge goes to the point at the smallest such
                    // angle from the start.
                    double value = Math.Atan2(yLeft[point] - yLeft[i], xLeft[i] - xLeft[point]) * 180 / Math.PI;
                    if (value < 0) value += 360;
                    if (value < small)
                    {
                        small = value;
                        nextPoint = i;
                    }
                }

                List<float> xF1 = new List<float> { xLeft[point], xLeft[nextPoint] };
                List<float> yF1 = new List<float> { yLeft[point], yLeft[nextPoint] };
                // theta2 is the direction of the last edge taken. Each later candidate's angle is
                // measured relative to it.
                double theta2 = Math.Atan2(yLeft[nextPoint] - yLeft[point], xLeft[point] - xLeft[nextPoint]) * 180 / Math.PI;
                if (theta2 < 0) theta2 += 360;

                int startPoint = nextPoint;
                // Gift wrapping: each step picks the point with the smallest turn from the
                // previous edge direction. It stops when the best choice is the start point, or
                // after one step per point.
                for (int i = 0; i < totalPoints; i++)
                {
                    small = 1e100;
                    nextPoint = point;
                    for (int j = 0; j < totalPoints; j++)
                    {
                        if (j == startPoint || availableF[j] == 10) continue;
                        double theta = Math.Atan2(yLeft[startPoint] - yLeft[j], xLeft[j] - xLeft[startPoint]) * 180 / Math.PI;
                        if (theta < 0) theta += 360;
                        theta = 360 - theta2 + theta;
                        if (theta < 0) theta += 360;
                        if (theta > 360) theta -= 360;
                        if (theta < small)
                        {
                            small = theta;
                            nextPoint = j;
                        }
                    }
                    if (nextPoint == point) break;
                    availableF[nextPoint] = 1;
                    theta2 = Math.Atan2(yLeft[nextPoint] - yLeft[startPoint], xLeft[startPoint] - xLeft[nextPoint]) * 180 / Math.PI;
                    if (theta2 < 0) theta2 += 360;
                    startPoint = nextPoint;
                    xF1.Add(xLeft[startPoint]);
                    yF1.Add(yLeft[startPoint]);
                }

                int n1 = xF1.Count;
                if (n1 < 3) return;
                // The polygon is closed by repeating its first vertex.
                PointF[] convexHull = new PointF[n1 + 1];
                for (int i = 0; i < n1; i++)
                {
                    convexHull[i].X = xF1[i];
                    convexHull[i].Y = yF1[i];
                }
                convexHull[n1] = convexHull[0];

                // A cyan fill with alpha 50 keeps the surface lines behind it visible.
                using (Brush fillBrush = new SolidBrush(Color.FromArgb(50, Color.Cyan)))
                {
                    g.FillPolygon(fillBrush, convexHull);
                }
            }
            catch
            {
                /* surface still drawn with wireframes if hull fails */
            }
        }
    }
}
