/*
 * Keeps the main form's floating numeric entry boxes placed over the OpenGL picture box while draw
 * and grip tools run, renders off-screen frames from the GL back buffer into bitmaps, applies the
 * render panel's settings, manages the beam scope list, and clears hover previews when the pointer
 * leaves the view. Most length-cell sync methods follow one path: get the main form, measure
 * pictureBox1, ask the active tool for a layout in picture-box pixels, convert it to this form's
 * client coordinates, and pass it to a main-form sync method. The capture methods letter- or
 * pillar-box a viewport, draw the scene, read the back buffer with glReadPixels, and flip the rows
 * into a 32bpp bitmap. They change the shared flags MainClass.InteractivePreview and
 * MainClass.IsSky, and CaptureSheetFrame also changes camera state, saving and restoring it around
 * the capture. CaptureRecentModelThumbnail tries a sheet frame first, then falls back to
 * _recentThumb* fields that a redraw is meant to fill.
 */
using MIBEZO.Classes;
using MIBEZO.Classes.View3D;
using Microsoft.Win32;
using System;
using System.Windows.Forms;
using System.Drawing;

namespace MIBEZO
{
    public partial class RenderForm : Form
    {
        /// <summary>
        /// Positions the shared length box for the stair draw tool, or hides it when the stair
        /// length overlay is off. All errors are swallowed, so a failed sync leaves the box where
        /// it was.
        /// </summary>
        private void SyncGlStairDrawLengthCell()
        {
            try
            {
                var main = MainForm.TryGetMainForm(); if (main == null || main.IsDisposed) return;
                if (!GlStairDraw.IsLengthOverlayActive())
                {
                    // The box is shared by several tools and windows, so it is hidden only while
                    // this form is its parent; a box hosted elsewhere is left alone.
                    TextBox tbLen = main.LengthInputBoxForGlGrip; if (tbLen != null && !tbLen.IsDisposed && tbLen.Parent == this) main.HideGlFrameDrawLengthCell();
                    return;
                }
                // Flooring both sizes at 1 gives the layout call a positive size even when the
                // picture box has collapsed to zero, for example while the form is minimized.
                int _glw = Math.Max(1, pictureBox1.ClientSize.Width);
                int _glh = Math.Max(1, pictureBox1.ClientSize.Height);
                // Defaults of 60×22 apply when the main form has no box; a real box's size is
                // floored at 40×18, so a box 30 pixels wide is laid out as if it were 40.
                int tbW = 60, tbH = 22;
                try { TextBox tb = main.LengthInputBoxForGlGrip; if (tb != null) { tbW = Math.Max(40, tb.Width); tbH = Math.Max(18, tb.Height); } } catch { }
                int left, top; double wm;
                // A false result means the tool has nothing to place, and the box keeps its last
                // position. The wm output is passed on to the main form unchanged.
                if (!GlStairDraw.TryGetLengthInputLayout(_glw, _glh, tbW, tbH, out left, out top, out wm)) return;
                // The layout is in pictureBox1 client pixels, but the box is parented to this
                // form, so the point goes through screen coordinates into form client coordinates.
                // If pictureBox1 sits at (200, 30) inside the form, a layout left of 100 becomes x
                // = 300.
                var clientPt = PointToClient(pictureBox1.PointToScreen(new Point(left, top)));
                main.SyncGlStairDrawLengthUi(this, clientPt.X, clientPt.Y, wm);
                // This runs only after the cell has been placed and synced, so the stair tool
                // takes its constraint from the cell in its current state.
                GlStairDraw.ApplyConstraintFromLengthCell();
            }
            catch { /* best-effort */ }
        }

        /// <summary>
        /// Same pattern as the stair length cell, but for the stair ΔZ box. No layout is computed:
        /// the position is passed as (0, 0) along with GlStairDraw.RelativeDz.
        /// </summary>
        private void SyncGlStairDrawDzCell()
        {
            try
            {
                var main = MainForm.TryGetMainForm(); if (main == null || main.IsDisposed) return;
                if (!GlStairDraw.IsDzOverlayActive())
                {
                    // As with the length box, the ΔZ UI is ended only when this form currently
                    // hosts the box.
                    TextBox tbDz = main.StairDzInputBoxForGl; if (tbDz != null && !tbDz.IsDisposed && tbDz.Parent == this) main.EndGlStairDrawDzUi();
                    return;
                }
                main.SyncGlStairDrawDzUi(this, 0, 0, GlStairDraw.RelativeDz);
            }
            catch { /* best-effort */ }
        }

        /// <summary>
        /// Roof counterpart of the stair length sync. The same shared length box is hidden through
        /// HideGlFrameDrawLengthCell when the roof overlay is off, and on success GlRoofDraw
        /// applies its constraint after the UI sync.
        /// </summary>
        private void SyncGlRoofDrawLengthCell()
        {
            try
            {
                MainForm main = MainForm.TryGetMainForm(); if (main == null || main.IsDisposed) return;
                if (!GlRoofDraw.IsLengthOverlayActive())
                {
                    TextBox tbLen = main.LengthInputBoxForGlGrip; if (tbLen != null && !tbLen.IsDisposed && tbLen.Parent == this) main.HideGlFrameDrawLengthCell();
                    return;
                }
                int _glw = Math.Max(1, pictureBox1.ClientSize.Width);
                int _glh = Math.Max(1, pictureBox1.ClientSize.Height);
                int tbW = 60, tbH = 22;
                try { TextBox tb = main.LengthInputBoxForGlGrip; if (tb != null) { tbW = Math.Max(40, tb.Width); tbH = Math.Max(18, tb.Height); } } catch { }
                int left, top; double wm;
                if (!GlRoofDraw.TryGetLengthInputLayout(_glw, _glh, tbW, tbH, out left, out top, out wm)) return;
                var clientPt = PointToClient(pictureBox1.PointToScreen(new Point(left, top)));
                main.SyncGlRoofDrawLengthUi(this, clientPt.X, clientPt.Y, wm);
                GlRoofDraw.ApplyConstraintFromLengthCell();
            }
            catch { /* best-effort */ }
        }

