/*
 * Draws slab openings as blue wireframe outlines in the 3D view. Draw walks every stored opening
 * and resolves it either through its own host quad or through an analysis shell. Each rim routine
 * maps the opening's (u,v) points to model coordinates and emits them as one closed line loop.
 * Model (x, y, z) is sent to GL as (x, z, -y), and normals get the same swap, so the extra copies
 * drawn just off the slab follow its face. GL state is saved before drawing and restored afterward
 * even if a call throws.
 */
using Tao.OpenGl;

namespace MIBEZO
{
    /// <summary>
    /// 3D wireframe rims for slab openings (draped on slab plane).
    /// </summary>
    internal static class GlSlabOpenings
    {
        /// <summary>Small normal offset so rims are not z-fought against the slab face.</summary>
        private const double RimOffset = 0.012;

        public static void Draw()
        {
            // Nothing is drawn when there are no openings, or in analysis mode while a result
            // diagram is shown.
            if (!Core.Model.SlabOpeningStore.HasAny()) return;
            if (Myglobals.IfAnalysis == 1 && Myglobals.DrawDiagram != 0) return;

            // Records whether glPushAttrib ran, so the finally block pops only after a matching
            // push.
            bool attrPushed = false;
            try
            {
                Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_LINE_BIT | Gl.GL_DEPTH_BUFFER_BIT);
                attrPushed = true;
                Gl.glDisable(Gl.GL_LIGHTING);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                // Depth testing stays on so rims hide behind nearer geometry, but depth writes are
                // off so the lines do not occlude anything drawn later.
                Gl.glDepthMask(Gl.GL_FALSE);
                Gl.glColor3f(0.12f, 0.35f, 0.85f);
                Gl.glLineWidth(2f);

                foreach (Core.Model.SlabOpeningStore.SlabOpening o in Core.Model.SlabOpeningStore.Items)
                {
                    Core.Model.SlabOpeningStore.SlabHost host;
                    // A host-based opening takes priority; one whose host id is zero or not found
                    // falls through to the shell path below.
                    if (o.HostId != 0 && Core.Model.SlabOpeningStore.TryGetHost(o.HostId, out host))
                    {
                        double gx, gy, gz;
                        bool hasN = TryHostNormalGl(host, out gx, out gy, out gz);
                        // The rim is drawn once on the slab plane. With a usable normal it is
                        // drawn twice more, shifted 0.012 along the normal and against it, so one
                        // copy stays visible from either side of the face.
                        DrawHostOpeningRim(host, o, 0, 0, 0);
                        if (!hasN) continue;
                        DrawHostOpeningRim(host, o, gx * RimOffset, gy * RimOffset, gz * RimOffset);
                        DrawHostOpeningRim(host, o, -gx * RimOffset, -gy * RimOffset, -gz * RimOffset);
                        continue;
                    }

                    int shell = o.ShellIndex;
                    // On the shell path, only shells numbered from 1, of type 1 and with a
                    // visibility value of 0 get a rim.
                    if (shell < 1) continue;
                    if (Core.Model.StructuralModelAnalysisBridge.GetShellType(shell) != 1) continue;
                    if (Core.Model.StructuralModelAnalysisBridge.GetShellVisible(shell) != 0) continue;
                    double nx, ny, nz;
                    bool hasSlabN = TrySlabNormalGl(shell, out nx, out ny, out nz);
                    DrawOpeningRim(shell, o, 0, 0, 0);
                    if (!hasSlabN) continue;
                    DrawOpeningRim(shell, o, nx * RimOffset, ny * RimOffset, nz * RimOffset);
                    DrawOpeningRim(shell, o, -nx * RimOffset, -ny * RimOffset, -nz * RimOffset);
                }
            }
            finally
            {
                if (attrPushed)
                {
                    // Each restore call has its own try, so one failing GL call cannot skip the
                    // other or escape the finally.
                    try { Gl.glDepthMask(Gl.GL_TRUE); } catch { }
                    try { Gl.glPopAttrib(); } catch { }
                }
            }
        }

