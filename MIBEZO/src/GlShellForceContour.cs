/*
 * Draws a colour contour of shell-element results over the quadrilateral shell mesh with OpenGL,
 * and can also draw value labels with GDI+. Values per element corner or joint come from
 * ShellForceRecovery and are turned into display numbers by ShellForceKernel. The values are then
 * mapped to a 14-band palette, either through a 1D nearest-filtered texture or as per-vertex
 * colours. Draw goes through a cache: GetData rebuilds an FData snapshot whenever its DKey no
 * longer matches. EnsureFillLists and EnsureLineLists then compile display lists in chunks of 32
 * elements, and DrawCached culls each chunk by its bounding box against the frustum. When the
 * cached path fails, DrawImmediateLegacy redraws everything each frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Tao.OpenGl;
using MIBEZO.Analysis;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// All state is held in static fields, so every caller shares one cache, one palette texture
    /// and one set of display-list ids, and calls must come from the thread that owns the GL
    /// context.
    /// </summary>
    internal static class GlShellForceContour
    {
        public const double DisplayScale = 0.001;
        /// <summary>
        /// Sub-quads per element side on the cached path: 8 gives a 9 by 9 grid of 81 vertices and
        /// 64 sub-quads per element.
        /// </summary>
        public const int ContourSubDiv = 8;

        /// <summary>
        /// Scratch buffers shared by CornerDisplay and JointDisplay. Each call overwrites them, so
        /// the calls are not reentrant.
        /// </summary>
        private static readonly double[] _base8 = new double[8];
        private static readonly double[] _strain8 = new double[8];

        // Contour colour bands, lowest value first.
        public static readonly Color[] Palette =
        {
            Color.FromArgb(192,   0, 192), Color.FromArgb(255,   0, 255), Color.FromArgb(255,   0,   0),
            Color.FromArgb(255,  96,   0), Color.FromArgb(255, 160,   0), Color.FromArgb(255, 208,   0),
            Color.FromArgb(255, 255,   0), Color.FromArgb(128, 255,   0), Color.FromArgb(  0, 255,   0),
            Color.FromArgb(  0, 255, 128), Color.FromArgb(  0, 255, 255), Color.FromArgb(  0, 128, 255),
            Color.FromArgb(  0,   0, 255), Color.FromArgb(  0,   0, 160)
        };

        /// <summary>
        /// Needs both the analysis diagram to be active and the diagram selector to equal 20.
        /// </summary>
        public static bool IsActive { get { return GlAnalysisDiagram.IsActive && Myglobals.DrawDiagram == 20; } }

        /// <summary>Display value at an element corner under current ShellForce settings.</summary>
        internal static double CornerDisplay(int el, int corner)
        {
            // If the corner base values cannot be copied, the corner reads as 0.0. That value is
            // still used by the range scans and for colouring, rather than being skipped.
            if (!ShellForceRecovery.TryCopyCornerBase(el, corner, Myglobals.ShellForceAverage, _base8)) return 0.0;
            // The return value of TryElementSection is ignored. Its three outputs are passed to
            // ToDisplay in the order c, a, b.
            double a, b, c; ShellForceRecovery.TryElementSection(el, out a, out b, out c);
            double[] strain = null;
            // Strain values are fetched only for output kind 2. For any other kind, or when the
            // copy fails, ToDisplay receives null.
            if (Myglobals.ShellForceOutputKind == 2 && ShellForceRecovery.TryCopyCornerStrain(el, corner, Myglobals.ShellForceAverage, _strain8)) strain = _strain8;
            return ShellForceKernel.ToDisplay(_base8, Myglobals.ShellForceOutputKind, Myglobals.ShellForceComponent, c, a, b, FaceSign(el), strain);
        }

        // ------------------------------------------------------- face sign

        internal static int FaceSign(int elem)
        {
            if (Myglobals.ShellForceOutputKind == 0) return 1;   // no face
            if (Myglobals.ShellForceFace == 0) return 1;         // Top
            if (Myglobals.ShellForceFace == 1) return -1;        // Bottom
            // For face settings other than 0 and 1, the sign follows which side of the element
            // faces the eye. For example, a normal (0,0,1) with the eye direction (0,1,0) in
            // display axes gives d = 1, so the sign is +1.
            double nx, ny, nz;
            // An element with no usable normal falls back to the Top sign.
            if (!ElementNormal(elem, out nx, out ny, out nz)) return 1;
            double vx, vy, vz;
            ViewTowardCamera(out vx, out vy, out vz);
            // normal mapped to display axes (x, z, -y), dotted with the eye direction
            double d = nx * vx + nz * vy - ny * vz;
            return (d >= 0.0) ? 1 : -1;
        }

        /// <summary>
        /// The normal is the third local axis that ShellForceKernel.LocalAxes builds from corners
        /// 1, 2 and 4. Corner 3 is not used.
        /// </summary>
        private static bool ElementNormal(int elem, out double nx, out double ny, out double nz)
        {
            nx = ny = nz = 0.0;
            // Element and joint numbers are 1-based. Elements with fewer than 4 points return
            // false with a zero normal.
            if (elem <= 0 || elem > ShellMesh.Number || ShellMesh.PointNumbers[elem] < 4) return false;
            int j1 = ShellMesh.JointNo[elem, 1], j2 = ShellMesh.JointNo[elem, 2], j4 = ShellMesh.JointNo[elem, 4];
            if (j1 <= 0 || j2 <= 0 || j4 <= 0) return false;
            double[] l1 = new double[3], l2 = new double[3], l3 = new double[3];
            if (!ShellForceKernel.LocalAxes(JointMesh.XReal[j1], JointMesh.YReal[j1], JointMesh.ZReal[j1],
                JointMesh.XReal[j2], JointMesh.YReal[j2], JointMesh.ZReal[j2],
                JointMesh.XReal[j4], JointMesh.YReal[j4], JointMesh.ZReal[j4], l1, l2, l3)) return false;
            nx = l3[0]; ny = l3[1]; nz = l3[2];
            return true;
        }

        /// <summary>
        /// Normalises the eye position vector itself, so the direction is measured from the display
        /// origin, not from a look-at point.
        /// </summary>
        private static void ViewTowardCamera(out double vx, out double vy, out double vz)
        {
            vx = Camara.eyex; vy = Camara.eyey; vz = Camara.eyez;
            double m = Math.Sqrt(vx * vx + vy * vy + vz * vz);
            // An eye at or near the origin has no direction, so straight up the display z axis is
            // used instead.
            if (m < 1e-8) { vx = 0.0; vy = 0.0; vz = 1.0; }
            else { vx /= m; vy /= m; vz /= m; }
        }

        // ------------------------------------------------- user-fixed real range

        /// <summary>
        /// The colour range for the rendering: Min/Max fixed by the user when either is
        /// non-zero, otherwise the range found on the displayed element corners.
        /// </summary>
        public static bool TryGetDisplayRange(out double min, out double max)
        {
            // A range is fixed as soon as either limit is non-zero. For example, Min 5 and Max 0
            // gives the range [0, 5], because the two are reordered with Math.Min and Math.Max.
            min = 0.0; max = 0.0;
            bool fixedRange = (Myglobals.ShellForceMax != 0.0 || Myglobals.ShellForceMin != 0.0);
            if (fixedRange)
            {
                min = Math.Min(Myglobals.ShellForceMin, Myglobals.ShellForceMax);
                max = Math.Max(Myglobals.ShellForceMin, Myglobals.ShellForceMax);
                // Equal fixed limits are widened by 1e-12 so that Normalize never divides by zero.
                if (max - min < 1e-12) max = min + 1e-12;
                return true;
            }
            if (!TryScanDisplayCached(out double lo, out double hi)) return false;
            min = lo; max = hi;
            // A flat automatic range is padded by 5% of its magnitude on each side. All values
            // equal to 200 give [190, 210], and all zeros get the 1e-9 floor instead.
            if (max - min < 1e-12)
            {
                double pad = Math.Max(Math.Abs(max) * 0.05, 1e-9);
                min -= pad; max += pad;
            }
            return true;
        }

        // ----------------------------------------------------- spectrum mapping

        public static int BandCount { get { return Palette.Length; } }

        /// <summary>
        /// Maps v linearly onto [0,1] and clamps it. For example, v 7 over [0, 14] gives 0.5. An
        /// empty or inverted range, or a NaN result, gives the middle of the scale.
        /// </summary>
        public static double Normalize(double v, double min, double max)
        {
            double t = (max > min) ? (v - min) / (max - min) : 0.5;
            if (double.IsNaN(t)) t = 0.5;
            if (t < 0.0) t = 0.0;
            if (t > 1.0) t = 1.0;
            return t;
        }

        public static int BandIndex(double t)
        {
            // Each of the 14 bands covers 1/14 of the scale. t 0.5 gives band 7, and t 1.0 would
            // give 14, which the clamp below reduces to 13.
            int i = (int)Math.Floor(t * BandCount);
            if (i < 0) i = 0;
            if (i >= BandCount) i = BandCount - 1;
            return i;
        }

        public static Color ColorFor(double v, double min, double max)
        {
            return Palette[BandIndex(Normalize(v, min, max))];
        }

        // -------------------------------------------------------------- geometry

        private static void MeshJointWorld(int joint, out double x, out double y, out double z)
        {
            // Returns model coordinates, not display coordinates. VertexReal does the axis swap.
            x = JointMesh.XReal[joint];
            y = JointMesh.YReal[joint];
            z = JointMesh.ZReal[joint];
            // Deformed shape offset.
            if (Myglobals.ShellForceOnDeformed && Globals.ShellForceDisp != null &&
                Globals.ShellForceDisp.GetLength(0) >= 3 && Globals.ShellForceDisp.GetLength(1) >= joint)
            {
                double s = Myglobals.DeformationScale;
                x += Globals.ShellForceDisp[0, joint - 1] * s;
                y += Globals.ShellForceDisp[1, joint - 1] * s;
                z += Globals.ShellForceDisp[2, joint - 1] * s;
            }
        }

        /// <summary>
        /// Exposes the same deformed-or-undeformed position used by the fill and outlines, so other
        /// code can place items on the drawn surface.
        /// </summary>
        internal static void GetMeshJointWorld(int joint, out double x, out double y, out double z) => MeshJointWorld(joint, out x, out y, out z);

        private static bool ElementShown(int el)
        {
            // An element counts as shown only if it belongs to a section, that section is
            // currently shown, and the section type is 1, 2 or 4.
            int sec = ShellMesh.InShell[el];
            if (sec <= 0) return false;
            if (!AmsDraw.IsShellEffectivelyShown(sec)) return false;
            int type = StructuralModelAnalysisBridge.GetShellType(sec);
            if (type != 1 && type != 2 && type != 4) return false;
            return true;
        }

        /// <summary>Bilinear geometry point for s,t in [0,1] over corners 1,2,3,4.</summary>
        private static void Bilerp3(double x0, double y0, double z0, double x1, double y1, double z1,
            double x2, double y2, double z2, double x3, double y3, double z3,
            double s, double t, out double x, out double y, out double z)
        {
            // Corners are taken in the order (s,t) = (0,0), (1,0), (1,1), (0,1), so the quad is
            // walked in its own corner order. The weights always sum to 1. At s = t = 0.5 each
            // corner weighs 0.25.
            double w0 = (1.0 - s) * (1.0 - t);
            double w1 = s * (1.0 - t);
            double w2 = s * t;
            double w3 = (1.0 - s) * t;
            x = w0 * x0 + w1 * x1 + w2 * x2 + w3 * x3;
            y = w0 * y0 + w1 * y1 + w2 * y2 + w3 * y3;
            z = w0 * z0 + w1 * z1 + w2 * z2 + w3 * z3;
        }

        /// <summary>
        /// Uses the same weights as Bilerp3, so a value and its position stay on the same point of
        /// the quad.
        /// </summary>
        private static double Bilerp(double v0, double v1, double v2, double v3, double s, double t)
        {
            return (1.0 - s) * (1.0 - t) * v0 + s * (1.0 - t) * v1 + s * t * v2 + (1.0 - s) * t * v3;
        }

        // -------------------------------------------- per-vertex value

        /// <summary>Nodal display value at a joint, using the section and face of an incident element.</summary>
        internal static double JointDisplay(int joint)
        {
            // The value comes from the joint's own base data. The first element that contains the
            // joint is used only to supply section data and the face sign, so a joint on elements
            // with different sections or normals takes the lowest-numbered one.
            int el = ElementUsingJoint(joint);
            if (el <= 0) return 0.0;
            if (!ShellForceRecovery.TryCopyJointBase(joint, _base8)) return 0.0;
            double a, b, c; ShellForceRecovery.TryElementSection(el, out a, out b, out c);
            double[] strain = null;
            if (Myglobals.ShellForceOutputKind == 2 && ShellForceRecovery.TryCopyJointStrain(joint, _strain8)) strain = _strain8;
            return ShellForceKernel.ToDisplay(_base8, Myglobals.ShellForceOutputKind, Myglobals.ShellForceComponent, c, a, b, FaceSign(el), strain);
        }

        /// <summary>
        /// Gives other code the same element choice that JointDisplay uses.
        /// </summary>
        internal static int ElementAtJoint(int joint) => ElementUsingJoint(joint);

        /// <summary>
        /// The cached table holds 0 for a joint that belongs to no quad, and 0 is not accepted
        /// here. Such joints, and any lookup made while no current cache exists, fall through to a
        /// linear scan over all elements. That scan also returns the lowest-numbered quad, matching
        /// the order in which BuildData fills Jfe.
        /// </summary>
        private static int ElementUsingJoint(int joint)
        {
            int cached;
            if (TryCachedElementUsingJoint(joint, out cached) && cached > 0) return cached;
            for (int e = 1; e <= ShellMesh.Number; e++)
            {
                if (ShellMesh.PointNumbers[e] < 4) continue;
                for (int c = 1; c <= 4; c++)
                    if (ShellMesh.JointNo[e, c] == joint) return e;
            }
            return 0;
        }

        // -------------------------------------------------------- range scan / legend

        /// <summary>
        /// Scan displayed element-corner values for finite min/max. Elements that are not shown
        /// or have no results are skipped.
        /// </summary>
        private static bool TryScanDisplay(out double min, out double max)
        {
            // This is the uncached form of the scan. It is used only when TryScanDisplayCached
            // gets no FData. Corner values are recomputed here rather than read from a cache.
            min = double.MaxValue; max = double.MinValue;
            if (!ShellForceRecovery.HasResults) return false;
            bool any = false;
            for (int el = 1; el <= ShellMesh.Number; el++)
            {
                if (ShellMesh.PointNumbers[el] < 4) continue;
                if (!ElementShown(el)) continue;
                if (Globals.ShellForceHasElem == null || el >= Globals.ShellForceHasElem.Length || !Globals.ShellForceHasElem[el]) continue;
                int nd = Math.Min(4, ShellMesh.PointNumbers[el]);
                for (int c = 1; c <= nd; c++)
                {
                    double v = CornerDisplay(el, c);
                    if (double.IsNaN(v) || double.IsInfinity(v)) continue;
                    if (v < min) min = v;
                    if (v > max) max = v;
                    any = true;
                }
            }
            return any;
        }

        // --------------------------------------------------------------- draw

        /// <summary>Immediate-mode fallback, used when the cached draw fails.</summary>
        private static void DrawImmediateLegacy()
        {
            // Recomputes every corner value and vertex on every call. This is the cost that the
            // display-list path avoids.
            if (ShellMesh.Number <= 0) return;

            bool haveData = ShellForceRecovery.HasResults;
            double min = 0, max = 0;
            bool haveRange = haveData && TryGetDisplayRange(out min, out max);

            // Transparency is clamped to [0,1] and inverted into alpha. For example, 0.25 gives
            // round(191.25), which is 191. Blending is turned on only below 255.
            byte alpha = (byte)Math.Round(255.0 * (1.0 - Math.Max(0.0, Math.Min(1.0, Myglobals.ShellForceTransparency))));
            bool wantAlpha = alpha < 255;

            // Bilinear corner gradient: subdivide each quad.
            const int N = 8;

            // The attribute push is undone in the finally block, so an exception part-way through
            // still restores the caller's GL state.
            Gl.glPushAttrib(Gl.GL_TEXTURE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_POLYGON_BIT | Gl.GL_LINE_BIT);
            try
            {
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_CULL_FACE);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glShadeModel(Gl.GL_SMOOTH);
                if (wantAlpha)
                {
                    Gl.glEnable(Gl.GL_BLEND);
                    Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                }

                // Fill first, then element outlines.
                if (Myglobals.ShellForceShowFill)
                {
                    // Pushing the filled polygons slightly back in depth lets the outlines drawn
                    // afterwards at the same positions win the depth test.
                    Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
                    Gl.glPolygonOffset(1.0f, 1.0f);
                    // With the texture, nearest filtering gives hard band edges inside each
                    // sub-quad. Without it, EmitCorner sets a band colour per vertex and smooth
                    // shading blends between neighbouring bands.
                    int tex = EnsurePaletteTexture();
                    bool texOk = tex != 0;
                    if (texOk)
                    {
                        Gl.glEnable(Gl.GL_TEXTURE_1D);
                        Gl.glBindTexture(Gl.GL_TEXTURE_1D, tex);
                        // In GL_MODULATE mode a white base colour leaves the texel colour
                        // unchanged and supplies only the alpha.
                        Gl.glColor4ub(255, 255, 255, alpha);
                    }
                    else
                    {
                        Gl.glDisable(Gl.GL_TEXTURE_1D);
                    }

                    for (int el = 1; el <= ShellMesh.Number; el++)
                    {
                        if (ShellMesh.PointNumbers[el] < 4) continue;
                        if (!ElementShown(el)) continue;
                        // An element is coloured only when a valid range exists and its flag in
                        // ShellForceHasElem is set. Any other shown quad is filled grey.
                        bool hasData = haveData && haveRange
                            && Globals.ShellForceHasElem != null && el < Globals.ShellForceHasElem.Length && Globals.ShellForceHasElem[el];

                        int j1 = ShellMesh.JointNo[el, 1];
                        int j2 = ShellMesh.JointNo[el, 2];
                        int j3 = ShellMesh.JointNo[el, 3];
                        int j4 = ShellMesh.JointNo[el, 4];
                        // Quads that have any missing joint get neither a fill nor a grey patch.
                        if (j1 <= 0 || j2 <= 0 || j3 <= 0 || j4 <= 0) continue;

                        MeshJointWorld(j1, out double x1, out double y1, out double z1);
                        MeshJointWorld(j2, out double x2, out double y2, out double z2);
                        MeshJointWorld(j3, out double x3, out double y3, out double z3);
                        MeshJointWorld(j4, out double x4, out double y4, out double z4);

                        if (!hasData)
                        {
                            // The texture is switched off so that the grey is not modulated by a
                            // palette texel, and switched back on after this quad for the elements
                            // that follow.
                            if (texOk) Gl.glDisable(Gl.GL_TEXTURE_1D);
                            Gl.glColor4ub(170, 170, 170, alpha);
                            Gl.glBegin(Gl.GL_QUADS);
                            VertexReal(x1, y1, z1);
                            VertexReal(x2, y2, z2);
                            VertexReal(x3, y3, z3);
                            VertexReal(x4, y4, z4);
                            Gl.glEnd();
                            if (texOk)
                            {
                                Gl.glEnable(Gl.GL_TEXTURE_1D);
                                Gl.glBindTexture(Gl.GL_TEXTURE_1D, tex);
                                Gl.glColor4ub(255, 255, 255, alpha);
                            }
                            continue;
                        }

                        // Only four corner values are computed per element. Every interior
                        // sub-vertex takes its value by bilinear interpolation of these four.
                        double v1 = CornerDisplay(el, 1);
                        double v2 = CornerDisplay(el, 2);
                        double v3 = CornerDisplay(el, 3);
                        double v4 = CornerDisplay(el, 4);

                        Gl.glBegin(Gl.GL_QUADS);
                        if (N <= 1)
                        {
                            // No subdivision: draw the corner quad directly.
                            EmitCorner(texOk, min, max, alpha, x1, y1, z1, v1);
                            EmitCorner(texOk, min, max, alpha, x2, y2, z2, v2);
                            EmitCorner(texOk, min, max, alpha, x3, y3, z3, v3);
                            EmitCorner(texOk, min, max, alpha, x4, y4, z4, v4);
                        }
                        else
                        {
                        // Each sub-quad emits (s0,t0), (s1,t0), (s1,t1), (s0,t1), the same order
                        // as the element corners. With N = 8 that is 64 quads and 256 vertices per
                        // element.
                        for (int a = 0; a < N; a++)
                        {
                            double s0 = (double)a / N;
                            double s1 = (double)(a + 1) / N;
                            for (int b = 0; b < N; b++)
                            {
                                double t0 = (double)b / N;
                                double t1 = (double)(b + 1) / N;
                                EmitCornerBilerp(texOk, min, max, alpha, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4, v1, v2, v3, v4, s0, t0);
                                EmitCornerBilerp(texOk, min, max, alpha, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4, v1, v2, v3, v4, s1, t0);
                                EmitCornerBilerp(texOk, min, max, alpha, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4, v1, v2, v3, v4, s1, t1);
                                EmitCornerBilerp(texOk, min, max, alpha, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4, v1, v2, v3, v4, s0, t1);
                            }
                        }
                        }
                        Gl.glEnd();
                    }
                    // Texturing and polygon offset are switched off before the outline pass, so
                    // that lines are neither textured nor offset.
                    Gl.glDisable(Gl.GL_TEXTURE_1D);
                    Gl.glDisable(Gl.GL_POLYGON_OFFSET_FILL);
                }

                // Outlines are drawn when they are asked for, and also whenever the fill is off,
                // so that shown elements never disappear.
                if (Myglobals.ShellForceShowLines || !Myglobals.ShellForceShowFill)
                {
                    Gl.glLineWidth(1.0f);
                    Gl.glColor4ub(40, 40, 40, 255);
                    for (int el = 1; el <= ShellMesh.Number; el++)
                    {
                        // Outlines accept any element with 3 or more points, so triangles get an
                        // outline even though the fill skips them.
                        int nd = ShellMesh.PointNumbers[el];
                        if (nd < 3) continue;
                        if (!ElementShown(el)) continue;
                        Gl.glBegin(Gl.GL_LINE_LOOP);
                        for (int c = 1; c <= nd; c++)
                        {
                            int j = ShellMesh.JointNo[el, c];
                            if (j <= 0) continue;
                            MeshJointWorld(j, out double jx, out double jy, out double jz);
                            VertexReal(jx, jy, jz);
                        }
                        Gl.glEnd();
                    }
                }
            }
            finally
            {
                Gl.glPopAttrib();
            }
        }

        /// <summary>
        /// Used by both the texture path and the colour path so that the two pick the same band.
        /// With 14 texels and nearest filtering, coordinate t selects texel floor(t·14), the same
        /// as BandIndex.
        /// </summary>
        private static void EmitCorner(bool useTex, double min, double max, byte alpha, double x, double y, double z, double v)
        {
            double t = Normalize(v, min, max);
            // Without the clamp, t = 1.0 would land on the far edge of the texture instead of
            // inside texel 13.
            if (t >= 1.0) t = 0.999999; // last texel covers [last,1]
            if (useTex)
            {
                Gl.glTexCoord1f((float)t);
                Gl.glColor4ub(255, 255, 255, alpha);
            }
            else
            {
                Color c = Palette[BandIndex(t)];
                Gl.glColor4ub(c.R, c.G, c.B, alpha);
            }
            VertexReal(x, y, z);
        }

        /// <summary>
        /// Interpolates position and value at the same (s,t), so each sub-vertex carries its own
        /// value.
        /// </summary>
        private static void EmitCornerBilerp(bool useTex, double min, double max, byte alpha,
            double x0, double y0, double z0, double x1, double y1, double z1, double x2, double y2, double z2, double x3, double y3, double z3,
            double v0, double v1, double v2, double v3,
            double s, double t)
        {
            Bilerp3(x0, y0, z0, x1, y1, z1, x2, y2, z2, x3, y3, z3, s, t, out double x, out double y, out double z);
            EmitCorner(useTex, min, max, alpha, x, y, z, Bilerp(v0, v1, v2, v3, s, t));
        }

        /// <summary>
        /// Maps model axes to GL axes as (x, z, -y), so model z points up on screen. For example,
        /// model (1, 2, 3) is sent as (1, 3, -2). The cached path and the bounding boxes repeat
        /// this mapping inline.
        /// </summary>
        private static void VertexReal(double x, double y, double z)
        {
            Gl.glVertex3f((float)x, (float)z, (float)-y);
        }

        /// <summary>
        /// The texture id is created once and reused. Any failure is remembered in
        /// _paletteTexFailed and returns 0 until InvalidateGpu clears it.
        /// </summary>
        private static int EnsurePaletteTexture()
        {
            if (_paletteTexId != 0) return _paletteTexId;
            if (_paletteTexFailed) return 0;
            try
            {
                int[] ids = new int[1];
                Gl.glGenTextures(1, ids);
                if (ids[0] == 0) { _paletteTexFailed = true; return 0; }

                int n = Palette.Length;
                byte[] pix = new byte[n * 4];
                for (int i = 0; i < n; i++)
                {
                    pix[i * 4 + 0] = Palette[i].R;
                    pix[i * 4 + 1] = Palette[i].G;
                    pix[i * 4 + 2] = Palette[i].B;
                    // The texel alpha is opaque. The visible alpha comes from glColor4ub through
                    // GL_MODULATE.
                    pix[i * 4 + 3] = 255;
                }
                Gl.glBindTexture(Gl.GL_TEXTURE_1D, ids[0]);
                Gl.glTexParameteri(Gl.GL_TEXTURE_1D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_NEAREST);
                Gl.glTexParameteri(Gl.GL_TEXTURE_1D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_NEAREST);
                Gl.glTexParameteri(Gl.GL_TEXTURE_1D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP_TO_EDGE);
                Gl.glTexEnvi(Gl.GL_TEXTURE_ENV, Gl.GL_TEXTURE_ENV_MODE, Gl.GL_MODULATE);
                Gl.glPixelStorei(Gl.GL_UNPACK_ALIGNMENT, 1);
                // The texture width equals the palette length, 14. Changing the palette size
                // therefore also changes how band edges fall, which stays consistent with
                // BandIndex.
                Gl.glTexImage1D(Gl.GL_TEXTURE_1D, 0, Gl.GL_RGBA, n, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, pix);
                if (Gl.glGetError() != Gl.GL_NO_ERROR)
                {
                    // On a GL error the generated id is released so that it does not leak.
                    Gl.glDeleteTextures(1, ids);
                    _paletteTexFailed = true;
                    return 0;
                }
                _paletteTexId = ids[0];
                return _paletteTexId;
            }
            catch
            {
                _paletteTexFailed = true;
                return 0;
            }
        }

        /// <summary>
        /// A value of 0 means no texture has been created yet.
        /// </summary>
        private static int _paletteTexId;
        private static bool _paletteTexFailed;

        // ------------------------------------------------------- cache state

        private const int ChunkElems = 32;

        /// <summary>
        /// The current cached snapshot and the key it was built for. GetData compares a freshly
        /// made key against _dKey on each call.
        /// </summary>
        private static FData _d;
        private static DKey _dKey;
        /// <summary>
        /// Increases on each BuildData. The resulting Id lets the display lists and label
        /// candidates tell whether they were built from the current snapshot.
        /// </summary>
        private static int _idSeq;
        /// <summary>
        /// Bumped by InvalidateCache and stored in DKey.Ext, so any later key differs and forces a
        /// rebuild.
        /// </summary>
        private static int _extRev;

        /// <summary>
        /// Fill display-list state, recorded at the last full rebuild. This covers the first list
        /// id, the chunk count, the texture id, the range, the alpha and the snapshot Id. _fbb
        /// holds six floats per chunk, GL-space min then max, and _fCnt holds index plus
        /// grey-vertex counts.
        /// </summary>
        private static int _fFirst;
        private static int _fN;
        private static int _fTex;
        private static double _fMin;
        private static double _fMax;
        private static bool _fHaveRange;
        private static byte _fAlpha;
        private static float[] _fbb;
        private static int[] _fCnt;
        private static int _fDataId = -1;

        /// <summary>
        /// Outline display-list state. _lCnt counts how many elements each chunk outlines, and a
        /// chunk with a count of 0 is skipped when drawing.
        /// </summary>
        private static int _lFirst;
        private static int _lN;
        private static float[] _lbb;
        private static int[] _lCnt;
        private static int _lDataId = -1;

        /// <summary>
        /// Scratch arrays for one chunk at a time, reused for every chunk and sized by EnsureTemp.
        /// </summary>
        private static float[] _tPos;
        private static float[] _tTc;
        private static float[] _tGrey;
        private static int[] _tIdx;

        /// <summary>
        /// Hold the modelview matrix, the projection matrix and their product for the frustum test.
        /// _vis is a reusable list of visible fill chunk indices.
        /// </summary>
        private static readonly double[] _mv = new double[16];
        private static readonly double[] _pr = new double[16];
        private static readonly double[] _clip = new double[16];
        private static int[] _vis = new int[0];

        /// <summary>
        /// Everything that a cached snapshot depends on. E, J, H and D are compared with object ==,
        /// which is reference equality, so assigning a new array is noticed but editing an existing
        /// array in place is not.
        /// </summary>
        private struct DKey
        {
            public object E;
            public object J;
            public object H;
            public object D;
            public int NE;
            public int NJ;
            public int Comp;
            public int Kind;
            public int Face;
            public int Vis;
            public int MeshKey;
            public int Ext;
            public long Coord;
            public bool Avg;
            public bool Def;
            public double Scale;

            /// <summary>
            /// All fields must match for the snapshot to be reused. A change in any field,
            /// including only the visibility stamp or the coordinate sample, makes GetData rebuild.
            /// </summary>
            public bool Same(ref DKey o)
            {
                return E == o.E && J == o.J && H == o.H && D == o.D && NE == o.NE && NJ == o.NJ
                    && Comp == o.Comp && Kind == o.Kind && Face == o.Face && Vis == o.Vis
                    && MeshKey == o.MeshKey && Ext == o.Ext && Avg == o.Avg && Def == o.Def
                    && Scale == o.Scale && Coord == o.Coord;
            }
        }

        /// <summary>
        /// Per-element arrays are indexed 1..N, and index 0 is unused. Pos holds 12 doubles per
        /// element, four corners of model x, y, z. Cv holds four corner values at el*4 + corner -
        /// 1. Nrm, NrmOk and Sign exist only when CamDep is true. Jfe maps each joint to the first
        /// quad that uses it. Dirty holds one flag per 32-element chunk.
        /// </summary>
        private sealed class FData
        {
            public int Id;
            public int N;
            public bool CamDep;
            public bool[] Has;
            public bool[] Draw;
            public bool[] NrmOk;
            public double[] Pos;
            public double[] Cv;
            public double[] Nrm;
            public sbyte[] Sign;
            public int[] Jfe;
            public bool ScanOk;
            public double Lo;
            public double Hi;
            public bool[] Dirty;
            public bool AnyDirty;
        }

        /// <summary>Forgets the GL texture and display-list ids (e.g. after the GL context was recreated).</summary>
        public static void InvalidateGpu()
        {
            // Only the stored ids are cleared. No GL object is deleted, so the next Draw creates a
            // fresh texture and fresh lists.
            _paletteTexId = 0;
            _paletteTexFailed = false;
            DropLists();
        }

        /// <summary>
        /// Dropping _d alone would already force a rebuild. Bumping _extRev also changes the key,
        /// so the snapshot rebuilds even if it is restored.
        /// </summary>
        internal static void InvalidateCache()
        {
            _d = null;
            _extRev++;
        }

        /// <summary>Stamp of everything that decides which elements are shown — model flags,
        /// visibility stamp, shell visibility and types. A change rebuilds the cached data.</summary>
        private static int VisStamp()
        {
            // Combines the values with a multiply-by-31 hash in unchecked integer arithmetic. Each
            // section adds visible·7 + type, so for example visible 1 with type 2 adds 9.
            int stamp = GlVisibility.Stamp;
            stamp = stamp * 31 + Myglobals.NotInVeiwWall;
            stamp = stamp * 31 + Myglobals.NotInVeiwFloor;
            stamp = stamp * 31 + Myglobals.NotInVeiwFooting;
            int nsec = StructuralModelAnalysisBridge.GetShellCount();
            stamp = stamp * 31 + nsec;
            for (int i = 1; i <= nsec; i++)
                stamp = stamp * 31 + StructuralModelAnalysisBridge.GetShellVisible(i) * 7
                                   + StructuralModelAnalysisBridge.GetShellType(i);
            return stamp;
        }

        /// <summary>Hash over element topology and a strided joint-coordinate sample (about 48
        /// samples each), so in-place geometry edits are noticed cheaply.</summary>
        private static long CoordSample(int nj)
        {
            // Multiplies by the 64-bit FNV prime and XORs in the values. With nj = 1000 the stride
            // is 20, so joints 1, 21, 41 and so on are hashed, and a change to a joint between
            // samples leaves the hash unchanged.
            long h = nj;
            int sn = Math.Max(1, nj / 48);
            int ne = ShellMesh.Number;
            int se = Math.Max(1, ne / 48);
            for (int e = 1; e <= ne; e += se)
                for (int c = 1; c <= 4; c++)
                    h = h * 1099511628211L ^ ShellMesh.JointNo[e, c];
            for (int i = 1; i <= nj; i += sn)
            {
                h = h * 1099511628211L ^ BitConverter.DoubleToInt64Bits(JointMesh.XReal[i]);
                h = h * 1099511628211L ^ BitConverter.DoubleToInt64Bits(JointMesh.YReal[i]);
                h = h * 1099511628211L ^ BitConverter.DoubleToInt64Bits(JointMesh.ZReal[i]);
            }
            return h;
        }

        /// <summary>
        /// Built on every GetData call, including the cheap lookup done per joint. That cost
        /// includes a loop over all sections and about 48 coordinate samples.
        /// </summary>
        private static DKey MakeKey()
        {
            DKey k;
            k.E = Globals.ShellForceElem; k.J = Globals.ShellForceJoint;
            k.H = Globals.ShellForceHasElem; k.D = Globals.ShellForceDisp;
            k.NE = ShellMesh.Number; k.NJ = JointMesh.Number;
            k.Comp = Myglobals.ShellForceComponent; k.Kind = Myglobals.ShellForceOutputKind;
            k.Face = Myglobals.ShellForceFace; k.Avg = Myglobals.ShellForceAverage;
            k.Def = Myglobals.ShellForceOnDeformed;
            // When the deformed shape is off, the scale is stored as 0, so changing the
            // deformation scale alone does not rebuild the snapshot.
            k.Scale = k.Def ? Myglobals.DeformationScale : 0.0;
            k.MeshKey = Globals.ShellForceMeshKey;
            k.Vis = VisStamp(); k.Ext = _extRev;
            k.Coord = CoordSample(k.NJ);
            return k;
        }

        /// <summary>True when displayed element values depend on the camera: a face setting other
        /// than Top/Bottom picks the face toward the eye, so a camera move recalculates them.</summary>
        private static bool IsCameraDependent()
        {
            // Mirrors the early returns in FaceSign. Output kind 0 and faces 0 and 1 give a sign
            // that does not depend on the camera.
            return Myglobals.ShellForceOutputKind != 0
                && Myglobals.ShellForceFace != 0        // Top
                && Myglobals.ShellForceFace != 1;       // Bottom
        }

        private static void ViewDir(out double vx, out double vy, out double vz)
            => ViewTowardCamera(out vx, out vy, out vz);

        /// <summary>
        /// Must use the same dot product as FaceSign. CornerDisplay recomputes the sign live, and
        /// Sign is used only to notice when that live value has changed.
        /// </summary>
        private static int SignFromNormal(double nx, double ny, double nz, bool ok,
                                          double vx, double vy, double vz)
        {
            if (!ok) return 1;
            double d = nx * vx + nz * vy - ny * vz;
            return (d >= 0.0) ? 1 : -1;
        }

        /// <summary>
        /// Fills the snapshot in one pass over elements. It records joint ownership for every quad,
        /// and corner values for every quad that has results, even a hidden one. Positions and the
        /// Draw flag are set only for shown quads whose four joints are all valid. Rescan then
        /// limits the range to elements that are both drawn and have results.
        /// </summary>
        private static FData BuildData()
        {
            int n = ShellMesh.Number;
            var d = new FData();
            d.Id = (_idSeq = _idSeq + 1);
            d.N = n;
            bool haveData = ShellForceRecovery.HasResults;
            d.CamDep = haveData && IsCameraDependent();
            d.Has = new bool[n + 1];
            d.Draw = new bool[n + 1];
            d.Pos = new double[(n + 1) * 12];
            int nj = Math.Max(0, JointMesh.Number);
            d.Cv = new double[(n + 1) * 4];
            d.Jfe = new int[nj + 1];
            // One flag per chunk plus one spare. For example, 65 elements give 3 chunks and 4
            // flags.
            d.Dirty = new bool[(n + ChunkElems - 1) / ChunkElems + 1];

            if (d.CamDep)
            {
                d.Sign = new sbyte[n + 1];
                d.Nrm = new double[(n + 1) * 3];
                d.NrmOk = new bool[n + 1];
            }

            // The default direction is only a placeholder. It is replaced by the live view
            // direction whenever signs are stored.
            double vx = 0, vy = 0, vz = 1; // used only when CamDep
            if (d.CamDep) ViewDir(out vx, out vy, out vz);

            for (int el = 1; el <= n; el++)
            {
                if (ShellMesh.PointNumbers[el] < 4) continue;
                for (int c = 1; c <= 4; c++)
                {
                    int j = ShellMesh.JointNo[el, c];
                    // Only the first, lowest-numbered element is kept for each joint, matching the
                    // scan in ElementUsingJoint.
                    if (j > 0 && j < d.Jfe.Length && d.Jfe[j] == 0) d.Jfe[j] = el;
                }
                bool hasEl = haveData && Globals.ShellForceHasElem != null
                    && el < Globals.ShellForceHasElem.Length && Globals.ShellForceHasElem[el];
                if (d.CamDep)
                {
                    bool okN = ElementNormal(el, out double nx, out double ny, out double nz);
                    d.NrmOk[el] = okN;
                    d.Nrm[el * 3] = nx; d.Nrm[el * 3 + 1] = ny; d.Nrm[el * 3 + 2] = nz;
                    d.Sign[el] = (sbyte)SignFromNormal(nx, ny, nz, okN, vx, vy, vz);
                }
                if (hasEl)
                {
                    d.Has[el] = true;
                    for (int c = 1; c <= 4; c++) d.Cv[el * 4 + c - 1] = CornerDisplay(el, c);
                }
                if (!ElementShown(el)) continue;
                int j1 = ShellMesh.JointNo[el, 1], j2 = ShellMesh.JointNo[el, 2];
                int j3 = ShellMesh.JointNo[el, 3], j4 = ShellMesh.JointNo[el, 4];
                if (j1 <= 0 || j2 <= 0 || j3 <= 0 || j4 <= 0) continue;
                int o = el * 12;
                // Positions are stored after any deformation offset, so changing the deformation
                // setting changes the key and rebuilds.
                MeshJointWorld(j1, out d.Pos[o], out d.Pos[o + 1], out d.Pos[o + 2]);
                MeshJointWorld(j2, out d.Pos[o + 3], out d.Pos[o + 4], out d.Pos[o + 5]);
                MeshJointWorld(j3, out d.Pos[o + 6], out d.Pos[o + 7], out d.Pos[o + 8]);
                MeshJointWorld(j4, out d.Pos[o + 9], out d.Pos[o + 10], out d.Pos[o + 11]);
                d.Draw[el] = true;
            }
            Rescan(d);
            return d;
        }

        /// <summary>
        /// When no finite value exists, ScanOk is false and Lo and Hi are 0. The range functions
        /// then report no range, and the fill turns grey.
        /// </summary>
        private static void Rescan(FData d)
        {
            double lo = double.MaxValue, hi = double.MinValue;
            bool any = false;
            for (int el = 1; el <= d.N; el++)
            {
                if (!d.Has[el] || !d.Draw[el]) continue; // scan mirrors TryScanDisplay
                for (int c = 0; c < 4; c++)
                {
                    double v = d.Cv[el * 4 + c];
                    if (double.IsNaN(v) || double.IsInfinity(v)) continue;
                    if (v < lo) lo = v;
                    if (v > hi) hi = v;
                    any = true;
                }
            }
            d.ScanOk = any;
            d.Lo = any ? lo : 0.0;
            d.Hi = any ? hi : 0.0;
        }

        /// <summary>Camera moved: recompute signs for CamDep data; rescan + mark dirty on flips.</summary>
        private static void SyncSigns(FData d)
        {
            // Only elements whose sign has flipped are recomputed. The chunk flag uses (el - 1) /
            // 32, so element 33 marks chunk 1. A flip can move the range, and a new min or max
            // later makes EnsureFillLists rebuild every chunk instead of patching.
            ViewDir(out double vx, out double vy, out double vz);
            bool flipped = false;
            for (int el = 1; el <= d.N; el++)
            {
                int sn = SignFromNormal(d.Nrm[el * 3], d.Nrm[el * 3 + 1], d.Nrm[el * 3 + 2],
                                        d.NrmOk[el], vx, vy, vz);
                if (sn == d.Sign[el]) continue;
                d.Sign[el] = (sbyte)sn;
                if (d.Has[el])
                    for (int c = 1; c <= 4; c++) d.Cv[el * 4 + c - 1] = CornerDisplay(el, c);
                d.Dirty[(el - 1) / ChunkElems] = true;
                d.AnyDirty = true;
                flipped = true;
            }
            if (flipped) Rescan(d);
        }

        /// <summary>
        /// allowBuild false returns null rather than rebuilding a stale snapshot, and sync false
        /// skips the sign update. The navigation preview and the per-joint lookup use both to stay
        /// cheap.
        /// </summary>
        private static FData GetData(bool allowBuild, bool sync)
        {
            if (ShellMesh.Number <= 0) return null;
            DKey k = MakeKey();
            FData d = _d;
            if (d == null || !_dKey.Same(ref k))
            {
                if (!allowBuild) return null;
                d = BuildData();
                _d = d;
                _dKey = k;
            }
            else if (sync && d.CamDep) SyncSigns(d);
            return d;
        }

        /// <summary>Cached-data equivalent of TryScanDisplay.</summary>
        private static bool TryScanDisplayCached(out double min, out double max)
        {
            // Uses GetData with building and syncing enabled, so a range request can itself
            // trigger a full rebuild.
            min = double.MaxValue; max = double.MinValue;
            if (!ShellForceRecovery.HasResults) return false;
            FData d = GetData(true, true);
            if (d == null) return TryScanDisplay(out min, out max);
            min = d.Lo; max = d.Hi;
            return d.ScanOk;
        }

        /// <summary>Cached-data equivalent of TryGetDisplayRange.</summary>
        private static bool RangeFromData(FData d, out double min, out double max)
        {
            // Has the same rules as TryGetDisplayRange but reads Lo and Hi from the given
            // snapshot. It never calls GetData, so it cannot build or sync during navigation.
            min = 0.0; max = 0.0;
            bool fixedRange = (Myglobals.ShellForceMax != 0.0 || Myglobals.ShellForceMin != 0.0);
            if (fixedRange)
            {
                min = Math.Min(Myglobals.ShellForceMin, Myglobals.ShellForceMax);
                max = Math.Max(Myglobals.ShellForceMin, Myglobals.ShellForceMax);
                if (max - min < 1e-12) max = min + 1e-12;
                return true;
            }
            if (!d.ScanOk) return false;
            min = d.Lo; max = d.Hi;
            if (max - min < 1e-12)
            {
                double pad = Math.Max(Math.Abs(max) * 0.05, 1e-9);
                min -= pad; max += pad;
            }
            return true;
        }

        /// <summary>Cached-data lookup for ElementUsingJoint; false when no cached data exists
        /// or the joint is out of range.</summary>
        private static bool TryCachedElementUsingJoint(int joint, out int el)
        {
            // Never builds a snapshot. It returns true with el equal to 0 for a joint that belongs
            // to no quad, and the caller treats that as a miss.
            el = 0;
            FData d = GetData(false, false);
            if (d == null || joint <= 0 || joint >= d.Jfe.Length) return false;
            el = d.Jfe[joint];
            return true;
        }

        /// <summary>
        /// Only forgets the list ids. The lists themselves are not deleted, which fits a GL context
        /// that is already gone.
        /// </summary>
        private static void DropLists()
        {
            _fFirst = 0; _fN = 0; _fDataId = -1;
            _lFirst = 0; _lN = 0; _lDataId = -1;
        }

        private static int SubDivN { get { return ContourSubDiv; } }

        /// <summary>
        /// Sized for a full chunk: 32·81 = 2592 vertices, 32·64·4 = 8192 indices and 32·4 grey
        /// vertices. The arrays are reallocated only when too small.
        /// </summary>
        private static void EnsureTemp()
        {
            int nNode = SubDivN + 1;
            int needV = ChunkElems * nNode * nNode;
            if (_tPos == null || _tPos.Length < needV * 3)
            {
                _tPos = new float[needV * 3];
                _tTc = new float[needV];
                _tIdx = new int[ChunkElems * SubDivN * SubDivN * 4];
                _tGrey = new float[ChunkElems * 4 * 3];
            }
        }

        // k = chunk index; listId is the chunk's display list.
        private static void BuildFillChunk(FData d, int k, int listId, double min, double max,
            bool haveRange, byte alpha, int tex)
        {
            // Chunk k covers elements k·32 + 1 through k·32 + 32, with the last chunk cut off at
            // N. The bounding box covers grey quads as well as coloured ones. A chunk with nothing
            // drawable keeps an inverted box and a count of 0, and the draw loop skips it.
            int N = SubDivN;
            int first = k * ChunkElems + 1;
            int last = Math.Min(d.N, first + ChunkElems - 1);
            int nV = 0, nI = 0, nG = 0;
            float bxmn = float.MaxValue, bymn = float.MaxValue, bzmn = float.MaxValue;
            float bxmx = float.MinValue, bymx = float.MinValue, bzmx = float.MinValue;

            for (int el = first; el <= last; el++)
            {
                if (!d.Draw[el]) continue;
                int o = el * 12;
                for (int c = 0; c < 4; c++)
                {
                    // The box is kept in GL axes (x, z, -y), the space that BoxVisible tests
                    // against.
                    float cx = (float)d.Pos[o + c * 3], cyR = (float)d.Pos[o + c * 3 + 2];
                    float czR = -(float)d.Pos[o + c * 3 + 1];
                    if (cx < bxmn) bxmn = cx; if (cx > bxmx) bxmx = cx;
                    if (cyR < bymn) bymn = cyR; if (cyR > bymx) bymx = cyR;
                    if (czR < bzmn) bzmn = czR; if (czR > bzmx) bzmx = czR;
                }

                // Without a range, every quad in the chunk goes to the grey list, even when it has
                // results.
                bool hasEl = haveRange && d.Has[el];
                if (!hasEl)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        _tGrey[nG * 3] = (float)d.Pos[o + c * 3];
                        _tGrey[nG * 3 + 1] = (float)d.Pos[o + c * 3 + 2];
                        _tGrey[nG * 3 + 2] = -(float)d.Pos[o + c * 3 + 1];
                        nG++;
                    }
                    continue;
                }

                double v1 = d.Cv[el * 4], v2 = d.Cv[el * 4 + 1], v3 = d.Cv[el * 4 + 2], v4 = d.Cv[el * 4 + 3];
                int baseV = nV;
                for (int a = 0; a <= N; a++)
                {
                    double s = (double)a / N;
                    for (int b = 0; b <= N; b++)
                    {
                        double t = (double)b / N;
                        Bilerp3(d.Pos[o], d.Pos[o + 1], d.Pos[o + 2], d.Pos[o + 3], d.Pos[o + 4], d.Pos[o + 5],
                            d.Pos[o + 6], d.Pos[o + 7], d.Pos[o + 8], d.Pos[o + 9], d.Pos[o + 10], d.Pos[o + 11], s, t,
                            out double x, out double y, out double z);
                        // The colour coordinate is computed per grid vertex, so nearest filtering
                        // puts band boundaries inside sub-quads.
                        double tc = Normalize(Bilerp(v1, v2, v3, v4, s, t), min, max);
                        if (tc >= 1.0) tc = 0.999999; // last texel covers [last,1]
                        _tPos[nV * 3] = (float)x;
                        _tPos[nV * 3 + 1] = (float)z;
                        _tPos[nV * 3 + 2] = -(float)y;
                        _tTc[nV] = (float)tc;
                        nV++;
                    }
                }
                int cols = N + 1;
                for (int a = 0; a < N; a++)
                    for (int b = 0; b < N; b++)
                    {
                        // Vertices are stored row by row with cols = N + 1. For N = 8, sub-quad
                        // (0,0) uses baseV + 0, 9, 10 and 1, in the same corner order as the
                        // element.
                        _tIdx[nI++] = baseV + a * cols + b;
                        _tIdx[nI++] = baseV + (a + 1) * cols + b;
                        _tIdx[nI++] = baseV + (a + 1) * cols + b + 1;
                        _tIdx[nI++] = baseV + a * cols + b + 1;
                    }
            }

            // The count added to the navigation budget is the quad indices plus the grey vertices.
            _fCnt[k] = nI + nG;
            _fbb[k * 6 + 0] = bxmn; _fbb[k * 6 + 1] = bymn; _fbb[k * 6 + 2] = bzmn;
            _fbb[k * 6 + 3] = bxmx; _fbb[k * 6 + 4] = bymx; _fbb[k * 6 + 5] = bzmx;

            GCHandle pv = default(GCHandle), pt = default(GCHandle), pi = default(GCHandle), pg = default(GCHandle);
            try
            {
                // Client-array draws compiled into a list copy the array data when the list is
                // compiled. The pinned buffers can therefore be freed and reused for the next
                // chunk, while enabling the texture and binding it are stored in the list itself.
                Gl.glNewList(listId, Gl.GL_COMPILE);
                if (nI > 0)
                {
                    pv = GCHandle.Alloc(_tPos, GCHandleType.Pinned);
                    pt = GCHandle.Alloc(_tTc, GCHandleType.Pinned);
                    pi = GCHandle.Alloc(_tIdx, GCHandleType.Pinned);
                    Gl.glEnable(Gl.GL_TEXTURE_1D);
                    Gl.glBindTexture(Gl.GL_TEXTURE_1D, tex);
                    Gl.glColor4ub(255, 255, 255, alpha);
                    Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                    Gl.glEnableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
                    Gl.glVertexPointer(3, Gl.GL_FLOAT, 0, pv.AddrOfPinnedObject());
                    Gl.glTexCoordPointer(1, Gl.GL_FLOAT, 0, pt.AddrOfPinnedObject());
                    Gl.glDrawElements(Gl.GL_QUADS, nI, Gl.GL_UNSIGNED_INT, pi.AddrOfPinnedObject());
                    Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
                    Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
                }
                if (nG > 0)
                {
                    pg = GCHandle.Alloc(_tGrey, GCHandleType.Pinned);
                    Gl.glDisable(Gl.GL_TEXTURE_1D);
                    Gl.glColor4ub(170, 170, 170, alpha);
                    Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                    Gl.glVertexPointer(3, Gl.GL_FLOAT, 0, pg.AddrOfPinnedObject());
                    Gl.glDrawArrays(Gl.GL_QUADS, 0, nG);
                    Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
                }
            }
            finally
            {
                // The list is always closed, even after an exception, so later GL calls are not
                // captured into it.
                Gl.glEndList();
                if (pv.IsAllocated) pv.Free(); if (pt.IsAllocated) pt.Free(); if (pi.IsAllocated) pi.Free(); if (pg.IsAllocated) pg.Free();
            }
        }

        /// <summary>
        /// Rounds up, so 65 elements give 3 chunks.
        /// </summary>
        private static int ChunkCount(FData d) { return (d.N + ChunkElems - 1) / ChunkElems; }

        /// <summary>Per-chunk fill lists; rebuilt wholesale on data/view change, patched per
        /// flipped chunk on a camera-driven flip only.</summary>
        private static bool EnsureFillLists(FData d, double min, double max, bool haveRange, byte alpha, int tex)
        {
            // A full rebuild happens when no lists exist, or when the snapshot, chunk count,
            // range, alpha or texture has changed. Otherwise only chunks marked dirty by SyncSigns
            // are recompiled into their existing list ids.
            int nC = ChunkCount(d);
            if (nC <= 0) return false;
            bool rebuild = _fFirst == 0 || _fDataId != d.Id || _fN != nC
                || _fMin != min || _fMax != max || _fHaveRange != haveRange || _fAlpha != alpha || _fTex != tex;
            if (!rebuild && !d.AnyDirty) return true;
            EnsureTemp();
            if (rebuild)
            {
                if (_fFirst != 0)
                {
                    // Deleting the old lists can fail if the context has gone, and the error is
                    // ignored so that a new set can still be generated.
                    try { Gl.glDeleteLists(_fFirst, _fN); } catch { /* ctx gone */ }
                    _fFirst = 0;
                }
                int f = Gl.glGenLists(nC);
                if (f == 0) return false;
                _fFirst = f;
                _fN = nC;
                _fbb = new float[nC * 6];
                _fCnt = new int[nC];
                for (int k = 0; k < nC; k++) BuildFillChunk(d, k, f + k, min, max, haveRange, alpha, tex);
                _fDataId = d.Id; _fMin = min; _fMax = max; _fHaveRange = haveRange; _fAlpha = alpha; _fTex = tex;
            }
            else
            {
                for (int k = 0; k < nC; k++)
                    if (d.Dirty[k]) BuildFillChunk(d, k, _fFirst + k, min, max, haveRange, alpha, tex);
            }
            // The flags are cleared in both branches, because a full rebuild already includes the
            // dirty chunks.
            Array.Clear(d.Dirty, 0, d.Dirty.Length);
            d.AnyDirty = false;
            return true;
        }

        /// <summary>
        /// Outlines do not depend on values, range or alpha. They are rebuilt only for a new
        /// snapshot or chunk count, so they survive sign flips and range changes.
        /// </summary>
        private static bool EnsureLineLists(FData d)
        {
            int nC = ChunkCount(d);
            if (nC <= 0) return false;
            if (_lFirst != 0 && _lDataId == d.Id && _lN == nC) return true;
            if (_lFirst != 0)
            {
                try { Gl.glDeleteLists(_lFirst, _lN); } catch { }
                _lFirst = 0;
            }
            int f = Gl.glGenLists(nC);
            if (f == 0) return false;
            _lFirst = f;
            _lN = nC;
            _lbb = new float[nC * 6];
            _lCnt = new int[nC];
            for (int k = 0; k < nC; k++)
            {
                int first = k * ChunkElems + 1;
                int last = Math.Min(d.N, first + ChunkElems - 1);
                float bxmn = float.MaxValue, bymn = float.MaxValue, bzmn = float.MaxValue;
                float bxmx = float.MinValue, bymx = float.MinValue, bzmx = float.MinValue;
                int nE = 0;
                Gl.glNewList(f + k, Gl.GL_COMPILE);
                try
                {
                    // Unlike the fill, the outlines read joints through MeshJointWorld rather than
                    // Pos, and they include elements with 3 points.
                    for (int el = first; el <= last; el++)
                    {
                        int nd = ShellMesh.PointNumbers[el];
                        if (nd < 3) continue;
                        if (!ElementShown(el)) continue;
                        Gl.glBegin(Gl.GL_LINE_LOOP);
                        for (int c = 1; c <= nd; c++)
                        {
                            int j = ShellMesh.JointNo[el, c];
                            if (j <= 0) continue;
                            MeshJointWorld(j, out double jx, out double jy, out double jz);
                            VertexReal(jx, jy, jz);
                            float a = (float)jx, b = (float)jz, cc = -(float)jy;
                            if (a < bxmn) bxmn = a; if (a > bxmx) bxmx = a;
                            if (b < bymn) bymn = b; if (b > bymx) bymx = b;
                            if (cc < bzmn) bzmn = cc; if (cc > bzmx) bzmx = cc;
                        }
                        Gl.glEnd();
                        nE++;
                    }
                }
                finally { Gl.glEndList(); }
                _lCnt[k] = nE;
                _lbb[k * 6 + 0] = bxmn; _lbb[k * 6 + 1] = bymn; _lbb[k * 6 + 2] = bzmn;
                _lbb[k * 6 + 3] = bxmx; _lbb[k * 6 + 4] = bymx; _lbb[k * 6 + 5] = bzmx;
            }
            _lDataId = d.Id;
            return true;
        }

        /// <summary>
        /// Returns false if the matrices cannot be read. Culling is then switched off and every
        /// chunk is drawn.
        /// </summary>
        private static bool ReadFrustum()
        {
            try
            {
                Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, _mv);
                Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, _pr);
            }
            catch { return false; }
            // clip = projection * modelview, column-major.
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                {
                    double s = 0;
                    // The result is projection times modelview, stored column-major like the GL
                    // matrices, so a point is transformed with _clip[0], [4], [8], [12] for x, and
                    // so on.
                    for (int k = 0; k < 4; k++) s += _pr[k * 4 + col] * _mv[row * 4 + k];
                    _clip[row * 4 + col] = s;
                }
            return true;
        }

        /// <summary>
        /// Each box corner gets a six-bit code, one bit per clip plane it lies outside. A chunk is
        /// hidden only when some bit is shared by all eight corners, so a box that straddles planes
        /// counts as visible.
        /// </summary>
        private static bool BoxVisible(float[] bb, int o)
        {
            int all = 63;
            for (int c = 0; c < 8; c++)
            {
                double x = (c & 1) == 0 ? bb[o] : bb[o + 3];
                double y = (c & 2) == 0 ? bb[o + 1] : bb[o + 4];
                double z = (c & 4) == 0 ? bb[o + 2] : bb[o + 5];
                double cx = _clip[0] * x + _clip[4] * y + _clip[8] * z + _clip[12];
                double cy = _clip[1] * x + _clip[5] * y + _clip[9] * z + _clip[13];
                double cz = _clip[2] * x + _clip[6] * y + _clip[10] * z + _clip[14];
                double cw = _clip[3] * x + _clip[7] * y + _clip[11] * z + _clip[15];
                // A margin of 2% of |w| keeps chunks that lie just outside the edges, and the 1e-6
                // keeps the margin positive at w = 0.
                double w = 0.02 * Math.Abs(cw) + 1e-6;
                int code = 0;
                if (cx < -cw - w) code |= 1; if (cx > cw + w) code |= 2;
                if (cy < -cw - w) code |= 4; if (cy > cw + w) code |= 8;
                if (cz < -cw - w) code |= 16; if (cz > cw + w) code |= 32;
                all &= code;
                if (all == 0) return true;
            }
            return all == 0;
        }

        /// <summary>Normal-speed path. Cached display lists (rebuilt only on data/decoration
        /// changes); immediate mode on any cache failure.</summary>
        public static void Draw()
        {
            // Any exception from the cached path, as well as a false result, falls back to
            // immediate mode in the same frame.
            if (ShellMesh.Number <= 0) return;
            bool ok = false;
            try { ok = DrawCached(false); }
            catch { ok = false; }
            if (!ok) DrawImmediateLegacy();
        }

        /// <summary>Navigation preview. Draws only the already cached lists under the current
        /// camera, frustum-culled. Returns false instead of building data or display lists
        /// mid-gesture, or when the visible fill exceeds the vertex budget.</summary>
        internal static bool TryDrawNavPreview()
        {
            // A false result leaves the choice of fallback to the caller. This method itself never
            // draws in immediate mode.
            if (ShellMesh.Number <= 0) return false;
            try { return DrawCached(true); }
            catch { return false; }
        }

        /// <summary>
        /// The budget is compared with the sum of _fCnt over visible fill chunks. Outlines are not
        /// counted.
        /// </summary>
        private const int NavVertexBudget = 700000; // <= 175,000 quads across visible chunks

        /// <summary>Shared cached-draw core for Draw() and TryDrawNavPreview().
        /// nav=true: no data builds, no sign sync, no list builds — returns false if any
        /// needed list is missing; culls to the frustum and aborts over the vertex budget.</summary>
        private static bool DrawCached(bool nav)
        {
            // During navigation a stale or missing snapshot returns false rather than rebuilding.
            FData d = GetData(!nav, !nav);
            if (d == null) return false;
            int tex = EnsurePaletteTexture();
            // The cached path needs the palette texture. Without it, Draw falls back to the
            // immediate path, which can colour vertices directly.
            if (tex == 0) return false;

            bool haveData = ShellForceRecovery.HasResults;
            double min = 0, max = 0;
            bool haveRange = haveData && (nav ? RangeFromData(d, out min, out max)
                                              : TryGetDisplayRange(out min, out max));
            // Without a range, 0 and 0 become part of the list parameters, so gaining a range
            // later makes the fill lists rebuild.
            if (!haveRange) { min = 0; max = 0; }
            byte alpha = (byte)Math.Round(255.0 * (1.0 - Math.Max(0.0, Math.Min(1.0, Myglobals.ShellForceTransparency))));
            bool wantAlpha = alpha < 255;
            bool doFill = Myglobals.ShellForceShowFill;
            bool doLines = Myglobals.ShellForceShowLines || !Myglobals.ShellForceShowFill;

            if (nav)
            {
                // Navigation checks the same parameters that would make EnsureFillLists rebuild,
                // and refuses instead of compiling lists in the middle of a gesture.
                if (doFill && (_fFirst == 0 || _fDataId != d.Id || _fMin != min || _fMax != max
                    || _fHaveRange != haveRange || _fAlpha != alpha || _fTex != tex)) return false;
                if (doLines && (_lFirst == 0 || _lDataId != d.Id)) return false;
            }
            else
            {
                if (doFill && !EnsureFillLists(d, min, max, haveRange, alpha, tex)) return false;
                if (doLines && !EnsureLineLists(d)) return false;
            }

            // A chunk is culled only when all 8 box corners lie beyond one clip plane.
            bool cull = ReadFrustum();
            int nC = ChunkCount(d);
            if (_vis.Length < nC) _vis = new int[nC];
            int nVis = 0;
            long vertAcc = 0;
            if (doFill)
            {
                // Visible fill chunks are gathered before any GL state is changed, so that going
                // over the budget can return without drawing anything.
                for (int c = 0; c < nC && c < _fN; c++)
                {
                    if (_fCnt[c] <= 0) continue;
                    if (cull && !BoxVisible(_fbb, c * 6)) continue;
                    _vis[nVis++] = c;
                    vertAcc += _fCnt[c];
                }
                if (nav && vertAcc > NavVertexBudget) return false; // caller's fallback
            }

            Gl.glPushAttrib(Gl.GL_TEXTURE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_POLYGON_BIT | Gl.GL_LINE_BIT);
            try
            {
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_CULL_FACE);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glShadeModel(Gl.GL_SMOOTH);
                if (wantAlpha)
                {
                    Gl.glEnable(Gl.GL_BLEND);
                    Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                }
                if (doFill)
                {
                    Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
                    Gl.glPolygonOffset(1.0f, 1.0f);
                    for (int i = 0; i < nVis; i++) Gl.glCallList(_fFirst + _vis[i]);
                    // The fill lists switch texturing on themselves, so it is switched off here
                    // before the outlines.
                    Gl.glDisable(Gl.GL_TEXTURE_1D);
                    Gl.glDisable(Gl.GL_POLYGON_OFFSET_FILL);
                }
                if (doLines)
                {
                    Gl.glDisable(Gl.GL_TEXTURE_1D);
                    Gl.glLineWidth(1.0f);
                    Gl.glColor4ub(40, 40, 40, 255);
                    // Outlines are culled with their own boxes, which also cover non-quad elements
                    // that the fill boxes skip.
                    for (int c = 0; c < nC && c < _lN; c++)
                    {
                        if (_lCnt[c] <= 0) continue;
                        if (cull && !BoxVisible(_lbb, c * 6)) continue;
                        Gl.glCallList(_lFirst + c);
                    }
                }
            }
            finally { Gl.glPopAttrib(); }
            return true;
        }

        // -------- value-label candidates: one per joint of elements with results,
        // passing the section-slice point filter.
        internal const int MaxValueLabels = 1500;

        /// <summary>
        /// Label candidates stay valid while the snapshot Id and the slice filter stamp are
        /// unchanged. The parallel arrays hold each candidate's element, corner and model position.
        /// </summary>
        private static int _lblDataId = -1;
        private static int _lblSlice;
        private static int _lblN;
        private static int[] _lblEl;
        private static int[] _lblC;
        private static double[] _lblX;
        private static double[] _lblY;
        private static double[] _lblZ;

        /// <summary>
        /// Collects one candidate per joint, taken from the first shown element with results that
        /// reaches that joint. A joint shared by several elements therefore shows that element's
        /// corner value, not an average.
        /// </summary>
        private static void EnsureLabelCandidates(FData d)
        {
            int sst = 0;
            // If the slice stamp cannot be read, 0 is used, so the candidates are then rebuilt
            // only when the snapshot changes.
            try { sst = GlExplorerSectionNav.SliceFilterStamp(); } catch { }
            if (_lblDataId == d.Id && _lblSlice == sst && _lblEl != null) return;
            var el = new List<int>(); var co = new List<int>(); var wx = new List<double>();
            var wy = new List<double>(); var wz = new List<double>();
            var seen = new HashSet<int>();
            for (int e = 1; e <= d.N; e++)
            {
                if (!d.Has[e]) continue;
                int si = ShellMesh.InShell[e];
                if (si <= 0 || !ElementShown(e)) continue;
                int nd = Math.Min(4, ShellMesh.PointNumbers[e]);
                for (int c = 1; c <= nd; c++)
                {
                    int j = ShellMesh.JointNo[e, c];
                    if (j <= 0 || !seen.Add(j)) continue;
                    MeshJointWorld(j, out double jx, out double jy, out double jz);
                    // Joints that the section-slice filter rejects get no label, even though their
                    // element is drawn.
                    if (!GlExplorerSectionNav.PassesElevationPlanePointFilter(jx, jy, jz)) continue;
                    el.Add(e); co.Add(c); wx.Add(jx); wy.Add(jy); wz.Add(jz);
                }
            }
            _lblEl = el.ToArray(); _lblC = co.ToArray();
            _lblX = wx.ToArray(); _lblY = wy.ToArray(); _lblZ = wz.ToArray();
            _lblN = _lblEl.Length;
            _lblDataId = d.Id;
            _lblSlice = sst;
        }

        /// <summary>
        /// Draws value labels at the projected candidate joints. Off-view candidates are skipped;
        /// above MaxValueLabels candidates a screen grid keeps one label per cell, and at most
        /// MaxValueLabels labels are drawn.
        /// </summary>
        internal static void DrawValueLabels(Graphics g, Font font, Brush brush)
        {
            // Can trigger a full snapshot rebuild and a sign sync, like Draw. Label values come
            // from the cached corner values Cv.
            if (!ShellForceRecovery.HasResults) return;
            FData d = GetData(true, true);
            if (d == null) return;
            EnsureLabelCandidates(d);
            if (_lblN == 0) return;
            double[] mv = new double[16], pr = new double[16]; int[] vp = new int[4];
            try { Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, mv); Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, pr); Gl.glGetIntegerv(Gl.GL_VIEWPORT, vp); }
            catch { return; }
            if (vp[2] < 2 || vp[3] < 2) return;
            double[] m = new double[16];
            for (int r = 0; r < 4; r++)
                for (int ci = 0; ci < 4; ci++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += pr[k * 4 + ci] * mv[r * 4 + k];
                    m[r * 4 + ci] = s;
                }
            // A 160-unit margin relative to the viewport size allows labels slightly off screen.
            // NDC spans 2 units across the width, so on an 800-pixel-wide view normX is 0.2, which
            // equals 80 pixels past each edge.
            double normX = 160.0 / vp[2], normY = 160.0 / vp[3];
            var kept = new List<int>(); var kx = new List<float>(); var ky = new List<float>();
            for (int c = 0; c < _lblN; c++)
            {
                // Uses the same (x, z, -y) axis swap as VertexReal, so model positions can be
                // projected with the GL matrices.
                double wx = _lblX[c], wy = _lblZ[c], wzR = -_lblY[c];
                double cw = m[3] * wx + m[7] * wy + m[11] * wzR + m[15];
                // Points at or behind the eye plane have w at or below zero and are dropped before
                // the divide.
                if (cw <= 1e-12) continue;
                double ndx = (m[0] * wx + m[4] * wy + m[8] * wzR + m[12]) / cw;
                double ndy = (m[1] * wx + m[5] * wy + m[9] * wzR + m[13]) / cw;
                if (ndx < -1 - normX || ndx > 1 + normX || ndy < -1 - normY || ndy > 1 + normY) continue;
                // The cheap NDC test only pre-filters. The final client position comes from
                // GlPick.ProjectDraderexToClient, which is given the untransformed model
                // coordinates.
                if (!GlPick.ProjectDraderexToClient(_lblX[c], _lblY[c], _lblZ[c], mv, pr, vp, out float px, out float py)) continue;
                kept.Add(c); kx.Add(px); ky.Add(py);
            }
            if (kept.Count == 0) return;
            const float cellW = 46f;
            float cellH = Math.Max(10f, font.Height + 2f);
            // Thinning is applied only when there are more than MaxValueLabels candidates. Each
            // 46-pixel by line-height cell then keeps the first candidate that falls in it, in
            // candidate order.
            bool thin = kept.Count > MaxValueLabels;
            var occ = thin ? new HashSet<long>() : null;
            var szCache = new Dictionary<string, SizeF>();
            int drawn = 0;
            using (var white = new SolidBrush(Color.FromArgb(200, 255, 255, 255)))
                for (int i = 0; i < kept.Count; i++)
                {
                    float px = kx[i], py = ky[i];
                    if (thin)
                    {
                        // The cell key puts the column in the high 32 bits and the row in the low
                        // 32 bits, so every distinct column and row pair gets its own key.
                        long cell = ((long)Math.Floor(px / cellW) << 32) ^ (uint)(int)Math.Floor(py / cellH);
                        if (!occ.Add(cell)) continue;
                    }
                    int c = kept[i];
                    double val = d.Cv[_lblEl[c] * 4 + _lblC[c] - 1];
                    string txt = ShellForceKernel.FormatDisplay(val, Myglobals.ShellForceOutputKind, Myglobals.RoundingP);
                    SizeF sz;
                    if (!szCache.TryGetValue(txt, out sz))
                    {
                        sz = g.MeasureString(txt, font);
                        szCache[txt] = sz;
                    }
                    float tx = px - sz.Width / 2f, ty = py - sz.Height / 2f;
                    // A translucent white box behind each label keeps the text readable over the
                    // contour colours.
                    g.FillRectangle(white, tx - 1, ty, sz.Width + 2, sz.Height);
                    g.DrawString(txt, font, brush, tx, ty);
                    if (++drawn >= MaxValueLabels) break;
                }
        }
    }
}
