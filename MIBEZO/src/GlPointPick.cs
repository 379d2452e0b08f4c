/*
 * Collects clicked points for a point-pick session and draws its on-screen feedback. Each mouse
 * move runs TryUpdateHover, which resolves a point with geometric snapping first and, if the
 * session allows it, falls back to a section or story plane; the result is kept in the static
 * hover fields. A left click re-resolves at the click position and hands the hovered point to
 * PointPickSession.AddPoint, while keys and right click confirm, cancel or undo through the
 * session. Draw, DrawSnapMarkers and DrawHint read the same hover fields to show picked points, a
 * dashed preview line, snap markers and a text prompt, and session events clear that state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Hosts-side overlay for <see cref="PointPickSession"/>.
    ///
    /// Owns the per-mouse-move hover state (snapped world coord + type) and translates a single left
    /// click into <see cref="PointPickSession.AddPoint"/>. Strictly a click collector: no frame / link /
    /// shell / cable / shear-wall instantiation here.
    /// </summary>
    internal static class GlPointPick
    {
        /// <summary>
        /// True while the hover fields below hold a resolved point; the other fields are meaningful
        /// only when this is set.
        /// </summary>
        private static bool _hasTip;
        private static double _hx, _hy, _hz;
        /// <summary>
        /// True when the hover came from a geometric snap rather than the plane fallback, so snap
        /// markers and the overlay are shown only for real snaps.
        /// </summary>
        private static bool _geomSnap;
        private static string _snapType = string.Empty;
        private static int _snapEntity;
        private static float _snapScreenX;
        private static float _snapScreenY;

        /// <summary>
        /// OnSessionChanged clears hover once the session has stopped and requests a redraw on
        /// every points or end event, so a finished or cancelled pick leaves no preview behind.
        /// </summary>
        static GlPointPick()
        {
            // Subscribe once so any session reset (completion / cancel) clears stale hover state.
            PointPickSession.Ended += OnSessionChanged;
            PointPickSession.PointsChanged += OnSessionChanged;
        }

        /// <summary>Keep <see cref="PointPickSession.OtherHostToolActive"/> wired.</summary>
        public static void EnsureHooked()
        {
            // Hands the session a delegate it can call to see whether another drawing or placing
            // tool in the host is busy.
            PointPickSession.OtherHostToolActive = OtherHostToolActive;
        }

        public static bool IsActive => PointPickSession.IsActive;
        public static bool HasHover => IsActive && _hasTip;

        public static bool OtherHostToolActive()
        {
            // True if any listed draw, placement, copy-paste or move tool is active.
            return GlFrameDraw.IsDrawMode || GlLinkDraw.IsDrawMode || GlCableDraw.IsDrawMode ||
                   GlShellDraw.IsDrawMode || GlShearWallDraw.IsDrawMode || GlStairDraw.IsDrawMode ||
                   GlRailingDraw.IsDrawMode || GlRoofDraw.IsDrawMode || GlArchWallDraw.IsDrawMode ||
                   GlArchOpeningPlace.IsDrawMode || GlSlabOpeningPlace.IsDrawMode ||
                   GlWallOpeningPlace.IsDrawMode || GlPileFoundationDraw.IsDrawMode ||
                   GlGraphicTextDraw.IsToolActive() || GlCopyPaste.IsActive ||
                   GlElementMove.IsActive;
        }

        private static void OnSessionChanged()
        {
            if (!PointPickSession.IsActive) ClearHover();
            RequestRedraw();
        }

        /// <summary>
        /// Redraws are posted to the main form's thread with BeginInvoke; the call returns quietly
        /// when no form is available, it is disposed or has no handle yet, and any exception is
        /// swallowed.
        /// </summary>
        internal static void RequestRedraw()
        {
            MainForm mf;
            try { mf = MainForm.TryGetMainForm(); } catch { return; }
            if (mf == null || mf.IsDisposed || !mf.IsHandleCreated) return;
            try
            {
                mf.BeginInvoke(() =>
                {
                    try { RenderForm.SoftRedrawAllOpenGlHosts(); } catch { }
                });
            }
            catch { }
        }

        public static void ClearHover()
        {
            _hasTip = false;
            _geomSnap = false;
            _snapType = string.Empty;
            _snapEntity = 0;
            _snapScreenX = _snapScreenY = 0f;
        }

        /// <summary>
        /// The out values are always filled from the current fields, but the result is true only
        /// with a live hover from a geometric snap that has a non-empty type.
        /// </summary>
        public static bool TryGetSnapOverlay(out string legacyType, out int entityIndex, out float screenX, out float screenY)
        {
            legacyType = _snapType;
            entityIndex = _snapEntity;
            screenX = _snapScreenX;
            screenY = _snapScreenY;
            return HasHover && _geomSnap && !string.IsNullOrEmpty(_snapType);
        }

        public static void DrawSnapMarkers()
        {
            if (!HasHover || !_geomSnap) return;
            GlSnapMarkers.Draw(_hx, _hy, _hz, _snapType, _geomSnap);
        }

        /// <summary>
        /// Resolves one world point for a screen position and reports its snap type, entity index
        /// and screen position.
        /// </summary>
        private static bool TryPickPoint(
            int mouseX, int mouseY, int viewW, int viewH,
            out double x, out double y, out double z,
            out string snapType, out int entity, out bool geom,
            out float sx, out float sy)
        {
            x = y = z = 0;
            snapType = string.Empty;
            entity = 0;
            geom = false;
            sx = sy = 0f;

            // The last picked point is passed to the snap resolver as an anchor; its result is not
            // checked, so the values from TryGetLast are used as they come back.
            PointPickSession.TryGetLast(out double ax, out double ay, out double az);

            // The plane filter is cleared before resolving and again in finally, so no filter is
            // left in place whether the snap succeeds, misses or throws.
            GlFrameOsnap.ClearPlaneFilter();
            try
            {
                if (GlFrameOsnap.TryResolve(mouseX, mouseY, viewW, viewH, ax, ay, az, false, out GlFrameOsnap.Result r)
                    && r.Hit)
                {
                    x = r.X; y = r.Y; z = r.Z;
                    // A hit without a type is labelled "Snap", so later non-empty checks still
                    // treat it as a geometric snap.
                    snapType = string.IsNullOrEmpty(r.LegacyType) ? "Snap" : r.LegacyType;
                    entity = r.EntityIndex;
                    geom = true;
                    sx = r.ScreenX; sy = r.ScreenY;
                    return true;
                }
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
            }

            // Without a snap hit and with plane fallback disabled, nothing is picked.
            if (!PointPickSession.AllowPlaneFallback) return false;

            snapType = "Plane";
            if (GlExplorerSectionNav.IsElevationExplorerSliceActive)
                return GlExplorerSectionNav.TryRayHitElevationCutPlane(mouseX, mouseY, viewW, viewH, out x, out y, out z);

            // Story elevation comes from the levels array when SelectedStory is a valid index
            // (e.g. story 2 with five levels gives levelValue[2]); otherwise, for example story
            // -1, from the model bridge. If either throws, the level stays 0.
            double storyLevel = 0;
            try
            {
                if (DROWcls.levelValue != null &&
                    Myglobals.SelectedStory >= 0 &&
                    Myglobals.SelectedStory < DROWcls.levelValue.Length)
                    storyLevel = DROWcls.levelValue[Myglobals.SelectedStory];
                else
                    storyLevel = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetStoryLevel(Myglobals.SelectedStory);
            }
            catch { }

            if (!GlPick.TryRayHitDraderexZPlane(mouseX, mouseY, viewW, viewH, storyLevel, out x, out y))
                return false;

            // The plane hit supplies only x and y, so z is set to the plane height.
            z = storyLevel;
            return true;
        }

        /// <summary>
        /// Mouse-move: refresh the snapped hover point.
        /// </summary>
        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            // Returns whether a hover existed before clearing, so true means the visible state
            // changed.
            if (!IsActive || GlAxesAndGrid.IsViewInteracting)
            {
                bool had = _hasTip;
                ClearHover();
                return had;
            }

            if (!TryPickPoint(mouseX, mouseY, viewW, viewH,
                              out double x, out double y, out double z,
                              out string snapType, out int entity, out bool geom,
                              out float sx, out float sy))
            {
                bool had = _hasTip;
                ClearHover();
                return had;
            }

            _hasTip = true;
            _hx = x; _hy = y; _hz = z;
            _snapType = snapType;
            _snapEntity = entity;
            _geomSnap = geom;
            // The snap's own screen position is used unless both coordinates are zero; otherwise
            // the world point is projected to client coordinates. If the projection fails, the
            // screen position already stored is left in place.
            if (geom && (sx != 0f || sy != 0f))
            {
                _snapScreenX = sx;
                _snapScreenY = sy;
            }
            else if (GlPick.TryProjectDraderexToClient(x, y, z, out float px, out float py))
            {
                _snapScreenX = px;
                _snapScreenY = py;
            }
            return true;
        }

        /// <returns><see langword="true"/> when the pick session consumed the click (point added or hard miss).</returns>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            // The hover is refreshed at the click position instead of trusting the last mouse
            // move. A click that resolves no point is still consumed and returns true.
            if (!IsActive) return false;
            TryUpdateHover(mouseX, mouseY, viewW, viewH);
            if (!_hasTip) return true;

            // The hover is copied before ClearHover wipes it, then the copy is passed to AddPoint.
            double x = _hx, y = _hy, z = _hz;
            string snapType = _snapType;
            int entity = _snapEntity;
            ClearHover();
            PointPickSession.AddPoint(x, y, z, snapType, entity);
            return true;
        }

        public static bool TryCancelOnRightClick()
        {
            return PointPickSession.Cancel();
        }

        public static bool TryHandleKey(Keys key)
        {
            if (!IsActive) return false;
            // Enter and Escape return the session's own result; Backspace always consumes the key,
            // and other keys are left to the host.
            if (key == Keys.Return) return PointPickSession.Confirm();
            if (key == Keys.Escape) return PointPickSession.Cancel();
            if (key == Keys.Back)
            {
                PointPickSession.RemoveLast();
                return true;
            }
            return false;
        }

        public static void Draw()
        {
            if (!IsActive) return;

            System.Collections.Generic.IReadOnlyList<PickedPoint> pts = PointPickSession.Points;
            // The preview line needs a hover point and at least one picked point, and it is hidden
            // while the view is being moved or while Myglobals.TahreekMaskat3d is non-zero.
            bool ghost = PointPickSession.ShowRubberBand && _hasTip && pts.Count > 0
                         && !GlAxesAndGrid.IsViewInteracting && Myglobals.TahreekMaskat3d == 0.0;
            if (pts.Count == 0 && !ghost) return;

            // The attributes changed below are saved here and restored in finally, so line width,
            // point size, colour and enable flags do not leak into later drawing.
            Gl.glPushAttrib(Gl.GL_CURRENT_BIT | Gl.GL_POINT_BIT | Gl.GL_LINE_BIT |
                            Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT);
            try
            {
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                // Depth testing is off so the overlay draws on top of the model.
                Gl.glDisable(Gl.GL_DEPTH_TEST);

                Gl.glColor4f(0.85f, 0.25f, 0.05f, 0.95f);

                if (pts.Count > 1)
                {
                    Gl.glLineWidth(2f);
                    Gl.glBegin(Gl.GL_LINE_STRIP);
                    foreach (PickedPoint p in pts)
                        Gl.glVertex3f((float)p.X, (float)p.Z, -(float)p.Y);
                    Gl.glEnd();
                }

                Gl.glPointSize(7f);
                Gl.glBegin(Gl.GL_POINTS);
                foreach (PickedPoint p in pts)
                    Gl.glVertex3f((float)p.X, (float)p.Z, -(float)p.Y);
                Gl.glEnd();

                // Dashed line from the last picked point to the current hover point.
                if (ghost)
                {
                    var last = pts[pts.Count - 1];
                    Gl.glLineWidth(1.5f);
                    Gl.glEnable(Gl.GL_LINE_STIPPLE);
                    Gl.glLineStipple(1, unchecked((short)0xF0F0));
                    Gl.glBegin(Gl.GL_LINES);
                    Gl.glVertex3f((float)last.X, (float)last.Z, -(float)last.Y);
                    Gl.glVertex3f((float)_hx, (float)_hz, -(float)_hy);
                    Gl.glEnd();
                    Gl.glDisable(Gl.GL_LINE_STIPPLE);
                }
            }
            finally
            {
                Gl.glPopAttrib();
            }
        }

        public static string HintText()
        {
            if (!IsActive) return null;
            string head = PointPickSession.Prompt;
            int n = PointPickSession.Count;
            int max = PointPickSession.MaxPoints;
            // For example 3 of at most 4 points gives "3/4"; a MaxPoints of 0 shows just "3".
            string countStr = max > 0 ? n + "/" + max : n.ToString();
            // Language 1 and 2 get their own text, any other value the English one; an empty
            // prompt is replaced by a default per language.
            switch (Myglobals.TheLanguage)
            {
                case 1:
                    return (string.IsNullOrEmpty(head) ? "حدد النقاط" : head) + "  (" + countStr + ")   Enter: إنهاء   Backspace: حذف آخر نقطة   Esc / زر يمين: إلغاء";
                case 2:
                    return (string.IsNullOrEmpty(head) ? "Укажите точки" : head) + "  (" + countStr + ")   Enter: готово   Backspace: удалить последнюю   Esc / правая кнопка: отмена";
                default:
                    return (string.IsNullOrEmpty(head) ? "Pick points" : head) + "  (" + countStr + ")   Enter: finish   Backspace: remove last   Esc / right click: cancel";
            }
        }

        public static void DrawHint(Graphics g, Font font)
        {
            string txt = HintText();
            if (!(g != null && font != null) || string.IsNullOrEmpty(txt)) return;
            SizeF sz = g.MeasureString(txt, font);
            using (var back = new SolidBrush(Color.FromArgb(210, 255, 255, 255)))
            using (var fore = new SolidBrush(Color.Blue))
            {
                // A mostly opaque white box at (8, 8), a little larger than the text, sits behind
                // the text drawn at (10, 9).
                g.FillRectangle(back, 8f, 8f, sz.Width + 4f, sz.Height + 2f);
                g.DrawString(txt, font, fore, 10f, 9f);
            }
        }
    }
}
