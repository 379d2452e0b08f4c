/*
 * Handles viewport picking and preview for the structural frame draw tools, meaning beam chains
 * and quick columns. MainForm owns the draw state: start point, hover point and the drowclick
 * counter. This class caches the latest snap and pushes it back with GlFrameDrawSetHover. Mouse
 * moves go through TryUpdateHover, which resolves a snap against the active draw work plane. It
 * may also apply polar/ortho assist and a length/angle constraint. A click then begins a chain,
 * commits a beam segment, or commits a quick column. RefreshAfterCommit passes newly added frames
 * to the open render windows.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Base-point frame draw tools (beam, column, quick column) — viewport pick points only.</summary>
    internal static class GlFrameDraw
    {
        private const float LineR = 0.15f;
        private const float LineG = 0.55f;
        private const float LineB = 0.95f;

        private static bool _hasHover;
        private static bool _geomSnap;
        private static double _hoverX, _hoverY, _hoverZ;
        private static string _snapType = string.Empty;
        private static int _snapEntity;
        private static float _snapScreenX, _snapScreenY;

        public static bool IsDrawMode
        {
            get
            {
                // An active analysis diagram always suppresses draw mode. Otherwise the form
                // decides.
                if (GlAnalysisDiagram.IsActive)
                    return false;
                MainForm f = MainForm.TryGetMainForm();
                return f != null && !f.IsDisposed && f.IsGlStructuralFrameDrawActive();
            }
        }

        public static bool HasHover
        {
            get { return IsDrawMode && _hasHover; }
        }

        /// <summary>Anchor and end points for in-progress beam rubber-band line.</summary>
        public static bool TryGetDrawSegment(out double x1, out double y1, out double z1,
            out double x2, out double y2, out double z2)
        {
            x1 = y1 = z1 = x2 = y2 = z2 = 0;
            // A segment exists only after the first point of a beam is placed (drowclick 1). The
            // out values are zero whenever this returns false.
            if (!IsDrawMode || Myglobals.drowclick != 1)
                return false;
            MainForm f = MainForm.TryGetMainForm();
            if (f == null || f.IsDisposed)
                return false;
            f.GlFrameDrawGetStart(out x1, out y1, out z1);
            // The cached hover wins over the form's stored end point, so the rubber band follows
            // the mouse.
            if (_hasHover)
            {
                x2 = _hoverX;
                y2 = _hoverY;
                z2 = _hoverZ;
            }
            else
                f.GlFrameDrawGetEnd(out x2, out y2, out z2);
            return true;
        }

        /// <summary>Push visible length/angle cell values into draw hover (parity with WinForms drowMOUSEMOVE).</summary>
        public static void ApplyConstraintFromLengthCell()
        {
            MainForm f = MainForm.TryGetMainForm();
            if (f == null || f.IsDisposed)
                return;
            // Runs only while the length/angle overlay is active. The form applies the typed
            // constraint and writes the constrained end back into the hover cache. The hover can
            // therefore differ from the raw snap.
            if (!GlFrameDrawAngleOverlay.IsActive())
                return;
            f.ApplyDrawLengthAngleConstraintGl();
            f.GlFrameDrawGetEnd(out _hoverX, out _hoverY, out _hoverZ);
        }

        public static bool TryGetSnapOverlay(out string legacyType, out int entityIndex, out float screenX, out float screenY)
        {
            legacyType = _snapType;
            entityIndex = _snapEntity;
            screenX = _snapScreenX;
            screenY = _snapScreenY;
            return HasHover && !string.IsNullOrEmpty(_snapType);
        }

        public static void ClearHoverPreview()
        {
            _hasHover = false;
            _geomSnap = false;
            _snapType = string.Empty;
            _snapEntity = 0;
            _snapScreenX = _snapScreenY = 0f;
            // Clearing the hover also removes any polar/ortho guide, so the guide never outlives
            // the point it was drawn for.
            GlFrameOsnap.ClearPolarOrthoAssist();
        }

        public static void CancelDraw()
        {
            ClearHoverPreview();
            MainForm f = MainForm.TryGetMainForm();
            if (f != null && !f.IsDisposed)
            {
                f.GlFrameDrawReset();
                f.ActivateSelectTool();
            }
            else
            {
                // Without a form, only the global draw flags are reset.
                Myglobals.drowclick = 0;
                Myglobals.LineMove3dVisible = 0;
            }
        }

        /// <summary>Escape during structural draw — clears in-progress quad/cube plane-face rubber band.</summary>
        public static bool TryCancelDrawOnEscape()
        {
            if (!IsDrawMode)
                return false;
            GlCubeFaceDrawPlane.DrawPlane plane;
            // Mid-segment on a cube-face draw plane, Escape drops just the current segment and
            // keeps the tool. In every other case it cancels the tool and switches to select.
            if (Myglobals.drowclick == 1 && GlCubeFaceDrawPlane.TryGetActivePlane(out plane))
            {
                MainForm fh = MainForm.TryGetMainForm();
                if (fh != null && !fh.IsDisposed)
                {
                    ClearHoverPreview();
                    fh.GlFrameDrawReset();
                    return true;
                }
            }
            CancelDraw();
            // Whenever draw mode is active, Escape is consumed.
            return true;
        }

        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode)
            {
                bool had = _hasHover;
                ClearHoverPreview();
                return had;
            }

            MainForm f = MainForm.TryGetMainForm();
            // With no form, hover state is left as it is and no repaint is requested.
            if (f == null)
                return false;

            // drawing is true only for a beam whose first point is placed. It allows TryResolve to
            // use the start point as an anchor.
            bool drawing = f.IsGlBeamFrameDrawActive() && Myglobals.drowclick == 1;
            double ax, ay, az;
            f.GlFrameDrawGetStart(out ax, out ay, out az);

            GlFrameOsnap.ClearPlaneFilter();
            // Uses the active draw work plane, unlike the move and copy/paste tools, which apply
            // the elevation work plane.
            GlFrameOsnap.TryApplyActiveDrawWorkPlane();
            GlFrameOsnap.Result snap;
            bool geomOk;
            try
            {
                geomOk = GlFrameOsnap.TryResolve(mouseX, mouseY, viewW, viewH, ax, ay, az, drawing, out snap);
                if (!geomOk)
                    geomOk = GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out snap);
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
            }

            if (geomOk)
            {
                // Polar/ortho assist may adjust the snap only for plane or untyped picks while a
                // beam segment is open. A real geometry snap keeps its exact point.
                if (drawing && AllowsPolarOrthoAssist(snap.LegacyType))
                    GlFrameOsnap.TryApplyDrawOrthoAssist(ax, ay, az, ref snap);
                else
                    GlFrameOsnap.ClearPolarOrthoAssist();

                bool geom = IsGeomSnap(snap.LegacyType);
                string st = snap.LegacyType ?? string.Empty;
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
                // The form receives the hover point first. The length/angle constraint then gets
                // the final say over both copies.
                f.GlFrameDrawSetHover(_hoverX, _hoverY, _hoverZ);
                ApplyConstraintFromLengthCell();
                return changed;
            }

            bool hadHover = _hasHover;
            ClearHoverPreview();
            return hadHover;
        }

        private static bool IsGeomSnap(string legacyType)
        {
            if (string.IsNullOrEmpty(legacyType)) return false;
            return legacyType != "WorkPlane";
        }

        private static bool AllowsPolarOrthoAssist(string legacyType)
        {
            // An empty type allows assist here, while IsGeomSnap treats it as non-geometry. Both
            // choices mean an untyped pick behaves like a work-plane pick.
            if (string.IsNullOrEmpty(legacyType)) return true;
            return legacyType == "WorkPlane";
        }

        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode)
                return false;

            MainForm f = MainForm.TryGetMainForm();
            // A click without a live form is consumed, so no other handler acts on it.
            if (f == null || f.IsDisposed)
                return true;

            TryUpdateHover(mouseX, mouseY, viewW, viewH);
            // Fallback when the snap pipeline found nothing. A free pick is retried, and for an
            // open beam segment ortho assist is applied regardless of the snap type.
            if (!_hasHover)
            {
                GlFrameOsnap.ClearPlaneFilter();
                GlFrameOsnap.TryApplyActiveDrawWorkPlane();
                try
                {
                    GlFrameOsnap.Result screenSnap;
                    if (!GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out screenSnap))
                        return true;
                    if (f.IsGlBeamFrameDrawActive() && Myglobals.drowclick == 1)
                    {
                        double bx, by, bz;
                        f.GlFrameDrawGetStart(out bx, out by, out bz);
                        GlFrameOsnap.TryApplyDrawOrthoAssist(bx, by, bz, ref screenSnap);
                    }
                    _hasHover = true;
                    _geomSnap = IsGeomSnap(screenSnap.LegacyType ?? string.Empty);
                    _hoverX = screenSnap.X;
                    _hoverY = screenSnap.Y;
                    _hoverZ = screenSnap.Z;
                    _snapType = screenSnap.LegacyType ?? string.Empty;
                    _snapEntity = screenSnap.EntityIndex;
                    _snapScreenX = screenSnap.ScreenX;
                    _snapScreenY = screenSnap.ScreenY;
                    f.GlFrameDrawSetHover(_hoverX, _hoverY, _hoverZ);
                }
                finally
                {
                    GlFrameOsnap.ClearPlaneFilter();
                }
            }

            // A quick column commits from one click. The frame count is read first so
            // RefreshAfterCommit can find the new frames.
            if (f.IsGlQuickColumnDrawActive())
            {
                int before = StructuralModelAnalysisBridge.GetFrameCount();
                f.GlFrameDrawCommitQuickColumn(_hoverX, _hoverY, _hoverZ);
                ClearHoverPreview();
                RefreshAfterCommit(before);
                return true;
            }

            if (f.IsGlBeamFrameDrawActive())
            {
                // drowclick 0 starts a chain at the clicked point. Later clicks commit a segment
                // from the form's start point.
                if (Myglobals.drowclick == 0)
                {
                    f.GlFrameDrawBeginChain(_hoverX, _hoverY, _hoverZ);
                }
                else
                {
                    double sx, sy, sz;
                    f.GlFrameDrawGetStart(out sx, out sy, out sz);
                    ApplyConstraintFromLengthCell();
                    // Segments of 0.01 or shorter are skipped, so clicking the start point again
                    // adds no zero-length beam.
                    if (AmsDraw.Length3D(sx, sy, sz, _hoverX, _hoverY, _hoverZ) > 0.01)
                    {
                        int before = StructuralModelAnalysisBridge.GetFrameCount();
                        f.GlFrameDrawCommitBeam(_hoverX, _hoverY, _hoverZ);
                        RefreshAfterCommit(before);
                    }
                }
            }
            return true;
        }

        public static void Draw()
        {
            if (!IsDrawMode)
                return;

            MainForm f = MainForm.TryGetMainForm();
            if (f == null)
                return;

            // GL attributes are pushed here and popped before the polar guide is drawn, so the
            // guide is drawn with the restored state.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_COLOR_BUFFER_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthMask(Gl.GL_TRUE);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glLineWidth(2.5f);

            if (f.IsGlBeamFrameDrawActive() && Myglobals.drowclick == 1 && Myglobals.LineMove3dVisible == 1 && _hasHover)
            {
                ApplyConstraintFromLengthCell();
                double sx, sy, sz;
                f.GlFrameDrawGetStart(out sx, out sy, out sz);
                // A wireframe line is drawn in either case. Alpha is 0.95 (LineB) when no extruded
                // preview was drawn, and 0.55 (LineG) over an extruded one.
                bool wireframeOnly = !GlFrameDrawPreview.TryDrawExtruded(
                    sx, sy, sz, _hoverX, _hoverY, _hoverZ, Myglobals.RotateAngelDraw);
                if (wireframeOnly)
                    DrawWorldLine(sx, sy, sz, _hoverX, _hoverY, _hoverZ, LineR, LineG, LineB, LineB);
                else
                    DrawWorldLine(sx, sy, sz, _hoverX, _hoverY, _hoverZ, LineR, LineG, LineB, LineG);
            }

            if (f.IsGlQuickColumnDrawActive() && _hasHover)
            {
                double qx = _hoverX, qy = _hoverY, qz = _hoverZ;
                double topX = qx, topY = qy, topZ = qz;
                // Scans from index GetStoryNumbers() down to 0 and takes the first story level
                // strictly below the hover Z as the column's far end. If none is lower, topZ stays
                // equal to qz and nothing is drawn.
                for (int s = StructuralModelAnalysisBridge.GetStoryNumbers(); s >= 0; s--)
                {
                    if (StructuralModelAnalysisBridge.GetStoryLevel(s) < qz)
                    {
                        topZ = StructuralModelAnalysisBridge.GetStoryLevel(s);
                        break;
                    }
                }
                // The far end snaps to the first joint within 0.01 on every axis of it, so the
                // preview meets existing joints.
                for (int j = 1; j <= StructuralModelAnalysisBridge.GetJointCount(); j++)
                {
                    if (Math.Abs(StructuralModelAnalysisBridge.GetX(j) - topX) <= 0.01 &&
                        Math.Abs(StructuralModelAnalysisBridge.GetY(j) - topY) <= 0.01 &&
                        Math.Abs(StructuralModelAnalysisBridge.GetZ(j) - topZ) <= 0.01)
                    {
                        topX = StructuralModelAnalysisBridge.GetX(j);
                        topY = StructuralModelAnalysisBridge.GetY(j);
                        topZ = StructuralModelAnalysisBridge.GetZ(j);
                        break;
                    }
                }
                // The preview is drawn only for a real vertical span longer than 0.01.
                if (qz != topZ && AmsDraw.Length3D(qx, qy, qz, topX, topY, topZ) > 0.01)
                {
                    // Extruded section preview is tried only on geometry snaps. A free pick, or a
                    // failed extrusion, falls back to a thin line at alpha 0.75.
                    if (!_geomSnap || !GlFrameDrawPreview.TryDrawExtruded(
                        qx, qy, qz, topX, topY, topZ, Myglobals.RotateAngelDraw))
                        DrawWorldLine(qx, qy, qz, topX, topY, topZ, LineR, LineG, LineB, 0.75f);
                }
            }

            Gl.glPopAttrib();

            if (GlFrameOsnap.HasPolarOrthoAssist)
                GlFrameOsnap.DrawPolarOrthoGuide();
        }

        public static void DrawSnapMarkers()
        {
            if (!IsDrawMode || !_hasHover)
                return;
            GlSnapMarkers.Draw(_hoverX, _hoverY, _hoverZ, _snapType, _geomSnap);
        }

        private static void DrawWorldLine(double x1, double y1, double z1, double x2, double y2, double z2,
            float r, float g, float b, float alpha)
        {
            Gl.glColor4f(r, g, b, alpha);
            Gl.glBegin(Gl.GL_LINES);
            // World (x, y, z) maps to GL (x, z, −y), matching the other viewport drawing.
            Gl.glVertex3f((float)x1, (float)z1, (float)(-y1));
            Gl.glVertex3f((float)x2, (float)z2, (float)(-y2));
            Gl.glEnd();
        }

        /// <summary>
        /// New frame ids are assumed to be frameCountBefore+1 through the current count. For
        /// example, 10 before and 12 after refresh frames 11 and 12.
        /// </summary>
        public static void RefreshAfterCommit(int frameCountBefore, bool deferGdiViews = true)
        {
            int after = 0;
            // If the count cannot be read, after stays 0, so no refresh runs, but the file is
            // still marked changed.
            try { after = StructuralModelAnalysisBridge.GetFrameCount(); } catch { }
            Myglobals.TheFileIsChanged = 1;
            if (after > frameCountBefore)
            {
                List<int> frameIds = new List<int>(after - frameCountBefore);
                for (int i = frameCountBefore + 1; i <= after; i++)
                    frameIds.Add(i);
                try { RenderForm.RefreshAllOpenAfterFrameAdds(frameIds, true); } catch { }
                // The slower GDI views are refreshed later by default. Passing false skips
                // scheduling that refresh.
                if (deferGdiViews)
                    RenderForm.ScheduleDeferredGdiViewsRefresh();
            }
        }
    }
}
