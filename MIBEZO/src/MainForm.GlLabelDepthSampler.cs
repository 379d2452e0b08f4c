using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Tao.OpenGl;

namespace MIBEZO
{
    // ------------------------------------------------------------------
    // Depth sampler for the axis labels. Snapshots the live matrices,
    // reads the depth buffer back under the label rects with
    // glReadPixels, and clears label pixels that lie behind rendered
    // geometry.
    // ------------------------------------------------------------------
    internal sealed class GlLabelDepthSampler
    {
        public bool Ready { get; private set; }

        private readonly double[] _model = new double[16];
        private readonly double[] _proj = new double[16];
        private readonly int[] _vp = new int[4]; // x, y, w, h (GL convention)

        private struct Tile { public int X, Y, W, H; public float[] D; }
        private readonly List<Tile> _tiles = new List<Tile>();
        private int _lastTile = -1;
        private bool _readFailed;

        // Snapshot the live matrices. False => depth not usable this
        // frame (no context / degenerate viewport).
        public bool Begin()
        {
            Ready = false;
            _tiles.Clear();
            _lastTile = -1;
            _readFailed = false;
            try
            {
                Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, _model);
                Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, _proj);
                Gl.glGetIntegerv(Gl.GL_VIEWPORT, _vp);
                // A viewport narrower or shorter than 2 px is treated as unusable.
                Ready = _vp[2] >= 2 && _vp[3] >= 2;
            }
            catch
            {
                Ready = false;
            }

