using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
namespace MIBEZO
{
    // 3D DETAIL viewports on sheet paper show an off-screen frame of the live
    // 3D scene (View3DGlPreview), captured at the stored paper size and orbit
    // angle and blitted into the viewport rect by the sheet canvas.
    //
    // This class is the acquisition/caching half. TryDraw is called from the
    // canvas' OnPaint, so it never queues a GL re-render from inside a running
    // capture: a paint that also rendered would loop forever (render ->
    // Refresh -> paint -> render ...). Cache misses are rendered straight away
    // when an engine is live, otherwise lazily on the host's UI thread
    // (FlushQueue).
    public static class SheetGlCapture
    {
        static readonly Dictionary<Guid, Entry> Cache = new Dictionary<Guid, Entry>();
        static readonly List<Pending> Queue = new List<Pending>();

        // Viewports whose capture failed. A failing capture would otherwise be
        // retried -- and repainted -- on every paint; record the fail so the
        // viewport keeps the orthographic fallback instead of retrying.
        static readonly Dictionary<Guid, bool> Failed = new Dictionary<Guid, bool>();

        // The host control whose UI thread runs queued captures and which is
        // invalidated once they are done.
        static Control _host;
        static bool _flushQueued;
        static bool _capturing;

        public static void SetHost(Control host) { _host = host; }

        public static bool TryDraw(ISheetCanvas c, SheetViewport vp)
        {
            if (c == null || vp == null || vp.Kind != SheetViewportKind.View3D) return false;
            var gdi = c as GdiSheetCanvas;
            if (gdi == null) return false;                 // only the GDI canvas draws 3D frames

            int w, h;
            PixelSize(vp, gdi.PixelsPerMm, out w, out h);
            Bitmap bmp = Lookup(vp, w, h);
            if (bmp != null) { Blit(c, vp, bmp); return true; }

            // Known-bad: keep the orthographic fallback rather than re-running
            // (and re-repainting) the same failing GL setup on every paint.
            bool dead;
            if (Failed.TryGetValue(vp.Id, out dead) && dead) return false;
            // While a capture is busy, stay quiet -- never trigger a fresh GL
            // render mid-capture.
            if (_capturing) return true;

            // A live 3D engine is available: capture right away.
            if (View3DGlPreview.HasEngine)
            {
                _capturing = true;
                try
                {
                    if (CaptureNow(vp.Id, vp.OrbitYaw, vp.OrbitPitch, w, h))
                    {
                        bmp = Lookup(vp, w, h);
                        if (bmp != null) { Blit(c, vp, bmp); return true; }
                    }
                }
                finally { _capturing = false; }
                // Reached when the capture or the lookup after it gave no frame, including a frame
                // that the cache rejects as not close enough.
                Failed[vp.Id] = true;   // fell through without a frame: don't retry per paint
                return false;
            }
            Enqueue(vp.Id, vp.OrbitYaw, vp.OrbitPitch, w, h);
            // Returning true keeps the sheet from drawing the fallback while the queued capture is
            // pending.
            return true;
        }

        // Render every 3D viewport of a sheet at once, off the paint path, so
        // that an export finds a cached frame for each of them.
        public static void PrepareSheet(DrawingSheet sheet, float pixelsPerMm)
        {
            if (sheet == null || sheet.Viewports == null) return;
            // Marks a capture in progress so any paint triggered during these renders does not
            // start a nested one.
            _capturing = true;
            try
            {
                for (int i = 0; i < sheet.Viewports.Count; i++)
                {
                    SheetViewport vp = sheet.Viewports[i];
                    if (vp == null || vp.Kind != SheetViewportKind.View3D) continue;
                    int w, h;
                    PixelSize(vp, pixelsPerMm, out w, out h);
                    if (Lookup(vp, w, h) != null) continue;
                    CaptureNow(vp.Id, vp.OrbitYaw, vp.OrbitPitch, w, h);
                }
            }
            finally
            {
                _capturing = false;
            }
        }

