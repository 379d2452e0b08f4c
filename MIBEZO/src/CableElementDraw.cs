/*
 * Draws cables as polylines over the plan, elevation, 3D and navigation views, draws a dashed
 * preview line while a cable is being placed, and picks cables by click or rectangle. Each view
 * passes its own projection to the shared PaintAll loop. That loop asks CableUi for sampled shape
 * points per cable, projects them, and draws them, using a thicker pen for selected cables and an
 * optional result label. The elevation and navigation projections go through shared AmsDraw
 * fields, so their public painters save and restore those fields around the loop. Picking and
 * rectangle selection use the same plan and elevation projections, and cables are numbered 1 to
 * CableStore.All().Count throughout.
 */
using System;
using System.Drawing;
using MIBEZO.Classes.PlanView;

namespace MIBEZO
{
    /// <summary>
    /// طبقة رسم الكبلات العلوية فوق الكيان الحالي.
    /// </summary>
    public static class CableElementDraw
    {
        /// <summary>
        /// Sample count requested from CableUi.ShapePoints for each drawn cable; the picking and
        /// rectangle code requests 9 instead.
        /// </summary>
        private const int NPts = 21;
        private static readonly Color CableColor = Color.DarkCyan;
        private static readonly Color HiColor = Color.OrangeRed;

        /// <summary>
        /// Any exception from CableStore.Any counts as "no cables", so every painter and selector
        /// returns early instead of throwing inside a paint or mouse handler.
        /// </summary>
        private static bool Active()
        {
            try { return CableStore.Any(); } catch { return false; }
        }

        /// <summary>
        /// Maps a model point to screen coordinates; a false result makes PaintAll skip that whole
        /// cable, though every projection in this class returns true.
        /// </summary>
        private delegate bool Proj(double x, double y, double z, out float sx, out float sy);

        /// <summary>
        /// The filter receives only the first and last shape points, so a cable is kept or dropped
        /// as a whole; a null filter keeps every cable.
        /// </summary>
        private static void PaintAll(Graphics g, Proj proj, Func<double[], double[], bool> filter)
        {
            if (g == null || !Active()) return;
            var ds = CableStore.All();
            CableCaseResult res = null;
            // Results are looked up only when Myglobals.IfAnalysis is 1 and CableUi reports a
            // displayed case; otherwise res stays null, ShapePoints gets null and no labels are
            // drawn.
            bool analysis = Myglobals.IfAnalysis == 1;
            bool deformed = CableUi.IsDeformedDisplay();
            if (analysis)
            {
                string cn; bool cc;
                if (CableUi.DisplayedCase(out cn, out cc)) res = CableResults.Get(cn, cc);
            }
            using (var pen = new Pen(CableColor, 2f))
            using (var hp = new Pen(HiColor, 3f))
            using (var f = new Font("Tahoma", 8f))
            using (var brush = new SolidBrush(Color.DarkSlateGray))
            for (int i = 1; i <= ds.Count; i++)
            {
                double[][] pts = CableUi.ShapePoints(i, res, deformed, NPts);
                if (pts == null) continue;
                if (filter != null && !filter(pts[0], pts[pts.Length - 1])) continue;
                PointF[] sp = new PointF[pts.Length];
                bool ok = true;
                // The loop stops at the first failed projection, and the cable is then skipped, so
                // partly filled point arrays are never drawn.
                for (int k = 0; k < pts.Length && ok; k++)
                {
                    float sx, sy;
                    ok = proj(pts[k][0], pts[k][1], pts[k][2], out sx, out sy);
                    sp[k] = new PointF(sx, sy);
                }
                if (!ok) continue;
                g.DrawLines(CableUi.IsSelected(i) ? hp : pen, sp);
                if (res != null && CableUi.ShowOnViewResultLabels())
                {
                    string txt = CableUi.ResultLabel(res, i);
                    if (!string.IsNullOrEmpty(txt))
                    {
                        // The label is anchored at the middle sample (index 10 of 21 points) and
                        // offset 4 px right and 2 px down from the line.
                        PointF mid = sp[sp.Length / 2];
                        g.DrawString(txt, f, brush, mid.X + 4, mid.Y + 2);
                    }
                }
            }
        }

