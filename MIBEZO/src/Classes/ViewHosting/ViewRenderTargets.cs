/*
 * Resolves which PictureBox each rendering path draws into for the plan, 3D and elevation views.
 * Each ...Or method checks three sources in order. First is an explicitly bound box in the static
 * properties. Next, when document views are enabled, is the active hosted viewport from
 * DocumentViewService. Last is a fixed PictureBox on the MainForm passed in. BindViewport fills
 * the property pair for one viewport kind, so after a bind the first source wins and that method
 * stops consulting the service or the form. The properties are static, so every caller shares
 * them.
 */
using System.Windows.Forms;

namespace MIBEZO.Classes.ViewHosting
{
    /// <summary>
    /// Holds the PictureBox receivers for plan / 3D / elevation rendering.
    /// </summary>
    public static class ViewRenderTargets
    {
        /// <summary>
        /// When non-null these take precedence over both the hosted viewport and the form's boxes;
        /// BindViewport below sets them in base/overlay pairs.
        /// </summary>
        public static PictureBox PlanBase { get; set; }
        public static PictureBox PlanOverlay { get; set; }
        public static PictureBox View3DBase { get; set; }
        public static PictureBox View3DOverlay { get; set; }
        public static PictureBox ElevBase { get; set; }
        public static PictureBox ElevOverlay { get; set; }

        public static PictureBox PlanBaseOr(MainForm f)
        {
            if (PlanBase != null) return PlanBase;
            // With document views enabled the form's boxes are never used: if there is no active
            // plan viewport the result is null, not pictureBox1.
            if (DocumentViewService.DocumentViewsEnabled)
            {
                var hosted = DocumentViewService.GetActivePlanViewport();
                return hosted?.BaseBox;
            }
            // Reached only with document views disabled; a null form also yields null.
            return f?.pictureBox1;
        }

        public static PictureBox PlanOverlayOr(MainForm f)
        {
            if (PlanOverlay != null) return PlanOverlay;
            if (DocumentViewService.DocumentViewsEnabled)
            {
                var hosted = DocumentViewService.GetActivePlanViewport();
                return hosted?.OverlayBox;
            }
            return f?.pictureBox3;
        }

        public static PictureBox View3DBaseOr(MainForm f)
        {
            if (View3DBase != null) return View3DBase;
            if (DocumentViewService.DocumentViewsEnabled)
            {
                var hosted = DocumentViewService.GetActiveView3DViewport();
                return hosted?.BaseBox;
            }
            return f?.pictureBox2;
        }

        public static PictureBox View3DOverlayOr(MainForm f)
        {
            if (View3DOverlay != null) return View3DOverlay;
            if (DocumentViewService.DocumentViewsEnabled)
            {
                var hosted = DocumentViewService.GetActiveView3DViewport();
                return hosted?.OverlayBox;
            }
            return f?.pictureBox4;
        }

        public static PictureBox ElevBaseOr(MainForm f)
        {
            if (ElevBase != null) return ElevBase;
            if (DocumentViewService.DocumentViewsEnabled)
            {
                var hosted = DocumentViewService.GetActiveElevViewport();
                return hosted?.BaseBox;
            }
            return f?.pictureBox5;
        }

        public static PictureBox ElevOverlayOr(MainForm f)
        {
            if (ElevOverlay != null) return ElevOverlay;
            if (DocumentViewService.DocumentViewsEnabled)
            {
                var hosted = DocumentViewService.GetActiveElevViewport();
                return hosted?.OverlayBox;
            }
            return f?.pictureBox6;
        }

        /// <summary>
        /// Overwrites only the pair for the viewport's kind, so the other kinds keep their earlier
        /// binding. Kinds not listed in the switch change nothing. A null viewport is ignored, but
        /// a viewport whose Session is still null throws here.
        /// </summary>
        public static void BindViewport(ViewportControl vp)
        {
            if (vp == null) return;
            switch (vp.Session.Kind)
            {
                case ViewKind.Plan:
                    PlanBase = vp.BaseBox;
                    PlanOverlay = vp.OverlayBox;
                    break;
                case ViewKind.View3D:
                    View3DBase = vp.BaseBox;
                    View3DOverlay = vp.OverlayBox;
                    break;
                case ViewKind.Elev:
                    ElevBase = vp.BaseBox;
                    ElevOverlay = vp.OverlayBox;
                    break;
            }
        }
    }
}
