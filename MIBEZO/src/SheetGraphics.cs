/*
 * Draws, hit-tests, selects, snaps and grip-edits the graphics in a sheet's Graphics list, each a
 * SheetGraphic whose Kind decides how its X/Y arrays, Radius, Text and TextHeight are read.
 * Drawing goes item by item through DrawOne to the ISheetCanvas line, circle and text calls, while
 * dimensions and tables get their geometry from SheetDimGeom and SheetTableGeom. Selection lives
 * on each graphic's Selected flag, which Hit, SelectInRect, ClearSelection and the counters read
 * or write. HitGrip only looks at graphics that are already selected, so callers select first and
 * then find and move grips through GripCount, TryGrip and ApplyGrip.
 */
using System;
using System.Collections.Generic;

namespace MIBEZO
{
    /// <summary>
    /// Graphics that sit on a sheet beside its viewports: lines, polylines, rectangles, circles,
    /// text, dimensions and tables, drawn through the sheet canvas's stroke API. All geometry is
    /// in logical paper coordinates.
    /// </summary>
    public static class SheetGraphics
    {
        /// <summary>
        /// <c>applySelection=false</c> draws exactly what has been committed — used for the
        /// preview bitmap and the PDF/DWG vectors, so a rubber-band rectangle or a select-all
        /// doesn't leak into output. The screen passes <c>true</c> to highlight selected ones.
        /// </summary>
        public static void Draw(ISheetCanvas c, DrawingSheet sheet, int selectedIndex)
        {
            // This overload always turns highlighting on, so it is the screen form; preview and
            // export paths must call the four-argument overload with false.
            Draw(c, sheet, selectedIndex, true);
        }

        public static void Draw(ISheetCanvas c, DrawingSheet sheet, int selectedIndex, bool applySelection)
        {
            // A null canvas, sheet or graphics list draws nothing and raises no error.
            if (c == null || sheet == null || sheet.Graphics == null) return;
            for (int i = 0; i < sheet.Graphics.Count; i++)
            {
                SheetGraphic g = sheet.Graphics[i];
                // An item is highlighted when its own Selected flag is set or when it sits at
                // selectedIndex. Passing -1 leaves only the flags in play. Null items are passed
                // on, and DrawOne returns at once for them.
                bool sel = applySelection && g != null && (g.Selected || i == selectedIndex);
                DrawOne(c, g, sel);
            }
        }

        /// <summary>Draw one item.</summary>
        public static void DrawOne(ISheetCanvas c, SheetGraphic g, bool selected)
        {
            if (c == null || g == null) return;
            int ink = selected ? 5 : 7; // blue 5 / white 7 — the viewport convention
            // A selected item is shown twice over, once by the colour change and once by dashed
            // strokes; an unselected item is drawn solid.
            bool dashed = selected;
            switch (g.Kind)
            {
                case SheetGraphicKind.Line:
                    // Only the first two points are used. Arrays shorter than two in either
                    // coordinate draw nothing.
                    if (g.X != null && g.Y != null && g.X.Length >= 2 && g.Y.Length >= 2)
                        c.Line(g.X[0], g.Y[0], g.X[1], g.Y[1], ink, "GRAPHICS", dashed);
                    break;
                case SheetGraphicKind.Polyline:
                    StrokeOpen(c, g.X, g.Y, ink, dashed);
                    break;
                case SheetGraphicKind.Rectangle:
                    StrokeRect(c, g, ink, dashed);
                    break;
                case SheetGraphicKind.Circle:
                    // A circle with no centre, or with radius 0.05 or less, draws nothing. A
                    // selected circle goes through StrokeCircleDashed because the canvas Circle
                    // call takes no dash flag.
                    if (g.X != null && g.Y != null && g.X.Length >= 1 && g.Radius > 0.05)
                    {
                        if (dashed) StrokeCircleDashed(c, g.X[0], g.Y[0], g.Radius, ink);
                        else c.Circle(g.X[0], g.Y[0], g.Radius, ink, "GRAPHICS");
                    }
                    break;
                case SheetGraphicKind.Text:
                    if (g.X != null && g.Y != null && g.X.Length >= 1 && !string.IsNullOrEmpty(g.Text))
                    {
                        // Any height of 0.4 or less, including zero or negative, falls back to
                        // 3.5. TextBox uses the same rule, so the selection box matches the drawn
                        // height.
                        double h = g.TextHeight > 0.4 ? g.TextHeight : 3.5;
                        int tink = selected ? 5 : 7;
                        c.Text(g.Text ?? "", g.X[0], g.Y[0], h, tink, "GRAPHICS", false);
                        // Text has no strokes to dash, so selection is shown by a dashed box drawn
                        // from the same approximate extent used for hit testing.
                        if (selected)
                        {
                            double tx0, ty0, tx1, ty1;
                            TextBox(g, out tx0, out ty0, out tx1, out ty1);
                            StrokeBox(c, tx0, ty0, tx1, ty1, 5, true);
                        }
                    }
                    break;
                case SheetGraphicKind.Dimension:
                    DrawDimension(c, g, ink, dashed);
                    break;
                case SheetGraphicKind.Table:
                    // Tables receive only the selected flag, not ink and dash, and style
                    // themselves inside SheetTableGeom.
                    SheetTableGeom.Draw(c, g, selected);
                    break;
            }
        }

        /// <summary>
        /// A dimension is drawn as its stroked segments, then its label (the stored text, or the
        /// computed one when none is stored) centred and rotated along the dimension line.
        /// </summary>
        private static void DrawDimension(ISheetCanvas c, SheetGraphic g, int ink, bool dash)
        {
            // FromGraphic supplies the segments, label, text position and angle. When Lines is
            // null, nothing is drawn, not even the label.
            SheetDimGeom.Result r = SheetDimGeom.FromGraphic(g);
            if (r.Lines == null) return;
            for (int i = 0; i < r.Lines.Length; i++)
            {
                SheetDimGeom.Seg s = r.Lines[i];
                c.Line(s.X1, s.Y1, s.X2, s.Y2, ink, "GRAPHICS", dash);
            }
            // Dimension labels fall back to 2.5 rather than the 3.5 used for plain text. ApplyGrip
            // uses the same 2.5 fallback when it rebuilds from the knob.
            double h = g.TextHeight > 0.4 ? g.TextHeight : 2.5;
            // Non-empty stored Text overrides the measured label. Because ApplyGrip rewrites Text
            // on every anchor or knob drag, the stored text normally already carries the current
            // measurement.
            string lab = !string.IsNullOrEmpty(g.Text) ? g.Text : r.Label;
            c.TextMidRotated(lab ?? "", r.TextX, r.TextY, h, r.TextAngleDeg, ink, "GRAPHICS");
        }

