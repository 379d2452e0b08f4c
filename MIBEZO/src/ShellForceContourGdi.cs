/*
 * Draws the shell-force contour of the finite-element mesh onto a GDI+ surface, either in the 3D
 * view or in an elevation plane. Draw3D and DrawElev only supply a projection callback to Draw,
 * which walks the mesh elements, projects each four-corner panel, and fills it with stepped
 * bilinear colour or flat grey. Draw then labels the joints and finishes with the legend.
 * Projection results come back through AmsDraw's shared Xint/Yint or Xdouble/Ydouble fields, so
 * each projection call must be read immediately after it is made.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

namespace MIBEZO
{
    // 3D-View contour drawing for the shell force diagram: Gouraud-style
    // shading (bilinear subdivision in canvas space), coloured by the
    // GlShellForceContour display values, with a banded colour legend.
    internal static class ShellForceContourGdi
    {
        // Number of bilinear sub-cells per panel edge.
        private static int SubDiv
        {
            // Each panel is filled as an 8 by 8 grid, so 64 polygons per panel; the cost grows
            // with the square of this value.
            get { return 8; }
        }

        // World position of a mesh joint as supplied by GlShellForceContour.
        private static void MeshJointWorld(int joint, out double x, out double y, out double z)
        {
            GlShellForceContour.GetMeshJointWorld(joint, out x, out y, out z);
        }

        private static bool ElementShown(int el)
        {
            // A shell index of zero or less means the mesh element belongs to no shell, and it is
            // never drawn.
            int si = ShellMesh.InShell[el];
            if (si <= 0) return false;
            if (!AmsDraw.IsShellEffectivelyShown(si)) return false;
            int t = Core.Model.StructuralModelAnalysisBridge.GetShellType(si);
            return t == 1 || t == 2 || t == 4; // shell / membrane / plate
        }

        private static bool ElementHasValues(int el)
        {
            // HasResults is tested first and the length check comes before indexing, so a missing
            // or short array gives false rather than an exception.
            return Analysis.ShellForceRecovery.HasResults
                && Globals.ShellForceHasElem != null && el < Globals.ShellForceHasElem.Length
                && Globals.ShellForceHasElem[el];
        }

        // ---------------- path drawing ----------------

        // One Gouraud panel from four canvas corners + four corner values.
        public static void FillQuadGouraud(Graphics g, PointF[] p, double[] v, double min, double max, int alpha)
        {
            // With fewer than four points or values nothing is drawn, and no error is raised.
            if (p == null || p.Length < 4 || v == null || v.Length < 4) return;
            PointF[] q = new PointF[4];
            // s runs along the edge from p[0] to p[1] and t along p[0] to p[3]; with SubDiv 8, iu
            // = 2 gives s0 = 0.25 and s1 = 0.375.
            for (int iu = 0; iu < SubDiv; iu++)
            {
                double s0 = (double)iu / SubDiv, s1 = (double)(iu + 1) / SubDiv;
                for (int it = 0; it < SubDiv; it++)
                {
                    double t0 = (double)it / SubDiv, t1 = (double)(it + 1) / SubDiv;
                    q[0] = Bilerp(p, s0, t0);
                    q[1] = Bilerp(p, s1, t0);
                    q[2] = Bilerp(p, s1, t1);
                    q[3] = Bilerp(p, s0, t1);
                    // Each sub-cell gets one colour, taken at its centre, so the gradient is
                    // stepped. For corner values 0, 8, 8, 0 the first cell's centre is s = t =
                    // 0.0625, which gives 8·s = 0.5.
                    double cv = Bilerp(v, 0.5 * (s0 + s1), 0.5 * (t0 + t1));
                    Color col = GlShellForceContour.ColorFor(cv, min, max);
                    // A new brush is created per sub-cell and disposed at once, and it carries the
                    // view's transparency alpha.
                    using (SolidBrush b = new SolidBrush(Color.FromArgb(alpha, col)))
                        g.FillPolygon(b, q);
                }
            }
        }

        private static PointF Bilerp(PointF[] p, double s, double t)
        {
            // The weights sum to one, with p[0] at (0,0), p[1] at (1,0), p[2] at (1,1) and p[3] at
            // (0,1), so the corners must go round the quad in order or the sub-cells fold over.
            double x = (1 - s) * (1 - t) * p[0].X + s * (1 - t) * p[1].X
                     + s * t * p[2].X + (1 - s) * t * p[3].X;
            double y = (1 - s) * (1 - t) * p[0].Y + s * (1 - t) * p[1].Y
                     + s * t * p[2].Y + (1 - s) * t * p[3].Y;
            return new PointF((float)x, (float)y);
        }

        /// <summary>
        /// Uses the same weights as the point version, so a value stays tied to the same position
        /// in the panel.
        /// </summary>
        private static double Bilerp(double[] v, double s, double t)
        {
            return (1 - s) * (1 - t) * v[0] + s * (1 - t) * v[1]
                 + s * t * v[2] + (1 - s) * t * v[3];
        }

        // ---------------- full 3D view ----------------

        // vw/vh are the view client size used for the legend.
        public static void Draw3D(Graphics g, Font font, Brush brush, int vw, int vh)
        {
            Draw(g, font, brush, vw, vh, (double x, double y, double z, out float sx, out float sy) =>
            {
                // Get3DCoordinate leaves its result in Xint/Yint, which are read straight away;
                // returning true means the 3D view never rejects a point.
                AmsDraw.Get3DCoordinate(x, y, z); sx = AmsDraw.Xint; sy = AmsDraw.Yint; return true;
            }, false);
        }

        // Project callback: world XYZ -> canvas px; false when the point is
        // NOT in that plane (elevation).
        private delegate bool Project(double x, double y, double z, out float sx, out float sy);

        public static void DrawElev(Graphics g, Font font, Brush brush, int vw, int vh,
                                    double varA, double varB, double varC, double varD)
        {
            double normalLength = Math.Sqrt(varA * varA + varB * varB + varC * varC);
            Draw(g, font, brush, vw, vh, (double x, double y, double z, out float sx, out float sy) =>
            {
                double cross = varA * x + varB * y + varC * z + varD;
                // A point is off the plane when its distance |A·x + B·y + C·z + D| / |(A, B, C)| is
                // over the tolerance. Its outputs are set to zero only because out parameters must
                // be assigned.
                if (Math.Abs(cross) / normalLength > Myglobals.ElevationTollerance) { sx = sy = 0; return false; }
                // The elevation projection leaves its result in Xdouble/Ydouble.
                AmsDraw.getElevationPoint(x, y, z);
                sx = (float)AmsDraw.Xdouble; sy = (float)AmsDraw.Ydouble; return true;
            }, true);
        }

        private static void Draw(Graphics g, Font font, Brush brush, int vw, int vh, Project project,
                                 bool undeformedPlaneTest = false)
        {
            // With an empty mesh the method returns before anything is drawn, the legend included.
            if (ShellMesh.Number <= 0) return;
            bool hasVal = Analysis.ShellForceRecovery.HasResults;
            double min = 0, max = 0;
            // When there are no results or no display range, every corner value becomes NaN below,
            // so panels are filled flat grey.
            bool haveRange = hasVal && GlShellForceContour.TryGetDisplayRange(out min, out max);

            // Transparency is clamped to 0..1 and inverted; a transparency of 0.2 gives alpha 204.
            int alpha = (int)Math.Round(255.0 *
                (1.0 - Math.Max(0.0, Math.Min(1.0, Myglobals.ShellForceTransparency))));

            // Aliased fills keep adjacent panels of equal value uniformly coloured.
            SmoothingMode priorSmoothing = g.SmoothingMode;
            // The caller's mode is restored right after the element loop, so the value labels and
            // the legend draw with it.
            g.SmoothingMode = SmoothingMode.None;
            // Both arrays are reused for every element and overwritten corner by corner.
            PointF[] pts = new PointF[4];
            double[] val = new double[4];
            // A set is used so that a joint shared by several drawn panels is labelled only once.
            HashSet<int> shownJoints = new HashSet<int>();

            using (Pen wire = new Pen(Color.FromArgb(40, 40, 40), 1f))
            using (SolidBrush flat = new SolidBrush(Color.FromArgb(alpha, 170, 170, 170)))
            {
                // Elements are numbered from 1, and JointNo's corner index runs 1..4.
                for (int el = 1; el <= ShellMesh.Number; el++)
                {
                    // Elements with fewer than four points are skipped; only the first four joints
                    // are used.
                    if (ShellMesh.PointNumbers[el] < 4) continue;
                    if (!ElementShown(el)) continue;
                    bool ok = true;
                    for (int d = 0; d < 4 && ok; d++)
                    {
                        int jt = ShellMesh.JointNo[el, d + 1];
                        // A non-positive joint number drops the whole panel.
                        if (jt <= 0) { ok = false; break; }
                        float sx, sy;
                        if (undeformedPlaneTest)
                        {
                            // In elevation the plane test uses the undeformed joint position. Its
                            // screen output is discarded and replaced below by the displayed
                            // position, so a panel stays in the plane's view however it is
                            // displaced.
                            if (!project(JointMesh.XReal[jt], JointMesh.YReal[jt], JointMesh.ZReal[jt], out sx, out sy)) { ok = false; break; }
                        }
                        MeshJointWorld(jt, out double jx, out double jy, out double jz);
                        if (undeformedPlaneTest)
                        {
                            AmsDraw.getElevationPoint(jx, jy, jz);
                            sx = (float)AmsDraw.Xdouble; sy = (float)AmsDraw.Ydouble;
                        }
                        else if (!project(jx, jy, jz, out sx, out sy)) { ok = false; break; }
                        pts[d] = new PointF(sx, sy);
                        // All four corners use the same condition, so the values are either all
                        // NaN or all real.
                        val[d] = (ElementHasValues(el) && haveRange)
                            ? GlShellForceContour.CornerDisplay(el, d + 1) : double.NaN;
                        // A joint is recorded even if a later corner fails, so it can be labelled
                        // without its panel being drawn.
                        shownJoints.Add(jt);
                    }
                    // Any failed corner drops the panel, and the partly overwritten arrays are
                    // left unused.
                    if (!ok) continue;
                    if (Myglobals.ShellForceShowFill)
                    {
                        // Only the first corner is checked, which is enough because all four
                        // corners share the NaN condition.
                        if (double.IsNaN(val[0])) g.FillPolygon(flat, pts);
                        else FillQuadGouraud(g, pts, val, min, max, alpha);
                    }
                    // The outline is also drawn when fill is off, so that panels are never
                    // invisible.
                    if (Myglobals.ShellForceShowLines || !Myglobals.ShellForceShowFill)
                        g.DrawPolygon(wire, pts);
                }
            }
            g.SmoothingMode = priorSmoothing;

            // Labels need results but not a display range.
            if (Myglobals.ShellForceShowValues && hasVal)
            {
                using (SolidBrush bg = new SolidBrush(Color.FromArgb(200, 255, 255, 255)))
                {
                    foreach (int jt in shownJoints)
                    {
                        MeshJointWorld(jt, out double fx, out double fy, out double fz);
                        float sx, sy;
                        // In elevation the joints already passed the plane test on their undeformed
                        // position, so the displayed position is placed without a second test.
                        if (undeformedPlaneTest)
                        {
                            AmsDraw.getElevationPoint(fx, fy, fz);
                            sx = (float)AmsDraw.Xdouble; sy = (float)AmsDraw.Ydouble;
                        }
                        else if (!project(fx, fy, fz, out sx, out sy)) continue;
                        double v = GlShellForceContour.JointDisplay(jt);
                        string txt = Analysis.ShellForceKernel.FormatDisplay(v,
                            Myglobals.ShellForceOutputKind, Myglobals.RoundingP);
                        SizeF sz = g.MeasureString(txt, font);
                        // The text is centred on the joint over a semi-opaque white box that is
                        // one pixel wider on each side.
                        float x = sx - sz.Width / 2, y = sy - sz.Height / 2;
                        g.FillRectangle(bg, x - 1, y, sz.Width + 2, sz.Height);
                        g.DrawString(txt, font, brush, x, y);
                    }
                }
            }

            // The legend is drawn even without results; it then shows a grey bar and dashes.
            DrawLegend(g, font, brush, vw, vh);
        }

        // ---------------- legend ----

        public static void DrawLegend(Graphics g, Font font, Brush brush, int vw, int vh)
        {
            int kind = Myglobals.ShellForceOutputKind;
            int comp = Myglobals.ShellForceComponent;
            string name = Analysis.ShellForceRecovery.ComponentName(kind, comp);
            string units = Analysis.ShellForceRecovery.UnitLabel(kind, comp);
            string caseName = CaseName();

            int NB = GlShellForceContour.BandCount;
            // The row height is at least 18 px, or the font height plus 6.
            int rowH = Math.Max(18, (int)Math.Ceiling(font.GetHeight(g)) + 6); // height of colour bar
            // The bar's bottom edge sits 28 px above the view's bottom, with 12 px side margins.
            int stepX = 12, stepY = vh - 28;
            int yy = stepY - rowH, y2 = stepY;
            int xx = stepX, x2 = vw - stepX;
            // The legend is skipped when a band would be narrower than 24 px or the view is under
            // 80 px tall; with 10 bands, for example, the view must be at least 264 px wide.
            if (x2 - xx < NB * 24 || vh < 80) return;

            double min = 0, max = 0;
            bool haveRange = Analysis.ShellForceRecovery.HasResults
                && GlShellForceContour.TryGetDisplayRange(out min, out max);
            // min and max are reset because TryGetDisplayRange may have written them before
            // returning false.
            if (!haveRange) { min = 0; max = 0; }

            // title text above the bar, case name right-aligned
            using (SolidBrush bg = new SolidBrush(Color.FromArgb(190, 255, 255, 255)))
            {
                string title = name + "  [" + units + "]";
                SizeF s = g.MeasureString(title, font);
                // The title row sits 2 px above the bar.
                float ty = yy - s.Height - 2;
                g.FillRectangle(bg, xx - 1, ty, s.Width + 2, s.Height);
                g.DrawString(title, font, brush, xx, ty);

                if (!string.IsNullOrEmpty(caseName))
                {
                    SizeF s2 = g.MeasureString(caseName, font);
                    // The case name's right edge lines up with the bar's right edge.
                    float tx = x2 - s2.Width;
                    g.FillRectangle(bg, tx - 1, ty, s2.Width + 2, s2.Height);
                    g.DrawString(caseName, font, brush, tx, ty);
                }
            }

            // bar in the contour palette colours
            double w = (double)(x2 - xx) / NB;
            Color[] ramp = GlShellForceContour.Palette;
            for (int iBand = 0; iBand < NB; iBand++)
            {
                // Each edge is rounded from its cumulative position so that bands tile with no
                // gaps. With a 500 px bar and 7 bands, w ≈ 71.43 and band 1 spans x 71 to 143
                // relative to the bar.
                int sx = xx + (int)Math.Round(iBand * w);
                int ex = xx + (int)Math.Round((iBand + 1) * w);
                // Palette is indexed by band, so it must hold at least BandCount colours.
                using (SolidBrush b = new SolidBrush(haveRange ? ramp[iBand] : Color.Gray))
                    g.FillRectangle(b, sx, yy, Math.Max(1, ex - sx), rowH);
            }
            g.DrawRectangle(Pens.Black, xx, yy, x2 - xx, rowH);

            // band values inside each swatch (contrast by band brightness)
            for (int iBand = 0; iBand < NB; iBand++)
            {
                double v;
                // The end bands show the exact min and max, and inner bands show their centre
                // value; with min 0, max 100 and 10 bands, band 3 shows 35.
                if (!haveRange) v = 0;
                else if (iBand == 0) v = min;
                else if (iBand == NB - 1) v = max;
                else v = min + (iBand + 0.5) / NB * (max - min);
                string s = haveRange ? FormatValue(v) : "-";
                SizeF sz = g.MeasureString(s, font);
                float tx = xx + (float)((iBand + 0.5) * w) - sz.Width / 2;
                float ty = yy + (rowH - sz.Height) / 2;
                Color col = ramp[iBand];
                // This brightness is a luma weighting; a band below 110 gets white text, otherwise
                // black.
                double bright = 0.299 * col.R + 0.587 * col.G + 0.114 * col.B;
                using (SolidBrush tb = new SolidBrush(bright < 110 ? Color.White : Color.Black))
                    g.DrawString(s, font, tb, tx, ty);
            }
        }

        // Band value label - small values must NOT print as 0.000, they
        // switch to scientific notation.
        public static string FormatValue(double v)
        {
            // Output kind 2 always shows six fixed decimals, regardless of magnitude.
            if (Myglobals.ShellForceOutputKind == 2)
                return Math.Round(v, 6).ToString("0.000000");
            double a = Math.Abs(v);
            if (a == 0) return "0";
            // By magnitude, 1234.6 gives "1235", 12.34 gives "12.3", 0.12345 gives "0.123", and
            // 0.00123 or -0.00123 switch to scientific form such as "1.23E-3".
            if (a >= 100) return Math.Round(v, 0).ToString("0");
            if (a >= 10) return Math.Round(v, 1).ToString("0.0");
            if (a >= 0.1) return Math.Round(v, 3).ToString("0.###");
            return v.ToString("0.###E0");
        }

        public static string CaseName()
        {
            try
            {
                // The selected indices are zero-based while the store is looked up one-based,
                // hence the +1; flag 1 picks a load pattern, anything else a combination.
                if (Myglobals.PatternOrCompinationS == 1)
                    return Core.Model.LoadsStoreAccess.EnsureLoadCase(Myglobals.SelectedLoadPatternS + 1).Name;
                else
                    return Core.Model.LoadsStoreAccess.EnsureLoadCombination(Myglobals.SelectedLoadCompinationS + 1).Name;
            }
            catch { return string.Empty; }
        }
    }
}