        static void Blit(ISheetCanvas c, SheetViewport vp, Image bmp)
        {
            double x1 = vp.PaperX + 0.5, y1 = vp.PaperY + 0.5,
                   x2 = vp.PaperX + vp.PaperWidth - 0.5, y2 = vp.PaperY + vp.PaperHeight - 0.5;
            // The rect is inset by half a unit on each side; a viewport too small for that inset
            // draws nothing.
            if (x2 <= x1 || y2 <= y1) return;
            c.Image(x1, y1, x2 - x1, y2 - y1, bmp);
        }

        static Bitmap Lookup(SheetViewport vp, int w, int h)
        {
            Entry e;
            if (!Cache.TryGetValue(vp.Id, out e) || e == null || e.Bmp == null) return null;
            if (!SizeClose(e.W, e.H, w, h)) return null;
            // Orbit angles within 0.05 of the capture count as the same view; a larger turn makes
            // the frame stale.
            if (Math.Abs(e.Yaw - vp.OrbitYaw) > 0.05
                || Math.Abs(e.Pitch - vp.OrbitPitch) > 0.05) return null;
            if (e.Stamp != ModelStamp()) return null;   // model/render state changed since capture
            return e.Bmp;
        }

        // Allow some difference in size either way; the blit stretches to the
        // exact paper rect.
        static bool SizeClose(int cw, int ch, int w, int h)
        {
            // Anything under 8 px on either side is never treated as a match, which also keeps the
            // ratios below from dividing by zero.
            if (cw < 8 || ch < 8 || w < 8 || h < 8) return false;
            double rx = (double)cw / w, ry = (double)ch / h;
            // Accepts a cached frame between about 0.72x and 1.65x the wanted size on each axis,
            // so one quantization step up or down does not force a recapture.
            return rx > 0.72 && rx < 1.65 && ry > 0.72 && ry < 1.65;
        }

        // Capture size is clamped to [128, 1600] px with a 64-px quantization
        // that keeps cache keys stable during zoom.
        static void PixelSize(SheetViewport vp, float ppm, out int w, out int h)
        {
            // Floor the scale so a far-zoomed-out sheet still requests a usable size; the 128-px
            // minimum below applies after quantizing.
            if (ppm < 0.4f) ppm = 0.4f;
            w = (int)Math.Round(vp.PaperWidth * ppm);
            h = (int)Math.Round(vp.PaperHeight * ppm);
            // Round to the nearest multiple of 64; e.g. 100 mm at 3.7 px/mm gives 370 px, and
            // (370+32)/64*64 = 384. Small zoom steps land on the same size and reuse the cached
            // frame.
            w = ((w + 32) / 64) * 64;   // quantize: steady zoom levels share one key
            h = ((h + 32) / 64) * 64;
            if (w < 128) w = 128; if (h < 128) h = 128;
            if (w > 1600) w = 1600; if (h > 1600) h = 1600;
        }

        static void Enqueue(Guid id, double yaw, double pitch, int w, int h)
        {
            for (int i = 0; i < Queue.Count; i++)
            {
                // One pending entry per viewport: a newer request replaces the older size and
                // angle.
                if (Queue[i].Id == id)
                {
                    Queue[i] = new Pending { Id = id, Yaw = yaw, Pitch = pitch, W = w, H = h };
                    ScheduleFlush(); return;
                }
            }
            Queue.Add(new Pending { Id = id, Yaw = yaw, Pitch = pitch, W = w, H = h });
            ScheduleFlush();
        }

        // Post the flush to the host control's UI thread.
        static void ScheduleFlush()
        {
            // At most one flush is posted at a time; later enqueues join the pending batch.
            if (_flushQueued) return;
            _flushQueued = true;
            Control h = _host;
            if (h != null && h.IsHandleCreated)
            {
                try { h.BeginInvoke(new Action(FlushQueue)); return; }
                catch { /* disposed between check and invoke */ }
            }
            _flushQueued = false;   // no host yet: the next Enqueue retries
        }

