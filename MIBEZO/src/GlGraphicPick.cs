/*
 * Finds which drawn graphic lies under the mouse, and marks the graphics inside a dragged screen
 * rectangle as selected. It works on both the plan lists and the elevation (E) lists of the
 * current StructuralModel. Every shape is reduced to projected screen points: a line to one
 * segment, circles, arcs and ellipses to chains of short chords, and texts to their anchor point.
 * All points go through Project, which uses the InView delegate when it is set and the GL
 * projection otherwise. Point picking passes one Hit value through the Consider methods, where
 * Offer keeps the nearest candidate, and ApplyHit then marks that single item; rectangle picking
 * sets Selected directly and reports whether anything matched.
 */
using System;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Screen-space hit test and rectangle selection for model graphics (lines, circles, arcs, ellipses, texts).
    /// Uses <see cref="GlPick.TryProjectDraderexToClient"/> to project model points to client coordinates.
    /// </summary>
    internal static class GlGraphicPick
    {
        /// <summary>
        /// Pick tolerance in client pixels: a segment counts as hit only within this distance, and
        /// TryHit accepts nothing farther away.
        /// </summary>
        const double CapturePx = 8.0;
        /// <summary>
        /// Chords per full turn used to approximate circles and ellipses; arcs scale this count by
        /// their sweep.
        /// </summary>
        const int CircleSegs = 32;

        /// <summary>
        /// Best candidate found so far during a point pick; Index 0 means nothing has been found.
        /// </summary>
        public struct Hit
        {
            /// <summary>
            /// True when Index refers to the elevation lists (GraphicLinesE and the like) rather
            /// than the plan lists.
            /// </summary>
            public bool Elevation;
            /// <summary>
            /// One of the Kind constants below, naming which list Index points into.
            /// </summary>
            public int Kind;
            /// <summary>
            /// Position in that list, counted from 1 as the loops here do.
            /// </summary>
            public int Index;
            /// <summary>
            /// Screen distance in pixels from the mouse to the candidate.
            /// </summary>
            public double Dist;
        }

        /// <summary>
        /// Kind codes stored in Hit.Kind and read back by ApplyHit to choose the list to write.
        /// </summary>
        public const int KindLine = 1;
        public const int KindCircle = 2;
        public const int KindArc = 3;
        public const int KindEllipse = 4;
        public const int KindText = 5;

        /// <summary>A model point to a 2D view's pixels; false when the view does not show it.</summary>
        public delegate bool ViewProjector(double x, double y, double z, out double sx, out double sy);

        /// <summary>
        /// Set while a 2D view (an elevation, which always draws its graphics) is picked: the
        /// hit tests project through it instead of the GL view's matrices.
        /// </summary>
        public static ViewProjector InView;

        /// <summary>Plan screen hit: same layer visibility rules as GL draw (<see cref="GraphicPlanHit"/>).</summary>
        static bool LayerOn(int layer)
        {
            return GraphicPlanHit.LayerDrawable(layer);
        }

        /// <summary>
        /// Gives the plan direction of the grid line an elevation stands on, as a unit vector, so
        /// elevation shapes can be laid out in 3D: their local x runs along (ux, uy) and their
        /// local y becomes height. The item's own elevation number is used when positive, otherwise
        /// the globally selected one. Returns false and leaves (1, 0) when there is no elevation,
        /// the grid line is missing, or its length is under 1e-12. Example: a line from (0,0) to
        /// (3,4) has length 5, giving ux = 0.6, uy = 0.8.
        /// </summary>
        static bool TryElevAxes(int atElevation, out double ux, out double uy)
        {
            ux = 1;
            uy = 0;
            int n = atElevation > 0 ? atElevation : Myglobals.SelectedelevN;
            if (n < 1) return false;
            StructuralGridLine g;
            if (!GridStoreAccess.TryGetGridLine(n, out g) || g == null)
                return false;
            double dx = g.X2Real - g.X1Real;
            double dy = g.Y2Real - g.Y1Real;
            double l = Math.Sqrt(dx * dx + dy * dy);
            // A zero-length grid line has no direction, and dividing by its length would give NaN.
            if (l < 1e-12) return false;
            ux = dx / l;
            uy = dy / l;
            return true;
        }

        /// <summary>
        /// Point pick at client pixel (mouseX, mouseY): every candidate list goes through its
        /// Consider method, all of them sharing one Hit so that Offer keeps the nearest. The pick
        /// succeeds only if something was found within CapturePx, and the hit is left in the out
        /// value for ApplyHit.
        /// </summary>
        public static bool TryHit(int mouseX, int mouseY, out Hit hit)
        {
            // Dist starts at double.MaxValue so the first candidate offered always replaces it.
            hit = new Hit { Dist = double.MaxValue };
            // Nothing is pickable when graphics are hidden in the GL view and no 2D view projector
            // is set.
            if (InView == null && Myglobals.ShowGraphicInOpenGl == 0) return false;
            StructuralModel m = StructuralModelStore.Instance.Model;
            if (m == null) return false;

            // Elevation lists are only checked while an elevation slice is active or when they hold items.
            bool navE = false;
            // Any exception from the explorer state is swallowed and leaves navE false, so picking
            // still goes on.
            try
            {
                navE = GlExplorerSectionNav.IsElevationExplorerSliceActive;
            }
            catch
            {
            }
            if (InView != null || navE || (m.GraphicLinesE != null && m.GraphicLinesE.Count >= 1))
            {
                // Elevation lists are offered before plan lists, and since Offer needs a strictly
                // smaller distance, an elevation item wins a tie.
                ConsiderLinesE(m, mouseX, mouseY, ref hit);
                ConsiderCirclesE(m, mouseX, mouseY, ref hit);
                ConsiderArchesE(m, mouseX, mouseY, ref hit);
                ConsiderEllipsesE(m, mouseX, mouseY, ref hit);
                ConsiderTextsE(m, mouseX, mouseY, ref hit);
            }
            // An elevation view draws no plan graphics, so it picks none.
            if (InView == null)
            {
                ConsiderLines(m, mouseX, mouseY, ref hit);
                ConsiderCircles(m, mouseX, mouseY, ref hit);
                ConsiderArches(m, mouseX, mouseY, ref hit);
                ConsiderEllipses(m, mouseX, mouseY, ref hit);
                ConsiderTexts(m, mouseX, mouseY, ref hit);
            }

            // Text candidates can be offered at distances beyond CapturePx because their tolerance
            // grows with size, but such a nearest hit still makes this return false.
            return hit.Index > 0 && hit.Dist <= CapturePx;
        }

        /// <summary>Apply a point hit to model (call when <see cref="TryHit"/> succeeds).</summary>
        public static void ApplyHit(Hit hit, bool additive)
        {
            // Index 0 is the empty Hit from a failed pick; nothing is cleared in that case.
            if (hit.Index < 1) return;
            // Without additive, plan and elevation selections are both cleared first, so the hit
            // becomes the only selection.
            if (!additive)
            {
                GraphicStore.ClearPlanSelection();
                GraphicStore.ClearElevSelection();
            }
            StructuralModel m = StructuralModelStore.Instance.Model;
            if (m == null) return;
            // Only mark the hit object as selected.
            if (hit.Elevation)
            {
                // Each branch checks Index against the list's Count before writing, so an index
                // beyond the list is ignored; the text lists are also checked for null.
                if (hit.Kind == KindLine && hit.Index <= m.GraphicLinesE.Count) m.GraphicLinesE[hit.Index].Selected = 1;
                else if (hit.Kind == KindCircle && hit.Index <= m.GraphicCirclesE.Count) m.GraphicCirclesE[hit.Index].Selected = 1;
                else if (hit.Kind == KindArc && hit.Index <= m.GraphicArchesE.Count) m.GraphicArchesE[hit.Index].Selected = 1;
                else if (hit.Kind == KindEllipse && hit.Index <= m.GraphicEllipsesE.Count) m.GraphicEllipsesE[hit.Index].Selected = 1;
                else if (hit.Kind == KindText && m.GraphicTextsE != null && hit.Index <= m.GraphicTextsE.Count) m.GraphicTextsE[hit.Index].Selected = 1;
            }
            else
            {
                if (hit.Kind == KindLine && hit.Index <= m.GraphicLines.Count) m.GraphicLines[hit.Index].Selected = 1;
                else if (hit.Kind == KindCircle && hit.Index <= m.GraphicCircles.Count) m.GraphicCircles[hit.Index].Selected = 1;
                else if (hit.Kind == KindArc && hit.Index <= m.GraphicArches.Count) m.GraphicArches[hit.Index].Selected = 1;
                else if (hit.Kind == KindEllipse && hit.Index <= m.GraphicEllipses.Count) m.GraphicEllipses[hit.Index].Selected = 1;
                else if (hit.Kind == KindText && m.GraphicTexts != null && hit.Index <= m.GraphicTexts.Count) m.GraphicTexts[hit.Index].Selected = 1;
            }
        }

        /// <summary>
        /// Rectangle pick between two client corners: the Select methods set Selected on each
        /// matching item and return counts, and the total tells whether anything was selected.
        /// Unlike TryHit, the elevation lists are always scanned here.
        /// </summary>
        public static bool SelectInScreenRect(int x0, int y0, int x1, int y1, bool additive)
        {
            if (InView == null && Myglobals.ShowGraphicInOpenGl == 0) return false;
            StructuralModel m = StructuralModelStore.Instance.Model;
            if (m == null) return false;

            // Corners are normalised so the drag may start at any corner; for example (200, 50) to
            // (100, 150) gives x 100..200 and y 50..150.
            int minX = Math.Min(x0, x1), maxX = Math.Max(x0, x1);
            int minY = Math.Min(y0, y1), maxY = Math.Max(y0, y1);
            // Dragging right to left picks crossing mode (touching is enough), left to right picks
            // window mode (must lie inside); in the example above x1 = 100 < x0 = 200, so it is
            // crossing.
            bool crossing = x1 < x0;

            // Clearing happens before the scan, so a non-additive drag that matches nothing still
            // leaves an empty selection.
            if (!additive)
            {
                GraphicStore.ClearPlanSelection();
                GraphicStore.ClearElevSelection();
            }

            int n = 0;
            n += SelectLinesE(m, minX, minY, maxX, maxY, crossing);
            n += SelectCirclesE(m, minX, minY, maxX, maxY, crossing);
            n += SelectArchesE(m, minX, minY, maxX, maxY, crossing);
            n += SelectEllipsesE(m, minX, minY, maxX, maxY, crossing);
            n += SelectTextsE(m, minX, minY, maxX, maxY, crossing);
            // A 2D view shows only elevation graphics, so plan items are left alone while InView
            // is set.
            if (InView == null)
            {
                n += SelectLines(m, minX, minY, maxX, maxY, crossing);
                n += SelectCircles(m, minX, minY, maxX, maxY, crossing);
                n += SelectArches(m, minX, minY, maxX, maxY, crossing);
                n += SelectEllipses(m, minX, minY, maxX, maxY, crossing);
                n += SelectTexts(m, minX, minY, maxX, maxY, crossing);
            }
            // Counts only items marked by this call; items kept from an additive selection do not
            // count.
            return n > 0;
        }

        /// <summary>
        /// Shows the main form's graphic property panel when a graphic is selected, otherwise hides it.
        /// </summary>
        public static void NotifyMainFormProperties(bool anyGraphic)
        {
            // Any failure while reaching the form is swallowed, so a selection change never throws
            // from here.
            try
            {
                MainForm f = MainForm.TryGetMainForm();
                if (f == null || f.IsDisposed) return;
                if (anyGraphic)
                {
                    // The panel is shown only when GraphicalWindow is 1; otherwise a selection
                    // leaves the panel as it is.
                    if (Myglobals.GraphicalWindow == 1) f.ShowGraphicPropertyPanelIfSelection();
                }
                else
                {
                    f.HideGraphicPropertyPanelForCommand();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Replaces the candidate only on a strictly smaller distance, so among equal distances the
        /// one offered first stays.
        /// </summary>
        static void Offer(ref Hit hit, bool elev, int kind, int index, double dist)
        {
            if (dist >= hit.Dist) return;
            hit.Elevation = elev;
            hit.Kind = kind;
            hit.Index = index;
            hit.Dist = dist;
        }

        /// <summary>
        /// Model point to client pixels, through the 2D view when InView is set and through the GL
        /// view otherwise; false means the point is not shown, and callers then skip the shape or
        /// chord.
        /// </summary>
        static bool Project(double x, double y, double z, out float sx, out float sy)
        {
            if (InView == null) return GlPick.TryProjectDraderexToClient(x, y, z, out sx, out sy);
            double dx, dy;
            bool shown = InView(x, y, z, out dx, out dy);
            // The delegate works in double; the results are narrowed to float, the type the GL
            // projection returns.
            sx = (float)dx;
            sy = (float)dy;
            return shown;
        }

        /// <summary>
        /// Projects both ends and measures the mouse's distance to the screen segment; if either
        /// end does not project, dist stays double.MaxValue. Returns true only within CapturePx,
        /// though dist is set either way.
        /// </summary>
        static bool HitSeg(int mx, int my, double x1, double y1, double z1, double x2, double y2, double z2, out double dist)
        {
            dist = double.MaxValue;
            float ax, ay, bx, by;
            if (!Project(x1, y1, z1, out ax, out ay)) return false;
            if (!Project(x2, y2, z2, out bx, out by)) return false;
            dist = GraphicCurveMath.DistPointToSegment(mx, my, ax, ay, bx, by);
            return dist <= CapturePx;
        }

        static bool PointInRect(float sx, float sy, int minX, int minY, int maxX, int maxY)
        {
            // Edges are inclusive, so a point exactly on the border counts as inside.
            return sx >= minX && sx <= maxX && sy >= minY && sy <= maxY;
        }

        /// <summary>
        /// Window mode needs both projected ends inside; because the rectangle is convex, the whole
        /// straight segment then lies inside. Crossing mode also accepts a segment with both ends
        /// outside that cuts an edge, such as a line passing straight across the box.
        /// </summary>
        static bool SegInRectWorld(double x1, double y1, double z1, double x2, double y2, double z2,
            int minX, int minY, int maxX, int maxY, bool crossing)
        {
            float sx1, sy1, sx2, sy2;
            if (!Project(x1, y1, z1, out sx1, out sy1)) return false;
            if (!Project(x2, y2, z2, out sx2, out sy2)) return false;
            bool a1 = PointInRect(sx1, sy1, minX, minY, maxX, maxY);
            bool a2 = PointInRect(sx2, sy2, minX, minY, maxX, maxY);
            if (crossing) return a1 || a2 || IntersectsRectEdge(sx1, sy1, sx2, sy2, minX, minY, maxX, maxY);
            return a1 && a2;
        }

        static bool IntersectsRectEdge(float x1, float y1, float x2, float y2, int minX, int minY, int maxX, int maxY)
        {
            // Tests the segment against the rectangle's four sides in turn, stopping at the first
            // crossing.
            return Segments2d(x1, y1, x2, y2, minX, minY, maxX, minY)
                || Segments2d(x1, y1, x2, y2, maxX, minY, maxX, maxY)
                || Segments2d(x1, y1, x2, y2, maxX, maxY, minX, maxY)
                || Segments2d(x1, y1, x2, y2, minX, maxY, minX, minY);
        }

        /// <summary>
        /// Segments AB and CD cross when A and B lie on opposite sides of CD and C and D lie on
        /// opposite sides of AB; finding both points on one side in the first test ends the check
        /// early.
        /// </summary>
        static bool Segments2d(float ax, float ay, float bx, float by, float cx, float cy, float dx, float dy)
        {
            bool d1 = CcW(ax, ay, cx, cy, dx, dy);
            bool d2 = CcW(bx, by, cx, cy, dx, dy);
            if (d1 == d2) return false;
            bool d3 = CcW(ax, ay, bx, by, cx, cy);
            bool d4 = CcW(ax, ay, bx, by, dx, dy);
            return d3 != d4;
        }

        static bool CcW(float ax, float ay, float bx, float by, float cx, float cy)
        {
            // Sign of the cross product of (B - A) and (C - A), true for one turning direction. A
            // zero product counts as false, so collinear points fall on the false side.
            return (cy - ay) * (bx - ax) > (by - ay) * (cx - ax);
        }

        // --- Point hit (plan) ---
        static void ConsiderLines(StructuralModel m, int mx, int my, ref Hit hit)
        {
            // Items are skipped when null, when Visible is not 0, or when their layer is not
            // drawable; the same filter opens every Consider and Select loop below.
            int n = m.GraphicLines.Count;
            for (int i = 1; i <= n; i++)
            {
                StructuralGraphicLine g = m.GraphicLines[i];
                if (g == null || g.Visible != 0 || !LayerOn(g.InLayer)) continue;
                double d;
                if (!HitSeg(mx, my, g.X1Real, g.Y1Real, g.Z1Real, g.X2Real, g.Y2Real, g.Z2Real, out d)) continue;
                Offer(ref hit, false, KindLine, i, d);
            }
        }

        static void ConsiderLinesE(StructuralModel m, int mx, int my, ref Hit hit)
        {
            int n = m.GraphicLinesE.Count;
            for (int i = 1; i <= n; i++)
            {
                StructuralGraphicLine g = m.GraphicLinesE[i];
                if (g == null || g.Visible != 0 || !LayerOn(g.InLayer)) continue;
                // Elevation items count only when GraphicStore.MatchesActiveElev accepts their
                // AtElevation.
                if (!GraphicStore.MatchesActiveElev(g.AtElevation)) continue;
                double d;
                if (!HitSeg(mx, my, g.X1Real, g.Y1Real, g.Z1Real, g.X2Real, g.Y2Real, g.Z2Real, out d)) continue;
                Offer(ref hit, true, KindLine, i, d);
            }
        }

        /// <summary>
        /// Walks a circle as CircleSegs chords and offers every chord within reach, so the nearest
        /// chord's distance ends up in hit. In plan the circle lies flat at height cz; in elevation
        /// it stands upright on the grid line. Radii under 1e-9 are skipped.
        /// </summary>
        static void ConsiderCircleLoop(double cx, double cy, double cz, double r, bool elev, double ux, double uy,
            int mx, int my, int kind, int index, ref Hit hit)
        {
            if (r < 1e-9) return;
            double px = 0, py = 0, pz = 0;
            // k runs to CircleSegs inclusive: 33 points, the last at 2π coinciding with the first,
            // close the loop into 32 chords.
            for (int k = 0; k <= CircleSegs; k++)
            {
                double t = k * (2 * Math.PI / CircleSegs);
                double lx = r * Math.Cos(t), ly = r * Math.Sin(t);
                double wx, wy, wz;
                if (elev)
                {
                    // Elevation plane: local x follows the grid line in plan, and local y is added
                    // to the height.
                    wx = cx + lx * ux; wy = cy + lx * uy; wz = cz + ly;
                }
                else
                {
                    wx = cx + lx; wy = cy + ly; wz = cz;
                }
                // The first point only seeds the previous point, since there is no chord yet.
                if (k > 0)
                {
                    double d;
                    if (HitSeg(mx, my, px, py, pz, wx, wy, wz, out d))
                        Offer(ref hit, elev, kind, index, d);
                }
                px = wx; py = wy; pz = wz;
            }
        }

        static void ConsiderCircles(StructuralModel m, int mx, int my, ref Hit hit)
        {
            int n = m.GraphicCircles.Count;
            for (int i = 1; i <= n; i++)
            {
                StructuralGraphicCircle c = m.GraphicCircles[i];
                if (c == null || c.Visible != 0 || !LayerOn(c.InLayer)) continue;
                // Plan circles pass (1, 0) as axes, which the plan branch does not use.
                ConsiderCircleLoop(c.XReal, c.YReal, c.ZReal, c.Diameter * 0.5, false, 1, 0, mx, my, KindCircle, i, ref hit);
            }
        }

        static void ConsiderCirclesE(StructuralModel m, int mx, int my, ref Hit hit)
        {
            int n = m.GraphicCirclesE.Count;
            for (int i = 1; i <= n; i++)
            {
                StructuralGraphicCircle c = m.GraphicCirclesE[i];
                if (c == null || c.Visible != 0 || !LayerOn(c.InLayer)) continue;
                if (!GraphicStore.MatchesActiveElev(c.AtElevation)) continue;
                double ux, uy;
                // An elevation item whose grid line cannot be resolved is skipped rather than
                // drawn on a default axis.
                if (!TryElevAxes(c.AtElevation, out ux, out uy)) continue;
                ConsiderCircleLoop(c.XReal, c.YReal, c.ZReal, c.Diameter * 0.5, true, ux, uy, mx, my, KindCircle, i, ref hit);
            }
        }

        /// <summary>
        /// Like the circle walk, but from angle a0 through a0 + sweep, with chords in proportion to
        /// the sweep and never fewer than 8. Example: a 180° sweep gives 32 * π / (2π) = 16 chords,
        /// a 90° sweep gives 8, and a 30° sweep also gives 8 through the minimum. A negative sweep
        /// runs the other way and uses its absolute size for the count.
        /// </summary>
        static void ConsiderArcStrip(double cx, double cy, double cz, double r,
            double a0, double sweep, bool elev, double ux, double uy, int mx, int my, int kind, int index, ref Hit hit)
        {
            if (r < 1e-9) return;
            int segs = Math.Max(8, (int)(CircleSegs * Math.Abs(sweep) / (2 * Math.PI)));
            double px = 0, py = 0, pz = 0;
            for (int i = 0; i <= segs; i++)
            {
                double t = a0 + sweep * i / segs;
                double lx = r * Math.Cos(t), ly = r * Math.Sin(t);
                double wx, wy, wz;
                if (elev)
                {
                    wx = cx + lx * ux; wy = cy + lx * uy; wz = cz + ly;
                }
                else
                {
                    wx = cx + lx; wy = cy + ly; wz = cz;
                }
                if (i > 0)
                {
                    double d;
                    if (HitSeg(mx, my, px, py, pz, wx, wy, wz, out d))
                        Offer(ref hit, elev, kind, index, d);
                }
                px = wx; py = wy; pz = wz;
            }
        }

        static void ConsiderArches(StructuralModel m, int mx, int my, ref Hit hit)
        {
            int n = m.GraphicArches.Count;
            for (int i = 1; i <= n; i++)
            {
                StructuralGraphicArch a = m.GraphicArches[i];
                if (a == null || a.Visible != 0 || !LayerOn(a.InLayer)) continue;
                // Angle1 is the start and Angle2 is passed as the sweep, both converted from
                // degrees.
                ConsiderArcStrip(a.XReal, a.YReal, a.ZReal, a.Diameter * 0.5,
                    a.Angle1 * Math.PI / 180.0, a.Angle2 * Math.PI / 180.0, false, 1, 0, mx, my, KindArc, i, ref hit);
            }
        }

        static void ConsiderArchesE(StructuralModel m, int mx, int my, ref Hit hit)
        {
            int n = m.GraphicArchesE.Count;
            for (int i = 1; i <= n; i++)
            {
                StructuralGraphicArch a = m.GraphicArchesE[i];
                if (a == null || a.Visible != 0 || !LayerOn(a.InLayer)) continue;
                if (!GraphicStore.MatchesActiveElev(a.AtElevation)) continue;
                double ux, uy;
                if (!TryElevAxes(a.AtElevation, out ux, out uy)) continue;
                ConsiderArcStrip(a.XReal, a.YReal, a.ZReal, a.Diameter * 0.5,
                    a.Angle1 * Math.PI / 180.0, a.Angle2 * Math.PI / 180.0, true, ux, uy, mx, my, KindArc, i, ref hit);
            }
        }

        /// <summary>
        /// Walks an ellipse with semi-axes a and b as CircleSegs chords. Each point (a cos t, b sin
        /// t) is rotated by rotDeg and then placed in the plan or elevation plane as the circle
        /// walk does. It is skipped only when both semi-axes are under 1e-9, so an ellipse with one
        /// zero axis is still walked as a flat line.
        /// </summary>
        static void ConsiderEllipseLoop(double cx, double cy, double cz, double a, double b, double rotDeg,
            bool elev, double eUx, double eUy, int mx, int my, int kind, int index, ref Hit hit)
        {
            if (a < 1e-9 && b < 1e-9) return;
            double rot = rotDeg * (Math.PI / 180.0);
            double c = Math.Cos(rot), s = Math.Sin(rot);
            double px = 0, py = 0, pz = 0;
            for (int k = 0; k <= CircleSegs; k++)
            {
                double t = k * (2 * Math.PI / CircleSegs);
                double lx = a * Math.Cos(t), ly = b * Math.Sin(t);
                // 2D rotation by rot; for example, at 90° the point (a, 0) becomes (0, a).
                double rx = lx * c - ly * s;
                double ry = lx * s + ly * c;
                double wx, wy, wz;
                if (elev)
                {
                    wx = cx + rx * eUx; wy = cy + rx * eUy; wz = cz + ry;
                }
                else
                {
                    wx = cx + rx; wy = cy + ry; wz = cz;
                }
                if (k > 0)
                {
                    double d;
                    if (HitSeg(mx, my, px, py, pz, wx, wy, wz, out d))
                        Offer(ref hit, elev, kind, index, d);
                }
                px = wx; py = wy; pz = wz;
            }
        }

        static void ConsiderEllipses(StructuralModel m, int mx, int my, ref Hit hit)
        {
            int n = m.GraphicEllipses.Count;
            for (int i = 1; i <= n; i++)
            {
                StructuralGraphicEllipse e = m.GraphicEllipses[i];
                if (e == null || e.Visible != 0 || !LayerOn(e.InLayer)) continue;
                // Diameters are halved into semi-axes, and RotatedAngle is taken in degrees.
                ConsiderEllipseLoop(e.XReal, e.YReal, e.ZReal, e.Diameter1 * 0.5, e.Diameter2 * 0.5,
                    e.RotatedAngle, false, 1, 0, mx, my, KindEllipse, i, ref hit);
            }
        }

        static void ConsiderEllipsesE(StructuralModel m, int mx, int my, ref Hit hit)
        {
            int n = m.GraphicEllipsesE.Count;
            for (int i = 1; i <= n; i++)
            {
                StructuralGraphicEllipse e = m.GraphicEllipsesE[i];
                if (e == null || e.Visible != 0 || !LayerOn(e.InLayer)) continue;
                if (!GraphicStore.MatchesActiveElev(e.AtElevation)) continue;
                double ux, uy;
                if (!TryElevAxes(e.AtElevation, out ux, out uy)) continue;
                ConsiderEllipseLoop(e.XReal, e.YReal, e.ZReal, e.Diameter1 * 0.5, e.Diameter2 * 0.5,
                    e.RotatedAngle, true, ux, uy, mx, my, KindEllipse, i, ref hit);
            }
        }

        /// <summary>
        /// Texts are picked by their anchor point only: the pixel distance from the mouse is
        /// offered when it is within max(CapturePx, size * 25). Example: size 0.2 gives 5, so 8 px
        /// applies; size 0.5 gives 12.5 px.
        /// </summary>
        static void ConsiderTextPoint(double x, double y, double z, double size, bool elev, int index, int mx, int my, ref Hit hit)
        {
            float sx, sy;
            if (!Project(x, y, z, out sx, out sy)) return;
            double dx = sx - mx, dy = sy - my;
            double d = Math.Sqrt(dx * dx + dy * dy);
            double tol = Math.Max(CapturePx, size * 25.0);
            if (d <= tol) Offer(ref hit, elev, KindText, index, d);
        }

        static void ConsiderTexts(StructuralModel m, int mx, int my, ref Hit hit)
        {
            if (m.GraphicTexts == null) return;
            int n = m.GraphicTexts.Count;
            for (int i = 1; i <= n; i++)
            {
                StructuralGraphicText t = m.GraphicTexts[i];
                if (t == null || t.Visible != 0 || !LayerOn(t.InLayer)) continue;
                // Texts with no string are not pickable.
                if (string.IsNullOrEmpty(t.Val)) continue;
                ConsiderTextPoint(t.XReal, t.YReal, t.ZReal, t.Size, false, i, mx, my, ref hit);
            }
        }

        static void ConsiderTextsE(StructuralModel m, int mx, int my, ref Hit hit)
        {
            if (m.GraphicTextsE == null) return;
            int n = m.GraphicTextsE.Count;
            for (int i = 1; i <= n; i++)
            {
                StructuralGraphicText t = m.GraphicTextsE[i];
                if (t == null || t.Visible != 0 || !LayerOn(t.InLayer)) continue;
                if (!GraphicStore.MatchesActiveElev(t.AtElevation)) continue;
                if (string.IsNullOrEmpty(t.Val)) continue;
                ConsiderTextPoint(t.XReal, t.YReal, t.ZReal, t.Size, true, i, mx, my, ref hit);
            }
        }

        // --- Rectangle selection ---
        static int SelectLines(StructuralModel m, int minX, int minY, int maxX, int maxY, bool crossing)
        {
            // Marks each qualifying line and counts it; lines that are already selected are marked
            // again and counted too.
            int n = 0;
            int cnt = m.GraphicLines.Count;
            for (int i = 1; i <= cnt; i++)
            {
                StructuralGraphicLine g = m.GraphicLines[i];
                if (g == null || g.Visible != 0 || !LayerOn(g.InLayer)) continue;
                if (!SegInRectWorld(g.X1Real, g.Y1Real, g.Z1Real, g.X2Real, g.Y2Real, g.Z2Real, minX, minY, maxX, maxY, crossing))
                    continue;
                g.Selected = 1;
                n++;
            }
            return n;
        }

        static int SelectLinesE(StructuralModel m, int minX, int minY, int maxX, int maxY, bool crossing)
        {
            int n = 0;
            int cnt = m.GraphicLinesE.Count;
            for (int i = 1; i <= cnt; i++)
            {
                StructuralGraphicLine g = m.GraphicLinesE[i];
                if (g == null || g.Visible != 0 || !LayerOn(g.InLayer)) continue;
                if (!GraphicStore.MatchesActiveElev(g.AtElevation)) continue;
                if (!SegInRectWorld(g.X1Real, g.Y1Real, g.Z1Real, g.X2Real, g.Y2Real, g.Z2Real, minX, minY, maxX, maxY, crossing))
                    continue;
                g.Selected = 1;
                n++;
            }
            return n;
        }

        /// <summary>
        /// Tests a circle's chords against the rectangle and returns 1 to select or 0 not to. Each
        /// chord is tested in crossing mode, so a chord counts when an end is inside or it cuts an
        /// edge. In crossing mode the first such chord returns 1 at once; in window mode every
        /// chord must count, so a circle wholly inside qualifies and one the rectangle misses
        /// entirely does not.
        /// </summary>
        static int SelectLoopInRect(double cx, double cy, double cz, double r, bool elev, double ux, double uy,
            int minX, int minY, int maxX, int maxY, bool crossing)
        {
            if (r < 1e-9) return 0;
            int any = 0;
            int segs = 0;
            double px = 0, py = 0, pz = 0;
            for (int k = 0; k <= CircleSegs; k++)
            {
                double t = k * (2 * Math.PI / CircleSegs);
                double lx = r * Math.Cos(t), ly = r * Math.Sin(t);
                double wx = elev ? cx + lx * ux : cx + lx;
                double wy = elev ? cy + lx * uy : cy + ly;
                double wz = elev ? cz + ly : cz;
                if (k > 0)
                {
                    segs++;
                    if (SegInRectWorld(px, py, pz, wx, wy, wz, minX, minY, maxX, maxY, true))
                    {
                        if (crossing) return 1;
                        any++;
                    }
                }
                px = wx; py = wy; pz = wz;
            }
            // Reaching here in crossing mode means no chord touched the rectangle.
            if (crossing) return 0;
            // segs > 0 guards the count test, because any == segs would also hold with zero
            // chords.
            return segs > 0 && any == segs ? 1 : 0;
        }

        static int SelectCircles(StructuralModel m, int minX, int minY, int maxX, int maxY, bool crossing)
        {
            int n = 0;
            int cnt = m.GraphicCircles.Count;
            for (int i = 1; i <= cnt; i++)
            {
                StructuralGraphicCircle c = m.GraphicCircles[i];
                if (c == null || c.Visible != 0 || !LayerOn(c.InLayer)) continue;
                if (SelectLoopInRect(c.XReal, c.YReal, c.ZReal, c.Diameter * 0.5, false, 1, 0, minX, minY, maxX, maxY, crossing) == 0) continue;
                c.Selected = 1;
                n++;
            }
            return n;
        }

        static int SelectCirclesE(StructuralModel m, int minX, int minY, int maxX, int maxY, bool crossing)
        {
            int n = 0;
            int cnt = m.GraphicCirclesE.Count;
            for (int i = 1; i <= cnt; i++)
            {
                StructuralGraphicCircle c = m.GraphicCirclesE[i];
                if (c == null || c.Visible != 0 || !LayerOn(c.InLayer)) continue;
                if (!GraphicStore.MatchesActiveElev(c.AtElevation)) continue;
                double ux, uy;
                if (!TryElevAxes(c.AtElevation, out ux, out uy)) continue;
                if (SelectLoopInRect(c.XReal, c.YReal, c.ZReal, c.Diameter * 0.5, true, ux, uy, minX, minY, maxX, maxY, crossing) == 0) continue;
                c.Selected = 1;
                n++;
            }
            return n;
        }

        static int SelectArches(StructuralModel m, int minX, int minY, int maxX, int maxY, bool crossing)
        {
            int n = 0;
            int cnt = m.GraphicArches.Count;
            for (int i = 1; i <= cnt; i++)
            {
                StructuralGraphicArch a = m.GraphicArches[i];
                if (a == null || a.Visible != 0 || !LayerOn(a.InLayer)) continue;
                // Arcs are tested as their full circle here; Angle1 and Angle2 are not used in
                // rectangle selection.
                if (SelectLoopInRect(a.XReal, a.YReal, a.ZReal, a.Diameter * 0.5, false, 1, 0, minX, minY, maxX, maxY, crossing) == 0) continue;
                a.Selected = 1;
                n++;
            }
            return n;
        }

        static int SelectArchesE(StructuralModel m, int minX, int minY, int maxX, int maxY, bool crossing)
        {
            int n = 0;
            int cnt = m.GraphicArchesE.Count;
            for (int i = 1; i <= cnt; i++)
            {
                StructuralGraphicArch a = m.GraphicArchesE[i];
                if (a == null || a.Visible != 0 || !LayerOn(a.InLayer)) continue;
                if (!GraphicStore.MatchesActiveElev(a.AtElevation)) continue;
                double ux, uy;
                if (!TryElevAxes(a.AtElevation, out ux, out uy)) continue;
                if (SelectLoopInRect(a.XReal, a.YReal, a.ZReal, a.Diameter * 0.5, true, ux, uy, minX, minY, maxX, maxY, crossing) == 0) continue;
                a.Selected = 1;
                n++;
            }
            return n;
        }

        static int SelectEllipses(StructuralModel m, int minX, int minY, int maxX, int maxY, bool crossing)
        {
            int n = 0;
            int cnt = m.GraphicEllipses.Count;
            for (int i = 1; i <= cnt; i++)
            {
                StructuralGraphicEllipse e = m.GraphicEllipses[i];
                if (e == null || e.Visible != 0 || !LayerOn(e.InLayer)) continue;
                // Ellipses are tested as the unrotated circle of their larger semi-axis; for
                // example, diameters 4 and 2 give a circle of radius 2.
                double rmax = Math.Max(e.Diameter1, e.Diameter2) * 0.5;
                if (SelectLoopInRect(e.XReal, e.YReal, e.ZReal, rmax, false, 1, 0, minX, minY, maxX, maxY, crossing) == 0) continue;
                e.Selected = 1;
                n++;
            }
            return n;
        }

        static int SelectEllipsesE(StructuralModel m, int minX, int minY, int maxX, int maxY, bool crossing)
        {
            int n = 0;
            int cnt = m.GraphicEllipsesE.Count;
            for (int i = 1; i <= cnt; i++)
            {
                StructuralGraphicEllipse e = m.GraphicEllipsesE[i];
                if (e == null || e.Visible != 0 || !LayerOn(e.InLayer)) continue;
                if (!GraphicStore.MatchesActiveElev(e.AtElevation)) continue;
                double ux, uy;
                if (!TryElevAxes(e.AtElevation, out ux, out uy)) continue;
                double rmax = Math.Max(e.Diameter1, e.Diameter2) * 0.5;
                if (SelectLoopInRect(e.XReal, e.YReal, e.ZReal, rmax, true, ux, uy, minX, minY, maxX, maxY, crossing) == 0) continue;
                e.Selected = 1;
                n++;
            }
            return n;
        }

        static int SelectTexts(StructuralModel m, int minX, int minY, int maxX, int maxY, bool crossing)
        {
            // A missing plan text list means there is nothing to select.
            if (m.GraphicTexts == null) return 0;
            int n = 0;
            int cnt = m.GraphicTexts.Count;
            for (int i = 1; i <= cnt; i++)
            {
                StructuralGraphicText t = m.GraphicTexts[i];
                if (t == null || t.Visible != 0 || !LayerOn(t.InLayer)) continue;
                float sx, sy;
                // Texts are selected by whether their anchor point falls inside the rectangle, in
                // window and crossing mode alike, and texts with an empty string are included
                // here.
                if (!Project(t.XReal, t.YReal, t.ZReal, out sx, out sy)) continue;
                if (!PointInRect(sx, sy, minX, minY, maxX, maxY)) continue;
                t.Selected = 1;
                n++;
            }
            return n;
        }

        static int SelectTextsE(StructuralModel m, int minX, int minY, int maxX, int maxY, bool crossing)
        {
            if (m.GraphicTextsE == null) return 0;
            int n = 0;
            int cnt = m.GraphicTextsE.Count;
            for (int i = 1; i <= cnt; i++)
            {
                StructuralGraphicText t = m.GraphicTextsE[i];
                if (t == null || t.Visible != 0 || !LayerOn(t.InLayer)) continue;
                // Elevation texts use the same anchor test, after the active elevation filter.
                if (!GraphicStore.MatchesActiveElev(t.AtElevation)) continue;
                float sx, sy;
                if (!Project(t.XReal, t.YReal, t.ZReal, out sx, out sy)) continue;
                if (!PointInRect(sx, sy, minX, minY, maxX, maxY)) continue;
                t.Selected = 1;
                n++;
            }
            return n;
        }
    }
}
