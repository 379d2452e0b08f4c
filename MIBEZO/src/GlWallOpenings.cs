/*
 * Draws a red outline for every opening in WallOpeningStore over the 3D scene. The pass is skipped
 * when there are no openings or when analysis diagrams are being drawn. An opening with a nonzero
 * HostId whose host is found is traced on that host's corners; any other opening falls back to its
 * wall shell, which must be type 2 and visible. Each outline is drawn on the wall plane and, when
 * a normal can be built, drawn again shifted by RimOffset in both directions along the normal, so
 * copies lie on each side of the plane. Depth testing is on but depth writes are off, so outlines
 * do not hide later geometry.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Wall opening outlines — drawn after shells, same frame as Render3d.</summary>
    internal static class GlWallOpenings
    {
        /// <summary>
        /// Shift along the unit normal, in OpenGL units, for the two extra outlines.
        /// </summary>
        private const double RimOffset = 0.012;

        public static void Draw()
        {
            if (!WallOpeningStore.HasAny()) return;
            if (Myglobals.IfAnalysis == 1 && Myglobals.DrawDiagram != 0) return;

            bool attribPushed = false;
            try
            {
                Tao.OpenGl.Gl.glPushAttrib(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_ENABLE_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT | Tao.OpenGl.Gl.GL_LINE_BIT);
                attribPushed = true;
                Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_LIGHTING);
                Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
                Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
                // Outlines are depth-tested against the walls but write no depth.
                Tao.OpenGl.Gl.glDepthMask(0);
                Tao.OpenGl.Gl.glColor3f(0.78f, 0.12f, 0.12f);
                Tao.OpenGl.Gl.glLineWidth(2f);

                foreach (var o in WallOpeningStore.Items)
                {
                    WallOpeningStore.WallHost host;
                    // A nonzero HostId whose host cannot be found falls through to the shell-index
                    // path below.
                    if (o.HostId != 0 && WallOpeningStore.TryGetHost(o.HostId, out host))
                    {
                        double gx;
                        double gy;
                        double gz;
                        bool has = TryHostNormalGl(host, out gx, out gy, out gz);
                        DrawHostRim(host, o.U0, o.V0, o.U1, o.V1, 0, 0, 0);
                        // Without a usable normal, only the in-plane outline is drawn.
                        if (!has) continue;
                        DrawHostRim(host, o.U0, o.V0, o.U1, o.V1,
                            gx * RimOffset, gy * RimOffset, gz * RimOffset);
                        DrawHostRim(host, o.U0, o.V0, o.U1, o.V1,
                            -gx * RimOffset, -gy * RimOffset, -gz * RimOffset);
                        continue;
                    }

                    int shell = o.ShellIndex;
                    if (shell < 1) continue;
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellType(shell) != 2) continue;
                    if (MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellVisible(shell) != 0) continue;

                    double nx;
                    double ny;
                    double nz;
                    bool front = TryWallNormalGl(shell, out nx, out ny, out nz);
                    DrawRim(shell, o.U0, o.V0, o.U1, o.V1, 0, 0, 0);
                    if (!front) continue;
                    DrawRim(shell, o.U0, o.V0, o.U1, o.V1, nx * RimOffset, ny * RimOffset, nz * RimOffset);
                    DrawRim(shell, o.U0, o.V0, o.U1, o.V1, -nx * RimOffset, -ny * RimOffset, -nz * RimOffset);
                }
            }
            finally
            {
                if (attribPushed)
                {
                    // The depth mask is set back to 1 before the pop, which also restores the
                    // pushed depth state.
                    try { Tao.OpenGl.Gl.glDepthMask(1); } catch { }
                    try { Tao.OpenGl.Gl.glPopAttrib(); } catch { }
                }
            }
        }

        private static void DrawRim(int shell, double u0, double v0, double u1, double v1,
            double ox, double oy, double oz)
        {
            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_LINE_LOOP);
            EmitPt(shell, u0, v0, ox, oy, oz);
            EmitPt(shell, u1, v0, ox, oy, oz);
            EmitPt(shell, u1, v1, ox, oy, oz);
            EmitPt(shell, u0, v1, ox, oy, oz);
            Tao.OpenGl.Gl.glEnd();
        }

        /// <summary>
        /// Closes the loop over the four corners in the order (u0,v0), (u1,v0), (u1,v1), (u0,v1),
        /// each placed by CornerOnHost.
        /// </summary>
        private static void DrawHostRim(WallOpeningStore.WallHost host, double u0, double v0, double u1, double v1,
            double ox, double oy, double oz)
        {
            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_LINE_LOOP);
            EmitHost(host, u0, v0, ox, oy, oz);
            EmitHost(host, u1, v0, ox, oy, oz);
            EmitHost(host, u1, v1, ox, oy, oz);
            EmitHost(host, u0, v1, ox, oy, oz);
            Tao.OpenGl.Gl.glEnd();
        }

        /// <summary>
        /// The offset is added after the (x, z, -y) mapping, so it must already be in OpenGL axes;
        /// this is why the normal helpers convert their result.
        /// </summary>
        private static void EmitHost(WallOpeningStore.WallHost host, double u, double v,
            double ox, double oy, double oz)
        {
            double px;
            double py;
            double pz;
            MIBEZO.Analysis.WallOpeningGeometry.CornerOnHost(host, u, v, out px, out py, out pz);
            Tao.OpenGl.Gl.glVertex3d(px + ox, pz + oy, -py + oz);
        }

        /// <summary>
        /// The normal is the cross product (P3 - P2) × (P1 - P2), normalized and then mapped to
        /// OpenGL as (x, z, -y). Example: with P2 at the origin, P3 = (1, 0, 0) and P1 = (0, 0, 1),
        /// the product is (0, -1, 0), which becomes GL (0, 0, 1). A null host or nearly collinear
        /// corners (length below 1e-12) return false. The sign does not matter because both offsets
        /// are drawn.
        /// </summary>
        private static bool TryHostNormalGl(WallOpeningStore.WallHost host,
            out double gx, out double gy, out double gz)
        {
            gx = gy = gz = 0;
            if (host == null) return false;
            double ax = host.X3 - host.X2;
            double ay = host.Y3 - host.Y2;
            double az = host.Z3 - host.Z2;
            double bx = host.X1 - host.X2;
            double by = host.Y1 - host.Y2;
            double bz = host.Z1 - host.Z2;
            double cx = ay * bz - az * by;
            double cy = az * bx - ax * bz;
            double cz = ax * by - ay * bx;
            double len = Math.Sqrt(cx * cx + cy * cy + cz * cz);
            if (len < 1e-12) return false;
            cx /= len; cy /= len; cz /= len;
            gx = cx;
            gy = cz;
            gz = -cy;
            return true;
        }

        private static void EmitPt(int shell, double u, double v,
            double ox, double oy, double oz)
        {
            double px;
            double py;
            double pz;
            MIBEZO.Analysis.WallOpeningGeometry.CornerAms(shell, u, v, out px, out py, out pz);
            Tao.OpenGl.Gl.glVertex3d(px + ox, pz + oy, -py + oz);
        }

        /// <summary>
        /// Uses the same construction on the shell's corners as (P2 - P1) × (P4 - P1). It fails
        /// when the corners cannot be read or the two edges are parallel.
        /// </summary>
        private static bool TryWallNormalGl(int shell, out double gx, out double gy, out double gz)
        {
            gx = gy = gz = 0;
            double x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4;
            if (!MIBEZO.Analysis.WallOpeningGeometry.TryGetWallCorners(shell,
                    out x1, out y1, out z1, out x2, out y2, out z2,
                    out x3, out y3, out z3, out x4, out y4, out z4))
                return false;

            double ax = x2 - x1;
            double ay = y2 - y1;
            double az = z2 - z1;
            double bx = x4 - x1;
            double by = y4 - y1;
            double bz = z4 - z1;
            double px = ay * bz - az * by;
            double py = az * bx - ax * bz;
            double pz = ax * by - ay * bx;
            double len = Math.Sqrt(px * px + py * py + pz * pz);
            if (len < 1e-12) return false;
            px /= len; py /= len; pz /= len;
            gx = px;
            gy = pz;
            gz = -py;
            return true;
        }
    }
}
