using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using MIBEZO.Classes;
using MIBEZO.Classes.View3D;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Working plane for frame / shell drawing.
    ///
    /// Sources: the world plane of the currently shown ViewCube face
    /// (Top = selected storey, Bottom = bottom plane, Front/Back/Left/Right =
    /// the closest grid line or the model's bounding-box edge), or the plane
    /// of the Model Explorer's active elevation cut or storey. Whichever
    /// source was touched last wins.
    ///
    /// While a draw tool is active the plane is shown as a translucent,
    /// dash-outlined rectangle. Grid crossings on the plane can be collected
    /// as snap targets, and on vertical planes a Shift axis lock keeps the
    /// path horizontal (red guide) or vertical (blue guide).
    /// </summary>
    public static class GlCubeFaceDrawPlane
    {
        /// <summary>Snap tolerance (model units) for cube-face planes.</summary>
        public const double CubeFacePlaneTol = 0.02;

        public const double StoryPlaneTol = 0.02;

        /// <summary>Minimum |cos| between view direction and plane normal for
        /// a settled cube-face plane to be used.</summary>
        private const double MinFacingCos = 0.5;

        /// <summary>Shift-lock tolerance: lock within 1 deg of an axis, keep
        /// an existing lock up to 1.5 deg (hysteresis).</summary>
        private const double OrthoTolDeg = 1.0;
        private const double OrthoLeaveDeg = 1.5;

        // Recency arbitration between the two plane sources: the cube face
        // stamps on a click, the explorer stamps whenever the model context
        // changes (storey / elevation selected) — whichever happened last
        // wins.
        private static long _seq, _cubeFaceStamp, _explorerStamp;

        static GlCubeFaceDrawPlane()
        {
            try
            {
                string selfTest = GlCubeFaceDrawPlaneMath.SelfTest();
#if DEBUG
                Debug.WriteLine(selfTest == null
                    ? "[GlCubeFaceDrawPlane] math self-test OK"
                    : "[GlCubeFaceDrawPlane] math self-test FAILED:\n" + selfTest);
#endif
            }
            catch { }
        }

        public static void NoteCubeFaceClicked(View3DViewCube.Face? face)
        {
            if (face.HasValue &&
                face.Value != View3DViewCube.Face.Iso)
                _cubeFaceStamp = ++_seq;
        }

        public static void NoteExplorerNavigation()
        {
            _explorerStamp = ++_seq;
        }

        public static bool IsDrawToolActive
        {
            get
            {
                try
                {
                    return GlFrameDraw.IsDrawMode || GlShellDraw.IsDrawMode;
                }
                catch
                {
                    return false;
                }
            }
        }

        public enum PlaneSource
        {
            None,
            CubeFace,
            ExplorerElevation,
            ExplorerStory
        }

        public struct DrawPlane
        {
            public PlaneSource Source;
            /// <summary>Set only when <see cref="Source"/> == CubeFace.</summary>
            public View3DViewCube.Face Face;

            // Plane through point P with normal N.
            public double Px, Py, Pz;
            public double Nx, Ny, Nz;

            /// <summary>Snap tolerance in model units.</summary>
            public double Tolerance;

            public bool IsVertical;   // Front/Back/Left/Right/Elevation
            public bool IsHorizontal; // Top/Bottom/Story

            /// <summary>Horizontal in-plane unit axis (model plan X/Y) of a
            /// vertical plane. Meaningful when <see cref="IsVertical"/>.</summary>
            public double Ux, Uy;

            /// <summary>Grid line the plane sits on, or 0 when the plane is
            /// not built on a grid line.</summary>
            public int GridLineIndex;
        }

        // ---------- Plane resolution ----------

        /// <summary>
        /// CubeFace plane when the ViewCube shows a face AND that click is
        /// more recent than any Model Explorer change (or the explorer has no
        /// plane); otherwise the Model Explorer-driven elevation/story plane.
        /// </summary>
        public static bool TryGetActivePlane(out DrawPlane plane)
        {
            plane = new DrawPlane();

            bool haveCube = false;
            DrawPlane cubePlane = default(DrawPlane);
            try { haveCube = TryGetCubeFacePlane(out cubePlane); }
            catch { haveCube = false; }

            DrawPlane explorerPlane = default(DrawPlane);
            bool haveExplorer = false;
            try
            {
                haveExplorer = TryGetExplorerElevationPlane(out explorerPlane)
                            || TryGetExplorerStoryPlane(out explorerPlane);
            }
            catch { haveExplorer = false; }

            if (haveCube && (!haveExplorer || _cubeFaceStamp > _explorerStamp))
            {
                plane = cubePlane;
                return true;
            }
            if (haveExplorer)
            {
                plane = explorerPlane;
                return true;
            }
            return false;
        }

        public static bool TryGetCubeFacePlane(out DrawPlane plane)
        {
            plane = new DrawPlane();
            View3DViewCube.Face? face = GlAxesAndGrid.ActiveCubeFaceLabels;
            if (!face.HasValue || face.Value == View3DViewCube.Face.Iso) return false;

            View3DViewCube.Face f = face.Value;
            plane.Source = PlaneSource.CubeFace;
            plane.Face = f;
            plane.Tolerance = CubeFacePlaneTol;

            switch (f)
            {
                case View3DViewCube.Face.Top:
                {
                    plane.Pz = SelectedStoryZ();
                    plane.Nz = 1; // from the visible floor up toward the viewer
                    plane.IsHorizontal = true;
                    break;
                }
                case View3DViewCube.Face.Bottom:
                {
                    float bz;
                    if (!GlAxesAndGrid.TryGetBottomPlaneZ(out bz)) bz = 0;
                    plane.Pz = bz;
                    plane.Nz = 1;
                    plane.IsHorizontal = true;
                    break;
                }
                case View3DViewCube.Face.Front:
                case View3DViewCube.Face.Back:
                case View3DViewCube.Face.Left:
                case View3DViewCube.Face.Right:
                {
                    BuildVerticalFacePlane(f, ref plane);
                    break;
                }
                default:
                    return false;
            }

            // Once the ViewCube tween has settled, a plane seen edge-on is
            // not used.
            if (!GlViewCube.IsAnimating && !IsCameraFacingPlane(plane.Nx, plane.Ny, plane.Nz))
                return false;

            return true;
        }

        /// <summary>
        /// Plane of a vertical cube-face view: through the visible grid line
        /// reported as closest to that face (Front/Back use the second index,
        /// Left/Right the first), otherwise through the model's bounding-box
        /// edge for that face.
        /// </summary>
        static void BuildVerticalFacePlane(View3DViewCube.Face face, ref DrawPlane plane)
        {
            bool isFrontBack = (face == View3DViewCube.Face.Front ||
                                face == View3DViewCube.Face.Back);

            int lowerY = 0, upperY = 0;
            try { GlAxesAndGrid.TryGetFaceClosestGridLineIndices(out lowerY, out upperY); }
            catch { }
            int gridIdx = isFrontBack ? upperY : lowerY;

            MIBEZO.Classes.StructuralGridLine gl = null;
            if (gridIdx > 0)
            {
                try { gl = Core.Model.GridStoreAccess.EnsureGridLine(gridIdx); }
                catch { gl = null; }
            }

            plane.IsVertical = true;

            if (gl != null && gl.Visible == 0)
            {
                double ddx = gl.X2Real - gl.X1Real, ddy = gl.Y2Real - gl.Y1Real;
                double dlen = Math.Sqrt(ddx * ddx + ddy * ddy);
                if (dlen > 1e-6)
                {
                    plane.Ux = ddx / dlen; plane.Uy = ddy / dlen;
                    plane.Px = gl.X1Real;  plane.Py = gl.Y1Real; plane.Pz = 0;
                    plane.Nx = -plane.Uy;   plane.Ny = plane.Ux;  plane.Nz = 0;
                    plane.GridLineIndex = gridIdx;
                    return;
                }
            }

            // Fallback: no usable grid line, use the model's bounding box.
            double cutY = 0;
            float gMinX, gMaxX, gMinY, gMaxY, gMinZ, gMaxZ;
            if (Camara.TryGetModelAabb(out gMinX, out gMinY, out gMinZ, out gMaxX, out gMaxY, out gMaxZ, false))
            {
                switch (face)
                {
                    case View3DViewCube.Face.Front: cutY = -gMaxZ; break;
                    case View3DViewCube.Face.Back: cutY = -gMinZ; break;
                    case View3DViewCube.Face.Left: cutY = gMaxX; break;
                    case View3DViewCube.Face.Right: cutY = gMinX; break;
                }
            }

            if (isFrontBack)
            {
                plane.Px = 0; plane.Py = cutY; plane.Pz = 0;
                plane.Nx = 0; plane.Ny = 1; plane.Nz = 0;
                plane.Ux = 1; plane.Uy = 0;
            }
            else
            {
                plane.Px = cutY; plane.Py = 0; plane.Pz = 0;
                plane.Nx = 1; plane.Ny = 0; plane.Nz = 0;
                plane.Ux = 0; plane.Uy = 1;
            }
        }

        /// <summary>
        /// Plane of the currently active Model Explorer elevation cut: point
        /// and normal as defined by the explorer. A normal lying in plan makes
        /// a vertical plane, a (near) vertical normal a horizontal one.
        /// </summary>
        static bool TryGetExplorerElevationPlane(out DrawPlane plane)
        {
            plane = new DrawPlane();
            double px, py, pz, nx, ny, nz;
            if (!GlExplorerSectionNav.TryGetElevationCutPlaneDefinition(
                    out px, out py, out pz, out nx, out ny, out nz))
                return false;

            plane.Source = PlaneSource.ExplorerElevation;
            plane.Px = px; plane.Py = py; plane.Pz = pz;
            plane.Nx = nx; plane.Ny = ny; plane.Nz = nz;
            plane.Tolerance = 0.01;

            if (Math.Abs(nz) < 1e-6)
            {
                // Normal in the plan: the in-plane base axis is the normal
                // turned by 90 degrees.
                double len = Math.Sqrt(nx * nx + ny * ny);
                if (len > 1e-12)
                {
                    plane.IsVertical = true;
                    plane.Ux = -ny / len;
                    plane.Uy = nx / len;
                }
            }
            else if (Math.Abs(nz) > 1.0 - 1e-6)
            {
                plane.IsHorizontal = true; // roof-level cut
            }

            return true;
        }

        /// <summary>
        /// Story plane of the Model Explorer's active storey slice, at that
        /// storey's Z.
        /// </summary>
        static bool TryGetExplorerStoryPlane(out DrawPlane plane)
        {
            plane = new DrawPlane();
            if (!GlExplorerSectionNav.IsStoryExplorerSliceActive) return false;

            double z;
            if (!GlExplorerSectionNav.TryGetExplorerStoryZ(out z)) return false;

            plane.Source = PlaneSource.ExplorerStory;
            plane.Pz = z;
            plane.Nz = 1;
            plane.IsHorizontal = true;
            plane.Tolerance = StoryPlaneTol;
            return true;
        }

        static double SelectedStoryZ()
        {
            try
            {
                int s = Myglobals.SelectedStory;
                if (DROWcls.levelValue != null && s >= 0 && s < DROWcls.levelValue.Length)
                    return DROWcls.levelValue[s];
            }
            catch { }
            return 0;
        }

        static bool IsCameraFacingPlane(double nx, double ny, double nz)
        {
            try
            {
                // GL-space view direction: camera -> target = -(eye).
                double vx = Camara.eyex, vy = Camara.eyey, vz = Camara.eyez;
                double len = Math.Sqrt(vx * vx + vy * vy + vz * vz);
                if (len < 1e-6) return true;
                vx = -vx / len; vy = -vy / len; vz = -vz / len;
                // Unit normal in the same GL space (model x/y/z -> gl x/z/-y).
                double glnx = nx, gly = nz, glnz = -ny;
                return Math.Abs(vx * glnx + vy * gly + vz * glnz) >= MinFacingCos;
            }
            catch
            {
                return true;
            }
        }

        // ---------- Last applied plane (read by the input handlers) ----------

        static bool _lastApplied;
        static DrawPlane _lastPlane;

        /// <summary>Called by the draw handlers' plane stage: records whether
        /// a plane was applied and, if so, which one.</summary>
        internal static void NoteAppliedPlane(bool applied, DrawPlane plane)
        {
            _lastApplied = applied;
            if (applied) _lastPlane = plane;
        }

        /// <summary>
        /// The plane most recently recorded by a draw handler, with its
        /// "applied" bit.
        /// </summary>
        internal static bool TryGetLastAppliedPlane(out DrawPlane plane)
        {
            plane = _lastPlane;
            return _lastApplied;
        }

        /// <summary>
        /// Snap targets from the model's visible grid-line segments: on a
        /// vertical plane every crossing of a segment with the plane's line,
        /// once per level; on a horizontal plane every pairwise segment
        /// crossing at the plane's Z. The grid line the plane sits on is
        /// skipped.
        /// </summary>
        public static void CollectGridIntersectionPoints(
            DrawPlane plane, List<double> outXyz)
        {
            if (outXyz == null) return;

            int total = GridLine.OnX + GridLine.OnY + GridLine.OnXY;
            if (total < 1) return;

            var segments = new List<double[]>(total);
            for (int i = 1; i <= total; i++)
            {
                StructuralGridLine gl;
                try { gl = Core.Model.GridStoreAccess.EnsureGridLine(i); }
                catch { continue; }
                if (gl == null || gl.Visible != 0) continue;
                // The line the plane lies on only re-crosses itself.
                if (plane.IsVertical && i == plane.GridLineIndex) continue;
                double ddx = gl.X2Real - gl.X1Real, ddy = gl.Y2Real - gl.Y1Real;
                if (ddx * ddx + ddy * ddy < 1e-12) continue;
                segments.Add(new double[] { gl.X1Real, gl.Y1Real, gl.X2Real, gl.Y2Real });
            }
            if (segments.Count == 0) return;

            if (plane.IsVertical)
            {
                var levels = new List<double>();
                int al = DROWcls.AllLevels;
                double[] lv = DROWcls.levelValue;
                if (al < 1 || lv == null)
                    levels.Add(0);
                else
                    for (int i = 1; i <= al && i < lv.Length; i++)
                        levels.Add(lv[i]);

                GlCubeFaceDrawPlaneMath.VerticalPlaneGridPoints(
                    plane.Px, plane.Py, plane.Ux, plane.Uy, segments, levels, outXyz);
            }
            else if (plane.IsHorizontal)
            {
                GlCubeFaceDrawPlaneMath.HorizontalPlaneGridPoints(
                    segments, plane.Pz, outXyz);
            }
        }

        // ---------- Hold-Shift axis lock ----------

        static int _orthoAxis;
        // Anchor (the start point) and the plane's horizontal base axis
        // captured when Shift locked an axis, kept so DrawOrthoGuide can
        // render the locked axis.
        static double _orthoSx, _orthoSy, _orthoSz;
        static double _orthoUx, _orthoUy;

        /// <summary>
        /// On a vertical plane, locks (x,y,z) — already on the plane — to
        /// whichever of the plane's two axes through the anchor the cursor is
        /// closest to: the horizontal base axis (Ux,Uy) or the vertical axis.
        /// Uses hysteresis: a previous lock is kept up to OrthoLeaveDeg,
        /// a new one starts within OrthoTolDeg.
        /// Returns false when no axis got locked.
        /// </summary>
        internal static bool TryApplyPlaneOrtho(DrawPlane plane, double sx, double sy, double sz,
            ref double x, ref double y, ref double z)
        {
            int prevAxis = _orthoAxis;
            _orthoAxis = GlCubeFaceDrawPlaneMath.OrthoNone;
            if (!plane.IsVertical) return false;

            int axis = GlCubeFaceDrawPlaneMath.PlaneOrthoLock(
                sx, sy, sz, ref x, ref y, ref z, plane.Ux, plane.Uy, OrthoTolDeg, OrthoLeaveDeg, prevAxis);
            if (axis == GlCubeFaceDrawPlaneMath.OrthoNone) return false;

            _orthoAxis = axis;
            _orthoSx = sx; _orthoSy = sy; _orthoSz = sz;
            _orthoUx = plane.Ux; _orthoUy = plane.Uy;
            return true;
        }

        public static void ResetForNewDocument()
        {
            _cubeFaceStamp = 0;
            _explorerStamp = 0;
            _lastApplied = false;
            _lastPlane = default(DrawPlane);
            _orthoAxis = GlCubeFaceDrawPlaneMath.OrthoNone;
        }

        /// <summary>
        /// Drops the current Shift axis lock and its guide line.
        /// </summary>
        internal static void ClearPlaneOrtho()
        {
            _orthoAxis = GlCubeFaceDrawPlaneMath.OrthoNone;
        }

        public static bool HasPlaneOrtho
        {
            get { return _orthoAxis != GlCubeFaceDrawPlaneMath.OrthoNone; }
        }

        public static void Draw()
        {
            if (!IsDrawToolActive) return;
            if (GlAxesAndGrid.IsCameraMotionActive) return;

            DrawPlane plane;
            if (!TryGetActivePlane(out plane)) return;

            double[] corners;
            if (!TryGetPlaneRect(plane, out corners)) return;

            Gl.glPushAttrib(Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_CURRENT_BIT |
                            Gl.GL_COLOR_BUFFER_BIT | Gl.GL_LINE_BIT | Gl.GL_POLYGON_BIT);
            try
            {
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glDisable(Gl.GL_DEPTH_TEST); // stay visible over the model it frames
                Gl.glDepthMask(Gl.GL_FALSE);
                Gl.glDisable(Gl.GL_CULL_FACE);

                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

                Gl.glColor4f(0.30f, 0.58f, 0.95f, 0.05f);
                Gl.glBegin(Gl.GL_QUADS);
                for (int i = 0; i < 4; i++) V(corners[i * 3], corners[i * 3 + 1], corners[i * 3 + 2]);
                Gl.glEnd();

                Gl.glEnable(Gl.GL_LINE_STIPPLE);
                Gl.glLineStipple(1, 0x0F0F);
                Gl.glLineWidth(1.2f);
                Gl.glColor4f(0.18f, 0.45f, 0.9f, 0.6f);
                Gl.glBegin(Gl.GL_LINE_LOOP);
                for (int i = 0; i < 4; i++) V(corners[i * 3], corners[i * 3 + 1], corners[i * 3 + 2]);
                Gl.glEnd();
                Gl.glDisable(Gl.GL_LINE_STIPPLE);

                if (_orthoAxis != GlCubeFaceDrawPlaneMath.OrthoNone && plane.IsVertical)
                    DrawOrthoGuide(corners);
            }
            finally
            {
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glLineWidth(1f);
                Gl.glPopAttrib();
            }
        }

        // Guide line through the locked anchor along the locked axis: red
        // along the horizontal base axis, blue along the vertical axis, long
        // enough to reach past the plane rectangle.
        static void DrawOrthoGuide(double[] rect)
        {
            double lo = Math.Min(rect[2], rect[8]);
            double hi = Math.Max(rect[2], rect[8]);
            double maxReach = 0;
            for (int i = 0; i < 4; i++)
            {
                double ex = rect[i * 3] - _orthoSx;
                double ey = rect[i * 3 + 1] - _orthoSy;
                double r = Math.Sqrt(ex * ex + ey * ey);
                if (r > maxReach) maxReach = r;
            }
            maxReach += 2.0;

            Gl.glLineWidth(1f);
            Gl.glBegin(Gl.GL_LINES);
            if (_orthoAxis == GlCubeFaceDrawPlaneMath.OrthoHorizontal)
            {
                Gl.glColor4f(0.9f, 0.18f, 0.14f, 0.92f);
                V(_orthoSx - _orthoUx * maxReach, _orthoSy - _orthoUy * maxReach, _orthoSz);
                V(_orthoSx + _orthoUx * maxReach, _orthoSy + _orthoUy * maxReach, _orthoSz);
            }
            else
            {
                Gl.glColor4f(0.18f, 0.4f, 0.92f, 0.92f);
                V(_orthoSx, _orthoSy, Math.Min(lo, _orthoSz) - 1.0);
                V(_orthoSx, _orthoSy, Math.Max(hi, _orthoSz) + 1.0);
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Framing rectangle of the plane. Vertical planes span the model's
        /// plan extent projected onto the plane axis plus 1 unit at both ends,
        /// over all levels plus 0.5 below and above; horizontal planes span
        /// the model's plan extent plus 1 unit at the plane's Z.
        /// </summary>
        static bool TryGetPlaneRect(DrawPlane p, out double[] c)
        {
            c = null;

            double minX, maxX, minY, maxY, gz0, gz1;
            float gMinX, gMaxX, gMinY, gMaxY, gMinZ, gMaxZ;
            if (Camara.TryGetModelAabb(out gMinX, out gMinY, out gMinZ, out gMaxX, out gMaxY, out gMaxZ, false))
            {
                minX = gMinX; maxX = gMaxX;
                minY = -(double)gMaxZ; maxY = -(double)gMinZ; // model y = -gl z
                gz0 = gMinY; gz1 = gMaxY;
            }
            else
            {
                minX = minY = -10; maxX = maxY = 10;
                gz0 = 0; gz1 = 3;
            }

            try
            {
                int al = DROWcls.AllLevels;
                double[] lv = DROWcls.levelValue;
                if (lv != null)
                    for (int i = 1; i <= al && i < lv.Length; i++)
                    {
                        if (lv[i] < gz0) gz0 = lv[i];
                        if (lv[i] > gz1) gz1 = lv[i];
                    }
            }
            catch { }

            if (p.IsVertical)
            {
                double lo = double.MaxValue, hi = double.MinValue;
                double[] cx = new double[] { minX, maxX, maxX, minX };
                double[] cy = new double[] { minY, minY, maxY, maxY };
                for (int i = 0; i < 4; i++)
                {
                    double t = (cx[i] - p.Px) * p.Ux + (cy[i] - p.Py) * p.Uy;
                    if (t < lo) lo = t;
                    if (t > hi) hi = t;
                }

                // Extend along the plane at both ends.
                const double Margin = 1.0;
                lo -= Margin;
                hi += Margin;

                double zLo = gz0 - 0.5, zHi = gz1 + 0.5;
                double axLow = p.Px + lo * p.Ux, ayLow = p.Py + lo * p.Uy;
                double axHigh = p.Px + hi * p.Ux, ayHigh = p.Py + hi * p.Uy;
                c = new double[] {
                    axLow, ayLow, zLo,
                    axHigh, ayHigh, zLo,
                    axHigh, ayHigh, zHi,
                    axLow, ayLow, zHi
                };
                return true;
            }

            if (p.IsHorizontal)
            {
                double pad = 1.0;
                double z = p.Pz;
                c = new double[] {
                    minX - pad, minY - pad, z,
                    maxX + pad, minY - pad, z,
                    maxX + pad, maxY + pad, z,
                    minX - pad, maxY + pad, z
                };
                return true;
            }

            return false;
        }

        static void V(double x, double y, double z)
        {
            Gl.glVertex3f((float)x, (float)z, (float)(-y));
        }
    }

    internal static class GlCubeFaceDrawPlaneMath
    {
        public const int OrthoNone = 0;
        public const int OrthoHorizontal = 1;
        public const int OrthoVertical = 2;

        public static bool RayPlane(
            double ox, double oy, double oz,
            double dx, double dy, double dz,
            double px, double py, double pz,
            double nx, double ny, double nz,
            out double hx, out double hy, out double hz)
        {
            hx = hy = hz = 0;
            double denom = nx * dx + ny * dy + nz * dz;
            if (Math.Abs(denom) < 1e-10) return false;

            double t = (nx * (px - ox) + ny * (py - oy) + nz * (pz - oz)) / denom;
            if (t < 0) return false; // behind the camera

            hx = ox + t * dx;
            hy = oy + t * dy;
            hz = oz + t * dz;
            return true;
        }

        public static double SignedDistance(
            double x, double y, double z,
            double px, double py, double pz,
            double nx, double ny, double nz)
        {
            return nx * (x - px) + ny * (y - py) + nz * (z - pz);
        }

        /// <summary>
        /// 2D intersection of an infinite line (point p0, direction u) with
        /// the finite segment a->b. Returns true only inside
        /// [-tTol, 1+tTol] of the segment's own span; <paramref name="ix"/>,
        /// <paramref name="iy"/> are the crossing point.
        /// </summary>
        public static bool LineSegmentIntersect2D(
            double x0, double y0, double ux, double uy,
            double ax, double ay, double bx, double by,
            double tTol, out double ix, out double iy)
        {
            ix = iy = 0;
            double sx = bx - ax, sy = by - ay;
            double sLen = Math.Sqrt(sx * sx + sy * sy);
            double uLen = Math.Sqrt(ux * ux + uy * uy);
            if (sLen < 1e-9 || uLen < 1e-12) return false;

            double denom = ux * sy - uy * sx;
            if (Math.Abs(denom) < 1e-6 * sLen * uLen) return false; // parallel

            double ex = ax - x0, ey = ay - y0;
            double s = (ex * uy - ey * ux) / denom;
            if (s < -tTol || s > 1.0 + tTol) return false;

            ix = ax + s * sx;
            iy = ay + s * sy;
            return true;
        }

        /// <summary>Intersection of two finite plan segments (each within
        /// its own parameter range, within <paramref name="tTol"/>).</summary>
        public static bool SegmentSegmentIntersect2D(
            double a1x, double a1y, double a2x, double a2y,
            double b1x, double b1y, double b2x, double b2y,
            double tTol, out double ix, out double iy)
        {
            ix = iy = 0;
            double rx = a2x - a1x, ry = a2y - a1y;
            double rLenSq = rx * rx + ry * ry;
            if (rLenSq < 1e-18) return false;

            if (!LineSegmentIntersect2D(a1x, a1y, rx, ry, b1x, b1y, b2x, b2y, tTol, out ix, out iy))
                return false;

            double t = ((ix - a1x) * rx + (iy - a1y) * ry) / rLenSq;
            return t >= -tTol && t <= 1.0 + tTol;
        }

        /// <summary>
        /// Project (x,y,z) onto whichever of the plane's two axes through the
        /// anchor (sx,sy,sz) it is nearest to in angle. (ux,uy) is the
        /// horizontal base axis of the plane; the second axis is vertical.
        /// Returns which axis got locked, or OrthoNone.
        /// Uses hysteresis: the previous axis keeps its lock up to leaveDeg,
        /// otherwise an axis locks within tolDeg.
        /// </summary>
        public static int PlaneOrthoLock(
            double sx, double sy, double sz,
            ref double x, ref double y, ref double z,
            double ux, double uy,
            double tolDeg, double leaveDeg, int prevAxis)
        {
            double uLen = Math.Sqrt(ux * ux + uy * uy);
            if (uLen < 1e-12) return OrthoNone;
            ux /= uLen; uy /= uLen;

            double dh = (x - sx) * ux + (y - sy) * uy;
            double dz = z - sz;
            if (Math.Abs(dh) < 1e-9 && Math.Abs(dz) < 1e-9)
                return OrthoNone;

            double angleFromHorizDeg =
                Math.Atan2(Math.Abs(dz), Math.Abs(dh)) * 180.0 / Math.PI;

            double tolH = prevAxis == OrthoHorizontal ? leaveDeg : tolDeg;
            double tolV = prevAxis == OrthoVertical ? leaveDeg : tolDeg;
            if (angleFromHorizDeg <= tolH)
            {
                x = sx + dh * ux; y = sy + dh * uy; z = sz;
                return OrthoHorizontal;
            }
            if (angleFromHorizDeg >= 90.0 - tolV)
            {
                x = sx; y = sy;
                return OrthoVertical;
            }
            return OrthoNone;
        }

        /// <summary>
        /// Snap targets on a vertical plane (origin x0/y0, horizontal base
        /// axis ux/uy): every plan crossing of the plane's line with a
        /// segment, emitted once per level Z.
        /// </summary>
        public static void VerticalPlaneGridPoints(
            double x0, double y0, double ux, double uy,
            IList<double[]> planSegments, IList<double> levels, List<double> outXyz)
        {
            if (planSegments == null || levels == null || outXyz == null) return;

            for (int si = 0; si < planSegments.Count; si++)
            {
                double[] s = planSegments[si];
                if (s == null || s.Length < 4) continue;

                double ix, iy;
                if (!LineSegmentIntersect2D(x0, y0, ux, uy, s[0], s[1], s[2], s[3], 1e-6, out ix, out iy))
                    continue;

                for (int li = 0; li < levels.Count; li++)
                {
                    outXyz.Add(ix);
                    outXyz.Add(iy);
                    outXyz.Add(levels[li]);
                }
            }
        }

        /// <summary>
        /// Snap targets on a horizontal plane at height
        /// <paramref name="z"/>: the plan intersections of the segments with
        /// each other.
        /// </summary>
        public static void HorizontalPlaneGridPoints(
            IList<double[]> planSegments, double z, List<double> outXyz)
        {
            if (planSegments == null || outXyz == null) return;

            for (int i = 0; i < planSegments.Count; i++)
            {
                double[] a = planSegments[i];
                if (a == null || a.Length < 4) continue;

                for (int j = i + 1; j < planSegments.Count; j++)
                {
                    double[] b = planSegments[j];
                    if (b == null || b.Length < 4) continue;

                    double ix, iy;
                    if (!SegmentSegmentIntersect2D(
                            a[0], a[1], a[2], a[3], b[0], b[1], b[2], b[3], 1e-6, out ix, out iy))
                        continue;

                    outXyz.Add(ix);
                    outXyz.Add(iy);
                    outXyz.Add(z);
                }
            }
        }

        // Returns null on success, otherwise a short failure list.
        public static string SelfTest()
        {
            var sb = new StringBuilder();
            double hx, hy, hz;

            Expect(RayPlane(0, -10, 5, 0, 1, 0, 0, 2, 0, 0, 1, 0, out hx, out hy, out hz)
                && Math.Abs(hx) < 1e-9 && Math.Abs(hy - 2) < 1e-9 && Math.Abs(hz - 5) < 1e-9,
                "ray/front plane", sb);

            Expect(RayPlane(1, 1, 13, 1, 0, -1, 0, 0, 3, 0, 0, 1, out hx, out hy, out hz)
                && Math.Abs(hx - 11) < 1e-9 && Math.Abs(hy - 1) < 1e-9 && Math.Abs(hz - 3) < 1e-9,
                "ray/story plane", sb);

            Expect(!RayPlane(0, -10, 5, 1, 0, 0, 0, 2, 0, 0, 1, 0, out hx, out hy, out hz),
                "parallel ray rejected", sb);

            Expect(!RayPlane(0, 10, 5, 0, 1, 0, 0, 2, 0, 0, 1, 0, out hx, out hy, out hz),
                "plane behind rejected", sb);

            // Skew plane x+y=5 through (5,0,0).
            double s = Math.Sqrt(0.5);
            Expect(RayPlane(0, 0, 1, 1, 0, 0, 5, 0, 0, s, s, 0, out hx, out hy, out hz)
                && Math.Abs(SignedDistance(hx, hy, hz, 5, 0, 0, s, s, 0)) < 1e-9
                && Math.Abs(hx - 5) < 1e-9,
                "ray/skew plane", sb);

            // Grid intersection snap math
            double ix, iy;
            Expect(LineSegmentIntersect2D(0, 0, 1, 0, 2, -1, 2, 1, 1e-6, out ix, out iy)
                && Math.Abs(ix - 2) < 1e-9 && Math.Abs(iy) < 1e-9,
                "line x segment", sb);

            Expect(!LineSegmentIntersect2D(0, 0, 1, 0, 2, 1, 2, 3, 1e-6, out ix, out iy),
                "segment misses line", sb);

            Expect(!LineSegmentIntersect2D(0, 0, 1, 0, 0, 1, 5, 1, 1e-6, out ix, out iy),
                "parallel segment", sb);

            // Vertical plane y=0 along +X, levels 0/3/6: the segments at
            // x=0, 5 and 10 cross it, the one at x=15 stops short and the
            // last one is parallel.
            var vertical = new List<double[]>();
            vertical.Add(new double[] { 0, -1, 0, 11 });
            vertical.Add(new double[] { 5, -1, 5, 11 });
            vertical.Add(new double[] { 10, -1, 10, 11 });
            vertical.Add(new double[] { 15, 1, 15, 11 });
            vertical.Add(new double[] { -1, 0, 11, 0 });
            var points = new List<double>();
            VerticalPlaneGridPoints(0, 0, 1, 0, vertical, new double[] { 0, 3, 6 }, points);
            Expect(points.Count == 27,
                "vertical plane grid point count (" + (points.Count / 3).ToString() + ")", sb);
            Expect(points.Count >= 6 && Math.Abs(points[5] - 3) < 1e-9 && Math.Abs(points[0]) < 1e-9,
                "vertical plane grid levels", sb);

            // Horizontal plane: two vertical and two horizontal segments
            // give four crossings.
            var horizontal = new List<double[]>();
            horizontal.Add(new double[] { 0, -1, 0, 6 });
            horizontal.Add(new double[] { 5, -1, 5, 6 });
            horizontal.Add(new double[] { -1, 0, 6, 0 });
            horizontal.Add(new double[] { -1, 5, 6, 5 });
            points.Clear();
            HorizontalPlaneGridPoints(horizontal, 3, points);
            Expect(points.Count == 12,
                "horizontal plane grid point count (" + (points.Count / 3).ToString() + ")", sb);

            double ox, oy, oz;

            // Shift-lock: strongly horizontal / vertical / diagonal.
            ox = 5; oy = 0; oz = 0.05;
            Expect(PlaneOrthoLock(0, 0, 0, ref ox, ref oy, ref oz, 1, 0, 1.0, 1.5, 0) == 1
                && Math.Abs(oz) < 1e-9 && Math.Abs(ox - 5) < 1e-9,
                "ortho horizontal", sb);

            ox = 0.03; oy = 0; oz = 3;
            Expect(PlaneOrthoLock(0, 0, 0, ref ox, ref oy, ref oz, 1, 0, 1.0, 1.5, 0) == 2
                && Math.Abs(ox) < 1e-9 && Math.Abs(oz - 3) < 1e-9,
                "ortho vertical", sb);

            ox = 3; oy = 0; oz = 3;
            Expect(PlaneOrthoLock(0, 0, 0, ref ox, ref oy, ref oz, 1, 0, 1.0, 1.5, 0) == 0
                && Math.Abs(ox - 3) < 1e-9 && Math.Abs(oz - 3) < 1e-9,
                "ortho diagonal untouched", sb);

            // Vertical plane along +Y.
            ox = 2; oy = 4; oz = 3.04;
            Expect(PlaneOrthoLock(2, 0, 3, ref ox, ref oy, ref oz, 0, 1, 1.0, 1.5, 0) == 1
                && Math.Abs(ox - 2) < 1e-9 && Math.Abs(oy - 4) < 1e-9 && Math.Abs(oz - 3) < 1e-9,
                "ortho horizontal (Y plane)", sb);

            return sb.Length == 0 ? null : sb.ToString();
        }

        static void Expect(bool ok, string name, StringBuilder sb)
        {
            if (!ok) sb.AppendLine("FAIL: " + name);
        }
    }
}
