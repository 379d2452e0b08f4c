/*
 * Routes OpenGL viewport clicks, hover and Enter/Escape keys for the in-scene text tool to the
 * main form. Each entry point fetches the main form and returns false when it is absent or
 * disposed, so false means "not handled". Clicks and hover first turn the screen position into a
 * world point through TryPickPoint. That method tries object snap, then the elevation cut plane,
 * then the selected story's level plane.
 */
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// OpenGL studio hooks for گراف نوشتن (in-scene text).
    /// </summary>
    internal static class GlGraphicTextDraw
    {
        /// <summary>
        /// Any exception while querying the form is swallowed and reported as false, so viewport
        /// input never fails because of this tool.
        /// </summary>
        public static bool IsToolActive()
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                return mf != null && !mf.IsDisposed && mf.IsGraphicTextToolActive();
            }
            catch
            {
                return false;
            }
        }

        public static bool IsPlacing()
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                return mf != null && !mf.IsDisposed && mf.IsGraphicTextPlaceActive();
            }
            catch
            {
                return false;
            }
        }

        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH, Control glHost)
        {
            // Clicks need only the tool to be active, while hover below needs placement to be in
            // progress.
            if (!IsToolActive()) return false;
            var mf = MainForm.TryGetMainForm();
            if (mf == null || mf.IsDisposed) return false;
            if (!TryPickPoint(mouseX, mouseY, viewW, viewH, out var x, out var y, out var z))
                return false;
            return mf.HandleGlGraphicTextClick(x, y, z, glHost, mouseX, mouseY);
        }

        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            var mf = MainForm.TryGetMainForm();
            if (mf == null || mf.IsDisposed) return false;
            if (!mf.IsGraphicTextPlaceActive()) return false;
            // Hover over the text panel is ignored, so moving toward the panel does not drag the
            // placement point.
            if (mf.PointerIsOverGraphicTextPanel()) return false;
            if (!TryPickPoint(mouseX, mouseY, viewW, viewH, out var x, out var y, out var z))
                return false;
            mf.UpdateGlGraphicTextPlace(x, y, z);
            return true;
        }

        public static bool TryCancelOnEscape()
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                return mf != null && !mf.IsDisposed && mf.CancelGraphicTextPlace();
            }
            catch
            {
                return false;
            }
        }

        public static bool TryCommitOnEnter()
        {
            try
            {
                var mf = MainForm.TryGetMainForm();
                return mf != null && !mf.IsDisposed && mf.TryCommitGraphicTextPlace();
            }
            catch
            {
                return false;
            }
        }

        private static bool TryPickPoint(int mouseX, int mouseY, int viewW, int viewH, out double x, out double y, out double z)
        {
            // Out values must be set before the early returns and the calls that may throw.
            z = x = y = 0;
            bool elevationPlace = false;
            try
            {
                var mf = MainForm.TryGetMainForm();
                elevationPlace = (mf != null && !mf.IsDisposed && mf.IsGraphicTextPlaceElevation())
                    || GlExplorerSectionNav.IsElevationExplorerSliceActive;
            }
            catch
            {
            }

            // The snap plane filter is cleared both before and after resolving, so snapping runs
            // unrestricted and leaves no filter behind, even if it throws.
            GlFrameOsnap.ClearPlaneFilter();
            try
            {
                if (GlFrameOsnap.TryResolve(mouseX, mouseY, viewW, viewH, 0, 0, 0, false, out var r)
                    && r.Hit)
                {
                    x = r.X;
                    y = r.Y;
                    z = r.Z;
                    return true;
                }
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
            }

            // In elevation mode the cut plane alone decides the point, with no fallback to the
            // story plane.
            if (elevationPlace)
                return GlExplorerSectionNav.TryRayHitElevationCutPlane(mouseX, mouseY, viewW, viewH, out x, out y, out z);

            var zPlane = 0.0;
            try
            {
                // An in-range story index reads the level array; for example, story 2 with three
                // levels uses levelValue[2]. If both lookups throw, the plane stays at 0.
                if (DROWcls.levelValue != null && Myglobals.SelectedStory >= 0 && Myglobals.SelectedStory < DROWcls.levelValue.Length)
                    zPlane = DROWcls.levelValue[Myglobals.SelectedStory];
                else
                    zPlane = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(Myglobals.SelectedStory);
            }
            catch
            {
            }

            if (!GlPick.TryRayHitDraderexZPlane(mouseX, mouseY, viewW, viewH, zPlane, out x, out y))
                return false;
            // The ray returns only x and y, so z is the plane height.
            z = zPlane;
            return true;
        }
    }
}