        private static void StrokeCircleDashed(ISheetCanvas c, double cx, double cy, double radius, int ink)
        {
            // 48 chords of 7.5 degrees each; stroking every other one gives 24 solid dashes with
            // equal gaps. Each chord is drawn solid because the gaps themselves make the dash
            // pattern.
            const int seg = 48;
            for (int i = 0; i < seg; i += 2) // every other chord = dashed selection halo
            {
                // For i = 0 the chord runs from 0 to 2π/48 radians, i.e. 0° to 7.5°; the next
                // drawn chord starts at 15°.
                double a0 = i / (double)seg * Math.PI * 2.0;
                double a1 = (i + 1) / (double)seg * Math.PI * 2.0;
                c.Line(cx + radius * Math.Cos(a0), cy + radius * Math.Sin(a0),
                       cx + radius * Math.Cos(a1), cy + radius * Math.Sin(a1),
                       ink, "GRAPHICS", false);
            }
        }

        /// <summary>
        /// Hit test a logical point. The nearest graphic within the tolerance wins, the topmost
        /// on a tie; a text or table item also takes over a stroke hit when it lies no more than
        /// 1.2 farther away.
        /// </summary>
        public static int Hit(DrawingSheet sheet, double x, double y, double tol)
        {
            if (sheet == null || sheet.Graphics == null) return -1;
            // A tolerance below 0.4 is raised to 0.4, so a click needs at least that much slack to
            // hit anything.
            if (tol < 0.4) tol = 0.4;
            int best = -1;
            // Seeding bestD with tol means an item can only win if it is within the tolerance.
            double bestD = tol;
            bool bestText = false;
            // The loop runs from the end of the list, which Draw paints last and therefore on top.
            // Because a later candidate must be strictly closer to replace the best, the higher
            // index keeps an exact tie.
            for (int i = sheet.Graphics.Count - 1; i >= 0; i--)
            {
                SheetGraphic g = sheet.Graphics[i];
                double d = Distance(g, x, y);
                if (d > tol) continue;
                // Strokes hit the click itself; text uses its readable box (distance 0 inside it).
                bool textItem = g != null && (g.Kind == SheetGraphicKind.Text ||
                    g.Kind == SheetGraphicKind.Table);
                // A candidate that is not closer by more than 1e-9 is skipped, unless it is text
                // or a table, the current best is a stroke, and it lies within 1.2 of that
                // stroke's distance. Example: a line at 0.2 and a text item at 1.0 gives 1.0 ≤
                // 1.4, so the text wins and bestD becomes 1.0. A lower stroke at 0.5 after that
                // would win again, being strictly closer.
                if (best >= 0 && d >= bestD - 1e-9)
                {
                    if (!(textItem && !bestText && d <= bestD + 1.2)) continue;
                }
                best = i;
                bestD = d;
                bestText = textItem;
            }
            return best;
        }

        public static void ClearSelection(DrawingSheet sheet)
        {
            if (sheet == null || sheet.Graphics == null) return;
            for (int i = 0; i < sheet.Graphics.Count; i++)
            {
                SheetGraphic g = sheet.Graphics[i];
                if (g == null) continue;
                g.Selected = false;
                // Deselecting a table also clears its selected cell, setting row and column to -1.
                if (g.Kind == SheetGraphicKind.Table) { g.TableSelRow = -1; g.TableSelCol = -1; }
            }
        }

        /// <summary>
        /// Counts only the Selected flags. The selectedIndex that Draw accepts plays no part here.
        /// </summary>
        public static int SelectedCount(DrawingSheet sheet)
        {
            if (sheet == null || sheet.Graphics == null) return 0;
            int n = 0;
            for (int i = 0; i < sheet.Graphics.Count; i++)
                if (sheet.Graphics[i] != null && sheet.Graphics[i].Selected) n++;
            return n;
        }

        /// <summary>Last selected index in list order.</summary>
        public static int LastSelectedIndex(DrawingSheet sheet)
        {
            // The highest selected index is returned, which is the topmost in drawing order; -1
            // means none is selected.
            if (sheet == null || sheet.Graphics == null) return -1;
            for (int i = sheet.Graphics.Count - 1; i >= 0; i--)
                if (sheet.Graphics[i] != null && sheet.Graphics[i].Selected) return i;
            return -1;
        }

        /// <summary>
        /// Rubber-band select paper graphics inside (or touching) a logical rectangle.
        /// - crossing=false : item must be fully inside the rectangle.
        /// - crossing=true  : any part of the item touches the rectangle.
        /// - additive=true  : only adds to the selection;
        ///   otherwise each item's selection is set to whether it was hit.
        /// </summary>
        public static void SelectInRect(DrawingSheet sheet,
            double minX, double maxX, double minY, double maxY, bool crossing, bool additive)
        {
            if (sheet == null || sheet.Graphics == null) return;
            // Swapping the bounds lets callers pass the two drag corners in any order.
            if (minX > maxX) { double t = minX; minX = maxX; maxX = t; }
            if (minY > maxY) { double t = minY; minY = maxY; maxY = t; }
            for (int i = 0; i < sheet.Graphics.Count; i++)
            {
                SheetGraphic g = sheet.Graphics[i];
                if (g == null) continue;
                bool hit = crossing
                    ? CrossesRect(g, minX, maxX, minY, maxY)
                    : FullyInsideRect(g, minX, maxX, minY, maxY);
                // In additive mode a miss leaves the item's existing flag alone, so the selection
                // can only grow.
                if (additive)
                {
                    if (hit) g.Selected = true;
                }
                else
                {
                    // Non-additive mode overwrites every item's flag, previously selected ones
                    // included, so the rectangle replaces the whole selection.
                    g.Selected = hit;
                }
                // Any table left unselected, whether by this rectangle or before it, has its cell
                // selection cleared, matching ClearSelection.
                if (!g.Selected && g.Kind == SheetGraphicKind.Table) { g.TableSelRow = -1; g.TableSelCol = -1; }
            }
        }

