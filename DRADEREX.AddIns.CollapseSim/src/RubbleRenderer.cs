using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace DRADEREX.AddIns.CollapseSim
{
    /// <summary>
    /// Software renderer for the rubble scene. Every chunk is drawn as a flat-shaded box into a
    /// colour buffer with a depth buffer, over a ground plane at the simulation base; the result
    /// is copied into a bitmap, and the damage marker and influence sphere are drawn on top with
    /// GDI+. It needs no window, so the self-check can render off screen and count the pixels.
    /// </summary>
    public sealed class RubbleRenderer : IDisposable
    {
        /// <summary>Vertical field of view, 45°.</summary>
        private const double Fov = Math.PI / 4.0;
        private const double Near = 0.05;

        public readonly OrbitCamera Camera = new OrbitCamera();

        /// <summary>
        /// Pixels of the last frame covered by a chunk (ground and background not counted).
        /// </summary>
        public int ChunkPixels { get; private set; }

        /// <summary>Roles and rest poses of the stay check, drawn when Render is asked to.</summary>
        public DamageView Damage;
        public bool HasMarker;
        public Vec3 Marker;
        public bool SphereOn;
        public double SphereRadius;

        private int _w, _h;
        private int[] _color;
        private float[] _invDepth;
        private bool[] _chunk;
        private Bitmap _bitmap;
        private Vec3 _eye, _right, _up, _forward;
        private double _focal;

        // Box faces as corner indices of CollapseEngine.WriteCorners (x slowest, z fastest), with
        // their outward normals in the box frame.
        private static readonly int[][] Faces =
        {
            new[] { 0, 1, 3, 2 }, new[] { 4, 6, 7, 5 },
            new[] { 0, 4, 5, 1 }, new[] { 2, 3, 7, 6 },
            new[] { 0, 2, 6, 4 }, new[] { 1, 5, 7, 3 }
        };
        private static readonly Vec3[] Normals =
        {
            new Vec3(-1, 0, 0), new Vec3(1, 0, 0),
            new Vec3(0, -1, 0), new Vec3(0, 1, 0),
            new Vec3(0, 0, -1), new Vec3(0, 0, 1)
        };
        private static readonly Vec3 Light = new Vec3(0.35, -0.45, 0.82).Normalized();

        /// <summary>
        /// Draws the simulation at playback time t (0–1) into a w × h bitmap and returns it; the
        /// bitmap belongs to the renderer and is reused by the next call. With damaged set and a
        /// Damage view present, only the falling pieces move and the roles tint the pieces;
        /// otherwise the full collapse is drawn.
        /// </summary>
        public Bitmap Render(Simulation sim, double t, int w, int h, bool damaged)
        {
            ChunkPixels = 0;
            if (w <= 0 || h <= 0) return null;
            Resize(w, h);
            Camera.Basis(out _eye, out _right, out _up, out _forward);
            _focal = h * 0.5 / Math.Tan(Fov * 0.5);
            DamageView damage = damaged ? Damage : null;

            // Background: a dark vertical gradient, nearest to the form colour at the bottom.
            for (int y = 0; y < h; y++)
            {
                double k = (double)y / Math.Max(1, h - 1);
                int c = Argb(18 + (int)(14 * k), 20 + (int)(14 * k), 24 + (int)(16 * k));
                int row = y * w;
                for (int x = 0; x < w; x++) { _color[row + x] = c; _invDepth[row + x] = 0f; _chunk[row + x] = false; }
            }

            if (sim != null)
            {
                DrawGround(sim);
                if (sim.Chunks != null)
                {
                    var corners = new Vec3[8];
                    for (int i = 0; i < sim.Chunks.Length; i++)
                    {
                        Chunk c = sim.Chunks[i];
                        if (c == null) continue;
                        Vec3 pos; Quat rot;
                        sim.Pose(i, t, damage, out pos, out rot);
                        if (!pos.Finite()) continue;
                        int color = c.Color;
                        if (damage != null && damage.Role != null && i < damage.Role.Length)
                            color = Tint(color, damage.Role[i]);
                        DrawBox(pos, rot, c.Half, color, corners);
                    }
                }
            }

            int count = 0;
            for (int p = 0; p < _chunk.Length; p++) if (_chunk[p]) count++;
            ChunkPixels = count;

            var data = _bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                // 32-bit rows are packed without padding, but the stride is honoured anyway.
                for (int y = 0; y < h; y++)
                    Marshal.Copy(_color, y * w, data.Scan0 + y * data.Stride, w);
            }
            finally { _bitmap.UnlockBits(data); }

            if (HasMarker) DrawOverlay(w, h);
            return _bitmap;
        }

        /// <summary>
        /// Casts the ray through pixel (x, y) of a w × h view onto the standing pieces and gives
        /// the nearest hit. False when the ray meets no piece.
        /// </summary>
        public bool Pick(Simulation sim, int x, int y, int w, int h, out Vec3 hit)
        {
            hit = Vec3.Zero;
            if (sim == null || sim.Chunks == null || w <= 0 || h <= 0) return false;
            Vec3 eye, right, up, forward;
            Camera.Basis(out eye, out right, out up, out forward);
            double f = h * 0.5 / Math.Tan(Fov * 0.5);
            Vec3 dir = (forward + right * ((x + 0.5 - w * 0.5) / f) - up * ((y + 0.5 - h * 0.5) / f)).Normalized();
            double best = double.MaxValue;
            for (int i = 0; i < sim.Chunks.Length; i++)
            {
                Chunk c = sim.Chunks[i];
                if (c == null) continue;
                // The ray is taken into the box frame, where the box is axis aligned.
                Quat inv = new Quat(c.StartRot.W, -c.StartRot.X, -c.StartRot.Y, -c.StartRot.Z);
                Vec3 o = inv.Rotate(eye - c.StartPos);
                Vec3 d = inv.Rotate(dir);
                double tin = 0, tout = double.MaxValue;
                if (!Slab(o.X, d.X, c.Half.X, ref tin, ref tout)) continue;
                if (!Slab(o.Y, d.Y, c.Half.Y, ref tin, ref tout)) continue;
                if (!Slab(o.Z, d.Z, c.Half.Z, ref tin, ref tout)) continue;
                if (tin < best) best = tin;
            }
            if (best == double.MaxValue) return false;
            hit = eye + dir * best;
            return true;
        }

        public void Dispose()
        {
            if (_bitmap != null) { _bitmap.Dispose(); _bitmap = null; }
        }

        private static bool Slab(double o, double d, double half, ref double tin, ref double tout)
        {
            if (Math.Abs(d) < 1e-12) return Math.Abs(o) <= half;
            double t0 = (-half - o) / d, t1 = (half - o) / d;
            if (t0 > t1) { double s = t0; t0 = t1; t1 = s; }
            if (t0 > tin) tin = t0;
            if (t1 < tout) tout = t1;
            return tin <= tout;
        }

        private void Resize(int w, int h)
        {
            if (_bitmap != null && _w == w && _h == h) return;
            Dispose();
            _w = w; _h = h;
            _color = new int[w * h];
            _invDepth = new float[w * h];
            _chunk = new bool[w * h];
            _bitmap = new Bitmap(w, h, PixelFormat.Format32bppArgb);
        }

        /// <summary>
        /// Ground square at BaseZ around the view target, three view radii each way (at least
        /// 10 m), seen only from above.
        /// </summary>
        private void DrawGround(Simulation sim)
        {
            if (_eye.Z <= sim.BaseZ) return;
            double r = Math.Max(10.0, sim.ViewRadius * 3.0);
            double cx = sim.ViewTarget.X, cy = sim.ViewTarget.Y, z = sim.BaseZ - 0.002;
            var quad = new[]
            {
                new Vec3(cx - r, cy - r, z), new Vec3(cx + r, cy - r, z),
                new Vec3(cx + r, cy + r, z), new Vec3(cx - r, cy + r, z)
            };
            DrawFace(quad, Argb(44, 46, 50), false);
        }

        private void DrawBox(Vec3 pos, Quat rot, Vec3 half, int color, Vec3[] corners)
        {
            CollapseEngine.WriteCorners(pos, rot, half, corners);
            int r = (color >> 16) & 0xFF, g = (color >> 8) & 0xFF, b = color & 0xFF;
            var face = new Vec3[4];
            for (int f = 0; f < 6; f++)
            {
                Vec3 n = rot.Rotate(Normals[f]);
                int[] idx = Faces[f];
                Vec3 mid = (corners[idx[0]] + corners[idx[2]]) * 0.5;
                // Faces turned away from the eye are hidden by the front faces of the same box.
                if (Vec3.Dot(n, mid - _eye) >= 0) continue;
                double shade = 0.42 + 0.58 * Math.Max(0.0, Vec3.Dot(n, Light));
                for (int k = 0; k < 4; k++) face[k] = corners[idx[k]];
                DrawFace(face, Argb((int)(r * shade), (int)(g * shade), (int)(b * shade)), true);
            }
        }

        /// <summary>
        /// Clips a convex polygon against the near plane in camera space, projects it and fills
        /// it as a triangle fan with a depth test.
        /// </summary>
        private void DrawFace(Vec3[] world, int color, bool chunk)
        {
            var cam = new Vec3[world.Length];
            for (int i = 0; i < world.Length; i++)
            {
                Vec3 d = world[i] - _eye;
                cam[i] = new Vec3(Vec3.Dot(d, _right), Vec3.Dot(d, _up), Vec3.Dot(d, _forward));
            }
            var clipped = new System.Collections.Generic.List<Vec3>(cam.Length + 2);
            for (int i = 0; i < cam.Length; i++)
            {
                Vec3 a = cam[i], b = cam[(i + 1) % cam.Length];
                bool aIn = a.Z >= Near, bIn = b.Z >= Near;
                if (aIn) clipped.Add(a);
                if (aIn != bIn)
                {
                    double s = (Near - a.Z) / (b.Z - a.Z);
                    clipped.Add(a + (b - a) * s);
                }
            }
            if (clipped.Count < 3) return;
            var sx = new double[clipped.Count];
            var sy = new double[clipped.Count];
            var iz = new double[clipped.Count];
            for (int i = 0; i < clipped.Count; i++)
            {
                Vec3 p = clipped[i];
                iz[i] = 1.0 / p.Z;
                sx[i] = _w * 0.5 + _focal * p.X * iz[i];
                sy[i] = _h * 0.5 - _focal * p.Y * iz[i];
            }
            for (int i = 1; i + 1 < clipped.Count; i++)
                Triangle(sx[0], sy[0], iz[0], sx[i], sy[i], iz[i], sx[i + 1], sy[i + 1], iz[i + 1], color, chunk);
        }

        /// <summary>
        /// Fills the pixels whose centres lie inside the triangle. The inverse depth is linear in
        /// screen space, so it is interpolated and the larger value (the nearer surface) wins.
        /// </summary>
        private void Triangle(double x0, double y0, double z0, double x1, double y1, double z1,
                              double x2, double y2, double z2, int color, bool chunk)
        {
            double area = (x1 - x0) * (y2 - y0) - (y1 - y0) * (x2 - x0);
            if (Math.Abs(area) < 1e-9) return;
            double inv = 1.0 / area;
            int minX = Math.Max(0, (int)Math.Floor(Math.Min(x0, Math.Min(x1, x2))));
            int maxX = Math.Min(_w - 1, (int)Math.Ceiling(Math.Max(x0, Math.Max(x1, x2))));
            int minY = Math.Max(0, (int)Math.Floor(Math.Min(y0, Math.Min(y1, y2))));
            int maxY = Math.Min(_h - 1, (int)Math.Ceiling(Math.Max(y0, Math.Max(y1, y2))));
            for (int y = minY; y <= maxY; y++)
            {
                double py = y + 0.5;
                for (int x = minX; x <= maxX; x++)
                {
                    double px = x + 0.5;
                    double w0 = ((x1 - px) * (y2 - py) - (y1 - py) * (x2 - px)) * inv;
                    double w1 = ((x2 - px) * (y0 - py) - (y2 - py) * (x0 - px)) * inv;
                    double w2 = 1.0 - w0 - w1;
                    if (w0 < 0 || w1 < 0 || w2 < 0) continue;
                    float z = (float)(w0 * z0 + w1 * z1 + w2 * z2);
                    int p = y * _w + x;
                    if (z <= _invDepth[p]) continue;
                    _invDepth[p] = z;
                    _color[p] = color;
                    _chunk[p] = chunk;
                }
            }
        }

        /// <summary>
        /// Marker cross at the damage point and, when switched on, three great circles of the
        /// influence sphere around it. Drawn over the scene, without depth.
        /// </summary>
        private void DrawOverlay(int w, int h)
        {
            using (Graphics g = Graphics.FromImage(_bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                if (SphereOn && SphereRadius > 0)
                {
                    using (var pen = new Pen(Color.FromArgb(170, 255, 170, 60), 1.4f))
                    {
                        for (int ring = 0; ring < 3; ring++)
                        {
                            PointF prev = PointF.Empty;
                            bool havePrev = false;
                            for (int s = 0; s <= 48; s++)
                            {
                                double a = s * Math.PI * 2.0 / 48.0;
                                double ca = Math.Cos(a) * SphereRadius, sa = Math.Sin(a) * SphereRadius;
                                Vec3 off = ring == 0 ? new Vec3(ca, sa, 0) : (ring == 1 ? new Vec3(ca, 0, sa) : new Vec3(0, ca, sa));
                                PointF pt;
                                bool ok = Project(Marker + off, out pt);
                                if (ok && havePrev) g.DrawLine(pen, prev, pt);
                                prev = pt; havePrev = ok;
                            }
                        }
                    }
                }
                PointF m;
                if (Project(Marker, out m))
                {
                    using (var pen = new Pen(Color.FromArgb(255, 255, 220, 80), 2f))
                    {
                        g.DrawEllipse(pen, m.X - 6, m.Y - 6, 12, 12);
                        g.DrawLine(pen, m.X - 10, m.Y, m.X + 10, m.Y);
                        g.DrawLine(pen, m.X, m.Y - 10, m.X, m.Y + 10);
                    }
                }
            }
        }

        private bool Project(Vec3 world, out PointF screen)
        {
            Vec3 d = world - _eye;
            double z = Vec3.Dot(d, _forward);
            screen = PointF.Empty;
            if (z < Near) return false;
            screen = new PointF((float)(_w * 0.5 + _focal * Vec3.Dot(d, _right) / z),
                                (float)(_h * 0.5 - _focal * Vec3.Dot(d, _up) / z));
            return true;
        }

        /// <summary>
        /// Role 0 (falls) turns red, role 1 (removed, building stands) blue, role 2 (stays) is
        /// dimmed a little.
        /// </summary>
        private static int Tint(int argb, byte role)
        {
            int r = (argb >> 16) & 0xFF, g = (argb >> 8) & 0xFF, b = argb & 0xFF;
            if (role == 0) return Argb((r + 2 * 210) / 3, (g + 2 * 72) / 3, (b + 2 * 52) / 3);
            if (role == 1) return Argb((r + 2 * 70) / 3, (g + 2 * 130) / 3, (b + 2 * 205) / 3);
            return Argb(r * 80 / 100, g * 80 / 100, b * 80 / 100);
        }

        private static int Argb(int r, int g, int b)
        {
            r = r < 0 ? 0 : (r > 255 ? 255 : r);
            g = g < 0 ? 0 : (g > 255 ? 255 : g);
            b = b < 0 ? 0 : (b > 255 ? 255 : b);
            return unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
        }
    }
}