        private static void DrawHostOpeningRim(
            Core.Model.SlabOpeningStore.SlabHost host,
            Core.Model.SlabOpeningStore.SlabOpening o, double ox, double oy, double oz)
        {
            Gl.glBegin(Gl.GL_LINE_LOOP);
            // A polygon opening emits its PolyU/PolyV points in order, indexed up to PolyU's
            // length, so PolyV must be at least as long. Otherwise the four corners of the
            // (U0,V0)-(U1,V1) rectangle are emitted, and GL_LINE_LOOP closes the outline.
            if (o.HasPolygon)
            {
                for (int i = 0; i < o.PolyU.Length; i++)
                    EmitHostPt(host, o.PolyU[i], o.PolyV[i], ox, oy, oz);
            }
            else
            {
                EmitHostPt(host, o.U0, o.V0, ox, oy, oz);
                EmitHostPt(host, o.U1, o.V0, ox, oy, oz);
                EmitHostPt(host, o.U1, o.V1, ox, oy, oz);
                EmitHostPt(host, o.U0, o.V1, ox, oy, oz);
            }
            Gl.glEnd();
        }

        private static void EmitHostPt(Core.Model.SlabOpeningStore.SlabHost host,
            double u, double v, double ox, double oy, double oz)
        {
            double x, y, z;
            Analysis.SlabOpeningGeometry.CornerOnHost(host, u, v, out x, out y, out z);
            // The offset is added after the model-to-GL swap, so it must already be in GL axes, as
            // TryHostNormalGl returns it.
            Gl.glVertex3d(x + ox, z + oy, -y + oz);
        }

        private static bool TryHostNormalGl(
            Core.Model.SlabOpeningStore.SlabHost host,
            out double gx, out double gy, out double gz)
        {
            gx = gy = gz = 0;
            if (host == null) return false;
            // The host normal is cross(P2-P1, P4-P1). For example, P1=(0,0,0), P2=(1,0,0) and
            // P4=(0,1,0) give (0,0,1), which becomes GL (0,1,0).
            double ax = host.X2 - host.X1, ay = host.Y2 - host.Y1, az = host.Z2 - host.Z1;
            double bx = host.X4 - host.X1, by = host.Y4 - host.Y1, bz = host.Z4 - host.Z1;
            double nx = ay * bz - az * by;
            double ny = az * bx - ax * bz;
            double nz = ax * by - ay * bx;
            double nlen = System.Math.Sqrt(nx * nx + ny * ny + nz * nz);
            // Coincident or collinear host corners give a near-zero length; returning false leaves
            // only the on-plane rim.
            if (nlen < 1e-12) return false;
            nx /= nlen; ny /= nlen; nz /= nlen;
            gx = nx;
            gy = nz;
            gz = -ny;
            return true;
        }

        private static void DrawOpeningRim(int shell, Core.Model.SlabOpeningStore.SlabOpening o,
            double ox, double oy, double oz)
        {
            Gl.glBegin(Gl.GL_LINE_LOOP);
            if (o.HasPolygon)
            {
                for (int i = 0; i < o.PolyU.Length; i++)
                    EmitPt(shell, o.PolyU[i], o.PolyV[i], ox, oy, oz);
            }
            else
            {
                EmitPt(shell, o.U0, o.V0, ox, oy, oz);
                EmitPt(shell, o.U1, o.V0, ox, oy, oz);
                EmitPt(shell, o.U1, o.V1, ox, oy, oz);
                EmitPt(shell, o.U0, o.V1, ox, oy, oz);
            }
            Gl.glEnd();
        }

        private static void EmitPt(int shell, double u, double v, double ox, double oy, double oz)
        {
            double x, y, z;
            Analysis.SlabOpeningGeometry.CornerAms(shell, u, v, out x, out y, out z);
            Gl.glVertex3d(x + ox, z + oy, -y + oz);
        }

        private static bool TrySlabNormalGl(int shell, out double gx, out double gy, out double gz)
        {
            gx = gy = gz = 0;
            double ax, ay, az, bx, by, bz, nx, ny, nz, nlen;
            if (!Analysis.SlabOpeningGeometry.TryGetSlabBasis(shell,
                    out ax, out ay, out az, out bx, out by, out bz, out nx, out ny, out nz))
                return false;
            // The normal used is the cross product of the second basis vector and the third vector
            // returned by TryGetSlabBasis, normalized and then swapped into GL axes like the host
            // normal.
            double cx = by * nz - bz * ny;
            double cy = bz * nx - bx * nz;
            double cz = bx * ny - by * nx;
            nlen = System.Math.Sqrt(cx * cx + cy * cy + cz * cz);
            // Returns false when no basis is available or the cross product collapses, which
            // limits the rim to the single unshifted loop.
            if (nlen < 1e-12) return false;
            cx /= nlen; cy /= nlen; cz /= nlen;
            gx = cx;
            gy = cz;
            gz = -cy;
            return true;
        }
    }
}