        /// <summary>
        /// Places the length box for footprint grips. There is no active-overlay check and no hide
        /// path: when neither grip supplies a layout, the method simply returns.
        /// </summary>
        private void SyncGlRoofGripLengthCell()
        {
            try
            {
                MainForm main = MainForm.TryGetMainForm(); if (main == null || main.IsDisposed) return;
                int _glw = Math.Max(1, pictureBox1.ClientSize.Width);
                int _glh = Math.Max(1, pictureBox1.ClientSize.Height);
                int tbW = 60, tbH = 22;
                try { TextBox tb = main.LengthInputBoxForGlGrip; if (tb != null) { tbW = Math.Max(40, tb.Width); tbH = Math.Max(18, tb.Height); } } catch { }
                int left, top; double wm;
                // Because of the short-circuit, the roof footprint grip is asked first and the
                // slab footprint grip only when the roof grip gives no layout. Either result is
                // routed to SyncGlRoofGripLengthUi.
                if (!GlRoofFootprintGrip.TryGetLengthInputLayout(_glw, _glh, tbW, tbH, out left, out top, out wm) &&
                    !GlSlabFootprintGrip.TryGetLengthInputLayout(_glw, _glh, tbW, tbH, out left, out top, out wm)) return;
                var clientPt = PointToClient(pictureBox1.PointToScreen(new Point(left, top)));
                main.SyncGlRoofGripLengthUi(this, clientPt.X, clientPt.Y, wm);
            }
            catch { /* best-effort */ }
        }

        /// <summary>
        /// Places the length box for the arch wall base grip. When GlArchWallBaseGrip has no
        /// layout, nothing is hidden or moved.
        /// </summary>
        private void SyncGlGripLengthCell()
        {
            try
            {
                MainForm main = MainForm.TryGetMainForm(); if (main == null || main.IsDisposed) return;
                int _glw = Math.Max(1, pictureBox1.ClientSize.Width);
                int _glh = Math.Max(1, pictureBox1.ClientSize.Height);
                int tbW = 60, tbH = 22;
                try { TextBox tb = main.LengthInputBoxForGlGrip; if (tb != null) { tbW = Math.Max(40, tb.Width); tbH = Math.Max(18, tb.Height); } } catch { }
                int left, top; double wm;
                if (!GlArchWallBaseGrip.TryGetLengthInputLayout(_glw, _glh, tbW, tbH, out left, out top, out wm)) return;
                var clientPt = PointToClient(pictureBox1.PointToScreen(new Point(left, top)));
                main.SyncGlArchWallGripLengthUi(this, clientPt.X, clientPt.Y, wm);
            }
            catch { /* best-effort */ }
        }

        /// <summary>
        /// Opening-grip variant. It shares SyncGlArchWallGripLengthUi with the wall grip, and after
        /// syncing it may apply an offset typed into the cell.
        /// </summary>
        private void SyncGlOpeningGripLengthCell()
        {
            try
            {
                MainForm main = MainForm.TryGetMainForm(); if (main == null || main.IsDisposed) return;
                int _glw = Math.Max(1, pictureBox1.ClientSize.Width);
                int _glh = Math.Max(1, pictureBox1.ClientSize.Height);
                int tbW = 60, tbH = 22;
                try { TextBox tb = main.LengthInputBoxForGlGrip; if (tb != null) { tbW = Math.Max(40, tb.Width); tbH = Math.Max(18, tb.Height); } } catch { }
                int left, top; double wm;
                if (!GlArchOpeningGrip.TryGetLengthInputLayout(_glw, _glh, tbW, tbH, out left, out top, out wm)) return;
                var clientPt = PointToClient(pictureBox1.PointToScreen(new Point(left, top)));
                main.SyncGlArchWallGripLengthUi(this, clientPt.X, clientPt.Y, wm);
                // When the typed offset changed the model, the repaint is posted with BeginInvoke
                // so callUpdate runs after the current handler returns, not re-entrantly inside
                // it. A failure to post, for example with no window handle, is ignored.
                if (GlArchOpeningGrip.TryApplyTypedOffsetNow())
                {
                    try { BeginInvoke(new Action(callUpdate)); } catch { }
                }
            }
            catch { /* best-effort */ }
        }

        /// <summary>
        /// Same as the opening-grip sync, but driven by GlArchOpeningPlace. It uses the same
        /// main-form sync method and the same deferred repaint after a typed offset is applied.
        /// </summary>
        private void SyncGlOpeningPlaceLengthCell()
        {
            try
            {
                MainForm main = MainForm.TryGetMainForm(); if (main == null || main.IsDisposed) return;
                int _glw = Math.Max(1, pictureBox1.ClientSize.Width);
                int _glh = Math.Max(1, pictureBox1.ClientSize.Height);
                int tbW = 60, tbH = 22;
                try { TextBox tb = main.LengthInputBoxForGlGrip; if (tb != null) { tbW = Math.Max(40, tb.Width); tbH = Math.Max(18, tb.Height); } } catch { }
                int left, top; double wm;
                if (!GlArchOpeningPlace.TryGetLengthInputLayout(_glw, _glh, tbW, tbH, out left, out top, out wm)) return;
                var clientPt = PointToClient(pictureBox1.PointToScreen(new Point(left, top)));
                main.SyncGlArchWallGripLengthUi(this, clientPt.X, clientPt.Y, wm);
                if (GlArchOpeningPlace.TryApplyTypedOffsetNow())
                {
                    try { BeginInvoke(new Action(callUpdate)); } catch { }
                }
            }
            catch { /* best-effort */ }
        }

