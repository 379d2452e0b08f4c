/*
 * Tracks the mouse tip while a cable is drawn, commits clicks as endpoints, and draws a dotted
 * pull line from the first endpoint to the tip. TryUpdateHover fills the shared static tip fields
 * through a fallback chain: snap, then joint pick, then the plane at the start height, then the
 * nearest story plane. TryHandleLeftClick refreshes those fields at the click point and hands them
 * to CableDrawController.AcceptClick. Draw, DrawSnapMarkers and TryGetSnapOverlay only read them.
 * Joint endpoints use displayed, possibly deflected, positions, so the line meets the drawn
 * joints.
 */
using System;
using Tao.OpenGl;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Cable geometry draw mode: dotted teal line from first endpoint to the
    /// hovered joint / geometric snap.
    /// </summary>
    internal static class GlCableDraw
    {
        /// <summary>
        /// Nothing else in the tip state is used while this is false.
        /// </summary>
        private static bool _hasTip;
        private static bool _tipIsJoint;
        /// <summary>
        /// Joint under the tip, or 0 for a free point.
        /// </summary>
        private static int _jointIndex;
        /// <summary>
        /// Tip position in AMS coordinates. It is mapped to GL only when drawn.
        /// </summary>
        private static double _hx, _hy, _hz;
        private static string _snapType = string.Empty;
        /// <summary>
        /// False for plain plane hits and WorkPlane snaps. This hides the markers and overlay but
        /// still lets the pull line draw.
        /// </summary>
        private static bool _geomSnap;
        private static int _snapEntity;
        private static float _snapScreenX;
        private static float _snapScreenY;

        public static bool IsDrawMode =>
            CableDrawController.IsActive && !GlAnalysisDiagram.IsActive;

        /// <summary>Geometric snap target (not grid crosshair) — overlay only.</summary>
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
            // The out values are filled even on false, so callers must check the result.
            return HasHover && !string.IsNullOrEmpty(_snapType);
        }

        public static void DrawSnapMarkers()
        {
            if (!HasHover) return;
            GlSnapMarkers.Draw(_hx, _hy, _hz, _snapType, _geomSnap);
        }

        /// <summary>
        /// Returns false outside draw mode, so Escape can be handled elsewhere. Otherwise it
        /// switches the main form to the select tool if the form is still open, disarms the
        /// controller and drops the tip.
        /// </summary>
        public static bool TryCancelDrawOnEscape()
        {
            if (!IsDrawMode) return false;
            var f = MainForm.TryGetMainForm();
            if (f != null && !f.IsDisposed)
                f.ActivateSelectTool();
            CableDrawController.Disarm();
            ClearHover();
            return true;
        }

        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            // No tip is kept while the view is moving or TahreekMaskat3d is non-zero. The result
            // says whether a tip was dropped.
            if (!IsDrawMode || GlAxesAndGrid.IsViewInteracting ||
                Myglobals.TahreekMaskat3d != 0)
            {
                bool had = _hasTip;
                ClearHover();
                return had;
            }

            bool hasStart = CableDrawController.TryGetFirstPoint(
                out double startX, out double startY, out double startZ);

            // If endpoint 1 is a joint, anchor the pull line on the displayed joint position.
            if (hasStart &&
                CableDrawController.TryGetFirstJoint(out int firstJoint) && firstJoint > 0)
            {
                CableUi.JointDisplayXYZ(
                    firstJoint, CableUi.IsDeformedDisplay(),
                    out startX, out startY, out startZ);
            }

            // Same snap system as Link/Castle/Add Area draw.
            if (GlJointSnapDraw.TryResolve(
                    mouseX, mouseY, viewW, viewH,
                    startX, startY, startZ,
                    out int jointIndex,
                    out GlFrameOsnap.Result snap,
                    out bool geomSnap))
            {
                // A snap lying on a joint becomes a joint tip even when geomSnap is false. A
                // WorkPlane or untyped hit with no joint falls through to the picks below.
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

            // A joint picked directly under the cursor is marked as a geometric snap, so its
            // markers show.
            if (GlPick.TryHit(mouseX, mouseY, viewW, viewH, out GlPick.Hit hit) &&
                hit.Kind == GlPick.Kind.Joint)
            {
                SetJointTipFromIndex(hit.Index);
                return true;
            }

            // Free tips lie on the horizontal plane at the first point's Z, so the cable stays
            // level. For example, a start at z 3.0 gives a tip at (hx, hy, 3.0).
            double hoverZ = hasStart ? startZ : 0;
            if (hasStart &&
                GlPick.TryRayHitDraderexZPlane(mouseX, mouseY, viewW, viewH, hoverZ,
                    out double hx, out double hy))
            {
                SetFreeTip(hx, hy, hoverZ, default(GlFrameOsnap.Result), false);
                return true;
            }

            // Before any first point exists, the tip falls on the nearest story plane instead.
            if (GlPick.TryRayHitNearestStoryZPlane(
                    mouseX, mouseY, viewW, viewH,
                    out double fx, out double fy, out double fz))
            {
                SetFreeTip(fx, fy, fz, default(GlFrameOsnap.Result), false);
                return true;
            }

            bool had2 = _hasTip;
            ClearHover();
            return had2;
        }

        private static void SetJointTip(int joint, GlFrameOsnap.Result snap, bool geom)
        {
            _hasTip = true;
            _tipIsJoint = true;
            _jointIndex = joint;
            // Anchor on the displayed joint (deflected when deformed display is on).
            CableUi.JointDisplayXYZ(joint, CableUi.IsDeformedDisplay(),
                out _hx, out _hy, out _hz);
            _geomSnap = geom;
            // An empty snap type becomes Joints, so the overlay still names a joint.
            _snapType = string.IsNullOrEmpty(snap.LegacyType) ? "Joints" : snap.LegacyType;
            _snapEntity = snap.LegacyType == "Joints"
                ? joint
                : snap.EntityIndex;
            // A screen position of (0, 0) counts as unset, so the displayed joint is projected
            // instead.
            if (snap.Hit && (snap.ScreenX != 0f || snap.ScreenY != 0f))
            {
                _snapScreenX = snap.ScreenX;
                _snapScreenY = snap.ScreenY;
            }
            else if (GlPick.TryProjectDraderexToClient(_hx, _hy, _hz, out float jx, out float jy))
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
            CableUi.JointDisplayXYZ(joint, CableUi.IsDeformedDisplay(),
                out _hx, out _hy, out _hz);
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
        /// Plane-hit callers pass default(GlFrameOsnap.Result) with geom false, so those tips show
        /// no snap overlay.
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

        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode) return false;
            // Re-resolves at the click position, so the commit uses where the click landed rather
            // than the last mouse move.
            TryUpdateHover(mouseX, mouseY, viewW, viewH);
            // In draw mode the click is consumed even when nothing was hit.
            if (!_hasTip) return true;
            // A value of 0 tells the controller the endpoint is a free point.
            int jointArg = _tipIsJoint && _jointIndex > 0 ? _jointIndex : 0;
            CableDrawController.AcceptClick(jointArg, _hx, _hy, _hz);
            ClearHover();
            return true;
        }

        public static void Draw()
        {
            // The line appears only once a first endpoint and a tip both exist. No matrix is
            // pushed, so the vertices use the caller's current transform.
            if (!IsDrawMode || !_hasTip) return;
            if (GlAxesAndGrid.IsViewInteracting || Myglobals.TahreekMaskat3d != 0) return;
            if (!CableDrawController.TryGetFirstPoint(out double sx, out double sy, out double sz))
                return;

            // Anchor this rubber-band on the displayed joint too (see TryUpdateHover).
            if (CableDrawController.TryGetFirstJoint(out int firstJoint) && firstJoint > 0)
                CableUi.JointDisplayXYZ(firstJoint, CableUi.IsDeformedDisplay(),
                    out sx, out sy, out sz);

            // Teal dotted line.
            // AMS (x, y, z) -> GL (x, z, -y).
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LINE_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_DEPTH_TEST);

            Gl.glLineWidth(2.5f);
            Gl.glEnable(Gl.GL_LINE_STIPPLE);
            // The unchecked cast is needed because 0xF0F0 as an int literal is beyond the short
            // range.
            Gl.glLineStipple(1, unchecked((short)0xF0F0));
            Gl.glColor4f(0.0f, 0.55f, 0.55f, 0.95f);
            Gl.glBegin(Gl.GL_LINES);
            // Example: the AMS point (1, 2, 3) becomes GL (1, 3, -2).
            Gl.glVertex3f((float)sx, (float)sz, (float)(-sy));
            Gl.glVertex3f((float)_hx, (float)_hz, (float)(-_hy));
            Gl.glEnd();
            Gl.glDisable(Gl.GL_LINE_STIPPLE);

            Gl.glPopAttrib();
        }
    }
}
