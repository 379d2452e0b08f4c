using System;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Static state for placing pile foundations with the mouse. TryUpdateHover fills the hover
    /// fields, DrawSnapMarkers and TryGetSnapOverlay read them, and TryHandleLeftClick places a
    /// pile at the stored point.
    /// </summary>
    internal static class GlPileFoundationDraw
    {
        /// <summary>
        /// True only while the hover fields below hold a resolved point; ClearHover resets it.
        /// </summary>
        private static bool _hasHover;
        /// <summary>
        /// True when the snap came from model geometry, i.e. a non-empty snap type other than
        /// "WorkPlane".
        /// </summary>
        private static bool _geomSnap;
        private static double _hoverX;
        private static double _hoverY;
        private static double _hoverZ;
        /// <summary>
        /// An empty string means there is no snap type, so TryGetSnapOverlay reports no overlay.
        /// </summary>
        private static string _snapType = string.Empty;
        private static int _snapEntity;
        private static float _snapScreenX;
        private static float _snapScreenY;

        public static bool IsDrawMode
        {
            get { return MIBEZO.Core.Model.PileFoundationPlacement.IsActive && !GlAnalysisDiagram.IsActive; }
        }

        public static bool HasHover
        {
            get { return IsDrawMode && _hasHover; }
        }

        public static void ClearHover()
        {
            _hasHover = false;
            _geomSnap = false;
            _snapType = string.Empty;
            _snapEntity = 0;
            _snapScreenX = _snapScreenY = 0f;
        }

        /// <summary>
        /// The out values are always assigned from the stored fields, even when this returns false,
        /// so callers must check the result first.
        /// </summary>
        public static bool TryGetSnapOverlay(out string legacyType, out int entityIndex, out float screenX, out float screenY)
        {
            legacyType = _snapType;
            entityIndex = _snapEntity;
            screenX = _snapScreenX;
            screenY = _snapScreenY;
            return HasHover && !string.IsNullOrEmpty(_snapType);
        }

        public static void DrawSnapMarkers()
        {
            if (!HasHover)
                return;
            GlSnapMarkers.Draw(_hoverX, _hoverY, _hoverZ, _snapType, _geomSnap);
        }

        public static bool TryCancelDrawOnEscape()
        {
            if (!IsDrawMode)
                return false;
            // Cancel through the main form when it is alive; otherwise only the placement flag is
            // switched off.
            MainForm main = MainForm.TryGetMainForm();
            if (main != null && !main.IsDisposed)
                main.CancelDrawPileFoundation(true);
            else
                MIBEZO.Core.Model.PileFoundationPlacement.IsActive = false;
            ClearHover();
            return true;
        }

        /// <summary>
        /// Returns true when the caller should repaint, either because the hover changed or because
        /// an existing hover was just cleared.
        /// </summary>
        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode || GlAxesAndGrid.IsViewInteracting || Myglobals.TahreekMaskat3d != 0)
            {
                // Returning the previous flag means the view repaints once to erase the old
                // marker, then reports no change while hover stays off.
                bool had = _hasHover;
                ClearHover();
                return had;
            }

            GlFrameOsnap.Result r;
            // The plane filter is cleared before the work plane is applied and again in the
            // finally block, so a failed pick never leaves the filter set.
            GlFrameOsnap.ClearPlaneFilter();
            GlFrameOsnap.TryApplyActiveDrawWorkPlane();
            bool ok;
            try
            {
                // Object snapping is tried first; a free pick on the active work plane is the
                // fallback.
                ok = GlFrameOsnap.TryResolve(mouseX, mouseY, viewW, viewH, 0, 0, 0,
                    false, out r);
                if (!ok)
                    ok = GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out r);
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
            }
            if (!ok)
            {
                bool had = _hasHover;
                ClearHover();
                return had;
            }

            string legacy = r.LegacyType ?? string.Empty;
            bool geom = !string.IsNullOrEmpty(legacy) && legacy != "WorkPlane";
            // Coordinates are compared with a 1e-6 tolerance, so moving X from 1.0 to 1.0000005
            // alone is not a change. Screen positions are stored but never compared.
            bool changed = !_hasHover
                           || _geomSnap != geom
                           || Math.Abs(_hoverX - r.X) > 1e-6
                           || Math.Abs(_hoverY - r.Y) > 1e-6
                           || Math.Abs(_hoverZ - r.Z) > 1e-6
                           || _snapType != legacy
                           || _snapEntity != r.EntityIndex;
            _hasHover = true;
            _geomSnap = geom;
            _hoverX = r.X;
            _hoverY = r.Y;
            _hoverZ = r.Z;
            _snapType = legacy;
            _snapEntity = r.EntityIndex;
            _snapScreenX = r.ScreenX;
            _snapScreenY = r.ScreenY;
            return changed;
        }

        /// <summary>
        /// Returns true whenever draw mode is on, so the click is consumed even when analysis or a
        /// block stops the placement.
        /// </summary>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode)
                return false;
            if (Myglobals.IfAnalysis != 0 || Myglobals.StructureIsBlocked != 0)
                return true;

            TryUpdateHover(mouseX, mouseY, viewW, viewH);
            // If the hover update found nothing, a free pick is tried once more, with the same
            // filter handling as in TryUpdateHover.
            if (!_hasHover)
            {
                GlFrameOsnap.ClearPlaneFilter();
                GlFrameOsnap.TryApplyActiveDrawWorkPlane();
                try
                {
                    GlFrameOsnap.Result snap;
                    if (!GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out snap))
                        return true;
                    _hasHover = true;
                    _geomSnap = !string.IsNullOrEmpty(snap.LegacyType) && snap.LegacyType != "WorkPlane";
                    _hoverX = snap.X;
                    _hoverY = snap.Y;
                    _hoverZ = snap.Z;
                    _snapType = snap.LegacyType ?? string.Empty;
                    _snapEntity = snap.EntityIndex;
                    _snapScreenX = snap.ScreenX;
                    _snapScreenY = snap.ScreenY;
                }
                finally
                {
                    GlFrameOsnap.ClearPlaneFilter();
                }
            }
            string msg;
            // PlaceAt works on the stored hover point. Only the "shell" failure message is shown
            // to the user; other failures are silent, but the click is still consumed.
            if (!MIBEZO.Core.Model.PileFoundationPlacement.PlaceAt(_hoverX, _hoverY, _hoverZ, out msg))
            {
                if (msg == "shell")
                {
                    UiLang.MsgInfo(
                        "A pile cap already occupies this point.",
                        "توجد قبعة عند هذه النقطة.",
                        "Ростверк уже есть в этой точке.");
                }
                return true;
            }

            // The hover is cleared before refreshing, so the marker from the placed point is not
            // redrawn.
            ClearHover();
            try
            {
                MainForm main = MainForm.TryGetMainForm();
                if (main != null && !main.IsDisposed)
                {
                    try { RenderForm.RefreshAllOpenAfterModelChange(); }
                    catch { }
                    // If scheduling the deferred refresh throws, the 2D, 3D and elevation views
                    // are rendered directly and the temp files are rebuilt.
                    try { RenderForm.ScheduleDeferredGdiViewsRefresh(); }
                    catch
                    {
                        DROWcls d = new DROWcls();
                        d.Render2d();
                        d.Render3d();
                        d.Renderelev();
                        main.MakeTempFiles(false);
                    }
                }
                else
                {
                    try { RenderForm.RefreshAllOpenAfterModelChange(); }
                    catch { }
                }
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// A right click ends placement exactly as Escape does.
        /// </summary>
        public static bool TryHandleRightClick()
        {
            if (!IsDrawMode)
                return false;
            return TryCancelDrawOnEscape();
        }
    }
}