        /// <param name="redraw">When <c>true</c>, calls <c>callUpdate</c> so the viewport repaints.</param>
        public void SyncCameraFromAuthoring(bool redraw)
        {
            // The camera is not touched here: with redraw false the call does nothing, and with
            // true it only repaints, swallowing any error.
            if (IsDisposed) return;
            try { if (redraw) callUpdate(); }
            catch { /* best-effort */ }
        }

        /// <summary>
        /// Builds a small thumbnail of the model for the recent-models list. A fixed-angle sheet frame is
        /// tried first; if that fails, the next viewport redraw is asked to grab the frame instead.
        /// </summary>
        public System.Drawing.Bitmap CaptureRecentModelThumbnail(int maxW, int maxH)
        {
            // Null is returned, with no rendering, when the form or its handle is gone or the view
            // is smaller than 8×8 pixels.
            if (IsDisposed || !IsHandleCreated || pictureBox1 == null) return null;
            if (pictureBox1.ClientSize.Width < 8 || pictureBox1.ClientSize.Height < 8) return null;

            // Requested bounds are floored at 32×32, so a request of 16×16 yields a thumbnail up
            // to 32×32.
            maxW = Math.Max(32, maxW);
            maxH = Math.Max(32, maxH);

            System.Drawing.Bitmap sheet = null;
            try
            {
                try
                {
                    // The sheet frame is rendered at least 360×260 and then scaled down, at yaw
                    // 35° and pitch 50°. For maxW 96 and maxH 72, a 360×260 frame is captured and
                    // fitted into 96×72.
                    if (CaptureSheetFrame(ref sheet, Math.Max(maxW, 360), Math.Max(maxH, 260), 35.0, 50.0) && sheet != null)
                        return ScaleRecentThumbnail(sheet, maxW, maxH);
                }
                catch { /* fall back to viewport grab */ }
            }
            finally
            {
                // This finally block runs on both the success and the fall-through path. It
                // disposes the intermediate sheet, since the returned thumbnail is a separate
                // bitmap, and repaints the live view.
                if (sheet != null) { try { sheet.Dispose(); } catch { } }
                try { callUpdate(); } catch { }
            }

            // Fallback: the redraw picks up the requested size and stores the grabbed frame.
            _recentThumbMaxW = maxW;
            // A nonzero _recentThumbMaxW marks a pending request for the redraw below. Clearing
            // _recentThumbResult first means only a frame stored during this redraw can be
            // returned.
            _recentThumbMaxH = maxH;
            _recentThumbResult = null;
            try
            {
                try { callUpdate(); }
                catch
                {
                    // If the redraw threw, any partly stored bitmap is disposed and the caller
                    // gets null.
                    if (_recentThumbResult != null)
                    {
                        try { _recentThumbResult.Dispose(); } catch { }
                        _recentThumbResult = null;
                    }
                    return null;
                }
            }
            finally
            {
                // Resetting the width to 0 ends the request, so later ordinary redraws do not
                // store thumbnails.
                _recentThumbMaxW = 0;
            }

            // Ownership of the bitmap passes to the caller, and the field is cleared so it is not
            // returned twice. If the redraw stored nothing, the result is null.
            System.Drawing.Bitmap result = _recentThumbResult;
            _recentThumbResult = null;
            return result;
        }

        /// <summary>
        /// Fits src inside maxW×maxH while keeping its aspect ratio, never enlarges it, and keeps
        /// each side at least 2 pixels. For example, 720×520 into 96×72 gives scale min(0.133,
        /// 0.138) = 0.133, so the result is 96×69.
        /// </summary>
        private static System.Drawing.Bitmap ScaleRecentThumbnail(System.Drawing.Bitmap src, int maxW, int maxH)
        {
            double scale = Math.Min((double)maxW / Math.Max(1, src.Width), (double)maxH / Math.Max(1, src.Height));
            if (scale > 1.0) scale = 1.0;
            int w = Math.Max(2, (int)Math.Round(src.Width * scale));
            int h = Math.Max(2, (int)Math.Round(src.Height * scale));
            // The thumbnail is 24bpp with no alpha, so a white clear gives any transparent source
            // pixels a white background.
            System.Drawing.Bitmap thumb = new System.Drawing.Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(thumb))
            {
                g.Clear(Color.White);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                g.DrawImage(src, new System.Drawing.Rectangle(0, 0, w, h));
            }
            return thumb;
        }