            return Ready;
        }

        // anchor (model XYZ) -> client coords + distance to the camera
        // (eye/model units). False when the anchor is outside the
        // [0,1] window depth range.
        public bool TryProject(double ax, double ay, double az,
                               out float sx, out float sy, out double dist)
        {
            sx = sy = 0; dist = 0;
            if (!Ready) return false;
            double ox, oy, oz;
            // Model Z-up maps to GL Y-up (x, z, -y). gluProject returns 0 when it fails.
            if (Glu.gluProject(ax, az, -ay, _model, _proj, _vp, out ox, out oy, out oz) == 0)
                return false;
            // Anchors outside the near/far range get no screen position.
            if (oz < 0.0 || oz > 1.0) return false;      // outside [0,1] window z
            sx = (float)(ox + _vp[0]);
            // GL rows run bottom-up and client rows top-down. The -1 keeps this the exact inverse
            // of WinY.
            sy = (float)(_vp[1] + (_vp[3] - oy - 1));
            dist = GlAxisLabelMath.WindowDepthToEyeDistance(oz, _proj);
            return true;
        }

        // client (panel client coords) -> GL window coords (bottom-up)
        private int WinX(int clientX) { return clientX - _vp[0]; }
        private int WinY(int clientY) { return _vp[1] + _vp[3] - 1 - clientY; }

        // Clip a CLIENT rect to the viewport and convert to a GL
        // window-coords tile: glReadPixels rows run bottom-up, so tile
        // y = WinY(client bottom) and h = WinY(client top)-y+1.
        // Returns false for a clipped-to-empty rect.
        private bool ClientRectToWindow(Rectangle r, out int x0, out int y0, out int w, out int h)
        {
            int left = WinX(r.Left);
            // Rectangle.Right and Bottom are exclusive, so the last included pixel is one less.
            int right = WinX(r.Right - 1);
            int top = WinY(r.Top);
            // After the flip, the client bottom row has the lower GL y, so it becomes the tile
            // origin.
            int bottom = WinY(r.Bottom - 1);
            int vx1 = _vp[0];
            int vx2 = _vp[0] + _vp[2] - 1;
            int vy1 = _vp[1];
            int vy2 = _vp[1] + _vp[3] - 1;
            if (left < vx1) left = vx1;
            if (right > vx2) right = vx2;
            if (bottom < vy1) bottom = vy1;
            if (top > vy2) top = vy2;
            x0 = left; y0 = bottom; w = right - left + 1; h = top - bottom + 1;
            return w > 0 && h > 0;
        }

        // Reads the depth buffer back under the given client rects,
        // as one union tile or one tile per rect.
        public void Prefetch(IList<Rectangle> rects)
        {
            // clear unconditionally: GL off / no rects => no depth
            // samples this frame
            _tiles.Clear();
            _lastTile = -1;
            // After a failed read no further reads are tried until Begin resets the flag.
            if (!Ready || _readFailed || rects == null || rects.Count == 0) return;
            List<Rectangle> clipped = new List<Rectangle>(rects.Count);
            long sum = 0;
            int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
            foreach (Rectangle r in rects)
            {
                int x0, y0, w, h;
                if (!ClientRectToWindow(r, out x0, out y0, out w, out h))
                    continue;
                clipped.Add(new Rectangle(x0, y0, w, h));
                sum += (long)w * h;
                if (x0 < minX) minX = x0;
                if (y0 < minY) minY = y0;
                // max values are exclusive edges, so the union width is maxX-minX with no +1.
                if (x0 + w > maxX) maxX = x0 + w;
                if (y0 + h > maxY) maxY = y0 + h;
            }

            if (clipped.Count == 0) return;
            try
            {
                int drain = 0;
                // Older errors would otherwise be blamed on the reads checked below. The cap of 16
                // stops the loop if errors keep coming, e.g. after a lost context.
                while (Gl.glGetError() != Gl.GL_NO_ERROR && ++drain < 16) { }  // drain pending errors
                // Float depth rows are 4 bytes per pixel, so with alignment 4 rows pack with no
                // padding, as the w*h buffer assumes.
                Gl.glPixelStorei(Gl.GL_PACK_ALIGNMENT, 4);
                long unionArea = (long)(maxX - minX) * (maxY - minY);
                if (GlAxisLabelMath.ShouldUseUnionRead(unionArea, sum))
                {
                    ReadTile(minX, minY, maxX - minX, maxY - minY);
                }
                else
                {
                    foreach (Rectangle r in clipped)
                        ReadTile(r.X, r.Y, r.Width, r.Height);
                }

                // Any error discards every tile, and labels are then drawn with no masking this
                // frame.
                if (Gl.glGetError() != 0)
                {
                    _readFailed = true;
                    _tiles.Clear();
                }
            }
            catch
            {
                _readFailed = true;
                _tiles.Clear();
            }
        }

        private void ReadTile(int x, int y, int w, int h)
        {
            if (w <= 0 || h <= 0) return;
            float[] data = new float[w * h];
            // The array is pinned so the GC cannot move it while GL writes into it.
            GCHandle gh = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Gl.glReadPixels(x, y, w, h, Gl.GL_DEPTH_COMPONENT, Gl.GL_FLOAT, gh.AddrOfPinnedObject());
            }
            finally
            {
                gh.Free();
            }

            _tiles.Add(new Tile { X = x, Y = y, W = w, H = h, D = data });
        }

        // Lookup the window depth at a GL window coord from the tiles
        // prefetched THIS frame; the first tile containing it wins.
        private bool TryGetDepth(int wx, int wy, out float depth)
        {
            depth = 1f;
            // Neighbouring pixels usually fall in the same tile, so the last hit is tried before
            // scanning.
            if (_lastTile >= 0 && _lastTile < _tiles.Count && Inside(_tiles[_lastTile], wx, wy))
            {
                Tile t = _tiles[_lastTile];
                // Tiles are row-major with row 0 at the bottom, matching the glReadPixels layout.
                depth = t.D[(wy - t.Y) * t.W + (wx - t.X)];
                return true;
            }

            for (int i = 0; i < _tiles.Count; i++)
            {
                Tile t = _tiles[i];
                if (!Inside(t, wx, wy)) continue;
                _lastTile = i;
                depth = t.D[(wy - t.Y) * t.W + (wx - t.X)];
                return true;
            }

            return false;
        }

        private static bool Inside(Tile t, int wx, int wy)
        {
            return wx >= t.X && wy >= t.Y && wx < t.X + t.W && wy < t.Y + t.H;
        }

        // Clear drawn pixels whose scene distance is nearer than the
        // label (per-pixel), with the label bias band scaled to the
        // label distance. A pixel with no rendered scene reads as the
        // clear plane (depth 1) and is left untouched.
        // Returns the number of masked pixels.
        public int MaskOccluded(Bitmap bmp, int left, int top, double labelDist)
        {
            if (!Ready || _readFailed || _tiles.Count == 0 || bmp == null) return 0;
            int w = bmp.Width, h = bmp.Height;
            // Format32bppArgb lays bytes out as B,G,R,A, so off+3 is alpha.
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            int masked = 0;
            try
            {
                int stride = bd.Stride;
                byte[] px = new byte[stride * h];
                Marshal.Copy(bd.Scan0, px, 0, px.Length);
                for (int y = 0; y < h; y++)
                {
                    int wy = WinY(top + y);
                    int o0 = y * stride;
                    for (int x = 0; x < w; x++)
                    {
                        int off = o0 + x * 4;
                        // Transparent pixels show nothing, so they need no depth test.
                        if (px[off + 3] == 0) continue;
                        float d;
                        if (!TryGetDepth(WinX(left + x), wy, out d)) continue;
                        // Depth 1 is the cleared far plane with no geometry, so it never hides a
                        // label.
                        if (d >= 1f) continue;
                        double sceneDist = GlAxisLabelMath.WindowDepthToEyeDistance(d, _proj);
                        if (!GlAxisLabelMath.IsOccluded(sceneDist, labelDist)) continue;
                        // Zeroing all four bytes makes the pixel fully transparent.
                        px[off + 0] = 0; px[off + 1] = 0; px[off + 2] = 0; px[off + 3] = 0;
                        masked++;
                    }
                }

                // The bitmap is written back only when at least one pixel changed.
                if (masked > 0)
                    Marshal.Copy(px, 0, bd.Scan0, px.Length);
            }
            finally
            {
                bmp.UnlockBits(bd);
            }

            return masked;
        }
    }
}