        /// <summary>
        /// Convert 3 points into a dense polyline along the circular arc through them: the arc
        /// starts at the first point, passes the second and ends at the third, chorded in even
        /// angular steps with the endpoints pinned exactly. Collinear input falls back to the
        /// 3-point line.
        /// </summary>
        public static bool TryArcPolyline(double x1, double y1, double x2, double y2,
            double x3, double y3, out double[] xs, out double[] ys)
        {
            xs = ys = null;
            // d is the shared denominator of the circumcentre formulas and is zero exactly when
            // the three points are collinear, coincident points included.
            double d = 2 * (x1 * (y2 - y3) + x2 * (y3 - y1) + x3 * (y1 - y2));
            // Near-collinear input returns the three points unchanged and still reports true, so
            // callers always get arrays back.
            if (Math.Abs(d) < 1e-14)
            {
                // collinear — the sketched shape is a straight line
                xs = new double[] { x1, x2, x3 };
                ys = new double[] { y1, y2, y3 };
                return true;
            }
            // Circumcentre of the three points. Example (1,0), (0,1), (-1,0): d = 2·(1·1 + 0 +
            // (-1)·(-1)) = 4, cx = (1 + 0 - 1)/4 = 0, cy = (-1 + 2 - 1)/4 = 0, giving a centre at
            // the origin.
            double cx = ((x1 * x1 + y1 * y1) * (y2 - y3) + (x2 * x2 + y2 * y2) * (y3 - y1) + (x3 * x3 + y3 * y3) * (y1 - y2)) / d;
            double cy = ((x1 * x1 + y1 * y1) * (x3 - x2) + (x2 * x2 + y2 * y2) * (x1 - x3) + (x3 * x3 + y3 * y3) * (x2 - x1)) / d;
            double a1 = Math.Atan2(y1 - cy, x1 - cx);
            double a2 = Math.Atan2(y2 - cy, x2 - cx);
            double a3 = Math.Atan2(y3 - cy, x3 - cx);
            // sweep from a1 to a3 in the direction that passes a2 — the middle sketch point
            double sweepCcw = Sweep(a1, a3, true);
            bool ccw = OnSweep(a1, a1 + sweepCcw, a2, true);
            double sweep = ccw ? sweepCcw : Sweep(a1, a3, false);
            // Sweep never returns zero; equal first and third angles give a full 2π turn. This
            // guard only keeps a tiny result non-zero in the chosen direction.
            if (Math.Abs(sweep) < 1e-9) sweep = ccw ? 1e-9 : -1e-9;
            // steps of 7.5 degrees (12 chords per quarter circle), between 8 and 64 chords in all
            const double maxStep = Math.PI / 24.0;
            // Example: a sweep of π gives π/(π/24) = 24 chords. Short arcs still get 8 chords, and
            // any sweep beyond 64 steps, such as a full 48-step circle combined with a longer
            // sweep, is capped at 64.
            int n = Math.Max(8, Math.Min(64, (int)Math.Ceiling(Math.Abs(sweep) / maxStep)));
            xs = new double[n + 1];
            ys = new double[n + 1];
            // The radius is taken from the first point; the other two lie on the same circle up to
            // rounding.
            double r = Math.Sqrt((x1 - cx) * (x1 - cx) + (y1 - cy) * (y1 - cy));
            for (int i = 0; i <= n; i++)
            {
                double t = i / (double)n;
                double a = a1 + sweep * t;
                xs[i] = cx + r * Math.Cos(a);
                ys[i] = cy + r * Math.Sin(a);
            }
            xs[0] = x1; ys[0] = y1;         // pin the endpoints exactly onto the sketched points
            xs[n] = x3; ys[n] = y3;
            return true;
        }

        /// <summary>
        /// Normalises the angle difference into (0, 2π] for counterclockwise or [-2π, 0) for
        /// clockwise. Equal angles therefore yield a full turn. Example: from 3π/4 to -3π/4
        /// counterclockwise gives -3π/2 + 2π = π/2.
        /// </summary>
        private static double Sweep(double from, double to, bool ccw)
        {
            double d = to - from;
            if (ccw)
            {
                while (d <= 0) d += Math.PI * 2;
                while (d > Math.PI * 2) d -= Math.PI * 2;
            }
            else
            {
                while (d >= 0) d -= Math.PI * 2;
                while (d < -Math.PI * 2) d += Math.PI * 2;
            }
            return d;
        }

        /// <summary>Does the swept arc from→to (this direction) pass through mid?</summary>
        private static bool OnSweep(double from, double to, double mid, bool ccw)
        {
            // The middle angle's offset and the sweep are brought into the same signed range
            // before comparing. The 1e-8 slack lets a middle point sitting on an endpoint still
            // count as passed.
            double sweep = to - from;
            double m = mid - from;
            if (ccw)
            {
                while (m < 0) m += Math.PI * 2;
                while (m > Math.PI * 2) m -= Math.PI * 2;
                while (sweep < 0) sweep += Math.PI * 2;
                return m <= sweep + 1e-8;
            }
            while (m > 0) m -= Math.PI * 2;
            while (m < -Math.PI * 2) m += Math.PI * 2;
            while (sweep > 0) sweep -= Math.PI * 2;
            return m >= sweep - 1e-8;
        }

