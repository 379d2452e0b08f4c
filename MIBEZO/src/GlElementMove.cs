/*
 * Runs the Move Elements tool's two-point pick in the GL viewports. Myglobals.PickNumber acts as
 * the state machine. At 0 elements are being selected, TryAdvanceToFirstPoint moves it to 1 for
 * the base point, and the first click moves it to 2 for the destination. Mouse moves update a
 * cached snap point and a hint position. Draw uses the base and hover points to show the moved
 * preview and a rubber line. The second click turns the difference of the two points into a move
 * through StructuralMoveRefresh. ResetPointPicking, or the form's finish call, then returns to
 * state 0.
 */
using System;
using System.Windows.Forms;
using Tao.OpenGl;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>Move Elements tool — 2D/3D/elevation two-point pick, dims, preview, and move.</summary>
    internal static class GlElementMove
    {
        private const float LineR = 0.2f;
        private const float LineG = 0.75f;
        private const float LineB = 1f;

        /// <summary>
        /// Base point of the move, set by the first click. _hasBase guards the second-click commit
        /// and the preview line.
        /// </summary>
        private static bool _hasBase;
        private static double _baseX, _baseY, _baseZ;
        private static bool _hasHover;
        private static double _hoverX, _hoverY, _hoverZ;
        private static string _snapType = string.Empty;
        private static int _snapEntity;
        private static float _snapScreenX, _snapScreenY;
        /// <summary>
        /// Set by mouse moves and cleared when the pointer leaves the view. It controls only
        /// whether the hint text is shown.
        /// </summary>
        private static bool _pointerInView;
        private static float _hintScreenX, _hintScreenY;

        public static bool IsActive
        {
            get
            {
                // The tool steps aside whenever copy/paste or any structural or architectural draw
                // tool is active, even if MoveElements is still 1.
                if (Myglobals.MoveElements != 1)
                    return false;
                if (StructuralCopyPaste.IsActive)
                    return false;
                if (GlArchOpeningPlace.IsDrawMode || GlFrameDraw.IsDrawMode ||
                    GlShearWallDraw.IsDrawMode || GlShellDraw.IsDrawMode ||
                    GlStairDraw.IsDrawMode || GlRailingDraw.IsDrawMode || GlRoofDraw.IsDrawMode ||
                    GlArchWallDraw.IsDrawMode)
                    return false;
                return true;
            }
        }

        public static bool SuppressGrips
        {
            get { return IsActive; }
        }

        public static bool IsPickingPoints
        {
            // PickNumber 0 means elements are still being selected, so snapping and hover work
            // only start at 1.
            get { return IsActive && Myglobals.PickNumber >= 1; }
        }

        /// <summary>Base point chosen; waiting for destination.</summary>
        public static bool HasPreviewLine
        {
            // The preview needs all of these together: second-point state, a recorded base and a
            // live hover point.
            get { return IsPickingPoints && Myglobals.PickNumber == 2 && _hasBase && _hasHover; }
        }

        public static bool HasHover
        {
            get { return IsPickingPoints && _hasHover; }
        }

        public static string HintText
        {
            get
            {
                // The hint follows PickNumber: 0 select, 1 first point, 2 second point. Any other
                // value shows nothing.
                if (!IsActive || !_pointerInView)
                    return string.Empty;
                if (Myglobals.PickNumber == 0)
                    return "Select Elements to Move";
                if (Myglobals.PickNumber == 1)
                    return "Select First Point";
                if (Myglobals.PickNumber == 2)
                    return "Select Second Point";
                return string.Empty;
            }
        }

        public static bool ShouldShowHint
        {
            get { return IsActive && _pointerInView; }
        }

        public static bool TryGetHintScreen(out float screenX, out float screenY)
        {
            screenX = _hintScreenX;
            screenY = _hintScreenY;
            return ShouldShowHint && !string.IsNullOrEmpty(HintText);
        }

        public static void SetPointerInView(int mouseX, int mouseY)
        {
            _pointerInView = true;
            _hintScreenX = mouseX;
            _hintScreenY = mouseY;
        }

        public static bool NotifyPointerLeftView()
        {
            // Returns true only when there was something to hide, so the caller repaints only
            // then.
            if (!_pointerInView && !_hasHover)
                return false;
            _pointerInView = false;
            ClearHoverPreview();
            return true;
        }

        public static void ClearHoverPreview()
        {
            _hasHover = false;
            _snapType = string.Empty;
            _snapEntity = 0;
            _snapScreenX = _snapScreenY = 0f;
        }

        public static bool TryGetSnapOverlay(out string legacyType, out int entityIndex, out float screenX, out float screenY)
        {
            legacyType = _snapType;
            entityIndex = _snapEntity;
            screenX = _snapScreenX;
            screenY = _snapScreenY;
            return HasHover && !string.IsNullOrEmpty(_snapType);
        }

        /// <summary>Starts base-point pick after Select Elements tree selection.</summary>
        public static bool TryAdvanceToFirstPoint()
        {
            // Only allowed from the selection state. Calling it twice returns false the second
            // time.
            if (!IsActive || Myglobals.PickNumber != 0)
                return false;
            Myglobals.PickNumber = 1;
            return true;
        }

        /// <summary>Returns true if Escape cancelled an active move pick session.</summary>
        public static bool TryCancelOnEscape()
        {
            // Escape is consumed only once point picking has started. During selection it is left
            // to the caller.
            if (!IsActive || Myglobals.PickNumber == 0)
                return false;
            ResetPointPicking();
            return true;
        }

        public static void ResetPointPicking()
        {
            // Resets every piece of point-pick state: the base, hover, captured preview,
            // PickNumber and the three rubber-line visibility flags.
            _hasBase = false;
            ClearHoverPreview();
            StructuralMovePreview.Clear();
            Myglobals.PickNumber = 0;
            Myglobals.LineMove3dVisible = 0;
            Myglobals.LineMove2dVisible = 0;
            Myglobals.LineMoveelevVisible = 0;
        }

        /// <summary>Tracks ±X/±Y dimensions while picking the second point (MOUSEMOVE).</summary>
        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            // The hint follows the raw mouse position even when no snap is found.
            SetPointerInView(mouseX, mouseY);

            if (!IsPickingPoints)
            {
                bool had = _hasHover;
                ClearHoverPreview();
                return had;
            }

            GlFrameOsnap.Result snap;
            // If no point resolves, the hover is dropped. The return value says whether a visible
            // preview disappeared.
            if (!TryResolveSnap(mouseX, mouseY, viewW, viewH, out snap))
            {
                bool had = _hasHover;
                ClearHoverPreview();
                return had;
            }

            // A change is reported when the hover appears, any axis moves more than 1e-6, or the
            // snap type or entity changes.
            bool changed = !_hasHover ||
                Math.Abs(_hoverX - snap.X) > 1e-6 ||
                Math.Abs(_hoverY - snap.Y) > 1e-6 ||
                Math.Abs(_hoverZ - snap.Z) > 1e-6 ||
                _snapType != (snap.LegacyType ?? string.Empty) ||
                _snapEntity != snap.EntityIndex;

            _hasHover = true;
            _hoverX = snap.X;
            _hoverY = snap.Y;
            _hoverZ = snap.Z;
            _snapType = snap.LegacyType ?? string.Empty;
            _snapEntity = snap.EntityIndex;
            _snapScreenX = snap.ScreenX;
            _snapScreenY = snap.ScreenY;

            return changed;
        }

        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH, RenderForm glHost = null)
        {
            if (!IsPickingPoints)
                return false;

            SetPointerInView(mouseX, mouseY);

            GlFrameOsnap.Result snap;
            // An unresolvable click is consumed without advancing the pick state.
            if (!TryResolveSnap(mouseX, mouseY, viewW, viewH, out snap))
                return true;

            // First click: records the base, captures the selection for preview at that point,
            // moves to state 2 and turns on the move lines in the 3D, 2D and elevation views.
            if (Myglobals.PickNumber == 1)
            {
                _baseX = snap.X;
                _baseY = snap.Y;
                _baseZ = snap.Z;
                _hasBase = true;
                StructuralMovePreview.Capture(_baseX, _baseY, _baseZ);
                Myglobals.PickNumber = 2;
                Myglobals.LineMove3dVisible = 1;
                Myglobals.LineMove2dVisible = 1;
                Myglobals.LineMoveelevVisible = 1;
                // Seeds the hover at the base so a preview exists before the next mouse move.
                TryUpdateHover(mouseX, mouseY, viewW, viewH);
                return true;
            }

            if (Myglobals.PickNumber == 2 && _hasBase)
            {
                // The move vector is destination minus base. For example, base (1, 2, 0) and click
                // (4, 2, 0) give (3, 0, 0).
                double dX = snap.X - _baseX;
                double dY = snap.Y - _baseY;
                double dZ = snap.Z - _baseZ;
                MainForm f = FindMainForm();
                StructuralMoveRefresh.TryApplyAndCommit(dX, dY, dZ, f, glHost);
                try
                {
                    if (f != null && !f.IsDisposed)
                    {
                        // After the commit, the 2D, elevation and 3D views are re-rendered. Errors
                        // are ignored so that tool teardown below still runs.
                        DROWcls draws = new DROWcls();
                        draws.Render2d();
                        draws.Renderelev();
                        draws.Render3d();
                    }
                }
                catch { }
                // The form's finish routine ends the tool when it can. Otherwise, or if it throws,
                // only the pick state is reset.
                try
                {
                    if (f != null && !f.IsDisposed)
                        f.FinishMoveToolAfterCommit();
                    else
                        ResetPointPicking();
                }
                catch
                {
                    ResetPointPicking();
                }
                return true;
            }

            // Clicks in any other pick state are still consumed.
            return true;
        }

        public static void Draw()
        {
            if (!HasPreviewLine)
                return;

            // The preview offset is recomputed from the live hover point every frame, so it tracks
            // the mouse without being stored.
            double dX = _hoverX - _baseX;
            double dY = _hoverY - _baseY;
            double dZ = _hoverZ - _baseZ;

            StructuralMovePreview.DrawOpenGl(dX, dY, dZ, _baseX, _baseY, _baseZ);
            DrawMoveRubberLine();
        }

        public static void DrawSnapMarkers()
        {
            if (!HasHover)
                return;
            GlSnapMarkers.Draw(_hoverX, _hoverY, _hoverZ, _snapType, IsGeomSnap(_snapType));
        }

        private static void DrawMoveRubberLine()
        {
            // GL attributes are saved and restored in finally, so the lighting, blend and line
            // settings stay local to the rubber line.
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
                Gl.glColor4f(LineR, LineG, LineB, 0.95f);

                Gl.glBegin(Gl.GL_LINES);
                // The rubber line uses the same world-to-GL axis swap as the rest of the viewport,
                // (x, z, −y).
                Gl.glVertex3f((float)_baseX, (float)_baseZ, (float)(-_baseY));
                Gl.glVertex3f((float)_hoverX, (float)_hoverZ, (float)(-_hoverY));
                Gl.glEnd();
            }
            finally
            {
                Gl.glPopAttrib();
            }
        }

        private static MainForm FindMainForm()
        {
            try
            {
                // Prefers any live MainForm among the open forms and falls back to
                // MainForm.TryGetMainForm. Lookup errors give null.
                foreach (Form f in Application.OpenForms)
                {
                    MainForm m = f as MainForm;
                    if (m != null && !m.IsDisposed)
                        return m;
                }
            }
            catch { }

            try
            {
                return MainForm.TryGetMainForm();
            }
            catch
            {
                return null;
            }
        }

        private static bool TryResolveSnap(int mouseX, int mouseY, int viewW, int viewH, out GlFrameOsnap.Result snap)
        {
            GlFrameOsnap.ClearPlaneFilter();
            GlFrameOsnap.TryApplyElevationDrawWorkPlane();
            try
            {
                // Geometry snap first, with a zero anchor and no segment in progress. The work
                // plane is cleared before and after, as in the other tools.
                if (GlFrameOsnap.TryResolve(mouseX, mouseY, viewW, viewH, 0, 0, 0, false, out snap))
                    return true;
                // A free pick counts only when it also reports Hit, so a pick that returns true
                // without hitting anything is rejected.
                return GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out snap) && snap.Hit;
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
            }
        }

        private static bool IsGeomSnap(string legacyType)
        {
            // Work-plane picks and empty types are drawn as non-geometry markers.
            return !string.IsNullOrEmpty(legacyType) && legacyType != "WorkPlane";
        }
    }
}
