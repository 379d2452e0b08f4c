/*
 * Tracks the mouse tip while a link is drawn, commits clicks as endpoints, and draws a dotted
 * magenta line from the first endpoint to the tip. TryUpdateHover sets the shared static tip
 * fields through snap, then joint pick, then the start-height plane, then the nearest story plane.
 * TryHandleLeftClick re-resolves at the click point and passes the tip to
 * LinkDrawController.AcceptClick. Draw, DrawSnapMarkers and TryGetSnapOverlay only read the
 * fields. Joint tips use model coordinates from StructuralModelAnalysisBridge, not deflected
 * positions.
 */
using System;
using Tao.OpenGl;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Link draw mode: dotted magenta line from first point to mouse hit (joint snap).
    /// </summary>
    internal static class GlLinkDraw
    {
        /// <summary>
        /// Set once a tip is resolved. The draw and click paths ignore the other fields while it is
        /// false.
        /// </summary>
        private static bool _hasTip;
        private static bool _tipIsJoint;
        /// <summary>
        /// Joint under the tip, or 0 when the tip is a free point.
        /// </summary>
        private static int _jointIndex;
        /// <summary>
        /// Tip position in AMS coordinates, with z up.
        /// </summary>
        private static double _hx, _hy, _hz;
        private static string _snapType = string.Empty;
        /// <summary>
        /// Markers and overlay need this flag. Plane-hit tips leave it false yet still draw the
        /// line.
        /// </summary>
        private static bool _geomSnap;
        private static int _snapEntity;
        private static float _snapScreenX;
        private static float _snapScreenY;

        /// <summary>
        /// Draw mode is off while an analysis diagram is shown, even with the controller active.
        /// </summary>
        public static bool IsDrawMode =>
            LinkDrawController.IsActive && !GlAnalysisDiagram.IsActive;

        /// <summary>Geometric snap target for overlay (not grid crosshair).</summary>
        public static bool HasHover => IsDrawMode && _hasTip && _geomSnap;

        public static void ClearHover()
        {
            _hasTip = false;
            _tipIsJoint = false;
            _jointIndex = 0;
            _geomSnap = false;
            _snapType = string.Empty;
            _snapEntity = 0;
            _snapScreenX = _snapScreenY = 0f;
        }

        public static bool TryGetSnapOverlay(
            out string legacyType,
            out int entityIndex,
            out float screenX,
            out float screenY)
        {
            legacyType = _snapType;
            entityIndex = _snapEntity;
            screenX = _snapScreenX;
            screenY = _snapScreenY;
            // Out values are always filled, but they are meaningful only when this returns true.
            return HasHover && !string.IsNullOrEmpty(_snapType);
        }

        public static void DrawSnapMarkers()
        {
            if (!HasHover) return;
            GlSnapMarkers.Draw(_hx, _hy, _hz, _snapType, _geomSnap);
        }

        /// <summary>
        /// Returns false outside draw mode. With a live main form it activates the select tool;
        /// only without one does it call LinkDrawController.Disarm directly.
        /// </summary>
        public static bool TryCancelDrawOnEscape()
        {
            if (!IsDrawMode) return false;
            var f = MainForm.TryGetMainForm();
            if (f != null && !f.IsDisposed)
                f.ActivateSelectTool();
            else
                LinkDrawController.Disarm();
            ClearHover();
            return true;
        }

        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            // Moving the view or a non-zero TahreekMaskat3d drops the tip. The result reports
            // whether one existed.
            if (!IsDrawMode || GlAxesAndGrid.IsViewInteracting ||
                Myglobals.TahreekMaskat3d != 0)
            {
                bool had = _hasTip;
                ClearHover();
                return had;
            }

            // Without a first point the start coordinates only feed the snap resolver, and the
            // start-height plane fallback is skipped.
            bool hasStart = LinkDrawController.TryGetFirstPoint(
                out double startX, out double startY, out double startZ);

            // Same snap system as castle/misc draw.
            if (GlJointSnapDraw.TryResolve(
                    mouseX, mouseY, viewW, viewH,
                    startX, startY, startZ,
                    out int jointIndex,
                    out GlFrameOsnap.Result snap,
                    out bool geomSnap))
            {
                // A snap that coincides with a joint wins even when geomSnap is false. Untyped or
                // WorkPlane hits away from joints fall through.
                if (jointIndex > 0)
                {
                    SetJointTip(jointIndex, snap, geomSnap);
                    return true;
                }

                if (geomSnap)
                {
                    SetFreeTip(snap.X, snap.Y, snap.Z, snap, geomSnap);
                    return true;
                }
            }

            // A direct joint pick is flagged as a geometric snap, so its markers show.
            if (GlPick.TryHit(mouseX, mouseY, viewW, viewH, out GlPick.Hit hit) &&
                hit.Kind == GlPick.Kind.Joint)
            {
                SetJointTipFromIndex(hit.Index);
                return true;
            }

            // Free tips sit at the first point's Z. For example, a start at z 2.5 gives a tip at
            // (hx, hy, 2.5).
            double hoverZ = hasStart ? startZ : 0;
            if (hasStart &&
                GlPick.TryRayHitDraderexZPlane(
                    mouseX, mouseY, viewW, viewH, hoverZ,
                    out double hx, out double hy))
            {
                SetFreeTip(hx, hy, hoverZ, default, false);
                return true;
            }

            // With no first point yet, the tip falls on the nearest story plane.
            if (GlPick.TryRayHitNearestStoryZPlane(
                    mouseX, mouseY, viewW, viewH,
                    out double fx, out double fy, out double fz))
            {
                SetFreeTip(fx, fy, fz, default, false);
                return true;
            }

            // Returns true only when this call cleared an existing tip.
            bool had2 = _hasTip;
            ClearHover();
            return had2;
        }

        private static void SetJointTip(int joint, GlFrameOsnap.Result snap, bool geom)
        {
            _hasTip = true;
            _tipIsJoint = true;
            _jointIndex = joint;
            // Undeflected model coordinates are used here even when a deformed display is on.
            _hx = StructuralModelAnalysisBridge.GetX(joint);
            _hy = StructuralModelAnalysisBridge.GetY(joint);
            _hz = StructuralModelAnalysisBridge.GetZ(joint);
            _geomSnap = geom;
            // An empty snap type is reported as Joints.
            _snapType = string.IsNullOrEmpty(snap.LegacyType) ? "Joints" : snap.LegacyType;
            _snapEntity = snap.LegacyType == "Joints"
                ? joint
                : snap.EntityIndex;
            // A screen position of (0, 0) is treated as unset, and the joint position is projected
            // instead.
            if (snap.Hit && (snap.ScreenX != 0f || snap.ScreenY != 0f))
            {
                _snapScreenX = snap.ScreenX;
                _snapScreenY = snap.ScreenY;
            }
            else if (GlPick.TryProjectDraderexToClient(_hx, _hy, _hz,
                         out float jx, out float jy))
            {
                _snapScreenX = jx;
                _snapScreenY = jy;
            }
        }

        private static void SetJointTipFromIndex(int joint)
        {
            _hasTip = true;
            _tipIsJoint = true;
            _jointIndex = joint;
            _hx = StructuralModelAnalysisBridge.GetX(joint);
            _hy = StructuralModelAnalysisBridge.GetY(joint);
            _hz = StructuralModelAnalysisBridge.GetZ(joint);
            _geomSnap = true;
            _snapType = "Joints";
            _snapEntity = joint;
            if (GlPick.TryProjectDraderexToClient(_hx, _hy, _hz, out float jx, out float jy))
            {
                _snapScreenX = jx;
                _snapScreenY = jy;
            }
        }

        /// <summary>
        /// Plane-hit callers pass a default result with geom false, so no snap overlay is shown for
        /// them.
        /// </summary>
        private static void SetFreeTip(double x, double y, double z,
            GlFrameOsnap.Result snap, bool geom)
        {
            _hasTip = true;
            _tipIsJoint = false;
            _jointIndex = 0;
            _hx = x;
            _hy = y;
            _hz = z;
            _geomSnap = geom;
            _snapType = snap.LegacyType ?? string.Empty;
            _snapEntity = snap.EntityIndex;
            _snapScreenX = snap.ScreenX;
            _snapScreenY = snap.ScreenY;
        }

        /// <summary>Left-click: commit first or second endpoint. Returns true if handled.</summary>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode)
                return false;

            // Resolving again at the click point makes the commit use the click location.
            TryUpdateHover(mouseX, mouseY, viewW, viewH);
            // The click is consumed in draw mode even when nothing was hit.
            if (!_hasTip)
                return true;

            // A value of 0 marks a free endpoint for the controller.
            int jointArg = _tipIsJoint && _jointIndex > 0 ? _jointIndex : 0;
            LinkDrawController.AcceptClick(jointArg, _hx, _hy, _hz);
            // Clearing makes the next mouse move resolve a fresh tip.
            ClearHover();
            return true;
        }

        public static void Draw()
        {
            // Nothing draws until both a first point and a tip exist. Vertices use the caller's
            // current matrix, since none is pushed.
            if (!IsDrawMode || !_hasTip)
                return;
            if (GlAxesAndGrid.IsViewInteracting || Myglobals.TahreekMaskat3d != 0)
                return;
            if (!LinkDrawController.TryGetFirstPoint(out double sx, out double sy, out double sz))
                return;

            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glLineWidth(2.5f);
            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            // Uses stipple factor 2, which stretches the pattern to twice its length.
            Gl.glLineStipple(2, unchecked(0x00FF));
            Gl.glColor4f(0.75f, 0.1f, 0.75f, 0.95f);
            Gl.glBegin(Gl.GL_LINES);
            // AMS (x, y, z) maps to GL (x, z, -y). For example, (1, 2, 3) becomes (1, 3, -2).
            Gl.glVertex3f((float)sx, (float)sz, (float)(-sy));
            Gl.glVertex3f((float)_hx, (float)_hz, (float)(-_hy));
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_STIPPLE);

            Gl.glPopAttrib();
        }
    }
}
