/*
 * Triangulates a flat 3D polygon, with optional holes, using LibTessDotNet. The polygon normal
 * comes from Newell's method, and an in-plane U/V frame is built from it. Every contour is
 * projected to 2D relative to the first outer vertex and tessellated with the even-odd rule. Each
 * triangle is then lifted back to 3D and wound to agree with the normal. Fewer than three points,
 * a zero normal, no usable axes, or a tessellator exception all yield an empty list instead of an
 * error.
 */
using System;
using System.Collections.Generic;
using LibTessDotNet;

namespace MIBEZO.GeometryCore
{
    /// <summary>
    /// Mutable value type used both as a point and as a vector.
    /// </summary>
    internal struct GeometryPoint3
    {
        internal double X;
        internal double Y;
        internal double Z;

        internal GeometryPoint3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    /// <summary>
    /// After Tessellate, the winding from A to B to C gives a cross product along the polygon
    /// normal.
    /// </summary>
    internal struct GeometryTriangle
    {
        internal GeometryPoint3 A;
        internal GeometryPoint3 B;
        internal GeometryPoint3 C;

        internal GeometryTriangle(GeometryPoint3 a, GeometryPoint3 b, GeometryPoint3 c)
        {
            A = a;
            B = b;
            C = c;
        }
    }

    internal static class PlanarTessellator
    {
        /// <summary>
        /// Zero threshold, applied to vector lengths in Normalize and to squared cross products for
        /// degenerate triangles.
        /// </summary>
        private const double Eps = 1e-10;

        internal static List<GeometryTriangle> Tessellate(IList<GeometryPoint3> outer)
        {
            return Tessellate(outer, null);
        }

        /// <summary>
        /// Holes with fewer than three points are ignored. Under the even-odd rule, a hole's
        /// winding direction does not matter.
        /// </summary>
        internal static List<GeometryTriangle> Tessellate(IList<GeometryPoint3> outer, IList<IList<GeometryPoint3>> holes)
        {
            List<GeometryTriangle> result = new List<GeometryTriangle>();
            if (outer == null || outer.Count < 3)
                return result;

            GeometryPoint3 normal = Newell(outer);
            if (!Normalize(ref normal))
                return result;

            // All contours are projected relative to outer[0], which keeps the 2D coordinates
            // small before they are cast to float.
            GeometryPoint3 origin = outer[0];
            GeometryPoint3 axisU, axisV;
            if (!TryPlanarAxes(normal, outer, out axisU, out axisV))
                return result;

            Tess tess = new Tess();
            AddContour(tess, outer, origin, axisU, axisV);
            if (holes != null)
            {
                foreach (IList<GeometryPoint3> hole in holes)
                    if (hole != null && hole.Count >= 3)
                        AddContour(tess, hole, origin, axisU, axisV);
            }

            try
            {
                // The polygon size of 3 makes the tessellator emit triangles only.
                tess.Tessellate(WindingRule.EvenOdd, ElementType.Polygons, 3);
            }
            catch
            {
                return result;
            }

            // Elements holds three vertex indices per triangle, and triangles with a negative
            // index are skipped.
            for (int i = 0; i + 2 < tess.ElementCount * 3; i += 3)
            {
                int ia = tess.Elements[i];
                int ib = tess.Elements[i + 1];
                int ic = tess.Elements[i + 2];
                if (ia < 0 || ib < 0 || ic < 0)
                    continue;

                GeometryPoint3 a = Lift(tess.Vertices[ia].Position, origin, axisU, axisV);
                GeometryPoint3 b = Lift(tess.Vertices[ib].Position, origin, axisU, axisV);
                GeometryPoint3 c = Lift(tess.Vertices[ic].Position, origin, axisU, axisV);
                GeometryPoint3 n = Cross(Subtract(b, a), Subtract(c, a));
                // Triangles whose cross product has a squared length of at most 1e-10 are treated
                // as having no area and dropped.
                if (LengthSquared(n) <= Eps)
                    continue;
                // B and C are swapped when a triangle faces against the outline normal.
                if (Dot(n, normal) < 0)
                {
                    GeometryPoint3 t = b;
                    b = c;
                    c = t;
                }
                result.Add(new GeometryTriangle(a, b, c));
            }
            return result;
        }

        /// <summary>
        /// Each vertex becomes its U and V coordinates relative to origin, with Z 0. Values are
        /// narrowed to float, so output points carry single precision. Original keeps the caller's
        /// vertex order.
        /// </summary>
        private static void AddContour(Tess tess, IList<GeometryPoint3> contour, GeometryPoint3 origin, GeometryPoint3 axisU, GeometryPoint3 axisV)
        {
            ContourVertex[] vertices = new ContourVertex[contour.Count];
            for (int i = 0; i < contour.Count; i++)
            {
                GeometryPoint3 rel = Subtract(contour[i], origin);
                vertices[i].Position = new Vec3((float)Dot(rel, axisU), (float)Dot(rel, axisV), 0f);
            }
            tess.AddContour(vertices, ContourOrientation.Original);
        }

