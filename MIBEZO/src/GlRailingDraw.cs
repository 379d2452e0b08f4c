/*
 * Runs an interactive railing tool on an OpenGL view. Mouse moves resolve a snapped hover point
 * through GlFrameOsnap. Left clicks append that point to the shared Myglobals temp arrays, which
 * are 1-based, hold PointNumbersTemp points and are in use while drowclick is 1. Enter or
 * right-click commits the temp points as a new railing element; with Ctrl held on the first click,
 * the nearest stair side or slab edge is copied as the path and committed at once with a small
 * outward offset. Hover state lives in static fields that TryUpdateHover writes and Draw and
 * DrawSnapMarkers read, so hover must be updated before drawing for the preview to follow the
 * cursor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Interactive railing draw: hover OSNAP, click to place, right-click/Esc to finish.
    /// Each committed path is one railing element (free path, or stair/slab host edge with Ctrl).
    /// </summary>
    internal static class GlRailingDraw
    {
        /// <summary>
        /// Grey used for quad outlines and the dashed path line; alpha is chosen at each use.
        /// </summary>
        private const float EdgeR = 0.45f;
        private const float EdgeG = 0.48f;
        private const float EdgeB = 0.52f;
        /// <summary>
        /// Fallbacks used when no railing type resolves or its values are at or below the floors
        /// checked in DrawHeight (0.1) and DrawPostSpacing (0.2).
        /// </summary>
        private const double DefaultHeight = 1.0;
        private const double DefaultPostSpacing = 1.0;
        /// <summary>
        /// Outward XY offset applied to host-edge paths on commit; it is also passed as the last
        /// argument of every plane filter set here.
        /// </summary>
        private const double DefaultHostOffset = 0.02;
        /// <summary>
        /// HitScore tolerances: a host segment within 0.12 world units or within 14 pixels on
        /// screen can still be picked; HitScore shows how the two combine.
        /// </summary>
        private const double HostHitWorld = 0.12;
        private const float HostHitPixels = 14f;

        /// <summary>
        /// Hover state is written by TryUpdateHover and by the free-pick branch of
        /// TryHandleLeftClick. It is read by Draw, DrawSnapMarkers and TryGetSnapOverlay, and
        /// ClearHoverPreview resets all of it.
        /// </summary>
        private static bool _hasHover;
        /// <summary>
        /// True when the hover hit real geometry, meaning any snap type other than empty or
        /// WorkPlane. Such points keep their own Z on click instead of being flattened to the
        /// previous point's Z.
        /// </summary>
        private static bool _geomSnap;
        private static double _hoverX, _hoverY, _hoverZ;
        /// <summary>
        /// Entity index and client-space position of the last snap, reported through
        /// TryGetSnapOverlay.
        /// </summary>
        private static int _snapEntity;
        private static float _snapScreenX, _snapScreenY;

        /// <summary>
        /// Preview height comes from the selected draw type. A template height of 0.1 or less, a
        /// missing type or any exception falls back to DefaultHeight (1.0).
        /// </summary>
        private static double DrawHeight()
        {
            try
            {
                int type = RailingStoreAccess.ClampSelectedToDraw();
                Classes.StructuralRailingType template;
                if (RailingStoreAccess.TryGetType(type, out template) && template != null && template.Height > 0.1)
                    return template.Height;
            }
            catch { }
            return DefaultHeight;
        }

        /// <summary>
        /// Same lookup as DrawHeight, for post spacing, with 0.2 as the smallest accepted value.
        /// </summary>
        private static double DrawPostSpacing()
        {
            try
            {
                int type = RailingStoreAccess.ClampSelectedToDraw();
                Classes.StructuralRailingType template;
                if (RailingStoreAccess.TryGetType(type, out template) && template != null && template.PostSpacing > 0.2)
                    return template.PostSpacing;
            }
            catch { }
            return DefaultPostSpacing;
        }

        /// <summary>Resolve height/spacing + post/rail sizes (metres) for the preview.</summary>
        private static void ResolvePreviewSizes(ref double height, ref double spacing,
            out double postHalf, out double railHalf, out double barHalf, out double[] railZ,
            out double infill, out int infillKind, out int infillFrom, out int infillTo,
            Classes.StructuralRailingType preferredType = null)
        {
            // Built-in sizes used when no template overrides them: 40 mm posts, 30 mm rails, 12 mm
            // infill bars, a bottom rail at 0.05, bars every 0.12, and infill between rails 1 and
            // 3 (1-based).
            postHalf = 0.5 * 0.04;
            railHalf = 0.5 * 0.03;
            barHalf = 0.5 * 0.012;
            double bottom = 0.05;
            infill = 0.12;
            infillKind = 0;
            infillFrom = 1;
            infillTo = 3;
            railZ = null;

            // preferredType wins. Otherwise the selected draw type is looked up, and a failing
            // lookup leaves template null so the built-in sizes apply.
            Classes.StructuralRailingType template = preferredType;
            try
            {
                if (template == null)
                {
                    int type = RailingStoreAccess.ClampSelectedToDraw();
                    Classes.StructuralRailingType selectedTemplate;
                    if (RailingStoreAccess.TryGetType(type, out selectedTemplate) && selectedTemplate != null)
                        template = selectedTemplate;
                }
            }
            catch { }
            if (template != null)
            {
                // Height and spacing are taken from the template only when the caller passed an
                // unset value (below 0.1 or 0.2); a caller value already above those limits is
                // kept.
                if (height < 0.1 && template.Height > 0.1) height = template.Height;
                if (spacing < 0.2 && template.PostSpacing > 0.2) spacing = template.PostSpacing;
                // Each template size replaces its default only above its own floor, so zero or
                // tiny template values keep the built-in size.
                if (template.PostSize > 0.01) postHalf = template.PostSize * 0.5;
                if (template.RailSize > 0.008) railHalf = template.RailSize * 0.5;
                if (template.BarSize > 0.004) barHalf = template.BarSize * 0.5;
                if (template.BottomRailZ > 0.0) bottom = template.BottomRailZ;
                if (template.InfillSpacing > 0.04) infill = template.InfillSpacing;
                infillKind = template.InfillKind;
                // The rail layout is normalised on the template object itself before its rail
                // count and heights are read, so this call changes the passed type.
                template.NormalizeRailLayout();
                int railCount = template.ResolvedHorizontalRailCount();
                railZ = new double[railCount];
                // Rail numbers are 1-based on the template side. The height passed is the resolved
                // one, or the template's own when it is still unset.
                for (int r = 0; r < railCount; r++)
                    railZ[r] = template.RailHeightAt(r + 1, height > 0.1 ? height : template.Height, bottom);
                template.GetInfillRailRange(out infillFrom, out infillTo);
            }
            // Final fallbacks after the template pass. When no template supplied rails, three
            // rails sit at bottom, half height and top, e.g. {0.05, 0.5, 1.0} for a 1.0 height.
            if (height < 0.1) height = DefaultHeight;
            if (spacing < 0.2) spacing = DefaultPostSpacing;
            if (railZ == null)
                railZ = new[] { bottom, height * 0.5, height };
        }

        /// <summary>
        /// Draw mode needs a live main form that reports the railing tool as active, and it is off
        /// while the analysis diagram is shown.
        /// </summary>
        public static bool IsDrawMode
        {
            get
            {
                if (GlAnalysisDiagram.IsActive) return false;
                var main = MainForm.TryGetMainForm();
                return main != null && !main.IsDisposed && main.IsGlRailingDrawActive();
            }
        }

        /// <summary>
        /// A hover left over from an earlier session reads as false once draw mode ends.
        /// </summary>
        public static bool HasHover => IsDrawMode && _hasHover;

        /// <summary>GDI snap ring at last hover pick (legacy OSNAP type).</summary>
        public static bool TryGetSnapOverlay(out string legacyType, out int entityIndex, out float screenX, out float screenY)
        {
            // Values are copied out even when the method returns false. Callers should use them
            // only on true, which needs draw mode, a hover and a non-empty snap type.
            legacyType = _snapType;
            entityIndex = _snapEntity;
            screenX = _snapScreenX;
            screenY = _snapScreenY;
            return HasHover && !string.IsNullOrEmpty(_snapType);
        }

        public static void ClearHoverPreview()
        {
            // Also clears the polar/ortho guide so Draw stops showing it.
            _hasHover = false;
            _geomSnap = false;
            _snapType = string.Empty;
            _snapEntity = 0;
            _snapScreenX = _snapScreenY = 0f;
            GlFrameOsnap.ClearPolarOrthoAssist();
        }

        public static void CancelDraw()
        {
            ClearHoverPreview();
            // With a main form, the form resets its own draw state and switches to the select
            // tool. Without one, the shared globals that mark an active railing draw are zeroed
            // directly.
            var main = MainForm.TryGetMainForm();
            if (main != null && !main.IsDisposed)
            {
                main.GlRailingDrawReset();
                main.ActivateSelectTool();
            }
            else
            {
                Myglobals.drowclick = 0;
                Myglobals.PointNumbersTemp = 0;
                Myglobals.DrawRailingActive = 0;
                Myglobals.LineMove3dVisible = 0;
            }
        }

        public static bool TryCancelDrawOnEscape()
        {
            // Returns false outside draw mode so the key can be handled elsewhere.
            if (!IsDrawMode) return false;
            CancelDraw();
            return true;
        }

        public static bool TryFinishOnEnter()
        {
            if (!IsDrawMode) return false;
            // Enter commits only a started path with at least two points, then leaves the tool.
            // With fewer points it returns false and draw mode stays on.
            if (Myglobals.drowclick == 1 && Myglobals.PointNumbersTemp >= 2)
            {
                CommitFreePathAndStay();
                var m = MainForm.TryGetMainForm();
                if (m != null && !m.IsDisposed) m.ActivateSelectTool();
                return true;
            }
            return false;
        }

        public static bool TryFinishOrCancelOnRightClick()
        {
            if (!IsDrawMode) return false;
            // Right-click commits a path of two or more points and keeps the tool for the next
            // path. With zero or one point it cancels the whole draw.
            if (Myglobals.drowclick == 1 && Myglobals.PointNumbersTemp >= 2)
            {
                CommitFreePathAndStay();
                return true; // stay in draw mode for next path
            }
            CancelDraw();
            return true;
        }

        /// <summary>
        /// Resolves the snapped point under the cursor and stores it as the hover. Returns true
        /// when a hover is set or an existing hover was dropped, and false when none existed and
        /// none was found.
        /// </summary>
        public static bool TryUpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode)
            {
                bool had = _hasHover;
                ClearHoverPreview();
                return had;
            }
            var main = MainForm.TryGetMainForm();
            if (main == null) return false;

            // drowclick == 1 marks a started path. The last placed point (index PointNumbersTemp)
            // is the reference for snapping and polar tracking.
            bool hasStart = Myglobals.drowclick == 1;
            bool firstPoint = !hasStart || Myglobals.PointNumbersTemp < 1;
            double refX = 0, refY = 0, refZ = 0;
            if (!firstPoint)
            {
                refX = Myglobals.PointXTemp[Myglobals.PointNumbersTemp];
                refY = Myglobals.PointYTemp[Myglobals.PointNumbersTemp];
                refZ = Myglobals.PointZTemp[Myglobals.PointNumbersTemp];
            }

            // First point: restrict the pick to the elevation cut plane when one is active.
            GlFrameOsnap.ClearPlaneFilter();
            GlFrameOsnap.ClearXyLineFilter();
            // Only the first point is limited to the elevation cut plane; later points snap
            // relative to the reference point.
            if (firstPoint && GlExplorerSectionNav.TryGetElevationCutPlaneDefinition(
                    out double nx, out double ny, out double cz,
                    out double hx, out double hz, out double vSense))
            {
                GlFrameOsnap.SetPlaneFilter(nx, ny, cz, hx, hz, vSense, DefaultHostOffset);
            }

            bool resolved;
            GlFrameOsnap.Result r;
            // The filters are cleared in finally so a throwing resolve cannot leave a filter
            // active on GlFrameOsnap.
            try
            {
                resolved = GlFrameOsnap.TryResolve(mouseX, mouseY, viewW, viewH,
                    refX, refY, refZ, hasStart, out r);
            }
            finally
            {
                GlFrameOsnap.ClearPlaneFilter();
                GlFrameOsnap.ClearXyLineFilter();
            }

            if (!resolved)
            {
                bool had = _hasHover;
                ClearHoverPreview();
                return had;
            }

            // Polar/ortho assist runs only for work-plane or untyped hits within 0.05 of the
            // reference Z, so roughly on the same level. A hit 0.3 above the last point clears the
            // guide instead.
            if (hasStart && AllowsPolarOrthoAssist(r.LegacyType) && System.Math.Abs(r.Z - refZ) <= 0.05)
                GlFrameOsnap.TryApplyPolarOrthoAssist(refX, refY, refZ, ref r, false);
            else
                GlFrameOsnap.ClearPolarOrthoAssist();

            _hasHover = true;
            _geomSnap = IsGeomSnap(r.LegacyType);
            _hoverX = r.X;
            _hoverY = r.Y;
            _hoverZ = r.Z;
            _snapType = r.LegacyType ?? string.Empty;
            _snapEntity = r.EntityIndex;
            _snapScreenX = r.ScreenX;
            _snapScreenY = r.ScreenY;
            // The main form receives the same point so its own draw state follows the hover.
            main.GlRailingDrawSetHover(_hoverX, _hoverY, _hoverZ);
            return true;
        }

        /// <summary>
        /// Returns true whenever draw mode is on, even when the click placed nothing, so the click
        /// counts as handled.
        /// </summary>
        public static bool TryHandleLeftClick(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!IsDrawMode) return false;
            var main = MainForm.TryGetMainForm();
            if (main == null || main.IsDisposed) return true;

            // Hover is refreshed at the click position first, so a click without a prior mouse
            // move still uses a fresh snap.
            TryUpdateHover(mouseX, mouseY, viewW, viewH);
            if (!_hasHover)
            {
                // No snap hit: fall back to a free pick (at the last point's Z once a path is started).
                GlFrameOsnap.ClearPlaneFilter();
                try
                {
                    // The fallback plane sits at the last placed point's Z for a started path, or
                    // on the elevation cut plane for the first point. With neither, the free pick
                    // runs unfiltered.
                    bool hasStartFree = Myglobals.drowclick == 1 && Myglobals.PointNumbersTemp >= 1;
                    if (hasStartFree)
                    {
                        double z = Myglobals.PointZTemp[Myglobals.PointNumbersTemp];
                        GlFrameOsnap.SetPlaneFilter(0.0, 0.0, z, 0.0, 0.0, 1.0, DefaultHostOffset);
                    }
                    else if (GlExplorerSectionNav.TryGetElevationCutPlaneDefinition(
                                out double nx0, out double ny0, out double cz0,
                                out double hx0, out double hz0, out double vSense0))
                    {
                        GlFrameOsnap.SetPlaneFilter(nx0, ny0, cz0, hx0, hz0, vSense0, DefaultHostOffset);
                    }

                    // When the free pick also fails, the click is swallowed without adding a
                    // point.
                    if (!GlFrameOsnap.TryFreePick(mouseX, mouseY, viewW, viewH, out GlFrameOsnap.Result free))
                        return true;
                    // The free-pick result is stored exactly like a resolved hover, so the rest of
                    // the click handling treats both alike.
                    _hasHover = true;
                    _geomSnap = IsGeomSnap(free.LegacyType ?? string.Empty);
                    _hoverX = free.X;
                    _hoverY = free.Y;
                    _hoverZ = free.Z;
                    _snapType = free.LegacyType ?? string.Empty;
                    _snapEntity = free.EntityIndex;
                    _snapScreenX = free.ScreenX;
                    _snapScreenY = free.ScreenY;
                    main.GlRailingDrawSetHover(_hoverX, _hoverY, _hoverZ);
                }
                finally
                {
                    GlFrameOsnap.ClearPlaneFilter();
                }
            }
            if (!_hasHover) return true;

            // Unlike the flag in TryUpdateHover, this one also requires at least one placed point.
            bool hasStart = Myglobals.drowclick == 1 && Myglobals.PointNumbersTemp >= 1;
            // Work-plane and free picks on a started path take the previous point's Z, keeping the
            // path level. For example, with the last point at Z 3.0, a free pick at Z 0.0 places
            // the new point at 3.0. Geometry snaps keep their own Z.
            if (hasStart && !_geomSnap && Myglobals.PointNumbersTemp >= 1)
                _hoverZ = Myglobals.PointZTemp[Myglobals.PointNumbersTemp];

            if (!hasStart)
            {
                // The first click with Ctrl held tries to copy a host edge. If none is near, it
                // falls through and starts a normal free path at the hover point.
                if ((Control.ModifierKeys & Keys.Control) == Keys.Control
                    && TryCommitHostAtHover(mouseX, mouseY, viewW, viewH))
                    return true;

                main.GlRailingDrawBeginPoint(_hoverX, _hoverY, _hoverZ);
                return true;
            }

            // A point within 0.001 on every axis of any placed point is ignored, so double clicks
            // cannot add zero-length segments.
            for (int i = 1; i <= Myglobals.PointNumbersTemp; i++)
            {
                if (IsSamePoint(_hoverX, _hoverY, _hoverZ, i))
                    return true;
            }
            main.GlRailingDrawAppendPoint(_hoverX, _hoverY, _hoverZ);
            return true;
        }

        /// <summary>
        /// A host path is committed at once with DefaultHostOffset and its host identifiers. The
        /// temp state is then reset while the tool stays active.
        /// </summary>
        private static bool TryCommitHostAtHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!TryPickHostPath(_hoverX, _hoverY, _hoverZ, mouseX, mouseY,
                    out double[] xs, out double[] ys, out double[] zs, out int n,
                    out int hostKind, out int hostIndex, out int hostEdge))
                return false;
            if (n < 2) return false;

            CommitPath(xs, ys, zs, n, DefaultHostOffset, hostKind, hostIndex, hostEdge);

            // The form's temp state is reset with the tool kept, so the next click starts a new
            // path.
            var m = MainForm.TryGetMainForm();
            m?.GlRailingDrawResetKeepTool();
            ClearHoverPreview();
            RefreshAfterCommit();
            return true;
        }

        /// <summary>Finish current free path (tool stays active).</summary>
        public static bool TryCommitFreePathFromTempPoints()
        {
            // Checks only the point count, not drowclick or draw mode.
            if (Myglobals.PointNumbersTemp < 2) return false;
            CommitFreePathAndStay();
            return true;
        }

        /// <summary>Commit temp points as a free railing path (no offset).</summary>
        private static void CommitFreePathAndStay()
        {
            // Copies the temp points into new 1-based arrays (slot 0 unused) so CommitPath can cap
            // and offset them without touching the globals.
            int n = Myglobals.PointNumbersTemp;
            if (n < 2) return;
            double[] xs = new double[n + 1];
            double[] ys = new double[n + 1];
            double[] zs = new double[n + 1];
            for (int i = 1; i <= n; i++)
            {
                xs[i] = Myglobals.PointXTemp[i];
                ys[i] = Myglobals.PointYTemp[i];
                zs[i] = Myglobals.PointZTemp[i];
            }
            // Free paths have zero offset and host kind, index and edge all 0.
            CommitPath(xs, ys, zs, n, 0.0, 0, 0, 0);

            var main = MainForm.TryGetMainForm();
            main?.GlRailingDrawResetKeepTool();
            ClearHoverPreview();
            RefreshAfterCommit();
        }

        /// <summary>
        /// Creates the next railing element from a 1-based path. It caps the path, offsets host
        /// paths outward, numbers the element Railing.Number + 1 and copies geometry and host link.
        /// It then applies the selected type, picks a story from the first point's Z, and marks the
        /// store and file as changed.
        /// </summary>
        private static void CommitPath(double[] xs, double[] ys, double[] zs, int n,
            double offset, int hostKind, int hostIndex, int hostEdge)
        {
            if (n < 2) return;
            // Points past the 63rd are dropped; a 70-point stair side keeps points 1 to 63.
            if (n > 63) n = 63;
            // The offset changes the caller's arrays in place.
            if (offset > 1e-9)
                OffsetPathXy(xs, ys, n, offset);

            // Railing.Number is advanced before the element is filled, so RefreshAfterCommit can
            // read it back as the new element's index.
            int index = Railing.Number + 1;
            Railing.Number = index;

            var e = RailingStoreAccess.Ensure(index);
            e.PointNumbers = n;
            for (int i = 1; i <= n; i++)
            {
                e.PointX[i] = xs[i];
                e.PointY[i] = ys[i];
                e.PointZ[i] = zs[i];
            }
            e.Offset = offset;
            e.HostKind = hostKind;
            e.HostIndex = hostIndex;
            e.HostEdge = hostEdge;
            e.Visible = 0;
            e.Selected = 0;
            e.Story = 0;

            // Default types are ensured before the lookup. A missing type writes the clamped index
            // (or 1 when not positive) with default height and spacing, and any exception falls
            // back to type 1.
            try
            {
                RailingStoreAccess.EnsureDefaultTypes();
                int type = RailingStoreAccess.ClampSelectedToDraw();
                Classes.StructuralRailingType template;
                if (RailingStoreAccess.TryGetType(type, out template) && template != null)
                    RailingStoreAccess.ApplyTypeToElement(e, template);
                else
                {
                    e.TypeIndex = type > 0 ? type : 1;
                    e.Height = DefaultHeight;
                    e.PostSpacing = DefaultPostSpacing;
                }
            }
            catch
            {
                e.TypeIndex = 1;
                e.Height = DefaultHeight;
                e.PostSpacing = DefaultPostSpacing;
            }

            // Story stays 0 if the form is missing or story resolution throws.
            try
            {
                var main = MainForm.TryGetMainForm();
                if (main != null && !main.IsDisposed)
                    e.Story = main.ResolveStoryForZPublic(zs[1]);
            }
            catch { }

            RailingStoreAccess.MarkDirty();
            Myglobals.TheFileIsChanged = 1;
        }

        /// <summary>
        /// Refreshes open views for the element just numbered in CommitPath. If the targeted
        /// refresh throws, a full model refresh runs instead, and the GDI refresh is scheduled in
        /// every case.
        /// </summary>
        private static void RefreshAfterCommit()
        {
            int committed = Railing.Number;
            if (committed > 0)
            {
                try { RenderForm.RefreshAllOpenAfterRailingAdds(new[] { committed }); }
                catch
                {
                    try { RenderForm.RefreshAllOpenAfterModelChange(); } catch { }
                }
            }
            try { RenderForm.ScheduleDeferredGdiViewsRefresh(); } catch { }
        }

        /// <summary>
        /// Draws the path in progress. With two or more points (placed plus hover) it shows a solid
        /// preview; with only the first point placed and no hover, a vertical height line. Both
        /// cases add a dashed line through the points, and the polar guide is drawn last whenever
        /// active.
        /// </summary>
        public static void Draw()
        {
            if (!IsDrawMode) return;

            // temp is the number of placed points.
            int temp = Myglobals.PointNumbersTemp;
            if (Myglobals.drowclick == 1 && temp >= 1)
            {
                bool includeHover = _hasHover;
                // The hover is appended as the last vertex, so with one placed point and a hover n
                // is 2 and the preview already shows one span.
                int n = includeHover ? temp + 1 : temp;
                if (n >= 2)
                {
                    // Preview path: placed points plus the hover point.
                    var px = new double[n + 1];
                    var py = new double[n + 1];
                    var pz = new double[n + 1];
                    for (int i = 1; i <= temp; i++)
                    {
                        px[i] = Myglobals.PointXTemp[i];
                        py[i] = Myglobals.PointYTemp[i];
                        pz[i] = Myglobals.PointZTemp[i];
                    }
                    if (includeHover)
                    {
                        px[n] = _hoverX;
                        py[n] = _hoverY;
                        pz[n] = _hoverZ;
                    }
                    DrawSolidFromPath(px, py, pz, n, DrawHeight(), DrawPostSpacing());
                }
                else
                {
                    // With a single point and no hover, a line rises from the first point by the
                    // preview height to mark where the first post will stand.
                    double h = DrawHeight();
                    // State is pushed so the blend, depth and line settings here do not leak into
                    // the rest of the scene.
                    Tao.OpenGl.Gl.glPushAttrib(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_ENABLE_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT | Tao.OpenGl.Gl.GL_LINE_BIT | Tao.OpenGl.Gl.GL_CURRENT_BIT);
                    Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_LIGHTING);
                    Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
                    Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_BLEND);
                    Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE_MINUS_SRC_ALPHA);
                    Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
                    Tao.OpenGl.Gl.glLineWidth(1.6f);
                    Tao.OpenGl.Gl.glColor4f(0.55f, 0.58f, 0.62f, 0.85f);
                    Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_LINES);
                    Vertex(Myglobals.PointXTemp[1], Myglobals.PointYTemp[1], Myglobals.PointZTemp[1]);
                    Vertex(Myglobals.PointXTemp[1], Myglobals.PointYTemp[1], Myglobals.PointZTemp[1] + h);
                    Tao.OpenGl.Gl.glEnd();
                    Tao.OpenGl.Gl.glPopAttrib();
                }

                Tao.OpenGl.Gl.glPushAttrib(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_ENABLE_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT | Tao.OpenGl.Gl.GL_LINE_BIT);
                Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_LIGHTING);
                Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
                Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
                Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_BLEND);
                Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE_MINUS_SRC_ALPHA);
                Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_LINE_STIPPLE);
                // The stipple dashes the path line so it reads apart from the solid preview.
                Tao.OpenGl.Gl.glLineStipple(1, 0x00FF);
                Tao.OpenGl.Gl.glLineWidth(1.8f);
                Tao.OpenGl.Gl.glColor4f(EdgeR, EdgeG, EdgeB, 0.9f);

                Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_LINE_STRIP);
                // Uses the same placed points plus hover as the solid preview, drawn as one strip.
                for (int i = 1; i <= temp; i++)
                    Vertex(Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], Myglobals.PointZTemp[i]);
                if (_hasHover)
                    Vertex(_hoverX, _hoverY, _hoverZ);
                Tao.OpenGl.Gl.glEnd();
                Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_LINE_STIPPLE);
                Tao.OpenGl.Gl.glPopAttrib();
            }
            if (GlFrameOsnap.HasPolarOrthoAssist)
                GlFrameOsnap.DrawPolarOrthoGuide();
        }

        /// <summary>Preview of posts, rails and infill along a path (no model writes).</summary>
        public static void DrawSolidFromPath(double[] px, double[] py, double[] pz, int n,
            double height, double postSpacing, Classes.StructuralRailingType preferredType = null)
        {
            // Path arrays are 1-based with n points; fewer than two points draws nothing. Only GL
            // state is touched, never the model.
            if (px == null || py == null || pz == null || n < 2) return;
            ResolvePreviewSizes(ref height, ref postSpacing, out double postHalf, out double railHalf, out double barHalf,
                out double[] railZ, out double infill, out int infillKind, out int infillFrom, out int infillTo,
                preferredType);
            // Guards against a template that resolved fewer than two rails by using a bottom and a
            // top rail.
            if (railZ == null || railZ.Length < 2) railZ = new[] { 0.05, height };
            // infillFrom and infillTo are 1-based rail numbers turned into heights. The defaults 1
            // and 3 over {0.05, 0.5, 1.0} give bars from 0.05 to 1.0, and an infillTo above the
            // rail count is clamped to the top rail.
            double infillBottom = railZ[Math.Max(0, infillFrom - 1)];
            double infillTop = railZ[Math.Min(railZ.Length, infillTo) - 1];

            Tao.OpenGl.Gl.glPushAttrib(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_ENABLE_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT | Tao.OpenGl.Gl.GL_POLYGON_BIT | Tao.OpenGl.Gl.GL_LINE_BIT | Tao.OpenGl.Gl.GL_CURRENT_BIT);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_LIGHTING);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_BLEND);
            Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE_MINUS_SRC_ALPHA);
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
            Tao.OpenGl.Gl.glDepthMask(Tao.OpenGl.Gl.GL_TRUE);
            // Polygon offset pushes the faces slightly back in depth so the outlines drawn on the
            // same quads stay visible.
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_POLYGON_OFFSET_FILL);
            Tao.OpenGl.Gl.glPolygonOffset(1.0f, 1.0f);

            // Neutral grey preview colour for posts and rails.
            const float postR = 0.62f;
            const float postG = 0.64f;
            const float postB = 0.68f;
            const float postA = 0.72f;

            // Posts at every path vertex.
            for (int i = 1; i <= n; i++)
                EmitPreviewBox(px[i] - postHalf, py[i] - postHalf, pz[i],
                               px[i] + postHalf, py[i] + postHalf, pz[i] + height,
                               postR, postG, postB, postA);

            // Intermediate posts at PostSpacing; rails and infill per span between posts.
            for (int i = 1; i < n; i++)
            {
                // Each segment runs from path vertex i to vertex i + 1.
                double sx = px[i];
                double sy = py[i];
                double sz = pz[i];
                double ex = px[i + 1];
                double ey = py[i + 1];
                double ez = pz[i + 1];

                // Zero-length segments from repeated vertices get no posts, rails or infill.
                double segLen = Dist3(sx, sy, sz, ex, ey, ez);
                if (segLen < 1e-6) continue;

                // The segment is split into nPosts equal spans, at least one. A 2.6 segment with
                // 1.0 spacing gives Math.Round(2.6) = 3 spans and 4 stations at t = 0, 1/3, 2/3
                // and 1. Math.Round rounds halves to even, so 2.5 gives 2 spans.
                int nPosts = Math.Max(1, (int)Math.Round(segLen / postSpacing));
                int nRail = nPosts + 1;
                var hx = new double[nRail];
                var hy = new double[nRail];
                var hz = new double[nRail];
                for (int r = 0; r < nRail; r++)
                {
                    double t = nRail == 1 ? 0.0 : r / (double)(nRail - 1);
                    hx[r] = sx + (ex - sx) * t;
                    hy[r] = sy + (ey - sy) * t;
                    hz[r] = sz + (ez - sz) * t;
                    // End stations already carry the vertex posts, so only inner stations get a
                    // post.
                    if (r > 0 && r < nRail - 1)
                    {
                        double cx = hx[r], cy = hy[r], cz = hz[r];
                        EmitPreviewBox(cx - postHalf, cy - postHalf, cz,
                                       cx + postHalf, cy + postHalf, cz + height,
                                       postR, postG, postB, postA);
                    }
                }

                // Each span gets one rail per rail height. Both ends are raised by the same rz, so
                // the rail follows the segment's slope.
                for (int sp = 0; sp < nRail - 1; sp++)
                {
                    for (int rk = 0; rk < railZ.Length; rk++)
                    {
                        double rz = railZ[rk];
                        EmitPreviewRail(railHalf,
                            hx[sp], hy[sp], hz[sp] + rz, hx[sp + 1], hy[sp + 1], hz[sp + 1] + rz,
                            postR, postG, postB, postA);
                    }

                    // Vertical bars between the infill rail bands.
                    if (infillKind == 1 || infillTop <= infillBottom + 1e-4) continue;
                    // Reached only when the infill kind is not 1 and the infill band has positive
                    // height.
                    double spanLen = Dist3(hx[sp], hy[sp], hz[sp], hx[sp + 1], hy[sp + 1], hz[sp + 1]);
                    // Bars sit evenly inside the span and never on its posts. A span of 0.8667
                    // with 0.12 spacing gives floor(7.22) - 1 = 6 bars at t = k/7, and a span
                    // shorter than two spacings gets none.
                    int nInf = Math.Max(0, (int)Math.Floor(spanLen / infill) - 1);
                    for (int k = 1; k <= nInf; k++)
                    {
                        double t = k / (double)(nInf + 1);
                        double ix0 = hx[sp] + (hx[sp + 1] - hx[sp]) * t;
                        double iy0 = hy[sp] + (hy[sp + 1] - hy[sp]) * t;
                        // Bar bottom and top follow the interpolated span height, so bars stay
                        // vertical on sloped segments.
                        double z0 = hz[sp] + (hz[sp + 1] - hz[sp]) * t + infillBottom;
                        double z1 = hz[sp] + (hz[sp + 1] - hz[sp]) * t + infillTop;
                        EmitPreviewBox(ix0 - barHalf, iy0 - barHalf, z0,
                                       ix0 + barHalf, iy0 + barHalf, z1,
                                       postR * 0.92f, postG * 0.92f, postB * 0.92f, postA * 0.85f);
                    }
                }
            }

            // Polygon offset is switched off before the attribute pop.
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_POLYGON_OFFSET_FILL);
            Tao.OpenGl.Gl.glPopAttrib();
        }

        private static double Dist3(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Emits an axis-aligned box from corner (x0,y0,z0) to (x1,y1,z1) as six filled, outlined
        /// quads. The bottom and sides are darkened (0.85 to 0.92) so the box reads as solid
        /// without lighting, while alpha is the same on every face.
        /// </summary>
        private static void EmitPreviewBox(
            double x0, double y0, double z0,
            double x1, double y1, double z1,
            float r, float g, float b, float a)
        {
            // Local helper that applies a per-face shade to the colour but not to the alpha.
            void Q(double ax, double ay, double az, double bx, double by, double bz,
                   double cx, double cy, double cz, double dx, double dy, double dz, float shade)
            {
                EmitPreviewQuad(ax, ay, az, bx, by, bz, cx, cy, cz, dx, dy, dz, r * shade, g * shade, b * shade, a);
            }

            Q(x0, y0, z1, x1, y0, z1, x1, y1, z1, x0, y1, z1, 1f);       // top
            Q(x0, y0, z0, x0, y1, z0, x1, y1, z0, x1, y0, z0, 0.85f);    // bottom
            Q(x0, y0, z0, x1, y0, z0, x1, y0, z1, x0, y0, z1, 0.92f);    // Y-
            Q(x1, y0, z0, x1, y1, z0, x1, y1, z1, x1, y0, z1, 0.88f);    // X+
            Q(x1, y1, z0, x0, y1, z0, x0, y1, z1, x1, y1, z1, 0.92f);    // Y+
            Q(x0, y1, z0, x0, y0, z0, x0, y0, z1, x0, y1, z1, 0.88f);    // X-
        }

        /// <summary>
        /// Emits a rail of square section, 2 * railHalf wide, around the line between the two
        /// points as four side faces; the ends stay open. Segments shorter than 1e-6 draw nothing.
        /// </summary>
        private static void EmitPreviewRail(
            double railHalf,
            double x1, double y1, double z1, double x2, double y2, double z2,
            float r, float g, float b, float a)
        {
            double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
            double len = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (len < 1e-6) return;
            dx /= len; dy /= len; dz /= len;

            // First axis: horizontal, perpendicular to the path.
            double ux = -dy;
            double uy = dx;
            double uz = 0.0;
            double ul = Math.Sqrt(ux * ux + uy * uy);
            if (ul < 1e-6) { ux = 1.0; uy = 0.0; uz = 0.0; }
            else { ux /= ul; uy /= ul; }

            // Second axis: perpendicular to the path and the first axis.
            double vx = dy * uz - dz * uy;
            double vy = dz * ux - dx * uz;
            double vz = dx * uy - dy * ux;
            double vl = Math.Sqrt(vx * vx + vy * vy + vz * vz);
            // v could vanish only if d and u were parallel; world up is used then.
            if (vl < 1e-6)
            {
                vx = 0.0; vy = 0.0; vz = 1.0;
            }
            else
            {
                vx /= vl; vy /= vl; vz /= vl;
            }

            double hx = ux * railHalf;
            double hy = uy * railHalf;
            double hz = uz * railHalf;
            double wx = vx * railHalf;
            double wy = vy * railHalf;
            double wz = vz * railHalf;

            // The faces at -w and +w (bottom and top for a horizontal rail) use the full colour;
            // the two faces at ±h below are shaded 0.9.
            EmitPreviewQuad(x1 - hx - wx, y1 - hy - wy, z1 - hz - wz,
                x1 + hx - wx, y1 + hy - wy, z1 + hz - wz,
                x2 + hx - wx, y2 + hy - wy, z2 + hz - wz,
                x2 - hx - wx, y2 - hy - wy, z2 - hz - wz,
                r, g, b, a);
            EmitPreviewQuad(x1 - hx + wx, y1 - hy + wy, z1 - hz + wz,
                x2 - hx + wx, y2 - hy + wy, z2 - hz + wz,
                x2 + hx + wx, y2 + hy + wy, z2 + hz + wz,
                x1 + hx + wx, y1 + hy + wy, z1 + hz + wz,
                r, g, b, a);
            EmitPreviewQuad(x1 - hx - wx, y1 - hy - wy, z1 - hz - wz,
                x2 - hx - wx, y2 - hy - wy, z2 - hz - wz,
                x2 - hx + wx, y2 - hy + wy, z2 - hz + wz,
                x1 - hx + wx, y1 - hy + wy, z1 - hz + wz,
                r * 0.9f, g * 0.9f, b * 0.9f, a);
            EmitPreviewQuad(x1 + hx - wx, y1 + hy - wy, z1 + hz - wz,
                x1 + hx + wx, y1 + hy + wy, z1 + hz + wz,
                x2 + hx + wx, y2 + hy + wy, z2 + hz + wz,
                x2 + hx - wx, y2 + hy - wy, z2 + hz - wz,
                r * 0.9f, g * 0.9f, b * 0.9f, a);
        }

        /// <summary>
        /// Fills the quad in the given colour, then outlines it in the edge grey at 0.55 alpha.
        /// Line width is set here, and the callers push GL_LINE_BIT so it is restored afterwards.
        /// </summary>
        private static void EmitPreviewQuad(
            double x1, double y1, double z1, double x2, double y2, double z2,
            double x3, double y3, double z3, double x4, double y4, double z4,
            float r, float g, float b, float a)
        {
            Tao.OpenGl.Gl.glColor4f(r, g, b, a);
            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
            Vertex(x1, y1, z1);
            Vertex(x2, y2, z2);
            Vertex(x3, y3, z3);
            Vertex(x4, y4, z4);
            Tao.OpenGl.Gl.glEnd();
            Tao.OpenGl.Gl.glColor4f(EdgeR, EdgeG, EdgeB, 0.55f);
            Tao.OpenGl.Gl.glLineWidth(1.0f);
            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_LINE_LOOP);
            Vertex(x1, y1, z1);
            Vertex(x2, y2, z2);
            Vertex(x3, y3, z3);
            Vertex(x4, y4, z4);
            Tao.OpenGl.Gl.glEnd();
        }

        /// <summary>
        /// Draws markers for the placed points first, then for the hover with its own snap type and
        /// geometry flag.
        /// </summary>
        public static void DrawSnapMarkers()
        {
            if (!IsDrawMode) return;
            int temp = Myglobals.PointNumbersTemp;
            if (Myglobals.drowclick == 1 && temp >= 1)
            {
                // Placed points always show the end-point marker.
                for (int i = 1; i <= temp; i++)
                    GlSnapMarkers.Draw(Myglobals.PointXTemp[i], Myglobals.PointYTemp[i], Myglobals.PointZTemp[i],
                        "EndPoints", true);
            }
            if (_hasHover)
                GlSnapMarkers.Draw(_hoverX, _hoverY, _hoverZ, _snapType, _geomSnap);
        }

        /// <summary>
        /// Snap type of the current hover; empty means no snap, which makes TryGetSnapOverlay
        /// return false.
        /// </summary>
        private static string _snapType = string.Empty;

        /// <summary>
        /// Maps world coordinates (Z up) to GL coordinates: world Z becomes GL Y and world Y
        /// becomes GL -Z. Every vertex in this class goes through this mapping.
        /// </summary>
        private static void Vertex(double x, double y, double z)
        {
            Tao.OpenGl.Gl.glVertex3f((float)x, (float)z, (float)(-y));
        }

        /// <summary>
        /// Any named snap except the work plane counts as geometry; this is the exact complement of
        /// AllowsPolarOrthoAssist.
        /// </summary>
        private static bool IsGeomSnap(string legacyType)
        {
            if (string.IsNullOrEmpty(legacyType)) return false;
            return legacyType != "WorkPlane";
        }

        /// <summary>Polar Track / free Ortho nudge — work-plane hits only.</summary>
        private static bool AllowsPolarOrthoAssist(string legacyType)
        {
            if (string.IsNullOrEmpty(legacyType)) return true;
            return legacyType == "WorkPlane";
        }

        /// <summary>
        /// Compares with a tolerance of 0.001 per axis against temp point index, which is 1-based.
        /// </summary>
        private static bool IsSamePoint(double x, double y, double z, int index)
        {
            return Math.Abs(x - Myglobals.PointXTemp[index]) <= 0.001
                && Math.Abs(y - Myglobals.PointYTemp[index]) <= 0.001
                && Math.Abs(z - Myglobals.PointZTemp[index]) <= 0.001;
        }

        /// <summary>Nearest stair side or slab edge under cursor; full polyline for copy.</summary>
        private static bool TryPickHostPath(double hx, double hy, double hz,
            int mouseX, int mouseY,
            out double[] xs, out double[] ys, out double[] zs, out int n,
            out int hostKind, out int hostIndex, out int hostEdge)
        {
            // Outputs are reset first so a failed pick returns nulls and zeros.
            xs = ys = zs = null;
            n = 0;
            hostKind = 0;
            hostIndex = 0;
            hostEdge = 0;

            double best = double.MaxValue;
            int bestKind = 0;
            int bestIndex = 0;
            int bestEdge = 0;
            List<double> bestXs = null, bestYs = null, bestZs = null;

            // Stairs are scored first and slabs second against one shared best score. A slab
            // replaces a stair only on a strictly lower score, so ties keep the stair.
            CollectStairSideHits(hx, hy, hz, mouseX, mouseY, ref best, ref bestKind, ref bestIndex, ref bestEdge,
                ref bestXs, ref bestYs, ref bestZs);
            CollectSlabEdgeHits(hx, hy, hz, mouseX, mouseY, ref best, ref bestKind, ref bestIndex, ref bestEdge,
                ref bestXs, ref bestYs, ref bestZs);

            // Converts the winner's 0-based lists into 1-based arrays with slot 0 unused, the
            // layout CommitPath expects.
            if (bestXs == null || bestXs.Count < 2) return false;
            n = bestXs.Count;
            xs = new double[n + 1];
            ys = new double[n + 1];
            zs = new double[n + 1];
            for (int i = 0; i < n; i++)
            {
                xs[i + 1] = bestXs[i];
                ys[i + 1] = bestYs[i];
                zs[i + 1] = bestZs[i];
            }
            // hostKind is 1 for a stair side and 2 for a slab edge. hostEdge is the side id (1 or
            // 2) or the slab's starting vertex.
            hostKind = bestKind;
            hostIndex = bestIndex;
            hostEdge = bestEdge;
            return true;
        }

        /// <summary>
        /// Scores both sides of each osnap-eligible stair with at least two points. Nothing is
        /// scored while stairs are hidden.
        /// </summary>
        private static void CollectStairSideHits(double hx, double hy, double hz,
            int mouseX, int mouseY,
            ref double best, ref int bestKind, ref int bestIndex, ref int bestEdge,
            ref List<double> bestXs, ref List<double> bestYs, ref List<double> bestZs)
        {
            if (!GlVisibility.Stairs) return;
            for (int index = 1; index <= Stair.Number; index++)
            {
                if (!GlVisibility.IsStairOsnapEligible(index)) continue;
                StairElements stair;
                if (!StairStoreAccess.TryGetStair(index, out stair) || stair == null) continue;
                int np = stair.PointNumbers;
                if (np < 2) continue;

                // Side 1 is built from point columns 1 then 2, and side 2 from columns 4 then 3.
                TryStairSide(index, stair, np, 1, 2, 1,
                    hx, hy, hz, mouseX, mouseY,
                    ref best, ref bestKind, ref bestIndex, ref bestEdge,
                    ref bestXs, ref bestYs, ref bestZs);
                TryStairSide(index, stair, np, 4, 3, 2,
                    hx, hy, hz, mouseX, mouseY,
                    ref best, ref bestKind, ref bestIndex, ref bestEdge,
                    ref bestXs, ref bestYs, ref bestZs);
            }
        }

        /// <summary>
        /// Builds one stair side as a polyline of np points: column kStart of row 1, then column
        /// kEnd of rows 1 to np - 1. Each segment is scored, and if any beats best the whole
        /// polyline becomes the candidate.
        /// </summary>
        private static void TryStairSide(int stairIndex, StairElements stair, int np,
            int kStart, int kEnd, int edgeId,
            double hx, double hy, double hz,
            int mouseX, int mouseY,
            ref double best, ref int bestKind, ref int bestIndex, ref int bestEdge,
            ref List<double> bestXs, ref List<double> bestYs, ref List<double> bestZs)
        {
            var xs = new List<double>(np + 1);
            var ys = new List<double>(np + 1);
            var zs = new List<double>(np + 1);
            // Any indexing failure on the stair arrays silently drops this side.
            try
            {
                xs.Add(stair.PointX3dsubR[1, kStart]);
                ys.Add(stair.PointY3dsubR[1, kStart]);
                zs.Add(stair.PointZ3dsubR[1, kStart]);
                for (int j = 1; j < np; j++)
                {
                    xs.Add(stair.PointX3dsubR[j, kEnd]);
                    ys.Add(stair.PointY3dsubR[j, kEnd]);
                    zs.Add(stair.PointZ3dsubR[j, kEnd]);
                }
            }
            catch { return; }
            if (xs.Count < 2) return;

            for (int i = 0; i < xs.Count - 1; i++)
            {
                double score = HitScore(hx, hy, hz, mouseX, mouseY,
                    xs[i], ys[i], zs[i], xs[i + 1], ys[i + 1], zs[i + 1]);
                if (score >= best) continue;
                best = score;
                bestKind = 1;
                bestIndex = stairIndex;
                bestEdge = edgeId;
                // The list objects themselves are stored, so several winning segments of one side
                // share the same candidate lists.
                bestXs = xs;
                bestYs = ys;
                bestZs = zs;
            }
        }

        /// <summary>
        /// Scores every edge of each pickable shell of type 1, adding the shell's DX/DY/DZ shift to
        /// the joint coordinates. A winning slab edge yields a two-point path.
        /// </summary>
        private static void CollectSlabEdgeHits(double hx, double hy, double hz,
            int mouseX, int mouseY,
            ref double best, ref int bestKind, ref int bestIndex, ref int bestEdge,
            ref List<double> bestXs, ref List<double> bestYs, ref List<double> bestZs)
        {
            if (!GlVisibility.Floors) return;
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            for (int s = 1; s <= shellCount; s++)
            {
                if (StructuralModelAnalysisBridge.GetShellType(s) != 1) continue; // slab only
                if (!GlVisibility.IsShellPickable(s)) continue;
                int np = StructuralModelAnalysisBridge.GetShellPointNumbers(s);
                if (np < 2) continue;
                double dx = StructuralModelAnalysisBridge.GetShellDX(s);
                double dy = StructuralModelAnalysisBridge.GetShellDY(s);
                double dz = StructuralModelAnalysisBridge.GetShellDZ(s);
                for (int v = 1; v <= np; v++)
                {
                    int j1 = StructuralModelAnalysisBridge.GetShellJointNo(s, v);
                    // The last vertex pairs back with vertex 1, closing the outline; with 4
                    // vertices the edges are 1-2, 2-3, 3-4 and 4-1.
                    int j2 = StructuralModelAnalysisBridge.GetShellJointNo(s, v == np ? 1 : v + 1);
                    // Edges with a joint number of zero or below are skipped.
                    if (j1 <= 0 || j2 <= 0) continue;
                    double x1 = StructuralModelAnalysisBridge.GetX(j1) + dx;
                    double y1 = StructuralModelAnalysisBridge.GetY(j1) + dy;
                    double z1 = StructuralModelAnalysisBridge.GetZ(j1) + dz;
                    double x2 = StructuralModelAnalysisBridge.GetX(j2) + dx;
                    double y2 = StructuralModelAnalysisBridge.GetY(j2) + dy;
                    double z2 = StructuralModelAnalysisBridge.GetZ(j2) + dz;
                    double score = HitScore(hx, hy, hz, mouseX, mouseY,
                        x1, y1, z1, x2, y2, z2);
                    if (score >= best) continue;
                    best = score;
                    bestKind = 2;
                    bestIndex = s;
                    bestEdge = v;
                    bestXs = new List<double> { x1, x2 };
                    bestYs = new List<double> { y1, y2 };
                    bestZs = new List<double> { z1, z2 };
                }
            }
        }

        /// <summary>World distance to segment, refined by screen-space distance when projection succeeds.</summary>
        private static double HitScore(double hx, double hy, double hz,
            int mouseX, int mouseY,
            double x1, double y1, double z1, double x2, double y2, double z2)
        {
            // A segment more than 0.48 from the hover point is out of reach, whatever its screen
            // distance.
            double dWorld = DistPointToSegment(hx, hy, hz, x1, y1, z1, x2, y2, z2);
            if (dWorld > 0.48) return double.MaxValue;

            float sx1, sy1, sx2, sy2;
            // If either end cannot be projected, world distance alone decides, within the tighter
            // HostHitWorld limit.
            if (!GlPick.TryProjectDraderexToClient(x1, y1, z1, out sx1, out sy1) ||
                !GlPick.TryProjectDraderexToClient(x2, y2, z2, out sx2, out sy2))
            {
                return dWorld > HostHitWorld ? double.MaxValue : dWorld;
            }

            double dScreen = DistPointToSegment2d(mouseX, mouseY, sx1, sy1, sx2, sy2);
            // A segment is rejected only when it is both over 14 px away on screen and over 0.12
            // away in world units. One pixel weighs 0.02 world units: 5 px and 0.05 score 0.15,
            // and 20 px and 0.10 score 0.50 but still qualify, since the world distance is within
            // 0.12.
            if (dScreen > HostHitPixels && dWorld > HostHitWorld) return double.MaxValue;
            return dScreen * 0.02 + dWorld;
        }

        /// <summary>
        /// Distance from a point to the nearest point of a 3D segment. The projection is clamped to
        /// [0,1], so past an end it measures to that end, and a degenerate segment measures to its
        /// start.
        /// </summary>
        private static double DistPointToSegment(double px, double py, double pz,
            double x1, double y1, double z1, double x2, double y2, double z2)
        {
            double dx = x2 - x1, dy = y2 - y1, dz = z2 - z1;
            double len2 = dx * dx + dy * dy + dz * dz;
            double t = 0;
            if (len2 > 1e-12)
                t = ((px - x1) * dx + (py - y1) * dy + (pz - z1) * dz) / len2;
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            double cx = x1 + t * dx;
            double cy = y1 + t * dy;
            double cz = z1 + t * dz;
            double ex = px - cx, ey = py - cy, ez = pz - cz;
            return Math.Sqrt(ex * ex + ey * ey + ez * ez);
        }

        /// <summary>
        /// Same clamped projection in screen pixels; segments with squared length up to 1e-6
        /// measure to their start point.
        /// </summary>
        private static double DistPointToSegment2d(double px, double py,
            double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1, dy = y2 - y1;
            double len2 = dx * dx + dy * dy;
            double t = 0;
            if (len2 > 1e-6)
                t = ((px - x1) * dx + (py - y1) * dy) / len2;
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            double cx = x1 + t * dx, cy = y1 + t * dy;
            double ex = px - cx, ey = py - cy;
            return Math.Sqrt(ex * ex + ey * ey);
        }

        /// <summary>Outward horizontal offset from path centroid.</summary>
        private static void OffsetPathXy(double[] xs, double[] ys, int n, double offset)
        {
            // Moves every vertex sideways in XY by offset and leaves Z untouched. New points go
            // into ox/oy first so each tangent uses the original neighbours.
            if (n < 2 || Math.Abs(offset) < 1e-9) return;
            var ox = new double[n + 1];
            var oy = new double[n + 1];
            double cx = 0, cy = 0;
            for (int i = 1; i <= n; i++) { cx += xs[i]; cy += ys[i]; }
            cx /= n;
            cy /= n;

            for (int i = 1; i <= n; i++)
            {
                double dx, dy;
                // The tangent is the first or last segment at the path ends, and the chord between
                // the two neighbours at inner vertices.
                if (i == 1) { dx = xs[2] - xs[1]; dy = ys[2] - ys[1]; }
                else if (i == n) { dx = xs[n] - xs[n - 1]; dy = ys[n] - ys[n - 1]; }
                else { dx = xs[i + 1] - xs[i - 1]; dy = ys[i + 1] - ys[i - 1]; }

                double len = Math.Sqrt(dx * dx + dy * dy);
                // A vertex whose tangent has no XY length, as on a vertical segment, stays where
                // it is.
                if (len < 1e-9) { ox[i] = xs[i]; oy[i] = ys[i]; continue; }
                double nx = -dy / len;
                double ny = dx / len;
                double vx = xs[i] - cx;
                double vy = ys[i] - cy;
                // The left-hand normal is flipped when it points toward the centroid. For the path
                // (0,0), (4,0), (4,3) the centroid is (2.67, 1). At (0,0) the normal (0,1) and v
                // (-2.67, -1) have a dot of -1, so the normal flips to (0,-1) and the point moves
                // to (0, -offset).
                if (nx * vx + ny * vy < 0) { nx = -nx; ny = -ny; }
                ox[i] = xs[i] + nx * offset;
                oy[i] = ys[i] + ny * offset;
            }

            // Results are written back only after every vertex has been computed from the original
            // coordinates.
            for (int i = 1; i <= n; i++)
            {
                xs[i] = ox[i];
                ys[i] = oy[i];
            }
        }
    }
}