        /// <summary>Logical points that snap can land on: graphic vertices, circle quadrants,
        /// line and dimension midpoints, dimension marks, table points and viewport-frame corners.</summary>
        public static void CollectSnapPoints(DrawingSheet sheet, List<double> xs, List<double> ys)
        {
            if (sheet == null || xs == null || ys == null) return;
            // Each viewport adds its four frame corners, built from PaperX/PaperY plus
            // PaperWidth/PaperHeight.
            if (sheet.Viewports != null)
            {
                for (int i = 0; i < sheet.Viewports.Count; i++)
                {
                    SheetViewport p = sheet.Viewports[i];
                    if (p == null) continue;
                    xs.Add(p.PaperX); ys.Add(p.PaperY);
                    xs.Add(p.PaperX + p.PaperWidth); ys.Add(p.PaperY);
                    xs.Add(p.PaperX); ys.Add(p.PaperY + p.PaperHeight);
                    xs.Add(p.PaperX + p.PaperWidth); ys.Add(p.PaperY + p.PaperHeight);
                }
            }
            // Viewport corners already added stay in the lists even when there are no graphics.
            if (sheet.Graphics == null) return;
            for (int i = 0; i < sheet.Graphics.Count; i++)
            {
                SheetGraphic g = sheet.Graphics[i];
                if (g == null || g.X == null || g.Y == null) continue;
                // Only paired coordinates are used, so mismatched arrays contribute the shorter
                // length. A rectangle contributes just its two stored corners here.
                int nv = Math.Min(g.X.Length, g.Y.Length);
                for (int k = 0; k < nv; k++) { xs.Add(g.X[k]); ys.Add(g.Y[k]); }
                // The centre was already added as vertex 0; these add the four quadrant points on
                // the rim.
                if (g.Kind == SheetGraphicKind.Circle && nv >= 1 && g.Radius > 0.05)
                {
                    xs.Add(g.X[0] + g.Radius); ys.Add(g.Y[0]);
                    xs.Add(g.X[0] - g.Radius); ys.Add(g.Y[0]);
                    xs.Add(g.X[0]); ys.Add(g.Y[0] + g.Radius);
                    xs.Add(g.X[0]); ys.Add(g.Y[0] - g.Radius);
                }
                if (g.Kind == SheetGraphicKind.Line && nv >= 2)
                {
                    xs.Add((g.X[0] + g.X[1]) * 0.5); ys.Add((g.Y[0] + g.Y[1]) * 0.5);
                }
                // The lists are not de-duplicated, so segment ends that coincide with the anchors
                // are added again.
                if (g.Kind == SheetGraphicKind.Dimension && nv >= 2)
                {
                    xs.Add((g.X[0] + g.X[1]) * 0.5); ys.Add((g.Y[0] + g.Y[1]) * 0.5); // midpoint between the anchors
                    SheetDimGeom.Result dg = SheetDimGeom.FromGraphic(g);
                    if (dg.Lines != null)
                        for (int s = 0; s < dg.Lines.Length; s++)   // the drawn segment ends
                        {
                            xs.Add(dg.Lines[s].X1); ys.Add(dg.Lines[s].Y1);
                            xs.Add(dg.Lines[s].X2); ys.Add(dg.Lines[s].Y2);
                        }
                }
                if (g.Kind == SheetGraphicKind.Table) SheetTableGeom.CollectSnap(g, xs, ys);
            }
        }

        // ---- stroke helpers ---------------------------------------------------

        private static void StrokeOpen(ISheetCanvas c, double[] x, double[] y, int ink, bool dashed)
        {
            // n points give n-1 segments and the path is not closed; fewer than two points draw
            // nothing.
            if (x == null || y == null) return;
            int n = Math.Min(x.Length, y.Length);
            for (int i = 1; i < n; i++) c.Line(x[i - 1], y[i - 1], x[i], y[i], ink, "GRAPHICS", dashed);
        }

        private static void StrokeRect(ISheetCanvas c, SheetGraphic g, int ink, bool dashed)
        {
            double x0, y0, x1, y1;
            // A rectangle is stored as two opposite corners in X[0..1] and Y[0..1], normalised
            // here by TryRect.
            if (!TryRect(g, out x0, out y0, out x1, out y1)) return;
            StrokeBox(c, x0, y0, x1, y1, ink, dashed);
        }

        private static void StrokeBox(ISheetCanvas c, double x0, double y0, double x1, double y1,
            int ink, bool dashed)
        {
            // The four edges walk the corners in turn, so each edge ends where the next begins.
            c.Line(x0, y0, x1, y0, ink, "GRAPHICS", dashed);
            c.Line(x1, y0, x1, y1, ink, "GRAPHICS", dashed);
            c.Line(x1, y1, x0, y1, ink, "GRAPHICS", dashed);
            c.Line(x0, y1, x0, y0, ink, "GRAPHICS", dashed);
        }

        // ---- rubber-band containment / crossing ----

        /// <summary>True when the whole graphic lies inside the rectangle.</summary>
        private static bool FullyInsideRect(SheetGraphic g, double minX, double maxX, double minY, double maxY)
        {
            if (g == null) return false;
            switch (g.Kind)
            {
                case SheetGraphicKind.Line:
                    // Both endpoints inside is enough because the rectangle is convex, so the
                    // whole segment lies inside too.
                    if (g.X == null || g.Y == null || g.X.Length < 2) return false;
                    return PtIn(g.X[0], g.Y[0], minX, maxX, minY, maxY)
                        && PtIn(g.X[1], g.Y[1], minX, maxX, minY, maxY);
                case SheetGraphicKind.Polyline:
                    // By the same convexity, a polyline is inside when all of its vertices are.
                    return PolyFullyInside(g.X, g.Y, minX, maxX, minY, maxY);
                case SheetGraphicKind.Rectangle:
                    double ax0, ay0, ax1, ay1;
                    if (!TryRect(g, out ax0, out ay0, out ax1, out ay1)) return false;
                    return ax0 >= minX && ax1 <= maxX && ay0 >= minY && ay1 <= maxY;
                case SheetGraphicKind.Circle:
                    // Compares the circle's bounding square with the rectangle.
                    if (g.X == null || g.Y == null || g.X.Length < 1 || g.Radius < 0.05) return false;
                    return (g.X[0] - g.Radius) >= minX && (g.X[0] + g.Radius) <= maxX
                        && (g.Y[0] - g.Radius) >= minY && (g.Y[0] + g.Radius) <= maxY;
                case SheetGraphicKind.Text:
                    double tx0, ty0, tx1, ty1;
                    TextBox(g, out tx0, out ty0, out tx1, out ty1);
                    // Containment uses TextBox's estimated width, not the rendered glyphs.
                    return tx0 >= minX && tx1 <= maxX && ty0 >= minY && ty1 <= maxY;
                case SheetGraphicKind.Dimension:
                    // Only the two anchors are tested, not the offset dimension line or the label.
                    if (g.X == null || g.Y == null || g.X.Length < 2) return false;
                    return PtIn(g.X[0], g.Y[0], minX, maxX, minY, maxY)
                        && PtIn(g.X[1], g.Y[1], minX, maxX, minY, maxY);
                case SheetGraphicKind.Table:
                    return SheetTableGeom.FullyInside(g, minX, maxX, minY, maxY);
                default: return false;
            }
        }