        /// <summary>
        /// Reads the whole pictureBox1 client area from the back buffer of the current GL context
        /// and returns a scaled 24bpp copy that the caller owns. It returns null below 2×2.
        /// </summary>
        private System.Drawing.Bitmap GrabViewportThumbnail(int maxW, int maxH)
        {
            int clientW = pictureBox1.ClientSize.Width;
            int clientH = pictureBox1.ClientSize.Height;
            if (clientW < 2 || clientH < 2) return null;

            // glFinish makes pending drawing complete before the back buffer is read.
            Tao.OpenGl.Gl.glFinish();
            Tao.OpenGl.Gl.glReadBuffer(Tao.OpenGl.Gl.GL_BACK);
            // Rows are 4 bytes per pixel, so with pack alignment 4 each row is exactly clientW*4
            // bytes and tmp has no padding between rows.
            Tao.OpenGl.Gl.glPixelStorei(Tao.OpenGl.Gl.GL_PACK_ALIGNMENT, 4);
            int rowBytes = clientW * 4;
            byte[] tmp = new byte[rowBytes * clientH];
            Tao.OpenGl.Gl.glReadPixels(0, 0, clientW, clientH,
                Tao.OpenGl.Gl.GL_BGRA, Tao.OpenGl.Gl.GL_UNSIGNED_BYTE, tmp);

            System.Drawing.Bitmap full = new System.Drawing.Bitmap(clientW, clientH, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                System.Drawing.Imaging.BitmapData bd = full.LockBits(
                    new System.Drawing.Rectangle(0, 0, clientW, clientH),
                    System.Drawing.Imaging.ImageLockMode.WriteOnly,
                    System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                try
                {
                    // The copy length is capped at the smaller of the GL row and the bitmap
                    // stride, so a row never overruns the locked bitmap row.
                    int dstStride = bd.Stride;
                    // GL readback is bottom-up; flip rows so the bitmap is top-down.
                    for (int y = 0; y < clientH; y++)
                        System.Runtime.InteropServices.Marshal.Copy(tmp, (clientH - 1 - y) * rowBytes,
                            System.IntPtr.Add(bd.Scan0, y * dstStride), Math.Min(rowBytes, dstStride));
                }
                finally
                {
                    full.UnlockBits(bd);
                }

                // Same fit rule as ScaleRecentThumbnail. A 1000×600 view with a 200×150 limit
                // gives scale min(0.2, 0.25) = 0.2, so the thumbnail is 200×120.
                double scale = Math.Min((double)maxW / clientW, (double)maxH / clientH);
                if (scale > 1.0) scale = 1.0;
                int w = Math.Max(2, (int)Math.Round(clientW * scale));
                int h = Math.Max(2, (int)Math.Round(clientH * scale));
                System.Drawing.Bitmap thumb = new System.Drawing.Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                using (Graphics g = Graphics.FromImage(thumb))
                {
                    g.Clear(Color.White);
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    g.DrawImage(full, new System.Drawing.Rectangle(0, 0, w, h));
                }
                return thumb;
            }
            finally
            {
                // The full-size intermediate bitmap is always disposed; only the scaled thumbnail
                // leaves the method.
                full.Dispose();
            }
        }

        /// <summary>
        /// Renders the current scene into <paramref name="cache"/> for use as a 2D editing underlay.
        /// The render is letter-/pillar-boxed to the requested aspect ratio, drawn in interactive
        /// preview mode without sky, and read back with <c>glReadPixels</c>.
        /// On any error the function returns <c>false</c>.
        /// </summary>
        /// <param name="cache">Target bitmap. Re-allocated when sizes mismatch.</param>
        /// <param name="preferW">Preview width in pixels; defaults to the GL client width.</param>
        /// <param name="preferH">Preview height in pixels; defaults to the GL client height.</param>
        public bool CaptureUnderlayFrame(ref System.Drawing.Bitmap cache, int preferW = 0, int preferH = 0)
        {
            // Fails without drawing when the form or its handle is gone or the GL client is
            // smaller than 2×2.
            if (IsDisposed || !IsHandleCreated) return false;
            int clientW = pictureBox1.ClientSize.Width;
            int clientH = pictureBox1.ClientSize.Height;
            if (clientW < 2 || clientH < 2) return false;

            // Default to the GL client size.
            if (preferW < 2) preferW = clientW;
            // Values below 2 for preferW or preferH count as unset, so the default arguments of 0
            // capture at the client aspect ratio.
            if (preferH < 2) preferH = clientH;

            try
            {
                // GL calls need this form's context to be current, and the orbit center is
                // recomputed from the model before the authoring camera is applied.
                EnsureGlContextCurrentForInteraction();
                Camara.ComputeOrbitCenterFromModel();

                // Letter-box: choose the largest rectangle with the desired aspect ratio that fits
                // inside the GL client area, centered.
                float targetAspect = (float)preferW / preferH;
                // Example: a 1200×600 client (aspect 2.0) with a 4:3 target (aspect 1.333) takes
                // the wider branch, so viewH = 600, viewW = 800, viewX = 200 and viewY = 0.
                float clientAspect = (float)clientW / clientH;
                int viewW, viewH, viewX, viewY;
                if (clientAspect > targetAspect)
                {
                    // Client is wider than target → pillarbox the left/right.
                    viewH = clientH;
                    viewW = Math.Max(2, (int)(clientH * targetAspect));
                    viewX = (clientW - viewW) / 2;
                    viewY = 0;
                }
                else
                {
                    // Client is taller than target → letterbox the top/bottom.
                    viewW = clientW;
                    viewH = Math.Max(2, (int)(clientW / targetAspect));
                    viewX = 0;
                    viewY = (clientH - viewH) / 2;
                }

                // The previous flags are saved so they can be put back once the frame has been
                // read. Interactive preview is forced on for this capture.
                bool prevInteractive = MainClass.InteractivePreview;
                int prevIsSky = MainClass.IsSky;
                // Underlay capture never draws sky.
                MainClass.InteractivePreview = true;
                MainClass.IsSky = 0;

                Tao.OpenGl.Gl.glViewport(viewX, viewY, viewW, viewH);
                Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_PROJECTION);
                Tao.OpenGl.Gl.glLoadIdentity();

                // Orthographic projection, used when View3dPerspective is 0. The half-height grows
                // with viewH and Aperture (floored at 0.35) and shrinks with Zoom3d (floored at 1)
                // times 50. With viewH 600, Aperture 1 and Zoom3d 1, halfH = 300 / 50 = 6 and
                // halfW = 6 × 1.333 = 8.
                if (Myglobals.View3dPerspective == 0)
                {
                    double orthoV = Math.Max(0.35, Math.Abs((double)Myglobals.Aperture));
                    double halfH = (viewH * 0.5) * orthoV / (Math.Max(1.0, Myglobals.Zoom3d) * 50.0);
                    double halfW = halfH * targetAspect;
                    Tao.OpenGl.Gl.glOrtho(-halfW, halfW, -halfH, halfH, 0.1, 500.0);
                }
                else
                {
                    // The perspective projection uses the authoring field of view and the target
                    // aspect, so the letterboxed image is not stretched.
                    Tao.OpenGl.Glu.gluPerspective(Camara.AuthoringFovDegrees(), targetAspect, 0.1, 500.0);
                }

                // White backdrop behind the captured model.
                Tao.OpenGl.Gl.glClearColor(1.0f, 1.0f, 1.0f, 1.0f);
                Tao.OpenGl.Gl.glClear(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT);

                // The authoring look-at matrices are applied, not the live-view ones, so the
                // underlay matches the authoring camera.
                mainClass.Camara.ApplyAuthoringLookAtMatrices();
                mainClass.DibujarScene();

                // Read back the just-finished frame BEFORE swapping; the back buffer still holds it.
                Tao.OpenGl.Gl.glReadBuffer(Tao.OpenGl.Gl.GL_BACK);
                Tao.OpenGl.Gl.glPixelStorei(Tao.OpenGl.Gl.GL_PACK_ALIGNMENT, 4);
                // Only the viewport rectangle is read, at viewX and viewY, so the bars outside it
                // are not part of the bitmap.
                int rowBytes = viewW * 4;
                byte[] tmp = new byte[rowBytes * viewH];
                Tao.OpenGl.Gl.glReadPixels(viewX, viewY, viewW, viewH,
                    Tao.OpenGl.Gl.GL_BGRA, Tao.OpenGl.Gl.GL_UNSIGNED_BYTE, tmp);

                SwapBuffers(hdc);

                // Restore render-mode flags.
                MainClass.InteractivePreview = prevInteractive;
                MainClass.IsSky = prevIsSky;

                // Put the camera back on the full viewport.
                try
                {
                    // The camera is placed back on the full client size and synced from the
                    // authoring view. Errors here are swallowed so they cannot throw away a frame
                    // that has already been read.
                    mainClass.Camara.PlaceCamera(clientW, clientH);
                    Camara.TrySyncFromAuthoringView();
                }
                catch { }

                System.Drawing.Imaging.PixelFormat wantFmt = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
                // The caller's bitmap is reused when size and format already match. Otherwise it
                // is disposed and replaced, and the new instance reaches the caller through the
                // ref parameter.
                if (cache == null || cache.Width != viewW || cache.Height != viewH || cache.PixelFormat != wantFmt)
                {
                    if (cache != null) { try { cache.Dispose(); } catch { } }
                    cache = new System.Drawing.Bitmap(viewW, viewH, wantFmt);
                }

                // For 32bpp the bitmap stride equals viewW*4, so copying rowBytes per row fills
                // each destination row exactly.
                System.Drawing.Imaging.BitmapData bd = cache.LockBits(
                    new System.Drawing.Rectangle(0, 0, viewW, viewH),
                    System.Drawing.Imaging.ImageLockMode.WriteOnly,
                    wantFmt);
                try
                {
                    int dstStride = bd.Stride;
                    IntPtr dstPtr = bd.Scan0;
                    for (int y = 0; y < viewH; y++)
                    {
                        // GL readback is bottom-up; flip rows so the bitmap is top-down.
                        int srcOff = (viewH - 1 - y) * rowBytes;
                        System.Runtime.InteropServices.Marshal.Copy(tmp, srcOff,
                            System.IntPtr.Add(dstPtr, y * dstStride), rowBytes);
                    }
                }
                finally
                {
                    cache.UnlockBits(bd);
                }

                return true;
            }
            catch
            {
                // Any failure gives false. The cache may then still hold an earlier frame or have
                // been replaced by a blank bitmap.
                return false;
            }
        }

