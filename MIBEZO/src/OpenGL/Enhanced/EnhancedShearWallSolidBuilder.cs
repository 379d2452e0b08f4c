/*
 * Builds wall shell geometry into an EnhancedArchMesh as Slab-material triangles. EmitAll walks
 * shells 1 to GetShellCount and hands each one to EmitOne, which keeps only type-2 shells whose
 * visible flag is 0. When a shell has openings, EmitOpenedWall tries to build the panel from a
 * (u,v) station grid. Each grid point is evaluated through At and offset along the wall normal
 * that TryWallFrame derives. If that returns false, EmitOne falls back to the shell's SurfaceShell
 * faces. Both paths write vertices, triangles and feature-edge marks into the one mesh passed in.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Analysis;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.GeometryCore;

namespace MIBEZO.OpenGL.Enhanced
{
    /// <summary>
    /// Emits wall shells as Slab geometry:
    ///  * no opening  : the shell's surface faces (quads directly, other polygons tessellated);
    ///  * N openings  : a rectilinear grid over the element ends and the opening station
    ///                  boundaries; every cell not covered by an opening is emitted (two faces
    ///                  offset by half the wall thickness, or one flat face for zero thickness),
    ///                  followed by jamb faces along every opening side and the outer border.
    /// Grid corners are evaluated with CornerAms.
    /// </summary>
    internal static class EnhancedShearWallSolidBuilder
    {
        /// <summary>
        /// Shell indices are 1-based, so the loop runs from 1 through the count inclusive. A null
        /// mesh emits nothing.
        /// </summary>
        internal static void EmitAll(EnhancedArchMesh mesh)
        {
            if (mesh == null) return;
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            for (int shell = 1; shell <= shellCount; shell++)
                EmitOne(mesh, shell);
        }

        /// <summary>
        /// Returns without output for a null mesh, a non-positive index, a shell whose type is not
        /// 2, or a shell whose visible flag is non-zero.
        /// </summary>
        internal static void EmitOne(EnhancedArchMesh mesh, int shellIndex)
        {
            if (mesh == null) return;
            if (shellIndex <= 0) return;
            if (StructuralModelAnalysisBridge.GetShellType(shellIndex) != 2) return;     // walls only
            if (StructuralModelAnalysisBridge.GetShellVisible(shellIndex) != 0) return;

            // On success the opened-wall path replaces the surface faces entirely. On false
            // (degenerate frame or no cell left) execution continues into the surface loop below,
            // so a wall is never emitted by both paths.
            if (WallOpeningStore.HasAnyForShell(shellIndex))
            {
                if (EmitOpenedWall(mesh, shellIndex)) return;   // full panel, one Slab material
            }

            // Scans all SurfaceShell entries from 1 and keeps those owned by this shell, of type
            // 2, with visible flag 0 and with at least three points. Every skip branch advances
            // surface itself, or the while loop would not end.
            int surface = 1;
            while (surface <= SurfaceShell.Number)
            {
                if (SurfaceShell.InShell[surface] != shellIndex)
                {
                    surface++;
                    continue;
                }
                if (SurfaceShell.Type[surface] != 2 || SurfaceShell.Visible[surface] != 0)
                {
                    surface++;
                    continue;
                }
                int pointCount = SurfaceShell.PointNumbers[surface];
                if (pointCount < 3)
                {
                    surface++;
                    continue;
                }
                // Four-point faces become two triangles with their outline marked. Other polygons
                // go through PlanarTessellator, and their triangles get no feature edges.
                if (pointCount == 4)
                {
                    EmitQuad(mesh, shellIndex,
                        SurfaceShell.XReal[surface, 1], SurfaceShell.YReal[surface, 1], SurfaceShell.ZReal[surface, 1],
                        SurfaceShell.XReal[surface, 2], SurfaceShell.YReal[surface, 2], SurfaceShell.ZReal[surface, 2],
                        SurfaceShell.XReal[surface, 3], SurfaceShell.YReal[surface, 3], SurfaceShell.ZReal[surface, 3],
                        SurfaceShell.XReal[surface, 4], SurfaceShell.YReal[surface, 4], SurfaceShell.ZReal[surface, 4]);
                }
                else
                {
                    List<GeometryPoint3> ring = new List<GeometryPoint3>(pointCount);
                    for (int p = 1; p <= pointCount; p++)
                    {
                        ring.Add(new GeometryPoint3(
                            SurfaceShell.XReal[surface, p],
                            SurfaceShell.YReal[surface, p],
                            SurfaceShell.ZReal[surface, p]));
                    }
                    foreach (GeometryTriangle tri in PlanarTessellator.Tessellate(ring))
                    {
                        int a = mesh.Vertex(tri.A.X, tri.A.Y, tri.A.Z);
                        int b = mesh.Vertex(tri.B.X, tri.B.Y, tri.B.Z);
                        int c = mesh.Vertex(tri.C.X, tri.C.Y, tri.C.Z);
                        mesh.Triangle(EnhancedArchMaterial.Slab, a, b, c, shellIndex);
                    }
                }
                surface++;
            }
        }

        /// <summary>
        /// Splits the quad along the 1–3 diagonal into triangles (1,2,3) and (1,3,4), then marks
        /// only the four outer edges, so the diagonal stays unmarked.
        /// </summary>
        private static void EmitQuad(EnhancedArchMesh mesh, int owner,
            double x1, double y1, double z1, double x2, double y2, double z2,
            double x3, double y3, double z3, double x4, double y4, double z4)
        {
            int ix1 = mesh.Vertex(x1, y1, z1);
            int ix2 = mesh.Vertex(x2, y2, z2);
            int ix3 = mesh.Vertex(x3, y3, z3);
            int ix4 = mesh.Vertex(x4, y4, z4);
            mesh.Triangle(EnhancedArchMaterial.Slab, ix1, ix2, ix3, owner);
            mesh.Triangle(EnhancedArchMaterial.Slab, ix1, ix3, ix4, owner);
            mesh.MarkFeatureEdge(ix1, ix2);
            mesh.MarkFeatureEdge(ix2, ix3);
            mesh.MarkFeatureEdge(ix3, ix4);
            mesh.MarkFeatureEdge(ix4, ix1);
        }

        // ---- opened wall ------------------------------------------------------------

        /// <summary>
        /// Builds the wall around its openings. Returns false when the wall frame is degenerate
        /// or no cell remains, so the caller falls back to the plain surface faces.
        /// </summary>
        private static bool EmitOpenedWall(EnhancedArchMesh mesh, int shell)
        {
            // n, e and h receive the wall's unit normal, the unit direction from corner 1 to
            // corner 2 (along u), and the unit direction from corner 1 to corner 4 (along v).
            double nx, ny, nz, ex, ey, ez, hx, hy, hz;
            if (!TryWallFrame(shell, out nx, out ny, out nz, out ex, out ey, out ez,
                    out hx, out hy, out hz))
            {
                return false;
            }

            // A missing section or a non-positive thickness gives 0. That selects the single flat
            // face path below instead of two offset faces plus jambs.
            double thickness = WallThickness(shell);
            double half = thickness * 0.5;
            // This shell offset is added by At to every grid point.
            double dx = StructuralModelAnalysisBridge.GetShellDX(shell);
            double dy = StructuralModelAnalysisBridge.GetShellDY(shell);
            double dz = StructuralModelAnalysisBridge.GetShellDZ(shell);

            // 1D station grid along both axes: element ends plus every opening edge.
            List<double> uStations = new List<double>(); uStations.Add(0.0); uStations.Add(1.0);
            List<double> vStations = new List<double>(); vStations.Add(0.0); vStations.Add(1.0);
            // Each opening contributes its four edges, clamped to [0,1] by AddStation. For
            // example, one opening with U0=0.3, U1=0.6, V0=0 and V1=0.7 yields u stations {0, 0.3,
            // 0.6, 1} and v stations {0, 0.7, 1}, because V0 matches the existing 0.
            foreach (WallOpeningStore.WallOpening opening in WallOpeningStore.ForShell(shell))
            {
                if (opening == null) continue;
                AddStation(uStations, opening.U0);
                AddStation(uStations, opening.U1);
                AddStation(vStations, opening.V0);
                AddStation(vStations, opening.V1);
            }
            // Sorting must come first, because Dedup compares only neighbours and relies on
            // ascending order.
            uStations.Sort();
            vStations.Sort();
            Dedup(uStations);
            Dedup(vStations);
            if (uStations.Count < 2 || vStations.Count < 2) return false;

            // Emit every grid cell that is not covered by an opening.
            bool built = false;
            // Cells are the rectangles between consecutive stations. The example above gives 3 × 2
            // = 6 cells; the one centred at (0.45, 0.35) is skipped when ContainsUv reports it
            // inside the opening, leaving 5.
            for (int ui = 0; ui < uStations.Count - 1; ui++)
            {
                for (int vi = 0; vi < vStations.Count - 1; vi++)
                {
                    double u0 = uStations[ui];
                    double u1 = uStations[ui + 1];
                    double v0 = vStations[vi];
                    double v1 = vStations[vi + 1];
                    // Slivers narrower than 1e-6 in either direction are skipped.
                    if (u1 - u0 < 1e-6 || v1 - v0 < 1e-6) continue;

                    // Decided on the cell centre: a cell inside an opening is skipped.
                    double cu = 0.5 * (u0 + u1);
                    double cv = 0.5 * (v0 + v1);
                    // Because every opening edge is a station line, a grid cell lies either wholly
                    // inside or wholly outside each U0..U1 × V0..V1 rectangle. Testing only the
                    // centre is therefore enough.
                    if (WallOpeningStore.ContainsUv(shell, cu, cv)) continue;

                    // The corners run (u0,v0), (u1,v0), (u1,v1), (u0,v1) around the cell, which is
                    // the a-b-c-d order EmitOriented splits into triangles.
                    P3 p0 = At(shell, u0, v0, dx, dy, dz);
                    P3 p1 = At(shell, u1, v0, dx, dy, dz);
                    P3 p2 = At(shell, u1, v1, dx, dy, dz);
                    P3 p3 = At(shell, u0, v1, dx, dy, dz);

                    // Below 1e-6 half-thickness, one face is emitted facing +n. Otherwise the cell
                    // is copied half a thickness to each side, with the +n copy facing +n and the
                    // -n copy facing -n, so both outer faces point away from the wall's
                    // mid-surface.
                    if (half < 1e-6)
                    {
                        EmitOriented(mesh, shell, p0, p1, p2, p3, nx, ny, nz, markBoundary: false);
                    }
                    else
                    {
                        EmitOriented(mesh, shell,
                            Shift(p0, nx, ny, nz, half), Shift(p1, nx, ny, nz, half),
                            Shift(p2, nx, ny, nz, half), Shift(p3, nx, ny, nz, half),
                            nx, ny, nz, markBoundary: false);
                        EmitOriented(mesh, shell,
                            Shift(p0, nx, ny, nz, -half), Shift(p1, nx, ny, nz, -half),
                            Shift(p2, nx, ny, nz, -half), Shift(p3, nx, ny, nz, -half),
                            -nx, -ny, -nz, markBoundary: false);
                    }
                    built = true;
                }
            }
            // If no cell was emitted, for example because openings cover the whole panel, false
            // sends EmitOne back to the surface faces.
            if (!built) return false;

            // Zero thickness: mark the outer loop and every opening rectangle as feature edges.
            if (half < 1e-6)
            {
                // With no thickness there are no jambs, so the panel border and each opening
                // outline are marked on the single face instead. They use the same At points as
                // the cells.
                MarkLoop(mesh, shell, 0, 0, 1, 0, 1, 1, 0, 1, dx, dy, dz, 0.0);
                foreach (WallOpeningStore.WallOpening opening in WallOpeningStore.ForShell(shell))
                {
                    if (opening == null) continue;
                    MarkLoop(mesh, shell,
                        opening.U0, opening.V0, opening.U1, opening.V0,
                        opening.U1, opening.V1, opening.U0, opening.V1, dx, dy, dz, 0.0);
                }
                return true;
            }

            // Jambs along every opening side, then along the outer border.
            foreach (WallOpeningStore.WallOpening opening in WallOpeningStore.ForShell(shell))
            {
                if (opening == null) continue;
                // Each opening side gets a jamb quad spanning the thickness, with its normal
                // pointing into the opening: +h at the bottom edge (V0), -h at the top (V1), +e at
                // the left (U0), -e at the right (U1).
                EmitJamb(mesh, shell, opening.U0, opening.V0, opening.U1, opening.V0,
                    dx, dy, dz, nx, ny, nz, half, +hx, +hy, +hz);
                EmitJamb(mesh, shell, opening.U1, opening.V1, opening.U0, opening.V1,
                    dx, dy, dz, nx, ny, nz, half, -hx, -hy, -hz);
                EmitJamb(mesh, shell, opening.U0, opening.V1, opening.U0, opening.V0,
                    dx, dy, dz, nx, ny, nz, half, +ex, +ey, +ez);
                EmitJamb(mesh, shell, opening.U1, opening.V0, opening.U1, opening.V1,
                    dx, dy, dz, nx, ny, nz, half, -ex, -ey, -ez);
            }
            // The border jambs take normals opposite to the opening jambs: -h on the v=0 edge, +h
            // on v=1, -e on u=0 and +e on u=1. This makes them face out of the panel rather than
            // into a hole.
            EmitJamb(mesh, shell, 0, 0, 1, 0, dx, dy, dz, nx, ny, nz, half, -hx, -hy, -hz);
            EmitJamb(mesh, shell, 1, 1, 0, 1, dx, dy, dz, nx, ny, nz, half, +hx, +hy, +hz);
            EmitJamb(mesh, shell, 0, 1, 0, 0, dx, dy, dz, nx, ny, nz, half, -ex, -ey, -ez);
            EmitJamb(mesh, shell, 1, 0, 1, 1, dx, dy, dz, nx, ny, nz, half, +ex, +ey, +ez);
            return true;
        }

        /// <summary>
        /// Takes the mid-surface edge (u0,v0)–(u1,v1) and shifts its two ends by +half and -half
        /// along n. The result is a quad across the wall thickness, turned to face (wantX, wantY,
        /// wantZ), with all four edges marked.
        /// </summary>
        private static void EmitJamb(EnhancedArchMesh mesh, int shell,
            double u0, double v0, double u1, double v1, double dx, double dy, double dz,
            double nx, double ny, double nz, double half, double wantX, double wantY, double wantZ)
        {
            P3 a = At(shell, u0, v0, dx, dy, dz);
            P3 b = At(shell, u1, v1, dx, dy, dz);
            EmitOriented(mesh, shell,
                Shift(a, nx, ny, nz, half), Shift(b, nx, ny, nz, half),
                Shift(b, nx, ny, nz, -half), Shift(a, nx, ny, nz, -half),
                wantX, wantY, wantZ, markBoundary: true);
        }

        private static void MarkLoop(EnhancedArchMesh mesh, int shell,
            double u0, double v0, double u1, double v1, double u2, double v2,
            double u3, double v3, double dx, double dy, double dz, double half)
        {
            MarkEdge(mesh, shell, u0, v0, u1, v1, dx, dy, dz, half);
            MarkEdge(mesh, shell, u1, v1, u2, v2, dx, dy, dz, half);
            MarkEdge(mesh, shell, u2, v2, u3, v3, dx, dy, dz, half);
            MarkEdge(mesh, shell, u3, v3, u0, v0, dx, dy, dz, half);
        }

        private static void MarkEdge(EnhancedArchMesh mesh, int shell,
            double u0, double v0, double u1, double v1, double dx, double dy, double dz, double half)
        {
            // Marks the edge between the mid-surface points of (u0,v0) and (u1,v1), using the same
            // At evaluation as the cells.
            P3 a = At(shell, u0, v0, dx, dy, dz);
            P3 b = At(shell, u1, v1, dx, dy, dz);
            int ia = mesh.Vertex(a.X, a.Y, a.Z);
            int ib = mesh.Vertex(b.X, b.Y, b.Z);
            mesh.MarkFeatureEdge(ia, ib);
        }

        /// <summary>
        /// Evaluates (u,v) with WallOpeningGeometry.CornerAms and adds the shell offset. Every
        /// cell, jamb and edge point passes through here, so they share corner positions.
        /// </summary>
        private static P3 At(int shell, double u, double v, double dx, double dy, double dz)
        {
            double x, y, z;
            WallOpeningGeometry.CornerAms(shell, u, v, out x, out y, out z);
            return new P3 { X = x + dx, Y = y + dy, Z = z + dz };
        }

        /// <summary>
        /// Moves p by d along (nx,ny,nz). Since n is unit length, d is a distance, so +half and
        /// -half together span the full thickness.
        /// </summary>
        private static P3 Shift(P3 p, double nx, double ny, double nz, double d)
        {
            return new P3 { X = p.X + nx * d, Y = p.Y + ny * d, Z = p.Z + nz * d };
        }

        /// <summary>
        /// Emits the quad as two triangles whose normal is oriented into the wanted direction
        /// by swapping the opposite corner pair; optionally marks its four edges.
        /// </summary>
        private static void EmitOriented(EnhancedArchMesh mesh, int owner,
            P3 a, P3 b, P3 c, P3 d,
            double wantX, double wantY, double wantZ, bool markBoundary)
        {
            // e1 = b−a and e2 = c−a. Their cross product (cx,cy,cz) is the normal that triangle
            // (a,b,c) has with the current winding.
            double e1x = b.X - a.X, e1y = b.Y - a.Y, e1z = b.Z - a.Z;
            double e2x = c.X - a.X, e2y = c.Y - a.Y, e2z = c.Z - a.Z;
            double cx = e1y * e2z - e1z * e2y;
            double cy = e1z * e2x - e1x * e2z;
            double cz = e1x * e2y - e1y * e2x;
            // A negative dot product means the quad faces away from the wanted direction. Swapping
            // b and d turns (a,b,c),(a,c,d) into (a,d,c),(a,c,b), reversing both windings.
            // Example: a=(0,0,0), b=(1,0,0), c=(1,1,0) gives a cross product of (0,0,1), so a want
            // of (0,0,-1) triggers the swap. A zero dot leaves the order unchanged.
            if (cx * wantX + cy * wantY + cz * wantZ < 0)
            {
                P3 swapTmp = b;
                b = d;
                d = swapTmp;
            }
            int ia = mesh.Vertex(a.X, a.Y, a.Z);
            int ib = mesh.Vertex(b.X, b.Y, b.Z);
            int ic = mesh.Vertex(c.X, c.Y, c.Z);
            int id = mesh.Vertex(d.X, d.Y, d.Z);
            mesh.Triangle(EnhancedArchMaterial.Slab, ia, ib, ic, owner);
            mesh.Triangle(EnhancedArchMaterial.Slab, ia, ic, id, owner);
            // Cells pass false so interior grid lines stay unmarked; jambs pass true.
            if (!markBoundary) return;
            mesh.MarkFeatureEdge(ia, ib);
            mesh.MarkFeatureEdge(ib, ic);
            mesh.MarkFeatureEdge(ic, id);
            mesh.MarkFeatureEdge(id, ia);
        }

        private static bool TryWallFrame(int shell,
            out double nx, out double ny, out double nz,
            out double ex, out double ey, out double ez,
            out double hx, out double hy, out double hz)
        {
            // Outputs are zeroed first so they are assigned on every false return, as C# requires
            // for out parameters.
            nx = ny = nz = ex = ey = ez = hx = hy = hz = 0.0;
            double p1x, p1y, p1z, p2x, p2y, p2z, p3x, p3y, p3z, p4x, p4y, p4z;
            if (!WallOpeningGeometry.TryGetWallCorners(shell, out p1x, out p1y, out p1z,
                    out p2x, out p2y, out p2z, out p3x, out p3y, out p3z, out p4x, out p4y, out p4z))
            {
                return false;
            }
            ex = p2x - p1x;
            ey = p2y - p1y;
            ez = p2z - p1z;
            hx = p4x - p1x;
            hy = p4y - p1y;
            hz = p4z - p1z;
            double el = Math.Sqrt(ex * ex + ey * ey + ez * ez);
            double hl = Math.Sqrt(hx * hx + hy * hy + hz * hz);
            // Fails when either side has zero length. The later nl test fails when e and h are
            // parallel. e and h need not be perpendicular; n is perpendicular to both. Example:
            // p1=(0,0,0), p2=(4,0,0), p4=(0,0,3) gives e=(1,0,0), h=(0,0,1) and n=(0,-1,0).
            if (el < 1e-9 || hl < 1e-9) return false;
            ex /= el; ey /= el; ez /= el;
            hx /= hl; hy /= hl; hz /= hl;
            nx = ey * hz - ez * hy;
            ny = ez * hx - ex * hz;
            nz = ex * hy - ey * hx;
            double nl = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            if (nl < 1e-12) return false;
            nx /= nl; ny /= nl; nz /= nl;
            return true;
        }

        private static double WallThickness(int shell)
        {
            int sectionIndex = StructuralModelAnalysisBridge.GetShellSection(shell);
            StructuralWall section;
            if (WallStoreAccess.TryGetWall(sectionIndex, out section) && section != null && section.Thickness > 0.0)
                return section.Thickness;
            return 0.0;
        }

        /// <summary>
        /// Clamps s into [0,1], so −0.2 becomes 0. It then adds s only if no existing station lies
        /// within 1e-6.
        /// </summary>
        private static void AddStation(List<double> list, double s)
        {
            if (s < 0.0) s = 0.0;
            if (s > 1.0) s = 1.0;
            for (int i = 0; i < list.Count; i++)
                if (Math.Abs(list[i] - s) <= 1e-6) return;
            list.Add(s);
        }

        /// <summary>
        /// Walks from the end so that RemoveAt does not shift indices still to be visited. Of two
        /// neighbours within 1e-6, the lower one stays.
        /// </summary>
        private static void Dedup(List<double> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
                if (Math.Abs(list[i] - list[i - 1]) <= 1e-6) list.RemoveAt(i);
        }

        /// <summary>
        /// A value type, so Shift and the swap in EmitOriented work on copies.
        /// </summary>
        private struct P3
        {
            public double X;
            public double Y;
            public double Z;
        }
    }
}
