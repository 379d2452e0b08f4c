/*
 * Keeps a per-pixel float depth array alongside a locked 32-bit ARGB bitmap, so polygons can be
 * scan-line filled with a depth test where larger values count as nearer. Begin clears the depth
 * and locks the bitmap, the FillPolygon overloads rasterize through FillPolygonCore and TryWrite,
 * and End unlocks it; the depth array and its width and height survive End. BuildDepthFromFaces
 * fills the same array from face data without any bitmap. WouldPass and WouldPassSegment then
 * query whatever depth is retained, until ClearRetained zeroes the size, and one static Shared
 * instance holds this state for callers.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace MIBEZO.Classes.View3D
{
    /// <summary>
    /// Per-pixel z-buffer for the 3D renderer.
    /// Writes only pixels that are nearer than what's already in the buffer, so faces
    /// drawn later correctly hide or are hidden by faces drawn earlier.
    ///
    /// The buffer holds a float depth per pixel; higher depth = closer to the eye.
    /// Lock the target bitmap with Begin(), paint with the Fill* helpers, then
    /// call End() before handing the bitmap to any other API (GDI, Bitmap.GetPixel, etc.).
    /// </summary>
    public sealed class View3DDepthBuffer
    {
        /// <summary>
        /// Row-major depth per pixel at index y * _w + x; reused between frames and reallocated
        /// only when the pixel count changes.
        /// </summary>
        private float[] _depth;
        /// <summary>
        /// Size of the current depth grid; a zero width or height turns off the retained-depth
        /// queries.
        /// </summary>
        private int _w, _h;
        private Bitmap _bmp;
        /// <summary>
        /// Lock result from Begin; its Scan0 and Stride give the byte address of each pixel that
        /// TryWrite stores.
        /// </summary>
        private BitmapData _data;
        /// <summary>
        /// True only between Begin and End, and FillPolygonCore draws nothing while it is false.
        /// </summary>
        private bool _locked;

        /// <summary>Shared instance.</summary>
        public static readonly View3DDepthBuffer Shared = new View3DDepthBuffer();

        public bool IsActive { get { return _locked; } }

        /// <summary>
        /// Prepares the z-buffer for a new frame (clears depth) and locks bmp for direct
        /// pixel writes through Fill*. The bmp must remain alive and unmodified by GDI
        /// until End() is called.
        /// </summary>
        public void Begin(Bitmap bmp)
        {
            if (bmp == null) throw new ArgumentNullException("bmp");
            // Releases any bitmap still locked from an earlier Begin before taking the new one.
            End();
            _bmp = bmp;
            _w = bmp.Width;
            _h = bmp.Height;
            int size = _w * _h;
            if (_depth == null || _depth.Length != size) _depth = new float[size];
            // Negative infinity marks an empty pixel, so the first face to reach a pixel always
            // passes the depth test.
            for (int i = 0; i < size; i++) _depth[i] = float.NegativeInfinity;

            // Format32bppArgb gives four bytes per pixel, which TryWrite relies on when it offsets
            // by x * 4 and stores one Int32.
            _data = bmp.LockBits(
                new Rectangle(0, 0, _w, _h),
                ImageLockMode.ReadWrite,
                PixelFormat.Format32bppArgb);
            _locked = true;
        }

        public void End()
        {
            // Calling End without a matching Begin, or a second time, does nothing.
            if (!_locked || _bmp == null) return;
            try { _bmp.UnlockBits(_data); }
            catch { }
            // The depth array, _w and _h are kept, so the finished frame's depth stays available
            // to WouldPass.
            _locked = false;
            _bmp = null;
        }

        /// <summary>True when depth from a previous pass is available for testing.</summary>
        public bool HasRetainedDepth => _depth != null && _w > 0 && _h > 0;

        /// <summary>
        /// Leaves the array allocated but makes HasRetainedDepth false, so every visibility query
        /// returns true until new depth is built.
        /// </summary>
        public void ClearRetained() { _w = 0; _h = 0; }

        public bool WouldPass(int x, int y, float depth)
        {
            // Uses a bias of 0.75 depth units.
            return WouldPass(x, y, depth, 0.75f);
        }

        /// <summary>Test without writing — true if a pixel at (x,y) with this depth is visible.</summary>
        public bool WouldPass(int x, int y, float depth, float bias)
        {
            // With no retained depth nothing counts as hidden, and points outside the grid are
            // also treated as visible.
            if (!HasRetainedDepth) return true;
            if (x < 0 || y < 0 || x >= _w || y >= _h) return true;
            // The bias lets a point lie slightly behind the stored surface and still pass: with
            // stored depth 10 and bias 0.75, depth 9.3 passes (10.05 > 10) while 9.2 fails (9.95).
            return depth + bias > _depth[y * _w + x];
        }

        /// <summary>
        /// True if more than half of samples along the segment are not occluded (bias tolerant).
        /// </summary>
        public bool WouldPassSegment(int x1, int y1, float z1, int x2, int y2, float z2, int samples = 5)
        {
            return WouldPassSegment(x1, y1, z1, x2, y2, z2, samples, 0.75f);
        }

        public bool WouldPassSegment(int x1, int y1, float z1, int x2, int y2, float z2, int samples, float bias)
        {
            if (!HasRetainedDepth) return true;
            // Keeps at least three sample points, at t = 0, 0.5 and 1.
            if (samples < 2) samples = 2;
            int pass = 0;
            // Takes samples + 1 evenly spaced points including both ends, rounding screen
            // positions to the nearest pixel and interpolating depth linearly.
            for (int s = 0; s <= samples; s++)
            {
                float t = (float)s / samples;
                int px = (int)(x1 + t * (x2 - x1) + 0.5f);
                int py = (int)(y1 + t * (y2 - y1) + 0.5f);
                float pz = z1 + t * (z2 - z1);
                if (WouldPass(px, py, pz, bias)) pass++;
            }
            // The test is against samples, not the samples + 1 points taken: with samples = 5, six
            // points are tested and at least three must pass (3 * 2 > 5).
            return pass * 2 > samples;
        }

        /// <summary>
        /// Rebuilds the retained depth buffer by scan-line filling the given faces.
        /// facePts stores 1-based points per face; faceDepthConst holds one depth per face and
        /// faceDepthVerts, where faceHasVerts is set, holds per-point depths that are interpolated.
        /// </summary>
        public void BuildDepthFromFaces(
            Point[,] facePts,
            int[] facePointCounts,
            double[] faceDepthConst,
            float[,] faceDepthVerts,
            byte[] faceHasVerts,
            int faceCount,
            int width,
            int height)
        {
            // Missing input or a grid narrower than two pixels leaves the existing depth
            // untouched.
            if (facePts == null || facePointCounts == null || faceDepthConst == null) return;
            if (width < 2 || height < 2 || faceCount < 1) return;
            // Any locked bitmap is released first, because the new grid size need not match it.
            End();

            _w = width;
            _h = height;
            int size = _w * _h;
            if (_depth == null || _depth.Length != size) _depth = new float[size];
            for (int i = 0; i < size; i++) _depth[i] = float.NegativeInfinity;

            // Faces, their point counts and their depths are all indexed from 1, so entry 0 is
            // never read.
            for (int f = 1; f <= faceCount; f++)
            {
                int nPts = facePointCounts[f];
                if (nPts < 3) continue;
                float cd = (float)faceDepthConst[f];
                // Per-point depths apply only when both arrays are given and this face's flag is
                // nonzero; otherwise the whole face uses its constant depth.
                bool hasV = faceHasVerts != null && faceDepthVerts != null && f < faceHasVerts.Length && faceHasVerts[f] != 0;

                int minY = int.MaxValue, maxY = int.MinValue;
                for (int p = 1; p <= nPts; p++)
                {
                    int yv = facePts[f, p].Y;
                    if (yv < minY) minY = yv;
                    if (yv > maxY) maxY = yv;
                }
                // Faces lying wholly above or below the grid are skipped, and the rest are clamped
                // to the visible rows.
                if (maxY < 0 || minY >= _h) continue;
                if (minY < 0) minY = 0;
                if (maxY >= _h) maxY = _h - 1;

                // At most 64 edge crossings are kept per scan line, and further crossings are
                // dropped.
                const int MaxX = 64;
                float[] xs = new float[MaxX];
                float[] ds = new float[MaxX];

                for (int y = minY; y <= maxY; y++)
                {
                    int nx = 0;
                    // j trails k as the previous point, starting at the last point so that the
                    // closing edge from last to first is included.
                    int j = nPts;
                    for (int k = 1; k <= nPts; k++)
                    {
                        int yk = facePts[f, k].Y;
                        int yj = facePts[f, j].Y;
                        // An edge counts only when one end is strictly above the row and the other
                        // at or below it, so a vertex shared by two edges is counted once and
                        // horizontal edges never match. Example: edge (0,0) to (10,4) at row y = 2
                        // gives t = 0.5 and crossing x = 5.
                        if ((yk < y && yj >= y) || (yj < y && yk >= y))
                        {
                            float xk = facePts[f, k].X;
                            float xj = facePts[f, j].X;
                            int dy = yj - yk;
                            if (dy != 0 && nx < MaxX)
                            {
                                float t = (float)(y - yk) / dy;
                                xs[nx] = xk + t * (xj - xk);
                                float dk = cd, dj = cd;
                                if (hasV)
                                {
                                    dk = faceDepthVerts[f, k];
                                    dj = faceDepthVerts[f, j];
                                }
                                ds[nx] = dk + t * (dj - dk);
                                nx++;
                            }
                        }
                        j = k;
                    }

                    // Insertion sort by x that moves each crossing's depth with it, so the pairs
                    // stay matched.
                    for (int a = 1; a < nx; a++)
                    {
                        float vx = xs[a], vd = ds[a];
                        int b = a - 1;
                        while (b >= 0 && xs[b] > vx)
                        {
                            xs[b + 1] = xs[b];
                            ds[b + 1] = ds[b];
                            b--;
                        }
                        xs[b + 1] = vx;
                        ds[b + 1] = vd;
                    }

                    // Even-odd rule: sorted crossings are taken in pairs, and the columns between
                    // each pair are inside the face.
                    for (int run = 0; run + 1 < nx; run += 2)
                    {
                        // Only columns lying within the crossing interval are covered: crossings
                        // 2.3 and 7.8 fill columns 3 to 7.
                        int xl = (int)Math.Ceiling(xs[run]);
                        int xr = (int)Math.Floor(xs[run + 1]);
                        if (xl < 0) xl = 0;
                        if (xr >= _w) xr = _w - 1;
                        if (xr < xl) continue;

                        float d0 = ds[run], d1 = ds[run + 1];
                        float span = xs[run + 1] - xs[run];
                        // When both crossings coincide, the nearer of the two depths is used for
                        // the whole span.
                        if (Math.Abs(span) < 1e-6f)
                        {
                            float flat = d0 > d1 ? d0 : d1;
                            for (int px = xl; px <= xr; px++)
                            {
                                int idx = y * _w + px;
                                if (flat > _depth[idx]) _depth[idx] = flat;
                            }
                        }
                        else
                        {
                            for (int px = xl; px <= xr; px++)
                            {
                                // The clamp keeps float rounding from extrapolating beyond the two
                                // crossing depths.
                                float t = (px - xs[run]) / span;
                                if (t < 0f) t = 0f; else if (t > 1f) t = 1f;
                                float dval = d0 + t * (d1 - d0);
                                int idx = y * _w + px;
                                // Keeps the largest depth of any face at each pixel; unlike
                                // TryWrite, nothing is drawn.
                                if (dval > _depth[idx]) _depth[idx] = dval;
                            }
                        }
                    }
                }
            }
        }

        public void FillPolygon(Point[] pts, int start, int count, Color color, float faceDepth)
        {
            // Uses the one faceDepth for every pixel of the polygon.
            FillPolygonCore(pts, start, count, color, faceDepth, null, 0, null, 0);
        }

        /// <summary>Overload with per-vertex depth (parallel to pts indexed from depthStart).</summary>
        public void FillPolygon(Point[] pts, int start, int count, Color color, float faceDepth,
                                float[] vertexDepths, int depthStart)
        {
            // vertexDepths[depthStart + n] is the depth of pts[start + n].
            FillPolygonCore(pts, start, count, color, faceDepth, vertexDepths, depthStart, null, 0);
        }

        /// <summary>Overload with per-vertex depth from a 2D grid (indexed by face and by point index in pts).</summary>
        public void FillPolygon(Point[] pts, int start, int count, Color color, float faceDepth,
                                float[,] depths, int faceIndex)
        {
            // depths[faceIndex, i] is the depth of pts[i], indexed by the absolute position in pts
            // rather than counted from start.
            FillPolygonCore(pts, start, count, color, faceDepth, null, 0, depths, faceIndex);
        }

        private void FillPolygonCore(Point[] pts, int start, int count, Color color, float faceDepth,
                                      float[] vertexDepths, int depthStart,
                                      float[,] depthGrid, int faceIndex)
        {
            // Does nothing unless Begin has locked a bitmap.
            if (!_locked || pts == null || count < 3) return;
            int end = start + count;
            // A range running past the array is cut short rather than rejected, and it is drawn
            // only if at least three points remain.
            if (end > pts.Length) end = pts.Length;
            int realCount = end - start;
            if (realCount < 3) return;
            bool hasVertexDepths = vertexDepths != null && depthStart >= 0
                                   && depthStart + realCount <= vertexDepths.Length;
            // Face index 0 is not accepted, and every point index below end must fit the grid's
            // second dimension; when both depth sources are valid, the grid wins.
            bool hasDepthGrid = depthGrid != null && faceIndex > 0 && faceIndex < depthGrid.GetLength(0)
                                && end <= depthGrid.GetLength(1);

            int minY = int.MaxValue, maxY = int.MinValue;
            for (int k = start; k < end; k++)
            {
                int y = pts[k].Y;
                if (y < minY) minY = y;
                if (y > maxY) maxY = y;
            }
            if (maxY < 0 || minY >= _h) return;
            if (minY < 0) minY = 0;
            if (maxY >= _h) maxY = _h - 1;

            // Converted once, so each pixel write is a single Int32 store.
            int argb = color.ToArgb();

            const int MaxX = 64;
            float[] xs = new float[MaxX];
            float[] ds = new float[MaxX];

            for (int y = minY; y <= maxY; y++)
            {
                int nx = 0;
                // Starts at the last point so the closing edge is included; crossings follow the
                // same half-open rule as BuildDepthFromFaces.
                int j = end - 1;
                for (int i = start; i < end; i++)
                {
                    int yi = pts[i].Y;
                    int yj = pts[j].Y;
                    if ((yi < y && yj >= y) || (yj < y && yi >= y))
                    {
                        float xi = pts[i].X;
                        float xj = pts[j].X;
                        int dy = yj - yi;
                        if (dy != 0 && nx < MaxX)
                        {
                            float t = (float)(y - yi) / dy;
                            xs[nx] = xi + t * (xj - xi);
                            // per-vertex: use actual point depths; fallback: uniform face depth
                            float di2 = faceDepth, dj2 = faceDepth;
                            if (hasDepthGrid)
                            {
                                di2 = depthGrid[faceIndex, i];
                                dj2 = depthGrid[faceIndex, j];
                            }
                            else if (hasVertexDepths)
                            {
                                di2 = vertexDepths[depthStart + (i - start)];
                                dj2 = vertexDepths[depthStart + (j - start)];
                            }
                            ds[nx] = di2 + t * (dj2 - di2);
                            nx++;
                        }
                    }
                    j = i;
                }

                for (int a = 1; a < nx; a++)
                {
                    float vx = xs[a], vd = ds[a];
                    int b = a - 1;
                    while (b >= 0 && xs[b] > vx)
                    {
                        xs[b + 1] = xs[b];
                        ds[b + 1] = ds[b];
                        b--;
                    }
                    xs[b + 1] = vx;
                    ds[b + 1] = vd;
                }

                for (int k = 0; k + 1 < nx; k += 2)
                {
                    int xl = (int)Math.Ceiling(xs[k]);
                    int xr = (int)Math.Floor(xs[k + 1]);
                    if (xl < 0) xl = 0;
                    if (xr >= _w) xr = _w - 1;
                    if (xr < xl) continue;

                    float d0 = ds[k], d1 = ds[k + 1];
                    float span = xs[k + 1] - xs[k];
                    if (Math.Abs(span) < 1e-6f)
                    {
                        // degenerate span — use the larger depth
                        float flatDepth = d0 > d1 ? d0 : d1;
                        for (int px = xl; px <= xr; px++) TryWrite(px, y, flatDepth, argb);
                    }
                    else
                    {
                        for (int px = xl; px <= xr; px++)
                        {
                            float t = (px - xs[k]) / span;
                            if (t < 0f) t = 0f; else if (t > 1f) t = 1f;
                            float dval = d0 + t * (d1 - d0);
                            TryWrite(px, y, dval, argb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Has no bounds check, so callers clamp x and y to the grid before calling.
        /// </summary>
        private void TryWrite(int x, int y, float faceDepth, int argb)
        {
            int idx = y * _w + x;
            // Equal depth fails, so on a tie the face drawn first keeps the pixel.
            if (faceDepth <= _depth[idx]) return;
            _depth[idx] = faceDepth;
            // A row starts at Scan0 plus y times Stride, which may exceed width * 4, and each
            // pixel takes four bytes.
            IntPtr p = _data.Scan0 + y * _data.Stride + (x * 4);
            Marshal.WriteInt32(p, argb);
        }
    }
}
