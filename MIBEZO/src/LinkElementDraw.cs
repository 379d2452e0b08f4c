/*
 * Draws link elements from LinkElementStoreAccess in the plan, elevation, 3D and navigation 3D
 * views, and draws the dashed rubber band of a link being placed by LinkDrawController. It also
 * hit-tests links and selects them by rectangle in plan and elevation, by projecting their end
 * joints to screen pixels. Every pass walks the store from 1 to Count, skipping entries that are
 * missing, null or have a nonzero Visible value, as well as links whose ends fail TryEnds. Plan
 * painting, and plan picking when a story level is valid, also require the link's Z range to reach
 * the selected story level within a tolerance of 0.02.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using MIBEZO.Classes;
using MIBEZO.Classes.ElevationView;
using MIBEZO.Classes.PlanView;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public static class LinkElementDraw
    {
        /// <summary>
        /// Pen colour for unselected links, drawn 2 px wide and dashed.
        /// </summary>
        private static readonly Color LinkColor = Color.DarkMagenta;

        /// <summary>
        /// Pen colour for selected links (2.5 px solid) and for rubber bands (2 px dashed).
        /// </summary>
        private static readonly Color SelectedColor = Color.Magenta;

        /// <summary>
        /// Draws onto the main form's plan base image through the graphics set up by
        /// PlanVisualStyle.FromPlanImage; does nothing when there is no form or image.
        /// </summary>
        public static void PaintPlan()
        {
            MainForm mainForm = MainForm.TryGetMainForm();
            if (mainForm == null)
            {
                return;
            }

            Image image = ViewRenderTargets.PlanBaseOr(mainForm).Image;
            if (image == null)
            {
                return;
            }

            Graphics g = PlanVisualStyle.FromPlanImage(image);
            PaintPlan(g);
        }

        public static void PaintPlan(Graphics g)
        {
            if (g == null)
            {
                return;
            }

            // Without a valid selected story level there is no level to compare against, so
            // nothing is drawn.
            int storyIndex = Myglobals.SelectedStory;
            if (DROWcls.levelValue == null || storyIndex < 0 || storyIndex >= DROWcls.levelValue.Length)
            {
                return;
            }

            double planZ = DROWcls.levelValue[storyIndex];
            if (LinkElementStoreAccess.Count > 0)
            {
                using (Pen normal = new Pen(LinkColor, 2f))
                using (Pen sel = new Pen(SelectedColor, 2.5f))
                {
                    // Only the normal pen is dashed, so selected links show as solid and slightly
                    // wider.
                    normal.DashStyle = DashStyle.Dash;
                    // Store indices are 1-based, so the loop runs from 1 to Count inclusive.
                    for (int i = 1; i <= LinkElementStoreAccess.Count; i++)
                    {
                        StructuralLinkElement le;
                        // Only entries whose Visible equals 0 are drawn; every other loop in this
                        // class uses the same filter.
                        if (!LinkElementStoreAccess.TryGet(i, out le) || le == null || le.Visible != 0)
                        {
                            continue;
                        }

                        int j1;
                        int j2;
                        if (!TryEnds(le, out j1, out j2))
                        {
                            continue;
                        }

                        double z1 = StructuralModelAnalysisBridge.GetZ(j1);
                        double z2 = StructuralModelAnalysisBridge.GetZ(j2);
                        // Keeps links whose Z range spans the story level, with a tolerance of
                        // 0.02. Example: ends at Z 3.0 and 6.0 show on levels 3.0, 4.5 and 6.01,
                        // but not on 6.05.
                        if (planZ < Math.Min(z1, z2) - 0.02 || planZ > Math.Max(z1, z2) + 0.02)
                        {
                            continue;
                        }

                        // World X,Y become plan pixels as origin plus scaled coordinate, with Y
                        // subtracted because screen Y points down; PlanPoint uses the same
                        // formula.
                        float x1 = (float)(Myglobals.startX2d + StructuralModelAnalysisBridge.GetX(j1) *
                                           Myglobals.Zoom2d);
                        float y1 = (float)(Myglobals.startY2d - StructuralModelAnalysisBridge.GetY(j1) *
                                           Myglobals.Zoom2d);

                        float x2 = (float)(Myglobals.startX2d + StructuralModelAnalysisBridge.GetX(j2) *
                                           Myglobals.Zoom2d);
                        float y2 = (float)(Myglobals.startY2d - StructuralModelAnalysisBridge.GetY(j2) *
                                           Myglobals.Zoom2d);

                        // A Selected value of exactly 1 picks the selected pen; any other value
                        // uses the normal pen.
                        DrawSegmentOrTick(g, le.Selected == 1 ? sel : normal, x1, y1, x2, y2);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the pending link from its first point to the current plan tip; it is skipped while
        /// Myglobals.TahreekMaskat2d is nonzero, or when there is no first point or no tip.
        /// </summary>
        public static void PaintPlanRubberBand(Graphics g)
        {
            if (g == null || Myglobals.TahreekMaskat2d != 0.0)
            {
                return;
            }

            double fx;
            double fy;
            double fz;
            if (!LinkDrawController.TryGetFirstPoint(out fx, out fy, out fz))
            {
                return;
            }

            float tipX;
            float tipY;
            if (!LinkDrawController.TryGetPlanRubberTip(out tipX, out tipY))
            {
                return;
            }

            // The start is always projected from world coordinates with the plan formula, whereas
            // the elevation band may use a chain start joint's display position.
            float x1 = (float)(Myglobals.startX2d + fx * Myglobals.Zoom2d);
            float y1 = (float)(Myglobals.startY2d - fy * Myglobals.Zoom2d);
            using (Pen pen = new Pen(SelectedColor, 2f) { DashStyle = DashStyle.Dash })
            {
                g.DrawLine(pen, x1, y1, tipX, tipY);
            }
        }

        /// <summary>
        /// Elevation counterpart of PaintPlan(), drawing through ElevVisualStyle.FromElevImage onto
        /// the elevation base image.
        /// </summary>
        public static void PaintElev()
        {
            MainForm mainForm = MainForm.TryGetMainForm();
            if (mainForm == null)
            {
                return;
            }

            Image image = ViewRenderTargets.ElevBaseOr(mainForm).Image;
            if (image == null)
            {
                return;
            }

            Graphics g = ElevVisualStyle.FromElevImage(image);
            PaintElev(g);
        }

        /// <summary>
        /// No story filter applies in elevation; end positions come from the bridge's elevation
        /// display coordinates.
        /// </summary>
        public static void PaintElev(Graphics g)
        {
            if (g == null)
            {
                return;
            }

            if (LinkElementStoreAccess.Count > 0)
            {
                using (Pen normal = new Pen(LinkColor, 2f))
                using (Pen sel = new Pen(SelectedColor, 2.5f))
                {
                    normal.DashStyle = DashStyle.Dash;
                    for (int i = 1; i <= LinkElementStoreAccess.Count; i++)
                    {
                        StructuralLinkElement le;
                        if (!LinkElementStoreAccess.TryGet(i, out le) || le == null || le.Visible != 0)
                        {
                            continue;
                        }

                        int j1;
                        int j2;
                        if (!TryEnds(le, out j1, out j2))
                        {
                            continue;
                        }

                        float x1 = StructuralModelAnalysisBridge.GetDisplayElevX(j1);
                        float y1 = StructuralModelAnalysisBridge.GetDisplayElevY(j1);
                        float x2 = StructuralModelAnalysisBridge.GetDisplayElevX(j2);
                        float y2 = StructuralModelAnalysisBridge.GetDisplayElevY(j2);

                        DrawSegmentOrTick(g, le.Selected == 1 ? sel : normal, x1, y1, x2, y2);
                    }
                }
            }
        }

        /// <summary>
        /// Elevation rubber band, gated by Myglobals.TahreekMaskatelev, the first point and the
        /// elevation tip.
        /// </summary>
        public static void PaintElevRubberBand(Graphics g)
        {
            if (g == null || Myglobals.TahreekMaskatelev != 0.0)
            {
                return;
            }

            double fx;
            double fy;
            double fz;
            if (!LinkDrawController.TryGetFirstPoint(out fx, out fy, out fz))
            {
                return;
            }

            float tipX;
            float tipY;
            if (!LinkDrawController.TryGetElevRubberTip(out tipX, out tipY))
            {
                return;
            }

            float x1;
            float y1;
            int startJ;
            // A positive chain start joint supplies its display position. Otherwise the first
            // point is projected by AmsDraw.getElevationPoint, whose result is read back from
            // AmsDraw.Xdouble/Ydouble right after the call.
            if (LinkDrawController.TryGetChainStart(out startJ) && startJ > 0)
            {
                x1 = StructuralModelAnalysisBridge.GetDisplayElevX(startJ);
                y1 = StructuralModelAnalysisBridge.GetDisplayElevY(startJ);
            }
            else
            {
                AmsDraw.getElevationPoint(fx, fy, fz);
                x1 = (float)AmsDraw.Xdouble;
                y1 = (float)AmsDraw.Ydouble;
            }

            using (Pen pen = new Pen(SelectedColor, 2f) { DashStyle = DashStyle.Dash })
            {
                g.DrawLine(pen, x1, y1, tipX, tipY);
            }
        }

        /// <summary>
        /// Unlike the plan and elevation variants, this creates a plain Graphics on the 3D base
        /// image and disposes of it after drawing.
        /// </summary>
        public static void Paint3d()
        {
            MainForm mainForm = MainForm.TryGetMainForm();
            if (mainForm == null)
            {
                return;
            }

            Image image = ViewRenderTargets.View3DBaseOr(mainForm).Image;
            if (image == null)
            {
                return;
            }

            using (Graphics g = Graphics.FromImage(image))
            {
                Paint3d(g);
            }
        }

        /// <summary>
        /// Uses the bridge's 3D display positions, with no level filter.
        /// </summary>
        public static void Paint3d(Graphics g)
        {
            if (g == null || LinkElementStoreAccess.Count <= 0)
            {
                return;
            }

            using (Pen normal = new Pen(LinkColor, 2f))
            using (Pen sel = new Pen(SelectedColor, 2.5f))
            {
                normal.DashStyle = DashStyle.Dash;
                for (int i = 1; i <= LinkElementStoreAccess.Count; i++)
                {
                    StructuralLinkElement le;
                    if (!LinkElementStoreAccess.TryGet(i, out le) || le == null || le.Visible != 0)
                    {
                        continue;
                    }

                    int j1;
                    int j2;
                    if (!TryEnds(le, out j1, out j2))
                    {
                        continue;
                    }

                    float x1 = StructuralModelAnalysisBridge.GetDisplay3dX(j1);
                    float y1 = StructuralModelAnalysisBridge.GetDisplay3dY(j1);
                    float x2 = StructuralModelAnalysisBridge.GetDisplay3dX(j2);
                    float y2 = StructuralModelAnalysisBridge.GetDisplay3dY(j2);

                    DrawSegmentOrTick(g, le.Selected == 1 ? sel : normal, x1, y1, x2, y2);
                }
            }
        }

        /// <summary>
        /// Projects each end through AmsDraw.Get3DCoordinateNav, whose result is read from
        /// AmsDraw.Xint/Yint. The second call overwrites those fields, so x1 and y1 are copied
        /// before the second end is projected.
        /// </summary>
        public static void PaintNav3d(Graphics g)
        {
            if (g == null || LinkElementStoreAccess.Count <= 0)
            {
                return;
            }

            using (Pen normal = new Pen(LinkColor, 2f))
            using (Pen sel = new Pen(SelectedColor, 2.5f))
            {
                normal.DashStyle = DashStyle.Dash;
                for (int i = 1; i <= LinkElementStoreAccess.Count; i++)
                {
                    StructuralLinkElement le;
                    if (!LinkElementStoreAccess.TryGet(i, out le) || le == null || le.Visible != 0)
                    {
                        continue;
                    }

                    int j1;
                    int j2;
                    if (!TryEnds(le, out j1, out j2))
                    {
                        continue;
                    }

                    AmsDraw.Get3DCoordinateNav(
                        StructuralModelAnalysisBridge.GetX(j1),
                        StructuralModelAnalysisBridge.GetY(j1),
                        StructuralModelAnalysisBridge.GetZ(j1));
                    float x1 = AmsDraw.Xint;
                    float y1 = AmsDraw.Yint;

                    AmsDraw.Get3DCoordinateNav(
                        StructuralModelAnalysisBridge.GetX(j2),
                        StructuralModelAnalysisBridge.GetY(j2),
                        StructuralModelAnalysisBridge.GetZ(j2));
                    float x2 = AmsDraw.Xint;
                    float y2 = AmsDraw.Yint;

                    DrawSegmentOrTick(g, le.Selected == 1 ? sel : normal, x1, y1, x2, y2);
                }
            }
        }

        /// <summary>
        /// Always returns true; it projects with the same origin and zoom as PaintPlan.
        /// </summary>
        private static bool PlanPoint(int joint, out float x, out float y)
        {
            x = (float)(Myglobals.startX2d + StructuralModelAnalysisBridge.GetX(joint) * Myglobals.Zoom2d);
            y = (float)(Myglobals.startY2d - StructuralModelAnalysisBridge.GetY(joint) * Myglobals.Zoom2d);
            return true;
        }

        /// <summary>
        /// Always returns true; it reads the bridge's elevation display position.
        /// </summary>
        private static bool ElevPoint(int joint, out float x, out float y)
        {
            x = StructuralModelAnalysisBridge.GetDisplayElevX(joint);
            y = StructuralModelAnalysisBridge.GetDisplayElevY(joint);
            return true;
        }

        /// <summary>
        /// Finds the visible link nearest the screen point within 7 pixels. Because the comparison
        /// is &lt;=, a later link at an equal distance replaces an earlier one. Plan mode applies
        /// the story Z filter only when a valid level exists; elevation mode never filters by Z.
        /// </summary>
        public static bool TryHitProjected(int screenX, int screenY, bool plan, out int hitIndex)
        {
            hitIndex = 0;
            // Pick radius in pixels; it shrinks to each new best distance, so only closer or
            // equally close links can replace the current hit.
            float best = 7f;
            int storyIndex = Myglobals.SelectedStory;
            double planZ = 0.0;
            bool usePlanZ = plan && DROWcls.levelValue != null && storyIndex >= 0 &&
                            storyIndex < DROWcls.levelValue.Length;
            if (usePlanZ)
            {
                planZ = DROWcls.levelValue[storyIndex];
            }

            for (int i = 1; i <= LinkElementStoreAccess.Count; i++)
            {
                StructuralLinkElement le;
                if (!LinkElementStoreAccess.TryGet(i, out le) || le == null || le.Visible != 0)
                {
                    continue;
                }

                int j1;
                int j2;
                if (!TryEnds(le, out j1, out j2))
                {
                    continue;
                }

                if (usePlanZ)
                {
                    double z1 = StructuralModelAnalysisBridge.GetZ(j1);
                    double z2 = StructuralModelAnalysisBridge.GetZ(j2);
                    if (planZ < Math.Min(z1, z2) - 0.02 || planZ > Math.Max(z1, z2) + 0.02)
                    {
                        continue;
                    }
                }

                float ax;
                float ay;
                float bx;
                float by;
                if (plan)
                {
                    PlanPoint(j1, out ax, out ay);
                    PlanPoint(j2, out bx, out by);
                }
                else
                {
                    ElevPoint(j1, out ax, out ay);
                    ElevPoint(j2, out bx, out by);
                }

                // Distance to the clamped segment, not to the infinite line, so points beyond an
                // end measure to that end.
                float d = DistPointToSegment(screenX, screenY, ax, ay, bx, by);
                if (d <= best)
                {
                    best = d;
                    hitIndex = i;
                }
            }

            return hitIndex > 0;
        }

        /// <summary>
        /// Toggles the hit link: one already at selectValue becomes 0, otherwise it takes
        /// selectValue. Returns true even when the toggle deselects.
        /// </summary>
        public static bool TrySelectProjected(int screenX, int screenY, int selectValue, bool plan)
        {
            int idx;
            StructuralLinkElement le;
            if (!TryHitProjected(screenX, screenY, plan, out idx) ||
                !LinkElementStoreAccess.TryGet(idx, out le) || le == null)
            {
                return false;
            }

            le.Selected = le.Selected == selectValue ? 0 : selectValue;
            return true;
        }

        /// <summary>
        /// Window mode requires the whole segment to lie inside the rectangle, while crossing mode
        /// accepts any intersection. Each hit gets Selected 1 and is never cleared here, and the
        /// return value counts the links marked. Unlike PaintPlan, an invalid story level turns off
        /// the Z filter instead of skipping every link.
        /// </summary>
        public static int SelectInPlanRect(int minX, int maxX, int minY, int maxY, bool window)
        {
            int n = 0;
            int storyIndex = Myglobals.SelectedStory;
            bool usePz = DROWcls.levelValue != null && storyIndex >= 0 && storyIndex < DROWcls.levelValue.Length;
            double planZ = usePz ? DROWcls.levelValue[storyIndex] : 0.0;
            for (int i = 1; i <= LinkElementStoreAccess.Count; i++)
            {
                StructuralLinkElement le;
                if (!LinkElementStoreAccess.TryGet(i, out le) || le == null || le.Visible != 0)
                {
                    continue;
                }

                int j1;
                int j2;
                if (!TryEnds(le, out j1, out j2))
                {
                    continue;
                }

                if (usePz)
                {
                    double z1 = StructuralModelAnalysisBridge.GetZ(j1);
                    double z2 = StructuralModelAnalysisBridge.GetZ(j2);
                    if (planZ < Math.Min(z1, z2) - 0.02 || planZ > Math.Max(z1, z2) + 0.02)
                    {
                        continue;
                    }
                }

                float x1;
                float y1;
                float x2;
                float y2;
                PlanPoint(j1, out x1, out y1);
                PlanPoint(j2, out x2, out y2);
                bool hit = window
                    ? PlanSelectionRect.SegmentFullyInside(x1, y1, x2, y2, minX, maxX, minY, maxY)
                    : PlanSelectionRect.SegmentCrosses(x1, y1, x2, y2, minX, maxX, minY, maxY);
                if (!hit)
                {
                    continue;
                }

                le.Selected = 1;
                n++;
            }

            return n;
        }

        /// <summary>
        /// Elevation counterpart with no Z filter; the PlanSelectionRect tests are applied to
        /// elevation screen coordinates.
        /// </summary>
        public static int SelectInElevRect(int minX, int maxX, int minY, int maxY, bool window)
        {
            int n = 0;
            for (int i = 1; i <= LinkElementStoreAccess.Count; i++)
            {
                StructuralLinkElement le;
                if (!LinkElementStoreAccess.TryGet(i, out le) || le == null || le.Visible != 0)
                {
                    continue;
                }

                int j1;
                int j2;
                if (!TryEnds(le, out j1, out j2))
                {
                    continue;
                }

                float x1;
                float y1;
                ElevPoint(j1, out x1, out y1);
                float x2;
                float y2;
                ElevPoint(j2, out x2, out y2);
                bool hit = window
                    ? PlanSelectionRect.SegmentFullyInside(x1, y1, x2, y2, minX, maxX, minY, maxY)
                    : PlanSelectionRect.SegmentCrosses(x1, y1, x2, y2, minX, maxX, minY, maxY);
                if (!hit)
                {
                    continue;
                }

                le.Selected = 1;
                n++;
            }

            return n;
        }

        /// <summary>
        /// Valid ends are two distinct joint numbers between 1 and the current joint count. The
        /// outputs are written even when the check fails.
        /// </summary>
        private static bool TryEnds(StructuralLinkElement link, out int j1, out int j2)
        {
            j1 = link.JointI;
            j2 = link.JointJ;
            int nj = StructuralModelAnalysisBridge.GetJointCount();
            return j1 >= 1 && j2 >= 1 && j1 <= nj && j2 <= nj && j1 != j2;
        }

        /// <summary>
        /// Segments shorter than 2 pixels (squared length under 4) would barely show, so a 10-pixel
        /// cross is drawn at the first end instead. Example: ends 1 px apart give 1 &lt; 4, so a
        /// cross is drawn.
        /// </summary>
        private static void DrawSegmentOrTick(Graphics g, Pen pen, float x1, float y1, float x2, float y2)
        {
            float dx = x2 - x1;
            float dy = y2 - y1;
            if (dx * dx + dy * dy < 4f)
            {
                g.DrawLine(pen, x1 - 5f, y1, x1 + 5f, y1);
                g.DrawLine(pen, x1, y1 - 5f, x1, y1 + 5f);
            }
            else
            {
                g.DrawLine(pen, x1, y1, x2, y2);
            }
        }

        /// <summary>
        /// Projects P onto AB, clamps the parameter t to [0,1] and returns the distance to that
        /// point; a degenerate segment (squared length under 1e-6) uses t = 0, which measures to A.
        /// Example: A(0,0), B(10,0), P(15,3) gives t = 1.5, clamped to 1, and a distance to (10,0)
        /// of sqrt(25 + 9), about 5.83.
        /// </summary>
        private static float DistPointToSegment(float px, float py, float ax, float ay, float bx, float by)
        {
            float dx = bx - ax;
            float dy = by - ay;
            float len2 = dx * dx + dy * dy;
            float t = len2 < 1e-6f ? 0f : ((px - ax) * dx + (py - ay) * dy) / len2;
            if (t < 0f)
            {
                t = 0f;
            }
            else if (t > 1f)
            {
                t = 1f;
            }

            float ex = ax + t * dx - px;
            float ey = ay + t * dy - py;
            return (float)Math.Sqrt(ex * ex + ey * ey);
        }

        /// <summary>
        /// 16-pixel menu icon from MenuIconFactory's DrawLink entry.
        /// </summary>
        public static Bitmap Icon()
        {
            return (Bitmap)MenuIconFactory.Get(MenuIconKind.DrawLink, 16);
        }
    }
}
