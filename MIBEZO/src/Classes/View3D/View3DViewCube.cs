using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MIBEZO.Classes.View3D
{
    /// <summary>
    /// The view cube of the 3D view: its place in the viewport, its GDI drawing for a given camera
    /// yaw/pitch, hover and click picking (faces, edges, corners, the rebuild button) and the camera
    /// angles of each face. Angles follow the orbit camera: yaw is the heading from eye to target
    /// (0 = eye on the -Y side looking +Y, 90 = eye on the -X side), pitch is measured from straight
    /// up (0 = top view, 90 = level, 180 = bottom view).
    /// </summary>
    public static class View3DViewCube
    {
        /// <summary>
        /// Cube faces by the building face they show: Front -Y, Back +Y, Left +X, Right -X, Top +Z,
        /// Bottom -Z; Iso is the default corner view.
        /// </summary>
        public enum Face
        {
            Front,
            Back,
            Left,
            Right,
            Top,
            Bottom,
            Iso
        }

        private const int CubeSize = 116;
        private const int Margin = 8;
        private const int RebuildSize = 18;
        /// <summary>Part of a face (from its centre, in half-widths) that picks the face itself.</summary>
        private const double FaceCore = 0.6;
        private const double IsoYaw = 45.0;
        /// <summary>True isometric: the view direction makes equal angles with the three axes.</summary>
        private static readonly double IsoPitch = Math.Acos(1.0 / Math.Sqrt(3.0)) * 180.0 / Math.PI;
        /// <summary>Two poses within this many degrees count as the same aligned view.</summary>
        private const double AlignTolerance = 0.5;

        /// <summary>Pose the cube was last drawn with; hover uses it so it picks what is shown.</summary>
        private static double _lastYaw = IsoYaw;
        private static double _lastPitch = IsoPitch;

        /// <summary>Hovered part: null when none, else the summed outward normal of the part.</summary>
        private static int[] _hover;
        private static bool _hoverRebuild;

        // Outward normals of the faces, Z-up model axes, in Face order (Front..Bottom).
        private static readonly int[][] Normals =
        {
            new[] { 0, -1, 0 },
            new[] { 0, 1, 0 },
            new[] { 1, 0, 0 },
            new[] { -1, 0, 0 },
            new[] { 0, 0, 1 },
            new[] { 0, 0, -1 }
        };

        /// <summary>
        /// Camera yaw and pitch that look at the given face head-on (Iso: the front-right-top
        /// corner view).
        /// </summary>
        public static void GetFaceCameraAnglesPublic(Face face, out double yaw, out double pitch)
        {
            switch (face)
            {
                case Face.Front: yaw = 0.0; pitch = 90.0; break;
                case Face.Right: yaw = 90.0; pitch = 90.0; break;
                case Face.Back: yaw = 180.0; pitch = 90.0; break;
                case Face.Left: yaw = 270.0; pitch = 90.0; break;
                case Face.Top: yaw = 0.0; pitch = 0.0; break;
                case Face.Bottom: yaw = 0.0; pitch = 180.0; break;
                default: yaw = IsoYaw; pitch = IsoPitch; break;
            }
        }

        /// <summary>
        /// Sets the 3D view's orbit angles to the face at once (no animation, no fit).
        /// </summary>
        public static void ApplyCameraViewInstant(Face face)
        {
            GetFaceCameraAnglesPublic(face, out double yaw, out double pitch);
            View3DOrbitCamera.ApplyAngles(yaw, pitch, View3DOrbitCamera.CouplingLegacy, true, true);
        }

        /// <summary>
        /// True when yaw/pitch show one of the faces head-on (Top and Bottom at any yaw).
        /// </summary>
        public static bool TryGetAlignedView(double yawDeg, double pitchDeg, out Face face)
        {
            double pitch = View3DOrbitCamera.WrapDeg360(pitchDeg);
            face = Face.Iso;
            if (AngleDelta(pitch, 0.0) <= AlignTolerance) { face = Face.Top; return true; }
            if (AngleDelta(pitch, 180.0) <= AlignTolerance) { face = Face.Bottom; return true; }
            Face[] candidates = { Face.Front, Face.Right, Face.Back, Face.Left, Face.Iso };
            foreach (Face f in candidates)
            {
                GetFaceCameraAnglesPublic(f, out double y, out double p);
                if (AngleDelta(yawDeg, y) <= AlignTolerance && AngleDelta(pitch, p) <= AlignTolerance)
                {
                    face = f;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Square the cube occupies: the top-right corner of the viewport, smaller in small
        /// viewports.
        /// </summary>
        public static Rectangle GetBounds(int vw, int vh)
        {
            int size = Math.Min(CubeSize, Math.Max(24, Math.Min(vw, vh) / 3));
            return new Rectangle(vw - size - Margin, Margin, size, size);
        }

        /// <summary>
        /// The "rebuild model" button in the bottom-left corner of the cube square.
        /// </summary>
        public static Rectangle GetRebuildRect(Rectangle cubeBounds)
        {
            int s = Math.Min(RebuildSize, Math.Max(8, cubeBounds.Width / 5));
            return new Rectangle(cubeBounds.X + 2, cubeBounds.Bottom - s - 2, s, s);
        }

        /// <summary>
        /// Rebuilds the 3D model meshes in one go, for a view left empty by a failed rebuild.
        /// </summary>
        public static void RequestEmergencyModelRebuild()
        {
            RenderForm.EmergencyFullModelRebuild();
        }

        /// <summary>
        /// Resolves a click in viewport pixels on the cube drawn with the given yaw/pitch: a face
        /// gives that face's angles, an edge or a corner the view along the summed normals (a
        /// corner reports Iso, an edge no face). False when the click misses the cube.
        /// </summary>
        public static bool TryResolveClick(int x, int y, int vw, int vh, double camYaw, double camPitch,
            out double yaw, out double pitch, out Face? face)
        {
            yaw = camYaw;
            pitch = camPitch;
            face = null;
            Rectangle bounds = GetBounds(vw, vh);
            if (!bounds.Contains(x, y)) return false;
            int[] part = PickPart(bounds, camYaw, camPitch, x, y);
            if (part == null) return false;
            AnglesForPart(part, camYaw, out yaw, out pitch);
            face = FaceOfPart(part);
            return true;
        }

        /// <summary>
        /// Updates the hovered part for the cursor; true when it changed (the overlay needs a
        /// repaint).
        /// </summary>
        public static bool UpdateHover(int x, int y, int vw, int vh)
        {
            Rectangle bounds = GetBounds(vw, vh);
            int[] part = null;
            bool rebuild = false;
            if (bounds.Contains(x, y))
            {
                if (GetRebuildRect(bounds).Contains(x, y)) rebuild = true;
                else part = PickPart(bounds, _lastYaw, _lastPitch, x, y);
            }
            bool changed = rebuild != _hoverRebuild || !SamePart(part, _hover);
            _hover = part;
            _hoverRebuild = rebuild;
            return changed;
        }

        /// <summary>
        /// Drops the hover; true when something was hovered.
        /// </summary>
        public static bool ClearHover()
        {
            bool had = _hover != null || _hoverRebuild;
            _hover = null;
            _hoverRebuild = false;
            return had;
        }

        /// <summary>
        /// Draws the cube in viewport coordinates for the camera pose, with face labels, the hovered
        /// part highlighted and the rebuild button.
        /// </summary>
        public static void Draw(Graphics g, int vw, int vh, double yawDeg, double pitchDeg)
        {
            _lastYaw = yawDeg;
            _lastPitch = pitchDeg;
            Rectangle bounds = GetBounds(vw, vh);
            Basis(yawDeg, pitchDeg, out double[] right, out double[] up, out double[] toEye);
            float cx = bounds.X + bounds.Width / 2f;
            float cy = bounds.Y + bounds.Height / 2f;
            float scale = bounds.Width * 0.27f;

            // Shadow disc under the cube.
            using (SolidBrush shadow = new SolidBrush(Color.FromArgb(40, 0, 0, 0)))
            {
                float r = scale * 1.75f;
                g.FillEllipse(shadow, cx - r, cy - r * 0.35f + scale * 1.45f, 2 * r, r * 0.7f);
            }

            List<int> visible = new List<int>();
            for (int f = 0; f < 6; f++)
            {
                if (Dot(Normals[f], toEye) > 0.01) visible.Add(f);
            }
            // Far faces first; with back faces culled the order only matters for the outlines.
            visible.Sort((a, b) => Dot(Normals[a], toEye).CompareTo(Dot(Normals[b], toEye)));

            using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(6f, bounds.Width / 11f), FontStyle.Bold, GraphicsUnit.Pixel))
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            using (Pen edge = new Pen(Color.FromArgb(220, 70, 80, 95), 1.2f))
            using (SolidBrush text = new SolidBrush(Color.FromArgb(255, 45, 50, 60)))
            using (SolidBrush hot = new SolidBrush(Color.FromArgb(200, 90, 170, 255)))
            {
                foreach (int f in visible)
                {
                    PointF[] poly = FacePolygon(f, 1.0, right, up, cx, cy, scale);
                    double shade = 0.55 + 0.45 * Dot(Normals[f], toEye);
                    int c = (int)Math.Max(0, Math.Min(255, 150 + 100 * shade));
                    using (SolidBrush fill = new SolidBrush(Color.FromArgb(230, c, c, Math.Min(255, c + 8))))
                    {
                        g.FillPolygon(fill, poly);
                    }
                    // Highlight the hovered part where it touches this face.
                    if (_hover != null && Dot(Normals[f], _hover) > 0)
                    {
                        PointF[] hp = HoverPolygon(f, _hover, right, up, cx, cy, scale);
                        if (hp != null) g.FillPolygon(hot, hp);
                    }
                    g.DrawPolygon(edge, poly);

                    // The label sits at the face centre, shown only while the face is turned
                    // enough toward the eye to read.
                    if (Dot(Normals[f], toEye) > 0.35)
                    {
                        PointF centre = Project(Normals[f][0], Normals[f][1], Normals[f][2], right, up, cx, cy, scale);
                        g.DrawString(FaceLabel((Face)f), font, text, centre, sf);
                    }
                }
            }

            DrawRebuildButton(g, GetRebuildRect(bounds));
        }

        private static void DrawRebuildButton(Graphics g, Rectangle r)
        {
            Color back = _hoverRebuild ? Color.FromArgb(220, 90, 170, 255) : Color.FromArgb(170, 235, 238, 242);
            using (SolidBrush b = new SolidBrush(back))
            using (Pen border = new Pen(Color.FromArgb(200, 70, 80, 95), 1f))
            using (Pen arrow = new Pen(Color.FromArgb(255, 45, 50, 60), 1.6f))
            {
                g.FillRectangle(b, r);
                g.DrawRectangle(border, r);
                // A circular arrow: an open arc with a small head at its end.
                float inset = r.Width * 0.25f;
                RectangleF arc = new RectangleF(r.X + inset, r.Y + inset, r.Width - 2 * inset, r.Height - 2 * inset);
                if (arc.Width < 2 || arc.Height < 2) return;
                g.DrawArc(arrow, arc, -60f, 300f);
                double a = -60.0 * Math.PI / 180.0;
                float ex = (float)(arc.X + arc.Width / 2 + Math.Cos(a) * arc.Width / 2);
                float ey = (float)(arc.Y + arc.Height / 2 + Math.Sin(a) * arc.Height / 2);
                float h = Math.Max(2f, r.Width * 0.18f);
                g.DrawLine(arrow, ex, ey, ex - h, ey);
                g.DrawLine(arrow, ex, ey, ex, ey + h);
            }
        }

        private static string FaceLabel(Face f)
        {
            switch (f)
            {
                case Face.Front: return UiLang.T("FRONT", "أمام", "СПЕРЕДИ");
                case Face.Back: return UiLang.T("BACK", "خلف", "СЗАДИ");
                case Face.Left: return UiLang.T("LEFT", "يسار", "СЛЕВА");
                case Face.Right: return UiLang.T("RIGHT", "يمين", "СПРАВА");
                case Face.Top: return UiLang.T("TOP", "أعلى", "СВЕРХУ");
                case Face.Bottom: return UiLang.T("BOTTOM", "أسفل", "СНИЗУ");
                default: return "";
            }
        }

        /// <summary>
        /// Screen axes for the pose: right and up in model axes, and the unit vector toward the eye.
        /// At pitch 0 (top view) up is the horizontal heading, so the plan keeps its orientation.
        /// </summary>
        private static void Basis(double yawDeg, double pitchDeg, out double[] right, out double[] up, out double[] toEye)
        {
            double yr = yawDeg * Math.PI / 180.0;
            double pr = pitchDeg * Math.PI / 180.0;
            toEye = new[] { -Math.Sin(yr) * Math.Sin(pr), -Math.Cos(yr) * Math.Sin(pr), Math.Cos(pr) };
            right = new[] { Math.Cos(yr), -Math.Sin(yr), 0.0 };
            up = new[]
            {
                toEye[1] * right[2] - toEye[2] * right[1],
                toEye[2] * right[0] - toEye[0] * right[2],
                toEye[0] * right[1] - toEye[1] * right[0]
            };
        }

        private static PointF Project(double x, double y, double z, double[] right, double[] up, float cx, float cy, float scale)
        {
            double sx = x * right[0] + y * right[1] + z * right[2];
            double sy = x * up[0] + y * up[1] + z * up[2];
            return new PointF(cx + (float)(sx * scale), cy - (float)(sy * scale));
        }

        /// <summary>
        /// Two unit vectors spanning face f, so a point of the face is n + s·u + t·v with s, t in
        /// [-1, 1].
        /// </summary>
        private static void FaceAxes(int f, out int[] u, out int[] v)
        {
            int[] n = Normals[f];
            if (n[0] != 0) { u = new[] { 0, 1, 0 }; v = new[] { 0, 0, 1 }; }
            else if (n[1] != 0) { u = new[] { 1, 0, 0 }; v = new[] { 0, 0, 1 }; }
            else { u = new[] { 1, 0, 0 }; v = new[] { 0, 1, 0 }; }
        }

        private static PointF FacePoint(int f, double s, double t, double[] right, double[] up, float cx, float cy, float scale)
        {
            int[] n = Normals[f];
            FaceAxes(f, out int[] u, out int[] v);
            return Project(n[0] + s * u[0] + t * v[0], n[1] + s * u[1] + t * v[1], n[2] + s * u[2] + t * v[2],
                right, up, cx, cy, scale);
        }

        private static PointF[] FacePolygon(int f, double half, double[] right, double[] up, float cx, float cy, float scale)
        {
            return new[]
            {
                FacePoint(f, -half, -half, right, up, cx, cy, scale),
                FacePoint(f, half, -half, right, up, cx, cy, scale),
                FacePoint(f, half, half, right, up, cx, cy, scale),
                FacePoint(f, -half, half, right, up, cx, cy, scale)
            };
        }

        /// <summary>
        /// The cell of face f that belongs to the hovered part (centre, edge strip or corner
        /// square).
        /// </summary>
        private static PointF[] HoverPolygon(int f, int[] part, double[] right, double[] up, float cx, float cy, float scale)
        {
            FaceAxes(f, out int[] u, out int[] v);
            int su = Dot(u, part), sv = Dot(v, part);
            double s0 = su > 0 ? FaceCore : su < 0 ? -1.0 : -FaceCore;
            double s1 = su > 0 ? 1.0 : su < 0 ? -FaceCore : FaceCore;
            double t0 = sv > 0 ? FaceCore : sv < 0 ? -1.0 : -FaceCore;
            double t1 = sv > 0 ? 1.0 : sv < 0 ? -FaceCore : FaceCore;
            return new[]
            {
                FacePoint(f, s0, t0, right, up, cx, cy, scale),
                FacePoint(f, s1, t0, right, up, cx, cy, scale),
                FacePoint(f, s1, t1, right, up, cx, cy, scale),
                FacePoint(f, s0, t1, right, up, cx, cy, scale)
            };
        }

        /// <summary>
        /// Part of the cube under (x, y): the summed outward normals of the face, edge or corner
        /// hit, or null when no visible face is hit. The nearest visible face wins.
        /// </summary>
        private static int[] PickPart(Rectangle bounds, double yawDeg, double pitchDeg, int x, int y)
        {
            Basis(yawDeg, pitchDeg, out double[] right, out double[] up, out double[] toEye);
            float cx = bounds.X + bounds.Width / 2f;
            float cy = bounds.Y + bounds.Height / 2f;
            float scale = bounds.Width * 0.27f;
            double px = (x - cx) / scale;
            double py = -(y - cy) / scale;

            int bestFace = -1;
            double bestDepth = double.NegativeInfinity;
            double bestS = 0, bestT = 0;
            for (int f = 0; f < 6; f++)
            {
                double facing = Dot(Normals[f], toEye);
                if (facing <= 0.01) continue;
                int[] n = Normals[f];
                FaceAxes(f, out int[] u, out int[] v);
                // Solve n + s·u + t·v = (px, py) on screen for s and t.
                double nx = Dot(n, right), ny = Dot(n, up);
                double ux = Dot(u, right), uy = Dot(u, up);
                double vx = Dot(v, right), vy = Dot(v, up);
                double det = ux * vy - uy * vx;
                if (Math.Abs(det) < 1e-9) continue;
                double rx = px - nx, ry = py - ny;
                double s = (rx * vy - ry * vx) / det;
                double t = (ux * ry - uy * rx) / det;
                if (Math.Abs(s) > 1.0 || Math.Abs(t) > 1.0) continue;
                // Depth of the hit point along the eye direction; larger is nearer.
                double depth = facing + s * Dot(u, toEye) + t * Dot(v, toEye);
                if (depth > bestDepth)
                {
                    bestDepth = depth;
                    bestFace = f;
                    bestS = s;
                    bestT = t;
                }
            }
            if (bestFace < 0) return null;

            int[] nn = Normals[bestFace];
            FaceAxes(bestFace, out int[] uu, out int[] vv);
            int ks = bestS > FaceCore ? 1 : bestS < -FaceCore ? -1 : 0;
            int kt = bestT > FaceCore ? 1 : bestT < -FaceCore ? -1 : 0;
            return new[]
            {
                nn[0] + ks * uu[0] + kt * vv[0],
                nn[1] + ks * uu[1] + kt * vv[1],
                nn[2] + ks * uu[2] + kt * vv[2]
            };
        }

        /// <summary>
        /// Camera angles looking along the part's summed normal. Straight down or up keeps the
        /// current yaw snapped to the nearest quarter turn, so the plan does not spin.
        /// </summary>
        private static void AnglesForPart(int[] part, double camYaw, out double yaw, out double pitch)
        {
            Face? f = FaceOfPart(part);
            if (f.HasValue && f.Value != Face.Iso && f.Value != Face.Top && f.Value != Face.Bottom)
            {
                GetFaceCameraAnglesPublic(f.Value, out yaw, out pitch);
                return;
            }
            double len = Math.Sqrt(part[0] * part[0] + part[1] * part[1] + part[2] * part[2]);
            pitch = Math.Acos(part[2] / len) * 180.0 / Math.PI;
            if (part[0] == 0 && part[1] == 0)
            {
                yaw = Math.Round(View3DOrbitCamera.WrapDeg360(camYaw) / 90.0) * 90.0;
                yaw = View3DOrbitCamera.WrapDeg360(yaw);
            }
            else
            {
                // The eye sits along the normal: yaw = atan2(-ex, -ey), as the orbit camera reads it.
                yaw = View3DOrbitCamera.WrapDeg360(Math.Atan2(-part[0], -part[1]) * 180.0 / Math.PI);
            }
        }

        /// <summary>
        /// A single face reports itself, a corner reports Iso, an edge no face.
        /// </summary>
        private static Face? FaceOfPart(int[] part)
        {
            int nonZero = (part[0] != 0 ? 1 : 0) + (part[1] != 0 ? 1 : 0) + (part[2] != 0 ? 1 : 0);
            if (nonZero == 3) return Face.Iso;
            if (nonZero != 1) return null;
            for (int f = 0; f < 6; f++)
            {
                if (Normals[f][0] == part[0] && Normals[f][1] == part[1] && Normals[f][2] == part[2])
                    return (Face)f;
            }
            return null;
        }

        private static bool SamePart(int[] a, int[] b)
        {
            if (a == null || b == null) return a == b;
            return a[0] == b[0] && a[1] == b[1] && a[2] == b[2];
        }

        private static double Dot(int[] a, double[] b)
        {
            return a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
        }

        private static int Dot(int[] a, int[] b)
        {
            return a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
        }

        private static double AngleDelta(double a, double b)
        {
            double d = Math.Abs(View3DOrbitCamera.WrapDeg360(a) - View3DOrbitCamera.WrapDeg360(b));
            if (d > 180.0) d = 360.0 - d;
            return d;
        }
    }
}