        static void FlushQueue()
        {
            // Cleared first so any Enqueue during or after this batch can post a new flush.
            _flushQueued = false;
            if (Queue.Count == 0) return;
            // Work on a snapshot and empty the queue, so captures that enqueue again do not change
            // the list being walked.
            Pending[] batch = Queue.ToArray();
            Queue.Clear();
            // Remember whether no engine was live before this batch; only then is the engine shut
            // down afterwards.
            bool hidden = !View3DGlPreview.HasEngine;
            _capturing = true;
            try
            {
                for (int i = 0; i < batch.Length; i++)
                    CaptureNow(batch[i].Id, batch[i].Yaw, batch[i].Pitch, batch[i].W, batch[i].H);
            }
            finally
            {
                _capturing = false;
                // An engine started just for these captures is torn down again;
                // a later view re-creates it on demand.
                if (hidden) View3DGlPreview.ShutdownHiddenEngine();
            }
            Control h = _host;
            if (h != null && !h.IsDisposed)
            {
                // Repaint the host so the fresh frames are blitted; the paint now finds them in
                // the cache.
                try { h.Invalidate(); } catch { }
            }
        }

        static bool CaptureNow(Guid id, double yaw, double pitch, int w, int h)
        {
            try
            {
                Form owner = _host != null ? _host.FindForm() : null;
                if (owner == null) owner = MainForm.TryGetMainForm();
                // True means an engine was already live, so the scene rebuild below is only done
                // for an engine created here.
                bool hidden = View3DGlPreview.HasEngine;   // engine already live
                if (!hidden && !View3DGlPreview.EnsureEngine(owner)) { Failed[id] = true; return false; }
                // A freshly created engine: make sure the scene is built and fitted.
                if (!hidden)
                {
                    RenderForm rfH = View3DGlPreview.Current;
                    if (rfH != null) rfH.RebuildSceneAndRefit(false);
                }
                RenderForm rf = View3DGlPreview.Current;   // the shared engine form
                if (rf == null) { Failed[id] = true; return false; }

                Bitmap frame = null;
                if (!rf.CaptureSheetFrame(ref frame, w, h, yaw, pitch) || frame == null)
                {
                    Failed[id] = true;                     // capture failed; don't repeat per paint
                    if (frame != null) { try { frame.Dispose(); } catch { } }
                    return false;
                }
                Entry old;
                // Dispose the replaced bitmap unless the capture handed back the same instance,
                // which is still in use as the new frame.
                if (Cache.TryGetValue(id, out old) && old != null && old.Bmp != null
                    && !ReferenceEquals(old.Bmp, frame))
                {
                    try { old.Bmp.Dispose(); } catch { }
                }
                Cache[id] = new Entry { Bmp = frame, W = w, H = h, Yaw = yaw, Pitch = pitch, Stamp = ModelStamp() };
                // A successful capture clears any earlier failure mark so the viewport is not
                // stuck on the fallback.
                Failed.Remove(id);
                return true;
            }
            catch { Failed[id] = true; return false; }
        }

        static int ModelStamp()
        {
            int fc = 0, sc = 0, an = 0, rf = 0, tp = 0;
            try { fc = Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); } catch { }
            try { sc = Core.Model.StructuralModelAnalysisBridge.GetShellCount(); } catch { }
            try { an = ArchWallS.Number; } catch { }
            try { rf = Myglobals.DrowRealShape; } catch { }
            try { tp = MainClass.IsTransparency; } catch { }
            // Cheap change fingerprint: the counts and display flags are mixed with distinct
            // multipliers so that changing any one of them usually changes the stamp. Each read is
            // guarded so a failing source counts as 0 instead of breaking the lookup.
            return fc ^ (sc * 17) ^ (an * 31) ^ (rf * 101) ^ (tp * 131);
        }

        sealed class Entry { public Bitmap Bmp; public int W, H, Stamp; public double Yaw, Pitch; }
        struct Pending { public Guid Id; public double Yaw, Pitch; public int W, H; }
    }
}