        /// <summary>
        /// Reverses the projection as origin + x·U + y·V. Any distance off the plane that was
        /// dropped during projection is not restored.
        /// </summary>
        private static GeometryPoint3 Lift(Vec3 p, GeometryPoint3 origin, GeometryPoint3 axisU, GeometryPoint3 axisV)
        {
            return new GeometryPoint3(
                origin.X + axisU.X * p.X + axisV.X * p.Y,
                origin.Y + axisU.Y * p.X + axisV.Y * p.Y,
                origin.Z + axisU.Z * p.X + axisV.Z * p.Y);
        }

        /// <summary>
        /// Sums edge terms, wrapping from the last point back to the first. The length is twice the
        /// polygon area, and the direction follows the winding. The square (0,0,0), (1,0,0),
        /// (1,1,0), (0,1,0) gives z = 2.
        /// </summary>
        private static GeometryPoint3 Newell(IList<GeometryPoint3> points)
        {
            double x = 0.0;
            double y = 0.0;
            double z = 0.0;
            for (int i = 0; i < points.Count; i++)
            {
                GeometryPoint3 a = points[i];
                GeometryPoint3 b = points[(i + 1) % points.Count];
                x += (a.Y - b.Y) * (a.Z + b.Z);
                y += (a.Z - b.Z) * (a.X + b.X);
                z += (a.X - b.X) * (a.Y + b.Y);
            }
            return new GeometryPoint3(x, y, z);
        }

        private static bool TryPlanarAxes(GeometryPoint3 normal, IList<GeometryPoint3> outer, out GeometryPoint3 axisU, out GeometryPoint3 axisV)
        {
            axisU = new GeometryPoint3();
            axisV = new GeometryPoint3();
            // Normals mostly along Y use the X (or Z) axis projected into the plane. Other normals
            // align U with the longest edge so the 2D frame follows the outline.
            if (Math.Abs(normal.Y) >= 0.9)
            {
                axisU = new GeometryPoint3(1.0, 0.0, 0.0);
                if (Math.Abs(Dot(axisU, normal)) > 0.5)
                    axisU = new GeometryPoint3(0.0, 0.0, 1.0);
                double along = Dot(axisU, normal);
                // Removes the normal's component from U so that U lies in the plane.
                axisU = new GeometryPoint3(axisU.X - normal.X * along, axisU.Y - normal.Y * along, axisU.Z - normal.Z * along);
                if (!Normalize(ref axisU))
                    return false;
                // V = N × U, so U, V and N form a right-handed frame and projected contours keep
                // their 3D winding.
                axisV = Cross(normal, axisU);
                return Normalize(ref axisV);
            }

            axisU = LongestPlanarEdge(outer, normal);
            if (!Normalize(ref axisU))
            {
                // Used when every edge projects to zero. The normal is crossed with X, or with Y
                // when the normal lies close to X.
                axisU = Math.Abs(normal.X) < 0.8 ? Cross(new GeometryPoint3(1.0, 0.0, 0.0), normal) : Cross(new GeometryPoint3(0.0, 1.0, 0.0), normal);
                if (!Normalize(ref axisU))
                    return false;
            }
            axisV = Cross(normal, axisU);
            return Normalize(ref axisV);
        }

        /// <summary>
        /// Compares squared edge lengths after removing each edge's normal component. On a tie the
        /// earlier edge is kept, and a zero vector is returned when every edge vanishes.
        /// </summary>
        private static GeometryPoint3 LongestPlanarEdge(IList<GeometryPoint3> points, GeometryPoint3 normal)
        {
            GeometryPoint3 best = new GeometryPoint3();
            double bestLength = 0.0;
            for (int i = 0; i < points.Count; i++)
            {
                GeometryPoint3 edge = Subtract(points[(i + 1) % points.Count], points[i]);
                double proj = Dot(edge, normal);
                edge = new GeometryPoint3(edge.X - normal.X * proj, edge.Y - normal.Y * proj, edge.Z - normal.Z * proj);
                double len = LengthSquared(edge);
                if (len <= bestLength)
                    continue;
                bestLength = len;
                best = edge;
            }
            return best;
        }

        /// <summary>
        /// Returns false and leaves value unchanged when its length is at most 1e-10.
        /// </summary>
        private static bool Normalize(ref GeometryPoint3 value)
        {
            double len = Math.Sqrt(LengthSquared(value));
            if (len <= Eps)
                return false;
            value.X /= len;
            value.Y /= len;
            value.Z /= len;
            return true;
        }

        private static GeometryPoint3 Subtract(GeometryPoint3 a, GeometryPoint3 b)
        {
            return new GeometryPoint3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        private static GeometryPoint3 Cross(GeometryPoint3 a, GeometryPoint3 b)
        {
            return new GeometryPoint3(
                a.Y * b.Z - a.Z * b.Y,
                a.Z * b.X - a.X * b.Z,
                a.X * b.Y - a.Y * b.X);
        }

        private static double Dot(GeometryPoint3 a, GeometryPoint3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        private static double LengthSquared(GeometryPoint3 value)
        {
            return Dot(value, value);
        }
    }
}