        private static bool PlanProj(double x, double y, double z, out float sx, out float sy)
        {
            // Screen y grows downward, so model y is subtracted and z is ignored; e.g. startX2d
            // 100, Zoom2d 20, x 2.5 gives sx 150, and startY2d 400, y 1 gives sy 380.
            sx = (float)(Myglobals.startX2d + x * Myglobals.Zoom2d);
            sy = (float)(Myglobals.startY2d - y * Myglobals.Zoom2d);
            return true;
        }

        private static bool ElevProj(double x, double y, double z, out float sx, out float sy)
        {
            // getElevationPoint تضع الإحداثيات في حالة الواجهة - نستهلكها فورا
            AmsDraw.getElevationPoint(x, y, z);
            // Xdouble and Ydouble are read at once, before any later getElevationPoint call
            // overwrites them.
            sx = (float)AmsDraw.Xdouble; sy = (float)AmsDraw.Ydouble;
            return true;
        }

        private static bool View3dProj(double x, double y, double z, out float sx, out float sy)
        {
            // Writes straight into the out parameters, so unlike the elevation and navigation
            // projections it leaves no AmsDraw fields changed.
            AmsDraw.Get3DCoordinateF(x, y, z, out sx, out sy);
            return true;
        }

        private static bool NavProj(double x, double y, double z, out float sx, out float sy)
        {
            // The result arrives in the integer fields Xint and Yint, so navigation coordinates
            // are whole pixels; PaintNav3d restores those fields afterwards.
            AmsDraw.Get3DCoordinateNav(x, y, z);
            sx = AmsDraw.Xint; sy = AmsDraw.Yint;
            return true;
        }

        // ---------------- الطرق العلنية للمناظير ----------------

        public static void PaintPlan()
        {
            // Each missing piece (no cables, no main form, no plan image) ends the call silently
            // before any drawing surface is created.
            if (!Active()) return;
            var mf = MainForm.TryGetMainForm();
            if (mf == null) return;
            var img = MIBEZO.Classes.ViewHosting.ViewRenderTargets.PlanBaseOr(mf).Image;
            if (img == null) return;
            PaintPlan(MIBEZO.Classes.PlanView.PlanVisualStyle.FromPlanImage(img));
        }

        /// <summary>
        /// Only cables that span the active story's level are drawn.
        /// </summary>
        public static void PaintPlan(Graphics g)
        {
            // Plan shows only cables whose end elevations bracket the selected story level within
            // 0.02; e.g. level 3.0 with ends at 0.0 and 3.0 passes (-0.02 to 3.02), while ends at
            // 3.5 and 6.5 fail because 3.0 < 3.48.
            int story = Myglobals.SelectedStory;
            // A missing level table or an out-of-range story index draws nothing in plan.
            if (DROWcls.levelValue == null || story < 0 || story >= DROWcls.levelValue.Length) return;
            double lv = DROWcls.levelValue[story];
            PaintAll(g, PlanProj, (p, q) =>
                !(lv < Math.Min(p[2], q[2]) - 0.02 || lv > Math.Max(p[2], q[2]) + 0.02));
        }

        public static void PaintElev()
        {
            if (!Active()) return;
            var mf = MainForm.TryGetMainForm();
            if (mf == null) return;
            var img = MIBEZO.Classes.ViewHosting.ViewRenderTargets.ElevBaseOr(mf).Image;
            if (img == null) return;
            PaintElev(MIBEZO.Classes.ElevationView.ElevVisualStyle.FromElevImage(img));
        }

        public static void PaintElev(Graphics g)
        {
            // رسم الكبلات يغيّر Xdouble/Ydouble - نحافظ على حالة الكيان الحالي
            double ox = AmsDraw.Xdouble, oy = AmsDraw.Ydouble;
            // The finally block restores the saved fields even if painting throws, so whatever was
            // drawing with them continues from its own values.
            try
            {
                PaintAll(g, ElevProj, null);
            }
            finally
            {
                AmsDraw.Xdouble = ox;
                AmsDraw.Ydouble = oy;
            }
        }