        /// <summary>
        /// Renders the whole model from a fixed yaw/pitch into <paramref name="cache"/> and restores
        /// the live camera and render flags afterwards.
        /// </summary>
        public bool CaptureSheetFrame(ref System.Drawing.Bitmap cache, int preferW, int preferH, double yawDeg, double pitchDeg)
        {
            // Same guards and default-size rule as CaptureUnderlayFrame.
            if (IsDisposed || !IsHandleCreated) return false;
            int clientW = pictureBox1.ClientSize.Width;
            int clientH = pictureBox1.ClientSize.Height;
            if (clientW < 2 || clientH < 2) return false;

            if (preferW < 2) preferW = clientW;
            if (preferH < 2) preferH = clientH;

            // Snapshot the camera and render flags so the live view is left untouched.
            float savedEyeX = Camara.eyex;
            float savedEyeY = Camara.eyey;
            float savedEyeZ = Camara.eyez;
            float savedAngleX = Camara.angleX;
            float savedAngleY = Camara.angleY;
            float savedOrthoHalfH = Camara.OrthographicHalfHeight;
            float savedOrbitX = Camara.OrbitCenterX;
            float savedOrbitY = Camara.OrbitCenterY;
            float savedOrbitZ = Camara.OrbitCenterZ;
            float savedModelX = Camara.ModelCenterX;
            float savedModelY = Camara.ModelCenterY;
            float savedModelZ = Camara.ModelCenterZ;
            float savedPanX = Camara.PanOffsetX;
            float savedPanY = Camara.PanOffsetY;
            float savedPanZ = Camara.PanOffsetZ;
            double savedYaw = Camara.OrbitYawDeg;
            int savedViewportW = Camara.ViewportWidth;
            int savedViewportH = Camara.ViewportHeight;
            bool savedEyeRelative = Camara.EyeIsRelativeToOrbit;
            bool savedHasOrbit = Camara.HasOrbitCenter;
            bool savedHasModel = Camara.HasModelCenter;
            bool prevInteractive = MainClass.InteractivePreview;
            int prevIsSky = MainClass.IsSky;

            try
            {
                EnsureGlContextCurrentForInteraction();

                // The letter- and pillar-boxing follows the same rule as CaptureUnderlayFrame, so
                // the frame has the preferW:preferH aspect ratio.
                float targetAspect = (float)preferW / preferH;
                float clientAspect = (float)clientW / clientH;
                int viewW, viewH, viewX, viewY;
                if (clientAspect > targetAspect)
                {
                    viewH = clientH;
                    viewW = Math.Max(2, (int)(clientH * targetAspect));
                    viewX = (clientW - viewW) / 2;
                    viewY = 0;
                }
                else
                {
                    viewW = clientW;
                    viewH = Math.Max(2, (int)(clientW / targetAspect));
                    viewX = 0;
                    viewY = (clientH - viewH) / 2;
                }

                // Unlike the underlay capture, interactive preview is turned off here, and sky is
                // disabled as in that capture.
                MainClass.InteractivePreview = false;
                MainClass.IsSky = 0;

                Tao.OpenGl.Gl.glViewport(viewX, viewY, viewW, viewH);
                // The camera is placed for the capture viewport, fitted to the model, and set to
                // the requested yaw and pitch at the fitted eye distance. It is then placed again
                // so its matrices reflect the new orientation.
                mainClass.Camara.PlaceCamera(viewW, viewH);
                Camara.FitViewToModel();
                float eyeDist = Camara.EyeOffsetLength();
                // The eye distance is floored at 5, so a fitted offset of 3.2 is raised to 5
                // before the yaw and pitch are applied.
                if (eyeDist < 5f) eyeDist = 5f;
                GlViewCube.SetCamaraYawPitch(yawDeg, pitchDeg, eyeDist);
                mainClass.Camara.PlaceCamera(viewW, viewH);

                // The background comes from the scene lighting's clear color rather than white.
                // Depth writes and testing are enabled and 2D texturing is turned off and unbound
                // so the draw starts from a known GL state.
                GlSceneLighting.ApplyClearColor();
                Tao.OpenGl.Gl.glDepthMask(Tao.OpenGl.Gl.GL_TRUE);
                Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
                Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
                Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0);
                Tao.OpenGl.Gl.glClear(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT);

                // ApplyMatrices is used here, not the authoring look-at used for underlays.
                mainClass.Camara.ApplyMatrices();
                mainClass.DibujarScene();
                // glFinish completes the draw before the read. The back buffer is read without
                // being swapped, and the live view is redrawn in the finally block when
                // View3DGlPreview.IsOpen.
                Tao.OpenGl.Gl.glFinish();

                Tao.OpenGl.Gl.glReadBuffer(Tao.OpenGl.Gl.GL_BACK);
                Tao.OpenGl.Gl.glPixelStorei(Tao.OpenGl.Gl.GL_PACK_ALIGNMENT, 4);
                int rowBytes = viewW * 4;
                byte[] tmp = new byte[rowBytes * viewH];
                Tao.OpenGl.Gl.glReadPixels(viewX, viewY, viewW, viewH,
                    Tao.OpenGl.Gl.GL_BGRA, Tao.OpenGl.Gl.GL_UNSIGNED_BYTE, tmp);

                System.Drawing.Imaging.PixelFormat wantFmt = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
                if (cache == null || cache.Width != viewW || cache.Height != viewH || cache.PixelFormat != wantFmt)
                {
                    if (cache != null) { try { cache.Dispose(); } catch { } }
                    cache = new System.Drawing.Bitmap(viewW, viewH, wantFmt);
                }

                System.Drawing.Imaging.BitmapData bd = cache.LockBits(
                    new System.Drawing.Rectangle(0, 0, viewW, viewH),
                    System.Drawing.Imaging.ImageLockMode.WriteOnly,
                    wantFmt);
                try
                {
                    int dstStride = bd.Stride;
                    IntPtr dstPtr = bd.Scan0;
                    for (int y = 0; y < viewH; y++)
                    {
                        int srcOff = (viewH - 1 - y) * rowBytes;
                        System.Runtime.InteropServices.Marshal.Copy(tmp, srcOff,
                            System.IntPtr.Add(dstPtr, y * dstStride), rowBytes);
                    }
                }
                finally
                {
                    cache.UnlockBits(bd);
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // The restore is wrapped in its own try so that an error here cannot replace the
                // method's return value with an exception.
                try
                {
                    Camara.eyex = savedEyeX;
                    Camara.eyey = savedEyeY;
                    Camara.eyez = savedEyeZ;
                    Camara.angleX = savedAngleX;
                    Camara.angleY = savedAngleY;
                    Camara.OrthographicHalfHeight = savedOrthoHalfH;
                    Camara.OrbitCenterX = savedOrbitX;
                    Camara.OrbitCenterY = savedOrbitY;
                    Camara.OrbitCenterZ = savedOrbitZ;
                    Camara.ModelCenterX = savedModelX;
                    Camara.ModelCenterY = savedModelY;
                    Camara.ModelCenterZ = savedModelZ;
                    Camara.PanOffsetX = savedPanX;
                    Camara.PanOffsetY = savedPanY;
                    Camara.PanOffsetZ = savedPanZ;
                    Camara.OrbitYawDeg = savedYaw;
                    Camara.ViewportWidth = savedViewportW;
                    Camara.ViewportHeight = savedViewportH;
                    Camara.EyeIsRelativeToOrbit = savedEyeRelative;
                    Camara.HasOrbitCenter = savedHasOrbit;
                    Camara.HasModelCenter = savedHasModel;
                    MainClass.InteractivePreview = prevInteractive;
                    MainClass.IsSky = prevIsSky;

                    // The GL viewport goes back to the full client area, at least 1×1, before the
                    // camera is placed again for the live view.
                    Tao.OpenGl.Gl.glViewport(0, 0, Math.Max(1, clientW), Math.Max(1, clientH));
                    mainClass.Camara.PlaceCamera(clientW, clientH);
                    if (View3DGlPreview.IsOpen && !IsDisposed) callUpdate();
                }
                catch { }
            }
        }

