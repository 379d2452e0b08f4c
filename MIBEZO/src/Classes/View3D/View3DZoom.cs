/*
 * Controls zooming and framing in the 3D view by changing the shared zoom factor and screen
 * offsets in Myglobals, calling ViewCamera3D.Shared.ApplyToAmsDraw after each change. Wheel deltas
 * become a factor that ZoomAtScreenPoint applies about a screen point, clamped to limits that
 * FitExtents recomputes from each fitted zoom. FitExtents centres the orbit pivot on the model,
 * projects it at unit zoom through AmsDraw and sizes it to the viewport. A dragged rectangle is
 * tracked by the zoom-window methods, drawn as an overlay and turned into a zoom. The Acc helpers
 * fold points into shared min/max references to build bounds.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes.View3D
{
    /// <summary>
    /// All state here is static, so there is one zoom window and one set of effective limits for
    /// every caller and viewport that uses this class.
    /// </summary>
    public static class View3DZoom
    {
        /// <summary>
        /// Hard bounds on the zoom factor. FitExtents clamps to these directly, and the effective
        /// limits below are always kept inside them.
        /// </summary>
        public const double ZoomMinAbsolute = 1.0;
        public const double ZoomMaxAbsolute = 2000.0;

        /// <summary>
        /// Range that ZoomAtScreenPoint clamps to. It starts at the absolute range and is narrowed
        /// only when a fit succeeds and calls UpdateDynamicLimitsFromFit.
        /// </summary>
        public static double EffectiveZoomMin { get; private set; } = ZoomMinAbsolute;
        public static double EffectiveZoomMax { get; private set; } = ZoomMaxAbsolute;

        /// <summary>Fracción del viewport que ocupa el modelo en Zoom Fit y en zoom ventana.</summary>
        public const double FitFill = 0.88;

        /// <summary>
        /// Caps a single wheel event at three notches, so a fast spin or a high-resolution delta
        /// cannot jump the zoom by more than step cubed at once.
        /// </summary>
        private const int MaxWheelNotches = 3;
        /// <summary>
        /// A drag smaller than this in either width or height is ignored when the zoom window ends,
        /// so a plain click does not zoom.
        /// </summary>
        private const int ZoomWindowMinPixels = 12;

        /// <summary>
        /// True between BeginZoomWindow and EndZoomWindow or CancelZoomWindow; UpdateZoomWindow and
        /// the overlay do nothing while it is false.
        /// </summary>
        public static bool ZoomWindowActive { get; private set; }
        /// <summary>
        /// Corner 0 (ZwX0, ZwY0) is the press point and stays fixed. Corner 1 (ZwX1, ZwY1) follows
        /// the pointer. Either may be the smaller coordinate, so readers take the min and max.
        /// </summary>
        public static int ZwX0 { get; private set; }
        public static int ZwY0 { get; private set; }
        public static int ZwX1 { get; private set; }
        public static int ZwY1 { get; private set; }
        /// <summary>Último Zoom Fit (referencia para límites; no se calcula en cada rueda).</summary>
        public static double LastFitZoom { get; private set; }

        /// <summary>
        /// Turns a wheel delta into a multiplicative zoom factor: step raised to the notch count
        /// (120 delta units per notch, between 1 and 3), inverted for non-positive deltas. Examples
        /// with step 1.12: delta 240 gives 1.12^2 = 1.2544; delta -120 gives 1/1.12 ≈ 0.893; delta
        /// 600 is 5 notches capped to 3, giving about 1.405. A delta of 0 still counts as one notch
        /// and yields 1/step.
        /// </summary>
        public static double FactorFromWheelDelta(int delta, double step)
        {
            // A step at or below 1.001 would give no zoom or an inverted zoom, so it is replaced
            // by a default of 1.12.
            if (step < 1.001) step = 1.12;

            // Hasta 3 muescas por evento.
            int notches = Math.Max(1, Math.Abs(delta) / 120);
            if (notches > MaxWheelNotches) notches = MaxWheelNotches;

            // Math.Pow keeps repeated notches multiplicative, so two events of one notch give the
            // same result as one event of two notches.
            double factor = Math.Pow(step, notches);
            return delta > 0 ? factor : 1.0 / factor;
        }

        /// <summary>
        /// Multiplies the zoom by factor while keeping the world point under (screenX, screenY) on
        /// the same pixel. It treats a screen coordinate as start + world × zoom, takes the world
        /// coordinate under the cursor at the old zoom and solves for new offsets. Returns false
        /// without touching state for a non-positive, NaN or infinite factor, or when clamping
        /// leaves the zoom unchanged. Callers such as EndZoomWindow rely on that false to stop.
        /// </summary>
        public static bool ZoomAtScreenPoint(double factor, int screenX, int screenY)
        {
            if (factor <= 0 || double.IsNaN(factor) || double.IsInfinity(factor))
                return false;

            double old = Myglobals.Zoom3d;
            // A zero or near-zero stored zoom would make the division below blow up, so it is
            // treated as 1.
            if (old < 1e-9) old = 1.0;

            double newZoom = old * factor;
            double zMin = EffectiveZoomMin;
            double zMax = EffectiveZoomMax;
            // Clamped to the effective limits, so repeated wheel zooms stop at the edge instead of
            // overshooting. A factor that is clamped all the way back to the old value is caught
            // by the next check.
            if (newZoom > zMax) newZoom = zMax;
            if (newZoom < zMin) newZoom = zMin;

            // Returning false here tells callers that nothing moved, so they can skip redraws or
            // history work.
            if (Math.Abs(newZoom - old) < 1e-12)
                return false;

            // Punto mundo bajo el cursor.
            double wx = (screenX - Myglobals.startX3d) / old;
            double wy = (screenY - Myglobals.startY3d) / old;

            Myglobals.Zoom3d = newZoom;

            // Example: old zoom 10, startX 100, cursor at 300 gives wx = 20. With factor 2 the new
            // zoom is 20 and startX becomes round(300 − 20 × 20) = −100, and −100 + 20 × 20 = 300,
            // so the same world point stays under the cursor. Rounding to int can shift it by up
            // to half a pixel.
            Myglobals.startX3d = (int)Math.Round(screenX - wx * newZoom);
            Myglobals.startY3d = (int)Math.Round(screenY - wy * newZoom);

            ViewCamera3D.Shared.ApplyToAmsDraw();
            return true;
        }

        /// <summary>
        /// Zooms about the orbit pivot instead of the cursor. It projects the pivot's world
        /// coordinates to screen through AmsDraw.Get3DCoordinate and passes the resulting Xint/Yint
        /// to ZoomAtScreenPoint.
        /// </summary>
        public static bool ZoomAtOrbitPivot(double factor)
        {
            // Called before projecting so AmsDraw uses the current camera; without it the pivot
            // could be projected with stale zoom or offsets and the zoom centre would drift.
            ViewCamera3D.Shared.ApplyToAmsDraw();
            AmsDraw.Get3DCoordinate(
                Myglobals.RotatePointX3d,
                Myglobals.RotatePointY3d,
                Myglobals.RotatePointZ3d);

            return ZoomAtScreenPoint(factor, AmsDraw.Xint, AmsDraw.Yint);
        }

        /// <summary>
        /// Records the fit zoom and derives the effective range from it: the minimum is 1/20 of the
        /// fit and the maximum is 40 times the fit, each kept inside the absolute 1..2000 range.
        /// Invalid fits (non-positive, NaN, infinite) leave everything unchanged.
        /// </summary>
        private static void UpdateDynamicLimitsFromFit(double fitZoom)
        {
            if (fitZoom <= 1e-6 || double.IsNaN(fitZoom) || double.IsInfinity(fitZoom))
                return;

            LastFitZoom = fitZoom;

            const double zoomOutMaxFactor = 40.0;
            const double zoomIntoMaxFactor = 0.05;

            // Examples: fit 50 gives min max(1, 2.5) = 2.5 and max min(2000, 2000) = 2000; fit 10
            // gives min 1 and max 400; fit 100 gives min 5 and max 2000.
            double minZ = Math.Max(ZoomMinAbsolute, fitZoom * zoomIntoMaxFactor);
            double maxZ = Math.Min(ZoomMaxAbsolute, fitZoom * zoomOutMaxFactor);

            if (minZ < 1.0) minZ = 1.0;
            if (maxZ > ZoomMaxAbsolute) maxZ = ZoomMaxAbsolute;
            // If the range would be narrower than one unit, the maximum is reset to twenty times
            // the minimum, capped at the absolute maximum.
            if (maxZ < minZ + 1.0)
                maxZ = Math.Min(ZoomMaxAbsolute, minZ * 20.0);

            EffectiveZoomMin = minZ;
            EffectiveZoomMax = maxZ;
        }

        /// <summary>
        /// Frames all visible geometry in a viewport of the given size. It uses world bounds to set
        /// the orbit pivot, re-applies the orbit angles, projects every point at zoom 1 with zero
        /// offsets to get screen-space spans, then picks the zoom that fills FitFill of the
        /// viewport and offsets that centre the projected box. On success it also narrows the
        /// effective zoom limits. Returns false for a viewport below 40 px, an empty model or a
        /// degenerate projection.
        /// </summary>
        public static bool FitExtents(int viewportWidth, int viewportHeight)
        {
            // Very small viewports (for example a panel that has not been laid out yet) are
            // refused so the fit is not computed against a sliver.
            if (viewportWidth < 40 || viewportHeight < 40)
                return false;

            double minX, minY, minZ, maxX, maxY, maxZ;
            // World bounds come from AccWorld: visible joints, grid points when ShowGrid is 1, and
            // frame and shell joints. If none of these exist there is nothing to frame.
            if (!TryComputeWorldBounds(out minX, out minY, out minZ, out maxX, out maxY, out maxZ))
                return false;

            double cx = (minX + maxX) * 0.5;
            double cy = (minY + maxY) * 0.5;
            double cz = (minZ + maxZ) * 0.5;

            // The orbit pivot moves to the centre of the world box before projecting, so the orbit
            // angles applied next rotate about the model's middle.
            Myglobals.RotatePointX3d = cx;
            Myglobals.RotatePointY3d = cy;
            Myglobals.RotatePointZ3d = cz;
            View3DOrbitCamera.ApplyAngles(Myglobals.valDX, Myglobals.valDY, 8.0f, true, true);

            // The current Myglobals zoom and offsets are saved here and written back after
            // projection. On the failure path they are left as they were before the call.
            double savedZoom = Myglobals.Zoom3d;
            int savedSx = Myglobals.startX3d;
            int savedSy = Myglobals.startY3d;

            // With zoom 1 and zero offsets, each projected coordinate equals its unit-zoom screen
            // value. The spans found below therefore scale linearly with whatever zoom is chosen.
            AmsDraw.Zoom3d = 1.0;
            AmsDraw.startX3d = 0;
            AmsDraw.startY3d = 0;

            double sMinX = double.PositiveInfinity;
            double sMaxX = double.NegativeInfinity;
            double sMinY = double.PositiveInfinity;
            double sMaxY = double.NegativeInfinity;
            int hits = 0;

            AccScreenBounds(ref sMinX, ref sMaxX, ref sMinY, ref sMaxY, ref hits);

            Myglobals.Zoom3d = savedZoom;
            Myglobals.startX3d = savedSx;
            Myglobals.startY3d = savedSy;

            // No projected points, or spans that are not strictly positive (all points on one
            // pixel, or NaN coordinates, where the comparisons are false), abort the fit. The
            // camera is re-applied so drawing resumes with the restored values.
            if (hits < 1 || !(sMaxX > sMinX) || !(sMaxY > sMinY))
            {
                ViewCamera3D.Shared.ApplyToAmsDraw();
                return false;
            }

            // The spans are already known to be positive here. The 1e-6 floor only stops an
            // extremely thin box from producing an enormous ratio before the clamp.
            double spanX = sMaxX - sMinX;
            double spanY = sMaxY - sMinY;
            if (spanX < 1e-6) spanX = 1e-6;
            if (spanY < 1e-6) spanY = 1e-6;

            double fillW = Math.Max(40.0, viewportWidth * FitFill);
            double fillH = Math.Max(40.0, viewportHeight * FitFill);
            // The tighter axis wins. Example: an 800×600 viewport gives fill 704×528. A unit-zoom
            // span of 100×40 gives min(7.04, 13.2) = 7.04, so the model fills 88% of the width.
            double zNew = Math.Min(fillW / spanX, fillH / spanY);

            if (zNew < ZoomMinAbsolute) zNew = ZoomMinAbsolute;
            if (zNew > ZoomMaxAbsolute) zNew = ZoomMaxAbsolute;

            double midX = (sMinX + sMaxX) * 0.5;
            double midY = (sMinY + sMaxY) * 0.5;

            Myglobals.Zoom3d = zNew;
            // Places the unit-zoom box centre at the viewport centre. Example: width 800, midX 10
            // and zoom 7.04 give startX = round(400 − 70.4) = 330.
            Myglobals.startX3d = (int)Math.Round(viewportWidth * 0.5 - midX * zNew);
            Myglobals.startY3d = (int)Math.Round(viewportHeight * 0.5 - midY * zNew);

            // Limits are recomputed from the clamped zoom, so later wheel zooming is bounded
            // relative to this fit.
            UpdateDynamicLimitsFromFit(zNew);
            ViewCamera3D.Shared.ApplyToAmsDraw();
            return true;
        }

        /// <summary>
        /// Starts a drag rectangle with both corners at the press point, so the overlay stays
        /// hidden until the pointer moves.
        /// </summary>
        public static void BeginZoomWindow(int x, int y)
        {
            ZoomWindowActive = true;
            ZwX0 = ZwX1 = x;
            ZwY0 = ZwY1 = y;
        }

        /// <summary>
        /// Moves only the second corner, and only while a drag is active, so stray move events
        /// before Begin or after End are ignored.
        /// </summary>
        public static void UpdateZoomWindow(int x, int y)
        {
            if (!ZoomWindowActive) return;
            ZwX1 = x;
            ZwY1 = y;
        }

        /// <summary>
        /// Ends the drag without zooming. Corner values are left as they are but are no longer
        /// drawn or used.
        /// </summary>
        public static void CancelZoomWindow()
        {
            ZoomWindowActive = false;
        }

        /// <summary>
        /// Finishes the drag at (x, y) and zooms so the rectangle fills FitFill of the viewport,
        /// centred on screen. The active flag is cleared before any check, so a rejected drag also
        /// ends the window. Drags under 12 px on either side and viewports under 40 px return
        /// false.
        /// </summary>
        public static bool EndZoomWindow(int x, int y, int viewportWidth, int viewportHeight)
        {
            if (!ZoomWindowActive) return false;

            ZwX1 = x;
            ZwY1 = y;
            ZoomWindowActive = false;

            int w = Math.Abs(ZwX1 - ZwX0);
            int h = Math.Abs(ZwY1 - ZwY0);
            int left = Math.Min(ZwX0, ZwX1);
            int top = Math.Min(ZwY0, ZwY1);
            int right = Math.Max(ZwX0, ZwX1);
            int bottom = Math.Max(ZwY0, ZwY1);

            // Rejecting small rectangles here also keeps the zoom ratio below from getting very
            // large on a near-zero side.
            if (w < ZoomWindowMinPixels || h < ZoomWindowMinPixels)
                return false;

            if (viewportWidth < 40 || viewportHeight < 40)
                return false;

            // Guardar estado antes de zoom ventana
            View3DViewHistory.PushCurrent();

            // This is a factor applied to the current zoom, not an absolute zoom. Example: an
            // 800×600 viewport and a 200×100 rectangle give min(704/200, 528/100) = min(3.52,
            // 5.28) = 3.52.
            double targetZoom = Math.Min(
                viewportWidth * FitFill / Math.Max(1, w),
                viewportHeight * FitFill / Math.Max(1, h));

            // A rectangle larger than the filled area would give a factor below 1. The floor of
            // 1.01 makes a zoom window always zoom in slightly instead of out.
            if (targetZoom < 1.01) targetZoom = 1.01;

            int cxZoom = (left + right) / 2;
            int cyZoom = (top + bottom) / 2;

            // Zooming about the rectangle centre keeps that centre on the same pixel. This is why
            // a plain shift by (viewport centre − rectangle centre) is enough to centre it
            // afterwards. If the zoom is already at its limit, nothing moves and false is
            // returned. The history entry pushed above still remains.
            if (!ZoomAtScreenPoint(targetZoom, cxZoom, cyZoom))
                return false;

            // Centrar el rectángulo en el viewport
            Myglobals.startX3d += (int)Math.Round(viewportWidth * 0.5 - cxZoom);
            // Example: viewport 800×600 and rectangle centre (500, 200) shift startX by −100 and
            // startY by +100, moving that point to (400, 300).
            Myglobals.startY3d += (int)Math.Round(viewportHeight * 0.5 - cyZoom);

            ViewCamera3D.Shared.ApplyToAmsDraw();
            return true;
        }

        /// <summary>
        /// Paints the current drag rectangle onto g as a translucent fill with a dashed outline. It
        /// does nothing when no drag is active, g is null or the rectangle has zero width or
        /// height.
        /// </summary>
        public static void DrawZoomWindowOverlay(Graphics g)
        {
            if (!ZoomWindowActive || g == null) return;

            int left = Math.Min(ZwX0, ZwX1);
            int top = Math.Min(ZwY0, ZwY1);
            int w = Math.Abs(ZwX1 - ZwX0);
            int h = Math.Abs(ZwY1 - ZwY0);
            if (w < 1 || h < 1) return;

            // Both GDI+ objects are created per paint and released by the using blocks, so
            // repeated redraws during a drag do not accumulate handles.
            using (var fill = new SolidBrush(Color.FromArgb(40, 55, 120, 200)))
            using (var pen = new Pen(Color.FromArgb(220, 40, 90, 180), 1.5f))
            {
                pen.DashStyle = DashStyle.Dash;
                g.FillRectangle(fill, left, top, w, h);
                g.DrawRectangle(pen, left, top, w, h);
            }
        }

        /// <summary>
        /// Convenience entry point: it resolves the main form if none is given, finds the active 3D
        /// viewport size and runs FitExtents.
        /// </summary>
        public static bool FitExtentsFromMainForm(MainForm mf = null, bool syncSessions = true)
        {
            if (mf == null) mf = MainForm.TryGetMainForm();
            if (mf == null) return false;

            int wv, hv;
            if (!TryGetView3DViewportSize(mf, out wv, out hv)) return false;

            bool ok = FitExtents(wv, hv);
            // After a successful fit, the new zoom and offsets held in Myglobals are copied into
            // every 3D view session when syncSessions is true, so other 3D views match the fitted
            // camera.
            if (ok && syncSessions)
                DocumentViewService.SyncSessionsOfKindFromMyglobals(ViewKind.View3D, true);
            return ok;
        }

        /// <summary>
        /// Picks the viewport size from the first source found: the 3D base render target, then a
        /// rendered 3D document viewport, then pictureBox2. Outputs start at 0 so they are defined
        /// on every return path.
        /// </summary>
        private static bool TryGetView3DViewportSize(MainForm mf, out int w, out int h)
        {
            w = h = 0;
            var base3d = ViewRenderTargets.View3DBaseOr(mf);
            if (base3d != null)
            {
                w = base3d.ClientSize.Width;
                h = base3d.ClientSize.Height;
                var ov = ViewRenderTargets.View3DOverlayOr(mf);
                // A base target narrower or shorter than 40 px falls back to the overlay size, and
                // Math.Max keeps the result at 40 or more.
                if (w < 40) w = Math.Max(40, ov != null ? ov.ClientSize.Width : 40);
                if (h < 40) h = Math.Max(40, ov != null ? ov.ClientSize.Height : 40);
                if (w < 40 || h < 40) return false;
                return true;
            }

            // This branch is reached only when there is no base 3D target. Document views then
            // supply the size from the active rendered 3D viewport.
            if (DocumentViewService.DocumentViewsEnabled)
            {
                var vp = DocumentViewService.GetActiveView3DRenderedViewport();
                // With no active rendered viewport, the first split-host viewport whose session
                // kind is View3DRendered is used. The null-conditional chain skips empty slots or
                // viewports without a session.
                if (vp == null && DocumentViewService.SplitHost != null)
                {
                    foreach (var p in DocumentViewService.SplitHost.AllViewports())
                    {
                        if (p?.Session?.Kind == ViewKind.View3DRendered)
                        {
                            vp = p;
                            break;
                        }
                    }
                }
                if (vp != null)
                {
                    w = Math.Max(40, vp.ClientSize.Width);
                    h = Math.Max(40, vp.ClientSize.Height);
                    // Paneles tabbed inicializan con tamaño mínimo hasta layout; usar RenderForm si ya tiene área.
                    if (w <= 40 || h <= 40)
                    {
                        // The viewport size was floored to 40 above, so exactly 40 means it is
                        // still unlaid. The embedded render form is consulted only if it exists
                        // and has not been disposed.
                        var rf = vp.EmbeddedRenderForm;
                        if (rf != null && !rf.IsDisposed)
                        {
                            w = Math.Max(40, rf.ClientSize.Width);
                            h = Math.Max(40, rf.ClientSize.Height);
                        }
                    }
                    if (w < 40 || h < 40) return false;
                    return true;
                }
            }

            // Last resort. The size is floored to 40, so this path always reports success when the
            // picture box exists.
            if (mf.pictureBox2 != null)
            {
                w = Math.Max(40, mf.pictureBox2.ClientSize.Width);
                h = Math.Max(40, mf.pictureBox2.ClientSize.Height);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Bounds of every element counted as shown, with optional toolbar, section-box and slice
        /// filters. The outputs start as +∞/−∞ and stay that way when the result is false.
        /// </summary>
        public static bool TryComputeVisibleElementBounds(out double minX, out double minY, out double minZ,
            out double maxX, out double maxY, out double maxZ,
            bool applyGlToolbarFilters = false,
            bool applySectionBoxFilter  = false,
            bool applyExplorerSliceFilter = false)
        {
            minX = minY = minZ = double.PositiveInfinity;
            maxX = maxY = maxZ = double.NegativeInfinity;
            bool any = false;
            AccVisibleElements(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any,
                applyGlToolbarFilters, applySectionBoxFilter, applyExplorerSliceFilter);
            return any;
        }

        /// <summary>
        /// Same as the visible-bounds method but only for selected elements, including selected
        /// doors, windows and voids. Returns false when nothing selected passes the filters.
        /// </summary>
        public static bool TryComputeSelectedElementBounds(out double minX, out double minY, out double minZ,
            out double maxX, out double maxY, out double maxZ,
            bool applyGlToolbarFilters = false,
            bool applySectionBoxFilter  = false,
            bool applyExplorerSliceFilter = false)
        {
            minX = minY = minZ = double.PositiveInfinity;
            maxX = maxY = maxZ = double.NegativeInfinity;
            bool any = false;
            AccSelectedElements(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any,
                applyGlToolbarFilters, applySectionBoxFilter, applyExplorerSliceFilter);
            return any;
        }

        /// <param name="applyGlToolbarFilters">Interactive 3D toolbar/GL filter path.</param>
        /// <param name="applySectionBoxFilter">When true and SectionBox is active, restricts
        ///   bounds to elements inside the clip volume.</param>
        public static bool TryComputeOrbitPivotBounds(out double minX, out double minY, out double minZ,
            out double maxX, out double maxY, out double maxZ,
            out bool fromSelection,
            bool applyGlToolbarFilters    = false,
            bool applySectionBoxFilter     = false,
            bool applyExplorerSliceFilter  = false)
        {
            // Selection takes priority. If anything selected passes the filters, its bounds are
            // returned and fromSelection is set to true. Otherwise the bounds of all visible
            // elements are used.
            fromSelection = false;
            if (TryComputeSelectedElementBounds(out minX, out minY, out minZ, out maxX, out maxY, out maxZ,
                    applyGlToolbarFilters, applySectionBoxFilter, applyExplorerSliceFilter))
            {
                fromSelection = true;
                return true;
            }

            // This call overwrites the out values left by the failed selection attempt, so callers
            // never see partial selection bounds.
            return TryComputeVisibleElementBounds(out minX, out minY, out minZ, out maxX, out maxY, out maxZ,
                    applyGlToolbarFilters, applySectionBoxFilter, applyExplorerSliceFilter);
        }

        /// <summary>
        /// Unfiltered world bounds used by FitExtents. The infinite starting values are needed
        /// because AccWorld compares against them directly instead of going through AccPt.
        /// </summary>
        private static bool TryComputeWorldBounds(out double minX, out double minY, out double minZ,
            out double maxX, out double maxY, out double maxZ)
        {
            minX = minY = minZ = double.PositiveInfinity;
            maxX = maxY = maxZ = double.NegativeInfinity;
            bool any = false;
            AccWorld(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any);
            return any;
        }


        /// <summary>
        /// Folds one point into the running box. The first point sets min and max outright, so the
        /// starting values do not matter. Later points only widen the box, and any becomes true.
        /// </summary>
        private static void AccPt(ref double minX, ref double minY, ref double minZ, ref double maxX, ref double maxY, ref double maxZ, ref bool any,
            double x, double y, double z)
        {
            // Using the any flag instead of the infinities lets callers pass in any starting
            // values and still get correct bounds.
            if (!any)
            {
                minX = maxX = x;
                minY = maxY = y;
                minZ = maxZ = z;
                any = true;
            }
            else
            {
                if (x < minX) minX = x;
                if (y < minY) minY = y;
                if (z < minZ) minZ = z;
                if (x > maxX) maxX = x;
                if (y > maxY) maxY = y;
                if (z > maxZ) maxZ = z;
            }
        }

        /// <summary>
        /// Applies the per-point filters before folding a point in. A point outside the active
        /// section box, or one failing the slice-plane point test, is dropped.
        /// </summary>
        private static void AccVisiblePt(
            ref double minX, ref double minY, ref double minZ,
            ref double maxX, ref double maxY, ref double maxZ,
            ref bool any, bool clipBox, bool sliceFilter,
            double x, double y, double z)
        {
            // Element loops pass sliceFilter as false for their points, because they already ran
            // the per-element slice test. Only loose joints use the per-point slice test.
            if (clipBox && !GlSectionBox.ContainsAmsPoint(x, y, z)) return;
            if (sliceFilter && !GlExplorerSectionNav.PassesElevationPlanePointFilter(x, y, z)) return;
            AccPt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, x, y, z);
        }

        /// <param name="applyGlToolbarFilters">When true, skips elements hidden by the 3D GL toolbar.</param>
        /// <param name="applySectionBoxFilter">When true, only include elements whose world position is
        /// inside the SectionBox AABB.</param>
        private static void AccVisibleElements(ref double minX, ref double minY, ref double minZ,
            ref double maxX, ref double maxY, ref double maxZ, ref bool any,
            bool applyGlToolbarFilters = false,
            bool applySectionBoxFilter  = false,
            bool applyExplorerSliceFilter = false)
        {
            // Each filter works only when the caller requests it and the matching global mode is
            // on. Otherwise all points pass.
            bool clipBox  = applySectionBoxFilter && GlSectionBox.IsPickFilteringActive;
            bool sliceOn  = applyExplorerSliceFilter && GlExplorerSectionNav.ShouldFilterForSlicePlane;

            // Joint, frame and shell indices here are 1-based and run up to the count, inclusive.
            int joints = StructuralModelAnalysisBridge.GetJointCount();
            for (int j = 1; j <= joints; j++)
            {
                // A visibility value of 0 means counted. Any other value skips the item. The same
                // rule is used for every element kind in this class.
                if (StructuralModelAnalysisBridge.GetVisible(j) != 0) continue;
                AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, sliceOn,
                    StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j), StructuralModelAnalysisBridge.GetZ(j));
            }

            int nf = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= nf; i++)
            {
                if (StructuralModelAnalysisBridge.GetFrameVisible(i) != 0) continue;
                int ft = StructuralModelAnalysisBridge.GetFrameType(i);
                // Frame types 1, 2 and 3 are each checked against their own NotInVeiw flag. Any
                // other type is never excluded by these flags.
                if (ft == 1 && Myglobals.NotInVeiwBeam   != 0) continue;
                if (ft == 2 && Myglobals.NotInVeiwColumn != 0) continue;
                if (ft == 3 && Myglobals.NotInVeiwBrace  != 0) continue;
                if (applyGlToolbarFilters && !GlVisibility.IsFrameIndexVisible(i)) continue;
                if (sliceOn && !GlExplorerSectionNav.PassesElevationPlaneFrameFilter(i)) continue;

                int ja = StructuralModelAnalysisBridge.GetFrameFirstJoint(i),
                    jb = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                // A frame adds only its two end joints. Indices of 0 or less are skipped, so a
                // frame with an unset end still contributes its other end.
                for (int e = 0; e < 2; e++)
                {
                    int nj = e == 0 ? ja : jb;
                    if (nj <= 0) continue;
                    AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false,
                        StructuralModelAnalysisBridge.GetX(nj), StructuralModelAnalysisBridge.GetY(nj), StructuralModelAnalysisBridge.GetZ(nj));
                }
            }

            int ns = StructuralModelAnalysisBridge.GetShellCount();
            for (int k = 1; k <= ns; k++)
            {
                if (StructuralModelAnalysisBridge.GetShellVisible(k) != 0) continue;
                int st = StructuralModelAnalysisBridge.GetShellType(k);
                // Shell types 1, 2 and 4 have NotInVeiw flags. Other types pass this check.
                if (st == 1 && Myglobals.NotInVeiwFloor    != 0) continue;
                if (st == 2 && Myglobals.NotInVeiwWall     != 0) continue;
                if (st == 4 && Myglobals.NotInVeiwFooting  != 0) continue;
                if (applyGlToolbarFilters && !GlVisibility.IsShellIndexVisible(k)) continue;
                if (sliceOn && !GlExplorerSectionNav.PassesElevationPlaneShellFilter(k)) continue;

                int np = StructuralModelAnalysisBridge.GetShellPointNumbers(k);
                for (int p = 1; p <= np; p++)
                {
                    int jn = StructuralModelAnalysisBridge.GetShellJointNo(k, p);
                    if (jn <= 0) continue;
                    AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false,
                        StructuralModelAnalysisBridge.GetX(jn), StructuralModelAnalysisBridge.GetY(jn), StructuralModelAnalysisBridge.GetZ(jn));
                }
            }

            // Arch walls are included unless the toolbar filter is on and has them switched off,
            // or their NotInVeiwAW flag is set. Their points are read from the
            // PointXReal/YReal/ZReal arrays starting at index 1.
            if ((!applyGlToolbarFilters || GlVisibility.ArchWalls) && Myglobals.NotInVeiwAW == 0)
            {
                for (int w = 1; w <= ShellArch.Number; w++)
                {
                    StructuralShellArchElement aw;
                    if (!ShellArchStoreAccess.TryGetShellArch(w, out aw) || aw == null) continue;
                    if (aw.Visible != 0) continue;
                    if (sliceOn && !GlExplorerSectionNav.PassesElevationPlaneArchWallFilter(w)) continue;
                    int npw = aw.PointNumbers;
                    for (int q = 1; q <= npw; q++)
                        AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false,
                            aw.PointXReal[q], aw.PointYReal[q], aw.PointZReal[q]);
                }
            }

            // Stairs use the same gating as arch walls, with the NotInVeiwST flag and their own
            // PointXR/YR/ZR arrays.
            if ((!applyGlToolbarFilters || GlVisibility.Stairs) && Myglobals.NotInVeiwST == 0)
            {
                for (int si = 1; si <= Stair.Number; si++)
                {
                    StairElements st;
                    if (!StairStoreAccess.TryGetStair(si, out st) || st == null) continue;
                    if (st.Visible != 0) continue;
                    if (sliceOn && !GlExplorerSectionNav.PassesElevationPlaneStairFilter(si)) continue;
                    int npst = st.PointNumbers;
                    for (int q = 1; q <= npst; q++)
                        AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false,
                            st.PointXR[q], st.PointYR[q], st.PointZR[q]);
                }
            }

            // Railings and roofs are gated only by the toolbar flags, since no NotInVeiw flag is
            // checked for them.
            if (!applyGlToolbarFilters || GlVisibility.Railings)
            {
                for (int rai = 1; rai <= Railing.Number; rai++)
                {
                    StructuralRailingElement ra;
                    if (!RailingStoreAccess.TryGet(rai, out ra) || ra == null) continue;
                    if (ra.Visible != 0) continue;
                    if (sliceOn && !GlExplorerSectionNav.PassesElevationPlaneRailingFilter(rai)) continue;
                    int npr = ra.PointNumbers;
                    // Each railing point also adds a point raised by the railing height, so the
                    // box covers the top rail. A height of 0.1 or less is replaced by 1.0.
                    // Example: a point at z = 3 with height 0 adds z = 3 and z = 4.
                    double h = ra.Height > 0.1 ? ra.Height : 1.0;
                    for (int q = 1; q <= npr; q++)
                    {
                        AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false,
                            ra.PointX[q], ra.PointY[q], ra.PointZ[q]);
                        AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false,
                            ra.PointX[q], ra.PointY[q], ra.PointZ[q] + h);
                    }
                }
            }

            // Roof indices run from 1 to RoofStoreAccess.Count. Missing or null roofs are skipped.
            if (!applyGlToolbarFilters || GlVisibility.Roofs)
            {
                for (int ri = 1; ri <= RoofStoreAccess.Count; ri++)
                {
                    StructuralRoofElement rf;
                    if (!RoofStoreAccess.TryGet(ri, out rf) || rf == null) continue;
                    if (rf.Visible != 0) continue;
                    if (sliceOn && !GlExplorerSectionNav.PassesElevationPlaneRoofFilter(ri)) continue;
                    int npr = rf.PointNumbers;
                    for (int q = 1; q <= npr; q++)
                        AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false,
                            rf.PointX[q], rf.PointY[q], rf.PointZ[q]);
                }
            }
        }

        /// <summary>
        /// Mirrors AccVisibleElements, adding a selection test per element, then adds the cut boxes
        /// of selected doors, windows and voids. The visibility, NotInVeiw and toolbar rules are
        /// the same as for visible bounds.
        /// </summary>
        private static void AccSelectedElements(ref double minX, ref double minY, ref double minZ,
            ref double maxX, ref double maxY, ref double maxZ, ref bool any,
            bool applyGlToolbarFilters = false,
            bool applySectionBoxFilter  = false,
            bool applyExplorerSliceFilter = false)
        {
            bool clipBox = applySectionBoxFilter && GlSectionBox.IsPickFilteringActive;
            bool sliceOn = applyExplorerSliceFilter && GlExplorerSectionNav.ShouldFilterForSlicePlane;

            int joints = StructuralModelAnalysisBridge.GetJointCount();
            for (int j = 1; j <= joints; j++)
            {
                if (StructuralModelAnalysisBridge.GetVisible(j) != 0)
                    continue;
                // Joints count as selected for codes 1 or 5. Frames, shells, walls, stairs,
                // railings and openings need exactly 1. Roofs accept 1 or 2.
                int selj = StructuralModelAnalysisBridge.GetSelected(j);
                if (selj != 1 && selj != 5)
                    continue;
                AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, sliceOn,
                    StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j), StructuralModelAnalysisBridge.GetZ(j));
            }

            int nf = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= nf; i++)
            {
                if (StructuralModelAnalysisBridge.GetFrameVisible(i) != 0)
                    continue;
                // The selection test comes before the type filters. A selected element of a hidden
                // type is still left out.
                if (StructuralModelAnalysisBridge.GetFrameSelected(i) != 1)
                    continue;
                int ft = StructuralModelAnalysisBridge.GetFrameType(i);
                if (ft == 1 && Myglobals.NotInVeiwBeam != 0) continue;
                if (ft == 2 && Myglobals.NotInVeiwColumn != 0) continue;
                if (ft == 3 && Myglobals.NotInVeiwBrace != 0) continue;
                if (applyGlToolbarFilters && !GlVisibility.IsFrameIndexVisible(i)) continue;
                if (sliceOn && !GlExplorerSectionNav.PassesElevationPlaneFrameFilter(i)) continue;

                int ja = StructuralModelAnalysisBridge.GetFrameFirstJoint(i), jb = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                for (int e = 0; e < 2; e++)
                {
                    int nj = e == 0 ? ja : jb;
                    if (nj <= 0) continue;
                    AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false,
                        StructuralModelAnalysisBridge.GetX(nj), StructuralModelAnalysisBridge.GetY(nj), StructuralModelAnalysisBridge.GetZ(nj));
                }
            }

            int ns = StructuralModelAnalysisBridge.GetShellCount();
            for (int k = 1; k <= ns; k++)
            {
                if (StructuralModelAnalysisBridge.GetShellVisible(k) != 0)
                    continue;
                if (StructuralModelAnalysisBridge.GetShellSelected(k) != 1)
                    continue;
                int st = StructuralModelAnalysisBridge.GetShellType(k);
                if (st == 1 && Myglobals.NotInVeiwFloor != 0) continue;
                if (st == 2 && Myglobals.NotInVeiwWall != 0) continue;
                if (st == 4 && Myglobals.NotInVeiwFooting != 0) continue;
                if (applyGlToolbarFilters && !GlVisibility.IsShellIndexVisible(k)) continue;
                if (sliceOn && !GlExplorerSectionNav.PassesElevationPlaneShellFilter(k)) continue;

                int np = StructuralModelAnalysisBridge.GetShellPointNumbers(k);
                for (int p = 1; p <= np; p++)
                {
                    int jn = StructuralModelAnalysisBridge.GetShellJointNo(k, p);
                    if (jn <= 0) continue;
                    AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false,
                        StructuralModelAnalysisBridge.GetX(jn), StructuralModelAnalysisBridge.GetY(jn), StructuralModelAnalysisBridge.GetZ(jn));
                }
            }

            if ((!applyGlToolbarFilters || GlVisibility.ArchWalls) && Myglobals.NotInVeiwAW == 0)
            {
                for (int w = 1; w <= ShellArch.Number; w++)
                {
                    StructuralShellArchElement aw;
                    if (!ShellArchStoreAccess.TryGetShellArch(w, out aw) || aw == null) continue;
                    if (aw.Visible != 0) continue;
                    if (aw.Selected != 1) continue;
                    if (sliceOn && !GlExplorerSectionNav.PassesElevationPlaneArchWallFilter(w)) continue;
                    int npw = aw.PointNumbers;
                    for (int q = 1; q <= npw; q++)
                        AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false,
                            aw.PointXReal[q], aw.PointYReal[q], aw.PointZReal[q]);
                }
            }
            if ((!applyGlToolbarFilters || GlVisibility.Stairs) && Myglobals.NotInVeiwST == 0)
            {
                for (int si = 1; si <= Stair.Number; si++)
                {
                    StairElements st;
                    if (!StairStoreAccess.TryGetStair(si, out st) || st == null) continue;
                    if (st.Visible != 0) continue;
                    if (st.Selected != 1) continue;
                    if (sliceOn && !GlExplorerSectionNav.PassesElevationPlaneStairFilter(si)) continue;
                    int npst = st.PointNumbers;
                    for (int q = 1; q <= npst; q++)
                        AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false,
                            st.PointXR[q], st.PointYR[q], st.PointZR[q]);
                }
            }

            if (!applyGlToolbarFilters || GlVisibility.Railings)
            {
                for (int rai = 1; rai <= Railing.Number; rai++)
                {
                    StructuralRailingElement ra;
                    if (!RailingStoreAccess.TryGet(rai, out ra) || ra == null) continue;
                    if (ra.Visible != 0) continue;
                    if (ra.Selected != 1) continue;
                    if (sliceOn && !GlExplorerSectionNav.PassesElevationPlaneRailingFilter(rai)) continue;
                    int npr = ra.PointNumbers;
                    double h = ra.Height > 0.1 ? ra.Height : 1.0;
                    for (int q = 1; q <= npr; q++)
                    {
                        AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false,
                            ra.PointX[q], ra.PointY[q], ra.PointZ[q]);
                        AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false,
                            ra.PointX[q], ra.PointY[q], ra.PointZ[q] + h);
                    }
                }
            }

            if (!applyGlToolbarFilters || GlVisibility.Roofs)
            {
                for (int ri = 1; ri <= RoofStoreAccess.Count; ri++)
                {
                    StructuralRoofElement rf;
                    if (!RoofStoreAccess.TryGet(ri, out rf) || rf == null) continue;
                    if (rf.Visible != 0) continue;
                    // Roofs are the only element kind here that also accepts selection code 2.
                    if (rf.Selected != 1 && rf.Selected != 2) continue;
                    if (sliceOn && !GlExplorerSectionNav.PassesElevationPlaneRoofFilter(ri)) continue;
                    int npr = rf.PointNumbers;
                    for (int q = 1; q <= npr; q++)
                        AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false,
                            rf.PointX[q], rf.PointY[q], rf.PointZ[q]);
                }
            }

            // Puertas, ventanas y huecos seleccionados.
            AccSelectedArchOpenings(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any,
                applyGlToolbarFilters, clipBox, sliceOn);
        }

        /// <summary>Seleccionados: incluye puntas de caja de corte para enmarcar en planta/alzado.</summary>
        private static void AccSelectedArchOpenings(ref double minX, ref double minY, ref double minZ,
            ref double maxX, ref double maxY, ref double maxZ, ref bool any,
            bool applyGlToolbarFilters, bool clipBox, bool sliceFilter)
        {
            // Openings are excluded as a group when arch walls are flagged out of view, or when
            // the toolbar filter is on with arch walls hidden. Doors and windows then have their
            // own toolbar switches.
            if (Myglobals.NotInVeiwAW != 0) return;
            if (applyGlToolbarFilters && !GlVisibility.ArchWalls) return;
            if (!applyGlToolbarFilters || GlVisibility.Doors)
            {
                for (int i = 1; i <= ShellArchDoor.Number; i++)
                {
                    StructuralShellArchDoor d;
                    if (!ArchOpeningStoreAccess.TryGetDoor(i, out d) || d == null) continue;
                    if (d.Visible != 0 || d.Selected != 1) continue;
                    AccOneArchOpening(ArchOpeningSupport.ArchOpeningKind.Door, i, ref minX, ref minY, ref minZ,
                        ref maxX, ref maxY, ref maxZ, ref any, clipBox, sliceFilter);
                }
            }
            if (!applyGlToolbarFilters || GlVisibility.Windows)
            {
                for (int i = 1; i <= ShellArchWindow.Number; i++)
                {
                    StructuralShellArchWindow w;
                    if (!ArchOpeningStoreAccess.TryGetWindow(i, out w) || w == null) continue;
                    if (w.Visible != 0 || w.Selected != 1) continue;
                    AccOneArchOpening(ArchOpeningSupport.ArchOpeningKind.Window, i, ref minX, ref minY, ref minZ,
                        ref maxX, ref maxY, ref maxZ, ref any, clipBox, sliceFilter);
                }
            }
            // Voids have no toolbar switch of their own. Only the group checks above and their
            // visibility and selection values apply.
            for (int i = 1; i <= ShellArchOpening.Number; i++)
            {
                StructuralShellArchOpening o;
                if (!ArchOpeningStoreAccess.TryGetOpening(i, out o) || o == null) continue;
                if (o.Visible != 0 || o.Selected != 1) continue;
                AccOneArchOpening(ArchOpeningSupport.ArchOpeningKind.Void, i, ref minX, ref minY, ref minZ,
                    ref maxX, ref maxY, ref maxZ, ref any, clipBox, sliceFilter);
            }
        }

        /// <summary>
        /// Adds the cut box of one opening instance as four points: both plan endpoints (ax, ay)
        /// and (bx, by), each at the bottom z0 and top z1. Their bounding box spans the full x, y
        /// and z range of the cut. Instances without a cut box add nothing.
        /// </summary>
        private static void AccOneArchOpening(ArchOpeningSupport.ArchOpeningKind kind, int index,
            ref double minX, ref double minY, ref double minZ,
            ref double maxX, ref double maxY, ref double maxZ, ref bool any,
            bool clipBox, bool sliceFilter)
        {
            int hostId;
            double ax, ay, bx, by, z0, z1;
            if (!ArchOpeningSupport.TryGetInstanceCutBox(kind, index, out hostId, out ax, out ay, out bx, out by, out z0, out z1))
                return;
            // The slice filter for an opening uses its host arch wall's id, so an opening follows
            // its wall in or out of the slice.
            if (sliceFilter && !GlExplorerSectionNav.PassesElevationPlaneArchWallFilter(hostId)) return;
            AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false, ax, ay, z0);
            AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false, bx, by, z0);
            AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false, ax, ay, z1);
            AccVisiblePt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, clipBox, false, bx, by, z1);
        }

        /// <summary>
        /// Public wrapper that lets other code add the visible grid into a box it is already
        /// building. The same starting-value rules as AccPt apply.
        /// </summary>
        public static void AccVisibleGridInto(ref double minX, ref double minY, ref double minZ,
            ref double maxX, ref double maxY, ref double maxZ, ref bool any)
        {
            AccVisibleGrid(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any);
        }

        /// <summary>
        /// Adds visible grid lines as their two endpoints repeated at every level elevation. Grid
        /// lines add only XY extent, while levels set the Z range. If no line is counted, the grid
        /// points are used instead.
        /// </summary>
        private static void AccVisibleGrid(ref double minX, ref double minY, ref double minZ,
            ref double maxX, ref double maxY, ref double maxZ, ref bool any)
        {
            // Lines of all three directions share one 1-based index range, so their counts are
            // added together.
            int n = GridLine.OnX + GridLine.OnY + GridLine.OnXY;
            // Rango de plantas (los ejes solo aportan XY).
            int all = DROWcls.AllLevels;
            double[] lv = DROWcls.levelValue;
            // With no level data, a single level is used and the two-element array gives z = 0 for
            // it.
            if (all < 1 || lv == null)
            {
                all = 1;
                lv = new double[2];
            }

            bool axisHit = false;
            for (int i = 1; i <= n; i++)
            {
                StructuralGridLine g;
                // Failing to fetch a grid line skips only that line, so one bad entry does not
                // abort the bounds.
                try
                {
                    g = GridStoreAccess.EnsureGridLine(i);
                }
                catch
                {
                    continue;
                }
                if (g == null) continue;
                if (g.Visible != 0) continue;

                double dx = g.X2Real - g.X1Real, dy = g.Y2Real - g.Y1Real;
                // Lines whose squared length is below 1e-8 (length under 1e-4) are skipped and do
                // not set axisHit.
                if (dx * dx + dy * dy < 1e-8) continue;
                axisHit = true;
                // Example: levels at 0 and 3 with all = 2 give four points per line, both
                // endpoints at z = 0 and at z = 3. A level index past the end of the array falls
                // back to z = 0.
                for (int lv_i = 1; lv_i <= all; lv_i++)
                {
                    double z = 0;
                    if (lv_i >= 0 && lv_i < lv.Length) z = lv[lv_i];
                    AccPt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, g.X1Real, g.Y1Real, z);
                    AccPt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any, g.X2Real, g.Y2Real, z);
                }
            }

            // Solo puntos si no hay ejes: no mezclar ambos.
            if (axisHit) return;

            // Grid points have no visibility check here and are added with their own XYZ.
            for (int i = 1; i <= GridPoint.Number3d; i++)
            {
                var gp = GridStoreAccess.EnsureGridPoint(i);
                AccPt(ref minX, ref minY, ref minZ, ref maxX, ref maxY, ref maxZ, ref any,
                    gp.XReal, gp.YReal, gp.ZReal);
            }
        }

        /// <summary>
        /// Builds raw world bounds for FitExtents from visible joints, grid points, frame ends and
        /// shell joints. There are no type, toolbar, section or slice filters. It compares against
        /// the caller's starting values instead of using AccPt, so those values must be +∞/−∞.
        /// </summary>
        private static void AccWorld(ref double minX, ref double minY, ref double minZ,
            ref double maxX, ref double maxY, ref double maxZ, ref bool any)
        {
            int joints = StructuralModelAnalysisBridge.GetJointCount();
            for (int j = 1; j <= joints; j++)
            {
                if (StructuralModelAnalysisBridge.GetVisible(j) != 0) continue;
                double x = StructuralModelAnalysisBridge.GetX(j);
                double y = StructuralModelAnalysisBridge.GetY(j);
                double z = StructuralModelAnalysisBridge.GetZ(j);
                if (x < minX) minX = x;
                if (y < minY) minY = y;
                if (z < minZ) minZ = z;
                if (x > maxX) maxX = x;
                if (y > maxY) maxY = y;
                if (z > maxZ) maxZ = z;
                any = true;
            }

            for (int i = 1; i <= GridPoint.Number3d; i++)
            {
                // When ShowGrid is not 1, the break leaves the loop on its first pass, so no grid
                // point is added.
                if (Myglobals.ShowGrid != 1) break;
                var gp = GridStoreAccess.EnsureGridPoint(i);
                double gx = gp.XReal, gy = gp.YReal, gz = gp.ZReal;
                if (gx < minX) minX = gx;
                if (gy < minY) minY = gy;
                if (gz < minZ) minZ = gz;
                if (gx > maxX) maxX = gx;
                if (gy > maxY) maxY = gy;
                if (gz > maxZ) maxZ = gz;
                any = true;
            }

            // Frame end joints are counted again even though visible joints were already added.
            // This repetition only repeats values and does not change the box.
            int nf = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= nf; i++)
            {
                if (StructuralModelAnalysisBridge.GetFrameVisible(i) != 0) continue;
                int ja = StructuralModelAnalysisBridge.GetFrameFirstJoint(i);
                int jb = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                for (int e = 0; e < 2; e++)
                {
                    int nj = e == 0 ? ja : jb;
                    double x = StructuralModelAnalysisBridge.GetX(nj);
                    double y = StructuralModelAnalysisBridge.GetY(nj);
                    double z = StructuralModelAnalysisBridge.GetZ(nj);
                    if (x < minX) minX = x;
                    if (y < minY) minY = y;
                    if (z < minZ) minZ = z;
                    if (x > maxX) maxX = x;
                    if (y > maxY) maxY = y;
                    if (z > maxZ) maxZ = z;
                    any = true;
                }
            }

            int ns = StructuralModelAnalysisBridge.GetShellCount();
            for (int k = 1; k <= ns; k++)
            {
                if (StructuralModelAnalysisBridge.GetShellVisible(k) != 0) continue;
                int np = StructuralModelAnalysisBridge.GetShellPointNumbers(k);
                for (int p = 1; p <= np; p++)
                {
                    int jn = StructuralModelAnalysisBridge.GetShellJointNo(k, p);
                    if (jn <= 0) continue;
                    double x = StructuralModelAnalysisBridge.GetX(jn);
                    double y = StructuralModelAnalysisBridge.GetY(jn);
                    double z = StructuralModelAnalysisBridge.GetZ(jn);
                    if (x < minX) minX = x;
                    if (y < minY) minY = y;
                    if (z < minZ) minZ = z;
                    if (x > maxX) maxX = x;
                    if (y > maxY) maxY = y;
                    if (z > maxZ) maxZ = z;
                    any = true;
                }
            }
        }

        /// <summary>
        /// Projects the same point sets as AccWorld through AmsDraw.Get3DCoordinate and widens a
        /// screen-space box using the Xint/Yint results. It uses whatever projection AmsDraw
        /// currently holds, which FitExtents sets to zoom 1 with zero offsets.
        /// </summary>
        private static void AccScreenBounds(ref double sMinX, ref double sMaxX, ref double sMinY, ref double sMaxY, ref int hits)
        {
            int joints = StructuralModelAnalysisBridge.GetJointCount();
            for (int j = 1; j <= joints; j++)
            {
                if (StructuralModelAnalysisBridge.GetVisible(j) != 0) continue;
                AmsDraw.Get3DCoordinate(
                    StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j), StructuralModelAnalysisBridge.GetZ(j));
                // Xint/Yint are read right after each projection call, because the next call
                // replaces them.
                double sx = AmsDraw.Xint, sy = AmsDraw.Yint;
                if (sx < sMinX) sMinX = sx;
                if (sx > sMaxX) sMaxX = sx;
                if (sy < sMinY) sMinY = sy;
                if (sy > sMaxY) sMaxY = sy;
                // hits counts projected points, including repeats. FitExtents treats zero as
                // nothing to fit.
                hits++;
            }

            // Unlike AccWorld, this loop projects grid points without checking ShowGrid.
            for (int i = 1; i <= GridPoint.Number3d; i++)
            {
                var gp = GridStoreAccess.EnsureGridPoint(i);
                AmsDraw.Get3DCoordinate(gp.XReal, gp.YReal, gp.ZReal);
                double sx = AmsDraw.Xint, sy = AmsDraw.Yint;
                if (sx < sMinX) sMinX = sx;
                if (sx > sMaxX) sMaxX = sx;
                if (sy < sMinY) sMinY = sy;
                if (sy > sMaxY) sMaxY = sy;
                hits++;
            }

            int nf = StructuralModelAnalysisBridge.GetFrameCount();
            for (int i = 1; i <= nf; i++)
            {
                if (StructuralModelAnalysisBridge.GetFrameVisible(i) != 0) continue;
                int ja = StructuralModelAnalysisBridge.GetFrameFirstJoint(i), jb = StructuralModelAnalysisBridge.GetFrameSecondJoint(i);
                for (int e = 0; e < 2; e++)
                {
                    int nj = e == 0 ? ja : jb;
                    AmsDraw.Get3DCoordinate(
                        StructuralModelAnalysisBridge.GetX(nj), StructuralModelAnalysisBridge.GetY(nj), StructuralModelAnalysisBridge.GetZ(nj));
                    double sx = AmsDraw.Xint, sy = AmsDraw.Yint;
                    if (sx < sMinX) sMinX = sx;
                    if (sx > sMaxX) sMaxX = sx;
                    if (sy < sMinY) sMinY = sy;
                    if (sy > sMaxY) sMaxY = sy;
                    hits++;
                }
            }

            int ns = StructuralModelAnalysisBridge.GetShellCount();
            for (int k = 1; k <= ns; k++)
            {
                if (StructuralModelAnalysisBridge.GetShellVisible(k) != 0) continue;
                int np = StructuralModelAnalysisBridge.GetShellPointNumbers(k);
                for (int p = 1; p <= np; p++)
                {
                    int jn = StructuralModelAnalysisBridge.GetShellJointNo(k, p);
                    if (jn <= 0) continue;
                    AmsDraw.Get3DCoordinate(
                        StructuralModelAnalysisBridge.GetX(jn), StructuralModelAnalysisBridge.GetY(jn), StructuralModelAnalysisBridge.GetZ(jn));
                    double sx = AmsDraw.Xint, sy = AmsDraw.Yint;
                    if (sx < sMinX) sMinX = sx;
                    if (sx > sMaxX) sMaxX = sx;
                    if (sy < sMinY) sMinY = sy;
                    if (sy > sMaxY) sMaxY = sy;
                    hits++;
                }
            }
        }
    }
}