        public static void Paint3d()
        {
            if (!Active()) return;
            var mf = MainForm.TryGetMainForm();
            if (mf == null) return;
            var img = MIBEZO.Classes.ViewHosting.ViewRenderTargets.View3DBaseOr(mf).Image;
            if (img == null) return;
            // The Graphics is created over the 3D base image and disposed as soon as the cables
            // are drawn into it.
            using (var g = Graphics.FromImage(img))
                Paint3d(g);
        }

        public static void Paint3d(Graphics g)
        {
            PaintAll(g, View3dProj, null);
        }

        public static void PaintNav3d(Graphics g)
        {
            // مرجع الملاحة يستعمل Get3DCoordinateNav ويغيّر Xint/Yint
            int ox = AmsDraw.Xint, oy = AmsDraw.Yint;
            // Same save-and-restore pattern as PaintElev, here for the integer fields NavProj
            // overwrites.
            try
            {
                PaintAll(g, NavProj, null);
            }
            finally
            {
                AmsDraw.Xint = ox;
                AmsDraw.Yint = oy;
            }
        }

        /// <summary>Planview cable rubber-band after the first snap (LINE-like preview).</summary>
        public static void PaintPlanRubberBand(Graphics g)
        {
            // Nothing is drawn while Myglobals.TahreekMaskat2d is nonzero, or until both a first
            // point and a current tip are available from CableDrawController.
            if (g == null || Myglobals.TahreekMaskat2d != 0.0) return;
            double fx, fy, fz;
            if (!CableDrawController.TryGetFirstPoint(out fx, out fy, out fz)) return;
            float tx, ty;
            if (!CableDrawController.TryGetPlanRubberTip(out tx, out ty)) return;
            // Anchor uses the same formula as PlanProj, so it matches an undeformed plan drawing.
            float sax = (float)(Myglobals.startX2d + fx * Myglobals.Zoom2d);
            float say = (float)(Myglobals.startY2d - fy * Myglobals.Zoom2d);
            int fj;
            // When the first point is a joint and the deformed display is on, the anchor moves to
            // that joint's displayed position so the dashed line starts where the joint is
            // actually drawn.
            if (CableDrawController.TryGetFirstJoint(out fj) && fj > 0 && CableUi.IsDeformedDisplay())
            {
                sax = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dX(fj);
                say = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplay2dY(fj);
            }
            using (Pen pen = new Pen(HiColor, 2f))
            {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                g.DrawLine(pen, sax, say, tx, ty);
            }
        }

        /// <summary>Elevation cable rubber-band after the first snap.</summary>
        public static void PaintElevRubberBand(Graphics g)
        {
            if (g == null || Myglobals.TahreekMaskatelev != 0.0) return;
            double fx, fy, fz;
            if (!CableDrawController.TryGetFirstPoint(out fx, out fy, out fz)) return;
            float ex, ey;
            if (!CableDrawController.TryGetElevRubberTip(out ex, out ey)) return;
            float aex, aey;
            int fj;
            // Unlike plan, elevation takes the joint's display position whenever a joint is known,
            // whether or not the deformed display is on.
            if (CableDrawController.TryGetFirstJoint(out fj) && fj > 0)
            {
                aex = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevX(fj);
                aey = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetDisplayElevY(fj);
            }
            else
            {
                // Without a joint, the anchor is projected through getElevationPoint, which leaves
                // its result in AmsDraw.Xdouble and AmsDraw.Ydouble.
                AmsDraw.getElevationPoint(fx, fy, fz);
                aex = (float)AmsDraw.Xdouble;
                aey = (float)AmsDraw.Ydouble;
            }
            using (Pen pen = new Pen(HiColor, 2f))
            {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                g.DrawLine(pen, aex, aey, ex, ey);
            }
        }

        // ---------------- الاختيار ----------------

