/*
 * Draws a small support glyph at each restrained or sprung joint, chosen from the joint's six
 * fixity flags or its spring record. Draw checks view and mode flags, then sets up GL state inside
 * a pushed attribute block and loops over joints. A jointed spring wins over restraint flags;
 * otherwise one shape is picked per flag pattern. All geometry is given in AMS axes (Z up) and
 * sent through glVertexAms/glNormalAms, which map it to display axes. When a joint has local axes,
 * TryBeginJointLocalOrient fills shared static triad fields that those two helpers read until
 * EndJointLocalOrient clears the flag, so every begin must be paired with an end.
 */
using System;
using MIBEZO.Core.Model;
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// Restraint/support and spring glyphs at joints (analysis model). Filtered with
    /// <see cref="GlExplorerSectionNav.PassesElevationPlanePointFilter"/> like section joints.
    /// </summary>
    internal static class GlRestraints
    {
        /// <summary>
        /// Glyph height below the joint in AMS Z; the shape offsets are fractions of it, e.g. H *
        /// 0.55 = 0.099.
        /// </summary>
        private const double H = 0.18;
        /// <summary>
        /// Base size used only by the fallback octahedron, whose half-diagonal is W * 0.7 = 0.07.
        /// </summary>
        private const double W = 0.10;

        /// <summary>True if this joint would show at least one support/spring glyph (ignores model visibility).</summary>
        public static bool JointHasSupportGlyph(int i)
        {
            // Any nonzero spring index counts, matching Draw, which gives springs priority over
            // fixity flags; visibility and the elevation filter are not checked here.
            if (StructuralModelAnalysisBridge.GetSpringIndex(i) != 0) return true;
            return StructuralModelAnalysisBridge.GetFixX(i) != 0 || StructuralModelAnalysisBridge.GetFixY(i) != 0 || StructuralModelAnalysisBridge.GetFixZ(i) != 0 ||
                   StructuralModelAnalysisBridge.GetFixRx(i) != 0 || StructuralModelAnalysisBridge.GetFixRy(i) != 0 || StructuralModelAnalysisBridge.GetFixRz(i) != 0;
        }

        /// <summary>
        /// Renders all glyphs for the current frame; returns early unless the restraint toggle is
        /// on and no drag, diagram mode 2 or view interaction is in progress.
        /// </summary>
        public static void Draw()
        {
            if (Joint.DrawRestrainsandSprings != 1) return;
            if (Myglobals.TahreekMaskat3d != 0) return; // Restraints not drawn while dragging a joint
            if (Myglobals.DrawDiagram == 2) return;
            if (GlAxesAndGrid.IsViewInteracting) return; // Hide restraints while rotating/panning/zooming (analysis or model)

            // Show in analysis or loads view, or when frames are not drawn as extruded real shapes.
            bool inAnalysis = Myglobals.ExtrudedFrame == 0 || Myglobals.DrowRealShape == 0;
            // Glyphs appear if the analysis diagram or loads view is active, or frames are not
            // shown as extruded real shapes.
            if (!GlAnalysisDiagram.IsActive && !GlLoads.IsActive && !inAnalysis) return;

            // Diagram mode 3 with the analysis overlay places glyphs at displaced joint positions
            // scaled by DeformationScale.
            bool deformed = GlAnalysisDiagram.IsActive && Myglobals.DrawDiagram == 3;
            double scale = Myglobals.DeformationScale;

            // Everything changed below (lighting, depth mask, polygon mode, line width, offset) is
            // restored by glPopAttrib in the finally block.
            Gl.glPushAttrib(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_ENABLE_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_LIGHTING_BIT | Gl.GL_POLYGON_BIT | Gl.GL_LINE_BIT);

            try
            {
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDepthMask(Gl.GL_TRUE);
                Gl.glDisable(Gl.GL_CULL_FACE);
                Gl.glEnable(Gl.GL_POLYGON_OFFSET_FILL);
                // Negative offset pulls filled glyph faces toward the viewer so they win depth
                // ties against coplanar model surfaces.
                Gl.glPolygonOffset(-1.2f, -1.2f);

                // Only use scene lighting when the analysis overlay is off and lit surfaces are enabled.
                bool litGlyphsThisPass = GlAnalysisDiagram.IsActive;
                // Lighting is used only when lit surfaces are on and the analysis overlay is off;
                // DrawSpringSymbol restores lighting under the same test.
                bool enableLit = MainClass.LitSurfaces && !litGlyphsThisPass;
                if (enableLit)
                {
                    Gl.glEnable(Gl.GL_LIGHTING);
                    Gl.glEnable(Gl.GL_COLOR_MATERIAL);
                    Gl.glColorMaterial(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT_AND_DIFFUSE);
                }
                else
                    Gl.glDisable(Gl.GL_LIGHTING);

                // Analysis overlay: draw glyphs as wireframe without writing depth.
                if (litGlyphsThisPass)
                {
                    Gl.glDisable(Gl.GL_POLYGON_OFFSET_FILL);
                    Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
                    Gl.glLineWidth(1.6f);
                    // With depth writes off, the wireframe glyphs still depth-test against the
                    // model but do not hide anything drawn after them.
                    Gl.glDepthMask(Gl.GL_FALSE);
                }

                int jc = StructuralModelAnalysisBridge.GetJointCount();
                // Joint indices run from 1 to the count inclusive.
                for (int n = 1; n <= jc; n++)
                {
                    // Joints whose visibility value is nonzero are skipped.
                    if (StructuralModelAnalysisBridge.GetVisible(n) != 0)
                        continue;

                    // Priority: if joint has a spring, draw spring stiffness symbol (zig-zags) instead of full restraint glyph.
                    if (StructuralModelAnalysisBridge.GetSpringIndex(n) != 0)
                    {
                        // The spring symbol handles its own position, filter-free, and local
                        // orientation; the restraint flags of this joint are then ignored.
                        DrawSpringSymbol(n, deformed, scale);
                        continue;
                    }

                    int fx = StructuralModelAnalysisBridge.GetFixX(n);
                    int fy = StructuralModelAnalysisBridge.GetFixY(n);
                    int fz = StructuralModelAnalysisBridge.GetFixZ(n);
                    int rx = StructuralModelAnalysisBridge.GetFixRx(n);
                    int ry = StructuralModelAnalysisBridge.GetFixRy(n);
                    int rz = StructuralModelAnalysisBridge.GetFixRz(n);
                    if (fx == 0 && fy == 0 && fz == 0 && rx == 0 && ry == 0 && rz == 0)
                        continue;

                    // Position used both for the elevation filter and as the glyph origin;
                    // deformed positions are used when the diagram is in mode 3.
                    GlAnalysisDiagram.GetJointWorldPosition(n, deformed, scale, out double ox, out double oy, out double oz);

                    if (!GlExplorerSectionNav.PassesElevationPlanePointFilter(ox, oy, oz))
                        continue;

                    // When local axes apply, the glyph is built around (0,0,0) because glVertexAms
                    // adds the stored joint origin itself; passing world coordinates would add the
                    // offset twice.
                    bool useJLoc = TryBeginJointLocalOrient(n, ox, oy, oz);
                    double ex = useJLoc ? 0.0 : ox;
                    double ey = useJLoc ? 0.0 : oy;
                    double ez = useJLoc ? 0.0 : oz;

                    // A continue inside this try still runs the finally, so local orientation is
                    // cleared after every joint.
                    try
                    {
                        // All six restrained -> full fixed: stem + two plates.
                        if (fx == 1 && fy == 1 && fz == 1 && rx == 1 && ry == 1 && rz == 1)
                        {
                            SetSupportColor(0.12f, 0.12f, 0.14f);
                            // Full fixity: a stem from the joint to 0.099 below, a plate centred
                            // 0.135 below (half-height 0.0396) and a thinner, wider plate centred
                            // 0.171 below.
                            DrawStem(ex, ey, ez, ez - H * 0.55);
                            DrawBox(ex, ey, ez - H * 0.75, 0.115, 0.115, 0.0396);
                            DrawBox(ex, ey, ez - H * 0.95, 0.145, 0.145, 0.0144);
                            continue;
                        }

                        // Translations free, rotation about X or Y fixed -> rail base only
                        if (fx == 0 && fy == 0 && fz == 0 && (rx == 1 || ry == 1))
                        {
                            SetSupportColor(0.18f, 0.18f, 0.20f);
                            DrawBox(ex, ey, ez - H * 0.12, 0.12, 0.035, 0.0144);
                            DrawBox(ex, ey, ez - H * 0.28, 0.15, 0.055, 0.0108);
                            continue;
                        }

                        // Pinned: X,Y,Z fixed, rotations about X and Y free -> pyramid
                        if (fx == 1 && fy == 1 && fz == 1 && rx == 0 && ry == 0)
                        {
                            SetSupportColor(0.15f, 0.15f, 0.17f);
                            // Apex at the joint, square base H = 0.18 below with half-width 0.12.
                            DrawPyramid(ex, ey, ez, ez - H, 0.12);
                            continue;
                        }

                        // Vertical only: Z fixed, X and Y free -> stem + drop + plate
                        if (fx == 0 && fy == 0 && fz == 1 && rx == 0 && ry == 0 && rz == 0)
                        {
                            SetSupportColor(0.16f, 0.16f, 0.18f);
                            DrawStem(ex, ey, ez, ez - H * 0.45);
                            DrawCylinderX(ex, ey, ez - H * 0.55, 0.085, 0.055);
                            DrawBox(ex, ey, ez - H * 0.85, 0.135, 0.07, 0.0144);
                            continue;
                        }

                        // Rz or mixed constraints not covered above
                        if (fx == 1 || fy == 1 || fz == 1 || rx == 1 || ry == 1 || rz == 1)
                        {
                            SetSupportColor(0.20f, 0.10f, 0.10f);
                            DrawOctahedron(ex, ey, ez, W * 0.7);
                        }
                    }
                    finally { EndJointLocalOrient(); }
                }
            }
            catch { }
            finally
            {
                // Ensures the static mapping flag is off even if an exception escaped mid-joint.
                EndJointLocalOrient();
                Gl.glPopAttrib();
            }
        }

        /// <summary>
        /// Shared state read by glVertexAms and glNormalAms: when true, AMS coordinates are treated
        /// as local to the joint and rotated by the triad, then offset by the origin.
        /// </summary>
        private static bool _mapLocal;

        /// <summary>
        /// Joint origin in AMS world coordinates, added to every mapped vertex.
        /// </summary>
        private static double _ox, _oy, _oz;

        /// <summary>
        /// First triad column (local X') in AMS world.
        /// </summary>
        private static double _a1x, _a1y, _a1z;

        private static double _a2x, _a2y, _a2z;

        private static double _a3x, _a3y, _a3z;

        /// <summary>
        /// Returns false and leaves mapping off for joints with axes mode 0 and all three angles
        /// zero; otherwise stores the triad and origin and turns mapping on.
        /// </summary>
        private static bool TryBeginJointLocalOrient(int jointIndex, double ox, double oy, double oz)
        {
            // Clears any mapping left from a previous joint so the false path never inherits a
            // stale triad.
            EndJointLocalOrient();
            int am = StructuralModelAnalysisBridge.GetLocalAxesMode(jointIndex);
            double rx = StructuralModelAnalysisBridge.GetLocalAngleX(jointIndex);
            double ry = StructuralModelAnalysisBridge.GetLocalAngleY(jointIndex);
            double rz = StructuralModelAnalysisBridge.GetLocalAngleZ(jointIndex);
            if (am == 0 && rx == 0 && ry == 0 && rz == 0)
                return false;

            // The triad is rebuilt per joint from its stored angles.
            BuildJointLocalTriad(rx, ry, rz, out _a1x, out _a1y, out _a1z, out _a2x, out _a2y, out _a2z,
                out _a3x, out _a3y, out _a3z);
            _ox = ox;
            _oy = oy;
            _oz = oz;
            _mapLocal = true;
            return true;
        }

        private static void EndJointLocalOrient()
        {
            _mapLocal = false;
        }

        /// <summary>
        /// Columns are local X', Y', Z' in AMS world (same as springs).
        /// </summary>
        internal static void BuildJointLocalTriad(double rx, double ry, double rz,
            out double a1x, out double a1y, out double a1z,
            out double a2x, out double a2y, out double a2z,
            out double a3x, out double a3y, out double a3z)
        {
            var m = new double[3, 3];
            // Same matrix as JointLoadCoordinateTransform.BuildRotationMatrix so the GL triad matches load math.
            JointLoadCoordinateTransform.BuildRotationMatrix(rx, ry, rz, m);
            // Columns of the rotation matrix become the local axes, so a local vector v maps to
            // a1*v.x + a2*v.y + a3*v.z.
            a1x = m[0, 0]; a1y = m[1, 0]; a1z = m[2, 0];
            a2x = m[0, 1]; a2y = m[1, 1]; a2z = m[2, 1];
            a3x = m[0, 2]; a3y = m[1, 2]; a3z = m[2, 2];
        }

        private static void SetSupportColor(float r, float g, float b)
        {
            Gl.glColor3f(r, g, b);
        }

        /// <summary>
        /// Thin square post between two heights; Abs makes argument order irrelevant, e.g. zTop 0,
        /// zBot -0.099 gives centre -0.0495 and half-height 0.0495.
        /// </summary>
        private static void DrawStem(double x, double y, double zTop, double zBot)
        {
            double hx = 0.018, hy = 0.018;
            double cz = 0.5 * (zTop + zBot);
            double half = Math.Abs(zTop - zBot) * 0.5;
            DrawBox(x, y, cz, hx, hy, half);
        }

        /// <summary>
        /// Axis-aligned box given by centre and half-extents in AMS axes, six quads each with its
        /// own face normal.
        /// </summary>
        private static void DrawBox(double cx, double cy, double cz, double hx, double hy, double hz)
        {
            float x0 = (float)(cx - hx), x1 = (float)(cx + hx);
            float y0 = (float)(cy - hy), y1 = (float)(cy + hy);
            float z0 = (float)(cz - hz), z1 = (float)(cz + hz);
            Gl.glBegin(Gl.GL_QUADS);
            glNormalAms(0f, 0f, 1f);
            glVertexAms(x0, y0, z1); glVertexAms(x1, y0, z1); glVertexAms(x1, y1, z1); glVertexAms(x0, y1, z1);
            glNormalAms(0f, 0f, -1f);
            glVertexAms(x0, y0, z0); glVertexAms(x0, y1, z0); glVertexAms(x1, y1, z0); glVertexAms(x1, y0, z0);
            glNormalAms(1f, 0f, 0f);
            glVertexAms(x1, y0, z0); glVertexAms(x1, y1, z0); glVertexAms(x1, y1, z1); glVertexAms(x1, y0, z1);
            glNormalAms(-1f, 0f, 0f);
            glVertexAms(x0, y0, z0); glVertexAms(x0, y0, z1); glVertexAms(x0, y1, z1); glVertexAms(x0, y1, z0);
            glNormalAms(0f, 1f, 0f);
            glVertexAms(x0, y1, z0); glVertexAms(x0, y1, z1); glVertexAms(x1, y1, z1); glVertexAms(x1, y1, z0);
            glNormalAms(0f, -1f, 0f);
            glVertexAms(x0, y0, z0); glVertexAms(x1, y0, z0); glVertexAms(x1, y0, z1); glVertexAms(x0, y0, z1);
            Gl.glEnd();
        }

        /// <summary>
        /// Square pyramid: four side triangles from the apex to base corners b, c, d, e, then the
        /// base quad with a downward normal.
        /// </summary>
        private static void DrawPyramid(double x, double y, double zApex, double zBase, double half)
        {
            float ax = (float)x, ay = (float)y, az = (float)zApex;
            float bx = (float)(x - half), by = (float)(y - half), bz = (float)zBase;
            float cx = (float)(x + half), cy = (float)(y - half), cz = (float)zBase;
            float dx = (float)(x + half), dy = (float)(y + half), dz = (float)zBase;
            float ex = (float)(x - half), ey = (float)(y + half), ez = (float)zBase;
            Gl.glBegin(Gl.GL_TRIANGLES);
            EmitTriNormal(ax, ay, az, bx, by, bz, cx, cy, cz);
            EmitTriNormal(ax, ay, az, cx, cy, cz, dx, dy, dz);
            EmitTriNormal(ax, ay, az, dx, dy, dz, ex, ey, ez);
            EmitTriNormal(ax, ay, az, ex, ey, ez, bx, by, bz);
            Gl.glEnd();
            Gl.glBegin(Gl.GL_QUADS);
            glNormalAms(0, 0, -1);
            glVertexAms(bx, by, bz); glVertexAms(ex, ey, bz); glVertexAms(dx, dy, bz); glVertexAms(cx, cy, bz);
            Gl.glEnd();
        }

        /// <summary>
        /// Roller lying along AMS X: 14 flat side quads, each shaded with the normal at its
        /// mid-angle, plus two end caps.
        /// </summary>
        private static void DrawCylinderX(double cx, double cy, double cz, double halfLen, double radius)
        {
            const int seg = 14;
            for (int s = 0; s < seg; s++)
            {
                double t0 = 2.0 * Math.PI * s / seg, t1 = 2.0 * Math.PI * (s + 1) / seg;
                float y0 = (float)(cy + radius * Math.Cos(t0)), z0 = (float)(cz + radius * Math.Sin(t0));
                float y1 = (float)(cy + radius * Math.Cos(t1)), z1 = (float)(cz + radius * Math.Sin(t1));
                float x0 = (float)(cx - halfLen), x1 = (float)(cx + halfLen);
                float nx = (float)Math.Cos((t0 + t1) * 0.5), nz = (float)Math.Sin((t0 + t1) * 0.5);
                Gl.glBegin(Gl.GL_QUADS);
                glNormalAms(0, nx, nz);
                glVertexAms(x0, y0, z0); glVertexAms(x1, y0, z0); glVertexAms(x1, y1, z1); glVertexAms(x0, y1, z1);
                Gl.glEnd();
            }
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            glNormalAms(-1, 0, 0);
            glVertexAms((float)(cx - halfLen), (float)cy, (float)cz);
            // Using s <= seg repeats the first rim point at t = 2π so the fan closes; the +X cap
            // walks the rim in reverse so its winding faces the other way.
            for (int s = 0; s <= seg; s++)
            {
                double t = 2.0 * Math.PI * s / seg;
                glVertexAms((float)(cx - halfLen), (float)(cy + radius * Math.Cos(t)), (float)(cz + radius * Math.Sin(t)));
            }
            Gl.glEnd();
            Gl.glBegin(Gl.GL_TRIANGLE_FAN);
            glNormalAms(1, 0, 0);
            glVertexAms((float)(cx + halfLen), (float)cy, (float)cz);
            for (int s = seg; s >= 0; s--)
            {
                double t = 2.0 * Math.PI * s / seg;
                glVertexAms((float)(cx + halfLen), (float)(cy + radius * Math.Cos(t)), (float)(cz + radius * Math.Sin(t)));
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Eight triangles on vertices at ±r along each axis; the first four share the top vertex,
        /// the last four the bottom vertex.
        /// </summary>
        private static void DrawOctahedron(double x, double y, double z, double r)
        {
            float ax = (float)x, ay = (float)y, az = (float)z, r_ = (float)r;
            Gl.glBegin(Gl.GL_TRIANGLES);
            EmitTriNormal(ax + r_, ay, az, ax, ay + r_, az, ax, ay, az + r_);
            EmitTriNormal(ax, ay + r_, az, ax - r_, ay, az, ax, ay, az + r_);
            EmitTriNormal(ax - r_, ay, az, ax, ay - r_, az, ax, ay, az + r_);
            EmitTriNormal(ax, ay - r_, az, ax + r_, ay, az, ax, ay, az + r_);
            EmitTriNormal(ax + r_, ay, az, ax, ay, az - r_, ax, ay + r_, az);
            EmitTriNormal(ax, ay + r_, az, ax, ay, az - r_, ax - r_, ay, az);
            EmitTriNormal(ax - r_, ay, az, ax, ay, az - r_, ax, ay - r_, az);
            EmitTriNormal(ax, ay - r_, az, ax, ay, az - r_, ax + r_, ay, az);
            Gl.glEnd();
        }

        /// <summary>
        /// Flat face normal from the cross product (b - a) × (c - a); a degenerate triangle with
        /// length at most 1e-8 keeps its unnormalized near-zero normal.
        /// </summary>
        private static void EmitTriNormal(float ax, float ay, float az, float bx, float by, float bz, float cx, float cy, float cz)
        {
            float ux = bx - ax, uy = by - ay, uz = bz - az;
            float vx = cx - ax, vy = cy - ay, vz = cz - az;
            float nx = uy * vz - uz * vy, ny = uz * vx - ux * vz, nz = ux * vy - uy * vx;
            float len = (float)Math.Sqrt(nx * nx + ny * ny + nz * nz);
            if (len > 1e-8f) { nx /= len; ny /= len; nz /= len; }
            glNormalAms(nx, ny, nz);
            glVertexAms(ax, ay, az);
            glVertexAms(bx, by, bz);
            glVertexAms(cx, cy, cz);
        }

        /// <summary>
        /// Draws one zig-zag per nonzero spring component at the joint: translations point along
        /// the negative axis, rotations along the positive axis.
        /// </summary>
        private static void DrawSpringSymbol(int jointIndex, bool deformed, double deformScale)
        {
            int springIdx = StructuralModelAnalysisBridge.GetSpringIndex(jointIndex);
            if (springIdx == 0) return; // Spring index 0 is a placeholder slot; never read spring arrays with index 0.
            var spring = SpringStoreAccess.EnsurePointSpring(springIdx);

            GlAnalysisDiagram.GetJointWorldPosition(jointIndex, deformed, deformScale, out double ox, out double oy, out double oz);

            Gl.glDisable(Gl.GL_LIGHTING);
            // This width stays in effect for later glyphs in the same Draw pass until glPopAttrib
            // restores it.
            Gl.glLineWidth(2.2f);
            Gl.glColor3ub(40, 40, 120);

            // Zig-zags along the AMS axes; under the joint triad when local axes are set.
            bool useJLoc = TryBeginJointLocalOrient(jointIndex, ox, oy, oz);
            double ox2 = useJLoc ? 0.0 : ox;
            double oy2 = useJLoc ? 0.0 : oy;
            double oz2 = useJLoc ? 0.0 : oz;

            try
            {
                if (spring.TranslationX != 0) DrawSpringZigZag(ox2, oy2, oz2, -1, 0, 0);
                if (spring.RotationX != 0) DrawSpringZigZag(ox2, oy2, oz2, 1, 0, 0);
                if (spring.TranslationY != 0) DrawSpringZigZag(ox2, oy2, oz2, 0, -1, 0);
                if (spring.RotationY != 0) DrawSpringZigZag(ox2, oy2, oz2, 0, 1, 0);
                if (spring.TranslationZ != 0) DrawSpringZigZag(ox2, oy2, oz2, 0, 0, -1);
                if (spring.RotationZ != 0) DrawSpringZigZag(ox2, oy2, oz2, 0, 0, 1);
            }
            finally
            {
                EndJointLocalOrient();
            }

            // Re-enables lighting only under the same condition Draw used to enable it, so the
            // rest of the pass keeps the intended lighting state.
            if (MainClass.LitSurfaces && !GlAnalysisDiagram.IsActive)
            {
                Gl.glEnable(Gl.GL_LIGHTING);
                Gl.glEnable(Gl.GL_COLOR_MATERIAL);
            }
        }

        /// <summary>
        /// Line strip of 7 vertices reaching 0.42 along the direction, with odd steps nudged 0.04
        /// in X and Y by sign; e.g. direction (0,0,-1) gives d0 = +0.04, d1 = -0.04 on steps 1, 3
        /// and 5, and no offset is ever added to Z.
        /// </summary>
        private static void DrawSpringZigZag(double x, double y, double z, double dx, double dy, double dz)
        {
            // Draw a zig-zag line segment: 6 points along the direction, with a small perpendicular deflection.
            Gl.glBegin(Gl.GL_LINE_STRIP);
            glVertexAms((float)x, (float)y, (float)z);
            for (int i = 1; i <= 6; i++)
            {
                double t = i * 0.07;
                double d0 = (i % 2 == 0) ? 0.0 : 0.04 * Math.Sign(dx == 0 ? (dy == 0 ? 1 : dy) : dx);
                double d1 = (i % 2 == 0) ? 0.0 : 0.04 * Math.Sign(dy == 0 ? (dz == 0 ? 1 : dz) : dy);
                glVertexAms((float)(x + dx * t + d0), (float)(y + dy * t + d1), (float)(z + dz * t));
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Normals get the triad rotation without the origin, then the same axis swap as vertices.
        /// </summary>
        private static void glNormalAms(float nx, float ny, float nz)
        {
            if (_mapLocal)
            {
                double amsNx = _a1x * nx + _a2x * ny + _a3x * nz;
                double amsNy = _a1y * nx + _a2y * ny + _a3y * nz;
                double amsNz = _a1z * nx + _a2z * ny + _a3z * nz;
                Gl.glNormal3f((float)amsNx, (float)amsNz, (float)(-amsNy));
            }
            else
                Gl.glNormal3f(nx, nz, -ny);
        }

        /// <summary>Vertex with AMS geometry in (X right, Y into scene, Z up) space before display mapping.</summary>
        private static void glVertexAms(float amsX, float amsY, float amsZ)
        {
            // Local mapping: world = origin + a1*x + a2*y + a3*z, then sent as display (x, z, -y).
            if (_mapLocal)
            {
                double wx = _ox + _a1x * amsX + _a2x * amsY + _a3x * amsZ;
                double wy = _oy + _a1y * amsX + _a2y * amsY + _a3y * amsZ;
                double wz = _oz + _a1z * amsX + _a2z * amsY + _a3z * amsZ;
                Gl.glVertex3f((float)wx, (float)wz, (float)(-wy));
            }
            else
                Gl.glVertex3f(amsX, amsZ, -amsY);
        }
    }
}
