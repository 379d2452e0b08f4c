using System;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Section box of the OpenGL 3D view: an axis box in GL space (X right, Y up, Z = -model Y) that
    /// may be turned by YawDeg about the vertical axis through a pivot. MinX..MaxZ are the extents in
    /// box-local axes; with yaw 0 they are plain world coordinates. While enabled, the model is cut
    /// to the box with six clip planes, picking ignores what lies outside, and the box faces can be
    /// dragged through grips at their centres.
    /// </summary>
    public static class GlSectionBox
    {
        public static float MinX;
        public static float MaxX;
        public static float MinY;
        public static float MaxY;
        public static float MinZ;
        public static float MaxZ;

        /// <summary>Turn of the box local X axis from world X toward world Z, in degrees.</summary>
        public static float YawDeg;

        public static bool Enabled { get; private set; }
        public static bool IsDragging { get { return _dragging; } }
        /// <summary>Face under the cursor (0 MinX, 1 MaxX, 2 MinY, 3 MaxY, 4 MinZ, 5 MaxZ, 6 the rotate grip), or -1.</summary>
        public static int HoverFace { get { return _hoverFace; } }

        private static float _pivotX, _pivotY, _pivotZ;
        private static bool _fitted;
        private static bool _showRotateGrips = true;
        private static bool _dragging;
        private static int _dragFace = -1;
        private static int _hoverFace = -1;
        private static int _lastMx, _lastMy;

        private const float MinSize = 0.15f;
        private const float PadFraction = 0.02f;
        private const float GripRadiusPx = 4.5f;
        private const float GripHitRadiusPx = 10f;
        private const int GripCircleSegs = 16;
        private const int RotateGrip = 6;
        /// <summary>Degrees of yaw per pixel of horizontal mouse motion on the rotate grip.</summary>
        private const float RotateDegPerPixel = 0.5f;
        /// <summary>Tolerance of the pick tests, so points on a face count as inside.</summary>
        private const float PickEps = 0.002f;

        public static void SetEnabled(bool on)
        {
            Enabled = on;
            if (on)
            {
                // A box that was never fitted, or has collapsed, starts from the model extents.
                if (!_fitted || !HasValidBox())
                    FitToModel();
            }
            else
            {
                _dragging = false;
                _hoverFace = -1;
                DisableClipPlanes();
            }
            try { GlSectionCaps.Invalidate(); } catch { }
        }

        /// <summary>
        /// Grips for turning the box are shown in free orbit views and hidden in aligned plan views.
        /// </summary>
        public static void SetShowRotateGrips(bool show)
        {
            _showRotateGrips = show;
            if (!show && _hoverFace == RotateGrip) _hoverFace = -1;
        }

        public static bool HasValidBox()
        {
            return (MaxX - MinX) >= MinSize && (MaxY - MinY) >= MinSize && (MaxZ - MinZ) >= MinSize;
        }

        /// <summary>Filtering of drawing and picking is on only with a usable box.</summary>
        public static bool IsPickFilteringActive
        {
            get { return Enabled && HasValidBox(); }
        }

        /// <summary>
        /// Resets the box to the model extents with a small margin, unturned, pivoting about the
        /// model centre.
        /// </summary>
        public static void FitToModel()
        {
            float minX, minY, minZ, maxX, maxY, maxZ;
            if (!Camara.TryGetModelAabb(out minX, out minY, out minZ, out maxX, out maxY, out maxZ, false))
            {
                minX = minZ = -20f; maxX = maxZ = 20f;
                minY = 0f; maxY = 10f;
            }
            YawDeg = 0f;
            _pivotX = 0.5f * (minX + maxX);
            _pivotY = 0.5f * (minY + maxY);
            _pivotZ = 0.5f * (minZ + maxZ);
            SetPaddedExtents(minX, minY, minZ, maxX, maxY, maxZ);
            _fitted = true;
            try { GlSectionCaps.Invalidate(); } catch { }
        }

        /// <summary>
        /// After YawDeg has changed: sets the local extents to enclose the model extents seen in
        /// the turned axes.
        /// </summary>
        public static void FitLocalExtentsToWorldAabb()
        {
            float minX, minY, minZ, maxX, maxY, maxZ;
            if (!Camara.TryGetModelAabb(out minX, out minY, out minZ, out maxX, out maxY, out maxZ, false))
                GetWorldAabb(out minX, out minY, out minZ, out maxX, out maxY, out maxZ);
            float lx0 = float.MaxValue, lz0 = float.MaxValue, lx1 = float.MinValue, lz1 = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                float wx = (i & 1) == 0 ? minX : maxX;
                float wz = (i & 2) == 0 ? minZ : maxZ;
                float lx, ly, lz;
                WorldToLocal(wx, minY, wz, out lx, out ly, out lz);
                if (lx < lx0) lx0 = lx; if (lx > lx1) lx1 = lx;
                if (lz < lz0) lz0 = lz; if (lz > lz1) lz1 = lz;
            }
            SetPaddedExtents(lx0, minY, lz0, lx1, maxY, lz1);
            _fitted = true;
            try { GlSectionCaps.Invalidate(); } catch { }
        }

        private static void SetPaddedExtents(float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
        {
            float dx = Math.Max(maxX - minX, MinSize);
            float dy = Math.Max(maxY - minY, MinSize);
            float dz = Math.Max(maxZ - minZ, MinSize);
            float px = dx * PadFraction + 0.05f;
            float py = dy * PadFraction + 0.05f;
            float pz = dz * PadFraction + 0.05f;
            MinX = minX - px; MaxX = minX + dx + px;
            MinY = minY - py; MaxY = minY + dy + py;
            MinZ = minZ - pz; MaxZ = minZ + dz + pz;
        }

        public static void GetYawPivot(out float x, out float y, out float z)
        {
            x = _pivotX; y = _pivotY; z = _pivotZ;
        }

        /// <summary>
        /// World (GL) point to box-local axes: turned by -YawDeg about the vertical through the
        /// pivot. Y is unchanged.
        /// </summary>
        public static void WorldToLocal(float wx, float wy, float wz, out float lx, out float ly, out float lz)
        {
            double a = YawDeg * Math.PI / 180.0;
            double c = Math.Cos(a), s = Math.Sin(a);
            double dx = wx - _pivotX, dz = wz - _pivotZ;
            lx = (float)(_pivotX + dx * c + dz * s);
            ly = wy;
            lz = (float)(_pivotZ - dx * s + dz * c);
        }

        /// <summary>Inverse of WorldToLocal.</summary>
        public static void LocalToWorld(float lx, float ly, float lz, out float wx, out float wy, out float wz)
        {
            double a = YawDeg * Math.PI / 180.0;
            double c = Math.Cos(a), s = Math.Sin(a);
            double dx = lx - _pivotX, dz = lz - _pivotZ;
            wx = (float)(_pivotX + dx * c - dz * s);
            wy = ly;
            wz = (float)(_pivotZ + dx * s + dz * c);
        }

        /// <summary>World axis-aligned bounds of the (possibly turned) box.</summary>
        public static void GetWorldAabb(out float minX, out float minY, out float minZ,
            out float maxX, out float maxY, out float maxZ)
        {
            minX = minZ = float.MaxValue;
            maxX = maxZ = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                float lx = (i & 1) == 0 ? MinX : MaxX;
                float lz = (i & 2) == 0 ? MinZ : MaxZ;
                float wx, wy, wz;
                LocalToWorld(lx, MinY, lz, out wx, out wy, out wz);
                if (wx < minX) minX = wx; if (wx > maxX) maxX = wx;
                if (wz < minZ) minZ = wz; if (wz > maxZ) maxZ = wz;
            }
            minY = MinY;
            maxY = MaxY;
        }

        private static bool ContainsGl(float x, float y, float z, float eps)
        {
            float lx, ly, lz;
            WorldToLocal(x, y, z, out lx, out ly, out lz);
            return lx >= MinX - eps && lx <= MaxX + eps
                && ly >= MinY - eps && ly <= MaxY + eps
                && lz >= MinZ - eps && lz <= MaxZ + eps;
        }

        /// <summary>
        /// Model point (Z up) inside the box; always true while the box does not filter.
        /// </summary>
        public static bool ContainsDraderexPoint(double x, double y, double z)
        {
            if (!IsPickFilteringActive) return true;
            return ContainsGl((float)x, (float)z, (float)-y, PickEps);
        }

        /// <summary>Same as ContainsDraderexPoint: model coordinates, Z up.</summary>
        public static bool ContainsAmsPoint(double x, double y, double z)
        {
            return ContainsDraderexPoint(x, y, z);
        }

        /// <summary>
        /// GL point (a ray hit) inside the box; always true while the box does not filter.
        /// </summary>
        public static bool ContainsPointForPick(float x, float y, float z)
        {
            if (!IsPickFilteringActive) return true;
            return ContainsGl(x, y, z, 0.01f);
        }

        /// <summary>
        /// Whether a GL axis-aligned box overlaps the section box. Both share the vertical axis, so
        /// testing the world axes and the box axes separates them exactly.
        /// </summary>
        public static bool WorldAabbIntersectsPickVolume(float minX, float minY, float minZ,
            float maxX, float maxY, float maxZ)
        {
            if (!IsPickFilteringActive) return true;
            float bx0, by0, bz0, bx1, by1, bz1;
            GetWorldAabb(out bx0, out by0, out bz0, out bx1, out by1, out bz1);
            if (maxX < bx0 - PickEps || minX > bx1 + PickEps) return false;
            if (maxY < by0 - PickEps || minY > by1 + PickEps) return false;
            if (maxZ < bz0 - PickEps || minZ > bz1 + PickEps) return false;
            float lx0 = float.MaxValue, lz0 = float.MaxValue, lx1 = float.MinValue, lz1 = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                float wx = (i & 1) == 0 ? minX : maxX;
                float wz = (i & 2) == 0 ? minZ : maxZ;
                float lx, ly, lz;
                WorldToLocal(wx, minY, wz, out lx, out ly, out lz);
                if (lx < lx0) lx0 = lx; if (lx > lx1) lx1 = lx;
                if (lz < lz0) lz0 = lz; if (lz > lz1) lz1 = lz;
            }
            if (lx1 < MinX - PickEps || lx0 > MaxX + PickEps) return false;
            if (lz1 < MinZ - PickEps || lz0 > MaxZ + PickEps) return false;
            return true;
        }

        /// <summary>
        /// Whether the GL segment a-b passes through the box (clipped against the six local slabs).
        /// </summary>
        public static bool GlSegmentIntersectsPickVolume(float ax, float ay, float az, float bx, float by, float bz)
        {
            if (!IsPickFilteringActive) return true;
            float la0, la1, la2, lb0, lb1, lb2;
            WorldToLocal(ax, ay, az, out la0, out la1, out la2);
            WorldToLocal(bx, by, bz, out lb0, out lb1, out lb2);
            double t0 = 0.0, t1 = 1.0;
            if (!ClipSlab(la0, lb0 - la0, MinX, MaxX, ref t0, ref t1)) return false;
            if (!ClipSlab(la1, lb1 - la1, MinY, MaxY, ref t0, ref t1)) return false;
            if (!ClipSlab(la2, lb2 - la2, MinZ, MaxZ, ref t0, ref t1)) return false;
            return t0 <= t1;
        }

        private static bool ClipSlab(double p, double d, double lo, double hi, ref double t0, ref double t1)
        {
            lo -= PickEps;
            hi += PickEps;
            if (Math.Abs(d) < 1e-12) return p >= lo && p <= hi;
            double ta = (lo - p) / d, tb = (hi - p) / d;
            if (ta > tb) { double t = ta; ta = tb; tb = t; }
            if (ta > t0) t0 = ta;
            if (tb < t1) t1 = tb;
            return t0 <= t1;
        }

        /// <summary>
        /// Cuts everything drawn next to the box: six clip planes in world space (the modelview
        /// must hold the camera). Does nothing while the box does not filter.
        /// </summary>
        public static void ApplyClipPlanes()
        {
            if (!IsPickFilteringActive || GlExplorerSectionNav.ShouldFilterForSlicePlane)
            {
                DisableClipPlanes();
                return;
            }
            double a = YawDeg * Math.PI / 180.0;
            double c = Math.Cos(a), s = Math.Sin(a);
            // Local X = pivotX + (x - pivotX)c + (z - pivotZ)s, local Z = pivotZ - (x - pivotX)s + (z - pivotZ)c.
            double ox = _pivotX - c * _pivotX - s * _pivotZ;
            double oz = _pivotZ + s * _pivotX - c * _pivotZ;
            SetPlane(Gl.GL_CLIP_PLANE0, c, 0, s, ox - MinX);
            SetPlane(Gl.GL_CLIP_PLANE1, -c, 0, -s, MaxX - ox);
            SetPlane(Gl.GL_CLIP_PLANE2, 0, 1, 0, -MinY);
            SetPlane(Gl.GL_CLIP_PLANE3, 0, -1, 0, MaxY);
            SetPlane(Gl.GL_CLIP_PLANE4, -s, 0, c, oz - MinZ);
            SetPlane(Gl.GL_CLIP_PLANE5, s, 0, -c, MaxZ - oz);
        }

        private static void SetPlane(int plane, double a, double b, double c, double d)
        {
            Gl.glClipPlane(plane, new[] { a, b, c, d });
            Gl.glEnable(plane);
        }

        public static void DisableClipPlanes()
        {
            Gl.glDisable(Gl.GL_CLIP_PLANE0);
            Gl.glDisable(Gl.GL_CLIP_PLANE1);
            Gl.glDisable(Gl.GL_CLIP_PLANE2);
            Gl.glDisable(Gl.GL_CLIP_PLANE3);
            Gl.glDisable(Gl.GL_CLIP_PLANE4);
            Gl.glDisable(Gl.GL_CLIP_PLANE5);
        }

        /// <summary>
        /// Box edges in 3D (no depth test), then the face grips and the rotate grip in screen space.
        /// </summary>
        public static void Draw()
        {
            if (!Enabled || !HasValidBox()) return;
            if (GlExplorerSectionNav.ShouldFilterForSlicePlane) return;

            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_LINE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glLineWidth(1.5f);
            Gl.glColor4f(0.95f, 0.45f, 0.10f, 0.95f);
            Gl.glBegin(Gl.GL_LINES);
            for (int i = 0; i < 12; i++)
            {
                int a, b;
                EdgeCorners(i, out a, out b);
                EmitCorner(a);
                EmitCorner(b);
            }
            Gl.glEnd();
            Gl.glLineWidth(1f);
            Gl.glPopAttrib();

            DrawGripsScreen();
        }

        /// <summary>Corner k of the box: bit 0 picks MaxX, bit 1 MaxY, bit 2 MaxZ.</summary>
        private static void Corner(int k, out float x, out float y, out float z)
        {
            LocalToWorld((k & 1) == 0 ? MinX : MaxX, (k & 2) == 0 ? MinY : MaxY, (k & 4) == 0 ? MinZ : MaxZ,
                out x, out y, out z);
        }

        private static void EmitCorner(int k)
        {
            float x, y, z;
            Corner(k, out x, out y, out z);
            Gl.glVertex3f(x, y, z);
        }

        /// <summary>The 12 edges: corners that differ in exactly one bit.</summary>
        private static void EdgeCorners(int i, out int a, out int b)
        {
            int axisBit = 1 << (i / 4);
            int rest = i % 4;
            // Spread the two remaining bits around the axis bit.
            int lowBits = 0, bit = 0;
            for (int k = 0; k < 3; k++)
            {
                if ((1 << k) == axisBit) continue;
                if ((rest & (1 << bit)) != 0) lowBits |= 1 << k;
                bit++;
            }
            a = lowBits;
            b = lowBits | axisBit;
        }

        /// <summary>World position of a grip: face centre, or for the rotate grip a point beyond
        /// the top MaxX edge.</summary>
        private static void GripPosition(int face, out float x, out float y, out float z)
        {
            float cx = 0.5f * (MinX + MaxX), cy = 0.5f * (MinY + MaxY), cz = 0.5f * (MinZ + MaxZ);
            float lx = cx, ly = cy, lz = cz;
            switch (face)
            {
                case 0: lx = MinX; break;
                case 1: lx = MaxX; break;
                case 2: ly = MinY; break;
                case 3: ly = MaxY; break;
                case 4: lz = MinZ; break;
                case 5: lz = MaxZ; break;
                default:
                    lx = MaxX + 0.15f * (MaxX - MinX);
                    ly = MaxY;
                    lz = MaxZ;
                    break;
            }
            LocalToWorld(lx, ly, lz, out x, out y, out z);
        }

        private static void DrawGripsScreen()
        {
            int[] vp = new int[4];
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp);
            float w = vp[2], h = vp[3];
            if (w < 2f || h < 2f) return;
            int vpW = Math.Max(1, Camara.ViewportWidth);
            int vpH = Math.Max(1, Camara.ViewportHeight);

            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_LINE_BIT | Gl.GL_TRANSFORM_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_CURRENT_BIT);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glOrtho(0, w, h, 0, -1.0, 1.0);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            try
            {
                int count = _showRotateGrips ? 7 : 6;
                for (int f = 0; f < count; f++)
                {
                    float gx, gy, gz, sx, sy;
                    GripPosition(f, out gx, out gy, out gz);
                    if (!TryProjectToScreen(gx, gy, gz, vpW, vpH, out sx, out sy)) continue;
                    bool highlight = _hoverFace == f || (_dragging && _dragFace == f);
                    DrawGripDisc(sx, sy, highlight ? GripRadiusPx * 1.2f : GripRadiusPx, highlight, f == RotateGrip);
                }
            }
            finally
            {
                Gl.glPopMatrix();
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPopMatrix();
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glPopAttrib();
            }
        }

        private static void DrawGripDisc(float sx, float sy, float r, bool highlight, bool rotate)
        {
            if (highlight) Gl.glColor4f(1f, 0.85f, 0.2f, 0.98f);
            else if (rotate) Gl.glColor4f(0.55f, 0.85f, 0.55f, 0.95f);
            else Gl.glColor4f(0.98f, 0.60f, 0.25f, 0.95f);
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            Gl.glVertex2f(sx, sy);
            for (int i = 0; i <= GripCircleSegs; i++)
            {
                double ang = 2.0 * Math.PI * i / GripCircleSegs;
                Gl.glVertex2f(sx + r * (float)Math.Cos(ang), sy + r * (float)Math.Sin(ang));
            }
            Gl.glEnd();
            Gl.glColor4f(0.05f, 0.05f, 0.05f, 0.9f);
            Gl.glBegin(Gl.GL_LINE_LOOP);
            for (int i = 0; i < GripCircleSegs; i++)
            {
                double ang = 2.0 * Math.PI * i / GripCircleSegs;
                Gl.glVertex2f(sx + r * (float)Math.Cos(ang), sy + r * (float)Math.Sin(ang));
            }
            Gl.glEnd();
        }

        /// <summary>Hover over a grip; true when the highlighted grip changed.</summary>
        public static bool UpdateHover(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!Enabled || _dragging) return false;
            int prev = _hoverFace;
            _hoverFace = HitGrip(mouseX, mouseY, viewW, viewH);
            return prev != _hoverFace;
        }

        /// <summary>Starts dragging the grip under the cursor; false when no grip is hit.</summary>
        public static bool TryBeginDrag(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!Enabled || !HasValidBox()) return false;
            int face = HitGrip(mouseX, mouseY, viewW, viewH);
            if (face < 0) return false;
            _dragging = true;
            _dragFace = face;
            _hoverFace = face;
            _lastMx = mouseX;
            _lastMy = mouseY;
            return true;
        }

        public static void EndDrag()
        {
            _dragging = false;
            _dragFace = -1;
            try { GlSectionCaps.Invalidate(); } catch { }
        }

        /// <summary>
        /// Mouse move while dragging: the face moves along its normal by the part of the screen
        /// motion that runs along the normal's screen direction; the rotate grip turns the box.
        /// </summary>
        public static bool TryDrag(int mouseX, int mouseY, int viewW, int viewH)
        {
            if (!_dragging) return false;
            int dmx = mouseX - _lastMx;
            int dmy = mouseY - _lastMy;
            _lastMx = mouseX;
            _lastMy = mouseY;
            if (dmx == 0 && dmy == 0) return true;

            if (_dragFace == RotateGrip)
            {
                YawDeg = (float)View3DWrap(YawDeg + dmx * RotateDegPerPixel);
                try { GlSectionCaps.Invalidate(); } catch { }
                return true;
            }

            Camara.ViewportWidth = Math.Max(1, viewW);
            Camara.ViewportHeight = Math.Max(1, viewH);
            float ppx, ppy;
            Camara.GetPanWorldPerPixel(out ppx, out ppy);
            float rx, ry, rz, ux, uy, uz, fx, fy, fz;
            Camara.GetViewAxes(out rx, out ry, out rz, out ux, out uy, out uz, out fx, out fy, out fz);
            // Mouse motion as a world vector in the view plane (screen Y runs down).
            float mx = dmx * rx * ppx - dmy * ux * ppy;
            float my = dmx * ry * ppx - dmy * uy * ppy;
            float mz = dmx * rz * ppx - dmy * uz * ppy;

            // Face normal in world axes.
            int axis = _dragFace / 2;
            float nlx = axis == 0 ? 1f : 0f, nly = axis == 1 ? 1f : 0f, nlz = axis == 2 ? 1f : 0f;
            double a = YawDeg * Math.PI / 180.0;
            float nx = (float)(nlx * Math.Cos(a) - nlz * Math.Sin(a));
            float nz = (float)(nlx * Math.Sin(a) + nlz * Math.Cos(a));
            float ny = nly;
            // Only the motion seen along the normal counts; a normal pointing at the eye cannot be
            // dragged.
            float sn = nx * rx + ny * ry + nz * rz;
            float un = nx * ux + ny * uy + nz * uz;
            float screenLen2 = sn * sn + un * un;
            if (screenLen2 < 1e-4f) return true;
            float move = (mx * nx + my * ny + mz * nz) / screenLen2;

            switch (_dragFace)
            {
                case 0: MinX = Math.Min(MinX + move, MaxX - MinSize); break;
                case 1: MaxX = Math.Max(MaxX + move, MinX + MinSize); break;
                case 2: MinY = Math.Min(MinY + move, MaxY - MinSize); break;
                case 3: MaxY = Math.Max(MaxY + move, MinY + MinSize); break;
                case 4: MinZ = Math.Min(MinZ + move, MaxZ - MinSize); break;
                case 5: MaxZ = Math.Max(MaxZ + move, MinZ + MinSize); break;
            }
            return true;
        }

        private static double View3DWrap(double deg)
        {
            deg %= 360.0;
            if (deg < 0) deg += 360.0;
            return deg;
        }

        private static int HitGrip(int mouseX, int mouseY, int viewW, int viewH)
        {
            int best = -1;
            float bestD2 = GripHitRadiusPx * GripHitRadiusPx;
            int count = _showRotateGrips ? 7 : 6;
            for (int f = 0; f < count; f++)
            {
                float gx, gy, gz, sx, sy;
                GripPosition(f, out gx, out gy, out gz);
                if (!TryProjectToScreen(gx, gy, gz, viewW, viewH, out sx, out sy)) continue;
                float dx = sx - mouseX, dy = sy - mouseY;
                float d2 = dx * dx + dy * dy;
                if (d2 <= bestD2)
                {
                    bestD2 = d2;
                    best = f;
                }
            }
            return best;
        }

        /// <summary>World point to screen pixels with the camera pose, as the work plane grips do.</summary>
        private static bool TryProjectToScreen(float wx, float wy, float wz, int viewW, int viewH, out float sx, out float sy)
        {
            sx = sy = 0f;
            float eyeX, eyeY, eyeZ;
            if (Camara.HasOrbitCenter && Camara.EyeIsRelativeToOrbit)
            {
                eyeX = Camara.OrbitCenterX + Camara.eyex;
                eyeY = Camara.OrbitCenterY + Camara.eyey;
                eyeZ = Camara.OrbitCenterZ + Camara.eyez;
            }
            else
            {
                eyeX = -Camara.eyex;
                eyeY = -Camara.eyey;
                eyeZ = -Camara.eyez;
            }
            float rx, ry, rz, ux, uy, uz, fx, fy, fz;
            Camara.GetViewAxes(out rx, out ry, out rz, out ux, out uy, out uz, out fx, out fy, out fz);
            float dx = wx - eyeX, dy = wy - eyeY, dz = wz - eyeZ;
            float viewZ = dx * fx + dy * fy + dz * fz;
            if (viewZ < 0.05f) return false;
            float viewX = dx * rx + dy * ry + dz * rz;
            float viewY = dx * ux + dy * uy + dz * uz;

            Camara.ViewportWidth = Math.Max(1, viewW);
            Camara.ViewportHeight = Math.Max(1, viewH);
            float halfW, halfH;
            Camara.GetFrustumHalfExtents(out halfW, out halfH);
            if (halfW < 1e-4f || halfH < 1e-4f) return false;
            if (Myglobals.View3dGlPerspective != 0)
            {
                float eyeDist = Camara.EyeOffsetLength();
                if (eyeDist < 1e-3f) eyeDist = 1f;
                float perspScale = viewZ / eyeDist;
                if (perspScale < 0.15f) perspScale = 0.15f;
                halfW *= perspScale;
                halfH *= perspScale;
            }
            float ndcX = viewX / halfW;
            float ndcY = viewY / halfH;
            if (ndcX < -1.4f || ndcX > 1.4f || ndcY < -1.4f || ndcY > 1.4f) return false;
            sx = (ndcX * 0.5f + 0.5f) * viewW;
            sy = (0.5f - ndcY * 0.5f) * viewH;
            return true;
        }
    }
}