        /// <summary>
        /// المسافة من نقطة الشاشة إلى أقرب خطوط الكبل. الإسقاط المستعمل هو نفسه
        /// إسقاط الرسم.
        /// </summary>
        public static bool TryHitProjected(int screenX, int screenY, bool plan, out int hitIndex)
        {
            // Only segments within 7 screen pixels count; because of <=, a later segment at an
            // equal distance replaces the earlier hit.
            hitIndex = 0;
            if (!Active()) return false;
            float best = 7f;
            int story = Myglobals.SelectedStory;
            // The story filter applies only to plan picking; in elevation storyOk is false and
            // every cable is tested.
            bool storyOk = plan && DROWcls.levelValue != null
                && story >= 0 && story < DROWcls.levelValue.Length;
            double lv = storyOk ? DROWcls.levelValue[story] : 0;
            var ds = CableStore.All();
            for (int i = 1; i <= ds.Count; i++)
            {
                // Picking uses the undeformed shape without results and 9 sample points, giving 8
                // segments per cable to test.
                double[][] pts = CableUi.ShapePoints(i, null, false, 9);
                if (pts == null || pts.Length < 2) continue;
                // كبل خارج الطابق الظاهر - لا يُختار
                if (storyOk && (lv < Math.Min(pts[0][2], pts[pts.Length - 1][2]) - 0.02
                    || lv > Math.Max(pts[0][2], pts[pts.Length - 1][2]) + 0.02))
                    continue;
                for (int k = 0; k < pts.Length - 1; k++)
                {
                    float ax, ay, bx, by;
                    if (plan)
                    {
                        PlanProj(pts[k][0], pts[k][1], pts[k][2], out ax, out ay);
                        PlanProj(pts[k + 1][0], pts[k + 1][1], pts[k + 1][2], out bx, out by);
                    }
                    else
                    {
                        // Elevation picking projects through getElevationPoint, so AmsDraw.Xdouble
                        // and AmsDraw.Ydouble hold the last projected point when this returns.
                        ElevProj(pts[k][0], pts[k][1], pts[k][2], out ax, out ay);
                        ElevProj(pts[k + 1][0], pts[k + 1][1], pts[k + 1][2], out bx, out by);
                    }
                    float d = DistPointToSegment(screenX, screenY, ax, ay, bx, by);
                    if (d <= best) { best = d; hitIndex = i; }
                }
            }
            return hitIndex > 0;
        }

        /// <summary>
        /// Projects P onto AB with parameter t clamped to [0,1], and a near-zero-length segment
        /// measures to A; e.g. A(0,0), B(10,0), P(5,3) gives t 0.5 and distance 3, and P(-4,3)
        /// clamps t to 0 and gives 5.
        /// </summary>
        private static float DistPointToSegment(float px, float py,
            float ax, float ay, float bx, float by)
        {
            float dx = bx - ax, dy = by - ay;
            float len2 = dx * dx + dy * dy;
            float t = len2 < 1e-6f ? 0f : ((px - ax) * dx + (py - ay) * dy) / len2;
            if (t < 0f) t = 0f; else if (t > 1f) t = 1f;
            float ex = ax + t * dx - px, ey = ay + t * dy - py;
            return (float)Math.Sqrt(ex * ex + ey * ey);
        }

        /// <summary>
        /// Toggles the hit cable's selection; the highlight follows a newly selected cable and
        /// clears to 0 when it is deselected. Returns true whenever a cable was hit.
        /// </summary>
        public static bool TrySelectProjected(int screenX, int screenY, bool plan)
        {
            int hit;
            if (!TryHitProjected(screenX, screenY, plan, out hit)) return false;
            bool sel = !CableUi.IsSelected(hit);
            CableUi.SetSelected(hit, sel);
            CableUi.Highlight = sel ? hit : 0;
            return true;
        }