        /// <summary>
        /// True when the graphic touches or crosses the rectangle — inside counts too.
        /// </summary>
        private static bool CrossesRect(SheetGraphic g, double minX, double maxX, double minY, double maxY)
        {
            if (g == null) return false;
            switch (g.Kind)
            {
                case SheetGraphicKind.Line:
                    if (g.X == null || g.Y == null || g.X.Length < 2) return false;
                    // Crossing tests cover both touching the rectangle and lying inside it.
                    return SegCrosses(g.X[0], g.Y[0], g.X[1], g.Y[1], minX, maxX, minY, maxY);
                case SheetGraphicKind.Polyline:
                    return PolyCrosses(g.X, g.Y, minX, maxX, minY, maxY);
                case SheetGraphicKind.Rectangle:
                    double ax0, ay0, ax1, ay1;
                    if (!TryRect(g, out ax0, out ay0, out ax1, out ay1)) return false;
                    // Any edge that touches or crosses counts. The final containment check catches
                    // a selection box lying wholly inside the rectangle, where no edge is touched.
                    if (SegCrosses(ax0, ay0, ax1, ay0, minX, maxX, minY, maxY)) return true;
                    if (SegCrosses(ax1, ay0, ax1, ay1, minX, maxX, minY, maxY)) return true;
                    if (SegCrosses(ax1, ay1, ax0, ay1, minX, maxX, minY, maxY)) return true;
                    if (SegCrosses(ax0, ay1, ax0, ay0, minX, maxX, minY, maxY)) return true;
                    // rectangle fully containing the selection box
                    if (ax0 <= minX && ax1 >= maxX && ay0 <= minY && ay1 >= maxY) return true;
                    return false;
                case SheetGraphicKind.Circle:
                    if (g.X == null || g.Y == null || g.X.Length < 1 || g.Radius < 0.05) return false;
                    // CircleHitsRect treats the circle as a filled disc, so a box entirely inside
                    // a large circle selects it, whereas Distance only counts points near the rim.
                    return CircleHitsRect(g.X[0], g.Y[0], g.Radius, minX, maxX, minY, maxY);
                case SheetGraphicKind.Text:
                    double tx0, ty0, tx1, ty1;
                    TextBox(g, out tx0, out ty0, out tx1, out ty1);
                    // axis-aligned overlap — text is always horizontal in logical space
                    return tx1 >= minX && tx0 <= maxX && ty1 >= minY && ty0 <= maxY;
                case SheetGraphicKind.Dimension:
                    // Only the drawn segments are tested, not the label text.
                    SheetDimGeom.Result dr = SheetDimGeom.FromGraphic(g);
                    if (dr.Lines == null) return false;
                    for (int i = 0; i < dr.Lines.Length; i++)
                    {
                        SheetDimGeom.Seg s = dr.Lines[i];
                        if (SegCrosses(s.X1, s.Y1, s.X2, s.Y2, minX, maxX, minY, maxY)) return true;
                    }
                    return false;
                case SheetGraphicKind.Table:
                    return SheetTableGeom.Crosses(g, minX, maxX, minY, maxY);
                default: return false;
            }
        }

        /// <summary>The approximate box around a text anchor.</summary>
        private static void TextBox(SheetGraphic g, out double x0, out double y0, out double x1, out double y1)
        {
            // A text item without an anchor yields a zero-size box at the origin.
            x0 = y0 = x1 = y1 = 0;
            if (g == null || g.X == null || g.Y == null || g.X.Length < 1) return;
            double h = g.TextHeight > 0.4 ? g.TextHeight : 3.5;
            string s = g.Text ?? "";
            // The width is 0.58·h per character with a floor of 0.85·h; empty text counts as one
            // character. Example: h = 3.5 and "abc" give max(2.975, 6.09) = 6.09.
            double w = Math.Max(h * 0.85, h * 0.58 * Math.Max(1, s.Length)); // generous ink width
            // Padding is at least 0.6. For h = 3.5 it is max(0.6, 0.63) = 0.63, so the box spans
            // -0.63 to 6.72 in x around the anchor.
            double pad = Math.Max(0.6, h * 0.18);
            // When the language setting equals 1, the same width is laid out to the left of the
            // anchor instead of the right.
            bool rtl = Myglobals.TheLanguage == 1;
            if (rtl) { x0 = g.X[0] - w - pad; x1 = g.X[0] + pad; }
            else { x0 = g.X[0] - pad; x1 = g.X[0] + w + pad; }
            // The anchor is treated as the bottom of the text: the box runs from pad below it to h
            // plus pad above it.
            y0 = g.Y[0] - pad; y1 = g.Y[0] + h + pad;
        }

        private static bool PolyFullyInside(double[] xs, double[] ys, double minX, double maxX, double minY, double maxY)
        {
            if (xs == null || ys == null) return false;
            int n = Math.Min(xs.Length, ys.Length);
            // An empty polyline is neither inside nor crossing.
            if (n < 1) return false;
            for (int i = 0; i < n; i++)
                if (!PtIn(xs[i], ys[i], minX, maxX, minY, maxY)) return false;
            return true;
        }

        private static bool PolyCrosses(double[] xs, double[] ys, double minX, double maxX, double minY, double maxY)
        {
            if (xs == null || ys == null) return false;
            int n = Math.Min(xs.Length, ys.Length);
            if (n < 1) return false;
            // Vertices are checked first; the segment pass then catches paths that pass through
            // the rectangle with no vertex inside it.
            for (int i = 0; i < n; i++)
                if (PtIn(xs[i], ys[i], minX, maxX, minY, maxY)) return true;
            for (int i = 1; i < n; i++)
                if (SegCrosses(xs[i - 1], ys[i - 1], xs[i], ys[i], minX, maxX, minY, maxY)) return true;
            return false;
        }