        /// <summary>
        /// Applies the render panel to the global render settings, rebuilds the scene objects and
        /// redraws. Nothing changes unless all three number fields parse with double.TryParse under
        /// the current culture.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            double fwdSpeed, rotSpeed, baseLevel;
            if (!double.TryParse(textBox5.Text, out fwdSpeed) || !double.TryParse(textBox6.Text, out rotSpeed) || !double.TryParse(textBox7.Text, out baseLevel))
            {
                MessageBox.Show(this, "Please enter valid numbers for the speed and base level.", "Render", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Each checkbox maps to a 0 or 1 flag. DrawReinforcement is 0 by default, 1 for
            // radioButton2 and 2 for radioButton3, and radioButton3 wins if both are checked.
            MainClass.drawlines = 0;
            if (checkBox3.Checked)
                MainClass.drawlines = 1;
            Camara.forwardSpeed = (float)fwdSpeed;
            Camara.rotationSpeed = (float)rotSpeed;
            MainClass.IsTransparency = 0;
            if (checkBox1.Checked)
                MainClass.IsTransparency = 1;
            MainClass.IsSky = 0;
            if (checkBox2.Checked)
                MainClass.IsSky = 1;
            // Sun lighting is always on for the render image.
            MainClass.IsSun = 1;
            MainClass.IsShadow = checkBoxShadow.Checked ? 1 : 0;
            MainClass.DrawReinforcement = 0;
            if (radioButton2.Checked)
                MainClass.DrawReinforcement = 1;
            if (radioButton3.Checked)
                MainClass.DrawReinforcement = 2;
            MainClass.BaseLevel = (float)baseLevel;
            // The preview scope is set before the reset, CrearObjects and the fit, so all of them
            // run with it already in place.
            ApplyPreviewScopeFromUi();
            // moviendo and iskeyDown are cleared so that no motion or key state left over from
            // navigation carries into the new render.
            moviendo = 0;
            iskeyDown = 0;
            MainClass.InteractivePreview = false;
            mainClass.CrearObjects();
            FitViewPreservingNavMode();
            callUpdate();
        }

        /// <summary>
        /// Rebuilds the beam checklist from the main form's JaezElement array. The array is read as
        /// 1-based up to Jaez.Number, null entries are skipped, and every item starts unchecked.
        /// </summary>
        private void PopulateBeamScopeList()
        {
            checkedListBeams.Items.Clear();
            var main = MainForm.TryGetMainForm();
            if (main == null) return;
            var mfList = (MainForm)(Form)main;
            if (mfList.JaezElement == null) return;
            for (int i = 1; i <= Jaez.Number; i++)
            {
                if (mfList.JaezElement[i] == null) continue;
                var name = mfList.JaezElement[i].Name;
                // Beams without a name are listed by index, so an unnamed element 7 appears as
                // "B7".
                if (string.IsNullOrEmpty(name)) name = "B" + i;
                checkedListBeams.Items.Add(new BeamScopeItem(i, name), false);
            }
        }

        /// <summary>
        /// The checklist and its two buttons are only usable while the specific-beams radio is
        /// selected.
        /// </summary>
        private void UpdateScopeUiEnabled()
        {
            bool spec = radioScopeBeams.Checked;
            checkedListBeams.Enabled = spec;
            btnScopeFromSel.Enabled = spec;
            btnScopeNone.Enabled = spec;
        }

        /// <summary>
        /// Turns the scope controls into a GlPreviewScope setting. The all-beams radio, or a
        /// missing main form, gives the full scope.
        /// </summary>
        private void ApplyPreviewScopeFromUi()
        {
            var forms = MainForm.TryGetMainForm();
            var mf = forms;
            if (radioScopeAll.Checked || mf == null)
            {
                GlPreviewScope.SetFull();
                return;
            }
            var idx = new System.Collections.Generic.List<int>();
            for (int i = 0; i < checkedListBeams.Items.Count; i++)
            {
                if (!checkedListBeams.GetItemChecked(i)) continue;
                // Each item carries its Jaez index, which is not its list position. With B3 and B7
                // checked, idx holds {3, 7}.
                if (checkedListBeams.Items[i] is BeamScopeItem it) idx.Add(it.Index);
            }
            if (idx.Count == 0)
            {
                // "Specific beams" with nothing checked is treated as a user misclick: quietly fall back
                // to "All beams" rather than popping a modal dialog on every Render click. The radio state
                // is also reset so subsequent Renders go straight to the All-beams path.
                GlPreviewScope.SetFull();
                radioScopeAll.Checked = true;
                UpdateScopeUiEnabled();
                return;
            }
            GlPreviewScope.ApplyJaezSelection(mf, idx);
        }

        /// <summary>
        /// Keeps the enabled state of the scope controls in step with the radio selection.
        /// </summary>
        private void radioScope_CheckedChanged(object sender, EventArgs e)
        {
            UpdateScopeUiEnabled();
        }

        /// <summary>
        /// Checks exactly the beams selected in the model and unchecks all others. With no
        /// selection it shows a message and leaves the list and radios unchanged.
        /// </summary>
        private void btnScopeFromSel_Click(object sender, EventArgs e)
        {
            var forms = MainForm.TryGetMainForm();
            var mf = forms;
            if (mf == null) return;
            var idx = GlPreviewScope.ApplyFromModelSelection(mf);
            if (idx.Count == 0)
            {
                MessageBox.Show(this, "No selected frames found in the model.\nSelect beams in the main view first.",
                    "Scope", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Switch the radio to "Specific beams" so the freshly-checked list is
            // honoured on the next Apply.
            radioScopeBeams.Checked = true;
            UpdateScopeUiEnabled();
            // A HashSet gives constant-time membership tests while walking the list.
            var set = new System.Collections.Generic.HashSet<int>(idx);
            for (int i = 0; i < checkedListBeams.Items.Count; i++)
            {
                var it = checkedListBeams.Items[i] as BeamScopeItem;
                checkedListBeams.SetItemChecked(i, it != null && set.Contains(it.Index));
            }
        }

        /// <summary>
        /// Only the checks are cleared and the radio stays as it is; an empty specific list later
        /// falls back to all beams when the scope is applied.
        /// </summary>
        private void btnScopeNone_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < checkedListBeams.Items.Count; i++)
                checkedListBeams.SetItemChecked(i, false);
        }

        /// <summary>
        /// Clears hover previews for the active tools when the pointer leaves the picture box, and
        /// repaints once at the end if any cleared. Each clear also turns off interactive preview.
        /// </summary>
        private void pictureBox1_MouseLeave(object sender, EventArgs e)
        {
            bool needsRedraw = false;
            if (MIBEZO.Classes.View3D.View3DViewCube.ClearHover()) needsRedraw = true;
            if (GlCopyPaste.HasHover)
            {
                GlCopyPaste.ClearHoverPreview();
                MainClass.InteractivePreview = false;
                needsRedraw = true;
            }
            // Arch Opening Place: clear hover when the cursor leaves the 3D view, but keep it
            // while the cursor is still over the form or the live length cell.
            if (GlArchOpeningPlace.HasHover)
            {
                // The hover is kept while the cursor is still inside this form, or over the
                // visible length box. Focus on the box alone also keeps it, even with the pointer
                // outside the form.
                bool cursorOnLenBox = false;
                try
                {
                    var screenPos = System.Windows.Forms.Cursor.Position;
                    var clientPos = PointToClient(screenPos);
                    if (this.ClientRectangle.Contains(clientPos)) cursorOnLenBox = true;

                    var main = MainForm.TryGetMainForm();
                    var tb = main != null ? main.LengthInputBoxForGlGrip : null;
                    if (tb != null && tb.Visible && (tb.Focused || tb.Bounds.Contains(clientPos))) cursorOnLenBox = true;
                }
                catch { /* ignore */ }

                if (!cursorOnLenBox)
                {
                    GlArchOpeningPlace.ClearHoverPreview();
                    MainClass.InteractivePreview = false;
                    needsRedraw = true;
                }
            }
            // Frame draw uses the same keep-hover test as opening placement.
            if (GlFrameDraw.HasHover)
            {
                // Preserve typing focus when the cursor briefly exits the view but stays over the length box.
                bool cursorOnLenBox = false;
                try
                {
                    var screenPos = System.Windows.Forms.Cursor.Position;
                    var clientPos = PointToClient(screenPos);
                    if (this.ClientRectangle.Contains(clientPos)) cursorOnLenBox = true;

                    var main = MainForm.TryGetMainForm();
                    var tb = main != null ? main.LengthInputBoxForGlGrip : null;
                    if (tb != null && tb.Visible && (tb.Focused || tb.Bounds.Contains(clientPos))) cursorOnLenBox = true;
                }
                catch { /* ignore */ }

                if (!cursorOnLenBox)
                {
                    GlFrameDraw.ClearHoverPreview();
                    MainClass.InteractivePreview = false;
                    needsRedraw = true;
                }
            }
            // Shell draw has no entry box, so its hover is always cleared on leave.
            if (GlShellDraw.HasHover)
            {
                GlShellDraw.ClearHoverPreview();
                MainClass.InteractivePreview = false;
                needsRedraw = true;
            }
            // Stair Draw: keep hover preview across brief exits onto Lim/ΔZ overlay cells.
            if (GlStairDraw.HasHover)
            {
                // The stair tool also treats the ΔZ box as part of its overlay, with the same
                // visible, focused or under-cursor test.
                bool cursorOnStairOverlay = false;
                try
                {
                    var screenPos = System.Windows.Forms.Cursor.Position;
                    var clientPos = PointToClient(screenPos);
                    if (this.ClientRectangle.Contains(clientPos)) cursorOnStairOverlay = true;

                    var main = MainForm.TryGetMainForm();
                    var tb = main != null ? main.LengthInputBoxForGlGrip : null;
                    if (tb != null && tb.Visible && (tb.Focused || tb.Bounds.Contains(clientPos))) cursorOnStairOverlay = true;
                    var tbDz = main != null ? main.StairDzInputBoxForGl : null;
                    if (tbDz != null && tbDz.Visible && (tbDz.Focused || tbDz.Bounds.Contains(clientPos))) cursorOnStairOverlay = true;
                }
                catch { /* ignore */ }
                if (!cursorOnStairOverlay)
                {
                    GlStairDraw.ClearHoverPreview();
                    MainClass.InteractivePreview = false;
                    needsRedraw = true;
                }
            }
            if (GlRoofDraw.HasHover)
            {
                GlRoofDraw.ClearHoverPreview();
                MainClass.InteractivePreview = false;
                needsRedraw = true;
            }
            // Shear wall drawing uses the keep-hover test while hovering or mid-draw, so leaving
            // mid-draw can clear its preview.
            if (GlShearWallDraw.HasHover || GlShearWallDraw.IsMidDraw)
            {
                bool cursorOnShearLenBox = false;
                try
                {
                    System.Drawing.Point screenPos = System.Windows.Forms.Cursor.Position;
                    System.Drawing.Point clientPos = PointToClient(screenPos);
                    if (this.ClientRectangle.Contains(clientPos)) cursorOnShearLenBox = true;
                    MainForm main = MainForm.TryGetMainForm();
                    System.Windows.Forms.TextBox tb = main != null ? main.LengthInputBoxForGlGrip : null;
                    if (tb != null && tb.Visible && (tb.Focused || tb.Bounds.Contains(clientPos))) cursorOnShearLenBox = true;
                }
                catch { /* ignore */ }

                if (!cursorOnShearLenBox)
                {
                    GlShearWallDraw.ClearHoverPreview();
                    MainClass.InteractivePreview = false;
                    needsRedraw = true;
                }
            }
            if (GlArchWallDraw.HasHover)
            {
                GlArchWallDraw.ClearHoverPreview();
                MainClass.InteractivePreview = false;
                needsRedraw = true;
            }
            // Element move decides for itself whether leaving the view needs a repaint.
            if (GlElementMove.NotifyPointerLeftView()) needsRedraw = true;

            if (needsRedraw)
                callUpdate();

            try
            {
                // The main form's coordinate readout is cleared only when the cursor is outside
                // this form's client area, not merely outside the picture box.
                Point clientPt = PointToClient(Cursor.Position);
                if (!ClientRectangle.Contains(clientPt))
                {
                    var main = MainForm.TryGetMainForm();
                    ClearMainFormCursorCoords(main);
                }
            }
            catch
            {
                /* ignore */
            }
        }
    }
}