        /// <summary>
        /// تحديد بالمستطيل. window: الكبل بأكمله داخل المستطيل. وإلا يكفي تقاطع
        /// المستطيل مع أي من الخطوط المرسومة.
        /// </summary>
        public static int SelectInPlanRect(int minX, int maxX, int minY, int maxY, bool window)
        {
            // The straight chord between the ends is tested first. Window mode tests only that
            // chord for full containment, while crossing mode falls back to each sampled segment.
            // Matching cables are only ever added to the selection, and the count includes ones
            // that were already selected.
            int n = 0;
            if (!Active()) return 0;
            int story = Myglobals.SelectedStory;
            // Unlike TryHitProjected, the story filter here does not depend on a plan flag, since
            // this method always works in plan.
            bool storyOk = DROWcls.levelValue != null
                && story >= 0 && story < DROWcls.levelValue.Length;
            double lv = storyOk ? DROWcls.levelValue[story] : 0;
            var ds = CableStore.All();
            for (int i = 1; i <= ds.Count; i++)
            {
                double[][] pts = CableUi.ShapePoints(i, null, false, 9);
                if (pts == null || pts.Length < 2) continue;
                if (storyOk && (lv < Math.Min(pts[0][2], pts[pts.Length - 1][2]) - 0.02
                    || lv > Math.Max(pts[0][2], pts[pts.Length - 1][2]) + 0.02))
                    continue;
                float ax, ay, bx, by;
                PlanProj(pts[0][0], pts[0][1], pts[0][2], out ax, out ay);
                PlanProj(pts[pts.Length - 1][0], pts[pts.Length - 1][1],
                    pts[pts.Length - 1][2], out bx, out by);
                bool hit = window
                    ? PlanSelectionRect.SegmentFullyInside(ax, ay, bx, by,
                        minX, maxX, minY, maxY)
                    : PlanSelectionRect.SegmentCrosses(ax, ay, bx, by,
                        minX, maxX, minY, maxY);
                if (!hit && !window)
                {
                    // الشبكة الكاملة إن لم يقطع الوتر المباشر
                    for (int k = 0; k < pts.Length - 1 && !hit; k++)
                    {
                        PlanProj(pts[k][0], pts[k][1], pts[k][2], out ax, out ay);
                        PlanProj(pts[k + 1][0], pts[k + 1][1], pts[k + 1][2], out bx, out by);
                        hit = PlanSelectionRect.SegmentCrosses(ax, ay, bx, by,
                            minX, maxX, minY, maxY);
                    }
                }
                if (!hit) continue;
                CableUi.SetSelected(i, true);
                n++;
            }
            return n;
        }

        /// <summary>Elevation: نفس قواعد window/crossing.</summary>
        public static int SelectInElevRect(int minX, int maxX, int minY, int maxY, bool window)
        {
            // Same window and crossing rules as plan, but with no story filter; ElevProj leaves
            // AmsDraw.Xdouble and AmsDraw.Ydouble changed.
            int n = 0;
            if (!Active()) return 0;
            var ds = CableStore.All();
            for (int i = 1; i <= ds.Count; i++)
            {
                double[][] pts = CableUi.ShapePoints(i, null, false, 9);
                if (pts == null || pts.Length < 2) continue;
                float ax, ay, bx, by;
                ElevProj(pts[0][0], pts[0][1], pts[0][2], out ax, out ay);
                ElevProj(pts[pts.Length - 1][0], pts[pts.Length - 1][1],
                    pts[pts.Length - 1][2], out bx, out by);
                bool hit = window
                    ? PlanSelectionRect.SegmentFullyInside(ax, ay, bx, by,
                        minX, maxX, minY, maxY)
                    : PlanSelectionRect.SegmentCrosses(ax, ay, bx, by,
                        minX, maxX, minY, maxY);
                if (!hit && !window)
                {
                    for (int k = 0; k < pts.Length - 1 && !hit; k++)
                    {
                        ElevProj(pts[k][0], pts[k][1], pts[k][2], out ax, out ay);
                        ElevProj(pts[k + 1][0], pts[k + 1][1], pts[k + 1][2], out bx, out by);
                        hit = PlanSelectionRect.SegmentCrosses(ax, ay, bx, by,
                            minX, maxX, minY, maxY);
                    }
                }
                if (!hit) continue;
                CableUi.SetSelected(i, true);
                n++;
            }
            return n;
        }

        // ---------------- الأيقونة ----------------

        public static Bitmap Icon()
        {
            // Returns the 16-pixel cable drawing icon from the shared menu icon factory.
            return (Bitmap)MenuIconFactory.Get(MenuIconKind.DrawCable, 16);
        }
    }
}
