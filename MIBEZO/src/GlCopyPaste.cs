/*
 * Drives point picking in the 3D OpenGL viewport while the structural copy/paste tool runs. Mouse
 * moves feed TryUpdateHover. It tries a geometry snap, falls back to a free pick on the work
 * plane, and caches the result in static fields. Draw, DrawSnapMarkers and the overlay getters all
 * read that cache. TryHandleLeftClick refreshes the cache and then passes the hovered world point
 * to StructuralCopyPaste. That point becomes the insert point when PasteVariable is 1, or the base
 * point when it is 2 or 3. All state is static, so one viewport session is tracked at a time.
 */
using System;
using System.Windows.Forms;
using Tao.OpenGl;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>Copy/paste point picking on the 3D OpenGL viewport (not 2D screen overlays).</summary>
    internal static class GlCopyPaste
    {
        /// <summary>
        /// Preview line colour. Draw also reuses LineB (0.95) as the line's alpha.
        /// </summary>
        private const float LineR = 0f;
        private const float LineG = 0.85f;
        private const float LineB = 0.95f;

        /// <summary>
        /// True only while the cached hover point below comes from a successful snap or free pick.
        /// ClearHoverPreview resets it.
        /// </summary>
        private static bool _hasHover;
        /// <summary>
        /// True when the cached snap hit model geometry rather than the plain work plane. It
        /// decides how GlSnapMarkers draws the marker.
        /// </summary>
        private static bool _geomSnap;
        private static double _hoverX, _hoverY, _hoverZ;
        private static string _snapType = string.Empty;
        private static int _snapEntity;
        /// <summary>
        /// Screen position reported by the snap, used to place the 2D snap and hint overlays.
        /// </summary>
        private static float _snapScreenX, _snapScreenY;

        public static bool IsActive
        {
            get { return StructuralCopyPaste.IsActive; }
        }

        public static bool HasHover
        {
            // Stored hover data is ignored once the copy/paste tool is no longer active, even if
            // it has not been cleared yet.
            get { return IsActive && _hasHover; }
        }

        public static void ClearHoverPreview()
        {
            _hasHover = false;
            _geomSnap = false;
            _snapType = string.Empty;
            _snapEntity = 0;
            _snapScreenX = _snapScreenY = 0f;
        }

        public static bool TryGetSnapOverlay(out string legacyType, out int entityIndex, out float screenX, out float screenY)
        {
            // The out values are always filled from the cache. Callers should use them only when
            // the method returns true.
            legacyType = _snapType;
            entityIndex = _snapEntity;
            screenX = _snapScreenX;
            screenY = _snapScreenY;
            // Needs a snap type as well as a hover point, so a hover with an empty type shows no
            // snap overlay.
            return HasHover && !string.IsNullOrEmpty(_snapType);
        }

        public static bool TryGetHintScreen(out float screenX, out float screenY)
        {
            screenX = _snapScreenX;
            screenY = _snapScreenY;
            return HasHover;
        }

        /// <summary>Cancels the active copy/paste tool on Escape (GL viewport only).</summary>
        public static bool TryCancelOnEscape()
        {
            // Returns false when the tool is inactive so the caller can give Escape another
            // meaning.
            if (!IsActive)
                return false;
            ClearHoverPreview();
            try
            {
                // The form's own cancel is preferred. If the form is gone or throws, the tool is
                // cancelled directly so Escape never leaves it half active.
                MainForm f = MainForm.TryGetMainForm();
                if (f != null && !f.IsDisposed)
                    f.CancelStructuralCopyPaste();
                else
                    StructuralCopyPaste.Cancel();
            }
            catch
            {
                StructuralCopyPaste.Cancel();
            }
            return true;
        }

        public static void ActivatePasteMode(int viewW, int viewH)
        {
            // Only insert-point mode (PasteVariable 1) with a non-empty viewport is handled, and
            // only after a paste preview exists.
            if (Myglobals.PasteVariable != 1 || viewW <= 0 || viewH <= 0)
                return;
            StructuralCopyPaste.EnsurePastePreview();
            if (!StructuralCopyPaste.HasPreview)
                return;
            // Seeds the hover at the viewport centre, so the preview appears before the mouse
            // moves. For example, 800×600 gives (400, 300).
            TryUpdateHover(viewW / 2, viewH / 2, viewW, viewH);
            // If neither snap nor free pick found a point at the centre, a free pick is retried
            // against the elevation draw work plane. The plane filter is cleared again in finally
            // whatever the outcome.
            if (!_hasHover)
            {
                GlFrameOsnap.ClearPlaneFilter();
                GlFrameOsnap.TryApplyElevationDrawWorkPlane();
                try
                {
                    GlFrameOsnap.Result screenSnap;
                    if (GlFrameOsnap.TryFreePick(viewW / 2, viewH / 2, viewW, viewH, out screenSnap))
                    {
                        _hasHover = true;
                        _geomSnap = IsGeomSnap(screenSnap.LegacyType);
                        _hoverX = screenSnap.X;
                        _hoverY = screenSnap.Y;
                        _hoverZ = screenSnap.Z;
                        _snapType = screenSnap.LegacyType ?? string.Empty;
                        _snapEntity = screenSnap.EntityIndex;
                        _snapScreenX = screenSnap.ScreenX;
                        _snapScreenY = screenSnap.ScreenY;
                    }
                }
                finally
                {
                    GlFrameOsnap.ClearPlaneFilter();
                }
            }
        }

        /// <summary>Updates the insert-point hover preview (geometry snap first, else screen-constrained work plane).</summary>
        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            // When the tool is inactive the cache is dropped. The return value tells the caller
            // whether a stale preview needs a redraw.
            if (!IsActive)
            {
                bool had = _hasHover;
                ClearHoverPreview();
                return had;
            }

            // The plane filter is cleared before the work plane is applied and again in finally.
            // This keeps the filter from leaking into other snap users.
            GlFrameOsnap.ClearPlaneFilter();
            GlFrameOsnap.TryApplyElevationDrawWorkPlane();
            GlFrameOsnap.Result snap;
            bool geomOk;
            try
            {
                // Geometry snapping runs with a zero anchor and the false flag, so no draw segment
                // is in progress. If it fails, a free pick on the work plane is tried.
                geomOk = GlFrameOsnap.TryResolve(mouseX, mouseY, viewW, viewH, 0.0, 0.0, 0.0, false, out snap);
                if (!geomOk)
                    geomOk = GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out snap);
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
            }

            if (geomOk)
            {
                bool geom = IsGeomSnap(snap.LegacyType);
                string st = snap.LegacyType ?? string.Empty;
                // Reports a change only when something visible moved. That means the hover
                // appears, the snap kind or type changes, the entity changes, or any axis moves
                // more than 1e-6. Callers can then skip redundant repaints.
                bool changed = !_hasHover || _geomSnap != geom ||
                    Math.Abs(_hoverX - snap.X) > 1e-6 ||
                    Math.Abs(_hoverY - snap.Y) > 1e-6 ||
                    Math.Abs(_hoverZ - snap.Z) > 1e-6 ||
                    _snapType != st ||
                    _snapEntity != snap.EntityIndex;

                _hasHover = true;
                _geomSnap = geom;
                _hoverX = snap.X;
                _hoverY = snap.Y;
                _hoverZ = snap.Z;
                _snapType = st;
                _snapEntity = snap.EntityIndex;
                _snapScreenX = snap.ScreenX;
                _snapScreenY = snap.ScreenY;
                return changed;
            }

            bool hadHover = _hasHover;
            ClearHoverPreview();
            return hadHover;
        }

        /// <summary>Handles a left click in the GL viewport during copy/paste point picking. Returns true if consumed.</summary>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsActive)
                return false;

            // Refreshing the hover makes the committed point the one under the click, not the last
            // mouse-move position.
            TryUpdateHover(mouseX, mouseY, viewW, viewH);
            if (!_hasHover)
            {
                GlFrameOsnap.ClearPlaneFilter();
                GlFrameOsnap.TryApplyElevationDrawWorkPlane();
                try
                {
                    GlFrameOsnap.Result screenSnap;
                    // With no point resolvable the click is still consumed (true), but nothing is
                    // committed.
                    if (!GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out screenSnap))
                        return true;
                    _hasHover = true;
                    _geomSnap = IsGeomSnap(screenSnap.LegacyType);
                    _hoverX = screenSnap.X;
                    _hoverY = screenSnap.Y;
                    _hoverZ = screenSnap.Z;
                    _snapType = screenSnap.LegacyType ?? string.Empty;
                    _snapEntity = screenSnap.EntityIndex;
                    _snapScreenX = screenSnap.ScreenX;
                    _snapScreenY = screenSnap.ScreenY;
                }
                finally
                {
                    GlFrameOsnap.ClearPlaneFilter();
                }
            }

            // PasteVariable 1 commits the insert point. Values 2 and 3 commit a base point. Any
            // other value commits nothing, but the click is still consumed.
            if (Myglobals.PasteVariable == 1)
            {
                StructuralCopyPaste.CommitInsert(_hoverX, _hoverY, _hoverZ, StructuralCopyPaste.CopyHost.View3D);
            }
            else if (Myglobals.PasteVariable == 2 || Myglobals.PasteVariable == 3)
            {
                StructuralCopyPaste.CommitBasePoint(_hoverX, _hoverY, _hoverZ, StructuralCopyPaste.CopyHost.View3D);
            }

            // The overlay refresh is best effort. Failures are swallowed because the commit has
            // already happened.
            try
            {
                MainForm f = MainForm.TryGetMainForm();
                if (f != null && !f.IsDisposed)
                    f.RefreshCopyPasteOverlay();
            }
            catch { }
            return true;
        }

        /// <summary>Preview outlines at the insert point (paste mode, after anchor is chosen).</summary>
        public static void Draw()
        {
            // Outlines are drawn only in insert mode with a live hover point.
            if (!IsActive || !_hasHover || Myglobals.PasteVariable != 1)
                return;

            StructuralCopyPaste.EnsurePastePreview();
            if (!StructuralCopyPaste.HasPreview)
                return;

            // Enable, depth and colour state is saved and then restored in finally. The lighting,
            // blend and depth changes below therefore do not affect later drawing.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_COLOR_BUFFER_BIT);
            try
            {
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glLineWidth(2f);
                Gl.glColor4f(LineR, LineG, LineB, LineB);

                Gl.glBegin(Gl.GL_LINES);
                // Each preview segment for the current hover point arrives through the callback.
                // Every call adds one GL_LINES pair.
                StructuralCopyPaste.EachPreviewWorld(_hoverX, _hoverY, _hoverZ, delegate(
                    double x1, double y1, double z1, double x2, double y2, double z2)
                {
                    // World (x, y, z) maps to GL (x, z, −y): world Z becomes GL up and world Y
                    // becomes negative GL Z.
                    Gl.glVertex3f((float)x1, (float)z1, (float)(-y1));
                    Gl.glVertex3f((float)x2, (float)z2, (float)(-y2));
                });
                Gl.glEnd();
            }
            finally
            {
                Gl.glPopAttrib();
            }
        }

        public static void DrawSnapMarkers()
        {
            if (!HasHover)
                return;
            GlSnapMarkers.Draw(_hoverX, _hoverY, _hoverZ, _snapType, _geomSnap);
        }

        private static bool IsGeomSnap(string legacyType)
        {
            // A null or empty type counts as no geometry snap. So does "WorkPlane", which is a
            // plane pick. Every other type counts as geometry.
            if (string.IsNullOrEmpty(legacyType)) return false;
            return legacyType != "WorkPlane";
        }
    }
}
