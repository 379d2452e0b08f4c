/*
 * Turns a slab or footing shell into a closed solid of constant thickness. Emit checks the shell
 * type, visibility and point count, then gets the thickness. It builds the outline from the
 * shell's joints plus one shell offset and removes repeated points. TryOffsets and Offset then
 * make two copies of the outline shifted along its Newell normal. Both caps are tessellated with
 * opposite winding, and each outline segment becomes a wall quad with its four border edges
 * marked. TryBuildFaceLoops and TryGetThickness repeat the loop and thickness steps without
 * touching a mesh.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;
using MIBEZO.GeometryCore;

namespace MIBEZO.OpenGL.Enhanced
{
    /// <summary>
    /// Walled structural slabs/footings as closed solids of uniform thickness along a
    /// (possibly non-planar) outline. Slabs are offset by -t/2 and +t/2 along the outline
    /// normal; footings keep the outline as top face and hang down by t. Top and bottom
    /// faces are tessellated, side walls are quads with feature edges along their borders.
    /// </summary>
    internal static class EnhancedSlabSolidBuilder
    {
        /// <summary>
        /// Eps is both the merge distance in Same and the smallest normal length accepted by
        /// TryOffsets.
        /// </summary>
        private const double Eps = 1e-7;
        private const int ShellSlab = 1;
        private const int ShellFooting = 4;

        /// <summary>
        /// The success flag from Emit is discarded here.
        /// </summary>
        internal static void EmitOne(EnhancedArchMesh mesh, int shell) => Emit(mesh, shell);

        internal static bool Emit(EnhancedArchMesh mesh, int shell)
        {
            if (mesh == null || shell <= 0) return false;
            int shellType = StructuralModelAnalysisBridge.GetShellType(shell);
            if (shellType != ShellSlab &&
                shellType != ShellFooting) return false;
            // A visibility value other than zero means the shell is not drawn.
            if (StructuralModelAnalysisBridge.GetShellVisible(shell) != 0) return false;

            int np = StructuralModelAnalysisBridge.GetShellPointNumbers(shell);
            if (np < 3) return false;

            double thickness = 0.0;
            // Slabs take the thickness of their section; footings the effective footing thickness.
            int section = StructuralModelAnalysisBridge.GetShellSection(shell);
            if (shellType == ShellSlab)
            {
                MIBEZO.Classes.StructuralSlab slab;
                // If the slab section is not found, the thickness stays 0 and the shell is
                // rejected just below.
                if (SlabStoreAccess.TryGetSlab(section, out slab) && slab != null) thickness = slab.Thickness;
            }
            else
            {
                thickness = StructuralModelAnalysisBridge.EffectiveFootingThickness(shell);
            }
            if (thickness <= 1e-6) return false;

            // Every joint is shifted by the same DX/DY/DZ of the shell.
            double dx = StructuralModelAnalysisBridge.GetShellDX(shell);
            double dy = StructuralModelAnalysisBridge.GetShellDY(shell);
            double dz = StructuralModelAnalysisBridge.GetShellDZ(shell);
            List<GeometryPoint3> outline = new List<GeometryPoint3>(np);
            for (int j = 1; j <= np; j++)
            {
                // Point numbers start at 1 and map to joint numbers, whose coordinates are then
                // read.
                int jt = StructuralModelAnalysisBridge.GetShellJointNo(shell, j);
                outline.Add(new GeometryPoint3(
                    StructuralModelAnalysisBridge.GetX(jt) + dx,
                    StructuralModelAnalysisBridge.GetY(jt) + dy,
                    StructuralModelAnalysisBridge.GetZ(jt) + dz));
            }
            // Coinciding joints can leave fewer than three points, which encloses no area.
            Compact(outline);
            if (outline.Count < 3) return false;

            double ax, ay, az, tBottom, tTop;
            if (!TryOffsets(shellType, thickness, outline, out ax, out ay, out az, out tBottom, out tTop))
                return false;
            // bottom takes the t1 offset and top the t2 offset. For a footing whose normal was
            // flipped, t1 is 0 and the top list is the one below the outline.
            List<GeometryPoint3> bottom = Offset(outline, ax, ay, az, tBottom);
            List<GeometryPoint3> top = Offset(outline, ax, ay, az, tTop);

            foreach (GeometryTriangle tr in PlanarTessellator.Tessellate(top))
            {
                GeometryTriangle t = tr;
                int a = mesh.Vertex(t.A.X, t.A.Y, t.A.Z);
                int b = mesh.Vertex(t.B.X, t.B.Y, t.B.Z);
                int c = mesh.Vertex(t.C.X, t.C.Y, t.C.Z);
                mesh.Triangle(EnhancedArchMaterial.Slab, a, b, c, shell);
            }
            foreach (GeometryTriangle tr in PlanarTessellator.Tessellate(bottom))
            {
                GeometryTriangle t = tr;
                int a = mesh.Vertex(t.A.X, t.A.Y, t.A.Z);
                int b = mesh.Vertex(t.B.X, t.B.Y, t.B.Z);
                int c = mesh.Vertex(t.C.X, t.C.Y, t.C.Z);
                // The second cap is wound a, c, b, the reverse of the first, so the two caps face
                // opposite ways.
                mesh.Triangle(EnhancedArchMaterial.Slab, a, c, b, shell);
            }

            // Both loops have as many points as the outline, so j and k index matching corners. k
            // wraps so that the last wall closes the loop.
            int n = outline.Count;
            for (int j = 0; j < n; j++)
            {
                int k = (j + 1) % n;
                GeometryPoint3 t0 = bottom[j], t1 = bottom[k];
                GeometryPoint3 b1 = top[k], b0 = top[j];
                int tA = mesh.Vertex(t0.X, t0.Y, t0.Z);
                int tB = mesh.Vertex(t1.X, t1.Y, t1.Z);
                int bC = mesh.Vertex(b1.X, b1.Y, b1.Z);
                int bD = mesh.Vertex(b0.X, b0.Y, b0.Z);
                // Each wall is split along its tA–bC diagonal, which stays unmarked. Each vertical
                // edge is marked again by the neighbouring wall.
                mesh.Triangle(EnhancedArchMaterial.Slab, tA, tB, bC, shell);
                mesh.Triangle(EnhancedArchMaterial.Slab, tA, bC, bD, shell);
                mesh.MarkFeatureEdge(tA, tB);
                mesh.MarkFeatureEdge(bD, bC);
                mesh.MarkFeatureEdge(tA, bD);
                mesh.MarkFeatureEdge(tB, bC);
            }
            return true;
        }

        /// <summary>
        /// Builds the two offset face loops of a slab/footing outline without writing into a mesh.
        /// Returns false when the outline has fewer than 3 distinct points or no usable normal.
        /// </summary>
        internal static bool TryBuildFaceLoops(int shellType, double thickness,
            List<GeometryPoint3> outline,
            out List<GeometryPoint3> face1,
            out List<GeometryPoint3> face2)
        {
            face1 = null; face2 = null;
            if (outline == null || outline.Count < 3) return false;
            // Works on a copy so that Compact leaves the caller's list unchanged.
            List<GeometryPoint3> work = new List<GeometryPoint3>(outline);
            Compact(work);
            if (work.Count < 3) return false;
            double ax, ay, az, t1value, t2value;
            if (!TryOffsets(shellType, thickness, work, out ax, out ay, out az, out t1value, out t2value))
                return false;
            face1 = Offset(work, ax, ay, az, t1value);
            face2 = Offset(work, ax, ay, az, t2value);
            return face1.Count >= 3 && face2.Count >= 3;
        }

        /// <summary>
        /// Thickness and shell type of a structural slab/footing. Slabs use the thickness of
        /// their section, footings the effective footing thickness. Returns false for other
        /// shells or a zero thickness.
        /// </summary>
        internal static bool TryGetThickness(int shell, out double thickness, out int shellType)
        {
            thickness = 0.0;
            shellType = 0;
            if (shell <= 0) return false;
            shellType = StructuralModelAnalysisBridge.GetShellType(shell);
            if (shellType != ShellSlab &&
                shellType != ShellFooting) return false;
            int section = StructuralModelAnalysisBridge.GetShellSection(shell);
            if (shellType == ShellSlab)
            {
                MIBEZO.Classes.StructuralSlab slab;
                if (SlabStoreAccess.TryGetSlab(section, out slab) && slab != null) thickness = slab.Thickness;
            }
            else
            {
                thickness = StructuralModelAnalysisBridge.EffectiveFootingThickness(shell);
            }
            // Same rule as Emit: a thickness at or below 1e-6 counts as none.
            return thickness > 1e-6;
        }

        private static bool TryOffsets(int type, double thick, IList<GeometryPoint3> outline,
            out double ax, out double ay, out double az, out double t1, out double t2)
        {
            ax = ay = az = t1 = t2 = 0;
            // The Newell vector is not normalized; for a planar loop its length is twice the area.
            // Dividing the thickness by it makes the shift exact: a 0.2 slab with len 50 gets t1 =
            // −0.002, a shift of 50 × 0.002 = 0.1.
            GeometryPoint3 n = Newell(outline);
            double len = Math.Sqrt(n.X * n.X + n.Y * n.Y + n.Z * n.Z);
            // A collinear or zero-area outline gives no normal direction, so no solid can be
            // built.
            if (len <= Eps) return false;
            ax = n.X; ay = n.Y; az = n.Z;
            if (type == ShellFooting)
            {
                // A footing's normal is flipped to point upward, so a negative offset always places
                // the second face below the outline, whatever way the outline winds. That face takes
                // t2 when the normal was flipped and t1 otherwise, so both caps face outward.
                if (az < 0) { ax = -ax; ay = -ay; az = -az; t1 = 0; t2 = -thick / len; }
                else { t1 = -thick / len; t2 = 0; }
            }
            else
            {
                // A slab is centred on its outline, with half the thickness on each side along the
                // normal.
                t1 = -(thick * 0.5) / len;
                t2 = (thick * 0.5) / len;
            }
            return true;
        }

        private static List<GeometryPoint3> Offset(IList<GeometryPoint3> outline,
            double ax, double ay, double az, double t)
        {
            // Each point moves by (ax, ay, az) times t. Point order and count are kept, so the two
            // loops correspond point by point.
            List<GeometryPoint3> list = new List<GeometryPoint3>(outline.Count);
            for (int i = 0; i < outline.Count; i++)
                list.Add(new GeometryPoint3(
                    outline[i].X + ax * t,
                    outline[i].Y + ay * t,
                    outline[i].Z + az * t));
            return list;
        }

        private static GeometryPoint3 Newell(IList<GeometryPoint3> points)
        {
            // For the unit square (0,0), (1,0), (1,1), (0,1) at z = 0, the sums give (0, 0, 2): +Z
            // for counter-clockwise order, with length twice the area.
            double nx = 0, ny = 0, nz = 0;
            for (int i = 0; i < points.Count; i++)
            {
                GeometryPoint3 c = points[i];
                GeometryPoint3 d = points[(i + 1) % points.Count];
                nx += (c.Y - d.Y) * (c.Z + d.Z);
                ny += (c.Z - d.Z) * (c.X + d.X);
                nz += (c.X - d.X) * (c.Y + d.Y);
            }
            return new GeometryPoint3(nx, ny, nz);
        }

        private static void Compact(List<GeometryPoint3> pts)
        {
            // Walking backwards lets RemoveAt shorten the list without skipping a comparison. Each
            // point equal to its predecessor goes, and then a closing point equal to the first is
            // removed.
            for (int i = pts.Count - 1; i >= 1; i--)
            {
                if (Same(pts[i], pts[i - 1])) pts.RemoveAt(i);
            }
            if (pts.Count >= 2 && Same(pts[0], pts[pts.Count - 1]))
                pts.RemoveAt(pts.Count - 1);
        }

        private static bool Same(GeometryPoint3 a, GeometryPoint3 b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            // Squared distance is compared with Eps squared, so points within 1e-7 count as the
            // same.
            return dx * dx + dy * dy + dz * dz <= Eps * Eps;
        }
    }
}