        private static bool CircleHitsRect(double cx, double cy, double r, double minX, double maxX, double minY, double maxY)
        {
            if (PtIn(cx, cy, minX, maxX, minY, maxY)) return true; // center inside rubber-band
            // distance from center to rect ≤ r
            double dx = cx < minX ? minX : (cx > maxX ? maxX : cx);
            double dy = cy < minY ? minY : (cy > maxY ? maxY : cy);
            double ddx = cx - dx, ddy = cy - dy;
            return ddx * ddx + ddy * ddy <= r * r;
        }

        private static bool PtIn(double x, double y, double minX, double maxX, double minY, double maxY)
        {
            return x >= minX && x <= maxX && y >= minY && y <= maxY;
        }

        private static bool SegCrosses(double x1, double y1, double x2, double y2,
            double minX, double maxX, double minY, double maxY)
        {
            // An endpoint inside covers a segment lying wholly within the rectangle, which crosses
            // none of the edges.
            if (PtIn(x1, y1, minX, maxX, minY, maxY)) return true;
            if (PtIn(x2, y2, minX, maxX, minY, maxY)) return true;
            // segment against each rect edge
            if (SegIntersect(x1, y1, x2, y2, minX, minY, maxX, minY)) return true; // bottom
            if (SegIntersect(x1, y1, x2, y2, minX, minY, minX, maxY)) return true; // left
            if (SegIntersect(x1, y1, x2, y2, minX, maxY, maxX, maxY)) return true; // top
            if (SegIntersect(x1, y1, x2, y2, maxX, maxY, maxX, minY)) return true; // right
            return false;
        }

        /// <summary>Proper segment intersection (including touching endpoints).</summary>
        private static bool SegIntersect(double ax, double ay, double bx, double by,
            double cx, double cy, double dx, double dy)
        {
            // Solves A + s·(B-A) = C + t·(D-C); both parameters in [0,1] mean the two segments
            // meet.
            double d1x = bx - ax, d1y = by - ay;
            double d2x = dx - cx, d2y = dy - cy;
            double denom = d1x * d2y - d1y * d2x;
            // Parallel pairs, including overlapping collinear ones, report no intersection.
            if (Math.Abs(denom) < 1e-12) return false; // parallel
            double s = ((cx - ax) * d2y - (cy - ay) * d2x) / denom;
            double t = ((cx - ax) * d1y - (cy - ay) * d1x) / denom;
            return s >= 0 && s <= 1 && t >= 0 && t <= 1;
        }

        // ---- geometry helpers ------------------------------------------------

        private static bool TryRect(SheetGraphic g, out double x0, out double y0, out double x1, out double y1)
        {
            x0 = y0 = x1 = y1 = 0;
            // Requires two points in both arrays. The output corners are sorted so that x0 ≤ x1
            // and y0 ≤ y1 whatever order they were stored in.
            if (g == null || g.X == null || g.Y == null || g.X.Length < 2 || g.Y.Length < 2) return false;
            x0 = Math.Min(g.X[0], g.X[1]); x1 = Math.Max(g.X[0], g.X[1]);
            y0 = Math.Min(g.Y[0], g.Y[1]); y1 = Math.Max(g.Y[0], g.Y[1]);
            return true;
        }

        /// <summary>
        /// Distance to the graphic's own outline: open paths (line, polyline) have no interior,
        /// a rectangle or circle only counts near its boundary, and text — a readable box — is
        /// solid through and through.
        /// </summary>
        private static double Distance(SheetGraphic g, double x, double y)
        {
            // 1e9 marks "unreachable"; Hit discards it against any normal tolerance.
            if (g == null) return 1e9;
            switch (g.Kind)
            {
                case SheetGraphicKind.Line:
                    if (g.X == null || g.Y == null || g.X.Length < 2) return 1e9;
                    return DistSeg(x, y, g.X[0], g.Y[0], g.X[1], g.Y[1]);
                case SheetGraphicKind.Polyline:
                    return DistOpen(g.X, g.Y, x, y);
                case SheetGraphicKind.Rectangle:
                    double x0, y0, x1, y1;
                    if (!TryRect(g, out x0, out y0, out x1, out y1)) return 1e9;
                    // Only the outline counts. At the centre of a 10×10 rectangle the distance is
                    // 5, so such a click misses with a small tolerance.
                    double e = DistSeg(x, y, x0, y0, x1, y0);
                    e = Math.Min(e, DistSeg(x, y, x1, y0, x1, y1));
                    e = Math.Min(e, DistSeg(x, y, x1, y1, x0, y1));
                    e = Math.Min(e, DistSeg(x, y, x0, y1, x0, y0));
                    return e;
                case SheetGraphicKind.Circle:
                    if (g.X == null || g.Y == null || g.X.Length < 1 || g.Radius < 0.05) return 1e9;
                    // Distance to the rim. Example: centre (0,0), radius 5, click (3,0) gives |3 -
                    // 5| = 2.
                    return Math.Abs(Math.Sqrt((x - g.X[0]) * (x - g.X[0]) + (y - g.Y[0]) * (y - g.Y[0])) - g.Radius);
                case SheetGraphicKind.Text:
                    double tx0, ty0, tx1, ty1;
                    TextBox(g, out tx0, out ty0, out tx1, out ty1);
                    // Distance is 0 anywhere inside the box, otherwise the distance to its nearest
                    // edge or corner.
                    if (x >= tx0 && x <= tx1 && y >= ty0 && y <= ty1) return 0;
                    double dx = x < tx0 ? tx0 - x : (x > tx1 ? x - tx1 : 0.0);
                    double dy = y < ty0 ? ty0 - y : (y > ty1 ? y - ty1 : 0.0);
                    return Math.Sqrt(dx * dx + dy * dy);
                case SheetGraphicKind.Dimension:
                    SheetDimGeom.Result dr = SheetDimGeom.FromGraphic(g);
                    if (dr.Lines == null) return 1e9;
                    double db = 1e9;
                    for (int i = 0; i < dr.Lines.Length; i++)
                    {
                        SheetDimGeom.Seg s = dr.Lines[i];
                        db = Math.Min(db, DistSeg(x, y, s.X1, s.Y1, s.X2, s.Y2));
                    }
                    return db;
                case SheetGraphicKind.Table:
                    return SheetTableGeom.Distance(g, x, y);
            }
            return 1e9;
        }

