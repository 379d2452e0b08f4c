/*
 * Runs the P-M interaction tab of the column designer form and draws story cross-sections and
 * elevations for the selected column. The form keeps per-story force and reinforcement arrays, and
 * its selected column and story fields are shared by every method here. The tab-change handler
 * rebuilds the story list before refreshing the diagram so that the stored story is already valid.
 * Each diagram path calls ColumnInteractionDiagram.TryPrepareFromColumnStory first and then
 * EvaluateDemand, and it only paints after preparation succeeds. The Graphics and bitmap entry
 * points repeat the same pipeline for an external caller and return a one-line result caption.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using System.Drawing;
using System.Globalization;
using System.Collections.Generic;
using MIBEZO.Classes;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using System.Windows.Forms.DataVisualization.Charting;
using Microsoft.Web.WebView2.Core;

namespace MIBEZO
{
    public partial class ColumnDesignerForm
    {
        /// <summary>
        /// Each block checks whether its own tab is now the selected one. Layout and load steps
        /// wrapped in empty catches fail silently, so one failing step does not stop the rest of
        /// the refresh.
        /// </summary>
        private void tabControl1_SelectedIndexChanged_Interaction(object sender, EventArgs e)
        {
            if (tabPage1 != null && tabControl1.SelectedTab == tabPage1)
            {
                // Layout runs before the column check, so the data tab is arranged even when no
                // column is selected.
                try { LayoutDataTab(); } catch { }
                try
                {
                    // selectedAamood above zero means a column is selected. Loads are calculated
                    // first, then the table is filled, then the diagram is drawn. DrawDiagram has
                    // no catch of its own, so its exceptions are absorbed by the outer catch.
                    if (selectedAamood > 0)
                    {
                        try { CalculateLoads(); } catch { }
                        try { FillInTable(); } catch { }
                        DrawDiagram();
                    }
                }
                catch { }
            }

            if (IsReinforcementDetailsTabActive && selectedAamood > 0)
            {
                // In detailing-only mode the view is resized before rendering, and an auto-fit
                // pass is scheduled afterwards. Otherwise the view is only rendered.
                if (DetailingOnlyMode)
                {
                    try { resizeme(); } catch { }
                    RenderDetailing2dFitted(false);
                    ScheduleDetailingAutoFit(false);
                }
                else
                    RenderDetailing2dFitted(false);
            }

            if (_tabInteraction != null && tabControl1.SelectedTab == _tabInteraction)
            {
                try
                {
                    // Gives the first pane half the splitter width, with at least 80 px. For
                    // example, a width of 600 puts the splitter at 300. Widths of 200 or less are
                    // left alone.
                    if (_splitPm != null && _splitPm.Width > 200)
                        _splitPm.SplitterDistance = Math.Max(80, _splitPm.Width / 2);
                }
                catch { }
                // The list is rebuilt first because rebuilding clamps _pmSelectedStory, which
                // RefreshInteractionDiagram then reads.
                RebuildPmStoryList();
                RefreshInteractionDiagram();
            }
            if (IsGl3dTabActive)
            {
                try { LayoutGlTab(); EnsureGlViewAndRebuild(); } catch { }
            }
        }

        /// <summary>
        /// Story numbers run 1..n, but storyOrder is read in reverse at n - s + 1. For n = 4, story
        /// 1 reads storyOrder[4] and story 4 reads storyOrder[1]. A failed name lookup leaves the
        /// label as "?".
        /// </summary>
        private void RebuildPmStoryList()
        {
            if (_comboPmStory == null) return;
            _comboPmStory.Items.Clear();
            // The combo is cleared before this return, so with no column or no F the list stays
            // empty.
            if (selectedAamood < 1 || F == null) return;
            int n = F.AamoodElement[selectedAamood].SpanNumber;
            for (int s = 1; s <= n; s++)
            {
                string name = "?";
                try
                {
                    if (storyOrder != null && s <= n)
                        name = StructuralModelAnalysisBridge.GetStoryName(storyOrder[n - s + 1]);
                }
                catch { }
                _comboPmStory.Items.Add(s.ToString(CultureInfo.InvariantCulture) + " — " + name);
            }
            if (_comboPmStory.Items.Count > 0)
            {
                // A stored story outside 1..item count falls back to story 1. The combo index is
                // zero-based, so story s selects item s - 1.
                if (_pmSelectedStory < 1 || _pmSelectedStory > _comboPmStory.Items.Count) _pmSelectedStory = 1;
                _comboPmStory.SelectedIndex = _pmSelectedStory - 1;
            }
        }

        /// <summary>
        /// Does nothing until the PM controls exist. With no column it blanks the status and
        /// images.
        /// </summary>
        public void RefreshInteractionDiagram()
        {
            if (!_pmUiBuilt || _picturePm == null) return;
            if (selectedAamood < 1)
            {
                SetPmStatus("", Color.Black, "");
                ClearPmImages();
                return;
            }
            int s = _pmSelectedStory;
            // A missing radio button counts as checked, so the default is with phi here and
            // top-end demand below.
            bool withPhi = _radioPmWithPhi == null || _radioPmWithPhi.Checked;
            string prepErr;
            // On failure the error is shown in dark red and the images are cleared, so no diagram
            // from the previous story stays visible.
            if (!ColumnInteractionDiagram.TryPrepareFromColumnStory(this, s, withPhi, out prepErr))
            {
                SetPmStatus(prepErr ?? "—", Color.DarkRed, "");
                ClearPmImages();
                return;
            }
            bool useTop = _radioPmDemandTop == null || _radioPmDemandTop.Checked;
            // Forces are read by story number directly. A null array or an index beyond its length
            // leaves that force at zero.
            double P = 0, M2 = 0, M3 = 0;
            if (useTop)
            {
                if (AxialForceUP != null && s < AxialForceUP.Length) P = AxialForceUP[s];
                if (M2UP != null && s < M2UP.Length) M2 = M2UP[s];
                if (M3UP != null && s < M3UP.Length) M3 = M3UP[s];
            }
            else
            {
                if (AxialForceDN != null && s < AxialForceDN.Length) P = AxialForceDN[s];
                if (M2DN != null && s < M2DN.Length) M2 = M2DN[s];
                if (M3DN != null && s < M3DN.Length) M3 = M3DN[s];
            }
            // The 2D plot gets P against the resultant moment on the curve chosen by the
            // evaluation. The 3D view gets both moment components and the current view offsets.
            var er = ColumnInteractionDiagram.EvaluateDemand(P, M2, M3);
            ColumnInteractionDiagram.PaintTo(_picturePm, er.CurveIndex, P, er.DemandM_kNm, true);
            if (_picturePm3d != null)
            {
                ColumnInteractionDiagram.Paint3dTo(_picturePm3d, er.CurveIndex, P, M2, M3, true, _pmViewDx, _pmViewDy);
            }
            string util; Color uc;
            // The status is OK only when the evaluation succeeded and the point lies inside the
            // curve. A failed evaluation also shows NG in red.
            if (er.Ok && er.Inside)
            {
                util = string.Format(CultureInfo.InvariantCulture, "OK  D/C = {0:0.000}", er.Utilization);
                uc = Color.FromArgb(0, 128, 0);
            }
            else
            {
                util = string.Format(CultureInfo.InvariantCulture, "NG  D/C = {0:0.000}", er.Utilization);
                uc = Color.FromArgb(178, 34, 34);
            }
            string info = string.Format(CultureInfo.InvariantCulture,
                "P={0:0.00} kN  M2={1:0.00}  M3={2:0.00}  M={3:0.00}  Mc={4:0.00} kN·m",
                er.DemandP_kN, er.DemandM2_kNm, er.DemandM3_kNm, er.DemandM_kNm, er.CapacityM_kNm);
            SetPmStatus(util, uc, info);
            // The design-check label changes only after a successful evaluation, so a failed one
            // leaves the previous text and colour in place.
            if (_designCheckLabel != null && er.Ok)
            {
                _designCheckLabel.Text = string.Format(CultureInfo.InvariantCulture, "D/C {0:0.000}", er.Utilization);
                _designCheckLabel.ForeColor = uc;
            }
        }

        /// <summary>
        /// Each image is detached from its PictureBox before it is disposed, so the control never
        /// keeps a disposed image.
        /// </summary>
        private void ClearPmImages()
        {
            if (_picturePm != null && _picturePm.Image != null)
            {
                var o = _picturePm.Image;
                _picturePm.Image = null;
                o.Dispose();
            }
            if (_picturePm3d != null && _picturePm3d.Image != null)
            {
                var o = _picturePm3d.Image;
                _picturePm3d.Image = null;
                o.Dispose();
            }
        }

        /// <summary>
        /// Null texts become empty. The info label is always black, whatever colour the util label
        /// gets.
        /// </summary>
        private void SetPmStatus(string util, Color color, string info)
        {
            if (_labelPmUtil != null)
            {
                _labelPmUtil.Text = util ?? "";
                _labelPmUtil.ForeColor = color;
            }
            if (_labelPmInfo != null)
            {
                _labelPmInfo.Text = info ?? "";
                _labelPmInfo.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// All three forces start at zero and are then filled from the top or bottom arrays. A
        /// matching _lastSummary row overrides all three regardless of useTopDemand and returns
        /// true. Otherwise the result only reports whether a column is selected, so true can come
        /// with zero forces.
        /// </summary>
        public bool TryGetStoryDemandForces(int storyIndex, bool useTopDemand,
            out double p_kN, out double m2_kNm, out double m3_kNm)
        {
            p_kN = m2_kNm = m3_kNm = 0.0;
            if (useTopDemand)
            {
                if (AxialForceUP       != null && storyIndex < AxialForceUP.Length)       p_kN    = AxialForceUP[storyIndex];
                if (M2UP              != null && storyIndex < M2UP.Length)              m2_kNm  = M2UP[storyIndex];
                if (M3UP              != null && storyIndex < M3UP.Length)              m3_kNm  = M3UP[storyIndex];
            }
            else
            {
                if (AxialForceDN       != null && storyIndex < AxialForceDN.Length)       p_kN    = AxialForceDN[storyIndex];
                if (M2DN              != null && storyIndex < M2DN.Length)              m2_kNm  = M2DN[storyIndex];
                if (M3DN              != null && storyIndex < M3DN.Length)              m3_kNm  = M3DN[storyIndex];
            }
            if (_lastSummary != null)
            {
                // A linear scan that skips null rows. The first row whose StoryIndex matches wins.
                for (int k = 0; k < _lastSummary.Length; k++)
                {
                    var r = _lastSummary[k];
                    if (r != null && r.StoryIndex == storyIndex)
                    {
                        p_kN = r.P_kN;  m2_kNm = r.M2_kNm;  m3_kNm = r.M3_kNm;
                        return true;
                    }
                }
            }
            return selectedAamood > 0;
        }

        /// <summary>
        /// Draws into a caller's Graphics, always using top-end demand. A language of -1 takes the
        /// global setting, and 0 is used if reading that setting throws. The caption shows D/C as
        /// 9.99 when the evaluation failed.
        /// </summary>
        public bool TryDrawInteractionTo(Graphics g, int storyIndex, bool withPhi,
            RectangleF bounds2d, RectangleF bounds3d, out string caption, int language = -1)
        {
            caption = "";
            if (g == null) return false;
            if (language < 0)
            {
                try { language = Myglobals.TheLanguage; } catch { language = 0; }
            }
            string err;
            if (!ColumnInteractionDiagram.TryPrepareFromColumnStory(
                this, storyIndex, withPhi, out err))
            {
                // The preparation error, or "n/a", becomes the caption, and nothing is drawn.
                caption = err ?? "n/a";
                return false;
            }
            double P, M2, M3;
            TryGetStoryDemandForces(storyIndex, true, out P, out M2, out M3);
            var er = ColumnInteractionDiagram.EvaluateDemand(P, M2, M3);
            ColumnInteractionDiagram.DrawResultantPmTo(
                g, bounds2d, er.CurveIndex, P, er.DemandM_kNm, true, language);
            ColumnInteractionDiagram.Draw3dSurfaceTo(
                g, bounds3d, er.CurveIndex, P, M2, M3, true);

            string sName;
            int nSpan = 1;
            // If the span count cannot be read, 1 is used so the name lookup still runs.
            try { nSpan = F.AamoodElement[selectedAamood].SpanNumber; } catch { }
            TryGetStoryDisplayName(storyIndex, nSpan, out sName);
            // The ?? operator binds looser than +, so a null name becomes "#" followed by the
            // story number.
            caption = string.Format(CultureInfo.InvariantCulture,
                "{0}  |  P={1:0.0}  M2={2:0.0}  M3={3:0.0}  D/C={4:0.000}  {5}",
                sName ?? "#" + storyIndex,
                P, M2, M3,
                er.Ok ? er.Utilization : 9.99,
                er.Ok && er.Inside ? "OK" : "NG");
            return true;
        }

        /// <summary>
        /// Works like TryDrawInteractionTo but creates two new bitmaps and lets the caller choose
        /// top or bottom demand. The bitmaps are handed out and not kept, so the caller disposes
        /// them. Here the span-count lookup has no try, so an exception from F reaches the caller.
        /// </summary>
        public bool TryCaptureInteractionBitmaps(int storyIndex, bool withPhi, bool useTopDemand,
            int width2d, int height2d, int width3d, int height3d,
            out Bitmap bmp2d, out Bitmap bmp3d, out string caption)
        {
            bmp2d = null; bmp3d = null; caption = "";
            string err;
            if (!ColumnInteractionDiagram.TryPrepareFromColumnStory(
                this, storyIndex, withPhi, out err))
            {
                caption = err ?? "n/a";
                return false;
            }
            double P, M2, M3;
            TryGetStoryDemandForces(storyIndex, useTopDemand, out P, out M2, out M3);
            var er = ColumnInteractionDiagram.EvaluateDemand(P, M2, M3);
            bmp2d = ColumnInteractionDiagram.DrawResultantPm(width2d, height2d, er.CurveIndex, P, er.DemandM_kNm, true);
            bmp3d = ColumnInteractionDiagram.Draw3dSurface(width3d, height3d, er.CurveIndex, P, M2, M3, true);
            string el;
            TryGetStoryDisplayName(storyIndex, F.AamoodElement[selectedAamood].SpanNumber, out el);
            caption = string.Format(CultureInfo.InvariantCulture,
                "{0}  |  P={1:0.0}  M2={2:0.0}  M3={3:0.0}  D/C={4:0.000}  {5}",
                el ?? "#" + storyIndex, P, M2, M3, er.Ok ? er.Utilization : 9.99, er.Ok && er.Inside ? "OK" : "NG");
            return true;
        }

        /// <summary>
        /// Bar coordinates, tie coordinates, diameters and cover are divided by 1000 to match the
        /// unit of WidthSec and HeightSec. After scaling, y is negated because screen y grows
        /// downward. Missing arrays, story 0, or a box under 20 px draw nothing.
        /// </summary>
        public void DrawStorySectionTo(Graphics g, RectangleF bounds, int storyIndex)
        {
            if (g == null || bounds.Width < 20 || bounds.Height < 20 || storyIndex < 1) return;
            if (WidthSec == null || HeightSec == null) return;
            if (storyIndex >= WidthSec.Length || storyIndex >= HeightSec.Length) return;
            double bw = WidthSec[storyIndex]; double bh = HeightSec[storyIndex];
            if (bw < 1e-6 || bh < 1e-6) return;

            int customId = 0; double clearCover = 40;
            try
            {
                int n0 = F.AamoodElement[selectedAamood].SpanNumber;
                // Element numbers run opposite to story numbers, as in RebuildPmStoryList. The
                // section's clear cover replaces the default of 40 only when it is above 1.
                int el = n0 - storyIndex + 1;
                if (SpanSec != null && el > 0 && el < SpanSec.Length) customId = SpanSec[el];
                if (customId > 0)
                {
                    StructuralSection sec;
                    if (SectionStoreAccess.TryGetSection(customId, out sec) && sec != null && sec.ClearCover > 1) clearCover = sec.ClearCover;
                }
            }
            catch { }

            bool circ = ColumnCircularDesign.IsCircularSection(customId);
            float cx = bounds.X + bounds.Width / 2f;
            float cy = bounds.Y + bounds.Height / 2f;
            // Sets pixels per section unit so the larger dimension fills 82% of the shorter box
            // side. For a 200x150 box and a 0.4 by 0.6 section, inch = 150 * 0.82 / 0.6 = 205.
            float inch = (float)(Math.Min(bounds.Width, bounds.Height) * 0.82 / Math.Max(bw, bh));

            int asawDia = 8;
            if (AsawerDiameter != null && storyIndex < AsawerDiameter.Length && AsawerDiameter[storyIndex] > 0) asawDia = AsawerDiameter[storyIndex];
            // The tie pen is at least 1.2 px wide. For example, an 8 mm tie at inch 205 gives 8 /
            // 1000 * 205 = 1.64 px.
            float asawPx = Math.Max(1.2f, (float)(asawDia / 1000.0 * inch));

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (var concBrush = new System.Drawing.Drawing2D.HatchBrush(
                System.Drawing.Drawing2D.HatchStyle.Percent25,
                Color.FromArgb(200, 205, 210), Color.White))
            using (Pen bdPen = new Pen(Color.FromArgb(50, 70, 100), 1.8f))
            using (Pen asawPen = new Pen(Color.FromArgb(40, 40, 40), asawPx))
            using (SolidBrush barBr = new SolidBrush(Color.FromArgb(170, 30, 30)))
            using (Pen barOutline = new Pen(Color.FromArgb(120, 20, 20), 0.8f))
            {
                asawPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                asawPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                asawPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;

                // A circular section is drawn as a circle whose diameter is the larger of the two
                // dimensions.
                if (circ)
                {
                    float rad = (float)(Math.Max(bw, bh) / 2.0 * inch);
                    g.FillEllipse(concBrush, cx - rad, cy - rad, 2 * rad, 2 * rad);
                    g.DrawEllipse(bdPen, cx - rad, cy - rad, 2 * rad, 2 * rad);
                }
                else
                {
                    float hbw = (float)(bw / 2.0 * inch);
                    float hbh = (float)(bh / 2.0 * inch);
                    g.FillRectangle(concBrush, cx - hbw, cy - hbh, 2 * hbw, 2 * hbh);
                    g.DrawRectangle(bdPen, cx - hbw, cy - hbh, 2 * hbw, 2 * hbh);
                }

                bool drawnPerimeterAsaw = false;
                // Each tie k from 0 to asn (clamped to 0..48) has corners at indices 1..4. The
                // first corner is appended again to close the outline.
                if (!circ && AsawerX != null && AsawerY != null && AsawerNumber != null && storyIndex < AsawerNumber.Length)
                {
                    int asn = AsawerNumber[storyIndex];
                    if (asn < 0) asn = 0;
                    if (asn > 48) asn = 48;
                    for (int k = 0; k <= asn; k++)
                    {
                        PointF[] pts = new PointF[5];
                        bool ok = true;
                        for (int jj = 1; jj <= 4; jj++)
                        {
                            double vx = AsawerX[storyIndex, k, jj];
                            double vy = AsawerY[storyIndex, k, jj];
                            // A tie is dropped when a later corner sits at the origin while corner
                            // 1 has zero x, which treats the tie as undefined.
                            if (Math.Abs(vx) < 1e-9 && Math.Abs(vy) < 1e-9 && jj > 1 && Math.Abs(AsawerX[storyIndex, k, 1]) < 1e-9)
                            {
                                ok = false;
                                break;
                            }
                            pts[jj - 1] = new PointF(cx + (float)(vx / 1000.0 * inch), cy - (float)(vy / 1000.0 * inch));
                        }
                        if (!ok) continue;
                        // Width is measured between corners 1 and 2, and height between corners 1
                        // and 4. A tie 0 under 2 px both ways is skipped.
                        float wpx = Math.Abs(pts[0].X - pts[1].X);
                        float hpx = Math.Abs(pts[0].Y - pts[3].Y);
                        if (k == 0 && wpx < 2f && hpx < 2f) continue;
                        pts[4] = pts[0];
                        g.DrawLines(asawPen, pts);
                        drawnPerimeterAsaw = true;
                    }
                }

                if (circ)
                {
                    // The tie circle radius is the mean distance of the nonzero bars from the
                    // centre. Bars exactly at the centre are left out of the average.
                    double clc = 0; int cm = 0;
                    int nb = ReinforcementNumber != null && storyIndex < ReinforcementNumber.Length ? ReinforcementNumber[storyIndex] : 0;
                    if (BarXR != null && BarYR != null)
                    {
                        for (int k = 1; k <= nb; k++)
                        {
                            if (k >= BarXR.GetLength(1) || k >= BarYR.GetLength(1)) break;
                            double bx = BarXR[storyIndex, k]; double by = BarYR[storyIndex, k];
                            double rr = Math.Sqrt(bx * bx + by * by) / 1000.0;
                            if (rr > 1e-6) { clc += rr; cm++; }
                        }
                    }
                    float cbr;
                    if (cm > 0) cbr = (float)(clc / cm * inch);
                    else
                    {
                        // Without bars the radius is half the larger dimension minus cover plus
                        // half a tie, and at least 8 px. For a 0.5 section with cover 40 and an 8
                        // mm tie, 0.25 - 0.044 = 0.206 units.
                        double dd = (clearCover + asawDia * 0.5) / 1000.0;
                        cbr = Math.Max(8f, (float)((Math.Max(bw, bh) / 2.0 - dd) * inch));
                    }
                    g.DrawEllipse(asawPen, cx - cbr, cy - cbr, 2 * cbr, 2 * cbr);
                }
                else if (!drawnPerimeterAsaw)
                {
                    // This fallback tie is inset by cover plus half the tie diameter. It is drawn
                    // only when no coordinate tie was drawn and both half-sizes exceed 4 px.
                    double coverC = (clearCover + asawDia * 0.5) / 1000.0;
                    float bhw = (float)((bw / 2.0 - coverC) * inch);
                    float bhh = (float)((bh / 2.0 - coverC) * inch);
                    if (bhw > 4f && bhh > 4f)
                        g.DrawRectangle(asawPen, cx - bhw, cy - bhh, 2 * bhw, 2 * bhh);
                }

                // The bar loop stops early when the coordinate arrays are null or have fewer
                // columns than the bar count.
                int nBars = ReinforcementNumber != null && storyIndex < ReinforcementNumber.Length ? ReinforcementNumber[storyIndex] : 0;
                for (int k = 1; k <= nBars; k++)
                {
                    if (BarXR == null || BarYR == null) break;
                    if (k >= BarXR.GetLength(1) || k >= BarYR.GetLength(1)) break;
                    double xThm = BarXR[storyIndex, k] / 1000.0;
                    double yThm = BarYR[storyIndex, k] / 1000.0;
                    // A bar's diameter comes first from its own BarDiR entry, then from the
                    // story's diameter, then defaults to 14 mm.
                    double barMm = 14;
                    if (BarDiR != null && k < BarDiR.GetLength(1) && BarDiR[storyIndex, k] > 0) barMm = BarDiR[storyIndex, k];
                    else if (ReinforcementDiameter != null && storyIndex < ReinforcementDiameter.Length && ReinforcementDiameter[storyIndex] > 0)
                        barMm = ReinforcementDiameter[storyIndex];
                    // Dividing by 2000 halves the diameter and converts it to section units. The
                    // radius is at least 2 px so small bars stay visible.
                    float rx = Math.Max((float)(barMm / 2000.0 * inch), 2f);
                    float sx = cx + (float)(xThm * inch);
                    float sy = cy - (float)(yThm * inch);
                    g.FillEllipse(barBr, sx - rx, sy - rx, 2 * rx, 2 * rx);
                    g.DrawLine(barOutline, sx - rx, sy, sx + rx, sy);
                    g.DrawLine(barOutline, sx, sy - rx, sx, sy + rx);
                }
            }
        }

        /// <summary>
        /// Draws a side view of the story's column segment, using the same size guards as the
        /// section view. The segment length comes from SpanLength at the reversed element index,
        /// then at the story index, and otherwise defaults to 3.0.
        /// </summary>
        public void DrawStoryElevationTo(Graphics g, RectangleF bounds, int storyIndex, int language = 0)
        {
            if (g == null || bounds.Width < 20 || bounds.Height < 20 || storyIndex < 1) return;
            if (WidthSec == null || HeightSec == null) return;
            if (storyIndex >= WidthSec.Length || storyIndex >= HeightSec.Length) return;

            double bw = WidthSec[storyIndex]; double bh = HeightSec[storyIndex];
            if (bw < 1e-6 || bh < 1e-6) return;

            double elevL = 3.0;
            int nSpan = 1;
            try
            {
                nSpan = F.AamoodElement[selectedAamood].SpanNumber;
                int el = nSpan - storyIndex + 1;
                if (SpanLength != null && el > 0 && el < SpanLength.Length && Math.Abs(SpanLength[el]) > 1e-6)
                    elevL = Math.Abs(SpanLength[el]);
                else if (SpanLength != null && storyIndex < SpanLength.Length && Math.Abs(SpanLength[storyIndex]) > 1e-6)
                    elevL = Math.Abs(SpanLength[storyIndex]);
            }
            catch { }

            int customId = 0; double clearCover = 40;
            try
            {
                int el = nSpan - storyIndex + 1;
                if (SpanSec != null && el > 0 && el < SpanSec.Length) customId = SpanSec[el];
                if (customId > 0)
                {
                    StructuralSection sec;
                    if (SectionStoreAccess.TryGetSection(customId, out sec) && sec != null && sec.ClearCover > 1) clearCover = sec.ClearCover;
                }
            }
            catch { }

            bool circ = ColumnCircularDesign.IsCircularSection(customId);
            // A circular section is drawn with the width of its larger dimension. A zero width
            // falls back to the height.
            double plateW = circ ? Math.Max(bw, bh) : bw;
            if (plateW < 1e-6) plateW = bh;

            float mg = 10f; float titleH = 16f;
            float availW = Math.Max(20f, bounds.Width - 2f * mg);
            float availH = Math.Max(20f, bounds.Height - 2f * mg - titleH);

            // One scale fits both the width and the length. The length is floored at 0.5 only for
            // this fit. For a 200x300 box, availW = 180 and availH = 264. With a width of 0.4 and
            // a length of 3, the scale is min(450, 88) = 88, so the plate is 264 px tall.
            float scl = (float)Math.Min(availW / plateW, availH / Math.Max(elevL, 0.5));
            float cx = bounds.X + bounds.Width / 2f;
            float yTop = bounds.Y + mg + titleH;
            float yBot = yTop + (float)(elevL * scl);
            float halfW = (float)(plateW / 2.0 * scl);
            float xLeft = cx - halfW; float xRight = cx + halfW;

            int nBars = ReinforcementNumber != null && storyIndex < ReinforcementNumber.Length ? ReinforcementNumber[storyIndex] : 0;
            int barDia = ReinforcementDiameter != null && storyIndex < ReinforcementDiameter.Length ? ReinforcementDiameter[storyIndex] : 0;
            int asawDia = AsawerDiameter != null && storyIndex < AsawerDiameter.Length ? AsawerDiameter[storyIndex] : 8;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (var hatch = new System.Drawing.Drawing2D.HatchBrush(
                System.Drawing.Drawing2D.HatchStyle.Percent25,
                Color.FromArgb(200, 205, 210), Color.White))
            using (Pen edgePen = new Pen(Color.FromArgb(50, 70, 100), 1.6f))
            using (Pen barPen = new Pen(Color.FromArgb(170, 30, 30), 1.6f))
            using (Pen tiePen = new Pen(Color.FromArgb(60, 60, 60), 0.9f))
            using (Font captFont = new Font("Tahoma", 8f, FontStyle.Regular, GraphicsUnit.Pixel))
            using (SolidBrush capBr = new SolidBrush(Color.Black))
            {
                g.FillRectangle(hatch, xLeft, yTop, xRight - xLeft, yBot - yTop);
                g.DrawRectangle(edgePen, xLeft, yTop, xRight - xLeft, yBot - yTop);

                double dTop = AsawerDisTop != null && storyIndex < AsawerDisTop.Length ? AsawerDisTop[storyIndex] : 0;
                double dMid = AsawerDisMiddle != null && storyIndex < AsawerDisMiddle.Length ? AsawerDisMiddle[storyIndex] : 0;
                double dBot = AsawerDisBottom != null && storyIndex < AsawerDisBottom.Length ? AsawerDisBottom[storyIndex] : 0;
                // Two tie lines are drawn: one dBot above the bottom edge and one dMid above that.
                // dTop counts only toward the nonzero check. Both lines overhang the edges by 4
                // px.
                if (dTop + dMid + dBot > 1e-6)
                {
                    float yBotTieLine = yBot - (float)(dBot * scl);
                    float yMidTieLine = yBotTieLine - (float)(dMid * scl);
                    float tieExt = 4f;
                    g.DrawLine(tiePen, xLeft - tieExt, yBotTieLine, xRight + tieExt, yBotTieLine);
                    g.DrawLine(tiePen, xLeft - tieExt, yMidTieLine, xRight + tieExt, yMidTieLine);
                }

                double barCvrM = clearCover / 1000.0;
                // Here barR is derived from the clear cover, not from a bar diameter, with a
                // minimum of 2 px. It insets clamped bars and the evenly spaced fallback lines.
                float barR = (float)(barCvrM * scl);
                if (barR < 2f) barR = 2f;
                float yBarTop = yTop + 2f; float yBarBot = yBot - 2f;

                if (BarXR != null && nBars > 0)
                {
                    // Bars that share an x position within 1e-4 section units are drawn as one
                    // line. The positions are sorted left to right.
                    var uniq = new List<double>();
                    for (int k = 1; k <= nBars; k++)
                    {
                        if (k >= BarXR.GetLength(1)) break;
                        double xb = BarXR[storyIndex, k] / 1000.0;
                        bool dup = false;
                        for (int jj = 0; jj < uniq.Count; jj++) if (Math.Abs(uniq[jj] - xb) < 1e-4) { dup = true; break; }
                        if (!dup) uniq.Add(xb);
                    }
                    uniq.Sort();
                    for (int k = 0; k < uniq.Count; k++)
                    {
                        float xb = cx + (float)(uniq[k] * scl);
                        // A line within 1 px of an edge, or beyond it, is pulled barR inside that
                        // edge.
                        if (xb < xLeft + 1f) xb = xLeft + barR;
                        if (xb > xRight - 1f) xb = xRight - barR;
                        g.DrawLine(barPen, xb, yBarTop, xb, yBarBot);
                        // The end hooks are at most 4 px, or 15% of the half width if that is
                        // smaller. They bend toward the side of the centre line that the bar is
                        // on.
                        float hk = Math.Min(4f, halfW * 0.15f);
                        int dir = xb >= cx ? 1 : -1;
                        g.DrawLine(barPen, xb, yBarTop, xb + dir * hk, yBarTop + hk);
                        g.DrawLine(barPen, xb, yBarBot, xb + dir * hk, yBarBot - hk);
                    }
                }
                else if (nBars > 0)
                {
                    // Without coordinates, up to 12 lines are spread evenly between the barR
                    // insets, and a single bar is centred.
                    int nvis = Math.Min(nBars, 12);
                    for (int k = 0; k < nvis; k++)
                    {
                        float p = nvis == 1 ? 0.5f : k / (float)(nvis - 1);
                        float xb = xLeft + barR + p * (xRight - xLeft - 2f * barR);
                        g.DrawLine(barPen, xb, yBarTop, xb, yBarBot);
                    }
                }

                string cap;
                // Language 1 uses an Arabic-script caption drawn right-to-left, language 2 a
                // Cyrillic one, and any other value English. Numbers are always formatted
                // invariantly.
                switch (language)
                {
                    case 1:
                        cap = string.Format(CultureInfo.InvariantCulture, "ارتفاع  {0}Ø{1}  L={2:0.00}م  أساور Ø{3}", nBars, barDia, elevL, asawDia);
                        break;
                    case 2:
                        cap = string.Format(CultureInfo.InvariantCulture, "Фасад  {0}Ø{1}  L={2:0.00}м  Ø{3}", nBars, barDia, elevL, asawDia);
                        break;
                    default:
                        cap = string.Format(CultureInfo.InvariantCulture, "Elev.  {0}Ø{1}  L={2:0.00}m  ties Ø{3}", nBars, barDia, elevL, asawDia);
                        break;
                }
                using (StringFormat sf = new StringFormat(StringFormat.GenericTypographic))
                {
                    if (language == 1) sf.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                    sf.Alignment = StringAlignment.Center;
                    // The caption is centred in the 16 px strip reserved above the plate by
                    // titleH.
                    g.DrawString(cap, captFont, capBr, new RectangleF(bounds.X + 2f, bounds.Y + 2f, bounds.Width - 4f, titleH), sf);
                }
            }
        }
    }
}
