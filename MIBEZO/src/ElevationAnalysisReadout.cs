/*
 * Draws pier section-force diagrams on the active elevation and turns the mouse position into a
 * readout: either a value on a pier diagram or the shell result at a point inside a mesh element.
 * DrawPiers and TryPier use the same peak-based scale and the same TryScreen geometry, so the hit
 * test matches what is drawn. TryPier and TryShell store what they find in the static fields and
 * return a snapped screen point. DrawSnap draws from those fields, so it has to run after one of
 * them. The shell panel is drawn when TryShell left rows and the diagram mode is 20; otherwise the
 * pier marker is drawn.
 */
using System;
using System.Drawing;
using MIBEZO.Analysis;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Draws section forces on a vertical-plane (elevation) view: pier-column diagrams on
    /// elevations and the shell result readout under the mouse on shell planes.
    /// </summary>
    internal static class ElevationAnalysisReadout
    {
        /// <summary>
        /// Name and elevation of the last pier hit. TryPier overwrites them only on a hit and does
        /// not clear them on a miss.
        /// </summary>
        private static string _pierName = "";
        private static double _pierZ;
        /// <summary>
        /// Readout rows built by TryShell. They are emptied at the start of every TryShell call,
        /// and DrawSnap treats a non-empty array as the signal to draw the panel.
        /// </summary>
        private static string[] _shellLines = Array.Empty<string>();

        /// <summary>
        /// Interpolated pier value in display units, reset to 0 at the start of each TryPier call.
        /// </summary>
        public static double PierValue { get; private set; }

        /// <summary>
        /// Draws pier-column diagrams on the active vertical plane: the axis line, the value
        /// lines, the outline through the tips, the pier name and the value labels.
        /// </summary>
        public static void DrawPiers(Graphics g, Font font, Brush brush)
        {
            // Draws nothing unless the diagram mode equals 1 and pier diagrams are requested; a
            // null Graphics also returns early.
            if (g == null || Myglobals.DrawDiagram != 1 ||
                !MIBEZO.Analysis.PierSectionForces.DiagramsRequested()) return;

            var diagrams = GlAnalysisDiagram.PierDiagrams();
            if (diagrams == null || diagrams.Count == 0) return;

            int component = Myglobals.AnyDiagram;
            // shearSide negates the offset in TryScreen, so for components 2, 3 and 71 the tips
            // fall on the opposite side from the same sign of value in other components.
            bool shearSide = component == 2 || component == 3 || component == 71;
            bool orientFrame = component == 3 || component == 4;   // shears follow the pier's local e2/e3

            // Scale on the largest value among the diagrams on this elevation.
            double peak = 0.0;
            // Only diagrams passing OnThisWall count toward the peak, so piers on other elevations
            // cannot shrink the scale here.
            for (int i = 0; i < diagrams.Count; i++)
            {
                MIBEZO.Analysis.PierSectionForces.Diagram dg = diagrams[i];
                if (!OnThisWall(dg)) continue;
                for (int k = 0; k < dg.Stations.Length; k++)
                {
                    double v = Math.Abs(dg.Value(component, k));
                    if (v > peak) peak = v;
                }
            }
            // The peak value is drawn 1.6 model units long along the pier axis, e.g. peak 200
            // gives 0.008 per value unit. Component 1 gets 1.2 times that (1.92 units). A peak
            // below 1e-9 gives scale 0, so the tips sit on the axis and nothing is divided by
            // zero.
            double modelScale = peak < 1e-9 ? 0.0 : 1.6 / peak;
            if (component == 1) modelScale *= 1.2;

            // Black axis line and green connectors/outline; both pens are disposed after the loop.
            using (Pen line = new Pen(Color.Black, 2.0f))
            using (Pen vert = new Pen(Color.FromArgb(0, 180, 0), 1.0f))
                for (int i = 0; i < diagrams.Count; i++)
                {
                    MIBEZO.Analysis.PierSectionForces.Diagram dg = diagrams[i];
                    if (!TryScreen(dg, component, shearSide, orientFrame, modelScale,
                        out Point[] axis, out Point[] tip, out double[] vals, out double[] zs)) continue;

                    // n is the last station index; OnThisWall requires two or more stations, so n
                    // is at least 1.
                    int n = vals.Length - 1;
                    // The fill goes first so the lines and labels drawn afterwards sit on top of
                    // it.
                    AnalysisModel.FillForceDiagramQuads(g, axis, tip, vals);

                    g.DrawLines(line, axis);
                    // One connector per station, including the last; the outline then joins n
                    // segments between consecutive tips.
                    for (int k = 0; k <= n; k++)
                        g.DrawLine(vert, axis[k], tip[k]);
                    for (int k = 0; k < n; k++)
                        g.DrawLine(vert, tip[k], tip[k + 1]);

                    string name = string.IsNullOrEmpty(dg.Name) ? "" : dg.Name;
                    if (name.Length > 0)
                        g.DrawString(name, font, brush, axis[0].X + 4, axis[0].Y - 14);
                    AnalysisModel.DrawForceDiagramValueLabels(g, font, brush, tip, vals, n);
                }
        }

        /// <summary>Which pier diagram, if any, the mouse is on. The readout reports the diagram's
        /// value at that elevation.</summary>
        public static bool TryPier(int mouseX, int mouseY, double cap, out int sx, out int sy)
        {
            // Out values default to the mouse position so callers get a usable point even when
            // nothing is hit.
            sx = mouseX;
            sy = mouseY;
            PierValue = 0;

            if (Myglobals.DrawDiagram != 1 ||
                !MIBEZO.Analysis.PierSectionForces.DiagramsRequested()) return false;

            var diagrams = GlAnalysisDiagram.PierDiagrams();
            if (diagrams == null || diagrams.Count == 0) return false;

            int component = Myglobals.AnyDiagram;
            bool shearSide = component == 2 || component == 3 || component == 71;
            bool orientFrame = component == 3 || component == 4;

            // This scale must stay identical to the one in DrawPiers, or the hit geometry would
            // drift from the drawn diagram.
            double peak = 0.0;
            for (int i = 0; i < diagrams.Count; i++)
            {
                if (!OnThisWall(diagrams[i])) continue;
                for (int k = 0; k < diagrams[i].Stations.Length; k++)
                {
                    double v = Math.Abs(diagrams[i].Value(component, k));
                    if (v > peak) peak = v;
                }
            }
            double modelScale = peak < 1e-9 ? 0.0 : 1.6 / peak;
            if (component == 1) modelScale *= 1.2;

            // best starts at cap squared, so only candidates within cap pixels are accepted, and
            // each later one must be strictly nearer.
            double reach2 = cap * cap;
            double best = reach2;
            bool found = false;

            for (int i = 0; i < diagrams.Count; i++)
            {
                if (!TryScreen(diagrams[i], component, shearSide, orientFrame, modelScale,
                    out Point[] axis, out Point[] tip, out double[] vals, out double[] zs)) continue;

                // Each segment between consecutive stations is tested for the whole diagram set;
                // the nearest across all piers wins.
                for (int k = 0; k < vals.Length - 1; k++)
                {
                    double ex = axis[k + 1].X - axis[k].X;
                    double ey = axis[k + 1].Y - axis[k].Y;
                    double len2 = ex * ex + ey * ey;
                    // Segments under 2 pixels long (len2 below 4) are skipped, which also keeps
                    // the division by len2 away from tiny values.
                    if (len2 < 4.0) continue;

                    // r is the projection of the mouse onto the axis segment. For example, an axis
                    // from (100,200) to (100,100) with the mouse at (110,150) gives ex 0, ey −100,
                    // len2 10000 and r 0.5. A mouse above or below the segment gives r outside
                    // [0,1] and is ignored.
                    double r = ((mouseX - axis[k].X) * ex + (mouseY - axis[k].Y) * ey) / len2;
                    if (r < 0 || r > 1) continue;

                    // Track the nearer of the axis line and the value line at that station so
                    // the annotation is chosen wherever the diagram is observed.
                    double fx = axis[k].X + r * ex, fy = axis[k].Y + r * ey;
                    // Squared distance from the mouse to the axis foot point; 100 means 10 pixels.
                    double d2Line = (mouseX - fx) * (mouseX - fx) + (mouseY - fy) * (mouseY - fy);

                    // p0 is the same foot point on the axis and p1 is the tip interpolated at r,
                    // so d2Poly measures the distance to the connector from axis to value at that
                    // height.
                    double p0x = axis[k].X + r * (axis[k + 1].X - axis[k].X);
                    double p0y = axis[k].Y + r * (axis[k + 1].Y - axis[k].Y);
                    double p1x = tip[k].X + r * (tip[k + 1].X - tip[k].X);
                    double p1y = tip[k].Y + r * (tip[k + 1].Y - tip[k].Y);
                    double d2Poly = DistancePointToSegment2(mouseX, mouseY, p0x, p0y, p1x, p1y);

                    double d2 = Math.Min(d2Line, d2Poly);
                    if (d2 > reach2 || d2 >= best) continue;

                    best = d2;
                    found = true;
                    // The snap point is the foot on the axis, not the mouse position, so the
                    // marker sits on the pier line.
                    sx = (int)Math.Round(fx);
                    sy = (int)Math.Round(fy);
                    _pierName = diagrams[i].Name ?? "";
                    // Elevation is interpolated linearly; stations at Z 0 and 3 with r 0.5 give
                    // 1.5. The value below is interpolated the same way before conversion.
                    _pierZ = zs[k] + r * (zs[k + 1] - zs[k]);
                    // Convert from solver units to display units.
                    PierValue = DisplayUnits.ConvertSolver(
                        vals[k] + r * (vals[k + 1] - vals[k]),
                        DisplayUnits.DiagramComponentIsMoment(Myglobals.AnyDiagram));
                }
            }

            // True if any segment qualified; the out point and stored fields then describe the
            // nearest one.
            return found;
        }

        /// <summary>The shell result under the mouse. The elevation panel follows the
        /// cursor and lists the element and its shell result.</summary>
        public static bool TryShell(int mouseX, int mouseY, out int sx, out int sy)
        {
            sx = mouseX;
            sy = mouseY;
            // Clearing first means a miss or an early exit leaves DrawSnap without a stale panel.
            _shellLines = Array.Empty<string>();

            // Requires diagram mode 20, recovered shell results and a non-empty mesh.
            if (Myglobals.DrawDiagram != 20 || !ShellForceRecovery.HasResults || ShellMesh.Number <= 0) return false;

            // qx/qy are refilled for every element, so bx/by keep a copy of the corners of the
            // element that contains the mouse.
            float[] qx = new float[4], qy = new float[4];
            float[] bx = new float[4], by = new float[4];   // the element's own corners
            int elem = 0;

            // Mesh elements are numbered from 1. Each containing quad overwrites elem, so when
            // quads overlap on screen the highest-numbered one wins.
            for (int i = 1; i <= ShellMesh.Number; i++)
            {
                // Elements without force results are skipped, including indices beyond the flag
                // array.
                if (Globals.ShellForceHasElem == null || i >= Globals.ShellForceHasElem.Length ||
                    !Globals.ShellForceHasElem[i]) continue;

                // The element's owning shell must be positive, of shell type 2 and currently
                // shown.
                int walkey = ShellMesh.InShell[i];

                // Object visibility plus the optional active-plane restriction.
                if (walkey <= 0 || StructuralModelAnalysisBridge.GetShellType(walkey) != 2) continue;
                if (!AmsDraw.IsShellEffectivelyShown(walkey)) continue;

                // Only joints 1 to 4 are used, so elements with fewer than four points are
                // skipped.
                if (ShellMesh.PointNumbers[i] < 4) continue;

                bool allRespond = true;

                for (int j = 1; j <= 4 && allRespond; j++)
                {
                    int node = ShellMesh.JointNo[i, j];
                    if (node <= 0) { allRespond = false; break; }

                    // Each corner must lie on the current elevation plane; the loop stops at the
                    // first joint that is missing or off the plane.
                    GlShellForceContour.GetMeshJointWorld(node, out double x, out double y, out double z);

                    // A quad on another plane is skipped.
                    if (!Project(x, y, z, out qx[j - 1], out qy[j - 1])) allRespond = false;
                }

                if (!allRespond) continue;

                // Quads smaller than 8 square pixels on screen are skipped, which keeps edge-on or
                // tiny elements out of the inverse mapping.
                if (Math.Abs(QuadArea(qx, qy)) < 8.0) continue;
                if (!PointInQuad(mouseX, mouseY, qx, qy)) continue;

                elem = i;
                Array.Copy(qx, bx, 4);
                Array.Copy(qy, by, 4);
            }

            if (elem == 0) return false;

            // Natural coordinates of the mouse inside the chosen quad, found from its screen-space
            // corners; both end up in [−1,1].
            if (!InverseBilinear(mouseX, mouseY, bx, by, out double xi, out double eta))
                return false;

            // Eight base values at that point. If interpolation fails, false is returned and the
            // rows stay empty.
            double[] solver = new double[8];
            if (!ShellForceRecovery.TryInterpolateBase(elem, xi, eta,
                Myglobals.ShellForceAverage, solver))
                return false;

            double[] strain = new double[8];
            // Strain is optional: null when it cannot be interpolated, and Header and Lines accept
            // that null.
            double[] shellStrain = ShellForceRecovery.TryInterpolateStrain(elem, xi, eta,
                Myglobals.ShellForceAverage, strain) ? strain : null;

            int wall = ShellMesh.InShell[elem];
            // Row order: the selected component first, then the element id with its wall number
            // when positive, then the full component list.
            var rows = new System.Collections.Generic.List<string>
            {
                Header(solver, elem, shellStrain),
                "Shell Elem: " + elem.ToString() + (wall > 0 ? "  (Wall " + wall.ToString() + ")" : "")
            };
            rows.AddRange(Lines(solver, elem, shellStrain));
            _shellLines = rows.ToArray();

            return true;
        }

        /// <summary>Draws what TryPier/TryShell picked up, at the same screen point they stored.</summary>
        public static void DrawSnap(Graphics g, Font font, Brush brush, int x, int y)
        {
            if (g == null) return;

            // The mode check is repeated here, so leftover rows are not shown once the view has
            // left mode 20.
            if (_shellLines != null && _shellLines.Length > 0 && Myglobals.DrawDiagram == 20)
            {
                DrawPanel(g, font, brush, x, y, _shellLines);
                return;
            }

            // Pier marker: a red circle of radius 8 centred on the snap point, with the name and Z
            // above-right and the value below.
            using (Pen p = new Pen(Color.Red, 3))
                g.DrawEllipse(p, x - 8, y - 8, 16, 16);

            string name = string.IsNullOrEmpty(_pierName) ? "Pier" : _pierName;
            g.DrawString(name + "   Z= " + DisplayUnits.PlanZ(Math.Round(_pierZ, Myglobals.RoundingL)),
                font, brush, x + 12, y - 28);
            // Rounded to RoundingP decimals; the Z above uses RoundingL.
            g.DrawString(Math.Round(PierValue, Myglobals.RoundingP).ToString(),
                font, brush, x + 12, y - 12);
        }

        private static void DrawPanel(Graphics g, Font font, Brush brush, int x, int y, string[] rows)
        {
            int pad = 15;
            // 15 pixels per row plus 10 of padding, so 11 rows need 175. The width is the widest
            // measured row plus 10.
            int height = rows.Length * pad + 10;
            int width = 0;

            for (int i = 0; i < rows.Length; i++)
                width = Math.Max(width, (int)Math.Ceiling(g.MeasureString(rows[i], font).Width));

            width += 10;

            int left = x + 14;
            // The panel goes above and right of the point; if its top would be above 0, it moves
            // below the point.
            int top = y - 10 - height;
            if (top < 0) top = y + 14;

            // Translucent fill with alpha 235, then a gray border.
            using (SolidBrush back = new SolidBrush(Color.FromArgb(235, 255, 250, 205)))
                g.FillRectangle(back, left - 5, top, width, height);

            g.DrawRectangle(Pens.Gray, left - 5, top, width, height);

            // A small dot marks the snap point itself.
            using (SolidBrush p = new SolidBrush(Color.Black))
                g.FillEllipse(p, x - 3, y - 3, 6, 6);

            int yy = top + 5;
            for (int i = 0; i < rows.Length; i++)
            {
                g.DrawString(rows[i], font, brush, left, yy);
                yy += pad;
            }
        }

        // ------------------------------- screen geometry -------------------------------

        private static bool OnThisWall(MIBEZO.Analysis.PierSectionForces.Diagram dg)
        {
            // Needs two or more stations.
            if (dg == null || dg.Stations == null || dg.Stations.Length < 2) return false;

            // The pier centre (Cx, Cy) at the mid-height of its first and last stations must lie
            // within ElevationTollerance of the plane.
            double zc = 0.5 * (dg.Stations[0].Z + dg.Stations[dg.Stations.Length - 1].Z);

            // Plane coefficients are ensured before the distance is queried; Project follows the
            // same order.
            DROWcls.EnsureElevationPlaneCoefficients();
            return Math.Abs(DROWcls.ElevationPlaneDistance(dg.Cx, dg.Cy, zc))
                <= Myglobals.ElevationTollerance;
        }

        /// <summary>
        /// The axis polyline of stations, the tips (one per station, offset by the value),
        /// the values, and the stations' elevations.
        /// </summary>
        private static bool TryScreen(MIBEZO.Analysis.PierSectionForces.Diagram dg, int component, bool shearSide,
            bool useNormal, double modelScale,
            out Point[] axis, out Point[] tip, out double[] vals, out double[] z)
        {
            // All outputs are null when the diagram is not on this wall.
            axis = tip = null;
            vals = z = null;

            if (!OnThisWall(dg)) return false;

            // Screen direction of the pier's local axis, along which the values are drawn.
            double ax = useNormal ? dg.E3x : dg.E2x;
            double ay = useNormal ? dg.E3y : dg.E2y;

            // The drawing direction is the screen vector from the pier centre to the point one
            // model unit along the chosen axis, both at the base elevation.
            if (!ScreenOf(dg.Cx, dg.Cy, dg.Stations[0].Z, out float ox, out float oy)) return false;

            ScreenOf(dg.Cx + ax, dg.Cy + ay, dg.Stations[0].Z, out float px, out float py);
            double dirX = px - ox, dirY = py - oy;

            // A vector under 0.5 pixel (squared under 0.25) means the axis projects to almost
            // nothing on this view.
            if (dirX * dirX + dirY * dirY < 0.25)
            {
                // The axis runs into this elevation's depth; draw along screen X instead.
                dirX = Myglobals.Zoomelev;
                dirY = 0.0;
            }

            int count = dg.Stations.Length;
            axis = new Point[count];
            tip = new Point[count];
            vals = new double[count];
            z = new double[count];

            for (int k = 0; k < count; k++)
            {
                double elevation = dg.Stations[k].Z;
                if (!ScreenOf(dg.Cx, dg.Cy, elevation, out float sx, out float sy)) return false;

                double v = dg.Value(component, k);
                // Tip = axis − push·scale·dir. With v 50, scale 0.008 and dir (40,0), the tip
                // lands 16 pixels left of the axis, or right when shearSide flips the sign.
                double push = shearSide ? -v : v;

                vals[k] = v;
                z[k] = elevation;
                axis[k] = new Point((int)Math.Round(sx), (int)Math.Round(sy));
                tip[k] = new Point((int)Math.Round(sx - push * modelScale * dirX),
                                   (int)Math.Round(sy - push * modelScale * dirY));
            }

            return true;
        }

        /// <summary>Screen position of a model point on the elevation view.</summary>
        private static bool ScreenOf(double x, double y, double z, out float sx, out float sy)
        {
            // The projection is read back from AmsDraw.Xdouble/Ydouble right after the call; this
            // method always returns true.
            AmsDraw.getElevationPoint(x, y, z);
            sx = (float)AmsDraw.Xdouble;
            sy = (float)AmsDraw.Ydouble;
            return true;
        }

        /// <summary>A world point on the current elevation, with its screen position. Points off the
        /// plane are rejected.</summary>
        private static bool Project(double x, double y, double z, out float sx, out float sy)
        {
            // Points farther from the plane than ElevationTollerance are rejected, the same
            // tolerance OnThisWall uses.
            sx = sy = 0f;
            DROWcls.EnsureElevationPlaneCoefficients();
            if (Math.Abs(DROWcls.ElevationPlaneDistance(x, y, z)) > Myglobals.ElevationTollerance)
                return false;
            return ScreenOf(x, y, z, out sx, out sy);
        }

        // ------------------------------- readout text -------------------------------

        private static string Header(double[] solver, int elem, double[] strain = null)
        {
            // Kind 0 has 14 components, others 9; an out-of-range component falls back to 0. Face
            // sign and section properties feed the display conversion.
            int category = Myglobals.ShellForceOutputKind;
            int count = category == 0 ? 14 : 9;

            int component = Myglobals.ShellForceComponent;
            if (component < 0 || component >= count) component = 0;

            int side = GlShellForceContour.FaceSign(elem);
            ShellForceRecovery.TryElementSection(elem, out double thick, out double e1,
                out double nu);
            double value = ShellForceKernel.ToDisplay(solver, category, component, nu,
                thick, e1, side, strain);

            return ShellForceRecovery.ComponentName(category, component) + "= " +
                ShellForceKernel.FormatDisplay(value, category, Myglobals.RoundingP) + " " +
                ShellForceRecovery.UnitLabel(category, component);
        }

        /// <summary>
        /// Kind 0 lists the eight stored resultants straight from the solver array. Other kinds
        /// convert each row through ToDisplay, with names from StressNames for kind 1 and
        /// StrainNames otherwise.
        /// </summary>
        private static string[] Lines(double[] solver, int elem, double[] strain = null)
        {
            int category = Myglobals.ShellForceOutputKind;
            int decimals = ShellForceKernel.DisplayDecimals(category, Myglobals.RoundingP);

            if (category == 0)
            {
                string[] names = { "F11", "F22", "F12", "M11", "M22", "M12", "V13", "V23" };
                string[] rows = new string[8];
                for (int i = 0; i < 8; i++)
                    rows[i] = names[i] + "= " +
                        ShellForceKernel.FormatStoredResultant(i, solver[i], decimals);
                return rows;
            }

            int side = GlShellForceContour.FaceSign(elem);
            ShellForceRecovery.TryElementSection(elem, out double thick, out double e1,
                out double nu);
            string[] names8 = category == 1
                ? ShellForceKernel.StressNames : ShellForceKernel.StrainNames;
            // Every row uses the unit label of component 0 for its kind.
            string[] lines = new string[names8.Length];
            for (int i = 0; i < names8.Length; i++)
            {
                double value = ShellForceKernel.ToDisplay(solver, category, i, nu, thick,
                    e1, side, strain);
                lines[i] = names8[i] + "= " +
                    ShellForceKernel.FormatDisplay(value, category, Myglobals.RoundingP) + " " +
                    ShellForceKernel.UnitLabel(category, 0);
            }
            return lines;
        }

        /// <summary>
        /// Signed shoelace area; (i + 1) &amp; 3 wraps corner 3 back to 0. The unit square
        /// (0,0),(1,0),(1,1),(0,1) sums to 2, so the area is 1. The caller takes the absolute
        /// value, so winding does not matter.
        /// </summary>
        private static double QuadArea(float[] qx, float[] qy)
        {
            double area = 0;
            for (int i = 0; i < 4; i++)
            {
                int j = (i + 1) & 3;
                area += qx[i] * qy[j] - qx[j] * qy[i];
            }
            return 0.5 * area;
        }

        /// <summary>
        /// Inside when the edge cross products share one sign, so either winding works for convex
        /// quads. Values within 1e-9 count as on the edge and add to neither count.
        /// </summary>
        private static bool PointInQuad(double px, double py, float[] qx, float[] qy)
        {
            int pos = 0, neg = 0;
            for (int i = 0; i < 4; i++)
            {
                int j = (i + 1) & 3;
                double cross = (qx[j] - qx[i]) * (py - qy[i]) - (qy[j] - qy[i]) * (px - qx[i]);
                if (cross > 1e-9) pos++;
                else if (cross < -1e-9) neg++;
            }
            return pos == 0 || neg == 0;
        }

        /// <summary>
        /// Newton iteration for the bilinear map, starting at the centre (0,0), with corners 0 to 3
        /// at (−1,−1), (1,−1), (1,1), (−1,1). It runs at most 12 steps and stops when both
        /// residuals fall under 1e-3 pixel. For the rectangle (0,0),(10,0),(10,20),(0,20) and the
        /// point (5,5), the first step gives ry 5, dyE 10, dxX 5 and det 50, so eta becomes −0.5
        /// and xi stays 0, which is exact.
        /// </summary>
        private static bool InverseBilinear(double px, double py, float[] qx, float[] qy,
            out double xi, out double eta)
        {
            xi = eta = 0.0;

            for (int iter = 0; iter < 12; iter++)
            {
                double n0 = 0.25 * (1 - xi) * (1 - eta);
                double n1 = 0.25 * (1 + xi) * (1 - eta);
                double n2 = 0.25 * (1 + xi) * (1 + eta);
                double n3 = 0.25 * (1 - xi) * (1 + eta);

                double rx = n0 * qx[0] + n1 * qx[1] + n2 * qx[2] + n3 * qx[3] - px;
                double ry = n0 * qy[0] + n1 * qy[1] + n2 * qy[2] + n3 * qy[3] - py;

                if (Math.Abs(rx) < 1e-3 && Math.Abs(ry) < 1e-3) break;

                double dxX = 0.25 * (-(1 - eta) * qx[0] + (1 - eta) * qx[1]
                    + (1 + eta) * qx[2] - (1 + eta) * qx[3]);
                double dxE = 0.25 * (-(1 - xi) * qx[0] - (1 + xi) * qx[1]
                    + (1 + xi) * qx[2] + (1 - xi) * qx[3]);
                double dyX = 0.25 * (-(1 - eta) * qy[0] + (1 - eta) * qy[1]
                    + (1 + eta) * qy[2] - (1 + eta) * qy[3]);
                double dyE = 0.25 * (-(1 - xi) * qy[0] - (1 + xi) * qy[1]
                    + (1 + xi) * qy[2] + (1 - xi) * qy[3]);

                double det = dxX * dyE - dxE * dyX;
                // A near-zero Jacobian determinant cannot be inverted, so the point is rejected.
                if (Math.Abs(det) < 1e-12) return false;

                xi -= (dyE * rx - dxE * ry) / det;
                eta -= (-dyX * rx + dxX * ry) / det;
            }

            if (double.IsNaN(xi) || double.IsNaN(eta)) return false;

            // The result is clamped to the element's natural range before interpolation.
            xi = Math.Max(-1.0, Math.Min(1.0, xi));
            eta = Math.Max(-1.0, Math.Min(1.0, eta));
            return true;
        }

        /// <summary>
        /// Returns the squared distance, with the projection clamped to the segment ends. A segment
        /// shorter than about 1e-4 is treated as the point (x1, y1).
        /// </summary>
        private static double DistancePointToSegment2(double px, double py,
            double x1, double y1, double x2, double y2)
        {
            double vx = x2 - x1;
            double vy = y2 - y1;
            double len2 = vx * vx + vy * vy;

            if (len2 < 1e-8)
                return (px - x1) * (px - x1) + (py - y1) * (py - y1);

            double r = ((px - x1) * vx + (py - y1) * vy) / len2;
            if (r < 0) r = 0;
            else if (r > 1) r = 1;

            double dx = px - (x1 + r * vx);
            double dy = py - (y1 + r * vy);
            return dx * dx + dy * dy;
        }
    }
}