        private static double DistOpen(double[] xs, double[] ys, double x, double y)
        {
            if (xs == null || ys == null) return 1e9;
            int n = Math.Min(xs.Length, ys.Length);
            // A polyline with fewer than two points cannot be hit, although it still yields snap
            // points and grips.
            if (n < 2) return 1e9;
            double best = 1e9;
            for (int i = 1; i < n; i++) best = Math.Min(best, DistSeg(x, y, xs[i - 1], ys[i - 1], xs[i], ys[i]));
            return best;
        }

        private static double DistSeg(double px, double py, double x1, double y1, double x2, double y2)
        {
            double vx = x2 - x1, vy = y2 - y1;
            double len2 = vx * vx + vy * vy;
            // A degenerate segment reduces to the distance to its single point.
            if (len2 < 1e-12)
            {
                double dx = px - x1, dy = py - y1;
                return Math.Sqrt(dx * dx + dy * dy);
            }
            // Projection parameter clamped to the segment. Example: segment (0,0)-(10,0) and point
            // (15,3) give t = 1.5, clamped to 1, nearest point (10,0), distance √34 ≈ 5.83.
            double t = ((px - x1) * vx + (py - y1) * vy) / len2;
            if (t < 0) t = 0; if (t > 1) t = 1;
            double cx = x1 + t * vx, cy = y1 + t * vy;
            double ex = px - cx, ey = py - cy;
            return Math.Sqrt(ex * ex + ey * ey);
        }

        // ---- grip-edit -------------------------------------------------------
        /// <summary>
        /// How many grips a graphic exposes for edit. Line = two ends + midpoint (moves the whole
        /// line); rectangle = four corners; circle = center + four rim points; text = insert point;
        /// polyline = every vertex; dimension = two anchors + position; tables decide themselves.
        /// 0 = not editable.
        /// </summary>
        public static int GripCount(SheetGraphic g)
        {
            if (g == null) return 0;
            switch (g.Kind)
            {
                case SheetGraphicKind.Line:
                    return g.X != null && g.Y != null && g.X.Length >= 2 ? 3 : 0;
                // Rectangles report 4 without checking their arrays. For a rectangle that cannot
                // form, TryGrip returns false on each index, so HitGrip skips it.
                case SheetGraphicKind.Rectangle: return 4;
                case SheetGraphicKind.Circle:
                    return g.X != null && g.Y != null && g.X.Length >= 1 && g.Radius > 0.05 ? 5 : 0;
                case SheetGraphicKind.Text: return g.X != null && g.Y != null && g.X.Length >= 1 ? 1 : 0;
                case SheetGraphicKind.Polyline:
                    // One grip per paired vertex.
                    return g.X == null || g.Y == null ? 0 : Math.Min(g.X.Length, g.Y.Length);
                case SheetGraphicKind.Dimension:
                    return g.X != null && g.Y != null && g.X.Length >= 2 ? 3 : 0; // 2 anchors + position knob
                case SheetGraphicKind.Table:
                    return SheetTableGeom.GripCount(g);
            }
            return 0;
        }

        /// <summary>Position of grip <paramref name="index"/> of a graphic (see <see cref="GripCount"/>).</summary>
        public static bool TryGrip(SheetGraphic g, int index, out double x, out double y)
        {
            x = y = 0;
            if (g == null || index < 0) return false;
            switch (g.Kind)
            {
                case SheetGraphicKind.Line:
                    if (g.X == null || g.Y == null || g.X.Length < 2) return false;
                    // Indices 0 and 1 are the endpoints; 2 is the midpoint that moves the whole
                    // line in ApplyGrip.
                    if (index == 0) { x = g.X[0]; y = g.Y[0]; return true; }
                    if (index == 1) { x = g.X[1]; y = g.Y[1]; return true; }
                    if (index == 2) { x = (g.X[0] + g.X[1]) * 0.5; y = (g.Y[0] + g.Y[1]) * 0.5; return true; }
                    return false;
                case SheetGraphicKind.Rectangle:
                    double x0, y0, x1, y1;
                    if (!TryRect(g, out x0, out y0, out x1, out y1)) return false;
                    // Indices 0 to 3 go round the normalised corners: (minX,minY), (maxX,minY),
                    // (maxX,maxY), (minX,maxY).
                    if (index == 0) { x = x0; y = y0; return true; }
                    if (index == 1) { x = x1; y = y0; return true; }
                    if (index == 2) { x = x1; y = y1; return true; }
                    if (index == 3) { x = x0; y = y1; return true; }
                    return false;
                case SheetGraphicKind.Circle:
                    if (g.X == null || g.Y == null || g.X.Length < 1) return false;
                    double cx = g.X[0], cy = g.Y[0], rr = g.Radius;
                    // Index 0 is the centre; indices 1 to 4 are rim points at 0°, 90°, 180° and
                    // 270°.
                    if (index == 0) { x = cx; y = cy; return true; }
                    if (index == 1) { x = cx + rr; y = cy; return true; }
                    if (index == 2) { x = cx; y = cy + rr; return true; }
                    if (index == 3) { x = cx - rr; y = cy; return true; }
                    if (index == 4) { x = cx; y = cy - rr; return true; }
                    return false;
                case SheetGraphicKind.Text:
                    if (index != 0 || g.X == null || g.Y == null || g.X.Length < 1) return false;
                    x = g.X[0]; y = g.Y[0]; return true;
                case SheetGraphicKind.Polyline:
                    if (g.X == null || g.Y == null) return false;
                    int n = Math.Min(g.X.Length, g.Y.Length);
                    if (index < 0 || index >= n) return false;
                    x = g.X[index]; y = g.Y[index]; return true;
                case SheetGraphicKind.Dimension:
                    if (g.X == null || g.Y == null || g.X.Length < 2) return false;
                    if (index == 0) { x = g.X[0]; y = g.Y[0]; return true; }
                    if (index == 1) { x = g.X[1]; y = g.Y[1]; return true; }
                    if (index == 2)   // position knob — midpoint of the offset dimension line
                    {
                        // The knob sits halfway between the start of the first segment and the end
                        // of the second segment produced by FromGraphic.
                        SheetDimGeom.Result dr = SheetDimGeom.FromGraphic(g);
                        if (dr.Lines == null || dr.Lines.Length < 1) return false;
                        x = (dr.Lines[0].X1 + dr.Lines[1].X2) * 0.5;
                        y = (dr.Lines[0].Y1 + dr.Lines[1].Y2) * 0.5;
                        return true;
                    }
                    return false;
                case SheetGraphicKind.Table:
                    return SheetTableGeom.TryGrip(g, index, out x, out y);
            }
            return false;
        }

        /// <summary>Nearest grip of a selected graphic within <paramref name="tol"/>.</summary>
        public static bool HitGrip(DrawingSheet sheet, double x, double y, double tol,
            out int graphicIndex, out int gripIndex)
        {
            graphicIndex = -1; gripIndex = -1;
            if (sheet == null || sheet.Graphics == null) return false;
            // Grip tolerance has a floor of 0.8, twice Hit's floor.
            if (tol < 0.8) tol = 0.8;
            double best = tol;
            // The scan runs in list order and accepts d ≤ best, so on equal distance the later
            // graphic or later grip wins.
            for (int i = 0; i < sheet.Graphics.Count; i++)
            {
                SheetGraphic g = sheet.Graphics[i];
                if (g == null || !g.Selected) continue;
                int cnt = GripCount(g);
                for (int k = 0; k < cnt; k++)
                {
                    double gx, gy;
                    if (!TryGrip(g, k, out gx, out gy)) continue;
                    double d = Math.Sqrt((gx - x) * (gx - x) + (gy - y) * (gy - y));
                    if (d <= best) { best = d; graphicIndex = i; gripIndex = k; }
                }
            }
            return graphicIndex >= 0;
        }

        /// <summary>Move grip <paramref name="index"/> of <paramref name="g"/> to a paper point.
        /// An out-of-range grip index leaves the graphic unchanged.</summary>
        public static void ApplyGrip(SheetGraphic g, int index, double x, double y)
        {
            if (g == null || index < 0) return;
            double x0, y0, x1, y1;
            switch (g.Kind)
            {
                case SheetGraphicKind.Line:
                    if (g.X == null || g.Y == null || g.X.Length < 2) return;
                    // Endpoint grips move a single point.
                    if (index == 0) { g.X[0] = x; g.Y[0] = y; }
                    else if (index == 1) { g.X[1] = x; g.Y[1] = y; }
                    else if (index == 2)   // midpoint grip: the whole line follows
                    {
                        // The midpoint grip translates both ends by the offset from the old
                        // midpoint to the pointer. Example: ends (0,0) and (10,0) dragged to (5,3)
                        // give dx = 0, dy = 3.
                        double cx = (g.X[0] + g.X[1]) * 0.5, cy = (g.Y[0] + g.Y[1]) * 0.5;
                        double dx = x - cx, dy = y - cy;
                        g.X[0] += dx; g.Y[0] += dy; g.X[1] += dx; g.Y[1] += dy;
                    }
                    break;
                case SheetGraphicKind.Rectangle:
                    // Edits work on the normalised corners and write them back as X[0]/Y[0] and
                    // X[1]/Y[1]. Dragging past the opposite corner stores them unsorted; the next
                    // TryRect sorts them again, which renumbers the grips.
                    if (!TryRect(g, out x0, out y0, out x1, out y1)) return;
                    // the dragged corner moves, the opposite corner stays anchored
                    if (index == 0) { x0 = x; y0 = y; }
                    else if (index == 1) { x1 = x; y0 = y; }
                    else if (index == 2) { x1 = x; y1 = y; }
                    else if (index == 3) { x0 = x; y1 = y; }
                    if (g.X == null || g.X.Length < 2) g.X = new double[2];
                    if (g.Y == null || g.Y.Length < 2) g.Y = new double[2];
                    g.X[0] = x0; g.Y[0] = y0; g.X[1] = x1; g.Y[1] = y1;
                    break;
                case SheetGraphicKind.Circle:
                    if (g.X == null || g.Y == null || g.X.Length < 1) return;
                    // The centre grip moves the circle and keeps its radius. Every rim grip sets
                    // the radius to the distance from the centre, whichever rim point was grabbed.
                    if (index == 0) { g.X[0] = x; g.Y[0] = y; }
                    else
                    {
                        double dx = x - g.X[0], dy = y - g.Y[0];
                        double r = Math.Sqrt(dx * dx + dy * dy);
                        if (r > 0.2) g.Radius = r; // never collapse to a dot via rim grab
                    }
                    break;
                case SheetGraphicKind.Text:
                    if (g.X == null || g.Y == null || g.X.Length < 1) return;
                    // The text's single grip moves its anchor.
                    g.X[0] = x; g.Y[0] = y;
                    break;
                case SheetGraphicKind.Polyline:
                    if (g.X == null || g.Y == null) return;
                    // Indices outside the paired vertex range leave the polyline unchanged.
                    if (index >= 0 && index < g.X.Length && index < g.Y.Length)
                    {
                        g.X[index] = x; g.Y[index] = y;
                    }
                    break;
                case SheetGraphicKind.Dimension:
                    if (g.X == null || g.Y == null || g.X.Length < 2) return;
                    if (index == 0) { g.X[0] = x; g.Y[0] = y; }
                    else if (index == 1) { g.X[1] = x; g.Y[1] = y; }
                    else if (index == 2)
                    {
                        // Build takes the anchors and the pointer. Its Position is stored in
                        // Radius, which holds the dimension's offset, and its label in Text.
                        double th = g.TextHeight > 0.4 ? g.TextHeight : 2.5;
                        SheetDimGeom.Result dr = SheetDimGeom.Build(g.X[0], g.Y[0], g.X[1], g.Y[1], x, y, th);
                        g.Radius = dr.Position;
                        g.Text = dr.Label;
                    }
                    // The drawn label is the stored text, so an anchor drag stores the new
                    // measurement as the knob drag does.
                    if (index == 0 || index == 1)
                        g.Text = SheetDimGeom.BuildFromOffset(g.X[0], g.Y[0], g.X[1], g.Y[1], g.Radius, g.TextHeight, -1).Label;
                    break;
                case SheetGraphicKind.Table:
                    // Tables interpret their grip indices themselves.
                    SheetTableGeom.ApplyGrip(g, index, x, y);
                    break;
            }
        }
    }
}
